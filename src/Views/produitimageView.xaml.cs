/*
 * A WPF user control for filtering products, picking one, and managing its web category, its
 * colour variations and its image gallery in the database. Filters come from the synthesefilter
 * dialog and the search box, and Afficher uses them to fill Listedets. Picking a row in
 * gridControl sets Entity, and from Entity affichedetails builds the colour list and
 * remplirproductsgallery loads the images. Image moves and deletes run raw SQL in short-lived
 * contexts, and the gallery is reloaded afterwards. The control is its own DataContext, and most
 * lookup lists are cached after their first read through the shared mycontext.
 */
using Galvalia.Localization;
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Charts;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Galvalia.Model;
using Galvalia.Models;
using System.Globalization;
using Microsoft.EntityFrameworkCore;
using Galvalia.ViewModels;
using Galvalia.Services;

namespace Galvalia.Views
{
    public partial class produitimageView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Shared context for the read queries. It is created on first read and kept until replaced
        /// or disposed by btclose_Click. Saves and deletes open their own departmentContext
        /// instead, so their transactions stay separate from this one.
        /// </summary>
        public departmentContext mycontext
        {
            get => _context ?? (_context = new departmentContext());
            set
            {
                _context = value;
                RaisePropertyChanged(nameof(mycontext));
            }
        }
        #region Construct

        private departmentContext _context;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the named property. Several methods call it again right after
        /// assigning through a setter that has already raised it.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
        
        #region Properties
        private produitimage _Selectedprouitimage;
        private produitimage _Selectedvprouitimage;
        private  fournisseur _SelectedFournisseur;
        /// <summary>
        /// The control is its own DataContext, so XAML bindings resolve against the properties
        /// below. The gallery fill at the end returns at once, because Entity is still null at this
        /// point.
        /// </summary>
        public produitimageView()
        {
            try
            {
                InitializeComponent();
                DataContext = this;                
                imageEdit1.DataContext = this;
                // The default date range covers the whole of today. The start is midnight, and the
                // end is midnight plus 23 hours 59 minutes, i.e. 23:59 on the same day.
                this.datedebut = DateTime.Now.Date;
                this.datefin = DateTime.Now.Date.AddHours(23).AddMinutes(59);
                this.remplirproductsgallery();
                testwp();


            }
            catch (Exception ex)
            {
            }

        }

        public async void testwp()
        {           
            
        }

