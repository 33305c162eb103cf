/*
 * Same shape as statusfacture: an int key, libelle, description and a couleur string.
 */
namespace Galvalia.Model{

	public class statusreglement 
    {
		public int statusreglementid { get; set; }
		public string libelle { get; set; }
		public string description { get; set; }
		public string couleur { get; set; }
		
    }


}
