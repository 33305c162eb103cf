/*
 * Manages import templates stored through departmentContext. Each template is a templateimport
 * header plus dettemplateimport detail rows that share its libelle, and priorite numbers the
 * detail rows 0..n-1 in display order. The handlers cover four actions: create a template from the
 * chosen file's columns, move a row down by swapping priorities, save the grid by deleting every
 * stored row and re-adding them in grid order, and delete a column that is not required, then
 * renumber. Each handler branches on modelimport, which the mode selector sets, and opens its own
 * context. Model2 finds rows by source column and maps targets through datacolumnetranges; Model1
 * also matches on target and takes its required columns from inittable lists.
 */
using DevExpress.Utils;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Galvalia.ViewModels;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Management;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour importxlsView.xaml
    /// </summary>
    public partial class importxlsView : Window
    {
        /// <summary>
        /// Moves the selected grid row one place later by swapping its priorite with the row
        /// holding the next number. For example, in a 5-row template a row at priority 2 takes 3
        /// and the row at 3 takes 2. This relies on priorities being contiguous from 0, which the
        /// save and delete handlers keep.
        /// </summary>
        private void MoveRowDown(object sender, RoutedEventArgs e)
        {
            if (modelimport == "Model2")
            {
                try
                {
                    // With nothing selected the handler ends before opening a context.
                    var selectedItem = gridControl.SelectedItem;
                    if (selectedItem == null)
                    {
                        return;
                    }
                    // The as cast gives null for any item that is not a datacolumn. The lookup
                    // below then throws, and the catch ends the handler.
                    datacolumn colonne = selectedItem as datacolumn;
                    using (departmentContext cnx = new departmentContext())
                    {
                        // The template is found by its libelle in Templatename and the row by its
                        // source column, since the grid may show a caption as target. If no row
                        // matches, the exception is swallowed and nothing moves.
                        var prioriteselect = cnx.dettemplateimports.Where(x => x.libelle == Templatename.EditValue.ToString() && x.sourcename == colonne.sourcecolumn).FirstOrDefault().priorite;
                        // All rows of the template are loaded only to count them for the last-row
                        // test.
                        List<dettemplateimport> col = cnx.dettemplateimports.Where(x => x.libelle == Templatename.EditValue.ToString()).ToList();
                        // With 4 rows the priorities run 0..3, so a selected priority of 3 equals
                        // 4-1 and the row is already last.
                        if (prioriteselect == col.Count() - 1)
                        {
                            return;
                        }
                        // Both rows are fetched by priority rather than by column, so the swap
                        // hits whichever rows currently hold those two numbers.
                        var col1 = cnx.dettemplateimports.Where(x => x.libelle == Templatename.EditValue.ToString() && x.priorite == prioriteselect).FirstOrDefault();
                        var col2 = cnx.dettemplateimports.Where(x => x.libelle == Templatename.EditValue.ToString() && x.priorite == prioriteselect + 1).FirstOrDefault();
                        col1.priorite = prioriteselect + 1;
                        cnx.dettemplateimports.Update(col1);
                        col2.priorite = prioriteselect;
                        cnx.dettemplateimports.Update(col2);
                        // A single SaveChanges writes both priority updates together.
                        cnx.SaveChanges();
                        // The selection is cleared before remplirgrid reloads the rows in their
                        // new order.
                        gridControl.SelectedItem = null;
                        remplirgrid();
                    }

                }
                catch (Exception)
                {
                    // Any failure ends the handler with no message. The Model1 branch's empty
                    // catch behaves the same way.
                    return;
                }
            }
            if (modelimport == "Model1")
            {
                try
                {
                    var selectedItem = gridControl.SelectedItem;
                    if (selectedItem == null)
                    {
                        return;
                    }
                    datacolumn colonne = selectedItem as datacolumn;
                    using (departmentContext cnx = new departmentContext())
                    {
                        // This works like the Model2 branch above, but looks the row up by
                        // target and source column, then swaps its priority with the next row.
                        var prioriteselect = cnx.dettemplateimports.Where(x => x.libelle == Templatename.EditValue.ToString() && x.ciblename == colonne.ciblecolumn && x.sourcename == colonne.sourcecolumn).FirstOrDefault().priorite;
                        List<dettemplateimport> col = cnx.dettemplateimports.Where(x => x.libelle == Templatename.EditValue.ToString()).ToList();
                        if (prioriteselect == col.Count() - 1)
                        {
                            return;
                        }
                        var col1 = cnx.dettemplateimports.Where(x => x.libelle == Templatename.EditValue.ToString() && x.priorite == prioriteselect).FirstOrDefault();
                        var col2 = cnx.dettemplateimports.Where(x => x.libelle == Templatename.EditValue.ToString() && x.priorite == prioriteselect + 1).FirstOrDefault();
                        col1.priorite = prioriteselect + 1;
                        cnx.dettemplateimports.Update(col1);
                        col2.priorite = prioriteselect;
                        cnx.dettemplateimports.Update(col2);
                        cnx.SaveChanges();
                        gridControl.SelectedItem = null;
                        remplirgrid();
                    }

                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Rewrites the stored rows of the selected template from the grid's contents. Old rows are
        /// deleted, then one row per grid item is added, with priorite taken from its grid
        /// position.
        /// </summary>
        private void saveemplate_Click(object sender, RoutedEventArgs e)
        {
            if (modelimport == "Model2")
            {
                try
                {
                    // Without a chosen template name, nothing is read or written.
                    if (Templatename.EditValue == null)
                    {
                        return;
                    }
                    string templatelibelle = Templatename.EditValue.ToString();

                    List<datacolumn> dtrangestemps = new List<datacolumn>();

                    // The grid's ItemsSource is used directly as a List<datacolumn>. If it is
                    // bound to anything else, the cast throws and the catch shows the exception
                    // text.
                    dtrangestemps = (List<datacolumn>)gridControl.ItemsSource;
                    using (departmentContext cnx = new departmentContext())
                    {
                        // The existing rows supply the templateimportid and libelle that every new
                        // row reuses. Ordering by priorite makes the first element the priority-0
                        // row.
                        var lastnum = cnx.dettemplateimports.Where(x => x.libelle == templatelibelle).OrderBy(x => x.priorite).ToList();

                        // For a template with no rows, FirstOrDefault returns null and this read
                        // throws. The catch then shows the exception and nothing is deleted.
                        int id = lastnum.FirstOrDefault().templateimportid;
                        string libelle = lastnum.FirstOrDefault().libelle;

                        if (lastnum != null)
                        {
                            // The old rows are removed and saved before any insert, so old and new
                            // priorities never coexist in the table.
                            cnx.dettemplateimports.RemoveRange(lastnum);
                            cnx.SaveChanges();
                        }

                        // An empty grid leaves the template with no detail rows after the deletion
                        // above.
                        if (dtrangestemps.Count != 0)
                        {
                            List<string> listcols = new List<string>();
                            int i = 0;
                            foreach (var col in dtrangestemps)
                            {
                                datacolumnetrange? rg = null;
                                if (col.ciblecolumn != null)
                                {
                                    // The target is matched to datacolumnetranges without regard
                                    // to case, and only when the grid row has a target at all.
                                    rg = datacolumnetranges.Find(x => x.colname.ToLower() == col.ciblecolumn.ToLower());
                                }
                                dettemplateimport dt = new dettemplateimport();
                                // When a match exists, the stored target is its captionname.
                                // Otherwise the grid's ciblecolumn is stored as is, including
                                // null.
                                if (rg != null)
                                {
                                    dt.sourcename = col.sourcecolumn;
                                    dt.ciblename = rg.captionname;
                                }
                                else if (rg == null)
                                {
                                    dt.sourcename = col.sourcecolumn;
                                    dt.ciblename = col.ciblecolumn;
                                }
                                dt.templateimportid = id;
                                dt.libelle = libelle;
                                // i follows grid order, so three grid rows are stored with
                                // priorities 0, 1 and 2.
                                dt.priorite = i;
                                cnx.dettemplateimports.Add(dt);
                                // Each row is saved on its own with no transaction. If a later row
                                // fails, the earlier inserts stay stored.
                                cnx.SaveChanges();
                                i++;
                            }
                        }
                    }
                    // Only the Model2 branch shows a confirmation.
                    DXMessageBox.Show("Template enregistrer");
                    remplirgrid();
                }
                catch (Exception ex)
                {
                    DXMessageBox.Show(ex.ToString());
                }
            }
            // Same delete-then-insert rewrite as Model2, but with no caption mapping and no
            // confirmation message.
            if (modelimport == "Model1")
            {
                try
                {
                    if (Templatename.EditValue == null)
                    {
                        return;
                    }
                    string templatelibelle = Templatename.EditValue.ToString();

                    List<datacolumn> dtrangestemps = new List<datacolumn>();

                    dtrangestemps = (List<datacolumn>)gridControl.ItemsSource;
                    using (departmentContext cnx = new departmentContext())
                    {
                        var lastnum = cnx.dettemplateimports.Where(x => x.libelle == templatelibelle).OrderBy(x => x.priorite).ToList();

                        // As in Model2, a template with no rows makes this read throw, and the
                        // catch shows the exception.
                        int id = lastnum.FirstOrDefault().templateimportid;
                        string libelle = lastnum.FirstOrDefault().libelle;
                        if (lastnum != null)
                        {
                            cnx.dettemplateimports.RemoveRange(lastnum);
                            cnx.SaveChanges();
                        }
                        if (dtrangestemps.Count != 0)
                        {
                            List<string> listcols = new List<string>();
                            int i = 0;
                            foreach (var col in dtrangestemps)
                            {
                                dettemplateimport dt = new dettemplateimport();
                                dt.sourcename = col.sourcecolumn;
                                dt.ciblename = col.ciblecolumn;
                                // Only this branch copies the grid's caption into the stored row.
                                dt.caption = col.caption;
                                dt.templateimportid = id;
                                dt.libelle = libelle;
                                dt.priorite = i;
                                cnx.dettemplateimports.Add(dt);
                                cnx.SaveChanges();
                                i++;
                            }
                        }
                    }
                    remplirgrid();
                }
                catch (Exception ex)
                {
                    DXMessageBox.Show(ex.ToString());
                }
            }
        }
        /// <summary>
        /// Removes the selected column from the template unless it is required for the current
        /// table, then renumbers the remaining rows so priorities stay contiguous.
        /// </summary>
        private void buttondelete1_Click(object sender, RoutedEventArgs e)
        {
            if (modelimport == "Model2")
            {
                try
                {
                    var selectedItem = gridControl.SelectedItem;
                    if (selectedItem == null)
                    {
                        return;
                    }
                    datacolumn colonne = selectedItem as datacolumn;

                    using (departmentContext cnx = new departmentContext())
                    {
                        // coloblig holds the required column names. For a tablename outside the
                        // five listed, it stays empty and any column can be removed.
                        List<string> coloblig = new List<string>();
                        if (tablename == "produit")
                        {
                            coloblig.Add("Produitcode");
                            coloblig.Add("Reference");
                            coloblig.Add("Libelle");
                            coloblig.Add("Familleid");
                            coloblig.Add("Sousfamilleid");
                            coloblig.Add("Uniteid");
                            coloblig.Add("TVAAchat");
                            coloblig.Add("TVAVente");
                            coloblig.Add("PrixAHT");
                            coloblig.Add("PrixVHT");
                            coloblig.Add("PrixATTC");
                            coloblig.Add("PrixVTTC");
                        }
                        else if (tablename == "client")
                        {
                            coloblig.Add("code");
                            coloblig.Add("nom");
                            coloblig.Add("MF");
                            coloblig.Add("RC");
                            coloblig.Add("Tel");
                            coloblig.Add("adressefacturation");
                            coloblig.Add("Fax");
                        }
                        else if (tablename == "fournisseur")
                        {
                            // fournisseur uses the same required names as client.
                            coloblig.Add("code");
                            coloblig.Add("nom");
                            coloblig.Add("MF");
                            coloblig.Add("RC");
                            coloblig.Add("Tel");
                            coloblig.Add("adressefacturation");
                            coloblig.Add("Fax");
                        }
                        else if (tablename == "famille")
                        {
                            coloblig.Add("description");
                            coloblig.Add("famillelibelle");
                            coloblig.Add("libellecourt");
                        }
                        else if (tablename == "sousfamille")
                        {
                            coloblig.Add("description");
                            coloblig.Add("Famille libelle");
                            coloblig.Add("libellecourt");
                            coloblig.Add("sousfamillelibelle");
                        }
                        // Model2 tests the selected source column against the fixed names with an
                        // exact, case-sensitive Contains. A required column is simply left in
                        // place, with no message.
                        if (!coloblig.Contains(colonne.sourcecolumn))
                        {
                            // Only the first row with that source name is removed. If none exists,
                            // nothing changes and the grid is not reloaded.
                            var col = cnx.dettemplateimports.Where(x => x.libelle == Templatename.EditValue.ToString() && x.sourcename == colonne.sourcecolumn).FirstOrDefault();
                            if (col != null)
                            {
                                cnx.Remove(col);
                                cnx.SaveChanges();

                                // Priorities are rebuilt as 0..n-1 in the previous priority
                                // order. This fills the gap left by the
                                // deleted row.
                                var cols = cnx.dettemplateimports.Where(x => x.libelle == Templatename.EditValue.ToString()).ToList().OrderBy(x => x.priorite);
                                // For example, priorities 0,1,2,3 with row 1 deleted leave 0,2,3,
                                // and the loop rewrites them as 0,1,2. Each row is saved inside
                                // the loop.
                                int j = 0;
                                foreach (var c in cols)
                                {
                                    c.priorite = j;
                                    j++;
                                    cnx.Update(c);
                                    cnx.SaveChanges();
                                }
                                remplirgrid();

                            }
                        }

                    }

                }
                catch (Exception)
                {
                    // Failures end the handler silently, as the empty catch in Model1 does.
                    return;
                }
            }
            if (modelimport == "Model1")
            {
                try
                {
                    var selectedItem = gridControl.SelectedItem;
                    if (selectedItem == null)
                    {
                        return;
                    }
                    datacolumn colonne = selectedItem as datacolumn;

                    using (departmentContext cnx = new departmentContext())
                    {
                        // In Model1 the required names come from the cib values of the table's
                        // inittable list and are compared with the target column, not the source.
                        List<string> coloblig = new List<string>();
                        if (tablename == "produit")
                        {
                            foreach (inittable laps in listproduit)
                            {
                                coloblig.Add(laps.cib);
                            }
                        }
                        else if (tablename == "client")
                        {
                            foreach (inittable laps in listclt)
                            {
                                coloblig.Add(laps.cib);
                            }
                        }
                        else if (tablename == "fournisseur")
                        {
                            foreach (inittable laps in listfrs)
                            {
                                coloblig.Add(laps.cib);
                            }
                        }
                        else if (tablename == "famille")
                        {
                            foreach (inittable laps in listfm)
                            {
                                coloblig.Add(laps.cib);
                            }
                        }
                        else if (tablename == "sousfamille")
                        {
                            foreach (inittable laps in listsousfm)
                            {
                                coloblig.Add(laps.cib);
                            }
                        }
                        if (!coloblig.Contains(colonne.ciblecolumn))
                        {
                            // The row to delete is still found by source name alone, even though
                            // the required-column test used the target.
                            var col = cnx.dettemplateimports.Where(x => x.libelle == Templatename.EditValue.ToString() && x.sourcename == colonne.sourcecolumn).FirstOrDefault();
                            if (col != null)
                            {
                                cnx.Remove(col);
                                cnx.SaveChanges();

                                var cols = cnx.dettemplateimports.Where(x => x.libelle == Templatename.EditValue.ToString()).ToList().OrderBy(x => x.priorite);
                                int j = 0;
                                foreach (var c in cols)
                                {
                                    c.priorite = j;
                                    j++;
                                    cnx.Update(c);
                                    cnx.SaveChanges();
                                }
                                // The grid reloads only after a row has actually been removed and
                                // renumbered.
                                remplirgrid();

                            }
                        }

                    }

                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Element type of listproduit, listclt, listfrs, listfm and listsousfm. In this file only
        /// cib is read, as the required target names for the Model1 delete.
        /// </summary>
        public class inittable
        {
            public string cib { get; set; }
            public string cap { get; set; }
            public string src { get; set; }
        }


        /// <summary>
        /// Holds the import mode text. "Model1" and "Model2" choose the branches in the handlers,
        /// and any other value, null included, makes them do nothing.
        /// </summary>
        public string modelimport { get; set; }

        private void modeimport_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            // Copies the selector's value as text, so it is compared by string in every handler.
            modelimport = importmodel.EditValue.ToString();
        }

        /// <summary>
        /// In Model1 only, creates a new template for the current table with one detail row per
        /// entry in colonnes. It then refreshes the template list.
        /// </summary>
        private void templateexcel_click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (modelimport == "Model1")
                {
                    // A table must be chosen first, because it scopes both the template count and
                    // the list refresh.
                    if (tablename == null)
                    {
                        DXMessageBox.Show("Selectionner table");
                        return;
                    }

                    // A null or empty file path stops the handler before any database work.
                    if (txtcheminxls.EditValue == null || txtcheminxls.EditValue.ToString() == "")
                    {
                        DXMessageBox.Show("Selectionner fichier");
                        return;
                    }
                    List<string> libel = new List<string>();
                    using (departmentContext cnx = new departmentContext())
                    {

                        // The existing templates for the table are counted to seed the new name's
                        // number.
                        var temps = cnx.templateimports.Where(x => x.tablename == tablename).ToList();
                        try
                        {
                            // The header and its detail rows are written in one transaction, so a
                            // failure leaves neither behind.
                            cnx.Database.BeginTransaction();
                            // The name is made from the count of existing templates for the table.
                            // For example, with 2 "produit" templates this gives "Template produit
                            // 3". If that name already exists, the number is raised until the
                            // name is free.
                            var result1 = cnx.templateimports.Add(new templateimport { tablename = tablename, libelle = Libelletemplatelibre(cnx, temps.Count() + 1) });
                            cnx.SaveChanges();

                            // The header is saved first so its templateimportid can be given to
                            // each detail row.
                            templateimport tempimp = result1.Entity;
                            int i = 0;
                            // Rows follow the order of colonnes, with priorities 0, 1, 2 and so
                            // on.
                            foreach (var c in colonnes)
                            {
                                dettemplateimport dt = new dettemplateimport();
                                dt.templateimportid = tempimp.templateimportid;
                                dt.libelle = tempimp.libelle;
                                dt.priorite = i;
                                i++;
                                // The source name and caption both take the column's text. The
                                // target is left as an empty string, to be set later in the grid.
                                dt.sourcename = c.ToString();
                                dt.caption = c.ToString();
                                dt.ciblename = "";
                                cnx.dettemplateimports.Add(dt);


                            }
                            // All detail rows are written by this single SaveChanges, unlike the
                            // per-row saves in the save handler.
                            cnx.SaveChanges();
                            cnx.Database.CommitTransaction();
                            // The new name is selected only after the commit succeeds.
                            Templatename.EditValue = tempimp.libelle;
                        }
                        catch (Exception)
                        {

                            // On failure the rollback also removes the header, and no message is
                            // shown.
                            cnx.Database.RollbackTransaction();
                        }
                        // The template list is rebuilt from the database whether or not the
                        // creation succeeded.
                        var temps1 = cnx.templateimports.Where(x => x.tablename == tablename).ToList();
                        libel.Clear();
                        foreach (templateimport t in temps1)
                        {
                            libel.Add(t.libelle);
                        }


                        // A new list instance is assigned, so the editor shows the refreshed
                        // names.
                        Templatename.ItemsSource = libel;
                    }
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.ToString());
            }
        }

        private void gridData_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {

        }
    }
}
