/*
 * Builds grids that total document detail lines over a date range and group them by the rubrique
 * named in Myrubrique, with typeid choosing which of three builds this instance runs. A command
 * such as MyValider or MyReset starts the BackgroundWorker. Its DoWork steps CurrentProgress and
 * calls Valider partway through, and Valider routes to Afficher, Afficherachat or Affichermarge by
 * typeid. Each of these reads the bound filters, loads lines without tracking through the shared
 * lazily created departmentContext, merges them into journalproduit rows, filters and groups them
 * in memory, and publishes detjournalproduits with summary totals. MyPrint passes those rows to a
 * report.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using Galvalia.Common;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.Windows.Tools.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Input;

namespace Galvalia.ViewModels
{
    public class venterubriqueViewModel : ViewModelBase
    {
        private departmentContext _context;
        protected DevExpress.Mvvm.IDocumentManagerService DocumentManagerService {
            get {
                return GetService<DevExpress.Mvvm.IDocumentManagerService>();
            }
        }

        /// <summary>
        /// Creates the context on first read and reuses it for every later query of this view
        /// model. Refresch assigns a new instance through the setter, so queries after that go
        /// through the new context.
        /// </summary>
        protected departmentContext mycontext {
            get { return _context ?? (_context = new departmentContext()); }
            set {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }
        object mySelectedModeCalcule;
        public object SelectedModeCalcule {
            get => mySelectedModeCalcule;
            set {
                if (mySelectedModeCalcule == value)
                    return;
                mySelectedModeCalcule = value;
                RaisePropertyChanged("SelectedModeCalcule");
            }
        }
        /// <summary>
        /// Stores the chosen calculation mode as text. A null argument selects the fixed default
        /// string, and any other value is stored through its ToString(). Any exception is shown in
        /// a message box instead of being thrown to the caller.
        /// </summary>
        [Command]
        public void SelectionMode(object obj)
        {
            try
            {
                if (obj == null)
                {
                    SelectedModeCalcule = "PUACHHT.Net";
                }
                else
                {
                    SelectedModeCalcule = obj.ToString();
                }
            }
            catch (Exception H)
            {
                DXMessageBox.Show(H.Message);
            }
        }
        int typeid; // 0 veterubrique 1 -> achat rubrique 2 -> marge
        /// <summary>
        /// Runs Valider off the calling thread. MyValider and MyReset start it, and its three
        /// handlers drive the progress and busy bindings.
        /// </summary>
        private readonly BackgroundWorker worker;
        readonly ICommand instigateWorkCommand;
        private int _currentProgress;
        private bool _ProgressVisibility;
        private bool _isopen;
        bool _isfirst = true;
        bool _is_first = true;
        bool _ISBUSY = true;
        string txtshow = "";

        /// <summary>
        /// Each setup step sits in one try block whose catch is empty, so a failure leaves every
        /// later step of the constructor unexecuted.
        /// </summary>
        public venterubriqueViewModel(int typeid)
        {
            try
            {
                // The default range runs from the first day of the current month up to today. Both
                // bounds are later cut to their Date part and compared inclusively, so a default
                // run covers the whole month so far.
                datedebut = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                datefin = DateTime.Now.Date;
                Myrubrique = "Article";
                RaisePropertyChanged("Myrubrique");
                this.typeid = typeid;
                // The lambda reads the worker field only when the command runs, so assigning
                // worker on the next line is early enough. Running the command while the worker is
                // still busy throws InvalidOperationException from RunWorkerAsync.
                instigateWorkCommand = new RelayCommand(o => worker.RunWorkerAsync());
                worker = new BackgroundWorker();
                worker.WorkerSupportsCancellation = true;
                worker.DoWork += DoWork;
                worker.ProgressChanged += ProgressChanged;
                worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
                // Showcoutht is always set to the negation of Showcoutttc, so exactly one of the
                // two column flags is true after construction.
                Showcoutttc = mydbinit.Showcoutttc;
                RaisePropertyChanged("Showcoutttc");
                Showcoutht = !Showcoutttc;
                RaisePropertyChanged("Showcoutht");
            }
            catch (Exception)
            {
            }
        }
        public ICommand InstigateWorkCommand { get => instigateWorkCommand; }
        /// <summary>
        /// Afficher, Afficherachat and Affichermarge unbox every entry as int, so the bound control
        /// must place raw site ids in this list. Any other element type throws during the cast, and
        /// the calling method shows that in a message box.
        /// </summary>
        List<object> selectedsites;
        produit _SelectedProduct;
        client _SelectedClient;
        fournisseur _Selectedfournisseur;
        TaskBar mytask;
        SfDataGrid mygrid;
        journalproduit mycurrentjournal;
        ObservableCollection<journalproduit> _detjournalproduits;
        ObservableCollection<client> _LookUpclients = new ObservableCollection<client>();
        ObservableCollection<fournisseur> _LookUpfournisseurs = new ObservableCollection<fournisseur>();
        ObservableCollection<produit> _LookUpproduits = new ObservableCollection<produit>();

        bool isdetail = false;
        /// <summary>
        /// These hold famille and sousfamille entity objects. The Afficher methods read their
        /// familleid and sousfamilleid, not their positions in the list.
        /// </summary>
        ObservableCollection<object> selectedfamilles;
        ObservableCollection<object> selectedsousfamilles;
        object selectedrubrique;
        IEnumerable<journalproduit> templist;

        /// <summary>
        /// By the time this handler runs the worker no longer reports busy, so the ISBUSY getter
        /// reads true again. Resetting CurrentProgress from 99 to 0 goes through the setter, which
        /// raises the change because the value differs.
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

        /// <summary>
        /// DoWork writes the backing field directly and raises the notification itself, so only
        /// assignments made outside DoWork go through this setter's equality check.
        /// </summary>
        public int CurrentProgress {
            get { return _currentProgress; }
            private set {
                if (_currentProgress != value)
                {
                    _currentProgress = value;
                    RaisePropertyChanged("CurrentProgress");
                }
            }
        }
        public bool ProgressVisibility {
            get { return _ProgressVisibility; }
            private set {
                if (_ProgressVisibility != value)
                {
                    _ProgressVisibility = value;
                    RaisePropertyChanged("ProgressVisibility");
                }
            }
        }

        void ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            CurrentProgress = e.ProgressPercentage;
        }

        /// <summary>
        /// The loop reports a fake progress, not the real state of the query. The real work happens
        /// in the single Valider call inside the loop.
        /// </summary>
        void DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                ISBUSY = false;
                RaisePropertyChanged("ISBUSY");
                _ProgressVisibility = true;
                RaisePropertyChanged("ProgressVisibility");
                // Each pass sleeps 1 ms and publishes values 0 to 99. The bar therefore never
                // reaches 100 before the completed handler resets it to 0.
                for (int currentProgress = 0; currentProgress < 100; currentProgress++)
                {
                    Thread.Sleep(1);
                    _currentProgress = currentProgress;
                    RaisePropertyChanged("CurrentProgress");
                    if (currentProgress == 30)
                    {
                        // Valider runs synchronously inside the loop when the counter reaches 30.
                        // The remaining 69 ticks start only after the whole query and aggregation
                        // have finished, so the bar holds at 30 while the data loads.
                        Valider();
                    }
                }
            }
            catch (Exception)
            {
                ISBUSY = true;
                RaisePropertyChanged("ISBUSY");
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
            catch (Exception y)
            {
                DXMessageBox.Show(y.Message);
            }

        }
        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);
            try
            {
                if (parameter != null)
                {

                }
            }
            catch (Exception)
            {

                throw;
            }
        }


        public bool ISOPEN {
            get { return _isopen; }
            set {
                _isopen = value;
                RaisePropertyChanged("ISOPEN");
            }
        }
        public List<object> Selectedsites {
            get => selectedsites;
            set {
                if (selectedsites != value)
                {
                    selectedsites = value;
                    RaisePropertyChanged("Selectedsites");
                }
            }
        }
        /// <summary>
        /// A non-null selection is what switches the product filter on in the Afficher methods. The
        /// filter compares against Myproduitid, so the view must keep that id in step with this
        /// selection.
        /// </summary>
        public produit SelectedProduct {
            get => _SelectedProduct;
            set {
                if (_SelectedProduct == value)
                {
                    return;
                }
                _SelectedProduct = value;
                RaisePropertyChanged("SelectedProduct");

            }
        }
        public client SelectedClient {
            get => _SelectedClient;
            set {
                if (_SelectedClient == value)
                {
                    return;
                }

                _SelectedClient = value;
                RaisePropertyChanged("SelectedClient");

            }
        }
        public fournisseur Selectedfournisseur {
            get => _Selectedfournisseur;
            set {
                if (_Selectedfournisseur == value)
                {
                    return;
                }

                _Selectedfournisseur = value;
                RaisePropertyChanged("Selectedfournisseur");


            }
        }
        /// <summary>
        /// Afficher, Afficherachat and Affichermarge switch on this exact text ("Article",
        /// "Famille", "Sous Famille", "Client", "Fournisseur", "Site" or "Mois"). Any other value
        /// falls through to the default case and leaves the previous rows in place. MyPrint also
        /// writes it into the report title.
        /// </summary>
        public virtual string Myrubrique { get; set; }
        /// <summary>
        /// These ids are the comparison values for the product, client and fournisseur filters.
        /// Each filter applies only while the matching Selected property is non-null, so a stale id
        /// left here after a reset is ignored.
        /// </summary>
        public virtual long Myproduitid { get; set; }
        public virtual long Myclientid { get; set; }
        public virtual long Myfournisseurid { get; set; }
        /// <summary>
        /// These are summary totals recomputed after every run from the published rows. Myvaleurht,
        /// Myvaleurttc, the two margin totals and the two percentages are set only by
        /// Affichermarge.
        /// </summary>
        public virtual decimal Myqte { get; set; }
        public virtual decimal Myvaleurht { get; set; }
        public virtual decimal Myvaleurttc { get; set; }
        public virtual decimal Mymargeht { get; set; }
        public virtual decimal Mymargettc { get; set; }
        public virtual decimal Mypmargeht { get; set; }
        public virtual decimal Mypmargettc { get; set; }
        public virtual decimal Mytotalhtnet { get; set; }
        public virtual decimal Mytotalttc { get; set; }
        public virtual string ValeurhtHeader { get; set; }
        /// <summary>
        /// Keeps the first non-null TaskBar it receives and ignores later calls. An argument of any
        /// other type fails the cast, and the failure is shown in a message box.
        /// </summary>
        [Command]
        public void loadtask(object obj)
        {
            try
            {
                if (obj != null)
                {
                    if (mytask == null)
                    {
                        mytask = (TaskBar)obj;
                    }

                }
            }
            catch (Exception p)
            {
                DXMessageBox.Show(p.Message);
            }
        }
        /// <summary>
        /// Keeps the first non-null SfDataGrid passed in. The first-call flag is cleared even when
        /// the argument is null or the cast fails before the assignment.
        /// </summary>
        [Command]
        public void loadgrid(object obj)
        {
            try
            {

                if (obj != null)
                {
                    if (mygrid == null)
                    {

                        mygrid = (SfDataGrid)obj;

                    }
                }
                _is_first = false;
            }
            catch (Exception p)
            {
                DXMessageBox.Show(p.Message);
            }
        }
        /// <summary>
        /// Builds the report title from typeid and the date bounds, then chooses the report layout.
        /// If no rows have been computed yet, detjournalproduits is null, the collection
        /// constructor throws, and the empty catch ends the method without printing anything.
        /// </summary>
        [Command]
        public void MyPrint(object obj)
        {
            try
            {
                string mytitle = "";
                MyMasterObjectSource p = new MyMasterObjectSource();
                // The report gets its own collection built from the current rows, so a later run
                // that replaces detjournalproduits does not change the data held by the report
                // source.
                p.journalproduits = new ObservableCollection<journalproduit>(detjournalproduits);
                if (typeid == 0)
                {
                    mytitle = "Vente Par " + Myrubrique;
                }
                else if (typeid == 1)
                {
                    mytitle = "Achat Par " + Myrubrique;
                }
                else
                {
                    mytitle = "Marge Bénéficiaire";
                }
                // Each bound is appended only when set. For example, typeid 0, Myrubrique
                // "Famille" and both dates set give "Vente Par Famille        DU : <start> AU :
                // <end>", with both dates in short date format.
                if (datedebut != null)
                {
                    mytitle += string.Concat("        DU : ", datedebut!.Value.ToShortDateString());
                }
                if (datefin != null)
                {
                    mytitle += string.Concat(" AU : ", datefin!.Value.ToShortDateString());
                }
                p.paramstring = mytitle;
                p.paramstring2 = Myrubrique;
                // typeid 2 uses the margebeneficiaire layout, and typeid 0, 1 and every other
                // value use statsrubrique.
                if (typeid == 2)
                {
                    mycalcul.ShowReport(p, "margebeneficiaire");
                }
                else
                {
                    mycalcul.ShowReport(p, "statsrubrique");
                }
            }
            catch (Exception)
            {
            }
        }
        void remplir_griddet()
        {
        }
        public journalproduit Mycurrentjournal {
            get => mycurrentjournal;
            set {
                if (mycurrentjournal == value)
                {
                    return;
                }
                mycurrentjournal = value;
                RaisePropertyChanged("Mycurrentjournal");
            }
        }
        /// <summary>
        /// Every run replaces this with a new collection and raises the change, so the grid rebinds
        /// to the new rows instead of receiving item-by-item updates. The value stays null until
        /// the first run assigns it.
        /// </summary>
        public ObservableCollection<journalproduit> detjournalproduits {
            get {
                try
                {
                    return _detjournalproduits;
                }
                catch (Exception)
                {

                }
                return null;
            }
            set {
                _detjournalproduits = value;
                RaisePropertyChanged("detjournalproduits");
            }
        }
        public SfDataGrid grid_detail2 { get; set; }
        public int SelectedModeIndex { get; set; }
        public int MyselectedIndex { get; set; }
        /// <summary>
        /// Clears the open flag through the backing field and raises ISOPEN so the bound popup
        /// closes. It then picks the build: typeid 1 runs Afficherachat, 2 runs Affichermarge, and
        /// 0 or any other value runs Afficher.
        /// </summary>
        [Command]
        public void Valider()
        {
            try
            {
                _isopen = false;
                RaisePropertyChanged("ISOPEN");
                if (typeid == 1)
                {
                    Afficherachat();
                }
                else if (typeid == 2)
                {
                    Affichermarge();
                }
                else
                {
                    Afficher();
                }
            }
            catch (Exception)
            {
            }

        }
        /// <summary>
        /// A second call while the worker is still running makes RunWorkerAsync throw
        /// InvalidOperationException. The empty catch swallows it, so repeated clicks during a run
        /// do nothing.
        /// </summary>
        [Command]
        public void MyValider()
        {
            try
            {
                worker.RunWorkerAsync();
            }
            catch (Exception)
            {
            }

        }
        /// <summary>
        /// The getter ignores the backing field and returns the negation of worker.IsBusy, so it
        /// reads true when idle and false during a run. The setter and the raises in DoWork and the
        /// completed handler only make bindings read it again.
        /// </summary>
        public bool ISBUSY {
            get => worker == null ? true : !worker.IsBusy;
            set {
                if (_ISBUSY == value)
                {
                    return;
                }
                _ISBUSY = value;
                RaisePropertyChanged("ISBUSY");
            }
        }
        /// <summary>
        /// Assigning a collection with no items leaves the previous selection in place, and
        /// assigning null throws from Count(). For that reason MyReset empties these collections
        /// with Clear instead of replacing them.
        /// </summary>
        public ObservableCollection<object> Selectedfamilles {
            get => selectedfamilles;
            set {
                if (value.Count() != 0)
                {
                    selectedfamilles = value;
                    RaisePropertyChanged("Selectedfamilles");
                }
            }
        }
        public ObservableCollection<object> Selectedsousfamilles {
            get => selectedsousfamilles;
            set {
                if (value.Count() != 0)
                {
                    selectedsousfamilles = value;
                    RaisePropertyChanged("Selectedsousfamilles");
                }
            }
        }
        public object SelectedRubrique {
            get {
                return selectedrubrique;
            }
        }
        public string Titel2 { get; set; }

        /// <summary>
        /// typeid 0 clears the client selection, and typeid 1 and 2 clear the fournisseur
        /// selection. The product, sites, familles and sousfamilles selections are cleared in every
        /// case, and the worker is then restarted so the grid reloads with no filters.
        /// </summary>
        [Command]
        public virtual void MyReset()
        {
            try
            {
                if (typeid == 0)
                {
                    SelectedClient = null;
                    RaisePropertyChanged("SelectedClient");
                }
                else
                {
                    Selectedfournisseur = null;
                    RaisePropertyChanged("Selectedfournisseur");
                }
                SelectedProduct = null;
                // Each list is emptied in place. An empty list turns its filter off in the
                // Afficher methods because their rule treats a count of zero as no filter.
                if (selectedsites != null)
                {
                    selectedsites.Clear();
                }
                if (Selectedfamilles != null)
                {
                    Selectedfamilles.Clear();
                }
                if (Selectedsousfamilles != null)
                {
                    Selectedsousfamilles.Clear();
                }
                RaisePropertyChanged("selectedsites");
                RaisePropertyChanged("Selectedfamilles");
                RaisePropertyChanged("Selectedsousfamilles");
                RaisePropertyChanged("SelectedProduct");
                // If a run is already in progress, RunWorkerAsync throws and the catch swallows
                // it. The selections are still cleared, but no reload follows.
                worker.RunWorkerAsync();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Merges ticket lines, cbl lines and cfacture lines that are not linked to either into one
        /// list of journalproduit rows. It then filters them, groups them by Myrubrique and
        /// publishes the result. Any exception, including a null detjournalproduits when Myrubrique
        /// matches no case on the first run, is shown in a message box.
        /// </summary>
        [Command]
        public void Afficher()
        {
            try
            {
                List<int> distsiteid = new List<int>();
                List<int> distfamilleid = new List<int>();
                List<int> distsousfamilleid = new List<int>();
                bool issite = true;
                if (Selectedsites != null)
                {
                    foreach (var myitem in Selectedsites)
                    {
                        distsiteid.Add((int)myitem);
                    }
                }
                bool isfamille = true;
                if (Selectedfamilles != null)
                {
                    foreach (var myitem in Selectedfamilles)
                    {
                        distfamilleid.Add(((famille)myitem).familleid);
                    }
                }
                bool issousfamille = true;
                if (Selectedsousfamilles != null)
                {
                    foreach (var myitem in Selectedsousfamilles)
                    {
                        distsousfamilleid.Add(((sousfamille)myitem).sousfamilleid);
                    }
                }
                // A dimension filters only when the user picked some but not all of its values.
                // For example, with 5 familles in the table, 2 selected keeps only those 2, while
                // 0 or 5 selected applies no famille filter. The test compares counts only, so the
                // familles property queries the table on each run.
                if (distfamilleid.Count == 0 || distfamilleid.Count == familles.Count)
                {
                    isfamille = false;
                }
                if (distsousfamilleid.Count == 0 || distsousfamilleid.Count == sousfamilles.Count)
                {
                    issousfamille = false;
                }
                // Both bounds are cut to midnight and compared with the Date part of each document
                // date. A null bound leaves that side of the range open, and both sides are
                // inclusive.
                DateTime? datedepart = datedebut;
                if (datedebut != null)
                {
                    datedepart = datedebut.Value.Date;
                }
                DateTime? mydatefin = datefin;
                if (datefin != null)
                {
                    mydatefin = datefin.Value.Date;
                }
                if (distsiteid.Count == 0 || distsiteid.Count == sites.Count)
                {
                    issite = false;
                }
                // The product and date conditions are applied inside the database queries. The
                // famille, sousfamille, site and client conditions are applied later in memory on
                // the merged rows.
                bool isproduit = false;
                if (SelectedProduct != null)
                {
                    isproduit = true;
                }
                bool isclient = false;
                if (SelectedClient != null)
                {
                    isclient = true;
                }

                Stopwatch sw = Stopwatch.StartNew();
                // Each query materializes only the lines inside the range, optionally for one
                // product. The full product, cbl and cfacture tables that follow are loaded whole
                // and joined in memory.
                var detviewticket = mycontext.detctickets.AsNoTracking().Where(x => true && (isproduit ? x.produitid == Myproduitid : true) && (datedepart != null ? x.cticket.cticketdate.Date >= datedepart : true) && (mydatefin != null ? x.cticket.cticketdate.Date <= mydatefin : true)).ToList();
                var detviewcbl = mycontext.detcbls.AsNoTracking().Where(x => true && (isproduit ? x.produitid == Myproduitid : true) && (datedepart != null ? x.cbl.cbldate.Date >= datedepart : true) && (mydatefin != null ? x.cbl.cbldate.Date <= mydatefin : true)).ToList();
                // cfacture lines that carry a detcblid or detcticketid are left out, so a line is
                // not counted both here and through the cbl or ticket tables. Only invoice lines
                // with neither link add to the totals.
                var detfactureclientassure = mycontext.detcfactures.AsNoTracking().Where(x => x.detcblid == null && x.detcticketid == null && (isproduit ? x.produitid == Myproduitid : true) && (datedepart != null ? x.cfacture.cfacturedate.Date >= datedepart : true) && (mydatefin != null ? x.cfacture.cfacturedate.Date <= mydatefin : true)).ToList();
                var listproduit = mycontext.produits.AsNoTracking().ToList();
                var listbl = mycontext.cbls.AsNoTracking().ToList();
                var listfacture = mycontext.cfactures.AsNoTracking().ToList();
                IEnumerable<journalproduit> listdetentity = new List<journalproduit>();
                // The flags on mydbinit switch whole sources off. When a flag is set, that source
                // contributes an empty list and the other sources are still merged.
                if (!mydbinit.ignoreticket)
                {
                    var listticketv = mycontext.ctickets.AsNoTracking().ToList();
                    // A ticket line marked retour is negated in quantity and in every total. For
                    // example, a return of 2 units worth 30 in totalhtnet adds -2 and -30,
                    // cancelling an earlier sale of the same size. cbl and cfacture lines are
                    // taken with their stored signs.
                    listdetentity = (from l1 in detviewticket join l2 in listproduit on l1.produitid equals l2.produitid join l3 in listticketv on l1.cticketid equals l3.cticketid select new journalproduit { produitid = l1.produitid, doclibelle = l2.produitlibelle, docnumero = l3.cticketnumero, docid = l3.cticketid, detid = l1.detcticketid, clientid = l3.clientid, familleid = l2.familleid, sousfamilleid = l2.sousfamilleid, qte = (l1.retour ? -l1.qte : l1.qte), siteid = l1.siteid, date = l3.cticketdate, totalttcnet = (l1.retour ? -l1.totalttcnet : l1.totalttcnet), totalttc = (l1.retour ? -l1.totalttc : l1.totalttc), totalhtnet = (l1.retour ? -l1.totalhtnet : l1.totalhtnet), valeurht = l2.ht_achat, valeurttc = l2.ttc_achat, margeht = l1.ht - l2.prix_revient, margettc = l1.ttc - l2.ttc_achat, totalmargeht = l1.totalhtnet - (l2.ht_achat * l1.qte), totalmargettc = l1.totalttc - (l2.ttc_achat * l1.qte) }).ToList();
                }
                var new_ = (from l1 in detviewcbl join l2 in listproduit on l1.produitid equals l2.produitid join l3 in listbl on l1.cblid equals l3.cblid select new journalproduit { produitid = l1.produitid, doclibelle = l2.produitlibelle, docnumero = l3.cblnumero, docid = l3.cblid, detid = l1.detcblid, clientid = l3.clientid, familleid = l2.familleid, sousfamilleid = l2.sousfamilleid, qte = l1.qte, siteid = l1.siteid, date = l3.cbldate, totalttcnet = l1.totalttcnet, totalttc = l1.totalttc, totalhtnet = l1.totalhtnet, valeurht = l2.ht_achat, valeurttc = l2.ttc_achat, margeht = l1.ht - l2.prix_revient, margettc = l1.ttc - l2.ttc_achat, totalmargeht = l1.totalhtnet - (l2.ht_achat * l1.qte), totalmargettc = l1.totalttc - (l2.ttc_achat * l1.qte) });
                var detfacture = new List<journalproduit>();
                if (!mydbinit.ignorecfacture)
                {
                    detfacture = (from l1 in detfactureclientassure join l2 in listproduit on l1.produitid equals l2.produitid join l3 in listfacture on l1.cfactureid equals l3.cfactureid select new journalproduit { produitid = l1.produitid, doclibelle = l2.produitlibelle, docnumero = l3.cfacturenumero, docid = l3.cfactureid, detid = l1.detcfactureid, clientid = l3.clientid, familleid = l2.familleid, sousfamilleid = l2.sousfamilleid, qte = l1.qte, siteid = l1.siteid, date = l3.cfacturedate, totalttcnet = l1.totalttcnet, totalttc = l1.totalttc, totalhtnet = l1.totalhtnet, valeurht = l2.ht_achat, valeurttc = l2.ttc_achat, margeht = l1.ht - l2.prix_revient, margettc = l1.ttc - l2.ttc_achat, totalmargeht = l1.totalhtnet - (l2.ht_achat * l1.qte), totalmargettc = l1.totalttc - (l2.ttc_achat * l1.qte) }).ToList();
                }
                // When a product is selected, the famille and sousfamille filters are skipped
                // because the product already fixes both. The result is lazy, so each switch case
                // enumerates it again from the in-memory lists.
                var listv = (((from x in listdetentity select x).Concat(new_)).Concat(detfacture)).Where(x => true && (!isproduit && isfamille ? distfamilleid.Contains(x.familleid) : true) && (!isproduit && issousfamille ? distsousfamilleid.Contains(x.sousfamilleid) : true) && (issite ? distsiteid.Contains(x.siteid) : true) && (isclient ? x.clientid == Myclientid : true));

                // Each case groups the filtered rows by one key, sums quantity and the three
                // totals, and takes the label from the matching lookup through an inner join.
                // Groups whose key has no match in the lookup are dropped from the grid.
                switch (Myrubrique)
                {
                    case "Article":
                        // Only this case stops the stopwatch and records the elapsed time in
                        // txtshow and on the console. The time covers the queries, the joins and
                        // the grouping.
                        var t1 = listv.GroupBy(x => x.produitid).Select(x => new { produitid = x.Key, qte = x.Sum(j => j.qte), totalttc = x.Sum(j => j.totalttc), totalttcnet = x.Sum(j => j.totalttcnet), totalhtnet = x.Sum(j => j.totalhtnet) });
                        var result = from x in t1 join x1 in listproduit on x.produitid equals x1.produitid select new journalproduit { produitid = x.produitid, doclibelle = x1.produitlibelle, qte = x.qte, totalttc = x.totalttc, totalhtnet = x.totalhtnet, totalttcnet = x.totalttcnet };
                        detjournalproduits = new ObservableCollection<journalproduit>(result);
                        sw.Stop();
                        Console.WriteLine("Entity - OK! {0}ms", sw.ElapsedMilliseconds);
                        txtshow = string.Format("Entity-{0}ms", sw.ElapsedMilliseconds);
                        break;
                    case "Famille":
                        // The summed groups are joined in memory against the familles table, which
                        // the join enumerates from the database.
                        var m1 = listv.GroupBy(x => x.familleid).Select(x => new { familleid = x.Key, qte = x.Sum(j => j.qte), totalttc = x.Sum(j => j.totalttc), totalttcnet = x.Sum(j => j.totalttcnet), totalhtnet = x.Sum(j => j.totalhtnet) });
                        var departmentContext = mycontext.familles.AsNoTracking();
                        var result1 = from x in m1
                                      join x1 in departmentContext on x.familleid equals x1.familleid
                                      select new journalproduit { familleid = x.familleid, doclibelle = x1.famillelibelle, qte = x.qte, totalttc = x.totalttc, totalhtnet = x.totalhtnet, totalttcnet = x.totalttcnet };
                        detjournalproduits = new ObservableCollection<journalproduit>(result1);
                        break;

                    // The groups are built into a list first, then matched against the
                    // sousfamilles table. The output row carries the group key in familleid and
                    // the label in doclibelle.
                    case "Sous Famille":
                        var departmentContext1 = mycontext.sousfamilles.AsNoTracking();
                        var result2 = from x in listv.GroupBy(x => x.sousfamilleid).ToList()
                                          .Select(mykeys => new journalproduit()
                                          {
                                              sousfamilleid = mykeys.Key,
                                              qte = mykeys.Sum(j => j.qte),
                                              totalttc = mykeys.Sum(j => j.totalttc),
                                              totalhtnet = mykeys.Sum(j => j.totalhtnet),
                                              totalttcnet = mykeys.Sum(j => j.totalttcnet)
                                          })
                                      join x1 in departmentContext1 on x.sousfamilleid equals x1.sousfamilleid
                                      select new journalproduit { familleid = x.sousfamilleid, doclibelle = x1.sousfamillelibelle, qte = x.qte, totalttc = x.totalttc, totalhtnet = x.totalhtnet, totalttcnet = x.totalttcnet };

                        detjournalproduits = new ObservableCollection<journalproduit>(result2);
                        break;

                    case "Client":
                        // The labels come from LookUpclients, which runs a new query each time it
                        // is read. Sales whose clientid has no entry in that lookup drop out of
                        // this grouping.
                        var m3 = listv.GroupBy(x => x.clientid).Select(x => new { clientid = x.Key, qte = x.Sum(j => j.qte), totalttc = x.Sum(j => j.totalttc), totalhtnet = x.Sum(j => j.totalhtnet), totalttcnet = x.Sum(j => j.totalttcnet) });
                        var m4 = from x in m3 join x1 in LookUpclients on x.clientid equals x1.clientid select new journalproduit() { clientid = x.clientid, doclibelle = x1.nom, qte = x.qte, totalttc = x.totalttc, totalhtnet = x.totalhtnet, totalttcnet = x.totalttcnet };
                        detjournalproduits = new ObservableCollection<journalproduit>(m4);
                        break;

                    case "Site":
                        // The site names come from the sites property, which reloads the table on
                        // this read.
                        var m5 = listv.GroupBy(x => x.siteid).Select(x => new { siteid = x.Key, qte = x.Sum(j => j.qte), totalttc = x.Sum(j => j.totalttc), totalhtnet = x.Sum(j => j.totalhtnet), totalttcnet = x.Sum(j => j.totalttcnet) });
                        var m6 = from x in m5 join x1 in sites on x.siteid equals x1.siteid select new journalproduit() { siteid = x.siteid, doclibelle = x1.libelle, qte = x.qte, totalttc = x.totalttc, totalhtnet = x.totalhtnet, totalttcnet = x.totalttcnet };
                        detjournalproduits = new ObservableCollection<journalproduit>(m6);
                        break;
                    case "Mois":
                        // Rows are grouped by the year and month of their document date, and the
                        // label puts the month first with two digits. For example, month 3 gives
                        // "03-" followed by the four-digit year.
                        var bb = listv.GroupBy(x => new { x.date.Year, x.date.Month }).Select(x => new journalproduit() { doclibelle = string.Format("{1}-{0}", x.Key.Year, x.Key.Month.ToString("00")), qte = x.Sum(j => j.qte), totalttc = x.Sum(j => j.totalttc), totalhtnet = x.Sum(j => j.totalhtnet), totalttcnet = x.Sum(j => j.totalttcnet) });
                        templist = bb;

                        detjournalproduits = new ObservableCollection<journalproduit>(bb);
                        break;
                    default:
                        break;
                }
                // The TTC summary adds totalttcnet, not totalttc, so it matches the net column.
                // All three totals are summed from the published rows after grouping, so they
                // equal the full filtered set for every rubrique.
                Myqte = detjournalproduits.Sum(x => x.qte);
                Mytotalhtnet = detjournalproduits.Sum(x => x.totalhtnet);
                Mytotalttc = detjournalproduits.Sum(x => x.totalttcnet);

                RaisePropertyChanged("Myqte");
                RaisePropertyChanged("Mytotalhtnet");
                RaisePropertyChanged("Mytotalttc");
                RaisePropertyChanged("detjournalproduits");
            }
            catch (Exception Ex)
            {
                DXMessageBox.Show(Ex.Message);
            }
        }
        [Command]
        public void Afficherancien()
        {
            try
            {
                List<int> distsiteid = new List<int>();
                List<int> distfamilleid = new List<int>();
                List<int> distsousfamilleid = new List<int>();

                if (Selectedsites != null)
                {
                    foreach (var myitem in Selectedsites)
                    {
                        distsiteid.Add(((site)myitem).siteid);
                    }
                }
                if (Selectedfamilles != null)
                {
                    foreach (var myitem in Selectedfamilles)
                    {
                        distfamilleid.Add(((famille)myitem).familleid);
                    }
                }
                if (Selectedsousfamilles != null)
                {
                    foreach (var myitem in Selectedsousfamilles)
                    {
                        distsousfamilleid.Add(((sousfamille)myitem).sousfamilleid);
                    }
                }
                if (distfamilleid.Count != 0 && distfamilleid.Count != familles.Count)
                {
                }
                if (distsousfamilleid.Count != 0 && distsousfamilleid.Count != sousfamilles.Count)
                {
                }
                if (distsiteid.Count != 0 && distsiteid.Count != sites.Count)
                {
                }
                var detventeccomplete = new List<journalproduit>();

                Stopwatch stopWatch = new Stopwatch();
                stopWatch.Start();
                mycontext.detcbls.AsNoTracking().ToList();
                stopWatch.Stop();
                Console.WriteLine("Entity - OK! {0}ms", stopWatch.ElapsedMilliseconds);

                Stopwatch stopWatch1 = new Stopwatch();
                stopWatch1.Start();
                stopWatch1.Stop();
                Console.WriteLine("Dapper - OK! {0}ms", stopWatch1.ElapsedMilliseconds);

                Stopwatch stopWatch2 = new Stopwatch();
                stopWatch2.Start();
                stopWatch2.Stop();
                txtshow = string.Format("Entity-{0}ms Dapper-{1}ms View-{2}ms", stopWatch.ElapsedMilliseconds, stopWatch1.ElapsedMilliseconds, stopWatch2.ElapsedMilliseconds);
                Console.WriteLine("View - OK! {0}ms", stopWatch2.ElapsedMilliseconds);
                var listjournal = new List<journalproduit>();
                switch (Myrubrique)
                {
                    case "Article":
                        var result1 = listjournal.GroupBy(x => x.produitid).Select(x => new journalproduit { produitid = x.Key, produit = x.Select(j => j.produit).FirstOrDefault(), qte = x.Sum(j => j.qte), totalttc = x.Sum(j => j.totalttc), totalhtnet = x.Sum(j => j.totalhtnet) });
                        var mylistproduits = mycontext.produits.AsNoTracking();
                        var result = from x in result1
                                     join x1 in mylistproduits on x.produitid equals x1.produitid
                                     select new journalproduit { produitid = x.produitid, doclibelle = x1.produitlibelle, qte = x.qte, totalttc = x.totalttc, totalhtnet = x.totalhtnet, valeurht = x1.ht_achat, valeurttc = x1.ttc_achat, margeht = x.ht - x1.ht_achat, margettc = x.ttc - x1.ttc_achat, totalmargeht = x.totalhtnet - (x1.ht_achat * x.qte), totalmargettc = x.totalttc - (x1.ttc_achat * x.qte) };
                        templist = result;
                        break;
                    case "Famille":
                        var result3 = listjournal.GroupBy(x => x.familleid).Select(x => new { familleid = x.Key, qte = x.Sum(j => j.qte), totalttc = x.Sum(j => j.totalttc), totalhtnet = x.Sum(j => j.totalhtnet) });
                        var departmentContext = mycontext.familles.AsNoTracking();
                        var result4 = from x in result3
                                      join x1 in departmentContext on x.familleid equals x1.familleid
                                      select new journalproduit { familleid = x.familleid, doclibelle = x1.famillelibelle, qte = x.qte, totalttc = x.totalttc, totalhtnet = x.totalhtnet };
                        templist = result4;
                        break;
                    case "Sous Famille":
                        var departmentContext1 = mycontext.sousfamilles.AsNoTracking();
                        var result6 = listjournal.GroupBy(x => x.sousfamilleid).Select(x => new journalproduit { sousfamilleid = x.Key, qte = x.Sum(j => j.qte), totalttc = x.Sum(j => j.totalttc), totalhtnet = x.Sum(j => j.totalhtnet) }).ToList();
                        var result7 = from x in result6
                                      join x1 in departmentContext1 on x.sousfamilleid equals x1.sousfamilleid
                                      select new journalproduit { familleid = x.sousfamilleid, doclibelle = x1.sousfamillelibelle, qte = x.qte, totalttc = x.totalttc, totalhtnet = x.totalhtnet };
                        templist = result7;
                        break;
                    case "Client":
                        var result9 = listjournal.GroupBy(x => x.clientid).Select(x => new { clientid = x.Key, qte = x.Sum(j => j.qte), totalttc = x.Sum(j => j.totalttc), totalhtnet = x.Sum(j => j.totalhtnet) });
                        var departmentContext2 = LookUpclients;
                        var result10 = from x in result9
                                       join x1 in departmentContext2 on x.clientid equals x1.clientid
                                       select new journalproduit { clientid = x.clientid, doclibelle = x1.nom, qte = x.qte, totalttc = x.totalttc, totalhtnet = x.totalhtnet };
                        templist = result10;
                        break;

                    case "Site":
                        var result12 = listjournal.GroupBy(x => x.siteid).Select(x => new { siteid = x.Key, qte = x.Sum(j => j.qte), totalttc = x.Sum(j => j.totalttc), totalhtnet = x.Sum(j => j.totalhtnet) });
                        var departmentContext3 = sites;
                        var result13 = from x in result12
                                       join x1 in departmentContext3 on x.siteid equals x1.siteid
                                       select new journalproduit { siteid = x.siteid, doclibelle = x1.libelle, qte = x.qte, totalttc = x.totalttc, totalhtnet = x.totalhtnet };
                        templist = result13;
                        break;
                    case "Mois":
                        templist = listjournal.GroupBy(x => new { x.date.Year, x.date.Month }).Select(x => new journalproduit { doclibelle = string.Format("{1}-{0}", x.Key.Year, x.Key.Month.ToString("00")), qte = x.Sum(j => j.qte), totalttc = x.Sum(j => j.totalttc), totalhtnet = x.Sum(j => j.totalhtnet) });
                        break;
                    default:
                        break;
                }
                Myqte = detventeccomplete.Sum(x => x.qte);
                Mytotalhtnet = detventeccomplete.Sum(x => x.totalhtnet);
                Mytotalttc = detventeccomplete.Sum(x => x.totalttc);
                RaisePropertyChanged("Myqte");
                RaisePropertyChanged("Mytotalhtnet");
                RaisePropertyChanged("Mytotalttc");
                RaisePropertyChanged("detjournalproduits");
            }
            catch (Exception Ex)
            {
                DXMessageBox.Show(Ex.Message);
            }
        }
        /// <summary>
        /// Does the same work as Afficher for fbl lines and ffacture lines, with a fournisseur
        /// filter in place of the client filter and Fournisseur as an extra grouping. No lines are
        /// negated here, so every line counts with its stored sign.
        /// </summary>
        public void Afficherachat()
        {
            try
            {
                List<int> distsiteid = new List<int>();
                List<int> distfamilleid = new List<int>();
                List<int> distsousfamilleid = new List<int>();
                bool issite = true;
                if (Selectedsites != null)
                {
                    foreach (var myitem in Selectedsites)
                    {
                        distsiteid.Add((int)myitem);
                    }
                }
                bool isfamille = true;
                if (Selectedfamilles != null)
                {
                    foreach (var myitem in Selectedfamilles)
                    {
                        distfamilleid.Add(((famille)myitem).familleid);
                    }
                }
                bool issousfamille = true;
                if (Selectedsousfamilles != null)
                {
                    foreach (var myitem in Selectedsousfamilles)
                    {
                        distsousfamilleid.Add(((sousfamille)myitem).sousfamilleid);
                    }
                }
                if (distfamilleid.Count == 0 || distfamilleid.Count == familles.Count)
                {
                    isfamille = false;
                }
                if (distsousfamilleid.Count == 0 || distsousfamilleid.Count == sousfamilles.Count)
                {
                    issousfamille = false;
                }
                DateTime? datedepart = datedebut;
                DateTime? mydatefin;
                if (datedebut != null)
                {
                    datedepart = datedebut.Value.Date;
                }
                mydatefin = datefin;
                if (datefin != null)
                {
                    mydatefin = datefin.Value.Date;
                }
                if (distsiteid.Count == 0 || distsiteid.Count == sites.Count)
                {
                    issite = false;
                }
                bool isproduit = false;
                if (SelectedProduct != null)
                {
                    isproduit = true;
                }
                bool isfournisseur = false;
                if (Selectedfournisseur != null)
                {
                    isfournisseur = true;
                }
                // Product and date limits are applied in the database. The ffacture query then
                // keeps only lines with no detfblid, so an invoice line linked to an fbl line is
                // counted once, through the fbl source.
                var detfbl = mycontext.detfbls.AsNoTracking().Where(x => true && (isproduit ? x.produitid == Myproduitid : true) && (datedepart != null ? x.fbl.fbldate.Date >= datedepart : true) && (mydatefin != null ? x.fbl.fbldate.Date <= mydatefin : true)).ToList();
                var detffacture = mycontext.detffactures.AsNoTracking().Where(x => x.detfblid == null && (isproduit ? x.produitid == Myproduitid : true) && (datedepart != null ? x.ffacture.ffacturedate.Date >= datedepart : true) && (mydatefin != null ? x.ffacture.ffacturedate.Date <= mydatefin : true)).ToList();

                var listproduit = mycontext.produits.AsNoTracking().ToList();
                var listfbl = mycontext.fbls.AsNoTracking().ToList();
                var listfacture = mycontext.ffactures.AsNoTracking().ToList();
                var detviewfourn = (from l1 in detfbl join l2 in listproduit on l1.produitid equals l2.produitid join l3 in listfbl on l1.fblid equals l3.fblid select new journalproduit { produitid = l1.produitid, doclibelle = l2.produitlibelle, docnumero = l3.fblnumero, docid = l3.fblid, detid = l1.detfblid, fournisseurid = l3.fournisseurid, familleid = l2.familleid, sousfamilleid = l2.sousfamilleid, qte = l1.qte, siteid = l1.siteid, date = l3.fbldate, totalttcnet = l1.totalttcnet, totalttc = l1.totalttc, totalhtnet = l1.totalhtnet, valeurht = l2.ht_achat, valeurttc = l2.ttc_achat, margeht = l1.ht - l2.ht_achat, margettc = l1.ttc - l2.ttc_achat, totalmargeht = l1.totalhtnet - (l2.ht_achat * l1.qte), totalmargettc = l1.totalttc - (l2.ttc_achat * l1.qte) });
                var detfacturefourn = (from l1 in detffacture join l2 in listproduit on l1.produitid equals l2.produitid join l3 in listfacture on l1.ffactureid equals l3.ffactureid select new journalproduit { produitid = l1.produitid, doclibelle = l2.produitlibelle, docnumero = l3.ffacturenumero, docid = l3.ffactureid, detid = l1.detffactureid, fournisseurid = l3.fournisseurid, familleid = l2.familleid, sousfamilleid = l2.sousfamilleid, qte = l1.qte, siteid = l1.siteid, date = l3.ffacturedate, totalttcnet = l1.totalttcnet, totalttc = l1.totalttc, totalhtnet = l1.totalhtnet, valeurht = l2.ht_achat, valeurttc = l2.ttc_achat, margeht = l1.ht - l2.ht_achat, margettc = l1.ttc - l2.ttc_achat, totalmargeht = l1.totalhtnet - (l2.ht_achat * l1.qte), totalmargettc = l1.totalttc - (l2.ttc_achat * l1.qte) });
                // The famille and sousfamille filters are skipped when a product is selected. The
                // site filter and the fournisseur filter always apply when active.
                var listjv = (detviewfourn.Concat(detfacturefourn)).Where(x => true && (!isproduit && isfamille ? distfamilleid.Contains(x.familleid) : true) && (!isproduit && issousfamille ? distsousfamilleid.Contains(x.sousfamilleid) : true) && (issite ? distsiteid.Contains(x.siteid) : true) && (isfournisseur ? x.fournisseurid == Myfournisseurid : true));
                // The cases match those in Afficher except that "Client" is replaced by
                // "Fournisseur", whose labels come from LookUpfournisseurs through an inner join.
                switch (Myrubrique)
                {
                    case "Article":
                        var mylistprod = from x in listjv.GroupBy(x => x.produitid).Select(x => new { produitid = x.Key, qte = x.Sum(j => j.qte), totalttc = x.Sum(j => j.totalttc), totalhtnet = x.Sum(j => j.totalhtnet), totalttcnet = x.Sum(j => j.totalttcnet) })
                                         join x1 in listproduit on x.produitid equals x1.produitid
                                         select new journalproduit() { produitid = x.produitid, doclibelle = x1.produitlibelle, qte = x.qte, totalttc = x.totalttc, totalhtnet = x.totalhtnet, totalttcnet = x.totalttcnet };
                        detjournalproduits = new ObservableCollection<journalproduit>(mylistprod);
                        break;
                    case "Famille":
                        var listparfamille = (from x in listjv.GroupBy(x => x.familleid).Select(x => new { familleid = x.Key, qte = x.Sum(j => j.qte), totalttc = x.Sum(j => j.totalttc), totalhtnet = x.Sum(j => j.totalhtnet), totalttcnet = x.Sum(j => j.totalttcnet) })
                                              join x1 in mycontext.familles.AsNoTracking() on x.familleid equals x1.familleid
                                              select new journalproduit() { familleid = x.familleid, doclibelle = x1.famillelibelle, qte = x.qte, totalttc = x.totalttc, totalhtnet = x.totalhtnet, totalttcnet = x.totalttcnet });
                        detjournalproduits = new ObservableCollection<journalproduit>(listparfamille);
                        break;
                    case "Sous Famille":
                        var listparsousfamille = (from x in (from x in listjv.GroupBy(x => x.sousfamilleid).Select(mykeys => new journalproduit()
                        {
                            sousfamilleid = mykeys.Key,
                            qte = mykeys.Sum(j => j.qte),
                            totalttc = mykeys.Sum(j => j.totalttc),
                            totalhtnet = mykeys.Sum(j => j.totalhtnet),
                            totalttcnet = mykeys.Sum(j => j.totalttcnet)
                        }).ToList() select x) join x1 in mycontext.sousfamilles.AsNoTracking() on x.sousfamilleid equals x1.sousfamilleid select new journalproduit() { familleid = x.sousfamilleid, doclibelle = x1.sousfamillelibelle, qte = x.qte, totalttc = x.totalttc, totalhtnet = x.totalhtnet, totalttcnet = x.totalttcnet });
                        detjournalproduits = new ObservableCollection<journalproduit>(listparsousfamille);
                        break;
                    case "Fournisseur":
                        var listparfournisseur = (from x in listjv.GroupBy(x => x.fournisseurid).Select(x => new { fournisseurid = x.Key, qte = x.Sum(j => j.qte), totalttc = x.Sum(j => j.totalttc), totalhtnet = x.Sum(j => j.totalhtnet), totalttcnet = x.Sum(j => j.totalttcnet) }) join x1 in LookUpfournisseurs on x.fournisseurid equals x1.fournisseurid select new journalproduit() { fournisseurid = x.fournisseurid, doclibelle = x1.nom, qte = x.qte, totalttc = x.totalttc, totalhtnet = x.totalhtnet, totalttcnet = x.totalttcnet });
                        detjournalproduits = new ObservableCollection<journalproduit>(listparfournisseur);
                        break;
                    case "Site":
                        var listparsite = (from x in listjv.GroupBy(x => x.siteid).Select(x => new { siteid = x.Key, qte = x.Sum(j => j.qte), totalttc = x.Sum(j => j.totalttc), totalhtnet = x.Sum(j => j.totalhtnet), totalttcnet = x.Sum(j => j.totalttcnet) }) join x1 in sites on x.siteid equals x1.siteid select new journalproduit() { siteid = x.siteid, doclibelle = x1.libelle, qte = x.qte, totalttc = x.totalttc, totalhtnet = x.totalhtnet, totalttcnet = x.totalttcnet });
                        detjournalproduits = new ObservableCollection<journalproduit>(listparsite);
                        break;
                    case "Mois":
                        var listparmois = listjv.GroupBy(x => new { x.date.Year, x.date.Month }).Select(x => new journalproduit() { doclibelle = string.Format("{1}-{0}", x.Key.Year, x.Key.Month.ToString("00")), qte = x.Sum(j => j.qte), totalttc = x.Sum(j => j.totalttc), totalhtnet = x.Sum(j => j.totalhtnet), totalttcnet = x.Sum(j => j.totalttcnet) });

                        templist = listparmois;
                        detjournalproduits = new ObservableCollection<journalproduit>(listparmois);
                        break;
                    default:
                        break;
                }
                // As in Afficher, the TTC total is the sum of totalttcnet over the grouped rows.
                Myqte = detjournalproduits.Sum(x => x.qte);
                Mytotalhtnet = detjournalproduits.Sum(x => x.totalhtnet);
                Mytotalttc = detjournalproduits.Sum(x => x.totalttcnet);
                RaisePropertyChanged("Myqte");
                RaisePropertyChanged("Mytotalhtnet");
                RaisePropertyChanged("Mytotalttc");
                RaisePropertyChanged("detjournalproduits");
            }
            catch (Exception Ex)
            {
                DXMessageBox.Show(Ex.Message);
            }
        }
        /// <summary>
        /// Later queries run through the new context. Any exception is swallowed, which leaves the
        /// context as it was before the call.
        /// </summary>
        [Command]
        public void Refresch()
        {
            try
            {
                mycontext = new departmentContext();
                remplir_griddet();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Each typeid removes its own menu entry id, and a typeid outside 0 to 2 removes nothing.
        /// </summary>
        [Command]
        public void MyClose(object obj)
        {
            try
            {

                if (typeid == 0)
                {
                    DevAVDbViewModel.DefaultMenu.RemoveByid("venterubriqueView");
                }
                else if (typeid == 1)
                {
                    DevAVDbViewModel.DefaultMenu.RemoveByid("achatrubriqueView");
                }
                else if (typeid == 2)
                {
                    DevAVDbViewModel.DefaultMenu.RemoveByid("margeproduitView");
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// A null bound means no limit on that side. Only the Date part is used, so a time of day
        /// set here has no effect on the filter.
        /// </summary>
        public virtual DateTime? datedebut { get; set; }
        public virtual DateTime? datefin { get; set; }
        /// <summary>
        /// Merges ticket, cbl, unlinked cfacture and cbr lines, groups them by product, and
        /// computes the cost value and margin per product. SelectedModeIndex decides where the cost
        /// comes from. The grid always groups by product here, whatever Myrubrique holds.
        /// </summary>
        [Command]
        public void Affichermarge()
        {
            try
            {
                List<int> distsiteid = new List<int>();
                List<int> distfamilleid = new List<int>();
                List<int> distsousfamilleid = new List<int>();
                bool issite = true;
                if (Selectedsites != null)
                {
                    foreach (var myitem in Selectedsites)
                    {
                        distsiteid.Add((int)myitem);
                    }
                }
                bool isfamille = true;
                if (Selectedfamilles != null)
                {
                    foreach (var myitem in Selectedfamilles)
                    {
                        distfamilleid.Add(((famille)myitem).familleid);
                    }
                }
                bool issousfamille = true;
                if (Selectedsousfamilles != null)
                {
                    foreach (var myitem in Selectedsousfamilles)
                    {
                        distsousfamilleid.Add(((sousfamille)myitem).sousfamilleid);
                    }
                }
                if (distfamilleid.Count == 0 || distfamilleid.Count == familles.Count)
                {
                    isfamille = false;
                }
                if (distsousfamilleid.Count == 0 || distsousfamilleid.Count == sousfamilles.Count)
                {
                    issousfamille = false;
                }
                DateTime? datedepart = datedebut;
                if (datedebut != null)
                {
                    datedepart = datedebut.Value.Date;
                }
                DateTime? mydatefin = datefin;
                if (datefin != null)
                {
                    mydatefin = datefin.Value.Date;
                }
                if (distsiteid.Count == 0 || distsiteid.Count == sites.Count)
                {
                    issite = false;
                }
                bool isproduit = false;
                if (SelectedProduct != null)
                {
                    isproduit = true;
                }
                bool isclient = false;
                if (SelectedClient != null)
                {
                    isclient = true;
                }
                var detviewticket = mycontext.detctickets.AsNoTracking().Where(x => true && (isproduit ? x.produitid == Myproduitid : true) && (datedepart != null ? x.cticket.cticketdate.Date >= datedepart : true) && (mydatefin != null ? x.cticket.cticketdate.Date <= mydatefin : true)).ToList();
                var detviewcbl = mycontext.detcbls.AsNoTracking().Where(x => true && (isproduit ? x.produitid == Myproduitid : true) && (datedepart != null ? x.cbl.cbldate.Date >= datedepart : true) && (mydatefin != null ? x.cbl.cbldate.Date <= mydatefin : true)).ToList();
                var detfacture = mycontext.detcfactures.AsNoTracking().Where(x => x.detcblid == null && x.detcticketid == null && (isproduit ? x.produitid == Myproduitid : true) && (datedepart != null ? x.cfacture.cfacturedate.Date >= datedepart : true) && (mydatefin != null ? x.cfacture.cfacturedate.Date <= mydatefin : true)).ToList();
                // cbr lines are loaded alongside the sale lines. The projection below negates them
                // so that they reduce the product's quantity and totals.
                var detvcbr = mycontext.detcbrs.AsNoTracking().Where(x => true && (isproduit ? x.produitid == Myproduitid : true) && (datedepart != null ? x.cbr.cbrdate.Date >= datedepart : true) && (mydatefin != null ? x.cbr.cbrdate.Date <= mydatefin : true)).ToList();
                var listproduit = mycontext.produits.AsNoTracking().ToList();
                var listbl = mycontext.cbls.AsNoTracking().ToList();
                var listdebl = mycontext.cbrs.AsNoTracking().ToList();
                var listfacture = mycontext.cfactures.AsNoTracking().ToList();
                IEnumerable<journalproduit> listdetentity = new List<journalproduit>();
                if (!mydbinit.ignoreticket)
                {
                    var listticketv = mycontext.ctickets.AsNoTracking().ToList();
                    // A ticket return line negates quantity and totals and records zero in
                    // qtevendu. The line's own cost is multiplied by the signed quantity. For
                    // example, htachat 4 on a return of 3 units gives valeurht -12, which lowers
                    // the summed cost together with the revenue.
                    listdetentity = (from l1 in detviewticket join l2 in listproduit on l1.produitid equals l2.produitid join l3 in listticketv on l1.cticketid equals l3.cticketid select new journalproduit { produitid = l1.produitid, doclibelle = l2.produitlibelle, docnumero = l3.cticketnumero, docid = l3.cticketid, detid = l1.detcticketid, clientid = l3.clientid, familleid = l2.familleid, sousfamilleid = l2.sousfamilleid, qtevendu = l1.retour ? 0 : l1.qte, qteretour = l1.retour ? -l1.qte : 0, qte = (!l1.retour ? l1.qte : -l1.qte), siteid = l1.siteid, date = l3.cticketdate, totalttcnet = (l1.retour ? -l1.totalttcnet : l1.totalttcnet), totalttc = (l1.retour ? -l1.totalttc : l1.totalttc), totalhtnet = (l1.retour ? -l1.totalhtnet : l1.totalhtnet), valeurht = l1.htachat * (!l1.retour ? l1.qte : -l1.qte), valeurttc = l1.ttcachat * (!l1.retour ? l1.qte : -l1.qte) }).ToList();
                }
                // qtevendu is the line quantity minus its qteretour. valeurht and valeurttc take
                // the unit cost stored on the line itself, not the current product card, times the
                // quantity.
                var new_ = (from l1 in detviewcbl join l2 in listproduit on l1.produitid equals l2.produitid join l3 in listbl on l1.cblid equals l3.cblid select new journalproduit { produitid = l1.produitid, doclibelle = l2.produitlibelle, docnumero = l3.cblnumero, docid = l3.cblid, detid = l1.detcblid, clientid = l3.clientid, familleid = l2.familleid, sousfamilleid = l2.sousfamilleid, qte = l1.qte, qtevendu = l1.qte - l1.qteretour, qteretour = l1.qteretour, siteid = l1.siteid, date = l3.cbldate, totalttcnet = l1.totalttcnet, totalttc = l1.totalttc, totalhtnet = l1.totalhtnet, valeurht = l1.htachat * l1.qte, valeurttc = l1.ttcachat * l1.qte });
                // Every cbr line counts against the product. qte and all totals become negative,
                // qtevendu is 0, and qteretour holds the positive quantity. For example, 2 units
                // worth 40 in totalhtnet subtract 2 and 40.
                var newbr = (from l1 in detvcbr join l2 in listproduit on l1.produitid equals l2.produitid join l3 in listdebl on l1.cbrid equals l3.cbrid select new journalproduit { produitid = l1.produitid, doclibelle = l2.produitlibelle, docnumero = l3.cbrnumero, docid = l3.cbrid, detid = l1.detcbrid, clientid = l3.clientid, familleid = l2.familleid, sousfamilleid = l2.sousfamilleid, qte = -l1.qte, qtevendu = 0, qteretour = l1.qte, siteid = l1.siteid, date = l3.cbrdate, totalttcnet = -l1.totalttcnet, totalttc = -l1.totalttc, totalhtnet = -l1.totalhtnet, valeurht = -l1.htachat * l1.qte, valeurttc = -l1.ttcachat * l1.qte });
                var detfactureclientassure = new List<journalproduit>();
                if (!mydbinit.ignorecfacture)
                {
                    detfactureclientassure = (from l1 in detfacture join l2 in listproduit on l1.produitid equals l2.produitid join l3 in listfacture on l1.cfactureid equals l3.cfactureid select new journalproduit { produitid = l1.produitid, doclibelle = l2.produitlibelle, docnumero = l3.cfacturenumero, docid = l3.cfactureid, detid = l1.detcfactureid, clientid = l3.clientid, familleid = l2.familleid, sousfamilleid = l2.sousfamilleid, qte = l1.qte, qtevendu = l1.qte - l1.qteretour, qteretour = l1.qteretour, siteid = l1.siteid, date = l3.cfacturedate, totalttcnet = l1.totalttcnet, totalttc = l1.totalttc, totalhtnet = l1.totalhtnet, valeurht = l1.htachat * l1.qte, valeurttc = l1.ttcachat * l1.qte }).ToList();
                }

                // After filtering, all sources are summed per produitid, so each product appears
                // once with its total quantity, revenue and summed line cost. No projection above
                // sets totalmargeht or totalmargettc, so those two sums start from the type
                // defaults.
                var listv = (from x in ((from x in listdetentity select x).Concat(new_).Concat(detfactureclientassure).Concat(newbr)).Where(x => true && (!isproduit && isfamille ? distfamilleid.Contains(x.familleid) : true) && (!isproduit && issousfamille ? distsousfamilleid.Contains(x.sousfamilleid) : true) && (issite ? distsiteid.Contains(x.siteid) : true) && (isclient ? x.clientid == Myclientid : true)) group x by x.produitid into x select new { produitid = x.Key, qte = x.Sum(j => j.qte), qtevendu = x.Sum(j => j.qtevendu), qteretour = x.Sum(j => j.qteretour), totalttc = x.Sum(j => j.totalttc), totalttcnet = x.Sum(j => j.totalttcnet), totalhtnet = x.Sum(j => j.totalhtnet), totalmargeht = x.Sum(j => j.totalmargeht), totalmargettc = x.Sum(j => j.totalmargettc), valeurttc = x.Sum(j => j.valeurttc), valeurht = x.Sum(j => j.valeurht) });

                IEnumerable<journalproduit> listdetmarge = new List<journalproduit>();

                // Mode 3 keeps the cost summed from the document lines. Every other mode ignores
                // that sum and rebuilds the cost from the product card.
                if (SelectedModeIndex == 3)
                {
                    var mylistm = from jj1 in listv
                                  join jj2 in listproduit on jj1.produitid equals jj2.produitid
                                  select new journalproduit { produitid = jj1.produitid, produit = jj2, doclibelle = jj2.produitlibelle, qte = jj1.qte, totalttc = jj1.totalttc, totalttcnet = jj1.totalttcnet, totalhtnet = jj1.totalhtnet, totalmargeht = jj1.totalhtnet - jj1.valeurht, totalmargettc = jj1.totalttcnet - jj1.valeurttc, valeurht = jj1.valeurht, valeurttc = jj1.valeurttc, qtevendu = jj1.qtevendu, qteretour = jj1.qteretour };
                    // The summed cost becomes valeurtotalht, and valeurht becomes a unit cost (0
                    // when qte is 0). The percentage is margin over cost. For example, totalhtnet
                    // 150 and cost 100 on 10 units give a margin of 50, a unit cost of 10 and
                    // margeht 50; a cost of 0 or less gives 0 percent.
                    mylistm = mylistm.Select(jj1 => new journalproduit { produitid = jj1.produitid, produit = jj1.produit, doclibelle = jj1.doclibelle, qte = jj1.qte, totalttc = jj1.totalttc, totalttcnet = jj1.totalttcnet, totalhtnet = jj1.totalhtnet, totalmargeht = jj1.totalmargeht, totalmargettc = jj1.totalmargettc, valeurtotalht = jj1.valeurht, valeurtotalttc = jj1.valeurttc, valeurht = jj1.qte != 0 ? jj1.valeurht / jj1.qte : 0, valeurttc = jj1.qte != 0 ? jj1.valeurttc / jj1.qte : 0, qtevendu = jj1.qtevendu, qteretour = jj1.qteretour, margettc = jj1.valeurttc > 0 ? (jj1.totalttcnet - jj1.valeurttc) / jj1.valeurttc * 100 : 0, margeht = jj1.valeurht > 0 ? (jj1.totalhtnet - jj1.valeurht) / jj1.valeurht * 100 : 0 });
                    listdetmarge = mylistm;
                }
                else
                {
                    // The HT unit cost is cout_revient for products of typeproduitid 3 or 5.
                    // Otherwise mode 0 takes ht_achat less remise_achat percent, mode 1 takes
                    // pamp, and any other mode takes dernachat. The TTC value multiplies its base
                    // by (1 + (dcachat + fodecachat)/100) and (1 + tvaachat/100).
                    var mylistm1 = from jj1 in listv
                                   join jj2 in listproduit on jj1.produitid equals jj2.produitid
                                   select new journalproduit { produitid = jj1.produitid, produit = jj2, doclibelle = jj2.produitlibelle, qte = jj1.qte, totalttc = jj1.totalttc, totalttcnet = jj1.totalttcnet, totalhtnet = jj1.totalhtnet, ht = jj2.ht_achat * (1 - jj2.remise_achat / 100), valeurht = jj2.typeproduitid == 3 || jj2.typeproduitid == 5 ? jj2.cout_revient : SelectedModeIndex == 0 ? jj2.ht_achat * (1 - jj2.remise_achat / 100) : SelectedModeIndex == 1 ? jj2.pamp : jj2.dernachat, totalmargeht = jj1.totalhtnet - ((jj2.typeproduitid == 3 || jj2.typeproduitid == 5 ? jj2.cout_revient : SelectedModeIndex == 0 ? jj2.ht_achat * (1 - jj2.remise_achat / 100) : SelectedModeIndex == 1 ? jj2.pamp : jj2.dernachat) * (1 + (jj2.dcachat + jj2.fodecachat) / 100) * jj1.qte), valeurttc = (jj2.typeproduitid == 3 ? jj2.cout_revient : SelectedModeIndex == 0 ? jj2.ht_achat * (1 - jj2.remise_achat / 100) : SelectedModeIndex == 1 ? jj2.pamp : jj2.dernachat) * (1 + (jj2.dcachat + jj2.fodecachat) / 100) * (1 + jj2.tvaachat / 100), totalmargettc = jj1.totalttcnet - ((jj2.typeproduitid == 3 ? jj2.cout_revient : SelectedModeIndex == 0 ? jj2.ht_achat * (1 - jj2.remise_achat / 100) : SelectedModeIndex == 1 ? jj2.pamp : jj2.dernachat) * (1 + (jj2.dcachat + jj2.fodecachat) / 100) * (1 + jj2.tvaachat / 100) * jj1.qte), qtevendu = jj1.qtevendu, qteretour = jj1.qteretour };
                    // When the chosen unit cost is 0 or less, the discounted ht_achat in ht
                    // replaces it. The TTC cost falls back to ht with the same rate factors. This
                    // projection does not copy the margins computed above.
                    mylistm1 = mylistm1.Select(jj1 => new journalproduit { produitid = jj1.produitid, produit = jj1.produit, doclibelle = jj1.doclibelle, qte = jj1.qte, qtevendu = jj1.qtevendu, totalttc = jj1.totalttc, totalttcnet = jj1.totalttcnet, totalhtnet = jj1.totalhtnet, ht = jj1.ht, valeurht = jj1.valeurht > 0 ? jj1.valeurht : jj1.ht, valeurttc = jj1.valeurttc > 0 ? jj1.valeurttc : jj1.ht * (1 + (jj1.produit.dcachat + jj1.produit.fodecachat) / 100) * (1 + jj1.produit.tvaachat / 100), qteretour = jj1.qteretour });
                    // The margins are recomputed from the final unit costs as revenue minus unit
                    // cost times qte. For example, ht_achat 20 with remise_achat 10 gives 18; on 5
                    // units with totalhtnet 120 the cost is 90, the margin 30 and margeht 33.33.
                    // The percentage is 0 when the cost product is 0 or less.
                    mylistm1 = mylistm1.Select(jj1 => new journalproduit { produitid = jj1.produitid, produit = jj1.produit, doclibelle = jj1.doclibelle, qte = jj1.qte, totalttc = jj1.totalttc, totalttcnet = jj1.totalttcnet, totalhtnet = jj1.totalhtnet, ht = jj1.ht, valeurht = jj1.valeurht, totalmargeht = jj1.totalhtnet - (jj1.valeurht * jj1.qte), valeurttc = jj1.valeurttc, totalmargettc = jj1.totalttcnet - (jj1.valeurttc * jj1.qte), qtevendu = jj1.qtevendu, qteretour = jj1.qteretour, valeurtotalht = jj1.valeurht * jj1.qte, valeurtotalttc = jj1.valeurttc * jj1.qte, margettc = jj1.valeurttc * jj1.qte > 0 ? (jj1.totalttcnet - (jj1.valeurttc * jj1.qte)) / (jj1.valeurttc * jj1.qte) * 100 : 0, margeht = jj1.valeurht * jj1.qte > 0 ? (jj1.totalhtnet - (jj1.valeurht * jj1.qte)) / (jj1.valeurht * jj1.qte) * 100 : 0 });
                    listdetmarge = mylistm1;
                }
                detjournalproduits = new ObservableCollection<journalproduit>(listdetmarge);

                // The summary totals add the per-product rows. TTC revenue and TTC margin both use
                // totalttcnet, so the two sides stay comparable.
                Myqte = detjournalproduits.Sum(x => x.qte);
                Mytotalhtnet = detjournalproduits.Sum(x => x.totalhtnet);
                Mytotalttc = detjournalproduits.Sum(x => x.totalttcnet);
                Mymargeht = detjournalproduits.Sum(x => x.totalmargeht);
                Mymargettc = detjournalproduits.Sum(x => x.totalmargettc);
                // The cost totals are derived as revenue minus margin and clamped at 0. For
                // example, 1000 HT revenue with 250 margin gives a cost of 750.
                Myvaleurht = Mytotalhtnet - Mymargeht > 0 ? Mytotalhtnet - Mymargeht : 0;
                Myvaleurttc = Mytotalttc - Mymargettc > 0 ? Mytotalttc - Mymargettc : 0;
                // The percentage is margin over cost, so the example above gives 250 / 750 * 100 =
                // 33.33. A cost of 0 gives 0 instead of dividing by zero.
                Mypmargeht = Myvaleurht > 0 ? Mymargeht / Myvaleurht * 100 : 0;
                Mypmargettc = Myvaleurttc > 0 ? Mymargettc / Myvaleurttc * 100 : 0;
                RaisePropertyChanged("Myqte");
                RaisePropertyChanged("Mytotalhtnet");
                RaisePropertyChanged("Mytotalttc");
                RaisePropertyChanged("Mymargeht");
                RaisePropertyChanged("Mypmargeht");
                RaisePropertyChanged("Mypmargettc");
                RaisePropertyChanged("Mymargettc");
                RaisePropertyChanged("Myvaleurht");
                RaisePropertyChanged("Myvaleurttc");
                RaisePropertyChanged("detjournalproduits");
            }
            catch (Exception Ex)
            {
                DXMessageBox.Show(Ex.Message);
            }
        }
        public bool Showcoutht {
            get;
            set;
        }

        public bool Showcoutttc {
            get;
            set;
        }

        public DataView View {
            get;
            set;
        }

        /// <summary>
        /// Each read queries the table again and replaces the backing field, so a value assigned
        /// through the setter is overwritten on the next read. If the query throws, the getter
        /// returns null, and the count checks in the Afficher methods then fail into their message
        /// box.
        /// </summary>
        public ObservableCollection<site> sites {
            get {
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
            set {
                _sites = value;
                RaisePropertyChanged("sites");
            }
        }
        public ObservableCollection<sousfamille> sousfamilles {
            get {
                try
                {
                    _sousfamilles = new ObservableCollection<sousfamille>(mycontext.sousfamilles);
                    return _sousfamilles;
                }
                catch (Exception)
                {
                }
                return null;
            }
            set {
                _sousfamilles = value;
                RaisePropertyChanged("sousfamilles");
            }
        }
        ObservableCollection<sousfamille> _sousfamilles;
        ObservableCollection<famille> _familles;
        ObservableCollection<site> _sites;
        /// <summary>
        /// As with sites, every read issues a new query. The count comparison in each Afficher
        /// method therefore runs one query per filtered dimension.
        /// </summary>
        public ObservableCollection<famille> familles {
            get {
                try
                {
                    _familles = new ObservableCollection<famille>(mycontext.familles);
                    return _familles;
                }
                catch (Exception)
                {
                }
                return null;
            }
            set {
                _familles = value;
                RaisePropertyChanged("familles");
            }
        }

        /// <summary>
        /// Each read builds a new collection from client.GetclientInfo over the clients table and
        /// returns null on failure. The setter only stores into a field that this getter never
        /// reads.
        /// </summary>
        public ObservableCollection<client> LookUpclients {
            get {
                try
                {
                    return new ObservableCollection<client>(client.GetclientInfo(mycontext.clients, false));
                }
                catch (Exception)
                {
                }
                return null;
            }
            set {
                _LookUpclients = value;
                RaisePropertyChanged("LookUpclients");
            }
        }

        public ObservableCollection<fournisseur> LookUpfournisseurs {
            get {
                try
                {
                    return new ObservableCollection<fournisseur>(fournisseur.GetfournisseurInfo(mycontext.fournisseurs));
                }
                catch (Exception)
                {
                }
                return null;
            }
            set {
                _LookUpfournisseurs = value;
                RaisePropertyChanged("LookUpfournisseurs");
            }
        }
        /// <summary>
        /// typeid 0 lists products with isvente set. typeid 1, 2 and any other value list products
        /// with isachat set, so the margin screen offers the purchase product list.
        /// </summary>
        public ObservableCollection<produit> LookUpproduits {
            get {
                try
                {
                    if (typeid == 0)
                    {
                        return new ObservableCollection<produit>(produit.GetProduitInfo(mycontext.produits.Where(x => x.isvente == true), false, 0));
                    }
                    return new ObservableCollection<produit>(produit.GetProduitInfo(mycontext.produits.Where(x => x.isachat == true), false, 0));
                }
                catch (Exception)
                {
                }
                return null;
            }
            set {
                _LookUpproduits = value;
                RaisePropertyChanged("LookUpproduits");
            }
        }
    }
}
