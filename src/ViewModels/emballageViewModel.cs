/*
 * Edits the emballage rows that belong to one fichesuiveuse record, which the DevExpress base
 * class loads by fichesuiveuseid. The view passes its SfDataGrid in through
 * GetgridemballageCommand, and rows are read without tracking from a long-lived departmentContext
 * into LookUpemballages. Assigning MyCurrentItem copies a row into the editing properties
 * (SelectedProduct, Myqte, Mypourcentage, Mypriorite), and assigning null switches to add mode.
 * The save command prices the selected produit, inserts or updates the row in its own context on a
 * background task, then reloads the grid and refreshes the parent fichesuiveuseViewModel. When
 * mydbinit.isproductionmelange is set, Myqte and Mypourcentage keep each other in step.
 */
using DevExpress.Data.Filtering;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.UI;
using DevExpress.Mvvm.ViewModel;
using Galvalia.Common;
using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using Syncfusion.UI.Xaml.Grid;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Galvalia.Localization;
namespace Galvalia.ViewModels
{
    /// <summary>
    /// The generic arguments bind this view model to fichesuiveuse entities with long keys. Entity
    /// is the loaded fichesuiveuse, and its fichesuiveuseid, qte, qtereel and siteid drive the
    /// queries and the cost arithmetic below.
    /// </summary>
    public class emballageViewModel : SingleObjectViewModel<fichesuiveuse, long, IdepartmentContextUnitOfWork>
    {
        private departmentContext _context { get; set; }
        /// <summary>
        /// Created on first read and then reused for every grid reload. It is separate from the
        /// base unit of work and from the short-lived contexts used to save and delete. Reads
        /// through it use AsNoTracking, so reloading does not leave the loaded rows tracked.
        /// </summary>
        protected departmentContext mycontext
        {
            get { if (_context == null) _context = new departmentContext(); return _context; }
            set { _context = value; }
        }
        /// <summary>
        /// Goes through ViewModelSource so the POCO proxy supplies commands for the [Command]
        /// methods and change notification for the virtual properties. A null factory is replaced
        /// with the default one in the constructor.
        /// </summary>
        public static emballageViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        {
            return ViewModelSource.Create(() => new emballageViewModel(unitOfWorkFactory));
        }
        private int _TabIndex;
        private bool _ShowCout = true;
        private DevExpress.Xpf.Grid.LookUp.LookUpEdit mylook;
        /// <summary>
        /// These flags stop re-entry between Myqte and Mypourcentage. changep is set while
        /// Mypourcentage is writing the quantity, and changeq is set while Myqte is writing the
        /// percentage.
        /// </summary>
        private bool changep = false;
        private bool changeq = false;
        public string FieldCout = "cout";
        private SfDataGrid gridemballage;
        /// <summary>
        /// ExecuteGetgridemballageCommand sets this from the user's rights. The setter raises no
        /// notification, so that command raises it itself.
        /// </summary>
        public bool ShowCout { get { return _ShowCout; } set { _ShowCout = value; } }
        public string FieldCoutunitaire { get; set; }
         
        private bool _showProductsPanel = true;

        /// <summary>
        /// The setter does not notify, so every command that changes the panel raises
        /// ShowProductsPanel itself afterwards.
        /// </summary>
        public bool ShowProductsPanel
        {
            get { return _showProductsPanel; }
            set
            {
                _showProductsPanel = value;
            }
        }
        [Command()]
        public void OpenSearchPanel()
        {
            ShowProductsPanel = true;
            this.RaisePropertyChanged(vm => vm.ShowProductsPanel);
        }
        [Command()]
        public void CloseSearchPanel()
        {
            ShowProductsPanel = false;
            this.RaisePropertyChanged(vm => vm.ShowProductsPanel);
        }
        /// <summary>
        /// The base receives the collection and key selectors that LoadEntityByKey uses to find the
        /// fichesuiveuse. Save runs through a RelayCommand gated by SaveemballageCanExecute. The
        /// flags are raised by hand because their setters do not notify.
        /// </summary>
        protected emballageViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
            : base(unitOfWorkFactory ?? global::Galvalia.departmentContextDataModel.UnitOfWorkSource.GetUnitOfWorkFactory(),x => x.fichesuiveuses, x => x.fichesuiveuseid)
        {
            GetgridemballageCommand = new DelegateCommand<object>(ExecuteGetgridemballageCommand);
            GetLookUpEditCommand = new DelegateCommand<object>(ExecuteGetLookUpEditCommand);
            SaveemballageCommand=new RelayCommand(ExecuteSaveemballage, SaveemballageCanExecute);
            ShowProductsPanel = false;
            Detenabled = true;
            // Copied once at construction. A later change to mydbinit.isproductionmelange is not
            // reflected here, although the Myqte and Mypourcentage setters read the live value.
            showpourcentage = mydbinit.isproductionmelange;
            this.RaisePropertyChanged(vm => vm.showpourcentage);
            this.RaisePropertyChanged(vm => vm.ShowProductsPanel);
            
            this.RaisePropertyChanged(vm => vm.Detenabled);
        }
         
