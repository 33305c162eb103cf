/*
 * Reads fixed-name Excel workbooks from the working directory and writes their values into
 * database rows through raw SQL UPDATE statements: supplier links and hidden flags for products,
 * opening balances for suppliers and clients, and client phone numbers. Each import method opens
 * the first sheet and exports it to a DataTable whose first row becomes the column names. It then
 * looks up the matching entity by code in a fresh departmentContext and issues one UPDATE per
 * matched row. Any exception is shown in a message box. updatelotclient instead renumbers lot
 * numbers per product from data already in the database, and the static mycontext property lazily
 * supplies a shared context and announces when it is replaced.
 */
using Galvalia.Model;
using mycontexte = Galvalia.mydbinit;
using Microsoft.EntityFrameworkCore;
using Syncfusion.XlsIO;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;

namespace Galvalia
{
    partial class traitementimport
    {
        public void updateartsogepa()
        {
            try
            {
                using (ExcelEngine excelEngine = new ExcelEngine())
                {
                    IApplication application = excelEngine.Excel;
                    application.DefaultVersion = ExcelVersion.Excel2016;
                    string path = "art2525.xlsx";
                    IWorkbook workbook = application.Workbooks.Open(path);
                    IWorksheet sheet = workbook.Worksheets[0];
                    // ColumnNames makes the first used row the header, so the loop below sees data
                    // rows only, and columns are addressed by position (0, 1, 2…), not by header
                    // text.
                    System.Data.DataTable dataTable = sheet.ExportDataTable(sheet.UsedRange, ExcelExportDataTableOptions.ColumnNames);
                    using (departmentContext dx = new departmentContext())
                    {
                        try
                        {
                            bool isold = false;

                            // Column 0 holds the product code and column 1 the visibility flag.
                            // Column 2 holds the supplier's old code; rows whose code matches no
                            // product are skipped.
                            foreach (System.Data.DataRow Fields in dataTable.Rows)
                            {
                                produit pr = dx.produits.Where(x => x.produitcode == Fields[0].ToString()).FirstOrDefault();
                                if (pr != null)
                                {
                                    long? frsid = null;
                                    // An empty column 2, or a code with no matching supplier,
                                    // leaves frsid null, which selects the second query text
                                    // below.
                                    if (Fields[2].ToString() != "")
                                    {
                                        fournisseur frs = dx.fournisseurs.Where(x => x.anciencode == Fields[2].ToString()).FirstOrDefault();
                                        if (frs != null)
                                        {
                                            frsid = frs.fournisseurid;
                                        }
                                    }

                                    isold = false;
                                    // Only the exact text "1" keeps the product visible; any other
                                    // value, including an empty cell, sets ismasque to true. The
                                    // flag is sent as the bool's text form, "True" or "False".
                                    if (Fields[1].ToString() != "1")
                                    {
                                        isold = true;
                                    }

                                    string query = "update produits set fournisseurid={0},ismasque={1} where produitid={2}";
                                    object[] args = new object[] { frsid, isold.ToString(), pr.produitid };
                                    // A null supplier id is written as a literal null in the SQL
                                    // text rather than passed as a parameter, so the argument
                                    // array shrinks to two values and the placeholders are
                                    // renumbered {0} and {1}.
                                    if (frsid == null)
                                    {
                                        query = "update produits set fournisseurid=null,ismasque={0} where produitid={1}";
                                        args = new object[] { isold.ToString(), pr.produitid };
                                    }
                                    // Every matched row is committed in its own transaction, so
                                    // rows committed before a failing row stay in the database.
                                    dx.Database.BeginTransaction();
                                    dx.Database.ExecuteSqlRaw(query, args);
                                    dx.Database.CommitTransaction();
                                }
                            }
                        }
                        catch (Exception cc)
                        {
                            MessageBox.Show(cc.Message);
                            dx.Database.RollbackTransaction();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        public void updatefrs()
        {
            try
            {
                using (ExcelEngine excelEngine = new ExcelEngine())
                {
                    IApplication application = excelEngine.Excel;
                    application.DefaultVersion = ExcelVersion.Excel2016;
                    string path = "soldefrs.xls";
                    IWorkbook workbook = application.Workbooks.Open(path);
                    IWorksheet sheet = workbook.Worksheets[0];
                    System.Data.DataTable dataTable = sheet.ExportDataTable(sheet.UsedRange, ExcelExportDataTableOptions.ColumnNames);
                    using (departmentContext dx = new departmentContext())
                    {
                        try
                        {
                            dx.Database.BeginTransaction();
                            foreach (System.Data.DataRow Fields in dataTable.Rows)
                            {
                                // Column 4 is the balance and column 0 the supplier code; a
                                // non-numeric balance makes Convert.ToDecimal throw, which rolls
                                // back the whole batch.
                                decimal ssld = Convert.ToDecimal(Fields[4]);
                                // Only balances from -30000 to 30000 inclusive are imported; a row
                                // holding 45000 is skipped without any message.
                                if (ssld <= 30000 && ssld >= -30000)
                                {
                                    // Leading zeros are stripped before matching anciencode, so
                                    // "000123" in the sheet matches a supplier stored as "123".
                                    fournisseur frs = dx.fournisseurs.Where(x => x.anciencode == Fields[0].ToString().TrimStart('0')).FirstOrDefault();
                                    if (frs!=null)
                                    {
                                        dx.Database.ExecuteSqlRaw("update fournisseurs set soldeinitial={0} where fournisseurid={1}", ssld, frs.fournisseurid);
                                    }
                                    
                                }
                                
                            }
                            // All supplier updates share one transaction opened before the loop,
                            // so either every matched row is written or, after an exception, none
                            // is.
                            dx.Database.CommitTransaction();
                        }
                        catch (Exception cc)
                        {
                            dx.Database.RollbackTransaction();
                            MessageBox.Show(cc.Message);
                        }
                    }


                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public void updateclt()
        {
            try
            {
                using (ExcelEngine excelEngine = new ExcelEngine())
                {
                    IApplication application = excelEngine.Excel;
                    application.DefaultVersion = ExcelVersion.Excel2016;
                    string path = "solde.xls";
                    IWorkbook workbook = application.Workbooks.Open(path);
                    IWorksheet sheet = workbook.Worksheets[0];
                    System.Data.DataTable dataTable = sheet.ExportDataTable(sheet.UsedRange, ExcelExportDataTableOptions.ColumnNames);
                    using (departmentContext dx = new departmentContext())
                    {
                        try
                        {
                            dx.Database.BeginTransaction();
                            foreach (System.Data.DataRow Fields in dataTable.Rows)
                            {
                                // Column 0 with its leading zeros stripped is matched to
                                // clientcode; the balance from column 4 is written with no range
                                // limit, unlike updatefrs.
                                client cl = dx.clients.Where(x => x.clientcode == Fields[0].ToString().TrimStart('0')).FirstOrDefault();
                                if (cl != null)
                                {
                                    decimal ssld = Convert.ToDecimal(Fields[4]);
                                    dx.Database.ExecuteSqlRaw("update clients set soldeinitial={0} where clientid={1}", ssld, cl.clientid);
                                }
                            }
                            dx.Database.CommitTransaction();
                        }
                        catch (Exception cc)
                        {
                            dx.Database.RollbackTransaction();
                            MessageBox.Show(cc.Message);
                        }
                    }


                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public void updateclt2()
        {
            try
            {
                using (ExcelEngine excelEngine = new ExcelEngine())
                {
                    IApplication application = excelEngine.Excel;
                    application.DefaultVersion = ExcelVersion.Excel2016;
                    string path = "clt.xlsx";
                    IWorkbook workbook = application.Workbooks.Open(path);
                    IWorksheet sheet = workbook.Worksheets[0];
                    System.Data.DataTable dataTable = sheet.ExportDataTable(sheet.UsedRange, ExcelExportDataTableOptions.ColumnNames);
                    using (departmentContext dx = new departmentContext())
                    {
                        try
                        {
                            dx.Database.BeginTransaction();
                            foreach (System.Data.DataRow Fields in dataTable.Rows)
                            {
                                client cl = dx.clients.Where(x => x.clientcode == Fields[0].ToString().TrimStart('0')).FirstOrDefault();
                                if (cl != null)
                                {
                                    string tellbl = "";
                                    // The phone text is column 3, followed by a space and column 6
                                    // when column 6 is not empty; for example, "0612" and "0523"
                                    // give "0612 0523", and an empty column 6 gives "0612".
                                    if (!string.IsNullOrEmpty(Fields[6].ToString()))
                                    {
                                        tellbl = Fields[3].ToString() + " " + Fields[6].ToString();
                                    }
                                    else
                                    {
                                        tellbl = Fields[3].ToString();
                                    }

                                    dx.Database.ExecuteSqlRaw("update clients set tel={0} where clientid={1}", tellbl, cl.clientid);
                                }
                            }
                            dx.Database.CommitTransaction();
                        }
                        catch (Exception cc)
                        {
                            dx.Database.RollbackTransaction();
                            MessageBox.Show(cc.Message);
                        }
                    }


                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public void updatelotclient()
        {
            try
            {
                // Grouping by produitid yields one entry per distinct product that has
                // fichesuiveuses rows; each product is renumbered and saved in its own
                // transaction.
                var results = mycontexte.mycontext.fichesuiveuses
                    .GroupBy(v => new { v.produitid })
                    .Select(x => new { x.Key, x.Key.produitid }).ToList();
                List<fichesuiveuse> ladd = new List<fichesuiveuse>();
                string prevlt = "";
                foreach (var resultpr in results)
                {
                    // Rows are processed in fichesuiveuseid order, so numbering follows insertion
                    // order of the ids.
                    var detailresults = mycontexte.mycontext.fichesuiveuses.
                        Where(x => x.produitid == resultpr.produitid)
                        .OrderBy(x => x.fichesuiveuseid);
                    var produits = mycontexte.mycontext.produits.Where(x => x.produitid == resultpr.produitid).FirstOrDefault();
                    // ladd collects the product's rows in processing order; it also serves as the
                    // lookup of lot numbers already assigned per detccid and is cleared for each
                    // product.
                    ladd.Clear();
                    foreach (fichesuiveuse fdet in detailresults)
                    {
                        // The first row of each product keeps its lot number unchanged and seeds
                        // prevlt as the base for later increments.
                        if (!ladd.Any())
                        {
                            ladd.Add(fdet);
                            prevlt = fdet.numerolot;
                        }
                        else
                        {
                            // A row sharing detccid with an earlier row takes that row's lot
                            // number, so all rows of one detccid end up in one lot, and prevlt is
                            // not advanced.
                            var res = ladd.Where(x => x.detccid == fdet.detccid).FirstOrDefault();
                            if (res != null)
                            {
                                if (fdet.numerolot != res.numerolot)
                                {
                                    fdet.numerolot = res.numerolot;
                                }
                                ladd.Add(fdet);
                            }
                            else
                            {
                                string plt = prevlt;
                                if (string.IsNullOrEmpty(plt))
                                {
                                    // When the previous lot number is empty, numbering restarts at
                                    // prefix + debutlot + suffix.
                                    fdet.numerolot = produits.prefixelot + produits.debutlot + produits.suffixelot;
                                }
                                else
                                {
                                    // The prefix's length is removed from the start of the
                                    // previous lot number without checking that it actually starts
                                    // with the prefix.
                                    if (!string.IsNullOrEmpty(produits.prefixelot) && produits.prefixelot.Length >0)
                                    {
                                        plt = plt.Remove(0, produits.prefixelot.Length);
                                    }
                                    // Example: prefix "L", suffix "A", debutlot "0001" and
                                    // previous lot "L0007A": removing the prefix gives "0007A",
                                    // removing the suffix gives "0007", which is parsed as 7.
                                    if (!string.IsNullOrEmpty(produits.suffixelot) && produits.suffixelot.Length > 0 && plt.Length>produits.suffixelot.Length)
                                    {
                                        plt = plt.Remove(plt.Length - produits.suffixelot.Length, produits.suffixelot.Length);
                                    }
                                    // Convert.ToInt32 throws if the remaining text is not an
                                    // integer; the outer catch then reports the error and stops,
                                    // leaving products processed earlier already saved.
                                    int ip = Convert.ToInt32(plt);
                                    ip = ip + 1;
                                    string mresu = ip.ToString();
                                    // Continuing the example, 8 becomes "8" and is left-padded to
                                    // debutlot's length, giving "0008" and the lot number
                                    // "L0008A". A number already as long as debutlot or longer is
                                    // not padded.
                                    if (mresu.Length < produits.debutlot.Length)
                                    {
                                        mresu = mresu.PadLeft(produits.debutlot.Length,'0');
                                    }
                                    fdet.numerolot = produits.prefixelot + mresu + produits.suffixelot;

                                }
                                ladd.Add(fdet);
                                prevlt = fdet.numerolot;
                            }

                        }
                    }
                    // The new numbers are written through raw SQL in a separate departmentContext,
                    // one UPDATE per row in ladd, including rows whose number did not change.
                    using (departmentContext dx = new departmentContext())
                    {
                        try
                        {
                            dx.Database.BeginTransaction();
                            foreach (fichesuiveuse fdeta in ladd)
                            {
                                dx.Database.ExecuteSqlRaw("update fichesuiveuses set numerolot={0} where fichesuiveuseid={1}", fdeta.numerolot, fdeta.fichesuiveuseid);
                            }
                            dx.Database.CommitTransaction();
                        }
                        catch (Exception err)
                        {
                            dx.Database.RollbackTransaction();
                            MessageBox.Show(err.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// The getter creates a departmentContext on first access and returns the same instance
        /// afterwards. Assigning a value replaces it and notifies subscribers of the static
        /// PropertyChanged event; assigning null makes the next read create a new context.
        /// </summary>
        public static departmentContext mycontext
        {
            get { return _context ?? (_context = new departmentContext()); }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }
        public static event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The event is raised with a null sender because the property is static. When no handler
        /// is attached, nothing is raised.
        /// </summary>
        private static void RaisePropertyChanged(string fieldName)
        {
            if (PropertyChanged == null)
                return;
            PropertyChanged(null, new PropertyChangedEventArgs(fieldName));
        }
    }
}
