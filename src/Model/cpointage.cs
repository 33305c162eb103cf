/*
 * Holds one numbered record per site with an amount, a date, a creation date, a modereglement and
 * an optional statusreglement. The constructor fills defaults, including the site taken from
 * mydbinit.mysite. Getnumber derives the next numero for a year from the records already visible
 * in a query. GetInfo projects the stored columns and the two reglement navigations into new
 * instances.
 */
using System;
using System.Linq;
using System.Windows;

namespace Galvalia.Model
{
    public class cpointage
    {
        public cpointage()
        {
            date = DateTime.Now;
            datecreation = DateTime.Now;
            modereglementid = 2;
            // siteid is read from mydbinit.mysite when the object is constructed, so that value
            // must be ready before any new cpointage is created.
            siteid = mydbinit.mysite.siteid;
            statusreglementid = 3;

        }
        
        /// <summary>
        /// Takes the highest numero among records whose date falls in the given year and adds one.
        /// If there are none, it returns the year's third and fourth digits followed by 0001, so a
        /// year ending in 25 gives 250001.
        /// </summary>
        public static long Getnumber(IQueryable<cpointage> query,int year)
        {
            cpointage p = query.Select(x => new cpointage()
            {
                numero= x.numero,
                date=x.date,
                

            }).Where(x => x.date.Date.Year == year).OrderByDescending(x => x.numero).FirstOrDefault();


            if (p != null)
            {
                return p.numero + 1;
            }
            // Substring(2,2) needs at least four characters, so a year below 1000 throws
            // ArgumentOutOfRangeException here.
            return Convert.ToInt64(year.ToString().Substring(2,2)+ "0001");

        }
        

        /// <summary>
        /// Returns null if composing the projection throws, such as for a null query. Only siteid
        /// is copied; the site navigation is left unset.
        /// </summary>
        static public IQueryable<cpointage> GetInfo(IQueryable<cpointage> query)
        {

            try
            {
                return query.Select(x => new cpointage()
                {
                    cpointageid = x.cpointageid,
                    siteid = x.siteid,
                    libelle = x.libelle,
                    montant = x.montant,
                    date = x.date,
                    modereglementid = x.modereglementid,
                    modereglement = x.modereglement,
                    datecreation = x.datecreation,
                    
                    numero = x.numero,
                    observation =x.observation,
                    description=x.description,
                    numeroimp=x.numeroimp,
                 


                    statusreglement = x.statusreglement,
                    statusreglementid = x.statusreglementid,

                });
            }
            catch (Exception e)
            {
                return null;
            }
        }

        public long cpointageid { get; set; }

        public long numero { get; set; }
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

        /// <summary>
        /// statusreglementid is nullable while modereglementid is not; the constructor still gives
        /// a new record a status id of 3.
        /// </summary>
        public int? statusreglementid { get; set; }
        public virtual statusreglement statusreglement { get; set; }



    }
}
