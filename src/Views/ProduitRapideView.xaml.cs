/*
 * A small window for entering a product quickly. The product label field gets focus on open, Enter
 * moves focus to the next control, one button launches the Windows on-screen keyboard and another
 * closes the window. Pressing the mouse anywhere on the window drags it. Errors in these handlers
 * are swallowed, except constructor errors, which are shown in a message box.
 */
using Galvalia.Model;
using DevExpress.Xpf.Core;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Diag = System.Diagnostics;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for ProduitRapideView.xaml
    /// </summary>
    public partial class ProduitRapideView : Window
    {
        public ProduitRapideView( )
        {
            try
            {
                InitializeComponent();
                myprodlib.Focus();
            }
            catch (Exception exc)
            {
                DXMessageBox.Show(exc.Message);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    FocusNavigationDirection focusDirection = FocusNavigationDirection.Next;
                    // MoveFocus takes a TraveralReqest as its argument.
                    TraversalRequest request = new TraversalRequest(focusDirection);
                    // Gets the element with keyboard focus.
                    UIElement elementWithFocus = Keyboard.FocusedElement as UIElement;
                    // Change keyboard focus.
                    if (elementWithFocus != null)
                    {
                        elementWithFocus.MoveFocus(request);
                    }

                    // Marking Enter as handled stops it from reaching the control that had focus,
                    // so Enter only moves to the next field.
                    e.Handled = true;
                }
            }
            catch (Exception)
            {
            }
        }

        private void showkeybord_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Diag.Process.Start("osk.exe");
            }
            catch (Exception exc)
            {
            }
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left mouse button is not down, for example on a right
                // click; the empty catch absorbs that.
                this.DragMove();
            }
            catch (Exception)
            {
            }
        }
    }
}
