/*
 * Code-behind for a navigation page: it creates its view model as the data context, and its two
 * buttons go forward to a new verificationetmontageView or back through the navigation journal.
 * Any exception is shown in a message box instead of escaping.
 */
using Galvalia.Views;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour controleduvracView.xaml
    /// </summary>
    public partial class controleduvracView : Page
    {
        public controleduvracView()
        {
            try
            {
                // The data context is set before InitializeComponent, so the bindings resolve
                // against the view model as soon as the XAML loads.
                DataContext = new controleduvracViewModel();
                InitializeComponent();
            }
            catch(Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        private void PART_NextPageButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                verificationetmontageView emb = new verificationetmontageView();
                NavigationService.Navigate(emb);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        private void PART_PrecedentePageButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                NavigationService.GoBack();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
    }
}
