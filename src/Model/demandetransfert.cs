/*
 * Models a transfer request between a sender site and a receiving site, with money totals, an
 * optional vehicle, driver and cash journal, and a state. The constructor fills in the current
 * site, user and timestamps. Static helpers take an existing query and add projections or filters
 * to it. Getnumber works out the next yearly number, the single-record lookups return trimmed
 * objects, and the two Info methods build list queries that include the navigation objects.
 */
using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using DevExpress.Mvvm.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model
{
    public class demandetransfert
    {
        /// <summary>
        /// Reads mydbinit.mysite and mydbinit.CurrentUser, so both must be set before any instance
        /// is created. All four dates start at the same moment.
        /// </summary>
        public demandetransfert() 
        { 
            demandetransfertdate = DateTime.Now;
            datecreation= DateTime.Now;
            siteid = mydbinit.mysite.siteid;
            datedebut = DateTime.Now;
            datefin = DateTime.Now;
            userid = mydbinit.CurrentUser.userid;
        }
        /// <summary>
        /// Numbers restart each year. If the year already has requests, the highest number plus one
        /// is returned, for example 240017 gives 240018. Otherwise the last two digits of the year
        /// are followed by 0001, so year 2024 gives 240001. Only the number and date are projected,
        /// since nothing else is needed.
        /// </summary>
        public static long Getnumber(IQueryable<demandetransfert> query,int year)
        {
            
            var x = query
                .Select(e=> new demandetransfert { 
                    demandetransfertnumero = e.demandetransfertnumero,
                    demandetransfertdate = e.demandetransfertdate                     
                })
                .Where(e => e.demandetransfertdate.Date.Year == year)
                .OrderByDescending(e => e.demandetransfertnumero)
                .FirstOrDefault();
            if (x != null)
            {
                return x.demandetransfertnumero + 1;
            }
            else
            {
                // Substring(2, 2) needs a year of at least four digits. A shorter year makes it
                // throw ArgumentOutOfRangeException.
                return Convert.ToInt64(year.ToString().Substring(2, 2) + "0001");
            }
        }
        /// <summary>
        /// Returns an object holding only the id and number of the first request with that number,
        /// or null if none matches. Other fields keep their defaults.
        /// </summary>
        public static demandetransfert? Getdemandetransfert(IQueryable<demandetransfert> query, long numm)
        {
            return query.Select(x => new demandetransfert
            {
                demandetransfertid = x.demandetransfertid,
                demandetransfertnumero = x.demandetransfertnumero,
                
            }).Where(x => x.demandetransfertnumero == numm).FirstOrDefault();
        }
        /// <summary>
        /// Looks up by id rather than by number. It returns the id, number and date, or null if no
        /// row matches.
        /// </summary>
        public static demandetransfert? Getbl2(IQueryable<demandetransfert> query, long myblid)
        {
            return query.Select(x => new demandetransfert
            {
                demandetransfertid = x.demandetransfertid,
                demandetransfertnumero = x.demandetransfertnumero,
                demandetransfertdate = x.demandetransfertdate,
                
            }).Where(x => x.demandetransfertid == myblid).FirstOrDefault();
        }

        /// <summary>
        /// Builds the list query, copying the scalar fields and the site, receiving site, driver,
        /// vehicle and cash journal objects. The user and state fields are not copied, so they keep
        /// their defaults.
        /// </summary>
        public static IQueryable<demandetransfert> GetdemandetransfertInfo(IQueryable<demandetransfert> query)
        {
            return query.Select(x => new demandetransfert
            {
                demandetransfertid = x.demandetransfertid,
                siteid = x.siteid,
                siterecepteurid = x.siterecepteurid,
                site = x.site,
                siterecepteur = x.siterecepteur,
                demandetransfertnumero = x.demandetransfertnumero,
                demandetransfertdate = x.demandetransfertdate,
                numerointerne = x.numerointerne,
                confirmer = x.confirmer,
                datecreation = x.datecreation,
                totalbrutht = x.totalbrutht,
                remise = x.remise,
                vremise = x.vremise,
                totalnetht = x.totalnetht,
                totaltva = x.totaltva,
                totalttc = x.totalttc,
                acompte = x.acompte,
                netapayer = x.netapayer,
                totalqte = x.totalqte,
                description = x.description,
                trajet = x.trajet,
                datedebut = x.datedebut,
                datefin = x.datefin,
                chauffeurid = x.chauffeurid,
                chauffeur = x.chauffeur,
                vehiculeid = x.vehiculeid,
                vehicule = x.vehicule,
                journalcaisseid = x.journalcaisseid,
                journalcaisse = x.journalcaisse,
               
            });
        }
        /// <summary>
        /// Builds the same projection as GetdemandetransfertInfo and also copies userid and the
        /// user object.
        /// </summary>
        public static IQueryable<demandetransfert> GetdemandetransfertInfo2(IQueryable<demandetransfert> query, IQueryable<etatdemandetransfert> query2)
        {
            return query.Select(x => new demandetransfert
            {
                demandetransfertid = x.demandetransfertid,
                siteid = x.siteid,
                siterecepteurid = x.siterecepteurid,
                site = x.site,
                siterecepteur = x.siterecepteur,
                demandetransfertnumero = x.demandetransfertnumero,
                demandetransfertdate = x.demandetransfertdate,
                numerointerne = x.numerointerne,
                confirmer = x.confirmer,
                datecreation = x.datecreation,
                totalbrutht = x.totalbrutht,
                remise = x.remise,
                vremise = x.vremise,
                totalnetht = x.totalnetht,
                totaltva = x.totaltva,
                totalttc = x.totalttc,
                acompte = x.acompte,
                netapayer = x.netapayer,
                totalqte = x.totalqte,
                description = x.description,
                trajet = x.trajet,
                datedebut = x.datedebut,
                datefin = x.datefin,
                chauffeurid = x.chauffeurid,
                chauffeur = x.chauffeur,
                vehiculeid = x.vehiculeid,
                vehicule = x.vehicule,
                journalcaisseid = x.journalcaisseid,
                journalcaisse = x.journalcaisse,
                userid=x.userid,
                user=x.user,


            });
        }
        public long demandetransfertid { get; set; }
        public int siteid { get; set; }
        public virtual site? site { get; set; }

        public int? userid { get; set; }
        public virtual user? user { get; set; }
        public int siterecepteurid { get; set; }
        public virtual site? siterecepteur { get; set; }

        public int etatdemandetransfertid { get; set; }
        public virtual etatdemandetransfert? etatdemandetransfert { get; set; }
        public long demandetransfertnumero { get; set; }
        public string? numerointerne { get; set; }
        public bool confirmer { get; set; }
        public DateTime datecreation { get; set; }
        public DateTime demandetransfertdate { get; set; }
        /// <summary>
        /// Precision(18, 6) tells Entity Framework Core to store these decimals with 18 digits in
        /// total, 6 of them after the decimal point.
        /// </summary>
        [Precision(18, 6)]
        public decimal totalbrutht { get; set; }
        [Precision(18, 6)]
        public decimal remise { get; set; }
        [Precision(18, 6)]
        public decimal vremise { get; set; }
        [Precision(18, 6)]
        public decimal totalnetht { get; set; }
        [Precision(18, 6)]
        public decimal totaltva { get; set; }
        [Precision(18, 6)]
        public decimal totalttc { get; set; }
        [Precision(18, 6)]
        public decimal acompte { get; set; }
        [Precision(18, 6)]
        public decimal netapayer { get; set; }
        [Precision(18, 6)]
        public decimal totalqte { get; set; }
        public string trajet { get; set; }
        public string? description { get; set; }
        public DateTime datedebut { get; set; }
        public DateTime datefin { get; set; }
        public int? vehiculeid { get; set; }
        public virtual vehicule? vehicule { get; set; }
        public int? chauffeurid { get; set; }
        public virtual employee? chauffeur { get; set; }
        public long? journalcaisseid { get; set; }
        public virtual journalcaisse? journalcaisse { get; set; }

        /// <summary>
        /// This property is not mapped to a column, so it only holds a value that is set in memory.
        /// </summary>
        [NotMapped]
        public string etatdemandetransfertlibelle { get; set; }
    }
}
