/*
 * Defines a record with required full and short labels, an order, a blocked flag, a remise with
 * its own flag, an optional start and end date and a web flag, with no checks between them.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model
{
    public class groupe
    {
        public int groupeid { get; set; }
        [Required] public string groupelibelle { get; set; }
        [Required] public string libellecourt { get; set; }
        public string description { get; set; }
        [DefaultValue(0)] public int ordre { get; set; }
        [DefaultValue(false)] public bool bloque { get; set; }
        public decimal remise { get; set; }
        public bool remisebloque { get; set; }
        public DateTime? datedebut { get; set; }
        public DateTime? datefin { get; set; }
        public bool hideinweb { get; set; }
    }
}
