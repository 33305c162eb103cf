/*
 * Entity holding a libelle, a montant, a bloque flag and a description. Its static helper projects
 * a query of these rows into new instances carrying just those five fields. It returns null only
 * if building that projection throws.
 */
using System;
using System.Linq;

namespace Galvalia.Model
{
    public class chargefixeprev
    {
        public static IQueryable<chargefixeprev> GetfichesuivedetInfo(IQueryable<chargefixeprev> query)
        {
            try
            {
                return query.Select(x => new chargefixeprev
                {
                    chargefixeprevid = x.chargefixeprevid,
                    libelle = x.libelle,
                    montant = x.montant,
                    bloque = x.bloque,
                    description = x.description
                });
            }
            catch (Exception e)
            {

                return null;
            }
        }

        public long chargefixeprevid { get; set; }
        public string libelle { get; set; }
        public decimal montant { get; set; }
        public bool bloque { get; set; }
        public string description { get; set; }
    }
}
