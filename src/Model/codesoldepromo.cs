/*
 * Holds one record with a creation date, a private start date, a main start and end date, a base
 * value remiseduau and up to four further steps numbered 2 to 5, each with its own nullable start
 * date, decimal value and on/off flag. GetInfo wraps a query in a projection that copies every
 * property into fresh instances. Palieractif reads only the flags and the numbered start dates to
 * decide which step applies at a given moment.
 */
using System;
using System.Linq;
using DevExpress.Mvvm.Native;
using System.ComponentModel.DataAnnotations;

namespace Galvalia.Model
{
    public class codesoldepromo
    {

        /// <summary>
        /// The four non-nullable dates start at the current local time. datedebut2 to datedebut5
        /// stay null, so a new instance reports step 1 from Palieractif until one of them is set
        /// and its flag turned on.
        /// </summary>
        public codesoldepromo()
        {
            datecreation = DateTime.Now;
            datedebut = DateTime.Now;
            datefin = DateTime.Now;
            datedebutprive = DateTime.Now;
        }

        /// <summary>
        /// Only composes a deferred projection. If composing it throws, for example when query is
        /// null and Select raises ArgumentNullException, the method returns null. Errors raised
        /// later, when the query is enumerated, reach the caller instead.
        /// </summary>
        public static System.Linq.IQueryable<codesoldepromo> GetInfo(System.Linq.IQueryable<codesoldepromo> query)
        {
            IQueryable<codesoldepromo> q = null;
            try
            {
                q = query.Select(x => new codesoldepromo()
                {
                    codesoldepromoid = x.codesoldepromoid,
                    libelle = x.libelle,
                    description = x.description,
                    datedebut = x.datedebut,
                    datefin = x.datefin,
                    datecreation = x.datecreation,
                    datedebutprive = x.datedebutprive,
                    remiseduau = x.remiseduau,
                    isactif = x.isactif,
                    collectsite = x.collectsite,
                    inclussite=x.inclussite,
                    datedebut2 = x.datedebut2,
                    datedebut3 = x.datedebut3,
                    datedebut4 = x.datedebut4,
                    datedebut5=x.datedebut5,
                    remise2 = x.remise2,
                    remise3 = x.remise3,
                    remise4 = x.remise4,
                    remise5=x.remise5,
                    remise2actif = x.remise2actif,
                    remise3actif = x.remise3actif,
                    remise4actif = x.remise4actif,
                    remise5actif = x.remise5actif

                    
                });
            }
            catch (Exception)
            {
                return null;
            }

            return q;
        }

       public int codesoldepromoid { get; set; }
        public DateTime datecreation { get; set; }
        public string libelle { get; set; }
        public DateTime datedebutprive { get; set; }
        public DateTime datedebut { get; set; }
        public DateTime? datedebut2 { get; set; }
        public DateTime? datedebut3 { get; set; }
        public DateTime? datedebut4 { get; set; }
        public DateTime? datedebut5 { get; set; }
        public DateTime datefin { get; set; }
        public string description { get; set; }
        public string collectsite { get; set; }
        /// <summary>
        /// remiseduau has no start date or flag of its own, and Palieractif never reads remiseduau
        /// or remise2 to remise5.
        /// </summary>
        public decimal remiseduau { get; set; }
       public decimal remise2 { get; set; }
       public decimal remise3 { get; set; }
       public decimal remise4 { get; set; }
       public decimal remise5 { get; set; }
        public bool remise2actif { get; set; }
        public bool remise3actif { get; set; }
        public bool remise4actif { get; set; }
        public bool remise5actif { get; set; }
        public bool inclussite { get; set; }
        
        public bool isactif { get; set; }

        /// <summary>
        /// The tier in force at d: the highest of 5, 4, 3, 2 that is flagged active and whose start
        /// date is set and on or before d; 1 when none is.
        /// </summary>
        public int Palieractif(DateTime d)
        {
            // The checks run from the highest step down, so a higher active step wins even if a
            // lower one started later. For example, with remise5actif true but datedebut5 null,
            // and remise3actif true with datedebut3 one day before d, the result is 3.
            if (remise5actif && datedebut5 != null && datedebut5 <= d) return 5;
            if (remise4actif && datedebut4 != null && datedebut4 <= d) return 4;
            if (remise3actif && datedebut3 != null && datedebut3 <= d) return 3;
            if (remise2actif && datedebut2 != null && datedebut2 <= d) return 2;
            return 1;
        }

    }
}
