/*
 * Drives a commission-per-product screen. It lists journalproduit rows, filters them by client,
 * salesperson, sites and zones, and writes commission totals back to invoices. Data comes from a
 * departmentContext that is created on first use and kept for the instance. View layouts come from
 * masterview records, which the Lookupviews getter seeds the first time it finds none. Loading
 * runs on a BackgroundWorker started by InstigateWorkCommand: DoWork animates a progress value
 * and, at step 30, calls afficher or afficher2. Confirmer reads the rows visible in the first grid
 * and updates cfactures inside one transaction.
 */
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Grid;
using Galvalia.Common;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;

namespace Galvalia.ViewModels
{
    public partial class produitcommissionViewModel : DevExpress.Mvvm.ViewModelBase
    {
        private departmentContext _context;
        /// <summary>
        /// Created on first access and then reused for the life of the view model, so every lookup
        /// property and Lookupviews query share one context; Confirmer opens its own context
        /// instead.
        /// </summary>
        protected departmentContext mycontext => _context ??= new departmentContext();

        public  decimal Mysoldeclt { get; set; }
        public decimal Mysoldefact { get; set; }
        public decimal Mymontantreglees { get; set; }
        public decimal Mymontantttc { get; set; }
        public decimal Mymontantht { get; set; }

        /// <summary>
        /// When false, changes to Myviewid stop sending the Myviewrefrech message.
        /// </summary>
        private bool refrechcolumns = true;

        private readonly BackgroundWorker worker;
        private readonly ICommand instigateWorkCommand;
        private object? _SelectedGroupe;
        private int _Myviewid;
        private masterview? _Selectedview;
        private List<masterview>? _view;

        private int _currentProgress;
        /// <summary>
        /// Also gates that message: the Myviewid setter sends it only once this is false, so the
        /// assignment made in the constructor never sends it.
        /// </summary>
        private bool _is_first = true;
        private bool _ProgressVisibility;
        private bool _ISBUSY = true;
        private ObservableCollection<journalproduit>? _detjournalproduits;
        private ObservableCollection<journalproduit>? _detjournalproduit2s;

        private long? myclientid = 0;
        private int? myemployeeid = 0;
        private List<long> llfacturecloture = new List<long>();
        private client? selectedclient;
        private employee? selectedemployee;
        private ObservableCollection<object>? selectedsites;
        private ObservableCollection<site>? _sites;
        private ObservableCollection<object>? selectedzones;
        private GridControl? mygrid;
        private GridControl? mygrid2;

