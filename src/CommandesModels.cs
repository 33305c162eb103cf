/*
 * Plain data classes for the receivables, client statement, filter and allocation reports. Each
 * one is a set of get/set properties that other code fills and reads, with no shared state and no
 * required call order. The only logic is the read-only nbjretard on lignecreance, which works out
 * a lateness count in days from echeance, resteapayer and today's date each time it is read.
 */
using System;
using System.Collections.ObjectModel;
using Galvalia.Model;

namespace Galvalia
{
    #region Reports
    public class lignecreance
    {
        public string? commercial { get; set; }
        public string clientlibelle { get; set; }
        public string clientville { get; set; }
        public string clientzone { get; set; }
        public string typend { get; set; }
        public string piecetype { get; set; }
        public string piecenumero { get; set; }
        public DateTime date { get; set; }
        public DateTime? echeance { get; set; }
        /// <summary>
        /// This is recomputed on every read against DateTime.Today, so the result changes from one
        /// day to the next even though no setter is called.
        /// </summary>
        public int nbjretard {
            get
            {
                int nbjret = 0;
                  
                // The result is zero unless echeance has a value, that date is earlier than today,
                // and resteapayer is at least 0.1. A line settled down to a few cents therefore
                // counts as not late. Example: an echeance ten days ago with resteapayer 5.00
                // gives 10, but resteapayer 0.05 gives 0, and an echeance of today or later also
                // gives 0.
                if (echeance.HasValue)
                {
                    // TimeSpan.Days keeps only the whole days of the span, so any time-of-day part
                    // on echeance is truncated, not rounded.
                    if (echeance.Value < DateTime.Today&&resteapayer >= 0.1M)
                        nbjret = (DateTime.Today -echeance.Value).Days;
                }
                return nbjret;
            }
        }
        public decimal montantht { get; set; }
        public decimal montant { get; set; }
        public decimal montantpaye { get; set; }
        public decimal resteapayer { get; set; }
        public decimal soldeclient { get; set; }

        public string etatlibelle { get; set; }

    }

    /// <summary>
    /// model du relevé client
    /// </summary>
    public class Resultreleve
    {
        /// <summary>
        /// These are the statement lines. The decimal totals next to them are separate stored
        /// values, so nothing here recalculates them when the collection changes.
        /// </summary>
        public ObservableCollection<detreleveclient> Detreleves { get; set; }
        public decimal soldeactuel { get; set; }
        public decimal soldefinal { get; set; }
        public decimal totalfacture { get; set; }
        public decimal totalnaffect { get; set; }
        public decimal totalbl { get; set; }
        public decimal totalbr { get; set; }
        public decimal totalavoir { get; set; }
        public decimal totalreglement { get; set; }
        public decimal totalecheance { get; set; }
        public decimal totalimpaye { get; set; }
        public decimal restefacture { get; set; }
        public decimal resteavoir { get; set; }
        public decimal restebl { get; set; }
        public decimal restebr { get; set; }
    }
    /// <summary>
    /// Both dates are nullable, so either end of the range can be left unset. clientid and modeid
    /// default to 0.
    /// </summary>
    public class customfilters
    {
        public long clientid { get; set; }
        public int modeid { get; set; }
        public DateTime? datedebut { get; set; }
        public DateTime? datefin { get; set; }
    }
    /// <summary>
    /// Regleemnt avec details awffecté view
    /// </summary>
    public class vcreglementgraffect
    {
        public long creglementid { get; set; }
        public long documentid { get; set; }
        public long clientid { get; set; }
        public DateTime date { get; set; }
        public DateTime echeance { get; set; }
        public int typeid { get; set; }
        public int statusreglementid { get; set; }
        public int modereglementid { get; set; }
        public decimal montant { get; set; }
        public decimal montantaffect { get; set; }
        public decimal montantav { get; set; }
        public decimal totalaffect { get; set; }
        public decimal diff { get; set; }
    }
    /// <summary>
    /// fcatures avec details affecté
    /// </summary>
    public class vcfacturegraffect
    {
        public long documentid { get; set; }
        public long clientid { get; set; }
        public long documentnumero { get; set; }
        public DateTime documentdate { get; set; }
        public decimal totalttc { get; set; }
        public decimal netapayer { get; set; }
        public decimal rspaye { get; set; }
        public decimal acompte { get; set; }
        public decimal totalreg1 { get; set; }
        public decimal totalreg2 { get; set; }
        public decimal totalav1 { get; set; }
        public decimal totalrs { get; set; }
        public decimal totalreg { get; set; }
        public decimal resteapayer { get; set; }
    }
    
    #endregion
}
