/*
 * Holds the data for one movement line of a document: identifiers, date, type, number and status,
 * plus decimal amounts HT, TTC, ACOMPTE, RESTE, Debit and Credit.
 */
using System;

namespace Galvalia.Models
{
    public class Mouvement
    {
        public long Documentid { get; set; }
        public DateTime Date { get; set; }
        /// <summary>
        /// The text fields start as empty strings rather than null.
        /// </summary>
        public string Type { get; set; } = "";
        public string Numero { get; set; } = "";
        public string Statut { get; set; } = "";
        public decimal HT { get; set; }
        public decimal TTC { get; set; }
        public decimal ACOMPTE { get; set; }
        public decimal RESTE { get; set; }
        public decimal Debit { get; set; }
        public decimal Credit { get; set; }
    }
}
