/*
 * Flattens a product variant with its product, family, category, supplier, size, colour, sale and
 * purchase pricing, tax, unit and stock settings into one shape, plus a computed SKU.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model
{
    public class produitctview
    {

        /// <summary>
        /// Computed on each read and has no column. Example: produitcode "AB1", couleurlibelle
        /// "Rouge", taillelibelle "M" gives "AB1-Rouge-M"; a null part becomes empty, giving
        /// "AB1--M" when the colour is missing.
        /// </summary>
        [NotMapped]
        public string SKU => $"{produitcode}-{couleurlibelle}-{taillelibelle}";

    public long produitid { get; set; }

        public long produit2id { get; set; }

        public string produit2code { get; set; }

        public string produitcode { get; set; }

        public string codeparent { get; set; }

        public string produitlibelle { set; get; }

        public string produitlibellecourt { set; get; }

        public string reference { get; set; }

        public string barcode2 { get; set; }


        public int familleid { get; set; }

        public string famillelibelle { get; set; }

        public int sousfamilleid { get; set; }
        public string sousfamillelibelle { get; set; }


        public bool declinaison { get; set; }

        public int taxefamilleid { get; set; }

        /// <summary>
        /// Sale prices, tax and discount values are separate stored decimals; nothing in this class
        /// computes ttc_vente from ht_vente.
        /// </summary>
        public decimal ht_vente { get; set; }
        public decimal ttc_vente { set; get; }
        public decimal remise_vente { set; get; }

        public decimal tvavente { set; get; }

        public decimal dcvente { set; get; }

        public decimal fodecvente { set; get; }

        public string tarif { get; set; }

        public bool promoactif { get; set; }
        public decimal remiseduau { get; set; }

        /// <summary>
        /// Nullable, so a promotion may have no start or end date.
        /// </summary>
        public DateTime? datedebutremise { get; set; }

        public DateTime? datefinremise { get; set; }
        public bool isfidelite { get; set; }

        public decimal remise_max { get; set; }


        /// <summary>
        /// Size, colour, supplier and category ids are nullable, so a variant may lack any of them;
        /// each id has a paired label string beside it.
        /// </summary>
        public int? tailleid { get; set; }

        public string taillelibelle { set; get; }

        public int? couleurid { get; set; }
        public string couleurlibelle { get; set; }

        /// <summary>
        /// Has no column and stays zero unless set.
        /// </summary>
        [NotMapped]
        public decimal qtestock { get; set; }

        
        public string couleurcode { get; set; }


        public long? fournisseurid { get; set; }
        public string fournisseur { get; set; }

        public int? categoryid { get; set; }
        public string categorylibelle { get; set; }

        public int? category2id { get; set; }
        public string category2libelle { get; set; }

        public int? category3id { get; set; }
        public string category3libelle { get; set; }

        public int? category4id { get; set; }
        public string category4libelle { get; set; }


        /// <summary>
        /// Purchase fields mirror the sale fields above.
        /// </summary>
        public decimal ht_achat { get; set; }
        public decimal ttc_achat { set; get; }
        public decimal remise_achat { set; get; }

        public decimal tvaachat { set; get; }

        public decimal fodecachat { get; set; }
        public decimal dcachat { get; set; }

        public int uniteid { get; set; }

        public string unitevente { get; set; }
        public string uniteachat { get; set; }
        public string unitestockage { get; set; }


        public int tailleordre { get; set; }
        public int ordree { get; set; }


        public bool isstock { get; set; }
        public bool isvente { get; set; }
        public bool isachat { get; set; }
        public decimal stock_min { get; set; }
        public decimal stock_max { get; set; }
        public decimal qtebarcode { get; set; }
        public decimal ttcapresremise { get; set; }

         public  string couleurlibelleweb { get; set; }
        public int? couleurwebid { get; set; }
         public string taillelibelleweb { get; set; }




    }
}