        /// <summary>
        /// Picks the initial layout: a masterview flagged isdefault wins, otherwise the one flagged
        /// standard; when neither exists Myviewid stays 0. Each Lookupviews read queries the
        /// database again, so the fallback costs a second round of queries.
        /// </summary>
        public produitcommissionViewModel()
        {
            try
            {
                var defaultview = Lookupviews?.Where(x => x.isdefault == true).FirstOrDefault();
                if (defaultview != null)
                {
                    Myviewid = defaultview.masterviewid;

                }
                else
                {
                    var standardview = Lookupviews?.Where(x => x.standard == true).FirstOrDefault();
                    if (standardview != null)
                    {
                        Myviewid = standardview.masterviewid;
                        RaisePropertyChanged("Myviewid");
                    }
                }
                // The lambda reads the worker field when the command runs, not when it is built,
                // so creating the command before the worker is assigned below is fine.
                instigateWorkCommand = new RelayCommand(o =>
                {
                    worker.RunWorkerAsync();
                });
                worker = new BackgroundWorker();
                worker.WorkerSupportsCancellation = true;
                // Handlers are wired once here and every command run reuses this worker;
                // RunWorkerAsync throws InvalidOperationException if it is started while the
                // worker is still busy.
                worker.DoWork += DoWork;
                worker.ProgressChanged += ProgressChanged;
                worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
            }
            catch (Exception ex)
            {

                // A constructor failure is only shown to the user; the view model is still
                // created.
                DevExpress.Xpf.Core.DXMessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Only the argument "1" does anything; null, an empty string or any other value returns at
        /// once.
        /// </summary>
        [Command]
        public void Confirmer(object arg)
        {
            try
            {
                if (arg == null || arg.ToString() == "") return;
                if (arg.ToString() == "1")
                {
                    var result =
      DevExpress.Xpf.Core.DXMessageBox.Show("Confirmation", "Voulez vous confirmer les lignes affichées ?", System.Windows.MessageBoxButton.YesNo);
                    if (result != MessageBoxResult.Yes) return;
                    // Only the rows the grid currently shows are considered, each cast back to
                    // journalproduit.
                    var li = new ObservableCollection<journalproduit>((mygrid.VisibleItems as ObservableCollection<object>).Select(x => x as journalproduit).ToList());
                    // Rows with typeid 3 give the invoice ids to update, each docid once after
                    // Distinct.
                    var fractu =li.Where(x => x.typeid == 3).Select(x => x.docid).Distinct(); 
                    var ravcht = li.Where(x => x.typeid == 2).Select(x => x.docid).Distinct(); 
                    
                    
                    // A separate context that shadows the mycontext property, so the transaction
                    // does not involve the shared context.
                    using (var mycontext = new departmentContext())
                    {
                        try
                        {
                            mycontext.Database.BeginTransaction();

                            if (SelectedMode0Index == 0)
                            {
                                foreach (var item in fractu)
                                {
                                    // The total is summed over the whole detjournalproduits
                                    // collection for that docid. Example: docid 15 with rows of 40
                                    // and 60 gives 100, so cfacture 15 gets etatfactureid 2 and
                                    // totalcommission 100; a sum of 0 or less leaves that invoice
                                    // unchanged.
                                    var mv = detjournalproduits.Where(x => x.docid == item).Sum(x => x.valcommission) ;
                                    // ExecuteSqlRaw sends the {0} and {1} placeholders as SQL
                                    // parameters rather than splicing the values into the text.
                                    if(mv>0)mycontext.Database.ExecuteSqlRaw("update cfactures set etatfactureid=2,totalcommission={0} where cfactureid={1}", mv, item);
                                }
                            }
                            else
                            {
                                foreach (var item in fractu)
                                {
                                    var mv = detjournalproduits.Where(x => x.docid == item).Sum(x => x.valcommission);
                                    if (mv > 0) mycontext.Database.ExecuteSqlRaw("update cfactures set etatfactureid=2,totalcommission={0} where cfactureid={1}", mv, item);
                                }
                            }
                            // Committed only after every invoice update has run, so either all the
                            // listed invoices change or none do.
                            mycontext.Database.CommitTransaction();
                        }
                        catch (Exception)
                        {

                            // The rollback undoes the partial updates, then the exception is passed
                            // on so the message below is not shown when nothing was saved.
                            mycontext.Database.RollbackTransaction();
                            throw;
                        }

                    }
                    // Shown only after the commit succeeds.
                    DevExpress.Xpf.Core.DXMessageBox.Show("Factures Cloturées");

                }
            }
            catch (Exception ex)
            {

                // Also shows the database error that the transaction block rethrows after its
                // rollback.
                DevExpress.Xpf.Core.DXMessageBox.Show(ex.Message);
            }
        }
        public object? SelectedGroupe
        {
            get { return _SelectedGroupe; }
        }

        /// <summary>
        /// Read by DoWork: a value above 0 loads through afficher2, otherwise through afficher.
        /// </summary>
        public int Myselectedindex { get; set; }
        public int SelectedMode0Index { get; set; }
        public string? MyGroupe { get; set; }
      

        public int Myviewid
        {
            get { return _Myviewid; }
            set
            {
                _Myviewid = value;
                RaisePropertyChanged("Myviewid");
                // The message goes to Messenger.Default only when refrechcolumns is true and
                // _is_first is false.
                if (_is_first == false && refrechcolumns)
                    DevExpress.Mvvm.MessengerExtensions.Send(DevExpress.Mvvm.Messenger.Default, "Myviewrefrech");
            }
        }
        public masterview? Selectedview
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
        public List<masterview>? Lookupviews
        {
            get
            {
                try
                {
                   
                    // Every read runs a fresh query through mydbinit.GetListMasterview, so each
                    // binding read and each constructor lookup goes to the database.
                    _view = mydbinit.GetListMasterview("produitcommissionView",mycontext);
                    // When no views exist and no masterviewclasse named produitcommissionView
                    // exists, a class record and a public Standard view are created and the list
                    // is read again. If the class exists but has no views, the empty list is
                    // returned as it is.
                    if (!_view.Any())
                    {
                        var vr = mycontext.masterviewclasses.AsNoTracking().Where(x => x.libelle == "produitcommissionView").FirstOrDefault();
                        if (vr == null)
                        {
                            try
                            {
                                // A separate short-lived context saves the seed rows; any failure
                                // there is ignored and the re-read returns whatever exists.
                                using var db = new departmentContext();

                                db.masterviewclasses.Add(new masterviewclasse { libelle = "produitcommissionView", tablename = "journalproduit",  titre = "Commition/Produit", isvisible = true });
                                db.masterviews.Add(new masterview { classename = "produitcommissionView", libelle = "Standard", standard = true, ispublic = true });
                                db.SaveChanges();

                            }
                            catch (Exception)
                            {
                            }

                            _view = mydbinit.GetListMasterview("produitcommissionView", mycontext);

                        }
                    }
                    return _view;
                }
                catch (Exception)
                {

                }
                // Any query error yields null, and the constructor's null-conditional calls accept
                // that.
                return null;

            }
            // A value assigned here is replaced by the next read of the getter.
            set { _view = value; RaisePropertyChanged("Lookupviews"); }
        }
        [Command]
        public void MyConfigMasterView(object classename)
        {

            try
            {
                // The classename argument is not used; the screen name is fixed. winname names the
                // tab that opens the layout editor, and this view model becomes the editor's
                // parent.
                var winname = "EditMasterViewproduitcommissionView";

                var item = detailMasterViewModel.Create(null, "produitcommissionView", winname);
                item.ParentViewModel = this;
                var winact = new Galvalia.Views.EditMasterView(null) { DataContext = item };
                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(winact, "MasterView Commission/Produit", winname));
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show("Ereur", ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);

                return;
            }
        }
        public bool ISBUSY
        {
            get
            {
                // The getter ignores _ISBUSY and reads the worker instead: it returns true when
                // there is no worker or the worker is idle, and false while it runs. The setter
                // only stores the field and raises the change, so bindings read that state again.
                return !( worker != null && worker.IsBusy);
            }
            set
            {
                if (_ISBUSY != value)
                {
                    _ISBUSY = value;
                    RaisePropertyChanged("ISBUSY");
                }
            }
        }
        public int CurrentProgress
        {
            get
            {
                return _currentProgress;
            }
            private set
            {
                // Raises the change only when the value differs.
                if (_currentProgress != value)
                {
                    _currentProgress = value;
                    RaisePropertyChanged("CurrentProgress");
                }
            }
        }
        public bool ProgressVisibility
        {
            get
            {
                return _ProgressVisibility;
            }
            private set
            {
                if (_ProgressVisibility != value)
                {
                    _ProgressVisibility = value;
                    RaisePropertyChanged("ProgressVisibility");
                }
            }
        }
        private void ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            CurrentProgress = e.ProgressPercentage;
        }
        public ICommand InstigateWorkCommand { get { return this.instigateWorkCommand; } }
        /// <summary>
        /// Runs when DoWork ends, whether normally or after its own catch. It hides the progress
        /// bar, resets progress to 0 and raises ISBUSY so bindings read the worker state again.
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
                ISBUSY = true;
                RaisePropertyChanged("ISBUSY");
            }


        }

        /// <summary>
        /// Loops 100 steps of at least 2 ms each and publishes progress from 0 to 99, so a run
        /// lasts at least about 200 ms. At step 30 it loads the data, then continues so the bar
        /// finishes. Any exception stops the loop and raises ISBUSY again.
        /// </summary>
        void DoWork(object? sender, DoWorkEventArgs e)
        {
            try
            {
                ISBUSY = false;
                RaisePropertyChanged("ISBUSY");

                _ProgressVisibility = true;
                RaisePropertyChanged("ProgressVisibility");

                for (int i = 0; i < 100; i++)
                {
                    Thread.Sleep(2);
                    _currentProgress = i;
                    RaisePropertyChanged("CurrentProgress");
                    if (i == 30)
                    {
                        if (Myselectedindex > 0)
                            afficher2();
                        else
                            afficher();
                    }
                }
            }
            catch (Exception)
            {
                ISBUSY = true;
                RaisePropertyChanged("ISBUSY");
            }
        }

        /// <summary>
        /// Rows for the first grid; Confirmer sums valcommission from this collection for each
        /// invoice.
        /// </summary>
        public ObservableCollection<journalproduit>? detjournalproduits
        {
            get
            {
                try
                {
                    
                    return _detjournalproduits;
                }
                catch (Exception)
                {

                }
                return null;
            }
            set
            {
                _detjournalproduits = value;
                RaisePropertyChanged("detjournalproduits");
            }
        }

        

        /// <summary>
        /// A second row set kept apart from detjournalproduits; Confirmer does not read it.
        /// </summary>
        public ObservableCollection<journalproduit>? detjournalproduit2s
        {
            get
            {
                try
                {
                 
                    return _detjournalproduit2s;
                }
                catch (Exception)
                {

                }
                return null;
            }
            set
            {
                _detjournalproduit2s = value;
                RaisePropertyChanged("detjournalproduit2s");
            }
        }

        public long? Myclientid
        {
            get
            {
                return myclientid;
            }
            set
            {
                // Raises the change only when the value differs; assigning the same id does
                // nothing.
                if (myclientid == value) return;
                myclientid = value;
                RaisePropertyChanged("Myclientid");
            }
        }
        public client? Selectedclient
        {
            get
            {
                return selectedclient;
            }
            set
            {
                if (selectedclient == value) return;
                selectedclient = value;
                RaisePropertyChanged("Selectedclient");
                // Changing the client passes null to Selectedzones; setting a null client leaves
                // Myemployeeid as it was.
                Selectedzones = null;
                if (Selectedclient != null)
                {
                    // The salesperson follows the client's assigned employee. A client with no
                    // employee resets the filter to 0.
                    Myemployeeid = Selectedclient.employeeid.HasValue ? Selectedclient.employeeid.Value : 0;
                    RaisePropertyChanged("Myemployeeid");
                }
            }
        }
        public int? Myemployeeid
        {
            get
            {
                return myemployeeid;
            }
            set
            {
                // Raises the change only when the value differs, so the explicit raise made in the
                // Selectedclient setter is the one that always fires.
                if (myemployeeid == value) return;
                myemployeeid = value;
                RaisePropertyChanged("Myemployeeid");
            }
        }
        public employee? Selectedemployee
        {
            get
            {
                return selectedemployee;
            }
            set
            {
                if (selectedemployee == value) return;
                selectedemployee = value;
                RaisePropertyChanged("Selectedemployee");

            }
        }

        public ObservableCollection<client> LookUpclients
        {
            // Each read builds a new collection from a fresh query on the shared context, so the
            // list shows current data whenever a binding reads it.
            get { return new ObservableCollection<client>(client.GetclientInfo(mycontext.clients,false)); }
        }
        public ObservableCollection<employee> Lookupemployees
        {
            get
            {
                // Loads every employee on each read, with no filtering.
                return new ObservableCollection<employee>(mycontext.employees);
            }
        }
        public ObservableCollection<clientcategorie2> Lookupzones
        {
            get
            {
                // Loads every clientcategorie2 on each read; these are the choices for
                // Selectedzones.
                return new ObservableCollection<clientcategorie2>(mycontext.clientcategorie2s);
            }
        }

        public virtual DateTime? datedebut { get; set; }
        public virtual DateTime? datefin { get; set; }

        public virtual DateTime? heuredebut { get; set; }
        public virtual DateTime? heurefin { get; set; }

        public ObservableCollection<object>? Selectedsites
        {
            get
            {
                return selectedsites;
            }
            set
            {
                // Every new value is stored, including an empty or null selection, so clearing
                // the selection also clears the site filter for the next query.
                if (selectedsites != value)
                {
                    selectedsites = value;
                    RaisePropertyChanged(() => Selectedsites);
                }
            }
        }
        public ObservableCollection<site>? sites
        {
            get
            {
                try
                {
                  
                        // Every read reloads all sites and replaces _sites, so a value assigned
                        // through the setter lasts only until the next read; a query error returns
                        // null.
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
        public ObservableCollection<object>? Selectedzones
        {
            get
            {
                return selectedzones;
            }
            set
            {
                // A new value is kept only when mycalcul.Count returns a non-zero count for it;
                // otherwise the previous zone selection stays and no change is raised.
                if (mycalcul.Count(value) != 0)
                {
                    selectedzones = value;
                    RaisePropertyChanged(() => Selectedzones);
                }
            }
        }
    }
}
