/*
 * Code-behind for the Pageconfig2 page; the constructor only loads the paired XAML, letting any
 * load exception propagate.
 */
using System.Windows;
using System.Windows.Controls;
using LorraFen.Views;

namespace LorraFen.Views
{
    /// <summary>
    /// Logique d'interaction pour Pageconfig2.xaml
    /// </summary>
    public partial class Pageconfig2 : Page
    {
        public Pageconfig2()
        {
            InitializeComponent();
        }
    }
}
