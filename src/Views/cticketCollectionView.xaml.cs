/*
 * Code-behind for a ticket list grid whose buttons hand work to the view-model or to an export
 * window. Both print buttons call the same Print method of cticketCollectionViewModel, passing "1"
 * or "2". Export builds an exportinfo window from the grid's visible columns (field name and
 * header) and a reference to the grid itself. When the grid unloads, its rows and the field
 * pointing to it are detached and set up to be restored on the next load. Every exception is
 * discarded silently, except in export, which shows the message.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Galvalia.Views;

/// <summary>
/// Logique d'interaction pour cticketCollectionView.xaml
/// </summary>
public partial class cticketCollectionView : UserControl
{
    public cticketCollectionView()
    {
        // If loading the XAML throws, the exception is discarded and the control is left without
        // its content.
        try
        { InitializeComponent();
        }
        catch (Exception ex)
        {
        }

    }

    public string Title
    { get; set; }

    /// <summary>
    /// Detaching the rows when the grid unloads lets the data be released; the field is cleared
    /// too, and both are restored when the grid is loaded again.
    /// </summary>
    private void gridControl_Unloaded(object sender, RoutedEventArgs e)
    {
        try
        {
            Util.RestoreOnNextLoad(sender as GridControl, g => gridControl = g);
            (sender as GridControl).ItemsSource = null;
            gridControl = null;
        }
        catch (Exception ex)
        {
        }
    }

    private void TableView_CustomCellAppearance(object sender, CustomCellAppearanceEventArgs e)
    {
        // Every cell takes its conditional-formatting value as its appearance result, and marking
        // the event handled makes that result final.
        e.Result = e.ConditionalValue;
        e.Handled = true;
    }



    private void btprint1_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            var ViewModel = DataContext as Galvalia.ViewModels.cticketCollectionViewModel;
            // Without this view-model as DataContext, the click does nothing.
            if (ViewModel == null) return;

            ViewModel.Print("1");
        }
        catch (Exception ex)
        {
        }
    }

    private void btexport_Click(object sender, RoutedEventArgs e)
    {
        try
        {


            exportinfo exprt = new exportinfo("listecticket");
            DevExpress.Xpf.Grid.GridControl gridctrl = gridControl as DevExpress.Xpf.Grid.GridControl;
            var columns = TableView.VisibleColumns;
            List<exportdata> lst = new List<exportdata>();

            // One exportdata per visible column, in display order; a column with a null Header
            // throws here and the message is shown by the catch below.
            foreach (var item in columns)
            {
                lst.Add(new exportdata { colonne = item.FieldName, libelle = item.Header.ToString() });
            }

            exprt.gridControl2.ItemsSource = lst;
            var items = TableView.DataContext;
            // gridControl is null while the grid is unloaded, so the window can receive null here.
            exprt.gridcontrolfinal = gridctrl;
            exprt.Show();
        }
        catch (Exception ex)
        {
            DXMessageBox.Show(ex.Message);
        }
    }

    private void btprint2_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            var ViewModel = DataContext as Galvalia.ViewModels.cticketCollectionViewModel;
            if (ViewModel == null) return;

            // Same path as the first print button, with "2" in place of "1".
            ViewModel.Print("2");
        }
        catch (Exception ex)
        {
        }
    }
}
