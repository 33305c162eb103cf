/*
 * Imports product, price and delivery-note data from Excel worksheets into the database through
 * departmentContext. Each method opens the first worksheet with Syncfusion XlsIO and exports its
 * used range to a DataTable, with the first row as column names. It then walks the rows, looking
 * up or adding EF Core entities. updateprixart and importart88 ask the user to pick a file, while
 * the other methods open fixed relative file names from the working directory. importdetcbl finds
 * delivery notes by the numerointerne text that importcbl stores, so the notes must be imported
 * before their lines. Failures are reported with DXMessageBox, and transaction scope differs from
 * method to method.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.Win32;
using Syncfusion.XlsIO;

namespace Galvalia
{
    internal partial class traitementimport
    {

        /// <summary>
        /// Updates the purchase price, the fodec rate and the sale price of existing products,
        /// matched by reference, from a user-chosen spreadsheet. It never creates products.
        /// </summary>
        public void updateprixart()
        {
            try
            {
                exeltype.Add(".xls");
                exeltype.Add(".xlsx");
                exeltype.Add(".csv");
                OpenFileDialog openFileDialog1 = new OpenFileDialog();
                // GetValueOrDefault turns a cancelled or closed dialog (false or null) into false,
                // so the method then returns without touching anything.
                if (openFileDialog1.ShowDialog().GetValueOrDefault())
                {
                    string dd = openFileDialog1.FileName;
                    string extension = Path.GetExtension(dd);
                    Path.GetFileName(dd);
                    // The extension passes when either its upper-case or its lower-case form is in
                    // exeltype. Because the entries added above are lower case, ".XLSX" is
                    // accepted through its lower-case form.
                    if (!exeltype.Contains(extension.ToUpper().ToString()) &&
                        !exeltype.Contains(extension.ToLower().ToString())) return;
                    using (ExcelEngine excelEngine3 = new ExcelEngine())
                    {
                        IApplication excel3 = excelEngine3.Excel;
                        excel3.DefaultVersion = ExcelVersion.Excel2016;
                        // ColumnNames makes the first used row the header, so the columns
                        // fodec_ach, puttc_ach and pvuttc must be named there, and data starts on
                        // the next row.
                        IWorksheet sheet8 = excel3.Workbooks.Open(dd).Worksheets[0];
                        DataTable data4 = sheet8.ExportDataTable(sheet8.UsedRange, ExcelExportDataTableOptions.ColumnNames);
                        decimal ttc_achat = 0;
                        decimal ttc_vente = 0;
                        int kk = 100001;
                        using (departmentContext departmentContext13 = new departmentContext())
                        {
                            try
                            {
                                // One transaction spans the whole sheet. SaveChanges runs for each
                                // product, but nothing is committed until every row has passed. A
                                // single bad cell, such as non-numeric text in a price column,
                                // rolls back all earlier rows.
                                departmentContext13.Database.BeginTransaction();
                                foreach (DataRow Fields in data4.Rows)
                                {
                                    // Rows with an empty first cell are skipped. The cell must
                                    // equal produits.reference exactly, and only the first match
                                    // is updated. Rows whose reference matches no product are
                                    // skipped without any message.
                                    if (Fields[0] != null && !string.IsNullOrEmpty(Fields[0].ToString()))
                                    {
                                        var prod1 = departmentContext13.produits.Where(x => x.reference == Fields[0].ToString()).FirstOrDefault();
                                        if (prod1 != null)
                                        {
                                            decimal zz = 0;
                                            // Blank cells become 0 instead of failing. Non-blank
                                            // cells go through Convert.ToDecimal, which parses
                                            // text with the current culture, so the decimal
                                            // separator accepted depends on the machine settings.
                                            if (string.IsNullOrEmpty(Fields["fodec_ach"].ToString()))
                                            {
                                                zz = 0;
                                            }
                                            else
                                            {
                                                zz = Convert.ToDecimal(Fields["fodec_ach"]);
                                            }

                                            if (string.IsNullOrEmpty(Fields["puttc_ach"].ToString()))
                                            {
                                                ttc_achat = 0;
                                            }
                                            else
                                            {
                                                ttc_achat = Convert.ToDecimal(Fields["puttc_ach"]);
                                            }

                                            if (string.IsNullOrEmpty(Fields["pvuttc"].ToString()))
                                            {
                                                ttc_vente = 0;
                                            }
                                            else
                                            {
                                                ttc_vente = Convert.ToDecimal(Fields["pvuttc"]);
                                            }
                                            // Only these three columns receive new values. Every
                                            // other product field keeps what was loaded.
                                            prod1.ttc_achat = ttc_achat;
                                            prod1.fodecachat = zz;
                                            prod1.ttc_vente = ttc_vente;
                                            // Marking the entry Modified flags every property as
                                            // changed, so the UPDATE writes all of the product's
                                            // columns, not just the three prices.
                                            departmentContext13.produits.Attach(prod1);
                                            departmentContext13.Entry(prod1).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                            departmentContext13.SaveChanges();
                                        }

                                        kk++;
                                    }
                                }


                                departmentContext13.Database.CommitTransaction();
                            }
                            catch (Exception aa)
                            {
                                // The rollback undoes every product saved in this run. Errors
                                // before the transaction, such as a workbook that cannot be
                                // opened, reach the outer catch instead.
                                departmentContext13.Database.RollbackTransaction();
                                DXMessageBox.Show(aa.Message);
                            }
                        }
                    }
                }
            }
            catch (Exception tt)
            {
                DXMessageBox.Show(tt.Message);
            }
        }
        /// <summary>
        /// Imports or updates products from a user-chosen sheet read by position. The columns are 0
        /// code, 1 reference, 2 label, 3 subfamily short label, 4 supplier name, 5 price, 6
        /// discount %, 7 fodec %, 8 VAT %, and 9 brand label.
        /// </summary>
        public void importart88()
        {
            try
            {
                exeltype.Add(".xls");
                exeltype.Add(".xlsx");
                exeltype.Add(".csv");
                OpenFileDialog openFileDialog1 = new OpenFileDialog();
                if (openFileDialog1.ShowDialog().GetValueOrDefault())
                {
                    string dd = openFileDialog1.FileName;
                    string extension = Path.GetExtension(dd);
                    Path.GetFileName(dd);
                    if (!exeltype.Contains(extension.ToUpper().ToString()) &&
                        !exeltype.Contains(extension.ToLower().ToString())) return;
                    using (ExcelEngine excelEngine3 = new ExcelEngine())
                    {
                        IApplication excel3 = excelEngine3.Excel;
                        excel3.DefaultVersion = ExcelVersion.Excel2016;
                        IWorksheet sheet8 = excel3.Workbooks.Open(dd).Worksheets[0];
                        DataTable data4 = sheet8.ExportDataTable(sheet8.UsedRange, ExcelExportDataTableOptions.ColumnNames);
                        famille? fam = null;
                        decimal x = 0;
                        decimal ttc = 0;
                        int kk = 100001;
                        produit? prod = null;
                        using (departmentContext departmentContext13 = new departmentContext())
                        {
                            try
                            {
                                // All rows share one transaction. A row rejected with a message
                                // and continue is skipped without aborting the import. An
                                // exception rolls back everything, including families and
                                // subfamilies created for earlier rows.
                                departmentContext13.Database.BeginTransaction();
                                foreach (DataRow Fields in data4.Rows)
                                {
                                    // The subfamily is found by libellecourt equal to column 3.
                                    // When none exists, a famille and a sousfamille both labelled
                                    // with that text are saved, and the subfamily is read back to
                                    // get its generated id. This runs before the column-0 check,
                                    // so rows skipped later can still create them.
                                    var sousfamcode = departmentContext13.sousfamilles.Where(x => x.libellecourt == Fields[3].ToString())
                                            .FirstOrDefault();
                                    if (sousfamcode == null)
                                    {
                                        var ff = departmentContext13.familles.Add(new famille { famillelibelle = Fields[3].ToString(), libellecourt = Fields[3].ToString() });
                                        departmentContext13.SaveChanges();
                                        departmentContext13.sousfamilles.Add(new sousfamille
                                        {
                                            familleid = ff.Entity.familleid,
                                            sousfamillelibelle = Fields[3].ToString(),
                                            libellecourt = Fields[3].ToString()
                                        });
                                        departmentContext13.SaveChanges();
                                        sousfamcode = departmentContext13.sousfamilles.Where(x => x.libellecourt == Fields[3].ToString()).FirstOrDefault();
                                        // This is reached only when the freshly saved subfamily
                                        // cannot be read back. The row is then skipped with a
                                        // message.
                                        if (sousfamcode == null)
                                        {
                                            DXMessageBox.Show("Sous Famille " + Fields[3].ToString() + " non valide");
                                            continue;
                                        }

                                    }
                                    // The subfamily's parent family supplies familleid for a new
                                    // product.
                                    fam = departmentContext13.familles
                                        .Where(x => x.familleid == sousfamcode.familleid).FirstOrDefault();
                                    prod = null;
                                    // A blank product code in column 0 ends processing of the row
                                    // here. Only the subfamily work above has happened for it.
                                    if (Fields[0] != null && !string.IsNullOrEmpty(Fields[0].ToString()))
                                    {
                                        // An existing product is reused only when exactly one
                                        // product has the column-1 reference. A blank reference,
                                        // no match or several matches all leave prod null, which
                                        // sends the row down the insert path.
                                        if (Fields[1] != null && !string.IsNullOrEmpty(Fields[1].ToString()))
                                        {
                                            var venc = departmentContext13.produits.Where(x => x.reference == Fields[1].ToString());
                                            if (venc.Any() && venc.Count() <= 1) prod = venc.FirstOrDefault();

                                        }
                                        // As with the other numeric columns, a blank cell counts
                                        // as 0 instead of raising a conversion error.
                                        if (string.IsNullOrEmpty(Fields[5].ToString())) x = 0;
                                        else x = Convert.ToDecimal(Fields[5]);


                                        decimal rmachat = 0;
                                        if (string.IsNullOrEmpty(Fields[6].ToString())) rmachat = 0;
                                        else rmachat = Convert.ToDecimal(Fields[6]);

                                        decimal fodec = 0;
                                        if (string.IsNullOrEmpty(Fields[7].ToString())) fodec = 0;
                                        else fodec = Convert.ToDecimal(Fields[7]);

                                        decimal tvaachat = 0;
                                        if (string.IsNullOrEmpty(Fields[8].ToString())) tvaachat = 0;
                                        else tvaachat = Convert.ToDecimal(Fields[8]);

                                        // Discount is applied first, then fodec, then VAT, each as
                                        // a percentage. Example: price 100, discount 10, fodec 1
                                        // and VAT 19 give 100 × 0.9 × 1.01 × 1.19 = 108.171.
                                        ttc = x * (1 - rmachat / 100) * (1 + fodec / 100) * (1 + tvaachat / 100);
                                        if (prod != null)
                                        {

                                            // The update path stores only these four fields.
                                            // prix_revient is the same chain without the VAT
                                            // factor, giving 90.9 in the example above. The fodec
                                            // and VAT rates are not written back on update.
                                            prod.ht_achat = x;
                                            prod.remise_achat = rmachat;
                                            prod.prix_revient = x * (1 - rmachat / 100) * (1 + fodec / 100);
                                            prod.ttc_achat = ttc;
                                            departmentContext13.produits.Attach(prod);
                                            departmentContext13.Entry(prod).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                            departmentContext13.SaveChanges();
                                        }
                                        else
                                        {
                                            // An insert needs a supplier whose nom equals column 4
                                            // and a categories2 row whose category2libelle equals
                                            // column 9. Otherwise a message is shown and the row
                                            // is skipped. The two lookups only decide whether the
                                            // insert happens.
                                            var fourn = departmentContext13.fournisseurs
                                           .Where(x => x.nom == Fields[4].ToString()).FirstOrDefault();
                                            if (fourn == null)
                                            {
                                                DXMessageBox.Show("Fournisseur " + Fields[4].ToString() + " non valide");
                                                continue;
                                            }
                                            else if (departmentContext13.categories2
                                                .Where(x => x.category2libelle == Fields[9].ToString()).FirstOrDefault() == null)
                                            {
                                                DXMessageBox.Show("Marque " + Fields[9].ToString() + " non valide");
                                                continue;
                                            }
                                            // reference and barcode2 both take column 1. tvavente
                                            // copies the purchase VAT rate from column 8. The
                                            // unit, tax family and product type are fixed ids.
                                            var ff = departmentContext13.produits.Add(new Model.produit
                                            {
                                                produitcode = Fields[0].ToString(),
                                                reference = Fields[1].ToString(),
                                                barcode2 = Fields[1].ToString(),
                                                produitlibelle = Fields[2].ToString(),
                                                sousfamilleid = sousfamcode.sousfamilleid,
                                                familleid = fam.familleid,
                                                uniteid = 20,
                                                taxefamilleid = 7,
                                                ismasque = false,
                                                tvavente = tvaachat,
                                                fodecachat = fodec,
                                                tvaachat = tvaachat,
                                                ht_achat = x,
                                                ttc_achat = ttc,
                                                remise_achat = rmachat,
                                                isachat = true,
                                                isstock = true,
                                                isvente = true,
                                                typeproduitid = 1,
                                            });
                                            departmentContext13.SaveChanges();
                                            kk++;
                                        }
                                    }
                                }
                                // The commit is reached only when no exception occurred, so all
                                // inserts and updates of the sheet land together.
                                departmentContext13.Database.CommitTransaction();
                            }
                            catch (Exception aa)
                            {
                                departmentContext13.Database.RollbackTransaction();
                                DXMessageBox.Show(aa.Message);
                            }
                        }
                    }

                }
            }
            catch (Exception tt) { DXMessageBox.Show(tt.Message); }

        }
        /// <summary>
        /// Adds delivery-note lines from detcbl.xlsx. Rows whose first cell names a delivery note
        /// switch the current note, and the product rows that follow become lines of that note.
        /// </summary>
        public void importdetcbl()
        {
            try
            {
                using (ExcelEngine excelEngine3 = new ExcelEngine())
                {
                    IApplication excel3 = excelEngine3.Excel;
                    excel3.DefaultVersion = ExcelVersion.Excel2016;
                    string dd = "detcbl.xlsx";
                    IWorksheet sheet8 = excel3.Workbooks.Open(dd).Worksheets[0];
                    DataTable data4 = sheet8.ExportDataTable(sheet8.UsedRange, ExcelExportDataTableOptions.ColumnNames);
                    // These mydbinit members are set to the first site row, the first user row and
                    // user id 1 before any line is read.
                    mydbinit.mysite = mydbinit.mycontext.sites.FirstOrDefault();
                    mydbinit.CurrentUser = mydbinit.mycontext.users.FirstOrDefault();
                    mydbinit.userid = 1;
                    cbl? blvente = null;
                    decimal remise = 0;
                    decimal totalht = 0;
                    decimal totalttc = 0;
                    using (departmentContext dd2 = new departmentContext())
                    {
                        try
                        {
                            dd2.Database.BeginTransaction();
                            string cblnum = "";
                            foreach (DataRow Fields in data4.Rows)
                            {
                                // A header row starts with "BL" and ends with "/2022", as in
                                // "BL15/2022", and is looked up by numerointerne. If found, it
                                // becomes the current note. If not, a message is shown and break
                                // ends the loop, while lines already added are still saved and
                                // committed below.
                                if(Fields[0].ToString().StartsWith("BL") && Fields[0].ToString().EndsWith("/2022")) 
                                {
                                    cblnum = Fields[0].ToString();
                                    blvente = dd2.cbls.Where(x => x.numerointerne == cblnum).FirstOrDefault();
                                    if (blvente != null) continue;
                                    else
                                    {
                                        DXMessageBox.Show("Information", "BL " + Fields[0].ToString() + " Inexistant", MessageBoxButton.OK);
                                        break;                                    }
                                   
                                }   
                                // Every non-header row is matched by its first cell against
                                // barcode2. Rows with no matching product, including blank rows,
                                // are ignored.
                                var prod = dd2.produits.Where(x => x.barcode2 == Fields[0].ToString()).FirstOrDefault();
                                if (prod != null)
                                {
                                   
                                    // Blank discount and total cells count as 0. Quantity in
                                    // column 4 has no blank check, so an empty quantity throws and
                                    // rolls back the whole file.
                                    if (Fields[6].ToString() != "") remise = Convert.ToDecimal(Fields[6]);
                                    else remise = 0;

                                    if (Fields[5].ToString() != "") totalht = Convert.ToDecimal(Fields[5]);
                                    else totalht = 0;

                                    if (Fields[9].ToString() != "") totalttc = Convert.ToDecimal(Fields[9]);
                                    else totalttc = 0;

                                    // Each line takes its note id and date from the current note.
                                    // A product row met before any header leaves blvente null, so
                                    // this throws and the catch rolls back every line. siteid and
                                    // taxefamilleid are fixed values.
                                    dd2.detcbls.Add(new detcbl
                                    {
                                        cblid = blvente.cblid,
                                        siteid = 100,
                                        date = blvente.cbldate,
                                        qte = Convert.ToDecimal(Fields[4]),
                                        totalht = totalht,
                                        remise = remise,
                                        taxefamilleid = 7,
                                        totalttc = totalttc,
                                        produitid = prod.produitid,
                                    });
                                }
                            }
                            // All lines are added in memory during the loop and written by this
                            // single SaveChanges inside the transaction.
                            dd2.SaveChanges();
                            dd2.Database.CommitTransaction();
                        }
                        catch (Exception dd1)
                        {
                            dd2.Database.RollbackTransaction();
                            DXMessageBox.Show(dd1.Message);
                            // Returning here skips the final message, so "Fin" appears only after
                            // the commit has run.
                            return;
                        }
                    }
                }
                DXMessageBox.Show("Fin");
            }
            catch (Exception tt) { DXMessageBox.Show(tt.Message); }
        }

        /// <summary>
        /// Creates one delivery note per row of cbl.xlsx, adding the client when needed. Each row
        /// runs in its own transaction, so a failing row is rolled back and shown, and the loop
        /// moves on to the next row.
        /// </summary>
        public void importcbl()
        {
            try
            {
                using (ExcelEngine excelEngine3 = new ExcelEngine())
                {
                    IApplication excel3 = excelEngine3.Excel;
                    excel3.DefaultVersion = ExcelVersion.Excel2016;
                    string dd = "cbl.xlsx";
                    IWorksheet sheet8 = excel3.Workbooks.Open(dd).Worksheets[0];
                    DataTable data4 = sheet8.ExportDataTable(sheet8.UsedRange, ExcelExportDataTableOptions.ColumnNames);
                    mydbinit.mysite = mydbinit.mycontext.sites.FirstOrDefault();
                    mydbinit.CurrentUser = mydbinit.mycontext.users.FirstOrDefault();
                    mydbinit.userid = 1;
                    using (departmentContext dd2 = new departmentContext())
                    {
                        foreach (DataRow Fields in data4.Rows)
                        {
                            try
                            {
                                dd2.Database.BeginTransaction();
                                // The client is matched by anciencode against column 4. A missing
                                // client is created with name from column 5, anciencode and
                                // adressebancaire both from column 4, and a code from
                                // client.GetCode. GetCode reads the untracked client list of
                                // mydbinit.mycontext, a different context from dd2.
                                var lclt = dd2.clients.Where(x => x.anciencode == Fields[4].ToString()).FirstOrDefault();
                                if (lclt == null)
                                {
                                    var mycode = client.GetCode(mydbinit.mycontext.clients.AsNoTracking(), null, 0);
                                    lclt = dd2.clients.Add(new client()
                                    {
                                        clientcode = mycode,
                                        nom = Fields[5].ToString(),
                                        anciencode= Fields[4].ToString(),
                                        adressebancaire= Fields[4].ToString(),
                                    }).Entity;
                                    dd2.SaveChanges();
                                    if (lclt == null)
                                    {
                                        DXMessageBox.Show("Information", "Client " + Fields[4].ToString() + " Inexistant", MessageBoxButton.OK);
                                        continue;
                                    }
                                }
                                long ccid = lclt.clientid;
                                // The note number is derived from column 1. "BL15/2022" strips to
                                // 15, pads to "0015", and becomes 220015. Five or more digits are
                                // not cut, so "BL12345/2022" becomes 2212345. Text that is not a
                                // number after stripping throws, and the row is rolled back.
                                int jj = Convert.ToInt32(Fields[1].ToString().Replace("BL","").Replace("/2022",""));
                                string ss = jj.ToString().PadLeft(4, '0');
                                ss = "22" + ss;
                                int numerobl = Convert.ToInt32(ss);

                                // numerointerne keeps the raw column-1 text, which importdetcbl
                                // later uses to find this note. cbldate comes from column 0, both
                                // creation and end dates are set to now, and the state, mode and
                                // site are fixed ids.
                                dd2.cbls.Add(new cbl
                                {
                                    clientid = ccid,
                                    siteid = 100,
                                    datecreation = DateTime.Now,
                                    datefin = DateTime.Now,
                                    etatblid = 1,
                                    modepieceid= 1,
                                    userid=mydbinit.userid,
                                    cbldate = Convert.ToDateTime(Fields[0]),
                                    numerointerne= Fields[1].ToString(),
                                    cblnumero = numerobl,

                                });
                                // The client added above, if any, was saved in this same
                                // transaction, so a failure here rolls it back with the note.
                                dd2.SaveChanges();
                                dd2.Database.CommitTransaction();
                            }
                            catch (Exception aa)
                            {
                                // Only the current row's client and note are undone. Earlier
                                // committed rows stay in the database.
                                dd2.Database.RollbackTransaction();
                                DXMessageBox.Show(aa.Message);
                            }
                        }
                    }
                }
            }
            catch (Exception tt) { DXMessageBox.Show(tt.Message); }
        }

        /// <summary>
        /// Creates products from artparent.xlsx, resolving family, subfamily and supplier by their
        /// short labels or code. All products are added first and saved together at the end.
        /// </summary>
        public void importart2()
        {
            try
            {
                using (ExcelEngine excelEngine3 = new ExcelEngine())
                {
                    IApplication excel3 = excelEngine3.Excel;
                    excel3.DefaultVersion = ExcelVersion.Excel2016;
                    string dd = "artparent.xlsx";
                    IWorksheet sheet8 = excel3.Workbooks.Open(dd).Worksheets[0];
                    DataTable data4 = sheet8.ExportDataTable(sheet8.UsedRange, ExcelExportDataTableOptions.ColumnNames);
                    using (departmentContext dd2 = new departmentContext())
                    {
                        foreach (DataRow Fields in data4.Rows)
                        {
                            // The family is matched on column 7 and the subfamily on column 1,
                            // both by libellecourt. If either is missing, reading its id below
                            // throws, the outer catch shows the message, and no product from the
                            // file is saved.
                            var cc2 = dd2.familles.
                            Where(x => x.libellecourt == Fields[7].ToString()).FirstOrDefault();

                            var cc = dd2.sousfamilles.
                            Where(x => x.libellecourt == Fields[1].ToString()).FirstOrDefault();
                            var calc = dd2.categories4.Where(x => x.libellecourt == Fields[6].ToString()).FirstOrDefault();
                            var marq = dd2.categories2.Where(x => x.libellecourt == Fields[13].ToString()).FirstOrDefault();
                            // The supplier is optional. A supplier code in column 12 that matches
                            // nothing leaves fournisseurid null instead of failing the row.
                            var frn = dd2.fournisseurs.Where(x => x.fournisseurcode == Fields[12].ToString()).FirstOrDefault();

                            // The sale price ttc_vente comes from column 5. A blank or non-numeric
                            // cell throws and stops the whole import before any save.
                            decimal pvv = Convert.ToDecimal(Fields[5]);
                            if (pvv == 0) pvv = Convert.ToDecimal(Fields[5]);
                            long? mh = null;
                            if (frn != null) mh = frn.fournisseurid;
                            // The fixed unit, tax family and type ids are set here. barcode2 comes
                            // from column 14 and ttc_achat from column 11.
                            dd2.produits.Add(new produit
                            {
                                produitcode = Fields[0].ToString(),
                                produitlibelle = Fields[2].ToString(),
                                sousfamilleid = cc.sousfamilleid,
                                familleid = cc2.familleid,
                                uniteid = 20,
                                taxefamilleid = 7,
                                ismasque = false,
                                barcode2 = Fields[14].ToString(),
                                ttc_achat = Convert.ToDecimal(Fields[11]),
                                ttc_vente = pvv,
                                fournisseurid = mh,
                                isachat = true,
                                isstock = true,
                                isvente = true,
                                typeproduitid = 1,
                            });
                        }
                        // Because this is the only SaveChanges, a failure on any row means none of
                        // the file's products are written.
                        dd2.SaveChanges();
                    }
                }
            }
            catch (Exception tt) { DXMessageBox.Show(tt.Message); }

        }

        /// <summary>
        /// Creates one product per row of zalrovio.xlsx; every product gets the same fixed family,
        /// subfamily, unit and tax family ids.
        /// </summary>
        public void importart3()
        {
            try
            {
                using (ExcelEngine excelEngine3 = new ExcelEngine())
                {
                    IApplication excel3 = excelEngine3.Excel;
                    excel3.DefaultVersion = ExcelVersion.Excel2016;
                    // The file name is relative, so it is resolved against the process's current
                    // working directory.
                    string dd = "zalrovio.xlsx";
                    IWorksheet sheet8 = excel3.Workbooks.Open(dd).Worksheets[0];
                    DataTable data4 = sheet8.ExportDataTable(sheet8.UsedRange, ExcelExportDataTableOptions.ColumnNames);
                    using (departmentContext dd2 = new departmentContext())
                    {
                        foreach (DataRow Fields in data4.Rows)
                        {
                            // The columns are 0 reference, 1 label, 3 ht_achat, 4 remise_achat, 5
                            // fodecachat, 6 ht_vente and 8 produitcode. Each numeric cell must
                            // convert, so a blank one throws before anything is saved.
                            dd2.produits.Add(new produit
                            {
                                reference = Fields[0].ToString(),
                                produitlibelle = Fields[1].ToString(),
                                familleid = 101,
                                sousfamilleid = 20,
                                uniteid = 17,
                                taxefamilleid = 10,
                                fodecachat = Convert.ToDecimal(Fields[5]),
                                ht_achat = Convert.ToDecimal(Fields[3]),
                                remise_achat= Convert.ToDecimal(Fields[4]),
                                ht_vente = Convert.ToDecimal(Fields[6]),
                                isachat = true,
                                isstock = true,
                                isvente = true,
                                typeproduitid = 1,
                                produitcode = Fields[8].ToString(),
                            });
                        }
                        // All products are added in the loop and written by this one call at the
                        // end.
                        dd2.SaveChanges();
                    }
                }
            }
            catch (Exception tt) { DXMessageBox.Show(tt.Message); }

        }

        /// <summary>
        /// Creates products from artfinal.xlsx, where every id comes from the sheet itself: tax
        /// family, category, subfamily, family and unit in columns 4, 5, 9, 10 and 11.
        /// </summary>
        public void importart()
        {
            try
            {
                using (ExcelEngine excelEngine3 = new ExcelEngine())
                {
                    IApplication excel3 = excelEngine3.Excel;
                    excel3.DefaultVersion = ExcelVersion.Excel2016;
                    string dd = "artfinal.xlsx";
                    IWorksheet sheet8 = excel3.Workbooks.Open(dd).Worksheets[0];
                    DataTable data4 = sheet8.ExportDataTable(sheet8.UsedRange, ExcelExportDataTableOptions.ColumnNames);
                    using (departmentContext dd2 = new departmentContext())
                    {
                        foreach (DataRow Fields in data4.Rows)
                        {
                            // Each flag column is true only when its cell text is exactly "1". Any
                            // other value, including blank, gives false. Prices and ids must
                            // convert, or the whole import stops before saving.
                            dd2.produits.Add(new produit
                            {
                                produitcode = Fields[0].ToString(),
                                produitlibelle = Fields[1].ToString(),
                                ht_vente = Convert.ToDecimal(Fields[2]),
                                ht_achat = Convert.ToDecimal(Fields[3]),
                                taxefamilleid = Convert.ToInt32(Fields[4]),
                                categoryid = Convert.ToInt32(Fields[5]),
                                isachat = Fields[6].ToString() == "1" ? true : false,
                                isstock = Fields[7].ToString() == "1" ? true : false,
                                isvente = Fields[8].ToString() == "1" ? true : false,
                                sousfamilleid = Convert.ToInt32(Fields[9]),
                                familleid = Convert.ToInt32(Fields[10]),
                                uniteid = Convert.ToInt32(Fields[11]),
                                typeproduitid = 1,
                            });
                        }
                        // This single save means either every row's product is inserted or, when
                        // conversion fails earlier, none are.
                        dd2.SaveChanges();
                    }
                }
            }
            catch (Exception tt) { DXMessageBox.Show(tt.Message); }

        }


        /// <summary>
        /// Reads the same artfinal.xlsx with the same column mapping and the single save of
        /// importart, so both methods insert identical products for the same sheet.
        /// </summary>
        public void importartdalsarel()
        {
            try
            {
                using (ExcelEngine excelEngine3 = new ExcelEngine())
                {
                    IApplication excel3 = excelEngine3.Excel;
                    excel3.DefaultVersion = ExcelVersion.Excel2016;
                    string dd = "artfinal.xlsx";
                    IWorksheet sheet8 = excel3.Workbooks.Open(dd).Worksheets[0];
                    DataTable data4 = sheet8.ExportDataTable(sheet8.UsedRange, ExcelExportDataTableOptions.ColumnNames);
                    using (departmentContext dd2 = new departmentContext())
                    {
                        foreach (DataRow Fields in data4.Rows)
                        {
                            dd2.produits.Add(new produit
                            {
                                produitcode = Fields[0].ToString(),
                                produitlibelle = Fields[1].ToString(),
                                ht_vente = Convert.ToDecimal(Fields[2]),
                                ht_achat = Convert.ToDecimal(Fields[3]),
                                taxefamilleid = Convert.ToInt32(Fields[4]),
                                categoryid = Convert.ToInt32(Fields[5]),
                                isachat = Fields[6].ToString() == "1" ? true : false,
                                isstock = Fields[7].ToString() == "1" ? true : false,
                                isvente = Fields[8].ToString() == "1" ? true : false,
                                sousfamilleid = Convert.ToInt32(Fields[9]),
                                familleid = Convert.ToInt32(Fields[10]),
                                uniteid = Convert.ToInt32(Fields[11]),
                                typeproduitid = 1,
                            });
                        }
                        // As in importart, all rows are added first and written here in one call.
                        dd2.SaveChanges();
                    }
                }
            }
            catch (Exception tt) { DXMessageBox.Show(tt.Message); }
        }
    }
}
