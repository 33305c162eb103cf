/*
 * Code-behind for a list view whose toolbar buttons export the grid and start printing. Export
 * passes gridControl to mydbinit.exportgridtoxls along with the string listefavoir. Each of the
 * three print buttons asks the favoirCollectionViewModel in DataContext to print, passing its own
 * choice string.
 */
using DevExpress.Xpf.Grid;
using Galvalia.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using Syncfusion.Windows.Shared;


namespace Galvalia.Views;

/// <summary>
/// Interaction logic for favoirCollectionView.xaml.
/// </summary>
public partial class favoirCollectionView : System.Windows.Controls.UserControl
{
    public favoirCollectionView()
    {
        try {
            InitializeComponent();
        }
        catch (Exception)
        {
        }
    }

    

    private void TableView_CustomCellAppearance(object sender, CustomCellAppearanceEventArgs e)
    {
    }
    private void btexport_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            mydbinit.exportgridtoxls(gridControl, "listefavoir");
        }
        catch (Exception)
        {
        }
    }
    private void btprint1_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // The as cast yields null when DataContext is missing or of another type, and the
            // click then does nothing.
            favoirCollectionViewModel viewModel = DataContext as favoirCollectionViewModel;
            if (viewModel == null)
            {
                return;
            }
            // Print receives the string "1"; the other two print buttons differ only in passing
            // "2" and "3".
            viewModel.Print("1");
        }
        catch (Exception)
        {
        }
    }
    private void btprint2_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            favoirCollectionViewModel viewModel = DataContext as favoirCollectionViewModel;
            if (viewModel == null)
            {
                return;
            }
            // Same flow as the first print button, with "2" as the argument.
            viewModel.Print("2");
        }
        catch (Exception)
        {
        }
    }
    private void btprint3_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            favoirCollectionViewModel viewModel = DataContext as favoirCollectionViewModel;
            if (viewModel == null)
            {
                return;
            }
            viewModel.Print("3");
        }
        catch (Exception)
        {
        }
    }
}
