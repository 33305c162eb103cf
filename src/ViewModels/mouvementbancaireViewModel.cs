/*
 * Builds the bank-account screens of a WPF view: a statement of one account over a period, with an
 * opening balance and a running balance; two forward schedules that sort creglement rows and
 * freglement/depense rows into five aging buckets per bank; and a global schedule that sets
 * creglements against freglements per bank with a running balance. Each Afficher* command calls
 * one remplir_* method. That method assigns a fresh departmentContext to mycontext, reads the
 * selection properties bound to the view (banks, modes, dates, Selectedecheance), fills or
 * replaces a backing collection and then raises its change notification. Print commands hand the
 * collections and totals of the last display run to mycalcul.ShowReport, so they print what was
 * last built. The Consulter* commands open the creglement or freglement behind the grid's current
 * row through the detid that each line carries. Grids passed in by the Get* commands are kept only
 * so their detail views can be expanded after a refresh.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Ink;
using Syncfusion.UI.Xaml.Grid;
using Galvalia.Model;
using System.Data;
using System.Security.Cryptography.X509Certificates;
using Microsoft.EntityFrameworkCore;
using DevExpress.Mvvm;

namespace Galvalia.ViewModels
{
    public partial class mouvementbancaireViewModel : DevExpress.Mvvm.ViewModelBase
    {
        protected DevExpress.Mvvm.IDocumentManagerService DocumentManagerService { get { return this.GetService<DevExpress.Mvvm.IDocumentManagerService>(); } }
        /// <summary>
        /// Statement lines of the displayed account. remplir_releve puts a new collection here on
        /// every call, and Afficher then raises Detreleves so the grid binds to the new instance.
        /// </summary>
        private ObservableCollection<detreleveclient> _detreleves = new ObservableCollection<detreleveclient>();
        /// <summary>
        /// Per-bank summaries of the global schedule. remplir_echeancierglobal clears and refills
        /// this same instance; the detail lines of all banks go to _detecheancierglobals.
        /// </summary>
        private ObservableCollection<echeancier> _echeancierglobals = new ObservableCollection<echeancier>();
        /// <summary>
        /// Per-bank summaries built from creglement rows by remplir_echeancierclt, cleared and
        /// refilled in place on each run.
        /// </summary>
        private ObservableCollection<echeancier> _echeancierclts = new ObservableCollection<echeancier>();
        /// <summary>
        /// Per-bank summaries built from freglement and depense rows by remplir_echeancier, cleared
        /// and refilled in place on each run.
        /// </summary>
        private ObservableCollection<echeancier> _echeanciers = new ObservableCollection<echeancier>();
        /// <summary>
        /// All lines of the global schedule across banks, replaced by a new sorted collection at
        /// the end of remplir_echeancierglobal.
        /// </summary>
        private ObservableCollection<detreleveclient> _detecheancierglobals = new ObservableCollection<detreleveclient>();
        /// <summary>
        /// All lines of the creglement schedule across banks. remplir_echeancierclt replaces it at
        /// the end of a run that does not fail, and MyPrint2 prints it.
        /// </summary>
        private ObservableCollection<detreleveclient> _detecheancierclts = new ObservableCollection<detreleveclient>();
        /// <summary>
        /// All lines of the freglement and depense schedule across banks. remplir_echeancier
        /// replaces it at the end of a run that does not fail, and MyPrint prints it through
        /// Detecheanciers, so the print sees the latest instance.
        /// </summary>
        private ObservableCollection<detreleveclient> _detecheanciers = new ObservableCollection<detreleveclient>();
        /// <summary>
        /// Sets the default dates and the date selector, then preselects the current user's bank
        /// for the global schedule. An exception raised here, including one from the query behind
        /// banques, is caught, so the view model is still created with whatever was set before it.
        /// </summary>
        public mouvementbancaireViewModel()
        {
            try
            {
                // The statement period starts at today with the time cut off. datedebut3 and
                // datefin3 keep the time of day, but remplir_echeancierglobal uses only their date
                // part.
                datedebut = DateTime.Now.Date;
                datefin = DateTime.Now.Date;
                datedebut3 = DateTime.Now;
                datefin3 = DateTime.Now;
                // Filtering by due date is the default; remplir_echeancierglobal and
                // remplir_releve switch to operation dates only when this holds "Operation".
                Selectedecheance = "Echeance";
                if (mydbinit.CurrentUser.agencebid != null)
                {
                    // Reading banques runs a site-filtered query through mycontext, so the
                    // preselection happens only when the user's bank is among the banks listed
                    // there.
                    var y = banques.Where(x => x.agencebid == mydbinit.CurrentUser.agencebid).FirstOrDefault();
                    if (y != null)
                    {
                        // The bank goes in as its id, not as an agenceb. remplir_echeancierglobal
                        // accepts both forms through Convert.ToInt32, while the other two
                        // schedules cast their selections to agenceb.
                        Selectedmybanque3s = new List<object>() { y.agencebid};
                        Myagencebid = y.agencebid;
                        RaisePropertyChanged("Myagencebid");
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
        [DevExpress.Mvvm.DataAnnotations.Command]
        public virtual void EditOrder(object parameter)
        {
            try
            {
            }
            catch(Exception ex)
            {

            }
        }
        private int selectedIndex;
        public int SelectedIndexTab
        {
            get
            {
                return selectedIndex;
            }
            set
            {
                selectedIndex = value;
            }
        }
        private bool showdetailfrs;
        /// <summary>
        /// When true, Afficherecheancier expands every detail view of the grid captured by
        /// Getgridecheancier after a refresh. The setter returns early on an unchanged value, so no
        /// notification is raised then.
        /// </summary>
        public bool Showdetailfrs
        {
            get
            {
                return showdetailfrs;
            }
            set
            {
                if (showdetailfrs == value) return;
                showdetailfrs = value;
                RaisePropertyChanged("Showdetailfrs");
            }
        }
        private bool showdetailclt;
        /// <summary>
        /// When true, Afficherecheancierclt expands the detail views of the grid captured by
        /// Getgridecheancierclt after a refresh.
        /// </summary>
        public bool Showdetailclt
        {
            get
            {
                return showdetailclt;
            }
            set
            {
                if (showdetailclt == value) return;
                showdetailclt = value;
                RaisePropertyChanged("Showdetailclt");
            }
        }
        private bool affichbl = true;
        public bool Affichbl
        {
            get
            {
                return affichbl;
            }
            set
            {
                if (affichbl == value) return;
                affichbl = value;
                RaisePropertyChanged("Affichbl");
            }
        }
        /// <summary>
        /// Optional bounds of the global schedule: a null start means today, and a null end leaves
        /// the range open at the top.
        /// </summary>
        public virtual DateTime? datedebut3 { get; set; }
        public virtual DateTime? datefin3 { get; set; }
        /// <summary>
        /// Period of the bank statement. The Selectedbanques setter resets both bounds when a bank
        /// is picked, and remplir_releve moves the start up to the bank's datedepart when the start
        /// is earlier.
        /// </summary>
        public virtual DateTime datedebut { get; set; }
        public virtual DateTime datefin { get; set; }
        public virtual string Mytitle { get; set; }
        public virtual decimal Mysoldedepart { get; set; }
        public virtual decimal Mysoldefinal { get; set; }
        public virtual decimal Mytotalfacture { get; set; }
        public virtual decimal Mytotalbl { get; set; }
        public virtual decimal Mytotalreglement { get; set; }
        public virtual decimal Mytotalavoir { get; set; }
        public virtual decimal Mytotaldebit { get; set; }
        public virtual decimal Mytotalcredit { get; set; }
        public virtual decimal Myresultat { get; set; }
        private detreleveclient mycurrentechglobal;
        /// <summary>
        /// Row that is current in the global schedule grid; Consulter opens the creglement or
        /// freglement behind it.
        /// </summary>
        public detreleveclient Mycurrentechglobal
        {
            get
            {
                return mycurrentechglobal;
            }
            set
            {
                if (mycurrentechglobal == value) return;
                mycurrentechglobal = value;
                RaisePropertyChanged("Mycurrentechglobal");
            }
        }
        private detreleveclient mycurrentechclt;
        /// <summary>
        /// Row that is current in the creglement schedule grid; Consulterclt opens its creglement.
        /// </summary>
        public detreleveclient Mycurrentechclt
        {
            get
            {
                return mycurrentechclt;
            }
            set
            {
                if (mycurrentechclt == value) return;
                mycurrentechclt = value;
                RaisePropertyChanged("Mycurrentechclt");
            }
        }
        private detreleveclient mycurrentechfrs;
        /// <summary>
        /// Row that is current in the freglement and depense schedule grid; Consulterfrs opens it
        /// only for freglement lines.
        /// </summary>
        public detreleveclient Mycurrentechfrs
        {
            get
            {
                return mycurrentechfrs;
            }
            set
            {
                if (mycurrentechfrs == value) return;
                mycurrentechfrs = value;
                RaisePropertyChanged("Mycurrentechfrs");
            }
        }
        private bool affichaffectation = true;
        public bool Affichaffectation
        {
            get
            {
                return affichaffectation;
            }
            set
            {
                if (affichaffectation == value) return;
                affichaffectation = value;
                RaisePropertyChanged("Affichaffectation");
            }
        }
        private int myagencebid;
        /// <summary>
        /// Bank id of the current user. In this class it is set only in the constructor, and only
        /// when that bank is listed in banques; otherwise it stays 0.
        /// </summary>
        public int Myagencebid
        {
            get
            {
                return myagencebid;
            }
            set
            {
                if (myagencebid == value) return;
                myagencebid = value;
                RaisePropertyChanged("Myagencebid");
            }
        }
        #region ObservableCollections
        /// <summary>
        /// Created lazily on first read. Each remplir_* method assigns a new departmentContext here
        /// before querying, and modes, status and banques then read through that context.
        /// </summary>
        protected departmentContext mycontext { get { return _context ?? (_context = new departmentContext()); } set { _context = value; RaisePropertyChanged("mycontext"); } }
        /// <summary>
        /// The getters in this region return the backing fields. When a remplir method swaps in a
        /// new instance, bound views learn of it only through the name that the Afficher command or
        /// the method raises.
        /// </summary>
        public ObservableCollection<detreleveclient> Detreleves
        {
            get
            {
                try
                {
                    return _detreleves;
                }
                catch (Exception) { }
                return null;
            }
            set
            {
                _detreleves = value;
                RaisePropertyChanged("Detreleves");
            }
        }
        public ObservableCollection<echeancier> Echeancierglobals
        {
            get
            {
                try
                {
                    return _echeancierglobals;
                }
                catch (Exception) { }
                return null;
            }
            set
            {
                _echeancierglobals = value;
                RaisePropertyChanged("Echeancierglobals");
            }
        }
        public ObservableCollection<echeancier> Echeancierclts
        {
            get
            {
                try
                {
                    return _echeancierclts;
                }
                catch (Exception) { }
                return null;
            }
            set
            {
                _echeancierclts = value;
                RaisePropertyChanged("Echeancierclts");
            }
        }
        public ObservableCollection<echeancier> Echeanciers
        {
            get
            {
                try
                {
                    return _echeanciers;
                }
                catch (Exception) { }
                return null;
            }
            set
            {
                _echeanciers = value;
                RaisePropertyChanged("Echeanciers");
            }
        }
        public ObservableCollection<detreleveclient> Detecheancierglobals
        {
            get
            {
                try
                {
                    return _detecheancierglobals;
                }
                catch (Exception) { }
                return null;
            }
            set
            {
                _detecheancierglobals = value;
                RaisePropertyChanged("Detecheancierglobals");
            }
        }
        public ObservableCollection<detreleveclient> Detecheancierclts
        {
            get
            {
                try
                {
                    return _detecheancierclts;
                }
                catch (Exception) { }
                return null;
            }
            set
            {
                _detecheancierclts = value;
                RaisePropertyChanged("Detecheancierclts");
            }
        }
        public ObservableCollection<detreleveclient> Detecheanciers
        {
            get
            {
                try
                {
                    return _detecheanciers;
                }
                catch (Exception) { }
                return null;
            }
            set
            {
                _detecheanciers = value;
                RaisePropertyChanged("Detecheanciers");
            }
        }
        #endregion
        #region properties
        private agenceb selectedbanques=null;
        public agenceb Selectedbanques
        {
            get
            {
                return selectedbanques;
            }
            set
            {
                selectedbanques = value;
                RaisePropertyChanged(() => Selectedbanques);
                // Picking a bank resets the statement period to run from the bank's starting date,
                // time dropped, up to today. Both dates are raised here so the date pickers show
                // the reset values.
                if (Selectedbanques != null)
                {
                    var t = Selectedbanques.datedepart;
                    datedebut = Selectedbanques.datedepart.Date;
                    datefin = DateTime.Now.Date;
                    RaisePropertyChanged(()=>datedebut);
                    RaisePropertyChanged(()=>datefin);
                }
            }
        }
        private ObservableCollection<statusreglement> selectedItemstatus;
        public ObservableCollection<statusreglement> SelectedItemstatus
        {
            get
            {
                return selectedItemstatus;
            }
            set
            {
                selectedItemstatus = value;
                RaisePropertyChanged(() => SelectedItemstatus);
            }
        }
        private object selectedtypes;
        public object Selectedtypes
        {
            get
            {
                return selectedtypes;
            }
            set
            {
                selectedtypes = value;
                RaisePropertyChanged(() => selectedtypes);
            }
        }
        private ObservableCollection<object> selectedItemmodes;
        public ObservableCollection<object> SelectedItemmodes
        {
            get
            {
                return selectedItemmodes;
            }
            set
            {
                // The new selection is kept only when mycalcul.Count(value) returns something
                // other than zero. Otherwise the previous selection stays and no notification is
                // raised.
                if (mycalcul.Count(value) != 0)
                {
                    selectedItemmodes = value;
                    RaisePropertyChanged(() => SelectedItemmodes);
                }
            }
        }
        private ObservableCollection<object> selectedItemmode2s;
        public ObservableCollection<object> SelectedItemmode2s
        {
            get
            {
                return selectedItemmode2s;
            }
            set
            {
                // Same rule as SelectedItemmodes; this selection filters the modes of
                // remplir_echeancierclt.
                if (mycalcul.Count(value) != 0)
                {
                    selectedItemmode2s = value;
                    RaisePropertyChanged(() => SelectedItemmode2s);
                }
            }
        }
        private ObservableCollection<object> selectedItemmode3s;
        public ObservableCollection<object> SelectedItemmode3s
        {
            get
            {
                return selectedItemmode3s;
            }
            set
            {
                // Same rule as SelectedItemmodes; this selection filters the modes of
                // remplir_echeancierglobal.
                if (mycalcul.Count(value) != 0)
                {
                    selectedItemmode3s = value;
                    RaisePropertyChanged(() => SelectedItemmode3s);
                }
            }
        }
        private ObservableCollection<object> selectedmybanque2s=null;
        public ObservableCollection<object> Selectedmybanque2s
        {
            get
            {
                return selectedmybanque2s;
            }
            set
            {
                // Same rule as SelectedItemmodes; this selection filters the banks of
                // remplir_echeancierclt, which casts every item to agenceb.
                if (mycalcul.Count(value) != 0)
                {
                    selectedmybanque2s = value;
                    RaisePropertyChanged(() => Selectedmybanque2s);
                }
            }
        }
        private List<object> selectedmybanque3s;
        /// <summary>
        /// Bank filter of the global schedule. Its items may be agenceb objects or bare ids, since
        /// the constructor stores an id. A value is stored only when it is a different list
        /// instance.
        /// </summary>
        public List<object> Selectedmybanque3s
        {
            get
            {
                return selectedmybanque3s;
            }
            set
            {
                if (selectedmybanque3s != value)
                {
                    selectedmybanque3s = value;
                    RaisePropertyChanged(() => Selectedmybanque3s);
                }
            }
        }
        private ObservableCollection<object> selectedmybanques;
        /// <summary>
        /// Bank filter of remplir_echeancier, which casts every item to agenceb.
        /// </summary>
        public ObservableCollection<object> Selectedmybanques
        {
            get
            {
                return selectedmybanques;
            }
            set
            {
                // Any new value is stored, including an empty or null selection.
                if (selectedmybanques != value)
                {
                    selectedmybanques = value;
                    RaisePropertyChanged(() => Selectedmybanques);
                }
            }
        }
        #endregion
        /// <summary>
        /// Grid of the freglement and depense schedule, held only so Afficherecheancier can expand
        /// its detail views.
        /// </summary>
        private SfDataGrid mygrid;
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Getgridecheancier(object obj)
        { 
            try
            {
                if (obj != null)
                {
                    // A parameter that is not an SfDataGrid leaves the field null through the as
                    // cast, while a null parameter keeps the grid captured earlier.
                    mygrid = obj as SfDataGrid;
                }
            }
            catch (Exception ex)
            {

            }
        }
        private SfDataGrid mygridglobal;
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Getmygridglobal(object obj)
        {
            try
            {
                if (obj != null)
                {
                    // Same capture for the global schedule grid, which Afficherecheancierglobal
                    // expands after every refresh.
                    mygridglobal = obj as SfDataGrid;
                }
            }
            catch (Exception ex)
            {

            }
        }
        private SfDataGrid mygridclt;
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Getgridecheancierclt(object obj)
        {
            try
            {
                if (obj != null)
                {
                    // Same capture for the creglement schedule grid used by Afficherecheancierclt.
                    mygridclt = obj as SfDataGrid;
                }
            }
            catch (Exception ex)
            {

            }
        }
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void MyPrintreleve(object obj)
        {
            try
            {
                // Nothing is printed while no bank is selected.
                if (Selectedbanques == null) return;
                var mylist = new MyMasterObjectSource();
                // Only the selected bank's row is reloaded, without tracking, to feed the report's
                // bank data.
                var bb = new ObservableCollection<agenceb>(agenceb.GetInfo(mycontext.agencebs.AsNoTracking().Where(x => x.agencebid == Selectedbanques.agencebid)));
                // Prints the lines of the last Afficher run without rebuilding them. The lines
                // therefore follow the bank and dates used at that run, while the period text
                // below uses the current dates.
                mylist.detreleveclients = Detreleves;
                mylist.agencebs = bb;

                // Header texts: the period in the current culture's short date format, then the
                // opening balance, the debits and the credits with three decimals. paramdecimal
                // carries the final balance.
                string tt = " Période ";
                if (datedebut != null) tt = tt + " DU : " + datedebut.ToShortDateString();
                if (datefin != null) tt = tt + " AU : " + datefin.ToShortDateString();
                mylist.paramstring = tt;
                mylist.paramstring2 = "Solde de Départ :" + Mysoldedepart.ToString("# ##0.000") + "   Débit : "+Mytotalreglement.ToString("# ##0.000")+ " Crédit :"+Mytotalavoir.ToString("# ##0.000");
                mylist.paramdecimal = Mysoldefinal;
                mycalcul.ShowReport(mylist, "releve_banque");
            }
            catch (Exception ex)
            {
            }
        }
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void MyPrint2(object obj)
        {
            try
            {
                var mylist = new MyMasterObjectSource();
                // Prints the lines of the last Afficherecheancierclt run, using the same report
                // layout name as MyPrint but with its own title.
                mylist.detreleveclients = Detecheancierclts;
                mylist.paramstring = "Echeancier Clients";
                mycalcul.ShowReport(mylist, "echeancierfrs");
            }
            catch (Exception ex)
            {
            }
        }
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void MyPrint(object obj)
        {
            try
            {
                var mylist = new MyMasterObjectSource();
                // Prints the lines of the last Afficherecheancier run; an empty collection is
                // still passed to ShowReport.
                mylist.detreleveclients = Detecheanciers;
                mylist.paramstring = "Echeancier Fournisseurs";
                mycalcul.ShowReport(mylist, "echeancierfrs");
            }
            catch (Exception ex)
            {
            }
        }
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Consulter(object obj)
        {
            try
            {
                if (Mycurrentechglobal != null)
                {
                    // In the global schedule, creglement lines carry their amount as debit and
                    // freglement lines carry a zero debit, both with typeid 1. A positive debit
                    // therefore picks the creglements table, and anything else picks the
                    // freglements table.
                    if (Mycurrentechglobal.debit> 0 && Mycurrentechglobal.typeid==1) {
                        var mydata = mycontext.creglements.AsNoTracking().Where(x => x.creglementid == Mycurrentechglobal.detid).FirstOrDefault();
                        // A detid with no matching row opens nothing.
                        if (mydata == null) return;
                        mydbinit.Showwindow(new Views.creglementwindow(mydata) { Title = string.Format("creglement -{0}", mydata.creglementid) });
                    } else
                    {
                        var mydata = mycontext.freglements.AsNoTracking().Where(x => x.freglementid == Mycurrentechglobal.detid).FirstOrDefault();
                        if (mydata == null) return;
                        // creglement windows go through mydbinit.Showwindow, while freglement
                        // windows open with ShowDialog, which blocks until the window is closed.
                        new Galvalia.Views.freglementwindow(mydata) { Title = string.Format("freglement -{0}", mydata.freglementid) }.ShowDialog();
                    }
                    
                }
            }
            catch (Exception ex)
            { }
        }
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Consulterfrs(object obj)
        {
            try
            {
                // In remplir_echeancier, typeid 1 marks freglement lines and typeid 2 marks
                // depense lines, so depense lines open nothing here.
                if (Mycurrentechfrs != null &&  Mycurrentechfrs.typeid == 1)
                {
                    var mydata = mycontext.freglements.AsNoTracking().Where(x => x.freglementid == Mycurrentechfrs.detid).FirstOrDefault();
                    if (mydata == null) return;
                    new Galvalia.Views.freglementwindow(mydata) { Title = string.Format("freglement -{0}", mydata.freglementid) }.ShowDialog();
                }
            }
            catch (Exception ex)
            { }
        }
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Consulterclt(object obj)
        {
            try
            {
                // Lines of remplir_echeancierclt all come from creglements with typeid 0, so no
                // type check is made before the lookup by detid.
                if (Mycurrentechclt != null)
                {
                    var mydata = mycontext.creglements.AsNoTracking().Where(x => x.creglementid == Mycurrentechclt.detid).FirstOrDefault();
                    if (mydata == null) return;
                    mydbinit.Showwindow(new Views.creglementwindow(mydata) { Title = string.Format("creglement -{0}", mydata.creglementid) });
                }
            }
            catch (Exception ex)
            { }
        }
        #region affichage echeancier
        private object selectedecheance = "Echeance";
        /// <summary>
        /// Date selector shared by the global schedule and the statement. "Operation" filters and
        /// orders by operation date, and any other value uses the due date. The two aging schedules
        /// ignore it.
        /// </summary>
        public object Selectedecheance
        {
            get
            {
                return selectedecheance;
            }
            set
            {
                if (selectedecheance == value) return;
                selectedecheance = value;
                RaisePropertyChanged("Selectedecheance");
            }
        }
   
        #endregion
        /// <summary>
        /// Builds the forward schedule of freglement and depense rows per bank. Each line puts its
        /// amount in one of five aging buckets by days until due, each bank with lines gets a
        /// summary with the bucket totals, and all lines end up in _detecheanciers.
        /// Selectedmybanques and SelectedItemmodes filter banks and modes; the statement dates
        /// decide nothing here.
        /// </summary>
        private ObservableCollection<echeancier> remplir_echeancier()
        {
            try
            {
                // Summaries are cleared first, so a run that fails part-way leaves only the banks
                // that were finished.
                _echeanciers.Clear();
                // The run queries through a new departmentContext assigned to mycontext; the reads
                // of banques and modes below use it as well.
                mycontext = new departmentContext();
                var isbanque = true;
                var ismode = true;
                var distbanqueid = new List<int>();
                var distmodeid = new List<int>();
                // Every selected item is cast to agenceb. An item of another type makes the cast
                // null, and the resulting exception ends the run in the catch.
                if (Selectedmybanques != null)
                {
                    foreach (var item in Selectedmybanques)
                    {
                        distbanqueid.Add((item as agenceb).agencebid);
                    }
                }
                // No selection and a selection of every bank both mean no bank filter. With three
                // banks listed, choosing all three acts like choosing none, and the loop below
                // walks banques, which runs a new query on each read.
                if (distbanqueid.Count == 0 || distbanqueid.Count == banques.Count)
                {
                    isbanque = false;
                }
                if (SelectedItemmodes != null)
                {
                    foreach (var item in SelectedItemmodes)
                    {
                        distmodeid.Add((item as modereglement).modereglementid);
                    }
                }
                // Same rule for modes: when none or all are selected, every mode other than 7 is
                // taken.
                if (distmodeid.Count == 0 || distmodeid.Count == modes.Count)
                {
                    ismode = false;
                }
                _detecheanciers.Clear();
                RaisePropertyChanged("Mytitle");
                var mydtdebut = DateTime.Now;
                // The query is not materialized here, so each per-bank Where in the loops below
                // sends its own query. It drops mode 7, keeps only due dates from today on, leaves
                // out mode 1 rows due today, and orders by due date, then by operation date.
                var myfreglements = freglement.GetfichesuivedetInfo(mycontext.freglements)
                 .AsNoTracking()
                 .Where(x =>
                 (true
                 && x.modereglementid!=7
                 && (ismode ? distmodeid.Contains(x.modereglementid) : true)
                 && (isbanque ? distbanqueid.Contains(x.agencebid) : true)
                 && x.echeance.Date >= DateTime.Now.Date
                 && !(x.modereglementid==1 && x.echeance.Date == DateTime.Now.Date)
                 )).OrderBy(x => x.echeance.Date)
                 .ThenBy(x => x.date.Date);
                // Depenses get the same filters except the mode 7 exclusion.
                var mydepenses = depense.GetfichesuivedetInfo(mycontext.depenses,
                    null)
                 .AsNoTracking()
                 .Where(x =>
                 (true
                 && (ismode ? distmodeid.Contains(x.modereglementid) : true)
                 && (isbanque ? distbanqueid.Contains(x.agencebid) : true)
                 && x.echeance.Date >= DateTime.Now.Date
                 && !(x.modereglementid == 1 && x.echeance.Date == DateTime.Now.Date)
                 )).OrderBy(x => x.echeance.Date)
                 .ThenBy(x => x.date.Date);
                // priorite numbers the lines within one bank, freglements first and then depenses,
                // and breaks ties on equal due dates. priorite2 numbers the bank summaries.
                var priorite = 0;
                var priorite2 = 0;
                decimal solde = 0;
                var mydate = DateTime.Now.Date;
                mydate = mydate <= datefin ? mydate : datefin;
                var mydetreleve = new ObservableCollection<detreleveclient>();
                var mydetreleveall = new List<detreleveclient>();
                // With a real bank filter, only the selected banks are walked, in selection order;
                // otherwise every bank from banques is walked.
                if (isbanque)
                {
                    foreach (agenceb bank in Selectedmybanques)
                    {
                        priorite = 0;
                        mydetreleve.Clear();
                        foreach (var item in myfreglements.Where(x => x.agencebid == bank.agencebid))
                        {
                            priorite = priorite + 1;
                            // Exactly one bucket receives montantnet, by days from today to the
                            // due date: 0 to 30 in debit30, 31 to 60 in debit60, 61 to 90 in
                            // debit90, 91 to 120 in debit120, and beyond that in debitplus120. A
                            // line due in 45 days lands in debit60.
                            mydetreleve.Add(new detreleveclient()
                            {
                                priorite = priorite,
                                detid = item.freglementid,
                                docid = item.numero,
                                dateoperation = item.date.Date,
                                designation = item.fournisseur.nom,
                                mode = item.modereglement.libelle,
                                etat = item.agenceb.libelle,
                                debit30 = (item.echeance.Date <= DateTime.Now.Date.AddDays(30) ? item.montantnet : 0),
                                debit60 = (item.echeance.Date > DateTime.Now.Date.AddDays(30) && item.echeance.Date <= DateTime.Now.Date.AddDays(60) ? item.montantnet : 0),
                                debit90 = (item.echeance.Date > DateTime.Now.Date.AddDays(60) && item.echeance.Date <= DateTime.Now.Date.AddDays(90) ? item.montantnet : 0),
                                debit120 = (item.echeance.Date > DateTime.Now.Date.AddDays(90) && item.echeance.Date <= DateTime.Now.Date.AddDays(120) ? item.montantnet : 0),
                                debitplus120 = (item.echeance.Date > DateTime.Now.Date.AddDays(120) ? item.montantnet : 0),
                                solde = solde,
                                echeance = item.echeance.Date,
                                typeid = 1,
                            });
                        }

                        foreach (var item in mydepenses.Where(x => x.agencebid == bank.agencebid))
                        {
                            priorite = priorite + 1;
                            // Depense lines use montant instead of montantnet. Their designation
                            // joins the family label, the label, and the beneficiary when it is
                            // set and differs from the label.
                            mydetreleve.Add(new detreleveclient()
                            {
                                priorite = priorite,
                                detid = item.depenseid,
                                docid = item.numero,
                                dateoperation = item.date.Date,
                                designation = item.familledepense.libelle +" "+ item.libelle + (item.benificiaire != null && item.benificiaire != "" && item.benificiaire != item.libelle ? " " + item.benificiaire : ""),
                                mode = item.modereglement.libelle,
                                etat = item.agenceb.libelle,
                                debit30 = (item.echeance.Date <= DateTime.Now.Date.AddDays(30) ? item.montant : 0),
                                debit60 = (item.echeance.Date > DateTime.Now.Date.AddDays(30) && item.echeance.Date <= DateTime.Now.Date.AddDays(60) ? item.montant : 0),
                                debit90 = (item.echeance.Date > DateTime.Now.Date.AddDays(60) && item.echeance.Date <= DateTime.Now.Date.AddDays(90) ? item.montant : 0),
                                debit120 = (item.echeance.Date > DateTime.Now.Date.AddDays(90) && item.echeance.Date <= DateTime.Now.Date.AddDays(120) ? item.montant : 0),
                                debitplus120 = (item.echeance.Date > DateTime.Now.Date.AddDays(120) ? item.montant : 0),
                                solde = solde,
                                echeance = item.echeance.Date,
                                typeid = 2,
                            });
                        }
                        // Banks without lines get no summary row.
                        if (mydetreleve.Any())
                        {
                            // The re-sort creates a new collection. ToList copies its lines into
                            // the combined list and the summary, so the Clear at the start of the
                            // next bank cannot empty them.
                            mydetreleve = new ObservableCollection<detreleveclient>(mydetreleve.OrderBy(x => x.echeance.Date).ThenBy(x => x.priorite));
                            mydetreleveall.AddRange(mydetreleve.ToList());
                            priorite2 = priorite2 + 1;
                            // debit is the sum of the five bucket totals: lines of 100 in debit30
                            // and 50 in debit90 give debit30 100, debit90 50 and debit 150.
                            _echeanciers.Add(new echeancier()
                            {
                                priorite = priorite2,
                                detid = bank.agencebid,
                                libelle = bank.libelle,
                                debit30 = mydetreleve.Sum(x => x.debit30),
                                debit60 = mydetreleve.Sum(x => x.debit60),
                                debit90 = mydetreleve.Sum(x => x.debit90),
                                debit120 = mydetreleve.Sum(x => x.debit120),
                                debitplus120 = mydetreleve.Sum(x => x.debitplus120),
                                debit = mydetreleve.Sum(x => x.debit30) 
                                + mydetreleve.Sum(x => x.debit60)
                                + mydetreleve.Sum(x => x.debit90)
                                + mydetreleve.Sum(x => x.debit120)
                                + mydetreleve.Sum(x => x.debitplus120),
                                Detecheanciers = mydetreleve.ToList()
                            });
                        }
                    }
                }
                else
                {
                    foreach (agenceb bank in banques)
                    {
                        mydetreleve.Clear();
                        priorite = 0;
                        foreach (var item in myfreglements.Where(x => x.agencebid == bank.agencebid))
                        {
                            priorite = priorite + 1;
                            mydetreleve.Add(new detreleveclient()
                            {
                                priorite = priorite,
                                detid = item.freglementid,
                                docid = item.numero,
                                dateoperation = item.date.Date,
                                designation = item.fournisseur.nom,
                                mode = item.modereglement.libelle,
                                etat = item.agenceb.libelle,
                                debit30 = (item.echeance.Date <= DateTime.Now.Date.AddDays(30) ? item.montantnet : 0),
                                debit60 = (item.echeance.Date > DateTime.Now.Date.AddDays(30) && item.echeance.Date <= DateTime.Now.Date.AddDays(60) ? item.montantnet : 0),
                                debit90 = (item.echeance.Date > DateTime.Now.Date.AddDays(60) && item.echeance.Date <= DateTime.Now.Date.AddDays(90) ? item.montantnet : 0),
                                debit120 = (item.echeance.Date > DateTime.Now.Date.AddDays(90) && item.echeance.Date <= DateTime.Now.Date.AddDays(120) ? item.montantnet : 0),
                                debitplus120 = (item.echeance.Date > DateTime.Now.Date.AddDays(120) ? item.montantnet : 0),
                                solde = solde,
                                echeance = item.echeance.Date,
                                typeid = 1,
                            });
                        }
                        foreach (var item in mydepenses.Where(x => x.agencebid == bank.agencebid))
                        {
                            priorite = priorite + 1;
                            mydetreleve.Add(new detreleveclient()
                            {
                                priorite = priorite,
                                detid = item.depenseid,
                                docid = item.numero,
                                dateoperation = item.date.Date,
                                designation = item.familledepense.libelle + " " + item.libelle + (item.benificiaire != null && item.benificiaire != "" && item.benificiaire != item.libelle ? " " + item.benificiaire : ""),
                                mode = item.modereglement.libelle,
                                etat = item.agenceb.libelle,
                                debit30 = (item.echeance.Date <= DateTime.Now.Date.AddDays(30) ? item.montant : 0),
                                debit60 = (item.echeance.Date > DateTime.Now.Date.AddDays(30) && item.echeance.Date <= DateTime.Now.Date.AddDays(60) ? item.montant : 0),
                                debit90 = (item.echeance.Date > DateTime.Now.Date.AddDays(60) && item.echeance.Date <= DateTime.Now.Date.AddDays(90) ? item.montant : 0),
                                debit120 = (item.echeance.Date > DateTime.Now.Date.AddDays(90) && item.echeance.Date <= DateTime.Now.Date.AddDays(120) ? item.montant : 0),
                                debitplus120 = (item.echeance.Date > DateTime.Now.Date.AddDays(120) ? item.montant : 0),
                                solde = solde,
                                echeance = item.echeance.Date,
                                typeid = 2,
                            });
                        }
                        // In this branch priorite2 rises for every bank, including banks without
                        // lines, so summary numbers can skip values, unlike the filtered branch.
                        priorite2 = priorite2 + 1;
                        if (mydetreleve.Any())
                        {
                            mydetreleve = new ObservableCollection<detreleveclient>(mydetreleve.OrderBy(x => x.echeance.Date).ThenBy(x => x.priorite));
                            mydetreleveall.AddRange(mydetreleve.ToList());
                            _echeanciers.Add(new echeancier()
                            {
                                priorite = priorite2,
                                detid = bank.agencebid,
                                libelle = bank.libelle,
                                debit30 = mydetreleve.Sum(x => x.debit30),
                                debit60 = mydetreleve.Sum(x => x.debit60),
                                debit90 = mydetreleve.Sum(x => x.debit90),
                                debit120 = mydetreleve.Sum(x => x.debit120),
                                debitplus120 = mydetreleve.Sum(x => x.debitplus120),
                                debit = mydetreleve.Sum(x => x.debit30)
                                + mydetreleve.Sum(x => x.debit60)
                                + mydetreleve.Sum(x => x.debit90)
                                + mydetreleve.Sum(x => x.debit120)
                                + mydetreleve.Sum(x => x.debitplus120),
                                Detecheanciers = mydetreleve.ToList()
                            });
                        }
                    }
                }
                
                // Lines of all banks in due-date order. Because priorite restarts at 1 for each
                // bank, lines of different banks due on the same day are interleaved by their
                // position within their own bank.
                _detecheanciers = new ObservableCollection<detreleveclient>(mydetreleveall.OrderBy(x => x.echeance.Date).ThenBy(x => x.priorite));
            }
            catch (Exception ex)
            {
            }
            return _echeanciers;
        }
        /// <summary>
        /// Same construction as remplir_echeancier, but over creglement rows only. It is filtered
        /// by Selectedmybanque2s and SelectedItemmode2s, and each line gets typeid 0 and the
        /// client's name.
        /// </summary>
        private ObservableCollection<echeancier> remplir_echeancierclt()
        {
            try
            {
                _echeancierclts.Clear();
                mycontext = new departmentContext();
                var isbanque = true;
                var ismode = true;
                var distbanqueid = new List<int>();
                var distmodeid = new List<int>();
                // Items must be agenceb objects, as in remplir_echeancier; another type ends the
                // run in the catch.
                if (Selectedmybanque2s != null)
                {
                    foreach (var item in Selectedmybanque2s)
                    {
                        distbanqueid.Add((item as agenceb).agencebid);
                    }
                }
                if (distbanqueid.Count == 0 || distbanqueid.Count == banques.Count)
                {
                    isbanque = false;
                }
                if (SelectedItemmode2s != null)
                {
                    foreach (var item in SelectedItemmode2s)
                    {
                        distmodeid.Add((item as modereglement).modereglementid);
                    }
                }
                if (distmodeid.Count == 0 || distmodeid.Count == modes.Count)
                {
                    ismode = false;
                }
                _detecheancierclts.Clear();
                var mydtdebut = DateTime.Now;
                // Same filters as the freglement query of remplir_echeancier, applied to
                // creglements and left unmaterialized, so each bank sends its own query.
                var mycreglements = creglement.GetfichesuivedetInfo(mycontext.creglements)
                 .AsNoTracking()
                 .Where(x =>
                 (true
                 && x.modereglementid != 7
                 && (ismode ? distmodeid.Contains(x.modereglementid) : true)
                 && (isbanque ? distbanqueid.Contains(x.agencebid) : true)
                 && x.echeance.Date >= DateTime.Now.Date
                 && !(x.modereglementid == 1 && x.echeance.Date == DateTime.Now.Date)
                 )).OrderBy(x => x.echeance.Date)
                 .ThenBy(x => x.date.Date);
                var priorite = 0;
                var priorite2 = 0;
                var mydate = DateTime.Now.Date;
                mydate = mydate <= datefin ? mydate : datefin;
                var mydetreleve = new ObservableCollection<detreleveclient>();
                var mydetreleveall = new List<detreleveclient>();
                if (isbanque)
                {
                    foreach (agenceb bank in Selectedmybanque2s)
                    {
                        priorite = 0;
                        mydetreleve.Clear();
                        foreach (var item in mycreglements.Where(x => x.agencebid == bank.agencebid))
                        {
                            priorite = priorite + 1;
                            // Amounts use the same five aging buckets as remplir_echeancier. With
                            // no depense part, priorite simply follows the query order within the
                            // bank.
                            mydetreleve.Add(new detreleveclient()
                            {
                                priorite = priorite,
                                detid = item.creglementid,
                                docid = item.numero,
                                dateoperation = item.date.Date,
                                designation = item.client.nom,
                                mode = item.modereglement.libelle,
                                etat = item.agenceb.libelle,
                                debit30 = (item.echeance.Date <= DateTime.Now.Date.AddDays(30) ? item.montantnet : 0),
                                debit60 = (item.echeance.Date > DateTime.Now.Date.AddDays(30) && item.echeance.Date <= DateTime.Now.Date.AddDays(60) ? item.montantnet : 0),
                                debit90 = (item.echeance.Date > DateTime.Now.Date.AddDays(60) && item.echeance.Date <= DateTime.Now.Date.AddDays(90) ? item.montantnet : 0),
                                debit120 = (item.echeance.Date > DateTime.Now.Date.AddDays(90) && item.echeance.Date <= DateTime.Now.Date.AddDays(120) ? item.montantnet : 0),
                                debitplus120 = (item.echeance.Date > DateTime.Now.Date.AddDays(120) ? item.montantnet : 0),
                                echeance = item.echeance.Date,
                                typeid = 0
                            }) ;
                        }
                        if (mydetreleve.Any())
                        {
                            mydetreleve = new ObservableCollection<detreleveclient>(mydetreleve.OrderBy(x => x.echeance.Date).ThenBy(x => x.priorite));
                            mydetreleveall.AddRange(mydetreleve.ToList());
                            priorite2 = priorite2 + 1;
                            _echeancierclts.Add(new echeancier()
                            {
                                priorite = priorite2,
                                detid = bank.agencebid,
                                libelle = bank.libelle,
                                debit30 = mydetreleve.Sum(x => x.debit30),
                                debit60 = mydetreleve.Sum(x => x.debit60),
                                debit90 = mydetreleve.Sum(x => x.debit90),
                                debit120 = mydetreleve.Sum(x => x.debit120),
                                debitplus120 = mydetreleve.Sum(x => x.debitplus120),
                                debit = mydetreleve.Sum(x => x.debit30)
                                + mydetreleve.Sum(x => x.debit60)
                                + mydetreleve.Sum(x => x.debit90)
                                + mydetreleve.Sum(x => x.debit120)
                                + mydetreleve.Sum(x => x.debitplus120),
                                Detecheanciers = mydetreleve.ToList()
                            });
                        }
                    }
                }
                else
                {
                    foreach (agenceb bank in banques)
                    {
                        mydetreleve.Clear();
                        priorite = 0;
                        foreach (var item in mycreglements.Where(x => x.agencebid == bank.agencebid))
                        {
                            priorite = priorite + 1;
                            mydetreleve.Add(new detreleveclient()
                            {
                                priorite = priorite,
                                detid = item.creglementid,
                                docid = item.numero,
                                dateoperation = item.date.Date,
                                designation = item.client.nom,
                                mode = item.modereglement.libelle,
                                etat = item.agenceb.libelle,
                                debit30 = (item.echeance.Date <= DateTime.Now.Date.AddDays(30) ? item.montantnet : 0),
                                debit60 = (item.echeance.Date > DateTime.Now.Date.AddDays(30) && item.echeance.Date <= DateTime.Now.Date.AddDays(60) ? item.montantnet : 0),
                                debit90 = (item.echeance.Date > DateTime.Now.Date.AddDays(60) && item.echeance.Date <= DateTime.Now.Date.AddDays(90) ? item.montantnet : 0),
                                debit120 = (item.echeance.Date > DateTime.Now.Date.AddDays(90) && item.echeance.Date <= DateTime.Now.Date.AddDays(120) ? item.montantnet : 0),
                                debitplus120 = (item.echeance.Date > DateTime.Now.Date.AddDays(120) ? item.montantnet : 0),
                                echeance = item.echeance.Date,
                                typeid = 0
                            });
                        }
                        priorite2 = priorite2 + 1;
                        if (mydetreleve.Any())
                        {
                            mydetreleve = new ObservableCollection<detreleveclient>(mydetreleve.OrderBy(x => x.echeance.Date).ThenBy(x => x.priorite));
                            mydetreleveall.AddRange(mydetreleve.ToList());
                            _echeancierclts.Add(new echeancier()
                            {
                                priorite = priorite2,
                                detid = bank.agencebid,
                                libelle = bank.libelle,
                                debit30 = mydetreleve.Sum(x => x.debit30),
                                debit60 = mydetreleve.Sum(x => x.debit60),
                                debit90 = mydetreleve.Sum(x => x.debit90),
                                debit120 = mydetreleve.Sum(x => x.debit120),
                                debitplus120 = mydetreleve.Sum(x => x.debitplus120),
                                debit = mydetreleve.Sum(x => x.debit30)
                                + mydetreleve.Sum(x => x.debit60)
                                + mydetreleve.Sum(x => x.debit90)
                                + mydetreleve.Sum(x => x.debit120)
                                + mydetreleve.Sum(x => x.debitplus120),
                                Detecheanciers = mydetreleve.ToList()
                            });
                        }
                    }
                }
                // Replaced rather than refilled, so MyPrint2 reads the new instance through
                // Detecheancierclts.
                _detecheancierclts = new ObservableCollection<detreleveclient>(mydetreleveall.OrderBy(x => x.echeance.Date).ThenBy(x => x.priorite));
            }
            catch (Exception ex)
            {
            }
            return _echeancierclts;
        }
        /// <summary>
        /// Builds the global schedule by bank account: customer receipts still to come (debit,
        /// typeid 1) against supplier payments still to come (credit, typeid 1), each bank with its
        /// lines in due-date order and a running balance. The banks of Selectedmybanque3s (ids) and
        /// the modes of SelectedItemmode3s filter as in the other schedules, and the due dates (or the
        /// operation dates when Selectedecheance is "Operation") are limited by datedebut3 and
        /// datefin3 when they are set (from today on otherwise).
        /// </summary>
        private ObservableCollection<echeancier> remplir_echeancierglobal()
        {
            try
            {
                // Summaries are cleared in place, so a failing run leaves only the banks already
                // added.
                _echeancierglobals.Clear();
                mycontext = new departmentContext();
                var distbanqueid = new List<int>();
                var distmodeid = new List<int>();
                if (Selectedmybanque3s != null)
                {
                    foreach (var item in Selectedmybanque3s)
                    {
                        // Items may be agenceb objects or plain ids, since the constructor stores
                        // an id, so both forms are turned into an agencebid.
                        distbanqueid.Add(item is agenceb ? (item as agenceb).agencebid : Convert.ToInt32(item));
                    }
                }
                // banques queries on every read, so one snapshot serves both the count test and
                // the bank loop.
                var allbanques = banques;
                // No selection, or one as large as the bank list, means no bank filter.
                var isbanque = !(distbanqueid.Count == 0 || distbanqueid.Count == allbanques.Count);
                if (SelectedItemmode3s != null)
                {
                    foreach (var item in SelectedItemmode3s)
                    {
                        distmodeid.Add((item as modereglement).modereglementid);
                    }
                }
                var ismode = !(distmodeid.Count == 0 || distmodeid.Count == modes.Count);
                // The date selector (Selectedecheance) filters by due date or by operation date.
                var parop = Convert.ToString(Selectedecheance) == "Operation";
                // A null start means today; the time of day in datedebut3 is dropped.
                var mydatedebut = datedebut3 != null ? datedebut3.Value.Date : DateTime.Now.Date;
                // A null end leaves the upper bound open.
                var isdatefin = datefin3 != null;
                var mydatefin = isdatefin ? datefin3.Value.Date : DateTime.Now.Date;
                // Materialized with ToList, so the per-bank Where calls below filter in memory
                // instead of sending one query per bank.
                var mycreglements = creglement.GetfichesuivedetInfo(mycontext.creglements)
                 .AsNoTracking()
                 .Where(x =>
                 (true
                 && x.modereglementid != 7
                 && (ismode ? distmodeid.Contains(x.modereglementid) : true)
                 && (isbanque ? distbanqueid.Contains(x.agencebid) : true)
                 && (parop ? x.date : x.echeance).Date >= mydatedebut
                 && (isdatefin ? (parop ? x.date : x.echeance).Date <= mydatefin : true)
                 )).OrderBy(x => x.echeance.Date)
                 .ThenBy(x => x.date.Date).ToList();
                // freglements get the same filters. Unlike the aging schedules, there is no mode 1
                // exclusion; the lower bound is mydatedebut, not a fixed today.
                var myfreglements = freglement.GetfichesuivedetInfo(mycontext.freglements)
                 .AsNoTracking()
                 .Where(x =>
                 (true
                 && x.modereglementid != 7
                 && (ismode ? distmodeid.Contains(x.modereglementid) : true)
                 && (isbanque ? distbanqueid.Contains(x.agencebid) : true)
                 && (parop ? x.date : x.echeance).Date >= mydatedebut
                 && (isdatefin ? (parop ? x.date : x.echeance).Date <= mydatefin : true)
                 )).OrderBy(x => x.echeance.Date)
                 .ThenBy(x => x.date.Date).ToList();
                var priorite2 = 0;
                var mydetreleveall = new List<detreleveclient>();
                // Banks are walked in banques order, restricted to distbanqueid when a real filter
                // is set.
                foreach (agenceb bank in allbanques.Where(x => isbanque ? distbanqueid.Contains(x.agencebid) : true))
                {
                    var priorite = 0;
                    var mydetreleve = new List<detreleveclient>();
                    // creglement lines take the first priorite numbers, so on equal due dates they
                    // come before the same bank's freglement lines.
                    foreach (var item in mycreglements.Where(x => x.agencebid == bank.agencebid))
                    {
                        priorite = priorite + 1;
                        mydetreleve.Add(new detreleveclient()
                        {
                            priorite = priorite,
                            detid = item.creglementid,
                            docid = item.numero,
                            dateoperation = item.date.Date,
                            designation = item.client.nom,
                            mode = item.modereglement.libelle,
                            etat = item.agenceb.libelle,
                            debit = item.montantnet,
                            credit = 0,
                            echeance = item.echeance.Date,
                            typeid = 1
                        });
                    }
                    foreach (var item in myfreglements.Where(x => x.agencebid == bank.agencebid))
                    {
                        priorite = priorite + 1;
                        mydetreleve.Add(new detreleveclient()
                        {
                            priorite = priorite,
                            detid = item.freglementid,
                            docid = item.numero,
                            dateoperation = item.date.Date,
                            designation = item.fournisseur.nom,
                            mode = item.modereglement.libelle,
                            etat = item.agenceb.libelle,
                            debit = 0,
                            credit = item.montantnet,
                            echeance = item.echeance.Date,
                            typeid = 1
                        });
                    }
                    // Banks with no line in the range get no summary.
                    if (!mydetreleve.Any()) continue;
                    // Lines in due-date order; each carries the bank's balance after it.
                    mydetreleve = mydetreleve.OrderBy(x => x.echeance.Date).ThenBy(x => x.priorite).ToList();
                    // Each bank's balance starts at zero, not at the account's opening balance.
                    // Lines of 500 debit, 200 credit and 100 debit give running balances of 500,
                    // 300 and 400, and the summary's solde is the last one, 400.
                    decimal solde = 0;
                    foreach (var line in mydetreleve)
                    {
                        solde = solde + line.debit - line.credit;
                        line.solde = solde;
                    }
                    // Lines are added by reference, so the summary's Detecheanciers and the
                    // combined list share the same objects and their solde.
                    mydetreleveall.AddRange(mydetreleve);
                    priorite2 = priorite2 + 1;
                    _echeancierglobals.Add(new echeancier()
                    {
                        priorite = priorite2,
                        detid = bank.agencebid,
                        libelle = bank.libelle,
                        debit = mydetreleve.Sum(x => x.debit),
                        credit = mydetreleve.Sum(x => x.credit),
                        solde = solde,
                        Detecheanciers = mydetreleve
                    });
                }
                // The combined list is a new instance, hence the notification that follows. Within
                // one due date, lines are ordered by the priorite each had inside its own bank.
                _detecheancierglobals = new ObservableCollection<detreleveclient>(mydetreleveall.OrderBy(x => x.echeance.Date).ThenBy(x => x.priorite));
                RaisePropertyChanged("Detecheancierglobals");
            }
            catch (Exception ex)
            {
            }
            return _echeancierglobals;
        }
        /// <summary>
        /// Builds the statement of one bank account for datedebut to datefin: an opening line
        /// (the account's starting balance plus every movement from its starting date to the day
        /// before datedebut), then customer receipts as debits and supplier payments and expenses
        /// as credits, by due date (by operation date when Selectedecheance is "Operation"), each
        /// with the running balance. Payments with status 4
        /// are left out, as in the supplier statement. Mysoldedepart, Mytotalreglement (debits),
        /// Mytotalavoir (credits) and Mysoldefinal are set for the printed statement.
        /// </summary>
        private ObservableCollection<detreleveclient> remplir_releve(agenceb mybanque)
        {
            try
            {
                mycontext = new departmentContext();
                // A new collection on every call; Afficher raises Detreleves so the grid switches
                // to it.
                _detreleves = new ObservableCollection<detreleveclient>();
                // Without a bank, the title is reset and an empty statement is returned; the
                // totals keep their previous values.
                if (mybanque == null)
                {
                    Mytitle = "Relevé banque : ";
                    RaisePropertyChanged("Mytitle");
                    return _detreleves;
                }
                Mytitle = "Relevé banque : " + mybanque.libelle;
                RaisePropertyChanged("Mytitle");
                var bankid = mybanque.agencebid;
                // The date selector (Selectedecheance) picks due dates or operation dates.
                var parop = Convert.ToString(Selectedecheance) == "Operation";
                var datedepart = mybanque.datedepart.Date;
                // The period cannot begin before the bank's starting date. When datedebut is
                // earlier, datedepart is used, so the opening sums cover nothing and the opening
                // line shows soldedepart alone.
                var mydatedebut = datedebut.Date < datedepart ? datedepart : datedebut.Date;
                var mydatefin = datefin.Date;
                // Opening balance: the starting balance plus the movements before the period.
                var soldedep = mybanque.soldedepart
                    + creglement.GetfichesuivedetInfo(mycontext.creglements.AsNoTracking().Where(x => x.agencebid == bankid && x.statusreglementid != 4 && x.modereglementid != 7 && (parop ? x.date : x.echeance).Date >= datedepart && (parop ? x.date : x.echeance).Date < mydatedebut)).Sum(x => x.montantnet)
                    - mycontext.freglements.AsNoTracking().Where(x => x.agencebid == bankid && x.statusreglementid != 4 && (parop ? x.date : x.echeance).Date >= datedepart && (parop ? x.date : x.echeance).Date < mydatedebut).Sum(x => x.montantnet)
                    - mycontext.depenses.AsNoTracking().Where(x => x.agencebid == bankid && x.statusreglementid != 4 && (parop ? x.date : x.echeance).Date >= datedepart && (parop ? x.date : x.echeance).Date < mydatedebut).Sum(x => x.montant);
                // Period rows use the same filters as the opening sums, bounded by mydatedebut and
                // mydatefin, both inclusive. Status 4 rows are skipped throughout, and the mode 7
                // exclusion applies to creglements only.
                var tabcreg = creglement.GetfichesuivedetInfo(mycontext.creglements.Where(x => x.agencebid == bankid && x.statusreglementid != 4 && x.modereglementid != 7 && (parop ? x.date : x.echeance).Date >= mydatedebut && (parop ? x.date : x.echeance).Date <= mydatefin))
                    .AsNoTracking().OrderBy(x => x.date).ThenBy(x => x.creglementid).ToList();
                var tabfreg = freglement.GetfichesuivedetInfo(mycontext.freglements.Where(x => x.agencebid == bankid && x.statusreglementid != 4 && (parop ? x.date : x.echeance).Date >= mydatedebut && (parop ? x.date : x.echeance).Date <= mydatefin))
                    .AsNoTracking().OrderBy(x => x.date).ThenBy(x => x.freglementid).ToList();
                var tabdep = depense.GetfichesuivedetInfo(mycontext.depenses.Where(x => x.agencebid == bankid && x.statusreglementid != 4 && (parop ? x.date : x.echeance).Date >= mydatedebut && (parop ? x.date : x.echeance).Date <= mydatefin), null)
                    .AsNoTracking().OrderBy(x => x.date).ThenBy(x => x.depenseid).ToList();
                // The freglementdet rows of every freglement in the period are fetched in one
                // query, so getdofreglement only filters this list for those payments.
                var distfregid = tabfreg.Select(x => x.freglementid).ToList();
                var tabregdet = mycontext.freglementdets.AsNoTracking().Where(x => distfregid.Contains(x.freglementid)).ToList();
                // priorite runs across the three lists in turn (creglements, then freglements,
                // then depenses), each list ordered by date and then id. It breaks ties between
                // lines on the same date.
                var priorite = 0;
                var lines = new List<detreleveclient>();
                foreach (var item in tabcreg)
                {
                    priorite++;
                    lines.Add(new detreleveclient()
                    {
                        priorite = priorite,
                        detid = item.creglementid,
                        docid = item.numero,
                        dateoperation = item.date.Date,
                        designation = item.client.nom,
                        mode = item.modereglement.libelle,
                        etat = item.statusreglement.libelle,
                        debit = item.montantnet,
                        credit = 0,
                        echeance = item.echeance.Date,
                        typeid = 1
                    });
                }
                foreach (var item in tabfreg)
                {
                    priorite++;
                    // Freglement lines get typeid 2 and depense lines typeid 3, while creglements
                    // get 1. The designation appends the document references returned by
                    // getdofreglement.
                    lines.Add(new detreleveclient()
                    {
                        priorite = priorite,
                        detid = item.freglementid,
                        docid = item.numero,
                        dateoperation = item.date.Date,
                        designation = item.fournisseur.nom + " " + getdofreglement(item, tabregdet),
                        mode = item.modereglement.libelle,
                        etat = item.statusreglement.libelle,
                        debit = 0,
                        credit = item.montantnet,
                        echeance = item.echeance.Date,
                        typeid = 2
                    });
                }
                foreach (var item in tabdep)
                {
                    priorite++;
                    lines.Add(new detreleveclient()
                    {
                        priorite = priorite,
                        detid = item.depenseid,
                        docid = item.numero,
                        dateoperation = item.date.Date,
                        designation = item.familledepense.libelle + " " + item.libelle,
                        mode = item.modereglement.libelle,
                        etat = item.statusreglement.libelle,
                        debit = 0,
                        credit = item.montant,
                        echeance = item.echeance.Date,
                        typeid = 3
                    });
                }
                // The opening line shows soldedep as its debit and balance but stays out of the
                // totals. A soldedepart of 1000, with 300 of creglements, 200 of freglements and
                // 50 of depenses before the period, gives 1050.
                _detreleves.Add(new detreleveclient()
                {
                    priorite = 0,
                    detid = 0,
                    docid = "",
                    dateoperation = mydatedebut,
                    designation = "Solde de départ",
                    typelibelle = "soldedepart",
                    mode = "",
                    etat = "",
                    debit = soldedep,
                    credit = 0,
                    solde = soldedep,
                    echeance = mydatedebut,
                });
                var solde = soldedep;
                // Lines are ordered by operation date or due date, following the selector, and
                // then by priorite. Each line's solde is the previous balance plus its debit minus
                // its credit, starting from soldedep.
                foreach (var line in lines.OrderBy(x => parop ? x.dateoperation : x.echeance).ThenBy(x => x.priorite))
                {
                    solde = solde + line.debit - line.credit;
                    line.solde = solde;
                    _detreleves.Add(line);
                }
                Mysoldedepart = soldedep;
                // Totals cover the period lines only: from an opening of 1050, debits of 400 and
                // credits of 150 give a Mysoldefinal of 1300.
                Mytotalreglement = lines.Sum(x => x.debit);
                Mytotalavoir = lines.Sum(x => x.credit);
                Mysoldefinal = solde;
                RaisePropertyChanged("Mysoldedepart");
                RaisePropertyChanged("Mytotalreglement");
                RaisePropertyChanged("Mytotalavoir");
                RaisePropertyChanged("Mysoldefinal");
            }
            catch (Exception ex)
            {
                // Unlike the other builders, a failure here is shown to the user, and lines
                // already added stay in the returned collection.
                DevExpress.Xpf.Core.DXMessageBox.Show(ex.Message);
            }
            return _detreleves;
        }
        /// <summary>
        /// Returns a freglement's document references. With a nonzero documentid, the result is the
        /// ffacturenumero of that ffacture. Otherwise it is the documentid of each of the
        /// freglement's rows in det, one per line, so rows 12 and 15 give "12 \r\n15". If no
        /// ffacture matches, the exception is caught and the empty text is returned.
        /// </summary>
        private String getdofreglement(freglement creg, List<freglementdet> det)
        {
            string numeros = "";
            try
            {
                if(creg.documentid!=0)
                    numeros = mycontext.ffactures.AsNoTracking().Where(x => x.ffactureid == creg.documentid).FirstOrDefault().ffacturenumero.ToString();
                else
                {
                    foreach (var rec in det.Where(x => x.freglementid == creg.freglementid))
                    {
                        if (numeros != "") numeros = numeros + " \r\n";
                        numeros = numeros + rec.documentid.ToString();
                    }
                }
                    
            }
            catch (Exception ex)
            { }
            return numeros;
        }

        #region nouveau avec selection simultanée

        [DevExpress.Mvvm.DataAnnotations.Command]
        public void MyClose(object obj)
        {
            try
            {
                // Closes the screen by removing its entry, keyed by this id, from
                // DevAVDbViewModel.DefaultMenu; no state of this view model is reset.
                DevAVDbViewModel.DefaultMenu.RemoveByid("mouvementbancaireView");
            }
            catch (Exception ex)
            { 
            }
        }
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Afficherecheancierclt(object obj)
        {
            try
            {
                // The summaries are refilled in place, so the notification makes the bound grid
                // re-read them. Details are expanded only when Showdetailclt is on and a grid was
                // captured by Getgridecheancierclt.
                remplir_echeancierclt();
                RaisePropertyChanged("Echeancierclts");
                if (Showdetailclt)
                    if (mygridclt != null)
                        mygridclt.ExpandAllDetailsView();
            }
            catch (Exception ex)
            {
            }
        }
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Afficherecheancierglobal(object obj)
        {
            try
            {
                // The global grid's details are expanded after every refresh, provided its grid
                // has been captured.
                remplir_echeancierglobal();
                RaisePropertyChanged("Echeancierglobals");
                if (mygridglobal != null)
                    mygridglobal.ExpandAllDetailsView();
            }
            catch (Exception ex)
            {
            }
        }
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Afficherecheancier(object obj)
        {
            try
            {
                // Same sequence for the freglement and depense schedule, gated by Showdetailfrs
                // and the grid from Getgridecheancier.
                remplir_echeancier();
                RaisePropertyChanged("Echeanciers");
                if (Showdetailfrs)
                    if (mygrid != null)
                        mygrid.ExpandAllDetailsView();
            }
            catch (Exception ex)
            {
            }
        }
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Afficher(object obj)
        {
            try
            {
                // Builds the statement for the bank in Selectedbanques; with none selected, the
                // title is reset and the statement is empty.
                remplir_releve(Selectedbanques);
                RaisePropertyChanged("Detreleves");
            }
            catch (Exception ex) { }
        }

        #endregion
        #region nouveau technique
        public ObservableCollection<Model.modereglement> modes
        {
            get
            {

                try
                {
                    // Every read queries mycontext again and replaces _modes, so a value given to
                    // the setter lasts only until the next read. The remplir methods compare
                    // selection counts against this fresh list.
                    _modes = new ObservableCollection<modereglement>(mycontext.modereglements);
                    return _modes;
                }
                catch (Exception ex) { }
                return null;
            }
            set
            {
                _modes = value;
                RaisePropertyChanged("modes");
            }
        }
        public ObservableCollection<Model.statusreglement> status
        {
            get
            {

                try
                {
                    // Rebuilt from mycontext on every read, like modes.
                    _status = new ObservableCollection<statusreglement>(mycontext.statusreglements);
                    return _status;
                }
                catch (Exception ex) { }
                return null;
            }
            set
            {
                _status = value;
                RaisePropertyChanged("status");
            }
        }
        public ObservableCollection<Model.agenceb> banques
        {
            get
            {

                try
                {
                    // Banks are limited to the user's site or to banks without a site only when
                    // mydbinit.siteclientobligatoire and CurrentUserdroit.docventebysite are both
                    // true; otherwise every bank is listed. The list is read from the database on
                    // each access.
                    _banques = new ObservableCollection<agenceb>(mycontext.agencebs.AsNoTracking().Where(x => mydbinit.siteclientobligatoire && mydbinit.CurrentUserdroit.docventebysite ? x.siteid == mydbinit.mysite.siteid || x.siteid == null : true));
                    return _banques;
                }
                catch (Exception ex) { }
                return null;
            }
            set
            {
                _banques = value;
                RaisePropertyChanged("banques");
            }
        }
        private ObservableCollection<modereglement> _modes;
        private ObservableCollection<statusreglement> _status;
        private ObservableCollection<agenceb> _banques;
        /// <summary>
        /// Backing field of mycontext, replaced by each remplir method before it queries.
        /// </summary>
        private departmentContext _context;
        #endregion

        private void CustomMethod(string Data)
        {
            if (Data == null) return;
            if (Data == "MyTitle")
            {
            }
        }
    }
}
