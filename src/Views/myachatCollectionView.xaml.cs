/*
 * Builds the control's XAML and swaps its grid's search behaviour for a SearchHelperExt, showing
 * any construction error in a message box rather than throwing.
 */
namespace Galvalia.Views
{
    using DevExpress.Utils;
    using DevExpress.Xpf.Core;
    using DevExpress.Xpf.Grid;
    using DevExpress.Xpf.Grid.Native;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;

    /// <summary>
    /// Logique d'interaction pour myachatCollectionView.xaml
    /// </summary>
    public partial class myachatCollectionView : UserControl
    {
        /***************************************************************/
        public myachatCollectionView()
        {
            try
            {
                InitializeComponent();
                // This must run after InitializeComponent, because prodprintGrid is only assigned
                // when the XAML loads.
                prodprintGrid.SearchHelper = new SearchHelperExt(prodprintGrid);
            }
            catch (Exception ex)
            {
                // Only the message is shown, and construction still completes.
                DXMessageBox.Show(ex.Message);
            }
        }
        /***************************************************************/
    }
}
