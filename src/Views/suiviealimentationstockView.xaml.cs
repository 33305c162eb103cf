/*
 * Lists the sites that have transfer-request lines toward receiving site id 101 for a period and a
 * status, shows the lines of the sites picked in that list, and turns picked lines into transfer
 * vouchers. Afficher queries the request view for the distinct site ids that match, fills
 * gridControl2 and empties the detail grid through remplirdet(null). Selecting rows in
 * gridControl2 calls remplirdet with those sites, which applies the period, status, search text
 * and filter-dialog criteria again to fill gridControl3. bsave groups the picked detail lines by
 * site and, inside one transaction on a separate context, writes one voucher per site with one
 * line per picked row, then reruns Afficher. The lazily created mycontext is shared by every
 * lookup list and query here and is disposed by the close button.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.TextFormatting;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking.Internal;
using Font = System.Drawing.Font;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using DevExpress.Xpf.Core;
using FastReport.Design;
using DevExpress.Xpf.Charts;
using System.Windows.Media;
using System.Windows.Controls;
using System.Globalization;
using DevExpress.Utils;
using System.ComponentModel.Design;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour suiviealimentationstockView.xaml
    /// </summary>
    public partial class suiviealimentationstockView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Stays null until mycontext is first read; the getter fills it.
        /// </summary>
        departmentContext _context;
        /// <summary>
        /// Creates one departmentContext on first read and returns the same instance afterwards, so
        /// the lookup lists, Afficher, remplirdet and the product search all share it; after
        /// btclose_Click disposes it the field still holds that instance.
        /// </summary>
        public departmentContext mycontext { get
            {
               return this._context ?? (this._context = new departmentContext());
            }
            set
            {
                // Replacing the context does not reload the cached lookup collections (sites,
                // familles and the others), which keep the rows read through the previous context.
                this._context = value;
                RaisePropertyChanged("mycontext");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Notifies the XAML bindings; with no subscriber it does nothing.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        public int Modeid { get; set; }
        int Mycodepromoid { get; set; }
        /// <summary>
        /// Sets DataContext to the control itself so the XAML binds straight to its properties, and
        /// opens the default period on today from 00:00 to 23:59:00; a line stamped 23:59:30 falls
        /// after datefin and is left out by the queries below.
        /// </summary>
        public suiviealimentationstockView()
        {
            // Any exception during construction is caught and discarded, so the control can still
            // be shown without its dates set.
            try
            {
                InitializeComponent();
                DataContext = this;
                datedebut = DateTime.Now.Date;
                datefin = DateTime.Now.Date.AddHours(23).AddMinutes(59);
            }
            catch (Exception ex)
            {

            } 
        }


        void MyPrint(object obj)
        {

        }



        private void Rr_Closed(object sender, EventArgs e)
        {

        }

        private void WindowsFormsHost_ChildChanged(object sender, System.Windows.Forms.Integration.ChildChangedEventArgs e)
        {

        }
        



        private void DXTabControl_SelectionChanged_3(object sender, DevExpress.Xpf.Core.TabControlSelectionChangedEventArgs e)
        {

        }
        private void DXTabControl_SelectionChanged(object sender, DevExpress.Xpf.Core.TabControlSelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Takes the value computed by the grid's conditional formatting as the cell's final
        /// appearance and marks the event handled so the grid keeps that result.
        /// </summary>
        private void TableView_CustomCellAppearance(object sender, DevExpress.Xpf.Grid.CustomCellAppearanceEventArgs e)
        {
            try
            {
                e.Result = e.ConditionalValue;
                e.Handled = true;
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        /// <summary>
        /// Dropping ItemsSource on unload releases the grid's hold on the bound collection.
        /// </summary>
        private void gridControl_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                GridControl grid = (GridControl)sender;
                grid.ItemsSource = null;
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Removes this view's entry from the shared menu by its id string, then disposes the
        /// shared context; errors in either step are ignored.
        /// </summary>
        private void btclose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DevAVDbViewModel.DefaultMenu.RemoveByid("suiviealimentationstockView");
                mycontext.Dispose();
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Supplier filter for remplirdet: when it has a value, only lines whose product has this
        /// fournisseurid are kept; the filter dialog's supplier lookup starts on it.
        /// </summary>
        public virtual long? Myfournisseurid { get; set; }
        Galvalia.Model.fournisseur _SelectedFournisseur;

        /// <summary>
        /// The setter returns early on the same reference, so re-selecting the current supplier
        /// raises no notification.
        /// </summary>
        public Galvalia.Model.fournisseur SelectedFournisseur
        {
            get { return _SelectedFournisseur; }
            set
            {
                if (_SelectedFournisseur == value)
                    return;
                _SelectedFournisseur = value;

                RaisePropertyChanged("SelectedFournisseur");
            }

        }

        /// <summary>
        /// Holds the items picked in the filter dialog's season lookup; remplirdet casts each one
        /// to category4, so only that type may be put here.
        /// </summary>
        List<object> selectedsaisons;
        public List<object> Selectedsaisons
        {
            get { return selectedsaisons; }
            set
            {
                if (selectedsaisons != value)
                {
                    selectedsaisons = value;
                    RaisePropertyChanged("Selectedsaisons");
                }
            }

        }

        /// <summary>
        /// Discount values picked in the filter; remplirdet keeps only those greater than zero.
        /// </summary>
        List<object> selectedremise;
        public List<object> Selectedremises
        {
            get { return selectedremise; }
            set
            {
                if (selectedremise != value)
                {
                    selectedremise = value;
                    RaisePropertyChanged("Selectedremises");
                }
            }

        }
        /// <summary>
        /// Aisle picks from the filter dialog; remplirdet casts each item to category and reads
        /// categoryid.
        /// </summary>
        List<object> selectedrayon;
        public List<object> Selectedrayons
        {
            get { return selectedrayon; }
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
        /// Family picks; remplirdet casts each item to famille and matches it against the product's
        /// familleid.
        /// </summary>
        List<object> selectedfamilles;
        public List<object> Selectedfamilles
        {
            get { return selectedfamilles; }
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
        /// Sub-family picks; remplirdet casts each item to sousfamille and matches it against the
        /// product's sousfamilleid.
        /// </summary>
        List<object> selectedsousfamilles;
        public List<object> Selectedsousfamilles
        {
            get { return selectedsousfamilles; }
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
        /// Period bounds shared by Afficher and remplirdet; a null bound drops that side of the
        /// date test in both queries.
        /// </summary>
        public virtual DateTime? datedebut { get; set; }
        public virtual DateTime? datefin { get; set; }
        /// <summary>
        /// Rebuilds the site list; obj is an optional product id, and anything that is not a long?
        /// becomes null, which means no product filter.
        /// </summary>
        void Afficher(object obj)
        {
            try
            {
                // Afficher keeps its own dialog in pb; remplirdet(null) below returns before it
                // touches pb, so the dialog closed at the end is still this one.
                pb = new ProgressDialog();
                pb.SetProgressProprity(1, 100, false);
                pb.Show();
                // Copies the bounds into locals so the query expression captures fixed values.
                DateTime? vdatedeb = datedebut;
                DateTime? vdatefin = datefin;
                bool issite = true;
                long? vproduitid = obj as long?;
                // Site ids taken from the current site selection; each item is cast to site.
                var distsiteid = new List<int>();
                if (this.Selectedsites != null)
                {
                    distsiteid = new List<int>();
                    foreach (site item in this.Selectedsites)
                    {
                        distsiteid.Add(item.siteid);

                    }
                }
                // The site filter is dropped when nothing is selected or when every site is
                // selected: with 3 of 3 sites picked issite is false and no Contains test is sent,
                // with 2 of 3 it is true and only those two ids pass.
                if (distsiteid.Count == 0 || distsiteid.Count == sites.Count)
                {
                    issite = false;
                }
                Listedet2s = new ObservableCollection<site>();
              
                // Status mode from the combo; it picks which status ids the queries accept.
                int modeetat = this.comboetat.SelectedIndex;
                // Keeps lines toward receiving site 101 with a positive quantity, inside the
                // period, for the picked sites and product, and with status id 2 or 5 when the
                // combo's first entry is chosen, 3 for the second and 4 for any other index
                // including -1 when nothing is chosen; only the distinct sender site ids come
                // back.
                var cc = mycontext.detdemandetransfertsviews.Where(x => x.siterecepteurid == 101 && x.qte > 0 && (datedebut.HasValue ? x.date >= vdatedeb : true) && (datefin.HasValue ? x.date <= vdatefin : true) && (issite ? distsiteid.Contains(x.siteid) : true) && (vproduitid.HasValue ? x.produitid == vproduitid : true) && (modeetat == 0 ? (x.etatdemandetransfertid == 2 || x.etatdemandetransfertid == 5 ) : (modeetat==1 ?  x.etatdemandetransfertid == 3 : x.etatdemandetransfertid == 4 ))).Select(x => x.siteid).Distinct().ToList();

                // All sites are loaded, then filtered in memory to those found by the query.
                var ls = mycontext.sites.AsNoTracking().ToList().Where(x => cc.Any(vv => vv == x.siteid)).ToList();
                Listedet2s = new ObservableCollection<site>(ls);
                // The grid gets the collection directly as well as through the bound property.
                gridControl2.ItemsSource = Listedet2s;
                pb.UpdateProgress(80);
                pb.UpdateProgress(100);
                
                // Empties the detail grid, since its rows belonged to the previous site selection;
                // it fills again when the user picks rows in gridControl2.
                remplirdet(null);
            }
            catch (Exception exp)
            {

                // The error is shown and the progress dialog is still closed by the step after the
                // catch.
                DXMessageBox.Show(exp.Message);
            }

            if (pb != null)
                pb.Close();
        }

        /// <summary>
        /// Every point of the chart is drawn in the same orange-red, whatever its value.
        /// </summary>
        private void Chartrayon1_CustomDrawSeriesPoint(object sender, CustomDrawSeriesPointEventArgs e)
        {
            try
            {
                e.DrawOptions.Color = Color.FromRgb(255, 69, 0);
            }
            catch (Exception ex)
            {

            }
        }

        private void Chartrayon1_CustomDrawCrosshair(object sender, CustomDrawCrosshairEventArgs e)
        {

        }
        /// <summary>
        /// Week numbers start on Monday and week one is the first week with at least four days in
        /// the new year; any exception yields 0.
        /// </summary>
        int GetWeekNumber(DateTime mydate)
        {
            try
            {
                return CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(mydate, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
            }
            catch (Exception ex)
            {

            }
            return 0;
         }
        /// <summary>
        /// Lazily created empty collection so bindings never receive null; the setter replaces it
        /// and notifies.
        /// </summary>
        public ObservableCollection<site> Listedet2s
        {
            get
            {
                try
                {
                    if (_Listedet2s == null)

                        _Listedet2s = new ObservableCollection<site>();

                    return _Listedet2s;
                }
                catch (Exception ex)
                {
                }

                return null;
            }
            set
            {
                _Listedet2s = value;
                RaisePropertyChanged("Listedet2s");
            }
        }
        /// <summary>
        /// Detail lines bound to gridControl3; remplirdet replaces the whole collection on each
        /// refresh.
        /// </summary>
        public ObservableCollection<detdemandetransfertsview> Listedet3s
        {
            get
            {
                try
                {
                    if (_Listedet3s == null)
                        _Listedet3s = new ObservableCollection<detdemandetransfertsview>();

                    return _Listedet3s;
                }
                catch (Exception ex)
                {

                }

                return null;
            }
            set
            {
                _Listedet3s = value;
                RaisePropertyChanged("Listedet3s");
            }
        }
        /// <summary>
        /// Progress dialog used by Afficher and remplirdet; bsave uses pb2 so its own dialog is
        /// kept apart.
        /// </summary>
        ProgressDialog pb;
        ProgressDialog pb2;
        ObservableCollection<site> _Listedet2s;
        ObservableCollection<detdemandetransfertsview> _Listedet3s;
        ObservableCollection<sousfamille> _sousfamilles;
        /// <summary>
        /// Loaded once from the shared context without tracking and then cached; later reads do not
        /// query again.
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
                catch (Exception ex)
                {

                }
                return null;
            }
            set
            {
                _sousfamilles = value;
                RaisePropertyChanged("sousfamilles");
            }
        }
        ObservableCollection<famille> _familles;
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
                catch (Exception ex)
                {

                }
                return null;
            }
            set
            {
                _familles = value;
                RaisePropertyChanged("familles");
            }
        }
        /// <summary>
        /// Starts with a single entry of 0, which remplirdet discards because it keeps only
        /// positive discounts.
        /// </summary>
        ObservableCollection<decimal> _listeremises;
        public ObservableCollection<decimal> listeremises
        {
            get
            {
                try
                {
                    if (_listeremises == null)
                        _listeremises = new ObservableCollection<decimal>() { 0 };

                    return _listeremises;
                }
                catch (Exception ex)
                {

                }
                return null;
            }
            set
            {
                _listeremises = value;
                RaisePropertyChanged("listeremises");
            }
        }
        /// <summary>
        /// Seasons come from the categories4 set, read once without tracking.
        /// </summary>
        ObservableCollection<category4> _saisons;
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
                catch (Exception ex)
                {

                }
                return null;
            }
            set
            {
                _saisons = value;
                RaisePropertyChanged("saisons");
            }
        }
        /// <summary>
        /// Aisles come from the categories set, read once without tracking.
        /// </summary>
        ObservableCollection<category> _rayons;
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
                catch (Exception ex)
                {

                }
                return null;
            }
            set
            {
                _rayons = value;
                RaisePropertyChanged("rayons");
            }
        }
        ObservableCollection<fournisseur> _LookUpfournisseurs = new ObservableCollection<fournisseur>();
        /// <summary>
        /// Each read builds a fresh collection from fournisseur.GetfournisseurInfo over the shared
        /// context, so every read runs the query again.
        /// </summary>
        public ObservableCollection<fournisseur> LookUpfournisseurs
        {
            get
            {
                try
                {

                    return new ObservableCollection<fournisseur>(fournisseur.GetfournisseurInfo(mycontext.fournisseurs));
                }
                catch (Exception ex)
                {

                }

                return null;
            }
            set
            {
                _LookUpfournisseurs = value;
                RaisePropertyChanged("LookUpfournisseurs");
            }
        }
        List<object> selectedsites;
        /// <summary>
        /// Unlike the other selection setters this one notifies on every assignment, even when the
        /// same list is set again.
        /// </summary>
        public List<object> Selectedsites
        {
            get { return selectedsites; }
            set
            {
                selectedsites = value;
                RaisePropertyChanged("Selectedsites");
            }

        }
        ObservableCollection<site> _sites;
        /// <summary>
        /// Cached once; Afficher compares the count of selected sites with this count to decide
        /// whether to filter by site at all.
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
                catch (Exception ex)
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
        /// Opens the filter dialog bound to this control, gives it the lookup lists and the current
        /// picks, and refreshes the site list only when the dialog returns true; false or null
        /// leaves everything as it was.
        /// </summary>
        private void btnfiltre_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                synthesefilter mydata = new synthesefilter() { DataContext = this };
                mydata.lookfournisseur.ItemsSource = LookUpfournisseurs;
                mydata.Lookfamille.ItemsSource = familles;
                mydata.Looksousfamille.ItemsSource = sousfamilles;
                mydata.Lookrayon.ItemsSource = rayons;

                mydata.Looksaison.ItemsSource = saisons;
                mydata.lookfournisseur.EditValue = Myfournisseurid;
                mydata.Lookfamille.EditValue = Selectedfamilles;
                mydata.Looksousfamille.EditValue = Selectedsousfamilles;
                mydata.Lookrayon.EditValue = Selectedrayons;
                mydata.Looksaison.EditValue = Selectedsaisons;
                var res = mydata.ShowDialog();
                if (res == true)
                {

                    Afficher(null);
                }
            }
            catch (Exception ex)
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
        /// Refreshes the site list with no product id; a non-empty search box still narrows the
        /// detail lines through remplirdet.
        /// </summary>
        private void bafficher_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Afficher(null);
            }
            catch (Exception ex)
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
        /// Tab moves focus to the next element and is marked handled so the default Tab handling
        /// does not also run.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Tab)
                {
                    TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Next);
                    // Gets the element with keyboard focus.
                    UIElement elementWithFocus = Keyboard.FocusedElement as UIElement;
                    // Change keyboard focus.
                    if (elementWithFocus != null)
                    {
                        elementWithFocus.MoveFocus(request);
                    }
                    e.Handled = true;
                }
            }catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Looks for the first product whose reference, barcode2 or produitcode equals the text
        /// exactly; empty text or no match leaves the grids unchanged.
        /// </summary>
        private void txtsearch_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                string rftxt = txtsearch.Text;
                if (!String.IsNullOrEmpty(rftxt))
                {
                    var lg=mycontext.produits.AsNoTracking().Where(x => x.reference == rftxt|| x.barcode2 == rftxt || x.produitcode == rftxt).FirstOrDefault();
                  
                    if (lg != null)
                    {
                        // Passes the product id, and Afficher lists only the sites with lines of
                        // that product; the reference text itself is read again inside remplirdet.
                        Afficher(lg.produitid);
                    }
                    
                }
            }
            catch (Exception ex)
            {

            }
        }

       
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Fills the detail grid for the sites picked in gridControl2; null or an empty list only
        /// resets it to an empty collection.
        /// </summary>
        private void remplirdet(List<site> lsdata)
        {
            try
            {

                if (lsdata == null || !lsdata.Any())
                {
                    Listedet3s = new ObservableCollection<detdemandetransfertsview>();
                    gridControl3.ItemsSource = Listedet3s;

                    return;
                }

                pb = new ProgressDialog();
                pb.SetProgressProprity(1, 100, false);
                pb.Show();
                pb.UpdateProgress(10);
                List<int> famidlist = new List<int>();
                List<int> sousfamidlist = new List<int>();
                List<int> saisonidlist = new List<int>();
                List<int> rayonidlist = new List<int>();
                List<int> remiseidlist = new List<int>();
                List<decimal> remiselist = new List<decimal>();
                var distSiteid = new List<int>();
                List<detdemandetransfertsview> detachats;
                long? vproduitid = null;
               
                if (this.Selectedsites != null)
                {
                    distSiteid = new List<int>();
                    foreach (site item in this.Selectedsites)
                    {
                        distSiteid.Add(item.siteid);

                    }
                }
                if (distSiteid.Count != 0)
                {
                    var nbsitesselectionnes = distSiteid.Count;
                    var ss1 = sites.Count();
                   

                }
                // The search text is resolved to a product here too, so a non-empty search box
                // restricts the detail lines even when Afficher ran without a product id.
                string rftxt = txtsearch.Text;
                if (!String.IsNullOrEmpty(rftxt))
                {

                    var produit = mycontext.produits.AsNoTracking().Where(x => x.reference == rftxt || x.barcode2 == rftxt || x.produitcode == rftxt).FirstOrDefault();
                    if (produit != null)
                    {
                        vproduitid = produit.produitid;
                       
                    }
                }



                // Each picked item is cast to its entity type; an item of another type throws, the
                // catch below swallows it and the grid keeps its previous rows.
                if (this.Selectedfamilles != null)
                {
                   
                    foreach (famille item in this.Selectedfamilles)
                    {
                        famidlist.Add(item.familleid);
                    }
                }
                if (this.Selectedsousfamilles != null)
                {
                   
                    foreach (sousfamille item in this.Selectedsousfamilles)
                    {
                        sousfamidlist.Add(item.sousfamilleid);
                    }
                }
                if (this.Selectedsaisons != null)
                {
                  
                    foreach (category4 item in this.Selectedsaisons)
                    {
                        saisonidlist.Add(item.category4id);
                    }
                }
                if (this.Selectedrayons != null)
                {
                   
                    foreach (category item in this.Selectedrayons)
                    {
                        rayonidlist.Add(item.categoryid);
                    }
                }

                // Only positive discounts are collected; with the default list holding just 0 none
                // are kept.
                if (this.Selectedremises != null)
                {

                    foreach (decimal item in this.Selectedremises)
                    {
                        if (item > 0)
                            remiselist.Add(item);
                    }
                }



                // The supplier test is active whenever Myfournisseurid has a value.
                bool isfournisseur = this.Myfournisseurid.HasValue ? true : false;
               bool isfilter = remiselist.Any() || isfournisseur;
                if (famidlist.Count != 0)
                {
                    var ss1 = famidlist.Count;
                    var ss2 = familles.Count();

                }
                if (sousfamidlist.Count != 0)
                {
                    var ss1 = sousfamidlist.Count;
                    var ss2 = sousfamilles.Count();

                }
                if (saisonidlist.Count != 0)
                {
                    var ss1 = saisonidlist.Count;
                    var ss2 = saisons.Count();

                }
                if (rayonidlist.Count != 0)
                {
                    var ss1 = rayonidlist.Count;
                    var ss2 = rayons.Count();

                }




                // Copied into locals so the query captures fixed values.
                DateTime? vdatedeb = datedebut;

                DateTime? vdatefin = datefin;
                pb.UpdateProgress(20);

                var sitesconcerned = new List<long>();

                // Reads the same combo as Afficher so both grids apply the same status rule.
                int modeetat = this.comboetat.SelectedIndex;


                pb.UpdateProgress(50);

                // Uses the same period and status rule as the site query but without the quantity
                // filter or the site selection, plus the filter dialog's families, sub-families,
                // seasons, aisles and supplier, read from the line's product; it keeps only the
                // sites passed in, ordered by site, product code, colour and size.
                detachats = mycontext.detdemandetransfertsviews.AsNoTracking().Where(x => x.siterecepteurid == 101 && (datedebut.HasValue ? x.date >= vdatedeb : true) && (datefin.HasValue ? x.date <= vdatefin : true) && (vproduitid.HasValue ? x.produitid == vproduitid : true) && (modeetat == 0 ? ( x.etatdemandetransfertid == 2 || x.etatdemandetransfertid == 5) :   modeetat==1 ? x.etatdemandetransfertid == 3 : x.etatdemandetransfertid == 4)
                    && (famidlist.Count != 0 || sousfamidlist.Count != 0 || saisonidlist.Count != 0 || rayonidlist.Count != 0 || isfournisseur ? mycontext.produits.Any(p => p.produitid == x.produitid && (famidlist.Count != 0 ? famidlist.Contains(p.familleid) : true) && (sousfamidlist.Count != 0 ? sousfamidlist.Contains(p.sousfamilleid) : true) && (saisonidlist.Count != 0 ? p.category4id != null && saisonidlist.Contains((int)p.category4id) : true) && (rayonidlist.Count != 0 ? p.categoryid != null && rayonidlist.Contains((int)p.categoryid) : true) && (isfournisseur ? p.fournisseurid == Myfournisseurid : true)) : true)).ToList();
                // The site restriction and the ordering run in memory: with sites 3 and 7 picked,
                // all lines of site 3 come first, sorted by product code, then colour, then size,
                // followed by those of site 7.
                detachats = detachats.Where(x => lsdata.Any(vv => vv.siteid == x.siteid)).OrderBy(x=>x.siteid).ThenBy(x=>x.produitcode).ThenBy(x=>x.couleurlibelle).ThenBy(x=> x.taillelibelle).ToList();
                
                Listedet3s = new ObservableCollection<detdemandetransfertsview>(detachats);
                gridControl3.ItemsSource = Listedet3s;




            }catch (Exception ex)
            {

            }

            // Closes the dialog whether the query succeeded or failed; the early return for empty
            // input never creates one.
            if (pb != null)
                pb.Close();
        }

       

           

        private void gridControl2_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
        }

        /// <summary>
        /// Creates transfer vouchers from the lines picked in gridControl3; with nothing picked it
        /// returns at once.
        /// </summary>
        private void bsave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (gridControl3.SelectedItems == null || gridControl3.SelectedItems.Count == 0)
                    return;
                var grdett = new List<detdemandetransfertsview>();
                

                // Several picked rows are read through the selection collection cast to
                // ObservableCollection<object>; a single one is read by index, and a row that is
                // not a detdemandetransfertsview is dropped.
                if (gridControl3.SelectedItems != null && gridControl3.SelectedItems.Count > 1)
                {
                    grdett = ((gridControl3.SelectedItems as ObservableCollection<object>)).Select(x => x as detdemandetransfertsview).ToList();

                }
                else
                {
                    var gridlin = gridControl3.SelectedItems[0] as detdemandetransfertsview;
                    if (gridlin != null)
                        grdett.Add(gridlin);
                }

                // Disabled while saving to block a second click; the finally block re-enables it
                // on every path.
                this.bsave.IsEnabled = false;
                pb2 = new ProgressDialog();
                pb2.SetProgressProprity(1, 100, false);
                pb2.Show();
                pb2.UpdateProgress(10);
                // The sending site of every voucher is the current site from mydbinit.
                int mysiteid = mydbinit.mysite.siteid;
                List<detdemandetransfertsview> grdetcreat = new List<detdemandetransfertsview>();

                  // One voucher per distinct site among the picked lines: five lines from sites 3,
                  // 3, 7, 7, 7 give two vouchers, with ordre 1 to 2 and 1 to 3.
                  var siterecepList = grdett.Select(x => x.siteid).Distinct().ToList();


                pb2.UpdateProgress(30);
                // A separate context keeps the transaction and its tracked rows apart from the
                // shared context used by the grids.
                using (var context = new departmentContext())
                {
                    try
                    {

                        // One transaction covers every voucher, so a failure on any site undoes
                        // the vouchers already written for the others.
                        context.Database.BeginTransaction();
                        foreach (var siterecep in siterecepList)
                        {
                            // Voucher header: sender is the current site, receiver is the lines'
                            // site, status id 2, and the number comes from Getnumber for the
                            // current year and that receiving site.
                            var bf = context.bontransferts.Add(new bontransfert()
                            {
                                siteid = mysiteid,
                                siterecepteurid = siterecep,
                                datedebut = DateTime.Now,
                                datefin = DateTime.Now,
                                bontransfertdate = DateTime.Now,
                                bontransfertnumero = bontransfert.Getnumber(context.bontransferts, DateTime.Now.Year, siterecep),
                                etatbontransfertid = 2
                            });
                            // Saved before adding lines so that bf.Entity carries the stored
                            // voucher key that each line copies into bontransfertid.
                            context.SaveChanges();

                            int ordre = 1;
                            // Lines are numbered by ordre from 1 in produitid then produit2id
                            // order, and the counter restarts for each voucher.
                            foreach (var item in grdett.Where(x => x.siteid == siterecep).OrderBy(x=>x.produitid).ThenBy(x=>x.produit2id).ToList())
                            {
                                var mynum = bf.Entity.bontransfertnumero;
                                var mybon = bf.Entity.bontransfertid;
                                // Prices and tax rates come from the product as stored now, not
                                // from the request line; if no product matches, reading its fields
                                // throws and the whole transaction rolls back.
                                var myprod = context.produits.Where(x => x.produitid == item.produitid).FirstOrDefault();
                                decimal ht = myprod.ht_vente;
                                decimal ttc = myprod.ttc_vente;
                                decimal qte = item.qte;
                                decimal totalht = myprod.ht_vente;
                                decimal tva = myprod.tvavente;
                                decimal taxe1 = myprod.dcvente;
                                decimal taxe2 = myprod.fodecvente;
                                // With ht 10, qte 2, dcvente 1, fodecvente 1 and tvavente 19: vtva
                                // = 10×2×0.01 = 0.2, vtaxe2 = 0.2, vtaxe1 = 20×1.02×0.19 = 3.876,
                                // totalhtnet = 20 and totalttc = 20×1.02×1.19 = 24.276.
                                decimal vtva = totalht * qte * (myprod.dcvente / 100);
                                decimal vtaxe2 = ht * qte * (myprod.fodecvente / 100);
                                decimal vtaxe1 = ht* qte * (1+(myprod.dcvente+myprod.fodecvente )/ 100) * (myprod.tvavente / 100);
                                decimal totalhtnet = ht * qte;
                                decimal remise = new decimal(0);
                                decimal valremise = ht * qte;
                                decimal totalttc = ht * qte * (1 + (myprod.dcvente + myprod.fodecvente )/ 100) * (1 + (myprod.tvavente / 100));

                                // The new line's vtva field takes the local vtaxe1 (3.876 in the
                                // example above) and its vtaxe1 field takes the local vtva (0.2);
                                // ht stores the unit price, while totalht, totalhtnet, totalttc
                                // and totalttcnet are recomputed here from ht and qte.
                                var detres=context.detbontransferts.Add(new detbontransfert()
                                {
                                    bontransfertid = bf.Entity.bontransfertid,
                                    etatbontransfertid=2,
                                    qteenvoi = item.qte,
                                    siteid = mysiteid,
                                    siterecepteurid = item.siteid,
                                    date = bf.Entity.bontransfertdate,
                                    qte = item.qte,
                                    produitid = item.produitid,
                                    produit2id = item.produit2id,
                                    taxefamilleid = myprod.taxefamilleid,
                                    ht = totalht,                                    
                                    ttc = ttc,
                                    tva = tva,
                                    taxe1 = taxe1,
                                    taxe2 = taxe2,
                                    vtva = vtaxe1,
                                    vtaxe1 = vtva,
                                    vtaxe2 = vtaxe2,
                                    remise = 0,
                                    totalht = ht*qte,
                                    totalhtnet = ht * qte,
                                    totalttc = ht *qte*(1+(myprod.dcvente+myprod.fodecvente)/100) * (1 + (myprod.tvavente / 100)),
                                    totalttcnet = ht * qte * (1 + (myprod.dcvente + myprod.fodecvente) / 100) * (1 + (myprod.tvavente / 100)),
                                    ordre = ordre,
                                });
                                // Advances the line number within the current voucher.
                                ordre++;

                            }
                            // Writes this voucher's lines before moving on to the next site.
                            context.SaveChanges();
                        }
                        context.SaveChanges();
                        // The commit is reached only if every SaveChanges in the loop succeeded.
                        // After a rollback the exception is shown and rethrown, so the steps below
                        // do not run.
                        context.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        // Undoes every voucher of this save and shows the error, then rethrows so
                        // the outer catch closes pb2 and the success message and refresh are
                        // skipped.
                        context.Database.RollbackTransaction();
                        DXMessageBox.Show(ex.Message);
                        throw;
                    }

                   




                }
                pb2.UpdateProgress(80);


                
                if (pb2 != null)
                    pb2.Close();
                // Reached only after a successful commit.
                DXMessageBox.Show("Transferts crées");
                
                
                pb2.UpdateProgress(100);


                if (pb2 != null)
                    pb2.Close();
                // Rebuilds the site list from the shared context; this also empties the detail
                // grid through remplirdet(null).
                this.Afficher(null);
            



            }
            catch (Exception ex)
            {
                if (pb2 != null)
                    pb2.Close();
            }
            finally
            {
                // Runs on success and on failure, so the save button never stays disabled.
                this.bsave.IsEnabled = true;
            }
        }

        /// <summary>
        /// Passes every picked site row to remplirdet so the detail grid shows the lines of all
        /// picked sites together.
        /// </summary>
        private void gridControl2_SelectionChanged(object sender, GridSelectionChangedEventArgs e)
        {
            try
            {
               
                var mygrid = sender as GridControl;
                var selItem = mygrid.SelectedItems;
                if (selItem != null)
                {
                    var detaill = new List<site>();
                    foreach (var item in selItem)
                    {
                        if (item != null)
                            detaill.Add(item as site);
                    }
                    remplirdet(detaill);
                }
                else
                {
                    // With no selection collection the detail grid is emptied.
                    remplirdet(null);
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void bdelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Opens the export window with the field name and header of each visible column of
        /// TableView3, and hands it gridControl3 as the grid to export.
        /// </summary>
        private void btexport_Click(object sender, RoutedEventArgs e)
        {
            try
            {


                var f = new exportinfo("suiviedemandetransfert");

                 var dags = gridControl3;
                var listexport = new List<exportdata>();
                foreach (GridColumn item in TableView3.VisibleColumns)
                {
                    listexport.Add(new exportdata()
                    {
                        colonne = item.FieldName,
                        libelle = item.Header.ToString()
                    });
                }
                f.gridControl2.ItemsSource = listexport;
                f.gridcontrolfinal = dags;

                f.Show();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
    }

}
