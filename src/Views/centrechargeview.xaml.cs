/*
 * Loads the control's XAML markup in its constructor and discards any exception that loading
 * throws; the view does no data loading or saving of its own.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Galvalia.Model;
using DevExpress.Xpf.Core;
using System.Data.Common;
namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for centrechargeView.xaml
    /// </summary>
    public partial class centrechargeView : UserControl
    {
        public centrechargeView()
        {
            try
            {
                this.InitializeComponent();

            }
            catch (Exception Ex) { }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
