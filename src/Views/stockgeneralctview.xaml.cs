/*
 * Shows a general stock grid in a WPF view that serves as its own binding source. Afficher reads
 * the filter selections and the product search, then queries the stock view rows through one
 * shared department context. It adds movement totals summed per product and site and publishes the
 * result in Listedets. The grid's columns, summaries and sorting are built once from stored master
 * view rows by initcolumns and Affectcolumns, which first create a default view record when none
 * exists. Lazily loaded lookup collections feed both the filter dialog and the test in Afficher
 * that treats a full selection as no filter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using DevExpress.Xpf.Charts;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;
using System.Windows.Media;
using DevExpress.Utils;
using Galvalia.ViewModels;


namespace Galvalia.Views
{
    public partial class stockgeneralctView : UserControl, System.ComponentModel.INotifyPropertyChanged
    {



        /// <summary>
        /// Backing field for mycontext; it stays null until the getter first runs.
        /// </summary>
        private departmentContext _context;
        public departmentContext mycontext
        {
            get
            {
                // Lazily creates one departmentContext that every query in this view shares.
                // btclose_Click disposes it without clearing this field, so a later read returns
                // that same disposed instance rather than a new one.
                return _context ?? (_context = new Model.departmentContext());

            }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copies the handler before the null check, so a subscriber removed between the check and
        /// the call cannot leave a null delegate to invoke.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        ObservableCollection<fournisseur> _LookUpfournisseurs = new ObservableCollection<fournisseur>();
        fournisseur _SelectedFournisseur;



        /// <summary>
        /// When it has a value, Afficher keeps only rows with this fournisseurid; null means no
        /// supplier filter.
        /// </summary>
        public virtual long? Myfournisseurid { get; set; }
        public fournisseur SelectedFournisseur
        {
            get
            {
                return _SelectedFournisseur;
            }
            set
            {
                // Raises no notification when the same reference is assigned again.
                if (_SelectedFournisseur == value) return;
                _SelectedFournisseur = value;
                RaisePropertyChanged("SelectedFournisseur");
            }
        }
        List<object> selectedsaisons;
        /// <summary>
        /// Afficher casts every element of this list to category4 in a foreach. An element of
        /// another type throws an InvalidCastException, which Afficher's catch reports in a message
        /// box.
        /// </summary>
        public List<object> Selectedsaisons
        {
            get
            {
                return selectedsaisons;
            }
            set
            {
                if (selectedsaisons != value)
                {
                    selectedsaisons = value;
                    RaisePropertyChanged("Selectedsaisons");
                }
            }
        }
        List<object> selectedrayon;

        /// <summary>
        /// Afficher casts every element to Model.category and reads its categoryid.
        /// </summary>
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

        List<object> selectedfamilles;

        /// <summary>
        /// Afficher casts every element to famille and reads its familleid.
        /// </summary>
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
        List<object> selectedsousfamilles;

        /// <summary>
        /// Afficher casts every element to sousfamille and reads its sousfamilleid.
        /// </summary>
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
        /// Start of the date range; the constructor sets it to today at midnight.
        /// </summary>
        public virtual DateTime? datedebut { get; set; }
        public virtual DateTime? datefin { get; set; }
        /// <summary>
        /// Progress dialog of the current Afficher run; each run replaces it and closes it at the
        /// end.
        /// </summary>
        ProgressDialog pb;
        /// <summary>
        /// Sets DataContext to the control itself so XAML bindings resolve against these
        /// properties, then sets the date range to today. Any exception, including one from
        /// InitializeComponent, is swallowed, which can leave the view partly built.
        /// </summary>
        public stockgeneralctView()
        {
            try
            {
                InitializeComponent();
                DataContext = this;
                datedebut = DateTime.Now.Date;
                // Adding 23 hours and 59 minutes to midnight gives 23:59:00 of the same day, so
                // the last 59 seconds of the day fall outside the range.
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

        private void DXTabControl_SelectionChanged_3(object sender, DevExpress.Xpf.Core.TabControlSelectionChangedEventArgs e)
        {

        }

        private void TableView_CustomCellAppearance(object sender, CustomCellAppearanceEventArgs e)
        {
            try
            {

                // Uses the appearance computed by the conditional formatting rules as the cell's
                // result and marks the event handled so nothing replaces it; an exception is
                // rethrown unchanged.
                e.Result = e.ConditionalValue;
                e.Handled = true;
            }
            catch (Exception)
            {
                throw;
            }

        }

        private void gridControl_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                GridControl myg = (GridControl)sender;
                // Detaches the grid from its data when it unloads, so the grid no longer holds the
                // list. A sender that is not a GridControl throws, and the error is ignored.
                myg.ItemsSource = null;
            }
            catch (Exception)
            {

            }
        }

        private void btclose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Removes this view's tab by its id, then disposes the shared context. Both run in
                // one try, so a failure while removing the tab skips the dispose.
                DevAVDbViewModel.DefaultMenu.RemoveByid("stockgeneralctView");
                mycontext.Dispose();
            }
            catch (Exception)
            {

            }
        }


        List<object> selectedsites;
        public List<object> Selectedsites
        {
            get { return selectedsites; }
            // Unlike the other selection properties, this one raises PropertyChanged even when the
            // same list is assigned again.
            set { selectedsites = value; RaisePropertyChanged("Selectedsites"); }
        }

        ObservableCollection<site> _sites;
        public ObservableCollection<site> sites
        {
            get
            {
                try
                {
                    // Loads every site once without change tracking and caches the list. If the
                    // query fails, the getter returns null and the cache stays empty, so the next
                    // read tries again.
                    if (_sites == null) _sites = new ObservableCollection<site>(mycontext.sites.AsNoTracking());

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
        /// Builds grid columns only while the grid has none, so later Afficher calls keep the
        /// columns and settings from the first run.
        /// </summary>
        void initcolumns()
        {
            try
            {
                if (gridControl.Columns == null || !gridControl.Columns.Any())
                {


                    // Reads the stored view layouts registered under this class name.
                    List<masterview> masterviewosourcedet = mydbinit.GetListMasterview("stockgeneralctView", mycontext);
                    int masterviewid = 0;
                    if (!masterviewosourcedet.Any())
                    {
                        // A class row with this libelle but no view rows skips creation, so
                        // masterviewid stays 0.
                        if (mycontext.masterviewclasses.AsNoTracking().Where(x => x.libelle == "stockgeneralctView").FirstOrDefault() == null)
                        {

                            try
                            {
                                // Inserts the class row and a public Standard view through a
                                // separate short-lived context, so the shared context tracks
                                // nothing new. A failed save is swallowed, and the re-read below
                                // then finds no view.
                                using (var mycontext = new departmentContext())
                                {
                                    mycontext.masterviewclasses.Add(new masterviewclasse { libelle = "stockgeneralctView", tablename = "vstockgeneralct", titre = "Stock Géneral", isvisible = true });
                                    mycontext.masterviews.Add(new masterview { classename = "stockgeneralctView", libelle = "Standard", standard = true, ispublic = true });
                                    mycontext.SaveChanges();
                                }
                            }
                            catch (Exception)
                            {


                            }
                            // Re-reads after the insert; on success the new Standard view's id is
                            // taken.
                            masterviewosourcedet = mydbinit.GetListMasterview("stockgeneralctView", mycontext);
                            if (masterviewosourcedet != null && masterviewosourcedet.Any())
                            {
                                masterviewid = (masterviewosourcedet.FirstOrDefault()?.masterviewid).GetValueOrDefault();
                            }
                        }

                    }
                    else
                    {

                        // When several layouts exist, the first one returned is applied.
                        masterviewid = (masterviewosourcedet.FirstOrDefault()?.masterviewid).GetValueOrDefault();
                    }
                    // Runs even when no layout was found or created, in which case the id passed
                    // is 0.
                    Affectcolumns(masterviewid, "stockgeneralctView");
                }
            }
            catch (Exception)
            {

            }
        }
        ObservableCollection<Column> _Columns;
        /// <summary>
        /// Affectcolumns sets this to a fresh empty collection; it adds the grid columns to
        /// gridControl.Columns directly, not here.
        /// </summary>
        public ObservableCollection<Column> Columns
        {
            get
            {
                try
                {

                    return _Columns;
                }
                catch (Exception)
                {

                }
                return null;
            }
            set
            {

                _Columns = value;
                RaisePropertyChanged("Columns");
            }
        }

        /// <summary>
        /// Applies one stored layout to gridControl in stages: search panel, filter row, summary
        /// and resize flags from the view record, then one column per visible detail row in ordree
        /// order, then summaries, sorting and a left-pinned first column. Columns are appended
        /// rather than replaced, so repeated calls would duplicate them; initcolumns calls it only
        /// while the grid is empty. An exception silently stops the remaining stages and leaves the
        /// grid partly configured.
        /// </summary>
        public void Affectcolumns(int viewid, string classename)
        {
            try
            {
                var views = mydbinit.GetMasterview(classename, viewid, mycontext);
                if (views != null)
                {
                    if (views.allowfiltermulticolumn) { gridControl.View.ShowSearchPanelMode = ShowSearchPanelMode.Always; } else { gridControl.View.ShowSearchPanelMode = ShowSearchPanelMode.Never; }
                    // filtermulticolumnposition 0 gives Center, 1 Stretch and 2 Right; any other
                    // value, such as 3 or -1, gives Left.
                    gridControl.View.SearchPanelHorizontalAlignment = views.filtermulticolumnposition == 0 ? HorizontalAlignment.Center : views.filtermulticolumnposition == 1 ? HorizontalAlignment.Stretch : views.filtermulticolumnposition == 2 ? HorizontalAlignment.Right : HorizontalAlignment.Left;
                    ((gridControl.View as DevExpress.Xpf.Grid.TableView)).ShowAutoFilterRow = !views.hidefilterrow;
                    (gridControl.View as DevExpress.Xpf.Grid.TableView).ShowTotalSummary = views.showsummary;
                    ((gridControl.View as DevExpress.Xpf.Grid.TableView)).AllowResizing = views.allowresizecolumn;
                    // Reads only visible detail rows, so hidden ones get neither a column nor a
                    // summary.
                    var masterviewosourcedet = (from k in mycontext.masterviewdets.AsNoTracking()
                                                where k.masterviewid == viewid && k.visible == true
                                                orderby k.ordree
                                                select k).ToList();

                    Columns = new ObservableCollection<Column>();
                    foreach (var item in masterviewosourcedet)
                    {
                        // A zero or negative minimum width becomes 100. The row was read without
                        // tracking, so this change stays in memory, and the MinWidth test below
                        // then always keeps minlargeur.
                        if (item.minlargeur <= 0) item.minlargeur = 100;
                        // The CLR type name in coltype picks the editor. Int64 gets a text editor
                        // with display-text filtering, Decimal a spin editor with value filtering,
                        // Boolean a two-state check box, DateTime a date editor, and any other
                        // name a text editor.
                        if (item.coltype == "System.Int64")
                        {
                            // MaxWidth never drops below MinWidth: minlargeur 120 with maxlargeur
                            // 80 gives 120 for both, while 120 and 300 give a range of 120 to 300.
                            // A star width of 100 on every column splits the free space equally.
                            gridControl.Columns.Add(
                         new GridColumn()
                         {

                             FieldName = (item.libelle),
                             Header = (item.caption),
                             AutoFilterCriteria = DevExpress.Data.Filtering.Helpers.ClauseType.Equals,
                             ColumnFilterMode = DevExpress.Xpf.Grid.ColumnFilterMode.DisplayText,
                             MinWidth = item.minlargeur > 0 ? item.minlargeur : 100,
                             MaxWidth = item.maxlargeur > item.minlargeur ? item.maxlargeur : item.minlargeur,
                             Width = new GridColumnWidth(100, GridColumnUnitType.Star),
                             ShowCriteriaInAutoFilterRow = true,
                             AllowConditionalFormattingMenu = true,
                             EditSettings = new TextEditSettings
                             {
                                 HorizontalContentAlignment = DevExpress.Xpf.Editors.Settings.EditSettingsHorizontalAlignment.Default

                             }
                         });
                        }
                        else
                        if (item.coltype == "System.Decimal")
                        {
                            // Decimal columns filter on the value itself and show the row's
                            // displayformat, falling back to a grouped pattern with three decimal
                            // places.
                            gridControl.Columns.Add(
                         new GridColumn()
                         {

                             FieldName = (item.libelle),
                             Header = (item.caption),
                             AutoFilterCriteria = DevExpress.Data.Filtering.Helpers.ClauseType.Equals,
                             ColumnFilterMode = DevExpress.Xpf.Grid.ColumnFilterMode.Value,
                             MinWidth = item.minlargeur > 0 ? item.minlargeur : 100,
                             MaxWidth = item.maxlargeur > item.minlargeur ? item.maxlargeur : item.minlargeur,
                             Width = new GridColumnWidth(100, GridColumnUnitType.Star),
                             ShowCriteriaInAutoFilterRow = true,
                             AllowConditionalFormattingMenu = true,
                             EditSettings = new SpinEditSettings
                             {
                                 DisplayFormat = !string.IsNullOrEmpty(item.displayformat) ? item.displayformat : "{0:### ### ##0.000}"
                             }
                         });
                        }
                        else
                        if (item.coltype == "System.Boolean")
                        {
                            // IsThreeState false together with NullValue false makes a null cell
                            // show as unchecked instead of indeterminate.
                            gridControl.Columns.Add(
                         new GridColumn()
                         {

                             FieldName = (item.libelle),
                             Header = (item.caption),
                             AutoFilterCriteria = DevExpress.Data.Filtering.Helpers.ClauseType.Equals,
                             MinWidth = item.minlargeur > 0 ? item.minlargeur : 100,
                             MaxWidth = item.maxlargeur > item.minlargeur ? item.maxlargeur : item.minlargeur,
                             Width = new GridColumnWidth(100, GridColumnUnitType.Star),
                             ShowCriteriaInAutoFilterRow = true,
                             AllowConditionalFormattingMenu = true,
                             EditSettings = new CheckEditSettings
                             {
                                 IsThreeState = false,
                                 NullValue = false,
                             }
                         });
                        }
                        else if (item.coltype == "System.DateTime")
                        {
                            // Date columns set no auto filter clause of their own and fall back to
                            // a day/month/year display format when displayformat is empty.
                            gridControl.Columns.Add(
                         new GridColumn()
                         {

                             FieldName = (item.libelle),
                             Header = (item.caption),
                             ColumnFilterMode = DevExpress.Xpf.Grid.ColumnFilterMode.DisplayText,
                             MinWidth = item.minlargeur > 0 ? item.minlargeur : 100,
                             MaxWidth = item.maxlargeur > item.minlargeur ? item.maxlargeur : item.minlargeur,
                             Width = new GridColumnWidth(100, GridColumnUnitType.Star),
                             ShowCriteriaInAutoFilterRow = true,
                             AllowConditionalFormattingMenu = true,
                             EditSettings = new DateEditSettings
                             {
                                 DisplayFormat = !string.IsNullOrEmpty(item.displayformat) ? item.displayformat : "dd/MM/yyyy"
                             }
                         });
                        }
                        else
                        {
                            // Columns of any other type use DoesNotContain in the auto filter row,
                            // unlike the Equals used for Int64, Decimal and Boolean columns.
                            gridControl.Columns.Add(
                             new GridColumn()
                             {

                                 FieldName = (item.libelle),
                                 Header = (item.caption),
                                 AutoFilterCriteria = DevExpress.Data.Filtering.Helpers.ClauseType.DoesNotContain,
                                 ColumnFilterMode = DevExpress.Xpf.Grid.ColumnFilterMode.DisplayText,
                                 MinWidth = item.minlargeur > 0 ? item.minlargeur : 100,
                                 MaxWidth = item.maxlargeur > item.minlargeur ? item.maxlargeur : item.minlargeur,
                                 Width = new GridColumnWidth(100, GridColumnUnitType.Star),
                                 ShowCriteriaInAutoFilterRow = true,
                                 AllowConditionalFormattingMenu = true,
                                 EditSettings = new TextEditSettings
                                 {
                                     MaxWidth = item.maxlargeur > item.minlargeur ? item.maxlargeur : item.minlargeur,
                                     HorizontalContentAlignment = DevExpress.Xpf.Editors.Settings.EditSettingsHorizontalAlignment.Default
                                 }
                             });
                        }

                    }
                    gridControl.RefreshData();
                    if (views.showsummary)
                    {
                        // The row count goes in the footer of the first visible column not marked
                        // as a total. If every visible column is a total, no count appears.
                        var rr = masterviewosourcedet.Where(x => x.istotal == false).FirstOrDefault();
                        if (rr != null)
                        {
                            gridControl.TotalSummary.Add(new DevExpress.Xpf.Grid.GridSummaryItem()
                            {
                                SummaryType = DevExpress.Data.SummaryItemType.Count,
                                FieldName = rr.libelle,
                                DisplayFormat = "{0}",
                            });
                        }
                        // Each visible total column gets a sum, formatted by its own displayformat
                        // or else by the three-decimal pattern.
                        foreach (var summaryitem in masterviewosourcedet.Where(x => x.istotal == true))
                        {
                            gridControl.TotalSummary.Add(new DevExpress.Xpf.Grid.GridSummaryItem()
                            {

                                SummaryType = DevExpress.Data.SummaryItemType.Sum,
                                FieldName = summaryitem.libelle,
                                DisplayFormat = !string.IsNullOrEmpty(summaryitem.displayformat) ? summaryitem.displayformat : "{0:### ### ##0.000}"
                            });

                        }
                    }
                    if (views.allowSorting)
                    {
                        List<masterviewtrie> sortlist = views.masterviewtrie;
                        if (sortlist != null)
                        {
                            // Existing sorting is cleared only when a sort list exists; each
                            // stored sort is then added in ordree order, so the lowest ordree
                            // becomes the primary key. Any tritype other than "Ascending" sorts
                            // descending.
                            gridControl.ClearSorting();
                            foreach (var item in sortlist.OrderBy(x => x.ordree))
                            {


                                GridSortInfo sortinfo = new GridSortInfo(item.libelle, item.tritype == "Ascending" ? System.ComponentModel.ListSortDirection.Ascending : System.ComponentModel.ListSortDirection.Descending);
                                gridControl.SortInfo.Add(sortinfo);
                            }
                        }

                    }
                    if (gridControl.Columns.Count > 0)
                    {
                        // Pins the first column to the left so it stays visible during horizontal
                        // scrolling.
                        gridControl.Columns[0].Fixed = FixedStyle.Left;


                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Reloads Listedets from the database. A boxed long in obj is taken as the product id;
        /// otherwise the search box text is resolved to a product. The method then builds the
        /// filter id lists, queries stock rows with every active filter, sums movement quantities
        /// per product and site, and writes those sums and a computed quantity onto each stock row.
        /// Errors go to a message box.
        /// </summary>
        private void Afficher(object obj)
        {
            try
            {

                // Clears the grid's source first, so a later failure leaves an empty list rather
                // than the previous result.
                Listedets = new ObservableCollection<vstockgeneralct>();
                pb = new ProgressDialog();
                pb.SetProgressProprity(1, 100, false);
                pb.Show();
                pb.UpdateProgress(10);
                // Columns must exist before data arrives; after the first run initcolumns does
                // nothing.
                initcolumns();
                pb.UpdateProgress(10);


                var distfamilleid = new List<int>();
                var distsousfamilleid = new List<int>();
                var distsaisons = new List<int>();
                var distrayons = new List<int>();

                var distsiteid = new List<int>();
                // Each filter flag is forced false below when its id list is empty or covers the
                // whole lookup.
                var issite = true;


                long myproduitid = 0;
                // txtsearch_EditValueChanged passes the found product's id here; the button
                // handlers pass null.
                if (obj is not null && obj is long)
                {
                    myproduitid = (long)obj;
                }
                else
                {
                    // Lowercases both sides, so the match against reference, barcode2 or
                    // produitcode is exact but case-insensitive. The first match wins, and
                    // unmatched text leaves myproduitid at 0, meaning all products.
                    var rftxt = txtsearch.Text.ToLower();
                    if (!string.IsNullOrEmpty(rftxt))
                    {
                        var myprod = mycontext.produits.AsNoTracking().Where(x => x.reference.ToLower() == rftxt || x.barcode2.ToLower() == rftxt || x.produitcode.ToLower() == rftxt).FirstOrDefault();
                        if (myprod is not null)
                        {
                            myproduitid = myprod.produitid;
                        }
                    }
                }

                bool isfamille = true;
                if ((Selectedsites != null))
                {
                    distsiteid = new List<int>();
                    foreach (site item in Selectedsites)
                    {
                        distsiteid.Add(item.siteid);
                    }

                }
                if ((Selectedfamilles != null))
                {


                    foreach (famille item in Selectedfamilles)
                    {
                        distfamilleid.Add(item.familleid);
                    }

                }
                bool issousfamille = true;
                if ((Selectedsousfamilles != null))
                {


                    foreach (sousfamille item in Selectedsousfamilles)
                    {
                        distsousfamilleid.Add(item.sousfamilleid);
                    }

                }
                bool issaison = true;
                if ((Selectedsaisons != null))
                {


                    foreach (category4 item in Selectedsaisons)
                    {
                        distsaisons.Add(item.category4id);
                    }

                }
                bool israyon = true;
                if ((Selectedrayons != null))
                {


                    foreach (Model.category item in Selectedrayons)
                    {
                        distrayons.Add(item.categoryid);
                    }

                }
                var isfournisseur = false;
                if (Myfournisseurid.HasValue)
                {
                    isfournisseur = true;
                }





                // A filter applies only when some but not all entries of its lookup are selected.
                // For example, 3 of 12 familles filters on those 3, while 0 or all 12 keep every
                // row.
                if (distfamilleid.Count == 0 || distfamilleid.Count == familles.Count) isfamille = false;

                if (distsousfamilleid.Count == 0 || distsousfamilleid.Count == sousfamilles.Count) issousfamille = false;

                if (distsaisons.Count == 0 || distsaisons.Count == saisons.Count) issaison = false;

                if (distrayons.Count == 0 || distrayons.Count == rayons.Count) israyon = false;

                // Reading sites here loads the site list if it is not yet cached.
                if (distsiteid.Count == 0 || distsiteid.Count == sites.Count) issite = false;
                pb.UpdateProgress(30);
                pb.UpdateProgress(20);
                // Each condition is a ternary that yields true when its filter is off, so one
                // query serves every mix of filters, and a product id of 0 turns the product test
                // off. The season and rayon filters also drop rows whose category id is null. Rows
                // are fetched first and then ordered by produitcode in memory.
                var vstock = (from ps in mycontext.vstockgeneralcts.AsNoTracking()
                              where (true
                  && (myproduitid > 0 ? ps.produitid == myproduitid : true)
                  && (issite ? distsiteid.Contains(ps.siteid) : true)
                  && (isfournisseur ? ps.fournisseurid == Myfournisseurid : true)
                  && (issaison ? (ps.category4id != null && distsaisons.Contains(ps.category4id.Value)) : true)
                  && (israyon ? (ps.categoryid != null && distrayons.Contains(ps.categoryid.Value)) : true)
                  && (isfamille ? distfamilleid.Contains(ps.familleid) : true)
                  && (issousfamille ? distsousfamilleid.Contains(ps.sousfamilleid) : true)
                              )
                              select ps).ToList().OrderBy(x => x.produitcode).ToList();

                // The distinct site and product ids of the result bound the movement query below.
                var allsiteid = vstock.Select(x => x.siteid).Distinct().ToList();
                var allprodid = vstock.Select(x => x.produitid).Distinct().ToList();

                // Reads movement rows whose product is among allprodid and whose site is among
                // allsiteid, then sums the five quantities per product and site pair. The two
                // tests are independent, so a product from one stock row can pair with a site from
                // another; the join below keeps only pairs present in vstock.
                var detsmvts = (from dt in mycontext.vdetmvtstcs.AsNoTracking()
                                where (from gg in allprodid
                                       where gg == dt.produitid
                                       select gg).Any()
                                   && (from gg in allsiteid
                                       where gg == dt.siteid
                                       select gg).Any()
                                select dt).GroupBy(x => new { x.produitid, x.siteid }).Select(x => new vdetmvtstc
                                {
                                    produitid = x.Key.produitid,
                                    siteid = x.Key.siteid,
                                    qteachat = x.Sum(j => j.qteachat),
                                    qtevente = x.Sum(j => j.qtevente),
                                    qtetransfert = x.Sum(j => j.qtetransfert),
                                    qteinout = x.Sum(j => j.qteinout),
                                    qteecart = x.Sum(j => j.qteecart)
                                }).ToList();

                // Left-joins each stock row to its sums on product and site; a row with no
                // movements gets 0 for every quantity.
                var mycalcul = (from t1 in vstock
                                join j1 in detsmvts on new { t1.produitid, t1.siteid } equals new { j1.produitid, j1.siteid } into j2
                                from j2x in j2.DefaultIfEmpty()

                                select new { vstockgeneralct = t1, qteachat = j2x == null ? 0 : j2x.qteachat, qtevente = j2x == null ? 0 : j2x.qtevente, qtetransfert = j2x == null ? 0 : j2x.qtetransfert, qteinout = j2x == null ? 0 : j2x.qteinout, qteecart = j2x == null ? 0 : j2x.qteecart })
                                    .Select(x =>
                                    {
                                        // The new object is replaced at once by the stock row
                                        // itself, so the quantities are written onto the rows from
                                        // vstock.
                                        vstockgeneralct vs = new vstockgeneralct();
                                        vs = x.vstockgeneralct;
                                        vs.qteachat = x.qteachat;
                                        vs.qtevente = x.qtevente;
                                        vs.qtetransfert = x.qtetransfert;
                                        vs.qteinout = x.qteinout;
                                        vs.qteecart = x.qteecart;
                                        // Computed quantity is purchases minus sales plus
                                        // transfers, in/out moves and differences. For example,
                                        // achat 10, vente 4, transfert 2, inout -1 and ecart 0
                                        // give 7.
                                        vs.qtecalcule = x.qteachat - x.qtevente + x.qtetransfert + x.qteinout + x.qteecart;
                                        return vs;
                                    });
                pb.UpdateProgress(40);
                // mycalcul is deferred, so the join and the assignments actually run here, when
                // the collection copies it.
                Listedets = new ObservableCollection<vstockgeneralct>(mycalcul);

                pb.UpdateProgress(50);

                pb.UpdateProgress(60);
                pb.UpdateProgress(70);
                pb.UpdateProgress(80);
                pb.UpdateProgress(100);


            }
            catch (Exception e)
            {

                // Every failure in the load is reported by its message only, and the grid keeps
                // the empty list set at the start.
                DXMessageBox.Show(e.Message);
            }
            // Closes the progress dialog after both success and a caught error.
            if (pb is not null)
            {
                pb.Close();
            }
        }
        ObservableCollection<vstockgeneralct> _Listedets;
        /// <summary>
        /// Source of the stock grid. The getter creates an empty collection on first read, and each
        /// Afficher run assigns a new instance and raises PropertyChanged.
        /// </summary>
        public ObservableCollection<vstockgeneralct> Listedets
        {
            get
            {
                try
                {
                    if (_Listedets == null)
                    {
                        _Listedets = new ObservableCollection<vstockgeneralct>();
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

        private void Chartrayon1_CustomDrawSeriesPoint(object sender, CustomDrawSeriesPointEventArgs e)
        {

            try
            {
                // Paints every point of the series the same colour, RGB 255, 69, 0.
                e.DrawOptions.Color = System.Windows.Media.Color.FromRgb(255, 69, 0);


            }
            catch (Exception)
            {
            }
        }

        private void Chartrayon1_CustomDrawCrosshair(object sender, CustomDrawCrosshairEventArgs e)
        {

        }

        int GetWeekNumber(DateTime mydate)
        {
            try
            {
                // Weeks start on Monday, and week 1 is the first week with at least four days in
                // the new year, counted with the current culture's calendar; the method returns 0
                // if the call throws.
                return CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(mydate, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);

            }
            catch (Exception)
            {


            }
            return 0;
        }

        ObservableCollection<sousfamille> _sousfamilles;
        public ObservableCollection<sousfamille> sousfamilles
        {
            get
            {

                try
                {
                    // Loaded once without tracking and cached. Afficher compares its count with
                    // the selection to tell a full selection from a partial one.
                    if (_sousfamilles == null) _sousfamilles = new ObservableCollection<sousfamille>(mycontext.sousfamilles.AsNoTracking());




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

        ObservableCollection<famille> _familles;
        public ObservableCollection<famille> familles
        {
            get
            {
                try
                {
                    // Loaded once without tracking and cached. Afficher compares its count with
                    // the selected familles.
                    if (_familles == null) _familles = new ObservableCollection<famille>(mycontext.familles.AsNoTracking());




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
        ObservableCollection<category4> _saisons;
        public ObservableCollection<category4> saisons
        {
            get
            {
                try
                {
                    // Loaded from categories4 once without tracking. Afficher compares its count
                    // with the selected saisons.
                    if (_saisons == null) _saisons = new ObservableCollection<category4>(mycontext.categories4.AsNoTracking());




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
        ObservableCollection<Model.category> _rayons;
        public ObservableCollection<Model.category> rayons
        {
            get
            {
                try
                {
                    // Loaded from categories once without tracking. Afficher compares its count
                    // with the selected rayons.
                    if (_rayons == null) _rayons = new ObservableCollection<Model.category>(mycontext.categories.AsNoTracking());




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
        public ObservableCollection<fournisseur> LookUpfournisseurs
        {
            get
            {

                try
                {

                    // Builds a new collection from fournisseur.GetfournisseurInfo on every read,
                    // so each access queries the suppliers again; a failure returns null.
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
                RaisePropertyChanged("LookUpfournisseurs");
            }
        }

        /// <summary>
        /// Opens the filter dialog bound to this view and fills its five lookups with the cached
        /// lists and the current selections. Afficher runs only when the dialog closes with true,
        /// and it reads the filter properties again at that point; a cancel leaves the grid
        /// unchanged.
        /// </summary>
        private void btnfiltre_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var synthesefilter = new synthesefilter { DataContext = this };
                synthesefilter.lookfournisseur.ItemsSource = LookUpfournisseurs;
                synthesefilter.Lookfamille.ItemsSource = familles;
                synthesefilter.Looksousfamille.ItemsSource = sousfamilles;
                synthesefilter.Lookrayon.ItemsSource = rayons;
                synthesefilter.Looksaison.ItemsSource = saisons;
                // The supplier editor receives the id, while the other editors receive lists of
                // selected objects.
                synthesefilter.lookfournisseur.EditValue = Myfournisseurid;
                synthesefilter.Lookfamille.EditValue = Selectedfamilles;
                synthesefilter.Looksousfamille.EditValue = Selectedsousfamilles;
                synthesefilter.Lookrayon.EditValue = Selectedrayons;
                synthesefilter.Looksaison.EditValue = Selectedsaisons;
                var dr = synthesefilter.ShowDialog();
                if (dr.HasValue && dr.Value)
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

                // Reloads with no product id, so the search box text and the current filters
                // decide what is shown.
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
            try
            {
                string mysttitle = "EditMasterstockgeneralctView";
                // Opens the layout editor for this view's class name in a new tab, with this
                // control as its parent model.
                var row = detailMasterViewModel.Create(null, "stockgeneralctView", mysttitle);
                row.ParentViewModel = this;
                var tabm = new TabItem(new EditMasterView { DataContext = row }, "MasterViewstockgeneralct", mysttitle);
                DevAVDbViewModel.DefaultMenu.Showdetail(tabm);
            }
            catch (Exception)
            {
            }
        }

        private void btprint3_Click(object sender, RoutedEventArgs e)
        {

        }

        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                // Enter moves focus to the next control instead of reaching the focused editor,
                // and the key is marked handled.
                if (e.Key == System.Windows.Input.Key.Enter)
                {
                    var request = new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next);
                    if (System.Windows.Input.Keyboard.FocusedElement is UIElement keyboardFocus) keyboardFocus.MoveFocus(request);
                    e.Handled = true;
                }
            }
            catch (Exception)
            {

            }
        }

        private void mygrid_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }

        private void Afficher_Closed(object sender, EventArgs e)
        {
            try
            {
                // Reloads the grid when the window this handler is attached to closes.
                Afficher(null);
            }
            catch (Exception)
            {

            }
        }

        private void mygrid_CustomCellAppearance(object sender, DevExpress.Xpf.PivotGrid.PivotCustomCellAppearanceEventArgs e)
        {

        }


        private void mygrid_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void txtsearch_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                // Runs a lookup on every edit. Only an exact, case-insensitive match on reference,
                // barcode2 or produitcode reloads the grid; partial text does nothing.
                var rftxt = txtsearch.Text.ToLower();
                if (!string.IsNullOrEmpty(rftxt))
                {
                    var myproduitid = mycontext.produits.AsNoTracking().Where(x => x.reference.ToLower() == rftxt || x.barcode2.ToLower() == rftxt || x.produitcode.ToLower() == rftxt).FirstOrDefault();
                    if (myproduitid is not null)
                    {
                        // If the id does not arrive as a long, Afficher repeats the same text
                        // lookup itself, so it finds the same product either way.
                        Afficher(myproduitid.produitid);
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        private void mygrid_CustomFieldListSort(object sender, DevExpress.Xpf.PivotGrid.PivotCustomFieldListSortEventArgs e)
        {

        }
        private void mygrid_CustomValueAppearance(object sender, DevExpress.Xpf.PivotGrid.PivotCustomValueAppearanceEventArgs e)
        {

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void mygrid_CellDoubleClick(object sender, DevExpress.Xpf.PivotGrid.PivotCellEventArgs e)
        {
        }

        private void mygrid_CustomCellDisplayText(object sender, DevExpress.Xpf.PivotGrid.PivotCellDisplayTextEventArgs e)
        {

        }

        private void gridControl2_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {

        }



        private void btconfig_Click_1(object sender, RoutedEventArgs e)
        {

        }

        private void gridControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Opens the per-product stock window for the current row's product and site;
                // nothing happens when no row is current.
                var current = gridControl.CurrentItem as vstockgeneralct;
                if (current is not null)
                {
                    mydbinit.Showwindow(new declinaisonstkView(current.produitid, current.siteid, current.sitelibelle));
                }
            }
            catch (Exception)
            {

            }
        }
        private void btexport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Gives the export window the visible columns as field and header pairs, together
                // with the grid itself; the export then runs from that window.
                var myf = new exportinfo("stockgeneralct");
                var mygrid = gridControl;
                var vciscol = TableView.VisibleColumns;
                var colexp = new List<exportdata>();
                foreach (var item in vciscol)
                {
                    // A column with a null header throws here, and the catch below shows the
                    // message.
                    colexp.Add(new exportdata { colonne = item.FieldName, libelle = item.Header.ToString() });
                }
                myf.gridControl2.ItemsSource = colexp;

                myf.gridcontrolfinal = mygrid;
                myf.Show();
            }
            catch (Exception w) { DXMessageBox.Show(w.Message); }
        }

        private void btfonction1_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btfonction2_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
