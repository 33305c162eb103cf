/*
 * Holds one familledepense row: its label, description and paie flag. GetInfo turns a query of
 * these rows into a query that builds new instances carrying the same four fields.
 */
using System;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model
{
    public class familledepense
    {
        public familledepense()
        {
            paie = false;
        }
        public static IQueryable<familledepense> GetInfo(IQueryable<familledepense> query)
        {
            try
            {
                // Select only composes the projection. The query runs when the caller enumerates
                // the result, after this method has returned.
                return query.Select(x => new familledepense
                {
                    familledepenseid = x.familledepenseid,
                    libelle = x.libelle,
                    description = x.description,
                    paie=x.paie,
                });
            }
            catch (Exception ex)
            {
                return null;
            }

        }
        public int familledepenseid { get; set; }
        public string libelle { get; set; }
        public string description { get; set; }
        public bool paie { get; set; }
    }
}
