/*
 * Code-behind for a grid list user control that only builds its XAML layout. Any exception from
 * InitializeComponent is caught and ignored, so the control is still created.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{
    public partial class nomenclatureessaiCollectionView : UserControl
    {

        public nomenclatureessaiCollectionView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)

            {
            }
        }

        private void gridControl_CustomColumnDisplayText(object sender, CustomColumnDisplayTextEventArgs e)
        {

        }

        private void TableView_CustomCellAppearance(object sender, CustomCellAppearanceEventArgs e)
        {

        }
    }
}
