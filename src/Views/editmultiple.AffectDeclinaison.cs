/*
 * Rewrites the quantity grid of the editmultiple window. Each row of Mydata is a dynamic object
 * keyed by couleurid, couleur, couleurcode and one key per size id. Three public methods write
 * vqteremise.Value into one colour row, into one size column, or into every cell. Each one
 * rebuilds every row as a fresh ExpandoObject, swaps the new collection into Mydata, rebinds
 * griddynamique and regenerates its columns. Size columns then get a star width, a spin editor and
 * a header looked up in LookUptailles, and the colour keys are hidden except couleur.
 */
using DevExpress.Data.Utils;
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Galvalia.Services;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.Linq;
using System.Windows;
using System.Windows.Markup;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour editmultiple.xaml
    /// </summary>
    public partial class editmultiple : Window
    {
        long Myproduitid { get; set; }
        int Mytypeid { get; set; }
        long Mydetid { get; set; }
        long Mydocumentid { get; set; }
        public ObservableCollection<produit2> LookUpproduit2s { get; set; }
        /// <summary>
        /// Rows of the quantity grid. Every method below replaces this collection as a whole rather
        /// than editing its rows, so code still holding the old reference keeps the previous
        /// values.
        /// </summary>
        public ObservableCollection<dynamic> Mydata { get; set; }
        /// <summary>
        /// Searched by tailleid to turn a numeric column key into its size label for the column
        /// header.
        /// </summary>
        public ObservableCollection<taille> LookUptailles { get; set; }
        public ObservableCollection<couleur> LookUpcouleurs { get; set; }
        /// <summary>
        /// Sets every size cell of the rows whose couleurid matches colid to vqteremise.Value and
        /// copies the other rows unchanged. For example, with colid 3 and a value of 2, the row
        /// with couleurid 3 and sizes {"12": 0, "14": 5} becomes {"12": 2, "14": 2}.
        /// </summary>
        public void Affectcouleurdeclinaison(int colid)
        {
            try
            {
                // A negative quantity stops the method before any row is touched. The finally
                // block still runs, so Myqte is reset even on this early return.
                if (vqteremise.Value < 0)
                {
                    DXMessageBox.Show("Valeur non valide");
                    return;
                }
                // An empty grid leaves Mydata and the columns exactly as they were.
                if (Mydata.Count >= 1)
                {
                    ObservableCollection<dynamic> mylistnew = new ObservableCollection<dynamic>();
                    foreach (dynamic item in Mydata)
                    {
                        dynamic rr = item;
                        // A new object is built for each row instead of writing into the existing
                        // one, so the grid receives entirely new items once the collection is
                        // swapped.
                        IDictionary<string, object> expando = new ExpandoObject();

                        // Each row is an ExpandoObject, which implements IDictionary<string,
                        // object>, so its dynamic members can be listed and read by key here.
                        IDictionary<string, object> objectCaster = rr;

                        // Both sides are compared as text, so the match holds whatever numeric
                        // type couleurid is stored as. For example, a boxed long 3 and the int 3
                        // both give "3", while comparing the boxed values directly would not
                        // match.
                        if (objectCaster["couleurid"].ToString() == colid.ToString())
                        {
                            // Every key other than the three colour keys is treated as a size
                            // column and receives the new quantity.
                            var fieldNames = objectCaster.Keys.Where(x => !(x.Equals("couleurid") || x.Equals("couleur") || x.Equals("couleurcode")));
                            expando["couleurid"] = objectCaster["couleurid"];
                            expando["couleur"] = objectCaster["couleur"];
                            expando["couleurcode"] = objectCaster["couleurcode"];
                            foreach (var fieldName in fieldNames)
                                expando[fieldName] = vqteremise.Value;
                        }
                        else
                        {
                            var fieldNames = objectCaster.Keys.Where(x => !(x.Equals("couleurid") || x.Equals("couleur") || x.Equals("couleurcode")));
                            expando["couleurid"] = objectCaster["couleurid"];
                            expando["couleur"] = objectCaster["couleur"];
                            expando["couleurcode"] = objectCaster["couleurcode"];
                            foreach (var fieldName in fieldNames)
                                expando[fieldName] = objectCaster[fieldName];
                        }
                        mylistnew.Add((ExpandoObject)expando);

                    }
                    // Because the collection is replaced rather than its items, the grid has to be
                    // given the new source just below.
                    Mydata = mylistnew;
                    int idtaille = 0;
                    // When the grid is not built yet, only Mydata is updated.
                    if (griddynamique != null)
                    {
                        griddynamique.ItemsSource = Mydata;
                        var ee = griddynamique;
                        // PopulateColumns regenerates the columns from the new rows, so the width,
                        // editor and header settings that follow are applied again on every call.
                        ee.PopulateColumns();
                        foreach (GridColumn item in griddynamique.Columns)
                        {
                            if (item.FieldName != "couleurid" && item.FieldName != "couleur" && item.FieldName != "couleurcode")
                            {
                                try
                                {
                                    // Size keys are numeric. A non-numeric key throws here, and
                                    // the empty catch skips the remaining width and editor
                                    // settings for that column.
                                    idtaille = Convert.ToInt32(item.FieldName);
                                    item.Width = new GridColumnWidth(100, GridColumnUnitType.Star);
                                    item.MinWidth = 50;
                                    item.HorizontalHeaderContentAlignment = System.Windows.HorizontalAlignment.Center;
                                    // Quantities show up to three decimals without trailing zeros:
                                    // 2.5 displays as 2.5, 3 as 3, and 1.23456 as 1.235.
                                    item.EditSettings = new SpinEditSettings { DisplayFormat = "0.###", HorizontalContentAlignment = EditSettingsHorizontalAlignment.Center };
                                }
                                catch (Exception ex)
                                {
                                }

                                if (idtaille > 0)
                                {
                                    // A size id that is not found in LookUptailles leaves the
                                    // generated header in place.
                                    taille myl = LookUptailles.Where(p => p.tailleid.Equals(idtaille)).FirstOrDefault();
                                    if (myl != null)
                                    {
                                        item.Header = myl.taillelibelle;
                                    }
                                }
                            }
                            else
                            {
                                // The colour keys are never editing stops: they take no focus, are
                                // skipped by Tab and show no header text.
                                item.AllowFocus = false;
                                item.TabStop = false;
                                item.Header = "";
                                if (item.FieldName != "couleur")
                                {
                                    // Only the couleur column stays visible, serving as the row
                                    // label. couleurid and couleurcode are hidden.
                                    item.Visible = false;
                                }
                            }
                        }
                        griddynamique.RefreshData();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception raised while rebuilding is shown to the user in a plain message
                // box and does not reach the caller.
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Myqte is cleared on every exit path: success, the negative-value return, an
                // empty grid or an exception.
                Myqte = 0;
            }
        }
        /// <summary>
        /// Sets the cell under the size key tailleid to vqteremise.Value in every row and copies
        /// all other cells. For example, tailleid "14" with a value of 4 turns {"12": 1, "14": 0}
        /// into {"12": 1, "14": 4} for each colour.
        /// </summary>
        public void Affecttailledeclinaison(string tailleid)
        {
            try
            {
                if (vqteremise.Value < 0)
                {
                    DXMessageBox.Show("Valeur non valide");
                    return;
                }
                if (Mydata.Count >= 1)
                {
                    ObservableCollection<dynamic> mylistnew = new ObservableCollection<dynamic>();
                    foreach (dynamic item in Mydata)
                    {
                        dynamic rr = item;
                        IDictionary<string, object> expando = new ExpandoObject();

                        IDictionary<string, object> objectCaster = rr;

                        // Keys are matched as text against tailleid. A tailleid that matches no
                        // key leaves every row with its old values, although the rows are still
                        // rebuilt and the grid rebound.
                        var fieldNames = objectCaster.Keys.Where(x => !(x.Equals("couleurid") || x.Equals("couleur") || x.Equals("couleurcode")));
                        expando["couleurid"] = objectCaster["couleurid"];
                        expando["couleur"] = objectCaster["couleur"];
                        expando["couleurcode"] = objectCaster["couleurcode"];
                        foreach (var fieldName in fieldNames)
                            if (fieldName == tailleid.ToString())
                            {
                                expando[fieldName] = vqteremise.Value;
                            }
                            else
                            {
                                expando[fieldName] = objectCaster[fieldName];
                            }

                        mylistnew.Add((ExpandoObject)expando);

                    }
                    Mydata = mylistnew;
                    int idtaille = 0;
                    if (griddynamique != null)
                    {
                        griddynamique.ItemsSource = Mydata;
                        var ee = griddynamique;
                        ee.PopulateColumns();
                        foreach (GridColumn item in griddynamique.Columns)
                        {
                            if (item.FieldName != "couleurid" && item.FieldName != "couleur" && item.FieldName != "couleurcode")
                            {
                                try
                                {
                                    idtaille = Convert.ToInt32(item.FieldName);
                                    item.Width = new GridColumnWidth(100, GridColumnUnitType.Star);
                                    item.MinWidth = 50;
                                    // Unlike Affectcouleurdeclinaison, this method also sets
                                    // editing on explicitly for the size columns.
                                    item.AllowEditing = DevExpress.Utils.DefaultBoolean.True;
                                    item.HorizontalHeaderContentAlignment = System.Windows.HorizontalAlignment.Center;
                                    item.EditSettings = new SpinEditSettings { DisplayFormat = "0.###", HorizontalContentAlignment = EditSettingsHorizontalAlignment.Center };
                                }
                                catch (Exception ex)
                                {
                                }

                                if (idtaille > 0)
                                {
                                    taille myl = LookUptailles.Where(p => p.tailleid.Equals(idtaille)).FirstOrDefault();
                                    if (myl != null)
                                    {
                                        item.Header = myl.taillelibelle;
                                    }
                                }
                            }
                            else
                            {
                                item.AllowFocus = false;
                                item.TabStop = false;
                                item.Header = "";
                                if (item.FieldName != "couleur")
                                {
                                    item.Visible = false;
                                }
                            }
                        }
                        griddynamique.RefreshData();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                Myqte = 0;
            }
        }
        /// <summary>
        /// Fills every size cell of every row with vqteremise.Value and keeps only the colour keys
        /// from each row. For example, a value of 1 turns a grid of 3 colours by 4 sizes into
        /// twelve cells of 1.
        /// </summary>
        public void Affectdeclinaison()
        {
            try
            {
                if (vqteremise.Value < 0)
                {
                    DXMessageBox.Show("Valeur non valide");
                    return;
                }
                if (Mydata.Count >= 1)
                {
                    ObservableCollection<dynamic> mylistnew = new ObservableCollection<dynamic>();
                    foreach (dynamic item in Mydata)
                    {
                        dynamic rr = item;
                        IDictionary<string, object> expando = new ExpandoObject();

                        IDictionary<string, object> objectCaster = rr;

                        var fieldNames = objectCaster.Keys.Where(x => !(x.Equals("couleurid") || x.Equals("couleur") || x.Equals("couleurcode")));
                        expando["couleurid"] = objectCaster["couleurid"];
                        expando["couleur"] = objectCaster["couleur"];
                        expando["couleurcode"] = objectCaster["couleurcode"];
                        // No previous quantity survives: every size cell is overwritten, including
                        // cells that held a non-zero value.
                        foreach (var fieldName in fieldNames)
                            expando[fieldName] = vqteremise.Value;

                        mylistnew.Add((ExpandoObject)expando);

                    }
                    Mydata = mylistnew;
                    int idtaille = 0;
                    if (griddynamique != null)
                    {
                        // Same rebinding and column setup as in the two methods above, with
                        // editing set on as in Affecttailledeclinaison.
                        griddynamique.ItemsSource = Mydata;
                        var ee = griddynamique;
                        ee.PopulateColumns();
                        foreach (GridColumn item in griddynamique.Columns)
                        {
                            if (item.FieldName != "couleurid" && item.FieldName != "couleur" && item.FieldName != "couleurcode")
                            {
                                try
                                {
                                    idtaille = Convert.ToInt32(item.FieldName);
                                    item.Width = new GridColumnWidth(100, GridColumnUnitType.Star);
                                    item.MinWidth = 50;
                                    item.AllowEditing = DevExpress.Utils.DefaultBoolean.True;
                                    item.HorizontalHeaderContentAlignment = System.Windows.HorizontalAlignment.Center;
                                    item.EditSettings = new SpinEditSettings { DisplayFormat = "0.###", HorizontalContentAlignment = EditSettingsHorizontalAlignment.Center };
                                }
                                catch (Exception ex)
                                {
                                }

                                if (idtaille > 0)
                                {
                                    taille myl = LookUptailles.Where(p => p.tailleid.Equals(idtaille)).FirstOrDefault();
                                    if (myl != null)
                                    {
                                        item.Header = myl.taillelibelle;
                                    }
                                }
                            }
                            else
                            {
                                item.AllowFocus = false;
                                item.TabStop = false;
                                item.Header = "";
                                if (item.FieldName != "couleur")
                                {
                                    item.Visible = false;
                                }
                            }
                        }
                        griddynamique.RefreshData();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                Myqte = 0;
            }
        }
        public bool iseditcolor { get; set; }
    }
}
