/*
 * Code-behind for an order-editing screen that forwards user actions to the cbrViewModel held in
 * DataContext. The view is cast to cbrViewModel afresh on each use rather than cached. Changing
 * the tab selection asks the view model to edit the order at that tab's index. Function keys
 * trigger save, document creation and printing. Focus and mouse events recolor the save and new
 * buttons.
 */
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.LookUp;
using Galvalia.Models;
using Galvalia.ViewModels;
using MailKit.Search;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;


namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for cbrView.xaml
    /// </summary>
    public partial class cbrView : UserControl
    {
        public cbrView()
        {
            try
            {
                // The tabControl field exists only after InitializeComponent, so the handler must
                // be attached after it; any exception here is caught and discarded, so
                // construction still completes.
                InitializeComponent();
                tabControl.SelectionChanged += TabControl_SelectionChanged;
            }
            catch (Exception) {}
        }

        private void TabControl_SelectionChanged(object sender, TabControlSelectionChangedEventArgs e)
        {
            try
            {
                // SelectedIndex is -1 when no tab is selected, and returning here keeps -1 from
                // reaching EditOrder.
                if (tabControl.SelectedIndex < 0) return;
                cbrViewModel view = this.DataContext as cbrViewModel;

                if (view != null) 
                {
                    // The tab index goes straight to EditOrder, so selecting the second tab calls
                    // EditOrder(1).
                    view.EditOrder(tabControl.SelectedIndex);
                }
                
            }
            catch (Exception) { }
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
                // Tab moves focus to the next element, and setting Handled stops the key from
                // being processed further by the focused control.
                if (e.Key == Key.Tab)
                {
                    TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Next);
                    UIElement element = Keyboard.FocusedElement as UIElement;
                    if (element != null) element.MoveFocus(request);
                    e.Handled = true;
                    return;
                }
                else if (e.Key == Key.F5)
                {
                    // The filter shows a message box only when DataContext is a cbrViewModel; with
                    // another type the cast yields null, the resulting exception fails the filter
                    // and the outer catch drops it.
                    if (this.DataContext == null) return;

                    try
                    {
                        (this.DataContext as cbrViewModel).Save();
                    }
                    catch (Exception ex) when (this.DataContext is cbrViewModel)
                    {
                        MessageBox.Show(ex.Message, "Save", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else if (e.Key == Key.F1)
                {
                    // F1 asks the view model to create a document of kind "cbr".
                    if (this.DataContext == null) return;

                    (this.DataContext as cbrViewModel).CreateDocument("cbr");
                }
                else if (e.Key == Key.F2)
                {
                    // F2 prints the current document with the "etat_cbr" layout and F3 with
                    // "etat_ticket".
                    if (this.DataContext == null) return;
                    (this.DataContext as cbrViewModel).MyPrint("etat_cbr");
                }
                else if (e.Key == Key.F3)
                {
                    if (this.DataContext == null) return;

                    (this.DataContext as cbrViewModel).MyPrint("etat_ticket");
                }
            }
            catch (Exception) { }
        }


        private void lookUpEditDatabase_Loaded(object sender, RoutedEventArgs e)//not used
        {
            
        }

        private void lookUpEditDatabase_PopupOpening(object sender, OpenPopupEventArgs e)//not used
        {
         
        }
        private void DXTabControl_SelectionChanged_3(object sender, TabControlSelectionChangedEventArgs e)
        {
           
        }

        private void lookclient_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {

        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Focusing the client lookup on load puts the keyboard there first.
                lookclient.Focus();
            }
            catch (Exception) { }
        }

        private void buttonsave_GotFocus(object sender, RoutedEventArgs e)
        {
            // Lime green marks the save button while it has keyboard focus.
            buttonsave.Background=Brushes.LimeGreen;
        }

        private void buttonsave_LostFocus(object sender, RoutedEventArgs e)
        {
            // On losing focus the save button takes whatever background buttonnew has at that
            // moment, not a fixed color.
            buttonsave.Background = buttonnew.Background;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
 
        }

        private void buttonnew_MouseMove(object sender, MouseEventArgs e)
        {
            // Moving the mouse over buttonnew copies buttontkprint's current background onto it.
            buttonnew.Background = buttontkprint.Background;

        }
    }
}
