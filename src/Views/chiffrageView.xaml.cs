/*
 * A user control that shows one record of a chiffrageViewModel and its detchiffrage detail rows in
 * a DevExpress grid named griddet, and sends most button and key actions to that view model. Grid
 * columns are built once at construction from stored layout rows found under classeeditname; if no
 * layout class exists yet, a default class and layout are inserted first. Detail rows are loaded
 * on the first layout pass in which the view model has an Entity. Deleting, from a button or the
 * Delete key, first checks other tables for dependent rows, then asks for confirmation, removes
 * the rows in a fresh context and reloads the grid. Print, clone, email, F5 save and revision
 * actions call the view model directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.ObjectModel;
using DevExpress.Xpf.Core;
using System.Data;
using System.ComponentModel;
using Galvalia.Model;
using System.Windows.Threading;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for chiffrageView.xaml
    /// </summary>
    public partial class chiffrageView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for mycontext; it stays null until mycontext is first read.
        /// </summary>
        private departmentContext _context;
        public departmentContext mycontext
        {
            // Creates a departmentContext on the first read and keeps it, so initcolumns,
            // Affectcolumns and the mydbinit lookups all query through the same instance.
            get { return _context ?? (_context = new departmentContext()); }
            set { this._context = value; RaisePropertyChanged("mycontext"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for mycontext and Columns; when nothing is subscribed it does
        /// nothing.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Key of the stored grid layout: it is looked up in the masterview tables and used as
        /// libelle and classename when the default layout is created, so changing it points the
        /// grid at a different layout set.
        /// </summary>
        private string classeeditname { get; set; } = "detailchiffrageView";
        /// <summary>
        /// Cached view model. Most handlers read it again from DataContext before use, because
        /// DataContext may not be assigned yet when the constructor runs.
        /// </summary>
        private Galvalia.ViewModels.chiffrageViewModel MyDataContext;
        public chiffrageView()
        {
            try
            {
                this.InitializeComponent();
                // Gives null if DataContext is not yet set or is not a chiffrageViewModel;
                // Griddet_LayoutUpdated reads it again later.
                MyDataContext = base.DataContext as Galvalia.ViewModels.chiffrageViewModel;
                // Runs after InitializeComponent so that griddet exists when columns are added to
                // it.
                initcolumns();
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Set once the detail rows have been requested, so that LayoutUpdated, which fires on
        /// every layout pass, asks for them only one time.
        /// </summary>
        bool isloaded = false;
        private void Griddet_LayoutUpdated(object sender, EventArgs e)
        {
            try
            {
                if (isloaded == false)
                {
                    // DataContext is read again on each pass until the view model and its Entity
                    // are both available. Loading cannot start earlier because remplirgriddet
                    // needs them.
                    MyDataContext = base.DataContext as Galvalia.ViewModels.chiffrageViewModel;
                    if (MyDataContext?.Entity != null)
                    {
                        MyDataContext.remplirgriddet();
                        isloaded = true;
                    }
                }

            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// A double click on the grid opens the current detail row for editing through the view
        /// model.
        /// </summary>
        private void Griddet_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                MyDataContext.Editdetail();
            }
            catch (Exception ex)
            {

            }
        }

        private void Griddet_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void ChiffrageView_Loaded(object sender, RoutedEventArgs e)
        {

        }
        public string Title { get; set; }
        private void TableView_ValidateRow(object sender, DevExpress.Xpf.Grid.GridRowValidationEventArgs e)
        {

        }

        private void TableView_InitNewRow(object sender, DevExpress.Xpf.Grid.InitNewRowEventArgs e)
        {

        }

        private void TableView_InvalidRowException(object sender, DevExpress.Xpf.Grid.InvalidRowExceptionEventArgs e)
        {

        }

        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Enter acts like Tab: focus moves to the next focusable element, and the key is
                // marked handled so the focused control does not also process it.
                if (e.Key == Key.Enter)
                {
                    TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Next);
                    UIElement elementWithFocus = Keyboard.FocusedElement as UIElement;
                    if (elementWithFocus != null) elementWithFocus.MoveFocus(request);
                    e.Handled = true;
                }
                else if (e.Key == Key.F5)
                {
                    // F5 saves through the view model; with no DataContext the key is ignored.
                    if (base.DataContext == null)
                    {
                        return;
                    }
                    (base.DataContext as Galvalia.ViewModels.chiffrageViewModel).Save();
                }
            }
            catch (Exception ex)
            { }

        }

        private void lookUpEditDatabase_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void lookUpEditDatabase_PopupOpening(object sender, DevExpress.Xpf.Editors.OpenPopupEventArgs e)
        {

        }

        private void DXTabControl_SelectionChanged_3(object sender, TabControlSelectionChangedEventArgs e)
        {

        }

        private void lookclient_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

        }


        /// <summary>
        /// Checks run in a short-lived no-tracking context before the user is asked anything. For
        /// example, with selected ids 5 and 8, if a ficheprodchiffrage row for id 8 has
        /// etatficheprodid 2, a warning is shown and nothing is deleted. Only after both checks
        /// pass and the user answers Yes are the rows removed and the grid reloaded.
        /// </summary>
        private async Task deleterows(List<detchiffrage> selectedItems)
        {
            try
            {
                // 1. Vérifications de base
                if (selectedItems == null || selectedItems.Count == 0)
                {
                    return;
                }
                using (var context1 = new departmentContext())
                {
                    // Only the ids are used from here on; the grid's own detchiffrage instances
                    // are never attached to a context.
                    var ids = selectedItems.Select(x => x.detchiffrageid).ToList();

                    // Production sheets at state 1 or lower do not block deletion; any linked
                    // sheet above 1 blocks the whole batch.
                    if (context1.ficheprodchiffrages.AsNoTracking().Any(x => ids.Contains(x.detchiffrageid) && x.etatficheprodid > 1))
                    {
                        DXMessageBox.Show("Suppression impossible : une ou plusieurs lignes sont en production en cours.", "Erreur", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    // Any quote line that references one of the ids blocks the whole batch. Its
                    // detchiffrageid is cast to long to match the id list.
                    if (context1.detcdeviss.AsNoTracking().Any(x => ids.Contains((long)x.detchiffrageid)))
                    {
                        DXMessageBox.Show("Suppression impossible : une ou plusieurs lignes transferé en devis.", "Erreur", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                }

                // The prompt shows the row count, for example "Supprimer 3 élément(s)
                // sélectionné(s) ?" for three selected rows.
                var result = DXMessageBox.Show($"Supprimer {selectedItems.Count} élément(s) sélectionné(s) ?", "Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.No) 
                    return;
                // A new context loads the rows again by id and removes them, so the deletion does
                // not depend on what the grid or the view model currently track.
                using (var context = new departmentContext())
            {

                try
                {
                    var ids = selectedItems.Select(x => x.detchiffrageid).ToList();
                        // Ids with no matching row are skipped, so rows already removed elsewhere
                        // do not stop the others from being deleted.
                        var entitiesToRemove = context.detchiffrages
                        .Where(x => ids.Contains(x.detchiffrageid))
                        .ToList();
                    context.detchiffrages.RemoveRange(entitiesToRemove);
                        // All removals are saved in one SaveChanges call. If it throws, the error
                        // message is shown and the reload below still runs.
                        context.SaveChanges();
                    }
                    catch (Exception ex)
                    {
                        DXMessageBox.Show("Erreur lors de la suppression : " + ex.Message, "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                // 5. Rafraîchissement après suppression
                var viewModel = this.DataContext as Galvalia.ViewModels.chiffrageViewModel;
                // The grid is reloaded whether the deletion succeeded or failed, so it shows what
                // the database now holds.
                if (viewModel != null)
                    await viewModel.remplirgriddet()
                ;
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Deletes the multi-selection, or the current row if nothing is selected.
        /// </summary>
        private void btdelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // 2. Récupérer la sélection (multi ou simple)
                var selectedItems = griddet.SelectedItems.Cast<detchiffrage>().ToList();
                var selectedItem = griddet.CurrentItem as detchiffrage;
                // When SelectedItems is empty the focused row is used instead; with no focused row
                // either, nothing happens.
                if (selectedItems == null || selectedItems.Count == 0)
                {
                    if (selectedItem == null)
                        return;
                    selectedItems = new List<detchiffrage> { selectedItem };
                }
                // deleterows runs synchronously up to the reload it awaits at its end, so the
                // checks, the confirmation and the deletion finish before this handler returns.
                // Its exceptions are caught inside it.
                deleterows(selectedItems);
            }
            catch (Exception ex)
            {

            }
        }


        private void mybuttonadd_Click(object sender, RoutedEventArgs e)
        {
        }

        private void mybuttonadd_GotFocus(object sender, RoutedEventArgs e)
        {
        }
        private void mybuttonadd_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void btprint1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MyDataContext = base.DataContext as Galvalia.ViewModels.chiffrageViewModel;
                // Passes this button's code to MyPrint; btprint2 and btprint3 pass "2" and "3".
                MyDataContext.MyPrint("1");
            }
            catch (Exception ex)
            { }
        }

        private void btprint2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MyDataContext = base.DataContext as Galvalia.ViewModels.chiffrageViewModel;
                MyDataContext.MyPrint("2");
            }
            catch (Exception ex)
            { }
        }

        private void btprint3_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MyDataContext = base.DataContext as Galvalia.ViewModels.chiffrageViewModel;
                MyDataContext.MyPrint("3");
            }
            catch (Exception ex)
            { }
        }

        private void btfonction1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MyDataContext = base.DataContext as Galvalia.ViewModels.chiffrageViewModel;
                // Calls Cloner on the view model with a null argument.
                MyDataContext.Cloner(null);
            }
            catch (Exception ex)
            { }
        }

        private void btfonction2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MyDataContext = base.DataContext as Galvalia.ViewModels.chiffrageViewModel;
                // Sends an email through the view model.
                MyDataContext.SendEmail();
            }
            catch (Exception ex)
            { }
        }

        private void btfonction3_Click(object sender, RoutedEventArgs e)
        {
           
        }
       

        private void buttonsave_Click(object sender, RoutedEventArgs e)
        {
            
        }

        private void linkrevision_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MyDataContext = base.DataContext as Galvalia.ViewModels.chiffrageViewModel;
                // Opens a modal revision window for the current Entity; execution waits here until
                // it closes.
                var dd = new  revisionchiffrageView(MyDataContext, MyDataContext.Entity);
                dd.ShowDialog();
            }
            catch (Exception ex) { }
        }
        /// <summary>
        /// Runs only while griddet has no columns, so column definitions written in XAML take
        /// precedence and calling it again adds nothing. It finds the first stored layout for
        /// classeeditname, creating a class record and a "Standard" layout when the class is
        /// missing, and passes that layout's id to Affectcolumns.
        /// </summary>
        private void initcolumns()
        {
            try
            {
                if (griddet.Columns == null || !griddet.Columns.Any())
                {
                    var masterview = mydbinit.GetListMasterview(classeeditname, mycontext);
                    // Stays 0 when no layout is found, for example when the class record exists
                    // but has no layouts; Affectcolumns then receives 0.
                    int masterviewid = 0;
                    if (!masterview.Any())
                    {
                        // The default is inserted only when no class record exists at all. If the
                        // class exists without any layout, nothing is created.
                        if (mycontext.masterviewclasses.AsNoTracking().Where(x => x.libelle == classeeditname).FirstOrDefault() == null)
                        {
                            try
                            {
                                // The insert goes through a separate context that is disposed
                                // after SaveChanges; any insert error is ignored and the lookup
                                // below is simply retried.
                                using (var newcontext = new departmentContext())
                                {
                                    newcontext.masterviewclasses.Add(new masterviewclasse { libelle = classeeditname, tablename = "detchiffrage", titre = "Détails Chiffrages", isvisible = true });
                                    // The default layout is named "Standard" and flagged as
                                    // standard and public under the same classename.
                                    newcontext.masterviews.Add(new() { classename = classeeditname, libelle = "Standard", standard = true, ispublic = true });
                                    newcontext.SaveChanges();
                                }
                            }
                            catch (Exception ex)
                            {
                            }
                            // The lookup is repeated through mycontext so that the new layout's id
                            // can be read back.
                            masterview = mydbinit.GetListMasterview(classeeditname, mycontext);
                            if (masterview != null && masterview.Any())
                            {
                                masterviewid = masterview.FirstOrDefault().masterviewid;
                            }
                        }
                    }
                    else
                    {
                        // When several layouts exist, the first one returned by GetListMasterview
                        // is used.
                        masterviewid = masterview.FirstOrDefault().masterviewid;
                    }
                    Affectcolumns(masterviewid, classeeditname);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Delete removes the selection the same way as btdelete. Escape and F2 are marked handled
        /// so the grid does not act on them.
        /// </summary>
        private void griddet_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Delete)
                {
                    var selectedItems = griddet.SelectedItems.Cast<detchiffrage>().ToList();
                    var selectedItem = griddet.CurrentItem as detchiffrage;
                    if (selectedItems == null || selectedItems.Count == 0)
                    {
                        if (selectedItem == null)
                            return;
                        selectedItems = new List<detchiffrage> { selectedItem };
                    }
                    e.Handled = true;
                    deleterows(selectedItems);
                }
                else if (e.Key == Key.Escape)
                {
                    e.Handled = true;
                }
                else if (e.Key == Key.F2)
                {
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
            }

        }

        /// <summary>
        /// Backing field for Columns.
        /// </summary>
        private ObservableCollection<Column> _Columns;
        /// <summary>
        /// Replaced by a new empty collection on each Affectcolumns call, which raises a change
        /// notification.
        /// </summary>
        public ObservableCollection<Column> Columns
        {
            set
            {
                this._Columns = value;
                RaisePropertyChanged("Columns");
            }
            get
            {
                try
                {
                    return this._Columns;
                }
                catch (Exception ex)
                {
                }
                return null;
            }
        }

        /// <summary>
        /// Applies the settings of the stored layout, then adds one grid column for each visible
        /// masterviewdet row in ordree order, then adds summaries and sort order and pins the first
        /// column. If GetMasterview returns null, the grid is left as it is.
        /// </summary>
        public void Affectcolumns(int viewid, string classename)
        {
            try
            {
                var masterview = mydbinit.GetMasterview(classename, viewid, mycontext);
                if (masterview != null)
                {
                    // The search panel is shown only when allowfiltermulticolumn is true.
                    griddet.View.ShowSearchPanelMode = masterview.allowfiltermulticolumn == true
                        ? DevExpress.Xpf.Grid.ShowSearchPanelMode.Always
                        : DevExpress.Xpf.Grid.ShowSearchPanelMode.Never;

                    // Position codes: 0 centers the search panel, 1 stretches it, 2 right-aligns
                    // it, and any other value left-aligns it.
                    griddet.View.SearchPanelHorizontalAlignment =
                        masterview.filtermulticolumnposition == 0 ? HorizontalAlignment.Center :
                        masterview.filtermulticolumnposition == 1 ? HorizontalAlignment.Stretch :
                        masterview.filtermulticolumnposition == 2 ? HorizontalAlignment.Right :
                        HorizontalAlignment.Left;

                    (griddet.View as DevExpress.Xpf.Grid.TableView).ShowAutoFilterRow = !masterview.hidefilterrow;
                    
                    (griddet.View as DevExpress.Xpf.Grid.TableView).ShowTotalSummary = masterview.showsummary;


                    (griddet.View as DevExpress.Xpf.Grid.TableView).AllowResizing = masterview.allowresizecolumn;
                    // Only visible columns are read, sorted by ordree. Because the rows are read
                    // with AsNoTracking, the width changes below affect only the grid, never the
                    // database.
                    List<masterviewdet> alldata = mycontext.masterviewdets.AsNoTracking()
                        .Where(x => x.masterviewid == viewid && x.visible == true)
                        .OrderBy(x => x.ordree).ToList();
                    this.Columns = new ObservableCollection<Column>();
                    foreach (var col in alldata)
                    {
                        // A missing or negative minimum width becomes 100, so the MinWidth
                        // expressions below always see a positive value.
                        if (col.minlargeur <= 0)
                            col.minlargeur = 100;
                        // coltype holds a .NET type name and picks the filter mode and editor. The
                        // width rules are the same for every type: MaxWidth is maxlargeur only
                        // when it exceeds the minimum. For example, min 120 and max 80 give
                        // MaxWidth 120, while max 200 gives 200. All columns take an equal star
                        // share of 100, kept within those limits.
                        if (col.coltype == "System.Int64")
                        {
                            griddet.Columns.Add(new DevExpress.Xpf.Grid.GridColumn
                            {

                                FieldName = col.libelle,
                                Header = col.caption,
                                AutoFilterCriteria = DevExpress.Data.Filtering.Helpers.ClauseType.Equals,
                                ColumnFilterMode = DevExpress.Xpf.Grid.ColumnFilterMode.DisplayText,
                                MinWidth = col.minlargeur > 0 ? col.minlargeur : 100,
                                MaxWidth = col.maxlargeur > col.minlargeur ? col.maxlargeur : col.minlargeur,
                                Width = new DevExpress.Xpf.Grid.GridColumnWidth(100, DevExpress.Xpf.Grid.GridColumnUnitType.Star),
                                ShowCriteriaInAutoFilterRow = true,
                                AllowConditionalFormattingMenu = true,
                                EditSettings = new DevExpress.Xpf.Editors.Settings.TextEditSettings
                                {
                                    HorizontalContentAlignment = DevExpress.Xpf.Editors.Settings.EditSettingsHorizontalAlignment.Default
                                }
                            });
                        }
                        else if (col.coltype == "System.Decimal")
                        {
                            // Decimal columns filter by value and edit with a spinner. Without a
                            // displayformat they show three decimals with space-separated
                            // thousands, for example 1234.5 shows as "1 234.500".
                            griddet.Columns.Add(new DevExpress.Xpf.Grid.GridColumn
                            {

                                FieldName = col.libelle,
                                Header = col.caption,
                                AutoFilterCriteria = DevExpress.Data.Filtering.Helpers.ClauseType.Equals,
                                ColumnFilterMode = DevExpress.Xpf.Grid.ColumnFilterMode.Value,
                                MinWidth = col.minlargeur > 0 ? col.minlargeur : 100,
                                MaxWidth = col.maxlargeur > col.minlargeur ? col.maxlargeur : col.minlargeur,
                                Width = new DevExpress.Xpf.Grid.GridColumnWidth(100, DevExpress.Xpf.Grid.GridColumnUnitType.Star),
                                ShowCriteriaInAutoFilterRow = true,
                                AllowConditionalFormattingMenu = true,
                                EditSettings = new DevExpress.Xpf.Editors.Settings.SpinEditSettings
                                {
                                    DisplayFormat =  !string.IsNullOrEmpty(  col.displayformat )? col.displayformat : "{0:### ### ##0.000}",
                                }
                            });
                        }
                        else if (col.coltype == "System.Boolean")
                        {
                            // Boolean columns use a two-state checkbox in which null shows as
                            // unchecked.
                            griddet.Columns.Add(new DevExpress.Xpf.Grid.GridColumn
                            {
                                FieldName = col.libelle,
                                Header = col.caption,
                                AutoFilterCriteria = DevExpress.Data.Filtering.Helpers.ClauseType.Equals,
                                MinWidth = col.minlargeur > 0 ? col.minlargeur : 100,
                                MaxWidth = col.maxlargeur > col.minlargeur ? col.maxlargeur : col.minlargeur,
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
                        else if (col.coltype == "System.DateTime")
                        {
                            // Date columns default to a day/month/year display when no
                            // displayformat is stored.
                            griddet.Columns.Add(new DevExpress.Xpf.Grid.GridColumn
                            {
                                FieldName = col.libelle,
                                Header = col.caption,
                                ColumnFilterMode = DevExpress.Xpf.Grid.ColumnFilterMode.DisplayText,
                                MinWidth = col.minlargeur > 0 ? col.minlargeur : 100,
                                MaxWidth = col.maxlargeur > col.minlargeur ? col.maxlargeur : col.minlargeur,
                                Width = new DevExpress.Xpf.Grid.GridColumnWidth(100, DevExpress.Xpf.Grid.GridColumnUnitType.Star),
                                ShowCriteriaInAutoFilterRow = true,
                                AllowConditionalFormattingMenu = true,
                                EditSettings = new DevExpress.Xpf.Editors.Settings.DateEditSettings
                                {
                                    DisplayFormat = !string.IsNullOrEmpty(col.displayformat) ? col.displayformat : "dd/MM/yyyy",

                                }

                            });
                        }
                        else
                        {
                            // Any other coltype becomes a text column whose auto-filter matches
                            // values that start with the typed text.
                            griddet.Columns.Add(new DevExpress.Xpf.Grid.GridColumn
                            {
                                FieldName = col.libelle,
                                Header = col.caption,
                                AutoFilterCriteria = DevExpress.Data.Filtering.Helpers.ClauseType.BeginsWith,
                                ColumnFilterMode = DevExpress.Xpf.Grid.ColumnFilterMode.DisplayText,
                                MinWidth = col.minlargeur > 0 ? col.minlargeur : 100,
                                MaxWidth = col.maxlargeur > col.minlargeur ? col.maxlargeur : col.minlargeur,
                                Width = new DevExpress.Xpf.Grid.GridColumnWidth(100, DevExpress.Xpf.Grid.GridColumnUnitType.Star),
                                ShowCriteriaInAutoFilterRow = true,
                                AllowConditionalFormattingMenu = true,
                                EditSettings = new DevExpress.Xpf.Editors.Settings.TextEditSettings
                                {
                                    MaxWidth = col.maxlargeur > col.minlargeur ? col.maxlargeur : col.minlargeur,
                                    HorizontalContentAlignment = DevExpress.Xpf.Editors.Settings.EditSettingsHorizontalAlignment.Default
                                }
                            });
                        }
                    }
                    // Refreshes the grid so it picks up the newly added columns.
                    griddet.RefreshData();

                    // Adds a row count on the first column that is not a total, and a sum for each
                    // column flagged istotal. For example, with columns A (not total), B (total)
                    // and C (total), the summary row shows the count under A and the sums under B
                    // and C.
                    if (masterview.showsummary)
                    {
                        var alldata3 = (from x in alldata
                                        where x.istotal == false
                                        select x).FirstOrDefault();
                        if (alldata3 != null)
                        {
                            griddet.TotalSummary.Add(new DevExpress.Xpf.Grid.GridSummaryItem
                            {
                                SummaryType = DevExpress.Data.SummaryItemType.Count,
                                FieldName = alldata3.libelle,
                                DisplayFormat = "{0}"
                            });
                        }
                        var alldata2 = (from x in alldata
                                        where x.istotal == true
                                        select x).ToList();
                        foreach (var col in alldata2)
                        {
                            griddet.TotalSummary.Add(new DevExpress.Xpf.Grid.GridSummaryItem
                            {
                                SummaryType = DevExpress.Data.SummaryItemType.Sum,
                                FieldName = col.libelle,
                                DisplayFormat = !string.IsNullOrEmpty(col.displayformat) ? col.displayformat : "{0:### ### ##0.000}"
                            });
                        }
                    }
                    // Sort levels are taken from masterviewtrie in ordree order. A tritype of
                    // exactly "Ascending" sorts ascending; any other value sorts descending.
                    if (masterview.allowSorting)
                    {
                        var mastertries = masterview.masterviewtrie;
                        if (mastertries != null)
                        {
                            // Earlier sorting is cleared first, so that only the stored levels
                            // apply.
                            griddet.ClearSorting();
                            foreach (var tri in mastertries.OrderBy(x => x.ordree))
                            {
                                var sortInfo = new DevExpress.Xpf.Grid.GridSortInfo(tri.libelle, tri.tritype == "Ascending" ? System.ComponentModel.ListSortDirection.Ascending : System.ComponentModel.ListSortDirection.Descending);
                                griddet.SortInfo.Add(sortInfo);
                            }
                        }
                    }
                    // The first column is pinned to the left so it stays visible during horizontal
                    // scrolling; with no columns this step is skipped.
                    if (griddet.Columns.Count > 0)
                    {
                        griddet.Columns[0].Fixed = DevExpress.Xpf.Grid.FixedStyle.Left;
                    }


                }
            }
            catch (Exception ex)
            {
            }
        }
    }
}
