/*
 * Code-behind for a window with two active buttons: one opens the on-screen keyboard through
 * KeyboardManager and the other closes the window.
 */
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using System;
using System.Security.Policy;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views.Caisse
{
    /// <summary>
    /// Interaction logic for ClientCaisseView.xaml
    /// </summary>
    public partial class ClientCaisseView : Window
    {
        public ClientCaisseView()
        {
            InitializeComponent();
            

        }
       
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any exception from starting the keyboard is caught and dropped, so the window
                // stays open and usable if the keyboard cannot be launched.
                KeyboardManager.LaunchOnScreenKeyboard();

            }
            catch (Exception ex) { }
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
        }
    }
}
