/*
 * Handles the detail grid of a sales document inside the framedetachat control. It validates
 * edited cells and recomputes the linked quantity, price, total and discount fields of a
 * Detailvente row, mostly handing off to calculprix afterwards. Toolbar buttons, routed by their
 * Tag, open product creation, product editing, sales history and line-detail dialogs, and the
 * close handlers of those dialogs reload the product lookup or the grid. Line deletion uses
 * Mytypeid to pick the detbonsorties or detbonentrees table, runs inside its own transaction, and
 * is followed by remplirgriddet and myrefresh. Most methods wrap their body in a try with an empty
 * catch, so failures leave the screen as it was and show no message.
 */
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using FastReport;
using Galvalia.Model;
using Galvalia.Properties;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Collections.ObjectModel;

namespace Galvalia.Views
{
    public partial class framedetachat : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Switches on the edited column's field name. Each case parses the value, sets e.IsValid,
        /// writes the value to the row and derives the dependent fields from it. The tax factor
        /// used throughout is (1 + (dc + fodec) / 100) * (1 + tva / 100). Any exception ends the
        /// method silently in the empty catch, and fields already assigned keep their new values.
        /// This includes a null e.Value failing on ToString and a division by a zero qte.
        /// </summary>
        private void gridview_ValidateCell(object sender, GridCellValidationEventArgs e)
        {
            try
            {
               
                var valeur = false;
                // The cast assumes every grid row is a Detailvente; any other row type throws, and
                // the catch absorbs it.
                Detailvente ed = (Detailvente)e.Row;
                decimal dec = 0;
                decimal dec2 = 0;

                switch (e.Column.FieldName)
                {
                    case "qte":
                        valeur = decimal.TryParse(e.Value.ToString(), out dec2);   // true  si numeric si non false
                        // IsValid only flags the cell, so the case is left as soon as the value is
                        // flagged invalid, before the row is touched. A numeric zero or negative
                        // quantity is therefore never written to the row.
                        e.IsValid = (!valeur || (dec2 <= 0)) ? false : true;
                        if (!e.IsValid) break;

                        dec = Convert.ToDecimal(e.Value);
                        ed.qte = dec;
                        // The line total follows the new quantity before calculprix runs, e.g. qte
                        // 3 and prixht 100 give totalht 300.
                        ed.totalht = ed.qte * ed.prixht;
                        calculprix(ed, e.Column.FieldName, dec);
                        break;
                    case "prixht":

                        valeur = decimal.TryParse(e.Value.ToString(), out dec2);   // true  si numeric si non false
                        e.IsValid = !valeur ? false : true;
                        dec = Convert.ToDecimal(e.Value);
                        ed.prixht = dec;
                        ed.totalht = ed.qte * ed.prixht;
                        // The unit price with taxes applies the tax factor to the unit price
                        // without taxes, e.g. prixht 100, dc 0, fodec 1 and tva 19 give 100 × 1.01
                        // × 1.19 = 120.19.
                        ed.prixttc = ed.prixht * (1 + ((ed.dc + ed.fodec) / 100)) * (1 + (ed.tva) / 100);
                        calculprix(ed, e.Column.FieldName, dec);
                        break;
                    case "remise":

                        valeur = decimal.TryParse(e.Value.ToString(), out dec2);   // true  si numeric si non false
                        // A discount is a percentage, and both ends are inclusive: 0 and 100 pass,
                        // while -1 and 100.5 are flagged.
                        e.IsValid = (!valeur || (dec2 < 0) || (dec2 > 100)) ? false : true;
                        if (!e.IsValid) break;
                        dec = Convert.ToDecimal(e.Value);
                        ed.remise = dec;
                        
                        // Only remise itself is stored here. calculprix gets the column name so it
                        // knows which field changed.
                        calculprix(ed, e.Column.FieldName, dec);

                        break;
                    case "remise2":
                        valeur = decimal.TryParse(e.Value.ToString(), out dec2);   // true  si numeric si non false
                        e.IsValid = (!valeur || (dec2 < 0) || (dec2 > 100)) ? false : true;
                        if (!e.IsValid) break;

                        dec = Convert.ToDecimal(e.Value);
                        ed.remise2 = dec;
                       
                        calculprix(ed, e.Column.FieldName, dec);
                        break;
                    case "totalht":

                        valeur = decimal.TryParse(e.Value.ToString(), out dec2);   // true  si numeric si non false
                        e.IsValid = !valeur ? false : true;

                        dec = Convert.ToDecimal(e.Value);
                        ed.totalht = dec;
                        // The unit price is derived back from the typed total, e.g. 300 / qte 3 =
                        // 100.
                        ed.prixht = ed.totalht / ed.qte;
                        ed.prixttc = ed.prixht * (1 + ((ed.dc + ed.fodec) / 100)) * (1 + (ed.tva) / 100);

                        calculprix(ed, e.Column.FieldName, dec);
                        break;
                    case "prixttc":
                        valeur = decimal.TryParse(e.Value.ToString(), out dec2);   // true  si numeric si non false
                        e.IsValid = !valeur ? false : true;

                        dec = Convert.ToDecimal(e.Value);
                        ed.prixttc = dec;

                        // The gross total comes from the unit price times qte, and prixttc is then
                        // divided back from it. The total without taxes removes the tax factor:
                        // 120.19 with qte 2 gives 240.38, then 240.38 / 1.2019 = 200, so prixht =
                        // 100.
                        ed.totalttc = dec * ed.qte;
                        ed.prixttc = ed.totalttc / ed.qte;
                        ed.totalht = ed.totalttc / ((1 + ((ed.dc + ed.fodec) / 100)) * (1 + (ed.tva) / 100));
                        ed.prixht = ed.totalht / ed.qte;
                       

                        calculprix(ed, e.Column.FieldName, dec);
                        break;
                    case "totalttc":
                        valeur = decimal.TryParse(e.Value.ToString(), out dec2);   // true  si numeric si non false
                        e.IsValid = !valeur ? false : true;

                        dec = Convert.ToDecimal(e.Value);
                        ed.totalttc = dec;
                        // Same order as the prixttc case, but starting from the total, so unit
                        // prices come from dividing by qte.
                        ed.prixttc = ed.totalttc / ed.qte;
                        ed.totalht = ed.totalttc / ((1 + ((ed.dc + ed.fodec) / 100)) * (1 + (ed.tva) / 100)); ;
                        ed.prixht = ed.totalht / ed.qte;
                       
                        calculprix(ed, e.Column.FieldName, dec);
                        break;
                    case "totalttcnet":
                        valeur = decimal.TryParse(e.Value.ToString(), out dec2);   // true  si numeric si non false
                        e.IsValid = !valeur ? false : true;

                        dec = Convert.ToDecimal(e.Value);
                        ed.totalttcnet = dec;
                        // The net unit price and the net total without taxes are derived from the
                        // typed net total with the same tax factor.
                        ed.prixttcnet = ed.totalttcnet / ed.qte;
                        ed.totalhtnet = ed.totalttcnet / ((1 + ((ed.dc + ed.fodec) / 100)) * (1 + (ed.tva) / 100));      


                        // A net total above the gross total lifts the gross fields up to the net
                        // and clears both discounts, so no negative discount is ever stored.
                        if (ed.totalttc < ed.totalttcnet)
                        {
                            ed.totalttc = ed.totalttcnet;
                            ed.prixttc = ed.totalttcnet / ed.qte;
                            ed.remise = 0;
                            ed.remise2 = 0;
                            ed.totalht = ed.totalttc / ((1 + ((ed.dc + ed.fodec) / 100)) * (1 + (ed.tva) / 100));
                            ed.prixht = ed.totalht / ed.qte;
                            
                        }
                        else if (ed.totalttc == 0)
                        {
                            // With a zero gross total there is nothing to divide by for a ratio,
                            // so the gross fields are copied from the net ones and both discounts
                            // are set to zero.
                            ed.remise = 0;
                            ed.totalttc = ed.totalttcnet;
                            ed.prixttc = ed.totalttcnet / ed.qte;
                            ed.remise = 0;
                            ed.remise2 = 0;
                            ed.totalht = ed.totalttc / ((1 + ((ed.dc + ed.fodec) / 100)) * (1 + (ed.tva) / 100));
                            ed.prixht = ed.totalht / ed.qte;
                          

                        }
                        else
                        {
                            // The whole reduction is expressed in remise, and remise2 is cleared,
                            // e.g. totalttc 200 and totalttcnet 150 give (1 − 0.75) × 100 = 25.
                            ed.remise = (1 - ed.totalttcnet / ed.totalttc) * 100;
                            ed.remise2 = 0;
                         
                        }

                        // The net cases set the discount fields directly in these branches and do
                        // not call calculprix.
                        break;
                    case "prixttcnet":
                        valeur = decimal.TryParse(e.Value.ToString(), out dec2);   // true  si numeric si non false
                        e.IsValid = !valeur ? false : true;

                        dec = Convert.ToDecimal(e.Value);
                        ed.prixttcnet = dec;
                        // The net total comes from the unit net price times qte, then the same
                        // three branches as for totalttcnet follow.
                        ed.totalttcnet = dec * ed.qte;
                        ed.totalhtnet = ed.totalttcnet / ((1 + ((ed.dc + ed.fodec) / 100)) * (1 + (ed.tva) / 100));    

                        if (ed.totalttc < ed.totalttcnet)
                        {
                            ed.totalttc = ed.totalttcnet;
                            ed.prixttc = ed.totalttcnet / ed.qte;
                            ed.remise = 0;
                            ed.remise2 = 0;
                            ed.totalht = ed.totalttc / ((1 + ((ed.dc + ed.fodec) / 100)) * (1 + (ed.tva) / 100));
                            ed.prixht = ed.totalht / ed.qte;
                        }
                        else if (ed.totalttc == 0)
                        {
                            ed.remise = 0;
                            ed.totalttc = ed.totalttcnet;
                            ed.prixttc = ed.totalttcnet / ed.qte;
                            ed.remise = 0;
                            ed.remise2 = 0;
                            ed.totalht = ed.totalttc / ((1 + ((ed.dc + ed.fodec) / 100)) * (1 + (ed.tva) / 100));
                            ed.prixht = ed.totalht / ed.qte;

                        }
                        else
                        {
                            ed.remise = (1 - ed.totalttcnet / ed.totalttc) * 100;
                            ed.remise2 = 0;
                        }

                        break;
                    case "totalhtnet":
                        valeur = decimal.TryParse(e.Value.ToString(), out dec2);   // true  si numeric si non false
                        e.IsValid = !valeur ? false : true;

                        dec = Convert.ToDecimal(e.Value);
                        ed.totalhtnet = dec;
                        // This case works upward from the net total without taxes to the net total
                        // with taxes. Its branches compare against totalht rather than totalttc.
                        ed.totalttcnet = ed.totalhtnet * (1 + ((ed.dc + ed.fodec) / 100)) * (1 + (ed.tva) / 100);    
                        ed.prixttcnet = ed.totalttcnet / ed.qte;

                        // A net amount above the gross amount copies the net figures into the
                        // gross ones and clears both discounts.
                        if (ed.totalht < ed.totalhtnet)
                        {
                            ed.totalttc = ed.totalttcnet;
                            ed.prixttc = ed.totalttcnet / ed.qte;
                            ed.remise = 0;
                            ed.remise2 = 0;
                            ed.totalht = ed.totalhtnet;
                            ed.prixht = ed.totalht / ed.qte;
                          
                        }
                        else  if (ed.totalht == 0)
                        {
                            // A zero gross amount cannot be used as a divisor, so the gross fields
                            // take the net values.
                            ed.totalht = ed.totalhtnet;
                            ed.prixht = ed.totalht / ed.qte;
                            ed.totalttc = ed.totalttcnet;
                            ed.prixttc = ed.totalttcnet / ed.qte;
                            ed.remise = 0;
                            ed.remise2 = 0;
                        }
                        else
                        {
                            // The discount is the share removed from the amount without taxes,
                            // e.g. totalht 200 and totalhtnet 180 give 10.
                            ed.remise = (1 - ed.totalhtnet / ed.totalht) * 100;
                            ed.remise2 = 0;
                        }
                        break;

                }
            }
            catch (Exception)
            {


            }
        }
        /// <summary>
        /// Mirrors the description editor into Row0. A null value becomes an empty string, so
        /// description is never set to null here.
        /// </summary>
        private void txtdescription_EditValueChanged(object sender, EditValueChangedEventArgs e)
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
            catch (Exception)
            {


            }
        }
        private void txtdescription_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // This reads the live keyboard state of F4 instead of e.Key. Setting Handled stops
                // the editor from acting on the key before the description editor opens in mode
                // true.
                if (Keyboard.IsKeyDown(Key.F4))
                {
                    e.Handled = true;
                    editdescription(true);
                }
            }
            catch (Exception)
            {


            }
        }
        private void AddProduit()
        {
            try
            {

                // No PrimaryKey is given, so the view model starts without an existing product.
                ViewModelInitInfo seed = new ViewModelInitInfo
                {
                    UnitOfWorkFactory = null,
                    IsSharedTreeRoot = false,
                };

                // The tag carries only the date text, so products created on the same day share
                // the same tag.
                String tag = "produitViewNew" + DateTime.Now.ToLongDateString();
                var itemViewModel = ProduitViewModel.Create(null, seed, tag, null, 1, false);
                itemViewModel.ParentViewModel = this;


                wdd = new Window
                {
                    DataContext = itemViewModel,
                    Content = new produitView(1) { DataContext = itemViewModel },
                    WindowState = WindowState.Maximized,
                    Title = string.Format("Nouveau Produit")
                };
                // The Closed handler is attached before ShowDialog, which blocks until the window
                // closes. The handler then reloads the lookup, so a newly created product can be
                // picked in the grid.
                wdd.Closed += Wdd_Closed; ;
                wdd.ShowDialog();
            }
            catch (Exception)
            {


            }

        }
        public void remplirproduit()
        {

            try
            {
              
                // Reads the view without change tracking, keeps only products with isvente true
                // and orders them by code. The collection is replaced by a new instance, so the
                // property change must be raised for bindings to pick it up.
                LookUpproduits = new ObservableCollection<produitsview>(mycontext.produitsviews.AsNoTracking().Where(x => x.isvente == true).OrderBy(v => v.produitcode));
                RaisePropertyChanged("LookUpproduits");

            }
            catch (Exception)
            {


            }
        }
        /// <summary>
        /// Runs when either product window closes and reloads the lookup, so creations or edits
        /// show in the grid.
        /// </summary>
        private void Wdd_Closed(object sender, EventArgs e)
        {

            try
            {
                remplirproduit();

            }
            catch (Exception)
            {


            }


        }
        private void EditProduit(Int64 produitid, String libelle)
        {

            try
            {
                // PrimaryKey makes the view model load the existing product, and produitView is
                // opened with 2 where AddProduit uses 1.
                ViewModelInitInfo seed = new ViewModelInitInfo
                {
                    PrimaryKey = produitid,
                    UnitOfWorkFactory = null,
                    IsSharedTreeRoot = false
                };

                String tag = string.Format("Produit {0}", produitid);
                ProduitViewModel.Create(null, seed, tag, null, 1, false).ParentViewModel = this;
                var itemViewModel = ProduitViewModel.Create(null, seed, tag, null, 1, false);
                itemViewModel.ParentViewModel = this;
                wdd = new Window
                {
                    DataContext = itemViewModel,
                    Content = new produitView(2) { DataContext = itemViewModel },
                    WindowState = WindowState.Maximized,
                    Title = string.Format("Produit {0}", libelle)
                };
                wdd.Closed += Wdd_Closed;
                wdd.ShowDialog();
            }
            catch (Exception)
            {


            }
        }
        /// <summary>
        /// Opens the product history dialog modally. The parameters are passed by name in a
        /// dictionary.
        /// </summary>
        public void ShowMyJournal(produitsview prod, Int64 docid, Int64 clientid, int typeid)
        {
            try
            {
                // Without a product, or with an id of zero or below, no dialog opens.
                if (prod == null || prod.produitid <= 0)
                { return; }
                Dictionary<string, object> param = new Dictionary<string, object>();
                param.Add("documentid", docid);
                param.Add("typeid", typeid);
                param.Add("Mytitle", "Historique Vente : " + prod.produitlibelle);
                param.Add("prodid", prod.produitid);
                param.Add("clientid", clientid);
                historiqueproduitView hh = new historiqueproduitView(param);
                hh.ShowDialog();
            }
            catch (Exception)
            {


            }
        }
        private void BarButtonItem_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                // The button's Tag selects the action, and a button without a Tag does nothing.
                var tag = e.Item.Tag;
                if (tag == null) { return; }
                Int64 prodid = 0;
                produitsview prod = null;

                // The current row's product is resolved once before the switch. prod stays null
                // when the id is not in LookUpproduits, for example when a product was filtered
                // out by remplirproduit.
                if (griddet.CurrentItem is Detailvente ee)
                {
                    if (ee.produitid != null)
                    {
                        prodid = ee.produitid.Value;
                        prod = LookUpproduits.Where(x => x.produitid == prodid).FirstOrDefault();
                    }
                }

                switch (tag.ToString())
                {
                    case "0":
                    
                        editdescription(false); break;
                    case "1":
                        AddProduit(); break;
                    case "2":
                        // Editing needs a product id on the current row.
                        if (prodid == 0)
                        { return; }
                        EditProduit(prodid, prod?.produitlibelle); break;
                    case "3":
                        if (prod == null)
                        { return; }
                        // History needs the lookup entry. It passes the current document, the
                        // document's client and type 2.
                        ShowMyJournal(prod, Mydocumentid, Entity.clientid, 2); break;
                    case "4":
                        // The delete handler is reused with null event arguments.
                        btdelete_Click(sender, null); break;
                    case "5":
                        if (griddet.CurrentItem is Detailvente row1)
                        {
                            // A line whose qte equals qtetrans cannot be edited. A message is
                            // shown, and no dialog opens.
                            if (row1.qte == row1.qtetrans)
                            {
                                DXMessageBox.Show("Modification impossible ,bl facturé");
                                return;
                            }
                            editBuPipup(row1);

                        }
                      
                        break;

                    case "6":
                        editdetcolor(); break;
                }
            }
            catch (Exception)
            {


            }
        }
        /// <summary>
        /// Opens the line-detail dialog modally for one row, and a null row does nothing. Its close
        /// handler reloads the grid.
        /// </summary>
        public void editBuPipup(Detailvente vv)
        {
            try
            {
                if (vv == null) { return; }
                piecedetaille Pdet = new piecedetaille(vv, false, this, null);
                Pdet.Closed += Pdet_Closed; ;
                Pdet.ShowDialog();
            }
            catch (Exception)
            {


            }
        }

        /// <summary>
        /// After the line-detail dialog closes, the grid is reloaded from the database and then
        /// myrefresh runs.
        /// </summary>
        private void Pdet_Closed(object sender, EventArgs e)
        {
            try
            {
                remplirgriddet();
                myrefresh();
            }
            catch (Exception)
            {


            }
        }

        public ObservableCollection<Detailvente> Listedets
        {
            get => _Listedets;
            set
            {
                // The check compares references, so assigning the same instance raises no
                // notification.
                if (_Listedets == value)
                    return;
                _Listedets = value;
                RaisePropertyChanged(nameof(Listedets));

            }
        }

        private void btaddrow0_KeyDown(object sender, KeyEventArgs e)
        {
           
        }
        /// <summary>
        /// Deletes one line of the current document by its id. When prodidparent is above zero, it
        /// also deletes every line of that document whose produitid matches. ExecuteSqlRaw turns
        /// the {0}-style placeholders into parameters.
        /// </summary>
        private void deleterowbonentree(Int64 id, Int64 prodidparent = 0, bool deletealldoc = false)
        {
            try
            {
                using (departmentContext context = new departmentContext())
                {
                    try
                    {
                        context.Database.BeginTransaction();
                        if (prodidparent > 0)
                        {
                            var result = context.Database.ExecuteSqlRaw("delete from detbonentrees where bonentreeid={0} and ( detbonentreeid={1} or produitid={2})", Mydocumentid, id, prodidparent);
                        }
                        else
                        {
                            var result = context.Database.ExecuteSqlRaw("delete from detbonentrees where bonentreeid={0} and detbonentreeid={1}", Mydocumentid, id);
                        }
                        // The raw delete has already run at this point, and there are no tracked
                        // changes. The commit is what makes the delete permanent.
                        context.SaveChanges();
                        context.Database.CommitTransaction();
                    }
                    catch (Exception)
                    {
                        // On failure the delete is rolled back, and the grid is still reloaded
                        // afterwards.
                        context.Database.RollbackTransaction();

                    }
                }
                remplirgriddet();
                myrefresh();
            }
            catch (Exception)
            {


            }
        }

        /// <summary>
        /// Same steps as deleterowbonentree, applied to detbonsorties with bonsortieid and
        /// detbonsortieid.
        /// </summary>
        private void deleterowbonsortie(Int64 id, Int64 prodidparent = 0, bool deletealldoc = false)
        {
            try
            {
                using (departmentContext context = new departmentContext())
                {
                    try
                    {
                        context.Database.BeginTransaction();
                        if (prodidparent > 0)
                        {
                            var result = context.Database.ExecuteSqlRaw("delete from detbonsorties where bonsortieid={0} and ( detbonsortieid={1} or produitid={2})", Mydocumentid, id, prodidparent);
                        }
                        else
                        {
                            var result = context.Database.ExecuteSqlRaw("delete from detbonsorties where bonsortieid={0} and detbonsortieid={1}", Mydocumentid, id);
                        }
                        context.SaveChanges();
                        context.Database.CommitTransaction();
                    }
                    catch (Exception)
                    {
                        context.Database.RollbackTransaction();

                    }
                }
                remplirgriddet();
                myrefresh();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Mytypeid 7 goes to detbonsorties and 8 to detbonentrees. Any other value deletes nothing
        /// but still reloads the grid.
        /// </summary>
        public  void deleterowdet(Int64 id, Int64 prodidparent = 0, bool deletealldoc = false)
        {
            try
            {
                switch (Mytypeid)
                {
                    case 7:deleterowbonsortie(id, prodidparent, deletealldoc); break;
                    case 8:
                        deleterowbonentree(id, prodidparent, deletealldoc); break;
                }
                remplirgriddet();
                myrefresh();
            }
            catch (Exception)
            {


            }
        }
        /// <summary>
        /// Deletes several lines of the current document in one transaction by loading them as
        /// tracked entities and removing them. A null or empty id list deletes nothing, but the
        /// commit and the grid reload still happen.
        /// </summary>
        public void deleteallrowdet(List<Int64> allitemids)
        {
            try
            {
                using (departmentContext context = new departmentContext())
                {
                    try
                    {

                        context.Database.BeginTransaction();
                        if (allitemids != null && allitemids.Count > 0)
                        {
                            switch (Mytypeid)
                            {
                                case 7:
                                    // Filtering on the document id as well as the id list means
                                    // ids belonging to another document are left alone.
                                    var res1 = context.detbonsorties.Where(x => x.bonsortieid == Mydocumentid && allitemids.Any(vv => vv == x.detbonsortieid)).ToList();
                                    if (res1 != null && res1.Count > 0)
                                    {
                                        context.detbonsorties.RemoveRange(res1);
                                        context.SaveChanges();
                                    }
                                    break;
                                case 8:
                                    var res2 = context.detbonentrees.Where(x => x.bonentreeid == Mydocumentid && allitemids.Any(vv => vv == x.detbonentreeid)).ToList();
                                    if (res2 != null && res2.Count > 0)
                                    {
                                        context.detbonentrees.RemoveRange(res2);
                                        context.SaveChanges();
                                    }
                                    break;

                            }


                        }
                        context.SaveChanges();
                        context.Database.CommitTransaction();
                    }
                    catch (Exception)
                    {
                        context.Database.RollbackTransaction();

                    }
                }
                remplirgriddet();
                myrefresh();
            }
            catch (Exception)
            {

            }
        }


    }
}
