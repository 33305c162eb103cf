/*
 * Builds the control from its XAML and then gives prodprintGrid a SearchHelperExt created for that
 * same grid; an exception from either step is caught and discarded, and the three event handlers
 * have empty bodies.
 */
using System;
using System.Windows;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for Sortiecltview.xaml
    /// </summary>
    public partial class sortiecltView : System.Windows.Controls.UserControl
    {
        public sortiecltView()
        {
            try
            {
                this.InitializeComponent();
                // Runs after InitializeComponent, because prodprintGrid exists only once the XAML
                // has been loaded.
                prodprintGrid.SearchHelper = new SearchHelperExt(prodprintGrid);
            }
            catch (Exception ex)
            {

            };
        }

        private void WindowsFormsHost_ChildChanged(object sender, System.Windows.Forms.Integration.ChildChangedEventArgs e)
        {
        }

        private void DXTabControl_SelectionChanged_3(object sender, DevExpress.Xpf.Core.TabControlSelectionChangedEventArgs e)
        {
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
