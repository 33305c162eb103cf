/*
 * Code-behind for reglementffacturedetView; the constructor loads the paired XAML and, if that
 * throws, shows the exception's message in a message box rather than propagating it.
 */
using DevExpress.Xpf.Grid.LookUp;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour reglementffacturedetview.xaml
    /// </summary>
    public partial class reglementffacturedetView : UserControl
    {
        public reglementffacturedetView()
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
