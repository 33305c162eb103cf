/*
 * Shows a modal list of products and passes the chosen one back to the chiffragecomposantView that
 * opened the window. The constructor loads every product with ismasque false and typeproduitid 3,
 * sorted by produitcode, and binds the list to the grid. The window is its own DataContext, so the
 * XAML can bind to properties such as Mycurrentitem. Validation needs Mycurrentitem to be set,
 * then calls Setproduit on the caller and closes. Enter moves focus to the next control instead of
 * its usual effect.
 */
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour affectpfchiffrageview.xaml
    /// </summary>
    public partial class affectpfchiffrageeView : Window
    {
        public long Myid { get; set; }
        public long Myproduitid { get; set; }
        public long Myclientid { get; set; }
        public decimal Myqte { get; set; }
        public int Mysiteid { get; set; }
        public int Mysimilaireid { get; set; }
        public int Mynumlot { get; set; }
        public List<produit> Listeprods { get; set; }
        private int mygroupeid;
        /// <summary>
        /// The caller that receives the chosen product through Setproduit, kept from the
        /// constructor.
        /// </summary>
        private chiffragecomposantView Myfichemodel;
        public affectpfchiffrageeView(chiffragecomposantView myfiche)
        {
            try
            {
                InitializeComponent();
                Myfichemodel = myfiche;
                DataContext = this;
                // AsNoTracking keeps these rows out of the shared mydbinit.mycontext change
                // tracker, so the list is a read-only snapshot taken once when the window opens.
                Listeprods = mydbinit.mycontext.produits.AsNoTracking().Where(x => x.ismasque == false && x.typeproduitid == 3)
                    .OrderBy(x => x.produitcode).ToList();

                // The grid reads its rows straight from Listeprods.
                gridControl.ItemsSource = Listeprods;
            }
            catch (Exception ex)
            {              
            }            
        }
        /// <summary>
        /// Only read in this class and never assigned by its code, so validation succeeds only once
        /// something outside this code has set it.
        /// </summary>
        public produit Mycurrentitem { get; set; }        
        private void bvalider_Click(object sender, RoutedEventArgs e)
        
        {
            try
            {
                // With no selection the user gets a message and the window stays open.
                if (Mycurrentitem == null)
                {
                    DXMessageBox.Show("Veuillez selectionnner Produit");
                    return;
                }
                // Setproduit runs before Close, so if it throws, the message is shown and the
                // window stays open for another try.
                Myfichemodel.Setproduit(Mycurrentitem);
                this.Close();
             }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
      
        /// <summary>
        /// Closes without calling Setproduit, so the caller's product is left unchanged.
        /// </summary>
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
                if (e.Key == Key.Enter)
                {

                    TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Next);
                    UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
                    if (keyboardFocus != null)
                    {
                        // MoveFocus with Next goes to the following control in tab order.
                        keyboardFocus.MoveFocus(request);
                    }
                    // Marks the Enter key as handled so later handlers on the route ignore it.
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

        /// <summary>
        /// Also closes without passing a product back.
        /// </summary>
        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            
        }
    }
}
