/*
 * Records a dated amount for a site with a payment mode, an optional payment status and a
 * printable number. The constructor sets current dates, default mode and status ids, and the site
 * taken from mydbinit.mysite. Getnumber gives sequential numbers that restart each year. GetInfo
 * projects rows into new objects without the site navigation.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Galvalia.Model
{
    public class fpointage
    {
        public fpointage()
        {
            date = System.DateTime.Now;
            datecreation = System.DateTime.Now;
            modereglementid = 2;
            // Requires mydbinit.mysite to be set when any instance is created.
            siteid = mydbinit.mysite.siteid;
            statusreglementid = 3;
        }

        /// <summary>
        /// Only records whose date falls in the given year count. The highest numero plus one is
        /// returned. With none, the number is the year's third and fourth digits followed by
        /// "0001", so a year ending in 31 starts at 310001. The year must have at least four digits
        /// for Substring(2, 2).
        /// </summary>
        public static Int64 Getnumber(IQueryable<fpointage> query,int year)
        {
            var myrecord= query.Select(x => new fpointage{ numero  = x.numero,date=x.date }).Where(x=>x.date.Date.Year==year).OrderByDescending(x => x.numero).FirstOrDefault();
            if (myrecord != null)
            {
                return (myrecord.numero + 1);
            }
            else
            {
                return  Convert.ToInt64(year.ToString().Substring(2, 2) + "0001");
            }

        }

        public static IQueryable<fpointage> GetInfo(IQueryable<fpointage> query) { try { return query.Select(x => new fpointage{ fpointageid = x.fpointageid,siteid = x.siteid,libelle = x.libelle,montant = x.montant,date =x.date,modereglementid = x.modereglementid,modereglement = x.modereglement,datecreation = x.datecreation,numero=x.numero,observation = x.observation,description = x.description,numeroimp = x.numeroimp,statusreglement = x.statusreglement,statusreglementid = x.statusreglementid}); } catch (Exception ex){ return null;}}

        public Int64 fpointageid { get; set; }
        public Int64 numero { get; set; }
        public string numeroimp { get; set; }

        public int siteid { get; set; }
        public virtual site site { get; set; }

        public string libelle { get; set; }

        public DateTime date { get; set; }
        public DateTime datecreation { get; set; }

        public decimal montant { get; set; }

        public int modereglementid { get; set; }
        public virtual modereglement modereglement { get; set; }

        public string description { get; set; }
        public string observation { get; set; }

        public int? statusreglementid { get; set; }
        public virtual statusreglement statusreglement { get; set; }

    }
}
