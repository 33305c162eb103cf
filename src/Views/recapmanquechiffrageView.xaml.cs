/*
 * Builds a WPF grid whose columns, filters, summaries and sort order come from stored view
 * definitions keyed by the text "recapmanquechiffrageView", and exposes a date range and two fixed
 * lists of grouping criteria for the XAML bindings. The control is its own DataContext, so its
 * properties raise PropertyChanged to refresh those bindings. One Entity Framework context is
 * created lazily and shared by the reads. initcolumns finds a view id, creating the class row and
 * a "Standard" view row when neither exists, and passes it to Affectcolumns, which adds DevExpress
 * grid columns from that view's detail rows. The close button removes the view's menu entry and
 * disposes the shared context.
 */
using Galvalia.Model;
using Galvalia.ViewModels;
using Syncfusion.UI.Xaml.Grid;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using System.Runtime.InteropServices;
using System.Transactions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using LorraFen.Views;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for recapmanquechiffrageView.xaml
    /// </summary>
    public partial class recapmanquechiffrageView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for mycontext; it stays null until the property is first read.
        /// </summary>
        departmentContext _context;

        /// <summary>
        /// Lazily creates one departmentContext on first read and hands back that same instance on
        /// every later read, so all queries in this control share it. Assigning a new context
        /// replaces it and notifies bindings.
        /// </summary>
        public departmentContext mycontext
        {
            get
            {
                return _context ?? (_context = new departmentContext());
            }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }

        /// <summary>
        /// Raised for every bindable property here; because the control is its own DataContext, the
        /// XAML bindings subscribe to this event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Central notifier used by every property setter; the name passed must match the property
        /// name exactly, or bindings will not refresh.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            // take a copy to prevent thread issues
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        ProgressDialog pb;
        public recapmanquechiffrageView()
        {
            try
            {

                // The default range starts five days back at midnight. For example, run at any
                // time on the 10th, it starts at 00:00 on the 5th. The dates are set before the
                // editors are built, so their bindings show them.
                datedebut = DateTime.Now.Date.AddDays(-5);
                // The range ends one minute before the next midnight: run on the 10th, it ends at
                // 23:59 on the 10th, so the whole current day is covered.
                datefin = DateTime.Now.Date.AddHours(23).AddMinutes(59);
                this.InitializeComponent();
                // Binding the control to itself lets the XAML reach datedebut, datefin, Columns
                // and the indicator lists directly.
                this.DataContext = this;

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

        /// <summary>
        /// Resolves each cell's appearance to the value produced by conditional formatting; setting
        /// Handled keeps the grid from choosing its own value instead.
        /// </summary>
        private void TableView_CustomCellAppearance(object sender, DevExpress.Xpf.Grid.CustomCellAppearanceEventArgs e)
        {
            try
            {
                e.Result = e.ConditionalValue;
                e.Handled = true;

            }
            catch (Exception)
            {

                // Unlike the other handlers, this one rethrows, so an error here reaches the grid.
                throw;
            }
        }

        /// <summary>
        /// On unload the grid's ItemsSource is cleared and the gridControl field is set to null.
        /// Any later call to initcolumns or Affectcolumns on this instance then fails inside its
        /// own try block and returns without adding columns.
        /// </summary>
        private void gridControl_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var listview = sender as DevExpress.Xpf.Grid.GridControl;
                listview.ItemsSource = null;
                gridControl = null;
            }
            catch (Exception)
            {


            }


        }

        private void btclose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The menu entry is removed by the same key string used for the view definitions,
                // so the two must stay identical.
                DevAVDbViewModel.DefaultMenu.RemoveByid("recapmanquechiffrageView");
                // Disposes the shared context; any error in either step is swallowed so the close
                // never throws.
                mycontext.Dispose();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Start of the date range, bound through the DataContext; nullable so an editor can be
        /// left empty.
        /// </summary>
        public virtual DateTime? datedebut { get; set; }

        /// <summary>
        /// End of the date range, bound the same way as datedebut.
        /// </summary>
        public virtual DateTime? datefin { get; set; }
        /// <summary>
        /// Sets up the grid's columns once: it does nothing if the grid already has columns. This
        /// guard matters because Affectcolumns only appends columns and never clears them.
        /// </summary>
        private void initcolumns()
        {

            try
            {
                if (gridControl.Columns == null || !gridControl.Columns.Any())
                {
                    // Reads the stored view definitions for this class name through the shared
                    // context.
                    List<masterview> listview = mydbinit.GetListMasterview("recapmanquechiffrageView", mycontext);
                    // Stays 0 unless a view is found. For example, when the class row exists but
                    // no view is listed, Affectcolumns is called with 0.
                    int viewid = 0;
                    // With no view listed, the class row is looked up untracked by its label
                    // before anything is created.
                    if (!listview.Any())
                    {
                        masterviewclasse masterviewclasse = mycontext.masterviewclasses.AsNoTracking().Where(x => x.libelle == "recapmanquechiffrageView").FirstOrDefault();
                        // Only when the class row is also absent are the class row and a default
                        // view created.
                        if (masterviewclasse == null)
                        {
                            try
                            {

                                // The inserts go through a short-lived context that is disposed
                                // right after SaveChanges, so the shared context does not track
                                // the added rows.
                                using (var newContext = new departmentContext())
                                {
                                    // The class row ties the key "recapmanquechiffrageView" to the
                                    // table vdetficheprodchiffrage and marks it visible.
                                    newContext.masterviewclasses.Add(new masterviewclasse()
                                    {
                                        libelle = "recapmanquechiffrageView",
                                        tablename = "vdetficheprodchiffrage",
                                        titre = "recapmanquechiffrage",
                                        isvisible = true
                                    }
                                   );
                                    // The default view is named "Standard" and is flagged as both
                                    // standard and public.
                                    newContext.masterviews.Add(new masterview()
                                    {
                                        classename = "recapmanquechiffrageView",
                                        libelle = "Standard",
                                        standard = true,
                                        ispublic = true,
                                    });
                                    // If saving fails, the error is swallowed, the re-read below
                                    // finds nothing, and viewid stays 0.
                                    newContext.SaveChanges();
                                }
                            }
                            catch (Exception)
                            {


                            }
                            // Re-reads through the shared context to pick up the id the database
                            // gave the new view.
                            listview = mydbinit.GetListMasterview("recapmanquechiffrageView", mycontext);
                            if (listview != null && listview.Any())
                            {
                                viewid = listview.FirstOrDefault().masterviewid;
                            }
                        }

                    }
                    else
                    {
                        // When views already exist, the first one returned is used.
                        viewid = listview.FirstOrDefault().masterviewid;
                    }
                    Affectcolumns(viewid, "recapmanquechiffrageView");
                }
            }
            catch (Exception)
            {

            }
        }
        ObservableCollection<Column> _Columns;

        /// <summary>
        /// Replaced by an empty collection, with a change notification, each time Affectcolumns
        /// runs; the grid's columns themselves are added straight to gridControl.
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



        ObservableCollection<indicateurstat> _indicateur2s;

        /// <summary>
        /// Builds the same eight grouping criteria as indicateurs on first read, as a separate
        /// collection instance, so changes to one list never show in the other.
        /// </summary>
        public ObservableCollection<indicateurstat> indicateur2s
        {
            get
            {
                try
                {
                    if (_indicateur2s == null)
                    {
                        _indicateur2s = new ObservableCollection<indicateurstat>
                     {
                            new indicateurstat()               {id=0,libelle="Affaire",priorite=0},
                            new indicateurstat()               {id=1,libelle="Produit",priorite=1},
                            new indicateurstat()               {id=2,libelle="Fournisseur",priorite=2},
                             new indicateurstat()              {id=3,libelle="Marque",priorite=3},
                            new indicateurstat()                 {id=4,libelle="Sous Famille",priorite=4},
                            new indicateurstat()                 {id=5,libelle="Famille",priorite=5},
                             new indicateurstat()                {id=6,libelle="Rayon",priorite=6},
                            new indicateurstat()                 {id=7,libelle="Saison",priorite=7},
                         



                     };
                        // Re-sorting by priorite makes the list order follow priorite rather than
                        // declaration order. Here priorite equals id, so the order is Affaire (0)
                        // through Saison (7).
                        _indicateur2s = new ObservableCollection<indicateurstat>(_indicateur2s.OrderBy(x => x.priorite));
                    }
                    return _indicateur2s;
                }
                catch (Exception)
                {
                }
                // Only reached if building the list throws, in which case bindings receive null.
                return null;

            }
            set
            {
                _indicateur2s = value;
                RaisePropertyChanged("indicateur2s");
            }
        }

        ObservableCollection<indicateurstat> _indicateurs;

        /// <summary>
        /// Lazily built list of eight criteria from Affaire to Saison, kept once it exists;
        /// assigning a new collection replaces it and notifies bindings.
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
                            new indicateurstat()             {id=0,libelle="Affaire",priorite=0},
                            new indicateurstat()                  {id=1,libelle="Produit",priorite=1},
                            new indicateurstat()                  {id=2,libelle="Fournisseur",priorite=2},
                             new indicateurstat()                  {id=3,libelle="Marque",priorite=3},
                            new indicateurstat()                 {id=4,libelle="Sous Famille",priorite=4},
                            new indicateurstat()                 {id=5,libelle="Famille",priorite=5},
                             new indicateurstat()                 {id=6,libelle="Rayon",priorite=6},
                            new indicateurstat()                 {id=7,libelle="Saison",priorite=7},
                         



                     };
                        // Sorting by priorite fixes the order shown in any bound selector,
                        // whatever the order of the initializer.
                        _indicateurs = new ObservableCollection<indicateurstat>(_indicateurs.OrderBy(x => x.priorite));
                    }
                    return _indicateurs;
                }
                catch (Exception)
                {
                }
                return null;

            }
            set
            {
                _indicateurs = value;
                RaisePropertyChanged("indicateurs");
            }
        }
        ObservableCollection<vdetficheprodchiffrage> _Listedets;
        List<object> selectedsites;
        ObservableCollection<site> _sites;

        /// <summary>
        /// Applies one stored view to the grid. Its options set the search panel, the filter row,
        /// the total summary and column resizing. Each visible detail row adds one column, chosen
        /// by its type, in ordree order. Then count and sum summaries, the stored sort and a pinned
        /// first column follow. Any exception ends the setup silently at that point.
        /// </summary>
        public void Affectcolumns(int viewid, string classename)
        {
            try
            {
                // If no view matches the class name and id, for example when viewid is 0, nothing
                // below runs and the grid keeps no columns.
                masterview masterview = mydbinit.GetMasterview(classename, viewid, mycontext);
                if (masterview != null)
                {
                    // The search panel is shown only when allowfiltermulticolumn is true.
                    gridControl.View.ShowSearchPanelMode = masterview.allowfiltermulticolumn ?
                        DevExpress.Xpf.Grid.ShowSearchPanelMode.Always : DevExpress.Xpf.Grid.ShowSearchPanelMode.Never;
                    // Maps filtermulticolumnposition to the panel alignment: 0 gives Center, 1
                    // gives Stretch, 2 gives Right, and any other value, such as 5, gives Left.
                    gridControl.View.SearchPanelHorizontalAlignment = masterview.filtermulticolumnposition == 0 ? System.Windows.HorizontalAlignment.Center : (masterview.filtermulticolumnposition == 1 ? System.Windows.HorizontalAlignment.Stretch : (masterview.filtermulticolumnposition == 2 ? System.Windows.HorizontalAlignment.Right : System.Windows.HorizontalAlignment.Left));
                    (gridControl.View as DevExpress.Xpf.Grid.TableView).ShowAutoFilterRow = !masterview.hidefilterrow;
                    (gridControl.View as DevExpress.Xpf.Grid.TableView).ShowTotalSummary = masterview.showsummary;
                    (gridControl.View as DevExpress.Xpf.Grid.TableView).AllowResizing = masterview.allowresizecolumn;
                    _ = masterview.showcriteria;
                    // Only visible detail rows are used, in ordree order, which becomes the
                    // left-to-right column order. The rows are loaded untracked, so the width
                    // default set below changes this build only and is never saved.
                    List<masterviewdet> dets = mycontext.masterviewdets.AsNoTracking().Where(x => x.masterviewid == viewid && x.visible == true).OrderBy(x => x.ordree).ToList();
                    ObservableCollection<Column> details = new ObservableCollection<Column>();
                    List<Column> cols = new List<Column>();
                    // Resetting Columns raises PropertyChanged for any binding on it.
                    Columns = new ObservableCollection<Column>();
                    foreach (var det in dets)
                    {
                        // A missing or negative minimum width becomes 100, so the later "> 0 ? … :
                        // 100" checks always keep minlargeur.
                        if (det.minlargeur <= 0)
                            det.minlargeur = 100;
                        // coltype holds a full CLR type name; an exact match picks the editor and
                        // filter style, and every other value falls through to a text column.
                        if (det.coltype == "System.Int64")
                        {

                            // Integer columns filter on exact equality of the displayed text.
                            // MaxWidth is maxlargeur only when it exceeds the minimum: min 0 and
                            // max 80 give min 100 and max 100, a fixed width, while min 120 and
                            // max 300 allow 120 to 300.
                            gridControl.Columns.Add(new DevExpress.Xpf.Grid.GridColumn
                            {
                                FieldName = det.libelle,
                                Header = det.caption,
                                AutoFilterCriteria = DevExpress.Data.Filtering.Helpers.ClauseType.Equals,
                                ColumnFilterMode = DevExpress.Xpf.Grid.ColumnFilterMode.DisplayText,
                                MinWidth = det.minlargeur > 0 ? det.minlargeur : 100,
                                MaxWidth = det.maxlargeur > det.minlargeur ? det.maxlargeur : det.minlargeur,
                                Width = new DevExpress.Xpf.Grid.GridColumnWidth(100, DevExpress.Xpf.Grid.GridColumnUnitType.Star),
                                ShowCriteriaInAutoFilterRow = true,
                                AllowConditionalFormattingMenu = true,
                                EditSettings = new DevExpress.Xpf.Editors.Settings.TextEditSettings
                                {
                                    HorizontalContentAlignment = DevExpress.Xpf.Editors.Settings.EditSettingsHorizontalAlignment.Default


                                }
                            }
);
                        }
                        else if (det.coltype == "System.Decimal")
                        {

                            // Decimal columns use a spin editor and filter on the underlying
                            // value, not on the text.
                            gridControl.Columns.Add(new DevExpress.Xpf.Grid.GridColumn
                            {
                                FieldName = det.libelle,
                                Header = det.caption,
                                AutoFilterCriteria = DevExpress.Data.Filtering.Helpers.ClauseType.Equals,
                                ColumnFilterMode = DevExpress.Xpf.Grid.ColumnFilterMode.Value,
                                MinWidth = det.minlargeur > 0 ? det.minlargeur : 100,
                                MaxWidth = det.maxlargeur > det.minlargeur ? det.maxlargeur : det.minlargeur,
                                Width = new DevExpress.Xpf.Grid.GridColumnWidth(100, DevExpress.Xpf.Grid.GridColumnUnitType.Star),
                                ShowCriteriaInAutoFilterRow = true,
                                AllowConditionalFormattingMenu = true,
                                EditSettings = new DevExpress.Xpf.Editors.Settings.SpinEditSettings
                                {
                                    DisplayFormat = !string.IsNullOrEmpty(det.displayformat) ? det.displayformat : "{0:### ### ##0.000}",

                                }
                            }
);
                        }
                        else if (det.coltype == "System.Boolean")
                        {
                            // Boolean columns show a two-state check box, with null displayed as
                            // unchecked.
                            gridControl.Columns.Add(new DevExpress.Xpf.Grid.GridColumn
                            {
                                FieldName = det.libelle,
                                Header = det.caption,
                                AutoFilterCriteria = DevExpress.Data.Filtering.Helpers.ClauseType.Equals,
                                MinWidth = det.minlargeur > 0 ? det.minlargeur : 100,
                                MaxWidth = det.maxlargeur > det.minlargeur ? det.maxlargeur : det.minlargeur,
                                Width = new DevExpress.Xpf.Grid.GridColumnWidth(100, DevExpress.Xpf.Grid.GridColumnUnitType.Star),
                                ShowCriteriaInAutoFilterRow = true,
                                AllowConditionalFormattingMenu = true,
                                EditSettings = new DevExpress.Xpf.Editors.Settings.CheckEditSettings
                                {

                                    NullValue = false,
                                    IsThreeState = false
                                }
                            });
                        }
                        else if (det.coltype == "System.DateTime")
                        {
                            // Date columns set no auto-filter clause and format as "dd/MM/yyyy"
                            // unless displayformat is given.
                            gridControl.Columns.Add(new DevExpress.Xpf.Grid.GridColumn
                            {
                                FieldName = det.libelle,
                                Header = det.caption,
                                ColumnFilterMode = DevExpress.Xpf.Grid.ColumnFilterMode.DisplayText,
                                MinWidth = det.minlargeur > 0 ? det.minlargeur : 100,
                                MaxWidth = det.maxlargeur > det.minlargeur ? det.maxlargeur : det.minlargeur,
                                Width = new DevExpress.Xpf.Grid.GridColumnWidth(100, DevExpress.Xpf.Grid.GridColumnUnitType.Star),
                                ShowCriteriaInAutoFilterRow = true,
                                AllowConditionalFormattingMenu = true,
                                EditSettings = new DevExpress.Xpf.Editors.Settings.DateEditSettings
                                {
                                    DisplayFormat = !string.IsNullOrEmpty(det.displayformat) ? det.displayformat : "dd/MM/yyyy",

                                }
                            });
                        }
                        else
                        {
                            // Text and other columns filter on values that begin with the typed
                            // text.
                            gridControl.Columns.Add(new DevExpress.Xpf.Grid.GridColumn
                            {
                                FieldName = det.libelle,
                                Header = det.caption,
                                AutoFilterCriteria = DevExpress.Data.Filtering.Helpers.ClauseType.BeginsWith,
                                ColumnFilterMode = DevExpress.Xpf.Grid.ColumnFilterMode.DisplayText,
                                MinWidth = det.minlargeur > 0 ? det.minlargeur : 100,
                                MaxWidth = det.maxlargeur > det.minlargeur ? det.maxlargeur : det.minlargeur,
                                Width = new DevExpress.Xpf.Grid.GridColumnWidth(100, DevExpress.Xpf.Grid.GridColumnUnitType.Star),
                                ShowCriteriaInAutoFilterRow = true,
                                AllowConditionalFormattingMenu = true,
                                EditSettings = new DevExpress.Xpf.Editors.Settings.TextEditSettings
                                {

                                    MaxWidth = det.maxlargeur > det.minlargeur ? det.maxlargeur : det.minlargeur,
                                    HorizontalContentAlignment = DevExpress.Xpf.Editors.Settings.EditSettingsHorizontalAlignment.Default

                                }
                            }
                            );
                        }
                    }

                    // Refreshes the grid so the newly added columns pick up the current data.
                    gridControl.RefreshData();
                    if (masterview.showsummary)
                    {
                        // A row count is attached to the first detail row that is not a total
                        // column, shown as a bare number.
                        var first = dets.Where(x => x.istotal == false).FirstOrDefault();
                        if (first != null)
                        {
                            gridControl.TotalSummary.Add(new DevExpress.Xpf.Grid.GridSummaryItem()
                            {
                                SummaryType = DevExpress.Data.SummaryItemType.Count,
                                FieldName = first.libelle,
                                DisplayFormat = "{0}",

                            });
                        }

                        // Each detail row flagged istotal gets a Sum total, using its own
                        // displayformat or the same three-decimal default as the decimal columns.
                        foreach (var x in dets.Where(x => x.istotal == true))
                        {
                            gridControl.TotalSummary.Add(new DevExpress.Xpf.Grid.GridSummaryItem()
                            {
                                SummaryType = DevExpress.Data.SummaryItemType.Sum,
                                FieldName = x.libelle,

                                DisplayFormat = !string.IsNullOrEmpty(x.displayformat) ? x.displayformat : "{0:### ### ##0.000}",

                            });
                        }
                    }
                    // The stored sort is applied only when the view allows sorting and has sort
                    // rows; ClearSorting first removes any existing sort.
                    if (masterview.allowSorting)
                    {
                        var trie = masterview.masterviewtrie;
                        if (trie != null)
                        {
                            gridControl.ClearSorting();
                            foreach (var x in trie.OrderBy(x => x.ordree))
                            {
                                // Sort rows are added in ordree order, so the first one is the
                                // primary sort. Only the exact text "Ascending" sorts ascending;
                                // any other value, null included, sorts descending.
                                DevExpress.Xpf.Grid.GridSortInfo sort = new DevExpress.Xpf.Grid.GridSortInfo(x.libelle, x.tritype == "Ascending" ? ListSortDirection.Ascending : ListSortDirection.Descending);
                                gridControl.SortInfo.Add(sort);
                            }
                        }
                    }

                    // The first column, the lowest ordree among the visible rows, is pinned to the
                    // left so it stays visible while scrolling horizontally.
                    if (gridControl.Columns.Count > 0)
                        gridControl.Columns[0].Fixed = DevExpress.Xpf.Grid.FixedStyle.Left;
                }
            }
            catch (Exception)
            {
            }

        }


    }

}
