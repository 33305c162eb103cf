/*
 * Holds one product's prices under one tarif at one site: ht, remise, htnet and ttc, all marked as
 * currency. New instances default to the current site from mydbinit.mysite. GetProduitInfo
 * projects a query into new instances that carry the ids and the tarif, product and site
 * navigations.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace Galvalia.Model
{
    public class produittarif
    {
        /// <summary>
        /// Needs mydbinit.mysite to be set beforehand. In GetProduitInfo the object initializer
        /// runs after this constructor, so each row's stored siteid replaces this default.
        /// </summary>
        public produittarif()
        {
            siteid = mydbinit.mysite.siteid;
        }

        [Key]
        public long produittarifid { get; set; }
        public int tarifid { get; set; }
        public virtual tarif tarif { get; set; }
        public int siteid { get; set; }
        public virtual site site { get; set; }
        public long produitid { get; set; }
        public virtual produit produit { get; set; }

        [DataType(DataType.Currency)]
        public decimal ht { get; set; }
        [DataType(DataType.Currency)]
        public decimal remise { get; set; }
        [DataType(DataType.Currency)]
        public decimal htnet { get; set; }
        [DataType(DataType.Currency)]
        public decimal ttc { get; set; }

        public static System.Linq.IQueryable<produittarif> GetProduitInfo(System.Linq.IQueryable<produittarif> query)
        {
            return query.Select(x => new produittarif
            {
                produittarifid = x.produittarifid,
                tarifid = x.tarifid,
                tarif = x.tarif,
                produitid = x.produitid,
                produit = x.produit,
                ht = x.ht,
                remise = x.remise,
                htnet = x.htnet,
                ttc = x.ttc,
                siteid = x.siteid,
                site = x.site
            });
        }

    }
}
