/*
 * Lists cavoir records in a grid and narrows them by an optional date range, by selected etats, by
 * a payment status index and by an optional grouping whose entries fill Listeclients. The
 * constructor picks a saved column view and a start date from the current user's rights, then
 * firststart (or OnLoaded, whichever runs first) maps Myafficheid to a grouping and calls
 * RemplirGroupe. RemplirGroupe queries the distinct keys inside the date range, builds
 * Listeclients and picks Selectedclient, whose setter calls Valider. Valider calls filtercavoir to
 * rebuild FilterExpression and toggles grid columns. loadgrid captures the grid once, and New,
 * Edit, Delete and Print act on the records it shows.
 */
using System.Collections.ObjectModel;
using DevExpress.Xpf.Grid;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.ViewModel;
using Galvalia.Common;
using Galvalia.departmentContextDataModel;
using System;
using System.Windows.Input;
using Galvalia.Model;
using System.Linq;
using Galvalia.Views;
using DataControlBase = DevExpress.Xpf.Grid.DataControlBase;
using DevExpress.Xpf.Editors;
using DevExpress.Mvvm.UI.Interactivity;
using Microsoft.EntityFrameworkCore;
using System.Windows;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Globalization;
using System.Resources;
using System.Linq.Expressions;
using Galvalia.Localization;

namespace Galvalia.ViewModels {
    /// <summary>
    /// Collection view model over cavoirs keyed by long; the base receives the cavoirs set selector
    /// and cavoir.GetfactureInfo as the query applied to it.
    /// </summary>
    public class cavoirCollectionViewModel : CollectionViewModel<Galvalia.Model.cavoir, long, IdepartmentContextUnitOfWork> {
        /// <summary>
        /// One-time guard shared by firststart and OnLoaded; once it is true, neither of them
        /// rebuilds the grouping again.
        /// </summary>
        bool _isloaded;

        /// <summary>
        /// Cache behind myusers; null until the getter first reads the users table.
        /// </summary>
        private ObservableCollection<user> _myusers;
        /// <summary>
        /// ViewModelSource.Create builds the DevExpress POCO proxy, which is what turns the
        /// [Command] methods into bindable commands, so instances should come from here rather than
        /// from the constructor.
        /// </summary>
        public static cavoirCollectionViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null) {
            return ViewModelSource.Create(() => new cavoirCollectionViewModel(unitOfWorkFactory));
        }
        public ICommand FilterCommand { get; set; }

        /// <summary>
        /// Entries of the current grouping; the meaning of each id depends on TypeGroupe (client
        /// id, user id, employee id, etat id or a packed year and month).
        /// </summary>
        ObservableCollection<mygroupeproduit> _Listeclients = new ObservableCollection<mygroupeproduit>();
        /// <summary>
        /// True until loadgrid first runs; while it is true, Myviewid changes do not send the
        /// "Myviewrefrech" message.
        /// </summary>
        bool _is_first = true;
        /// <summary>
        /// Gates both the master view reload in Refresh and the "Myviewrefrech" message in the
        /// Myviewid setter.
        /// </summary>
        bool refrechcolumns = true;

