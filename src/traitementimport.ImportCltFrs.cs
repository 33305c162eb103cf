/*
 * One-off routines that bring spreadsheet data into the database or correct data already stored
 * there. Every method that reads a file takes the first worksheet of a workbook into a DataTable
 * and reads its columns by position. Some files have fixed names and others are picked in a
 * dialog. The update routines run parameterized raw SQL inside a transaction on a fresh
 * departmentContext and commit once at the end. The insert routines add new entities and write
 * them all with one SaveChanges. Errors are shown to the user in a DXMessageBox and are not
 * rethrown.
 */
using DevExpress.Xpf.Core;
using Galvalia.Model;
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using Syncfusion.XlsIO;
using Microsoft.EntityFrameworkCore;
using System.Data;

namespace Galvalia
{
    internal partial class traitementimport
    {

        /// <summary>
        /// Numbers the produit2 rows of each product flagged declinaison as 1, 2, 3 and so on in
        /// produit2code order, and stores that number in the ordree column. Reads go through the
        /// shared mydbinit.mycontext, while writes go through a separate context inside one
        /// transaction.
        /// </summary>
        public void updateproduit2()
        {
            try
            {

                // Position of the current variant within its product. It is reset for each product
                // so the numbering restarts at 1.
                int numkeyprod = 0;

                // All produit2 rows are loaded into memory once and sorted by code, so the
                // per-product filter below does not query the database again.
                var produit2 = mydbinit.mycontext.produit2s.OrderBy(x => x.produit2code).ToList();


                // This query is deferred and only runs when the foreach below enumerates it. It
                // runs on the shared context, not on ctx.
                var produitcomposant = mydbinit.mycontext.produits.Where(x => x.declinaison);

                using (departmentContext ctx = new departmentContext())
                {
                    try
                    {

                        // The transaction covers every update made through ctx. Nothing becomes
                        // permanent until the commit after both loops.
                        ctx.Database.BeginTransaction();

                        foreach (var pp in produitcomposant)
                        {


                            // This filters the in-memory list, keeping the code order from above.
                            // Example: a product with variants coded "A2", "A1" and "A3" yields
                            // A1, A2, A3, which then get ordree 1, 2 and 3.
                            var lstm2 = produit2.Where(x => x.produitid == pp.produitid).OrderBy(x => x.produit2code);

                            // Without this reset, numbering would carry on from the previous
                            // product's last value.
                            numkeyprod = 0;

                            foreach (var pm in lstm2)
                            {


                                numkeyprod = numkeyprod + 1;


                                // The {0} and {1} placeholders are turned into database parameters
                                // by ExecuteSqlRaw, not spliced into the text as strings.
                                string sqlrequette = "update produit2s set ordree={0} where produit2id={1}";

                                // One UPDATE per variant. The row is found by its own produit2id,
                                // so variants of other products are untouched.
                                ctx.Database.ExecuteSqlRaw(sqlrequette, numkeyprod, pm.produit2id);




                            }
                        }
                        // The commit is reached only if every update succeeded. Any exception in
                        // the loops skips it and goes to the rollback below.
                        ctx.Database.CommitTransaction();

                    }
                    catch (Exception e)
                    {
                        // Any failure undoes all updates made so far, and the error is shown
                        // so the user knows the renumbering did not happen.
                        ctx.Database.RollbackTransaction();
                        // After the rollback the method returns normally. The caller gets no
                        // signal apart from the message box.
                        DXMessageBox.Show(e.Message);
                    }


                }
            }
            catch (Exception e)
            { DXMessageBox.Show(e.Message); }
        }

