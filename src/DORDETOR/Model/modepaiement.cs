/*
 * Data-only class: an integer id, two strings and a Boolean flag, with no logic.
 */
using System;

namespace DORDETOR.Model
{
    public class modepaiement


    {
        public int modepaiementid { get; set; }
        public string libelle { get; set; }
        public string description { get; set; }
        public Boolean bloque { get; set; }
    }
}
