/*
 * Defines a record with an integer key, a required label, an optional description and a blocked
 * flag marked with a false default.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model
{
    public class gamme2
    {
        [Key] public int gamme2id { get; set; }
        [Required] public string gamme2libelle { get; set; }
        public string description { get; set; } 
        [DefaultValue(false)] public bool bloque { get; set; }
    }
}
