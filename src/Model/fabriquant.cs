/*
 * Lookup entity for fabriquant, which entreeprod may reference: an id, a libelle and a
 * description.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Galvalia.Model {
    public class fabriquant {

        public Int32 fabriquantid { get; set; }
        public String libelle { get; set; }
        public String description { get; set; }
    }
}
