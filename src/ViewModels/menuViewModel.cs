/*
 * Runs a menu screen that logs a user in through a popup and then routes menu items and tile
 * clicks to windows or to tabs in DevAVDbViewModel.DefaultMenu. The constructor loads every user
 * from a departmentContext that is created on first use, and it publishes the instance as
 * DefaultSubMenu. The view is expected to call ViewLoaded before GetPopup, so the popup can be
 * placed on the stored UserControl. ShowPopup clears the logged-in state in mydbinit, and
 * ExecuteConnect sets it again. Before it dispatches on the item string, ShowItem works out which
 * cash journal is open for mydbinit.mycaisse. Most of its branches check a right and then push a
 * new view as a TabItem.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.LayoutControl;
using Galvalia.Common;
using Galvalia.Model;
using Galvalia.Views;
using Galvalia.Views.Caisse;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Galvalia.ViewModels
{
    /// <summary>
    /// Methods marked [Command] are the entry points the view binds to. Login state is kept both
    /// here (ISConnect, MycurrentLogin) and in mydbinit, and every path that changes one also
    /// changes the other.
    /// </summary>
    public class menuViewModel : ViewModelBase
    {

        /// <summary>
        /// The context is built on first access and reused afterwards, so every query in this view
        /// model shares one departmentContext for the life of the instance. The journal creation in
        /// ShowItem uses its own short-lived context instead.
        /// </summary>
        protected departmentContext mycontext
            => _context ?? (_context = new departmentContext());
        departmentContext _context;
        private int myuserid;
        public string? MycurrentLogin { get; set; }
        public virtual string Password { get; set; }
        private user selectedUser;
        /// <summary>
        /// The default panel starts visible and the products panel starts hidden.
        /// </summary>
        bool _showDefaultPanel = true;
        /// <summary>
        /// Set once GetTileLayoutControl has subscribed to TileClick, so later calls do not attach
        /// the handler a second time.
        /// </summary>
        private bool _istileloaded;
        private TileLayoutControl _tilelayout;
        private bool _showProductsPanel = false;
        /// <summary>
        /// Set by ViewLoaded. It is used as the popup's placement target and is re-enabled by
        /// HidePopup.
        /// </summary>
        private UserControl mymenu;

        /// <summary>
        /// Copied from mydbinit.Isconnect at construction. After that it is rewritten only by
        /// ExecuteConnect and ShowPopup.
        /// </summary>
        public virtual bool ISConnect { get; set; }
        public ObservableCollection<user> myusers { get; set; }
        public ObservableCollection<societe> mysocietes { get; set; }
        public RelayCommand ConnectCommand { get; set; }
        public menuViewModel()
        {
            // The users are loaded into the collection once, here. Users added to the database
            // later do not appear until a new instance is created.
            myusers = new ObservableCollection<user>(mycontext.users);
            // The can-execute side is ConnectCanExecute, which queries the database every time the
            // command's state is re-evaluated.
            ConnectCommand = new RelayCommand(ExecuteConnect, ConnectCanExecute);
            selectedUser = null;
            ISConnect = mydbinit.Isconnect;
            RaisePropertyChanged("ISConnect");
            Password = "";
            MycurrentLogin = "Non connecté";
            RaisePropertyChanged("MycurrentLogin");
            // Each new instance overwrites this static, so DefaultSubMenu always points at the
            // most recently constructed menu.
            DefaultSubMenu = this;

        }



        /// <summary>
        /// Raises a change notification only when the value really changes.
        /// </summary>
        public int Myuserid
        {
            get { return myuserid; }
            set
            {
                if (myuserid == value)
                    return;
                myuserid = value;
                RaisePropertyChanged("Myuserid");
            }
        }
        /// <summary>
        /// Raises PropertyChanged on every assignment, even when the same user is assigned again.
        /// </summary>
        public user SelectedUser
        {
            get { return selectedUser; }
            set
            {
                if (selectedUser != value)
                {
                    selectedUser = value;
                }
                RaisePropertyChanged("SelectedUser");
            }
        }

        /// <summary>
        /// Looks for a row whose login equals SelectedUser.login and whose password equals
        /// Password. On a match it records the session in mydbinit, shows the login name, clears
        /// Password and closes the popup through HidePopup. If nothing matches, no state changes.
        /// Any exception is swallowed, so a failed attempt leaves the popup open with no message.
        /// </summary>
        private void ExecuteConnect(object obj)
        {
            try
            {
                // FirstOrDefault returns null when no row matches both fields, and that null is
                // the "no login" case tested below.
                user _user = (from u in mycontext.users.Where(u => u.login == SelectedUser.login && u.password == Password) select u).FirstOrDefault();
                if (_user != null)
                {
                    // The entry chosen in the list, which was loaded by the constructor, becomes
                    // mydbinit.CurrentUser, not the row just queried.
                    mydbinit.CurrentUser = SelectedUser;
                    MycurrentLogin = SelectedUser.login;
                    RaisePropertyChanged("MycurrentLogin");
                    mydbinit.Isconnect = true;
                    ISConnect = true;
                    RaisePropertyChanged("ISConnect");
                    // With Password now null, ConnectCanExecute returns false until a new password
                    // is typed.
                    Password = null;
                    RaisePropertyChanged("Password");
                    HidePopup();
                }

            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Returns false while no user is selected or the password is empty. Otherwise it returns
        /// true only when the same login and password query finds a row, so the connect button is
        /// enabled only for matching credentials.
        /// </summary>
        private bool ConnectCanExecute(object obj)
        {
            bool bCanExecute = false;
            // Set bCanExecute to true if you want the command to execute 
            if (SelectedUser == null || string.IsNullOrEmpty(Password))
                bCanExecute = false;
            else if (mycontext != null)
            {
                // The same lookup as in ExecuteConnect, so the enabled state and the login result
                // agree for the same input.
                user _user = (from u in mycontext.users.Where(u => u.login == SelectedUser.login && u.password == Password) select u).FirstOrDefault();
                if (_user != null)
                {
                    bCanExecute = true;
                }

            }
            return bCanExecute;
        }
        /// <summary>
        /// Runs the login outside the RelayCommand. It calls ConnectCanExecute first and connects
        /// only when that returns true, and it swallows any exception from either step.
        /// </summary>
        [Command]
        public void MyGo(object obj)
        {
            try
            {
                if (ConnectCanExecute(null))
                    ExecuteConnect(null);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Asks the main menu to remove the tab whose id is "submenuView". A failure is reported in
        /// a plain MessageBox.
        /// </summary>
        [Command]
        public void CloseSubMenu()
        {
            try
            {
                DevAVDbViewModel.DefaultMenu.RemoveByid("submenuView");
            }
            catch (Exception ex)
            {

                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Receives the TileLayoutControl from the view and routes its TileClick events to
        /// _tilelayout_TileClick. If obj is not a TileLayoutControl, the cast gives null and the
        /// subscription throws. That exception is swallowed and _istileloaded stays false, so a
        /// later call can try again.
        /// </summary>
        [Command]
        public void GetTileLayoutControl(object obj)
        {
            try
            {
                if (_istileloaded)
                    return;
                if (obj != null)
                {
                    this._tilelayout = obj as TileLayoutControl;
                    this._tilelayout.TileClick += new EventHandler<TileClickEventArgs>(this._tilelayout_TileClick);
                    _istileloaded = true;
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// gets or sets default panel visibility
        /// </summary>
        public bool ShowDefaultPanel
        {
            get { return _showDefaultPanel; }
            set { _showDefaultPanel = value; }
        }

        /// <summary>
        /// gets or sets products panel visibility
        /// </summary>
        public bool ShowProductsPanel
        {
            get { return _showProductsPanel; }
            set { _showProductsPanel = value; }
        }
        /// <summary>
        /// Backing field for ProgressValue.
        /// </summary>
        int progressValue;
        public int ProgressValue
        {
            get { return progressValue; }
            set
            {
                progressValue = value;
                // The expression form of RaisePropertyChanged takes the property name from the
                // lambda rather than from a string.
                this.RaisePropertyChanged(x => x.ProgressValue);
            }
        }

        public bool IsBusy { get; set; }

        /// <summary>
        /// These lists are read from the main menu on every get, so this view model keeps no copy
        /// of its own and always shows what DevAVDbViewModel.DefaultMenu currently holds.
        /// </summary>
        public virtual IList Filtered_fichier => DevAVDbViewModel.DefaultMenu.Filtered_fichier;
        public virtual IList Filtered_vente => DevAVDbViewModel.DefaultMenu.Filtered_vente;
        public virtual IList Filtered_achat => DevAVDbViewModel.DefaultMenu.Filtered_achat;
        public virtual IList Filtered_finance => DevAVDbViewModel.DefaultMenu.Filtered_finance;
        public virtual IList Filtered_journal => DevAVDbViewModel.DefaultMenu.Filtered_journal;
        public virtual IList Filtered_stock => DevAVDbViewModel.DefaultMenu.Filtered_stock;
        public virtual IList Filtered_stat => DevAVDbViewModel.DefaultMenu.Filtered_stat;
        public virtual string SubMenuHeader { get; set; }

        /// <summary>
        /// The setter is private and is assigned only in the constructor.
        /// </summary>
        public static menuViewModel DefaultSubMenu { get; private set; }
        /// <summary>
        /// Runs one menu item given as a string. It first requires an assigned caisse, then
        /// reconciles the open cash journal for it, then dispatches on obj.ToString(). Most cases
        /// pass a rights code to mydbinit.verifdroitcaisse and return early when that gives false.
        /// The rest build a collection view model and view and show them as a tab, or open a
        /// window. Every exception, including the one from a null obj, ends in a single error box.
        /// </summary>
        [Command]
        public void ShowItem(object obj)
        {
            try
            {

                var tab = DevAVDbViewModel.DefaultMenu.Mygroupe;
                // Without an assigned caisse no item runs at all, including "myclose".
                if (mydbinit.mycaisse == null)
                {
                    DXMessageBox.Show("Erreur ,Caisse non affectée ");
                    return;
                }
                else
                {
                    //verif cloture en attente
                    var listjc = mycontext.journalcaisses.AsNoTracking().Where(x => x.caisseid == mydbinit.mycaisse.caisseid && x.isclosed == false).OrderByDescending(x => x.journalcaisseid);
                    if (listjc != null)
                    {
                        if (listjc.Any())
                        {
                            // When mycalcul.Count on the open journals of this caisse is greater
                            // than 1, every item is blocked until those journals are closed.
                            if (mycalcul.Count(listjc) > 1)
                            {

                                DXMessageBox.Show("Erreur ,Veuillez Cloturer Caisse ");
                                return;
                            }
                        }
                    }
                    // The query is ordered by journalcaisseid descending, so FirstOrDefault takes
                    // the highest id. For example, a single open journal with id 15 becomes
                    // CurrentJournalCaisse and the day counts as open. With no open journal the
                    // result is null and IsClosedJournee becomes true.
                    var obj1 = listjc.FirstOrDefault();
                    if (obj1 != null)
                    {
                        mydbinit.CurrentJournalCaisse = obj1;
                        mydbinit.IsClosedJournee = false;
                    }
                    else
                        mydbinit.IsClosedJournee = true;
                }


                switch (obj.ToString())
                {
                    // When the day is closed, a journal is opened first: mode 1 creates it
                    // directly, and any other mode shows FondCaisse. After that, if an open
                    // journal is current, the balance window, the ticket list (mode 2) or the POS
                    // window opens, in that order of precedence.
                    case "myvente":
                        if (mydbinit.IsClosedJournee)
                        {
                            if (mydbinit.modevalidationvente == 1)
                            {
                                // A separate context, disposed when the block ends, means the new
                                // journal is never tracked by mycontext.
                                using (departmentContext cc = new departmentContext())
                                {
                                    try
                                    {
                                        // The insert and the updates to mydbinit state happen
                                        // inside one transaction, which is committed only after
                                        // the current journal has been set.
                                        cc.Database.BeginTransaction();
                                        // The new journal starts with zero amounts, opening and
                                        // closing dates both set to now, and isclosed false. The
                                        // ids come from mydbinit's current user, cashier, site and
                                        // caisse. If any of these is null, the resulting exception
                                        // goes to the catch below.
                                        journalcaisse journalcaisse = new journalcaisse()
                                        {
                                            userid = mydbinit.CurrentUser.userid,
                                            employeeid = mydbinit.mycaissier.employeeid,
                                            siteid = mydbinit.mysite.siteid,
                                            dateouverture = System.DateTime.Now,
                                            datecloture = System.DateTime.Now,
                                            fondcaisse = 0,
                                            montanttheorique = 0,
                                            montantcloture = 0,
                                            isclosed = false,
                                            envoyee = false,
                                            agencebid = mydbinit.mycaisse.agencebid,
                                            caisseid = mydbinit.mycaisse.caisseid,
                                        };

                                        var resultt = cc.journalcaisses.Add(journalcaisse);
                                        cc.SaveChanges();
                                        // The entity returned by Add is the instance that was just
                                        // saved, and it becomes the current journal, which reopens
                                        // the day.
                                        mydbinit.CurrentJournalCaisse = resultt.Entity;
                                        mydbinit.IsClosedJournee = false;
                                        cc.Database.CommitTransaction();

                                    }
                                    catch (Exception ex)
                                    {
                                        // Rolls the transaction back and shows the error text. The
                                        // method then continues to the check below with whatever
                                        // journal was current before.
                                        cc.Database.RollbackTransaction();
                                        DXMessageBox.Show(ex.Message);
                                    }
                                }
                            }
                            else if (mydbinit.modevalidationvente == 2)
                            {
                                // FondCaisse handles mode 2 and every other mode through
                                // Showwindow. Whether a journal exists afterwards is left to that
                                // window, and the null check below decides what opens next.
                                mydbinit.Showwindow(new Galvalia.Views.FondCaisse());
                            }
                            else
                            {
                                mydbinit.Showwindow(new Galvalia.Views.FondCaisse());
                            }
                        }
                        // Reached both after a journal was opened above and when the day was
                        // already open. If none is current, nothing opens.
                        if (mydbinit.CurrentJournalCaisse != null)
                        {
                            if (!mydbinit.CurrentJournalCaisse.isclosed)
                            {
                                // isjournalbalance takes precedence over modevalidationvente. When
                                // it is set, the balance window opens in either mode.
                                if (mydbinit.isjournalbalance)
                                {
                                    Views.Caisse.Windowbalance ww = new Windowbalance();
                                    ww.Show();
                                }
                                else
                                {
                                    if (mydbinit.modevalidationvente == 2)
                                    {
                                        mydbinit.Showwindow(new Galvalia.Views.Listticketcard());

                                    }
                                    else
                                    {
                                        posView wind = new posView(mydbinit.CurrentJournalCaisse);
                                        wind.Show();
                                    }
                                }


                            }
                        }

                        break;
                    case "etatjournee":
                        // The journal state view opens only when a journal is current and the
                        // rights check passes.
                        if (mydbinit.CurrentJournalCaisse != null)
                        {
                            if (!mydbinit.verifdroitcaisse("079")) return;
                            etatjourneeView etatjourneeView = new etatjourneeView(mydbinit.CurrentJournalCaisse);
                            mydbinit.Showwindow(etatjourneeView);

                        }
                        break;
                    case "mycloture":
                        // Closing is offered only for a current journal that is still open.
                        // ClotureCaisse is modal, so ShowItem waits until it closes.
                        if (mydbinit.CurrentJournalCaisse != null)
                        {
                            if (!mydbinit.CurrentJournalCaisse.isclosed)
                            {
                                if (!mydbinit.verifdroitcaisse("041")) return;
                                var cloturertpv0 = new ClotureCaisse();
                                cloturertpv0.ShowDialog();
                            }
                        }

                        break;
                    case "bonentree":
                        // Each collection tab follows the same steps: create the view model
                        // through its Create factory, set ParentViewModel to this menu, use it as
                        // the view's DataContext, and hand the view to Showdetail with a title and
                        // an id string.
                        if (!mydbinit.verifdroitcaisse("050")) return;
                        string sa = "bonentreeCollectionView";
                        bonentreeCollectionViewModel mb = bonentreeCollectionViewModel.Create();
                        mb.ParentViewModel = this;
                        var cacheu = new bonentreeCollectionView() { DataContext = mb };
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(cacheu, "Bons Entrees", sa));
                        break;
                    case "fbl":
                        if (!mydbinit.verifdroitcaisse("050")) return;
                        string sfb = "fblCollectionView";
                        fblCollectionViewModel mbfb = fblCollectionViewModel.Create();
                        mbfb.ParentViewModel = this;
                        var cacheufb = new fblCollectionView() { DataContext = mbfb };
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(cacheufb, "Bon Reception", sfb));
                        break;
                    case "cticket":
                        if (!mydbinit.verifdroitcaisse("050")) return;
                        string s = "cticketCollectionView";
                        cticketCollectionViewModel m = cticketCollectionViewModel.Create();
                        m.ParentViewModel = this;
                        var cache = new cticketCollectionView() { DataContext = m };
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(cache, "Tickets", s));
                        break;

                    case "mydepense":
                        if (!mydbinit.verifdroitcaisse("057")) return;
                        string sb = "depenseCollectionView";
                        depenseCollectionViewModel mdep = depenseCollectionViewModel.Create();
                        mdep.ParentViewModel = this;
                        var cacheudep = new depenseCollectionView() { DataContext = mdep };
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(cacheudep, "Depenses", sb));
                        break;

                    case "myarticle":
                        if (!mydbinit.verifdroitcaisse("050")) return;
                        string sar = "produitCollectionView";
                        // The product list uses the generic ApiCollectionViewModel keyed by long,
                        // and no ParentViewModel is set.
                        ApiCollectionViewModel<produit, long> mart = ApiCollectionViewModel<produit, long>.Create();

                        var cachart = new produitCollectionView() { DataContext = mart };
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(cachart, "Produits", sar));
                        break;
                    case "myjournalprod":
                        // This item checks the right by name through verifdroitbyname, not by a
                        // code.
                        if (!mydbinit.verifdroitbyname("journalproduitvente")) return;
                        string sar7 = "journalproduitView";
                        journalproduitViewModel mart7 = new journalproduitViewModel();

                        var cachart7 = new journalproduitView() { DataContext = mart7 };
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(cachart7, "Journal Produits", sar7));
                        break;
                    case "mystock":
                        if (!mydbinit.verifdroitcaisse("042")) return;
                        // The stock tab opens only when Istaillecouleur is false.
                        if (!mydbinit.Istaillecouleur)
                        {
                            string srm = "stockCollectionView";
                            stockCollectionViewModel mrm = stockCollectionViewModel.Create();
                            var cacherm = new stockCollectionView() { DataContext = mrm };
                            DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(cacherm, "Stock", srm));
                        }
                        else
                        {
                            string srm = "stocktcCollectionView";
                        }
                        break;
                    case "myfournisseur":
                        if (!mydbinit.verifdroitcaisse("051")) return;
                        string sfour = "fournisseurCollectionView";
                        fournisseurCollectionViewModel mfour = fournisseurCollectionViewModel.Create();

                        var cachfour = new fournisseurCollectionView() { DataContext = mfour };
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(cachfour, "Fournisseurs", sfour));
                        break;
                    case "myclient":
                        if (!mydbinit.verifdroitcaisse("050")) return;
                        string sw = "clientCollectionView";
                        clientCollectionViewModel mw = clientCollectionViewModel.Create();

                        var cachart2w = new clientCollectionView() { DataContext = mw };
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(cachart2w, "Clients", sw));
                        break;
                    case "myjournalticket":
                        // This view model is created with new rather than a Create factory.
                        string sjt = "journalticketCollectionView";
                        journalticketCollectionViewModel mjt = new journalticketCollectionViewModel();

                        var cachart2jt = new journalticketCollectionView() { DataContext = mjt };
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(cachart2jt, "Journal des tickets", sjt));
                        break;
                    // Barcode printing opens here as a modal dialog. The tile handler shows the
                    // same view as a tab instead.
                    case "myedition":
                        if (!mydbinit.verifdroitcaisse("043")) return;

                        string sa7 = "barcodeprintView";
                        barcodeprintViewModel mart7b = new barcodeprintViewModel();

                        var cachart7b = new barcodeprintView() { DataContext = mart7b };
                        cachart7b.ShowDialog();
                        break;
                    case "myconfig":
                        if (!mydbinit.verifdroitcaisse("031")) return;
                        var conf = new retailconfigView();
                        // The handler is attached before ShowDialog, so closing the configuration
                        // window reloads the caisse parameters through Conf_Closed.
                        conf.Closed += Conf_Closed;
                        conf.ShowDialog();
                        break;
                    // Only a Yes answer clears the connection flag and shuts the application down.
                    // Any other answer leaves everything unchanged.
                    case "myclose":
                        MessageBoxResult result2 = DXMessageBox.Show(Galvalia.Localization.ViewResources.Confirmation_Caption, "Voulez Vous Quitter ?", MessageBoxButton.YesNo, MessageBoxImage.Question);
                        if (result2 != MessageBoxResult.Yes) return;
                        mydbinit.Isconnect = false;
                        System.Windows.Application.Current.Shutdown();
                        break;

                    case "mybonreception":
                        // Opens the same fblCollectionView as "fbl", but without a rights check or
                        // ParentViewModel and under the title "Bons de reception".
                        string sprojet = "fblCollectionView";
                        fblCollectionViewModel mprojetas = fblCollectionViewModel.Create();

                        var cprojetas1 = new fblCollectionView() { DataContext = mprojetas };
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(cprojetas1, "Bons de reception", sprojet));
                        break;
                    case "mydevclt":
                        string sproje = "cdevisCollectionView";
                        cdevisCollectionViewModel mproje = cdevisCollectionViewModel.Create();

                        var cprojet1 = new cdevisCollectionView() { DataContext = mproje };
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(cprojet1, "Devis", sproje));
                        break;
                   
                    case "myvendeur":
                        // The employee view is created with no DataContext assigned here.
                        if (!mydbinit.verifdroitcaisse("068")) return;
                        string semp = "employeeView";
                        var cacheemp = new Galvalia.Views.employeeView();

                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(cacheemp, "Employees", semp));

                        break;
                    case "journalcloture":
                        if (!mydbinit.verifdroitcaisse("078")) return;
                        string sjc = "journalcaisseCollectionView";
                        var cachejc = new Galvalia.Views.journalcaisseCollectionView();

                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(cachejc, "Journal Clotures", sjc));

                        break;
                    case "mycaissier":
                        break;
                }
            }
            catch (Exception ex)
            {
                // All failures in ShowItem end here, after any state already set in mydbinit has
                // been left as it is.
                DXMessageBox.Show("Erreur", ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Runs after the configuration window closes and reloads the caisse parameters. Any error
        /// is swallowed.
        /// </summary>
        private void Conf_Closed(object? sender, EventArgs e)
        {
            try
            {
                mydbinit.initparamscaisse();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Hands DevAVDbViewModel.DefaultMenu.MyNavigate the first entry of Myinitlink whose
        /// libelle equals the tag's text. When none matches, FirstOrDefault passes null. A null tag
        /// throws, and the error is shown in the box below.
        /// </summary>
        [Command]
        public void MyNavigateTo(object tag)
        {
            try
            {
                DevAVDbViewModel.DefaultMenu.MyNavigate(DevAVDbViewModel.DefaultMenu.Myinitlink.Where(x => x.libelle == tag.ToString()).FirstOrDefault());
            }
            catch (Exception ex)
            {
                DXMessageBox.Show("Erreur", ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// A second dispatcher, keyed by the clicked tile's Name. Rights codes here come from the
        /// tile's Tag rather than from constants. A tile without a Tag throws on ToString when it
        /// reaches a rights check, and the error is shown below.
        /// </summary>
        private async void _tilelayout_TileClick(object sender, TileClickEventArgs e)
        {
            try
            {
                switch (e.Tile.Name)
                {
                    case "myvente":
                        // Unlike ShowItem, this handler does not query journals again. It relies
                        // on IsClosedJournee and CurrentJournalCaisse as they were last set, and
                        // it always shows FondCaisse modally, whatever modevalidationvente is.
                        if (mydbinit.IsClosedJournee)
                        {
                            Galvalia.Views.FondCaisse FondCaisse = new Galvalia.Views.FondCaisse();
                            FondCaisse.ShowDialog();

                        }
                        if (mydbinit.CurrentJournalCaisse != null)
                        {
                            // Opens the POS window directly, with no check of isclosed or of the
                            // balance setting.
                            posView wind = new posView(mydbinit.CurrentJournalCaisse);
                            wind.Show();
                        }
                        break;
                    case "mycloture":
                        if (mydbinit.CurrentJournalCaisse != null)
                        {
                            if (!mydbinit.verifdroitcaisse(e.Tile.Tag.ToString())) return;

                            ClotureCaisse cloturertpv0 = new ClotureCaisse();
                            cloturertpv0.ShowDialog();
                        }
                        break;
                    case "myarticle":
                        string sar = "produitCollectionView";
                        ApiCollectionViewModel<produit, long> mart = ApiCollectionViewModel<produit, long>.Create();

                        var cachart = new produitCollectionView() { DataContext = mart };
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(cachart, "Produits", sar));
                        break;
                    case "mystock":
                        if (!mydbinit.verifdroitcaisse(e.Tile.Tag.ToString())) return;
                        string sar2 = "stockView";
                        break;
                    case "myfournisseur":
                        string sfour = "fournisseurCollectionView";
                        fournisseurCollectionViewModel mfour = fournisseurCollectionViewModel.Create();

                        var cachfour = new fournisseurCollectionView() { DataContext = mfour };
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(cachfour, "Fournisseurs", sfour));
                        break;
                    case "myclient":
                        string sw = "clientCollectionView";
                        clientCollectionViewModel mw = clientCollectionViewModel.Create();

                        var cachart2w = new clientCollectionView() { DataContext = mw };
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(cachart2w, "Clients", sw));
                        break;
                    case "myjournal":
                        string sq = "journalticketCollectionView";
                        journalticketCollectionViewModel mq = new journalticketCollectionViewModel();

                        var cachart2q = new journalticketCollectionView() { DataContext = mq };
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(cachart2q, "Journal des tickets", sq));
                        break;
                    // Here the barcode print view opens as a tab, while ShowItem shows it as a
                    // dialog.
                    case "myedition":
                        if (!mydbinit.verifdroitcaisse(e.Tile.Tag.ToString())) return;
                        string sa = "barcodeprintView";
                        barcodeprintViewModel mart7b = new barcodeprintViewModel();

                        var cachart7b = new barcodeprintView() { DataContext = mart7b };
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(cachart7b, "Code à barre", sa));
                        break;
                    // Only the rights check runs for this tile.
                    case "myconfig":
                        if (!mydbinit.verifdroitcaisse(e.Tile.Tag.ToString())) return;
                        break;
                    case "myclose":
                        MessageBoxResult result2 = DXMessageBox.Show(Galvalia.Localization.ViewResources.Confirmation_Caption, "Voulez Vous Quitter ?", MessageBoxButton.YesNo, MessageBoxImage.Question);
                        if (result2 != MessageBoxResult.Yes) return;
                        mydbinit.Isconnect = false;
                        System.Windows.Application.Current.Shutdown();
                        break;
                    case "myvendeur":
                        if (!mydbinit.verifdroitcaisse(e.Tile.Tag.ToString())) return;
                        // This tile opens vendeurCollectionView, whereas the "myvendeur" item in
                        // ShowItem opens employeeView.
                        string sar777 = "vendeurCollectionView";
                        vendeurCollectionViewModel mart77 = new vendeurCollectionViewModel();

                        var cachart777 = new vendeurCollectionView() { DataContext = mart77 };
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(cachart777, "vendeurs", sar777));
                        break;
                    case "myventefalsh":
                        break;
                    case "mycaissier":
                        break;
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show("Erreur", ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }


        /// <summary>
        /// Called when the Current View is loaded. Sets UserControl.
        /// </summary>
        /// <param name="obj"></param>
        private bool _isloaded;
        /// <summary>
        /// Stores the view's UserControl the first time a non-null object arrives, and ignores
        /// later calls. A non-UserControl gives null on the cast and then throws on the Unloaded
        /// subscription. That is swallowed and leaves _isloaded false.
        /// </summary>
        [Command]
        public void ViewLoaded(object obj)
        {
            try
            {

                if (_isloaded)
                    return;
                if (obj != null)
                {
                    mymenu = obj as UserControl;
                    mymenu.Unloaded += this.Mymenu_Unloaded;
                    _isloaded = true;
                }
            }
            catch (Exception)
            {
            }
        }

        private void Mymenu_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Backing field for whether the login popup is open.
        /// </summary>
        private bool _firstPopupIsOpen;

        /// <summary>
        /// Gets/sets whether the first Popup is open.
        /// </summary>
        public bool FirstPopupIsOpen
        {
            get { return _firstPopupIsOpen; }
            set
            {
                _firstPopupIsOpen = value;
                this.RaisePropertyChanged(x => x.FirstPopupIsOpen);
            }
        }


        /// <summary>
        /// Set by GetPopup and kept for the life of the view model.
        /// </summary>
        private Popup mypopup;

        /// <summary>
        /// Keeps the Popup, centers it on the menu and shows it.
        /// </summary>
        /// <param name="obj"></param>
        [Command]
        public void GetPopup(object obj)
        {
            try
            {
                if (obj != null)
                {
                    mypopup = obj as Popup;
                    // mymenu comes from ViewLoaded, so that command has to run first for the popup
                    // to centre on the menu.
                    mypopup.PlacementTarget = mymenu;
                    mypopup.Placement = System.Windows.Controls.Primitives.PlacementMode.Center;
                    // Showing the popup also logs the current user out, so loading it always
                    // starts from a disconnected state.
                    ShowPopup();
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Opens the login popup and ends any session. It clears mydbinit.CurrentUser and the login
        /// text and sets both connection flags to false, so the menu stays disconnected until
        /// ExecuteConnect succeeds.
        /// </summary>
        [Command]
        public void ShowPopup()
        {
            try
            {
                FirstPopupIsOpen = true;
                RaisePropertyChanged("FirstPopupIsOpen");
                mydbinit.CurrentUser = null;
                MycurrentLogin = null;
                RaisePropertyChanged("MycurrentLogin");
                mydbinit.Isconnect = false;
                ISConnect = false;
                RaisePropertyChanged("ISConnect");
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Closes the login popup and re-enables the menu. It needs mymenu from ViewLoaded, and
        /// ExecuteConnect calls it after a successful login.
        /// </summary>
        [Command]
        public void HidePopup()
        {
            try
            {
                mymenu.IsEnabled = true;
                FirstPopupIsOpen = false;
                RaisePropertyChanged("FirstPopupIsOpen");
            }
            catch (Exception ex)
            {
                mymenu.IsEnabled = true;
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
    }
}
