/*
 * Handles the edit screen's actions for a campaign: saving its header, building and changing its
 * product lines, deleting lines and printing. Saving a new header also creates one line for each
 * stocked, unhidden product whose stock, summed over the selected sites, is positive, priced at
 * the entered discount. Most database writes open their own departmentContext inside a transaction
 * and then call remplir_grid2 to reload the lines. The search and discount-validation buttons
 * return while IsNew is true. Remplir, deletion and printing work on what the grid currently shows
 * or on the selection in Myprodselects.
 */
using DevExpress.Data.Filtering;
using DevExpress.Mvvm.UI;
using DevExpress.Mvvm.Xpf;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.LookUp;
using Galvalia.Localization;
using Galvalia.Model;
using Galvalia.Views.Promo;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.Metrics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;


namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour codesoldepromoView.xaml
    /// </summary>
    public partial class codesoldepromoView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Checks run in order and the first failure returns with a message, before anything is
        /// written: empty label, inverted period, then a duplicate label.
        /// </summary>
        private void buttonsave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A null or empty label is refused before any database query runs.
                if (Entity.libelle == null || Entity.libelle == "")
                {
                    DXMessageBox.Show("Libelle Vide");
                    return;
                }
                // Only a start later than the end is refused, so a one-day period with equal dates
                // passes.
                if (datedebut > datefin)
                {
                    DXMessageBox.Show("Attention", "Période non valide");
                    return;
                }
                if (IsNew)
                {
                    // For a new header, any existing label that matches ignoring case blocks the
                    // save. AsNoTracking keeps the shared mycontext from starting to track these
                    // rows.
                    if (mycontext.codesoldepromos.AsNoTracking().Select(x=>x.libelle.ToLower()).FirstOrDefault(x=>x==Entity.libelle.ToLower())!=null)
                    {
                        DXMessageBox.Show("Attention", "libelle existe déja");
                        return;
                    }
                }
                else
                {
                    // For an existing header its own id is excluded, so saving with an unchanged
                    // label passes while another header's identical label still blocks.
                    if (mycontext.codesoldepromos.AsNoTracking().Where(x => x.codesoldepromoid != Entity.codesoldepromoid && x.libelle.ToLower() == Entity.libelle.ToLower()).FirstOrDefault() != null)
                    {
                        DXMessageBox.Show("Attention", "libelle existe déja");
                        return;
                    }
                }
                // Joins the selected sites into one string stored on the header. For example,
                // sites 3 and 7 give "3;7", and no selection or a null list gives an empty string.
                var myval = "";
                if (Selectedsites!=null)
                {
                    foreach (var st in Selectedsites)
                    {
                        if (myval=="")
                        {
                            myval = myval + st.ToString();
                        }
                        else
                        {
                            myval = myval + ";" + st.ToString();
                        }
                    }
                }
                Entity.collectsite=myval;

                // A fresh context is used for the writes, separate from mycontext, and it is
                // disposed when the save ends.
                using (var ctx=new departmentContext())
                {
                    if (IsNew)
                    {
                        try
                        {
                            // One transaction covers the header insert and the line insert. Saving
                            // the header first lets each line take Entity.codesoldepromoid
                            // afterwards.
                            ctx.Database.BeginTransaction();
                            ctx.codesoldepromos.Add(Entity);
                            ctx.SaveChanges();
                          // All products that are stocked and not hidden are loaded into memory
                          // and become the candidates for the new lines.
                          var  Detprodstk1 = ctx.produits
                                 .Where(x => x.isstock && x.ismasque == false)
                                 .ToList();
                            List<int> distsiteid = new List<int>();
                            if (Selectedsites!=null && Selectedsites.Any())
                            {
                                foreach (var st in Selectedsites)
                                {
                                    distsiteid.Add((int)st);
                                }
                            }
                            // An empty site list turns the filter off, so stock is summed over
                            // every site.
                            var issite = distsiteid.Any();
                            // Stock rows are grouped per product and their qtestock is summed,
                            // giving one total per product for the join below.
                            var Stockprodsummarize1 = ctx.vstockgeneralcts.Where(x => issite ? distsiteid.Contains(x.siteid) : true)
                                .GroupBy(v => new { v.produitid }).Select(x => new stock
                                {
                                    produitid = x.Key.produitid,
                                    qtestock = x.Sum(j=>j.qtestock)
                                }).ToList();
                           // The in-memory left join keeps every candidate product; a product with
                           // no stock row gets a null m.
                           var Query1=from prod in Detprodstk1
                             join details in Stockprodsummarize1
                             on prod.produitid equals details.produitid into psDetails
                             from m in psDetails.DefaultIfEmpty()
                             select new { prod, m };
                             // Each line's four prices come from ttc_vente reduced by the discount
                             // percentage: a 20 discount on 50 gives 40. A null m gives a stock of
                             // 0, and the final filter keeps only lines whose stock is above zero.
                             var nouveauxdetails = Query1.Select(x => new detcodesoldepromo {  produitid = x.prod.produitid, codesoldepromoid=Entity.codesoldepromoid, ancienprix = x.prod.ttc_vente, remise = txtremise.Value,prixttc=x.prod.ttc_vente*(1-txtremise.Value/100),
                                 prixttc2 = x.prod.ttc_vente * (1 - txtremise.Value / 100), prixttc3 = x.prod.ttc_vente * (1 - txtremise.Value / 100), prixttc4 = x.prod.ttc_vente * (1 - txtremise.Value / 100),
                                 qtestock=x.m!=null? x.m.qtestock:0}).Where(x=>x.qtestock> 0).ToList();

                            ctx.detcodesoldepromos.AddRange(nouveauxdetails);
                            
                            ctx.SaveChanges();
                            // The commit comes only after both saves, so the header never exists
                            // without its lines.
                            ctx.Database.CommitTransaction();
                        }
                        catch (Exception ex)
                        {
                            // Rolling back removes the header as well as any lines. The exception
                            // is shown to the user and the screen stays as it was.
                            ctx.Database.RollbackTransaction();
                            DXMessageBox.Show(ex.Message);
                            return;
                        }
                    }
                    else
                    {
                        try
                        {
                            // The edit path reloads the stored row and copies only the editable
                            // header fields onto it. Its other columns keep their database values.
                            // This path has no transaction and does a single SaveChanges.
                            var x1 = ctx.codesoldepromos.Where(x => x.codesoldepromoid == Entity.codesoldepromoid).FirstOrDefault();
                            if (Entity!=null)
                            {
                                x1.libelle = Entity.libelle;
                                x1.datedebutprive = Entity.datedebutprive;
                                x1.datedebut = Entity.datedebut;
                                x1.datefin = Entity.datefin;
                                x1.isactif = Entity.isactif;
                                x1.collectsite = Entity.collectsite;
                                ctx.codesoldepromos.Attach(x1);
                                // Marking the entry Modified makes SaveChanges write every column
                                // of the row, not just the ones that changed.
                                ctx.Entry(x1).State=EntityState.Modified;
                                ctx.SaveChanges();
                            }
                        }
                        catch (Exception ex)
                        {
                            DXMessageBox.Show(ex.Message);
                            return;
                        }
                    }
                    // After a successful save in either branch the screen treats the campaign as saved, enables the
                    // detail area and reloads the lines from the database.
                    IsNew = false; this.groupdet.IsEnabled = !IsNew;  remplir_grid2();
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the inner blocks, such as the duplicate-label queries.
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Applies Myremise to the lines visible in the grid after its filters, and only after the
        /// user answers Yes. Only the in-memory objects in LookUpdetcodesoldepromos change; nothing
        /// here writes to the database.
        /// </summary>
        public  void  Remplir()
        {
            try
            {
                if (DXMessageBox.Show("Confirmation", "Voulez vous remplir les lignes affichés", System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.No)
                {
                    return;
                }
                // Only negative discounts are refused; zero is accepted.
                if (Myremise < 0)
                {
                    DXMessageBox.Show("Remise non valide");
                    return;
                }
                var rr = ((ObservableCollection<object>)this.mygrid.VisibleItems);
                // Takes the ids of the currently visible rows, so hidden or filtered-out lines
                // keep their discount.
                var distvals1 = rr.Select(x => x as Model.detcodesoldepromo).Select(x => x.detcodesoldepromoid).ToList();
                if (distvals1==null || !distvals1.Any())
                {
                    return;
                }
                var mydets = LookUpdetcodesoldepromos.Where(x=> distvals1.Contains(x.detcodesoldepromoid)).ToList();
                foreach (var st in mydets)
                {
                    st.remise=Myremise;
                    // Only prixttc is recomputed, from ancienprix and rounded to 3 decimals;
                    // prixttc2 to prixttc4 are left as they are. For example, 19.99 at 12 gives
                    // 17.5912, which rounds to 17.591.
                    st.prixttc = Math.Round(st.ancienprix * (1 - (Myremise / 100)),3);
                }
                // The change notification and RefreshData together make the grid redraw the
                // changed values.
                this.RaisePropertyChanged("LookUpdetcodesoldepromos");
                if (this.mygrid != null)
                {
                    this.mygrid.RefreshData();
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Opens the multi-edit dialog on the selected lines. The lines are reloaded through
        /// actualiserdetpromo only when the dialog returns true, and any failure is ignored
        /// silently.
        /// </summary>
        private void btremplir_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Myprodselects==null || Myprodselects.Count==0)
                {
                    DXMessageBox.Show("Veuillez selectionner des lignes ");
                    return;
                }
                var frm = new EditsoldepromoView(this.Entity, Myprodselects);
                frm.Title = "Modification Multiple";
                try
                {
                    // The first open MetroWindow becomes the dialog's owner. If none is found, or
                    // the lookup throws, the dialog opens without one.
                    var activeWindow = System.Windows.Application.Current.Windows.OfType<MahApps.Metro.Controls.MetroWindow>().FirstOrDefault();
                    if (activeWindow is not null) { frm.Owner = activeWindow; }
                }
                catch (Exception ex)
                {
                }
                var resutl = frm.ShowDialog();
                if (resutl == true)
                {
                    this.actualiserdetpromo();
                }
            }
            catch (Exception ex)
            {
               
            }
        }

        private void btsearchprod_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Adding products needs a saved header, because the new lines refer to its id.
                if (Entity == null || IsNew) { return; }
                // The search dialog receives this view instance and is shown modally.
                soldepromosearchView frm = new soldepromosearchView(this);
frm.Title = "SoldesPromos" +"        " + Entity.libelle + "        Ajout Produits   ";
                frm.ShowDialog();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        private void btvaliderremise_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Validation is also limited to a saved header.
                if (Entity == null || IsNew) { return; }
                Savedet();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Deletes the selected lines after the user confirms, all in one transaction.
        /// </summary>
        private void bdeletedet_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (Myprodselects==null || !Myprodselects.Any())
                {
                    return;
                }
                if (DXMessageBox.Show("Confirmation",ViewResources.Confirmation_Delete_row ,System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.No)
                {
                    return;
                }
                using (var cxt=new departmentContext())
                {
                    try
                    {
                        cxt.Database.BeginTransaction();
                        foreach (var pp in Myprodselects)
                        {
                            // Each line is re-read by its own id and by the current header id, so
                            // a selected line that belongs to another header or no longer exists
                            // is skipped.
                            var us1 = cxt.detcodesoldepromos.Where(x => x.detcodesoldepromoid == pp.detcodesoldepromoid && x.codesoldepromoid==Entity.codesoldepromoid).FirstOrDefault();
                            if (us1!=null)
                            {
                                cxt.detcodesoldepromos.Remove(us1);
                            }
                        }
                        cxt.SaveChanges();
                        cxt.Database.CommitTransaction();
                    }
                    catch (Exception EX)
                    {
                        // A failure rolls back every removal in the batch.
                        cxt.Database.RollbackTransaction();
                        DXMessageBox.Show(EX.Message);
                    }
                }
                // The grid is reloaded whether the delete succeeded or was rolled back.
                remplir_grid2();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message, "", System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Prints the current header with the rows visible in the grid, so grid filters decide what
        /// is printed. Errors are swallowed without a message.
        /// </summary>
        private void Printjournal(int modeprintid=0)
        {
            try
            {
                MyMasterObjectSource coll2 = new MyMasterObjectSource();

                // Visible items are cast to vdetcodesoldepromo rows for the report source.
                var mylist = new ObservableCollection<Model.vdetcodesoldepromo>(((ObservableCollection<object>)this.mygrid.VisibleItems).Select(x => x as Model.vdetcodesoldepromo).ToList());
                var gg = new ObservableCollection<codesoldepromo>();
                gg.Add(Entity);
                coll2.codesoldepromos = new ObservableCollection<codesoldepromo>(gg);
                coll2.vdetcodesoldepromos = mylist;
               
                // Mode 0 uses the "journalsoldepromo" layout; any other value uses
                // "journalsoldepromo2".
                if (modeprintid==0)
                {
                    mycalcul.ShowReport(coll2, "journalsoldepromo");
                }
                else
                {
                    mycalcul.ShowReport(coll2, "journalsoldepromo2");
                }
                
             
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Creates or updates the line for one product under the current header, priced at the
        /// current discount, then reloads the grid. A null product does nothing.
        /// </summary>
        public void Affectprodsoldepromodet(Model.produitsview pp)
        {
            try
            {
                if (pp == null)
                {
                    return;
                }
                using (var cxt=new departmentContext())
                {
                    try
                    {
                        cxt.Database.BeginTransaction();
                        // The existing line is looked up by header and product, so each product
                        // has at most one line per header through this path.
                        var us1 = cxt.detcodesoldepromos.Where(x => x.codesoldepromoid == Entity.codesoldepromoid && x.produitid==pp.produitid).FirstOrDefault();
                        if (us1!=null)
                        {
                            // An existing line takes the current discount and a price recomputed
                            // from pp.ttc_vente, while its stored ancienprix is left unchanged.
                            // For example, 80 at 25 gives 60 in all four price fields.
                            us1.remise = txtremise.Value;
                            us1.prixttc = pp.ttc_vente * (1 - (txtremise.Value / 100));
                            us1.prixttc2 = us1.prixttc;
                            us1.prixttc3 = us1.prixttc;
                            us1.prixttc4 = us1.prixttc;
                            us1.qtestock = pp.qtestock;
                            cxt.detcodesoldepromos.Attach(us1);
                            cxt.Entry(us1).State = EntityState.Modified;
                            // The matching in-memory line is updated as well, so the grid shows
                            // the new values even before remplir_grid2 reloads it.
                            var ff = this.LookUpdetcodesoldepromos.Where(x => x.codesoldepromoid == Entity.codesoldepromoid && x.produitid == pp.produitid).FirstOrDefault();
                            if (ff!=null)
                            {
                                ff.remise = us1.remise;
                                ff.prixttc = us1.prixttc;
                                ff.qtestock = us1.qtestock;
                                ff.prixttc2 = us1.prixttc;
                                ff.prixttc3 = us1.prixttc;
                                ff.prixttc4 = us1.prixttc;
                            }
                        }
                        else
                        {
                            // A new line sets ancienprix to the current sale price but sets no
                            // qtestock, unlike the update path.
                            cxt.detcodesoldepromos.Add(new detcodesoldepromo { codesoldepromoid = Entity.codesoldepromoid, produitid = pp.produitid, ancienprix = pp.ttc_vente, remise = txtremise.Value, prixttc=pp.ttc_vente* (1 - (txtremise.Value / 100)),
                                prixttc2 = pp.ttc_vente * (1 - (txtremise.Value / 100)), prixttc3 = pp.ttc_vente * (1 - (txtremise.Value / 100)), prixttc4 = pp.ttc_vente * (1 - (txtremise.Value / 100)), });
                                       
                        }
                        cxt.SaveChanges();
                        cxt.Database.CommitTransaction();
                    }
                    catch (Exception EX)
                    {
                        // A failure rolls back, so neither the update nor the insert is kept.
                        cxt.Database.RollbackTransaction();
                        DXMessageBox.Show(EX.Message);
                    }
                }
                remplir_grid2();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Adds lines for a list of products in one transaction, skipping products that already
        /// have a line. A null or empty list does nothing.
        /// </summary>
        public void Affectsoldepromodet(List<Model.produitsview> lprod)
        {
            try
            {
                if (lprod==null || !lprod.Any())
                {
                    return;
                }
                using (var cxt = new departmentContext())
                {
                    try
                    {
                        cxt.Database.BeginTransaction();
                        foreach (var pp in lprod)
                        {
                            // Duplicates are detected against the in-memory
                            // LookUpdetcodesoldepromos, not the database. Products that already
                            // have a line there are left untouched.
                            if (this.LookUpdetcodesoldepromos!=null)
                            {
                                var ff1 = this.LookUpdetcodesoldepromos.Where(x => x.codesoldepromoid == Entity.codesoldepromoid && x.produitid == pp.produitid).FirstOrDefault();
                                if (ff1==null)
                                {
                                    cxt.detcodesoldepromos.Add(new detcodesoldepromo
                                    {
                                        codesoldepromoid = Entity.codesoldepromoid,
                                        produitid = pp.produitid,
                                        ancienprix = pp.ttc_vente,
                                        remise = txtremise.Value,
                                        prixttc = pp.ttc_vente * (1 - (txtremise.Value / 100)),
                                        prixttc2 = pp.ttc_vente * (1 - (txtremise.Value / 100)), 
                                        prixttc3 = pp.ttc_vente * (1 - (txtremise.Value / 100)), 
                                        prixttc4 = pp.ttc_vente * (1 - (txtremise.Value / 100))
                                    });
                                }
                                
                            }
                            else
                            {
                                // With no in-memory line list, every product in the list is added.
                                cxt.detcodesoldepromos.Add(new detcodesoldepromo
                                {
                                    codesoldepromoid = Entity.codesoldepromoid,
                                    produitid = pp.produitid,
                                    ancienprix = pp.ttc_vente,
                                    remise = txtremise.Value,
                                    prixttc = pp.ttc_vente * (1 - (txtremise.Value / 100)),
                                    prixttc2 = pp.ttc_vente * (1 - (txtremise.Value / 100)),
                                    prixttc3 = pp.ttc_vente * (1 - (txtremise.Value / 100)),
                                    prixttc4 = pp.ttc_vente * (1 - (txtremise.Value / 100))
                                });
                            }
                          
                        }
                        cxt.SaveChanges();
                        cxt.Database.CommitTransaction();
                    }
                    catch (Exception EX)
                    {
                        // Any failure rolls back the whole batch, so no product from the list is
                        // added.
                        cxt.Database.RollbackTransaction();
                        DXMessageBox.Show(EX.Message);
                    }
                }
                remplir_grid2();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        private void buttonprint2_Click(object sender, RoutedEventArgs e)
        {
            
        }

        private void btshowstock_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                
                // Showing stock requires at least one selected site; it then reloads the lines and
                // refreshes the grid.
                if (Selectedsites==null || !Selectedsites.Any())
                {
                    DXMessageBox.Show("Veuillez Selectionner Sites");
                    return;
                }
                this.remplir_grid2();
                if (this.mygrid != null)
                {
                    this.mygrid.RefreshData();
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Prints with the first layout; any errors are ignored.
        /// </summary>
        private void btprint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Printjournal();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Prints with the second layout, selected by any non-zero mode.
        /// </summary>
        private void btprint1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Printjournal(1);
            }
            catch (Exception ex)
            {
            }
        }
    }
}
