/*
 * Edits the packaging-formula lines (rows of the formuleemballages table) that belong to the
 * nomenclature loaded as Entity. The view hands over its grid through a command, after which the
 * editor starts in add mode. Selecting a line copies its values into edit fields. Saving or
 * deleting uses a short-lived context, then reloads the line list, resets the editor, refreshes
 * the parent nomenclatureViewModel and reloads the entity. When mydbinit.isproductionmelange is
 * set, the quantity and percentage fields recompute each other from Entity.qte, with the changeq
 * and changep flags preventing the two setters from bouncing.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using Syncfusion.UI.Xaml.Grid;
using DevExpress.Xpf.Grid.LookUp;
using System.Collections.Generic;
using System.ComponentModel;
using Galvalia.Common;
using static System.Net.Mime.MediaTypeNames;
using System.Data;
using Galvalia.departmentContextDataModel;
using Microsoft.EntityFrameworkCore;
using Galvalia.Model;
using Galvalia.Localization;

namespace Galvalia.ViewModels
{
    /// <summary>
    /// Keyed by nomenclatureid over the nomenclatures set, so Entity is the parent nomenclature
    /// whose formula lines are listed and edited here.
    /// </summary>
    public class formuleemballageViewModel : SingleObjectViewModel<nomenclature, int, IdepartmentContextUnitOfWork>
    {
        private departmentContext _context;
        /// <summary>
        /// Created lazily on first read and used only for the AsNoTracking list queries; every
        /// insert, update and delete opens its own departmentContext instead.
        /// </summary>
        protected departmentContext mycontext { get { return _context ?? (_context = new departmentContext()); } set { _context = value; } }
        SfDataGrid gridformuleemballage = null;
        LookUpEdit mylook = null;
        /// <summary>
        /// Goes through ViewModelSource so the generated subclass wires the [Command] methods and
        /// notifies for virtual properties; the constructor is protected for that reason.
        /// </summary>
        public static formuleemballageViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        {
           
            return ViewModelSource.Create(() => new formuleemballageViewModel(unitOfWorkFactory));
        }
        private int _TabIndex;
        /// <summary>
        /// Starts true, but is overwritten as soon as the grid arrives: only users whose
        /// userdroitid is 1 keep cost visibility.
        /// </summary>
        private bool _ShowCout = true;

        public string FieldCout = "cout";
        public bool ShowCout
        {
            get { return _ShowCout; }
            set { _ShowCout = value; }
        }
        public string FieldCoutunitaire { get; set; }
        private bool _showProductsPanel = true;
        private bool _detenabled = true;
        /// <summary>
        /// Inverted flag: true means idle. The save sets it to false while it runs, and
        /// SaveformuleemballageCanExecute refuses while it is false.
        /// </summary>
        private bool Busy = true;
        public bool ShowProductsPanel
        {
            get { return _showProductsPanel; }
            set { _showProductsPanel = value; }
        }
        /// <summary>
        /// The search panel starts hidden and showpourcentage follows the production-mix flag.
        /// These plain, non-virtual properties get no automatic notification, so they are raised by
        /// hand here.
        /// </summary>
        protected formuleemballageViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
            : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(),
                  x => x.nomenclatures, x => x.nomenclatureid)
        {
            GetgridformuleemballageCommand = new DelegateCommand<object>(ExecuteGetgridformuleemballageCommand);
            GetLookUpEditCommand = new DelegateCommand<object>(ExecuteGetLookUpEditCommand);
            SaveformuleemballageCommand = new RelayCommand(ExecuteSaveformuleemballage, SaveformuleemballageCanExecute);
            ShowProductsPanel = false;
            Detenabled=true;
            showpourcentage = mydbinit.isproductionmelange;
            this.RaisePropertyChanged(vm => vm.showpourcentage);
            this.RaisePropertyChanged(vm => vm.ShowProductsPanel);
            this.RaisePropertyChanged(vm => vm.Detenabled);
        }
        [Command]
        public void OpenSearchPanel()
        {
            ShowProductsPanel = true;
            this.RaisePropertyChanged(vm => vm.ShowProductsPanel);
        }
        [Command]
        public void CloseSearchPanel()
        {
            ShowProductsPanel = false;
            this.RaisePropertyChanged(vm => vm.ShowProductsPanel);
        
        }
        public int TabIndex
        {
            get
            {
                return _TabIndex;
            }
            set
            {
                _TabIndex = value;
            }
        }

     
        private void Inpc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            
        }
        public bool Detenabled
        {
            get
            {
                return _detenabled;
            }
            set
            {
                _detenabled = value;
            }
        }
        public ICommand GetgridformuleemballageCommand { get; private set; }
        public ICommand GetLookUpEditCommand { get; private set; }
        bool _showpourcentage = true;
  
        public bool showpourcentage
        {
            get
            {
                return _showpourcentage;
            }
            set
            {
                _showpourcentage = value;
            }
        }
      
        private void ExecuteGetLookUpEditCommand(object obj)
        {
            
        }
        /// <summary>
        /// Runs when the view passes its grid. Anything other than an SfDataGrid leaves the field
        /// null, so the next member access throws and is swallowed. Otherwise the cost right is
        /// read, the editor is reset to a blank add-mode line, and groups are expanded.
        /// </summary>
        private void ExecuteGetgridformuleemballageCommand(object obj)
        {
            try
            {
                if (obj != null)
                {
                    gridformuleemballage = obj as SfDataGrid;
                    _ShowCout = mydbinit.CurrentUser.userdroitid == 1;
                    this.RaisePropertyChanged(vm => vm.ShowCout);
                    Selectedformuleemballage = new Galvalia.Model.formuleemballage();
                    ISADD = true;
                    this.RaisePropertyChanged(vm => vm.ISADD);
                    MyCurrentItem = null;
                    gridformuleemballage.GroupCaptionTextFormat = "{Key}";
                    // The summary title is replaced only when a summary row exists and the cost is
                    // hidden.
                    if (gridformuleemballage.TableSummaryRows.Count>0 && !ShowCout)
                    {
                        gridformuleemballage.TableSummaryRows[0].Title = "Nombre Lignes: {ProductCount}                        Pourcentage : {Pourcentage}";
                    }
                    gridformuleemballage.ExpandAllGroup();

                }

            }
            catch (Exception)
            {

            }


        }
        /// <summary>
        /// Expansion is queued at ApplicationIdle so it runs after the grid has finished rebuilding
        /// its groups, not during the collection change.
        /// </summary>
        private void GroupColumnDescriptions_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                gridformuleemballage.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new Action(() => {
                    gridformuleemballage.ExpandAllDetailsView();
                }));
            }
            catch (Exception)
            {

            }


        }
        decimal myqte;
        /// <summary>
        /// Setting the quantity derives the percentage from the nomenclature total in
        /// production-mix mode. Example: Entity.qte 200 and a value of 50 give (50 / 200) * 100 =
        /// 25. A zero or negative total gives 0 rather than dividing.
        /// </summary>
        public decimal Myqte
        {
            get
            {
                return myqte;

            }
            set
            {
                try
                {
                    if (myqte != value)
                    {
                        myqte = value;
                        this.RaisePropertyChanged(x => x.Myqte);
                        // The value is already stored and announced at this point; only the
                        // percentage recomputation is skipped while the percentage setter is
                        // driving this change.
                        if (changep) return;
                        changeq = true;
                        if (mydbinit.isproductionmelange)
                        {
                            if (Entity.qte > 0)
                            {
                                // Writes the backing field rather than Mypourcentage, so the
                                // percentage setter's own recomputation of the quantity is not
                                // triggered.
                                mypourcentage = (value / Entity.qte) * 100;
                            }
                            else
                            {
                                mypourcentage = 0;
                            }
                            this.RaisePropertyChanged(x => x.Mypourcentage);
                        }
                            
                    }

                }
                finally
                {
                    // Runs on every path, including the early return, so changeq never stays set
                    // after the setter exits.
                    changeq = false;
                }
            }
        }
        decimal myqtereel;
        public decimal Myqtereel
        {
            get
            {
                return myqtereel;
            }
            set
            {
                if (myqtereel != value)
                {
                    myqtereel = value;
                }
                this.RaisePropertyChanged(x => x.Myqtereel);

            }
        }
        bool stockclient;
        public bool Stockclient
        {
            get
            {
                return stockclient;
            }
            set
            {
                if (stockclient != value)
                {
                    stockclient = value;
                }
                this.RaisePropertyChanged(x => x.Stockclient);

            }
        }
        decimal mypourcentage;
        bool changep;
        bool changeq;
        /// <summary>
        /// Reverse of Myqte: in production-mix mode the quantity is the percentage of Entity.qte.
        /// Example: total 200 at 25 gives (200 * 25) / 100 = 50. A zero total simply yields 0
        /// without a guard.
        /// </summary>
        public decimal Mypourcentage
        {
            get
            {
                return mypourcentage;

            }
            set
            {
                try
                {
                    if (mypourcentage != value)
                    {
                        mypourcentage = value;
                        this.RaisePropertyChanged(x => x.Mypourcentage);
                        if (changeq) return;
                        changep = true;
                        if (mydbinit.isproductionmelange)
                        { 
                            myqte = (Entity.qte * value) / 100;
                            this.RaisePropertyChanged(x => x.Myqte);
                        }
                            

                    }

                }
                finally
                {
                    // Always cleared on exit, whether or not the value changed or the early return
                    // was taken.
                    changep = false;
                }
            }
        }
        long myProductid;
        public long MyProductid
        {
            get
            {
                return myProductid;

            }
            set
            {
                if (myProductid != value)
                {
                    myProductid = value;
                }
                this.RaisePropertyChanged(x => x.MyProductid);

            }
        }
       
        Galvalia.Model.produit selectedProduct2;
        /// <summary>
        /// Raises on every assignment, even an unchanged one, and forwards the value into
        /// SelectedProduct, which is what the save and CanExecute read.
        /// </summary>
        public Model.produit SelectedProduct2
        {
            get
            {
                return selectedProduct2;

            }
            set
            {
                if (selectedProduct2 != value)
                {
                    selectedProduct2 = value;
                }
                this.RaisePropertyChanged(x => x.SelectedProduct2);
                if (value != null) SelectedProduct = value; else SelectedProduct = null;

            }
        }
        Galvalia.Model.produit selectedProduct;
        /// <summary>
        /// The product the save uses for cost, for the duplicate check and for produitid; the save
        /// body dereferences it unchecked.
        /// </summary>
        public Model.produit SelectedProduct
        {
            get
            {
                return selectedProduct;

            }
            set
            {
                if (selectedProduct != value)
                {
                    selectedProduct = value;
                }
                this.RaisePropertyChanged(x => x.SelectedProduct);
             

            }
        }
        int? myPhaseid = 0;

        public int? MyPhaseid
        {
            get
            {
                return myPhaseid;
            }
            set
            {
                if (myPhaseid != value)
                {
                    myPhaseid = value;
                }
                this.RaisePropertyChanged(x => x.MyPhaseid);

            }
        }
        int mypriorite = 0;
        public int Mypriorite
        {
            get { return mypriorite; }
            set
            {
                if (mypriorite != value)
                {
                    mypriorite = value;
                }
                this.RaisePropertyChanged(x => x.Mypriorite);

            }
        }
        /// <summary>
        /// Receives MyPhaseid after each successful add or update; starts at 1.
        /// </summary>
        int? lastphase = 1;
        Galvalia.Model.phaseproduction selectedPhase;
        public Model.phaseproduction SelectedPhase
        {
            get
            {
                return selectedPhase;

            }
            set
            {
                if (selectedPhase != value)
                {
                    selectedPhase = value;
                }
                this.RaisePropertyChanged(x => x.SelectedPhase);

            }
        }
        Galvalia.Model.formuleemballage myCurrentItem;
        /// <summary>
        /// A null value puts the editor in add mode with a fresh line and zeroed fields. A
        /// different non-null line is loaded into the edit fields. A repeated non-null value does
        /// nothing.
        /// </summary>
        public Galvalia.Model.formuleemballage MyCurrentItem
        {
            get
            {
                return this.myCurrentItem;
            }
            set
            {
                if (value == null)
                {
                    Selectedformuleemballage = new Galvalia.Model.formuleemballage();
                    SelectedProduct2 = null;
                    ISADD = true;
                    this.RaisePropertyChanged(x => x.ISADD);
                    TileEdit = "Détails formuleemballage:" + "Nouveau";
                    changep = true;
                    this.Mypourcentage = 0;
                    this.Myqte = 0;
                    this.Myqtereel = 0;
                    this.Stockclient = false;
                    this.MyProductid = 0;

                }
                if (this.myCurrentItem != value)
                {
                    this.myCurrentItem = value;
                    this.RaisePropertyChanged(x => x.MyCurrentItem);
                    if (MyCurrentItem != null)
                    {
                        Selectedformuleemballage = myCurrentItem;
                        // Order matters in production-mix mode. The percentage is set first and
                        // yields a provisional quantity from Entity.qte. The stored qte is
                        // assigned afterwards, and if it differs it overrides that quantity and
                        // recomputes the percentage from it.
                        Mypourcentage = Selectedformuleemballage.pourcentage;
                        SelectedProduct2 = Selectedformuleemballage.produit;
                        MyProductid = Selectedformuleemballage.produitid;
                        Myqte = Selectedformuleemballage.qte;
                        Mypriorite = Selectedformuleemballage.priorite;
                        this.RaisePropertyChanged(x => x.MyProductid);
                        this.RaisePropertyChanged(x => x.SelectedProduct2);
                        this.RaisePropertyChanged(x => x.Myqte);
                        this.RaisePropertyChanged(x => x.Mypriorite);
                        ISADD = false;
                        this.RaisePropertyChanged(x => x.ISADD);
                        // Reads the line's produit navigation, so a line without a loaded product
                        // would throw here.
                        TileEdit = "Détails formuleemballage:" + Selectedformuleemballage.formuleemballageid.ToString() + " " + Selectedformuleemballage.produit.produitlibelle;

                    }

                }
            }


        }

        /// <summary>
        /// Raises the PropertyChanged event declared in this class, with null-check so an
        /// unsubscribed event is skipped.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        protected void OnPropertyChanged(string propertyName)
        {
            this.OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Replaces the whole collection through the setter so the grid is notified. The query is
        /// filtered to the current nomenclature. Any failure is swallowed, leaving the previous
        /// list in place.
        /// </summary>
        private void remplir_gridformuleemballage()
        {
            try
            {
               
                LookUpformuleemballages = new ObservableCollection<Galvalia.Model.formuleemballage>(Galvalia.Model.formuleemballage.GetfichesuivedetInfo(mycontext.formuleemballages.AsNoTracking().Where(x=>x.nomenclatureid ==Entity.nomenclatureid)).ToList());

                return;
            }
            catch (Exception)
            {

            }
        }
        [Command]
        public void Editformuleemballage()
        {
            try
            {
                ShowProductsPanel = true;
                this.RaisePropertyChanged(vm => vm.ShowProductsPanel);
                return;
            }
            catch (Exception ex)
            {
                MessageBoxService.ShowMessage(ex.Message, "", MessageButton.OK, MessageIcon.Error);
            }

        }
        [Command]
        public void Addformuleemballage(object arr)
        {
            try
            { 
                MyCurrentItem = null;
                ShowProductsPanel = true;
                this.RaisePropertyChanged(vm => vm.ShowProductsPanel);
                return;
            }

            catch (Exception ex)
            {
                MessageBoxService.ShowMessage(ex.Message, "", MessageButton.OK, MessageIcon.Error);


            }
        }
        /// <summary>
        /// Phase lookup over all phaseproductions, with no filter.
        /// </summary>
        public IEntitiesViewModel<Galvalia.Model.phaseproduction> LookUpPhases { get { return GetLookUpEntitiesViewModel(x => x.LookUpPhases, y => y.phaseproductions, null); } }
        /// <summary>
        /// Product lookup restricted to typeproduitid 2 and shaped by produit.GetProduitInfo3.
        /// </summary>
        public IEntitiesViewModel<Model.produit> LookUpproduits { get { return GetLookUpProjectionsViewModel(x => x.LookUpproduits, y => y.produits, query => Model.produit.GetProduitInfo3 (query.Where(x=>x.typeproduitid ==2))); } }
        ObservableCollection<formuleemballage> _LookUpformuleemballages;

        

        /// <summary>
        /// Busy is set to false first so the command is disabled, and the body is queued on the
        /// current dispatcher. After either an add or an update, the list is reloaded, the editor
        /// and product are cleared, the parent view model refreshes, and the entity is reloaded so
        /// totals follow the change.
        /// </summary>
        private async void ExecuteSaveformuleemballage(object o)
        {
            Busy=false;
            await System.Windows.Threading.Dispatcher.CurrentDispatcher.InvokeAsync(() =>
            {

                try
                {
                    
                    decimal cout = 0;
                    // The cost depends on mydbinit.modecout. For example, mode 0 with pamp 3.5 and
                    // quantity 10 gives 35. Any mode other than 0, 1 or 2 stores a cost of 0.
                    switch (mydbinit.modecout)
                    {
                        //pamp
                        case 0:
                            cout = SelectedProduct.pamp * Myqte;
                            break;
                        // dernier achat
                        case 1:
                            cout = SelectedProduct.dernachat * Myqte;
                            break;

                        // achat ht remise
                        case 2:
                            cout = SelectedProduct.ht_achat * (1 - SelectedProduct.ht_achat / 100) * Myqte;
                            break;

                        default: break;
                    }
                    if (ISADD)
                    {
                        // A product can appear only once per nomenclature. The return leaves the
                        // queued body early, while the finally block still restores Busy.
                        var existcomp = LookUpformuleemballages.Where(x => x.produitid == SelectedProduct.produitid).FirstOrDefault();
                        if (existcomp != null)
                        {
                            MessageBox.Show("Composant Existe déja");
                            return;
                        }
                        int priority = Mypriorite;
                        // A priority of 0 means none was entered, so the new line takes
                        // mycalcul.Count over the current lines plus one.
                        if (priority == 0) priority = mycalcul.Count(LookUpformuleemballages) + 1;
                        using (Model.departmentContext cnt = new Model.departmentContext())
                        {

                            // The new line is inserted through its own context, which is disposed
                            // right after SaveChanges.
                            cnt.formuleemballages.Add(new Model.formuleemballage() { nomenclatureid = Entity.nomenclatureid, produitid = SelectedProduct.produitid, qte = Myqte, pourcentage = Mypourcentage, cout = cout,priorite= priority });
                            cnt.SaveChanges();
                        }
                        lastphase = MyPhaseid;
                    }
                    else
                    {
                        using (Model.departmentContext cnt = new Model.departmentContext())
                        {
                            // The edited line is a detached object from the no-tracking list. Its
                            // fields are overwritten from the editor, then it is attached and
                            // marked Modified so every column is written back.
                            Selectedformuleemballage.produit = this.SelectedProduct;
                            Selectedformuleemballage.produitid = this.SelectedProduct.produitid;
                            Selectedformuleemballage.qte = this.Myqte;
                            Selectedformuleemballage.pourcentage = Mypourcentage;
                            Selectedformuleemballage.cout = cout;
                            Selectedformuleemballage.priorite = Mypriorite;
                            cnt.formuleemballages.Attach(Selectedformuleemballage);
                            cnt.Entry<Model.formuleemballage>(Selectedformuleemballage).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                            cnt.SaveChanges();
                            lastphase = MyPhaseid;

                        }
                    }
                    remplir_gridformuleemballage();
                    MyCurrentItem = null;
                    this.SelectedProduct = null;
                    // The parent is assumed to be a nomenclatureViewModel. Any other parent type
                    // makes the call below throw, and that error lands in the generic message box
                    // after the save has already been committed.
                    ParentViewModel = ParentViewModel as nomenclatureViewModel;
                    (this.ParentViewModel as nomenclatureViewModel).myrefresh();
                    LoadEntityByKey(Entity.nomenclatureid);



                }
                catch (DbException exDb)
                {

                    MessageBox.Show(exDb.Message, "Erreur: " + exDb.HResult, MessageBoxButton.OK, MessageBoxImage.Error);

                }
                catch (Exception ex)
                {


                    MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);

                }
                finally
                {
                    Busy=true;
                }
                
            });
            // Also reset after the await, in addition to the finally inside the queued body.
            Busy = true;
        }

  

        /// <summary>
        /// Requires a product and a positive quantity, plus a positive percentage in production-mix
        /// mode, and is always false while a save is running.
        /// </summary>
        private bool SaveformuleemballageCanExecute(object o)
        {

            if(mydbinit.isproductionmelange)
            {
                if (this.SelectedProduct == null || Myqte <= 0 || Mypourcentage <= 0 || Busy == false) return false;
            }
            else
            {
                if (this.SelectedProduct == null || Myqte <= 0  || Busy == false) return false;
            }
            return true ;
        }
        [Command]
        public void Refreshformuleemballage(object arr)
        {
            try
            {
                remplir_gridformuleemballage();
                MyCurrentItem = null;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);


            }
        }
        [Command]
        public void Deleteformuleemballage(object arr)
        {
            try
            {
                if (myCurrentItem == null) return;
                if (DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No) return;
                using (Model.departmentContext cnt = new Model.departmentContext())
                {
                    var cmd = cnt.formuleemballages.Where(x => x.formuleemballageid == myCurrentItem.formuleemballageid).FirstOrDefault();
                    if (cmd != null)
                    {
                        cnt.formuleemballages.Remove(cmd);
                        cnt.SaveChanges();
                    }
                }
                remplir_gridformuleemballage();
                MyCurrentItem = null;
                ParentViewModel = ParentViewModel as nomenclatureViewModel;
                (this.ParentViewModel as nomenclatureViewModel).myrefresh();
                LoadEntityByKey(Entity.nomenclatureid);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);


            }
        }



        /// <summary>
        /// Virtual so the POCO-generated subclass raises change notification for it; the editor
        /// title is written here.
        /// </summary>
        public virtual string TileEdit
        {
            get;
            set;
        }
        public virtual string Tileformuleemballage
        {
            get;
            set;
        }
        /// <summary>
        /// Not virtual, so unlike TileEdit it gets no automatic notification; every writer raises
        /// it explicitly.
        /// </summary>
        public bool ISADD
        {
            get;
            set;
        }
        public virtual bool ISADD2
        {
            get;
            set;
        }
        public System.Windows.Input.ICommand SaveformuleemballageCommand { get; set; }
        /// <summary>
        /// The getter loads the lines once, and only when an entity exists and is not new. Later
        /// reloads go through the setter. A failed load is swallowed and leaves the collection
        /// null.
        /// </summary>
        public ObservableCollection<Galvalia.Model.formuleemballage> LookUpformuleemballages
        {
            get {
                try
                {
                    if (_LookUpformuleemballages == null && Entity != null && !IsNew())
                    {
                        _LookUpformuleemballages = new ObservableCollection<Galvalia.Model.formuleemballage>(Galvalia.Model.formuleemballage.GetfichesuivedetInfo(mycontext.formuleemballages.AsNoTracking().Where(x => x.nomenclatureid == Entity.nomenclatureid)).ToList());

                    }
                }
                catch (Exception)
                {
                }
                return _LookUpformuleemballages;
            }
            set
            {
                _LookUpformuleemballages = value;
                this.RaisePropertyChanged(x => x.LookUpformuleemballages);
            }
        }
        Galvalia.Model.formuleemballage selectedformuleemballage;
        /// <summary>
        /// A same-reference assignment returns before raising, so re-selecting the same object does
        /// not notify.
        /// </summary>
        public Galvalia.Model.formuleemballage Selectedformuleemballage
        {
            get
            {
                return selectedformuleemballage;
            }
            set
            {
                if (selectedformuleemballage == value) return;
                selectedformuleemballage = value;
                this.RaisePropertyChanged(x => x.Selectedformuleemballage);
            }
        }
        [Command]
        public void Afficherformuleemballage(object obj)
        {
            try
            {
                RefreshLookUpCollections(true);
            }
            catch (Exception)
            {

            }


        }
    }


}