        public int TabIndex
        {
            get { return _TabIndex; }
            set
            {
                _TabIndex = value;
            }
        }
        private bool _detenabled = true;

        public bool Detenabled
        {
            get { return _detenabled; }
            set
            {
                _detenabled = value;
            }
        }

        private void Inpc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
        public ICommand GetgridemballageCommand { get; private set; }
        public ICommand GetLookUpEditCommand { get; private set; }
        private bool _showpourcentage = true;

        public bool showpourcentage
        {
            get { return _showpourcentage; }
            set
            {                
                _showpourcentage = value;
            }
        }
        private void ExecuteGetLookUpEditCommand(object obj)
        {

        }
        /// <summary>
        /// The view calls this with its SfDataGrid. The stored grid is used later by
        /// remplir_gridemballage and by the grouping handler. A non-grid parameter leaves
        /// gridemballage null, and the exception is swallowed by the catch.
        /// </summary>
        private void ExecuteGetgridemballageCommand(object obj)
        {
            try
            {
                if (obj != null)
                {
                    gridemballage = obj as SfDataGrid;
                    // Costs are shown only to users whose userdroitid is 1.
                    _ShowCout = mydbinit.CurrentUser.userdroitid == 1;
                    this.RaisePropertyChanged(vm => vm.ShowCout);

                    Selectedemballage = new emballage();
                    ISADD = true;
                    this.RaisePropertyChanged(vm => vm.ISADD);
                    // The MyCurrentItem setter runs its reset branch on every null assignment,
                    // even when the value is already null. This clears the editing fields for a
                    // new row.
                    MyCurrentItem = null;
                    gridemballage.GroupCaptionTextFormat = "{Key}";
                    
                    
                    // When costs are hidden, the first summary row's title is replaced with one
                    // showing only ProductCount and Pourcentage. This happens only if the grid
                    // defines at least one summary row.
                    if(gridemballage .TableSummaryRows.Count>0 && ShowCout==false)
                    {
                        gridemballage.TableSummaryRows[0].Title = "Nombre Lignes: {ProductCount}" +
                            "                        Pourcentage : {Pourcentage}";
                    }
                    gridemballage.ExpandAllGroup();
                    
                }
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Expands the detail views at ApplicationIdle priority, so the call runs only after the
        /// grid has finished processing the grouping change.
        /// </summary>
        private void GroupColumnDescriptions_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                gridemballage.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new Action(() => { gridemballage.ExpandAllDetailsView(); }));
            }
            catch (Exception ex)
            {

            }
        }
        private decimal myqte;
        /// <summary>
        /// Under isproductionmelange the percentage is the quantity as a share of Entity.qte. For
        /// example, Entity.qte 200 and Myqte 50 give 50 / 200 * 100 = 25. An Entity.qte of zero or
        /// less gives 0. The backing field is written directly, so Mypourcentage's reverse
        /// conversion is not triggered.
        /// </summary>
        public decimal Myqte
        {
            get { return myqte; }
            set
            {
                try
                {
                    if (myqte != value)
                    {
                        myqte = value;
                        this.RaisePropertyChanged(x => x.Myqte);
                        // A set that comes from Mypourcentage (changep set) stops after notifying.
                        // The finally block still clears changeq on this return.
                        if (changep)
                            return;
                        changeq = true;
                        if (mydbinit.isproductionmelange)
                        {
                            if (Entity.qte > 0)
                            {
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
                    changeq = false;
                }
            }
        }
        private decimal myqtereel;
        /// <summary>
        /// Notifies on every assignment, including an unchanged value. It is reset in add mode and
        /// read nowhere else here.
        /// </summary>
        public decimal Myqtereel
        {
            get { return myqtereel; }
            set
            {
                if (myqtereel != value)
                {
                    myqtereel = value;
                }
                this.RaisePropertyChanged(x => x.Myqtereel);
            }
        }
        private bool stockclient;
        public bool Stockclient
        {
            get { return stockclient; }
            set
            {
                if (stockclient != value)
                {
                    stockclient = value;
                }
                this.RaisePropertyChanged(x => x.Stockclient);
            }
        }
        private decimal mypourcentage;
        /// <summary>
        /// This is the reverse of Myqte: quantity = Entity.qte * percentage / 100. For example,
        /// Entity.qte 200 and 25 give 50. The backing field myqte is written, not the property. The
        /// finally block always clears changep, so the flag never outlives one call.
        /// </summary>
        public decimal Mypourcentage
        {
            get { return mypourcentage; }
            set
            {
                try
                {
                    if (mypourcentage != value)
                    {
                        mypourcentage = value;
                        this.RaisePropertyChanged(x => x.Mypourcentage);
                        if (changeq)
                            return;
                        changep = true;
                        if (mydbinit.isproductionmelange)
                        {
                            myqte = Entity.qte * value / 100;
                            this.RaisePropertyChanged(x => x.Myqte);
                        }
                    }
                }
                finally
                {
                    changep = false;
                }

            }
        }
        private long myProductid;
        public long MyProductid
        {
            get { return myProductid; }
            set
            {
                if (myProductid != value)
                {
                    myProductid = value;
                }
                this.RaisePropertyChanged(x => x.MyProductid);
            }
        }
        private produit selectedProduct2;

        /// <summary>
        /// Every value, null included, is forwarded to SelectedProduct. Row selection sets this
        /// property, while the save and CanExecute logic read SelectedProduct.
        /// </summary>
        public produit SelectedProduct2
        {
            get { return selectedProduct2; }
            set
            {
                if (selectedProduct2 != value)
                {
                    selectedProduct2 = value;
                }
                this.RaisePropertyChanged(x => x.SelectedProduct2);
                if (value != null)
                    this.SelectedProduct = value;
                else
                {
                    this.SelectedProduct = null;
                }
            }
        }
        private produit selectedProduct;

        /// <summary>
        /// This is the product that the save prices and stores. A null value disables the save
        /// command.
        /// </summary>
        public produit SelectedProduct
        {
            get { return selectedProduct; }
            set
            {
                
                if (selectedProduct != value)
                {
                    selectedProduct = value;
                    
                    
                }
                this.RaisePropertyChanged(x => x.SelectedProduct);
            }
        }
        /// <summary>
        /// lastphase takes MyPhaseid after each successful insert or update.
        /// </summary>
        private int? myPhaseid = 0;
        private int? lastphase = 1;
        public int? MyPhaseid
        {
            get { return myPhaseid; }
            set
            {
                if (myPhaseid != value)
                {
                    myPhaseid = value;
                }
                this.RaisePropertyChanged(x => x.MyPhaseid);
            }
        }
        private int mypriorite;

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
        phaseproduction selectedPhase;
        public phaseproduction SelectedPhase
        {
            get
            {
                return this.selectedPhase;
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

        emballage myCurrentItem;
        /// <summary>
        /// The null branch runs before the change check, so assigning null always resets add mode,
        /// even when nothing was selected.
        /// </summary>
        public emballage MyCurrentItem
        {
            get { return myCurrentItem; }
            set
            {
                
                if (value == null)
                {
                    Selectedemballage = new emballage();
                    SelectedProduct2 = null;
                    ISADD = true;
                    this.RaisePropertyChanged(x => x.ISADD);
                    TileEdit = "Détails emballage:Nouveau";
                    // The Mypourcentage setter clears changep in its finally block. That is why
                    // the following Myqte = 0 still runs its own percentage update.
                    changep = true;
                    Mypourcentage = 0;
                    Myqte = 0;
                    Myqtereel = 0;
                    Stockclient = false;
                    MyProductid = 0;
                    
                }
                if (myCurrentItem != value)
                {
                    
                    myCurrentItem = value;
                    this.RaisePropertyChanged(x => x.MyCurrentItem);
                    // The grid row object itself becomes Selectedemballage, so later edits and the
                    // update save change that same instance.
                    if (MyCurrentItem != null)
                    {
                        Selectedemballage = myCurrentItem;
                        // The percentage is applied before the quantity. Under
                        // isproductionmelange, Myqte then recomputes the percentage from the
                        // stored qte. For example, stored qte 50 with Entity.qte 200 ends at 25,
                        // whatever pourcentage was stored.
                        Mypourcentage = Selectedemballage.pourcentage;
                        SelectedProduct2 = Selectedemballage.produit;
                        MyProductid = Selectedemballage.produitid;
                        Myqte = Selectedemballage.qte;
                        Mypriorite = Selectedemballage.priorite;
                        this.RaisePropertyChanged(x => x.MyProductid);
                        this.RaisePropertyChanged(x => x.SelectedProduct2);
                        this.RaisePropertyChanged(x => x.Myqte);
                        this.RaisePropertyChanged(x => x.Mypriorite);
                        ISADD = false;
                        this.RaisePropertyChanged(x => x.ISADD);
                        decimal myprix = 0;
                        decimal HT = 0;
                        if (SelectedProduct2 != null)
                        {
                            this.SelectedProduct = SelectedProduct2;
                        }
                        // Prices are filled in only when the row has no positive prixu. modecout 0
                        // uses pamp, and modecout 1 uses dernachat, when that value is positive.
                        // Every other case uses ht_achat less remise_achat percent. For example,
                        // ht_achat 10 with remise_achat 20 gives 8.
                        if (SelectedProduct != null && Selectedemballage.prixu <= 0)
                        {
                            if (mydbinit.modecout == 0)
                                myprix = SelectedProduct.pamp > 0 ? SelectedProduct.pamp : SelectedProduct.ht_achat * (1 - SelectedProduct.remise_achat / 100);
                            else if (mydbinit.modecout == 1)
                                myprix = SelectedProduct.dernachat > 0 ? SelectedProduct.dernachat : SelectedProduct.ht_achat * (1 - SelectedProduct.remise_achat / 100);
                            else
                                myprix = SelectedProduct.ht_achat * (1 - SelectedProduct.remise_achat / 100);
                            Selectedemballage.prixu = myprix;
                            // The local named HT actually holds the taxed price. For example, 8
                            // with fodecachat + dcachat = 1 and tvaachat 19 gives 8 * 1.01 * 1.19
                            // = 9.6152.
                            HT = myprix * (1 + (SelectedProduct.fodecachat + SelectedProduct.dcachat) / 100) * (1 + SelectedProduct.tvaachat / 100);
                            Selectedemballage.prixuttc = HT;
                            this.RaisePropertyChanged(x => x.Selectedemballage);
                        }
                        // Reads the produit navigation of the row to build the panel title.
                        TileEdit = "Détails emballage:" + Selectedemballage.emballageid.ToString() + " " + Selectedemballage.produit.produitlibelle;
                    }
                }
            }
        }

        #region PropertyChanged handlers
        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, e);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        /// <summary>
        /// Re-queries all rows of the current fichesuiveuse and assigns them through the property.
        /// The assignment raises the notification so the grid rebinds, and the groups are then
        /// expanded. This needs both Entity and gridemballage to be set.
        /// </summary>
        void remplir_gridemballage()
        {
            try
            {
                LookUpemballages = new System.Collections.ObjectModel.ObservableCollection<emballage>(emballage.GetfichesuivedetInfo(mycontext.emballages.AsNoTracking().Where(x => x.fichesuiveuseid == Entity.fichesuiveuseid)).ToList());
                gridemballage.ExpandAllGroup();                 
            }
            catch (Exception ex)
            {
            }
        }
        [Command()]
        public void Editemballage()
        {
            try
            {
                ShowProductsPanel = true;
                this.RaisePropertyChanged(vm => vm.ShowProductsPanel);
            }
            catch (Exception ex)
            {
                this.MessageBoxService.ShowMessage(ex.Message, "", MessageButton.OK, MessageIcon.Error);
            }
        }
        [Command()]
        public void Addemballage(object arr)
        {
            try
            {
                this.MyCurrentItem = null;
                ShowProductsPanel = true;
                this.RaisePropertyChanged(vm=>vm.ShowProductsPanel);
            }
            catch (Exception ex)
            {
                this.MessageBoxService.ShowMessage(ex.Message, "", MessageButton.OK, MessageIcon.Error);
            }
        }
        public IEntitiesViewModel<phaseproduction> LookUpPhases { get { return GetLookUpEntitiesViewModel((emballageViewModel x) => x.LookUpPhases, y => y.phaseproductions); } }
        /// <summary>
        /// Only produits with typeproduitid 2 are offered, projected through GetProduitInfo3. The
        /// base caches each lookup by its property expression.
        /// </summary>
        public IEntitiesViewModel<produit> LookUpproduits { get { return GetLookUpProjectionsViewModel((emballageViewModel x) => x.LookUpproduits, y => y.produits, query => produit.GetProduitInfo3(query.Where(x=>x.typeproduitid==2))); } }
        private System.Collections.ObjectModel.ObservableCollection<emballage> _LookUpemballages;
        /// <summary>
        /// Loads lazily on the first read, and only for a loaded, non-new Entity. Until then it
        /// returns null. If the query throws, it stays null and loading is tried again on the next
        /// read.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<emballage> LookUpemballages
        {
            get
            {
                try
                {
                    if (_LookUpemballages == null)
                    {
                        if ((Entity != null) && !IsNew())
                        {
                            _LookUpemballages = new System.Collections.ObjectModel.ObservableCollection<emballage>(emballage.GetfichesuivedetInfo(mycontext.emballages.AsNoTracking().Where(x => x.fichesuiveuseid == Entity.fichesuiveuseid)).ToList());
                        }
                    }
                }
                catch (Exception ex)
                {
                }
                return _LookUpemballages;
            }
            set
            {
                _LookUpemballages = value;
                this.RaisePropertyChanged(x => x.LookUpemballages);
            }
        }
        private emballage selectedemballage;
        /// <summary>
        /// Assigning the same reference returns early, without a notification.
        /// </summary>
        public emballage Selectedemballage
        {
            get
            {
                return selectedemballage;
            }
            set
            {
                if (selectedemballage == value)
                    return;
                selectedemballage = value;
                this.RaisePropertyChanged(x => x.Selectedemballage);
            }
        }

        public virtual string TileEdit { get; set; }
        public virtual string Tileemballage { get; set; }
        public bool ISADD { get; set; }
        public virtual bool ISADD2 { get; set; }
        public ICommand SaveemballageCommand { get; set; }
        /// <summary>
        /// 1 means idle and 0 means a save is running. SaveemballageCanExecute refuses while it is
        /// not 1.
        /// </summary>
        private int Busy = 1;
        /// <summary>
        /// Reloads the lookup collections through the base class; errors are swallowed.
        /// </summary>
        [Command()]
        public void Afficheremballage(object obj)
        {
            try
            {
                RefreshLookUpCollections(true);
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Runs the save on the thread pool after a short pause. The view model's properties are
        /// read from that thread, and UI changes are sent back through the Dispatcher. Busy is
        /// reset both in the task's finally block and after the await.
        /// </summary>
        private async void ExecuteSaveemballage(object o)
        {
            Busy=0;
            await Task.Run(() =>
            {
                System.Threading.Thread.Sleep(100);
                try
                {
                    // Costs are spread over Entity.qtereel when it is positive, otherwise over
                    // Entity.qte, and over 1 when neither is positive. For example, qtereel 0 and
                    // qte 500, with myprix 8 and Myqte 50, give cout 400 and coutureel 400 / 500 =
                    // 0.8, rounded to 6 decimals.
                    decimal divisefact=Entity.qtereel>0 ?Entity.qtereel:Entity.qte;
                    if (divisefact <= 0) divisefact = 1;
                    decimal myprix = 0;
                    decimal HT = 0;
                    if (mydbinit.modecout == 0)
                        myprix = SelectedProduct.pamp > 0 ? SelectedProduct.pamp : SelectedProduct.ht_achat * (1 - SelectedProduct.remise_achat / 100);
                    else if (mydbinit.modecout == 1)
                        myprix = SelectedProduct.dernachat > 0 ? SelectedProduct.dernachat : SelectedProduct.ht_achat * (1 - SelectedProduct.remise_achat / 100);
                    else
                        myprix = SelectedProduct.ht_achat * (1 - SelectedProduct.remise_achat / 100);
                    HT = myprix * (1 + (SelectedProduct.fodecachat + SelectedProduct.dcachat) / 100) * (1 + SelectedProduct.tvaachat / 100);
                    decimal thecout = myprix * Myqte;
                    decimal thecouttc = HT * Myqte;
                    decimal thecoutreel = decimal.Round(thecout / divisefact,6);
                    decimal thecoutttcreel = decimal.Round( thecouttc / divisefact,6);
                    
                    if (ISADD)
                    {
                        // In add mode, a product already in the loaded list is rejected. The
                        // return ends the task, and the finally block still resets Busy. Updates
                        // do not run this check.
                        var existsdet = LookUpemballages.Where(x => x.produitid == SelectedProduct.produitid).FirstOrDefault();
                        if (existsdet != null)
                        {
                            MessageBox.Show("Composant Existe déja");
                            return;
                        }
                        int myprio= Mypriorite;
                        // A priority of 0 means none was entered. The new row then takes
                        // mycalcul.Count of the loaded list plus one.
                        if (myprio == 0) myprio = mycalcul.Count(LookUpemballages) + 1;
                        using (departmentContext context = new departmentContext())
                        {
                            
                            context.emballages.Add(new emballage()
                            {
                                fichesuiveuseid = Entity.fichesuiveuseid,
                                produitid = SelectedProduct.produitid,
                                qte = Myqte,
                                pourcentage = Mypourcentage,
                                cout = thecout,
                                coutttc = thecouttc,
                                prixu = myprix,
                                prixuttc = HT,
                                coutureel = thecoutreel,
                                coututtcreel = thecoutttcreel,
                                priorite = myprio,
                                siteid=Entity.siteid
                                
                            });
                            context.SaveChanges();
                        }
                        lastphase = MyPhaseid;
                    }
                    else
                    {
                        // Edits the selected row in place, attaches it to a fresh context and
                        // marks it Modified, so EF Core writes every mapped column. Attach also
                        // begins tracking the assigned produit in this context.
                        using (departmentContext context = new departmentContext())
                        {
                            Selectedemballage.produit = SelectedProduct;
                            Selectedemballage.produitid = SelectedProduct.produitid;
                            Selectedemballage.qte = Myqte;
                            Selectedemballage.pourcentage = Mypourcentage;
                            Selectedemballage.cout = thecout;
                            Selectedemballage.coutttc = thecouttc;
                            Selectedemballage.coutureel = thecoutreel;
                            Selectedemballage.coututtcreel = thecoutttcreel;
                            Selectedemballage.prixu = myprix;
                            Selectedemballage.prixuttc = HT;
                            Selectedemballage.priorite = Mypriorite;
                            Selectedemballage.siteid= Entity.siteid;
                            context.emballages.Attach(Selectedemballage);
                            context.Entry(Selectedemballage).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                            context.SaveChanges();
                            lastphase = MyPhaseid;
                        }
                    }
                    // The UI thread reloads the grid, returns to add mode and clears the product.
                    // It then refreshes the parent and reloads Entity so that both show the
                    // database's new values. Failures in this refresh are swallowed, so they are
                    // not reported as save errors.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                    remplir_gridemballage();
                    MyCurrentItem = null;
                    this.SelectedProduct = null;
                    try
                    {
                        this.ParentViewModel = this.ParentViewModel as fichesuiveuseViewModel;
                        (this.ParentViewModel as fichesuiveuseViewModel).myrefresh();
                        this.LoadEntityByKey(Entity.fichesuiveuseid);
                    }catch (Exception ex){ }
                    });
                }
                catch (DbException dbex)
                {
                    // The caption shows the exception's HResult.
                    MessageBox.Show(dbex.Message, "Erreur: " + dbex.HResult, MessageBoxButton.OK, MessageBoxImage.Error);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally
                {
                    Busy = 1;
                }
            });
            Busy = 1;
        }
        /// <summary>
        /// Saving requires a product and a positive quantity. Under isproductionmelange it also
        /// requires a positive percentage. Busy must be 1 in every case.
        /// </summary>
        private bool SaveemballageCanExecute(object o)
        {
            if (mydbinit.isproductionmelange)
            {
                if (SelectedProduct == null || Myqte <= 0 || Mypourcentage <= 0 || Busy != 1)
                    return false;
            }
            else
            {
                if (SelectedProduct == null ||  Myqte <= 0 || Busy != 1)
                    return false;
            }
            return true;
        }
        [Command()]
        public void Refreshemballage(object arr)
        {
            try
            {
                remplir_gridemballage();
                MyCurrentItem = null;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        [Command()]
        public void Deleteemballage(object arr)
        {
            try
            {
                if (myCurrentItem == null)
                    return;
                if (DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
                    return;
                using (departmentContext context = new departmentContext())
                {

                    var entity = context.emballages.Where(x => x.emballageid == myCurrentItem.emballageid).FirstOrDefault();
                    if (entity != null)
                    {
                        context.emballages.Remove(entity);
                        context.SaveChanges();
                    }
                }
                remplir_gridemballage();
                MyCurrentItem = null;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
