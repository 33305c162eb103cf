/*
 * A supplier family with a required label, a description and a bloque flag. New fournisseur
 * objects default to family id 100.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Galvalia.Model
{
    public class fournisseurfamille
    {
        public Int32 fournisseurfamilleid { get; set; }

        [Required]
        public string fournisseurfamillelibelle { get; set; }

        public string description { get; set; }

        [DefaultValue(false)]
        public bool bloque { get; set; }

    
    }
}
