/*
 * Code-behind for a WPF user control that passes UI events to an fblViewModel taken from its
 * DataContext. The view model is cached in MyDataContext, and each handler that needs it reads
 * DataContext again while the cache is still null. Changing tabs sends the tab's Tag to EditOrder.
 * Enter moves focus forward and F5 calls Save. A link opens a freglementfact dialog with figures
 * from the view model's Entity and calls myrefresh when the dialog closes. Several handlers are
 * empty.
 */
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.Native;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour fblView.xaml
    /// </summary>
    public partial class fblView : UserControl
    {
        /// <summary>
        /// Cached view model; it stays null until the cast from DataContext succeeds, so handlers
        /// retry the cast before using it.
        /// </summary>
        fblViewModel MyDataContext;
        public fblView()
        {
            try
            {
                InitializeComponent();
                tabControl.SelectionChanged += TabControl_SelectionChanged;
                if (MyDataContext == null)
                {
                    // DataContext may not be assigned yet while the constructor runs, so this cast
                    // can give null and later handlers repeat it.
                    MyDataContext = this.DataContext as fblViewModel;
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Forwards the selected tab's Tag (the number the view model gives that tab) to EditOrder.
        /// An index of -1, meaning no tab is selected, is ignored.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, TabControlSelectionChangedEventArgs e)
        {
            try
            {
                if (tabControl.SelectedIndex < 0) return;
                if (MyDataContext == null)
                {
                    MyDataContext = this.DataContext as fblViewModel;
                }
                if (MyDataContext != null)
                {
                    // When the selected item is not a FrameworkElement, the null-conditional makes
                    // EditOrder receive null instead of a Tag.
                    MyDataContext.EditOrder((tabControl.SelectedItem as FrameworkElement)?.Tag);
                }
            }
            catch (Exception e1)
            {

            }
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
                if (e.Key == Key.Enter)
                {
                    // Enter acts like Tab: focus moves to the next element in tab order, and
                    // marking the event handled keeps the focused control from also processing
                    // Enter.
                    TraversalRequest r = new TraversalRequest(FocusNavigationDirection.Next);
                    UIElement focused =
                        (Keyboard.FocusedElement as UIElement);
                    if (focused != null)
                        focused.MoveFocus(r);

                    e.Handled = true;
                }
                else if (e.Key == Key.F5)
                {
                    // If DataContext is set but is not an fblViewModel, the `as` cast gives null
                    // and the Save call throws into the catch below.
                    if (DataContext == null) return;
                    (this.DataContext as fblViewModel).Save();
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void lookUpEditDatabase_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void lookUpEditDatabase_PopupOpening(object sender, DevExpress.Xpf.Editors.OpenPopupEventArgs e)
        {

        }

        private void DXTabControl_SelectionChanged_3(object sender, TabControlSelectionChangedEventArgs e)
        {

        }

        private void lookfournisseur_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {

        }

        private void lookfournisseur_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {

        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Puts keyboard focus on the supplier lookup once the control has loaded.
            lookfournisseur.Focus();
        }

        private void lookfournisseur_GotFocus(object sender, RoutedEventArgs e)
        {

        }

        private void lookfournisseur_LostFocus(object sender, RoutedEventArgs e)
        {

        }

        private void buttonsave_GotFocus(object sender, RoutedEventArgs e)
        {
            // Highlights the save button while it holds keyboard focus; LostFocus below puts back
            // the fixed hex brush.
            buttonsave.Background = Brushes.LimeGreen;
            
        }

        private void buttonsave_LostFocus(object sender, RoutedEventArgs e)
        {
            buttonsave.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#253a51");
        }

        private void buttonnew_MouseMove(object sender, MouseEventArgs e)
        {
            // Applies the same hex brush that the save button gets when it loses focus.
            buttonnew.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#253a51");
        }

        private void Cmpp_Closed(object sender, EventArgs e)
        {
            try
            {
                // Runs when the payment dialog closes and asks the view model to reload through
                // myrefresh.
                MyDataContext.myrefresh();
            }
            catch (Exception ex)
            {

            }
        }

        private void linkreglement_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MyDataContext == null)
                {
                    MyDataContext = this.DataContext as fblViewModel;
                }
                // The dialog opens only while the view model reports Isedit.
                if (!MyDataContext.Isedit) return;
                // Passes a literal 2, the entity's netapayer, fblid, fournisseurid, totalttc and a
                // literal 0, in the order the freglementfact constructor takes them.
                freglementfact cmpp = new freglementfact(2,MyDataContext.Entity.netapayer, MyDataContext.Entity.fblid, MyDataContext.Entity.fournisseurid, MyDataContext.Entity.totalttc, 0);
                // Closed must be subscribed before ShowDialog, because ShowDialog blocks until the
                // window has already closed.
                cmpp.Closed += Cmpp_Closed;
                cmpp.ShowDialog();
            }
            catch (Exception ex)
            {

            }
        }
    }
}
