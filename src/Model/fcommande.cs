/*
 * Describes an fcommande record with static helpers that run against a caller-supplied
 * IQueryable<fcommande>. The constructor fills defaults from the clock and from mydbinit's current
 * user and site. Getnumber derives the next yearly fcommandenumero among the current site's rows,
 * using a seed that embeds both the year and the site id. GetcommandeInfo builds a deferred list
 * projection filtered by the site rule. Numbers are only computed here, and the caller stores
 * them.
 */
using System;
using System.Data;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model
{
    public class fcommande
    {
        /// <summary>
        /// Both dates are the local time at construction. etatcommandeid, modepieceid and
        /// modalitereglementid start at 1. userid and siteid come from mydbinit, which must have
        /// mysite set.
        /// </summary>
        public fcommande()
        {
            this.fcommandedate = DateTime.Now;
            this.datecreation = DateTime.Now;
            this.etatcommandeid = 1;
            this.modepieceid = 1;
            this.userid = mydbinit.userid;
            this.siteid = mydbinit.mysite.siteid;
            this.modalitereglementid = 1;
        }
        /// <summary>
        /// Returns the highest fcommandenumero at the current site for the given year, plus one.
        /// Because the query is already limited to that site, later numbers keep the seed's year
        /// and site prefix: 2024300001 is followed by 2024300002.
        /// </summary>
        public static long Getnumber(IQueryable<fcommande> query, int year)
        {
            var numm = query.Where(x => x.fcommandedate.Date.Year == year && x.siteid == mydbinit.mysite.siteid).OrderByDescending(x => x.fcommandenumero).FirstOrDefault();
            if (numm != null)
                return numm.fcommandenumero + 1;
            // Seed joins the full year, the site id and 00001. For example, 2024 at site 3 gives
            // 2024300001, while site 12 gives 20241200001, one digit longer. The four-digit year
            // is kept whole here, so no Substring is involved.
            return Convert.ToInt64(string.Concat(year, mydbinit.mysite.siteid, "00001"));

        }



        /// <summary>
        /// The site rule applies only when mydbinit.siteclientobligatoire is set and the user's
        /// docventebysite right is true; otherwise every row passes. deviseid and devise are
        /// copied, but court, fdevisid and fdevis are not, so those keep their defaults in the
        /// results.
        /// </summary>
        public static IQueryable<fcommande> GetcommandeInfo(IQueryable<fcommande> query)
        {

            return query.Where(x => (mydbinit.siteclientobligatoire && mydbinit.CurrentUserdroit.docventebysite == true ) ? x.siteid == mydbinit.mysite.siteid : true
                )
                .Select(x => new fcommande
                {
                    fcommandeid = x.fcommandeid,
                    fournisseurid = x.fournisseurid,
                    fournisseur = x.fournisseur,
                    siteid = x.siteid,
                    site = x.site,
                    fcommandenumero = x.fcommandenumero,
                    fcommandedate = x.fcommandedate,
                    numerointerne = x.numerointerne,
                    modepieceid = x.modepieceid,
                    modepiece = x.modepiece,
                    etatcommandeid = x.etatcommandeid,
                    etatcommande = x.etatcommande,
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
                    deviseid = x.deviseid,
                    devise = x.devise,
                    description = x.description,
                    userid = x.userid,
                    user = x.user,
                    raison = x.raison,
                    modestock = x.modestock,
                    notelibelle = x.notelibelle,
                    modalitereglementid = x.modalitereglementid,
                    modalitereglement = x.modalitereglement,

                });

        }

        public long fcommandeid { get; set; }
        public long fournisseurid { get; set; }
        public virtual fournisseur fournisseur { get; set; }

        public int siteid { get; set; }

        public virtual site site { get; set; }

        public long fcommandenumero { get; set; }

        public string numerointerne { get; set; }

        public int modepieceid { get; set; }

        public virtual modepiece modepiece { get; set; }

        public int etatcommandeid { get; set; }

        public virtual etatcommande etatcommande { get; set; }

        public bool transfere { get; set; }

        public System.DateTime datecreation { get; set; }

        public System.DateTime fcommandedate { get; set; }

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
        /// Optional link to an fdevis; GetcommandeInfo does not copy it.
        /// </summary>
        public long? fdevisid { get; set; }


        public virtual fdevis fdevis { get; set; }
        public int? deviseid { get; set; }


        public virtual devise devise { get; set; }

        public decimal court { get; set; }

        public string description { get; set; }

        public int? userid { get; set; }

        public virtual user user { get; set; }



        public string raison { get; set; }

        public int modestock { get; set; }

        public string notelibelle { get; set; }

        public int? modalitereglementid { get; set; }
        public virtual modalitereglement modalitereglement { get; set; }

    }
}
