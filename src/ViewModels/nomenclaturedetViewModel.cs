/*
 * Lets the user edit the component lines of one nomenclature entity. The base single-object view
 * model loads that entity. A separate departmentContext lists its lines, and a form bound to the
 * product, phase, quantity, percentage and unit-cost properties adds, edits or deletes one line at
 * a time. Picking a row sets MyCurrentItem, which copies the row into the form; setting it to null
 * resets the form for a new line. Quantity and percentage stay linked through the entity's qte
 * when percentage mode is on, and the unit cost follows the selected product and cost mode. Saving
 * or deleting writes through a short-lived context, then reloads the list, refreshes the parent
 * nomenclatureViewModel and reloads the entity; afficher_lot fills the lot grid captured by
 * loadgrid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Microsoft.EntityFrameworkCore;
using Galvalia.Common;
using Galvalia.Model;
using Galvalia.departmentContextDataModel;

namespace Galvalia.ViewModels
{
    /// <summary>
    /// Entity, Repository and the lookup helpers come from the base class, which is bound to the
    /// nomenclatures set and keyed by nomenclatureid.
    /// </summary>
    public class nomenclaturedetViewModel : Galvalia.Common.SingleObjectViewModel<nomenclature, int, IdepartmentContextUnitOfWork>
    {
        departmentContext _context;
        protected departmentContext mycontext
        {
            // Created on first access and then kept for the view model's lifetime.
            // LookUpnomenclaturedets and afficher_lot read through it, while saves and deletes
            // each open their own context.
            get { return _context ?? (_context = new departmentContext()); }
            set { _context = value; }
        }
        private int _TabIndex;
        Syncfusion.UI.Xaml.Grid.SfDataGrid gridnomenclaturedet;


        /// <summary>
        /// Building through ViewModelSource lets the POCO runtime turn the [Command] methods into
        /// commands and make the virtual properties such as TileEdit notify. A null factory is
        /// replaced by UnitOfWorkSource's default in the constructor.
        /// </summary>
        public static nomenclaturedetViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        {
            return ViewModelSource.Create(() => new nomenclaturedetViewModel(unitOfWorkFactory));
        }
        bool _ShowCout = true;
        public string FieldCout = "cout";
        public bool ShowCout
        {
            get { return _ShowCout; }
            set
            {
                _ShowCout = value;
            }
        }
        public string FieldCoutunitaire { get; set; }

        protected nomenclaturedetViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null) :
            base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.nomenclatures, x => x.nomenclatureid)
        {
            // These two commands are plain DelegateCommands. The save command is a RelayCommand so
            // the button's enabled state follows SavenomenclaturedetCanExecute.
            GetgridnomenclaturedetCommand = new DelegateCommand<object>(ExecuteGetgridnomenclaturedetCommand);
            GetLookUpEditCommand = new DelegateCommand<object>(ExecuteGetLookUpEditCommand);
            SavenomenclaturedetCommand = new RelayCommand(ExecuteSavenomenclaturedet, SavenomenclaturedetCanExecute);

            ShowProductsPanel = false;
            Detenabled = true;

            // Cost fields are shown to users whose userdroitid is 1, or to any user holding the
            // right checked by name here.
            ShowCout = mydbinit.CurrentUser.userdroitid == 1 || mydbinit.verifdroitbyname("showinfoachat");
            this.RaisePropertyChanged(vm => vm.ShowCout);
            this.RaisePropertyChanged(vm => vm.ShowProductsPanel);
            this.RaisePropertyChanged(vm => vm.Detenabled);

            // Combo Cout
            switch (mydbinit.modecout)
            {
                // Maps the configured cost mode to one of the Listecouts labels. Any other
                // modecout leaves Selectedcout null, and calc_cout later falls back to "Dernier
                // Achat". Setting Selectedcout here also runs calc_cout, which returns at once
                // because no product is selected yet.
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

            Showpourcentage = Showpourcentage;
            this.RaisePropertyChanged(vm => vm.Showpourcentage);
        }
        /// <summary>
        /// Runs after the base class loads an entity, including the reload done after each save or
        /// delete. An entity without a primary key value returns before the mode is chosen, so the
        /// previous Showpourcentage stays.
        /// </summary>
        protected override void OnEntityChanged()
        {
            base.OnEntityChanged();
            try
            {
                if (Entity == null || (!Repository.HasPrimaryKey(Entity)))
                {
                    return;
                }
                // With modeproduction 1, percentage mode needs both typeprodid of at least 1 and
                // isproductionmelange. For example, typeprodid 0 gives false even when mixing is
                // enabled. In any other production mode the flag follows isproductionmelange
                // alone.
                if(mydbinit.modeproduction == 1)
                {

                    Showpourcentage = Entity.typeprodid < 1 ? false : (mydbinit.isproductionmelange ? true : false);
                }
                else
                {
                    this.Showpourcentage = (mydbinit.isproductionmelange == true ? true : false);
                }
                
                this.RaisePropertyChanged(vm => vm.Showpourcentage);

            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Switches the form between percentage-driven quantities and plain quantities. It also
        /// decides whether the save command needs a positive percentage and whether saves check the
        /// 100 percent total.
        /// </summary>
        public bool Showpourcentage { get; set; }
        private bool _showProductsPanel = true;
        /// <summary>
        /// Only toggles the side panel's visibility; both panel commands raise the notification by
        /// hand because the property is not virtual.
        /// </summary>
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
        public bool ShowProductsPanel { get { return _showProductsPanel; } set { _showProductsPanel = value; } }
        #region TabIndex
        public int TabIndex
        {
            get { return _TabIndex; }
            set
            {
                _TabIndex = value;
            }
        }
        #endregion
        #region Detail enabled
        bool _detenabled = true;
        public bool Detenabled
        {
            get { return _detenabled; }
            set
            {
                _detenabled = value;
            }
        }

        #endregion
        #region Events 

        void Inpc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        #endregion
        #region command
        public ICommand GetgridnomenclaturedetCommand { get; private set; }
        public ICommand GetLookUpEditCommand { get; private set; }

        void ExecuteGetLookUpEditCommand(object obj)
        {
        }

        /// <summary>
        /// Any non-null argument starts a new line. Setting MyCurrentItem to null afterwards also
        /// resets every form field and the tile title.
        /// </summary>
        void ExecuteGetgridnomenclaturedetCommand(object obj)
        {
            try
            {
                if (obj == null)
                {
                    return;
                }

                Selectednomenclaturedet = new nomenclaturedet();
                ISADD = true;
                this.RaisePropertyChanged(vm => vm.ISADD);
                MyCurrentItem = null;

            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Posting at ApplicationIdle delays ExpandAllDetailsView until the dispatcher has run its
        /// higher-priority work, such as layout and rendering after the grouping change.
        /// </summary>
        private void GroupColumnDescriptions_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                this.gridnomenclaturedet.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
                {
                    gridnomenclaturedet.ExpandAllDetailsView();

                }));
            }
            catch (Exception ex)
            {
            }
        }
        #endregion
        #region Filter
        /// <summary>
        /// Guards between Myqte and Mypourcentage. Each setter marks that it is the one driving the
        /// change, so the other setter's recalculation is skipped instead of bouncing back.
        /// </summary>
        bool changep=false;
        bool changeq=false;

        /// <summary>
        /// When percentage mode is on, a new quantity recomputes the percentage as value /
        /// Entity.qte * 100. For example, Entity.qte 200 and Myqte 50 give 25. Writing the backing
        /// field directly keeps the Mypourcentage setter from running. An entity qte of zero or
        /// less gives 0 percent.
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
                        // Set while Mypourcentage is pushing its derived quantity in, so the
                        // percentage is not recomputed from that quantity.
                        if (changep)
                        {
                            return;
                        }

                        changeq = true;
                        if (Showpourcentage)
                        {
                            mypourcentage = Entity.qte > 0 ? (value / Entity.qte) * 100 : 0;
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
        decimal myqte = 0;
        /// <summary>
        /// Raises a notification on every set, even when the value is unchanged; Stockclient below
        /// behaves the same way.
        /// </summary>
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
        decimal myqtereel = 0;
        bool stockclient = false;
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
        /// <summary>
        /// The inverse of Myqte: in percentage mode the quantity becomes Entity.qte * value / 100.
        /// For example, Entity.qte 200 and 25 percent give 50. The finally clears changep whether
        /// or not the value changed.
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
                        if (changeq)
                        {
                            return;

                        }
                        changep = true;

                        if (Showpourcentage)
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
        decimal mypourcentage = 0;
        long myProductid = 0;
        /// <summary>
        /// Every set, even with the same id, reloads the lot grid and the stock totals through
        /// afficher_lot.
        /// </summary>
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
                afficher_lot(MyProductid);

            }
        }


        /// <summary>
        /// Unlike the neighbouring properties, this one and Myqtestocksimilaire notify only when
        /// the value actually changes.
        /// </summary>
        decimal _Myqtestock = 0;
        public decimal Myqtestock
        {
            get { return _Myqtestock; }
            set
            {
                if (_Myqtestock != value)
                {
                    _Myqtestock = value;

                }
                else
                {
                    return;
                }

                this.RaisePropertyChanged(x => x.Myqtestock);
            }
        }
        decimal _Myqtestocksimilaire = 0;
        public decimal Myqtestocksimilaire
        {
            get { return _Myqtestocksimilaire; }
            set
            {
                if (_Myqtestocksimilaire != value)
                {
                    _Myqtestocksimilaire = value;

                }
                else
                {
                    return;
                }

                this.RaisePropertyChanged(x => x.Myqtestocksimilaire);
            }

        }
        DevExpress.Xpf.Grid.GridControl gridlot;

        /// <summary>
        /// Captures the lot GridControl passed from the view on the first non-null call and ignores
        /// later ones. afficher_lot writes its rows and summary sorting into this grid.
        /// </summary>
        [DevExpress.Mvvm.DataAnnotations.Command]
        public virtual void loadgrid(Object obj)
        {
            try
            {
                if (obj != null && gridlot == null)
                {
                    gridlot = (DevExpress.Xpf.Grid.GridControl)obj;
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }
        /// <summary>
        /// Builds the lot list for a product and the products sharing its non-zero codesimilaire.
        /// It merges rows from the two lot stock views, sorts them by dlc, and keeps qtenet only on
        /// the earliest-dlc row of each (produitid, lot) pair, so each lot's quantity counts once.
        /// For example, a lot with three rows keeps its first-dlc quantity and the other two become
        /// 0. A null or non-positive id leaves an empty list and zero totals.
        /// </summary>
        private void afficher_lot(long? prrid)
        {
            try
            {
                Listestks = new List<Detailvente>();
                Myqtestock = 0;
                Myqtestocksimilaire = 0;
                if (prrid > 0 && prrid != null)
                {
                    var prod = mycontext.produits.AsNoTracking().Where(x => x.produitid == prrid).FirstOrDefault();
                    if (prod != null)
                    {
                        var siid = prod.codesimilaire;
                        var w = vstockfbllot.GetInfo(mycontext.vstockfbllots.AsNoTracking().Where(x => x.produitid == prrid || (x.codesimilaire > 0 && x.codesimilaire == siid))).ToList();
                        var z = vstockffacturelot.GetInfo(mycontext.vstockffacturelots.AsNoTracking().Where(x => x.produitid == prrid || (x.codesimilaire > 0 && x.codesimilaire == siid))).ToList();
                        Listestks = new List<Detailvente>();
                        Listestks.AddRange(w);
                        Listestks.AddRange(z);
                        Listestks = Listestks.OrderBy(x => x.dlc).ToList();
                        var produitslots = Listestks.GroupBy(x => new { x.produitid, x.lot }).Select(x => new Detailvente { produitid = x.Key.produitid, lot = x.Key.lot }).ToList();
                        bool res = true;
                        // res is reset per lot group, so only the first row of each group, in dlc
                        // order, keeps its qtenet.
                        foreach (var itemg in produitslots)
                        {
                            res = true;

                            foreach (var item in Listestks.Where(x => x.produitid == itemg.produitid && x.lot == itemg.lot).OrderBy(x => x.dlc))
                            {
                                if (!res)
                                {
                                    item.qtenet = 0;
                                }
                                res = false;
                            }
                        }
                        // Stock for the product itself and for its similar products are summed
                        // separately from the same stockbylots result.
                        var wz = stockbylot.GetstockInfo(mycontext.stockbylots).Where(x => x.produitid == MyProductid || (x.codesimilaire > 0 && x.codesimilaire == siid)).ToList();
                        Myqtestock = wz.Where(x => x.produitid == MyProductid).ToList().Sum(x => x.qtenet);
                        Myqtestocksimilaire = wz.Where(x => x.produitid != MyProductid).ToList().Sum(x => x.qtenet);
                    }

                }
                // Needs gridlot set by loadgrid and at least one group summary item. Otherwise the
                // exception goes to the catch, after Listestks and the totals are already updated.
                gridlot.ItemsSource = Listestks;
                gridlot.GroupSummarySortInfo.Clear();
                GridSummaryItem gsi1 = gridlot.GroupSummary[0];
                gridlot.GroupSummarySortInfo.Add(new GridGroupSummarySortInfo(gsi1, "dlc", System.ComponentModel.ListSortDirection.Ascending));
            }
            catch (Exception ex)
            {

            }
        }
        List<Detailvente> _Listestks = new List<Detailvente>();
        public List<Detailvente> Listestks
        {
            get
            {
                return _Listestks;
            }
            set
            {
                if (_Listestks != value)
                {
                    _Listestks = value;
                }
                this.RaisePropertyChanged(x => x.Listestks);
            }
        }
        produit selectedProduct2;
        /// <summary>
        /// Both branches pass the value through, so SelectedProduct always mirrors this property
        /// and runs its cost logic.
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
            }
        }
        produit selectedProduct;
        /// <summary>
        /// A non-null product copies its dernachat into Mylastprix and recalculates the unit cost
        /// for the current cost mode. Any exception there resets Mylastprix to 0.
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
                    if (value == null)
                    {
                        return;
                    }


                    Mylastprix = SelectedProduct.dernachat;
                    calc_cout();
                }
                catch (Exception)
                {
                    Mylastprix = 0;
                }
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
            get
            {
                return mypriorite;
            }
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
        nomenclaturedet myCurrentItem;
        /// <summary>
        /// Phase of the last saved line, used as the default phase of the next new line; it starts
        /// at 1.
        /// </summary>
        int? lastphase = 1;
        /// <summary>
        /// True when a save may start. SavenomenclaturedetCanExecute reads it, and
        /// ExecuteSavenomenclaturedet clears it while it works.
        /// </summary>
        private bool Busy = true;

        /// <summary>
        /// Binds the grid's current row to the form. Null resets every field, each time it is set
        /// and before the equality check, so resetting an already empty form still clears it. A row
        /// is copied field by field into the form.
        /// </summary>
        public nomenclaturedet MyCurrentItem
        {
            get
            {
                return myCurrentItem;
            }
            set
            {
                if (value == null)
                {
                    Selectednomenclaturedet = new nomenclaturedet();
                    SelectedProduct2 = null;
                    ISADD = true;
                    this.RaisePropertyChanged(x => x.ISADD);
                    TileEdit = "Nouvelle Ligne";

                    changep = true;
                    // Assigning these through their setters raises notifications, and MyProductid
                    // = 0 also clears the lot grid and stock totals.
                    Mypourcentage = 0;
                    Myqte = 0;
                    Myqtereel = 0;
                    Stockclient = false;
                    MyProductid = 0;
                    MyPhaseid = lastphase;
                    Mycoutureel = 0;
                    this.RaisePropertyChanged(x => x.Mycoutureel);
                    Mycout = 0;
                    this.RaisePropertyChanged(x => x.Mycout);
                }
                if (myCurrentItem == value)
                {
                    return;
                }
                myCurrentItem = value;
                this.RaisePropertyChanged(x => x.MyCurrentItem);
                if (MyCurrentItem != null)
                {
                    // The form edits the row object itself, which the save later attaches to a new
                    // context.
                    Selectednomenclaturedet = myCurrentItem;

                    // In percentage mode this setter also derives Myqte from the entity quantity,
                    // which is why the stored qte is loaded below only when percentage mode is
                    // off.
                    Mypourcentage = Selectednomenclaturedet.pourcentage;

                    // Selecting the product runs calc_cout. The stored prixu assigned a few lines
                    // below then replaces that computed unit cost.
                    SelectedProduct2 = Selectednomenclaturedet.produit;
                    if (SelectedProduct != null)
                    {
                        // Setting the product id reloads the lot grid for the row's product.
                        MyProductid = SelectedProduct.produitid;
                    }


                    SelectedPhase = Selectednomenclaturedet.phaseproduction;
                    MyPhaseid = Selectednomenclaturedet.phaseproductionid;

                    Mypriorite = Selectednomenclaturedet.priorite;
                    this.RaisePropertyChanged(x => x.SelectedPhase);
                    ISADD = false;
                    this.RaisePropertyChanged(x => x.ISADD);
                    Mycoutureel = Selectednomenclaturedet.prixu;
                    this.RaisePropertyChanged(x => x.Mycoutureel);
                    if (!Showpourcentage)
                    {
                        Myqte = Selectednomenclaturedet.qte;
                        this.RaisePropertyChanged(x => x.Myqte);
                    }
                    if (SelectedProduct != null)
                    {
                        TileEdit = SelectedProduct.produitlibelle;
                    }
                }
            }
        }
        /// <summary>
        /// Raises the PropertyChanged event declared below. The properties of this class notify
        /// through RaisePropertyChanged instead.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }
        protected void OnPropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raising the notification makes bound controls read the LookUpnomenclaturedets getter
        /// again, which builds a fresh query.
        /// </summary>
        void remplir_gridnomenclaturedet()
        {
            try
            {
                this.RaisePropertyChanged(x => x.LookUpnomenclaturedets);
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Only opens the panel; the form was already filled when the row became MyCurrentItem.
        /// </summary>
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Editnomenclaturedet()
        {
            try
            {
                ShowProductsPanel = true;
                this.RaisePropertyChanged(vm => vm.ShowProductsPanel);
            }
            catch (Exception ex)
            {
                MessageBoxService.ShowMessage(ex.Message, "", MessageButton.OK, MessageIcon.Error);
            }
        }
        /// <summary>
        /// Resets the form to a blank new line before opening the panel.
        /// </summary>
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Addnomenclaturedet(object arr)
        {
            try
            {
                MyCurrentItem = null;
                ShowProductsPanel = true;
                this.RaisePropertyChanged(vm => vm.ShowProductsPanel);

            }
            catch (Exception ex)
            {
                MessageBoxService.ShowMessage(ex.Message, "", MessageButton.OK, MessageIcon.Error);
            }
        }
        /// <summary>
        /// Phase choices, cached by the base class under this property's name.
        /// </summary>
        public DevExpress.Mvvm.ViewModel.IEntitiesViewModel<phaseproduction> LookUpPhases
        {
            get { return GetLookUpEntitiesViewModel(x => x.LookUpPhases, x => x.phaseproductions); }
        }
        /// <summary>
        /// Product choices are limited to typeproduitid 1 or 5 and projected through
        /// GetProduitInfo3.
        /// </summary>
        public DevExpress.Mvvm.ViewModel.IEntitiesViewModel<produit> LookUpproduits
        {
            get
            {
                return GetLookUpProjectionsViewModel(x => x.LookUpproduits, x => x.produits, query => produit.GetProduitInfo3(query.Where(x => x.typeproduitid == 1 || x.typeproduitid == 5)));
            }
        }

        IQueryable<nomenclaturedet> _LookUpnomenclaturedets;
        /// <summary>
        /// Each read rebuilds the query for the current entity's lines, ordered by phase and then
        /// priority. Because the result is an IQueryable, each later Where, Sum or FirstOrDefault
        /// on it composes a new query. If building the query throws, for example with a null
        /// Entity, the previously stored value is returned.
        /// </summary>
        public IQueryable<nomenclaturedet> LookUpnomenclaturedets
        {
            get
            {
                try
                {
                    _LookUpnomenclaturedets = nomenclaturedet.GetfichesuivedetInfo(
                         mycontext.nomenclaturedets.Where(x => x.nomenclatureid == Entity.nomenclatureid)
                         .OrderBy(x => x.phaseproductionid).ThenBy(x => x.priorite)
                        );
                }
                catch (Exception ex)
                {
                }
                return _LookUpnomenclaturedets;

            }
            set
            {
                _LookUpnomenclaturedets = value;
                this.RaisePropertyChanged(x => x.LookUpnomenclaturedets);
            }
        }

        /// <summary>
        /// The line being edited. In edit mode it is the grid's own row object; in add mode it is a
        /// blank placeholder.
        /// </summary>
        public nomenclaturedet Selectednomenclaturedet
        {
            get
            {
                return selectednomenclaturedet;
            }
            set
            {
                if (selectednomenclaturedet == value)
                {
                    return;
                }

                selectednomenclaturedet = value;
                this.RaisePropertyChanged(x => x.Selectednomenclaturedet);
            }
        }
        nomenclaturedet selectednomenclaturedet;




        public virtual string TileEdit { get; set; }
        public virtual string Tilenomenclaturedet { get; set; }
        /// <summary>
        /// True when a save inserts a new line, false when it updates Selectednomenclaturedet.
        /// </summary>
        public bool ISADD { get; set; }
        public virtual bool ISADD2 { get; set; }

        public ICommand SavenomenclaturedetCommand { get; set; }

        [Command]
        public void Affichernomenclaturedet(Object obj)
        {
            try
            {

                // Asks the base class to reload its lookup collections, such as the phases and
                // products.
                RefreshLookUpCollections(true);

            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// These labels must match the strings used in calc_cout and in the constructor's mode
        /// mapping.
        /// </summary>
        List<string> _Listecouts;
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
        string selectedcout;
        /// <summary>
        /// Changing the label recomputes the unit cost for the selected product.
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
        decimal mylastprix = 0;

        public decimal Mylastprix
        {
            get
            {
                return mylastprix;
            }
            set
            {
                if (mylastprix != value)
                {
                    mylastprix = value;
                    this.RaisePropertyChanged(x => x.Mylastprix);
                }

            }
        }
        /// <summary>
        /// Chooses the unit cost from the selected product according to the cost label. An empty
        /// label is first set to "Dernier Achat", whose setter runs this method once more before
        /// the switch. Setting Mycoutureel also recomputes Mycout. For example, PAMP with pamp 12.5
        /// and Myqte 4 gives Mycout 50.
        /// </summary>
        private void calc_cout()
        {
            try
            {
                if (SelectedProduct == null)
                {
                    return;
                }
                if (String.IsNullOrEmpty(Selectedcout))
                {
                    Selectedcout = "Dernier Achat";
                }
                switch (Selectedcout)
                {
                    case "Dernier Achat":
                        {
                            Mycoutureel = Mylastprix;
                            break;
                        }
                    case "Prix Achat":
                        {
                            Mycoutureel = SelectedProduct.ht_achat;
                            break;
                        }
                    case "PAMP":
                        {
                            Mycoutureel = SelectedProduct.pamp;
                            break;
                        }
                }
                this.RaisePropertyChanged(x => x.Mycoutureel);
            }
            catch (Exception ex)
            {

            }

        }
        decimal mycout;
        public decimal Mycout
        {
            get
            {
                return mycout;
            }
            set
            {
                if (mycout != value)
                {
                    mycout = value;
                    this.RaisePropertyChanged(x => x.Mycout);
                }

            }
        }
        /// <summary>
        /// When true, unit-cost changes leave Mycout alone. No member of this class sets it, so
        /// Mycout follows each change.
        /// </summary>
        bool notupdatecout = false;
        decimal mycoutureel;
        /// <summary>
        /// A changed unit cost sets Mycout to unit cost times Myqte, using the quantity held at
        /// that moment.
        /// </summary>
        public decimal Mycoutureel
        {
            get
            {
                return mycoutureel;
            }
            set
            {
                if (mycoutureel != value)
                {
                    mycoutureel = value;
                    this.RaisePropertyChanged(x => x.Mycoutureel);
                    if (notupdatecout)
                    {
                        return;
                    }
                    Mycout = Mycoutureel * Myqte;
                  
                }

            }
        }
        /// <summary>
        /// Inserts or updates one line from the form fields, then resets the form and refreshes the
        /// list, the parent and the entity.
        /// </summary>
        private async void ExecuteSavenomenclaturedet(object o)
        {
            Busy = false;
             
            // The save is queued on the UI thread. Busy is false meanwhile, and the can-execute
            // check uses it to disable the save command.
            await Dispatcher.CurrentDispatcher.InvokeAsync(() => {

            try
            {
                decimal past = 0;
                switch (mydbinit.modecout)
                {
                    case 0://pamp
                        {
                            past = SelectedProduct.pamp * Myqte;
                            break;
                        }
                    case 1://derprix
                        {
                            past = SelectedProduct.dernachat * Myqte;
                            break;
                        }
                    case 2://deviseht ht
                        {
                            past = (SelectedProduct.ht_achat * (1 - SelectedProduct.ht_achat / 100)) * Myqte;
                            break;
                        }

                }
                // Entity quantities of zero or less count as 1, which keeps the division below
                // from dividing by zero.
                decimal MycoutfabricationSP = Entity.qte > 0 ? Entity.qte : 1;
                decimal MycoutfabricationUnit = Entity.qteunitaire > 0 ? Entity.qteunitaire : 1;

                // mycoutt is the line total. mycoutfabrication scales it to the entity's unit
                // quantity. For example, unit cost 2.5 and Myqte 40 give 100; with entity qte 200
                // and qteunitaire 1 that becomes 0.5.
                decimal mycoutt = Math.Round((Mycoutureel * Myqte), 3);
                decimal mycoutfabrication = Math.Round(((mycoutt / MycoutfabricationSP) * MycoutfabricationUnit),3);


                if (ISADD)
                {
                    if (Showpourcentage)
                    {
                        if (LookUpnomenclaturedets != null)
                        {
                            // Existing percentages plus the new one may not exceed 100. For
                            // example, lines totalling 60 plus a new 45 give 105, and the save is
                            // refused.
                            if (LookUpnomenclaturedets.Sum(x => x.pourcentage) + Mypourcentage > 100)
                            {
                                DXMessageBox.Show("Pourcentage non valide");
                                return;
                            }
                        }
                    }
                    // Unless repeated components are allowed, a product already present in this
                    // nomenclature is refused.
                    if (!mydbinit.composantprodrepetitif)
                    {
                        var cmp = LookUpnomenclaturedets.Where(x => x.produitid == SelectedProduct.produitid).FirstOrDefault();
                        if (cmp != null)
                        {
                            DXMessageBox.Show("Composant Existe déja");
                            return;
                        }
                    }

                    // New lines go to the end of their phase, and the value typed in Mypriorite is
                    // not used. For example, a phase holding priorities 1 and 3 gets 4; an empty
                    // phase starts at 1.
                    int smp = Mypriorite;
                    var dd = LookUpnomenclaturedets.Where(x => x.phaseproductionid == MyPhaseid).OrderByDescending(x => x.priorite).FirstOrDefault();
                    if (dd != null)
                    {
                        smp = dd.priorite + 1;
                    }
                    else
                    {
                        smp = 1;
                    }
                    // A context opened for this insert alone, so the long-lived mycontext does not
                    // track the new line.
                    using (var context = new departmentContext())
                    {
                        context.nomenclaturedets.Add(new nomenclaturedet
                        {
                            nomenclatureid = Entity.nomenclatureid,
                            produitid = SelectedProduct.produitid,
                            qte = Myqte,
                            pourcentage = Mypourcentage,
                            cout = Math.Round((Mycoutureel * Myqte), 3),
                            phaseproductionid = MyPhaseid,

                            priorite = smp,

                            prixu = Mycoutureel,
                            coutreel = mycoutt,
                            coutureel = mycoutfabrication


                        });
                        context.SaveChanges();
                    }

                    // Remembered so the next blank form defaults to the same phase.
                    lastphase = MyPhaseid;

                }
                else
                {
                    if (Showpourcentage && LookUpnomenclaturedets != null)
                    {
                        // The line being edited is left out of the total, so only its new
                        // percentage counts against the 100 limit.
                        if (LookUpnomenclaturedets.Where(x => x.nomenclaturedetid != Selectednomenclaturedet.nomenclaturedetid).Sum(x => x.pourcentage) + Mypourcentage > 100)
                        {
                            System.Windows.MessageBox.Show("Pourcentage non valide");
                            return;
                        }
                    }
                    using (var context = new departmentContext())
                    {

                        Selectednomenclaturedet.produit = SelectedProduct;
                        Selectednomenclaturedet.produitid = SelectedProduct.produitid;
                        Selectednomenclaturedet.qte = Myqte;
                        Selectednomenclaturedet.pourcentage = Mypourcentage;
                        Selectednomenclaturedet.cout = Math.Round((Mycoutureel * Myqte), 3);

                        Selectednomenclaturedet.coutreel = mycoutt;
                        Selectednomenclaturedet.coutureel = mycoutfabrication;


                        Selectednomenclaturedet.prixu = Mycoutureel;

                        Selectednomenclaturedet.priorite = Mypriorite;

                        Selectednomenclaturedet.phaseproduction = SelectedPhase;
                        Selectednomenclaturedet.phaseproductionid = MyPhaseid;

                        // Attach brings the row and the produit and phaseproduction it references
                        // into this context as unchanged entities. Setting the state to Modified
                        // then writes every column of the line.
                        context.nomenclaturedets.Attach(Selectednomenclaturedet);

                        context.Entry(Selectednomenclaturedet).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                        context.SaveChanges();
                    }
                    lastphase = MyPhaseid;

                }
                // The list is refreshed before the form reset, and the parent and entity reloads
                // come last, so OnEntityChanged reruns with the saved data.
                remplir_gridnomenclaturedet();
                MyCurrentItem = null;
                SelectedProduct = null;
                // Refreshes the parent list, which is expected to be a nomenclatureViewModel; the
                // entity reload runs only after that call returns.
                ParentViewModel = ParentViewModel as nomenclatureViewModel;
                (((ISupportParentViewModel)this).ParentViewModel as nomenclatureViewModel).myrefresh();
                base.LoadEntityByKey(Entity.nomenclatureid);
            }
            catch (DevExpress.Mvvm.DataModel.DbException ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "Erreur: " + ex.HResult, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
                {
                    // Re-enables saving once the queued work finishes, including the early returns
                    // after a refused percentage or a duplicate product.
                    Busy = true;
                }
            }
            );
            Busy = true;
        }
        /// <summary>
        /// Saving needs a selected product, a positive quantity and no save in progress; percentage
        /// mode also needs a positive percentage.
        /// </summary>
        private bool SavenomenclaturedetCanExecute(object o)
        {
            if (Showpourcentage)
            {
                if (SelectedProduct == null || Myqte <= 0 || Mypourcentage <= 0 || !Busy)
                {
                    return false;
                }
            }
            else
            {
                if (SelectedProduct == null || Myqte <= 0 || !Busy )
                {
                    return false;
                }
            }
            return true;
        }
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Refreshnomenclaturedet(Object arr)
        {
            try
            {
                // Refreshes the list and resets the form without writing anything.
                remplir_gridnomenclaturedet();
                MyCurrentItem = null;

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// After a confirmation, removes the current line by its id through a new context. A line
        /// that no longer exists is skipped, but the list, parent and entity are still refreshed.
        /// </summary>
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Deletenomenclaturedet(object arr)
        {
            try
            {
                if (myCurrentItem == null)
                {
                    return;
                }
                if (DXMessageBox.Show("Confirmation", Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    return;
                }
                using (var context = new departmentContext())
                {
                    var ords = context.nomenclaturedets.Where(x => x.nomenclaturedetid == myCurrentItem.nomenclaturedetid).FirstOrDefault();
                    if (ords != null)
                    {
                        context.nomenclaturedets.Remove(ords);
                        context.SaveChanges();
                    }
                }
                remplir_gridnomenclaturedet();
                MyCurrentItem = null;
                ParentViewModel = ParentViewModel as nomenclatureViewModel;
                (((ISupportParentViewModel)this).ParentViewModel as nomenclatureViewModel).myrefresh();
                base.LoadEntityByKey(Entity.nomenclatureid);

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion
    }
}