        /// <summary>
        /// Updates the prices and sales tax of existing products from the sheet Listearticle.xls.
        /// Products are matched on their code in column 0, and only those with typeproduitid 4 are
        /// changed.
        /// </summary>
        public void updateart3()
        {
            try
            {
                using (ExcelEngine excelEngine = new ExcelEngine())
                {

                    //Instantiate the spreadsheet application object.
                    IApplication application = excelEngine.Excel;


                    //default version
                    application.DefaultVersion = ExcelVersion.Excel97to2003;

                    // The relative name is resolved against the process's current working
                    // directory, not against a folder the user picks.
                    string inputFilem = "Listearticle.xls";



                    // Only the first worksheet is read. Any other sheets in the workbook are
                    // ignored.
                    IWorksheet worksheet1 = application.Workbooks.Open(inputFilem, ExcelOpenType.Automatic).Worksheets[0];
                    // With ColumnNames, the first row of the used range becomes the column
                    // headers, so data starts on the second row. Fields[n] below means the n-th
                    // column, whatever its header says.
                    DataTable dataTable1 = worksheet1.ExportDataTable(worksheet1.UsedRange, ExcelExportDataTableOptions.ColumnNames);

                    using (departmentContext ctx = new departmentContext())
                    {
                        try
                        {

                            // All price updates in this file run in one transaction. A bad row
                            // anywhere undoes the rows that were already updated.
                            ctx.Database.BeginTransaction();

                            foreach (DataRow Fields in dataTable1.Rows)
                            {




                                // The lookup runs once per row. A row whose code matches no
                                // product of type 4 is skipped without a message.
                                var prdp = ctx.produits.Where(x => x.produitcode == Fields[0].ToString() && x.typeproduitid == 4).FirstOrDefault();
                                if (prdp != null)
                                {
                                    // Columns 8, 9 and 7 are converted without a guard. A blank
                                    // cell gives DBNull, and Convert.ToDecimal then throws, which
                                    // rolls back the whole sheet. Text cells are parsed with the
                                    // current culture, so the decimal separator must match it.
                                    decimal prixvtic = Convert.ToDecimal(Fields[8]);
                                    decimal prixvteht = Convert.ToDecimal(Fields[9]);
                                    decimal prixht = Convert.ToDecimal(Fields[7]);
                                    decimal tva = 0;
                                    // DBNull.ToString() returns an empty string, so a blank tax
                                    // cell leaves tva at 0 instead of throwing.
                                    if (Fields[5].ToString() != "")
                                    {
                                        tva = Convert.ToDecimal(Fields[5]);
                                    }





                                    if (prdp != null)
                                    {


                                        // The placeholder order is {0} for ttc_vente, {1} for
                                        // ttc_vente2, {2} for ht_achat, {3} for tvavente and {4}
                                        // for produitid.
                                        string sqlrequette = "update produits set ttc_vente={0},ttc_vente2={1},ht_achat={2},tvavente={3} where produitid={4}";

                                        // The arguments are passed in placeholder order. As a
                                        // result, column 9 (prixvteht) is stored in ttc_vente, and
                                        // column 8 (prixvtic) in ttc_vente2. Example: a row with
                                        // 10 in column 9 and 11.9 in column 8 gets ttc_vente 10
                                        // and ttc_vente2 11.9.
                                        ctx.Database.ExecuteSqlRaw(sqlrequette, prixvteht, prixvtic, prixht, tva, prdp.produitid);




                                    }



                                }



                            }




                            // Reached only when every row was processed without an exception.
                            ctx.Database.CommitTransaction();

                        }
                        catch (Exception e)
                        {
                            // Undoes every update made so far in this run, not just the update of
                            // the failing row.
                            ctx.Database.RollbackTransaction();
                            DXMessageBox.Show(e.Message);
                        }


                    }
                }
            }
            catch (Exception e) { DXMessageBox.Show(e.Message); }
        }
        /// <summary>
        /// Copies the value in column 8 of artparent.xlsx into the reference field of the product
        /// whose code is in column 0. Any product type can match, and it all runs in one
        /// transaction.
        /// </summary>
        public void updateart2()
        {
            try
            {
                using (ExcelEngine excelEngine = new ExcelEngine())
                {

                    //Instantiate the spreadsheet application object.
                    IApplication application = excelEngine.Excel;


                    //default version
                    application.DefaultVersion = ExcelVersion.Excel97to2003;

                    // A fixed relative name, opened from the current working directory.
                    string inputFilem = "artparent.xlsx";



                    IWorksheet worksheet1 = application.Workbooks.Open(inputFilem, ExcelOpenType.Automatic).Worksheets[0];
                    // The first row becomes the headers, so column positions below count from the
                    // left of the used range.
                    DataTable dataTable1 = worksheet1.ExportDataTable(worksheet1.UsedRange, ExcelExportDataTableOptions.ColumnNames);

                    using (departmentContext ctx = new departmentContext())
                    {
                        try
                        {

                            ctx.Database.BeginTransaction();

                            foreach (DataRow Fields in dataTable1.Rows)
                            {




                                // If no product has this code, prdp is null and the row is
                                // skipped.
                                var prdp = ctx.produits.Where(x => x.produitcode == Fields[0].ToString()).FirstOrDefault();

                                // Rows with an empty column 8 are skipped, so a blank cell never
                                // clears a reference that is already stored.
                                if (prdp != null && Fields[8] !=null && Fields[8].ToString() != "")
                                {
                                    string sqlrequette = "update produits set reference={0} where produitid={1}";

                                    // The reference is passed as a parameter. Its text is stored
                                    // exactly as ToString() renders the cell, so a numeric cell is
                                    // written in its .NET string form.
                                    ctx.Database.ExecuteSqlRaw(sqlrequette, Fields[8]?.ToString(), prdp.produitid);
                                }
                 



                            }




                            // A single commit covers every reference written in this run.
                            ctx.Database.CommitTransaction();

                        }
                        catch (Exception e)
                        {
                            // Any failure, such as a lost connection during one update, discards
                            // all references written so far.
                            ctx.Database.RollbackTransaction();
                            DXMessageBox.Show(e.Message);
                        }


                    }
                }
            }
            catch (Exception e) { DXMessageBox.Show(e.Message); }
        }

