/*
 * Models a production order with its client, product, quantities, dates, site, state, pricing,
 * commission and transport details. The constructor fills in defaults from the current date and
 * from mydbinit's user, employee and site. Getnumber computes the next order number for a year
 * from the existing orders, and also per site in multisite mode. GetcommandeInfo projects a query
 * into new pcommande objects that carry a chosen set of columns and references.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Linq;

namespace Galvalia.Model
{
    public class pcommande
    {
        /// <summary>
        /// Every new order reads mydbinit.userid, mydbinit.CurrentUser and mydbinit.mysite, so
        /// these must be set before construction. The four dates start at the current local time,
        /// and the state, mode, delivery and payment ids start at 1.
        /// </summary>
        public pcommande()
        {
            this.pcommandedate = DateTime.Now;
            this.datecreation = DateTime.Now;
            this.dateproduction = DateTime.Now;
            this.echeancecommission = DateTime.Now;
            this.etatpcommandeid = 1;
            this.modepieceid = 1;
            this.userid = mydbinit.userid;
            this.employeeid =mydbinit.CurrentUser.employeeid;
            this.modelivraisonid = 1;
            this.modalitereglementid = 1;
            this.siteid= mydbinit.mysite.siteid;
        }

      
        /// <summary>
        /// Returns the next pcommandenumero for orders dated in the given year. A siteid of 0 means
        /// the site in mydbinit.mysite. The year is cut with Substring(2, 2), so a year under 1000
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public static long Getnumber(IQueryable<pcommande> query,int year, int siteid=0)
        {
            int currsiteid = siteid;
            if (currsiteid==0)
            {
                currsiteid= mydbinit.mysite.siteid;
            }
            // In multisite mode the numbering runs per site and year. Otherwise one sequence
            // covers all orders of the year.
            if (mydbinit.ismultisite)
            {

               // The highest number among this site's orders of the year is taken as the last one
               // issued, and adding 1 gives the next: 2430057 becomes 2430058.
               var lastitem= query.Where(x => x.pcommandedate.Date.Year == year && x.siteid== currsiteid).OrderByDescending(x => x.pcommandenumero).FirstOrDefault();
                if (lastitem!=null)
                {
                    return lastitem.pcommandenumero + 1;
                }
                else
                {
                    // This is the first order of the year: two-digit year, then the site id, then
                    // 0001. Year 2024 and site 3 give 2430001. A two-digit site id lengthens the
                    // number, so site 12 gives 24120001.
                    return Convert.ToInt64(year.ToString().Substring(2, 2) + currsiteid + "0001");
                }

               
            }else
            {
                var lastitem = query.Where(x => x.pcommandedate.Date.Year == year).OrderByDescending(x => x.pcommandenumero).FirstOrDefault();
                if (lastitem != null)
                {
                    return lastitem.pcommandenumero + 1;
                }
                else
                {
                    // This is the first order of the year with no site part: year 2024 gives
                    // 240001.
                    return Convert.ToInt64(year.ToString().Substring(2, 2)  + "0001");
                }
            }
           
        }

        /// <summary>
        /// Projects each order into a new pcommande with the listed columns and references.
        /// Properties left out keep their default values, such as lotvente, datelivraisonreel,
        /// cdevisid and the purchase and margin totals. The query is only built here and runs when
        /// the caller enumerates it.
        /// </summary>
        public static IQueryable<pcommande> GetcommandeInfo(IQueryable<pcommande> query)
        {
            return query.Select(x => new pcommande
            {
                pcommandeid = x.pcommandeid,
                clientid = x.clientid,
                client = x.client,
                produitid = x.produitid,
                produit = x.produit,
                siteid = x.siteid,
                site = x.site,
                pcommandenumero = x.pcommandenumero,
                pcommandedate = x.pcommandedate,
                numerointerne = x.numerointerne,
                modepieceid = x.modepieceid,
                modepiece = x.modepiece,
                etatpcommandeid = x.etatpcommandeid,
                etatpcommande = x.etatpcommande,
                transfere = x.transfere,
                datecreation = x.datecreation,
                ht = x.ht,
                htunitaire = x.htunitaire,
                totalht = x.totalht,
                totalqte = x.totalqte,
                description = x.description,
                deviseid = x.deviseid,
                devise = x.devise,
                dateproduction = x.dateproduction,
                datelivraison = x.datelivraison,
                employeeid =x.employeeid,
                employee = x.employee,

                clientcommissionid = x.clientcommissionid,
                clientcommission = x.clientcommission,
                commission = x.commission,
                echeancecommission = x.echeancecommission,
                modelivraisonid = x.modelivraisonid,
                modelivraison = x.modelivraison,
                userid = x.userid,
                user = x.user,
                raison = x.raison,
                descriptioncommission = x.descriptioncommission,
                chauffeurid =x.chauffeurid,
                chauffeur = x.chauffeur,
                vehiculeid = x.vehiculeid,
                vehicule = x.vehicule,
                trajet = x.trajet,
                modalitereglementid = x.modalitereglementid,
                modalitereglement = x.modalitereglement,
                qte = x.qte,
                qtereel =x.qtereel,
                qteprod =x.qteprod,
                qtebyunite =x.qtebyunite,
                nbrunite = x.nbrunite,
                nbrunitereel = x.nbrunitereel,
                uniteventeid =x.uniteventeid,
                unitevente = x.unitevente

                

            }); ;
        }
        public long pcommandeid { get; set; }
        public long clientid { get; set; }
        public virtual client client { get; set; }

        public long produitid { get; set; }
        public virtual produit produit { get; set; }
        /// <summary>
        /// Ordered quantity. The related qtereel, qteprod, qtebyunite, nbrunite and nbrunitereel
        /// values are copied by GetcommandeInfo but are not computed in this class.
        /// </summary>
        public decimal qte { get; set; }

        public decimal qtereel { get; set; }

        public decimal qteprod { get; set; }


        public decimal qtebyunite { get; set; }


        public decimal nbrunite { get; set; }


        public decimal nbrunitereel { get; set; }


        public int? uniteventeid { get; set; }
        public virtual unitevente unitevente { get; set; }

        public string lotvente { get; set; }
        public DateTime datecreation { get; set; }

        public DateTime pcommandedate { get; set; }

        
        public DateTime dateproduction { get; set; }

        public DateTime datelivraison { get; set; }

        public DateTime datelivraisonreel { get; set; }


        public int siteid { get; set; }
        public virtual site site { get; set; }

        /// <summary>
        /// Value produced by Getnumber. Its leading digits carry the two-digit year and, in
        /// multisite mode, the site id.
        /// </summary>
        public long pcommandenumero { get; set; }
        public string numerointerne { get; set; }
        public int modepieceid { get; set; }
        public virtual modepiece modepiece { get; set; }

        public int etatpcommandeid { get; set; }
        public virtual etatpcommande etatpcommande { get; set; }

        public bool transfere { get; set; }
        public decimal ht { get; set; }
        public decimal htunitaire { get; set; }
        public decimal totalht { get; set; }
        public decimal totalqte { get; set; }

        public long? cdevisid { get; set; }
        public virtual cdevis cdevis { get; set; }

        public string description { get; set; }


        public int? deviseid { get; set; }
        public virtual devise devise { get; set; }



        public int? employeeid { get; set; }
        public virtual employee employee { get; set; }


        public int? modelivraisonid { get; set; }

        public virtual modelivraison modelivraison { get; set; }


        /// <summary>
        /// A second, optional client reference, separate from clientid, kept with the commission
        /// fields.
        /// </summary>
        public long? clientcommissionid { get; set; }
        public virtual client clientcommission { get; set; }

        public int? userid { get; set; }
        public virtual user user { get; set; }

        /// <summary>
        /// DataType.Currency marks the commission for display and formatting as money. It does not
        /// change the stored type.
        /// </summary>
        [DataType(DataType.Currency)]
        public decimal commission { get; set; }


        public DateTime echeancecommission { get; set; }

        public string descriptioncommission { get; set; }
        public string raison { get; set; }
        public decimal totalhtachat { get; set; }
        public decimal totalttcachat { get; set; }
        public decimal margeht { get; set; }
        public decimal margettc { get; set; }
        public decimal pmargeht { get; set; }
        public decimal pmargettc { get; set; }


        public int? vehiculeid { get; set; }
        public virtual vehicule vehicule { get; set; }

        public string trajet { get; set; }

        /// <summary>
        /// The chauffeur is an employee, a second employee reference alongside employeeid.
        /// </summary>
        public int? chauffeurid { get; set; }

        public virtual employee chauffeur { get; set; }

        public int? modalitereglementid { get; set; }
        public virtual modalitereglement modalitereglement { get; set; }


    }
}
