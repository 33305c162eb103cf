/*
 * Builds a control from its markup through InitializeComponent; any exception thrown while loading
 * is caught and discarded, and the button handler does nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for modalitereglementView.xaml
    /// </summary>
    public partial class modalitereglementView : UserControl
    {
        public modalitereglementView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {

            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
