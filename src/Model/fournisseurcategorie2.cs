/*
 * A second, separate supplier category with a required label, an optional description and a bloque
 * flag defaulting to false.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Galvalia.Model
{
    public class fournisseurcategorie2
    {
        public Int32 fournisseurcategorie2id { get; set; }
        [Required]
        public string libelle { get; set; }

        public string description { get; set; }

        [DefaultValue(false)]
        public bool bloque { get; set; }
  
    }
}
