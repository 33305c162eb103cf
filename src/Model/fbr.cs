/*
 * Describes an fbr record and its static query helpers, which work like fbl's but are scoped to
 * the current site from mydbinit. The constructor fills defaults from the clock and mydbinit.
 * Getnumber derives the next yearly fbrnumero among the current site's rows, Getbl finds one row
 * by number at that site, and GetblInfo builds a deferred list projection. Callers persist the row
 * that carries the computed number. An fbr can point to an fbl through fblid.
 */
using System;
using System.Data;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model
{
    public class fbr
    {
        /// <summary>
        /// Defaults match fbl except that modepieceid starts at 6, and modestock is left at 0 by
        /// default. A null mydbinit.mysite makes construction throw.
        /// </summary>
        public fbr()
        {
            this.fbrdate = DateTime.Now;
            this.datecreation = DateTime.Now;
            this.etatblid = 1;
            this.modepieceid = 6;
            this.userid = mydbinit.userid;
            this.siteid = mydbinit.mysite.siteid;
            this.modalitereglementid = 1;
        }
        /// <summary>
        /// Takes the highest fbrnumero among current-site rows dated in the given year and adds
        /// one, so each site runs its own yearly sequence. An empty result falls back to the
        /// two-digit year seed: year 2025 gives 250001. A year below 1000 makes Substring throw.
        /// </summary>
        public static long Getnumber(IQueryable<fbr> query, int year)
        {
            var numm = query.Where(x => x.fbrdate.Date.Year == year && x.siteid == mydbinit.mysite.siteid).OrderByDescending(x => x.fbrnumero).FirstOrDefault();
            if (numm != null)
                return numm.fbrnumero + 1;
            return Convert.ToInt64(year.ToString().Substring(2, 2) + "0001");

        }

        /// <summary>
        /// Lookup by number at the current site that fills in only the id and number. Returns null
        /// when there is no match.
        /// </summary>
        public static fbr Getbl(IQueryable<fbr> query, long numm)
        {
            // The site filter must run before Select, because the projection keeps only fbrid and
            // fbrnumero and drops siteid. Without an ordering, if a number is repeated at one
            // site, whichever row the provider yields first is returned.
            return query.Where(x => x.siteid == mydbinit.mysite.siteid).Select(x => new fbr
            {
                fbrid = x.fbrid,
                fbrnumero = x.fbrnumero,
            })
                                .Where(x => x.fbrnumero == numm).FirstOrDefault();
        }

        /// <summary>
        /// Unlike fbl.GetblInfo, there is no reception-mode argument. The only filter is the site
        /// rule, which applies when mydbinit.siteclientobligatoire and the user's docventebysite
        /// right are both true. fblid and fbl are not copied, so list rows carry no link back.
        /// </summary>
        public static IQueryable<fbr> GetblInfo(IQueryable<fbr> query)
        {

            return query.Where(x => ((mydbinit.siteclientobligatoire && mydbinit.CurrentUserdroit.docventebysite == true ) ? x.siteid == mydbinit.mysite.siteid : true)

                )
                .Select(x => new fbr
                {
                    fbrid = x.fbrid,
                    fournisseurid = x.fournisseurid,
                    fournisseur = x.fournisseur,
                    siteid = x.siteid,
                    site = x.site,
                    fbrnumero = x.fbrnumero,
                    fbrdate = x.fbrdate,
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
                    description = x.description,
                    userid = x.userid,
                    user = x.user,
                    correction = x.correction,
                    raison = x.raison,
                    modestock = x.modestock,
                    notelibelle = x.notelibelle,
                    modalitereglementid = x.modalitereglementid,
                    modalitereglement = x.modalitereglement,

                });

        }

        public long fbrid { get; set; }
        public long fournisseurid { get; set; }
        public virtual fournisseur fournisseur { get; set; }

        public int siteid { get; set; }

        public virtual site site { get; set; }

        /// <summary>
        /// Getnumber counts this per site and year, so the same value can appear at two sites; this
        /// is why Getbl filters by site.
        /// </summary>
        public long fbrnumero { get; set; }

        public string numerointerne { get; set; }

        public int modepieceid { get; set; }

        public virtual modepiece modepiece { get; set; }

        public int etatblid { get; set; }

        public virtual etatbl etatbl { get; set; }

        public bool transfere { get; set; }

        public System.DateTime datecreation { get; set; }

        public System.DateTime fbrdate { get; set; }

        [DataType(DataType.Currency)]
        public decimal totalbrutht { get; set; }

        [DataType(DataType.Currency)]
        public decimal totaldc { get; set; }

        [DataType(DataType.Currency)]
        public decimal totalfodec { get; set; }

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
        /// <summary>
        /// Optional link to an fbl; GetblInfo does not copy it.
        /// </summary>
        public long? fblid { get; set; }

        public virtual fbl fbl { get; set; }

        public string description { get; set; }

        public int? userid { get; set; }

        public virtual user user { get; set; }

        [DataType(DataType.Currency)]
        public decimal correction { get; set; }


        public string raison { get; set; }

        public int modestock { get; set; }

        public string notelibelle { get; set; }

        public int? modalitereglementid { get; set; }
        public virtual modalitereglement modalitereglement { get; set; }

    }
}
