/*
 * Exports gridcontrolfinal to an .xlsx file, including only the columns the user keeps selected.
 * gridControl2 lists one exportdata row per column, keyed by colonne, and every row is selected on
 * load. Either export button hides each column whose row is not selected, then asks for a file
 * name made of the constructor's filename plus a timestamp. It exports, restores the hidden
 * columns in a finally block, and closes the window.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Galvalia.Views
{
    /// <summary>
    /// One exportable column. colonne is the key used both to look up gridcontrolfinal.Columns and
    /// to match selected rows.
    /// </summary>
    public class exportdata
    {
        public string colonne { get; set; }
        public string libelle { get; set; }
        public bool isprint { get; set; }
    }
    /// <summary>
    /// Logique d'interaction pour exportinfo.xaml
    /// </summary>
    public partial class exportinfo : Window
    {
        /// <summary>
        /// Grid that is written to the file. Its column visibility changes only for the duration of
        /// an export.
        /// </summary>
        public DevExpress.Xpf.Grid.GridControl gridcontrolfinal { get; set; } =new DevExpress.Xpf.Grid.GridControl();
        public DevExpress.Xpf.Grid.TableView tv { get; set; } = new DevExpress.Xpf.Grid.TableView();
        /// <summary>
        /// Prefix for the suggested file name. By default it is empty, so the name is just the
        /// timestamp.
        /// </summary>
        private string Myfilename { get; set; }
        public exportinfo(string filename = "")
        {
            try
            {
                InitializeComponent();
                Myfilename = filename;
              }
            catch (Exception ex)
            {

            }

        }

        /// <summary>
        /// Runs the export with only the selected columns visible. With no row selected, nothing
        /// happens and the window stays open.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                var items = (IList)gridControl2.ItemsSource;
                var ids = new List<int>();
                var newcols = new List<string>();
                var t = tv;
                if (gridControl2.SelectedItems != null && gridControl2.SelectedItems.Count > 0)
                {
                    // SelectedItems is cast to ObservableCollection<object>, and each item becomes
                    // an exportdata so it can be matched by colonne.
                    var selct = new ObservableCollection<exportdata>((gridControl2.SelectedItems as ObservableCollection<object>).Select(x => x as exportdata)
                   .ToList());
                    try
                    {
                    foreach (object obj in items)
                    {
                        var b = (exportdata)obj;
                        // A column is hidden when no selected row has the same colonne. Its name
                        // is recorded in newcols so the finally block can show it again.
                        if (selct.Where(x => x.colonne == b.colonne).FirstOrDefault() == null)
                        {
                           gridcontrolfinal.Columns[b.colonne].Visible = false;
                            newcols.Add(b.colonne);
                        }
                    }
                    SaveFileDialog saveFileDialog = new SaveFileDialog();
                    // Each part after the year is padded to two digits, e.g. month 3 and minute 5
                    // become 03 and 05, so the timestamp has a fixed width.
                    var date = DateTime.Now.Year + DateTime.Now.Month.ToString("00") + DateTime.Now.Day.ToString("00")
                        + DateTime.Now.Hour.ToString("00") + DateTime.Now.Minute.ToString("00") + DateTime.Now.Second.ToString("00");
                    saveFileDialog.FileName = Myfilename + date;
                    saveFileDialog.DefaultExt = ".xlsx";
                    // Cancelling the dialog skips the export, but the hidden columns are still
                    // restored and the window still closes.
                    if (saveFileDialog.ShowDialog() == true)
                    {
                        string fn = saveFileDialog.FileName;
                        (gridcontrolfinal.View as DevExpress.Xpf.Grid.TableView).ExportToXlsx(fn);
                    }
                    }
                    finally
                    {
                    // Runs even when the export throws, so the columns hidden above become visible
                    // again before the outer catch shows the error.
                    foreach (var str in newcols)
                    {
                        gridcontrolfinal.Columns[str].Visible = true;
                    }
                    }
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Selecting every row on load means all columns are exported unless the user
                // deselects some.
                gridControl2.SelectAll();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Same export sequence as Button_Click_1, reached from the other export button.
        /// </summary>
        private void btexport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var items = (IList)gridControl2.ItemsSource;
                var ids = new List<int>();
                var newcols = new List<string>();
                var t = tv;
                if (gridControl2.SelectedItems != null && gridControl2.SelectedItems.Count > 0)
                {
                    var selct = new ObservableCollection<exportdata>((gridControl2.SelectedItems as ObservableCollection<object>).Select(x => x as exportdata)
                   .ToList());
                    try
                    {
                    foreach (object obj in items)
                    {
                        var b = (exportdata)obj; 
                        if (selct.Where(x => x.colonne == b.colonne).FirstOrDefault() == null)
                        {
                            gridcontrolfinal.Columns[b.colonne].Visible = false;
                            newcols.Add(b.colonne);
                        }
                    }
                    SaveFileDialog saveFileDialog = new SaveFileDialog();
                    var date = DateTime.Now.Year + DateTime.Now.Month.ToString("00") + DateTime.Now.Day.ToString("00")
                        + DateTime.Now.Hour.ToString("00") + DateTime.Now.Minute.ToString("00") + DateTime.Now.Second.ToString("00");
                    saveFileDialog.FileName = Myfilename + date;
                    saveFileDialog.DefaultExt = ".xlsx";
                    if (saveFileDialog.ShowDialog() == true)
                    {
                        string fn = saveFileDialog.FileName;
                        (gridcontrolfinal.View as DevExpress.Xpf.Grid.TableView).ExportToXlsx(fn);
                    }
                    }
                    finally
                    {
                    foreach (var str in newcols)
                    {
                        gridcontrolfinal.Columns[str].Visible = true;
                    }
                    }
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
    }
}
