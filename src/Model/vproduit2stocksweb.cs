/*
 * Describes a row like vproduit2stock with added web fields: categoriewebid, categorieweblibelle,
 * souscategorieweb, productwebid and variationwebid. It also adds an entreeencour quantity and a
 * computed SKU string. The static Getproduit2stockInfo copies a list of rows into new instances
 * holding a chosen subset of fields, keeping each row's own ttc_vente. Two properties are
 * [NotMapped]: qte, which code sets, and SKU, which is built on each read from produitcode,
 * couleurlibelle and taillelibelle. vproduitstockprix holds a list of these rows as lsvariations.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace Galvalia.Model {
    public class vproduit2stocksweb {
        /// <summary>
        /// Returns a new list with one new vproduit2stocksweb per input row, in order, copying the
        /// initializer's fields, ttc_vente and the five web fields included. Properties absent from
        /// it come back as 0, false or null: qte, produitlibellecourt, tarif, promoactif,
        /// remiseduau, remise_max, fournisseurid, fournisseur, remise_achat, tvaachat, fodecachat,
        /// dcachat, isvente, isachat, isstock, entreeencour, unitevente, siteid and stockinducator.
        /// SKU needs no copy, since it is rebuilt from the copied produitcode, couleurlibelle and
        /// taillelibelle.
        /// </summary>
        public static List<vproduit2stocksweb> Getproduit2stockInfo(List<vproduit2stocksweb> query) {

            // A null query makes Select throw ArgumentNullException, and an empty one gives an
            // empty list; ToList runs the projection immediately.
            return query.Select(x => new vproduit2stocksweb {
                produit2id = x.produit2id,
                produitid = x.produitid,
                produitcode = x.produitcode,
                produitlibelle = x.produitlibelle,
                reference = x.reference,
                barcode2 = x.barcode2,
                familleid = x.familleid,
                famillelibelle = x.famillelibelle,
                sousfamilleid = x.sousfamilleid,
                sousfamillelibelle = x.sousfamillelibelle,
                declinaison = x.declinaison,
                taxefamilleid = x.taxefamilleid,
                ht_achat = x.ht_achat,
                ht_vente = x.ht_vente,
                ttc_achat = x.ttc_achat,
                ttc_vente = x.ttc_vente,
                remise_vente = x.remise_vente,
                dcvente = x.dcvente,
                tvavente = x.tvavente,
                fodecvente = x.fodecvente,
                qtestock = x.qtestock,
                category2id = x.category2id,
                category2libelle = x.category2libelle,
                category3id = x.category3id,
                category3libelle = x.category3libelle,
                category4id = x.category4id,
                category4libelle = x.category4libelle,
                categoryid = x.categoryid,
                categorylibelle = x.categorylibelle,
                couleurcode = x.couleurcode,
                couleurid = x.couleurid,
                couleurlibelle = x.couleurlibelle,
                tailleid = x.tailleid,
                taillelibelle = x.taillelibelle,
                isfidelite = x.isfidelite,
                ordree = x.ordree,
                categoriewebid = x.categoriewebid,
                categorieweblibelle = x.categorieweblibelle,
                souscategorieweb = x.souscategorieweb,
                productwebid = x.productwebid,
                variationwebid = x.variationwebid
            }).ToList();
        }


        public long produit2id { get; set; }
        public long produitid { get; set; }
        public string produitcode { get; set; }
        /// <summary>
        /// [NotMapped] keeps qte out of the mapping, so it is 0 on loaded rows until code sets it;
        /// it is an int, unlike the decimal quantities elsewhere.
        /// </summary>
        [NotMapped]
        public int qte { get; set; }
        public string produitlibelle { get; set; }
        public string produitlibellecourt { get; set; }
        public string reference { get; set; }
        public string barcode2 { get; set; }
        public int familleid { get; set; }
        public string famillelibelle { get; set; }
        public int sousfamilleid { get; set; }
        public string sousfamillelibelle { get; set; }
        /// <summary>
        /// SKU is read-only and [NotMapped], so it is rebuilt on every read and never stored.
        /// </summary>
        [NotMapped]
        public string SKU
        {
            get
            {
                // Joins the three values with hyphens, and a null part becomes empty text. For
                // produitcode "A10", couleurlibelle "red" and taillelibelle "L" the result is
                // "A10-red-L"; with couleurlibelle null it is "A10--L".
                return $"{produitcode}-{couleurlibelle}-{taillelibelle}";
            }
        }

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
        public decimal ht_achat { get; set; }
        public decimal ttc_achat { get; set; }
        public decimal remise_achat { get; set; }
        public decimal tvaachat { get; set; }
        public decimal fodecachat { get; set; }
        public decimal dcachat { get; set; }

        public bool isvente { get; set; }
        public bool isachat { get; set; }
        public bool isstock { get; set; }
        public decimal qtestock { get; set; }
        /// <summary>
        /// entreeencour is a decimal kept apart from qtestock; nothing here adds the two together.
        /// </summary>
        public decimal entreeencour { get; set; }
        public string unitevente { get; set; }
        public string taillelibelle { get; set; }
        public int tailleid { get; set; }
        public string couleurlibelle { get; set; }
        public string couleurcode { get; set; }
        public int couleurid { get; set; }

        public int? siteid { get; set; }
        public int ordree { get; set; }

        public string stockinducator { get; set; }

        /// <summary>
        /// categoriewebid and its two labels are nullable here, while productwebid and
        /// variationwebid below are plain longs that read 0 when unset.
        /// </summary>
        public long? categoriewebid { get; set; }
        public string? categorieweblibelle { get; set; }
        public string? souscategorieweb { get; set; }

        public long productwebid { get; set; }
        public long variationwebid { get; set; }

    }
}
