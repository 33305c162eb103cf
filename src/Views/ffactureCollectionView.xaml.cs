/*
 * Code-behind for the purchase-invoice list view. The constructor shows the accounting-export
 * button only when mydbinit.isbaseimport is true. Button_Click_1 walks the grid's visible rows and
 * writes '#'-separated lines for each invoice to a text file, then opens the file. For each
 * invoice it runs separate database queries for the supplier code and, for invoices with VAT, for
 * sums over detail lines. The print buttons pass "1", "2" or "3" to the view model's Print.
 * btexport opens an exportinfo window listing the visible columns. Errors from the export paths
 * are shown in a DXMessageBox, while errors from printing are ignored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using Microsoft.Win32;
using DevExpress.Xpf.Editors.Helpers;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using DevExpress.Xpf.Core;


namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for ffactureCollectionView.xaml
    /// </summary>
    public partial class ffactureCollectionView : UserControl
    {
        public ffactureCollectionView()
        {
            try
            {
                InitializeComponent();
                // The button is shown only when isbaseimport equals true; any other value
                // collapses it.
                btexportcompta.Visibility = (mydbinit.isbaseimport == true ? Visibility.Visible : Visibility.Collapsed);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Writes the export file, then opens it. Everything runs on the UI thread, with one to
        /// three queries per invoice.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                var saveFileDialog = new SaveFileDialog();
                saveFileDialog.FileName = "ListeDesFacturesAchats"; // Default file name
                saveFileDialog.DefaultExt = ".txt"; // Default file extension
                // If the dialog is cancelled, no file is created.
                if (saveFileDialog.ShowDialog() != true)
                    return;
                var filename = saveFileDialog.FileName;
                var source = gridControl.ItemsSource;
                var ids = new List<int>() { };
                var ids1 = new List<string>() { };
                // VisibleItems follows the grid's current filtering and sorting, so the file
                // matches what the user sees, in display order.
                var itemsource = gridControl.VisibleItems;
                // File.Create replaces any existing file. The stream is closed at the end of this
                // block, before Process.Start opens the file.
                using (var writer = File.Create(filename))
                {
                    // Each row is cast to ffacture. A row of another type throws, which stops the
                    // export with a message and leaves the lines already written in the file.
                    foreach (ffacture item in itemsource)
                    {
                        // Every line starts with this fixed prefix. The fields that follow are
                        // joined by '#', and the invoice year comes first.
                        string line = "DOS#JAL#";
                        var ln2 = item.ffacturedate.Year.ToString();
                        var codefournisseur = "";
                        // Looks up the supplier's code by id. A new context is created for each
                        // invoice, and its connection is opened if it is closed.
                        string commandTextpedio2 = "select fournisseurcode from fournisseurs where  fournisseurid = @fournisseurid";
                        using (var db = new departmentContext())
                        {
                            object result = new object();
                            DbConnection dbconnection = db.Database.GetDbConnection();
                            if (dbconnection.State.Equals(ConnectionState.Closed))
                                dbconnection.Open();
                            using (DbCommand cmd = dbconnection.CreateCommand())
                            {
                                cmd.CommandText = commandTextpedio2;
                                var param = cmd.CreateParameter();
                                param.ParameterName = "@fournisseurid";
                                // A null id is sent as DBNull.Value, so the parameter always
                                // carries a value.
                                param.Value = (object)item.fournisseurid ?? DBNull.Value;
                                cmd.Parameters.Add(param);
                                using (var reader = cmd.ExecuteReader())
                                {
                                    while (reader.Read())
                                    {
                                        // If several rows match, the last one read wins.
                                        result = reader["fournisseurcode"];
                                    }
                                }
                            }
                            // With no matching row, result is still the placeholder object and its
                            // ToString gives "System.Object". A database NULL gives an empty
                            // string.
                            codefournisseur = result.ToString();
                        }
                        var factnum = "";
                        // A number with exactly seven characters keeps characters 2 to 6. For
                        // example, 2400123 becomes "00123"; any other length is used as it is.
                        if (item.ffacturenumero.ToString().Length == 7)
                        {
                            factnum = item.ffacturenumero.ToString().Substring(2, 5);
                        }
                        else
                        {
                            factnum = item.ffacturenumero.ToString();
                        }



                        decimal totalttc = item.totalttc;

                        // Amounts always carry three decimals. Where Replace(".", ",") is applied,
                        // 1234.5 becomes "1234.500" and then "1234,500".
                        string n = string.Format("{0:0.000}", totalttc);
                        string ntmbre = string.Format("{0:0.000}", item.droittimbre);
                        // Without VAT, three lines are written: the total, the total minus stamp
                        // duty, and the stamp duty. For example, totalttc 119 with droittimbre 1
                        // gives 119,000, 118,000 and 1,000. With VAT, five lines are written.
                        if (item.totaltva == 0)
                        {

                            line += ln2 + "#" + item.numerointerne + "#" + item.ffacturedate.ToShortDateString() + "##" + item.numerointerne + "#MONTANT#" + codefournisseur + "#" + n.ToString().Replace(".", ",") + "#C#7000000000#33#Facture N f " + factnum + "#015#" + n + "#DT#01,00000000" + "\n";
                            Console.WriteLine(line);
                            // GetBytes never includes the UTF-8 preamble, so no byte-order mark is
                            // written even though the encoding is built with one.
                            var info = new UTF8Encoding(true).GetBytes(line);
                            writer.Write(info, 0, info.Length);


                            var line1 = "DOS#JAL#";
                            // The total minus stamp duty is computed and formatted twice, once for
                            // each amount field.
                            line1 += ln2 + "#" + item.numerointerne + "#" + item.ffacturedate.ToShortDateString() + "##" + item.numerointerne + "#MONTANT#7071000000#" + string.Format("{0:0.000}", item.totalttc - item.droittimbre).ToString().Replace(".", ",") + "#D#" + codefournisseur + "#33#Facture N f " + factnum + "#015#" + string.Format("{0:0.000}", item.totalttc - item.droittimbre).ToString().Replace(".", ",") + "#DT#01,00000000" + "\n";
                            info = new UTF8Encoding(true).GetBytes(line1);
                            writer.Write(info, 0, info.Length);

                            var line3 = "DOS#JAL#";
                            line3 += ln2 + "#" + item.numerointerne + "#" + item.ffacturedate.ToShortDateString() + "##" + item.numerointerne + "#TMBRE#6654000000#" + ntmbre.ToString().Replace(".", ",") + "#D#" + codefournisseur + "#33#Facture N f " + factnum + "#015#" + ntmbre.ToString().Replace(".", ",") + "#DT#01,00000000" + "\n";
                            info = new UTF8Encoding(true).GetBytes(line3);
                            writer.Write(info, 0, info.Length);
                        }
                        else
                        {

                            // The first line of an invoice with VAT carries the full total and
                            // uses C in the side field, while the following lines use D.
                            line += ln2 + "#" + item.numerointerne + "#" + item.ffacturedate.ToShortDateString() + "##" + item.numerointerne + "#MONTANT TTC#" + codefournisseur + "#" + n.ToString().Replace(".", ",") + "#C#7000000000#33#FACTURE D'ACHAT F" + factnum + "#015#" + n + "#DT#01,00000000" + "\n";
                            Console.WriteLine(line);

                            var info = new UTF8Encoding(true).GetBytes(line);
                            writer.Write(info, 0, info.Length);


                            var line1 = "DOS#JAL#";
                            var line2 = "DOS#JAL#";
                            var line4 = "DOS#JAL#";
                            var line5 = "DOS#JAL#";
                            decimal htva = 0;
                            decimal tvamontant = 0;
                            // A single aggregate row returns the net amount and the VAT amount
                            // summed over detail lines whose rate is above zero.
                            string commandTextpedio3 = "select sum(totalhtnet),sum(vtva) from detffactures where tva >0 and ffactureid  = @ffactureid";
                            using (var db = new departmentContext())
                            {
                                object result = new object();
                                object result1 = new object();
                                DbConnection dbconnection = db.Database.GetDbConnection();
                                if (dbconnection.State.Equals(ConnectionState.Closed))
                                    dbconnection.Open();
                                using (DbCommand cmd = dbconnection.CreateCommand())
                                {
                                    cmd.CommandText = commandTextpedio3;
                                    var param = cmd.CreateParameter();
                                    param.ParameterName = "@ffactureid";
                                    param.Value = (object)item.ffactureid ?? DBNull.Value;
                                    cmd.Parameters.Add(param);
                                    using (var reader = cmd.ExecuteReader())
                                    {
                                        while (reader.Read())
                                        {
                                            result = reader[0];
                                            result1 = reader[1];
                                        }
                                    }
                                }
                                // Both sums go through
                                // ObjectToDecimalConverter.TryConvertToDecimal before formatting.
                                htva = ObjectToDecimalConverter.TryConvertToDecimal(result);
                                tvamontant = ObjectToDecimalConverter.TryConvertToDecimal(result1);
                            }
                            var nhtva = string.Format("{0:0.000}", htva);
                            var ntva = string.Format("{0:0.000}", tvamontant);

                            // Written in a fixed order: net with VAT, VAT amount, stamp duty, then
                            // the net of the zero-rate lines.
                            line1 += ln2 + "#" + item.numerointerne + "#" + item.ffacturedate.ToShortDateString() + "##" + item.numerointerne + "#HTV#7071000000#" + nhtva.ToString().Replace(".", ",") + "#D#" + codefournisseur + "#33#FACTURE D'ACHAT F" + factnum + "#015#" + nhtva.ToString().Replace(".", ",") + "#DT#01,00000000" + "\n";
                            info = new UTF8Encoding(true).GetBytes(line1);
                            writer.Write(info, 0, info.Length);

                            line2 += ln2 + "#" + item.numerointerne + "#" + item.ffacturedate.ToShortDateString() + "##" + item.numerointerne + "#TVA#4367500000#" + ntva.ToString().Replace(".", ",") + "#D#" + codefournisseur + "#33#FACTURE D'ACHAT F" + factnum + "#015#" + ntva.ToString().Replace(".", ",") + "#DT#01,00000000" + "\n";
                            info = new UTF8Encoding(true).GetBytes(line2);
                            writer.Write(info, 0, info.Length);


                            line4 += ln2 + "#" + item.numerointerne + "#" + item.ffacturedate.ToShortDateString() + "##" + item.numerointerne + "#DT TIMBRE#6654000000#" + ntmbre.ToString().Replace(".", ",") + "#D#" + codefournisseur + "#33#FACTURE D'ACHAT F" + factnum + "#015#" + ntmbre.ToString().Replace(".", ",") + "#DT#01,00000000" + "\n";
                            info = new UTF8Encoding(true).GetBytes(line4);
                            writer.Write(info, 0, info.Length);



                            // A second aggregate sums the net of lines with a zero rate. Its
                            // result reuses htva, after the earlier value has already been
                            // written.
                            string commandTextpedio4 = "select sum(totalhtnet) from detffactures where tva = 0 and ffactureid  = @ffactureid";
                            using (var db = new departmentContext())
                            {
                                object result = new object();
                                DbConnection dbconnection = db.Database.GetDbConnection();
                                if (dbconnection.State.Equals(ConnectionState.Closed))
                                    dbconnection.Open();
                                using (DbCommand cmd = dbconnection.CreateCommand())
                                {
                                    cmd.CommandText = commandTextpedio4;
                                    var param = cmd.CreateParameter();
                                    param.ParameterName = "@ffactureid";
                                    param.Value = (object)item.ffactureid ?? DBNull.Value;
                                    cmd.Parameters.Add(param);
                                    using (var reader = cmd.ExecuteReader())
                                    {
                                        while (reader.Read())
                                        {
                                            result = reader[0];
                                        }
                                    }
                                }
                                htva = ObjectToDecimalConverter.TryConvertToDecimal(result);
                            }
                            var nhtexonere = string.Format("{0:0.000}", htva);
                            line5 += ln2 + "#" + item.numerointerne + "#" + item.ffacturedate.ToShortDateString() + "##" + item.numerointerne + "#MONTANT H TVA#7071000000#" + nhtexonere.ToString().Replace(".", ",") + "#D#" + codefournisseur + "#33#FACTURE D'ACHAT F" + factnum + "#015#" + nhtexonere.ToString().Replace(".", ",") + "#DT#01,00000000" + "\n";
                            info = new UTF8Encoding(true).GetBytes(line5);
                            writer.Write(info, 0, info.Length);

                        }
                    }
                }
                // UseShellExecute lets the system open the file with the application associated
                // with its extension, instead of trying to run it as a program.
                Process.Start(new ProcessStartInfo(filename) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                // Any failure, including a query error or a file that cannot be written, is shown
                // as a message.
                DXMessageBox.Show(ex.Message);
            }

        }

        private void TableView_CustomCellAppearance(object sender, CustomCellAppearanceEventArgs e)
        {
            e.Result = e.ConditionalValue;
            e.Handled = true;
        }

        /// <summary>
        /// Each print button checks for an ffactureCollectionViewModel data context and passes its
        /// own code to Print. Without that view model nothing happens, and exceptions are ignored.
        /// </summary>
        private void btprint1_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                if (this.DataContext is not ffactureCollectionViewModel content)
                {
                    return;
                }
                content.Print("1");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same as btprint1_Click, with code "2".
        /// </summary>
        private void btprint2_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                if (this.DataContext is not ffactureCollectionViewModel content)
                {
                    return;
                }
                content.Print("2");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same as btprint1_Click, with code "3".
        /// </summary>
        private void btprint3_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                if (this.DataContext is not ffactureCollectionViewModel content)
                {
                    return;
                }
                content.Print("3");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds a list of the visible columns' field names and header texts for an exportinfo
        /// window keyed "listeffacture", and gives it this grid as the data to export.
        /// </summary>
        private void btexport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                exportinfo expinf = new exportinfo("listeffacture");
                DevExpress.Xpf.Grid.GridControl gridc = (DevExpress.Xpf.Grid.GridControl)gridControl;
                var cll = TableView.VisibleColumns;
                List<exportdata> lstdata = new List<exportdata>();
                foreach (DevExpress.Xpf.Grid.GridColumn gc1 in cll)
                {
                    // Header.ToString throws for a column without a header, and the window is then
                    // not shown.
                    lstdata.Add(new exportdata { colonne = gc1.FieldName, libelle = gc1.Header.ToString() });
                }
                expinf.gridControl2.ItemsSource = lstdata;

                expinf.gridcontrolfinal = gridControl;
                // Show opens the window without blocking this view.
                expinf.Show();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }


        private void btexportcompta_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