        /// <summary>
        /// Creates sub-families from sousfamille.xlsx. Each row gives the label in column 0, the
        /// short label in column 1, and in column 2 the short label of the parent family it is
        /// attached to.
        /// </summary>
        public void importsousfamille()
        {

            try
            {


                using (ExcelEngine excelEngine = new ExcelEngine())
                {

                    //Instantiate the spreadsheet application object.
                    IApplication application = excelEngine.Excel;


                    //default version
                    application.DefaultVersion = ExcelVersion.Excel97to2003;

                    // A fixed relative name, read from the current working directory.
                    string inputFilem = "sousfamille.xlsx";



                    IWorksheet worksheet1 = application.Workbooks.Open(inputFilem, ExcelOpenType.Automatic).Worksheets[0];
                    // The header row is consumed as column names, so the first data row is the
                    // sheet's second row.
                    DataTable dataTable1 = worksheet1.ExportDataTable(worksheet1.UsedRange, ExcelExportDataTableOptions.ColumnNames);



                    // There is no explicit transaction here. The new sub-families are only tracked
                    // until the SaveChanges after the loop.
                    using (departmentContext ctx = new departmentContext())
                    {
                        foreach (DataRow Fields in dataTable1.Rows)
                        {
                            // The family is matched on its short label in column 2. If nothing
                            // matches, the row is reported and skipped.
                            var dp1 = ctx.familles.Where(x => x.libellecourt == Fields[2].ToString()).FirstOrDefault();
                            if (dp1 == null)
                            {
                                // The message box is modal, so each unknown family stops the loop
                                // until the user closes it. The import then goes on with the next
                                // row.
                                DXMessageBox.Show("Famille " + Fields[2].ToString() + " non valide");
                                continue;
                            }

                            // The code does not look for an existing sub-family with the same
                            // labels, so running the import twice adds the rows twice.
                            ctx.sousfamilles.Add(
                                    new sousfamille
                                    {
                                        familleid = dp1.familleid,
                                        sousfamillelibelle = Fields[0]?.ToString(),
                                        libellecourt = Fields[1]?.ToString(),



                                    }

                                    );
                        }
                        // One save for all accepted rows. If it fails, the outer catch shows the
                        // error and none of the sub-families are stored.
                        ctx.SaveChanges();

                    }
                }




            }
            catch (Exception e) { DXMessageBox.Show(e.Message); }
        }
        /// <summary>
        /// Creates products from art25.xlsx. The family is found from a code in column 4, the first
        /// sub-family of that family is used, and prices and tax come from columns 5 to 9. Unit,
        /// tax family and product type are fixed values.
        /// </summary>
        public void importartsogepa()
        {
            try
            {
                using (ExcelEngine excelEngine = new ExcelEngine())
                {

                    //Instantiate the spreadsheet application object.
                    IApplication application = excelEngine.Excel;


                    //default version
                    application.DefaultVersion = ExcelVersion.Excel97to2003;

                    // A fixed relative name, resolved against the current working directory.
                    string inputFilem = "art25.xlsx";



                    IWorksheet worksheet1 = application.Workbooks.Open(inputFilem, ExcelOpenType.Automatic).Worksheets[0];
                    DataTable dataTable1 = worksheet1.ExportDataTable(worksheet1.UsedRange, ExcelExportDataTableOptions.ColumnNames);

                    using (departmentContext ctx = new departmentContext())
                    {
                        foreach (DataRow Fields in dataTable1.Rows)
                        {

                            // Each row has its own try. A row that cannot be converted is reported
                            // and dropped, and the rest are still saved by the single save
                            // below.
                            try
                            {
                                // The family code is read as text. A DBNull cell gives an empty
                                // string.
                                var codfam = Fields[4].ToString();
                                // Only four-character codes lose their leading zeros. Example:
                                // "0012" becomes "12" and "0005" becomes "5", while "012" and
                                // "12345" are left as they are.
                                if (codfam != "" && codfam.Length== 4)
                                {
                                    codfam =  codfam.TrimStart('0');
                                }


                                // The trimmed code is compared with the family's description. This
                                // costs one database query per row.
                                var cat9 = ctx.familles.Where(x => x.description == codfam).FirstOrDefault();
                                if (cat9 == null)
                                {
                                    // An unmatched code falls back to the family with id 101. If
                                    // that family does not exist either, cat9 stays null, and the
                                    // next access throws inside the per-row try, so only this row
                                    // is dropped.
                                    cat9 = ctx.familles.Where(x => x.familleid == 101).FirstOrDefault();

                                }


                                // Columns 9, 8 and 7 are each guarded against blank cells and the
                                // literal text "NULL", both of which give 0. Example: "NULL" in
                                // column 9 gives ttc_vente 0 instead of a conversion error.
                                decimal PrixHt = 0;
                                if (Fields[9] != null && Fields[9].ToString() != "" && Fields[9].ToString() != "NULL")
                                {
                                    PrixHt = Convert.ToDecimal(Fields[9]);
                                }


                                decimal PrixTTC = 0;
                                if (Fields[8] != null && Fields[8].ToString() != "" && Fields[8].ToString() != "NULL")
                                {
                                    PrixTTC = Convert.ToDecimal(Fields[8]);
                                }
                                

                                decimal PrixHtAchat = 0;
                                if (Fields[7] != null && Fields[7].ToString() != "" && Fields[7].ToString() != "NULL")
                                {
                                    PrixHtAchat = Convert.ToDecimal(Fields[7]);
                                }
                                // The product is built in full before Add is called. Any lookup or
                                // conversion failure in the initializer therefore throws before
                                // anything is tracked, and no half-filled product reaches
                                // SaveChanges. The tax in column 5 has no guard, so a blank tax
                                // cell drops the row. A family with no sub-family also drops it,
                                // because FirstOrDefault returns null there.
                                ctx.produits.Add(new produit
                                {
                                    produitcode = Fields[0].ToString(),
                                    barcode2 = Fields[1].ToString(),
                                    produitlibelle = Fields[2].ToString(),
                                    sousfamilleid = ctx.sousfamilles.Where(x => x.familleid == cat9.familleid).FirstOrDefault().sousfamilleid,
                                    familleid = cat9.familleid,
                                    uniteid = 20,
                                    tvavente = Convert.ToDecimal(Fields[5]) ,
                                    taxefamilleid =7,
                                    ismasque = false,
                                    ht_achat= PrixHtAchat,
                                    ttc_vente = PrixHt,
                                    ttc_vente2 = PrixTTC,
                                    isachat = true,
                                    isstock = true,
                                    isvente = true,
                                    typeproduitid = 1,

                                });
                            
                            }
                            catch (Exception e)
                            {
                                // The message names the error but not the row. Processing
                                // continues with the next row.
                                DXMessageBox.Show(e.Message);
                            }
                        }

                        // One save for the whole sheet. If the database rejects any product, none
                        // of them are stored, and the outer catch reports the failure.
                        ctx.SaveChanges();
                    }
                }


            }
            catch (Exception e)
            { DXMessageBox.Show(e.Message); }

        }


