/*
 * Window editing a delivery document through a cblViewModel assigned to its DataContext. Enter
 * moves focus to the next control and F5 saves. The save button turns LimeGreen while focused and
 * takes back buttonnew's background when focus leaves. Closing the window calls App.ClearMemoire,
 * and a button closes it.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Galvalia.ViewModels;
using Galvalia.Views.Journal;
using Syncfusion.UI.Xaml.Grid;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;


namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour cbl2View.xaml
    /// </summary>
    public partial class cbl2View : Window
    {
          
        public cbl2View()
        {
            try
            {
                this.InitializeComponent();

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


        /// <summary>
        /// Unlike the other handlers, an exception here is shown to the user in a MessageBox.
        /// </summary>
        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
                    UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;

                    if (keyboardFocus != null)
                        keyboardFocus.MoveFocus(tRequest);

                    e.Handled = true;

                }
                else if (e.Key == Key.F5)
                {
                    // The DataContext is cast with "as", so F5 only saves when a cblViewModel is
                    // bound.
                    if (DataContext == null) return;
                    (DataContext as cblViewModel).Save();

                }

            }
            catch (Exception ex) { System.Windows.MessageBox.Show(ex.Message); }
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

        private void lookclient_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
          
        }


        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
          
        }

       
       

        private void buttonsave_GotFocus(object sender, RoutedEventArgs e)
        {
            // Highlights the save button while it has focus.
            buttonsave.Background = Brushes.LimeGreen;
        }

        private void buttonsave_LostFocus(object sender, RoutedEventArgs e)
        {
            // Copies buttonnew's background so the save button looks like its neighbour again.
            buttonsave.Background = buttonnew.Background;
        }

        private void sfMultiColumn_PopupOpening(object sender, PopupOpeningEventArgs e)
        {

        }

        private void sfMultiColumn_PopupOpened(object sender, PopupOpenedEventArgs e)
        {

        }

        /// <summary>
        /// Runs App.ClearMemoire once the window has closed.
        /// </summary>
        private void mycbl_Closed(object sender, EventArgs e)
        {
            App.ClearMemoire();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
