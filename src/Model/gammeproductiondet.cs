/*
 * Defines a detail record that ties a nomenclature, a postecharge, a centrecharge and an optional
 * phase to a count, a priority, a setup time and a per-unit time, plus a helper that reshapes
 * queries over it. Getformule only composes a Select that builds fresh instances copying every
 * property, navigation ones included, so nothing runs until the caller enumerates the result.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace Galvalia.Model
{
    public class gammeproductiondet
    {
        /// <summary>
        /// A null query makes Select throw, and the catch turns that into a null return, so callers
        /// must check for null.
        /// </summary>
        public static IQueryable<gammeproductiondet> Getformule(IQueryable<gammeproductiondet> query)
        {
            try
            {
                return query.Select(x => new gammeproductiondet
                {
                    gammeproductiondetid = x.gammeproductiondetid,
                    libelle = x.libelle,
                    nomenclatureid = x.nomenclatureid,
                    nomenclature = x.nomenclature,
                    postechargeid=x.postechargeid,
                    postecharge=x.postecharge,
                    centrechargeid=x.centrechargeid,
                    centrecharge=x.centrecharge,
                    nombre=x.nombre,
                    tempsreglage =x.tempsreglage ,
                    tempsunitaire=x.tempsunitaire ,
                    phaseproductionid=x.phaseproductionid,
                    phaseproduction=x.phaseproduction,
                    priorite = x.priorite
                });
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// A new line starts with a count of 1 and phase id 1 unless the caller sets other values.
        /// </summary>
        public gammeproductiondet() { phaseproductionid = 1; nombre = 1;}
        [Key] public long gammeproductiondetid { get; set; }
        
        public int nomenclatureid { get; set; }
        public virtual nomenclature nomenclature { get; set; }
        public int postechargeid { get; set; }
        public virtual postecharge postecharge { get; set; }
        public int centrechargeid { get; set; }
        public virtual centrecharge centrecharge { get; set; }
        public int nombre { get; set; }
         public string libelle { get; set; }
        public int priorite { get; set; }
        /// <summary>
        /// Nullable, so a stored row may have no phase even though new objects start at 1.
        /// </summary>
        public int? phaseproductionid { get; set; }
        public  virtual phaseproduction phaseproduction { get; set; }
        public decimal tempsreglage { get; set; }
        public decimal tempsunitaire { get; set; }
    }
}
