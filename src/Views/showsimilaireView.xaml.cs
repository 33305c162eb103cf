/*
 * Shows, in a dialog window, every product of type 1 that shares the similarity code passed in.
 * The products are read without change tracking through mydbinit's shared context and sorted by
 * product code. The constructor stores the caller's view model, product id and code, binds the
 * window to itself and fills the grid once. An exception anywhere in the constructor is swallowed,
 * so the window can open without a list. Three buttons only close the window, and Enter moves
 * focus forward instead of being processed further.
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
    /// Logique d'interaction pour showsimilaireView.xaml
    /// </summary>
    public partial class showsimilaireView : Window
    {
        private int mygroupeid;
        public long Myid { get; set; }
        public long Myproduitid { get; set; }
        public long Myclientid { get; set; }
        public decimal Myqte { get; set; }

        public int Mysiteid { get; set; }
        public int Mysimilaireid { get; set; }
        public int Mynumlot { get; set; }


        private Galvalia.ViewModels.ProduitViewModel Myfichemodel;

        public showsimilaireView(Galvalia.ViewModels.ProduitViewModel myfiche, long prodid, int codesimilaire)
        {
            try
            {

                InitializeComponent();
                this.Myfichemodel = myfiche;
                this.Myproduitid = prodid;
                this.Mysimilaireid = codesimilaire;

                this.DataContext = this;

                // Mysimilaireid must already be set because the filter reads it. The sort by
                // produitcode is applied to the rows GetProduitInfo returns. Listeprods is also
                // handed to the grid directly, not only through binding.
                Listeprods = produit.GetProduitInfo(mydbinit.mycontext.produits.AsNoTracking().Where(x => x.typeproduitid == 1 && x.codesimilaire == Mysimilaireid), false, 0).OrderBy(x => x.produitcode).ToList();
                this.gridControl.ItemsSource = Listeprods;

            }
            catch (Exception ex)
            {
            }
        }

        public Galvalia.Model.produit Mycurrentitem { get; set; }

        public List<Galvalia.Model.produit> Listeprods { get; set; }

        /// <summary>
        /// Closes the dialog without passing any selection back to the caller.
        /// </summary>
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

                    // Turns Enter into next-element navigation, like Tab. If no UIElement has
                    // keyboard focus nothing moves, but the key is still marked handled.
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

        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {

        }
    }
}
