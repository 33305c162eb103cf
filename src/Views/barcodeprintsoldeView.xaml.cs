/*
 * Gives a grid window a row count and formatting rules. After the XAML loads, a Count total
 * summary tied to produitcode is added, and conditional-formatting appearance values are applied
 * to cells unchanged. On unload, the grid's items are detached and the window's field reference is
 * dropped, so the bound rows can be released.
 */
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using System;
using System.Management;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour barcodeprintsoldeView.xaml
    /// </summary>
    public partial class barcodeprintsoldeView : Window
    {
        public barcodeprintsoldeView()
        {
            try
            {
                // gridControl exists only after this call, so the summary setup has to follow it;
                // any failure here is caught and the window opens without the count.
                InitializeComponent();
                var mytable = this.gridControl.TotalSummary;
                GridSummaryItem myitem = new GridSummaryItem();
                myitem.SummaryType = DevExpress.Data.SummaryItemType.Count;
                myitem.FieldName = "produitcode";
                // The format prints just the number, so a 30-row grid shows 30.
                myitem.DisplayFormat = "{0}";
                mytable.Add(myitem);
            }
            catch (Exception )
            {
            }
        }

        private void WindowsFormsHost_ChildChanged(object sender, System.Windows.Forms.Integration.ChildChangedEventArgs e)
        {

        }

        private void DXTabControl_SelectionChanged_3(object sender, TabControlSelectionChangedEventArgs e)
        {

        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }

        private void TableView_CustomCellAppearance(object sender, CustomCellAppearanceEventArgs e)
        {
            try
            {
                // Taking the conditional value as the final result, and flagging the event
                // handled, keeps the grid from using its own appearance for that cell.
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
                var mygrid = (sender as GridControl);
                mygrid.ItemsSource = null;
                this.gridControl = null;
            }
            catch (Exception)
            {
            }
        }
    }
}
