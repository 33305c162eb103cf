/*
 * Records a product output for a site with quantity, lot and dates. It also holds the fabriquant,
 * emplacement and typematiere links, weight and dimension values, a modereceptionid and a
 * stockorigineid. The constructor stamps both dates with the current local time and takes siteid
 * from mydbinit.mysite. GetProduitInfo turns a query into new instances carrying every property,
 * navigations included.
 */
using System;
using System.Linq;

namespace Galvalia.Model
{
    public class sortieprod
    {

        public sortieprod()
        {
            this.datecreation = System.DateTime.Now;
            this.date = System.DateTime.Now;
            // mydbinit.mysite must be ready before any sortieprod is built, since its siteid is
            // read here.
            this.siteid = mydbinit.mysite.siteid;
        }
        /// <summary>
        /// Deferred: the Select runs only when the result is enumerated, and each copied field
        /// keeps its stored value.
        /// </summary>
        public static IQueryable<sortieprod> GetProduitInfo(IQueryable<sortieprod> query)
        {
            return query.Select(x => new sortieprod()
            {
                sortieprodid = x.sortieprodid,
                produitid = x.produitid,
                produit = x.produit,
                description = x.description,
                qte = x.qte,
                lot = x.lot,
                date = x.date,
                datecreation = x.datecreation,
                siteid=x.siteid,
                site=x.site,
                stockorigineid=x.stockorigineid,
                fabriquantid=x.fabriquantid,
                fabriquant=x.fabriquant,
                emplacementid=x.emplacementid,
                emplacement=x.emplacement,
                typematiereid=x.typematiereid,
                typematiere=x.typematiere,
                poids=x.poids,
                grammagegr=x.grammagegr,
                largeurmm=x.largeurmm,
                longueurm=x.longueurm,
                modereceptionid=x.modereceptionid
            });
        }
        [System.ComponentModel.DataAnnotations.Key]
        public long sortieprodid { get; set; }
        public long produitid { get; set; }
        public virtual produit produit { get; set; }
        public string description { get; set; }
        public decimal qte { get; set; }
        public string lot { get; set; }
        public System.DateTime date { get; set; }
        public System.DateTime datecreation { get; set; }
        public int siteid { get; set; }
        public virtual site site { get; set; }

        /// <summary>
        /// modereceptionid is a non-nullable int that reads 0 when unset. The three ids below are
        /// nullable, so they and their navigations may be null.
        /// </summary>
        public int modereceptionid { get; set; }
        public int? fabriquantid { get; set; }
        public virtual fabriquant fabriquant { get; set; }
        public int? emplacementid { get; set; }
        public virtual emplacement emplacement { get; set; }
        public int? typematiereid { get; set; }
        public virtual typematiere typematiere { get; set; }
        /// <summary>
        /// poids, grammagegr, largeurmm and longueurm are plain decimals with no unit conversion or
        /// checks in this class.
        /// </summary>
        public decimal poids { get; set; }
        public decimal grammagegr { get; set; }
        public decimal largeurmm { get; set; }
        public decimal longueurm { get; set; }
        /// <summary>
        /// stockorigineid is a plain long with no navigation property beside it.
        /// </summary>
        public long stockorigineid { get; set; }
    }
}
