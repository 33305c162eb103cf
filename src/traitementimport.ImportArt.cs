/*
 * Imports product rows from the first worksheet of a spreadsheet that the user picks, and writes
 * them to the products table through a new database context. Each routine registers the accepted
 * extensions and shows a file dialog. It then exports the sheet's used range to a DataTable, with
 * the first row as headers, and reads every row's cells by column position. Each row's subfamily,
 * family and optional lookups are resolved against the context, and the row becomes a produit
 * entity. One routine builds product codes per subfamily; another creates missing families and
 * subfamilies inside a transaction. Failures are shown in a DevExpress message box, and an
 * exception stops the import before the final product save.
 */
using System.Collections.Generic;
using System.Data;
using System;
using System.Linq;
using DevExpress.Xpf.Core;
using Galvalia.Model;

namespace Galvalia
{
    partial class traitementimport
    {
        /// <summary>
        /// Reads column 0 as reference and barcode, 1 as subfamily short label, 2 as label, 3 as
        /// supplier old code, 4 as purchase price, 5 as discount, 8 as sale price, 9 as VAT and 10
        /// as unit. Products are numbered per subfamily and kept in memory, then saved together in
        /// one SaveChanges after every row is read, so any exception in the loop leaves nothing
        /// from the file saved.
        /// </summary>
        public void importartezzi()
        {
            try
            {
                // The accepted extensions are registered in the class member exeltype before the
                // check on the chosen file's extension.
                exeltype.Add(".xls");
                exeltype.Add(".xlsx");
                exeltype.Add(".csv");
                var open = new Microsoft.Win32.OpenFileDialog();
                // ShowDialog returns a nullable bool; a cancelled dialog gives false, and the
                // method then does nothing.
                if (open.ShowDialog() == true)
                {
                    var path = open.FileName;
                    string extension = System.IO.Path.GetExtension(path);
                    string name = System.IO.Path.GetFileName(path);
                    // The extension is tested in both its upper-case and lower-case form, so
                    // ".XLSX" passes as well as ".xlsx".
                    if (exeltype.Contains(extension.ToUpper().ToString()) || exeltype.Contains(extension.ToLower().ToString()))
                    {
                        // The engine is disposed when this block ends, so the workbook is only
                        // used inside it.
                        using (var excelEngine = new Syncfusion.XlsIO.ExcelEngine())
                        {
                            Syncfusion.XlsIO.IApplication application = excelEngine.Excel;
                            application.DefaultVersion = Syncfusion.XlsIO.ExcelVersion.Excel2013;
                            Syncfusion.XlsIO.IWorkbook workbook = application.Workbooks.Open(path, Syncfusion.XlsIO.ExcelOpenType.Automatic);
                            // Only the first worksheet is read; any other sheets in the workbook
                            // are ignored.
                            Syncfusion.XlsIO.IWorksheet worksheet = workbook.Worksheets[0];
                            // With ColumnNames the first row of the used range becomes the column
                            // headers, so data starts at the sheet's second row, and Fields[n] is
                            // the n-th column counted from zero.
                            DataTable dataTable = worksheet.ExportDataTable(worksheet.UsedRange, Syncfusion.XlsIO.ExcelExportDataTableOptions.ColumnNames);
                            famille _famille = null;
                            decimal phtx = 0;
                            decimal marg = 0;
                            decimal remise = 0;
                            long? fourni = null;
                            int produitcompteur = 10001;
                            string newfamille = "";
                            List<produit> _produits = new List<produit>();
                            // Every lookup and the final insert go through this one context, which
                            // is disposed at the end of the block.
                            using (departmentContext mycontext = new departmentContext())
                            {
                                try
                                {
                                    // A row whose column 0 is empty is skipped whole, with no
                                    // message.
                                    foreach (DataRow Fields in dataTable.Rows)
                                    {
                                        // Reset for each row so that a supplier found on an
                                        // earlier row is not carried over when column 3 is empty
                                        // or "0".
                                        fourni = null;
                                        if (Fields[0] != null && !string.IsNullOrEmpty(Fields[0].ToString()))
                                        {
                                            newfamille = Fields[1].ToString();
                                            // The subfamily is matched on its short label; if
                                            // several match, FirstOrDefault takes the first that
                                            // the query returns.
                                            var sousfamcode = mycontext.sousfamilles.Where(x => x.libellecourt == Fields[1].ToString()).FirstOrDefault();
                                            if (sousfamcode == null)
                                            {
                                                // Each unknown subfamily shows its own message box,
                                                // and that row is dropped while the loop goes on.
                                                DXMessageBox.Show("Sous Famille " + Fields[1].ToString() + " non valide");
                                                continue;
                                            }
                                            // The family is found through the subfamily's
                                            // familleid, and its id is copied onto the product
                                            // below.
                                            _famille = mycontext.familles.Where(x => x.familleid == sousfamcode.familleid).FirstOrDefault();
                                            // An empty column 3 or the text "0" means no supplier;
                                            // a code that matches no supplier also leaves
                                            // fournisseurid null.
                                            if (Fields[3] != null && !string.IsNullOrEmpty(Fields[3].ToString()) && Fields[3].ToString() != "0")
                                            {
                                                var fourn = mycontext.fournisseurs.Where(x => x.anciencode == Fields[3].ToString()).FirstOrDefault();

                                                if (fourn != null)
                                                {
                                                    fourni = fourn.fournisseurid;
                                                }
                                                else
                                                {
                                                    fourni = null;
                                                }
                                            }
                                            // The unit is matched on the storage-unit text in
                                            // column 10; when nothing matches, the unit with id 20
                                            // is used instead.
                                            var unite = mycontext.unites.Where(x => x.unitestockage == Fields[10].ToString()).FirstOrDefault();
                                            if (unite == null)
                                            {
                                                unite = mycontext.unites.Where(x => x.uniteid == 20).FirstOrDefault();
                                            }
                                            if (string.IsNullOrEmpty(Fields[4].ToString()))
                                            {
                                                phtx = 0;
                                            }
                                            else
                                            {
                                                // Column 4 is divided by 1000, so a cell holding
                                                // 12500 gives a purchase price of 12.5. Non-numeric
                                                // text makes Convert.ToDecimal throw, which ends the
                                                // run at the inner catch.
                                                phtx = Convert.ToDecimal(Fields[4]) / 1000;
                                            }
                                            if (string.IsNullOrEmpty(Fields[5].ToString()))
                                            {
                                                remise = 0;
                                            }
                                            else
                                            {
                                                // The discount is stored exactly as read, with no
                                                // scaling.
                                                remise = Convert.ToDecimal(Fields[5]);
                                            }
                                            if (string.IsNullOrEmpty(Fields[8].ToString()))
                                            {
                                                marg = 0;
                                            }
                                            else
                                            {
                                                // The sale price is scaled like the purchase price:
                                                // 8000 in column 8 becomes 8.
                                                marg = Convert.ToDecimal(Fields[8]) / 1000;
                                            }
                                            decimal tva = 0;
                                            if (string.IsNullOrEmpty(Fields[9].ToString()))
                                            {
                                                tva = 0;
                                            }
                                            else
                                            {
                                                // This single rate is written as both the sale VAT
                                                // and the purchase VAT.
                                                tva = Convert.ToDecimal(Fields[9]);
                                            }
                                            string pr = "";
                                            // Codes are numbered against products built earlier
                                            // in this same run and, when there are none, against
                                            // rows already in the database for the subfamily whose
                                            // code starts with the column 1 label. The
                                            // descending order is a
                                            // string order, which matches numeric order only while
                                            // the suffixes have the same width.
                                            var lastpr = _produits.Where(x => x.sousfamilleid == sousfamcode.sousfamilleid).OrderByDescending(x => x.produitcode).FirstOrDefault()
                                                ?? mycontext.produits.Where(x => x.sousfamilleid == sousfamcode.sousfamilleid && x.produitcode.StartsWith(newfamille)).OrderByDescending(x => x.produitcode).FirstOrDefault();
                                            if (lastpr == null)
                                            {
                                                // This subfamily has no product yet. Its code is the
                                                // column 1 label followed by
                                                // "0001".
                                                pr = newfamille + "0001";
                                            }
                                            else
                                            {
                                                // The suffix width is the length of the last code
                                                // with the label removed. For label "AB" and last
                                                // code "AB0042", the suffix is "0042" and the width
                                                // is 4, so 42 + 1 gives "AB0043". Replace strips
                                                // every occurrence of the label, not only the
                                                // prefix. A suffix that is not a number makes
                                                // Convert.ToInt64 throw, and PadLeft never
                                                // truncates, so after "AB9999" the next code is
                                                // "AB10000".
                                                int limit = lastpr.produitcode.Replace(newfamille, "").Length;
                                                pr = newfamille + (Convert.ToInt64(lastpr.produitcode.Replace(newfamille, "")) + 1).ToString().PadLeft(limit, '0');
                                            }
                                            // The product goes into the local list and not into
                                            // the context, so the numbering query above finds it
                                            // on the next row of the same subfamily; the database
                                            // query alone would not see it before the save.
                                            _produits.Add(new produit()
                                            {
                                                produitcode = pr,
                                                reference = Fields[0].ToString(),
                                                barcode2 = Fields[0].ToString(),
                                                produitlibelle = Fields[2].ToString(),
                                                sousfamilleid = sousfamcode.sousfamilleid,
                                                familleid = _famille.familleid,
                                                fournisseurid = fourni,
                                                uniteid = unite.uniteid,
                                                taxefamilleid = 7,
                                                ismasque = false,
                                                tvavente = tva,
                                                fodecachat = 0,
                                                tvaachat = tva,
                                                ht_vente = marg,
                                                ht_achat = phtx,
                                                remise_achat = remise,
                                                isachat = true,
                                                isstock = true,
                                                isvente = true,
                                                typeproduitid = 1
                                            });
                                            produitcompteur += 1;
                                        }
                                    }
                                    // Every product built from the file is inserted in one call,
                                    // after the loop has finished.
                                    mycontext.produits.AddRange(_produits);
                                    mycontext.SaveChanges();
                                }
                                catch (System.Exception ex)
                                {
                                    // The context is disposed without saving, so no product from
                                    // this file is written.
                                    DXMessageBox.Show(ex.Message);
                                }
                            }

                        }
                    }
                }

            }
            catch (System.Exception ex)
            {
                // Catches failures outside the inner try, such as a file that cannot be opened or
                // read as a workbook.
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Reads column 0 as the product code, taken as is, column 1 as reference and barcode, 2 as
        /// label, 3 as price incl. tax, 4 as VAT and 6 as subfamily short label. Products go
        /// straight into the context. The single save at the end runs only if no row throws,
        /// because any exception jumps to the outer catch first.
        /// </summary>
        public void importart2023()
        {
            try
            {
                exeltype.Add(".xls");
                exeltype.Add(".xlsx");
                exeltype.Add(".csv");
                var open = new Microsoft.Win32.OpenFileDialog();
                if (open.ShowDialog() == true)
                {
                    var path = open.FileName;
                    string extension = System.IO.Path.GetExtension(path);
                    string name = System.IO.Path.GetFileName(path);
                    if (exeltype.Contains(extension.ToUpper().ToString()) || exeltype.Contains(extension.ToLower().ToString()))
                    {
                        using (var excelEngine = new Syncfusion.XlsIO.ExcelEngine())
                        {
                            Syncfusion.XlsIO.IApplication application = excelEngine.Excel;
                            application.DefaultVersion = Syncfusion.XlsIO.ExcelVersion.Excel2013;
                            Syncfusion.XlsIO.IWorkbook workbook = application.Workbooks.Open(path, Syncfusion.XlsIO.ExcelOpenType.Automatic);
                            Syncfusion.XlsIO.IWorksheet worksheet = workbook.Worksheets[0];
                            // The first row again supplies the headers, and columns are read by
                            // position.
                            DataTable dataTable = worksheet.ExportDataTable(worksheet.UsedRange, Syncfusion.XlsIO.ExcelExportDataTableOptions.ColumnNames);

                            famille _famille = null;
                            decimal phtx = 0;
                            int produitcompteur = 100001;
                            using (departmentContext mycontext = new departmentContext())
                            {
                                foreach (DataRow Fields in dataTable.Rows)
                                {
                                    if (Fields[0] != null && !string.IsNullOrEmpty(Fields[0].ToString()))
                                    {
                                        // Unlike the other routines, the subfamily short label is
                                        // read from column 6.
                                        var sousfamcode = mycontext.sousfamilles.Where(x => x.libellecourt == Fields[6].ToString()).FirstOrDefault();
                                        if (sousfamcode == null)
                                        {
                                            // An unknown subfamily drops only its own row, after a
                                            // message.
                                            DXMessageBox.Show("Sous Famille " + Fields[6].ToString() + " non valide");
                                            continue;
                                        }

                                        _famille = mycontext.familles.Where(x => x.familleid == sousfamcode.familleid).FirstOrDefault();
                                        if (string.IsNullOrEmpty(Fields[3].ToString()))
                                        {
                                            phtx = 0;
                                        }
                                        else
                                        {
                                            // The price is stored without the division by 1000
                                            // used in importartezzi.
                                            phtx = Convert.ToDecimal(Fields[3]);
                                        }
                                        decimal tva = 0;
                                        if (string.IsNullOrEmpty(Fields[4].ToString()))
                                        {
                                            tva = 0;
                                        }
                                        else
                                        {
                                            tva = Convert.ToDecimal(Fields[4]);
                                        }
                                        // Adding to the context only queues an insert; nothing
                                        // reaches the database until the SaveChanges after the
                                        // loop.
                                        mycontext.produits.Add(new produit()
                                        {
                                            produitcode = Fields[0].ToString(),
                                            reference = Fields[1].ToString(),
                                            barcode2 = Fields[1].ToString(),
                                            produitlibelle = Fields[2].ToString(),
                                            sousfamilleid = sousfamcode.sousfamilleid,
                                            familleid = _famille.familleid,
                                            uniteid = 20,
                                            taxefamilleid = 7,
                                            ismasque = false,
                                            tvavente = tva,
                                            fodecachat = 0,
                                            tvaachat = tva,
                                            ttc_vente = phtx,
                                            isachat = true,
                                            isstock = true,
                                            isvente = true,
                                            typeproduitid = 1
                                        });
                                        produitcompteur += 1;
                                    }
                                }
                                // One save writes every queued product. If it throws, the outer
                                // catch shows the error.
                                mycontext.SaveChanges();
                            }
                        }
                    }
                }

            }
            catch (System.Exception ex)
            {
                // Shows any failure, including a failed conversion in a row, so that no product
                // from the file is saved.
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Reads the code from column 0, reference from 1, label from 2, family from 5, subfamily
        /// from 6, season from 7, shelf category from 8, VAT from 11, price from 12, levy from 13,
        /// purchase price from 16, supplier name from 18, barcode from 20 and creation date from
        /// 21. Families and subfamilies are created as needed and saved as the loop goes.
        /// Everything runs inside one transaction, so an error undoes those saves as well as the
        /// products.
        /// </summary>
        public void importartoxelar()
        {
            try
            {
                exeltype.Add(".xls");
                exeltype.Add(".xlsx");
                exeltype.Add(".csv");
                var open = new Microsoft.Win32.OpenFileDialog();
                // These fill the shared mydbinit state from the first site, user and société of
                // the class-level mycontext; the local context opened below does not exist yet.
                // This runs before the dialog, so it happens even when the dialog is cancelled.
                mydbinit.mysite = mycontext.sites.FirstOrDefault();
                mydbinit.CurrentUser = mycontext.users.FirstOrDefault();
                mydbinit.userid = 1;
                mydbinit.mysociete = mycontext.societes.FirstOrDefault();
                if (open.ShowDialog() == true)
                {
                    var path = open.FileName;
                    string extension = System.IO.Path.GetExtension(path);
                    string name = System.IO.Path.GetFileName(path);
                    if (exeltype.Contains(extension.ToUpper().ToString()) || exeltype.Contains(extension.ToLower().ToString()))
                    {
                        using (var excelEngine = new Syncfusion.XlsIO.ExcelEngine())
                        {
                            Syncfusion.XlsIO.IApplication application = excelEngine.Excel;
                            application.DefaultVersion = Syncfusion.XlsIO.ExcelVersion.Excel2013;
                            Syncfusion.XlsIO.IWorkbook workbook = application.Workbooks.Open(path, Syncfusion.XlsIO.ExcelOpenType.Automatic);
                            Syncfusion.XlsIO.IWorksheet worksheet = workbook.Worksheets[0];
                            DataTable dataTable = worksheet.ExportDataTable(worksheet.UsedRange, Syncfusion.XlsIO.ExcelExportDataTableOptions.ColumnNames);
                            string reference = "";
                            famille _famille = null;
                            sousfamille sousfamcode = null;
                            int produitcompteur = 100001;
                            List<produit> _produits = new List<produit>();
                            using (departmentContext mycontext = new departmentContext())
                            {
                                try
                                {
                                    // SaveChanges calls made on this context while the transaction
                                    // is open become permanent only at the commit after the loop.
                                    mycontext.Database.BeginTransaction();
                                    foreach (DataRow Fields in dataTable.Rows)
                                    {
                                        // Read for every row, including rows later skipped for
                                        // lacking a code in column 0.
                                        reference = Fields[1].ToString();
                                       
                                        // Three cases set the family and subfamily: column 6
                                        // present, only column 5 present, or neither. The family
                                        // and subfamily work happens even when column 0 is empty
                                        // and no product follows.
                                        if (Fields[6] != null && Fields[6].ToString() != "")
                                        {
                                            // The subfamily is matched on its full label here,
                                            // where the other routines use the short label.
                                            sousfamcode = mycontext.sousfamilles.Where(x => x.sousfamillelibelle == Fields[6].ToString()).FirstOrDefault();
                                            if (sousfamcode == null)
                                            {
                                                if (Fields[5] != null && Fields[5].ToString() != "")
                                                {
                                                    // A family missing from the database is added with
                                                    // column 5 as both full and short label.
                                                    _famille = mycontext.familles.Where(x => x.famillelibelle == Fields[5].ToString()).FirstOrDefault();
                                                    if (_famille == null)
                                                    {
                                                        var va = mycontext.familles.Add(new famille() { famillelibelle = Fields[5].ToString(), libellecourt = Fields[5].ToString() });
                                                        // The family is saved first, and its familleid is
                                                        // then read from the tracked entity to link the new
                                                        // subfamily.
                                                        mycontext.SaveChanges();
                                                        mycontext.sousfamilles.Add(new sousfamille() { familleid = va.Entity.familleid, sousfamillelibelle = Fields[6].ToString(), libellecourt = Fields[6].ToString() });
                                                        mycontext.SaveChanges();
                                                        _famille = mycontext.familles.Where(x => x.famillelibelle == Fields[5].ToString()).FirstOrDefault();
                                                        sousfamcode = mycontext.sousfamilles.Where(x => x.sousfamillelibelle == Fields[6].ToString()).FirstOrDefault();
                                                    }
                                                    else
                                                    {
                                                        // The family exists, so only a subfamily named after
                                                        // column 6 is added under it.
                                                        mycontext.sousfamilles.Add(new sousfamille() { familleid = _famille.familleid, sousfamillelibelle = Fields[6].ToString(), libellecourt = Fields[6].ToString() });
                                                        mycontext.SaveChanges();
                                                    }

                                                }
                                                else
                                                {
                                                    // The right side of ?? runs only when the lookup
                                                    // finds no family. The lookup matches on column 5's
                                                    // empty text, and the new family takes that same
                                                    // text.
                                                    var va = mycontext.familles.Where(x => x.famillelibelle == "").FirstOrDefault() ?? mycontext.familles.Add(new famille() { famillelibelle = Fields[5].ToString(), libellecourt = Fields[5].ToString() }).Entity;
                                                    mycontext.SaveChanges();
                                                    mycontext.sousfamilles.Add(new sousfamille() { familleid = va.familleid, sousfamillelibelle = Fields[6].ToString(), libellecourt = Fields[6].ToString() });
                                                    mycontext.SaveChanges();

                                                }
                                                // The subfamily is read again by label so that the
                                                // new row is picked up; if it is still missing, the
                                                // row is skipped after a message.
                                                sousfamcode = mycontext.sousfamilles.Where(x => x.sousfamillelibelle == Fields[6].ToString()).FirstOrDefault();
                                                if (sousfamcode == null)
                                                {
                                                    DXMessageBox.Show("Sous Famille " + Fields[4].ToString() + " non valide");
                                                    continue;
                                                }
                                            }
                                            // The family is always re-read from the subfamily
                                            // found, so the product's family matches its
                                            // subfamily.
                                            _famille = mycontext.familles.Where(x => x.familleid == sousfamcode.familleid).FirstOrDefault();

                                        }
                                        else if (Fields[5] != null && Fields[5].ToString() != "")
                                        {
                                            // With no subfamily column, the family label also
                                            // names its subfamily.
                                            _famille = mycontext.familles.Where(x => x.famillelibelle == Fields[5].ToString()).FirstOrDefault();
                                            if (_famille == null)
                                            {
                                                var va = mycontext.familles.Add(new famille() { famillelibelle = Fields[5].ToString(), libellecourt = Fields[5].ToString() });
                                                mycontext.SaveChanges();
                                                mycontext.sousfamilles.Add(new sousfamille() { familleid = va.Entity.familleid, sousfamillelibelle = Fields[5].ToString(), libellecourt = Fields[5].ToString() });
                                                mycontext.SaveChanges();
                                                _famille = mycontext.familles.Where(x => x.famillelibelle == Fields[5].ToString()).FirstOrDefault();
                                                sousfamcode = mycontext.sousfamilles.Where(x => x.sousfamillelibelle == Fields[5].ToString()).FirstOrDefault();
                                            }
                                            else if (!mycontext.sousfamilles.Any(x => x.sousfamillelibelle == Fields[5].ToString()))
                                            {
                                                // The family was found by the column 5 label, so the
                                                // added subfamily takes that same label.
                                                mycontext.sousfamilles.Add(new sousfamille() { familleid = _famille.familleid, sousfamillelibelle = _famille.famillelibelle, libellecourt = _famille.famillelibelle });
                                                mycontext.SaveChanges();
                                            }
                                            // The subfamily is chosen by label alone; if several
                                            // share that label, the first returned is used,
                                            // whichever family it sits under.
                                            sousfamcode = mycontext.sousfamilles.Where(x => x.sousfamillelibelle == Fields[5].ToString()).FirstOrDefault();
                                        }
                                        else
                                        {
                                            // Neither column is filled, so the family with id 101
                                            // and its first subfamily are used. If that subfamily
                                            // is missing, building the product throws and the
                                            // whole file is rolled back.
                                            _famille = mycontext.familles.Where(x => x.familleid == 101).FirstOrDefault();
                                            sousfamcode = mycontext.sousfamilles.Where(x => x.familleid == 101).FirstOrDefault();
                                        }
                                        string frslibelle = "";
                                        long? frs = null;
                                        // The supplier is matched on its name; no match leaves
                                        // fournisseurid null. frs is declared inside the loop, so
                                        // each row starts with none.
                                        if (Fields[18] != null && Fields[18].ToString() != "")
                                        {
                                            frslibelle = Fields[18].ToString();
                                            var fourni = mycontext.fournisseurs.Where(x => x.nom == frslibelle).FirstOrDefault();
                                            if (fourni != null)
                                            {
                                                frs = fourni.fournisseurid;
                                            }
                                        }

                                        int? rayonid = null;
                                        // Column 8 is matched against category labels; an unknown
                                        // value leaves categoryid null.
                                        if (Fields[8] != null && Fields[8].ToString() != "")
                                        {
                                            string rayoncode = Fields[8].ToString();
                                            var rayon = mycontext.categories.Where(x => x.categorylibelle == rayoncode).FirstOrDefault();
                                            if (rayon != null)
                                            {
                                                rayonid = rayon.categoryid;
                                            }
                                        }
                                        int? saisonid = null;
                                        // Column 7 is matched against the fourth category table in
                                        // the same way, and an unknown value leaves category4id
                                        // null.
                                        if (Fields[7] != null && Fields[7].ToString() != "")
                                        {
                                            string saisoncode = Fields[7].ToString();
                                            var saison = mycontext.categories4.Where(x => x.category4libelle == saisoncode).FirstOrDefault();
                                            if (saison != null)
                                            {
                                                saisonid = saison.category4id;
                                            }
                                        }
                                        // Only rows with a code in column 0 produce a product.
                                        if (Fields[0] != null && !string.IsNullOrEmpty(Fields[0].ToString()))
                                        {
                                            decimal phtx = 0;
                                            // Empty price cells give 0. Text that is not a number
                                            // throws, which rolls back the whole file.
                                            if (string.IsNullOrEmpty(Fields[12].ToString()))
                                            {
                                                phtx = 0;
                                            }
                                            else
                                            {
                                                phtx = Convert.ToDecimal(Fields[12]);
                                            }
                                            decimal pa = 0;
                                            if (string.IsNullOrEmpty(Fields[16].ToString()))
                                            {
                                                pa = 0;
                                            }
                                            else
                                            {
                                                pa = Convert.ToDecimal(Fields[16]);
                                            }

                                            decimal tva = 19;
                                            // An empty column 11 gives a VAT rate of 0, and that
                                            // rate is written as both the sale and the purchase
                                            // VAT.
                                            if (string.IsNullOrEmpty(Fields[11].ToString()))
                                            {
                                                tva = 0;
                                            }
                                            else
                                            {
                                                tva = Convert.ToDecimal(Fields[11]);
                                            }
                                            decimal fodec = 0;
                                            if (string.IsNullOrEmpty(Fields[13].ToString()))
                                            {
                                                fodec = 0;
                                            }
                                            else
                                            {
                                                fodec = Convert.ToDecimal(Fields[13]);
                                            }
                                            // Convert.ToDateTime parses the text with the current
                                            // culture, so a date that does not parse throws and
                                            // rolls back the whole file.
                                            DateTime _datecreation = Convert.ToDateTime(Fields[21].ToString());
                                            // Unlike importartezzi, the barcode comes from column
                                            // 20 rather than repeating the reference.
                                            _produits.Add(new produit()
                                            {
                                                produitcode = Fields[0].ToString(),
                                                datecreation = _datecreation,
                                                reference = reference,
                                                barcode2 = Fields[20].ToString(),
                                                produitlibelle = Fields[2].ToString(),
                                                sousfamilleid = sousfamcode.sousfamilleid,
                                                familleid = _famille.familleid,
                                                categoryid = rayonid,
                                                category4id = saisonid,
                                                fournisseurid = frs,
                                                uniteid = 20,
                                                taxefamilleid = 7,
                                                ismasque = false,
                                                tvavente = tva,
                                                tvaachat = tva,
                                                ttc_vente = phtx,
                                                ttc_achat = pa,
                                                fodecachat = fodec,
                                                isachat = true,
                                                isstock = true,
                                                isvente = true,
                                                typeproduitid = 1
                                            });
                                            produitcompteur += 1;
                                        }
                                    }
                                    // Saves any family and subfamily changes still pending before
                                    // the products are added.
                                    mycontext.SaveChanges();

                                    // Products are inserted only after the loop, in one call,
                                    // inside the same transaction.
                                    mycontext.produits.AddRange(_produits);
                                    mycontext.SaveChanges();

                                    // Commits every family, subfamily and product written during
                                    // this import at once.
                                    mycontext.Database.CommitTransaction();
                                }
                                catch (System.Exception ex)
                                {
                                    // Any failure in the loop or in either save lands here. The
                                    // whole file is undone, and the error is shown to the user.
                                    mycontext.Database.RollbackTransaction();
                                    DXMessageBox.Show(ex.Message);
                                }
                            }
                        }
                    }
                }

            }
            catch (System.Exception ex)
            {
                // Catches failures that happen before the transaction, such as the mydbinit
                // lookups, the dialog or opening the workbook.
                DXMessageBox.Show(ex.Message);
            }
        }
    }
}
