/*
 * Code-behind for the order-editing view, which forwards user actions to an fcommandeViewModel
 * taken from DataContext. After the XAML loads, the constructor subscribes to the tab control, so
 * each tab switch asks the view model to edit the order tied to that tab's Tag. A preview key
 * handler makes Enter move focus forward and F5 save. Focus handlers recolour the supplier lookup
 * and the save button so the focused one stands out. Exceptions in the constructor and in the tab
 * switch are discarded, while those from the key handler are shown in a message box.
 */
using Galvalia.ViewModels;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.ConditionalFormatting;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for fcommandeView.xaml
    /// </summary>
    public partial class fcommandeView : UserControl
    {
        public fcommandeView()
        {
            try
            {
                InitializeComponent();
                // Subscribing after InitializeComponent means tabControl already exists. If
                // InitializeComponent throws, the subscription is skipped, and switching tabs then
                // opens nothing.
                tabControl.SelectionChanged += (TabControl_SelectionChanged);
            }
            catch (Exception ex) { }
        }

        private void TabControl_SelectionChanged(object sender, TabControlSelectionChangedEventArgs e)
        {
            try
            {
                // SelectedIndex is -1 when no tab is selected, for example after the tabs are
                // cleared, so EditOrder is not called with an empty selection.
                if (tabControl.SelectedIndex < 0) { return; }
                var dc = DataContext as fcommandeViewModel;
                if (dc != null)
                {
                    // The selected tab's Tag is the number the view model gives that tab; a tab
                    // without one opens nothing.
                    dc.EditOrder((tabControl.SelectedItem as FrameworkElement)?.Tag);
                }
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
                // Enter acts like Tab, moving focus to the next element in traversal order.
                // Handling it here stops the key from being routed further, so the focused control
                // never acts on Enter itself.
                if (e.Key == Key.Enter)
                {
                    TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
                    // FocusedElement can be null or an element that is not a UIElement. Focus then
                    // stays where it is, but Enter is still consumed.
                    UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
                    if (keyboardFocus != null)
                    {
                        keyboardFocus.MoveFocus(tRequest);
                    }
                    e.Handled = true;
                }
                else
                if (e.Key == Key.F5)
                {
                    // With a DataContext that is not an fcommandeViewModel, the cast yields null
                    // and the throw is reported by the catch below, so F5 saves nothing.
                    if (DataContext == null) { return; }
                    (DataContext as fcommandeViewModel).Save();
                }

            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

        private void lookUpEditDatabase_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void lookUpEditDatabase_PopupOpening(object sender, OpenPopupEventArgs e)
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
                // Focusing the supplier lookup on load lets typing start there, and it triggers
                // the pink focus colour below.
                lookfournisseur.Focus();
        }

        private void lookfournisseur_GotFocus(object sender, RoutedEventArgs e)
        {
            // This handler and the LostFocus handler form a pair: pink while focused, white
            // otherwise.
            lookfournisseur.Background = System.Windows.Media.Brushes.LightPink;
        }

        private void lookfournisseur_LostFocus(object sender, RoutedEventArgs e)
        {
            lookfournisseur.Background = System.Windows.Media.Brushes.White;
        }

        private void buttonsave_GotFocus(object sender, RoutedEventArgs e)
        {
            // Green while focused; LostFocus restores #2d89ef.
            buttonsave.Background = System.Windows.Media.Brushes.LimeGreen;
        }

        private void buttonsave_LostFocus(object sender, RoutedEventArgs e)
        {
            buttonsave.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#2d89ef");
        }

        private void buttonnew_MouseMove(object sender, MouseEventArgs e)
        {
            // This runs on every mouse move over the button, and nothing shown here restores the
            // earlier background.
            buttonnew.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#253a51");
        }
    }



    public class MyDataObject
    {
        public string Property1 { get; set; }
        public int Property2 { get; set; }
    }
}
