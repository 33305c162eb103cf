/*
 * Edits the payments (creglement rows) attached to one ticket held in Entity. It lists the
 * payments whose typeid is 1 and whose documentid equals the ticket's cticketid. Choosing a row
 * loads it into the form for editing, and clearing the choice starts a new payment. MyCurrentItem
 * drives the form: a row copies its mode, status, agency and amount into Mymodeid, Mystatusid,
 * Myagencebid and Montantglobal, while null resets everything to add mode. Save and delete each
 * open their own departmentContext, reload the list and then call myrefresh on the parent ticket
 * view model. Getgridreglementdet should run first with the view's GridControl so that later
 * commands can clear the grid's selection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Threading;
using System.Windows.Input;
using Dapper;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.Xpf;
using DevExpress.Xpf.Grid;

using Galvalia;
using Galvalia.Model;
using Galvalia.Common;
using System.Windows;

using System.IO;

using Microsoft.EntityFrameworkCore;
using Microsoft.Win32;
using System.Security.Cryptography;

using MailKit;
using MailKit.Net.Smtp;
using MailKit.Search;
using MimeKit;
using MimeKit.Utils;
using EntityState = Microsoft.EntityFrameworkCore.EntityState;
#pragma warning disable DX1201 // 'POCOViewModel' suffix is recommended for the type of View Model
namespace Galvalia.ViewModels {
    /// <summary>
    /// The base class loads the ticket into Entity from the ctickets repository of the unit of
    /// work, and the second lambda picks cticketnumero as the text shown for that entity.
    /// </summary>
    public class reglementcticketdetViewModel : SingleObjectViewModel<cticket, long, Galvalia.departmentContextDataModel.IdepartmentContextUnitOfWork> {
        protected Galvalia.Model.departmentContext _context;
        /// <summary>
        /// Creates one departmentContext on the first read and reuses it for every list query after
        /// that, while save and delete open short-lived contexts of their own.
        /// </summary>
        protected Galvalia.Model.departmentContext mycontext { get => _context ?? (_context = new Galvalia.Model.departmentContext()); set => _context = value; }
        /// <summary>
        /// ViewModelSource.Create builds the DevExpress POCO subclass, which is why virtual auto
        /// properties such as TileEdit notify on change by themselves. Callers should use this
        /// method instead of the protected constructor.
        /// </summary>
        public static reglementcticketdetViewModel Create(IUnitOfWorkFactory<Galvalia.departmentContextDataModel.IdepartmentContextUnitOfWork> unitOfWorkFactory = null) {
            return ViewModelSource.Create(() => new reglementcticketdetViewModel(unitOfWorkFactory));
        }

        private bool _showProductsPanel = true;
        private bool _showinfocheque = true;
        private int _TabIndex;

        private bool _detenabled = true;

        /// <summary>
        /// True while no save is running. The save sets it to false for its duration, and
        /// SavereglementdetCanExecute refuses to run while it is false.
        /// </summary>
        private bool Busy = true;
        /// <summary>
        /// When no factory is passed, falls back to the default unit of work factory. The save
        /// command is wired to ExecuteSavereglementdet and is guarded by
        /// SavereglementdetCanExecute.
        /// </summary>
        protected reglementcticketdetViewModel(IUnitOfWorkFactory<Galvalia.departmentContextDataModel.IdepartmentContextUnitOfWork> unitOfWorkFactory = null) : base(unitOfWorkFactory ?? Galvalia.departmentContextDataModel.UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.ctickets, x => x.cticketnumero)
        {
            SavereglementdetCommand = new Common.RelayCommand(ExecuteSavereglementdet, SavereglementdetCanExecute);

            ShowProductsPanel = false;


            Detenabled = true;
            this.RaisePropertyChanged(vm => vm.ShowProductsPanel);
            this.RaisePropertyChanged(vm => vm.Detenabled);
            // Editing the date is allowed only when the current user lacks the notupdatereglement
            // right, so the value is the inverse of that flag.
            IUpdateDate = !mydbinit.CurrentUserdroit.notupdatereglement;
            this.RaisePropertyChanged(vm => vm.IUpdateDate);
        }

       
        /// <summary>
        /// Not virtual, so the POCO subclass does not notify when it changes, and the constructor
        /// raises its change by hand.
        /// </summary>
        public bool IUpdateDate { get; set; }

        [Command]
        public void OpenSearchPanel() {
            ShowProductsPanel = true;
            this.RaisePropertyChanged(vm => vm.ShowProductsPanel);
        }

        [Command]
        public void CloseSearchPanel() {
            ShowProductsPanel = false;
            this.RaisePropertyChanged(vm => vm.ShowProductsPanel);
        }

        /// <summary>
        /// A plain field-backed property that raises nothing on its own, so each command that sets
        /// it raises ShowProductsPanel itself afterwards.
        /// </summary>
        public bool ShowProductsPanel
        {
            get { return _showProductsPanel; }
            set { _showProductsPanel = value; }
        }

        public bool Showinfocheque
        {
            get { return _showinfocheque; }
            set { _showinfocheque = value; }
        }

        public int TabIndex
        {
            get { return _TabIndex; }
            set { _TabIndex = value; }
        }

        public bool Detenabled
        {
            get { return _detenabled; }
            set { _detenabled = value; }
        }

        #region

        void Inpc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        #endregion





        /// <summary>
        /// Holds the view's grid once Getgridreglementdet has received it. It stays null before
        /// then, which is why Addreglementdet checks it before clearing the selection.
        /// </summary>
        GridControl gridreglementdet;

        /// <summary>
        /// Receives the GridControl from the view, fills the list, starts a blank payment in add
        /// mode and clears the grid selection. Exceptions are swallowed, so a failure leaves the
        /// panel as it was.
        /// </summary>
        [Command]
        public void Getgridreglementdet(object obj)
        {
            try
            {
                if (obj != null)
                {
                    gridreglementdet = obj as GridControl;
                    remplir_gridreglementdet();
                    Selectedreglementdet = new creglement();
                    ISADD = true;
                    this.RaisePropertyChanged(vm => vm.ISADD);

                    gridreglementdet.UnselectAll();
                    // Assigning null here still resets the form even though
                    // remplir_gridreglementdet already set null, because the MyCurrentItem setter
                    // handles null before it tests for equality.
                    MyCurrentItem = null;

                }
            }
            catch (System.Exception ex)
            {

            }
        }



        int mymodeid;
        /// <summary>
        /// In add mode only, picking mode 1 sets the status to 2 and any other mode sets it to 1;
        /// when editing, the row's stored status is kept. Setting the same mode again returns
        /// early, so the status is not reapplied.
        /// </summary>
        public int Mymodeid
        {
            get => mymodeid;
            set
            {
                if (mymodeid == value)
                {
                    return;
                }

                mymodeid = value;
                this.RaisePropertyChanged(x => x.Mymodeid);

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


        int myagencebid;
        public int Myagencebid
        {
            get => myagencebid;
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

        int mystatusid;
        public int Mystatusid
        {
            get => mystatusid;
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

        modereglement selectedmode;
        /// <summary>
        /// Shows the cheque details only when the chosen mode's modereglementid is above 1: id 1
        /// hides them and id 2 shows them. A null choice leaves the flag unchanged.
        /// </summary>
        public modereglement Selectedmode
        {
            get => selectedmode;
            set
            {
                if (selectedmode == value)
                {
                    return;
                }

                selectedmode = value;
                this.RaisePropertyChanged(x => x.Selectedmode);
                if (value != null)
                {
                    _showinfocheque = value.modereglementid > 1;
                    this.RaisePropertyChanged(x => x.Showinfocheque);
                }


            }
        }

        statusreglement selectedstatus;
        public statusreglement Selectedstatus
        {
            get => selectedstatus;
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


        agenceb selectedagence;
        /// <summary>
        /// Unlike the other selection properties, this one raises its change notification even when
        /// the value is the same.
        /// </summary>
        public agenceb Selectedagence
        {
            get => selectedagence;
            set
            {
                if (selectedagence != value)
                {
                    selectedagence = value;
                }
                this.RaisePropertyChanged(x => x.Selectedagence);
            }
        }
        creglement myCurrentItem;
        /// <summary>
        /// Drives the edit form from the grid's current row.
        /// </summary>
        public creglement MyCurrentItem
        {
            get => myCurrentItem;
            set
            {
                // A null assignment always resets the form to a new blank payment in add mode,
                // with the ticket's netapayer as the proposed amount. The blank row's status is
                // set first, so if the blank row's mode differs from the current one, the Mymodeid
                // setter then overrides that status because ISADD is already true.
                if (value == null)
                {
                    Selectedreglementdet = new creglement();
                    ISADD = true;
                    Montantglobal = Entity.netapayer;
                    this.RaisePropertyChanged(x => x.Montantglobal);
                    this.RaisePropertyChanged(x => x.ISADD);
                    TileEdit = "Saisie Reglement:" + "Nouveau";
                    Mystatusid = Selectedreglementdet.statusreglementid;
                    this.RaisePropertyChanged(x => x.Mystatusid);
                    Mymodeid = Selectedreglementdet.modereglementid;
                    Myagencebid = Selectedreglementdet.agencebid;
                    this.RaisePropertyChanged(x => x.Mymodeid);
                    this.RaisePropertyChanged(x => x.Myagencebid);

                }
                if (myCurrentItem == value)
                {
                    return;
                }
                myCurrentItem = value;
                this.RaisePropertyChanged(x => x.MyCurrentItem);
                // ISADD is set to false before Mymodeid so that the mode setter leaves the row's
                // stored status alone. Mystatusid is then copied from the row as well.
                if (MyCurrentItem != null)
                {

                    // The form works on the very object held in the list, so any edit made in the
                    // form changes that row in place.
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

        protected void OnPropertyChanged(PropertyChangedEventArgs e) {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, e);
        }
        protected void OnPropertyChanged(string propertyName) {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler PropertyChanged;



        /// <summary>
        /// Holds the last payment list that was loaded; the getter and remplir_gridreglementdet
        /// both overwrite it.
        /// </summary>
        List<creglement> _LookUpreglementdets;

        /// <summary>
        /// Queries this ticket's payments with typeid 1 through GetfichesuivedetInfo, raises the
        /// list change, then clears the selection, which puts the form back into add mode. A failed
        /// query is swallowed and the previous list is kept.
        /// </summary>
        private void remplir_gridreglementdet()
        {
            try
            {
                _LookUpreglementdets = Galvalia.Model.creglement.GetfichesuivedetInfo( mycontext.creglements.Where(x => x.typeid == 1 && x.documentid == Entity.cticketid)).ToList();

                this.RaisePropertyChanged(x => x.LookUpreglementdets);
                MyCurrentItem = null;

            }
            catch (System.Exception ex)
            {

            }

        }

        /// <summary>
        /// Only opens the panel, because the form already holds the selected row through
        /// MyCurrentItem.
        /// </summary>
        [Command]
        public void Editreglementdet()
        {
            try
            {
                ShowProductsPanel = true;
                this.RaisePropertyChanged(vm => vm.ShowProductsPanel);

            }
            catch (System.Exception ex)
            {
                MessageBoxService.ShowMessage(ex.Message, string.Empty, MessageButton.OK, MessageIcon.Error);
            }

        }

        /// <summary>
        /// Clears the grid selection if the grid is known, then resets the form to a new payment
        /// through the null branch of MyCurrentItem, and opens the panel.
        /// </summary>
        [Command]
        public void Addreglementdet(object arr)
        {
            try
            {
                if (gridreglementdet != null)
                {
                    gridreglementdet.UnselectAll();
                }
                MyCurrentItem = null;
                ShowProductsPanel = true;
                this.RaisePropertyChanged(vm => vm.ShowProductsPanel);

            }
            catch (System.Exception ex)
            {
                MessageBoxService.ShowMessage(ex.Message, string.Empty, MessageButton.OK, MessageIcon.Error);
            }

        }


        /// <summary>
        /// Each read queries the database again, so each time the save checks the total, it sums
        /// the payments as stored at that moment. If the query throws, the last cached list is
        /// returned.
        /// </summary>
        public List<creglement> LookUpreglementdets
        {
            get
            {
                try
                {
                    _LookUpreglementdets = Galvalia.Model.creglement.GetfichesuivedetInfo(mycontext.creglements.Where(x => x.typeid == 1 && x.documentid == Entity.cticketid)).ToList(); ;
                }
                catch (System.Exception ex)
                {
                }
                return _LookUpreglementdets;
            }
            set
            {
                _LookUpreglementdets = value;
                this.RaisePropertyChanged(x => x.LookUpreglementdets);
            }
        }
        /// <summary>
        /// This is the payment the form binds to: a fresh creglement in add mode, or the selected
        /// list row when editing.
        /// </summary>
        creglement selectedreglementdet;
        public creglement Selectedreglementdet
        {
            get => selectedreglementdet;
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

        public virtual string TileEdit { get; set; }
        public virtual string Tilereglementdet { get; set; }
        /// <summary>
        /// Not virtual, so each assignment is followed by an explicit RaisePropertyChanged for
        /// ISADD.
        /// </summary>
        public bool ISADD { get; set; }
        public virtual bool ISADD2 { get; set; }


        public ICommand SavereglementdetCommand { get; set; }



        /// <summary>
        /// Reloads the lookup collections for agencies, modes and statuses through the base class,
        /// and swallows any error.
        /// </summary>
        [Command]
        public void Afficherreglementdet(object obj)
        {
            try
            {
                RefreshLookUpCollections(true);
            }

            catch (System.Exception ex)
            {

            }
        }

        /// <summary>
        /// The checks and database work run on a thread-pool thread after a 100 ms pause. isexec
        /// carries success back out, so after the await the list is reloaded and the parent
        /// refreshed only when the save completed.
        /// </summary>
        private async void ExecuteSavereglementdet(object o)
        {
            bool isexec = false;

            // Makes SavereglementdetCanExecute return false until the save finishes.
            Busy = false;
            await Task.Run(() =>
            {

                Thread.Sleep(100);
            try
            {
                // Existing payments cannot be edited by a user who holds the notupdatereglement
                // right. The early return leaves isexec false, so nothing is reloaded afterwards.
                if (!ISADD && mydbinit.CurrentUserdroit.notupdatereglement)
                {
                    Util.ShowOnUi("Modification non autorisé");
                    return;
                }
                if (ISADD)
                {

                    // The check sums the payments already stored for this ticket plus the amount
                    // being added. With a total of 100 and 80 already paid, a new payment of 50 is
                    // refused, because 130 is above 100.
                    if (LookUpreglementdets != null)
                       if(LookUpreglementdets.Sum(x => x.montant) + Montantglobal > Entity.totalttc)
                        {
                            MessageBox.Show("Montant non valide");
                            return;
                        }

                    // The new row takes its amounts from Montantglobal and its ids from the mode,
                    // status and agency properties. Its documentid and typeid of 1 match the list
                    // filter, so the row appears when the list is reloaded.
                    using (var context = new departmentContext())
                    {
                        {
                            context.creglements.Add(new creglement()
                            {
                                clientid  = Entity.clientid,
                                siteid = 100,
                                date = Selectedreglementdet.date,
                                echeance = Selectedreglementdet.echeance,
                                montant = Montantglobal,
                                montantnet = Montantglobal,
                                modereglementid = Mymodeid,
                                statusreglementid = Mystatusid,
                                numero = Selectedreglementdet.numero,
                                raisonreglement = Selectedreglementdet.raisonreglement,
                                agencereglement = Selectedreglementdet.agencereglement,
                                telreglement = Selectedreglementdet.telreglement,
                                observation = Selectedreglementdet.observation,
                                description = Selectedreglementdet.description,
                                documentid = Entity.cticketid,
                                typeid = 1,
                                agencebid = Myagencebid
                            });
                            context.SaveChanges();
                        }

                    }
                }
                else
                {

                    // The check replaces the stored row's old amount with Montantglobal, the
                    // amount the row is saved with. With a total of 100, other payments of 60 and
                    // a new amount of 50, the sum tested is 110 and the edit is refused.
                    if (LookUpreglementdets != null)
                        if (LookUpreglementdets.Where(x => !x.creglementid.Equals(Selectedreglementdet.creglementid)).Sum(x => x.montant) + Montantglobal > Entity.totalttc)
                        {
                            MessageBox.Show("Montant non valide");
                            return;
                        }


                    // Attaches the form's row to a fresh context and copies the chosen ids and the
                    // amount onto it. Marking the row Modified makes SaveChanges update all of its
                    // columns.
                    using (var context = new departmentContext())
                    {

                        context.creglements.Attach(Selectedreglementdet);
                        Selectedreglementdet.modereglementid = Mymodeid;
                        Selectedreglementdet.statusreglementid = Mystatusid;
                        Selectedreglementdet.agencebid = Myagencebid;
                        Selectedreglementdet.montant = Montantglobal;
                        Selectedreglementdet.montantnet = Montantglobal;

                        context.Entry(Selectedreglementdet).State = EntityState.Modified;
                        context.SaveChanges();
                    }
                }
                // Reached only when no check returned early and no exception was thrown.
                isexec = true;

            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            finally
            {
                    // Resets Busy on the worker thread as well, so the command becomes available
                    // again even when the save returns early.
                    Busy = true;
                }

            });
            // Set again after the await on the calling side, before the list is reloaded.
            Busy = true;
            if(isexec)
            { 
                remplir_gridreglementdet(); 
                // The parent ticket view model is reached through ISupportParentViewModel and told
                // to refresh once the payment list has been reloaded.
                ParentViewModel = ParentViewModel;
                (((ISupportParentViewModel)this).ParentViewModel as Galvalia.ViewModels.cticketViewModel).myrefresh();
            }
           
        }

        #region Montantglobal
        decimal montantglobal;
        /// <summary>
        /// This amount is written to both montant and montantnet when saving. It raises a change
        /// only when the value actually differs.
        /// </summary>
        public decimal Montantglobal
        {
            get => montantglobal;
            set
            {
                if (montantglobal != value)
                {
                    montantglobal = value;
                    this.RaisePropertyChanged(x => x.Montantglobal);
                }
            }
        }
        #endregion

        /// <summary>
        /// Disables saving when no form row exists, when the amount is zero or negative (so an
        /// amount of 0 blocks the save), or while a save is running.
        /// </summary>
        private bool SavereglementdetCanExecute(object o)
        {

            if (Selectedreglementdet == null || Montantglobal <= 0 || !Busy) return false;

            return true;
        }


        /// <summary>
        /// Reloads the payments, clears the grid selection and resets the form to add mode. Any
        /// error is shown in a message box.
        /// </summary>
        [Command]
        public void Refreshreglementdet(object arr)
        {
            try
            {
                remplir_gridreglementdet();
                gridreglementdet.UnselectAll();
                MyCurrentItem = null;

            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        /// <summary>
        /// Does nothing without a selected row. Otherwise it requires the deletereglementvente
        /// right and a Yes to the confirmation.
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
                if (DXMessageBox.Show("Confirmation", Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    return;
                }
                using (var context = new departmentContext())
                {
                    // Looks the row up again by its id in a fresh context and removes it only if
                    // it is still there, so a row that is already gone is skipped without an
                    // error.
                    long art = myCurrentItem.creglementid;
                    var users = context.creglements.Where(x => x.creglementid == art).FirstOrDefault();
                    if (users is not null)
                    {
                        context.creglements.Remove(users);
                        context.SaveChanges();

                    }
                }

                // Reloads the list and clears the selection, then refreshes the parent ticket view
                // model just as a save does.
                remplir_gridreglementdet();
                MyCurrentItem = null;
                ParentViewModel = ParentViewModel;
                (((ISupportParentViewModel)this).ParentViewModel as Galvalia.ViewModels.cticketViewModel).myrefresh();

            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }




        #region  agenceb

        /// <summary>
        /// Supplies the agencebs collection from the unit of work for the agency picker.
        /// </summary>
        public DevExpress.Mvvm.ViewModel.IEntitiesViewModel<agenceb> Lookupagences
        {
            get
            {
                return GetLookUpEntitiesViewModel(x => x.Lookupagences, x => x.agencebs);
            }
        }
        #endregion

        #region  modereglement

        /// <summary>
        /// Supplies the modereglements collection, whose chosen item drives Showinfocheque through
        /// Selectedmode.
        /// </summary>
        public DevExpress.Mvvm.ViewModel.IEntitiesViewModel<modereglement> Lookupmode
        {
            get
            {
                return GetLookUpEntitiesViewModel(x => x.Lookupmode, x => x.modereglements);
            }
        }
        #endregion

        #region  statusreglement

        /// <summary>
        /// Supplies the statusreglements collection for the status picker.
        /// </summary>
        public DevExpress.Mvvm.ViewModel.IEntitiesViewModel<statusreglement> Lookupstatus
        {
            get
            {
                return GetLookUpEntitiesViewModel(x => x.Lookupstatus, x => x.statusreglements);
            }
        }
        #endregion

        #region ParentViewModel

        cticketViewModel ParentViewModel;


        #endregion





    }

}
