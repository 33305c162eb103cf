/*
 * Lookup entity for etatdevis states: an integer id, a libelle and a description.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Galvalia.Model {
    public class etatdevis {

        public Int32 etatdevisid { get; set; }
        public String libelle { get; set; }
        public String description { get; set; }

    }
}
