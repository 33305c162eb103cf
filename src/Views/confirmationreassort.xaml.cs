/*
 * Shows a modal confirmation window. The validate button closes it with DialogResult true and the
 * close button with false, so a caller using ShowDialog gets true only on validation. Errors while
 * loading the XAML are swallowed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Galvalia.ViewModels;
using Galvalia.Model;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour confirmationreassort.xaml
    /// </summary>
    public partial class confirmationreassort : Window
    {
        public confirmationreassort()
        {
            try
            {
                this.InitializeComponent();
            }
            catch (Exception)
            {

            }
        }

        private void bvalider_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void bclose_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
