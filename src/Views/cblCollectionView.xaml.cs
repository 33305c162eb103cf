/*
 * Code-behind for a collection view built around a DevExpress grid. Three print buttons pass a
 * mode code to the view model held in DataContext. An export button opens an export window listing
 * the grid's visible columns. The grid's unload handler detaches its rows. The gridControl field
 * is shared by the unload and export handlers: while it is null, export passes null to the window
 * as its final grid.
 */
using DevExpress.Xpf.Core;
using Galvalia.ViewModels;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour cblCollectionView.xaml
    /// </summary>
    public partial class cblCollectionView : UserControl
    {
        public cblCollectionView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                // A failure while loading the XAML is shown in a message box rather than thrown,
                // so construction still returns a control, possibly only partly built.
                _ = DXMessageBox.Show(ex.Message);
            }
        }
        public string Title { get; set; }

        private void prodprintGrid_SelectionChanged(object sender, Syncfusion.UI.Xaml.Grid.GridSelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Detaching ItemsSource and dropping the field when the grid unloads releases the bound
        /// rows; both are restored when the grid is loaded again.
        /// </summary>
        private void gridControl_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // This runs first, while sender is still the live grid, so the callback can later
                // write that grid back into the gridControl field.
                Util.RestoreOnNextLoad((DevExpress.Xpf.Grid.GridControl)sender, g => gridControl = g);
                ((DevExpress.Xpf.Grid.GridControl)sender).ItemsSource = null;
                gridControl = null;
            }
            catch (Exception)
            {
            }
        }
        private void TableView_CustomCellAppearance(object sender, DevExpress.Xpf.Grid.CustomCellAppearanceEventArgs e)
        {
            // The conditional-formatting value becomes the final appearance, and marking the event
            // handled stops the default appearance from replacing it.
            e.Result = e.ConditionalValue;
            e.Handled = true;
        }

        private void btprint1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The pattern match both tests and binds, so a null DataContext or one of another
                // type makes the click do nothing.
                if (!(DataContext is cblCollectionViewModel vm)) return;
                vm.Print("1");
            }
            catch (Exception)
            {
            }
        }

        private void btprint2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!(DataContext is cblCollectionViewModel vm)) return;
                vm.Print("2");
            }
            catch (Exception)
            {
            }
        }

        private void btprint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!(DataContext is cblCollectionViewModel vm)) return;
                // This button sends "0", and the other two send "1" and "2"; what each code means
                // is decided inside Print.
                vm.Print("0");
            }
            catch (Exception)
            {
            }
        }

        private void btexport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                exportinfo win = new exportinfo("listecbl");
                DevExpress.Xpf.Grid.GridControl gridusualcontrol = gridControl;
                System.Collections.Generic.IList<DevExpress.Xpf.Grid.GridColumn> columns = TableView.VisibleColumns;
                List<exportdata> sources = new List<exportdata>();
                // Only visible columns are offered, in the order TableView reports them. A column
                // whose Header is null throws here, and the message box shows that error.
                foreach(DevExpress.Xpf.Grid.GridColumn col in columns)
                {
                    sources.Add(new exportdata() { colonne = col.FieldName, libelle = col.Header.ToString() });
                }
                win.gridControl2.ItemsSource = sources;
                // The window receives the grid control itself rather than a copy of its rows.
                win.gridcontrolfinal = gridusualcontrol;
                win.Show();
            }
            catch (Exception ex)
            {
                _ = DXMessageBox.Show(ex.Message);
            }
        }
    }
}
