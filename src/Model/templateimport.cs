/*
 * Holds an import template with a required label and a table name string.
 */
using System.ComponentModel.DataAnnotations;

namespace Galvalia.Model
{
    public class templateimport
    {
        public int templateimportid { get; set; }
        [Required]
        public string libelle { get; set; }
        public string tablename { get; set; }
    }
}
