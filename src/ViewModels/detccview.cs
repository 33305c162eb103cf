/*
 * Holds one document line as independent auto-properties with starting values. Amounts and
 * quantities are 0, strings are mostly empty, and the two dates take the local time of
 * construction. It also carries a descriptiontechnique text alongside description. No property
 * computes anything from the others, so prices, discounts, tva and totals stay exactly as
 * assigned. Nothing raises change notifications, so a bound view sees only values present when it
 * reads them.
 */
using DevExpress.Mvvm;
using System;
using System.ComponentModel.DataAnnotations;

namespace Galvalia.ViewModels
{
    public class detccview
    {
        public long id { get; set; } = 0;
        public long documentid { get; set; } = 0;
        public DateTime datedocument { get; set; } = DateTime.Now;
        public DateTime datesaisie { get; set; } = DateTime.Now;
        public long produitid { get; set; } = 0;
        /// <summary>
        /// libelle is left without a default and so is null until assigned, unlike every other
        /// string in this type.
        /// </summary>
        public string libelle
        {
            get; set;
        }
        public string code { get; set; } = string.Empty;
        public string reference { get; set; } = string.Empty;
        public string barcode { get; set; } = string.Empty;
        public string description { get; set; } = string.Empty;
        public decimal prixht { get; set; } = 0;
        public decimal prixttc { get; set; } = 0;
        public decimal qte { get; set; } = 0;
        public decimal qtetrans { get; set; } = 0;

        public decimal qtestock { get; set; } = 0;
        public decimal totalht { get; set; } = 0;
        public decimal totalhtnet { get; set; } = 0;

        public decimal remise { get; set; } = 0;
        public decimal remise2 { get; set; } = 0;
        public decimal totalttc { get; set; } = 0;
        public decimal totalttcnet { get; set; } = 0;

        public decimal dc { get; set; } = 0;
        public decimal fodec { get; set; } = 0;

        public decimal tva { get; set; } = 0;
        public int ordre { get; set; } = 0;

        /// <summary>
        /// produit2id is nullable but starts at 0, so code that tests it for null will not find
        /// null on a new row.
        /// </summary>
        public long? produit2id { get; set; } = 0;

        public int prodid { get; set; } = 1;

        public bool isnewrow { get; set; } = true;
        public decimal prixttcnet { get; set; } = 0;
        public decimal htachat { get; set; } = 0;
        public decimal ttcachat { get; set; } = 0;
        public string docorigine { get; set; } = string.Empty;
        public string docorigine1 { get; set; } = string.Empty;
        public string docorigine2 { get; set; } = string.Empty;

        public string taillelibelle { get; set; } = string.Empty;
        public string couleurlibelle { get; set; } = string.Empty;

        /// <summary>
        /// descriptiontechnique starts as an empty string and is kept separate from description;
        /// neither field is copied into the other.
        /// </summary>
        public string descriptiontechnique { get; set; } = string.Empty;

    
    }
}
