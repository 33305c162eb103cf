/*
 * Shows, for each product variant matching the current filters, the total stock across all sites
 * next to the stock held at each transfer site, in a pivot grid bound to this control. Afficher is
 * the single loading path: the filter dialog, the display button, the search box and the closing
 * of child windows all end in it. Afficher reads the selection lists and the supplier id, runs
 * three queries on the shared lazily created context, and builds the rows into Listedets.
 * InitializePivot then records the visible reference values that the appearance handlers use for
 * their alternating colours. Printing groups the loaded rows by product into a report, and
 * btfonction1 records a partial inventory that zeroes stock at one fixed site before reloading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Data;
using System.Linq;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Xpf.Charts;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.PivotGrid;
using Microsoft.Win32;
using System.Windows.Controls;
using DevExpress.Mvvm;
using DevExpress.Mvvm.ViewModel;
using Microsoft.EntityFrameworkCore;
using Galvalia.Model;
using System.ComponentModel;
using Galvalia.ViewModels;
using DevExpress.Mvvm.POCO;
using System.Windows.Controls.Primitives;
using DevExpress.Data.Helpers;
using System.Windows.Input;
using System.Windows.Interactivity;
using DevExpress.Xpf.CodeView;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour stockmultisiteView.xaml
    /// </summary>
    public partial class stockmultisiteView : UserControl,INotifyPropertyChanged
    {
        
        /// <summary>
        /// Backing field for mycontext; it stays null until the first read, so every query in this
        /// control shares one context created on demand.
        /// </summary>
        private departmentContext _context;
        /// <summary>
        /// Creates the context on first access; assigning a new one replaces it for all later
        /// queries and notifies bindings.
        /// </summary>
        public departmentContext mycontext
        {
            get
            {
                if (_context == null)
                {
                    _context = new departmentContext();
                }
                return _context;
            }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }
      
        
        
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies bindings of a change; names are passed as string literals and must match the
        /// property names exactly, and nothing is raised when no handler is attached.
        /// </summary>
        private void RaisePropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        private ObservableCollection<Galvalia.Model.fournisseur> _LookUpfournisseurs = new ObservableCollection<Galvalia.Model.fournisseur>();
        /// <summary>
        /// Setting DataContext to the control itself lets the XAML and the filter dialog bind
        /// straight to these properties; construction errors are caught and ignored.
        /// </summary>
        public stockmultisiteView()
        {
            try
            {
                InitializeComponent();
                DataContext = this;
                datedebut = DateTime.Now.Date;
                // Default period is the whole current day, e.g. 00:00 to 23:59 of today; in this
                // class these dates are only read when building the print header.
                datefin = DateTime.Now.Date.AddHours(23).AddMinutes(59);
            }
            catch (Exception e)
            {
                
            }

        }
        private void MyPrint(object obj)
        {
           
        }
        private void Rr_Closed(object? sender, EventArgs e)
        {
          
        }
       
        private void WindowsFormsHost_ChildChanged(object? sender, System.Windows.Forms.Integration.ChildChangedEventArgs e)
        {
           
        }
       
        private void DXTabControl_SelectionChanged_3(object sender, TabControlSelectionChangedEventArgs e)
        {
            
        }
        /// <summary>
        /// Tells the grid to use the conditional formatting value as the cell appearance; marking
        /// the event handled stops the grid from applying its own result.
        /// </summary>
        private void TableView_CustomCellAppearance(object sender, CustomCellAppearanceEventArgs e)
        {
            try
            {
                e.Result = e.ConditionalValue;
                e.Handled = true;
            }
            catch (Exception)
            {
                throw;
            } 
        }

        /// <summary>
        /// Detaches the rows when the grid unloads so it no longer holds the collection; a sender
        /// that is not a GridControl causes an exception that is caught and ignored.
        /// </summary>
        private void gridControl_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                GridControl? grid = sender as GridControl;
                grid.ItemsSource = null;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Removes this view's tab from the shared menu by its fixed id, then disposes the shared
        /// context; any error in either step is ignored.
        /// </summary>
        private void btclose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DevAVDbViewModel.DefaultMenu.RemoveByid("stockmultisiteView");
                mycontext.Dispose();

            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Supplier filter read by Afficher; when it has a value only variants of that supplier are
        /// loaded.
        /// </summary>
        public virtual Nullable<long> Myfournisseurid { get; set; }
        /// <summary>
        /// Only used to seed the supplier lookup of the filter dialog with its id; Afficher filters
        /// by Myfournisseurid instead.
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
        private Galvalia.Model.fournisseur _SelectedFournisseur;

        private List<object>? selectedsaisons;

        /// <summary>
        /// Raw multi-selection from the dialog; Afficher casts each item to category4 and reads its
        /// id. The setter compares references, so a new list with the same items still notifies.
        /// </summary>
        public List<object>? Selectedsaisons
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

        private List<object>? selectedrayon;
        /// <summary>
        /// Selected shelves; Afficher casts each item to category and reads categoryid.
        /// </summary>
        public List<object>? Selectedrayons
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
        
        private List<object>? selectedfamilles;
        /// <summary>
        /// Selected families; Afficher casts each item to famille and reads familleid.
        /// </summary>
        public List<object>? Selectedfamilles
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
        private List<object>? selectedsousfamilles;
        /// <summary>
        /// Selected subfamilies; Afficher casts each item to sousfamille and reads sousfamilleid.
        /// </summary>
        public List<object>? Selectedsousfamilles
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
        public virtual Nullable<DateTime> datedebut { get; set; }
        public virtual Nullable<DateTime> datefin { get; set; }
        /// <summary>
        /// A new progress dialog is created on each Afficher call and closed after the try/catch,
        /// whether or not loading failed.
        /// </summary>
        private ProgressDialog pb;
        
        /// <summary>
        /// Loads the grid rows. A boxed long argument selects one product; otherwise the search
        /// text is tried. Each dimension filter is turned into an id list plus an on/off flag, the
        /// three queries are run, and one row per variant and transfer site is built, then rows
        /// with zero total stock are dropped.
        /// </summary>
        private void Afficher(Object obj)
        {
            try
            {
                Listedets = new ObservableCollection<dispatchingdata>(); pb = new ProgressDialog();
                pb.SetProgressProprity(1, 100, false);
                pb.Show();
                pb.UpdateProgress(10);

 
                List<int> distfamilleid = new List<int>();
                List<int>? distsousfamilleid = new List<int>();
                List<int>? distsaisons = new List<int>();
                List<int>? distrayons = new List<int>();
                List<int>? distsiteid = new List<int>();
                var issite = true;

                long myproduitid = 0;

                // Any non-long argument, including null, falls back to the search box. A match is
                // case-insensitive on reference, barcode2 or produitcode; with empty text or no
                // match myproduitid stays 0, which means no product filter.
                if (obj!=null  && obj is long)
                {
                    myproduitid = (long)obj;
                }

                
                else
                {
                    var rftxt = txtsearch.Text.ToLower();
                    if (!string.IsNullOrEmpty(rftxt))
                    {
                        // FirstOrDefault keeps a single product when several share the searched
                        // value.
                        var produit = mycontext.produits.AsNoTracking().Where(x => x.reference.ToLower() == rftxt|| x.barcode2.ToLower()==rftxt||x.produitcode.ToLower()==rftxt).FirstOrDefault();
                        if (produit!=null)
                        {
                            myproduitid = produit.produitid;
                        }

                    }
                }
                var isfamille= true;
                if (Selectedsites!=null)
                {
                    distsiteid = new();
                    // The foreach casts each selected object to site; an item of another type
                    // throws, and the outer catch shows the message.
                    foreach (site item in Selectedsites)
                    {
                        distsiteid.Add(item.siteid);
                    }

                }
                
                
                
                if (Selectedfamilles != null)
                {
                    foreach (var item in Selectedfamilles)
                    {
                        // An item of another type gives null from the as cast, and reading its id
                        // throws; the outer catch reports it.
                        distfamilleid.Add((item as Galvalia.Model.famille).familleid);
                    }
                }
                var issousfamille = true;
             

                if (Selectedsousfamilles != null)
                {
                    foreach (var item in Selectedsousfamilles)
                    {
                        distsousfamilleid.Add((item as Galvalia.Model.sousfamille).sousfamilleid);
                    }
                }
                var issaison = true;
               

                if (Selectedsaisons != null)
                {
                    foreach (var item in Selectedsaisons)
                    {
                        distsaisons.Add((item as Galvalia.Model.category4).category4id);
                    }
                }
                var israyon = true;
                

                if (Selectedrayons != null)
                {
                    foreach (var item in Selectedrayons)
                    {
                        distrayons.Add((item as Galvalia.Model.category).categoryid);
                    }
                }
                var isfournisseur = false;
                // The supplier filter is active only when an id is set; the other flags start true
                // and are switched off below.
                if (Myfournisseurid != null)
                {
                    isfournisseur = true;
                }
                // A dimension filter is off when nothing is selected or when as many items are
                // selected as are loaded, both meaning no restriction; e.g. with 12 families
                // loaded, selecting 0 or 12 disables the filter and selecting 3 keeps it. Reading
                // familles here also triggers its first load.
                if (distfamilleid.Count == 0 || distfamilleid.Count == familles.Count)
                {
                    isfamille = false;

                }
                if (distsousfamilleid.Count == 0 || distsousfamilleid.Count == sousfamilles.Count)
                {
                    issousfamille = false;

                }
                if (distsaisons.Count == 0 || distsaisons.Count == saisons.Count)
                {
                    issaison = false;

                }
                if (distrayons.Count == 0 || distrayons.Count == rayons.Count)
                {
                    israyon = false;

                }
                if (distsiteid.Count == 0 || distsiteid.Count == sites.Count)
                {
                    issite = false;

                }

                pb.UpdateProgress(20);

                // Variant rows from the product view matching every active filter; each test has
                // the form flag ? condition : true so inactive filters match all rows. Variants
                // with no season or shelf are excluded while that filter is active. The result is
                // materialised, then sorted by ordree in memory.
                var q1 = mycontext.produitctviews.AsNoTracking().Where(x =>  (myproduitid > 0 ? x.produitid == myproduitid : true)

                                                            &&(isfournisseur?x.fournisseurid==Myfournisseurid:true)
                                                           &&(issaison?x.category4id!=null && distsaisons.Contains((int)x.category4id):true)
                                                           &&(israyon?x.categoryid!=null && distrayons.Contains((int)x.categoryid):true)
                                                           && (isfamille ? distfamilleid.Contains(x.familleid) : true)
                                                           && (issousfamille?distsousfamilleid.Contains(x.sousfamilleid):true)
                                                           ).ToList().OrderBy(x => x.ordree).ToList();
                // Total stock per variant summed over all sites, used as qtedispo; only the
                // product filter applies here, not the site selection.
                var q2 =mycontext.stock2s.AsNoTracking().Where(x =>myproduitid>0? x.produitid==myproduitid:true)
                                        .GroupBy(x => x.produit2id).Select(x => new Model.stock2
                                        {
                                            produit2id = x.Key,
                                            qtestock = x.Sum(j => j.qtestock)
                                        }).ToList();
                // Per-site stock rows, restricted to the selected sites when the site filter is
                // active; read into memory so the loop below can split them by site.
                var q3 = mycontext.stock2s.AsNoTracking().Where(x => (myproduitid > 0 ? x.produitid == myproduitid : true)


                                              && (issite? distsiteid.Contains(x.siteid) : true)


              ).ToList();


                // One pass per transfer site in ordre order, limited to the selected sites when
                // that filter is active; every variant in q1 yields one row per site, e.g. 2 sites
                // and 5 variants give 10 rows before the zero-stock filter.
                foreach (var dd in sites.Where(x=>x.istransfert && (issite?distsiteid.Contains(x.siteid):true) ).OrderBy(x=>x.ordre).ToList())
                {
                    var wq3=q3.Where(x=>x.siteid==dd.siteid).ToList();
                    // Both joins are left joins, so a variant with no stock row gets 0 for that
                    // quantity; several stock rows for the same variant at one site give one
                    // output row each.
                    var dtdipos=(from l1 in q1

                              join det2 in q2
                              on l1.produit2id equals det2.produit2id
                              into det1
                              from det2 in det1.DefaultIfEmpty()
                              join stk2 in wq3
                           on l1.produit2id equals stk2.produit2id into det3
                           from stk2 in det3.DefaultIfEmpty()
                           select new dispatchingdata()
                           {
                              // Transfer quantity and dispatch site start at 0; sitedispid is also
                              // the field whose multi-row totals are blanked in
                              // mygrid_CustomCellDisplayText.
                              produit2id= l1.produit2id,
                              tailleid=(int) l1.tailleid,
                              couleurid=(int) l1.couleurid,
                              couleurlibelle=l1.couleurlibelle,
                              taillelibelle=l1.taillelibelle,
                              produitid = l1.produitid,
                              produitlibelle = l1.produitlibelle,
                              barcode2 = l1.barcode2,
                              reference = l1.reference,
                              ordree = l1.ordree,
                             qtedispo=det2==null?0:det2.qtestock,
                             sitedestid=dd.siteid,
                             sitedestlibelle=dd.siteabrege,
                             qtestockdest=stk2==null?0:stk2.qtestock,
                             qtetrans=0,
                             sitedispid=0,
                             ordreesite=dd.ordre,
                           }).ToList();
                    Listedets.AddRange(dtdipos);
                





                }

                pb.UpdateProgress(30);


                pb.UpdateProgress(40);
                // Drops variants whose total stock is zero and re-sorts by ordree; LINQ OrderBy is
                // stable, so rows with equal ordree keep the site order from the loop. Assigning
                // the property raises PropertyChanged so the pivot rebinds.
                Listedets = new ObservableCollection<dispatchingdata>(Listedets.Where(x => x.qtedispo != 0).OrderBy(x=>x.ordree).ToList());
        pb.UpdateProgress(50);
        

       

                pb.UpdateProgress(60);


                // Refreshes the reference values used by the appearance handlers for their
                // alternating colours.
                InitializePivot();
                
                
                pb.UpdateProgress(70);
                
                

                pb.UpdateProgress(80);

pb.UpdateProgress(100);
            }
            catch (Exception e)
            {
                // Any loading error is shown to the user; the progress dialog is still closed
                // below.
                DXMessageBox.Show(e.Message);
            }
            if (pb != null)
            {
                pb.Close();
            }
        }

      
      
       

        private void Chartrayon1_CustomDrawSeriesPoint(object? sender, CustomDrawSeriesPointEventArgs e)
        {
            try
            {
                // Paints every series point of this chart in the same orange-red colour, whatever
                // its value.
                e.DrawOptions.Color = System.Windows.Media.Color.FromRgb(255, 69, 0);
               
            }
            catch (Exception)
            {

            }
        }
        private void Chartrayon1_CustomDrawCrosshair(object? sender, CustomDrawCrosshairEventArgs e)
        {
            
        }
        /// <summary>
        /// Week number using the current culture's calendar, with weeks starting Monday and week 1
        /// being the first week holding at least four days of the year; early January days can
        /// therefore belong to week 52 or 53 of the previous year. Returns 0 if the calendar call
        /// throws.
        /// </summary>
        private int GetWeekNumber(DateTime mydate)
        {
           
            try
            {
               
                return System.Globalization.CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(mydate, System.Globalization.CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
            }
            catch (Exception)
            {
            }
            return 0;
        }
      

        private ObservableCollection<dispatchingdata> _Listedets;
        /// <summary>
        /// Never returns a null collection unless creation itself fails; Afficher replaces the
        /// whole collection rather than editing it in place.
        /// </summary>
        public ObservableCollection<dispatchingdata> Listedets { 
            get 
            {
                try
                {
                    if (_Listedets == null)
                    {
                        _Listedets = new ObservableCollection<dispatchingdata>();
                    }
                   
                    return _Listedets;
                }
                catch (Exception)
                {

                }
                return null;
            } 
            set 
            {
                _Listedets = value;
                RaisePropertyChanged("Listedets");
            } 
        }
        private ObservableCollection<Galvalia.Model.sousfamille> _sousfamilles;
        /// <summary>
        /// Whole subfamily table, read without tracking on first access and kept. On a load error
        /// the getter returns null and the field stays null, so the next read tries again. Afficher
        /// compares the selection count with this count.
        /// </summary>
        public ObservableCollection<Galvalia.Model.sousfamille> sousfamilles
        {
            get
            {
                try
                {
                    if (_sousfamilles==null)
                    {
                        _sousfamilles = new ObservableCollection<Galvalia.Model.sousfamille>(mycontext.sousfamilles.AsNoTracking());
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
                RaisePropertyChanged("sousfamilles");
            }
        }
        private ObservableCollection<Galvalia.Model.famille> _familles;
        /// <summary>
        /// Whole family table loaded once on first read; feeds the dialog lookup and the
        /// all-selected check in Afficher.
        /// </summary>
        public ObservableCollection<Galvalia.Model.famille> familles
        {
            get
            {
                try
                {
                    if (_familles == null)
                    {
                        _familles = new ObservableCollection<Galvalia.Model.famille>(mycontext.familles.AsNoTracking());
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
                RaisePropertyChanged("familles");
            }
        }
        private ObservableCollection<Galvalia.Model.category4> _saisons;
        /// <summary>
        /// Whole category4 table, used as the season list, loaded once on first read.
        /// </summary>
        public ObservableCollection<Galvalia.Model.category4> saisons
        {
            get
            {
                try
                {
                    if (_saisons==null)
                    {
                        _saisons = new ObservableCollection<Galvalia.Model.category4>(mycontext.categories4.AsNoTracking());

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
                RaisePropertyChanged("saisons");
            }
        }
        private ObservableCollection<Galvalia.Model.category> _rayons;
        /// <summary>
        /// Whole category table, used as the shelf list, loaded once on first read.
        /// </summary>
        public ObservableCollection<Galvalia.Model.category> rayons
        {
            get
            {
                try
                {
                    if (_rayons == null)
                    {
                        _rayons = new ObservableCollection<Galvalia.Model.category>(mycontext.categories.AsNoTracking());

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
                RaisePropertyChanged("rayons");
            }
        }

        /// <summary>
        /// Each read calls fournisseur.GetfournisseurInfo and builds a fresh collection, so the
        /// dialog always gets a newly queried list.
        /// </summary>
        public ObservableCollection<Galvalia.Model.fournisseur> LookUpfournisseurs
        {
            get
            {
                try
                {
                    return new ObservableCollection<Galvalia.Model.fournisseur>(Galvalia.Model.fournisseur.GetfournisseurInfo(mycontext.fournisseurs));
                }
                catch (Exception)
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
        private List<object>? selectedsites;

        /// <summary>
        /// Unlike the other selection setters, this one notifies on every assignment, even of the
        /// same list.
        /// </summary>
        public List<object>? Selectedsites
        {
            get { return selectedsites; }
            set
            {
                selectedsites = value;

                RaisePropertyChanged("Selectedsites");
            }
        }
        private ObservableCollection<Galvalia.Model.site> _sites;
        /// <summary>
        /// Whole site table; Afficher uses it both for the all-selected check and as the source of
        /// destination sites, taking only those flagged istransfert.
        /// </summary>
        public ObservableCollection<Galvalia.Model.site> sites
        {
            get
            {
                try
                {
                    if (_sites == null)
                    {
                        _sites = new ObservableCollection<Galvalia.Model.site>(mycontext.sites.AsNoTracking());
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
                RaisePropertyChanged("sites");
            }
        }



        /// <summary>
        /// Opens the filter dialog bound to this control, fills its lookups and seeds them with the
        /// current selections; only an OK result reloads, with no product argument, so the search
        /// box is consulted again.
        /// </summary>
        private void btnfiltre_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                synthesefilter dlg = new synthesefilter();
                dlg.DataContext = this;
                dlg.lookfournisseur.ItemsSource = LookUpfournisseurs;
                dlg.Lookfamille.ItemsSource = familles;
                dlg.Looksousfamille.ItemsSource = sousfamilles;
                dlg.Lookrayon.ItemsSource = rayons;
                dlg.Looksaison.ItemsSource = saisons;
                dlg.lookfournisseur.EditValue = SelectedFournisseur !=null ? SelectedFournisseur.fournisseurid : null;
                dlg.Lookfamille.EditValue = Selectedfamilles;
                dlg.Looksousfamille.EditValue = Selectedsousfamilles;
                dlg.Lookrayon.EditValue = Selectedrayons;
                dlg.Looksaison.EditValue = Selectedsaisons;

                if (dlg.ShowDialog() == true)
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

        private void bafficher_Click(object sender, RoutedEventArgs e)
        {
            try
            {
            Afficher(null);
                
            }
            catch (Exception)
            {
                
                
            }
        }

        private void SplitButton_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Builds the report data: one entry per distinct product in Listedets, ordered by shelf,
        /// subfamily and product code, each holding its own loaded rows; product details come from
        /// a fresh query on the product view.
        /// </summary>
        private void bprint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var distinctprodid = Listedets.Select(x => x.produitid).Distinct().ToList();
                var dtprods = new ObservableCollection<dispatchingprod>(mycontext.produitsviews.AsNoTracking().Where(x => distinctprodid.Contains(x.produitid)).ToList()
                                                           .OrderBy(x => x.categoryid).ThenBy(x => x.sousfamilleid).ThenBy(x => x.produitcode)

                                                          .ToList().Select(l1 => new dispatchingprod
                                                           {
                                                               produitid = l1.produitid,
                                                               produitlibelle = l1.produitlibelle,
                                                               reference = l1.reference,
                                                               code = l1.produitcode,
                                                               prixttc = l1.ttc_vente,
                                                               remise = l1.remise_vente,
                                                               category4libelle = l1.category4libelle,
                                                               categorylibelle = l1.categorylibelle,
                                                               sousfamillelibelle = l1.sousfamillelibelle,
                                                               famillelibelle = l1.famillelibelle,
                                                               dtdipos =new ObservableCollection<dispatchingdata>(Listedets.Where(x => x.produitid == l1.produitid))
                                                           })
                                                           .ToList());
                
               // Header example: with both dates set it reads "Periode DU : start AU : end" in the
               // culture's short date format; a missing start leaves only the " AU : end" part.
               string? strparams = "";
                if (datedebut != null)
                {
                    strparams = strparams + "Periode DU : " + datedebut.Value.ToShortDateString();
                }
                if (datefin != null)
                {
                    strparams = strparams + " AU : " + datefin.Value.ToShortDateString();
                }
                // Passes the grouped rows and the header text to the report named
                // dispostockbysite; errors are caught and ignored.
                mycalcul.ShowReport(new Model.MyMasterObjectSource() { dispatchingprods = dtprods, paramstring = strparams }, "dispostockbysite");
            }
            catch (Exception ex)
            {

            }
        }

        string? indicateurlib { get; set; }

      
        private void btprint2_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btconfig_Click(object sender, RoutedEventArgs e)
        {
            
        }

        private void btprint3_Click(object sender, RoutedEventArgs e)
        {
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            try 
            {

                    // Enter moves focus to the next element as Tab would; marking it handled keeps
                    // the key from reaching the focused control.
                    if (e.Key == System.Windows.Input.Key.Enter)
                    {
                        var tRequest = new TraversalRequest(FocusNavigationDirection.Next);
                        UIElement? keyboardFocus = Keyboard.FocusedElement as UIElement;
                        if (keyboardFocus != null)
                        {
                            keyboardFocus.MoveFocus(tRequest);
                        }

                        e.Handled = true;
                    }
                

            }
            catch (Exception)
            {

            }
        }
        private void mygrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            
        }
  
        
        private void Afficher_Closed(object? sender, EventArgs e)
        {
            try
            {
                Afficher(null);
                
            }
            catch (Exception)
            {


            }
        }

        /// <summary>
        /// Cell colours: the first block bands by the position of the row's reference in companies,
        /// then the row-index block overwrites the background, so the final background follows row
        /// parity, e.g. even rows are WhiteSmoke. Only the black foreground from the first block
        /// remains.
        /// </summary>
        private void mygrid_CustomCellAppearance(object sender, PivotCustomCellAppearanceEventArgs e)
        {
            try
            {
                if (companies == null)
                    return;

                if (companies.IndexOf(e.GetFieldValue(fieldCompanyName)) % 2 == 0)
                {
                    e.Background = new SolidColorBrush(Colors.LightBlue);
                    e.Foreground = new SolidColorBrush(Colors.Black);
                }
                else
                    e.Background = new SolidColorBrush(Colors.White);



                if (e.RowIndex % 2 == 0)
                {
                    e.Background = new SolidColorBrush(Colors.WhiteSmoke);
                }
                else
                {
                    e.Background = new SolidColorBrush(Colors.White);
                }
            }
            catch (Exception)
            {
            }
        }

        private void mygrid_Loaded(object sender, RoutedEventArgs e)
        {
           
        }

        /// <summary>
        /// Each edit reloads only when the text matches a product; empty or unmatched text leaves
        /// the grid as it is.
        /// </summary>
        private void txtsearch_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                var rftxt = txtsearch.Text.ToLower();
                if (!string.IsNullOrEmpty(rftxt))
                {
                    var produit = mycontext.produits.AsNoTracking().Where(x => x.reference.ToLower() == rftxt || x.barcode2.ToLower() == rftxt || x.produitcode.ToLower() == rftxt).FirstOrDefault();
                    if (produit != null)
                    {
                        Afficher(produit.produitid);
                    }

                }
            }
            catch (Exception)
            {
            }
        }

        private void mygrid_CustomFieldListSort(object sender, PivotCustomFieldListSortEventArgs e)
        {
        }

        /// <summary>
        /// Bands header values by reference: applies to the reference field itself and to fields
        /// nested under it. With references A, B, C, A and C get light blue and B white; a value
        /// missing from companies gives index -1, and -1 % 2 is -1, so it is white.
        /// </summary>
        private void mygrid_CustomValueAppearance(object sender, PivotCustomValueAppearanceEventArgs e)
        {
            try
            {
                if (companies == null)
                    return;
                object companyName;
                if (e.Field == fieldCompanyName)
                {
                    companyName = e.Value;
                }
                else
                {
                    if (!e.GetHigherLevelFields().Contains(fieldCompanyName))
                        return;
                    companyName = e.GetHigherLevelFieldValue(fieldCompanyName);
                }
                if (companies.IndexOf(companyName) % 2 == 0)
                {
                    e.Background = new SolidColorBrush(Colors.LightBlue);
                    e.Foreground = new SolidColorBrush(Colors.Black);
                }
                else
                    e.Background = new SolidColorBrush(Colors.White);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Filled by InitializePivot after each load; while null, both appearance handlers return
        /// without changing colours.
        /// </summary>
        List<object> companies;
        PivotGridField fieldCompanyName;

        /// <summary>
        /// Uses the filedreference pivot field as the banding field and copies its visible values
        /// at this moment; later changes in the pivot are not reflected until the next load.
        /// </summary>
        private void InitializePivot()
        {
            try
            {
                mygrid.Background = new SolidColorBrush(Colors.White);
                fieldCompanyName = filedreference;
                companies = new List<object>(fieldCompanyName.GetVisibleValues());
            }
            catch (Exception)
            {
            }
        }
       
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        private void mygrid_CellDoubleClick(object sender, PivotCellEventArgs e)
        {
           
        }

        /// <summary>
        /// For cells built from more than one data row, blanks the sitedispid value so totals over
        /// several rows show nothing; a cell backed by exactly one row keeps its value. A cell with
        /// no data field throws here and the error is ignored.
        /// </summary>
        private void mygrid_CustomCellDisplayText(object sender, PivotCellDisplayTextEventArgs e)
        {
            try
            {
                var fd =e.DataField;
                var s=e.RowField;
                var j=mygrid.CreateDrillDownDataSource(e.ColumnIndex, e.RowIndex);
                if (j.RowCount!=1)
                {
                    if (fd.FieldName=="sitedispid")
                    {
                        e.DisplayText = string.Empty;
  
                    }
                }

            }
            catch (Exception)
            {
            }

        }

     
        private void gridControl2_CurrentItemChanged(object sender, DevExpress.Xpf.Grid.CurrentItemChangedEventArgs e)
        {
        }

        /// <summary>
        /// Zeroes stock of one product at a fixed site by recording a validated partial inventory,
        /// then reloads the grid.
        /// </summary>
        private void btfonction1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var distinctprodid = Listedets.Select(x => x.produitid).Distinct().ToList();
                // Exactly one product must be loaded: rows for two products show the message, and
                // an empty list passes here but stops at the FirstOrDefault check below.
                if (distinctprodid.Any() && distinctprodid.Count!=1)
                {
                    DXMessageBox.Show("Veuillez selectionner reference unique");
                    return;
                }
                long prodid = 0;
                // Fixed site id used both for the inventory header and to pick which loaded rows
                // are zeroed.
                var sitedispid=101;
                var frs=Listedets.FirstOrDefault();
                if (frs!=null)
                {
                    prodid = frs.produitid;
                }
                else
                {
                    return;
                }
                // Nothing is written unless the user answers Yes.
                if (DXMessageBox.Show("Confirmation", "Voulez vous remise le stock de cet reference à 0 ?", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                {
                    return;
                }
                // A separate context with its own transaction, so the write does not touch the
                // shared context used for display.
                using (var ct=new departmentContext())
                {
                    try
                    {
                        ct.Database.BeginTransaction();
                        // The inventory number is taken for the current year inside the same
                        // transaction as the insert.
                        long inventairenumero = inventaire.Getnumber(ct.inventaires, DateTime.Now.Year);

                        var inv = ct.inventaires.Add(new Model.inventaire
                        {
                            siteid = sitedispid,
                            ispartiel = true,
                            validee = true,
                            inventairenumero = inventairenumero

                        });
                        // This first save is needed so inv.Entity.inventaireid holds the new key
                        // before the detail rows reference it.
                        ct.SaveChanges();
                        var idd = inv.Entity.inventaireid;
                        // Prices copied into each detail come from this product; if it is not
                        // found, reading them throws and the transaction is rolled back.
                        var prod = ct.produits.FirstOrDefault(x => x.produitid ==prodid);

                        foreach (var item in Listedets.Where(x => x.sitedestid == sitedispid))
                        {
                            var stockactuelle = item.qtestockdest;
                            var stockreel = 0;
                            // Example: a variant with 4 in stock at the site gets stockreel 0 and
                            // ecart -4; a variant with 0 still gets a detail with ecart 0.
                            var ecarts = -item.qtestockdest;
                            ct.detinventaires.Add(new Model.detinventaire
                            {
                                inventaireid = idd,
                                siteid = sitedispid,
                                stockactuelle = stockactuelle,
                                stockreel = stockreel,
                                ecart = ecarts,
                                produitid = item.produitid,
                                produit2id = item.produit2id,
                                validee = true,
                                dateaffectaion = DateTime.Now,
                                htachat = prod.ht_achat,
                                htvente = prod.ht_vente,
                                ttcachat = prod.ttc_achat,
                                ttcvente = prod.ttc_vente,
                                pamp = prod.pamp,
                                dernachat = prod.dernachat,
                                prixrevient = prod.prix_revient


                            });
                        }
                        



                        ct.SaveChanges();
                        ct.Database.CommitTransaction();

                    }
                    catch (Exception)
                    {
                        // On any failure the whole inventory, header included, is rolled back, and
                        // no message is shown.
                        ct.Database.RollbackTransaction();
                        
                    }
                }
                    // Reloads from the search text whether the write committed or was rolled back.
                    Afficher(null);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Opens a new inventory editor in its own tab, with its own unit of work and this control
        /// as parent view model.
        /// </summary>
        private void btfonction2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                
                var st = new ViewModelInitInfo();
                st.UnitOfWorkPolicy = UnitOfWorkPolicy.Individual;
                st.UnitOfWorkFactory = null;
                st.IsSharedTreeRoot = false;
                // The tab key is built from the current date and time strings so separate clicks
                // normally open separate tabs.
                var roots = "inventaireViewNew" + DateTime.Now.ToString() + DateTime.Now.ToLongTimeString();


                var dtx = inventaireViewModel.Create(null, st, roots);
                dtx.ParentViewModel = this;






                DevAVDbViewModel.DefaultMenu.Adddetail( new TabItem(new InventaireView() { DataContext = dtx }, "Nouveau Inventaire", roots, null));



            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
    }





   
}
