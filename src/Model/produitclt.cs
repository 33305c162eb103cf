/*
 * Describes a product held for a client, with its own labels, barcode and stock figures, and a
 * projection that copies its fields into new instances.
 */
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model
{
    public class produitclt
    {
        /// <summary>
        /// The projection copies every property except lot, so lot is null in its results.
        /// </summary>
        public static IQueryable<produitclt> GetProduitInfo(IQueryable<produitclt> query)
        {

            return query.Select(x => new produitclt
            {
                produitcltid = x.produitcltid,
                clientid = x.clientid,
                client = x.client,
                libelle = x.libelle,
                reference = x.reference,
                barcode = x.barcode,
                description = x.description,
                qtestock = x.qtestock,
                entree = x.entree,
                sortie = x.sortie

            });
        }

        [Key]
        public long produitcltid { get; set; }
        public long clientid { get; set; }
        public virtual client client { get; set; }

        public string libelle { get; set; }
        public string reference { get; set; }
        public string barcode { get; set; }
        public string lot { get; set; }
        public string description { get; set; }
        /// <summary>
        /// qtestock, entree and sortie are separate stored decimals; nothing here derives one from
        /// the others.
        /// </summary>
        public decimal qtestock { get; set; }
        public decimal entree { get; set; }
        public decimal sortie { get; set; }
    }
}
