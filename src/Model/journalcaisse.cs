/*
 * An Entity Framework Core entity keyed by journalcaisseid that stores opening and closing dates,
 * user, site and register links, and many decimal totals, plus NotMapped fields that are never
 * stored. The three static methods each take an IQueryable<journalcaisse> and return a Select
 * projection that builds fresh journalcaisse instances, so nothing runs until the caller
 * enumerates and further filtering still composes. GetjournalcaisseInfo3 copies nearly every total
 * and derives numbering and year/month keys. GetjournalcaisseInfo copies only identity, link, date
 * and headline amount columns. GetjournalcaisseInfo2 copies that same subset and also fills login
 * from a second user query.
 */
using System;
using System.ComponentModel;
using System.Linq;
using DevExpress.Utils;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Model
{
    public class journalcaisse
    {
        /// <summary>
        /// Both dates are set to the current local time, so a freshly constructed instance has a
        /// non-null datecloture until a caller assigns null, whatever isclosed says.
        /// </summary>
        public journalcaisse()
        {
            dateouverture = System.DateTime.Now;
            datecloture = DateTime.Now;
        }

        /// <summary>
        /// Primary key; as an integer key it is, by EF Core convention, generated by the store on
        /// insert unless configured otherwise.
        /// </summary>
        [Key]
        public Int64 journalcaisseid { get; set; }

        /// <summary>
        /// Stored number that can be zero; GetjournalcaisseInfo3 replaces any value of zero or less
        /// with journalcaisseid, so a row with id 57 and number 0 is shown as 57.
        /// </summary>
        public Int64 journalcaissenumero { get; set; }

        /// <summary>
        /// Foreign key paired with the user navigation below by EF Core naming convention; the
        /// navigation is only populated when included or projected.
        /// </summary>
        public Int32 userid { get; set; }
        public user user { get; set; }
        /// <summary>
        /// Not a column; only GetjournalcaisseInfo2 fills it, otherwise it stays null.
        /// </summary>
        [NotMapped]
        public string login { get; set; }
        public Int32 employeeid { get; set; }
        public employee employee { get; set; }
        /// <summary>
        /// Plain integer column with no navigation property, so no relationship is configured for
        /// it here.
        /// </summary>
        public Int32 caissierclotureid { get; set; }
        public Int32 siteid { get; set; }
        /// <summary>
        /// Virtual so lazy-loading proxies can override it when they are enabled; otherwise it
        /// behaves like the other navigations.
        /// </summary>
        public virtual site site { get; set; }
        public System.DateTime dateouverture { get; set; }
        /// <summary>
        /// Nullable in the schema even though the constructor always assigns a value.
        /// </summary>
        public DateTime? datecloture { get; set; }
        public bool isclosed { get; set; }
        /// <summary>
        /// DefaultValue is component-model metadata; EF Core does not turn it into a column
        /// default, and a decimal already starts at 0 in the CLR.
        /// </summary>
        [DefaultValue(0)]
        public decimal fondcaisse { get; set; }
        [DefaultValue(0)]
        public decimal montantcloture { get; set; }
        [DefaultValue(0)]
        public decimal montanttheorique { get; set; }
        [DefaultValue(0)]
        public decimal montantdepense { get; set; }
        /// <summary>
        /// As with the decimals above, false is already the CLR default for bool.
        /// </summary>
        [DefaultValue(false)]
        public bool envoyee { get; set; }

        /// <summary>
        /// Nullable key, so the relationship to caisse is optional and a row can exist without a
        /// register.
        /// </summary>
        public int? caisseid { get; set; }
        public virtual caisse caisse { get; set; }

        /// <summary>
        /// Non-nullable key, so every row must reference an agenceb.
        /// </summary>
        public Int32 agencebid { get; set; }
        public virtual agenceb agenceb { get; set; }
        /// <summary>
        /// Precision(18, 3) maps to 18 significant digits with 3 after the decimal point, so the
        /// largest storable value is 999999999999999.999 and a fourth decimal place is rounded by
        /// the database.
        /// </summary>
        [Precision(18, 3)]
        public decimal ventereglee { get; set; }
        [Precision(18, 3)]
        public decimal totalacompteticket { get; set; }
        [Precision(18, 3)]
        public decimal retourticket { get; set; }
        [Precision(18, 3)]
        public decimal depensedivers { get; set; }
        [Precision(18, 3)]
        public decimal acomptepersonnel { get; set; }
        [Precision(18, 3)]
        public decimal recettebrut { get; set; }
        [Precision(18, 3)]
        public decimal recettenet { get; set; }
        [Precision(18, 3)]
        public decimal recettephysique { get; set; }
        [Precision(18, 3)]
        public decimal ecart { get; set; }        
        [Precision(18, 3)]
        public decimal premisepassager { get; set; }
        [Precision(18, 3)]
        public decimal premisefidelite { get; set; }
        [Precision(18, 3)]
        public decimal vtotalremise { get; set; }
        [Precision(18, 3)]
        public decimal vremisepassager { get; set; }
        [Precision(18, 3)]
        public decimal vremisefidelite { get; set; }
        [Precision(18, 3)]
        public decimal vremiseclient { get; set; }
        [Precision(18, 3)]
        public decimal acomptenewticket { get; set; }
        [Precision(18, 3)]
        public decimal complementacompte { get; set; }

        [Precision(18, 3)]
        public decimal totalcredit { get; set; }
        [Precision(18, 3)]
        public decimal totalcreditacompte { get; set; }

        /// <summary>
        /// Counts and quantities are stored as decimals at the same precision as the money fields,
        /// allowing fractional quantities.
        /// </summary>
        [Precision(18, 3)]
        public decimal nbreticket { get; set; }
        [Precision(18, 3)]
        public decimal totalqtevente { get; set; }
        [Precision(18, 3)]
        public decimal nbreretour { get; set; }
        [Precision(18, 3)]
        public decimal totalqteretour { get; set; }
        [Precision(18, 3)]
        public decimal nbretransfertenv { get; set; }
        [Precision(18, 3)]
        public decimal nbretransfertrecu { get; set; }
        [Precision(18, 3)]
        public decimal totalqtetransfertrecu { get; set; }
        [Precision(18, 3)]
        public decimal totalqtetransfertenv { get; set; }

        #region Reglement
        /// <summary>
        /// Paired totals per payment kind: the plain field and the matching phys field sit side by
        /// side for each kind, such as totalespece and totalespecephys.
        /// </summary>
        [Precision(18, 3)]
        public decimal totalespece { get; set; }
        [Precision(18, 3)]
        public decimal totalcheque { get; set; }
        [Precision(18, 3)]
        public decimal totaltpe { get; set; }
        [Precision(18, 3)]
        public decimal totalbonconvention { get; set; }
        [Precision(18, 3)]
        public decimal totalcontrebon { get; set; }
        [Precision(18, 3)]
        public decimal totaltkresto { get; set; }
        [Precision(18, 3)]
        public decimal totalregavoir { get; set; }
        [Precision(18, 3)]
        public decimal totalregautre { get; set; }
        [Precision(18, 3)]
        public decimal totalespecephys { get; set; }
        [Precision(18, 3)]
        public decimal totalchequephys { get; set; }
        [Precision(18, 3)]
        public decimal totaltpephys { get; set; }
        [Precision(18, 3)]
        public decimal totalbonconventionphys { get; set; }
        [Precision(18, 3)]
        public decimal totalcontrebonphys { get; set; }
        [Precision(18, 3)]
        public decimal totaltkrestophys { get; set; }
        [Precision(18, 3)]
        public decimal totalregavoirphys { get; set; }
        [Precision(18, 3)]
        public decimal totalregautrephys { get; set; }

        /// <summary>
        /// Aggregate differences and net amounts, kept alongside the per-kind pairs above.
        /// </summary>
        [Precision(18, 3)]
        public decimal totaldepense { get; set; }
        [Precision(18, 3)]
        public decimal totalcommission { get; set; }
        [Precision(18, 3)]
        public decimal totalespecenet { get; set; }
        [Precision(18, 3)]
        public decimal totalecartbonconvention { get; set; }
        [Precision(18, 3)]
        public decimal totalecartchequecadeau { get; set; }
        [Precision(18, 3)]
        public decimal totalecart { get; set; }

        [Precision(18, 3)]
        public decimal totalcoupon { get; set; }
        [Precision(18, 3)]
        public decimal totalecartcoupon { get; set; }

        [Precision(18, 3)]
        public decimal totaloffre { get; set; }
        #endregion

        #region
        /// <summary>
        /// Everything in this region is NotMapped: no column exists, values are lost on save and
        /// are only present when a projection or caller sets them.
        /// </summary>
        [NotMapped]
        public decimal ca { get; set; }
        [NotMapped]
        public decimal depense { get; set; }
        [NotMapped]
        public decimal acompte { get; set; }
        [NotMapped]
        public decimal compacompte { get; set; }
        [NotMapped]
        public decimal ecard { get; set; }
        [NotMapped]
        public decimal vente { get; set; }
        [NotMapped]
        public decimal retour { get; set; }

        [NotMapped]
        public decimal remise { get; set; }
        [NotMapped]
        public decimal vremise { get; set; }
        [NotMapped]
        public decimal totalqte { get; set; }
        [NotMapped]
        public decimal nbrticket { get; set; }
        [NotMapped]
        public decimal nbrproduit { get; set; }
        [NotMapped]
        public decimal paniermoyval { get; set; }
        [NotMapped]
        public decimal paniermoyqte { get; set; }

        [NotMapped]
        public decimal totalreglement { get; set; }

        [NotMapped]
        public string caisselibelle { get; set; }

        [NotMapped]
        public string caissenumero { get; set; }

        /// <summary>
        /// annee, mois and anneemois are filled by GetjournalcaisseInfo3 from dateouverture.
        /// </summary>
        [NotMapped]
        public int annee { get; set; }
        [NotMapped]
        public int mois { get; set; }
        [NotMapped]
        public int anneemois { get; set; }
        #endregion

        /// <summary>
        /// Builds the widest projection: copies the stored totals and the navigations user, site,
        /// caisse, agenceb and employee, substitutes journalcaisseid when journalcaissenumero is
        /// not positive, and splits dateouverture into year, month and a combined sortable key.
        /// Some assignments read NotMapped members of x, such as totalqte and totalreglement, which
        /// have no column behind them.
        /// </summary>
        public static IQueryable<journalcaisse> GetjournalcaisseInfo3(IQueryable<journalcaisse> query)
        {
            // anneemois concatenates the four-digit year with the month padded to two digits, so
            // year 1999 and month 7 give "1999" + "07", which Convert.ToInt32 turns into 199907;
            // padding keeps the integer order the same as chronological order.
            return query.Select(x => new journalcaisse()
            {
                journalcaisseid = x.journalcaisseid,
                journalcaissenumero = x.journalcaissenumero > 0 ? x.journalcaissenumero : x.journalcaisseid,
                userid = x.userid,
                user = x.user,
                employeeid = x.employeeid,
                siteid = x.siteid,
                site = x.site,
                dateouverture = x.dateouverture,
                datecloture = x.datecloture,
                fondcaisse = x.fondcaisse,
                montanttheorique = x.montanttheorique,
                montantcloture = x.montantcloture,
                isclosed = x.isclosed,
                caissierclotureid = x.caissierclotureid,
                envoyee = x.envoyee,
                caisseid = x.caisseid,
                caisse = x.caisse,
                montantdepense = x.montantdepense,
                agenceb = x.agenceb,
                agencebid = x.agencebid,
                employee = x.employee,
                acomptenewticket = x.acomptenewticket,
                acomptepersonnel = x.acomptepersonnel,
                complementacompte = x.complementacompte,                
                depensedivers = x.depensedivers,
                ecart = x.ecart,
                nbreretour = x.nbreretour,
                nbreticket = x.nbreticket,
                nbretransfertenv = x.nbretransfertenv,
                nbretransfertrecu = x.nbretransfertrecu,
                premisefidelite = x.premisefidelite,
                premisepassager = x.premisepassager,
                recettebrut = x.recettebrut,
                recettenet = x.recettenet,
                recettephysique = x.recettephysique,
                retourticket = x.retourticket,
                totalacompteticket = x.totalacompteticket,
                totalbonconvention = x.totalbonconvention,
                totalcheque = x.totalcheque,
                totalcontrebon = x.totalcontrebon,
                totalcredit = x.totalcredit,
                totalespece = x.totalespece,
                totalregautre = x.totalregautre,
                totalregavoir = x.totalregavoir,
                totaltkresto = x.totaltkresto,
                totaltpe = x.totaltpe,
                
                totalbonconventionphys = x.totalbonconventionphys,
                totalchequephys = x.totalchequephys,
                totalcontrebonphys = x.totalcontrebonphys,
                totalespecephys = x.totalespecephys,
                totalregautrephys = x.totalregautrephys,
                totalregavoirphys = x.totalregavoirphys,
                totaltkrestophys = x.totaltkrestophys,
                totaltpephys = x.totaltpephys,

                totalespecenet = x.totalespecenet,

                ventereglee = x.ventereglee,
                vremisefidelite = x.vremisefidelite,
                vremisepassager = x.vremisepassager,
                vtotalremise = x.vtotalremise,
                vremiseclient = x.vremiseclient,
                totalcreditacompte = x.totalcreditacompte,
                totalqte = x.totalqte,
                totalqteretour = x.totalqteretour,
                totalqtetransfertrecu = x.totalqtetransfertrecu,
                totalqtetransfertenv = x.totalqtetransfertenv,
                totalqtevente = x.totalqtevente,
                totalreglement = x.totalreglement,

                annee = x.dateouverture.Year,
                mois = x.dateouverture.Month,
                totalcommission = x.totalcommission,
                totaldepense = x.totaldepense,
                totalecart = x.totalecart,
                totalecartbonconvention = x.totalecartbonconvention,
                totalecartchequecadeau = x.totalecartchequecadeau,

                totalcoupon = x.totalcoupon,
                totalecartcoupon = x.totalecartcoupon,
                totaloffre = x.totaloffre,
                anneemois = Convert.ToInt32(x.dateouverture.Year.ToString() + x.dateouverture.Month.ToString("00")),
            });
        }


        /// <summary>
        /// Light projection for listings: every total not listed here, and journalcaissenumero,
        /// comes back as 0 on the new instances, and login stays null.
        /// </summary>
        public static IQueryable<journalcaisse> GetjournalcaisseInfo(IQueryable<journalcaisse> query)
        {
            return query.Select(x => new journalcaisse()
            {
                journalcaisseid = x.journalcaisseid,
                userid = x.userid,
                user = x.user,
                employeeid = x.employeeid,
                siteid = x.siteid,
                site = x.site,
                dateouverture = x.dateouverture,
                datecloture = x.datecloture,
                fondcaisse = x.fondcaisse,
                montanttheorique = x.montanttheorique,
                montantcloture = x.montantcloture,
                isclosed = x.isclosed,
                caissierclotureid = x.caissierclotureid,
                envoyee = x.envoyee,
                caisseid = x.caisseid,
                caisse = x.caisse,
                montantdepense = x.montantdepense,
                agenceb = x.agenceb,
                agencebid = x.agencebid,
                employee = x.employee
            });
        }

        /// <summary>
        /// Same column subset as GetjournalcaisseInfo, plus login taken from query2; the caller can
        /// pre-filter query2 and the result reflects that filter.
        /// </summary>
        public static IQueryable<journalcaisse> GetjournalcaisseInfo2(IQueryable<journalcaisse> query, IQueryable<user> query2)
        {
            // For each row the lambda picks the first user in query2 whose userid equals the row's
            // userid; when both queries come from the same EF Core context this is expressed as a
            // correlated subquery inside one statement.
            return query.Select(x => new journalcaisse()
            {
                journalcaisseid = x.journalcaisseid,
                userid = x.userid,
                user = x.user,
                employeeid = x.employeeid,
                siteid = x.siteid,
                site = x.site,
                dateouverture = x.dateouverture,
                datecloture = x.datecloture,
                fondcaisse = x.fondcaisse,
                montanttheorique = x.montanttheorique,
                montantcloture = x.montantcloture,
                isclosed = x.isclosed,
                caissierclotureid = x.caissierclotureid,

                envoyee = x.envoyee,
                caisseid = x.caisseid,
                caisse = x.caisse,
                montantdepense = x.montantdepense,

                agenceb = x.agenceb,
                agencebid = x.agencebid,
                employee = x.employee,

                login = query2.Where(j => j.userid == x.userid).FirstOrDefault().login
            });
        }


    }
}
