/*
 * Code-behind for a user control whose constructor only loads its XAML layout through
 * InitializeComponent; it holds no state or logic.
 */
using System.Windows;
using System.Windows.Controls;
using Galvalia.Model;
using DevExpress.Xpf.Grid.LookUp;
using Syncfusion.UI.Xaml.Grid;
using DevExpress.Xpf.Editors.Settings;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for produit2View.xaml
    /// </summary>
    public partial class produit2View : UserControl
    {
        public produit2View()
        {
            InitializeComponent();



        }


    }
}
