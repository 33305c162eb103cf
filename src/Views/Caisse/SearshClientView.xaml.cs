/*
 * Code-behind for a WPF dialog window that closes with DialogResult true on the OK button or a
 * grid double-click, and false on Cancel. The caller reads that outcome as the return value of
 * ShowDialog. Errors raised while loading the XAML are shown in a message box instead of being
 * thrown to the caller.
 */
using Galvalia.Model;
using Galvalia.ViewModels;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using DevExpress.Xpf.Editors;
using System.ServiceProcess;
using System.Windows.Controls.Primitives;
using DevExpress.Data;

namespace Galvalia.Views.Caisse
{
    /// <summary>
    /// Logique d'interaction pour SearshClientView.xaml
    /// </summary>
    public partial class SearshClientView : Window
    {
        public SearshClientView()
        {
            // If InitializeComponent throws, construction still completes, so the window may exist
            // with some named elements left null.
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        private void PART_TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {

        }
        private void btn_Ok_Click(object sender, RoutedEventArgs e)
        {
            // WPF allows setting DialogResult only on a window opened with ShowDialog, and
            // otherwise throws InvalidOperationException.
            DialogResult = true;
            this.Close();
        }
        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();
        }
        private void PART_Clear_Click(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// Any double-click on the grid confirms like OK, without checking whether a row was hit.
        /// </summary>
        private void sfgrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DialogResult = true;
            this.Close();
        }
    }
}
