/*
 * Code-behind for a detail view that builds its XAML content, showing any failure in a message
 * box, and switches between two lookup controls. A radio button shows either the product lookup or
 * the sample lookup, never both. The sorting, cell appearance and second radio handlers have empty
 * bodies, so those events change nothing.
 */
using DevExpress.Xpf.Grid;
using Galvalia.ViewModels;
using System;
using System.Windows;


namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour fichesuiveuseversiondetView.xaml
    /// </summary>
    public partial class fichesuiveuseversiondetView : System.Windows.Controls.UserControl
    {
        public fichesuiveuseversiondetView()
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
        /// <summary>
        /// The body is empty, so the grid's sort order is left as the user set it.
        /// </summary>
        void Gridfichesuiveuseversiondet_EndSorting(object sender, RoutedEventArgs e)
        {
        }

        private void TableView_CustomCellAppearance(object sender, DevExpress.Xpf.Grid.CustomCellAppearanceEventArgs e)
        {

        }
        /// <summary>
        /// Swaps which lookup is visible whenever the radio button fires Checked; Hidden keeps the
        /// space of the hidden lookup in the layout.
        /// </summary>
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Checked can fire while InitializeComponent is still running, before later named
                // elements are assigned; returning early avoids touching lookproduct while it is
                // still null.
                if (lookproduct == null)
                    return;
                // IsChecked is a nullable bool, so null is treated as false: with mychecked
                // unchecked or undetermined, the sample lookup is shown.
                if (mychecked.IsChecked.GetValueOrDefault())
                {
                    lookproduct.Visibility = System.Windows.Visibility.Visible;
                    lookechantillon.Visibility = System.Windows.Visibility.Hidden;
                }
                else
                {
                    lookproduct.Visibility = System.Windows.Visibility.Hidden;
                    lookechantillon.Visibility = System.Windows.Visibility.Visible;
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
