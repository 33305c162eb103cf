/*
 * Lookup entity for etatfichesuiveuse states: an id, a libelle and a description.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Galvalia.Model {
    public class etatfichesuiveuse {

        public Int32 etatfichesuiveuseid { get; set; }
        public String libelle { get; set; }
        public String description { get; set; }
    }
}
