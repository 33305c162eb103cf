/*
 * Code-behind for a grid view of a collection. Cell appearance is taken straight from the
 * conditional-formatting value. Two print buttons forward to the fblCollectionViewModel found in
 * DataContext, differing only in the string they pass. An export button opens an exportinfo window
 * seeded with the grid's visible columns. Exceptions from construction and printing are discarded,
 * while export failures are shown in a message box.
 */
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Editors;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using Syncfusion.Windows.Tools.Controls;
using Galvalia.ViewModels;

namespace Galvalia.Views
{
    public partial class fblCollectionView : UserControl
    {
        public fblCollectionView()
        {
            // If loading the XAML throws, the exception is discarded and construction still
            // completes.
            try
            {
                this.InitializeComponent();
            }
            catch (Exception ex)
            {
            }
        }
        public string Id { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// Read-only and fixed, so the host always sees this control as a document.
        /// </summary>
        public DockState State => DockState.Document;
        private void TableView_CustomCellAppearance(object sender, CustomCellAppearanceEventArgs e)
        {
            // Uses the value produced by the conditional-formatting rule and marks the event
            // handled so the grid takes this result.
            e.Result = e.ConditionalValue;
            e.Handled = true;
        }
        private void btprint1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A DataContext that is null or of another type makes the click do nothing.
                if (!((this.DataContext as fblCollectionViewModel) is fblCollectionViewModel myvm))
                    return;
                // btprint2_Click is identical except that it passes "2".
                myvm.Print("1");
            }
            catch (Exception ex)
            {
            }

        }
        private void btprint2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!((this.DataContext as fblCollectionViewModel) is fblCollectionViewModel myvm))
                    return;
                myvm.Print("2");
            }
            catch (Exception ex)
            {
            }

        }
        private void btexport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var exportinfo = new exportinfo("listefbl");
                var gridControl = this.gridControl;
                var colons = TableView.VisibleColumns;
                List<exportdata> export = new List<exportdata>();
                // One exportdata per visible column, pairing FieldName with the header's text. A
                // column whose Header is null throws here and ends in the message box.
                foreach (GridColumn colon in colons)
                {
                    exportdata data = new exportdata { colonne = colon.FieldName, libelle = colon.Header.ToString() };
                    export.Add(data);
                }
                // The export window receives the column list for its second grid and a reference
                // to this view's grid itself, not a copy of its rows.
                exportinfo.gridControl2.ItemsSource = export;
                var gridView = TableView.DataContext;
                exportinfo.gridcontrolfinal = gridControl;
                exportinfo.Show();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
    }
}
