/*
 * Records a product return with quantity, lot and dates for one site. New instances stamp both
 * dates with the current local time and take their site from mydbinit.mysite. GetProduitInfo
 * rewrites a query into fresh instances that carry each field, including the product and site
 * navigations.
 */
using System;
using System.Linq;

namespace Galvalia.Model
{
    public class retourprod
    {
        /// <summary>
        /// Reads mydbinit.mysite.siteid, so that static site must be available before any return is
        /// constructed.
        /// </summary>
        public retourprod()
        {
            this.datecreation = System.DateTime.Now;
            this.date = System.DateTime.Now;
            this.siteid = mydbinit.mysite.siteid;
        }

        /// <summary>
        /// Select is deferred, so nothing runs until the caller enumerates. Each row then becomes a
        /// new retourprod with its fields copied one by one.
        /// </summary>
        public static IQueryable<retourprod> GetProduitInfo(IQueryable<retourprod> query)
        {
            return query.Select(x => new retourprod()
            {
                retourprodid = x.retourprodid,
                produitid = x.produitid,
                produit = x.produit,
                description = x.description,
                qte = x.qte,
                lot = x.lot,
                date = x.date,
                datecreation = x.datecreation,
                siteid = x.siteid,
                site = x.site
            });
        }
        [System.ComponentModel.DataAnnotations.Key]
        public long retourprodid { get; set; }
        public long produitid { get; set; }
        public virtual produit produit { get; set; }
        public string description { get; set; }
        /// <summary>
        /// qte is a decimal, so fractional quantities are allowed; the class applies no sign or
        /// range check.
        /// </summary>
        public decimal qte { get; set; }
        public string lot { get; set; }
        public System.DateTime date { get; set; }
        public System.DateTime datecreation { get; set; }
        public int siteid { get; set; }
        public virtual site site { get; set; }
    }
}
