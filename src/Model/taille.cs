/*
 * Plain data record keyed by tailleid with a required taillelibelle. DefaultValue(false) on bloque
 * is metadata only and matches the bool default, so new rows start with bloque false.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;


namespace Galvalia.Model
{
    public class taille
    {
        [Key]
        public int tailleid { get; set; }
        [Required]
        public string taillelibelle { get; set; }
        public string description { get; set; }
        [DefaultValue(false)]
        public bool bloque { get; set; }
        public int ordre { get; set; }
        public string libelleweb {  get; set; }
        public long webid { get; set; }
        
    }
}
