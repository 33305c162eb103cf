/*
 * Names a list report with an entity name and a row spacing; the constructor sets the spacing to 5
 * so every new list starts with it.
 */
namespace Galvalia.Model
{
   public class reportlist
    {
        public reportlist()
        {
            this.rowsspacing = 5;
        }
        public int reportlistid { get; set; }
        [System.ComponentModel.DataAnnotations.Required]
        public string reportlibelle { get; set; }
        public string entety_name { get; set; }
        public int rowsspacing { get; set; }


    }
}
