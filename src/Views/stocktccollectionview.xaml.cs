/*
 * Shows a stock grid of stockstcview rows for the chosen sites and product categories. Each row
 * gets purchase, sale, transfer, in/out and variance quantities summed from vdetmvtstcs, and the
 * grid offers printing, Excel export and barcode labels. The control is its own DataContext:
 * lookup lists load lazily from one departmentContext, the Selected* properties and
 * Myfournisseurid hold the filter choices, and Consulter turns them into a query whose result is
 * published through detjournalproduits. Grid columns are built once from a stored master view
 * definition, by initcolumns and Affectcolumns, before the first load. Print, export and label
 * actions read gridControl.VisibleItems, so they follow the grid's current filtering and sorting.
 */
using DevExpress.Data;
using DevExpress.Data.Filtering.Helpers;
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Update.Internal;
using Microsoft.Win32;
using Syncfusion.Windows.Tools.Controls;
using Syncfusion.XlsIO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Reflection.Emit;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Galvalia.Views
{
    public partial class stocktcCollectionView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing context shared by every lazy lookup getter, initcolumns, Affectcolumns and
        /// Consulter; it is created on first read of mycontext unless one was assigned first.
        /// </summary>
        private departmentContext _context;
        /// <summary>
        /// Assigning a context replaces the one used by later queries, but lookup collections
        /// already cached in their backing fields keep the data they loaded from the old one.
        /// </summary>
        public departmentContext mycontext
        {
            set
            {
                _context = value;
                RaisePropertyChanged(nameof(mycontext));
            }
            get
            {
                _context ??= new departmentContext();
                return _context;
            }
        }
        #region devcontainer
        /// <summary>
        /// Lookup caches: each stays null until its getter first runs, then holds a snapshot that
        /// is not refreshed unless the setter is called.
        /// </summary>
        private ObservableCollection<sousfamille>? _sousfamilles;
        private ObservableCollection<famille>? _familles;
        private ObservableCollection<category4>? _saisons;
        private ObservableCollection<category>? _rayons;
        /// <summary>
        /// Holds siteid values (ints boxed as object), not site entities; Consulter casts each item
        /// straight to int.
        /// </summary>
        private List<object>? selectedsites;
        private ObservableCollection<site>? _sites;
        private long? _Myfournisseurid;
        private fournisseur _SelectedFournisseur;
        /// <summary>
        /// These selection lists hold entity objects (category4, category, famille, sousfamille),
        /// which Consulter casts to read their ids.
        /// </summary>
        private List<object>? selectedsaisons;
        private List<object>? selectedrayon;
        private List<object>? selectedfamilles;
        private List<object>? selectedsousfamilles;

        private ObservableCollection<fournisseur> _LookUpfournisseurs = new ObservableCollection<fournisseur>();
        private ObservableCollection<Column> _Columns;

        /// <summary>
        /// Progress dialog for the current Consulter run; a new one is created on each call and
        /// closed at its end.
        /// </summary>
        private ProgressDialog? pb;
        public event PropertyChangedEventHandler? PropertyChanged;
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The constructor preselects the site whose siteid matches mydbinit.mysite and loads data
        /// at once. Any failure, such as no matching unblocked site making val0 null, is caught and
        /// leaves the control empty.
        /// </summary>
        public stocktcCollectionView()
        {
            try
            {
                InitializeComponent();
                this.DataContext = this;

                // Reading sites here triggers its lazy load, so only unblocked sites can match the
                // current site.
                var val0 = sites.Where(x => x.siteid == mydbinit.mysite.siteid).FirstOrDefault();
                Selectedsites = new List<object>() { val0.siteid };
                RaisePropertyChanged(nameof(Selectedsites));
                Consulter(null);
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// These dates are read by Consulter and truncated to midnight there; they start as null,
        /// meaning no date bound.
        /// </summary>
        public virtual DateTime? datedebut {  get; set; } = null;
        public virtual DateTime? datefin { get; set; } = null;
        public ObservableCollection<sousfamille> sousfamilles
        {
            set
            {
                _sousfamilles = value;
                RaisePropertyChanged(nameof(sousfamilles));
            }
            get
            {
                try
                {
                    // AsNoTracking loads read-only copies that the context does not track. Any
                    // load error makes the getter return null without caching, so the next read
                    // tries again.
                    _sousfamilles ??= new ObservableCollection<sousfamille>(mycontext.sousfamilles.AsNoTracking());
                    return _sousfamilles;
                }
                catch (Exception ex)
                {

                }
                return null;
            }
        }
        public ObservableCollection<famille>? familles
        {
            set
            {
                _familles = value;
                RaisePropertyChanged(nameof(familles));
            }
            get
            {
                try
                {
                    _familles ??= new ObservableCollection<famille>(mycontext.familles.AsNoTracking());
                    return _familles;
                }
                catch (Exception ex)
                {

                }
                return null;
            }
        }
        public ObservableCollection<category4>? saisons
        {
            set
            {
                _saisons = value;
                RaisePropertyChanged(nameof(saisons));
            }
            get
            {
                try
                {
                    _saisons ??= new ObservableCollection<category4>(mycontext.categories4.AsNoTracking());
                    return _saisons;
                }
                catch (Exception ex)
                {

                }
                return null;
            }
        }
        public ObservableCollection<category>? rayons
        {
            set
            {
                _rayons = value;
                RaisePropertyChanged(nameof(rayons));
            }
            get
            {
                try
                {
                    _rayons ??= new ObservableCollection<category>(mycontext.categories.AsNoTracking());
                    return _rayons;
                }
                catch (Exception ex)
                {

                }
                return null;
            }
        }
        /// <summary>
        /// The getter ignores _LookUpfournisseurs and builds a new collection from
        /// fournisseur.GetfournisseurInfo on every read, so each binding or call queries again.
        /// </summary>
        public ObservableCollection<fournisseur>? LookUpfournisseurs
        {
            set
            {
                _LookUpfournisseurs = value;
                RaisePropertyChanged(nameof(LookUpfournisseurs));
            }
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
        }
        public List<object>? Selectedsites
        {
            set
            {
                selectedsites = value;
                RaisePropertyChanged(nameof(Selectedsites));
            }
            get
            {
                return selectedsites;
            }
        }
        public ObservableCollection<site>? sites
        {
            set
            {
                _sites = value;
                RaisePropertyChanged(nameof(sites));
            }
            get
            {
                try
                {
                    // Only sites with bloque == false are listed, and Consulter compares the
                    // selection count to this count to decide whether a site filter is needed.
                    _sites ??= new ObservableCollection<site>(mycontext.sites.AsNoTracking().Where(x => x.bloque == false));
                    return _sites;

                }
                catch (Exception ex)
                {

                }
                return null;
            }
        }
        #endregion
        /// <summary>
        /// Opens a modal stock check for the focused grid row, passing its site, product and
        /// product variant ids through getparams before the window is shown. With no focused row it
        /// does nothing; other errors are rethrown to the caller.
        /// </summary>
        private void BarButtonItem_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            try
            {
                if (gridControl.CurrentItem == null) return;
                var val = (stockstcview)gridControl.CurrentItem;
                var vervstock = new verifstockView();
                var vm = new verifstockViewModel(false);
                Dictionary<string, object> param = new Dictionary<string, object> {
                    { "siteid", val.siteid },
                    { "produitid", val.produitid },
                    { "produit2id", val.produit2id }
                };
                // The title joins the product, colour and size labels with spaces, for example
                // "Verification Stock Shirt Red M".
                vervstock.Title = "Verification Stock " + val.produitlibelle + " " + val.couleurlibelle + " " + val.taillelibelle;
                vm.getparams(param);
                vervstock.DataContext = vm;
                vervstock.ShowDialog();
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        /// <summary>
        /// Prints the rows the grid currently shows, after a "printstock" rights check. The mode
        /// string picks the report title prefix and is also passed on, so PrintMystocktcliste
        /// receives both; any error ends the print without a message.
        /// </summary>
        public void Print(object obj)
        {
            try
            {
                if (!mydbinit.verifdroitbyname("printstock")) return;
                string val = "";
                var ds = new MyMasterObjectSource();
                // VisibleItems is used only when it is an ObservableCollection<object>; otherwise
                // null reaches the ObservableCollection constructor, which throws, and the catch
                // below ends the print.
                var coll = new ObservableCollection<stockstcview>(gridControl.VisibleItems as ObservableCollection<object> != null ? (gridControl.VisibleItems as ObservableCollection<object>).Select(x => x as stockstcview).ToList() : null);
                var mode = obj as string;
                // Modes "0" to "4" map to titles; any other string leaves the title empty but is
                // still passed through as the mode.
                switch (mode)
                {
                    case "0":
                        val = "Stock ";
                        break;
                    case "1":
                        val = "Stock Non Valorisé ";
                        break;
                    case "2":
                        val = "Stock Préparatoire ";
                        break;
                    case "3":
                        val = "Stock Tableau ";
                        break;
                    case "4":
                        val = "Stock Regroupé Non Valorisé ";
                        break;
                }
                mycalcul.PrintMystocktcliste(coll, val,obj.ToString());
            }
            catch (Exception ex)
            {

            }

        }
        private void btprint2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Print("2");
            }
            catch (Exception ex)
            {

            }
        }
        private void btprint3_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Print("3");
            }
            catch (Exception ex)
            {

            }
        }
        private void btprint1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Print("1");
            }
            catch (Exception ex)
            {

            }
        }
        private void btprint4_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Print("4");
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Exports the grid as displayed to Excel under the name "stocktc", and shows the exception
        /// message if it fails.
        /// </summary>
        private void btexport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                mydbinit.exportgridtoxls(gridControl, "stocktc");
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Sends labels for the visible rows with stock to the configured barcode printer, using
        /// the report named by mydbinit.mybarcodemodele1. It returns false when the right is
        /// missing, the model name is empty or unknown, the printer is unset, or no visible row has
        /// stock. Otherwise it returns true, even when an exception was caught on the way.
        /// </summary>
        private async Task<bool> directprint()
        {
            try
            {

                if (!mydbinit.verifdroitbyname("printetiquettestock")) return false;
                if (!string.IsNullOrEmpty(mydbinit.mybarcodemodele1))
                {
                    var model = mydbinit.mycontext.masterreports.AsNoTracking().Where(x => x.libelle == mydbinit.mybarcodemodele1).FirstOrDefault();
                    if (model == null) { DXMessageBox.Show("Model Barcode non valide"); return false; }

                    var printer = mydbinit.mybarcodeprinter;
                    if (string.IsNullOrEmpty(printer)) { DXMessageBox.Show("Imprimante Barcode non valide"); return false; }
                    var coll = (gridControl.VisibleItems as ObservableCollection<object> != null ? (gridControl.VisibleItems as ObservableCollection<object>).Select(x => x as stockstcview).ToList() : null);
                    // Rows with zero or negative qtestock are dropped, so out-of-stock items get
                    // no labels.
                    coll = coll.Where(x => x.qtestock > 0).ToList();
                    if (!coll.Any()) return false;
                    var listsiteid = coll.Select(x => x.siteid).Distinct().ToList();
                    var siteid = 0;
                    // A site is resolved only when every kept row belongs to the same site. For
                    // example, rows from sites 3 and 5 leave siteid at 0, and the label view
                    // receives null for both site arguments.
                    if (listsiteid.Any() && listsiteid.Count() == 1) siteid = listsiteid[0];
                    var site = siteid > 0 ? mydbinit.mycontext.sites.Where(x => x.siteid == siteid).FirstOrDefault() : null;
                    var sitemodel = site;
                    // The same site object is passed as both site and site model, and the origin
                    // is tagged as Regulation.
                    var printbarcode1 = new PrintbarcodedirectView(model, printer, coll, site, sitemodel, (int)PrintbarcodeViewModel.Printorigine.Regulation);
                    printbarcode1.Show();
                }
                else { DXMessageBox.Show("Model Barcode non valide"); return false; }
            }
            catch (Exception ex)
            {

            }
            return true;
        }

        /// <summary>
        /// The rights check also runs inside directprint; the bool it returns is not used here.
        /// </summary>
        private async void btprintbarcode_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!mydbinit.verifdroitbyname("printetiquettestock")) return;
                await directprint();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Supplier filter: when non-null, Consulter keeps only rows with this fournisseurid. The
        /// setter skips the change notification when the value is unchanged.
        /// </summary>
        public virtual long? Myfournisseurid
        {
            set
            {
                if (_Myfournisseurid == value) return;
                _Myfournisseurid = value;
                RaisePropertyChanged(nameof(Myfournisseurid));
            }
            get
            {
                return _Myfournisseurid;
            }
        }
        public fournisseur SelectedFournisseur
        {
            set
            {
                if (_SelectedFournisseur == value) return;
                _SelectedFournisseur = value;
                RaisePropertyChanged(nameof(SelectedFournisseur));
            }
            get
            {
                return _SelectedFournisseur;
            }
        }
        /// <summary>
        /// The setters below compare lists by reference, so assigning the same list instance after
        /// changing its contents raises no notification.
        /// </summary>
        public List<object>? Selectedsaisons
        {
            set
            {
                if (selectedsaisons != value)
                {
                    selectedsaisons = value;
                    RaisePropertyChanged(nameof(Selectedsaisons));
                }
            }
            get
            {
                return selectedsaisons;
            }
        }
        public List<object>? Selectedrayons
        {
            set
            {
                if (selectedrayon != value)
                {
                    selectedrayon = value;
                    RaisePropertyChanged(nameof(Selectedrayons));
                }
            }
            get
            {
                return selectedrayon;
            }
        }
        public List<object>? Selectedfamilles
        {
            set
            {
                if (selectedfamilles != value)
                {
                    selectedfamilles = value;
                    RaisePropertyChanged(nameof(Selectedfamilles));
                }
            }
            get
            {
                return selectedfamilles;
            }
        }
        public List<object>? Selectedsousfamilles
        {
            set
            {
                if (selectedsousfamilles != value)
                {
                    selectedsousfamilles = value;
                    RaisePropertyChanged(nameof(Selectedsousfamilles));
                }
            }
            get
            {
                return selectedsousfamilles;
            }
        }
        /// <summary>
        /// Builds the grid columns only while the grid has none, so only the first Consulter call
        /// configures them. It picks the first master view returned for this class. If none exists
        /// and the class record is missing, it first creates the class record and a public
        /// "Standard" view in a separate context, then reads the views again.
        /// </summary>
        private void initcolumns()
        {
            try
            {
                bool iscolumns = gridControl.Columns == null || !gridControl.Columns.Any();
                if (!iscolumns) return;
                var listview = mydbinit.GetListMasterview(nameof(stocktcCollectionView), mycontext);
                var iddefaultview = 0;
                if (listview.Any()) iddefaultview = listview.FirstOrDefault().masterviewid;
                else
                {
                    // When the class record exists but has no views, nothing is created and
                    // iddefaultview stays 0 for Affectcolumns.
                    var mastersclasse = mycontext.masterviewclasses.AsNoTracking().Where(x => x.libelle == nameof(stocktcCollectionView)).FirstOrDefault();
                    if (mastersclasse == null)
                    {
                        try
                        {
                            // A short-lived context is used so the inserts are saved without
                            // touching mycontext; a failed save is ignored and the reread below
                            // simply finds no view.
                            using (var db = new departmentContext())
                            {
                                db.masterviewclasses.Add(new masterviewclasse { libelle = nameof(stocktcCollectionView), tablename="stockstcview", titre = "Stock C/T", isvisible = true });
                                db.masterviews.Add(new masterview { classename = nameof(stocktcCollectionView), libelle = "Standard", standard = true,ispublic=true });

                                db.SaveChanges();
                            }
                        }
                        catch (Exception ex)
                        {

                        }
                        listview = mydbinit.GetListMasterview(nameof(stocktcCollectionView), mycontext);
                        if (listview.Any()) iddefaultview = listview.FirstOrDefault().masterviewid;
                    }
                }
                Affectcolumns(iddefaultview, nameof(stocktcCollectionView));
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Bindable column collection; Affectcolumns resets it to an empty collection and adds the
        /// real columns directly to gridControl.Columns.
        /// </summary>
        public ObservableCollection<Column>? Columns
        {
            set
            {
                _Columns = value;
                RaisePropertyChanged(nameof(Columns));
            }
            get
            {
                try
                {
                    return _Columns;
                }
                catch (Exception ex)
                {

                }
                return null;
            }
        }
        /// <summary>
        /// Applies a stored master view to the grid: search panel, filter row, summary, resizing,
        /// then one column per visible masterviewdet ordered by ordree, then totals and sort order.
        /// Nothing changes if the view is not found.
        /// </summary>
        public void Affectcolumns(int viewid, string classename)
        {
            try
            {
                var myview = mydbinit.GetMasterview(classename, viewid, mycontext);
                if (myview != null)
                {
                    // filtermulticolumnposition maps 0 to Center, 1 to Stretch, 2 to Right and any
                    // other value to Left.
                    gridControl.View.ShowSearchPanelMode = myview.allowfiltermulticolumn ? ShowSearchPanelMode.Always : ShowSearchPanelMode.Never;
                    gridControl.View.SearchPanelHorizontalAlignment = (myview.filtermulticolumnposition == 0 ? HorizontalAlignment.Center :
                                            myview.filtermulticolumnposition == 1 ? HorizontalAlignment.Stretch :
                                            myview.filtermulticolumnposition == 2 ? HorizontalAlignment.Right : HorizontalAlignment.Left);
                    (gridControl.View as TableView).ShowAutoFilterRow = !myview.hidefilterrow;
                    (gridControl.View as TableView).ShowTotalSummary = myview.showsummary;
                    (gridControl.View as TableView).AllowResizing = myview.allowresizecolumn;
                    bool val = myview.showcriteria;
                    // Only visible definitions are used, and their ordree sets the column order in
                    // the grid.
                    var vmcolumnsview = mycontext.masterviewdets.AsNoTracking().Where(x => x.masterviewid == viewid && x.visible == true).OrderBy(x => x.ordree).ToList();
                    var tablename=nameof(stockstcview);
                    ObservableCollection<Column> columns = new ObservableCollection<Column>();
                    List<Column> listcolumn = new List<Column>();
                    Columns = new ObservableCollection<Column>();

                    foreach (var col in vmcolumnsview)
                    {
                        // This change is made on an untracked copy, so it affects only this
                        // layout. MaxWidth uses maxlargeur only when it exceeds the minimum: min 0
                        // and max 80 give MinWidth 100 and MaxWidth 100. All columns share star
                        // width 100, so they split the free space equally.
                        if (col.minlargeur <= 0) col.minlargeur = 100;
                        // Column type picks the editor and filter: Int64 matches exact display
                        // text, Decimal filters by value with a spin editor and three-decimal
                        // default format, Boolean uses a two-state check box with null shown as
                        // false, DateTime defaults to dd/MM/yyyy, and anything else filters by
                        // prefix.
                        if (col.coltype== "System.Int64")
                        {
                            gridControl.Columns.Add(new GridColumn { FieldName = col.libelle, Header = col.caption, AutoFilterCriteria = ClauseType.Equals, ColumnFilterMode = ColumnFilterMode.DisplayText, MinWidth = col.minlargeur > 0 ? col.minlargeur : 100, MaxWidth = col.maxlargeur > col.minlargeur ? col.maxlargeur : col.minlargeur, Width = new GridColumnWidth(100, GridColumnUnitType.Star), ShowCriteriaInAutoFilterRow = true, AllowConditionalFormattingMenu = true, EditSettings = new TextEditSettings { HorizontalContentAlignment = DevExpress.Xpf.Editors.Settings.EditSettingsHorizontalAlignment.Default } });
                        }
                        else if (col.coltype== "System.Decimal")
                        {
                            gridControl.Columns.Add(new GridColumn { FieldName = col.libelle, Header = col.caption, AutoFilterCriteria = ClauseType.Equals, ColumnFilterMode = ColumnFilterMode.Value, MinWidth = col.minlargeur > 0 ? col.minlargeur : 100, MaxWidth = col.maxlargeur > col.minlargeur ? col.maxlargeur : col.minlargeur, Width = new GridColumnWidth(100, GridColumnUnitType.Star), ShowCriteriaInAutoFilterRow = true, AllowConditionalFormattingMenu = true, EditSettings = new SpinEditSettings() { DisplayFormat = !String.IsNullOrEmpty(col.displayformat) ? col.displayformat : "{0:### ### ##0.000}" } });

                        }
                        else if (col.coltype== "System.Boolean")
                        {
                            gridControl.Columns.Add(new GridColumn { FieldName = col.libelle, Header = col.caption, AutoFilterCriteria = ClauseType.Equals, MinWidth = col.minlargeur > 0 ? col.minlargeur : 100, MaxWidth = col.maxlargeur > col.minlargeur ? col.maxlargeur : col.minlargeur, Width = new GridColumnWidth(100, GridColumnUnitType.Star), ShowCriteriaInAutoFilterRow = true, AllowConditionalFormattingMenu = true, EditSettings = new CheckEditSettings { IsThreeState = false, NullValue = false } });
                        }
                        else if (col.coltype== "System.DateTime")
                        {
                            gridControl.Columns.Add(new GridColumn { FieldName = col.libelle, Header = col.caption, ColumnFilterMode = ColumnFilterMode.DisplayText, MinWidth = col.minlargeur > 0 ? col.minlargeur : 100, MaxWidth = col.maxlargeur > col.minlargeur ? col.maxlargeur : col.minlargeur, Width = new GridColumnWidth(100, GridColumnUnitType.Star), ShowCriteriaInAutoFilterRow = true, AllowConditionalFormattingMenu = true, EditSettings = new DateEditSettings { DisplayFormat = !String.IsNullOrEmpty(col.displayformat) ? col.displayformat : "dd/MM/yyyy" } });
                        }
                        else
                        {
                            gridControl.Columns.Add(new GridColumn { FieldName = col.libelle, Header = col.caption, AutoFilterCriteria = ClauseType.BeginsWith, ColumnFilterMode = ColumnFilterMode.DisplayText, MinWidth = col.minlargeur > 0 ? col.minlargeur : 100, MaxWidth = col.maxlargeur > col.minlargeur ? col.maxlargeur : col.minlargeur, Width = new GridColumnWidth(100, GridColumnUnitType.Star), ShowCriteriaInAutoFilterRow = true, AllowConditionalFormattingMenu = true, EditSettings = new TextEditSettings { MaxWidth = col.maxlargeur > col.minlargeur ? col.maxlargeur : col.minlargeur, HorizontalContentAlignment = DevExpress.Xpf.Editors.Settings.EditSettingsHorizontalAlignment.Default } });
                        }
                    }
                    gridControl.RefreshData();
                    if (myview.showsummary)
                    {
                        // The row count is shown under the first column not marked as a total.
                        // Each istotal column gets a sum with its own format or the three-decimal
                        // default.
                        var fieldsum = vmcolumnsview.Where(x => x.istotal == false).FirstOrDefault();
                        if(fieldsum!=null)
                        gridControl.TotalSummary.Add(new GridSummaryItem { SummaryType = SummaryItemType.Count, FieldName = fieldsum.libelle, DisplayFormat = "{0}" });
                        foreach (var field in vmcolumnsview.Where(x => x.istotal == true))
                        {
                            gridControl.TotalSummary.Add(new GridSummaryItem { SummaryType = SummaryItemType.Sum, FieldName = field.libelle, DisplayFormat = !String.IsNullOrEmpty(field.displayformat) ? field.displayformat : "{0:### ### ##0.000}" });
                        }
                    }
                    if (myview.allowSorting)
                    {
                        var viewsortings = myview.masterviewtrie;
                        if (viewsortings != null)
                        {
                            // Existing sorting is cleared before the stored sort entries are added
                            // in their ordree order; any tritype other than "Ascending" sorts
                            // descending.
                            gridControl.ClearSorting();
                            foreach (var sort in viewsortings.OrderBy(x => x.ordree))
                            {
                                var sortinfo = new GridSortInfo(sort.libelle, (sort.tritype == "Ascending" ? ListSortDirection.Ascending : ListSortDirection.Descending));
                                gridControl.SortInfo.Add(sortinfo);
                            }
                        }
                    }
                    // The first column is pinned to the left so it stays visible when scrolling
                    // horizontally.
                    if (gridControl.Columns.Count > 0) gridControl.Columns[0].Fixed = FixedStyle.Left;
                }
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Reloads the grid from the current filters. It turns the selections into id lists, drops
        /// any filter whose selection is empty or covers the whole lookup list, queries
        /// stockstcviews, and joins the summed movements. The result replaces detjournalproduits.
        /// Errors are shown in a message box, and the progress dialog is closed in a separate step
        /// so it closes even after an error.
        /// </summary>
        public void Consulter(object args)
        {
            try
            {
                var filterdatedebut = datedebut;
                if (filterdatedebut != null) filterdatedebut = datedebut.Value.Date;
                var filterdatefin = datefin;
                if (filterdatefin != null) filterdatefin = datefin.Value.Date;
                pb = new ProgressDialog();
                pb.SetProgressProprity(1, 100, false);
                pb.Show();
                pb.UpdateProgress(10);
                // Columns must exist before data is bound; after the first successful build this
                // call returns immediately.
                initcolumns();
                pb.UpdateProgress(10);
                var listsiteid = new List<int>();
                var listfamilleid = new List<int>();
                var listsousfamilleid = new List<int>();
                var listsaisons = new List<int>();
                var listrayons = new List<int>();
                var issite = true;
                var isfamille = true;
                if (Selectedfamilles != null)
                {
                    foreach (var item in Selectedfamilles)
                    {
                        listfamilleid.Add(((famille)item).familleid);
                    }
                }
                var issousfamille = true;
                if (Selectedsousfamilles != null)
                {
                    foreach (var item in Selectedsousfamilles)
                    {
                        listsousfamilleid.Add(((sousfamille)item).sousfamilleid);
                    }
                }
                var issaison = true;
                if (Selectedsaisons != null)
                {
                    foreach (var item in Selectedsaisons)
                    {
                        listsaisons.Add(((category4)item).category4id);
                    }
                }
                var israyon = true;
                if (Selectedrayons != null)
                {
                    foreach (var item in Selectedrayons)
                    {
                        listrayons.Add(((category)item).categoryid);
                    }
                }
                var isfournisseur = false;
                if (Myfournisseurid != null) isfournisseur = true;
                if (Selectedsites != null)
                {
                    listsiteid = new List<int>();
                    // Selectedsites items are unboxed as int; an item of any other type throws and
                    // is reported by the catch below.
                    foreach (int item in Selectedsites)
                    {
                        listsiteid.Add(item);
                    }
                }
                // A selection equal in size to the full lookup list is treated as no filter. For
                // example, choosing all 12 familles sets isfamille to false, so the query skips
                // the Contains test entirely.
                if (listfamilleid.Count == 0 || listfamilleid.Count == familles.Count) isfamille = false;
                if (listsousfamilleid.Count == 0 || listsousfamilleid.Count == sousfamilles.Count) issousfamille = false;
                if (listsaisons.Count == 0 || listsaisons.Count == saisons.Count) issaison = false;
                if (listrayons.Count == 0 || listrayons.Count == rayons.Count) israyon = false;
                if (listsiteid.Count == 0 || listsiteid.Count == sites.Count) issite = false;
                pb.UpdateProgress(30);
                // Each disabled filter collapses to true, so only active filters reach the
                // database query. Season and department filters also exclude rows whose category
                // id is null.
                var listinit = mycontext.stockstcviews.AsNoTracking().Where(x => true
                && (issite ? listsiteid.Contains(x.siteid) : true)&& (isfournisseur?x.fournisseurid== Myfournisseurid:true)
                && (issaison ? x.category4id != null && listsaisons.Contains((int)x.category4id) : true)
                && (israyon ? x.categoryid != null && listrayons.Contains((int)x.categoryid) : true)
                && (isfamille ? listfamilleid.Contains(x.familleid) : true) &&
                (issousfamille ? listsousfamilleid.Contains(x.sousfamilleid) : true)
                ).ToList();

                var listnsiteid = listinit.Select(x => x.siteid).Distinct().ToList();
                var listprodid = listinit.Select(x => x.produitid).Distinct().ToList();
                // Movements are limited to the products and sites found above, then summed per
                // product, variant and site. Products and sites are matched separately, so some
                // groups have no matching stock row; the join below discards them.
                var initmvt = mycontext.vdetmvtstcs.AsNoTracking().Where(x => listprodid.Any(vv => vv == x.produitid) && listnsiteid.Any(vv => vv == x.siteid)).GroupBy(x => new { x.produitid, x.produit2id, x.siteid }).Select(x => new vdetmvtstc
                {
                    produitid = x.Key.produitid,
                    siteid = x.Key.siteid,
                    produit2id = x.Key.produit2id,
                    qteachat = x.Sum(j => j.qteachat),
                    qtevente = x.Sum(j => j.qtevente),
                    qtetransfert = x.Sum(j => j.qtetransfert),
                    qteinout = x.Sum(j => j.qteinout),
                    qteecart = x.Sum(j => j.qteecart)


                }).ToList();

                // Left join on product, variant and site: stock rows with no movements stay in the
                // list with all five quantities set to 0.
                var collection = listinit.GroupJoin(initmvt, t1 => new { t1.produitid, t1.produit2id, t1.siteid }, t2 => new { t2.produitid, t2.produit2id, t2.siteid }, (t1, j1) => new { t1, j1 }).SelectMany(a => a.j1.DefaultIfEmpty(), (a, j2) => new
                { a.t1, qteachat = j2 == null ? 0 : j2.qteachat, qtevente = j2 == null ? 0 : j2.qtevente, qtetransfert = j2 == null ? 0 : j2.qtetransfert, qteinout = j2 == null ? 0 : j2.qteinout, qteecart = j2 == null ? 0 : j2.qteecart }).Select(x =>
                 {
                     var a = new stockstcview();
                     // The row loaded by the query is reused and overwritten in place, so the list
                     // holds the same objects as listinit.
                     a = x.t1;
                     a.qteachat = x.qteachat;
                     a.qtevente = x.qtevente;
                     a.qtetransfert = x.qtetransfert;
                     a.qteinout = x.qteinout;
                     a.qteecart = x.qteecart;
                     // Computed stock is purchases minus sales plus transfers, in/out and
                     // variance. For example, 10 bought, 4 sold, -1 transferred, 2 in/out and 0
                     // variance give 7.
                     a.qtecalcule = x.qteachat - x.qtevente + x.qtetransfert + x.qteinout + x.qteecart;
                     return a;
                 }).ToList();
                // The backing field is set and the notification raised directly, which matches
                // what the public setter does.
                _detjournalproduits = new ObservableCollection<stockstcview>(collection);
                RaisePropertyChanged(nameof(detjournalproduits));
                pb.UpdateProgress(20);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
           
            try
            {
                if (pb != null) pb.Close();
            }
            catch (Exception ex)
            {
               
            }
        }

        private ObservableCollection<stockstcview>? _detjournalproduits;
        public ObservableCollection<stockstcview> detjournalproduits
        {
            set
            {
                _detjournalproduits = value;
                RaisePropertyChanged(nameof(detjournalproduits));
            }
            get
            {
                try
                {
                    return _detjournalproduits;
                }
                catch (Exception ex)
                {

                }
                return null;
            }
        }

        /// <summary>
        /// Opens the filter dialog with the lookup sources and the current selections. Consulter
        /// runs only when the dialog returns true, and it reads the filters from this control's
        /// Selected* properties and Myfournisseurid.
        /// </summary>
        private void btnfiltre_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var front0 = new synthesefilter();
                front0.DataContext = this;
                front0.lookfournisseur.ItemsSource = LookUpfournisseurs;
                front0.Lookfamille.ItemsSource = familles;
                front0.Looksousfamille.ItemsSource = sousfamilles;
                front0.Lookrayon.ItemsSource = rayons;
                front0.Looksaison.ItemsSource = saisons;
                front0.lookfournisseur.EditValue = Myfournisseurid;
                front0.Lookfamille.EditValue = Selectedfamilles;
                front0.Looksousfamille.EditValue = Selectedsousfamilles;
                front0.Lookrayon.EditValue = Selectedrayons;
                front0.Looksaison.EditValue = Selectedsaisons;
                var val = front0.ShowDialog();
                if (val == true)
                {
                    Consulter(null);
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Opens the master view editor for this grid's class in a new tab, with this control as
        /// the parent so the editor can refer back to it.
        /// </summary>
        private void btconfig_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string viewname = "EditMasterstocktcCollectionView";
                var model = Galvalia.ViewModels.detailMasterViewModel.Create(null, nameof(stocktcCollectionView), viewname);
                model.ParentViewModel = this;
                Galvalia.ViewModels.DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new EditMasterView { DataContext = model }, "MasterViewstocktcCollection", viewname));
            }
            catch (Exception ex)
            {

            }
        }

        private void bafficher_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Consulter(null);
            }
            catch (Exception ex)
            {
              
            }
        }

        /// <summary>
        /// Closes this screen by removing the menu tab registered under the class name.
        /// </summary>
        private void btclose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Galvalia.ViewModels.DevAVDbViewModel.DefaultMenu.RemoveByid(nameof(stocktcCollectionView));
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Opens the sale-label window for visible rows with stock, non-modally. Rights, empty-row
        /// and single-site rules are the same as in directprint. The window is owned by the first
        /// open MetroWindow, if any, so it stays above it; a failure to set the owner is ignored.
        /// </summary>
        private void btprintbarcodesolde_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!mydbinit.verifdroitbyname("printetiquettestock")) return;
                {
                    var coll = new List<stockstcview> { };
                    coll = (gridControl.VisibleItems as ObservableCollection<object> != null ? (gridControl.VisibleItems as ObservableCollection<object>).Select(x => x as stockstcview).ToList() : null);
                    coll = coll.Where(x => x.qtestock > 0).ToList();
                    if (!coll.Any()) return;
                    var listsiteid = coll.Select(x => x.siteid).Distinct().ToList();
                    var siteid = 0;
                    if (listsiteid.Any() && listsiteid.Count() == 1) siteid = listsiteid[0];
                    var site = siteid > 0 ? mydbinit.mycontext.sites.Where(x => x.siteid == siteid).FirstOrDefault() : null;
                    // The resolved siteid, 0 when rows span several sites, is passed to the label
                    // view along with the filtered rows; other arguments are null.
                    var printbarcode1 = new barcodesoldeView(null, null, (int)PrintbarcodeViewModel.Printorigine.Stock, siteid, null, coll);
                    printbarcode1.Title = "Impresion Etiquette Solde";
                    try
                    {
                        var parentwindow = Application.Current.Windows.OfType<MahApps.Metro.Controls.MetroWindow>().FirstOrDefault();
                        if (parentwindow != null)
                        {
                            printbarcode1.Owner = parentwindow;
                        }
                    }
                    catch(Exception ex)
                    {

                    }
                    printbarcode1.Show();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btprint0_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Print("1");
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Same row selection as the sale-label button, but Isbarcode is set to true and the window
        /// is shown through mydbinit.Showwindow. Errors are shown in a message box.
        /// </summary>
        private void btprintbarcodeapercu_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!mydbinit.verifdroitbyname("printetiquettestock")) return;
                var coll = new List<stockstcview> { };

                coll = (gridControl.VisibleItems as ObservableCollection<object> != null ? (gridControl.VisibleItems as ObservableCollection<object>).Select(x => x as stockstcview).ToList() : null);
                coll = coll.Where(x => x.qtestock > 0).ToList();
                if (!coll.Any()) return;
                var listsiteid = coll.Select(x => x.siteid).Distinct().ToList();
                var siteid = 0;
                if (listsiteid.Any() && listsiteid.Count() == 1) siteid = listsiteid[0];
                var site = siteid > 0 ? mydbinit.mycontext.sites.Where(x => x.siteid == siteid).FirstOrDefault() : null;
                var printbarcode1 = new barcodesoldeView(null, null, (int)PrintbarcodeViewModel.Printorigine.Stock, siteid, null, coll);
                printbarcode1.Title = "Impresion Etiquette";
                printbarcode1.Isbarcode = true;
                mydbinit.Showwindow(printbarcode1);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
    
}
