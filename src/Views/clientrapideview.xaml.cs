/*
 * Code-behind for a quick client entry window. A flag starts false and is set true once the second
 * or third spin editor reports a value change; three change handlers return early while it is
 * false and do nothing further once it is true. Tab moves focus forward, one button opens the
 * on-screen keyboard, one closes unconditionally and another closes only when the name box has
 * text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour clientrapideview.xaml
    /// </summary>
    public partial class clientrapideView : Window
    {
     /// <summary>
     /// No handler here sets this back to false once a value change has set it.
     /// </summary>
     private bool bloquerchange = false;
        public clientrapideView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception) { }
        }

        private void myspin1_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void myspin2_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (bloquerchange == false) return;
                
            }
            catch (Exception) { }
        }

        private void myspin3_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (bloquerchange == false) return;
              
            }
            catch (Exception) { }
        }

      
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void myspin1_ValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (bloquerchange == false) return;
             
            }
            catch (Exception) { }
        }

        private void myPopupRemise_KeyDown(object sender, KeyEventArgs e)
        {

        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == System.Windows.Input.Key.Tab)
                {
                    var tRequest = new TraversalRequest(FocusNavigationDirection.Next);

                    var focusedElement = Keyboard.FocusedElement as UIElement;

                    if (focusedElement != null)
                    {
                        focusedElement.MoveFocus(tRequest);
                    }

                    // Marking the key handled stops the default Tab navigation from moving focus a
                    // second time.
                    e.Handled = true;
                }
            }
            catch (Exception) { }
        }

        private void myspin2_ValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                bloquerchange = true;
            }
            catch (Exception) { }
        }

        private void myspin3_ValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                bloquerchange = true;
            }
            catch (Exception) { }
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any failure to launch the keyboard is swallowed and the window stays open.
                KeyboardManager.LaunchOnScreenKeyboard();
            }
            catch (Exception) { }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // A null or empty name keeps the window open; any other text, even only spaces, closes
            // it with no further check here.
            if (!string.IsNullOrEmpty(txtnom.Text))
            {
                this.Close();
            }
        }
    }
}
