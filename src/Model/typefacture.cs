/*
 * Holds a typefacture record with a label, a description and a modeid integer.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model
{
    public class typefacture
    {
        public int typefactureid { get; set; }
        public string libelle { get; set; }
        public string description { get; set; }
        public int modeid { get; set; }
    }
}
