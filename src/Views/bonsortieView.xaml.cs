/*
 * Code-behind for a user control that intercepts keys before its children see them: Enter moves
 * focus to the next element and F5 saves the bonsortieViewModel found in DataContext. Errors while
 * loading the XAML are caught with no report. Errors from the key handling are shown in an error
 * message box captioned with Title.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour bonsortieView.xaml
    /// </summary>
    public partial class bonsortieView : UserControl
    {
        public bonsortieView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception)
            {
             
            }
        }
        /// <summary>
        /// Used only as the caption of the error message box below; when it has not been set, the
        /// caption is null.
        /// </summary>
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
        /// PreviewKeyDown tunnels, so this runs before the focused editor or grid row can act on
        /// the key.
        /// </summary>
        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Enter behaves like Tab, and being handled, it never reaches the focused control.
                if (e.Key == Key.Enter)
                {
                    TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
                    // When the focused element is null or not a UIElement, focus stays where it
                    // is, yet Enter is still consumed.
                    UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
                    if (keyboardFocus != null)
                    {
                        keyboardFocus.MoveFocus(tRequest);
                    }
                    e.Handled = true;
                }
                else if (e.Key == Key.F5)
                {
                    // The cast yields null when the DataContext is not a bonsortieViewModel, and
                    // the resulting exception is reported below.
                    if ((this.DataContext == null))
                        return;
                    (this.DataContext as ViewModels.bonsortieViewModel).Save();
                }
            }
            catch (Exception ex)
            {
                // Unlike the other views, this reports the error with the Title caption, an OK
                // button and the error icon.
                MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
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
