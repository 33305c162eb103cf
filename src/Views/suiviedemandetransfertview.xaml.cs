/*
 * A WPF user control that tracks transfer requests between sites and turns selected request lines
 * into transfer slips. Afficher reads the transfer-request detail view through the shared
 * departmentContext and filters it by date range, chosen sites, an optional product and the state
 * picked in comboetat. It then groups the result by sender and receiver site into gridControl2.
 * Selecting summary rows calls remplirdet, which fills gridControl3 with the matching detail
 * lines. bsave_Click writes slips for the selected detail lines inside one transaction on its own
 * context, then reloads the summary. The control is its own DataContext, so XAML binds directly to
 * its properties.
 */
using DevExpress.Mvvm;
using DevExpress.Xpf.Charts;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.ConditionalFormatting;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using static System.Collections.Specialized.BitVector32;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour suiviedemandetransfertview.xaml
    /// </summary>
    public partial class suiviedemandetransfertView : UserControl, INotifyPropertyChanged
    {
        

        /// <summary>
        /// Backing field for mycontext; it stays null until the getter first runs.
        /// </summary>
        departmentContext? _context;
        /// <summary>
        /// Returns the cached context and creates it on the first read, so every query made through
        /// mycontext shares one context until btclose_Click disposes it. Assigning a new context
        /// replaces the cached one and raises the change notice.
        /// </summary>
        public departmentContext mycontext { get => _context ?? (_context = new departmentContext()); set { _context = value; RaisePropertyChanged("mycontext"); } }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the notice only when something has subscribed to PropertyChanged.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public int Modeid { get; set; }
        int Mycodepromoid { get; set; }
        ObservableCollection<fournisseur> _LookUpfournisseurs = new ObservableCollection<fournisseur>();
        /// <summary>
        /// pb is shared by Afficher and remplirdet. pb2 is used only by bsave_Click, so the save's
        /// dialog is kept apart from the one that Afficher opens when it reloads at the end of the
        /// save.
        /// </summary>
        ProgressDialog pb;
        ProgressDialog pb2;
        /// <summary>
        /// Backing fields for the summary grid (gridControl2) and the detail grid (gridControl3).
        /// </summary>
        ObservableCollection<demandetransfertsview> _Listedet2s;
        ObservableCollection<detdemandetransfertsview> _Listedet3s;

        /// <summary>
        /// Makes the control its own binding source and sets a default date range. Any exception
        /// here, including one from InitializeComponent, is swallowed, and the control keeps
        /// whatever state it had reached.
        /// </summary>
        public suiviedemandetransfertView()
        {
            try
            {
                InitializeComponent();
                DataContext = this;



				// Example: if the control opens at 14:30, datedebut is that day at 00:00 and
				// datefin the same day at 23:59:00. The first query therefore covers the current
				// day up to that minute.
				datedebut = DateTime.Now.Date;
				datefin = DateTime.Now.Date.AddHours(23).AddMinutes(59);


			}
			catch (Exception)
            {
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
        /// Lets a conditional-formatting result replace the default cell appearance. Marking the
        /// event handled keeps the grid from applying its own result over it.
        /// </summary>
        private void TableView_CustomCellAppearance(object sender, CustomCellAppearanceEventArgs e)
        {
            try
            {
                e.Result = e.ConditionalValue;
                e.Handled = true;
            }
            catch (Exception )
            {
                throw;
            }
        }

        /// <summary>
        /// Detaches the grid from its collection when it unloads, so the grid no longer holds the
        /// rows.
        /// </summary>
        private void gridControl_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                ((DevExpress.Xpf.Grid.GridControl)sender).ItemsSource = null;
            }
            catch (Exception )
            {
            }
        }
        /// <summary>
        /// Removes this view's menu entry, keyed by the class name, and disposes the shared
        /// context. Errors are ignored so that closing never shows a message.
        /// </summary>
        private void btclose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DevAVDbViewModel.DefaultMenu.RemoveByid(GetType().Name);

                mycontext.Dispose();
            }
            catch (Exception )
            {

            }
        }
        public virtual long? Myfournisseurid { get; set; }
        fournisseur _SelectedFournisseur;
        /// <summary>
        /// The setter skips the change notice when the same reference is assigned again.
        /// </summary>
        public fournisseur SelectedFournisseur
        {
            get => _SelectedFournisseur;
            set
            {
                if (_SelectedFournisseur == value)
                {
                    return;
                }
                _SelectedFournisseur = value;
                RaisePropertyChanged("SelectedFournisseur");
            }
        }


        List<object> selectedsaisons;

        /// <summary>
        /// The selection lists below hold items picked in the filter dialog as plain objects.
        /// remplirdet casts each entry to its entity type, so an entry of another type throws
        /// there, and the detail load then stops silently in its catch.
        /// </summary>
        public List<object> Selectedsaisons
        {
            get => selectedsaisons; set
            {
                if (selectedsaisons != value)
                {
                    selectedsaisons = value;
                    RaisePropertyChanged("Selectedsaisons");
                }
            }
        }
        List<object> selectedremise;

        /// <summary>
        /// remplirdet reads these entries as decimals and keeps only values above 0, so the default
        /// 0 offered by listeremises is dropped.
        /// </summary>
        public List<object> Selectedremises
        {
            get => selectedremise; set
            {
                if (selectedremise != value)
                {
                    selectedremise = value;
                    RaisePropertyChanged("Selectedremises");
                }
            }
        }
        List<object> selectedrayon;

        public List<object> Selectedrayons
        {
            get => selectedrayon; set
            {
                if (selectedrayon != value)
                {
                    selectedrayon = value;
                    RaisePropertyChanged("Selectedrayons");
                }
            }
        }
        List<object> selectedfamilles;

        public List<object> Selectedfamilles
        {
            get => selectedfamilles; set
            {
                if (selectedfamilles != value)
                {
                    selectedfamilles = value;
                    RaisePropertyChanged("Selectedfamilles");
                }
            }
        }
        List<object> selectedsousfamilles;

        public List<object> Selectedsousfamilles
        {
            get => selectedsousfamilles; set
            {
                if (selectedsousfamilles != value)
                {
                    selectedsousfamilles = value;
                    RaisePropertyChanged("Selectedsousfamilles");
                }
            }
        }

        /// <summary>
        /// A null datedebut removes the lower date bound from both queries, and a null datefin
        /// removes the upper bound.
        /// </summary>
        public virtual DateTime? datedebut { get; set; }

        public virtual DateTime? datefin { get; set; }


        /// <summary>
        /// Rebuilds the summary grid and clears the detail grid. obj is a boxed long product id, or
        /// null when called from the buttons. Any other value also yields null, so no product
        /// filter is applied.
        /// </summary>
        private void Afficher(object obj)
        {
            try
            {

                // The dialog is opened before the query and closed after the try block, so it
                // closes on both the success path and the error path.
                pb = new ProgressDialog();
                pb.SetProgressProprity(1, 100, false);
                pb.Show();
                DateTime? vdatedeb = datedebut != null ? datedebut : null;
                DateTime? vdatefin = datefin != null ? datefin : null;
                // Example: with three sites loaded, picking none or all three turns the site
                // filter off. Picking sites 1 and 3 keeps only rows whose siteid is 1 or 3.
                bool issite = true;
                long? vproduitid = obj as long?;
                List<int> distsiteid = new List<int>();
                if (Selectedsites != null)
                {
                    distsiteid = new List<int>();
                    foreach (site item in Selectedsites)
                    {
                        distsiteid.Add(item.siteid);
                    }

                }

                if (distsiteid.Count == 0 || distsiteid.Count == sites.Count)
                {
                    issite = false;
                }
                
                Listedet2s = new ObservableCollection<demandetransfertsview>();

				// Maps the combo index to states: index 0 keeps states 2 or 5, index 1 keeps state
				// 3, and any other index keeps state 4. That last case includes -1, when nothing
				// is selected.
				int modeetat = comboetat.SelectedIndex;

				Listedet2s = new ObservableCollection<demandetransfertsview>(mycontext.detdemandetransfertsviews.Where(x => true
				&& (datedebut.HasValue ? x.date >= vdatedeb : true)
				&& (datefin.HasValue ? x.date <= vdatefin : true)
				&& (issite ? distsiteid.Contains(x.siteid) : true)
				&& (vproduitid.HasValue ? x.produitid == vproduitid : true)
				&& (modeetat == 0 ? ((x.etatdemandetransfertid == 2) || (x.etatdemandetransfertid == 5)) : modeetat == 1 ?  x.etatdemandetransfertid == 3 :x.etatdemandetransfertid == 4 )).GroupBy(x=>new { x.siteid, x.siterecepteurid }).Select(x=>new demandetransfertsview() {siteid=x.Key.siteid ,siterecepteurid=x.Key.siterecepteurid,totalqte=x.Sum(x=>x.qte),site= x.Select(x=>x.site).FirstOrDefault(),siterecepteur= x.Select(x=>x.siterecepteur).FirstOrDefault() }).ToList());
                // Sets the grid source directly, in addition to the property binding.
                gridControl2.ItemsSource = Listedet2s;



				

				pb.UpdateProgress(80);




				pb.UpdateProgress(100);
				// Empties the detail grid because the old summary selection no longer applies. A
				// null call returns before remplirdet creates its own dialog, so pb still points
				// at this method's dialog when it is closed below.
				remplirdet(null,null);
			}
			catch (Exception ex)
            {
                // Query errors are shown to the user instead of being rethrown.
                DXMessageBox.Show(ex.Message);

            }

            if (pb != null)
            {
                pb.Close();
            }

        }

        private void Chartrayon1_CustomDrawSeriesPoint(object sender, CustomDrawSeriesPointEventArgs e)
        {
            try
            {
                // Paints every point of the series with one fixed color, whatever its value.
                e.DrawOptions.Color = Color.FromRgb(255, 69, 0);
            }
            catch (Exception)
            {
            }
        }

        private void Chartrayon1_CustomDrawCrosshair(object sender, CustomDrawCrosshairEventArgs e)
        {

        }
        /// <summary>
        /// Uses the current culture's calendar with weeks starting on Monday, where week 1 is the
        /// first such week holding at least four days of the new year. Early January days before
        /// that week get the previous year's last week number. Returns 0 if the calendar throws.
        /// </summary>
        int GetWeekNumber(DateTime mydate)
        {
            try
            {
              return   System.Globalization.CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(mydate, System.Globalization.CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);

            }
            catch (Exception )
            {
            }
            return 0;
        }


        /// <summary>
        /// The getter creates an empty collection on first read, so bindings see an empty grid
        /// rather than null. The setter always raises the change notice, even for the same
        /// reference.
        /// </summary>
        public ObservableCollection<demandetransfertsview> Listedet2s
        {
            get
            {
                try
                {
           
                    if (_Listedet2s == null)
                    {
                        _Listedet2s = new ObservableCollection<demandetransfertsview>();
                    }
                    return _Listedet2s;
                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {
                _Listedet2s = value;
                RaisePropertyChanged(nameof(Listedet2s));
            }
        }

        public ObservableCollection<detdemandetransfertsview> Listedet3s
        {
            get
            {
                try
                {

                    if (_Listedet3s == null)
                    {
                        _Listedet3s = new ObservableCollection<detdemandetransfertsview>();
                    }
                    return _Listedet3s;
                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {
                _Listedet3s = value;
                RaisePropertyChanged(nameof(Listedet3s));
            }
        }

        #region sousfamille
        ObservableCollection<sousfamille> _sousfamilles;

        /// <summary>
        /// Loaded once from the database without change tracking, then cached. Later database
        /// changes appear only after a new collection is assigned. If the load fails, null is
        /// returned and the field stays null, so the next read tries again.
        /// </summary>
        public ObservableCollection<sousfamille> sousfamilles
        {
            get
            {
                try
                {
                    if (_sousfamilles == null)
                    {
                        _sousfamilles = new ObservableCollection<sousfamille>(mycontext.sousfamilles.AsNoTracking());
                    }
                    return _sousfamilles;
                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {
                _sousfamilles = value;
                RaisePropertyChanged(nameof(sousfamilles));
            }
        }
        #endregion sousfamille



        #region famille
        ObservableCollection<famille> _familles;

        /// <summary>
        /// Same load-once, untracked caching as sousfamilles, over the famille set.
        /// </summary>
        public ObservableCollection<famille> familles
        {
            get
            {
                try
                {
                    if (_familles == null)
                    {
                        _familles = new ObservableCollection<famille>(mycontext.familles.AsNoTracking());
                    }
                    return _familles;
                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {
                _familles = value;
                RaisePropertyChanged(nameof(familles));
            }
        }
        #endregion famille


        #region remise
        ObservableCollection<decimal> _listeremises;

        /// <summary>
        /// Starts with a single 0 entry when nothing has been assigned.
        /// </summary>
        public ObservableCollection<decimal> listeremises
        {
            get
            {
                try
                {
                    if (_listeremises == null)
                    {
                        _listeremises = new ObservableCollection<decimal>() { 0 };
                    }
                    return _listeremises;
                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {
                _listeremises = value;
                RaisePropertyChanged(nameof(listeremises));
            }
        }
        #endregion remise
        #region category4

        ObservableCollection<category4> _saisons;


        /// <summary>
        /// Cached, untracked list of category4 rows that the filter dialog offers as saisons.
        /// </summary>
        public ObservableCollection<category4> saisons
        {
            get
            {
                try
                {
                    if (_saisons == null)
                    {
                        _saisons = new ObservableCollection<category4>(mycontext.categories4.AsNoTracking());
                    }
                    return _saisons;
                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {
                _saisons = value;
                RaisePropertyChanged(nameof(saisons));
            }
        }
        #endregion category4



        #region rayon
        ObservableCollection<category> _rayons;

        /// <summary>
        /// Cached, untracked list of category rows that the filter dialog offers as rayons.
        /// </summary>
        public ObservableCollection<category> rayons
        {
            get
            {
                try
                {
                    if (_rayons == null)
                    {
                        _rayons = new ObservableCollection<category>(mycontext.categories.AsNoTracking());
                    }
                    return _rayons;
                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {
                _rayons = value;
                RaisePropertyChanged(nameof(rayons));
            }
        }
        #endregion rayon
        #region fournisseur
        /// <summary>
        /// Each read builds a new collection from fournisseur.GetfournisseurInfo over the supplier
        /// set. An assigned value is stored in _LookUpfournisseurs and raises the notice.
        /// </summary>
        public ObservableCollection<fournisseur> LookUpfournisseurs
        {
            get
            {
                try
                {
                    return new ObservableCollection<fournisseur>(fournisseur.GetfournisseurInfo(mycontext.fournisseurs));

                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {
                _LookUpfournisseurs = value;
                RaisePropertyChanged(nameof(LookUpfournisseurs));
            }
        }
        #endregion fournisseur
        List<object>? selectedsites;
        /// <summary>
        /// Unlike the other selection lists, this setter raises the notice even when the same list
        /// is assigned again. Afficher and remplirdet cast each entry to site.
        /// </summary>
        public List<object> Selectedsites
        {
            get => selectedsites; set
            {
                selectedsites = value;
                RaisePropertyChanged("Selectedsites");
            }
        }
        ObservableCollection<site> _sites;
        /// <summary>
        /// Materialized with ToList and cached. Its Count is compared with the number of picked
        /// sites in Afficher to decide whether site filtering is needed.
        /// </summary>
        public ObservableCollection<site> sites
        {
            get
            {
                try
                {
                    if (_sites == null)
                    {
                        _sites = new ObservableCollection<site>(mycontext.sites.AsNoTracking().ToList());
                    }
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
                RaisePropertyChanged(nameof(sites));
            }
        }
        /// <summary>
        /// Opens the filter dialog with this control as its DataContext, lookup sources filled and
        /// current selections preloaded. The summary is reloaded without a product filter only when
        /// the dialog returns true. A cancelled or closed dialog changes nothing on screen.
        /// </summary>
        private void btnfiltre_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                synthesefilter sfilter = new synthesefilter();
                sfilter.DataContext = this;
                sfilter.lookfournisseur.ItemsSource = LookUpfournisseurs;
                sfilter.Lookfamille.ItemsSource = familles;
                sfilter.Looksousfamille.ItemsSource = sousfamilles;
                sfilter.Lookrayon.ItemsSource = rayons;
                sfilter.Looksaison.ItemsSource = saisons;
                sfilter.lookfournisseur.EditValue = Myfournisseurid;
                sfilter.Lookfamille.EditValue = Selectedfamilles;
                sfilter.Looksousfamille.EditValue = Selectedsousfamilles;
                sfilter.Lookrayon.EditValue = Selectedrayons;
                sfilter.Looksaison.EditValue = Selectedsaisons;
                if (sfilter.ShowDialog() == true)
                {
                    Afficher(null);
                }
            }
            catch (Exception)
            {
            }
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
        /// Reloads the summary with no product filter. Afficher reports its own errors, so this
        /// catch only covers failures outside it.
        /// </summary>
        private void bafficher_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Afficher(null);
            }
            catch (Exception )
            {

             
            }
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
        /// Turns Enter into a move to the next focusable element, like Tab. The key is marked
        /// handled even when nothing has focus.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Next);
                    UIElement focusedElement = Keyboard.FocusedElement as UIElement;

                    if (focusedElement != null)
                    {
                        focusedElement.MoveFocus(request);
                    }

                    e.Handled = true;
                }
            }
            catch (Exception)
            {
            }
        }

        private void txtsearch_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                string rftxt = txtsearch.Text;
                if (!string.IsNullOrEmpty(rftxt))
                {
                    // Runs on every edit of the box. The first product whose reference, barcode2
                    // or produitcode equals the whole text is used. Partial text matches nothing
                    // and leaves the grids as they were.
                    produit rfp = mycontext.produits.AsNoTracking().Where(x => x.reference == rftxt || x.barcode2==rftxt || x.produitcode== rftxt).FirstOrDefault();
                    if (rfp != null)
                    {


                        // A product id is passed when the search text matches a reference,
                        // barcode2 or product code, and Afficher limits the rows to that product.
                        Afficher(rfp.produitid);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

       
        /// <summary>
        /// Fills the detail grid for the summary rows that are selected. lsdata1 and lsdata2 are
        /// parallel lists: entry i of each comes from the same summary row and gives its sender and
        /// receiver site.
        /// </summary>
        private void remplirdet(List<int> lsdata1, List<int> lsdata2)
        {
            try
            {
                // With no pairs to match, the grid is set to an empty collection and the method
                // returns before any progress dialog is created.
                if (lsdata1 == null || !lsdata1.Any() ||  lsdata2 == null || !lsdata2.Any())
                {
                    Listedet3s = new ObservableCollection<detdemandetransfertsview>();
                    gridControl3.ItemsSource = Listedet3s;
                    return;
                }
                pb = new ProgressDialog();
                pb.SetProgressProprity(1, 100, false);
                pb.Show();
                pb.UpdateProgress(10);

                List<int> lsrayon = new List<int>();
                List<int> lssousfamille = new List<int>();
                List<int> lssaison = new List<int>();
                List<int> lsfamille = new List<int>();
                List<int> lssites = new List<int>();
                List<decimal> lsremise = new List<decimal>();

                if (Selectedsites != null)
                {
                    lssites = new List<int>();
                    foreach (site item in Selectedsites)
                    {
                        lssites.Add(item.siteid);
                    }

                }


                if (lssites.Count!=0)
                {
                    int vc = lssites.Count;
                    int vv = sites.Count;
                }

                // The search text is read again here, so detail lines follow the product in
                // txtsearch even when Afficher ran without a product id.
                string rftxt = txtsearch.Text;
                produit rfp = null;
                if (!string.IsNullOrEmpty(rftxt))
                {
                    rfp = mycontext.produits.AsNoTracking().Where(x => x.reference == rftxt || x.barcode2 == rftxt || x.produitcode == rftxt).FirstOrDefault();
                    if (rfp != null)
                    {
                        long rfpproduitid = rfp.produitid;
                    }
                }

				if (Selectedfamilles != null)
                {
                    foreach (famille item in Selectedfamilles)
                    {
                        lsfamille.Add(item.familleid);
                    }

                }
                if (Selectedsousfamilles != null)
                {
                    foreach (sousfamille item in Selectedsousfamilles)
                    {
                        lssousfamille.Add(item.sousfamilleid);
                    }

                }
                if (Selectedsaisons != null)
                {
                    foreach (category4 item in Selectedsaisons)
                    {
                        lssaison.Add(item.category4id);
                    }

                }
                if (Selectedrayons != null)
                {
                    foreach (category item in Selectedrayons)
                    {
                        lsrayon.Add(item.categoryid);
                    }

                }
                if (Selectedremises != null)
                {
                    // The cast to decimal throws if the discount selection holds another type,
                    // which ends the load in the silent catch below.
                    foreach (decimal item in Selectedremises)
                    {
                        if (item > 0)
                        {

                            lsremise.Add(item);
                        }
                    }

                }

                if (lsfamille.Count != 0)
                {
                    int vc = lsfamille.Count;
                    int vv = familles.Count;
                }
                if (lssousfamille.Count != 0)
                {
                    int vc = lssousfamille.Count;
                    int vv = sousfamilles.Count;
                }
                if (lssaison.Count != 0)
                {
                    int vc = lssaison.Count;
                    int vv = saisons.Count;
                }
                if (lsrayon.Count != 0)
                {
                    int vc = lsrayon.Count;
                    int vv = rayons.Count;
                }

                DateTime? vdatedeb = datedebut != null ? datedebut : null;
                DateTime? vdatefin = datefin != null ? datefin : null;

                pb.UpdateProgress(20);



                // Uses the same index-to-state mapping as Afficher, so both grids show the same
                // states.
                int modeetat = comboetat.SelectedIndex;


                pb.UpdateProgress(50);

                 Listedet3s = new ObservableCollection<detdemandetransfertsview>(mycontext.detdemandetransfertsviews.AsNoTracking().Where(x => true
                && (datedebut.HasValue ? x.date >= vdatedeb : true)
                && (datefin.HasValue ? x.date <= vdatefin : true)
                && (modeetat == 0 ? ((x.etatdemandetransfertid == 2) || (x.etatdemandetransfertid == 5)) : modeetat == 1 ? x.etatdemandetransfertid == 3 : x.etatdemandetransfertid == 4)).ToList().Where(x=>lsdata1.Zip(lsdata2).Any(p => p.First == x.siteid && p.Second == x.siterecepteurid) && (rfp == null || x.produitid == rfp.produitid)).ToList());

                gridControl3.ItemsSource = Listedet3s;

            }
            catch (Exception )
            {
            }
            if (pb != null)
            {
                pb.Close();
            }
        }

        private void gridControl2_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {

        }

       

        private void DXTabControl_SelectionChanged(object sender, TabControlSelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Creates transfer slips from the selected detail lines. Each distinct siteid among them
        /// becomes the receiving site of one slip, with the current site as sender. Then the
        /// summary is reloaded.
        /// </summary>
        private void bsave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // An empty selection returns before the button is disabled or a dialog is opened.
                if (gridControl3.SelectedItems == null || gridControl3.SelectedItems.Count == 0)
                {
                    return;
                }
                List<detdemandetransfertsview> ls= new List<detdemandetransfertsview>();
                if (gridControl3.SelectedItems != null && gridControl3.SelectedItems.Count > 0)
                {
                   // Entries that are not detdemandetransfertsview become null in this list.
                   ls = (gridControl3.SelectedItems as ObservableCollection<object>).Select(x => x as detdemandetransfertsview).ToList();
                }
                // The button stays disabled until the finally block, which blocks a second save
                // while this one runs.
                bsave.IsEnabled = false;

				pb2 = new ProgressDialog();
                pb2.SetProgressProprity(1, 100, false);
                pb2.Show();
                pb2.UpdateProgress(10);

                // The sending site of every slip is the current site from mydbinit.
                int mysourceid = mydbinit.mysite.siteid;
                List<int> ls2= ls.Select(x => x.siteid).Distinct().ToList();
                pb2.UpdateProgress(30);
                // A separate context is used so the transaction and the new entities do not touch
                // the shared mycontext. It is disposed when the block ends, on both success and
                // failure.
                using (departmentContext _context = new departmentContext())
                {
                    try
                    {
                        // All slips and lines share one transaction. Any failure rolls back every
                        // slip in this run, and the exception is rethrown.
                        _context.Database.BeginTransaction();
   
                        
                        foreach (int siterecep in ls2)
                        {
  
                            // Header of one slip. Its three dates are all the current time, it
                            // starts in state 2, and its number comes from bontransfert.Getnumber
                            // for the current year and the receiving site.
                            var _bontransfert = _context.bontransferts.Add(new bontransfert() 
                            {
                                siteid = mysourceid,
                                siterecepteurid= siterecep,
                                datedebut=DateTime.Now,
                                datefin= DateTime.Now,
                                bontransfertdate= DateTime.Now,
                                bontransfertnumero= bontransfert.Getnumber(_context.bontransferts,DateTime.Now.Year,siterecep),
                                etatbontransfertid=2
                            });
                            // Saving here makes the database generate bontransfertid, which the
                            // lines added below need before their own save.
                            _context.SaveChanges();
                            // ordre numbers the lines of each slip from 1, in the product order
                            // set by the sort below.
                            int iddet = 1;
                            foreach (detdemandetransfertsview item in ls.Where(x=>x.siteid==siterecep).OrderBy(x => x.produitid).ThenBy(x=>x.produit2id).ToList())
                            {
                                // If the product no longer exists, mp is null and the next line
                                // throws. That rolls back every slip of this run and shows the
                                // message.
                                produit mp = _context.produits.Where(x => x.produitid == item.produitid).FirstOrDefault();
                                decimal puht = mp.ht_vente;
                                decimal puttc = mp.ttc_vente;
                                decimal qte = item.qte;
                                decimal ht = mp.ht_vente;
                                decimal tva = mp.tvavente;
                                decimal taxe1 = mp.dcvente;
                                decimal taxe2 = mp.fodecvente;
                                // Example: ht_vente 10, qte 3, dcvente 1, fodecvente 1, tvavente
                                // 19. This gives totalht 30, vtaxe1 0.3 and vtaxe2 0.3. The VAT
                                // base is 30 × 1.02 = 30.6, so vtva = 30.6 × 0.19 = 5.814 and
                                // totalttc = 30.6 × 1.19 = 36.414.
                                decimal vtaxe1 = ht * qte * (mp.dcvente / 100);
                                decimal vtaxe2 = puht * qte * (mp.fodecvente / 100);
                                decimal vtva = puht * qte * (1 + (mp.dcvente + mp.fodecvente) / 100) * (mp.tvavente / 100);
                                decimal totalht = puht * qte;
                                decimal totalttc = puht * qte * (1 + (mp.dcvente + mp.fodecvente) / 100) * (1 + mp.tvavente / 100);

                                // Lines carry no discount, so the net totals equal the gross
                                // totals. ttc is the catalog ttc_vente price, not a value computed
                                // from the taxes.
                                _context.detbontransferts.Add(new detbontransfert()
                                {
                                    bontransfertid = _bontransfert.Entity.bontransfertid ,
                                    etatbontransfertid =2,
                                    qteenvoi= item.qte,
                                    siteid= mysourceid,
                                    siterecepteurid=item.siteid,
                                    date = _bontransfert.Entity.bontransfertdate,
                                    qte = item.qte,
                                    produitid = item.produitid,
                                    produit2id = item.produit2id,
                                    taxefamilleid = mp.taxefamilleid,
                                    ht = ht,
                                    ttc = puttc,
                                    tva = tva,
                                    taxe1 = taxe1,
                                    taxe2 = taxe2,
                                    vtva = vtva,
                                    vtaxe1 = vtaxe1,
                                    vtaxe2 = vtaxe2,
                                    remise = 0,
                                    totalht = totalht,
                                    totalhtnet = totalht,
                                    totalttc = totalttc,
                                    totalttcnet = totalttc,
                                    ordre = iddet
                                });
                                iddet++;

                            }
                            // Saves this slip's lines before the next receiving site is handled.
                            // Nothing is permanent until the commit below.
                            _context.SaveChanges();

                        }
                        _context.SaveChanges();
                        _context.Database.CommitTransaction();

                    }
                    catch (Exception )
                    {
                        // Rolls back every slip and line added in this run and rethrows, so the
                        // outer catch closes the dialog and shows the error.
                        _context.Database.RollbackTransaction();
                        throw;
                    }
                  
                }
                pb2.UpdateProgress(80);
                if (pb2 != null)
                {
                    pb2.Close();
                }
                // This message is shown only when the transaction above was committed, because
                // that inner catch rethrows the error.
                DXMessageBox.Show("Transferts crées");
                pb2.UpdateProgress(100);
                if (pb2 != null)
                {
                    pb2.Close();
                }
				// Reloads the summary with no product filter, so fulfilled requests drop out when
				// their state no longer matches the combo.
				Afficher(null);
			}
			catch (Exception ex)
            {
                // Error path: the dialog is closed here because the normal close calls above were
                // skipped.
                if (pb2 != null)
                {
                    pb2.Close();
                }
                DXMessageBox.Show(ex.Message);
            }
            finally
            {
                bsave.IsEnabled = true;
            }
        }

        /// <summary>
        /// Builds the sender and receiver lists from the selected summary rows in the same order,
        /// which the pairing in remplirdet relies on.
        /// </summary>
        private void gridControl2_SelectionChanged(object sender, GridSelectionChangedEventArgs e)
        {
            try
            {
                System.Collections.IList selectedItems = gridControl2.SelectedItems;
                if (selectedItems != null)
                {
                    List<demandetransfertsview> lss = new List<demandetransfertsview>();
                    foreach (object item in selectedItems)
                    {
                        if (item != null)
                        {
                            demandetransfertsview _views = item as demandetransfertsview;
                            lss.Add(_views);
                        }
                    }
                    // Example: selected rows 1→4 and 2→5 give lists [1, 2] and [4, 5].
                    remplirdet(lss.Select(x=>x.siteid).ToList(), lss.Select(x => x.siterecepteurid).ToList());
				}
                else
                {
                    remplirdet(null, null);
				}
            }
            catch (Exception)
            {
            }
        }

        private void bdelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Opens the export window for the detail grid. Each visible column is passed as its field
        /// name and header text. A column with a null header throws here, and the error is shown.
        /// </summary>
        private void btexport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                exportinfo _exportinfo = new exportinfo("suiviedemandetransfert");
                GridControl gridcontro = gridControl3;
                List<exportdata> lsexportdata = new List<exportdata>();
                foreach (GridColumn column in TableView3.VisibleColumns)
                {
                    lsexportdata.Add(new exportdata { colonne = column.FieldName, libelle = column.Header.ToString() });
                }
                _exportinfo.gridControl2.ItemsSource = lsexportdata;
                _exportinfo.gridcontrolfinal = gridcontro;
                _exportinfo.Show();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
    }





   
}
