/*
 * Resolves text labels to ids in reference tables, and loads an import file for the import window.
 * itemexisteinDB takes a table key and a value and looks the value up in the matching Entity
 * Framework set, ignoring case. It returns the row's id, inserting a new row first when none
 * matches, and returns 0 for an unknown key or any error. btshowfile_Click picks a file according
 * to modelimport: "Model2" reads the first semicolon-separated line of a text file as column
 * headers and fills the header lists. "Model1" exports the first worksheet of an .xls or .xlsx
 * workbook into dataTable and colonnes. A table must be chosen in txttablename before either path
 * loads anything.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using DevExpress.Xpf.Core;
using Galvalia.Model;
using Microsoft.Win32;
using Syncfusion.XlsIO;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour importxlsView.xaml
    /// </summary>
    public partial class importxlsView : Window
    {
        /// <summary>
        /// Returns the id of the row in the table named by tablename whose label equals val,
        /// ignoring case, and creates that row when no match exists. Each case compares its own
        /// label column, for example groupelibelle for "groupe", nom for "fournisseur" and
        /// unitestockage for "unite". The method returns 1 when lib is empty, 0 for an unrecognised
        /// tablename, 0 after showing a message when anything throws, and a database id otherwise.
        /// lib is only tested for emptiness and plays no part in the lookup.
        /// </summary>
        public long itemexisteinDB(string tablename, string lib, object val)
        {
            // Every database or conversion error below, including a failed insert, ends in the
            // single catch at the bottom. Errors therefore reach the caller only as a message box
            // and a return value of 0.
            try
            {
                // An empty lib returns before any context is opened, so val is not read and
                // nothing is inserted. A null lib is not equal to "" and goes on to the lookup.
                if (lib == "")
                {
                    return 1;
                }
                // Each call opens its own context and disposes it on return. A row created by one
                // call is saved before the call ends, so the next call with the same text finds it
                // instead of inserting it again.
                using (departmentContext context = new departmentContext())
                {

                    // tablename is matched exactly, case included, so "Groupe" or "groupes" falls
                    // through to default and yields 0.
                    switch (tablename)
                    {
                        case "groupe":
                            // Both sides are lowered before the comparison, so a val of "Boissons"
                            // matches a stored "BOISSONS". If several labels differ only by case,
                            // the first row the query returns wins.
                            var groupe = context.groupes.Where(x => x.groupelibelle.ToLower() == (val.ToString().ToLower())).FirstOrDefault();
                            if (groupe != null)
                            {
                                return groupe.groupeid;
                            }
                            else
                            {
                                // With no match, a row is built with only its label set, added and
                                // saved. The generated key is read from the tracked entity only
                                // after SaveChanges, which is why the save must come first. For
                                // example, "Boissons" is absent, so it is inserted and its new
                                // groupeid is returned; a later call with "boissons" then finds
                                // it.
                                var newgroupe = new Galvalia.Model.groupe();
                                newgroupe.groupelibelle = val.ToString();
                                var modresult = context.groupes.Add(newgroupe);
                                context.SaveChanges();
                                return modresult.Entity.groupeid;

                            }

                        // Suppliers are matched on nom rather than on a libelle column, and a new
                        // supplier is saved with nothing but that name.
                        case "fournisseur":
                            var fournisseur = context.fournisseurs.Where(x => x.nom.ToLower() == (val.ToString().ToLower())).FirstOrDefault();
                            if (fournisseur != null)
                            {
                                return fournisseur.fournisseurid;
                            }
                            else
                            {
                                var newfournisseur = new Galvalia.Model.fournisseur();
                                newfournisseur.nom = val.ToString();
                                var modresult = context.fournisseurs.Add(newfournisseur);
                                context.SaveChanges();
                                return modresult.Entity.fournisseurid;

                            }
                        // Sites, promo codes, tariffs, commission modes and currencies all compare
                        // against their libelle column, and a new row fills only that column.
                        case "site":
                            var site = context.sites.Where(x => x.libelle.ToLower() == (val.ToString().ToLower())).FirstOrDefault();
                            if (site != null)
                            {
                                return site.siteid;
                            }
                            else
                            {
                                var newsite = new Galvalia.Model.site();
                                newsite.libelle = val.ToString();
                                var modresult = context.sites.Add(newsite);
                                context.SaveChanges();
                                return modresult.Entity.siteid;

                            }
                        case "codepromo":
                            var codepomo = context.codepromos.Where(x => x.libelle.ToLower() == (val.ToString().ToLower())).FirstOrDefault();
                            if (codepomo != null)
                            {
                                return codepomo.codepromoid;
                            }
                            else
                            {
                                var newcodepromo = new Galvalia.Model.codepromo();
                                newcodepromo.libelle = val.ToString();
                                var modresult = context.codepromos.Add(newcodepromo);
                                context.SaveChanges();
                                return modresult.Entity.codepromoid;

                            }
                        case "tarif":
                            var tarif = context.tarifs.Where(x => x.libelle.ToLower() == (val.ToString().ToLower())).FirstOrDefault();
                            if (tarif != null)
                            {
                                return tarif.tarifid;
                            }
                            else
                            {
                                var newtarif = new Galvalia.Model.tarif();
                                newtarif.libelle = val.ToString();
                                var modresult = context.tarifs.Add(newtarif);
                                context.SaveChanges();
                                return modresult.Entity.tarifid;

                            }

                        case "modecommission":
                            var modecommission = context.modecommissions.Where(x => x.libelle.ToLower() == (val.ToString().ToLower())).FirstOrDefault();
                            if (modecommission != null)
                            {
                                return modecommission.modecommissionid;
                            }
                            else
                            {
                                var newmodecommission = new Galvalia.Model.modecommission();
                                newmodecommission.libelle = val.ToString();
                                var modresult = context.modecommissions.Add(newmodecommission);
                                context.SaveChanges();
                                return modresult.Entity.modecommissionid;

                            }
                        // category, category2, category3 and category4 are separate sets, each
                        // with its own label column. The same text can therefore map to a
                        // different id in each of them.
                        case "category3":
                            var category3 = context.categories3.Where(x => x.category3libelle.ToLower() == (val.ToString().ToLower())).FirstOrDefault();
                            if (category3 != null)
                            {
                                return category3.category3id;
                            }
                            else
                            {
                                var newcategory3 = new Galvalia.Model.category3();
                                newcategory3.category3libelle = val.ToString();
                                var modresult = context.categories3.Add(newcategory3);
                                context.SaveChanges();
                                return modresult.Entity.category3id;

                            }
                        case "category4":
                            var category4 = context.categories4.Where(x => x.category4libelle.ToLower() == (val.ToString().ToLower())).FirstOrDefault();
                            if (category4 != null)
                            {
                                return category4.category4id;
                            }
                            else
                            {
                                var newcategory4 = new Galvalia.Model.category4();
                                newcategory4.category4libelle = val.ToString();
                                var modresult = context.categories4.Add(newcategory4);
                                context.SaveChanges();
                                return modresult.Entity.category4id;

                            }
                        case "category2":
                            var category2 = context.categories2.Where(x => x.category2libelle.ToLower() == (val.ToString().ToLower())).FirstOrDefault();
                            if (category2 != null)
                            {
                                return category2.category2id;
                            }
                            else
                            {
                                var newcategory2 = new Galvalia.Model.category2();
                                newcategory2.category2libelle = val.ToString();
                                var modresult = context.categories2.Add(newcategory2);
                                context.SaveChanges();
                                return modresult.Entity.category2id;
                            }
                        case "category":
                            var category = context.categories.Where(x => x.categorylibelle.ToLower() == (val.ToString().ToLower())).FirstOrDefault();
                            if (category != null)
                            {
                                return category.categoryid;
                            }
                            else
                            {
                                var newcategory = new Galvalia.Model.category();
                                newcategory.categorylibelle = val.ToString();
                                var modresult = context.categories.Add(newcategory);
                                context.SaveChanges();
                                return modresult.Entity.categoryid;
                            }
                        // A sousfamille is matched on sousfamillelibelle, but creating one also
                        // needs a parent famille.
                        case "sousfamille":
                            var sousfamille = context.sousfamilles.Where(x => x.sousfamillelibelle.ToLower() == (val.ToString().ToLower())).FirstOrDefault();
                            if (sousfamille != null)
                            {
                                return sousfamille.sousfamilleid;
                            }
                            else
                            {
                                // The parent famille is looked up by a description equal to the
                                // same text as the new sousfamille. When no famille has that
                                // description, parentfamille is null and reading familleid throws.
                                // The catch then shows the message and the call returns 0 with
                                // nothing inserted.
                                var parentfamille = context.familles.Where(x => x.description.ToLower() == (val.ToString().ToLower())).FirstOrDefault();
                                var newsousfamille = new Galvalia.Model.sousfamille();
                                newsousfamille.sousfamillelibelle = val.ToString();
                                // familleid links the new sousfamille to that parent. libellecourt
                                // and description receive the same text as the label.
                                newsousfamille.familleid = parentfamille.familleid;
                                newsousfamille.libellecourt = val.ToString();
                                newsousfamille.description = val.ToString();
                                var modresult = context.sousfamilles.Add(newsousfamille);
                                context.SaveChanges();
                                return modresult.Entity.sousfamilleid;
                            }
                        // Tax families match on taxefamillelibelle and are created with only that
                        // label.
                        case "taxefamille":
                            var taxefamille = context.taxefamilles.Where(x => x.taxefamillelibelle.ToLower() == (val.ToString().ToLower())).FirstOrDefault();
                            if (taxefamille != null)
                            {
                                return taxefamille.taxefamilleid;
                            }
                            else
                            {
                                var newtaxefamille = new Galvalia.Model.taxefamille();
                                newtaxefamille.taxefamillelibelle = val.ToString();
                                var modresult = context.taxefamilles.Add(newtaxefamille);
                                context.SaveChanges();
                                return modresult.Entity.taxefamilleid;
                            }
                        // A unit is matched only on unitestockage, but a new unit gets the same
                        // text in all four unit columns and in its description. A new "kg" is
                        // stored as kg for storage, purchase, production and sale.
                        case "unite":
                            var unite = context.unites.Where(x => x.unitestockage.ToLower() == (val.ToString().ToLower())).FirstOrDefault();
                            if (unite != null)
                            {
                                return unite.uniteid;
                            }
                            else
                            {
                                var newunite = new Galvalia.Model.unite();
                                newunite.unitestockage = val.ToString();
                                newunite.uniteachat = val.ToString();
                                newunite.uniteproduction = val.ToString();
                                newunite.unitevente = val.ToString();
                                newunite.description = val.ToString();
                                var modresult = context.unites.Add(newunite);
                                context.SaveChanges();
                                return modresult.Entity.uniteid;
                            }
                        case "typeproduit":
                            var typeproduit = context.typeproduits.Where(x => x.typeproduitlibelle.ToLower() == (val.ToString().ToLower())).FirstOrDefault();
                            if (typeproduit != null)
                            {
                                return typeproduit.typeproduitid;
                            }
                            else
                            {
                                var newtypeproduit = new Galvalia.Model.typeproduit();
                                newtypeproduit.typeproduitlibelle = val.ToString();
                                var modresult = context.typeproduits.Add(newtypeproduit);
                                context.SaveChanges();
                                return modresult.Entity.typeproduitid;
                            }
                        // Families match on famillelibelle, while the sousfamille case looks
                        // families up by description. A family created here sets both to the same
                        // text, so it can later act as the parent of a sousfamille with that same
                        // name.
                        case "famille":
                            var famille = context.familles.Where(x => x.famillelibelle.ToLower() == (val.ToString().ToLower())).FirstOrDefault();
                            if (famille != null)
                            {
                                return famille.familleid;
                            }
                            else
                            {
                                var newfamille = new Galvalia.Model.famille();
                                newfamille.famillelibelle = val.ToString();
                                newfamille.description = val.ToString();
                                newfamille.libellecourt = val.ToString();
                                var modresult = context.familles.Add(newfamille);
                                context.SaveChanges();
                                return modresult.Entity.familleid;
                            }
                        // The supplier and client classification cases copy the label into
                        // description as well, but compare only their label column.
                        case "fournisseurcategorie2":
                            var fournisseurcategorie2 = context.fournisseurcategorie2s.Where(x => x.libelle.ToLower() == (val.ToString().ToLower())).FirstOrDefault();
                            if (fournisseurcategorie2 != null)
                            {
                                return fournisseurcategorie2.fournisseurcategorie2id;
                            }
                            else
                            {
                                var newfournisseurcategorie2 = new Galvalia.Model.fournisseurcategorie2();
                                newfournisseurcategorie2.libelle = val.ToString();
                                newfournisseurcategorie2.description = val.ToString();
                                var fournisseurcategorie2result = context.fournisseurcategorie2s.Add(newfournisseurcategorie2);
                                context.SaveChanges();
                                return fournisseurcategorie2result.Entity.fournisseurcategorie2id;
                            }
                        case "fournisseurcategorie":
                            var fournisseurcategorie = context.fournisseurcategories.Where(x => x.libelle.ToLower() == (val.ToString().ToLower())).FirstOrDefault();
                            if (fournisseurcategorie != null)
                            {
                                return fournisseurcategorie.fournisseurcategorieid;
                            }
                            else
                            {
                                var newfournisseurcategorie = new Galvalia.Model.fournisseurcategorie();
                                newfournisseurcategorie.libelle = val.ToString();
                                newfournisseurcategorie.description = val.ToString();
                                var fournisseurcategorieresult = context.fournisseurcategories.Add(newfournisseurcategorie);
                                context.SaveChanges();
                                return fournisseurcategorieresult.Entity.fournisseurcategorieid;
                            }
                        case "fournisseurfamille":
                            var fournisseurfamille = context.fournisseurfamilles.Where(x => x.fournisseurfamillelibelle.ToLower() == (val.ToString().ToLower())).FirstOrDefault();
                            if (fournisseurfamille != null)
                            {
                                return fournisseurfamille.fournisseurfamilleid;
                            }
                            else
                            {
                                var newfournisseurfamille = new Galvalia.Model.fournisseurfamille();
                                newfournisseurfamille.fournisseurfamillelibelle = val.ToString();
                                newfournisseurfamille.description = val.ToString();
                                var fournisseurfamilleresult = context.fournisseurfamilles.Add(newfournisseurfamille);
                                context.SaveChanges();
                                return fournisseurfamilleresult.Entity.fournisseurfamilleid;
                            }
                        // Employees are matched on name, and a new employee gets only that name.
                        case "employee":
                            var employee = context.employees.Where(x => x.name.ToLower() == (val.ToString().ToLower())).FirstOrDefault();
                            if (employee != null)
                            {
                                return employee.employeeid;
                            }
                            else
                            {
                                var newemployee = new Galvalia.Model.employee();
                                newemployee.name = val.ToString();
                                var modresult = context.employees.Add(newemployee);
                                context.SaveChanges();
                                return modresult.Entity.employeeid;
                            }
                        case "devise":
                            var devise = context.devises.Where(x => x.libelle.ToLower() == (val.ToString().ToLower())).FirstOrDefault();
                            if (devise != null)
                            {
                                return devise.deviseid;
                            }
                            else
                            {
                                var newdevise = new Galvalia.Model.devise();
                                newdevise.libelle = val.ToString();
                                var modresult = context.devises.Add(newdevise);
                                context.SaveChanges();
                                return modresult.Entity.deviseid;
                            }
                        // Document modes fill description with the label on creation; only libelle
                        // is compared.
                        case "modepiece":
                            var modepiece = context.modepieces.Where(x => x.libelle.ToLower() == (val.ToString().ToLower())).FirstOrDefault();
                            if (modepiece != null)
                            {
                                return modepiece.modepieceid;
                            }
                            else
                            {
                                var newmodepiece = new Galvalia.Model.modepiece();
                                newmodepiece.libelle = val.ToString();
                                newmodepiece.description = val.ToString();
                                var modresult = context.modepieces.Add(newmodepiece);
                                context.SaveChanges();
                                return modresult.Entity.modepieceid;
                            }
                        case "clientfamille":
                            var clientfamille = context.clientfamilles.Where(x => x.libelle.ToLower() == (val.ToString().ToLower())).FirstOrDefault();
                            if (clientfamille != null)
                            {
                                return clientfamille.clientfamilleid;
                            }
                            else
                            {
                                var newclientfamille = new Galvalia.Model.clientfamille();
                                newclientfamille.libelle = val.ToString();
                                newclientfamille.description = val.ToString();
                                var clientfamilleresult = context.clientfamilles.Add(newclientfamille);
                                context.SaveChanges();
                                return clientfamilleresult.Entity.clientfamilleid;
                            }
                        case "clientcategorie2":
                            var clientcategorie2 = context.clientcategorie2s.Where(x => x.libelle.ToLower() == (val.ToString().ToLower())).FirstOrDefault();
                            if (clientcategorie2 != null)
                            {
                                return clientcategorie2.clientcategorie2id;
                            }
                            else
                            {
                                var newclientcategorie2 = new Galvalia.Model.clientcategorie2();
                                newclientcategorie2.libelle = val.ToString();
                                newclientcategorie2.description = val.ToString();
                                var clientcategorie2result = context.clientcategorie2s.Add(newclientcategorie2);
                                context.SaveChanges();
                                return clientcategorie2result.Entity.clientcategorie2id;
                            }
                        case "clientcategorie":
                            var clientcategorie = context.clientcategories.Where(x => x.libelle.ToLower() == (val.ToString().ToLower())).FirstOrDefault();
                            if (clientcategorie != null)
                            {
                                return clientcategorie.clientcategorieid;
                            }
                            else
                            {
                                var newclientcategorie = new Galvalia.Model.clientcategorie();
                                newclientcategorie.libelle = val.ToString();
                                newclientcategorie.description = val.ToString();
                                var clientcategorieresult = context.clientcategories.Add(newclientcategorie);
                                context.SaveChanges();
                                return clientcategorieresult.Entity.clientcategorieid;
                            }
                        // Any key not listed above returns 0 without querying, so 0 stands both
                        // for an unknown table and for a failure.
                        default:
                            return 0;
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception text is shown to the user and 0 is returned. If SaveChanges fails,
                // the new row is not stored, and the using block still disposes the context on the
                // way out.
                DXMessageBox.Show(ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Set by the Model1 branch of btshowfile_Click from the first worksheet's used range, with
        /// the first row as column names. It keeps its previous value when a load fails or when the
        /// Model2 branch runs.
        /// </summary>
        public DataTable dataTable { get; set; }
        /// <summary>
        /// Holds the Columns collection of the DataTable assigned to dataTable in the same load, so
        /// the two are replaced together.
        /// </summary>
        public DataColumnCollection colonnes { get; set; }

        /// <summary>
        /// Loads the import source chosen by the user. The two branches are separate if statements
        /// keyed on modelimport, so any other value makes the click do nothing. Model2 reads
        /// headers from a delimited text file, and Model1 reads a whole worksheet through
        /// Syncfusion XlsIO. Errors in either branch are reported in a message box instead of
        /// propagating.
        /// </summary>
        private void btshowfile_Click(object sender, RoutedEventArgs e)
        {
            // Model2 expects a text file whose first line holds the column headers separated by
            // semicolons.
            if (modelimport == "Model2")
            {
                try
                {
                    // The previous mapping is cleared before the dialog opens, so even a cancelled
                    // pick leaves Dataaffectationitem empty.
                    Dataaffectationitem.Clear();
                    OpenFileDialog dialog = new OpenFileDialog();
                    // When the dialog is cancelled FileName stays empty, so the path is cleared
                    // and the load ends there.
                    dialog.DefaultExt = ".";
                    dialog.ShowDialog();
                    filepath = dialog.FileName;
                    txtcheminxls.EditValue = filepath;
                    if (filepath == "") return;


                    // In this branch the table check comes after the file is chosen, so a missing
                    // table clears the path box that was just filled and stops the load.
                    if (txttablename.EditValue == null)
                    {
                        DXMessageBox.Show("table non selectionné");
                        txtcheminxls.EditValue = "";
                        return;
                    }


                    // tablename is stored and passed to Gettabetrang before the type check and
                    // before any file content is read.
                    tablename = txttablename.EditValue.ToString();
                    Gettabetrang(tablename.ToString());
                    // The table name is joined to the model namespace to load the matching type,
                    // so it has to match a class name in Galvalia.Model exactly, case included. An
                    // unknown name makes Type.GetType return null and CreateInstance throw, which
                    // ends the load with a message.
                    Activator.CreateInstance(Type.GetType("Galvalia.Model." + tablename));

                    txtcheminxls.EditValue = filepath;
                    // File.OpenRead opens the file read-only, and the reader is closed after the
                    // header line has been handled.
                    System.IO.StreamReader my_file = new System.IO.StreamReader(System.IO.File.OpenRead(filepath));

                    List<string> contenu = new List<string>();

                    // i starts at 0 and is set to 5 on the first pass, so the loop body runs at
                    // most once and only the first line is read. An empty file skips the loop and
                    // leaves every list untouched.
                    int i = 0;
                    while (!my_file.EndOfStream && i < 1)
                    {
                        i = 5;
                        string line = my_file.ReadLine();
                        // The header line is split on semicolons: "code;nom;prix" gives
                        // ["code","nom","prix"], and a trailing semicolon adds an empty last
                        // entry.
                        contenu = line.Split(';').ToList();
                        // Getalltab receives the table name after the split and before the header
                        // lists are rebuilt.
                        Getalltab(tablename.ToString());

                        // combosourcelist is rebuilt with an empty string first, so for the
                        // example it becomes ["", "code", "nom", "prix"].
                        combosourcelist.Clear();
                        combosourcelist.Add("");
                        combosourcelist.AddRange(contenu);

                        // fichieritem is replaced by exactly the headers. Allsource is appended to
                        // without being cleared, so repeated loads accumulate every header read.
                        fichieritem.Clear();
                        fichieritem.AddRange(contenu);
                        Allsource.AddRange(contenu);
                        var itemsource = (List<datacolumn>)gridControl.ItemsSource;
                    }
                    // Only the first line has been consumed; closing the reader releases the file
                    // handle.
                    my_file.Close();
                }
                catch (Exception ex)
                {
                    // The message covers an unknown table type, an unreadable file and any error
                    // raised while the lists are filled.
                    DXMessageBox.Show(ex.Message);
                }
            }
            // Model1 checks for a selected table before showing any dialog, unlike the Model2
            // branch.
            if (modelimport == "Model1")
            {
                try
                {
                    if (txttablename.EditValue == null)
                    {
                        DXMessageBox.Show("table non selectionné");
                        txtcheminxls.EditValue = "";
                        return;
                    }
                    // exeltype receives the two accepted extensions before the pick. Contains
                    // gives the same answer however many times they have been added.
                    exeltype.Add(".xls");
                    exeltype.Add(".xlsx");
                    OpenFileDialog dialog = new OpenFileDialog();
                    // ShowDialog returns true only when a file is confirmed. A cancel skips the
                    // whole load and leaves dataTable unchanged.
                    if (dialog.ShowDialog() == true)
                    {
                        string initialName = dialog.FileName;
                        string ext = System.IO.Path.GetExtension(initialName);
                        string fileName = System.IO.Path.GetFileName(initialName);
                        // ext keeps the leading dot. Testing both the upper- and lower-cased forms
                        // lets ".XLSX" and ".Xlsx" match through their lower-cased ".xlsx", while
                        // ".csv" or a missing extension fails both tests.
                        if (exeltype.Contains(ext.ToUpper()) || exeltype.Contains(ext.ToLower()))
                        {
                            // The engine is disposed at the end of the using block, after the
                            // sheet has been exported into dataTable.
                            using (ExcelEngine excelEngine = new ExcelEngine())
                            {
                                IApplication application = excelEngine.Excel;
                                // DefaultVersion applies to workbooks the engine creates, while
                                // ExcelOpenType.Automatic lets the file's own format be detected
                                // when it is opened.
                                application.DefaultVersion = ExcelVersion.Excel2016;
                                IWorkbook workbook = application.Workbooks.Open(initialName, ExcelOpenType.Automatic);
                                // Only the first worksheet is imported; any later sheets are
                                // ignored.
                                IWorksheet worksheet = workbook.Worksheets[0];
                                // UsedRange spans from the first used cell to the last, and
                                // ColumnNames turns its first row into column names. A sheet with
                                // id, nom and prix in row 1 and 20 data rows below gives 3 columns
                                // and 20 rows.
                                this.dataTable = worksheet.ExportDataTable(worksheet.UsedRange, ExcelExportDataTableOptions.ColumnNames);
                                this.colonnes = this.dataTable.Columns;

                                // The path box shows the workbook's full name only after a
                                // successful export.
                                txtcheminxls.EditValue = workbook.FullFileName;
                            }
                        }

                        // Rejected extensions get a message, and errors during opening or export
                        // are reported by the catch below.
                        if (exeltype.Contains(ext.ToUpper()) == false && exeltype.Contains(ext.ToLower()) == false)
                        {
                            // An unsupported extension only shows this message; dataTable and the
                            // path box keep their earlier values.
                            DXMessageBox.Show("Impossible de charger ce type de fichier ");
                        }

                    }
                }
                catch (Exception ex)
                {
                    // Any error from opening or exporting the workbook is shown here, and
                    // dataTable then keeps its previous value.
                    DXMessageBox.Show(ex.Message);
                }
            }
        }
    }
}
