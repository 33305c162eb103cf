/*
 * Holds one flat row of dates, amounts and labels, with no key attribute, navigation properties or
 * methods; its values are set by whatever code builds the rows.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model
{
    public class detreleveclient
    {
        /// <summary>
        /// detid and typeid are numbers while docid is text. No property is marked as a key.
        /// </summary>
        public long detid { get; set; }
        public long typeid { get; set; }
        public string typelibelle { get; set; }
        public int priorite { get; set; }
        public int annee { get; set; }
        public DateTime dateoperation { get; set; }
        public string designation { get; set; }
        public string mode { get; set; }
        public string etat { get; set; }
        public string docid { get; set; }
        public decimal qte { get; set; }
        public decimal pu { get; set; }
      public decimal remise { get; set; }
        public decimal punet { get; set; }
        public decimal debit { get; set; }
        public decimal credit { get; set; }
        public decimal debit30 { get; set; }
        public decimal debit60 { get; set; }
        public decimal debit90 { get; set; }

        public decimal debit120 { get; set; }


        public decimal debitplus120 { get; set; }
        public decimal solde { get; set; }
        /// <summary>
        /// echeance is a date and jecheance an integer. isvisible has no default set here, so it
        /// starts false.
        /// </summary>
        public DateTime echeance { get; set; }

        public int jecheance { get; set; }

        public bool isvisible { get; set; }

    }
    
}
