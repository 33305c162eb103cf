/*
 * Shows a grid of sales invoices and offers printing, a column-based export and an accounting text
 * export. The four print buttons pass the labels "1" to "4" to the collection view model's Print,
 * and nothing happens if the DataContext is not that view model. The accounting export walks the
 * grid's visible invoices and queries the database for each one. It writes '#'-separated lines to
 * a file the user chooses, then opens that file. The view disposes its DataContext when it unloads
 * or when the dispatcher begins shutting down, and the grid releases its items when it unloads.
 */
using DevExpress.Xpf.Core;
using System;
using System.Windows;
using System.Windows.Controls;

using System.Collections;
using System.Collections.Generic;
using Galvalia.Model;
using System.Diagnostics;
using System.IO;
using DevExpress.Xpf.Grid;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views
{
    public partial class cfacturedeviseCollectionView : UserControl
    {
        public cfacturedeviseCollectionView()
        {
            try
            {
                this.InitializeComponent();
                // The accounting export button appears only when mydbinit.isbaseimport is true.
                // Hidden, unlike Collapsed, still reserves the button's space in the layout.
                this.btexportcompta.Visibility = mydbinit.isbaseimport ? Visibility.Visible : Visibility.Hidden;
            }
            catch (Exception ex)
            {
                // If initialization fails, the error text is shown in a message box and the
                // control is still created.
                DXMessageBox.Show(ex.Message);
            }
        }
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
        }
        private void CfactureCollectionView_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only a DataContext that implements IDisposable is disposed. Any other
                // DataContext, including null, is left as it is.
                var disposable = this.DataContext as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
            catch (Exception ex)
            {
            }
        }
        private void OnDispatcherShutDownStarted(object sender, EventArgs e)
        {
            try
            {
                // This runs the same disposal as the Unloaded handler, so a view model is released
                // even if the view is never unloaded before the application shuts down.
                var disposable = this.DataContext as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
            catch (Exception ex)
            { }
        }
        private void TableView_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            try
            {
                if (e.Column.FieldName == "netapayer")
                {
                }
            }
            catch (Exception ex)
            {
            }
        }
        private void gridControl_CustomColumnDisplayText(object sender, CustomColumnDisplayTextEventArgs e)
        {
        }
        private void TableView_CustomCellAppearance(object sender, CustomCellAppearanceEventArgs e)
        {
            // Copying ConditionalValue into Result and marking the event handled makes the cell
            // use the appearance from conditional formatting in place of the default one.
            e.Result = e.ConditionalValue;
            e.Handled = true;
        }
        private void gridControl_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The callback assigns the reloaded grid back to the gridControl field, which both
                // export handlers read.
                Util.RestoreOnNextLoad((GridControl)sender, g => gridControl = g);
                ((GridControl)sender).ItemsSource = null;
                // Clearing ItemsSource and the field drops the grid's hold on the entity list once
                // the view unloads; both come back on the next Loaded.
                gridControl = null;
            }
            catch (Exception ex)
            {
            }
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btprint1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The button's print label is passed through unchanged. The view model decides
                // what each of "1" to "4" produces.
                var eAccount = this.DataContext as cfactureCollectionViewModel;
                if (eAccount == null)
                    return;
                eAccount.Print("1");
            }
            catch (Exception ex)
            {
            }
        }

        private void btprint_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btprint2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var eAccount = this.DataContext as cfactureCollectionViewModel;
                if (eAccount == null)
                    return;
                eAccount.Print("2");
            }
            catch (Exception ex)
            {
            }
        }

        private void btprint3_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var eAccount = this.DataContext as cfactureCollectionViewModel;
                if (eAccount == null)
                    return;
                eAccount.Print("3");
            }
            catch (Exception ex)
            {
            }
        }

        private void btprint4_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var eAccount = this.DataContext as ViewModels.cfactureCollectionViewModel;
                if (eAccount == null)
                    return;
                eAccount.Print("4");
            }
            catch (Exception ex)
            {
            }
        }

        private void btexport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The export window receives one exportdata entry per visible column, in the order
                // of VisibleColumns, plus the grid itself as gridcontrolfinal. If a visible column
                // has a null Header, ToString throws and the error is shown in a message box.
                exportinfo ei = new exportinfo("factureclient");
                DevExpress.Xpf.Grid.GridControl myc = this.gridControl;
                var x = this.TableView.VisibleColumns;
                List<exportdata> myli = new List<exportdata>();
                foreach (GridColumn k in x)
                {
                    myli.Add(new exportdata { colonne = k.FieldName, libelle = k.Header.ToString() });
                }
                ei.gridControl2.ItemsSource = myli;
                var mydata = TableView.DataContext;
                ei.gridcontrolfinal = myc;
                ei.Show();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        private void btexportcompta_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The dialog suggests the name ListeDesFacturesVentes with a .txt extension.
                var file = new Microsoft.Win32.SaveFileDialog();
                file.FileName = "ListeDesFacturesVentes";
                file.DefaultExt = ".txt";
                // Cancel or closing the dialog ends the export without writing any file.
                if (file.ShowDialog() != true)
                    return;
                var make = file.FileName;

                var mydata = (this.gridControl.ItemsSource as System.Collections.IList);
                List<int> myl = new List<int>();
                List<string> myuser = new List<string>();
                // VisibleItems holds only the rows the grid currently shows. Filtered-out invoices
                // are therefore not exported, and rows come out in the grid's current order.
                var myrow = gridControl.VisibleItems;
                // File.Create replaces any existing file at the chosen path. The stream is closed
                // even when an exception stops the loop, so lines already written stay in the
                // file.
                using (FileStream fs = File.Create(make))
                {
                    // The foreach casts each visible item to cfacture. An item of another type
                    // throws, which ends the export and shows the error message.
                    foreach (Galvalia.Model.cfacture myf in myrow)
                    {
                        // Every line starts with this prefix, followed by the invoice year, the
                        // invoice number, the short date, an empty field, "F" plus the number, a
                        // label, an account or client code, an amount, a D or C marker and further
                        // fixed fields.
                        string esttx = "DOS#JAL#";
                        string myann = myf.cfacturedate.Year.ToString();
                        string libclient = "";
                        // The client code is read with a raw parameterized command on a new
                        // context for every invoice. Only one field of the client row is needed.
                        string qry = "select clientcode from clients where  clientid = @clientid";
                        using (departmentContext es = new departmentContext())
                        {
                            object mydd = new object();
                            var conn = es.Database.GetDbConnection();
                            // GetDbConnection hands back the context's connection without opening
                            // it, so it must be opened before a command can run.
                            if (conn.State.Equals(System.Data.ConnectionState.Closed))
                            {
                                conn.Open();
                            }
                            using (var command = conn.CreateCommand())
                            {
                                command.CommandText = qry;
                                var clientParam = command.CreateParameter();
                                clientParam.ParameterName = "@clientid";
                                clientParam.Value = myf.clientid;
                                command.Parameters.Add(clientParam);
                                using (var reader = command.ExecuteReader())
                                {
                                    while (reader.Read())
                                    {
                                        // If several rows match, the last one wins. If none match,
                                        // mydd keeps the plain object created above, and its
                                        // ToString returns the type name rather than a code.
                                        mydd = reader["clientcode"];
                                    }
                                }
                            }
                            libclient = mydd.ToString();
                        }

                        string numerofacture = "";
                        // A seven-character invoice number keeps only its last five characters,
                        // for example "2400123" becomes "00123". Any other length is used whole.
                        if (myf.cfacturenumero.ToString().Length == 7)
                        {
                            numerofacture = myf.cfacturenumero.ToString().Substring(2, 5);
                        }
                        else
                        {
                            numerofacture = myf.cfacturenumero.ToString();
                        }
                        decimal montantttc = myf.totalttc;
                        // The "0.000" format always gives three decimals with the current
                        // culture's separator. The Replace calls turn a '.' into ',', for example
                        // 1234.5 becomes "1234.500" and then "1234,500".
                        var mymacf = string.Format("{0:0.000}", montantttc);
                        var mymd = string.Format("{0:0.000}", myf.droittimbre);
                        // An invoice without VAT produces three lines: a D line for the full total
                        // against the client code, a C line for the total minus stamp duty and a
                        // TMBRE line for the stamp duty. With a total of 101 and a duty of 1,
                        // these amounts are 101,000, 100,000 and 1,000.
                        if (myf.totaltva == 0)
                        {
                            esttx = esttx + myann + "#" + numerofacture + "#" + myf.cfacturedate.ToShortDateString() + "##" + "F" + numerofacture + "#"
                   + "MONTANT" + "#" + libclient + "#" + mymacf.ToString().Replace(".", ",")
                   + "#" + "D" + "#" + "7000000000" + "#" + "33" + "#" + "Facture N f " + numerofacture + "#" + "015" + "#" + mymacf + "#" + "DT#" + "01,00000000" + "\n";
                            // Each first line is also echoed to the console output.
                            Console.WriteLine(esttx);
                            // GetBytes never emits a byte-order mark, whatever the constructor
                            // flag, so the file is written without one.
                            byte[] info = new System.Text.UTF8Encoding(true).GetBytes(esttx);
                            fs.Write(info, 0, info.Length);

                            string esttx2 = "DOS#JAL#";
                            // The amount is the total including tax minus the stamp duty, so this
                            // credit plus the stamp line equals the debit line's amount.
                            esttx2 = esttx2 + myann + "#" + numerofacture + "#" + myf.cfacturedate.ToShortDateString() + "##" + "F" + numerofacture + "#"
                                       + "MONTANT" + "#" + "7071000000" + "#" + string.Format("{0:0.000}", (myf.totalttc - myf.droittimbre)).ToString().Replace(".", ",")
                       + "#" + "C" + "#" + libclient + "#" + "33" + "#" + "Facture N f " + numerofacture + "#" + "015" + "#" + string.Format("{0:0.000}", (myf.totalttc - myf.droittimbre)).ToString().Replace(".", ",") + "#" + "DT#"
                       + "01,00000000" + "\n";

                            byte[] info2 = new System.Text.UTF8Encoding(true).GetBytes(esttx2);
                            fs.Write(info2, 0, info2.Length);
                            // tbre
                            string esttx3 = "DOS#JAL#";
                            esttx3 = esttx3 + myann + "#" + numerofacture + "#" + myf.cfacturedate.ToShortDateString() + "##" + "F" + numerofacture + "#"
                                          + "TMBRE" + "#" + "6654000000" + "#" + mymd.ToString().Replace(".", ",")
                                              + "#" + "C" + "#" + libclient + "#" + "33" + "#" + "Facture N f " + numerofacture + "#" + "015" + "#" + mymd.ToString().Replace(".", ",") + "#"
                                              + "DT#" + "01,00000000" + "\n";

                            byte[] info3 = new System.Text.UTF8Encoding(true).GetBytes(esttx3);
                            fs.Write(info3, 0, info3.Length);
                        }
                        else
                        {
                            // An invoice with VAT produces five lines: the D line for the full
                            // total, then C lines for the taxed net amount, the VAT, the stamp
                            // duty and the untaxed net amount.
                            esttx = esttx + myann + "#" + numerofacture + "#" + myf.cfacturedate.ToShortDateString() + "##" + "F" + numerofacture + "#"
                   + "MONTANT TTC" + "#" + libclient + "#" + mymacf.ToString().Replace(".", ",")
                   + "#" + "D" + "#" + "7000000000" + "#" + "33" + "#" + "FACTURE DE VENTE F" + numerofacture + "#" + "015" + "#" + mymacf + "#" + "DT#" + "01,00000000" + "\n";
                            Console.WriteLine(esttx);
                            byte[] info = new System.Text.UTF8Encoding(true).GetBytes(esttx);
                            fs.Write(info, 0, info.Length);

                            string esttx2 = "DOS#JAL#";
                            string esttx3 = "DOS#JAL#";
                            string esttx4 = "DOS#JAL#";
                            string esttx5 = "DOS#JAL#";

                            decimal simtht;
                            decimal simtvaa;
                            // The taxed net amount and the VAT are summed over the detail lines
                            // with a positive tva. SUM returns a single row, with NULL values when
                            // no detail line matches.
                            string qry2 = "select sum(totalhtnet),sum(vtva) from detcfactures where tva >0 and cfactureid  = @cfactureid";
                            using (departmentContext ey = new departmentContext())
                            {
                                object simht = new object();
                                object simtva = new object();
                                var conn = ey.Database.GetDbConnection();
                                if (conn.State.Equals(System.Data.ConnectionState.Closed))
                                {
                                    conn.Open();
                                }
                                using (var command = conn.CreateCommand())
                                {
                                    command.CommandText = qry2;
                                    var factureParam = command.CreateParameter();
                                    factureParam.ParameterName = "@cfactureid";
                                    factureParam.Value = myf.cfactureid;
                                    command.Parameters.Add(factureParam);
                                    using (var reader = command.ExecuteReader())
                                    {
                                        while (reader.Read())
                                        {
                                            simht = reader[0];
                                            simtva = reader[1];
                                        }
                                    }
                                }

                                // The raw SUM results are converted to decimal with the DevExpress
                                // helper before they are formatted.
                                simtht = DevExpress.Xpf.Editors.Helpers.ObjectToDecimalConverter.TryConvertToDecimal(simht);
                                simtvaa = DevExpress.Xpf.Editors.Helpers.ObjectToDecimalConverter.TryConvertToDecimal(simtva);
                            }

                            var myht = string.Format("{0:0.000}", simtht);
                            // The amount written on the TVA line is the VAT sum from the query.
                            var myhtva = string.Format("{0:0.000}", simtvaa);
                            esttx2 = esttx2 + myann + "#" + numerofacture + "#" + myf.cfacturedate.ToShortDateString() + "##" + "F" + numerofacture + "#"
                                       + "HTV" + "#" + "7071000000" + "#" + myht.ToString().Replace(".", ",")
                       + "#" + "C" + "#" + libclient + "#" + "33" + "#" + "FACTURE DE VENTE F" + numerofacture + "#" + "015" + "#" + myht.ToString().Replace(".", ",") + "#" + "DT#"
                       + "01,00000000" + "\n";

                            byte[] info2 = new System.Text.UTF8Encoding(true).GetBytes(esttx2);
                            fs.Write(info2, 0, info2.Length);
                            // tva
                            esttx3 = esttx3 + myann + "#" + numerofacture + "#" + myf.cfacturedate.ToShortDateString() + "##" + "F" + numerofacture + "#"
                                          + "TVA" + "#" + "4367500000" + "#" + myhtva.ToString().Replace(".", ",")
                                              + "#" + "C" + "#" + libclient + "#" + "33" + "#" + "FACTURE DE VENTE F" + numerofacture + "#" + "015" + "#" + myhtva.ToString().Replace(".", ",") + "#"
                                              + "DT#" + "01,00000000" + "\n";

                            byte[] info3 = new System.Text.UTF8Encoding(true).GetBytes(esttx3);
                            fs.Write(info3, 0, info3.Length);
                            // tb
                            esttx4 = esttx4 + myann + "#" + numerofacture + "#" + myf.cfacturedate.ToShortDateString() + "##" + "F" + numerofacture + "#"
                                          + "DT TIMBRE" + "#" + "6654000000" + "#" + mymd.ToString().Replace(".", ",")
                                              + "#" + "C" + "#" + libclient + "#" + "33" + "#" + "FACTURE DE VENTE F" + numerofacture + "#" + "015" + "#" + mymd.ToString().Replace(".", ",") + "#"
                                              + "DT#" + "01,00000000" + "\n";

                            byte[] info4 = new System.Text.UTF8Encoding(true).GetBytes(esttx4);
                            fs.Write(info4, 0, info4.Length);
                            // This sums the net amounts of the detail lines with a tva of exactly
                            // zero. Details with a negative tva are counted by neither this query
                            // nor the taxed one.
                            string qry3 = "select sum(totalhtnet) from detcfactures where tva = 0 and cfactureid  = @cfactureid";
                            decimal simht21;
                            using (departmentContext ef = new departmentContext())
                            {
                                object simht2 = new object();
                                var conn = ef.Database.GetDbConnection();
                                if (conn.State.Equals(System.Data.ConnectionState.Closed))
                                {
                                    conn.Open();
                                }
                                using (var command = conn.CreateCommand())
                                {
                                    command.CommandText = qry3;
                                    var factureParam = command.CreateParameter();
                                    factureParam.ParameterName = "@cfactureid";
                                    factureParam.Value = myf.cfactureid;
                                    command.Parameters.Add(factureParam);
                                    using (var reader = command.ExecuteReader())
                                    {
                                        while (reader.Read())
                                        {
                                            simht2 = reader[0];
                                        }
                                    }
                                }
                                simht21 = DevExpress.Xpf.Editors.Helpers.ObjectToDecimalConverter.TryConvertToDecimal(simht2);
                            }

                            var myht21 = string.Format("{0:0.000}", simht21);

                            esttx5 = esttx5 + myann + "#" + numerofacture + "#" + myf.cfacturedate.ToShortDateString() + "##" + "F" + numerofacture + "#"
                       + "MONTANT H TVA" + "#" + "7071000000" + "#" + myht21.ToString().Replace(".", ",")
                       + "#" + "C" + "#" + libclient + "#" + "33" + "#" + "FACTURE DE VENTE F" + numerofacture + "#" + "015" + "#" + myht21.ToString().Replace(".", ",") + "#" + "DT#"
                       + "01,00000000" + "\n";

                            byte[] info5 = new System.Text.UTF8Encoding(true).GetBytes(esttx5);
                            fs.Write(info5, 0, info5.Length);
                        }
                    }

                }
                // UseShellExecute opens the written file with the program the system associates
                // with its extension.
                Process.Start(new ProcessStartInfo(make) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                // Database, file and cast errors all end up here. The message is shown, and the
                // file is not opened.
                DXMessageBox.Show(ex.Message);
            }
        }
    }
}
