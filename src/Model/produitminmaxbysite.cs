/*
 * Stores a minimum and a maximum stock level for one product at one site. New instances take the
 * current site from mydbinit.mysite, and GetProduitInfo projects rows while copying the site's
 * ordre into the unmapped ordre property.
 */
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model
{
    public class produitminmaxbysite 
    {
        [Key]
        public long produitminmaxbysiteid { get; set; }
        public decimal stock_min { get; set; }
        public decimal stock_max { get; set; }
        public int siteid { get; set; }
        public virtual site? site { get; set; }
        public long produitid { get; set; }
        public virtual produit produit { get; set; }
        /// <summary>
        /// Reads mydbinit.mysite, so it must be set before any instance is created.
        /// </summary>
        public produitminmaxbysite()
        {
            siteid = mydbinit.mysite.siteid;
        }

        public static IQueryable<produitminmaxbysite> GetProduitInfo(IQueryable<produitminmaxbysite> query)
        {
            return query.Select(x => new produitminmaxbysite
            {
                produitminmaxbysiteid = x.produitminmaxbysiteid,
                produitid = x.produitid,
                produit = x.produit,
                siteid = x.siteid,
                site = x.site,
                stock_min = x.stock_min,
                stock_max = x.stock_max,
                ordre = x.site.ordre
            });
        }
        /// <summary>
        /// Not stored; only GetProduitInfo fills it, and everywhere else it stays 0.
        /// </summary>
        [NotMapped]
        public int ordre { get; set; }

    }
}
