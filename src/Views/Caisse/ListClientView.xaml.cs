/*
 * Code-behind for a client list control whose only logic is a button that starts the Windows
 * on-screen keyboard, osk.exe.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

using Galvalia.ViewModels;
using Galvalia.Model;
using DevExpress.Xpf.Grid;

namespace Galvalia.Views.Caisse
{
    /// <summary>
    /// Interaction logic for ListClientView.xaml
    /// </summary>
    public partial class ListClientView : UserControl
    {


        public ListClientView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            try
            {
                // If the keyboard process cannot be started, the exception is discarded and the
                // user is shown nothing.
                Process.Start("osk.exe");
            }
            catch (Exception ex) { }
        }
    }
}
