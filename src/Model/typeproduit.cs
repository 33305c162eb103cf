/*
 * Holds a typeproduit record with a label that validation requires and an optional description.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model
{
    public class typeproduit
    {
        public int typeproduitid { get; set; }
        [Required]
        public string typeproduitlibelle { get; set; }       
        public string description { get; set; }
    }
}
