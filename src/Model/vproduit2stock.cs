/*
 * Describes a row keyed by produit2id and produitid, with the parent product's code, labels,
 * classification, vente and achat prices, qtestock, and taille and couleur data. Its one static
 * method, Getproduit2stockInfo, takes a list of these rows and builds new instances. Each new
 * instance copies a chosen subset of fields and forces ttc_vente to a single given value.
 * Everything else is plain auto-properties with no logic.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Galvalia.Model {
    public class vproduit2stock {
        /// <summary>
        /// Returns a new list with one new vproduit2stock per input row, in the same order, each
        /// with ttc_vente set to ttcvente instead of the row's own value. For example, rows with
        /// ttc_vente 12.5 and 20 passed with ttcvente 15 both come back with 15. Properties missing
        /// from the initializer come back as null, 0 or false: produitlibellecourt, groupeid,
        /// tarif, promoactif, remiseduau, both remise dates, remise_max, fournisseurid,
        /// fournisseur, remise_achat, tvaachat, fodecachat, dcachat, isvente, isachat, isstock,
        /// unitevente, siteid and stockinducator.
        /// </summary>
        public static List<vproduit2stock> Getproduit2stockInfo(List<vproduit2stock> query,decimal ttcvente) {
            
            // Select on a null query throws ArgumentNullException, and an empty list gives an
            // empty list; ToList runs the projection at once, so later changes to query do not
            // show in the result.
            return query.Select(x => new vproduit2stock {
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
                ttc_vente = ttcvente,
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
                produit2code = x.produit2code
            }).ToList();
        }
        public long produit2id {  get; set; }
        public long produitid { get; set; }
        public string produitcode { get; set; }
        /// <summary>
        /// produit2code is annotated as nullable, and the projection above copies it unchanged.
        /// </summary>
        public string? produit2code { get; set; }
        public string produitlibelle { get; set; }
        public string produitlibellecourt { get; set; }
        public string reference { get; set; }
        public string barcode2 { get; set; }
        public int familleid { get; set; }
        public string famillelibelle { get; set; }
        public int sousfamilleid { get; set; }
        public string sousfamillelibelle { get; set; }
 
        /// <summary>
        /// groupeid is nullable, unlike familleid and sousfamilleid, so a row with no groupe holds
        /// null.
        /// </summary>
        public int? groupeid { get; set; }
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
        /// <summary>
        /// Nullable dates that hold null when no value is set.
        /// </summary>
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
        public string unitevente { get; set; }
        /// <summary>
        /// The taille and couleur ids are plain ints that read 0 when unset, while their libelle
        /// and code strings read null.
        /// </summary>
        public string taillelibelle { get; set; }
        public int tailleid { get; set; }
        public string couleurlibelle { get; set; }
        public string couleurcode { get; set; }
        public int couleurid { get; set; }
        
        /// <summary>
        /// siteid is nullable here, whereas vproduitstock declares it as a plain int.
        /// </summary>
        public int? siteid { get; set; }
        /// <summary>
        /// ordree is an int copied as is by Getproduit2stockInfo.
        /// </summary>
        public int ordree { get; set; }

        /// <summary>
        /// stockinducator is a plain string, null unless assigned.
        /// </summary>
        public string stockinducator { get; set; }



    }
}
