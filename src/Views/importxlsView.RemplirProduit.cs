/*
 * Imports spreadsheet rows into the produit table, either adding new products or updating the
 * prices of existing ones, inside a single database transaction. Each row is a name-to-value
 * dictionary whose values setmyvalue copies onto a new produit, with labels resolved to
 * foreign-key ids through get_id_etrange and itemexisteinDBsousfamille. After a row is read, a
 * missing famille or sousfamille is matched or created, a tax family is looked up from the six
 * rates, and purchase and sale prices plus the margin are recomputed. Each row then gets the next
 * generated product code before it is inserted or merged. A progress dialog tracks the rows, and a
 * summary message follows the commit.
 */
using DevExpress.Utils;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using FastReport;
using Galvalia.Model;
using MahApps.Metro.Controls;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Primitives;
using Microsoft.VisualBasic;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text.Json;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
namespace Galvalia.Views
{
    public partial class importxlsView : Window
    {
        /// <summary>
        /// Takes the mapped rows from the spreadsheet; the MAJ, txtchamp and txtchampmodifier
        /// editors choose the mode, the match key and which prices an update overwrites.
        /// </summary>
        private void remplir_produit(List<object> datacolumns2)
        {
            // Records which of familleid and sousfamilleid were mapped for the current row; it is
            // cleared after each row so the counterpart rule at the frp.Count check only sees one
            // row.
            List<string> frp = new List<string>();
            initlistProduit();
            // An exception raised outside the inner handlers, for example while reading MAJ before
            // the context exists, ends the method through the empty catch at the bottom with no
            // message.
            try
            {
                // "Import" selects the insert-only path; any other value selects the path that
                // updates matched products.
                var typeopration = ((DevExpress.Xpf.Editors.BaseEdit)MAJ).EditValue.ToString();
                using (var context = new departmentContext())
                {
                    var typee = new List<string>();
                    // nbrecord1 counts rows added on Import or modified on update, nbrecord2
                    // counts rows added on update, nbrecord3 counts duplicates skipped on Import,
                    // nbrecord4 counts blank-label rows skipped on Import, and nbrecord drives the
                    // progress bar.
                    int nbrecord1 = 0;
                    int nbrecord3 = 0;
                    int nbrecord4 = 0;
                    int nbrecord = 0;
                    int nbrecord2 = 0;
                    // The maximum of the progress bar is the row count returned by mycalcul.Count,
                    // so the bar runs from 1 to the number of rows.
                    double max = double.Parse(mycalcul.Count(datacolumns2).ToString());
                    pb = new ProgressDialog();
                    pb.SetProgressProprity(1, max, false);
                    pb.Show();
                    Dictionary<string, string> fodec_tva = new Dictionary<string, string>();
                    List<string> idgroupe = new List<string>();
                    // Products whose code starts with "10000" are sorted in descending string
                    // order, which matches numeric order while the codes have the same length.
                    var produitsexistants = context.produits.Where(x => x.produitcode.StartsWith("10000")).OrderByDescending(x => x.produitcode).ToList();
                    // The next code is the highest existing one plus 1, for example "10000042"
                    // gives "10000043". When no such code exists, numbering starts at "10000001".
                    string idproduit = produitsexistants.Count != 0 ? (Convert.ToInt64(produitsexistants.FirstOrDefault().produitcode.ToString()) + 1).ToString() : "10000001";
                    try
                    {
                        // Everything saved below, including the families created during the loop,
                        // belongs to this transaction and becomes permanent only at the commit
                        // after the loop.
                        context.Database.BeginTransaction();
                        foreach (var item in datacolumns2)
                        {
                            produit produittemp1;
                            decimal tvaachat, tvavente, dcachat, fodecachat, dcvente, fodecvente;
                            // The product is built through a dynamic reference so setmyvalue can
                            // set properties by column name; it is cast back to produit once the
                            // row has been read.
                            dynamic produit = new produit();
                            nbrecord++;
                            pb.UpdateProgress(nbrecord);
                            // Each row must be an IDictionary<string, object>. Any other row type
                            // makes the enumerator call fail, which the outer handler turns into a
                            // rollback.
                            IDictionary<string, object> _item = item as IDictionary<string, object>;
                            List<object> tva = new List<object>();
                            string famile = "";
                            using (var item1 = _item.GetEnumerator())
                            {
                                while (item1.MoveNext())
                                {
                                    var property = item1.Current;
                                    // Null or empty cells are skipped, so the product keeps its
                                    // default value for that column.
                                    if (property.Value != null && property.Value != "")
                                    {
                                        var c1 = Gettabcol("produit").Find(x => x.libelle.ToLower() == property.Key.ToLower());
                                        // A match in datacolumnetranges with a table name means
                                        // the cell holds a label that must be turned into a
                                        // foreign-key id, not a value to store directly.
                                        var c2 = datacolumnetranges.Find(x => x.colname.ToLower() == property.Key.ToLower());
                                        if (c2 != null)
                                        {
                                            if (c2.tablename != null && c2.tablename != "")
                                            {
                                                // frp is only filled when the tablename field is
                                                // "produit", so the famille/sousfamille completion
                                                // step only runs for product imports.
                                                if (tablename == "produit")
                                                {
                                                    if (c2.colname == "familleid" || c2.colname == "sousfamilleid")
                                                    {
                                                        frp.Add(c2.colname);
                                                    }
                                                }
                                                // The familleid label is kept so a sousfamilleid
                                                // later in the same row can be resolved within that
                                                // family. The cell then falls through to the generic
                                                // id lookup below.
                                                if (c2.colname == "familleid")
                                                {
                                                    famile = property.Value.ToString();
                                                }

                                                // A sousfamille is resolved together with its
                                                // family. Its cell never reaches the generic lookup
                                                // because every branch here ends with continue.
                                                if (c2.colname == "sousfamilleid")
                                                {
                                                    if (famile != "")
                                                    {
                                                        // An id of 0 means no matching sous-famille was
                                                        // found, so the column is left unset and the row
                                                        // goes on.
                                                        long idsousfamille = itemexisteinDBsousfamille(c2.tablename, c2.colname, property.Value, famile);
                                                        if (idsousfamille == 0) { continue; }
                                                        setmyvalue(produit, property.Key, idsousfamille);
                                                        continue;
                                                    }
                                                    // When the sousfamilleid cell comes before familleid
                                                    // in the row, the family label is read directly from
                                                    // the row. A row without a familleid key throws
                                                    // here, the exception is swallowed, and famile stays
                                                    // empty.
                                                    try
                                                    {
                                                        famile = _item["familleid"].ToString();
                                                    }
                                                    catch (Exception) { }
                                                    if (famile != "")
                                                    {
                                                        long idsousfamille = itemexisteinDBsousfamille(c2.tablename, c2.colname, property.Value, famile);
                                                        if (idsousfamille == 0) { continue; }
                                                        setmyvalue(produit, property.Key, idsousfamille);
                                                        continue;
                                                    }
                                                    // Without any family label, the sous-famille is not
                                                    // set at all.
                                                    continue;
                                                }
                                                // For any other foreign-key column, the label is
                                                // turned into an id. An id of 0 means no match was
                                                // found, and the column is left unset.
                                                var iditem = get_id_etrange(c2.tablename, property.Value.ToString());
                                                if (iditem == 0) { continue; }
                                                setmyvalue(produit, property.Key, iditem);
                                            }
                                            else
                                            {
                                                // The key and the value are recorded in pairs, so a
                                                // list of two entries means exactly one of the two
                                                // VAT columns was present in this row.
                                                if (property.Key.ToLower() == "tvaachat" || property.Key.ToLower() == "tvavente")
                                                {
                                                    tva.Add(property.Key);
                                                    tva.Add(property.Value);
                                                }
                                                // setmyvalue returns false when the value cannot be
                                                // assigned. The source column name is then taken
                                                // from the grid mapping for the message, and the
                                                // method returns before the final SaveChanges and
                                                // the commit.
                                                var value = setmyvalue(produit, property.Key, property.Value);
                                                if (value == false)
                                                {
                                                    var nomprop = ((List<datacolumn>)gridControl.ItemsSource).Find(x => x.ciblecolumn.ToLower() == property.Key.ToString().ToLower()).sourcecolumn;
                                                    DXMessageBox.Show("veuillez verifier format colonne ", nomprop);
                                                    pb.Close();
                                                    return;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Columns not listed in datacolumnetranges are plain
                                            // product fields and are assigned as they are, with
                                            // the same format check.
                                            var value = setmyvalue(produit, property.Key, property.Value);
                                            if (value == false)
                                            {
                                                var nomprop = ((List<datacolumn>)gridControl.ItemsSource).Find(x => x.ciblecolumn.ToLower() == property.Key.ToString().ToLower()).sourcecolumn;
                                                DXMessageBox.Show("veuillez verifier format colonne ", nomprop);
                                                pb.Close();
                                                return;
                                            }
                                        }
                                    }
                                }
                            }
                            // When only one VAT rate was given, the other side gets the same rate.
                            // For example, a row with only tvaachat 19 also gets tvavente 19. With
                            // both given, the list holds four entries and nothing is copied.
                            if (tva.Count == 2)
                            {
                                if (tva[0].ToString().Equals("tvaachat"))
                                {
                                    setmyvalue(produit, "tvavente", tva[1]);
                                }
                                else
                                {
                                    setmyvalue(produit, "tvaachat", tva[1]);
                                }
                            }
                            produittemp1 = (produit)produit;
                            // When only one of famille and sousfamille was mapped, the missing one
                            // is filled in from the other, matched by identical label.
                            if (frp.Count == 1)
                            {
                                if (frp[0] == "familleid")
                                {
                                    // Looks for a sous-famille whose label equals the family's
                                    // label, and otherwise creates one under that family.
                                    var frmp = context.familles.Where(x => x.familleid == produittemp1.familleid).FirstOrDefault();
                                    var frp1 = context.sousfamilles.Where(x => x.sousfamillelibelle == frmp.famillelibelle).FirstOrDefault();
                                    if (frp1 != null)
                                    {
                                        produittemp1.sousfamilleid = frp1.sousfamilleid;
                                    }
                                    else
                                    {
                                        sousfamille datafrp2 = new sousfamille();
                                        datafrp2.description = frmp.description;
                                        datafrp2.libellecourt = frmp.libellecourt;
                                        datafrp2.sousfamillelibelle = frmp.famillelibelle;
                                        datafrp2.familleid = frmp.familleid;
                                        var res = context.sousfamilles.Add(datafrp2);
                                        // SaveChanges is needed here so the generated
                                        // sousfamilleid can be stored on the product. The insert
                                        // stays inside the open transaction.
                                        context.SaveChanges();
                                        produittemp1.sousfamilleid = res.Entity.sousfamilleid;
                                    }
                                }
                                else if (frp[0] == "sousfamilleid")
                                {
                                    // This is the mirror case: a family whose label equals the
                                    // sous-famille's label is looked up, and otherwise created.
                                    var frmp = context.sousfamilles.Where(x => x.sousfamilleid == produittemp1.sousfamilleid).FirstOrDefault();
                                    var frp1 = context.familles.Where(x => x.famillelibelle == frmp.sousfamillelibelle).FirstOrDefault();
                                    if (frp1 != null)
                                    {
                                        produittemp1.familleid = frp1.familleid;
                                    }
                                    else
                                    {
                                        famille datafrp2 = new famille();
                                        datafrp2.description = frmp.description;
                                        datafrp2.libellecourt = frmp.libellecourt;
                                        datafrp2.famillelibelle = frmp.sousfamillelibelle;

                                        var res = context.familles.Add(datafrp2);
                                        context.SaveChanges();
                                        // The new family is saved at once so its generated id can
                                        // be placed on the product. It is not linked back to the
                                        // sous-famille.
                                        produittemp1.familleid = res.Entity.familleid;
                                    }
                                }
                            }
                            frp.Clear();
                            // The six rates and the two discounts are read as decimals. They drive
                            // both the tax-family lookup and the price formulas below.
                            tvaachat = Convert.ToDecimal(produittemp1.tvaachat);
                            tvavente = Convert.ToDecimal(produittemp1.tvavente);

                            dcachat = Convert.ToDecimal(produittemp1.dcachat);
                            fodecachat = Convert.ToDecimal(produittemp1.fodecachat);

                            var remach = Convert.ToDecimal(produittemp1.remise_achat);
                            var remvente = Convert.ToDecimal(produittemp1.remise_vente);

                            dcvente = Convert.ToDecimal(produittemp1.dcvente);
                            fodecvente = Convert.ToDecimal(produittemp1.fodecvente);

                            // A tax family is reused only when all six rates match exactly.
                            var tax = context.taxefamilles.Where(x => x.tvaachat == tvaachat && x.tvavente == tvavente
                            && x.dcachat == Convert.ToDecimal(dcachat) && x.fodecachat == Convert.ToDecimal(fodecachat)
                            && x.dcvente == Convert.ToDecimal(dcvente) && x.fodecvente == Convert.ToDecimal(fodecvente)).FirstOrDefault();
                            if (tax != null)
                            {
                                var ifamille = tax.taxefamilleid;
                                // The product is set through the dynamic reference, which is the
                                // same object as produittemp1, so the id stays on the product that
                                // is saved.
                                setmyvalue(produit, "taxefamilleid", ifamille);
                            }
                            else
                            {
                                // When no tax family matches the rates, a taxefamilleid already
                                // given in the row wins: its six rates replace the row's rates in
                                // the calculations and in what is saved.
                                var pt = context.taxefamilles.Where(x => x.taxefamilleid == produittemp1.taxefamilleid).FirstOrDefault();
                                if (pt != null)
                                {
                                    tvaachat = Convert.ToDecimal(pt.tvaachat);
                                    tvavente = Convert.ToDecimal(pt.tvavente);
                                    dcachat = Convert.ToDecimal(pt.dcachat);
                                    fodecachat = Convert.ToDecimal(pt.fodecachat);
                                    dcvente = Convert.ToDecimal(pt.dcvente);
                                    fodecvente = Convert.ToDecimal(pt.fodecvente);

                                }
                            }
                            var ttc_achat = produittemp1.ttc_achat;
                            var ttc_vente = produittemp1.ttc_vente;
                            var ht_achat = produittemp1.ht_achat;
                            var ht_vente = produittemp1.ht_vente;

                            var sachatttcFixe = Convert.ToDecimal(produittemp1.ttc_achat);
                            var sVentettcFixe = Convert.ToDecimal(produittemp1.ttc_vente);
                            var sAchatThtFixe = Convert.ToDecimal(produittemp1.ht_achat);
                            var sVenteThtFixe = Convert.ToDecimal(produittemp1.ht_vente);
                            decimal prixRevientFinal = 0, pmarge;

                            // A zero TTC purchase price means the price is computed forward from
                            // HT. Example: HT 100, dc 0, fodec 1, discount 10, VAT 19 gives a cost
                            // of 100 × 1.01 × 0.9 = 90.9 and a TTC of 90.9 × 1.19 = 108.171.
                            if (ttc_achat == 0)
                            {
                                prixRevientFinal = sAchatThtFixe * (1 + (dcachat + fodecachat) / 100) * (1 - remach / 100);
                                sachatttcFixe = sAchatThtFixe * (1 + (dcachat + fodecachat) / 100) * (1 - remach / 100) * (1 + tvaachat / 100);
                            }
                            else
                            {
                                // When TTC is given, HT is found by dividing by the same chain of
                                // factors, so a TTC of 108.171 with the rates above gives back
                                // 100. The cost price is then built from that HT.
                                sAchatThtFixe = sachatttcFixe / ((1 + (dcachat + fodecachat) / 100) * (1 - remach / 100) * (1 + tvaachat / 100));
                                prixRevientFinal = sAchatThtFixe * (1 + (dcachat + fodecachat) / 100) * (1 - remach / 100);
                            }

                            // Sale prices follow the same rule without a cost price. For example,
                            // HT 200 with fodec 1, discount 5 and VAT 7 gives 200 × 1.01 × 0.95 ×
                            // 1.07 = 205.333 TTC.
                            if (ttc_vente == 0)
                            {
                                sVentettcFixe = sVenteThtFixe * (1 + (dcvente + fodecvente) / 100) * (1 - remvente / 100) * (1 + tvavente / 100);
                            }
                            else
                            {
                                // The sale discount is part of this reverse formula too. For
                                // example, with dc, fodec and discount at 0 and VAT 19, a price of 119
                                // including tax gives 100 excluding tax.
                                sVenteThtFixe = sVentettcFixe / ((1 + (dcvente + fodecvente) / 100) * (1 - remvente / 100) * (1 + tvavente / 100));
                            }
                            //calcule marge
                            pmarge = prixRevientFinal > 0 ? ((sVenteThtFixe - prixRevientFinal) / prixRevientFinal) * 100 : 0;

                            // The margin above is the sale HT over the cost price, as a
                            // percentage, for example (100 − 90.9) / 90.9 × 100 ≈ 10.01, and it is
                            // 0 when the cost price is not positive. The computed prices and the
                            // rates actually used are written back so the stored product matches
                            // the calculation.
                            produittemp1.prix_revient = prixRevientFinal;
                            produittemp1.ttc_achat = sachatttcFixe;
                            produittemp1.ht_achat = sAchatThtFixe;
                            produittemp1.ttc_vente = sVentettcFixe;
                            produittemp1.ht_vente = sVenteThtFixe;
                            produittemp1.pmarge = pmarge;
                            produittemp1.dcachat = dcachat;
                            produittemp1.dcvente = dcvente;
                            produittemp1.fodecachat = fodecachat;
                            produittemp1.fodecvente = fodecvente;
                            produittemp1.remise_achat = remach;
                            produittemp1.remise_vente = remvente;
                            produittemp1.tvaachat = tvaachat;
                            produittemp1.tvavente = tvavente;
                            // The spreadsheet code is kept for the Produitcode match on the update
                            // path before the generated code replaces it.
                            var produitcodesource = produittemp1.produitcode;
                            produittemp1.produitcode = idproduit;
                            // The counter advances for every row that reaches this point,
                            // including rows later skipped as blank or existing. For example,
                            // "10000043" is used for this row and "10000044" for the next.
                            int prod = (int)Convert.ToInt64(idproduit);
                            prod++;
                            idproduit = prod.ToString();

                            if (typeopration == "Import")
                            {
                                try
                                {
                                    // Rows without a label are counted as blank and are not
                                    // inserted.
                                    if (produittemp1.produitlibelle == null || produittemp1.produitlibelle == "")
                                    {
                                        nbrecord4++;
                                        continue;
                                    }
                                    // A row counts as a duplicate only when the label, barcode2
                                    // and reference all match a stored product. Added rows are
                                    // only saved by the SaveChanges after the loop.
                                    var data = context.produits.Where(x => x.produitlibelle == produittemp1.produitlibelle && x.barcode2 == produittemp1.barcode2 && x.reference == produittemp1.reference).AsQueryable().FirstOrDefault();
                                    if (data == null)
                                    {
                                        context.produits.Add(produittemp1);
                                        nbrecord1++;
                                    }
                                    else
                                    {
                                        nbrecord3++;
                                    }
                                    fodec_tva.Clear();
                                }
                                catch (Exception exep)
                                {
                                    // A failure while adding a row shows the innermost exception
                                    // and returns without reaching the commit.
                                    DXMessageBox.Show((exep.InnerException ?? exep).ToString());
                                    pb.Close();
                                    return;
                                }
                            }
                            else
                            {
                                try
                                {
                                    produit mpro = null;
                                    // The match key comes from txtchamp: reference, the original
                                    // spreadsheet product code, or barcode2. Any other value finds
                                    // nothing, so the row is added as a new product.
                                    if (((DevExpress.Xpf.Editors.BaseEdit)txtchamp).EditValue.ToString() == "Reference")
                                    {
                                        mpro = context.produits.Where(x => x.reference == produittemp1.reference).AsQueryable().FirstOrDefault();
                                    }
                                    else if (((DevExpress.Xpf.Editors.BaseEdit)txtchamp).EditValue.ToString() == "Produitcode")
                                    {
                                        // produitcode was just replaced by the generated code, so
                                        // this lookup compares against the spreadsheet value kept
                                        // before that replacement.
                                        mpro = context.produits.Where(x => x.produitcode == produitcodesource).AsQueryable().FirstOrDefault();
                                    }
                                    else if (((DevExpress.Xpf.Editors.BaseEdit)txtchamp).EditValue.ToString() == "Codeabare")
                                    {
                                        mpro = context.produits.Where(x => x.barcode2 == produittemp1.barcode2).AsQueryable().FirstOrDefault();
                                    }

                                    // A matched product always gets the new cost price, margin and
                                    // discounts. Its purchase and sale prices are overwritten only
                                    // when txtchampmodifier names them.
                                    if (mpro != null)
                                    {
                                        mpro.prix_revient = produittemp1.prix_revient;
                                        if (((DevExpress.Xpf.Editors.BaseEdit)txtchampmodifier).EditValue.ToString() == "Prix Achat" || ((DevExpress.Xpf.Editors.BaseEdit)txtchampmodifier).EditValue.ToString() == "Prix Achat et Vente")
                                        {
                                            mpro.ttc_achat = produittemp1.ttc_achat;
                                            mpro.ht_achat = produittemp1.ht_achat;
                                        }
                                        if (((DevExpress.Xpf.Editors.BaseEdit)txtchampmodifier).EditValue.ToString() == "Prix Vente" || ((DevExpress.Xpf.Editors.BaseEdit)txtchampmodifier).EditValue.ToString() == "Prix Achat et Vente")
                                        {
                                            mpro.ttc_vente = produittemp1.ttc_vente;
                                            mpro.ht_vente = produittemp1.ht_vente;
                                        }
                                        mpro.pmarge = produittemp1.pmarge;
                                        mpro.remise_achat = produittemp1.remise_achat;
                                        mpro.remise_vente = produittemp1.remise_vente;
                                        // The changes are only staged on the context here and are
                                        // written by the single SaveChanges after the loop.
                                        context.produits.Update(mpro);
                                        nbrecord1++;


                                    }
                                    else
                                    {
                                        // An unmatched row is inserted as a new product with its
                                        // generated code and counted separately from the modified
                                        // rows.
                                        context.produits.Add(produittemp1);
                                        nbrecord2++;
                                    }
                                    fodec_tva.Clear();
                                }
                                catch (Exception exep)
                                {
                                    DXMessageBox.Show((exep.InnerException ?? exep).ToString());
                                    pb.Close();
                                    return;
                                }
                            }

                        }
                        // One SaveChanges writes all staged inserts and updates. The commit then
                        // makes them permanent together with any families created during the loop.
                        pb.Close();
                        context.SaveChanges();
                        context.Database.CommitTransaction();
                    }
                    catch (Exception e)
                    {
                        // After a rollback, the error is shown and the summary below is skipped.
                        context.Database.RollbackTransaction();
                        // The innermost exception is shown because it usually carries the database
                        // error behind a failed save.
                        DXMessageBox.Show((e.InnerException ?? e).ToString());
                        pb.Close();
                        return;
                    }
                    // On Import, nbrecord2 is never incremented, so the cancelled count in this
                    // message is always 0.
                    if (typeopration == "Import")
                    {

                        DXMessageBox.Show("import data avec success  nombre de record ajouter est " + nbrecord1
                            + " nombre de record annulée est " + nbrecord2 + "nombre de ligne existe " + nbrecord3
                            + " nombre de ligne vide " + nbrecord4);
                    }
                    else
                    {
                        // On update, the message reports modified matches and newly added rows.
                        DXMessageBox.Show(" nombre de record modifier est " + nbrecord1
                            + " nombre de record ajouter est " + nbrecord2);
                    }

                }
                // The window closes only after the summary message, so the return paths above
                // leave it open.
                pb.Close();
                this.Close();
            }
            catch { }
        }
    }
}
