/*
 * Defines the `creglement` entity, mapped through Entity Framework Core, together with static
 * helpers that read it back from the database. Building an instance fills defaults from the static
 * mydbinit state. Only the two status members send change notifications. getinfo and
 * GetfichesuivedetInfo turn a caller's IQueryable into deferred projections. GetInfoRetenue
 * reloads one row through a fresh departmentContext and adds invoice details to it.
 * GetInfolettrage writes the linked document numbers into documentnumero on an existing instance,
 * querying mydbinit.mycontext. Each helper catches exceptions thrown during its own call instead
 * of passing them to the caller.
 */
using Galvalia.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Policy;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using System.Diagnostics.Eventing.Reader;

namespace Galvalia.Model
{
    /// <summary>
    /// Only statusreglementid and statusreglement raise PropertyChanged; setting any other property
    /// sends no notification to bound views.
    /// </summary>
    public class creglement : INotifyPropertyChanged
    {
      
        private int _statusreglementid;
        private statusreglement _statusreglement;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Called by the two status setters after their backing field has changed; the
        /// null-conditional invoke does nothing when no handler is attached.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Reads mydbinit.mysite, mydbinit.CurrentUser and mydbinit.mysociete, so all three must be
        /// set before any instance is built, including the instances created inside the projection
        /// queries further down. All three dates start from the current clock time.
        /// </summary>
        public creglement()
        {
            date = DateTime.Now;
            datecreation = DateTime.Now;
            echeance = DateTime.Now;
            modereglementid = 1;
            siteid = mydbinit.mysite.siteid;
            // Goes through the notifying setter: the field starts at 0, so 2 counts as a change,
            // but no handler can be attached yet, so no event reaches anyone.
            statusreglementid = 2;
            userid = mydbinit.CurrentUser.userid;
            // A user with no agency falls back to 1; for example, a null agencebid gives 1 and an
            // agencebid of 7 gives 7.
            agencebid = (mydbinit.CurrentUser.agencebid != null) ? mydbinit.CurrentUser.agencebid.Value : 1;
            typeid = 0;
            cours = 1;
            // Copies the company's rate when the instance is created; later changes to
            // mysociete.tauxrs do not reach existing instances.
            tauxrs = mydbinit.mysociete.tauxrs;

        }

        public long creglementid { get; set; }
        public long? bonconventionid { get; set; }
        public virtual bonconvention bonconvention { get; set; }
        public int? typechequecadeauid { get; set; }
        public virtual typechequecadeau typechequecadeau { get; set; }
        public long clientid { get; set; }
        public virtual client client { get; set; }
        public int siteid { get; set; }
        public virtual site site { get; set; }
        public DateTime date { get; set; }
        public DateTime datecreation { get; set; }
        public DateTime echeance { get; set; }
        public decimal montant { get; set; }
        public decimal montantnet { get; set; }
        public decimal cours { get; set; }
        public decimal montantrs { get; set; }
        public decimal ristourne { get; set; }
        public decimal tauxrs { get; set; }
        public int modereglementid { get; set; }
        public virtual modereglement modereglement { get; set; }
        /// <summary>
        /// The setter skips both the assignment and the event when the value is unchanged, so
        /// setting the same id again raises nothing.
        /// </summary>
        public int statusreglementid
        {
            get { return _statusreglementid; }
            set
            {
                if (_statusreglementid != value)
                {
                    _statusreglementid = value;
                    OnPropertyChanged("statusreglementid");
                }
            }
        }
        /// <summary>
        /// Kept apart from statusreglementid: setting this navigation does not update the id, and
        /// setting the id does not update this object, so callers must keep the two consistent
        /// themselves.
        /// </summary>
        public virtual statusreglement statusreglement
        {
            get { return _statusreglement; }
            set
            {
                if (_statusreglement != value)
                {
                    _statusreglement = value;

                    OnPropertyChanged("statusreglement");
                }
            }
        }

        public int agencebid { get; set; }
        public virtual agenceb agenceb { get; set; }
        public int? deviseid { get; set; }
        public virtual devise devise { get; set; }
        public long documentid { get; set; }
        public long documentavid { get; set; }
        public decimal montantav { get; set; }
        public int typeid { get; set; }
        public string numero { get; set; }
        public string description { get; set; }
        public string raisonreglement { get; set; }
        public string agencereglement { get; set; }
        public string identitereglement { get; set; }
        public string telreglement { get; set; }
        public string observation { get; set; }

