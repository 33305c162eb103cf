/*
 * Runs the payment screen for one cticket. ViewLoaded takes the ticket from
 * caisseViewModel.DefaultCaisse when modereglementid is 0. It then loads the ticket's client and
 * the payments already recorded, and primes MyMontant with netapayer. SelectedModeReglement picks
 * a mode and status. For modes that need no extra details it saves at once through
 * ExecuteSavereglementdet, which checks rights and amounts, writes a creglement, its creglementdet
 * and any cavoir or bonachat remainder in one transaction, then reloads the ticket. A fully paid
 * ticket is printed according to settings, reported to the till, and the view is closed. Lookups
 * share the lazy mycontext, while writes use short-lived contexts.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using Galvalia.Common;
using Microsoft.EntityFrameworkCore;
using System;
using System.IO;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using System.Windows;
using System.Windows.Input;
using System.Diagnostics;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Windows.Controls;
using DevExpress.Data.Helpers;
using System.Data;
using System.Security.Policy;
using EntityState = Microsoft.EntityFrameworkCore.EntityState;

namespace Galvalia.ViewModels
{
    /// <summary>
    /// This is a POCO view model class.
    /// You can use the code snippets to add DevExpress.Mvvm.POCO properties (type propm + Tab) and commands (type cmd + Tab),
    /// or drag the PropertyChangedCommand control onto the design surface for a quick test drive.
    /// See http://msdn.microsoft.com/en-us/library/dn630322.aspx for more details about POCO and http://documentation.devexpress.com/#WPF/CustomDocument15253 for DXCommands.
    /// </summary>
    public class creglementcaisseViewModel : SingleObjectViewModel<cticket, long, departmentContextDataModel.IdepartmentContextUnitOfWork>
    {
        private readonly ISplashScreenService _waitIndicatorService;
        /// <summary>
        /// Backing field of mycontext. It is created on first read and then kept, so every lookup
        /// on this screen reads through the same context instance.
        /// </summary>
        Model.departmentContext _context;

        /// <summary>
        /// Creates a new instance of the view model.
        /// </summary>
        /// <param name="unitOfWorkFactory">The unit of work factory.</param>
        /// <param name="parametre">The init parameter.</param>
        /// <param name="docid">The document id.</param>
        public static creglementcaisseViewModel Create(IUnitOfWorkFactory<departmentContextDataModel.IdepartmentContextUnitOfWork> unitOfWorkFactory = null,
            ViewModelInitInfo parametre = null, string docid = null)
        {
            // ViewModelSource.Create builds the DevExpress POCO proxy. The proxy supplies change
            // notification for the virtual properties (IsBusy, IsAccompte, CurrentMode, TileEdit
            // and others) and turns the [Command] methods into commands, which constructing the
            // class with new would not do.
            return ViewModelSource.Create(() => new creglementcaisseViewModel(unitOfWorkFactory, parametre, docid));
        }

        protected Model.departmentContext mycontext
        {
            get
            {
                // The first access constructs a departmentContext and later accesses reuse it.
                // Assigning null through the setter makes the next read build a fresh one.
                return _context ?? (_context = new Model.departmentContext());
            }
            set { _context = value; }
        }

      
        private string _mytitle;
        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        public string Mytitle
        {
            get
            {
                return _mytitle;
            }
            set
            {
                // The setter only stores the value and raises nothing, so callers such as
                // ViewLoaded and Getgridreglementdet raise the Mytitle change themselves.
                if ((_mytitle == value))
                {
                    return;
                }
                _mytitle = value;
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is busy.
        /// </summary>
        public virtual bool IsBusy { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is accompte.
        /// </summary>
        public virtual bool IsAccompte { get; set; }

        /// <summary>
        /// Starting height for the mode buttons area. ViewLoaded replaces it with a height derived
        /// from the number of modes.
        /// </summary>
        private decimal _myheight = 300;
        bool _showProductsPanel = true;
        bool _detenabled = true;
        bool _Isclient = true;
        bool _isfirst = true;
        /// <summary>
        /// Busy is false while ExecuteSavereglementdet runs, which makes SavereglementdetCanExecute
        /// refuse the save command. It is separate from the bound IsBusy flag.
        /// </summary>
        bool Busy = true;
        /// <summary>
        /// The base class receives the ctickets collection and the cticketnumero selector. When no
        /// factory is passed, the shared departmentContextDataModel factory is used.
        /// </summary>
        protected creglementcaisseViewModel(IUnitOfWorkFactory<departmentContextDataModel.IdepartmentContextUnitOfWork> unitOfWorkFactory = null,
            ViewModelInitInfo parametre = null, string docid =null) : base(unitOfWorkFactory ?? departmentContextDataModel.UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.ctickets, x => x.cticketnumero)

        {
            // The init info goes to OnParameterChanged before the commands and flags below are
            // set. Docid keeps the optional document id passed to Create.
            OnParameterChanged(parametre);
            Docid = docid;
           
            // Savereglementdet is wired as a RelayCommand rather than through [Command], so its
            // enabled state comes from SavereglementdetCanExecute.
            SavereglementdetCommand = new RelayCommand(ExecuteSavereglementdet, SavereglementdetCanExecute);
            // ShowProductsPanel and Detenabled have plain setters, hence the explicit
            // RaisePropertyChanged calls. IsBusy starts true and stays so until ViewLoaded
            // finishes or fails.
            ShowProductsPanel = false;
            Detenabled = true;
            this.RaisePropertyChanged(vm => vm.ShowProductsPanel);
            this.RaisePropertyChanged(vm => vm.Detenabled);
            IsBusy = true;
            this.RaisePropertyChanged(vm => vm.IsBusy);


        }

        #region Commands
        [Command]
        public void OpenSearchPanel()
        {
            ShowProductsPanel = true;
            this.RaisePropertyChanged(vm => vm.ShowProductsPanel);
        }
        [Command]
        public void CloseSearchPanel()
        {
            try
            {
               
                // A modereglementid of 0 means the ticket came from the till. In that case the
                // till is told the payment was cancelled before the view closes; other values
                // close the view without that call.
                if (modereglementid == 0)
                {
                    caisseViewModel.DefaultCaisse.RefreshCaisse("CancledReglement");

                }
                mycreglement.Close();
                   


            }
            catch (Exception ex)
            {
                // A failure while refreshing the till or closing the view is shown in a message
                // box instead of leaving the command.
                DXMessageBox.Show( "Erreur", ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion
        /// <summary>
        /// Gets or sets the myheight items control.
        /// </summary>
        /// <value>The height of the myheight items control.</value>
        public decimal MyheightItemsControl
        {
            get { return _myheight; }
            set
            {
                _myheight = value;
            }
        }

        bool AllowPrint { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [show products panel].
        /// </summary>
        public bool ShowProductsPanel
        {
            // Like the Showinfo flags, Detenabled and TabIndex, this setter raises no
            // notification; each caller follows the assignment with RaisePropertyChanged.
            get
            {
                return _showProductsPanel;
            }
            set
            {
                _showProductsPanel = value;

            }
        }

        /// <summary>
        /// The four Showinfo flags choose which detail panel is visible. The Selectedmode setter
        /// writes their fields directly and then raises all four together.
        /// </summary>
        bool _showinfocheque = false;
        /// <summary>
        /// Gets or sets a value indicating whether [showinfocheque].
        /// </summary>
        public bool Showinfocheque
        {
            get
            {
                return _showinfocheque;
            }
            set
            {
                _showinfocheque = value;

            }
        }
        bool _showinfoavoir = false;
        /// <summary>
        /// Gets or sets a value indicating whether [showinfoavoir].
        /// </summary>
        public bool Showinfoavoir
        {
            get
            {
                return _showinfoavoir;
            }
            set
            {
                _showinfoavoir = value;

            }
        }
        bool _showinfobonachat = false;
        /// <summary>
        /// Gets or sets a value indicating whether [showinfobonachat].
        /// </summary>
        public bool Showinfobonachat
        {
            get
            {
                return _showinfobonachat;
            }
            set
            {
                _showinfobonachat = value;

            }
        }
        bool _showinfoticketresto = false;
        /// <summary>
        /// Gets or sets a value indicating whether [showinfoticketresto].
        /// </summary>
        public bool Showinfoticketresto
        {
            get
            {
                return _showinfoticketresto;
            }
            set
            {
                _showinfoticketresto = value;

            }
        }
        int _TabIndex = 0;
        /// <summary>
        /// Gets or sets the index of the tab.
        /// </summary>
        /// <value>The index of the tab.</value>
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
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="creglementcaisseViewModel"/> is detenabled.
        /// </summary>
        /// <value><c>true</c> if detenabled; otherwise, <c>false</c>.</value>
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
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="creglementcaisseViewModel"/> is isclient.
        /// </summary>
        /// <value><c>true</c> if isclient; otherwise, <c>false</c>.</value>
        public bool Isclient
        {
            get
            {
                return _Isclient;
            }
            set
            {
                _Isclient = value;
                // Isclient is the one flag here whose setter notifies by itself. ViewLoaded sets
                // it false for a client flagged isventecomptoir.
                this.RaisePropertyChanged(x => x.Isclient);

            }
        }
        private void Inpc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

        }
        /// <summary>
        /// Gets or sets the modereglementid.
        /// </summary>
        /// <value>The modereglementid.</value>
        public int modereglementid { get; set; }
        /// <summary>
        /// ViewLoaded receives the view itself as its parameter and copies the view's
        /// modereglementid. When that is 0 the ticket is taken from the till's CurrentCtickt;
        /// otherwise Entity keeps its current value. The remaining steps build the screen state in
        /// the order later code relies on.
        /// </summary>
        [Command]
        /// <summary>
        /// Views the loaded.
        /// </summary>
        /// <param name="obj">The obj.</param>
        public void ViewLoaded(Object obj)
        {
            try
            {
                if (obj != null)
                {
                    mycreglement = obj as Views.creglementcaisseView;
                    if (mycreglement != null)
                    {
                        modereglementid = mycreglement.modereglementid;

                    }
                    if (modereglementid == 0)
                    {
                        Entity = caisseViewModel.DefaultCaisse.CurrentCtickt;
                    }
                    this.RaisePropertyChanged(x => x.Entity);

                    // The client is read untracked by the ticket's clientid. If no client matches,
                    // Selectedclient is null, the next line throws, and the catch below only
                    // clears IsBusy.
                    Selectedclient = Model.client.GetclientInfo(mycontext.clients.AsNoTracking().Where(x => x.clientid == Entity.clientid), false).FirstOrDefault();
                    this.RaisePropertyChanged(x => x.Selectedclient);
                    Isclient = !Selectedclient.isventecomptoir;
                    // remplir_gridreglementdet fills the payment list and sets MyMontant. The new
                    // creglement and the null MyCurrentItem that follow put the form into add
                    // mode.
                    remplir_gridreglementdet();
                    Selectedreglementdet = new Model.creglement();
                    ISADD = true;
                    this.RaisePropertyChanged(vm => vm.ISADD);
                    MyCurrentItem = null;
                    // Mode 1 is the default selection, the same mode that ExecuteSavereglementdet
                    // and the cancel commands return to.
                    Selectedmode = mycontext.modereglements.Where(x => x.modereglementid == 1).FirstOrDefault();
                    this.RaisePropertyChanged(x => x.Selectedmode);
                    // MyMontant's setter recomputes MyRendu and writes the amount into
                    // Selectedreglementdet.montant, so it must run after Selectedreglementdet has
                    // been replaced.
                    MyMontant = Entity.netapayer;
                    this.RaisePropertyChanged(x => x.MyMontant);
                    Mytitle = "Ticket N° " + Entity.cticketnumero.ToString();
                    this.RaisePropertyChanged(x => x.Mytitle);
                    // The arithmetic is done in int before conversion to decimal: with 5 modes the
                    // area is 5 * 100 / 2 = 250, and with 3 modes it is 150. Reading Lookupmode
                    // runs a fresh query.
                    MyheightItemsControl = Lookupmode.Count * 100 / 2;
                    this.RaisePropertyChanged(x => x.MyheightItemsControl);
                    IsBusy = false;

                    this.RaisePropertyChanged(vm => vm.IsBusy);


                }


            }
            catch (Exception exp)
            {

                // Errors during loading are not shown. Only the busy indicator is cleared, so the
                // screen still becomes usable.
                IsBusy = false;
                this.RaisePropertyChanged(vm => vm.IsBusy);



            }
            finally
            {
 
                // Focus goes back to the amount editor whether loading succeeded or not.
                // myspinedit is only set once GetSpin has run.
                if (myspinedit != null)
                    myspinedit.Focus();
            }


        }
        protected FastReport.Report CurrentReport { get { return m_FReport; } }
        FastReport.Report m_FReport;
        
        /// <summary>
        /// Previews the loaded.
        /// </summary>
        /// <param name="obj">The obj.</param>
        [Command]
        public void PreviewLoaded(Object obj)
        {
            try
            {
                if (obj != null)
                {

                    // Keeps the FastReport preview control handed over by the view and moves focus
                    // back to the amount editor. _isfirst is cleared even when no control was
                    // passed.
                    _myreviewcontrol = obj as FastReport.Preview.PreviewControl;
                    if (myspinedit != null)
                        myspinedit.Focus();


                }
                _isfirst = false;

            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);


            }


            return;




        }

        FastReport.Preview.PreviewControl _myreviewcontrol = null;
        System.Windows.Controls.Button selectedUI;
        /// <summary>
        /// Selecteds the mode reglement.
        /// </summary>
        /// <param name="selecteditem">The selecteditem.</param>
        [Command]
        public void SelectedModeReglement(object selecteditem)
        {

            // The mode id arrives as the parameter's ToString text and is parsed. A non-numeric
            // value raises FormatException, which the catch below shows.
            try
            {
                if (selecteditem != null)
                {

                    // Myreduction is cleared for every new mode, so a ticket-resto reduction from
                    // an earlier attempt is not carried into the next save.
                    Myreduction = 0;
                    int modeid = Int32.Parse(selecteditem.ToString());

                    Selectedmode = Lookupmode.Where(x => x.modereglementid == modeid).FirstOrDefault();
                    // Modes other than 2, 3, 9, 10 and 6 need no extra details. They take status 2
                    // and, when an amount is present, are saved immediately, so one tap records
                    // the payment: mode 1 with MyMontant 50 saves 50 at once.
                    if (Selectedmode.modereglementid != 2 && Selectedmode.modereglementid != 3 && Selectedmode.modereglementid != 9 && Selectedmode.modereglementid != 10 && Selectedmode.modereglementid != 6)
                    {
                        Selectedstatus = Lookupstatus.Where(x => x.statusreglementid == 2).FirstOrDefault();
                        if (MyMontant > 0)
                            ExecuteSavereglementdet(null);
                    }
                    else
                    {
                        // Mode 6 also takes status 2 but waits for quantity and unit value in its
                        // panel. Modes 2, 3, 9 and 10 take status 1 and wait for the details of
                        // their panel before a save is triggered.
                        if (Selectedmode.modereglementid == 6)
                        {
                            Selectedstatus = Lookupstatus.Where(x => x.statusreglementid == 2).FirstOrDefault();

                        }


                        else
                        {
                            Selectedstatus = Lookupstatus.Where(x => x.statusreglementid == 1).FirstOrDefault();

                        }




                    }
                    this.RaisePropertyChanged(x => x.Selectedstatus);
                    if (myspinedit != null)
                        myspinedit.Focus();
                }


            }
            catch (Exception exp)
            {
                DXMessageBox.Show("Erreur", exp.Message, MessageBoxButton.OK, MessageBoxImage.Error);


            }


        }
        #region Command MyRefresh
        /// <summary>
        /// Showkeybords this instance.
        /// </summary>
        [Command]
        public void showkeybord()
        {
            try
            {
				// Starts the Windows on-screen keyboard. A failure to start it is ignored.
				Process.Start("osk.exe");
                return;
            }
            catch (Exception ex)
            {

               
            }
            finally
            {


            }
        }
        DevExpress.Xpf.Grid.GridControl gridreglementdet;
        /// <summary>
        /// Getgridreglementdets the specified object.
        /// </summary>
        /// <param name="obj">The obj.</param>
        [Command]
        public void Getgridreglementdet(object obj)
        {
            try
            {
                // Once the grid control arrives, this repeats ViewLoaded's reset of the list,
                // form, amount and title. It expects Entity to be set already and ignores any
                // error.
                if (obj != null)
                {
                    gridreglementdet = obj as DevExpress.Xpf.Grid.GridControl;

                    remplir_gridreglementdet();
                    Selectedreglementdet = new Model.creglement();
                    ISADD = true;
                    this.RaisePropertyChanged(vm => vm.ISADD);
                    MyCurrentItem = null;
                    MyMontant = Entity.netapayer;
                    this.RaisePropertyChanged(x => x.MyMontant);
                    Mytitle = "Ticket N° " + Entity.cticketnumero.ToString();
                    this.RaisePropertyChanged(x => x.Mytitle);
                    if (myspinedit != null)
                        myspinedit.Focus();
                }


            }
            catch (Exception exp)
            {

            }


        }
        #endregion
        /// <summary>
        /// The current mode
        /// </summary>
        public virtual string CurrentMode { get; set; }
        /// <summary>
        /// Backing field of Selectedmode. SelectedModeReglement, the cancel commands and the
        /// post-save reset all assign through the property, so the panel flags follow the mode.
        /// </summary>
        modereglement selectedmode;
        /// <summary>
        /// Gets or sets the selectedmode.
        /// </summary>
        /// <value>The selectedmode.</value>
        public Galvalia.Model.modereglement Selectedmode
        {
            get
            {
                return selectedmode;
            }
            set
            {
                // Assigning the same instance again returns early, so the flags and CurrentMode
                // are only refreshed on a real change.
                if (selectedmode == value)
                {
                    return;
                }
                selectedmode = value;
                if (value != null)
                {
                    // Modes 2 and 3 both open the cheque panel, mode 9 the cavoir panel, mode 10
                    // the bonachat panel and mode 6 the ticket-resto panel. The fields are written
                    // directly and all four are notified together below.
                    if (value.modereglementid == 2 || value.modereglementid == 3)
                    {
                        _showinfocheque = true;
                        _showinfoavoir = false;
                        _showinfobonachat = false;
                        _showinfoticketresto = false;
                    }
                    else if (value.modereglementid == 9)
                    {
                        _showinfocheque = false;
                        _showinfoavoir = true;
                        _showinfoticketresto = false;
                        _showinfobonachat = false;
                        // Raising LookupAvoir makes the bound list re-query the client's open
                        // cavoirs each time mode 9 is chosen. Mode 10 does the same with
                        // LookupBonachat.
                        this.RaisePropertyChanged(x => x.LookupAvoir);
                    }
                    else if (value.modereglementid == 10)
                    {
                        _showinfocheque = false;
                        _showinfoavoir = false;
                        _showinfoticketresto = false;
                        _showinfobonachat = true;
                        this.RaisePropertyChanged(x => x.LookupBonachat);
                    }
                    else if (value.modereglementid == 6)
                    {
                        _showinfocheque = false;
                        _showinfoavoir = false;
                        _showinfobonachat = false;
                        _showinfoticketresto = true;

                    }
                    else
                    {
                        // Any other mode hides the cheque, cavoir and bonachat panels. The
                        // ticket-resto flag is left as it is; CancelInfoticketresto and
                        // ExecuteTicketresto are what clear it.
                        _showinfocheque = false;
                        _showinfoavoir = false;
                        _showinfobonachat = false;


                    }
                    this.RaisePropertyChanged(x => x.Showinfocheque);
                    this.RaisePropertyChanged(x => x.Showinfoavoir);
                    this.RaisePropertyChanged(x => x.Showinfoticketresto);
                    this.RaisePropertyChanged(x => x.Showinfobonachat);
                    CurrentMode = value.libelle;
                    this.RaisePropertyChanged(x => x.CurrentMode);



                }
                // Selectedmode is announced even when the new value is null; the flags and
                // CurrentMode are then left unchanged.
                this.RaisePropertyChanged(x => x.Selectedmode);




            }

        }
        /// <summary>
        /// Cancels the infosheque.
        /// </summary>
        [Command]
        public void CancelInfosheque()
        {
            try
            {
                // Hides the cheque panel, returns to mode 1 and blanks the cheque detail fields of
                // the pending row. Exceptions are rethrown to the caller.
                Showinfocheque = false;
                this.RaisePropertyChanged(x => x.Showinfocheque);
                Selectedmode = mycontext.modereglements.Where(x => x.modereglementid == 1).FirstOrDefault();
                this.RaisePropertyChanged(x => x.Selectedmode);

                // Only the cheque detail fields are cleared; the amount and echeance on
                // Selectedreglementdet stay as typed.
                Selectedreglementdet.numero = null;
                Selectedreglementdet.agencereglement = null;
                Selectedreglementdet.raisonreglement = null;
                Selectedreglementdet.cin = null;
                Selectedreglementdet.telreglement = null;
                Selectedreglementdet.observation = null;
                this.RaisePropertyChanged(x => x.Selectedreglementdet);
            }
            catch (Exception exp)
            {

                throw;


            }

        }
        /// <summary>
        /// Cancels the infoticketresto.
        /// </summary>
        [Command]
        public void CancelInfoticketresto()
        {
            try
            {
                // Hides the ticket-resto panel and returns to mode 1. The quantity and unit value
                // keep their values until ExecuteTicketresto zeroes them.
                Showinfoticketresto = false;
                this.RaisePropertyChanged(x => x.Showinfoticketresto);
                Selectedmode = mycontext.modereglements.Where(x => x.modereglementid == 1).FirstOrDefault();
                this.RaisePropertyChanged(x => x.Selectedmode);
                if (myspinedit != null)
                    myspinedit.Focus();
            }
            catch (Exception exp)
            {

                throw;


            }

        }
        public Model.statusreglement Selectedstatus
        {
            get
            {
                return selectedstatus;
            }
            set
            {
                // An equal value returns before notifying. Selectedagence, in contrast, notifies
                // on every assignment.
                if (selectedstatus == value)
                {
                    return;
                }
                selectedstatus = value;
                this.RaisePropertyChanged(x => x.Selectedstatus);


            }

        }
        public Model.agenceb Selectedagence
        {
            get
            {
                return selectedagence;


            }
            set
            {
                if (selectedagence != value)
                {
                    selectedagence = value;
                }
                this.RaisePropertyChanged(x => x.Selectedagence);


            }

        }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is last accompte.
        /// </summary>
        public bool IsLastAccompte { get; set; }
       
        /// <summary>
        /// Gets or sets my current item.
        /// </summary>
        /// <value>My current item.</value>
        public Model.creglement MyCurrentItem
        {
            get
            {
                return myCurrentItem;
            }
            set
            {
                // A null assignment always starts a fresh pending creglement and add mode, even
                // when the current item is already null. remplir_gridreglementdet and the commands
                // rely on this to reset the form.
                if (value == null)
                {
                    Selectedreglementdet = new creglement();
                    ISADD = true;
                    this.RaisePropertyChanged(vm => vm.ISADD);
                    TileEdit = "Reglement Ticket N°:" + Entity.cticketnumero.ToString();
                }
                // Only after that null handling does an unchanged value stop here.
                if (myCurrentItem == value)
                {
                    return;
                }
                myCurrentItem = value;
                this.RaisePropertyChanged(x => x.MyCurrentItem);
                if (MyCurrentItem != null)
                {


                    // Selecting a grid row makes that same object the edit target. Edits,
                    // including the montant written by MyMontant's setter, therefore change the
                    // row object held in LookUpreglementdets.
                    Selectedreglementdet = myCurrentItem;
                    ISADD = false;
                    this.RaisePropertyChanged(vm => vm.ISADD);

                    TileEdit = "Détails reglement:" + Selectedreglementdet.creglementid.ToString() + "";


                }



            }

        }
        /// <summary>
        /// Change amount shown to the cashier. MyMontant's setter sets it, and after a save that
        /// clears the ticket ExecuteSavereglementdet recomputes it from the balance captured before
        /// the save.
        /// </summary>
        decimal _myrendu = 0;
        /// <summary>
        /// Gets or sets my rendu.
        /// </summary>
        /// <value>My rendu.</value>
        public decimal MyRendu
        {
            get { return _myrendu; }
            set
            {
                _myrendu = value;
                this.RaisePropertyChanged(x => x.MyRendu);


            }

        }
        /// <summary>
        /// Amount received. It is set to MyMontant after a successful save and passed with MyRendu
        /// to the till or to RenduPanel.
        /// </summary>
        decimal _myrecu = 0;
        /// <summary>
        /// Gets or sets my recu.
        /// </summary>
        /// <value>My recu.</value>
        public decimal MyRecu
        {
            get { return _myrecu; }
            set
            {
                _myrecu = value;
                this.RaisePropertyChanged(x => x.MyRecu);


            }

        }
        /// <summary>
        /// The myreduction
        /// </summary>
        public decimal Myreduction;
        /// <summary>
        /// MyMontant is the amount typed for the next payment, and its setter drives the change and
        /// the pending row's amount. With netapayer 50 and 70 typed, MyRendu = 50 - 70 = -20 and
        /// Selectedreglementdet.montant = 70 + (-20) = 50. With 30 typed, MyRendu is 0 and montant
        /// is 30.
        /// </summary>
        decimal _mymontant;
        /// <summary>
        /// Gets or sets my montant.
        /// </summary>
        /// <value>My montant.</value>
        public decimal MyMontant
        {
            get { return _mymontant; }
            set
            {
                _mymontant = value;
                this.RaisePropertyChanged(x => x.MyMontant);
                // The change logic needs the ticket. Without Entity only the notification and the
                // focus step run.
                if (Entity != null)
                {
                    if (MyMontant > Entity.netapayer)
                    {
                        MyRendu = Entity.netapayer - MyMontant;
                    }
                    else
                    {
                        MyRendu = 0;
                    }
                    this.RaisePropertyChanged(x => x.MyRendu);
                    // Adding the negative MyRendu caps the pending row's montant at netapayer, so
                    // an overpayment records only what the ticket owes.
                    Selectedreglementdet.montant = MyMontant + MyRendu;

                    // IsAccompte is raised when the ticket still owes something, already has an
                    // acompte, and modevalidationvente is 0. Only remplir_gridreglementdet
                    // switches it off again, and only when no payments are listed.
                    if (Entity.netapayer > 0 && Entity.acompte > 0 && mydbinit.modevalidationvente == 0)
                    {
                        IsAccompte = true;
                        this.RaisePropertyChanged(x => x.IsAccompte);

                    }



                }
                // Focus returns to the amount editor except while the ticket-resto panel is open.
                if (myspinedit != null && !Showinfoticketresto)
                    myspinedit.Focus();

            }

        }
        decimal myqte_ticketresto;
        /// <summary>
        /// Gets or sets the myqte_ticketresto.
        /// </summary>
        /// <value>The myqte_ticketresto.</value>
        public decimal Myqte_ticketresto
        {
            get { return myqte_ticketresto; }
            set
            {
                if (myqte_ticketresto!= value)
                {
                    myqte_ticketresto = value;
                }
                this.RaisePropertyChanged(x => x.Myqte_ticketresto);
                // In mode 6 the amount is quantity times unit value, so 4 tickets of 2.5 give
                // MyMontant 10. In other modes the quantity is only stored. Selectedmode must be
                // set before this setter runs.
                if (Selectedmode.modereglementid == 6)
                {
                    MyMontant = myqte_ticketresto * MymontantU_ticketresto;
                    this.RaisePropertyChanged(x => x.MyMontant);
                }


            }

        }
        decimal mymontantU_ticketresto;
        /// <summary>
        /// Gets or sets the mymontant u_ticketresto.
        /// </summary>
        /// <value>The mymontant u_ticketresto.</value>
        public decimal MymontantU_ticketresto
        {
            get { return mymontantU_ticketresto; }
            set
            {
                if (mymontantU_ticketresto != value)
                {
                    mymontantU_ticketresto = value;
                }
                this.RaisePropertyChanged(x => x.MymontantU_ticketresto);
                // This repeats the quantity setter's recomputation, so the order in which the two
                // fields are filled does not change the result.
                if (Selectedmode.modereglementid == 6)
                {

                    MyMontant = myqte_ticketresto * MymontantU_ticketresto;
                    this.RaisePropertyChanged(x => x.MyMontant);
                }




            }

        }
        /// <summary>
        /// Validers the accompteclt.
        /// </summary>
        [Command]
        public void ValiderAccompteclt(Object code)
        {
            // Leaves the rest of the ticket on the client's account. It does nothing unless
            // netapayer is positive. code is the rights code checked by verifdroitcaisse, and the
            // method returns silently when that check refuses.
            try
            {
                if (Entity.netapayer > 0)
                {
                    if (!mydbinit.verifdroitcaisse(code.ToString()))
                    {
                        return;
                    }
                    MyRendu = 0;
                    // The client is re-read through mycontext. A client not named "Passager" and
                    // not flagged isventecomptoir can carry the balance directly.
                    var myclt = mycontext.clients.Where(x => x.clientid == Entity.clientid).FirstOrDefault();
                    if (myclt.nom != "Passager" && myclt.isventecomptoir != true)
                    {
                        if (DXMessageBox.Show("Confirmez l'impression", "Voulez vous imprimer ce ticket ?", MessageBoxButton.YesNo,
            MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {


                            // Printing is optional; the till refresh (only when opened from the
                            // till) and the closing of the view follow either way.
                            mycalcul.PrintMyTicketCaisse(Entity, true, false, 2);

                        }
                        if (modereglementid == 0)
                        {
                            caisseViewModel.DefaultCaisse.RefreshCaisse("ISaccompteclient");


                        }


                        mycreglement.Close();


                    }
                    else
                    {
                        // For the "Passager" client or an isventecomptoir client the balance
                        // cannot stay on account. The cashier is offered the client search dialog,
                        // which binds to this view model and sets Selectedclient.
                        if (DXMessageBox.Show("Acompte impossible pour passager", "Veuillez choisir  un client ", MessageBoxButton.YesNo,
           MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            Views.Caisse.SearshClientView sc = new Views.Caisse.SearshClientView();
                            sc.DataContext = this;
                            bool? dlgres = sc.ShowDialog();
                            if (dlgres.HasValue == true && dlgres.Value == true && Selectedclient != null)
                            {

                                using (var context = new departmentContext())
                                {
                                    try

                                    {
                                        // Only the client and cash journal of the ticket change
                                        // here. If the save fails it is rolled back and the
                                        // error is reported.
                                        context.Database.BeginTransaction();
                                        Entity.clientid = Selectedclient.clientid;
                                        Entity.client = Selectedclient;
                                        Entity.journalcaisseid = mydbinit.CurrentJournalCaisse.journalcaisseid;

                                        // Entity is attached to a fresh context and marked
                                        // Modified, so every column of the ticket is written, not
                                        // only clientid, client and journalcaisseid.
                                        context.ctickets.Attach(Entity);
                                        context.Entry(Entity).State = EntityState.Modified;
                                        context.SaveChanges();
                                        context.Database.CommitTransaction();

                                    }
                                    catch (Exception exx)
                                    {


                                        context.Database.RollbackTransaction();
                                        throw;
                                    }
                                }

                                if (DXMessageBox.Show("Confirmez l'impression", "Voulez vous imprimer ce ticket ?", MessageBoxButton.YesNo,
            MessageBoxImage.Question) == MessageBoxResult.Yes)
                                {
                                    mycalcul.PrintMyTicketCaisse(Entity, true, false, 2);


                                }
                                // After the new client is saved, open_cash is called, the till is
                                // refreshed when the screen was opened from it, and the view
                                // closes. A cancelled dialog or no selected client changes
                                // nothing.
                                mydbinit.open_cash();
                                if (modereglementid == 0)
                                {
                                    caisseViewModel.DefaultCaisse.RefreshCaisse("ISaccompteclient");
                                }

                                mycreglement.Close();
                            }
                        }

                    }
                }
            }
            catch (Exception exp)
            {
                // Errors, including a rethrown save failure, end here as a message box and the
                // view stays open.
                DXMessageBox.Show("Erreur", exp.Message, MessageBoxButton.OK, MessageBoxImage.Error);


            }




        }
        /// <summary>
        /// Gets the spin.
        /// </summary>
        /// <param name="obj">The obj.</param>
        [Command]
        public void GetSpin(DevExpress.Xpf.Editors.SpinEdit obj)
        {
            try

            {
                // Stores the amount editor used by every later focus call and focuses it through
                // Util.FocusThatWorks. A null editor leaves the previous one in place.
                if (obj == null)
                {
                    return;
                }
                myspinedit = obj;
                Util.FocusThatWorks(myspinedit);

            }
            catch (Exception exp)
            {
                DXMessageBox.Show("Erreur", exp.Message, MessageBoxButton.OK, MessageBoxImage.Error);


            }
        }
        private void Myspinedit_ValueChanged(object sender, DevExpress.Xpf.Editors.CalculatorValueChangedEventArgs e)
        {

        }
        /// <summary>
        /// Amount editor set by GetSpin. Most commands move focus back to it when they finish.
        /// </summary>
        DevExpress.Xpf.Editors.SpinEdit myspinedit;
        #region INotifyPropertyChanged Members
        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the <see cref="E:PropertyChanged"/> event.
        /// </summary>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // Copying the delegate first means a handler removed between the null test and the
            // call cannot cause a NullReferenceException.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Raises the <see cref="E:PropertyChanged"/> event.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected void OnPropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        #endregion
        #region Methodes
        /// <summary>
        /// Remplirs the gridreglementdet.
        /// </summary>
        public void remplir_gridreglementdet()
        {

            try
            {
                // The payment list for the ticket is built from two sources. First come the
                // creglement rows with typeid 1 whose documentid is this ticket.
                var myfiches = Galvalia.Model.creglement.GetfichesuivedetInfo(mycontext.creglements.AsNoTracking().Where(x => x.typeid == 1 && x.documentid == Entity.cticketid)).ToList();

                // Then each creglementdet of the ticket pulls in its parent creglement with the
                // det's amount, id, document and type copied over. A payment split over several
                // documents therefore shows only this ticket's share: a 100 payment with a det of
                // 40 here is listed with montant and montantnet 40.
                foreach (var item in Galvalia.Model.creglementdet.GetcreglementdetInfo(mycontext.creglementdets.AsNoTracking().Where(x => x.typeid == 1 && x.documentid == Entity.cticketid)).ToList())
                {
                    var reg = Galvalia.Model.creglement.GetfichesuivedetInfo(mycontext.creglements.AsNoTracking().Where(x => x.creglementid == item.creglementid)).FirstOrDefault();
                    // A det whose parent creglement is not found is skipped.
                    if (reg != null)
                    {
                        reg.detid = item.creglementdetid;
                        reg.montantnet = item.montant;
                        reg.montant = item.montant;
                        reg.documentid = item.documentid;
                        reg.typeid = item.typeid;

                        myfiches.Add(reg);
                    }

                }
                LookUpreglementdets = myfiches;
                this.RaisePropertyChanged(x => x.LookUpreglementdets);
                // Clearing MyCurrentItem puts the form back into add mode with a fresh pending
                // row.
                MyCurrentItem = null;
                if (LookUpreglementdets.Count == 0)
                {
                    IsAccompte = false;
                    this.RaisePropertyChanged(x => x.IsAccompte);
                }

                // The ticket is reloaded through the base class, so netapayer is read again before
                // MyMontant is set from it.
                LoadEntityByKey(Repository.GetPrimaryKey(Entity));
                MyMontant = Entity.netapayer;
                this.RaisePropertyChanged(x => x.MyMontant);


            }
            catch (Exception ex)
            {
                DXMessageBox.Show("Erreur", ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);


            }


        }
        #endregion
        #region Command MVVM
        /// <summary>
        /// Edits the reglementdet.
        /// </summary>
        [Command]
        public void Editreglementdet()
        {
            try

            {
                // Loads the selected row's montant into the amount editor and opens the panel.
                // MyCurrentItem must be set; Selectedreglementdet is then that row, so MyMontant's
                // setter writes the amount back into it.
                MyMontant = MyCurrentItem.montant;
                ShowProductsPanel = true;
                this.RaisePropertyChanged(vm => vm.ShowProductsPanel);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show("Erreur", ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);


            }

        }
        /// <summary>
        /// Addreglementdets the specified arr.
        /// </summary>
        /// <param name="arr">The arr.</param>
        [Command]
        public void Addreglementdet(Object arr)
        {
            try

            {
                // Primes the amount with the full balance, returns the form to add mode and opens
                // the panel.
                MyMontant = Entity.netapayer;
                this.RaisePropertyChanged(x => x.MyMontant);
                MyCurrentItem = null;
                ShowProductsPanel = true;
                this.RaisePropertyChanged(vm => vm.ShowProductsPanel);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show("Erreur", ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);


            }

        }
        /// <summary>
        /// Plain list rebuilt by remplir_gridreglementdet. It is replaced as a whole rather than
        /// updated item by item, and the grid picks up the new list through the notification.
        /// </summary>
        private List<creglement> _LookUpreglementdets;
        /// <summary>
        /// Gets or sets the look up reglementdets.
        /// </summary>
        /// <value>The look up reglementdets.</value>
        public System.Collections.Generic.List<creglement> LookUpreglementdets
        {
            get
            {
                return _LookUpreglementdets;


            }
            set
            {
                if (_LookUpreglementdets == value)
                {
                    return;
                }
                _LookUpreglementdets = value;
                this.RaisePropertyChanged(x => x.LookUpreglementdets);

            }

        }
        /// <summary>
        /// The pending or selected creglement. Its detail fields (numero, echeance, cheque data,
        /// description, documentavid) feed the insert in ExecuteSavereglementdet.
        /// </summary>
        creglement selectedreglementdet;
        /// <summary>
        /// Gets or sets the selected reglementdet.
        /// </summary>
        /// <value>The selected reglementdet.</value>
        public Galvalia.Model.creglement Selectedreglementdet
        {
            get
            {
                return selectedreglementdet;
            }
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
        /// <summary>
        /// Gets the tile edit.
        /// </summary>
        /// <value>The tile edit.</value>
        public virtual string TileEdit { get; set; }
        /// <summary>
        /// Gets the tilereglementdet.
        /// </summary>
        /// <value>The tilereglementdet.</value>
        public virtual string Tilereglementdet { get; set; }
        /// <summary>
        /// Gets a value indicating whether this instance is add.
        /// </summary>
        /// <value><c>true</c> if this instance is add; otherwise, <c>false</c>.</value>
        public bool ISADD { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is add2.
        /// </summary>
        /// <value><c>true</c> if this instance is add2; otherwise, <c>false</c>.</value>
        public virtual bool ISADD2 { get; set; }

        /// <summary>
        /// Gets or sets the savereglementdet command.
        /// </summary>
        /// <value>The savereglementdet command.</value>
        public ICommand SavereglementdetCommand { get; set; }

        /// <summary>
        /// Afficherreglementdet this instance.
        /// </summary>
        [Command]
        public void Afficherreglementdet(object obj)
        {
            try
            {
                // Refreshes the base class lookup collections. Errors are ignored.
                RefreshLookUpCollections(true);
            
            }
            catch (Exception ex)
            {

            }


        }
        /// <summary>
        /// Executes the ticketresto.
        /// </summary>
        /// <param name="obj">The obj.</param>
        public void ExecuteTicketresto(object obj)
        {
            try
            {
                // A mode 6 payment is saved after the mode's reduction percentage is applied. With
                // MyMontant 10 and reduction 5, Myreduction = 10 / 100 * 5 = 0.5 and MyMontant
                // becomes 9.5, which its setter copies into the pending row.
                if (Selectedmode.modereglementid == 6)
                {
                    Myreduction = (MyMontant/100)*Selectedmode.reduction;
                    MyMontant = MyMontant - Myreduction;
                   
                }
                // Keeping the reduction in Myreduction lets the save write the gross amount (9.5 +
                // 0.5 = 10) and the rate into the row's description.
                ExecuteSavereglementdet(null);
               
                
                Showinfoticketresto = false;
                this.RaisePropertyChanged(x => x.Showinfoticketresto);
                // The quantity is zeroed through its field, so only the unit value's setter runs.
                // That setter recomputes MyMontant only if Selectedmode is still 6.
                myqte_ticketresto = 0;
                MymontantU_ticketresto = 0;
                this.RaisePropertyChanged(x => x.MymontantU_ticketresto);
                this.RaisePropertyChanged(x => x.Myqte_ticketresto);

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);

            }
        }
        /// <summary>
        /// Executes the savereglementdet.
        /// </summary>
        /// <param name="o">The o.</param>
        void ExecuteSavereglementdet(object o)
        {
            // Records one payment. Each mode listed in the switch needs its own rights code,
            // checked before anything changes; modes without a case, such as 1, 3 and 10, go
            // through without a check.
            string code = null;
            
            switch (Selectedmode.modereglementid)
            {
                case 2:
                    code = "045";
                    break;
                case 9:
                    code = "046";
                    break;
                case 8:
                    code = "047";
                    break;
                case 6:
                    code = "048";
                    break;
                case 7:
                    code = "049";
                    break;
               

            }
            // A refused right returns before Busy is cleared, so no reload or reset follows.
            if (code != null && !mydbinit.verifdroitcaisse(code))
            {
                return;
            }
            // isdone turns true only after the transaction commits and any remainder document is
            // printed. It gates the post-save steps below.
            bool isdone = false;
            // Busy false disables the save command until the finally block enables it again.
            Busy = false;
            bool iscomplete = false;
           // rest keeps the balance before this payment, so the change can be worked out once the
           // ticket is reloaded. A balance under 0.01 either way counts as 0.
           decimal rest = Entity.netapayer;
            try
            {
                if (Math.Abs(Entity.netapayer) < (decimal)0.01)
                {
                    rest = 0;
                }
                // A ticket owing exactly 0 ends here. Because this is inside try, the finally
                // block still reloads the ticket and resets the selections, but the post-save
                // steps are skipped.
                if (Entity.netapayer == 0)
                {
                    return;
                }
                if (Entity.client == null)
                {
                    Entity.client = Model.client.GetclientInfo(mycontext.clients, false).Where(x => x.clientid == Entity.clientid).FirstOrDefault();
                }

                if (Selectedmode == null)
                {
                    DXMessageBox.Show("Information", "Choisi un Mode de Reglement", MessageBoxButton.OK,
                    MessageBoxImage.Error);
                    return;
                }
                // Without a status, the first one from Lookupstatus is used.
                if (Selectedstatus == null)
                {
                    Selectedstatus = Lookupstatus.FirstOrDefault();
                }
                // && binds tighter than ||, so this rejects cheque modes 2 and 3 paying more than
                // netapayer, and any mode with an amount of 0 or less. With netapayer 50, mode 2
                // with 60 is refused, while mode 1 with 60 passes and yields change.
                if ((Selectedmode.modereglementid == 2 ||  Selectedmode.modereglementid == 3 ) && MyMontant > Entity.netapayer || MyMontant <= 0)

                {
                    DXMessageBox.Show("Information", "Montant non valide", MessageBoxButton.OK,
                    MessageBoxImage.Error);
                    return;
                }
                // A ticket belonging to a cash journal other than the current one sets iscomplete,
                // which is stored as iscomplement on the new creglement.
                if (Entity.journalcaisseid != mydbinit.CurrentJournalCaisse.journalcaisseid)
                {
                    iscomplete = true;
                }
                // Mode 9 needs a chosen cavoir whose netapayer covers the amount. Its id and
                // number become the row's documentavid and numero.
                if (selectedmode.modereglementid == 9)
                {
                    if (Selectedavoir == null)
                    {
                        DXMessageBox.Show("Information", "Vérifier le bon d'achat", MessageBoxButton.OK,
                   MessageBoxImage.Error);
                        return;
                    }
                    if (Selectedavoir.netapayer < MyMontant)
                    {
                        DXMessageBox.Show("Information", "Montant non valide", MessageBoxButton.OK,
                        MessageBoxImage.Error);
                        return;
                    }
                    Selectedreglementdet.documentavid = Selectedavoir.cavoirid;
                    Selectedreglementdet.numero = Selectedavoir.cavoirnumero.ToString();

                }
                // Mode 10 applies the same checks to a bonachat, comparing against its netapayer
                // rounded to 3 decimals.
                if (selectedmode.modereglementid == 10)
                {
                    if (Selectedbonachat == null)
                    {
                        DXMessageBox.Show("Information", "Vérifier le bon d'achat", MessageBoxButton.OK,
                   MessageBoxImage.Error);
                        return;
                    }
                    if (Math.Round(Selectedbonachat.netapayer, 3) < MyMontant)
                    {
                        DXMessageBox.Show("Information", "Montant non valide", MessageBoxButton.OK,
                        MessageBoxImage.Error);
                        return;
                    }
                    Selectedreglementdet.documentavid = Selectedbonachat.bonachatid;
                    Selectedreglementdet.numero = Selectedbonachat.bonachatnumero.ToString();

                }
                // Mode 2 needs a cheque number, so an empty or null numero is refused. Mode 3
                // opens the same panel but has no such check.
                if (Selectedmode.modereglementid == 2)
                {
                    if (Selectedreglementdet.numero == "" || Selectedreglementdet.numero ==null)
                    {
                        DXMessageBox.Show("Erreu", "Vérifier information chèque", MessageBoxButton.OK,
                        MessageBoxImage.Error);
                        return;

                    }
                }

                // The amounts of the rows already listed may not exceed totalttc. The new amount
                // is not part of this sum.
                if (LookUpreglementdets != null)
                {
                    if (LookUpreglementdets.Sum(x => x.montant) > Entity.totalttc)
                    {
                        DXMessageBox.Show("Information", "Montant non valide", MessageBoxButton.OK,
                          MessageBoxImage.Error);
                        return;
                    }
                }
                // For mode 6 the description records the gross amount before the reduction,
                // followed by the rate and a percent sign, in the formats shown.
                if (Selectedmode.modereglementid == 6)
                {
                    decimal montan = default(decimal);

                    montan = Selectedreglementdet.montant + Myreduction;
                    Selectedreglementdet.description = montan.ToString("# ##0.000")+ "-"+ Selectedmode.reduction.ToString("0.###") + "%";


                }
                // isfacture, favoir and fbonachat carry a remainder document created inside the
                // transaction out to the printing step after commit.
                bool  isfacture = false;
                cavoir favoir = null;
                bonachat fbonachat = null;
              
                using (var context = new departmentContext())
                {
                    try
                    {
                        // One transaction covers the creglement, its creglementdet and any change
                        // to the cavoir or bonachat used, so a failure leaves none of them
                        // written.
                        context.Database.BeginTransaction();
                        // The creglement gets no documentid; it is tied to the ticket through the
                        // creglementdet below, which is how remplir_gridreglementdet finds it.
                        // Both montant and montantnet take the pending row's montant, which
                        // MyMontant's setter capped at netapayer.
                        var nm =
                    context.creglements.Add(new creglement { clientid = Entity.clientid, siteid = Entity.siteid, date = DateTime.Now, echeance = Selectedreglementdet.echeance, montant = Selectedreglementdet.montant, montantnet = Selectedreglementdet.montant, rendu = MyRendu, modereglementid = Selectedmode.modereglementid, statusreglementid = Selectedstatus.statusreglementid, numero = Selectedreglementdet.numero, raisonreglement = Selectedreglementdet.raisonreglement, agencereglement = Selectedreglementdet.agencereglement, telreglement = Selectedreglementdet.telreglement, observation = Selectedreglementdet.observation, description = Selectedreglementdet.description, documentavid = Selectedreglementdet.documentavid, journalcaisseid = mydbinit.CurrentJournalCaisse.journalcaisseid,iscomplement=iscomplete, typeid = 1, cin = Selectedreglementdet.cin, agencebid = mydbinit.CurrentJournalCaisse.agencebid });
                        // SaveChanges runs here so the creglement's generated key is available for
                        // the creglementdet.
                        context.SaveChanges();

                        // The detail links the payment to this ticket (documentid, typeid 1) under
                        // Selectedclient, the client loaded in ViewLoaded or chosen in the search
                        // dialog.
                        context.creglementdets.Add(new creglementdet { creglementid = nm.Entity.creglementid, clientid = Selectedclient.clientid, montant = Selectedreglementdet.montant, journalcaisseid = mydbinit.CurrentJournalCaisse.journalcaisseid, statusreglementid = Selectedstatus.statusreglementid, documentid = Entity.cticketid, typeid = 1 });
                        context.SaveChanges();


                        if (Selectedavoir != null && Selectedmode.modereglementid == 9)
                        {
                            // A cavoir worth more than the payment is split. With totalttc 100 and
                            // 60 paid, the original keeps montantinit 100 and is cut to totalttc
                            // 60 with netapayer 0. A new cavoir of 40 is created with one
                            // detcavoir line, and its bonachatid refers back to the original.
                            if (Math.Round(Selectedavoir.totalttc - MyMontant, 3) > 0)
                            {
                                var newavoir = Selectedavoir.totalttc - MyMontant;
                                Selectedavoir.montantinit = Selectedavoir.totalttc;
                                Selectedavoir.totalttc = MyMontant;
                                Selectedavoir.netapayer = 0;

                                context.cavoirs.Attach(Selectedavoir);
                                context.Entry(Selectedavoir).State = EntityState.Modified;
                                context.SaveChanges();
                                // The new number comes from cavoir.Getnumber for the current year,
                                // read through mycontext rather than the transaction's context.
                                var numeroavoir = Galvalia.Model.cavoir.Getnumber(mycontext.cavoirs, DateTime.Now.Year, 0, 0);
                                var newav = new Galvalia.Model.cavoir
                                {
                                    cavoirnumero = numeroavoir,
                                    cavoirdate = Selectedavoir.cavoirdate,
                                    datecreation = Selectedavoir.datecreation,
                                    clientid = Selectedavoir.clientid,
                                    etatfactureid = 1,
                                    modepieceid = Selectedavoir.modepieceid,
                                    siteid = Selectedavoir.siteid,
                                    totalbrutht = newavoir,
                                    totalnetht = newavoir,
                                    remise = 0,
                                    totalqte = 1,
                                    vremise = 0,
                                    totalttc = newavoir,
                                    totaltva = 0,
                                    netapayer = newavoir,
                                    droittimbre = 0,
                                    cticketid = Selectedavoir.cticketid,
                                    bonachatid = Selectedavoir.cavoirid,
                                };
                                favoir = newav;
                                context.cavoirs.Add(newav);
                                context.SaveChanges();
                                // The detail line uses the product whose produitlibelle is "Bon
                                // d'achat", which must exist. Getfacture finds the new cavoir
                                // again by its number to get its id.
                                var myprod = mycontext.produits.Where(x => x.produitlibelle == "Bon d'achat").FirstOrDefault();
                                var mybonachat = Galvalia.Model.cavoir.Getfacture(context.cavoirs, numeroavoir);
                                context.detcavoirs.Add(new detcavoir
                                {
                                    cavoirid = mybonachat.cavoirid,
                                    produitid = myprod.produitid,
                                    taxefamilleid = myprod.taxefamilleid,
                                    qte = 1,
                                    ht = newavoir,
                                    ttc = newavoir,
                                    totalht = newavoir,
                                    totalhtnet = newavoir,
                                    totalttc = newavoir,
                                    totalttcnet = newavoir,
                                    remise = 0,
                                    remise2 = 0,
                                    tva = 0,
                                    vtva = 0,
                                    taxe1 = 0,
                                    vtaxe1 = 0,
                                    taxe2 = 0,
                                    vtaxe2 = 0,
                                    taxe3 = 0,
                                    vtaxe3 = 0,
                                    taxe4 = 0,
                                    vtaxe4 = 0,
                                    siteid = Selectedavoir.siteid,
                                    date = DateTime.Now
                                });
                                context.SaveChanges();
                                isfacture = true;
                            }
                            else
                            {
                                // A cavoir used up completely, with a remainder of 0 or less after
                                // rounding to 3 decimals, only gets netapayer 0.
                                Selectedavoir.netapayer = 0;
                                context.cavoirs.Attach(Selectedavoir);
                                context.Entry(Selectedavoir).State = EntityState.Modified;
                                context.SaveChanges();
                            }



                        }
                        if (Selectedbonachat != null && Selectedmode.modereglementid == 10)
                        {
                            // A bonachat worth more than the payment leaves a new bonachat for the
                            // rest. With totalttc 100 and 60 paid, the new one has totalttc and
                            // netapayer 40, montantinit 100, iscontrebon true and
                            // initialbonachatid pointing back. The original gets netapayer 0 and
                            // contrebonid pointing forward.
                            if (Math.Round(Selectedbonachat.totalttc- MyMontant,3) >  0)
                            {
                                var newavoir = Selectedbonachat.totalttc - MyMontant;
                                var numeroavoir = Galvalia.Model.bonachat.Getnumber(mycontext.bonachats, DateTime.Now.Year);
                                var newav = new Galvalia.Model.bonachat
                                {
                                    bonachatnumero = numeroavoir,
                                    bonachatdate = DateTime.Now,
                                    datecreation = DateTime.Now,
                                    clientid = Entity.clientid,
                                    etatfactureid = 1,
                                    modepieceid = Entity.modepieceid,
                                    siteid = Entity.siteid,
                                    totalttc = newavoir,
                                    netapayer = newavoir,
                                    caissierid = Entity.caissierid,
                                    employeeid = Entity.caissierid,
                                    userid = mydbinit.CurrentUser.userid,
                                    initialbonachatid=Selectedbonachat.bonachatid,
                                    montantinit = Selectedbonachat.totalttc,
                                    iscontrebon=true,
                                  

                                };
                                context.bonachats.Add(newav);
                                isfacture = true;
                                context.SaveChanges();
                                // The new bonachat is read back by its number, so its generated id
                                // can be stored on the original as contrebonid.
                                var mybonachat = Galvalia.Model.bonachat.Getfbonachat(context.bonachats, numeroavoir);

                                fbonachat = mybonachat;


                                Selectedbonachat.netapayer = 0;
                                Selectedbonachat.contrebonid = mybonachat.bonachatid;

                                context.bonachats.Attach(Selectedbonachat);


                                context.Entry(Selectedbonachat).State = EntityState.Modified;
                                context.SaveChanges();
                            }
                            else
                            {
                                // A bonachat used up completely is only marked netapayer 0.
                                Selectedbonachat.netapayer = 0;
                                context.bonachats.Attach(Selectedbonachat);


                                context.Entry(Selectedbonachat).State = EntityState.Modified;
                                context.SaveChanges();
                            }


                        }
                        context.Database.CommitTransaction();
                    }
                    catch (Exception exp)
                    {
                        // A failed transaction is rolled back and the error is passed to the
                        // outer handler, so isdone stays false.
                        context.Database.RollbackTransaction();
                        throw;
                    }
                    // The remainder document is printed after commit; with mode 9 it
                    // prints the new credit note, otherwise the new voucher.
                    if (isfacture)
                    {
                        if (Selectedmode.modereglementid == 9)
                        {

                            mycalcul.PrintMyBonachat(favoir, true, false, 2);
                        }
                        else
                        {
                            mycalcul.PrintMyBonachatFidelite(fbonachat, true, false, 2);
                        }
                    }
                }
                isdone = true;


            }
            catch (Exception exp)
            {
                DXMessageBox.Show("Erreur", exp.Message, MessageBoxButton.OK, MessageBoxImage.Error);


            }
            finally
            {
                // The finally block runs on success, on failure and on the netapayer 0 return. It
                // re-enables the save, reloads the ticket, and resets the cavoir, the bonachat,
                // the cheque panel and the mode (back to 1), so a failed attempt starts over with
                // these cleared.
                Busy = true;

                LoadEntityByKey(Repository.GetPrimaryKey(Entity));
                Selectedavoir = null;
                this.RaisePropertyChanged(x => x.Selectedavoir);
                Selectedbonachat = null;
                Showinfocheque = false;
                this.RaisePropertyChanged(x => x.Showinfocheque);
                Selectedmode = mycontext.modereglements.Where(x => x.modereglementid == 1).FirstOrDefault();

                this.RaisePropertyChanged(x => x.Selectedmode);

            }
            Busy = true;
            if (isdone)
            {
                MyRecu = MyMontant;
                // restm is taken before remplir_gridreglementdet, because clearing MyCurrentItem
                // there replaces Selectedreglementdet with a new row.
                var restm = Selectedreglementdet.montant;
                remplir_gridreglementdet();
                AllowPrint = true;
                // When the reloaded ticket owes under 0.01, the change is the old balance minus
                // the amount received: rest 50 and MyRecu 70 give MyRendu -20. If the recorded
                // amount was below the old balance, the change is set to 0.
                if (Math.Abs(Entity.netapayer) < (decimal)0.01)
                {
                    MyRendu = rest - MyRecu;
                    if (restm < rest)
                    {
                        MyRendu = 0;
                    }
                    // With modevalidationvente 0, the ticket prints without asking when
                    // Imprimerticket is "OUI" and after a prompt when it is "Alert". Any other
                    // modevalidationvente prompts for either value. Other Imprimerticket values
                    // print nothing.
                    if (mydbinit.modevalidationvente == 0)
                    {

                        if (mydbinit.Imprimerticket == "OUI")
                        {
                            mycalcul.printticket(Entity, false, 1, true);

                        }
                        else
                        {
                            if (mydbinit.Imprimerticket == "Alert")
                            {
                                if (DXMessageBox.Show("Confirmez l'impression", "Voulez vous imprimer ce ticket ?", MessageBoxButton.YesNo,
            MessageBoxImage.Question) == MessageBoxResult.Yes)
                                {
                                    mycalcul.printticket(Entity, false, 1, true);

                                }
                            }
                        }

                    }
                    else
                    {
                        if (mydbinit.Imprimerticket == "OUI" || mydbinit.Imprimerticket == "Alert")
                        {
                            if (DXMessageBox.Show("Confirmez l'impression", "Voulez vous imprimer ce ticket ?", MessageBoxButton.YesNo,
            MessageBoxImage.Question) == MessageBoxResult.Yes)
                            {
                                mycalcul.printticket(Entity, false, 1, true);

                            }
                        }

                    }
                    mydbinit.open_cash();
                    // When opened from the till, a zero change only refreshes the till. Otherwise
                    // the till's payment panel is closed with the change and received amounts
                    // rounded to 3 decimals, paired with true.
                    if (modereglementid == 0)
                    {
                        if (MyRendu == 0)
                        {
                            caisseViewModel.DefaultCaisse.RefreshCaisse("ISaccompteclient");
                        }
                        else
                        {
                            var myrendu = new KeyValuePair<decimal, decimal>(Decimal.Round(MyRendu, 3), Decimal.Round(MyRecu, 3));
                            var d = new KeyValuePair<bool, KeyValuePair<decimal, decimal>>(true, myrendu);

                            caisseViewModel.DefaultCaisse.CloseRegelementPanel(d);
                        }


                    }
                    // With modevalidationvente 2, a non-zero change is also shown in a modal
                    // RenduPanel before the view closes.
                    if (mydbinit.modevalidationvente == 2)
                    {
                        if (MyRendu != 0)
                        {
                            RenduPanel mnv = new RenduPanel(MyRendu, MyRecu);
                            mnv.ShowDialog();
                        }



                    }
                    mycreglement.Close();

                }
                // The loyalty step runs after every committed save, whether the ticket is fully
                // paid or not. For a client with fidelite set and isventecomptoir false, the
                // client is re-read untracked for current points. When isremise is false and the
                // points reach nbrpoints_reduction, mycalcul generates a bonachat: at once when
                // Modetransfertfidelite is 0, otherwise after confirmation.
                if (mydbinit.isfidelite)
                {
                    if (mydbinit.myconfigfidelite != null)
                    {
                        if (!Selectedclient.isventecomptoir && Selectedclient.fidelite == true)
                        {
                            Selectedclient = mycontext.clients.AsNoTracking().Where(x => x.clientid == Selectedclient.clientid).FirstOrDefault();
                            if (mydbinit.myconfigfidelite.isremise == false)
                            {
                                if (Selectedclient.pointfidelite >= mydbinit.myconfigfidelite.nbrpoints_reduction)
                                {
                                    if (mydbinit.Modetransfertfidelite == 0)
                                    {
                                        mycalcul.Generebonachat(Selectedclient);
                                    }
                                    else
                                    {
                                        if (DXMessageBox.Show(Selectedclient.nom + " atteint" + " un " + "total de " + (Selectedclient.pointfidelite).ToString("0.###") + " points fidélité", " Voulez vous générer un bon d'achat ?", MessageBoxButton.YesNo,
                                                          MessageBoxImage.Question) == MessageBoxResult.Yes)
                                        {
                                            mycalcul.Generebonachat(Selectedclient);
                                        }
                                    }
                                }
                                        }
                                }
                    }
                }
            }
            // Whatever the outcome, the amount is reset to the current balance and focus returns
            // to the amount editor with its text selected, ready for the next payment.
            MyMontant = Entity.netapayer;
            this.RaisePropertyChanged(x => x.MyMontant);
            if (Entity.client == null)
            {
                Entity.client = Galvalia.Model.client.GetclientInfo(mycontext.clients.Where(x => x.clientid == Entity.clientid), false).FirstOrDefault();
            }
            if (myspinedit != null)
            {
                Util.FocusThatWorks(myspinedit);
                myspinedit.SelectAll();
            }
        }
        /// <summary>
        /// Generates the bonachat.
        /// </summary>
        public void Generebonachat()
        {

            try
            {
                // Points are converted in whole steps: with 250 points, nbrpoints_reduction 100
                // and valeur_reduction 5, Truncate(2.5) = 2 steps give 10. The voucher number
                // comes from bonachat.Getnumber for the current year.
                var numeroavoir = Galvalia.Model.bonachat.Getnumber(mycontext.bonachats, DateTime.Now.Year);
                decimal montanttransfere = Math.Truncate(Selectedclient.pointfidelite / mydbinit.myconfigfidelite.nbrpoints_reduction) * mydbinit.myconfigfidelite.valeur_reduction;

                using (var context = new departmentContext())
                {
                    try
                    {
                        // The bonachat is inserted in its own transaction and then read back by
                        // number through mycontext for printing. An error inside the using block
                        // is rolled back and shown.
                        context.Database.BeginTransaction();
                        var bonachat = new Galvalia.Model.bonachat
                        {
                            bonachatnumero = numeroavoir,
                            bonachatdate = DateTime.Now,
                            datecreation = DateTime.Now,
                            clientid = Entity.clientid,
                            etatfactureid = 1,
                            modepieceid = Entity.modepieceid,
                            siteid = Entity.siteid,
                            totalttc = montanttransfere,
                            netapayer = montanttransfere,
                            caissierid = Entity.caissierid,
                            employeeid = Entity.caissierid,
                            userid = mydbinit.CurrentUser.userid,

                        };
                        context.bonachats.Add(bonachat);
                        context.SaveChanges();
                        context.Database.CommitTransaction();
                        var mybonachat = Galvalia.Model.bonachat.Getfbonachat(mycontext.bonachats, numeroavoir);
                        decimal pointconsumer = Math.Truncate(montanttransfere / mydbinit.myconfigfidelite.valeur_reduction) * mydbinit.myconfigfidelite.nbrpoints_reduction;


                        mycalcul.PrintMyBonachatFidelite(mybonachat, true, false, 2);

                    }
                    catch (Exception exx)
                    {
                        context.Database.RollbackTransaction();
                        DXMessageBox.Show(exx.Message);


                    }




                }


            }
            catch (Exception exp)
            {

                MessageBox.Show(exp.Message);

            }


        }
        private bool SavereglementdetCanExecute(object o)
        {
            // The save command is enabled only with a pending row whose montant is positive, and
            // only while no save is running.
            if (Selectedreglementdet == null || Selectedreglementdet.montant <= 0 || Busy == false)
            {
                return false;

            }
            return true;
        }
        /// <summary>
        /// Refreshreglementdets the specified arr.
        /// </summary>
        /// <param name="arr">The arr.</param>
        [Command]
        public void Refreshreglementdet(Object arr)
        {

            try

            {
                // Rereads the list, which also returns the form to add mode and resets the amount.
                remplir_gridreglementdet();
                MyCurrentItem = null;


            }
            catch (Exception ex)
            {
                DXMessageBox.Show("Erreur", ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);


            }

        }
        /// <summary>
        /// Deletereglementdets the specified arr.
        /// </summary>
        /// <param name="arr">The arr.</param>
        [Command]
        public void Deletereglementdet(Object arr)
        {

            try

            {
                // Deletes the selected payment after confirmation. Without a selected row nothing
                // happens.
                if (myCurrentItem == null)
                {
                    return;
                }

                if (DXMessageBox.Show(Galvalia.Localization.ViewResources.Confirmation_Caption, Galvalia.Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo,
                       MessageBoxImage.Question) != MessageBoxResult.Yes)
                {
                    return;
                }

                using (Model.departmentContext mycntx = new Model.departmentContext())
                {
                    // The row is found by creglementid, so deleting a line that came from a
                    // creglementdet removes the whole parent creglement.
                    var itempp = mycntx.creglements.Where(x => x.creglementid == myCurrentItem.creglementid).FirstOrDefault();

                    if (itempp != null)
                    {
                        try
                        {
                            var myavoir = mycntx.cavoirs.Where(x => x.cavoirid == itempp.documentavid).FirstOrDefault();
                            mycntx.Database.BeginTransaction();
                            // Deleting a mode 9 payment gives its amount back to the cavoir:
                            // netapayer 0 plus montantnet 60 becomes 60. The update runs as
                            // parameterized SQL inside the same transaction as the delete.
                            if (myavoir != null && itempp.modereglementid == 9)
                            {
                                decimal newnetapayer = myavoir.netapayer + itempp.montantnet;
                                mycntx.Database.ExecuteSqlRaw("update cavoirs set netapayer={0}  where cavoirid={1}", newnetapayer, itempp.documentavid);
                            }
                            mycntx.creglements.Remove(itempp);
                            mycntx.SaveChanges();

                            mycntx.Database.CommitTransaction();
                        }
                        catch (Exception fg)
                        {
                            // A failed delete is rolled back without a message, and the list is
                            // reread either way.
                            mycntx.Database.RollbackTransaction();
                        }

                    }
                }
                remplir_gridreglementdet();


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK,
                   MessageBoxImage.Error);


            }

        }



        #endregion


        /// <summary>
        /// Gets the lookupagences.
        /// </summary>
        /// <value>The lookupagences.</value>
        public IEntitiesViewModel<Model.agenceb> Lookupagences { get { return GetLookUpEntitiesViewModel(x => x.Lookupagences, x => x.agencebs, null); } }
        /// <summary>
        /// Gets the lookupmode.
        /// </summary>
        /// <value>The lookupmode.</value>
        public System.Collections.ObjectModel.ObservableCollection<modereglement> Lookupmode
        {
            get
            {

                try
                {
                    // The query runs every time the property is read: modes with hideincaisse
                    // false, ordered by priorite. A failing query returns null.
                    return new ObservableCollection<modereglement>(Galvalia.Model.modereglement.GetInfo(mycontext.modereglements.Where(x => x.hideincaisse == false)).OrderBy(x => x.priorite));

                }
                catch (Exception ex)
                {
                    return null;
                }


            }


        }
        /// <summary>
        /// Gets the lookupstatus.
        /// </summary>
        /// <value>The lookupstatus.</value>
        public IQueryable<Model.statusreglement> Lookupstatus
        {
            get
            {


                // Returns the live query, so each enumeration reaches the database through
                // mycontext.
                return mycontext.statusreglements;


            }


        }
        /// <summary>
        /// Gets the lookup avoir.
        /// </summary>
        /// <value>The lookup avoir.</value>
        public ObservableCollection<Model.cavoir> LookupAvoir
        {
            get
            {
                if (Entity == null)
                {
                    return null;
                }
                var clientid = Entity.clientid;

                // The open cavoirs of the ticket's client (netapayer above 0), read untracked and
                // rebuilt on every read. The Selectedmode setter raises this property when mode 9
                // is chosen.
                return new ObservableCollection<Model.cavoir>(mycontext.cavoirs.AsNoTracking().Where(x => x.clientid == Entity.clientid && x.netapayer > 0));
            }


        }
        private Model.cavoir _selectedavoir;
        /// <summary>
        /// Gets or sets the selectedavoir.
        /// </summary>
        /// <value>The selected avoir.</value>
        public Model.cavoir Selectedavoir
        {
            get
            {
                return _selectedavoir;


            }
            set
            {
                // Selectedavoir, Selectedbonachat and Selectedclient notify on every assignment,
                // even when the value is unchanged.
                if (_selectedavoir != value)
                {
                    _selectedavoir = value;
                }
                this.RaisePropertyChanged(x => x.Selectedavoir);


            }

        }
        /// <summary>
        /// Gets the lookup bonachat.
        /// </summary>
        /// <value>The lookup bonachat.</value>
        public ObservableCollection<Model.bonachat> LookupBonachat
        {
            get
            {
                if (Entity == null)
                {
                    return null;
                }
                var clientid = Entity.clientid;

                // Same as LookupAvoir for the client's open bonachats, read through
                // bonachat.GetbonachatInfo.
                return new ObservableCollection<Model.bonachat>(Galvalia.Model.bonachat.GetbonachatInfo(mycontext.bonachats.AsNoTracking().Where(x => x.clientid == Entity.clientid && x.netapayer > 0)));
            }


        }
        private Model.bonachat _selectebonachat;
        /// <summary>
        /// Gets or sets the selectedbonachat.
        /// </summary>
        /// <value>The selected bonachat.</value>
        public Model.bonachat Selectedbonachat
        {
            get
            {
                return _selectebonachat;


            }
            set
            {
                if (_selectebonachat != value)
                {
                    _selectebonachat = value;
                }
                this.RaisePropertyChanged(x => x.Selectedbonachat);


            }

        }
        /// <summary>
        /// Gets the lookup client.
        /// </summary>
        /// <value>The lookup client.</value>
        public ObservableCollection<Model.client> LookupClient
        {
            get
            {

                // Clients offered in the search dialog: all except the one named "Passager" and
                // those flagged isventecomptoir.
                return new ObservableCollection<Model.client>(mycontext.clients.Where(x => x.nom != "Passager" && x.isventecomptoir == false));


            }


        }
        /// <summary>
        /// The client search dialog this screen opens binds its Ajouter button here; it creates
        /// the client as the till does, which hands a saved client back to the till's
        /// Selectedclient; that client then becomes this screen's client and the list is reread.
        /// </summary>
        [Command]
        public void CreateClient()
        {
            try
            {
                var caisse = caisseViewModel.DefaultCaisse;
                // The till's Selectedclient is compared by reference. If CreateClient left it
                // unchanged, no client was saved and nothing more happens.
                var old = caisse.Selectedclient;
                caisse.CreateClient(null);
                if (caisse.Selectedclient == old) return;
                // Raising LookupClient makes the dialog reread the list. The client is then picked
                // by id from a fresh read, so Selectedclient is the instance mycontext tracks for
                // that id.
                this.RaisePropertyChanged(x => x.LookupClient);
                Selectedclient = LookupClient.FirstOrDefault(x => x.clientid == caisse.Selectedclient.clientid);
            }
            catch (Exception ex)
            {
            }
        }
        private Model.client _selectedclient;
        /// <summary>
        /// Gets or sets the selectedclient.
        /// </summary>
        /// <value>The selected client.</value>
        public Model.client Selectedclient
        {
            get
            {
                return _selectedclient;


            }
            set
            {
                if (_selectedclient != value)
                {
                    _selectedclient = value;
                }
                this.RaisePropertyChanged(x => x.Selectedclient);


            }

        }
        Model.statusreglement selectedstatus;
        Model.agenceb selectedagence;
        Model.creglement myCurrentItem;

        /// <summary>
        /// Editclients this instance.
        /// </summary>
        /// <param name="projectionEntity">The projection entity.</param>
        [Command]
        public void Editclient(Galvalia.Model.client projectionEntity)
        {
            try
            {
                // Opening a client form needs rights code "014". The form opens in its own window
                // through the SimpleWindowedDocumentUIService, with an isolated unit of work keyed
                // on the given client, and is destroyed when closed. Errors are ignored.
                if (mydbinit.verifdroitcaisse("014") == false)
                {
                    return;
                }

                if (projectionEntity != null)
                {
                    ViewModelInitInfo mm = new ViewModelInitInfo
                        {
                            UnitOfWorkPolicy = UnitOfWorkPolicy.Isolated,
                            PrimaryKey = projectionEntity.clientid,
                            UnitOfWorkFactory = UnitOfWorkFactory,
                            IsSharedTreeRoot = false
                        };
                    var documentViewModel = Galvalia.ViewModels.clientViewModel.Create(UnitOfWorkFactory);
                    var svc = this.GetService<IDocumentManagerService>("SimpleWindowedDocumentUIService");

                    IDocument document = svc.CreateDocument("clientView", documentViewModel, mm, this);
                    document.DestroyOnClose = true;

                    document.Show();
                    svc.ActiveDocument = document;


                }

            }
            catch (Exception exp)
            {

            }

        }
        /// <summary>
        /// Creates the document.
        /// </summary>
        /// <param name="arg">The arg.</param>
        [Command]
        public void CreateDocument(object arg)
        {
            try
            {

                // Only the "client" argument does anything. After the same "014" check, it opens a
                // clientView with no PrimaryKey, for entering a new client.
                var code = arg as string;
                if (true && (code == "client"))
                {
                    if (mydbinit.verifdroitcaisse("014") == false)
                    {
                        return;
                    }
                    ViewModelInitInfo mm = new ViewModelInitInfo
                    {
                        UnitOfWorkPolicy = UnitOfWorkPolicy.Isolated,
                        UnitOfWorkFactory = UnitOfWorkFactory,
                        IsSharedTreeRoot = false
                    };
                    var documentViewModel = Galvalia.ViewModels.clientViewModel.Create(UnitOfWorkFactory);
                    var svc = this.GetService<IDocumentManagerService>("SimpleWindowedDocumentUIService");

                    IDocument document = svc.CreateDocument("clientView", documentViewModel, mm, this);
                    document.DestroyOnClose = true;

                    document.Show();
                    svc.ActiveDocument = document;


                }

            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);

            }
        }
        /// <summary>
        /// The payment view, set in ViewLoaded. It is closed when a payment finishes the ticket,
        /// when the balance goes on account, or when the panel is cancelled.
        /// </summary>
        Galvalia.Views.creglementcaisseView mycreglement;
    }
}
