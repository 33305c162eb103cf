/*
 * Flat line-level record with no logic, shaped like statdetfbrview but numbered by ffacturenumero.
 * It adds three docorigine strings, a nullable detfblid and produit2code. Amounts, quantities and
 * labels are plain settable values, so any agreement between totals and prices comes from whoever
 * fills the object.
 */
namespace Galvalia.Model
{
	public class statdetffactureview 
    {
		public long id {get; set;}
		public long ffacturenumero {get; set;}
		public long documentid {get; set;}
		/// <summary>
		/// These DateTime values are not nullable, so an unset one reads as DateTime.MinValue
		/// instead of null.
		/// </summary>
		public System.DateTime datedocument{get; set;}
		public System.DateTime datesaisie{get; set;}
		public System.DateTime date{get; set;}
		public long produitid {get; set;}
		public long produit2id {get; set;}
		public long prodid {get; set;}
		public string libelle{get; set;}
		public string code {get; set;}
		public string produitcode{get; set;}
		public string reference{get; set;}
		public string barcode{get; set;}
		/// <summary>
		/// Only fournisseurid, categoryid and category4id may be null here; familleid,
		/// sousfamilleid, siteid and the other int ids default to zero.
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
		public decimal totalht  {get; set;}
		public decimal totalhtnet  {get; set;}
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
		/// <summary>
		/// Three separate string slots with no shared structure; each can be null on its own.
		/// </summary>
		public string docorigine1{get; set;}
		public string docorigine2{get; set;}
		public string docorigine3{get; set;}
		/// <summary>
		/// Nullable long, so a line need not refer to any detfblid. produit2code is a plain string
		/// stored beside the numeric produit2id.
		/// </summary>
		public long? detfblid {get; set;}
		public string produit2code{get; set;}
       

    }


}
