/*
 * A WPF user control that lists sales invoices in a DevExpress grid and passes its toolbar actions
 * either to the bound cfactureCollectionViewModel or straight to the database. The print buttons
 * and the context bar items call the view model's Print or Edit with a code string. On load, one
 * bar button is built for each cached invoice status; clicking one writes that status id for the
 * selected or current invoices in a single transaction, then updates the grid objects and
 * refreshes. The export buttons either hand the visible columns and the live grid to an exportinfo
 * window, or write a '#'-separated text file with several lines per visible invoice, using raw SQL
 * for client codes and line totals. Unload handlers dispose the view model and detach the grid
 * until it loads again.
 */
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors.Helpers;
using DevExpress.Xpf.Grid.LookUp;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for cfacturecollectionview.xaml
    /// </summary>
    public partial class cfactureCollectionView : UserControl
    {

        /// <summary>
        /// Filled in UserControl_Loaded from mydbinit.statusfactures. StatusItem_ItemClick looks up
        /// the chosen status here so that edited grid rows get both the status id and the matching
        /// status object.
        /// </summary>
        private List<statusfacture> liststatus = new List<statusfacture>();

        /// <summary>
        /// The accounting export button appears only when mydbinit.isbaseimport is true. Hidden,
        /// unlike Collapsed, keeps the button's layout space. Any exception from
        /// InitializeComponent or this check is shown in a message box, and the control is still
        /// constructed.
        /// </summary>
        public cfactureCollectionView()
        {
            try {
                InitializeComponent();
                btexportcompta.Visibility = mydbinit.isbaseimport ? Visibility.Visible : Visibility.Hidden;

            }
            catch (Exception ex) { DevExpress.Xpf.Core.DXMessageBox.Show(ex.Message); }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Disposes the DataContext only when it implements IDisposable. Exceptions from Dispose
        /// are swallowed so that unloading carries on.
        /// </summary>
        private void CfactureCollectionView_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.DataContext is IDisposable)
                {
                    ((System.IDisposable)this.DataContext).Dispose();

                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Performs the same disposal as the Unloaded handler when the dispatcher starts shutting
        /// down. If both handlers run, Dispose is called twice on the same object.
        /// </summary>
        private void OnDispatcherShutDownStarted(object sender, EventArgs e)
        {
            try
            {
                if (this.DataContext is IDisposable)
                {
                    ((System.IDisposable)this.DataContext).Dispose();

                }
            }
            catch (Exception ex)
            {

            }
        }


        private void TableView_CellValueChanged(object sender, DevExpress.Xpf.Grid.CellValueChangedEventArgs e)
        {
            try
            {
                var currentColumn = e.Column;
                if (currentColumn.FieldName == "netapayer")
                {

                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Returns 0 for every docid; no lookup is made.
        /// </summary>
        private int Getstatusdoc(long docid)
        {
            int currentstatutdoc = 0;
            return currentstatutdoc;
        }

        private void gridControl_CustomColumnDisplayText(object sender, DevExpress.Xpf.Grid.CustomColumnDisplayTextEventArgs e)
        {
           

            
        }

        /// <summary>
        /// Setting the conditional-formatting value as the result and marking the event handled
        /// lets conditional colours show on a cell instead of the grid's own selection appearance.
        /// </summary>
        private void TableView_CustomCellAppearance(object sender, DevExpress.Xpf.Grid.CustomCellAppearanceEventArgs e)
        {
            
                e.Result = e.ConditionalValue;
                e.Handled = true;

            

        }

        /// <summary>
        /// Clearing ItemsSource and the field detaches the grid from the bound collection when it
        /// unloads; both are restored when the grid is loaded again.
        /// </summary>
        private void gridControl_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                DevExpress.Xpf.Grid.GridControl objgrid = sender as DevExpress.Xpf.Grid.GridControl;
                // Registered while objgrid still refers to the grid, because the callback assigns
                // that grid back into this.gridControl on the next load.
                Util.RestoreOnNextLoad(objgrid, g => this.gridControl = g);
                objgrid.ItemsSource = null;
                this.gridControl = null;
                
            }
            catch (Exception ex)
            {

            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// The four numbered print buttons differ only in the code string sent to the view model's
        /// Print. What each code produces is decided by the view model.
        /// </summary>
        private void btprint1_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                var context = this.DataContext as cfactureCollectionViewModel;
                // Without a cfactureCollectionViewModel as DataContext, the click does nothing.
                if (context == null)
                    return;
                context.Print("1");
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
                var context = this.DataContext as cfactureCollectionViewModel;
                if (context == null)
                    return;
                // Same path as btprint1_Click, with code "2".
                context.Print("2");
            }
            catch (Exception ex)
            {

            }
            
        }

        private void btprint3_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var context = this.DataContext as cfactureCollectionViewModel;
                if (context == null)
                    return;
                // Same path as btprint1_Click, with code "3".
                context.Print("3");
            }
            catch (Exception ex)
            {

            }
            
        }

        private void btprint4_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var context = this.DataContext as cfactureCollectionViewModel;
                if (context == null)
                    return;
                // Same path as btprint1_Click, with code "4".
                context.Print("4");
            }
            catch (Exception ex)
            {

            }
            
        }

        /// <summary>
        /// Builds the column list for a generic export window and opens it. Any exception,
        /// including one from a column header, is shown in a message box.
        /// </summary>
        private void btexport_Click(object sender, RoutedEventArgs e)
        {
          
            try
            {
                exportinfo myinfo = new exportinfo("factureclient");



                DevExpress.Xpf.Grid.GridControl gridcontrols = this.gridControl;
                // Only visible columns are offered, in the view's visible order. Each one becomes
                // an exportdata row pairing its FieldName with its header text.
                var allColumns = this.TableView.VisibleColumns;
                List<exportdata> datacolumn = new List<exportdata>();
                foreach (var col in allColumns)
                {


                    datacolumn.Add(new exportdata()
                    {
                        colonne = col.FieldName,
                        libelle = col.Header.ToString()


                    });



                }

                myinfo.gridControl2.ItemsSource = datacolumn;


           
                // The window receives the live grid reference, not a copy of its rows.
                myinfo.gridcontrolfinal = gridcontrols;

                // Show is modeless, so this handler returns while the export window stays open.
                myinfo.Show();

            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Writes an accounting text file with one line per entry. A non-taxed invoice produces
        /// three lines and a taxed invoice produces five. Each line is a '#'-separated record that
        /// begins with the same fixed prefix, followed by the year, the shortened invoice number,
        /// the short date, an 'F'-prefixed reference, a label, an account, an amount, a D or C
        /// marker, a further account and a description. The file is then opened with its shell
        /// association.
        /// </summary>
        private void btexportcompta_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                

                Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();

                // Set default file name and file extension
                dlg.FileName = "ListeDesFacturesVentes"; // Default file name
                // The dialog appends .txt when the user types a name without an extension.
                dlg.DefaultExt = ".txt"; // Default file extension

                // Display save file dialog box
                if (dlg.ShowDialog() != true)
                    return;


                // Get the selected file name
                string filename = dlg.FileName;



                // Only the rows the grid currently shows are exported, in display order. Rows
                // hidden by a filter are left out.
                var gridData = gridControl.VisibleItems;

                  // File.Create overwrites an existing file with the same name. If an exception
                  // occurs partway, the lines written so far stay in the file and the file is not
                  // opened.
                  using (FileStream fs = File.Create(filename))
                {


                    foreach (cfacture mydata in gridData)
                    {
                        // Every line of an invoice starts with this fixed prefix. The year, number
                        // and date that follow are repeated on each line so that every line stands
                        // alone.
                        string exportchaine = "DOS#JAL#";

                        string exportchaineyear = mydata.cfacturedate.Year.ToString();

                        string codeclilent = "";
                        string sqlstring2 = "select clientcode from clients where  clientid = @clientid";
                        // A fresh departmentContext is used for each invoice's lookup. Disposing
                        // it at the end of the block releases the connection it opened.
                        using (var context = new departmentContext())
                        {
                            object mystock = "";

                            DbConnection conn2 = context.Database.GetDbConnection();
                            // ExecuteReader needs an open connection, and a raw DbCommand does not
                            // open one itself.
                            if (conn2.State.Equals(ConnectionState.Closed)) { conn2.Open(); }
                            using (DbCommand cmd = conn2.CreateCommand())
                            {

                                cmd.CommandText = sqlstring2;
                                DbParameter clientparam = cmd.CreateParameter();
                                clientparam.ParameterName = "@clientid";
                                // A null clientid is sent as DBNull. The comparison "clientid =
                                // NULL" matches no row, so the client code stays empty.
                                clientparam.Value = (object)mydata.clientid ?? DBNull.Value;
                                cmd.Parameters.Add(clientparam);
                                using (DbDataReader dr = cmd.ExecuteReader())
                                {
                                    // If several rows matched, the last one read wins; if none
                                    // matched, mystock keeps its empty string.
                                    while (dr.Read())
                                    {
                                        mystock = dr["clientcode"];
                                    }
                                }


                            }


                           // With no matching client this is an empty string, so the client
                           // field of every line for this invoice is left empty.
                           codeclilent = mystock.ToString();

                        }

                        string exportchainenumero = "";
                        // A seven-character number loses its first two characters. For example,
                        // 2300123 becomes "00123". Any other length is used as is, so 12345 stays
                        // "12345".
                        if (mydata.cfacturenumero.ToString().Length == 7)
                        {
                            exportchainenumero = mydata.cfacturenumero.ToString().Substring(2, 5);
                        }
                        else
                        {
                            exportchainenumero = mydata.cfacturenumero.ToString();
                        }
                        decimal monttantc = mydata.totalttc;
                         // The "0.000" format always gives three decimals, using the current
                         // culture's separator. Where that separator is a point, the Replace calls
                         // below turn 1234.5 into "1234,500".
                         var formattedNumbertc = string.Format("{0:0.000}", monttantc);


                        // The stamp duty (droittimbre) is formatted the same way. Both branches
                        // use it for the stamp line.
                        var formattedNumbertc1 = string.Format("{0:0.000}", mydata.droittimbre);
                            // A total VAT of exactly zero selects the three-line layout: the full
                            // total, the total without stamp duty, and the stamp. Any other value,
                            // including a negative one, selects the five-line layout, which splits
                            // the amount using sums over the invoice's detail lines.
                            if(mydata.totaltva==0)
                            {


                            // The first line puts the client code in the account position and the
                            // full total with the D marker. The later lines put fixed accounts
                            // first and the client code after the C marker.
                            exportchaine = exportchaine + exportchaineyear + "#" + exportchainenumero + "#" + mydata.cfacturedate.ToShortDateString() + "##F" + exportchainenumero + "#MONTANT#" + codeclilent + "#" + formattedNumbertc.ToString().Replace(".", ",") + "#D#7000000000#33#Facture N f " + exportchainenumero + "#015#" + formattedNumbertc + "#DT#01,00000000\n";

                            // Also echoes the line to the console output. Only the fs.Write calls
                            // put it in the file.
                            Console.WriteLine(exportchaine);
                            // GetBytes never emits a byte-order mark. The true argument only
                            // affects GetPreamble, so the file has no BOM.
                            Byte[] info = new UTF8Encoding(true).GetBytes(exportchaine);

                                fs.Write(info, 0, info.Length);

                                string exportchaine2 = "DOS#JAL#";

                            // The amount is the total minus the stamp duty. For example, a total
                            // of 119.600 with a stamp of 0.600 gives "119,000" in both amount
                            // fields.
                            exportchaine2 = exportchaine2 + exportchaineyear + "#" + exportchainenumero + "#" + mydata.cfacturedate.ToShortDateString() + "##F" + exportchainenumero + "#MONTANT#7071000000#" + (mydata.totalttc-mydata.droittimbre).ToString("0.000").Replace(".", ",") + "#C#" + codeclilent + "#33#Facture N f " + exportchainenumero + "#015#" + (mydata.totalttc - mydata.droittimbre).ToString("0.000").Replace(".", ",") + "#DT#01,00000000\n";
                            info = new UTF8Encoding(true).GetBytes(exportchaine2);
                            fs.Write(info, 0, info.Length);

                            string exportchaine3 = "DOS#JAL#";
                            // Uses the stamp amount formatted earlier, with its separator replaced
                            // in both amount fields.
                            exportchaine3 = exportchaine3 + exportchaineyear + "#" + exportchainenumero + "#" + mydata.cfacturedate.ToShortDateString() + "##F" + exportchainenumero + "#TMBRE#6654000000#" + formattedNumbertc1.ToString().Replace(".", ",") + "#C#" + codeclilent + "#33#Facture N f " + exportchainenumero + "#015#" + formattedNumbertc1.ToString().Replace(".", ",") + "#DT#01,00000000\n";
                            info = new UTF8Encoding(true).GetBytes(exportchaine3);
                            fs.Write(info, 0, info.Length);



                        }
                            else
                            {

                            // The same layout as the first line of the non-taxed branch, with a
                            // different label and description.
                            exportchaine = exportchaine + exportchaineyear + "#" + exportchainenumero + "#" + mydata.cfacturedate.ToShortDateString() + "##F" + exportchainenumero + "#MONTANT TTC#" + codeclilent + "#" + formattedNumbertc.ToString().Replace(".", ",") + "#D#7000000000#33#FACTURE DE VENTE F" + exportchainenumero + "#015#" + formattedNumbertc + "#DT#01,00000000\n";

                            Console.WriteLine(exportchaine);
                            Byte[] info = new UTF8Encoding(true).GetBytes(exportchaine);

                            fs.Write(info, 0, info.Length);

                            string exportchaineHT = "DOS#JAL#";
                            string exportchaineTVA = "DOS#JAL#";
                            string exportchaineTVA1 = "DOS#JAL#";
                            string exportchaineTVA2 = "DOS#JAL#";
                            decimal montanHT = 0;
                            decimal monttantva = 0;



                            // Sums only detail lines with a positive rate. An aggregate without
                            // GROUP BY always returns exactly one row, so the reader loop runs
                            // once. With no matching lines, both values are NULL.
                            string sqlstring3 = "select sum(totalhtnet),sum(vtva) from detcfactures where tva >0 and cfactureid  = @cfactureid";
                            using (var context = new departmentContext())
                            {
                                // These placeholders are always overwritten by the single
                                // aggregate row before conversion.
                                object mystockHT = new object();
                                object mystockTVA = new object();

                                DbConnection conn2 = context.Database.GetDbConnection();
                                if (conn2.State.Equals(ConnectionState.Closed)) { conn2.Open(); }
                                using (DbCommand cmd = conn2.CreateCommand())
                                {

                                    cmd.CommandText = sqlstring3;
                                    DbParameter factureparam = cmd.CreateParameter();
                                    factureparam.ParameterName = "@cfactureid";
                                    factureparam.Value = mydata.cfactureid;
                                    cmd.Parameters.Add(factureparam);
                                    using (DbDataReader dr = cmd.ExecuteReader())
                                    {
                                        while (dr.Read())
                                        {
                                            mystockHT = dr[0];
                                            mystockTVA = dr[1];
                                        }
                                    }


                                }


                                // The NULL sums from an invoice with no matching lines reach the
                                // converter as DBNull.
                                montanHT = ObjectToDecimalConverter.TryConvertToDecimal(mystockHT);
                                monttantva = ObjectToDecimalConverter.TryConvertToDecimal(mystockTVA);
                            }
                            // The same three-decimal formatting as the totals. The commas are
                            // applied where each line is built.
                            var formattedNumberHt = string.Format("{0:0.000}", montanHT);
                                var formattedNumberTva = string.Format("{0:0.000}", monttantva);


                           

                                // The net amount of the taxed lines, with the C marker and the
                                // client code after it.
                                exportchaineHT = exportchaineHT + exportchaineyear + "#" + exportchainenumero + "#" + mydata.cfacturedate.ToShortDateString() + "##F" + exportchainenumero + "#HTV#7071000000#" + formattedNumberHt.ToString().Replace(".", ",") + "#C#" + codeclilent + "#33#FACTURE DE VENTE F" + exportchainenumero + "#015#" + formattedNumberHt.ToString().Replace(".", ",") + "#DT#01,00000000\n";
                            info = new UTF8Encoding(true).GetBytes(exportchaineHT);
                            fs.Write(info, 0, info.Length);

                            // The summed VAT of the taxed lines. It is taken from detcfactures,
                            // not from mydata.totaltva.
                            exportchaineTVA = exportchaineTVA + exportchaineyear + "#" + exportchainenumero + "#" + mydata.cfacturedate.ToShortDateString() + "##F" + exportchainenumero + "#TVA#4367500000#" +  formattedNumberTva.ToString().Replace(".", ",") + "#C#" + codeclilent + "#33#FACTURE DE VENTE F" + exportchainenumero + "#015#" +formattedNumberTva.ToString().Replace(".", ",") + "#DT#01,00000000\n"; 
                            info = new UTF8Encoding(true).GetBytes(exportchaineTVA);
                            fs.Write(info, 0, info.Length);

                            // Taxed invoices also get a stamp line, built from the same formatted
                            // stamp value as the non-taxed branch.
                            exportchaineTVA1 = exportchaineTVA1 + exportchaineyear + "#" + exportchainenumero + "#" + mydata.cfacturedate.ToShortDateString() + "##F" + exportchainenumero + "#DT TIMBRE#6654000000#" + formattedNumbertc1.ToString().Replace(".", ",") + "#C#" + codeclilent + "#33#FACTURE DE VENTE F" + exportchainenumero + "#015#" + formattedNumbertc1.ToString().Replace(".", ",") + "#DT#01,00000000\n";
                            info = new UTF8Encoding(true).GetBytes(exportchaineTVA1);
                            fs.Write(info, 0, info.Length);

                            // Covers the lines with a zero rate. Lines whose tva is negative or
                            // NULL fall into neither this sum nor the taxed sum.
                            string sqlstring4 = "select sum(totalhtnet) from detcfactures where tva = 0 and cfactureid  = @cfactureid";
                            decimal montanHT2 = 0;
                            using (var context = new departmentContext())
                            {
                                object mystockHT2 = new object();
                                DbConnection conn = context.Database.GetDbConnection();
                                if (conn.State.Equals(ConnectionState.Closed)) { conn.Open(); }
                                using (DbCommand cmd = conn.CreateCommand())
                                {

                                    cmd.CommandText = sqlstring4;
                                    DbParameter factureparam = cmd.CreateParameter();
                                    factureparam.ParameterName = "@cfactureid";
                                    factureparam.Value = mydata.cfactureid;
                                    cmd.Parameters.Add(factureparam);
                                    using (DbDataReader dr = cmd.ExecuteReader())
                                    {
                                        while (dr.Read())
                                        {
                                            mystockHT2 = dr[0];
                                        }
                                    }


                                }
                                montanHT2 = ObjectToDecimalConverter.TryConvertToDecimal(mystockHT2);

                            }
                            var formattedNumber3 = string.Format("{0:0.000}", montanHT2);

                            // Written for every taxed invoice, even when it has no zero-rate
                            // lines.
                            exportchaineTVA2 = exportchaineTVA2 + exportchaineyear + "#" + exportchainenumero + "#" + mydata.cfacturedate.ToShortDateString() + "##F" + exportchainenumero + "#MONTANT H TVA#7071000000#" + formattedNumber3.ToString().Replace(".", ",") + "#C#" + codeclilent + "#33#FACTURE DE VENTE F" + exportchainenumero + "#015#" + formattedNumber3.ToString().Replace(".", ",") + "#DT#01,00000000\n";
                                info = new UTF8Encoding(true).GetBytes(exportchaineTVA2);
                            fs.Write(info, 0, info.Length);



                        }

                    }
                }

                // Open document 
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(filename) { UseShellExecute = true });


            }
            catch (Exception ex)
            {
                // Any failure, whether from the dialog, the queries or the file, is shown as a
                // message. Lines already written stay in the file.
                DevExpress.Xpf.Core.DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Handles the context bar items by their Tag. Tag "1" edits the current row. Tag "2"
        /// prints with code "0", but only when at least one invoice id was gathered and the current
        /// row is a cfacture.
        /// </summary>
        private void BarButtonItem_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            try
            {
                var buttonTag = e.Item.Tag;
                if (buttonTag == null)
                    return;
              
               
                List<long> myselecteids = new List<long>();
                if (this.gridControl.SelectedItems != null && this.gridControl.SelectedItems.Count > 0)
                {
                    // Cast throws if any selected item is not a cfacture. The outer catch then
                    // ends the click with no action.
                    myselecteids = this.gridControl.SelectedItems.Cast<cfacture>().Select(x => x).Select(x => x.cfactureid).ToList();
                }
                else
                {
                    if (this.gridControl.CurrentItem != null)
                    {
                        // With no selection, the current row alone is used. If there is no current
                        // row, the list stays empty and case "2" does nothing.
                        myselecteids.Add((this.gridControl.CurrentItem as cfacture).cfactureid);
                    }
                }
                string libelleString = buttonTag.ToString();
                
                // Comparing the tag's string form means an integer tag of 1 and a string tag of
                // "1" both match.
                switch (libelleString)
                {
                    case "1":
                        {
                            var context = this.DataContext as cfactureCollectionViewModel;
                            if (context == null)
                                return;

                            var myrecord = this.gridControl.CurrentItem as cfacture;
                            if (myrecord != null)
                            {
                                // Edit receives the current row, not the selection, even when
                                // several rows are selected.
                                context.Edit(myrecord);
                            }

                        }
                        break;
                    case "2":
                        // The id list only decides whether printing happens. Print itself receives
                        // just the code.
                        if (myselecteids != null && myselecteids.Count > 0)
                        {
                           
                            var context = this.DataContext as cfactureCollectionViewModel;
                            if (context == null)
                            {
                                return;
                            }
                            if (this.gridControl.CurrentItem is cfacture)
                            {
                                context.Print("0");
                            }
                        }
                       
                        break;



                }


            }
            catch (Exception ex)
            {

            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {

                // mydbinit.statusfactures serves as a cache. The query runs only while the cache
                // is null, and every later load reuses that list.
                if (mydbinit.statusfactures==null)
                {
                    // AsNoTracking keeps the loaded statuses out of the shared context's change
                    // tracker.
                    mydbinit.statusfactures = mydbinit.mycontext.statusfactures.AsNoTracking().ToList() ;

                }
                liststatus = mydbinit.statusfactures;
                foreach (var status in liststatus)
                {
                    // Each status becomes one bar button. Its Tag holds statusfactureid, which
                    // StatusItem_ItemClick parses back with int.Parse.
                    BarButtonItem myitem = new BarButtonItem
                    {
                        Content = status.libelle,
                        Tag = status.statusfactureid,
                        Background = getcolor(status.couleur),

                    };


                    myitem.ItemClick += StatusItem_ItemClick;
                    this.brStatus.Items.Add(myitem);
                }



            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// BrushConverter accepts colour names and hex strings such as "#FF0000". A null,
        /// unparsable or non-solid value yields null, so that item gets no background.
        /// </summary>
        private System.Windows.Media.SolidColorBrush getcolor(string libcolor)
        {
            try
            {

                return (System.Windows.Media.SolidColorBrush)new BrushConverter().ConvertFrom(libcolor);
            }
            catch (Exception ex)
            {

            }
            return null;
        }
        /// <summary>
        /// Applies the clicked status to the chosen invoices in three steps. First, one UPDATE per
        /// id runs inside a single transaction. Then the in-memory cfacture objects receive the new
        /// id and status object. Finally, the view model refreshes, or the grid does when no view
        /// model is bound.
        /// </summary>
        private void StatusItem_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            try
            {
                var buttonTag = e.Item.Tag;
                if (buttonTag != null)
                {
                    // int.Parse throws for a tag that is not an integer. The outer catch then ends
                    // the click with no change.
                    int currentstatusid = int.Parse(buttonTag.ToString());
                    try
                    {
                        List<long> myselecteids = new List<long>();
                        // The id list uses the selection only when more than one row is selected.
                        // With exactly one selected row, the database update targets the current
                        // row instead.
                        if (this.gridControl.SelectedItems != null && this.gridControl.SelectedItems.Count > 1)
                        {
                            myselecteids = this.gridControl.SelectedItems.Cast<cfacture>().ToList().Select(x => x).Select(x => x.cfactureid).ToList();

                        }
                        else
                        {
                            if (this.gridControl.CurrentItem != null)
                            {
                                myselecteids.Add((this.gridControl.CurrentItem as cfacture).cfactureid);
                            }
                        }
                        using (var localDb = new departmentContext())
                        {
                            try
                            {
                                // The transaction makes the per-row updates all-or-nothing. Any
                                // failing UPDATE rolls back every change made before it.
                                localDb.Database.BeginTransaction();
                                foreach (long myidex in myselecteids)
                                {

                                    // ExecuteSqlRaw turns {0} and {1} into database parameters, so
                                    // the values are not pasted into the SQL text.
                                    localDb.Database.ExecuteSqlRaw("update cfactures set statusfactureid={0} where cfactureid={1}", currentstatusid, myidex);
                                }
                                localDb.Database.CommitTransaction();


                            }
                            catch (Exception exf)
                            {
                                localDb.Database.RollbackTransaction();
                            }

                        }
                        statusfacture mystatus = null;
                        // Unlike the id list above, this update of the grid objects uses the
                        // selection whenever at least one row is selected.
                        if (this.gridControl.SelectedItems != null && this.gridControl.SelectedItems.Count > 0)
                        {
                            // FirstOrDefault gives null when the id is not in liststatus, which
                            // clears the row's status object.
                            mystatus = liststatus.Where(x => x.statusfactureid == currentstatusid).FirstOrDefault();
                            foreach (var myselectedRecord in this.gridControl.SelectedItems)
                            {
                                (myselectedRecord as cfacture).statusfactureid = currentstatusid;
                                (myselectedRecord as cfacture).statusfacture = mystatus;

                            }
                        }


                        else
                        {
                            if (this.gridControl.CurrentItem != null)
                            {
                                mystatus = liststatus.Where(x => x.statusfactureid == currentstatusid).FirstOrDefault();
                                (this.gridControl.CurrentItem as cfacture).statusfactureid = currentstatusid;
                                (this.gridControl.CurrentItem as cfacture).statusfacture = mystatus;
                            }
                        }
                        // Refreshing reloads or redraws the rows so that the grid shows the status
                        // that was just written.
                        var context = this.DataContext as cfactureCollectionViewModel;
                        if (context != null)
                        {
                            context.Refresh();

                        }
                        else
                        {
                            this.gridControl.RefreshData();
                        }

                    }
                    catch (Exception exlocale)
                    {
                    }

                }


            }
            catch (Exception ex)
            {

            }
        }

        private void ComboBoxEdit_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {

        }

        private void SimpleButton_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
