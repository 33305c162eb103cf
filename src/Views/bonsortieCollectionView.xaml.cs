/*
 * Code-behind for a user control that loads its XAML and, if that fails, shows the error text in a
 * DevExpress message box instead of letting the exception propagate.
 */
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Color = System.Drawing.Color;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour bonsortieCollectionView.xaml
    /// </summary>
    public partial class bonsortieCollectionView : UserControl
    {
        public bonsortieCollectionView()
        {
            try
            {
                InitializeComponent();
            
            }
            catch (Exception ex)
            {
                // The control still gets built, but its XAML content may be only partly loaded.
                DevExpress.Xpf.Core.DXMessageBox.Show(ex.Message);
            }
        }

        private void TableView_CustomCellAppearance(object sender, CustomCellAppearanceEventArgs e)
        {
        }
    }
}
