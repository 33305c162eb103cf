/*
 * Flat row that joins one stock2 line with produit, famille, sousfamille, taille, couleur,
 * fournisseur, category and site columns, the vente and achat figures, and the valeurstk totals.
 * The class has no logic, so every value arrives already resolved from wherever the rows are read.
 * The NotMapped decimals lie outside the stored columns and stay zero until calling code sets
 * them.
 */
using System;
using Galvalia.Model;
using DevExpress.Mvvm.POCO;
using System.ComponentModel.DataAnnotations;
using Dapper;
using System.Windows.Forms;
using DevExpress.Data;
using System.ComponentModel.DataAnnotations.Schema;


namespace Galvalia.Model
{
    public class stockstcview
    {
        /// <summary>
        /// stock2id, stockid, produitid and produit2id carry the same-named keys found on stock2,
        /// so a row can be traced back to one stock2 line.
        /// </summary>
        public long stock2id { get; set; }
        public long stockid { get; set; }
        public long produitid { get; set; }
        public long produit2id { get; set; }
        public string produit2code { get; set; }

        public string produitcode { get; set; }
        public string produitlibelle { get; set; }
        public string produitlibellecourt { get; set; }
        public string codeparent { get; set; }
        public string reference { get; set; }
        public string barcode2 { get; set; }
        public int typeproduitid { get; set; }
        public int familleid { get; set; }
        public string famillelibelle { get; set; }
        public int sousfamilleid { get; set; }
        public string sousfamillelibelle { get; set; }
        public int taxefamilleid { get; set; }
        public decimal ht_vente { get; set; }
        public DateTime datedepart { get; set; }
        public decimal qtedepart { get; set; }
        /// <summary>
        /// qtestock, stockvirtuel, stockreserve, entreeencour and sorieencour share their names
        /// with stock2, which also keeps calculated variants; this view has only the plain ones.
        /// </summary>
        public decimal qtestock { get; set; }
        public decimal stockvirtuel { get; set; }
        public decimal stockreserve { get; set; }
        public decimal ttc_vente { get; set; }
        public decimal remise_vente { get; set; }
        public decimal tvavente { get; set; }
        public decimal dcvente { get; set; }
        public decimal fodecvente { get; set; }
        public bool promoactif { get; set; }
        public decimal remiseduau { get; set; }
        /// <summary>
        /// These dates are nullable, so a row can carry no datedebutremise or datefinremise at all.
        /// </summary>
        public DateTime? datedebutremise { get; set; }
        public DateTime? datefinremise { get; set; }
        public bool isfidelite { get; set; }
        public decimal remise_max { get; set; }
        /// <summary>
        /// The nullable ids let a row have no taille, couleur, fournisseur or any of the four
        /// category ids; code that reads the paired libelle strings must allow for null.
        /// </summary>
        public int? tailleid { get; set; }
        public string taillelibelle { get; set; }
        public int? couleurid { get; set; }
        public string couleurlibelle { get; set; }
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
        public decimal ht_achat { get; set; }
        public decimal ttc_achat { get; set; }
        public decimal remise_achat { get; set; }
        public decimal tvaachat { get; set; }
        public decimal fodecachat { get; set; }
        public decimal dcachat { get; set; }
        public Int32 siteid { get; set; }
        public string sitelibelle { get; set; }
        public int ordree { get; set; }
        /// <summary>
        /// The valeurstk figures are values as loaded; this class does not compute them from
        /// qtestock and the unit figures.
        /// </summary>
        public decimal valeurstkhtbrutachat { get; set; }
        public decimal valeurstkhtachat { get; set; }
        public decimal valeurstkpmp { get; set; }
        public decimal valeurstkdernachat { get; set; }
        public decimal valeurstkttcachat { get; set; }
        public decimal valeurstkhtvente { get; set; }
        public decimal valeurstkttcvente { get; set; }
        public decimal entreeencour { get; set; }
        public decimal sorieencour { get; set; }
        /// <summary>
        /// NotMapped keeps these seven decimals out of the mapped columns. They default to zero on
        /// each row and hold results the program works out after loading.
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
        [NotMapped]
        public decimal qtecalcule { get; set; }
        [NotMapped]
        public decimal qtecalcule2 { get; set; }
    }
}
