/*
 * Code-behind for the prospect editing control. A positive modeid hides the save-and-new, new,
 * save-and-close and confirm buttons, while zero or a negative value keeps them. Pressing Enter
 * moves keyboard focus to the next element, as Tab does. A lookup editor closes its popup when it
 * processes a typed value, and the close button shuts the host window only when this control is
 * that window's direct content.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour prospectview.xaml
    /// </summary>
    public partial class prospectView : UserControl
    {
        public prospectView(int modeid = 0)
        {
            try
            {
                InitializeComponent();
                // For example, prospectView(3) opens with those four buttons hidden, and the
                // default 0 shows all of them.
                if (modeid > 0)
                {
                    // Hidden keeps the buttons' layout space, so neighbouring elements stay where
                    // they are.
                    this.btsavenew.Visibility = Visibility.Hidden;
                    this.buttonnew.Visibility = Visibility.Hidden;
                    this.btsaveclose.Visibility = Visibility.Hidden;
                    this.btconfirmer.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex) { DevExpress.Xpf.Core.DXMessageBox.Show(ex.Message); }
        }



        private void DXTabControl_SelectionChanged(object sender, DevExpress.Xpf.Core.TabControlSelectionChangedEventArgs e)
        {

        }

        private void LookUpEdit_ProcessNewValue(DependencyObject sender, DevExpress.Xpf.Editors.ProcessNewValueEventArgs e)
        {
            ((DevExpress.Xpf.Grid.LookUp.LookUpEdit)sender).ClosePopup();
        }

        private void DXTabControl_SelectionChanged_1(object sender, DevExpress.Xpf.Core.TabControlSelectionChangedEventArgs e)
        {

        }

        private void DXTabControl_SelectionChanged_2(object sender, DevExpress.Xpf.Core.TabControlSelectionChangedEventArgs e)
        {

        }

        private void DXTabControl_SelectionChanged_3(object sender, DevExpress.Xpf.Core.TabControlSelectionChangedEventArgs e)
        {

        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }

        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    // Next follows the tab order, so Enter acts like Tab inside the view.
                    TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
                    UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
                    // When focus is not on a UIElement, focus does not move, but the key is still
                    // marked handled.
                    if (keyboardFocus != null)
                        keyboardFocus.MoveFocus(tRequest);
                    // Handling the tunnelling preview event keeps Enter from reaching the focused
                    // control, such as a default button.
                    e.Handled = true;

                }
            }
            catch (Exception) { }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void btclose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Parent is the logical parent, so if the control sits inside a panel of a window,
                // nothing is closed.
                if (this.Parent is System.Windows.Window)
                {
                    var _window = this.Parent as System.Windows.Window;
                    _window?.Close();
                }

            }
            catch (Exception) { }

        }
    }
}
