/*
 * Handles the sale-line grid: it validates edited cells and keeps each Detailvente's unit prices,
 * totals and percentage reductions in step, and it manages the separate entry line Row0 with its
 * description box. A toolbar handler reads the clicked item's Tag and acts on the grid's current
 * line. It can open the description editor, product create or edit windows, product history, line
 * deletion, a line-detail editor or a colour editor. Modal windows are opened with ShowDialog, and
 * their Closed handlers reload the product lookup (remplirproduit) or the grid (remplirgriddet,
 * then myrefresh) so the view shows what was changed in them. Most methods catch and discard every
 * exception, so a failure ends the method silently.
 */
using Galvalia.Model;
using Galvalia.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DevExpress.Xpf.Grid;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Data;
using DevExpress.Xpf.Core;
using System.Windows.Interop;
using DevExpress.Mvvm.DataAnnotations;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views
{
    public partial class framedetvente : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Resets the entry line and moves keyboard focus to the first input the user should type
        /// into. editdescription also calls it after saving a grid line's text.
        /// </summary>
        public void focucednewrow()
        {
            try
            {
                // Row0 is replaced by a new object rather than cleared, so any earlier reference
                // to the old entry line keeps its values. The defaults are quantity 1, price 0 and
                // no product.
                Row0 = new Detailvente();
                Row0.produitid = null;
                Row0.qte = 1;
                Row0.prixht = 0;
                Row0.description = "";
                // If this changes the text, txtdescription_EditValueChanged writes the empty text
                // into the new Row0, which already holds "".
                txtdescription.EditValue = "";

                Myproduitid = null;
                // When Showlastprod is on, the previous product id (Ancienprodid) is preselected,
                // and focus goes to the product lookup whether or not an id exists.
                if (mydbinit.Showlastprod == true)
                {
                    Myproduitid = Ancienprodid;
                    if (Ancienprodid != null)
                    {
                        // The id is passed as text. A null Ancienprodid leaves Myproduitid null
                        // and selects nothing.
                        setproduitbycode(Ancienprodid.ToString());
                    }
                    lookproduct.Focus();
                }
                else if (lb_reference.Visibility == Visibility.Visible)
                {
                    txtreference.Focus();
                }
                else if (lb_code.Visibility == Visibility.Visible)
                {
                    txtcode.Focus();
                }
                else
                {
                    lookproduct.Focus();
                }

            }
            catch (Exception ex) {
            }
        }

        /// <summary>
        /// Opens the description dialog, either for the grid's current line (isrow0 false) or for
        /// the entry line Row0 (isrow0 true). Results are applied only when the dialog returns
        /// true.
        /// </summary>
        private void editdescription(bool isrow0 = false)
        {
            try
            {
                if (isrow0 == false)
                {
                    if (griddet.CurrentItem != null)
                    {
                        Detailvente rr = (Detailvente)(griddet.CurrentItem);
                        // rr.id.Value requires the current line to have an id.
                        var editWindow = new EditdescriptionView(rr, Mytypeid, Mydocumentid, rr.id.Value);
                        // The dialog is owned by the first open MetroWindow, if one exists, so it
                        // stays above that window. Without one it opens unowned.
                        var ww = Application.Current.Windows.OfType<MahApps.Metro.Controls.MetroWindow>().FirstOrDefault();
                        if (ww != null)
                        {
                            editWindow.Owner = ww;
                            editWindow.Topmost = true;
                        }
                        var dialogresult = editWindow.ShowDialog();
                        if (dialogresult == true)
                        {
                            // Each column is written only if the grid has it. SetCellValue updates
                            // the cell through the grid at the focused row handle.
                            var c1 = griddet.Columns.Where(x => x.FieldName == "description").FirstOrDefault();
                            if (c1 != null)
                            {
                                int rh = gridview.FocusedRowHandle;
                                griddet.SetCellValue(rh, c1, editWindow.txtdescription.Text);
                            }
                            var c2 = griddet.Columns.Where(x => x.FieldName == "descriptiontechnique").FirstOrDefault();
                            if (c2 != null)
                            {
                                int rh = gridview.FocusedRowHandle;
                                griddet.SetCellValue(rh, c2, editWindow.txtdescriptiontechnique.Text);
                            }
                            // The object is also set directly, so both fields hold the dialog text
                            // even when a column is missing from the grid.
                            rr.description = editWindow.txtdescription.Text;
                            rr.descriptiontechnique = editWindow.txtdescriptiontechnique.Text;
                            // The current item and focused handle are captured before
                            // focucednewrow, which moves focus to the entry controls. Restoring
                            // them afterwards keeps the edited line selected.
                            var b1 = griddet.CurrentItem;
                            int t1 = gridview.FocusedRowHandle;
                            griddet.RefreshRow(t1);
                            focucednewrow();
                            gridview.FocusedRowHandle = t1;
                            griddet.CurrentItem = b1;

                        }
                    }
                }
                else
                {
                    //  row 0
                    var editWindow = new EditdescriptionView(Row0, Mytypeid, Mydocumentid, 0);
                    var ww = Application.Current.Windows.OfType<MahApps.Metro.Controls.MetroWindow>().FirstOrDefault();
                    if (ww != null)
                    {
                        editWindow.Owner = ww;
                        editWindow.Topmost = true;
                    }
                    // For the entry line, only Row0 and the description box change, because the
                    // grid is not touched here.
                    var dialogresult = editWindow.ShowDialog();
                    if (dialogresult == true)
                    {
                        Row0.description = editWindow.txtdescription.Text;
                        Row0.descriptiontechnique = editWindow.txtdescriptiontechnique.Text;
                        // Setting the box raises txtdescription_EditValueChanged, which writes the
                        // same text into Row0.description again.
                        txtdescription.Text = editWindow.txtdescription.Text;
                    }
                }
            }
            catch (Exception ex) { }
        }
        /// <summary>
        /// Recomputes the net and TTC figures from the gross ones already on rr. Because
        /// Detailvente is a reference type, `in` only stops rr from being reassigned; its property
        /// changes reach the bound line.
        /// </summary>
        private void calculprix(in Detailvente rr, string colname, decimal colvalue)
        {
            try
            {
                // The two reductions are percentages applied one after the other. For example,
                // totalht 100 with remise 10 and remise2 5 gives 100 × 0.9 × 0.95 = 85.5.
                rr.totalhtnet = rr.totalht * (1 - rr.remise / 100) * (1 - rr.remise2 / 100);
                // When the edited column is totalttc, the typed total is kept instead of being
                // rebuilt as prixttc × qte.
                rr.totalttc = colname != "totalttc" ? rr.prixttc * rr.qte : rr.totalttc;
                rr.totalttcnet = rr.totalttc * (1 - rr.remise / 100) * (1 - (rr.remise2) / 100);
                rr.prixttcnet = rr.prixttc * (1 - rr.remise / 100) * (1 - (rr.remise2) / 100);
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Validates one edited cell and rewrites the related amounts on the same Detailvente.
        /// Setting e.IsValid to false rejects the value in the grid.
        /// </summary>
        private void gridview_ValidateCell(object sender, GridCellValidationEventArgs e)
        {
            try
            {
                bool valid = false;
                Detailvente rr = (Detailvente)(e.Row);
                decimal colvalue = 0, result = 0;
                switch (e.Column.FieldName)
                {
                    case "qte":
                        // Quantity must parse and be above zero. Zero or negative quantities are
                        // rejected before any amount changes.
                        valid = decimal.TryParse(e.Value.ToString(), out result);
                        e.IsValid = valid && result > 0;
                        if (!e.IsValid) break;
                        // The row is updated only when the value is valid.
                        colvalue = Convert.ToDecimal(e.Value);
                        rr.qte = colvalue;
                        // The gross total follows quantity × unit price. calculprix then derives
                        // the TTC and net values.
                        rr.totalht = rr.qte * rr.prixht;
                        calculprix(in rr, e.Column.FieldName, colvalue);
                        break;
                    case "prixht":
                        // A unit price edit sets the HT total and the TTC unit price.
                        valid = decimal.TryParse(e.Value.ToString(), out result);
                        e.IsValid = valid;
                        colvalue = Convert.ToDecimal(e.Value);
                        rr.prixht = colvalue;
                        rr.totalht = rr.qte * rr.prixht;
                        // The TTC unit price multiplies by (1 + (dc + fodec)/100) and then by (1 +
                        // tva/100). For example, prixht 100 with dc 1, fodec 1 and tva 19 gives
                        // 100 × 1.02 × 1.19 = 121.38.
                        rr.prixttc = rr.prixht * (1 + ((rr.dc + rr.fodec) / 100)) * (1 + rr.tva / 100);
                        calculprix(in rr, e.Column.FieldName, colvalue);
                        break;
                    case "remise":
                        valid = decimal.TryParse(e.Value.ToString(), out result);
                        // Both reductions are limited to 0–100 inclusive. An invalid value breaks
                        // out before the line is changed.
                        e.IsValid = valid && result >= 0 && result <= 100;
                        if (!e.IsValid) break;
                        colvalue = Convert.ToDecimal(e.Value);
                        rr.remise = colvalue;
                        calculprix(in rr, e.Column.FieldName, colvalue);
                        break;
                    case "remise2":
                        valid = decimal.TryParse(e.Value.ToString(), out result);
                        e.IsValid = valid && result >= 0 && result <= 100;
                        if (!e.IsValid) break;
                        colvalue = Convert.ToDecimal(e.Value);
                        rr.remise2 = colvalue;
                        calculprix(in rr, e.Column.FieldName, colvalue);
                        break;
                    case "totalht":
                        valid = decimal.TryParse(e.Value.ToString(), out result);
                        e.IsValid = valid;
                        colvalue = Convert.ToDecimal(e.Value);
                        rr.totalht = colvalue;
                        // A total edit is spread back over the quantity to get the unit price.
                        rr.prixht = rr.totalht / rr.qte;
                        rr.prixttc = rr.prixht * (1 + ((rr.dc + rr.fodec) / 100)) * (1 + rr.tva / 100);
                        calculprix(in rr, e.Column.FieldName, colvalue);
                        break;
                    case "prixttc":
                        valid = decimal.TryParse(e.Value.ToString(), out result);
                        e.IsValid = valid;
                        colvalue = Convert.ToDecimal(e.Value);
                        rr.prixttc = colvalue;
                        // The TTC unit price is converted to a total and then back to HT by
                        // dividing out both factors. For example, 121.38 × 2 = 242.76, then 242.76
                        // / 1.2138 = 200 HT, which gives prixht 100.
                        rr.totalttc = colvalue * rr.qte;
                        rr.prixttc = rr.totalttc / rr.qte;
                        rr.totalht = rr.totalttc / ((1 + ((rr.dc + rr.fodec) / 100)) * (1 + rr.tva / 100));
                        rr.prixht = rr.totalht / rr.qte;
                        calculprix(in rr, e.Column.FieldName, colvalue);
                        break;
                    case "totalttc":
                        valid = decimal.TryParse(e.Value.ToString(), out result);
                        e.IsValid = valid;
                        colvalue = Convert.ToDecimal(e.Value);
                        rr.totalttc = colvalue;
                        // The typed TTC total gives the unit TTC and the HT values. calculprix
                        // keeps this total because colname is "totalttc".
                        rr.prixttc = rr.totalttc / rr.qte;
                        rr.totalht = rr.totalttc / ((1 + ((rr.dc + rr.fodec) / 100)) * (1 + rr.tva / 100));
                        rr.prixht = rr.totalht / rr.qte;
                        calculprix(in rr, e.Column.FieldName, colvalue);
                        break;
                    // For net edits, calculprix is not called: the typed net is kept, and the
                    // gross values or the reduction are adjusted around it.
                    case "totalttcnet":
                        valid = decimal.TryParse(e.Value.ToString(), out result);
                        e.IsValid = valid;
                        colvalue = Convert.ToDecimal(e.Value);
                        rr.totalttcnet = colvalue;
                        rr.prixttcnet = rr.totalttcnet / rr.qte;
                        rr.totalhtnet = rr.totalttcnet / ((1 + ((rr.dc + rr.fodec) / 100)) * (1 + rr.tva / 100));
                        // A net above the gross total cannot come from a reduction. The gross
                        // total is raised to the net, both reductions are cleared, and the HT
                        // values are rebuilt from it.
                        if (rr.totalttc < rr.totalttcnet)
                        {
                            rr.totalttc = rr.totalttcnet;
                            rr.prixttc = rr.totalttcnet / rr.qte;
                            rr.remise = 0;
                            rr.remise2 = 0;
                            rr.totalht = rr.totalttc / ((1 + ((rr.dc + rr.fodec) / 100)) * (1 + rr.tva / 100));
                            rr.prixht = rr.totalht / rr.qte;

                        }
                        else if (rr.totalttc == 0)
                        {
                            rr.remise = 0;
                            rr.totalttc = rr.totalttcnet;
                            rr.prixttc = rr.totalttcnet / rr.qte;
                            rr.remise = 0;
                            rr.remise2 = 0;
                            rr.totalht = rr.totalttc / ((1 + ((rr.dc + rr.fodec) / 100)) * (1 + rr.tva / 100));
                            rr.prixht = rr.totalht / rr.qte;

                        }
                        else
                        {
                            // All of the reduction is put into remise and remise2 is cleared. For
                            // example, totalttc 200 with a net of 150 gives (1 − 0.75) × 100 = 25.
                            rr.remise = (1 - rr.totalttcnet / rr.totalttc) * 100;
                            rr.remise2 = 0;
                        }
                        break;
                    // The same three cases as the net total are used, starting from the unit net
                    // multiplied by qte.
                    case "prixttcnet":
                        valid = decimal.TryParse(e.Value.ToString(), out result);
                        e.IsValid = valid;
                        colvalue = Convert.ToDecimal(e.Value);
                        rr.prixttcnet = colvalue;
                        rr.totalttcnet = colvalue * rr.qte;
                        rr.totalhtnet = rr.totalttcnet / ((1 + ((rr.dc + rr.fodec) / 100)) * (1 + rr.tva / 100));
                        if (rr.totalttc < rr.totalttcnet)
                        {
                            rr.totalttc = rr.totalttcnet;
                            rr.prixttc = rr.totalttcnet / rr.qte;
                            rr.remise = 0;
                            rr.remise2 = 0;
                            rr.totalht = rr.totalttc / ((1 + ((rr.dc + rr.fodec) / 100)) * (1 + rr.tva / 100));
                            rr.prixht = rr.totalht / rr.qte;

                        }
                        else if (rr.totalttc == 0)
                        {
                            rr.remise = 0;
                            rr.totalttc = rr.totalttcnet;
                            rr.prixttc = rr.totalttcnet / rr.qte;
                            rr.remise = 0;
                            rr.remise2 = 0;
                            rr.totalht = rr.totalttc / ((1 + ((rr.dc + rr.fodec) / 100)) * (1 + rr.tva / 100));
                            rr.prixht = rr.totalht / rr.qte;

                        }
                        else
                        {
                            rr.remise = (1 - rr.totalttcnet / rr.totalttc) * 100;
                            rr.remise2 = 0;
                        }
                        break;
                    // The net HT edit works on the HT side, so it compares with totalht. The net
                    // TTC is built by multiplying in both tax factors.
                    case "totalhtnet":
                        valid = decimal.TryParse(e.Value.ToString(), out result);
                        e.IsValid = valid;
                        colvalue = Convert.ToDecimal(e.Value);
                        rr.totalhtnet = colvalue;
                        rr.totalttcnet = rr.totalhtnet * (1 + ((rr.dc + rr.fodec) / 100)) * (1 + rr.tva / 100);
                        rr.prixttcnet = rr.totalttcnet / rr.qte;
                        // A net above gross, or a zero gross, resets the gross HT and TTC values
                        // to the net ones and clears both reductions.
                        if (rr.totalht < rr.totalhtnet)
                        {
                            rr.totalttc = rr.totalttcnet;
                            rr.prixttc = rr.totalttcnet / rr.qte;
                            rr.remise = 0;
                            rr.remise2 = 0;
                            rr.totalht = rr.totalhtnet;
                            rr.prixht = rr.totalht / rr.qte;

                        }
                        else if (rr.totalht == 0)
                        {
                            rr.totalht = rr.totalhtnet;
                            rr.prixht = rr.totalht / rr.qte;
                            rr.totalttc = rr.totalttcnet;
                            rr.prixttc = rr.totalttcnet / rr.qte;
                            rr.remise = 0;
                            rr.remise2 = 0;
                        }
                        else
                        {
                            // For example, totalht 200 with a net HT of 150 gives remise 25.
                            rr.remise = (1 - rr.totalhtnet / rr.totalht) * 100;
                            rr.remise2 = 0;
                        }
                        break;
                }
            }
            catch (Exception ex) { }
        }
        /// <summary>
        /// Keeps Row0.description in step with the box. A null value is stored as an empty string.
        /// </summary>
        private void txtdescription_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                if (e.NewValue != null)
                {
                    Row0.description = e.NewValue.ToString();
                }
                else
                {
                    Row0.description = "";
                }
            }
            catch (Exception ex) { }
        }
        private void txtdescription_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Keyboard.IsKeyDown checks the live key state, so F4 opens the entry-line
                // description editor. Marking the event handled stops further key processing.
                if (Keyboard.IsKeyDown(Key.F4))
                {
                    e.Handled = true;
                    editdescription(true);
                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Opens a maximized modal window hosting produitView(1) on a new ProduitViewModel whose
        /// parent is this control.
        /// </summary>
        private void AddProduit()
        {
            try
            {
                DevExpress.Mvvm.ViewModel.ViewModelInitInfo seed = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo();
                seed.UnitOfWorkFactory = null;
                seed.IsSharedTreeRoot = false;
                // The tag includes the current long date, so new-product view models opened on
                // different days get different tags.
                string tag = "produitViewNew" + System.DateTime.Now.ToLongDateString();
                ProduitViewModel Prodvm = ProduitViewModel.Create(null, seed, tag, null, 1, false);
                Prodvm.ParentViewModel = this;
                wdd = new Window();
                wdd.DataContext = Prodvm;
                var produit = new produitView(1);
                produit.DataContext = Prodvm;
                wdd.Content = produit;
                wdd.WindowState = WindowState.Maximized;
                wdd.Title = string.Format("Nouveau Produit");
                // On close, the sale-product lookup is reloaded so a newly created product can be
                // chosen. The handler is attached before ShowDialog, which blocks until the window
                // closes.
                wdd.Closed += Wdd_Closed;
                wdd.ShowDialog();

            }
            catch (Exception ex) { }
        }

        public void remplirproduit()
        {
            try
            {
                // Only products with isvente true are loaded, sorted by produitcode. AsNoTracking
                // reads them without change tracking, and the property notification rebinds the
                // lookup to the new collection.
                LookUpproduits = new ObservableCollection<produitsview>(mycontext.produitsviews.AsNoTracking().Where(x => x.isvente == true).OrderBy(v => v.produitcode));
                RaisePropertyChanged(nameof(LookUpproduits));

            }
            catch (Exception ex) { }
        }

        private void Wdd_Closed(object sender, EventArgs e)
        {
            try
            {
                remplirproduit();
            }
            catch (Exception ex) { }
        }
        /// <summary>
        /// Opens the product with the given id in produitView(2), with the view model's PrimaryKey
        /// set to that id. It reuses the field wdd and the same reload-on-close handler as
        /// AddProduit.
        /// </summary>
        private void EditProduit(long produitid, string libelle)
        {
            try
            {

                DevExpress.Mvvm.ViewModel.ViewModelInitInfo seed = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo();
                seed.PrimaryKey = produitid;
                seed.UnitOfWorkFactory = null;
                seed.IsSharedTreeRoot = false;
                string tag = string.Format("Produit {0}", produitid);
                ProduitViewModel.Create(null, seed, tag, null, 1, false).ParentViewModel = this;
                ProduitViewModel Prodvm = ProduitViewModel.Create(null, seed, tag, null, 1, false);
                Prodvm.ParentViewModel = this;
                wdd = new Window();
                wdd.DataContext = Prodvm;
                var produit = new produitView(2);
                produit.DataContext = Prodvm;
                wdd.Content = produit;
                wdd.WindowState = WindowState.Maximized;
                wdd.Title = string.Format("Produit {0}", libelle);
                wdd.Closed += Wdd_Closed;
                wdd.ShowDialog();
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Opens the product history dialog. It does nothing for a null product or an id of zero or
        /// less.
        /// </summary>
        public void ShowMyJournal(produitsview prod,long docid,long clientid,int typeid)
        {
            try
            {
                if (prod == null)
                {
                    return;
                }
                if(prod.produitid <=0)
                {
                    return ;
                }
               // The dialog receives the document, type, title, product and client through this
               // keyed dictionary.
               Dictionary<string, object> param = new Dictionary<string, object>() {
                { "documentid", docid },
                { "typeid", typeid },
                { "Mytitle",  "Historique Vente : " + prod.produitlibelle },
                { "prodid",  prod.produitid },
                { "clientid", clientid }
                };
                var dlg = new historiqueproduitView(param);
                dlg.ShowDialog();
            }
            catch (Exception ex) { }
        }
        /// <summary>
        /// Dispatches toolbar actions by the clicked item's Tag text. An item without a Tag does
        /// nothing.
        /// </summary>
        private void BarButtonItem_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            try
            {
                var s = e.Item.Tag;
                if (s == null) { return; }
                long prodid = 0;
                produitsview prod = null;
                // prodid and prod are filled only when the current line has a product. prod comes
                // from LookUpproduits, so it is null for products missing from that list.
                var ri = griddet.CurrentItem as Detailvente;
                if (ri != null)
                {
                    if (ri.produitid != null)
                    {
                        prodid =(long) ri.produitid;
                        prod = LookUpproduits.Where(x => x.produitid == prodid).FirstOrDefault();
                    }

                }
                switch (s.ToString())
                {
                    case "0":

                        editdescription();
                        break;
                    // Creating a product does not depend on the current line.
                    case "1":
                        AddProduit();
                        break;
                    case "2":
                        if (prodid == 0)
                        {
                            return;
                        }
                        // prod can still be null here when the product is not in the sale-only
                        // lookup list, so the id is taken from the line.
                        EditProduit(prodid, prod?.produitlibelle);
                        break;
                    case "3":
                        //produits infos
                        if (prod == null)
                        {
                            return;
                        }
                        // The history call passes typeid 2 and the client of the current entity.
                        ShowMyJournal(prod, Mydocumentid, Entity.clientid, 2);
                        break;
                    case "4":
                        // Delete reuses the delete button handler with no routed event arguments.
                        btdelete_Click(sender, null);
                        break;
                    case "5":
                        var rj = griddet.CurrentItem;
                        if (rj == null)
                        {
                            return;
                        }
                        var rl = (Detailvente)rj;
                        // A line whose qte equals qtetrans shows a message and opens no editor.
                        if (rl.qte == rl.qtetrans)
                        {
                            DXMessageBox.Show("Modification impossible ,bl facturé");
                            return;
                        }
                        editBuPipup(rl);
                        break;
                    case "6":
                        editdetcolor();
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Opens piecedetaille for the given line in a modal window, passing this control to it.
        /// Closing it reloads the grid.
        /// </summary>
        public void editBuPipup(Detailvente vv)
        {
            try
            {
                if (vv == null)
                {
                    return;
                }
                piecedetaille piecedetaille = new piecedetaille(vv, false, null, this);
                // The Closed handler is attached before ShowDialog, because ShowDialog returns
                // only after the window has closed.
                piecedetaille.Closed += Pdet_Closed;
                piecedetaille.ShowDialog();
            }
            catch (Exception ex)
            {
            }
        }
        private void Pdet_Closed(object sender, EventArgs e)
        {
            try
            {
                // The grid is reloaded first, then myrefresh runs on the new data.
                remplirgriddet();
                myrefresh();
            }
            catch (Exception ex) { }
        }
        public ObservableCollection<Detailvente> Listedets
        {
            get { return _Listedets; }
            set
            {
                // The collection is compared by reference, so assigning the same instance raises
                // no change notification, while any new instance does.
                if (_Listedets == value)
                    return;
                _Listedets = value;
                RaisePropertyChanged("Listedets");
            }
        }

     
        private void btaddrow0_KeyDown(object sender, KeyEventArgs e)
        {
           
        }
    }
}
