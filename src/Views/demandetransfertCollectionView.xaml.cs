/*
 * Code-behind for a grid window that builds its XAML and lets conditional formatting decide each
 * cell's final appearance.
 */
using DevExpress.Xpf.Core.ConditionalFormatting;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Galvalia.ViewModels;
using System;
using System.Windows;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for demandetransfertCollectionView.xaml
    /// </summary>
    public partial class demandetransfertCollectionView 
    {
        public demandetransfertCollectionView()
        {
            try
            {
                InitializeComponent();

            }
            catch (Exception exx)
            {

            }
        }

        /// <summary>
        /// The value from conditional formatting becomes the applied result, and marking the event
        /// handled stops the grid from substituting its own appearance.
        /// </summary>
        private void TableView_CustomCellAppearance(object sender, CustomCellAppearanceEventArgs e)
        {
            e.Result = e.ConditionalValue;
            e.Handled = true;
        }
    }
}
