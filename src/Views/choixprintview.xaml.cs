/*
 * A dialog for choosing a print option from a combo box. The constructor preselects the second
 * entry when mydbinit.modeprinttraite is 1. Enter moves focus to the next control. The add button
 * stores the combo's index in choixprintid and closes with DialogResult true, while cancel closes
 * with false.
 */
using System;
using System.ComponentModel.Design;
using System.Security.Policy;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Core;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour choixprintView.xaml
    /// </summary>
    public partial class choixprintView : Window
    {
        public choixprintView()
        {
            try
            {
                InitializeComponent();
                // For any other value of modeprinttraite, the combo keeps the selection given in
                // the XAML.
                if (mydbinit.modeprinttraite == 1)
                {
                    combochoix.SelectedIndex = 1;
                }
               
            }
            catch (Exception ex)
            {

            }
        }

        private void btclose_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                Close();
            }
            catch (Exception ex)
            {

            }
        }
        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {

                    // Enter acts like Tab here: focus moves to the next element in tab order.
                    TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Next);
                    UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
                    if (keyboardFocus != null) keyboardFocus.MoveFocus(request);

                    // Marking the key handled stops the focused control from also acting on Enter.
                    e.Handled = true;
                }

            }
            catch (Exception ex)
            {

            }
        }
        public int choixprintid { set; get; }
        private void btadd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                 // SelectedIndex is -1 when nothing is selected, so choixprintid can be -1.
                 choixprintid =combochoix.SelectedIndex;
                // Setting DialogResult closes a window opened with ShowDialog; on a window not
                // shown as a dialog it throws InvalidOperationException, which the catch shows in
                // a message box.
                DialogResult = true;
                this.Close();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            
        }
    }
}
