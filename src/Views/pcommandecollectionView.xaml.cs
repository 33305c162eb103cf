/*
 * Code-behind for a grid list user control with a settable Title. Its cell-appearance handler
 * makes every cell use the appearance from conditional formatting.
 */
using DevExpress.Data;
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Grid;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{
    public partial class pcommandeCollectionView : UserControl
    {

        public pcommandeCollectionView()
        {
            try
            {
                InitializeComponent();

            }
            catch (Exception ex)

            {
                DXMessageBox.Show(ex.Message);
            }
        }

        public string Title { get; set; }

        private void TableView_CustomCellAppearance(object sender, CustomCellAppearanceEventArgs e)
        {
            // Each cell takes the value computed by conditional formatting. Setting Handled marks
            // the result as supplied by this handler.
            e.Result = e.ConditionalValue;
            e.Handled = true;
        }
    }
}
