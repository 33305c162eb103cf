using System.Windows;

namespace Galvalia.Views
{
    /// <summary>
    /// Global discount dialog of a document. Its DataContext is a masterremiseViewModel, given by
    /// the caller after getparams; the view model applies the discount and closes the window.
    /// </summary>
    public partial class masterremise : Window
    {
        public masterremise()
        {
            InitializeComponent();
        }

        private void Fermer_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
