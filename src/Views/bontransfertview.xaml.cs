/*
 * Code-behind for a WPF user control that drives keyboard entry, saving, save-button highlighting
 * and cleanup on close. Enter moves focus to the next element, F5 calls Save on the data context
 * as cblViewModel, and any exception from those keys is shown in a message box. On load, focus
 * starts on mydate.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Galvalia.ViewModels;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour bontransfertview.xaml
    /// </summary>
    public partial class bontransfertView : UserControl
    {
        public bontransfertView()
        {
            try
            {
                InitializeComponent();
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
                if (e.Key == Key.Enter)
                {
                    // Next follows tab order, so Enter steps from one field to the following one,
                    // like Tab.
                    TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Next);
                    var keyboardFocus = Keyboard.FocusedElement;
                    UIElement element = keyboardFocus as UIElement;
                    // A focused element that is not a UIElement, or no focus at all, moves
                    // nothing, but the key is still marked handled.
                    if (element != null)
                    {
                        element.MoveFocus(request);
                    }
                    // Marking Enter handled keeps it from reaching the focused editor or grid.
                    e.Handled = true;
                }else if(e.Key == Key.F5)
                {
                    // With no data context, F5 does nothing.
                    if (DataContext == null) return;

                    (DataContext as cblViewModel).Save();
                    
                }
            }
            catch (Exception ex)
            {
                // Covers failures from both the focus move and Save.
                MessageBox.Show(ex.Message);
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
        private void lookclient_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any error while focusing is ignored, so loading still completes.
                this.mydate.Focus();
            }catch(Exception) { }
        }

        private void buttonsave_GotFocus(object sender, RoutedEventArgs e)
        {
            // The save button shows lime green only while it holds focus.
            buttonsave.Background = System.Windows.Media.Brushes.LimeGreen;
        }

        private void buttonsave_LostFocus(object sender, RoutedEventArgs e)
        {
            // Copying buttonnew's background gives both buttons the same look once focus leaves.
            buttonsave.Background = buttonnew.Background;
        }

        private void sfMultiColumn_PopupOpening(object sender, Syncfusion.UI.Xaml.Grid.PopupOpeningEventArgs e)
        {

        }

        private void sfMultiColumn_PopupOpened(object sender, Syncfusion.UI.Xaml.Grid.PopupOpenedEventArgs e)
        {

        }

        private void mycbl_Closed(object sender, EventArgs e)
        {
            // Runs when mycbl closes.
            App.ClearMemoire();
        }
    }
}
