/*
 * Edits the detail lines of one nomenclatureessai record; each line points either to a produit
 * (component mode) or to an echantillon, and carries a quantity, a percentage of the record's qte,
 * a production phase, a priority and costs. Picking a row through MyCurrentItem copies it into the
 * form properties, and setting it to null resets the form for a new line. The quantity and
 * percentage setters keep each other in step, and calc_cout picks the unit cost from the mode in
 * Selectedcout, which in turn drives the line cost Mycout. ExecuteSavenomenclatureessaidet checks
 * the percentage total and duplicate products, adds or updates the row in a fresh
 * departmentContext, reloads LookUpnomenclatureessaidets through the shared lazy context and
 * resets the form. Busy disables the save command while a save runs, and lastphase carries the
 * last saved phase into the next new line.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using DevExpress.Xpf.Core;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using System.Windows.Input;
using System.Windows.Controls;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.LookUp;
using Galvalia.Model;
using System.Windows.Media.Animation;
using System.Windows;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using Galvalia.Common;
using System.Data;
using DevExpress.Utils;
using Syncfusion.Windows.Controls;
using System.Linq.Expressions;
using DocumentFormat.OpenXml.Spreadsheet;
using Syncfusion.UI.Xaml.Grid;
using Microsoft.EntityFrameworkCore;
using System.Threading;
using System.Windows.Documents;
using System.Windows.Threading;
using EntityState = Microsoft.EntityFrameworkCore.EntityState;
using Galvalia.Localization;
using Galvalia.departmentContextDataModel;

namespace Galvalia.ViewModels
{
    public partial class nomenclatureessaidetViewModel : SingleObjectViewModel<nomenclatureessai, int, IdepartmentContextUnitOfWork>
    {
        private departmentContext _context;
        /// <summary>
        /// Creates one departmentContext on first read and keeps it for every later reload of the
        /// detail list; saves and deletes open their own short-lived contexts, so this one only
        /// serves reads.
        /// </summary>
        protected departmentContext mycontext { get { return _context ?? (_context = new departmentContext()); } set { _context = value; } }
       
        public static nomenclatureessaidetViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        {
            // Builds the view model through ViewModelSource so DevExpress generates a POCO proxy,
            // which turns the [Command] methods into commands and gives the virtual properties
            // such as TileEdit change notification.
            return ViewModelSource.Create(() => new nomenclatureessaidetViewModel(unitOfWorkFactory));
        }

        private int _TabIndex = 0;
        public int TabIndex { get { return _TabIndex; } set { _TabIndex = value; } }

        /// <summary>
        /// Starts true; ExecuteGetgridnomenclatureessaidetCommand narrows it to users whose
        /// userdroitid is 1.
        /// </summary>
        private bool _ShowCout = true;
        public bool ShowCout { get { return _ShowCout; } set { _ShowCout = value; } }

        public string FieldCout = "cout";

        public string FieldCoutunitaire { get; set; }

        private SfDataGrid gridnomenclatureessaidet;
        private LookUpEdit mylook;


        /// <summary>
        /// Passes the nomenclatureessais set and the nomenclatureessaiid key to the base class,
        /// falling back to the shared factory from UnitOfWorkSource when no factory is given.
        /// </summary>
        protected nomenclatureessaidetViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)  : base(unitOfWorkFactory ?? Galvalia.departmentContextDataModel.UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.nomenclatureessais, x => x.nomenclatureessaiid) {

            GetgridnomenclatureessaidetCommand = new DelegateCommand<object>(ExecuteGetgridnomenclatureessaidetCommand);
            GetLookUpEditCommand = new DelegateCommand<object>(ExecuteGetLookUpEditCommand);
           
            // The save command uses SavenomenclatureessaidetCanExecute as its guard; the two
            // commands above have none.
            SavenomenclatureessaidetCommand = new RelayCommand(ExecuteSavenomenclatureessaidet, SavenomenclatureessaidetCanExecute);

            // The form opens with the search panel hidden and in component mode.
            ShowProductsPanel = false;
            Detenabled = true;
            // Writing the backing property skips the IsComposant setter, so IsEchantillon keeps
            // its default false, which agrees with component mode.
            _IsComposant = true;
            this.RaisePropertyChanged(vm => vm.IsComposant);
            this.RaisePropertyChanged(vm => vm.ShowProductsPanel);
            this.RaisePropertyChanged(vm => vm.Detenabled);
            // Maps the stored cost mode to one of the Listecouts strings: 0 gives PAMP, 1 Dernier
            // Achat, 2 Prix Achat; any other value leaves Selectedcout null, and calc_cout falls
            // back to Dernier Achat once a product is chosen. The assignment reaches calc_cout,
            // which returns at once because no product is selected yet.
            switch(mydbinit.modecout)
            {
                case 0:
                    Selectedcout = "PAMP";
                    break;
                case 1:
                    Selectedcout = "Dernier Achat";
                    break;
                case 2:
                    Selectedcout = "Prix Achat";
                    break;
            }
            this.RaisePropertyChanged(x => x.Selectedcout);
        }


         /// <summary>
         /// ShowProductsPanel has a plain setter, so its change is raised by hand here, as
         /// everywhere else it is assigned.
         /// </summary>
         [Command]
        public void OpenSearchPanel()
        {
            ShowProductsPanel = true;
            this.RaisePropertyChanged(vm => vm.ShowProductsPanel);
        }

        /// <summary>
        /// Hides the panel and raises the change by hand for the same reason.
        /// </summary>
        [Command]
        public void CloseSearchPanel()
        {
            ShowProductsPanel = false;
            this.RaisePropertyChanged(vm => vm.ShowProductsPanel);

        }

        /// <summary>
        /// Sends no notification on its own: every writer raises ShowProductsPanel itself after
        /// assigning it.
        /// </summary>
        private bool _showProductsPanel = true;
        public bool ShowProductsPanel {
            get { return _showProductsPanel;}
            set { _showProductsPanel = value; }
        }

        /// <summary>
        /// Like ShowProductsPanel, a plain property without notification; only the constructor sets
        /// it.
        /// </summary>
        private bool _detenabled = true;
        public bool Detenabled {
            get { return _detenabled;}
            set { _detenabled = value; }
        }

        private void Inpc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }


        public ICommand GetgridnomenclatureessaidetCommand { get; private set; }
        public ICommand GetLookUpEditCommand { get; private set; }


        private void ExecuteGetLookUpEditCommand(object obj)
        {
        }

        /// <summary>
        /// Runs with the grid passed as the command parameter; a null parameter does nothing.
        /// Otherwise it sets cost visibility from the user's right and starts a blank line, and
        /// MyCurrentItem = null then runs the full form reset in that setter. Any exception is
        /// swallowed.
        /// </summary>
        private void ExecuteGetgridnomenclatureessaidetCommand(object obj)
        {
            try
            {
                if (obj != null)
                {
                    // Writes the backing field, so the change is raised explicitly on the next
                    // line.
                    _ShowCout = mydbinit.CurrentUser.userdroitid == 1;
                    this.RaisePropertyChanged(vm => vm.ShowCout);
                    Selectednomenclatureessaidet = new nomenclatureessaidet();
                    ISADD = true;
                    this.RaisePropertyChanged(vm => vm.ISADD);
                    MyCurrentItem = null;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Queues ExpandAllDetailsView at ApplicationIdle priority so it runs once the dispatcher
        /// is idle, after the grouping change has been processed; any exception is swallowed.
        /// </summary>
        void GroupColumnDescriptions_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                gridnomenclatureessaidet.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle,
                                new Action(() =>
                                {
                                    gridnomenclatureessaidet.ExpandAllDetailsView();
                                }));
            }
            catch (Exception)
            {
            }
        }



        private decimal myqte;

        /// <summary>
        /// Line quantity. Setting it derives the percentage of the record's qte: with Entity.qte
        /// 200 and a quantity of 50, mypourcentage becomes 50 / 200 * 100 = 25, and a qte of 0 or
        /// less gives 0. Unless notupdatecout is set, it then recomputes Mycout from the unit cost.
        /// </summary>
        public decimal Myqte
        {
            get { return myqte; }
            set {
                try
                {
                    if (myqte != value)
                    {
                        myqte = value;
                        this.RaisePropertyChanged(x => x.Myqte);
                        // Leaves the percentage alone while changep is set, which Mypourcentage
                        // does around its own update of the quantity.
                        if (changep)
                            return;
                        changeq = true;
                        // Writes the field rather than Mypourcentage, so the percentage setter
                        // does not compute the quantity back.
                        if (Entity.qte > 0)
                            mypourcentage = (value / Entity.qte) * 100;
                        else
                            mypourcentage = 0;
                        this.RaisePropertyChanged(x => x.Mypourcentage);
                        if (notupdatecout)
                            return;
                        Mycout = Mycoutureel * Myqte;
                    }
                }
                finally
                {
                    // Clears changeq on every exit, the early returns included.
                    changeq = false;
                }
            }
        }

        /// <summary>
        /// Re-entry guards between Myqte and Mypourcentage; each is true only while its own setter
        /// updates the other value.
        /// </summary>
        bool changep = false, changeq = false;

        private decimal mylastprix;
        /// <summary>
        /// Last known price of the current choice: the product's dernachat or the sample's prixht,
        /// set by the selection setters and read by calc_cout for the Dernier Achat mode.
        /// </summary>
        public decimal Mylastprix
        {
            get { return mylastprix; }
            set {
                if (mylastprix != value)
                {
                    mylastprix = value;
                    this.RaisePropertyChanged(x => x.Mylastprix);
                }
            }
        }


        private decimal mycout;

        /// <summary>
        /// Line cost shown in the form, kept at Mycoutureel * Myqte by the quantity and unit cost
        /// setters; the save computes its own rounded value instead of reading this one.
        /// </summary>
        public decimal Mycout
        {
            get { return mycout; }
            set {
                if (mycout != value)
                {
                    mycout = value;
                    this.RaisePropertyChanged(x => x.Mycout);
                }
            }
        }

        /// <summary>
        /// When true, changes to the quantity or the unit cost no longer recompute Mycout.
        /// </summary>
        private bool notupdatecout;

        private decimal mycoutureel;

        /// <summary>
        /// Unit cost of the line. A change recomputes Mycout: a unit cost of 2.5 with a quantity of
        /// 4 gives 10.
        /// </summary>
        public decimal Mycoutureel
        {
            get { return mycoutureel; }
            set {
                if (mycoutureel != value)
                {
                    mycoutureel = value;
                    this.RaisePropertyChanged(x => x.Mycoutureel);
                    if (notupdatecout)
                        return;
                    Mycout = Mycoutureel * Myqte;
                }
            }
        }

        private decimal myqtereel;
        /// <summary>
        /// Raises its change on every assignment, even an unchanged one, as do the setters of
        /// Stockclient, MyEchantillonid, MyProductid, MyPhaseid, Mypriorite and SelectedPhase.
        /// </summary>
        public decimal Myqtereel
        {
            get { return myqtereel; }
            set {
                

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
        /// Percentage of the record's qte. Setting it writes the quantity field directly: with
        /// Entity.qte 200 and 25 percent, myqte becomes 200 * 25 / 100 = 50. The Myqte setter is
        /// not run, so Mycout is not recomputed here.
        /// </summary>
        public decimal Mypourcentage
        {
            get { return mypourcentage; }
            set {
                try
                {
                    if (mypourcentage != value)
                    {
                        mypourcentage = value;
                        this.RaisePropertyChanged(x => x.Mypourcentage);
                        // Skips the quantity update while the Myqte setter is the one changing the
                        // percentage.
                        if (changeq)
                            return;
                        changep = true;
                        myqte = (Entity.qte * value) / 100;
                        this.RaisePropertyChanged(x => x.Myqte);
                    }
                }
                finally
                {
                    // Clears changep on every exit, the early return included.
                    changep = false;
                }
            }
        }

        private long myEchantillonid;
        public long MyEchantillonid
        {
            get { return myEchantillonid; }
            set {
                

                if (myEchantillonid != value)
                {
                    myEchantillonid = value;
                    
                }
                this.RaisePropertyChanged(x => x.MyEchantillonid);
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


        private echantillon selectedEchantillon;
        /// <summary>
        /// Selecting a sample takes its prixht as the last price and recomputes the unit cost; null
        /// only clears the selection. If reading the price throws, the last price falls back to 0.
        /// </summary>
        public echantillon SelectedEchantillon
        {
            get { return selectedEchantillon; }
            set
            {
                if (selectedEchantillon == value)
                    return;
                selectedEchantillon = value;
               

                this.RaisePropertyChanged(x => x.SelectedEchantillon);
                try
                {
                    if (SelectedEchantillon != null)
                    {
                        Mylastprix = SelectedEchantillon.prixht;
                        calc_cout();
                    }
                }
                catch (Exception)
                {
                    Mylastprix = 0;
                }

            }
        }

        /// <summary>
        /// Set only by the IsComposant setter, to its opposite, and that setter also raises its
        /// change.
        /// </summary>
        public bool IsEchantillon { get; set; }

        bool _IsComposant {get;set;}
        /// <summary>
        /// True for a product line, false for a sample line; both properties are raised on every
        /// assignment, even an unchanged one.
        /// </summary>
        public bool IsComposant
        {
            get
            {
                return _IsComposant;
            }

            set {
                _IsComposant = value;
                this.IsEchantillon = !_IsComposant;
                this.RaisePropertyChanged(x => x.IsComposant);
                this.RaisePropertyChanged(x => x.IsEchantillon);
              

            }
        }
        
        private produit selectedProduct2;
        /// <summary>
        /// Selection bound to the product picker; every assignment is forwarded to SelectedProduct,
        /// whose setter does the price work. Both branches pass the value through as it is, so null
        /// clears the product too.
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
                {
                    SelectedProduct = value;

                }
                else
                {
                    SelectedProduct = null;
                }
                this.RaisePropertyChanged(x => x.SelectedProduct);
            }
        }

        


        private produit selectedProduct;
        /// <summary>
        /// Takes the product's dernachat as the last price and recomputes the unit cost. This runs
        /// on every assignment, not only on a change, so forwarding the same product again from
        /// SelectedProduct2 still recomputes.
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
                try
                {
                    if (SelectedProduct != null)
                    {

                        Mylastprix = SelectedProduct.dernachat;
                        calc_cout();

                    }
                }
                catch (Exception)
                {
                    Mylastprix = 0;
                }
            }
        }

        private int? myPhaseid = 0;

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

        /// <summary>
        /// Phase of the most recent save, starting at 1; a new blank line starts in this phase, so
        /// consecutive entries keep it.
        /// </summary>
        private int? lastphase = 1;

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

        /// <summary>
        /// Phase object written into the row on update; a new row only gets MyPhaseid.
        /// </summary>
        private phaseproduction selectedPhase;

        public phaseproduction SelectedPhase
        {
            get { return selectedPhase; }
            set
            {
                if (selectedPhase != value)
                {
                    selectedPhase = value;



                }
                this.RaisePropertyChanged(x => x.SelectedPhase);
            }
        }


        private nomenclatureessaidet myCurrentItem;
        /// <summary>
        /// True while no save is running. Saves set it false so SavenomenclatureessaidetCanExecute
        /// refuses a second save, and their finally blocks set it back, also after a refused
        /// validation.
        /// </summary>
        private bool Busy = true;

        /// <summary>
        /// Row picked in the grid, or null for a new line. Null resets every form field before the
        /// equality check, so assigning null again still clears the form. A row copies its values
        /// into the form, and the component or sample choice follows from whether its produitid is
        /// null.
        /// </summary>
        public nomenclatureessaidet MyCurrentItem
        {
            get { return myCurrentItem; }
            set
            {
                 if (value == null)
                 {
                    Selectednomenclatureessaidet = new nomenclatureessaidet();
                    SelectedProduct2 = null;
                    ISADD = true;
                    this.RaisePropertyChanged(x => x.ISADD);
                    TileEdit = "Nouvelle Ligne";
                    changep = true;
                    // When the percentage was not already 0, its setter also sets the quantity to
                    // 0.
                    Mypourcentage = 0;
                    Myqtereel = 0;
                    Stockclient = false;
                    MyProductid = 0;
                    MyEchantillonid = 0;
                    // A new line starts in the phase of the last save.
                    MyPhaseid = lastphase;
                    // Zeroing the unit cost recomputes Mycout only when the unit cost changes, so
                    // Mycout is also reset explicitly below, since it can hold a stored row cost.
                    Mycoutureel = 0;
                    this.RaisePropertyChanged(x => x.Mycoutureel);
                    Mycout = 0;
                    this.RaisePropertyChanged(x => x.Mycout);
                }
                if (myCurrentItem == value)
                    return;
                myCurrentItem = value;
                this.RaisePropertyChanged(x => x.MyCurrentItem);
                if (MyCurrentItem != null)
                {
                    Selectednomenclatureessaidet = myCurrentItem;
                    // The quantity is not read from the row: when the percentage differs from the
                    // current one, its setter derives the quantity from Entity.qte.
                    Mypourcentage = Selectednomenclatureessaidet.pourcentage;
                    // Clears both selections first so the branch below sets a fresh one; clearing
                    // SelectedProduct2 also clears SelectedProduct.
                    MyProductid = 0;
                    MyEchantillonid = 0;
                    SelectedProduct2 = null;
                    SelectedEchantillon = null;

                    // A row without produitid is treated as a sample line, and its echantillon
                    // must be loaded, since its id and libelle are read next.
                    if (Selectednomenclatureessaidet.produitid == null)
                    {
                        IsComposant = false;
                        this.RaisePropertyChanged(x => x.IsComposant);
                        SelectedEchantillon = Selectednomenclatureessaidet.echantillon;
                        this.RaisePropertyChanged(x => x.SelectedEchantillon);
                        MyEchantillonid = SelectedEchantillon.echantillonid;
                        TileEdit = SelectedEchantillon.libelle;
                    }
                    else
                    {

                        IsComposant = true;
                        this.RaisePropertyChanged(x => x.IsComposant);
                        // Going through SelectedProduct2 sets SelectedProduct, which takes the
                        // product's last price and runs calc_cout.
                        SelectedProduct2 = Selectednomenclatureessaidet.produit;
                        this.RaisePropertyChanged(x => x.SelectedProduct2);
                        if (SelectedProduct != null)
                            MyProductid = SelectedProduct.produitid;
                        TileEdit = selectedProduct.produitlibelle;
                    }


                    // The stored cost is shown first; setting the stored prixu next replaces the
                    // unit cost calc_cout derived, and when the two differ it recomputes Mycout as
                    // prixu * Myqte.
                    Mycout = Selectednomenclatureessaidet.cout;
                    this.RaisePropertyChanged(x => x.Mycout);
                    Mycoutureel = Selectednomenclatureessaidet.prixu;

                    this.RaisePropertyChanged(x => x.Mycoutureel);

                    SelectedPhase = Selectednomenclatureessaidet.phaseproduction;
                     MyPhaseid = Selectednomenclatureessaidet.phaseproductionid;
                     Mypriorite = Selectednomenclatureessaidet.priorite;

                    this.RaisePropertyChanged(x => x.SelectedPhase);
                    // Editing an existing row, so the save updates it instead of adding one.
                    ISADD = false;
                    this.RaisePropertyChanged(x => x.ISADD);
                }
            }
        }
        /// <summary>
        /// Copies the handler before the null check, so a handler removed in between is not called
        /// as null.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            var handler = PropertyChanged;
            if (handler != null) handler(this, e);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            this.OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// Reloads the current record's rows through the shared context and GetfichesuivedetInfo,
        /// replacing the collection through its setter so the grid is notified. On any exception
        /// the previous list stays.
        /// </summary>
        private void remplir_gridnomenclatureessaidet()
        {
            try
            {
                LookUpnomenclatureessaidets = new ObservableCollection<nomenclatureessaidet>(nomenclatureessaidet.GetfichesuivedetInfo(mycontext.nomenclatureessaidets.Where(x => x.nomenclatureessaiid == Entity.nomenclatureessaiid)).ToList());
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Only opens the panel; the fields already hold the row picked through MyCurrentItem.
        /// </summary>
        [Command]
        public void Editnomenclatureessaidet()
        {
            try
            {
                ShowProductsPanel = true;
                this.RaisePropertyChanged(vm => vm.ShowProductsPanel);
            }
            catch (Exception exception)
            {
                MessageBoxService.ShowMessage(exception.Message, "", MessageButton.OK, MessageIcon.Error);
            }
        }

        /// <summary>
        /// Resetting MyCurrentItem first makes the panel open on a blank line with ISADD set.
        /// </summary>
        [Command]
        public void Addnomenclatureessaidet(object arr)
        {
            try
            {
                MyCurrentItem = null;
                ShowProductsPanel = true;
                this.RaisePropertyChanged(vm => vm.ShowProductsPanel);
            }
            catch (Exception exception)
            {
                MessageBoxService.ShowMessage(exception.Message, "", MessageButton.OK, MessageIcon.Error);
            }
        }


        /// <summary>
        /// Phase lookup served by the base view model from the unit of work's phaseproductions.
        /// </summary>
        public IEntitiesViewModel<phaseproduction> LookUpPhases { get { return GetLookUpEntitiesViewModel<nomenclatureessaidetViewModel, phaseproduction, int>(x => x.LookUpPhases, x => x.phaseproductions); } }


        /// <summary>
        /// Products are loaded as projections through GetProduitInfo3 with a null second argument,
        /// and samples below through echantillon.GetProduitInfo.
        /// </summary>
        public IEntitiesViewModel<produit> LookUpproduits { get { return GetLookUpProjectionsViewModel(x => x.LookUpproduits, x => x.produits, x => produit.GetProduitInfo3(x, null)); } }

        public IEntitiesViewModel<echantillon> LookUpechantillons { get { return GetLookUpProjectionsViewModel(x => x.LookUpechantillons, x => x.echantillons, x => echantillon.GetProduitInfo(x)); } }

        private ObservableCollection<nomenclatureessaidet> _LookUpnomenclatureessaidets;

        /// <summary>
        /// Loads once, on first read, and only when a saved record is open; for a new record the
        /// getter returns null. Later reloads go through remplir_gridnomenclatureessaidet.
        /// </summary>
        public ObservableCollection<nomenclatureessaidet> LookUpnomenclatureessaidets

        {

            get
            {

                try
                {
                    if (_LookUpnomenclatureessaidets == null && Entity != null && !base.IsNew())
                    {
                        _LookUpnomenclatureessaidets = new ObservableCollection<nomenclatureessaidet>(nomenclatureessaidet.GetfichesuivedetInfo(mycontext.nomenclatureessaidets.Where(x => x.nomenclatureessaiid == Entity.nomenclatureessaiid)).ToList());
                    }
                }
                catch (Exception)
                {
                }
                // Null when the load was skipped or failed; the saves skip their percentage check
                // in that case.
                return _LookUpnomenclatureessaidets;

            }

            set
            {

                _LookUpnomenclatureessaidets = value;
                this.RaisePropertyChanged(x => x.LookUpnomenclatureessaidets);
            }

        }

        private nomenclatureessaidet selectednomenclatureessaidet;

        /// <summary>
        /// Row being edited; on update the save writes the form values into this very instance and
        /// attaches it to a new context.
        /// </summary>
        public nomenclatureessaidet Selectednomenclatureessaidet

        {

            get { return selectednomenclatureessaidet; }

            set
            {

                if (selectednomenclatureessaidet == value)

                    return;

                selectednomenclatureessaidet = value;

                this.RaisePropertyChanged(x => x.Selectednomenclatureessaidet);

            }

        }


        /// <summary>
        /// Virtual, so the POCO proxy raises its change; holds the panel title, Nouvelle Ligne for
        /// a new line and otherwise the product or sample libelle.
        /// </summary>
        public virtual string TileEdit { get; set; }

        public virtual string Tilenomenclatureessaidet { get; set; }


        /// <summary>
        /// True when the form creates a row, false when it edits one; a plain property, so each
        /// writer raises its change by hand.
        /// </summary>
        public bool ISADD { get; set; }

        public virtual bool ISADD2 { get; set; }
        public ICommand SavenomenclatureessaidetCommand { get; set; }

        /// <summary>
        /// Asks the base view model to refresh its lookup collections; any failure is ignored.
        /// </summary>
        [Command]
        public void Affichernomenclatureessaidet(object obj)
        {
            try
            {
                RefreshLookUpCollections(true);
            }
            catch (Exception)
            {
             

            }
        }

        private List<string> _Listecouts;

        /// <summary>
        /// The three cost modes, built on first read. The strings must match the cases in calc_cout
        /// and the constructor exactly, or a component line gets a unit cost of 0.
        /// </summary>
        public List<string> Listecouts
        {
            get
            {
                if (_Listecouts == null)
                {
                    _Listecouts = new List<string>();
                    _Listecouts.Add("Dernier Achat");
                    _Listecouts.Add("Prix Achat");
                    _Listecouts.Add("PAMP");
                  
                }
                return _Listecouts;
            }

            set
            {
                _Listecouts = value;
                this.RaisePropertyChanged(x => x.Listecouts);
            }
        }

        private string selectedcout;
        /// <summary>
        /// A new mode recomputes the unit cost at once.
        /// </summary>
        public string Selectedcout
        {
            get { return selectedcout; }
            set
            {
                if (selectedcout == value)
                {
                    return;
                }

                selectedcout = value;

                this.RaisePropertyChanged(x => x.Selectedcout);

                calc_cout();
            }
        }

        /// <summary>
        /// Derives the unit cost Mycoutureel from the current choice. In component mode the mode
        /// picks the source: Dernier Achat uses Mylastprix, Prix Achat the product's ht_achat and
        /// PAMP its pamp, so with pamp 12 and a quantity of 3 Mycout becomes 36. In sample mode it
        /// is the sample's prixht. Any exception is swallowed.
        /// </summary>
        private void calc_cout()
        {
            try
            {
                // Nothing to compute for a component line with no product yet.
                if (IsComposant && SelectedProduct == null)
                    return;
                // The default goes through the setter, which runs calc_cout once more before this
                // call goes on and computes the same value.
                if (string.IsNullOrEmpty(Selectedcout))
                    Selectedcout = "Dernier Achat";
                // Starts from 0, so an unknown mode or a missing sample leaves a unit cost of 0;
                // each change also recomputes Mycout.
                Mycoutureel = 0;
                if (IsComposant)
                    switch (Selectedcout)
                    {

                        case "Dernier Achat":
                            Mycoutureel = Mylastprix;
                            break;
                        case "Prix Achat":
                            Mycoutureel = SelectedProduct.ht_achat;
                            break;
                        case "PAMP":
                            Mycoutureel = SelectedProduct.pamp;
                            break;

                    }
                else if (SelectedEchantillon != null)
                {
                    Mycoutureel = SelectedEchantillon.prixht;
                }
                this.RaisePropertyChanged(x => x.Mycoutureel);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Adds or updates the edited line from the form values, then reloads the list and resets
        /// the form. Any exception is shown in a message box.
        /// </summary>
        private async void ExecuteSavenomenclatureessaidet(object o)
        {
            // Disables the command through SavenomenclatureessaidetCanExecute until the finally
            // block runs.
            Busy = false;

          

                try
                {
                    // Saved costs are rounded to 3 decimals: a unit cost of 2.5 and a quantity of
                    // 4 give cout 10, and with Entity.qte 200 coutureel becomes 10 / 200 = 0.05.
                    // An Entity.qte of 0 or less divides by 1 instead.
                    var mycoutarticle = Math.Round(Mycoutureel * Myqte,3);
                var myrecette = Entity.qte > 0 ? Entity.qte : 1;
                    var coutureel = Math.Round(mycoutarticle / myrecette, 3);
                    if (ISADD)
                    {
                        if (LookUpnomenclatureessaidets != null)
                        {
                            // Existing percentages plus the new one may not pass 100: with rows of
                            // 30 and 40, a new 40 is refused because 110 > 100.
                            if (LookUpnomenclatureessaidets.Sum(x => x.pourcentage) + Mypourcentage > 100)
                            {
                                DXMessageBox.Show("Pourcentage non valide");
                                return;
                            }
                        }
                        // A product may appear only once in the record; samples are not checked
                        // for duplicates.
                        if (IsComposant)
                            if (LookUpnomenclatureessaidets.Where(x => x.produitid == SelectedProduct.produitid).FirstOrDefault() != null)
                            {
                                DXMessageBox.Show("Composant Existe déja");
                                return;
                            }
                        // A priority of 0 is replaced by mycalcul.Count over the current rows plus
                        // one.
                        int mypriorite = Mypriorite;
                        if (mypriorite == 0)
                            mypriorite = mycalcul.Count(LookUpnomenclatureessaidets) + 1;
                        // A fresh context for this save, disposed with the using block.
                        using (departmentContext mycontext = new departmentContext())
                        {
                        // A component row gets produitid and a sample row echantillonid; each new
                        // row gets only one of them.
                        if (IsComposant)
                            mycontext.nomenclatureessaidets.Add(new nomenclatureessaidet() { nomenclatureessaiid = Entity.nomenclatureessaiid, produitid = SelectedProduct.produitid, qte = Myqte, pourcentage = Mypourcentage, cout = mycoutarticle, prixu = Mycoutureel, phaseproductionid = MyPhaseid, priorite = mypriorite, coutureel = coutureel });
                        else
                            mycontext.nomenclatureessaidets.Add(new nomenclatureessaidet() { nomenclatureessaiid = Entity.nomenclatureessaiid, echantillonid = SelectedEchantillon.echantillonid, qte = Myqte, pourcentage = Mypourcentage, prixu = Mycoutureel, cout = mycoutarticle, phaseproductionid = MyPhaseid, priorite = mypriorite, coutureel = coutureel });
                        mycontext.SaveChanges();
                        }
                        // Remembered so the next blank line starts in this phase.
                        lastphase = MyPhaseid;
                    }
                    else
                    {
                        if (LookUpnomenclatureessaidets != null)
                        {
                            // Leaves the edited row out of the total so its old percentage is not
                            // counted twice: with rows of 30 and 40 and the 40 row raised to 50,
                            // the check sums 30 + 50 = 80.
                            if (LookUpnomenclatureessaidets.Where(x => !x.nomenclatureessaidetid.Equals(Selectednomenclatureessaidet.nomenclatureessaidetid)).Sum(x => x.pourcentage) + Mypourcentage > 100)
                            {
                                DXMessageBox.Show("Pourcentage non valide");
                                return;
                            }
                        }
                        using (departmentContext mycontext = new departmentContext())
                        {
                        // Setting one side clears the other, so a row switched from one kind to
                        // the other drops the old reference.
                        if (IsComposant)
                        {
                            Selectednomenclatureessaidet.produit = SelectedProduct;
                            Selectednomenclatureessaidet.produitid = SelectedProduct.produitid;
                            Selectednomenclatureessaidet.echantillon = null;
                            Selectednomenclatureessaidet.echantillonid = null;
                        }
                        else
                        {
                            Selectednomenclatureessaidet.produit = null;
                            Selectednomenclatureessaidet.produitid = null;
                            Selectednomenclatureessaidet.echantillonid = SelectedEchantillon.echantillonid;
                        }
                        Selectednomenclatureessaidet.qte = Myqte;
                        Selectednomenclatureessaidet.pourcentage = Mypourcentage;
                            Selectednomenclatureessaidet.prixu = Mycoutureel;
                            Selectednomenclatureessaidet.cout = mycoutarticle;
                            Selectednomenclatureessaidet.coutureel = coutureel;
                            Selectednomenclatureessaidet.priorite = Mypriorite;
                        Selectednomenclatureessaidet.phaseproduction = SelectedPhase;
                        Selectednomenclatureessaidet.phaseproductionid = MyPhaseid;
                            // Attach brings the detached instance into the new context, and
                            // marking it Modified makes SaveChanges write all its columns.
                            mycontext.nomenclatureessaidets.Attach(Selectednomenclatureessaidet);
                        mycontext.Entry(Selectednomenclatureessaidet).State = EntityState.Modified;
                        mycontext.SaveChanges();
                            lastphase = MyPhaseid;
                        }
                    }
                    // Reloads the list so the next percentage check includes this save, then
                    // resets the form for another new line.
                    remplir_gridnomenclatureessaidet();
                    MyCurrentItem = null;
                    SelectedProduct = null;
                }

                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally
                {
                    Busy = true;
                }
           
        }

        /// <summary>
        /// Runs the same add or update on a thread-pool task after a 100 ms pause. It saves only
        /// cout, taken from pamp when that is not 0 and otherwise from ht_achat, so a pamp of 0, an
        /// ht_achat of 8 and a quantity of 5 save 40; prixu and coutureel are not written.
        /// </summary>
        private async void ExecuteSavenomenclatureessaidet55(object o)
        {
            Busy = false;

            await Task.Run(() =>
            {
                Thread.Sleep(100);
                try
                {
                    decimal mycoutarticle;
                    mycoutarticle = 0;
                    if (SelectedProduct.pamp != 0)
                    {
                        mycoutarticle = SelectedProduct.pamp * Myqte;

                    }
                    else
                    {
                        mycoutarticle = SelectedProduct.ht_achat * Myqte;
                    }
                    if (ISADD)
                    {
                        if (LookUpnomenclatureessaidets != null)
                        {
                            if (LookUpnomenclatureessaidets.Sum(x => x.pourcentage) + Mypourcentage > 100)
                            {
                                DXMessageBox.Show("Pourcentage non valide");
                                return;
                            }
                        }
                        if (IsComposant)
                            if (LookUpnomenclatureessaidets.Where(x => x.produitid == SelectedProduct.produitid).FirstOrDefault() != null)
                            {
                                DXMessageBox.Show("Composant Existe déja");
                                return;
                            }
                        int mypriorite = Mypriorite;
                        if (mypriorite == 0)
                            mypriorite = mycalcul.Count(LookUpnomenclatureessaidets) + 1;
                        using (departmentContext mycontext = new departmentContext())
                        {
                    if (IsComposant)
                        mycontext.nomenclatureessaidets.Add(new nomenclatureessaidet() { nomenclatureessaiid = Entity.nomenclatureessaiid, produitid = SelectedProduct.produitid, qte = Myqte, pourcentage = Mypourcentage, cout = mycoutarticle, phaseproductionid = MyPhaseid, priorite = mypriorite });
                    else
                        mycontext.nomenclatureessaidets.Add(new nomenclatureessaidet() { nomenclatureessaiid = Entity.nomenclatureessaiid, echantillonid = SelectedEchantillon.echantillonid, qte = Myqte, pourcentage = Mypourcentage, cout = mycoutarticle, phaseproductionid = MyPhaseid, priorite = mypriorite });
                    mycontext.SaveChanges();
                        }
                        lastphase = MyPhaseid;
                    }
                    else
                    {
                        if (LookUpnomenclatureessaidets != null)
                        {
                            if (LookUpnomenclatureessaidets.Where(x => !x.nomenclatureessaidetid.Equals(Selectednomenclatureessaidet.nomenclatureessaidetid)).Sum(x => x.pourcentage) + Mypourcentage > 100)
                            {
                                DXMessageBox.Show("Pourcentage non valide");
                                return;
                            }
                        }
                        using (departmentContext mycontext = new departmentContext())
                        {
                    if (IsComposant)
                    {
                        Selectednomenclatureessaidet.produit = SelectedProduct;
                        Selectednomenclatureessaidet.produitid = SelectedProduct.produitid;
                    }
                    else
                        Selectednomenclatureessaidet.echantillonid = SelectedEchantillon.echantillonid;
                    Selectednomenclatureessaidet.qte = Myqte;
                    Selectednomenclatureessaidet.pourcentage = Mypourcentage;
                    Selectednomenclatureessaidet.cout = mycoutarticle;
                    Selectednomenclatureessaidet.priorite = Mypriorite;
                    Selectednomenclatureessaidet.phaseproduction = SelectedPhase;
                    Selectednomenclatureessaidet.phaseproductionid = MyPhaseid;
                            mycontext.nomenclatureessaidets.Attach(Selectednomenclatureessaidet);
                    mycontext.Entry(Selectednomenclatureessaidet).State = EntityState.Modified;
                    mycontext.SaveChanges();
                            lastphase = MyPhaseid;
                        }
                    }
                    remplir_gridnomenclatureessaidet();
                    MyCurrentItem = null;
                    SelectedProduct = null;
                }

                catch (DevExpress.Mvvm.DataModel.DbException ex)
                {
                    // Data errors show their HResult in the caption; other failures below are
                    // shown without one.
                    System.Windows.MessageBox.Show(ex.Message, "Erreur: " + ex.HResult, MessageBoxButton.OK, MessageBoxImage.Error);
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally
                {
                    Busy = true;
                }
            });
            // Busy is set back once more after the task has finished.
            Busy = true;
        }

        /// <summary>
        /// Allows a save only with a product or a sample selected for the current mode, a quantity
        /// above 0, a percentage above 0 and no save in progress.
        /// </summary>
        private bool SavenomenclatureessaidetCanExecute(object o)
        {
            if (IsComposant)
            {
                if (SelectedProduct == null)
                    return false;
                if (Myqte <= 0)
                    return false;
                if (Mypourcentage <= 0)
                    return false;

            }
            if (IsEchantillon)
            {
                if (SelectedEchantillon == null)
                    return false;
                if (Myqte <= 0)
                    return false;
                if (Mypourcentage <= 0)
                    return false;
            }
            if (!Busy)
                return false;


            return true;
        }

        /// <summary>
        /// Reloads the rows from the shared context and clears the form to a new line.
        /// </summary>
        [Command]
        public void Refreshnomenclatureessaidet(object arr)
        {
            try
            {
                remplir_gridnomenclatureessaidet();
                MyCurrentItem = null;

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Removes the row picked in the grid after a Yes in the confirmation box; with no row
        /// picked it does nothing.
        /// </summary>
        [Command]
        public void Deletenomenclatureessaidet(object arr)
        {
            try
            {
                if (myCurrentItem == null)
                    return;
                if (DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row,
                            MessageBoxButton.YesNo) == MessageBoxResult.No)
                    return;
                // Looks the row up again by id in a fresh context and removes it only if it still
                // exists; a row already gone just leads to the reload below.
                using (departmentContext mycontext = new departmentContext())
                {
                    var e = mycontext.nomenclatureessaidets
                        .Where(x => x.nomenclatureessaidetid == myCurrentItem.nomenclatureessaidetid).FirstOrDefault();
                    if (e != null)
                    {
                        mycontext.nomenclatureessaidets.Remove(e);
                        mycontext.SaveChanges();
                    }
                }
                // Reloads the list and resets the form, since the deleted row can no longer be the
                // current item.
                remplir_gridnomenclatureessaidet();
                MyCurrentItem = null;


            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }


}
