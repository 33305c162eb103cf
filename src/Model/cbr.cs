/*
 * Defines the cbr entity for Entity Framework Core, with static query helpers. The constructor
 * fills in both dates, state 1, piece mode 6, and the user, employee and site from mydbinit.
 * mydbinit.CurrentUser and mydbinit.mysite must therefore be set before any cbr is created,
 * including inside query projections. Getnumber gives the next number in a per-site, per-year
 * series, and Getbl and Getbl2 return slim lookups. GetblInfo returns a full projection whose site
 * filter depends on a setting and a user right.
 */
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Net.Http.Json;

namespace Galvalia.Model
{
    public class cbr
    {
        /// <summary>
        /// Reads mydbinit.CurrentUser.employeeid and mydbinit.mysite.siteid directly, so a null
        /// user or site makes construction throw. The projections below call this constructor, so
        /// the same holds for every query that uses them.
        /// </summary>
        public cbr()
        {
            cbrdate = DateTime.Now;
            datecreation = DateTime.Now;
            etatblid = 1;
            modepieceid = 6;
            userid = mydbinit.userid;
            employeeid = mydbinit.CurrentUser.employeeid;
            siteid = mydbinit.mysite.siteid;
        }
        /// <summary>
        /// Excluded from mapping, so EF does not store it as a column; it stays null until
        /// something assigns it.
        /// </summary>
        [NotMapped]
        public ObservableCollection<detcbr> detcbrs { get; set; }

        /// <summary>
        /// Takes the highest cbrnumero of that year at the current site and adds one, so 250012
        /// gives 250013. When there are none, it puts the two-digit year before 0001, so 2025 gives
        /// 250001. The year needs at least four digits for Substring(2, 2).
        /// </summary>
        public static long Getnumber(IQueryable<cbr> query, int year)
        {
            var ww = query.Where(x => x.cbrdate.Date.Year == year && x.siteid == mydbinit.mysite.siteid).OrderByDescending(x => x.cbrnumero).FirstOrDefault();

            if (ww != null)
            {
                return ww.cbrnumero + 1;
            }
            return Convert.ToInt64(year.ToString().Substring(2, 2) + "0001");
        }

        public static cbr Getbl(IQueryable<cbr> query, long numm)
        {
            // Projects only id and number for a quick lookup; returns null when no slip at the
            // current site has that number.
            return query.Where(x => x.siteid == mydbinit.mysite.siteid).Select(x => new cbr() { cbrid = x.cbrid, cbrnumero = x.cbrnumero }).Where(x => x.cbrnumero == numm).FirstOrDefault();
        }

        /// <summary>
        /// Searches by id across all sites and returns id, number and date. Unlisted fields take
        /// their constructor values, so siteid reports the current site rather than the stored one.
        /// </summary>
        public static cbr Getbl2(IQueryable<cbr> query, long myblid)
        {
            return query.Select(x => new cbr() { cbrid = x.cbrid, cbrnumero = x.cbrnumero, cbrdate = x.cbrdate }).Where(x => x.cbrid == myblid).FirstOrDefault();
        }


