/*
 * Models a cash-register ticket mapped through Entity Framework attributes, and supplies static
 * query helpers around it. The constructor stamps each new ticket with the current time and with
 * the user, employee and site held in the shared mydbinit state, so that state must be loaded
 * first. Getnumber picks the next ticket number for a year, a site and, when enabled, a register.
 * Getbl, the two GetblInfo overloads, GetblInfo2 and GetJournalCticketInfo each take an IQueryable
 * and return a projection into fresh cticket objects, and each copies a different set of columns
 * and navigation properties and fills unmapped display fields. getstatut resolves a status id
 * against a caller's list, and getetat tests a ticket's detail lines.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows;

namespace Galvalia.Model
{
    /// <summary>
    /// Members without NotMapped are persisted columns or relations; the NotMapped ones exist only
    /// on objects that the projections here or callers fill in.
    /// </summary>
    public class cticket
    {
        /// <summary>
        /// Reads mydbinit.CurrentUser and mydbinit.mysite, so both must be set before any ticket is
        /// constructed. An object initializer, such as those in the projections below, runs after
        /// this body and overwrites these defaults for every member it names.
        /// </summary>
        public cticket()
        {
            // Both dates take the moment of construction, but each reads the clock separately, so
            // they can differ by a tick.
            cticketdate = DateTime.Now;
            datecreation = DateTime.Now;
            etatblid = 1;
            modepieceid = 2;
            userid = mydbinit.CurrentUser.userid;
            siteid = mydbinit.mysite.siteid;
            employeeid = mydbinit.CurrentUser.employeeid;
        }

        /// <summary>
        /// Returns the highest existing number for the same calendar year and current site, plus
        /// one, further limited to the current register when mydbinit.iscaisse is on. When nothing
        /// matches it builds a first number instead, and any exception yields 0. Example: if the
        /// highest matching ticket is 530017, the result is 530018.
        /// </summary>
        public static long Getnumber(IQueryable<cticket> query, int year)
        {
            try
            {
                cticket mfact = null;

                // When iscaisse is off, the register condition collapses to true, so tickets from
                // every register on the site share one sequence. Ordering by cticketnumero
                // descending and taking the first row yields the maximum number.
                mfact = query.Where(x => x.cticketdate.Year == year && x.siteid == mydbinit.mysite.siteid && (mydbinit.iscaisse ? x.caisseid == mydbinit.mycaisse.caisseid : true)).OrderByDescending(x => x.cticketnumero).FirstOrDefault();
                // With no match, the first number is built as text and then parsed: the year
                // digits, then the site id if ismultisite, then the register's compteur if
                // iscaisse, then 0001. For example, site 3 and counter 2 with both flags on give
                // the year digits followed by 320001. A string too long for a long makes
                // Convert.ToInt64 throw, which ends in the catch.
                if (mfact != null)
                    return mfact.cticketnumero + 1;
                else
                    return Convert.ToInt64(year + (mydbinit.ismultisite ? mydbinit.mysite.siteid + "" : "") + (mydbinit.iscaisse ? mydbinit.mycaisse.compteur + "" : "") + "0001");

            }
            catch (Exception ex)
            {

            }
            // Reached only when the query or the conversion threw, so callers get 0 instead of an
            // exception.
            return 0;
        }

        /// <summary>
        /// Looks a ticket up by its number and returns a lightweight cticket that carries only
        /// cticketid and cticketnumero, or null when no ticket has that number. There is no
        /// ordering, so if several tickets share the number, which one comes back is not fixed.
        /// </summary>
        public static cticket Getbl(IQueryable<cticket> query, long numm)
        {
            return query.Select(x => new cticket()
            {
                cticketid = x.cticketid,
                cticketnumero = x.cticketnumero,

            }).Where(x => x.cticketnumero == numm).FirstOrDefault();

        }

        /// <summary>
        /// Projection that takes an optional status list. Besides copying stored fields, it derives
        /// totalbrutttc and recomputes the status id from the amounts rather than copying it. It
        /// then resolves the matching statutdocument object from lsstatut, which stays null when no
        /// list is given.
        /// </summary>
        public static System.Linq.IQueryable<cticket> GetblInfo(IQueryable<cticket> query, List<statutdocument> lsstatut = null)
        {
            // totalbrutttc adds the discount value back onto the total, so totalttc 95 with
            // vremise 5 gives 100. A stored status 5 is kept. Otherwise a return gives 4, a zero
            // quantity gives 0, a rounded acompte and netapayer that are both positive give 3, a
            // positive netapayer alone gives 1, and anything else gives 2. The same expression is
            // written twice, once for the id and once for getstatut, so both copies must change
            // together.
            return query.Select(x => new cticket()
            {
                cticketid = x.cticketid,
                clientid = x.clientid,
                client = x.client,
                siteid = x.siteid,
                site = x.site,
                cticketnumero = x.cticketnumero,
                cticketdate = x.cticketdate,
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
                totaltva = x.totaltva,
                totalttc = x.totalttc,
                acompte = x.acompte,
                netapayer = x.netapayer,
                totalqte = x.totalqte,

                caissierid = x.caissierid,
                caissier = x.caissier,
                employeeid = x.employeeid,
                employee = x.employee,
                userid = x.userid,
                cticketdets = x.cticketdets,
                retour = x.retour,

                totalbrutttc = x.totalttc + x.vremise,
                vierge = x.vierge,
                totalavremise = x.totalavremise,
                vendeur = x.vendeur,
                annuler = x.annuler,
                journalcaisse = x.journalcaisse,
                journalcaisseid = x.journalcaisseid,

                creglements = x.creglements,

                caisseid = x.caisseid,
                caisse = x.caisse,

                totalfidelite = x.totalfidelite,

                statutdocumentid = (x.statutdocumentid == 5 ? x.statutdocumentid : (x.retour ? 4 : (x.totalqte == 0 ? 0 : ((Math.Round(x.acompte, 3)) > 0 && (Math.Round(x.netapayer, 3)) > 0) ? 3 : (Math.Round(x.netapayer, 3) > 0 ? 1 : 2)))),
                statutdocument = getstatut((x.statutdocumentid == 5 ? x.statutdocumentid : (x.retour ? 4 : (x.totalqte == 0 ? 0 : ((Math.Round(x.acompte, 3)) > 0 && (Math.Round(x.netapayer, 3)) > 0) ? 3 : (Math.Round(x.netapayer, 3) > 0 ? 1 : 2)))), lsstatut),

                enattente = x.enattente,
                agenceb = x.agenceb,
                agencebid = x.agencebid

            });
        }

        /// <summary>
        /// Projection for a journal view. For returns, the brut, net, VAT and TTC totals, acompte,
        /// netapayer, quantity and totalbrutttc are negated, so sums over a mix of sales and
        /// returns subtract the returns. remise and vremise are copied unchanged, and the stored
        /// status id is copied rather than recomputed.
        /// </summary>
        public static System.Linq.IQueryable<cticket> GetJournalCticketInfo(IQueryable<cticket> query)
        {
            // The margins come from the stored, unnegated totals. margeht is totalnetht minus
            // totalhtachat. pmargeht is that margin divided by the purchase cost, times 100,
            // rounded to 6 places, or 100 when the cost is 0 or below. For example, net 120 and
            // cost 100 give a margin of 20 and 20 percent. The TTC pair follows the same rule with
            // totalttc and totalttcachat.
            return query.Select(x => new cticket()
            {
                cticketid = x.cticketid,
                clientid = x.clientid,
                client = x.client,
                siteid = x.siteid,
                site = x.site,
                cticketnumero = x.cticketnumero,
                cticketdate = x.cticketdate,
                numerointerne = x.numerointerne,
                modepieceid = x.modepieceid,
                modepiece = x.modepiece,
                etatblid = x.etatblid,
                etatbl = x.etatbl,
                transfere = x.transfere,
                datecreation = x.datecreation,
                totalbrutht = (x.retour == false) ? x.totalbrutht : -x.totalbrutht,
                remise = x.remise,
                vremise = x.vremise,
                totalnetht = (x.retour == false) ? x.totalnetht : -x.totalnetht,
                totaltva = (x.retour == false) ? x.totaltva : -x.totaltva,
                totalttc = (x.retour == false) ? x.totalttc : -x.totalttc,
                acompte = (x.retour == false) ? x.acompte : -x.acompte,
                netapayer = (x.retour == false) ? x.netapayer : -x.netapayer,
                totalqte = (x.retour == false) ? x.totalqte : -x.totalqte,
                caissierid = x.caissierid,
                caissier = x.caissier,
                employeeid = x.employeeid,
                employee = x.employee,
                user = x.user,
                userid = x.userid,
                cticketdets = x.cticketdets,
                retour = x.retour,
                totalbrutttc = (x.retour == false) ? (x.totalttc + x.vremise) : -(x.totalttc + x.vremise),
                vierge = x.vierge,
                totalavremise = x.totalavremise,
                vendeur = x.vendeur,
                annuler = x.annuler,
                journalcaisse = x.journalcaisse,
                journalcaisseid = x.journalcaisseid,
                creglements = x.creglements,
                caisseid = x.caisseid,
                caisse = x.caisse,

                totalfidelite = x.totalfidelite,

                totalhtachat = x.totalhtachat,
                totalttcachat = x.totalttcachat,
                margeht = x.totalnetht - x.totalhtachat,
                margettc = x.totalttc - x.totalttcachat,
                pmargeht = Math.Round(x.totalhtachat > 0 ? ((x.totalnetht - x.totalhtachat) / x.totalhtachat) * 100 : 100, 6),
                pmargettc = Math.Round(x.totalttcachat > 0 ? ((x.totalttc - x.totalttcachat) / x.totalttcachat) * 100 : 100, 6),

                enattente = x.enattente,

                modestock = x.modestock,

                statutdocumentid = x.statutdocumentid,
                notelibelle = x.notelibelle,
                bonconventionid = x.bonconventionid,
                bonconvention = x.bonconvention,

                mfclient = x.mfclient,
                adresseclient = x.adresseclient,

                description = x.description,

                agenceb = x.agenceb,
                agencebid = x.agencebid

            });
        }

        /// <summary>
        /// A call that passes only a query binds to this overload, not to the one with the optional
        /// list, because C# prefers the candidate that needs no default arguments. This overload
        /// copies the stored status and margin columns as they are and fills vendeur from the
        /// employee's name. It also carries the driver, vehicle, route, currency and payment-term
        /// fields, which the other projections leave out.
        /// </summary>
        public static System.Linq.IQueryable<cticket> GetblInfo(IQueryable<cticket> query)
        {
            return query.Select(x => new cticket()
            {
                cticketid = x.cticketid,
                clientid = x.clientid,
                client = x.client,
                siteid = x.siteid,
                site = x.site,
                cticketnumero = x.cticketnumero,
                cticketdate = x.cticketdate,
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
                totaltva = x.totaltva,
                totalttc = x.totalttc,
                acompte = x.acompte,
                netapayer = x.netapayer,
                totalqte = x.totalqte,

                employeeid = x.employeeid,
                employee = x.employee,
                user = x.user,
                userid = x.userid,
                cticketdets = x.cticketdets,
                retour = x.retour,

                totalbrutttc = x.totalttc + x.vremise,
                vierge = x.vierge,
                totalavremise = x.totalavremise,
                vendeur = x.employee.name,
                annuler = x.annuler,
                journalcaisse = x.journalcaisse,
                journalcaisseid = x.journalcaisseid,

                creglements = x.creglements,

                caisseid = x.caisseid,

                totalfidelite = x.totalfidelite,

                totalhtachat = x.totalhtachat,
                totalttcachat = x.totalttcachat,
                margeht = x.margeht,
                margettc = x.margettc,
                pmargeht = x.pmargeht,
                pmargettc = x.pmargettc,

                modestock = x.modestock,

                statutdocumentid = x.statutdocumentid,

                enattente = x.enattente,
                statutdocument = x.statutdocument,

                notelibelle = x.notelibelle,
                bonconventionid = x.bonconventionid,
                bonconvention = x.bonconvention,
                mfclient = x.mfclient,
                adresseclient = x.adresseclient,

                chauffeurlibelle = x.chauffeurlibelle,
                vehiculelibelle = x.vehiculelibelle,

                deviseid = x.deviseid,
                devise = x.devise,

                modalitereglementid = x.modalitereglementid,
                modalitereglement = x.modalitereglement,

                chauffeurid = x.chauffeurid,
                vehiculeid = x.vehiculeid,
                chauffeur = x.chauffeur,
                vehicule = x.vehicule,
                trajet = x.trajet,
                totalqtettans = x.totalqtettans,
                description = x.description,

                agenceb = x.agenceb,
                agencebid = x.agencebid

            });
        }

        /// <summary>
        /// Like GetblInfo, but it fills caissier with the name of the employee whose id matches
        /// caissierid, taken from the supplied employee query.
        /// </summary>
        public static System.Linq.IQueryable<cticket> GetblInfo2(IQueryable<cticket> query, IQueryable<employee> myvendeur)
        {
            // ToList runs the employee query at once, so the lookups below search an in-memory
            // list. The ticket projection itself stays deferred until its result is enumerated.
            List<employee> mycaiss = myvendeur.ToList();
            // caissier is an empty string when caissierid is 0 or negative, and null when no
            // employee in the list has that id. vendeur still comes from the ticket's own
            // employee, not from the list.
            return query.Select(x => new cticket()
            {
                cticketid = x.cticketid,
                clientid = x.clientid,
                client = x.client,
                siteid = x.siteid,
                site = x.site,
                cticketnumero = x.cticketnumero,
                cticketdate = x.cticketdate,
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
                totaltva = x.totaltva,
                totalttc = x.totalttc,
                acompte = x.acompte,
                netapayer = x.netapayer,
                totalqte = x.totalqte,

                caissierid = x.caissierid,
                journalcaisseid = x.journalcaisseid,
                journalcaisse = x.journalcaisse,
                caissier = (x.caissierid > 0) ? mycaiss.Where(m => m.employeeid == x.caissierid).Select(m => m.name).FirstOrDefault() : "",


                creglements = x.creglements,
                employeeid = x.employeeid,
                employee = x.employee,
                user = x.user,
                userid = x.userid,
                retour = x.retour,
                totalbrutttc = x.totalttc + x.vremise,
                vendeur = x.employee.name,
                vierge = x.vierge,
                annuler = x.annuler,
                totalavremise = x.totalavremise,
                caisseid = x.caisseid,
                caisse = x.caisse,
                totalfidelite = x.totalfidelite,

                enattente = x.enattente,

                modestock = x.modestock,

                statutdocument = x.statutdocument,
                statutdocumentid = x.statutdocumentid,

                cticketdets = x.cticketdets,


                margeht = x.margeht,
                margettc = x.margettc,
                pmargeht = x.pmargeht,
                pmargettc = x.pmargettc,
                totalhtachat = x.totalhtachat,
                totalttcachat = x.totalttcachat,

                notelibelle = x.notelibelle,
                mfclient = x.mfclient,
                adresseclient = x.adresseclient,

                chauffeurlibelle = x.chauffeurlibelle,
                vehiculelibelle = x.vehiculelibelle,
                telclient = x.telclient,
                emailclient = x.emailclient,
                totalqtettans = x.totalqtettans,
                description = x.description,

                agenceb = x.agenceb,
                agencebid = x.agencebid

            });
        }

        /// <summary>
        /// Returns true when mycalcul.Count gives 0 for this ticket's detail lines in myqery. It
        /// returns false otherwise, or when anything throws, including a null list passed to Where.
        /// </summary>
        public static bool getetat(long ticketid, List<detcticket> myqery)
        {
            bool y = false;
            try
            {
                y = (mycalcul.Count(myqery.Where(m => m.cticketid == ticketid)) == 0);
            }
            catch (Exception)
            {

                y = false;
            }
            return y;
        }

        /// <summary>
        /// Finds the status with the given id in lsst. A null list, a null id or no match all give
        /// null. The id arrives as object and is unboxed with (int), so a value boxed as any other
        /// type throws; the catch swallows that and also gives null.
        /// </summary>
        private static statutdocument getstatut(object statutdocid, List<statutdocument> lsst)
        {
            statutdocument statut = null;

            try
            {
                if (lsst != null && statutdocid != null)
                {
                    var b = lsst.Where(x=>x.statutdocumentid==(int)statutdocid).FirstOrDefault();
                    if (b != null)
                    {
                        return b;
                    }
                }
            }
            catch (Exception)
            {

            }

            return statut;
        }

        #region "Propriétés "

        public long cticketid { get; set; }

        public long clientid { get; set; }
        public virtual client client { get; set; }

        public int siteid { get; set; }
        public virtual site site { get; set; }

        /// <summary>
        /// The sequence number that Getnumber produces and that Getbl searches by.
        /// </summary>
        public long cticketnumero { get; set; }

        public string numerointerne { get; set; }

        public int modepieceid { get; set; }
        public virtual modepiece modepiece { get; set; }

        public int etatblid { get; set; }
        public virtual etatbl etatbl { get; set; }

        public bool transfere { get; set; }

        public System.DateTime datecreation { get; set; }

        public System.DateTime cticketdate { get; set; }

        /// <summary>
        /// DataType.Currency only marks the value for display formatting; it changes neither
        /// storage nor rounding.
        /// </summary>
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
        /// <summary>
        /// remiseexcep and vremiseexcep are not copied by any projection in this class, so
        /// projected tickets carry 0 here.
        /// </summary>
        public decimal remiseexcep { get; set; }
        public decimal vremiseexcep { get; set; }

        [DataType(DataType.Currency)]
        public decimal acompte { get; set; }

        [DataType(DataType.Currency)]
        public decimal netapayer { get; set; }

        [DataType(DataType.Currency)]
        public decimal totalqte { get; set; }




        public long? journalcaisseid { get; set; }
        public virtual journalcaisse journalcaisse { get; set; }

        public int? userid { get; set; }
        public virtual user user { get; set; }

        public int? employeeid { get; set; }
        public virtual employee employee { get; set; }

        /// <summary>
        /// Not a mapped relation; the detail lines are present only when a projection copies them
        /// or a caller sets them.
        /// </summary>
        [NotMapped]
        public System.Collections.ObjectModel.ObservableCollection<detcticket> cticketdets { get; set; }


        [NotMapped]
        public System.Collections.ObjectModel.ObservableCollection<creglement> creglements { get; set; }

        /// <summary>
        /// DefaultValue is metadata only. The property starts false because bool defaults to false,
        /// not because of the attribute.
        /// </summary>
        [System.ComponentModel.DefaultValue(false)]
        public bool retour { get; set; }

        /// <summary>
        /// Not nullable; GetblInfo2 looks up a cashier name only when this is above 0.
        /// </summary>
        public int caissierid { get; set; }


        /// <summary>
        /// Filled only by GetblInfo2, from the employee list passed to it.
        /// </summary>
        [NotMapped]
        public string caissier { get; set; }

        /// <summary>
        /// GetblInfo without a list and GetblInfo2 set this from the ticket's employee name; the
        /// other projections copy whatever the source object holds.
        /// </summary>
        [NotMapped]
        public string vendeur { get; set; }

        /// <summary>
        /// Derived as totalttc plus vremise in every projection that fills it, and negated for
        /// returns in the journal projection.
        /// </summary>
        [NotMapped]
        public decimal totalbrutttc { get; set; }

        [NotMapped]
        public bool annuler { get; set; }

        public bool vierge { get; set; }

        public bool enattente { get; set; }

        /// <summary>
        /// As with retour, DefaultValue(0) does not initialise the property; a decimal already
        /// starts at 0.
        /// </summary>
        [DataType(DataType.Currency)]
        [System.ComponentModel.DefaultValue(0)]
        public decimal totalavremise { get; set; }

        public int? caisseid { get; set; }
        public virtual caisse caisse { get; set; }


        /// <summary>
        /// Nullable. GetblInfo with a status list keeps only the stored value 5 and recomputes any
        /// other value.
        /// </summary>
        public int? statutdocumentid { get; set; }
        public virtual statutdocument statutdocument { get; set; }


        [DataType(DataType.Currency)]
        public decimal totalfidelite { get; set; }

        /// <summary>
        /// Purchase totals and margins. Only GetJournalCticketInfo computes the margins; the other
        /// projections copy whatever is stored.
        /// </summary>
        public decimal totalhtachat { get; set; }
        public decimal totalttcachat { get; set; }
        public decimal margeht { get; set; }
        public decimal margettc { get; set; }
        public decimal pmargeht { get; set; }
        public decimal pmargettc { get; set; }

        public int modestock { get; set; }

        public string notelibelle { get; set; }
        public long? bonconventionid { get; set; }
        public virtual bonconvention bonconvention { get; set; }

        /// <summary>
        /// Not copied by any projection in this class.
        /// </summary>
        public long? ccommandeid { get; set; }
        public virtual ccommande ccommande { get; set; }

        public string mfclient { get; set; }
        public string adresseclient { get; set; }

        public string chauffeurlibelle { get; set; }
        public string vehiculelibelle { get; set; }


        public int? vehiculeid { get; set; }
        public virtual vehicule vehicule { get; set; }

        public string trajet { get; set; }


        public int? chauffeurid { get; set; }
        /// <summary>
        /// Typed as employee, so this is a second relation to employees next to employee and
        /// employeeid.
        /// </summary>
        public virtual employee chauffeur { get; set; }

        public int? modalitereglementid { get; set; }
        public virtual modalitereglement modalitereglement { get; set; }

        public int? deviseid { get; set; }
        public virtual devise devise { get; set; }

        public string telclient { get; set; }
        public string emailclient { get; set; }

        public decimal totalqtettans { get; set; }
        public string description { get; set; }

        public int? agencebid { get; set; }
        public virtual agenceb agenceb { get; set; }

        #endregion
    }





}
