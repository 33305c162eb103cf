/*
 * Sets up a view defined in XAML. The constructor only runs InitializeComponent and drops any
 * exception it throws, and the button handler has an empty body.
 */
#pragma warning disable 1591

namespace Galvalia.Views
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Forms.Integration;
    using DevExpress.Xpf.Grid;
    using Galvalia.Model;


    public partial class vehiculeView : UserControl
    {

        public vehiculeView()
        {
            try
            {
                InitializeComponent();
                
            }
            catch (Exception ex)
            {
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
      
        }

      
    }
}
