/*
 * Code-behind for cdevisCollectionView, a list view whose buttons forward to its
 * cdevisCollectionViewModel or work directly on gridControl. Print forwards to the view model with
 * "1", and export passes the grid and the name "Listecdevis" to mydbinit.exportgridtoxls.
 */
using DevExpress.Xpf.Core;
using System;
using System.Windows;
using System.Windows.Controls;
using Galvalia.ViewModels;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour cdevisCollectionView.xaml
    /// </summary>
    public partial class cdevisCollectionView : UserControl
    {
        public cdevisCollectionView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {

                // Unlike the click handlers, a failure while loading the XAML is shown to the user
                // in a message box.
                DXMessageBox.Show(ex.Message);
            }
        }

        private void CdevisCollectionView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        public string Title { get; set; }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void UserControl_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        private void UserControl_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void btprint1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Returns without printing when DataContext is null or is not a
                // cdevisCollectionViewModel.
                if (DataContext is not cdevisCollectionViewModel dataContext)
                    return;
                dataContext.Print("1");

            }
            catch (Exception)
            {
            }
        }

        private void btexport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Exports the grid control itself rather than going through the view model.
                mydbinit.exportgridtoxls(gridControl, "Listecdevis");

            }
            catch (Exception)
            {
            }
        }
    }
}