        /// <summary>
        /// Not stored in the database. GetInfoRetenue fills it with the invoice numbers and dates,
        /// and fills montantbrut_retenue with their totalttc sum.
        /// </summary>
        [NotMapped]
        public string list_fact_retenue { get; set; }
        [NotMapped]
        public decimal montantbrut_retenue { get; set; }
        public bool ismultiple { get; set; }
        public int nbrmultiple { get; set; }
        public long multipleid { get; set; }
        public bool retenuevalide { get; set; }
        public long? bordereauid { get; set; }
        public virtual bordereau bordereau { get; set; }
        public long? cpointageid { get; set; }
        public virtual cpointage cpointage { get; set; }
        public string agencebord { get; set; }
        public int? employeeid { get; set; }
        public virtual employee employee { get; set; }
        public int? userid { get; set; }
        public virtual user user { get; set; }
        public decimal resteimpaye { get; set; }
        public decimal acompteimpaye { get; set; }
        /// <summary>
        /// Not stored; GetfichesuivedetInfo derives it from typeid.
        /// </summary>
        [NotMapped]
        public string documenttype { get; set; }
        /// <summary>
        /// Not stored; GetfichesuivedetInfo sets it to true when typeid is not 4 and documentid is
        /// 0.
        /// </summary>
        [NotMapped]
        public bool docmultiple { get; set; }
        public decimal nonaffecte { get; set; }
        /// <summary>
        /// Not stored; GetInfolettrage writes the space-separated document numbers here.
        /// </summary>
        [NotMapped]
        public string documentnumero { get; set; }
        [NotMapped]
        public long detid { get; set; }
        [NotMapped]
        public ObservableCollection<creglementdet> reglementdets { get; set; }
        /// <summary>
        /// DefaultValue is only metadata for designers and serializers and sets nothing itself; the
        /// field starts at 0 like any decimal.
        /// </summary>
        [DefaultValue(0)]
        public decimal rendu { get; set; }
        public long? journalcaisseid { get; set; }
        public virtual journalcaisse journalcaisse { get; set; }
        public bool iscomplement { get; set; }
        /// <summary>
        /// EF Core maps this column with 18 digits in total, 6 of them after the decimal point.
        /// </summary>
        [Precision(18, 6)]
        public decimal montantrecu { get; set; }
        public int typeacompteid { get; set; }
        [Precision(18, 6)]
        public decimal montantecart { get; set; }
        [Precision(18, 6)]
        public decimal montantbordereau { get; set; }
        public string cin { get; set; }
        [NotMapped]
        public decimal montantaffecte { get; set; }
        [NotMapped]
        public decimal rsaffecte { get; set; }

