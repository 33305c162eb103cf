/*
 * Lists cbr documents in a grid and narrows them by date range, selected states, a payment status
 * index and an optional grouping by client, user, employee, state or month. The constructor and
 * OnLoaded choose the grouping from the current user's rights. RemplirGroupe then fills the group
 * list for the current date range and picks an entry. Each selection change or validation runs
 * Valider, which rebuilds FilterExpression in filtercbr and hides the grid column that the chosen
 * group already fixes. The grid arrives through loadgrid and is kept for column visibility, item
 * binding and printing, while New, Edit and Delete open or remove documents.
 */
using Galvalia.Common;
using Galvalia.Model;
using Galvalia.Services;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Grid;
using Microsoft.EntityFrameworkCore;
using Microsoft.Web.WebView2.Wpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics.Metrics;
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.ConstrainedExecution;
using System.Security.Policy;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Galvalia.ViewModels {
    /// <summary>
    /// This class supplements the view model by implementing all associated navigation, editing and removal commands.
    /// </summary>
    public class cbrCollectionViewModel : CollectionViewModel<cbr, long, departmentContextDataModel.IdepartmentContextUnitOfWork> {
        /// <summary>
        /// Guards the one-time grouping setup shared by firststart and OnLoaded; whichever runs
        /// first sets it, and the other then only restores or defaults the selection.
        /// </summary>
        private bool _isloaded = false;
        private ObservableCollection<user> _myusers;

        /// <summary>
        /// Backing list of group entries offered for selection; RemplirGroupe sometimes replaces it
        /// through the field and raises the change notification itself.
        /// </summary>
        private ObservableCollection<mygroupeproduit> _Listeclients = new ObservableCollection<mygroupeproduit>();
        /// <summary>
        /// Backing field of Selectedclient, compared by reference in its setter.
        /// </summary>
        private mygroupeproduit mySelectedclient;
        /// <summary>
        /// Stays true until loadgrid has run, so view id changes made during construction do not
        /// send the view refresh message.
        /// </summary>
        private bool _is_first = true;
        /// <summary>
        /// Gates both the view list reload in Refresh and the message sent from the Myviewid
        /// setter.
        /// </summary>
        private bool refrechcolumns = true;

        private ObservableCollection<etatbl> _etats;
        private int _Myviewid;

        masterview _Selectedview;

        /// <summary>
        /// Cached saved grid views for this collection; every Lookupviews read and every Refresh
        /// refills it.
        /// </summary>
        private List<masterview> _view;

        /// <summary>
        /// Builds the instance through ViewModelSource so the POCO infrastructure can generate the
        /// [Command] methods as commands; a null factory falls back in the constructor to the
        /// department context's default factory.
        /// </summary>
        public static cbrCollectionViewModel Create(IUnitOfWorkFactory<departmentContextDataModel.IdepartmentContextUnitOfWork> unitOfWorkFactory = null) {
            return ViewModelSource.Create(() => new cbrCollectionViewModel(unitOfWorkFactory));
        }

        public ICommand FilterCommand { get; set; }
        /// <summary>
        /// Creates a new instance of cbrCollectionViewModel class.
        /// This constructor is declared protected to avoid undesired instantiation of the cbrCollectionViewModel type without the use of the static Create method.
        /// Do not remove this constructor, as it is used by the POCO view model infrastructure.
        /// </summary>
        protected cbrCollectionViewModel(IUnitOfWorkFactory<departmentContextDataModel.IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
            : base((unitOfWorkFactory ?? departmentContextDataModel.UnitOfWorkSource.GetUnitOfWorkFactory()), x => x.cbrs, x => cbr.GetblInfo(x)) {
            // The same name keys the saved column layout that loadgrid applies through
            // Affectcolumns.
            Classename = "cbrCollectionView";
            this.RaisePropertyChanged(x => x.Classename);

            // A view flagged isdefault wins, and the first standard view is used only when none
            // exists; with neither, Myviewid stays 0. Because _is_first is still true here, the
            // setter sends no refresh message.
            masterview defaultview = Lookupviews?.Where(x => x.isdefault == true).FirstOrDefault();
            if (defaultview != null) {
                Myviewid = defaultview.masterviewid;

            } else {
                masterview standardview = Lookupviews?.Where(x => x.standard == true).FirstOrDefault();
                if (standardview != null) {
                    Myviewid = standardview.masterviewid;
                    this.RaisePropertyChanged(x => x.Myviewid);
                }
            }

            // Both the grouping mode and the look-back period come from the current user's rights.
            Myafficheid = mydbinit.CurrentUser.userdroit.modeblid;
            Myreculid = mydbinit.CurrentUser.userdroit.reculventeid;
            // A positive look-back starts the range that many days before now, e.g. 30 gives today
            // minus 30 days; zero or a negative value starts on January 1 of the current year.
            // datefin stays unset, so the range has no upper bound.
            if (Myreculid > 0) {
                datedebut = DateTime.Now.AddDays(-Myreculid);
                this.RaisePropertyChanged(x => x.datedebut);    //Front-end
            } else {
                datedebut = new DateTime(DateTime.Now.Year, 1, 1);
                this.RaisePropertyChanged(x => x.datedebut);    //Front-end
            }

            // Runs the grouping setup at once, so the list is already filtered before the view
            // loads.
            firststart();
        }

        /// <summary>
        /// On premier appel
        /// </summary>
        private void firststart() {
            try {
                // On the first pass the current selection is dropped, so the entry chosen by
                // RemplirGroupe stands; on later passes it is restored below.
                mygroupeproduit? mycl = Selectedclient;
                if (_isloaded == false) {
                    mycl = null;
                }
                if (_isloaded == false) {
                    _isloaded = true;

                    // Maps the user's mode to a group name; a mode matching none of these leaves
                    // TypeGroupe unset, and RemplirGroupe treats that null as "Tous", meaning no
                    // grouping.
                    if (Myafficheid == (int)mymodebls.Tous) {       //Tous les BRs
                        IsGroup = false;
                        TypeGroupe = "Tous";
                    } else if (Myafficheid == (int)mymodebls.Client) {       //Client
                        IsGroup = true;
                        TypeGroupe = "Client";
                    } else if (Myafficheid == (int)mymodebls.Utilisateur) {       //User
                        IsGroup = true;
                        TypeGroupe = "Utilisateur";
                    } else if (Myafficheid == (int)mymodebls.Commercial) {       //Commercial
                        IsGroup = true;
                        TypeGroupe = "Commercial";
                    } else if (Myafficheid == (int)mymodebls.Moisannee) {       //Moisannee
                        IsGroup = true;
                        TypeGroupe = "Mois";
                    } else if (Myafficheid == (int)mymodebls.Etat) {       //Etat
                        IsGroup = true;
                        TypeGroupe = "Etat";
                    }
                    this.RaisePropertyChanged(x => x.TypeGroupe);
                    // RemplirGroupe fills and selects a group entry and already calls Valider; the
                    // following Valider applies the filter once more with the settled state.
                    RemplirGroupe(TypeGroupe);
                    Valider();
                }
                if (mycl != null) {
                    Selectedclient = mycl;
                }
                // In grouped mode an empty selection makes filtercbr show nothing, so the first
                // entry is picked when the list has one.
                if (IsGroup && Selectedclient == null) {
                    Selectedclient = Listeclients.FirstOrDefault();
                }
            } catch (Exception ex) {
            }
        }
        /// <summary>
        /// Whenever the base class assigns a new Entities collection, the captured grid is rebound
        /// to it; before loadgrid has run there is no grid and nothing changes.
        /// </summary>
        protected override void OnEntitiesAssigned(Func<cbr> getSelectedEntityCallback) {
            base.OnEntitiesAssigned(getSelectedEntityCallback);
            try {
                if (grid_detail != null) {
                    grid_detail.ItemsSource = Entities;
                }
            } catch (Exception ex) {
            }
        }
        protected override void OnEntitiesLoaded(departmentContextDataModel.IdepartmentContextUnitOfWork unitOfWork, IEnumerable<cbr> entities) {
            base.OnEntitiesLoaded(unitOfWork, entities);

        }

        /// <summary>
        /// Holds one of "Tous", "Client", "Utilisateur", "Commercial", "Mois" or "Etat"; Valider,
        /// filtercbr, loadgrid and RemplirGroupe all switch on these exact strings.
        /// </summary>
        public string TypeGroupe { get; set; }
        /// <summary>
        /// When true, filtercbr restricts the list to documents of the selected group entry.
        /// </summary>
        public bool IsGroup { get; set; }

        public int TypefilterIndex { get; set; } = 0;
        /// <summary>
        /// Rebuilds the group entries for the grouping named by obj within the current datedebut
        /// and datefin range, selects an initial entry, then refilters through Valider. Callers
        /// pass either a plain string or an editor item whose text carries a prefix.
        /// </summary>
        [Command()]
        public void RemplirGroupe(object obj) {
            try {
                if (obj == null) {
                    TypeGroupe = "Tous";
                } else {
                    TypeGroupe = obj.ToString();
                }
                // Strips the prefix that a DevExpress ComboBoxEditItem puts before its content in
                // ToString, including the non-breaking space before the colon, so an item picked
                // in the editor yields the bare group name.
                TypeGroupe = TypeGroupe.Replace("DevExpress.Xpf.Editors.ComboBoxEditItem\u00A0: ", "");
                // "Tous" switches grouping off without touching the group list, so the old entries
                // and selection remain but filtercbr ignores them.
                if (obj == null || TypeGroupe == "Tous") {
                    IsGroup = false;
                    this.RaisePropertyChanged(x => x.IsGroup);
                    Valider();
                } else {
                    // An unrecognized name falls to the default case, leaving this empty list
                    // while grouping is still switched on below.
                    Listeclients = new ObservableCollection<mygroupeproduit>();
                    switch (TypeGroupe) {
                        case "Client":
                            // Only clients that have a document in the date range are offered;
                            // each bound is skipped when it is unset.
                            List<long> distclt = mycontext.cbrs.AsNoTracking().Where(x => true
                            && (datedebut.HasValue ? x.cbrdate.Date >= datedebut : true)
                            && (datefin.HasValue ? x.cbrdate.Date <= datefin : true)
                            ).Select(x => x.clientid
                            ).Distinct().ToList();
                            if (distclt != null) {
                                // Clients are ordered by descending solde, so the entry selected
                                // below is the client with the highest solde.
                                var myclients = mycontext.clients.AsNoTracking().Where(x => distclt.Contains(x.clientid)).OrderByDescending(x => x.solde);
                                _Listeclients = new ObservableCollection<mygroupeproduit>();
                                foreach (var item in myclients) {
                                    _Listeclients.Add(new mygroupeproduit {
                                        id = item.clientid,
                                        libelle = item.nom
                                    });
                                }
                            } else {
                                _Listeclients.Clear();
                            }
                            this.RaisePropertyChanged(x => x.Listeclients);
                            // Assigning Selectedclient runs Valider when the entry is not null, so
                            // the filter is applied once here before the final Valider.
                            Selectedclient = Listeclients.FirstOrDefault();
                            break;
                        case "Utilisateur":
                            // Distinct non-null user ids with a document in the range; the query
                            // stays unexecuted and is used for Contains inside the in-memory
                            // filter over myusers.
                            var mydata = mycontext.cbrs.AsNoTracking().Where(x => x.userid != null
                            && (datedebut.HasValue ? x.cbrdate.Date >= datedebut : true)
                            && (datefin.HasValue ? x.cbrdate.Date <= datefin : true)
                            ).Select(x => x.userid
                            ).Distinct();
                            if (mydata != null) {
                                // The current user is listed whenever present in myusers, even
                                // with no documents in the range, and becomes the selection;
                                // entries are ordered by user id.
                                _Listeclients = new ObservableCollection<mygroupeproduit>(myusers.Where(x => x.userid == mydbinit.userid || mydata.Contains(x.userid))
                                    .Select(x => new mygroupeproduit {
                                        id = x.userid,
                                        libelle = x.login
                                    }).OrderBy(x => x.id));
                            } else {
                                _Listeclients.Clear();
                            }

                            this.RaisePropertyChanged(x => x.Listeclients);
                            Selectedclient = Listeclients.Where(x => x.id == mydbinit.userid).FirstOrDefault();
                            break;
                        case "Commercial":
                            var mydata2 = mycontext.cbrs.AsNoTracking().Where(x => x.employeeid != null
                            && (datedebut.HasValue ? x.cbrdate.Date >= datedebut : true)
                            && (datefin.HasValue ? x.cbrdate.Date <= datefin : true)
                            ).Select(x => x.employeeid
                            ).Distinct().ToList();
                            if (mydata2 != null) {
                                _Listeclients = new ObservableCollection<mygroupeproduit>(mycontext.employees.Where(x => mydata2.Contains(x.employeeid))
                                    .Select(x => new mygroupeproduit {
                                        id = x.employeeid,
                                        libelle = x.name
                                    }).OrderBy(x => x.id));
                            } else {
                                _Listeclients.Clear();
                            }
                            // A "Vide" entry with id 0 is appended after the ordered employees,
                            // and filtercbr maps id 0 to documents without an employee; when no
                            // employee matches, it is the only entry and gets selected.
                            _Listeclients.Add(new mygroupeproduit {
                                id = 0,
                                libelle = "Vide"
                            });
                            this.RaisePropertyChanged(x => x.Listeclients);
                            Selectedclient = Listeclients.FirstOrDefault();
                            break;
                        case "Etat":
                            // Every state is offered, whatever the date range, in the order of
                            // etats.
                            Listeclients = new ObservableCollection<mygroupeproduit>(etats.Select(x => new mygroupeproduit { id = x.etatblid, libelle = x.libelle }));
                            this.RaisePropertyChanged(x => x.Listeclients);
                            Selectedclient = Listeclients.FirstOrDefault();
                            break;
                        case "Mois":
                            var gc = mycontext.cbrs.AsNoTracking().Where(x => true
                            && (datedebut.HasValue ? x.cbrdate.Date >= datedebut : true)
                            && (datefin.HasValue ? x.cbrdate.Date <= datefin : true));
                            // Documents in range are grouped by calendar year and month. Each id
                            // is the year text followed by the two-digit month, parsed as an
                            // integer, so month 7 ends in 07 and ids sort chronologically. The
                            // label is the current culture's month name plus the year.
                            var gg = gc.GroupBy(x => new { x.cbrdate.Year, x.cbrdate.Month }).Select(x => new {
                                moisannee = System.Globalization.DateTimeFormatInfo.CurrentInfo.GetMonthName(x.Key.Month) + " " + x.Key.Year,
                                id = Convert.ToInt32(x.Key.Year + (x.Key.Month).ToString("00"))
                            }).ToList();

                            if (gg != null) {
                                _Listeclients = new ObservableCollection<mygroupeproduit>(gg
                                    .Select(x => new mygroupeproduit {
                                        id = x.id,
                                        libelle = x.moisannee
                                    }).OrderBy(x => x.id));
                            } else {
                                _Listeclients.Clear();
                            }
                            this.RaisePropertyChanged(x => x.Listeclients);
                            // Preselects the current month when it has documents; otherwise it
                            // takes the earliest month in the list.
                            var Currentyear = Listeclients.Where(x => x.id == Convert.ToInt32(Convert.ToString(DateTime.Now.Year) + DateTime.Now.Month.ToString("00"))).FirstOrDefault();
                            if (Currentyear != null) {
                                Selectedclient = Currentyear;
                            } else {
                                Selectedclient = Listeclients.FirstOrDefault();
                            }
                            break;
                        default:
                            break;
                    }
                    // After any grouped case, grouping is switched on and the filter reapplied,
                    // even though the selection assignment above may already have filtered once.
                    IsGroup = true;
                    this.RaisePropertyChanged(x => x.IsGroup);
                    Valider();

                }
            } catch (Exception ex) {
                // Query errors are shown to the user instead of being thrown further.
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Repeats the firststart setup on view load; since firststart has already set _isloaded,
        /// only the selection steps after the setup block take effect here.
        /// </summary>
        public override void OnLoaded() {
            try {
            base.OnLoaded();
                mygroupeproduit? mycl = Selectedclient;
                if (_isloaded == false) {
                    mycl = null;
                }
                if (_isloaded == false) {
                    _isloaded = true;
                    if (Myafficheid == (int)mymodebls.Tous) {       //Tous les BRs
                        IsGroup = false;
                        TypeGroupe = "Tous";
                    } else if (Myafficheid == (int)mymodebls.Client) {       //Client
                        IsGroup = true;
                        TypeGroupe = "Client";
                    } else if (Myafficheid == (int)mymodebls.Utilisateur) {       //User
                        IsGroup = true;
                        TypeGroupe = "Utilisateur";
                    } else if (Myafficheid == (int)mymodebls.Commercial) {       //Commercial
                        IsGroup = true;
                        TypeGroupe = "Commercial";
                    } else if (Myafficheid == (int)mymodebls.Moisannee) {       //Moisannee
                        IsGroup = true;
                        TypeGroupe = "Mois";
                    } else if (Myafficheid == (int)mymodebls.Etat) {       //Etat
                        IsGroup = true;
                        TypeGroupe = "Etat";
                    }
                    this.RaisePropertyChanged(x => x.TypeGroupe);
                    RemplirGroupe(TypeGroupe);
                    Valider();
                }
                // Restores the selection captured above; the setter ignores the same instance, so
                // no extra refilter occurs.
                if (mycl != null) {
                    Selectedclient = mycl;
                }
                if (IsGroup && Selectedclient == null) {
                    Selectedclient = Listeclients.FirstOrDefault();
                }
            } catch (Exception ex) {
            }
        }

        /// <summary>
        /// On first read, loads all users without tracking and caches them; the Utilisateur group
        /// list draws on this cache, so later users appear only once the setter replaces it.
        /// Returns null if loading throws.
        /// </summary>
        public ObservableCollection<user> myusers {
            get {
                try {
                    if (_myusers == null) {
                        _myusers = new ObservableCollection<user>(mycontext.users.AsNoTracking());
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
        public ObservableCollection<mygroupeproduit> Listeclients {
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
        public mygroupeproduit Selectedclient {
            get {
                return mySelectedclient;
            }
            // The same instance is ignored. A new non-null entry refilters through Valider before
            // the change is announced, while null only clears the selection without refiltering.
            set {
                if (mySelectedclient == value) {
                    return;
                }
                mySelectedclient = value;
                if (mySelectedclient != null) {
                    Valider();
                }
                this.RaisePropertyChanged(x => x.Selectedclient);
            }
        }
        /// <summary>
        /// On first read, loads and caches all states from mycontext; used for the Etat group list
        /// and by filtercbr to tell whether every state is selected. Returns null if loading
        /// throws.
        /// </summary>
        public ObservableCollection<etatbl> etats {
            get {
                try {
                    if (_etats == null) {
                        _etats = new ObservableCollection<etatbl>(mycontext.etatbls);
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
        /// <summary>
        /// Text of the group filter, set by filtercbr and included in Tilefiltre.
        /// </summary>
        public string TileClient { get; set; }

        protected override void OnInitializeInRuntime() {
            base.OnInitializeInRuntime();
        }
        /// <summary>
        /// New
        /// </summary>
        public override void New() {
            // Opens an empty cbr editor in its own isolated unit of work. The key ends with the
            // long date string, so every call made on the same day yields the same tab key.
            // saisiegridrow selects the window-style view, which also receives the view model in
            // its constructor.
            try {
                ViewModelInitInfo ss = new ViewModelInitInfo() {
                    UnitOfWorkPolicy = UnitOfWorkPolicy.Isolated,
                    UnitOfWorkFactory = default,
                    IsSharedTreeRoot = false,
                };
                string key = "cbrViewNew" + DateTime.Now.ToLongDateString();
                var cls = cbrViewModel.Create(default, ss, key);
                cls.ParentViewModel = this;
                if (mydbinit.saisiegridrow == true) {
                    DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Views.cbrwindowView(cls) { DataContext = cls }, "Nouveau BR Vente", key, null));
                } else {
                    DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Views.cbrView() { DataContext = cls }, "Nouveau BR Vente", key, null));
                }
            } catch (Exception ex) {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Edit
        /// </summary>
        /// <param name="projectionEntity"></param>
        public override void Edit(cbr projectionEntity) {
            // Opens the given document by cbrid in an isolated unit of work; null does nothing.
            // The key "cbr {id}" is the same for repeated edits of one document and goes to
            // Showdetail, while New uses Adddetail.
            try {
                if (projectionEntity != null) {
                    ViewModelInitInfo spi = new ViewModelInitInfo() {
                        UnitOfWorkPolicy = UnitOfWorkPolicy.Isolated,
                        PrimaryKey = projectionEntity.cbrid,
                        UnitOfWorkFactory = default,
                        IsSharedTreeRoot = false,
                    };
                    string key = string.Format("cbr {0}", projectionEntity.cbrid);
                    var myviewmodel = cbrViewModel.Create(default, spi, key);
                    myviewmodel.ParentViewModel = this;
                    if (mydbinit.saisiegridrow == true) {
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Views.cbrwindowView(myviewmodel) { DataContext = myviewmodel }, string.Format("BR CLient {0}", projectionEntity.cbrnumero), key, null));
                    } else {
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Views.cbrView() { DataContext = myviewmodel }, string.Format("BR CLient {0}", projectionEntity.cbrnumero), key, null));
                    }
                }
            } catch (Exception ex) {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Delete
        /// </summary>
        /// <param name="projectionEntity"></param>
        public override void Delete(cbr projectionEntity) {
            try {
                // Null and transfere documents are skipped silently; a user without the
                // "deletedocvente" right gets a message instead.
                if (projectionEntity == null)
                    return;
                if (projectionEntity.transfere == true)
                    return;
                if(!mydbinit.verifdroitbyname("deletedocvente")) {
                    DXMessageBox.Show("Suppression non autorisé");
                    return;
                }
                // Any client-type payment of the same client whose documentavid points at this
                // document blocks deletion.
                var mydata = mycontext.creglements.Where(x => x.clientid == projectionEntity.clientid 
                && x.typeid == (int)mytyperegl.client && x.documentavid == projectionEntity.cbrid).FirstOrDefault();
                if (mydata != null) {
                    System.Windows.MessageBox.Show("Suppression impossible ,des reglements affectés à ce BR", "Information");
                    return;
                }
                if (DXMessageBox.Show("Confirmation", Galvalia.Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
                    return;

                // Removal goes through a fresh departmentContext, separate from mycontext, which
                // is disposed after saving.
                using (departmentContext mydata2 = new departmentContext()) {
                    try {
                        mydata2.cbrs.Remove(projectionEntity);
                        mydata2.SaveChanges();
                    } catch (Exception ex) {
                        DXMessageBox.Show(ex.Message);
                    }
                }
                // The base is told which key was removed, then the entity list is reloaded.
                OnEntityDeleted(projectionEntity.cbrid, projectionEntity);
                base.LoadEntities(true);
            } catch (Exception ex) {
                DXMessageBox.Show(ex.Message);
            }
        }




        /// <summary>
        /// Rebuilds the group list first, since its entries depend on current data and the date
        /// range, and only then runs the base refresh.
        /// </summary>
        public override void Refresh() {
            RemplirGroupe(TypeGroupe);
            base.Refresh();
            if (refrechcolumns) {
                // The saved view list is reloaded and the current view id put back; once loadgrid
                // has run, that assignment also sends the view refresh message through the setter.
                var reg = Myviewid;
                _view = mydbinit.GetListMasterview("cbrCollectionView", mycontext);
                this.RaisePropertyChanged(x => x.Lookupviews);
                Myviewid = reg;
                this.RaisePropertyChanged(x => x.Myviewid);
            }

        }

        /// <summary>
        /// Grid
        /// </summary>
        public GridControl grid_detail { get; set; }
        /// <summary>
        /// Myviewid
        /// </summary>
        public int Myviewid {
            get {
                return _Myviewid;
            }
            // The setter always stores and notifies. "Myviewrefrech" is sent only after loadgrid
            // has cleared _is_first and only while refrechcolumns is set.
            set {
                _Myviewid = value;
                this.RaisePropertyChanged(x => x.Myviewid);
                if (!_is_first) {
                    if (refrechcolumns) {
                        Messenger.Default.Send("Myviewrefrech");
                    }
                }
            }
        }
        /// <summary>
        /// Selectedview
        /// </summary>
        public masterview Selectedview {
            get {
                return _Selectedview;
            }
            set {
                _Selectedview = value;
                this.RaisePropertyChanged(x => x.Selectedview);

            }
        }
        /// <summary>
        /// Lookupviews
        /// </summary>
        public List<masterview> Lookupviews {
            // Every read requeries the saved views for "cbrCollectionView", so bindings see
            // current data; a failing query yields null.
            get {
                try {
                    _view = mydbinit.GetListMasterview("cbrCollectionView", mycontext);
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
        [Command]
        public void MyReset() {
            // Clears both dates, the status text and index and the selected states, then
            // refilters; the group list is not rebuilt for the now open range.
            try {
                datedebut = null;   //Front-end
                datefin = null;   //Front-end
                Tilestatus = "";
                if (Selectedetats != null) {
                    Selectedetats.Clear();
                }

                Tileetat = "";
                indexstatus = 0;
                Valider();
            } catch (Exception) {

            }

        }

        [Command]
        public void Valider() {
            try {
                ISOPEN = false; this.RaisePropertyChanged(x => x.ISOPEN);

                // filtercbr builds and assigns FilterExpression; the grid columns are adjusted
                // afterwards, because grouping by a dimension makes that column repeat one value.
                filtercbr();
                if (grid_detail != null) {

                    // The column tied to the current group is hidden and the other three shown.
                    // With "Client", for example, client.nom is hidden while employee.name,
                    // user.login and etatbl.libelle stay visible. Columns missing from the grid
                    // are skipped, and month grouping hides none.
                    if (grid_detail.Columns.Where(x => x.FieldName == "client.nom").FirstOrDefault() != null) {
                        grid_detail.Columns.Where(x => x.FieldName == "client.nom").FirstOrDefault().Visible = (TypeGroupe != "Client");
                    }
                    if (grid_detail.Columns.Where(x => x.FieldName == "employee.name").FirstOrDefault() != null) {
                        grid_detail.Columns.Where(x => x.FieldName == "employee.name").FirstOrDefault().Visible = (TypeGroupe != "Commercial");
                    }
                    if (grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault() != null) {
                        grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault().Visible = (TypeGroupe != "Utilisateur");
                    }
                    if (grid_detail.Columns.Where(x => x.FieldName == "etatbl.libelle").FirstOrDefault() != null) {
                        grid_detail.Columns.Where(x => x.FieldName == "etatbl.libelle").FirstOrDefault().Visible = (TypeGroupe != "Etat");
                    }

                }
                // Joins the group, date, state and status texts; Tilestatus is not set in
                // filtercbr and is only cleared by MyReset.
                Tilefiltre = "Filtre     " + TileClient + "    " + MycurrentFilterDate + "   " + Tileetat + "         " + Tilestatus;
                this.RaisePropertyChanged(x => x.Tilefiltre);
            } catch (Exception ex) {
                DXMessageBox.Show(ex.Message);
            }
        }
        [Command]
        public void ValiderDate() {
            // Group entries depend on the date range, so a date change rebuilds the list, and
            // RemplirGroupe reapplies the filter itself.
            try {
                RemplirGroupe(TypeGroupe);
            } catch (Exception ex) {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Builds one predicate from the date range, the state selection with the status index, and
        /// the group entry, then assigns it to FilterExpression. It also refreshes Tileetat,
        /// MycurrentFilterDate and TileClient for the summary text.
        /// </summary>
        void filtercbr() {
            // While grouping is on but nothing is selected, the method returns early and the
            // list is emptied, since no group of the period is chosen.
            if (IsGroup && Selectedclient == null) {
                TileClient = ""; RaisePropertyChanged(x => x.TileClient); FilterExpression = m => false;
                return;
            }
            Expression<Func<cbr, bool>> filter = null;
            Expression<Func<cbr, bool>> filter1 = null;
            Expression<Func<cbr, bool>> filter2 = null;
            MycurrentFilterDate = "";
            CultureInfo culture = CultureInfo.CurrentCulture;
            try {
                #region Etat
                //applique à etat
                List<int> distetatid = new List<int>();
                // Selecting no state, or every state (count equal to etats.Count), applies no
                // state restriction; choosing 3 of 5 filters to those 3 and lists their libelle in
                // Tileetat.
                if (Selectedetats != null) {
                    foreach (etatbl item in Selectedetats) {
                        distetatid.Add(item.etatblid);
                    }
                }
                bool isetat = true;
                if (distetatid.Count == 0 || distetatid.Count == etats.Count) {
                    isetat = false;
                }
                if (isetat) {
                    Tileetat = "Etat :";
                    foreach (var item in etats.Where(x => distetatid.Contains(x.etatblid))) {
                        Tileetat += " " + item.libelle;
                    }
                    RaisePropertyChanged(x => x.Tileetat);
                } else {
                    Tileetat = "";
                    RaisePropertyChanged(x => x.Tileetat);
                }
                #endregion
                //filtre sur l'etat

                switch (indexstatus) {
                    // Index 0 keeps only the state test; 1 adds netapayer equal to zero; 2 adds an
                    // acompte above zero and below totalttc; 3 adds netapayer above zero. Any
                    // other index leaves filter1 null.
                    case 0:
                        filter1 = (m) => isetat == true ? distetatid.Contains(m.etatblid) : true;
                        break;
                    case 1:
                        filter1 = (m) => (isetat == true ? distetatid.Contains(m.etatblid) : true) && m.netapayer == 0;
                        break;
                    case 2:
                        filter1 = (m) => (isetat == true ? distetatid.Contains(m.etatblid) : true) && (m.acompte > 0 && m.acompte < m.totalttc);
                        break;
                    case 3:
                        filter1 = (m) => (isetat == true ? distetatid.Contains(m.etatblid) : true) && m.netapayer > 0;
                        break;
                    default:
                        break;
                }
                // Both bounds are inclusive and compare date parts only; the summary text names
                // whichever bounds are set.
                if (datedebut.HasValue && datefin.HasValue) {
                    filter = (m) => m.cbrdate.Date >= Convert.ToDateTime(datedebut).Date && m.cbrdate.Date <= Convert.ToDateTime(datefin).Date;
                    MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString() + " AU :" + Convert.ToDateTime(datefin).ToShortDateString();
                } else if (datedebut.HasValue) {
                    filter = (m) => m.cbrdate.Date >= Convert.ToDateTime(datedebut).Date;
                    MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString();
                } else if (datefin.HasValue) {
                    filter = (m) => m.cbrdate.Date <= Convert.ToDateTime(datefin).Date;
                    MycurrentFilterDate = "Date  AU :" + Convert.ToDateTime(datefin).ToShortDateString();
                }

                // The date filter and the state and status filter are joined with And; when only
                // one exists, it is used alone.
                if (filter1 != null && filter != null)
                    filter = And(filter, filter1);
                else if (filter1 != null)
                    filter = filter1;

                TileClient = "";
                if (IsGroup) {
                    // The id is copied into a local, so the captured predicate keeps this value
                    // even if Selectedclient changes later.
                    var selid = Selectedclient.id;
                    switch (TypeGroupe) {
                        case "Client":
                            TileClient = "Client :" + Selectedclient.libelle;
                            filter2 = (m) => m.clientid == selid;
                            filter = And(filter, filter2);
                            break;
                        case "Utilisateur":
                            TileClient = "User :" + Selectedclient.libelle;
                            // An id above zero matches that user; zero or below matches documents
                            // with no user. The same rule applies to employees, where "Vide" has
                            // id 0.
                            filter2 = (m) => selid > 0 ? m.userid == selid : m.userid == null;
                            filter = And(filter, filter2);
                            break;
                        case "Commercial":
                            TileClient = "Commercial :" + Selectedclient.libelle;
                            filter2 = (m) => selid > 0 ? m.employeeid == selid : m.employeeid == null;
                            filter = And(filter, filter2);
                            break;
                        case "Etat":
                            TileClient = "Etat :" + Selectedclient.libelle;
                            filter2 = (m) => m.etatblid == selid;
                            filter = And(filter, filter2);
                            break;
                        case "Mois":
                            int annee = 0, mois = 0;
                            // Reverses the id built in RemplirGroupe: the first four characters
                            // give the year and the next two the month, so an id ending in "07"
                            // filters to month 7 of that year.
                            string idmois = Selectedclient.id.ToString();
                            annee = Convert.ToInt32(idmois.Substring(0, 4));
                            mois = Convert.ToInt32(idmois.Substring(4, 2));
                            TileClient = "Mois :" + Selectedclient.libelle;
                            filter2 = (m) => m.cbrdate.Year == annee && m.cbrdate.Month == mois;
                            filter = And(filter, filter2);
                            break;
                        default:
                            break;
                    }

                }

                RaisePropertyChanged(x => x.TileClient);
                // The combined predicate replaces any earlier one in the base collection.
                FilterExpression = filter;
            } catch (Exception ex) {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Receives the GridControl from the view. Only the first non-null grid is captured; it
        /// gets the saved column layout for Myviewid and has the grouped column hidden as in
        /// Valider. Clearing _is_first afterwards enables the view refresh message, even on calls
        /// that pass no grid.
        /// </summary>
        [Command()]
        public virtual void loadgrid(object obj) {
            try {
                MyfirstSorting = true;
                if (obj != null && grid_detail == null) {
                    grid_detail = (GridControl)obj;
                    Affectcolumns(grid_detail, Myviewid, Classename);
                    if (grid_detail != null) {
                        if (grid_detail.Columns.Where(x => x.FieldName == "client.nom").FirstOrDefault() != null) {
                            grid_detail.Columns.Where(x => x.FieldName == "client.nom").FirstOrDefault().Visible = (TypeGroupe != "Client");
                        }
                        if (grid_detail.Columns.Where(x => x.FieldName == "employee.name").FirstOrDefault() != null) {
                            grid_detail.Columns.Where(x => x.FieldName == "employee.name").FirstOrDefault().Visible = (TypeGroupe != "Commercial");
                        }
                        if (grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault() != null) {
                            grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault().Visible = (TypeGroupe != "Utilisateur");
                        }
                        if (grid_detail.Columns.Where(x => x.FieldName == "etatbl.libelle").FirstOrDefault() != null) {
                            grid_detail.Columns.Where(x => x.FieldName == "etatbl.libelle").FirstOrDefault().Visible = (TypeGroupe != "Etat");
                        }
                    }
                }
                _is_first = false;
            } catch (Exception ex) {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// "0" prints the selected document. "1" prints the rows currently visible in the grid
        /// captured by loadgrid, with a period label built from whichever dates are set. Any other
        /// value does nothing.
        /// </summary>
        [Command()]
        public void Print(string obj) {
            try {
                switch (obj) {
                    case "0":
                        if (SelectedEntity != null) {
                            mycalcul.PrintMycbr(SelectedEntity,false);
                        }

                        break;
                    case "1":
                        string reg = "";
                        if (datedebut.HasValue) {
                            reg = reg + "Periode DU : " + datedebut.Value.ToShortDateString();
                        }

                        if (datefin.HasValue) {
                            reg = reg + " AU : " + datefin.Value.ToShortDateString();
                        }
                        // Visible items reflect the grid's own filtering and sorting and are cast
                        // back to cbr before printing.
                        mycalcul.PrintMycbrliste(new ObservableCollection<cbr>((grid_detail.VisibleItems as ObservableCollection<object>).Select(x => x as cbr).ToList()), reg);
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
