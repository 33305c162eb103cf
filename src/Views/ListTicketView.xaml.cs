/*
 * Code-behind for the ticket list control. It builds the XAML, opens the on-screen keyboard on
 * request, and on load switches column headers and title to the Viewarabe texts with a
 * right-to-left grid when language id 1 is set.
 */
using Galvalia.Model;
using System;
using System.Windows.Controls;
using Microsoft.EntityFrameworkCore;
using System.Windows;

namespace Galvalia.Views
{
    public partial class ListTicketView : UserControl
    {
        public ListTicketView()
        {
            try
            {
                // Any failure while building the XAML is swallowed without a message.
                this.InitializeComponent();
            }
            catch (Exception ex)
            {


            }

        }

        private void buttonUP_Click(object sender, RoutedEventArgs e)
        {

        }

        private void buttondown_Click(object sender, RoutedEventArgs e)
        {

        }

        private void showkeybord_Click(object sender, RoutedEventArgs e)
        {

        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            try
            {
                // A failure to launch the keyboard is ignored silently.
                KeyboardManager.LaunchOnScreenKeyboard();
            }
            catch (Exception ex)
            {


            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only language id 1 changes anything; otherwise the headers defined in XAML stay
                // as they are.
                if (mydbinit.langueid == 1)
                {
                    colacompte.Header = Viewarabe.acompte;
                    colnumero.Header = Viewarabe.numero;
                    colnom.Header = Viewarabe.Client;
                    colacompte.Header = Viewarabe.acompte;
                    colstatus.Header = Viewarabe.status;
                    coltotalttc.Header = Viewarabe.totalnet;
                    colnetapayer.Header = Viewarabe.restenonpaye;
                    // Flips column order and alignment so the grid reads right to left.
                    gridControl.FlowDirection = System.Windows.FlowDirection.RightToLeft;
                    txttitle.Label = Viewarabe.Tickets;
                }

            }
            catch (Exception ex)
            {


            }
        }
    }
}
