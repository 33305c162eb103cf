/*
 * Flat inventory line record with no logic. It carries the same product, category, site and amount
 * fields as the other stat views, plus optional client and employee links with their nom and
 * commercial texts, a retour flag, htachat and ttcachat amounts, and a nullable journalcaisseid
 * with two journee dates.
 */
namespace Galvalia.Model
{
	public class statdetinventaireview 
    {
		public long id {get; set;}
		public long inventairenumero {get; set;}
		public long documentid {get; set;}
		/// <summary>
		/// clientid and employeeid are nullable, so a line may have neither. The nom and commercial
		/// strings beside them are independent and are not filled from those ids here.
		/// </summary>
		public long? clientid{get; set;}
		public string nom {get; set;}
		public long? employeeid{get; set;}
		public string commercial {get; set;}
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
		/// <summary>
		/// A plain bool that defaults to false; nothing in this class sets or reads it.
		/// </summary>
		public bool retour {get; set;}
		public bool isnewrow {get; set;}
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
		/// <summary>
		/// Two more independent decimals stored beside the sale prices; this class computes no
		/// margin or total from them.
		/// </summary>
		public decimal htachat {get; set;}
		public decimal ttcachat {get; set;}
		public string sitelibelle{get; set;}
		public int siteid {get; set;}
		public string description{get; set;}
		public int ordre {get; set;}
		public int tailleid {get; set;}
		public int couleurid {get; set;}
		public int typeproduitid {get; set;}
		/// <summary>
		/// Nullable, so a line may belong to no journalcaisseid. The two journee dates that follow
		/// are non-nullable and read as DateTime.MinValue when unset, even when no journal is set.
		/// </summary>
		public long? journalcaisseid {get; set;}
		public System.DateTime datedebutjournee{get; set;}
		public System.DateTime datefinjournee{get; set;}
       
    }


}
