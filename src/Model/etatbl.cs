/*
 * Lookup entity for etatbl states: an integer id, a libelle and a description.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Galvalia.Model {
    public class etatbl {

        public Int32 etatblid { get; set; }
        public String libelle { get; set; }
        public String description { get; set; }

    }
}