        /// <summary>
        /// Creates products from article.xlsx. Family and sub-family come from the sub-family short
        /// label in column 3. An optional supplier comes from its code in column 10, and the unit,
        /// tax, prices and purchase discount come from columns 4 to 9.
        /// </summary>
        public void importart5()
        {

            try
            {
                using (ExcelEngine excelEngine = new ExcelEngine())
                {

                    //Instantiate the spreadsheet application object.
                    IApplication application = excelEngine.Excel;


                    //default version
                    application.DefaultVersion = ExcelVersion.Excel97to2003;

                    // A fixed relative name, read from the current working directory.
                    string inputFilem = "article.xlsx";



                    IWorksheet worksheet1 = application.Workbooks.Open(inputFilem, ExcelOpenType.Automatic).Worksheets[0];
                    DataTable dataTable1 = worksheet1.ExportDataTable(worksheet1.UsedRange, ExcelExportDataTableOptions.ColumnNames);

                    using (departmentContext ctx = new departmentContext())
                    {
                        foreach (DataRow Fields in dataTable1.Rows)
                        {

                            try
                            {

                                // One lookup supplies both ids used below. An unknown short label
                                // leaves cat9 null, the initializer throws, and the row is dropped
                                // by the per-row catch.
                                var cat9 = ctx.sousfamilles.Where(x => x.libellecourt == Fields[3].ToString()).FirstOrDefault();

                                // The empty-string test inside the predicate makes a blank
                                // supplier cell match no supplier, so fourn is null rather than an
                                // error.
                                var fourn = ctx.fournisseurs.Where(x => Fields[10].ToString()!= "" && x.fournisseurcode == Fields[10].ToString()).FirstOrDefault();

                                // Each price is set to 0 when its cell is blank or reads "NULL".
                                // Column 6 goes to ttc_vente, column 8 to ttc_vente2, column 5 to
                                // ht_achat and column 9 to remise_achat.
                                decimal PrixHt = 0;
                                if (Fields[6] != null && Fields[6].ToString() != "" && Fields[6].ToString() != "NULL")
                                {
                                    PrixHt = Convert.ToDecimal(Fields[6]);
                                }


                                decimal PrixTTC = 0;
                                if (Fields[8] != null && Fields[8].ToString() != "" && Fields[8].ToString() != "NULL")
                                {
                                    PrixTTC = Convert.ToDecimal(Fields[8]);
                                }

                                decimal PrixHtAchat = 0;
                                if (Fields[5] != null && Fields[5].ToString() != "" && Fields[5].ToString() != "NULL")
                                {
                                    PrixHtAchat = Convert.ToDecimal(Fields[5]);
                                }
                                decimal RemiseAchat = 0;
                                if (Fields[9] != null && Fields[9].ToString() != "" && Fields[9].ToString() != "NULL")
                                {
                                    RemiseAchat = Convert.ToDecimal(Fields[9]);
                                }
                                // fournisseurid is nullable, so a product without a known supplier
                                // is still imported, just without a supplier link.
                                long? fourn1 = null;
                                if (fourn!=null)
                                {
                                    fourn1= fourn.fournisseurid;
                                }
                                // The unit in column 7 and the tax in column 4 are converted
                                // without a guard. A blank or non-numeric cell there throws before
                                // Add, and the row is dropped.
                                ctx.produits.Add(new produit
                               {
                                   produitcode = Fields[0].ToString(),
                                   barcode2 = Fields[1].ToString(),
                                   produitlibelle = Fields[2].ToString(),
                                   sousfamilleid = cat9.sousfamilleid,
                                   familleid = cat9.familleid,
                                   uniteid = Convert.ToInt32( Fields[7]),
                                   tvavente = Convert.ToDecimal(Fields[4]),
                                   taxefamilleid =7,
                                   ismasque = false,
                                   ht_achat = PrixHtAchat,
                                   remise_achat =RemiseAchat,
                                   ttc_vente = PrixHt,
                                   ttc_vente2 = PrixTTC,
                                   fournisseurid = fourn1,
                                   isachat = true,
                                   isstock = true,
                                   isvente = true,
                                   typeproduitid = 1,

                               });

                            }
                            catch (Exception e)
                            {
                                // The per-row catch keeps one bad row from stopping the rest. Only
                                // the message text is shown, so the failing row has to be found by
                                // hand.
                                DXMessageBox.Show(e.Message);
                            }
                        }

                        // All accepted rows are saved together. A database error loses the whole
                        // batch and is reported.
                        ctx.SaveChanges();
                    }
                }


            }
            catch (Exception e)
            { DXMessageBox.Show(e.Message); }


        }

