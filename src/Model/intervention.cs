/*
 * Defines an intervention record and two query helpers that work on it. Getnumber reads the
 * highest number already used in a year, per site when mydbinit.ismultisite is set. It returns the
 * next number, or builds a first number from the year when none exists. GetInfo composes a
 * projection without running it. The constructor pulls the current user, employee and site from
 * mydbinit, so that shared state must be ready before any instance is created, including those the
 * projection builds.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace Galvalia.Model
{
    public class intervention
    {
        /// <summary>
        /// Returns 0 on any failure, including a null mydbinit.mysite or a year below 1000, whose
        /// string is too short for Substring(2, 2); callers should treat 0 as no number.
        /// </summary>
        public static long Getnumber(IQueryable<intervention> query, int year, int siteid = 0)
        {
            try
            {
                if (mydbinit.ismultisite)
                {
                    int currsiteid = siteid;
                    // A siteid of 0 means the current site from mydbinit.
                    if (currsiteid == 0) currsiteid = mydbinit.mysite.siteid;

                    // Filters on the calendar year of interventiondate, so numbering restarts each
                    // year; the largest number for that year and site, plus one, is the next
                    // value.
                    intervention itv = query.Where(x => x.interventiondate.Date.Year == year && x.siteid == currsiteid).OrderByDescending(x => x.interventionnumero).FirstOrDefault();
                    // With no row yet, the first number joins the last two year digits, the site
                    // id and 0001: year 2024 at site 3 gives 2430001, and at site 12 it gives
                    // 24120001.
                    if (itv != null)
                        return itv.interventionnumero + 1;
                    else return Convert.ToInt64(year.ToString().Substring(2, 2) + currsiteid + "0001");
                }
                else
                {
                    // Without multisite, all rows of the year share one sequence, and the first
                    // number is the two year digits plus 0001, so 2024 gives 240001.
                    intervention itv = query.Where(x => x.interventiondate.Date.Year == year).OrderByDescending(x => x.interventionnumero).FirstOrDefault();
                    if (itv != null)
                        return itv.interventionnumero + 1;
                    else return Convert.ToInt64(year.ToString().Substring(2, 2) + "0001");
                }
            }
            catch (Exception)
            {

                return 0;
            }
        }

        /// <summary>
        /// Builds a projection only. Each row becomes a new intervention through the parameterless
        /// constructor, so userid keeps the value the constructor set rather than the stored one,
        /// and category is left null. A null query is caught and returns null.
        /// </summary>
        public static IQueryable<intervention> GetInfo(IQueryable<intervention> query)
        {
            try
            {
                return query.Select(x => new intervention
                {
                    interventionid=x.interventionid,
                    interventionnumero = x.interventionnumero,
                    lot = x.lot,
                    libelle=x.libelle,
                    travaileffectue=x.travaileffectue,
                    transfere=x.transfere,

                    category2id = x.category2id,
                    category2 = x.category2,
                    category3id = x.category3id,
                    category3 = x.category3,
                    siteid=x.siteid,
                    site=x.site,
                    description = x.description,
                    employeeid = x.employeeid,
                    employee = x.employee,
                    clientid=x.clientid,
                    client=x.client,
                    contactclient=x.contactclient,
                    totalcoutht=x.totalcoutht,
                    totalqte = x.totalqte,
                    etatficheprodid=x.etatficheprodid,
                    etatficheprod=x.etatficheprod,
                    typeinterventionid=x.typeinterventionid,
                    typeintervention=x.typeintervention,

                    interventiondate = x.interventiondate,
                    datecreation = x.datecreation,
                    datecloture=x.datecloture,
                    datelivraison=x.datelivraison,
                    datereception=x.datereception,

                    remplacement = x.remplacement,
                    reglage = x.reglage,
                    nettoyage = x.nettoyage,

                    diagnostic=x.diagnostic,
                    amelioration=x.amelioration,
                    controle=x.controle,
                    corrective=x.corrective,
                    preventive=x.preventive,
                    usenormal=x.usenormal,
                    defautuser=x.defautuser,
                    defautmaintenance=x.defautmaintenance,
                    defautconception=x.defautconception,
                    defautenvironnement=x.defautenvironnement,
                    defautproduit=x.defautproduit,

                    totalht=x.totalht,
                    totalttc=x.totalttc,
                    pmarge=x.pmarge,
                    fraismo=x.fraismo,
                    fraisdeplacement=x.fraisdeplacement,
                    fraislivraison=x.fraislivraison,

                });
            }
            catch (Exception)
            {

                return null;
            }
        }

        /// <summary>
        /// Dates default to the local current time, state and type ids to 1, and employee, site and
        /// user to mydbinit's current values; a null CurrentUser or mysite makes this constructor
        /// throw.
        /// </summary>
        public intervention()
        {
            datecreation = DateTime.Now;
            interventiondate = DateTime.Now;
            datereception = DateTime.Now;
            etatficheprodid = 1;
            employeeid = mydbinit.CurrentUser.employeeid;
            siteid = mydbinit.mysite.siteid;
            typeinterventionid = 1;
            userid = mydbinit.CurrentUser.userid;
        }
        [Key] public long interventionid { get; set; }
        public long interventionnumero { get; set; }
        public string libelle { get; set; }
        public string lot { get; set; }
        /// <summary>
        /// category has no id property here, unlike category2 and category3, and GetInfo does not
        /// copy it.
        /// </summary>
        public virtual category category { get; set; }
        public int? category2id { get; set; }
        public virtual category2 category2 { get; set; }
        public int? category3id { get; set; }
        public virtual category3 category3 { get; set; }
        public long clientid { get; set; }
        public virtual client client { get; set; }
        public string contactclient { get; set; }
        public int userid { get; set; }
        public virtual user user { get; set; }
        public int siteid { get; set; }
        public virtual site site { get; set; }
        public string description { get; set; }
        public string travaileffectue { get; set; }
        /// <summary>
        /// Nullable, although the constructor fills it from the current user.
        /// </summary>
        public int? employeeid { get; set; }
        public virtual employee employee { get; set; }
        public decimal totalqte { get; set; }
        public int etatficheprodid { get; set; }
        public virtual etatficheprod etatficheprod { get; set; }
        public int typeinterventionid { get; set; }
        public virtual typeintervention typeintervention { get; set; }
        public DateTime interventiondate { get; set; }
        public DateTime datecreation { get; set; }
        public DateTime datereception { get; set; }
        /// <summary>
        /// datecloture and datelivraison stay null until set, unlike the three dates the
        /// constructor fills.
        /// </summary>
        public DateTime? datecloture { get; set; }
        public DateTime? datelivraison { get; set; }
        /// <summary>
        /// The boolean flags from here down to defautproduit are independent, and nothing here
        /// makes any of them exclusive of the others.
        /// </summary>
        public bool remplacement { get; set; }
        public bool reglage { get; set; }
        public bool nettoyage { get; set; }
        public bool diagnostic { get; set; }
        public bool amelioration { get; set; }
        public bool controle { get; set; }
        public bool corrective { get; set; }
        public bool preventive { get; set; }
        public bool usenormal { get; set; }
        public bool defautuser { get; set; }
        public bool defautmaintenance { get; set; }
        public bool defautconception { get; set; }
        public bool defautenvironnement { get; set; }
        public bool defautproduit { get; set; }
        public decimal totalcoutht { get; set; }
        public decimal pmarge { get; set; }
        public decimal totalht { get; set; }
        public decimal totalttc { get; set; }
        public decimal fraismo { get; set; }
        public decimal fraisdeplacement { get; set; }
        public decimal fraislivraison { get; set; }
        public bool transfere { get; set; }

    }
}
