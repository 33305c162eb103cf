/*
 * Code-behind for a view whose buttons pass work either to the view model bound as DataContext or
 * to an export window. The two print handlers pass a fixed string to the view model's Print. The
 * export handler builds a column list from the grid's visible columns and opens an exportinfo
 * window holding both that list and the grid itself.
 */
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using Galvalia.ViewModels;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour interventionCollectionView.xaml
    /// </summary>
    public partial class interventionCollectionView : UserControl
    {
        public interventionCollectionView()
        {
            try
            {
                // Any exception thrown while loading the XAML is caught here, so construction
                // still completes.
                InitializeComponent();
              
            }
            catch (Exception ex)
            {
            }
        }

        private void btprint1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dc = this.DataContext as interventionCollectionViewModel;
                // The as cast yields null when DataContext is unset or of another type, so nothing
                // is printed in that case.
                if (dc == null) { return; }
                dc.Print("1");
            }
            catch (Exception ex)
            {
            }
        }

        private void btprint2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dc = this.DataContext as interventionCollectionViewModel;
                if (dc == null) { return; }
                dc.Print("2");
            }
            catch (Exception ex)
            {
            }
        }

        private void btexport_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                exportinfo exportin = new exportinfo("listeintervention");
                
                var T0 = gridControl;
                var MyKeyedItems = TableView.VisibleColumns;
                List<exportdata> mydata = new List<exportdata>();
                // Each visible column becomes one row pairing its FieldName with its header text,
                // in VisibleColumns order; a null Header throws here and is shown by the catch
                // below.
                foreach (var item in MyKeyedItems)
                {
                    mydata.Add(new exportdata { colonne = item.FieldName, libelle= item.Header.ToString() });
                }
                exportin.gridControl2.ItemsSource = mydata;
                var V0 = this.TableView.DataContext;
                // The export window receives the grid itself as well as the column list.
                exportin.gridcontrolfinal=T0;
                exportin.Show();

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }
    }
}
