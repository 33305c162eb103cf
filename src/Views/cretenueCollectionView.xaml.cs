/*
 * Hosts a grid of client deductions and exports it by opening an exportinfo window. The window
 * gets the grid's visible columns as field/header pairs and a reference to the grid itself. Errors
 * in setup or export are shown in a message box.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour cretenueCollectionView.xaml
    /// </summary>
    public partial class cretenueCollectionView : UserControl
    {
        public cretenueCollectionView()
        {
            // A failure in InitializeComponent is shown as a message instead of stopping the
            // control's creation, so the control may be only partly built.
            try
            {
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
                // The key "retenueclient" is passed to the export window's constructor.
                exportinfo exportinfowin = new exportinfo("retenueclient");
                DevExpress.Xpf.Grid.GridControl gridcontrolChoosed = gridControl;
                var columns = TableView.VisibleColumns;
                List<exportdata> exportdatalist = new List<exportdata>();
                foreach (var col in columns)
                {
                    // Only columns visible at click time are listed, in the grid's visible order.
                    // A null header makes ToString throw, and the catch below reports that.
                    exportdatalist.Add(new exportdata() { colonne = col.FieldName, libelle = col.Header.ToString() });

                }
                exportinfowin.gridControl2.ItemsSource = exportdatalist;
                var dataitem = TableView.DataContext;
                exportinfowin.gridcontrolfinal = gridcontrolChoosed;
                // Show opens the window without blocking, so this handler returns while the export
                // window stays open.
                exportinfowin.Show();

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
    }
}
