/*
 * Code-behind for a window whose own behaviour is limited to closing when its button is clicked
 * and being moved by dragging with the left mouse button.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Galvalia.Model;
using Syncfusion.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.Data;
using Dapper;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for mastershowbl.xaml
    /// </summary>
    public partial class mastershowbl : Window
    {
        public mastershowbl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Closes this window directly, without going through a view model.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// DragMove is called only while the left button is down, because WPF's DragMove throws an
        /// InvalidOperationException when the primary button is not pressed.
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Begin dragging the window
            if (e.ChangedButton == MouseButton.Left && e.ButtonState == MouseButtonState.Pressed)
                this.DragMove();
        }
    }
}
