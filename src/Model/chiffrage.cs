/*
 * chiffrage entity with its client, site, totals, margins and import label/value pairs, plus
 * static query helpers. Getnumber computes the next chiffragenumero within a year, either per site
 * or across all rows depending on mydbinit.ismultisite. Getfacture finds a row by that number, and
 * GetInfo projects a query into new instances with the stored fields and navigation properties.
 * The constructor fills dates, default ids and the current employee, user and site from mydbinit,
 * so those must be set before any instance is created.
 */
using System;
using System.Linq;

namespace Galvalia.Model
{
    public class chiffrage
    {
        /// <summary>
        /// Returns the highest chiffragenumero among rows dated in the given year, plus one. The
        /// first number of a year is built from characters 3 and 4 of the year's text, so year
        /// needs at least four digits or Substring throws.
        /// </summary>
        public static long Getnumber(IQueryable<chiffrage> query,int year, int siteid = 0)
        {
            chiffrage x;
            if (mydbinit.ismultisite)
            {
                // A siteid of 0 means the current site from mydbinit.mysite.
                Int32 currsiteid = siteid;
                if (currsiteid == 0) currsiteid = mydbinit.mysite.siteid;
                // Only rows of the same site count, so each site keeps its own sequence within the
                // year.
                x = query.Where(x => x.chiffragedate.Date.Year == year && x.siteid == currsiteid).OrderByDescending(x => x.chiffragenumero).FirstOrDefault();
                if (x != null)
                {
                    // Continues the existing sequence, e.g. 2430007 becomes 2430008.
                    return (x.chiffragenumero + 1);
                }
                else
                {
                    // First number for this site in the year: two year digits, the site id, then
                    // 0001. Example: year 2024 and site 3 give 24, 3 and 0001, that is 2430001,
                    // and the next call returns 2430002.
                    return Convert.ToInt64((year.ToString().Substring(2, 2)) + currsiteid + "0001");
                }
            }
            else
            {
                // Without multisite, every row of the year shares one sequence whatever its site.
                x = query.Where(x => x.chiffragedate.Date.Year == year).OrderByDescending(x => x.chiffragenumero).FirstOrDefault();
                if (x != null)
                {
                    return (x.chiffragenumero + 1);
                }
                else
                {
                    // Year 2024 starts at 240001, and later calls continue at 240002.
                    return
                        Convert.ToInt64(year.ToString().Substring(2, 2) +
                                        "0001");
                }

            }
        }

        /// <summary>
        /// The projection reads only chiffrageid and chiffragenumero, so no other field of the
        /// returned instance comes from the database. The result is null when no row has that
        /// number.
        /// </summary>
        public static chiffrage Getfacture(IQueryable<chiffrage> query, long numm)
        {
            return query.Select(x => new chiffrage
            {

                chiffrageid = x.chiffrageid,
                chiffragenumero = x.chiffragenumero
            }).Where(x => x.chiffragenumero == (numm)).FirstOrDefault();
        }
        /// <summary>
        /// Copies the stored fields and navigations one to one. detchiffrages is not set by this
        /// projection.
        /// </summary>
        public static IQueryable<chiffrage> GetInfo(IQueryable<chiffrage> query)
        {
            return query.Select(x => new chiffrage
            {
                chiffrageid = x.chiffrageid,
                clientid = x.clientid,
                client = x.client,
                siteid = x.siteid,
                site = x.site,
                chiffragenumero = x.chiffragenumero,
                versionnumero = x.versionnumero,
                chiffragedate = x.chiffragedate,
                numerointerne = x.numerointerne,
                modepieceid = x.modepieceid,
                modepiece = x.modepiece,
                etatdevisid = x.etatdevisid,
                etatdevis = x.etatdevis,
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
                totalqte = x.totalqte,
                droittimbre = x.droittimbre,
                description = x.description,
                deviseid = x.deviseid,
                devise = x.devise,
                employeeid = x.employeeid,
                employee = x.employee,
                userid = x.userid,
                user = x.user,
                libelleimport1 = x.libelleimport1,
                libelleimport2 = x.libelleimport2,
                libelleimport3 = x.libelleimport3,
                valeurimport1 = x.valeurimport1,
                valeurimport2 = x.valeurimport2,
                valeurimport3 = x.valeurimport3,
                raison = x.raison,
                totalhtachat = x.totalhtachat,
                totalttcachat = x.totalttcachat,
                margeht = x.margeht,
                margettc = x.margettc,
                pmargeht = x.pmargeht,
                pmargettc = x.pmargettc,
                modalitereglementid = x.modalitereglementid,
                modalitereglement = x.modalitereglement,
                affaireid = x.affaireid,
                nomaffaire = x.nomaffaire,
                responsableaffaire = x.responsableaffaire,
                
                
                
                
            });
        }
        
