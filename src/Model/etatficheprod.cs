/*
 * Lookup entity for etatficheprod states. It carries couleurcode and priorite, but no method here
 * applies ordering by priorite.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Galvalia.Model {
    public class etatficheprod {

        public Int32 etatficheprodid { get; set; }
        public String libelle { get; set; }
        public String description { get; set; }
        public String couleurcode { get; set; }
        public Int32 priorite { get; set; }
    }
}
