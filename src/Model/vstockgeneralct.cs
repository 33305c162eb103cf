/*
 * Holds one stock row per product and site. It carries physical, in-progress, virtual and reserved
 * quantities, stock values at several purchase and sale bases, and the product's descriptive,
 * pricing, supplier and category data. Mapped members are filled from the data source. The members
 * marked NotMapped are left out of the mapping, so they start at zero after loading and hold only
 * what code assigns to them.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model
{
    public class vstockgeneralct
    {

        /// <summary>
        /// produitid and siteid are both non-nullable, so each row names one product at one site.
        /// </summary>
        public long produitid { get; set; }



        public int  siteid { get; set; }
        public decimal qtestock { get; set; }
        /// <summary>
        /// This class enforces no relationship among qtestock, the in-progress entries and exits,
        /// stockvirtuel and stockreserve; any consistency between them comes from the source.
        /// </summary>
        public decimal entreeencour { get; set; }
        public decimal sortieencour { get; set; }
        public decimal stockvirtuel { get; set; }
        public decimal stockreserve { get; set; }
        /// <summary>
        /// These are stock values for each basis named in the suffix. They are stored figures, not
        /// derived here from qtestock and the unit prices below.
        /// </summary>
        public decimal valeurstkhtbrutachat { get; set; }
        public decimal valeurstkhtachat { get; set; }
        public decimal valeurstkpmp { get; set; }
        public decimal valeurstkdernachat { get; set; }
        public decimal valeurstkttcachat { get; set; }

        public decimal valeurstkhtvente { get; set; }
        public decimal valeurstkttcvente { get; set; }

        public string produitcode { get; set; }
        public string produitlibelle { get; set; }
        public string produitlibellecourt { get; set; }
        public string reference { get; set; }
        public string barcode2 { get; set; }

        public int typeproduitid { get; set; }

        public int familleid { get; set; }
        public string famillelibelle { get; set; }
        public int sousfamilleid { get; set; }
        public string sousfamillelibelle { get; set; }
        public int taxefamilleid { get; set; }

        public decimal ht_vente { get; set; }
        public decimal ttc_vente { get; set; }
        public decimal remise_vente { get; set; }
        public decimal tvavente { get; set; }
        public decimal dcvente { get; set; }
        public decimal fodecvente { get; set; }
        public bool promoactif { get; set; }
        public decimal remiseduau { get; set; }
        public DateTime? datedebutremise { get; set; }
        public DateTime? datefinremise { get; set; }
        public bool isfidelite { get; set; }
        public bool ispack { get; set; }


        public bool isvente { get; set; }
        public bool isachat { get; set; }
        public bool isstock { get; set; }
        public bool ismasque { get; set; }



        public decimal remise_max { get; set; }

        public long? fournisseurid { get; set; }
        /// <summary>
        /// The supplier label is named fournisseur here, not fournisseurlibelle, and it pairs with
        /// the nullable fournisseurid.
        /// </summary>
        public string fournisseur { get; set; }
        public int? categoryid { get; set; }
        public string categorylibelle { get; set; }
        public int? category2id { get; set; }
        public string category2libelle { get; set; }
        public int? category3id { get; set; }
        public string category3libelle { get; set; }
        public int? category4id { get; set; }
        public string category4libelle { get; set; }

        public decimal ht_achat { get; set; }
        public decimal prix_revient { get; set; }
        public decimal dernachat { get; set; }
        public decimal ttc_achat { get; set; }
        public decimal remise_achat { get; set; }
        public decimal tvaachat { get; set; }
        public decimal fodecachat { get; set; }
        public decimal dcachat { get; set; }

        public string sitelibelle { get; set; }
        /// <summary>
        /// siteordree is a non-nullable int and defaults to 0 when unset.
        /// </summary>
        public int siteordree { get; set; }

        public string siteabrege { get; set; }
        public bool isstocksite { get; set; }


        /// <summary>
        /// NotMapped keeps Entity Framework from reading or writing these quantities. Each starts
        /// at 0 on a loaded row and holds only what code assigns after loading.
        /// </summary>
        [NotMapped]
        public decimal qtevente { get; set; }
        [NotMapped]
        public decimal qteachat { get; set; }
        [NotMapped]
        public decimal qtetransfert { get; set; }
        [NotMapped]
        public decimal qteinout { get; set; }
        [NotMapped]
        public decimal qteecart { get; set; }



        /// <summary>
        /// qtecalcule and qtecalcule2 are also unmapped and stay 0 until assigned.
        /// </summary>
        [NotMapped]
        public decimal qtecalcule { get; set; }
        [NotMapped]
        public decimal qtecalcule2 { get; set; }



    }
}
