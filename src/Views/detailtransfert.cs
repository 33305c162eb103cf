/*
 * Code-behind for a WPF user control whose markup is loaded by the constructor. The event handlers
 * below have empty bodies, so the events they are wired to have no effect here. The view model
 * class adds nothing to ViewModelBase.
 */
using DevExpress.Utils;
using DevExpress.Data;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DsxGridCtrl;
using System.Buffers;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using DevExpress.Utils;
using Galvalia.Model;
using Galvalia.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Win32;
using Syncfusion.XlsIO;

namespace Galvalia.Views
{
    public partial class detailtransfertViewModel : ViewModelBase
    {

    }

    /// <summary>
    /// Logique d'interaction pour detailtransfert.xaml
    /// </summary>
    public partial class detailtransfert : UserControl
    {
        public detailtransfert()
        {
            // InitializeComponent builds the control from its XAML and attaches the handlers
            // declared in that markup.
            InitializeComponent();
        }

        /// <summary>
        /// As with every handler in this class, the empty body means the click is received and
        /// nothing else happens.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }

        private void Window_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {

        }

        private void buttonbuscar_GotFocus(object sender, RoutedEventArgs e)
        {

        }

        private void buttonbuscar_LostFocus(object sender, RoutedEventArgs e)
        {

        }

        private void buttonbuscar_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
