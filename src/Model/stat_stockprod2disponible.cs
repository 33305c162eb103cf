/*
 * Plain data row with no behaviour: per-site figures keyed by siteid, produitid and produit2id,
 * with decimal quantities, a decimal stock_min and text labels.
 */
namespace Galvalia.Model
{

	public class stat_stockprod2disponible 
    {
		public int siteid {get; set;}
		public long produitid {get; set;}
		public long produit2id {get; set;}
		public decimal qtestock {get; set;}
		public decimal qtetrans {get; set;}
		/// <summary>
		/// Nullable, so a row may lack fournisseurid, while the int ids below read as zero when
		/// unset.
		/// </summary>
		public long? fournisseurid {get; set;}
		public int familleid {get; set;}
		public int sousfamilleid {get; set;}
		public int? category2id {get; set;}
		public int? category4id {get; set;}
		public string reference {get; set;}
		public string produitcode {get; set;}
		public string produitlibelle {get; set;}
		public string sousfamillelibelle {get; set;}
		public string taillelibelle {get; set;}
		public string couleurlibelle {get; set;}
		public int ordree { get; set; }
		public decimal stock_min {get; set;}
	}


}
