/*
 * Builds a ticket-import control. The parameterless constructor only loads the XAML. The second
 * constructor also hides the lclt, lmode, lmin, lmax and gravoir elements and locks both date
 * pickers before handing the ids, start date and window to the importticketViewModel set as
 * DataContext. Construction errors are shown in a message box instead of propagating.
 */
using Dapper;
using DevExpress.Xpf.Core;
using Galvalia.Model;
using Galvalia.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{
    public partial class importticketView : UserControl
    {
        public importticketView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        public importticketView(long cfactureid, long cltid, DateTime datedebut,Window wpp)
        {
            try
            {
                InitializeComponent();
                lclt.Visibility = Visibility.Collapsed;
                lmode.Visibility = Visibility.Collapsed;
                lmin.Visibility = Visibility.Collapsed;
                lmax.Visibility = Visibility.Collapsed;
                ldatedebut.IsEnabled = false;
                ldatefin.IsEnabled = false;
                gravoir.Visibility = Visibility.Collapsed;
                // A cfactureid of zero or less leaves the view model unset, so only the hidden and
                // locked controls apply.
                if(cfactureid>0)
                {
                    (this.DataContext as importticketViewModel).Setcfactureid(cfactureid, cltid, datedebut,wpp);
                }
               
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
           
            

        }

        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
        }
    }
}
