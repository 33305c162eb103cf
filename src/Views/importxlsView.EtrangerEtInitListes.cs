/*
 * Builds lookup lists for a spreadsheet import. etranger_import collects the distinct text values
 * of each source column whose mapped target column is registered in datacolumnetranges with a
 * table name. It passes each set of values to save_list_etr along with that table name and the
 * column name. The three initlist methods each open one departmentContext and copy whole reference
 * tables into the window's all* fields. The product variant loads every list that the client and
 * supplier variants load, plus many more.
 */
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour importxlsView.xaml
    /// </summary>
    public partial class importxlsView : Window
    {
        /// <summary>
        /// Scans every row for each entry in colonnes and keeps a cell only if the grid maps its
        /// column to a target listed in datacolumnetranges with a non-empty tablename. Each column
        /// that yields values leads to one save_list_etr call. Any exception is shown in a message
        /// box and skips the remaining columns.
        /// </summary>
        private void etranger_import()
        {
            try
            {
                // Each row's ItemArray is kept in column order, so index i below reads the cell
                // of colonnes[i]. This assumes colonnes follows the DataTable column order.
                var listofdata = dataTable.Rows.Cast<DataRow>();
                List<object> lgs = new List<object>();
                foreach (DataRow it in listofdata)
                {
                    lgs.Add(it.ItemArray);
                }
                // The grid's ItemsSource must be a List<datacolumn>. Otherwise the cast throws and
                // the error ends up in the message box.
                List<datacolumn> lstcheck = (List<datacolumn>)gridControl.ItemsSource;
                // Holds the table name of the most recent matching mapping. It is only used when
                // the current column produced values, and that requires a match in the same
                // column.
                string namelist = "";
                for (int i = 0; i < colonnes.Count; i++)
                {
                    List<string> listdata = new List<string>();
                    foreach (dynamic data in lgs)
                    {
                        foreach (datacolumn item in lstcheck)
                        {
                            if (item.sourcecolumn.ToLower() == colonnes[i].ToString().ToLower())
                            {
                                // Both comparisons ignore case, so a mapping to "Ville" matches a
                                // colname of "ville".
                                var datactrange = datacolumnetranges.Find(x => x.colname.ToLower() == item.ciblecolumn.ToLower() && x.tablename != "");
                                if (datactrange != null)
                                {
                                    namelist = datactrange.tablename;
                                    try
                                    {
                                        // Converting the dynamic cell to string throws for
                                        // non-text cells, such as numbers or DBNull from empty
                                        // cells. The break then skips that row's cell for this
                                        // column.
                                        string testst = data[i];
                                    }
                                    catch (Exception)
                                    {
                                        break;
                                    }
                                    var vdata = data[i];
                                    if (vdata != null)
                                    {
                                        // Keeps each value once, in first-seen order. The check is
                                        // case-sensitive, so "Paris" and "PARIS" are both kept.
                                        if (!listdata.Contains(vdata))
                                            listdata.Add(vdata);
                                    }
                                    else
                                    {
                                        break;
                                    }
                                    // Only the first matching mapping is used for each row.
                                    break;
                                }
                            }
                        }
                    }
                    // A column with no qualifying mapping, or with only non-text cells, saves
                    // nothing.
                    if (listdata.Count > 0)
                    {
                        save_list_etr(namelist, colonnes[i].ToString(), listdata);
                    }
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }

        }
        private void initlistProduit()
        {
            try
            {
                // All lists are read through one context that is disposed at the end of the block.
                // They are snapshots taken at call time, and later database changes are not seen
                // until the method runs again.
                using (departmentContext dc = new departmentContext())
                {
                    allfournisseur = dc.fournisseurs.ToList();
                    allgroupe = dc.groupes.ToList();
                    allsite = dc.sites.ToList();
                    allcodepromo = dc.codepromos.ToList();
                    alltarif = dc.tarifs.ToList();
                    allmodecommission = dc.modecommissions.ToList();
                    allcategory3 = dc.categories3.ToList();
                    allcategory4 = dc.categories4.ToList();
                    allcategory2 = dc.categories2.ToList();
                    allcategory = dc.categories.ToList();
                    allsousfamille = dc.sousfamilles.ToList();
                    alltaxefamille = dc.taxefamilles.ToList();
                    allunite = dc.unites.ToList();
                    alltypeproduit = dc.typeproduits.ToList();
                    allfamille = dc.familles.ToList();
                    allfournisseurcategorie2 = dc.fournisseurcategorie2s.ToList();
                    allfournisseurcategorie = dc.fournisseurcategories.ToList();
                    allfournisseurfamille = dc.fournisseurfamilles.ToList();
                    allemployee = dc.employees.ToList();
                    alldevise = dc.devises.ToList();
                    allmodepiece = dc.modepieces.ToList();
                    allclientfamille = dc.clientfamilles.ToList();
                    allclientcategorie2 = dc.clientcategorie2s.ToList();
                    allclientcategorie = dc.clientcategories.ToList();
                }
            }
            catch (Exception ex)
            {
                // After a rethrow, fields assigned earlier in this call keep their new lists,
                // while the rest keep their previous values.
                throw;
            }
        }
        private void initlistclient()
        {
            try
            {
                using (departmentContext dc = new departmentContext())
                {
                    // Loads only the client-related lists, all of which initlistProduit also
                    // loads.
                    allclientfamille = dc.clientfamilles.ToList();
                    allclientcategorie2 = dc.clientcategorie2s.ToList();
                    allclientcategorie = dc.clientcategories.ToList();
                    allmodepiece = dc.modepieces.ToList();
                    allemployee = dc.employees.ToList();
                    alldevise = dc.devises.ToList();
                    alltarif = dc.tarifs.ToList();
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        private void initlistfournisseur()
        {
            try
            {
                using (departmentContext dc = new departmentContext())
                {
                    // Loads only the supplier-related lists, which initlistProduit also loads. A
                    // failure rethrows the same way.
                    allfournisseurcategorie2 = dc.fournisseurcategorie2s.ToList();
                    allfournisseurcategorie = dc.fournisseurcategories.ToList();
                    allfournisseurfamille = dc.fournisseurfamilles.ToList();
                    allmodepiece = dc.modepieces.ToList();
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }

    }
}
