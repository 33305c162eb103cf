/*
 * Turns the selected journal entry, a loggedaction holding JSON snapshots of a row before and
 * after a delete ("D"), insert ("I") or update ("U"), into the field lines shown in the detail
 * grid. gridControl_SelectedItemChanged parses the snapshot(s) and builds one line per top-level
 * JSON property, plus a parallel copy published as lcopie. It then applies captions and order from
 * mastername and appends a label line from addeditem for each id field. Finally it formats decimal
 * values and publishes Listedetailloguser. addeditem looks up, through the EF Core model on
 * mycontext, the entity whose single-column key is named like the field, and reads that record's
 * label. Results reach the view by writing the backing fields (_visolddata, _visnewdata, _lcopie,
 * _Listedetailloguser) and then raising the property change by hand.
 */
using System;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Galvalia.Model;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using DevExpress.Xpf.Grid;
using System.Windows;
using Syncfusion.Data;

namespace Galvalia.ViewModels
{
    public partial class journaltransactionsviewModel : ViewModelBase
    {
        /// <summary>
        /// Runs on each grid selection change; rebuilds the change list for the selected
        /// loggedaction from its stored JSON. Any exception, including a JSON parse error, a
        /// missing key or a non-grid argument, clears the list and shows the error.
        /// </summary>
        [Command]
        public void gridControl_SelectedItemChanged (object obj)
        {
            try
            {
                GridControl grid = obj as GridControl;
                if (grid.SelectedItem == null) return;
                loggedaction arow = (loggedaction)grid.SelectedItem;
                // ivalide stays 1 unless mastername returns null for the branch taken; at the end
                // it decides whether lines without a caption are kept.
                Int32 ivalide = 1;
                if (arow != null)
                {
                    // Listenewolditems gathers the label lines from addeditem separately, because
                    // Listenewolditem is being enumerated while they are produced.
                    // Listenewolditemcopie holds distinct objects that keep the raw key as libelle
                    // and are not touched by captioning or number formatting.
                    List<newolditem> Listenewolditems = new List<newolditem>();
                    List<newolditem> Listenewolditem = new List<newolditem>();
                    List<newolditem> Listenewolditemcopie = new List<newolditem>();
                    if (arow.modeaction == "D")
                    {
                        // Only the old column is shown for a deleted row, since it has no new
                        // data.
                        _visolddata = true;
                        RaisePropertyChanged("visolddata");
                        _visnewdata = false;
                        RaisePropertyChanged("visnewdata");
                        // JObject.Parse throws on null, empty or non-object JSON; the catch below
                        // then clears the list.
                        JObject orijsoncontent = JObject.Parse(arow.originaldata);

                        // Only top-level property names are taken, in the order they appear in the
                        // JSON.
                        var keysFlat = orijsoncontent.Properties()
                        .Select(p => p.Name)
                        .ToList();

                        foreach (string key in keysFlat)
                        {
                            // libelle starts as the raw key and is replaced only if a caption is
                            // found; a JSON null value gives a null olddata.
                            Listenewolditem.Add(new newolditem
                            {
                                key = key,
                                libelle = key,
                                olddata = orijsoncontent[key].Value<string>(),
                                newdata = "",
                                modeaction = "D"
                            });
                            Listenewolditemcopie.Add(new newolditem
                            {
                                key = key,
                                libelle = key,
                                olddata = orijsoncontent[key].Value<string>(),
                                newdata = "",
                                modeaction = "D"
                            });
                        }
                        // lcopie is published before captions are applied, so its lines keep raw
                        // keys and no ordre from the captions.
                        _lcopie = Listenewolditemcopie;
                        RaisePropertyChanged("lcopie");
                        var mes_captions = mastername(arow.modeaction, arow.tablename, Listenewolditem);
                        // A null caption list sets ivalide to 0, so every line is shown at the
                        // end, captioned or not.
                        if (mes_captions == null) ivalide = 0;
                        foreach (newolditem item in Listenewolditem)
                        {
                            if (mes_captions != null)
                            {
                                // The first caption entry whose libelle equals the raw JSON key
                                // supplies the display order and caption and makes the line
                                // visible; unmatched lines keep their initial visible value.
                                masterviewdet dr = mes_captions.Find(c => c.libelle == item.key);
                                if (dr != null)
                                {
                                    item.ordre = dr.ordree;
                                    item.libelle = dr.caption;
                                    item.visible = true;
                                }
                            }
                            // For these two tables the parent settlement id still has its own line
                            // but gets no label line.
                            if ((arow.tablename == "creglementdets" || arow.tablename == "freglementdets") && (item.key == "creglementid" || item.key == "freglementid")) continue;
                            var Listenewolditem1 = addeditem(arow.modeaction, item);
                            // Numbering of label lines starts from mycalcul.Count over both lists,
                            // and each kept label line takes the next number, so label lines are
                            // numbered after the values mycalcul.Count returns for the two lists.
                            var iordre = mycalcul.Count(Listenewolditem) + mycalcul.Count(Listenewolditems);
                            foreach (newolditem itemvalue in Listenewolditem1)
                            {
                                if (itemvalue.key == null) continue;
                                // For a delete, a label line is dropped when the referenced record
                                // or its label was not found (null olddata); newdata is "" there,
                                // so it never blocks.
                                if (itemvalue.olddata == null) continue;
                                iordre += 1;
                                itemvalue.ordre = iordre;
                                Listenewolditems.Add(itemvalue);
                            }
                        }

                    }
                    else if (arow.modeaction == "I")
                    {
                        // An inserted row has no original data, so only the new column is shown.
                        _visolddata = false;
                        RaisePropertyChanged("visolddata");
                        _visnewdata = true;
                        RaisePropertyChanged("visnewdata");
                        // Same steps as the delete branch, but values come from newdata and
                        // olddata is set to "".
                        JObject newjsoncontent = JObject.Parse(arow.newdata);
                        var keysFlat = newjsoncontent.Properties()
                                .Select(p => p.Name)
                                .ToList();

                        foreach (string key in keysFlat)
                        {
                            Listenewolditem.Add(new newolditem
                            {
                                key = key,
                                libelle = key,
                                olddata = "",
                                newdata = newjsoncontent[key].Value<string>(),
                                modeaction = "I"
                            });
                            Listenewolditemcopie.Add(new newolditem
                            {
                                key = key,
                                libelle = key,
                                olddata = "",
                                newdata = newjsoncontent[key].Value<string>(),
                                modeaction = "I"
                            });
                        }
                        _lcopie = Listenewolditemcopie;
                        RaisePropertyChanged("lcopie");
                        var mes_captions = mastername(arow.modeaction, arow.tablename, Listenewolditem);
                        if (mes_captions == null) ivalide = 0;
                        foreach (newolditem item in Listenewolditem)
                        {
                            if (mes_captions != null)
                            {
                                masterviewdet dr = mes_captions.Find(c => c.libelle == item.key);
                                if (dr != null)
                                {
                                    item.ordre = dr.ordree;
                                    item.libelle = dr.caption;
                                    item.visible = true;
                                }
                            }
                            if ((arow.tablename == "creglementdets" || arow.tablename == "freglementdets") && (item.key == "creglementid" || item.key == "freglementid")) continue;
                            var Listenewolditem1 = addeditem(arow.modeaction, item);
                            var iordre = mycalcul.Count(Listenewolditem) + mycalcul.Count(Listenewolditems);
                            foreach (newolditem itemvalue in Listenewolditem1)
                            {
                                if (itemvalue.key == null) continue;
                                // For an insert, the label line is kept only if the new id
                                // resolved to a label.
                                if (itemvalue.newdata == null) continue;
                                iordre += 1;
                                itemvalue.ordre = iordre;
                                Listenewolditems.Add(itemvalue);
                            }
                        }


                    }
                    else if (arow.modeaction == "U")
                    {
                        _visolddata = true;
                        // Both columns are shown for an update.
                        this.RaisePropertyChanged(x => x.visolddata);
                        _visnewdata = true;
                        this.RaisePropertyChanged(x => x.visnewdata);
                        // Keys come from the new data; a key missing from the original data makes
                        // the indexer return null, and the Value call then throws, ending the
                        // whole update with an error.
                        JObject newjsoncontent = JObject.Parse(arow.newdata);
                        // originaldata must parse too; a null or malformed original snapshot fails
                        // the whole update view.
                        JObject orijsoncontent = JObject.Parse(arow.originaldata);

                        var keysFlat = newjsoncontent.Properties()
                        .Select(p => p.Name)
                        .ToList();

                        foreach (string key in keysFlat)
                        {
                            Listenewolditem.Add(new newolditem
                            {
                                key = key,
                                libelle = key,
                                olddata = orijsoncontent[key].Value<string>(),
                                newdata = newjsoncontent[key].Value<string>(),
                                visible= false,
                                modeaction = "U"
                            });
                            Listenewolditemcopie.Add(new newolditem
                            {
                                key = key,
                                libelle = key,
                                olddata = orijsoncontent[key].Value<string>(),
                                newdata = newjsoncontent[key].Value<string>(),
                                visible = false, 
                                modeaction = "U"
                            });
                        }
                        _lcopie = Listenewolditemcopie;
                        RaisePropertyChanged("lcopie");

                        var mes_captions = mastername(arow.modeaction, arow.tablename, Listenewolditem);
                        if (mes_captions == null) ivalide = 0;
                        foreach (var item in Listenewolditem)
                        {
                            if (mes_captions != null)
                            {
                                var dr = mes_captions.Find(c => c.libelle == item.key);
                                if (dr != null)
                                {
                                    item.ordre = dr.ordree;
                                    item.libelle = dr.caption;
                                    item.visible = true;
                                }
                            }
                            if ((arow.tablename == "creglementdets" || arow.tablename == "freglementdets") && (item.key == "creglementid" || item.key == "freglementid")) continue;
                            var Listenewolditem1 = addeditem(arow.modeaction, item);
                            var iordre = mycalcul.Count(Listenewolditem) + mycalcul.Count(Listenewolditems);
                            foreach (var itemvalue in Listenewolditem1)
                            {
                                if (itemvalue.key == null) continue;
                                // An update label line is kept only if both the old and the new id
                                // resolved to a label.
                                if (itemvalue.olddata == null) continue;
                                if (itemvalue.newdata == null) continue;
                                iordre += 1;
                                itemvalue.ordre = iordre;
                                Listenewolditems.Add(itemvalue);
                            }
                        }

                    }
                    
                    // Label lines go after the field lines; final placement is decided by ordre at
                    // the end.
                    Listenewolditem.AddRange(Listenewolditems);
                    foreach (newolditem itemvalue in Listenewolditem)
                    {
                        decimal dnew = 0;
                        decimal dold = 0;
                        // Values that parse as int are left as typed, such as ids; any other
                        // decimal-parsable text is rewritten with three decimals and the spaced
                        // pattern. Integers beyond int range therefore get the decimal format too.
                        if (itemvalue.newdata != null)
                            if (!int.TryParse(itemvalue.newdata, out int result))
                                if (decimal.TryParse(itemvalue.newdata.ToString(), out dnew))
                                    itemvalue.newdata = string.Format("{0:# ### ##0.000}", dnew);
                        if (itemvalue.olddata != null)
                            if (!int.TryParse(itemvalue.olddata, out int result))
                                if (decimal.TryParse(itemvalue.olddata.ToString(), out dold))
                                    itemvalue.olddata = string.Format("{0:# ### ##0.000}", dold);
                    }
                    // OrderBy is stable, so lines with equal ordre keep the order in which they
                    // were added.
                    if (ivalide==0)
                        _Listedetailloguser = Listenewolditem.OrderBy(x => x.ordre).ToList();
                    else
                        _Listedetailloguser = Listenewolditem.Where(x => x.visible).OrderBy(x => x.ordre).ToList();
                    // Listedetailloguser was set through its backing field, so the notification is
                    // raised explicitly.
                    this.RaisePropertyChanged(x => x.Listedetailloguser);

                }
            }
            catch (System.Exception ex)
            {
                // Only the list is reset here; lcopie and the visibility flags keep whatever was
                // already set before the exception.
                Listedetailloguser = new List<newolditem>();
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The line added under a field that holds the id of another record (clientid, produitid,
        /// modereglementid, ...): that record's label before and after the change, read from the
        /// current data, so the journal shows who or what the id stands for. A deleted row gives
        /// only the old label, an inserted row only the new one. Fields that are not such an id,
        /// or whose record or label is not found, add nothing.
        /// </summary>
        public List<newolditem> addeditem(string action, newolditem item)
        {
            var lines = new List<newolditem>();
            try
            {
                // The key must be longer than "id" and end with it, for example "clientid", which
                // gives the name "client".
                if (item == null || item.key == null || item.key.Length <= 2 || !item.key.EndsWith("id")) return lines;
                var name = item.key.Substring(0, item.key.Length - 2);
                // Matches the entity class whose name equals the stripped name exactly and whose
                // primary key is one property named as the field itself; the first such type is
                // used.
                var entityType = mycontext.Model.GetEntityTypes().FirstOrDefault(t => t.ClrType.Name == name && t.FindPrimaryKey() != null
                    && t.FindPrimaryKey().Properties.Count == 1 && t.FindPrimaryKey().Properties[0].Name == item.key);
                if (entityType == null) return lines;
                // Candidate label properties are tried in this order and the first public string
                // property found wins. For "client": libelle, nom, clientlibelle, clientname,
                // login, designation.
                var labelproperty = new[] { "libelle", "nom", name + "libelle", name + "name", "login", "designation" }
                    .Select(x => entityType.ClrType.GetProperty(x)).FirstOrDefault(x => x != null && x.PropertyType == typeof(string));
                if (labelproperty == null) return lines;
                var keytype = entityType.FindPrimaryKey().Properties[0].ClrType;
                // Unwrapping a nullable key type lets Convert.ChangeType turn the stored text into
                // the key's CLR type.
                keytype = Nullable.GetUnderlyingType(keytype) ?? keytype;
                Func<string, string> label = value =>
                {
                    if (string.IsNullOrEmpty(value)) return null;
                    // The label is read from the record as it is now, not as it was when the
                    // action was logged. A value that cannot convert to the key type throws and is
                    // caught below.
                    var row = mycontext.Find(entityType.ClrType, Convert.ChangeType(value, keytype, System.Globalization.CultureInfo.InvariantCulture));
                    return row == null ? null : (string)labelproperty.GetValue(row);
                };
                // The added line uses the stripped name as key and libelle; its ordre is assigned
                // by the caller, and it is visible only if the id field itself was.
                lines.Add(new newolditem
                {
                    key = name,
                    libelle = name,
                    olddata = action == "I" ? "" : label(item.olddata),
                    newdata = action == "D" ? "" : label(item.newdata),
                    modeaction = action,
                    visible = item.visible
                });
            }
            catch (System.Exception)
            {
            }
            // Any failure in the lookup returns an empty list, so the caller simply adds no label
            // line.
            return lines;
        }

    }
}
