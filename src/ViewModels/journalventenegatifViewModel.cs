/*
 * Backs a product-journal grid screen. It holds the filter state (date range, sales/purchase/stock
 * flags and several multi-selections), chooses a saved grid layout from the "journalproduitView"
 * list, and builds the grid's columns and total summaries from that layout when the view hands
 * over its GridControl. MyPrint sends the grid's visible rows to a report. A BackgroundWorker
 * started by InstigateWorkCommand runs Valider on the UI dispatcher inside a grid update batch
 * while it reports progress. A lazily created database context is shared by layout lookup and
 * column building, and loadgrid2 must run before MyPrint because MyPrint reads the grid that
 * loadgrid2 captures.
 */
using Galvalia.Common;
using Galvalia.Model;
using Galvalia.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Grid;
using Microsoft.EntityFrameworkCore;
using TableView = DevExpress.Xpf.Grid.TableView;
using System.Linq.Expressions;
using System.Windows;

namespace Galvalia.ViewModels
{
    public partial class journalventenegatifViewModel : ViewModelBase
    {
        /// <summary>
        /// Backing field for mycontext; it stays null until the first read of mycontext.
        /// </summary>
        private departmentContext _context;
        protected departmentContext mycontext
        {
            // The first read creates a departmentContext and later reads reuse it, so
            // Affectcolumns and Lookupviews query through the same context.
            get { return _context ?? (_context = new departmentContext()); }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }

        #region Propriete de Barre de Progression
        /// <summary>
        /// Assigned in the constructor after the command is created; the command's lambda only
        /// reads this field when it executes.
        /// </summary>
        private readonly BackgroundWorker worker;
        public virtual int Delay { get; set; }
        public virtual int Progress { get; set; }
        public virtual int MaxProgress { get; set; }
        protected virtual ISplashScreenService SplashScreenService { get { return null; } }

        private readonly ICommand instigateWorkCommand;
        private int _currentProgress;
        private bool _ProgressVisibility;
        #endregion

        /// <summary>
        /// Written by the worker callbacks, but the ISBUSY getter ignores it and derives its value
        /// from the worker, so writes here only accompany change notifications.
        /// </summary>
        private bool _ISBUSY = true;
        private bool _isfirst = true;
        /// <summary>
        /// Stays true in this class, so only _is_first decides whether a Myviewid change broadcasts
        /// a refresh message.
        /// </summary>
        private bool refrechcolumns = true;
        public IGridUpdateService GridUpdateService
        {
            // Resolved on every access, so it is null whenever no IGridUpdateService is
            // registered, and DoWork then skips all grid work.
            get { return GetService<IGridUpdateService>(); }
        }


        public virtual ObservableCollection<Column> Columns { get; set; }

        private bool _isopen = false;



        /// <summary>
        /// Order matters: the filters are set first, then the layout is chosen, then the worker is
        /// wired. Any exception ends the constructor silently. If it happens before the worker is
        /// assigned, worker stays null and ISBUSY reads true.
        /// </summary>
        public journalventenegatifViewModel()
        {
            try
            {
                Delay = 10;
                datedebut = DateTime.Now.Date;
                datefin = DateTime.Now.Date;

                ISVENTE = true;
                ISACHAT = true;
                ISSTOCK = true;
                this.remplir_griddet();

                // Each read of Lookupviews queries the database again, so the default and fallback
                // lookups can run two separate queries.
                var defview = Lookupviews?.Where(x => x.isdefault == true).FirstOrDefault();
                if (defview != null)
                {
                    // _is_first is still true here, so this assignment raises a change
                    // notification but sends no "Myviewrefrech" message.
                    Myviewid = defview.masterviewid;
                }
                else
                {
                    // Fallback when no layout is marked as default: the first layout flagged
                    // standard is used. If neither exists, Myviewid stays 0.
                    defview = Lookupviews?.Where(x => x.standard == true).FirstOrDefault();
                    if (defview != null)
                    {
                        Myviewid = defview.masterviewid;
                        RaisePropertyChanged("Myviewid");
                    }
                }
                // The lambda looks up the worker field at execution time, so it does not matter
                // that the worker is created on the next line. Passing null as the second argument
                // means the command is always enabled.
                instigateWorkCommand = new RelayCommand(o => worker.RunWorkerAsync(), null);
                worker = new BackgroundWorker();
                worker.WorkerSupportsCancellation = true;
                worker.DoWork += new DoWorkEventHandler(DoWork);
                worker.ProgressChanged += new ProgressChangedEventHandler(ProgressChanged);
                worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Worker_RunWorkerCompleted);


            }
            catch (Exception ex)
            {
                return;
            }
        }

