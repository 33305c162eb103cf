/*
 * Lookup record with an int key and two text fields, libelle and description.
 */
namespace Galvalia.Model{

	public class statuscheque 
    {
		public int statuschequeid { get; set; }
		public string libelle { get; set; }
		public string description { get; set; }
		
    }


}