        /// <summary>
        /// When no factory is passed, the factory from UnitOfWorkSource.GetUnitOfWorkFactory() is
        /// used.
        /// </summary>
        protected cavoirCollectionViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
            : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.cavoirs, query => cavoir.GetfactureInfo(query)) {
            // Classename is the key under which master views are fetched, and loadgrid passes it
            // to Affectcolumns.
            Classename = "cavoirCollectionView";
            this.RaisePropertyChanged(x => x.Classename);
            // A view flagged isdefault wins, otherwise the first standard one; if neither exists,
            // or Lookupviews returns null, Myviewid stays 0.
            var defaultview = Lookupviews?.Where(x => x.isdefault).FirstOrDefault();
            if (defaultview != null) {
                Myviewid = defaultview.masterviewid;
            } else {
                var standardview = Lookupviews?.Where(x => x.standard).FirstOrDefault();
                if (standardview != null) {
                    Myviewid = standardview.masterviewid;
                    this.RaisePropertyChanged(x => x.Myviewid);
                }
            }
            // Both values come from the current user's rights: Myafficheid chooses the starting
            // grouping in firststart, and Myreculid is a count of days to look back.
            Myafficheid = mydbinit.CurrentUser.userdroit.modeblid;
            Myreculid = mydbinit.CurrentUser.userdroit.reculventeid;
            // With Myreculid 30, datedebut is now minus 30 days and keeps the current time of day;
            // with 0 or less it is January 1 of the current year at midnight.
            if (Myreculid > 0) {
                datedebut = DateTime.Now.AddDays(-Myreculid);
                this.RaisePropertyChanged(x => x.datedebut);
            } else {
                datedebut = new DateTime(DateTime.Now.Year, 1, 1);
                this.RaisePropertyChanged(x => x.datedebut);
            }
            // Running this in the constructor means the grouping and the first filter exist before
            // the view loads, so OnLoaded later finds _isloaded already set.
            firststart();
        }

        /// <summary>
        /// On the first call, any earlier selection is dropped, so the entry chosen by
        /// RemplirGroupe stands; on later calls the current selection is kept and reapplied.
        /// </summary>
        void firststart() {
            try {
                var pc = Selectedclient;
                if (!_isloaded) {
                    pc = null;
                }
                if (!_isloaded) {
                    _isloaded = true;
                    // Mapping: 1 is "Tous" (no grouping), 0 "Client", 2 "Utilisateur", 3
                    // "Commercial", 4 "Mois", 5 "Etat". Any other value leaves TypeGroupe as it
                    // was, so when it is still null, RemplirGroupe treats it as "Tous".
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
                    // RemplirGroupe sets Selectedclient, which runs Valider, and then calls
                    // Valider again itself, so the filter is already built before the Valider call
                    // below.
                    RemplirGroupe(TypeGroupe);
                   
                    Valider();
                }
                if (pc != null) {
                    Selectedclient = pc;
                }

                // Covers grouping with no selection; when Listeclients is empty this stays null,
                // and filtercavoir then empties the grid.
                if (IsGroup && Selectedclient == null) {
                    Selectedclient = Listeclients.FirstOrDefault();
                }
            } catch (Exception) {
            }
        }



        /// <summary>
        /// grid_detail is only set once loadgrid has run, so before that only the base assignment
        /// happens; after it, the grid is pointed directly at the new Entities.
        /// </summary>
        protected override void OnEntitiesAssigned(Func<Model.cavoir> getSelectedEntityCallback) {
            base.OnEntitiesAssigned(getSelectedEntityCallback);
            try {
                if (grid_detail != null) {
                    grid_detail.ItemsSource = this.Entities;
                    
                }
            } catch (Exception ex) {

            }

        }

        protected override void OnEntitiesLoaded(IdepartmentContextUnitOfWork unitOfWork, IEnumerable<Model.cavoir> entities) {
            base.OnEntitiesLoaded(unitOfWork, entities);


        }

        /// <summary>
        /// Current grouping name, compared as a plain string in RemplirGroupe, Valider,
        /// filtercavoir and loadgrid; only the six names handled in firststart have behaviour
        /// attached.
        /// </summary>
        public string TypeGroupe { get; set; }
        /// <summary>
        /// When true, filtercavoir adds a condition on Selectedclient and returns no rows at all
        /// while nothing is selected.
        /// </summary>
        public bool IsGroup { get; set; }

        public int TypefilterIndex { get; set; }

        /// <summary>
        /// The parameter comes either from a combo box item or from a plain string. The combo
        /// item's ToString carries a prefix with a non-breaking space before the colon, and that
        /// prefix is stripped so both forms compare equal.
        /// </summary>
        [Command]
        public void RemplirGroupe(object obj) {
            try {


                if (obj == null) {
                    TypeGroupe = "Tous";
                } else {
                    TypeGroupe = obj.ToString();
                }
                TypeGroupe = TypeGroupe.Replace("DevExpress.Xpf.Editors.ComboBoxEditItem\u00A0: ", "");
                if (obj == null || TypeGroupe == "Tous") {
                    IsGroup = false;
                    this.RaisePropertyChanged(x => x.IsGroup);
                    Valider();
                    return;
                } else {

                    // Reset through the property so the view is notified; a TypeGroupe with no
                    // case below keeps this empty list.
                    Listeclients = new ObservableCollection<mygroupeproduit>();

                    switch (TypeGroupe) {
                        case "Client":
                            {
                                // Client ids are taken from cavoirs whose date part lies inside
                                // whichever bounds are set. The clients are then ordered by solde
                                // descending, so the default selection is the client with the
                                // highest solde.
                                var distclt = mycontext.cavoirs.AsNoTracking().Where(x => true && (datedebut.HasValue ? x.cavoirdate.Date >= datedebut : true) && (datefin.HasValue ? x.cavoirdate.Date <= datefin : true)).Select(x => x.clientid).Distinct().ToList();
                                if (distclt != null) {
                                    var data = mycontext.clients.AsNoTracking().Where(x => distclt.Contains(x.clientid)).OrderByDescending(x => x.solde);
                                    // Writing the backing field does not notify the view, which is
                                    // why the change is raised by hand below.
                                    _Listeclients = new ObservableCollection<mygroupeproduit>();
                                    foreach (var t in data) {
                                        _Listeclients.Add(new mygroupeproduit() { id = t.clientid, libelle = t.nom });
                                    }
                                } else {
                                    _Listeclients.Clear();
                                }
                                this.RaisePropertyChanged(x => x.Listeclients);
                                Selectedclient = Listeclients.FirstOrDefault();
                                break;
                            }

                        case "Utilisateur": {
                                // Users come from the cached myusers list. The current user
                                // (mydbinit.userid) is always offered, even without cavoirs in
                                // range, and the list is ordered by id.
                                var mydata = mycontext.cavoirs.AsNoTracking().Where(x => x.userid != null && (datedebut.HasValue ? x.cavoirdate.Date >= datedebut : true) && (datefin.HasValue ? x.cavoirdate.Date <= datefin : true)).Select(x => x.userid).Distinct();
                                if (mydata != null) {

                                    _Listeclients = new ObservableCollection<mygroupeproduit>(myusers.Where(x => x.userid == mydbinit.userid || mydata.Contains(x.userid)).Select(x => new mygroupeproduit() { id = x.userid, libelle = x.login }).OrderBy(x => x.id));
                                } else {
                                    _Listeclients.Clear();
                                }
                                this.RaisePropertyChanged(x => x.Listeclients);
                                // The default is the current user. If that user is not in myusers
                                // this becomes null, the setter skips Valider, and the Valider
                                // call at the end of RemplirGroupe then empties the grid.
                                Selectedclient = Listeclients.Where(x => x.id == mydbinit.userid).FirstOrDefault();
                                break;
                            }

                        case "Commercial": {

                                // Employee ids are the distinct non-null employeeid values inside
                                // the date range, and the matching employees are ordered by id.
                                var mydata2 = mycontext.cavoirs.AsNoTracking().Where(x => x.employeeid != null && (datedebut.HasValue ? x.cavoirdate.Date >= datedebut : true) && (datefin.HasValue ? x.cavoirdate.Date <= datefin : true)).Select(x => x.employeeid).Distinct().ToList();
                                if (mydata2 != null) {
                                    _Listeclients = new ObservableCollection<mygroupeproduit>(mycontext.employees.Where(x => mydata2.Contains(x.employeeid)).Select(x => new mygroupeproduit() { id = x.employeeid, libelle = x.name }).OrderBy(x => x.id));
                                } else {
                                    _Listeclients.Clear();
                                }
                                // "Vide" with id 0 goes last. filtercavoir maps any id of 0 or
                                // less to cavoirs whose employeeid is null.
                                _Listeclients.Add(new mygroupeproduit() { id = 0, libelle = "Vide" });
                                this.RaisePropertyChanged(x => x.Listeclients);
                                Selectedclient = Listeclients.FirstOrDefault();
                                break;
                            }
                        case "Etat": {
                                // Etats ignore the date range: every etatfacture is offered, in
                                // stored order.
                                Listeclients = new ObservableCollection<mygroupeproduit>(etats.Select(x => new mygroupeproduit() { id = x.etatfactureid, libelle = x.libelle }));
                                this.RaisePropertyChanged(x => x.Listeclients);
                                Selectedclient = Listeclients.FirstOrDefault();
                                break;
                            }
                        case "Mois": {
                                // Cavoirs inside the range are grouped by year and month. The id
                                // packs both: year yyyy and month 3 give the digits yyyy followed
                                // by 03. Ordering by that id is therefore chronological, and the
                                // libelle is the current culture's month name followed by the
                                // year.
                                var gc = mycontext.cavoirs.AsNoTracking().Where(x => true && (datedebut.HasValue ? x.cavoirdate.Date >= datedebut : true) && (datefin.HasValue ? x.cavoirdate.Date <= datefin : true));
                                var gg = gc.GroupBy(x => new {
                                    Year = x.cavoirdate.Year,
                                    Month = x.cavoirdate.Month
                                });
                                var c = gg.Select(x => new {
                                    moisannee = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(x.Key.Month) + " " + x.Key.Year.ToString(),
                                    id = Convert.ToInt32(x.Key.Year.ToString() + x.Key.Month.ToString("00"))
                                }).ToList();
                                if (c != null) {
                                    _Listeclients = new ObservableCollection<mygroupeproduit>(c.Select(x => new mygroupeproduit() { id = x.id, libelle = x.moisannee }).OrderBy(x => x.id));
                                } else {
                                    _Listeclients.Clear();
                                }
                                this.RaisePropertyChanged(x => x.Listeclients);
                                // The entry whose packed id matches the current month is
                                // preferred; otherwise the earliest month is selected, or nothing
                                // when the list is empty.
                                var pds = Listeclients.Where(x => x.id == Convert.ToInt32(DateTime.Now.Year.ToString() + DateTime.Now.Month.ToString("00"))).FirstOrDefault();
                                if (pds != null) {
                                    Selectedclient = pds;
                                }
                                else {
                                    Selectedclient = Listeclients.FirstOrDefault();
                                }
                                break;
                            }

                        default:
                            break;
                    }
                    // Every grouping except "Tous" ends here with grouping on and the filter
                    // reapplied. Types without a case keep the empty list built above.
                    IsGroup = true;
                    this.RaisePropertyChanged(x => x.IsGroup);
                    Valider();
                    
                }
                
            } catch (Exception e) {
                // Query or conversion errors are shown to the user, and the grouping is left as
                // far as it got.
                DXMessageBox.Show(e.Message);
            }
        }



        /// <summary>
        /// Same one-time grouping setup as firststart. Whichever of the two runs first does the
        /// work, and the other only reapplies the selection.
        /// </summary>
        public override void OnLoaded() {
            // Once firststart has run in the constructor, this path only restores the previous
            // selection or falls back to the first entry.
            try {
                base.OnLoaded();
                var pc = Selectedclient;
                if (!_isloaded) {
                    pc = null ;
                }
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
                if (pc != null) {
                    Selectedclient = pc;
                }

                if (IsGroup && Selectedclient == null) {
                    Selectedclient = Listeclients.FirstOrDefault();
                }
            } catch (Exception) {
            }
        }






         /// <summary>
         /// All users are loaded once without tracking and reused afterwards, so users added later
         /// appear only after the setter replaces the cache; a failed query returns null.
         /// </summary>
         public ObservableCollection<Galvalia.Model.user> myusers {
            get {
                try {
                    if (_myusers == null) {
                        _myusers = new ObservableCollection<Galvalia.Model.user>(mycontext.users.AsNoTracking());
                    }
                    return _myusers;
                } catch (Exception) {
                }
                return null;
            }
            set {
                _myusers = value;
                this.RaisePropertyChanged(x => x.myusers);
            }
        }




        /// <summary>
        /// The setter notifies the view. RemplirGroupe sometimes writes _Listeclients directly and
        /// then raises the change itself.
        /// </summary>
        public ObservableCollection<Galvalia.Model.mygroupeproduit> Listeclients {
            get {
                try {
                    return _Listeclients;
                } catch (Exception) {
                }
                return null;
            }
            set {
                _Listeclients = value;
                this.RaisePropertyChanged(x => x.Listeclients);
            }
        }

        



        mygroupeproduit mySelectedclient;

        /// <summary>
        /// Assigning the current value does nothing. A non-null value reapplies the filter through
        /// Valider before the change is raised, while null is only stored and leaves the current
        /// filter in place.
        /// </summary>
        public mygroupeproduit Selectedclient {
            get { return mySelectedclient; }
            set {
                if (mySelectedclient == value)
                    return;
                mySelectedclient = value;
                if (mySelectedclient != null) {
                    Valider();
                }

                this.RaisePropertyChanged(x => x.Selectedclient);

            }
        }

        private ObservableCollection<etatfacture> _etats;


        /// <summary>
        /// Loaded once from etatfactures and then reused; filtercavoir compares the number of
        /// selected etats with this count to decide whether the etat condition applies.
        /// </summary>
        public ObservableCollection<etatfacture> etats {
            get {
                try {
                    if (_etats == null) {
                        _etats = new ObservableCollection<Model.etatfacture>(mycontext.etatfactures);
                    }
                    return _etats;

                } catch (Exception) {

                }

                return null;


            }
            set {
                _etats = value;
                this.RaisePropertyChanged(x => x.etats);
            }
        }





        public string TileClient { get; set; }
        protected override void OnInitializeInRuntime() {
            base.OnInitializeInRuntime();
        }
        /// <summary>
        /// The new cavoirViewModel gets no primary key, and its key is "cavoirViewNew" followed by
        /// today's long date string. ParentViewModel links it back to this list.
        /// </summary>
        public override void New() {
            try {
                var info = new ViewModelInitInfo() {
                    UnitOfWorkPolicy = UnitOfWorkPolicy.Default,
                    IsSharedTreeRoot = false,
                    UnitOfWorkFactory = null
                };
                string viewModelKey = $"cavoirViewNew" + DateTime.Now.ToLongDateString();

                var cavoirviewmodel = cavoirViewModel.Create(null, info,viewModelKey);
                cavoirviewmodel.ParentViewModel = this;

                // mydbinit.saisiegridrow chooses the host view. cavoirwindowView also takes the
                // view model in its constructor, while cavoirView receives it only as its
                // DataContext.
                if (mydbinit.saisiegridrow) {
                    DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new cavoirwindowView(cavoirviewmodel) { DataContext = cavoirviewmodel }, "Nouveau Avoir Client", viewModelKey));
                } else {
                    DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new cavoirView() { DataContext = cavoirviewmodel }, "Nouveau Avoir Client", viewModelKey));
                }

            } catch (Exception e) {
                DXMessageBox.Show(e.Message);
            }
        }
        /// <summary>
        /// The key "cavoir" plus the id ties the tab to one record, and the tab title shows
        /// cavoirnumero; a null entity is ignored.
        /// </summary>
        public override void Edit(Galvalia.Model.cavoir projectionEntity) {
            try {
                if (projectionEntity != null) {

                    var info = new ViewModelInitInfo() {
                        UnitOfWorkPolicy = UnitOfWorkPolicy.Default,
                        PrimaryKey = projectionEntity.cavoirid,
                        IsSharedTreeRoot = false,
                        UnitOfWorkFactory = null

                    };
                    string viewModelKey = $"cavoir {projectionEntity.cavoirid}";

                    var cavoirviewmodel = cavoirViewModel.Create(null, info, viewModelKey);
                    cavoirviewmodel.ParentViewModel = this;


                    if (mydbinit.saisiegridrow) {
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new cavoirwindowView(cavoirviewmodel) { DataContext = cavoirviewmodel }, $"Avoir CLient {projectionEntity.cavoirnumero}", viewModelKey));
                    } else {
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new cavoirView() { DataContext = cavoirviewmodel }, $"Avoir CLient {projectionEntity.cavoirnumero}", viewModelKey));
                    }
                }
            } catch (Exception e) {
                DXMessageBox.Show(e.Message);
            }
        }
        /// <summary>
        /// The checks run in a fixed order: a null entity, then the "deletedocvente" right, then
        /// linked creglements, then the user's confirmation. A creglement with the same clientid,
        /// typeid 0 and documentavid equal to this cavoirid blocks the deletion.
        /// </summary>
        public override void Delete(Galvalia.Model.cavoir projectionEntity) {
            try {
                if (projectionEntity == null) {
                    return;
                }
                if (!mydbinit.verifdroitbyname("deletedocvente")) {
                    DXMessageBox.Show("Suppression non autorisé");
                    return;
                }

                var dx = mycontext.creglements.Where(x =>x.clientid==projectionEntity.clientid &&x.typeid==0 && x.documentavid == projectionEntity.cavoirid).FirstOrDefault();
                if (dx != null) {
                    MessageBox.Show("Suppression impossible ,des reglements affectés à cet Avoir", "Information");
                    return;
                }


                if (DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
                    return;

                // The removal runs in a separate departmentContext, which is disposed afterwards,
                // not in the view model's own unit of work; the base is then told of the deletion
                // and the entities are reloaded.
                using (var context = new departmentContext()) {
                    try {
                        context.cavoirs.Remove(projectionEntity);
                        context.SaveChanges();
                    } catch (Exception e) {
                        DXMessageBox.Show(e.Message);
                    }
                }

                OnEntityDeleted(projectionEntity.cavoirid, projectionEntity);
                LoadEntities(true);
            } catch (Exception e) {
                DXMessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// The group list is rebuilt first, since it depends on the dates, and that rebuild also
        /// reapplies the filter. The base refresh follows, then the master views are re-read and
        /// Myviewid is restored, which sends "Myviewrefrech" once loadgrid has run.
        /// </summary>
        public override void Refresh() {
            RemplirGroupe(TypeGroupe);
            base.Refresh();
            if (refrechcolumns) {
                var oldview = Myviewid;
                _view = mydbinit.GetListMasterview("cavoirCollectionView", mycontext);
                this.RaisePropertyChanged(x => x.Lookupviews);
                Myviewid = oldview;
                this.RaisePropertyChanged(x => x.Myviewid);
            }
        }

        /// <summary>
        /// Set by loadgrid from the command parameter. Valider, OnEntitiesAssigned and Print depend
        /// on it, and Print reads it without a null check.
        /// </summary>
        public GridControl grid_detail { get; set; }
        int _Myviewid;
        /// <summary>
        /// The change is always raised, but the refresh message is only sent after the grid has
        /// been captured and while refrechcolumns is set.
        /// </summary>
        public int Myviewid {
            get { return _Myviewid; }
            set {
                _Myviewid = value;
                this.RaisePropertyChanged(x => x.Myviewid);
                if (!_is_first && refrechcolumns) {
                    Messenger.Default.Send("Myviewrefrech");
                }
            }
        }
        private masterview _Selectedview;

        public masterview Selectedview {
            get { return _Selectedview; }
            set {
                _Selectedview = value;
                this.RaisePropertyChanged(x => x.Selectedview);
            }
        }
        private List<masterview> _view;
        /// <summary>
        /// Every read re-queries GetListMasterview and overwrites _view; on an exception it returns
        /// null, which the constructor's ?. tolerates.
        /// </summary>
        public List<masterview> Lookupviews {
            get {
                try {
                    _view = mydbinit.GetListMasterview("cavoirCollectionView", mycontext);
                    return _view;
                } catch (Exception) {

                }
                return null;
            }
            set {
                _view = value;
                this.RaisePropertyChanged(x => x.Lookupviews);
            }
        }










        /// <summary>
        /// Clears both dates, the status and etat tiles and the selected etats, and sets
        /// indexstatus to 0 (no payment condition). It only calls Valider, so Listeclients keeps
        /// the entries computed for the old dates until ValiderDate or Refresh runs.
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
            } catch (Exception ex) {

            }
        }


        /// <summary>
        /// Setting ISOPEN to false and raising the change closes the bound popup. The column that
        /// would repeat the current grouping is then hidden: grouping by "Client" hides
        /// "client.nom", because every row then shares one client.
        /// </summary>
        [Command]
        public void Valider() {
            try {
                ISOPEN = false;
                this.RaisePropertyChanged(x => x.ISOPEN);
                filtercavoir();
                if (grid_detail != null) {
                    if (grid_detail.Columns.Where(x => x.FieldName == "client.nom").FirstOrDefault() != null)
                        grid_detail.Columns.Where(x => x.FieldName == "client.nom").FirstOrDefault().Visible = this.TypeGroupe != "Client";
                    if (grid_detail.Columns.Where(x => x.FieldName == "employee.name").FirstOrDefault() != null)
                        grid_detail.Columns.Where(x => x.FieldName == "employee.name").FirstOrDefault().Visible = this.TypeGroupe != "Commercial";
                    if (grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault() != null)
                        grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault().Visible = this.TypeGroupe != "Utilisateur";
                    if (grid_detail.Columns.Where(x => x.FieldName == "etatfacture.libelle").FirstOrDefault() != null)
                        grid_detail.Columns.Where(x => x.FieldName == "etatfacture.libelle").FirstOrDefault().Visible = this.TypeGroupe != "Etat";
                }

                // Tilefiltre joins the group, date, etat and status texts left by filtercavoir;
                // any of them may be empty.
                Tilefiltre = "Filtre     " + TileClient + "    " + MycurrentFilterDate + "   " + Tileetat + "         " + Tilestatus;
                this.RaisePropertyChanged(x => x.Tilefiltre);
            } catch (Exception ex) {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The group lists depend on the date range, so a date change rebuilds them; RemplirGroupe
        /// then ends by calling Valider.
        /// </summary>
        [Command]
        public void ValiderDate() {
            try {
                RemplirGroupe(TypeGroupe);
            } catch (Exception ex) {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// FilterExpression is built from up to three parts, a status and etat part, a date part
        /// and a group part, and the parts are joined with And.
        /// </summary>
        void filtercavoir() {
            try {
                // While grouped with nothing selected, the list is emptied.
                if (IsGroup && Selectedclient == null) {
                    TileClient = ""; this.RaisePropertyChanged(x => x.TileClient); FilterExpression = m => false;
                    return;
                }

                Expression<Func<Model.cavoir, bool>> filterdatefin = null;
                Expression<Func<Model.cavoir, bool>> filterdata = null;

                MycurrentFilterDate = "";
                var info=CultureInfo.CurrentCulture;

                var distetatid = new List<int>();
                if (Selectedetats != null) {
                    foreach (etatfacture t in Selectedetats) {
                        distetatid.Add(t.etatfactureid);
                    }
                }

                bool isetat = true;
                // Selecting no etat, or all of them, means no etat condition: with 3 etats and 3
                // selected, isetat is false and every etat passes.
                if (distetatid.Count == 0 || distetatid.Count == etats.Count) {
                    isetat = false;
                }

                if (isetat) {
                    Tileetat = "Etat :";
                    foreach (var t in etats.Where(x => distetatid.Contains(x.etatfactureid))) {
                        Tileetat = Tileetat +" "+t.libelle;
                    }
                    this.RaisePropertyChanged(x => x.Tileetat);
                } else {
                    Tileetat = "";
                    this.RaisePropertyChanged(x => x.Tileetat);
                }

                // indexstatus 0 adds no payment condition, 1 keeps netapayer == 0, 2 keeps acompte
                // strictly between 0 and totalttc, and 3 keeps netapayer > 0. Any other value
                // leaves filterdata null.
                switch (indexstatus) {
                    case 0:
                        filterdata = m => isetat ? distetatid.Contains(m.etatfactureid) : true ;
                        break;

                    case 1:
                        filterdata = m => (isetat ? distetatid.Contains(m.etatfactureid) : true) && m.netapayer == 0;
                        break;

                    case 2:
                        filterdata = m => (isetat ? distetatid.Contains(m.etatfactureid) : true) && m.acompte > 0 && m.acompte < m.totalttc;
                        break;

                    case 3:
                        filterdata = m => (isetat ? distetatid.Contains(m.etatfactureid) : true) && m.netapayer > 0;
                        break;

                    default:
                        break;
                }

                // Both bounds are inclusive and compare date parts only, so a datedebut carrying a
                // time of day still includes the whole first day.
                if (datedebut != null && datefin != null) {
                    filterdatefin = m => (m.cavoirdate.Date >= Convert.ToDateTime(datedebut).Date && m.cavoirdate.Date <= Convert.ToDateTime(datefin).Date);
                    MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString() + " AU :" + Convert.ToDateTime(datefin).ToShortDateString();
                } else if (datedebut != null) {
                    filterdatefin = m => (m.cavoirdate.Date >= Convert.ToDateTime(datedebut).Date);
                    MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString();
                } else if (datefin != null) {
                    filterdatefin = m => (m.cavoirdate.Date <= Convert.ToDateTime(datefin).Date);
                    MycurrentFilterDate = "Date  AU :" + Convert.ToDateTime(datefin).ToShortDateString();
                }

                Expression<Func<Model.cavoir, bool>> bFilter = null;

                if (filterdata != null && filterdatefin != null) {
                    bFilter = And(filterdatefin, filterdata);
                } else if (filterdata != null) {
                    bFilter = filterdata;
                } else if (filterdatefin != null) {
                    bFilter = filterdatefin;
                }


                // The group conditions read Selectedclient through this when the expression is
                // evaluated, whereas the "Mois" case captures annee and mois as locals at build
                // time.
                TileClient = "";
                if (IsGroup) {

                    Expression<Func<Model.cavoir, bool>> testexpression = null;
                    switch (TypeGroupe) {
                        case "Client":
                            TileClient = "Client :" + Selectedclient.libelle;
                            testexpression = m => m.clientid == Selectedclient.id;
                            bFilter = And(bFilter, testexpression);
                            break;
                        case "Utilisateur":
                            TileClient = "User :" + Selectedclient.libelle;
                            // An id of 0 or less selects cavoirs whose userid is null; otherwise
                            // userid must equal the id.
                            testexpression = m => Selectedclient.id>0? m.userid == Selectedclient.id : m.userid==null;
                            bFilter = And(bFilter, testexpression);
                            break;
                        case "Commercial":
                            TileClient = "Commercial :" + Selectedclient.libelle;
                            testexpression = m => Selectedclient.id > 0 ? m.employeeid == Selectedclient.id : m.employeeid==null;
                            bFilter = And(bFilter, testexpression);
                            break;
                        case "Etat":
                            TileClient = "Etat :" + Selectedclient.libelle;
                            testexpression = m => m.etatfactureid == Selectedclient.id;
                            bFilter = And(bFilter, testexpression);
                            break;
                        case "Mois":
                            int annee = 0;
                            int mois = 0;
                            // The packed id is split as text: the first four digits give the year
                            // and the next two the month, so yyyy followed by 03 becomes that year
                            // and month 3.
                            var idmois = Selectedclient.id.ToString();
                            annee = Convert.ToInt32(idmois.Substring(0, 4));
                            mois = Convert.ToInt32(idmois.Substring(4, 2));
                            TileClient = "Mois :" + Selectedclient.libelle;
                            testexpression = m => m.cavoirdate.Year == annee && m.cavoirdate.Month == mois;
                            bFilter = And(bFilter, testexpression);
                            break;
                        default:
                            break;
                    }

                }
                this.RaisePropertyChanged(x => x.TileClient);


                FilterExpression = bFilter;

            } catch (Exception ex) {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The grid is captured only once; later calls with another grid are ignored. The saved
        /// layout for Myviewid is applied through Affectcolumns before columns are hidden, and
        /// _is_first is cleared even when obj is null.
        /// </summary>
        [Command]
        public virtual void loadgrid(object obj) {
            try {
                MyfirstSorting = true;
                if (obj != null && grid_detail == null) {
                    grid_detail = (GridControl)obj;
                    Affectcolumns(grid_detail, Myviewid,Classename  );
                  
                    if (grid_detail != null) {
                        if (grid_detail.Columns.Where(x => x.FieldName == "client.nom").FirstOrDefault() != null)
                            grid_detail.Columns.Where(x => x.FieldName == "client.nom").FirstOrDefault().Visible = this.TypeGroupe != "Client";
                        if (grid_detail.Columns.Where(x => x.FieldName == "employee.name").FirstOrDefault() != null)
                            grid_detail.Columns.Where(x => x.FieldName == "employee.name").FirstOrDefault().Visible = this.TypeGroupe != "Commercial";
                        if (grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault() != null)
                            grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault().Visible = this.TypeGroupe != "Utilisateur";
                        if (grid_detail.Columns.Where(x => x.FieldName == "etatfacture.libelle").FirstOrDefault() != null)
                            grid_detail.Columns.Where(x => x.FieldName == "etatfacture.libelle").FirstOrDefault().Visible = this.TypeGroupe != "Etat";
                    }

                }
                _is_first = false;
            } catch (Exception ex) {
                DXMessageBox.Show(ex.Message);
            }
        }

   

        /// <summary>
        /// "0" prints the selected cavoir. "1" prints several, and "2" and "3" print a list with
        /// the period text, differing only in the last flag. If more than one row is selected, the
        /// selected rows are used, otherwise the visible rows.
        /// </summary>
        [Command]
        public void Print(string obj) {
            try {
                var datefiltre = "";
                switch (obj) {
                    case "0":
                        if (SelectedEntity != null) {
                            mycalcul.PrintMycavoir(SelectedEntity,false,false);
                        }
                        break;
                    case "1":
                        // With only datedebut the text is "Periode DU :" and the date; with only
                        // datefin it is " AU :" and the date, including the leading space.
                        if (datedebut != null) {
                            datefiltre += "Periode DU : " + datedebut.Value.ToShortDateString();
                        }
                        if (datefin != null) {
                            datefiltre += " AU : " + datefin.Value.ToShortDateString();
                        }
                        if (grid_detail.SelectedItems != null && grid_detail.SelectedItems.Count > 1) {
                            mycalcul.PrintMycavoirmultiple(new ObservableCollection<Galvalia.Model.cavoir>((grid_detail.SelectedItems as ObservableCollection<object>).Select(x => (x as Galvalia.Model.cavoir)).ToList()));
                        }
                        else {
                          mycalcul.PrintMycavoirmultiple(new ObservableCollection<Galvalia.Model.cavoir>((grid_detail.VisibleItems as ObservableCollection<object>).Select(x => (x as Galvalia.Model.cavoir)).ToList()));
                        }

                        break;
                    case "2":
                        if (datedebut != null) {
                            datefiltre += "Periode DU : " + datedebut.Value.ToShortDateString();
                        }
                        if (datefin != null) {
                            datefiltre += " AU : " + datefin.Value.ToShortDateString();
                        }
                        if (grid_detail.SelectedItems != null && grid_detail.SelectedItems.Count > 1) {
                            mycalcul.PrintMycavoirliste(new ObservableCollection<Galvalia.Model.cavoir>((grid_detail.SelectedItems as ObservableCollection<object>).Select(x => (x as Galvalia.Model.cavoir)).ToList()), datefiltre, false);
                        } else {
                            mycalcul.PrintMycavoirliste(new ObservableCollection<Galvalia.Model.cavoir>((grid_detail.VisibleItems as ObservableCollection<object>).Select(x => (x as Galvalia.Model.cavoir)).ToList()), datefiltre, false);
                        }
                        break;
                    case "3":
                        if (datedebut != null) {
                            datefiltre += "Periode DU : " + datedebut.Value.ToShortDateString();
                        }
                        if (datefin != null) {
                            datefiltre += " AU : " + datefin.Value.ToShortDateString();
                        }
                        if (grid_detail.SelectedItems != null && grid_detail.SelectedItems.Count > 1) {
                            mycalcul.PrintMycavoirliste(new ObservableCollection<Galvalia.Model.cavoir>((grid_detail.SelectedItems as ObservableCollection<object>).Select(x => (x as Galvalia.Model.cavoir)).ToList()), datefiltre,true);
                        } else {
                            mycalcul.PrintMycavoirliste(new ObservableCollection<Galvalia.Model.cavoir>((grid_detail.VisibleItems as ObservableCollection<object>).Select(x => (x as Galvalia.Model.cavoir)).ToList()), datefiltre, true);
                        }
                        break;
                    default:
                        break;
                }


            } catch (Exception ex) {
                DXMessageBox.Show(ex.Message);
            }
        }

    }
}