        /// <summary>
        /// Imports clients from a file the user picks. Each row needs a known tariff label in
        /// column 5. The code in column 0 is stored both as the client code and as the old code.
        /// </summary>
        public void importclt8()
        {
            try
            {


                // These extensions are added to exeltype, a collection shared with the other
                // import methods, on every call before it is checked below.
                exeltype.Add(".xls");
                exeltype.Add(".xlsx");
                exeltype.Add(".csv");

                // The dialog has no file filter. The extension check below is what rejects other
                // files, and it does so silently. Cancelling the dialog ends the method with no
                // effect.
                OpenFileDialog dlg = new OpenFileDialog();
                if (dlg.ShowDialog() == true)
                {

                    string ImageFile = dlg.FileName;
                    var extension = Path.GetExtension(ImageFile);
                    var filename = Path.GetFileName(ImageFile);
                    // Both the upper-case and the lower-case form of the extension are tried.
                    // Because the entries added above are lower case, ".XLSX" or ".Xls" match
                    // through the lower-case form.
                    if (exeltype.Contains(extension.ToUpper().ToString()) || exeltype.Contains(extension.ToLower().ToString()))
                    {

                        using (ExcelEngine excelEngine = new ExcelEngine())
                        {

                            //Instantiate the spreadsheet application object.
                            IApplication application = excelEngine.Excel;


                            //default version
                            application.DefaultVersion = ExcelVersion.Excel97to2003;

                            string inputFilem = ImageFile;



                            IWorksheet worksheet1 = application.Workbooks.Open(inputFilem, ExcelOpenType.Automatic).Worksheets[0];
                            // The first row of the picked sheet is taken as headers and is never
                            // imported as a client.
                            DataTable dataTable1 = worksheet1.ExportDataTable(worksheet1.UsedRange, ExcelExportDataTableOptions.ColumnNames);



                            // Clients are only tracked in memory until the final SaveChanges. An
                            // exception anywhere before it leaves the database unchanged.
                            using (departmentContext ctx = new departmentContext())
                            {
                                foreach (DataRow Fields in dataTable1.Rows)
                                {

                                   




                                    // The tariff is matched by its exact label, with one query per
                                    // row.
                                    var tarifx = ctx.tarifs.Where(x => x.libelle == Fields[5].ToString()).FirstOrDefault();

                                    if (tarifx == null)
                                    {
                                        // The row is skipped after the message, and the loop goes
                                        // on. This differs from a conversion error, which aborts
                                        // the whole file.
                                        DXMessageBox.Show("Tarif " + Fields[5].ToString() + " non valide");
                                    }
                                    else
                                    {



                                        // Column 3 must parse as an integer employee id. A blank
                                        // or text cell throws a FormatException, which jumps to
                                        // the outer catch, and then no client from the file is
                                        // saved.
                                        ctx.clients.Add(
                                              new client
                                              {

                                                  anciencode = Fields[0].ToString(),
                                                  clientcode = Fields[0].ToString(),
                                                  nom = Fields[1].ToString(),
                                                  adressefacturation = Fields[2].ToString(),
                                                  employeeid = Convert.ToInt32(Fields[3].ToString()),
                                                  mf = Fields[4].ToString(),
                                                  tarifid= tarifx.tarifid,
                                                  

                                              }

                                              );
                                    }
                                  
                                    
                                }





                                // A single save for every client added above. A database rejection
                                // of any one client stores none of them.
                                ctx.SaveChanges();

                            }
                        }




                    }

                }
            }
            catch (Exception s)
            {
                DXMessageBox.Show(s.Message);
            }
        }

        /// <summary>
        /// Imports clients from a picked file with no lookups or checks. Client code, old code,
        /// name, phone, billing and delivery addresses, tax id and email are copied straight from
        /// columns 0 to 7.
        /// </summary>
        public void importcltkousay()
        {
            try
            {


                // Adds the accepted extensions to the shared exeltype collection used by the check
                // below.
                exeltype.Add(".xls");
                exeltype.Add(".xlsx");
                exeltype.Add(".csv");

                OpenFileDialog dlg = new OpenFileDialog();
                if (dlg.ShowDialog() == true)
                {

                    string ImageFile = dlg.FileName;
                    var extension = Path.GetExtension(ImageFile);
                    var filename = Path.GetFileName(ImageFile);
                    // Files with any other extension are ignored without a message.
                    if (exeltype.Contains(extension.ToUpper().ToString()) || exeltype.Contains(extension.ToLower().ToString()))
                    {

                        using (ExcelEngine excelEngine = new ExcelEngine())
                        {

                            //Instantiate the spreadsheet application object.
                            IApplication application = excelEngine.Excel;


                            //default version
                            application.DefaultVersion = ExcelVersion.Excel97to2003;

                            string inputFilem = ImageFile;



                            IWorksheet worksheet1 = application.Workbooks.Open(inputFilem, ExcelOpenType.Automatic).Worksheets[0];
                            // The first sheet row is used as headers, so the data starts on the
                            // second row.
                            DataTable dataTable1 = worksheet1.ExportDataTable(worksheet1.UsedRange, ExcelExportDataTableOptions.ColumnNames);



                            using (departmentContext ctx = new departmentContext())
                            {
                                foreach (DataRow Fields in dataTable1.Rows)
                                {

                                        // Blank cells arrive as DBNull, whose ToString() is an
                                        // empty string, so missing values are stored as "" rather
                                        // than null. A sheet with fewer than eight columns throws,
                                        // and nothing from the file is saved.
                                        ctx.clients.Add(

                                              new client
                                              {

                                                  anciencode = Fields[1].ToString(),
                                                  clientcode = Fields[0].ToString(),
                                                  nom = Fields[2].ToString(),
                                                  tel = Fields[3].ToString(),
                                                  adressefacturation = Fields[5].ToString(),
                                                  adresselivraison = Fields[4].ToString(),
                                                  mf = Fields[6].ToString(),
                                                  email = Fields[7].ToString()
                                              }

                                              );
                                }





                                  // All clients are saved together. A failure here is shown by the
                                  // outer catch, and none are stored.
                                  ctx.SaveChanges();

                            }
                        }




                    }

                }
            }
            catch (Exception s)
            {
                DXMessageBox.Show(s.Message);
            }
        }

