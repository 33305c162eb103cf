/*
 * Flat row that holds a produit's stock totals at stockid level, together with famille,
 * sousfamille, vente and achat figures and fournisseur, category and site columns. Detail lines of
 * type stockstcview can hang off it through dtcts. dtcts is not a mapped column, so calling code
 * has to fill it.
 */
using System;
using Galvalia.Model;
using DevExpress.Mvvm.POCO;
using System.ComponentModel.DataAnnotations;
using Dapper;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using DevExpress.Data;
using System.ComponentModel.DataAnnotations.Schema;


namespace Galvalia.Model
{
    public class stocksview
    {
        /// <summary>
        /// Unlike stockstcview, this row has no stock2id or produit2id; the per-line breakdown
        /// lives in dtcts.
        /// </summary>
        public long stockid { get; set; }
        public long produitid { get; set; }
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
        public DateTime? datedebutremise { get; set; }
        public DateTime? datefinremise { get; set; }
        public bool isfidelite { get; set; }
        public decimal remise_max { get; set; }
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
        /// <summary>
        /// site is a plain string here, whereas stockstcview names the same slot sitelibelle and
        /// other models use a site navigation object.
        /// </summary>
        public string site { get; set; }
        /// <summary>
        /// Not initialized, so it is null until assigned. As an ObservableCollection it raises
        /// change notifications when lines are added or removed, and bound views can react to
        /// those.
        /// </summary>
        [NotMapped]
        public ObservableCollection<stockstcview> dtcts { get; set; }
    }
}
