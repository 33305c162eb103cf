/*
 * Code-behind for a user control that intercepts keys before its children see them: Enter moves
 * focus to the next element and F5 saves the bonentreeViewModel found in DataContext. Errors
 * raised while loading the XAML are caught with no report, and errors from the key handling are
 * shown in a message box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour bonentreeView.xaml
    /// </summary>
    public partial class bonentreeView : UserControl
    {
        public bonentreeView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception)
            {
             
            }
        }
        public string Title { get; set; }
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
        /// PreviewKeyDown is a tunnelling event, so this runs before the focused editor or grid row
        /// receives the key and can stop it from ever reaching them.
        /// </summary>
        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Enter acts like Tab here, and marking it handled stops the focused control from
                // also processing it.
                if (e.Key == Key.Enter)
                {
                    TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
                    // FocusedElement can be null or an element that is not a UIElement; in both
                    // cases focus stays put, but Enter is still consumed.
                    UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
                    if (keyboardFocus != null)
                    {
                        keyboardFocus.MoveFocus(tRequest);
                    }
                    e.Handled = true;
                }
                else if (e.Key == Key.F5)
                {
                    // The cast yields null when the DataContext is not a bonentreeViewModel, and
                    // the resulting exception is reported below.
                    if ((this.DataContext == null))
                        return;
                    (this.DataContext as ViewModels.bonentreeViewModel).Save();
                }
            }
            catch (Exception ex)
            {
                // Shows only the exception text, with no caption or icon, and leaves the control
                // as it was.
                MessageBox.Show(ex.Message);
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
    }
}
