/*
 * Code-behind for a user control that switches between two lookup editors. While mychecked is
 * checked, lookproduct is shown and lookechantillon collapsed; otherwise the reverse.
 * Initialization errors are shown in a message box.
 */
using DevExpress.Xpf.Grid.LookUp;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for nomenclatureessaidetView.xaml
    /// </summary>
    public partial class nomenclatureessaidetView : UserControl
    {
        public nomenclatureessaidetView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Checked can be raised while the XAML is still loading, before lookproduct is
                // assigned. Returning early avoids a null reference then.
                if (lookproduct == null) return;

                // IsChecked is a nullable bool, so both false and null select the lookechantillon
                // branch.
                if (mychecked.IsChecked == true)
                {
                    lookproduct.Visibility = Visibility.Visible;
                    lookechantillon.Visibility = Visibility.Collapsed;
                }
                else
                {
                    lookproduct.Visibility = Visibility.Collapsed;
                    lookechantillon.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void RadioButton_Checked_1(object sender, RoutedEventArgs e)
        {

        }
    }
}
