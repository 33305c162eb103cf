/*
 * Compares two date ranges side by side for five measures, one per tab of dxtab1: sales and
 * purchases come from the getjournalproduit function, and three kinds of balance entries come from
 * vbalances. The control is its own DataContext. The filter selections, the supplier id and the
 * four dates live in its properties. The display methods read these, query the lazily created
 * context, and bucket rows by month, week or day as comboindicateur says. They then merge the two
 * ranges bucket by bucket, append a Total row, and fill that tab's grid and two-series chart. Each
 * run shows a ProgressDialog kept in the pb field and closes it in a finally block.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

namespace Galvalia.Views
{
    public partial class tableaucomparatifView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for mycontext. It stays null until the getter's first read creates the
        /// context, and every query and lookup list in this control then shares that one instance.
        /// </summary>
        Model.departmentContext _context;
        /// <summary>
        /// Every query in this control goes through this single context. The lookup lists and
        /// report queries use AsNoTracking, so reading them does not fill its change tracker.
        /// </summary>
        public Model.departmentContext mycontext
        {
            get
            {
                if (_context == null) _context = new Model.departmentContext();
                return _context;
            }
            // Assigning a new context raises notification. Lookup collections already cached from
            // the old one, such as familles or sites, are kept and not reloaded.
            set { _context = value; RaisePropertyChanged("mycontext"); }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Fires only when a listener is attached. After DataContext is set to this control, its
        /// XAML bindings are those listeners.
        /// </summary>
        void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        private ObservableCollection<Model.fournisseur> _LookUpfournisseurs = new ObservableCollection<Model.fournisseur>();
        /// <summary>
        /// Sets the control as its own binding source, then announces indicateurs so bindings on
        /// that name pick up the lazily built list. Setting SelectedIndex to 0 picks the first
        /// entry, "Mois" once sorted by priorite, so monthly buckets are the default. Any exception
        /// here, including one from InitializeComponent, is swallowed and leaves the control partly
        /// set up.
        /// </summary>
        public tableaucomparatifView()
        {
            try
            {


                InitializeComponent();
                // Must come before RaisePropertyChanged below: bindings only resolve against this
                // control once it is the DataContext.
                DataContext = this;
                RaisePropertyChanged("indicateurs");
                comboindicateur.SelectedIndex = 0;



            }
            catch (Exception) { }
        }
        private ObservableCollection<indicateurstat> _indicateurs;
       

        /// <summary>
        /// Lazily built list of the three bucket choices. Their id values drive the switch in every
        /// display method: 1 groups rows by month, 2 by week number from GetWeekNumber, and 3 by
        /// day of month. Their libelle becomes the header of each grid's first column.
        /// </summary>
        public ObservableCollection<indicateurstat> indicateurs
        {
            get
            {
                try
                {
                    if (_indicateurs == null)
                    {
                        _indicateurs = new ObservableCollection<indicateurstat>
                        {
                            new indicateurstat()
                            {
                                id = 1,
                                libelle = "Mois",
                                priorite = 1
                            },
                            new indicateurstat()
                            {
                                id = 2,
                                libelle = "Semaine",
                                priorite = 2
                            },
                            new indicateurstat()
                            {
                                id = 3,
                                libelle = "Journée",
                                priorite = 3
                            }
                        };
                        // The list is rebuilt sorted by priorite, which decides which entry sits
                        // at index 0. Changing a priorite here changes the default that the
                        // constructor selects.
                        _indicateurs = new ObservableCollection<indicateurstat>(_indicateurs.OrderBy(x => x.priorite));
                    }
                    return _indicateurs;
                }
                catch (Exception) { }
                // Only reached when building the list throws; callers then get null instead of an
                // exception.
                return null;

            }
            // Replacing the list does not reset comboindicateur. The display methods read the
            // selected item's id, so new entries need ids 1 to 3 to match a bucketing case.
            set
            {
                _indicateurs = value;
                RaisePropertyChanged("indicateurs");
            }
        }

        private void MyPrint(object obj)
        {
        }

        private void Rr_Closed(object sender, EventArgs e)
        {
        }

        private void WindowsFormsHost_ChildChanged(object sender, System.Windows.Forms.Integration.ChildChangedEventArgs e)
        {

        }

        private void DXTabControl_SelectionChanged_3(object sender, TabControlSelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Uses the value computed by conditional formatting as the cell's appearance result and
        /// marks the event handled, so the grid applies that value directly. The catch rethrows, so
        /// any failure still reaches the grid.
        /// </summary>
        private void TableView_CustomCellAppearance(object sender, CustomCellAppearanceEventArgs e)
        {
            try
            {
                e.Result = e.ConditionalValue;
                e.Handled = true;
            }
            catch (Exception) { throw; }
        }

        /// <summary>
        /// Clears the grid source so the grid no longer holds the list after it is unloaded. The
        /// field is kept, as the sales tab fills the grid again when it is shown.
        /// </summary>
        private void gridControl_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                ((GridControl)sender).ItemsSource = null;

            }
            catch (Exception) { }
        }



        /// <summary>
        /// Removes this view's entry from the shared default menu by its id string, then disposes
        /// the shared context. Both calls sit in one try block, so if the removal throws, the
        /// context is not disposed and the error is swallowed.
        /// </summary>
        private void btclose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ViewModels.DevAVDbViewModel.DefaultMenu.RemoveByid("tableaucomparatifView");
                mycontext.Dispose();

            }
            catch (Exception) { }
        }

        /// <summary>
        /// Supplier filter for the journal queries. Only a value above zero is passed on, so null,
        /// zero or a negative id all send null as the supplier argument.
        /// </summary>
        public virtual long? Myfournisseurid
        {
            get;
            set;
        }

        private Model.fournisseur _SelectedFournisseur;

        /// <summary>
        /// Notification fires only when a different instance is assigned, compared with the ==
        /// operator of Model.fournisseur.
        /// </summary>
        public Model.fournisseur SelectedFournisseur
        {
            get { return _SelectedFournisseur; }
            set
            {
                if (_SelectedFournisseur == value) return;
                _SelectedFournisseur = value;

                RaisePropertyChanged("SelectedFournisseur");
            }
        }

        /// <summary>
        /// The selection lists hold model objects typed as object. Afficher and Afficherachat cast
        /// each element to its model type (category4 for saisons, category for rayons, famille,
        /// sousfamille), so only instances of that type may be stored here.
        /// </summary>
        private List<object> selectedsaisons;
        public List<object> Selectedsaisons
        {

            get
            {
                return selectedsaisons;
            }
            set
            {
                // Compared by reference. Editing the same list in place and assigning it again
                // raises no notification.
                if (selectedsaisons != value)
                {
                    selectedsaisons = value;
                    RaisePropertyChanged("Selectedsaisons");
                }
            }
        }
        /// <summary>
        /// Holds Model.category objects. Their categoryid values become the rayons argument of the
        /// journal function.
        /// </summary>
        private List<object> selectedrayon;
        public List<object> Selectedrayons
        {

            get
            {
                return selectedrayon;
            }
            set
            {
                if (selectedrayon != value)
                {
                    selectedrayon = value;
                    RaisePropertyChanged("Selectedrayons");
                }
            }
        }
        /// <summary>
        /// Holds Model.famille objects whose familleid values are sent as the families list.
        /// </summary>
        private List<object> selectedfamilles;
        public List<object> Selectedfamilles
        {

            get
            {
                return selectedfamilles;
            }
            set
            {
                if (selectedfamilles != value)
                {
                    selectedfamilles = value;
                    RaisePropertyChanged("Selectedfamilles");
                }
            }
        }
        /// <summary>
        /// Holds Model.sousfamille objects whose sousfamilleid values are sent as the subfamilies
        /// list.
        /// </summary>
        private List<object> selectedsousfamilles;
        public List<object> Selectedsousfamilles
        {

            get
            {
                return selectedsousfamilles;
            }
            set
            {
                if (selectedsousfamilles != value)
                {
                    selectedsousfamilles = value;
                    RaisePropertyChanged("Selectedsousfamilles");
                }
            }
        }

        /// <summary>
        /// Shared by all five display methods. Each run assigns a new dialog here, moves it through
        /// 10, 20, 30, 40, 50, 60 and 100, and closes it in its finally block.
        /// </summary>
        private ProgressDialog pb;

        /// <summary>
        /// One result list per tab: Listedets for tab 0 (sales), Listedetachats for tab 1, then
        /// Listedetencaissements, Listedetdecaissements and Listedetdepenses for tabs 2 to 4. Each
        /// is replaced as a whole on every run, never edited in place.
        /// </summary>
        private ObservableCollection<comparatif> _Listedetachats;
        private ObservableCollection<comparatif> _Listedetencaissements;
        private ObservableCollection<comparatif> _Listedetdecaissements;
        private ObservableCollection<comparatif> _Listedetdepenses;
        private ObservableCollection<comparatif> _Listedets;
        /// <summary>
        /// Setting any of these lists raises PropertyChanged. The display methods also hand the
        /// same collection to their grid directly, so the grid shows it even without a binding.
        /// </summary>
        public ObservableCollection<comparatif> Listedetachats
        {
            get
            {
                try
                {

                    return _Listedetachats;
                }
                catch (Exception) { }
                return null;
            }
            set
            {
                _Listedetachats = value;
                RaisePropertyChanged("Listedetachats");
            }
        }
        public ObservableCollection<comparatif> Listedetencaissements
        {
            get
            {
                try
                {

                    return _Listedetencaissements;
                }
                catch (Exception) { }
                return null;
            }
            set
            {
                _Listedetencaissements = value;
                RaisePropertyChanged("Listedetencaissements");
            }
        }
        public ObservableCollection<comparatif> Listedetdecaissements
        {
            get
            {
                try
                {

                    return _Listedetdecaissements;
                }
                catch (Exception) { }
                return null;
            }
            set
            {
                _Listedetdecaissements = value;
                RaisePropertyChanged("Listedetdecaissements");
            }
        }
        public ObservableCollection<comparatif> Listedetdepenses
        {
            get
            {
                try
                {

                    return _Listedetdepenses;
                }
                catch (Exception) { }
                return null;
            }
            set
            {
                _Listedetdepenses = value;
                RaisePropertyChanged("Listedetdepenses");
            }
        }
        public ObservableCollection<comparatif> Listedets
        {
            get
            {
                try
                {

                    return _Listedets;
                }
                catch (Exception) { }
                return null;
            }
            set
            {
                _Listedets = value;
                RaisePropertyChanged("Listedets");
            }
        }
        /// <summary>
        /// Each lookup list is read once from the database without tracking and then cached. Later
        /// reads return the same collection, so rows added in the database after the first read
        /// only appear once the setter replaces it.
        /// </summary>
        private ObservableCollection<Model.sousfamille> _sousfamilles;

        public ObservableCollection<Model.sousfamille> sousfamilles
        {
            get
            {
                try
                {
                    if (_sousfamilles == null)
                    {
                        _sousfamilles = new ObservableCollection<Model.sousfamille>(mycontext.sousfamilles.AsNoTracking());
                    }
                    return _sousfamilles;
                }
                catch (Exception) { }
                return null;
            }
            set
            {
                _sousfamilles = value;
                RaisePropertyChanged("sousfamilles");
            }
        }
        /// <summary>
        /// Same read-once cache as sousfamilles; its items are the objects put into
        /// Selectedfamilles by the filter dialog.
        /// </summary>
        private ObservableCollection<Model.famille> _familles;
        public ObservableCollection<Model.famille> familles
        {
            get
            {
                try
                {
                    if (_familles == null)
                    {
                        _familles = new ObservableCollection<Model.famille>(mycontext.familles.AsNoTracking());
                    }
                    return _familles;
                }
                catch (Exception) { }
                return null;
            }
            set
            {
                _familles = value;
                RaisePropertyChanged("familles");
            }
        }
        /// <summary>
        /// Cache of Model.category4 rows from categories4, used as the season lookup. Selected
        /// items land in Selectedsaisons.
        /// </summary>
        private ObservableCollection<Model.category4> _saisons;
        public ObservableCollection<Model.category4> saisons
        {
            get
            {
                try
                {
                    if (_saisons == null)
                    {
                        _saisons = new ObservableCollection<Model.category4>(mycontext.categories4.AsNoTracking());
                    }
                    return _saisons;
                }
                catch (Exception) { }
                return null;
            }
            set
            {
                _saisons = value;
                RaisePropertyChanged("saisons");
            }
        }
        /// <summary>
        /// Cache of Model.category rows from categories, used as the rayon lookup. Selected items
        /// land in Selectedrayons.
        /// </summary>
        private ObservableCollection<Model.category> _rayons;
        public ObservableCollection<Model.category> rayons
        {
            get
            {
                try
                {
                    if (_rayons == null)
                    {
                        _rayons = new ObservableCollection<Model.category>(mycontext.categories.AsNoTracking());
                    }
                    return _rayons;
                }
                catch (Exception) { }
                return null;
            }
            set
            {
                _rayons = value;
                RaisePropertyChanged("rayons");
            }
        }

        /// <summary>
        /// Unlike the other lookup lists, this getter calls GetfournisseurInfo on the suppliers set
        /// on every read and returns a new collection each time. Each binding refresh or assignment
        /// therefore runs a query.
        /// </summary>
        public ObservableCollection<Model.fournisseur> LookUpfournisseurs
        {
            get
            {
                try
                {
                    return new ObservableCollection<Model.fournisseur>(Model.fournisseur.GetfournisseurInfo(mycontext.fournisseurs));
                }
                catch (Exception) { }
                return null;
            }
            set
            {
                _LookUpfournisseurs = value;
                RaisePropertyChanged("LookUpfournisseurs");
            }
        }

        private List<object> selectedsites;

        /// <summary>
        /// Unlike the other selection setters, this one raises notification even when the same list
        /// is assigned again. Its items are cast to Model.site, whose siteid values form the sites
        /// filter.
        /// </summary>
        public List<object> Selectedsites
        {
            get
            {
                return selectedsites;
            }
            set
            {
                selectedsites = value;
                RaisePropertyChanged("Selectedsites");
            }
        }
        /// <summary>
        /// Cache of Model.site rows. The balance methods touch it through this.sites to force the
        /// load.
        /// </summary>
        private ObservableCollection<Model.site> _sites;

        public ObservableCollection<Model.site> sites
        {
            get
            {
                try
                {
                    if (_sites == null)
                    {
                        _sites = new ObservableCollection<Model.site>(mycontext.sites.AsNoTracking());
                    }
                    return _sites;
                }
                catch (Exception) { }
                return null;
            }
            set
            {
                _sites = value;
                RaisePropertyChanged("sites");
            }
        }
        /// <summary>
        /// Opens the filter dialog modally with this control as its DataContext, after giving each
        /// lookup its source list and current selection. On OK it reruns Afficher, which routes to
        /// the visible tab. Any exception, including a failed lookup load, is swallowed, and the
        /// report is not refreshed.
        /// </summary>
        private void btnfiltre_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                synthesefilter rr = new synthesefilter()
                {
                    DataContext = this
                };
                rr.lookfournisseur.ItemsSource = LookUpfournisseurs;
                rr.Lookfamille.ItemsSource = familles;
                rr.Looksousfamille.ItemsSource = sousfamilles;
                rr.Lookrayon.ItemsSource = rayons;
                rr.Looksaison.ItemsSource = saisons;
                // The supplier lookup receives the id itself, while the multi-select lookups
                // receive the lists of model objects from the Selected properties, matching the
                // item types loaded into each ItemsSource above.
                rr.lookfournisseur.EditValue = Myfournisseurid;
                rr.Lookfamille.EditValue = Selectedfamilles;
                rr.Looksousfamille.EditValue = Selectedsousfamilles;
                rr.Lookrayon.EditValue = Selectedrayons;
                rr.Looksaison.EditValue = Selectedsaisons;

                // ShowDialog returns bool?. Only an explicit true reruns the report, so closing
                // the dialog any other way leaves the grids as they were.
                if (rr.ShowDialog() == true)
                {
                    Afficher(null);
                }

            }
            catch (Exception) { }
        }

        private void SimpleButton_Click(object sender, RoutedEventArgs e)
        {

        }

        private void SimpleButton_Click_1(object sender, RoutedEventArgs e)
        {

        }

        private void btremplir_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Refreshes the visible tab through Afficher, which does nothing, with no message, until
        /// all four dates are set.
        /// </summary>
        private void bafficher_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Afficher(null);
            }
            catch (Exception) { }
        }



        private void SplitButton_Click(object sender, RoutedEventArgs e)
        {

        }

        private void bprint_Click(object sender, RoutedEventArgs e)
        {

        }
        string indicateurlib { get; set; }
        private void btprint2_Click(object sender, RoutedEventArgs e)
        {

        }



        private void btconfig_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btprint3_Click(object sender, RoutedEventArgs e)
        {
        }


        /// <summary>
        /// Hands the export window the sales grid and a list of its visible columns, each with
        /// field name and header text, then shows the window modelessly, so the grid can still
        /// change while it is open. Any error, such as a column whose Header is null making
        /// ToString throw, is reported in a message box.
        /// </summary>
        private void btexport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                exportinfo rr = new exportinfo("tableaucomparatif");
                GridControl gr = gridControl;
                // VisibleColumns follows the user's current layout, so hidden columns are not
                // offered for export, and the order matches what is on screen.
                IList<GridColumn> gridcolumns = TableView.VisibleColumns;
                List<exportdata> mydata = new List<exportdata>();
                foreach (GridColumn gr1 in gridcolumns)
                {
                    mydata.Add(new exportdata()
                    {
                        colonne = gr1.FieldName,
                        libelle = gr1.Header.ToString()
                    });
                }
                rr.gridControl2.ItemsSource = mydata;
                string vv = TableView.DataContext as string;
                // The export window receives the grid itself, not a copy of Listedets, so it sees
                // the rows and columns current when it runs.
                rr.gridcontrolfinal = gr;
                rr.Show();
            }
            catch (Exception emp)
            {
                DXMessageBox.Show(emp.Message);
            }
        }

        private void comboindicateur_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {

        }

        private void comboindicateur_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {

        }

        /// <summary>
        /// Every tab switch reruns the query for the newly shown tab. Tab 0 goes through Afficher
        /// and its silent date check. Tabs 1 to 4 call their methods directly, which show "Periode
        /// non valide" for missing dates but keep going. Indexes above 4 do nothing.
        /// </summary>
        private void DXTabControl_SelectionChanged(object sender, TabControlSelectionChangedEventArgs e)
        {
            try
            {
                int myindex = dxtab1.SelectedIndex;
                if (myindex == 0)
                {
                    Afficher(null);
                }
                else if (myindex == 1)
                {
                    Afficherachat();
                }
                else if (myindex == 2)
                {
                    Afficherencaissement();
                }
                else if (myindex == 3)
                {
                    Afficherdecaissement();
                }
                else if (myindex == 4)
                {
                    Afficherdepense();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// First comparison range. Rows inside datedebut to datefin produce valeur1 in every result
        /// row.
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
        /// <summary>
        /// Second comparison range. Rows inside datedebut2 to datefin2 produce valeur2, and
        /// variations are measured from range 1 to range 2.
        /// </summary>
        public virtual DateTime? datedebut2
        {
            get;
            set;
        }
        public virtual DateTime? datefin2
        {
            get;
            set;
        }
        /// <summary>
        /// Chart data for each tab, set privately without change notification. The display methods
        /// assign it to the diagram's SeriesItemsSource in code instead of through a binding.
        /// </summary>
        public ObservableCollection<DataSeries> Dataventes { get; private set; }
        public ObservableCollection<DataSeries> Dataachats { get; private set; }
        public ObservableCollection<DataSeries> Dataencaissements { get; private set; }
        public ObservableCollection<DataSeries> Datadecaissements { get; private set; }
        public ObservableCollection<DataSeries> Datadepenses { get; private set; }

        /// <summary>
        /// Builds the sales comparison for tab 0, or hands over to the method of the selected tab.
        /// It turns the selections into id lists and runs the journal function once per range. It
        /// then sums rows of type "Vente" per bucket, merges the two bucket lists by key and adds a
        /// Total row before filling gridControl and the sales chart.
        /// </summary>
        private void Afficher(object obj)
        {
            try
            {
                // Both ranges must be complete. Otherwise the method returns with no message,
                // though the finally block still runs.
                if (datedebut == null || datefin == null)
                {
                    return;
                }
                if (datedebut2 == null || datefin2 == null)
                {
                    return;
                }
                // The tab hand-over happens only after the date check, so refreshing tabs 1 to 4
                // through this method also needs all four dates, unlike a direct tab switch.
                int sel = dxtab1.SelectedIndex;
                if (sel == 1)
                {
                    Afficherachat();
                    return;
                }
                else if (sel == 2)
                {
                    Afficherencaissement();
                    return;
                }
                else if (sel == 3)
                {
                    Afficherdecaissement();
                    return;
                }
                else if (sel == 4)
                {
                    Afficherdepense();
                    return;
                }
                // The progress dialog is created only after the checks and routing have passed.
                // The other tab methods create their own.
                pb = new ProgressDialog();
                pb.SetProgressProprity(1, 100, false);
                pb.Show();
                pb.UpdateProgress(10);
                // Each list is set to null at once and only recreated when a selection exists. The
                // SQL function thus gets null for a filter with nothing chosen, and an empty list
                // only when a selection list exists but is empty.
                List<int> families = new List<int>();
                List<int> subfamilies = new List<int>();
                List<int> saisons = new List<int>();
                List<int> rayons = new List<int>();
                List<int> sites = new List<int>();
                sites = null;
                families = null;
                subfamilies = null;
                rayons = null;
                saisons = null;
                // Each element is cast to Model.site by the foreach. A selection holding another
                // type throws InvalidCastException, which the catch shows as a message.
                if (Selectedsites != null)
                {
                    sites = new List<int>();
                    foreach (Model.site si in Selectedsites)
                    {
                        sites.Add(si.siteid);

                    }
                }
                if (Selectedfamilles != null)
                {
                    families = new List<int>();
                    foreach (Model.famille si in Selectedfamilles)
                    {
                        families.Add(si.familleid);

                    }
                }
                if (Selectedsousfamilles != null)
                {
                    subfamilies = new List<int>();
                    foreach (Model.sousfamille si in Selectedsousfamilles)
                    {
                        subfamilies.Add(si.sousfamilleid);

                    }
                }
                if (Selectedsaisons != null)
                {
                    saisons = new List<int>();
                    foreach (Model.category4 si in Selectedsaisons)
                    {
                        saisons.Add(si.category4id);

                    }
                }
                if (Selectedrayons != null)
                {
                    rayons = new List<int>();
                    foreach (Model.category si in Selectedrayons)
                    {
                        rayons.Add(si.categoryid);

                    }
                }

                bool vv = false;
                // Nullable comparison: a null Myfournisseurid makes the test false, so vv is true
                // only for a positive id.
                if (Myfournisseurid != null && Myfournisseurid > 0)
                {
                    vv = true;
                }
                // Plain copies of the nullable dates. After the check at the top, all four are
                // non-null here.
                DateTime? begin = null;
                if (datedebut == null)
                {
                    begin = null;
                }
                else
                {
                    begin = datedebut.Value;
                }
                DateTime? end = null;
                if (datefin == null)
                {
                    end = null;
                }
                else
                {
                    end = datefin.Value;
                }
                DateTime? begin2 = null;
                if (datedebut2 == null)
                {
                    begin2 = null;
                }
                else
                {
                    begin2 = datedebut2.Value;
                }
                DateTime? end2 = null;
                if (datefin2 == null)
                {
                    end2 = null;
                }
                else
                {
                    end2 = datefin2.Value;
                }
                pb.UpdateProgress(20);
                // The client and commercial arguments are always null in this method; only the
                // supplier can carry a value.
                long? clientid = null;
                long? commercialid = null;
                long? fournisseurid = null;
                if (vv == false)
                {
                    fournisseurid = null;
                }
                else
                {
                    fournisseurid = Myfournisseurid;
                }
                // The altores argument is always sent as null.
                List<int> altores = new List<int>();
                altores = null;

                // FromSql with an interpolated string turns each {value} into a database
                // parameter, so ids, dates and lists travel as parameters, not as SQL text. ToList
                // runs the query at once, so every row of the range is loaded into memory before
                // the grouping below.
                List<Model.getjournalproduit> getjournalproduits = mycontext.getjournalproduit.FromSql($"select  vdetid, vtypeid, vfamilleid, vsousfamilleid , vproduitid , vsiteid , vtierid , vproduitcode , vproduitlibelle , vdate, vdocid , vpiecetype , vdoctype , vcommercial , vdescription , vdoclibelle , vtiers , vdocnumero , vqteentree,vqtesortie,vqtediff , vqtetrans , vht , vttc , vtotalht,vremise,vtotalhtnet,vtva,vtaxe1,vtaxe2,vtotalttc,vtotalttcnet,vfamille,vsousfamille,vtaille ,vcouleur,vdocorigin,vsitelibelle,vcategoryid,vcategory4id,vcategorylibelle,vcategory4libelle,vreference,vsiterecepteurid,vsiterecepteurlibelle,vfrsid,vfrslibelle,vtotalcoutht,vtotalcoutttc from getjournalproduit({clientid},{commercialid},{fournisseurid},{begin},{end},{true},{false},{false},{true},{sites},{families},{subfamilies},{altores},{true},{mydbinit.ignoreticket},{true},{rayons},{saisons},{mydbinit.isproduction},{mydbinit.ignorecfacture},{mydbinit.ischiffrage})").AsNoTracking().ToList();
                // Same call as the line above with the second range. Both result sets stay in
                // memory together until the method ends.
                List<Model.getjournalproduit> getjournalproduits2 = mycontext.getjournalproduit.FromSql($"select  vdetid, vtypeid, vfamilleid, vsousfamilleid , vproduitid , vsiteid , vtierid , vproduitcode , vproduitlibelle , vdate, vdocid , vpiecetype , vdoctype , vcommercial , vdescription , vdoclibelle , vtiers , vdocnumero , vqteentree,vqtesortie,vqtediff , vqtetrans , vht , vttc , vtotalht,vremise,vtotalhtnet,vtva,vtaxe1,vtaxe2,vtotalttc,vtotalttcnet,vfamille,vsousfamille,vtaille ,vcouleur,vdocorigin,vsitelibelle,vcategoryid,vcategory4id,vcategorylibelle,vcategory4libelle,vreference,vsiterecepteurid,vsiterecepteurlibelle,vfrsid,vfrslibelle,vtotalcoutht,vtotalcoutttc from getjournalproduit({clientid},{commercialid},{fournisseurid},{begin2},{end2},{true},{false},{false},{true},{sites},{families},{subfamilies},{altores},{true},{mydbinit.ignoreticket},{true},{rayons},{saisons},{mydbinit.isproduction},{mydbinit.ignorecfacture},{mydbinit.ischiffrage})").AsNoTracking().ToList();
                pb.UpdateProgress(30);

                List<comparatif> mylist1 = new List<comparatif>();
                List<comparatif> mylist2 = new List<comparatif>();
                List<comparatif> mylistfinal = new List<comparatif>();
                // Reads the bucket choice from the combo. A null EditValue falls back to id 1 and
                // the label "Libelle". A non-null value of another type makes the as-cast yield
                // null, the .id access throws, and the catch reports it.
                int sel1 = comboindicateur.EditValue != null ? (comboindicateur.EditValue as indicateurstat).id : 1;
               
                string strlib= comboindicateur.EditValue != null ? (comboindicateur.EditValue as indicateurstat).libelle : "Libelle";
                indicateurlib = strlib;
                pb.UpdateProgress(40);
                // Ids below 1 fall back to monthly grouping. Ids above 3 match no case, so both
                // lists stay empty and the grid gets an empty list.
                if (sel1 < 1)
                {
                    sel1 = 1;
                }
                switch (sel1)
                {
                    case 1:
                        // The monthly key is the month number alone, so a range spanning two years
                        // adds the same month of both years into one row. The label is the current
                        // culture's month name taken from the group's first row, first letter
                        // upper-cased. Groups are built from all rows, but only rows with vdoctype
                        // "Vente" are summed, so a month holding only other document types still
                        // yields a row with 0.
                        mylist1 = getjournalproduits.GroupBy(x => x.vdate.Month).Select(x => new comparatif() { id = x.Key, libelle = ConvertisseurNombreEnLettre.ToUpperFirstLetter(x.FirstOrDefault().vdate.ToString("MMMM")), valeur1 = x.Where(vv => vv.vdoctype == "Vente").Sum(j => j.vtotalttcnet) }).ToList();
                        mylist2 = getjournalproduits2.GroupBy(x => x.vdate.Month).Select(x => new comparatif() { id = x.Key, libelle = ConvertisseurNombreEnLettre.ToUpperFirstLetter(x.FirstOrDefault().vdate.ToString("MMMM")), valeur2 = x.Where(vv => vv.vdoctype == "Vente").Sum(j => j.vtotalttcnet) }).ToList();
                        break;
                    case 2:
                        // Weekly buckets keyed by GetWeekNumber. The label joins "Semaine " and
                        // the number with a further space, so week 7 reads "Semaine  7" with two
                        // spaces.
                        mylist1 = getjournalproduits.GroupBy(x => GetWeekNumber(x.vdate)).Select(x => new comparatif() { id = x.Key, libelle = string.Format("{0} {1}", "Semaine ", x.Key), valeur1 = x.Where(vv => vv.vdoctype == "Vente").Sum(j => j.vtotalttcnet) }).ToList();
                        mylist2 = getjournalproduits2.GroupBy(x => GetWeekNumber(x.vdate)).Select(x => new comparatif() { id = x.Key, libelle = string.Format("{0} {1}", "Semaine ", x.Key), valeur2 = x.Where(vv => vv.vdoctype == "Vente").Sum(j => j.vtotalttcnet) }).ToList();
                        break;
                    case 3:
                        // Daily buckets keyed by day of month only, so the 5th of every month in
                        // the range adds into one row labelled "05".
                        mylist1 = getjournalproduits.GroupBy(x => x.vdate.Day).Select(x => new comparatif() { id = x.Key, libelle = x.Key.ToString("00"), valeur1 = x.Where(vv => vv.vdoctype == "Vente").Sum(j => j.vtotalttcnet) }).ToList();
                        mylist2 = getjournalproduits2.GroupBy(x => x.vdate.Day).Select(x => new comparatif() { id = x.Key, libelle = x.Key.ToString("00"), valeur2 = x.Where(vv => vv.vdoctype == "Vente").Sum(j => j.vtotalttcnet) }).ToList();
                        break;

                }

                // Keys are already unique within each list, as they come from GroupBy. The union
                // of both key lists below lets a bucket found in only one range still get a row.
                List<int> sousfamillesepare1 = mylist1.Select(x => x.id).ToList().Distinct().ToList();
                List<int> sousfamillesepare2 = mylist2.Select(x => x.id).ToList().Distinct().ToList();

                // A full outer join built from two left joins over the union of keys. Example:
                // range 1 has months 1 and 2, range 2 has months 2 and 3; keys 1, 2, 3 give rows
                // (v1, 0), (v1, v2), (0, v2). Every key comes from one of the lists, so at least
                // one side is non-null and the label comes from range 1 when present, else range
                // 2.
                mylistfinal = (from l in sousfamillesepare1.Concat(sousfamillesepare2).Distinct().ToList()
                               join det1 in mylist1
        on l equals det1.id into det1
                               from vente1 in det1.DefaultIfEmpty()
                               join det2 in mylist2
              on l equals det2.id into det2
                               from vente2 in det2.DefaultIfEmpty()
                               select new comparatif
                               {
                                   id = l,
                                   libelle = vente1 != null ? vente1.libelle : vente2.libelle,
                                   valeur1 = vente1 != null ? vente1.valeur1 : 0,
                                   valeur2 = vente2 != null ? vente2.valeur2 : 0,
                                   
                               }).ToList();

                // vvariation is range 2 minus range 1. pvariation is that change as a percentage
                // of range 1: going from 100 to 300 gives 200 and 200%. When range 1 is 0, the
                // expression divides the change by 100 and multiplies back, so 0 to 300 gives 300
                // as the percentage.
                mylistfinal = mylistfinal.Select(x => new comparatif()
                {
                    id = x.id,
                    libelle = x.libelle,
                    valeur1 = x.valeur1,
                    valeur2 = x.valeur2,
                    vvariation = x.valeur2 - x.valeur1,
                    pvariation = x.valeur1 != 0 ? (x.valeur2 - x.valeur1) / x.valeur1 * 100 : ((x.valeur2 - x.valeur1) / 100) * 100
                }).ToList();

                // Sorting by id puts months, weeks or days in numeric order. The Total row relies
                // on this to take its id from the last row.
                mylistfinal = mylistfinal.OrderBy(x => x.id).ToList();

                // A Total row is added only when there are at least two buckets; a single bucket
                // gets none. Its id is the last id plus one, for example 13 after twelve months,
                // so it stays last after the sort below.
                if (mylistfinal.Count > 1)
                {
                    var maxitems = mylistfinal.LastOrDefault();
                    if (maxitems != null)
                    {
                        // Totals add up the per-bucket values and use the same zero rule for the
                        // percentage: totals of 200 and 800 give a variation of 600 and 300%.
                        var somn1 = mylistfinal.Sum(x => x.valeur1);
                        var somn2 = mylistfinal.Sum(x => x.valeur2);
                        mylistfinal.Add(new comparatif
                        {
                            id = maxitems.id + 1,
                            libelle = "Total",
                            valeur1 = somn1,
                            valeur2 = somn2,
                            vvariation = somn2 - somn1,
                            pvariation = somn1 != 0 ? (somn2 - somn1) / somn1 * 100 : ((somn2 - somn1) / 100) * 100

                        });
                    }

                }

                // Setting Listedets raises PropertyChanged. The grid is also given the collection
                // directly on the next lines.
                Listedets = new ObservableCollection<comparatif>(mylistfinal.OrderBy(x => x.id));
                
                
                pb.UpdateProgress(50);
                gridControl.ItemsSource = Listedets;
                pb.UpdateProgress(60);
                // The first column's header becomes the indicator label, such as "Mois", so it
                // names the bucket type. A grid without a column named "libelle" makes this line
                // throw, and the catch reports it.
                gridControl.Columns["libelle"].Header = strlib;

                Dataventes = new ObservableCollection<DataSeries>();

                // Chart points skip the row labelled "Total", so the chart shows buckets only,
                // while the grid keeps the Total row.
                ObservableCollection<DataPoint> periode1 = new ObservableCollection<DataPoint>(Listedets.Where(x => x.libelle != "Total").Select(x => new DataPoint() { libelle = x.libelle, Value = x.valeur1 }).ToList());
                ObservableCollection<DataPoint> periode2 = new ObservableCollection<DataPoint>(Listedets.Where(x => x.libelle != "Total").Select(x => new DataPoint() { libelle = x.libelle, Value = x.valeur2 }).ToList());
                // Two series, one per range, built from the same bucket labels, so both periods
                // line up on the same argument for each bucket.
                Dataventes = new ObservableCollection<DataSeries>() { new DataSeries() { periodename = "Periode1", Values = periode1 }, new DataSeries() { periodename = "Periode2", Values = periode2 } };
                diagramvente.SeriesItemsSource = Dataventes;
                // The chart becomes visible only on a run that reaches this line without an error.
                chartvente.Visibility = Visibility.Visible;
                pb.UpdateProgress(100);
            }
            catch (Exception err)
            {
                // Failures in the query, casts or grid access are shown as a message. If the
                // failure comes before the grid assignment, the grid keeps what it showed before.
                DXMessageBox.Show(err.Message);
            }
            finally
            {
                // Ensure the dialog is closed in case of an exception
                if (pb != null)
                {
                    // Also runs after the early returns and the tab hand-over. The tab methods
                    // close their own dialog, and closing is then called on whatever pb holds.
                    pb.Close();
                }
            }
        }
        /// <summary>
        /// Returns the twelve month names of the given culture in calendar order, with index 0 for
        /// month 1. A null culture throws inside the try, and the method returns null instead.
        /// </summary>
        public List<string> GetMonthNamesByCulture(CultureInfo culture)
        {
            try
            {
                return new List<string>
            {
                 culture.DateTimeFormat.GetMonthName(1),
                 culture.DateTimeFormat.GetMonthName(2),
                 culture.DateTimeFormat.GetMonthName(3),
                 culture.DateTimeFormat.GetMonthName(4),
                 culture.DateTimeFormat.GetMonthName(5),
                 culture.DateTimeFormat.GetMonthName(6),
                 culture.DateTimeFormat.GetMonthName(7),
                 culture.DateTimeFormat.GetMonthName(8),
                 culture.DateTimeFormat.GetMonthName(9),
                 culture.DateTimeFormat.GetMonthName(10),
                 culture.DateTimeFormat.GetMonthName(11),
                 culture.DateTimeFormat.GetMonthName(12)
            };
            }
            catch (Exception) { }
            return null;
        }
        /// <summary>
        /// Purchase counterpart of the sales comparison, feeding gridachat and the purchase chart.
        /// The filter lists, supplier rule, bucketing, merge, variation and Total row follow the
        /// same rules as in Afficher.
        /// </summary>
        private void Afficherachat()
        {
            try
            {
                // A missing date only shows "Periode non valide". The run goes on and passes the
                // null bound to the journal function.
                if (datedebut == null || datefin == null)
                {
                    DXMessageBox.Show("Periode non valide");
                }
                if (datedebut2 == null || datefin2 == null)
                {
                    DXMessageBox.Show("Periode non valide");
                }
                // Each call makes a fresh dialog and stores it in the shared pb field, replacing
                // the one from any earlier run.
                pb = new ProgressDialog();
                pb.SetProgressProprity(1, 100, false);
                pb.Show();
                pb.UpdateProgress(10);
                List<int> families = new List<int>();
                List<int> subfamilies = new List<int>();
                List<int> saisons = new List<int>();
                List<int> rayons = new List<int>();
                List<int> sites = new List<int>();
                sites = null;
                families = null;
                subfamilies = null;
                rayons = null;
                saisons = null;
                if (Selectedsites != null)
                {
                    sites = new List<int>();
                    foreach (Model.site si in Selectedsites)
                    {
                        sites.Add(si.siteid);

                    }
                }
                if (Selectedfamilles != null)
                {
                    families = new List<int>();
                    foreach (Model.famille si in Selectedfamilles)
                    {
                        families.Add(si.familleid);

                    }
                }
                if (Selectedsousfamilles != null)
                {
                    subfamilies = new List<int>();
                    foreach (Model.sousfamille si in Selectedsousfamilles)
                    {
                        subfamilies.Add(si.sousfamilleid);

                    }
                }
                if (Selectedsaisons != null)
                {
                    saisons = new List<int>();
                    foreach (Model.category4 si in Selectedsaisons)
                    {
                        saisons.Add(si.category4id);

                    }
                }
                if (Selectedrayons != null)
                {
                    rayons = new List<int>();
                    foreach (Model.category si in Selectedrayons)
                    {
                        rayons.Add(si.categoryid);

                    }
                }

                bool vv = false;
                if (Myfournisseurid != null && Myfournisseurid > 0)
                {
                    vv = true;
                }
                DateTime? begin = null;
                if (datedebut == null)
                {
                    begin = null;
                }
                else
                {
                    begin = datedebut.Value;
                }
                DateTime? end = null;
                if (datefin == null)
                {
                    end = null;
                }
                else
                {
                    end = datefin.Value;
                }
                DateTime? begin2 = null;
                if (datedebut2 == null)
                {
                    begin2 = null;
                }
                else
                {
                    begin2 = datedebut2.Value;
                }
                DateTime? end2 = null;
                if (datefin2 == null)
                {
                    end2 = null;
                }
                else
                {
                    end2 = datefin2.Value;
                }
                pb.UpdateProgress(20);
                long? clientid = null;
                long? commercialid = null;
                long? fournisseurid = null;
                if (vv == false)
                {
                    fournisseurid = null;
                }
                else
                {
                    fournisseurid = Myfournisseurid;
                }
                List<int> altores = new List<int>();
                altores = null;

                // Same journal function as the sales tab, with the first two flags after the date
                // range in the other order, and the client and commercial id arguments in the
                // other order. Both ids are null, so their order has no effect here.
                List<Model.getjournalproduit> getjournalproduits = mycontext.getjournalproduit.FromSql($"select  vdetid, vtypeid, vfamilleid, vsousfamilleid , vproduitid , vsiteid , vtierid , vproduitcode , vproduitlibelle , vdate, vdocid , vpiecetype , vdoctype , vcommercial , vdescription , vdoclibelle , vtiers , vdocnumero , vqteentree,vqtesortie,vqtediff , vqtetrans , vht , vttc , vtotalht,vremise,vtotalhtnet,vtva,vtaxe1,vtaxe2,vtotalttc,vtotalttcnet,vfamille,vsousfamille,vtaille ,vcouleur,vdocorigin,vsitelibelle,vcategoryid,vcategory4id,vcategorylibelle,vcategory4libelle,vreference,vsiterecepteurid,vsiterecepteurlibelle,vfrsid,vfrslibelle,vtotalcoutht,vtotalcoutttc from getjournalproduit({commercialid},{clientid},{fournisseurid},{begin},{end},{false},{true},{false},{true},{sites},{families},{subfamilies},{altores},{true},{mydbinit.ignoreticket},{true},{rayons},{saisons},{mydbinit.isproduction},{mydbinit.ignorecfacture},{mydbinit.ischiffrage})").AsNoTracking().ToList();
                List<Model.getjournalproduit> getjournalproduits2 = mycontext.getjournalproduit.FromSql($"select  vdetid, vtypeid, vfamilleid, vsousfamilleid , vproduitid , vsiteid , vtierid , vproduitcode , vproduitlibelle , vdate, vdocid , vpiecetype , vdoctype , vcommercial , vdescription , vdoclibelle , vtiers , vdocnumero , vqteentree,vqtesortie,vqtediff , vqtetrans , vht , vttc , vtotalht,vremise,vtotalhtnet,vtva,vtaxe1,vtaxe2,vtotalttc,vtotalttcnet,vfamille,vsousfamille,vtaille ,vcouleur,vdocorigin,vsitelibelle,vcategoryid,vcategory4id,vcategorylibelle,vcategory4libelle,vreference,vsiterecepteurid,vsiterecepteurlibelle,vfrsid,vfrslibelle,vtotalcoutht,vtotalcoutttc from getjournalproduit({commercialid},{clientid},{fournisseurid},{begin2},{end2},{false},{true},{false},{true},{sites},{families},{subfamilies},{altores},{true},{mydbinit.ignoreticket},{true},{rayons},{saisons},{mydbinit.isproduction},{mydbinit.ignorecfacture},{mydbinit.ischiffrage})").AsNoTracking().ToList();
                pb.UpdateProgress(30);

                List<comparatif> mylist1 = new List<comparatif>();
                List<comparatif> mylist2 = new List<comparatif>();
                List<comparatif> mylistfinal = new List<comparatif>();
                // Same combo reading as in Afficher: null falls back to monthly buckets and the
                // label "Libelle".
                int sel1 = comboindicateur.EditValue != null ? (comboindicateur.EditValue as indicateurstat).id : 1;
                string strlib= comboindicateur.EditValue != null ? (comboindicateur.EditValue as indicateurstat).libelle : "Libelle";
                indicateurlib = strlib;
                pb.UpdateProgress(40);
                if (sel1 < 1)
                {
                    sel1 = 1;
                }
                switch (sel1)
                {
                    case 1:
                        // Monthly purchase buckets. Only rows whose vdoctype is "Achat" are
                        // summed, but every returned row still creates its month's group.
                        mylist1 = getjournalproduits.GroupBy(x => x.vdate.Month).Select(x => new comparatif() { id = x.Key, libelle = ConvertisseurNombreEnLettre.ToUpperFirstLetter(x.FirstOrDefault().vdate.ToString("MMMM")), valeur1 = x.Where(vv => vv.vdoctype == "Achat").Sum(j => j.vtotalttcnet) }).ToList();
                        mylist2 = getjournalproduits2.GroupBy(x => x.vdate.Month).Select(x => new comparatif() { id = x.Key, libelle = ConvertisseurNombreEnLettre.ToUpperFirstLetter(x.FirstOrDefault().vdate.ToString("MMMM")), valeur2 = x.Where(vv => vv.vdoctype == "Achat").Sum(j => j.vtotalttcnet) }).ToList();
                        break;
                    case 2:
                        // Week keys from GetWeekNumber, labelled "Semaine " plus a space and the
                        // number.
                        mylist1 = getjournalproduits.GroupBy(x => GetWeekNumber(x.vdate)).Select(x => new comparatif() { id = x.Key, libelle = string.Format("{0} {1}", "Semaine ", x.Key), valeur1 = x.Where(vv => vv.vdoctype == "Achat").Sum(j => j.vtotalttcnet) }).ToList();
                        mylist2 = getjournalproduits2.GroupBy(x => GetWeekNumber(x.vdate)).Select(x => new comparatif() { id = x.Key, libelle = string.Format("{0} {1}", "Semaine ", x.Key), valeur2 = x.Where(vv => vv.vdoctype == "Achat").Sum(j => j.vtotalttcnet) }).ToList();
                        break;
                    case 3:
                        // Day-of-month keys, so the same day in different months of the range
                        // shares one row.
                        mylist1 = getjournalproduits.GroupBy(x => x.vdate.Day).Select(x => new comparatif() { id = x.Key, libelle = x.Key.ToString("00"), valeur1 = x.Where(vv => vv.vdoctype == "Achat").Sum(j => j.vtotalttcnet) }).ToList();
                        mylist2 = getjournalproduits2.GroupBy(x => x.vdate.Day).Select(x => new comparatif() { id = x.Key, libelle = x.Key.ToString("00"), valeur2 = x.Where(vv => vv.vdoctype == "Achat").Sum(j => j.vtotalttcnet) }).ToList();
                        break;

                }

                List<int> sousfamillesepare1 = mylist1.Select(x => x.id).ToList().Distinct().ToList();
                List<int> sousfamillesepare2 = mylist2.Select(x => x.id).ToList().Distinct().ToList();

                // Same outer merge as in Afficher: a bucket seen only in range 2 gets valeur1 0
                // and takes its label from range 2.
                mylistfinal = (from l in sousfamillesepare1.Concat(sousfamillesepare2).Distinct().ToList()
                               join det1 in mylist1
        on l equals det1.id into det1
                               from Achat1 in det1.DefaultIfEmpty()
                               join det2 in mylist2
              on l equals det2.id into det2
                               from Achat2 in det2.DefaultIfEmpty()
                               select new comparatif
                               {
                                   id = l,
                                   libelle = Achat1 != null ? Achat1.libelle : Achat2.libelle,
                                   valeur1 = Achat1 != null ? Achat1.valeur1 : 0,
                                   valeur2 = Achat2 != null ? Achat2.valeur2 : 0,
                               }).ToList();

                // Same variation rules: with range 1 at 0, the percentage equals the raw change.
                mylistfinal = mylistfinal.Select(x => new comparatif()
                {
                    id = x.id,
                    libelle = x.libelle,
                    valeur1 = x.valeur1,
                    valeur2 = x.valeur2,
                    vvariation = x.valeur2 - x.valeur1,
                    pvariation = x.valeur1 != 0 ? (x.valeur2 - x.valeur1) / x.valeur1 * 100 : ((x.valeur2 - x.valeur1) / 100) * 100
                }).ToList();
                mylistfinal = mylistfinal.OrderBy(x => x.id).ToList();

                if (mylistfinal.Count > 1)
                {
                    // With weeks 10 to 14 the Total row gets id 15. With daily buckets the highest
                    // Total id is 32.
                    var maxitems = mylistfinal.LastOrDefault();
                    if (maxitems != null)
                    {
                        var somn1 = mylistfinal.Sum(x => x.valeur1);
                        var somn2 = mylistfinal.Sum(x => x.valeur2);
                        mylistfinal.Add(new comparatif
                        {
                            id = maxitems.id + 1,
                            libelle = "Total",
                            valeur1 = somn1,
                            valeur2 = somn2,
                            vvariation = somn2 - somn1,
                            pvariation = somn1 != 0 ? (somn2 - somn1) / somn1 * 100 : ((somn2 - somn1) / 100) * 100
                        });
                    }

                }
                // Sorted again by id, which keeps the Total row last.
                Listedetachats = new ObservableCollection<comparatif>(mylistfinal.OrderBy(x=>x.id));

                pb.UpdateProgress(50);
                gridachat.ItemsSource = Listedetachats;
                pb.UpdateProgress(60);
                // The header of gridachat's libelle column follows the chosen bucket type, like
                // the sales grid.
                gridachat.Columns["libelle"].Header = strlib;
                Dataachats = new ObservableCollection<DataSeries>();

                // Excludes the Total row from both chart series, so the totals appear only in the
                // grid.
                ObservableCollection<DataPoint> periode1 = new ObservableCollection<DataPoint>(Listedetachats.Where(x => x.libelle != "Total").Select(x => new DataPoint() { libelle = x.libelle, Value = x.valeur1 }).ToList());
                ObservableCollection<DataPoint> periode2 = new ObservableCollection<DataPoint>(Listedetachats.Where(x => x.libelle != "Total").Select(x => new DataPoint() { libelle = x.libelle, Value = x.valeur2 }).ToList());
                Dataachats = new ObservableCollection<DataSeries>() { new DataSeries() { periodename = "Periode1", Values = periode1 }, new DataSeries() { periodename = "Periode2", Values = periode2 } };
                diagramachat.SeriesItemsSource = Dataachats;
                chartachat.Visibility = Visibility.Visible;
                pb.UpdateProgress(100);
            }
            catch (Exception emp)
            {
                DXMessageBox.Show(emp.Message);
            }
            finally
            {
                // Ensure the dialog is closed in case of an exception
                if (pb != null)
                {
                    pb.Close();
                }
            }
        }
        /// <summary>
        /// Compares balance entries of type 0 between the two ranges, reading vbalances directly
        /// instead of the journal function, and fills gridencaissement and its chart. A missing
        /// date is reported but does not stop the run.
        /// </summary>
        private void Afficherencaissement()
        {
            try
            {
                if (datedebut == null || datefin == null)
                {
                    DXMessageBox.Show("Periode non valide");
                }
                if (datedebut2 == null || datefin2 == null)
                {
                    DXMessageBox.Show("Periode non valide");
                }
                pb = new ProgressDialog();
                pb.SetProgressProprity(1, 100, false);
                pb.Show();
                pb.UpdateProgress(10);
                // Starts as an empty list rather than null, so the Count test below works whether
                // or not sites are selected.
                List<int> sites = new List<int>();
                if (Selectedsites != null)
                {
                    sites = new List<int>();
                    foreach (Model.site si in Selectedsites)
                    {
                        sites.Add(si.siteid);

                    }
                }

                if (sites.Count != 0)
                {
                    // this. is needed because the local list shadows the sites property. Reading
                    // Count forces that lazy lookup to load from the database if it has not yet
                    // done so; the value is discarded.
                    _ = this.sites.Count;
                }
                pb.UpdateProgress(20);

                // Raw balance rows for range 1 and range 2, each filled by one query and grouped
                // in memory below.
                List<Model.vbalance> line1 = null;
                List<Model.vbalance> line2 = null;

                // Bounds are inclusive. A null bound turns its test into true, so a missing start
                // or end leaves that side open, and with both null every type 0 entry is read.
                // Ordering by echeance changes neither sums nor labels, since every row in a group
                // shares its bucket.
                line1 = mycontext.vbalances.AsNoTracking().Where(x => x.typebalanceid == 0 && (datedebut != null ? x.journee >= datedebut : true) && (datefin != null ? x.journee <= datefin : true)).OrderBy(x => x.echeance).ToList();
                // Same query for the second range. Both lists are fully loaded by ToList before
                // grouping.
                line2 = mycontext.vbalances.AsNoTracking().Where(x => x.typebalanceid == 0 && (datedebut2 != null ? x.journee >= datedebut2 : true) && (datefin2 != null ? x.journee <= datefin2 : true)).OrderBy(x => x.echeance).ToList();


                pb.UpdateProgress(30);
                List<comparatif> mylist1 = new List<comparatif>();
                List<comparatif> mylist2 = new List<comparatif>();
                List<comparatif> mylistfinal = new List<comparatif>();
                // Read again in each method, so switching the combo only takes effect on the next
                // run.
                int sel1 = comboindicateur.EditValue != null ? (comboindicateur.EditValue as indicateurstat).id : 1;
                string strlib= comboindicateur.EditValue != null ? (comboindicateur.EditValue as indicateurstat).libelle : "Libelle";
                indicateurlib = strlib;
                pb.UpdateProgress(40);
                if (sel1 < 1)
                {
                    sel1 = 1;
                }
                switch (sel1)
                {
                    case 1:
                        // Sums montant with no document-type filter, because the query already
                        // restricts typebalanceid. Keys are month numbers only, as in the sales
                        // tab.
                        mylist1 = line1.GroupBy(x => x.journee.Month).Select(x => new comparatif() { id = x.Key, libelle = ConvertisseurNombreEnLettre.ToUpperFirstLetter(x.FirstOrDefault().journee.ToString("MMMM")), valeur1 = x.Sum(j => j.montant) }).ToList();
                        mylist2 = line2.GroupBy(x => x.journee.Month).Select(x => new comparatif() { id = x.Key, libelle = ConvertisseurNombreEnLettre.ToUpperFirstLetter(x.FirstOrDefault().journee.ToString("MMMM")), valeur2 = x.Sum(j => j.montant) }).ToList();
                        break;
                    case 2:
                        // Weekly keys from the current culture's calendar. Rows with the same week
                        // number in different years add into one row.
                        mylist1 = line1.GroupBy(x => GetWeekNumber(x.journee)).Select(x => new comparatif() { id = x.Key, libelle = string.Format("{0} {1}", "Semaine ", x.Key), valeur1 = x.Sum(j => j.montant) }).ToList();
                        mylist2 = line2.GroupBy(x => GetWeekNumber(x.journee)).Select(x => new comparatif() { id = x.Key, libelle = string.Format("{0} {1}", "Semaine ", x.Key), valeur2 = x.Sum(j => j.montant) }).ToList();
                        break;
                    case 3:
                        // Day-of-month keys: the 31st only appears for ranges that contain such a
                        // day.
                        mylist1 = line1.GroupBy(x => x.journee.Day).Select(x => new comparatif() { id = x.Key, libelle = x.Key.ToString("00"), valeur1 = x.Sum(j => j.montant) }).ToList();
                        mylist2 = line2.GroupBy(x => x.journee.Day).Select(x => new comparatif() { id = x.Key, libelle = x.Key.ToString("00"), valeur2 = x.Sum(j => j.montant) }).ToList();
                        break;

                }

                List<int> sousfamillesepare1 = mylist1.Select(x => x.id).ToList().Distinct().ToList();
                List<int> sousfamillesepare2 = mylist2.Select(x => x.id).ToList().Distinct().ToList();


                // Outer merge over the union of both key lists. A bucket missing from one range
                // shows 0 on that side.
                mylistfinal = (from l in sousfamillesepare1.Concat(sousfamillesepare2).Distinct().ToList()
                               join det1 in mylist1
        on l equals det1.id into det1
                               from encaissement1 in det1.DefaultIfEmpty()
                               join det2 in mylist2
              on l equals det2.id into det2
                               from encaissement2 in det2.DefaultIfEmpty()
                               select new comparatif
                               {
                                   id = l,
                                   libelle = encaissement1 != null ? encaissement1.libelle : encaissement2.libelle,
                                   valeur1 = encaissement1 != null ? encaissement1.valeur1 : 0,
                                   valeur2 = encaissement2 != null ? encaissement2.valeur2 : 0,
                               }).ToList();
                // Worked case: 100 in range 1 and 300 in range 2 give a variation of 200 and 200%.
                mylistfinal = mylistfinal.Select(x => new comparatif()
                {
                    id = x.id,
                    libelle = x.libelle,
                    valeur1 = x.valeur1,
                    valeur2 = x.valeur2,
                    vvariation = x.valeur2 - x.valeur1,
                    pvariation = x.valeur1 != 0 ? (x.valeur2 - x.valeur1) / x.valeur1 * 100 : ((x.valeur2 - x.valeur1) / 100) * 100
                }).ToList();
                mylistfinal = mylistfinal.OrderBy(x => x.id).ToList();

                // No Total row for a single bucket. Otherwise the Total row's id is one past the
                // highest bucket id.
                if (mylistfinal.Count > 1)
                {
                    var maxitems = mylistfinal.LastOrDefault();
                    if (maxitems != null)
                    {
                        var somn1 = mylistfinal.Sum(x => x.valeur1);
                        var somn2 = mylistfinal.Sum(x => x.valeur2);
                        mylistfinal.Add(new comparatif
                        {
                            id = maxitems.id + 1,
                            libelle = "Total",
                            valeur1 = somn1,
                            valeur2 = somn2,
                            vvariation = somn2 - somn1,
                            pvariation = somn1 != 0 ? (somn2 - somn1) / somn1 * 100 : ((somn2 - somn1) / 100) * 100
                        });
                    }

                }

                // The ordered copy becomes the bound list; its setter raises PropertyChanged.
                Listedetencaissements = new ObservableCollection<comparatif>(mylistfinal.OrderBy(x => x.id));


                pb.UpdateProgress(50);
                gridencaissement.ItemsSource = Listedetencaissements;
                pb.UpdateProgress(60);
                // Fails, and is reported by the catch, if gridencaissement has no column named
                // libelle.
                gridencaissement.Columns["libelle"].Header = strlib;
                Dataencaissements = new ObservableCollection<DataSeries>();
                // The chart receives bucket rows only; the Total row is filtered out by its label.
                ObservableCollection<DataPoint> periode1 = new ObservableCollection<DataPoint>(Listedetencaissements.Where(x => x.libelle != "Total").Select(x => new DataPoint() { libelle = x.libelle, Value = x.valeur1 }).ToList());
                ObservableCollection<DataPoint> periode2 = new ObservableCollection<DataPoint>(Listedetencaissements.Where(x => x.libelle != "Total").Select(x => new DataPoint() { libelle = x.libelle, Value = x.valeur2 }).ToList());
                Dataencaissements = new ObservableCollection<DataSeries>() { new DataSeries() { periodename = "Periode1", Values = periode1 }, new DataSeries() { periodename = "Periode2", Values = periode2 } };
                diagramencaissement.SeriesItemsSource = Dataencaissements;
                chartencaissement.Visibility = Visibility.Visible;
                pb.UpdateProgress(100);
            }
            catch (Exception emp)
            {
                DXMessageBox.Show(emp.Message);
            }
            finally
            {
                // Ensure the dialog is closed in case of an exception
                if (pb != null)
                {
                    pb.Close();
                }
            }
        }
        /// <summary>
        /// Same comparison as for balance type 0, but for entries with typebalanceid 1, filling
        /// griddecaissement and its chart.
        /// </summary>
        private void Afficherdecaissement()
        {
            try
            {
                // As in the other balance methods, the warning does not stop the run; the null
                // bound then leaves that side of the date filter open.
                if (datedebut == null || datefin == null)
                {
                    DXMessageBox.Show("Periode non valide");
                }
                if (datedebut2 == null || datefin2 == null)
                {
                    DXMessageBox.Show("Periode non valide");
                }
                pb = new ProgressDialog();
                pb.SetProgressProprity(1, 100, false);
                pb.Show();
                pb.UpdateProgress(10);
                List<int> sites = new List<int>();
                if (Selectedsites != null)
                {
                    sites = new List<int>();
                    foreach (Model.site si in Selectedsites)
                    {
                        sites.Add(si.siteid);

                    }
                }

                if (sites.Count != 0)
                {
                    _ = this.sites.Count;
                }
                pb.UpdateProgress(20);

                List<Model.vbalance> line1 = null;
                List<Model.vbalance> line2 = null;

                // typebalanceid 1 is the only difference from the type 0 queries; the bounds are
                // inclusive and open-ended in the same way.
                line1 = mycontext.vbalances.AsNoTracking().Where(x => x.typebalanceid == 1 && (datedebut != null ? x.journee >= datedebut : true) && (datefin != null ? x.journee <= datefin : true)).OrderBy(x => x.echeance).ToList();
                line2 = mycontext.vbalances.AsNoTracking().Where(x => x.typebalanceid == 1 && (datedebut2 != null ? x.journee >= datedebut2 : true) && (datefin2 != null ? x.journee <= datefin2 : true)).OrderBy(x => x.echeance).ToList();


                pb.UpdateProgress(30);
                List<comparatif> mylist1 = new List<comparatif>();
                List<comparatif> mylist2 = new List<comparatif>();
                List<comparatif> mylistfinal = new List<comparatif>();
                int sel1 = comboindicateur.EditValue != null ? (comboindicateur.EditValue as indicateurstat).id : 1;
                string strlib= comboindicateur.EditValue != null ? (comboindicateur.EditValue as indicateurstat).libelle : "Libelle";
                indicateurlib = strlib;
                pb.UpdateProgress(40);
                if (sel1 < 1)
                {
                    sel1 = 1;
                }
                switch (sel1)
                {
                    case 1:
                        // Month buckets summing montant. The label comes from the first row's
                        // journee, which shares its month with the whole group.
                        mylist1 = line1.GroupBy(x => x.journee.Month).Select(x => new comparatif() { id = x.Key, libelle = ConvertisseurNombreEnLettre.ToUpperFirstLetter(x.FirstOrDefault().journee.ToString("MMMM")), valeur1 = x.Sum(j => j.montant) }).ToList();
                        mylist2 = line2.GroupBy(x => x.journee.Month).Select(x => new comparatif() { id = x.Key, libelle = ConvertisseurNombreEnLettre.ToUpperFirstLetter(x.FirstOrDefault().journee.ToString("MMMM")), valeur2 = x.Sum(j => j.montant) }).ToList();
                        break;
                    case 2:
                        mylist1 = line1.GroupBy(x => GetWeekNumber(x.journee)).Select(x => new comparatif() { id = x.Key, libelle = string.Format("{0} {1}", "Semaine ", x.Key), valeur1 = x.Sum(j => j.montant) }).ToList();
                        mylist2 = line2.GroupBy(x => GetWeekNumber(x.journee)).Select(x => new comparatif() { id = x.Key, libelle = string.Format("{0} {1}", "Semaine ", x.Key), valeur2 = x.Sum(j => j.montant) }).ToList();
                        break;
                    case 3:
                        mylist1 = line1.GroupBy(x => x.journee.Day).Select(x => new comparatif() { id = x.Key, libelle = x.Key.ToString("00"), valeur1 = x.Sum(j => j.montant) }).ToList();
                        mylist2 = line2.GroupBy(x => x.journee.Day).Select(x => new comparatif() { id = x.Key, libelle = x.Key.ToString("00"), valeur2 = x.Sum(j => j.montant) }).ToList();
                        break;

                }

                List<int> sousfamillesepare1 = mylist1.Select(x => x.id).ToList().Distinct().ToList();
                List<int> sousfamillesepare2 = mylist2.Select(x => x.id).ToList().Distinct().ToList();


                // Same outer merge: the label comes from range 1 when it has the key, else from
                // range 2.
                mylistfinal = (from l in sousfamillesepare1.Concat(sousfamillesepare2).Distinct().ToList()
                               join det1 in mylist1
        on l equals det1.id into det1
                               from decaissement1 in det1.DefaultIfEmpty()
                               join det2 in mylist2
              on l equals det2.id into det2
                               from decaissement2 in det2.DefaultIfEmpty()
                               select new comparatif
                               {
                                   id = l,
                                   libelle = decaissement1 != null ? decaissement1.libelle : decaissement2.libelle,
                                   valeur1 = decaissement1 != null ? decaissement1.valeur1 : 0,
                                   valeur2 = decaissement2 != null ? decaissement2.valeur2 : 0,
                               }).ToList();
                // Same variation rules. The order of properties in this initialiser does not
                // matter, since both values read only x.
                mylistfinal = mylistfinal.Select(x => new comparatif()
                {
                    id = x.id,
                    libelle = x.libelle,
                    valeur1 = x.valeur1,
                    valeur2 = x.valeur2,
                    pvariation = x.valeur1 != 0 ? (x.valeur2 - x.valeur1) / x.valeur1 * 100 : ((x.valeur2 - x.valeur1) / 100) * 100,
                    vvariation = x.valeur2 - x.valeur1,
                }).ToList();
                mylistfinal = mylistfinal.OrderBy(x => x.id).ToList();

                // Total row rule as in the other tabs: at least two buckets, id one past the last.
                if (mylistfinal.Count > 1)
                {
                    var maxitems = mylistfinal.LastOrDefault();
                    if (maxitems != null)
                    {
                        var somn1 = mylistfinal.Sum(x => x.valeur1);
                        var somn2 = mylistfinal.Sum(x => x.valeur2);
                        mylistfinal.Add(new comparatif
                        {
                            id = maxitems.id + 1,
                            libelle = "Total",
                            valeur1 = somn1,
                            valeur2 = somn2,
                            pvariation = somn1 != 0 ? (somn2 - somn1) / somn1 * 100 : ((somn2 - somn1) / 100) * 100,
                            vvariation=somn2-somn1,

                        });
                    }

                }

                // Replaces the list as a whole and raises PropertyChanged.
                Listedetdecaissements = new ObservableCollection<comparatif>(mylistfinal.OrderBy(x => x.id));


                pb.UpdateProgress(50);
                griddecaissement.ItemsSource = Listedetdecaissements;
                pb.UpdateProgress(60);
                griddecaissement.Columns["libelle"].Header = strlib;
                Dataventes = new ObservableCollection<DataSeries>();
                ObservableCollection<DataPoint> periode1 = new ObservableCollection<DataPoint>(Listedetdecaissements.Where(x => x.libelle != "Total").Select(x => new DataPoint() { libelle = x.libelle, Value = x.valeur1 }).ToList());
                ObservableCollection<DataPoint> periode2 = new ObservableCollection<DataPoint>(Listedetdecaissements.Where(x => x.libelle != "Total").Select(x => new DataPoint() { libelle = x.libelle, Value = x.valeur2 }).ToList());
                Datadecaissements = new ObservableCollection<DataSeries>() { new DataSeries() { periodename = "Periode1", Values = periode1 }, new DataSeries() { periodename = "Periode2", Values = periode2 } };
                // The diagram receives the two-series collection directly; the chart is shown on
                // the next line.
                diagramdecaissement.SeriesItemsSource = Datadecaissements;
                chartdecaissement.Visibility = Visibility.Visible;
                pb.UpdateProgress(100);
            }
            catch (Exception emp)
            {
                DXMessageBox.Show(emp.Message);
            }
            finally
            {
                // Ensure the dialog is closed in case of an exception
                if (pb != null)
                {
                    pb.Close();
                }
            }
        }
        /// <summary>
        /// Same comparison as the other balance tabs, for entries with typebalanceid 2, filling
        /// griddepense and its chart.
        /// </summary>
        private void Afficherdepense()
        {
            try
            {
                // A missing date only warns; the query below treats a null bound as no limit on
                // that side.
                if (datedebut == null || datefin == null)
                {
                    DXMessageBox.Show("Periode non valide");
                }
                if (datedebut2 == null || datefin2 == null)
                {
                    DXMessageBox.Show("Periode non valide");
                }
                pb = new ProgressDialog();
                pb.SetProgressProprity(1, 100, false);
                pb.Show();
                pb.UpdateProgress(10);
                List<int> sites = new List<int>();
                if (Selectedsites != null)
                {
                    sites = new List<int>();
                    foreach (Model.site si in Selectedsites)
                    {
                        sites.Add(si.siteid);

                    }
                }

                if (sites.Count != 0)
                {
                    _ = this.sites.Count;
                }
                pb.UpdateProgress(20);

                List<Model.vbalance> line1 = null;
                List<Model.vbalance> line2 = null;

                // typebalanceid 2 selects the entries for this tab; the inclusive bounds match the
                // other balance queries.
                line1 = mycontext.vbalances.AsNoTracking().Where(x => x.typebalanceid == 2 && (datedebut != null ? x.journee >= datedebut : true) && (datefin != null ? x.journee <= datefin : true)).OrderBy(x => x.echeance).ToList();
                line2 = mycontext.vbalances.AsNoTracking().Where(x => x.typebalanceid == 2 && (datedebut2 != null ? x.journee >= datedebut2 : true) && (datefin2 != null ? x.journee <= datefin2 : true)).OrderBy(x => x.echeance).ToList();


                pb.UpdateProgress(30);
                List<comparatif> mylist1 = new List<comparatif>();
                List<comparatif> mylist2 = new List<comparatif>();
                List<comparatif> mylistfinal = new List<comparatif>();
                int sel1 = comboindicateur.EditValue != null ? (comboindicateur.EditValue as indicateurstat).id : 1;
                string strlib= comboindicateur.EditValue != null ? (comboindicateur.EditValue as indicateurstat).libelle : "Libelle";
                indicateurlib = strlib;
                pb.UpdateProgress(40);
                if (sel1 < 1)
                {
                    sel1 = 1;
                }
                switch (sel1)
                {
                    case 1:
                        // Month buckets keyed by month number alone, summing montant per bucket
                        // for each range.
                        mylist1 = line1.GroupBy(x => x.journee.Month).Select(x => new comparatif() { id = x.Key, libelle = ConvertisseurNombreEnLettre.ToUpperFirstLetter(x.FirstOrDefault().journee.ToString("MMMM")), valeur1 = x.Sum(j => j.montant) }).ToList();
                        mylist2 = line2.GroupBy(x => x.journee.Month).Select(x => new comparatif() { id = x.Key, libelle = ConvertisseurNombreEnLettre.ToUpperFirstLetter(x.FirstOrDefault().journee.ToString("MMMM")), valeur2 = x.Sum(j => j.montant) }).ToList();
                        break;
                    case 2:
                        mylist1 = line1.GroupBy(x => GetWeekNumber(x.journee)).Select(x => new comparatif() { id = x.Key, libelle = string.Format("{0} {1}", "Semaine ", x.Key), valeur1 = x.Sum(j => j.montant) }).ToList();
                        mylist2 = line2.GroupBy(x => GetWeekNumber(x.journee)).Select(x => new comparatif() { id = x.Key, libelle = string.Format("{0} {1}", "Semaine ", x.Key), valeur2 = x.Sum(j => j.montant) }).ToList();
                        break;
                    case 3:
                        mylist1 = line1.GroupBy(x => x.journee.Day).Select(x => new comparatif() { id = x.Key, libelle = x.Key.ToString("00"), valeur1 = x.Sum(j => j.montant) }).ToList();
                        mylist2 = line2.GroupBy(x => x.journee.Day).Select(x => new comparatif() { id = x.Key, libelle = x.Key.ToString("00"), valeur2 = x.Sum(j => j.montant) }).ToList();
                        break;

                }

                List<int> sousfamillesepare1 = mylist1.Select(x => x.id).ToList().Distinct().ToList();
                List<int> sousfamillesepare2 = mylist2.Select(x => x.id).ToList().Distinct().ToList();


                // Keys from both ranges are merged, so buckets present in only one range still
                // appear, with 0 on the other side.
                mylistfinal = (from l in sousfamillesepare1.Concat(sousfamillesepare2).Distinct().ToList()
                               join det1 in mylist1
        on l equals det1.id into det1
                               from depense1 in det1.DefaultIfEmpty()
                               join det2 in mylist2
              on l equals det2.id into det2
                               from depense2 in det2.DefaultIfEmpty()
                               select new comparatif
                               {
                                   id = l,
                                   libelle = depense1 != null ? depense1.libelle : depense2.libelle,
                                   valeur1 = depense1 != null ? depense1.valeur1 : 0,
                                   valeur2 = depense2 != null ? depense2.valeur2 : 0,
                               }).ToList();
                // With range 1 at 0 and range 2 at 300, vvariation and pvariation are both 300.
                mylistfinal = mylistfinal.Select(x => new comparatif()
                {
                    id = x.id,
                    libelle = x.libelle,
                    valeur1 = x.valeur1,
                    valeur2 = x.valeur2,
                    vvariation = x.valeur2 - x.valeur1,
                    pvariation = x.valeur1 != 0 ? (x.valeur2 - x.valeur1) / x.valeur1 * 100 : ((x.valeur2 - x.valeur1) / 100) * 100
                }).ToList();
                mylistfinal = mylistfinal.OrderBy(x => x.id).ToList();

                // A Total row is appended only when at least two bucket rows exist.
                if (mylistfinal.Count > 1)
                {
                    var maxitems = mylistfinal.LastOrDefault();
                    if (maxitems != null)
                    {
                        var somn1 = mylistfinal.Sum(x => x.valeur1);
                        var somn2 = mylistfinal.Sum(x => x.valeur2);
                        mylistfinal.Add(new comparatif
                        {
                            id = maxitems.id + 1,
                            libelle = "Total",
                            valeur1 = somn1,
                            valeur2 = somn2,
                            vvariation = somn2 - somn1,
                            pvariation = somn1 != 0 ? (somn2 - somn1) / somn1 * 100 : ((somn2 - somn1) / 100) * 100

                        });
                    }

                }

                // Sorted by id, so buckets appear in numeric order with Total last.
                Listedetdepenses = new ObservableCollection<comparatif>(mylistfinal.OrderBy(x => x.id));


                pb.UpdateProgress(50);
                griddepense.ItemsSource = Listedetdepenses;
                pb.UpdateProgress(60);
                griddepense.Columns["libelle"].Header = strlib;
                Datadepenses = new ObservableCollection<DataSeries>();
                ObservableCollection<DataPoint> periode1 = new ObservableCollection<DataPoint>(Listedetdepenses.Where(x => x.libelle != "Total").Select(x => new DataPoint() { libelle = x.libelle, Value = x.valeur1 }).ToList());
                ObservableCollection<DataPoint> periode2 = new ObservableCollection<DataPoint>(Listedetdepenses.Where(x => x.libelle != "Total").Select(x => new DataPoint() { libelle = x.libelle, Value = x.valeur2 }).ToList());
                // One series per range over the same bucket labels, excluding the Total row.
                Datadepenses = new ObservableCollection<DataSeries>() { new DataSeries() { periodename = "Periode1", Values = periode1 }, new DataSeries() { periodename = "Periode2", Values = periode2 } };
                diagramdepense.SeriesItemsSource = Datadepenses;
                chartdepense.Visibility = Visibility.Visible;
                pb.UpdateProgress(100);
            }
            catch (Exception emp)
            {
                DXMessageBox.Show(emp.Message);
            }
            finally
            {
                // Ensure the dialog is closed in case of an exception
                if (pb != null)
                {
                    pb.Close();
                }
            }
        }

        /// <summary>
        /// Gives each series point the same fixed colour, red 255, green 69, blue 0, for whichever
        /// chart attaches this handler. Errors are swallowed and the point keeps its default
        /// colour.
        /// </summary>
        private void Chartrayon1_CustomDrawSeriesPoint(object sender, DevExpress.Xpf.Charts.CustomDrawSeriesPointEventArgs e)
        {
            try
            {
                e.DrawOptions.Color = Color.FromRgb(255, 69, 0);
            }
            catch (Exception) { }
        }

        private void Chartrayon1_CustomDrawCrosshair(object sender, DevExpress.Xpf.Charts.CustomDrawCrosshairEventArgs e)
        {

        }


        /// <summary>
        /// Returns the week of the year for the current culture's calendar. Weeks start on Monday,
        /// and week 1 is the first week with at least four days in the new year. Days before it
        /// count in the last week of the previous year, so early January days can come back as 52
        /// or 53 and fall into the same bucket as late December.
        /// </summary>
        private int GetWeekNumber(DateTime mydate)
        {
            try
            {
                // Only the calendar comes from the current culture; the week rule and first day
                // are fixed below, so the numbering does not follow the culture's own week
                // settings.
                CultureInfo culture = CultureInfo.CurrentCulture;
                return culture.Calendar.GetWeekOfYear(
                mydate,
                CalendarWeekRule.FirstFourDayWeek,
                DayOfWeek.Monday);

            }
            catch (Exception) { }
            // Reached only if the calendar call throws. Such rows would go into a week-0 bucket
            // labelled "Semaine  0".
            return 0;
        }
    }
}
