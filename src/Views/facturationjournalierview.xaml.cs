/*
 * Builds a daily invoicing screen whose visible fields depend on configuration and how it is
 * opened. Both constructors build the layout and hide the site selector when a site id is set. The
 * invoice constructor also hides the client and mode fields and locks the date range. When the
 * invoice id is positive, it passes its arguments to the view model held in DataContext.
 * Construction errors are shown in a message box.
 */
using Galvalia.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour facturationjournalierView.xaml
    /// </summary>
    public partial class facturationjournalierView : UserControl
    {
        public facturationjournalierView()
        {
            try
            {
                InitializeComponent();
                // A site1id of 3 collapses the selector; a value of 0 or less shows it.
                lbsite.Visibility = mydbinit.site1id > 0 ? Visibility.Collapsed : Visibility.Visible;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        public facturationjournalierView(long cfactureid, long cltid, DateTime datedebut, Window wpp)
        {
            try
            {
                InitializeComponent();
                lclt.Visibility = Visibility.Collapsed;
                lmode.Visibility= Visibility.Collapsed;
                ldatedebut.IsEnabled = false;
                ldatefin.IsEnabled= false;
                // An invoice id of 0 or less leaves the view model unchanged, though the fields
                // stay hidden.
                if( cfactureid> 0 )
                {
                    (DataContext as importticketViewModel).Setcfactureid( cfactureid, cltid, datedebut, wpp);
                    
                }
                lbsite.Visibility = mydbinit.site1id > 0 ? Visibility.Collapsed : Visibility.Visible;
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
        }
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                // Errors are swallowed, so closing never shows a message.
                DevAVDbViewModel.DefaultMenu.RemoveByid("facturationjournalierView");
            }
            catch (Exception)
            { }


        }

        private void ComboBoxAdv_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void ComboBoxEdit_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            // Mode index 0 or 1 hides the client fields; index 2 or higher shows them.
            lclt.Visibility = combomode.SelectedIndex > 1 ? Visibility.Visible :  Visibility.Collapsed;
            lookclt.Visibility = combomode.SelectedIndex > 1 ? Visibility.Visible : Visibility.Collapsed;
        }
    }

}
