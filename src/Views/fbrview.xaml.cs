/*
 * Code-behind for an editing form that forwards tab, keyboard and focus events to the fbrViewModel
 * held in DataContext. Selecting a tab passes its index to EditOrder. Enter moves focus to the
 * next control, and F5 calls Save. On load, focus goes to mydate. lookfournisseur and buttonsave
 * change their background colour while they hold focus, which marks the active field.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using vm = Galvalia.ViewModels;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for fbrView.xaml
    /// </summary>
    public partial class fbrView : System.Windows.Controls.UserControl
    {
        public fbrView()
        {
            try
            {
                InitializeComponent();
                // Subscribed after InitializeComponent, because that call creates tabControl;
                // before it, the field is not yet set.
                tabControl.SelectionChanged += TabControl_SelectionChanged;
            }
            catch (Exception ex)
            {
                
            }
        }
        private void TabControl_SelectionChanged(object sender, DevExpress.Xpf.Core.TabControlSelectionChangedEventArgs e)
        {
            try
            {
                // SelectedIndex is -1 when no tab is selected, so that case returns before
                // EditOrder is called.
                if (tabControl.SelectedIndex < 0)
                    return;
                var dataContext = DataContext as vm.fbrViewModel;
                // The null-conditional call turns a null or differently typed DataContext into a
                // no-op.
                dataContext?.EditOrder(tabControl.SelectedIndex);
            }
            catch (Exception ex)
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
        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    // Enter behaves like Tab: focus moves to the next element in tab order.
                    // Setting Handled stops the focused control from also receiving Enter.
                    TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Next);
                    if (Keyboard.FocusedElement is UIElement)
                    {
                        (Keyboard.FocusedElement as UIElement).MoveFocus(request);
                    }
                    e.Handled = true;
                }
                else if (e.Key == Key.F5)
                {
                    // Only a null DataContext is screened here. F5 leaves e.Handled unset, so the
                    // key event still continues after Save runs.
                    if (DataContext == null)
                        return;
                    var dataContext = DataContext as vm.fbrViewModel;
                    dataContext.Save();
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
        private void DXTabControl_SelectionChanged_3(object sender, DevExpress.Xpf.Core.TabControlSelectionChangedEventArgs e)
        {

        }
        private void lookfournisseur_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {

        }
        private void lookfournisseur_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {

        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            mydate.Focus();
        }
        private void lookfournisseur_GotFocus(object sender, RoutedEventArgs e)
        {
            lookfournisseur.Background = Brushes.LightPink;
        }
        private void lookfournisseur_LostFocus(object sender, RoutedEventArgs e)
        {
            lookfournisseur.Background = Brushes.White;
        }
        private void buttonsave_GotFocus(object sender, RoutedEventArgs e)
        {
            buttonsave.Background = Brushes.LimeGreen;


        }
        private void buttonsave_LostFocus(object sender, RoutedEventArgs e)
        {

            // Restores the normal colour by parsing the hex string #2d89ef through BrushConverter
            // into a SolidColorBrush each time focus leaves the button.
            buttonsave.Background = (SolidColorBrush)(new BrushConverter().ConvertFrom("#2d89ef"));


        }
    }
}
