/*
 * Code-behind for a WPF user control whose XAML holds a grid named prodprintGrid. Once the XAML
 * has loaded, the constructor gives that grid a SearchHelperExt search helper.
 */
using DevExpress.Xpf.Grid;
using DsxGridCtrl;
using Syncfusion.UI.Xaml.Grid;
using System;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;


namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for agencebCollectionView.xaml
    /// </summary>
    public partial class agencebCollectionView : UserControl
    {
        public agencebCollectionView()
        {
            try
            {
                this.InitializeComponent();
                // InitializeComponent must run first, because it creates prodprintGrid. The helper
                // is built around the same grid it is assigned to.
                prodprintGrid.SearchHelper = new SearchHelperExt(prodprintGrid);
            }
            catch (Exception error)
            {

            }
        }

        private void WindowsFormsHost_ChildChanged(object sender, System.Windows.Forms.Integration.ChildChangedEventArgs e)
        {

        }

        private void DXTabControl_SelectionChanged_3(object sender, DevExpress.Xpf.Core.TabControlSelectionChangedEventArgs e)
        {

        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
