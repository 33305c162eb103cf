/*
 * tache record with static helpers for numbering and for projecting queries. The constructor fills
 * defaults from the shared mydbinit.CurrentUser, which must be set before a tache is created.
 * Getnumber gives the next tachenumero within a year from the query it is handed, and GetInfo
 * composes a projection that also builds the display string libelleplanning.
 */
using System;
using System.Linq;
using System.ComponentModel.DataAnnotations.Schema;


namespace Galvalia.Model
{
    public class tache
    {
        public tache()
        {
            // The type and status ids both start at 1; employeeid falls back to 0 when the current
            // user has no employeeid.
            typetacheid = 1;
            statustacheid = 1;
            // Auto-property initializers run before the constructor body, so this local
            // DateTime.Now replaces the DateTime.UtcNow initializer on datecreation.
            datecreation = DateTime.Now;
            datedebut = DateTime.Now;
            userid = mydbinit.CurrentUser.userid;
            employeeid = mydbinit.CurrentUser.employeeid.HasValue ? mydbinit.CurrentUser.employeeid.Value : 0;
        }
        public long tacheid { get; set; }
        public long tachenumero { get; set; }
        
        public DateTime datedebut { get; set; }
        
        public DateTime? datefin { get; set; }
        public string libelle { get; set; } = "";
        
        
        public long? clientid { get; set; }
        public virtual client client { get; set; }
        public string description { get; set; }
        public string location { get; set; }
        public bool touslesjours { get; set; }
        public int statustacheid { get; set; }
        public virtual statustache statustache { get; set; }
        public string libellerappel { get; set; }
        public int typetacheid { get; set; }
        public typetache typetache { get; set; }
        public bool complete { get; set; }
        public DateTime? dateexecution { get; set; }
        public int priorite { get; set; }
        public DateTime datecreation { get; set; } = DateTime.UtcNow;
        public DateTime? daterappel { get; set; }
        public int userid { get; set; }
        public virtual user user { get; set; }
        public int employeeid { get; set; }
        public virtual employee employee { get; set; }
        public bool notificationvu { get; set; }
        public DateTime? lastnotification { get; set; }
        
        [NotMapped]
        public string libelleplanning { get; set; }
        /// <summary>
        /// Returns the highest tachenumero among rows whose datedebut falls in year, plus one. With
        /// no such row it returns a first number built from the year. Any exception yields 0, so 0
        /// signals failure.
        /// </summary>
        public static long Getnumber(IQueryable<tache> query,int year )
        {
            try

            {
                if (mydbinit.ismultisite)
                {
                        // Ordering descending and taking the first gives the maximum. Only rows
                        // already in query count, so any site or other filter depends on what the
                        // caller passes.
                        var n =query.Where(x=>x.datedebut.Date.Year==year).OrderByDescending( x => x.tachenumero).FirstOrDefault();
                        if (n != null)
                        {
                            
                            return n.tachenumero + 1;
                        }
                        else
                        {
                            // The number is the two-digit year followed by 0001: year 2024 gives
                            // "24" + "0001" = 240001, and later calls continue with 240002. A year
                            // with fewer than four digits makes Substring throw, which ends in the
                            // catch and returns 0.
                            return Convert.ToInt64(year.ToString().Substring(2, 2) + "0001");
                        }
                }
                else
                {
                    // Computes the same value as the multisite branch above.
                    var n = query.Where(x => x.datedebut.Date.Year == year).OrderByDescending(x => x.tachenumero).FirstOrDefault();
                    if (n != null)
                    {
                        
                        return n.tachenumero + 1;
                    }
                    else
                    {
                        return Convert.ToInt64(year.ToString().Substring(2, 2) + "0001");
                    }
                }
            }
            catch (Exception)
            { return 0; }
        }
        public static IQueryable<tache> GetInfo(IQueryable<tache> query)
        {
            // The query is composed but not executed; with no try/catch, a null query throws
            // straight to the caller. Every stored property is copied. libelleplanning puts
            // tachenumero and typetache.libelle on separate lines, adds a third line with
            // employee.name when that name is not empty, and then TrimEnd drops trailing
            // whitespace. For example, tachenumero 240003, type libelle A and name B give
            // 240003\r\nA\r\nB.
            var q = query.Select(x => new tache
            {
                tacheid = x.tacheid,
                description = x.description,
                location = x.location,
                datedebut = x.datedebut,
                datefin = x.datefin,
                dateexecution=x.dateexecution,
                datecreation = x.datecreation,
                clientid = x.clientid,
                client = x.client,
                userid = x.userid,
                user = x.user,
                employeeid = x.employeeid,
                employee = x.employee,
                libelle = x.libelle,
                libellerappel = x.libellerappel,
                daterappel = x.daterappel,
                priorite = x.priorite,
                typetache = x.typetache,
                typetacheid = x.typetacheid,
                statustacheid = x.statustacheid,
                statustache = x.statustache,
                touslesjours = x.touslesjours,
                complete = x.complete,
                notificationvu = x.notificationvu,
                lastnotification=x.lastnotification,
                tachenumero=x.tachenumero,
                libelleplanning = (!String.IsNullOrEmpty(x.employee.name) ? x.tachenumero.ToString()+"\r\n" + x.typetache.libelle + "\r\n" + x.employee.name : x.tachenumero.ToString() + "\r\n" + x.typetache.libelle).TrimEnd(),
            });
            return q;
        }
    }
}
