/*
 * Drives the credit-settlement dialog, whose DataContext is expected to be a
 * ReglementcreditViewModel. Enter on key-down moves focus to the next control, Enter on key-up in
 * the grid submits the payment, a button opens the on-screen keyboard, and pressing the mouse on
 * the window drags it.
 */
using DevExpress.Xpf.Core;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Syncfusion.Windows.Shared;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for reglementcredit.xaml
    /// </summary>
    public partial class Reglementcredit : Window
    {
        public Reglementcredit()
        {
            try
            {

                InitializeComponent();
                // Focus goes to myspin2 at start, and the on-screen keyboard handler returns it
                // there; any error while building the window is shown in a message box.
                Util.FocusThatWorks(myspin2);
            }
            catch (Exception es)
            {

                DXMessageBox.Show(es.Message);
            }


        }

     
        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Only the key-down is marked handled, so the Enter key-up still bubbles to
                // Grid_KeyUp and validates after focus has moved.
                if (e.Key == Key.Enter)
                {
                    var request = new TraversalRequest(FocusNavigationDirection.Next);
                    UIElement tb = Keyboard.FocusedElement as UIElement;
                    if (tb != null)
                    {

                        tb.MoveFocus(request);


                    }

                    e.Handled = true;
                }

            }
            catch (Exception)
            {

            }
        }

        private void Grid_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                  
                    (this.DataContext as ReglementcreditViewModel).ValiderReglementCredit(this);
                }
            }
            catch (Exception es)
            {

                DXMessageBox.Show(es.Message);
            }
        }

        private void showkeybord_Click(object sender, RoutedEventArgs e)
        {
            try
            {


                KeyboardManager.LaunchOnScreenKeyboard();
                myspin2.Focus();

            }
            catch (Exception)
            {
            }
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left mouse button is not down, for example on a right
                // click, and that error is ignored.
                DragMove();
            }
            catch (Exception)
            {
            }
        }
    }
}
