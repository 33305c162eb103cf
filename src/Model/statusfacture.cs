/*
 * Lookup record: an int key plus libelle, description and a couleur string.
 */
namespace Galvalia.Model{

	public class statusfacture 
    {
		public int statusfactureid { get; set; }
		public string libelle { get; set; }
		public string description { get; set; }
		public string couleur { get; set; }
		
    }


}
