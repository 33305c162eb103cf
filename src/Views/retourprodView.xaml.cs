/*
 * Code-behind for a UserControl whose constructor builds the XAML layout and discards any
 * exception from it. Its handlers for a hosted Windows Forms child change, a DevExpress tab
 * selection and a button click have empty bodies, so these events do nothing here.
 */
using Galvalia.Services;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for retourprodView.xaml
    /// </summary>
    public partial class retourprodView : UserControl
    {
        public retourprodView()
        {
            try
            {
                this.InitializeComponent();
            }
            catch (Exception )
            {

            }   
        }

        private void WindowsFormsHost_ChildChanged(object sender, System.Windows.Forms.Integration.ChildChangedEventArgs e)
        {
        }

        private void DXTabControl_SelectionChanged_3(object sender, DevExpress.Xpf.Core.TabControlSelectionChangedEventArgs e)
        {            
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
