/*
 * Shows a borderless dialog whose content and behaviour come from a
 * creglementaffectresteViewModel, which is built from a type id, a reglement id and the window
 * itself. The code-behind itself only closes the window and lets the user drag it, while its key
 * and search-button handlers have empty bodies.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.EntityFrameworkCore;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.UI.Xaml.Grid.Helpers;

namespace Galvalia.Views
{
    public partial class creglementaffectreste : Window
    {
        public creglementaffectreste(int typeid,long reglementid)
        {
            InitializeComponent();
            // The DataContext is set after InitializeComponent, so the XAML bindings resolve once
            // the view model exists; the view model also holds a reference to this window.
            this.DataContext = new creglementaffectresteViewModel(typeid,reglementid,this);
        }
        /// <summary>
        /// Closes the dialog directly, without setting a dialog result.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }      

        /// <summary>
        /// The window has no title bar (WindowStyle None), so a left mouse press anywhere on it lets the
        /// user drag it.
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left && e.ButtonState == MouseButtonState.Pressed)
                this.DragMove();
        }

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {

        }

        #region focus btwshortcut
        private void buttonbuscar_GotFocus(object sender, RoutedEventArgs e)
        {

        }
        private void buttonbuscar_LostFocus(object sender, RoutedEventArgs e)
        {

        }
        #endregion
        private void buttonbuscar_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
