/*
 * Drives the payment entry screen for one ccommande. It lists the creglement rows tied to that
 * order, lets the user pick one to edit or start a new one, and saves, deletes or prints them.
 * Selecting a row through MyCurrentItem copies its amount and its mode, status and agency ids into
 * the form fields, while assigning null resets the form to a new entry for the order's net amount.
 * ExecuteSavereglementdet checks that the order's payments stay within its total, writes the row
 * through a fresh departmentContext, then refreshes the list, the parent ccommandeViewModel and
 * the loaded order, in that order. Lists are read through the lazily created mycontext, while each
 * write opens its own context.
 */
using DevExpress.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Net.Http;
using System.Net.Http.Json;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Core;
using Galvalia.Common;
using Galvalia.Model;
using Galvalia.departmentContextDataModel;
using System.Windows.Input;
using System.Threading.Tasks;
using Syncfusion.UI.Xaml.Grid;
using Microsoft.EntityFrameworkCore;
using static System.Windows.Forms.VisualStyles.VisualStyleElement;
using EntityState = Microsoft.EntityFrameworkCore.EntityState;
using Galvalia.Localization;

namespace Galvalia.ViewModels
{
    public class reglementccommandedetViewModel : SingleObjectViewModel<ccommande, long, IdepartmentContextUnitOfWork>
    {
        /// <summary>
        /// Created on the first read of mycontext and kept afterwards. It serves the list and
        /// receipt queries, not the saves or the delete.
        /// </summary>
        private departmentContext _context;
        protected departmentContext mycontext
        {
            get
            {
                if (_context == null)
                {
                    _context = new departmentContext();

                }

                return _context;
            }
            set
            {
                _context = value;

            }
        }
        /// <summary>
        /// Builds the view model through ViewModelSource so that the [Command] methods and virtual
        /// properties get their generated wrappers. A null factory falls back, in the constructor,
        /// to the shared unit-of-work source.
        /// </summary>
        public static reglementccommandedetViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        {
            return ViewModelSource.Create(() => new reglementccommandedetViewModel(unitOfWorkFactory));
        }
        #region Constructor
        private bool _showProductsPanel = true;
        private bool _showinfocheque = true;
        private bool _detenabled = true;
        /// <summary>
        /// Binds the base class to the ccommandes set keyed by ccommandenumero and wires the save
        /// command to its can-execute check. It hides the entry panel and allows date editing only
        /// when the current user's rights lack the notupdatereglement flag. Notifications are
        /// raised by hand here because these setters raise none.
        /// </summary>
        protected reglementccommandedetViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
            : base(unitOfWorkFactory ?? departmentContextDataModel.UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.ccommandes, x => x.ccommandenumero)
        {
            SavereglementdetCommand = new RelayCommand(ExecuteSavereglementdet, SavereglementdetCanExecute);
            ShowProductsPanel = false;
            Detenabled = true;
            this.RaisePropertyChanged(vm => vm.ShowProductsPanel);
            this.RaisePropertyChanged(vm => vm.Detenabled);
            IUpdateDate = !mydbinit.CurrentUserdroit.notupdatereglement;
            this.RaisePropertyChanged(vm => vm.IUpdateDate);
        }
        #endregion
        /// <summary>
        /// True when the user may change the payment date. It is set once, in the constructor.
        /// </summary>
        public bool IUpdateDate { get; set; }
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
        /// Plain setter with no notification, so each caller raises ShowProductsPanel itself after
        /// assigning.
        /// </summary>
        public bool ShowProductsPanel
        {
            get { return _showProductsPanel; }
            set
            {
                _showProductsPanel = value;
            }
        }
        /// <summary>
        /// Usually changed through its backing field by Selectedmode, which raises the
        /// notification.
        /// </summary>
        public bool Showinfocheque
        {
            get { return _showinfocheque; }
            set
            {
                _showinfocheque = value;

            }
        }
        private int _TabIndex;
        public int TabIndex
        {
            get { return _TabIndex; }
            set
            {
                _TabIndex = value;
            }
        }

        /// <summary>
        /// Like ShowProductsPanel, it raises no notification on assignment.
        /// </summary>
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
        #region grid
        /// <summary>
        /// Grid control passed in by the view through Getgridreglementdet.
        /// </summary>
        private SfDataGrid gridreglementdet;


