/*
 * Code-behind for a product search dialog, with a free-text field, reference, code and barcode
 * fields, and a DevExpress grid whose data and search logic live in SearshProduitViewModel,
 * attached here as DataContext. Keyboard handlers turn Enter into a search when pressed in a
 * filter field and into a confirmation elsewhere, turn F5 into a confirmation, and turn Up and
 * Down into moves of the grid's current item, so results can be browsed without leaving a text
 * box. On load, column headers and labels may switch to Viewarabe resources with a right-to-left
 * grid, the text columns' auto-filter mode follows mydbinit.modefiltreprod, and a rights check
 * decides whether the supplier column shows. Most handlers swallow exceptions in empty catch
 * blocks.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using DevExpress.Xpf.Editors;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour SearshProduitView.xaml
    /// </summary>
    public partial class SearshProduitView : Window
    {
        /// <summary>
        /// Focus is set before the view model exists. An exception from loading the XAML, setting
        /// focus or building the view model is shown in a message box instead of escaping the
        /// constructor.
        /// </summary>
        public SearshProduitView()
        {
            try
            {
                InitializeComponent();
                setmyfocus();
                this.DataContext = new SearshProduitViewModel(this);

            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Picks the starting field from the shared setting mydbinit.searchprodindex: 0 is
        /// PART_TextBox, 1 reference, 2 code and 3 barcode. Any other value leaves focus where it
        /// is. The view model copies the same setting into Selectedindexsearch.
        /// </summary>
        void setmyfocus()
        {
            try
            {
            
                switch (mydbinit.searchprodindex)
                {
                    case 0:
                        PART_TextBox.Focus();
                        break;
                    case 1:
                        txtref.Focus();
                        break;
                    case 2:
                        txtcode.Focus();
                        break;
                    case 3:
                        txtbarcode.Focus();
                        break;
                }
            }
            catch (Exception)
            {


            }

        }

        /// <summary>
        /// Empties the four filter fields and returns focus to the configured field. It does not
        /// run a new search, so the grid keeps its current results until the next one.
        /// </summary>
        private void PART_Clear_Click(object sender, RoutedEventArgs e)
        {
            try
            {
              
                PART_TextBox.Clear();
                txtbarcode.Clear();
                txtcode.Clear();
                txtref.Clear();
                setmyfocus();
            }
            catch (Exception)
            {


            }
        }

        /// <summary>
        /// Tells the caller through DialogResult false that nothing was chosen.
        /// </summary>
        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            Close();
        }

        private void buttonUP_Click(object sender, RoutedEventArgs e)
        {
            try
            {
               

                var itemsview = CollectionViewSource.GetDefaultView(gridControl.ItemsSource);
                // The position check keeps the current item on the first row instead of stepping
                // before it.
                if (itemsview.CurrentPosition > 0)
                    itemsview.MoveCurrentToPrevious();
                    // This null check is not governed by the position test above, so the current
                    // row is scrolled into view whether or not a move happened.
                    if (itemsview.CurrentItem != null)
                        gridControl.View.ScrollIntoView(itemsview.CurrentItem);
            }
            catch (Exception)
            {

            }
        }

        private void buttondown_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var numberscrol = mydbinit.ScrollSpeed;

                var itemsview = CollectionViewSource.GetDefaultView(gridControl.ItemsSource);
                    // Moving past the last row leaves the view with no current item, so nothing is
                    // scrolled. A later Up from that state goes back to the last row.
                    itemsview.MoveCurrentToNext();
                    if (itemsview.CurrentItem != null)
                        gridControl.View.ScrollIntoView(itemsview.CurrentItem);
            }
            catch (Exception)
            {
            }
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws unless the left mouse button is down, so presses of other
                // buttons end in the empty catch.
                DragMove();
            }
            catch (Exception)
            {
            }
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            try
            {
                KeyboardManager.LaunchOnScreenKeyboard();
            }
            catch (Exception)
            {

            }
        }

        private void LayoutItem_KeyUp(object sender, KeyEventArgs e)
        {

        }

        /// <summary>
        /// Enter in a filter field runs the search. Up and Down move through results without
        /// leaving the field and are marked handled. Enter is not marked handled, so it also
        /// bubbles to mywindow_KeyDown.
        /// </summary>
        private void PART_TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                
                if (e.Key == Key.Enter)
                {
                    (this.DataContext as SearshProduitViewModel).filter(null);
                }
                else if (e.Key == Key.Up)
                {

                    // This is the same upward move as buttonUP_Click. Marking the key handled
                    // stops mywindow_KeyDown from moving the row a second time.
                    var itemsview = CollectionViewSource.GetDefaultView(gridControl.ItemsSource);
                    if (itemsview.CurrentPosition > 0)
                        itemsview.MoveCurrentToPrevious();
                    if (itemsview.CurrentItem != null)
                        gridControl.View.ScrollIntoView(itemsview.CurrentItem);
                    e.Handled = true;
                }
                else if (e.Key == Key.Down)
                {
                    // Handled is set first so that, even if the move fails, the window handler
                    // does not repeat it.
                    e.Handled = true;
                    try
                    {
                        var itemsview = CollectionViewSource.GetDefaultView(gridControl.ItemsSource);
                        itemsview.MoveCurrentToNext();
                        if (itemsview.CurrentItem != null)
                            gridControl.View.ScrollIntoView(itemsview.CurrentItem);
                    }
                    catch (Exception)
                    {
                    }
                }

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// This window-level handler receives keys that bubble up from any child. For Enter or F5
        /// inside the grid, the view model's PreviewKeyDown handler on the grid has already called
        /// Myvalide before this runs.
        /// </summary>
        private void mywindow_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    // e.Source tells where Enter came from. From a TextEdit filter field it runs
                    // the search; from anything else it confirms the selected product through
                    // Myvalide, which hands it over and closes the window.
                    if (e.Source is TextEdit)
                    {
                        (this.DataContext as SearshProduitViewModel).filter(null);
                    }
                    else
                    {
                        if (this.DataContext == null)
                            return;
                        if (this.DataContext is SearshProduitViewModel)
                        {
                            (this.DataContext as SearshProduitViewModel).Myvalide(this);
                        }
                    }
                }
                else if (e.Key == Key.F5)
                {

                    // Handled is set before the DataContext checks, so F5 is consumed even when
                    // there is no view model.
                    e.Handled = true;
                    if (this.DataContext == null)
                        return;
                    if (this.DataContext is SearshProduitViewModel)
                    {
                        (this.DataContext as SearshProduitViewModel).Myvalide(this);
                    }
                }
                else if (e.Key == Key.Up)
                {

                    // Up and Down reaching this handler come from outside the filter fields, which
                    // mark their own arrows handled. They move the grid the same way the arrow
                    // buttons do.
                    var itemsview = CollectionViewSource.GetDefaultView(gridControl.ItemsSource);
                    if (itemsview.CurrentPosition > 0)
                        itemsview.MoveCurrentToPrevious();

                    if (itemsview.CurrentItem != null)
                        gridControl.View.ScrollIntoView(itemsview.CurrentItem);
                }
                else if (e.Key == Key.Down)
                {
                    try
                    {
                        var itemsview = CollectionViewSource.GetDefaultView(gridControl.ItemsSource);
                        itemsview.MoveCurrentToNext();
                        if (itemsview.CurrentItem != null)
                            gridControl.View.ScrollIntoView(itemsview.CurrentItem);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        private void mywindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
               
                // A langueid of 1 replaces grid headers and layout labels with Viewarabe resource
                // strings and mirrors the grid right-to-left. Other values keep the texts from the
                // XAML.
                if (mydbinit.langueid == 1)
                {
                    colcode.Header = Viewarabe.Colcode;
                    colreference.Header = Viewarabe.Colreference;
                    collibelle.Header = Viewarabe.ColProduitNom;
                    colpttc.Header = Viewarabe.ColPrixVente;
                    colstock.Header = Viewarabe.ColStock;
                    colbarcode.Header = Viewarabe.Barcode;
                    colfournisseur.Header = Viewarabe.Fournisseur;
                    gridControl.FlowDirection = FlowDirection.RightToLeft;
                    gridControl.HorizontalAlignment = HorizontalAlignment.Center;
                    lbcode.Label = Viewarabe.Colcode;

                    lbreference.Label = Viewarabe.Colreference;
                    lblibelle.Label = Viewarabe.ColProduitNom;
                    lbbarcode.Label = Viewarabe.Barcode;

                }
                // A modefiltreprod above 0 makes the code, reference and name column auto-filters
                // use Like, while 0 or below uses BeginsWith. The view model's own search tests
                // modefiltreprod == 1 instead.
                colcode.AutoFilterCriteria = (mydbinit.modefiltreprod > 0) ? DevExpress.Data.Filtering.Helpers.ClauseType.Like : DevExpress.Data.Filtering.Helpers.ClauseType.BeginsWith;
                colreference.AutoFilterCriteria = (mydbinit.modefiltreprod > 0) ? DevExpress.Data.Filtering.Helpers.ClauseType.Like : DevExpress.Data.Filtering.Helpers.ClauseType.BeginsWith;
                collibelle.AutoFilterCriteria = (mydbinit.modefiltreprod > 0) ? DevExpress.Data.Filtering.Helpers.ClauseType.Like : DevExpress.Data.Filtering.Helpers.ClauseType.BeginsWith;

                // The two negations cancel out, so the supplier column is visible exactly when
                // verifdroitbyname returns true for showinfoachat.
                var isachatfour = !mydbinit.verifdroitbyname("showinfoachat");
                colfournisseur.Visible = !isachatfour;
            }
            catch (Exception)
            {


            }
        }
    }
}
