/*
 * Code-behind for a view whose only work is building its XAML content; on failure the exception
 * message is shown and construction goes on.
 */
using Syncfusion.Windows.Tools.Controls;
using System;
using System.Windows;
using System.Windows.Controls;


namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour formuleemballageView.xaml
    /// </summary>
    public partial class formuleemballageView : System.Windows.Controls.UserControl
    {
        public formuleemballageView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
