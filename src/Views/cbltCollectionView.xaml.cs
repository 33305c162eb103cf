/*
 * Code-behind for a grid of cblt records whose data comes from a cbltCollectionViewModel set as
 * DataContext. The three print buttons pass "0", "1" or "2" to its Print method, and do nothing
 * when the DataContext is of another type. Export hands gridControl to mydbinit.exportgridtoxls
 * under the name "listecblt". Unloading the grid detaches its items.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Syncfusion.XlsIO;
using System.Windows.Media.Effects;
using Microsoft.Win32;
using System.Management;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.Data;
using DevExpress.Xpf.Editors;
using System.Printing;
using Microsoft.EntityFrameworkCore;
using System.Windows.Shell;
using System.Data.Common;
using System.Windows.Interop;
using Galvalia.Model;
using Galvalia.ViewModels;
using System.Security.AccessControl;
using DevExpress.Xpf.Core;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour cbltCollectionView.xaml
    /// </summary>
    public partial class cbltCollectionView : UserControl
    {
        public cbltCollectionView() : base()
        {
            try { InitializeComponent(); }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        public string Title { get; set; }
        private void prodprintGrid_SelectionChanged(object sender, GridSelectionChangedEventArgs e)
        {
            try
            {
            }
            catch (Exception)
            { }

        }
        /// <summary>
        /// Detaches the grid from its data and clears the field when the control unloads.
        /// </summary>
        private void gridControl_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                (sender as DevExpress.Xpf.Grid.GridControl).ItemsSource = null;
                gridControl = null;
            }
            catch (Exception)
            { }

        }
        /// <summary>
        /// Uses the value computed by the grid's conditional formatting as the final cell
        /// appearance.
        /// </summary>
        private void TableView_CustomCellAppearance(object sender, DevExpress.Xpf.Grid.CustomCellAppearanceEventArgs e)
        {
            e.Result = e.ConditionalValue;
            e.Handled = true;
        }
        /// <summary>
        /// Passes "1" as the print mode; "2" and "0" are passed by the two handlers below.
        /// </summary>
        private void btprint1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var myvm = this.DataContext as cbltCollectionViewModel;
                if (myvm == null) return;
                myvm.Print("1");
            }
            catch (Exception ex)
            {

            }
        }

        private void btprint2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var myvm = this.DataContext as cbltCollectionViewModel;
                if (myvm == null) return;
                myvm.Print("2");
            }
            catch (Exception ex)
            {

            }
        }

        private void btprint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var myvm = this.DataContext as cbltCollectionViewModel;
                if (myvm == null) return;
                myvm.Print("0");
            }
            catch (Exception ex)
            {

            }
        }

        private void btexport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The grid and the name "listecblt" go to the shared export helper; any error is
                // shown in a message box.
                mydbinit.exportgridtoxls(gridControl, "listecblt");
              
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(ex.Message);
            }
        }
    }
}
