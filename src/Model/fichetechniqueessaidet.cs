/*
 * Describes one ingredient line of a test sheet, linked to its parent fichetechniqueessai and
 * optionally to a nomenclatureessaidet, with Getformule rebuilding such lines from a query.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Galvalia.Model
{
    public class fichetechniqueessaidet
    {
        [Key]
        public long fichetechniqueessaidetid { get; set; }
        public int fichetechniqueessaiid { get; set; }
        public virtual fichetechniqueessai fichetechniqueessai { get; set; }
        /// <summary>
        /// Nullable, so a line need not be tied to any nomenclature detail.
        /// </summary>
        public long? nomenclatureessaidetid { get; set; }
        public virtual nomenclatureessaidet nomenclatureessaidet { get; set; }
        public string libelleproduit { get; set; }
        public string nomchimique { get; set; }
        public int ordre { get; set; }
        public string casnumero { get; set; }
        public decimal pourcentage { get; set; }
        public string libellefonction { get; set; }
        public static IQueryable<fichetechniqueessaidet> Getformule(IQueryable<fichetechniqueessaidet> query)
        {
            // As in GetfichetechniqueessaiInfo, only building the query is guarded; a null source
            // makes Select throw and ends at the final return null.
            try
            {
                // Copies every property except the parent navigation fichetechniqueessai, which
                // stays null on the projected objects while its id is kept.
                return query.Select(x => new fichetechniqueessaidet
                {
                    fichetechniqueessaidetid = x.fichetechniqueessaidetid,
                    fichetechniqueessaiid = x.fichetechniqueessaiid,
                    nomenclatureessaidetid = x.nomenclatureessaidetid,
                    nomenclatureessaidet = x.nomenclatureessaidet,
                    libellefonction = x.libellefonction,
                    pourcentage = x.pourcentage,
                    libelleproduit = x.libelleproduit,
                    nomchimique = x.nomchimique,
                    ordre = x.ordre,
                    casnumero = x.casnumero
                });


            }
            catch (Exception)
            {


            }
            return null;
        }
    }
}
