/*
 * Defines the entity for a transfer voucher that moves stock from one site (siteid) to a receiving
 * site (siterecepteurid), holding amounts, quantity, transport details and links to status, user,
 * vehicle, driver and cash journal. The constructor fills defaults from the static mydbinit state,
 * so the current site and user must be set before any instance is built. The static helpers take
 * an IQueryable and project rows into new bontransfert objects: two compute the next voucher
 * number for a year, two look up a single voucher, and two build list queries with computed
 * labels. Because projections call this constructor, any field a projection leaves out keeps the
 * constructor default rather than the stored value.
 */
using Microsoft.EntityFrameworkCore;
using Syncfusion.Windows.Shared;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;


namespace Galvalia.Model

{
    public class bontransfert
    {
        /// <summary>
        /// Runs for every new voucher and for every row projected by the static helpers below.
        /// </summary>
        public bontransfert()
        {
            this.bontransfertdate = System.DateTime.Now;
            this.datecreation = System.DateTime.Now;
            // Dereferences mydbinit.mysite and mydbinit.CurrentUser, so construction throws
            // NullReferenceException if either is null, including inside the query projections.
            this.siteid = mydbinit.mysite.siteid;
            // New vouchers start with status id 1. Projections that do not copy etatbontransfertid
            // also show 1.
            this.etatbontransfertid = 1;
            this.datedebut = System.DateTime.Now;
            this.datefin = System.DateTime.Now;
            this.userid = mydbinit.CurrentUser.userid;
        }
        public long bontransfertid { get; set; }
        public int siteid { get; set; }

        public virtual site site { get; set; }
        public int? userid { get; set; }
        public virtual user user { get; set; }
        public int? etatbontransfertid { get; set; }
        public virtual etatbontransfert etatbontransfert { get; set; }
        public int typetransfertid { get; set; }
        /// <summary>
        /// Not stored. Filled only by GetbontransfertInfo and GetbontransfertInfo2 from
        /// typetransfertid, and null elsewhere.
        /// </summary>
        [NotMapped]
        public string typelibelle { get; set; }
        public long? demandetransfertid { get; set; }
        public virtual demandetransfert demandetransfert { get; set; }
        public int siterecepteurid { get; set; }
        public virtual site siterecepteur { get; set; }
        /// <summary>
        /// Numbered per year, and per site in multi-site mode, by Getnumber or Getnumber2.
        /// Getbontransfert looks vouchers up by this value.
        /// </summary>
        public long bontransfertnumero { get; set; }
        public string numerointerne { get; set; }
        public bool confirmer { get; set; }
        public System.DateTime datecreation { get; set; }
        public System.DateTime bontransfertdate { get; set; }

        /// <summary>
        /// The DataType attribute only marks the amount for display and validation. It does not
        /// change how the decimal is stored.
        /// </summary>
        [DataType(DataType.Currency)]

        public decimal totalbrutht { get; set; }

        [DataType(DataType.Currency)]

        public decimal remise { get; set; }

        [DataType(DataType.Currency)]

        public decimal vremise { get; set; }

        [DataType(DataType.Currency)]

        public decimal totalnetht { get; set; }

        [DataType(DataType.Currency)]

        public decimal totaltva { get; set; }

        [DataType(DataType.Currency)]

        public decimal totalttc { get; set; }

        [DataType(DataType.Currency)]

        public decimal acompte { get; set; }

        [DataType(DataType.Currency)]

        public decimal netapayer { get; set; }

        [DataType(DataType.Currency)]

        public decimal totalqte { get; set; }
        public string trajet { get; set; }

        public string description { get; set; }
        public System.DateTime datedebut { get; set; }
        public System.DateTime datefin { get; set; }
        public int? vehiculeid { get; set; }
        public virtual vehicule vehicule { get; set; }
        public int? chauffeurid { get; set; }
        public virtual employee chauffeur { get; set; }
        public string libellelivraison { get; set; }
        public string libelleprint { get; set; }
        public long? journalcaisseid { get; set; }
        public virtual journalcaisse journalcaisse { get; set; }
        public int modereceptionid { get; set; }



