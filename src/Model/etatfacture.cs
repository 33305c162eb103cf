/*
 * Lookup entity for etatfacture states, which favoir references through etatfactureid.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Galvalia.Model {
    public class etatfacture {

        public Int32 etatfactureid { get; set; }
        public String libelle { get; set; }
        public String description { get; set; }
    }
}
