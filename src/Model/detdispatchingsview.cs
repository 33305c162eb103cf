/*
 * Holds one dispatching line flattened with the labels of its sending and receiving sites,
 * product, size, colour and state, so each row carries both ids and display text. The three
 * NotMapped quantities are not read from storage and are left for other code to fill after
 * loading.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics.CodeAnalysis;

namespace Galvalia.Model
{
    public class detdispatchingsview
    {
        public Int64 detdispatchingid {get;set;}
        public Int64 dispatchingid {get;set;}
        public Int64 dispatchingnumero {get;set;}
        public int siteid { get;set;}
        public string site { get;set;}
        /// <summary>
        /// A second site id beside siteid, so each row names both the sending site and the
        /// receiving site.
        /// </summary>
        public int siterecepteurid { get;set;} 
        public string siterecepteur { get;set;}
        public Int64 produitid { get;set;}
        public string produitlibelle { get;set;}
        public string barcode2 { get;set;}
        public string reference { get;set;}
        public string produitcode { get; set;}
        [DataType(DataType.Currency)]
        public decimal qte { get;set;}
        public DateTime datecreation { get;set;}
        public DateTime dispatchingdate { get; set;}
        public string description { get; set; }
        /// <summary>
        /// Nullable, so a row may have no secondary product.
        /// </summary>
        public Nullable<Int64> produit2id { get; set; }
        public int tailleid { get; set; }
        public string taillelibelle { get; set; }
        public int couleurid { get; set; }
        public string couleurlibelle { get; set; }
        public string couleurcode { get; set; }
        public int etatdispatchingid { get; set; }
        public int ordre { get; set; }
        public int prodid { get; set; }
        public int produitordree { get; set; }
        public string etatdispatchinglibelle { get; set; }
        /// <summary>
        /// NotMapped keeps Entity Framework from reading or writing these three quantities, so they
        /// stay 0 until code assigns them.
        /// </summary>
        [NotMapped]
        public decimal qtevente { get; set; }
        [NotMapped]
        public decimal qtedp { get; set; }
        [NotMapped]
        public decimal qtestock { get; set; }
    }
}
