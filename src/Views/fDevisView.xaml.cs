/*
 * Code-behind for an editing view backed by fdevisViewModel. It forwards tab changes to EditOrder,
 * saves on F5, and turns Tab into a move to the next focusable element. When the supplier lookup
 * changes, it fills the balance and due-amount boxes from the selected item, or from a database
 * lookup when no item is selected. Focus changes recolour the lookup and the save button. Most
 * handlers swallow every exception, so failures leave the screen unchanged without any message.
 */
using Galvalia.Model;
using Galvalia.ViewModels;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for fdevisView.xaml
    /// </summary>
    public partial class fdevisView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// If InitializeComponent throws, the exception is swallowed and the tab handler is never
        /// attached.
        /// </summary>
        public fdevisView()
        {
            try
            {
                InitializeComponent();

                // Subscribed only after InitializeComponent, because tabControl exists only once
                // the XAML is loaded.
                tabControl.SelectionChanged += TabControl_SelectionChanged;
            }
            catch (Exception)
            {
            }


        }
        private void TabControl_SelectionChanged(object sender, DevExpress.Xpf.Core.TabControlSelectionChangedEventArgs e)
        {
            try
            {
                // SelectedIndex is -1 when no tab is selected, so EditOrder is not called in that
                // state.
                if (tabControl.SelectedIndex < 0)
                {
                    return;
                }



                // Only an fdevisViewModel data context reacts. If SelectedItem is not a
                // FrameworkElement, null is passed to EditOrder.
                if (this.DataContext is fdevisViewModel content)
                {
                    // The selected tab's Tag is the number the view model gives that tab.
                    content.EditOrder((tabControl.SelectedItem as FrameworkElement)?.Tag);
                }



            }
            catch (Exception)
            {
            }


        }
        private void TableView_ValidateRow(object sender, DevExpress.Xpf.Grid.GridRowValidationEventArgs e)
        {

        }

        private void TableView_InitNewRow(object sender, DevExpress.Xpf.Grid.InitNewRowEventArgs e)
        {

        }

        private void TableView_InvalidRowException(object sender, DevExpress.Xpf.Grid.InvalidRowExceptionEventArgs e)
        {

        }

        /// <summary>
        /// Handled at the preview stage so it runs before the focused control acts on the key.
        /// </summary>
        private void view_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                // Tab moves focus to the next element in navigation order. The key is marked
                // handled even when no UIElement has focus, so the control never processes Tab
                // itself.
                if (e.Key == System.Windows.Input.Key.Tab)
                {

                    TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
                    if (Keyboard.FocusedElement is UIElement keyboardFocus)
                    {
                        keyboardFocus.MoveFocus(tRequest);
                    }
                    e.Handled = true;
                }
                else if (e.Key == System.Windows.Input.Key.F5)
                {

                    // F5 does nothing without a data context. Otherwise Save runs on the view
                    // model, and any exception it raises is caught and ignored below.
                    if (this.DataContext == null)
                        return;

                    (this.DataContext as fdevisViewModel).Save();
                }

            }
            catch (Exception)
            {

            }
        }

        private void lookUpEditDatabase_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        private void lookUpEditDatabase_PopupOpening(object sender, DevExpress.Xpf.Editors.OpenPopupEventArgs e)
        {
        }

        private void DXTabControl_SelectionChanged_3(object sender, DevExpress.Xpf.Core.TabControlSelectionChangedEventArgs e)
        {

        }

        private void lookfournisseur_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Fills xsolde and xecheance for the chosen supplier. It tries three paths in order:
        /// reset, selected item, database lookup.
        /// </summary>
        private void lookfournisseur_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                // A null value or one whose text is "0" resets both boxes to "0.000" without
                // touching the database.
                if (lookfournisseur.EditValue == null || lookfournisseur.EditValue.ToString() == "0")
                {
                    xsolde.Text = "0.000";
                    xecheance.Text = "0.000";
                    return;
                }
                // A selected item is used directly, so no query is needed.
                if (lookfournisseur.SelectedItem != null)
                {
                    fournisseur frs = lookfournisseur.SelectedItem as fournisseur;
                    // Spaces in the pattern are literal and # are digit placeholders. For example,
                    // 1234567.5 gives "1 234 567.500", with the current culture's decimal
                    // separator.
                    xsolde.Text = frs.solde.ToString("### ### ##0.000");
                    xecheance.Text = frs.echeance.ToString("### ### ##0.000");
                }
                else
                {

                    // Reached only when an id is set but no item is selected. Any exception from
                    // the query, or from the cast to long at the next step, is swallowed and
                    // leaves both boxes as they were.
                    departmentContext dbcontext = new();
                    if (lookfournisseur.EditValue != null)
                    {
                        // EditValue must hold a boxed long for this cast to succeed.
                        fournisseur result = dbcontext.fournisseurs.Where(x => x.fournisseurid == (long)lookfournisseur.EditValue).FirstOrDefault();
                        xsolde.Text = result.solde.ToString("### ### ##0.000");
                        xecheance.Text = result.echeance.ToString("### ### ##0.000");
                    }
                }
            }
            catch (Exception)
            {


            }
        }

        /// <summary>
        /// When the control loads, keyboard focus starts on the date field.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            mydate.Focus();
        }

        private void lookfournisseur_GotFocus(object sender, RoutedEventArgs e)
        {
            // While it has focus, the lookup is pink; leaving focus turns it white again.
            lookfournisseur.Background = Brushes.LightPink;
        }

        private void lookfournisseur_LostFocus(object sender, RoutedEventArgs e)
        {
            lookfournisseur.Background = Brushes.White;
        }

        private void buttonsave_GotFocus(object sender, RoutedEventArgs e)
        {
            // While it has focus, the save button is green; leaving focus restores the colour
            // given by the hex string below.
            buttonsave.Background = Brushes.LimeGreen;
        }

        private void buttonsave_LostFocus(object sender, RoutedEventArgs e)
        {
            buttonsave.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#2d89ef");
        }
    }

}
