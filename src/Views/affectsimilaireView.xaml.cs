/*
 * Shows a dialog that lets the user pick another product to be assigned as the "similar" product
 * of the product whose id is passed in. The constructor loads the candidate products once, without
 * change tracking, and binds them to the grid. The grid's selection reaches Mycurrentitem through
 * data binding, because the window is its own DataContext. Validation hands the chosen product to
 * the caller's ProduitViewModel and closes the window. The Enter key moves focus to the next
 * control, as Tab does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using Galvalia.ViewModels;
using Galvalia.Model;
using DevExpress.Xpf.Grid;
using Microsoft.Win32;
using System.Data;
using DevExpress.Xpf.Core;
using System.Data.Common;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for affectsimilaireView.xaml
    /// </summary>
    public partial class affectsimilaireView : Window
    {
        private int mygroupeid;
        public long Myid { get; set; }
        public long Myproduitid { get; set; }
        public long Myclientid { get; set; }
        public decimal Myqte { get; set; }
        public int Mysiteid { get; set; }
        public int Mysimilaireid { get; set; }
        public int Mynumlot { get; set; }
        public List<produit> Listeprods { get; set; }
        ProduitViewModel Myfichemodel;
        public affectsimilaireView(ProduitViewModel myfiche, long prodid)
        {
            try
            {
                InitializeComponent();
                Myfichemodel = myfiche;
                Myproduitid = prodid;
                this.DataContext = this;
                // Candidates leave out the product being edited and keep only rows with
                // typeproduitid 1 and a positive codesimilaire, sorted by that code. Rows with
                // codesimilaire 0 or less never appear.
                Listeprods = mydbinit.mycontext.produits.AsNoTracking().Where(x => x.produitid != prodid && x.typeproduitid == 1 && x.codesimilaire > 0).OrderBy(x => x.codesimilaire).ToList();
                gridControl.ItemsSource = Listeprods;

            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Filled by the grid's binding to the selected row, and null while nothing is selected.
        /// </summary>
        public produit Mycurrentitem { get; set; }
        private void bvalider_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no row selected, the user gets a message and the window stays open.
                if (Mycurrentitem == null)
                {
                    DXMessageBox.Show("Veuillez selectionnner Produit");
                    return;
                }
                // Close runs only after Affectsimilaire returns. If it throws, the window stays
                // open and shows the exception message.
                Myfichemodel.Affectsimilaire(Mycurrentitem);
                Close();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Enter is turned into a move to the next focusable element. Marking the key as
                // handled stops it from being processed further.
                if (e.Key == Key.Enter)
                {
                    TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
                    UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
                    if (keyboardFocus != null)
                        keyboardFocus.MoveFocus(tRequest);
                    e.Handled = true;
                }
            }
            catch (Exception)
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
            Close();
        }

        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
               }

    }
}
