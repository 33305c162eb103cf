/*
 * Holds one sale lot of a product: a required code and label, an optional second barcode, sale
 * prices before and after tax with the quantity they cover, and a blocked flag.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Galvalia.Model
{
    public class produitlot
    {
        [Key]
        public int produitlotid { get; set; }
        [Required]
        public string produitlotcode { get; set; }
        [Required]
        public string produitlotlibelle { get; set; }
        public string description { get; set; }
        public string barcode2 { get; set; }
        public decimal ht_vente { get; set; }
        public decimal ttc_vente { get; set; }
        public decimal qte_vente { get; set; }
        public long produitid { get; set; }
        public virtual produit produit { get; set; }
        [DefaultValue(false)] public bool isbloque { get; set; }
    }
}
