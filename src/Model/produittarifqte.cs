/*
 * Holds a quantity-based price for a product at a site: each row pairs a qte with ht, remise,
 * htnet and ttc amounts. Unlike produittarif it has no tarif link. New instances take the current
 * site from mydbinit.mysite.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace Galvalia.Model
{
    public class produittarifqte
    {
        /// <summary>
        /// Requires mydbinit.mysite to be set before construction. GetProduitInfo's initializer
        /// replaces this default with each row's siteid.
        /// </summary>
        public produittarifqte()
        {
            siteid = mydbinit.mysite.siteid;
        }

        [Key]
        public long produittarifqteid { get; set; }
        public int siteid { get; set; }
        public virtual site site { get; set; }
        public long produitid { get; set; }
        public virtual produit produit { get; set; }
        public decimal qte { get; set; }
        [DataType(DataType.Currency)]
        public decimal ht { get; set; }
        [DataType(DataType.Currency)]
        public decimal remise { get; set; }
        [DataType(DataType.Currency)]
        public decimal htnet { get; set; }
        [DataType(DataType.Currency)]
        public decimal ttc { get; set; }

        /// <summary>
        /// Copies every stored property plus the product and site navigations into new instances;
        /// no rows are filtered.
        /// </summary>
        public static System.Linq.IQueryable<produittarifqte> GetProduitInfo(System.Linq.IQueryable<produittarifqte> query)
        {
            return query.Select(x => new produittarifqte
            {
                produittarifqteid = x.produittarifqteid,
                produitid = x.produitid,
                produit = x.produit,
                ht = x.ht,
                qte = x.qte,
                remise = x.remise,
                htnet = x.htnet,
                ttc = x.ttc,
                siteid = x.siteid,
                site = x.site
            });
        }
    }
}