        /// <summary>
        /// Limits results to the current site only when mydbinit.siteclientobligatoire is true and
        /// the user's docventebysite right is true; otherwise rows from every site pass. Driver and
        /// vehicle labels use the linked record and fall back to the stored text. cblid and cbl are
        /// not copied, so they come back null. siteid, by contrast, is copied, which overrides the
        /// constructor's current-site value.
        /// </summary>
        public static IQueryable<cbr> GetblInfo(IQueryable<cbr> query)
        {
            return query.Where(x=>mydbinit.siteclientobligatoire && mydbinit.CurrentUserdroit.docventebysite==true? x.siteid==mydbinit.mysite.siteid : true)
                .Select(x => new cbr() { 
                    cbrid = x.cbrid, clientid = x.clientid, client = x.client, siteid = x.siteid, site = x.site, cbrnumero = x.cbrnumero, cbrdate = x.cbrdate, numerointerne = x.numerointerne, 
                    modepieceid = x.modepieceid, modepiece = x.modepiece, etatblid = x.etatblid, etatbl = x.etatbl, transfere = x.transfere, datecreation = x.datecreation, totalbrutht = x.totalbrutht, 
                    remise = x.remise, vremise = x.vremise, totalnetht = x.totalnetht, totaldc = x.totaldc, totalfodec = x.totalfodec, totaltva = x.totaltva, totalttc = x.totalttc, acompte = x.acompte, netapayer = x.netapayer, totalqte = x.totalqte, 
                    detcbrs = x.detcbrs, employeeid = x.employeeid, employee = x.employee, userid = x.userid, user = x.user, retourargent = x.retourargent, raison = x.raison, modestock = x.modestock, 
                        notelibelle = x.notelibelle, remiseexcep = x.remiseexcep, vremiseexcep = x.vremiseexcep, chauffeurid= x.chauffeurid, chauffeur= x.chauffeur, vehiculeid = x.vehiculeid, vehicule= x.vehicule, modalitereglementid= x.modalitereglementid, 
                         modalitereglement= x.modalitereglement, mfclient= x.mfclient, adresseclient = x.adresseclient, chauffeurlibelle = x.chauffeur != null ? x.chauffeur.name : x.chauffeurlibelle, vehiculelibelle = x.vehicule != null ? x.vehicule.libelle : x.vehiculelibelle, trajet = x.trajet, telclient = x.telclient, emailclient = x.emailclient,
                        deviseid =x.deviseid,  devise = x.devise, description=x.description, agenceb = x.agenceb, agencebid =x.agencebid}) ;
        }
        public long cbrid { get; set; }

        public long clientid { get; set; }

        public virtual client client { get; set; }

        public int siteid { get; set; }

        public virtual site site { get; set; }

        /// <summary>
        /// Getnumber numbers this per site and per calendar year of cbrdate.
        /// </summary>
        public long cbrnumero { get; set; }

        public string numerointerne { get; set; }

        public int modepieceid { get; set; }

        public virtual modepiece modepiece { get; set; }

        public int etatblid { get; set; }

        public virtual etatbl etatbl { get; set; }

        public bool transfere { get; set; }

        public DateTime datecreation { get; set; }

        public DateTime cbrdate { get; set; }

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

        [DataType(DataType.Currency)]
        public decimal acompte { get; set; }

        [DataType(DataType.Currency)]
        public decimal netapayer { get; set; }

        [DataType(DataType.Currency)]
        public decimal totalqte { get; set; }

        /// <summary>
        /// Optional link to a cbl record; none of the helpers above copy it.
        /// </summary>
        public long? cblid { get; set; }

        public virtual cbl cbl { get; set; }

        [DataType(DataType.Currency)]
        public decimal retourargent { get; set; }

        /// <summary>
        /// The constructor sets this to the current user's employee. It is separate from
        /// chauffeurid, which also points to an employee.
        /// </summary>
        public int? employeeid { get; set; }

        public virtual employee employee { get; set; }

        public int? userid { get; set; }

        public virtual user user { get; set; }

        public int modestock { get; set; }

        public string raison { get; set; }

        public string notelibelle { get; set; }

        public string mfclient { get; set; }

        public string adresseclient { get; set; }
        /// <summary>
        /// Fallback text that GetblInfo shows when no chauffeur is linked; vehiculelibelle plays
        /// the same role for vehicule.
        /// </summary>
        public string chauffeurlibelle { get; set; }

        public string vehiculelibelle { get; set; }
        public string telclient { get; set; }
        public string emailclient { get; set; }

        public int? vehiculeid { get; set; }

        public virtual vehicule vehicule { get; set; }

        public string trajet { get; set; }

        public int? chauffeurid { get; set; }

        public virtual employee chauffeur { get; set; }

        public int? modalitereglementid { get; set; }

        public virtual modalitereglement modalitereglement { get; set; }

        public decimal remiseexcep { get; set; }

        public decimal vremiseexcep { get; set; }

        public int? deviseid { get; set; }

        public virtual devise devise { get; set; }

        public string description { get; set; }

        /// <summary>
        /// Optional link to an agenceb record; GetblInfo is the only helper that copies it.
        /// </summary>
        public int? agencebid { get; set; }

        public virtual agenceb agenceb { get; set; }
    }
}
