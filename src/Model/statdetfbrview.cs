/*
 * Flat line-level record with no logic. It joins a document line (documentid, fbrnumero, qte, prix
 * and total amounts) with product, fournisseur, category, famille, site, taille and couleur
 * labels. Every figure is stored as given, and nothing here recomputes totals from qte and prices.
 */
namespace Galvalia.Model
{
	public class statdetfbrview 
    {
		public long id {get; set;}
		public long fbrnumero {get; set;}
		public long documentid {get; set;}
		/// <summary>
		/// None of the three DateTime values is nullable, so an unset one reads as
		/// DateTime.MinValue rather than null.
		/// </summary>
		public System.DateTime datedocument{get; set;}
		public System.DateTime datesaisie{get; set;}
		public System.DateTime date{get; set;}
		public long produitid {get; set;}
		public long produit2id {get; set;}
		public long prodid {get; set;}
		public string libelle {get; set;}
		public string code {get; set;}
		public string produitcode{get; set;}
		public string reference{get; set;}
		public string barcode{get; set;}
		/// <summary>
		/// fournisseurid, categoryid and category4id may be null, while familleid, sousfamilleid
		/// and the other int ids always hold a value, zero when unset.
		/// </summary>
		public long? fournisseurid{get; set;}
		public string fournisseurlibelle{get; set;}
		public System.Nullable<int> categoryid{get; set;}
		public string categorylibelle{get; set;}
		public System.Nullable<int> category4id{get; set;}
		public string category4libelle{get; set;}
		public int familleid {get; set;}
		public string famillelibelle{get; set;}
		public int sousfamilleid {get; set;}
		public string sousfamillelibelle{get; set;}
		public string taillelibelle{get; set;}
		public string couleurlibelle{get; set;}
		public decimal qtestock {get; set;}
		public decimal prixht {get; set;}
		public decimal prixttc {get; set;}
		public decimal qte {get; set;}
		public decimal qtetrans {get; set;}
		public bool isnewrow {get; set;}
		/// <summary>
		/// The ht and ttc totals, each with a net counterpart, are independent decimals; the class
		/// keeps no link between any of them.
		/// </summary>
		public decimal totalht {get; set;}
		public decimal totalhtnet {get; set;}
		public decimal remise {get; set;}
		public decimal remise2 {get; set;}
		public decimal totalttc {get; set;}
		public decimal totalttcnet {get; set;}
		public decimal dc {get; set;}
		public decimal fodec {get; set;}
		public decimal tva {get; set;}
		public decimal prixttcnet {get; set;}
		public string sitelibelle{get; set;}
		public int siteid {get; set;}
		public string description{get; set;}
		public int ordre {get; set;}
		public int tailleid {get; set;}
		public int couleurid {get; set;}
		public int typeproduitid {get; set;}
	} 
}
