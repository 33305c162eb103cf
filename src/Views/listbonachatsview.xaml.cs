/*
 * Code-behind for a user control whose constructor only loads its XAML-defined layout through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Management;
using System.Windows.Markup;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour listbonachatsview.xaml
    /// </summary>
    public partial class ListBonAchatsView : UserControl
    {
        public ListBonAchatsView()
        {

           
            InitializeComponent();
           
        }
    }
}
