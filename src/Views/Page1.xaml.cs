/*
 * WPF user-control code-behind whose constructor loads the layout declared in its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for Page1.xaml
    /// </summary>
    public partial class Page1 : UserControl
    {
        public Page1()
        {
            // Must run before any named element from the markup is used, since those fields stay
            // null until the XAML is loaded.
            InitializeComponent();
        }

        private void txtraison_KeyDown(object sender, KeyEventArgs e)
        {

        }

        private void txtraison_Button_Click(object sender, RoutedEventArgs e)
        {
           
        }
    }
}
