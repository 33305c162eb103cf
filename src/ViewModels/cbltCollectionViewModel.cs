/*
 * Backs a WPF grid of cblt delivery notes: it builds a grouping list, a state/payment filter and a
 * date range, and turns them into one FilterExpression for the base collection. The constructor
 * seeds the default view, the grouping mode and the start date from the current user's rights,
 * then runs firststart. firststart and OnLoaded call RemplirGroupe, which fills Listeclients for
 * the chosen grouping and calls Valider. Valider calls filtercblt, adjusts grid columns and
 * rebuilds the summary text. Changing Selectedclient, the dates or the grouping re-enters that
 * chain, and loadgrid attaches the GridControl that Valider, Print and OnEntitiesAssigned update
 * directly.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Input;
using Microsoft.EntityFrameworkCore;

using Galvalia.departmentContextDataModel;

using Galvalia.Model;
using Galvalia.Common;
using DevExpress.Xpf.Grid;
using System.Collections.ObjectModel;
using ViewModelInitInfo = DevExpress.Mvvm.ViewModel.ViewModelInitInfo;
using UnitOfWorkPolicy = DevExpress.Mvvm.ViewModel.UnitOfWorkPolicy;

namespace Galvalia.ViewModels
{
    
    /// <summary>
    /// The key type is long and the unit of work is IdepartmentContextUnitOfWork, so every load,
    /// delete and refresh goes through the cblts set of that context.
    /// </summary>
    public class cbltCollectionViewModel : CollectionViewModel<cblt, long, IdepartmentContextUnitOfWork>
    {
        #region POCO creation
        
        /// <summary>
        /// A null factory is passed on, and the constructor then falls back to
        /// UnitOfWorkSource.GetUnitOfWorkFactory().
        /// </summary>
        public static cbltCollectionViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        {
            // ViewModelSource.Create builds the DevExpress POCO proxy, which generates the
            // [Command] commands and property-change support. The constructor is protected, so
            // instances come from this method.
            return ViewModelSource.Create(() => new cbltCollectionViewModel(unitOfWorkFactory));
        }

        #endregion

        #region Properties

        public ICommand FilterCommand { get; set; }

        /// <summary>
        /// Set by the first pass through firststart or OnLoaded, so the one-time grouping setup
        /// runs only once per instance.
        /// </summary>
        private bool _isloaded;
        private ObservableCollection<user> _myusers;
        private ObservableCollection<etatbl> _etats;
        /// <summary>
        /// Starts as an empty collection, so Listeclients can be enumerated before any grouping has
        /// been built.
        /// </summary>
        private ObservableCollection<mygroupeproduit> _Listeclients = new ObservableCollection<mygroupeproduit>();
        /// <summary>
        /// Stays true until loadgrid runs. Until then the Myviewid setter does not send its refresh
        /// message, which is why the constructor can set the view id without touching a grid.
        /// </summary>
        bool _is_first=true;
        private bool refrechcolumns = true;
        #endregion
        #region Constructors

        /// <summary>
        /// The base receives the cblts set as the repository and cblt.GetblInfo as the query
        /// projection. Classename is also the key used elsewhere to look up saved grid views.
        /// </summary>
        protected cbltCollectionViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
            : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(),
                 x => x.cblts, query => cblt.GetblInfo(query) ) { Classename = "cbltCollectionView"; this.RaisePropertyChanged(x => x.Classename);
            #region mesfiltres
            // Each read of Lookupviews queries the saved views again. A view marked isdefault
            // wins, and a standard view is used only when no default exists.
            masterview _sel = Lookupviews?.Where(x => x.isdefault == true).FirstOrDefault();
            if (_sel != null)
            {
                Myviewid = _sel.masterviewid;
            }
            else
            {
                _sel = Lookupviews?.Where(x => x.standard == true).FirstOrDefault();
                if (_sel != null)
                {
                    Myviewid = _sel.masterviewid;
                    this.RaisePropertyChanged(x => x.Myviewid);
                }
            }
            // modeblid chooses the starting grouping in firststart, and reculventeid chooses how
            // far back the date range starts.
            Myafficheid = mydbinit.CurrentUser.userdroit.modeblid;
            Myreculid = mydbinit.CurrentUser.userdroit.reculventeid;

            // A value of 1 starts the range today. A value N above 1 starts it N days back, so 7
            // gives now minus 7 days. The time of day does not matter, because filtercblt compares
            // only the Date part. Zero or a negative value starts the range on 1 January of the
            // current year.
            if (Myreculid == 1)
            {
                datedebut = DateTime.Now.Date;
                this.RaisePropertyChanged(x => x.datedebut);
            }
            else if (Myreculid > 1)
            {
                datedebut = DateTime.Now.AddDays(-Myreculid);
                this.RaisePropertyChanged(x => x.datedebut);
            }
            else
            {
                datedebut = new DateTime(DateTime.Now.Year, 1, 1);
                this.RaisePropertyChanged(x => x.datedebut);
            }
            // Runs after datedebut is set, because RemplirGroupe uses that date to decide which
            // clients, users or months appear in the grouping list.
            firststart();
            #endregion mesfiltres

        }
        #endregion

        #region Navigation

        /// <summary>
        /// Runs during construction. On that first pass _select is always cleared, because the
        /// one-time block replaces the grouping list and the old selection would not belong to it.
        /// </summary>
        private void firststart()
        {
            try
            {
                mygroupeproduit _select = Selectedclient;//get value with date change  
                if (_isloaded == false)
                {
                    _select = null;

                }
                if (_isloaded == false)
                {
                    _isloaded = true;
                      // The mapping is 0 Client, 1 Tous, 2 Utilisateur, 3 Commercial, 4 Mois and 5
                      // Etat. Any other value leaves TypeGroupe unset, and RemplirGroupe then
                      // treats the null as Tous.
                      if (Myafficheid == 1)
                    {
                        //filtre tous
                        IsGroup = false;
                        TypeGroupe = "Tous";

                    }
                    else if (Myafficheid == 0)
                    {
                        //filtre par client                       
                        IsGroup = true;
                        TypeGroupe = "Client";

                    }
                   
                    else if (Myafficheid == 2)
                    {
                        // filtre par user                       
                        IsGroup = true;
                        TypeGroupe = "Utilisateur";

                    }
                    else if (Myafficheid == 3)
                    {
                        // filtre par commercial
                        IsGroup = true;
                        TypeGroupe = "Commercial";

                    }
                    else if (Myafficheid == 4)
                    {
                        //filtre par Mois                       
                        IsGroup = true;
                        TypeGroupe = "Mois";

                    }
                    else if (Myafficheid == 5)
                    {
                        //filtre par etat                      
                        IsGroup = true;
                        TypeGroupe = "Etat";

                    }
                    this.RaisePropertyChanged(x => x.TypeGroupe);
                    // RemplirGroupe resets IsGroup itself and runs Valider, so the IsGroup values
                    // set above only matter until this call.
                    RemplirGroupe(TypeGroupe);
                    Valider();

                }
                if(_select != null) { Selectedclient = _select; }
               
                // In a grouped mode with nothing selected, filtercblt would return without
                // building a filter, so the first list entry is picked. For Commercial and Etat
                // the list is empty here, so the selection stays null.
                if (IsGroup)
                {                   
                    if (Selectedclient == null)
                    {
                        Selectedclient = Listeclients.FirstOrDefault();
                    }
                }



            }
            catch (Exception ex)
            {
            }

        }

        /// <summary>
        /// Runs after the base assigns Entities. The grid is rebound directly and focus moves to
        /// the first row, so the grid follows every reload once loadgrid has attached it.
        /// </summary>
        protected override void OnEntitiesAssigned(Func<cblt> getSelectedEntityCallback)
        {
            base.OnEntitiesAssigned(getSelectedEntityCallback);
           
            try
            {
                if (grid_detail != null)
                {
                    grid_detail.ItemsSource = Entities;
                    grid_detail.View.FocusedRowHandle = 0;
                    grid_detail.View.MoveFirstRow();
                }
            }
                catch (Exception ex)
            {

            }
        }
        protected override void OnEntitiesLoaded(IdepartmentContextUnitOfWork unitOfWork, IEnumerable<cblt> entities)
        {
            base.OnEntitiesLoaded(unitOfWork, entities);

        }
        public string TypeGroupe { get; set; }

        public bool IsGroup { get; set; }

        public int TypefilterIndex { get; set; }
        /// <summary>
        /// Accepts either a plain label or a combo box item, and rebuilds Listeclients for the
        /// chosen grouping within the current datedebut/datefin range before applying the filter.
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
                // A ComboBoxEditItem's ToString gives the type name, a non-breaking space and a
                // colon before the caption. Removing that prefix leaves labels such as "Client"
                // that match the switch below.
                TypeGroupe = TypeGroupe.Replace("DevExpress.Xpf.Editors.ComboBoxEditItem\u00A0: ", "");
                // This checks the raw obj text, not the cleaned TypeGroupe, so any item whose text
                // contains "Tous" selects the ungrouped mode.
                if (obj == null || obj.ToString().Contains("Tous"))
                {
                    //filtre tous
                    IsGroup = false;
                    this.RaisePropertyChanged(x => x.IsGroup);

                    Valider();
                }
                else
                    {
                    // Replacing the list through the property raises a change notification at
                    // once. The cases below then assign the backing field and raise the
                    // notification again.
                    Listeclients = new ObservableCollection<mygroupeproduit>();
                    switch (TypeGroupe)
                    {
                        // Only clients that have at least one note in the date range appear. They
                        // are sorted by solde from highest to lowest, and the first one is
                        // selected.
                        case "Client":
                            //filtre client

                            var distclt = mycontext.cblts.AsNoTracking().Where(x => (datedebut.HasValue == true ? x.cbltdate.Date >= datedebut : true)
               && (datefin.HasValue == true ? x.cbltdate.Date <= datefin : true)
               ).Select(x => x.clientid).Distinct().ToList();
                            if (distclt != null)
                            {
                                var MyClient = mycontext.clients.AsNoTracking().Where(x => (distclt.Contains(x.clientid))).OrderByDescending(x => x.solde);
                                _Listeclients = new ObservableCollection<mygroupeproduit>();
                                foreach (client _cli in MyClient)
                                {
                                    _Listeclients.Add(new mygroupeproduit()
                                    {

                                        id = _cli.clientid,

                                        libelle = _cli.nom,

                                    });
                                }
                            }
                            else
                            {
                                _Listeclients.Clear();
                            }
                            this.RaisePropertyChanged(x => x.Listeclients);

                            // The Selectedclient setter calls Valider when the value changes, so
                            // the filter runs here and again at the end of the method.
                            Selectedclient = Listeclients.FirstOrDefault();
                            break;
                        // The current user is always listed, even with no notes in the range, so
                        // the current user is selected by default.
                        case "Utilisateur":
                            //filtre par utilisateur
                            var mydata = mycontext.cblts.AsNoTracking().Where(x => (x.userid !=null) && (datedebut.HasValue == true ? x.cbltdate.Date >= datedebut : true)
               && (datefin.HasValue == true ? x.cbltdate.Date <= datefin : true)
               ).Select(x => x.userid).Distinct();

                            if (mydata != null)
                            {
                                _Listeclients = new ObservableCollection<mygroupeproduit>(myusers.Where(x => ((x.userid == mydbinit.userid) || (mydata.Contains(x.userid)))).Select(x =>
                                    new mygroupeproduit
                                    {

                                        id = x.userid,

                                        libelle = x.login,

                                    }
                                    ).OrderBy(x => x.id));
                            }
                            else
                            {
                                _Listeclients.Clear();

                            }
                            this.RaisePropertyChanged(x => x.Listeclients);

                            Selectedclient = Listeclients.Where(x => x.id == mydbinit.userid).FirstOrDefault();
                            break;
                        // Notes are grouped by year and month. The id is the year digits followed
                        // by the two-digit month, so month 7 of year Y gives Y then "07". Ids then
                        // sort chronologically, and filtercblt splits them back at character 4.
                        case "Mois":
                            //find
                            var find = mycontext.cblts.AsNoTracking().Where(x => (datedebut.HasValue == true ? x.cbltdate.Date >= datedebut : true)
                && (datefin.HasValue == true ? x.cbltdate.Date <= datefin : true)
                ).GroupBy(x => new { x.cbltdate.Year, x.cbltdate.Month }).Select(x => new { moisannee = DateTimeFormatInfo.CurrentInfo.GetMonthName(x.Key.Month) + " " + x.Key.Year, id = Convert.ToInt32(x.Key.Year + "" + x.Key.Month.ToString("00")) }).ToList();
                            if (find != null)
                            {

                                _Listeclients = new ObservableCollection<mygroupeproduit>(find.Select(x =>
                                    new mygroupeproduit
                                    {

                                        id = x.id,

                                        libelle = x.moisannee,

                                    }
                                    ).OrderBy(x => x.id));
                            }
                            else
                            {
                                _Listeclients.Clear();
                            }
                            this.RaisePropertyChanged(x => x.Listeclients);

                            // The current month is preferred when it has notes in the range.
                            // Otherwise the earliest month in the list is selected.
                            var mm = Listeclients.Where(x => x.id == Convert.ToInt32(DateTime.Now.Year + "" + DateTime.Now.Month.ToString("00"))).FirstOrDefault();
                            if (mm != null)
                            {
                                Selectedclient = mm;
                            }
                            else
                            {
                                Selectedclient = Listeclients.FirstOrDefault();
                            }

                            break;


                        // Commercial and Etat fall here. The selection is cleared while IsGroup
                        // becomes true, so filtercblt returns early and the previous
                        // FilterExpression is kept.
                        default:
                            Selectedclient = null;
                            break;
                    }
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
        /// This mirrors firststart. Because the constructor already set _isloaded, in practice this
        /// reapplies the saved selection and ensures a group is selected.
        /// </summary>
        public override void OnLoaded()
        {
            try
            {


                base.OnLoaded();

                mygroupeproduit _select = Selectedclient;//get value with date change  
                if (_isloaded == false)
                {
                    _select = null;

                }
                if (_isloaded == false)
                {
                    _isloaded = true;
                    if (Myafficheid == 1)
                    {
                        //filtre tous
                        IsGroup = false;
                        TypeGroupe = "Tous";

                    }
                    else if (Myafficheid == 0)
                    {
                        //filtre par client                       
                        IsGroup = true;
                        TypeGroupe = "Client";

                    }
                    
                    else if (Myafficheid == 2)
                    {
                        // filtre par user                       
                        IsGroup = true;
                        TypeGroupe = "Utilisateur";

                    }
                    else if (Myafficheid == 3)
                    {
                        // filtre par commercial
                        IsGroup = true;
                        TypeGroupe = "Commercial";

                    }
                    else if (Myafficheid == 4)
                    {
                        //filtre par Mois                       
                        IsGroup = true;
                        TypeGroupe = "Mois";

                    }
                    else if (Myafficheid == 5)
                    {
                        //filtre par etat                      
                        IsGroup = true;
                        TypeGroupe = "Etat";

                    }
                    this.RaisePropertyChanged(x => x.TypeGroupe);
                    RemplirGroupe(TypeGroupe);
                    Valider();

                }
                if(_select != null) { Selectedclient = _select; }
               
                if (IsGroup)
                {
                    if (Selectedclient == null)
                    {
                        Selectedclient = Listeclients.FirstOrDefault();
                    }
                }



            }
            catch (Exception ex)
            {
            }

        }
        #endregion

        #region Properties

        /// <summary>
        /// Loaded once, without change tracking, on first read. If the query throws, null is
        /// returned and the field stays null, so the next read tries again.
        /// </summary>
        public ObservableCollection<user> myusers
        {
            get
            {
                try
                {
                    if (_myusers == null)
                    {
                        _myusers =new ObservableCollection<user>( mycontext.users.AsNoTracking());
                    }
                    return _myusers;
                }
                catch (Exception ex)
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

        mygroupeproduit mySelectedclient;
        /// <summary>
        /// Assigning the same instance does nothing. A new non-null value reapplies the whole
        /// filter through Valider before the change is announced, while null only raises the
        /// notification.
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
                    return;
                mySelectedclient = value;
                if (mySelectedclient != null)
                {
                    Valider();
                }
                this.RaisePropertyChanged(x => x.Selectedclient);
            }
        }


       

        /// <summary>
        /// Loaded on first read. It is used by filtercblt both to name the selected states and to
        /// tell whether all states are selected.
        /// </summary>
        public ObservableCollection<etatbl> etats
        {
            get
            {
                try
                {
                    if (_etats == null)
                    {
                        _etats = new ObservableCollection<etatbl>(mycontext.etatbls);
                    }

                    return _etats;
                }
                catch (Exception ex)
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

        #endregion
        #region Initialization

        /// <summary>
        /// Only the base runtime initialization runs; data setup happens in the constructor and in
        /// OnLoaded.
        /// </summary>
        protected override void OnInitializeInRuntime()
        {
            base.OnInitializeInRuntime();
        }

        #endregion

        #region Add

        /// <summary>
        /// The new note gets its own unit of work (Individual policy) and is opened as a tab whose
        /// key is built from a fixed prefix plus the long date text. ParentViewModel links the
        /// detail back to this list.
        /// </summary>
        public override void New()
        {
            try
            {
                var initInfo = new ViewModelInitInfo
                {
                    UnitOfWorkPolicy = UnitOfWorkPolicy.Individual,
                    UnitOfWorkFactory = null,
                    IsSharedTreeRoot = false
                };
                string documentType = "cbltViewNew" + DateTime.Now.ToLongDateString();
                long? _ClientId = mydbinit.CurrentUser.clientid;
                var viewModel = cbltViewModel.Create(null, initInfo, documentType);
                viewModel.ParentViewModel = this;
                DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Galvalia.Views.cbltView(viewModel) { DataContext = viewModel },"Nouveau BL Transport", documentType));

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }

        #endregion
        #region Edit
        /// <summary>
        /// PrimaryKey tells the detail view model which note to load. The tab key "cblt {id}" and
        /// the title use the note's id and number.
        /// </summary>
        public override void Edit(cblt projectionEntity)
        {
            try
            {
                if (projectionEntity != null)
                {                    var initInfo = new ViewModelInitInfo
                    {
                        UnitOfWorkPolicy = UnitOfWorkPolicy.Individual,
                        PrimaryKey = projectionEntity.cbltid,
                        UnitOfWorkFactory = null,
                        IsSharedTreeRoot = false,

                    };
                    string documentType = string.Format("cblt {0}", projectionEntity.cbltid);
                    var viewModel = cbltViewModel.Create(null, initInfo, documentType);
                    viewModel.ParentViewModel = this;
                    DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Galvalia.Views.cbltView(viewModel) { DataContext = viewModel }, string.Format("BL Transport {0}", projectionEntity.cbltnumero), documentType));
                    
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }
        #endregion
        #region Delete

        /// <summary>
        /// The order of checks matters. Notes flagged as transferred are skipped silently, then
        /// permission is checked, and only after that does the user confirm.
        /// </summary>
        public override void Delete(cblt projectionEntity)
        {
            // The removal uses a new departmentContext rather than the view model's unit of work,
            // and that context is disposed when the using block ends.
            try
            {
                if (projectionEntity == null)
                {
                    return;
                }
                if(projectionEntity.transfere == true) { return; }
                if (mydbinit.verifdroitbyname("deletedocvente")== false)
                {
                    DXMessageBox.Show("Suppression non autorisé");
                    return;
                }

                if (DXMessageBox.Show("Confirmation", Localization.ViewResources.Confirmation_Delete_row, System.Windows.MessageBoxButton.YesNo) == MessageBoxResult.No) { return; }
                using (departmentContext _context = new departmentContext())
                {
                    try
                    {
                        _context.cblts.Remove(projectionEntity);
                        _context.SaveChanges();
                    }
                    catch (Exception ex)
                    {
                        DXMessageBox.Show(ex.Message);
                    }
                }
                OnEntityDeleted(projectionEntity.cbltid, projectionEntity);

                LoadEntities(true);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }
        #endregion Delete
        #region Refresh
        /// <summary>
        /// The grouping list is rebuilt before the base refresh, so the list and its selection
        /// reflect the current date range.
        /// </summary>
        public override void Refresh()
        {
            RemplirGroupe(TypeGroupe);
            base.Refresh();
            if (refrechcolumns == true)
            {
                // The view id is saved before the views are reloaded and written back afterwards.
                // Once loadgrid has run, writing it back also sends "Myviewrefrech" through the
                // setter.
                int _myview = Myviewid;
                _view = mydbinit.GetListMasterview("cbltCollectionView", mycontext);
                this.RaisePropertyChanged(x => x.Lookupviews);
                Myviewid = _myview;
                this.RaisePropertyChanged(x => x.Myviewid);
            }
        }
        #endregion
        #region Myreset

        [Command]
        public void MyReset()
        {
            try
            {

                datedebut =null;
                datefin =null;
                Tilestatus = "";
                if (Selectedetats != null)
                {
                    Selectedetats.Clear();
                }
                Tileetat = "";
                indexstatus = 0;
                Valider();

            }
            catch (Exception ex)
            {
            }

        }

        #endregion

        #region valider

        [Command]
        public void Valider()
        {
            try
            {
                ISOPEN = false;
                this.RaisePropertyChanged(x => x.ISOPEN);

                filtercblt();

                if (grid_detail != null)
                {


                    // The column for the active grouping is hidden, because every visible row
                    // shares that value. For example, Client hides client.nom and Etat hides
                    // etatbl.libelle.
                    if (grid_detail.Columns.Where(x => x.FieldName == "client.nom").FirstOrDefault() != null)
                    {
                        grid_detail.Columns.Where(x => x.FieldName == "client.nom").FirstOrDefault().Visible = (TypeGroupe != "Client");
                    }
                    if (grid_detail.Columns.Where(x => x.FieldName == "employee.name").FirstOrDefault() != null)
                    {
                        grid_detail.Columns.Where(x => x.FieldName == "employee.name").FirstOrDefault().Visible = (TypeGroupe != "Commercial");
                    }
                    if (grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault() != null)
                    {
                        grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault().Visible = (TypeGroupe != "Utilisateur");
                    }
                    if (grid_detail.Columns.Where(x => x.FieldName == "etatbl.libelle").FirstOrDefault() != null)
                    {
                        grid_detail.Columns.Where(x => x.FieldName == "etatbl.libelle").FirstOrDefault().Visible = (TypeGroupe != "Etat");
                    }

                }

              

                Tilefiltre = "Filtre     " + TileClient + "    " + MycurrentFilterDate + "   " + Tileetat + "         " + Tilestatus;
                this.RaisePropertyChanged(x => x.Tilefiltre);
            }
          
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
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
        /// Builds one predicate from up to three parts: state and payment status, the date range,
        /// and the selected group. It then assigns the predicate to FilterExpression.
        /// </summary>
        void filtercblt()
        {
            //filter cblts with filter  controls   
            try
            {
                if (IsGroup)
                {
                    if (Selectedclient == null)
                    {
                        return;
                    }
                }
                Expression<Func<cblt, bool>> filterdate = null;
                Expression<Func<cblt, bool>> filterstat = null;

                MycurrentFilterDate = "";
         
                CultureInfo cul = CultureInfo.CurrentCulture;


                //filtre etat
                var distetatid = new List<int>(); // all ids
                // distetatid starts empty and receives only the ids of the selected states.
                if (Selectedetats != null)
                {
                    foreach (etatbl etat in Selectedetats)
                    {
                        distetatid.Add(etat.etatblid);
                    }
                }

                bool isetat = true;
                // An empty selection and a selection of every state both mean no state
                // restriction. With 5 states, picking 2 filters on those 2, while picking 0 or all
                // 5 does not.
                if ((distetatid.Count == 0) || (distetatid.Count == etats.Count))
                {
                    isetat = false;
                }
                if (isetat == true)
                {
                    Tileetat = "Etat :";

                    foreach (var _etat in etats.Where(x => distetatid.Contains(x.etatblid)))
                    {
                        Tileetat = Tileetat + " " + _etat.libelle;
                    }
                    this.RaisePropertyChanged(x => x.Tileetat);

                }
                else
                {
                    Tileetat = "";
                    this.RaisePropertyChanged(x => x.Tileetat);
                }

                // 0 keeps every status. 1 keeps notes with nothing left to pay. 2 keeps notes with
                // a deposit above zero but below totalttc. 3 keeps notes with an amount still due.
                // Any other value leaves filterstat null.
                switch (indexstatus)
                {
                    case 0:
                        filterstat = m =>(isetat == true) ? distetatid.Contains(m.etatblid) : true;
                        break;
                    case 1:
                        filterstat = m =>((isetat==true) ? distetatid.Contains(m.etatblid) : true) && m.netapayer == 0;
                        break;
                    case 2:
                        filterstat = m => ((isetat == true) ? distetatid.Contains(m.etatblid) : true) && m.acompte > 0 && m.acompte < m.totalttc;
                        break;
                    case 3:// non regle
                        filterstat = m => ((isetat == true) ? distetatid.Contains(m.etatblid) : true) && m.netapayer > 0;
                        break;
                    default:


                        break;
                }
             
                if (datedebut.HasValue == true)
                {

                    if (datefin.HasValue == true)
                    {
                        // These lambdas reach datedebut and datefin through the view model, so the
                        // values used are the ones current when the query runs, not when it is
                        // built. The group values below, by contrast, are first copied into
                        // locals.
                        filterdate = m => m.cbltdate.Date >= Convert.ToDateTime(datedebut).Date && m.cbltdate.Date <= Convert.ToDateTime(datefin).Date;
                        MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString() + " AU :" + Convert.ToDateTime(datefin).ToShortDateString();
                    }
                    else
                    {
                        filterdate = m => m.cbltdate.Date >= Convert.ToDateTime(datedebut).Date;
                        MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString();
                    }
                }
                else
                {
                    if (datefin.HasValue == true)
                    {
                        filterdate = m => m.cbltdate.Date <= Convert.ToDateTime(datefin).Date;
                        MycurrentFilterDate = "Date  AU :" + Convert.ToDateTime(datefin).ToShortDateString();
                    }                  
                }

                // filter stays null when there is no status part and no date part, for example
                // when indexstatus is outside 0 to 3 and both dates are null.
                Expression<Func<cblt, bool>> filter = null;
                if (filterstat != null && filterdate != null)
                {
                    filter = And(filterdate, filterstat);
                }
                else if (filterstat != null)
                {
                    filter = filterstat;
                }
                else if (filterdate != null)
                {
                    filter = filterdate;
                }


                Expression<Func<cblt, bool>> filterClient = null;
                TileClient = "";

                if (IsGroup == true)
                {
                    // Copied into a local, so the predicate keeps this id even if Selectedclient
                    // changes later.
                    var _selid = Selectedclient.id;
                    switch (TypeGroupe)
                    {
                        case "Client":
                            TileClient = "Client :" + Selectedclient.libelle;
                            filterClient = m => m.clientid == _selid;
                            filter = And(filter, filterClient);
                            break;
                        case "Utilisateur":
                            TileClient = "User :" + Selectedclient.libelle;
                            // An id of 0 or below matches notes with no userid. Any positive id
                            // matches that user.
                            filterClient = m => (_selid > 0) ? m.userid == _selid : m.userid == null;
                            filter = And(filter, filterClient);
                            break;
                        case "Etat":
                            TileClient = "Etat :" + Selectedclient.libelle;
                            filterClient = m => m.etatblid == _selid;
                            filter = And(filter, filterClient);
                            break;
                        case "Mois":
                            int annee = 0;
                            int mois = 0;
                            // This reverses the month id built in RemplirGroupe: the first four
                            // characters are the year and the next two the month, so the id needs
                            // exactly a four-digit year.
                            string idmois = Selectedclient.id.ToString();
                            annee = Convert.ToInt32(idmois.Substring(0, 4));
                            mois = Convert.ToInt32(idmois.Substring(4, 2));
                            TileClient = "Mois :" + Selectedclient.libelle;
                            filterClient = m => m.cbltdate.Year == annee && m.cbltdate.Month == mois;
                            filter = And(filter, filterClient);

                            break;
                        // Commercial, and any other value, adds no group predicate and leaves
                        // TileClient empty.
                        default:
                            break;
                    }
                }
            
                this.RaisePropertyChanged(x => x.TileClient);

                FilterExpression = filter;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region grid and views
        [Command]
        public virtual void loadgrid(Object obj)
        {
            try
            {
                MyfirstSorting = true;
                if (obj != null && grid_detail == null)
                {
                    grid_detail = (GridControl)obj;
                    Affectcolumns(grid_detail, Myviewid, Classename);
                    if (grid_detail != null)
                    {
                        if (grid_detail.Columns.Where(x => x.FieldName == "client.nom").FirstOrDefault() != null)
                        {
                            grid_detail.Columns.Where(x => x.FieldName == "client.nom").FirstOrDefault().Visible = (TypeGroupe != "Client");
                        }
                        if (grid_detail.Columns.Where(x => x.FieldName == "employee.name").FirstOrDefault() != null)
                        {
                            grid_detail.Columns.Where(x => x.FieldName == "employee.name").FirstOrDefault().Visible = (TypeGroupe != "Commercial");
                        }
                        if (grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault() != null)
                        {
                            grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault().Visible = (TypeGroupe != "Utilisateur");
                        }
                        if (grid_detail.Columns.Where(x => x.FieldName == "etatbl.libelle").FirstOrDefault() != null)
                        {
                            grid_detail.Columns.Where(x => x.FieldName == "etatbl.libelle").FirstOrDefault().Visible = (TypeGroupe != "Etat");
                        }
                    }
                }
                // From here on, changing Myviewid sends the "Myviewrefrech" message, because the
                // grid it affects now exists.
                _is_first = false;

            }          
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        [Command]
        public void Print(string obj)
        {
            try
            {
                switch (obj)
                {
                    case "0":
                        // print  one document
                        if (SelectedEntity != null)
                        {
                            mycalcul.PrintMycblt(SelectedEntity, false, false, false);
                        }

                        break;
                    case "1":
                        // print  multiple document
                        if (grid_detail.SelectedItems != null && grid_detail.SelectedItems.Count > 1)
                        {

                            mycalcul.PrintMycbltmultiple(new ObservableCollection<cblt>((grid_detail.SelectedItems as ObservableCollection<object>).Select(x => x as cblt).ToList()));
                        }
                        else
                        {
                            mycalcul.PrintMycbltmultiple(new ObservableCollection<cblt>((grid_detail.VisibleItems as ObservableCollection<object>).Select(x => x as cblt).ToList()));
                        }
                        break;
                    case "2":
                        // print  Documents filtered
                        string mfilter = "";
                        // The caption includes only the dates that are set. With only datefin set,
                        // it starts with " AU :".
                        if (datedebut!=null) { mfilter = mfilter + "Periode DU : "+ datedebut.Value.ToShortDateString(); }
                        if (datefin != null) { mfilter = mfilter + " AU : " + datefin.Value.ToShortDateString(); }
                        mycalcul.PrintMycbltliste(new ObservableCollection<cblt>((grid_detail.VisibleItems as ObservableCollection<object>).Select(x => x as cblt).ToList()),mfilter);
                        break;

                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);

            }
        }
        

        /// <summary>
        /// Set by loadgrid. Valider, Print and OnEntitiesAssigned read it directly.
        /// </summary>
        public GridControl grid_detail { get; set; }
        private int _Myviewid;
        public int Myviewid
        {
            get { return _Myviewid; }
            // The change is always raised. The refresh message is sent only after loadgrid has run
            // and while refrechcolumns is true.
            set
            {
                _Myviewid = value;
                this.RaisePropertyChanged(x => x.Myviewid);
                if (_is_first == false && refrechcolumns == true)
                {
                    Messenger.Default.Send<string>("Myviewrefrech");
                }
            }
        }
        private masterview _Selectedview;

        public masterview Selectedview
        {
            get { return _Selectedview; }
            set
            {
                _Selectedview = value;
                this.RaisePropertyChanged(x => x.Selectedview);
            }
        }
        private List<masterview> _view;
        public List<masterview> Lookupviews
        {
            // Every read runs the saved-view query again and overwrites _view, so a value set
            // through the setter is replaced on the next read. If the query throws, null is
            // returned.
            get
            {
                try
                {
                    _view = mydbinit.GetListMasterview("cbltCollectionView", mycontext);
                    return _view;
                }
                catch (Exception ex)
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
        #endregion
    }
}
