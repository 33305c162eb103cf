/*
 * Holds a category with the same fields as category under its own names; libellecourt here has no
 * Required attribute, so it may be null.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel;

namespace Galvalia.Model
{
    public class category2
    {
        public int category2id { get; set; }
        [Required]
        public string category2libelle { get; set; }
        
        public string libellecourt { get; set; }
        public string description { get; set; }
        /// <summary>
        /// DefaultValue is metadata only and does not set ordre or bloque.
        /// </summary>
        [DefaultValue(0)]
        public int ordre { get; set; }
        [DefaultValue(false)]
        public bool bloque { get; set; }
        public long webid { get; set; }
        public string libelleweb { get; set; }
    }
}
