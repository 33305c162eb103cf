/*
 * Keeps a filtered list of sales tickets behind a grid view, driven by a date range, a settlement
 * status and an optional grouping by client, user, commercial or month. Changing a filter input
 * ends in Valider, which calls filtercticket to rebuild FilterExpression and TileClient, then sets
 * grid column visibility and the Tilefiltre banner. RemplirGroupe rebuilds the group list
 * (Listeclients) from tickets in the current date range, and selecting an entry in it refilters
 * through the Selectedclient setter. loadgrid must hand over the grid before column visibility,
 * view broadcasts or list printing can act on it. New, Edit and Delete open or remove single
 * tickets, and Dispose releases the shared mycontext.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Grid;
using Galvalia.Common;
using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using Galvalia.Views;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

using System.Linq.Expressions;
using System.Windows;
using System.Globalization;
using Galvalia.Localization;

namespace Galvalia.ViewModels {
    /// <summary>
    /// Tickets are keyed by long and loaded through a department unit of work; the view model is
    /// also disposable so its context can be released.
    /// </summary>
    public class cticketCollectionViewModel : Galvalia.Common.CollectionViewModel<cticket, long, IdepartmentContextUnitOfWork>, IDisposable {
        /// <summary>
        /// ViewModelSource.Create builds the DevExpress runtime subclass, which turns the [Command]
        /// methods into bindable commands; callers should use this rather than the protected
        /// constructor.
        /// </summary>
        public static cticketCollectionViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null) {
            return ViewModelSource.Create(() => new cticketCollectionViewModel(unitOfWorkFactory));
        }

        public ICommand FilterCommand { get; set; }
        /// <summary>
        /// Backing list for the group selector; each entry pairs an id (client, user, employee or
        /// encoded month) with its display label.
        /// </summary>
        private ObservableCollection<mygroupeproduit> _Listeclients = new ObservableCollection<mygroupeproduit>();
        /// <summary>
        /// Stays true until loadgrid runs once, and blocks the Myviewid setter from broadcasting a
        /// view refresh before a grid exists.
        /// </summary>
        private bool _is_first = true;
        /// <summary>
        /// Gates both the view reload in Refresh and the refresh broadcast in the Myviewid setter.
        /// </summary>
        private bool refrechcolumns = true;
        /// <summary>
        /// The base receives the ctickets set as the entity source and cticket.GetblInfo as the
        /// projection applied to every query.
        /// </summary>
        protected cticketCollectionViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
            : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.ctickets, query => Model.cticket.GetblInfo(query)) {
            this.Classename = "cticketCollectionView";
            this.RaisePropertyChanged(x => x.Classename);
            // A view flagged isdefault wins; the standard view is used only when no default
            // exists, and with neither Myviewid stays 0.
            var defaultview = Lookupviews?.Where(x => x.isdefault == true).FirstOrDefault();
            if (defaultview != null) {
                Myviewid = defaultview.masterviewid;
            }
            else {
                var standardview = Lookupviews?.Where(x => x.standard == true).FirstOrDefault();
                if (standardview != null) {
                    Myviewid = standardview.masterviewid;
                    this.RaisePropertyChanged(x => x.Myviewid);
                }
            }

            // Both values come from the current user's rights: Myafficheid later picks the initial
            // grouping in OnLoaded, Myreculid how many days back the list starts.
            Myafficheid = mydbinit.CurrentUser.userdroit.modefactureid;
            Myreculid = mydbinit.CurrentUser.userdroit.reculventeid;
            // With Myreculid 30 the start date is 30 days before now; with 0 or less it falls back
            // to January 1 of the current year. No end date is set, so the range stays open.
            if (Myreculid > 0)
            {
                datedebut = DateTime.Now.AddDays(-Myreculid);
                this.RaisePropertyChanged(x => x.datedebut);
            } else
            {
                datedebut = new DateTime(DateTime.Now.Year, 1, 1);
                this.RaisePropertyChanged(x => x.datedebut);
            }
            // The ids match the Mystatusid cases in filtercticket (1 settled, 3 not settled, 2
            // deposits), not the order shown in the list.
            ListeStatus = new List<typeprod>()
            {
                new typeprod() { typeprodid =0 ,libelle="Tous"},
                new typeprod() { typeprodid =1 ,libelle="Soldées"},
                new typeprod() { typeprodid =3 ,libelle="Non soldées"},
                new typeprod() { typeprodid =2 ,libelle="Acomptes"},
            };
            Valider();
        }
        public List<typeprod> ListeStatus { get; set; }

        /// <summary>
        /// Raises a change only on a real change; filtercticket reads it to choose the status
        /// filter.
        /// </summary>
        private int _Mystatusid;
        public int Mystatusid {
            get { return _Mystatusid; }
            set {
                if (_Mystatusid == value)
                    return;
                _Mystatusid = value;
                RaisePropertyChanged(vm => vm.Mystatusid);
            }
        }
        protected override void OnEntitiesLoaded(IdepartmentContextUnitOfWork unitOfWork, IEnumerable<cticket> entities) {
            base.OnEntitiesLoaded(unitOfWork, entities);
        }
        public string TypeGroupe { get; set; }
        public bool IsGroup { get; set; }
        public int TypefilterIndex { get; set; }
        /// <summary>
        /// Loaded lazily once without change tracking; any exception during the load makes the
        /// getter return null.
        /// </summary>
        private ObservableCollection<user> _myusers;
        public ObservableCollection<user> myusers {
            get {
                try {
                    _myusers ??= new ObservableCollection<user>(this.mycontext.users.AsNoTracking());
                    return _myusers;
                }
                catch (Exception) {


                }
                return null;
            }

            set {
                _myusers = value;
                RaisePropertyChanged(x => x.myusers);
            }
        }
        /// <summary>
        /// Accepts null, a plain name, or a ComboBoxEditItem whose ToString carries a prefix, and
        /// reduces all three to a grouping name before building the matching list.
        /// </summary>
        [Command]
        public void RemplirGroupe(object obj)
        {
            try
            {
                if (obj == null)
                {
                    TypeGroupe = "Tous";
                }
                else
                {
                    TypeGroupe = obj.ToString();
                }
                // The prefix contains a non-breaking space before the colon, so it has to match
                // exactly for the plain name to be left behind.
                TypeGroupe = TypeGroupe.Replace("DevExpress.Xpf.Editors.ComboBoxEditItem\u00A0: ", "");
                // With no grouping the filter is rebuilt at once and the existing group list is
                // left untouched.
                if (obj == null || obj.ToString().Contains("Tous"))
                {
                    IsGroup = false;
                    this.RaisePropertyChanged(x => x.IsGroup);
                    Valider();
                    return;
                }
                // Each case below builds its list only from tickets inside the current
                // datedebut/datefin range; an open bound on either side drops that side of the
                // test.
                Listeclients = new ObservableCollection<mygroupeproduit>();
                switch (obj.ToString().Replace("DevExpress.Xpf.Editors.ComboBoxEditItem\u00A0: ", ""))
                {
                    case "Client":
                        {
                            // Distinct client ids are collected first, so the client query below
                            // only reads clients that have tickets in the range.
                            List<long> distclt = mycontext.ctickets.AsNoTracking().Where(x => true && (datedebut.HasValue ? x.cticketdate.Date >= datedebut : true) && (datefin.HasValue ? x.cticketdate.Date <= datefin : true)).Select(x => x.clientid).Distinct().ToList();
                            if (distclt != null)
                            {
                                // Clients are ordered by balance, highest first, so the first one
                                // selected is the one with the largest solde.
                                var clients = from c in mycontext.clients.AsNoTracking().Where(x => distclt.Contains(x.clientid))
                                        orderby c.solde descending
                                        select c;

                                _Listeclients = new ObservableCollection<mygroupeproduit>();



                                foreach (client item in clients)
                                {
                                    _Listeclients.Add(new mygroupeproduit() { id = item.clientid, libelle = item.nom });

                                }
                            }
                            else
                            {
                                _Listeclients.Clear();
                            }
                            this.RaisePropertyChanged(x => x.Listeclients);
                            // Setting Selectedclient runs Valider when the value is non-null and
                            // differs from the previous one.
                            Selectedclient = _Listeclients.FirstOrDefault();
                        }
                        break;
                    case "Utilisateur":
                        {
                            var mydata = mycontext.ctickets.AsNoTracking().Where(x => x.userid != null && (datedebut.HasValue ? x.cticketdate.Date >= datedebut : true) && (datefin.HasValue ? x.cticketdate.Date <= datefin : true)).Select(x => x.userid).Distinct();
                            if (mydata != null)
                            {


                                // The current user is always kept in the list, even without
                                // tickets in the range, and is selected below; entries are ordered
                                // by user id.
                                _Listeclients = new ObservableCollection<mygroupeproduit>(myusers.Where(x => x.userid == mydbinit.userid || mydata.Contains(x.userid)).Select(x => new mygroupeproduit() { id = x.userid, libelle = x.login }).OrderBy(x => x.id));

                            }
                            else
                            {
                                _Listeclients.Clear();
                            }
                            this.RaisePropertyChanged(x => x.Listeclients);
                            Selectedclient = _Listeclients.Where(x => x.id == mydbinit.userid).FirstOrDefault();
                        }
                        break;
                    case "Commercial":
                        {
                            // Tickets with no employee are left out here and are reached through
                            // the extra id 0 entry added below.
                            var mydata2 = mycontext.ctickets.AsNoTracking().Where(x => x.employeeid != null && (datedebut.HasValue ? x.cticketdate.Date >= datedebut : true) && (datefin.HasValue ? x.cticketdate.Date <= datefin : true)).Select(x => x.employeeid).Distinct().ToList();
                            if (mydata2 != null)
                            {


                                _Listeclients = new ObservableCollection<mygroupeproduit>(mycontext.employees.Where(x => mydata2.Contains(x.employeeid)).Select(x => new mygroupeproduit() { id = x.employeeid, libelle = x.name }).OrderBy(x => x.id));

                            }
                            else
                            {
                                _Listeclients.Clear();
                            }
                            // The entry with id 0 stands for tickets with no employee;
                            // filtercticket maps id 0 to employeeid == null.
                            _Listeclients.Add(new mygroupeproduit() { id = 0, libelle = "Vide" });
                            this.RaisePropertyChanged(x => x.Listeclients);
                            Selectedclient = _Listeclients.FirstOrDefault();
                        }
                        break;
                    case "Mois":
                        {
                            // Tickets in the range are grouped by calendar year and month before
                            // each group is turned into a label and a numeric id.
                            var gc = mycontext
                            .ctickets.AsNoTracking().Where(x => true && (datedebut.HasValue ? x.cticketdate.Date >= datedebut : true) && (datefin.HasValue ? x.cticketdate.Date <= datefin : true));


                            var gg = gc
                            .GroupBy(x => new { Year = x.cticketdate.Year, Month = x.cticketdate.Month });
                            // The id is the four-digit year followed by the two-digit month, so
                            // any March gives the year digits then 03 (year×100+3); sorting by id
                            // then orders months chronologically.
                            var m = gg.Select(x => new { moisannee = DateTimeFormatInfo.CurrentInfo.GetMonthName(x.Key.Month) + " " + x.Key.Year, id = Convert.ToInt32(x.Key.Year.ToString() + x.Key.Month.ToString("00")) }).ToList();


                            if (m != null)
                            {


                                _Listeclients = new ObservableCollection<mygroupeproduit>(m.Select(x => new mygroupeproduit() { id = x.id, libelle = x.moisannee }).OrderBy(x => x.id));

                            }
                            else
                            {
                                _Listeclients.Clear();
                            }
                            this.RaisePropertyChanged(x => x.Listeclients);
                            // Selects the current month when it has tickets, otherwise the
                            // earliest month in the list.
                            var d = Listeclients.Where(x => x.id == Convert.ToInt32(DateTime.Now.Year.ToString() + DateTime.Now.Month.ToString("00"))).FirstOrDefault();
                            if (d != null)
                            {
                                Selectedclient = d;
                            }
                            else
                                Selectedclient = Listeclients.FirstOrDefault();
                        }
                        break;


                }

                // Grouping is switched on after the list and selection exist, so the Valider call
                // below filters with a selected entry when the list is not empty.
                IsGroup = true;
                this.RaisePropertyChanged(x => x.IsGroup);
                Valider();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Runs on every load; only the first load applies the user's default grouping, and later
        /// loads keep the selection the user had.
        /// </summary>
        public override void OnLoaded() {
            try {
                base.OnLoaded();
                // The selection is saved because RemplirGroupe replaces it; on the first load
                // there is nothing to keep, so it is discarded.
                mygroupeproduit myselectedclient = Selectedclient;
                if (!_isloaded) myselectedclient = null;
                if (!_isloaded) {
                    _isloaded = true;

                    // Myafficheid maps 1 to no grouping, 0 to client, 2 to user, 3 to commercial
                    // and 4 to month; any other value leaves TypeGroupe as it was.
                    if (Myafficheid == 1)
                    {
                        IsGroup = false;
                        TypeGroupe = "Tous";
                    }
                    else if (Myafficheid == 0)
                    {
                        IsGroup = true;
                        TypeGroupe = "Client";
                    }
                    else if (Myafficheid == 2)
                    {
                        IsGroup = true;
                        TypeGroupe = "Utilisateur";
                    }
                    else if (Myafficheid == 3)
                    {
                        IsGroup = true;
                        TypeGroupe = "Commercial";
                    }
                    else if (Myafficheid == 4)
                    {
                        IsGroup = true;
                        TypeGroupe = "Mois";
                    }
                    this.RaisePropertyChanged(x => x.TypeGroupe);
                    RemplirGroupe(TypeGroupe);
                    Valider();
                }
                // Putting back the saved entry goes through the setter, which refilters if it
                // differs from the one RemplirGroupe picked.
                if (myselectedclient != null) Selectedclient = myselectedclient;
                // Falls back to the first group entry when grouping is on but nothing is selected.
                if(IsGroup)
                {
                    if (Selectedclient == null)
                        Selectedclient = Listeclients.FirstOrDefault();
                }
            }
            catch (Exception ex) {
            }
        }
        /// <summary>
        /// Assigning the property raises the change; RemplirGroupe writes the field directly and
        /// raises the change itself.
        /// </summary>
        public ObservableCollection<mygroupeproduit> Listeclients {
            get {
                try {
                    return _Listeclients;
                }
                catch (Exception) {


                }
                return null;
            }

            set {
                _Listeclients = value;
                RaisePropertyChanged(x => x.Listeclients);
            }
        }
        /// <summary>
        /// Current group entry; filtercticket reads its id and label to build the group filter and
        /// the TileClient text.
        /// </summary>
        mygroupeproduit mySelectedclient;
        public mygroupeproduit Selectedclient {
            get {
                return mySelectedclient;
            }

            // Re-selecting the same entry does nothing, and clearing to null raises the change
            // without refiltering.
            set {
                if (mySelectedclient == value)
                    return;
                mySelectedclient = value;
                if (mySelectedclient != null) Valider();
                RaisePropertyChanged(x => x.Selectedclient);
            }
        }
        /// <summary>
        /// Refilters when a non-null type is chosen; Valider puts its libelle at the start of the
        /// banner.
        /// </summary>
        typefacture _SelectedTypefacture;
        public typefacture SelectedTypefacture {
            get {
                return _SelectedTypefacture;
            }

            set {
                if (_SelectedTypefacture == value)
                    return;
                _SelectedTypefacture = value;
                if (_SelectedTypefacture != null) Valider();
                RaisePropertyChanged(x => x.SelectedTypefacture);
            }
        }
        /// <summary>
        /// Loaded once from typefactures; a Tous entry with id 0 is appended at the end.
        /// </summary>
        ObservableCollection<typefacture> _ListeTypes;
        public ObservableCollection<typefacture> ListeTypes {
            get {
                try {
                    if (_ListeTypes == null) {
                        _ListeTypes = new ObservableCollection<typefacture>(this.mycontext.typefactures);
                        _ListeTypes.Add(new typefacture() { typefactureid = 0, libelle = "Tous", description = "" });




                    }
                    return _ListeTypes;
                }
                catch (Exception) {


                }
                return null;
            }

            set {
                _ListeTypes = value;
                RaisePropertyChanged(x => x.ListeTypes);
            }
        }
        /// <summary>
        /// Loaded lazily once from etatfactures; an exception makes the getter return null.
        /// </summary>
        ObservableCollection<etatfacture> _etats;
        public ObservableCollection<etatfacture> etats {
            get {
                try {
                    if (_etats == null) {
                        _etats = new ObservableCollection<etatfacture>(this.mycontext.etatfactures);


                    }
                    return _etats;
                }
                catch (Exception) {


                }
                return null;
            }

            set {
                _etats = value;
                RaisePropertyChanged(x => x.etats);
            }
        }
        public string TileClient { get; set; }
        /// <summary>
        /// Set on the first OnLoaded so the default grouping is applied once per view model.
        /// </summary>
        private bool _isloaded = false;

        /// <summary>
        /// Any creglement entity message, of any kind, reloads the list, since payments change the
        /// ticket amounts the status filter tests.
        /// </summary>
        protected override void OnInitializeInRuntime() {

            base.OnInitializeInRuntime();
            Messenger.Default.Register<EntityMessage<Model.creglement, Int64>>(this, x => { this.Refresh(); });
        }
        /// <summary>
        /// Opens an empty ticket editor in its own unit of work as a new tab, with this list as its
        /// parent view model.
        /// </summary>
        public override void New() {
            try {
                ViewModelInitInfo info =
                        new ViewModelInitInfo
                        {
                            UnitOfWorkPolicy = UnitOfWorkPolicy.Individual,
                            UnitOfWorkFactory = null,
                            IsSharedTreeRoot = false,

                        };
                // The name is the prefix plus the long form of today's date, and is passed both to
                // the editor view model and to the tab.
                string myname = "cticketViewNew" + DateTime.Now.ToLongDateString();
                var m = cticketViewModel.Create(null, info, myname);
                m.ParentViewModel = this;
                DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new cticketwindowView(m) { DataContext = m }, "Nouveau Ticket Vente", myname, null));
            }
            catch (Exception ex) {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Opens the ticket by primary key in its own unit of work; the tab name is built from the
        /// ticket id and Classename is passed as the parent.
        /// </summary>
        public override void Edit(cticket projectionEntity) {
            try {
                if (projectionEntity == null) return;
                ViewModelInitInfo info = new ViewModelInitInfo
                {
                    UnitOfWorkPolicy = UnitOfWorkPolicy.Individual,
                    PrimaryKey = projectionEntity.cticketid,
                    UnitOfWorkFactory = null,
                    IsSharedTreeRoot = false,

                };
                String myname = String.Format("cticket {0}", projectionEntity.cticketid);
                var m = cticketViewModel.Create(null, info, myname);
                m.ParentViewModel = this;
                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new cticketwindowView(m) { DataContext = m }, string.Format("Ticket CLient {0}", projectionEntity.cticketnumero), myname, Classename));



            }
            catch (Exception ex) {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Deletion passes several checks in order before the user is asked to confirm; the first
        /// failing check ends the call.
        /// </summary>
        public override void Delete(cticket projectionEntity) {
            try {
                if (projectionEntity == null)
                    return;
                // A ticket already flagged as transferred is left in place without any message.
                if (projectionEntity.transfere == true)
                {
                    return;
                }
                // Requires the deletedocvente right of the current user.
                if (!mydbinit.verifdroitbyname("deletedocvente"))
                {
                    DXMessageBox.Show("Suppression non autorisé");
                    return;
                }
                // A payment whose clientid, typeid 1 and documentid match this ticket blocks the
                // deletion.
                if (this.mycontext.creglements.Where(x => x.clientid == projectionEntity.clientid && x.typeid == 1 && x.documentid == projectionEntity.cticketid).FirstOrDefault() != null)
                {
                    System.Windows.MessageBox.Show("Suppression impossible ,des reglements affectés", "Information");
                    return;
                }
                // Payment detail lines pointing at this ticket with typeid 1 also block it,
                // whatever the client.
                if (this.mycontext.creglementdets.Where(x => x.typeid == 1 && x.documentid == projectionEntity.cticketid).FirstOrDefault() != null)
                {
                    System.Windows.MessageBox.Show("Suppression impossible ,des reglements affectés", "Information");
                    return;
                }
                if (DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No) return;
                // The removal runs in a separate departmentContext that is disposed after
                // SaveChanges.
                using (var t = new departmentContext()) {
                    try {
                        t.ctickets.Remove(projectionEntity);
                        t.SaveChanges();
                    }
                    catch (Exception ex) {
                        DXMessageBox.Show(ex.Message);
                    }

                }
                // The base is told of the deletion and the entity list is reloaded from the store.
                OnEntityDeleted(projectionEntity.cticketid, projectionEntity);
                this.LoadEntities(true);
            }
            catch (Exception ex) {
                DXMessageBox.Show(ex.Message);
            }

        }
        /// <summary>
        /// After the base reload the list of saved views is fetched again, and the chosen view id
        /// is restored afterwards.
        /// </summary>
        public override void Refresh() {
            base.Refresh();
           

            if (refrechcolumns == true)
            {
                // The id is kept in a local because reloading the views raises notifications that
                // the view selector can answer by changing Myviewid.
                int i = Myviewid;
                _view = mydbinit.GetListMasterview("cticketCollectionView", mycontext);
                RaisePropertyChanged(x => x.Lookupviews);
                Myviewid = i;
                RaisePropertyChanged(x => x.Myviewid);
            }
        }
        public DevExpress.Xpf.Grid.GridControl grid_detail { get; set; }
        private int _Myviewid;
        /// <summary>
        /// Every assignment raises a change, even with the same value; the Myviewrefrech message is
        /// sent only after loadgrid has run and while refrechcolumns is true.
        /// </summary>
        public int Myviewid {
            get { return _Myviewid; }
            set {
                _Myviewid = value;
                RaisePropertyChanged(x => x.Myviewid);
                if (_is_first == false && refrechcolumns == true)
                {
                    Messenger.Default.Send("Myviewrefrech");
                }
            }
        }
        private masterview _Selectedview;
        public masterview Selectedview {
            get { return _Selectedview; }
            set {
                _Selectedview = value;
                RaisePropertyChanged(x => x.Selectedview);
            }
        }
        /// <summary>
        /// Holds the last list of saved views; the getter reloads it on every read.
        /// </summary>
        List<masterview> _view;
        public List<masterview> Lookupviews
        {
            get
            {
                try
                {
                    // Each read queries the views saved for cticketCollectionView again, so a
                    // bound control always sees the current list.
                    _view = mydbinit.GetListMasterview("cticketCollectionView", mycontext);
                    return _view;

                }
                catch (Exception)
                {


                }
                return null;
            }

            set
            {
                _view = value;
                RaisePropertyChanged(x => x.Lookupviews);
            }
        }

        /// <summary>
        /// Clears both dates, the status and state banners, the selected states and indexstatus,
        /// then refilters; grouping and the selected group entry stay as they were.
        /// </summary>
        [Command]
        public void MyReset() {
            try {


                datedebut = null;
                datefin = null;
                Tilestatus = "";



                if (Selectedetats != null) {
                    Selectedetats.Clear();
                }

                Tileetat = "";
                indexstatus = 0;

                Valider();
            }
            catch (Exception ex) {
            }
        }
        /// <summary>
        /// Group lists depend on the date range, so after a date change the list is rebuilt first;
        /// RemplirGroupe then calls Valider itself.
        /// </summary>
        [Command]
        public void ValiderDate() {
            try {
                RemplirGroupe(TypeGroupe);

            }
            catch (Exception ex) {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Main refilter entry point, reached from the constructor, the setters, RemplirGroupe,
        /// MyReset and FilterStatus.
        /// </summary>
        [Command]
        public void Valider() {
            try {
                
                // Clears ISOPEN and raises its change before the filter is rebuilt.
                ISOPEN = false;
                RaisePropertyChanged(x => x.ISOPEN);
                filtercticket();

                // The column of the current grouping is hidden because every visible row shares
                // that value; the other two columns are shown.
                if (grid_detail != null)
                {
                    if (grid_detail.Columns.Where(x=>x.FieldName=="client.nom").FirstOrDefault() != null)
                    (grid_detail.Columns.Where(x => x.FieldName == "client.nom").FirstOrDefault()).Visible = TypeGroupe != "Client";
                    if (grid_detail.Columns.Where(x => x.FieldName == "employee.name").FirstOrDefault() != null)
                        (grid_detail.Columns.Where(x => x.FieldName == "employee.name").FirstOrDefault()).Visible = TypeGroupe != "Commercial";
                    if (grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault() != null)
                        (grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault()).Visible = TypeGroupe != "Utilisateur";

                }
               
                // The banner joins the type, group, date, state and status texts in that order;
                // the type part is left out when no type is selected.
                if (SelectedTypefacture != null) {
                    Tilefiltre = "Filtre    Type : " + SelectedTypefacture.libelle+" "+TileClient + "    " + MycurrentFilterDate + "   " + Tileetat  + "         " + Tilestatus;
                }
                else {
                    Tilefiltre = "Filtre     "  + TileClient + "    " + MycurrentFilterDate + "   " + Tileetat + "         " + Tilestatus;
                }
                RaisePropertyChanged(x => x.Tilefiltre);
            }
            catch (Exception ex) {
                DXMessageBox.Show(ex.Message);

            }

        }
        /// <summary>
        /// The parameter must convert to an integer; the status text is chosen from its string
        /// form, 0 to 3, and a non-numeric value throws into the catch before any refilter.
        /// </summary>
        [Command]
        public void FilterStatus(object obj) {
            try {

                if (obj == null) return;
                indexstatus = Convert.ToInt32(obj);
                // Values outside 0 to 3 keep the previous status text but still store the number
                // in indexstatus.
                switch (obj.ToString()) {
                    case "0": Tilestatus = "Status : Tous"; break;
                    case "1": Tilestatus = "Status : Soldée"; break;
                    case "2": Tilestatus = "Status : Acompte"; break;
                    case "3": Tilestatus = "Status : Non Soldée"; break;


                }

                RaisePropertyChanged(x => x.Tilestatus);
                Valider();
            }
            catch (Exception ex) {
            }
        }
        /// <summary>
        /// Builds one expression from three optional parts (date range, settlement status, group
        /// entry) and assigns it to FilterExpression, filling MycurrentFilterDate and TileClient
        /// along the way.
        /// </summary>
        void filtercticket() {

            try {
                if (IsGroup == true && Selectedclient == null) { TileClient = ""; RaisePropertyChanged(x => x.TileClient); FilterExpression = m => false; return; }
                Expression<Func<cticket, bool>> myfiltertype = null;
                // Grouping is on but nothing is selected in the group list, so the list is
                // emptied rather than widened to all tickets.
                Expression<Func<cticket, bool>> myfiltersatus = null;
               
                MycurrentFilterDate = "";
              
                // The 0.09 margin treats amounts of a few cents as zero; a ticket with netapayer
                // 0.05 counts as settled and one at 0.10 as not settled.
                switch (Mystatusid)
                {
                    case 0:
                        myfiltersatus = m => true;
                        break;
                    case 1:
                        myfiltersatus = m => m.netapayer <= (decimal)(0.09);
                        break;
                    case 2:
                        // A deposit is a positive acompte that does not cover the total: acompte
                        // 50 against totalttc 120 differs by 70 and is listed, while acompte 120
                        // against 120 is not.
                        myfiltersatus = m => m.acompte > 0 && Math.Abs(m.acompte - m.totalttc) > (decimal)0.09;
                        break;
                    case 3:
                        myfiltersatus = m => m.netapayer > (decimal)(0.09);
                        break;
                }
                // Dates are compared by day only and both bounds are inclusive, so tickets from
                // any time on the end date are kept.
                if (datedebut.HasValue == true && datefin.HasValue == true) {

                    myfiltertype = m => m.cticketdate.Date >= Convert.ToDateTime(datedebut).Date && m.cticketdate.Date <= Convert.ToDateTime(datefin).Date;
                    MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString() + " AU :" + Convert.ToDateTime(datefin).ToShortDateString();
                }
                else if (datedebut.HasValue == true) {
                    myfiltertype = m => m.cticketdate.Date >= Convert.ToDateTime(datedebut).Date;
                    MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString();
                }
                else if (datefin.HasValue == true) {
                    myfiltertype = m => m.cticketdate.Date <= Convert.ToDateTime(datefin).Date;
                    MycurrentFilterDate = "Date  AU :" +  Convert.ToDateTime(datefin).ToShortDateString();
                }
                Expression<Func<cticket, bool>> expression = null;


                // Date and status parts are joined with And when both exist; otherwise whichever
                // exists is used alone.
                if (myfiltertype != null && myfiltersatus != null) {
                    expression = And(myfiltertype, myfiltersatus); 
                }
                else if (myfiltersatus != null) {
                    expression = myfiltersatus;
                }
                else if (myfiltertype != null) {
                    expression = myfiltertype;
                }
                
                Expression<Func<cticket, bool>> myfilterclient = null;
                TileClient = "";
                // The group condition is joined to the date and status expression; a TypeGroupe
                // other than the four names adds nothing.
                if (IsGroup == true) {
                    
                    switch (TypeGroupe) {
                        case "Client":
                            TileClient = "Client :" + Selectedclient.libelle;
                            myfilterclient = m => m.clientid == Selectedclient.id;
                            expression = And(expression, myfilterclient);
                            break;
                        case "Utilisateur":
                            TileClient = "User :" + Selectedclient.libelle;
                            // A positive id matches the ticket's userid, and any other id matches
                            // tickets with no user.
                            myfilterclient = m => Selectedclient.id > 0 ? m.userid == Selectedclient.id : m.userid == null;
                            expression = And(expression, myfilterclient);
                            break;
                        
                        case "Commercial":
                            TileClient = "Commercial :" + Selectedclient.libelle;
                            // The id 0 Vide entry from RemplirGroupe ends up here and matches
                            // tickets with no employee.
                            myfilterclient = m => Selectedclient.id > 0 ? m.employeeid == Selectedclient.id : m.employeeid == null;
                            expression = And(expression, myfilterclient);
                            break;
                        case "Mois":
                            {
                                int annee = 222;
                                int mois = 44;
                                // The encoded id is split back into its first four digits as the
                                // year and the next two as the month; the values are copied into
                                // locals so the filter holds numbers rather than the entry.
                                string idmois = Selectedclient.id.ToString();
                                annee = Convert.ToInt32(idmois.Substring(0, 4));
                                mois = Convert.ToInt32(idmois.Substring(4, 2));
                                TileClient = "Mois :" + Selectedclient.libelle;
                                myfilterclient = m => m.cticketdate.Year == annee && m.cticketdate.Month == mois;
                                expression = And(expression, myfilterclient);
                            }
                            break;







                    }

                    
                }
                RaisePropertyChanged(x => x.TileClient);
                // Assigning FilterExpression is what applies the new filter to the base
                // collection.
                FilterExpression = expression;
                var entities = Entities;
            }
            catch (Exception ex) {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// The grid is rebound to the current Entities each time the base assigns a new collection.
        /// </summary>
        protected override void OnEntitiesAssigned(Func<cticket> getSelectedEntityCallback) {
            base.OnEntitiesAssigned(getSelectedEntityCallback);
            try {
                if (grid_detail != null) grid_detail.ItemsSource = Entities;

            }
            catch (Exception ex) {
            }
        }
        protected override void OnFilterExpressionChanged() {
            base.OnFilterExpressionChanged();


        }
        /// <summary>
        /// Only the first non-null grid is kept and set up with the saved columns of the current
        /// view; later calls leave the grid and its columns as they are.
        /// </summary>
        [Command]
        public virtual void loadgrid(object obj) {
            try {
                MyfirstSorting = true;
                if (obj != null) {
                    // Column visibility is set here as well because Valider may already have run
                    // before the grid existed.
                    if (grid_detail == null) {
                        grid_detail = (DevExpress.Xpf.Grid.GridControl)obj;
                        Affectcolumns(grid_detail, Myviewid, Classename);
                       

                        if (grid_detail != null)
                        {
                            if (grid_detail.Columns.Where(x => x.FieldName == "client.nom").FirstOrDefault() != null)
                                (grid_detail.Columns.Where(x => x.FieldName == "client.nom").FirstOrDefault()).Visible = TypeGroupe != "Client";
                            if (grid_detail.Columns.Where(x => x.FieldName == "employee.name").FirstOrDefault() != null)
                                (grid_detail.Columns.Where(x => x.FieldName == "employee.name").FirstOrDefault()).Visible = TypeGroupe != "Commercial";
                            if (grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault() != null)
                                (grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault()).Visible = TypeGroupe != "Utilisateur";

                        }


                    }

                }
                // Set after any call, even one with null, which lets later Myviewid changes
                // broadcast a refresh.
                _is_first = false;
            }
            catch (Exception ex) {
                DXMessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// 0 prints the selected ticket, 1 prints the selected tickets or every visible row, and 2
        /// prints the visible rows as a list with the period text.
        /// </summary>
        [Command]
        public void Print(string obj) {
            try {

                
                string PeriodeTexte = "";
                switch (obj) {
                    case "0":
                        if (SelectedEntity == null) break;
                            mycalcul.PrintMycticket(SelectedEntity, false, false);

                        break;
                    case "1":
                        // Several tickets must be selected for mode 1 to print only the selection;
                        // with one or none selected every visible row is printed.
                        if (grid_detail.SelectedItems != null && grid_detail.SelectedItems.Count > 1)
                            mycalcul.PrintMycticketmultiple(new ObservableCollection<cticket>((grid_detail.SelectedItems as ObservableCollection<object>).Select(x => x as cticket).ToList()));
                        else
                            mycalcul.PrintMycticketmultiple(new ObservableCollection<cticket>((grid_detail.VisibleItems as ObservableCollection<object>).Select(x => x as cticket).ToList()));
                        break;

                    // The period text holds each date bound that is set, in the order DU then AU,
                    // and stays empty when neither is set.
                    case "2":
                        if (datedebut.HasValue == true)
                        {


                            PeriodeTexte = PeriodeTexte + "Periode DU : " + datedebut.Value.ToShortDateString();
                        }

                        if (datefin.HasValue == true)
                        {


                            PeriodeTexte = PeriodeTexte + " AU : " + datefin.Value.ToShortDateString();

                        }
                            mycalcul.PrintMycticketliste(new ObservableCollection<cticket>((grid_detail.VisibleItems as ObservableCollection<object>).Select(x => x as cticket).ToList()), PeriodeTexte);

                        break;


                }
            }
            catch (Exception ex) {
                DXMessageBox.Show(ex.Message);
            }
        }
        #region IDisposable Support
        /// <summary>
        /// Marks that the context has already been released so later calls do nothing.
        /// </summary>
        private bool disposedValue = false;
        /// <summary>
        /// Only an explicit Dispose call releases mycontext; it is set to null afterwards so
        /// nothing reuses the disposed context.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (!disposedValue) {
                if (disposing) {

                    mycontext?.Dispose();

                    mycontext = null;

                }
                disposedValue = true;
            }
        }

        /// <summary>
        /// Releases the context and asks the runtime to skip finalization for this instance.
        /// </summary>
        public void Dispose() {

            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
