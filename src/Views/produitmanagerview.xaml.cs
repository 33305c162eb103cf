/*
 * Code-behind for the product price grid. The constructor installs a custom search helper and puts
 * the title-based stacked header renderer in place of the grid's own, and shows any startup error
 * in a message box. A record property-change handler refreshes one row's background binding when
 * that record's Tarif1 value changes, without rebuilding the row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Syncfusion.UI.Xaml.Grid;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Syncfusion.Data;
using Syncfusion.UI.Xaml.Grid.Helpers;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using Syncfusion.UI.Xaml.Grid.Cells;

namespace Galvalia.Views
{
    public partial class produitmanagerView : UserControl
    {

        public produitmanagerView()
        {
            try
            {
                InitializeComponent();
          
                this.prodprintGrid.SearchHelper = new SearchHelperExt(this.prodprintGrid);
                // The renderer registered under the "StackedHeader" key is removed first, so the
                // key is free when the custom renderer is added under the same name.
                this.prodprintGrid.CellRenderers.Remove("StackedHeader");
                this.prodprintGrid.CellRenderers.Add("StackedHeader", new GridStackedHeaderCellRendererExt());

     
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message );
            }
        }

        void View_RecordPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            /*
             * when the record properties are changed, the row background binding is refreshed.
             */
            try
            {
                if (e.PropertyName == "Tarif1")
                {
                    // The row is found among the grid's generated rows by matching its data object
                    // to the sender. Header rows (RowIndex -1) and non-data row types are skipped,
                    // and a record with no generated row is left alone.
                    var myrow = this.prodprintGrid.GetRowGenerator().Items.FirstOrDefault(row => row.RowIndex != -1 && (row.RowData == sender) && row.RowType == RowType.DefaultRow);
                    if (myrow != null) {
                        // UpdateTarget re-reads the binding source for the row element's
                        // Background, so the colour is evaluated again in place.
                        BindingOperations.GetBindingExpression(((IElement)myrow).Element, BackgroundProperty).UpdateTarget();
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }



        private void ProdprintGrid_ItemsSourceChanged(object sender, Syncfusion.UI.Xaml.Grid.GridItemsSourceChangedEventArgs e)
        {

        }

        private void PART_Clear_Click(object sender, System.Windows.RoutedEventArgs e)
        {

        }
        private void buttonUP_Click(object sender, RoutedEventArgs e)
        {

        }

        private void buttondown_Click(object sender, RoutedEventArgs e)
        {

        }

        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {

        }
    }
}