        /// <summary>
        /// Defaults for a new chiffrage: both dates are set to now, etatdevisid, modepieceid and
        /// modalitereglementid to 1, and versionnumero to 0. Employee, user and site come from
        /// mydbinit; CurrentUser and mysite must be non-null or construction throws.
        /// </summary>
        public chiffrage()
        {
            chiffragedate = DateTime.Now;
            datecreation = DateTime.Now;
            etatdevisid = 1;
            modepieceid = 1;
            employeeid = mydbinit.CurrentUser.employeeid;
            userid = mydbinit.userid;
            modalitereglementid = 1;
            siteid = mydbinit.mysite.siteid;
            versionnumero = 0;
        }

        public long chiffrageid { get; set; }
        public long clientid { get; set; }
        public virtual client client { get; set; }
        public int siteid { get; set; }
        public virtual site site { get; set; }
        /// <summary>
        /// Sequence value produced by Getnumber; Getfacture looks rows up by it.
        /// </summary>
        public long chiffragenumero { get; set; }
        /// <summary>
        /// Starts at 0 in the constructor.
        /// </summary>
        public int versionnumero { get; set; }
        public long affaireid { get; set; }
        public string nomaffaire { get; set; }
        public string responsableaffaire { get; set; }
        public string numerointerne { get; set; }
        public int modepieceid { get; set; }
        public virtual modepiece modepiece { get; set; }
        public int etatdevisid { get; set; }
        public virtual etatdevis etatdevis { get; set; }
        public bool transfere { get; set; }
        public DateTime datecreation { get; set; }
        public DateTime chiffragedate { get; set; }
        /// <summary>
        /// The Currency data type is a display and validation hint; the values are plain Decimal.
        /// </summary>
        [System.ComponentModel.DataAnnotations.DataType(System.ComponentModel.DataAnnotations.DataType.Currency)] public Decimal totalbrutht { get; set; }
        [System.ComponentModel.DataAnnotations.DataType(System.ComponentModel.DataAnnotations.DataType.Currency)] public Decimal remise { get; set; }
        [System.ComponentModel.DataAnnotations.DataType(System.ComponentModel.DataAnnotations.DataType.Currency)] public Decimal vremise { get; set; }
        [System.ComponentModel.DataAnnotations.DataType(System.ComponentModel.DataAnnotations.DataType.Currency)] public Decimal totalnetht { get; set; }
        [System.ComponentModel.DataAnnotations.DataType(System.ComponentModel.DataAnnotations.DataType.Currency)] public Decimal totaldc { get; set; }
        [System.ComponentModel.DataAnnotations.DataType(System.ComponentModel.DataAnnotations.DataType.Currency)] public Decimal totalfodec { get; set; }
        [System.ComponentModel.DataAnnotations.DataType(System.ComponentModel.DataAnnotations.DataType.Currency)] public Decimal totaltva { get; set; }
        [System.ComponentModel.DataAnnotations.DataType(System.ComponentModel.DataAnnotations.DataType.Currency)] public Decimal totalttc { get; set; }
        [System.ComponentModel.DataAnnotations.DataType(System.ComponentModel.DataAnnotations.DataType.Currency)] public Decimal droittimbre { get; set; }
        [System.ComponentModel.DataAnnotations.DataType(System.ComponentModel.DataAnnotations.DataType.Currency)] public Decimal totalqte { get; set; }
        public string description { get; set; }
        public int? deviseid { get; set; }
        public virtual devise devise { get; set; }
        public int? employeeid { get; set; }
        public virtual employee employee { get; set; }
        public int? userid { get; set; }
        public virtual user user { get; set; }
        public string libelleimport1 { get; set; }
        public string libelleimport2 { get; set; }
        public string libelleimport3 { get; set; }
        public decimal valeurimport1 { get; set; }
        public decimal valeurimport2 { get; set; }
        public decimal valeurimport3 { get; set; }
        public string raison { get; set; }
        public decimal totalhtachat { get; set; }
        public decimal totalttcachat { get; set; }
        public decimal margeht { get; set; }
        public decimal margettc { get; set; }
        public decimal pmargeht { get; set; }
        public decimal pmargettc { get; set; }
        /// <summary>
        /// Detail lines are held in memory only, because NotMapped makes EF ignore this collection.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]public System.Collections.ObjectModel.ObservableCollection<Galvalia.Model.detchiffrage> detchiffrages { get; set; }
        public int? modalitereglementid { get; set; }
        public virtual modalitereglement modalitereglement { get; set; }
    }
}
