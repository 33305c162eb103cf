/*
 * Defines a customer order entity with its amounts, linked records and delivery details, plus
 * static helpers that work on a query of orders. The constructor sets the dates to the current
 * local time and most lookup ids to 1, and copies the user, employee, site and order type from
 * mydbinit, so that state must be ready before any order is created. Getnumber picks the next
 * order number for a year, site and order type from the highest number already stored. The two
 * GetcommandeInfo methods project a query into new order objects with a chosen set of columns; one
 * applies a site filter and the other fills a commission beneficiary name.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace Galvalia.Model
{
    public class ccommande
    {
        int? defaulttypecommandeid;
        public ccommande()
        {
            // Each date reads DateTime.Now separately and in local time, so the four values can
            // differ by a few ticks.
            ccommandedate = DateTime.Now;
            datecreation = DateTime.Now;
            dateproduction = DateTime.Now;
            echeancecommission = DateTime.Now;
            // etatcommandeid, modepieceid, statusreglementid, modelivraisonid, modalitereglementid
            // and deviseid all start at 1, so a row with id 1 has to exist in each of those tables
            // wherever the foreign keys are enforced.
            etatcommandeid = 1;
            modepieceid = 1;
            statusreglementid = 1;
            // mydbinit.CurrentUser and mydbinit.mysite are dereferenced here, so creating an order
            // before they are set throws NullReferenceException.
            userid = mydbinit.userid;
            employeeid = mydbinit.CurrentUser.employeeid;
            // A positive mydbinit.typecommandeid is used as is; zero or a negative value falls
            // back to the defaulttypecommandeid field.
            typecommandeid = mydbinit.typecommandeid > 0 ? mydbinit.typecommandeid : defaulttypecommandeid;
            modelivraisonid = 1;
            modalitereglementid = 1;
            siteid= mydbinit.mysite.siteid;
            deviseid= 1;
        }

        /// <summary>
        /// Returns the highest stored number in the matching scope plus one. When nothing in the
        /// scope matches, it builds a start value from the last two digits of year. siteid 0 means
        /// the current site, and siteid only matters when mydbinit.ismultisite is true. year must
        /// have at least four digits, because Substring(2, 2) throws on a shorter string.
        /// </summary>
        public static long Getnumber(IQueryable<ccommande> query, int year, typecommande typecommande =null, int siteid =0)
        {
            int currsiteid = siteid;
            if (currsiteid == 0)
            {
                currsiteid = mydbinit.mysite.siteid;
            }
            // Without an order type, or when it has no debutnumero, numbering only counts orders
            // whose type adds no prefix.
            if (typecommande==null || string.IsNullOrEmpty(typecommande.debutnumero))
            {
                if (mydbinit.ismultisite)
                {
                    // The scope is the year plus the site. Orders whose type has debutnumero "0"
                    // also count as unprefixed here. Example: a highest match of 2430007 gives
                    // 2430008.
                    var a = query.Where(x => x.ccommandedate.Date.Year == year && x.siteid == currsiteid && (x.typecommande == null || string.IsNullOrEmpty(x.typecommande.debutnumero) || x.typecommande.debutnumero == "0")).OrderByDescending(x => x.ccommandenumero).FirstOrDefault();
                    if (a != null)
                        return a.ccommandenumero + 1;
                    // First order of the year for a site: year 2024 and site 3 give "24" + "3" +
                    // "0001" = 2430001. Longer site ids make the number longer, so site 12 gives
                    // 24120001.
                    return Convert.ToInt64($"{year.ToString().Substring(2, 2)}{currsiteid}0001");
                }
                else {
                    // In single-site mode the scope is the year alone, so orders from every site
                    // share one sequence.
                    var a = query.Where(x => x.ccommandedate.Date.Year == year && (x.typecommande == null || string.IsNullOrEmpty(x.typecommande.debutnumero) || x.typecommande.debutnumero == "0")).OrderByDescending(x => x.ccommandenumero).FirstOrDefault();
                    if (a != null)
                        return a.ccommandenumero + 1;
                    // First order of the year in single-site mode: 2024 gives 240001.
                    return Convert.ToInt64($"{year.ToString().Substring(2, 2)}0001");
                }
            }
            else if (mydbinit.ismultisite)
            {
                // Reached only when debutnumero is non-empty. Numbering here runs per order type,
                // year and site, so each type keeps its own sequence apart from the unprefixed
                // one.
                var a = query.Where(x => x.ccommandedate.Date.Year == year && x.siteid == currsiteid && x.typecommandeid == typecommande.typecommandeid).OrderByDescending(x => x.ccommandenumero).FirstOrDefault();
                if (a != null)
                    return a.ccommandenumero + 1;
                string dd = $"{year.ToString().Substring(2, 2)}{currsiteid}0001";
                // The branch test has already ruled out an empty debutnumero, so this check only
                // separates "0", which adds no prefix, from a real prefix.
                if (!string.IsNullOrEmpty(typecommande.debutnumero) && typecommande.debutnumero != "0")
                {
                    // Example: debutnumero "5", year 2024 and site 3 give 52430001.
                    // Convert.ToInt64 throws FormatException if debutnumero contains anything but
                    // digits.
                    dd = $"{typecommande.debutnumero}{year.ToString().Substring(2, 2)}{currsiteid}0001";
                }
                return Convert.ToInt64(dd);
            }
            else
            {
                // The same per-type sequence as the multisite branch, but without a site filter.
                var a = query.Where(x => x.ccommandedate.Date.Year == year&& x.typecommandeid==typecommande.typecommandeid).OrderByDescending(x => x.ccommandenumero).FirstOrDefault();
                if (a != null)
                    return a.ccommandenumero + 1;
                string dd= $"{year.ToString().Substring(2, 2)}0001";
                if (!string.IsNullOrEmpty(typecommande.debutnumero) && typecommande.debutnumero != "0")
                {
                    // Example: debutnumero "5" and year 2024 give 5240001.
                    dd = $"{typecommande.debutnumero}{year.ToString().Substring(2, 2)}0001";
                }
                return Convert.ToInt64(dd);
            }
        
       
            
        }
        /// <summary>
        /// Projects each order into a new ccommande that holds the listed columns and navigations,
        /// with no site filter. Unlike GetcommandeInfo, it copies the purchase totals, margins and
        /// modestock, and leaves cblnumero, cfacturenumero and the client contact texts unset.
        /// beneficiairecom gets the nom of the first client in the passed collection whose clientid
        /// equals clientcommissionid. It is an empty string when clientcommissionid is null, and
        /// null when no client matches.
        /// </summary>
        public static IQueryable<ccommande> GetcommandeInfocom(IQueryable<ccommande> query, ObservableCollection<client> cc)
        {
            return query.Select(x => new ccommande
            {
                ccommandeid = x.ccommandeid,
                clientid = x.clientid,
                client = x.client,
                siteid = x.siteid,
                site = x.site,
                ccommandenumero = x.ccommandenumero,
                ccommandedate = x.ccommandedate,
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
                ccommandedets = x.ccommandedets,
                description = x.description,
                deviseid = x.deviseid,
                devise = x.devise,
                dateproduction = x.dateproduction,
                datelivraison = x.datelivraison,
                employeeid = x.employeeid,
                employee = x.employee,
                clientcommissionid = x.clientcommissionid,
                clientcommission = x.clientcommission,
                commission = x.commission,
                echeancecommission=x.echeancecommission,
                statusreglementid = x.statusreglementid,
                statusreglement = x.statusreglement,
                typecommandeid = x.typecommandeid,
                typecommande = x.typecommande,
                modelivraisonid = x.modelivraisonid,
                modelivraison = x.modelivraison,
                userid = x.userid,
                user = x.user,
                beneficiairecom = x.clientcommissionid != null ? cc.Where(vv => vv.clientid == x.clientcommissionid).Select(vv => vv.nom).FirstOrDefault() : "",
                raison=x.raison,
                descriptioncommission=x.descriptioncommission,
                totalhtachat= x.totalhtachat,
                totalttcachat= x.totalttcachat,
                margeht= x.margeht,
                margettc= x.margettc,
                pmargeht= x.pmargeht,
                pmargettc= x.pmargettc,
                chauffeurid= x.chauffeurid,
                chauffeur= x.chauffeur,
                vehiculeid= x.vehiculeid,
                vehicule= x.vehicule,
                trajet= x.trajet,
                modalitereglementid= x.modalitereglementid,
                modalitereglement= x.modalitereglement,
                modestock=x.modestock,
                notelibelle=x.notelibelle,
                agencebid=x.agencebid,
                agenceb=x.agenceb,

            });
        }
        /// <summary>
        /// Keeps only orders of mydbinit.mysite when siteclientobligatoire and the current user's
        /// docventebysite right are both true; otherwise every order passes. chauffeurlibelle and
        /// vehiculelibelle take the linked driver's name or vehicle's libelle when the link exists,
        /// and the stored text otherwise. Purchase totals, margins, modestock and beneficiairecom
        /// are not copied.
        /// </summary>
        public static IQueryable<ccommande> GetcommandeInfo(IQueryable<ccommande> query)
        {
            return query.Where(x =>(mydbinit.siteclientobligatoire && mydbinit.CurrentUserdroit.docventebysite)? x.siteid==mydbinit.mysite.siteid:true)
                .Select(x => new ccommande
            {
                ccommandeid = x.ccommandeid,
                clientid = x.clientid,
                client = x.client,
                siteid = x.siteid,
                site = x.site,
                ccommandenumero = x.ccommandenumero,
                ccommandedate = x.ccommandedate,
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
                ccommandedets = x.ccommandedets,
                description = x.description,
                deviseid = x.deviseid,
                devise = x.devise,
                dateproduction = x.dateproduction,
                datelivraison = x.datelivraison,
                employeeid = x.employeeid,
                employee = x.employee,
                clientcommissionid = x.clientcommissionid,
                clientcommission = x.clientcommission,
                commission = x.commission,
                echeancecommission = x.echeancecommission,
                statusreglementid = x.statusreglementid,
                statusreglement = x.statusreglement,
                typecommandeid = x.typecommandeid,
                typecommande = x.typecommande,
                modelivraisonid = x.modelivraisonid,
                modelivraison = x.modelivraison,
                userid = x.userid,
                user = x.user,
                raison = x.raison,
                cblnumero=x.cblnumero,
                cfacturenumero=x.cfacturenumero,
                descriptioncommission=x.descriptioncommission,
                chauffeurid= x.chauffeurid,
                chauffeur = x.chauffeur,
                vehiculeid=x.vehiculeid,
                vehicule = x.vehicule,
                trajet=x.trajet,
                modalitereglementid=x.modalitereglementid,
                modalitereglement=x.modalitereglement,
                notelibelle=x.notelibelle,
                mfclient=x.mfclient,
                adresseclient=x.adresseclient,
                chauffeurlibelle= x.chauffeur!=null?x.chauffeur.name:x.chauffeurlibelle,
                vehiculelibelle= x.vehicule != null ? x.vehicule.libelle : x.vehiculelibelle,
                telclient=x.telclient,
                emailclient=x.emailclient,
                agencebid=x.agencebid,
                agenceb=x.agenceb,
            });
        }
        public long ccommandeid { get; set; }
        public long clientid { get; set; }
        public virtual client client { get; set; }
        public int siteid { get; set; }
        public virtual site site { get; set; }
        /// <summary>
        /// Built by Getnumber from the last two year digits, the site id in multisite mode and a
        /// counter that starts at 0001, with the order type's debutnumero in front when it is set.
        /// </summary>
        public long ccommandenumero { get; set; }
        public string numerointerne { get; set; }
        public int modepieceid { get; set; }
        public virtual modepiece modepiece { get; set; }
        public int etatcommandeid { get; set; }
        public virtual etatcommande etatcommande { get; set; }
        public Boolean transfere { get; set; }
        public DateTime datecreation { get; set; }
        /// <summary>
        /// Getnumber groups numbering by the calendar year of this date.
        /// </summary>
        public DateTime ccommandedate { get; set; }

        /// <summary>
        /// DataType.Currency only marks the value for display formatting; it puts no limit on the
        /// amount.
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
        public decimal acompte { get; set; }
        [DataType(DataType.Currency)]
        public decimal netapayer { get; set; }
        [DataType(DataType.Currency)]
        public decimal totalqte { get; set; }
        public Int64? cdevisid { get; set; }
        public virtual cdevis cdevis { get; set; }
        public string description { get; set; }
        public int? deviseid { get; set; }
        public virtual devise devise { get; set; }
        public DateTime dateproduction { get; set; }
        public DateTime datelivraison { get; set; }
        public int? employeeid { get; set; }
        public virtual employee employee { get; set; }
        public int? statusreglementid { get; set; }
        public virtual statusreglement statusreglement { get; set; }
        public int? modelivraisonid { get; set; }
        public virtual modelivraison modelivraison { get; set; }
        /// <summary>
        /// Getnumber reads this type's debutnumero to decide whether the order joins the unprefixed
        /// sequence or has a sequence of its own.
        /// </summary>
        public int? typecommandeid { get; set; }
        public virtual typecommande typecommande { get; set; }
        /// <summary>
        /// A second link to a client row, separate from clientid. GetcommandeInfocom resolves it
        /// into beneficiairecom.
        /// </summary>
        public long? clientcommissionid { get; set; }
        public virtual client clientcommission { get; set; }
        public int? userid { get; set; }
        public virtual user user { get; set; }
        [DataType(DataType.Currency)]
        public decimal commission { get; set; }
        public DateTime echeancecommission { get; set; }
        public string descriptioncommission { get; set; }
        public string raison { get; set; }
        public long? cblnumero { get; set; }
        public long? cfacturenumero { get; set; }
        /// <summary>
        /// Not stored in the database; GetcommandeInfocom fills it from the client collection
        /// passed in.
        /// </summary>
        [NotMapped]
        public string beneficiairecom { get; set; }
        /// <summary>
        /// Not stored in the order row; both projections copy it from the source order.
        /// </summary>
        [NotMapped]
        public ObservableCollection<detcc> ccommandedets { get; set; }

        public decimal totalhtachat { get; set; }
        public decimal totalttcachat { get; set; }
        public decimal margeht { get; set; }
        public decimal margettc { get; set; }
        public decimal pmargeht { get; set; }
        public decimal pmargettc { get; set; }
        public int? vehiculeid { get; set; }
        public virtual vehicule vehicule { get; set; }
        public string trajet { get; set; }
        public int? chauffeurid { get; set; }
        /// <summary>
        /// The driver is an employee link separate from employeeid. GetcommandeInfo prefers its
        /// name over chauffeurlibelle.
        /// </summary>
        public virtual employee chauffeur { get; set; }
        public int? modalitereglementid { get; set; }
        public virtual modalitereglement modalitereglement { get; set; }
        public int modestock { get; set; }
        public string notelibelle { get; set; }
        public long webid { get; set; }
        public string mfclient { get; set; }
        public string adresseclient { get; set; }
        /// <summary>
        /// Free-text driver name for orders without a chauffeurid link; GetcommandeInfo puts the
        /// linked driver's name in its place when a link exists.
        /// </summary>
        public string chauffeurlibelle { get; set; }
        public string vehiculelibelle { get; set; }
        public string numeroweb { get; set; }
        public string telclient { get; set; }
        public string emailclient { get; set; }
        public long? journalcaisseid { get; set; }
        public virtual journalcaisse journalcaisse { get; set; }
        public int? agencebid { get; set; }
        public virtual agenceb agenceb { get; set; }
    }
}
