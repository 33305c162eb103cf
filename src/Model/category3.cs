/*
 * Holds a category with required full and short labels, an optional description, a display order,
 * a blocked flag and a web id and label.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel;

namespace Galvalia.Model
{
    public class category3
    {
        public int category3id { get; set; }
        [Required]
        public string category3libelle { get; set; }
        [Required]
        public string libellecourt { get; set; }
        public string description { get; set; }
        /// <summary>
        /// DefaultValue is metadata only; ordre and bloque start at 0 and false by C# default.
        /// </summary>
        [DefaultValue(0)]
        public int ordre { get; set; }
        [DefaultValue(false)]
        public bool bloque { get; set; }
        public long webid { get; set; }
        public string libelleweb { get; set; }
    }
}
