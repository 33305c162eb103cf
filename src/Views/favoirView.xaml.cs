/*
 * Code-behind that wires keyboard, tab and editor events to a view model cast from DataContext,
 * which is expected to be a favoirViewModel. Selecting a tab passes that tab's Tag to EditOrder,
 * F11 calls Save, and F5 moves keyboard focus to the next element. Changing the lookfournisseur
 * value fills xsolde and xecheance from the selected fournisseur, or from a departmentContext
 * query by id when no item is selected. The remaining handlers only recolor controls or are empty,
 * and exceptions in the handlers are caught and dropped.
 */
using Galvalia.Model;
using Galvalia.ViewModels;
using System;
using System.IO.Ports;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour favoirView.xaml
    /// </summary>
    public partial class favoirView : UserControl
    {
     

        public favoirView()
        {
            try
            {
                InitializeComponent();
                // The handler is attached after InitializeComponent because tabControl is created
                // there and is null before it.
                tabControl.SelectionChanged += TabControl_SelectionChanged;
            }
            catch (Exception ex)
            { }
        }
        private void TabControl_SelectionChanged(object sender, DevExpress.Xpf.Core.TabControlSelectionChangedEventArgs e)
        {
            try
            {
                // SelectedIndex is -1 while no tab is selected, so nothing is passed to the view
                // model.
                if (tabControl.SelectedIndex < 0)
                    return;
                // The as cast yields null when DataContext is unset or of another type, and
                // EditOrder is then skipped.
                var vm = DataContext as Galvalia.ViewModels.favoirViewModel;
                // The selected tab's Tag is the number the view model gives that tab; a tab
                // without one opens nothing.
                if (vm != null) vm.EditOrder((tabControl.SelectedItem as FrameworkElement)?.Tag);
            }
            catch (Exception ex) { }
        }

        private void TableView_ValidateRow(object sender, GridRowValidationEventArgs e)
        {

        }

        private void TableView_InitNewRow(object sender, InitNewRowEventArgs e)
        {

        }

        private void TableView_InvalidRowException(object sender, InvalidRowExceptionEventArgs e)
        {

        }

        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // F5 behaves like Tab by moving focus to the next element in traversal order.
                if (e.Key == Key.F5)
                {
                    TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Next);
                    UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
                    if (keyboardFocus != null)
                    {
                        keyboardFocus.MoveFocus(request);
                    }
                    // Marking the key handled keeps F5 from also reaching other controls' key
                    // handlers.
                    e.Handled = true;
                }
                else if (e.Key == Key.F11)
                {
                    // Without a DataContext there is no view model to save through.
                    if (this.DataContext == null)
                        return;
                    (this.DataContext as Galvalia.ViewModels.favoirViewModel).Save();

                }
            }
            catch (Exception ex)
            { }
        }

        private void lookUpEditDatabase_Loaded(object sender, RoutedEventArgs e)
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

        private void lookfournisseur_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                // A null or "0" EditValue means no fournisseur is chosen, so both amounts are
                // reset to "0.000".
                if (lookfournisseur.EditValue == null || lookfournisseur.EditValue.ToString() == "0")
                {
                    xsolde.Text = "0.000";
                    xecheance.Text = "0.000";
                    return;
                }
                if (lookfournisseur.SelectedItem != null)
                {
                    var x = lookfournisseur.SelectedItem as fournisseur;
                    // In this format the spaces are literal group separators, e.g. 1234567.5 is
                    // shown as "1 234 567.500".
                    xsolde.Text = x.solde.ToString("### ### ##0.000");
                    xecheance.Text = x.echeance.ToString("### ### ##0.000");
                }
                else if (lookfournisseur.EditValue != null)
                {
                    // When no item is selected but a value is set, the fournisseur is looked up by
                    // id; the cast requires EditValue to be a boxed long.
                    departmentContext dbContext = new departmentContext();
                    var x = dbContext.fournisseurs.Where(x => x.fournisseurid == (long)lookfournisseur.EditValue).FirstOrDefault();
                    xsolde.Text = x.solde.ToString("### ### ##0.000");
                    xecheance.Text = x.echeance.ToString("### ### ##0.000");
                }
            }
            catch (Exception ex)
            { }
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void lookfournisseur_GotFocus(object sender, RoutedEventArgs e)
        {
            // The supplier editor is highlighted while it has focus and reset to white when focus
            // leaves.
            this.lookfournisseur.Background = Brushes.LightPink;

        }

        private void lookfournisseur_LostFocus(object sender, RoutedEventArgs e)
        {
            this.lookfournisseur.Background = Brushes.White;

        }

        private void buttonsave_GotFocus(object sender, RoutedEventArgs e)
        {
            // The save button turns green while focused and returns to its blue color (#2d89ef) on
            // losing focus.
            this.buttonsave.Background = Brushes.LimeGreen;
        }

        private void buttonsave_LostFocus(object sender, RoutedEventArgs e)
        {
            this.buttonsave.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#2d89ef");
        }

        private void buttonnew_MouseMove(object sender, MouseEventArgs e)
        {
            // Moving the mouse over the new button sets it to a dark color, and no handler here
            // restores the previous one.
            this.buttonnew.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#253a51");

        }

        
    }
}
