using System.Windows;
using System.Windows.Controls;

namespace LorraFen.Views
{
    /// <summary>
    /// Logique d'interaction pour Pageconfig1.xaml
    /// </summary>
    public partial class Pageconfig1 : Page
    {
        public Pageconfig1()
        {
            // A XAML load failure is not caught here and propagates to the caller.
            InitializeComponent();
        }
    }
}
