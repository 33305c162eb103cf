/*
 * Provides the preview and table-selection steps of an import window. When the table changes, the
 * column names become target choices, and a default import template with ordered field mappings is
 * created in the database inside a transaction if the table has none. The template names are then
 * listed and the mapping grid is refreshed. The preview button fills gridData with one
 * ExpandoObject per row, keyed by column name. Under Model2 the rows come from a
 * semicolon-separated file whose first line holds the headers; under Model1 they come from
 * colonnes and dataTable. Both handlers branch on modelimport and share tablename and the list
 * field.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.IO;
using System.Dynamic;
using System.Data;
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Dapper;
using FastReport;
using Microsoft.EntityFrameworkCore;
using System.Text;
using System.IO.Ports;
using System.Net.Mail;
using System.Windows.Media.Converters;
using Syncfusion.XlsIO;
using System.Linq;
using DevExpress.Mvvm.Native;
using Galvalia.Model;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour importxlsView.xaml
    /// </summary>
    public partial class importxlsView : Window
    {
        /// <summary>
        /// Converts source to dest through Convert.ChangeType, so a source that is not
        /// IConvertible, or text that cannot be parsed as dest, throws instead of returning a
        /// value.
        /// </summary>
        public static object Convert2(object source, Type dest)
        {
            return Convert.ChangeType(source, dest);
        }
        /// <summary>
        /// Sets the property named nameproperty on myObject from myval, converting by the
        /// property's type name, and returns whether the object took the value. The exact name is
        /// tried first, then its all-lowercase form, so "Nom" can reach a property "nom" but "NOM"
        /// cannot reach "Nom".
        /// </summary>
        private bool setmyvalue(object myObject, string nameproperty, object myval)
        {
            try
            {
                //maintenant préparation de la ligne de code à exécuter
                bool ret = true;

                //permet d'avoir le type exact afin de ne pas avoir d'erreur
                System.Reflection.PropertyInfo prop = myObject.GetType().GetProperty(nameproperty);
                // When neither the exact nor the lowercase name matches, a message names the field
                // and false is returned before any conversion is tried.
                if (prop == null)
                {
                    System.Reflection.PropertyInfo prop2 = myObject.GetType().GetProperty(nameproperty.ToLower());
                    if (prop2 == null)
                    {
                        DXMessageBox.Show(" champ " + nameproperty + " nexiste pas"); return false;
                    }
                    else
                    {
                        prop = prop2;
                    }
                }
                // An empty value returns true and leaves the property as it was, so a blank cell
                // keeps whatever the object already holds rather than counting as a failure.
                try //Verification que la donnee n est pas vide
                {
                    if (myval.ToString() == "")
                    {

                        return true;
                    }
                }
                catch (Exception func)
                {
                    DXMessageBox.Show(func.Message);
                }
                switch (prop.PropertyType.Name)
                {
                    // A property whose type name is "etrange" receives myval unchanged, with no
                    // conversion.
                    case "etrange":
                        prop.SetValue(myObject, myval, null);
                        break;
                    case "Boolean":
                        // Only the exact text "true" sets true; "True", "1" or any other text sets
                        // false, and no text makes this case return false.
                        if (myval.ToString() == "true") prop.SetValue(myObject, true, null);
                        else prop.SetValue(myObject, false, null);
                        break;
                    case "String":
                        prop.SetValue(myObject, myval.ToString(), null);
                        break;
                    case "Long":
                        prop.SetValue(myObject, Convert.ToInt64(myval), null);

                        break;
                    case "Int32":
                        // Convert.ToInt32 on text such as "12.5" or "abc" throws, and the outer
                        // catch turns that into a false return with the property untouched.
                        prop.SetValue(myObject, Convert.ToInt32(myval), null);

                        break;
                    case "Int64":
                        prop.SetValue(myObject, Convert.ToInt64(myval), null);

                        break;
                    case "Decimal":
                        decimal currentnum;
                        bool IsNum;
                        try
                        {
                            // TryParse uses the current culture, so whether "3.5" or "3,5" is
                            // accepted depends on the machine's settings; text that fails, such as
                            // "abc", returns false and leaves the property unchanged.
                            IsNum = decimal.TryParse(myval.ToString(), out currentnum);
                        }
                        catch (Exception)
                        {

                            return false;
                        }
                        // Convert.ToDecimal also parses with the current culture, so it accepts
                        // the same text that TryParse has just approved.
                        if (IsNum) prop.SetValue(myObject, Convert.ToDecimal(myval), null);
                        else { return false; };
                        break;
                    default:
                        try
                        {
                            // Any type not listed is converted to the property's type, a
                            // nullable one to its underlying type. A conversion or assignment
                            // failure returns false.
                            Type under = Nullable.GetUnderlyingType(prop.PropertyType);
                            prop.SetValue(myObject, Convert.ChangeType(myval, under ?? prop.PropertyType), null);
                        }
                        catch (Exception)
                        { return false; }

                        break;
                }
                // Every case that reaches its break has assigned the property, so true here means
                // the object was updated.
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Fills gridData with a preview of the data to import; modelimport picks the source, and
        /// any value other than Model1 or Model2 leaves the grid as it is. Both branches switch
        /// mytab to its second tab and read tablename from the table selector before building rows.
        /// </summary>
        private void btaperçu_Click(object sender, RoutedEventArgs e)
        {
            if (modelimport == "Model2")
            {
                try
                {
                    // With no file chosen, filepath is reset and the preview stops before the tab
                    // changes.
                    if (txtcheminxls.EditValue == "")
                    {
                        DXMessageBox.Show("fichier non selectionné");
                        filepath = "";
                        return;
                    }
                    else
                    {
                        List<dynamic> gridSource = new List<dynamic>();
                        mytab.SelectedIndex = 1;
                        // The editor is set back to filepath, which is the path the file is
                        // actually read from.
                        txtcheminxls.EditValue = filepath;
                        tablename = txttablename.DisplayText;
                        Gettabetrang(tablename.ToString());
                        // Lines are split on semicolons with no handling of quotes, so a cell
                        // holding a semicolon becomes two cells and shifts every later cell of
                        // that row one header to the right.
                        StreamReader sr = new StreamReader(File.OpenRead(filepath), Encoding.Default);
                        // search_header stays 0 only until the header line has been read; any
                        // nonzero value, here 5, marks every later line as data.
                        int search_header = 0;
                        while (!sr.EndOfStream)
                        {
                            // An exception on one line is written to the console and the loop goes
                            // on to the next line, so one bad line does not stop the preview.
                            try
                            {
                                string[] lines = sr.ReadLine().Split(';');
                                Getalltab(tablename.ToString());
                              
                                    if (search_header == 0)
                                    {
                                        search_header = 5;
                                        // The header pass clears list and the grid columns,
                                        // because both may still hold an earlier preview or, after
                                        // a Model1 table change, template names.
                                        list.Clear();
                                        gridData.Columns.Clear();
                                        // Nous sommes sur la première ligne on l'utilise pour generer les colonnes
                                        foreach (var s in lines)
                                        {
                                            GridColumn gc = new GridColumn
                                            {
                                                FieldName = s.ToString(),
                                            };
                                            // A header already present in list gets no second grid
                                            // column, but list keeps every header so cells stay
                                            // matched by position.
                                            if (!list.Contains(s))
                                            {
                                                gridData.Columns.Add(gc);
                                            }
                                            list.Add(s.ToString());
                                        }
                                    }
                                    else
                                    {
                                        int i = 0;
                                        dynamic expandoObj = new ExpandoObject();
                                        foreach (var s in lines)
                                        {
                                            try
                                            {
                                                AddProperty(expandoObj, list[i], s);
                                                i++;
                                            }
                                            catch
                                            {
                                            }
                                        }

                                        // Every data line adds a row, even an empty one:
                                        // "".Split(';') yields one empty cell, so the row holds an
                                        // empty value under the first header.
                                        gridSource.Add(expandoObj);
                                    }
                                
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex.Message);
                            }

                        }
                        // The grid is bound only after the whole file has been read, with the
                        // columns built from the header line.
                        gridData.ItemsSource = gridSource;
                    }

                }
                catch (Exception ex)
                {
                    DXMessageBox.Show(ex.Message);
                } 
            }
            // Model1 reads nothing from disk. It rebuilds the preview from colonnes and dataTable
            // as they stand after Gettabetrang, and does not check txtcheminxls against filepath.
            if(modelimport=="Model1")
            {
                try
                {
                    if (txtcheminxls.EditValue == "")
                    {
                        DXMessageBox.Show("fichier non selectionné");
                        filepath = "";
                        return;
                    }

                    List<dynamic> gridSource = new List<dynamic>();
                    mytab.SelectedIndex = 1;
                    tablename = txttablename.DisplayText;
                    Gettabetrang(tablename.ToString());

                    list.Clear();
                    gridSource.Clear();
                    gridData.Columns.Clear();
                    // Every name in colonnes gets a grid column, duplicates included, and list
                    // keeps the same order so that list[col] names cell col.
                    foreach (var s in colonnes)
                    {
                        GridColumn gc = new GridColumn
                        {
                            FieldName = s.ToString(),
                        };
                        gridData.Columns.Add(gc);
                        list.Add(s.ToString());
                    }
                    int col = 0;
                    foreach (DataRow row in dataTable.Rows)
                    {
                       
                        dynamic expandoObj = new ExpandoObject();
                        col  =0;
                        // Cell col of each DataRow is taken by position for every name in
                        // colonnes, so dataTable needs at least colonnes.Count columns; with
                        // fewer, row[col] throws and the catch shows the full exception text. A
                        // DBNull cell becomes an empty string through ToString.
                        for (col = 0; col < colonnes.Count; col++)
                        {
                            AddProperty(expandoObj, list[col], row[col].ToString());
                        }
                        gridSource.Add(expandoObj);

                    }
                    gridData.ItemsSource = null;
                    gridData.ItemsSource = gridSource;
                }
                catch (Exception ex)
                {
                    DXMessageBox.Show(ex.ToString());
                }
            }
        }
        /// <summary>
        /// Adds propertyName to expando or replaces its value, so two calls with one name keep only
        /// the last value; the CSV preview relies on this when headers repeat.
        /// </summary>
        public static void AddProperty(ExpandoObject expando, string propertyName, object propertyValue)
        {
            // ExpandoObject supports IDictionary so we can extend it like this
            var expandoDict = expando as IDictionary<string, object>;
            if (expandoDict.ContainsKey(propertyName))
                expandoDict[propertyName] = propertyValue;
            else
                expandoDict.Add(propertyName, propertyValue);
        }
        public object Mycurrentitem { get; set; } = null;
        /// <summary>
        /// Runs when the chosen table changes. It clears the file path and the mapping grid, offers
        /// the table's column names as targets, makes sure the table has at least one import
        /// template, lists the templates in Templatename and shows or hides the produit-only
        /// controls. The two branches differ mainly in how the default template's fields are built.
        /// </summary>
        private void Combtable_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            if(modelimport == "Model2") 
            {
                try {
                    // A null EditValue makes ToString throw here, and the catch at the end of this
                    // branch then leaves the handler without any message.
                    tablename = txttablename.EditValue.ToString();
                    txtcheminxls.EditValue = "";
                    var coll = Getalltab(tablename.ToString());
                    Ciblecolonne.Clear();
                    // The first entry returned by Getalltab is removed before the names are
                    // offered, so Ciblecolonne and combolist both start from the second entry.
                    coll.RemoveAt(0);
                    Ciblecolonne.ItemsSource = coll;
                    combolist.Clear();
                    // combolist gets an empty entry at index 0 ahead of the column names, so it
                    // always holds one more item than coll.
                    combolist.Add("");
                    gridControl.ItemsSource = null;
                    foreach (var item in coll)
                    {
                        combolist.Add(item);
                    }

                    List<string> itemcoll = new List<string> { };
                    using (var context = new departmentContext())
                    {
                        var templateimports = context.templateimports.Where(x => x.tablename == tablename).ToList();
                        // A default template is created only when the table has none yet; a table
                        // that already has templates keeps them untouched.
                        if (templateimports.Count == 0)
                        {
                            try
                            {
                                List<string> itemsimport = new List<string>();
                                // Each known table gets a fixed field list whose source and target
                                // names are identical. Any other table, for example couleur under
                                // this branch, still gets a template header but no detail rows.
                                if (tablename == "produit")
                                {

                                    itemsimport.Add("Produitcode");
                                    itemsimport.Add("Reference");
                                    itemsimport.Add("Libelle");
                                    itemsimport.Add("Familleid");
                                    itemsimport.Add("Sousfamilleid");
                                    itemsimport.Add("Uniteid");
                                    itemsimport.Add("TVAAchat");
                                    itemsimport.Add("TVAVente");
                                    itemsimport.Add("PrixAHT");
                                    itemsimport.Add("PrixVHT");
                                    itemsimport.Add("PrixATTC");
                                    itemsimport.Add("PrixVTTC");

                                }
                                else if (tablename == "client")
                                {
                                    itemsimport.Add("anciencode");
                                    itemsimport.Add("nom");
                                    itemsimport.Add("MF");
                                    itemsimport.Add("RC");
                                    itemsimport.Add("Tel");
                                    itemsimport.Add("adressefacturation");
                                    itemsimport.Add("Fax");

                                }
                                else if (tablename == "fournisseur")
                                {
                                    itemsimport.Add("anciencode");
                                    itemsimport.Add("nom");
                                    itemsimport.Add("MF");
                                    itemsimport.Add("RC");
                                    itemsimport.Add("Tel");
                                    itemsimport.Add("adressefacturation");
                                    itemsimport.Add("Fax");

                                }
                                else if (tablename == "famille")
                                {
                                    itemsimport.Add("description");
                                    itemsimport.Add("famillelibelle");
                                    itemsimport.Add("libellecourt");
                                }
                                else if (tablename == "sousfamille")
                                {
                                    itemsimport.Add("description");
                                    itemsimport.Add("Famillelibelle");
                                    itemsimport.Add("libellecourt");
                                    itemsimport.Add("sousfamillelibelle");
                                }
                                // The header row is saved first so the database assigns
                                // templateimportid, which each detail then references. The
                                // transaction keeps header and details together, so a failure
                                // rolls both back.
                                var transaction = context.Database.BeginTransaction();
                                // templateimports.Count is 0 inside this block, so the new
                                // template is always named "Template <table> 1", for example
                                // "Template client 1".
                                var importentity = context.templateimports.Add(new templateimport { tablename = tablename, libelle = "Template " + tablename + " " + (templateimports.Count + 1).ToString() }).Entity;
                                context.SaveChanges();
                                int i = 0;
                                foreach (var item in itemsimport)
                                {
                                    dettemplateimport det = new dettemplateimport();
                                    det.templateimportid = importentity.templateimportid;
                                    det.libelle = importentity.libelle;
                                    // priorite numbers the fields from 0 in list order; for
                                    // produit, Produitcode gets 0 and PrixVTTC gets 11.
                                    det.priorite = i;
                                    i++;
                                    det.sourcename = item;
                                    det.ciblename = item;
                                    context.dettemplateimports.Add(det);
                                    // Each detail is saved as soon as it is added, but none of
                                    // them becomes permanent until the commit that follows the
                                    // loop.
                                    context.SaveChanges();
                                }
                                context.Database.CommitTransaction();
                            }
                            catch (Exception)
                            {

                                context.Database.RollbackTransaction();

                            }

                        }
                        // Templates are reloaded and ordered by templateimportid, so the oldest
                        // one, or the one just created, comes first and becomes the selected
                        // template.
                        var temletes = context.templateimports.Where(x => x.tablename == tablename).OrderBy(x => x.templateimportid).ToList();

                        itemcoll.Clear();
                        foreach (var item in temletes)
                        {
                            itemcoll.Add(item.libelle);
                        }

                        Templatename.EditValue = itemcoll.FirstOrDefault();
                        Templatename.ItemsSource = itemcoll;
                        remplirgrid();
                    }

                    // Only produit shows MAJproduit and cmbMode and resets txtchamp and
                    // txtchampmodifier to their first entries; MAJ is reset to its first entry for
                    // every table.
                    if (tablename == "produit")
                    {
                        MAJproduit.Visibility = Visibility.Visible;
                        cmbMode.Visibility = Visibility.Visible;
                        MAJ.SelectedIndex = 0;
                        txtchamp.SelectedIndex = 0;
                        txtchampmodifier.SelectedIndex = 0;

                    }
                    else
                    {
                        MAJproduit.Visibility = Visibility.Hidden;
                        cmbMode.Visibility = Visibility.Hidden;
                        MAJ.SelectedIndex = 0;
                    }
                }
                catch (Exception)
                {

                    return;
                }
            }
            // This branch has no surrounding catch, so an exception from the table selector,
            // Getalltab or the template query leaves the handler; only the creation of the default
            // template is guarded.
            if(modelimport == "Model1")
            {
                tablename = txttablename.EditValue.ToString();
                txtcheminxls.EditValue = "";
                var coll = Getalltab(tablename.ToString());
                Ciblecolonne.Clear();
                coll.RemoveAt(0);
                Ciblecolonne.ItemsSource = coll;
                combolist.Clear();
                combolist.Add("");
                gridControl.ItemsSource = null;
                foreach (var item in coll)
                {
                    combolist.Add(item);
                }
                using (var context = new departmentContext())
                {
                    var templateimports = context.templateimports.Where(x => x.tablename == tablename).ToList();
                    if (templateimports.Count == 0)
                    {
                        try
                        {
                                // Here each default field carries a source name, a caption and a
                                // target name taken from the per-table list. The details are added
                                // in memory and written by a single SaveChanges just before the
                                // commit.
                                var transaction = context.Database.BeginTransaction();
                                var importentity = context.templateimports.Add(new templateimport { tablename = tablename, libelle = "Template " + tablename + " " + (templateimports.Count + 1).ToString() }).Entity;
                                context.SaveChanges();
                                int i = 0;
                                // Supported tables are produit, client, fournisseur, couleur,
                                // taille, famille and sousfamille; each one reads its own list and
                                // numbers priorite from 0 in list order.
                                if (tablename == "produit")
                                {

                                    foreach (var item in listproduit)
                                    {
                                        dettemplateimport det = new dettemplateimport();
                                        det.templateimportid = importentity.templateimportid;
                                        det.libelle = importentity.libelle;
                                        det.priorite = i;
                                        i++;
                                        det.sourcename = item.src;
                                        det.caption = item.cap;
                                        det.ciblename = item.cib;

                                        context.dettemplateimports.Add(det);
                                    }

                                    context.SaveChanges();
                                    context.Database.CommitTransaction();
                                }
                                else if (tablename == "client")
                                {

                                    foreach (var item in listclt)
                                    {
                                        dettemplateimport det = new dettemplateimport();
                                        det.templateimportid = importentity.templateimportid;
                                        det.libelle = importentity.libelle;
                                        det.priorite = i;
                                        i++;
                                        det.sourcename = item.src;
                                        det.caption = item.cap;
                                        det.ciblename = item.cib;

                                        context.dettemplateimports.Add(det);
                                    }

                                    context.SaveChanges();
                                    context.Database.CommitTransaction();



                                }
                                else if (tablename == "fournisseur")
                                {

                                    foreach (var item in listfrs)
                                    {
                                        dettemplateimport det = new dettemplateimport();
                                        det.templateimportid = importentity.templateimportid;
                                        det.libelle = importentity.libelle;
                                        det.priorite = i;
                                        i++;
                                        det.sourcename = item.src;
                                        det.caption = item.cap;
                                        det.ciblename = item.cib;

                                        context.dettemplateimports.Add(det);
                                    }

                                    context.SaveChanges();
                                    context.Database.CommitTransaction();

                                }
                                else if (tablename == "couleur")
                                {

                                    foreach (var item in listcouleur)
                                    {
                                        dettemplateimport det = new dettemplateimport();
                                        det.templateimportid = importentity.templateimportid;
                                        det.libelle = importentity.libelle;
                                        det.priorite = i;
                                        i++;
                                        det.sourcename = item.src;
                                        det.caption = item.cap;
                                        det.ciblename = item.cib;

                                        context.dettemplateimports.Add(det);
                                    }

                                    context.SaveChanges();
                                    context.Database.CommitTransaction();

                                }
                                else if (tablename == "taille")
                                {

                                    foreach (var item in listtaille)
                                    {
                                        dettemplateimport det = new dettemplateimport();
                                        det.templateimportid = importentity.templateimportid;
                                        det.libelle = importentity.libelle;
                                        det.priorite = i;
                                        i++;
                                        det.sourcename = item.src;
                                        det.caption = item.cap;
                                        det.ciblename = item.cib;

                                        context.dettemplateimports.Add(det);
                                    }

                                    context.SaveChanges();
                                    context.Database.CommitTransaction();

                                }
                                else if (tablename == "famille")
                                {

                                    foreach (var item in listfm)
                                    {
                                        dettemplateimport det = new dettemplateimport();
                                        det.templateimportid = importentity.templateimportid;
                                        det.libelle = importentity.libelle;
                                        det.priorite = i;
                                        i++;
                                        det.sourcename = item.src;
                                        det.caption = item.cap;
                                        det.ciblename = item.cib;

                                        context.dettemplateimports.Add(det);
                                    }

                                    context.SaveChanges();
                                    context.Database.CommitTransaction();

                                }
                                else if (tablename == "sousfamille")
                                {
                                    foreach (var item in listsousfm)
                                    {
                                        dettemplateimport det = new dettemplateimport();
                                        det.templateimportid = importentity.templateimportid;
                                        det.libelle = importentity.libelle;
                                        det.priorite = i;
                                        i++;
                                        det.sourcename = item.src;
                                        det.caption = item.cap;
                                        det.ciblename = item.cib;

                                        context.dettemplateimports.Add(det);
                                    }

                                    context.SaveChanges();
                                    context.Database.CommitTransaction();

                                }
                        }
                        catch (Exception)
                        {

                            // A failure while saving rolls back the template header together with
                            // its details, so no template is left with only part of its fields.
                            context.Database.RollbackTransaction();

                        }

                    }
                    var temletes = context.templateimports.Where(x => x.tablename == tablename).OrderBy(x => x.templateimportid).ToList();

                    // The shared list field now holds template names, replacing any headers or
                    // column names a preview stored there; a later preview clears it before
                    // filling it again.
                    list.Clear();
                    foreach (var item in temletes)
                    {
                        list.Add(item.libelle);
                    }

                    // The first template by id becomes the selection. Because list is the same
                    // object on every call, ItemsSource is cleared first so that assigning list
                    // again is a real change the editor reacts to.
                    Templatename.EditValue = list.FirstOrDefault();
                    Templatename.ItemsSource = null;
                    Templatename.ItemsSource = list;
                    remplirgrid();
                }

                // The same visibility rules as in the Model2 branch apply: the produit controls
                // appear only for produit, and MAJ is always reset.
                if (tablename == "produit")
                {
                    MAJproduit.Visibility = Visibility.Visible;
                    cmbMode.Visibility = Visibility.Visible;
                    MAJ.SelectedIndex = 0;
                    txtchamp.SelectedIndex = 0;
                    txtchampmodifier.SelectedIndex = 0;

                }
                else
                {
                    MAJproduit.Visibility = Visibility.Hidden;
                    cmbMode.Visibility = Visibility.Hidden;
                    MAJ.SelectedIndex = 0;
                }
            }
        }
    }
}
