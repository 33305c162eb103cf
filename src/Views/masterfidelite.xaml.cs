/*
 * Window for choosing how many loyalty points to turn into a voucher. It puts initial focus on
 * myspin, lets a left mouse press drag the window, closes on its button, and on Enter calls
 * Generebonachat on its masterfideliteViewModel DataContext, passing itself so the view model can
 * close it after saving.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Galvalia.Views;
using Galvalia.ViewModels;
using System.Windows.Automation.Peers;
using System.Windows.Threading;
using Syncfusion.Windows.Shared;
using DevExpress.Xpf.Core;

namespace Galvalia.Views
{
    public partial class masterfidelite : Window
    {
        public masterfidelite()
        {

            try
            {
                this.InitializeComponent();
                // Gives myspin the initial focus as soon as the window is built.
                Util.FocusThatWorks(myspin);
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
                // Closes without creating a voucher.
                this.Close();

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// The window can be dragged by a left mouse press on its surface.
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        private void Grid_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                // Handled on the grid's KeyUp, so Enter released in any child control triggers the
                // voucher; if DataContext is not a masterfideliteViewModel the cast gives null and
                // the resulting exception is shown in a message box.
                if(e.Key==Key.Enter)
                {
                    (this.DataContext as masterfideliteViewModel).Generebonachat(this);
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
    }
}
