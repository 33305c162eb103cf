/*
 * Rebuilds the lot breakdown of follow-up sheet lines and updates product data from a spreadsheet.
 * Genererlot allocates stock lots to each detail line of one sheet, earliest dlc first, falling
 * back to products that share a similarity code, then writes the first two allocations back onto
 * the line; updatelot2 runs it over every sheet behind a progress dialog. updatelot works the
 * other way, turning the lot and lot2 already stored on detail lines into lot rows. updateartachat
 * and updateart read the first worksheet of produitachat.xlsx and set purchase prices or
 * categories. Each database pass opens a fresh departmentContext with its own transaction, rolled
 * back and reported in a message box on error.
 */
using Syncfusion.XlsIO;
using System;
using System.Linq;
using System.Windows;
using Galvalia.Model;
using System.Transactions;
using Microsoft.EntityFrameworkCore;
using System.Data;

namespace Galvalia
{
    internal partial class traitementimport
    {
        /// <summary>
        /// Assigns lots to every line of one follow-up sheet and writes the first two lots back
        /// onto the line. All lines share one transaction. Any failure inside it rolls back the
        /// whole sheet and is shown.
        /// </summary>
        void Genererlot(long ficheid)
        {
            try
            {
                // The detail lines come from the context already in scope, not from the one opened
                // below. What reaches the database for each line is the raw update at the end of
                // the loop, not changes to these objects.
                var fdets = fichesuiveusedet.GetfichesuivedetInfo(mycontext.fichesuiveusedets.Where(x => x.fichesuiveuseid == ficheid));
                using (var mycontext = new departmentContext())
                {
                    try
                    {
                        mycontext.Database.BeginTransaction();
                        foreach (var dd in fdets)
                        {
                            // qte is the quantity still to cover for this line, and each lot taken
                            // is subtracted from it.
                            var qte = dd.qte;
                            decimal qtelot2;
                            decimal qtelot;

                            qtelot2 = qtelot = 0;
                            string lot2 = "";
                            string lot = lot2 = lot2 = "";



                            // Candidates are this product's non-expired lots with positive net
                            // stock. They are ordered by earliest dlc, then by smallest quantity
                            // among equal dlc, so a small lot is used before a larger one with the
                            // same date.
                            var stocklot = mycontext.stockbylots.Where(x => x.produitid == dd.produitid && x.qtenet > 0 && !x.perime).OrderBy(x => x.dlc).ThenBy(x => x.qtenet);
                            foreach (var st in stocklot)
                            {
                                // Each lot gives the smaller of its net quantity and what is still
                                // needed. Example: with 10 needed and lots of 4 then 7, the first
                                // gives 4 and leaves 6; the second gives 6, leaves 0 and the loop
                                // stops. If the line's quantity is zero or negative, the first lot
                                // still passes this test, one row with that quantity is added, and
                                // the loop stops.
                                if (st.qtenet >= qte)
                                {
                                    qtelot = qte;

                                }
                                else
                                { qtelot = st.qtenet; }
                                lot = st.lot;
                                // The row is only added to the context here, and nothing is
                                // written until the SaveChanges below.
                                mycontext.detlotfichesuiveuses.Add(new()
                                {
                                    fichesuiveuseid = ficheid,
                                    fichesuiveusedetid = dd.fichesuiveusedetid,
                                    produitid = dd.produitid,
                                    qte = qtelot,
                                    lot = lot,
                                    siteid = st.siteid,
                                    confirme = dd.confirme

                                });
                                qte -= qtelot;
                                if (qte <= 0) { break; }
                            }
                            var i = 0;
                            // What the line's own product cannot cover is taken from other
                            // products with the same codesimilaire, in the same order. These rows
                            // carry the substitute's produitid, not the line's. If stock still
                            // runs short, the line stays partly covered and no error is raised.
                            if (qte > 0)
                            {
                                foreach (var st in stockbylot.GetstockInfo(mycontext.stockbylots).Where(x => x.produitid != dd.produitid && x.codesimilaire == dd.codesimilaire && x.qtenet > 0 && !x.perime).OrderBy(x => x.dlc).ThenBy(x => x.qtenet).ToList())
                                {
                                    if (st.qtenet >= qte)
                                    {
                                        qtelot = qte;

                                    }
                                    else
                                    { qtelot = st.qtenet; }
                                    lot = st.lot;
                                    mycontext.detlotfichesuiveuses.Add(new()
                                    {
                                        fichesuiveuseid = ficheid,
                                        fichesuiveusedetid = dd.fichesuiveusedetid,
                                        produitid = st.produitid,
                                        qte = qtelot,
                                        lot = lot,
                                        siteid = st.siteid,
                                        confirme = dd.confirme


                                    });
                                    qte -= qtelot;
                                    if (qte <= 0) { break; }
                                }
                            }

                            // Saving here, still inside the transaction, lets the query below see
                            // the rows just added, because that query reads from the database.
                            mycontext.SaveChanges();
                            // Rows are read in id order, so the first two found become lot and
                            // lot2. Rows already stored for this line before this run are included
                            // as well. Rows beyond the second stay only in the lot table.
                            var lott = mycontext.detlotfichesuiveuses.Where(x => x.fichesuiveuseid == ficheid && x.fichesuiveusedetid == dd.fichesuiveusedetid).OrderBy(x => x.detlotfichesuiveuseid);
                            // The counters are reset so the values written below come only from
                            // this query. A line with no lot rows gets an empty lot and zero
                            // quantities.
                            i = 0;
                            qte = 0;
                            lot = "";

                            qtelot2 = 0;
                            foreach (var ll in lott)
                            {
                                if (i == 0)
                                {
                                    dd.lot = ll.lot;
                                    dd.qtelot = ll.qte;
                                    lot = ll.lot; qte = ll.qte;
                                }
                                else if (i == 1)
                                {
                                    dd.lot2 = ll.lot;
                                    dd.qtelot2 = ll.qte;
                                    lot2 = ll.lot; qtelot2 = ll.qte;
                                }
                                i++;
                            }
                            // EF Core turns the {0} to {4} placeholders into parameters, and ?? ""
                            // keeps a null lot name from being written.
                            mycontext.Database.ExecuteSqlRaw("update fichesuiveusedets set lot={0},qtelot={1},lot2={2},qtelot2={3} where fichesuiveusedetid={4}", lot ?? "", qte, lot2 ?? "", qtelot2, dd.fichesuiveusedetid);

                        }
                        // This flushes anything still pending before the commit makes the whole
                        // sheet permanent together.
                        mycontext.SaveChanges();
                        mycontext.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        // Because the error is caught here, it does not reach updatelot2, which
                        // goes on to the next sheet once the message is closed.
                        mycontext.Database.RollbackTransaction();
                        MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
                    }

                }

            }
            catch (Exception ex)
            {
                // This catches failures outside the transaction, such as reading the detail lines
                // or creating the new context.
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        public void updatelot2()
        {
            // The dialog is created before the try, so the finally block can close it on every
            // path.
            ProgressDialog Dialog = new ProgressDialog();
            try
            {
                // Every sheet is processed in id order, and each gets its own transaction inside
                // Genererlot. Sheets already processed stay committed if a later one fails.
                var fq = mycontext.fichesuiveuses.OrderBy(x => x.fichesuiveuseid);
                mydbinit.mysite = mycontext.sites.FirstOrDefault();
                mydbinit.CurrentUser = mycontext.users.FirstOrDefault();
                mydbinit.userid = 1;

                // The bar runs from 1 to the number of sheets. i is raised before each update, so
                // it shows 1 for the first sheet and the count for the last.
                Dialog.SetProgressProprity(1, mycalcul.Count(fq), false);
                Dialog.Show();
                int i = 0;
                foreach (var f in fq)
                {
                    i++;
                    Dialog.UpdateProgress(i);
                    Genererlot(f.fichesuiveuseid);
                }
                // Any exception ends the loop and is shown; finally still closes the dialog.
                return;
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error); return; }
            finally { Dialog.Close(); }
        }

        public void updatelot()
        {
            try
            {

                // Only lines that carry a lot or lot2 are read, through mydbinit.mycontext. That
                // read sits outside the transaction opened below on a separate context.
                var fq = mydbinit.mycontext.fichesuiveusedets.Where(x => (!string.IsNullOrEmpty(x.lot) || !string.IsNullOrEmpty(x.lot2))).OrderBy(x => x.fichesuiveusedetid);

                using (var mycontext = new departmentContext())
                {
                    try
                    {
                        // Lot rows for all lines share this one transaction, so any failure
                        // discards the rows of every line.
                        mycontext.Database.BeginTransaction();
                        foreach (var ff in fq)
                        {
                            // prr supplies the line's similarity code, which is needed only when
                            // the lot is not found under the line's own product.
                            var prr = mycontext.produits.Where(x => x.produitid == ff.produitid).FirstOrDefault();
                            // A lot name without a positive quantity is skipped.
                            if (!string.IsNullOrEmpty(ff.lot) && ff.qtelot > 0)
                            {
                                // When the lot exists in stock for the same product, the row keeps
                                // the line's product. The site here comes from the detail line,
                                // whereas Genererlot takes it from the stock row; confirme is not
                                // set.
                                var linge = mycontext.stockbylots.Where(x => x.lot == ff.lot && x.produitid == ff.produitid).FirstOrDefault();
                                if (linge != null)
                                {
                                    mycontext.detlotfichesuiveuses.Add(new detlotfichesuiveuse()
                                    {
                                        fichesuiveusedetid = ff.fichesuiveusedetid,
                                        fichesuiveuseid = ff.fichesuiveuseid,
                                        lot = ff.lot,
                                        qte = ff.qtelot,
                                        produitid = ff.produitid,
                                        siteid = ff.siteid
                                    });
                                    // Each SaveChanges writes inside the open transaction, so
                                    // nothing becomes permanent before the commit at the end.
                                    mycontext.SaveChanges();
                                }
                                else
                                {
                                    // This collects the other products in the same similarity
                                    // group. codesimilaire must be above zero, so products with
                                    // code 0 never count as similar. Example: if the line's
                                    // product has code 5 and products 30 and 31 also have code 5,
                                    // sims is [30, 31].
                                    var sims = mycontext.produits.Where(x => x.produitid != ff.produitid && x.codesimilaire > 0 && x.codesimilaire == prr.codesimilaire).Select(x => x.produitid).ToList();
                                    if (sims.Any())
                                    {
                                        // The first stock row holding this lot under one of those
                                        // products supplies the produitid of the new row. If there
                                        // is none, no row is created for this lot and no error is
                                        // raised.
                                        linge = mycontext.stockbylots.Where(x => x.lot == ff.lot && x.produitid != ff.produitid && sims.Contains(x.produitid)).FirstOrDefault();
                                        if (linge != null)
                                        {
                                            mycontext.detlotfichesuiveuses.Add(new detlotfichesuiveuse()
                                            {
                                                fichesuiveusedetid = ff.fichesuiveusedetid,
                                                fichesuiveuseid = ff.fichesuiveuseid,
                                                lot = ff.lot,
                                                qte = ff.qtelot,
                                                produitid = linge.produitid,
                                                siteid = ff.siteid
                                            });
                                            mycontext.SaveChanges();
                                        }
                                    }
                                }
                            }
                            // lot2 with qtelot2 goes through the same steps, whether or not the
                            // first lot was found.
                            if (!string.IsNullOrEmpty(ff.lot2) && ff.qtelot2 > 0)
                            {
                                var linge = mycontext.stockbylots.Where(x => x.lot == ff.lot2 && x.produitid == ff.produitid).FirstOrDefault();
                                if (linge != null)
                                {
                                    mycontext.detlotfichesuiveuses.Add(new detlotfichesuiveuse()
                                    {
                                        fichesuiveusedetid = ff.fichesuiveusedetid,
                                        fichesuiveuseid = ff.fichesuiveuseid,
                                        lot = ff.lot2,
                                        qte = ff.qtelot2,
                                        produitid = ff.produitid,
                                        siteid = ff.siteid
                                    });
                                    mycontext.SaveChanges();
                                }
                                else
                                {
                                    var sims = mycontext.produits.Where(x => x.produitid != ff.produitid && x.codesimilaire > 0 && x.codesimilaire == prr.codesimilaire).Select(x => x.produitid).ToList();
                                    if (sims.Any())
                                    {
                                        linge = mycontext.stockbylots.Where(x => x.lot == ff.lot2 && x.produitid != ff.produitid && sims.Contains(x.produitid)).FirstOrDefault();
                                        if (linge != null)
                                        {
                                            mycontext.detlotfichesuiveuses.Add(new detlotfichesuiveuse()
                                            {
                                                fichesuiveusedetid = ff.fichesuiveusedetid,
                                                fichesuiveuseid = ff.fichesuiveuseid,
                                                lot = ff.lot2,
                                                qte = ff.qtelot2,
                                                produitid = linge.produitid,
                                                siteid = ff.siteid
                                            });
                                            mycontext.SaveChanges();
                                        }
                                    }
                                }

                            }
                        }
                        // Rows were already saved one by one; this call and the commit make them
                        // all permanent together.
                        mycontext.SaveChanges();
                        mycontext.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        mycontext.Database.RollbackTransaction();
                        MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
                    }

                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error); }

        }
        public void updateartachat()
        {
            try
            {
                using (ExcelEngine excelEngine = new())
                {
                    //Instantiate the Excel application object.
                    IApplication application = excelEngine.Excel;

                    application.DefaultVersion = ExcelVersion.Excel2016;
                    // The path is relative, so the workbook is looked up in the process's current
                    // directory.
                    string fichier = "produitachat.xlsx";
                    //Load an existing Excel document.
                    IWorksheet sheet = application.Workbooks.Open(fichier, ExcelOpenType.Automatic).Worksheets[0];


                    // With ColumnNames the first used row becomes the column headers. Data rows
                    // therefore start on the second used row, and Fields[0] is the first used
                    // column.
                    DataTable datatable = sheet.ExportDataTable(sheet.UsedRange, ExcelExportDataTableOptions.ColumnNames);


                    using (departmentContext mycontext = new())
                    {
                        try
                        {
                            mycontext.Database.BeginTransaction();
                            foreach (DataRow Fields in datatable.Rows)
                            {

                                // Column 0 is matched against the product reference, and column 1
                                // holds the purchase price. Only the first matching product is
                                // updated.
                                var prod = mycontext.produits.Where(x => x.reference == Fields[0].ToString()).FirstOrDefault();
                                // A price that cannot be converted, or a reference with no
                                // product, throws. This rolls back every row already updated, and
                                // the error is shown.
                                var achat = Convert.ToDecimal(Fields[1].ToString());
                                // The update is raw and parameterised and leaves the loaded entity
                                // untouched, so no SaveChanges is needed before the commit.
                                mycontext.Database.ExecuteSqlRaw("update produits set ht_achat={0} where produitid={1}", achat, prod.produitid);
                            }
                            // The commit makes all the price updates permanent at once.
                            mycontext.Database.CommitTransaction();
                        }
                        catch (Exception ex)
                        {
                            mycontext.Database.RollbackTransaction();
                            MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
                        }

                    }
                }

            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error); }

        }
        public void  updateart()
        {
            try
            {
                using (ExcelEngine excelEngine = new())
                {
                    //Instantiate the Excel application object.
                    IApplication application = excelEngine.Excel;

                    application.DefaultVersion = ExcelVersion.Excel2016;
                    string fichier = "produitachat.xlsx";
                    //Load an existing Excel document.
                    IWorksheet sheet = application.Workbooks.Open(fichier, ExcelOpenType.Automatic).Worksheets[0];


                    DataTable datatable = sheet.ExportDataTable(sheet.UsedRange, ExcelExportDataTableOptions.ColumnNames);


                    using (departmentContext mycontext = new())
                    {
                        try
                        {
                            mycontext.Database.BeginTransaction();
                            foreach (DataRow Fields in datatable.Rows)
                            {

                                // Here column 0 is matched against produitcode rather than the
                                // reference. Column 6 names the category4 by its short label and
                                // column 13 names the category2.
                                var prod = mycontext.produits.Where(x => x.produitcode == Fields[0].ToString()).FirstOrDefault();
                                var fam3 = mycontext.categories4.Where(x => x.libellecourt  == Fields[6].ToString()).FirstOrDefault();
                                // All spaces are removed before comparing, so " A B " becomes
                                // "AB". The short label in categories2 must therefore be stored
                                // without spaces to match.
                                var libb=Fields[13].ToString().Replace(" ", "");
                                libb = libb.Replace("  ", "");
                                // An empty column 13 skips the category2 lookup. In that case, or
                                // when no category2 label matches, only category4 is set.
                                var fam2 = string.IsNullOrEmpty(libb)?null:mycontext.categories2.Where(x => x.libellecourt == libb).FirstOrDefault();
                                // Both branches read fam3 and prod. A code or category4 label with
                                // no match therefore throws, which rolls back every row already
                                // updated and shows the error.
                                if (fam2 != null)
                                {
                                    mycontext.Database.ExecuteSqlRaw("update produits set category2id={0},category4id={1} where produitid={2}", fam2.category2id, fam3.category4id, prod.produitid);

                                }
                                else
                                {
                                    mycontext.Database.ExecuteSqlRaw("update produits set category4id={0} where produitid={1}", fam3.category4id, prod.produitid);
                                
                                }
                             
                            }
                            // The commit makes the category changes for all rows permanent
                            // together.
                            mycontext.Database.CommitTransaction();
                        }
                        catch (Exception ex)
                        {
                            mycontext.Database.RollbackTransaction();
                            MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
                        }

                    }
                }

            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error); }

        }
    }
}
