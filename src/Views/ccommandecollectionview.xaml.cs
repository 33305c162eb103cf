/*
 * Code-behind for a grid-based list view that builds its XAML content, lets conditional formatting
 * set cell appearance, and forwards print and export button clicks. Printing goes through the view
 * model found in DataContext, passing the string "1" or "2", while export hands the grid control
 * itself to mydbinit.exportgridtoxls.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Galvalia.ViewModels;

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;


namespace Galvalia.Views
{
  public partial class ccommandeCollectionView : UserControl
    {
        public string Title { get; set; }
        public ccommandeCollectionView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                // A failure while loading the XAML is shown to the user in a message box instead
                // of escaping the constructor.
                DXMessageBox.Show(ex.Message);
            }
        }
        private void TableView_CustomCellAppearance(object sender, CustomCellAppearanceEventArgs e)
        {
            // The cell takes the value computed by the grid's conditional formatting rule as its
            // appearance.
            e.Result = e.ConditionalValue;
            e.Handled = true;
        }

        private void btprint1_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                // With no ccommandeCollectionViewModel as DataContext, the click does nothing.
                ccommandeCollectionViewModel vm = DataContext as ccommandeCollectionViewModel; if (vm == null) return;

                vm.Print("1");
            }
            catch (Exception) { }
        }

        private void btprint2_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                ccommandeCollectionViewModel vm = DataContext as ccommandeCollectionViewModel; if (vm == null) return;

                vm.Print("2");
            }
            catch (Exception) { }
        }

        private void btexport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                mydbinit.exportgridtoxls(gridControl, "Listeccommandes");
                
            }
            catch (Exception) { }
        }
    }
}