        /// <summary>
        /// Runs only for a non-null argument. It stores the argument as the grid (null if it is not
        /// an SfDataGrid), loads the payment list and switches to add mode. Setting MyCurrentItem
        /// to null last resets every form field for a new entry. Any exception is swallowed.
        /// </summary>
        [Command]
        public void Getgridreglementdet(object obj)
        {
            try
            {
                if (obj != null)
                {
                    gridreglementdet = obj as SfDataGrid;


                    remplir_gridreglementdet();
                    Selectedreglementdet = new creglement();
                    ISADD = true;
                    this.RaisePropertyChanged(vm => vm.ISADD);
                    MyCurrentItem = null;
                }
            }
            catch (Exception)
            {


            }

        }
        #endregion

        private modereglement selectedmode;
        private statusreglement selectedstatus;
        private agenceb selectedagence;

        public modereglement Selectedmode
        {
            get { return selectedmode; }
            set
            {
                if (selectedmode == value)
                {
                    return;
                }

                selectedmode = value;
                this.RaisePropertyChanged(x => x.Selectedmode);
                // Cheque details show only when the chosen mode's id is above 1: id 1 hides them
                // and id 2 shows them. A null mode leaves Showinfocheque unchanged.
                if (value != null)
                {
                    _showinfocheque = value.modereglementid > 1;
                    this.RaisePropertyChanged(x => x.Showinfocheque);
                }
            }
        }

        public statusreglement Selectedstatus
        {
            get { return selectedstatus; }
            set
            {
                if (selectedstatus == value)
                {
                    return;
                }

                selectedstatus = value;
                this.RaisePropertyChanged(x => x.Selectedstatus);
            }
        }

        public agenceb Selectedagence
        {
            get { return selectedagence; }
            set
            {
                // Unlike the other selectors, this one raises its notification even when the value
                // is unchanged.
                if (selectedagence != value)
                {
                    selectedagence = value;

                }
                this.RaisePropertyChanged(x => x.Selectedagence);
            }
        }

        private int mymodeid;
        private int myagencebid;
        private int mystatusid;
        public int Mymodeid
        {
            get { return mymodeid; }
            set
            {
                if (mymodeid == value)
                {
                    return;
                }
                mymodeid = value;
                this.RaisePropertyChanged(x => x.Mymodeid);
                // In add mode, picking a mode also picks a default status: mode id 1 gives status
                // 2, and any other mode gives status 1. While an existing row is being edited, the
                // status is left as loaded.
                if (ISADD)
                {
                    if (Mymodeid == 1)
                    {
                        Mystatusid = 2;
                        this.RaisePropertyChanged(x => x.Mystatusid);
                    }
                    else
                    {
                        Mystatusid = 1;
                        this.RaisePropertyChanged(x => x.Mystatusid);
                    }
                }

            }
        }
        public int Myagencebid
        {
            get { return myagencebid; }
            set
            {
                if (myagencebid == value)
                {
                    return;
                }

                myagencebid = value;
                this.RaisePropertyChanged(x => x.Myagencebid);
            }
        }
        public int Mystatusid
        {
            get { return mystatusid; }
            set
            {
                if (mystatusid == value)
                {
                    return;
                }

                mystatusid = value;
                this.RaisePropertyChanged(x => x.Mystatusid);
            }
        }
        private creglement myCurrentItem;
        public creglement MyCurrentItem
        {
            get { return myCurrentItem; }
            set
            {
                // Null resets the form even when no row was selected. The reset gives a blank
                // creglement, the order's netapayer as the amount, add mode, and ids copied from
                // the blank row.
                if (value == null)
                {
                    Selectedreglementdet = new creglement();
                    Montantglobal = Entity.netapayer;
                    this.RaisePropertyChanged(x => x.Montantglobal);
                    ISADD = true;
                    this.RaisePropertyChanged(x => x.ISADD);
                    TileEdit = "Saisie Reglement:Nouveau";

                    Mystatusid = Selectedreglementdet.statusreglementid;
                    this.RaisePropertyChanged(x => x.Mystatusid);
                    // ISADD is already true here, so the Mymodeid setter replaces the status just
                    // copied with the mode's default status.
                    Mymodeid = Selectedreglementdet.modereglementid;
                    Myagencebid = Selectedreglementdet.agencebid;
                    this.RaisePropertyChanged(x => x.Mymodeid);
                    this.RaisePropertyChanged(x => x.Myagencebid);
                }
                // After a reset this returns early when nothing was selected before, so no
                // MyCurrentItem notification is raised.
                if (myCurrentItem == value)
                {
                    return;
                }

                myCurrentItem = value;

                this.RaisePropertyChanged(x => x.MyCurrentItem);
                // A real row switches to edit mode. ISADD is cleared before the ids are copied, so
                // the row's own status survives the Mymodeid setter.
                if (MyCurrentItem != null)
                {
                    Selectedreglementdet = myCurrentItem;
                    Montantglobal = Selectedreglementdet.montant;
                    this.RaisePropertyChanged(x => x.Montantglobal);
                    ISADD = false;
                    this.RaisePropertyChanged(x => x.ISADD);
                    Mymodeid = Selectedreglementdet.modereglementid;
                    Mystatusid = Selectedreglementdet.statusreglementid;
                    Myagencebid = Selectedreglementdet.agencebid;
                    this.RaisePropertyChanged(x => x.Mymodeid);
                    this.RaisePropertyChanged(x => x.Mystatusid);
                    this.RaisePropertyChanged(x => x.Myagencebid);
                    TileEdit = "Détails reglement:" + Selectedreglementdet.creglementid.ToString();

                }

            }
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, e);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }



