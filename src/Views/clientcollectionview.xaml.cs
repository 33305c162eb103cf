/*
 * Code-behind for a client list control whose button opens an export window. The handler collects
 * the grid's visible columns, offers them as a list of field names and header texts, and hands the
 * grid itself over for the final export. Construction only loads the XAML and discards any
 * exception; Title is a plain auto-property.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Grid;
using System.Windows.Controls.Primitives;
using System.Collections.ObjectModel;
using DevExpress.Xpf.Grid.LookUp;
using DevExpress.Xpf.Core;
using Syncfusion.Windows.Tools.Controls;
using DevExpress.Xpf.Editors;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for clientCollectionView.xaml
    /// </summary>
    public partial class clientCollectionView : UserControl
    {
       
        public clientCollectionView()
        {
            try
            {
                this.InitializeComponent();
            }
            catch (Exception e)
            { }
        }
       
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                exportinfo myexportinfo = new exportinfo("");
                TableView view = TableView;
                var getcolonnes = view.VisibleColumns;
                Collection<DevExpress.Xpf.Grid.GridColumn> mycolonnes = new Collection<DevExpress.Xpf.Grid.GridColumn>(getcolonnes);

                var dataContext = TableView.DataContext;
                List<exportdata> listitems = new List<exportdata>();
                // Adds one exportdata entry per visible column, pairing each column's bound
                // FieldName with its displayed header text.
                foreach (var item in mycolonnes)
                {
                    listitems.Add(new exportdata
                    {
                        colonne = item.FieldName,
                        libelle = item.Header.ToString()
                    });
                }
                myexportinfo.gridControl2.ItemsSource = listitems;

                var mygrid = gridControl;
                // The export window receives the grid control itself rather than a copy of its
                // rows, and Show opens it without blocking this view.
                myexportinfo.gridcontrolfinal = mygrid;
                myexportinfo.Show();


            }
            catch (Exception ex)
            {
                // Unlike the constructor, this handler reports failures to the user; for example,
                // a column with a null Header makes ToString throw and its message is shown.
                DXMessageBox.Show(ex.Message);
            }
           
        }

        public string Title { get; set; }
    }
}
