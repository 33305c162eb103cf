/*
 * Hosts the working-folder screen. The code-behind only loads the XAML, closes the window after
 * App.ClearMemoire, and turns the Return key into a move to the next control.
 */
using Galvalia.Model;
using Galvalia.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Syncfusion.UI.Xaml.Grid;
using Microsoft.EntityFrameworkCore;
using System.Management;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour dossiertravailview.xaml
    /// </summary>
    public partial class dossiertravailView : Window
    {
        public dossiertravailView()
        {
            try
            {
                this.InitializeComponent();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Close below sits outside the try, so the window closes even when ClearMemoire
                // throws.
                App.ClearMemoire();
            }
            catch (Exception ex)
            {

            }
            this.Close();
        }



        private void GridCheckBoxSelectorColumn_Changed(object sender, EventArgs e)
        {

        }

        private void Mywindow_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // global handling of return in select Criteria
                if (e.Key == Key.Return)
                {
                    // Next follows the tab order, so Return steps through the criteria fields like
                    // Tab.
                    TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
                    // Keyboard.FocusedElement may not be a UIElement; focus then stays put, but
                    // Return is still consumed.
                    UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
                    if (keyboardFocus != null)
                        keyboardFocus.MoveFocus(tRequest);

                    // Marking the key handled keeps Return from also reaching default buttons or
                    // grids after focus has moved.
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {

            }
        }
    }
}