        /// <summary>
        /// The in parameter stops the method from replacing the reference but still lets it change
        /// the object's properties, which is how documentnumero gets set. A documentid above 0
        /// reads that single document. A documentid of 0 gathers the documents referenced by this
        /// row's creglementdets and joins their numbers. typeid 0 to 3 select cfactures, ctickets,
        /// cbls or ccommandes; any other typeid leaves documentnumero empty.
        /// </summary>
        public static void GetInfolettrage(in creglement query)
        {
            try
            {
                var regdoc = "";
                try
                {
                    var myid = query.documentid;
                    var regid = query.creglementid;
                    if (myid > 0)
                    {
                        switch (query.typeid)
                        {
                            case 0:
                                // AsNoTracking reads the row without the shared context keeping
                                // hold of it, so later saves on mydbinit.mycontext are not
                                // affected.
                                var invoice = mydbinit.mycontext.cfactures.AsNoTracking().Where(x => x.cfactureid == myid).FirstOrDefault();
                                if (invoice != null)
                                {
                                    regdoc = invoice.cfacturenumero.ToString();
                                }
                                break;
                            case 1:
                                var ticket = mydbinit.mycontext.ctickets.AsNoTracking().Where(x => x.cticketid == myid).FirstOrDefault();
                                if (ticket != null)
                                {
                                    regdoc = ticket.cticketnumero.ToString();
                                }
                                break;
                            case 2:
                                var bonlivraison = mydbinit.mycontext.cbls.AsNoTracking().Where(x => x.cblid == myid).FirstOrDefault();
                                if (bonlivraison != null)
                                {
                                    regdoc = bonlivraison.cblnumero.ToString();
                                }
                                break;
                            case 3:
                                var commande = mydbinit.mycontext.ccommandes.AsNoTracking().Where(x => x.ccommandeid == myid).FirstOrDefault();
                                if (commande != null)
                                {
                                    regdoc = commande.ccommandenumero.ToString();
                                }
                                break;
                        }
                    }
                    else
                    {
                        // ToList runs this query at once and skips detail rows with documentid 0.
                        // The resulting id list then feeds the Contains filters below, which EF
                        // Core sends as a set of values.
                        var distid = mydbinit.mycontext.creglementdets.Where(x => x.creglementid == regid && x.documentid > 0).Select(v => v.documentid).ToList();
                        switch (query.typeid)
                        {
                            case 0:
                                var myfactures = mydbinit.mycontext.cfactures.AsNoTracking().Where(x => distid.Contains(x.cfactureid)).ToList();
                                foreach (var item in myfactures)
                                {
                                    // A space goes only between numbers, never at the start: ids
                                    // 10 and 12 numbered F10 and F12 give "F10 F12", in the order
                                    // the database returns the rows.
                                    if (regdoc != "")
                                        regdoc += " ";
                                    regdoc += item.cfacturenumero;
                                }
                                break;
                            case 1:
                                var myticket = mydbinit.mycontext.ctickets.AsNoTracking().Where(x => distid.Contains(x.cticketid)).ToList();
                                foreach (var item in myticket)
                                {
                                    if (regdoc != "")
                                        regdoc += " ";
                                    regdoc += item.cticketnumero;
                                }
                                break;
                            case 2:
                                var mybon = mydbinit.mycontext.cbls.AsNoTracking().Where(x => distid.Contains(x.cblid)).ToList();
                                foreach (var item in mybon)
                                {
                                    if (regdoc != "")
                                        regdoc +=" ";

                                    regdoc += item.cblnumero;
                                }
                                break;
                            case 3:
                                var mycommande = mydbinit.mycontext.ccommandes.AsNoTracking().Where(x => distid.Contains(x.ccommandeid)).ToList();
                                foreach (var item in mycommande)
                                {
                                    if (regdoc != "")
                                        regdoc += " ";
                                    regdoc += item.ccommandenumero;
                                }
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {

                }
                // Also runs after the inner catch, so a failure partway through stores the numbers
                // joined so far, or an empty string.
                query.documentnumero = regdoc;
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Uses its own new departmentContext rather than mydbinit.mycontext. It first collects
        /// invoice numbers, a rate and a gross total, then reloads the row by creglementid through
        /// a projection that carries those values. Returns null when no row has that id or when
        /// anything throws.
        /// </summary>
        public static creglement GetInfoRetenue(creglement query)
        {
            try
            {
                var listfact = "";
                var taux = (decimal)0;
                var brut = (decimal)0;
                departmentContext _context = new departmentContext();
                if (query.documentid == 0)
                {

                    // Only detail rows with montantrs above 0 count, and Distinct keeps an invoice
                    // once even when several such rows point to it. This stays a query, so it runs
                    // as a subquery inside myreg.
                    var mydet = _context.creglementdets.Where(x => x.creglementid == query.creglementid && x.montantrs > 0).Select(x => x.documentid).Distinct();
                    var myreg = _context.cfactures.Where(x => mydet.Contains(x.cfactureid));
                    // myreg is enumerated twice, once by this Sum and once by the loop below, so
                    // two database queries run.
                    brut = myreg.Sum(x => x.totalttc);
                    foreach (var item in myreg)
                    {
                        if (listfact != "")
                        {
                            // Entries are separated by a run of spaces, a newline and a space, so
                            // each invoice starts on its own line.
                            listfact += "                         \n ";
                        }
                        listfact += "Numero: " + item.cfacturenumero +
                           " Date: " + item.cfacturedate.ToShortDateString();
                        // Only rates above 0 replace taux, so the last invoice read that has a
                        // rate decides it; an invoice without a rate leaves the earlier value in
                        // place.
                        if (item.tauxrs > 0)
                        {
                            taux = item.tauxrs;
                        }
                    }

                }
                else
                {
                    // When no invoice matches, listfact stays empty and taux and brut stay 0.
                    var query1 = _context.cfactures.Where(x => x.cfactureid == query.documentid).FirstOrDefault();
                    if (query1 != null)
                    {
                        listfact = query1.cfacturenumero + "   " + query1.cfacturedate.ToShortDateString();
                        taux = query1.tauxrs;
                        brut = query1.totalttc;


                    }
                }
                // The result is built with new creglement(), so members the initializer leaves
                // out, such as statusreglementid, modereglementid and siteid, keep the
                // constructor's defaults instead of the stored values. nonaffecte takes montant
                // when typeid is 3 or more. montantbordereau falls back to montantnet unless it is
                // above 0. resteimpaye is montantnet minus acompteimpaye, rounded to 3 decimals,
                // only for status 4 and only when not negative: 150.5 and 50 give 100.5, while 40
                // and 50 give 0.
                var item1 = _context.creglements
                      .Select(x => new creglement()
                      {
                          creglementid = x.creglementid,
                          clientid = x.clientid,
                          client = x.client,
                          journalcaisseid = x.journalcaisseid,
                          journalcaisse = x.journalcaisse,
                          montant = x.montant,
                          montantnet = x.montantnet,
                          montantrs = x.montantrs,
                          date = x.date,
                          numero = x.numero,
                          documentid = x.documentid,
                          typeid = x.typeid,
                          list_fact_retenue = listfact,
                          tauxrs = taux,
                          montantbrut_retenue = brut,
                          ismultiple = x.ismultiple,
                          nbrmultiple = x.nbrmultiple,
                          multipleid = x.multipleid,
                          retenuevalide = x.retenuevalide,
                          employeeid = x.employeeid,
                          employee = x.employee,
                          cours = x.cours,
                          nonaffecte = (x.typeid >= 3) ? x.montant : x.nonaffecte,
                          agencebord = (x.bordereau != null) ? x.bordereau.agenceb.libelle : "",
                          montantbordereau = ((x.montantbordereau > 0) ? x.montantbordereau : x.montantnet),
                          resteimpaye = (x.statusreglementid == 4 && (x.montantnet - x.acompteimpaye) >= 0) ?
                           (Math.Round(x.montantnet - x.acompteimpaye, 3)) : 0,
                          acompteimpaye = x.acompteimpaye,

                      })
              .FirstOrDefault(x => x.creglementid == query.creglementid);
                return item1;

            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// The ObservableCollection constructor enumerates the filtered queryable right away, so
        /// the query runs inside this try; the method returns null if it throws.
        /// </summary>
        static ObservableCollection<creglementdet> Getregelementdet(long creglementid, IQueryable<creglementdet> mydetreglements)
        {
            try
            {
                return new ObservableCollection<creglementdet>(mydetreglements.Where(x => x.creglementid == creglementid));
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Only builds the projection; the query runs later, when the caller enumerates it outside
        /// this try. montant is ristourne for typeid 98 or 99 and montantnet otherwise, so typeid
        /// 99 with a ristourne of 12 gives 12. banqueid comes from agencebid, and banque from the
        /// agencereglement text.
        /// </summary>
        public static IQueryable<rreglement> getinfo(IQueryable<creglement> query)
        {
            try
            {
                return query.Select(x =>
                new rreglement()
                {
                    id = x.creglementid,
                    clientid = x.clientid,
                    montant = x.typeid == 99 || x.typeid == 98 ? x.ristourne : x.montantnet,
                    montantrs = x.montantrs,
                    date = x.date,
                    echeance = x.echeance,
                    modeid = x.modereglementid,
                    statusid = x.statusreglementid,
                    banqueid = x.agencebid,
                    numero = x.numero,
                    raison = x.raisonreglement,
                    tel = x.telreglement,
                    banque = x.agencereglement,
                    description = x.description,
                    documentid = x.documentid,
                    typeid = x.typeid,
                    multipleid = x.multipleid
                });

            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns a deferred query of new creglement objects, so nothing is read until the caller
        /// enumerates it. Members outside the initializer keep the constructor's defaults.
        /// </summary>
        public static IQueryable<creglement> GetfichesuivedetInfo(IQueryable<creglement> query)
        {
            try
            {
                // Rows are limited to the current site only when both
                // mydbinit.siteclientobligatoire and the user's docventebysite are true; otherwise
                // every site passes. documenttype maps typeid 0 to Facture, 1 to Ticket, 2 to BL,
                // 3 to Commande, 5 to Avoir, 6 to Retour and 77 to Impayé, and any other value, 4
                // included, to Acompte. nonaffecte, montantbordereau and resteimpaye follow the
                // same rules as in GetInfoRetenue.
                return query.Where(x => (mydbinit.siteclientobligatoire && mydbinit.CurrentUserdroit.docventebysite) ? x.siteid == mydbinit.mysite.siteid : true).Select(x => new creglement()
                {
                    creglementid = x.creglementid,
                    clientid = x.clientid,
                    client = x.client,
                    siteid = x.siteid,
                    site = x.site,
                    montant = x.montant,
                    montantnet = x.montantnet,                   
                    ristourne = x.ristourne,
                    montantrs = x.montantrs,
                    tauxrs = x.tauxrs,
                    date = x.date,
                    echeance = x.echeance,
                    modereglementid = x.modereglementid,
                    modereglement = x.modereglement,
                    statusreglement = x.statusreglement,
                    statusreglementid = x.statusreglementid,
                    agenceb = x.agenceb,
                    agencebid = x.agencebid,
                    datecreation = x.datecreation,
                    numero = x.numero,
                    raisonreglement = x.raisonreglement,
                    telreglement = x.telreglement,
                    agencereglement = x.agencereglement,
                    observation = x.observation,
                    description = x.description,
                    documentid = x.documentid,
                    typeid = x.typeid,
                    documentavid = x.documentavid,
                    montantav=x.montantav,
                    ismultiple = x.ismultiple,
                    nbrmultiple = x.nbrmultiple,
                    multipleid = x.multipleid,
                    retenuevalide = x.retenuevalide,
                    bordereauid = x.bordereauid,
                    bordereau = x.bordereau,
                    employeeid = x.employeeid,
                    employee = x.employee,
                    userid = x.userid,
                    user = x.user,
                    cours = x.cours,
                    docmultiple = x.typeid != 4&&x.documentid==0,
                    documenttype = x.typeid==0?"Facture": x.typeid == 1?"Ticket": x.typeid == 2 ? "BL": x.typeid == 3 ? "Commande": x.typeid == 5 ? "Avoir": x.typeid == 6 ? "Retour": x.typeid == 77 ? "Impayé":"Acompte",
                    documentnumero = x.documentnumero,
                    nonaffecte = (x.typeid >= 3) ? x.montant : x.nonaffecte,
                    agencebord = (x.bordereau != null) ? x.bordereau.agenceb.libelle : "",
                    cpointageid = x.cpointageid,
                    cpointage = x.cpointage,
                    deviseid = x.deviseid,
                    devise = x.devise,
                    journalcaisseid = x.journalcaisseid,
                    journalcaisse = x.journalcaisse,
                    rendu = x.rendu,
                    montantrecu = x.montantrecu,
                    typeacompteid = x.typeacompteid,
                    montantecart = x.montantecart,
                    bonconventionid = x.bonconventionid,
                    bonconvention = x.bonconvention,
                    montantbordereau = ((x.montantbordereau > 0) ? x.montantbordereau : x.montantnet),
                    cin = x.cin,
                    montantaffecte = x.montantaffecte,
                    rsaffecte = x.rsaffecte,
                    resteimpaye = (x.statusreglementid == 4 && (x.montantnet - x.acompteimpaye) >= 0) ?
                       (Math.Round(x.montantnet - x.acompteimpaye, 3)) : 0,
                    acompteimpaye = x.acompteimpaye

                });

            }
            catch (Exception ex)
            {
                return null;
            }
        }

    }
}
