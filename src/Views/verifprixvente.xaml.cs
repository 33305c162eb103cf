/*
 * Password dialog that accepts a price only when the typed password matches
 * mydbinit.mysociete.motsecurite. Each password change recomputes acceptprix and enables the
 * validate button under the same test. Validating copies acceptprix into the static resultid, sets
 * DialogResult to true and closes the window. Enter in the password box validates once the
 * password matches, and Tab is handled by hand to move focus.
 */
using DevExpress.Xpf.Core;
using Galvalia.Model;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Galvalia.Views
{

    public partial class verifprixvente : Window
    {
        private static MessageBoxResult _result = MessageBoxResult.No;
        private static DXMessageBox _messageBox;
        /// <summary>
        /// Static, so the outcome of the last validation outlives the window instance.
        /// </summary>
        private static Boolean resultid ;                                
        private Boolean acceptprix;
        public verifprixvente() 
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                
            }
        }
        public static bool Show(string caption, string msg, int typeid)
        {
            
                return resultid;
        
        }

        private void bvalider_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                resultid = acceptprix;
                this.DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Closes without touching DialogResult or resultid, so resultid keeps its previous value.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Focus goes straight to the password box so typing can start at once.
                mypassword.Focus();

            }
            catch (Exception ex)
            {
            }            
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Tab moves focus to the next element and is marked handled so the default Tab
                // processing does not also run.
                if (e.Key == Key.Tab)
                {
                    TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
                    UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
                    if (keyboardFocus != null)
                    {
                        keyboardFocus.MoveFocus(tRequest);
                    }
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
            }            
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                // An empty entry is rejected before any comparison; the button below is enabled
                // under the same condition.
                acceptprix = !string.IsNullOrEmpty(mypassword.Password) && mypassword.Password == mydbinit.mysociete.motsecurite;
                bvalider.IsEnabled = !string.IsNullOrEmpty(mypassword.Password) && mypassword.Password == mydbinit.mysociete.motsecurite;
                
            }
            catch (Exception ex)
            {
            }
        }

        private void mypassword_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Enter validates only once the password matches, just like clicking the enabled
                // button.
                if (e.Key == Key.Enter && acceptprix)
                {
                    bvalider_Click(sender, e);
                }


            }
            catch (Exception ex)
            {
            }
        }
    }
}
