/*
 * Holds one line identified by detreassortid and linked to reassortid, naming two sites as
 * siteexpid/siteexplibelle and sitedestid/sitedestlibelle. It carries a stock figure for each of
 * those sites and the qtetrans, qteentree and qtesortie quantities. A copy of the product's code,
 * labels, classification, vente and achat price fields and flags completes the line. It is only
 * auto-properties with no logic, so every value is whatever the filling code assigned.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model
{
    public class vdetreassort
    {
        public long detreassortid { get; set; }
        public long reassortid { get; set; }
        /// <summary>
        /// The class does not require siteexpid and sitedestid to differ; both read 0 when unset.
        /// </summary>
        public int siteexpid { get; set; }
        public string siteexplibelle { get; set; }
        public int sitedestid { get; set; }
        public string sitedestlibelle { get; set; }
        /// <summary>
        /// qtestockexp and qtestockdest are per-site figures separate from the single qtestock
        /// further down; qtetrans, qteentree and qtesortie are stored as given, with no relation
        /// enforced here.
        /// </summary>
        public decimal qtestockexp { get; set; }
        public decimal qtestockdest { get; set; }
        public decimal qtetrans { get; set; }
        public decimal qteentree { get; set; }
        public decimal qtesortie { get; set; }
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
        /// groupeid is nullable, unlike familleid and sousfamilleid above, so a product with no
        /// groupe holds null rather than 0.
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
        public decimal remiseduau { get; set; }
        /// <summary>
        /// Nullable dates that hold null when absent; nothing here checks that one precedes the
        /// other.
        /// </summary>
        public DateTime? datedebutremise { get; set; }
        public DateTime? datefinremise { get; set; }
        public bool isfidelite { get; set; }
        public decimal remise_max { get; set; }
        /// <summary>
        /// fournisseurid and the four category ids are nullable and their libelle fields are
        /// annotated string?, so readers have to handle null for each pair.
        /// </summary>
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
        
        //Achat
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
        /// unitevente is a plain string with no initializer, so it is null unless assigned.
        /// </summary>
        public string unitevente { get; set; }
    }
}
