/*
 * Holds one price-tier row for a site and a product: two quantities, a remise percentage, a
 * gratuite value, and two net prices that are not stored. The constructor stamps the current site
 * from mydbinit.mysite. GetProduitInfo projects rows into instances whose net prices it computes
 * from the linked produit's sale price and rates.
 */
using System;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq.Expressions;

namespace Galvalia.Model
{
    public class tarifproduitdet 
    {
        [Key]
        public long tarifproduitdetid { get; set; }         
        public int siteid { get; set; }
        public virtual site? site { get; set; }
        public long produitid { get; set; }
        public virtual produit? produit { get; set; }
        public decimal qte1 { get; set; }
        public decimal qte2 { get; set; }
        public decimal remise { get; set; }
        public decimal gratuite { get; set; }

        /// <summary>
        /// htnet is ht_vente less remise percent, rounded to mydbinit.decimalprecision. For
        /// example, 100 with remise 10 gives 90.
        /// </summary>
        [NotMapped]
        public decimal htnet { get; set; }
        /// <summary>
        /// ttcnet applies the same discount, then dcvente plus fodecvente as one percentage, then
        /// tvavente. For example, 90 with rates 0, 1 and 19 gives 90 × 1.01 × 1.19 = 108.171 before
        /// rounding.
        /// </summary>
        [NotMapped]
        public decimal ttcnet { get; set; }
        public tarifproduitdet()
        {
            // mydbinit.mysite must be set before any instance is created. A siteid assigned later,
            // as in the projection, replaces this value.
            siteid = mydbinit.mysite.siteid;
        }
       
        public static IQueryable<tarifproduitdet> GetProduitInfo(IQueryable<tarifproduitdet> query)
        {
            // Both computed prices read the linked produit's current values, so they change when
            // the product changes.
            return query.Select(x => new tarifproduitdet
            {
                tarifproduitdetid= x.tarifproduitdetid,
                produitid  = x.produitid ,
                produit = x.produit,
                qte1 = x.qte1,
                qte2 = x.qte2,
                remise= x.remise,
                gratuite= x.gratuite,
                siteid= x.siteid,
                site= x.site,
                htnet = Convert.ToDecimal(Math.Round(x.produit.ht_vente * (1 - (x.remise / 100)), mydbinit.decimalprecision)),
                ttcnet = Convert.ToDecimal(Math.Round(x.produit.ht_vente * (1 - (x.remise / 100))*(1 + (x.produit.dcvente + x.produit.fodecvente) /100) * (1 + (x.produit.tvavente / 100)), mydbinit.decimalprecision))
            });
        }
    }
}
