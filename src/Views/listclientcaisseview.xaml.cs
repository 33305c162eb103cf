/*
 * Code-behind for a client list control. The constructor loads the XAML layout, and one button
 * starts the Windows on-screen keyboard. On load, when mydbinit.langueid is 1, the grid's column
 * headers take Viewarabe texts and the grid switches to right-to-left layout.
 */
using DevExpress.Data.Helpers;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour ListClientCaisseView.xaml
    /// </summary>
    public partial class ListClientCaisseView : UserControl
    {
        public ListClientCaisseView()
        {
            try
            {
                this.InitializeComponent();
               
            }
            catch (Exception ex)
            {
             
            }
           
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            try
            {
                // Starts osk.exe as a separate process; if it cannot start, the exception is
                // caught below and ignored.
                System.Diagnostics.Process.Start("osk.exe");
                



            }
            catch (Exception ex)
            {
               
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {

                // Only the value 1 triggers the switch; for any other value the headers keep the
                // texts set in XAML.
                if (mydbinit.langueid == 1)
                {
                    colcode.Header = Viewarabe.Colcode;
                    coladresse.Header = Viewarabe.adresse;
                    coltel.Header = Viewarabe.telephone;
                    colsolde.Header = Viewarabe.solde;
                    colfidelite.Header = Viewarabe.fidelite;
                    colnom.Header = Viewarabe.ColNomClient;
                    colcredit.Header = Viewarabe.credit;
                    colfamille.Header = Viewarabe.famille;
                    colbarocode.Header = Viewarabe.Barcode;
                    // Right-to-left flow mirrors the column order, and the right alignment keeps
                    // the grid against its container's right edge.
                    gridControl.FlowDirection = FlowDirection.RightToLeft;
                    gridControl.HorizontalAlignment = HorizontalAlignment.Right;
                }
                    
            }
            catch(Exception ex)
            {
                
            }
        }
    }
}