        /// <summary>
        /// Swaps the content of the grid's indicator column header for a ButtonEdit that shows only
        /// its default button and no text. The header and its border are found by their template
        /// part names. If either lookup returns null, the member access throws, the exception is
        /// caught, and the header keeps its original content.
        /// </summary>
        private void griddet_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var Indicator = griddet.GetVisualChildren().OfType<IndicatorColumnHeader>().Where(x=>x.Name== "PART_Indicator").FirstOrDefault();
                var media = Indicator.GetVisualChildren().OfType<Border>().Where(x => x.Name == "PART_Border").FirstOrDefault();
                var btt = new ButtonEdit();
                btt.AllowDefaultButton = true;
                btt.ShowText = false;
                media.Child = btt;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Puts the caret in the imagename cell of the new-item row so that a new image can be
        /// typed at once. The grid is focused first so that the view can pass focus on to a cell.
        /// If that cell has no realized element, the method stops after moving the focused row.
        /// </summary>
        private void buttonsave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                griddet.Focus();
                int handle = GridControl.NewItemRowHandle;
                var columnsend = griddet.Columns["imagename"];
                griddet.CurrentColumn = columnsend;
                var p = gridview.GetCellElementByRowHandleAndColumn(handle, columnsend);
                gridview.FocusedRowHandle = handle;
                if (p == null) return;
                p.Focus();

            }
            catch (Exception ex)
            {
            }
           
        }

        /// <summary>
        /// After each row edit, focus goes back to the imagename cell of the new-item row, so rows
        /// can be entered one after another without using the mouse.
        /// </summary>
        private void gridview_RowEditFinished(object sender, RowEditFinishedEventArgs e)
        {
            try
            {
                int handle = GridControl.NewItemRowHandle;
                var columnsend = griddet.Columns["imagename"];
                griddet.CurrentColumn = columnsend;
                var p = gridview.GetCellElementByRowHandleAndColumn(handle, columnsend);
                gridview.FocusedRowHandle = handle;
                if (p == null) return;
                p.Focus();
            }
            catch (Exception ex)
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
        /// Applies the conditional-formatting value as the cell's appearance. Setting Handled tells
        /// the grid to use this result instead of its own.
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
        /// Clears the grid's ItemsSource when it unloads, so the grid no longer holds a reference
        /// to the bound collection.
        /// </summary>
        private void gridControl_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                ((GridControl)sender).ItemsSource = null;
            }
            catch (Exception ex)  
            {
            }
        }

        /// <summary>
        /// Removes this view's entry from the default menu, keyed by the class name, and then
        /// disposes the shared context.
        /// </summary>
        private void btclose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DevAVDbViewModel.DefaultMenu.RemoveByid(GetType().Name);
                this.mycontext.Dispose();
            }
            catch (Exception)
            {
            }
        }
        #endregion
        #region Bindable Properties
        /// <summary>
        /// Supplier filter. Afficher adds a supplier condition only when this is non-null.
        /// btnfiltre_Click preloads the supplier lookup with it.
        /// </summary>
        public virtual long? Myfournisseurid { get; set; }
        public virtual produitimage Selectedprouitimage
        {
            get { return _Selectedprouitimage; }
            set
            {
                if (_Selectedprouitimage == value)
                    return;
                _Selectedprouitimage = value;
                RaisePropertyChanged(nameof(Selectedprouitimage));
            }
        }
        public virtual produitimage Selectedvprouitimage
        {
            get { return _Selectedvprouitimage; }
            set
            {
                if (_Selectedvprouitimage == value)
                    return;
                _Selectedvprouitimage = value;
                RaisePropertyChanged(nameof(Selectedvprouitimage));
            }
        }

        public fournisseur SelectedFournisseur
        {
            get
            {
                return _SelectedFournisseur;
            }
            set
            {
                if (_SelectedFournisseur == value) return;
                _SelectedFournisseur = value;
                RaisePropertyChanged(nameof(SelectedFournisseur));
            }
        }
        /// <summary>
        /// The four category selections are typed as List of object because they come from
        /// multi-select lookups. Afficher casts their items to category4, category, famille and
        /// sousfamille, so an item of any other type throws there and its message is shown.
        /// </summary>
        private List<object> selectedsaisons;
        public List<object> Selectedsaisons
        {
            get { return selectedsaisons; }
            set
            {
                if (selectedsaisons != value)
                {
                    selectedsaisons = value;
                    RaisePropertyChanged(nameof(Selectedsaisons));
                }
            }
        }
        public List<object> Selectedrayons
        {
            get { return selectedrayon; }
            set
            {
                if (selectedrayon != value)
                {
                    selectedrayon = value;
                    RaisePropertyChanged(nameof(Selectedrayons));
                }
            }
        }
        public List<object> Selectedfamilles
        {
            get { return selectedfamilles; }
            set
            {
                if (selectedfamilles != value)
                {
                    selectedfamilles = value;
                    RaisePropertyChanged(nameof(Selectedfamilles));
                }
            }
        }
        public List<object> Selectedsousfamilles
        {
            get { return selectedsousfamilles; }
            set
            {
                if (selectedsousfamilles != value)
                {
                    selectedsousfamilles = value;
                    RaisePropertyChanged(nameof(Selectedsousfamilles));
                }

            }
        }
        private List<object> selectedsousfamilles;
        private List<object> selectedfamilles;
        private List<object> selectedrayon;
        public virtual DateTime? datedebut { get; set; }

        public virtual DateTime? datefin { get; set; }
        #endregion
        #region Command

        #endregion
        #region Methods

        private ObservableCollection<produitsview> _Listedets;
        private ProgressDialog pb;

        /// <summary>
        /// Reloads Listedets from produitsviews, keeping only products whose categoriewebid is
        /// above zero. A long argument selects one product. Otherwise the search text is matched,
        /// ignoring case, against reference, barcode2 or produitcode, and the first match is used;
        /// no match means no product filter. Each category filter applies only when its selection
        /// is non-empty and smaller than the full list. A progress dialog is shown during the load
        /// and closed in the finally block, and any error is shown in a message box.
        /// </summary>
        private void Afficher(object obj)
        {
            try
            {
                // The list is reset before the query runs, so the grid is empty if the query later
                // fails.
                this.Listedets = new ObservableCollection<produitsview>();
                pb = new ProgressDialog(); 
                pb.SetProgressProprity(1, 100, false);
                pb.Show();
                pb.UpdateProgress(10);

                var distfamilleid = new List<int>();
                var distsousfamilleid = new List<int>();
                var distsaisons = new List<int>();
                var distrayons = new List<int>();
                var distsites = new List<int>();
                var myproduitid = 0L;


                if (obj != null && obj is long)
                {
                    myproduitid = (long)obj;
                }
                else
                {
                    var rftxt = txtsearch.Text.ToLower();
                    if (!string.IsNullOrEmpty(rftxt))
                    {
                        var myitem = mycontext.produits.AsNoTracking().Where(x => x.reference.ToLower() == rftxt
                            || x.barcode2.ToLower() == rftxt
                            || x.produitcode.ToLower() == rftxt
                            ).FirstOrDefault();
                        if (myitem != null)
                        {
                            myproduitid = myitem.produitid;
                        }
                    }
                }
               

                // These flags start as true and are switched off below when their selection would
                // not narrow anything.
                var isfamille = true;
                if (this.Selectedsites != null)
                {
                    distsites = new List<int>();
                    foreach (site item in this.Selectedsites)
                    {
                        distsites.Add(item.siteid);
                    }
                }

                if (this.Selectedfamilles != null)
                {
                    foreach (famille item in this.Selectedfamilles)
                    {
                        distfamilleid.Add(item.familleid);
                    }
                }

                var issousfamille = true;
                if (this.Selectedsousfamilles != null)
                {
                    foreach (sousfamille item in this.Selectedsousfamilles)
                    {
                        distsousfamilleid.Add(item.sousfamilleid);
                    }
                }

                var issaison = true;
                if (this.Selectedsaisons != null)
                {
                    foreach (category4 item in this.Selectedsaisons)
                    {
                        distsaisons.Add(item.category4id);
                    }
                }

                var israyon = true;
                if (this.Selectedrayons != null)
                {
                    foreach (category item in this.Selectedrayons)
                    {
                        distrayons.Add(item.categoryid);
                    }

                }
                var isfournisseur = false;
                if (this.Myfournisseurid != null)
                {
                    isfournisseur = true;
                }

                // A selection of every item counts the same as no selection. For example, if 5 of
                // 5 familles are selected, the count test makes isfamille false and no family
                // condition is added. For saisons and rayons, this also lets rows with a null
                // category id through.
                if (distfamilleid.Count == 0 || (distfamilleid.Count == this.familles.Count))
                    isfamille = false;

                if (distsousfamilleid.Count == 0 || (distsousfamilleid.Count == this.sousfamilles.Count))
                    issousfamille = false;

                if (distsaisons.Count == 0 ||
                    distsaisons.Count == this.saisons.Count)
                    issaison = false;

                if (distrayons.Count == 0 ||
                   distrayons.Count == this.rayons.Count)
                    israyon = false;


                if (distsites.Count != 0)
                {
                    var q = distsites.Count;
                    var r = this.sites.Count;
                }
                pb.UpdateProgress(20);
                // Each condition is written as flag ? test : true, so an inactive filter becomes a
                // constant that the query can drop. The Contains calls on the id lists become IN
                // lists in SQL. Only the final ordering by produitcode runs in memory, after the
                // first ToList.
                var myresult = mycontext
                        .produitsviews
                        .AsNoTracking()
                        .Where(x => true
                    && (x.categoriewebid > 0)
                     && (myproduitid > 0 ? (x.produitid == (myproduitid)) : true)
                    && (isfournisseur ? (x.fournisseurid == (Myfournisseurid)) : true)
                    && (issaison ? (x.category4id != null && distsaisons.Contains((int)(x.category4id))) : true)
                    && (israyon ? (x.categoryid != null && distrayons.Contains((int)(x.categoryid))) : true)
                    && (isfamille ? distfamilleid.Contains(x.familleid) : true)
                    && (issousfamille ? distsousfamilleid.Contains(x.sousfamilleid) : true)
                    ).ToList().OrderBy(x=>x.produitcode).ToList();
                pb.UpdateProgress(30);
                pb.UpdateProgress(40);
                Listedets = new ObservableCollection<produitsview>(myresult);
                if (pb != null)
                    pb.UpdateProgress(50);
                pb.UpdateProgress(60);
                pb.UpdateProgress(70);
                pb.UpdateProgress(80);
                pb.UpdateProgress(100);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
            finally
            {
                // The progress dialog is closed on both the success path and the error path.
                if (pb != null)
                pb.Close();
            }
        }

        /// <summary>
        /// Every series point is drawn in the fixed RGB colour 255, 69, 0, whatever its series or
        /// value.
        /// </summary>
        private void Chartrayon1_CustomDrawSeriesPoint(object sender, CustomDrawSeriesPointEventArgs e)
        {
            try
            {
                e.DrawOptions.Color = System.Windows.Media.Color.FromRgb(255, 69, 0);

            }
            catch (Exception)
            {
            }
        }

        private void Chartrayon1_CustomDrawCrosshair(object sender, CustomDrawCrosshairEventArgs e)
        {

        }

        /// <summary>
        /// Week number under the current culture's calendar, with weeks starting on Monday and week
        /// 1 being the first week that has at least four days in the new year. A date in a leading
        /// partial week of three or fewer days gets the previous year's last week number. The
        /// method returns 0 if the calendar call throws.
        /// </summary>
        int GetWeekNumber(DateTime mydate)
        {
            try
            {
                CultureInfo ciCurr = CultureInfo.CurrentCulture;
                int weekNum = ciCurr.Calendar.GetWeekOfYear(mydate, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
                return weekNum;
                
            }
            catch (Exception)
            {
            }
            return 0;
        }
        /// <summary>
        /// The product currently picked in gridControl, or null when none is picked. The colour
        /// list, the galleries, both save buttons and the image-name prefix all read it.
        /// </summary>
        public produitsview Entity { get; set; }
        private ObservableCollection<couleur> _Listecouleurs;
        /// <summary>
        /// All colours, loaded once and untracked. buttonsave2_Click looks up the web colour chosen
        /// for each product colour here by matching couleurid.
        /// </summary>
        public ObservableCollection<couleur> Listecouleurs
        {
            get
            {
                try
                {
                    if (_Listecouleurs == null)
                    {
                        _Listecouleurs = new ObservableCollection<couleur>(mycontext.couleurs.AsNoTracking());
                    }
                    return _Listecouleurs;
                }
                catch (Exception ex)
                {
                }
                return null;
            }
            set { _Listecouleurs = value; RaisePropertyChanged(nameof(Listecouleurs)); }
        }


        private ObservableCollection<produitctview> _Listedetcouleurs;
        /// <summary>
        /// One row per colour of the current product, built by affichedetails. buttonsave2_Click
        /// reads back the couleurwebid edited in these rows.
        /// </summary>
        public ObservableCollection<produitctview> Listedetcouleurs
        {
            get
            {
                try
                {
                    if (_Listedetcouleurs == null)
                    {
                        _Listedetcouleurs = new ObservableCollection<produitctview>();
                    }

                    return _Listedetcouleurs;
                }

                catch (Exception ex)
                {
                }
                    return null;
            }
            set
            { _Listedetcouleurs = value; RaisePropertyChanged(nameof(Listedetcouleurs)); }
        }


        private ObservableCollection<categorieweb> _LookUpcategoriewebs;
        /// <summary>
        /// Web categories restricted to parentid greater than zero, loaded once through
        /// categorieweb.GetInfo.
        /// </summary>
        public ObservableCollection<categorieweb> LookUpcategoriewebs
        {
            get
            {
                try
                {
                    if (this._LookUpcategoriewebs == null)
                    {                         
                        this._LookUpcategoriewebs = new ObservableCollection<categorieweb>(categorieweb.GetInfo(mycontext.categoriewebs.AsNoTracking().Where(x=>x.parentid > 0)).ToList());
                    }
                    return this._LookUpcategoriewebs;
                }

                catch (Exception ex)
                {
                }
                return null;
            }
            set
            { _LookUpcategoriewebs = value; RaisePropertyChanged(nameof(LookUpcategoriewebs)); }
        }
        /// <summary>
        /// The current product's images that have no colour variation (couleurwebid null), ordered
        /// by position. Its in-memory order is what Rorderproductsgallery writes back as positions.
        /// </summary>
        public ObservableCollection<produitimage> _productsgallery;

        public ObservableCollection<produitimage> productsgallery
        {
            get => _productsgallery;
            set
            {
                if (_productsgallery == value)
                    return;
                _productsgallery = value;
                RaisePropertyChanged(nameof(productsgallery));
            }
        }
        /// <summary>
        /// Images of the current product for the colour variation focused in gridcouleur, filled by
        /// remplirvriationsgallery.
        /// </summary>
        public ObservableCollection<produitimage> _variationgallery;
        public ObservableCollection<produitimage> variationgallery
        {
            get => _variationgallery;
            set
            {
                if (_variationgallery == value)
                    return;
                _variationgallery = value;
                RaisePropertyChanged(nameof(variationgallery));
            }
        }
        /// <summary>
        /// Replaces the whole collection rather than updating it, so the grid rebinds to the fresh
        /// query result. With no Entity, the current gallery is left as it is.
        /// </summary>
        public void remplirproductsgallery()
        {
            try
            {
                if (Entity == null)
                {
                    return;
                }
                productsgallery = new ObservableCollection<produitimage>(produitimage.GetproduitimageInfo(mycontext.produitimages.AsNoTracking().Where(x => x.couleurwebid == null && x.produitid == Entity.produitid).OrderBy(x=>x.position)));
                RaisePropertyChanged(nameof(productsgallery));
            }
            catch (Exception ex)
            {
            }

        }
        /// <summary>
        /// Loads the images whose couleurwebid equals that of the row focused in gridcouleur. If no
        /// row is focused, the cast gives null, the property access throws, the exception is
        /// caught, and variationgallery keeps its previous contents.
        /// </summary>
        public void remplirvriationsgallery()
        {
            try
            {
                if (Entity == null)
                {
                    return;
                }
                var myprodvariation = gridcouleur.CurrentItem as produitctview;
                
                variationgallery = new ObservableCollection<produitimage>(produitimage.GetproduitimageInfo(mycontext.produitimages.AsNoTracking().Where(x => x.couleurwebid == myprodvariation.couleurwebid && x.produitid == Entity.produitid).OrderBy(x=>x.position)));
                RaisePropertyChanged(nameof(variationgallery));
            }
            catch (Exception ex)
            {
            }

        }
        /// <summary>
        /// Result of Afficher, bound to the product grid. The getter creates an empty collection if
        /// none has been assigned yet.
        /// </summary>
        public ObservableCollection<produitsview> Listedets
        {
            get
            {
                try
                {
                    if (_Listedets == null)
                    {
                        _Listedets = new ObservableCollection<produitsview>();
                    }
                    return _Listedets;
                }
                catch (Exception ex)
                {

                }
                return null;
            }
            set
            {
                _Listedets = value;
                RaisePropertyChanged(nameof(Listedets));
            }
        }

        /// <summary>
        /// Full tables loaded once and untracked. They serve both as the filter dialog's choices
        /// and as the totals that Afficher compares selection counts against.
        /// </summary>
        private ObservableCollection<sousfamille> _sousfamilles;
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
            set { _sousfamilles = value; RaisePropertyChanged("sousfamilles"); }
        }
        private ObservableCollection<famille> _familles;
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
            set { _familles = value; RaisePropertyChanged("familles"); }
        }
        private ObservableCollection<category4> _saisons;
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
            set { _saisons = value; RaisePropertyChanged("saisons"); }
        }
        private ObservableCollection<category> _rayons;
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
            set { _rayons = value; RaisePropertyChanged("rayons"); }
        }
       
        /// <summary>
        /// Unlike the other lookups, the getter runs a new supplier query on every read instead of
        /// caching the result.
        /// </summary>
        private ObservableCollection<fournisseur> _LookUpfournisseurs = new ObservableCollection<fournisseur>();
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
            set { _LookUpfournisseurs = value; RaisePropertyChanged(nameof(LookUpfournisseurs)); }
        }
        private List<object> selectedsites;
        /// <summary>
        /// Afficher converts the items of this selection into site ids.
        /// </summary>
        public List<object> Selectedsites
        {
            get { return selectedsites; }
            set { selectedsites = value; RaisePropertyChanged(nameof(Selectedsites)); }
        }

        private ObservableCollection<site> _sites;
        public ObservableCollection<site> sites
        {
            get
            {
                try
                {
                    if (_sites == null)
                    {
                        _sites = new ObservableCollection<site>(mycontext.sites.AsNoTracking());
                    }
                    return _sites;
                }
                catch (Exception ex)
                {
                }
                return null;
            }
            set { _sites = value; RaisePropertyChanged("sites"); }
        }
        /// <summary>
        /// Opens the filter dialog with this control as its DataContext. Its lookups are fed the
        /// cached lists and preset to the current selections. The product list is reloaded only
        /// when the dialog returns true. Afficher(null) is used, so any text in the search box
        /// still applies as well.
        /// </summary>
        private void btnfiltre_Click(object sender, RoutedEventArgs e)
        {
            try
            {
               
                synthesefilter srt = new synthesefilter();
                srt.DataContext = this;
                srt.lookfournisseur.ItemsSource = this.LookUpfournisseurs;
                srt.Lookfamille.ItemsSource = this.familles;
                srt.Looksousfamille.ItemsSource = this.sousfamilles;
                srt.Lookrayon.ItemsSource = this.rayons;
                srt.Looksaison.ItemsSource = this.saisons;


                srt.lookfournisseur.EditValue = this.Myfournisseurid;
                srt.Lookfamille.EditValue = this.Selectedfamilles;
                srt.Looksousfamille.EditValue = this.Selectedsousfamilles;
                srt.Lookrayon.EditValue = this.Selectedrayons;
                srt.Looksaison.EditValue = this.Selectedsaisons;

                var myrs = srt.ShowDialog();
                if (myrs == true)
                {
                    Afficher(null);
                }
            }
            catch (Exception er)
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
        /// Reloads the product list using the current filters and search text.
        /// </summary>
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

        private void bprint_Click(object sender, RoutedEventArgs e)
        {
            
        }

        private string indicateurlib { get; set; }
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
        /// Enter acts like Tab and moves focus to the next element. Marking the event handled stops
        /// the focused control from also reacting to Enter.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == System.Windows.Input.Key.Enter)
                {
                    TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Next);
                    UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
                    if (keyboardFocus != null)
                    {
                        keyboardFocus.MoveFocus(request);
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

        /// <summary>
        /// Reloads the product list with the current filters whenever the window this handler is
        /// attached to closes.
        /// </summary>
        private void Afficher_Closed(object sender, EventArgs e)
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
        /// Runs on every edit of the search box, but reloads only when the text exactly matches,
        /// ignoring case, a reference, barcode2 or produitcode. Partial text matches nothing and
        /// leaves the list unchanged.
        /// </summary>
        private void txtsearch_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                var rftxt = txtsearch.Text.ToLower();
                if (!string.IsNullOrEmpty(rftxt))
                {
                    var myitem = mycontext.produits.AsNoTracking().Where(x => x.reference.ToLower() == rftxt 
                    || x.barcode2.ToLower()== rftxt
                    || x.produitcode.ToLower() == rftxt
                    ).FirstOrDefault();
                    if (myitem != null)
                    {
                        Afficher(myitem.produitid);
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

        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            
        }

        /// <summary>
        /// Builds one colour row per distinct couleurid of the current product. The label, web
        /// colour id and web label come from the first produitctview row of that colour, and a null
        /// web colour id becomes 0. For example, three sizes in colour 5 and two in colour 7 give
        /// two rows. The query runs at ToList, and if Entity is null the exception leaves the list
        /// unchanged.
        /// </summary>
        private void affichedetails()
        {
            try
            {
                var produitcts = mycontext.produitctviews.Where(x=>x.produitid == Entity.produitid);
                var groupescouleurs = produitcts.GroupBy(x => new { couleurid = x.couleurid })
                    .Select(x => new
                    {
                        couleurid = x.Key.couleurid,
                        couleurlibelle = produitcts.Where(j => j.couleurid == x.Key.couleurid).FirstOrDefault().couleurlibelle,
                        couleurwebid = produitcts.Where(j => j.couleurid == x.Key.couleurid).FirstOrDefault().couleurwebid == null
                            ? 0
                            : produitcts.Where(j => j.couleurid == x.Key.couleurid).FirstOrDefault().couleurwebid,
                        couleurlibelleweb = produitcts.Where(j => j.couleurid == x.Key.couleurid).FirstOrDefault().couleurlibelleweb
                    });
                var lscouleurs = groupescouleurs.Select(x => new produitctview { couleurid = x.couleurid, couleurlibelle = x.couleurlibelle, couleurwebid = x.couleurwebid, couleurlibelleweb = x.couleurlibelleweb }).ToList();
                this.Listedetcouleurs = new ObservableCollection<produitctview>(lscouleurs);
                RaisePropertyChanged(nameof(Listedetcouleurs));
            }
            catch (Exception)
            {
                
            }
        }
        /// <summary>
        /// Picking a product sets Entity and rebuilds the colour list and the image gallery. When
        /// nothing is picked, Entity is cleared but the colour list and the gallery keep what they
        /// last showed.
        /// </summary>
        private void gridControl_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            try
            {
                var val = gridControl.CurrentItem as produitsview;
                if (val != null)
                {
                    this.Entity = val;
                    affichedetails();

                    remplirproductsgallery();
                }
                else
                {
                    this.Entity = null;

                }

                RaisePropertyChanged(nameof(Entity));

            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Saves the current product's web category and label, then copies the chosen web colours
        /// onto its produit2 rows. Both steps run on a fresh context inside one transaction, and
        /// any failure rolls back and shows the error. For example, if the colour row for couleurid
        /// 5 has couleurwebid 12, every produit2 row with couleurid 5 gets id 12 and the label of
        /// colour 12 from Listecouleurs. On success, Entity and the colour list are cleared, but
        /// the product grid is not reloaded.
        /// </summary>
        private void buttonsave2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using var dbcontext = new departmentContext();
                try
                {
                    // Without a web category nothing is saved. This return happens before the
                    // transaction begins.
                    if (Entity.categoriewebid == null)
                        return;
                    dbcontext.Database.BeginTransaction();
                    var mcl = dbcontext.produit2s.Where(x => x.produitid == Entity.produitid).Distinct().ToList();
                    
                    // If the product row no longer exists, det is null, the next line throws, and
                    // the catch rolls back and reports the error.
                    var det = dbcontext.produits.Where(x => x.produitid == Entity.produitid).FirstOrDefault();
                    det.categoriewebid = Entity.categoriewebid;
                    det.produitlibelle = Entity.produitlibelle;
                    dbcontext.produits.Attach(det);
                    dbcontext.Entry(det).State =  EntityState.Modified;
                    // This first save runs inside the transaction, so the product change is not
                    // committed until CommitTransaction below.
                    dbcontext.SaveChanges();
                    foreach (var e1 in mcl)
                    {
                        foreach (var e2 in Listedetcouleurs.Where(x => x.couleurid == e1.couleurid).ToList())
                        {
                            // A web colour id that matches no known colour, including the 0 that
                            // affichedetails substitutes for null, skips that produit2 row and
                            // leaves it unchanged.
                            var couleurweb = Listecouleurs.Where(x => x.couleurid==e2.couleurwebid).FirstOrDefault();
                            if (couleurweb == null)
                                continue;
                            e1.couleurlibelleweb= couleurweb.couleurlibelle;
                            e1.couleurwebid = couleurweb.couleurid;
                            dbcontext.produit2s.AttachRange(e1);
                            dbcontext.Entry(e1).State = EntityState.Modified;
                        }
                    }
                   
                    dbcontext.SaveChanges();
                    this.Entity = null;
                    this.RaisePropertyChanged(nameof(Entity));
                    this.Listedetcouleurs = new ObservableCollection<produitctview>();
                    this.RaisePropertyChanged(nameof(Listedetcouleurs));
                    dbcontext.Database.CommitTransaction();
                }
                catch (Exception er)
                {
                    dbcontext.Database.RollbackTransaction();
                    DXMessageBox.Show(er.Message);
                }
            }
            catch (Exception er)
            {
            }
           
        }

        private void griddet_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Only the new-item row is handled here. Once a URL is entered and the position is still
        /// empty or 0, the position is set to one more than mycalcul.Count of the gallery, and the name
        /// is set to reference-position. For example, if that count is 3 for reference "AB12", the
        /// values are 4 and "AB12-4". With no gallery loaded, the position is 0, which row
        /// validation then rejects.
        /// </summary>
        private void gridview_CellValueChanging(object sender, CellValueChangedEventArgs e)
        {
            if (gridview.FocusedRowHandle == GridControl.NewItemRowHandle)
            {
                var myobject = (produitimage)this.griddet.GetRow(gridview.FocusedRowHandle);


                // Convert.ToString returns an empty string for a null cell, so a position that was
                // never set also passes this test.
                if (((GridControl)griddet).GetCellValue(gridview.FocusedRowHandle, "urlimage") != null && new[] { "", "0" }.Contains(Convert.ToString(((GridControl)griddet).GetCellValue(gridview.FocusedRowHandle, "position"))))
                {
                    var myposition = productsgallery != null
                    ? mycalcul.Count(productsgallery) + 1
                    : 0;
                    var imagename = Entity.reference + "-" + myposition.ToString();
                    griddet.SetCellValue(gridview.FocusedRowHandle, "position", myposition);
                    griddet.SetCellValue(gridview.FocusedRowHandle, "imagename", imagename);
                }
            }
        }
        private void gridview_RowEditStarting(object sender, RowEditStartingEventArgs e)
        {

        }

        private void gridview_InvalidRowException(object sender, InvalidRowExceptionEventArgs e)
        {

        }

        private void gridview_ShowingEditor(object sender, ShowingEditorEventArgs e)
        {
        }

        /// <summary>
        /// Row validation for the image grid. It is skipped, with the row accepted, while the
        /// action column is focused or an in-place editor holds keyboard focus. A new row is
        /// rejected with a message when its position is 0 or less. An existing row is valid only
        /// with a positive position and a non-empty urlimage. Whatever the outcome, the finally
        /// block returns focus to the urlimage cell of the new-item row.
        /// </summary>
        private void TableView_ValidateRow(object sender, GridRowValidationEventArgs e)
        {
            var cell = 0;
            produitimage myproduitimage = null;
            try
            {
                try
                {
                    var keyards = Keyboard.FocusedElement;
                    var mycurrentcolum = gridview.FocusedColumn;
                    // Because && binds tighter than ||, this reads as: the action column is
                    // focused, or the focused element's string form equals the in-place editor's
                    // type name.
                    if (mycurrentcolum != null && mycurrentcolum.FieldName == "action" || (keyards != null && keyards.ToString() == @"DevExpress.Xpf.Editors.InplaceBaseEdit"))
                    {
                        e.IsValid = true;
                        return;
                    }
                }
                catch (Exception er)
                {
                }


                if (e.Row == null) return;
                myproduitimage = (produitimage)e.Row;

                if (e.RowHandle == GridControl.NewItemRowHandle)
                {
                    if (myproduitimage != null )
                    {
                        var myprodid=myproduitimage.produitid;
                        if (myproduitimage.position <= 0)
                        {
                            DXMessageBox.Show("Position non Valide");
                            e.IsValid = false;
                            e.Handled = true;
                            return;
                        }
                        if (e.IsValid)
                        {
                            cell = 1;
                        }


                    }
                    else
                    {
                        e.IsValid = false;
                        cell = 0;
                    }
                }
                else
                {
                    e.IsValid = (myproduitimage.position > 0 && myproduitimage.urlimage.Length > 0) ;
                    if (e.IsValid)
                    {
                        cell = 2;
                    }


                }

            }
            catch (Exception er)
            {
            }
            finally
            {
                if (cell > 0)
                {
                    switch (cell)
                    {
                        case 1:
                            break;
                        default:
                            break;
                    }

                }
                // This runs after the early returns too, so every validation ends with the caret
                // in the new-item row's urlimage cell.
                int handle = GridControl.NewItemRowHandle;
                var columnsend = griddet.Columns["urlimage"];
                griddet.CurrentColumn = columnsend;
                var p = gridview.GetCellElementByRowHandleAndColumn(handle, columnsend);
                gridview.FocusedRowHandle = handle;
                if (p != null)
                    p.Focus();
            }

        }

        /// <summary>
        /// Seeds a new row with empty texts and position 0. That is what lets
        /// gridview_CellValueChanging treat the position as unset and fill in the next position and
        /// image name once a URL is typed.
        /// </summary>
        private void TableView_InitNewRow(object sender, InitNewRowEventArgs e)
        {
            try
            {
                if (e.RowHandle == GridControl.NewItemRowHandle && griddet.View.ActiveEditor != null)
                {
                    griddet.SetCellValue(e.RowHandle, "urlimage", "");
                    griddet.SetCellValue(e.RowHandle, "imagename", "");
                    griddet.SetCellValue(e.RowHandle, "position", 0);
                    griddet.CurrentColumn = griddet.Columns["urlimage"];
                    
                }
            }
            catch (Exception er)
            {
            }
        }

        private void btaddrowClick(object sender, RoutedEventArgs e)
        {
            
        }

        private void btaddrow_KeyDown(object sender, KeyEventArgs e)
        {
           
        }

        private void btcancelClick(object sender, RoutedEventArgs e)
        {
        }
        
       
        /// <summary>
        /// Writes the gallery's current in-memory order back to the database. Positions are
        /// numbered from 1 in collection order, and each image name is rebuilt as
        /// reference-position. For example, three images for reference "AB12" become AB12-1, AB12-2
        /// and AB12-3. All updates share one transaction, so either every row is renumbered or none
        /// is. The gallery is then reloaded from the database, even after a rollback.
        /// </summary>
        public async void Rorderproductsgallery()
        {
            // The method contains no await, so it runs entirely on the caller's thread and has
            // finished before the move buttons set the focus again. A null productsgallery makes
            // Any throw, and that error is shown in the message box.
            try
            {

                if (productsgallery.Any())
                {
                    var fd = productsgallery.Count;
                    using var dbcontext = new departmentContext();

                    try
                    {
                        dbcontext.Database.BeginTransaction();


                        var oldposition=1;
                        foreach (var myb in productsgallery.ToList())
                        {
                            var imagename = Entity.reference + "-" + oldposition.ToString();
                            // ExecuteSqlRaw turns the {0}, {1} and {2} placeholders into command
                            // parameters, so the image name is sent as a value rather than spliced
                            // into the SQL text.
                            string mycommand = @"update produitimages set position ={0},imagename ={1}
                                where  produitimageid = {2}";
                            Microsoft.EntityFrameworkCore.RelationalDatabaseFacadeExtensions.ExecuteSqlRaw(dbcontext.Database, mycommand, oldposition, imagename, myb.produitimageid);
                            oldposition++;

                        }

                        dbcontext.Database.CommitTransaction();
                    }
                    catch (Exception)
                    {
                      dbcontext.Database.RollbackTransaction();
                    }
                    remplirproductsgallery();

                }
            }
            catch (Exception er)
            {
                var a = MessageBox.Show($@"" + er.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }
        /// <summary>
        /// Moves the focused image up one place and saves the new order. The row handle is used as
        /// the index into productsgallery, which only works while the grid shows the collection
        /// unsorted and unfiltered. The first row (handle 0) and the new-item row (negative handle)
        /// are rejected. For example, handle 2 swaps with index 1, the positions are rewritten from
        /// 1, the gallery is reloaded, and focus is set to row 1.
        /// </summary>
        private void btuprow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (griddet.CurrentItem == null)
                    return;

                var det = this.griddet.CurrentItem;
                var indexrow = this.gridview.FocusedRowHandle;
                if (indexrow <= 0)
                {
                    return;
                }
                var newindex = indexrow - 1;

                productsgallery.Move(indexrow, indexrow-1);
                Rorderproductsgallery();
                griddet.UnselectAll();
                // Focus is set after Rorderproductsgallery has reloaded the gallery, so the moved
                // image stays selected in the rebound grid.
                griddet.View.FocusedRowHandle = newindex;
                griddet.SelectItem(newindex);
            }
            catch (Exception er)
            {
            }
        }

        /// <summary>
        /// Moves the focused image down one place. The last visible row and the new-item row cannot
        /// move. For example, with 4 rows, handle 3 fails the bound VisibleRowCount minus 1 and the
        /// method returns. Handle 1 swaps with index 2, the positions are rewritten, and focus
        /// follows to row 2.
        /// </summary>
        private void btdownrow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (griddet.CurrentItem == null)
                    return;

                var det = this.griddet.CurrentItem;
                var indexrow = this.gridview.FocusedRowHandle;
                if (indexrow < 0 || indexrow >= griddet.VisibleRowCount - 1)
                {
                    return;
                }
                var newindex = indexrow + 1;

                productsgallery.Move(indexrow, indexrow+1);
                Rorderproductsgallery();
                griddet.UnselectAll();
                griddet.View.FocusedRowHandle = newindex;
                griddet.SelectItem(newindex);
            }
            catch (Exception er)
            {
            }
        }

        private void gridview_ValidateCell(object sender, GridCellValidationEventArgs e)
        {
            try
            {
                if (!e.Column.FieldName.Equals("position"))
                {
                    return;
                }

                var gridRowValidationEventArgs = (produitimage)e.Row;

                decimal convertedData;
                decimal.TryParse(e.Value.ToString(), out convertedData);

            }
            catch (Exception er)
            {
            }
        }

        private void BrowsePathEdit_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {

            }
            catch (Exception er)
            {
            }
        }

        /// <summary>
        /// Keeps Selectedprouitimage in step with the focused image row. When no image row is
        /// focused, it uses a blank produitimage, so bound properties read from an empty object
        /// instead of null.
        /// </summary>
        private void griddet_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            try
            {

                var myitem = griddet.CurrentItem as produitimage;
                if (myitem != null)
                {
                     Selectedprouitimage = myitem;
                }
                else
                {
                    Selectedprouitimage = new produitimage();
                }
                RaisePropertyChanged(nameof(Selectedprouitimage));
            }
            catch (Exception er)
            {
            }
        }
        private void ggriddet_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {

        }

        private void gridview_ValidateCell_1(object sender, GridCellValidationEventArgs e)
        {

        }

        /// <summary>
        /// Deletes the focused image by its id after confirmation, using raw SQL in its own
        /// transaction on a fresh context, then reloads the gallery. Any answer other than No goes
        /// ahead with the delete. The positions of the remaining images are not rewritten, so
        /// removing position 2 of 3 leaves positions 1 and 3.
        /// </summary>
        private void btdelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var val = griddet.CurrentItem;
                if (val != null)
                {
                    var myprodimg = (produitimage)val;
                    if (DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
                    {
                        return;
                    }
                    using var dbcontext = new departmentContext();
                    try
                    {
                        dbcontext.Database.BeginTransaction();
                        string mycommand = @"delete from produitimages  where  produitimageid={0} ";
                        Microsoft.EntityFrameworkCore.RelationalDatabaseFacadeExtensions.ExecuteSqlRaw(dbcontext.Database, mycommand, myprodimg.produitimageid);
                        dbcontext.Database.CommitTransaction();
                    }
                    catch (Exception)
                    {
                        dbcontext.Database.RollbackTransaction();
                    }
                    remplirproductsgallery();
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// The colour row that was double-clicked in gridcouleur. It is set just before the
        /// variation window opens.
        /// </summary>
        public produitctview Selectedprodvariation { get; set; }

        /// <summary>
        /// Opens the variation image window modelessly and passes it this control's DataContext,
        /// which the constructor set to the control itself. It does nothing unless a colour row is
        /// focused.
        /// </summary>
        private void gridcouleur_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Selectedprodvariation = gridcouleur.CurrentItem as produitctview;
                if (Selectedprodvariation==null )
                    return;
                var variationimageView= new variationimageView(DataContext as produitimageView);
                
                variationimageView.Show();
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Asks ProduitService to update the current product's web images by product id, then
        /// reports the result. On failure, a message appears only when the response carries an
        /// error text.
        /// </summary>
        private async void btupdateproduitimage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Entity == null)
                    return;
                var rs = new Services.MainResponseModel();
                rs = await (new Services.ProduitService().UpdateImageweb(Entity.produitid));
                if (rs.IsSuccess)
                {
                    DXMessageBox.Show("Operation Terminer");
                }
                else
                {
                    if (rs.ErrorMessage != null)
                    {
                        DXMessageBox.Show($"{rs.ErrorMessage}");
                    }
                }
                
            }
            catch (Exception)
            {               
            }
        }

        /// <summary>
        /// Stores the given image in Selectedvprouitimage, or a blank produitimage when the
        /// argument is null, so that property is never set to null here.
        /// </summary>
        public void SetSelectedUrl(produitimage prodimg)
        {
            try
            {
                if (prodimg == null)
                {
                    Selectedvprouitimage = new produitimage();
                }
                else
                {
                    Selectedvprouitimage = prodimg;
                }
                RaisePropertyChanged(nameof(Selectedprouitimage));

            }
            catch (Exception er)
            {
            }
        }
        #endregion
    }
}
