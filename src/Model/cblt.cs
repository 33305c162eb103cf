/*
 * Defines the cblt entity mapped by Entity Framework Core, with static helpers that run against an
 * IQueryable of it. The constructor stamps new records with the current time, state 1, piece mode
 * 1 and the logged-in user from mydbinit. Getnumber proposes the next number in a per-site,
 * per-year series. Getbl and Getbl2 fetch slim projections by number or by id, and GetblInfo
 * builds a wide projection for listing. The helpers that filter by site read mydbinit.mysite, so
 * it must be set before they run.
 */
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Net.Http.Json;

namespace Galvalia.Model
{
    public class cblt
    {
        /// <summary>
        /// Constructor values are applied before any object initializer. Objects built by the
        /// projections below therefore keep these defaults for every field they do not copy.
        /// </summary>
        public cblt()
        {
            cbltdate = DateTime.Now;
            datecreation = DateTime.Now;
            etatblid = 1;
            modepieceid = 1;
            userid = mydbinit.userid;
        }

        /// <summary>
        /// Takes the highest cbltnumero among documents dated in that year at the current site and
        /// adds one, so 240057 gives 240058. When there are none, it joins the last two digits of
        /// the year to 0001, so 2024 gives "24" + "0001" = 240001. The year must have at least four
        /// digits, or Substring throws.
        /// </summary>
        public static long Getnumber(IQueryable<cblt> query, int year)
        {
            var ww = query.Where(x => x.cbltdate.Date.Year == year && x.siteid == mydbinit.mysite.siteid).OrderByDescending(x => x.cbltnumero).FirstOrDefault();

            if (ww != null)
            {
                return ww.cbltnumero + 1;
            }
            return Convert.ToInt64(year.ToString().Substring(2, 2) + "0001");
        }

        public static cblt Getbl(IQueryable<cblt> query, long numm)
        {
            // Projects only the id and number, so the returned object is a lightweight lookup and
            // other fields keep their defaults; returns null when no document at the current site
            // has that number.
            return query.Where(x => x.siteid == mydbinit.mysite.siteid).Select(x => new cblt() { cbltid = x.cbltid, cbltnumero = x.cbltnumero }).Where(x => x.cbltnumero == numm).FirstOrDefault();
        }

        /// <summary>
        /// Looks up by primary key without the site filter that Getbl applies. It returns only id,
        /// number and date, or null when the id is absent.
        /// </summary>
        public static cblt Getbl2(IQueryable<cblt> query, long myblid)
        {
            return query.Select(x => new cblt() { cbltid = x.cbltid, cbltnumero = x.cbltnumero, cbltdate = x.cbltdate }).Where(x => x.cbltid == myblid).FirstOrDefault();
        }


        /// <summary>
        /// Copies the listed columns and navigations into new objects without any filter. Driver
        /// and vehicle labels use the linked record's name or libelle, and fall back to the stored
        /// text when no record is linked. Fields not listed, such as remiseexcep, vremiseexcep,
        /// ccommandeid and cdevisid, keep their constructor or type defaults (zero or null).
        /// </summary>
        public static IQueryable<cblt> GetblInfo(IQueryable<cblt> query)
        {
            return query.Select(x => new cblt() { cbltid = x.cbltid, clientid = x.clientid, client = x.client, siteid = x.siteid, site = x.site, cbltnumero = x.cbltnumero, cbltdate = x.cbltdate, numerointerne = x.numerointerne, modepieceid = x.modepieceid, modepiece = x.modepiece, etatblid = x.etatblid, etatbl = x.etatbl, transfere = x.transfere, datecreation = x.datecreation, totalbrutht = x.totalbrutht, remise = x.remise, vremise = x.vremise, totalnetht = x.totalnetht, totaltva = x.totaltva, totalttc = x.totalttc, acompte = x.acompte, netapayer = x.netapayer, totalqte = x.totalqte, description = x.description, deviseid = x.deviseid, devise = x.devise, isselected = x.isselected, userid = x.userid, user = x.user, raison = x.raison, chauffeurid = x.chauffeurid, chauffeur = x.chauffeur, vehiculeid = x.vehiculeid, vehicule = x.vehicule, trajet = x.trajet, modalitereglementid = x.modalitereglementid, modalitereglement = x.modalitereglement, modestock = x.modestock, notelibelle = x.notelibelle, mfclient = x.mfclient, adresseclient = x.adresseclient, chauffeurlibelle = x.chauffeur!=null? x.chauffeur.name:x.chauffeurlibelle, vehiculelibelle = x.vehicule != null ? x.vehicule.libelle : x.vehiculelibelle, telclient = x.telclient, emailclient = x.emailclient, totalqtettans=x.totalqtettans });
        }

        public long cbltid { get; set; }

        public long clientid { get; set; }

        public virtual client client { get; set; }

        public int siteid { get; set; }

        public virtual site site { get; set; }

        /// <summary>
        /// Getnumber numbers this per site and per calendar year of cbltdate.
        /// </summary>
        public long cbltnumero { get; set; }

        public string numerointerne { get; set; }

        public int modepieceid { get; set; }

        public virtual modepiece modepiece { get; set; }

        public int etatblid { get; set; }

        public virtual etatbl etatbl { get; set; }

        public bool transfere { get; set; }

        public DateTime datecreation { get; set; }

        /// <summary>
        /// Getnumber uses this date's year, not the year of datecreation, to choose the numbering
        /// series.
        /// </summary>
        public DateTime cbltdate { get; set; }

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
        public decimal remiseexcep { get; set; }
        public decimal vremiseexcep { get; set; }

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

        public int? userid { get; set; }

        public virtual user user { get; set; }

        public string raison { get; set; }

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
        /// <summary>
        /// GetblInfo shows this stored driver text only when no chauffeur record is linked;
        /// vehiculelibelle works the same way for the vehicle.
        /// </summary>
        public string chauffeurlibelle { get; set; }

        public string vehiculelibelle { get; set; }
        public string telclient { get; set; }
        public string emailclient { get; set; }
        public decimal totalqtettans { get; set; }

        /// <summary>
        /// Not mapped to a column, so it is never stored in the database.
        /// </summary>
        [NotMapped]
        public virtual bool isselected { get; set; }
    }
}