        /// <summary>
        /// Imports clients from a picked file and gives them sequential client codes instead of
        /// taking codes from the sheet.
        /// </summary>
        public void importclt3d()
        {
            try
            {


                // Adds the accepted extensions to the shared exeltype collection used by the check
                // below.
                exeltype.Add(".xls");
                exeltype.Add(".xlsx");
                exeltype.Add(".csv");

                OpenFileDialog dlg = new OpenFileDialog();
                if (dlg.ShowDialog() == true)
                {

                    string ImageFile = dlg.FileName;
                    var extension = Path.GetExtension(ImageFile);
                    var filename = Path.GetFileName(ImageFile);
                    if (exeltype.Contains(extension.ToUpper().ToString()) || exeltype.Contains(extension.ToLower().ToString()))
                    {

                        using (ExcelEngine excelEngine = new ExcelEngine())
                        {

                            //Instantiate the spreadsheet application object.
                            IApplication application = excelEngine.Excel;


                            //default version
                            application.DefaultVersion = ExcelVersion.Excel97to2003;

                            string inputFilem = ImageFile;



                            IWorksheet worksheet1 = application.Workbooks.Open(inputFilem, ExcelOpenType.Automatic).Worksheets[0];
                            // The header row is consumed as column names. The first data row gets
                            // the first generated code.
                            DataTable dataTable1 = worksheet1.ExportDataTable(worksheet1.UsedRange, ExcelExportDataTableOptions.ColumnNames);

                            // The first generated code. The counter is local, so every run starts
                            // from this same value and does not look at codes already in the
                            // database.
                            int codeclient = 4110002;

                            using (departmentContext ctx = new departmentContext())
                            {
                                foreach (DataRow Fields in dataTable1.Rows)
                                {

                                        // The billing address is column 3 followed directly by
                                        // column 2, with no separator. Example: "12" and "Main
                                        // Street" give "12Main Street". Column 1 goes to the
                                        // second contact and column 7 to the first contact.
                                        ctx.clients.Add(
                                              new client
                                              {

                                                   clientcode= codeclient.ToString(), 
                                                  nom = Fields[0].ToString(),
                                                  adressefacturation = Fields[3].ToString()+ Fields[2].ToString(),
                                                  ville = Fields[4].ToString(),
                                                tel = Fields[5].ToString(),
                                                  libellecontact2 = Fields[1].ToString(),
                                                  
                                                  fax = Fields[6].ToString(),
                                                  libellecontact1 = Fields[7].ToString(),
                                                  email = Fields[8].ToString(),
                                                  mf = Fields[9].ToString(),
                                              }

                                              );
                                    // Example: the first row gets "4110002", the second "4110003",
                                    // and so on in sheet order.
                                    codeclient = codeclient+1;

                                }



                                // A single save. If it fails, none of the generated codes are
                                // used.
                                ctx.SaveChanges();

                            }
                        }




                    }

                }
            }
            catch (Exception s)
            {
                DXMessageBox.Show(s.Message);
            }
        }

        /// <summary>
        /// Imports suppliers from a picked file with name, address and city from columns 0 to 2.
        /// Each supplier gets a sequential code.
        /// </summary>
        public void importfrs3d()
        {
            try
            {


                // Adds the accepted extensions to the shared exeltype collection used by the check
                // below.
                exeltype.Add(".xls");
                exeltype.Add(".xlsx");
                exeltype.Add(".csv");

                OpenFileDialog dlg = new OpenFileDialog();
                if (dlg.ShowDialog() == true)
                {

                    string ImageFile = dlg.FileName;
                    var extension = Path.GetExtension(ImageFile);
                    var filename = Path.GetFileName(ImageFile);
                    if (exeltype.Contains(extension.ToUpper().ToString()) || exeltype.Contains(extension.ToLower().ToString()))
                    {

                        using (ExcelEngine excelEngine = new ExcelEngine())
                        {

                            //Instantiate the spreadsheet application object.
                            IApplication application = excelEngine.Excel;


                            //default version
                            application.DefaultVersion = ExcelVersion.Excel97to2003;

                            string inputFilem = ImageFile;



                            IWorksheet worksheet1 = application.Workbooks.Open(inputFilem, ExcelOpenType.Automatic).Worksheets[0];
                            DataTable dataTable1 = worksheet1.ExportDataTable(worksheet1.UsedRange, ExcelExportDataTableOptions.ColumnNames);

                            // Supplier codes start here on every run, so repeating the import
                            // produces the same codes again.
                            int codeclient = 4010001;

                            using (departmentContext ctx = new departmentContext())
                            {
                                foreach (DataRow Fields in dataTable1.Rows)
                                {

                                        // Only three columns are read. Other supplier fields keep
                                        // their defaults.
                                        ctx.fournisseurs.Add(
                                              new fournisseur
                                              {

                                                  fournisseurcode = codeclient.ToString(),
                                                  nom = Fields[0].ToString(),
                                                  adressefacturation = Fields[1].ToString(),
                                                  ville = Fields[2].ToString(),
                                                  
                                              }

                                              );
                                    // Example: three rows get "4010001", "4010002" and "4010003".
                                    codeclient = codeclient + 1;

                                }



                                // All suppliers are saved together or not at all.
                                ctx.SaveChanges();

                            }
                        }




                    }

                }
            }
            catch (Exception s)
            {
                DXMessageBox.Show(s.Message);
            }
        }

