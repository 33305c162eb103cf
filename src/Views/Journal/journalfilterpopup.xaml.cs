/*
 * A dialog where the user confirms or cancels journal filtering; the result reaches the caller
 * only through DialogResult, which is true on validation and false on cancellation.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views.Journal
{
    /// <summary>
    /// Logique d'interaction pour journalfilterpopup.xaml
    /// </summary>
    public partial class journalfilterpopup : Window
    {
        public journalfilterpopup()
        {
            try
            {
                InitializeComponent();
                // The season and brand sections appear only when the size/colour setting in
                // mydbinit is on; otherwise they keep the visibility set in the XAML.
                if (mydbinit.Istaillecouleur)
                {
                    layoutsaison.Visibility = System.Windows.Visibility.Visible;
                    layoutmarque.Visibility = System.Windows.Visibility.Visible;
                }


            }
            catch (Exception)
            {
            }
         }

        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult is the value that ShowDialog returns to the opener, so false here tells
            // the caller to ignore any filter choices.
            this.DialogResult = false;
            this.Close();
            return;
        }

        private void btn_valider_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // True tells the opener to apply the filter values entered in the window.
                this.DialogResult = true;
                this.Close();
                return;
            }
            catch (Exception ex)
            {
            }
        }
    }
}
