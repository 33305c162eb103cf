using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Core.Native;
using System.Windows.Controls.Primitives;
using Galvalia.Model;
using System.ComponentModel.DataAnnotations;

namespace Galvalia.Views.Journal
{
    /// <summary>
    /// Logique d'interaction pour journaltransactionbytableView.xaml
    /// </summary>
    public partial class journaltransactionbytableView : Window
    {

        /// <summary>
        /// Created with the window and read only by the load handler's two queries; since it is
        /// settable, a caller may replace it before the grid loads.
        /// </summary>
        public Model.departmentContext mycontext { get; set; } = new Model.departmentContext();
        /// <summary>
        /// Holds the master query result first and is then overwritten by the detail query result,
        /// so after loading it refers to the detail rows; the master grid keeps its own reference
        /// to the first list.
        /// </summary>
        List<loggedaction> listelogged = new List<loggedaction>();
        /// <summary>
        /// Only builds the XAML tree; no data is read until gridControltable raises Loaded.
        /// </summary>
        public journaltransactionbytableView()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Table whose log entries fill the master grid, compared exactly against
        /// loggedaction.tablename.
        /// </summary>
        public string tablename { get; set; }
        /// <summary>
        /// Table of the child rows; their log entries are matched through parentkeyid rather than
        /// keyid.
        /// </summary>
        public string detailname { get; set; }
        /// <summary>
        /// Key of the audited record, compared as a string with keyid for the master entries and
        /// with parentkeyid for the detail entries.
        /// </summary>
        public string keyid { get; set; }
        /// <summary>
        /// Fills both history grids when the master grid loads; tablename, detailname and keyid are
        /// read at this moment, so they must be assigned before the window is shown.
        /// </summary>
        private void gridControltable_Loaded(object sender, RoutedEventArgs e)
        {
            // Any exception, such as a failing query, is swallowed with no message; if it happens
            // after the master grid is bound, the master list stays shown and the detail area
            // keeps its earlier state.
            try
            {
                gridControltable.ItemsSource = new GridControl();
                listelogged = new List<loggedaction>();
                // Master history: entries for this table and key, highest loggedactionid first so
                // the latest change is the top row; ToList runs the query at once.
                listelogged =new List<loggedaction>( (from x in mycontext.loggedactions where  x.tablename == tablename && x.keyid == keyid orderby x.loggedactionid descending select x).ToList());
                gridControltable.ItemsSource = listelogged;
                gridControltabledet.ItemsSource = new GridControl();
                listelogged = new List<loggedaction>();
                // Detail history: entries of detailname whose parentkeyid is this record's key,
                // also newest first.
                listelogged = new List<loggedaction>((from x in mycontext.loggedactions where x.tablename == detailname && x.parentkeyid == keyid orderby x.loggedactionid descending select x).ToList());
                // With no detail entries the detail area is hidden and its grid is not rebound;
                // Hidden still reserves the layout space, unlike Collapsed.
                if (listelogged.Count > 0)
                {
                    griddetail.Visibility = Visibility.Visible;
                    gridControltabledet.ItemsSource = listelogged;
                }
                else
                {
                    griddetail.Visibility = Visibility.Hidden;
                }

            }
            catch (Exception)
            {

                
            }

        }
        /// <summary>
        /// Builds the field-by-field view of the entry picked in the detail grid; its steps match
        /// gridControltable_SelectedItemChanged, and both fill gridControltableinfo and
        /// gridControltableinfodb.
        /// </summary>
        private void gridControldet_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            // Reacts only when the new selection is a loggedaction; clearing the selection leaves
            // the info grids as they are.
            if (e.NewItem is loggedaction loggedAction)
            {
                try
                {
                    // The entry is read back from the sender's SelectedItem rather than from
                    // e.NewItem; a sender that is not a GridControl causes an exception, which the
                    // catch below absorbs.
                    GridControl grid = sender as GridControl;
                    if ((object)grid.SelectedItem == null)
                    {
                        return;
                    }
                    loggedaction myloggedAction = (loggedaction)(object)grid.SelectedItem;
                    // count stays 1 while mastername returns a list, which limits the final output
                    // to rows marked visible; it drops to 0 when no list comes back, and then
                    // every row is shown.
                    int count = 1;
                    if (myloggedAction != null)
                    {
                        // listdd holds the rows for gridControltableinfo, listtemp an independent
                        // raw copy for gridControltableinfodb, and listadd the extra rows from
                        // addeditem, which join listdd only after the field loop because a List
                        // cannot be changed while it is being enumerated.
                        List<newolditem> listadd = new List<newolditem>();
                        List<newolditem> listdd = new List<newolditem>();
                        List<newolditem> listtemp = new List<newolditem>();
                        // Delete: only the snapshot taken before the delete exists, so the
                        // old-value columns are shown and the new-value columns hidden, in both
                        // info grids.
                        if (myloggedAction.modeaction == "D")
                        {
                            visolddata.Visible = true;
                            visnewdata.Visible = false;
                            visolddatadb.Visible = true;
                            visnewdatadb.Visible = false;
                            // Each top-level JSON property becomes one row keyed by its name;
                            // malformed or missing originaldata throws here and ends the handler
                            // in the catch, after the column toggles have already changed.
                            JObject json = JObject.Parse(myloggedAction.originaldata);
                            List<string> propertyNames = json.Properties().Select(p => p.Name).ToList();
                            foreach (string name in propertyNames)
                            {
                                // The listtemp rows are separate objects from the listdd rows, so
                                // the relabelling and number formatting applied to listdd later
                                // never reach the raw grid.
                                listdd.Add(new newolditem { key = name, libelle=name, olddata = json[name].Value<string>(), newdata = "", modeaction = "D" });
                                listtemp.Add(new newolditem { key = name, libelle = name, olddata = json[name].Value<string>(), newdata = "", modeaction = "D" });
                            }
                            gridControltableinfodb.ItemsSource = listtemp;
                            // mastername receives the mode, the table and the row list; a null
                            // result means no field descriptions, and through count this turns the
                            // final visible filter off.
                            List<masterviewdet> mymaster = mastername(myloggedAction.modeaction, myloggedAction.tablename, listdd);
                            if (mymaster == null) count = 0;
                            foreach (newolditem item in listdd)
                            {
                                if (mymaster != null)
                                {
                                    // A description matches when its libelle equals the JSON key;
                                    // the match supplies the display order (ordree) and the
                                    // caption that replaces the key, and marks the row visible.
                                    // Unmatched rows keep the key as label and do not pass the
                                    // visible filter by themselves.
                                    var result = mymaster.Find(c => c.libelle == item.key);
                                    if (result != null)
                                    {
                                        item.ordre = result.ordree;
                                        item.libelle = result.caption;
                                        item.visible = true;
                                    }
                                }

                                // For these two tables the key pointing back to the parent payment
                                // is skipped: continue only prevents addeditem from running for
                                // it, the row itself stays in listdd and still shows if matched or
                                // when count is 0.
                                if (myloggedAction.tablename == "creglementdets" || myloggedAction.tablename == "freglementdets")
                                {
                                    if (item.key == "creglementid" || item.key == "freglementid")
                                    {
                                        continue;
                                    }
                                    else
                                    {
                                        // addeditem may return further rows derived from this
                                        // field, and each accepted one is numbered after the
                                        // running totals; for example, if the two mycalcul.Count
                                        // calls sum to 7, the accepted rows get ordre 8, 9 and so
                                        // on.
                                        List<newolditem> resultlist = addeditem(myloggedAction.modeaction, item);
                                        int count1 = mycalcul.Count(listdd) + mycalcul.Count(listadd);
                                        foreach (newolditem mynew in resultlist)
                                        {
                                            // A delete keeps only added rows that have a key and
                                            // an old value, since there is no new value to show.
                                            if (mynew.key != null && mynew.olddata != null)
                                            {
                                                count1++;
                                                mynew.ordre = count1;
                                                listadd.Add(mynew);

                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Tables other than the two payment detail tables send every
                                    // key through addeditem, with the same old-value check.
                                    List<newolditem> resultlist = addeditem(myloggedAction.modeaction, item);
                                    int count1 = mycalcul.Count(listdd) + mycalcul.Count(listadd);
                                    foreach (newolditem mynew in resultlist)
                                    {
                                        if (mynew.key != null && mynew.olddata != null)
                                        {
                                            count1++;
                                            mynew.ordre = count1;
                                            listadd.Add(mynew);

                                        }
                                    }
                                }
                                
                            }

                            
                           

                        }
                        else if (myloggedAction.modeaction == "I")
                        {
                            // Insert: only the new snapshot exists, so only the new-value columns
                            // are shown and olddata is set to an empty string.
                            visolddata.Visible = false;
                            visnewdata.Visible = true;
                            visolddatadb.Visible = false;
                            visnewdatadb.Visible = true;
                            // Parsed from newdata; a null or malformed newdata throws, leaving the
                            // info grids bound as before but with the columns already switched.
                            JObject json = JObject.Parse(myloggedAction.newdata);
                            List<string> propertyNames = json.Properties().Select(p => p.Name).ToList();
                            foreach (string name in propertyNames)
                            {
                                
                                listdd.Add(new newolditem { key = name, libelle=name, olddata = "", newdata = json[name].Value<string>(), modeaction = "I" });
                                listtemp.Add(new newolditem { key = name, libelle=name, olddata = "", newdata = json[name].Value<string>(), modeaction = "I" });
                            }
                            gridControltableinfodb.ItemsSource = listtemp;
                            // Descriptions are requested for the insert mode; as with deletes, a
                            // null result lets every row through.
                            List<masterviewdet> mymaster = mastername(myloggedAction.modeaction, myloggedAction.tablename,listdd);
                            if (mymaster == null) count = 0;
                            foreach (newolditem item in listdd)
                            {
                                if (mymaster != null)
                                {
                                    var result = mymaster.Find(c => c.libelle == item.key);
                                    if (result != null)
                                    {
                                        item.ordre = result.ordree;
                                        item.libelle = result.caption;
                                        item.visible = true;
                                    }
                                }

                                // Inserts skip the back-reference key of the two payment detail
                                // tables in the same way as deletes.
                                if(myloggedAction.tablename == "creglementdets" || myloggedAction.tablename == "freglementdets")
                                {
                                    if (item.key == "creglementid" || item.key == "freglementid")
                                    {
                                        continue;
                                    }
                                    else
                                    {
                                        List<newolditem> resultlist = addeditem(myloggedAction.modeaction, item);
                                        int count1 = mycalcul.Count(listdd) + mycalcul.Count(listadd);
                                        foreach (newolditem mynew in resultlist)
                                        {
                                            // An insert keeps added rows that carry a new value,
                                            // the counterpart of the old-value check used for
                                            // deletes.
                                            if (mynew.key != null && mynew.newdata != null)
                                            {
                                                count1++;
                                                mynew.ordre = count1;
                                                listadd.Add(mynew);

                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    List<newolditem> resultlist = addeditem(myloggedAction.modeaction, item);
                                    int count1 = mycalcul.Count(listdd) + mycalcul.Count(listadd);
                                    foreach (newolditem mynew in resultlist)
                                    {
                                        if (mynew.key != null && mynew.newdata != null)
                                        {
                                            count1++;
                                            mynew.ordre = count1;
                                            listadd.Add(mynew);

                                        }
                                    }
                                }
                                
                            }

                            
                            
                        }

                        else if (myloggedAction.modeaction == "U")
                        {
                            // Update: both snapshots are shown side by side, so all four value
                            // columns are turned on.
                            visolddata.Visible = true;
                            visnewdata.Visible = true;
                            visolddatadb.Visible = true;
                            visnewdatadb.Visible = true;
                            // The row set follows the keys of newdata, and each key is then looked
                            // up in originaldata, so both snapshots are expected to share their
                            // property names.
                            JObject json = JObject.Parse(myloggedAction.newdata);
                            JObject json1 = JObject.Parse(myloggedAction.originaldata);
                            List<string> propertyNames = json.Properties().Select(p => p.Name).ToList();
                            foreach (string name in propertyNames)
                            {
                                
                                // visible is set to false explicitly here; only a match in the
                                // field descriptions turns it on.
                                listdd.Add(new newolditem { key = name, libelle = name, olddata = json1[name].Value<string>(), newdata = json[name].Value<string>(), visible = false, modeaction = "U" });
                                listtemp.Add(new newolditem { key = name, libelle = name, olddata = json1[name].Value<string>(), newdata = json[name].Value<string>(), visible = false, modeaction = "U" });
                            }
                            gridControltableinfodb.ItemsSource = listtemp;
                            List<masterviewdet> mymaster = mastername(myloggedAction.modeaction, myloggedAction.tablename,listdd);
                            if (mymaster == null) count = 0;
                            foreach (newolditem item in listdd)
                            {
                                if (mymaster != null)
                                {
                                    // Same caption and order lookup as for deletes and inserts,
                                    // now on rows that hold both values.
                                    var result = mymaster.Find(c => c.libelle == item.key);
                                    if (result != null)
                                    {
                                        item.ordre = result.ordree;
                                        item.libelle = result.caption;
                                        item.visible = true;
                                    }
                                }
                                if (myloggedAction.tablename == "creglementdets" || myloggedAction.tablename == "freglementdets")
                                {
                                    if (item.key == "creglementid" || item.key == "freglementid")
                                    {
                                        continue;
                                    }
                                    else
                                    {
                                        List<newolditem> resultlist = addeditem(myloggedAction.modeaction, item);
                                        int count1 = mycalcul.Count(listdd) + mycalcul.Count(listadd);
                                        foreach (newolditem mynew in resultlist)
                                        {
                                            // An update keeps added rows only when both the old
                                            // and the new value are present.
                                            if (mynew.key != null && mynew.olddata != null && mynew.newdata != null)
                                            {
                                                count1++;
                                                mynew.ordre = count1;
                                                listadd.Add(mynew);

                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    List<newolditem> resultlist = addeditem(myloggedAction.modeaction, item);
                                    int count1 = mycalcul.Count(listdd) + mycalcul.Count(listadd);
                                    foreach (newolditem mynew in resultlist)
                                    {
                                        if (mynew.key != null && mynew.olddata != null && mynew.newdata != null)
                                        {
                                            count1++;
                                            mynew.ordre = count1;
                                            listadd.Add(mynew);

                                        }
                                    }
                                }
                                
                            }
                            
                            
                        }
                        
                        // Added rows join the shown list only now, after the field loop has
                        // finished enumerating listdd.
                        listdd.AddRange(listadd);
                        // Formatting pass over every row: values that parse as an int (ids,
                        // counts, e.g. "42") stay as they are, and other values that parse as a
                        // decimal are rewritten with three decimals.
                        foreach (newolditem item in listdd)
                        {
                            decimal decimalNumber=0,decimalNumber1=0;
                            if (item.newdata != null)
                            {
                                int resultat;
                                bool isInt = int.TryParse(item.newdata, out resultat);
                                if (!isInt)
                                {
                                    // decimal.TryParse uses the current culture, so the accepted
                                    // decimal separator depends on the machine; e.g. "12.5" under
                                    // a dot-decimal culture becomes a string ending in "12.500". A
                                    // whole number beyond int range such as "12345678901" fails
                                    // the int test and is formatted as well, while text and empty
                                    // strings fail both parses and stay unchanged.
                                    if (decimal.TryParse(item.newdata.ToString(), out decimalNumber))
                                    {
                                        // In this pattern the spaces are literal characters and #
                                        // marks optional digits, so groups of thousands are
                                        // separated by spaces while 0.000 gives at least one
                                        // integer digit and exactly three decimals.
                                        item.newdata = String.Format("{0:# ### ##0.000}", decimalNumber);
                                    }

                                }
                            }
                            // The old value follows the same rule on its own, so an update row
                            // shows both sides in the same form.
                            if (item.olddata != null)
                            {
                                int resultat;
                                bool isInt = int.TryParse(item.olddata, out resultat);
                                if (!isInt)
                                {
                                    if (decimal.TryParse(item.olddata.ToString(), out decimalNumber1))
                                    {
                                        item.olddata = String.Format("{0:# ### ##0.000}", decimalNumber1);
                                    }
                                }
                            }
                            
                        }
                        // Without descriptions every row is listed by ordre; unmatched rows all
                        // keep the unset ordre and sort together.
                        if (count == 0)
                        {
                            gridControltableinfo.ItemsSource = listdd.OrderBy(x => x.ordre).ToList();
                        }
                        else
                        {
                            gridControltableinfo.ItemsSource = listdd.Where(x=>x.visible == true).OrderBy(x => x.ordre).ToList();
                        }
                        
                    }

                }
                catch (Exception)
                {


                }

            }


        }
        /// <summary>
        /// Same build as gridControldet_SelectedItemChanged, for the entry selected in the master
        /// grid; a change to one handler has to be repeated in the other, or the two grids will
        /// present the same entry differently.
        /// </summary>
        private void gridControltable_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            // A cleared selection, or an item that is not a loggedaction, is ignored.
            if (e.NewItem is loggedaction loggedAction)
            {
                try
                {
                    GridControl grid = sender as GridControl;
                    // Without a selected item the handler returns before touching any grid or
                    // column.
                    if ((object)grid.SelectedItem == null)
                    {
                        return;
                    }
                    loggedaction myloggedAction = (loggedaction)(object)grid.SelectedItem;
                    // As above, 0 turns the visible filter off when mastername returns null.
                    int count = 1;
                    if (myloggedAction != null)
                    {
                        // Added rows wait in listadd until the field loop over listdd is done.
                        List<newolditem> listadd = new List<newolditem>();
                        List<newolditem> listdd = new List<newolditem>();
                        List<newolditem> listtemp = new List<newolditem>();
                        // Delete: only originaldata exists, so only the old-value columns are
                        // shown.
                        if (myloggedAction.modeaction == "D")
                        {
                            visolddata.Visible = true;
                            visnewdata.Visible = false;
                            visolddatadb.Visible = true;
                            visnewdatadb.Visible = false;
                            // originaldata is split into one row per top-level property, with an
                            // empty new value.
                            JObject json = JObject.Parse(myloggedAction.originaldata);
                            List<string> propertyNames = json.Properties().Select(p => p.Name).ToList();
                            foreach (string name in propertyNames)
                            {
                                listdd.Add(new newolditem { key = name, libelle=name, olddata = json[name].Value<string>(), newdata = "", modeaction = "D" });
                                listtemp.Add(new newolditem { key = name, libelle = name, olddata = json[name].Value<string>(), newdata = "", modeaction = "D" });
                            }
                            // The raw grid receives its own row objects, unaffected by later
                            // captions and formatting.
                            gridControltableinfodb.ItemsSource = listtemp;
                            List<masterviewdet> mymaster = mastername(myloggedAction.modeaction, myloggedAction.tablename, listdd);
                            if (mymaster == null) count = 0;
                            foreach (newolditem item in listdd)
                            {
                                if (mymaster != null)
                                {
                                    // Matching on libelle against the JSON key gives the row its
                                    // caption, order and visibility.
                                    var result = mymaster.Find(c => c.libelle == item.key);
                                    if (result != null)
                                    {
                                        item.ordre = result.ordree;
                                        item.libelle = result.caption;
                                        item.visible = true;
                                    }
                                }

                                // The payment back-reference keys are left out of the addeditem
                                // expansion only.
                                if (myloggedAction.tablename == "creglementdets" || myloggedAction.tablename == "freglementdets")
                                {
                                    if (item.key == "creglementid" || item.key == "freglementid")
                                    {
                                        continue;
                                    }
                                    else
                                    {
                                        List<newolditem> resultlist = addeditem(myloggedAction.modeaction, item);
                                        // Added rows are numbered after the running totals of both
                                        // lists.
                                        int count1 = mycalcul.Count(listdd) + mycalcul.Count(listadd);
                                        foreach (newolditem mynew in resultlist)
                                        {
                                            // Delete rows need an old value to be kept.
                                            if (mynew.key != null && mynew.olddata != null)
                                            {
                                                count1++;
                                                mynew.ordre = count1;
                                                listadd.Add(mynew);

                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Every key of other tables goes through addeditem.
                                    List<newolditem> resultlist = addeditem(myloggedAction.modeaction, item);
                                    int count1 = mycalcul.Count(listdd) + mycalcul.Count(listadd);
                                    foreach (newolditem mynew in resultlist)
                                    {
                                        if (mynew.key != null && mynew.olddata != null)
                                        {
                                            count1++;
                                            mynew.ordre = count1;
                                            listadd.Add(mynew);

                                        }
                                    }
                                }

                            }





                        }
                        else if (myloggedAction.modeaction == "I")
                        {
                            // Insert: only newdata exists, so only the new-value columns are
                            // shown.
                            visolddata.Visible = false;
                            visnewdata.Visible = true;
                            visolddatadb.Visible = false;
                            visnewdatadb.Visible = true;
                            // A null or malformed newdata throws here and the catch ends the
                            // handler.
                            JObject json = JObject.Parse(myloggedAction.newdata);
                            List<string> propertyNames = json.Properties().Select(p => p.Name).ToList();
                            foreach (string name in propertyNames)
                            {

                                listdd.Add(new newolditem { key = name, libelle=name, olddata = "", newdata = json[name].Value<string>(), modeaction = "I" });
                                listtemp.Add(new newolditem { key = name, libelle = name, olddata = "", newdata = json[name].Value<string>(), modeaction = "I" });
                            }
                            gridControltableinfodb.ItemsSource = listtemp;
                            // A null result means no descriptions, and every row is shown.
                            List<masterviewdet> mymaster = mastername(myloggedAction.modeaction, myloggedAction.tablename, listdd);
                            if (mymaster == null) count = 0;
                            foreach (newolditem item in listdd)
                            {
                                if (mymaster != null)
                                {
                                    var result = mymaster.Find(c => c.libelle == item.key);
                                    if (result != null)
                                    {
                                        item.ordre = result.ordree;
                                        item.libelle = result.caption;
                                        item.visible = true;
                                    }
                                }

                                // The same back-reference keys are skipped for inserts.
                                if (myloggedAction.tablename == "creglementdets" || myloggedAction.tablename == "freglementdets")
                                {
                                    if (item.key == "creglementid" || item.key == "freglementid")
                                    {
                                        continue;
                                    }
                                    else
                                    {
                                        List<newolditem> resultlist = addeditem(myloggedAction.modeaction, item);
                                        int count1 = mycalcul.Count(listdd) + mycalcul.Count(listadd);
                                        foreach (newolditem mynew in resultlist)
                                        {
                                            // Insert rows need a new value to be kept.
                                            if (mynew.key != null && mynew.newdata != null)
                                            {
                                                count1++;
                                                mynew.ordre = count1;
                                                listadd.Add(mynew);

                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Other tables expand every key, numbering the accepted rows
                                    // after the current totals.
                                    List<newolditem> resultlist = addeditem(myloggedAction.modeaction, item);
                                    int count1 = mycalcul.Count(listdd) + mycalcul.Count(listadd);
                                    foreach (newolditem mynew in resultlist)
                                    {
                                        if (mynew.key != null && mynew.newdata != null)
                                        {
                                            count1++;
                                            mynew.ordre = count1;
                                            listadd.Add(mynew);

                                        }
                                    }
                                }

                            }



                        }

                        else if (myloggedAction.modeaction == "U")
                        {
                            // Update: old and new columns are all turned on.
                            visolddata.Visible = true;
                            visnewdata.Visible = true;
                            visolddatadb.Visible = true;
                            visnewdatadb.Visible = true;
                            // Keys come from newdata and are looked up in originaldata.
                            JObject json = JObject.Parse(myloggedAction.newdata);
                            JObject json1 = JObject.Parse(myloggedAction.originaldata);
                            List<string> propertyNames = json.Properties().Select(p => p.Name).ToList();
                            foreach (string name in propertyNames)
                            {

                                // Rows start hidden; a description match makes them visible.
                                listdd.Add(new newolditem { key = name, libelle=name, olddata = json1[name].Value<string>(), newdata = json[name].Value<string>(),visible=false, modeaction = "U" });
                                listtemp.Add(new newolditem { key = name,libelle=name, olddata = json1[name].Value<string>(), newdata = json[name].Value<string>(),visible=false, modeaction = "U" });
                            }
                            gridControltableinfodb.ItemsSource = listtemp;
                            // Descriptions for updates are looked up with the rows holding both
                            // values.
                            List<masterviewdet> mymaster = mastername(myloggedAction.modeaction, myloggedAction.tablename,listdd);
                            if (mymaster == null) count = 0;
                            foreach (newolditem item in listdd)
                            {
                                if (mymaster != null)
                                {
                                    var result = mymaster.Find(c => c.libelle == item.key);
                                    if (result != null)
                                    {
                                        item.ordre = result.ordree;
                                        item.libelle = result.caption;
                                        item.visible = true;
                                    }
                                }
                                // The back-reference keys are skipped for updates as well.
                                if (myloggedAction.tablename == "creglementdets" || myloggedAction.tablename == "freglementdets")
                                {
                                    if (item.key == "creglementid" || item.key == "freglementid")
                                    {
                                        continue;
                                    }
                                    else
                                    {
                                        List<newolditem> resultlist = addeditem(myloggedAction.modeaction, item);
                                        int count1 = mycalcul.Count(listdd) + mycalcul.Count(listadd);
                                        foreach (newolditem mynew in resultlist)
                                        {
                                            // Update rows need both the old and the new value to
                                            // be kept.
                                            if (mynew.key != null && mynew.olddata != null && mynew.newdata != null)
                                            {
                                                count1++;
                                                mynew.ordre = count1;
                                                listadd.Add(mynew);

                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Expansion for other tables, with the same two-value check.
                                    List<newolditem> resultlist = addeditem(myloggedAction.modeaction, item);
                                    int count1 = mycalcul.Count(listdd) + mycalcul.Count(listadd);
                                    foreach (newolditem mynew in resultlist)
                                    {
                                        if (mynew.key != null && mynew.olddata != null && mynew.newdata != null)
                                        {
                                            count1++;
                                            mynew.ordre = count1;
                                            listadd.Add(mynew);

                                        }
                                    }
                                }
                                
                            }
                        }

                        // Merged after enumeration has ended, so the loop above never sees a
                        // changed list.
                        listdd.AddRange(listadd);
                        // Same formatting as above: int-like values stay, other decimal values get
                        // three decimals in the space-grouped pattern.
                        foreach (newolditem item in listdd)
                        {
                            decimal decimalNumber = 0, decimalNumber1 = 0;
                            if (item.newdata != null)
                            {
                                int resultat;
                                bool isInt = int.TryParse(item.newdata, out resultat);
                                if (!isInt)
                                {
                                    // A value such as "1500.25" under a dot-decimal culture is not
                                    // an int, parses as a decimal and is rewritten ending in
                                    // "500.250".
                                    if (decimal.TryParse(item.newdata.ToString(), out decimalNumber))
                                    {
                                        item.newdata = String.Format("{0:# ### ##0.000}", decimalNumber);
                                    }

                                }
                            }
                            if (item.olddata != null)
                            {
                                int resultat;
                                // The old value is tested independently of the new one.
                                bool isInt = int.TryParse(item.olddata, out resultat);
                                if (!isInt)
                                {
                                    if (decimal.TryParse(item.olddata.ToString(), out decimalNumber1))
                                    {
                                        item.olddata = String.Format("{0:# ### ##0.000}", decimalNumber1);
                                    }
                                }
                            }

                        }
                        // No descriptions: all rows, sorted by ordre.
                        if (count == 0)
                        {
                            gridControltableinfo.ItemsSource = listdd.OrderBy(x => x.ordre).ToList();
                        }
                        else
                        {
                            // With descriptions: only rows marked visible, sorted by ordre; an
                            // unknown modeaction leaves this list empty.
                            gridControltableinfo.ItemsSource = listdd.Where(x=>x.visible == true).OrderBy(x => x.ordre).ToList();
                        }

                    }

                }
                catch (Exception)
                {


                }

            }


        }
    }
   

}
