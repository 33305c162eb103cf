/*
 * Code-behind for a window whose only own logic is closing when its button is clicked and letting
 * the user move it by pressing and dragging with the left mouse button; everything else comes from
 * the markup that InitializeComponent loads.
 */
using DevExpress.Mvvm;
using Syncfusion.UI.Xaml.Grid;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.EntityFrameworkCore;
using Syncfusion.UI.Xaml.Charts;
using Galvalia.Model;
using System.ServiceProcess;
using DevExpress.Mvvm.Native;
using MessageBox = System.Windows.MessageBox;
using Syncfusion.Windows.Controls;
using Syncfusion.Windows.Shared;
using Dapper;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for mastershowstock.xaml
    /// </summary>
    public partial class mastershowstock : Window
    {
        public mastershowstock()
        {

            InitializeComponent();

        }

        /// <summary>
        /// Closes the window straight from the click handler, without going through a view model.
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
