/*
 * Handles the second tab of the dispatching view, where open dispatchings (state 0) for the
 * current mode are listed in gridControl2 and the lines of the selected dispatchings in
 * gridControl3. Selecting rows in gridControl2 passes their ids to remplirdet; the buttons then
 * turn the selected lines into transfer requests, delete dispatchings or lines, export the detail
 * grid, or move all open dispatchings to state 5. Reads for display go through the shared
 * mycontext with AsNoTracking, while every write opens its own departmentContext. After a write,
 * the list is rebuilt from state-0 rows, so handled rows drop out of view. Most exceptions are
 * caught and ignored without a message.
 */
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Galvalia.Services;

using Syncfusion.Windows.Tools.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using System.Windows.Media.TextFormatting;
using Syncfusion.Data;
using Syncfusion.Windows.Tools;
using DevExpress.Xpf.Core;
using System.Collections.ObjectModel;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views
{
    public partial class dispatchingView : UserControl
    {
        private void gridControl2_CurrentItemChanged(object sender, DevExpress.Xpf.Grid.CurrentItemChangedEventArgs e)
        {
        }

        void DXTabControl_SelectionChanged(object sender, DevExpress.Xpf.Core.TabControlSelectionChangedEventArgs e)
        {
            try
            {
                // Only the tab at index 1 triggers a reload; switching to any other tab leaves the
                // grids as they are.
                if (this.dxtab.SelectedIndex == 1)
                {
                        Listedet2s = new ObservableCollection<dispatching>(dispatching.GetdispatchingInfo(mycontext.dispatchings.AsNoTracking().Where(x => x.etatdispatchingid == 0 && x.typeid == Modeid)));
                    gridControl2.ItemsSource = Listedet2s;
                        // The detail collection is replaced by an empty one, so lines of a
                        // previous selection are not kept.
                        Listedet3s = new ObservableCollection<detdispatchingsview>();
                  
                }

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Builds one transfer request per selected open dispatching from the detail lines chosen
        /// in gridControl3, then marks those lines and dispatchings as state 1. All database writes
        /// share one transaction, so a failure on any dispatching rolls back the whole batch.
        /// </summary>
        void creedemandetransfert()
        {
            try
            {
                // Returns before the progress dialog exists, so nothing has to be closed on this
                // path.
                if (this.gridControl2.SelectedItems == null || this.gridControl2.SelectedItems.Count == 0)
                {
                    return;
                }
                pb2 = new ProgressDialog();
                pb2.SetProgressProprity(1, 100, false);
                pb2.Show();
                pb2.UpdateProgress(10);

                List<long> Listeids = new List<long>();
                foreach (var item in this.gridControl2.SelectedItems)
                {
                    if (item != null)
                    {
                        Listeids.Add((item as dispatching).dispatchingid);
                    }
                }
                var SelectedDispatchs = this.gridControl3.SelectedItems;

                // Products are matched only by produit2id, not paired with their dispatching, so a
                // product picked under one dispatching also selects that product's lines in every
                // other selected dispatching.
                List<long?> Listeidp = new List<long?>();
                if (SelectedDispatchs != null)
                {
                    foreach (var item in SelectedDispatchs)
                    {
                        if (item != null)
                        {
                            Listeidp.Add((item as detdispatchingsview).produit2id);
                        }
                    }
                }
                // Re-reading with etatdispatchingid == 0 drops any selected dispatching that has
                // already been handled since the grid was loaded.
                var MyListes = mycontext.dispatchings.AsNoTracking().Where(x => x.etatdispatchingid == 0 && Listeids.Contains(x.dispatchingid)).ToList();
                var MyListesdet =detdispatching.GetProduitInfo(mycontext.detdispatchings.AsNoTracking().Where(x => x.etatdispatchingid == 0 && Listeids.Contains(x.dispatchingid) && Listeidp.Any(vv => vv == x.produit2id)),null).ToList();



                pb2.UpdateProgress(30);

                // With no line selected in gridControl3, Listeidp is empty, MyListesdet is empty
                // and nothing is written, though the progress still jumps to 100.
                if (MyListes.Any() && MyListesdet.Any())
                {
                    using (departmentContext db = new departmentContext())
                    {

                        try
                        {

                            db.Database.BeginTransaction();
                            // Every dispatching in MyListes gets a request header and is set to
                            // state 1, even one that has no matching selected line.
                            foreach (dispatching d in MyListes)
                            {

                                // The sites are swapped: the request goes from the dispatching's
                                // receiving site back to its sending site, and the same swap is
                                // applied on each line.
                                var l6 = db.demandetransferts.Add(new demandetransfert { siteid = d.siterecepteurid, siterecepteurid = d.siteid,
                                    
                                    demandetransfertnumero = demandetransfert.Getnumber(db.demandetransferts, d.datecreation.Year), etatdemandetransfertid = 2 });
                                // Saving right after Add makes the header's key and number
                                // readable from l6.Entity before the lines refer to it.
                                db.SaveChanges();
                                var idi6 = l6.Entity.demandetransfertid;
                                var num66 = l6.Entity.demandetransfertnumero;
                                // Line order restarts at 1 for each request header.
                                int t6 = 1;
                                foreach (var item in MyListesdet.Where(x => x.dispatchingid == d.dispatchingid).ToList())
                                {
                                    decimal ht = item.produit.ht_vente;
                                    decimal ttc = item.produit.ttc_vente;
                                    decimal qte = item.qte;
                                    decimal ht_vente = item.produit.ht_vente;
                                    decimal tvavente = item.produit.tvavente;
                                    decimal dcvente = item.produit.dcvente;
                                    decimal fodecvente = item.produit.fodecvente;



                                    // Amounts use the product's sale prices, not values stored on
                                    // the dispatching line. Example: ht 100, qte 2, dcvente 1,
                                    // fodecvente 1, tvavente 19 gives taxe1 2, taxe2 2, vtva 200 ×
                                    // 1.02 × 0.19 = 38.76 and totalttc 200 × 1.02 × 1.19 = 242.76.
                                    decimal taxe1 = ht_vente * qte * (item.produit.dcvente / 100);
                                    decimal taxe2 = ht * qte * (item.produit.fodecvente / 100);
                                    // The VAT base includes both percentage taxes, and the
                                    // division by 100 is done in decimal, so small rates are not
                                    // truncated to zero.
                                    decimal vtva = ht * qte * (1 + (item.produit.dcvente + item.produit.fodecvente) / 100) * (item.produit.tvavente / 100);
                                    decimal totalht = ht * qte;
                                    // No discount is applied, so totalhtnet equals totalht and
                                    // totalttcnet is set to totalttc.
                                    decimal remise = 0;
                                    decimal totalhtnet = ht * qte;
                                    decimal totalttc = ht * qte * (1 + (item.produit.dcvente + item.produit.fodecvente) / 100) * (1 + item.produit.tvavente / 100);




                                    db.detdemandetransferts.Add(new detdemandetransfert { demandetransfertid = idi6,  etatdemandetransfertid = 2, qteenvoi = item.qte,
                                        siteid = item.siterecepteurid, siterecepteurid = item.siteid, date = DateTime.Now, qte = item.qte, produitid = item.produitid, produit2id = item.produit2id,
                                        taxefamilleid = item.produit.taxefamilleid, ht = ht_vente, ttc = ttc, tva = tvavente, taxe1 = dcvente, taxe2 = fodecvente,
                                        vtva = vtva, vtaxe1 = taxe1, vtaxe2 = taxe2, remise = remise, totalht = totalht, totalhtnet = totalhtnet, totalttc = totalttc, totalttcnet = totalttc, ordre = t6 });
                                    t6++;



                                    //detdispatching
                                    var MyOnedetdispatch  = db.detdispatchings.Where(x => x.detdispatchingid == item.detdispatchingid).FirstOrDefault();
                                    // The line is re-read through db because the item came from
                                    // the untracked mycontext query and cannot be updated
                                    // directly.
                                    if (MyOnedetdispatch != null)
                                    {
                                        MyOnedetdispatch.etatdispatchingid = 1;

                                        db.detdispatchings.Attach(MyOnedetdispatch);
                                        // Marking the entry Modified makes SaveChanges write the
                                        // row with its new state.
                                        db.Entry(MyOnedetdispatch).State = EntityState.Modified;
                                    }
                                }

                                var OneDispatch = db.dispatchings.Where(x => x.dispatchingid == d.dispatchingid).FirstOrDefault();
                                if (OneDispatch != null)
                                {
                                    OneDispatch.etatdispatchingid = 1;

                                    db.dispatchings.Attach(OneDispatch);
                                    db.Entry(OneDispatch).State = EntityState.Modified;
                                    db.SaveChanges();
                                }


                                // The final save for each dispatching writes the detail lines and
                                // line states even when the dispatching row was not found.
                                db.SaveChanges();
                            }

                            // The commit is reached only if every dispatching saved without an
                            // exception; otherwise the catch below rolls back and no message is
                            // shown.
                            db.Database.CommitTransaction();

                        }
                        catch (Exception)
                        {

                            db.Database.RollbackTransaction();
                        }
                    }

                    pb2.UpdateProgress(80);
                    // The list is refreshed after a commit or a rollback; rows set to state 1 no
                    // longer match the state-0 filter and disappear.
                    Listedet2s = new ObservableCollection<dispatching>(dispatching.GetdispatchingInfo(mycontext.dispatchings.AsNoTracking().Where(x => x.etatdispatchingid == 0 && x.typeid == Modeid)));
                    gridControl2.ItemsSource = Listedet2s;
                    Listedet3s = new ObservableCollection<detdispatchingsview>();
                    
                }
                pb2.UpdateProgress(100);

            }
            catch (Exception)
            {


            }

            // Runs after both the normal path and a caught exception, so the dialog is closed
            // either way.
            if (pb2 != null) { pb2.Close(); }
        }

        private void gridControl2_SelectionChanged(object sender, DevExpress.Xpf.Grid.GridSelectionChangedEventArgs e)
        {
            try
            {
                var SelectedDispatchs = this.gridControl2.SelectedItems;
                // remplirdet gets null only when SelectedItems itself is null; an empty selection
                // gives an empty list.
                if (SelectedDispatchs != null)
                {
                    List<long> Listeids = new List<long>();
                    foreach (var item in SelectedDispatchs)
                    {
                        if (item != null)
                        {
                            // The as cast yields null for any other row type, and the resulting
                            // exception is swallowed by the catch below.
                            Listeids.Add((item as dispatching).dispatchingid);
                        }
                    }
                    remplirdet(Listeids);
                }
                else
                {
                    remplirdet(null);
                }
            }
            catch (Exception)
            {

            }

        }


        private void bsave2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any exception escaping creedemandetransfert is swallowed here, so the click
                // simply ends.
                creedemandetransfert();
            }
            catch (Exception)
            {

            }
        }

        private void bdelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Answering No cancels the delete; only Yes goes on.
                if (DevExpress.Xpf.Core.DXMessageBox.Show("Confirmation", Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    return;
                }
                var SelectedDispatchs = this.gridControl2.SelectedItems;

                List<long> Listeid = new List<long>();
                if (SelectedDispatchs != null)
                {
                    foreach (var item in SelectedDispatchs)
                    {
                        if (item != null)
                        {
                            Listeid.Add((item as dispatching).dispatchingid);
                        }
                    }
                }

                // Stops when nothing is selected, so no context is opened for an empty delete.
                if (Listeid == null || Listeid.Count == 0)
                {
                    return;
                }




                using (departmentContext db = new departmentContext())
                {
                    try
                    {
                        // Unlike the display query, this filter has no state condition, so
                        // selected dispatchings are removed whatever their state, limited to the
                        // current mode.
                        var MyCommande = db.dispatchings.Where(x => x.typeid == Modeid && Listeid.Contains(x.dispatchingid));
                        if (MyCommande != null)
                        {
                            // Count runs one query and the RemoveRange below loads the rows again;
                            // errors from either are ignored and the grid is still reloaded.
                            if (MyCommande.Count() > 0)
                            {
                                db.dispatchings.RemoveRange(MyCommande);
                                db.SaveChanges();
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                Listedet2s = new ObservableCollection<dispatching>(dispatching.GetdispatchingInfo(mycontext.dispatchings.AsNoTracking().Where(x => x.etatdispatchingid == 0 && x.typeid == Modeid)));
                gridControl2.ItemsSource = Listedet2s;
                // The detail collection is emptied after the reload, as the previous selection may
                // no longer exist.
                Listedet3s = new ObservableCollection<detdispatchingsview>();
            }
            catch (Exception)
            {

            }
        }

        private void btexport_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                // The export window receives the visible columns of the detail view as field name
                // and header pairs, together with gridControl3 itself as the data source.
                exportinfo win = new exportinfo("dispatching");
                var source72 = this.gridControl3;
                List<exportdata> ListeExportData = new List<exportdata>();
                foreach (var item in TableView3.VisibleColumns)
                {
                    ListeExportData.Add(new exportdata { colonne = item.FieldName, libelle = item.Header.ToString() });
                }
                win.gridControl2.ItemsSource = ListeExportData;
                win.gridcontrolfinal = source72;
                win.Show();
            }
            catch (Exception r)
            {
                // This is the only handler here that reports an error to the user.
                DevExpress.Xpf.Core.DXMessageBox.Show(r.Message);
            }
        }

        /// <summary>
        /// Deletes, from the selected dispatchings, the open lines of the current mode whose
        /// product is selected in gridControl3, then reloads the detail lines for the same
        /// dispatching selection.
        /// </summary>
        private void bdelete2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (DevExpress.Xpf.Core.DXMessageBox.Show("Confirmation", "Voulez vous supprimer les lignes selectionnées", MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    return;
                }
                var SelectedDispatchs = this.gridControl2.SelectedItems;

                List<long> Listeid = new List<long>();
                if (SelectedDispatchs != null)
                {
                    foreach (var item in SelectedDispatchs)
                    {
                        if (item != null)
                        {
                            Listeid.Add((item as dispatching).dispatchingid);
                        }
                    }
                }

                if (Listeid == null || Listeid.Count == 0)
                {
                    return;
                }


                // If no line is selected, Listeidp stays empty, no line matches the filter below
                // and nothing is removed.
                var SelectedDisp = this.gridControl3.SelectedItems;

                List<long?> Listeidp = new List<long?>();
                if (SelectedDisp != null)
                {
                    foreach (var item in SelectedDisp)
                    {
                        if (item != null)
                        {
                            Listeidp.Add((item as detdispatchingsview).produit2id);
                        }
                    }
                }


                using (departmentContext db = new departmentContext())
                {
                    try
                    {
                        // Only lines still in state 0 are removed, so lines already turned into
                        // transfer requests stay.
                        var MyCommande = db.detdispatchings.Where(x => x.etatdispatchingid == 0 && x.typeid == Modeid && Listeid.Contains(x.dispatchingid) && Listeidp.Any(vv=>vv==x.produit2id));
                        if (MyCommande != null)
                        {
                            if (MyCommande.Count() > 0)
                            {
                                db.detdispatchings.RemoveRange(MyCommande);
                                db.SaveChanges();
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                var SelectedDispatchs1 = this.gridControl2.SelectedItems;
                // The detail grid is refilled from the dispatching selection collected at the
                // start of the handler.
                if (SelectedDispatchs != null)
                {
                    List<long> Listeids = new List<long>();
                    foreach (var item in SelectedDispatchs)
                    {
                        if (item != null)
                        {
                            Listeids.Add((item as dispatching).dispatchingid);
                        }
                    }
                    remplirdet(Listeids);
                }
                else
                {
                    remplirdet(null);
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Moves every open dispatching and dispatching line of the current mode to state 5, which
        /// takes them out of the state-0 lists, then calls Afficher with null.
        /// </summary>
        private void btreset_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (DevExpress.Xpf.Core.DXMessageBox.Show("Confirmation", "Voulez vous Effacer tous les données de dispatching", MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    return;
                }

                using (departmentContext db = new departmentContext())
                {
                    try
                    {
                        db.Database.BeginTransaction();
                        // ExecuteSqlRaw passes Modeid as a database parameter for {0} rather than
                        // pasting it into the SQL text.
                        db.Database.ExecuteSqlRaw("update  dispatchings set etatdispatchingid=5 where  etatdispatchingid=0 and typeid={0}", Modeid);
                        // Both updates run in one transaction, so headers and lines change state
                        // together or, on error, not at all.
                        db.Database.ExecuteSqlRaw("update  detdispatchings set etatdispatchingid=5 where  etatdispatchingid=0 and typeid={0}", Modeid);
                        // The raw SQL has already run, and this context tracks no entities, so
                        // this save has nothing to write.
                        db.SaveChanges();
                        db.Database.CommitTransaction();
                    }
                    catch (Exception)
                    {

                         db.Database.RollbackTransaction();
                    }
                }
             
                // The display is refreshed even when the transaction was rolled back.
                Afficher(null);


            }
            catch (Exception)
            {


            }
        }
    }
}
