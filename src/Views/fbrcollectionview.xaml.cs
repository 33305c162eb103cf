/*
 * Hosts a grid inside a dockable panel and turns button clicks into calls on the view model held
 * in DataContext. The two print buttons call Print with "1" or "2". The export button hands
 * gridControl and the name "listefbr" to mydbinit.exportgridtoxls. Each handler catches any
 * exception, so a failure stops inside the handler.
 */
using System;
using System.Windows.Controls;
using vm = Galvalia.ViewModels;
using dxg = DevExpress.Xpf.Grid;
using System.Windows;
using Syncfusion.Windows.Tools.Controls;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for fbrCollectionView.xaml
    /// </summary>
    public partial class fbrCollectionView : UserControl
    {
        public fbrCollectionView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {

            }
        }
        public string Id { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// Has no setter and is fixed at DockState.Document, so every instance reports the document
        /// state.
        /// </summary>
        public DockState State { get; } = DockState.Document;
        private void TableView_CustomCellAppearance(object sender, DevExpress.Xpf.Grid.CustomCellAppearanceEventArgs e)
        {

        }
        private void btprint1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // When DataContext is null or not an fbrCollectionViewModel, the as-cast yields
                // null and the click does nothing; the second print button follows the same rule.
                var dataContext = DataContext as vm.fbrCollectionViewModel;
                if (dataContext == null)
                    return;
                dataContext.Print("1");
             }
            catch (Exception ex)
            {

            }
        }
        private void btprint2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dataContext = DataContext as vm.fbrCollectionViewModel;
                if (dataContext == null)
                    return;
                dataContext.Print("2");
             }
            catch (Exception ex)
            {

            }
        }
        private void btexport_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                mydbinit.exportgridtoxls(gridControl, "listefbr");
            }
            catch (Exception ex)
            {

            }
        }
    }
}
