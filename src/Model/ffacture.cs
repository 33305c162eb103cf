/*
 * Supplier invoice entity for Entity Framework, with static helpers that work on an IQueryable of
 * these invoices. The constructor fills defaults from the shared static state in mydbinit.
 * Getnumber works out the next invoice number for a year, and Getfacture looks up an invoice by
 * its number. GetfactureInfo runs a site-filtered projection, loads it into memory and, depending
 * on mydbinit.showstatusdocid, recomputes each row's status through getstatus. getstatus keeps the
 * status table cached in mydbinit.statusfactures.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using Microsoft.EntityFrameworkCore;
namespace Galvalia.Model
{
    public class ffacture
    {
        private int? iiii;
        /// <summary>
        /// Needs mydbinit.mysociete and mydbinit.mysite to be set before any invoice is created,
        /// because their members are read directly with no null check.
        /// </summary>
        public ffacture()
        {
            ffacturedate = DateTime.Now;
            datecreation = DateTime.Now;
            etatfactureid = 1;
            modepieceid = 1;          
            // The withholding rate is copied from the company setting when the invoice is created,
            // so later changes to the company rate do not affect invoices that already exist.
            tauxrs = mydbinit.mysociete.tauxrs;
            userid = mydbinit.userid;
            // When the session has no positive type id, the type falls back to the field iiii;
            // nothing in this class assigns that field, so it holds null here.
            typefactureid = mydbinit.typefactureid > 0 ? mydbinit.typefactureid : iiii;
            siteid = mydbinit.mysite.siteid;
            modalitereglementid = 1;
        }

        /// <summary>
        /// Returns one more than the highest number among invoices dated in that year. A positive
        /// typefactureid numbers each type separately, while 0 or below numbers across all types.
        /// If the year has no invoices, the result is the last two digits of the year followed by
        /// 0001. For example, 2024 gives "24" + "0001" = 240001, and if 240057 is the highest
        /// number it returns 240058. The year needs at least three digits for Substring(2, 2).
        /// </summary>
        public static long Getnumber(IQueryable<ffacture> query, int year, int typefactureid = 0)
        {
            ffacture result = null;
            if (typefactureid > 0) result = query.Where((x) => x.ffacturedate.Date.Year == year && x.typefactureid == typefactureid).OrderByDescending(x => x.ffacturenumero).FirstOrDefault();
            else result = query.Where((x) => x.ffacturedate.Date.Year == year).OrderByDescending(x => x.ffacturenumero).FirstOrDefault();
            if (result != null)
                return result.ffacturenumero + 1;
            else return Convert.ToInt64(year.ToString().Substring(2, 2) + "0001");
        }
        /// <summary>
        /// Returns a light instance with only ffactureid and ffacturenumero copied, or null when no
        /// invoice has that number.
        /// </summary>
        public static ffacture Getfacture(IQueryable<ffacture> query, long numm)
        {
            return query.Select(
            x => new ffacture()
            {
                ffactureid = x.ffactureid,
                ffacturenumero = x.ffacturenumero
            }).Where((x) => x.ffacturenumero == numm).FirstOrDefault();

        }
        /// <summary>
        /// Returns an in-memory IQueryable, so any LINQ that callers add afterwards runs on the
        /// client and not in the database.
        /// </summary>
        public static IQueryable<ffacture> GetfactureInfo(IQueryable<ffacture> query)
        {
            try
            {
                // The result is limited to the current site only when both siteclientobligatoire
                // and the user's docventebysite right are true; otherwise all sites pass.
                // totalnetttc is derived here as totalttc minus totalrs, for example 1190 - 11.9 =
                // 1178.1. ToList runs the query at this point. employeeid, avanceimpot,
                // fcommandeid, fdevisid and fblid are not copied, so they keep their defaults in
                // these results.
                var dd = query.Where(x => mydbinit.siteclientobligatoire && mydbinit.CurrentUserdroit.docventebysite ? x.siteid == mydbinit.mysite.siteid : true)
                    .Select(x => new ffacture()
                    {
                        ffactureid = x.ffactureid,
                        fournisseurid = x.fournisseurid,
                        fournisseur = x.fournisseur,
                        siteid = x.siteid,
                        site = x.site,
                        ffacturenumero = x.ffacturenumero,
                        ffacturedate = x.ffacturedate,
                        numerointerne = x.numerointerne,
                        modepieceid = x.modepieceid,
                        modepiece = x.modepiece,
                        etatfactureid = x.etatfactureid,
                        etatfacture = x.etatfacture,
                        cloture = x.cloture,
                        datecreation = x.datecreation,
                        totalbrutht = x.totalbrutht,
                        remise = x.remise,
                        vremise = x.vremise,
                        totalnetht = x.totalnetht,
                        totaldc = x.totaldc,
                        totalfodec = x.totalfodec,
                        totaltva = x.totaltva,
                        droittimbre = x.droittimbre,
                        totalttc = x.totalttc,
                        acompte = x.acompte,
                        netapayer = x.netapayer,
                        totalqte = x.totalqte,
                        totalrs = x.totalrs,
                        rspaye = x.rspaye,
                        tauxrs = x.tauxrs,
                        detffactures = x.detffactures,
                        description = x.description,
                        totalnetttc = x.totalttc - x.totalrs,
                        typefactureid = x.typefactureid,
                        typefacture = x.typefacture,
                        userid = x.userid,
                        user = x.user,
                        cours = x.cours,
                        totalttcdevise = x.totalttcdevise,
                        fraistransit = x.fraistransit,
                        fraistva = x.fraistva,
                        fraisdouane = x.fraisdouane,
                        fraistransport = x.fraistransport,
                        fraisdivers = x.fraisdivers,
                        coefglobal = x.coefglobal,
                        correction = x.correction,
                        raison = x.raison,
                        declare = x.declare,
                        datedeclaration = x.datedeclaration,
                        remiseexcep = x.remiseexcep,
                        vremiseexcep = x.vremiseexcep,
                        modestock = x.modestock,
                        notelibelle = x.notelibelle,
                        modalitereglementid = x.modalitereglementid,
                        modalitereglement = x.modalitereglement,
                        baseht0 = x.baseht0,
                        baseht1 = x.baseht1,
                        baseht7 = x.baseht7,
                        baseht13 = x.baseht13,
                        tva0 = x.tva0,
                        tva1 = x.tva1,
                        tva7 = x.tva7,
                        tva13 = x.tva13,
                        statusfactureid = x.statusfactureid,
                        statusfacture = x.statusfacture,
                        valodelai = x.valodelai,
                        valomoyenne = x.valomoyenne,
                        valoqte = x.valoqte,
                        valoqualite = x.valoqualite,
                    }).ToList();
                // With showstatusdocid at 0 or below, each row's status is recomputed from its
                // amounts and age; otherwise the stored status is returned unchanged.
                if (mydbinit.showstatusdocid <= 0)
                {
                    // Each row passes through ab<ffacture> and is read back through its myfacture
                    // member before its status is updated.
                    return dd.Select(t1 => new ab<ffacture>(t1)).Select(x =>
                    {
                        new ffacture();
                        var docc = x.myfacture;
                        var temp = getstatus(docc);
                        // If getstatus finds nothing, the id falls back to 1 and the status
                        // navigation is set to null.
                        docc.statusfactureid = temp?.statusfactureid ?? 1;
                        docc.statusfacture = temp;
                        return docc;
                    }).ToList().AsQueryable();
                }
                else return dd.AsQueryable();
            }
            catch (Exception ex)
            {
            }
            // Any exception in the query or in the status step ends here, so callers get null
            // rather than an empty list and must check for it.
            return null;
        }
        /// <summary>
        /// Works out a status id from the invoice, starting from the stored id or 1 when it is
        /// null. Status 6 is always kept. Otherwise the rules are checked in order: netapayer below
        /// 0.1 gives 3, then acompte above 0.1 gives 4, then an age over maxjourecheance days gives
        /// 5. For example, netapayer 500, acompte 0, an age of 45 days and a limit of 30 give 5.
        /// </summary>
        private static statusfacture getstatus(ffacture docc)
        {
            int statid = 1;
            try
            {
                // The status table is loaded once, without tracking, and shared through mydbinit.
                // It is reloaded only when the cached list is null or empty.
                if (mydbinit.statusfactures == null || !mydbinit.statusfactures.Any()) mydbinit.statusfactures = mydbinit.mycontext.statusfactures.AsNoTracking().ToList();
                statid = docc.statusfactureid ?? 1;
                // The age is taken from the current time, so the same invoice can move to status 5
                // later without any change to its data. Future dates count as 0 days.
                var delai = (DateTime.Now - docc.ffacturedate).TotalDays;
                if (delai < 0) delai = 0;
                if (statid != 6)
                {
                    if (docc.netapayer < 0.1m)
                        statid = 3;
                    else if (docc.acompte > 0.1m)
                        statid = 4;
                    else if (delai > mydbinit.maxjourecheance)
                        statid = 5;
                }
                // Returns null when the chosen id has no row in the cached table.
                return mydbinit.statusfactures.Where(x => x.statusfactureid == statid).FirstOrDefault();
            }
            catch (Exception ex)
            {
            }
            // An exception returns null, which GetfactureInfo then turns into status id 1.
            return null;
        }

        #region proprietes mappees EF
        /// <summary>
        /// Primary key; Getfacture and GetfactureInfo both copy it into their projections.
        /// </summary>
        public long ffactureid { get; set; }

        public long fournisseurid { get; set; }
        public virtual fournisseur fournisseur { get; set; }
        public int siteid { get; set; }
        public virtual site site { get; set; }
        /// <summary>
        /// Business number in the year-prefixed form produced by Getnumber; Getfacture matches on
        /// it.
        /// </summary>
        public long ffacturenumero { get; set; }
        public string numerointerne { get; set; }
        public int modepieceid { get; set; }
        public virtual modepiece modepiece { get; set; }
        public int etatfactureid { get; set; }
        public virtual etatfacture etatfacture { get; set; }
        /// <summary>
        /// Nullable; getstatus treats a missing value as 1.
        /// </summary>
        public int? statusfactureid { get; set; }
        public virtual statusfacture statusfacture { get; set; }
        /// <summary>
        /// Getnumber filters on this value when it is given a positive type id.
        /// </summary>
        public int? typefactureid { get; set; }
        public virtual typefacture typefacture { get; set; }
        public bool cloture { get; set; }
        public DateTime datecreation { get; set; }
        /// <summary>
        /// Set to the current time by the constructor; Getnumber uses its year, and getstatus uses
        /// it for the age check.
        /// </summary>
        public DateTime ffacturedate { get; set; }

        [DataType(DataType.Currency)]
        public decimal totalbrutht { get; set; }
        [DataType(DataType.Currency)]
        public decimal remise { get; set; }
        [DataType(DataType.Currency)]
        public decimal vremise { get; set; }
        [DataType(DataType.Currency)]
        public decimal totalnetht { get; set; }
        [DataType(DataType.Currency)]
        public decimal totaldc { get; set; }
        [DataType(DataType.Currency)]
        public decimal totalfodec { get; set; }
        [DataType(DataType.Currency)]
        public decimal totaltva { get; set; }
        [DataType(DataType.Currency)]
        public decimal droittimbre { get; set; }
        [DataType(DataType.Currency)]
        public decimal totalttc { get; set; }
        public int? employeeid { get; set; }
        /// <summary>
        /// getstatus compares this amount against 0.1 to choose status 4.
        /// </summary>
        [DataType(DataType.Currency)]
        public decimal acompte { get; set; }
        /// <summary>
        /// getstatus treats a value below 0.1 as settled and chooses status 3.
        /// </summary>
        [DataType(DataType.Currency)]
        public decimal netapayer { get; set; }
        [DataType(DataType.Currency)]
        public decimal totalqte { get; set; }
        /// <summary>
        /// Subtracted from totalttc to give totalnetttc in GetfactureInfo.
        /// </summary>
        [DataType(DataType.Currency)]
        public decimal totalrs { get; set; }
        [DataType(DataType.Currency)]
        public decimal rspaye { get; set; }
        [DataType(DataType.Currency)]
        public decimal tauxrs { get; set; }
        [DataType(DataType.Currency)]
        public decimal cours { get; set; }
        [DataType(DataType.Currency)]
        public decimal totalttcdevise { get; set; }
        [DataType(DataType.Currency)]
        public decimal fraistransit { get; set; }
        [DataType(DataType.Currency)]
        public decimal fraistva { get; set; }
        [DataType(DataType.Currency)]
        public decimal fraisdouane { get; set; }
        [DataType(DataType.Currency)]
        public decimal fraistransport { get; set; }
        [DataType(DataType.Currency)]
        public decimal avanceimpot { get; set; }
        [DataType(DataType.Currency)]
        public decimal fraisdivers { get; set; }
        [DataType(DataType.Currency)]
        public decimal coefglobal { get; set; }

        // champs nullable : il faut mettre <int?>/<long?>
        public long? fcommandeid { get; set; }
        public virtual fcommande fcommande { get; set; }
        public long? fdevisid { get; set; }
        public virtual fdevis fdevis { get; set; }
        public long? fblid { get; set; }
        public virtual fbl fbl { get; set; }
        public string description { get; set; }
        public int? userid { get; set; }
        public virtual user user { get; set; }

        [NotMapped]
        public decimal totalnetttc { get; set; }
        [DataType(DataType.Currency)]
        public decimal correction { get; set; }
        public string raison { get; set; }
        /// <summary>
        /// New instances start undeclared and with no declaration date.
        /// </summary>
        public bool declare { get; set; } = false;
        public DateTime? datedeclaration { get; set; } = null;

        [NotMapped]
        public ObservableCollection<detffacture> detffactures { get; set; }

        public decimal remiseexcep { get; set; }
           public decimal vremiseexcep { get; set; }

        /// <summary>
        /// An int with no default in the constructor, so new invoices start at 0.
        /// </summary>
        public int modestock { get; set; }
        public string notelibelle { get; set; }

        /// <summary>
        /// The constructor sets this to 1, even though the column allows null.
        /// </summary>
        public int? modalitereglementid { get; set; }
        public virtual modalitereglement modalitereglement { get; set; }
   
        /// <summary>
        /// The base amounts and tax amounts from here to tva13 are not stored; they are held only
        /// in memory and copied by GetfactureInfo.
        /// </summary>
        [NotMapped]
        public decimal baseht0 { get; set; }
        [NotMapped]
        public decimal baseht1 { get; set; }
        [NotMapped]
        public decimal baseht7 { get; set; }
        [NotMapped]
        public decimal baseht13 { get; set; }
        [NotMapped]
        public decimal tva0 { get; set; }
        [NotMapped]
        public decimal tva1 { get; set; }
        [NotMapped]
        public decimal tva7 { get; set; }
        [NotMapped]
        public decimal tva13 { get; set; }

        /// <summary>
        /// These four stored values are copied by GetfactureInfo and are never computed in this
        /// class.
        /// </summary>
        public decimal valodelai { get; set; }
        public decimal valoqte { get; set; }
        public decimal valoqualite { get; set; }
        public decimal valomoyenne { get; set; }

        #endregion
    }
}
