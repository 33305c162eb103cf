/*
 * Builds a view model for a screen that lists invoices with more than 0.01 left to pay, filtered
 * by a date and hour range, sites, zones, client and salesperson. The constructor picks the
 * starting column layout from the stored views. loadgrid later receives the grid, applies that
 * layout once through Affectcolumns and marks the first load done; after that, changing Myviewid
 * sends a refresh message. InstigateWorkCommand starts a BackgroundWorker whose DoWork drives a
 * progress value and, partway through its loop, marshals afficher to the UI thread to run the
 * query and replace facturesNonReglees. MyPrint passes the grid's visible rows to a report, and
 * MyClose removes the tab and disposes the shared context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using FastReport;
using Galvalia.Model;
using Galvalia.Common;
using Galvalia.Views;
using Microsoft.EntityFrameworkCore;
using DsxGridCtrl;




namespace Galvalia.ViewModels
    {
    public class facturesnonregleeViewModel : ViewModelBase
    {


        private departmentContext _context;

        /// <summary>
        /// Created on first use and shared by every lookup, the invoice query and the layout
        /// loading. MyClose disposes it without clearing _context, so later reads return that
        /// disposed instance.
        /// </summary>
        protected departmentContext mycontext => _context ??= new departmentContext();

        private readonly BackgroundWorker worker;
        private readonly ICommand instigateWorkCommand;
        object _SelectedGroupe =null;

        #region Initialisation
        /// <summary>
        /// Both flags gate the refresh message in the Myviewid setter. _is_first stays true until
        /// loadgrid has applied the first layout, so an id set from the constructor sends no
        /// message.
        /// </summary>
        private bool refrechcolumns = true;
        private bool _is_first = true;
        /// <summary>
        /// Backing flag for the ISBUSY setter. The ISBUSY getter does not read it and looks at the
        /// worker state instead.
        /// </summary>
        private bool _ISBUSY = true;

        public decimal Mysoldeclt { get; set; }
        public decimal Mysoldefact { get; set; }
        public decimal Mymontantreglees { get; set; }
        public decimal Mymontantttc { get; set; }
        public decimal Mymontantht { get; set; }
        public facturesnonregleeViewModel()

        {
            try
            {
                // Lookupviews queries the stored views on every read. When no view is flagged
                // isdefault, a second query runs for the standard view. If neither exists,
                // Myviewid keeps 0.
                var myview = Lookupviews?.Where(x => x.isdefault == true).FirstOrDefault();
                if (myview != null)
                {
                    // Setting Myviewid here raises its own notification. No refresh message goes
                    // out because _is_first is still true.
                    Myviewid = myview.masterviewid;

                }
                else
                {
                    myview = Lookupviews?.Where(x => x.standard == true).FirstOrDefault();
                    if (myview != null)
                    {
                        Myviewid = myview.masterviewid;
                        RaisePropertyChanged("Myviewid");
                    }

                }
                // This command object will be bound to the button.
                this.instigateWorkCommand = new RelayCommand(o => this.worker.RunWorkerAsync(), null);
                // The command built just above reads this.worker only when it runs, so the worker
                // exists by then even though it is created after the command.
                this.worker = new BackgroundWorker();

                // Indicate that the background worker supports cancellation.
                worker.WorkerSupportsCancellation = true;

                // Assign a handler to the background worker's DoWork event, its
                // ProgressChanged event, and its RunWorkerCompleted event.
                worker.DoWork += this.DoWork;
                worker.ProgressChanged += this.ProgressChanged;
                worker.RunWorkerCompleted += this.Worker_RunWorkerCompleted;

            }
            catch (Exception ex)
            {
                // A failure while choosing the view or wiring the worker is only shown in a
                // message box, and construction still completes. If the failure happens before the
                // worker is created, worker stays null and ISBUSY reads true.
                DevExpress.Xpf.Core.DXMessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region Interface
        public object SelectedGroupe { get { return this._SelectedGroupe; } }
        /// <summary>
        /// afficher and MyPrint compare this with "Commercial" to choose the sort order and the
        /// report. Any other value, including null, takes the per-client path.
        /// </summary>
        public string MyGroupe { get; set; }
        int _Myviewid = 0;
        /// <summary>
        /// The value is not compared before it is stored, so assigning the same id again still
        /// notifies. Once loadgrid has run, each assignment also sends "Myviewrefrech" through the
        /// default messenger.
        /// </summary>
        public int Myviewid
        {
            get
            {
                return this._Myviewid;
            }
            set
            {
                this._Myviewid = value;
                RaisePropertyChanged("Myviewid");
                if (!_is_first && refrechcolumns)
                {
                    Messenger.Default.Send<string>("Myviewrefrech");
                }
            }
        }
        masterview _Selectedview;
        public masterview Selectedview
        {
            get
            {
                return this._Selectedview;
            }
            set
            {
                this._Selectedview = value;
                RaisePropertyChanged("Selectedview");
            }
        }
        List<masterview> _view;
        /// <summary>
        /// Each read queries the stored views of "facturesnonregleesView" again and overwrites
        /// _view, so a list assigned through the setter is replaced on the next read. A failing
        /// query returns null, which the constructor's null-conditional calls handle.
        /// </summary>
        public List<masterview> Lookupviews
        {
            get
            {
                try
                {
                    _view = mydbinit.GetListMasterview("facturesnonregleesView", mycontext);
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
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void MyConfigMasterView(object classename)
        {

            try
            {
                string key = "EditMasterViewfacturesnonregleesView";
                // The editor is opened for "facturesnonregleesView" under a fixed tab key and gets
                // this view model as ParentViewModel.
                detailMasterViewModel viewModel = detailMasterViewModel.Create(null, "facturesnonregleesView", key);
                viewModel.ParentViewModel = this;
                EditMasterView l = new EditMasterView (null) { DataContext = viewModel };
                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem( l, "MasterView factures non réglées", key, null));
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show("Ereur", ex.Message, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }

        }

        /// <summary>
        /// Reads true when there is no worker or the worker is idle. The setter only updates
        /// _ISBUSY and notifies, so it does not change what the getter returns.
        /// </summary>
        public bool ISBUSY
        {
            get
            {
                return worker == null || !worker.IsBusy;
            }
            set
            {
                if (_ISBUSY == value)
                    return;
                _ISBUSY = value;
                RaisePropertyChanged("ISBUSY");
            }
        }

        /// <summary>
        /// The private setter notifies only on a real change. DoWork skips it by writing
        /// _currentProgress directly and raising the notification itself.
        /// </summary>
        public int CurrentProgress
        {
            get { return _currentProgress; }
            private set
            {
                if (_currentProgress != value)
                {
                    _currentProgress = value;
                    RaisePropertyChanged(nameof(CurrentProgress));
                }
            }
        }
        int _currentProgress = 0;
        public bool ProgressVisibility
        {
            get { return _ProgressVisibility; }
            private set
            {
                if (_ProgressVisibility != value)
                {
                    _ProgressVisibility = value;
                    RaisePropertyChanged(nameof(ProgressVisibility));
                }
            }
        }
        bool _ProgressVisibility = false;
        /// <summary>
        /// Copies the reported percentage into CurrentProgress. BackgroundWorker raises this event
        /// only when ReportProgress is called.
        /// </summary>
        private void ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            CurrentProgress = e.ProgressPercentage;
        }
        public ICommand InstigateWorkCommand => instigateWorkCommand;
        /// <summary>
        /// Runs after DoWork ends, when the worker is no longer busy, so ISBUSY reads true again.
        /// It hides the progress bar and resets it to 0.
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
            catch (Exception)
            {
                ISBUSY = true;
                RaisePropertyChanged("ISBUSY");

            }
        }
        // This event handler is where the actual,
        // potentially time-consuming work is done.
        private void DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                ISBUSY = false;
                RaisePropertyChanged("ISBUSY");
                _ProgressVisibility = true;
                RaisePropertyChanged("ProgressVisibility");
                // The loop takes about 100 × 2 ms, roughly 0.2 s, of artificial progress. The real
                // query runs once, at step 30, on the UI thread, where the context is also used.
                for (int i = 0; i < 100; i++)
                {
                    Thread.Sleep(2);
                    _currentProgress = i;
                    RaisePropertyChanged("CurrentProgress");

                    if (i == 30)
                    {

                        System.Windows.Application.Current.Dispatcher.Invoke(new Action(afficher));

                    }
                }
            }
            catch (Exception)
            {
                // The exception is caught here, so RunWorkerCompleted receives no error from this
                // work.
                ISBUSY = true;
                RaisePropertyChanged("ISBUSY");
            }

        }
        long? myclientid = 0;
        /// <summary>
        /// afficher compares invoices with this id whenever Selectedclient is set. The
        /// Selectedclient setter in this class does not update it.
        /// </summary>
        public long? Myclientid
        {
            get
            {
                return myclientid;
            }
            set
            {
                if (myclientid == value) return;
                myclientid = value;
                RaisePropertyChanged("Myclientid");
            }
        }
        client selectedclient;
        public client Selectedclient
        {
            get { return selectedclient; }
            set
            {

                if (selectedclient == value)
                    return;
                selectedclient = value;
                RaisePropertyChanged("Selectedclient");
                // Changing the client clears the zone selection.
                Selectedzones = null;
                // Clearing the client leaves Myemployeeid unchanged. Example: a client with
                // employeeid 7 sets Myemployeeid to 7, and a client with no employeeid sets it to
                // 0.
                if (Selectedclient != null)
                {
                    Myemployeeid = Selectedclient.employeeid ?? 0;
                    RaisePropertyChanged("Myemployeeid");

                }
            }
        }


        int? myemployeeid = 0;
        /// <summary>
        /// afficher compares invoices with this id, not the id of Selectedemployee, whenever
        /// Selectedemployee is not null.
        /// </summary>
        public int? Myemployeeid
        {
            get
            {
                return myemployeeid;
            }
            set
            {
                if (myemployeeid == value) return;
                myemployeeid = value;
                RaisePropertyChanged("Myemployeeid");
            }
        }
        employee selectedemployee;
        public employee Selectedemployee
        {
            get { return selectedemployee; }
            set
            {

                if (selectedemployee == value)
                    return;
                selectedemployee = value;
                RaisePropertyChanged("Selectedemployee");
            }
        }
        /// <summary>
        /// Each read builds a new collection from a fresh query, so every binding refresh reaches
        /// the database and yields new instances. The two lookups below behave the same way.
        /// </summary>
        public ObservableCollection<client> LookUpclients
        {
            get
            {
                return new ObservableCollection<client>( client.GetclientInfo (mycontext.clients,false));
            }
        }
        
        public ObservableCollection<employee> Lookupemployees
        {
            get
            {
                return new ObservableCollection<employee>(mycontext.employees);
            }
        }
        public ObservableCollection<clientcategorie2> Lookupzones
        {
            get
            {
                return new ObservableCollection<clientcategorie2>(mycontext.clientcategorie2s);
            }
        }
        ObservableCollection<cfacture> _facturesNonReglees;
        /// <summary>
        /// afficher replaces the whole collection on every run instead of editing the existing one.
        /// </summary>
        public ObservableCollection<cfacture> facturesNonReglees
        {
            get
            {
                try
                {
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
        /// Date and time come from separate values. afficher combines the day from datedebut or
        /// datefin with the time of day from heuredebut or heurefin.
        /// </summary>
        public virtual DateTime? datedebut { get; set; }
        public virtual DateTime? datefin { get; set; }
        public virtual DateTime? heuredebut { get; set; }
        public virtual DateTime? heurefin { get; set; }
        /// <summary>
        /// afficher casts each entry to site, so only site instances may be placed in this
        /// collection.
        /// </summary>
        public ObservableCollection<object> Selectedsites
        {
            get
            {
                return this.selectedsites;
            }
            set
            {
                this.selectedsites = value;
                RaisePropertyChanged(() => Selectedsites);
            }
        }
        private ObservableCollection<object> selectedsites;
        ObservableCollection<site> _sites;
        /// <summary>
        /// Each read reloads all sites. afficher compares the selection with this count to detect
        /// that every site is chosen.
        /// </summary>
        public ObservableCollection<site> sites
        {
            get
            {
                try
                {
                    _sites = new ObservableCollection<site>(mycontext.sites);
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
        /// <summary>
        /// afficher casts each entry to clientcategorie2. The Selectedclient setter clears this
        /// collection to null.
        /// </summary>
        public ObservableCollection<object> Selectedzones
        {
            get
            {
                return this.selectedzones;
            }
            set
            {
                this.selectedzones = value;
                RaisePropertyChanged(() => Selectedzones);
            }
        }
        private ObservableCollection<object> selectedzones;

        /// <summary>
        /// loadgrid assigns it once, and MyPrint reads its visible rows.
        /// </summary>
        DevExpress.Xpf.Grid.GridControl mygrid;
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void afficher()
        {
            try
            {
                DateTime? datedepart;
                DateTime? mydatefin;
                // Both hours default to zero when unset, and only their time of day is used; their
                // date part is ignored.
                TimeSpan v1 = new TimeSpan();
                if (heuredebut != null)
                {
                    v1 = ((DateTime)heuredebut).TimeOfDay;
                }
                TimeSpan v2 = new TimeSpan();
                if (heurefin != null)
                {
                    v2 = ((DateTime)heurefin).TimeOfDay;
                }
                datedepart = datedebut;

                if (datedebut != null)
                {
                    // With no start hour, the start is cut down to midnight of that day. With a
                    // start hour, its time of day is added to datedebut as given; for example,
                    // 08:30 on a date-only datedebut starts at 08:30 that day.
                    datedepart = (new DateTime(((DateTime)datedebut).Year, ((DateTime)datedebut).Month, ((DateTime)datedebut).Day));

                    if (heuredebut != null)
                    {
                        datedepart = ((DateTime)datedebut).Add(v1);
                    }
                }
                mydatefin = datefin;

                if (datefin != null)
                {
                    // Without an end hour the end is the last moment of the end day, so
                    // invoices later that day fall inside the range.
                    mydatefin = ((DateTime)datefin).Date.AddDays(1).AddTicks(-1);

                    if (heurefin != null)
                    {
                        // With an end hour, the end becomes datefin plus that time of day; for
                        // example, 17:00 on a date-only datefin ends at 17:00 that day.
                        mydatefin = ((DateTime)datefin).Add(v2);
                    }

                }
                List<int> distsiteid = new List<int>();
                bool issite = true;
                // Selections are reduced to id lists so the query can test them with Contains,
                // which EF Core turns into an IN condition.
                if (Selectedsites != null)
                {
                    foreach (site x in Selectedsites)
                    {
                        distsiteid.Add(x.siteid);

                    }
                }
                List<int> distzoneid = new List<int>();
                bool iszone = true;
                if (Selectedzones != null)
                {
                    foreach (clientcategorie2 x in Selectedzones)
                    {
                        distzoneid.Add(x.clientcategorie2id);

                    }
                }
                // Choosing no site, or as many sites as exist, removes the site filter. Example:
                // with 4 sites, choosing 0 or 4 removes it and choosing 2 keeps it. Zones follow
                // the same rule against a fresh count from Lookupzones.
                if (distsiteid.Count == 0 || distsiteid.Count == sites.Count)
                {
                    issite = false;

                }
                if (distzoneid.Count == 0 || distzoneid.Count == Lookupzones.Count)
                {
                    iszone = false;

                }

                // The client and salesperson filters switch on when the selected object is set,
                // but they compare with Myclientid and Myemployeeid.
                bool isclient = false;
                if (Selectedclient != null)
                {
                    isclient = true;
                }
                bool iscommercial = false;
                if (Selectedemployee != null)
                {
                    iscommercial = true;
                }
                // AsNoTracking keeps the loaded invoices out of the shared context's change
                // tracker. Each filter below has the form "flag off or condition holds", so a
                // filter that is switched off keeps every row.
                var query = mycontext.cfactures.AsNoTracking().Where(x => x.netapayer > (decimal)0.01 );

                query = query.Where(x => datedepart == null || x.cfacturedate >= datedepart);
                query = query.Where(x => mydatefin == null || x.cfacturedate <= mydatefin);
                query = query.Where(x => issite == false || distsiteid.Contains(x.siteid));
                query = query.Where(x => isclient == false || x.clientid == Myclientid);
                query = query.Where(x => iscommercial == false || x.employeeid == Myemployeeid);

                // The zone test goes from the invoice to its client's category id.
                query = query.Where(x => iszone == false || distzoneid.Contains((int)x.client.clientcategorie2id));
                // The query runs at ToList, and sorting happens in memory afterwards. With
                // "Commercial", rows are ordered by salesperson, then client, then invoice day;
                // otherwise by client, then day. The ordering is stable, so invoices from the same
                // day keep the order in which they were loaded.
                if (MyGroupe == "Commercial")
                {
                    facturesNonReglees = new ObservableCollection<cfacture>(cfacture.GetfactureInfo(query).ToList().
                        OrderBy(x => x.employeeid).ThenBy(x => x.clientid).ThenBy(x => x.cfacturedate.Date));
                }
                else
                {
                    facturesNonReglees = new ObservableCollection<cfacture>(cfacture.GetfactureInfo(query).ToList().
                        OrderBy(x => x.clientid).ThenBy(x => x.cfacturedate.Date));

                }
                RaisePropertyChanged("facturesNonReglees");
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(ex.Message);
            }

        }

        #endregion

        #region load
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void loadgrid(object obj)
        {
            try
            {
                if (obj != null)
                {
                    if (mygrid == null)
                    {
                        mygrid = (DevExpress.Xpf.Grid.GridControl)obj;
                        Affectcolumns(mygrid, Myviewid, "facturesnonregleesView");
                        _is_first = false;
                    }
                }

            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Reads the stored view for classename and viewid, applies its grid options, then builds
        /// Columns from its visible detail rows in ordree order. Any exception is swallowed, so the
        /// grid keeps whatever settings were applied before the failure.
        /// </summary>
        public void Affectcolumns(DevExpress.Xpf.Grid.GridControl griddata, int viewid, string classename)
        {

            try
            {
                masterview mycolumn = mydbinit.GetMasterview(classename, viewid, mycontext);
                if (mycolumn != null)
                {
                    griddata.View.ShowSearchPanelMode = mycolumn.allowfiltermulticolumn ? DevExpress.Xpf.Grid.ShowSearchPanelMode.Always : DevExpress.Xpf.Grid.ShowSearchPanelMode.Never;
                    // Value 0 centres the search panel, 1 stretches it, 2 aligns it right, and any
                    // other value aligns it left.
                    griddata.View.SearchPanelHorizontalAlignment = mycolumn.filtermulticolumnposition == 0 ? System.Windows.HorizontalAlignment.Center : mycolumn.filtermulticolumnposition == 1 ? System.Windows.HorizontalAlignment.Stretch :
                        mycolumn.filtermulticolumnposition == 2 ? System.Windows.HorizontalAlignment.Right : System.Windows.HorizontalAlignment.Left;
                    (griddata.View as DevExpress.Xpf.Grid.TableView).ShowAutoFilterRow = !mycolumn.hidefilterrow;
                    (griddata.View as DevExpress.Xpf.Grid.TableView).ShowTotalSummary = mycolumn.showsummary;
                    bool showcriteria = mycolumn.showcriteria;
                    List<masterviewdet> viewdets = mycontext.masterviewdets.AsNoTracking().Where(x => x.masterviewid == viewid && x.visible == true).OrderBy(x => x.ordree).ToList();
                    List<Column> mycollum = new List<Column>();
                    // Int64 maps to Int, and Decimal to Decimal with a three-decimal default
                    // format. Boolean maps to Bool with its total and criteria arguments forced to
                    // false. DateTime maps to Date with a day/month/year default format and total
                    // false. Any other type maps to String.
                    foreach (masterviewdet x in viewdets)
                    {
                        if (x.coltype == "System.Int64")
                        {
                            mycollum.Add(new Column(x.libelle, x.caption, FieldTypes.Int, x.displayformat, x.largeur, x.minlargeur, x.maxlargeur, x.istotal, showcriteria));
                        }
                        else if (x.coltype == "System.Decimal")
                        {
                            mycollum.Add(new Column(x.libelle, x.caption, FieldTypes.Decimal, (!string.IsNullOrEmpty(x.displayformat) ? x.displayformat : "{0:### ### ##0.000}"), x.largeur, x.minlargeur, x.maxlargeur, x.istotal, showcriteria));
                        }
                        else if (x.coltype == "System.Boolean")
                        {
                            mycollum.Add(new Column(x.libelle, x.caption, FieldTypes.Bool, x.displayformat, x.largeur, x.minlargeur, x.maxlargeur, false, false));
                        }
                        else if (x.coltype == "System.DateTime")
                        {
                            mycollum.Add(new Column(x.libelle, x.caption, FieldTypes.Date, (!string.IsNullOrEmpty(x.displayformat) ? x.displayformat : "dd/MM/yyyy"), x.largeur, x.minlargeur, x.maxlargeur, false, showcriteria));
                        }
                        else
                        {
                            mycollum.Add(new Column(x.libelle, x.caption, FieldTypes.String, x.displayformat, x.largeur, x.minlargeur, x.maxlargeur, x.istotal, showcriteria));

                        }

                    }
                    Columns = mycollum;

                    // With summaries on, the first column that is not a total column gets a row
                    // count, and each total column gets a sum formatted with its Mask. Items are
                    // added to TotalSummary, not replaced.
                    if (mycolumn.showsummary)
                    {
                        var firstcoll = mycollum.Where(x => x.Istotal == false).FirstOrDefault();
                        if (firstcoll != null)
                        {
                            griddata.TotalSummary.Add(new DevExpress.Xpf.Grid.GridSummaryItem
                            {
                                SummaryType = DevExpress.Data.SummaryItemType.Count,
                                FieldName = firstcoll.FieldName,
                                DisplayFormat = "{0}"
                            });
                        }
                        foreach (Column x in mycollum.Where(x => x.Istotal == true))
                        {
                            griddata.TotalSummary.Add(new DevExpress.Xpf.Grid.GridSummaryItem
                            {
                                SummaryType = DevExpress.Data.SummaryItemType.Sum,
                                FieldName = x.FieldName,
                                DisplayFormat = x.Mask

                            });

                        }

                    }

                    if (mycolumn.allowSorting)
                    {
                        var sorts = mycolumn.masterviewtrie;
                        if (sorts != null)
                        {
                            // Existing sorting is cleared before the stored sorts are added in
                            // ordree order. A tritype other than "Ascending" sorts in descending
                            // order.
                            griddata.ClearSorting();
                            foreach (masterviewtrie x in sorts.OrderBy(x => x.ordree))
                            {
                                DevExpress.Xpf.Grid.GridSortInfo sortInfo = new DevExpress.Xpf.Grid.GridSortInfo(x.libelle, x.tritype == "Ascending" ? System.ComponentModel.ListSortDirection.Ascending : System.ComponentModel.ListSortDirection.Descending);
                                griddata.SortInfo.Add(sortInfo);
                            }
                        }
                    }
                    if (griddata.Columns.Count > 0)
                    {
                        griddata.Columns[0].Fixed = DevExpress.Xpf.Grid.FixedStyle.Left;
                    }
                }

            }
            catch (Exception)
            {
            }

        }
        public virtual List<Column> Columns { get; set; }
        #endregion

        [DevExpress.Mvvm.DataAnnotations.Command]
        public void MyPrint()
        {
            try
            {
                string paramstring = "";
                MyMasterObjectSource mymodel = new MyMasterObjectSource();
                ObservableCollection<cfacture> myselecteditem = new ObservableCollection<cfacture>(((ObservableCollection<object>)mygrid.VisibleItems).Select(x => x as cfacture).ToList());
                // Example: with only datedebut set, the text reads "Periode DU : " followed by the
                // date in the culture's short date format, then " AU : ................."
                if (datedebut != null)
                {
                    paramstring = paramstring + "Periode DU : " + ((DateTime)datedebut).ToShortDateString();
                }
                else
                {
                    paramstring = paramstring + "Periode DU : .................";
                }
                if (datefin != null)
                {
                    paramstring = paramstring + " AU : " + ((DateTime)datefin).ToShortDateString();
                }
                else
                {
                    paramstring = paramstring + " AU : .................";

                }
                mymodel.cfactures = myselecteditem;
                // The list passed to the report holds one salesperson or none.
                ObservableCollection<employee> selectedemployee = new ObservableCollection<employee>();
                if (Selectedemployee != null)
                {
                    selectedemployee.Add(Selectedemployee);
                }
                mymodel.employees = selectedemployee;
                mymodel.paramstring = paramstring;
                // "facturenonreglee" is used only for the "Commercial" grouping when no client is
                // selected. Every other case uses "facturenonreglee2".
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
                DevExpress.Xpf.Core.DXMessageBox.Show(ex.Message);
            }
        }
        #region close
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void MyClose(object obj)
        {
            try
            {

                // The tab is removed by its key before the context is disposed. Any exception is
                // swallowed, and if removing the tab fails, the context is not disposed.
                DevAVDbViewModel.DefaultMenu.RemoveByid("facturesnonregleesView");
                this.mycontext.Dispose();

            }
            catch (Exception)
            {

            }
        }
        #endregion
    }
}
