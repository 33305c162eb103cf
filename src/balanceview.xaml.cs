/*
 * Loads vbalance rows through one filtered query and splits them into Encaissements (typebalanceid
 * 0) and Decaissements (typebalanceid above 0), with totals and a difference, for printing, export
 * and row actions. The control is its own DataContext: filter choices arrive through the Selected*
 * properties, the date bounds and the year, and remplir turns them into flags and id lists for one
 * query on the shared, lazily created context. Row actions on either grid either open edit windows
 * whose Closed event calls remplir again, or write a new status inside a separate context's
 * transaction and then patch the displayed rows in place. Status buttons are built when the
 * control loads, from a status list that the status handlers later reuse for labels.
 */
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Galvalia.ViewModels;
using Galvalia.Views;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia
{
    /// <summary>
    /// Logique d'interaction pour balanceView.xaml
    /// </summary>
    public partial class balanceView : UserControl, INotifyPropertyChanged
    {
        #region Constructor
        /// <summary>
        /// Backing field for the shared context; it stays null until mycontext is first read.
        /// </summary>
        private departmentContext _context = null;
        /// <summary>
        /// Creates one departmentContext on first read and reuses it for the lookup lists, the
        /// balance query and the row lookups. The status writes further down open their own
        /// short-lived context instead.
        /// </summary>
        protected departmentContext mycontext
        {
            get { return _context ??= new departmentContext(); }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when a listener is attached, so the setters may run before
        /// any binding exists.
        /// </summary>
        void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Filled in UserControl_Loaded. The status handlers search it by statusreglementid to copy
        /// the matching label onto patched rows, so it starts as an empty list rather than null.
        /// </summary>
        List<statusreglement> liststatus = new();
        /// <summary>
        /// Sets itself as DataContext so the XAML binds straight to this control's properties, then
        /// seeds the year filter. Any failure during setup is swallowed and the control shows with
        /// whatever was set before it.
        /// </summary>
        public balanceView()
        {
            try
            {
                InitializeComponent();
                this.DataContext = this;
                Selectedannee = DateTime.Now.Year;
                RaisePropertyChanged("Selectedannee");
                Listeannes = new();
                // Counts down from the current year: for current year N the list holds N, N-1,
                // ..., N-5, which is six entries.
                for (int i = Selectedannee; i >= Selectedannee - 5; i--)
                {
                    Listeannes.Add(i);
                }
                // The trailing 0 makes seven entries; choosing it sets Selectedannee to zero,
                // which remplir treats as no year filter.
                Listeannes.Add(0);
            }
            catch (Exception)
            {
            }
        }
        #endregion
        #region Properties
        private ObservableCollection<vbalance> _Detbalances;
        /// <summary>
        /// Holds every row matched by the last remplir run, of both types; the general prints read
        /// it. The getter's catch only wraps a plain field read.
        /// </summary>
        public ObservableCollection<vbalance> Detbalances
        {
            get
            {
                try
                {
                    return _Detbalances;
                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {
                _Detbalances = value;
                RaisePropertyChanged("Detbalances");
            }
        }
        ObservableCollection<vbalance> _Encaissements;
        public ObservableCollection<vbalance> Encaissements
        {
            get
            {
                try
                {
                    return _Encaissements;
                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {
                _Encaissements = value;
                RaisePropertyChanged("Encaissements");
            }
        }
        ObservableCollection<vbalance> _decaissements;
        public ObservableCollection<vbalance> Decaissements
        {
            get
            {
                try
                {
                    return _decaissements;
                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {
                _decaissements = value;
                RaisePropertyChanged("Decaissements");
            }
        }
        /// <summary>
        /// Sum of debit over the matched rows with typebalanceid 0; remplir resets it to zero
        /// before each query.
        /// </summary>
        public virtual decimal Myencaissement { get { return _Myencaissement; } set { _Myencaissement = value; RaisePropertyChanged("Myencaissement"); } }
        decimal _Myencaissement = 0;
        public virtual decimal Mydecaissement { get { return _Mydecaissement; } set { _Mydecaissement = value; RaisePropertyChanged("Mydecaissement"); } }
        decimal _Mydecaissement = 0;
        /// <summary>
        /// Myencaissement minus Mydecaissement, set by remplir after both totals.
        /// </summary>
        public virtual decimal Mysolde { get { return _Mysolde; } set { _Mysolde = value; RaisePropertyChanged("Mysolde"); } }
        decimal _Mysolde = 0;
        /// <summary>
        /// Rebuilds everything from the current filters. It resets the totals and collections,
        /// turns each multi-select into an id list plus an on/off flag, and runs one query. It then
        /// splits the rows by typebalanceid and sets the totals and section visibility. It is
        /// called by the display button and after an edit window closes; any exception leaves the
        /// reset, empty state.
        /// </summary>
        private void remplir()
        {
            try
            {
                // Resetting first means a query that throws leaves zero totals and empty grids,
                // rather than the results of an earlier filter.
                Myencaissement = 0;
                Mydecaissement = 0;
                Mysolde = 0;
                Detbalances = new ObservableCollection<vbalance>();
                Encaissements = new ObservableCollection<vbalance>();
                Decaissements = new ObservableCollection<vbalance>();

                var distbanquesid = new List<int>();
                // Selected ids arrive as objects and the foreach casts each one to int, so an item
                // of another type throws and the run ends in the catch.
                if (Selectedbanques != null)
                {
                    foreach (int id in Selectedbanques) distbanquesid.Add(id);
                }
                bool isbanques = true;
                // No bank picked and every bank picked both mean no bank filter. With 3 banks
                // loaded, choosing 0 or 3 sets isbanques false, while choosing 2 keeps a Contains
                // test on those 2 ids. Reading banques here loads the list if it is not loaded
                // yet.
                if ((distbanquesid.Count == 0) || (distbanquesid.Count == banques.Count))
                {
                    isbanques = false;
                }


                var distmodeid = new List<int>();
                var diststatusid = new List<int>();
                bool ismode = true;
                bool isstatus = true;





                bool isencaissement = true;
                bool isdecaissement = true;
                if (Selectedmodes != null)
                {
                    foreach (int id in Selectedmodes) distmodeid.Add(id);
                }
                // Same rule for modes: none or all selected turns the filter off, with the count
                // compared against the modes loaded from the context.
                if ((distmodeid.Count == 0) || (distmodeid.Count == modes.Count))
                {
                    ismode = false;
                }
                if (Selectedstatuss != null)
                {
                    foreach (int id in Selectedstatuss) diststatusid.Add(id);
                }
                // Same rule for statuses, compared against the status list.
                if ((diststatusid.Count == 0) || (diststatusid.Count == status.Count))
                {
                    isstatus = false;
                }
                // SelectedIndex -1 or 0 gives "Tous" (both types), 1 gives Encaissement only, and
                // 2 or any higher index gives Decaissement only.
                var typebalance = combotype.SelectedIndex <= 0 ? "Tous" : combotype.SelectedIndex == 1 ? "Encaissement" : "Decaissement";
                if (typebalance != "Tous")
                {
                    // Turning one side off only hides its collection and sections; the query below
                    // still fetches rows of both types.
                    switch (typebalance)
                    {
                        case "Encaissement":
                            isdecaissement = false;
                            break;
                        default:
                            isencaissement = false;
                            break;
                    }
                }
                bool ismois = true;
                var distmoisid = new List<int>();
                if (SelectedMois != null)
                {
                    // Months are indicateurstat items, and their id (1 to 12 from listemois) is
                    // compared with each row's mois.
                    foreach (indicateurstat item in SelectedMois) distmoisid.Add(item.id);
                }
                // With all 12 months or none selected, ismois is false and no month test is
                // applied.
                if ((distmoisid.Count == 0) || (distmoisid.Count == listemois.Count))
                {
                    ismois = false;
                }
                // Falls back to the current year when the year is 0, but the value is used only
                // while isannee stays true.
                var res = Selectedannee > 0 ? Selectedannee : DateTime.Now.Year;
                var myannee = Convert.ToInt32(res);
                var isannee = true;
                // Any date bound, or year 0, drops the year test. With year N chosen and only
                // datedebut set, rows of every year from datedebut onward pass, not only those of
                // year N.
                if ((datedebut.HasValue) || (datefin.HasValue) || (Selectedannee <= 0))
                {
                    isannee = false;
                }
                // Each term is true when its flag is off, so only enabled filters narrow the rows.
                // The id lists and flags are captured from this method. AsNoTracking keeps the
                // shared context from tracking these read-only rows. The rows are ordered by
                // echeance and materialized once, and both splits below work on that list.
                var mydetrecords = mycontext.vbalances.AsNoTracking().Where(x => true
                                                                    && (ismode ? distmodeid.Contains(x.modereglementid) : true)
                                                                    && (ismois ? distmoisid.Contains(x.mois) : true)
                                                                    && (isannee ? x.annee == myannee : true)
                                                                    && (isstatus ? diststatusid.Contains(x.statusreglementid) : true)
                                                                    && (isbanques ? distbanquesid.Contains(x.agencebid) : true)
                                                                    && (datedebut.HasValue ? x.journee >= datedebut : true)
                                                                    && (datefin.HasValue ? x.journee <= datefin : true)).OrderBy(x => x.echeance).ToList();
                // Detbalances always receives every matched row, whatever combotype selects.
                Detbalances = new(mydetrecords);
                // When a side is off, its collection stays the empty one created at the reset.
                if (isencaissement)
                {
                    Encaissements = new(mydetrecords.Where(x => x.typebalanceid == 0));
                }
                if (isdecaissement)
                {
                    Decaissements = new(mydetrecords.Where(x => x.typebalanceid > 0));
                }
                // Totals come from all matched rows, not from the shown collections, so with
                // Encaissement only chosen Mydecaissement can still be nonzero. For example,
                // debits of 100 and 50 on typebalanceid 0 rows and a credit of 30 on another row
                // give 150, 30 and a Mysolde of 120.
                Myencaissement = mydetrecords.Where(x => x.typebalanceid == 0).Sum(x => x.debit);
                Mydecaissement = mydetrecords.Where(x => x.typebalanceid > 0).Sum(x => x.credit);
                Mysolde = Myencaissement - Mydecaissement;
                // Section visibility follows the type choice; the combined brbalance section shows
                // only when both sides are on.
                grpencaissement.Visibility = isencaissement ? Visibility.Visible : Visibility.Collapsed;
                grpdecaissement.Visibility = isdecaissement ? Visibility.Visible : Visibility.Collapsed;
                brencaissement.Visibility = isencaissement ? Visibility.Visible : Visibility.Collapsed;
                brdecaissement.Visibility = isdecaissement ? Visibility.Visible : Visibility.Collapsed;
                brbalance.Visibility = (isencaissement & isdecaissement) ? Visibility.Visible : Visibility.Collapsed;
            }
            catch (Exception)
            {
            }
        }
        private List<object> selectedmois;
        /// <summary>
        /// Months chosen in the month filter; assigning the same list reference again raises no
        /// notice.
        /// </summary>
        public List<object> SelectedMois
        {
            get
            {
                return selectedmois;
            }
            set
            {
                if (selectedmois == value)
                    return;

                selectedmois = value;
                RaisePropertyChanged("SelectedMois");
            }
        }
        private int selectedannee;
        /// <summary>
        /// Year filter, where 0 means all years; assigning an equal value raises no notice.
        /// </summary>
        public int Selectedannee
        {
            get
            {
                return selectedannee;
            }
            set
            {
                if (selectedannee == value)
                    return;

                selectedannee = value;
                RaisePropertyChanged("Selectedannee");
            }
        }
        ObservableCollection<indicateurstat> _listemois;
        /// <summary>
        /// Built on first read as twelve entries whose id and priorite both run 1 to 12, with month
        /// labels. remplir compares the selected month count against this list's Count.
        /// </summary>
        public ObservableCollection<indicateurstat> listemois
        {
            get
            {
                try
                {
                    if (_listemois == null)
                    {
                        _listemois = new ObservableCollection<indicateurstat>
                        {
                        new()
                        {
                            id = 1
                            , libelle = "Janvier"
                            , priorite = 1
                        }
                        , new()
                        {
                            id = 2
                            , libelle = "Février"
                            , priorite = 2
                        }
                        , new()
                        {
                            id = 3
                            , libelle = "Mars"
                            , priorite = 3
                        }
                        , new()
                        {
                            id = 4
                            , libelle = "Avril"
                            , priorite = 4
                        }
                        , new()
                        {
                            id = 5
                            , libelle = "Mai"
                            , priorite = 5
                        }
                        , new()
                        {
                            id = 6
                            , libelle = "Juin"
                            , priorite = 6
                        }
                        , new()
                        {
                            id = 7
                            , libelle = "Juillet"
                            , priorite = 7
                        }
                        , new()
                        {
                            id = 8
                            , libelle = "Aout"
                            , priorite = 8
                        }
                        , new()
                        {
                            id = 9
                            , libelle = "Septembre"
                            , priorite = 9
                        }
                        , new()
                        {
                            id = 10
                            , libelle = "Otobre"
                            , priorite = 10
                        }
                        , new()
                        {
                            id = 11
                            , libelle = "Novembre"
                            , priorite = 11
                        }
                        , new()
                        {
                            id = 12
                            , libelle = "Decembre"
                            , priorite = 12
                        }};
                        // Re-creates the collection ordered by priorite; with the values above,
                        // the order is unchanged.
                        _listemois = new(_listemois.OrderBy(x => x.priorite));
                    }
                    return _listemois;
                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {
                _listemois = value;
                RaisePropertyChanged("listemois");
            }
        }
        /// <summary>
        /// Years offered by the year filter, built once in the constructor.
        /// </summary>
        public List<int> Listeannes { get; set; }
        /// <summary>
        /// Optional inclusive lower bound on journee. Setting it or datefin disables the year
        /// filter in remplir. These are plain auto-properties, so changing them raises no notice.
        /// </summary>
        public virtual DateTime? datedebut
        {
            get;
            set;
        }
        public virtual DateTime? datefin
        {
            get;
            set;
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
                RaisePropertyChanged("selectedtypes");
            }
        }
        private List<object> selectedmodes;
        public List<object> Selectedmodes
        {
            get
            {
                return selectedmodes;
            }
            set
            {
                selectedmodes = value;
                RaisePropertyChanged("Selectedmodes");
            }
        }
        ObservableCollection<modereglement> _modes;
        /// <summary>
        /// Payment modes, loaded once from the shared context on first read and then cached.
        /// remplir compares the selected count against this Count, and a load failure returns null.
        /// </summary>
        public ObservableCollection<modereglement> modes
        {
            get
            {
                try
                {
                    _modes ??= new ObservableCollection<modereglement>(mycontext.modereglements);
                    return _modes;
                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {
                _modes = value;
                RaisePropertyChanged("modes");
            }
        }
        private List<object> selectedstatuss;
        public List<object> Selectedstatuss
        {
            get
            {
                return selectedstatuss;
            }
            set
            {
                selectedstatuss = value;
                RaisePropertyChanged("Selectedstatuss");
            }
        }
        ObservableCollection<statusreglement> _status;
        /// <summary>
        /// Statuses, loaded and cached the same way as the modes.
        /// </summary>
        public ObservableCollection<statusreglement> status
        {
            get
            {
                try
                {
                    _status ??= new ObservableCollection<statusreglement>(mycontext.statusreglements);
                    return _status;
                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {
                _status = value;
                RaisePropertyChanged("status");
            }
        }
        private List<object> selectedbanques;
        public List<object> Selectedbanques
        {
            get
            {
                return selectedbanques;
            }
            set
            {
                selectedbanques = value;
                RaisePropertyChanged("Selectedbanques");
            }
        }
        ObservableCollection<agenceb> _banques;
        /// <summary>
        /// Bank branches, loaded and cached the same way; their ids are matched against each row's
        /// agencebid.
        /// </summary>
        public ObservableCollection<agenceb> banques
        {
            get
            {
                try
                {
                    _banques ??= new ObservableCollection<agenceb>(mycontext.agencebs);
                    return _banques;
                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {
                _banques = value;
                RaisePropertyChanged("banques");
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Nothing is queried until this button runs remplir or an edit window closes.
        /// </summary>
        private void bafficher_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                remplir();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Removes this view's menu entry by its id string, then disposes the shared context.
        /// </summary>
        private void btclose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DevAVDbViewModel.DefaultMenu.RemoveByid("balanceView");
                this.mycontext.Dispose();
            }
            catch (Exception)
            {
            }
        }
        private void bprint_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Prints Encaissements as last filled by remplir; before the first run it is still null.
        /// </summary>
        private void btprint01_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                mycalcul.printbalanceencaissement(Encaissements);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Prints Decaissements as last filled by remplir.
        /// </summary>
        private void btprint02_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                mycalcul.printbalancedecaissement(Decaissements);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Each general print passes every matched row, and only the report key string differs
        /// between them.
        /// </summary>
        private void btprint03_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                mycalcul.printbalance(Detbalances, "detbalance");
            }
            catch (Exception)
            {
            }
        }
        private void btprint1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                mycalcul.printbalance(Detbalances, "detbalance-mois-journee");
            }
            catch (Exception)
            {
            }
        }

        private void btprint2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                mycalcul.printbalance(Detbalances, "detbalance-mois");
            }
            catch (Exception)
            {
            }
        }

        private void btprint3_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                mycalcul.printbalance(Detbalances, "detbalance-mois-agence");
            }
            catch (Exception)
            {
            }
        }

        private void btprint4_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                mycalcul.printbalance(Detbalances, "detbalance2");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Opens the export window for gridControl. Each visible column of TableView becomes an
        /// exportdata entry holding its field name and header text, and the grid itself is handed
        /// over as the export source.
        /// </summary>
        private void btexport01_Click(object sender, RoutedEventArgs e)
        {   //export données
            try
            {
                var f = new exportinfo(filename: "Encaissement");
                var gridcontrol = this.gridControl;
                var libdata = TableView.VisibleColumns.ToList<GridColumn>();
                var res = new List<exportdata>();
                foreach (var dt in libdata)
                {
                    // A column with a null Header throws here; the catch shows the message and no
                    // window opens.
                    res.Add(new exportdata() { colonne = dt.FieldName, libelle = dt.Header.ToString() });
                }
                f.gridControl2.ItemsSource = res;

                // Both the column list and the grid are set before Show.
                f.gridcontrolfinal = gridcontrol;
                f.Show();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Same export steps for gridControl2 and TableView2.
        /// </summary>
        private void btexport02_Click(object sender, RoutedEventArgs e)
        {   //export données
            try
            {
                var f = new exportinfo(filename: "Decaissement");
                var gridcontrol = this.gridControl2;
                var libdata = TableView2.VisibleColumns.ToList<GridColumn>();
                var res = new List<exportdata>();
                foreach (var dt in libdata)
                {
                    res.Add(new exportdata() { colonne = dt.FieldName, libelle = dt.Header.ToString() });
                }
                f.gridControl2.ItemsSource = res;

                f.gridcontrolfinal = gridcontrol;
                f.Show();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Same export steps for gridControl0 and TableView0.
        /// </summary>
        private void btexport03_Click(object sender, RoutedEventArgs e)
        {   //export données
            try
            {
                var f = new exportinfo(filename: "Balance");
                var gridcontrol = this.gridControl0;
                var libdata = TableView0.VisibleColumns.ToList<GridColumn>();
                var res = new List<exportdata>();
                foreach (var dt in libdata)
                {
                    res.Add(new exportdata() { colonne = dt.FieldName, libelle = dt.Header.ToString() });
                }
                f.gridControl2.ItemsSource = res;

                f.gridcontrolfinal = gridcontrol;
                f.Show();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        #endregion

        /// <summary>
        /// Action menu of the payments grid (gridControl2, freglements); the item Tag picks the
        /// action. Target ids come from the selection, or from the current row when nothing is
        /// selected. Only the current row supplies the description and due date prefilled in the
        /// edit window, even when several rows are selected.
        /// </summary>
        private void BarButtonItem2_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                object tagstatus = e.Item.Tag;
                if (tagstatus == null)
                {
                    return;
                }
                var selectedfreglements = new List<long>();
                if ((gridControl2.SelectedItems != null) && (gridControl2.SelectedItems.Count > 0))
                {
                    selectedfreglements = gridControl2.SelectedItems.Cast<vbalance>().Select(x => x).Select(x => x.id).ToList();
                }
                else if (gridControl2.CurrentItem != null)
                {
                    // A CurrentItem that is not a vbalance makes the as-cast null, and reading id
                    // then throws into the outer catch.
                    selectedfreglements.Add((gridControl2.CurrentItem as vbalance).id);
                }
                // The current row can differ from the selection; it is used only for the lookup
                // below and for the details action.
                vbalance currentitemm = null;
                try
                {
                    currentitemm = gridControl2.CurrentItem as vbalance;
                }
                catch (Exception)
                {
                }
                freglement mycurrfacture = null;
                var desc = "";
                // Defaults used when there is no current row or no matching freglement: an empty
                // description and the present time as due date.
                var mycurecheance = DateTime.Now;
                if (currentitemm != null)
                {
                    // Reads, untracked, the freglement whose id equals the current row's id.
                    mycurrfacture = mycontext.freglements.AsNoTracking().Where(x => x.freglementid == currentitemm.id).FirstOrDefault();
                    if (mycurrfacture != null)
                    {
                        desc = mycurrfacture.description;
                        mycurecheance = mycurrfacture.echeance;
                    }
                }
                // The Tag is compared as text, so an int 0 and the string "0" both match the first
                // case.
                switch (tagstatus.ToString())
                {
                    case "0":   //distribuer
                        if (selectedfreglements != null && selectedfreglements.Count > 0)
                        {
                            // Opens in _modeedit 0 with _modecltfrs 1 through mydbinit; when it
                            // closes, Cc_Closed reloads the balance.
                            var f = new editcreglementView(_modeedit: 0, _items: selectedfreglements, _description: desc, _modecltfrs: 1) { echeance = mycurecheance };
                            f.Closed += new EventHandler((s1, e1) => Cc_Closed(s1, e1));
                            mydbinit.Showwindow(f);
                        }
                        break;
                    case "1":   //changer status
                        if (selectedfreglements != null && selectedfreglements.Count > 0)
                        {
                            var f = new editcreglementView(_modeedit: 1, _items: selectedfreglements, _description: desc, _modecltfrs: 1) { echeance = mycurecheance };
                            f.Closed += new EventHandler((s1, e1) => Cc_Closed(s1, e1));
                            mydbinit.Showwindow(f);
                        }
                        break;
                    case "2":   //Changer echeance
                        if (selectedfreglements != null && selectedfreglements.Count > 0)
                        {
                            var f = new editcreglementView(_modeedit: 1, _items: selectedfreglements, _description: desc, _modecltfrs: 1) { echeance = mycurecheance };
                            f.Closed += new EventHandler((s1, e1) => Cc_Closed(s1, e1));
                            mydbinit.Showwindow(f);
                        }
                        break;
                    // Opens only when there is both a current row and its freglement; otherwise
                    // nothing happens.
                    case "3":   //details factures
                        {
                            if (currentitemm != null)
                            {
                                if (mycurrfacture != null)
                                {
                                    var f = new freglementwindow(_Myentity: mycurrfacture)
                                    {
                                        Title = $"Reglement Fournisseur {mycurrfacture.freglementid}"
                                    };
                                    f.Closed += new EventHandler((s1, e1) => Cc_Closed(s1, e1));
                                    // ShowDialog blocks until the window closes, and the Closed
                                    // handler then reloads the balance.
                                    f.ShowDialog();
                                }
                            }
                        }
                        break;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reruns every filter and the query, replacing the collections so edits from the closed
        /// window show. It runs on every close, including a close with no changes.
        /// </summary>
        private void Cc_Closed(object sender, EventArgs e)
        {
            try
            {
                remplir();
            }
            catch (Exception)
            {
            }
        }



        /// <summary>
        /// Same actions for the receipts grid (gridControl): it looks up creglements and passes
        /// _modecltfrs 0.
        /// </summary>
        private void BarButtonItem_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                object tagstatus = e.Item.Tag;
                if (tagstatus == null)
                {
                    return;
                }
                var selectedcreglements = new List<long>();
                if ((gridControl.SelectedItems != null) && (gridControl.SelectedItems.Count > 0))
                {
                    selectedcreglements = gridControl.SelectedItems.Cast<vbalance>().Select(x => x).Select(x => x.id).ToList();
                }
                else if (gridControl.CurrentItem != null)
                {
                    selectedcreglements.Add((gridControl.CurrentItem as vbalance).id);
                }
                vbalance currentitemm = null;
                try
                {
                    currentitemm = gridControl.CurrentItem as vbalance;
                }
                catch (Exception)
                {
                }
                creglement mycurrfacture = null;
                var desc = "";
                var mycurecheance = DateTime.Now;
                if (currentitemm != null)
                {
                    mycurrfacture = mycontext.creglements.AsNoTracking().Where(x => x.creglementid == currentitemm.id).FirstOrDefault();
                    if (mycurrfacture != null)
                    {
                        desc = mycurrfacture.description;
                        mycurecheance = mycurrfacture.echeance;
                    }
                }
                switch (tagstatus.ToString())
                {
                    case "0":   //distribuer
                        if (selectedcreglements != null && selectedcreglements.Count > 0)
                        {
                            // Mode 0 with _modecltfrs 0 for creglements; closing the window
                            // reloads the balance.
                            var f = new editcreglementView(_modeedit: 0, _items: selectedcreglements, _description: desc, _modecltfrs: 0) { echeance = mycurecheance };
                            f.Closed += new EventHandler((s1, e1) => Cc_Closed(s1, e1));
                            mydbinit.Showwindow(f);
                        }
                        break;
                    case "1":   //changer status
                        if (selectedcreglements != null && selectedcreglements.Count > 0)
                        {
                            var f = new editcreglementView(_modeedit: 1, _items: selectedcreglements, _description: desc, _modecltfrs: 0) { echeance = mycurecheance };
                            f.Closed += new EventHandler((s1, e1) => Cc_Closed(s1, e1));
                            mydbinit.Showwindow(f);
                        }
                        break;
                    case "2":   //Changer echeance
                        if (selectedcreglements != null && selectedcreglements.Count > 0)
                        {
                            var f = new editcreglementView(_modeedit: 1, _items: selectedcreglements, _description: desc, _modecltfrs: 0) { echeance = mycurecheance };
                            f.Closed += new EventHandler((s1, e1) => Cc_Closed(s1, e1));
                            mydbinit.Showwindow(f);
                        }
                        break;
                    case "3":   //details factures
                        {
                            if (currentitemm != null)
                            {
                                if (mycurrfacture != null)
                                {
                                    var f = new creglementwindow(_Myentity: mycurrfacture)
                                    {
                                        Title = $"Reglement Client {mycurrfacture.creglementid}"
                                    };
                                    f.Closed += new EventHandler((s1, e1) => Cc_Closed(s1, e1));
                                    f.ShowDialog();
                                }
                            }
                        }
                        break;
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Turns a status colour string into a brush. A string the converter rejects, or a result
        /// that is not a SolidColorBrush, returns null and the button gets no background set.
        /// </summary>
        private System.Windows.Media.SolidColorBrush getcolor(string libcolor)
        {
            try
            {
                var converter = new System.Windows.Media.BrushConverter();
                return (System.Windows.Media.SolidColorBrush)converter.ConvertFromString(libcolor);
            }
            catch (Exception)
            {
            }
            return null;
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // This read uses mydbinit's context rather than this control's context.
                // liststatus is also used later to look up labels after a status change.
                liststatus = mydbinit.mycontext.statusreglements.AsNoTracking().OrderBy(x => x.statusreglementid).ToList();
                foreach (var item in liststatus)
                {
                    // The first button goes into brStatus2 and acts on gridControl2 (freglements);
                    // the second goes into brStatus and acts on gridControl (creglements). Both
                    // carry the status id in Tag.
                    BarButtonItem bt = new()
                    {
                        Content = item.libelle,
                        Tag = item.statusreglementid,
                        Background = getcolor(item.couleur)
                    };
                    bt.ItemClick += Statusfreglement_ItemClick;
                    brStatus2.Items.Add(bt);
                    BarButtonItem bt2 = new()
                    {
                        Content = item.libelle,
                        Tag = item.statusreglementid,
                        Background = getcolor(item.couleur)
                    };
                    // Both menus list the same statuses in statusreglementid order, each bound to
                    // its own grid's handler.
                    bt2.ItemClick += Statuscreglement_ItemClick;
                    brStatus.Items.Add(bt2);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Status menu handler for the receipts grid; it writes raw SQL on creglements in its own
        /// context and transaction.
        /// </summary>
        private void Statuscreglement_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                object tagstatus = e.Item.Tag;
                if (tagstatus == null)
                {
                    return;
                }
                // Parses the Tag text; a non-numeric Tag throws and the outer catch ends the click
                // silently.
                var currentstatusid = int.Parse(tagstatus.ToString());
                // Status click on the receipts grid. Only the status id from the item Tag is used.
                // The new status is written for each selected receipt, or for the current row when
                // no row is selected.
                try
                {
                    var selectedfactures = new List<long>();
                    // Any selected row is used. CurrentItem is used only when nothing is
                    // selected.
                    if ((gridControl.SelectedItems != null) && (gridControl.SelectedItems.Count > 0))
                    {
                        // The selection is read here and read again when rows are patched after
                        // the commit.
                        selectedfactures = gridControl.SelectedItems.Cast<vbalance>().ToList().Select(x => x).Select(x => x.id).ToList();
                    }
                    else if (gridControl.CurrentItem != null)
                    {
                        selectedfactures.Add((gridControl.CurrentItem as vbalance).id);
                    }
                    // A new context separate from the shared one, so its transaction covers only
                    // these updates and it is disposed right after them.
                    using (var abddcontext = new departmentContext())
                    {
                        try
                        {
                            // Groups one UPDATE per selected id, so either every row changes or,
                            // on error, none does.
                            abddcontext.Database.BeginTransaction();
                            foreach (var item in selectedfactures)
                            {
                                // ExecuteSqlRaw turns {0} and {1} into parameters bound to the
                                // status id and the row id; they are not pasted into the SQL text.
                                _ = abddcontext.Database.ExecuteSqlRaw("update creglements set statusreglementid={0} where creglementid={1}", currentstatusid, item);
                            }
                            abddcontext.Database.CommitTransaction();
                        }
                        catch (Exception ex)
                        {
                            abddcontext.Database.RollbackTransaction();
                            DXMessageBox.Show(ex.Message);
                            // The rethrow reaches the catch around this block, so after a rollback
                            // the grid patch and RefreshData are skipped.
                            throw;
                        }
                    }
                    // The in-memory rows are patched here only after the transaction above was
                    // committed. The grid then shows the new status without a reload from the database.
                    if ((gridControl.SelectedItems != null) && (gridControl.SelectedItems.Count > 0))
                    {
                        // FirstOrDefault returns null when the status id is missing from
                        // liststatus. Reading libelle then throws, and the inner catch swallows
                        // the exception.
                        var selstatus = liststatus.Where(x => x.statusreglementid == currentstatusid).FirstOrDefault();
                        foreach (var item in gridControl.SelectedItems)
                        {
                            (item as vbalance).statusreglementid = currentstatusid;
                            (item as vbalance).statuslibelle = selstatus.libelle;
                        }
                    }
                    else if (gridControl.CurrentItem != null)
                    {
                        var selstatus = liststatus.Where(x => x.statusreglementid == currentstatusid).FirstOrDefault();
                        (gridControl.CurrentItem as vbalance).statusreglementid = currentstatusid;
                        (gridControl.CurrentItem as vbalance).statuslibelle = selstatus.libelle;
                    }
                    // Redraws the grid from the patched objects; the totals and the other
                    // collections are not recomputed.
                    gridControl.RefreshData();
                }
                catch (Exception)
                {
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Works the same way as Statuscreglement_ItemClick, but acts on the payments grid and the freglements
        /// table.
        /// </summary>
        private void Statusfreglement_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                object tagstatus = e.Item.Tag;
                if (tagstatus == null) { return; }
                // Same Tag parse as the receipts handler; a non-numeric Tag ends the click.
                var currentstatusid = int.Parse(tagstatus.ToString());
                try
                {
                    var selectedfactures = new List<long>();
                    // The rule matches the receipts handler: one or more selected rows use the
                    // selection, and otherwise only the current row is updated.
                    if ((gridControl2.SelectedItems != null) && (gridControl2.SelectedItems.Count > 0))
                    {
                        selectedfactures = gridControl2.SelectedItems.Cast<vbalance>().ToList().Select(x => x).Select(x => x.id).ToList();
                    }
                    else if (gridControl2.CurrentItem != null)
                    {
                        selectedfactures.Add((gridControl2.CurrentItem as vbalance).id);
                    }
                    // Has its own context and transaction, as in the receipts handler.
                    using (var abddcontext = new departmentContext())
                    {
                        try
                        {
                            abddcontext.Database.BeginTransaction();
                            foreach (var item in selectedfactures)
                            {
                                // Parameterised update on freglements, keyed by freglementid.
                                _ = abddcontext.Database.ExecuteSqlRaw("update freglements set statusreglementid={0} where freglementid={1}", currentstatusid, item);
                            }
                            abddcontext.Database.CommitTransaction();
                        }
                        catch (Exception ex)
                        {
                            abddcontext.Database.RollbackTransaction();
                            DXMessageBox.Show(ex.Message);
                            // As in the receipts handler, the rethrow skips the patch and the
                            // refresh.
                            throw;
                        }
                    }
                    // The displayed rows are patched only after the commit above succeeded.
                    if ((gridControl2.SelectedItems != null) && (gridControl2.SelectedItems.Count > 0))
                    {
                        // Label lookup in liststatus, which was built when the control loaded.
                        var selstatus = liststatus.Where(x => x.statusreglementid == currentstatusid).FirstOrDefault();
                        foreach (var item in gridControl2.SelectedItems)
                        {
                            (item as vbalance).statusreglementid = currentstatusid;
                            (item as vbalance).statuslibelle = selstatus.libelle;
                        }
                    }
                    else if (gridControl2.CurrentItem != null)
                    {
                        var selstatus = liststatus.Where(x => x.statusreglementid == currentstatusid).FirstOrDefault();
                        (gridControl2.CurrentItem as vbalance).statusreglementid = currentstatusid;
                        (gridControl2.CurrentItem as vbalance).statuslibelle = selstatus.libelle;
                    }
                    // Redraws only the payments grid; the totals stay as remplir last set them.
                    gridControl2.RefreshData();
                }
                catch (Exception)
                {
                }
            }
            catch (Exception)
            {

            }
        }
    }
}
