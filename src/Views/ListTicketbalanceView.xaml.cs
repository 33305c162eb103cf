/*
 * Shows the ticket list, where each ticket button carries its ticket in Tag. A single click
 * selects the ticket and validates it, while a double click only selects it. The up and down
 * buttons move the current item of the grid source's default collection view and scroll that item
 * into view. The clear button calls the view model's filter with null.
 */
using DevExpress.Xpf.Core;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour ListTicketbalanceView.xaml
    /// </summary>

    public partial class ListTicketbalanceView : UserControl
    {
        public ListTicketbalanceView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// SetCticketbalance runs before Valider, so validation happens once the tagged ticket has
        /// been set.
        /// </summary>
        private void Border_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button but = (Button)sender;
                if (but != null)
                {
                    Galvalia.ViewModels.ticketbalanceCollectionViewModel entity = this.DataContext as Galvalia.ViewModels.ticketbalanceCollectionViewModel;
                    entity.SetCticketbalance(but.Tag);
                    entity.Valider();
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Selects the ticket without calling Valider.
        /// </summary>
        private void Border_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Button but = (Button)sender;
                if (but != null)
                {
                    Galvalia.ViewModels.ticketbalanceCollectionViewModel entity = this.DataContext as Galvalia.ViewModels.ticketbalanceCollectionViewModel;
                    entity.SetCticketbalance(but.Tag);
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        private void buttonUP_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // GetDefaultView returns the view shared by everything bound to this ItemsSource,
                // so they all see the same current position.
                System.ComponentModel.ICollectionView view = CollectionViewSource.GetDefaultView(sfgrid.ItemsSource);
                // Stops at the first item. Without this check, the position would move to -1 and
                // CurrentItem would become null.
                if (view.CurrentPosition > 0)
                {
                    view.MoveCurrentToPrevious();
                }
                if (view.CurrentItem != null)
                {
                    sfgrid.ScrollIntoView(view.CurrentItem);
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void buttondown_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int value = mydbinit.ScrollSpeed;
                System.ComponentModel.ICollectionView view = CollectionViewSource.GetDefaultView(sfgrid.ItemsSource);
                { 
                    // There is no end check. Moving past the last item sets the position to Count
                    // and CurrentItem to null, so no scroll happens. Pressing up from there
                    // returns to the last item.
                    view.MoveCurrentToNext();
                }
                
                if (view.CurrentItem != null)
                {
                    sfgrid.ScrollIntoView(view.CurrentItem);
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Any exception here is caught without showing a message, unlike the click handlers above.
        /// </summary>
        private void PART_Clear_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                (this.DataContext as Galvalia.ViewModels.ticketbalanceCollectionViewModel).filter(null);
            }
            catch (Exception ex)
            {
            }
        }
    }
}
