/*
 * Holds a batch of terminal data going from one site to a receiving site, with a state id,
 * confirmation flag, two dates, total quantity and description. The constructor sets both dates to
 * the current local time, the site from mydbinit.mysite and the state to 0. GetInfo projects a
 * query into instances that copy every stored field and both site navigations.
 */
using System;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model
{
    public class terminaldata
    {
        public terminaldata()
        {
            // DateTime.Now is read twice, so the two dates can differ slightly.
            terminaldatadate = DateTime.Now;
            datecreation = DateTime.Now;
            // mydbinit.mysite must be set before construction.
            siteid = mydbinit.mysite.siteid;
            etatterminaldataid = 0;
        }

        public static IQueryable<terminaldata> GetInfo(IQueryable<terminaldata> query)
        {
            try
            {
                // Select is deferred, so the query runs when the caller enumerates the result,
                // after this method has returned.
                return query.Select(x => new terminaldata
                {
                    terminaldataid= x.terminaldataid,
                    terminaldatadate = x.terminaldatadate,
                    siteid = x.siteid,
                    site = x.site,
                    etatterminaldataid = x.etatterminaldataid,
                    siterecepteurid = x.siterecepteurid,
                    siterecepteur = x.siterecepteur,
                    confirmer= x.confirmer,
                    datecreation = x.datecreation,
                    totalqte = x.totalqte,
                    description = x.description,
                });
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        public long terminaldataid { get; set; }
        public int siteid { get; set; }
        public virtual site? site { get; set; }
        public int etatterminaldataid { get; set; }
        /// <summary>
        /// siterecepteurid and siterecepteur form a second link to site, separate from siteid, for
        /// the receiving site.
        /// </summary>
        public int siterecepteurid { get; set; }
        public virtual site? siterecepteur { get; set; }
        public bool confirmer { get; set; }
        public DateTime datecreation { get; set; }
        public DateTime terminaldatadate { get; set; }
        [DataType(DataType.Currency)]
        public decimal totalqte { get; set; }
        public string description { get; set; }
        
    }
}
