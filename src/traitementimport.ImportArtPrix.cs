/*
 * Three import routines share one pattern. Each asks the user for a spreadsheet and accepts it
 * only when its extension is in the class's exeltype collection. It reads the first worksheet into
 * a DataTable whose first row supplies the column names, then walks the rows inside a single
 * transaction on one departmentContext. importartdratera and importartkousay create products: for
 * each row they first find or create the family and sub-family, saving these at once so their
 * generated ids can be used. updateprixartfullbusiness only rewrites the sale TTC price of
 * products found by code. The work is committed after the loop ends, and an exception inside it
 * rolls back every write, new families included.
 */
using DevExpress.Xpf.Core;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.Win32;
using Syncfusion.XlsIO;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;

namespace Galvalia
{
    internal partial class traitementimport
    {
        /// <summary>
        /// Creates products from columns 0, 1, 2, 7, 10, 11, 14, 18 and 37 of the first sheet.
        /// Column 37 is the reference that groups rows: once a row with a given reference has
        /// produced a product, later rows with that reference are skipped whole. Products are
        /// collected in a local list and written in one batch at the end. Families and sub-families
        /// are saved as soon as they are created so their ids exist before any product needs them.
        /// </summary>
        public void importartdratera()
        {
            try
            {
                // These entries are added on every call. Only membership matters to the check
                // below, and all three are lower-case with the leading dot that Path.GetExtension
                // keeps.
                exeltype.Add(".xls");
                exeltype.Add(".xlsx");
                exeltype.Add(".csv");
                OpenFileDialog openfileexcel = new OpenFileDialog();
                // ShowDialog returns a nullable bool. Cancelling gives false and the method ends
                // without any message.
                if (openfileexcel.ShowDialog() == true)
                {
                    string filename = openfileexcel.FileName;
                    string extension = Path.GetExtension(filename);
                    // Both case forms are tried, so .xlsx, .XLSX and .Xlsx (through ToLower) all
                    // pass. Any other extension ends the method silently, with nothing read or
                    // written.
                    if (exeltype.Contains(extension.ToUpper().ToString()) || exeltype.Contains(extension.ToLower().ToString()))
                    {
                        // The engine only lives long enough to fill the DataTable; all later work
                        // reads the DataTable, not the workbook.
                        using (ExcelEngine excelEngine = new ExcelEngine())
                        {
                            IApplication application = excelEngine.Excel;

                            // DefaultVersion concerns workbooks the engine creates. Opening with
                            // ExcelOpenType.Automatic detects the format of the chosen file.
                            application.DefaultVersion = ExcelVersion.Excel2016;
                            //Ouvrir le fichier selon le chemin (filename) du fichier si il exist;
                            IWorksheet sheet = application.Workbooks.Open(filename, ExcelOpenType.Automatic).Worksheets[0];
                            //Recuperation des cellules non vides;
                            DataTable dataSource = sheet.ExportDataTable(sheet.UsedRange, ExcelExportDataTableOptions.ColumnNames);
                            // Overwritten at the top of every row, then used both for the
                            // duplicate check and as the product's reference.
                            string reference = "";

                            // Every branch of the per-row resolution below assigns both of these
                            // before a product is built from them. The only exception is the path
                            // that skips the row with continue.
                            famille famille = null;
                            sousfamille sousfamcode = null;
                            int count = 100001;
                            // Pending products, and also the only place duplicate references are
                            // searched. A reference that already exists in the database is
                            // therefore not detected; only repeats within this file are.
                            List<produit> produits = new List<produit>();
                            // One context serves the whole import, so the family, sub-family and
                            // product writes all run in the transaction opened below.
                            using (departmentContext db = new departmentContext())
                            {
                                try
                                {
                                    // The SaveChanges calls inside the loop run within this
                                    // transaction. New families and sub-families are visible to
                                    // later queries in the loop but only become permanent at the
                                    // commit.
                                    db.Database.BeginTransaction();
                                    foreach (DataRow Fields in dataSource.Rows)
                                    {
                                        // Fields[0] Code barre
                                        // Fields[1] libellé d'article
                                        //Fields[2] date de création

                                        reference = Fields[37].ToString();
                                        // Linear search of the pending list. A repeated reference
                                        // skips the entire row, including any family or sub-family
                                        // creation for it.
                                        if (produits.Where(x => x.reference == reference).FirstOrDefault() == null)
                                        {
                                            // DataRow gives DBNull rather than null for a missing
                                            // value, and its ToString is empty. The string test is
                                            // therefore what sends blank cells on to the other
                                            // branches.
                                            if (Fields[10] != null && Fields[10].ToString() != "")
                                            {
                                                // The sub-family is matched by its label across all
                                                // families, and the first match is taken.
                                                sousfamcode = db.sousfamilles.Where(x => x.sousfamillelibelle == Fields[10].ToString()).FirstOrDefault();
                                                // Unknown sub-family: it is created under the family
                                                // named in column 14 when that column has text.
                                                // Otherwise it goes under a new family that takes
                                                // the sub-family's own label.
                                                if (sousfamcode == null)
                                                {
                                                    if (Fields[14] != null && Fields[14].ToString() != "")
                                                    {
                                                        // The family is matched by label. When one is found,
                                                        // only the new sub-family needs creating under its
                                                        // existing id.
                                                        famille = db.familles.Where(x => x.famillelibelle == Fields[14].ToString()).FirstOrDefault();
                                                        if (famille == null)
                                                        {
                                                            // Add returns an EntityEntry. After the SaveChanges
                                                            // that follows, its Entity holds the
                                                            // database-generated familleid that the new
                                                            // sub-family needs as its parent.
                                                            var famadded = db.familles.Add(new famille
                                                            {
                                                                famillelibelle = Fields[14].ToString(),
                                                                libellecourt = Fields[14].ToString(),
                                                            });
                                                            db.SaveChanges();
                                                            db.sousfamilles.Add(new sousfamille
                                                            {
                                                                familleid = famadded.Entity.familleid,
                                                                sousfamillelibelle = Fields[10].ToString(),
                                                                libellecourt = Fields[10].ToString()
                                                            });
                                                            db.SaveChanges();
                                                            // Both are read back by label. The sub-family is
                                                            // queried again after this if/else in any case.
                                                            famille = db.familles.Where(x => x.famillelibelle == Fields[14].ToString()).FirstOrDefault();
                                                            sousfamcode = db.sousfamilles.Where(x => x.sousfamillelibelle == Fields[10].ToString()).FirstOrDefault();
                                                        }
                                                        else
                                                        {
                                                            db.sousfamilles.Add(new sousfamille
                                                            {
                                                                familleid = famille.familleid,
                                                                sousfamillelibelle = Fields[10].ToString(),
                                                                libellecourt = Fields[10].ToString()
                                                            });
                                                            db.SaveChanges();
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // With no family label, the sub-family label doubles
                                                        // as the family name. Example: column 10 holds X and
                                                        // column 14 is blank, so family X is saved and then
                                                        // sub-family X is saved under it.
                                                        var famadded = db.familles.Add(new famille
                                                        {
                                                            famillelibelle = Fields[10].ToString(),
                                                            libellecourt = Fields[10].ToString()
                                                        });
                                                        db.SaveChanges();
                                                        famille = famadded.Entity;
                                                        db.sousfamilles.Add(new sousfamille
                                                        {
                                                            familleid = famadded.Entity.familleid,
                                                            sousfamillelibelle = Fields[10].ToString(),
                                                            libellecourt = Fields[10].ToString()
                                                        });
                                                        db.SaveChanges();
                                                    }
                                                    // Re-reading by label picks up whichever sub-family
                                                    // was just saved. A null result shows a message and
                                                    // moves to the next row, and no product is built for
                                                    // this one.
                                                    sousfamcode = db.sousfamilles.Where(x => x.sousfamillelibelle == Fields[10].ToString()).FirstOrDefault();
                                                    if (sousfamcode == null)
                                                    {
                                                        DXMessageBox.Show("Sous Famille " + Fields[4].ToString() + " non valide");
                                                        continue;
                                                    }
                                                }
                                                else
                                                    famille = db.familles.Where(x => x.familleid == sousfamcode.familleid).FirstOrDefault();
                                            }
                                            else if (Fields[14] != null && Fields[14].ToString() != "")
                                            {
                                                // Only a family label is given. The family is found
                                                // or created, and a sub-family with the same label
                                                // is made to exist so the product still gets a
                                                // sub-family id.
                                                famille = db.familles.Where(x => x.famillelibelle == Fields[14].ToString()).FirstOrDefault();
                                                if (famille == null)
                                                {
                                                    var famadded = db.familles.Add(new famille
                                                    {
                                                        famillelibelle = Fields[14].ToString(),
                                                        libellecourt = Fields[14].ToString()
                                                    });
                                                    db.SaveChanges();
                                                    // A brand-new family gets a sub-family carrying its
                                                    // own label from column 14.
                                                    db.sousfamilles.Add(new sousfamille
                                                    {
                                                        familleid = famadded.Entity.familleid,
                                                        sousfamillelibelle = Fields[14].ToString(),
                                                        libellecourt = Fields[14].ToString()
                                                    });
                                                    db.SaveChanges();
                                                    famille = db.familles.Where(x => x.famillelibelle == Fields[14].ToString()).FirstOrDefault();
                                                    sousfamcode = db.sousfamilles.Where(x => x.sousfamillelibelle == Fields[14].ToString()).FirstOrDefault();

                                                }
                                                else
                                                {
                                                    // The family exists, so a sub-family named after it
                                                    // is added unless one already exists under it.
                                                    if (!db.sousfamilles.Any(x => x.familleid == famille.familleid && x.sousfamillelibelle == famille.famillelibelle))
                                                    {
                                                        db.sousfamilles.Add(new sousfamille
                                                        {
                                                            familleid = famille.familleid,
                                                            sousfamillelibelle = famille.famillelibelle,
                                                            libellecourt = famille.famillelibelle
                                                        });
                                                        db.SaveChanges();
                                                    }
                                                }
                                                // Looked up by label alone over all families, so the
                                                // first sub-family with this label is the one used.
                                                sousfamcode = db.sousfamilles.Where(x => x.sousfamillelibelle == Fields[14].ToString()).FirstOrDefault();
                                            }
                                            else
                                            {
                                                // Neither label is given, so fixed family id 101 and
                                                // the first sub-family whose familleid is 101 are
                                                // used. Both must exist. Otherwise the product
                                                // initializer below dereferences null, and the whole
                                                // import is rolled back.
                                                famille = db.familles.Where(x => x.familleid == 101).FirstOrDefault();
                                                sousfamcode = db.sousfamilles.Where(x => x.familleid == 101).FirstOrDefault();
                                            }

                                            string frslibelle = "";
                                            if (Fields[3] != null && Fields[3].ToString() != "")
                                            {
                                                frslibelle = Fields[3].ToString();
                                                fournisseur frs = db.fournisseurs.Where(x => x.nom == frslibelle).FirstOrDefault();
                                                if (frs != null)
                                                    _ = frs.fournisseurid;
                                            }
                                            // The column 11 text is mapped to a fixed category id.
                                            // Example: "02" gives 33, while "2", a blank or any
                                            // other text leaves categoryid null.
                                            int? categoryid = null;
                                            if (Fields[11] != null && Fields[11].ToString() != "")
                                            {
                                                switch (Fields[11].ToString())
                                                {
                                                    case "01":
                                                        categoryid = 32;
                                                        break;
                                                    case "02":
                                                        categoryid = 33;
                                                        break;
                                                    case "03":
                                                        categoryid = 34;
                                                        break;
                                                }
                                            }
                                            // The column 18 text is mapped the same way: "01" and
                                            // "02" both give 2, "03" gives 9, and anything else
                                            // leaves category4id null.
                                            int? category4id = null;
                                            if (Fields[18] != null && Fields[18].ToString() != "")
                                            {
                                                switch (Fields[18].ToString())
                                                {
                                                    case "01":
                                                        category4id = 2;
                                                        break;
                                                    case "02":
                                                        category4id = 2;
                                                        break;
                                                    case "03":
                                                        category4id = 9;
                                                        break;
                                                }
                                            }
                                            // Only rows with a code in column 0 produce a product.
                                            // Families or sub-families already created above for a
                                            // codeless row stay in the transaction.
                                            if (Fields[0] != null && !string.IsNullOrEmpty(Fields[0].ToString()))
                                            {
                                                // A blank column 7 gives 0. Otherwise
                                                // Convert.ToDecimal runs on the cell, and
                                                // non-numeric text throws, which rolls back the
                                                // whole import.
                                                decimal ttc_vente = 0;
                                                if (string.IsNullOrEmpty(Fields[7].ToString()))
                                                    ttc_vente = 0;
                                                else
                                                    ttc_vente = Convert.ToDecimal(Fields[7]);
                                                // The purchase TTC is also read from column 7, with
                                                // the same blank-means-zero rule.
                                                decimal ttc_achat = 0;
                                                if (string.IsNullOrEmpty(Fields[7].ToString()))
                                                    ttc_achat = 0;
                                                else
                                                    ttc_achat = Convert.ToDecimal(Fields[7]);

                                                // The initial 19 is replaced on both branches. A
                                                // blank column 18 gives a rate of 0; otherwise the
                                                // cell's numeric value is used for both sale and
                                                // purchase VAT.
                                                decimal tva = 19;
                                                if (string.IsNullOrEmpty(Fields[18].ToString()))
                                                    tva = 0;
                                                else
                                                    tva = Convert.ToDecimal(Fields[18]);
                                                // Convert.ToDateTime parses with the current
                                                // culture. An empty or unparsable column 2 throws,
                                                // so a missing creation date aborts and rolls back
                                                // the import.
                                                DateTime creationdate = Convert.ToDateTime(Fields[2].ToString());
                                                // produitcode and barcode2 both take column 0.
                                                // uniteid, taxefamilleid and typeproduitid are fixed
                                                // ids, and the product is marked as bought, stocked,
                                                // sold and not hidden. It only enters the pending
                                                // list here, so nothing reaches the database until
                                                // AddRange.
                                                produits.Add(new produit()
                                                {
                                                    produitcode = Fields[0].ToString(),
                                                    datecreation = creationdate,
                                                    reference = reference,
                                                    barcode2 = Fields[0].ToString(),
                                                    produitlibelle = Fields[1].ToString(),
                                                    sousfamilleid = sousfamcode.sousfamilleid,
                                                    familleid = famille.familleid,
                                                    categoryid = categoryid,
                                                    category4id = category4id,
                                                    uniteid = 20,
                                                    taxefamilleid = 7,
                                                    ismasque = false,
                                                    tvavente = tva,
                                                    tvaachat = tva,
                                                    ttc_vente = ttc_vente,
                                                    ttc_achat = ttc_achat,
                                                    isachat = true,
                                                    isstock = true,
                                                    isvente = true,
                                                    typeproduitid = 1
                                                });
                                                count++;
                                            }
                                        }
                                    }

                                    // Flushes anything the context still tracks before the
                                    // products are added.
                                    db.SaveChanges();

                                    // All pending products go to the context together and are
                                    // inserted by the following SaveChanges, still inside the
                                    // transaction.
                                    db.produits.AddRange(produits);
                                    db.SaveChanges();

                                    // Reached only when every row and both saves have succeeded.
                                    db.Database.CommitTransaction();
                                }
                                catch (Exception ex)
                                {
                                    // Rolling back also undoes the families and sub-families saved
                                    // inside the loop, so a failed import adds none of them.
                                    db.Database.RollbackTransaction();
                                    DXMessageBox.Show("Import annulé : " + ex.Message);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the transaction: showing the dialog, opening or reading
                // the workbook, creating the context, or an exception raised while rolling back.
                DXMessageBox.Show("Erreur d'import : " + ex.Message);
            }
        }

        /// <summary>
        /// Creates one product per row that has a code in column 0. Column 1 is the reference and
        /// second barcode, column 2 the label, column 3 the family and column 4 the sub-family. The
        /// purchase TTC is derived from columns 5, 6 and 8. Unlike importartdratera, there is no
        /// duplicate check on the reference. Products are also added to the context row by row
        /// rather than collected first.
        /// </summary>
        public void importartkousay()
        {
            try
            {
                // Same extension entries as in importartdratera, added again on each call.
                exeltype.Add(".xls");
                exeltype.Add(".xlsx");
                exeltype.Add(".csv");
                OpenFileDialog openfileexcel = new OpenFileDialog();
                if (openfileexcel.ShowDialog() == true)
                {
                    string filename = openfileexcel.FileName;
                    string extension = Path.GetExtension(filename);
                    // Both case forms are tried, and an unlisted extension ends the method with no
                    // message.
                    if (exeltype.Contains(extension.ToUpper().ToString()) || exeltype.Contains(extension.ToLower().ToString()))
                    {
                        using (ExcelEngine excelEngine = new ExcelEngine())
                        {
                            IApplication application = excelEngine.Excel;

                            application.DefaultVersion = ExcelVersion.Excel2016;
                            //Ouvrir le fichier selon le chemin (filename) du fichier si il exist;
                            IWorksheet sheet = application.Workbooks.Open(filename, ExcelOpenType.Automatic).Worksheets[0];
                            //Recuperation des cellules non vides;
                            DataTable dataSource = sheet.ExportDataTable(sheet.UsedRange, ExcelExportDataTableOptions.ColumnNames);

                            famille famille = null;
                            sousfamille sousfamcode = null;
                            // Assigned for each row with a code before use; rows without a code
                            // never touch them.
                            decimal prixhtachat, prixttc;
                            int count = 100001;
                            using (departmentContext db = new departmentContext())
                            {
                                try
                                {
                                    // Products added to the context in the loop are also written
                                    // by any SaveChanges made while creating a family for a later
                                    // row. All of these writes stay inside this transaction until
                                    // the commit.
                                    db.Database.BeginTransaction();
                                    foreach (DataRow Fields in dataSource.Rows)
                                    {
                                        //Fields[0] code article
                                        //Fields[1] ref
                                        //field[2]  designation
                                        //field[3] famille
                                        //field[4] sousfamille
                                        //field[8] taxe
                                        if (Fields[4] != null && Fields[4].ToString() != "")
                                        {
                                            // The sub-family label in column 4 is matched across
                                            // all families, and the first match wins.
                                            sousfamcode = db.sousfamilles.Where(x => x.sousfamillelibelle == Fields[4].ToString()).FirstOrDefault();
                                            // Same creation rules as importartdratera, with
                                            // columns 4 and 3 in place of 10 and 14. The new
                                            // sub-family goes under the column 3 family, which is
                                            // created if needed, or else under a new family named
                                            // after the sub-family.
                                            if (sousfamcode == null)
                                            {
                                                if (Fields[3] != null && Fields[3].ToString() != "")
                                                {
                                                    famille = db.familles.Where(x => x.famillelibelle == Fields[3].ToString()).FirstOrDefault();
                                                    if (famille == null)
                                                    {
                                                        // Saved at once so famadded.Entity carries the
                                                        // generated familleid for the sub-family added next.
                                                        var famadded = db.familles.Add(new famille
                                                        {
                                                            famillelibelle = Fields[3].ToString(),
                                                            libellecourt = Fields[3].ToString(),
                                                        });
                                                        db.SaveChanges();
                                                        db.sousfamilles.Add(new sousfamille
                                                        {
                                                            familleid = famadded.Entity.familleid,
                                                            sousfamillelibelle = Fields[4].ToString(),
                                                            libellecourt = Fields[4].ToString()
                                                        });
                                                        db.SaveChanges();
                                                        famille = db.familles.Where(x => x.famillelibelle == Fields[3].ToString()).FirstOrDefault();
                                                        sousfamcode = db.sousfamilles.Where(x => x.sousfamillelibelle == Fields[4].ToString()).FirstOrDefault();
                                                    }
                                                    else
                                                    {
                                                        // The family already exists, so only the sub-family
                                                        // is added under its id.
                                                        db.sousfamilles.Add(new sousfamille
                                                        {
                                                            familleid = famille.familleid,
                                                            sousfamillelibelle = Fields[4].ToString(),
                                                            libellecourt = Fields[4].ToString()
                                                        });
                                                        db.SaveChanges();
                                                    }
                                                }
                                                else
                                                {
                                                    // Example: column 4 holds A and column 3 is blank,
                                                    // so family A is created and then sub-family A under
                                                    // it.
                                                    var famadded = db.familles.Add(new famille
                                                    {
                                                        famillelibelle = Fields[4].ToString(),
                                                        libellecourt = Fields[4].ToString()
                                                    });
                                                    db.SaveChanges();
                                                    famille = famadded.Entity;
                                                    db.sousfamilles.Add(new sousfamille
                                                    {
                                                        familleid = famadded.Entity.familleid,
                                                        sousfamillelibelle = Fields[4].ToString(),
                                                        libellecourt = Fields[4].ToString()
                                                    });
                                                    db.SaveChanges();
                                                }
                                                // The sub-family is re-read by label after creation.
                                                // A null result shows a message and skips the row.
                                                sousfamcode = db.sousfamilles.Where(x => x.sousfamillelibelle == Fields[4].ToString()).FirstOrDefault();
                                                if (sousfamcode == null)
                                                {
                                                    DXMessageBox.Show("Sous Famille " + Fields[4].ToString() + " non valide");
                                                    continue;
                                                }
                                            }
                                            else
                                                famille = db.familles.Where(x => x.familleid == sousfamcode.familleid).FirstOrDefault();
                                        }
                                        else if (Fields[3] != null && Fields[3].ToString() != "")
                                        {
                                            // Only a family label is given. The family is found or
                                            // created, and a sub-family with the same label is
                                            // guaranteed under it.
                                            famille = db.familles.Where(x => x.famillelibelle == Fields[3].ToString()).FirstOrDefault();
                                            if (famille == null)
                                            {
                                                var famadded = db.familles.Add(new famille
                                                {
                                                    famillelibelle = Fields[3].ToString(),
                                                    libellecourt = Fields[3].ToString()
                                                });
                                                db.SaveChanges();
                                                db.sousfamilles.Add(new sousfamille
                                                {
                                                    familleid = famadded.Entity.familleid,
                                                    sousfamillelibelle = Fields[3].ToString(),
                                                    libellecourt = Fields[3].ToString()
                                                });
                                                db.SaveChanges();
                                                famille = db.familles.Where(x => x.famillelibelle == Fields[3].ToString()).FirstOrDefault();
                                                sousfamcode = db.sousfamilles.Where(x => x.sousfamillelibelle == Fields[3].ToString()).FirstOrDefault();

                                            }
                                            else
                                            {
                                                // The same-named sub-family is created only when
                                                // this family does not already have one.
                                                if (!db.sousfamilles.Any(x => x.familleid == famille.familleid && x.sousfamillelibelle == famille.famillelibelle))
                                                {
                                                    db.sousfamilles.Add(new sousfamille
                                                    {
                                                        familleid = famille.familleid,
                                                        sousfamillelibelle = famille.famillelibelle,
                                                        libellecourt = famille.famillelibelle
                                                    });
                                                    db.SaveChanges();
                                                }
                                            }
                                            // Taken by label alone, so the first sub-family with
                                            // this label across all families is used.
                                            sousfamcode = db.sousfamilles.Where(x => x.sousfamillelibelle == Fields[3].ToString()).FirstOrDefault();
                                        }
                                        else
                                        {
                                            // Fallback family id 166 and its first sub-family.
                                            // Both must exist, or building the product below
                                            // throws and the whole import is rolled back.
                                            famille = db.familles.Where(x => x.familleid == 166).FirstOrDefault();
                                            sousfamcode = db.sousfamilles.Where(x => x.familleid == 166).FirstOrDefault();
                                        }

                                        // Rows without a code add no product, though any family
                                        // changes made above for them remain in the transaction.
                                        if (Fields[0] != null && !string.IsNullOrEmpty(Fields[0].ToString()))
                                        {
                                            // Blank cells in columns 5 to 8 count as 0.
                                            // Non-numeric text makes Convert.ToDecimal throw and
                                            // rolls back the import.
                                            if (string.IsNullOrEmpty(Fields[5].ToString()))
                                                prixhtachat = 0;
                                            else
                                                prixhtachat = Convert.ToDecimal(Fields[5]);

                                            decimal remise = 0;
                                            if (string.IsNullOrEmpty(Fields[6].ToString()))
                                                remise = 0;
                                            else
                                                remise = Convert.ToDecimal(Fields[6]);

                                            decimal htprice = 0;
                                            if (string.IsNullOrEmpty(Fields[7].ToString()))
                                                htprice = 0;
                                            else
                                                htprice = Convert.ToDecimal(Fields[7]);

                                            decimal tva = 0;
                                            if (string.IsNullOrEmpty(Fields[8].ToString()))
                                                tva = 0;
                                            else
                                                tva = Convert.ToDecimal(Fields[8]);

                                            // Purchase TTC is the HT price minus the discount
                                            // percent, plus the VAT percent. Example: HT 100,
                                            // remise 10 and tva 19 give 100 × 0.90 × 1.19 =
                                            // 107.10. Everything is decimal, so 10/100 is exactly
                                            // 0.1.
                                            prixttc = prixhtachat * (1 - remise / 100) * (1 + tva / 100);
                                            // ht_vente is taken from column 7 as given, and no
                                            // sale TTC is computed. The entity is tracked from
                                            // here on and inserted by the next SaveChanges,
                                            // whether that is a family save or the final one.
                                            db.produits.Add(new produit()
                                            {
                                                produitcode = Fields[0].ToString(),
                                                reference = Fields[1].ToString(),
                                                barcode2 = Fields[1].ToString(),
                                                produitlibelle = Fields[2].ToString(),
                                                sousfamilleid = sousfamcode.sousfamilleid,
                                                familleid = famille.familleid,
                                                uniteid = 20,
                                                taxefamilleid = 7,
                                                ismasque = false,
                                                tvavente = tva,
                                                tvaachat = tva,
                                                ht_achat = prixhtachat,
                                                ttc_achat = prixttc,
                                                remise_achat = remise,
                                                ht_vente = htprice,
                                                isachat = true,
                                                isstock = true,
                                                isvente = true,
                                                typeproduitid = 1
                                            });
                                            count++;
                                        }

                                    }
                                    // Inserts the products that no earlier family save has already
                                    // written.
                                    db.SaveChanges();

                                    // Reached only when every row has been processed without an
                                    // exception.
                                    db.Database.CommitTransaction();
                                }
                                catch (Exception ex)
                                {
                                    // Undoes every product, family and sub-family written during
                                    // this import.
                                    db.Database.RollbackTransaction();
                                    DXMessageBox.Show("Import annulé : " + ex.Message);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the transaction, such as reading the workbook or
                // creating the context.
                DXMessageBox.Show("Erreur d'import : " + ex.Message);
            }
        }

        /// <summary>
        /// Updates the sale TTC of existing products. Each row's column 0 is matched against
        /// produitcode, and the column whose header is VenTTC supplies the new price. Rows whose
        /// code matches no product are ignored, and no product is created.
        /// </summary>
        public void updateprixartfullbusiness()
        {
            try
            {
                // Same extension entries as the other routines, added on every call.
                exeltype.Add(".xls");
                exeltype.Add(".xlsx");
                exeltype.Add(".csv");
                OpenFileDialog openfileexcel = new OpenFileDialog();
                if (openfileexcel.ShowDialog() == true)
                {
                    string filename = openfileexcel.FileName;
                    string extension = Path.GetExtension(filename);
                    // An extension outside the list ends the method without any message.
                    if (exeltype.Contains(extension.ToUpper().ToString()) || exeltype.Contains(extension.ToLower().ToString()))
                    {
                        using (ExcelEngine excelEngine = new ExcelEngine())
                        {
                            IApplication application = excelEngine.Excel;

                            application.DefaultVersion = ExcelVersion.Excel2016;
                            //Ouvrir le fichier selon le chemin (filename) du fichier si il exist;
                            IWorksheet sheet = application.Workbooks.Open(filename, ExcelOpenType.Automatic).Worksheets[0];
                            //Recuperation des cellules non vides;
                            DataTable dataSource = sheet.ExportDataTable(sheet.UsedRange, ExcelExportDataTableOptions.ColumnNames);

                            decimal PrixVenTTC;
                            // Incremented for each row with a code and not read afterwards.
                            int count = 100001;
                            using (departmentContext db = new departmentContext())
                            {
                                try
                                {
                                    // All updates are sent by the single SaveChanges after the
                                    // loop and committed together.
                                    db.Database.BeginTransaction();
                                    foreach (DataRow Fields in dataSource.Rows)
                                    {
                                        //Fields[0] Code barre

                                        if (Fields[0] != null && !string.IsNullOrEmpty(Fields[0].ToString()))
                                        {
                                            // The first product with this code is taken. If
                                            // several products share the code, only that one is
                                            // updated.
                                            produit prod = db.produits.Where(x => x.produitcode == Fields[0].ToString()).FirstOrDefault();
                                            if (prod != null)
                                            {
                                                // The column is found by header text. If the sheet
                                                // has no VenTTC header, the DataRow indexer throws,
                                                // the catch below rolls back, and nothing is
                                                // updated. A blank cell sets the price to 0: a
                                                // product at 12.50 with a cell of 13 ends at 13, and
                                                // with a blank cell ends at 0.
                                                if (string.IsNullOrEmpty(Fields["VenTTC"].ToString()))
                                                    PrixVenTTC = 0;
                                                else
                                                    PrixVenTTC = Convert.ToDecimal(Fields["VenTTC"]);

                                                // The comparison only skips the assignment. The
                                                // following lines mark the entity as modified either
                                                // way.
                                                if (PrixVenTTC != prod.ttc_vente)
                                                    prod.ttc_vente = PrixVenTTC;
                                                db.produits.Attach(prod);
                                                // Setting the state to Modified flags every property
                                                // as changed. SaveChanges therefore writes an update
                                                // for this product even when the price is unchanged.
                                                db.Entry(prod).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                            }
                                            count++;
                                        }
                                    }
                                    // One save sends the updates for all matched rows inside the
                                    // transaction.
                                    db.SaveChanges();

                                    db.Database.CommitTransaction();
                                }
                                catch (Exception ex)
                                {
                                    // Rolls back every price update from this run, so either all
                                    // rows are applied or none is.
                                    db.Database.RollbackTransaction();
                                    DXMessageBox.Show("Mise à jour annulée : " + ex.Message);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches errors outside the transaction, such as the dialog, an unreadable
                // workbook or creating the context.
                DXMessageBox.Show("Erreur d'import : " + ex.Message);
            }
        }
    }
}
