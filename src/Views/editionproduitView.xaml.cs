/*
 * Window code that creates its view model, then hands it the price spinner and barcode text box so
 * it can move focus between them. Any failure during setup is shown in a message box instead of
 * being thrown.
 */
using System;
using System.Windows;
using System.Windows.Input;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using Galvalia.Model;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for editionproduitView.xaml
    /// </summary>
    public partial class editionproduitView : Window
    {
       
        public editionproduitView()
        {
            try
            {
                // The view model is assigned before InitializeComponent so bindings resolve as the
                // XAML loads. SetControl runs afterwards because myprix and vbarcode exist only
                // once the XAML is loaded.
                DataContext =new editionproduitViewModel();
                InitializeComponent();
               ((editionproduitViewModel)DataContext).SetControl(myprix, vbarcode);
               
               
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }


        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Closes the window with no save step; unsaved edits on the selected product are dropped.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
