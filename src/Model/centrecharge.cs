/*
 * Declares a record with an integer id plus abrege and libelle strings that validation requires.
 */
using System.ComponentModel.DataAnnotations;

namespace Galvalia.Model
{
    public class centrecharge
    {
        public int centrechargeid { get; set; }
        [Required]
        public string abrege { get; set; }
        [Required]
        public string libelle { get; set; }
    }
}
