/*
 * Shows a DevExpress grid window bound to a stockbydateViewModel created with false. The
 * constructor builds the view model, and on load the window looks up the stored master view named
 * "stockCollectionView" so the view model can build the grid columns before they are bound and the
 * grid is refreshed. Constructor errors are shown in a message box, while load errors propagate.
 */
using DevExpress.Xpf.Grid;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Galvalia.Model;

namespace Galvalia.Views
{
    public partial class stockbydateView : Window
    {
        public stockbydateView()
        {
            try
            {
                InitializeComponent();
                this.DataContext = new stockbydateViewModel(false);
                // Clearing the application-wide cursor override puts the mouse back to normal once
                // the window is built.
                Mouse.OverrideCursor = null;
            }
            catch (Exception ex)
            {
                // Because the error is only displayed, the window can still open with no view
                // model, and Window_Loaded then skips its setup because the cast yields null.
                MessageBox.Show(ex.Message);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void gridControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private void TableView_CustomCellAppearance(object sender, CustomCellAppearanceEventArgs e)
        {
        }

        private void TableView_ValidateCell(object sender, GridCellValidationEventArgs e)
        {
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var vm = this.DataContext as stockbydateViewModel;
                if (vm is not null)
                {
                    var myview = mydbinit.GetListMasterview("stockCollectionView", mydbinit.mycontext);
                    // Only the first matching master view is used. When none exists, the columns
                    // are not rebuilt, but ColumnsSource is still assigned from vm.Columns.
                    if (myview.FirstOrDefault() is not null)
                    {
                        vm.Myviewid = myview.FirstOrDefault()!.masterviewid;
                        vm.Affectcolumns(gridControl, vm.Myviewid!, "stockCollectionView");
                    }
                    gridControl.ColumnsSource = vm.Columns;
                    gridControl.RefreshData();
                }
            }
            catch (Exception)
            {

                throw;
            }

        }
    }
}
