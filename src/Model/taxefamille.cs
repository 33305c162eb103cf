/*
 * Holds a tax family with separate purchase and sale values for dc, fodec and tva, plus a
 * description and a bloque flag. Validation requires taxefamillelibelle.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model
{
    public class taxefamille
    {
        public int taxefamilleid { get; set; }
        [Required]
        public string taxefamillelibelle { get; set; }       
        public decimal dcachat{ get; set; }
        public decimal dcvente { get; set; }
        public decimal fodecachat { get; set; }
        public decimal fodecvente { get; set; }
        public decimal tvaachat { get; set; }
        public decimal tvavente { get; set; }
        public string description { get; set; }
        [DefaultValue(false)]
        public bool bloque { get; set; }
    }
}
