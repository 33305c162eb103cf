/*
 * Edits the fichesuiveusedet detail rows of one fichesuiveuse entity and the detlotfichesuiveuse
 * lot rows attached to each. Setting MyCurrentItem copies a row into editor properties such as
 * Myqte, Mypourcentage and Mylot. The save command reads them back to insert or update that row
 * through a short-lived departmentContext, then refreshes the parent view model and returns to
 * new-row mode. LookUpfichesuiveusedets re-queries the rows on every read and seeds them from the
 * entity's nomenclature when none exist. Genererlot allocates lots by earliest dlc, and
 * Confirmerlot and Annulerconfirmation set or clear confirme across four tables in one
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using Galvalia.Common;
using Galvalia.Model;
using Galvalia.Views;
using Microsoft.EntityFrameworkCore;
using Syncfusion.XlsIO;
using System.Windows;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid.LookUp;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.ComponentModel;
using MailKit.Net.Smtp;
using MimeKit;
using MailKit;
using Galvalia.departmentContextDataModel;
using Syncfusion.UI.Xaml.Grid;
using System.Drawing.Printing;
using System.Drawing.Drawing2D;
using System.Windows.Controls;
using Galvalia.Localization;
using EntityState = Microsoft.EntityFrameworkCore.EntityState;

namespace Galvalia.ViewModels
{
    /// <summary>
    /// Single-entity view model over fichesuiveuse rows keyed by fichesuiveusenumero. Entity is the
    /// record whose detail rows are edited here, and the queries below select its rows through
    /// Entity.fichesuiveuseid.
    /// </summary>
    public class fichesuiveusedetViewModel : SingleObjectViewModel<fichesuiveuse, long, IdepartmentContextUnitOfWork>
    {
        /// <summary>
        /// Creates a new fichesuiveusedetViewModel object.
        /// </summary>
        public static fichesuiveusedetViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        {
            // ViewModelSource.Create returns a generated subclass, which is what makes the virtual
            // auto-properties further down (TileEdit, ISADD, ISnotconfirme) raise change
            // notifications. The protected constructor keeps callers on this factory.
            return ViewModelSource.Create(() => new fichesuiveusedetViewModel(unitOfWorkFactory));
        }

        /// <summary>
        /// Backing field for mycontext. It is created on first use and then kept for the life of
        /// the view model.
        /// </summary>
        private Model.departmentContext _context;

        /// <summary>
        /// Shared context for reads such as lot lists, equivalents and detail rows. Writes open
        /// their own departmentContext in a using block, so their tracking and transactions do not
        /// mix with this long-lived one.
        /// </summary>
        protected Model.departmentContext mycontext
        {
            get
            {
                if (_context == null)
                {
                    _context = new Model.departmentContext();
                }
                return _context;
            }
            set
            {
                _context = value;
            }
        }

        private SfDataGrid gridfichesuiveusedet;
        private LookUpEdit mylook;
        /// <summary>
        /// Phase given to MyPhaseid when the editor switches to a new row. Each insert or
        /// non-correction update stores the phase it used, so consecutive new rows start on the
        /// same phase.
        /// </summary>
        private int? lastphase = 1;
        /// <summary>
        /// True means idle. SavefichesuiveusedetCanExecute returns false while this is false, and
        /// ExecuteSavefichesuiveusedet2 clears it for the duration of its background work.
        /// </summary>
        private bool Busy = true;
        /// <summary>
        /// Cleared when Genererlot finishes its transaction, whatever the outcome.
        /// </summary>
        private bool isgenerate = false;

        private bool _showProductsPanel = true;
        private bool _detenabled = true;
        /// <summary>
        /// The setter stores the value without notifying. Every assignment to it in this class is
        /// followed by an explicit RaisePropertyChanged.
        /// </summary>
        public bool ShowProductsPanel
        {
            get { return _showProductsPanel; }
            set
            {
                _showProductsPanel = value;
            }
        }

        private int _TabIndex = 0;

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




        /// <summary>
        /// Column names exposed for the cost fields. They are filled only when ShowCout is true and
        /// stay null otherwise.
        /// </summary>
        public string FieldCout { get; set; }
        public string FieldCoutunitaire { get; set; }
        public bool ShowCout { get; set; }
        /// <summary>
        /// Set in OnEntityChanged. When true, Myqte and Mypourcentage keep each other in step, the
        /// save checks that percentages add up to at most 100, and CanExecute demands positive
        /// values for both.
        /// </summary>
        public bool Showpourcentage { get; set; }


        protected fichesuiveusedetViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
            : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.fichesuiveuses, x => x.fichesuiveusenumero)
        {
            SavefichesuiveusedetCommand = new RelayCommand(ExecuteSavefichesuiveusedet, SavefichesuiveusedetCanExecute);
            ShowProductsPanel = false;
            Detenabled = true;
            // Cost columns are shown to users whose userdroitid is 1, or who pass the check for
            // the right named showinfoachat.
            ShowCout = (mydbinit.CurrentUser.userdroitid == 1) || mydbinit.verifdroitbyname("showinfoachat");
            this.RaisePropertyChanged(vm => vm.ShowCout);

            if (ShowCout)
            {
                FieldCout = "cout";
                FieldCoutunitaire = "coutunitaire";

                    this.RaisePropertyChanged(vm => vm.FieldCout);
                this.RaisePropertyChanged(vm => vm.FieldCoutunitaire);
            }
            this.RaisePropertyChanged(vm => vm.ShowProductsPanel);
            this.RaisePropertyChanged(vm => vm.Detenabled);
        }
        /// <summary>
        /// Recomputes Showpourcentage once a saved entity is loaded. With modeproduction 1 it also
        /// needs typeprodid above zero; otherwise isproductionmelange alone decides. A new unsaved
        /// entity, or any exception, leaves the previous value.
        /// </summary>
        protected override void OnEntityChanged()
        {
            base.OnEntityChanged();
            try
            {
                if (Entity != null && Repository.HasPrimaryKey(Entity))
                {
                    if (mydbinit.modeproduction == 1)
                    {
                        Showpourcentage = ((Entity.typeprodid > 0) && mydbinit.isproductionmelange);
                    }
                    else
                    {
                        Showpourcentage = mydbinit.isproductionmelange;
                    }
                    this.RaisePropertyChanged(vm => vm.Showpourcentage);
                }
            }
            catch (Exception)
            {

            }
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

        private void Inpc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        public ICommand GetOrderCommand { get; private set; }

        void ExecuteGetLookUpEditCommand(object obj)
        {
        }
        [Command]
        public void Addsearchlot(object obj)
        {
            try
            {

                if (obj == null) return;
                affectlotprodView pt = new affectlotprodView(this, MyProductid, Myqte, MyCurrentItem.siteid, 1);
                // The handler is attached before ShowDialog, which blocks until the dialog closes.
                // Rr_Closed then reloads the lot fields from the database.
                pt.Closed += Rr_Closed;
                pt.ShowDialog();



            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        private void Rr_Closed(object sender, EventArgs e)
        {
            try
            {
                remplirlot();

            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Lot row picked from Listelots. Deletelot removes the database row with the same
        /// detlotfichesuiveuseid.
        /// </summary>
        public detlotfichesuiveuse Mycurrentitemlot { get; set; }

        [Command]
        public void Deletelot(object obj)
        {
            try
            {

                if (Mycurrentitemlot == null || Entity.confirme) return;
                if (DXMessageBox.Show(ViewResources.Confirmation_Delete_row, "Confirmation", MessageBoxButton.YesNo) == MessageBoxResult.No) return;

                using (departmentContext db = new departmentContext())
                {
                    try
                    {
                        db.Database.BeginTransaction();
                        // Listelots is read with AsNoTracking, so the row is fetched again in this
                        // context before Remove can delete it.
                        var dd = db.detlotfichesuiveuses.Where(x => x.detlotfichesuiveuseid == Mycurrentitemlot.detlotfichesuiveuseid).FirstOrDefault();
                        if (dd != null)
                        {
                            db.detlotfichesuiveuses.Remove(dd);

                            // Saved before the re-query below. That query runs against the
                            // database inside the same transaction and therefore no longer returns
                            // the deleted row.
                            db.SaveChanges();

                            // Ordered by detlotfichesuiveuseid, the first two remaining lots fill
                            // slots 1 and 2. Example: lots 5 (A, 10), 7 (B, 4) and 9 (C, 2), with
                            // 5 deleted, give lot B, qtelot 4, lot2 C, qtelot2 2. Lots past the
                            // second stay only in detlotfichesuiveuses.
                            var mydd = db.detlotfichesuiveuses.Where(x => (x.fichesuiveuseid == Entity.fichesuiveuseid) && (x.fichesuiveusedetid == MyCurrentItem.fichesuiveusedetid)).OrderBy(x => x.detlotfichesuiveuseid);
                            int i = 0;
                            decimal qt = 0;
                            // The locals start empty and zero, so a slot with no remaining lot is
                            // written to the table as an empty string and 0.
                            string lot = "";
                            decimal qt2 = 0;
                            string lot2 = "";


                            foreach (var it in mydd)
                            {

                                if (i == 0)
                                {

                                    MyCurrentItem.lot = it.lot;
                                    MyCurrentItem.qtelot = it.qte;
                                    lot = it.lot;
                                    qt = it.qte;
                                }
                                else if (i == 1)
                                {

                                    MyCurrentItem.lot2 = it.lot;
                                    MyCurrentItem.qtelot2 = it.qte;
                                    lot2 = it.lot;
                                    qt2 = it.qte;
                                }

                                i++;


                            }
                            // ExecuteSqlRaw turns the {0} to {4} placeholders into database
                            // parameters. A lot row may carry a null lot, hence the empty-string
                            // fallback.
                            db.Database.ExecuteSqlRaw("update fichesuiveusedets set lot={0},qtelot={1},lot2={2},qtelot2={3} where fichesuiveusedetid={4}",
                                lot ?? "", qt, lot2 ?? "", qt2, MyCurrentItem.fichesuiveusedetid);
                        }
                     

                        // The copies onto Selectedfichesuiveusedet happen only after commit. A
                        // failure rolls back and skips them without any message.
                        db.Database.CommitTransaction();
                        Selectedfichesuiveusedet.lot = MyCurrentItem.lot;
                        Selectedfichesuiveusedet.qtelot = MyCurrentItem.qtelot;
                        Selectedfichesuiveusedet.qtelot2 = MyCurrentItem.qtelot2;
                        Selectedfichesuiveusedet.lot2 = MyCurrentItem.lot2;
                        remplir_gridfichesuiveusedet();
                    }
                    catch (Exception)
                    {

                        db.Database.RollbackTransaction();
                    }

                }
                // Runs whether the transaction committed or rolled back, so the lot fields reflect
                // what is in the database.
                remplirlot();
            }
            catch (Exception)
            {


            }

        }

        [Command]
        public void Getgridfichesuiveusedet(object obj)
        {
            try
            {
                if (obj != null)
                {
                    Selectedfichesuiveusedet = new fichesuiveusedet();
                    ISADD = true;
                    MyCurrentItem = null;
                }


            }
            catch (Exception)
            {


            }

        }



        /// <summary>
        /// Ignores the grid's actual sort and passes pourcentage ascending to the parent's
        /// MySortingToPrint. If the parent is another type, the cast leaves null, the call throws
        /// and the message is shown.
        /// </summary>
        private void Gridfichesuiveusedet_EndSorting(object sender, RoutedEventArgs e)
        {
            try
            {
                string st = "pourcentage";
                string st2 = "Ascending";
              
                    ParentViewModel = ParentViewModel as fichesuiveuseViewModel;
                    (ParentViewModel as fichesuiveuseViewModel).MySortingToPrint(st, st2);

            }
            catch (Exception y)
            {
                MessageBox.Show(y.Message);

            }

        }


        private bool _ISCORRECTION = false;
        /// <summary>
        /// When true on an existing row, saving applies a correction to the entity's total quantity
        /// through Genererlot instead of updating the row.
        /// </summary>
        public bool ISCORRECTION
        {
            get { return _ISCORRECTION; }
            set
            {
                _ISCORRECTION = value;
                this.RaisePropertyChanged(vm => vm.ISCORRECTION);
            }
        }

        private decimal myqteequivalent = 0;
        /// <summary>
        /// Stock quantity of the chosen equivalent. It is set by the Selectedequivalent setter, and
        /// is 0 when none is chosen.
        /// </summary>
        public decimal Myqteequivalent
        {
            get { return myqteequivalent; }

            set
            {
                if (myqteequivalent != value)
                {
                    myqteequivalent = value; this.RaisePropertyChanged(x => x.Myqteequivalent);
                }
            }
        }
        /// <summary>
        /// Guards for the Myqte and Mypourcentage setters. Each setter raises its flag while it
        /// derives the other value, and the other setter then skips its own derivation, so the two
        /// do not recompute each other back and forth.
        /// </summary>
        bool changep = false;
        bool changeq = false;
        private decimal myqte = 0;
        /// <summary>
        /// Changing the quantity with Showpourcentage recomputes the percentage from Entity.qte:
        /// Entity.qte 200 and Myqte 50 give 50 / 200 * 100 = 25, and Entity.qte 0 gives 0. The
        /// backing field is written directly, so the Mypourcentage setter does not run.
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
                        myqte = value; this.RaisePropertyChanged(x => x.Myqte);
                        if (changep) return;
                        changeq = true;
                        if (Showpourcentage)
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
                    // Runs on every path, including an unchanged value or the early return, so the
                    // flag is cleared whenever the setter ends.
                    changeq = false;
                }

            }
        }

        private decimal _Myqtelot = 0;
        /// <summary>
        /// Like many setters below, this raises PropertyChanged even when the value is unchanged,
        /// so assigning the same value still refreshes anything listening.
        /// </summary>
        public decimal Myqtelot
        {
            get { return _Myqtelot; }

            set
            {
                if (_Myqtelot != value)
                {
                    _Myqtelot = value;
                }
                this.RaisePropertyChanged(x => x.Myqtelot);

            }
        }


        private decimal _Myqtelot2 = 0;
        public decimal Myqtelot2
        {
            get { return _Myqtelot2; }

            set
            {
                if (_Myqtelot2 != value)
                {
                    _Myqtelot2 = value;
                }
                this.RaisePropertyChanged(x => x.Myqtelot2);

            }
        }
        private decimal myqtereel = 0;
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
        private bool stockclient = false;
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
        private bool confirme = false;
        public bool Confirme
        {
            get { return confirme; }

            set
            {
                if (confirme != value)
                {
                    confirme = value;
                }
                this.RaisePropertyChanged(x => x.Confirme);

            }
        }
        private decimal mypourcentage = 0;
        /// <summary>
        /// With Showpourcentage, a new percentage sets the quantity from Entity.qte: 25 percent of
        /// Entity.qte 200 gives Myqte 200 * 25 / 100 = 50. The quantity's backing field is written
        /// directly, so the Myqte setter does not run.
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
                        mypourcentage = value; this.RaisePropertyChanged(x => x.Mypourcentage);
                        if (changeq) return;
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




        private long myProductid = 0;
        /// <summary>
        /// Product id handed to the lot selection dialog in Addsearchlot. It is set from the row's
        /// product when MyCurrentItem changes.
        /// </summary>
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
        private long myEquivalentid = 0;
        public long MyEquivalentid
        {
            get { return myEquivalentid; }

            set
            {

                if (myEquivalentid != value)
                {
                    myEquivalentid = value;
                }
                this.RaisePropertyChanged(x => x.MyEquivalentid);

            }
        }
        private detfbl selecteddetfbl = null;
        public detfbl Selecteddetfbl
        {
            get
            {
                return selecteddetfbl;
            }
            set
            {

                if (selecteddetfbl != value)
                {
                    selecteddetfbl = value;
                }

                this.RaisePropertyChanged(x => x.Selecteddetfbl);

            }
        }
        private stock selectedequivalent2 = null;
        /// <summary>
        /// Forwards a non-null pick to Selectedequivalent. A null clears Selectedequivalent only
        /// when it still holds a value.
        /// </summary>
        public stock Selectedequivalent2
        {
            get
            {
                return selectedequivalent2;
            }
            set
            {

                if (selectedequivalent2 != value)
                {
                    selectedequivalent2 = value;
                }

                this.RaisePropertyChanged(x => x.Selectedequivalent2);
                if (value != null)
                {
                    Selectedequivalent = value;
                }
                else
                {
                    if (Selectedequivalent != value)
                    {
                        Selectedequivalent = null;
                    }

                }
            }
        }
        private stock selectedequivalent = null;
        /// <summary>
        /// Mirrors the chosen stock row's qtestock into Myqteequivalent. A non-null value here
        /// makes the save of an existing row ask whether to replace the row's product with this
        /// one.
        /// </summary>
        public stock Selectedequivalent
        {
            get
            {
                return selectedequivalent;
            }
            set
            {

                if (selectedequivalent != value)
                {
                    selectedequivalent = value;
                }

                this.RaisePropertyChanged(x => x.Selectedequivalent);
                try
                {
                    if (selectedequivalent != null)
                    {
                        Myqteequivalent = selectedequivalent.qtestock;
                    }
                    else
                    {
                        Myqteequivalent = 0;
                    }

                }
                catch (Exception)
                {


                }
            }
        }

        private produit selectedProduct2 = null;
        /// <summary>
        /// Same forwarding as Selectedequivalent2, feeding SelectedProduct.
        /// </summary>
        public produit SelectedProduct2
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
                if (value != null)
                {
                    SelectedProduct = value;
                }
                else
                {
                    if (SelectedProduct != value)
                    {
                        SelectedProduct = null;
                    }

                }
            }
        }
        private produit selectedProduct = null;
        /// <summary>
        /// Every assignment reloads LookUpequivalents for the product, or clears it for null.
        /// SavefichesuiveusedetCanExecute needs this to be non-null, and the save takes its unit
        /// costs from this product.
        /// </summary>
        public produit SelectedProduct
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
                try
                {
                    if (selectedProduct != null)
                    {
                        remplirequivalent(selectedProduct.produitid);
                    }
                    else
                    {
                        remplirequivalent(null);
                    }

                }
                catch (Exception)
                {


                }
            }
        }

        string _Mylot2 = "";
        /// <summary>
        /// Second-slot counterpart of Mylot. It is saved to lot2 and checked against stock the same
        /// way.
        /// </summary>
        public string Mylot2
        {
            get { return _Mylot2; }

            set
            {
                if (_Mylot2 != value)
                {
                    _Mylot2 = value;
                }
                this.RaisePropertyChanged(x => x.Mylot2);

            }
        }

        string _Mylot = "";
        /// <summary>
        /// Lot of the first slot, filled by remplirlot. On update it is written to the row's lot
        /// column. For an unconfirmed entity it must match a stockbylots lot of the row's product
        /// that has stock above zero and is not perime.
        /// </summary>
        public string Mylot
        {
            get { return _Mylot; }

            set
            {
                if (_Mylot != value)
                {
                    _Mylot = value;
                }
                this.RaisePropertyChanged(x => x.Mylot);

            }
        }
        int mypriorite = 0;
        /// <summary>
        /// Written as typed when an existing row is updated. The main save's insert ignores it and
        /// numbers the new row after the highest priority in its phase.
        /// </summary>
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
        phaseproduction selectedPhase = null;
        /// <summary>
        /// Copied from the current row and written back as the row's phaseproduction navigation on
        /// update. MyPhaseid supplies the id.
        /// </summary>
        public phaseproduction SelectedPhase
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
        int? myPhaseid = 0;
        /// <summary>
        /// Phase id of the row being edited. A new row starts from lastphase, and the insert and
        /// its priority lookup use this value.
        /// </summary>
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
        private fichesuiveusedet myCurrentItem = null;

        /// <summary>
        /// Switches the editor between rows. Null resets every editor field to new-row defaults,
        /// including a fresh Selectedfichesuiveusedet, and reloads an empty lot list. A row copies
        /// its fields into the editor and makes Selectedfichesuiveusedet that same object, so a
        /// later update mutates the row instance in place.
        /// </summary>
        public fichesuiveusedet MyCurrentItem
        {
            get { return myCurrentItem; }
            set
            {
                try
                {
                    if (value == null)
                    {
                        Selectedfichesuiveusedet = new fichesuiveusedet();
                        SelectedProduct2 = null;
                        ISADD = true;
                        TileEdit ="Détails fichesuiveusedet:Nouveau";
                        changep = true;
                        Mypourcentage = 0;
                        ISCORRECTION = false;
                        Myqtereel = 0;
                        Myqte = 0;
                        Myqtelot = 0;
                        Myqtelot2 = 0;
                        Stockclient = false;
                        Confirme = false;
                        MyPhaseid = lastphase;
                        // Entity is read here, so the reset needs a loaded entity. An exception
                        // ends in the empty catch with the remaining fields untouched.
                        ISnotconfirme = !Entity.confirme;

                        Mylot = "";
                        Mylot2 = "";
                        remplirlot();
                    }
                    // For a null value the reset above has already run. When nothing was selected
                    // before, the setter stops here without a change notification.
                    if (myCurrentItem == value) return;
                    myCurrentItem = value;
                    this.RaisePropertyChanged(x => x.MyCurrentItem);
                    if (MyCurrentItem != null)
                    {
                        Selectedfichesuiveusedet = myCurrentItem;
                        // Order matters when Showpourcentage is true: the percentage is set first,
                        // then Myqte recomputes it from Entity.qte. Example: stored pourcentage 30
                        // and qte 50, with Entity.qte 200, end as Myqte 50 and Mypourcentage 25.
                        Mypourcentage = myCurrentItem.pourcentage;
                        SelectedProduct2 = myCurrentItem.produit;

                        // A row without a loaded produit throws here. The catch then leaves the
                        // later fields as the previous selection set them.
                        MyProductid = SelectedProduct2.produitid;

                        Myqtereel = myCurrentItem.qtereel;
                        Myqte = myCurrentItem.qte;
                        Myqtelot = myCurrentItem.qtelot;
                        Myqtelot2 = myCurrentItem.qtelot2;
                        Stockclient = myCurrentItem.stockclient;
                        Confirme = myCurrentItem.confirme;
                        SelectedPhase = myCurrentItem.phaseproduction;
                        MyPhaseid = myCurrentItem.phaseproductionid;
                        Mypriorite = myCurrentItem.priorite;
                        this.RaisePropertyChanged(x => x.SelectedPhase);
                        ISADD = false;
                        ISCORRECTION = false;
                        ISnotconfirme = !Entity.confirme;

                        Mylot = myCurrentItem.lot;
                        Mylot2 = myCurrentItem.lot2;
                        TileEdit = "Détails fichesuiveusedet:" + myCurrentItem.fichesuiveusedetid.ToString();
                        remplirlot();

                    }
                }
                catch (Exception)
                {


                }

            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copies the delegate to a local before the null check, so a handler removed between the
        /// check and the call cannot cause a null invocation.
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


        /// <summary>
        /// Only raises a notification. The LookUpfichesuiveusedets getter queries the database on
        /// every read, so listeners re-reading it get fresh rows, and an entity with no rows may be
        /// seeded from its nomenclature at that moment.
        /// </summary>
        private void remplir_gridfichesuiveusedet()
        {
            try
            {
                this.RaisePropertyChanged(x => x.LookUpfichesuiveusedets);
            }
            catch (Exception)
            {

            }
        }





        /// <summary>
        /// Adds one lot row for the current detail row, capped at the quantity not yet covered by
        /// Listelots, then rewrites the row's two lot slots. Example: row qte 100, listed lots
        /// summing 70 and qtenet 50 add a lot of 30. Once the lots reach 100, the call adds
        /// nothing.
        /// </summary>
        public void Affectlot(string numlot, decimal qtenet)
        {
            try
            {
                if (MyCurrentItem == null) return;
                decimal qte = MyCurrentItem.qte;
                // Relies on Listelots matching the database. remplirlot reloads it after each
                // change here and in Deletelot.
                decimal qts = Listelots.Sum(x => x.qte);
                if (qts >= qte) return;
                decimal newqte = 0;
                decimal remaining = qte - qts;
                if (qtenet > remaining)
                {
                    newqte = remaining;
                }
                else
                {
                    newqte = qtenet;
                }

                using (departmentContext db = new departmentContext())
                {
                    try
                    {
                        db.Database.BeginTransaction();

                        // siteid comes from the entity, not from the stock lot.
                        db.detlotfichesuiveuses.Add(new detlotfichesuiveuse
                        {
                            fichesuiveuseid = Entity.fichesuiveuseid,
                            fichesuiveusedetid = MyCurrentItem.fichesuiveusedetid,
                            produitid = MyCurrentItem.produitid,
                            qte = newqte,
                            lot = numlot,
                            siteid=Entity.siteid
                        });
                        db.SaveChanges();

                        // Same slot rewrite as in Deletelot: the two oldest lot rows by id become
                        // lot/qtelot and lot2/qtelot2, and missing slots are written as empty and
                        // 0.
                        var mydd = db.detlotfichesuiveuses.Where(x => (x.fichesuiveuseid == Entity.fichesuiveuseid) && (x.fichesuiveusedetid == MyCurrentItem.fichesuiveusedetid)).OrderBy(x => x.detlotfichesuiveuseid);
                        int i = 0;
                        decimal qt = 0;
                        string lot = "";
                        decimal qt2 = 0;
                        string lot2 = "";


                        foreach (var it in mydd)
                        {

                            if (i == 0)
                            {

                                MyCurrentItem.lot = it.lot;
                                MyCurrentItem.qtelot = it.qte;
                                lot = it.lot;
                                qt = it.qte;
                            }
                            else if (i == 1)
                            {

                                MyCurrentItem.lot2 = it.lot;
                                MyCurrentItem.qtelot2 = it.qte;
                                lot2 = it.lot;
                                qt2 = it.qte;
                            }

                            i++;


                        }
                      db.Database.ExecuteSqlRaw("update fichesuiveusedets set lot={0},qtelot={1},lot2={2},qtelot2={3} where fichesuiveusedetid={4}",
                          lot ?? "", qt, lot2 ?? "", qt2, MyCurrentItem.fichesuiveusedetid);
                        
                        // Copies reach Selectedfichesuiveusedet only after commit. A failure rolls
                        // back silently, and only the remplirlot reload below runs.
                        db.Database.CommitTransaction();
                        Selectedfichesuiveusedet.lot = MyCurrentItem.lot;
                        Selectedfichesuiveusedet.qtelot = MyCurrentItem.qtelot;
                        Selectedfichesuiveusedet.qtelot2 = MyCurrentItem.qtelot2;
                        Selectedfichesuiveusedet.lot2 = MyCurrentItem.lot2;
                        remplir_gridfichesuiveusedet();
                    }
                    catch (Exception)
                    {

                        db.Database.RollbackTransaction();
                    }

                }
                remplirlot();

            }
            catch (Exception y)
            {
                MessageBox.Show(y.Message);

            }

        }

        [Command]
        public void Editfichesuiveusedet()
        {
            try
            {
                ShowProductsPanel = true;
                this.RaisePropertyChanged(vm => vm.ShowProductsPanel);

            }
            catch (Exception y)
            {
                MessageBox.Show(y.Message);

            }

        }


        [Command]
        public void Addfichesuiveusedet(object arr)
        {
            try
            {
                MyCurrentItem = null;
                ShowProductsPanel = true;
                this.RaisePropertyChanged(vm => vm.ShowProductsPanel);

            }
            catch (Exception y)
            {
                MessageBox.Show(y.Message);

            }

        }

        public IEntitiesViewModel<phaseproduction> LookUpPhases
        {
            get
            {
                return GetLookUpEntitiesViewModel<nomenclaturedetViewModel, phaseproduction, int>(x => x.LookUpPhases, x => x.phaseproductions);
            }
        }




        public IEntitiesViewModel<produit> LookUpproduits
        {
            get
            {
                // Products are limited to typeproduitid 1 or 5 before projection through
                // GetProduitInfo3. Type 5 also gets its own cost rule when saving.
                return GetLookUpProjectionsViewModel(x => x.LookUpproduits, x => x.produits,
                    query => Model.produit.GetProduitInfo3(query.Where(x => (x.typeproduitid == 1) || (x.typeproduitid == 5)), null));
            }
        }

        List<detlotfichesuiveuse> _Listelots;

        /// <summary>
        /// Lot rows of the current detail row, loaded untracked by remplirlot; it is an empty list
        /// when no row is selected. Affectlot sums it to find the uncovered quantity.
        /// </summary>
        public List<detlotfichesuiveuse> Listelots
        {
            get
            {
                return _Listelots;
            }
            set
            {
                _Listelots = value;
                this.RaisePropertyChanged(x => x.Listelots);
            }
        }
        /// <summary>
        /// Reloads Listelots for MyCurrentItem and shows its first two entries as Mylot/Myqtelot
        /// and Mylot2/Myqtelot2. The fields are cleared first, so a row with one lot shows an empty
        /// second slot. A failing query leaves them cleared.
        /// </summary>
        void remplirlot()
        {
            try
            {
                Mylot = "";
                Myqtelot =decimal.Zero ;
                Mylot2 = "";
                Myqtelot2 = decimal.Zero;
                if (MyCurrentItem == null)
                {
                  
                    Listelots = new List<detlotfichesuiveuse>();
                    this.RaisePropertyChanged(x => x.Listelots);
                    return;
                }

                Listelots = mycontext.detlotfichesuiveuses.AsNoTracking().Where(x => (x.fichesuiveuseid == MyCurrentItem.fichesuiveuseid) && (x.fichesuiveusedetid == MyCurrentItem.fichesuiveusedetid)).ToList();
                this.RaisePropertyChanged(x => x.Listelots);

                int i = 0;
                foreach (var item in Listelots)
                {
                    i += 1;

                    if (i == 1)
                    {
                        Mylot = item.lot;
                        Myqtelot = item.qte;
                    }
                    else if (i == 2)
                    {
                        Mylot2 = item.lot;
                        Myqtelot2 = item.qte;

                    }
                    else
                        break;
                }
            }
            catch (Exception)
            {

            }
        }
        private IQueryable<stock> _LookUpequivalents = null;
        public IQueryable<stock> LookUpequivalents
        {
            get
            {
                return _LookUpequivalents;
            }
            set
            {

                _LookUpequivalents = value;
                this.RaisePropertyChanged(x => x.LookUpequivalents);

            }
        }


        /// <summary>
        /// Builds the equivalent-stock lookup for SelectedProduct: stock rows of other products
        /// with qtestock above zero, passed with the product's equivalentid to
        /// GetstockInfoequivalence. idprod only decides between this and clearing. A product with
        /// equivalentid 0 or less gets no list.
        /// </summary>
        void remplirequivalent(object idprod)
        {
            try
            {
                if (idprod != null)
                {
                    if (SelectedProduct.equivalentid > 0)
                    {
                       
                        this._LookUpequivalents = stock.GetstockInfoequivalence(mycontext.stocks.Where(x => x.qtestock > 0 && x.produitid != SelectedProduct.produitid), SelectedProduct.equivalentid);
                    }
                    else
                    {
                     
                        this._LookUpequivalents = null; ;

                    }

                }
                else
                {
                    this._LookUpequivalents = null; ;                  
                }

                // The backing field is set directly above, so this is the single notification for
                // the change.
                this.RaisePropertyChanged(x => x.LookUpequivalents);

            }
            catch (Exception)
            {


            }

        }


        private ObservableCollection<fichesuiveusedet> _LookUpfichesuiveusedets = null;

        /// <summary>
        /// Every read runs a new untracked query of the entity's detail rows, ordered by
        /// phaseproductionid then priorite, and returns a new collection. Callers that read it
        /// several times, such as the save, get separate copies. An empty result triggers seeding
        /// from the nomenclature below, and any exception yields null.
        /// </summary>
        public ObservableCollection<fichesuiveusedet> LookUpfichesuiveusedets
        {
            get
            {
                try
                {
                    var query = from cust in fichesuiveusedet.GetfichesuivedetInfo(mycontext.fichesuiveusedets.AsNoTracking().Where(x => x.fichesuiveuseid == Entity.fichesuiveuseid)).ToList()
                                orderby cust.phaseproductionid, cust.priorite
                                select cust;


                     _LookUpfichesuiveusedets = new ObservableCollection<fichesuiveusedet>(query);
                    
                    if ((_LookUpfichesuiveusedets == null) || (!_LookUpfichesuiveusedets.Any()))
                    {

                        // Seeding needs a nomenclatureid on the entity and a nomenclature with the
                        // same produitid. Otherwise the empty result is returned as null.
                        if (Entity.nomenclatureid != null)
                        {
                            var mynomenclature = mycontext.nomenclatures.AsNoTracking().Where(x => (x.produitid == Entity.produitid) && (x.nomenclatureid == Entity.nomenclatureid)).FirstOrDefault();
                            if (mynomenclature != null)
                            {
                                // Nomenclature lines come ordered by phase then priority,
                                // projected by GetfichesuivedetInfo2 with Entity.qteunitaire.
                                var queryd = nomenclaturedet.GetfichesuivedetInfo2(mycontext.nomenclaturedets.AsNoTracking().Where(x => (x.nomenclatureid == mynomenclature.nomenclatureid)).OrderBy(x => x.phaseproductionid).ThenBy(x => x.priorite), Entity.qteunitaire);
                                // Scales the nomenclature to the entity: nomenclature qte 50 and
                                // Entity.qte 200 give 4, so a line of 2.5 becomes a detail row of
                                // 10. Either quantity at zero or below keeps the factor at 1.
                                decimal coefficentprop = 1;
                                if ((mynomenclature.qte > 0) && (Entity.qte > 0))
                                {
                                    coefficentprop = Entity.qte / mynomenclature.qte;

                                }
                                // Divisor for the per-unit output cost: qtereel when positive,
                                // else qte, and 1 if both are zero or below.
                                decimal mulfac = Entity.qtereel > 0 ? Entity.qtereel : Entity.qte;
                                if (mulfac <= 0)
                                {
                                    mulfac = 1;
                                }
                                decimal couttotal = 0;
                                decimal couttotalttc = 0;
                                decimal coutunite = 0;
                                decimal cout2 = 0;
                                // Multiplier for the per-unit output cost, forced to 1 when
                                // qteunitaire is zero or below.
                                decimal mycoutunitaire = Entity.qteunitaire;
                                if (mycoutunitaire <= 0)
                                {
                                    mycoutunitaire = 1;
                                }
                                using (departmentContext db2 = new departmentContext())
                                {
                                    try
                                    {
                                        db2.Database.BeginTransaction();
                                        foreach (var item in queryd)
                                        {
                                            if (item.produit.typeproduitid == 5)
                                            {
                                                // Type 5 products cost cout_revient, else pamp, else
                                                // ht_achat less the remise_achat percentage.
                                                // ht_achat 20 with remise_achat 10 gives 20 * (1 -
                                                // 10 / 100) = 18.
                                                coutunite = item.produit.cout_revient > 0 ? item.produit.cout_revient : item.produit.pamp > 0 ? item.produit.pamp : item.produit.ht_achat * (1 - item.produit.remise_achat / 100);
                                            }
                                            else
                                            {
                                                // Other products follow mydbinit.modecout. Mc_Pamp
                                                // takes pamp and Mc_Dernpa takes dernachat, each
                                                // falling back to the discounted ht_achat when not
                                                // positive. Any other mode uses the discounted
                                                // ht_achat.
                                                if (mydbinit.modecout == (int)Modecout.Mc_Pamp)
                                                {
                                                    coutunite = (item.produit.pamp > 0) ? item.produit.pamp : item.produit.ht_achat * (1 - item.produit.remise_achat / 100);
                                                }
                                                else if (mydbinit.modecout == (int)Modecout.Mc_Dernpa)
                                                {
                                                    coutunite = item.produit.dernachat > 0 ? item.produit.dernachat : item.produit.ht_achat * (1 - item.produit.remise_achat / 100);
                                                }
                                                else
                                                {

                                                    coutunite = item.produit.ht_achat * (1 - item.produit.remise_achat / 100);
                                                }
                                            }
                                            // Adds fodecachat and dcachat as one percentage, then
                                            // applies tvaachat: unit cost 10 with 1, 0 and 19
                                            // gives 10 * 1.01 * 1.19 = 12.019.
                                            cout2 = coutunite * (1 + (item.produit.fodecachat + item.produit.dcachat) / 100) * (1 + item.produit.tvaachat / 100);

                                            // Line totals use the scaled quantity: unit cost 10,
                                            // line qte 2.5 and factor 4 give 100.
                                            couttotal = coutunite * item.qte * coefficentprop;
                                            couttotalttc = cout2 * item.qte * coefficentprop;

                                            // Cost per unit of output, rounded to 6 places: total
                                            // 100, divisor 200 and qteunitaire 1 give 0.5.
                                            decimal myoutputcost = decimal.Round(couttotal / mulfac * mycoutunitaire, 6);
                                            decimal myoutputcostttc= decimal.Round(couttotalttc / mulfac * mycoutunitaire, 6);
                                            // Seeded rows take their site from mydbinit.mysite,
                                            // and both qte and qtereel start at the scaled
                                            // quantity.
                                            db2.fichesuiveusedets.Add(new fichesuiveusedet
                                            {
                                              
                                                    fichesuiveuseid = Entity.fichesuiveuseid,
                                                    produitid = item.produitid,
                                                    pourcentage = item.pourcentage,
                                                    qte = item.qte * coefficentprop,
                                                    qtereel = item.qte * coefficentprop,
                                                    qtestock = 0,
                                                    phaseproductionid = item.phaseproductionid,
                                                    priorite = item.priorite,
                                                
                                                
                                                siteid=mydbinit.mysite.siteid,
                                                    cout = couttotal,
                                                coutttc = couttotalttc,
                                                prixu =coutunite,
                                                prixuttc = cout2,
                                                coutureel = myoutputcost,
                                                coututtcreel= myoutputcostttc

                                            });
                                        }
                                        // All seeded rows are saved in one SaveChanges. On failure
                                        // the transaction rolls back and the innermost message is
                                        // shown.
                                        db2.SaveChanges();
                                        db2.Database.CommitTransaction();
                                    }
                                    catch (Exception ex)
                                    {
                                        db2.Database.RollbackTransaction();
                                        MessageBox.Show((ex.InnerException ?? ex).Message);
                                    }
                                    // Reloaded from mycontext whether or not the seeding
                                    // committed, this time without AsNoTracking. The parent view
                                    // model is then refreshed.
                                    _LookUpfichesuiveusedets = new ObservableCollection<fichesuiveusedet>(fichesuiveusedet.GetfichesuivedetInfo(mycontext.fichesuiveusedets.Where(x => x.fichesuiveuseid == Entity.fichesuiveuseid)).OrderBy(x => x.phaseproductionid).ThenBy(x => x.priorite));
                                   
                                    (ParentViewModel as fichesuiveuseViewModel).myrefresh();
                                }

                            }

                        }

                        // Still empty after seeding means the getter returns null instead of an
                        // empty collection.
                        if (_LookUpfichesuiveusedets.FirstOrDefault() == null) return null;
                    }
                    
                    // With mpgroupebynomchimique, each row gets qtestocksimilaire, the stock held
                    // by other products sharing its codesimilaire. It is computed from one
                    // in-memory list of lots with qtenet above zero.
                    if (mydbinit.mpgroupebynomchimique)
                    {
                        var mystockbylot = mydbinit.mycontext.stockbylots.AsNoTracking().Where(x=>x.qtenet>0); 
                        var stockbylot = Model.stockbylot.GetstockInfo(mystockbylot).ToList();
                        foreach (var mycurrentitem in _LookUpfichesuiveusedets)
                        {
                            mycurrentitem.qtestocksimilaire = getstocksimilaire(mycurrentitem.codesimilaire,mycurrentitem.produitid,
                             stockbylot);
                        }
                    }
                }
                catch (Exception)
                {


                    return null;
                }

                return _LookUpfichesuiveusedets;
            }
            set
            {
                try
                {
                    _LookUpfichesuiveusedets = value;
                    this.RaisePropertyChanged(x => x.LookUpfichesuiveusedets);
                }
                catch (Exception)
                {


                }

            }
        }
        /// <summary>
        /// Sums qtenet over lots of other products with the same codesimilaire. Example for product
        /// 7 and code 3: lots of product 7 (5), product 8 (4) and product 9 (6), all with code 3,
        /// give 4 + 6 = 10. A null list ends in the catch and returns 0.
        /// </summary>
        public static decimal getstocksimilaire(int codesimilaire,long prodid,List<stockbylot> stk)
        {
            decimal st = 0;
            try
            {
                st = stk.Where(x =>x.produitid!=prodid &&  x.codesimilaire == codesimilaire && x.qtenet > 0).Sum(x => x.qtenet);

            }
            catch (Exception)
            {
                
            }
            return st;

        }
        /// <summary>
        /// Builds one text line per non-empty lot of the given detail row, joined with CRLF. Each
        /// line is LOT: then the lot, DLC: in the current culture's short date when dlc is set, and
        /// FRS: when fournisseur is not an empty string. No matching lot gives an empty string.
        /// </summary>
        string getlotinfo(long id, IEnumerable<detlotfichesuiveuse> querylot)
        {
            string resultMyString = "";
            try
            {

                var dd = querylot.Where(x => x.fichesuiveusedetid == id);
                foreach (var item in dd)
                {
                    if ((item.lot != null) && (item.lot != ""))
                    {
                        if (resultMyString != "")
                        {
                            resultMyString = resultMyString + "\r\n";
                        }
                        resultMyString = resultMyString + "LOT: " + item.lot;
                        if (item.dlc != null)
                        {
                            resultMyString = resultMyString + " DLC:" + ((DateTime)item.dlc).ToShortDateString();
                        }
                        if (item.fournisseur != "")
                        {
                            resultMyString = resultMyString + " FRS:" + item.fournisseur;
                        }
                    }
                }

            }
            catch (Exception)
            {

            }
            return resultMyString;
        }


        fichesuiveusedet selectedfichesuiveusedet = null;

        /// <summary>
        /// Row the save writes. In edit mode it is the same object as MyCurrentItem, so the update
        /// changes the displayed row before SaveChanges; in new-row mode it is a blank instance.
        /// The setter ignores reassignment of the same reference.
        /// </summary>
        public fichesuiveusedet Selectedfichesuiveusedet
        {
            get
            {
               
                return selectedfichesuiveusedet;
            }
            set
            {
                if (selectedfichesuiveusedet == value)
                    return;
                selectedfichesuiveusedet = value;

                this.RaisePropertyChanged(x => x.Selectedfichesuiveusedet);
            }
        }
        /// <summary>
        /// The generated subclass raises change notifications for these virtual properties.
        /// TileEdit holds the editor title, ISnotconfirme mirrors the inverse of Entity.confirme,
        /// and ISADD selects insert rather than update on save.
        /// </summary>
        public virtual string TileEdit { get; set; }
        public virtual string Tilefichesuiveusedet { get; set; }
        public virtual bool ISnotconfirme { get; set; }
        public virtual bool ISADD { get; set; }
        public virtual bool ISADD2 { get; set; }

        public ICommand SavefichesuiveusedetCommand { get; set; }
        [Command]
        public void Afficherfichesuiveusedet(object obj)
        {
            try
            {


                RefreshLookUpCollections(true);

            }
            catch (Exception)
            {


            }
        }


        /// <summary>
        /// Inserts (ISADD) or updates the edited row. Costs are computed first from SelectedProduct
        /// and Myqte, by the same rules as nomenclature seeding but without a scaling factor. The
        /// insert then checks percentage, priority and duplicates. The update checks percentage and
        /// either applies a correction or writes the row with optional product replacement and lot
        /// validation.
        /// </summary>
        void ExecuteSavefichesuiveusedet(object o)
        {
            try
            {
                // A confirmed entity is not changed here. The message shows and nothing else runs,
                // including the refresh after the try.
                if (Entity.confirme) { DXMessageBox.Show("Fiche confirme"); return; }
                decimal mulfac = Entity.qtereel > 0 ? Entity.qtereel : Entity.qte;
                if (mulfac <= 0)
                {
                    mulfac = 1;
                }
                decimal couttotal = 0;
                decimal coutunite = 0;
                decimal cout2 = 0;
                decimal couttotalttc = 0;

                decimal mycoutunitaire = Entity.qteunitaire;
                if (mycoutunitaire <= 0)
                {
                    mycoutunitaire = 1;
                }
                if (SelectedProduct.typeproduitid == 5)
                {
                    coutunite = SelectedProduct.cout_revient > 0 ? SelectedProduct.cout_revient : SelectedProduct.pamp > 0 ? SelectedProduct.pamp : SelectedProduct.ht_achat * (1 - SelectedProduct.remise_achat / 100);
                }
                else
                {
                    if (mydbinit.modecout == (int)Modecout.Mc_Pamp)
                    {
                        coutunite = (SelectedProduct.pamp > 0) ? SelectedProduct.pamp : SelectedProduct.ht_achat * (1 - SelectedProduct.remise_achat / 100);
                    }
                    else if (mydbinit.modecout == (int)Modecout.Mc_Dernpa)
                    {
                        coutunite = SelectedProduct.dernachat>0 ? SelectedProduct.dernachat: SelectedProduct.ht_achat * (1 - SelectedProduct.remise_achat / 100);
                    }
                    else
                    {

                        coutunite = SelectedProduct.ht_achat * (1 - SelectedProduct.remise_achat / 100);
                    }
                }
                cout2 = coutunite * (1 + (SelectedProduct.fodecachat + SelectedProduct.dcachat) / 100) * (1 + SelectedProduct.tvaachat / 100);
              
                // Totals multiply the unit costs by Myqte directly: unit cost 10 and Myqte 50 give
                // cout 500.
                couttotal = coutunite * Myqte;
                couttotalttc = cout2 * Myqte;

                    // Same per-output-unit cost as in seeding: 500 over divisor 200 with
                    // qteunitaire 1 gives 2.5.
                    decimal myoutputcost = decimal.Round( couttotal / mulfac * mycoutunitaire,6);
                    decimal myoutputcostttc = decimal.Round(couttotalttc/ mulfac * mycoutunitaire, 6);
                if (ISADD)
                {

                    // New percentages must keep the total at 100 or less. Existing rows at 40 and
                    // 35 plus a new 30 give 105 and stop the insert.
                    if (Showpourcentage && (LookUpfichesuiveusedets != null) && ((LookUpfichesuiveusedets.Sum(x => x.pourcentage) + Mypourcentage) > 100))
                    {

                        DXMessageBox.Show("Pourcentage non valide");
                        return;
                    }
                    // The typed priority is replaced: the new row follows the highest priorite in
                    // its phase. A phase holding 1 and 3 gives 4, and an empty phase gives 1.
                    int mypriorite = Mypriorite;
                    var fic = LookUpfichesuiveusedets?.Where(x => ((x.phaseproductionid == MyPhaseid))).OrderByDescending(x => x.priorite).FirstOrDefault();
                    if (fic != null)
                    {

                        mypriorite = fic.priorite + 1;


                    }
                    else
                    {
                        mypriorite = 1;
                    }

                    // Unless composantprodrepetitif is set, a product may appear only once per
                    // entity.
                    if (!mydbinit.composantprodrepetitif)
                    {
                        if (LookUpfichesuiveusedets?.Where(x => x.produitid == SelectedProduct.produitid).FirstOrDefault() != null)
                        {
                            DXMessageBox.Show("Composant Existe déja");
                            return;
                        }
                    }
                    // A single insert in a fresh context, saved without an explicit transaction.
                    using (Model.departmentContext db = new Model.departmentContext())
                    {
                        db.fichesuiveusedets.Add(new fichesuiveusedet
                        {
                            fichesuiveuseid = Entity.fichesuiveuseid,
                            produitid = SelectedProduct.produitid,
                            qte = Myqte,
                            pourcentage = Mypourcentage,
                            qtereel = Myqtereel,
                            stockclient = Stockclient,
                            phaseproductionid = MyPhaseid,
                            priorite = mypriorite,
                            
                            
                            siteid=Entity.siteid,
                            cout = couttotal,
                            coutttc = couttotalttc,
                            prixu=coutunite,
                            prixuttc=cout2 ,
                            coutureel = myoutputcost,
                            coututtcreel=myoutputcostttc
                        });
                        db.SaveChanges();
                    }

                    // Remembered so the editor reset after saving starts the next new row on this
                    // phase.
                    lastphase = MyPhaseid;
                }
                else
                {


                    // The edited row's own percentage is left out of the total. Other rows at 35
                    // and 20 plus the new 50 give 105 and stop the update.
                    if (Showpourcentage && (LookUpfichesuiveusedets != null) && ((LookUpfichesuiveusedets.Where(x => (!x.fichesuiveusedetid.Equals(Selectedfichesuiveusedet.fichesuiveusedetid))).Sum(x => x.pourcentage) + Mypourcentage) > 100))
                    {

                        DXMessageBox.Show("Pourcentage non valide");
                        return;

                    }

                    if (ISCORRECTION == true)
                    {
                        if (Showpourcentage)
                        {
                            // A stored percentage of zero or below is rejected here because it is
                            // the divisor of the correction below.
                            if (Selectedfichesuiveusedet.pourcentage <= 0)
                            {
                                DXMessageBox.Show("Pourcentage non valide");
                                return;
                            }
                        }
                        // Total that makes the typed quantity equal the row's stored share,
                        // rounded to a whole number with banker's rounding: Myqte 52 at 25 percent
                        // gives 208. When Showpourcentage is false and the stored percentage is 0,
                        // the division throws and the catch shows the error. The row itself is not
                        // written on this path.
                        decimal qtetotal = decimal.Round(Myqte * 100 / Selectedfichesuiveusedet.pourcentage);
                        if (DXMessageBox.Show("Vous souhaitez appliquer Correction sur qte global? qtetotal=" + qtetotal.ToString("0.000"), "Confirmation", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {

                            // Genererlot rewrites the entity qte and every row's qte and qtereel
                            // from their percentages, and reallocates lots when lotprodauto is
                            // set.
                            Genererlot(null, true, qtetotal);
                        }

                    }
                    else
                    {
                        bool remcmp = false;
                        if (Selectedequivalent != null)
                        {
                            // A chosen equivalent is applied only after the user confirms.
                            // Declining keeps SelectedProduct as the row's product.
                            if (DXMessageBox.Show("Vous Souhaitez Remplacer le composant par son equivalent selectionné ?", "Confirmation", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                            {
                                remcmp = true;

                            }
                        }
                        using (Model.departmentContext db = new Model.departmentContext())
                        {
                           
                            if (remcmp)
                            {
                                Selectedfichesuiveusedet.produitid = Selectedequivalent.produitid;
                                Selectedfichesuiveusedet.produit = Selectedequivalent.produit;


                            }
                            else
                            {
                                Selectedfichesuiveusedet.produit = SelectedProduct;
                                Selectedfichesuiveusedet.produitid = SelectedProduct.produitid;
                            }
                            Selectedfichesuiveusedet.stockclient = Stockclient;

                            Selectedfichesuiveusedet.qte = Myqte;
                            Selectedfichesuiveusedet.qtereel = Myqtereel;

                            Selectedfichesuiveusedet.stockclient = Stockclient;
                            Selectedfichesuiveusedet.pourcentage = Mypourcentage;

                            // Cost fields take the values computed above from SelectedProduct and
                            // Myqte.
                            Selectedfichesuiveusedet.cout = couttotal;
                            Selectedfichesuiveusedet.coutttc = couttotalttc;
                            Selectedfichesuiveusedet.coutureel = myoutputcost;
                            Selectedfichesuiveusedet.coututtcreel = myoutputcostttc;
                            Selectedfichesuiveusedet.prixu = coutunite;
                            Selectedfichesuiveusedet.prixuttc = cout2;
                            // Unlike the insert, the update keeps the typed priority.
                            Selectedfichesuiveusedet.priorite = Mypriorite;
                            Selectedfichesuiveusedet.phaseproduction = SelectedPhase;
                            Selectedfichesuiveusedet.phaseproductionid = MyPhaseid;
                            Selectedfichesuiveusedet.siteid = Entity.siteid;
                            Selectedfichesuiveusedet.lot = Mylot;
                            Selectedfichesuiveusedet.lot2 = Mylot2;
                            Selectedfichesuiveusedet.qtelot = Myqtelot;
                            Selectedfichesuiveusedet.qtelot2 = Myqtelot2;

                            // For an unconfirmed entity, each non-empty lot name must exist in
                            // stockbylots for the row's product, with stock above zero and not
                            // perime. A failed check returns before SaveChanges and before the
                            // refresh at the end of the method.
                            if (!Entity.confirme)
                            {
                                if (!string.IsNullOrEmpty(Mylot))
                                {
                                    var lots = db.stockbylots.Where(x => (x.produitid == Selectedfichesuiveusedet.produitid)
                                           && (x.qtestock > 0) && (x.perime == false) && (x.lot == Mylot)).FirstOrDefault();

                                    if (lots == null)
                                    {
                                        DXMessageBox.Show("Erreur Lot non valide");
                                        return;
                                    }
                                }
                                if (!string.IsNullOrEmpty(Mylot2))
                                {
                                    var lots = db.stockbylots.Where(x => (x.produitid == Selectedfichesuiveusedet.produitid)
                                        && (x.qtestock > 0) && (x.perime == false) && (x.lot == Mylot2)).FirstOrDefault();

                                    if (lots == null)
                                    {
                                        DXMessageBox.Show("Erreur Lot2 non valide");
                                        return;
                                    }
                                }
                            }

                            // Attach followed by Modified marks every scalar column of the row for
                            // update, so the whole row is written, not only the fields changed
                            // above.
                            db.fichesuiveusedets.Attach(Selectedfichesuiveusedet);
                            db.Entry(Selectedfichesuiveusedet).State = EntityState.Modified;

                            db.SaveChanges();
                        }

                        lastphase = MyPhaseid;

                    }

                }


            }
            catch (Exception ex)

            {

                // Shows the full text of the innermost exception, stack trace included.
                MessageBox.Show((ex.InnerException ?? ex).ToString(), "", MessageBoxButton.OK, MessageBoxImage.Error);

            }
            finally
            {
                Busy = true;

            }
            // Reached only when the try ran to its end or an exception was caught. The early
            // returns above leave through the finally and skip this refresh.
            Busy = true;

            try
            {

                // The cast leaves ParentViewModel null when the parent is another type. The next
                // call then throws into the empty catch, and the reset below is skipped.
                ParentViewModel = ParentViewModel as fichesuiveuseViewModel;

                (ParentViewModel as fichesuiveuseViewModel).myrefresh();

                // The entity is reloaded after the parent refresh. Then the rows are re-queried
                // and the editor is put back into new-row mode with no product.
                LoadEntityByKey(Entity.fichesuiveuseid);
                remplir_gridfichesuiveusedet();
                MyCurrentItem = null;
                SelectedProduct = null;

            }
            catch (Exception)
            {

            }


        }

        /// <summary>
        /// Variant of the save that runs its body on a thread-pool thread through Task.Run with
        /// Busy cleared, so SavefichesuiveusedetCanExecute reports false meanwhile. Costs are
        /// simpler here, and the percentage checks apply whether or not Showpourcentage is set.
        /// </summary>
        async void ExecuteSavefichesuiveusedet2(object o)
        {
            Busy = false;
            await Task.Run(() =>
            {
                System.Threading.Thread.Sleep(100);


                try
                {
                    if (Entity.confirme) { MessageBox.Show("Fiche confirme"); return; }

                    decimal coutunite = 0;
                    if (SelectedProduct.pamp != 0)
                    {

                        // cout is pamp times Myqte when pamp is non-zero, else ht_achat times
                        // Myqte. pamp 4 and Myqte 25 give 100.
                        coutunite = SelectedProduct.pamp * Myqte;
                    }
                    else
                    {

                        coutunite = SelectedProduct.ht_achat * Myqte;
                    }

                    if (ISADD)
                    {

                        if ((LookUpfichesuiveusedets != null) && ((LookUpfichesuiveusedets.Sum(x => x.pourcentage) + Mypourcentage) > 100))
                        {

                            MessageBox.Show("Pourcentage non valide");
                            return;
                        }
                        int mypriorite = Mypriorite;
                        // A priority of 0 is replaced by one past mycalcul.Count of the current
                        // rows; a typed priority is kept.
                        if (mypriorite == 0)
                        {
                            mypriorite = mycalcul.Count(LookUpfichesuiveusedets) + 1;
                        }


                        // Duplicates are rejected here regardless of composantprodrepetitif.
                        if (LookUpfichesuiveusedets.Where(x => x.produitid == SelectedProduct.produitid).FirstOrDefault() != null)
                        {
                            MessageBox.Show("Composant Existe déja");
                            return;
                        }
                        using (Model.departmentContext db = new Model.departmentContext())
                        {
                            db.fichesuiveusedets.Add(new fichesuiveusedet
                            {
                                fichesuiveuseid = Entity.fichesuiveuseid,
                                produitid = SelectedProduct.produitid,
                                qte = Myqte,
                                pourcentage = Mypourcentage,
                                cout = coutunite,
                                qtereel = Myqtereel,
                                stockclient = Stockclient,
                                phaseproductionid = MyPhaseid,
                                priorite = mypriorite

                            });
                            db.SaveChanges();
                        }

                        lastphase = MyPhaseid;
                    }
                    else
                    {


                        if ((LookUpfichesuiveusedets != null) && ((LookUpfichesuiveusedets.Where(x => (!x.fichesuiveusedetid.Equals(Selectedfichesuiveusedet.fichesuiveusedetid))).Sum(x => x.pourcentage) + Mypourcentage) > 100))
                        {

                            MessageBox.Show("Pourcentage non valide");
                            return;

                        }

                        if (ISCORRECTION == true)
                        {
                            if (Selectedfichesuiveusedet.pourcentage <= 0)
                            {
                                MessageBox.Show("Pourcentage non valide");
                                return;
                            }
                            decimal qtetotal = decimal.Round(Myqte * 100 / Selectedfichesuiveusedet.pourcentage);
                            if (MessageBox.Show("Vous souhaitez appliquer Correction sur qte global? qtetotal=" + qtetotal.ToString("0.000"), "Confirmation", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                            {

                                Genererlot(null, true, qtetotal);
                            }

                        }
                        else
                        {
                            bool remcmp = false;
                            if (Selectedequivalent != null)
                            {
                                if (MessageBox.Show("Vous Souhaitez Remplacer le composant par son equivalent selectionné ?", "Confirmation", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                {
                                    remcmp = true;

                                }
                            }
                            using (Model.departmentContext db = new Model.departmentContext())
                            {
                                if (remcmp)
                                {
                                    Selectedfichesuiveusedet.produitid = Selectedequivalent.produitid;
                                    Selectedfichesuiveusedet.produit = Selectedequivalent.produit;


                                }
                                else
                                {
                                    Selectedfichesuiveusedet.produit = SelectedProduct;
                                    Selectedfichesuiveusedet.produitid = SelectedProduct.produitid;
                                }
                                Selectedfichesuiveusedet.stockclient = Stockclient;

                                Selectedfichesuiveusedet.qte = Myqte;
                                Selectedfichesuiveusedet.qtereel = Myqtereel;

                                Selectedfichesuiveusedet.stockclient = Stockclient;
                                Selectedfichesuiveusedet.pourcentage = Mypourcentage;
                                Selectedfichesuiveusedet.cout = coutunite;
                                Selectedfichesuiveusedet.priorite = Mypriorite;
                                Selectedfichesuiveusedet.phaseproduction = SelectedPhase;
                                Selectedfichesuiveusedet.phaseproductionid = MyPhaseid;
                                // Replacing with an equivalent also rebuilds the row's lots from
                                // detfbl receipts of the equivalent product that still have stock,
                                // earliest dlc first.
                                if (remcmp)
                                {
                                    IQueryable<detfbl> querydetfbl = null;
                                    try
                                    {

                                        querydetfbl = db.detfbls.Where(x => x.qtesortie < x.qte && x.produitid == Selectedequivalent.produitid)
                                              .Select(y => new detfbl
                                              {
                                                  detfblid = y.detfblid,
                                                  date = y.date,
                                                  dlc = y.dlc,
                                                  dateproduction = y.dateproduction,
                                                  qte = y.qte,
                                                  qtesortie = y.qtesortie,
                                                  qtestock = y.qte - y.qtesortie,
                                                  produitid = y.produitid

                                              }).OrderBy(x => x.dlc);


                                    }
                                    catch (Exception)
                                    {

                                    }
                                    decimal myqte = 0;
                                    decimal qtenet = 0;
                                    decimal mysumqte = 0;
                                    try
                                    {
                                        db.Database.BeginTransaction();
                                        // Old lot rows of this detail row are deleted inside the
                                        // same transaction, so a rollback restores them.
                                        db.Database.ExecuteSqlRaw("delete from detlotfichesuiveuses where fichesuiveuseid=" + Entity.fichesuiveuseid.ToString() + " and fichesuiveusedetid=" + Selectedfichesuiveusedet.fichesuiveusedetid.ToString());

                                        // Each receipt gives at most what is still needed. Myqte
                                        // 30 with receipts holding 12 and 25 gives lots of 12 and
                                        // 18, and qtereel becomes 30. Too little stock leaves
                                        // qtereel at the smaller sum.
                                        myqte = Myqte;
                                        mysumqte = 0;

                                        foreach (var item in querydetfbl)
                                        {
                                            qtenet = item.qtestock;
                                            if (qtenet > myqte)
                                            {
                                                qtenet = myqte;
                                            }
                                            db.detlotfichesuiveuses.Add(new detlotfichesuiveuse
                                            {
                                                produitid = Selectedequivalent.produitid,
                                                fichesuiveuseid = Entity.fichesuiveuseid,
                                                fichesuiveusedetid = Selectedfichesuiveusedet.fichesuiveusedetid,
                                                detfblid = item.detfblid,
                                                qte = qtenet,
                                                confirme = true
                                            });
                                            mysumqte += qtenet;

                                            myqte = Myqte - mysumqte;
                                            if (myqte <= 0)
                                            {
                                                break;
                                            }
                                        }
                                        Selectedfichesuiveusedet.qtereel = mysumqte;
                                        // qtestock takes the equivalent stock row's quantity. The
                                        // row is then written whole through Attach and Modified in
                                        // the same transaction.
                                        Selectedfichesuiveusedet.qtestock = Selectedequivalent.qtestock;
                                        db.fichesuiveusedets.Attach(Selectedfichesuiveusedet);
                                        db.Entry(Selectedfichesuiveusedet).State = EntityState.Modified;
                                        db.SaveChanges();

                                        db.Database.CommitTransaction();
                                    }
                                    catch (Exception)
                                    {
                                        // A failure rolls back the deletion and the new lots
                                        // without any message.
                                        db.Database.RollbackTransaction();

                                    }
                                }
                                else
                                {
                                    db.fichesuiveusedets.Attach(Selectedfichesuiveusedet);
                                    db.Entry(Selectedfichesuiveusedet).State = EntityState.Modified;
                                    db.SaveChanges();
                                }

                            }

                            lastphase = MyPhaseid;

                        }

                    }



                }
                catch (DbException ex)
                {
                    MessageBox.Show(ex.Message, "Erreur: " + ex.HResult.ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
                }
                catch (Exception ex)

                {
                    MessageBox.Show((ex.InnerException ?? ex).ToString(), "", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally
                {

                    Busy = true;
                }


            });

            // await resumes on the calling context, so this post-processing runs after the
            // background work. The parent is refreshed only after a correction.
            Busy = true;

            try
            {
                if (ISCORRECTION == true)
                {
                    ParentViewModel = ParentViewModel as fichesuiveuseViewModel;

                    (ParentViewModel as fichesuiveuseViewModel).myrefresh();
                }
                remplir_gridfichesuiveusedet();
                MyCurrentItem = null;
                SelectedProduct = null;

            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// Saving needs a product and Busy set. With Showpourcentage, both Myqte and Mypourcentage
        /// must also be above zero; without it, a zero quantity passes.
        /// </summary>
        bool SavefichesuiveusedetCanExecute(object o)
        {
            if ((SelectedProduct == null)
                || ((Myqte <= 0) && Showpourcentage)
                || ((Mypourcentage <= 0) && Showpourcentage)
                || (!Busy))
                return false;
            else
                return true;
        }

        [Command]
        public void Refreshfichesuiveusedet(object arr)
        {
            try
            {
                remplir_gridfichesuiveusedet();
                MyCurrentItem = null;
            }
            catch (Exception y)
            {
                MessageBox.Show(y.Message);

            }

        }


        [Command]
        public void PrintSortie(object arr)
        {
            try
            {
                if (mydbinit.lotprodauto)
                {
                    if (!Entity.confirme)
                    {
                        Genererlot(null, false, 0);
                    }
                }
                mycalcul.PrintMyFicheSuiveuse(Entity, "demande_de_sortie","phaseproductionid", "Ascending");

            }
            catch (Exception y)
            {
                MessageBox.Show(y.Message);

            }

        }


        [Command]
        public void Annulerconfirmation(object arr)
        {
            try
            {
              
                if (!Entity.confirme) return;
                if (DXMessageBox.Show("Voulez vous annuler  confirmation stock?", "Confirmation", MessageBoxButton.YesNo) == MessageBoxResult.No) return;


                using (departmentContext db = new departmentContext())
                {
                    try
                    {
                        db.Database.BeginTransaction();

                        db.Database.ExecuteSqlRaw("update  fichesuiveuses set confirme=false where fichesuiveuseid=" + Entity.fichesuiveuseid.ToString());
                        db.Database.ExecuteSqlRaw("update  detlotfichesuiveuses set confirme=false where fichesuiveuseid=" + Entity.fichesuiveuseid.ToString());
                        db.Database.ExecuteSqlRaw("update  fichesuiveusedets set confirme=false where fichesuiveuseid=" + Entity.fichesuiveuseid.ToString());
                        db.Database.ExecuteSqlRaw("update  emballages set confirme=false where fichesuiveuseid=" + Entity.fichesuiveuseid.ToString());

                        db.SaveChanges();
                        db.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {

                        db.Database.RollbackTransaction();
                        MessageBox.Show((ex.InnerException ?? ex).Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                }
                Entity.confirme = false;
              

                ParentViewModel = ParentViewModel as fichesuiveuseViewModel;

                (ParentViewModel as fichesuiveuseViewModel).myrefresh();
                MyCurrentItem = null;

                Refreshfichesuiveusedet(null);
                DXMessageBox.Show("Annulation Confirmation effectuée avec succés");

            }
            catch (Exception)
            {

            }

        }
        [Command]
        public void Confirmerlot(object arr)
        {
            try
            {
           
                if (Entity.confirme) { DXMessageBox.Show("Fiche confirme"); return; }
                if (DXMessageBox.Show("Voulez vous confirmer sortie stock?", "Confirmation", MessageBoxButton.YesNo) == MessageBoxResult.No) return;

               
                if (mydbinit.lotprodauto)
                {
                    // A row is off when qtereel and qtelot + qtelot2, both rounded to 3 decimals,
                    // differ: 10.0004 against 10 passes, and 10 against 6 + 3 fails. Only the two
                    // lot slots count, so a row needing a third lot to cover qtereel fails here.
                    var myok = LookUpfichesuiveusedets.Where(x => decimal.Round(x.qtereel, 3) != decimal.Round((x.qtelot + x.qtelot2), 3)).FirstOrDefault();
                    if (myok != null)
                    {

                        // One regeneration attempt is made, then the check repeats on a fresh
                        // query. Genererlot only touches rows without lots, or rows whose two
                        // slots fall short of qte.
                        Genererlot(null, false, 0);
                    }
                    myok = LookUpfichesuiveusedets.Where(x => decimal.Round(x.qtereel, 3) != decimal.Round((x.qtelot + x.qtelot2),3)).FirstOrDefault();
                    if (myok != null)
                    {
                        var produit = myok.produit;
                        if (produit != null)
                        {
                            // Only the first mismatching product is named. Answering Yes confirms
                            // anyway.
                            if (DXMessageBox.Show("Attention Lot non valide pour l'article  " + produit.produitlibelle + " ", "Confirmation", MessageBoxButton.YesNo) == MessageBoxResult.No) return;

                        }
                    }
                }
               


                using (departmentContext db = new departmentContext())
                {
                    try
                    {
                        db.Database.BeginTransaction();




                        db.Database.ExecuteSqlRaw("update  fichesuiveusedets set confirme=true where fichesuiveuseid=" + Entity.fichesuiveuseid.ToString());
                        db.Database.ExecuteSqlRaw("update  detlotfichesuiveuses set confirme=true where fichesuiveuseid=" + Entity.fichesuiveuseid.ToString());
                        db.Database.ExecuteSqlRaw("update  fichesuiveuses set confirme=true where fichesuiveuseid=" + Entity.fichesuiveuseid.ToString());
                        db.Database.ExecuteSqlRaw("update  emballages set confirme=true where fichesuiveuseid=" + Entity.fichesuiveuseid.ToString());

                        db.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {

                        db.Database.RollbackTransaction();
                        MessageBox.Show((ex.InnerException ?? ex).Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                }
                // The local flag is set only after the transaction committed.
                Entity.confirme = true;
               

                ParentViewModel = ParentViewModel as fichesuiveuseViewModel;

                (ParentViewModel as fichesuiveuseViewModel).myrefresh();
                MyCurrentItem = null;

                Refreshfichesuiveusedet(null);
                DXMessageBox.Show("Confirmation effectuée avec succés");

            }
            catch (Exception)
            {


            }

        }
        [Command]
        public void GenererMylot(object arr)
        {
            try
            {
                if (Entity.confirme) { MessageBox.Show("Fiche confirme"); return; }
                Genererlot(null, false, 0);

            }
            catch (Exception y)
            {


                MessageBox.Show(y.Message);

            }

        }
        /// <summary>
        /// In one transaction, optionally rescales the entity and its rows to qteglobal. Then, with
        /// lotprodauto, it reallocates lots for every row that has no lot or whose two lot slots
        /// sum below qte. The rows come from LookUpfichesuiveusedets, not from db2, so changes to
        /// them reach the database only through the raw SQL statements here.
        /// </summary>
        public  void Genererlot(object arr, bool iscorrection, decimal qteglobal)
        {
            ProgressDialog w = new ProgressDialog();


           
            try
            {
                if (Entity.confirme) { MessageBox.Show("Fiche confirme"); return; }
                if (mydbinit.lotprodauto)
                {
                 
                    // The progress window opens only when lots are allocated. The finally closes
                    // it either way.
                    w.SetProgressProprity(1, 100, false);
                    w.Show();
                    w.UpdateProgress(50);
                }
                using (departmentContext db2 = new departmentContext())
                {
                    try
                    {
                        db2.Database.BeginTransaction();
                        // Correction: the entity qte becomes qteglobal, and each row's qte and
                        // qtereel become qteglobal times its percentage, so 208 at 25 percent
                        // gives 52.
                        if ((iscorrection == true) && (qteglobal > 0))
                        {
                            db2.Database.ExecuteSqlRaw("update fichesuiveuses set qte={0} where fichesuiveuseid={1}", qteglobal, Entity.fichesuiveuseid);
                        }
                        foreach (var mydd in LookUpfichesuiveusedets)
                        {
                            if ((iscorrection == true) && (qteglobal > 0))
                            {
                                mydd.qte = (qteglobal * mydd.pourcentage) / 100;
                                mydd.qtereel = mydd.qte;
                                db2.Database.ExecuteSqlRaw("update fichesuiveusedets set qtereel={0},qte={1} where fichesuiveusedetid={2}",
                                    mydd.qte, mydd.qte, mydd.fichesuiveusedetid);
                            }
                            if (mydbinit.lotprodauto)
                            {
                                // Example: qte 30 with qtelot 20 and qtelot2 5 gives 25, below 30,
                                // so the row's lots are rebuilt from scratch. A row covered by its
                                // two slots keeps its lots.
                                if ((string.IsNullOrEmpty(mydd.lot) && string.IsNullOrEmpty(mydd.lot2)) ||  (mydd.qtelot+mydd.qtelot2 < mydd.qte) )
                                {
                                 
                                   
                                    
                                    decimal qtemyp = mydd.qte;

                                    decimal qtenet = 0;
                                    decimal qtelot2 = 0;
                                    string mylot = "";
                                    string mylot2 = "";

                                    // Existing lots and the row's slot columns are cleared first
                                    // inside the transaction, so the rebuild starts from zero and
                                    // a rollback restores them.
                                    db2.Database.ExecuteSqlRaw("delete from  detlotfichesuiveuses  where fichesuiveusedetid=" + mydd.fichesuiveusedetid.ToString());

                                    db2.Database.ExecuteSqlRaw("update fichesuiveusedets set lot={0},qtelot={1},lot2={2},qtelot2={3} where fichesuiveusedetid={4}",
                                        mylot, qtenet, mylot2, qtelot2, mydd.fichesuiveusedetid);

                                    db2.SaveChanges();
                                    var mystockbylot = db2.stockbylots.Where(x => (x.produitid == mydd.produitid)
                                      && (x.qtenet > 0) && (x.perime == false));

                                    // Own-product lots with qtenet above zero that are not perime
                                    // are taken earliest dlc first, and on equal dates smallest
                                    // quantity first. Each lot supplies the lesser of its qtenet
                                    // and what is still needed: a need of 30 with lot A 10
                                    // (earlier dlc) and B 25 gives A 10 and B 20.
                                    var stockbylot = mystockbylot.OrderBy(x => x.dlc).ThenBy(x => x.qtenet);
                                    int i = 0;
                                    foreach (var item in stockbylot)
                                    {
                                        if (item.qtenet >= qtemyp)
                                        {
                                            qtenet = qtemyp;
                                        }
                                        else
                                        {
                                            qtenet = item.qtenet;
                                        }

                                        mylot = item.lot;
                                        db2.detlotfichesuiveuses.Add(new detlotfichesuiveuse
                                        {
                                            fichesuiveuseid = Entity.fichesuiveuseid,
                                            fichesuiveusedetid = mydd.fichesuiveusedetid,
                                            produitid = mydd.produitid,
                                            qte = qtenet,
                                            lot = mylot,
                                            siteid=item.siteid
                                        });
                                         qtemyp =qtemyp -qtenet;


                                        if (qtemyp <= 0)
                                        {
                                            break;
                                        }
                                    }
                                    // A shortfall is filled from lots of other products with the
                                    // same codesimilaire, in the same order, and those products'
                                    // ids go on the lot rows. Any remaining shortfall is left
                                    // uncovered.
                                    if (qtemyp > 0)
                                    {                                      
                                        // Every lot in the table is loaded through
                                        // stockbylot.GetstockInfo into memory before filtering.
                                        var tempstockbylot = Model.stockbylot.GetstockInfo(db2.stockbylots).ToList();
                                        var stockbylot2 = tempstockbylot.Where(x=>x.produitid != mydd.produitid 
                                           && x.codesimilaire == mydd.codesimilaire
                                          && x.qtenet > 0 && x.perime == false).OrderBy(x => x.dlc).ThenBy(x => x.qtenet).ToList();
                                        i = 0;                                      
                                        foreach (var item in stockbylot2)
                                        {

                                            if (item.qtenet >= qtemyp)
                                            {
                                                qtenet = qtemyp;
                                            }
                                            else
                                            {
                                                qtenet = item.qtenet;
                                            }
                                            mylot = item.lot;


                                            db2.detlotfichesuiveuses.Add(new detlotfichesuiveuse
                                            {
                                                fichesuiveuseid = Entity.fichesuiveuseid,
                                                fichesuiveusedetid = mydd.fichesuiveusedetid,
                                                produitid = item.produitid,
                                                qte = qtenet,
                                                lot = mylot,
                                                siteid=item.siteid
                                            });


                                             qtemyp = qtemyp - qtenet;
                                            if (qtemyp <= 0)
                                            {
                                                break;
                                            }
                                        }

                                    }
                                    // Saved before re-reading the lot rows by id, so the slot
                                    // rewrite sees the new allocations.
                                    db2.SaveChanges();
                                    // As in Deletelot, the first two lot rows by id fill the
                                    // slots, and slots without a lot are written as empty and 0.
                                    var mydd2 = db2.detlotfichesuiveuses.Where(x => (x.fichesuiveuseid == Entity.fichesuiveuseid) && (x.fichesuiveusedetid == mydd.fichesuiveusedetid)).OrderBy(x => x.detlotfichesuiveuseid);
                                    i = 0;
                                    qtenet = 0;
                                    string lots = "";
                                    string lots2 = "";
                                    foreach (var it in mydd2)
                                    {

                                        if (i == 0)
                                        {

                                            mydd.lot = it.lot;
                                            mydd.qtelot = it.qte;
                                            lots = it.lot;
                                            qtenet = it.qte;
                                        }
                                        else if (i == 1)
                                        {

                                            mydd.lot2 = it.lot;
                                            mydd.qtelot2 = it.qte;
                                            lots2 = it.lot;
                                            qtelot2 = it.qte;
                                        }

                                        i++;


                                    }
                                    db2.Database.ExecuteSqlRaw("update fichesuiveusedets set lot={0},qtelot={1},lot2={2},qtelot2={3} where fichesuiveusedetid={4}",
                                        lots ?? "", qtenet, lots2 ?? "", qtelot2, mydd.fichesuiveusedetid);
                                }
                            }
                        }

                        db2.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {

                        // Any failure undoes the correction and every row's allocation together,
                        // since all run in one transaction, and shows the message. The rows are
                        // re-queried afterwards either way.
                        db2.Database.RollbackTransaction();
                        MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    finally
                    {
                        isgenerate = false;
                    }
                }
                
                remplir_gridfichesuiveusedet();

            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);

            }
            finally
            {
                if (w != null) w.Close();

            }

        }
        /// <summary>
        /// Reallocates Myqte for the selected row from detfbl receipts of product prod with stock
        /// left, earliest dlc first, deleting the row's old lots in the same transaction. Receipts
        /// holding 12 and 25 for Myqte 30 give lots of 12 and 18. qtereel is set on the in-memory
        /// row only; db2 saves just the new lot rows.
        /// </summary>
        public void Genererlotproduit(long prod)
        {
            try
            {
                List<detfbl> querydetfbl=null;
                try
                {

                    // The receipts are read untracked into a list before the write context opens.
                    // A read failure shows its message and leaves the list null.
                    querydetfbl =mycontext.detfbls.AsNoTracking().Where(x => x.qtesortie < x.qte && x.produitid == prod)
                              .Select(y => new detfbl
                              {
                                  detfblid = y.detfblid,
                                  date = y.date,
                                  dlc = y.dlc,
                                  dateproduction = y.dateproduction,
                                  qte = y.qte,
                                  qtesortie = y.qtesortie,
                                  qtestock = y.qte - y.qtesortie,
                                  produitid = y.produitid

                              }).OrderBy(x => x.dlc).ToList();


                }
                catch (Exception g)
                {

                    MessageBox.Show(g.Message);
                }
                decimal myqte = 0;
                decimal mysumqte = 0;
                decimal qtenet = 0;
                using (departmentContext db2 = new departmentContext())
                {
                    try
                    {
                        db2.Database.BeginTransaction();
                        db2.Database.ExecuteSqlRaw("delete from detlotfichesuiveuses where fichesuiveuseid=" + Entity.fichesuiveuseid.ToString() + " and fichesuiveusedetid=" + Selectedfichesuiveusedet.fichesuiveusedetid.ToString());
        
                        myqte = Myqte;
                        mysumqte = 0;

                        foreach (var item in querydetfbl.Where(x => x.produitid == prod))
                        {
                            qtenet = item.qtestock;
                            if (qtenet > myqte)
                            {
                                qtenet = myqte;
                            }
                            db2.detlotfichesuiveuses.Add(new detlotfichesuiveuse
                            {
                                produitid = prod,
                                fichesuiveuseid = Entity.fichesuiveuseid,
                                fichesuiveusedetid = Selectedfichesuiveusedet.fichesuiveusedetid,
                                detfblid = item.detfblid,
                                qte = qtenet,
                                confirme = true
                            });
                            mysumqte += qtenet;

                            myqte = Myqte - mysumqte;
                            if (myqte <= 0)
                            {
                                break;
                            }
                        };
                        Selectedfichesuiveusedet.qtereel = mysumqte;
                        db2.SaveChanges();

                        db2.Database.CommitTransaction();
                    }
                    catch (Exception)
                    {
                        // A failure rolls back the deletion and the new lots without any message.
                        db2.Database.RollbackTransaction();

                    }




                }
            }
            catch (Exception ex)

            {

                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);

            }

        }

        [Command]
        public void Deletefichesuiveusedet(object arr)
        {
            try
            {
                if (myCurrentItem == null) { return; }



                if (DXMessageBox.Show(ViewResources.Confirmation_Delete_row, "Confirmation", MessageBoxButton.YesNo) == MessageBoxResult.No) return;
                using (departmentContext context = new departmentContext())
                {
                    // The row is fetched in this context because MyCurrentItem comes from an
                    // untracked query.
                    var dd = context.fichesuiveusedets.Where(x => x.fichesuiveusedetid == myCurrentItem.fichesuiveusedetid).FirstOrDefault();
                    if (dd != null)
                    {
                        context.fichesuiveusedets.Remove(dd);
                        context.SaveChanges();

                    }
                }
                remplir_gridfichesuiveusedet();
                MyCurrentItem = null;
                ParentViewModel = ParentViewModel as fichesuiveuseViewModel;
                (ParentViewModel as fichesuiveuseViewModel).myrefresh();
                LoadEntityByKey(Entity.fichesuiveuseid);


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
