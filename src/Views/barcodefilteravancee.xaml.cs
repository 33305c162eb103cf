/*
 * A modal dialog that closes with a DialogResult of false for cancel and true for validate, so the
 * code that called ShowDialog can tell which button was pressed.
 */
using DevExpress.Mvvm;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour barcodefilteravancee.xaml
    /// </summary>
    public partial class barcodefilteravancee : Window
    {
        public barcodefilteravancee()
        {
            InitializeComponent();


        }

        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void btn_valider_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Setting DialogResult throws when the window was not opened with ShowDialog. The
                // empty catch swallows that, and the window then stays open.
                this.DialogResult = true;
                this.Close();
            }
            catch (Exception)
            {
            }
        }
    }
}
