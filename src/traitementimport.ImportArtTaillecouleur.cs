/*
 * Lets the user pick a spreadsheet, reads its first worksheet into a DataTable with Syncfusion
 * XlsIO, and turns each row, by column position, into Entity Framework Core entities saved through
 * a new departmentContext. Most methods insert suppliers, clients or products with fixed category
 * and tax ids. importtaillecouleur instead matches rows to existing product variants and adds
 * detail lines to one delivery note inside a transaction. The last two methods renumber stored
 * product codes. Every method appends its extensions to the shared exeltype field before checking
 * the chosen file, and reports any exception in a DXMessageBox instead of throwing it to the
 * caller.
 */
using DevExpress.Xpf.Core;
using Microsoft.EntityFrameworkCore;
using Microsoft.Win32;
using Syncfusion.XlsIO;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;

namespace Galvalia
{
    internal partial class traitementimport
    {
        #region importation avec syncfusion


        /// <summary>
        /// Imports suppliers from column 0 (code), column 1 (name) and column 2 (phone); any
        /// further columns are ignored.
        /// </summary>
        public void importfrs8()
        {
            // Any exception from opening the file, reading a cell or saving is caught below and
            // shown as a message. The method then returns normally, so the caller cannot tell a
            // failed import from a finished one.
            try
            {
                // exeltype is a field and these adds run on every call, so repeated imports keep
                // appending duplicate entries. Contains still works with the duplicates present.
                exeltype.Add(".xls");
                exeltype.Add(".xlsx");
                exeltype.Add(".csv");
                // No Filter is set on the dialog, so any file can be chosen; the extension test
                // below is the only check on the file type.
                OpenFileDialog openFileDialog = new OpenFileDialog();
                // ShowDialog returns a nullable bool. Comparing it with true treats both a cancel
                // (false) and null as "do nothing".
                if (openFileDialog.ShowDialog() == true)
                {
                    string fileName = openFileDialog.FileName;
                    // GetExtension keeps the leading dot, so "prix.xlsx" gives ".xlsx", which is
                    // the form of the entries added to exeltype above.
                    string filterendwith = System.IO.Path.GetExtension(fileName);
                    string fi = System.IO.Path.GetFileName(fileName);
                    // The extension is checked in both upper and lower case only. A mixed-case
                    // name such as ".Xlsx" matches neither and the method silently does nothing.
                    if (exeltype.Contains(filterendwith.ToUpper().ToString()) || exeltype.Contains(filterendwith.ToLower().ToString()))//si fichier excel
                    {
                        // The engine is disposed at the end of this block, after the rows have
                        // been copied into the DataTable and saved.
                        using (ExcelEngine excelEngine = new ExcelEngine())
                        {
                            IApplication application = excelEngine.Excel;
                            application.DefaultVersion = ExcelVersion.Excel2016;
                            // ExcelOpenType.Automatic lets the engine detect the file format, so
                            // .xls, .xlsx and .csv all go through this one call. Only the
                            // worksheet at index 0 is read; any other sheets are ignored.
                            IWorksheet sheet = application.Workbooks.Open(fileName, ExcelOpenType.Automatic).Worksheets[0];
                            // With ColumnNames, the first used row becomes the header, so data
                            // begins on the second row and the item[n] indexes are positions of
                            // columns.
                            DataTable presidence = sheet.ExportDataTable(sheet.UsedRange, ExcelExportDataTableOptions.ColumnNames);
                            // One context serves the whole file. Every Add below is only tracked
                            // in memory until SaveChanges runs.
                            using (var db = new Model.departmentContext())
                            {
                                foreach (DataRow item in presidence.Rows)
                                {
                                    // No stored supplier is looked up first, so every data row
                                    // becomes a new supplier entity, even when its code is already
                                    // in the table.
                                    db.fournisseurs.Add(
                                        new Model.fournisseur()
                                        {
                                            anciencode = item[0].ToString(),
                                            fournisseurcode = item[0].ToString(),
                                            nom = item[1].ToString(),
                                            tel = item[2].ToString(),
        
                                        });

                                }
                                // All suppliers are saved in one SaveChanges call, so a failing
                                // row discards the whole batch. The supplier code is also kept as
                                // anciencode.
                                db.SaveChanges();

                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message of the caught exception is shown, not its inner exceptions.
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Imports clients from column 0 (code, also kept as anciencode), 1 (barcode), 2 (name), 3
        /// (phone) and 6 (initial loyalty points). Columns 4 and 5 are not read, and every client
        /// gets tarifid 1.
        /// </summary>
        public void importcltfidelite()
        {
            try
            {
                exeltype.Add(".xls");
                exeltype.Add(".xlsx");
                exeltype.Add(".csv");
                OpenFileDialog openFileDialog = new OpenFileDialog();
                if (openFileDialog.ShowDialog() == true)
                {
                    string fileName = openFileDialog.FileName;
                    string filterendwith = System.IO.Path.GetExtension(fileName);
                    string fi = System.IO.Path.GetFileName(fileName);
                    if (exeltype.Contains(filterendwith.ToUpper().ToString()) || exeltype.Contains(filterendwith.ToLower().ToString()))//si fichier excel
                    {
                        using (ExcelEngine excelEngine = new ExcelEngine())
                        {
                            IApplication application = excelEngine.Excel;
                            application.DefaultVersion = ExcelVersion.Excel2016;
                            IWorksheet sheet = application.Workbooks.Open(fileName, ExcelOpenType.Automatic).Worksheets[0];
                            DataTable presidence = sheet.ExportDataTable(sheet.UsedRange, ExcelExportDataTableOptions.ColumnNames);
                            using (var db = new Model.departmentContext())
                            {
                                foreach (DataRow item in presidence.Rows)
                                {
                                    // Convert.ToDecimal on column 6 parses text with the current
                                    // culture. A value that does not parse throws, and because the
                                    // save comes after the loop, no client from the file is
                                    // stored.
                                    db.clients.Add(
                                        new Model.client()
                                        {
                                            anciencode = item[0].ToString(),
                                            clientcode = item[0].ToString(),
                                            barcode = item[1].ToString(),
                                            nom = item[2].ToString(),
                                            tel = item[3].ToString(),
                                            tarifid=1,
                                            pointfideliteinitial=Convert.ToDecimal(item[6])

                                        });

                                }
                                // As in importfrs8, every client is saved in one call, so a
                                // rejected row discards the whole file.
                                db.SaveChanges();

                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// This decomposes the text to FormD, drops the combining marks, then recomposes, so "é"
        /// becomes "e" while letters without accents are left as they are.
        /// </summary>
        private static string RemoveDiacritics(string text)
        {
            // Calling Normalize on a null text throws. Only characters in the NonSpacingMark
            // category are dropped, so spacing marks, punctuation and letters such as "ø" that do
            // not decompose are kept.
            return string.Concat(
                text.Normalize(NormalizationForm.FormD)
                    .Where(ch => CharUnicodeInfo.GetUnicodeCategory(ch) != UnicodeCategory.NonSpacingMark)
            ).Normalize(NormalizationForm.FormC);
        }
        /// <summary>
        /// Imports products from column 0 (code), 1 (reference), 2 (label), 3 (stored as tvavente)
        /// and 4 (stored as ht_vente). Every row gets the same fixed subfamily, family, unit, tax
        /// family and product type ids.
        /// </summary>
        public void importartbb()
        {
            try
            {
                exeltype.Add(".xls");
                exeltype.Add(".xlsx");
                exeltype.Add(".csv");
                OpenFileDialog openFileDialog = new OpenFileDialog();
                if (openFileDialog.ShowDialog() == true)
                {
                    string fileName = openFileDialog.FileName;
                    string filterendwith = System.IO.Path.GetExtension(fileName);
                    string fi = System.IO.Path.GetFileName(fileName);

                    if (exeltype.Contains(filterendwith.ToUpper().ToString()) || exeltype.Contains(filterendwith.ToLower().ToString()))//si fichier excel
                    {
                        using (ExcelEngine excelEngine = new ExcelEngine())
                        {
                            IApplication application = excelEngine.Excel;
                            application.DefaultVersion = ExcelVersion.Excel2016;
                            IWorksheet sheet = application.Workbooks.Open(fileName, ExcelOpenType.Automatic).Worksheets[0];
                            DataTable presidence = sheet.ExportDataTable(sheet.UsedRange, ExcelExportDataTableOptions.ColumnNames);
                            using (var db = new Model.departmentContext())
                            {
                                foreach (DataRow item in presidence.Rows)
                                {
                                    // The comma is turned into a point and the value is read with
                                    // the invariant culture, so the result does not depend on the
                                    // current culture.
                                    decimal tcttnet = Convert.ToDecimal(item[4].ToString().Replace(",", "."), CultureInfo.InvariantCulture);
                                    // Column 3 gets the same comma handling as column 4, so "19,5"
                                    // becomes "19.5" and then 19.5. A value such as "1.234,5"
                                    // becomes "1.234.5", which throws a FormatException and ends
                                    // the import before anything is saved.
                                    decimal tcht = Convert.ToDecimal(item[3].ToString().Replace(",", "."), CultureInfo.InvariantCulture);


                                    // The purchase-side fields fodecachat, tvaachat and ttc_achat
                                    // are set to 0, and ht_achat is not set here. The product is
                                    // flagged for buying, stock and sale.
                                    db.produits.Add(
                                        new Model.produit()
                                        {
                                            produitcode = item[0].ToString(),
                                            reference = item[1].ToString(),
                                            produitlibelle = item[2].ToString(),
                                            sousfamilleid = 51,
                                            familleid = 111,
                                            uniteid = 17,
                                            taxefamilleid = 10,
                                            ismasque = false,
                                            tvavente = tcht,
                                            fodecachat = 0,
                                            tvaachat = 0,
                                            ttc_achat = 0,
                                            ht_vente = tcttnet,
                                            isachat = true,
                                            isstock = true,
                                            isvente = true, typeproduitid = 1


                                        });
                                }


                                // All products from the file are saved together, so one rejected
                                // row discards the whole batch.
                                db.SaveChanges();

                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Imports products from column 0 (code), 1 (label), 2 (sale VAT), 3 (sale price), 4
        /// (supplier name), 5 (purchase price before tax), 6 (purchase discount) and 7 (purchase
        /// VAT). The supplier link only works for suppliers already stored, for example by
        /// importfrs8.
        /// </summary>
        public void importart99()
        {
            try
            {
                exeltype.Add(".xls");
                exeltype.Add(".xlsx");
                exeltype.Add(".csv");
                OpenFileDialog openFileDialog = new OpenFileDialog();
                if (openFileDialog.ShowDialog() == true)
                {
                    string fileName = openFileDialog.FileName;
                    string filterendwith = System.IO.Path.GetExtension(fileName);
                    string fi = System.IO.Path.GetFileName(fileName);

                    if (exeltype.Contains(filterendwith.ToUpper().ToString()) || exeltype.Contains(filterendwith.ToLower().ToString()))//si fichier excel
                    {
                        using (ExcelEngine excelEngine = new ExcelEngine())
                        {
                            IApplication application = excelEngine.Excel;
                            application.DefaultVersion = ExcelVersion.Excel2016;
                            IWorksheet sheet = application.Workbooks.Open(fileName, ExcelOpenType.Automatic).Worksheets[0];
                            DataTable presidence = sheet.ExportDataTable(sheet.UsedRange, ExcelExportDataTableOptions.ColumnNames);
                            // dv and ff are declared outside the loop, but both are assigned on
                            // every row, so a supplier found for one row is never carried over to
                            // the next.
                            Model.fournisseur dv = null;
                            long? ff;
                            using (var db = new Model.departmentContext())
                            {
                                foreach (DataRow Fields in presidence.Rows)
                                {
                                    string fournisseur = Fields[4].ToString();
                                    // Only the value from the file is stripped of accents; the
                                    // stored supplier name is not, so a stored "Sté" never
                                    // matches. A file without a match leaves fournisseurid null.
                                    dv = db.fournisseurs.Where(x => string.Equals(x.nom.ToLower(), RemoveDiacritics(Fields[4].ToString().ToLower()), StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
                                    // ff holds the matched supplier's id, or null when no stored
                                    // name matched; that value goes straight into fournisseurid.
                                    if (dv != null) { ff = dv.fournisseurid; } else { ff = null; };
                                    // Cells holding numbers convert directly. Cells holding text
                                    // are parsed with the current culture, and an unparseable cell
                                    // throws and aborts the whole file.
                                    decimal htachat = Convert.ToDecimal(Fields[5]);
                                    decimal rachat = Convert.ToDecimal(Fields[6]);
                                    decimal tvaachat = Convert.ToDecimal(Fields[7]);
                                    // Column 3, which is named as a price including tax, is
                                    // written to ht_vente below.
                                    decimal ttcprixvente = Convert.ToDecimal(Fields[3]);
                                    decimal tvavente = Convert.ToDecimal(Fields[2]);

                                    // The fixed subfamily, family and tax family ids here differ
                                    // from those used by importartbb. fodecachat is always 0,
                                    // while the purchase discount and VAT come from the file.
                                    db.produits.Add(
                                        new Model.produit()
                                        {
                                            produitcode = Fields[0].ToString(),
                                            produitlibelle = Fields[1].ToString(),
                                            sousfamilleid = 20,
                                            familleid = 101,
                                            uniteid = 17,
                                            taxefamilleid = 11,
                                            ismasque = false,
                                            fournisseurid = ff,
                                            tvavente = tvavente,
                                            fodecachat = 0,
                                            remise_achat = rachat,
                                            tvaachat = tvaachat,
                                            ht_achat = htachat,
                                            ht_vente = ttcprixvente,
                                            isachat = true,
                                            isstock = true,
                                            isvente = true, typeproduitid = 1
                                        });
                                }


                                // One SaveChanges for the whole file, so a single failing row
                                // leaves no product from the file stored.
                                db.SaveChanges();

                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
     
        /// <summary>
        /// Imports products from column 0 (code), 1 (label), 2 (sale price before tax, stored as
        /// ht_vente), 3 (stored as dcvente) and 4 (stored as fodecvente).
        /// </summary>
        public void importart66()
        {
            try
            {
                exeltype.Add(".xls");
                exeltype.Add(".xlsx");
                exeltype.Add(".csv");
                OpenFileDialog openFileDialog = new OpenFileDialog();
                if (openFileDialog.ShowDialog() == true)
                {
                    string fileName = openFileDialog.FileName;
                    string filterendwith = System.IO.Path.GetExtension(fileName);
                    string fi = System.IO.Path.GetFileName(fileName);

                    if (exeltype.Contains(filterendwith.ToUpper().ToString()) || exeltype.Contains(filterendwith.ToLower().ToString()))//si fichier excel
                    {
                        using (ExcelEngine excelEngine = new ExcelEngine())
                        {
                            IApplication application = excelEngine.Excel;
                            application.DefaultVersion = ExcelVersion.Excel2016;
                            IWorksheet sheet = application.Workbooks.Open(fileName, ExcelOpenType.Automatic).Worksheets[0];
                            DataTable presidence = sheet.ExportDataTable(sheet.UsedRange, ExcelExportDataTableOptions.ColumnNames);
                            using (var db = new Model.departmentContext())
                            {
                                foreach (DataRow item in presidence.Rows)
                                {
                                    // Sale VAT is fixed at 19 and isvente is false for products
                                    // imported here.
                                    decimal tcht = Convert.ToDecimal(item[2]);
                                    // Columns 3 and 4 are read with Convert.ToDecimal and no
                                    // culture, so text values are parsed with the current culture.
                                    decimal decv = Convert.ToDecimal(item[3]);
                                    decimal fodv = Convert.ToDecimal(item[4]);
                                    db.produits.Add(
                                        new Model.produit()
                                        {
                                            produitcode = item[0].ToString(),
                                            produitlibelle = item[1].ToString(),
                                            sousfamilleid = 20,
                                            familleid = 101,
                                            uniteid = 17,
                                            taxefamilleid = 10,
                                            ismasque = false,
                                            tvavente = 19,
                                            dcvente = decv,
                                            fodecvente = fodv,
                                            fodecachat = 0,
                                            tvaachat = 19,
                                            ttc_achat = 0,
                                            ht_vente = tcht,
                                            isachat = true,
                                            isstock = true,
                                            isvente = false, typeproduitid = 1
                                        });
                                }
                                // All rows are saved together; any conversion error before this
                                // point leaves nothing saved.
                                db.SaveChanges();

                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Imports products whose codes come from the counter k rather than from the file. Column 0
        /// is kept as both reference and barcode2, column 1 is the label, column 2 is the purchase
        /// price before tax and column 3 is the sale price including tax.
        /// </summary>
        public void importarttorralia()
        {
            try
            {
                exeltype.Add(".xls");
                exeltype.Add(".xlsx");
                exeltype.Add(".csv");
                OpenFileDialog openFileDialog = new OpenFileDialog();
                if (openFileDialog.ShowDialog() == true)
                {
                    string fileName = openFileDialog.FileName;
                    string filterendwith = System.IO.Path.GetExtension(fileName);
                    string fi = System.IO.Path.GetFileName(fileName);

                    if (exeltype.Contains(filterendwith.ToUpper().ToString()) || exeltype.Contains(filterendwith.ToLower().ToString()))//si fichier excel
                    {
                        using (ExcelEngine excelEngine = new ExcelEngine())
                        {
                            IApplication application = excelEngine.Excel;
                            application.DefaultVersion = ExcelVersion.Excel2016;
                            IWorksheet sheet = application.Workbooks.Open(fileName, ExcelOpenType.Automatic).Worksheets[0];
                            DataTable presidence = sheet.ExportDataTable(sheet.UsedRange, ExcelExportDataTableOptions.ColumnNames);
                            // These two values are declared outside the loop, but both are set
                            // again on every processed row, with 0 for an empty cell, so nothing
                            // carries over between rows.
                            decimal tcttcC = 0m;
                            decimal tcfrs = 0m;
                            // k gives consecutive product codes starting at 10714. It only
                            // increases for rows whose first cell is filled, so skipped rows leave
                            // no gaps.
                            int k = 10714;
                            using (var db = new Model.departmentContext())
                            {
                                foreach (DataRow item in presidence.Rows)
                                {
                                    // A row whose first cell is blank is skipped completely:
                                    // nothing is added and k does not advance.
                                    if ((item[0] != null && !string.IsNullOrEmpty(item[0].ToString())))
                                    {
                                        // An empty price cell counts as 0, so such a product gets
                                        // ttc_vente 0 and, through the division below, ht_vente 0.
                                        if (string.IsNullOrEmpty(item[3].ToString())) tcttcC = 0; else tcttcC = Convert.ToDecimal(item[3]);
                                        if (string.IsNullOrEmpty(item[2].ToString())) tcfrs = 0; else tcfrs = Convert.ToDecimal(item[2]);

                                        // The same rate, 19, is stored as both sale and purchase
                                        // VAT, matching the 1.19 factor used in both computations.
                                        decimal tva = 19;
                                        // Both factors apply the same 19% VAT. For example, a
                                        // purchase price of 100 gives 119 including tax, and a
                                        // sale price of 119 including tax gives 100 before tax.
                                        decimal cht = tcfrs * Convert.ToDecimal(1.19);
                                        // Convert.ToDecimal(1.19) turns the double literal into
                                        // the decimal 1.19 before the division, so the arithmetic
                                        // is done in decimal.
                                        decimal tcht = tcttcC / Convert.ToDecimal(1.19);
                                        // Each product gets a fixed subfamily, family, unit and
                                        // tax family id, together with the purchase price from the
                                        // file and its taxed value.
                                        db.produits.Add(
                                        new Model.produit()
                                        {
                                            produitcode = k.ToString(),
                                            reference = item[0].ToString(),
                                            barcode2 = item[0].ToString(),
                                            produitlibelle = item[1].ToString(),
                                            sousfamilleid = 53,
                                            familleid = 101,
                                            uniteid = 17,
                                            taxefamilleid = 7,
                                            ismasque = false,
                                            tvavente = tva,
                                            fodecachat = 0,
                                            tvaachat = tva,
                                            ttc_vente = tcttcC,
                                            ht_vente = tcht,
                                            ht_achat = tcfrs,
                                            ttc_achat = cht,
                                            isachat = true,
                                            isstock = true,
                                            isvente = true, typeproduitid = 1
                                        });
                                        // k advances only after a product has been added, so the
                                        // codes follow the order of the non-blank rows.
                                        k = k + 1;
                                    }
                                }
                                // A single SaveChanges stores every product at once; a failure
                                // discards all of them, including the codes already handed out by
                                // k.
                                db.SaveChanges();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// This adds detfbl lines to delivery note fblid for site Mysiteid, taking one row per
        /// product variant from a chosen file. The progress window is always closed in finally.
        /// </summary>
        public void importtaillecouleur(long fblid,int Mysiteid)
        {
            // This try covers the file dialog, the import and the transaction. Its catch shows the
            // message, including an exception rethrown after a rollback.
            try
                {
                    // A new ProgressDialog is created on each call, before any file is chosen. It
                    // is only shown once the sheet has been read, and the finally block closes it
                    // even when the user cancels.
                    pb = new ProgressDialog();
                    exeltype.Add(".xls");
                    exeltype.Add(".xlsx");
                    exeltype.Add(".csv");
                    OpenFileDialog openFileDialog = new OpenFileDialog();

                    if (openFileDialog.ShowDialog() == true)
                    {
                        string fileName = openFileDialog.FileName;
                        string filterendwith = System.IO.Path.GetExtension(fileName);
                        string fi = System.IO.Path.GetFileName(fileName);

                        // .txt is not among the extensions added above, so such a file skips this
                        // block and reaches the StreamReader branch further down.
                        if (exeltype.Contains(filterendwith.ToUpper().ToString()) || exeltype.Contains(filterendwith.ToLower().ToString()))//si fichier excel
                        {
                            using (ExcelEngine excelEngine = new ExcelEngine())
                            {
                                IApplication application = excelEngine.Excel;
                                application.DefaultVersion = ExcelVersion.Excel2016;
                                IWorksheet sheet = application.Workbooks.Open(fileName, ExcelOpenType.Automatic).Worksheets[0];
                                DataTable presidence = sheet.ExportDataTable(sheet.UsedRange, ExcelExportDataTableOptions.ColumnNames);
                            // The dialog is set up with the number of data rows before the loop,
                            // so its range counts every row, including those that will be skipped.
                            pb.SetProgressProprity(1, presidence.Rows.Count, false);
                            pb.Show();
                                // idccdt counts the lines actually added and becomes each line's
                                // ordre, so the lines are numbered 1, 2, 3 with no gaps for
                                // skipped rows.
                                int idccdt=0;
                            // nbrclig numbers runs of consecutive lines that share a product. For
                            // example, rows for product A in red, A in blue, then B give prodid 1,
                            // 1, 2; A appearing again after B would get 3.
                            int nbrclig= 0;
                            int prodid = 1;
                            // Starting at 0 means the first added line moves nbrclig to 1, as long
                            // as its product's id is not 0.
                            long lastproduitid=0;
                            // Collects the product codes of dorvetix rows for which no product
                            // with that code exists.
                            List<string> notfund = new List<string>();
                                // The same context performs the bulk reads, the tracked inserts
                                // and the transaction, so all of them share one connection.
                                using (var ps = new Model.departmentContext())
                                {
                                    try
                                    {                  
                                    // These four tables are loaded into memory in full, so the
                                    // per-row lookups below run against those lists without a
                                    // query per row. The memory used grows with the size of the
                                    // catalogue.
                                    List<Model.produit> mylstart =ps.produits.ToList();
                                    List<Model.produit2> mylstproduit2 = ps.produit2s.ToList();
                                    List<Model.taille> mylsttaille = ps.tailles.ToList();
                                    List<Model.couleur> mylstcouleur = ps.couleurs.ToList();
                                   
                                    // Every detail line for the delivery note is added inside one
                                    // transaction, so a failure on any row discards the whole file
                                    // rather than leaving part of the note written.
                                    ps.Database.BeginTransaction();
                                        // Rows are handled in file order; that order decides ordre
                                        // and the grouping in nbrclig.
                                        foreach (DataRow item in presidence.Rows)
                                        {


                                            string myproduitcode = null;
                                            decimal qte = 0m;                                          
                                            // Both the product and the variant are reset at the
                                            // top of every row, so a match from an earlier row can
                                            // never be reused.
                                            Model.produit2? myprod2 = null;
                                            // A .csv sheet arrives as a single column per row, so
                                            // the code and the quantity are split from the first
                                            // cell on ';'. A row without a ';' throws on fields[1]
                                            // and rolls back the whole import.
                                            if (filterendwith.ToLower().ToString() == ".csv")
                                            {
                                                // For example, a cell holding "ABC;3" gives code
                                                // "ABC" and quantity 3. The quantity text is parsed
                                                // with the current culture.
                                                string[] fields = item[0].ToString().Split(';');
                                                myproduitcode = fields[0];                                           
                                                qte = Convert.ToDecimal(fields[1].ToString());
                                            }
                                            else
                                            {
                                                
                                                // In spreadsheets, column 0 holds whatever key the
                                                // file name prefix selects: a barcode, a variant
                                                // code, a variant id or a product code.
                                                myproduitcode = item[0].ToString();
                                              
                                                // In spreadsheet files the quantity is read from the
                                                // fourth column (index 3). In the dorvetix layout
                                                // that fourth column is also the quantity, after
                                                // code, colour and size.
                                                qte = Convert.ToDecimal(item[3].ToString());
                                            }
                                           Model.produit? myprod = null;
                                myprod2 = null;

                                // The file name prefix chooses the match key: a barcode2 value, a
                                // produit2code, a numeric produit2id, or a product code with
                                // colour and size labels. The comparison is case-sensitive.
                                if (fi.StartsWith("barcode"))
                                {
                                    // When several variants share the same barcode2,
                                    // FirstOrDefault takes the first one in list order.
                                    myprod2 = mylstproduit2.Where(x => x.barcode2== myproduitcode).FirstOrDefault();
                                }
                                else if (fi.StartsWith("code"))
                                {
                                    myprod2 = mylstproduit2.Where(x => x.produit2code == myproduitcode).FirstOrDefault();
                                }
                                else if (fi.StartsWith("id"))
                                {
                                    // long.Parse runs inside the predicate, so it parses once for
                                    // each candidate, and a non-numeric cell throws and aborts the
                                    // whole file.
                                    myprod2 = mylstproduit2.Where(x => x.produit2id == long.Parse(myproduitcode)).FirstOrDefault();
                                }
                                else if (fi.StartsWith("dorvetix"))
                                {
                                    // In the dorvetix layout, column 0 is the product code, column
                                    // 1 the colour label and column 2 the size label.
                                    string ttlib = item[2].ToString();
                                    string cclib = item[1].ToString();
                                    string prodcode = item[0].ToString();
                                    Model.taille? tailid =mylsttaille.Where(x=>x.taillelibelle== ttlib).FirstOrDefault();
                                    // The dorvetix branch assigns myprod here; for rows matched by
                                    // the barcode, code or id branches it is taken below from the
                                    // matched variant's product.
                                    Model.couleur? colid = mylstcouleur.Where(x => x.couleurlibelle== cclib).FirstOrDefault();
                                    myprod = mylstart.Where(x => x.produitcode == prodcode).FirstOrDefault();
                                    if (myprod == null)
                                    {
                                        notfund.Add(prodcode);
                                        continue;
                                    }
                                    // A size or colour label that has no exact case-sensitive
                                    // match skips the row without a message and without adding it
                                    // to notfund.
                                    if (tailid == null || colid == null) continue;
                                    // The variant is found by product, size and colour together. A
                                    // product with no variant for that pair skips the row without
                                    // a message.
                                    myprod2 = mylstproduit2.Where(x => x.produitid== myprod.produitid && x.tailleid==tailid.tailleid && x.couleurid==colid.couleurid).FirstOrDefault();
                                    if (myprod2 == null) continue;
                                }
                                // For the barcode, code and id branches, the product is looked up
                                // through the matched variant. A file name with none of the four
                                // prefixes leaves both values null, so every row reaches the
                                // message below.
                                if (myprod == null && myprod2 != null) myprod = mylstart.Where(x => x.produitid == myprod2.produitid).FirstOrDefault();
                                // This shows one blocking message box for each unmatched row, so a
                                // file with many unknown codes asks for one click per row before
                                // the import can go on.
                                if (myprod == null)
                                {
                                    // For dorvetix rows this point is never reached with a null
                                    // product, because that branch has already skipped such rows.
                                    DXMessageBox.Show("Information", "Article " + myproduitcode + " Inexistant", MessageBoxButton.OK);
                                    continue;
                                }
                                        // This counter rises only after every check has passed, so
                                        // skipped rows leave no gap in ordre.
                                        idccdt = idccdt + 1;
                                        // lastproduitid still holds the product of the previous
                                        // added line, so nbrclig steps by one when the product changes.
                                        if (myprod2.produitid != lastproduitid) { nbrclig = nbrclig + 1; };
                                // lastproduitid is updated after the comparison, so the next row
                                // is compared against this line's product.
                                lastproduitid = myprod.produitid;
                                        // The line amount uses the purchase price stored on the
                                        // product; the file supplies only the quantity.
                                        decimal mht = qte * myprod.ht_achat;
                                        // Worked example: qte 2, ht_achat 10, dcachat 1,
                                        // fodecachat 1, tvaachat 19 gives mht 20, then 20 × 1.02 =
                                        // 20.4, then 20.4 × 1.19 = 24.276 for mttc. The two taxes
                                        // are added to each other before they apply, and the VAT
                                        // applies to the taxed amount.
                                        decimal mttc = mht * (1 + (myprod.dcachat + myprod.fodecachat) / 100) * (1 + myprod.tvaachat / 100);
                                        // With the numbers above, vtaxe1 and vtaxe2 are each 20 ×
                                        // 1 / 100 = 0.2 and vtva is 20 × 1.02 × 0.19 = 3.876. So
                                        // totalht + vtaxe1 + vtaxe2 + vtva = 24.276, which equals
                                        // totalttc. No discount is applied, so the net totals
                                        // equal the gross ones.
                                        ps.detfbls.Add(
                                                new Model.detfbl()
                                                {
                                                    fblid = fblid,
                                                    produitid = myprod.produitid,
                                                    taxefamilleid = myprod.taxefamilleid,
                                                    qte = qte,
                                                    ht = myprod.ht_achat,
                                                    ttc = myprod.ttc_achat,
                                                    remise = 0,
                                                    taxe1 = myprod.dcachat,
                                                    vtaxe1 = mht * myprod.dcachat / 100,
                                                    taxe2 = myprod.fodecachat,
                                                    vtaxe2 = mht * myprod.fodecachat / 100,
                                                    tva = myprod.tvaachat,
                                                    vtva = mht * (1 + (myprod.dcachat + myprod.fodecachat) / 100) * (myprod.tvaachat / 100),
                                                    totalht = mht,
                                                    totalhtnet = mht,
                                                    totalttc = mttc,
                                                    totalttcnet = mttc,
                                                    siteid = Mysiteid,
                                                    date = DateTime.Now,
                                                    ordre = idccdt,
                                                    produit2id = myprod2.produit2id,
                                                    prodid = nbrclig,
                                                });

                                        // prodid is advanced only after a line has been queued,
                                        // just before the dialog is updated with it.
                                        prodid = prodid + 1;
                                        // prodid starts at 1 and steps by one only for rows
                                        // actually added, so the progress bar does not reach the
                                        // row count when any rows are skipped.
                                        pb.UpdateProgress(prodid);
                                }

                                    // SaveChanges writes all queued lines inside the open
                                    // transaction; nothing becomes permanent until the commit that
                                    // follows.
                                    ps.SaveChanges();
                                    // The commit is reached only if every row was processed and
                                    // the save succeeded.
                                    ps.Database.CommitTransaction();
                                    }
                                    catch (Exception)
                                    {                        
                                    // After the rollback the exception is passed on, so the outer
                                    // handler shows its message.
                                    ps.Database.RollbackTransaction();
                                    // A bare throw keeps the original exception and its stack
                                    // trace for the outer catch.
                                    throw;
                                    }
                            
                            
                                }
                            }
                        }
                    else if(filterendwith.ToLower().ToString().EndsWith("txt"))
                        {
                            using (StreamReader sr = new StreamReader(fileName))
                            {
                                // Peek returns -1 at the end of the stream, so the loop reads
                                // every line of the text file.
                                while (sr.Peek() >= 0)
                                {
                                    string[] fields = sr.ReadLine().Split(';');                                    
                                    string code = fields[0];
                                    // A line without a ';' or with an unparseable quantity throws
                                    // here, and the outer catch shows the message.
                                    decimal qty = Convert.ToDecimal(fields[1]);

                                }
                            }

                        }


                }
                }
            catch (Exception ex)
            {
                // This message also appears after a rollback, since the inner catch rethrows into
                // this one.
                DXMessageBox.Show(ex.Message);
            }
            finally
            {
                // The null check keeps the finally block from throwing if the assignment of pb was
                // never reached.
                if(pb is not null)pb.Close();
            }
        }
        /// <summary>
        /// Imports products from column 0 (code), 1 (reference, also kept as barcode2), 2 (label)
        /// and 3 (sale price including tax). Sale VAT is 19, purchase VAT is 0, and ht_vente is not
        /// set.
        /// </summary>
        public void importartdorvonix()
        {
            try
            {
                exeltype.Add(".xls");
                exeltype.Add(".xlsx");
                exeltype.Add(".csv");
                OpenFileDialog openFileDialog = new OpenFileDialog();
                if (openFileDialog.ShowDialog() == true)
                {
                    string fileName = openFileDialog.FileName;
                    string filterendwith = System.IO.Path.GetExtension(fileName);
                    string fi = System.IO.Path.GetFileName(fileName);

                    if (exeltype.Contains(filterendwith.ToUpper().ToString()) || exeltype.Contains(filterendwith.ToLower().ToString()))//si fichier excel
                    {
                        using (ExcelEngine excelEngine = new ExcelEngine())
                        {
                            IApplication application = excelEngine.Excel;
                            application.DefaultVersion = ExcelVersion.Excel2016;
                            IWorksheet sheet = application.Workbooks.Open(fileName, ExcelOpenType.Automatic).Worksheets[0];
                            DataTable presidence = sheet.ExportDataTable(sheet.UsedRange, ExcelExportDataTableOptions.ColumnNames);
                            // tcttcC is set again on every processed row, with 0 for an empty
                            // cell, so no price carries over between rows.
                            decimal tcttcC = 0m;
                            // k is incremented but never used here, because produitcode comes from
                            // column 0.
                            int k = 100001;
                           
                            using (var db = new Model.departmentContext())
                            {
                                foreach (DataRow item in presidence.Rows)
                                {
                                    // A row whose first cell is blank is skipped, so trailing
                                    // empty rows in the used range add nothing.
                                    if ((item[0] != null && !string.IsNullOrEmpty(item[0].ToString())))
                                    
                                        {
                                            if (string.IsNullOrEmpty(item[3].ToString())) tcttcC = 0; else tcttcC = Convert.ToDecimal(item[3]);
                                        decimal tva = 19;
                                        db.produits.Add(
                                        new Model.produit()
                                        {
                                            produitcode = item[0].ToString(),
                                            reference = item[1].ToString(),
                                            barcode2 = item[1].ToString(),
                                            produitlibelle = item[2].ToString(),
                                            sousfamilleid = 367,
                                            familleid = 166,
                                            uniteid = 20,
                                            taxefamilleid = 7,
                                            ismasque = false,
                                            tvavente = tva,
                                            fodecachat = 0,
                                            tvaachat =0,
                                            ttc_vente = tcttcC,
                                            isachat = true,
                                            isstock = true,
                                            isvente = true, typeproduitid = 1
                                        });
                                        k = k + 1;
                                    }
                                }
                                // All products from the file are saved in one call, so a failure
                                // leaves none of them stored.
                                db.SaveChanges();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// For each category2, products are numbered with the short label followed by a 4-digit
        /// counter, in descending order of their current code. For example, label "AB" gives
        /// AB0001, AB0002. A counter above 9999 makes the code longer.
        /// </summary>
        public void updateartvalbeno()
        {
            // A failure inside any category stops the loop; categories saved before it keep their
            // new codes.
            try
            {

                
                using (var db = new Model.departmentContext())
                {
                    // ToList runs the category query to completion before the loop starts changing
                    // and saving products.
                    foreach(Model.category2 ff in db.categories2.ToList())
                    {
                        // The counter starts again at 1 for every category, so each category's
                        // codes begin at 0001.
                        int k = 1;
                        // The codes are compared as strings, so for example "X9" sorts before
                        // "X10" in this descending order and gets the smaller new number.
                        foreach (Model.produit item in db.produits.Where(x=>x.category2id==ff.category2id).OrderByDescending(x=>x.produitcode).ToList())
                        {
                            string t = ff.libellecourt + k.ToString().PadLeft(4, '0');
                            item.produitcode = t;
                            db.produits.Attach(item);
                            // Setting the state to Modified marks every property of the product as
                            // changed, so the update writes all of its columns, not only
                            // produitcode.
                            db.Entry(item).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                            k = k + 1;
                        }
                        // Saving once per category means that a failure leaves the earlier
                        // categories already renumbered.
                        db.SaveChanges();
                    }                  
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// For each subfamily, gives products whose code is not seven characters long new numeric
        /// codes that continue after the highest seven-character code.
        /// </summary>
        public void updateartezzi()
            {
                try
                {


                using (var db = new Model.departmentContext())
                {
                    // The subfamilies are read into a list first, so that query has finished
                    // before the loop saves changes.
                    foreach (Model.sousfamille s in db.sousfamilles.ToList())
                    {
                        // Seven-character codes are ordered as strings, which matches numeric
                        // order only because they all have the same length. A code that is not
                        // numeric makes Convert.ToInt32 throw, and the catch ends the whole run.
                        Model.produit? mylastitem = db.produits.Where(x => x.sousfamilleid == s.sousfamilleid && x.produitcode.Length==7).OrderByDescending(x=>x.produitcode).FirstOrDefault();
                        if(mylastitem != null)
                        { 
                        // For example, a highest code of "1000250" makes k 1000251, and the
                        // renumbered products get 1000251, 1000252 and so on.
                        int k =Convert.ToInt32( mylastitem.produitcode)+1;
                        // Products whose code length is not 7 get codes that continue from the
                        // highest 7-character code, in produitid order. A subfamily with no
                        // 7-character code is left untouched.
                        foreach (Model.produit item in db.produits.Where(x => x.sousfamilleid == s.sousfamilleid && x.produitcode.Length!=7).OrderBy(x=>x.produitid).ToList())
                        {
                            
                            // The new code is the decimal form of k, with no padding.
                            item.produitcode = k.ToString() ;
                            db.produits.Attach(item);
                            db.Entry(item).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                            k = k + 1;
                        }
                        // Saving after each subfamily keeps the subfamilies already processed if a
                        // later one fails.
                        db.SaveChanges();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message is shown; changes already saved for earlier subfamilies remain
                // in place.
                DXMessageBox.Show(ex.Message);
            }
        }
        #endregion
    }
}
