/*
 * Flat shape of a bonachat in which client, modepiece, etatfacture, employee and user are plain
 * strings instead of navigation objects, with the client phone added as clienttel. There is no
 * constructor or method, so the dates stay at DateTime.MinValue unless whatever fills the object
 * sets them. Unlike bonachat, it carries no caissier.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model
{
    public class bonachatsview 
    {
      
        public long bonachatid { get; set; }
        public long clientid { get; set; }
        public string client { get; set; }
        public string clienttel { get; set; }

        public int siteid { get; set; }
        public long bonachatnumero { get; set; }
        public string numerointerne { get; set; }
        public int modepieceid { get; set; }
        public string modepiece { get; set; }
        public int etatfactureid { get; set; }
        public string etatfacture { get; set; }
        public bool cloture { get; set; }
        public DateTime datecreation { get; set; }
        public DateTime bonachatdate { get; set; }
        [DataType(DataType.Currency)]
        public decimal totalttc { get; set; }
        [DataType(DataType.Currency)]
        public decimal acompte { get; set; }
        [DataType(DataType.Currency)]
        public decimal netapayer { get; set; }
        public string description { get; set; }
        public long? contrebonid { get; set; }
        public decimal montantinit { get; set; }
        public int? employeeid { get; set; }
        public string employee { get; set; }
        public int? userid { get; set; }
        public string user { get; set; }
        public virtual Boolean iscontrebon { get; set; }
        public long? initialbonachatid { get; set; }
        public virtual Boolean bloque { get; set; }
        /// <summary>
        /// As in bonachat, DefaultValue does not set the value; the property starts at zero as the
        /// decimal default.
        /// </summary>
        [DefaultValue(0)]
        public decimal totalfidelite { get; set; }
    }
}
