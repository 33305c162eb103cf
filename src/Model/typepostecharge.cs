/*
 * Holds a typepostecharge record with an id and a required label.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model
{
    public class typepostecharge
    {
        public int typepostechargeid { get; set; }
        [Required]
        public string libelle { get; set; }       
    }
}
