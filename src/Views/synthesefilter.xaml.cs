/*
 * Backs a modal dialog that reports its outcome through DialogResult. The validate button yields
 * true and the cancel button false, and each then closes the window.
 */
using System;
using System.ComponentModel;
using System.Windows;
using DevExpress.Data;
using Galvalia.Models;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for synthesefilter.xaml
    /// </summary>
    public partial class synthesefilter : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #region
        public synthesefilter()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
            }
        }
        public void affectfiltreid()
        {
        }
        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult only works if the window was opened with ShowDialog, which then
            // returns false to the caller.
            DialogResult = false;
            Close();
        }

        private void btn_valider_Click(object sender, RoutedEventArgs e)
        {
            // Returns true from ShowDialog, telling the caller to apply the choice.
            DialogResult = true;
            Close();
        }

        #endregion
    }
}
