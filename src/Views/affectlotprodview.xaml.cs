/*
 * Lets the user pick a stock lot for a product at a given site and passes the choice to a
 * fichesuiveusedetViewModel. The constructor reads the product's codesimilaire and lists
 * stockbylot rows that share that code, are at the same site and still hold a positive net
 * quantity. The rows are ordered by dlc and then by qtenet. Validation sends the selected row's
 * lot and qtenet to the view model's Affectlot and closes the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpf.Core;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using System.Windows;
using System.Windows.Input;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour affectlotprodView.xaml
    /// </summary>
    public partial class affectlotprodView : Window
    {
        public long Myid { get; set; }
        public long Myproduitid { get; set; }
        public long Myclientid { get; set; }
        int mygroupeid;


        public List<stockbylot> Listestks { get; set; }

        public decimal Myqte { get; set; }

        public int Mysiteid { get; set; }

        /// <summary>
        /// The codesimilaire of the requested product, used as the lot filter so that lots of
        /// equivalent products also appear.
        /// </summary>
        public int Mysimilaireid { get; set; }

        public int Mynumlot { get; set; }
        fichesuiveusedetViewModel Myfichemodel;

        public stockbylot Mycurrentitem { set; get; }
        public affectlotprodView(fichesuiveusedetViewModel myfiche,long prodid,decimal myqte,int siteid,int numlot)
        {
            try
            {                
                InitializeComponent();
                Myfichemodel = myfiche;
                Myproduitid = prodid;
                Myqte = myqte;
                Mysiteid = siteid;
                Mynumlot = numlot;
                this.DataContext = this;
               // If no product matches prodid, Mysimilaireid stays 0 and the lot filter below
               // looks for codesimilaire 0.
               var Myproduit = mydbinit.mycontext.produits.AsNoTracking().Where(x => x.produitid == prodid).FirstOrDefault();
                if (Myproduit != null)
                {
                    Mysimilaireid = Myproduit.codesimilaire;
                }
               
                // Lots with the earliest dlc come first, and ties go to the smaller qtenet; for
                // two lots with the same dlc holding 5 and 2 and a later lot holding 1, the order
                // is 2, 5, 1.
                Listestks = (stockbylot.GetstockInfo(mydbinit.mycontext.stockbylots.AsNoTracking()).Where(x => x.codesimilaire == Mysimilaireid && x.siteid == Mysiteid && x.qtenet > 0).OrderBy(x => x.dlc).ThenBy(x => x.qtenet)).ToList();

                gridControl.ItemsSource = (Listestks);
            }
            catch (Exception ex)
            {
            }
        }
        private void bvalider_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                if (Mycurrentitem==null)
                {
                    DXMessageBox.Show("Veuillez selectionnner Lot");
                    return;
                }
                // The selected lot's entire current qtenet is passed, not Myqte; the window closes
                // only if Affectlot does not throw.
                Myfichemodel.Affectlot(Mycurrentitem.lot,Mycurrentitem.qtenet);
                this.Close();
                return;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
                return;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
           try
            {
                // Enter moves focus to the next control like Tab, and marking the event handled
                // keeps Enter from routing further.
                if (e.Key == Key.Enter)
                {
                    TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
                    UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
                   if (keyboardFocus != null)
                    {
                        keyboardFocus.MoveFocus(tRequest);
                    }
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {

            }
        }



        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            this.Close();
            return;
        }



        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }
    }
}
