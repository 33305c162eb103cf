/*
 * Dialog window for a custom date filter: OK sets DialogResult to true and Cancel sets it to
 * false, each then closing the window so the caller of ShowDialog can tell which was chosen.
 */
using DevExpress.Xpf.Core;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{
    public partial class CustomFiltreDateWindow : ThemedWindow
    {
        public CustomFiltreDateWindow()
        {
            InitializeComponent();
        }
        private void btn_Ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
