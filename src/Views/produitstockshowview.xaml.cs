/*
 * Shows stock rows from the vproduitstock view in a grid so the user can pick products and hand
 * them back to the reassorttcView window that opened this one. The constructor copies the site,
 * product list, supplier, mode and category selections from that parent and fills the lookup
 * editors from the database. Filtrerproduit turns those selections into optional query conditions
 * and replaces the grid's rows with the result. Enter, double-click or the add-row button return
 * the current row through setproduct, and the add-list button returns every row through setliste.
 * Both call the parent's SetProduitfiltrer and close the window. All queries share one database
 * context created lazily by mycontext.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour produitstockshowView.xaml
    /// </summary>
    public partial class produitstockshowView : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Stays null until mycontext is first read.
        /// </summary>
        private departmentContext _context;

        /// <summary>
        /// Creates one departmentContext on first read and reuses it for every query this window
        /// runs, so all lookups and the product query share it. Assigning a new context replaces it
        /// for all later queries.
        /// </summary>
        protected departmentContext mycontext
        {
            get
            {
                return _context ?? (_context = new departmentContext());
            }

            set
            {
                _context = value;
                this.RaisePropertyChanged("mycontext");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler is copied to a local first, so the null check and the invocation use the
        /// same delegate even if a subscriber detaches in between.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler eh = this.PropertyChanged;
            if (eh != null)
            {
                eh(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// The LookUpfournisseurs setter writes this field, but its getter never reads it. The
        /// getter builds a new list on every read.
        /// </summary>
        private ObservableCollection<fournisseur> _LookUpfournisseurs = new ObservableCollection<fournisseur>();

        /// <summary>
        /// A new dialog is created on each Filtrerproduit run and closed in that method's finally
        /// block.
        /// </summary>
        ProgressDialog pb;

        /// <summary>
        /// A parent window is required. With the default null, the first Windowparent dereference
        /// throws, and the empty catch leaves every later assignment in this block undone.
        /// </summary>
        public produitstockshowView(reassorttcView wdclt=null)
        {
            try
            {
                InitializeComponent();
                // Bindings in the XAML resolve against this window's own properties.
                this.DataContext = this;
                Windowparent = wdclt;
                // This goes through the Mysiteid setter, which also reloads the transfer sites
                // when the value differs from the current 0.
                Mysiteid = Windowparent.Mysiteid;
                // This is a reference copy, so the window uses the parent's own collection
                // instance until Filtrerproduit assigns a new one.
                LookUpproduits = Windowparent.LookUpproduits;
                Myfournisseurid = Windowparent.Myfournisseurid;
                
                // These lists are also shared by reference. Setting Selectedfamilles reloads and
                // caches sousfamilles, filtered to those families. Selectedgroupes is not copied
                // here.
                Selectedmarques = Windowparent.Selectedmarques;
                Selectedrayons = Windowparent.Selectedrayons;
                Selectedsaisons = Windowparent.Selectedsaisons;
                Selectedfamilles = Windowparent.Selectedfamilles;
                Selectedsousfamilles = Windowparent.Selectedsousfamilles;
                Selectedsites = Windowparent.Selectedsites;
                // The window takes 90% of the primary screen in each direction; for example,
                // 1920x1080 gives 1728x972.
                this.Height = SystemParameters.PrimaryScreenHeight * 0.9;
                this.Width = SystemParameters.PrimaryScreenWidth * 0.9;
                SelectedMode0Index = Windowparent.SelectedMode0Index;
                // Each ItemsSource reads its property getter once. Most of those getters query the
                // database on every read, so each editor keeps its own snapshot, distinct from
                // collections returned by later reads.
                lookfournisseur.ItemsSource = LookUpfournisseurs;
                Looksousfamille.ItemsSource = sousfamilles;
                Lookfamille.ItemsSource = familles;
                lookmarque.ItemsSource = Marques;
                looksaison.ItemsSource = Saisons;
                lookrayon.ItemsSource = Rayons;
            }
            catch (Exception ex)
            {
                
            }

        }
    

        private reassorttcView Windowparent;
        private ObservableCollection<Galvalia.Model.vproduitstock> _LookUpproduits;
        /// <summary>
        /// Holds the rows offered for picking. Assigning the same instance again does nothing and
        /// raises no notification.
        /// </summary>
        public ObservableCollection<Galvalia.Model.vproduitstock> LookUpproduits
        {
            get
            {
                return _LookUpproduits;
            }
            set
            {
                if (_LookUpproduits == value)
                {
                    return;
                }

                _LookUpproduits = value;
                RaisePropertyChanged("LookUpproduits");
            }
        }

        /// <summary>
        /// A value of 0 means no site is set, and Filtrerproduit does nothing in that case.
        /// </summary>
        private int _Mysiteid;

      

        public virtual DateTime? datedebut { get; set; }
        public virtual DateTime? datefin { get; set; }
        /// <summary>
        /// Rebuilds LookUpproduits from the database using the current selections and shows it in
        /// gridclt. It returns at once when Mysiteid is 0 or Selectedsites is null or empty. Apart
        /// from that check, Selectedsites only sizes the progress range; the query never filters on
        /// it. Any exception raised by the query is shown in a message box.
        /// </summary>
        public void Filtrerproduit()
        {
            try
            {

                if (this.Mysiteid == 0 || this.Selectedsites == null || !Selectedsites.Any())
                    return;
                // Each foreach below casts the selected objects to one entity type. An item of
                // another type throws InvalidCastException, which reaches the message box.
                List<int> distfamilleid = new List<int>();
                List<int> distsousfamilleid = new List<int>();
                List<int> distmarqueid = new List<int>();
                List<int> distsaisonid = new List<int>();
                List<int> distrayonid = new List<int>();
                // Each category flag starts true and is cleared further down when its filter
                // should not apply.
                bool isfamille = true;
                if (Selectedfamilles != null)
                {
                    foreach (famille item in Selectedfamilles)
                    {
                        distfamilleid.Add(item.familleid);
                    }
                }
                bool issousfamille = true;
                if (Selectedsousfamilles != null)
                {
                    foreach (sousfamille item in Selectedsousfamilles)
                    {
                        distsousfamilleid.Add(item.sousfamilleid);
                    }
                }
                bool issaison = true;
                if (Selectedsaisons != null)
                {
                    foreach (category4 item in Selectedsaisons)
                    {
                        distsaisonid.Add(item.category4id);
                    }
                }
                bool israyon = true;
                if (Selectedrayons != null)
                {
                    foreach (category item in Selectedrayons)
                    {
                        distrayonid.Add(item.categoryid);
                    }
                }

                bool ismarque = true;
                if (Selectedmarques != null)
                {
                    foreach (category2 item in Selectedmarques)
                    {
                        distmarqueid.Add(item.category2id);
                    }
                }

                bool isfournisseur = false;
                // A null supplier id compares as false, so null, 0 and negative ids all leave the
                // supplier unfiltered.
                if (this.Myfournisseurid > 0)
                    isfournisseur = true;


                bool isproduit = false;
                if (Myproduitid.HasValue && Myproduitid > 0)
                    isproduit = true;


                // A category filter is dropped when nothing is selected or when the selected count
                // equals the full lookup count. For example, with 12 families, selecting all 12
                // adds no family condition, while selecting 3 restricts rows to those 3. Only
                // counts are compared, not the ids themselves. Because sousfamilles is cached,
                // "all" for sub-families means all entries in the list last loaded through
                // Selectedfamilles.
                if (distfamilleid.Count == 0 || distfamilleid.Count == this.familles.Count)
                {
                    isfamille = false;
                }
                if (distsousfamilleid.Count == 0 || distsousfamilleid.Count == this.sousfamilles.Count)
                {
                    issousfamille = false;
                }
                if (distmarqueid.Count == 0 || distmarqueid.Count == this.Marques.Count)
                {
                    ismarque = false;
                }
                if (distrayonid.Count == 0 || distrayonid.Count == this.Rayons.Count)
                {
                    israyon = false;
                }
                if (distsaisonid.Count == 0 || distsaisonid.Count == this.Saisons.Count)
                {
                    issaison = false;
                }

                pb = new ProgressDialog();

                // Estimate total tasks
                int totalTasks = Selectedsites.Count * 10 + 50;
                pb.SetProgressProprity(1, totalTasks, false);

                pb.Show();

                pb.UpdateProgress(10);

                pb.UpdateProgress(10);

                // Mode 0 lists rows of the current site that have positive stock. Any other mode
                // lists rows flagged isstock from every site, with no quantity condition.
                if (this.SelectedMode0Index == 0)
                {
                    // The flags and id lists are captured locals, so each ternary collapses to
                    // true when its filter is off. Contains on an id list becomes a membership
                    // test in the query. AsNoTracking keeps the returned rows out of the shared
                    // context's change tracker.
                    var curGrid = mycontext.vproduitstocks.AsNoTracking().Where(x => 1 == 1 && (x.siteid == this.Mysiteid) && x.qtestock > 0 && (isproduit == true ? x.produitid == Myproduitid : true) && (isfournisseur == true ? x.fournisseurid == Myfournisseurid : true)
                        && (isfamille == true ? distfamilleid.Contains(x.familleid) : true) && (issousfamille == true ? distsousfamilleid.Contains(x.sousfamilleid) : true) && (ismarque == true ? distmarqueid.Contains((int)x.category2id) : true) && (issaison == true ? distsaisonid.Contains((int)x.category4id) : true) && (israyon == true ? distrayonid.Contains((int)x.categoryid) : true)

                        ).ToList();
                    this.LookUpproduits = new ObservableCollection<vproduitstock>(curGrid);
                }
                else
                {
                    var curGrid = mycontext.vproduitstocks.AsNoTracking().Where(x => 1 == 1 && x.isstock == true && (isproduit == true ? x.produitid == Myproduitid : true) && (isfournisseur == true ? x.fournisseurid == Myfournisseurid : true)
                        && (isfamille == true ? distfamilleid.Contains(x.familleid) : true) && (issousfamille == true ? distsousfamilleid.Contains(x.sousfamilleid) : true) && (ismarque == true ? distmarqueid.Contains((int)x.category2id) : true) && (issaison == true ? distsaisonid.Contains((int)x.category4id) : true) && (israyon == true ? distrayonid.Contains((int)x.categoryid) : true)

                        ).ToList();
                    // In both modes a new collection replaces the one taken from the parent; the
                    // parent's collection itself is not modified.
                    this.LookUpproduits = new ObservableCollection<vproduitstock>(curGrid);
                }

                pb.UpdateProgress(10);
                // The grid's source is set explicitly to the new collection instance.
                gridclt.ItemsSource = this.LookUpproduits;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);

            }
            finally
            {
                // Runs after success, after an error and after the early return, closing whatever
                // dialog the field holds.
                if (pb != null)
                    pb.Close();
            }

            
        }
        public virtual long? Myproduitfiltrerid { get; set; }
        /// <summary>
        /// When positive, this restricts the query to one product; null or 0 applies no product
        /// filter.
        /// </summary>
        public virtual long? Myproduitid { get; set; }
        /// <summary>
        /// Setting the same value does nothing. Otherwise, after notifying, it reloads the list of
        /// transfer sites other than this one, ordered by ordre.
        /// </summary>
        public int Mysiteid
        {
            get
            {
                return _Mysiteid;
            }

            set
            {
                if (_Mysiteid == value)
                {
                    return;
                }

                _Mysiteid = value;

                RaisePropertyChanged("Mysiteid");
                sites = new ObservableCollection<site>(this.mycontext.sites.AsNoTracking().Where(x=>x.siteid != Mysiteid && x.istransfert).OrderBy(x=>x.ordre));
                RaisePropertyChanged("sites");
            }
        }
        /// <summary>
        /// 0 selects current-site stock with positive quantity; any other value selects isstock
        /// rows from all sites.
        /// </summary>
        public int SelectedMode0Index { get; set; }
        

        private ObservableCollection<site> _sites;
        /// <summary>
        /// Lists only transfer sites other than Mysiteid, ordered by ordre.
        /// </summary>
        public ObservableCollection<site> sites
        {
            get
            {
                try
                {
                    // Every read of this property, like the other lookup lists below except
                    // sousfamilles, runs a fresh database query and returns a new collection; a
                    // database error yields null.
                    _sites = new ObservableCollection<site>(this.mycontext.sites.AsNoTracking().Where(x => x.siteid != Mysiteid && x.istransfert).OrderBy(x => x.ordre));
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
        /// When positive, this restricts the query to this supplier's rows.
        /// </summary>
        public virtual long? Myfournisseurid { get; set; }
        private fournisseur _SelectedFournisseur;
        public fournisseur SelectedFournisseur
        {
            get
            {
                return _SelectedFournisseur;
            }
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

        /// <summary>
        /// These lists are filled by multi-select editors as plain objects. The setters and
        /// Filtrerproduit cast their items to the matching entity types.
        /// </summary>
        private List<object> selectedmarques;
        private List<object> selectedgroupes;
        private List<object> selectedrayons;
        private List<object> selectedsaisons;
        private List<object> selectedfamilles;
        private List<object> selectedsousfamilles;
        private List<object> _Selectedsites;
        public List<object> Selectedmarques
        {
            get { return selectedmarques; }
            set { if (selectedmarques != value) { selectedmarques = value; RaisePropertyChanged("Selectedmarques"); } }
        }
        public List<object> Selectedgroupes
        {
            get { return selectedgroupes; }
            // When the list changes, this reloads familles from the database, restricted to the
            // selected groups' ids. A null or empty selection loads every family.
            set
            {
                if (selectedgroupes != value)
                {
                    selectedgroupes = value;
                    List<int> distinctgroup = new List<int>();
                    if (value != null)
                    {
                        foreach (groupe item in selectedgroupes)
                        {
                            distinctgroup.Add(item.groupeid);
                        }
                    }
                    this.familles = new ObservableCollection<famille>(mycontext.familles.Where(x => distinctgroup.Count > 0 ? distinctgroup.Contains((int)x.groupeid) : true));
                    RaisePropertyChanged("Selectedgroupes");
                    RaisePropertyChanged("familles");
                }
            }
        }
        public List<object> Selectedrayons
        {
            get { return selectedrayons; }
            set { if (selectedrayons != value) { selectedrayons = value; RaisePropertyChanged("Selectedrayons"); } }
        }
        public List<object> Selectedsaisons
        {
            get { return selectedsaisons; }
            set { if (selectedsaisons != value) { selectedsaisons = value; RaisePropertyChanged("Selectedsaisons"); } }
        }
        public List<object> Selectedfamilles
        {
            get { return selectedfamilles; }
            // When the list changes, this reloads sousfamilles for the selected families, or all
            // of them when none is selected. Because the sousfamilles getter caches its value,
            // this filtered list is what later reads return, including the count check in
            // Filtrerproduit.
            set
            {
                if (selectedfamilles != value)
                {
                    selectedfamilles = value;
                    List<int> distinctfamille = new List<int>();
                    if (value != null)
                    {
                        foreach (famille item in selectedfamilles)
                        {
                            distinctfamille.Add(item.familleid);
                        }
                    }
                    this.sousfamilles = new ObservableCollection<sousfamille>(mycontext.sousfamilles.Where(x => distinctfamille.Count > 0 ? distinctfamille.Contains(x.familleid) : true));
                    RaisePropertyChanged("Selectedfamilles");
                    RaisePropertyChanged("sousfamilles");
                }
            }
        }
        public List<object> Selectedsousfamilles
        {
            get { return selectedsousfamilles; }
            set { if (selectedsousfamilles != value) { selectedsousfamilles = value; RaisePropertyChanged("Selectedsousfamilles"); } }
        }
        private ObservableCollection<site> _Lookupsite;
        public List<object> Selectedsites
        {
            get
            {
                return _Selectedsites;
            }
            set
            {
                if (_Selectedsites != value)
                {
                    _Selectedsites = value;
                    RaisePropertyChanged("Selectedsites");
                }
            }
        }

        /// <summary>
        /// Returns every site with no filter, built from a fresh query on each read; it returns
        /// null if the query fails.
        /// </summary>
        public ObservableCollection<site> Lookupsite
        {
            get
            {
                try
                {
                    _Lookupsite = new ObservableCollection<site>(this.mycontext.sites);
                    return _Lookupsite;
                }
                catch (Exception ex)
                {

                }
                return null;
            }
            set
            {
                _Lookupsite = value;
                RaisePropertyChanged("Lookupsite");
            }
        }


        private ObservableCollection<category> _rayons;
        /// <summary>
        /// Like Saisons, Marques, familles and groupes below, this reloads the whole table on every
        /// read and returns null on a database error. A null here makes the count comparison in
        /// Filtrerproduit throw, and that error reaches the message box.
        /// </summary>
        public ObservableCollection<category> Rayons
        {
            get
            {
                try
                {
                    _rayons = new ObservableCollection<category>(this.mycontext.categories);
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
                RaisePropertyChanged("Rayons");
            }
        }

        private ObservableCollection<category4> _saisons;
        public ObservableCollection<category4> Saisons
        {
            get
            {
                try
                {
                    _saisons = new ObservableCollection<category4>(this.mycontext.categories4);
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
                RaisePropertyChanged("Saisons");
            }
        }

        private ObservableCollection<category2> _marques;
        public ObservableCollection<category2> Marques
        {
            get
            {
                try
                {
                    _marques = new ObservableCollection<category2>(this.mycontext.categories2);
                    return _marques;
                }
                catch (Exception ex)
                {

                }
                return null;
            }
            set
            {
                _marques = value;
                RaisePropertyChanged("Marques");
            }
        }

        private ObservableCollection<sousfamille> _sousfamilles;
        /// <summary>
        /// Unlike the other lookups, this loads only on the first read and then returns the cached
        /// list until the setter or Selectedfamilles replaces it.
        /// </summary>
        public ObservableCollection<sousfamille> sousfamilles
        {
            get
            {
                try
                {
                    _sousfamilles = _sousfamilles ?? new ObservableCollection<sousfamille>(this.mycontext.sousfamilles);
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
        private ObservableCollection<famille> _familles;
        public ObservableCollection<famille> familles
        {
            get
            {
                try
                {
                    _familles = new ObservableCollection<famille>(this.mycontext.familles);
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


        private ObservableCollection<groupe> _groupes;
        public ObservableCollection<groupe> groupes
        {
            get
            {
                try
                {
                    _groupes = new ObservableCollection<groupe>(this.mycontext.groupes);
                    return _groupes;
                }
                catch (Exception ex)
                {

                }
                return null;
            }
            set
            {
                _groupes = value;
                RaisePropertyChanged("groupes");
            }
        }

        /// <summary>
        /// Passes the context's supplier set through fournisseur.GetfournisseurInfo and wraps the
        /// result in a new collection on every read; it returns null on error.
        /// </summary>
        public ObservableCollection<fournisseur> LookUpfournisseurs
        {
            get
            {
                try
                {
                    return new ObservableCollection<fournisseur>(fournisseur.GetfournisseurInfo(this.mycontext.fournisseurs));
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
        /// <summary>
        /// Enter moves to the next cell instead of its default action and marks the key handled.
        /// The event is then passed to the window's OnPreviewKeyDown. The sender must be a
        /// TableView, or the cast throws and the catch ignores the key.
        /// </summary>
        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == System.Windows.Input.Key.Enter)
                {
                    TableView view = (TableView)sender;
                    view.MoveNextCell();
                    e.Handled = true;
                }
                base.OnPreviewKeyDown(e);
            }
            catch (Exception)
            {


            }
        }

        private void btfiltrer_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// A double-click returns the row under the grid's current position.
        /// </summary>
        private void Viewclt_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                setproduct();

            }
            catch (Exception)
            {


            }
        }

        private void btaddrowClick(object sender, RoutedEventArgs e)
        {
            try
            {
                setproduct();

            }
            catch (Exception)
            {


            }
        }

        /// <summary>
        /// This only forwards the key to the window's base preview handling, with no picking logic.
        /// </summary>
        private void gridclt_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                base.OnPreviewKeyDown(e);

            }
            catch (Exception)
            {


            }
        }

        /// <summary>
        /// Returns the grid's current product to the parent as a one-product list, as setliste
        /// returns the whole list, and closes the window with a true dialog result.
        /// Nothing happens while no product is selected.
        /// </summary>
        private void setproduct()
        {
            try
            {
                // The as cast yields null for an empty grid or a non-vproduitstock item, in which
                // case the window stays open.
                SelectedProduct = gridclt.CurrentItem as vproduitstock;
                if (SelectedProduct!=null)
                {
                    DialogResult = true;
                    Windowparent.SetProduitfiltrer(new List<vproduitstock> { SelectedProduct });
                    Close();
                }
            }
            catch (Exception)
            {


            }
        }

        /// <summary>
        /// Holds the row last returned by setproduct.
        /// </summary>
        private vproduitstock SelectedProduct { get; set; }
        /// <summary>
        /// Returns the whole LookUpproduits collection to the parent: the Filtrerproduit result, or
        /// the parent's own list if no filter has run. The collection is sent as it stands,
        /// regardless of what the grid's search box displays. If the list is null or empty, nothing
        /// is sent and the window stays open.
        /// </summary>
        private void setliste()
        {
            try
            {
                if (LookUpproduits != null && LookUpproduits.Any())
                {
                    DialogResult = true;
                    Windowparent.SetProduitfiltrer(LookUpproduits.ToList());
                    Close();
                }
            }
            catch (Exception)
            {


            }
        }
        /// <summary>
        /// Enter returns the current row; every key is also passed to the window's base preview
        /// handling.
        /// </summary>
        private void Viewclt_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    setproduct();
                }
                base.OnPreviewKeyDown(e);
            }
            catch (Exception)
            {


            }
        }

        /// <summary>
        /// This catches Enter during the preview phase, so the current row is returned before the
        /// grid processes the key itself.
        /// </summary>
        private void gridclt_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    setproduct();
                }
                base.OnPreviewKeyDown(e);
            }
            catch (Exception)
            {


            }
        }

        /// <summary>
        /// Puts keyboard focus on the grid when the window opens.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.gridclt.Focus();

            }
            catch (Exception)
            {


            }
        }

        private void gridclt_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The focus call is queued on the dispatcher rather than run at once, so it
                // happens after the current loading work and can move focus from the grid to its
                // search box.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    (sender as GridControl).View.SearchControl.Focus();
                }));
            }
            catch (Exception)
            {


            }
        }

        /// <summary>
        /// Returns every listed row through setliste.
        /// </summary>
        private void btaddlisteClick(object sender, RoutedEventArgs e)
        {
            try
            {
                this.setliste();
            }
            catch (Exception)
            {


            }
        }

        /// <summary>
        /// Reruns the query with the current selections.
        /// </summary>
        private void btnfiltre_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Filtrerproduit();

            }
            catch (Exception)
            {


            }
        }
    }
}
