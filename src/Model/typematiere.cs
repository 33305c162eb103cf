/*
 * Holds a typematiere record with a code that is not nullable, and a label and description that
 * are nullable strings.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model
{
    public class typematiere
    {
        public int typematiereid { get; set; }
        public string code { get; set; }
        public string? libelle { get; set; }
        public string? description { get; set; }
    }
}