        /// <summary>
        /// Imports clients from a picked file. Each client gets a sequential code, a fixed site id
        /// and a client family chosen from column 2, and the original code is kept in anciencode.
        /// </summary>
        public void importcltezzi()
        {
            try
            {


                // Adds the accepted extensions to the shared exeltype collection used by the check
                // below.
                exeltype.Add(".xls");
                exeltype.Add(".xlsx");
                exeltype.Add(".csv");

                OpenFileDialog dlg = new OpenFileDialog();
                if (dlg.ShowDialog() == true)
                {

                    string ImageFile = dlg.FileName;
                    var extension = Path.GetExtension(ImageFile);
                    var filename = Path.GetFileName(ImageFile);
                    if (exeltype.Contains(extension.ToUpper().ToString()) || exeltype.Contains(extension.ToLower().ToString()))
                    {

                        using (ExcelEngine excelEngine = new ExcelEngine())
                        {

                            //Instantiate the spreadsheet application object.
                            IApplication application = excelEngine.Excel;


                            //default version
                            application.DefaultVersion = ExcelVersion.Excel97to2003;

                            string inputFilem = ImageFile;



                            IWorksheet worksheet1 = application.Workbooks.Open(inputFilem, ExcelOpenType.Automatic).Worksheets[0];
                            DataTable dataTable1 = worksheet1.ExportDataTable(worksheet1.UsedRange, ExcelExportDataTableOptions.ColumnNames);

                            // Codes restart at this value on every run.
                            int codeclient = 1030001;
                            // Every client from this file is attached to the same site.
                            int siteid = 103;
                            using (departmentContext ctx = new departmentContext())
                            {
                                foreach (DataRow Fields in dataTable1.Rows)
                                {

                                    int categoryid = 100;
                                    // Only the exact text "2" selects family 100. Anything else,
                                    // including a blank cell or "02", selects 101. Example: "2"
                                    // gives 100 and "1" gives 101.
                                    if (Fields[2] != null && Fields[2].ToString() == "2")
                                    {
                                        categoryid = 100;
                                    }
                                    else
                                    {
                                        categoryid = 101;
                                    }

                                        // tel2 joins columns 8 and 9 with a space, so two blank
                                        // cells still store " " rather than an empty string. The
                                        // tax id comes from column 3, and column 4 is not read.
                                        ctx.clients.Add(
                                              new client
                                              {
                                                  anciencode = Fields[0].ToString(),
                                                  clientcode = codeclient.ToString(),
                                                  nom = Fields[1].ToString(),
                                                  clientfamilleid= categoryid,
                                                  siteid=siteid,
                                                  adressefacturation = Fields[5].ToString(),
                                                  ville = Fields[6].ToString(),
                                                  tel = Fields[7].ToString(),
                                                  tel2 = Fields[8].ToString()+ " "+ Fields[9].ToString(),
                                                  fax = Fields[10].ToString(),
                                                  mf = Fields[3].ToString(),
                                                  
                                              }

                                              );
                                    // Example: the first row gets "1030001" and the second
                                    // "1030002".
                                    codeclient = codeclient + 1;

                                }



                                // A single save. A failure stores no client and shows the error.
                                ctx.SaveChanges();



                            }
                        }




                    }

                }
            }
            catch (Exception s)
            {
                DXMessageBox.Show(s.Message);
            }
        }
        /// <summary>
        /// Imports suppliers from a picked file with sequential codes, a zero opening balance and
        /// the current time as the balance date. Addresses, phones, fax and tax id come from
        /// columns 2 to 9.
        /// </summary>
        public void importfrsezzi()
        {
            try
            {


                // Adds the accepted extensions to the shared exeltype collection used by the check
                // below.
                exeltype.Add(".xls");
                exeltype.Add(".xlsx");
                exeltype.Add(".csv");

                OpenFileDialog dlg = new OpenFileDialog();
                if (dlg.ShowDialog() == true)
                {

                    string ImageFile = dlg.FileName;
                    var extension = Path.GetExtension(ImageFile);
                    var filename = Path.GetFileName(ImageFile);
                    if (exeltype.Contains(extension.ToUpper().ToString()) || exeltype.Contains(extension.ToLower().ToString()))
                    {

                        using (ExcelEngine excelEngine = new ExcelEngine())
                        {

                            //Instantiate the spreadsheet application object.
                            IApplication application = excelEngine.Excel;


                            //default version
                            application.DefaultVersion = ExcelVersion.Excel97to2003;

                            string inputFilem = ImageFile;



                            IWorksheet worksheet1 = application.Workbooks.Open(inputFilem, ExcelOpenType.Automatic).Worksheets[0];
                            DataTable dataTable1 = worksheet1.ExportDataTable(worksheet1.UsedRange, ExcelExportDataTableOptions.ColumnNames);
                            // This value is never changed, so every supplier starts with an
                            // opening balance of 0.
                            decimal  soldeinit = 0;
                            // This is the same starting code as importfrs3d, so both methods hand
                            // out the same supplier codes.
                            int codeclient = 4010001;

                            using (departmentContext ctx = new departmentContext())
                            {
                                foreach (DataRow Fields in dataTable1.Rows)
                                {

                                        // datesoldeinitial is DateTime.Now read separately for
                                        // each row, so suppliers from one file can differ by a few
                                        // milliseconds. Column 2 is the tax id, column 3 the
                                        // delivery address and column 4 the billing address.
                                        ctx.fournisseurs.Add(
                                              new fournisseur
                                              {
                                                  anciencode = Fields[0].ToString(),
                                                  fournisseurcode = codeclient.ToString(),
                                                  nom = Fields[1].ToString(),
                                                  adressefacturation = Fields[4].ToString(),
                                                  adresselivraison = Fields[3].ToString(),

                                                  soldeinitial= soldeinit,
                                                  datesoldeinitial=DateTime.Now,
                                                  ville = Fields[5].ToString(),
                                                  tel = Fields[6].ToString(),
                                                  tel2 = Fields[7].ToString()+ " "+Fields[8].ToString(),
                                                  fax = Fields[9].ToString(),
                                                  mf = Fields[2].ToString(),
                                              }

                                              );
                                    // Example: the third row gets "4010003".
                                    codeclient = codeclient + 1;

                                }



                                // All suppliers from the file are saved in one call, or none if it
                                // fails.
                                ctx.SaveChanges();

                            }
                        }




                    }

                }
            }
            catch (Exception s)
            {
                DXMessageBox.Show(s.Message);
            }
        }

