/*
 * Edits the formuleemballageclt rows that belong to the nomenclature loaded as Entity by the base
 * single-object view model. The grid source and the product lookup are queried again from a lazily
 * created shared context each time they are read, so raising their change notification is what
 * refreshes them. Setting MyCurrentItem to a row copies its values into the editable properties,
 * and setting it to null puts the form into add mode. The save and delete commands write through a
 * fresh context, then clear the selection, refresh the parent nomenclatureViewModel and reload
 * Entity by its key.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using Galvalia.Common;
using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.Internal;
using System.ComponentModel.DataAnnotations;
using System.Windows.Threading;
using DevExpress.Data.Utils;
using DevExpress.Data.Helpers;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.LookUp;
using System.Collections.ObjectModel;
using Microsoft.Win32;
using DevExpress.Xpf.Core;
using System.Threading.Tasks;
using Galvalia.Localization;


namespace Galvalia.ViewModels
{
    public class formuleemballagecltViewModel : SingleObjectViewModel<nomenclature, int, IdepartmentContextUnitOfWork>
    {
        /// <summary>
        /// Backing field for mycontext; it stays null until the first read creates a context.
        /// </summary>
        private departmentContext _context;

        /// <summary>
        /// Read-only queries share this lazily created context, while save and delete open their
        /// own departmentContext in a using block.
        /// </summary>
        protected departmentContext mycontext { get { return _context ?? (_context = new departmentContext()); } set { _context = value; } }

        private bool _ShowCout = true;
        public string FieldCout = "cout";
        public string FieldCoutunitaire { get; set; }
        private bool _showProductsPanel = true;
        private int _TabIndex;
        private bool _detenabled = true;
        private LookUpEdit mylook;

        /// <summary>
        /// ViewModelSource.Create builds the DevExpress POCO subclass, which adds change
        /// notification to the virtual properties and generates commands for the [Command] methods.
        /// </summary>
        public static formuleemballagecltViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        {
            return ViewModelSource.Create(()=> new formuleemballagecltViewModel(unitOfWorkFactory));
        }
        /// <summary>
        /// The base class is told to load entities from the nomenclatures set, keyed by
        /// nomenclatureid; a null factory falls back to UnitOfWorkSource.
        /// </summary>
        protected formuleemballagecltViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null) : base(unitOfWorkFactory  ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.nomenclatures, x => x.nomenclatureid)
        {            
            GetLookUpEditCommand = new DelegateCommand<object>(ExecuteGetLookUpEditCommand);
            // RelayCommand re-checks SaveformuleemballagecltCanExecute, so the save button stays
            // disabled until a product and a positive quantity are set and no save is running.
            SaveformuleemballagecltCommand = new RelayCommand(ExecuteSaveformuleemballageclt, SaveformuleemballagecltCanExecute);
            ShowProductsPanel = false;
            Detenabled = true;
            // The percentage display follows the mydbinit.isproductionmelange setting that is read
            // once here; the plain setters below do not notify, so the constructor raises each
            // change itself.
            showpourcentage = mydbinit.isproductionmelange;
            this.RaisePropertyChanged(vm => vm.showpourcentage);
            this.RaisePropertyChanged(vm => vm.ShowProductsPanel);
            this.RaisePropertyChanged(vm => vm.Detenabled);
        }
        /// <summary>
        /// Opening and closing the panel only toggles the flag; the explicit raise is needed
        /// because ShowProductsPanel has a plain setter.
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



        /// <summary>
        /// ShowCout, ShowProductsPanel, TabIndex and Detenabled are non-virtual, so the POCO proxy
        /// does not notify for them and any caller that changes one must raise the change itself.
        /// </summary>
        public bool ShowCout
        {
            get { return _ShowCout; }
            set
            {                
                _ShowCout = value;
            }
        }





        public bool ShowProductsPanel
        {
            get { return _showProductsPanel; }
            set
            {
                _showProductsPanel = value;
            }
        }

        


        public int TabIndex
        {
            get { return _TabIndex; }
            set
            {
                _TabIndex = value;
            }
        }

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
       
        public ICommand GetgridformuleemballagecltCommand { get; private set; }

        public ICommand GetLookUpEditCommand { get; private set; }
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
        /// <summary>
        /// Handler for GetLookUpEditCommand; it takes the command parameter and does nothing with
        /// it.
        /// </summary>
        void ExecuteGetLookUpEditCommand(object obj)
        {      
        }




        /// <summary>
        /// Rebuilds the product list for the entity's client and notifies the view. Without a
        /// clientid the list becomes null, and a null Entity leaves the list as it was. Exceptions
        /// are swallowed, so a failed query also leaves the previous list in place.
        /// </summary>
        void remplir_prod()
        {
            try
            {
                if (Entity == null)
                {
                    return;
                }
                if (Entity.clientid.HasValue)
                {
                    _LookUpproduits = new ObservableCollection<produitclt>(produitclt.GetProduitInfo(mycontext.produitclts.Where(x => x.clientid == Entity.clientid)));
                }
                else
                {
                    _LookUpproduits = null;
                }
                this.RaisePropertyChanged(x => x.LookUpproduits);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Notification fires only when the value really changes. changep makes the setter return
        /// before changeq is set, and the finally block clears changeq on every call, so changeq is
        /// true only while the setter runs.
        /// </summary>
        public decimal Myqte
        {
            get { return myqte; }
            set
            {
                try
                {
                    if (myqte!= value)
                    {
                        myqte = value;
                        this.RaisePropertyChanged(x => x.Myqte);
                        if (changep) return;
                        changeq = true;
                    }

                }
                finally
                {
                    changeq = false;
                }
            }
        }
        /// <summary>
        /// Unlike Myqte, this setter and the ones after it raise the change even when the value is
        /// unchanged.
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
        public long MyProductid
        {
            get { return myProductid; }
            set
            {
                if (myProductid != value)
                {
                    myProductid= value;
                }
                this.RaisePropertyChanged(x => x.MyProductid);
            }
        }
        public produitclt SelectedProduct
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

        /// <summary>
        /// Drives add versus edit mode. Null resets the form to a blank formuleemballageclt with
        /// ISADD true and zero quantities. A non-null row copies its product, quantity and priority
        /// into the edit properties and sets ISADD false. Assigning the same reference again
        /// returns after the reset step without raising anything.
        /// </summary>
        public  formuleemballageclt MyCurrentItem
        {
            get
            {
                return myCurrentItem;
            }
            set
            {
                if (value == null)
                {
                    // The null branch runs before the reference check, so assigning null while
                    // already null still clears the fields.
                    Selectedformuleemballageclt = new formuleemballageclt();
                    SelectedProduct = null;
                    ISADD = true;
                    this.RaisePropertyChanged(x => x.ISADD);
                    TileEdit = "Détails formuleemballageclt:Nouveau";
                    // changep is set before Myqte is reset, so the Myqte setter returns before it
                    // reaches changeq.
                    changep = true;
                    Myqte = 0;
                    Myqtereel = 0;
                    Stockclient = false;
                    MyProductid = 0;
                }
                if (ReferenceEquals(myCurrentItem, value))
                {
                    return;
                }
                myCurrentItem= value;
                this.RaisePropertyChanged(x => x.MyCurrentItem);
                if (MyCurrentItem != null)
                {
                    Selectedformuleemballageclt = myCurrentItem;
                    SelectedProduct = Selectedformuleemballageclt.produitclt;
                    MyProductid = Selectedformuleemballageclt.produitcltid;
                    Myqte = Selectedformuleemballageclt.qte;
                    Mypriorite = Selectedformuleemballageclt.priorite;
                    this.RaisePropertyChanged(x => x.MyProductid);
                    this.RaisePropertyChanged(x => x.SelectedProduct);
                    this.RaisePropertyChanged(x => x.Myqte);
                    this.RaisePropertyChanged(x => x.Mypriorite);
                    ISADD = false;
                    this.RaisePropertyChanged(x => x.ISADD);
                    // The title reads produitclt.libelle, so an edited row needs its product
                    // navigation loaded.
                    TileEdit = Selectedformuleemballageclt.produitclt.libelle;
                }
            }
        }

        /// <summary>
        /// Raises the PropertyChanged event declared in this class. The handler is copied to a
        /// local first so it cannot become null between the check and the call.
        /// </summary>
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


        /// <summary>
        /// The grid getter runs a new query on every read, so raising the change makes the grid
        /// fetch fresh rows.
        /// </summary>
        void remplir_gridformuleemballageclt()
        {
            try
            {

                this.RaisePropertyChanged(x => x.LookUpformuleemballageclts);

            }
            catch (Exception)
            {
            }

        }

        [Command]
        public void Editformuleemballageclt()
        {
            try
            {
                ShowProductsPanel = true;
                this.RaisePropertyChanged(vm => vm.ShowProductsPanel);
            }
            catch (Exception exp)
            {
                MessageBoxService.ShowMessage(exp.Message, "", MessageButton.OK, MessageIcon.Error);
            }
        }

        [Command]
        public void Addformuleemballageclt(object arr)
        {
            try
            {
                MyCurrentItem = null;
                ShowProductsPanel = true;
                this.RaisePropertyChanged(vm => vm.ShowProductsPanel);
            }
            catch (Exception exp)
            {
                MessageBoxService.ShowMessage(exp.Message, "", MessageButton.OK, MessageIcon.Error);
            }
        }
        /// <summary>
        /// Phase lookup comes from the base class's cached lookup view model over phaseproductions,
        /// with no projection.
        /// </summary>
        public DevExpress.Mvvm.ViewModel.IEntitiesViewModel<phaseproduction> LookUpPhases { get { return GetLookUpEntitiesViewModel(x => x.LookUpPhases, x => x.phaseproductions, null); } }
        private ObservableCollection<produitclt> _LookUpproduits;
        /// <summary>
        /// Rebuilt from mycontext on each read, limited to products of Entity's client. It returns
        /// null when the client is missing. If Entity is null the exception is swallowed and the
        /// last list is returned.
        /// </summary>
        public ObservableCollection<produitclt> LookUpproduits
        {
            get
            {
                try
                {
                    if (Entity.clientid.HasValue)
                    {
                        _LookUpproduits = new ObservableCollection<produitclt>(produitclt.GetProduitInfo(mycontext.produitclts.Where(x => x.clientid == Entity.clientid)));
                    }
                    else
                    {
                        _LookUpproduits = null;
                    }
                }
                catch (Exception)
                {
                }
                return _LookUpproduits;
            }
            set
            {
                _LookUpproduits = value;
                this.RaisePropertyChanged(vm => vm.LookUpproduits);
            }
        }
        IQueryable<formuleemballageclt> _LookUpformuleemballageclts;
        /// <summary>
        /// Each read queries the current nomenclature's rows with AsNoTracking, so the shared
        /// context keeps no tracked copies. The save path can then attach a row to a different
        /// context. On failure the previous query is returned.
        /// </summary>
        public IQueryable<formuleemballageclt> LookUpformuleemballageclts
        {
            get
            {
                try
                {
                    _LookUpformuleemballageclts = formuleemballageclt.GetfichesuivedetInfo(mycontext.formuleemballageclts.AsNoTracking().Where(x => x.nomenclatureid == Entity.nomenclatureid));
                }
                catch (Exception)
                {
                }
                return _LookUpformuleemballageclts;
            }
            set
            {
                _LookUpformuleemballageclts = value;
                this.RaisePropertyChanged(x => x.LookUpformuleemballageclts);
            }
        }

        private formuleemballageclt selectedformuleemballageclt;
        public formuleemballageclt Selectedformuleemballageclt
        {
            get { return selectedformuleemballageclt; }
            set
            {
                // Reference equality stops a repeated assignment from raising the change again.
                if (selectedformuleemballageclt == value)
                {
                    return;
                }
                selectedformuleemballageclt = value;
                this.RaisePropertyChanged(x => x.Selectedformuleemballageclt);
            }
        }
        /// <summary>
        /// Virtual, so the POCO proxy notifies the view when the edit title changes.
        /// </summary>
        public virtual string TileEdit { get; set; }
        public virtual string Tileformuleemballageclt { get; set; }
        /// <summary>
        /// Not virtual, so each assignment to ISADD is followed by an explicit
        /// RaisePropertyChanged.
        /// </summary>
        public bool ISADD { get; set; }
        public virtual bool ISADD2 { get; set; } = false;

        public ICommand SaveformuleemballagecltCommand { get; set; }

        [Command]
        public void Afficherformuleemballageclt(object obj)
        {
            try
            {
                RefreshLookUpCollections(true);
            }
            catch (Exception )
            {
            }
        }

        bool changep;

        bool changeq;
        private decimal myqte;
        private decimal myqtereel;
        private bool stockclient;
        private long myProductid;
        private produitclt selectedProduct;
        private int mypriorite;
        private System.Nullable<int> myPhaseid = 0;
        private phaseproduction selectedPhase;
        /// <summary>
        /// Receives MyPhaseid after each successful save; it starts at 1.
        /// </summary>
        private System.Nullable<int> lastphase = 1;
       
        private formuleemballageclt myCurrentItem;
        /// <summary>
        /// Read by SaveformuleemballagecltCanExecute; false means a save is in progress.
        /// </summary>
        private bool Busy = true;
        private bool _showpourcentage = true;
        /// <summary>
        /// Busy is cleared first so SaveformuleemballagecltCanExecute returns false and the save
        /// cannot start twice while the queued save runs. It is set back to true both in the
        /// task's finally block and after the await.
        /// </summary>
        private async void ExecuteSaveformuleemballageclt(object o)
        {  
            Busy = false;

           await Dispatcher.CurrentDispatcher.InvokeAsync(() =>
            {
                try
                {
                    // Add path: the same product cannot appear twice in one nomenclature, and the
                    // early return still passes through finally, which sets Busy back to true.
                    if (ISADD)
                    {
                        // SelectedProduct is non-null here because the command cannot run without
                        // it.
                        if (LookUpformuleemballageclts.Where(x => x.produitcltid == SelectedProduct.produitcltid).FirstOrDefault() != null)
                        {
                            MessageBox.Show("Composant Existe déja");
                            return;
                        }
                        // A priority of 0 means none was entered, so the new row gets one more
                        // than mycalcul.Count over the current rows; for example, a count of 3
                        // gives priority 4.
                        int mypriorite = Mypriorite;
                        if (mypriorite == 0)
                            mypriorite = mycalcul.Count(LookUpformuleemballageclts) + 1;
                        using (var unitOfWork = new departmentContext())
                        {
                            unitOfWork.formuleemballageclts.Add(new formuleemballageclt()
                            {

                                nomenclatureid = Entity.nomenclatureid, 
                                produitcltid = MyProductid,
                                qte = Myqte,
                                priorite = mypriorite

                            });
                            unitOfWork.SaveChanges();
                        }
                        lastphase = MyPhaseid;
                    }
                    else
                    {
                        using (var unitOfWork = new departmentContext())
                        {
                            // Edit path: the edited values are copied onto the selected row, which
                            // was read without tracking, before it is attached to the new context.
                            Selectedformuleemballageclt.produitcltid = MyProductid;
                            Selectedformuleemballageclt.qte = Myqte;
                            Selectedformuleemballageclt.priorite = Mypriorite;
                            // Clearing the navigation keeps Attach from also attaching the product
                            // graph; produitcltid alone records the product.
                            Selectedformuleemballageclt.produitclt = null;
                            unitOfWork.formuleemballageclts.Attach(Selectedformuleemballageclt);
                            // Marking the entry Modified makes SaveChanges update every column of
                            // the row, not only the changed ones.
                            unitOfWork.Entry(Selectedformuleemballageclt).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                            unitOfWork.SaveChanges();
                            lastphase = MyPhaseid;
                        }

                    }
                    // After writing, the grid is re-queried, the form returns to add mode, and the
                    // parent is refreshed before Entity is reloaded, so both views show the saved
                    // row.
                    remplir_gridformuleemballageclt();
                    MyCurrentItem = null;
                    SelectedProduct = null;
                    ParentViewModel = ParentViewModel as nomenclatureViewModel;                    
                     (ParentViewModel as nomenclatureViewModel).myrefresh() ;
                    base.LoadEntityByKey(Entity.nomenclatureid);
                }
                catch (DevExpress.Mvvm.DataModel.DbException exp)
                {
                    MessageBox.Show(exp.Message, "Erreur: " + exp.HResult.ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
                }
                catch (Exception exp)
                {
                    MessageBox.Show(exp.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally { Busy = true; }
            });
           Busy = true;
        }

        /// <summary>
        /// Save is allowed only with a selected product, a quantity above zero and Busy true. The
        /// same test applies whichever way isproductionmelange is set; for example, Myqte 0 or a
        /// save in progress disables the command.
        /// </summary>
        bool SaveformuleemballagecltCanExecute(object o)
        {
            if (mydbinit.isproductionmelange)
            {
                if (SelectedProduct == null || Myqte <= 0 || Busy == false) return false;
            }
            else
                if (SelectedProduct == null || Myqte <= 0 || Busy == false) return false;

            return true;
        }

        [Command]
        public void Refreshformuleemballageclt(object arr)
        {
            try
            {
                remplir_gridformuleemballageclt();
                // Clears the selection after re-querying, so the form goes back to add mode.
                MyCurrentItem = null;
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        [Command]
        public void Deleteformuleemballageclt(object arr)
        {
            try
            {
                // Without a current row there is nothing to delete.
                if (myCurrentItem == null) return;
                if (DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No) return;
                using (var unitOfWork = new departmentContext())
                {
                    // The row is read again by its id in a fresh context. If another change has
                    // already removed it, nothing is deleted and the refresh still runs.
                    var _item = unitOfWork.formuleemballageclts.Where(x => x.formuleemballagecltid == myCurrentItem.formuleemballagecltid).FirstOrDefault();
                    if (_item != null)
                    {
                        unitOfWork.formuleemballageclts.Remove(_item);
                        unitOfWork.SaveChanges();
                    }
                    
                }
                // Same refresh order as after a save: grid, selection, parent view model, then
                // Entity reloaded by key.
                remplir_gridformuleemballageclt();
                MyCurrentItem = null;
                ParentViewModel = ParentViewModel as nomenclatureViewModel;
                (ParentViewModel as nomenclatureViewModel).myrefresh();
                base.LoadEntityByKey(Entity.nomenclatureid);

            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