        /// <summary>
        /// Returns the highest bontransfertnumero in the given year plus one. Only number, date,
        /// site and mode are projected, so little data is read. Ordering before filtering still
        /// yields the highest match, because Where keeps the order. If no voucher matches, a seed
        /// is built from the last two digits of the year, then the site id in multi-site mode, then
        /// "0001". Any exception, including a year with fewer than three digits making Substring
        /// throw, returns 0, so callers must treat 0 as no number.
        /// </summary>
        public static long Getnumber(IQueryable<bontransfert> query, int year, int siteid)
        {
            try
            {
            if(mydbinit.ismultisite)
                {
                    // In multi-site mode only this site's vouchers count. When
                    // mydbinit.isstockbybobine is true, only modereceptionid 0 counts; otherwise
                    // every mode does.
                    bontransfert r = query.Select(x => new bontransfert { bontransfertnumero = x.bontransfertnumero, bontransfertdate = x.bontransfertdate, siteid = x.siteid, modereceptionid = x.modereceptionid }).OrderByDescending(x => x.bontransfertnumero).Where(x => (mydbinit.isstockbybobine ? x.modereceptionid == 0:true) && x.bontransfertdate.Date.Year == year && x.siteid == siteid).FirstOrDefault();
                    if (r != null)
                    {
                        return r.bontransfertnumero + 1;
                    }
                    else
                    {
                        // Example: year 2024, siteid 3 gives "24" + "3" + "0001" = 2430001. Siteid
                        // 12 gives 24120001, so the digit count varies with the site id.
                        return Convert.ToInt64(year.ToString().Substring(2, 2) + siteid + "0001");
                    }
                }
            else
                {
                    bontransfert r = query.Select(x => new bontransfert { bontransfertnumero = x.bontransfertnumero, bontransfertdate = x.bontransfertdate}).OrderByDescending(x => x.bontransfertnumero).Where(x =>  x.bontransfertdate.Date.Year == year).FirstOrDefault();
                    if (r != null)
                    {
                        return r.bontransfertnumero + 1;
                    }
                    else
                    {
                        // Single-site seed with no site part. Example: year 2024 gives "240001" =
                        // 240001.
                        return Convert.ToInt64(year.ToString().Substring(2, 2) + "0001");
                    }
                }
                
            }
            catch (Exception)
            {

                return 0;
            }
        }
        /// <summary>
        /// Same scheme as Getnumber, but counts only one reception mode, so these vouchers get
        /// their own sequence. Getnumber's multi-site count includes them unless isstockbybobine is
        /// set.
        /// </summary>
        public static long Getnumber2(IQueryable<bontransfert> query, int year, int siteid)
        {
            try
            {
                if (mydbinit.ismultisite)
                {
                    // In multi-site mode only modereceptionid 2 for the given site is considered.
                    bontransfert r = query.Select(x => new bontransfert { bontransfertnumero = x.bontransfertnumero, bontransfertdate = x.bontransfertdate, siteid = x.siteid ,modereceptionid=x.modereceptionid}).OrderByDescending(x => x.bontransfertnumero).Where(x => x.bontransfertdate.Date.Year == year && x.siteid == siteid && x.modereceptionid == 2).FirstOrDefault();
                    if (r != null)
                    {
                        return r.bontransfertnumero + 1;
                    }
                    else
                    {
                        return Convert.ToInt64(year.ToString().Substring(2, 2) + siteid + "0001");
                    }
                }
                else
                {
                    // In single-site mode only modereceptionid 1 is considered. The siteid
                    // argument is ignored here and in the seed.
                    bontransfert r = query.Select(x => new bontransfert { bontransfertnumero = x.bontransfertnumero, bontransfertdate = x.bontransfertdate, modereceptionid = x.modereceptionid }).OrderByDescending(x => x.bontransfertnumero).Where(x => x.bontransfertdate.Date.Year == year&&x.modereceptionid==1 ).FirstOrDefault();
                    if (r != null)
                    {
                        return r.bontransfertnumero + 1;
                    }
                    else
                    {
                        return Convert.ToInt64(year.ToString().Substring(2, 2) + "0001");
                    }
                }

            }
            catch (Exception)
            {

                return 0;
            }
        }

