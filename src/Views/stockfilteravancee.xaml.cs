/*
 * Modal filter window that only reports the user's choice. Valider sets DialogResult to true and
 * Cancel sets it to false, and both then close the window.
 */
using DevExpress.Xpf.Core;
using System;
using System.Windows;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour stockfilteravancee.xaml
    /// </summary>
    public partial class stockfilteravancee : Window
    {
        public stockfilteravancee()
        {
            this.InitializeComponent();
        }
        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void btn_valider_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
            }
        }

    }
}
