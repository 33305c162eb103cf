/*
 * Stores a minimum and maximum stock level for one product variant at one site, along with the
 * parent product and plain size, colour and order values, and offers a projection that copies
 * every field into new instances.
 */
using System.Linq;
using System.ComponentModel.DataAnnotations;

namespace Galvalia.Model
{
    public class produit2minmaxbysite
    {
        public produit2minmaxbysite()
        {

        }

        public static IQueryable<produit2minmaxbysite> GetProduitInfo(IQueryable<produit2minmaxbysite> query)
        {
            return query.Select(x => new produit2minmaxbysite
            {
                produit2minmaxbysiteid = x.produit2minmaxbysiteid,
                
                produitid = x.produitid,
                produit2id=x.produit2id,
                produit = x.produit,
                produit2 = x.produit2,
                
                siteid = x.siteid,
                site = x.site,
                stock_min = x.stock_min,
                stock_max = x.stock_max,
                couleur=x.couleur,
                taille=x.taille,
                ordree=x.ordree
            });
        }

        [Key]
        public long produit2minmaxbysiteid { get; set; }

        public long produit2id { get; set; }
        public virtual produit2 produit2 { get; set; }

        public long produitid { get; set; }
        public virtual produit produit { get; set; }

        /// <summary>
        /// Decimal bounds for the variant at siteid; the projection copies them unchanged.
        /// </summary>
        public decimal stock_min { get; set; }
        public decimal stock_max { get; set; }

        public int siteid { get; set; }
        public virtual site site { get; set; }

        /// <summary>
        /// Unlike the id and navigation pairs, taille, couleur and ordree are plain values held on
        /// this row, not links to other entities.
        /// </summary>
        public virtual string taille { get; set; }

        public virtual string couleur { get; set; }

        public virtual int  ordree { get; set; }

    }
}
