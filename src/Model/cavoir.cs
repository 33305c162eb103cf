/*
 * Defines the stored cavoir document record and static helpers that work on any
 * IQueryable<cavoir>. The constructor fills defaults from the static session state in mydbinit, so
 * that state must be loaded before an instance is created. Getnumber picks the next number for a
 * year by continuing from the highest existing one, or builds a seed from year and site digits.
 * Getfacture finds a row by that number, and GetfactureInfo composes a site-filtered listing
 * projection that callers enumerate later. Each virtual reference property pairs with the id
 * property beside it, and NotMapped ones live only in memory.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Windows.Controls;

namespace Galvalia.Model
{
    public class cavoir
    {
        int? iiii;
        /// <summary>
        /// Reads mydbinit.mysociete, mydbinit.mysite and mydbinit.CurrentUser, and throws
        /// NullReferenceException if any of them is null, so session setup must come first.
        /// </summary>
        public cavoir()
        {
            // Both times come from separate DateTime.Now calls at construction; cavoirdate is the
            // one Getnumber groups by year.
            cavoirdate = DateTime.Now;
            datecreation = DateTime.Now;
            etatfactureid = 1;
            modepieceid = 6;
            // tauxrs is a decimal, so this copies the company rate at creation, and later changes
            // to the company settings do not reach existing instances.
            tauxrs = mydbinit.mysociete.tauxrs;
            userid =mydbinit.userid;
            employeeid = mydbinit.CurrentUser.employeeid;
            // A positive session type is kept. Otherwise iiii supplies the value, and since iiii
            // is never assigned in this class it is null, leaving the type unset: a session value
            // of 2 gives 2, while 0 gives null.
            typefactureid = mydbinit.typefactureid > 0 ? mydbinit.typefactureid : iiii;
            siteid = mydbinit.mysite.siteid;
            deviseid = 1;
        }
        /// <summary>
        /// Returns the next number for year: the highest matching cavoirnumero plus one, or a seed
        /// when the year has no matching row. A typefactureid of 0 or below applies no type filter,
        /// 1 matches any type of 1 or more, and above 1 matches that type only. A siteid of 0 means
        /// the session site. Because the maximum is used rather than a count, gaps below it are
        /// never refilled.
        /// </summary>
        public static long Getnumber(IQueryable<cavoir> query, int year, int typefactureid = 0, int siteid = 0)
        {
            try
            {
                var currsiteid = siteid;
                if (currsiteid == 0)
                    currsiteid = mydbinit.mysite.siteid;

                // Numbers run per site only when the installation is multi-site and the per-site
                // sequence option is on. Otherwise both the site filter and the site digits in the
                // seed are skipped, giving one sequence for all sites.
                var seqbysite = mydbinit.ismultisite && mydbinit.sequencefacturebysite;



                // Rows with a null typefactureid fail both type comparisons, so they are counted
                // only when no type filter applies. Ordering by cavoirnumero descending and taking
                // the first row yields the maximum in one query.
                var f = query.Where(x =>
                    x.cavoirdate.Date.Year == year &&
                    (seqbysite ? x.siteid == currsiteid : true) &&
                    (typefactureid == 1 ? x.typefactureid >= typefactureid : true) &&
                    (typefactureid > 1 ? x.typefactureid == typefactureid : true)
                    ).OrderByDescending(x => x.cavoirnumero).FirstOrDefault();
                if (f != null)
                    return f.cavoirnumero + 1;
                else
                {
                    // The seed is the last two digits of the year, then the optional site digits,
                    // then 0001. Substring(2, 2) needs at least four characters, so a year below
                    // 1000 throws and reaches the rethrow below.
                    var numero = "";
                    if (seqbysite)
                    {
                        // Site ids are inserted with no padding: year 2024 with site 3 gives
                        // "2430001", and with site 12 it gives "24120001".
                        numero = year.ToString().Substring(2, 2) + currsiteid + "0001";
                    }
                    else
                        numero = year.ToString().Substring(2, 2) + "0001";

                    // Converts the text seed to a number; without per-site numbering, year 2024
                    // gives "240001", which becomes 240001.
                    return Convert.ToInt64(numero);
                }
            }
            catch (Exception)
            {

                // Any failure, such as a missing session site, is passed on to the caller because
                // no number can be chosen safely without the lookup.
                throw;

            }
        }
        /// <summary>
        /// Projects each row to a bare cavoir holding only cavoirnumero and cavoirid, then returns
        /// the first one numbered numm, or null when none matches. Other properties of the result
        /// are not taken from the row. There is no ordering, so when several rows share a number,
        /// which one is returned is not fixed.
        /// </summary>
        public static cavoir Getfacture(IQueryable<cavoir> query, long numm)
        {
            return query.Select(x => new cavoir()
            {
                cavoirnumero = x.cavoirnumero,
                cavoirid = x.cavoirid
            }).Where(x => x.cavoirnumero == numm).FirstOrDefault();
        }
        /// <summary>
        /// Builds, without running it, a listing query that copies document fields and linked
        /// records into new cavoir objects. dateimpression and the NotMapped base and tax figures
        /// are not copied, so they keep their defaults. chauffeurlibelle and vehiculelibelle take
        /// the linked chauffeur name or vehicule libelle, and fall back to the stored text when no
        /// link exists.
        /// </summary>
        public static IQueryable<cavoir> GetfactureInfo(IQueryable<cavoir> query)
        {
            try
            {
                // Parsed as (siteclientobligatoire && docventebysite) ? site match : true, so rows
                // are limited to the session site only when both flags are set; otherwise every
                // row passes.
                return query.Where(x => mydbinit.siteclientobligatoire && mydbinit.CurrentUserdroit.docventebysite ? x.siteid == mydbinit.mysite.siteid : true)
                   .Select(x => new cavoir()
                   {
                       cavoirid = x.cavoirid,
                       clientid = x.clientid,
                       client = x.client,
                       siteid = x.siteid,
                       site = x.site,
                       cavoirnumero = x.cavoirnumero,
                       cavoirdate = x.cavoirdate,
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
                       cbrid = x.cbrid,
                       cbr = x.cbr,
                       cfactureid = x.cfactureid,
                       cfacture = x.cfacture,
                       description = x.description,
                       employeeid = x.employeeid,
                       employee = x.employee,
                       userid = x.userid,
                       user = x.user,
                       raison = x.raison,
                       declare = x.declare,
                       datedeclaration = x.datedeclaration,
                       modestock = x.modestock,
                       notelibelle = x.notelibelle,
                       remiseexcep = x.remiseexcep,
                       vremiseexcep = x.vremiseexcep,
                       chauffeurid = x.chauffeurid,
                       chauffeur = x.chauffeur,
                       vehiculeid = x.vehiculeid,
                       vehicule = x.vehicule,
                       modalitereglementid = x.modalitereglementid,
                       modalitereglement = x.modalitereglement,
                       mfclient = x.mfclient,
                       adresseclient = x.adresseclient,
                       chauffeurlibelle = x.chauffeur != null ? x.chauffeur.name : x.chauffeurlibelle,
                       vehiculelibelle = x.vehicule != null ? x.vehicule.libelle : x.vehiculelibelle,
                       trajet = x.trajet,
                       telclient = x.telclient,
                       emailclient = x.emailclient,
                       deviseid = x.deviseid,
                       devise = x.devise,
                       bonachatid = x.bonachatid,
                       montantinit = x.montantinit,
                       cticketid = x.cticketid,
                       cticket = x.cticket,
                       retenuetva = x.retenuetva,
                       agencebid = x.agencebid,
                       agenceb = x.agenceb,
                       typefactureid = x.typefactureid,
                       typefacture = x.typefacture

                   });
            }
            catch (Exception)
            {

                // Where and Select only compose the query, so this catch covers building it.
                // Errors raised while the query runs reach whoever enumerates the result, and
                // callers also have to handle a null return.
                return null;
            }
           
        }
        public long cavoirid { get; set; }
        public long clientid { get; set; }
        public virtual client client { get; set; }
        public int siteid { get; set; }
        public virtual site site { get; set; }
        public long cavoirnumero { get; set; }
        public string numerointerne { get; set; }
        public int modepieceid { get; set; }
        public virtual modepiece modepiece { get; set; }
        public int etatfactureid { get; set; }
        public virtual etatfacture etatfacture { get; set; }
        public bool cloture { get; set; }
        public DateTime datecreation { get; set; }
        public DateTime cavoirdate { get; set; }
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
        [DataType(DataType.Currency)]
        public decimal acompte { get; set; }
        [DataType(DataType.Currency)]
        public decimal netapayer { get; set; }
        [DataType(DataType.Currency)]
        public decimal totalqte { get; set; }
        [DataType(DataType.Currency)]
        public decimal totalrs { get; set; }
        [DataType(DataType.Currency)]
        public decimal rspaye { get; set; }
        [DataType(DataType.Currency)]
        public decimal tauxrs { get; set; }
        public decimal retenuetva { get; set; }
        public long? cbrid { get; set; }
        public virtual cbr cbr { get; set; }
        public long? cfactureid { get; set; }
        public virtual cfacture cfacture { get; set; }
        public string description { get; set; }
        public int? employeeid { get; set; }
        public virtual employee employee { get; set; }
        public int? userid { get; set; }
        public virtual user user { get; set; }
        /// <summary>
        /// This and the seven base and tax figures after it are NotMapped, so the eight values are
        /// kept only in memory. Neither the constructor nor GetfactureInfo sets them, so they start
        /// at zero.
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
        public DateTime? dateimpression { get; set; }
        public string raison { get; set; }
        public bool declare { get; set; }
        public DateTime? datedeclaration { get; set; }
        public int modestock { get; set; }
        public string notelibelle { get; set; }
        public string mfclient { get; set; }
        public string adresseclient { get; set; }
        /// <summary>
        /// Stored driver text; GetfactureInfo replaces it with the linked chauffeur name whenever
        /// chauffeur is not null.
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
        public long? cticketid { get; set; }
        public virtual cticket cticket { get; set; }
        public long bonachatid { get; set; }
        public decimal montantinit { get; set; }
        public int? agencebid { get; set; }
        public virtual agenceb agenceb { get; set; }
        /// <summary>
        /// Nullable; the type filters in Getnumber compare it with &gt;= or ==, and a row with null
        /// never satisfies either.
        /// </summary>
        public int? typefactureid { get; set; }
        public virtual typefacture typefacture { get; set; }


    }
}
