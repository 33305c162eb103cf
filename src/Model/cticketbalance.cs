/*
 * Models a ticket balance record that belongs to a site and a cash journal and may link to a
 * ticket. It also offers two static query helpers. Getcticketbalance projects any query into new
 * instances that copy most fields. Getticketbalance finds one record by its numero with a much
 * narrower projection.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Galvalia.Model
{
    public class cticketbalance
    {
        /// <summary>
        /// Both dates default to the local current time, so a newly built record has them set
        /// without the caller assigning them.
        /// </summary>
        public cticketbalance()
        {

            cticketbalancedate = DateTime.Now;
            datecreation = DateTime.Now;
        }
        public static IQueryable<cticketbalance> Getcticketbalance(IQueryable<cticketbalance> query)
        {

            // The projection copies the navigation properties too, but leaves ipbalance,
            // codebalance and codemagasin at their defaults.
            return query.Select(x => new cticketbalance
            {
                cticketbalanceid = x.cticketbalanceid,
                siteid = x.siteid,
                site = x.site,
                cticketbalancenumero = x.cticketbalancenumero,
                cticketbalancedate = x.cticketbalancedate,
                cticketid = x.cticketid,
                cticket = x.cticket,
                datecreation = x.datecreation,
                journalcaisse = x.journalcaisse,
                journalcaisseid = x.journalcaisseid,
                totalqte = x.totalqte,
                totalttc = x.totalttc,
                cticketname = x.cticketname

            
            });

        }
        public static cticketbalance Getticketbalance(IQueryable<cticketbalance> query,string numm)
        {
            // Only the id and numero are copied, so every other field of the result is a default.
            // The match is exact, and the method returns null when nothing matches or the first
            // row when several do.
            return query.Select(x => new cticketbalance
            {
                cticketbalanceid = x.cticketbalanceid,
                
                cticketbalancenumero = x.cticketbalancenumero,
               
            

            }).Where(x => x.cticketbalancenumero == numm).FirstOrDefault();
        }


        public long cticketbalanceid { get; set; }
        public string cticketname { get; set; }
        public string ipbalance{ get; set; }

        public int siteid { get; set; }
        public virtual site site { get; set; }
        public string cticketbalancenumero{ get; set; }
        public DateTime datecreation { get; set; }
        public DateTime cticketbalancedate { get; set; }
        
     

        [DataType(DataType.Currency)]
		 public Decimal totalttc { get; set; }
        [DataType(DataType.Currency)]
        public Decimal totalqte { get; set; }

        public long journalcaisseid { get; set; }
        public virtual journalcaisse journalcaisse { get; set; }

		/// <summary>
		/// Unlike siteid and journalcaisseid, this key is nullable, so a balance can exist without
		/// a linked ticket.
		/// </summary>
		public long? cticketid { get; set; }
		public virtual cticket cticket { get; set; }
		public string? codebalance { get; set; }
        public string? codemagasin { get; set; }


    }
}
