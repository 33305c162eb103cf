/*
 * Builds the sales and purchase analysis grid for the indicator chosen in comboindicateur.
 * Afficher reads the view's filter selections and loads the matching vdetventeachats rows into
 * memory with a single query. It then groups those rows by the chosen dimension, optionally split
 * again by the dimension chosen in comboindicateur2. For indicator 1, each row is a product
 * enriched with product-view data, available stock and a promo price; the other handled indicators
 * use the grouped totals directly. A second projection derives the quantity difference and margin
 * percentages, and the sorted rows are bound to gridControl with matching headers, grouping and
 * group summaries, while the ProgressDialog kept in pb shows progress and is closed at the end.
 */
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for analyseurgeneralView.xaml
    /// </summary>
    public partial class analyseurgeneralView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Event-style handler that rebuilds the whole result set on each call. The obj argument is
        /// not read. All inputs come from the combos, the Selected* collections, the date fields
        /// and Myfournisseurid. Any exception inside the try block is shown in a message box rather
        /// than rethrown.
        /// </summary>
        private void Afficher(object obj)
        {
            // The try block covers every step from reading the combos to expanding the grid
            // groups. One failure anywhere skips the remaining grid setup but still reaches the
            // dialog close after the catch.
            try
            {
                // The id of the selected indicateurstat decides the aggregation. With nothing
                // selected the method behaves as if id 1 was chosen, which gives one row per
                // product.
                int indicateurid = comboindicateur.EditValue != null ? ((indicateurstat)(comboindicateur.EditValue)).id : 1;

                // Only two class names are used. One is for the per-product indicator 1, and one
                // is shared by all other indicator ids.
                if (indicateurid == 1)
                {
                    classename = "analyseurgeneralView1";
                }
                else
                {
                    classename = "analyseurgeneralView2";
                }

                // A new dialog is stored in the pb field each time, so the close at the end of the
                // method acts on the dialog created by this call.
                pb = new ProgressDialog();
                // The bounds are set to 1 and 100 so the later UpdateProgress calls can pass
                // percentages from 10 to 100.
                pb.SetProgressProprity(1, 100,false);
                pb.Show();
                pb.UpdateProgress(10);

                // Existing columns are removed before initcolumns runs, so columns do not pile up
                // when the method is called several times. The header, visibility and grouping
                // code further down then looks the columns up by field name.
                if (gridControl.Columns != null)
                {
                    gridControl.Columns.Clear();
                }    
                initcolumns();

                // Each dist list holds the ids picked in one filter collection. They are reset to
                // null on the following lines, so null means "no selection collection was
                // supplied" until a collection is found.
                var distfamilleid = new List<int>();
                var distsousfamilleid = new List<int>();
                var distsaisons = new List<int>();
                var distrayons = new List<int>();
                var distsiteid = new List<int>();
                distsiteid = null; distfamilleid = null; distsousfamilleid = null;
                distrayons = null; distsaisons = null;
                // These flags start as true, but they are recomputed after the lists are filled.
                // Only those flags decide whether a filter clause applies in the query.
                bool issite = true;
                var isfamille = true;
                // Selected items are read through dynamic, so each item must expose a siteid
                // property convertible to int; otherwise a runtime binder exception is thrown and
                // reported by the catch.
                if (Selectedsites != null)
                {
                    distsiteid = new List<int>();
                    foreach (dynamic s in Selectedsites)
                    {
                        distsiteid.Add(s.siteid);
                    }
                }
                
                // Same pattern as for sites, reading familleid from each selected family item.
                if (Selectedfamilles != null)
                {
                    distfamilleid = new List<int>();
                    foreach (dynamic s in Selectedfamilles)
                    {
                        distfamilleid.Add(s.familleid);
                    }
                }

                var issousfamille = true;

                // Same pattern, reading sousfamilleid from each selected sub-family item.
                if (Selectedsousfamilles != null)
                {
                    distsousfamilleid = new List<int>();
                    foreach (dynamic s in Selectedsousfamilles)
                    {
                        distsousfamilleid.Add(s.sousfamilleid);
                    }
                   
                }

                // Seasons are read from the category4id property of each selected item, and the
                // query compares them with saisonid.
                var issaison = true;
                if (Selectedsaisons != null)
                {
                    distsaisons = new List<int>();
                    foreach (dynamic s in Selectedsaisons)
                    {
                        distsaisons.Add(s.category4id);
                    }
                }

                // Rayons are read from the categoryid property of each selected item, and the
                // query compares them with rayonid.
                var israyon = true;
                if (Selectedrayons != null)
                {
                    distrayons = new List<int>();
                    foreach (dynamic s in Selectedrayons)
                    {
                        distrayons.Add(s.categoryid);
                    }
                }

                // The supplier filter applies only when Myfournisseurid has a value greater than
                // zero. Null, zero and negative values all mean every supplier.
                var isfournisseur = false;

                if (Myfournisseurid != null && Myfournisseurid > 0)
                {
                    isfournisseur = true;
                }

                // These copies hold the bounds compared against datedocument. The query tests
                // datedebut and datefin for null and only uses a bound when one is present.
                DateTime? datedocumentdeb = datedebut == null ? null : datedebut.Value;
                DateTime? datedocumentfin = datefin == null ? null : datefin.Value;

                pb.UpdateProgress(20);

                // A filter is skipped when its list is null, empty, or has as many ids as the full
                // reference list. For example, picking 5 of 5 families adds no family clause,
                // while picking 2 of 5 adds one. The counts are compared, not the ids themselves.
                if (distfamilleid == null || distfamilleid.Count == 0 || distfamilleid.Count == familles.Count)
                {
                    isfamille = false;
                }
                if (distsousfamilleid == null || distsousfamilleid.Count == 0 || distsousfamilleid.Count == sousfamilles.Count)
                {
                    issousfamille = false;
                }
                // When issaison stays false, rows with a null saisonid are kept. When it is true,
                // the query below drops them, because it requires a non-null saisonid.
                if (distsaisons == null || distsaisons.Count == 0 || distsaisons.Count == saisons.Count)
                {
                    issaison = false;
                }
                // The same holds for rayons. Leaving israyon false keeps rows whose rayonid is
                // null, and setting it true excludes them.
                if (distrayons == null || distrayons.Count == 0 || distrayons.Count == rayons.Count)
                {
                    israyon = false;
                }
                if (distsiteid == null || distsiteid.Count == 0 || distsiteid.Count == sites.Count)
                {
                    issite = false;
                }
                pb.UpdateProgress(30);

                // myvalues starts empty. Any indicator or second-indicator id that no switch case
                // handles leaves it empty, so the grid shows no rows.
                List<synthesevente> myvalues = new List<synthesevente>();
                // n2 is the id of the optional second dimension. Zero means comboindicateur2 has
                // no selection and no split is done.
                var n2 = comboindicateur2.EditValue != null ? ((indicateurstat)(comboindicateur2.EditValue)).id : 0;

                // The fallback texts are used as column headers when a combo has no selection.
                var libelleprecedent = comboindicateur.EditValue != null ? ((indicateurstat)(comboindicateur.EditValue)).libelle : "Libelle";

                var libelle2precedent = comboindicateur2.EditValue != null ? ((indicateurstat)(comboindicateur2.EditValue)).libelle : " ";
                // The main indicator label is also stored in indicateurlib, outside this method's
                // local variables.
                indicateurlib = libelleprecedent;

                pb.UpdateProgress(40);
                // Every condition uses the form flag ? test : true, so a disabled filter adds no
                // restriction. Only rows with typeproduitid 1 are ever loaded. The final ToList
                // brings the whole filtered set into memory. All later GroupBy calls, including
                // the FirstOrDefault label lookups, run in LINQ to Objects on this list.
                var mydetvente = mycontext.vdetventeachats
                    .Where(x =>  x.typeproduitid== 1 && (datedebut!=null? x.datedocument >= datedocumentdeb:true) && (datefin!=null?x.datedocument <= datedocumentfin:true) &&
                                 (issite ? distsiteid.Any(vv => vv == x.siteid) : true) &&
                                 (isfournisseur ? x.fournisseurid == Myfournisseurid : true) &&
                                 (issaison ? x.saisonid != null && distsaisons.Any(vv => vv == (int)x.saisonid):true)&& 
                                 (israyon? x.rayonid != null && distrayons.Any(vv => vv == (int)x.rayonid) : true)
                                 && (isfamille ? distfamilleid.Any(vv => vv == x.familleid) : true) &&
                                 (issousfamille ? distsousfamilleid.Any(vv => vv == x.sousfamilleid) : true)
                    
                    )
                    .ToList();

                // listedets receives the stock per product. Only indicator 1 fills and reads it.
                var listedets = new List<synthesevente>();
                // Handled indicator ids are 1, 4, 7, 8, 9, 10, 11, 13 and 15. There is no default
                // branch, so other ids produce an empty result.
                switch (indicateurid)
                {
                    // Indicator 1 gives one row per product, or one row per product and
                    // second-dimension value when n2 is set. These rows are then joined with
                    // product, stock and promo data.
                    case 1:
                        // The distinct product ids seen in the filtered details limit the stock,
                        // product and promo queries to those products.
                        var disprodid = mydetvente.Select(x => x.produitid).Distinct().ToList();
                        // Stock comes from vstockgeneralcts when mydbinit.Istaillecouleur is set,
                        // and from stocks otherwise. Both branches sum qtestock per product,
                        // restricted to the selected sites when the site filter is on.
                        if (mydbinit.Istaillecouleur)
                        {
                            // The rows are materialized before GroupBy, so the per-product sum
                            // runs in memory. For example, stock rows of 4 and 6 for one product
                            // on two selected sites give qtedispo 10.
                            listedets = mycontext.vstockgeneralcts.Where(x => (issite ? distsiteid.Contains(x.siteid) : true) && disprodid.Any(vv => vv == x.produitid)).ToList().GroupBy(x => x.produitid).Select(x => new synthesevente { produitid = x.Key, 
                                qtedispo = x.Sum(j=>j.qtestock) }).ToList();
                        }
                        else
                        {
                            listedets = mycontext.stocks.Where(x => (issite ? distsiteid.Contains(x.siteid) : true)
                                && disprodid.Any(vv => vv == x.produitid)).ToList().GroupBy(x => x.produitid).Select(x => new synthesevente
                            {
                                produitid = x.Key,
                                qtedispo = x.Sum(j => j.qtestock)
                            }).ToList();
                        }

                        // With a second dimension, each product is split into one row per value of
                        // that dimension. indicateur2id and indicateur2libelle identify the value.
                        if (n2 > 0)
                        {
                            switch (n2)
                            {
                                // The split is by site. The label is taken from the first detail
                                // row of each group, on the basis that all rows of a site carry
                                // the same sitelibelle.
                                case 1:
                                    myvalues = mydetvente.GroupBy(x => new { x.produitid, x.siteid })
                                        .Select(x => new synthesevente
                                        {
                                            indicateurid = x.Key.produitid,
                                            produitid = x.Key.produitid,
                                            indicateur2id = x.Key.siteid,
                                            indicateur2libelle = x.FirstOrDefault().sitelibelle,
                                            qte = x.Sum(j => j.qte),
                                            qteachat = x.Sum(j => j.qteachat),
                                            totalttc = x.Sum(j => j.totalttc),
                                            totalttcnet = x.Sum(j => j.totalttcnet),
                                            totalhtnet = x.Sum(j => j.totalhtnet),
                                            totalttcachat = x.Sum(j => j.totalttcachat),
                                            totalttcnetachat = x.Sum(j => j.totalttcnetachat),
                                            totalhtnetachat = x.Sum(j => j.totalhtnetachat),
                                            totalhtachat = x.Sum(j => j.totalhtachat)
                                        }).ToList();
                                    break;

                                // The split is by supplier. Rows with a null fournisseurid form
                                // their own group, and that group's indicateur2id is 0.
                                case 2:
                                    myvalues = mydetvente.GroupBy(x => new { x.produitid, x.fournisseurid })
                                        .Select(x => new synthesevente
                                        {
                                            indicateurid = x.Key.produitid,
                                            produitid = x.Key.produitid,
                                            indicateur2id = x.Key.fournisseurid != null ? (long)x.Key.fournisseurid : 0,
                                            indicateur2libelle = x.FirstOrDefault().fournisseurlibelle,
                                            qte = x.Sum(j => j.qte),
                                            qteachat = x.Sum(j => j.qteachat),
                                            totalttc = x.Sum(j => j.totalttc),
                                            totalttcnet = x.Sum(j => j.totalttcnet),
                                            totalhtnet = x.Sum(j => j.totalhtnet),
                                            totalttcachat = x.Sum(j => j.totalttcachat),
                                            totalttcnetachat = x.Sum(j => j.totalttcnetachat),
                                            totalhtnetachat = x.Sum(j => j.totalhtnetachat),
                                            totalhtachat = x.Sum(j => j.totalhtachat)
                                        }).ToList();
                                    break;

                                // The split is by rayon. A null rayonid group is reported with
                                // indicateur2id 0.
                                case 3:
                                    myvalues = mydetvente.GroupBy(x => new { x.produitid, x.rayonid })
                                        .Select(x => new synthesevente
                                        {
                                            indicateurid = x.Key.produitid,
                                            produitid = x.Key.produitid,
                                            indicateur2id = x.Key.rayonid != null ? (long)x.Key.rayonid : 0,
                                            indicateur2libelle = x.FirstOrDefault().rayonlibelle,
                                            qte = x.Sum(j => j.qte),
                                            qteachat = x.Sum(j => j.qteachat),
                                            totalttc = x.Sum(j => j.totalttc),
                                            totalttcnet = x.Sum(j => j.totalttcnet),
                                            totalhtnet = x.Sum(j => j.totalhtnet),
                                            totalttcachat = x.Sum(j => j.totalttcachat),
                                            totalttcnetachat = x.Sum(j => j.totalttcnetachat),
                                            totalhtnetachat = x.Sum(j => j.totalhtnetachat),
                                            totalhtachat = x.Sum(j => j.totalhtachat)
                                        }).ToList();
                                    break;

                                // The split is by season. A null saisonid group is reported with
                                // indicateur2id 0.
                                case 4:
                                    myvalues = mydetvente.GroupBy(x => new { x.produitid, x.saisonid })
                                        .Select(x => new synthesevente
                                        {
                                            indicateurid = x.Key.produitid,
                                            produitid = x.Key.produitid,
                                            indicateur2id = x.Key.saisonid != null ? (long)x.Key.saisonid : 0,
                                            indicateur2libelle = x.FirstOrDefault().saisonlibelle,
                                            qte = x.Sum(j => j.qte),
                                            qteachat = x.Sum(j => j.qteachat),
                                            totalttc = x.Sum(j => j.totalttc),
                                            totalttcnet = x.Sum(j => j.totalttcnet),
                                            totalhtnet = x.Sum(j => j.totalhtnet),
                                            totalttcachat = x.Sum(j => j.totalttcachat),
                                            totalttcnetachat = x.Sum(j => j.totalttcnetachat),
                                            totalhtnetachat = x.Sum(j => j.totalhtnetachat),
                                            totalhtachat = x.Sum(j => j.totalhtachat)
                                        }).ToList();
                                    break;

                                // The split is by sub-family. sousfamilleid is used directly, with
                                // no null handling.
                                case 5:
                                    myvalues = mydetvente.GroupBy(x => new { x.produitid, x.sousfamilleid })
                                        .Select(x => new synthesevente
                                        {
                                            indicateurid = x.Key.produitid,
                                            produitid = x.Key.produitid,
                                            indicateur2id = x.Key.sousfamilleid,
                                            indicateur2libelle = x.FirstOrDefault().sousfamillelibelle,
                                            qte = x.Sum(j => j.qte),
                                            qteachat = x.Sum(j => j.qteachat),
                                            totalttc = x.Sum(j => j.totalttc),
                                            totalttcnet = x.Sum(j => j.totalttcnet),
                                            totalhtnet = x.Sum(j => j.totalhtnet),
                                            totalttcachat = x.Sum(j => j.totalttcachat),
                                            totalttcnetachat = x.Sum(j => j.totalttcnetachat),
                                            totalhtnetachat = x.Sum(j => j.totalhtnetachat),
                                            totalhtachat = x.Sum(j => j.totalhtachat)
                                        }).ToList();
                                    break;

                                // The split is by family. familleid is used directly as
                                // indicateur2id.
                                case 6:
                                    myvalues = mydetvente.GroupBy(x => new { x.produitid, x.familleid })
                                        .Select(x => new synthesevente
                                        {
                                            indicateurid = x.Key.produitid,
                                            produitid = x.Key.produitid,
                                            indicateur2id = x.Key.familleid,
                                            indicateur2libelle = x.FirstOrDefault().famillelibelle,
                                            qte = x.Sum(j => j.qte),
                                            qteachat = x.Sum(j => j.qteachat),
                                            totalttc = x.Sum(j => j.totalttc),
                                            totalttcnet = x.Sum(j => j.totalttcnet),
                                            totalhtnet = x.Sum(j => j.totalhtnet),
                                            totalttcachat = x.Sum(j => j.totalttcachat),
                                            totalttcnetachat = x.Sum(j => j.totalttcnetachat),
                                            totalhtnetachat = x.Sum(j => j.totalhtnetachat),
                                            totalhtachat = x.Sum(j => j.totalhtachat)
                                        }).ToList();
                                    break;

                                // The split is by calendar day, ignoring the time of datedocument.
                                // indicateur2id puts the year digits before a two-digit month and
                                // a two-digit day, so for a fixed year, month 3 and day 5 end in
                                // 0305. The label uses dd/MM/yyyy.
                                case 7:
                                    myvalues = mydetvente.GroupBy(x => new { x.produitid,d= x.datedocument.Date })
                                        .Select(x => new synthesevente
                                        {
                                            indicateurid = x.Key.produitid,
                                            produitid = x.Key.produitid,
                                            indicateur2id = Convert.ToInt64(string.Format("{0}{1}{2}", x.Key.d.Year, x.Key.d.Month.ToString("00"),x.Key.d.Day.ToString("00"))),
                                            indicateur2libelle = x.Key.d.ToString("dd/MM/yyyy"),
                                            qte = x.Sum(j => j.qte),
                                            qteachat = x.Sum(j => j.qteachat),
                                            totalttc = x.Sum(j => j.totalttc),
                                            totalttcnet = x.Sum(j => j.totalttcnet),
                                            totalhtnet = x.Sum(j => j.totalhtnet),
                                            totalttcachat = x.Sum(j => j.totalttcachat),
                                            totalttcnetachat = x.Sum(j => j.totalttcnetachat),
                                            totalhtnetachat = x.Sum(j => j.totalhtnetachat),
                                            totalhtachat = x.Sum(j => j.totalhtachat)
                                        }).ToList();
                                    break;

                                // The split is by month. Format "{1}{0}" puts the two-digit month
                                // before the year in indicateur2id, for example month 3 gives 03
                                // followed by the year digits. The label is month-year separated
                                // by a dash.
                                case 8:
                                    myvalues = mydetvente.GroupBy(x => new { x.produitid, x.datedocument.Year, x.datedocument.Month })
                                        .Select(x => new synthesevente
                                        {
                                            indicateurid = x.Key.produitid,
                                            produitid = x.Key.produitid,
                                            indicateur2id = Convert.ToInt64(string.Format("{1}{0}", x.Key.Year, x.Key.Month.ToString("00"))),
                                            indicateur2libelle = string.Format("{1}-{0}", x.Key.Year, x.Key.Month.ToString("00")),
                                            qte = x.Sum(j => j.qte),
                                            qteachat = x.Sum(j => j.qteachat),
                                            totalttc = x.Sum(j => j.totalttc),
                                            totalttcnet = x.Sum(j => j.totalttcnet),
                                            totalhtnet = x.Sum(j => j.totalhtnet),
                                            totalttcachat = x.Sum(j => j.totalttcachat),
                                            totalttcnetachat = x.Sum(j => j.totalttcnetachat),
                                            totalhtnetachat = x.Sum(j => j.totalhtnetachat),
                                            totalhtachat = x.Sum(j => j.totalhtachat)
                                        }).ToList();
                                    break;

                                // Any other n2 leaves myvalues empty before the join with the
                                // product list below.
                                default:
                                    break;

                            }
                        }
                        else
                        {
                            // Without a second dimension there is one row per product, and the
                            // indicateur2 fields keep their default values.
                            myvalues = mydetvente.GroupBy(x => x.produitid)
                                .Select(x => new synthesevente
                                {
                                    indicateurid = x.Key,
                                    produitid = x.Key,
                                    qte = x.Sum(j => j.qte),
                                    qteachat = x.Sum(j => j.qteachat),
                                    totalttc = x.Sum(j => j.totalttc),
                                    totalttcnet = x.Sum(j => j.totalttcnet),
                                    totalhtnet = x.Sum(j => j.totalhtnet),
                                    totalttcachat = x.Sum(j => j.totalttcachat),
                                    totalttcnetachat = x.Sum(j => j.totalttcnetachat),
                                    totalhtnetachat = x.Sum(j => j.totalhtnetachat),
                                    totalhtachat = x.Sum(j => j.totalhtachat)
                                }).ToList();
                        }

                        // Product data is loaded without change tracking, because it is only read.
                        // lprod is the outer side of the following joins, so a product missing
                        // from produitsviews disappears from the result even if it has sales.
                        var lprod = mycontext.produitsviews.AsNoTracking().Where(x => disprodid.Any(vv => vv == x.produitid))
                                .ToList();
                        // Only one promo code is used. It is the active one whose datefin has not
                        // passed, and among several it is the one ending last. With none, every
                        // product falls back to its ttc_vente.
                        Galvalia.Model.codesoldepromo codesoldepromo = mycontext.codesoldepromos.Where(x => x.isactif == true && x.datefin >= DateTime.Now)
                            .OrderByDescending(x => x.datefin).FirstOrDefault();

                        List<detcodesoldepromo> _listdetcodesoldepromo = new List<detcodesoldepromo>();

                        int Mycodepromoid = 0;
                        if (codesoldepromo!=null)
                        {
                            Mycodepromoid= codesoldepromo.codesoldepromoid;
                            // The detail rows of that code are read for the displayed products
                            // only and converted by detcodesoldepromo.GetdetInfo before the join.
                            _listdetcodesoldepromo= detcodesoldepromo.GetdetInfo(mycontext.detcodesoldepromos.AsNoTracking().Where(x => x.codesoldepromoid == Mycodepromoid && disprodid.Any(vv => vv == x.produitid))).ToList();
                        }
                        // Each product is left-joined with its aggregated sales, stock and promo
                        // rows. When n2 is set, a product matches several sales rows and yields
                        // one output row per second-dimension value. Several promo detail rows for
                        // one product would also multiply its rows.
                        myvalues = (from l0 in lprod
                                    join l1 in myvalues on l0.produitid equals l1.produitid into det1
                                    from vente1 in det1.DefaultIfEmpty()
                                    join l2 in listedets on l0.produitid equals l2.produitid into det2
                                    from detstk in det2.DefaultIfEmpty()
                                    join l3 in _listdetcodesoldepromo on l0.produitid equals l3.produitid into det3
                                    from detsolde in det3.DefaultIfEmpty()
                                    select new synthesevente
                                    {
                                        // In this projection the cost is the product's current
                                        // purchase price times the quantity sold, and the margin
                                        // is net sales minus that cost. For example, ht_achat 10,
                                        // qte 10 and totalhtnet 150 give coutht 100 and margeht
                                        // 50. pvsolde takes remise5 from the promo row when one
                                        // matched.
                                        produitid = l0.produitid,
                                        indicateurid = vente1.indicateurid,
                                        indicateur2id = vente1.indicateur2id,
                                        indicateurlibelle = l0.produitlibelle,
                                        indicateur2libelle = vente1.indicateur2libelle,
                                        fournisseurlibelle = vente1.fournisseurlibelle,
                                        famillelibelle = l0.famillelibelle,
                                        sousfamillelibelle = l0.sousfamillelibelle,
                                        categorylibelle = l0.categorylibelle,
                                        category4libelle = l0.category4libelle,
                                        reference = l0.reference,
                                        code = l0.produitcode,
                                        paht = l0.ht_achat,
                                        pattc = l0.ttc_achat,
                                        pvht = l0.ht_vente,
                                        pvttc = l0.ttc_vente,
                                        qte = vente1.qte,
                                        qteachat = vente1.qteachat,
                                        totalttc = vente1.totalttc,
                                        totalttcnet = vente1.totalttcnet,
                                        totalhtnet = vente1.totalhtnet,
                                        totalht = vente1.totalht,
                                        totalttcachat = vente1.totalttcachat,
                                        totalttcnetachat = vente1.totalttcnetachat,
                                        totalhtnetachat = vente1.totalhtnetachat,
                                        totalhtachat = vente1.totalhtachat,
                                        qtedispo= detstk !=null? detstk.qtedispo:0,
                                        coutht= l0.ht_achat* vente1.qte,
                                        coutttc = l0.ttc_achat * vente1.qte,
                                        margeht= vente1.totalhtnet - l0.ht_achat* vente1.qte,
                                        margettc = vente1.totalttcnet - l0.ttc_achat * vente1.qte,
                                        pvsolde=detsolde!=null? detsolde.remise5 : l0.ttc_vente,
                                    }).ToList();

                        // Percentages are computed in a second pass because an object initializer
                        // cannot read properties it is still setting. This pass reads the coutht
                        // and margeht values already stored by the join. With the numbers above,
                        // pmargeht is 50 / 100 * 100 = 50 and pmargevht is 50 / 150 * 100 ≈ 33.33.
                        // Any zero divisor yields 0 instead of a division error. qtediff is
                        // qteachat minus qte.
                        myvalues = myvalues.Select(dd => new synthesevente
                        {
                            produitid = dd.produitid,
                            indicateurid = dd.indicateurid,
                            indicateur2id = dd.indicateur2id,
                            indicateurlibelle = dd.indicateurlibelle,
                            indicateur2libelle = dd.indicateur2libelle,
                            fournisseurlibelle = dd.fournisseurlibelle,
                            famillelibelle = dd.famillelibelle,
                            sousfamillelibelle = dd.sousfamillelibelle,
                            categorylibelle = dd.categorylibelle,
                            category4libelle = dd.category4libelle,
                            reference = dd.reference,
                            code = dd.code,
                            paht = dd.paht,
                            pattc = dd.pattc,
                            pvht = dd.pvht,
                            pvttc = dd.pvttc,
                            qte = dd.qte,
                            qteachat = dd.qteachat,
                            qtediff = dd.qteachat-dd.qte,
                            totalttc = dd.totalttc,
                            totalttcnet = dd.totalttcnet,
                            totalhtnet = dd.totalhtnet,
                            totalht = dd.totalht,
                            totalttcachat = dd.totalttcachat,
                            totalttcnetachat = dd.totalttcnetachat,
                            totalhtnetachat = dd.totalhtnetachat,
                            totalhtachat = dd.totalhtachat,
                            qtedispo = dd.qtedispo,
                            coutht=dd.coutht,
                            coutttc=dd.coutttc,
                            margeht=dd.margeht,
                            margettc=dd.margettc,
                            pmargeht = dd.coutht != 0? dd.margeht/dd.coutht * 100:0,
                            pmargettc = dd.coutttc != 0 ? dd.margettc / dd.coutttc * 100 : 0,
                            pmargevht = dd.totalhtnet != 0 ? dd.margeht / dd.totalhtnet * 100 : 0 ,
                            pmargevttc = dd.totalttcnet != 0 ? dd.margettc / dd.totalttcnet * 100 : 0,
                            pvsolde=dd.pvsolde
                        }).ToList();
                        break;

                    // Indicator 4 gives one row per site. Unlike indicator 1, the cost is the sum
                    // of the stored totalcoutht and totalcoutttc of the detail rows, not the
                    // purchase price times the quantity.
                    case 4:
                        myvalues = mydetvente.GroupBy(x => new { x.siteid }).Select(x => new synthesevente
                        {
                            indicateurid = x.Key.siteid,

                            indicateurlibelle = x.FirstOrDefault().sitelibelle,
                            qte = x.Sum(j => j.qte),
                            qteachat = x.Sum(j => j.qteachat),
                            totalttc = x.Sum(j => j.totalttc),
                            totalttcnet = x.Sum(j => j.totalttcnet),
                            totalhtnet = x.Sum(j => j.totalhtnet),
                            totalttcachat = x.Sum(j => j.totalttcachat),
                            totalttcnetachat = x.Sum(j => j.totalttcnetachat),
                            totalhtnetachat = x.Sum(j => j.totalhtnetachat),
                            totalhtachat = x.Sum(j => j.totalhtachat),
                            coutht = x.Sum(j => j.totalcoutht),
                            coutttc = x.Sum(j => j.totalcoutttc),
                            margeht = x.Sum(j => j.totalhtnet) - x.Sum(j => j.totalcoutht),
                            margettc = x.Sum(j => j.totalttcnet) - x.Sum(j => j.totalcoutttc)
                        }).ToList();
                        break;

                    // Indicator 7 gives one row per rayon. Null rayonid rows are grouped together
                    // and reported with id 0.
                    case 7:
                        myvalues = mydetvente.GroupBy(x => new { x.rayonid }).Select(x => new synthesevente
                        {
                            indicateurid = x.Key.rayonid != null ? (long)x.Key.rayonid : 0,
                            indicateurlibelle = x.FirstOrDefault().rayonlibelle,
                            qte = x.Sum(j => j.qte),
                            qteachat = x.Sum(j => j.qteachat),
                            totalttc = x.Sum(j => j.totalttc),
                            totalttcnet = x.Sum(j => j.totalttcnet),
                            totalhtnet = x.Sum(j => j.totalhtnet),
                            totalttcachat = x.Sum(j => j.totalttcachat),
                            totalttcnetachat = x.Sum(j => j.totalttcnetachat),
                            totalhtnetachat = x.Sum(j => j.totalhtnetachat),
                            totalhtachat = x.Sum(j => j.totalhtachat),
                            coutht = x.Sum(j => j.totalcoutht),
                            coutttc = x.Sum(j => j.totalcoutttc),
                            margeht = x.Sum(j => j.totalhtnet) - x.Sum(j => j.totalcoutht),
                            margettc = x.Sum(j => j.totalttcnet) - x.Sum(j => j.totalcoutttc)
                        }).ToList();
                        break;

                    // Indicator 8 gives one row per season. Null saisonid rows are grouped
                    // together and reported with id 0.
                    case 8:
                        myvalues = mydetvente.GroupBy(x => new { x.saisonid }).Select(x => new synthesevente
                        {
                            indicateurid = x.Key.saisonid != null ? (long)x.Key.saisonid : 0,
                            indicateurlibelle = x.FirstOrDefault().saisonlibelle,
                            qte = x.Sum(j => j.qte),
                            qteachat = x.Sum(j => j.qteachat),
                            totalttc = x.Sum(j => j.totalttc),
                            totalttcnet = x.Sum(j => j.totalttcnet),
                            totalhtnet = x.Sum(j => j.totalhtnet),
                            totalttcachat = x.Sum(j => j.totalttcachat),
                            totalttcnetachat = x.Sum(j => j.totalttcnetachat),
                            totalhtnetachat = x.Sum(j => j.totalhtnetachat),
                            totalhtachat = x.Sum(j => j.totalhtachat),
                            coutht = x.Sum(j => j.totalcoutht),
                            coutttc = x.Sum(j => j.totalcoutttc),
                            margeht = x.Sum(j => j.totalhtnet) - x.Sum(j => j.totalcoutht),
                            margettc = x.Sum(j => j.totalttcnet) - x.Sum(j => j.totalcoutttc)
                        }).ToList();
                        break;

                    // Indicator 9 gives one row per sub-family, with cost and margin from the
                    // stored detail costs.
                    case 9:
                        myvalues = mydetvente.GroupBy(x => new { x.sousfamilleid }).Select(x => new synthesevente
                        {
                            indicateurid = x.Key.sousfamilleid,
                            indicateurlibelle = x.FirstOrDefault().sousfamillelibelle,
                            qte = x.Sum(j => j.qte),
                            qteachat = x.Sum(j => j.qteachat),
                            totalttc = x.Sum(j => j.totalttc),
                            totalttcnet = x.Sum(j => j.totalttcnet),
                            totalhtnet = x.Sum(j => j.totalhtnet),
                            totalttcachat = x.Sum(j => j.totalttcachat),
                            totalttcnetachat = x.Sum(j => j.totalttcnetachat),
                            totalhtnetachat = x.Sum(j => j.totalhtnetachat),
                            totalhtachat = x.Sum(j => j.totalhtachat),
                            coutht = x.Sum(j => j.totalcoutht),
                            coutttc = x.Sum(j => j.totalcoutttc),
                            margeht = x.Sum(j => j.totalhtnet) - x.Sum(j => j.totalcoutht),
                            margettc = x.Sum(j => j.totalttcnet) - x.Sum(j => j.totalcoutttc)
                        }).ToList();
                        break;

                    // Indicator 10 gives one row per family, built the same way as the other
                    // non-product indicators.
                    case 10:
                        myvalues = mydetvente.GroupBy(x => new { x.familleid }).Select(x => new synthesevente
                        {
                            indicateurid = x.Key.familleid,
                            indicateurlibelle = x.FirstOrDefault().famillelibelle,
                            qte = x.Sum(j => j.qte),
                            qteachat = x.Sum(j => j.qteachat),
                            totalttc = x.Sum(j => j.totalttc),
                            totalttcnet = x.Sum(j => j.totalttcnet),
                            totalhtnet = x.Sum(j => j.totalhtnet),
                            totalttcachat = x.Sum(j => j.totalttcachat),
                            totalttcnetachat = x.Sum(j => j.totalttcnetachat),
                            totalhtnetachat = x.Sum(j => j.totalhtnetachat),
                            totalhtachat = x.Sum(j => j.totalhtachat),
                            coutht = x.Sum(j => j.totalcoutht),
                            coutttc = x.Sum(j => j.totalcoutttc),
                            margeht = x.Sum(j => j.totalhtnet) - x.Sum(j => j.totalcoutht),
                            margettc = x.Sum(j => j.totalttcnet) - x.Sum(j => j.totalcoutttc)
                        }).ToList();
                        break;

                    // Indicator 11 gives one row per supplier. Rows without a supplier are
                    // reported with id 0.
                    case 11:
                        myvalues = mydetvente.GroupBy(x => new { x.fournisseurid }).Select(x => new synthesevente
                        {
                            indicateurid = x.Key.fournisseurid != null ? (long)x.Key.fournisseurid : 0,
                            indicateurlibelle = x.FirstOrDefault().fournisseurlibelle,
                            qte = x.Sum(j => j.qte),
                            qteachat = x.Sum(j => j.qteachat),
                            totalttc = x.Sum(j => j.totalttc),
                            totalttcnet = x.Sum(j => j.totalttcnet),
                            totalhtnet = x.Sum(j => j.totalhtnet),
                            totalttcachat = x.Sum(j => j.totalttcachat),
                            totalttcnetachat = x.Sum(j => j.totalttcnetachat),
                            totalhtnetachat = x.Sum(j => j.totalhtnetachat),
                            totalhtachat = x.Sum(j => j.totalhtachat),
                            coutht = x.Sum(j => j.totalcoutht),
                            coutttc = x.Sum(j => j.totalcoutttc),
                            margeht = x.Sum(j => j.totalhtnet) - x.Sum(j => j.totalcoutht),
                            margettc = x.Sum(j => j.totalttcnet) - x.Sum(j => j.totalcoutttc)
                        }).ToList();
                        break;

                    // Indicator 13 gives one row per calendar day. The id is built from year,
                    // two-digit month and two-digit day, as in the second-dimension day split.
                    case 13:
                        myvalues = mydetvente.GroupBy(x => new { x.datedocument.Date }).Select(x => new synthesevente
                        {
                            indicateurid = Convert.ToInt64(string.Format("{0}{1}{2}", x.Key.Date.Year, x.Key.Date.Month.ToString("00"), x.Key.Date.Day.ToString("00"))),
                            indicateurlibelle = x.Key.Date.ToString("dd/MM/yyyy"),
                            qte = x.Sum(j => j.qte),
                            qteachat = x.Sum(j => j.qteachat),
                            totalttc = x.Sum(j => j.totalttc),
                            totalttcnet = x.Sum(j => j.totalttcnet),
                            totalhtnet = x.Sum(j => j.totalhtnet),
                            totalttcachat = x.Sum(j => j.totalttcachat),
                            totalttcnetachat = x.Sum(j => j.totalttcnetachat),
                            totalhtnetachat = x.Sum(j => j.totalhtnetachat),
                            totalhtachat = x.Sum(j => j.totalhtachat),
                            coutht = x.Sum(j => j.totalcoutht),
                            coutttc = x.Sum(j => j.totalcoutttc),
                            margeht = x.Sum(j => j.totalhtnet) - x.Sum(j => j.totalcoutht),
                            margettc = x.Sum(j => j.totalttcnet) - x.Sum(j => j.totalcoutttc)
                        }).ToList();
                        break;

                    // Indicator 15 gives one row per year and month. The id places the month
                    // digits before the year, and the label reads month-year.
                    case 15:
                        myvalues = mydetvente.GroupBy(x => new { x.datedocument.Year, x.datedocument.Month })
                            .Select(x => new synthesevente
                            {
                                indicateurid = Convert.ToInt64(string.Format("{1}{0}", x.Key.Year, x.Key.Month.ToString("00"))),
                                indicateurlibelle = string.Format("{1}-{0}", x.Key.Year, x.Key.Month.ToString("00")),
                                qte = x.Sum(j => j.qte),
                                qteachat = x.Sum(j => j.qteachat),
                                totalttc = x.Sum(j => j.totalttc),
                                totalttcnet = x.Sum(j => j.totalttcnet),
                                totalhtnet = x.Sum(j => j.totalhtnet),
                                totalttcachat = x.Sum(j => j.totalttcachat),
                                totalttcnetachat = x.Sum(j => j.totalttcnetachat),
                                totalhtnetachat = x.Sum(j => j.totalhtnetachat),
                                totalhtachat = x.Sum(j => j.totalhtachat),
                                coutht = x.Sum(j => j.totalcoutht),
                                coutttc = x.Sum(j => j.totalcoutttc),
                                margeht = x.Sum(j => j.totalhtnet) - x.Sum(j => j.totalcoutht),
                                margettc = x.Sum(j => j.totalttcnet) - x.Sum(j => j.totalcoutttc)
                            }).ToList();
                        break;
                }

                // Every indicator except 1 gets the same percentage pass as indicator 1. This
                // fills qtediff and the four margin percentages from the cost and margin sums set
                // in the grouping cases, with zero divisors again giving 0.
                if (indicateurid != 1)
                {
                    myvalues = myvalues.Select(dd => new synthesevente
                    {
                        indicateurid = dd.indicateurid,
                        indicateur2id = dd.indicateur2id,
                        indicateurlibelle = dd.indicateurlibelle,
                        indicateur2libelle = dd.indicateur2libelle,
                        fournisseurlibelle = dd.fournisseurlibelle,
                        famillelibelle = dd.famillelibelle,
                        sousfamillelibelle = dd.sousfamillelibelle,
                        categorylibelle = dd.categorylibelle,
                        category4libelle = dd.category4libelle,
                        reference = dd.reference,
                        code = dd.code,
                        paht = dd.paht,
                        pattc = dd.pattc,
                        pvht = dd.pvht,
                        pvttc = dd.pvttc,
                        qte = dd.qte,
                        qteachat = dd.qteachat,
                        qtediff = dd.qteachat - dd.qte,
                        totalttc = dd.totalttc,
                        totalttcnet = dd.totalttcnet,
                        totalhtnet = dd.totalhtnet,
                        totalht = dd.totalht,
                        totalttcachat = dd.totalttcachat,
                        totalttcnetachat = dd.totalttcnetachat,
                        totalhtnetachat = dd.totalhtnetachat,
                        totalhtachat = dd.totalhtachat,
                        qtedispo = dd.qtedispo,
                        coutht = dd.coutht,
                        coutttc = dd.coutttc,
                        margeht = dd.margeht,
                        margettc = dd.margettc,
                        pmargeht = dd.coutht != 0 ? dd.margeht / dd.coutht * 100 : 0,
                        pmargettc = dd.coutttc != 0 ? dd.margettc / dd.coutttc * 100 : 0,
                        pmargevht = dd.totalhtnet != 0 ? dd.margeht / dd.totalhtnet * 100 : 0,
                        pmargevttc = dd.totalttcnet != 0 ? dd.margettc / dd.totalttcnet * 100 : 0
                    }).ToList();
                }

                // Rows are ordered by net TTC sales, largest first, before being wrapped in the
                // collection the grid binds to. The grid's own sorting can still change the order
                // shown.
                Listedets = new ObservableCollection<synthesevente>(myvalues.OrderByDescending(x => x.totalttcnet));

                pb.UpdateProgress(50);
                // Binding happens before the column settings below, so headers, visibility and
                // grouping apply to the new data.
                gridControl.ItemsSource = Listedets;

                pb.UpdateProgress(60);
                // Grouping by the second dimension applies only to the per-product indicator. For
                // other indicators indicateur2libelle is never filled.
                bool isstat = indicateurid == 1;
                // The column lookups are guarded because they depend on the field names
                // initcolumns created. A missing column leaves its header unchanged and raises no
                // error.
                if (gridControl.Columns["indicateurlibelle"] != null)
                {
                    gridControl.Columns["indicateurlibelle"].Header = libelleprecedent;
                }
                // The second-label column is shown only when a second dimension was chosen, and it
                // takes that dimension's label as its header.
                if (gridControl.Columns["indicateur2libelle"] != null)
                {
                    gridControl.Columns["indicateur2libelle"].Visible = n2 > 0;
                    gridControl.Columns["indicateur2libelle"].Header = libelle2precedent;
                }

                // Per product with a second dimension, rows are grouped by the second label. Each
                // group then gathers the products of one site, supplier, day and so on, with their
                // own subtotals.
                if (isstat && n2>0)
                {
                    // The column is matched by a substring of its FieldName, so the first column
                    // whose field name contains indicateur2libelle is the one grouped.
                    GridColumn column2 = gridControl.Columns.FirstOrDefault(o => o.FieldName.Contains("indicateur2libelle"));
                    if (column2 != null)
                    {
                        gridControl.GroupBy(column2, 0, true);
                        if (gridControl.GroupSummary != null)
                        {
                            // Existing group summaries are removed before adding, so repeated
                            // calls do not stack duplicate subtotals.
                            gridControl.GroupSummary.Clear();
                        }
                        // Quantity subtotals use the format 0.###, which shows up to three
                        // decimals and drops trailing zeros.
                        gridControl.GroupSummary.Add(new GridSummaryItem { SummaryType = DevExpress.Data.SummaryItemType.Sum, FieldName = "qte", DisplayFormat = "0.###", ShowInColumn = "qte" });
                        gridControl.GroupSummary.Add(new GridSummaryItem { SummaryType = DevExpress.Data.SummaryItemType.Sum, FieldName = "qteachat", DisplayFormat = "0.###", ShowInColumn = "qteachat" });
                        gridControl.GroupSummary.Add(new GridSummaryItem { SummaryType = DevExpress.Data.SummaryItemType.Sum, FieldName = "qtediff", DisplayFormat = "0.###", ShowInColumn = "qtediff" });
                        gridControl.GroupSummary.Add(new GridSummaryItem { SummaryType = DevExpress.Data.SummaryItemType.Sum, FieldName = "qtedispo", DisplayFormat = "0.###", ShowInColumn = "qtedispo" });
                        // Amount subtotals use # ### ##0.000, which always shows three decimals
                        // with space-separated thousands.
                        gridControl.GroupSummary.Add(new GridSummaryItem { SummaryType = DevExpress.Data.SummaryItemType.Sum, FieldName = "totalttcnet", DisplayFormat = "# ### ##0.000", ShowInColumn = "totalttcnet" });
                        gridControl.GroupSummary.Add(new GridSummaryItem { SummaryType = DevExpress.Data.SummaryItemType.Sum, FieldName = "totalttcnetachat", DisplayFormat = "# ### ##0.000", ShowInColumn = "totalttcnetachat" });
                        gridControl.GroupSummary.Add(new GridSummaryItem { SummaryType = DevExpress.Data.SummaryItemType.Sum, FieldName = "coutttc", DisplayFormat = "# ### ##0.000", ShowInColumn = "coutttc" });
                        gridControl.GroupSummary.Add(new GridSummaryItem { SummaryType = DevExpress.Data.SummaryItemType.Sum, FieldName = "margettc", DisplayFormat = "# ### ##0.000", ShowInColumn = "margettc" });
                        // The percentage subtotals use the Custom summary type instead of Sum,
                        // because adding row percentages would not give the group's margin rate.
                        // Their values come from the grid's custom summary calculation.
                        gridControl.GroupSummary.Add(new GridSummaryItem { SummaryType = DevExpress.Data.SummaryItemType.Custom, FieldName = "pmargettc", DisplayFormat = "{0:# ##0.##}%", ShowInColumn = "pmargettc" });
                        gridControl.GroupSummary.Add(new GridSummaryItem { SummaryType = DevExpress.Data.SummaryItemType.Custom, FieldName = "pmargevttc", DisplayFormat = "{0:# ##0.##}%", ShowInColumn = "pmargevttc" });
                    }
                }
                else
                {
                    // In every other case any previous grouping and its summaries are removed.
                    // Otherwise the grid would keep grouping by a column that may now be hidden or
                    // empty.
                    gridControl.GroupCount = 0;
                    if (gridControl.GroupSummary != null)
                    {
                        gridControl.GroupSummary.Clear();
                    }
                       
                }
                // The grid is refreshed after the summary changes so that the new groups and
                // subtotals are computed, then all groups are expanded so rows are visible without
                // clicking.
                gridControl.RefreshData();
                gridControl.ExpandAllGroups();
                // The remaining progress steps are reported one after another with no work between
                // them, ending at 100.
                pb.UpdateProgress(70);
                pb.UpdateProgress(80);
                pb.UpdateProgress(90);
                pb.UpdateProgress(100);

            }
            catch (Exception ex)
            {
                // The exception text is shown to the user and the result of the message box is
                // discarded. Execution then falls through to the dialog close below.
                _ = DXMessageBox.Show(ex.Message);
            }


            // The dialog is closed after both the success path and the catch, so a failed load
            // does not leave the progress window open.
            if (pb != null)
            {
                pb.Close();
            }
        }
    }
}
