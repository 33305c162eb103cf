/*
 * Code-behind for a view with two Syncfusion grids and two DevExpress lookups. prodprintGrid2
 * holds MyDocumentInfo items and prodprintGrid holds MyDocumentInfodet items. A header checkbox
 * for each grid selects or clears every row and copies that state onto each item's selection flag;
 * after selecting all, it passes the grid to the journalreglementViewModel taken from the
 * DataContext. Row selection changes copy the grid's selected state for the current row onto that
 * row's data item. Choosing a value in lookclt or lookfrs asks the view model to load documents
 * for that id.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using Syncfusion.Data;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.UI.Xaml.Grid.Helpers;
using Syncfusion.UI.Xaml.ScrollAxis;
using Syncfusion.Windows.Controls.Input;
using Syncfusion.Windows.Tools.Controls;
using Galvalia.ViewModels;
using Galvalia.Model;
using DevExpress.Xpf.Editors.Settings;

namespace Galvalia.Views
{
    public partial class journalreglementView : UserControl
    {
        public journalreglementView()
        {
            try
            {
                // InitializeComponent creates the grid and lookup fields, so it has to run before
                // the lines below touch prodprintGrid or prodprintGrid2.
                InitializeComponent();
                // The grid's search is handled by a SearchHelperExt built over the same grid.
                prodprintGrid.SearchHelper = new SearchHelperExt(prodprintGrid);
                prodprintGrid2.SelectionChanging += ProdprintGrid2_SelectionChanging;
                prodprintGrid2.QueryUnboundColumnValue += ProdprintGrid2_QueryUnboundColumnValue;
            }
            catch (Exception ex) { DXMessageBox.Show(ex.Message); }
        }
        private void ProdprintGrid2_QueryUnboundColumnValue(object sender, GridUnboundColumnEventsArgs e)
        {
        }

        private void ProdprintGrid2_SelectionChanging(object sender, GridSelectionChangingEventArgs e)
        {

        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
        }

        private void GridCheckBoxSelectorColumn_Changed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Select-all for prodprintGrid2 selects every grid row, then sets isSelected on each item
        /// in the source collection, and only then notifies the view model.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // The cast gives null unless the DataContext is a journalreglementViewModel, and
                // the call to onSelection2Changed then throws into the catch.
                journalreglementViewModel viewmodel = this.DataContext as journalreglementViewModel;

                prodprintGrid2.SelectAll(true);
                // ItemsSource has to be an ObservableCollection<MyDocumentInfo>; with any other
                // type the cast is null, the loop throws, and the view model is never notified.
                foreach (var item in prodprintGrid2.ItemsSource as ObservableCollection<MyDocumentInfo>)
                {
                    if (item.isSelected == false)
                    item.isSelected = true;
                }
                // This runs after both the grid and the item flags are updated, so anything it
                // reads from either already reflects the select-all.
                viewmodel.onSelection2Changed(prodprintGrid2);
            }
            catch (Exception exp)
            {

            }
        }

        /// <summary>
        /// Clear-all for prodprintGrid2 empties the grid selection and resets isSelected on every
        /// item; unlike the checked handler, it does not call the view model.
        /// </summary>
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {

                prodprintGrid2.ClearSelections(false);
                foreach (var item in prodprintGrid2.ItemsSource as ObservableCollection<MyDocumentInfo>)
                {
                    item.isSelected = false;
                }
            }
            catch (Exception exp)
            {

            }
        }

        /// <summary>
        /// Keeps isSelected in step with the grid, using the row of the current cell rather than
        /// the rows listed in the event arguments.
        /// </summary>
        private void prodprintGrid2_SelectionChanged(object sender, GridSelectionChangedEventArgs e)
        {
            try
            {

                RowColumnIndex rowcolumnindex = prodprintGrid2.SelectionController.CurrentCellManager.CurrentRowColumnIndex;
                NodeEntry node = SelectionHelper.GetNodeEntry(prodprintGrid2, rowcolumnindex.RowIndex);
                // Group captions, summaries and other nodes that are not records stop the handler
                // here.
                if (node.IsRecords == false) return;
                RecordEntry recordUnderMouse = node as RecordEntry;
                // The visible data row (DefaultRow) whose data is the same object as the record
                // supplies the grid's own selected state.
                var rowSet = GridHelper.GetRowGenerator(prodprintGrid2).Items.FirstOrDefault(row => row.RowType == RowType.DefaultRow &&
                                                                                                 (row.RowData as MyDocumentInfo) ==
                                                                                                 (recordUnderMouse.Data as MyDocumentInfo));
                // rowSet is null when no generated row holds this record; the resulting exception
                // is caught and no flag changes.
                bool isselectedrow = rowSet.IsSelectedRow;
                (rowSet.RowData as MyDocumentInfo).isSelected = isselectedrow;
            }
            catch (Exception exp)
            {

            }
        }

        /// <summary>
        /// Looks up the current row of prodprintGrid2, finds a generated row that is not a
        /// DefaultRow and whose data is the same MyDocumentInfodet, and copies its selected state
        /// to IsSelected.
        /// </summary>
        private void prodprintGrid_SelectionChanged(object sender, GridSelectionChangedEventArgs e)
        {
            try
            {

                RowColumnIndex rowcolumnindex = prodprintGrid2.SelectionController.CurrentCellManager.CurrentRowColumnIndex;
                NodeEntry node = SelectionHelper.GetNodeEntry(prodprintGrid2, rowcolumnindex.RowIndex);
                if (node.IsRecords == false) return;
                RecordEntry recordUnderMouse = node as RecordEntry;
                var rowSet = GridHelper.GetRowGenerator(prodprintGrid2).Items.FirstOrDefault(row => row.RowType != RowType.DefaultRow &&
                                                                                                 (row.RowData as MyDocumentInfodet) ==
                                                                                                 (recordUnderMouse.Data as MyDocumentInfodet));
                bool isselectedrow = rowSet.IsSelectedRow;
                (rowSet.RowData as MyDocumentInfodet).IsSelected = isselectedrow;
            }
            catch (Exception exp)
            {

            }
        }

        private void prodprintGrid2_CurrentCellActivated(object sender, CurrentCellActivatedEventArgs e)
        {

        }

        private void prodprintGrid2_CurrentCellDropDownSelectionChanged(object sender, CurrentCellDropDownSelectionChangedEventArgs e)
        {

        }

        private void CheckBox_Checked_1(object sender, RoutedEventArgs e)
        {

        }

        private void CheckBox_Unchecked_1(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Select-all for prodprintGrid follows the same steps as the prodprintGrid2 version, using
        /// MyDocumentInfodet, IsSelected and onSelectionChanged.
        /// </summary>
        private void CheckBox_Checked_2(object sender, RoutedEventArgs e)
        {
            try
            {
                journalreglementViewModel viewmodel = this.DataContext as journalreglementViewModel;

                prodprintGrid.SelectAll(true);
                foreach (var item in prodprintGrid.ItemsSource as ObservableCollection<MyDocumentInfodet>)
                {
                    if (item.IsSelected == false)
                        item.IsSelected = true;
                }
                viewmodel.onSelectionChanged(prodprintGrid);
            }
            catch (Exception exp)
            {

            }
        }

        /// <summary>
        /// Clear-all for prodprintGrid empties the selection and resets every item's IsSelected,
        /// without notifying the view model.
        /// </summary>
        private void CheckBox_Unchecked_2(object sender, RoutedEventArgs e)
        {
            try
            {

                prodprintGrid.ClearSelections(false);
                foreach (var item in prodprintGrid.ItemsSource as ObservableCollection<MyDocumentInfodet>)
                {
                    item.IsSelected = false;
                }
            }
            catch (Exception exp)
            {

            }
        }

        private void LookUpEdit_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                // A null or "0" value means nothing is chosen, so no documents are requested.
                if (lookfrs.EditValue == null || lookfrs.EditValue.ToString() == "0") return;
                var ttmodel = (base.DataContext as journalreglementViewModel);
                // The supplier id goes in the second argument and 0 in the first; for example, an
                // EditValue of 12 calls afficherdocument(0, 12). The (long) unboxing needs
                // EditValue to hold a boxed long, and any other boxed type throws
                // InvalidCastException into the catch.
                ttmodel.afficherdocument(0, (long)lookfrs.EditValue);
            }
            catch (Exception exp)
            {

            }
        }

        private void lookclt_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                if (lookclt.EditValue == null || lookclt.EditValue.ToString() == "0") return;
                var ttmodel = (base.DataContext as journalreglementViewModel);
                // This mirrors the lookfrs handler with the arguments swapped; for example, an
                // EditValue of 7 calls afficherdocument(7, 0).
                ttmodel.afficherdocument((long)lookclt.EditValue ,0);
            }
            catch (Exception exp)
            {

            }
        }

        private void prodprintGrid_SelectionChanged_1(object sender, GridSelectionChangedEventArgs e)
        {

        }
    }
}