        public event PropertyChangedEventHandler PropertyChanged;

        private List<creglement> _LookUpreglementdets;



        /// <summary>
        /// Loads the typeid 2 rows for this order into the backing field, then raises
        /// LookUpreglementdets. Bindings that re-read it go through the getter, which runs its own
        /// query. The method ends by resetting the form; a failed query leaves the list and the
        /// form as they were.
        /// </summary>
        private void remplir_gridreglementdet()
        {

            try
            {

                _LookUpreglementdets = creglement.GetfichesuivedetInfo(mycontext.creglements.Where(x => x.typeid == 2 && x.documentid == Entity.ccommandeid)).ToList();
                this.RaisePropertyChanged(x => x.LookUpreglementdets);

                MyCurrentItem = null;
            }
            catch (Exception)
            {
                return;
            }

        }
        /// <summary>
        /// Hands the whole order to mycalcul for the payment listing. Errors appear in a message
        /// box.
        /// </summary>
        [Command]
        public void PrintList()
        {

            try
            {
                mycalcul.Printsuiviccreglement(this.Entity);
            }
            catch (Exception ex)
            {
                this.MessageBoxService.ShowMessage(ex.Message, "", MessageButton.OK, MessageIcon.Error);
                return;
            }
        }

        [Command]
        public void Editreglementdet()
        {

            try
            {
                ShowProductsPanel = true;
                this.RaisePropertyChanged(vm => vm.ShowProductsPanel);
            }
            catch (Exception ex)
            {
                this.MessageBoxService.ShowMessage(ex.Message, "", MessageButton.OK, MessageIcon.Error);
                return;
            }
        }
        /// <summary>
        /// Resets the form to a new entry before opening the panel, so the panel does not show the
        /// last selected row.
        /// </summary>
        [Command]
        public void Addreglementdet(object arr)
        {
            try
            {
                MyCurrentItem = null;
                ShowProductsPanel = true;
                this.RaisePropertyChanged(vm => vm.ShowProductsPanel);
            }
            catch (Exception ex)
            {
                this.MessageBoxService.ShowMessage(ex.Message, "", MessageButton.OK, MessageIcon.Error);
                return;
            }
        }

        /// <summary>
        /// Prints a receipt only for a saved row in edit mode. The row is read again without
        /// tracking, so the receipt shows stored values. Its montantnet is rounded to 3 decimals
        /// (12.34567 becomes 12.346), turned into words and sent with the row to the recucreglement
        /// report. If the row no longer exists, the null first row throws and the error appears in
        /// a message box.
        /// </summary>
        [Command]
        public void Printrecu(object obj)
        {
            try
            {
                if (ISADD)
                {
                    return;
                }

                if (Selectedreglementdet == null)
                {
                    return;
                }
                var q = creglement.GetfichesuivedetInfo(mycontext.creglements.AsNoTracking().Where(x => x.creglementid == Selectedreglementdet.creglementid));

                string montantTotalLitteral = ConvertisseurNombreEnLettre.NumberConverted(decimal.Round(q.FirstOrDefault().montantnet, 3));
                FastReport.Report report = new FastReport.Report();
                MyMasterObjectSource mrow = new MyMasterObjectSource();
                ObservableCollection<creglement> mfac = new ObservableCollection<creglement>();
                mfac.Add(q.FirstOrDefault());
                mrow.creglements = mfac;
                mrow.paramstring = montantTotalLitteral;
                mycalcul.ShowReport(mrow, "recucreglement");
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
                return;
            }
        }

        #region List

