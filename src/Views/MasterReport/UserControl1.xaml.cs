/*
 * Code-behind for a XAML user control; it only loads the XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views.MasterReport
{
    /// <summary>
    /// Logique d'interaction pour UserControl1.xaml
    /// </summary>
    public partial class UserControl1 : UserControl
    {
        public UserControl1()
        {
            InitializeComponent();
        }
    }
}
