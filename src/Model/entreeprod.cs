/*
 * Defines an entry linking a produit to its site, and optionally to a fabriquant, emplacement and
 * typematiere, together with its lot, dimensions and weight. New instances take the current site
 * from mydbinit. GetProduitInfo projects a query of entries, navigations included, onto new
 * entreeprod objects.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Galvalia.Model {
    public class entreeprod {

        /// <summary>
        /// Requires mydbinit.mysite to be set before any entry is built. There is no null fallback
        /// here, so a null site raises NullReferenceException.
        /// </summary>
        public entreeprod() {
            this.datecreation = DateTime.Now;
            this.date = DateTime.Now;
            this.siteid = mydbinit.mysite.siteid;
        }

        public static IQueryable<entreeprod> GetProduitInfo(IQueryable<entreeprod> query) {
            // Copies every mapped property, so the projected objects match the stored rows. A
            // property added to the class must also be added here, or it will read as its default.
            return query.Select(x => new entreeprod {
                entreeprodid = x.entreeprodid,
                produitid = x.produitid,
                produit = x.produit,
                description = x.description,
                qte = x.qte,
                lot = x.lot,
                date = x.date,
                datecreation = x.datecreation,
                siteid = x.siteid,
                site = x.site,
                stockorigineid = x.stockorigineid,
                fabriquantid = x.fabriquantid,
                fabriquant = x.fabriquant,
                emplacementid = x.emplacementid,
                emplacement = x.emplacement,
                typematiereid = x.typematiereid,
                typematiere = x.typematiere,
                poids = x.poids,
                grammagegr = x.grammagegr,
                largeurmm = x.largeurmm,
                longueurm = x.longueurm,
                modereceptionid = x.modereceptionid
            });
        }

        [Key]
        public Int64 entreeprodid { get; set; }
        public Int64 produitid { get; set; }
        public virtual produit produit { get; set; }
        public String description { get; set; }
        public Decimal qte { get; set; }
        public String lot { get; set; }
        public DateTime date { get; set; }
        public DateTime datecreation { get; set; }
        public int siteid { get; set; }
        public virtual site site { get; set; }
        public Int32 modereceptionid { get; set; }
        /// <summary>
        /// These three links are nullable, so an entry may have no fabriquant, emplacement or
        /// typematiere. By contrast, siteid and produitid are non-nullable and always hold a value.
        /// </summary>
        public Int32? fabriquantid { get; set; }
        public virtual fabriquant fabriquant { get; set; }
        public Int32? emplacementid { get; set; }
        public virtual emplacement emplacement { get; set; }
        public Int32? typematiereid { get; set; }
        public virtual typematiere typematiere { get; set; }
        public Decimal poids { get; set; }
        public Decimal grammagegr { get; set; }
        public Decimal largeurmm { get; set; }
        public Decimal longueurm { get; set; }
        public Int64 stockorigineid { get; set; }

    }
}
