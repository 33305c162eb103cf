/*
 * Saves and reloads the discount lines of the current promotion shown in the grid. Savedet reads
 * the grid's visible rows and, inside one database transaction on a fresh context, updates the
 * rows whose product is already in LookUpdetcodesoldepromos and inserts the rest, then calls
 * remplir_grid2. remplir_grid2 reads the promotion's detail rows from mycontext and attaches each
 * product's stock, summed over the selected sites or over all sites when none are selected. It
 * then replaces LookUpdetcodesoldepromos and refreshes the grid, so Savedet tells updates from
 * inserts by what the last load returned.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using DevExpress.Xpf.Core;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;

#endregion

namespace Galvalia.Views
{
    /// <summary>
    ///     Logique d'interaction pour codesoldepromoView.xaml
    /// </summary>
    public partial class codesoldepromoView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Writes the edited remise and prixttc of every visible grid row to the promotion
        /// identified by Entity.codesoldepromoid, after asking the user to confirm, then reloads
        /// the grid.
        /// </summary>
        public void Savedet()
        {
            try
            {
                if (this == null || Entity == null)
                    return;

                // Answering No leaves the method with nothing written and no reload.
                var m = DXMessageBox.Show("Confirmation", "Voulez vous Enregistrer remise ?", MessageBoxButton.YesNo);
                if (m == MessageBoxResult.No) return;
                // VisibleItems holds the rows the grid currently shows, so rows hidden by a grid
                // filter are not part of the save.
                var src = mygrid.VisibleItems as ObservableCollection<object>;

                var allstocks = src.Select(x => x as vdetcodesoldepromo).ToList();

                // An empty grid returns before any context or transaction is opened, so no reload
                // happens either.
                if (allstocks == null || allstocks.Count == 0)
                    return;
                // A new context separate from mycontext is used for the write and disposed at the
                // end of the block, so mycontext's data stays as it was until remplir_grid2
                // queries again.
                using (var ctx = new departmentContext())
                {
                    try
                    {
                        // The raw updates and the inserts share this transaction, so a failure on
                        // any row undoes all of them.
                        ctx.Database.BeginTransaction();
                        foreach (var pp in allstocks)
                        {
                            
                            // A row counts as existing when a product with the same produitid was
                            // in the last load. For example, a product added to the grid since
                            // that load is inserted rather than updated.
                            var old = LookUpdetcodesoldepromos.Where(x => x.produitid==pp.produitid).FirstOrDefault();
                            if (old != null)
                            {
                                // ExecuteSqlRaw sends the statement at once, turning the {0}..{3}
                                // placeholders into parameters. Only remise and prixttc change,
                                // and ancienprix keeps its stored value.
                                ctx.Database.ExecuteSqlRaw("update detcodesoldepromos set remise={0},prixttc={1} where produitid={2} and codesoldepromoid = {3}", pp.remise, pp.prixttc, pp.produitid, Entity.codesoldepromoid);


                                // Skips the insert below for a row that has just been updated.
                                continue;
                            }
                            
                            // Products not yet in the promotion get a new line carrying the grid's
                            // ancienprix, remise and prixttc.
                            var detcodesold = new detcodesoldepromo()
                            {
                                codesoldepromoid = Entity.codesoldepromoid,
                                produitid=pp.produitid,
                                ancienprix = pp.ancienprix,
                                remise = pp.remise,
                                prixttc = pp.prixttc
                            };
                            // The new line is only tracked here and is written by SaveChanges.
                            ctx.detcodesoldepromos.Add(detcodesold);

                        }
                        // SaveChanges runs before the commit so that the inserts fall inside the
                        // same transaction as the raw updates.
                        ctx.SaveChanges();
                        ctx.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        // Rollback also undoes the updates already sent by ExecuteSqlRaw. The
                        // message is shown and execution continues to the reload.
                        ctx.Database.RollbackTransaction();
                        DXMessageBox.Show(ex.Message);
                    }
                }
                // The reload runs after a commit and after a rollback, so the grid shows what the
                // database now holds.
                remplir_grid2();

            }catch (Exception ex)
            {
                // Catches failures outside the transaction block, such as reading the grid rows or
                // the reload.
                DXMessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// When true, remplir_grid2 returns without loading anything.
        /// </summary>
        private bool IsNew { get; set; }
        
        private void remplir_grid2()
        {
            // Any exception in the load is swallowed with no message. When it happens before the
            // assignment below, LookUpdetcodesoldepromos keeps its previous rows.
            try
            {
                // No promotion, or one flagged as new, leaves the grid as it is.
                if (Entity == null|| IsNew==true) return;
                initcolumns();
                // Holds the selected site ids used to filter stock. It stays empty when no site is
                // selected.
                var distsiteid = new List<int>();
                if (Selectedsites != null && Selectedsites.Any())
                {
                    foreach (var site in Selectedsites)
                    {
                        // Each selected site is cast to int to match the siteid column.
                        distsiteid.Add((int)site);
                    }
                    // Reads the promotion's detail rows without change tracking, since they are
                    // only displayed and edited through the grid.
                    var produit = mycontext.vdetcodesoldepromos.AsNoTracking().Where(x => x.codesoldepromoid == Entity.codesoldepromoid).ToList();
                    // Sums qtestock per product over the selected sites only. For example, with 5
                    // units at site 1 and 3 at site 2, selecting sites 1 and 2 gives 8, and
                    // selecting only site 1 gives 5.
                    var stock = mycontext.vstockgeneralcts.AsNoTracking().Where(x => distsiteid.Contains(x.siteid)).GroupBy(v => new { v.produitid }).Select(x =>
                            new stock
                            {

                                produitid = x.Key.produitid,
                                qtestock = x.Sum(j => j.qtestock)
                            }).ToList();
                    // Left join in memory: every detail row is kept, and a product with no stock
                    // row in the chosen sites gets qtestock 0 instead of being dropped.
                    var detlist = (from prod in produit
                                   join detail in stock
                                   on prod.produitid equals detail.produitid into Details
                                   from m in Details.DefaultIfEmpty()
                                   select new {prod,m }).Select(x =>
                                    new vdetcodesoldepromo()
                                    {
                                       detcodesoldepromoid=x.prod.detcodesoldepromoid,
                                        codesoldepromoid = x.prod.codesoldepromoid,
                                        produitid = x.prod.produitid,
                                        produitlibelle = x.prod.produitlibelle,
                                        produitcode = x.prod.produitcode,
                                        reference = x.prod.reference,
                                        barcode2 = x.prod.barcode2,
                                        remise = x.prod.remise,
                                        prixttc = x.prod.prixttc,
                                        prixttc2 = x.prod.prixttc2,
                                        prixttc3 = x.prod.prixttc3,
                                        prixttc4 = x.prod.prixttc4,
                                        prixttc5 = x.prod.prixttc5,
                                        remise2 =x.prod.remise2,
                                        remise3 =x.prod.remise3,
                                        remise4 =x.prod.remise4,
                                        remise5 =x.prod.remise5,
                                        ancienprix =x.prod.ancienprix,
                                        familleid =x.prod.familleid,
                                        ttc_vente = x.prod.ttc_vente,
                                        famillelibelle = x.prod.famillelibelle,
                                        sousfamilleid =x.prod.sousfamilleid,
                                        sousfamillelibelle = x.prod.sousfamillelibelle,
                                        fournisseur = x.prod.fournisseur,
                                        categoryid = x.prod.categoryid,
                                        categorylibelle = x.prod.categorylibelle,
                                        category2id =x.prod.category2id,
                                        category2libelle = x.prod.category2libelle,
                                        category3id =x.prod.category3id,
                                        category3libelle = x.prod.category3libelle,
                                        category4id =x.prod.category4id,
                                        category4libelle = x.prod.category4libelle,
                                        qtestock = x.m!=null ? x.m.qtestock:0,
                                    }).ToList();
                    // A new collection replaces the old one rather than being filled in place,
                    // which is why the change is announced after the branches.
                    LookUpdetcodesoldepromos = new ObservableCollection<vdetcodesoldepromo>(detlist);
                }
                else
                {
                    var produit = mycontext.vdetcodesoldepromos.AsNoTracking().Where(x => x.codesoldepromoid == Entity.codesoldepromoid).ToList();
                    // With no site selected, stock is summed over every site for each product.
                    var stock = mycontext.vstockgeneralcts.AsNoTracking().GroupBy(v => new { v.produitid }).Select(x =>
                            new stock
                            {

                                produitid = x.Key.produitid,
                                qtestock = x.Sum(j => j.qtestock)
                            }).ToList();
                    // Same left join and copy as the branch with selected sites, differing only in
                    // which stock totals are joined.
                    var detlist = (from prod in produit
                                   join detail in stock
                                   on prod.produitid equals detail.produitid into Details
                                   from m in Details.DefaultIfEmpty()
                                   select new { prod, m }).Select(x =>
                                    new vdetcodesoldepromo()
                                    {
                                        detcodesoldepromoid = x.prod.detcodesoldepromoid,
                                        codesoldepromoid = x.prod.codesoldepromoid,
                                        produitid = x.prod.produitid,
                                        produitlibelle = x.prod.produitlibelle,
                                        produitcode = x.prod.produitcode,
                                        reference = x.prod.reference,
                                        barcode2 = x.prod.barcode2,
                                        remise = x.prod.remise,
                                        prixttc = x.prod.prixttc,
                                        prixttc2 = x.prod.prixttc2,
                                        prixttc3 = x.prod.prixttc3,
                                        prixttc4 = x.prod.prixttc4,
                                        prixttc5 = x.prod.prixttc5,
                                        remise2 = x.prod.remise2,
                                        remise3 = x.prod.remise3,
                                        remise4 = x.prod.remise4,
                                        remise5 = x.prod.remise5,
                                        ancienprix = x.prod.ancienprix,
                                        familleid = x.prod.familleid,
                                        ttc_vente = x.prod.ttc_vente,
                                        famillelibelle = x.prod.famillelibelle,
                                        sousfamilleid = x.prod.sousfamilleid,
                                        sousfamillelibelle = x.prod.sousfamillelibelle,
                                        fournisseur = x.prod.fournisseur,
                                        categoryid = x.prod.categoryid,
                                        categorylibelle = x.prod.categorylibelle,
                                        category2id = x.prod.category2id,
                                        category2libelle = x.prod.category2libelle,
                                        category3id = x.prod.category3id,
                                        category3libelle = x.prod.category3libelle,
                                        category4id = x.prod.category4id,
                                        category4libelle = x.prod.category4libelle,
                                        qtestock = x.m!=null?x.m.qtestock:0
                                    }).ToList();
                    LookUpdetcodesoldepromos = new ObservableCollection<vdetcodesoldepromo>(detlist);
                }
                // Bindings on LookUpdetcodesoldepromos must be told that the property now points
                // to a new collection.
                RaisePropertyChanged("LookUpdetcodesoldepromos");
                // Makes the grid redraw from the new data. The call is skipped when the grid does
                // not exist yet.
                if (mygrid != null)
                    mygrid.RefreshData();
            }
            catch (Exception s)
            {
            }
        }
    }
}