        #region Barre de Progression
        public ICommand InstigateWorkCommand
        {
            get
            {
                return instigateWorkCommand;
            }
        }

        /// <summary>
        /// Runs when DoWork finishes or throws. It hides the progress bar, resets progress to 0 and
        /// notifies ISBUSY so bound controls re-read it from the now idle worker.
        /// </summary>
        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                _ProgressVisibility = false;
                RaisePropertyChanged("ProgressVisibility");
                CurrentProgress = 0;
                RaisePropertyChanged("CurrentProgress");
                _ISBUSY = true;
                RaisePropertyChanged("ISBUSY");
                RaisePropertyChanged();
            }
            catch (Exception rx)
            {
                ISBUSY = true;
                RaisePropertyChanged("ISBUSY");
            }

        }

        public bool ISBUSY
        {
            // The value is inverted: it reads true when there is no worker or the worker is idle,
            // so it suits enabling controls rather than showing a busy indicator.
            get { return worker == null ? true : !worker.IsBusy; }
            set
            {

                if (_ISBUSY == value)
                    return;
                _ISBUSY = value;
                RaisePropertyChanged("ISBUSY");

            }
        }
        public int CurrentProgress
        {
            get { return _currentProgress; }
            // Notifies only on an actual change, so reporting the same percentage twice raises
            // nothing.
            private set
            {
                if (_currentProgress != value)
                {
                    _currentProgress = value;
                    RaisePropertyChanged("CurrentProgress");
                }
            }
        }
        public bool ProgressVisibility
        {
            get { return _ProgressVisibility; }
            private set
            {
                if (_ProgressVisibility != value)
                {
                    _ProgressVisibility = value;
                    RaisePropertyChanged("ProgressVisibility");
                }
            }
        }
        private void ProgressChanged(object sender,
        ProgressChangedEventArgs e)
        {
            // Copies the worker's reported percentage into CurrentProgress, which raises the
            // change only if the value differs.
            CurrentProgress = e.ProgressPercentage;
        }
        /// <summary>
        /// Runs on a worker thread while holding SyncRoot. It opens a grid update batch, counts
        /// progress from 0 to 99 with 2 ms pauses, and at count 30 runs Valider on the UI thread.
        /// Dispatcher.Invoke blocks, so the loop waits there until Valider returns. EndUpdate
        /// follows the loop, so the grid redraws once. The last value written is 99, and the
        /// completion handler then resets it to 0.
        /// </summary>
        private void DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                lock (SyncRoot)
                {
                    ISBUSY = false;
                    RaisePropertyChanged("ISBUSY");

                    if (this.GridUpdateService != null)
                    {
                        this.GridUpdateService.BeginUpdate();
                        _ProgressVisibility = true;
                        RaisePropertyChanged("ProgressVisibility");
                        for (int count = 0; count < 100; count++)
                        {
                            Thread.Sleep(2);
                            // Writes the field directly and raises the notification on every pass,
                            // bypassing the change check in the CurrentProgress setter.
                            _currentProgress = count;
                            RaisePropertyChanged("CurrentProgress");
                            if (count == 30)
                            {
                                Application.Current.Dispatcher.Invoke(new Action(Valider));
                            }
                        }
                        this.GridUpdateService.EndUpdate();

                    }



                }


            }
            catch (Exception rx)
            {
                // An exception here still leads to the completion handler, and this line
                // re-notifies ISBUSY so the UI re-reads it.
                ISBUSY = true;
                RaisePropertyChanged("ISBUSY");
            }
        }

        #endregion

        #region Configuration des colonnes

        [Command]
        public void ConfigMasterView(string classename)
        {
            try
            {
                // The table and editor names are fixed, so every call opens the layout editor for
                // journalproduitView.
                var tablename = "journalproduitView";
                var editname = "EditMasterjournalproduitView";

                var mydetailViewModel = detailMasterViewModel.Create(null, tablename, editname);


                // Sets the parent link before the tab is shown, so the editor's view model can
                // reach this screen.
                mydetailViewModel.ParentViewModel = this;
                var mytab = new TabItem(new EditMasterView(null) { DataContext = mydetailViewModel }, "MasterViewjournalproduit", editname, null);
                DevAVDbViewModel smodel = DevAVDbViewModel.DefaultMenu;

                // Opens the editor as a tab through the shared default menu view model.
                smodel.Showdetail(mytab);



            }
            catch (Exception ex)
            {
                DXMessageBox.Show("Ereur", ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);

            }
        }

        [Command]
        public void ViewLoaded(object obj)
        {
            try
            {
                if (_isfirst)
                {
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);

            }
        }
        #endregion

        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);
            try
            {
                if (parameter != null)
                {
                }
            }
            catch (System.Exception ex)
            {
                throw;
            }
        }


        /// <summary>
        /// Raises a notification on every set, even when the value is unchanged.
        /// </summary>
        public bool ISOPEN
        {
            get => _isopen;
            set
            {
                _isopen = value;
                RaisePropertyChanged(() => ISOPEN);
            }
        }

        public virtual bool isregroupe { get; set; }
        public virtual bool Journalstock { get; set; }
        public virtual bool ISVENTE { get; set; }
        public virtual bool ISACHAT { get; set; }
        public virtual bool ISSTOCK { get; set; }
        private bool _is_first = true;

        private ObservableCollection<object> selectedfamilles;
        /// <summary>
        /// When mycalcul.Count reports zero for the incoming collection, the setter returns without
        /// storing it, so the previous selection stays. The same guard appears on every Selected…
        /// collection below, so none of them can be replaced by an empty collection through its
        /// setter.
        /// </summary>
        public ObservableCollection<object> Selectedfamilles
        {
            get { return selectedfamilles; }
            set
            {
                if (mycalcul.Count(value) == 0) return;
                selectedfamilles = value;
                RaisePropertyChanged(() => Selectedfamilles);
            }
        }

        private ObservableCollection<object> selectedsousfamilles;
        public ObservableCollection<object> Selectedsousfamilles
        {
            get { return selectedsousfamilles; }
            set
            {
                if (mycalcul.Count(value) == 0) return;
                selectedsousfamilles = value;
                RaisePropertyChanged(() => Selectedsousfamilles);
            }
        }

        private ObservableCollection<object> selectedcategorys;
        public ObservableCollection<object> Selectedcategorys
        {
            get { return selectedcategorys; }
            set
            {
                if (mycalcul.Count(value) == 0) return;
                selectedcategorys = value;
                RaisePropertyChanged(() => Selectedcategorys);
            }
        }
        /// <summary>
        /// Same zero-count guard as Selectedfamilles.
        /// </summary>
        private ObservableCollection<object> selectedventes;
        public ObservableCollection<object> Selectedventes
        {
            get { return selectedventes; }
            set
            {
                if (mycalcul.Count(value) == 0) return;
                selectedventes = value;
                RaisePropertyChanged(() => Selectedventes);
            }
        }

        private ObservableCollection<object> selectedachats;
        public ObservableCollection<object> Selectedachats
        {
            get { return selectedachats; }
            set
            {
                if (mycalcul.Count(value) == 0) return;
                selectedachats = value;
                RaisePropertyChanged(() => Selectedachats);
            }
        }

        private ObservableCollection<object> selectedstocks;
        public ObservableCollection<object> Selectedstocks
        {
            get { return selectedstocks; }
            set
            {
                if (mycalcul.Count(value) == 0) return;
                selectedstocks = value;
                RaisePropertyChanged(() => Selectedstocks);
            }
        }

        /// <summary>
        /// Same zero-count guard as Selectedfamilles.
        /// </summary>
        private ObservableCollection<object> selectedsites;
        public ObservableCollection<object> Selectedsites
        {
            get { return selectedsites; }
            set
            {
                if (mycalcul.Count(value) == 0) return;
                selectedsites = value;
                RaisePropertyChanged(() => Selectedsites);
            }
        }

        #region "Entities selectioné par mat"
        private produit _SelectedProduct;
        /// <summary>
        /// Notifies only when == reports a different value. SelectedClient and SelectedFournisseur
        /// follow the same rule.
        /// </summary>
        public produit SelectedProduct
        {
            get { return _SelectedProduct; }
            set
            {
                if (_SelectedProduct == value) return;
                _SelectedProduct = value;
                this.RaisePropertyChanged(x => x.SelectedProduct);
            }
        }

        private client _SelectedClient;
        public client SelectedClient
        {
            get { return _SelectedClient; }
            set
            {
                if (_SelectedClient == value) return;
                _SelectedClient = value;
                this.RaisePropertyChanged(x => x.SelectedClient);
            }
        }

        private fournisseur _SelectedFournisseur;
        public fournisseur SelectedFournisseur
        {
            get { return _SelectedFournisseur; }
            set
            {
                if (_SelectedFournisseur == value) return;
                _SelectedFournisseur = value;
                this.RaisePropertyChanged(x => x.SelectedFournisseur);
            }
        }

        /// <summary>
        /// Nullable, unlike the client and supplier ids, so "no product chosen" can be stored as
        /// null.
        /// </summary>
        public virtual long? Myproduitid { get; set; }
        public virtual long Myclientid { get; set; }
        public virtual long Myfournisseurid { get; set; }
        #endregion

        #region Barre Taches
        private Syncfusion.Windows.Tools.Controls.TaskBar mytask;

        [Command]
        public void loadtask(object obj)
        {
            try
            {
                // Keeps the first non-null object passed in; later calls leave mytask unchanged.
                // An object that is not a TaskBar makes the cast throw, and the message is shown
                // in a box.
                if (obj != null && mytask == null)
                {
                    mytask = (Syncfusion.Windows.Tools.Controls.TaskBar)obj;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region Master Grid
        private DevExpress.Xpf.Grid.GridControl mygrid;

        [Command]
        public void loadgrid2(object obj)
        {
            try
            {
                // Captures the grid only once and builds its columns from the layout id chosen in
                // the constructor.
                if (obj != null && mygrid == null)
                {
                    mygrid = (DevExpress.Xpf.Grid.GridControl)obj;
                    this.Affectcolumns((DevExpress.Xpf.Grid.GridControl)mygrid, Myviewid, "journalproduitView");
                }
                // Cleared even when obj is null. After this, any change to Myviewid sends
                // "Myviewrefrech".
                _is_first = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Reads the layout header for classename and viewid. If it exists, the method turns the
        /// layout's visible detail rows, sorted by ordree, into Column objects, publishes them
        /// through Columns and, when showsummary is set, appends total summaries to griddata.
        /// Nothing happens when no layout is found, and any exception is swallowed, which can leave
        /// the grid only partly configured.
        /// </summary>
        public void Affectcolumns(DevExpress.Xpf.Grid.GridControl griddata, int viewid, string classename)
        {
            try
            {
                var mymasterview = mydbinit.GetMasterview(classename, viewid, mycontext);
                if (mymasterview != null)
                {
                    griddata.View.ShowSearchPanelMode = DevExpress.Xpf.Grid.ShowSearchPanelMode.Default;


                    // The auto-filter row is turned on only when the position is exactly
                    // "FixedTop" and the grid has a TableView stored in its resources under the
                    // key "TableView".
                    if (mymasterview.filterrowposition == "FixedTop")
                    {
                        var mytable = griddata.Resources["TableView"] as TableView;
                        if (mytable != null)
                        {
                            mytable.ShowAutoFilterRow = true;
                        }
                    }
                    // Read without change tracking; rows with visible false never become columns.
                    var listdet = mycontext.masterviewdets.AsNoTracking().Where(x => x.masterviewid == viewid && x.visible == true).OrderBy(x => x.ordree).ToList();

                    var Allcolumsn = new List<Column>();
                    var totalcol = new List<Column>();

                    foreach (var item in listdet)
                    {

                        // When two detail rows share a libelle, only the first one in ordree order
                        // becomes a column.
                        var check = Allcolumsn.Where(x => x.FieldName == item.libelle).FirstOrDefault();
                        if (check == null)
                        {
                            // Mapping: "System.Decimal" becomes a Decimal column with the default
                            // format "{0:### ##0.000}", "System.Boolean" a Bool column,
                            // "System.DateTime" a Date column with the default "dd/MM/yyyy", and
                            // anything else a String column. A non-empty displayformat overrides
                            // the default. Only the Decimal and String branches pass istotal
                            // through.
                            if (item.coltype == "System.Decimal")
                            {
                                Allcolumsn.Add(new Column(item.libelle, item.caption, FieldTypes.Decimal,
                            !string.IsNullOrEmpty(item.displayformat) ? item.displayformat : "{0:### ##0.000}", item.largeur, item.minlargeur, item.maxlargeur, item.istotal));
                            }
                            else
                                if (item.coltype == "System.Boolean")
                            {
                                Allcolumsn.Add(new Column(item.libelle, item.caption, FieldTypes.Bool,
                  item.displayformat, item.largeur, item.minlargeur, item.maxlargeur));
                            }
                            else
                                    if (item.coltype == "System.DateTime")
                            {
                                Allcolumsn.Add(new Column(item.libelle, item.caption, FieldTypes.Date,
                !string.IsNullOrEmpty(item.displayformat) ? item.displayformat : "dd/MM/yyyy", item.largeur, item.minlargeur, item.maxlargeur));
                            }
                            else
                            {
                                Allcolumsn.Add(new Column(item.libelle, item.caption, FieldTypes.String,
                            item.displayformat, item.largeur, item.minlargeur, item.maxlargeur, item.istotal));
                            }
                        }
                    }


                    // Replaces the whole collection instead of editing it, so any binding must
                    // pick up the new instance.
                    Columns = new ObservableCollection<Column>(Allcolumsn);
                    if (mymasterview.showsummary)
                    {
                        // Example: with columns A (String, not total) and B (Decimal, total), A
                        // gets a Count summary shown as "{0}" and B gets a Sum summary using its
                        // Mask. Summaries are appended to the existing TotalSummary, not replacing
                        // it.
                        var col = Allcolumsn.Where(x => !x.Istotal).FirstOrDefault();
                        if (col != null)
                        {
                            griddata.TotalSummary.Add(new GridSummaryItem()
                            {
                                SummaryType = DevExpress.Data.SummaryItemType.Count,
                                FieldName = col.FieldName,
                                DisplayFormat = "{0}",
                            });
                        }


                        foreach (var itemc in Allcolumsn.Where(x => x.Istotal))
                        {
                            griddata.TotalSummary.Add(new GridSummaryItem()
                            {
                                SummaryType = DevExpress.Data.SummaryItemType.Sum,
                                FieldName = itemc.FieldName,
                                DisplayFormat = itemc.Mask,
                            });
                        }
                    }
                }
            }
            catch (Exception rx)
            {
            }
        }

        [Command]
        public void MyPrint(object obj)
        {
            try
            {
                var paramstring = "";
                var temelems = new MyMasterObjectSource();

                // Takes the rows the grid currently shows, so filtering and grouping in the grid
                // shape the report. Items that are not journalproduit become null entries. If the
                // grid has not been captured yet, this throws and the catch ends the call with no
                // report.
                var journaux = new ObservableCollection<journalproduit>((mygrid.VisibleItems as ObservableCollection<object>).Select(x => x as journalproduit).ToList());

                // A missing date is printed as a dotted placeholder. For example, with only
                // datedebut set, the text is "Periode DU : " plus its short date, followed by " AU
                // : .................".
                if (datedebut.HasValue) paramstring += ("Periode DU : " + datedebut.Value.ToShortDateString()); else paramstring += ("Periode DU : " + ".................");
                if (datefin.HasValue) paramstring += (" AU : " + datefin.Value.ToShortDateString()); else paramstring += (" AU : " + ".................");

                temelems.journalproduits = journaux;
                temelems.paramstring = paramstring;

                // The report is chosen by the fixed name "journalventenegatif" and receives both
                // the rows and the period text through temelems.
                mycalcul.ShowReport(temelems, "journalventenegatif");
            }
            catch (Exception ex)
            {
            }

        }


        #endregion

        #region Dossier Masterd et detail
        private void remplir_griddet()
        {
        }



        private journalproduit mycurrentjournal;
        public journalproduit Mycurrentjournal
        {
            get
            {
                return mycurrentjournal;
            }
            set
            {
                // Skips the notification when == reports the same value.
                if (mycurrentjournal == value) return;
                mycurrentjournal = value;
                this.RaisePropertyChanged("Mycurrentjournal");
            }
        }

        private ObservableCollection<journalproduit> _detjournalproduits;
        public ObservableCollection<journalproduit> detjournalproduits
        {
            get
            {
                try
                {
                    return _detjournalproduits;
                }
                catch (Exception ex)
                {

                }
                return null;
            }
            set
            {
                // Unlike Mycurrentjournal, this raises a notification on every set.
                _detjournalproduits = value;
                this.RaisePropertyChanged("detjournalproduits");

            }
        }
        public Syncfusion.UI.Xaml.Grid.SfDataGrid grid_detail2 { get; set; }
        #endregion
        #region Vue Associer

        public int Myviewid
        {
            get { return _Myviewid; }
            set
            {
                _Myviewid = value;
                this.RaisePropertyChanged(x => x.Myviewid);
                // Once the grid has been loaded (_is_first false), each assignment broadcasts the
                // string "Myviewrefrech" through the default Messenger, even if the id is
                // unchanged.
                if (!_is_first && refrechcolumns)
                    Messenger.Default.Send("Myviewrefrech");

            }
        }

        public masterview Selectedview
        {
            get { return _Selectedview; }
            set
            {
                _Selectedview = value;
                this.RaisePropertyChanged(x => x.Selectedview);
            }
        }



        private masterview _Selectedview;
        private List<masterview> _view;
        private int _Myviewid;

        /// <summary>
        /// Every get re-queries the layouts for "journalproduitView" and overwrites _view, so a
        /// list assigned through the setter is replaced on the next read. On an exception the
        /// getter returns null, which the constructor's ?. calls tolerate.
        /// </summary>
        public List<masterview> Lookupviews
        {
            get
            {
                try
                {
                    _view = mydbinit.GetListMasterview("journalproduitView", mycontext);
                    return _view;
                }
                catch (Exception rx)
                {


                }
                return null;
            }
            set
            {
                _view = value;
                this.RaisePropertyChanged(x => x.Lookupviews);
            }
        }
        #endregion

        #region Lookup
        /// <summary>
        /// The client, supplier and product lookups start as empty collections. The lists below
        /// stay null until they are assigned.
        /// </summary>
        private ObservableCollection<client> _LookUpclients = new ObservableCollection<client>();
        private ObservableCollection<fournisseur> _LookUpfournisseurs = new ObservableCollection<fournisseur>();
        private ObservableCollection<produit> _LookUpproduits = new ObservableCollection<produit>();

        private ObservableCollection<TypeDoc> _ventes;
        private ObservableCollection<TypeDoc> _achats;
        private ObservableCollection<TypeDoc> _stocks;
        private ObservableCollection<site> _sites;
        private ObservableCollection<category> _categorys;
        private ObservableCollection<sousfamille> _sousfamilles;
        private ObservableCollection<famille> _familles;
        #endregion
    }
}
