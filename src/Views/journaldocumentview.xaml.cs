/*
 * Drives two Syncfusion grids: prodprintGrid2 shows documents as MyDocumentInfo rows and
 * prodprintGrid shows their lines as MyDocumentInfodet rows. Selecting documents passes them to
 * journaldocumentViewModel.gridSelectionChanged. Line selection is copied into each line's
 * IsSelected flag, which the select-all and clear checkboxes also set directly. The two lookups
 * and the button reload documents through afficherdocument. Most handlers catch and discard every
 * exception, so a failed step stops silently, and the converters below serve pie-chart adornment
 * bindings one way only.
 */
using DevExpress.Xpf.Core;
using Galvalia.Model;
using Galvalia.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Galvalia.Views
{
    public partial class journaldocumentView : UserControl
    {
        public journaldocumentView()
        {
            try
            {
                InitializeComponent();
                prodprintGrid.SearchHelper = new SearchHelperExt(prodprintGrid);

                prodprintGrid2.SelectionChanging+=ProdprintGrid2_SelectionChanging;
                prodprintGrid2.QueryUnboundColumnValue += ProdprintGrid2_QueryUnboundColumnValue;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        private void ProdprintGrid2_QueryUnboundColumnValue(object sender, Syncfusion.UI.Xaml.Grid.GridUnboundColumnEventsArgs e)
        {
           
        }

        private void ProdprintGrid2_SelectionChanging(object sender, Syncfusion.UI.Xaml.Grid.GridSelectionChangingEventArgs e)
        {
            
        }

        /// <summary>
        /// Reloads with afficherdocument's default arguments; the ?. makes the click do nothing
        /// when DataContext is not a journaldocumentViewModel.
        /// </summary>
        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            (DataContext as journaldocumentViewModel)?.afficherdocument();
        }

        private void GridCheckBoxSelectorColumn_Changed(object sender, EventArgs e)
        {
            
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                var context = this.DataContext as journaldocumentViewModel;
                // SelectAll selects the records of the document grid. The cast below needs
                // ItemsSource to be an ObservableCollection<MyDocumentInfo>, otherwise foreach
                // meets null and the exception is swallowed after the selection has already
                // changed.
                this.prodprintGrid2.SelectAll(true);
                foreach (var item in prodprintGrid2.ItemsSource as ObservableCollection<MyDocumentInfo>)
                {

                }
            }
            catch (Exception )
            {
               
            }
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.prodprintGrid2.ClearSelections(false);
                foreach (var item in prodprintGrid2.ItemsSource as ObservableCollection<MyDocumentInfo>)
                {
                   
                }
            }
            catch (Exception)
            {

            }
        }

        private void prodprintGrid2_SelectionChanged(object sender, Syncfusion.UI.Xaml.Grid.GridSelectionChangedEventArgs e)
        {
            try
            {
                // The selected documents' lines fill the lines grid (itemDocumentInfodet).
                (DataContext as journaldocumentViewModel)?.gridSelectionChanged(prodprintGrid2.SelectedItems);
                // The current cell's row index is turned into a node; group or summary nodes fail
                // IsRecords and end the handler after the view model has already received the
                // selection.
                var info = prodprintGrid2.SelectionController.CurrentCellManager.CurrentRowColumnIndex;
                var node = Syncfusion.UI.Xaml.Grid.Helpers.SelectionHelper.GetNodeEntry(prodprintGrid2, info.RowIndex);
                if (!node.IsRecords) return;

                var recordUnderMouse = node as Syncfusion.Data.RecordEntry;

                var g = Syncfusion.UI.Xaml.Grid.Helpers.GridHelper.GetRowGenerator(prodprintGrid2).Items.FirstOrDefault((row) =>
                {
                    return row.RowType != Syncfusion.UI.Xaml.Grid.RowType.TopHeaderRow && ((row.RowData as MyDocumentInfo) == (recordUnderMouse.Data as MyDocumentInfo));
                });
               
                bool isselected = g.IsSelectedRow;
                
            }
            catch (Exception)
            {
                
            }

        }

        private void prodprintGrid_SelectionChanged(object sender, Syncfusion.UI.Xaml.Grid.GridSelectionChangedEventArgs e)
        {
            try
            {
                // Only the current row is synchronised: its index is resolved to a record node,
                // and non-record nodes return early.
                var info = prodprintGrid.SelectionController.CurrentCellManager.CurrentRowColumnIndex;
                var node = Syncfusion.UI.Xaml.Grid.Helpers.SelectionHelper.GetNodeEntry(prodprintGrid, info.RowIndex);
                if (!node.IsRecords) return;

                var recordUnderMouse = node as Syncfusion.Data.RecordEntry;

                // FirstOrDefault returns null when no generated row holds the record, and the
                // resulting exception is swallowed without changing any flag; the top header row
                // is skipped because its RowData is not a line.
                var g = Syncfusion.UI.Xaml.Grid.Helpers.GridHelper.GetRowGenerator(prodprintGrid).Items.FirstOrDefault((row) =>
                {
                    return row.RowType != Syncfusion.UI.Xaml.Grid.RowType.TopHeaderRow && ((row.RowData as MyDocumentInfodet) == (recordUnderMouse.Data as MyDocumentInfodet));
                });

                // The flag copies the row's state: a deselected current row sets IsSelected to
                // false, a selected one to true.
                bool isselected = g.IsSelectedRow;
                (g.RowData as MyDocumentInfodet).IsSelected = isselected;
            }
            catch (Exception)
            {

            }
        }

        private void prodprintGrid2_CurrentCellActivated(object sender, Syncfusion.UI.Xaml.Grid.CurrentCellActivatedEventArgs e)
        {
            
        }

        private void prodprintGrid2_CurrentCellDropDownSelectionChanged(object sender, Syncfusion.UI.Xaml.Grid.CurrentCellDropDownSelectionChangedEventArgs e)
        {
            
        }

        private void CheckBox_Checked_1(object sender, RoutedEventArgs e)
        {
           
        }

        private void CheckBox_Unchecked_1(object sender, RoutedEventArgs e)
        {
         
        }

       

       

        private void CheckBox_Checked_2(object sender, RoutedEventArgs e)
        {
            try
            {
                // DataContext is read as clonageViewModel here, not journaldocumentViewModel;
                // onSelectionChanged is reached only after every line has been selected and
                // flagged, so those changes remain even if that call throws.
                var context = this.DataContext as clonageViewModel;
                this.prodprintGrid.SelectAll(true);
                foreach (var item in prodprintGrid.ItemsSource as ObservableCollection<MyDocumentInfodet>)
                {
                    if (item.IsSelected == false)
                    {
                        item.IsSelected = true;
                    }
                }

                context.onSelectionChanged(prodprintGrid);
            }
            catch (Exception )
            {

            }
        }

        private void CheckBox_Unchecked_2(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clearing resets the grid selection and every line's IsSelected, but unlike
                // CheckBox_Checked_2 it makes no view-model call.
                this.prodprintGrid.ClearSelections(false);
                foreach (var item in prodprintGrid.ItemsSource as ObservableCollection<MyDocumentInfodet>)
                {
                    item.IsSelected = false;
                }
            }
            catch (Exception)
            {

            }
        }

        private void LookUpEdit_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                // A null or "0" value means nothing is chosen, so the list is not reloaded.
                if (lookfrs.EditValue == null || lookfrs.EditValue.ToString()=="0")
                {
                    return;
                }
                var context = this.DataContext as journaldocumentViewModel;
                // EditValue must box a long, since another numeric type makes the unboxing cast
                // throw and the exception is swallowed. The chosen id goes in the second argument
                // with zero in the first, the mirror of lookclt_EditValueChanged.
                context.afficherdocument(0, (long)lookfrs.EditValue);
            }
            catch (Exception)
            {
               
            }
        }

        private void lookclt_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                if (lookclt.EditValue == null || lookclt.EditValue.ToString() == "0")
                {
                    return;
                }
                var context = this.DataContext as journaldocumentViewModel;
                // Same guard and cast as the other lookup, but the id goes in the first argument
                // with zero in the second.
                context.afficherdocument((long)lookclt.EditValue, 0);
            }
            catch (Exception)
            {

            }
        }
    }

    /// <summary>
    /// Colours each pie label like its segment: the adornment's position in its series picks the
    /// brush at the same index of the metro palette, so the third adornment (index 2) gets the
    /// third brush.
    /// </summary>
    public class ColorConverter2 : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                var adornment = value as Syncfusion.UI.Xaml.Charts.ChartPieAdornment;
                int index = adornment.Series.Adornments.IndexOf(adornment);
                return adornment.Series.ColorModel.GetMetroBrushes()[index];
            }
            // A null value is returned unchanged; any other value that is not an adornment makes
            // the cast yield null and Convert throw.
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Returns the same constant text for every adornment; a null or non-adornment value throws at
    /// the IndexOf line because the cast result is dereferenced.
    /// </summary>
    public class TextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var adornment = value as Syncfusion.UI.Xaml.Charts.ChartPieAdornment;
            adornment.Series.Adornments.IndexOf(adornment);
            return "Tesssssssssssss";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Passes the bound value through unchanged and, like the other converters, refuses conversion
    /// back.
    /// </summary>
    public class LabelConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
