/*
 * Lists client payment records (creglement) in a DevExpress grid, loading them from a web API when
 * mydbinit.UrlwebApi is set and otherwise straight from the database through EF Core.
 * LoadInitialData fills the mode, status and user lists. Refresh turns the date bounds, the
 * selected modes and statuses and an optional group choice into a CreglementFilter, then replaces
 * EntitiesObservable and rebinds the grid. RemplirGroupe builds the group choices (client, user,
 * commercial or month), and assigning Selectedclient triggers Valider, which runs Refresh. The
 * grid reaches the view model through loadgrid, and filtercreglement, Delete and Print all work on
 * that stored grid_detail, so loadgrid must run before them.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Office.Model;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Galvalia.Views;
using Microsoft.EntityFrameworkCore;
using MimeKit.Encodings;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace Galvalia.ViewModels
{
    /// <summary>
    /// Keyed by a long id and built on the "api/creglement" route with a pass-through query; entity
    /// storage, the grid field and the date bounds come from the base class.
    /// </summary>
    public class creglementCollectionViewModel : ApiCollectionViewModel<creglement, long>
    {
        /// <summary>
        /// One client per view model instance, shared by every remote call below (lookups, payment
        /// list, deletion).
        /// </summary>
        private readonly ApiClient _apiClient = new ApiClient();
        /// <summary>
        /// Set to false at the end of each Valider call that gets past the IsLoading check.
        /// </summary>
        private bool _isfirstload = true;
        /// <summary>
        /// Backing list for the group selector. RemplirGroupe often replaces it directly instead of
        /// going through the Listeclients setter, so it raises the change notification itself.
        /// </summary>
        private ObservableCollection<mygroupeproduit> _Listeclients = new ObservableCollection<mygroupeproduit>();
        /// <summary>
        /// Stays true until loadgrid runs once. While it is true, loadgrid triggers a Refresh and
        /// Refresh reloads the lookup lists.
        /// </summary>
        bool _is_first = true;

        /// <summary>
        /// Filled by LoadInitialData from the API or the database. Refresh expects Selectedmode to
        /// hold items of this type.
        /// </summary>
        public List<modereglement> modes { get; private set; }
        public List<statusreglement> status { get; private set; }
        /// <summary>
        /// Also feeds the "Utilisateur" group list in RemplirGroupe, so it must be loaded before
        /// that branch runs.
        /// </summary>
        public ObservableCollection<user> myusers { get; private set; }

        /// <summary>
        /// Virtual so that the POCO subclass produced by ViewModelSource raises change
        /// notifications for it. Valider returns at once while it is true.
        /// </summary>
        public virtual bool IsLoading { get; set; }

        public virtual bool IsClient { get; set; }



        /// <summary>
        /// Instances must come from here: ViewModelSource.Create builds a runtime subclass that
        /// implements the virtual properties and the [Command] methods, which is why the
        /// constructor is protected.
        /// </summary>
        public static creglementCollectionViewModel Create()
        {
            return ViewModelSource.Create(() => new creglementCollectionViewModel());
        }
        /// <summary>
        /// Gives the base class the API route and an identity query. It then sets the default start
        /// date to 1 January of the current year and leaves the end date unset, so the first load
        /// covers the year so far.
        /// </summary>
        protected creglementCollectionViewModel()
           : base(
        "api/creglement",
        q => q)
        {
            Classename = "creglementCollectionView";
            this.RaisePropertyChanged(x => x.Classename);

            IsClient = true;
            this.RaisePropertyChanged(x => x.IsClient);
            datedebut = new DateTime(DateTime.Now.Year, 1, 1);
            this.RaisePropertyChanged(x => x.datedebut);
        }

        /// <summary>
        /// async void so the view can call it as a load handler; it only awaits the lookup loading.
        /// </summary>
        public async void OnLoaded()
        {
            await LoadInitialData();
        }
        /// <summary>
        /// Any failure shows a message box instead of propagating. The finally block always clears
        /// IsLoading, even when the load failed part way through.
        /// </summary>
        private async Task LoadInitialData()
        {
            try
            {
                IsLoading = true;

                if (!string.IsNullOrEmpty(mydbinit.UrlwebApi))
                {
                    // Chargement des donnees de base en parallele
                    var modesTask = _apiClient.GetModesReglementAsync();
                    var statusTask = _apiClient.GetStatusReglementAsync();
                    var usersTask = _apiClient.GetUsersAsync();

                    // If any request fails, WhenAll throws before the assignments below, so none
                    // of the three lists is replaced. The awaits that follow only read results
                    // that are already complete.
                    await Task.WhenAll(modesTask, statusTask, usersTask);
                    modes = await modesTask;
                    status = await statusTask;
                    var usagecommandearticles = await usersTask;
                    myusers = new ObservableCollection<user>(usagecommandearticles);
                }
                else
                {
                    // Local mode reads through the shared mycontext without tracking, because
                    // these lists are only displayed and used as filter sources.
                    modes = mycontext.modereglements.AsNoTracking().ToList();
                    status = mycontext.statusreglements.AsNoTracking().ToList();
                    myusers = new ObservableCollection<user>(mycontext.users.AsNoTracking().ToList());
                }

                // These properties are not virtual, so the POCO proxy does not notify for them and
                // the change must be raised by hand.
                this.RaisePropertyChanged(x => x.modes);
                this.RaisePropertyChanged(x => x.status);
                this.RaisePropertyChanged(x => x.myusers);


            }
            catch (Exception ex)
            {
                DXMessageBox.Show("Erreur lors du chargement des données initiales: " + ex.Message, "Erreur Réseau");
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Holds whatever objects the multi-select editor supplies. Refresh casts each one to
        /// statusreglement, so an item of any other type makes Cast throw, and Refresh's catch
        /// shows the error.
        /// </summary>
        List<object> selectedstatus;
        public List<object> Selectedstatus
        {
            get { return selectedstatus; }
            set
            {
                // The check is reference equality, so a new list with the same items still counts
                // as a change and raises the notification.
                if (selectedstatus == value) return;
                selectedstatus = value;
                this.RaisePropertyChanged(x => x.Selectedstatus);

            }
        }


        List<object> selectedmode;
        public List<object> Selectedmode
        {
            get { return selectedmode; }
            set
            {
                if (selectedmode == value) return;
                selectedmode = value;
                this.RaisePropertyChanged(x => x.Selectedmode);

            }
        }
        /// <summary>
        /// The chosen group entry, whose meaning depends on TypeGroupe: a client, user or employee
        /// id, or a year-month number. Assigning a non-null value reloads the grid through Valider.
        /// </summary>
        mygroupeproduit mySelectedclient;
        public mygroupeproduit Selectedclient
        {
            get { return mySelectedclient; }
            set
            {
                if (mySelectedclient == value) return;
                mySelectedclient = value;
                this.RaisePropertyChanged(x => x.Selectedclient);
                if (Selectedclient != null)
                {
                    Valider();

                }

            }
        }

        /// <summary>
        /// Set by RemplirGroupe from the combo item text. It is passed to the filter only while
        /// IsGroup is true.
        /// </summary>
        public string TypeGroupe { get; set; }
        public bool IsGroup { get; set; } = false;
        /// <summary>
        /// async void, so callers cannot await it. Errors during the load are caught here and shown
        /// instead of reaching the caller.
        /// </summary>
        public async void Refresh()
        {
            try
            {
                // The returned task is not awaited, so the lookup loading and the payment query
                // run at the same time.
                if (_is_first)
                {
                    LoadInitialData();
                }

                var filter = new CreglementFilter
                {
                    DateDebut = datedebut,
                    DateFin = datefin,
                    DateDebut2 = datedebut2,
                    DateFin2 = datefin2
                };

                // A null selection leaves ModeIds null, and Getcollection treats both null and
                // empty as "no mode restriction". The same holds for StatusIds.
                filter.ModeIds = Selectedmode?.Cast<modereglement>().Select(m => m.modereglementid).ToList();

                filter.StatusIds = Selectedstatus?.Cast<statusreglement>().Select(s => s.statusreglementid).ToList();

                // When IsGroup is false, both group fields are null and no group restriction is
                // applied, whatever TypeGroupe or Selectedclient still hold.
                filter.GroupeType = IsGroup ? TypeGroupe : null;

                filter.GroupeId = IsGroup ? Selectedclient?.id : null;
                var reglements = filter;

                // The same filter object goes either to the API or to the local query, so both
                // paths receive identical criteria.
                if (!string.IsNullOrEmpty(mydbinit.UrlwebApi))
                {
                    var mydata = await _apiClient.GetCreglementsAsync(reglements);
                    EntitiesObservable = new ObservableCollection<creglement>(mydata);

                }
                else
                {
                    var mydata = await Getcollection(reglements);
                    EntitiesObservable = new ObservableCollection<creglement>(mydata);
                }
                // Notifies Entities after EntitiesObservable has been replaced. The grid is
                // rebound here only if loadgrid has already stored it.
                this.RaisePropertyChanged(x => x.Entities);
                if (grid_detail != null)
                    grid_detail.ItemsSource = Entities;

            }
            catch (Exception ex)
            {
                DXMessageBox.Show("Erreur lors de la récupération des données: " + ex.Message, "Erreur Réseau");
            }
        }

        /// <summary>
        /// Local counterpart of the API query. It filters the payments, then fills each row's
        /// documentnumero with the numbers of its linked invoice, ticket, delivery note or order.
        /// Any exception is swallowed and the method returns null.
        /// </summary>
        public async Task<List<creglement>> Getcollection(CreglementFilter filter)
        {
            try
            {


                // A short-lived context owned by this call and disposed when the method ends,
                // separate from the shared mycontext.
                using var _context = new departmentContext();

                // Every filter below builds on the queryable shaped by
                // creglement.GetfichesuivedetInfo.
                var query = creglement.GetfichesuivedetInfo(_context.creglements.AsQueryable());

                // Bounds compare date parts only and include both ends: DateDebut and DateFin
                // apply to the payment date, DateDebut2 and DateFin2 to the due date. Any bound
                // left null is skipped.
                if (filter.DateDebut != null)
                    query = query.Where(r => r.date.Date >= filter.DateDebut.Value.Date);
                if (filter.DateFin != null)
                    query = query.Where(r => r.date.Date <= filter.DateFin.Value.Date);
                if (filter.DateDebut2 != null)
                    query = query.Where(r => r.echeance.Date >= filter.DateDebut2.Value.Date);
                if (filter.DateFin2 != null)
                    query = query.Where(r => r.echeance.Date <= filter.DateFin2.Value.Date);

                // Applied only for a non-empty list, so an empty selection matches every mode
                // instead of none.
                if (filter.ModeIds != null && filter.ModeIds.Any())
                {
                    var hashMode = new HashSet<int>(filter.ModeIds);
                    query = query.Where(r => hashMode.Contains(r.modereglementid));
                }

                if (filter.StatusIds != null && filter.StatusIds.Any())
                {
                    var hashStatus = new HashSet<int>(filter.StatusIds);
                    query = query.Where(r => hashStatus.Contains(r.statusreglementid));
                }

                // Needs both a type and an id. A type outside the four cases below, such as
                // "Tous", applies no group filter.
                if (!string.IsNullOrEmpty(filter.GroupeType) && filter.GroupeId != null)
                {
                    switch (filter.GroupeType)
                    {
                        case "Client":
                            query = query.Where(r => r.clientid == filter.GroupeId.Value);
                            break;
                        case "Utilisateur":
                            query = query.Where(r => r.userid == filter.GroupeId.Value);
                            break;
                        case "Commercial":
                            query = query.Where(r => r.employeeid == filter.GroupeId.Value);
                            break;
                        case "Mois":
                            // The id packs year and month as yyyymm. For example, 202403 gives
                            // annee 202403 / 100 = 2024 and mois 202403 % 100 = 3.
                            var annee = (int)(filter.GroupeId.Value / 100);
                            var mois = (int)(filter.GroupeId.Value % 100);
                            query = query.Where(r => r.date.Year == annee && r.date.Month == mois);
                            break;
                    }
                }

                var results = await query.AsNoTracking().ToListAsync();

                if (results.Any())
                {
                    // Payments with documentid 0 have no single document of their own; their
                    // documents are listed in creglementdet rows, which are collected by payment
                    // id here.
                    var lettrageIds = results.Where(r => r.documentid == 0)
                                              .Select(r => r.creglementid)
                                              .Distinct()
                                              .ToList();
                    // typeid selects the document table: 0 invoices, 1 tickets, 2 delivery notes
                    // (cbls), 3 orders. Ids are gathered per type so that each table is queried
                    // only once.
                    var factureIdSet = new HashSet<long>(results.Where(r => r.typeid == 0 && r.documentid > 0).Select(r => r.documentid));
                    var ticketIdSet = new HashSet<long>(results.Where(r => r.typeid == 1 && r.documentid > 0).Select(r => r.documentid));
                    var blIdSet = new HashSet<long>(results.Where(r => r.typeid == 2 && r.documentid > 0).Select(r => r.documentid));
                    var commandeIdSet = new HashSet<long>(results.Where(r => r.typeid == 3 && r.documentid > 0).Select(r => r.documentid));

                    var dets = new List<creglementdet>();
                    if (lettrageIds.Any())
                    {
                        // Detail rows are fetched only for the payments without a document of
                        // their own. Their document ids join the per-type sets, so the number
                        // queries below cover them as well.
                        dets = await _context.creglementdets
                            .AsNoTracking()
                            .Where(d => lettrageIds.Contains(d.creglementid))
                            .ToListAsync();

                        foreach (var d in dets)
                        {
                            // Detail rows without a document are skipped, and a typeid outside 0
                            // to 3 falls through the switch and is ignored.
                            if (d.documentid <= 0) continue;
                            switch (d.typeid)
                            {
                                case 0: factureIdSet.Add(d.documentid); break;
                                case 1: ticketIdSet.Add(d.documentid); break;
                                case 2: blIdSet.Add(d.documentid); break;
                                case 3: commandeIdSet.Add(d.documentid); break;
                            }
                        }
                    }
                    // A lookup returns an empty sequence for a payment with no detail rows, so the
                    // indexing below never fails on a missing key.
                    var detsLookup = dets.ToLookup(d => d.creglementid);

                    // A table is queried only when its id set is non-empty; otherwise an empty
                    // dictionary stands in. Numbers are stored as strings for display.
                    var factureNumeros = factureIdSet.Any()
                        ? await _context.cfactures.AsNoTracking().Where(f => factureIdSet.Contains(f.cfactureid)).ToDictionaryAsync(f => f.cfactureid, f => f.cfacturenumero.ToString())
                        : new Dictionary<long, string>();
                    var ticketNumeros = ticketIdSet.Any()
                        ? await _context.ctickets.AsNoTracking().Where(t => ticketIdSet.Contains(t.cticketid)).ToDictionaryAsync(t => t.cticketid, t => t.cticketnumero.ToString())
                        : new Dictionary<long, string>();
                    var blNumeros = blIdSet.Any()
                        ? await _context.cbls.AsNoTracking().Where(b => blIdSet.Contains(b.cblid)).ToDictionaryAsync(b => b.cblid, b => b.cblnumero.ToString())
                        : new Dictionary<long, string>();
                    var commandeNumeros = commandeIdSet.Any()
                        ? await _context.ccommandes.AsNoTracking().Where(c => commandeIdSet.Contains(c.ccommandeid)).ToDictionaryAsync(c => c.ccommandeid, c => c.ccommandenumero.ToString())
                        : new Dictionary<long, string>();

                    // Dizionario compositivo per lookup veloce
                    var numerosByDocument = new Dictionary<(int typeid, long documentid), string>();
                    foreach (var kv in factureNumeros) numerosByDocument[(0, kv.Key)] = kv.Value;
                    foreach (var kv in ticketNumeros) numerosByDocument[(1, kv.Key)] = kv.Value;
                    foreach (var kv in blNumeros)    numerosByDocument[(2, kv.Key)] = kv.Value;
                    foreach (var kv in commandeNumeros)     numerosByDocument[(3, kv.Key)] = kv.Value;

                    // A payment with its own document gets that document's number. A payment
                    // without one gets its detail documents' numbers joined by spaces, in detail
                    // order; for example, children resolving to "12" and "15" give "12 15".
                    foreach (var r in results)
                    {
                        if (r.documentid <= 0)
                        {
                            var children = detsLookup[r.creglementid];
                            // No detail rows gives an empty string rather than null, so the column
                            // always has a value.
                            if (children == null || !children.Any()) { r.documentnumero = string.Empty; continue; }

                            var sb = new System.Text.StringBuilder();
                            foreach (var ch in children)
                            {
                                if (ch.documentid <= 0) continue;
                                // Children whose number could not be resolved are left out, and no
                                // extra space is added for them.
                                if (numerosByDocument.TryGetValue((ch.typeid, ch.documentid), out var chNum) && !string.IsNullOrEmpty(chNum))
                                {
                                    if (sb.Length > 0) sb.Append(' ');
                                    sb.Append(chNum);
                                }
                            }
                            r.documentnumero = sb.ToString();
                        }
                        else
                        {
                            numerosByDocument.TryGetValue((r.typeid, r.documentid), out var num);
                            // A document missing from its table leaves TryGetValue's output null,
                            // which becomes an empty string.
                            r.documentnumero = num ?? string.Empty;
                        }
                    }
                }

                return results;
            }
            catch (Exception)
            {

            }
            return null;
        }
        /// <summary>
        /// Returns at once while IsLoading is true. Refresh is async void, so this try only sees
        /// what it throws before its first await; later errors are shown by Refresh's own catch.
        /// </summary>
        [Command]
        public async void Valider()
        {

            if (IsLoading) return; // Évite les doubles-clics
            try
            {

                     Refresh();

            }
            catch (Exception ex)
            {
                DXMessageBox.Show("Erreur lors de la récupération des données: " + ex.Message, "Erreur Réseau");
            }
            finally
            {
                // Clears IsLoading even though Refresh may still be waiting on its query at this
                // point.
                IsLoading = false;
            }

            _isfirstload = false;
        }



        /// <summary>
        /// The getter just returns the backing list. The setter replaces it and notifies the view.
        /// </summary>
        public ObservableCollection<mygroupeproduit> Listeclients
        {
            get
            {
                try
                {
                    return _Listeclients;


                }
                catch (Exception ex)
                {

                }
                return null;
            }
            set
            {
                _Listeclients = value;
                this.RaisePropertyChanged(x => x.Listeclients);

            }
        }


        /// <summary>
        /// The argument is a combo box item. Its ToString text carries a "ComboBoxEditItem" prefix
        /// that is stripped to get the label; for example, the item "Client" yields TypeGroupe
        /// "Client". A null argument counts as "Tous".
        /// </summary>
        [Command]
        public void RemplirGroupe(object obj)
        {
            try
            {
                if (obj == null)
                    TypeGroupe = "Tous";
                else
                    TypeGroupe = obj.ToString();

                TypeGroupe = TypeGroupe.Replace("DevExpress.Xpf.Editors.ComboBoxEditItem\u00A0: ", "");


                // "Tous", or no item at all, turns grouping off and reloads everything without a
                // group filter.
                if ((obj == null) || (obj != null && obj.ToString().Contains("Tous")))
                {
                    IsGroup = false;
                    this.RaisePropertyChanged(x => x.IsGroup);
                    Valider();
                }
                else
                {

                    // The branches below rebuild the list from payments within the current date
                    // bounds. Each bound is skipped when null, mirroring Getcollection's filters.
                    Listeclients = new ObservableCollection<mygroupeproduit>();

                    switch (obj.ToString().Replace("DevExpress.Xpf.Editors.ComboBoxEditItem\u00A0: ", ""))
                    {
                        case "Client":

                            // Distinct client ids among the payments in range; the matching
                            // clients are then listed by descending solde, so the client with the
                            // highest balance comes first and is preselected.
                            var distclt = mycontext.creglements.AsNoTracking().Where(x => (datedebut.HasValue ? x.date.Date >= datedebut : true) && (datefin.HasValue ? x.date.Date <= datefin : true) && (datedebut2.HasValue ? x.echeance.Date >= datedebut2 : true) && (datefin2.HasValue ? x.echeance.Date <= datefin2 : true)).Select(x => x.clientid).Distinct().ToList();

                            if (distclt != null)
                            {
                                var data2 = mycontext.clients.AsNoTracking().Where(x => distclt.Contains(x.clientid)).OrderByDescending(x => x.solde);

                                _Listeclients = new ObservableCollection<mygroupeproduit>();

                                foreach (var c in data2)
                                {
                                    _Listeclients.Add(new mygroupeproduit { id = c.clientid, libelle = c.nom });
                                }
                            }
                            else
                            {
                                _Listeclients.Clear();
                            }
                            // The backing field was replaced without the setter, so the view is
                            // notified here, before the first entry is selected.
                            this.RaisePropertyChanged(x => x.Listeclients);
                            Selectedclient = Listeclients.FirstOrDefault();
                            break;
                        case "Utilisateur":
                            // Distinct non-null user ids among the payments in range. The list is
                            // built from myusers, always includes the current user
                            // (mydbinit.userid) even with no payments, is ordered by id, and
                            // preselects the current user.
                            var mydata = mycontext.creglements.AsNoTracking().Where(x => x.userid != null && (datedebut.HasValue ? x.date.Date >= datedebut : true) && (datefin.HasValue ? x.date.Date <= datefin : true) && (datedebut2.HasValue ? x.echeance.Date >= datedebut2 : true) && (datefin2.HasValue ? x.echeance.Date <= datefin2 : true)).Select(x => x.userid).Distinct();
                            if (mydata != null)
                            {
                                _Listeclients = new ObservableCollection<mygroupeproduit>(myusers.Where(x => x.userid== mydbinit.userid || mydata.Contains(x.userid)).Select(x => new mygroupeproduit { id = x.userid, libelle = x.login }).OrderBy(x => x.id));
                            }
                            else
                            {
                                _Listeclients.Clear();
                            }
                            this.RaisePropertyChanged(x => x.Listeclients);
                            Selectedclient = Listeclients.Where(x => x.id == mydbinit.userid).FirstOrDefault();
                            break;
                        case "Commercial":
                            // Distinct employee ids among the payments in range, listed by id. A
                            // "Vide" entry with id 0 is always appended after them, and the first
                            // entry in the list is preselected.
                            var mydata2 = mycontext.creglements.AsNoTracking().Where(x => x.employeeid != null && (datedebut.HasValue ? x.date.Date >= datedebut : true) && (datefin.HasValue ? x.date.Date <= datefin : true) && (datedebut2.HasValue ? x.echeance.Date >= datedebut2 : true) && (datefin2.HasValue ? x.echeance.Date <= datefin2 : true)).Select(x => x.employeeid).Distinct().ToList();

                            if (mydata2 != null)
                            {

                                _Listeclients = new ObservableCollection<mygroupeproduit>(mycontext.employees.Where(x => mydata2.Contains(x.employeeid)).Select(x => new mygroupeproduit { id = x.employeeid, libelle = x.name }).OrderBy(x => x.id));
                            }
                            else
                            {
                                _Listeclients.Clear();
                            }
                            _Listeclients.Add(new mygroupeproduit { id = 0, libelle = "Vide" });
                            this.RaisePropertyChanged(x => x.Listeclients);
                            Selectedclient = Listeclients.FirstOrDefault();
                            break;
                        case "Mois":

                            // Groups the payments in range by year and month. The id concatenates
                            // the year with a two-digit month, for example 2024 and 3 give "2024"
                            // + "03" = 202403, which Getcollection decodes. The label is the
                            // current culture's month name followed by the year.
                            var data1 = mycontext.creglements.AsNoTracking().Where(x => (datedebut.HasValue ? x.date.Date >= datedebut : true) && (datefin.HasValue ? x.date.Date <= datefin : true) && (datedebut2.HasValue ? x.echeance.Date >= datedebut2 : true) && (datefin2.HasValue ? x.echeance.Date <= datefin2 : true))
                                 .GroupBy(x => new { x.date.Year, x.date.Month })
                                 .Select(x => new
                                 {
                                     id = Convert.ToInt32(x.Key.Year.ToString() + x.Key.Month.ToString("00")),
                                     moisannee = DateTimeFormatInfo.CurrentInfo.GetMonthName(x.Key.Month) + " " + x.Key.Year.ToString()
                                 })
                                 .ToList();
                            if (data1 != null)
                            {
                                _Listeclients = new ObservableCollection<mygroupeproduit>(data1.Select(x => new mygroupeproduit { id = x.id, libelle = x.moisannee }).OrderBy(x => x.id));
                            }
                            else
                            {
                                _Listeclients.Clear();
                            }
                            this.RaisePropertyChanged(x => x.Listeclients);

                            // Preselects the current month when it has payments; otherwise it
                            // takes the first entry, which is the earliest month because the list
                            // is ordered by id.
                            var data = _Listeclients.Where(x => x.id == Convert.ToInt32((DateTime.Now.Year.ToString() + DateTime.Now.Month.ToString("00")))).FirstOrDefault();
                            if (data != null)
                                Selectedclient = data;
                            else
                                Selectedclient = _Listeclients.FirstOrDefault();

                            break;
                    }
                    // IsGroup is set only after the switch, so the reload that assigning
                    // Selectedclient started used the previous IsGroup value. The Valider call
                    // below reloads with the group filter in place.
                    IsGroup = true;
                    this.RaisePropertyChanged(x => x.IsGroup);
                    Valider();
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);

            }
        }


        /// <summary>
        /// Receives the GridControl from the view and keeps only the first one it is given. On the
        /// first call it loads the data and applies the stored column layout for Classename.
        /// _is_first is cleared even when obj is null.
        /// </summary>
        [Command]
        public virtual void loadgrid(object obj)
        {
            try
            {
                MyfirstSorting = true;

                if (obj != null && grid_detail == null)
                {
                    grid_detail = (GridControl)obj;
                    if (_is_first)
                        Refresh();

                    Affectcolumns(grid_detail, Classename);




                }
                _is_first = false;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);

            }
        }

        /// <summary>
        /// Opens an empty payment window modally. When it closes, Cc_Closed reloads the list so a
        /// newly saved payment appears.
        /// </summary>
        [Command]
        protected async override Task New()
        {
            try
            {
                var context3 = new ViewModelInitInfo()
                {
                    UnitOfWorkPolicy = UnitOfWorkPolicy.TryUseOrCreate,
                    UnitOfWorkFactory = null,
                    IsSharedTreeRoot = false
                };

                var cc = new creglementwindow(null) { Title = "Nouveau Reglement Client" };
                cc.Closed += Cc_Closed;


                cc.ShowDialog();

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);

            }
        }
        /// <summary>
        /// Shared close handler for the New and Edit windows: it reloads the grid, and any
        /// exception is discarded.
        /// </summary>
        private void Cc_Closed(object sender, EventArgs e)
        {
            try
            {


                Valider();

            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Opens the selected payment in a modal window titled with its id. A null entity does
        /// nothing.
        /// </summary>
        [Command]
        public async override Task Edit(creglement projectionEntity)
        {
            try
            {


                if (projectionEntity != null)
                {
                    var context3 = new ViewModelInitInfo()
                    {
                        UnitOfWorkPolicy = UnitOfWorkPolicy.TryUseOrCreate,
                        PrimaryKey = projectionEntity.creglementid,
                        UnitOfWorkFactory = null,
                        IsSharedTreeRoot = false
                    };

                    var cc = new creglementwindow(projectionEntity) { Title = string.Format("Reglement CLient {0}", projectionEntity.creglementid) };
                    cc.Closed += Cc_Closed;

                    cc.ShowDialog();
                 
                }




            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);

            }
        }


        /// <summary>
        /// Filters the already loaded Entities in memory and rebinds only the grid, leaving
        /// EntitiesObservable unchanged. OfType skips items of the wrong type, so a non-empty list
        /// holding no modereglement at all yields no ids and empties the grid.
        /// </summary>
        public void filtercreglement(List<object> ALLitemsmodes = null, List<object> ALLitemsstatus = null)
        {
            try
            {

                IEnumerable<creglement> data1 = Entities;


                if (ALLitemsmodes != null && ALLitemsmodes.Any())
                {
                    var modeIds = ALLitemsmodes.OfType<modereglement>().Select(m => m.modereglementid).ToList();
                    data1 = data1.Where(x => modeIds.Contains(x.modereglementid));
                }

                // Filtrage statuts
                if (ALLitemsstatus != null && ALLitemsstatus.Any())
                {
                    var statusIds = ALLitemsstatus.OfType<statusreglement>().Select(s => s.statusreglementid).ToList();
                    data1 = data1.Where(x => statusIds.Contains(x.statusreglementid));
                }

                // Depends on loadgrid having stored the grid; otherwise the resulting exception is
                // caught and shown.
                grid_detail.ItemsSource = new ObservableCollection<creglement>(data1);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Nothing happens with neither an entity nor a grid selection. Deletion then needs the
        /// "deletereglementvente" right and a Yes answer in the confirmation box.
        /// </summary>
        [Command]
        protected override async Task Delete(creglement projectionEntity)
        {
            if (projectionEntity == null)
            {
                if (grid_detail.SelectedItems == null || grid_detail.SelectedItems.Count == 0)
                    return;
            }
            if (!mydbinit.verifdroitbyname("deletereglementvente"))
            {
                DXMessageBox.Show("Suppression non autorisée.");
                return;
            }

            if (DXMessageBox.Show("Confirmation", "Voulez-vous vraiment supprimer les lignes sélectionnées ?", MessageBoxButton.YesNo) == MessageBoxResult.No)
            { return; }

            // Collecte des IDs à supprimer
            var idsToDelete = grid_detail.SelectedItems.Cast<creglement>().Select(c => c.creglementid).ToList();

            if (!idsToDelete.Any() && projectionEntity != null)
                idsToDelete.Add(projectionEntity.creglementid);

            if (idsToDelete.Any())
            {
                try
                {
                    IsLoading = true;
                    if (!string.IsNullOrEmpty(mydbinit.UrlwebApi))
                    { 
                    await _apiClient.DeleteCreglementsAsync(idsToDelete);

                    }
                    else
                         await DeleteCreglements(idsToDelete);


                    // Iterates over a ToList snapshot, because removing items from the collection
                    // being enumerated would throw. The list is updated in place instead of being
                    // reloaded.
                    foreach (var c in EntitiesObservable.Where(e => idsToDelete.Contains(e.creglementid)).ToList())
                        EntitiesObservable.Remove(c);
                    RaisePropertyChanged(nameof(Entities));
                    if (grid_detail != null) grid_detail.ItemsSource = Entities;
                }
                catch (Exception ex)
                {
                    DXMessageBox.Show("Erreur lors de la suppression: " + ex.Message, "Erreur API");
                }
                finally
                {
                    IsLoading = false;
                }
            }
        }

        /// <summary>
        /// Deletes the listed payments and the cretenues rows that reference them, in one
        /// transaction. A null or empty list does nothing. If none of the ids exists, nothing is
        /// saved and the transaction is disposed without a commit.
        /// </summary>
        public async Task DeleteCreglements(List<long> ids)
        {
            if (ids == null || !ids.Any()) return;
            using var ctx = new departmentContext();
            using var transaction = await ctx.Database.BeginTransactionAsync();
            var cretenuesList = await ctx.cretenues.Where(x => ids.Contains(x.creglementid)).ToListAsync();
            var cregs = await ctx.creglements.Where(x => ids.Contains(x.creglementid)).ToListAsync();
            if (cregs.Any())
            {
                // The retenue rows are removed together with their payments and go out in the same
                // SaveChangesAsync call.
                if (cretenuesList.Any())
                    ctx.cretenues.RemoveRange(cretenuesList);
                    ctx.creglements.RemoveRange(cregs);
                await ctx.SaveChangesAsync();
                await transaction.CommitAsync();
            }
        }

        /// <summary>
        /// Does nothing without the "printreglementclient" right. "0" prints the visible payment
        /// list, "1" prints the same list with the extra flag set, and "2" prints withholdings; any
        /// other value prints nothing.
        /// </summary>
        [Command]
        public void Print(string obj)
        {
            try
            {

                if (!mydbinit.verifdroitbyname("printreglementclient"))
                    return;

                // The title gets the start and end dates only when they are set, formatted as
                // short dates in the current culture.
                string title = "";
                switch (obj)
                {
                    case "0":
                        title = "Reglements Client ";
                        if (datedebut != null)
                        {
                            title += "  Periode DU : " + datedebut.Value.ToShortDateString();
                        }
                        if (datefin != null)
                        {
                            title += " AU : " + datefin.Value.ToShortDateString();

                        }
                        // Prints the rows currently visible in the grid, so the grid's own filters
                        // and sorting carry over to the printout.
                        mycalcul.Printlistecreglement((grid_detail.VisibleItems as ObservableCollection<object>).Select(x => x as creglement).ToList().ToObservableCollection(), title);

                        break;
                    case "1":
                        title = "Reglements Client ";
                        if (datedebut != null)
                        {
                            title += "  Periode DU : " + datedebut.Value.ToShortDateString();
                        }
                        if (datefin != null)
                        {
                            title += " AU : " + datefin.Value.ToShortDateString();

                        }
                        mycalcul.Printlistecreglement((grid_detail.VisibleItems as ObservableCollection<object>).Select(x => x as creglement).ToList().ToObservableCollection(), title, true);

                        break;
                    case "2":


                        title = "Liste Retenues Client";
                        if (datedebut != null)
                        {
                            title += "  Periode DU : " + datedebut.Value.ToShortDateString();
                        }
                        if (datefin != null)
                        {
                            title += " AU : " + datefin.Value.ToShortDateString();

                        }

                        // Visible rows are sorted by payment date before the withholding rows are
                        // selected.
                        var resultdata = (grid_detail.VisibleItems as ObservableCollection<object>).Select(x => x as creglement).ToList().OrderBy(x => x.date).ToObservableCollection();

                        ObservableCollection<creglement> mydata = new ObservableCollection<creglement>();
                        // Only invoice payments (typeid 0) with a montantrs above zero and an
                        // amount of at least 1000 qualify; a payment of 999.99 is excluded.
                        // Entries for which GetInfoRetenue returns null are skipped.
                        foreach (var item in resultdata.Where(x => x.montantrs > 0 && x.montant >= 1000 && x.typeid == 0))
                        {

                            var data = creglement.GetInfoRetenue(item);
                            if (data != null)
                                mydata.Add(data);

                        }
                        mycalcul.Printretenuecreglement(mydata, title);

                        break;

                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
    }
}
