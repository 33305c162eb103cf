/*
 * Checks that an import setup is complete, then turns loaded spreadsheet rows into dynamic objects
 * keyed by target column names. verif_template reads the file path, table and template pickers,
 * loads the template's target columns from the database, and checks them against the
 * required-column list for the chosen table. It stores the chosen table in the shared tablename
 * field, which its switch then reads. excelindata uses state filled elsewhere: dataTable rows, the
 * colonnes header list and the grid's source-to-target mappings. It pairs colonnes entries with
 * row cells by position.
 */
using DevExpress.Utils;
using Galvalia.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Dynamic;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;
using System.Windows.Interop;
using Microsoft.Win32;
using System.Net.Http;
using DevExpress.Mvvm.DataAnnotations;
using Syncfusion.XlsIO;

using DevExpress.Xpf.Editors;
using System.Windows;
using DevExpress.Data;
using static Microsoft.EntityFrameworkCore.DbLoggerCategory;
using System.Security.Policy;
using System.Security.AccessControl;
using System.Windows.Controls;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for importxlsView.xaml
    /// </summary>
    public partial class importxlsView : Window
    {
        /// <summary>
        /// Returns true only when a file, a table and a known template are selected and the
        /// template covers every required column of that table. Each failure shows its own message
        /// and returns false, except an unrecognised table, which returns false silently. The tab
        /// parameter is not read.
        /// </summary>
        private bool verif_template(string tab )
        {
           
            try
            {
                if (txtcheminxls.EditValue == null || txtcheminxls.EditValue == "")
                {
                    DXMessageBox.Show("fichier non selectionné");
                    return false;
                }
                // The table name comes from the picker's display text and is kept in the tablename
                // field, not just in a local variable.
                tablename = txttablename.DisplayText;
                
                if (tablename == "")
                {
                    DXMessageBox.Show("table non selectionné");
                    return false;
                }
                if (Templatename.EditValue == null)
                {
                    DXMessageBox.Show("selectionner template non selectionné");

                    return false;
                };
                List<string> cibleColumn = new List<string>();
                using (var db=new departmentContext())
                {
                    
                  
                    // A template is all the detail rows whose libelle equals the selected template
                    // name, so an empty result means no such template exists.
                    var template = db.dettemplateimports.Where(x => x.libelle == Templatename.EditValue.ToString()).ToList();




                    if (template.Count>0)
                    {
                        foreach (var item in template)
                        {
                            // One target column given as an empty string rejects the whole
                            // template.
                            if (item.ciblename == "")
                            {
                                DXMessageBox.Show("colonne cible vide");
                                return false;
                            }
                            cibleColumn.Add(item.ciblename);
                         
                        }

                    }
                    else {
                        DXMessageBox.Show("Template n'existe pas");
                        return false;
                       
                    }
                }


                // The table shown (rayon and saison name the category and category4 tables) picks
                // the required columns; an unrecognised one falls to default and fails without
                // showing any message.
                switch (tablename)
                {
                    case "produit":
                      // For produit, each listed column must appear among the template targets.
                      // The VAT pair and the sale-price pair are relaxed, so either member of the
                      // pair satisfies both entries.
                      foreach(var item in listobligatoireproduit)
                        {
                                // With targets {"tvaachat", ...}, the "tvavente" entry passes
                                // because "tvaachat" is present, and the "tvaachat" entry passes
                                // too.
                                if (item=="tvavente"|| item == "tvaachat")
                                {
                                    if (!cibleColumn.Contains("tvavente") && !cibleColumn.Contains("tvaachat") )
                                    {
                                        // The second argument is the message box caption, so the
                                        // missing column's name appears as the title.
                                        DXMessageBox.Show("champ obligatoire manquants ", item);
                                        return false;
                                       
                                    }
                                }
                            else if (item == "ttc_vente" || item == "ht_vente")
                            {
                                if (!cibleColumn.Contains("ttc_vente") && !cibleColumn.Contains("ht_vente"))
                                {
                                    DXMessageBox.Show("champ obligatoire manquants ", item);
                                    return false;

                                }
                            }
                            else if (!cibleColumn.Contains(item))
                                {
                                    DXMessageBox.Show("champ obligatoire manquants ", item);
                                    return false;
                                  
                                } 
                           
                        }
                        break;

                    case "taille":
                        if (!cibleColumn.Contains("taillelibelle"))
                        {
                            DXMessageBox.Show("champ obligatoire manquants ", "taillelibelle");
                            return false;
                           
                        }
                        break;

                    case "rayon":
                        if (!cibleColumn.Contains("categorylibelle"))
                        {
                            DXMessageBox.Show("champ obligatoire manquants ","categorylibelle");
                            return false;
                            
                        }
                        break;
                    case "saison":
                        if (!cibleColumn.Contains("category4libelle"))
                        {
                            DXMessageBox.Show("champ obligatoire manquants ", "category4libelle");
                            return false;
                            
                        }
                        break;
                    case "couleur":
                        if (!cibleColumn.Contains("couleurlibelle"))
                        {
                            DXMessageBox.Show("champ obligatoire manquants ", "couleurlibelle");
                            return false;
                           
                        }
                        break;
                    case "famille":
                        // The famille, sousfamille, client and fournisseur cases differ only in
                        // which required-column list they check, and each needs an exact match.
                        foreach (var item in listobligatoirefm)
                        {
                            if (!cibleColumn.Contains(item))
                            {
                                DXMessageBox.Show("champ obligatoire manquants ", item);
                                return false;
                               
                            }
                        }
                        break;
                    case "sousfamille":
                        foreach (var item in listobligatoiresousfm)
                        {
                            if (!cibleColumn.Contains(item))
                            {
                                DXMessageBox.Show("champ obligatoire manquants ", item);
                                return false;
                            }
                        }
                        break;
                    case "client":
                        foreach (var item in listobligatoireclt)
                        {
                            if (!cibleColumn.Contains(item))
                            {
                                DXMessageBox.Show("champ obligatoire manquants ", item);
                                return false;
                              
                            }
                        }
                        break;
                    case "fournisseur":
                        foreach (var item in listobligatoirefrs)
                        {
                            if (!cibleColumn.Contains(item))
                            {
                                DXMessageBox.Show("champ obligatoire manquants ", item);
                                return false;
                                
                            }
                        }
                        break;
                    default:
                        return false;
                       

                }
                return true;
            
            }
            catch (Exception ex)
            {

                // The full exception text, including the stack trace, is shown, and validation
                // counts as failed.
                DXMessageBox.Show(ex.ToString());
                return false;
            }
          
        }
        /// <summary>
        /// Builds one dynamic object per dataTable row. Each grid mapping (sourcecolumn,
        /// ciblecolumn, defaultvalue) is applied by finding its source header in colonnes. Cell i
        /// of the row is assumed to hold the column at position i of colonnes.
        /// </summary>
        private List<dynamic> excelindata()
        {
            List<dynamic> mylist = new List<dynamic>();
            foreach (DataRow rows in dataTable.Rows)
            {
                // The grid's ItemsSource must be a List<datacolumn>, otherwise the cast throws. It
                // is read again for every row.
                List<datacolumn> collection = (List<datacolumn>)gridControl.ItemsSource;
                dynamic person = new ExpandoObject();
                foreach (datacolumn item in collection)
                {
                   
                    // Matching ignores case and stops at the first matching header. A mapping
                    // whose source header is absent adds nothing for that target. Example: with
                    // colonnes ["Nom","Prix"] and a mapping sourcecolumn "prix" to ciblecolumn
                    // "ht_vente", i reaches 1 and rows[1] is stored under "ht_vente".
                    for (int i = 0; i < colonnes.Count; i++)
                    {

                        if (item.sourcecolumn.ToLower() == colonnes[i].ToString().ToLower())
                        {
                            // An empty cell (null or DBNull) is replaced by the mapping's default
                            // value, so a default stands in for a missing spreadsheet value.
                            if (rows[i] is null || rows[i] is DBNull)
                            {
                                AddProperty(person, item.ciblecolumn, item.defaultvalue);
                                break;
                            }
                           
                            AddProperty(person, item.ciblecolumn, rows[i]);
                            break;
                        }

                    }
                }
                // Objects are added in dataTable row order, even when no mapping matched any
                // header.
                mylist.Add(person);
                
             }

            return mylist;
        }
    }
}
