/*
 * Holds a record keyed by couleurid, with a required couleurlibelle and couleurcode, an optional
 * description and libelleweb, a webid, and a bloque flag whose declared default is false.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel;


namespace Galvalia.Model
{
   public  class couleur
    {
        [Key]
        public int couleurid { get; set; }

        [Required]
        public string couleurlibelle { get; set; }

        public string description { get; set; }

        [Required]
        public string couleurcode { get; set; }
        public string libelleweb { get; set; }

        public long webid { get; set; }

        [DefaultValue(false)]
        public bool bloque { get; set; }
    }
}
