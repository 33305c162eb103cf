/*
 * Holds one bonentree with its client, site and totals. Query helpers give the next yearly number,
 * find a record by number, and build a full projection that also carries the detbonentrees lines.
 * The constructor fills siteid from mydbinit.mysite, so that must be set up before any bonentree
 * is created, including the objects built by the projections.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel.DataAnnotations.Schema;
namespace Galvalia.Model
{
    public class bonentree
    {
        public bonentree()
        {
            bonentreedate = DateTime.Now;
            datecreation = DateTime.Now;
            siteid=mydbinit.mysite.siteid;
        }
        public static long Getnumber(IQueryable<bonentree> query, int year)
        {
            // Filters on the year of bonentreedate and takes the highest number across the whole
            // query; no site filter is applied.
            var b = query
               .Select(x => new bonentree {bonentreenumero = x.bonentreenumero, bonentreedate = x.bonentreedate })
               .Where(x => x.bonentreedate.Year == year).OrderByDescending(x => x.bonentreenumero).FirstOrDefault();
            if (b != null)
            {
                return b.bonentreenumero + 1;
            }
            // The fallback puts a fixed 100 between the year and 00001, so the first number of a
            // year is the four year digits followed by 10000001.
            return Convert.ToInt64(string.Concat(year, 100, "00001"));
        }
        public static bonentree Getbonentree(IQueryable<bonentree> query, long numm)
        {
            var b = query
               .Select(x => new bonentree { bonentreeid = x.bonentreeid, bonentreenumero = x.bonentreenumero })
               .Where(x => x.bonentreenumero == numm).FirstOrDefault();
            // Only the id and number are filled; the result is null when nothing matches.
            return b;
        }
        public long bonentreeid { get; set; }
        public long? clientid { get; set; }
        public virtual client client { get; set; }
        public int siteid { get; set; }
        public virtual site site { get; set; }
        public long bonentreenumero { get; set; }
        public string numerointerne { get; set; }
        public DateTime datecreation { get; set; }
        public DateTime bonentreedate { get; set; }
        public decimal totalht { get; set; }
        public decimal totalttc { get; set; }
        public string description { get; set; }
        /// <summary>
        /// Not stored as a column; GetbonentreeInfo copies it from the source row.
        /// </summary>
        [NotMapped]
        public ObservableCollection<detbonentree> detbonentrees { get; set; }
        public static IQueryable<bonentree> GetbonentreeInfo(IQueryable<bonentree> query)
        {
            return query.Select(x => new bonentree()
            {
                bonentreeid = x.bonentreeid,
                clientid = x.clientid,
                client = x.client,
                siteid = x.siteid,
                site = x.site,
                bonentreenumero = x.bonentreenumero,
                bonentreedate = x.bonentreedate,
                numerointerne = x.numerointerne,
                datecreation = x.datecreation,
                description = x.description,
                detbonentrees = x.detbonentrees,
                totalht = x.totalht,
                totalttc = x.totalttc,
            }
               );
        }
    }
}
