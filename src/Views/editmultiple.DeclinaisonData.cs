/*
 * Holds one row of product variant data as plain settable properties, beside an empty partial part
 * of the editmultiple window; no logic runs here.
 */
using System.Windows;

namespace Galvalia.Views
{
    public partial class editmultiple : Window
    {
    }

    public class declinaisondata
    {
        public long produitid { get; set; }
        public long produit2id { get; set; }
        /// <summary>
        /// Only detid is nullable, so a row can lack it, while unset long and int ids default to
        /// zero.
        /// </summary>
        public long? detid { get; set; }
        public int ordree { get; set; }
        public string produitlibelle { get; set; }
        public string produitcode { get; set; }
        public string produit2code { get; set; }
        public string barcode2 { get; set; }
        public string reference { get; set; }
        public string couleurlibelle { get; set; }
        public string taillelibelle { get; set; }
        public int tailleid { get; set; }
        public int couleurid { get; set; }
        /// <summary>
        /// The three quantities are independent decimals; nothing here ties them together.
        /// </summary>
        public decimal qtestock { get; set; }
        public decimal qtedispo { get; set; }
        public decimal qtetrans { get; set; }
    }
}
