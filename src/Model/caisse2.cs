/*
 * Holds a record with a label, a counter, billing and blocked flags and an agency. Its helper
 * returns a query that copies every field, or null if building the query throws.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Windows;

namespace Galvalia.Model
{
    public class caisse2
    {
        public static IQueryable<caisse2> Getcaisse2Info(IQueryable<caisse2> query)
        {
            try
            {
                // All seven properties are copied, including the agency object. Nothing runs until
                // the query is enumerated.
                return query.Select(x => new caisse2
                {
                    caisse2id = x.caisse2id,
                    libelle = x.libelle,
                    compteur = x.compteur,
                    facturation = x.facturation,
                    agencebid = x.agencebid,
                    agenceb = x.agenceb,
                    bloque = x.bloque,
                });
            }
            catch (Exception ex)
            {
                return null;

            }
        }


        public int caisse2id { get; set; }
        public int compteur { get; set; }    
        public string libelle { get; set; }
        public bool facturation { get; set; }
        public int agencebid { get; set; }
        public agenceb agenceb { get; set; }
        public bool bloque { get; set; }
     
   
    }
}