        public List<creglement> LookUpreglementdets
        {

            // Each read runs a fresh query for the typeid 3 rows of this order. A list assigned
            // through the setter or by remplir_gridreglementdet is therefore replaced on the next
            // read. If the query fails, the last list is returned.
            get
            {

                try
                {
                    _LookUpreglementdets = creglement.GetfichesuivedetInfo(mycontext.creglements.Where(x => x.typeid == 3 && x.documentid == Entity.ccommandeid)).ToList();

                }
                catch (Exception)
                {
                    return _LookUpreglementdets;
                }
                return _LookUpreglementdets;
            }
            set
            {

                _LookUpreglementdets = value;

                this.RaisePropertyChanged(x => x.LookUpreglementdets);
            }

        }
        #endregion

        #region Selection event
        private creglement selectedreglementdet;
        /// <summary>
        /// Row whose date, echeance, numero and text fields the save copies. MyCurrentItem replaces
        /// it on each selection or reset.
        /// </summary>
        public creglement Selectedreglementdet
        {

            get { return selectedreglementdet; }
            set
            {
                if (selectedreglementdet == value)
                {
                    return;
                }

                selectedreglementdet = value;

                this.RaisePropertyChanged(x => x.Selectedreglementdet);

            }
        }
        #endregion
        #region Add/edit/cancel/save mode
        public virtual string TileEdit { get; set; }
        public virtual string Tilereglementdet { get; set; }
        public bool ISADD { get; set; }
        public virtual bool ISADD2 { get; set; }

        #endregion

        #region Save Command
        public ICommand SavereglementdetCommand { get; set; }

        /// <summary>
        /// Asks the base class to reload its lookup collections. Failures are ignored.
        /// </summary>
        [Command]
        public void Afficherreglementdet(object obj)
        {
            try
            {
                RefreshLookUpCollections(true);
            }
            catch (Exception)
            {

                return;
            }
        }

        private decimal montantglobal;
        /// <summary>
        /// Amount being entered. The save writes it as both montant and montantnet, and it must be
        /// above zero for the save command to run.
        /// </summary>
        public decimal Montantglobal
        {

            get { return montantglobal; }
            set
            {
                if (montantglobal != value)
                {
                    montantglobal = value;
                    this.RaisePropertyChanged(x => x.Montantglobal);
                }
            }
        }
        /// <summary>
        /// False while a save runs. SavereglementdetCanExecute refuses to save until it is true
        /// again.
        /// </summary>
        private bool Busy = true;
        /// <summary>
        /// Runs the checks and the database write on a worker thread after a short pause. The
        /// refresh then runs on the calling thread, and only if the write reached its end and set
        /// isexec.
        /// </summary>
        private async void ExecuteSavereglementdet(object o)
        {
            var isexec = false;
            Busy = false;
            await Task.Run(() =>
            {

            System.Threading.Thread.Sleep(100);
            try
            {
                // Editing an existing row requires the update right; adding a row does not.
                if (!ISADD)
                {
                    if (mydbinit.CurrentUserdroit.notupdatereglement)
                    {
                        Util.ShowOnUi("Modification non autorisé");
                        return;
                    }
                }

                if (ISADD)
                {
                    if (LookUpreglementdets != null)
                    {
                        // The order's payments may not exceed its totalttc. With totalttc 1000 and
                        // 600 already recorded, 400 is accepted because 1000 is not greater, and
                        // 500 is refused.
                        if (LookUpreglementdets.Sum(x => x.montant) + Montantglobal > Entity.totalttc)
                        {
                            System.Windows.MessageBox.Show("Montant non valide");
                            return;
                        }
                    }
                    // The new row is written through its own context. Amount and net amount both
                    // take Montantglobal, the ids come from the form fields, and typeid 3 with the
                    // order id links the row to this order.
                    using var db = new departmentContext();
                    {
                        db.creglements.Add(new creglement
                        {
                           clientid = Entity.clientid,
                            siteid = mydbinit.mysite.siteid,
                            date = Selectedreglementdet.date,
                            echeance = Selectedreglementdet.echeance,
                            montant = Montantglobal,
                            montantnet=Montantglobal,
                            modereglementid = Mymodeid,
                            statusreglementid = Mystatusid,
                            agencebid = Myagencebid,
                            numero = Selectedreglementdet.numero,
                            raisonreglement = Selectedreglementdet.raisonreglement,
                            agencereglement = Selectedreglementdet.agencereglement,
                            telreglement = Selectedreglementdet.telreglement,
                            observation = Selectedreglementdet.observation,
                            description = Selectedreglementdet.description,
                            documentid=Entity.ccommandeid,
                            typeid=3

                        });

                        db.SaveChanges();

                    }
                }
                else
                {
                    if (LookUpreglementdets != null)
                    {
                        // The row being edited is left out of the sum so its old amount is not
                        // counted twice. If 600 is recorded, this row's 200 included, a new amount
                        // of 300 gives 400 + 300 = 700.
                        if (LookUpreglementdets.Where(x => !x.creglementid.Equals(Selectedreglementdet.creglementid)).Sum(x => x.montant) + Montantglobal > Entity.totalttc)
                        {
                            System.Windows.MessageBox.Show("Montant non valide");
                            return;
                        }
                    }
                    using (var db = new departmentContext())
                    {
                        // The selected row is attached to a fresh context before the form values
                        // are copied onto it. Marking it Modified makes SaveChanges write all its
                        // columns, not just those changed after attaching.
                        db.creglements.Attach(Selectedreglementdet);

                        Selectedreglementdet.modereglementid = Mymodeid;
                        Selectedreglementdet.statusreglementid = Mystatusid;
                        Selectedreglementdet.agencebid = Myagencebid;
                        Selectedreglementdet.montant = Montantglobal;
                        Selectedreglementdet.montantnet = Montantglobal;
                        db.Entry(Selectedreglementdet).State = EntityState.Modified;
                        db.SaveChanges();


                    }
                }


                isexec = true;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
                return;
            }
            finally
            {
                    // Busy is restored even when a check returns early or the write throws.
                    Busy = true;
            }
            });
            Busy = true;
            // Order matters here. The list and parent are refreshed, then the order is reloaded so
            // its netapayer is current. Only after that does resetting MyCurrentItem copy that
            // amount into the form for the next entry.
            if (isexec)
            {
                remplir_gridreglementdet();
                ParentViewModel = ParentViewModel;
                ((((ISupportParentViewModel)this).ParentViewModel as ccommandeViewModel))
                        .myrefresh();
                LoadEntityByKey(Entity.ccommandeid);
                MyCurrentItem = null;
            }

        }
        private pcommandeViewModel ParentViewModel;
        /// <summary>
        /// Saving needs a selected or blank row, an amount above zero and no save already running.
        /// </summary>
        private bool SavereglementdetCanExecute(object o)
        {
            if (Selectedreglementdet == null)
                return false;
            if (Montantglobal <= 0)
                return false;
            if (!Busy)
                return false;
            return true;
        }
        #endregion

