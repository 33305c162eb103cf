/*
 * Lookup entity for the etageemplacement level that emplacement links to, with libelle, numero and
 * description.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Galvalia.Model {

    public class etageemplacement {

        public Int32 etageemplacementid { get; set; }
        public String libelle { get; set; }
        public Int32 numero { get; set; }
        public String description { get; set; }
    }
}