        /// <summary>
        /// Returns the first voucher whose number equals numm, or null. Only bontransfertid and
        /// bontransfertnumero are real values; every other field holds constructor defaults.
        /// </summary>
        public static bontransfert Getbontransfert(IQueryable<bontransfert> query, long numm)
        {
            return query.Select(x => new bontransfert { bontransfertid = x.bontransfertid, bontransfertnumero = x.bontransfertnumero }).Where(x => x.bontransfertnumero == numm).FirstOrDefault();
        }
        /// <summary>
        /// Not stored. Filled only by GetbontransfertInfo2, and null after GetbontransfertInfo or a
        /// plain load.
        /// </summary>
        [NotMapped]
        public string etatbontransfertlibelle { get; set; }
        /// <summary>
        /// Returns a deferred query that copies the voucher's columns and related objects (site,
        /// receiving site, driver, vehicle, status, cash journal, user) into new instances. The
        /// query runs only when the caller enumerates it. demandetransfertid and demandetransfert
        /// are not copied and stay null.
        /// </summary>
        public static IQueryable<bontransfert> GetbontransfertInfo(IQueryable<bontransfert> query)
        {
            return query.Select(x => new bontransfert
            {
                bontransfertid = x.bontransfertid,

                siteid = x.siteid,
                siterecepteurid = x.siterecepteurid,

                site = x.site,
                siterecepteur = x.siterecepteur,

                bontransfertnumero = x.bontransfertnumero,
                bontransfertdate = x.bontransfertdate,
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

                etatbontransfertid = x.etatbontransfertid,
                etatbontransfert = x.etatbontransfert,
                libellelivraison=x.libellelivraison,
                libelleprint=x.libelleprint,

                journalcaisseid=x.journalcaisseid,
                journalcaisse=x.journalcaisse,

                userid = x.userid,
                user = x.user,
                modereceptionid = x.modereceptionid,

                typetransfertid = x.typetransfertid,
                typelibelle= (x.typetransfertid == 1? "Defaut" : (x.typetransfertid == 2 ? "Déparé" : "Standard"))



            });


        }
        /// <summary>
        /// Looks up a voucher by primary key and returns only its id, number and date, or null when
        /// no row has that id.
        /// </summary>
        public static bontransfert Getbl2(IQueryable<bontransfert> query, long myblid)
        {
            return query.Select(x => new bontransfert
            {
                bontransfertid = x.bontransfertid,
                bontransfertnumero = x.bontransfertnumero,
                bontransfertdate = x.bontransfertdate
            }).Where(x => x.bontransfertid == myblid).FirstOrDefault();
        }
        /// <summary>
        /// Same projection as GetbontransfertInfo, plus the status label read from the separate
        /// query2 source.
        /// </summary>
        public static IQueryable<bontransfert> GetbontransfertInfo2(IQueryable<bontransfert> query, IQueryable<etatbontransfert> query2)
        {
            return query.Select(x => new bontransfert
            {
                bontransfertid = x.bontransfertid,
                siteid = x.siteid,
                siterecepteurid = x.siterecepteurid,
                site = x.site,
                siterecepteur = x.siterecepteur,
                bontransfertnumero = x.bontransfertnumero,
                bontransfertdate = x.bontransfertdate,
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
                etatbontransfertid = x.etatbontransfertid,
                etatbontransfert = x.etatbontransfert,
                etatbontransfertlibelle = query2.FirstOrDefault(j => j.etatbontransfertid == x.etatbontransfertid).libelle,
                libellelivraison=x.libellelivraison,
                libelleprint=x.libelleprint,
                journalcaisseid=x.journalcaisseid,
                journalcaisse=x.journalcaisse,
                userid = x.userid,
                user = x.user,
                modereceptionid = x.modereceptionid,
                typetransfertid = x.typetransfertid,
                typelibelle= (x.typetransfertid == 1 ? "Defaut" : (x.typetransfertid == 2 ? "Déparé" : "Standard"))



            });

        }

    }

}
