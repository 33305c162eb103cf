/*
 * Code-behind for a schedule view that forwards print buttons to its view model and opens an
 * export window for its grid. The four print handlers each read the DataContext as
 * echeanceViewModel and call MyPrint with a different code string. They do nothing when no such
 * view model is bound. The export handler gathers the visible columns of tabvv and hands them,
 * along with gridControl itself, to an exportinfo window.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Controls.Ribbon;
using WinForms = System.Windows.Forms;

using Syncfusion.Windows.Tools.Controls;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.Windows.Shared;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data.Odbc;
using System.Timers;
using System.Xml.Serialization;
using Syncfusion.XlsIO;
using Galvalia.Properties;
using Galvalia.ViewModels;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;

using FastReport;
using FastReport.Export.Pdf;
using System.Dynamic; 


namespace Galvalia
{
    /// <summary>
    /// Logique d'interaction pour echeanceView.xaml
    /// </summary>
    public partial class echeanceView : System.Windows.Controls.UserControl
    {




        public string Id { get; set; }
        public string Title { get; set; }

        public DockState State
        {
            get { return DockState.Document; }
        }

        public echeanceView()
        {
            try
            {

                InitializeComponent();

            }
            catch (Exception e)
            {

            }
        }


        private void Button_Click(object sender, RoutedEventArgs e)
        {
        }


        private void SfDataGrid_SelectionChanged(object sender, Syncfusion.UI.Xaml.Grid.GridSelectionChangedEventArgs e)
        {

        }

        private void bprint_Click(object sender, RoutedEventArgs e)
        {

            // A null or wrongly typed DataContext makes the as-cast yield null and skips printing.
            // Any exception thrown by MyPrint is caught and dropped without a message.
            try
            {
                echeanceViewModel vmm = (this.DataContext as echeanceViewModel);

                if (vmm != null)
                {
                    vmm.MyPrint("0");
                }

            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Same as bprint_Click except that it passes "1" instead of "0"; the four print handlers
        /// differ only in that code.
        /// </summary>
        private void btprint01_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                echeanceViewModel vmm = (this.DataContext as echeanceViewModel);

                if (vmm != null)
                {
                    vmm.MyPrint("1");
                }

            }
            catch (Exception ex)
            {

            }
        }

        private void btprint02_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                echeanceViewModel vmm = (this.DataContext as echeanceViewModel);

                if (vmm != null)
                {
                    vmm.MyPrint("2");
                }

            }
            catch (Exception ex)
            {

            }
        }

        private void btprint03_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                echeanceViewModel vmm = (this.DataContext as echeanceViewModel);

                if (vmm != null)
                {
                    vmm.MyPrint("3");
                }

            }
            catch (Exception ex)
            {

            }
        }

        private void bexport_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                // The "echeance" argument goes to the export window's constructor, and what it
                // selects is decided there.
                Galvalia.Views.exportinfo frm = new Galvalia.Views.exportinfo("echeance");
                DevExpress.Xpf.Grid.GridControl gr1 = gridControl;
                var x1 = tabvv.VisibleColumns;
                List<Galvalia.Views.exportdata> listcol = new List<Galvalia.Views.exportdata>();
                // Each visible column becomes one exportdata row pairing its FieldName with its
                // header text, in VisibleColumns order, so hidden columns are not offered.
                foreach (DevExpress.Xpf.Grid.GridColumn col in x1)
                {
                    // Header.ToString() throws if a column has no header, and that exception lands
                    // in the catch below, which shows it to the user.
                    listcol.Add(new Views.exportdata() { colonne = col.FieldName, libelle = col.Header.ToString() });
                }
                frm.gridControl2.ItemsSource = listcol;
                var m1 = tabvv.DataContext;
                // The window receives a reference to the live grid, not a copy of its rows. Show
                // returns at once, so this handler finishes while the window stays open.
                frm.gridcontrolfinal = gr1;
                frm.Show();




            }
            catch (Exception ex)
            {
                // Unlike the print handlers, this handler reports export failures by showing the
                // exception message.
                DXMessageBox.Show(ex.Message);
            }

        }






    }


   
}
