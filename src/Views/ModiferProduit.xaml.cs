/*
 * A window that, once loaded, puts keyboard focus on the vbarcode control so input can start
 * there, and closes when buttonbuscar is clicked. The constructor builds the XAML and hooks
 * Loaded. Errors in the constructor and in the button handler are shown in a DevExpress message
 * box.
 */
using DevExpress.Xpf.Core;
using Galvalia.Model;
using Galvalia.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for ModiferProduit.xaml
    /// </summary>
    public partial class ModiferProduit : Window
    {
        public ModiferProduit()
        {
            try
            {
                InitializeComponent();
                // Loaded fires after the visual tree is built and shown, so the Focus call in the
                // handler reaches a control that can take focus.
                this.Loaded += ModiferProduit_Loaded;
           
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        private void ModiferProduit_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var myviewmodel = this.DataContext ;
                vbarcode.Focus();
            }
            catch (Exception)
            {

                // Unlike the other handlers, a failure here is rethrown rather than shown in a
                // message box.
                throw;
            }
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void buttonbuscar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var myviewmodel = this.DataContext;
                this.Close();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
    }
}
