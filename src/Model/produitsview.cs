/*
 * Flat view of a product that puts identity, classification, sale and purchase pricing, promotion,
 * supplier, category, scale, stock and web fields in one row. Clone gives a shallow copy. Every
 * property is a number, flag, date or immutable string, so the copy can be changed without
 * touching the original. The two tarif flags are not mapped and exist only on the object.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel;

namespace Galvalia.Model
{
    public class produitsview:ICloneable
    {
        /// <summary>
        /// Returns object, so callers must cast the result back to produitsview.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        public long produitid { get; set; }
        public string produitcode { get; set; }
        public string produitlibelle { get; set; }
        public string produitlibellecourt { get; set; }
        public int typeproduitid { get; set; }
        public string reference { get; set; }
        public string barcode2 { get; set; }
        public int familleid { get; set; }
        public string famillelibelle { get; set; }
        public int sousfamilleid { get; set; }
        public string sousfamillelibelle { get; set; }
        /// <summary>
        /// The group is optional, unlike famille and sousfamille, so groupeid may be null.
        /// </summary>
        public int? groupeid { get; set; }
        public string groupelibelle { get; set; }

        public bool declinaison { get; set; }

        public int taxefamilleid { get; set; }
        public decimal ht_vente { get; set; }
        public decimal ttc_vente { get; set; }
        public decimal remise_vente { get; set; }
        public decimal tvavente { get; set; }
        public decimal dcvente { get; set; }
        public decimal fodecvente { get; set; }
        public string tarif { get; set; }

        public bool promoactif { get; set; }
        /// <summary>
        /// datedebutremise and datefinremise are nullable, so a promotion may have no start or end
        /// date recorded.
        /// </summary>
        public decimal remiseduau { get; set; }
        public DateTime? datedebutremise { get; set; }
        public DateTime? datefinremise { get; set; }
        public bool isfidelite { get; set; }

        public decimal remise_max { get; set; }
        public long? fournisseurid { get; set; }
        public string? fournisseur { get; set; }
        public int? categoryid { get; set; }
        public string? categorylibelle { get; set; }
        public int? category2id { get; set; }
        public string? category2libelle { get; set; }
        public int? category3id { get; set; }
        public string? category3libelle { get; set; }
        public int? category4id { get; set; }
        public string? category4libelle { get; set; }

        public decimal cout_revient { get; set; }
        public decimal dernachat { get; set; }
        public decimal prix_revient { get; set; }
        public decimal ht_achat { get; set; }
        public decimal ttc_achat { get; set; }
        public decimal remise_achat { get; set; }
        public decimal tvaachat { get; set; }
        public decimal fodecachat { get; set; }
        public decimal dcachat { get; set; }
        public string codebalance { get; set; }
        public string typeproduitlibelle { get; set; }
        public bool ispesable { get; set; }
        public string? dlcbalance { get; set; }

        public bool isvente { get; set; }
        public bool isachat { get; set; }
        public bool isstock { get; set; }
        /// <summary>
        /// qtestock, qtestockmin and qtecolisage are decimals, so fractional quantities are
        /// allowed.
        /// </summary>
        public decimal qtestock { get; set; }
        public string unitevente { get; set; }
        /// <summary>
        /// A second set of sale prices, kept separate from ht_vente, ttc_vente and remise_vente.
        /// </summary>
        public decimal ht_vente2 { get; set; }
        public decimal ttc_vente2 { get; set; }
        public decimal remise_vente2 { get; set; }
        public int? categoriewebid { get; set; }
        public virtual string? categorieweblibelle { get; set; }
        public virtual string? categoriewebsouslibelle { get; set; }
        public long webid { get; set; }
        public bool isventeweb { get; set; }
        public bool isserial { get; set; }
        public decimal qtestockmin { get; set; }
        public decimal qtecolisage { get; set; }
        /// <summary>
        /// DefaultValue(true) is metadata only, so a new object still starts with istarif1 false
        /// until code sets it. Neither flag is mapped to a column.
        /// </summary>
        [NotMapped]
        [DefaultValue(true)] public bool istarif1 { get; set; }
        [NotMapped]
        public bool istarif2 { get; set; }
    }
}