        /// <summary>
        /// Imports suppliers from a picked file, keeping their codes from column 0 and reading an
        /// opening balance from column 8.
        /// </summary>
        public void importfrskousay()
        {
            try
            {


                // Adds the accepted extensions to the shared exeltype collection used by the check
                // below.
                exeltype.Add(".xls");
                exeltype.Add(".xlsx");
                exeltype.Add(".csv");

                OpenFileDialog dlg = new OpenFileDialog();
                if (dlg.ShowDialog() == true)
                {

                    string ImageFile = dlg.FileName;
                    var extension = Path.GetExtension(ImageFile);
                    var filename = Path.GetFileName(ImageFile);
                    if (exeltype.Contains(extension.ToUpper().ToString()) || exeltype.Contains(extension.ToLower().ToString()))
                    {

                        using (ExcelEngine excelEngine = new ExcelEngine())
                        {

                            //Instantiate the spreadsheet application object.
                            IApplication application = excelEngine.Excel;


                            //default version
                            application.DefaultVersion = ExcelVersion.Excel97to2003;

                            string inputFilem = ImageFile;



                            IWorksheet worksheet1 = application.Workbooks.Open(inputFilem, ExcelOpenType.Automatic).Worksheets[0];
                            DataTable dataTable1 = worksheet1.ExportDataTable(worksheet1.UsedRange, ExcelExportDataTableOptions.ColumnNames);
                            decimal soldeinit = 0;
                         

                            using (departmentContext ctx = new departmentContext())
                            {
                                foreach (DataRow Fields in dataTable1.Rows)
                                {

                                    // A blank balance cell, read as DBNull and rendered as "",
                                    // gives 0. Any other text must parse as a decimal in the
                                    // current culture, otherwise the outer catch aborts the whole
                                    // file.
                                    if (!string.IsNullOrEmpty(Fields[8].ToString()))
                                    {
                                        // The balance is set again on every row, so a value never
                                        // carries over from the previous supplier.
                                        soldeinit = Convert.ToDecimal(Fields[8]);
                                    }
                                    else
                                    {
                                        soldeinit = 0;
                                    }
                                       

                                    

                                    // Column 1 is the old code, column 2 the name, column 5 the
                                    // phone, column 4 the billing address, column 7 the delivery
                                    // address and column 6 the tax id. The balance date is the
                                    // time the row is read.
                                    ctx.fournisseurs.Add(
                                                  new fournisseur
                                                  {
                                                      anciencode = Fields[1].ToString(),
                                                      fournisseurcode = Fields[0].ToString(),
                                                      nom = Fields[2].ToString(),
                                                      tel = Fields[5].ToString(),
                                                      adressefacturation = Fields[4].ToString(),
                                                      adresselivraison = Fields[7].ToString(),
                                                      soldeinitial = soldeinit,
                                                      datesoldeinitial = DateTime.Now,

                                                      mf = Fields[6].ToString(),
                                                  }

                                                  );
                                }



                                    // A single save. If any supplier is rejected, none are stored
                                    // and the error is shown.
                                    ctx.SaveChanges();
                                   

                            }
                        }




                    }

                }
            }
            catch (Exception s)
            {
                DXMessageBox.Show(s.Message);
            }
        }

    }
}
