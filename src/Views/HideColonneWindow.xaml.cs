/*
 * Window whose cancel button handler just closes it.
 */
using System.Windows;
using Grid = DevExpress.Xpf.Grid;
namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour HideColonneWindow.xaml
    /// </summary>
    public partial class HideColonneWindow : Window
    {
        public HideColonneWindow()
        {
            InitializeComponent();
        }
   
        private void mybuttoncancel_Click(object sender, RoutedEventArgs e)
        {
            // Closing here leaves DialogResult unset.
            Close();
        }
    }

}
