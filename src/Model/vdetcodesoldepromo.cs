/*
 * Holds one line keyed by detcodesoldepromoid that ties codesoldepromoid to a produitid. The line
 * also carries that product's prices, remise values, classification ids and labels, vente and
 * achat figures and stock flags. The class is only auto-properties with no logic, so every value
 * comes from whatever code fills it. Three trailing properties are marked [NotMapped], which tells
 * a mapper such as Entity Framework Core to skip them; they keep their defaults unless code
 * assigns them after loading.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model {
    public class vdetcodesoldepromo {
        public long detcodesoldepromoid { get; set; }
        public int codesoldepromoid { get; set; }
        public long produitid { get; set; }
        /// <summary>
        /// ancienprix, remise and prixttc sit beside the product's own ttc_vente and remise_vente
        /// further down; nothing in the class links them, so any relation between them is kept by
        /// the code that sets them.
        /// </summary>
        public decimal ancienprix { get; set; }
        public decimal remise { get; set; }
        public decimal prixttc { get; set; }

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

        public decimal ht_vente { get; set; }
        public decimal ttc_vente { get; set; }
        public decimal remise_vente { get; set; }
        public decimal tvavente { get; set; }
        public decimal dcvente { get; set; }
        public decimal fodecvente { get; set; }
        public bool promoactif { get; set; }
        public decimal remiseduau { get; set; }
        /// <summary>
        /// remise2 to remise5 are declared in pairs with prixttc2 to prixttc5; each value is
        /// independent and reads 0 when unset.
        /// </summary>
        public decimal remise2 { get; set; }
        public decimal prixttc2 { get; set; }
        public decimal remise3 { get; set; }
        public decimal prixttc3 { get; set; }
        public decimal remise4 { get; set; }
        public decimal prixttc4 { get; set; }
        public decimal remise5 { get; set; }
        public decimal prixttc5 { get; set; }
        /// <summary>
        /// These two dates are nullable and stay null when absent, unlike datedebut and datefin
        /// below.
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
        /// datedebut and datefin are non-nullable, so an unset value reads as DateTime.MinValue
        /// rather than null; a check for a missing date has to compare against that value.
        /// </summary>
        public DateTime datedebut { get; set; }
        public DateTime datefin { get; set; }

        /// <summary>
        /// [NotMapped] keeps taillelibelle, couleurlibelle and ordre out of the mapping, so a
        /// loaded instance has null labels and ordre 0 until code sets them.
        /// </summary>
        [NotMapped]
        public string taillelibelle { get; set; }
        [NotMapped]
        public string couleurlibelle { get; set; }
        [NotMapped]
        public int ordre { get; set; }
    }
}
