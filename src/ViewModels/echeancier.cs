/*
 * Holds one echeancier row as settable properties, plus an optional list of detreleveclient items
 * exposed through Detecheanciers; no logic runs on any value.
 */
using System.Collections.Generic;
using System;
using System.Runtime.CompilerServices;
using Galvalia;
using DevExpress.Data.Filtering;
using Galvalia.Model;


namespace Galvalia.ViewModels
{
    public class echeancier
    {

        /// <summary>
        /// Never initialized here, so Detecheanciers returns null until a list is assigned; the
        /// setter stores the given reference as is.
        /// </summary>
        private List<detreleveclient> detecheanciers;

        //public value
        public long detid { get; set; }
        public int priorite { get; set; }
        public string libelle { get; set; }
        public string mode { get; set; }
        public string docid { get; set; }
        public decimal debit { get; set; }
        public decimal credit { get; set; }
        public decimal debit30 { get; set; }
        public decimal debit60 { get; set; }
        public decimal debit90 { get; set; }
        public decimal debit120 { get; set; }
        public decimal debitplus120 { get; set; }
        public decimal solde { get; set; }
        public DateTime date { get; set; }

        public List<detreleveclient> Detecheanciers
        {
            get { return detecheanciers; }
            set { detecheanciers = value; }
        }

        public bool isvisible { get; set; }
        /// <summary>
        /// Empty constructor leaves defaults: zero amounts, null strings, false isvisible and
        /// DateTime.MinValue for date.
        /// </summary>
        public echeancier()
        {
        }
    }
}
