/*
 * Code-behind for a WPF user control whose constructor only loads its XAML layout and adds no
 * logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views.Caisse
{
    /// <summary>
    /// Logique d'interaction pour usercontrolparfum.xaml
    /// </summary>
    public partial class UserControlParfum : UserControl
    {
        public UserControlParfum()
        {
            InitializeComponent();
        }
    }
}
