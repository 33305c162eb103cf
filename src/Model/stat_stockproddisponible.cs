/*
 * Flat per-site data row with no behaviour. Compared with stat_stockprod2disponible it has no
 * produit2id, taillelibelle, couleurlibelle, ordree or stock_min, and it adds a nullable groupeid.
 */
namespace Galvalia.Model
{

	public class stat_stockproddisponible 
    {
		public int siteid {get; set;}
		public long produitid {get; set;}
		public decimal qtestock {get; set;}
		public decimal qtetrans {get; set;}
		public long? fournisseurid {get; set;}
		public int familleid {get; set;}
		public int sousfamilleid {get; set;}
		public int? category2id {get; set;}
		public int? groupeid {get; set;}
		public int? category4id {get; set;}
		public string reference {get; set;}
		public string produitcode {get; set;}
		public string produitlibelle {get; set;}
		public string sousfamillelibelle {get; set;}

	}


}
