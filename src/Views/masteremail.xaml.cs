/*
 * Code-behind for a window that lists documents in a Syncfusion grid and keeps each row's
 * MyDocumentInfo.isSelected flag in step with the grid's row selection. A header checkbox selects
 * or clears every row and sets or clears the matching flags. A DevExpress lookup passes its chosen
 * id to masteremailViewModel.afficherdocument to load documents. Each handler catches and discards
 * any exception.
 */
using Galvalia.ViewModels;
using Syncfusion.Data;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.UI.Xaml.Grid.Helpers;
using Syncfusion.UI.Xaml.ScrollAxis;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour masteremail.xaml
    /// </summary>
    public partial class masteremail : Window
    {
        public masteremail()
        {
            
            InitializeComponent();
        }

        /// <summary>
        /// Closes the window from its close button.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }


        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, so other buttons are ignored here.
            if (e.ChangedButton == MouseButton.Left && e.ButtonState == MouseButtonState.Pressed)
                DragMove();
        }


        /// <summary>
        /// Grid selection changes first, then every item whose flag is not already true is set to
        /// true. If ItemsSource is not an ObservableCollection&lt;MyDocumentInfo&gt;, items is null
        /// and the loop's exception is caught, so the rows stay selected but no flags change.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                var VM = DataContext;
                prodprintGrid2.SelectAll(true);

                var items = prodprintGrid2.ItemsSource as ObservableCollection<MyDocumentInfo>;
                foreach (MyDocumentInfo i in items)
                {
                    if (i.isSelected != true)
                    {
                        i.isSelected = true;
                    }
                }
            }
            catch(Exception ex)
            {

            }
            
        }
        /// <summary>
        /// Mirrors CheckBox_Checked: the grid selection is cleared, then every item's flag is set
        /// to false.
        /// </summary>
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                prodprintGrid2.ClearSelections(false);
                var items = prodprintGrid2.ItemsSource as ObservableCollection<MyDocumentInfo>;
                foreach (MyDocumentInfo i in items)
                {
                    i.isSelected = false;
                }
            }
            catch(Exception ex)
            {

            } 
        }

        /// <summary>
        /// Reads the row of the current cell rather than the rows listed in e, so only that one
        /// record's flag is updated per event.
        /// </summary>
        private void prodprintGrid2_SelectionChanged(object sender, GridSelectionChangedEventArgs e)
        {
            try
            {
                RowColumnIndex rowCol = this.prodprintGrid2.SelectionController.CurrentCellManager.CurrentRowColumnIndex;
            NodeEntry nodeEntry = SelectionHelper.GetNodeEntry(prodprintGrid2, rowCol.RowIndex);
            // Non-record entries, such as group captions, have no MyDocumentInfo and are skipped.
            if (!nodeEntry.IsRecords) return;

            RecordEntry recordUnderMouse = nodeEntry as RecordEntry;
            // Finds the generated data row whose item is the record under the current cell,
            // compared with ==, and copies that row's selected state into the item's flag.
            DataRowBase dataRow = GridHelper.GetRowGenerator(prodprintGrid2)
                .Items.FirstOrDefault(row => row.RowType == RowType.DefaultRow && (row.RowData as MyDocumentInfo) == (recordUnderMouse.Data as MyDocumentInfo));
            bool isSelected = dataRow.IsSelectedRow;

                (dataRow.RowData as MyDocumentInfo).isSelected = isSelected;
            }
            catch (Exception ex)
            {

            }
        }
        #region LOOKUP
        /// <summary>
        /// A null value or a value that prints as "0" loads id 0. Any other value is unboxed as
        /// long, so it must be a boxed long, or the cast throws and is caught.
        /// </summary>
        private void lookclt_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                if (lookclt.EditValue==null || lookclt.EditValue.ToString()=="0")
                {
                    (DataContext as masteremailViewModel).afficherdocument(0);

                }
                else
                {
                    (DataContext as masteremailViewModel).afficherdocument((long)lookclt.EditValue);

                }
            }
            catch (Exception ex)
            {

            }
        }
        #endregion

        private void prodprintGrid2_CurrentCellDropDownSelectionChanged(object sender, CurrentCellDropDownSelectionChangedEventArgs e)
        {

        }

        private void prodprintGrid2_CurrentCellActivated(object sender, CurrentCellActivatedEventArgs e)
        {

        }

    }
}
