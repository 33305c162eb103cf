/*
 * Shows, in a dialog window, the lot stock rows of one product at one site, ordered by dlc and
 * read without change tracking. The constructor stores the product, ids and site, binds the window
 * to itself and loads the list. One button reloads that same list, and another widens it to all
 * rows sharing the similarity code at that site. The remaining handlers close the window, and
 * Enter moves focus to the next element instead of being processed further.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Data;
using DevExpress.Xpf.Grid;
using System.Linq.Expressions;
using DevExpress.Xpf.Grid.Printing;
using FastReport;
using Galvalia.Model;
using DevExpress.Xpf.Editors;
using Microsoft.EntityFrameworkCore;
using System.Data.Common;
using System.Windows.Controls.Primitives;
using DevExpress.Xpf.Core;
using System.Windows.Media.Effects;
namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour stockbylotView.xaml
    /// </summary>
    public partial class stockbylotView : Window
    {
        private int mygroupeid;
        public long Myid { get; set; }
        public long Myproduitid { get; set; }
        public int Mysimilaireid { get; set; }

        public int Mysiteid { get; set; }


        private Model.produit myproduit;

        public stockbylotView(Galvalia.Model.produit myprod, long prodid, int simid, int siteid)
        {
            try
            {

                InitializeComponent();
                this.myproduit = myprod;
                this.Myproduitid = prodid;
                this.Mysimilaireid = simid;
                this.Mysiteid = siteid;
                this.DataContext = this;
                // Rows are matched on myproduit.produitid, not on the prodid argument, and the
                // filter and sort run on what GetstockInfo returns. A null myprod throws here, and
                // the empty catch leaves the grid without a list.
                Listestks = stockbylot.GetstockInfo(mydbinit.mycontext.stockbylots.AsNoTracking()).Where(x => x.produitid == this.myproduit.produitid && x.siteid == this.Mysiteid).OrderBy(x => x.dlc).ToList();
                this.gridControl.ItemsSource = Listestks;
            }
            catch (Exception ex)
            {
            }
        }

        public Galvalia.Model.detcc Mycurrentitem { get; set; }

        public List<Galvalia.Model.stockbylot> Listestks { get; set; }

        private void bvalider_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);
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
                if (e.Key == Key.Enter)
                {
                    // Enter acts as Tab. Without a focused UIElement nothing moves, but the key is
                    // still consumed.
                    TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Next);
                    UIElement elementWithFocus = Keyboard.FocusedElement as UIElement;
                    if (elementWithFocus != null)
                    {
                        elementWithFocus.MoveFocus(request);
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
            try
            {
                // Same selection as the constructor, but the filter and the dlc sort are applied
                // to the query before it is passed to GetstockInfo. On error the message is shown
                // and the grid keeps its previous list.
                Listestks = stockbylot.GetstockInfo(mydbinit.mycontext.stockbylots.AsNoTracking().Where(x => x.produitid == this.myproduit.produitid && x.siteid == this.Mysiteid).OrderBy(x => x.dlc)).ToList(); 
                this.gridControl.ItemsSource = Listestks;
            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);
            }
        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            try
            {
                // Widens to every row whose codesimilaire equals the code given at construction,
                // still limited to the same site, so other products sharing that code appear too.
                Listestks = stockbylot.GetstockInfo(mydbinit.mycontext.stockbylots.AsNoTracking()).Where(x => x.codesimilaire == this.Mysimilaireid && x.siteid == this.Mysiteid).OrderBy(x => x.dlc).ToList(); 

                this.gridControl.ItemsSource = Listestks;
            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);
            }
        }

        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {

        }

        private void Button_Click_4(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
