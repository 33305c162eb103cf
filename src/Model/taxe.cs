/*
 * Holds a named tax with a description and a bloque flag. Validation requires taxelibelle.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model
{
    public class taxe
    {
        public int taxeid { get; set; }
        [Required]
        public string taxelibelle { get; set; }
        public string description { get; set; }
        [DefaultValue(false)]
        public bool bloque { get; set; }
    }
}
