using Galvalia.departmentContextDataModel;
using Galvalia.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views.Caisse
{
    /// <summary>
    /// Logique d'interaction pour Windowbalance.xaml
    /// </summary>
    public partial class Windowbalance : Window
    {
        /// <summary>
        /// The embedded journal view owns the exit button, so the host window subscribes to it here
        /// to close itself.
        /// </summary>
        public Windowbalance()
        {
            InitializeComponent();
            // This must follow InitializeComponent, because journalview is null until the XAML has
            // been loaded.
            journalview.mubtexit.Click += Mubtexit_Click;
        }

        private void Mubtexit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();

        }

        private void journalbalanceView_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
