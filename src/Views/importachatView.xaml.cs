using System;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{
    /// <summary>
    /// Import screen over importachatViewModel (set as DataContext by the XAML).
    /// </summary>
    public partial class importachatView : UserControl
    {
        public importachatView()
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
