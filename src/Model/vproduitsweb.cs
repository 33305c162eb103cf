/*
 * Holds the same product fields as vproduitstock, with siteid and qtestock nullable here. It adds
 * web data: webid, isventeweb, categoriewebid, categorieweblibelle and souscategorieweb. Three
 * properties are [NotMapped] (qtestockweb, IsProduitWeb and prixsolde), so a mapper such as Entity
 * Framework Core skips them and they stay 0 or false until code sets them. The class has no logic
 * of its own.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model
{
    public class vproduitsweb
    {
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

        public bool isvente { get; set; }
        public bool isachat { get; set; }
        public bool isstock { get; set; }
        /// <summary>
        /// qtestock is nullable, so a missing figure is null rather than 0; qtestockweb below is a
        /// separate, non-null decimal.
        /// </summary>
        public decimal? qtestock { get; set; }

        /// <summary>
        /// [NotMapped], so qtestockweb is never loaded or stored and reads 0 until assigned.
        /// </summary>
        [NotMapped]
        public decimal qtestockweb { get; set; }
        public string unitevente { get; set; }
        
        public int? siteid { get; set; }
        
        /// <summary>
        /// webid and categoriewebid are nullable longs, so a product with no web id holds null;
        /// isventeweb is a plain bool that defaults to false.
        /// </summary>
        public long? webid { get; set; }

        public bool isventeweb { get; set; }
        public long? categoriewebid { get; set; }
        public string? categorieweblibelle { get; set; }

        public string? souscategorieweb { get; set; }

        /// <summary>
        /// IsProduitWeb is [NotMapped] and separate from webid and isventeweb; the class does not
        /// derive it from either.
        /// </summary>
        [NotMapped]
        public bool IsProduitWeb { get; set; }

        /// <summary>
        /// prixsolde is [NotMapped], so it is 0 on loaded rows until code assigns it.
        /// </summary>
        [NotMapped]
        public decimal prixsolde { get; set; }
    }
}
