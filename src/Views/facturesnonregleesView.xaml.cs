/*
 * Lists cfacture, cavoir and creglement records above a 0.1 threshold, measured on netapayer or,
 * for creglement, on montantnet minus acompteimpaye, and shows them in mygrid, mygrid3 and
 * mygrid2. The lists can be narrowed by an optional date-and-hour range, by sites, client zones,
 * client and employee. The control is its own DataContext and shares one lazily created
 * departmentContext across lookup properties, queries and column setup. afficher runs the queries
 * after initcolumns has built mygrid's columns once from stored masterview and masterviewdets
 * records, creating a default view record when this class has none. A BackgroundWorker animates
 * progress and calls afficher on the UI thread partway through its loop, and two print routines
 * turn the loaded rows into report models for mycalcul.ShowReport.
 */
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using System.Windows;
using static Galvalia.Common.RelayCommand;
using Microsoft.EntityFrameworkCore;
using DevExpress.Xpf.Grid.LookUp;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Data;
using DevExpress.Data.Filtering.Helpers;
using System.Windows.Input;
using Galvalia.Model;
using System.Windows.Media;
using ICommand = System.Windows.Input.ICommand;
using MessageBox = System.Windows.Forms.MessageBox;
using DevExpress.Xpf.Bars;
using System.Diagnostics;
using Column = Galvalia.Column;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.XlsIO;
using Syncfusion.Windows.Shared;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour facturesnonregleesView.xaml
    /// </summary>
    public partial class facturesnonregleesView : UserControl
    {
        #region Membres

        #region Ventes

        /// <summary>
        /// L'entité 
        /// </summary>
        /// 

       private Galvalia.Model.departmentContext _context;

        #endregion
        #endregion

        /// <summary>
        /// Handlers receive the property names passed to RaisePropertyChanged; because DataContext
        /// is the control itself, these names refer to the control's own properties.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when no handler is attached, so properties can be set during construction
        /// before any binding subscribes.
        /// </summary>
        void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Together with _is_first, decides whether the Myviewid setter broadcasts the
        /// "Myviewrefrech" message; the message goes out only when _is_first is false and this flag
        /// is true.
        /// </summary>
        bool refrechcolumns = true;
        /// <summary>
        /// Created in the constructor after the command that starts it, and read by ISBUSY, which
        /// reports true while this is still null.
        /// </summary>
        private readonly BackgroundWorker worker;
        /// <summary>
        /// The lambda stored here reads the worker field when the command executes, not when the
        /// command is built, so assigning worker a few lines later is enough as long as the command
        /// is not run first.
        /// </summary>
        private readonly ICommand instigateWorkCommand;
        bool _is_first = true;
        private object _SelectedGroupe;

        /// <summary>
        /// InitializeComponent must run before the named grids are used. After it, the control
        /// becomes its own binding source and picks a starting view: the first masterview flagged
        /// isdefault, else the first flagged standard. Then it builds the start command and the
        /// worker. Exceptions from either stage are shown in a message box instead of failing
        /// construction.
        /// </summary>
        public facturesnonregleesView()
        {
            try
            {
                InitializeComponent();
                DataContext = this;
                try
                {
                    // Lookupviews runs a fresh query on every read and returns null on failure;
                    // the null-conditional turns that null into a null masterview1, which leads to
                    // the fallback branch. That branch reads the property, and so queries, a
                    // second time.
                    Model.masterview masterview1 = Lookupviews?.Where(x => x.isdefault == true).FirstOrDefault();

                    if (masterview1 != null)
                    {
                        // Goes through the Myviewid setter, which raises the notification; while
                        // _is_first is still true, the setter does not send the messenger message.
                        Myviewid = masterview1.masterviewid;
                    }
                    else
                    {
                        Model.masterview masterview = Lookupviews?.Where(x => x.standard == true).FirstOrDefault();
                        if (masterview != null)
                        {
                            Myviewid = masterview.masterviewid;
                            RaisePropertyChanged("Myviewid");
                        }
                    }
                    // BackgroundWorker.RunWorkerAsync throws InvalidOperationException if a run is
                    // already in progress, so executing the command twice quickly raises that
                    // exception from the command.
                    instigateWorkCommand = new Common.RelayCommand(o =>
                    {
                        worker.RunWorkerAsync();
                    });

                    worker = new BackgroundWorker();
                    // DoWork writes _currentProgress itself instead of calling ReportProgress, so
                    // the ProgressChanged handler attached below does not drive the value during a
                    // run.
                    worker.WorkerSupportsCancellation = true;
                    worker.DoWork += DoWork;
                    worker.ProgressChanged += ProgressChanged;
                    // When the run was started from the UI thread, the completed handler returns
                    // to that thread, which makes it a place where bound state can be reset.
                    worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
                }
                catch (Exception e)
                {
                    DXMessageBox.Show(e.Message);
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Created on first access and then reused for every lookup, query and column lookup in
        /// this control. The queries below use AsNoTracking, so their results are not added to this
        /// context's change tracker, while the lookup properties enumerate DbSets with tracking.
        /// </summary>
        protected Model.departmentContext mycontext
        {
            get { return _context ?? (_context = new Model.departmentContext()); }
        }
        public decimal Mysoldeclt { get; set; }
        public decimal Mysoldefact { get; set; }
        public decimal Mymontantreglees { get; set; }
        public decimal Mymontantttc { get; set; }
        public decimal Mymontantht { get; set; }
        public object SelectedGroupe
        {
            get { return _SelectedGroupe; }
        }
        /// <summary>
        /// Compared with the literal "Commercial" in afficher and MyPrint to choose the sort order
        /// and the report name; as a plain auto-property it raises no change notification.
        /// </summary>
        public string MyGroupe { get; set; }



        private int _Myviewid;



        /// <summary>
        /// The setter has no equality check, so assigning the current value still raises the
        /// notification.
        /// </summary>
        public int Myviewid
        {
            get
            {
                return _Myviewid;
            }
            set
            {
                _Myviewid = value;
                RaisePropertyChanged("Myviewid");
                // With _is_first at true, assignments from the constructor never send the message;
                // the constructor sets the field only through this setter.
                if ((_is_first == false) && (refrechcolumns == true))
                {
                    Messenger.Default.Send("Myviewrefrech");
                }




            }
        }

        private Model.masterview _Selectedview;
        public Model.masterview Selectedview
        {
            get
            {
                return _Selectedview;
            }
            set
            {
                _Selectedview = value;
                RaisePropertyChanged("Selectedview");
            }
        }

        private List<Model.masterview> _view;
        /// <summary>
        /// The getter ignores the stored field on entry. It re-runs GetListMasterview for this
        /// control's runtime type name on each read and overwrites _view, so a value assigned
        /// through the setter is replaced at the next read. Any exception is swallowed and null is
        /// returned.
        /// </summary>
        public List<Model.masterview> Lookupviews
        {
            get
            {
                try
                {


                    _view = mydbinit.GetListMasterview(this.GetType().Name, mycontext);
                    return _view;
                }
                catch (Exception)
                {


                }
                return null;
            }

            set
            {
                _view = value;
                RaisePropertyChanged("Lookupviews");
            }

        }

        /// <summary>
        /// Opens the master view editor as a tab. The key is "EditMasterView" followed by the
        /// runtime type name, giving "EditMasterViewfacturesnonregleesView" for this class. The
        /// same key is passed to detailMasterViewModel.Create and to the TabItem. The view model's
        /// ParentViewModel is set to this control before the editor is shown through
        /// DefaultMenu.Showdetail.
        /// </summary>
        [Command]
        public void MyConfigMasterView(object classename)
        {

            try
            {
                string mykey = "EditMasterView" + this.GetType().Name;
                Galvalia.ViewModels.detailMasterViewModel valuee1;
                valuee1 = ViewModels.detailMasterViewModel.Create(null, this.GetType().Name, mykey);
                valuee1.ParentViewModel = this;
                Galvalia.Views.EditMasterView userControl = new Galvalia.Views.EditMasterView() { DataContext = valuee1 };

              
                ViewModels.DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(userControl, "MasterView factures non réglées", mykey));
            }
            catch (Exception ex)
            {
                DXMessageBox.Show("Ereur", ex.Message, MessageBoxButton.OK,MessageBoxImage.Error);
            }
        }

        private bool _ISBUSY = true;

        /// <summary>
        /// The getter does not read _ISBUSY. It returns true when there is no worker yet and
        /// otherwise the negation of worker.IsBusy, so it reads false only while a run is active.
        /// The backing field only decides whether the setter raises a notification.
        /// </summary>
        public bool ISBUSY
        {
            // property
            get { return (worker == null) ? true : !worker.IsBusy; }
            set
            {
                // Skips the notification when the stored flag already equals the new value; the
                // getter's result is unaffected either way.
                if (_ISBUSY == value)

                    return;

                _ISBUSY = value;

                // call OnPropertyChanged whenever the property is updated
                RaisePropertyChanged("ISBUSY");
            }
        }

        private int _currentProgress;


        /// <summary>
        /// The private setter raises the notification only on a real change, so repeated identical
        /// values cause no binding updates.
        /// </summary>
        public int CurrentProgress
        {
            // property
            get { return _currentProgress; }

            private set
            {
                if (_currentProgress != value)
                {
                    _currentProgress = value;

                    // call OnPropertyChanged whenever the property is updated
                    RaisePropertyChanged("CurrentProgress");
                }


            }

        }

        private bool _ProgressVisibility;


        /// <summary>
        /// Written directly through its field by DoWork and Worker_RunWorkerCompleted, which raise
        /// the notification themselves; the private setter is the only other way to change it.
        /// </summary>
        public bool ProgressVisibility
        {
            // property
            get { return _ProgressVisibility; }

            private set
            {
                if (_ProgressVisibility != value)
                {
                    _ProgressVisibility = value;

                    // call OnPropertyChanged whenever the property is updated
                    RaisePropertyChanged("ProgressVisibility");
                }


            }

        }

        /// <summary>
        /// Copies BackgroundWorker's percentage into CurrentProgress, whose setter raises the
        /// notification only on change.
        /// </summary>
        private void ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // set progress bar value based on e.ProgressPercentage
            CurrentProgress = e.ProgressPercentage;
        }

        public ICommand InstigateWorkCommand
        {
            get
            {
                return instigateWorkCommand;
            }
        }
        /// <summary>
        /// Resets the progress state after a run, whether it ended normally or with an exception.
        /// Writing the fields and raising each name explicitly makes bindings re-read ISBUSY, whose
        /// getter then reports true because worker.IsBusy is false. Visibility and progress go back
        /// to false and 0.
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
            }
            catch (Exception)
            {
                // Fallback path: goes through the setter, which raises the notification only if
                // the field differed.
                ISBUSY = true;
                RaisePropertyChanged("ISBUSY");
            }
        }

        /// <summary>
        /// The Work to do Method
        /// </summary>
        private void DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Runs on the worker thread. ISBUSY's getter already returns false here because
                // the worker is busy, and this assignment mainly triggers the notification.
                ISBUSY = false;
                RaisePropertyChanged("ISBUSY");
                _ProgressVisibility = true;
                RaisePropertyChanged("ProgressVisibility");
                // Counts 0 to 99 with a 2 ms sleep per step, so a run lasts at least about 200 ms.
                // The last value written is 99, and the completed handler then resets it to 0.
                for (int count = 0; count < 100; count++)
                {
                    Thread.Sleep(2);
                    _currentProgress = count;
                    RaisePropertyChanged("CurrentProgress");
                    // At step 30, afficher is marshalled to the UI thread because it reads and
                    // assigns grid controls owned by that thread. Dispatcher.Invoke is
                    // synchronous, so the loop pauses until the queries and grid refresh have
                    // finished.
                    if (count == 30) { Dispatcher.Invoke(new Action(afficher)); }
                }
            }
            catch (Exception)
            {
                ISBUSY = true;
                RaisePropertyChanged("ISBUSY");
            }
        }

        private long? myclientid = 0;
        /// <summary>
        /// Only consulted by afficher's client filter, where it is compared with each record's
        /// clientid whenever Selectedclient is non-null; the setter raises only on change.
        /// </summary>
        public long? Myclientid
        {
            get { return myclientid; }
            set
            {
                if (myclientid == value) return;
                myclientid = value;
                RaisePropertyChanged("Myclientid");

            }
        }

        private client selectedclient;
        /// <summary>
        /// A new client clears the zone selection, which switches off the zone filter in afficher,
        /// and copies the client's employeeid into Myemployeeid. Assigning the same instance again
        /// returns early and leaves zones untouched.
        /// </summary>
        public client Selectedclient
        {
            get { return selectedclient; }
            set
            {
                if (selectedclient == value) return;
                selectedclient = value;
                RaisePropertyChanged("Selectedclient");
                // Choosing a client clears the zone selection.
                Selectedzones = null;
                if (Selectedclient != null)
                {
                    // A client without an employee yields 0 rather than null. For example, a
                    // client whose employeeid is null sets Myemployeeid to 0, and a client with
                    // employeeid 7 sets it to 7.
                    Myemployeeid = Selectedclient.employeeid != null ? (int)Selectedclient.employeeid : 0;
                    RaisePropertyChanged("Myemployeeid");
                }
            }

        }
        private int? myemployeeid = 0;
        /// <summary>
        /// Compared with each record's employeeid in afficher, but only when Selectedemployee is
        /// non-null; setting this alone does not enable the employee filter.
        /// </summary>
        public int? Myemployeeid
        {
            get { return myemployeeid; }
            set
            {
                if (myemployeeid == value) return;
                myemployeeid = value;
                RaisePropertyChanged("Myemployeeid");
            }
        }
        private employee selectedemployee;
        public employee Selectedemployee
        {
            get { return selectedemployee; }
            set
            {
                if (selectedemployee == value) return;
                selectedemployee = value;
                RaisePropertyChanged("Selectedemployee");
            }

        }

        /// <summary>
        /// Each read builds a new collection from a fresh query through GetclientInfo, so a binding
        /// that re-reads the property gets new instances. The employee and zone lookups below
        /// follow the same pattern with the whole DbSet.
        /// </summary>
        public ObservableCollection<client> LookUpclients { get { return new ObservableCollection<Model.client>(Model.client.GetclientInfo(mycontext.clients,false)); } }
        public ObservableCollection<employee> Lookupemployees { get { return new ObservableCollection<Model.employee>(mycontext.employees); } }
        /// <summary>
        /// Also read in afficher, where its Count is compared with the number of selected zones to
        /// detect that every zone is selected.
        /// </summary>
        public ObservableCollection<clientcategorie2> Lookupzones { get { return new ObservableCollection<Model.clientcategorie2>(mycontext.clientcategorie2s); } }
        private ObservableCollection<creglement> _reglementimpayes;
        /// <summary>
        /// Lazily replaces a null field with an empty collection, so readers such as print2 and
        /// MyPrint get an empty list instead of null before the first search. Assigning null
        /// through the setter is undone at the next read.
        /// </summary>
        public ObservableCollection<creglement> reglementimpayes
        {
            get
            {
                try
                {
                    if (_reglementimpayes == null)
                    {
                        _reglementimpayes = new ObservableCollection<Model.creglement>();
                    }
                    return _reglementimpayes;
                }
                catch (Exception)
                {


                }
                return null;
            }

            set
            {
                _reglementimpayes = value;
                RaisePropertyChanged("reglementimpayes");
            }
        }
        private ObservableCollection<cavoir> _avoirsnonreglees;
        /// <summary>
        /// Same lazy-empty pattern as reglementimpayes, here for the cavoir rows shown in mygrid3.
        /// </summary>
        public ObservableCollection<cavoir> avoirsnonreglees
        {
            get
            {
                try
                {
                    if (_avoirsnonreglees == null)
                    {
                        _avoirsnonreglees = new ObservableCollection<Model.cavoir>();
                    }
                    return _avoirsnonreglees;
                }
                catch (Exception)
                {


                }
                return null;
            }

            set
            {
                _avoirsnonreglees = value;
                RaisePropertyChanged("avoirsnonreglees");
            }
        }

        private ObservableCollection<cfacture> _facturesNonReglees;
        /// <summary>
        /// Same lazy-empty pattern, for the cfacture rows shown in mygrid and read back through
        /// mygrid.VisibleItems by the print routines.
        /// </summary>
        public ObservableCollection<cfacture> facturesNonReglees
        {
            get
            {
                try
                {
                    if (_facturesNonReglees == null)
                    {
                        _facturesNonReglees = new ObservableCollection<Model.cfacture>();
                    }
                    return _facturesNonReglees;
                }
                catch (Exception)
                {


                }
                return null;
            }

            set
            {
                _facturesNonReglees = value;
                RaisePropertyChanged("facturesNonReglees");
            }
        }

        /// <summary>
        /// afficher uses the date part of datedebut and datefin and only the time of day of
        /// heuredebut and heurefin; none of these four raises a change notification.
        /// </summary>
        public virtual DateTime? datedebut { get; set; }
        public virtual DateTime?   datefin { get; set; }
        public virtual DateTime? heuredebut { get; set; }
        public virtual DateTime? heurefin { get; set; }
        private ObservableCollection<object> selectedsites;
        /// <summary>
        /// afficher enumerates the items as site, so every selected object must be a site or the
        /// loop throws InvalidCastException.
        /// </summary>
        public ObservableCollection<object> Selectedsites
        {
            get { return selectedsites; }
            set
            {

                // Any new value is stored, including an empty or null selection.
                if (selectedsites != value)
                {
                    selectedsites = value;
                    RaisePropertyChanged("Selectedsites");

                }
            }
        }

        private ObservableCollection<site> _sites;
        /// <summary>
        /// Every read queries all sites again and returns a new collection; afficher relies on its
        /// Count to tell whether every site is selected.
        /// </summary>
        public ObservableCollection<site> sites
        {
            get
            {
                try
                {
                    _sites = new ObservableCollection<Model.site>(mycontext.sites);
                    return _sites;
                }
                catch (Exception)
                {


                }
                return null;
            }

            set
            {
                _sites = value;
                RaisePropertyChanged("sites");
            }
        }
        private ObservableCollection<object> selectedzones;
        /// <summary>
        /// afficher enumerates these items as clientcategorie2; the Selectedclient setter resets
        /// this to null.
        /// </summary>
        public ObservableCollection<object> Selectedzones
        {
            get { return selectedzones; }
            set
            {

                // Any new value is stored, including an empty or null selection.
                if (selectedzones != value)
                {
                    selectedzones = value;
                    RaisePropertyChanged("Selectedzones");

                }
            }
        }

        /// <summary>
        /// Runs the three searches and loads the grids. It first ensures mygrid has columns, then
        /// builds the date bounds and the on/off filter flags. The same filters are applied to
        /// cfacture, cavoir and creglement, each list is ordered in memory, and the result is
        /// assigned straight to the matching grid. Any exception ends the method with a message
        /// box, leaving earlier grids already refreshed.
        /// </summary>
        [Command]
        public void afficher()
        {
            try
            {
                // Builds columns only when mygrid has none, so the stored layout is read once and
                // later searches keep the existing columns.
                initcolumns();


            // A missing hour leaves the default TimeSpan of zero.
            TimeSpan timefrom = new TimeSpan();
            if (heuredebut != null) { timefrom = heuredebut.Value.TimeOfDay; }
            TimeSpan timeto = new TimeSpan();
            if (heurefin != null) { timeto = heurefin.Value.TimeOfDay; }
            DateTime? datedepart = datedebut;
            // The start bound is the start date at midnight. With an hour, the hour is added to
            // datedebut as stored, so a start date at midnight combined with 08:30 gives 08:30 on
            // that day.
            if (datedebut != null)
            {
                datedepart = datedebut.Value.Date;
                if (heuredebut != null)
                {
                    datedepart = datedebut.Value.Add(timefrom);
                }
            }

            // Without an hour the end bound is the last moment of the end date, so documents
            // timed during that day are inside the range.
            DateTime? mydatefin = datefin;
            if (datefin != null)
            {
                // For an end date d this gives d plus one day minus one tick, 23:59:59.9999999 on
                // d. With heurefin at 17:00 the bound becomes datefin plus 17:00 instead.
                mydatefin = datefin.Value.Date.AddDays(1).AddTicks(-1);
                if (heurefin != null)
                {
                    mydatefin = datefin.Value.Add(timeto);
                }
            }
            // Collects the selected site ids; issite starts true and is switched off below when no
            // filtering is needed.
            List<int> distsiteid = new List<int>();
            bool issite = true;
            if (Selectedsites != null)
            {
                foreach (site sit in Selectedsites)
                {
                    distsiteid.Add(sit.siteid);
                }
            }
            List<int> distzoneid = new List<int>();
            bool iszone = true;
            if (Selectedzones != null)
            {
                foreach (clientcategorie2 sit in Selectedzones)
                {
                    distzoneid.Add(sit.clientcategorie2id);
                }
            }

            // The site filter is skipped when nothing is selected or when the selection count
            // equals the total number of sites. For example, with 3 sites, selecting 3 disables
            // the filter and selecting 2 turns it into a Contains test on those 2 ids. Only counts
            // are compared, not the ids themselves.
            if (distsiteid.Count == 0 || distsiteid.Count == sites.Count) { issite = false; }
            if (distzoneid.Count == 0 || distzoneid.Count == Lookupzones.Count) { iszone = false; }
            // The client and employee filters depend on the selected objects being non-null, while
            // the compared values come from Myclientid and Myemployeeid.
            bool isclient = false;
                if (Selectedclient != null) { isclient = true; }
                bool iscommercial = false;
                if (Selectedemployee != null) { iscommercial = true; }
                var watch = Stopwatch.StartNew();


                // Only rows with netapayer above 0.1 are kept; 0.1 exactly is excluded and 0.11 is
                // included. Each following Where has the form flag-false OR condition, so a
                // disabled filter reduces to a condition that is always true. The zone test reads
                // clientcategorie2id through the client navigation property.
                var reqfacName = mycontext.cfactures.AsNoTracking().Where(x=> x.netapayer>0.1m
                &&(datedepart == null || (x.cfacturedate >= datedepart == true))
               ).Where(x => (mydatefin == null || (x.cfacturedate <= mydatefin) == true)
               ).Where(x => ((issite == false || (distsiteid.Contains(x.siteid)) == true))
               ).Where(x => ((isclient == false || (x.clientid == Myclientid) == true))
               ).Where(x => ((iscommercial == false || (x.employeeid == Myemployeeid) == true))
               ).Where(x => ((iszone == false || (distzoneid.Contains((int)x.client.clientcategorie2id)) == true))
               );
                // ToList runs the query once; ordering afterwards happens in memory on the
                // materialised rows.
                var lstfactures = cfacture.GetfactureInfo(reqfacName).ToList();
                // Grouping by "Commercial" orders by employee, then client, then calendar date;
                // any other MyGroupe value orders by client, then date.
                if (MyGroupe == "Commercial")
                {
                    facturesNonReglees = new ObservableCollection<cfacture>(lstfactures.OrderBy(x => x.employeeid).ThenBy(x => x.clientid).ThenBy(x => x.cfacturedate.Date));

                }
                else
                {
                    facturesNonReglees = new ObservableCollection<cfacture>(lstfactures.OrderBy(x => x.clientid).ThenBy(x => x.cfacturedate.Date));

                }
                RaisePropertyChanged("facturesNonReglees");
                // ItemsSource is assigned directly, so the grid shows the new collection even
                // without a binding, and RefreshData makes it re-evaluate sorting and summaries.
                mygrid.ItemsSource = facturesNonReglees;
                mygrid.RefreshData();

                // Same threshold and filters as the cfacture query, applied to cavoirdate for the
                // date range.
                var reqfacName2 = mycontext.cavoirs.AsNoTracking().Where(x => x.netapayer > 0.1m
           && (datedepart == null || (x.cavoirdate >= datedepart == true))
               ).Where(x => (mydatefin == null || (x.cavoirdate <= mydatefin) == true)
               ).Where(x => ((issite == false || (distsiteid.Contains(x.siteid)) == true))
               ).Where(x => ((isclient == false || (x.clientid == Myclientid) == true))
               ).Where(x => ((iscommercial == false || (x.employeeid == Myemployeeid) == true))
                 ).Where(x => ((iszone == false || (distzoneid.Contains((int)x.client.clientcategorie2id)) == true))
                 );
                var lstfactures2 = cavoir.GetfactureInfo(reqfacName2).ToList();
                if (MyGroupe == "Commercial")
                {
                    avoirsnonreglees = new ObservableCollection<cavoir>(lstfactures2.OrderBy(x => x.employeeid).ThenBy(x => x.clientid).ThenBy(x => x.cavoirdate.Date));

                }
                else
                {
                    avoirsnonreglees = new ObservableCollection<cavoir>(lstfactures2.OrderBy(x => x.clientid).ThenBy(x => x.cavoirdate.Date));

                }
                RaisePropertyChanged("avoirsnonreglees");
                mygrid3.ItemsSource = avoirsnonreglees;
                mygrid3.RefreshData();




                // Keeps only creglement rows with statusreglementid 4 whose montantnet minus
                // acompteimpaye exceeds 0.1; for example, 500 and 499.95 leave 0.05 and are
                // excluded. The date range applies to echeance rather than to a document date.
                var reqfacName3 = mycontext.creglements.AsNoTracking().Where(x => x.statusreglementid == 4 && x.montantnet - x.acompteimpaye > 0.1m
                 && (datedepart == null || (x.echeance >= datedepart == true))
               ).Where(x => (mydatefin == null || (x.echeance <= mydatefin) == true)
               ).Where(x => ((issite == false || (distsiteid.Contains(x.siteid)) == true))
               ).Where(x => ((isclient == false || (x.clientid == Myclientid) == true))
               ).Where(x => ((iscommercial == false || (x.employeeid == Myemployeeid) == true))
                       ).Where(x => ((iszone == false || (distzoneid.Contains((int)x.client.clientcategorie2id)) == true))
                       );
                // Unlike the other two lists, these rows are always ordered by employee, client
                // and due date whatever MyGroupe holds.
                var lstfactures3 = creglement.GetfichesuivedetInfo(reqfacName3).OrderBy(x => x.employeeid).ThenBy(x => x.clientid).ThenBy(x => x.echeance.Date).ToList();
                reglementimpayes = new ObservableCollection<creglement>(lstfactures3);


                mygrid2.ItemsSource = reglementimpayes;
                mygrid2.RefreshData();
            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Loads the masterview for the given class name and id and applies its settings to mygrid:
        /// search panel mode and position, auto-filter row, total summary and column resizing. It
        /// then adds one column per visible masterviewdets row in ordree order, followed by
        /// summaries, stored sort order and a fixed first column. Any exception is swallowed,
        /// leaving the grid as far as it got.
        /// </summary>
        public void Affectcolumns(GridControl griddata, int viewid, string classename)
        {
            try
            {

                Model.masterview masterview = mydbinit.GetMasterview(classename, viewid, mycontext);
                if (masterview != null)
                {
                    mygrid.View.ShowSearchPanelMode = masterview.allowfiltermulticolumn == true ? ShowSearchPanelMode.Always : ShowSearchPanelMode.Never;
                    // filtermulticolumnposition maps 0 to Center, 1 to Stretch, 2 to Right, and
                    // any other value to Left.
                    mygrid.View.SearchPanelHorizontalAlignment = masterview.filtermulticolumnposition == 0 ? HorizontalAlignment.Center : masterview.filtermulticolumnposition == 1 ? HorizontalAlignment.Stretch : masterview.filtermulticolumnposition == 2 ? HorizontalAlignment.Right : HorizontalAlignment.Left;
                    (mygrid.View as TableView).ShowAutoFilterRow = masterview.hidefilterrow == true ? false : true;
                    (mygrid.View as TableView).ShowTotalSummary = masterview.showsummary;
                    (mygrid.View as TableView).AllowResizing = masterview.allowresizecolumn;
                    bool showcriteria = masterview.showcriteria;


                    // Reads the visible detail rows without tracking, ordered by ordree, which is
                    // the order the columns are added.
                    var detViews = mycontext.masterviewdets.AsNoTracking().Where(x => (x.masterviewid == viewid) && (x.visible == true)).OrderBy(x => x.ordree).ToList();
                    ObservableCollection<DevExpress.Xpf.Grid.GridColumn> mycolumns = new ObservableCollection<DevExpress.Xpf.Grid.GridColumn>();
                    List<DevExpress.Xpf.Grid.GridColumn> mylist = new List<DevExpress.Xpf.Grid.GridColumn>();

                    Columns = new ObservableCollection<Column>();
                    foreach (var item in detViews)
                    {
                        // Changes only the loaded no-tracking entity, giving the minimum width a
                        // floor of 100; nothing is written back to the database, and the MinWidth
                        // expressions below then always take the stored value.
                        if (item.minlargeur <= 0) { item.minlargeur = 100; }
                        // coltype holds a CLR type full name and picks the editor. Int64 uses a
                        // left-aligned text editor filtered by display text with Equals, Decimal a
                        // spin editor filtered by value, and Boolean a two-state check editor
                        // where null shows unchecked. DateTime uses a date editor defaulting to
                        // dd/MM/yyyy, and anything else a text editor filtered with BeginsWith.
                        // All columns share a star width of 100 and so split the space equally.
                        if (item.coltype == "System.Int64")
                        {
                            // MaxWidth takes maxlargeur only when it exceeds minlargeur; min 120
                            // with max 0 pins the column at 120, while min 100 with max 250 lets
                            // it range from 100 to 250.
                            DevExpress.Xpf.Grid.GridColumn col1 = new DevExpress.Xpf.Grid.GridColumn()
                            {
                                FieldName = item.libelle,
                                Header = item.caption,
                                AutoFilterCriteria = ClauseType.Equals,
                                ColumnFilterMode = ColumnFilterMode.DisplayText,
                                MinWidth = item.minlargeur > 0 ? item.minlargeur : 100,
                                MaxWidth = item.maxlargeur > item.minlargeur ? item.maxlargeur : item.minlargeur,
                                Width = new GridColumnWidth(100, GridColumnUnitType.Star),
                                ShowCriteriaInAutoFilterRow = true,
                                AllowConditionalFormattingMenu = true,
                                EditSettings = new DevExpress.Xpf.Editors.Settings.TextEditSettings()
                                {
                                    HorizontalContentAlignment = DevExpress.Xpf.Editors.Settings.EditSettingsHorizontalAlignment.Left

                                }

                            };

                            mygrid.Columns.Add(col1);

                        }
                        else if (item.coltype == "System.Decimal")
                        {
                            DevExpress.Xpf.Grid.GridColumn col1 = new DevExpress.Xpf.Grid.GridColumn()
                            {
                                FieldName = item.libelle,
                                Header = item.caption,
                                AutoFilterCriteria = ClauseType.Equals,
                                ColumnFilterMode = ColumnFilterMode.Value,
                                MinWidth = item.minlargeur > 0 ? item.minlargeur : 100,
                                MaxWidth = item.maxlargeur > item.minlargeur ? item.maxlargeur : item.minlargeur,
                                Width = new GridColumnWidth(100, GridColumnUnitType.Star),
                                ShowCriteriaInAutoFilterRow = true,
                                AllowConditionalFormattingMenu = true,
                                EditSettings = new DevExpress.Xpf.Editors.Settings.SpinEditSettings()
                                {
                                    DisplayFormat = !string.IsNullOrEmpty(item.displayformat) ? item.displayformat : "{0:### ### ##0.000}"

                                }

                            };

                            mygrid.Columns.Add(col1);
                        }
                        else if (item.coltype == "System.Boolean")
                        {
                            DevExpress.Xpf.Grid.GridColumn col1 = new DevExpress.Xpf.Grid.GridColumn()
                            {
                                FieldName = item.libelle,
                                Header = item.caption,
                                AutoFilterCriteria = ClauseType.Equals,
                                MinWidth = item.minlargeur > 0 ? item.minlargeur : 100,
                                MaxWidth = item.maxlargeur > item.minlargeur ? item.maxlargeur : item.minlargeur,
                                Width = new GridColumnWidth(100, GridColumnUnitType.Star),
                                ShowCriteriaInAutoFilterRow = true,
                                AllowConditionalFormattingMenu = true,
                                EditSettings = new DevExpress.Xpf.Editors.Settings.CheckEditSettings()
                                {

                                    IsThreeState = false,

                                    NullValue = false
                                }

                            };

                            mygrid.Columns.Add(col1);
                        }
                        else if (item.coltype == "System.DateTime")
                        {
                            DevExpress.Xpf.Grid.GridColumn col1 = new DevExpress.Xpf.Grid.GridColumn()
                            {
                                FieldName = item.libelle,
                                Header = item.caption,
                                ColumnFilterMode = ColumnFilterMode.DisplayText,
                                MinWidth = item.minlargeur > 0 ? item.minlargeur : 100,
                                MaxWidth = item.maxlargeur > item.minlargeur ? item.maxlargeur : item.minlargeur,
                                Width = new GridColumnWidth(100, GridColumnUnitType.Star),
                                ShowCriteriaInAutoFilterRow = true,
                                AllowConditionalFormattingMenu = true,
                                EditSettings = new DevExpress.Xpf.Editors.Settings.DateEditSettings()
                                {
                                    DisplayFormat = !string.IsNullOrEmpty(item.displayformat) ? item.displayformat : "dd/MM/yyyy"
                                }

                            };

                            mygrid.Columns.Add(col1);
                        }
                        else
                        {
                            DevExpress.Xpf.Grid.GridColumn col1 = new DevExpress.Xpf.Grid.GridColumn()
                            {
                                FieldName = item.libelle,
                                Header = item.caption,
                                AutoFilterCriteria = ClauseType.BeginsWith,
                                ColumnFilterMode = ColumnFilterMode.DisplayText,
                                MinWidth = item.minlargeur > 0 ? item.minlargeur : 100,
                                MaxWidth = item.maxlargeur > item.minlargeur ? item.maxlargeur : item.minlargeur,
                                Width = new GridColumnWidth(100, GridColumnUnitType.Star),
                                ShowCriteriaInAutoFilterRow = true,
                                AllowConditionalFormattingMenu = true,
                                EditSettings = new DevExpress.Xpf.Editors.Settings.TextEditSettings() { MaxWidth = item.maxlargeur > item.minlargeur ? item.maxlargeur : item.minlargeur, HorizontalContentAlignment = DevExpress.Xpf.Editors.Settings.EditSettingsHorizontalAlignment.Left }

                            };


                            mygrid.Columns.Add(col1);
                        }
                    }

                    mygrid.RefreshData();

                    // Summaries are appended to the grid's existing ones: one Count on the first
                    // detail row whose istotal is false, then one Sum for each row whose istotal
                    // is true, using the row's display format or the same three-decimal default.
                    if (masterview.showsummary)
                    {
                        var item2 = detViews.Where(x => x.istotal == false).FirstOrDefault();
                        if (item2 != null)
                        {
                            mygrid.TotalSummary.Add(new DevExpress.Xpf.Grid.GridSummaryItem()
                            {
                                SummaryType = SummaryItemType.Count,
                                FieldName = item2.libelle,

                                DisplayFormat = "{0}"
                            });
                        }
                        foreach (var item in detViews.Where(x => x.istotal == true))
                        {
                            mygrid.TotalSummary.Add(new DevExpress.Xpf.Grid.GridSummaryItem()
                            {
                                SummaryType = SummaryItemType.Sum,
                                FieldName = item.libelle,
                                DisplayFormat = !string.IsNullOrEmpty(item.displayformat) ? item.displayformat : "{0:### ### ##0.000}"
                            });
                        }
                    }
                    // Existing sorting is cleared and rebuilt from masterviewtrie in ordree order;
                    // tritype "Ascending" sorts ascending and any other value sorts descending.
                    if (masterview.allowSorting)
                    {
                        var trie = masterview.masterviewtrie;
                        if (trie != null)
                        {
                            mygrid.ClearSorting();
                            foreach (var itemtrie in trie.OrderBy(x => x.ordree))
                            {

                                DevExpress.Xpf.Grid.GridSortInfo g = new DevExpress.Xpf.Grid.GridSortInfo(itemtrie.libelle, itemtrie.tritype == "Ascending" ? ListSortDirection.Ascending : ListSortDirection.Descending);
                                mygrid.SortInfo.Add(g);
                            }

                        }
                    }
                    // Pins the first added column to the left so it stays visible during
                    // horizontal scrolling.
                    if (mygrid.Columns.Count > 0)
                    {
                        mygrid.Columns[0].Fixed = DevExpress.Xpf.Grid.FixedStyle.Left;
                    }


                }

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Only acts while mygrid has no columns. It picks the first masterview stored for this
        /// class, or, when there is none and no masterviewclasse exists either, inserts a class
        /// record and a public "Standard" view and re-reads the list. The resulting id goes to
        /// Affectcolumns, and exceptions are swallowed.
        /// </summary>
        void initcolumns()
        {
            try
            {
                if (mygrid.Columns == null || mygrid.Columns.Any() == false)
                {
                    var lstmasterview = mydbinit.GetListMasterview(this.GetType().Name, mycontext);
                    // This local shadows the Myviewid property, so choosing a view here neither
                    // changes the property nor raises its notification. It stays 0 when a
                    // masterviewclasse exists but no view does, and Affectcolumns then receives 0.
                    int Myviewid = 0;
                    // If GetListMasterview returned null, this call throws and the outer catch
                    // ends the method without adding columns.
                    if (lstmasterview.Any() == false)
                    {
                        var ent = mycontext.masterviewclasses.AsNoTracking().Where(x => x.libelle == this.GetType().Name).FirstOrDefault();
                        if (ent == null)
                        {
                            try
                            {
                                // The insert uses its own context, disposed at the end of the
                                // using block, and a failure to save is ignored before the list is
                                // read again through the shared context.
                                using (departmentContext x1ccontext = new departmentContext())
                                {
                                    x1ccontext.masterviewclasses.Add(new masterviewclasse()
                                    {
                                        libelle = this.GetType().Name,
                                        tablename = "cfacture",
                                        titre = "Factures non Reglés",
                                        isvisible = true
                                    });
                                    x1ccontext.masterviews.Add(new Model.masterview() { classename = this.GetType().Name, libelle = "Standard", standard = true, ispublic = true });

                                    x1ccontext.SaveChanges();
                                }

                            }
                            catch (Exception)
                            {


                            }
                            lstmasterview = mydbinit.GetListMasterview(this.GetType().Name, mycontext);
                            if (lstmasterview != null && lstmasterview.Any())
                            {
                                Myviewid = lstmasterview.FirstOrDefault().masterviewid;
                            }
                        }



                    }
                    else { Myviewid = lstmasterview.FirstOrDefault().masterviewid; }

                    Affectcolumns(mygrid, Myviewid, this.GetType().Name);
                }
            }
            catch (Exception)
            {


            }
        }



        public virtual ObservableCollection<Column> Columns { get; set; }

        /// <summary>
        /// Builds one combined list of lignecreance rows for the "etatcreance" report. cfacture and
        /// cavoir rows come from what mygrid and mygrid3 currently show, after grid filtering and
        /// sorting, and creglement rows come from the full reglementimpayes list. They are
        /// concatenated in that order. The per-client balance total, the period text and the
        /// selected employee travel with them in the model.
        /// </summary>
        private void print2()
        {
            try
            {
                string observation = "";
                Model.MyMasterObjectSource mymodel = new Model.MyMasterObjectSource();
                // VisibleItems must be an ObservableCollection<object>; otherwise the as cast
                // yields null, Select throws, and the catch below shows the message.
                ObservableCollection<cfacture> visibleItems = new ObservableCollection<cfacture>((mygrid.VisibleItems as ObservableCollection<object>).Select(x => x as cfacture).ToList());

                ObservableCollection<cavoir> visibleItems2 = new ObservableCollection<cavoir>((mygrid3.VisibleItems as ObservableCollection<object>).Select(x => x as cavoir).ToList());


                // The period text uses the culture's short date format and a dotted placeholder
                // for a missing bound, as in "Periode DU : ................. AU : " followed by
                // the end date when only datefin is set.
                if (datedebut != null) { observation += "Periode DU : " + datedebut.Value.ToShortDateString(); }
                else { observation += "Periode DU : ................."; }
                if (datefin != null) { observation += " AU : " + datefin.Value.ToShortDateString(); }
                else { observation += " AU : ................."; }
                ObservableCollection<employee> lstemployees = new ObservableCollection<employee>();
                if (Selectedemployee != null)
                {
                    lstemployees.Add(Selectedemployee);
                }
                mymodel.employees = lstemployees;
                // Every row needs a loaded client, otherwise a NullReferenceException ends the
                // print. A missing employee is shown as "ADMIN". Both date and echeance take the
                // document date.
                List<lignecreance> lstligneans = visibleItems.Select(fac => new lignecreance
                {
                    commercial = fac.employee != null ? fac.employee.name : "ADMIN",
                    clientlibelle = fac.client.nom,
                    clientville = fac.client.ville,
                    clientzone = fac.client.clientcategorie2 != null ? fac.client.clientcategorie2.libelle : "",
                    piecetype = "Facture",
                    typend = fac.typefacture != null ? fac.typefacture.libelle : "",
                    piecenumero = fac.cfacturenumero.ToString(),
                    date = fac.cfacturedate,
                    echeance = fac.cfacturedate,
                    montant = fac.totalttc,
                    montantpaye = fac.acompte,
                    montantht = fac.totalnetht,
                    resteapayer = fac.netapayer,
                    etatlibelle = "Nom Payé",
                    soldeclient = fac.client.solde

                }).ToList();
                List<lignecreance> lstligneans2 = visibleItems2.Select(av => new lignecreance
                {
                    commercial = av.employee != null ? av.employee.name : "ADMIN",
                    clientlibelle = av.client.nom,
                    clientville = av.client.ville,
                    clientzone = av.client.clientcategorie2 != null ? av.client.clientcategorie2.libelle : "",
                    piecetype = "Avoir",
                    typend = av.typefacture != null ? av.typefacture.libelle : "",
                    piecenumero = av.cavoirnumero.ToString(),
                    date = av.cavoirdate,
                    echeance = av.cavoirdate,
                    montant = av.totalttc,
                    montantpaye = av.acompte,
                    montantht = av.totalnetht,
                    resteapayer = av.netapayer,
                    etatlibelle = "Avoir",
                    soldeclient = av.client.solde

                }).ToList();
                // Besides client, each creglement row must have a modereglement. montantht repeats
                // montantnet and resteapayer comes from resteimpaye.
                List<lignecreance> lstligneans3 = reglementimpayes.Select(reg => new lignecreance
                {
                    commercial = reg.employee != null ? reg.employee.name : "ADMIN",
                    clientlibelle = reg.client.nom,
                    clientville = reg.client.ville,
                    clientzone = reg.client.clientcategorie2 != null ? reg.client.clientcategorie2.libelle : "",
                    piecetype = "Impayé",
                    typend = reg.modereglement.libelle,
                    piecenumero = reg.numero,
                    date = reg.date,
                    echeance = reg.echeance,
                    montant = reg.montantnet,
                    montantpaye = reg.acompteimpaye,
                    montantht = reg.montantnet,
                    resteapayer = reg.resteimpaye,
                    etatlibelle = "Impayé",
                    soldeclient = reg.client.solde

                }).ToList();

                ObservableCollection<lignecreance> visibleItems3 = new ObservableCollection<lignecreance>(lstligneans.Concat(lstligneans2).Concat(lstligneans3).ToList());

                // Groups the combined rows by client name and adds the soldeclient of the first
                // row in each group, so each name counts once. For example, three rows for one
                // client with balance 1000 and one row for another with 200 give 1200; two clients
                // sharing a name count as one.
                decimal myvalr = (from t in visibleItems3
                                  group t by new
                                  {
                                      t.clientlibelle,
                                  } into g
                                  let fg = g.FirstOrDefault()

                                  select new
                                  {
                                     fg.soldeclient

                                  }).Sum(t => t.soldeclient);



                mymodel.lignecreances = visibleItems3;
                mymodel.paramdecimal = myvalr;
                mymodel.paramstring = observation;
                // paramint receives 77 only when creglement rows are present and otherwise keeps
                // the model's default.
                if (reglementimpayes != null && reglementimpayes.Any() == true)
                {
                    mymodel.paramint = 77;
                }
                mycalcul.ShowReport(mymodel, "etatcreance");

            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Passes the entity lists themselves to the report: the visible rows of mygrid and
        /// mygrid3, plus the full reglementimpayes collection. With MyGroupe "Commercial" and no
        /// selected client it shows "facturenonreglee"; any other combination, including
        /// "Commercial" with a client selected, shows "facturenonreglee2".
        /// </summary>
        [Command]
        public void MyPrint()
        {

            try
            {
                string observation = "";
                Model.MyMasterObjectSource mymodel = new Model.MyMasterObjectSource();
                ObservableCollection<object> visibleItems = mygrid.VisibleItems as ObservableCollection<object>;
                ObservableCollection<cfacture> mylist = new ObservableCollection<cfacture>(visibleItems.Select(x => x as cfacture).ToList());

                ObservableCollection<object> visibleItems2 = mygrid3.VisibleItems as ObservableCollection<object>;
                ObservableCollection<cavoir> mylist2 = new ObservableCollection<cavoir>(visibleItems2.Select(x => x as cavoir).ToList());


                if (datedebut != null) { observation += "Periode DU : " + datedebut.Value.ToShortDateString(); }
                else { observation += "Periode DU : ................."; }
                if (datefin != null) { observation += " AU : " + datefin.Value.ToShortDateString(); }
                else { observation += " AU : ................."; }
                mymodel.cfactures = mylist;
                ObservableCollection<employee> lstemployees = new ObservableCollection<employee>();
                if (Selectedemployee != null)
                {
                    lstemployees.Add(Selectedemployee);
                }
                mymodel.employees = lstemployees;
                mymodel.cavoirs = mylist2;

                mymodel.paramstring = observation;
                mymodel.creglements = reglementimpayes;
                if (reglementimpayes != null && reglementimpayes.Any() == true)
                {
                    mymodel.paramint = 77;
                }
                if (MyGroupe == "Commercial" && Selectedclient == null)
                {
                    mycalcul.ShowReport(mymodel, "facturenonreglee");

                }
                else
                {
                    mycalcul.ShowReport(mymodel, "facturenonreglee2");

                }

            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Removes the open tab registered under this control's runtime type name.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ViewModels.DevAVDbViewModel.DefaultMenu.RemoveByid(this.GetType().Name);
            }
            catch (Exception)
            {


            }
        }

        /// <summary>
        /// Runs the search directly on the UI thread, without the worker and its progress updates.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                afficher();
            }
            catch (Exception)
            {


            }
        }

        /// <summary>
        /// Runs the combined print; print2 shows its own error message, so this catch only covers
        /// failures outside it.
        /// </summary>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            try
            {
                print2();
            }
            catch (Exception)
            {


            }
        }

        /// <summary>
        /// Acts only when the clicked item's tag is "0" and mygrid2's current row is a creglement.
        /// The record is re-read from the database so the status check uses stored data rather than
        /// the grid copy. Only status 4 opens the creglementimpayeView window, whose closing
        /// triggers a new search.
        /// </summary>
        private void BarButtonItem_ItemClick(object sender, ItemClickEventArgs e)

        {


            try
            {
                object tag = e.Item.Tag;
                if (tag == null) { return; }
                creglement cr = mygrid2.CurrentItem as creglement;
               if( cr == null) { return; }
                creglement reg = mycontext.creglements.AsNoTracking().Where(x => x.creglementid == cr.creglementid).FirstOrDefault();
                if (tag.ToString() == "0")
                {
                    if (reg == null || (reg.statusreglementid != 4))
                    {
                        return;
                    }
                    // The suggested value is montantnet minus acompteimpaye, floored at 0; 500 and
                    // 650 give 0, and 500 and 120 give 380.
                    decimal valeurdef = reg.montantnet - reg.acompteimpaye;
                    if (valeurdef < 0) { valeurdef = 0; }
                    var wind = new Galvalia.Views.creglementimpayeView(77, valeurdef, reg.creglementid, reg.clientid, reg.montantnet, 0, reg);
                    wind.Closed += Creg_Closed;
                    mydbinit.Showwindow(wind);
                }



            }
            catch (Exception)
            {


            }

        }

        /// <summary>
        /// Re-runs the search after the window closes so the grids reflect any change made there;
        /// afficher reports its own errors, so this catch rarely sees one.
        /// </summary>
        private void Creg_Closed(object sender, EventArgs e)
        {
            try
            {
                afficher();
            }
            catch (Exception)
            {

            }
        }
    }
}
