/*
 * Defines the stored cbl document record and static helpers over IQueryable<cbl> for yearly
 * numbering, lookup by number or by id, and a filtered listing projection. Like cavoir's, its
 * constructor reads user, employee and site from mydbinit, so that session state must be loaded
 * first. Numbering here splits by site whenever the installation is multi-site, with no per-site
 * option, no type filter and no try block. GetblInfo hides rows whose typeid exceeds
 * mydbinit.modearchivebl.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace Galvalia.Model
{
    public class cbl
    {
        /// <summary>
        /// Throws NullReferenceException if mydbinit.CurrentUser or mydbinit.mysite is null.
        /// cbldate, datecreation and datefin all start at the moment of construction, each from its
        /// own DateTime.Now call.
        /// </summary>
        public cbl()
        {
            cbldate = DateTime.Now;
            datecreation = DateTime.Now;
            datefin = DateTime.Now;
            etatblid = 1;
            modepieceid = 1;
            userid = mydbinit.userid;
            employeeid = mydbinit.CurrentUser.employeeid;
            siteid = mydbinit.mysite.siteid;
            modalitereglementid = 1;
            deviseid = 1;
        }
        /// <summary>
        /// Returns the highest cblnumero of the year plus one, or a seed when the year has none; a
        /// siteid of 0 means the session site. Gaps below the maximum are never refilled.
        /// </summary>
        public static long Getnumber(IQueryable<cbl> query, int year, int siteid = 0)
        {
            var currsiteid = siteid;
            if (currsiteid == 0)
                currsiteid = mydbinit.mysite.siteid;
            // Only ismultisite decides the split here, whereas cavoir.Getnumber also requires
            // sequencefacturebysite.
            if (mydbinit.ismultisite)
            {
                var f = query.Where(x => x.cbldate.Date.Year == year && x.siteid == currsiteid).OrderByDescending(x => x.cblnumero).FirstOrDefault();
                if (f != null)
                    return f.cblnumero + 1;
                else
                {

                    // The seed is two year digits, the unpadded site id, then 0001: year 2024 and
                    // site 5 give "2450001", which becomes 2450001. A year below 1000 makes
                    // Substring throw.
                    return Convert.ToInt64(year.ToString().Substring(2, 2) + currsiteid + "0001");
                }
            }
            else
            {
                var f = query.Where(x => x.cbldate.Date.Year == year).OrderByDescending(x => x.cblnumero).FirstOrDefault();
                if (f != null)
                    return f.cblnumero + 1;
                else
                {

                    // Single-site seed: year 2024 gives 240001.
                    return Convert.ToInt64(year.ToString().Substring(2, 2) + "0001");
                }
            }

        }
        /// <summary>
        /// Returns a bare cbl holding only cblnumero and cblid from the first row numbered numm, or
        /// null when none matches. There is no ordering, so with duplicate numbers the pick is not
        /// fixed.
        /// </summary>
        public static cbl Getbl(IQueryable<cbl> query, long numm)
        {
            return query.Select(x => new cbl()
            {
                cblnumero = x.cblnumero,
                cblid=x.cblid
            }).Where(x => x.cblnumero == numm).FirstOrDefault();
        }
        /// <summary>
        /// Same shape as Getbl, but it matches on cblid and also carries cbldate, so the date can
        /// be read without loading the full document.
        /// </summary>
        public static cbl Getbl2(IQueryable<cbl> query, long myblid)
        {
            return query.Select(x => new cbl()
            {
                cblnumero = x.cblnumero,
                cblid=x.cblid,
                cbldate=x.cbldate
            }).Where(x => x.cblid== myblid).FirstOrDefault();
        }
        /// <summary>
        /// Builds a deferred listing query: nothing runs until enumeration, and unlike
        /// GetfactureInfo there is no catch. libelleplanning is the client name alone when
        /// client.tel is null or empty; otherwise it is the name, a CRLF and the phone, with
        /// trailing whitespace trimmed. chauffeurlibelle and vehiculelibelle prefer the linked
        /// record's name or libelle over the stored text, and clientzone comes from the client's
        /// clientcategorie2 libelle.
        /// </summary>
        public static IQueryable<cbl> GetblInfo(IQueryable<cbl> query)
        {

            // Parsed as (siteclientobligatoire && docventebysite) ? archive test and site match :
            // archive test, so typeid <= modearchivebl applies in both branches. With
            // modearchivebl set to 0, a row of typeid 1 is hidden either way.
            return query.Where(x => mydbinit.siteclientobligatoire && mydbinit.CurrentUserdroit.docventebysite ? x.typeid <= mydbinit.modearchivebl && x.siteid == mydbinit.mysite.siteid : x.typeid <= mydbinit.modearchivebl)
                .Select(x => new cbl()
                {
                    cblid = x.cblid,
                    clientid = x.clientid,
                    client = x.client,
                    siteid = x.siteid,
                    site = x.site,
                    cblnumero = x.cblnumero,
                    cbldate = x.cbldate,
                    numerointerne = x.numerointerne,
                    modepieceid = x.modepieceid,
                    modepiece = x.modepiece,
                    etatblid = x.etatblid,
                    etatbl = x.etatbl,
                    transfere = x.transfere,
                    datecreation = x.datecreation,
                    totalbrutht = x.totalbrutht,
                    remise = x.remise,
                    vremise = x.vremise,
                    totalnetht = x.totalnetht,
                    totaldc = x.totaldc,
                    totalfodec = x.totalfodec,
                    totaltva = x.totaltva,
                    totalttc = x.totalttc,
                    acompte = x.acompte,
                    netapayer = x.netapayer,
                    totalqte = x.totalqte,
                    detcbls = x.detcbls,
                    description = x.description,
                    deviseid = x.deviseid,
                    devise = x.devise,
                    isselected = x.isselected,
                    employeeid = x.employeeid,
                    employee = x.employee,
                    ccommandeid = x.ccommandeid,
                    ccommande = x.ccommande,
                    userid = x.userid,
                    user = x.user,
                    raison = x.raison,
                    cfacturenumero = x.cfacturenumero,
                    clientzone = x.client.clientcategorie2.libelle,
                    totalhtachat = x.totalhtachat,
                    totalttcachat = x.totalttcachat,
                    margeht = x.margeht,
                    margettc = x.margettc,
                    pmargeht = x.pmargeht,
                    pmargettc = x.pmargettc,
                    datefin = x.datefin,
                    typeid = x.typeid,
                    libelleplanning = string.IsNullOrEmpty(x.client.tel) ? x.client.nom : (x.client.nom + "\r\n" + x.client.tel).TrimEnd(),
                    chauffeurid = x.chauffeurid,
                    chauffeur = x.chauffeur,
                    vehiculeid = x.vehiculeid,
                    vehicule = x.vehicule,
                    trajet = x.trajet,
                    modalitereglementid = x.modalitereglementid,
                    modalitereglement = x.modalitereglement,
                    totalfact = x.totalfact,
                    modestock = x.modestock,
                    notelibelle = x.notelibelle,
                    mfclient = x.mfclient,
                    adresseclient = x.adresseclient,
                    chauffeurlibelle = x.chauffeur != null ? x.chauffeur.name : x.chauffeurlibelle,
                    vehiculelibelle = x.vehicule != null ? x.vehicule.libelle : x.vehiculelibelle,
                    telclient = x.telclient,
                    emailclient = x.emailclient,
                    totalqtettans = x.totalqtettans,
                    agencebid = x.agencebid,
                    agenceb = x.agenceb

                });
        }
        public long cblid { get; set; }
        public long clientid { get; set; }
        public virtual client client { get; set; }
        public int siteid { get; set; }
        public virtual site site { get; set; }
        /// <summary>
        /// Yearly sequence value that Getnumber continues from and Getbl matches on.
        /// </summary>
        public long cblnumero { get; set; }
        public string numerointerne { get; set; }
        public int modepieceid { get; set; }
        public virtual modepiece modepiece { get; set; }
        public int etatblid { get; set; }
        public virtual etatbl etatbl { get; set; }
        public bool transfere { get; set; }
        public DateTime datecreation { get; set; }
        public DateTime cbldate { get; set; }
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
        public decimal totalttc { get; set; }
        public decimal remiseexcep { get; set; }
        public decimal vremiseexcep { get; set; }
        public bool livraison { get; set; }
        /// <summary>
        /// Nullable, so unlike livraison it can hold no answer as well as true or false.
        /// </summary>
        public bool? livree { get; set; }
        [DataType(DataType.Currency)]
        public decimal acompte { get; set; }
        [DataType(DataType.Currency)]
        public decimal netapayer { get; set; }
        [DataType(DataType.Currency)]
        public decimal totalqte { get; set; }
        public long? ccommandeid { get; set; }
        public virtual ccommande ccommande { get; set; }
        public long? cdevisid { get; set; }
        public virtual cdevis cdevis { get; set; }
        public string description { get; set; }
        public int? deviseid { get; set; }
        public virtual devise devise { get; set; }
        public int? employeeid { get; set; }
        public virtual employee employee { get; set; }
        public int? userid { get; set; }
        public virtual user user { get; set; }
        public string raison { get; set; }
        /// <summary>
        /// Holds a number value, not a foreign key with a navigation property, and GetblInfo copies
        /// it as is.
        /// </summary>
        public long? cfacturenumero { get; set; }

        /// <summary>
        /// NotMapped members, namely this collection, isselected, libelleplanning and clientzone,
        /// are not stored columns; GetblInfo fills them in its projection.
        /// </summary>
        [NotMapped]
        public ObservableCollection<detcbl> detcbls { get; set; }
        [NotMapped]
        public virtual bool isselected { get; set; }
        [NotMapped]
        public virtual string libelleplanning { get; set; }
        [NotMapped]
        public string clientzone { get; set; }
        /// <summary>
        /// Purchase totals and margins are stored columns, and nothing in this class computes them.
        /// </summary>
        public decimal totalhtachat { get; set; }
        public decimal totalttcachat { get; set; }
        public decimal margeht { get; set; }
        public decimal margettc { get; set; }
        public decimal pmargeht { get; set; }
        public decimal pmargettc { get; set; }
        [DataType(DataType.Currency)]
        public decimal totalfact { get; set; }
        public DateTime datefin { get; set; }
        /// <summary>
        /// Compared with mydbinit.modearchivebl in GetblInfo, so rows with a higher typeid never
        /// appear in the listing.
        /// </summary>
        public int typeid { get; set; }
        public int? vehiculeid { get; set; }
        public virtual vehicule vehicule { get; set; }
        public string trajet { get; set; }
        public int? chauffeurid { get; set; }
        public virtual employee chauffeur { get; set; }
        public int? modalitereglementid { get; set; }
        public virtual modalitereglement modalitereglement { get; set; }
        public int modestock { get; set; }
        public string notelibelle { get; set; }
        public string mfclient { get; set; }
        public string adresseclient { get; set; }
        public string chauffeurlibelle { get; set; }
        public string vehiculelibelle { get; set; }
        public string telclient { get; set; }
        public string emailclient { get; set; }
        public decimal totalqtettans { get; set; }
        public int? agencebid { get; set; }
        public virtual agenceb agenceb { get; set; }
    }
}
