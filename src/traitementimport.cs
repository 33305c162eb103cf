/*
 * Imports clients, suppliers and product variants from the first worksheet of Excel workbooks into
 * the database, and updates product columns from a sheet. Each method gets a workbook either from
 * an OpenFileDialog, after an extension check against exeltype, or from a fixed file name, then
 * reads the used range with Syncfusion XlsIO into a DataTable. Cells are mapped by column position
 * onto new entities of a fresh departmentContext. Insert methods add the rows and call SaveChanges
 * once at the end, while the two update methods run a raw SQL statement in its own transaction for
 * each matched row. Every method catches its exceptions and shows them in a MessageBox rather than
 * rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using Galvalia.Model;
using Syncfusion.XlsIO;
using Microsoft.Win32;
using Microsoft.EntityFrameworkCore;
using System.IO;
using System.Data;

namespace Galvalia
{
    partial class traitementimport
    {
        /// <summary>
        /// Accepted workbook extensions, all in lower case, which the dialog-based methods check
        /// the chosen file against. Each of those methods appends the same three entries again on
        /// every call, and Contains still matches after repeats.
        /// </summary>
        private List<string> exeltype = new List<string>();
        static departmentContext _context;

        ProgressDialog pb;
        public traitementimport()
        {

        }

        public void importclt3()
        {
            #region importclt
            try
            {

                #region import clt
                // The extensions are appended here, inside the try block, before the dialog opens,
                // so the list is filled by the time the check below runs.
                exeltype.Add(".xls");
                exeltype.Add(".xlsx");
                exeltype.Add(".csv");
                OpenFileDialog op = new OpenFileDialog();
                if (op.ShowDialog() == true)
                {


                    string myfile = op.FileName;
                    string ext = Path.GetExtension(myfile);
                    string file = Path.GetFileName(myfile); ;
                    // The list holds only lower-case entries, so in practice the ToLower branch
                    // does the matching, which makes the check case-insensitive: ".XLSX" becomes
                    // ".xlsx" and is accepted. Any other extension, or a cancelled dialog, leaves
                    // the method without importing anything and without showing a message.
                    if (exeltype.Contains(ext.ToUpper().ToString()) || exeltype.Contains(ext.ToLower().ToString()))
                    {
                        using (ExcelEngine excelEngine = new ExcelEngine())
                        {
                            IApplication application = excelEngine.Excel;
                            application.DefaultVersion = ExcelVersion.Excel2016;
                            IWorkbook workbook = application.Workbooks.Open(myfile);
                            IWorksheet worksheet = workbook.Worksheets[0];

                            // With ColumnNames, the first row of the used range becomes the column
                            // headers. rr[0] below is therefore the first column of the second
                            // sheet row onward.
                            DataTable dt = worksheet.ExportDataTable(worksheet.UsedRange, ExcelExportDataTableOptions.ColumnNames);


                            // A new context is created for each import and disposed after
                            // SaveChanges, so tracked entities never outlive one call.
                            using (departmentContext context = new departmentContext())
                            {

                                foreach (DataRow rr in dt.Rows)
                                {
                                    // Column 0 fills both anciencode and clientcode, and column 2
                                    // fills both addresses. The family is fixed at id 100, and
                                    // columns 4 and 5 are never read. An empty cell arrives as
                                    // DBNull, whose ToString is "", so soldeinitial becomes 0.
                                    // Text that is not a number makes Convert.ToDecimal throw, and
                                    // the catch below reports it.
                                    context.clients.Add(new client { anciencode = rr[0].ToString(), clientcode = rr[0].ToString(), nom = rr[1].ToString(), clientfamilleid = 100, adressefacturation = rr[2].ToString(), tel = rr[3].ToString(), adresselivraison = rr[2].ToString(), soldeinitial = string.IsNullOrEmpty(rr[6].ToString()) ? 0 : Convert.ToDecimal(rr[6]) });

                                }
                                // All rows are saved in a single SaveChanges after the loop. An
                                // exception on any row before this point means none of the rows
                                // reach the database.
                                context.SaveChanges();

                            }



                        }
                    }

                }

                #endregion

            }
            catch (Exception ex)
            {
                // Dialog, workbook, conversion and database errors all end here as a message box.
                // The method returns normally afterward.
                MessageBox.Show(ex.Message);
            }
            #endregion
        }

        public void importfrsdratera()
        {
            #region importclt
            try
            {

                #region import clt
                exeltype.Add(".xls");
                exeltype.Add(".xlsx");
                exeltype.Add(".csv");
                OpenFileDialog op = new OpenFileDialog();
                if (op.ShowDialog() == true)
                {


                    string myfile = op.FileName;
                    string ext = Path.GetExtension(myfile);
                    string file = Path.GetFileName(myfile); ;
                    // Same case-insensitive extension check as in importclt3. A non-matching file
                    // imports nothing and shows no message.
                    if (exeltype.Contains(ext.ToUpper().ToString()) || exeltype.Contains(ext.ToLower().ToString()))
                    {
                        using (ExcelEngine excelEngine = new ExcelEngine())
                        {
                            IApplication application = excelEngine.Excel;
                            application.DefaultVersion = ExcelVersion.Excel2016;
                            IWorkbook workbook = application.Workbooks.Open(myfile);
                            IWorksheet worksheet = workbook.Worksheets[0];

                            DataTable dt = worksheet.ExportDataTable(worksheet.UsedRange, ExcelExportDataTableOptions.ColumnNames);

                            // Supplier codes are generated instead of being read from the sheet.
                            // The first data row gets "4010001", the second "4010002", and so on,
                            // in sheet order.
                            int frscode = 4010001;

                            using (departmentContext context = new departmentContext())
                            {

                                foreach (DataRow rr in dt.Rows)
                                {
                                  

                                    // The old code comes from column 0, and the name comes from
                                    // column 2, so column 1 is skipped. The sheet must have at
                                    // least 31 columns, because rr[30] is read for mf. A narrower
                                    // table makes the DataRow indexer throw, and the catch shows
                                    // the message with nothing saved.
                                    context.fournisseurs.Add(new fournisseur { anciencode = rr[0].ToString(), fournisseurcode = frscode.ToString(), nom = rr[2].ToString(), adressefacturation = rr[3].ToString(), tel = rr[7].ToString(),fax=rr[8].ToString(),email=rr[9].ToString(),mf = rr[30].ToString() });
                                    // The counter advances only after a row has been added, so the
                                    // codes stay consecutive with no gaps.
                                    frscode++;

                                }
                                context.SaveChanges();

                            }



                        }
                    }

                }

                #endregion

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            #endregion
        }

        public void importfrs2()
        {
            #region importclt
            try
            {

                #region import clt
                exeltype.Add(".xls");
                exeltype.Add(".xlsx");
                exeltype.Add(".csv");
                OpenFileDialog op = new OpenFileDialog();
                if (op.ShowDialog() == true)
                {


                    string myfile = op.FileName;
                    string ext = Path.GetExtension(myfile);
                    string file = Path.GetFileName(myfile); ;
                    if (exeltype.Contains(ext.ToUpper().ToString()) || exeltype.Contains(ext.ToLower().ToString()))
                    {
                        using (ExcelEngine excelEngine = new ExcelEngine())
                        {
                            IApplication application = excelEngine.Excel;
                            application.DefaultVersion = ExcelVersion.Excel2016;
                            IWorkbook workbook = application.Workbooks.Open(myfile);
                            IWorksheet worksheet = workbook.Worksheets[0];

                            DataTable dt = worksheet.ExportDataTable(worksheet.UsedRange, ExcelExportDataTableOptions.ColumnNames);


                            using (departmentContext context = new departmentContext())
                            {

                                foreach (DataRow rr in dt.Rows)
                                {



                                    // Column 0 fills both anciencode and fournisseurcode. Email is
                                    // taken from column 8, so columns 5 through 7 are ignored.
                                    context.fournisseurs.Add(new fournisseur { anciencode = rr[0].ToString(), fournisseurcode = rr[0].ToString(), nom = rr[1].ToString(), adressefacturation = rr[2].ToString(), tel = rr[3].ToString(), fax = rr[4].ToString(), email = rr[8].ToString() });

                                }
                                context.SaveChanges();

                            }



                        }
                    }

                }

                #endregion

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            #endregion
        }


        public void importfrs22()
        {
            #region importclt
            try
            {

                #region import clt

                using (ExcelEngine excelEngine = new ExcelEngine())
                {
                    IApplication application = excelEngine.Excel;
                    application.DefaultVersion = ExcelVersion.Excel2016;
                    // No dialog is shown here. The relative name is resolved against the process's
                    // current directory, and a missing file throws into the catch below.
                    string myfile = "frs.xlsx";



                    // This is the only import that passes an explicit text encoding to
                    // Workbooks.Open.
                    IWorkbook workbook = application.Workbooks.Open(myfile, System.Text.Encoding.GetEncoding("utf8"));
                    IWorksheet worksheet = workbook.Worksheets[0];

                    DataTable dt = worksheet.ExportDataTable(worksheet.UsedRange, ExcelExportDataTableOptions.ColumnNames);


                    using (departmentContext context = new departmentContext())
                    {


                        foreach (DataRow rr in dt.Rows)
                        {



                            // No anciencode is set here. Column 6 is skipped, because mf and rc
                            // come from columns 7 and 8.
                            context.fournisseurs.Add(new fournisseur { fournisseurcode = rr[0].ToString(), nom = rr[1].ToString(), adressefacturation = rr[2].ToString(), ville = rr[3].ToString(), tel = rr[4].ToString(), email = rr[5].ToString(), mf = rr[7].ToString(), rc = rr[8].ToString() });

                        }
                        context.SaveChanges();

                    }



                }


                #endregion

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            #endregion
        }



        public void importfrs()
        {
            #region importclt
            try
            {

                #region import clt

                using (ExcelEngine excelEngine = new ExcelEngine())
                {
                    IApplication application = excelEngine.Excel;
                    application.DefaultVersion = ExcelVersion.Excel2016;
                    // Like importfrs22, this reads a fixed relative file name with no extension
                    // check. It expects nine contiguous columns.
                    string myfile = "frsfinal.xlsx";



                    IWorkbook workbook = application.Workbooks.Open(myfile);
                    IWorksheet worksheet = workbook.Worksheets[0];

                    DataTable dt = worksheet.ExportDataTable(worksheet.UsedRange, ExcelExportDataTableOptions.ColumnNames);


                    using (departmentContext context = new departmentContext())
                    {


                        foreach (DataRow rr in dt.Rows)
                        {

                            // Columns 0 through 8 map in order to code, name, billing address,
                            // city, phone, email, mf, rc and fax.
                            context.fournisseurs.Add(new fournisseur { fournisseurcode = rr[0].ToString(), nom = rr[1].ToString(), adressefacturation = rr[2].ToString(), ville = rr[3].ToString(), tel = rr[4].ToString(), email = rr[5].ToString(), mf = rr[6].ToString(), rc = rr[7].ToString(), fax = rr[8].ToString() });

                        }
                        context.SaveChanges();

                    }



                }


                #endregion

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            #endregion
        }

        public void importclt2()
        {
            #region importclt
            try
            {

                #region import clt
           
                using (ExcelEngine excelEngine = new ExcelEngine())
                {
                    IApplication application = excelEngine.Excel;
                    application.DefaultVersion = ExcelVersion.Excel2016;
                    // Reads a fixed relative file name from the current directory, without a
                    // dialog.
                    string myfile = "clt.xlsx";



                    IWorkbook workbook = application.Workbooks.Open(myfile);
                    IWorksheet worksheet = workbook.Worksheets[0];

                    DataTable dt = worksheet.ExportDataTable(worksheet.UsedRange, ExcelExportDataTableOptions.ColumnNames);


                    using (departmentContext context = new departmentContext())
                    {



                        foreach (DataRow rr in dt.Rows)
                        {
                            // Rows whose first cell is blank are skipped, because
                            // DBNull.ToString() gives "". Later rows are still processed, and this
                            // is the only client import that filters rows this way.
                            if (rr[0].ToString() != "")
                            {
                                // Column 5 is used twice: as ville and as the second half of tel.
                                // For example, "123" in column 3 and "X" in column 5 give tel "123
                                // X". Column 4 fills both addresses, column 6 is unread, and the
                                // family is fixed at 100.
                                context.clients.Add(new client { anciencode = rr[0].ToString(), clientcode = rr[0].ToString(), nom = rr[1].ToString(), mf = rr[7].ToString(), clientfamilleid = 100, adressefacturation = rr[4].ToString(), ville = rr[5].ToString(), tel = rr[3].ToString() + " " + rr[5].ToString(), adresselivraison = rr[4].ToString() });
                            }
                        }
                        context.SaveChanges();

                    }



                }

                #endregion

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            #endregion
        }

        public void importcltdalsarel()
        {
            #region importclt
            try
            {

                #region import clt

                using (ExcelEngine excelEngine = new ExcelEngine())
                {
                    IApplication application = excelEngine.Excel;
                    application.DefaultVersion = ExcelVersion.Excel2016;
                    // The same relative file name is also read by importclt, which maps its
                    // columns differently.
                    string myfile = "cltfinal.xlsx";



                    IWorkbook workbook = application.Workbooks.Open(myfile);
                    IWorksheet worksheet = workbook.Worksheets[0];

                    DataTable dt = worksheet.ExportDataTable(worksheet.UsedRange, ExcelExportDataTableOptions.ColumnNames);


                    using (departmentContext context = new departmentContext())
                    {

                        // Client families are loaded once into memory, so the lookup for each row
                        // filters this list instead of querying the database.
                        List<clientfamille> cltfamille = context.clientfamilles.ToList();

                        foreach (DataRow rr in dt.Rows)
                        {

                            // The family is found by comparing column 2, trimmed, exactly with
                            // libelle. If nothing matches, FirstOrDefault returns null, and
                            // reading clientfamilleid throws, which leaves every row unsaved.
                            // Empty cells in columns 4, 5, 6 and 11 become 0. An empty column 7
                            // becomes DateTime.Now; otherwise Convert.ToDateTime parses it with
                            // the current culture.
                            context.clients.Add(new client { clientcode = rr[0].ToString(), nom = rr[1].ToString(), clientfamilleid = cltfamille.Where(x => x.libelle == rr[2].ToString().Trim()).FirstOrDefault().clientfamilleid, mf = rr[3].ToString(), solde = string.IsNullOrEmpty(rr[4].ToString()) ? 0 : Convert.ToDecimal(rr[4].ToString()), echeance = string.IsNullOrEmpty(rr[5].ToString()) ? 0 : Convert.ToDecimal(rr[5].ToString()), soldeinitial = string.IsNullOrEmpty(rr[6].ToString()) ? 0 : Convert.ToDecimal(rr[6].ToString()), datesoldeinitial = string.IsNullOrEmpty(rr[7].ToString()) ? DateTime.Now : Convert.ToDateTime(rr[7].ToString()), ville = rr[8].ToString(), adressefacturation = rr[9].ToString(), adresselivraison = rr[10].ToString(), remise = string.IsNullOrEmpty(rr[11].ToString()) ? 0 : Convert.ToDecimal(rr[11].ToString()), tel = rr[12].ToString(), rc = rr[13].ToString() });

                        }
                        // One SaveChanges for the whole sheet, so a failure on any row above saves
                        // nothing.
                        context.SaveChanges();

                    }



                }

                #endregion

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            #endregion
        }
        public void importclt()
        {
            #region importclt
            try
            {


                #region import clt

                using (ExcelEngine excelEngine = new ExcelEngine())
                {
                    IApplication application = excelEngine.Excel;
                    application.DefaultVersion = ExcelVersion.Excel2016;
                    // This reads the same file as importcltdalsarel but expects the nine-column
                    // supplier-style layout.
                    string myfile = "cltfinal.xlsx";



                    IWorkbook workbook = application.Workbooks.Open(myfile);
                    IWorksheet worksheet = workbook.Worksheets[0];

                    DataTable dt = worksheet.ExportDataTable(worksheet.UsedRange, ExcelExportDataTableOptions.ColumnNames);


                    using (departmentContext context = new departmentContext())
                    {

                        List<clientfamille> cltfamille = context.clientfamilles.ToList();

                        foreach (DataRow rr in dt.Rows)
                        {

                            // Columns 0 through 8 are copied in order, from clientcode to fax. No
                            // clientfamilleid is set, unlike importclt3 and importclt2, which use
                            // 100, and importcltdalsarel, which uses the family lookup.
                            context.clients.Add(new client { clientcode = rr[0].ToString(), nom = rr[1].ToString(), adressefacturation = rr[2].ToString(), ville = rr[3].ToString(), tel = rr[4].ToString(), email = rr[5].ToString(), mf = rr[6].ToString(), rc = rr[7].ToString(), fax = rr[8].ToString() });

                        }
                        context.SaveChanges();

                    }



                }

                #endregion

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            #endregion
        }



        #region welnetec

        public void importproduit2oxelar()
        {
            #region importproduit2
            try
            {

                #region import mesure
                // Same extension list setup as the other dialog-based imports.
                exeltype.Add(".xls");
                exeltype.Add(".xlsx");
                exeltype.Add(".csv");
                OpenFileDialog op = new OpenFileDialog();

                // Fields of mydbinit are filled from the first site, user and societe rows of
                // mycontext, with userid fixed at 1. This happens before the dialog opens, so it
                // runs even if the user cancels.
                mydbinit.mysite = mycontext.sites.FirstOrDefault();
                mydbinit.CurrentUser = mycontext.users.FirstOrDefault();
                mydbinit.userid = 1;
                mydbinit.mysociete = mycontext.societes.FirstOrDefault();


                // A cancelled dialog skips the import entirely, but the mydbinit assignments above
                // have already run.
                if (op.ShowDialog() == true)
                {
                    string myfile = op.FileName;
                    string ext = Path.GetExtension(myfile);
                    string file = Path.GetFileName(myfile); ;
                    // Same case-insensitive extension check as the other dialog-based imports.
                    if (exeltype.Contains(ext.ToUpper().ToString()) || exeltype.Contains(ext.ToLower().ToString()))
                    {
                        using (ExcelEngine excelEngine = new ExcelEngine())
                        {
                            IApplication application = excelEngine.Excel;
                            application.DefaultVersion = ExcelVersion.Excel2016;
                            IWorkbook workbook = application.Workbooks.Open(myfile);
                            IWorksheet worksheet = workbook.Worksheets[0];

                            DataTable dt = worksheet.ExportDataTable(worksheet.UsedRange, ExcelExportDataTableOptions.ColumnNames);

                            // The same mydbinit assignments are repeated here, after the workbook
                            // has been read.
                            mydbinit.mysite = mycontext.sites.FirstOrDefault();
                            mydbinit.CurrentUser = mycontext.users.FirstOrDefault();
                            mydbinit.userid = 1;
                            mydbinit.mysociete = mycontext.societes.FirstOrDefault();

                            // These two values carry state from row to row. lastprodid is the last
                            // product a variant was attached to, and ordree is the variant's
                            // position within that product.
                            long? lastprodid = 0;
                            int ordree = 0;
                            using (departmentContext context = new departmentContext())
                            {
                                foreach (DataRow Fields in dt.Rows)
                                {
                                    // The loop stops at the first row whose code cell is blank,
                                    // and any filled rows below it are ignored. The rows read so
                                    // far are still saved at the end.
                                    if (Fields[0] == null || Fields[0].ToString() == "")
                                    {
                                        break;
                                    }

                                    // The product is matched on the code in column 6, restricted
                                    // to ids at or above lastprodid, taking the lowest one.
                                    // Because lastprodid never decreases, the rows must follow
                                    // ascending product id. For example, once id 25 has been
                                    // matched, a later row whose code only exists as id 10 finds
                                    // nothing and is skipped.
                                    produit p = context.produits.Where(x => x.produitcode == Fields[6].ToString() && x.produitid >= lastprodid).OrderBy(x => x.produitid).FirstOrDefault();

                                    if (p != null)
                                    {
                                        // Sizes are matched on the exact text of column 3, while
                                        // colours are matched case-insensitively on column 4.
                                        var taille = context.tailles.Where(x => x.taillelibelle == Fields[3].ToString()).FirstOrDefault();

                                        var couleur = context.couleurs.Where(x => x.couleurlibelle.ToLower() == Fields[4].ToString().ToLower()).FirstOrDefault();
                                        // A row with an unknown size or colour is skipped, and
                                        // lastprodid and ordree stay unchanged.
                                        if (taille == null || couleur == null) continue;

                                        // For rows matching product ids 10, 10 and 12, ordree
                                        // becomes 1, 2 and 1. It restarts at 1 whenever the
                                        // product changes and also for the first matched row.
                                        if (lastprodid<=0)
                                        {
                                            ordree = 1;
                                        }
                                        else if (lastprodid != p.produitid)
                                        {
                                            ordree = 1;
                                        }
                                        else
                                        {
                                            ++ordree;
                                        }

                                        // The variant code comes from column 0 and the barcode
                                        // from column 5. Columns 1 and 2 are not read.
                                        produit2 pderive = new produit2 { produit2code = Fields[0].ToString(), produitid =p.produitid, tailleid = taille.tailleid, couleurid = couleur.couleurid, ismasque = false, ordree = ordree, barcode2 = Fields[5].ToString() };



                                        context.produit2s.Add(pderive);
                                        // This is updated only after a variant has been added, so
                                        // skipped rows do not move the lower bound used in the
                                        // product search.
                                        lastprodid = p.produitid;


                                    }

                                }


                                // All variants are saved in one SaveChanges after the loop.
                                context.SaveChanges();
                            }



                        }
                    }

                }

                #endregion

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            #endregion
        }

        #endregion


        public void importproduit2()
        {
            #region importproduit2
            try
            {

                #region import mesure
           
                using (ExcelEngine excelEngine = new ExcelEngine())
                {
                    IApplication application = excelEngine.Excel;
                    application.DefaultVersion = ExcelVersion.Excel2016;
                    // Reads a fixed relative file name from the current directory, with no dialog.
                    string myfile = "produit2.xlsx";

                    IWorkbook workbook = application.Workbooks.Open(myfile);
                    IWorksheet worksheet = workbook.Worksheets[0];

                    DataTable dt = worksheet.ExportDataTable(worksheet.UsedRange, ExcelExportDataTableOptions.ColumnNames);


                    using (departmentContext context = new departmentContext())
                    {

                        foreach (DataRow Fields in dt.Rows)
                        {
                            // The product code is in column 4 here, and any product with that code
                            // may match. There is no ordering by id as in importproduit2oxelar.
                            produit p = context.produits.Where(x => x.produitcode == Fields[4].ToString()).FirstOrDefault();

                            if (p != null)
                            {
                                var taille = context.tailles.Where(x => x.taillelibelle == Fields[1].ToString()).FirstOrDefault();

                                var couleur = context.couleurs.Where(x => x.couleurlibelle.ToLower() == Fields[2].ToString().ToLower()).FirstOrDefault();
                                // Rows with an unknown size or colour, or with no matching
                                // product, are skipped without stopping the loop. Blank rows do
                                // not end the import either.
                                if (taille == null || couleur == null) continue;


                              

                                // ordree is always 0 here. The size, colour and barcode come from
                                // columns 1, 2 and 3.
                                produit2 pderive = new produit2 { produit2code = Fields[0].ToString(), produitid = p.produitid, tailleid = taille.tailleid, couleurid = couleur.couleurid, ismasque = false, ordree = 0, barcode2 = Fields[3].ToString() };

                           

                                context.produit2s.Add(pderive);


                            }

                        }


                        context.SaveChanges();
                    }



                }

                #endregion

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            #endregion
        }



        #region updatepipcos

        public void updateartpipcos()
        {
            #region produit

            try
            {

                // Same extension list setup as the other dialog-based imports.
                exeltype.Add(".xls");
                exeltype.Add(".xlsx");
                exeltype.Add(".csv");
                OpenFileDialog op = new OpenFileDialog();
                if (op.ShowDialog() == true)
                {

                    

                    string myfile = op.FileName;
                    string ext = Path.GetExtension(myfile);
                    string file = Path.GetFileName(myfile); ;
                    // Same case-insensitive extension check as the other dialog-based imports.
                    if (exeltype.Contains(ext.ToUpper().ToString()) || exeltype.Contains(ext.ToLower().ToString()))
                    {
                        using (ExcelEngine excelEngine = new ExcelEngine())
                        {
                            IApplication application = excelEngine.Excel;
                            application.DefaultVersion = ExcelVersion.Excel2016;
                            IWorkbook workbook = application.Workbooks.Open(myfile);
                            IWorksheet worksheet = workbook.Worksheets[0];

                            DataTable dt = worksheet.ExportDataTable(worksheet.UsedRange, ExcelExportDataTableOptions.ColumnNames);


                            using (departmentContext context = new departmentContext())
                            {
                                // This inner try wraps the whole loop. An error on one row
                                // therefore ends processing of all remaining rows.
                                try
                                {


                                foreach (DataRow Fields in dt.Rows)
                                {
                                    // Products are matched on the code in column 0. Rows without a
                                    // match are skipped.
                                    produit p = context.produits.Where(x => x.produitcode == Fields[0].ToString()).FirstOrDefault();
                                    if (p != null)
                                    {
                                        // EF Core turns the {0} and {1} placeholders into
                                        // DbParameters, so the description text from column 2 is
                                        // sent as a value and is not spliced into the SQL. The
                                        // update bypasses the change tracker, and no SaveChanges
                                        // is needed.
                                        string sql = "update produits set description={0} where produitid={1}";
                                        // Each matched row runs in its own transaction and is
                                        // committed at once. A failure on a later row does not
                                        // undo rows already committed.
                                        context.Database.BeginTransaction();
                                        context.Database.ExecuteSqlRaw(sql, Fields[2].ToString(), p.produitid);
                                        context.Database.CommitTransaction();

                                    }
                                }

                                        }
                                catch(Exception e)
                                {
                                    // The error is shown before the rollback is attempted.
                                    // Processing stops at the failing row.
                                    MessageBox.Show(e.Message);
                                    context.Database.RollbackTransaction();

                                }
                            }



                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Catches errors from the dialog and the workbook, and anything thrown from the
                // inner catch.
                MessageBox.Show(ex.Message);
            }

            #endregion

        }
        #endregion


        #region updateartmagnolia

        public void updateartmagnolia()
        {
            #region produit

            try
            {

               



                // Same extension list setup as the other dialog-based imports.
                exeltype.Add(".xls");
                exeltype.Add(".xlsx");
                exeltype.Add(".csv");
                OpenFileDialog op = new OpenFileDialog();
                if (op.ShowDialog() == true)
                {



                    string myfile = op.FileName;
                    string ext = Path.GetExtension(myfile);
                    string file = Path.GetFileName(myfile); ;
                    // Same case-insensitive extension check as the other dialog-based imports.
                    if (exeltype.Contains(ext.ToUpper().ToString()) || exeltype.Contains(ext.ToLower().ToString()))
                    {
                        using (ExcelEngine excelEngine = new ExcelEngine())
                        {
                            IApplication application = excelEngine.Excel;
                            application.DefaultVersion = ExcelVersion.Excel2016;
                            IWorkbook workbook = application.Workbooks.Open(myfile);
                            IWorksheet worksheet = workbook.Worksheets[0];

                            DataTable dt = worksheet.ExportDataTable(worksheet.UsedRange, ExcelExportDataTableOptions.ColumnNames);


                            using (departmentContext context = new departmentContext())
                            {
                                try
                                {
                                    bool iscommited = false;

                                 

                                    foreach (DataRow Fields in dt.Rows)
                                    {
                                        // Products are matched on their label compared
                                        // case-insensitively with column 17. Column 16 supplies
                                        // the new short label.
                                        produit p = context.produits.Where(x => x.produitlibelle.ToLower() == Fields[17].ToString().ToLower()).FirstOrDefault();
                                        if (p != null)
                                        {
                                            int? catid = null;
                                            string produitlibellecourt = Fields[16].ToString();
                                            // Column 21 optionally holds a category id. When it is
                                            // blank, catid stays null and the category is cleared.
                                            if(Fields[21].ToString()!="")
                                            {
                                                // A non-numeric value in column 21 makes int.Parse
                                                // throw. This lands in the inner catch and stops the
                                                // remaining rows. An id that does not exist in
                                                // categories2 leaves catid null.
                                                var cat = context.categories2.Where(x => x.category2id == int.Parse(Fields[21].ToString())).FirstOrDefault();
                                                if(cat!=null)    
                                                {
                                                    catid = cat.category2id;
                                                }
                                                
                                            }


                                            iscommited = false;
                                            if (Fields[1].ToString() != "1")
                                            {
                                                iscommited = true;
                                            }




                                            // For example, column 21 holding "7", with category 7
                                            // present, sets category2id to 7. The three values
                                            // fill {0}, {1} and {2} as parameters.
                                            string sql = "update produits set category2id={0},produitlibellecourt={1} where produitid={2}";
                                            object[] parameters = new object[] { catid, produitlibellecourt, p.produitid };
                                            // When no category was resolved, a variant of the
                                            // statement writes a literal SQL null and binds only
                                            // the two remaining values.
                                            if(catid==null)
                                            {
                                                sql = "update produits set category2id=null,produitlibellecourt={0} where produitid={1}";
                                                parameters = new object[] { produitlibellecourt, p.produitid };

                                            }

                                          

                                            // As in updateartpipcos, each matched row is committed
                                            // in its own transaction, so earlier rows stay updated
                                            // if a later one fails.
                                            context.Database.BeginTransaction();
                                            context.Database.ExecuteSqlRaw(sql, parameters);
                                            context.Database.CommitTransaction();




                                        }
                                    }

                                }
                                catch (Exception e)
                                {
                                    // The error message is shown first, then a rollback is
                                    // attempted. The loop does not resume after this.
                                    MessageBox.Show(e.Message);
                                    context.Database.RollbackTransaction();

                                }
                            }



                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Catches errors from the dialog and the workbook, and anything thrown from the
                // inner catch.
                MessageBox.Show(ex.Message);
            }

            #endregion

        }
        #endregion


    }
}
