using System;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{
    /// <summary>
    /// Import screen over importffactureViewModel (set as DataContext by the XAML).
    /// </summary>
    public partial class importffactureView : UserControl
    {
        public importffactureView()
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