        [Command]
        public void Refreshreglementdet(object arr)
        {
            try
            {
                remplir_gridreglementdet();
                MyCurrentItem = null;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

        }
        /// <summary>
        /// Works only on the selected row, and only after the deletereglementvente right check and
        /// a Yes on the confirmation. The row is looked up by id in a fresh context, so a row
        /// already gone is skipped. Afterwards the list, the form and the parent order are
        /// refreshed.
        /// </summary>
        [Command]
        public void Deletereglementdet(object arr)
        {
            try
            {
                if (myCurrentItem == null)
                {
                    return;
                }
                if (!mydbinit.verifdroitbyname("deletereglementvente"))
                {
                    DXMessageBox.Show("Suppression non autorisé");
                    return;
                }
                if (DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    return;
                }
                using (var db = new departmentContext())
                {

                    var del = db.creglements.Where(x => x.creglementid == myCurrentItem.creglementid).FirstOrDefault();
                    if (del != null)
                    {
                        db.creglements.Remove(del);
                        db.SaveChanges();
                    }
                }
                remplir_gridreglementdet();
                MyCurrentItem = null;
                ParentViewModel = ParentViewModel;
                ((((ISupportParentViewModel)this).ParentViewModel as ccommandeViewModel))
                    .myrefresh();

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

        }
        #region lookup
        /// <summary>
        /// Agency choices come from the base class lookup helper, keyed by this property
        /// expression, over the whole agencebs set with no projection.
        /// </summary>
        public IEntitiesViewModel<agenceb> Lookupagences
        {
            get
            {
                return GetLookUpEntitiesViewModel(x => x.Lookupagences, x => x.agencebs, null);
            }
        }
        /// <summary>
        /// Payment mode choices, built the same way over modereglements. The chosen id feeds
        /// Mymodeid and its status default.
        /// </summary>
        public IEntitiesViewModel<modereglement> Lookupmode
        {
            get
            {
                return GetLookUpEntitiesViewModel(x => x.Lookupmode, x => x.modereglements, null);
            }
        }


        /// <summary>
        /// Status choices, built the same way over statusreglements.
        /// </summary>
        public IEntitiesViewModel<statusreglement> Lookupstatus
        {
            get
            {
                return GetLookUpEntitiesViewModel(x => x.Lookupstatus, x => x.statusreglements, null);
            }
        }

        #endregion
    }
}
