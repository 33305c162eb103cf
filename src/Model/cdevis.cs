/*
 * Defines a quotation entity with its amounts, import labels, revision and project fields, plus
 * static query helpers. The constructor sets the dates to the current local time, revisionnumero
 * to 0 and several lookup ids to 1, and reads the current user, employee and site from mydbinit.
 * Getnumber returns the next quotation number for a year, counted per site when
 * mydbinit.ismultisite is true. Getfacture looks up a quotation by its number, and GetdevisInfo
 * applies the optional site restriction before projecting the listed columns.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace Galvalia.Model
{
    public class cdevis
    {
        public cdevis()
        {
            cdevisdate = DateTime.Now;
            datecreation = DateTime.Now;
            etatdevisid = 1;
            modepieceid = 1;
            // mydbinit.CurrentUser and mydbinit.mysite are dereferenced here, so they must be set
            // before a quotation is created, or a NullReferenceException follows.
            employeeid = mydbinit.CurrentUser.employeeid;
            userid = mydbinit.userid;
            modalitereglementid = 1;
            siteid = mydbinit.mysite.siteid;
            revisionnumero = 0;
            deviseid= 1;
        }

        /// <summary>
        /// Returns the highest cdevisnumero of the year, and of the site in multisite mode, plus
        /// one. There is no type prefix, so all quotations in one scope share a single sequence.
        /// siteid 0 means the current site and is ignored in single-site mode. year must have at
        /// least four digits for Substring(2, 2).
        /// </summary>
        public static Int64 Getnumber(IQueryable<cdevis> query, int year, int siteid =0)
        {
            if (mydbinit.ismultisite)
            {
                int currsiteid = siteid;
                if (currsiteid == 0)
                {
                    currsiteid = mydbinit.mysite.siteid;
                }
                var a = query.Where(x => x.cdevisdate.Date.Year == year && x.siteid == currsiteid).OrderByDescending(x => x.cdevisnumero).FirstOrDefault();
                if (a != null)
                    return a.cdevisnumero + 1;
                // First quotation of the year: 2024 at site 3 gives 2430001. A stored maximum of
                // 2430041 would instead give 2430042.
                return Convert.ToInt64($"{year.ToString().Substring(2, 2)}{currsiteid}0001");
            }
            else
            {
                var a = query.Where(x => x.cdevisdate.Date.Year == year).OrderByDescending(x => x.cdevisnumero).FirstOrDefault();
                if (a != null)
                    return a.cdevisnumero + 1;
                // Single-site start: year 2024 gives 240001, and the quotations of every site
                // continue that one sequence.
                return Convert.ToInt64($"{year.ToString().Substring(2, 2)}0001");
            }
        }
        /// <summary>
        /// Matches on cdevisnumero alone, across every year and site, and returns the first match
        /// or null. The result carries only cdevisid and cdevisnumero from the row.
        /// </summary>
        public static cdevis Getfacture(IQueryable<cdevis> query, long numm)
        {

            return query.Select(x => new cdevis
            {
                cdevisid = x.cdevisid,
                cdevisnumero = x.cdevisnumero,
            }).Where(x => x.cdevisnumero == numm).FirstOrDefault();
        }
        /// <summary>
        /// Keeps only quotations of mydbinit.mysite when siteclientobligatoire and the user's
        /// docventebysite right are both true, then projects into new cdevis objects. remiseexcep
        /// and vremiseexcep are not copied. Unlike the order projection, chauffeurlibelle and
        /// vehiculelibelle are copied as stored rather than replaced by the linked driver's or
        /// vehicle's names.
        /// </summary>
        public static IQueryable<cdevis> GetdevisInfo(IQueryable<cdevis> query)
        {
            return query.Where(x => (mydbinit.siteclientobligatoire && mydbinit.CurrentUserdroit.docventebysite) ? x.siteid == mydbinit.mysite.siteid : true)
                .Select(x => new cdevis
                {
                cdevisid = x.cdevisid,
                clientid = x.clientid,
                client = x.client,
                siteid = x.siteid,
                site = x.site,
                cdevisnumero = x.cdevisnumero,
                cdevisdate = x.cdevisdate,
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
                cdevisdets = x.cdevisdets,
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
                chiffrageid = x.chiffrageid,
                chiffrage = x.chiffrage,
                revisionnumero = x.revisionnumero,
                affaireid = x.affaireid,
                nomaffaire = x.nomaffaire,
                delaioption = x.delaioption,
                delailivraison = x.delailivraison,
                nb = x.nb,
                objetrevision = x.objetrevision,
                notelibelle = x.notelibelle,
                mfclient = x.mfclient,
                adresseclient = x.adresseclient,
                chauffeurlibelle = x.chauffeurlibelle,
                vehiculelibelle = x.vehiculelibelle,
                chauffeurid = x.chauffeurid,
                chauffeur = x.chauffeur,
                vehiculeid = x.vehiculeid,
                vehicule = x.vehicule,
                trajet = x.trajet,
                telclient=x.telclient,
                emailclient=x.emailclient,
                responsableaffaire=x.responsableaffaire,
                langueid=x.langueid,
                agenceb=x.agenceb,
                agencebid=x.agencebid,
                }
            );
        }
        public long cdevisid { get; set; }
        public long clientid { get; set; }
        public virtual client client { get; set; }
        public int siteid { get; set; }
        public virtual site site { get; set; }
        /// <summary>
        /// Built by Getnumber from the last two year digits, the site id in multisite mode and a
        /// counter that starts at 0001; Getfacture searches by this value.
        /// </summary>
        public long cdevisnumero { get; set; }
        public string numerointerne { get; set; }
        public int modepieceid { get; set; }
        public virtual modepiece modepiece { get; set; }
        public int etatdevisid { get; set; }
        public virtual etatdevis etatdevis { get; set; }
        public Boolean transfere { get; set; }
        public DateTime datecreation { get; set; }
        /// <summary>
        /// Getnumber groups numbering by the calendar year of this date.
        /// </summary>
        public DateTime cdevisdate { get; set; }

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
        [DataType(DataType.Currency)]
        public decimal droittimbre { get; set; }
        [DataType(DataType.Currency)]
        public decimal totalqte { get; set; }
        public string description { get; set; }
        public int? deviseid { get; set; }
        public virtual devise devise { get; set; }
        public int? employeeid { get; set; }
        public virtual employee employee { get; set; }
        public long? chiffrageid { get; set; }
        public virtual chiffrage chiffrage { get; set; }
        public int? userid { get; set; }
        public virtual user user { get; set; }

        public string libelleimport1 { get; set; }
        public string libelleimport2 { get; set; }
        public string libelleimport3 { get; set; }
        public decimal valeurimport1 { get; set; }
        public decimal valeurimport2 { get; set; }
        public decimal valeurimport3 { get; set; }
        public string raison { get; set; }

        /// <summary>
        /// Not stored in the quotation row; GetdevisInfo copies it from the source quotation.
        /// </summary>
        [NotMapped]
        public ObservableCollection<detcdevis> cdevisdets { get; set; }
        public decimal totalhtachat { get; set; }
        public decimal totalttcachat { get; set; }
        public decimal margeht { get; set; }
        public decimal margettc { get; set; }
        public decimal pmargeht { get; set; }
        public decimal pmargettc { get; set; }
        public int? modalitereglementid { get; set; }
        public virtual modalitereglement modalitereglement { get; set; }
        /// <summary>
        /// The constructor sets this to 0 for a new quotation.
        /// </summary>
        public int revisionnumero { get; set; }
        public long affaireid { get; set; }
        public string nomaffaire { get; set; }
        public string responsableaffaire { get; set; }
        public string delaioption { get; set; }
        public string delailivraison { get; set; }
        public string nb { get; set; }
        public string objetrevision { get; set; }
        public string notelibelle { get; set; }
        public string mfclient { get; set; }
        public string adresseclient { get; set; }
        public string chauffeurlibelle { get; set; }
        public string vehiculelibelle { get; set; }
        public int? vehiculeid { get; set; }
        public virtual vehicule vehicule { get; set; }
        public string trajet { get; set; }
        public int? chauffeurid { get; set; }
        /// <summary>
        /// The driver is an employee link separate from employeeid; its name is not merged into
        /// chauffeurlibelle here.
        /// </summary>
        public virtual employee chauffeur { get; set; }
        public string telclient { get; set; }
        public string emailclient { get; set; }
        public int langueid { get; set; }
        public int? agencebid { get; set; }
        public virtual agenceb agenceb { get; set; }
    }
}
