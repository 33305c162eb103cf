/*
 * User control whose constructor loads its XAML and keeps an optional host Window. A failure while
 * loading is shown to the user in a message box and is not thrown to the caller.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour EditMasterView.xaml
    /// </summary>
    public partial class EditMasterView : UserControl
    {
        private Window _Window { get; set; }
        /// <summary>
        /// wpp defaults to null, so the control can be created with no owning window.
        /// </summary>
        public EditMasterView(Window wpp = null)
        {

            try
            {
                InitializeComponent();
                // This runs only after InitializeComponent returns, so if loading the XAML throws,
                // _Window stays null.
                _Window = wpp;
            }
            catch (Exception reason)
            {
                MessageBox.Show(reason.Message);
            }
        }

        private void SimpleButton_FocusableChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

        }

        private void Bremart_Click(object sender, RoutedEventArgs e)
        {
        }

        private void TabControlExt_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
        }

        
    }

}
