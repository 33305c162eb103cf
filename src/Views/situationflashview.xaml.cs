/*
 * Shows a window whose code-behind only loads its XAML and closes on a button click. Two plain
 * data classes sit beside it: one holds an id, a label and a priority, the other a label with a
 * decimal total.
 */
using Syncfusion.UI.Xaml.Grid;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour situationflashView.xaml
    /// </summary>
    public partial class situationflashView : Window
    {
        public situationflashView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception)
            {
                // Rethrows unchanged, so the original stack trace is kept.
                throw;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
       
    }

    public class indicateurstat
    {
        public int id { get; set; }
        public string libelle { get; set; }
        public int priorite { get; set; }
    }
    public class datachart1
    {
        public string libelle { get; set; }
        public decimal total { get; set; }
    }
}
