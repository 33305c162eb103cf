/*
 * A plain data holder with no behaviour: each id (userid, employeeid, siteid, caisseid, agencebid)
 * sits beside a text field, plus dateouverture, the nullable datecloture, the isclosed flag and
 * several decimal amounts.
 */
using System;
using System.ComponentModel;

namespace Galvalia.Model
{
    public class journalcaisseview
    {
        public journalcaisseview() { }

        public long journalcaisseid { get; set; }
        public int userid { get; set; }
        public string? user { get; set; }
        public int employeeid { get; set; }
        public string? employee { get; set; }
        public int caissierclotureid { get; set; }
        public int siteid { get; set; }
        public string? site { get; set; }
        public DateTime dateouverture { get; set; }
        /// <summary>
        /// Nullable, so a row can have no closing date at all.
        /// </summary>
        public DateTime? datecloture { get; set; }
        public bool isclosed { get; set; }
        /// <summary>
        /// DefaultValue only attaches metadata; it does not set the property, which starts at the
        /// decimal default of zero anyway.
        /// </summary>
        [DefaultValue(0)]
        public decimal fondcaisse { get; set; }
        [DefaultValue(0)]
        public decimal montantcloture { get; set; }
        [DefaultValue(0)]
        public decimal montanttheorique { get; set; }
        [DefaultValue(0)]
        public decimal montantdepense { get; set; }
        [DefaultValue(false)]
        public bool envoyee { get; set; }
        /// <summary>
        /// Unlike the other ids this one is nullable, so a row may have no caisseid.
        /// </summary>
        public int? caisseid { get; set; }
        public string? caisse { get; set; }
        public int agencebid { get; set; }
        public string? agence { get; set; }
    }
}
