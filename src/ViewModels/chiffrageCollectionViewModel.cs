/*
 * Shows chiffrage records whose affaireid is 0 in a DevExpress grid and narrows them by a date
 * range, a set of etatdevis states and one grouping mode: Tous, Client, Utilisateur, Commercial,
 * Mois or Etat. The grouping mode fills Listeclients with the values found in range. Picking one
 * in Selectedclient runs Valider, which builds a combined filter in filterchiffrage, hides the
 * grid column matching the grouping and writes a summary into Tilefiltre. The constructor picks
 * the saved view and the mode, loadgrid later attaches the grid and clears _is_first, and Valider
 * does nothing until _isloaded is set. New, Edit and Delete open or remove single records through
 * separate view models and contexts.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Mail;
using MailKit.Net.Smtp;
using MimeKit;
using MimeKit.Text;
using System.Security.Policy;
using System.IO;
using System.Windows.Controls;
using System.Net.Mime;
using System.Windows.Documents;
using Syncfusion.XlsIO;
using System.Windows.Forms;
using System.Drawing.Printing;
using System.Windows.Threading;
using System.Windows.Input;
using System.Net.Http;
using System.Net.Http.Json;
using System.Globalization;
using System.Diagnostics.Eventing.Reader;
using System.Management;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using ZXing;
using Microsoft.EntityFrameworkCore;
using MahApps.Metro.Controls;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Grid;
using Galvalia.Common;
using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using Galvalia.Views;
using Galvalia.ViewModels;
using Galvalia.Localization;

namespace Galvalia.ViewModels {
    /// <summary>
    /// Entities, FilterExpression and SelectedEntity used below come from the generic base, keyed
    /// by a long id over the department unit of work.
    /// </summary>
    public class chiffrageCollectionViewModel : CollectionViewModel<chiffrage, long, IdepartmentContextUnitOfWork> {
        /// <summary>
        /// Goes through ViewModelSource so the DevExpress POCO runtime generates commands for the
        /// [Command] methods; a null factory falls through to the default one in the constructor.
        /// </summary>
        public static chiffrageCollectionViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null) {
            return ViewModelSource.Create(() => new chiffrageCollectionViewModel(unitOfWorkFactory));
        }
        public ICommand FilterCommand { get; set; }
        /// <summary>
        /// Backing list for the group picker; RemplirGroupe replaces it wholesale for each mode and
        /// raises Listeclients itself.
        /// </summary>
        ObservableCollection<mygroupeproduit> _Listeclients = new ObservableCollection<mygroupeproduit>();
        /// <summary>
        /// True until loadgrid runs; while it is set, Myviewid changes send no refresh message and
        /// a "0" call to RemplirGroupe returns early.
        /// </summary>
        bool _is_first = true;
        /// <summary>
        /// Set once by firststart or OnLoaded, whichever runs first; Valider returns at once while
        /// it is false, so property writes made before that trigger no filtering.
        /// </summary>
        bool _isloaded = false;
        /// <summary>
        /// Gates both the view-list reload in Refresh and the Myviewrefrech message sent from
        /// Myviewid; nothing in this class sets it to false.
        /// </summary>
        bool refrechcolumns = true;
        mygroupeproduit mySelectedclient;
        /// <summary>
        /// Startup order matters. The grid view is chosen first, then the grouping mode and start
        /// date are read from the current user's rights, and only then does firststart build the
        /// group list and filter.
        /// </summary>
        protected chiffrageCollectionViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
            : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.chiffrages, query => chiffrage.GetInfo(query.Where(x=>x.affaireid==0))) {
            // Classename identifies this list in the saved-view tables and matches the string that
            // Lookupviews and Refresh query.
            Classename = "chiffrageCollectionView";
            this.RaisePropertyChanged(x => x.Classename);
            // A view flagged isdefault wins; otherwise the first standard view is used, and if
            // neither exists Myviewid stays 0. Reading Lookupviews here may also create the view
            // class and a standard view, and since _is_first is still true no refresh message is
            // sent.
            var defaultview = Lookupviews?.Where(x => x.isdefault).FirstOrDefault();
            if (defaultview != null)
                Myviewid = defaultview.masterviewid;
            else {
                var standardview = Lookupviews?.Where(x => x.standard).FirstOrDefault();
                if (standardview != null) {
                    Myviewid = standardview.masterviewid;
                    this.RaisePropertyChanged(x => x.Myviewid);
                }
            }

            // Both values come from the current user's rights: modedevisid picks the grouping mode
            // in firststart, and reculventeid gives the look-back in days.
            Myafficheid = mydbinit.CurrentUser.userdroit.modedevisid;
            Myreculid = mydbinit.CurrentUser.userdroit.reculventeid;
            // A positive look-back counts back from now, e.g. 30 gives a start 30 days before
            // today at the current time of day; zero or less starts on 1 January of the current
            // year. datefin is left unset.
            if(Myreculid > 0) { 
            datedebut = DateTime.Now.AddDays(-Myreculid);
            this.RaisePropertyChanged(x => x.datedebut);
            }
            else
            {
                datedebut = new DateTime(DateTime.Now.Year, 1, 1);
                this.RaisePropertyChanged(x => x.datedebut);
            }
            // Must run last, since it reads Myafficheid and the start date set above to build the
            // first group list and filter.
            firststart();
        }
        /// <summary>
        /// The starting filter shows only records with versionnumero 0, before any date or group
        /// filter has been built.
        /// </summary>
        protected override void OnInitializeInRuntime() {
            base.OnInitializeInRuntime();
            FilterExpression = m => m.versionnumero == 0;
        }
        void firststart()
        {
            try
            {
                // Before the first load any previous selection is discarded; after a load it is
                // put back in case building the list replaced it.
                var oldselected = Selectedclient;
                if (!_isloaded) 
                   oldselected = null;
                if (!_isloaded)
                {
                    _isloaded = true;
                    // Maps the rights value to a mode: 1 Tous (ungrouped), 0 Client, 2
                    // Utilisateur, 3 Commercial, 4 Mois, 5 Etat. Any other value leaves TypeGroupe
                    // null, which RemplirGroupe then turns into Tous.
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
                    else if (Myafficheid == 5)
                    {
                        IsGroup = true;
                        TypeGroupe = "Etat";
                    }
                    // The TypeGroupe setter raises nothing, so the change is raised here.
                    // RemplirGroupe receives the mode name rather than "0", so it picks a fresh
                    // default selection and runs Valider.
                    this.RaisePropertyChanged(x => x.TypeGroupe);
                    RemplirGroupe(TypeGroupe);
                    Valider();
                }
                if (oldselected != null)
                    Selectedclient = oldselected;
                // Falls back to the first entry so that a grouped mode does not start on an empty
                // grid; with an empty list the selection stays null.
                if (IsGroup && Selectedclient == null)
                   Selectedclient= Listeclients.FirstOrDefault();
            }
            catch (Exception ex)
            { }
        }
        protected override void OnEntitiesAssigned(Func<chiffrage> getSelectedEntityCallback)
        {
            base.OnEntitiesAssigned(getSelectedEntityCallback);
            try
            {
                // Rebinds an attached grid to the entity collection each time the base assigns a
                // new one; before loadgrid has supplied the grid this does nothing.
                if (grid_detail != null)
                    grid_detail.ItemsSource=Entities;
            }
            catch (Exception ex) { }
        }
        protected override void OnEntitiesLoaded(IdepartmentContextUnitOfWork unitOfWork, IEnumerable<chiffrage> entities) {
            base.OnEntitiesLoaded(unitOfWork, entities);
        }
        /// <summary>
        /// Repeats firststart's one-time setup. Because the constructor has already run firststart,
        /// _isloaded is true here, so only the selection restore and the first-entry fallback take
        /// effect.
        /// </summary>
        public override void OnLoaded() {
            try {
                 
                base.OnLoaded();
                var oldselected = Selectedclient;
                if (!_isloaded)
                    oldselected = null;
                if (!_isloaded) {
                    _isloaded = true;

                    if (Myafficheid == 1) {
                        IsGroup = false;
                        TypeGroupe = "Tous";
                    } else if (Myafficheid == 0) {
                        IsGroup = true;
                        TypeGroupe = "Client";
                    } else if (Myafficheid == 2) {
                        IsGroup = true;
                        TypeGroupe = "Utilisateur";
                    } else if (Myafficheid == 3) {
                        IsGroup = true;
                        TypeGroupe = "Commercial";
                    } else if (Myafficheid == 4) {
                        IsGroup = true;
                        TypeGroupe = "Mois";
                    } else if (Myafficheid == 5) {
                        IsGroup = true;
                        TypeGroupe = "Etat";
                    }

                    this.RaisePropertyChanged(x => x.TypeGroupe);
                    RemplirGroupe(TypeGroupe);
                    Valider();
                }
                if (oldselected != null)
                    Selectedclient = oldselected;
                if (IsGroup && Selectedclient == null)
                    Selectedclient = Listeclients.FirstOrDefault();
            } catch (Exception ex) { }
        }
        string myTypeGroupe;
        /// <summary>
        /// The setter raises no change notification; callers raise TypeGroupe themselves after
        /// assigning it.
        /// </summary>
        public string TypeGroupe {
            get { return myTypeGroupe; }
            set {
                myTypeGroupe = value;
            }
        }
        bool myIsGroup;
        /// <summary>
        /// Like TypeGroupe, the setter does not notify. False means Tous mode, which has no group
        /// filter.
        /// </summary>
        public bool IsGroup {
            get { return myIsGroup; }
            set {
                myIsGroup = value;
            }
        }
        int myTypefilterIndex;
        public int TypefilterIndex {
            get { return myTypefilterIndex; }
            set {
                myTypefilterIndex = value;
            }
        }
        /// <summary>
        /// Rebuilds Listeclients for a grouping mode and reapplies the filter. A null argument
        /// means Tous. The string "0" means rebuild the current mode while keeping the selection,
        /// and it is ignored before loadgrid, before loading or in Tous mode. Any other string
        /// becomes the new mode.
        /// </summary>
        [Command]

        public void RemplirGroupe(object obj) {
            try {
                if (obj == null)
                    TypeGroupe = "Tous";
                else {
                    if (obj.ToString() != "0")
                        TypeGroupe = obj.ToString();
                    else if (_is_first || !_isloaded || TypeGroupe == "Tous")
                        return;
                }
                // Tous clears grouping and filters on dates and states only; a "0" call cannot
                // reach here in Tous mode, since it returned above.
                if (obj == null || obj.ToString() == "Tous") {
                    IsGroup = false;
                    this.RaisePropertyChanged(x => x.IsGroup);
                    Valider();
                } else {
                    // Kept so that a "0" refresh can put the previous entry back after the list is
                    // replaced.
                    var oldclient = Selectedclient;
                    // Assigning the property raises a notification for an empty list; the
                    // mode-specific list then replaces the backing field below.
                    Listeclients = new ObservableCollection<mygroupeproduit>();
                    switch (TypeGroupe) {
                        case "Client":
                            // Takes the distinct client ids of records in the date range, ignoring
                            // any bound that is missing. The clients are listed by descending
                            // solde, so the default pick is the client with the highest solde.
                            var distclt = mycontext.chiffrages.AsNoTracking().Where(x => (datedebut.HasValue ? x.chiffragedate.Date >= datedebut : true) && (datefin.HasValue ? x.chiffragedate.Date <= datefin : true)).Select(x => x.clientid).Distinct().ToList();
                            if (distclt != null) {
                                var newlist = mycontext.clients.AsNoTracking().Where(x => distclt.Contains(x.clientid)).OrderByDescending(x => x.solde);
                                _Listeclients = new ObservableCollection<mygroupeproduit>(newlist.Select(x => new mygroupeproduit() { id = x.clientid, libelle = x.nom }));
                            } else
                                _Listeclients.Clear();
                            this.RaisePropertyChanged(x => x.Listeclients);
                            if (obj.ToString() == "0") 
                                Selectedclient =oldclient;
                            else
                                Selectedclient = Listeclients.FirstOrDefault();
                            break;
                        case "Utilisateur":
                            // Lists users with at least one record in range, plus the user
                            // matching mydbinit.userid, ordered by id. A fresh mode selects that
                            // current user.
                            List<int?> mydata = mycontext.chiffrages.AsNoTracking().Where(x => x.userid != null && (datedebut.HasValue ? x.chiffragedate.Date >= datedebut : true) && (datefin.HasValue ? x.chiffragedate.Date <= datefin : true)).Select(x => x.userid).Distinct().ToList();
                            if (mydata != null) {
                                _Listeclients = new ObservableCollection<mygroupeproduit>(myusers.Where(x=>x.userid == mydbinit.userid || mydata.Contains(x.userid)) .Select(x => new mygroupeproduit() { id = x.userid, libelle = x.login}).OrderBy(x=>x.id));
                            } else
                                _Listeclients.Clear();
                            this.RaisePropertyChanged(x => x.Listeclients);
                            if (obj.ToString() != "0") {
                                Selectedclient = Listeclients.Where(x => x.id == mydbinit.userid).FirstOrDefault();
                            } else
                                Selectedclient = oldclient;
                            break;
                        case "Commercial":
                            // This query is not executed on its own; it is embedded in the
                            // employees query, so both run as one database query.
                            var data = mycontext.chiffrages.AsNoTracking().Where(x => x.employeeid != null && (datedebut.HasValue ? x.chiffragedate.Date >= datedebut : true) && (datefin.HasValue ? x.chiffragedate.Date <= datefin : true)).Select(x => x.employeeid).Distinct();
                            if (data != null)
                                _Listeclients = new ObservableCollection<mygroupeproduit>(mycontext.employees.Where(x => data.Contains(x.employeeid) ).Select(x => new mygroupeproduit() { id = x.employeeid, libelle = x.name }).OrderBy(x=>x.id));
                        else
                            _Listeclients.Clear();
                        // A Vide entry with id 0 is appended last. filterchiffrage turns a
                        // Commercial id of 0 into an employeeid == null test, so choosing Vide
                        // lists records that have no employee.
                        _Listeclients.Add(new mygroupeproduit { id = 0, libelle = "Vide" });
                        this.RaisePropertyChanged(x => x.Listeclients);
                        if (obj.ToString() != "0")
                            Selectedclient = Listeclients.FirstOrDefault();
                        else
                            Selectedclient= oldclient;
                            break;
                        case "Etat":
                            // States come from the cached etats list, not from records in range,
                            // so this list ignores the dates.
                            _Listeclients = new ObservableCollection<mygroupeproduit>(etats.Select(x => new mygroupeproduit {id= x.etatdevisid, libelle = x.libelle }));
                            this.RaisePropertyChanged(x => x.Listeclients);
                            if (obj.ToString() != "0")
                                Selectedclient = Listeclients.FirstOrDefault();
                            else
                                Selectedclient = oldclient;
                            break;
                        case "Mois":
                            // Groups records in range by year and month. Each key becomes the
                            // localized month name followed by the year, plus an id made by
                            // appending the two-digit month to the year's digits: for month 3, the
                            // year's four digits are followed by 03.
                            var gr = mycontext.chiffrages.AsNoTracking().Where(x => (datedebut.HasValue ? x.chiffragedate.Date >= datedebut : true) && ( datefin.HasValue ? x.chiffragedate.Date <= datefin : true));
                            var mygroup = from x in gr
                                          group x by new { x.chiffragedate.Year, x.chiffragedate.Month } into g
                                          select new { moisannee = DateTimeFormatInfo.CurrentInfo.GetMonthName(g.Key.Month) + " " + g.Key.Year, id = Convert.ToInt32(g.Key.Year + g.Key.Month.ToString("00")) };
                            var d = mygroup.ToList();
                            if (d != null) {
                                // Ordering by that id sorts the months chronologically, because
                                // the year digits come first.
                                _Listeclients = new ObservableCollection<mygroupeproduit>(d.Select(x => new mygroupeproduit() { id = x.id, libelle = x.moisannee }).OrderBy(x => x.id));
                            }
                            else
                                _Listeclients.Clear();
                            this.RaisePropertyChanged(x => x.Listeclients);
                            if (obj.ToString() != "0")
                            {
                                // Prefers the current month's id, built the same way; if the
                                // current month has no records, the earliest month is taken.
                                var clc = Listeclients.Where(x => x.id == Convert.ToInt32(DateTime.Now.Year.ToString() + DateTime.Now.Month.ToString("00"))).FirstOrDefault();
                                if (clc != null)
                                    Selectedclient = clc;
                                else
                                    Selectedclient = Listeclients.FirstOrDefault();
                            }
                            else
                                Selectedclient = oldclient;
                            break;
                        default:
                            break;
                    }
                    // Runs for every grouped mode after the selection has been set; the
                    // Selectedclient setter has usually filtered once already.
                    IsGroup = true;
                    this.RaisePropertyChanged(x => x.IsGroup);
                    Valider();
                }
            }
            catch (Exception ex) {
                DXMessageBox.Show(ex.Message);
            }
        }
        public ObservableCollection<mygroupeproduit> Listeclients {
            get
            {
                try
                {
                    return _Listeclients;
                }
                catch (Exception ep) { }
                return null;
            }
            set {
                _Listeclients = value;
                this.RaisePropertyChanged(x => x.Listeclients);
            }
        }
        /// <summary>
        /// Assigning the same reference does nothing. A new non-null entry runs Valider before the
        /// change is announced, while null is only announced.
        /// </summary>
        public mygroupeproduit Selectedclient {
            get 
            { 
                return mySelectedclient;
            }
            set
            {
                if (mySelectedclient == value)
                    return;
                mySelectedclient = value;
                if (mySelectedclient != null)
                    Valider();
                this.RaisePropertyChanged(x => x.Selectedclient);
          }
        }
        ObservableCollection<user> _myusers;
        /// <summary>
        /// Loaded once from the database on first read and then cached; the Utilisateur list takes
        /// its logins from here.
        /// </summary>
        public ObservableCollection<user> myusers {
            get {
                try {
                    if (_myusers == null) {
                        _myusers = new ObservableCollection<user>(mycontext.users.AsNoTracking());
                    }
                    return _myusers;
                } catch (Exception ex) {
                }
                return null;
            }
            set {
                _myusers = value;
                this.RaisePropertyChanged(x => x.myusers);
            }
        }
        ObservableCollection<etatdevis> _etats;
        /// <summary>
        /// Loaded once on first read; filterchiffrage compares the number of selected states with
        /// this count to tell whether every state is picked.
        /// </summary>
        public ObservableCollection<etatdevis> etats {
            get {
                try {
                    if (_etats == null) {
                        _etats = new ObservableCollection<etatdevis>(mycontext.etatdeviss);
                    }
                    return _etats;
                } catch (Exception ex) {
                }
                return null;
            }
            set {
                _etats = value;
                this.RaisePropertyChanged(x => x.etats);
            }
        }
        /// <summary>
        /// Set by filterchiffrage to a label for the current group selection and shown inside
        /// Tilefiltre.
        /// </summary>
        public string TileClient {
            get;
            set;
        }
        /// <summary>
        /// Opens an empty chiffrageView in a new tab with its own unit of work. The document key is
        /// a fixed prefix plus today's long date string, and this view model becomes the child's
        /// parent.
        /// </summary>
        public override void New() {
            try
            {
                var initializationInfo = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo {
                    UnitOfWorkPolicy = DevExpress.Mvvm.ViewModel.UnitOfWorkPolicy.Individual, UnitOfWorkFactory = null, IsSharedTreeRoot = false
                };
                string documentType = "chiffrageViewNew" + DateTime.Now.ToLongDateString();
                var viewModel = chiffrageViewModel.Create(null, initializationInfo, documentType, 0);
                viewModel.ParentViewModel = this;
                DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Views.chiffrageView { DataContext = viewModel }, ("Nouveau Chiffrage"), documentType));
            }
            catch (Exception ep) { DXMessageBox.Show(ep.Message); }
        }
        /// <summary>
        /// Opens the record in its own unit of work. The document type is keyed by chiffrageid,
        /// while the tab title shows chiffragenumero.
        /// </summary>
        public override void Edit(chiffrage projectionEntity) {
            try
            {
            if (projectionEntity == null) return;
                var initializationInfo = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo {
                    UnitOfWorkPolicy = DevExpress.Mvvm.ViewModel.UnitOfWorkPolicy.Individual, PrimaryKey = projectionEntity.chiffrageid, UnitOfWorkFactory = null, IsSharedTreeRoot = false
                };
                string documentType = string.Format("chiffrage {0}", projectionEntity.chiffrageid);
                var viewModel = chiffrageViewModel.Create(null, initializationInfo, documentType, 0);
                viewModel.ParentViewModel = this;
                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Views.chiffrageView { DataContext = viewModel }, string.Format("Chiffrage {0}", projectionEntity.chiffragenumero), documentType));
            }
            catch (Exception ep) { DXMessageBox.Show(ep.Message); }
        }
        /// <summary>
        /// Stops silently on null or on a transfere record, and shows a message when the user lacks
        /// the deletedocvente right or answers No.
        /// </summary>
        public override void Delete(chiffrage projectionEntity) {
            try
            { 
                if (projectionEntity == null) return;
                if (projectionEntity.transfere) return;
                if (!mydbinit.verifdroitbyname("deletedocvente")) { DXMessageBox.Show("Suppression non autorisé"); return; }
                if (DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No) return;
                // Uses a separate context; Remove attaches the list's entity to this fresh context
                // and marks it as deleted.
                using (var mycontext = new departmentContext())
                {
                    try
                    {
                        mycontext.chiffrages.Remove(projectionEntity);
                        // ExecuteSqlRaw runs at once, with the id passed as a parameter. It
                        // removes untransferred rows whose affaireid is this record's id before
                        // SaveChanges deletes the record itself; the list never shows such rows,
                        // because it keeps only affaireid 0.
                        mycontext.Database.ExecuteSqlRaw("delete from chiffrages where affaireid={0} and transfere='false'", projectionEntity.chiffrageid);
                        mycontext.SaveChanges();
                    }
                    catch (System.Exception ex) { DXMessageBox.Show(ex.Message); }
                }
                // Then the base is told about the deletion and the entities are reloaded from the
                // database.
                OnEntityDeleted(projectionEntity.chiffrageid, projectionEntity);
                LoadEntities(true);
            }
            catch (Exception ep) { DXMessageBox.Show(ep.Message); }
        }
        /// <summary>
        /// Reloads the saved views after the base refresh and restores the selected view id.
        /// Reassigning Myviewid also sends a Myviewrefrech message once loadgrid has run.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();
            if (refrechcolumns)
            {
                var _Myviewid = Myviewid;
                _view = mydbinit.GetListMasterview("chiffrageCollectionView", mycontext);
                this.RaisePropertyChanged(x => x.Lookupviews);
                Myviewid = _Myviewid;
                this.RaisePropertyChanged(x => x.Myviewid);

            }
        }
        /// <summary>
        /// Supplied by loadgrid from the view and null until then, so the column handling in
        /// Valider and OnEntitiesAssigned is skipped.
        /// </summary>
        public GridControl grid_detail { get; set; }

        int _Myviewid;
        /// <summary>
        /// Every assignment notifies. It broadcasts Myviewrefrech only after loadgrid has cleared
        /// _is_first, so the constructor's choice sends nothing.
        /// </summary>
        public int Myviewid {
            get { return _Myviewid; }
            set {
                _Myviewid = value;
                this.RaisePropertyChanged(x => x.Myviewid);
                if (!_is_first && refrechcolumns)
                    Messenger.Default.Send("Myviewrefrech");
            }
        }
        masterview _Selectedview;
        public masterview Selectedview {
            get { return _Selectedview; }
            set {
                _Selectedview = value;
                this.RaisePropertyChanged(x => x.Selectedview);
            }
        }
        List<Model.masterview> _view;
        /// <summary>
        /// Each read queries the database again. When no view exists and no masterviewclasse row is
        /// named chiffrageCollectionView, one is created with a public standard view through a
        /// separate context and the list is read again; a failing insert is ignored and the second
        /// read still runs.
        /// </summary>
        public List<Model.masterview> Lookupviews {
            get
            {
                try
                {
                    _view = mydbinit.GetListMasterview("chiffrageCollectionView", mycontext);
                    if (!_view.Any())
                    {
                        var classem = mycontext.masterviewclasses.AsNoTracking().Where(x => x.libelle == "chiffrageCollectionView").FirstOrDefault();
                        if (classem == null)
                        {
                            try
                            {
                                using (var mycontext = new departmentContext())
                                {
                                    mycontext.masterviewclasses.Add(new masterviewclasse { libelle = "chiffrageCollectionView", tablename = "chiffrage", titre = "Chiffrages", isvisible = true });
                                    mycontext.masterviews.Add(new masterview { classename = "chiffrageCollectionView", libelle = "Standard", standard = true, ispublic = true });
                                    mycontext.SaveChanges();
                                }
                            }
                            catch (Exception ex) { }
                            _view = mydbinit.GetListMasterview("chiffrageCollectionView", mycontext);
                        }
                    }
                    return _view;
                }
                catch (Exception ex) { }
                return null;
            }
            set {
                _view = value;
                this.RaisePropertyChanged(x => x.Lookupviews);
            }
        }
        /// <summary>
        /// Clears the dates, the state selection and the status labels, then refilters. The group
        /// list is not rebuilt, so ValiderDate is what refreshes it for a new date range.
        /// </summary>
        [Command]
        public void MyReset() {
            try {
                datedebut = null;
                datefin = null;
                Tilestatus = "";
                if (Selectedetats != null)
                    Selectedetats.Clear();
                 Tileetat = "";
                indexstatus = 0;
                    Valider();
            } catch (Exception ep) {
            }
        }
        /// <summary>
        /// The Client, Utilisateur, Commercial and Mois lists depend on the date range, so changing
        /// dates rebuilds the current mode's list with a fresh default selection; RemplirGroupe
        /// then refilters.
        /// </summary>
        [Command]
        public void ValiderDate() {
            try {
                RemplirGroupe(TypeGroupe);
            } catch (Exception ex) { DXMessageBox.Show(ex.Message); }
        }
        /// <summary>
        /// Does nothing before _isloaded. Otherwise it closes ISOPEN, rebuilds the filter, hides
        /// the grid column for the grouping mode because every row would share that value, and
        /// rebuilds Tilefiltre.
        /// </summary>
        [Command]
        public void Valider() {
            try
            { 
                if (!_isloaded)
                    return;
                ISOPEN = false;
                this.RaisePropertyChanged(x => x.ISOPEN);
                filterchiffrage();
                if (grid_detail != null) {
                    if (grid_detail.Columns.Where(x => x.FieldName == "client.nom").FirstOrDefault() != null)
                        grid_detail.Columns.Where(x => x.FieldName == "client.nom").FirstOrDefault().Visible = (TypeGroupe == "Client") ? false : true;
                    if (grid_detail.Columns.Where(x => x.FieldName == "employee.name").FirstOrDefault() != null)
                        grid_detail.Columns.Where(x => x.FieldName == "employee.name").FirstOrDefault().Visible = (TypeGroupe == "Commercial") ? false : true;
                    if (grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault() != null)
                        grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault().Visible = (TypeGroupe == "Utilisateur") ? false : true;
                    if (grid_detail.Columns.Where(x => x.FieldName == "etatdevis.libelle").FirstOrDefault() != null)
                        grid_detail.Columns.Where(x => x.FieldName == "etatdevis.libelle").FirstOrDefault().Visible = (TypeGroupe == "Etat") ? false : true;
                }
                // Joins the group, date, state and status labels with fixed spacing; empty labels
                // leave only the spaces.
                Tilefiltre = "Filtre     " +TileClient+"    " + MycurrentFilterDate + "   " + Tileetat + "         " + Tilestatus;
                this.RaisePropertyChanged(x => x.Tilefiltre);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// ANDs three parts into one expression: versionnumero 0 with the date range, the state
        /// selection, and the group selection.
        /// </summary>
        void filterchiffrage()
        {
            try
            {
                // In a grouped mode with nothing selected, the list is emptied.
                if (IsGroup)
                    if (Selectedclient == null)
                    {
                        TileClient = ""; this.RaisePropertyChanged(x => x.TileClient); FilterExpression = m => false;
                        return;
                    }
                // versionnumero 0 is kept in every date variant below, so older versions never
                // show.
                Expression<Func<chiffrage, bool>> filteryear = i => i.versionnumero == 0;
                
                Expression<Func<chiffrage, bool>> filterdate = null;
                MycurrentFilterDate = "";
                var cultureInfo = System.Globalization.CultureInfo.CurrentCulture;
                List<int> distetatid = new List<int>();
                if (Selectedetats!=null)
                    foreach (etatdevis x in Selectedetats)
                        distetatid.Add(x.etatdevisid);
                // Picking no states and picking every state both mean no state filter: 3 picked
                // out of 3 etats gives isetat false and an empty Tileetat.
                bool isetat = true;
                if (distetatid.Count == 0 || distetatid.Count == etats.Count)
                    isetat = false;
                if(isetat)
                {
                    Tileetat = "Etat :";
                    foreach(var x in etats.Where(x=> distetatid.Contains(x.etatdevisid)))
                        Tileetat = Tileetat + " " + x.libelle;
                    this.RaisePropertyChanged(x => x.Tileetat);
                }
                else
                {
                    Tileetat = "";
                    this.RaisePropertyChanged(x => x.Tileetat);
                }    
                // filterdate is always assigned here, so the And branch below is the one taken.
                filterdate = m => (isetat? distetatid.Contains(m.etatdevisid) :true);
                // Bounds compare calendar dates only, so a start and an end on the same day
                // include that whole day. MycurrentFilterDate feeds the summary text.
                if (datedebut != null && datefin != null) {
                    filteryear = m => m.versionnumero == 0 && m.chiffragedate.Date >= Convert.ToDateTime(datedebut).Date && m.chiffragedate.Date <= Convert.ToDateTime(datefin).Date;
                    MycurrentFilterDate= "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString() + " AU :" + Convert.ToDateTime(datefin).ToShortDateString();
                } else if (datedebut != null) {
                    filteryear = m => m.versionnumero == 0 && m.chiffragedate.Date >= Convert.ToDateTime(datedebut).Date;
                    MycurrentFilterDate= "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString();
                } else if (datefin != null) {
                    filteryear = m =>  m.versionnumero == 0 && m.chiffragedate.Date <= Convert.ToDateTime(datefin).Date;
                    MycurrentFilterDate= "Date  AU :" + Convert.ToDateTime(datefin).ToShortDateString();
                }
                Expression<Func<chiffrage, bool>> filterex = null;
                if (filterdate != null && filteryear != null) {
                    filterex = CollectionViewModel<chiffrage, chiffrage, long, IdepartmentContextUnitOfWork>.And(filteryear, filterdate);

                } else if (filterdate != null)
                    filterex = filterdate;
                else if (filteryear != null)
                    filterex = filteryear;
                Expression<Func<chiffrage, bool>> filterclient = null;
                TileClient = "";
                if (IsGroup) {
                    switch (TypeGroupe) {
                        case "Client":
                            TileClient = "Client :" + Selectedclient.libelle;
                            filterclient = m => m.clientid == Selectedclient.id;
                            filterex = CollectionViewModel<chiffrage, chiffrage, long, IdepartmentContextUnitOfWork>.And(filterex, filterclient);
                            break;
                        case "Utilisateur":
                            TileClient = "User :" + Selectedclient.libelle;
                            // A positive id matches that user's records, and an id of 0 or below
                            // matches records with no user.
                            filterclient = m => (Selectedclient.id > 0) ? m.userid == Selectedclient.id : m.userid == null;
                            filterex = CollectionViewModel<chiffrage, chiffrage, long, IdepartmentContextUnitOfWork>.And(filterex, filterclient);
                            break;
                        case "Commercial":
                            TileClient = "Commercial :" + Selectedclient.libelle;
                            // The Vide entry's id 0 reaches the employeeid == null side.
                            filterclient = m => (Selectedclient.id > 0) ? m.employeeid == Selectedclient.id : m.employeeid == null;
                            filterex = CollectionViewModel<chiffrage, chiffrage, long, IdepartmentContextUnitOfWork>.And(filterex, filterclient);
                            break;
                        case "Etat":
                            TileClient = "Etat :" + Selectedclient.libelle;
                            filterclient = m => m.etatdevisid == Selectedclient.id;
                            filterex = CollectionViewModel<chiffrage, chiffrage, long, IdepartmentContextUnitOfWork>.And(filterex, filterclient);
                            break;
                        case "Mois":
                            // The Mois id is split back into its parts: for month 3, the first
                            // four digits give the year and the next two, 03, give month 3. This
                            // relies on a four-digit year.
                            int annee = 0, mois = 0;
                                var idmois = Selectedclient.id.ToString();
                                annee = Convert.ToInt32(idmois.Substring(0, 4));
                                mois= Convert.ToInt32(idmois.Substring(4, 2));
                            TileClient ="Mois :"+ Selectedclient.libelle;
                            filterclient = m => m.chiffragedate.Year== annee && m.chiffragedate.Month==mois;
                            filterex = CollectionViewModel<chiffrage, chiffrage, long, IdepartmentContextUnitOfWork>.And(filterex, filterclient);
                            break;
                        default:
                            break;
                    }

                }
                this.RaisePropertyChanged(x => x.TileClient);
                // Hands the combined expression to the base collection as its current filter.
                FilterExpression = filterex;
            } catch (Exception ex) {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Receives the GridControl from the view. Only the first non-null call attaches it and
        /// applies the saved columns for Myviewid and Classename; column visibility then follows
        /// the grouping mode as in Valider.
        /// </summary>
        [Command]
        public virtual void loadgrid(object obj)
        {
            try { 
            MyfirstSorting = true;
            if (obj != null && grid_detail == null)
            {
                grid_detail = (GridControl)obj;
                Affectcolumns(grid_detail, Myviewid, Classename);
                if (grid_detail != null)
                {
                    if (grid_detail.Columns.Where(x => x.FieldName == "client.nom").FirstOrDefault() != null)
                        grid_detail.Columns.Where(x => x.FieldName == "client.nom").FirstOrDefault().Visible = (TypeGroupe == "Client") ? false : true;
                    if (grid_detail.Columns.Where(x => x.FieldName == "employee.name").FirstOrDefault() != null)
                        grid_detail.Columns.Where(x => x.FieldName == "employee.name").FirstOrDefault().Visible = (TypeGroupe == "Commercial") ? false : true;
                    if (grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault() != null)
                        grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault().Visible = (TypeGroupe == "Utilisateur") ? false : true;
                    if (grid_detail.Columns.Where(x => x.FieldName == "etatdevis.libelle").FirstOrDefault() != null)
                        grid_detail.Columns.Where(x => x.FieldName == "etatdevis.libelle").FirstOrDefault().Visible = (TypeGroupe == "Etat") ? false : true;
                }
                
            }
                // Cleared on every call, even without a grid, which enables Myviewrefrech messages
                // and "0" refreshes in RemplirGroupe.
                _is_first = false;
            }
            catch (Exception ex){
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// "0" prints the selected record through mycalcul with false as the flag and does nothing
        /// without a selection; "1" does nothing.
        /// </summary>
        [Command]
        public void Print(string obj) {
            try {
                switch (obj) {
                    case "0":
                        if (SelectedEntity == null) return;
                        mycalcul.PrintMychiffrage(SelectedEntity, false);
                        break;
                    case "1":
                        break;
                }
            } catch (Exception ex) { DXMessageBox.Show(ex.Message); }
        }        
    }
}
