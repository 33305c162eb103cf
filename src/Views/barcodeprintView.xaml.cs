/*
 * Builds the window's product grid setup: once the XAML is loaded, a row-count total summary on
 * the produitcode field is added, and each cell takes its custom appearance straight from
 * conditional formatting. When the grid unloads, its rows and the window's reference to it are
 * released.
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
    /// Logique d'interaction pour barcodeprintView.xaml
    /// </summary>
    public partial class barcodeprintView : Window
    {
        public barcodeprintView()
        {
            try
            {
                // Must run first, because gridControl is created by the XAML and reading
                // TotalSummary before this would fail.
                InitializeComponent();
                var mytable = this.gridControl.TotalSummary;
                GridSummaryItem myitem = new GridSummaryItem();
                myitem.SummaryType = DevExpress.Data.SummaryItemType.Count;
                myitem.FieldName = "produitcode";
                // Shows the bare count, so a grid holding 12 rows displays 12.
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
				// Marking the event handled makes the grid use the conditional formatting value
				// exactly as it comes.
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
                // Detaching the rows lets the bound collection be released once the grid is gone.
                mygrid.ItemsSource = null;
                this.gridControl = null;
            }
			catch (Exception)
			{
			}
		}
    }
}
