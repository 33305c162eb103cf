/*
 * Builds the user control and gives prodprintGrid a SearchHelperExt bound to that same grid; any
 * exception during setup is shown to the user in a DXMessageBox.
 */
using DevExpress.Xpf.Grid;
using System;
using System.Windows.Controls;
using Syncfusion.UI.Xaml.Grid;
using DevExpress.Xpf.Core;

namespace Galvalia.Views;

/// <summary>
/// Interaction logic for achatCollectionView.xaml.
/// </summary>
public partial class achatCollectionView : UserControl
{
    public achatCollectionView()
    {
        try {
            InitializeComponent();
            prodprintGrid.SearchHelper = new SearchHelperExt(prodprintGrid);
        }
        catch (Exception ex)
        {
            DXMessageBox.Show(ex.Message);
        }
    }
}
