/*
 * Code-behind for a user control whose three print buttons fetch the view model from DataContext
 * and call its Print method, each with a different string argument: "0", "1" or "2". A Closed
 * handler reloads the grid's rows from its source. Errors in these handlers are caught and
 * ignored.
 */
using Galvalia.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour btbobineCollectionView.xaml
    /// </summary>
    public partial class btbobineCollectionView : UserControl
    {
        public btbobineCollectionView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
            }
        }


        private void SplitButton_Click(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// The view model is read from DataContext on each click, so a DataContext replaced after
        /// load is still used. If it is missing or of another type, the as cast yields null and the
        /// click does nothing.
        /// </summary>
        private void btprint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                btbobineCollectionViewModel vm = this.DataContext as btbobineCollectionViewModel;
                if (vm == null)
                    return;
                else
                    vm.Print("0");
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// This does the same lookup as btprint_Click. Only the argument passed to Print differs,
        /// here "1".
        /// </summary>
        private void btprint2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                btbobineCollectionViewModel vm = this.DataContext as btbobineCollectionViewModel;
                if (vm == null)
                    return;
                else
                    vm.Print("1");
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// This does the same lookup as btprint_Click, passing "2" to Print.
        /// </summary>
        private void btprint3_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                btbobineCollectionViewModel vm = this.DataContext as btbobineCollectionViewModel;
                if (vm == null)
                    return;
                else
                {

                    vm.Print("2");
                }

            }
            catch (Exception ex)
            {
            }
        }

        private void BarButtonItem_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            try
            {
                object strModele = e.Item.Tag;
                
                
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// When the element raising Closed shuts, gridControl re-reads its bound source so that it
        /// shows the current rows. Any failure during the refresh is ignored.
        /// </summary>
        private void Refreshdata_Closed(object sender, EventArgs e)
        {
            try
            {
                gridControl.RefreshData();
            }
            catch (Exception ex)
            {
                
            }
        }

    }
}
