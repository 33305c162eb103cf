/*
 * Code-behind for a user control that holds a grid, with load errors and export errors shown in a
 * DevExpress message box instead of being thrown. The export handler builds a list of the grid's
 * visible columns as field name and header pairs. It hands that list and the grid itself to an
 * exportinfo view opened with the key "retenuefournisseur".
 */
using DevExpress.Xpf.Core;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour fretenueCollectionView.xaml
    /// </summary>
    public partial class fretenueCollectionView : UserControl
    {
        public fretenueCollectionView()
        {
            try
            {                
                // A failure here is caught, so construction still finishes.
                InitializeComponent();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        private void btprint1_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btprint2_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btexport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                exportinfo view = new exportinfo("retenuefournisseur");

                var gridControl = this.gridControl;
                // Hidden columns are left out of the export choices.
                var columns = TableView.VisibleColumns;
                var datasource = new List<exportdata>();
                foreach (var column in columns)
                {
                    // A column with a null Header throws here, and the catch below reports it.
                    datasource.Add(new exportdata { colonne = column.FieldName, libelle = column.Header.ToString() });
                }
                view.gridControl2.ItemsSource = datasource;

                view.gridcontrolfinal = gridControl;
                view.Show();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);                
            }

        }

        
    }
}
