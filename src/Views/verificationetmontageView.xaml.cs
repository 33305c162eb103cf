/*
 * Code-behind for a navigation page. It sets its DataContext to a new
 * verificationetmontageViewModel, moves forward to videligneView, and goes back through the host's
 * navigation journal. Every exception is shown in a message box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour verificationetmontageView.xaml
    /// </summary>
    public partial class verificationetmontageView : Page
    {
        public verificationetmontageView()
        {
            try
            {
                // The DataContext is assigned before InitializeComponent, so the XAML bindings
                // resolve against the view model as soon as they are created.
                this.DataContext = new verificationetmontageViewModel();
                InitializeComponent();
            }
            catch (Exception ex) { DXMessageBox.Show(ex.Message); }
        }

        private void PART_NextPageButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                videligneView loView = new videligneView();
                // NavigationService is null when the page is not hosted by a navigation container.
                // The resulting exception is caught and shown.
                this.NavigationService.Navigate(loView);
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
                // GoBack throws when the journal has no back entry. That exception is caught and
                // shown.
                this.NavigationService.GoBack();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
    }
}
