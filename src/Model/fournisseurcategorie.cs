/*
 * A supplier category with a required label, an optional description and a bloque flag that
 * defaults to false.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Galvalia.Model
{
    public class fournisseurcategorie
    {
        public Int32 fournisseurcategorieid { get; set; }
        [Required]
        public string libelle { get; set; }

        public string description { get; set; }

        [DefaultValue(false)]
        public bool bloque { get; set; }
  
    }
}
