/*
 * Code-behind for a WPF user control that loads its XAML layout and, for a DevExpress grid view,
 * makes conditional-formatting appearance values the final cell appearance.
 */
using DevExpress.Xpf.Grid;
using Galvalia.Models;
using Galvalia.Services;
using Galvalia.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media.Media3D;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using MessageBox = System.Windows.MessageBox;
using Rectangle = System.Windows.Shapes.Rectangle;
using UserControl = System.Windows.Controls.UserControl;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour reassortCollectionView.xaml
    /// </summary>
    public partial class reassortCollectionView : UserControl
    {
        public reassortCollectionView()
        {
            // If loading the XAML throws, the exception is discarded and construction still
            // completes.
            try
            {
                InitializeComponent();
            }
            catch (Exception) { }
        }
        private void TableView_CustomCellAppearance(object sender, CustomCellAppearanceEventArgs e)
        {
            // The appearance supplied by conditional formatting becomes the cell's result.
            e.Result = e.ConditionalValue;
            // Handled tells the grid to keep this result.
            e.Handled = true;// the conditional value returned
        }
    }
}
