/*
 * Shows a grid of ccommande records as a filterable, optionally grouped list, and opens, deletes
 * and prints them. The constructor reads the current user's rights to pick a start date and a
 * grouping mode, then calls firststart, which fills the group list through RemplirGroupe and
 * filters through Valider. RemplirGroupe fills Listeclients with one entry per client, user,
 * commercial, state or month for the date range, and selecting an entry in Selectedclient calls
 * Valider again. Valider calls filterccommande, which combines the date, state, group and type
 * predicates into FilterExpression, then hides the grid column that repeats the active grouping.
 * The grid arrives later through loadgrid, and only after that call do view changes send the
 * column refresh message.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Input;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using Syncfusion.Data;
using Galvalia.Common;
using Microsoft.EntityFrameworkCore;
using DevExpress.Xpf.Grid;
using Galvalia.Localization;

namespace Galvalia.ViewModels {

    /// <summary>
    /// Rows come from the ccommandes set, projected through ccommande.GetcommandeInfo, and are
    /// keyed by a long id.
    /// </summary>
    public class ccommandeCollectionViewModel : CollectionViewModel<ccommande, long, IdepartmentContextUnitOfWork>
    { 
        /// <summary>
        /// Stays false until firststart configures the grouping; Valider returns early while it is
        /// false.
        /// </summary>
        bool _isloaded;
        /// <summary>
        /// Goes through ViewModelSource so the [Command] methods below are exposed as commands; a
        /// null factory falls back to UnitOfWorkSource in the constructor.
        /// </summary>
        public static ccommandeCollectionViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null) => ViewModelSource.Create(() => new ccommandeCollectionViewModel(unitOfWorkFactory));

        public ICommand FilterCommand { get; set; }

        /// <summary>
        /// Backing list of group entries. RemplirGroupe sometimes replaces it directly and then
        /// raises Listeclients by hand, so the setter's notification is not the only one.
        /// </summary>
        ObservableCollection<mygroupeproduit> _Listeclients = new ObservableCollection<mygroupeproduit>();
       
        /// <summary>
        /// Current group entry. Its id means a client, user, employee, state or yyyymm month,
        /// depending on TypeGroupe.
        /// </summary>
        mygroupeproduit mySelectedclient;

        /// <summary>
        /// The view is chosen from the first view marked isdefault, else the first marked standard.
        /// Myviewid is left at 0 when neither exists.
        /// </summary>
        protected ccommandeCollectionViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null) : base(unitOfWorkFactory??UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.ccommandes, query => {
            return ccommande.GetcommandeInfo(query);
        })
        {
            Classename = "ccommandeCollectionView";
            this.RaisePropertyChanged(x => x.Classename);
            var firstview = Lookupviews?.Where(x => x.isdefault).FirstOrDefault();
            if (firstview != null)
                Myviewid = firstview.masterviewid;
            else
            {
                var secondview = Lookupviews?.Where(x => x.standard).FirstOrDefault();
                if (secondview != null)
                {
                    Myviewid = secondview.masterviewid;
                    this.RaisePropertyChanged(x => x.Myviewid);
                }
            }
            // Myafficheid picks the grouping mode in firststart. Myreculid is how many days before
            // today the date range starts.
            Myafficheid =mydbinit.CurrentUser.userdroit.modecommandeid;
            Myreculid = mydbinit.CurrentUser.userdroit.reculventeid;
            // With Myreculid = 30 the range starts 30 days before now, time of day included. With
            // 0 or less it starts on 1 January of the current year. datefin is not set, so the
            // range stays open at the top.
            if (Myreculid > 0)
            {
                datedebut = DateTime.Now.AddDays(-Myreculid);
                this.RaisePropertyChanged(x => x.datedebut);
            }
            else
            {
                datedebut = new DateTime(DateTime.Now.Year, 1, 1);
                this.RaisePropertyChanged(x => x.datedebut);
            }
            // Runs after the dates are set because RemplirGroupe scopes its group lists by
            // datedebut and datefin.
            firststart();
        }
        /// <summary>
        /// One-time setup of the grouping from the user's display mode. Any exception is swallowed,
        /// so a failure leaves the list unfiltered rather than stopping construction.
        /// </summary>
        void firststart()
        {
            try
            {
                // A selection made before setup is discarded, so the first pass starts with no
                // chosen entry.
                mygroupeproduit savedclient = Selectedclient;
                if (!_isloaded)
                    savedclient = null;
                if (!_isloaded)
                {
                    // Set before RemplirGroupe and Valider, because Valider does nothing while
                    // this flag is false.
                    _isloaded = true;
                    // Maps Myafficheid to a mode: 1 is no grouping, 0 client, 2 user, 3
                    // commercial, 4 month, 5 state. Any other value leaves TypeGroupe null, which
                    // RemplirGroupe turns into "Tous".
                    if (Myafficheid ==1)
                    {
                        IsGroup = false;
                        TypeGroupe = "Tous";
                    }
                    else if (Myafficheid==0)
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
                    this.RaisePropertyChanged(x => x.TypeGroupe);
                    RemplirGroupe(TypeGroupe);
                    Valider();
                }
                if (savedclient !=null)
                    Selectedclient = savedclient;
                // Fallback in case RemplirGroupe left no selection in a grouped mode. Without one,
                // filterccommande would show an empty list.
                if (IsGroup && Selectedclient==null)
                    Selectedclient = Listeclients.FirstOrDefault();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs each time the base class assigns Entities. It rebinds the grid directly, because
        /// the grid is held as a control rather than bound through XAML.
        /// </summary>
        protected override void OnEntitiesAssigned(Func<ccommande> getSelectedEntityCallback)
        {
            base.OnEntitiesAssigned(getSelectedEntityCallback);
            try
            {
                if (grid_detail!=null)
                    grid_detail.ItemsSource = Entities;
              
            }
            catch (Exception ex)
            {

            }
        }

        protected override void OnEntitiesLoaded(IdepartmentContextUnitOfWork unitOfWork, IEnumerable<ccommande> entities)
        {
            base.OnEntitiesLoaded(unitOfWork, entities);
        }
        /// <summary>
        /// Errors from the base load are swallowed, so the view still opens when the first load
        /// fails.
        /// </summary>
        public override void OnLoaded()
        {
            try
            {
                base.OnLoaded();
            }
            catch (Exception)
            {

              
            }
        }


        /// <summary>
        /// Either "Tous" for no grouping, or one of "Client", "Utilisateur", "Commercial", "Mois"
        /// and "Etat". filterccommande and Valider switch on these exact strings.
        /// </summary>
        public string TypeGroupe { get; set; }
        public bool IsGroup  { get; set; }

        public int TypefilterIndex { get; set; }

     
        /// <summary>
        /// Rebuilds the group list for the chosen mode and the current date range, picks a default
        /// entry, and refilters. obj may be a plain string or a combo box item, and the item's
        /// ToString prefix is removed before comparing.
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
                // This tests the stripped TypeGroupe, so a prefixed "Tous" value also takes this
                // early exit.
                if (obj == null || TypeGroupe == "Tous")
                {
                    IsGroup = false;
                    this.RaisePropertyChanged(x => x.IsGroup);
                    Valider();
                    return;
                }
                
                // Goes through the setter, so bindings first see an empty list before a case below
                // assigns the field again.
                Listeclients = new ObservableCollection<mygroupeproduit>();
                switch (TypeGroupe)
                {
                    case "Client":
                        // Collects the client ids that have orders in the date range, comparing
                        // date parts inclusively. Either bound is skipped when it is null.
                        var distclt = mycontext.ccommandes.AsNoTracking().Where(x => true
                        && (datedebut.HasValue ? x.ccommandedate.Date >= datedebut : true)
                            && (datefin.HasValue ? x.ccommandedate.Date <= datefin : true)
                            ).Select(x => x.clientid).Distinct().ToList();
                        if (distclt != null)
                        {
                            // Only clients with orders in the range are listed, highest solde
                            // first, and the first of them becomes the selection.
                            var mydata = mycontext.clients.AsNoTracking().Where(x => distclt.Contains(x.clientid)).OrderByDescending(x =>x.solde);
                            _Listeclients = new ObservableCollection<mygroupeproduit>();
                            foreach (var item in mydata)
                            {
                                _Listeclients.Add(new mygroupeproduit()
                                {
                                     id = item.clientid,
                                    libelle = item.nom
                                });
                            }
                        }
                        else
                        {
                            _Listeclients.Clear();
                        }
                        this.RaisePropertyChanged(x => x.Listeclients);
                        Selectedclient = Listeclients.FirstOrDefault();
                        break;
                    case "Utilisateur":
                        // Only orders with a user are counted here.
                        var mydata2 = mycontext.ccommandes.AsNoTracking().Where(x => x.userid != null 
                            && (datedebut.HasValue ? x.ccommandedate.Date >= datedebut : true)
                            && (datefin.HasValue ? x.ccommandedate.Date <= datefin : true)
                            ).Select(x => x.userid).Distinct().ToList();
                        if (mydata2 != null)
                        {
                            // The current user is always offered, even with no orders in the
                            // range. Entries are sorted by id, and that user becomes the
                            // selection. Users are read from the cached myusers list.
                            _Listeclients = new ObservableCollection<mygroupeproduit>(myusers.Where(x =>x.userid == mydbinit.userid || mydata2.Contains(x.userid)).Select(x =>  new mygroupeproduit()
                            {
                                id = x.userid,
                                libelle = x.login
                            }).OrderBy(x => x.id));
                        }
                        else
                        {
                            _Listeclients.Clear();
                        }
                        this.RaisePropertyChanged(x => x.Listeclients);
                        Selectedclient = Listeclients.Where(x => x.id == mydbinit.userid).FirstOrDefault();
                        break;
                    case "Commercial":
                        var distcommercial = mycontext.ccommandes.AsNoTracking().Where(x => x.employeeid != null 
                         && (datedebut.HasValue ? x.ccommandedate.Date >= datedebut : true)
                            && (datefin.HasValue ? x.ccommandedate.Date <= datefin : true)
                            ).Select(x => x.employeeid).Distinct().ToList();
                        if (distcommercial != null)
                        {
                            {
                                // Lists the employees found on orders in the range, sorted by id.
                                _Listeclients = new ObservableCollection<mygroupeproduit>(mycontext.employees.Where(x => distcommercial.Contains(x.employeeid)).Select(x => new mygroupeproduit()
                                {
                                    id = x.employeeid,
                                    libelle = x.name
                                }).OrderBy(x => x.id));
                            }
                        }
                        else
                        {
                            _Listeclients.Clear();
                        }
                        // Extra entry with id 0, added after sorting so it stays last.
                        // filterccommande reads id 0 as orders with no employee.
                        _Listeclients.Add(new mygroupeproduit()
                        {
                            id = 0,
                            libelle = "Vide"
                        });

                        this.RaisePropertyChanged(x => x.Listeclients);
                        Selectedclient = Listeclients.FirstOrDefault();
                        break;
                    case "Etat":
                        // States come from the cached etats list in priorite order and keep their
                        // couleurcode. Date range is not applied here.
                        _Listeclients = new ObservableCollection<mygroupeproduit>(etats.Select(x => new mygroupeproduit()
                        {
                            id = x.etatcommandeid,
                            libelle = x.libelle,
                            couleurcode =x.couleurcode
                        }));
                        this.RaisePropertyChanged(x => x.Listeclients);
                        Selectedclient = Listeclients.FirstOrDefault();
                        break;
                    case "Mois":
                        // Groups the orders in the range by year and month. The id joins the year
                        // with a two-digit month, so month 7 gives yyyy07 and ids sort by date.
                        var hh = mycontext.ccommandes.AsNoTracking().Where(x => true
                           && (datedebut.HasValue ? x.ccommandedate.Date >= datedebut : true)
                            && (datefin.HasValue ? x.ccommandedate.Date <= datefin : true)
                            );
                        var regroupper = hh
                            .GroupBy(x => new { Year = x.ccommandedate.Year, Month = x.ccommandedate.Month });

                        // The label is the month name in the current culture followed by the year.
                        var result = regroupper.Select(x => new { id = Convert.ToInt32(x.Key.Year.ToString() + x.Key.Month.ToString("00")), moisannee = DateTimeFormatInfo.CurrentInfo.GetMonthName(x.Key.Month) + " " + x.Key.Year.ToString() }).ToList();
                        if (result !=null)
                        {
                            _Listeclients = new ObservableCollection<mygroupeproduit>(result.Select(x => new mygroupeproduit()
                            {
                                id = x.id,
                                libelle = x.moisannee
                            }).OrderBy(x => x.id));
                        }
                        else
                        {
                            _Listeclients.Clear();
                        }

                        this.RaisePropertyChanged(x => x.Listeclients);
                        mygroupeproduit SYMBOL = null;
                        // Builds today's id the same way, so the current month is chosen when it
                        // has orders. Otherwise the earliest month is chosen.
                        var savedvalue = Convert.ToInt32(DateTime.Now.Year.ToString() +  DateTime.Now.Month.ToString("00"));
                        SYMBOL = Listeclients.Where(x => x.id == savedvalue).FirstOrDefault();
                            if (SYMBOL != null)
                                Selectedclient = SYMBOL;
                            else
                                Selectedclient = Listeclients.FirstOrDefault();
                        break;


                }
                // Every grouped case ends here. The Selectedclient assignments above may already
                // have called Valider, so filtering can run twice.
                IsGroup = true;
                this.RaisePropertyChanged(x => x.IsGroup);
                Valider();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        public ObservableCollection<mygroupeproduit> Listeclients
        {
            get {
                try
                {
                    return _Listeclients;
                }
                catch (Exception)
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
        /// Assigning the same instance does nothing. A non-null value refilters at once, while null
        /// only notifies, so clearing the selection keeps the old filter.
        /// </summary>
        public mygroupeproduit Selectedclient
        {
            get
            {
                return mySelectedclient;
            }
            set
            {
                if (mySelectedclient == value)
                {
                    return;
                }
                mySelectedclient = value;
                if (mySelectedclient != null)
                {
                    Valider();
                }
                this.RaisePropertyChanged((Expression<Func<ccommandeCollectionViewModel, mygroupeproduit>>)(x => x.Selectedclient));
            }
        }

        ObservableCollection<user> _myusers;
       
        /// <summary>
        /// Loaded once without change tracking and then cached, so users added later appear only if
        /// the setter replaces the list.
        /// </summary>
        public ObservableCollection<user> myusers
        {
            get {
                try
                {
                    if (_myusers == null)
                        _myusers = new ObservableCollection<user>(mycontext.users.AsNoTracking());
                    return _myusers;
                }
                catch (Exception)
                {
                }
                return null;
            }

            set
            {
                _myusers = value;
                this.RaisePropertyChanged(x => x.myusers);
            }
        }


        ObservableCollection<etatcommande> _etats;

        /// <summary>
        /// Loaded once in priorite order and cached. The Etat group list and the state count check
        /// in filterccommande both read this list.
        /// </summary>
        public ObservableCollection<etatcommande> etats
        {
            get {
                try
                {
                    if (_etats == null)
                        _etats = new ObservableCollection<etatcommande>(mycontext.etatcommandes.OrderBy(x => x.priorite));
                    return _etats;
                }
                catch (Exception)
                {
                }
                return null;
            }

            set
            {
                _etats = value;
                this.RaisePropertyChanged(x => x.etats);
            }
        }

        public string TileClient { get; set; }
        protected override void OnInitializeInRuntime()
        {
            base.OnInitializeInRuntime();
        }
        /// <summary>
        /// Opens an empty order editor in its own tab, using an individual unit of work so edits
        /// stay apart from this list. mydbinit.saisiegridrow picks the window-style view or the
        /// plain one.
        /// </summary>
        public override  void New()
        {
            try
            {
                var info = new ViewModelInitInfo
                {
                    UnitOfWorkPolicy = UnitOfWorkPolicy.Individual,
                    UnitOfWorkFactory = null,
                    IsSharedTreeRoot = false
                };
                // Tab id built from the long date text.
                var id = "ccommandeViewNew" + DateTime.Now.ToLongDateString();
                var vm = ccommandeViewModel.Create(null, info, id, mydbinit.typecommandeid);
                vm.ParentViewModel = this;
                if (mydbinit.saisiegridrow)
                    DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Views.ccommandewindowView(vm) { DataContext = vm }, "Nouveau Commande Vente", id));
                else
                    DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Views.ccommandeView { DataContext = vm }, "Nouveau Commande Vente", id));
            }
            catch (Exception e)
            {
                DXMessageBox.Show(e.Message);
            }
        }
        /// <summary>
        /// Opens the selected order in a detail tab. The tab id is built from the primary key, so a
        /// given order always produces the same id for Showdetail.
        /// </summary>
        public override void Edit(ccommande projectionEntity)
        {
            try
            {
                if (projectionEntity != null)
                {
                    var info = new ViewModelInitInfo
                    {
                        UnitOfWorkPolicy = UnitOfWorkPolicy.Individual,
                        PrimaryKey = projectionEntity.ccommandeid,
                        UnitOfWorkFactory = null,
                        IsSharedTreeRoot = false
                    };
                    string id = string.Format("ccommande {0}", projectionEntity.ccommandeid);
                    var  vm = ccommandeViewModel.Create(null, info, id, mydbinit.typecommandeid);
                    vm.ParentViewModel = this;
                    if (mydbinit.saisiegridrow)
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Views.ccommandewindowView(vm) { DataContext = vm }, string.Format("Commande CLient {0}",projectionEntity.ccommandenumero), id));
                    else
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Views.ccommandeView { DataContext = vm }, string.Format("Commande CLient {0}", projectionEntity.ccommandenumero), id));
                }
            }
            catch (Exception e)
            {
                DXMessageBox.Show(e.Message);
            }
        }
        /// <summary>
        /// Deletion stops silently for a null row or one marked transfere. It then needs the
        /// "deletedocvente" right and a confirmation before anything is removed.
        /// </summary>
        public override void Delete(ccommande projectionEntity)
        {
            try
            {
                if (projectionEntity == null)
                    return;
                if (projectionEntity.transfere==true)
                {
                    return;
                }
                if (!mydbinit.verifdroitbyname("deletedocvente"))
                {
                    DXMessageBox.Show("Suppression non autorisé");
                    return;
                }
                if (
                    DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) ==
                    MessageBoxResult.No)
                {
                
                    return;
                }
                // Uses a fresh departmentContext instead of the view model's unit of work. Removal
                // is by the row instance passed in, and save errors are shown here.
                using (var mycontext = new departmentContext())
                {
                    try
                    {
                        mycontext.ccommandes.Remove(projectionEntity);
                        mycontext.SaveChanges();
                    }
                    catch (Exception e)
                    {
                        DXMessageBox.Show(e.Message);
                    }
                }
                // Notifies and reloads through the base class so the grid drops the row.
                OnEntityDeleted(projectionEntity.ccommandeid, projectionEntity);
                LoadEntities(true);
            }
            catch (Exception e)
            {
                DXMessageBox.Show(e.Message);;
            }
        }

        /// <summary>
        /// After the base reload, the view list is read again and Myviewid is assigned its previous
        /// value. The assignment sends the column refresh message once loadgrid has run.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();
            if (refrechcolumns)
            {
                var _saveindex = Myviewid;
                _view = mydbinit.GetListMasterview("ccommandeCollectionView", mycontext);
                this.RaisePropertyChanged(x => x.Lookupviews);
                Myviewid = _saveindex;
                this.RaisePropertyChanged(x => x.Myviewid);
            }

        }

        public GridControl grid_detail { get; set; }
        /// <summary>
        /// Each assignment notifies. Once loadgrid has cleared _is_first, it also sends
        /// "Myviewrefrech" through the default messenger while refrechcolumns is true.
        /// </summary>
        public int Myviewid {
            get
            {
                return _Myviewid;
            }
            set
            {
                _Myviewid = value;
                this.RaisePropertyChanged((Expression<Func<ccommandeCollectionViewModel, int>>)(x => x.Myviewid));
                if (!_is_first)
                {
                    if(refrechcolumns)
                        Messenger.Default.Send("Myviewrefrech");
                }
            }
        }
        /// <summary>
        /// True until loadgrid runs. This keeps the view selection made in the constructor from
        /// sending the refresh message before a grid exists.
        /// </summary>
        bool _is_first = true;
        int _Myviewid;
        masterview _Selectedview;
        public masterview Selectedview
        {
            get
            {
                return _Selectedview;
            }
            set
            {
                _Selectedview = value;
                this.RaisePropertyChanged(x => x.Selectedview);
            }
        }
        List<masterview> _view;
        /// <summary>
        /// Each read queries the view list again and overwrites _view, so the constructor's two
        /// reads are two queries.
        /// </summary>
        public List<masterview> Lookupviews
        {
            get {
                try
                {
                     _view = mydbinit.GetListMasterview("ccommandeCollectionView", mycontext);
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
                this.RaisePropertyChanged(x => x.Lookupviews);
            }
        }
       
        /// <summary>
        /// Clears the dates, selected states and status texts, then refilters. The grouping and its
        /// selected entry are kept, and the group list is not rebuilt for the now-open range.
        /// </summary>
        [Command]
        public void MyReset()
        {
            try
            {
                datedebut = null;
                datefin = null;
                Tilestatus = "";
                if (Selectedetats != null)
                    Selectedetats.Clear();
                Tileetat = "";
                indexstatus = 0;
                Valider();

            }
            catch (Exception)
            {


            }
        }

        /// <summary>
        /// Call after changing datedebut or datefin. The group list depends on the range, so it is
        /// rebuilt first, and RemplirGroupe then refilters.
        /// </summary>
        [Command]
        public void ValiderDate()
        {
            try
            {
                RemplirGroupe(TypeGroupe);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Closes the filter popup through ISOPEN, applies the filter, hides the grid column that
        /// repeats the active grouping, and rebuilds the Tilefiltre summary text.
        /// </summary>
        [Command]
        public void Valider()
        {
            try
            {
                // Valider does nothing until firststart sets _isloaded. Property setters run during
                // the constructor, so without this guard they would filter before grouping is
                // configured.
                if (!_isloaded)
                    return;
                ISOPEN = false;
                this.RaisePropertyChanged(x => x.ISOPEN);
                filterccommande();

                if (grid_detail != null)
                {
                    // Each check finds the column first, so a layout without that field is
                    // skipped. In "Tous" mode all four columns are shown.
                    if (grid_detail.Columns.Where(x => x.FieldName == "client.nom").FirstOrDefault() != null)
                        grid_detail.Columns.Where(x => x.FieldName == "client.nom").FirstOrDefault().Visible = TypeGroupe != "Client";
                    if (grid_detail.Columns.Where(x => x.FieldName == "employee.name").FirstOrDefault() != null)
                        grid_detail.Columns.Where(x => x.FieldName == "employee.name").FirstOrDefault().Visible = TypeGroupe != "Commercial";
                    if (grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault() != null)
                        grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault().Visible = TypeGroupe != "Utilisateur";
                    if (grid_detail.Columns.Where(x => x.FieldName == "etatcommande.libelle").FirstOrDefault() != null)
                        grid_detail.Columns.Where(x => x.FieldName == "etatcommande.libelle").FirstOrDefault().Visible = TypeGroupe != "Etat";
                }
                // TileClient, MycurrentFilterDate and Tileetat are all set by filterccommande just
                // above, so the summary matches the filter that was applied.
                Tilefiltre = "Filtre     " + TileClient + "    " + MycurrentFilterDate+ "   "+ Tileetat+ "         " + Tilestatus;
                this.RaisePropertyChanged(x => x.Tilefiltre);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Builds FilterExpression from the state selection, the date range, the selected group
        /// entry and the document type. Each part is combined with And.
        /// </summary>
        void filterccommande()
        {
            try
            {
                // In group mode with no group entry selected, the list is emptied instead.
                if (IsGroup && Selectedclient == null)
                { TileClient = ""; this.RaisePropertyChanged(x => x.TileClient); FilterExpression = m => false; return; }

                Expression<Func<ccommande, Boolean>> dateFilter = null;
                Expression<Func<ccommande, Boolean>> clientFilter = null;
              
                MycurrentFilterDate = "";
                var dt = CultureInfo.CurrentCulture;
                // With 5 states and 2 selected, only those 2 pass. Selecting 0 or all 5 turns the
                // state filter off and clears Tileetat.
                List<int> distetatid = new List<int>();
                if (Selectedetats != null)
                    foreach (etatcommande item in Selectedetats)
                    {
                        distetatid.Add(item.etatcommandeid);
                    }

                bool isetat = true;
                if (distetatid.Count == 0 || distetatid.Count == etats.Count)
                    isetat = false;

                if (isetat)
                {
                    Tileetat = "Etat :";
                    foreach (var item in etats.Where(x => distetatid.Contains(x.etatcommandeid)))
                    {
                        Tileetat = Tileetat + " " + item.libelle;
                    }
                    this.RaisePropertyChanged(x => x.Tileetat);
                }
                else
                {
                    Tileetat = "";
                    this.RaisePropertyChanged(x => x.Tileetat);
                }
                // Always set, and true for every row when isetat is false. So oneCustomFilter
                // below is never null, and the group cases can pass it to And.
                clientFilter= x => isetat ? (distetatid.Contains(x.etatcommandeid)) : true;
                if (datedebut.HasValue)
                {
                    if (datefin.HasValue)
                    {
                        // Both bounds compare date parts and are inclusive, so orders from the
                        // whole last day are kept.
                        dateFilter = m => m.ccommandedate.Date >= Convert.ToDateTime(datedebut).Date && m.ccommandedate.Date <= Convert.ToDateTime(datefin).Date;
                        MycurrentFilterDate = "Date  DU :" + (Convert.ToDateTime(datedebut)).ToShortDateString() + " AU :" + (Convert.ToDateTime(datefin)).ToShortDateString();
                    }
                    else
                    {
                        dateFilter = m => m.ccommandedate.Date >= Convert.ToDateTime(datedebut).Date;
                        MycurrentFilterDate = "Date  DU :" + (Convert.ToDateTime(datedebut)).ToShortDateString();
                    }
                }
                else
                {
                    if (datefin.HasValue)
                    {
                        dateFilter = m => m.ccommandedate.Date <= Convert.ToDateTime(datefin).Date;
                        MycurrentFilterDate = "Date  AU :" + (Convert.ToDateTime(datefin)).ToShortDateString();
                    }
                }

                Expression<Func<ccommande, Boolean>> oneCustomFilter = null;
                if (clientFilter != null && dateFilter != null)
                {
                    oneCustomFilter = And(dateFilter, clientFilter);
                }
                else if (clientFilter != null)
                {
                    oneCustomFilter = clientFilter;
                }
                else if (dateFilter != null)
                {
                    oneCustomFilter = dateFilter;
                }
                Expression<Func<ccommande, Boolean>> anotherCustomFilter = null;
                TileClient = "";
                if (IsGroup )
                {
                    switch (TypeGroupe)
                    {
                        case "Client":
                            TileClient = "Client :" + Selectedclient.libelle;
                            // The lambda reads Selectedclient through this instead of copying its
                            // id, so the value is taken when the expression is evaluated.
                            anotherCustomFilter = m => m.clientid == Selectedclient.id;

                            oneCustomFilter = And(oneCustomFilter, anotherCustomFilter);
                            break;
                        case "Utilisateur":
                            TileClient = "User :" + Selectedclient.libelle;
                            // An id of 0 or less matches orders with no user. Any positive id must
                            // match userid exactly.
                            anotherCustomFilter = m => Selectedclient.id > 0 ? m.userid == Selectedclient.id :m.userid == null;
                            oneCustomFilter = And(oneCustomFilter, anotherCustomFilter);
                            break;
                        case "Commercial":
                            TileClient = "Commercial :" + Selectedclient.libelle;
                            // The "Vide" entry (id 0) added by RemplirGroupe lands here and
                            // matches orders with no employee.
                            anotherCustomFilter = m => Selectedclient.id > 0 ?  m.employeeid == Selectedclient.id : m.employeeid == null; 
                            oneCustomFilter = And(oneCustomFilter, anotherCustomFilter);
                            break;
                        case "Etat":
                            TileClient = "Etat :" + Selectedclient.libelle;
                            anotherCustomFilter = m => m.etatcommandeid == Selectedclient.id;
                            oneCustomFilter = And(oneCustomFilter, anotherCustomFilter);
                            break;
                        case "Mois":
                            int annee = 0;
                            int mois = 0;
                            // Splits the yyyymm id back apart: characters 0 to 3 are the year and
                            // 4 to 5 the month, so an id ending in 07 gives month 7.
                            var idmois = Selectedclient.id.ToString();
                            annee = Convert.ToInt32(idmois.Substring(0, 4));
                            mois = Convert.ToInt32(idmois.Substring(4, 2));
                            TileClient = "Mois :" + Selectedclient.libelle;
                             anotherCustomFilter = m => m.ccommandedate.Year == annee && m.ccommandedate.Month == mois;
                            oneCustomFilter = And(oneCustomFilter, anotherCustomFilter);
                            break;
                    }
                }

                this.RaisePropertyChanged(x => x.TileClient);

                // The type filter applies only when both typecommandeid and typecommande2id are
                // positive.
                if (mydbinit.typecommandeid >0 && mydbinit.typecommande2id > 0)
                    oneCustomFilter = And(oneCustomFilter, x => x.typecommandeid == mydbinit.typecommandeid);
                
                FilterExpression = oneCustomFilter;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        bool refrechcolumns = true;

        /// <summary>
        /// Called from the view with its GridControl. The first grid is kept, given the column
        /// layout for the current view, and has the group columns hidden. Any later call only
        /// clears _is_first, which turns on view change messages.
        /// </summary>
        [Command]
        public virtual  void loadgrid(object obj)
        {
            try
            {
            
                // Set on every call, including calls that do not attach a grid.
                MyfirstSorting = true;


                if (obj != null)
                {
                    if (grid_detail == null)
                    {
                        // Any object that is not a GridControl throws here, and the error is shown
                        // by the catch below.
                        grid_detail = (GridControl)obj;
                      
                        Affectcolumns(grid_detail, Myviewid, Classename);

                        if (grid_detail !=null)
                        {
                            if (grid_detail.Columns.Where(x => x.FieldName == "client.nom").FirstOrDefault() != null)
                                grid_detail.Columns.Where(x => x.FieldName == "client.nom").FirstOrDefault().Visible = TypeGroupe != "Client";
                            if (grid_detail.Columns.Where(x => x.FieldName == "employee.name").FirstOrDefault() != null)
                                grid_detail.Columns.Where(x => x.FieldName == "employee.name").FirstOrDefault().Visible = TypeGroupe != "Commercial";
                            if (grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault() != null)
                                grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault().Visible = TypeGroupe != "Utilisateur";
                            if (grid_detail.Columns.Where(x => x.FieldName == "etatcommande.libelle").FirstOrDefault() != null)
                                grid_detail.Columns.Where(x => x.FieldName == "etatcommande.libelle").FirstOrDefault().Visible = TypeGroupe != "Etat";
                        }
                    }
                }

                _is_first = false;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// "0" prints the selected order and "2" passes it to Printsuiviccreglement. Both do
        /// nothing when no row is selected.
        /// </summary>
        [Command]
        public void Print(string obj)
        {
            try
            {
                switch (obj)
                {
                    case "0":
                        if (SelectedEntity != null)
                        {
                            mycalcul.PrintMyccommande(SelectedEntity, false, false);

                        }
                        break;
                    case "2":
                        if (SelectedEntity != null)
                        {
                            mycalcul.Printsuiviccreglement(SelectedEntity);

                        }
                        break;
                    case "1":
                        // Builds the period text. With both dates it reads "Periode DU : start AU
                        // : end", and with only datefin it starts with " AU :".
                        string test = "";
                        if (datedebut.HasValue)
                        {
                            test = test + "Periode DU : " + datedebut.Value.ToShortDateString();
                        }
                        if (datefin.HasValue)
                        {
                            test = test + " AU : " + datefin.Value.ToShortDateString();

                        }

                        // Prints the rows the grid shows now, so grid sorting and column filters
                        // carry into the printout.
                        mycalcul.PrintMyccommandeliste(new ObservableCollection<ccommande>((grid_detail.VisibleItems as ObservableCollection<object>).Select(x => x as ccommande).ToList()), test);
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
