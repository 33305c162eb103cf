/*
 * Builds the sales summary screen from the current filter selections and the chosen indicators.
 * The selections go into an `epi` filter holder, which narrows a no-tracking query over
 * `statdetcticketviews`. The loaded rows are then grouped by the first indicator, and optionally
 * by a second one, into `synthesevente` rows for the grid. The grid's headers, visible columns,
 * grouping and group sums follow the indicator. A top-ten list with an "Autres" remainder row
 * feeds one chart. Either a second top-ten chart or two per-department colour charts are filled, a
 * `ProgressDialog` advances through fixed steps, and any exception ends in a message box.
 */
using DevExpress.Xpf.Charts;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour syntheseventeView.xaml
    /// </summary>
    public partial class syntheseventeView : System.Windows.Controls.UserControl, INotifyPropertyChanged
    {

        /// <summary>
        /// Runs the whole refresh in one pass. It builds the filters, queries, groups and sorts the
        /// rows, then configures the grid and fills the charts. The progress dialog is closed after
        /// both the normal path and the catch path.
        /// </summary>
        private void Afficher(object obj)
        {
            try
            {
                #region ChknbbVent
                // The `epi` instance carries every filter list, flag, date and total that the
                // query and the projection methods below read. It gets a reference back to this
                // view.
                epi epi = new epi();
                epi.asja=this;
                // The progress dialog is opened before any work, so the user sees it during the
                // database query.
                pb = new ProgressDialog();
                pb.SetProgressProprity(1, 100, false);
                pb.Show();
                pb.UpdateProgress(10);

                // Every list starts empty rather than null, so the `Count` checks and `Contains`
                // calls below work even when nothing is selected.
                epi.distfamilleid = new List<int>();
                epi.distsousfamilleid = new List<int>();
                epi.distsaisons = new List<int>();
                epi.distrayons = new List<int>();
                epi.distsiteid = new List<int>();
                epi.disttailleid = new List<string>();
                epi.distcouleurid = new List<string>();

                // All filter flags start on. Each one is switched off further down when its
                // selection turns out to mean "no restriction".
                epi.issite = true;
                epi.isfamille = true;
                epi.istaille = true;
                epi.iscouleur = true;

                if (Selectedsites is not null)
                {
                    // The site list is replaced with a fresh list before filling. The same then
                    // happens for the other selections, with each selected item contributing its
                    // id, or its label for sizes and colours.
                    epi.distsiteid = new List<int>();
                    foreach (Galvalia.Model.site item in Selectedsites) epi.distsiteid.Add(item.siteid);
                }

                if (Selectedfamilles is not null)
                {
                    foreach (Galvalia.Model.famille item in Selectedfamilles) epi.distfamilleid.Add(item.familleid);
                }

                if (Selectedtailles is not null)
                {
                    // Sizes and colours are collected by label, not by id, so the query below
                    // matches on `taillelibelle` and `couleurlibelle` text.
                    foreach (Galvalia.Model.taille item in Selectedtailles) epi.disttailleid.Add(item.taillelibelle);
                }

                if (Selectedcouleurs is not null)
                {
                    foreach (Galvalia.Model.couleur item in Selectedcouleurs) epi.distcouleurid.Add(item.couleurlibelle);
                }

                epi.issousfamille = true;
                if (Selectedsousfamilles is not null)
                    foreach (Galvalia.Model.sousfamille item in Selectedsousfamilles) epi.distsousfamilleid.Add(item.sousfamilleid);

                epi.issaison = true;
                if (Selectedsaisons is not null)
                    foreach (Galvalia.Model.category4 item in Selectedsaisons) epi.distsaisons.Add(item.category4id);

                epi.israyon = true;
                if (Selectedrayons is not null)
                    foreach (Galvalia.Model.category item in Selectedrayons) epi.distrayons.Add(item.categoryid);

                // The supplier filter is on only when `Myfournisseurid` is positive. Zero or a
                // negative value leaves it off and keeps rows of every supplier.
                epi.isfournisseur = false;


                if (Myfournisseurid > 0)
                {
                    epi.isfournisseur = true;
                }

                // Selecting nothing and selecting every item both disable the filter. For example,
                // 3 of 5 families selected leaves `isfamille` true, and the query tests
                // `Contains`. With 0 or 5 of 5, `isfamille` becomes false and the family clause
                // reduces to true. The same rule holds for each block below, always comparing
                // against the full list behind that selection.
                if (epi.distfamilleid.Count == 0 ||
                    epi.distfamilleid.Count == familles.Count) epi.isfamille = false;

                if (epi.distsousfamilleid.Count == 0 ||
                    epi.distsousfamilleid.Count == sousfamilles.Count) epi.issousfamille = false;

                if (epi.distsaisons.Count == 0 ||
                    epi.distsaisons.Count == saisons.Count) epi.issaison = false;

                if (epi.distrayons.Count == 0 ||
                    epi.distrayons.Count == rayons.Count) epi.israyon = false;

                if (epi.distsiteid.Count == 0 ||
                    epi.distsiteid.Count == sites.Count) epi.issite = false;

                if (epi.disttailleid.Count == 0 ||
                    epi.disttailleid.Count == tailles.Count) epi.istaille = false;

                if (epi.distcouleurid.Count == 0 ||
                    epi.distcouleurid.Count == couleurs.Count) epi.iscouleur = false;


                // A combo index above zero makes the date bounds apply to `datedebutjournee`.
                // Index 0 makes them apply to `datedocument`.
                epi.modedate = combodate.SelectedIndex;

                // The bounds are copied as they are, so a missing date stays null and its clause
                // is skipped in the query.
                epi.vdatedeb = datedebut is null ? null : datedebut;
                epi.vdatefin = datefin is null ? null : datefin;

                pb.UpdateProgress(20);


                // Each clause has the form "flag ? test : true", so a switched-off filter keeps
                // every row. The date clauses check this view's `datedebut` and `datefin` for a
                // value, but compare against the copies in `epi`. When the season or department
                // filter is on, rows with a null `category4id` or `categoryid` are excluded before
                // the cast. `ToList` runs the query once, and all grouping afterwards happens in
                // memory on `clt`.
                List<Galvalia.Model.statdetcticketview> clt =
                  mycontext.statdetcticketviews.AsNoTracking().Where(x => true
                     && x.typeproduitid == 1
                     && (this.datedebut.HasValue ? epi.modedate > 0 ? x.datedebutjournee >= epi.vdatedeb : x.datedocument >= epi.vdatedeb : true)
                     && (this.datefin.HasValue ? epi.modedate > 0 ? x.datedebutjournee <= epi.vdatefin : x.datedocument <= epi.vdatefin : true)
                     && (epi.issite ? epi.distsiteid.Contains(x.siteid) : true)
                     && (epi.isfournisseur ? x.fournisseurid == this.Myfournisseurid : true)
                     && (epi.issaison ? x.category4id != null && epi.distsaisons.Contains((int)x.category4id) : true)
                     && (epi.israyon ? x.categoryid != null && epi.distrayons.Contains((int)x.categoryid) : true)
                     && (epi.isfamille ? epi.distfamilleid.Contains(x.familleid) : true)
                     && (epi.issousfamille ? epi.distsousfamilleid.Contains(x.sousfamilleid) : true)
                     && (epi.istaille ?  epi.disttailleid.Any(vv => vv == x.taillelibelle) : true)
                     && (epi.iscouleur ? epi.distcouleurid.Any(vv => vv == x.couleurlibelle) : true)
                  ).ToList();


                pb.UpdateProgress(30);

                // `clt2` holds the grouped rows that end up in the grid. It stays empty if the
                // indicator id matches no case of the switch below.
                List<synthesevente> clt2 = new List<synthesevente>();


                // With nothing chosen in the first indicator combo, id 1 is used, which is the
                // product grouping of the switch. An empty second combo gives 0, meaning no second
                // level.
                int indicid = comboindicateur.EditValue is not null ? (comboindicateur.EditValue as indicateurstat).id : 1;
                int indicid2 = comboindicateur2.EditValue is not null ? (comboindicateur2.EditValue as indicateurstat).id : 0;

                int modeperf = comboperformance.SelectedIndex;

                // This string names the measure used for ranking and for the charts'
                // `ValueDataMember`. Combo index 0 gives the net amount including tax field, and
                // any other index gives the quantity field.
                epi.libperformance = comboperformance.SelectedIndex == 0 ? "totalttcnet" : "qte";

                // The labels become the grid headers and chart titles. Without a first indicator
                // the header reads "Libelle", and without a second it is a single space.
                string indl1 = comboindicateur.EditValue is not null ? (comboindicateur.EditValue as indicateurstat).libelle : "Libelle";
                string indl2 = comboindicateur2.EditValue is not null ? (comboindicateur2.EditValue as indicateurstat).libelle : " ";

                this.indicateurlib = indl1;

                // The totals are taken over every filtered row, before any grouping. They are
                // handed to the projections together with the performance measure.
                epi.totalttc = clt.Sum(x => x.totalttcnet);
                epi.totalqte = clt.Sum(x => x.qte);
                SyntheseGroupProjection sgp = new SyntheseGroupProjection { libperformance = epi.libperformance, totalqte = epi.totalqte, totalttc = epi.totalttc };

                pb.UpdateProgress(40);

                // Indicator 1 groups by `produitid`. Indicator 6 groups by `produit2id` and adds
                // stock figures. The other cases group by one key each: colour, size, site,
                // employee, department, season, sub-family, family, supplier, hour, day, week
                // number, year-month or discount.
                switch (indicid)
                {
                    case 1:
                        {
                            // A second indicator turns each product group into one row per pair of
                            // product and secondary key. For example, product 7 sold at two sites
                            // gives two rows with indicator 2 = 1.
                            if (indicid2 > 0)
                            {
                                switch (indicid2)
                                {
                                    case 1:
                                        {
                                            clt2 = clt.GroupBy(x => (x.produitid, x.siteid)).Select(epi.BuildProductSite).ToList();
                                            break;
                                        }
                                    case 2:
                                        {
                                            clt2 = clt.GroupBy(x => (x.produitid, x.fournisseurid)).Select(epi.BuildProductSupplier).ToList();
                                            break;
                                        }
                                    case 3:
                                        {
                                            clt2 = clt.GroupBy(x => (x.produitid, x.categoryid)).Select(epi.ParCategorie).ToList();
                                            break;
                                        }
                                    case 4:
                                        {
                                            clt2 = clt.GroupBy(x => (x.produitid, x.category4id)).Select(epi.ParCategorie4).ToList();
                                            break;
                                        }
                                    case 5:
                                        {
                                            clt2 = clt.GroupBy(x => (x.produitid, x.sousfamilleid)).Select(epi.ParSousFamille).ToList();
                                            break;
                                        }
                                    case 6:
                                        {
                                            clt2 = clt.GroupBy(x => (x.produitid, x.familleid)).Select(epi.ParFamille).ToList();
                                            break;
                                        }
                                    case 7:
                                        {
                                            // Days are keyed on `date.Date`, so every time of day
                                            // on one calendar date falls into the same group.
                                            clt2 = clt.GroupBy(x => (x.produitid, x.date.Date)).Select(epi.ParJour).ToList();
                                            break;
                                        }
                                    case 8:
                                        {
                                            // Months are keyed on year and month together, so the
                                            // same month in two different years stays in separate
                                            // groups.
                                            clt2 = clt.GroupBy(x => (x.produitid, x.date.Year, x.date.Month)).Select(epi.ParMois).ToList();
                                            break;
                                        }
                                    case 9:
                                        {
                                            clt2 = clt.GroupBy(x => (x.produitid, x.remise)).Select(epi.ToSyntheseRemise).ToList();
                                            break;
                                        }
                                }
                            }
                            else
                            {
                                // Without a second indicator there is one row per `produitid`. The
                                // projection comes from `sgp`, which holds the totals and the
                                // performance measure.
                                clt2 = clt.GroupBy(x => x.produitid).Select(sgp.ToSyntheseProduit).ToList();
                            }
                            break;
                        }
                    case 2:
                        {
                            // Each branch from here on groups by a single key, so every result row
                            // describes one value of that key across all filtered lines.
                            clt2 = clt.GroupBy(x => x.couleurid).Select(sgp.ToSyntheseCouleur).ToList();
                            break;
                        }
                    case 3:
                        {
                            clt2 = clt.GroupBy(x => x.tailleid).Select(sgp.ToSyntheseTaille).ToList();
                            break;
                        }
                    case 4:
                        {
                            clt2 = clt.GroupBy(x => x.siteid).Select(sgp.ToSyntheseSite).ToList();
                            break;
                        }
                    case 5:
                        {
                            clt2 = clt.GroupBy(x => x.employeeid).Select(sgp.ToSyntheseCommercial).ToList();
                            break;
                        }
                    case 6:
                        {
                            // `stk` holds the rows of site 101 with positive `stockvirtuel`, taken
                            // as they are without summing. It feeds `qtedepot`.
                            List<Galvalia.Model.stock2> stk =
                                      mycontext.stock2s.AsNoTracking().Where(x => x.siteid == 101 && x.stockvirtuel > 0).ToList();
                            // `stk2` sums positive `stockvirtuel` per product variant and site
                            // over all sites, whatever the site selection. It feeds `qtedispo`.
                            List<Galvalia.Model.stock2> stk2 =
                                mycontext.stock2s.AsNoTracking().Where(x => x.stockvirtuel > 0)
                                        .GroupBy(x => new { x.produit2id, x.siteid })
                                        .Select(x => new Galvalia.Model.stock2 { siteid = x.Key.siteid, produit2id = x.Key.produit2id, stockvirtuel = x.Sum(j => j.stockvirtuel) }).ToList();
                            // `stk3` is built like `stk2` but keeps only the selected sites when
                            // the site filter is on. It feeds `qtestock`. With no site filter, it
                            // holds the same rows as `stk2`.
                            List<Galvalia.Model.stock2> stk3 =
                                mycontext.stock2s.AsNoTracking().Where(x => x.stockvirtuel > 0 && (epi.issite ? epi.distsiteid.Contains(x.siteid) : true))
                                     .GroupBy(x => new { x.produit2id, x.siteid })
                                     .Select(x => new Galvalia.Model.stock2 { siteid = x.Key.siteid, produit2id = x.Key.produit2id, stockvirtuel = x.Sum(j => j.stockvirtuel) }).ToList();

                            // Indicator 6 first groups by `produit2id` and the secondary key into
                            // `clt22`. It then left-joins the stock lists onto those rows.
                            if (indicid2 > 0)
                            {
                                List<synthesevente> clt22 = new List<synthesevente>();

                                switch (indicid2)
                                {
                                    case 1:
                                        {
                                            clt22 = clt.GroupBy(x => new { x.produit2id, x.siteid }).Select(sgp.ToSyntheseSiteProduit).ToList();
                                            break;
                                        }
                                    case 2:
                                        {
                                            clt22 = clt.GroupBy(x => new { x.produit2id, x.fournisseurid }).Select(sgp.ToSyntheseFournisseurProduit).ToList();
                                            break;
                                        }
                                    case 3:
                                        {
                                            // Departments and seasons use methods of this view,
                                            // passing the performance measure and totals
                                            // explicitly. The other cases use the `sgp` or `epi`
                                            // projections.
                                            clt22 = clt.GroupBy(x => (x.produit2id, x.categoryid)).Select(x => SyntheseParCategorie(x, epi.libperformance, epi.totalqte, epi.totalttc)).ToList();
                                            break;
                                        }
                                    case 4:
                                        {
                                            clt22 = clt.GroupBy(x => (x.produit2id, x.category4id)).Select(x => SyntheseParCategorie4(x, epi.libperformance, epi.totalqte, epi.totalttc)).ToList();
                                            break;
                                        }
                                    case 5:
                                        {
                                            clt22 = clt.GroupBy(x => new { x.produit2id, x.sousfamilleid }).Select(sgp.BySousFamille).ToList();
                                            break;
                                        }
                                    case 6:
                                        {
                                            clt22 = clt.GroupBy(x => new { x.produit2id, x.familleid }).Select(sgp.ByFamille).ToList();
                                            break;
                                        }
                                    case 7:
                                        {
                                            clt22 = clt.GroupBy(x => new { x.produit2id, x.date.Date }).Select(sgp.ByJour).ToList();
                                            break;
                                        }
                                    case 8:
                                        {
                                            clt22 = clt.GroupBy(x => new { x.produit2id, x.date.Year, x.date.Month }).Select(sgp.ByMois).ToList();
                                            break;
                                        }
                                    case 9:
                                        {
                                            clt22 = clt.GroupBy(x => (x.produit2id, x.remise)).Select(epi.ToSyntheseRemise).ToList();
                                            break;
                                        }
                                }

                                // Only the site secondary key (1) carries a site per row to match
                                // stock against. Every other secondary key joins stock by
                                // `produit2id` alone.
                                if (indicid2 != 1)
                                {
                                    // `stk3` is summed across its sites into one row per product
                                    // variant before the join. For example, 4 units at one
                                    // selected site and 6 at another give 10.
                                    stk3 = stk3.GroupBy(x => x.produit2id)
                                               .Select(x => new Galvalia.Model.stock2 { produit2id = x.Key, stockvirtuel = x.Sum(j => j.stockvirtuel) }).ToList();

                                    // Left joins through `DefaultIfEmpty` keep every grouped row
                                    // even when no stock row matches. A missing match gives 0 in
                                    // the matching stock column.
                                    clt2 = (from l1 in clt22
                                            join l2 in stk2 on l1.produit2id equals l2.produit2id into det2
                                            from stc2 in det2.DefaultIfEmpty()
                                            join l3 in stk on l1.produit2id equals l3.produit2id into det3
                                            from stc in det3.DefaultIfEmpty()
                                            join l4 in stk3 on l1.produit2id equals l4.produit2id into det5
                                            from stc3 in det5.DefaultIfEmpty()
                                            select new synthesevente
                                            {
                                                // Every sales field is copied from the grouped row.
                                                // Only the three stock quantities come from the
                                                // joins.
                                                indicateurid = l1.indicateurid,
                                                indicateur2id = l1.indicateur2id,
                                                indicateur2libelle = l1.indicateur2libelle,
                                                remise = l1.remise,
                                                indicateurlibelle = l1.indicateurlibelle,
                                                fournisseurlibelle = l1.fournisseurlibelle,
                                                famillelibelle = l1.famillelibelle,
                                                sousfamillelibelle = l1.sousfamillelibelle,
                                                categorylibelle = l1.categorylibelle,
                                                category4libelle = l1.category4libelle,
                                                reference = l1.reference,
                                                barcode2 = l1.barcode2,
                                                code = l1.code,
                                                taillelibelle = l1.taillelibelle,
                                                couleurlibelle = l1.couleurlibelle,
                                                produit2id = l1.produit2id,
                                                produitid = l1.produitid,
                                                qte = l1.qte,
                                                prixttc = l1.prixttc,
                                                totalttc = l1.totalttc,
                                                totalttcnet = l1.totalttcnet,
                                                totalhtnet = l1.totalhtnet,
                                                pourcentage = l1.pourcentage,
                                                sitelibelle = l1.sitelibelle,
                                                siteid = l1.siteid,
                                                qtedispo = stc2 == null ? 0 : stc2.stockvirtuel,
                                                qtedepot = stc is null ? 0 : stc.stockvirtuel,
                                                qtestock = stc3 == null ? 0 : stc3.stockvirtuel
                                            }).ToList();
                                }
                                else
                                {
                                    // With the site secondary key, `qtedispo` and `qtestock` are
                                    // matched on both `produit2id` and `siteid`, so each row shows
                                    // the stock of its own site. `qtedepot` is still matched on
                                    // the product alone.
                                    clt2 = (from l1 in clt22
                                            join l2 in stk2 on new { l1.produit2id, l1.siteid } equals new { l2.produit2id, l2.siteid } into det2
                                            from stc2 in det2.DefaultIfEmpty()
                                            join l3 in stk on l1.produit2id equals l3.produit2id into det3
                                            from stc in det3.DefaultIfEmpty()
                                            join l4 in stk3 on new { l1.produit2id, l1.siteid } equals new { l4.produit2id, l4.siteid } into det5
                                            from stc3 in det5.DefaultIfEmpty()
                                            select new synthesevente
                                            {
                                                indicateurid = l1.indicateurid,
                                                indicateur2id = l1.indicateur2id,
                                                indicateur2libelle = l1.indicateur2libelle,
                                                remise = l1.remise,
                                                indicateurlibelle = l1.indicateurlibelle,
                                                fournisseurlibelle = l1.fournisseurlibelle,
                                                famillelibelle = l1.famillelibelle,
                                                sousfamillelibelle = l1.sousfamillelibelle,
                                                categorylibelle = l1.categorylibelle,
                                                category4libelle = l1.category4libelle,
                                                reference = l1.reference,
                                                barcode2 = l1.barcode2,
                                                code = l1.code,
                                                taillelibelle = l1.taillelibelle,
                                                couleurlibelle = l1.couleurlibelle,
                                                produit2id = l1.produit2id,
                                                produitid = l1.produitid,
                                                qte = l1.qte,
                                                prixttc = l1.prixttc,
                                                totalttc = l1.totalttc,
                                                totalttcnet = l1.totalttcnet,
                                                totalhtnet = l1.totalhtnet,
                                                pourcentage = l1.pourcentage,
                                                sitelibelle = l1.sitelibelle,
                                                siteid = l1.siteid,
                                                qtedispo = stc2 == null ? 0 : stc2.stockvirtuel,
                                                qtedepot = stc is null ? 0 : stc.stockvirtuel,
                                                qtestock = stc3 == null ? 0 : stc3.stockvirtuel
                                            }).ToList();
                                }
                            }
                            else
                            {

                                // Without a second indicator, the grid rows are one per product
                                // variant, and both summed stock lists are reduced to one row per
                                // variant to match.
                                List<synthesevente> clt22 = clt.GroupBy(x => x.produit2id).Select(epi.ToSyntheseProduit).ToList();

                                // After this step `qtedispo` is the positive stock over all sites
                                // and `qtestock` the positive stock over the selected sites. For
                                // example, 5 units at a selected site and 3 at another give 8 and
                                // 5.
                                stk2 = stk2.GroupBy(x => x.produit2id)
                                           .Select(x => new Galvalia.Model.stock2 { produit2id = x.Key, stockvirtuel = x.Sum(j => j.stockvirtuel) }).ToList();
                                stk3 = stk3.GroupBy(x => x.produit2id)
                                           .Select(x => new Galvalia.Model.stock2 { produit2id = x.Key, stockvirtuel = x.Sum(j => j.stockvirtuel) }).ToList();

                                // Same left-join pattern as above. The second-indicator fields are
                                // not copied here, as no second grouping exists.
                                clt2 = (from l1 in clt22
                                        join l2 in stk2 on l1.produit2id equals l2.produit2id into det2
                                        from stc2 in det2.DefaultIfEmpty()
                                        join l3 in stk on l1.produit2id equals l3.produit2id into det3
                                        from stc in det3.DefaultIfEmpty()
                                        join l4 in stk3 on l1.produit2id equals l4.produit2id into det5
                                        from stc3 in det5.DefaultIfEmpty()
                                        select new synthesevente
                                        {
                                            indicateurid = l1.indicateurid,
                                            remise = l1.remise,
                                            indicateurlibelle = l1.indicateurlibelle,
                                            fournisseurlibelle = l1.fournisseurlibelle,
                                            famillelibelle = l1.famillelibelle,
                                            sousfamillelibelle = l1.sousfamillelibelle,
                                            categorylibelle = l1.categorylibelle,
                                            category4libelle = l1.category4libelle,
                                            reference = l1.reference,
                                            barcode2 = l1.barcode2,
                                            code = l1.code,
                                            taillelibelle = l1.taillelibelle,
                                            couleurlibelle = l1.couleurlibelle,
                                            produit2id = l1.produit2id,
                                            produitid = l1.produitid,
                                            qte = l1.qte,
                                            prixttc = l1.prixttc,
                                            totalttc = l1.totalttc,
                                            totalttcnet = l1.totalttcnet,
                                            totalhtnet = l1.totalhtnet,
                                            pourcentage = l1.pourcentage,
                                            sitelibelle = l1.sitelibelle,
                                            qtedispo = stc2 == null ? 0 : stc2.stockvirtuel,
                                            qtedepot = stc is null ? 0 : stc.stockvirtuel,
                                            qtestock = stc3 == null ? 0 : stc3.stockvirtuel,
                                            siteid = l1.siteid
                                        }).ToList();
                            }
                            break;
                        }
                    case 7:
                        {
                            clt2 = clt.GroupBy(x => x.categoryid).Select(epi.ToSyntheseCategorie).ToList();
                            break;
                        }
                    case 8:
                        {
                            clt2 = clt.GroupBy(x => x.category4id).Select(epi.ToSyntheseCategorie4).ToList();
                            break;
                        }
                    case 9:
                        {
                            clt2 = clt.GroupBy(x => x.sousfamilleid).Select(epi.ToSyntheseSousFamille).ToList();
                            break;
                        }
                    case 10:
                        {
                            clt2 = clt.GroupBy(x => x.familleid).Select(epi.ToSyntheseFamille).ToList();
                            break;
                        }
                    case 11:
                        {
                            clt2 = clt.GroupBy(x => x.fournisseurid).Select(epi.ToSyntheseFournisseur).ToList();
                            break;
                        }
                    case 12:
                        {
                            // Grouping by `date.Hour` merges the same hour across all days of the
                            // period, giving at most 24 rows.
                            clt2 = clt.GroupBy(x => x.date.Hour).Select(epi.ToSyntheseNumero).ToList();
                            break;
                        }
                    case 13:
                        {
                            clt2 = clt.GroupBy(x => x.date.Date).Select(epi.ToSyntheseDate).ToList();
                            break;
                        }
                    case 14:
                        {
                            // The week key is whatever `GetWeekNumber` returns for the line's
                            // date. Lines whose dates give the same number share one row.
                            clt2 = clt.GroupBy(x => GetWeekNumber(x.date)).Select(epi.BuildWeek).ToList();
                            break;
                        }
                    case 15:
                        {
                            clt2 = clt.GroupBy(x => (x.date.Year, x.date.Month)).Select(epi.BuildMonth).ToList();
                            break;
                        }
                    case 16:
                        {
                            clt2 = clt.GroupBy(x => x.remise).Select(epi.BuildRemise).ToList();
                            break;
                        }

                }

                // Rows with zero quantity are dropped in every case. Indicators below 12 are
                // ranked through the `epi` sort values, and the time and discount indicators (12
                // and above) are listed by ascending `indicateurid`.
                if (indicid < 12)
                {
                    // For a product view with a second indicator, rows are ordered by
                    // `indicateur2id` first, so rows sharing a secondary value sit together for
                    // the grid grouping below.
                    if ((indicid == 1 || indicid == 6) && indicid2 > 0) Listedets = new ObservableCollection<synthesevente>(clt2.Where(x => x.qte != 0).OrderBy(x => x.indicateur2id).ThenByDescending(epi.PeriodSortValue));
                    else
                        Listedets = new ObservableCollection<synthesevente>(clt2.Where(x => x.qte != 0).OrderByDescending(epi.RemiseSortValue));
                }
                else Listedets = new ObservableCollection<synthesevente>(clt2.Where(x => x.qte != 0).OrderBy(x => x.indicateurid));


                pb.UpdateProgress(50);


                // The grid is bound before its columns are adjusted. Its column configuration
                // below then applies to this new source.
                gridControl.ItemsSource = Listedets;

                pb.UpdateProgress(60);

                // Only the two product indicators (1 and 6) show the product detail columns. They
                // also switch the lower charts from the second top ten to the department charts.
                bool isprod = indicid == 1 || indicid == 6 ? true : false;

                gridControl.Columns["indicateurlibelle"].Header = indl1;
                gridControl.Columns["indicateur2libelle"].Header = indl2;
                gridControl.Columns["remise"].Visible = isprod;
                gridControl.Columns["fournisseurlibelle"].Visible = isprod;
                gridControl.Columns["famillelibelle"].Visible = isprod;
                gridControl.Columns["sousfamillelibelle"].Visible = isprod;
                gridControl.Columns["categorylibelle"].Visible = isprod;
                gridControl.Columns["category4libelle"].Visible = isprod;
                gridControl.Columns["reference"].Visible = isprod;
                gridControl.Columns["barcode2"].Visible = isprod;

                // Stock columns make sense only for indicator 6, the only path that fills
                // `qtestock`, `qtedispo` and `qtedepot`.
                gridControl.Columns["qtestock"].Visible = indicid == 6;
                gridControl.Columns["qtedispo"].Visible = indicid == 6;
                gridControl.Columns["qtedepot"].Visible = indicid == 6;

                gridControl.Columns["code"].Visible = isprod;
                gridControl.Columns["taillelibelle"].Visible = indicid == 6 && isprod;
                gridControl.Columns["couleurlibelle"].Visible = indicid == 6 && isprod;
                // The second label column is shown only when a second indicator is chosen and its
                // combo is itself visible.
                gridControl.Columns["indicateur2libelle"].Visible = indicid2 > 0 && comboindicateur2.Visibility == Visibility.Visible;


                // A product view with a second indicator groups the grid by the second label, with
                // group sums of quantity and net amount. Any other view is ungrouped.
                if (isprod && indicid2 > 0)
                {
                    // The column is found by field name. `GroupBy` at index 0 makes it the first
                    // and only grouping level before the summaries are rebuilt.
                    var gridcol = gridControl.Columns.FirstOrDefault(o => o.FieldName.Contains("indicateur2libelle"));
                    gridControl.GroupBy(gridcol, 0, true);
                    // Clearing first keeps repeated refreshes from stacking duplicate summary
                    // items.
                    gridControl.GroupSummary?.Clear();

                    gridControl.GroupSummary.Add(new GridSummaryItem
                    {
                        SummaryType = DevExpress.Data.SummaryItemType.Sum,
                        FieldName = "qte",
                        DisplayFormat = "0.###",
                        ShowInColumn = "qte"
                    });

                    gridControl.GroupSummary.Add(new GridSummaryItem
                    {
                        SummaryType = DevExpress.Data.SummaryItemType.Sum,
                        FieldName = "totalttcnet",
                        DisplayFormat = "# ### ##0.000",
                        ShowInColumn = "totalttcnet"
                    });

                }
                else
                {
                    // Setting `GroupCount` to 0 removes any grouping left from an earlier product
                    // view.
                    gridControl.GroupCount = 0;
                    gridControl.GroupSummary?.Clear();
                }

                // Data is refreshed before expanding, so the expansion applies to the groups built
                // from the new rows.
                gridControl.RefreshData();
                gridControl.ExpandAllGroups();
                pb.UpdateProgress(70);

                // The first chart gets the ten best products plus one "Autres" row. Products are
                // keyed on `produit2id` for indicator 6 and on `produitid` otherwise.
                List<synthesevente> clt2top = new List<synthesevente>();

                // The top ten keeps only groups whose total quantity is positive. The groups are
                // sorted first, so the ten kept are the ten best.
                if (indicid == 6)
                {
                    clt2top = clt.GroupBy(x => x.produit2id).
                         Where(x => x.Sum(a => a.qte) > 0).
                         Select(epi.BuildProductDetail)
                         .OrderByDescending(epi.ProductDetailSortValue)
                         .Take(10)
                         .ToList();
                }
                else
                {
                    clt2top = clt.GroupBy(x => x.produitid).
                         Where(x => x.Sum(a => a.qte) > 0).
                         Select(epi.BuildProduct)
                         .OrderByDescending(epi.ProductSortValue)
                         .Take(10)
                         .ToList();
                }

                pb.UpdateProgress(80);

                // The top-ten rows are copied into a new collection, so adding the remainder row
                // does not change `clt2top`.
                Listedet2s = new ObservableCollection<synthesevente>(clt2top);



                // The remainder is the grid total minus the top-ten total. For example, 150 units
                // in the grid and 120 in the top ten give 30 for "Autres". Rows dropped for zero
                // quantity add nothing to the quantity sum.
                decimal a = Listedets.Sum(x => x.qte) - clt2top.Sum(x => x.qte);
                decimal b = Listedets.Sum(x => x.totalttcnet) - clt2top.Sum(x => x.totalttcnet);

                // The "Autres" row is always appended, even when the top ten already covers every
                // product and its values are zero.
                Listedet2s.Add(new synthesevente { indicateurid = 0, indicateurlibelle = "Autres", reference = "Autres", qte = a, totalttcnet = b });

                // The series reads its values from the field named by the performance measure, so
                // the same list plots either amount or quantity.
                this.series.DataSource = Listedet2s;
                this.series.ValueDataMember = epi.libperformance;

                pb.UpdateProgress(90);

                // Views that are not product views show a second top ten, made directly of the
                // grid's grouped rows.
                if (!isprod)
                {
                    // This takes the first ten of `clt2` after ordering by `epi.PerformanceLabel`.
                    // `clt2` has not gone through the zero-quantity filter.
                    List<synthesevente> clt5 = clt2.OrderByDescending(epi.PerformanceLabel).Take(10).ToList();

                    Listedet3s = new ObservableCollection<synthesevente>(clt5);

                    // "Autres" is added here only when more than ten groups exist. For example, 14
                    // groups give ten rows plus "Autres", while 8 groups give just the 8 rows.
                    if (clt2.Count > 10)
                    {
                        decimal a2 = Listedets.Sum(x => x.qte) - clt5.Sum(x => x.qte);
                        decimal b2 = Listedets.Sum(x => x.totalttcnet) - clt5.Sum(x => x.totalttcnet);

                        Listedet3s.Add(new synthesevente { indicateurid = 0, indicateurlibelle = "Autres", reference = "Autres", qte = a2, totalttcnet = b2 });
                    }

                    this.series2.DataSource = Listedet3s;
                    this.series2.ValueDataMember = epi.libperformance;

                    // The legend names the first indicator, matching the grid header.
                    this.legendtop2.Content = "Top 10 " + indl1;
                }
                else
                {
                    // Product views instead fill the two department charts. Departments are ranked
                    // by performance and only the first two are drawn. Each chart shows the five
                    // best colours of that department. With fewer than two departments, the second
                    // chart keeps its previous data.
                    List<synthesevente> clt5 = clt.GroupBy(x => x.categoryid).
                         Select(epi.BuildCategory)
                         .OrderByDescending(epi.CategorySortValue)
                         .ToList();

                    // `i` counts the departments handled. Only the first two in ranking order are
                    // drawn.
                    int i = 1;

                    foreach (synthesevente item in clt5)
                    {
                        // A department row's `indicateurid` is matched against each line's
                        // `categoryid` to pick that department's lines. Those lines are grouped by
                        // colour, ranked, and cut to five.
                        List<synthesevente> clt6 = clt.Where(x => x.categoryid == item.indicateurid).GroupBy(x => x.couleurid).
                        Select(epi.BuildColor).OrderByDescending(epi.ColorSortValue).Take(5).ToList();

                        if (i == 1)
                        {
                            // This subscribes to `CustomDrawSeriesPoint` on every call, each time
                            // the first department is drawn.
                            chartrayon1.CustomDrawSeriesPoint += Chartrayon1_CustomDrawSeriesPoint;
                            serierayon1.DataSource = new ObservableCollection<synthesevente>(clt6);
                            serierayon1.ValueDataMember = epi.libperformance;
                            // `DataSourceSorted` marks the points as already ordered, matching the
                            // descending sort applied just above.
                            serierayon1.DataSourceSorted = true;
                            chartrayon1.Titles.Clear();
                            chartrayon1.Titles.Add(new Title
                            {
                                Content = "Top 5 Couleurs " + item.indicateurlibelle,
                                HorizontalAlignment = HorizontalAlignment.Center
                            });
                        }
                        else
                        {
                            // The second department reuses the same steps on the second chart. The
                            // first chart is never touched here.
                            serierayon2.DataSource = new ObservableCollection<synthesevente>(clt6);
                            serierayon2.ValueDataMember = epi.libperformance;
                            serierayon2.DataSourceSorted = true;
                            chartrayon2.Titles.Clear();
                            chartrayon2.Titles.Add(new Title
                            {
                                Content = "Top 5 Couleurs " + item.indicateurlibelle,
                                HorizontalAlignment = HorizontalAlignment.Center
                            });
                        }

                        // The loop stops after the second department, so any further departments
                        // in `clt5` are ignored.
                        if (i == 2) break;
                        else i += 1;
                    }
                }

                // The first visible row is focused and selected, so the grid opens with a current
                // row after each refresh.
                int i1 = gridControl.GetRowHandleByVisibleIndex(0);
                gridControl.View.FocusedRowHandle = i1;
                gridControl.SelectItem(i1);

                // The title is rebuilt on each call, so it always names the current first
                // indicator.
                chartControl2.Titles.Clear();
                chartControl2.Titles.Add(new Title
                {
                    Content = "CA Ventes/" + indl1,
                    HorizontalAlignment = HorizontalAlignment.Center
                });

                // Exactly one of the two lower areas is visible: `chartControl2` for views that
                // are not product views, and `gridrayon` for product views.
                chartControl2.Visibility = isprod ? Visibility.Collapsed : Visibility.Visible;
                gridrayon.Visibility = !isprod ? Visibility.Collapsed : Visibility.Visible;


                pb.UpdateProgress(100);


                #endregion
            }
            catch(Exception ex)
            {
                // Any failure during the query, grouping or display shows only the exception
                // message. The view keeps whatever state it reached before the failure.
                DevExpress.Xpf.Core.DXMessageBox.Show(ex.Message);
            }
            // The null-conditional close runs after both the normal path and the catch, so the
            // progress dialog does not stay open after an error.
            pb?.Close();
        }
    }
}
