/*
 * Builds stock journal rows from production documents for the period between SelectedDateDebut and
 * SelectedDateFin, narrowed by SelectedSite, SelectedFamille and the NVconfig.GC settings.
 * setfconfig turns kitchen sheet detail lines into journalsaisie rows and appends them. It writes
 * typeid 18 rows holding per-site totals for stock families, and typeid 22 rows per site and
 * category carrying 15% tax amounts. setconfig gathers production sheet lines with zero or
 * negative quantity, negative packaging movements tied to those sheets and inventory lines into
 * journalproduit entries. It collapses those entries to one per product and swaps them for the
 * stored typeid 2 rows. Each method opens its own context and saves once at its end; setshortcuts
 * binds setconfig and other page actions to keys.
 */
using Microsoft.EntityFrameworkCore;
using Galvalia.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using Syncfusion.UI.Xaml.Grid;
using System.Windows.Input;
using FastReport;


namespace Galvalia.ViewModels
{
    public partial class journalventenegatifViewModel : DevExpress.Mvvm.ViewModelBase
    {
        /// <summary>
        /// Each call only adds rows and deletes none, so running it twice for the same period
        /// stores the typeid 18 and typeid 22 rows twice.
        /// </summary>
        public void setfconfig()
        {
            using (var ctx = new data.DSXDBEntities(NVconfig.GC.ConnectionString))
            {
                var ls0 = ctx.journalproduit.Where(nn => nn.typeid == 2).ToList();



                List<fichedecuisineuse> ls1ter = null;
                // An empty ListSite means no site restriction; otherwise only sheets whose siteid
                // is in the list are kept.
                if (NVconfig.GC.ListSite.Length == 0)
                {
                    // Both date bounds are inclusive; the descending order has no effect on the
                    // sums built later.
                    ls1ter = ctx.fichedecuisineuses.Where(g => g.fichedecuisineusedate >= SelectedDateDebut).Where(g => g.fichedecuisineusedate <= SelectedDateFin)
                      .Include(g => g.user)
                     .OrderByDescending(g => g.fichedecuisineusedate).ToList();
                }
                else
                {
                    ls1ter = ctx.fichedecuisineuses.Where(g => g.fichedecuisineusedate >= SelectedDateDebut).Where(g => g.fichedecuisineusedate <= SelectedDateFin)
                         .Where(x => NVconfig.GC.ListSite.Contains((int)x.siteid))
                      .Include(g => g.user)
                     .OrderByDescending(g => g.fichedecuisineusedate).ToList();
                }
                // Detail lines are loaded for every sheet, with no date or site filter; only
                // ls4bis narrows them to the sheets in ls1ter, while the fcsite branches below
                // work on this whole set.
                List<fichedecuisineusedet> ls1bis0 = (from l1 in ctx.fichedecuisineusedets.Include(g => g.produit) select l1).ToList();
                List<produit> ls2 = (from l2 in ctx.produits select l2).ToList();
                // This is an inner join on produitid, so a detail line whose product is absent
                // from ls2 drops out. ls3bis and ls3ter start as separate but identical lists so
                // the branches can narrow them on their own.
                List<cp<fichedecuisineusedet, produit>> ls3 = (from l1 in ls1bis0 join l2 in ls2 on l1.produitid equals l2.produitid select new cp<fichedecuisineusedet, produit> (l1, l2)).ToList();
                List<cp<fichedecuisineusedet, produit>> ls3bis = (from l1 in ls1bis0 join l2 in ls2 on l1.produitid equals l2.produitid select new cp<fichedecuisineusedet, produit> (l1, l2)).ToList();
                List<cp<fichedecuisineusedet, produit>> ls3ter = (from l1 in ls1bis0 join l2 in ls2 on l1.produitid equals l2.produitid select new cp<fichedecuisineusedet, produit> (l1, l2)).ToList();
                var ls4 = ls3.GroupBy(x => x.siteid).Select((x) =>
                  new
                  {
                      siteid = (int)x.Key,
                      items = x.GroupBy(g => g.l1.produit.family).Select(x => new { qte = x.Sum(d => d.l1.qtereel * d.l1.PU), itemsite = x.Key }).Where(f => f.itemsite.catdoc == NVconfig.GC.catdocstock)
                  }

                 );

                List<journalsaisie> ls5 = (from l1 in ls4 where l1.items.Any() select new journalsaisie() { typeid = 18, siteid = l1.siteid, fourchette = 0, qte=l1.items.Sum(h=>h.qte),clientid = NVconfig.GC.FamclientID, familleid = l1.items.Select(h => h.itemsite).FirstOrDefault().catdoc, site= ctx.sites.Where(l2 => l2.siteid == l1.siteid).FirstOrDefault() }).ToList();
                // Only detail rows whose kitchen sheet falls in the period, and in the site list
                // when one is set, are kept here. That makes ls5bis the dated set of typeid 18
                // rows, one per site having such families, summing qtereel times PU over families whose catdoc equals
                // catdocstock.
                var ls4bis = ls3.Where(k=>ls1ter.Select(f=>f.fichedecuisineuseid).Contains(k.l1.fichedecuisineuseid)).GroupBy(x => x.siteid).Select((x) =>
                  new
                  {
                      siteid = (int)x.Key,
                      items = x.GroupBy(g => g.l1.produit.family).Select(x => new { qte = x.Sum(d => d.l1.qtereel * d.l1.PU), itemsite = x.Key }).Where(f => f.itemsite.catdoc == NVconfig.GC.catdocstock)
                  }

                 );
                // familleid takes the catdoc of the first family, which the filter has already
                // made equal to catdocstock, and fourchette stays 0. Example: a site with stock
                // families summing 120.5 and 30 gives one row with qte 150.5.
                List<journalsaisie> ls5bis = (from l1 in ls4bis where l1.items.Any() select new journalsaisie() { typeid = 18, siteid = l1.siteid, fourchette = 0, qte = l1.items.Sum(h => h.qte), clientid = NVconfig.GC.FamclientID, familleid = l1.items.Select(h => h.itemsite).FirstOrDefault().catdoc, site = ctx.sites.Where(l2 => l2.siteid == l1.siteid).FirstOrDefault() }).ToList();



                // fcsite picks how the typeid 22 rows are built: 0 filters by site and family and
                // prices lines at ht_achat, 1 uses every line unfiltered at ht_achat, and any
                // other value filters but sums plain quantities.
                if (NVconfig.GC.fcsite == 0)
                {
                    if (SelectedSite >= 0)
                    {
                        // The family filter at 76 runs on this site-filtered list, so both filters
                        // combine. With SelectedFamille at -1, ls3ter keeps every row of the
                        // chosen site.
                        ls3bis = ls3.Where(v => v.l1.siteid == SelectedSite).ToList();
                        ls3ter = ls3bis;
                    }
                    // When no site is chosen, ls3bis is still the full join, so the family filter
                    // then applies across all sites.
                    if (SelectedFamille >= 0)
                    {
                        ls3ter = ls3bis.Where(v => v.l2.familleid == SelectedFamille).ToList();
                    }


                    // When filtering leaves nothing, no typeid 22 rows are added and only the
                    // typeid 18 rows are saved.
                    if (ls3ter.Count() > 0)
                    {
                        // Lines are grouped by site, then by product category, and qte sums
                        // qtereel times the product's ht_achat. Example: two category 4 lines with
                        // qtereel 2 and 3 at ht_achat 10 give qte 50; the category key later fills
                        // familleid.
                        var ls9 = ls3ter.GroupBy(u => u.l1.siteid).Select((u) => new { siteid = u.Key, items = u.GroupBy(t => t.l2.categoryid).Select(s => new { typeid = 22, cs = s.Key, qte = s.Sum(b => b.l1.qtereel * b.l2.ht_achat), site = u.Select(k => k.l1.site).FirstOrDefault() }) });




                        foreach (var itemu in ls9)
                        {
                            // The result is the largest fourchette among typeid 0 journalsaisie
                            // rows, taken over all sites when SelectedSite is -1 and for that site
                            // otherwise. No rows gives 0, and max 41 gives 42. Any SelectedSite
                            // other than -1, negatives included, takes the per-site query. The
                            // query does not depend on itemu, so every site group in one run gets
                            // the same number. The rows built here are typeid 22 and unsaved, so
                            // they never raise it.
                            var maxdoc = (SelectedSite == -1 ? ctx.journalsaisie.Where(f => f.typeid == 0).Select(k => k.fourchette).Max() == null : ctx.journalsaisie.Where(f => f.typeid == 0 && f.siteid == SelectedSite).Select(k => k.fourchette).Max() == null) ? 0 : (SelectedSite == -1 ? ctx.journalsaisie.Where(f => f.typeid == 0).Select(k => k.fourchette).Max() : ctx.journalsaisie.Where(f => f.typeid == 0 && f.siteid == SelectedSite).Select(k => k.fourchette).Max()) + 1;

                            // ht, totalht and totalhtnet equal qte, tva is 15% of it and ttc and
                            // totalttc are 115%. Example: qte 200 gives tva 30 and ttc 230.
                            // libelle is the site name followed directly by the number.
                            var items = itemu.items.Select(k => new journalsaisie() { typeid = 22, clientid = NVconfig.GC.FamclientID, familleid = k.cs, qte = k.qte, site = itemu.items.Select(k => k.site).FirstOrDefault(), siteid = itemu.siteid, fourchette = maxdoc, libelle = itemu.items.Select(k => k.site).FirstOrDefault().sitename + "" + maxdoc, ttc = k.qte * (decimal)(1 + 0.15), tva = (decimal)(0.15) * k.qte, ht = k.qte, totalht = k.qte, totalhtnet = k.qte, totalttc = k.qte * (decimal)(1 + 0.15) });
                            // Concat followed by ToList builds a new list each pass, so the typeid
                            // 22 rows accumulate after the typeid 18 rows.
                            ls5bis = ls5bis.Concat(items).ToList();
                        }
                    }
                }


                else if (NVconfig.GC.fcsite == 1)
                {
                    // No site or family filter and no empty check apply here: ls3ter is still the
                    // full join, so every detail line of every site is priced. An empty list
                    // simply yields no groups.
                    var ls9 = ls3ter.GroupBy(u => u.l1.siteid).Select((u) => new { siteid = u.Key, items = u.GroupBy(t => t.l2.categoryid).Select(s => new { typeid = 22, cs = s.Key, qte = s.Sum(b => b.l1.qtereel * b.l2.ht_achat), siste = u.Select(g => g.l1.site).FirstOrDefault() }) });
                    foreach (var itemu in ls9)
                    {
                        // The same numbering rule as the fcsite 0 branch applies.
                        var maxdoc = (SelectedSite == -1 ? ctx.journalsaisie.Where(f => f.typeid == 0).Select(k => k.fourchette).Max() == null : ctx.journalsaisie.Where(f => f.typeid == 0 && f.siteid == SelectedSite).Select(k => k.fourchette).Max() == null) ? 0 : (SelectedSite == -1 ? ctx.journalsaisie.Where(f => f.typeid == 0).Select(k => k.fourchette).Max() : ctx.journalsaisie.Where(f => f.typeid == 0 && f.siteid == SelectedSite).Select(k => k.fourchette).Max()) + 1;

                        // The rows match the fcsite 0 branch except that site comes from the siste
                        // field.
                        var items = itemu.items.Select(k => new journalsaisie() { typeid = 22, clientid = NVconfig.GC.FamclientID, familleid = k.cs, qte = k.qte, site = itemu.items.Select(k => k.siste).FirstOrDefault(), siteid = itemu.siteid, fourchette = maxdoc, libelle = itemu.items.Select(k => k.siste).FirstOrDefault().sitename + "" + maxdoc, ttc = k.qte * (decimal)(1 + 0.15), tva = (decimal)(0.15) * k.qte, ht = k.qte, totalht = k.qte, totalhtnet = k.qte, totalttc = k.qte * (decimal)(1 + 0.15) });
                        ls5bis = ls5bis.Concat(items).ToList();
                    }
                }

                else
                {
                    // In this branch a site filter alone leaves ls3ter as the full join. The site
                    // only narrows the result when a family is also chosen, because the family
                    // filter reads ls3bis.
                    if (SelectedSite >= 0)
                    {
                        ls3bis = ls3.Where(v => v.l1.siteid == SelectedSite).ToList();
                    }
                    if (SelectedFamille >= 0)
                    {
                        ls3ter = ls3bis.Where(v => v.l2.familleid == SelectedFamille).ToList();
                    }



                    if (ls3ter.Count() > 0)
                    {
                        // qte here is the plain sum of qtereel with no price, so the tax fields
                        // become 15% of a quantity. Example: qtereel 4 and 6 give qte 10 and ttc
                        // 11.5.
                        var ls9 = ls3ter.GroupBy(u => u.l1.siteid).Select((u) => new { siteid = u.Key, items = u.GroupBy(t => t.l2.categoryid).Select(s => new { typeid = 22, cs = s.Key, qte = s.Sum(b => b.l1.qtereel), site = u.Select(k => k.l1.site).FirstOrDefault() }) });

                        foreach (var itemu in ls9)
                        {
                            var maxdoc = (SelectedSite == -1 ? ctx.journalsaisie.Where(f => f.typeid == 0).Select(k => k.fourchette).Max() == null : ctx.journalsaisie.Where(f => f.typeid == 0 && f.siteid == SelectedSite).Select(k => k.fourchette).Max() == null) ? 0 : (SelectedSite == -1 ? ctx.journalsaisie.Where(f => f.typeid == 0).Select(k => k.fourchette).Max() : ctx.journalsaisie.Where(f => f.typeid == 0 && f.siteid == SelectedSite).Select(k => k.fourchette).Max()) + 1;

                            var items = itemu.items.Select(k => new journalsaisie() { typeid = 22, clientid = NVconfig.GC.FamclientID, familleid = k.cs, qte = k.qte, site = itemu.items.Select(k => k.site).FirstOrDefault(), siteid = itemu.siteid, fourchette = maxdoc, libelle = itemu.items.Select(k => k.site).FirstOrDefault().sitename + "" + maxdoc, ttc = k.qte * (decimal)(1 + 0.15), tva = (decimal)(0.15) * k.qte, ht = k.qte, totalht = k.qte, totalhtnet = k.qte, totalttc = k.qte * (decimal)(1 + 0.15) });
                            ls5bis = ls5bis.Concat(items).ToList();
                        }
                    }
                }


                // One SaveChanges writes the typeid 18 and typeid 22 rows together.
                ctx.journalsaisie.AddRange(ls5bis);
                ctx.SaveChanges();
            }
        }
        /// <summary>
        /// Unlike setfconfig, this method replaces rows: the typeid 2 rows loaded first are removed
        /// in the same save that adds the rebuilt rows.
        /// </summary>
        public void setconfig()
        {
            using (var ctx = new data.DSXDBEntities(NVconfig.GC.ConnectionString))
            {
                // These rows are captured before anything is added and are the only ones removed
                // at the end.
                var ls0 = ctx.journalproduit.Where(nn => nn.typeid == 2).ToList();



                List<fichesuiveuse> ls1ter = null;
                // Only sheets with typeid 0 and a date inside the inclusive period are kept. The
                // client is included because the journal's tiers field reads its name.
                if (NVconfig.GC.ListSite.Length == 0)
                {
                    ls1ter = ctx.fichesuiveuses.Where(g => g.fichesuiveusedate >= SelectedDateDebut).Where(g => g.fichesuiveusedate <= SelectedDateFin)
                      .Include(g => g.user)
                     .Include(g => g.fichesuiveusedets)
                     .Include(g => g.client)
                     .Where(h => h.typeid == 0).OrderByDescending(g => g.fichesuiveusedate).ToList();
                }
                else
                {
                    ls1ter = ctx.fichesuiveuses.Where(g => g.fichesuiveusedate >= SelectedDateDebut).Where(g => g.fichesuiveusedate <= SelectedDateFin)
                         .Where(x => NVconfig.GC.ListSite.Contains((int)x.siteid))
                      .Include(g => g.user)
                     .Include(g => g.fichesuiveusedets)
                     .Include(g => g.client)
                     .Where(h => h.typeid == 0).OrderByDescending(g => g.fichesuiveusedate).ToList();
                }
                // The progress value starts at 5, and later steps add the count of detail lines.
                // Example: 30 lines give 40, 41, 45, 50 and so on.
                NVconfig.GC.DGCProgression = 5;
                // Only lines with qtereel zero or below are taken, from all sheets; period, site
                // list and sheet type apply later through the join with ls1ter.
                List<fichesuiveusedet> ls1bis0 = (from l1 in ctx.fichesuiveusedets.Include(g => g.produit) where l1.qtereel <= 0 select l1).ToList();
                NVconfig.GC.DGCProgression = 10 + ls1bis0.Count();
                List<produit> ls2 = (from l2 in ctx.produits select l2).ToList();
                List<cp<fichesuiveusedet, produit>> ls3 = (from l1 in ls1bis0 join l2 in ls2 on l1.produitid equals l2.produitid select new cp<fichesuiveusedet, produit> (l1, l2)).ToList();
                NVconfig.GC.DGCProgression = 10 + ls1bis0.Count();
                List<cp<fichesuiveusedet, produit>> ls3bis = (from l1 in ls1bis0 join l2 in ls2 on l1.produitid equals l2.produitid select new cp<fichesuiveusedet, produit> (l1, l2)).ToList();
                // The site and family filters combine, because the family filter reads ls3bis. A
                // negative selection means no filter.
                if (SelectedSite >= 0)
                {
                    ls3bis = ls3.Where(v => v.l1.siteid == SelectedSite).ToList();
                }
                List<cp<fichesuiveusedet, produit>> ls3ter;
                if (SelectedFamille >= 0)
                {
                    ls3ter = ls3bis.Where(v => v.l2.familleid == SelectedFamille).ToList();
                }
                else
                {
                    ls3ter = ls3bis;
                }
                NVconfig.GC.DGCProgression = 11 + ls1bis0.Count();
                // Joining on fichesuiveuseid drops lines of sheets outside ls1ter. The grouping by
                // produitid only carries the key, since ls5 flattens the groups again.
                var ls4 = (from l3 in ls1ter join l4 in ls3ter on l3.fichesuiveuseid equals l4.l1.fichesuiveuseid select new { fichesuiveuse = l3, l3 = l4 }).GroupBy(u => u.l3.l1.produitid).Select((u) => new { produitid = u.Key, items = u.Select(g => new { fichesuiveuse = g.fichesuiveuse, l3 = g.l3 }) });
                NVconfig.GC.DGCProgression = 15 + ls1bis0.Count();
                // ht is qtereel times pamp when pamp is positive, else ht_achat, so it is zero or
                // below. Example: qtereel -3 with pamp 0 and ht_achat 4 gives ht -12. A null
                // clientid becomes 0 and a missing client leaves tiers empty.
                var ls5 = ls4.SelectMany(t => t.items.Select(c => new journalproduit() { produitid = t.produitid, produit = c.l3.l2, docnumero = c.fichesuiveuse.fichesuiveusenumero, clientid = c.fichesuiveuse.clientid ?? 0, familleid = c.l3.l2.familleid, sousfamilleid = c.l3.l2.sousfamilleid, categoryid = c.l3.l2.categoryid, qte2 = c.l3.l1.qtereel, qtetrans = 0, transfere = false, siteid = c.l3.l1.siteid, ht = c.l3.l1.qtereel *(c.l3.l1.produit.pamp>0 ? c.l3.l1.produit.pamp :c.l3.l1.produit.ht_achat), date = c.fichesuiveuse.fichesuiveusedate, typeid = 14, docid = c.fichesuiveuse.fichesuiveuseid, doclibelle = "Prod.MP", doctype = "Stock", detid = c.l3.l1.fichesuiveusedetid, tiers = c.fichesuiveuse.client != null ? c.fichesuiveuse.client.nom : "" })                      ).ToList();

                NVconfig.GC.DGCProgression = 15 + ls1bis0.Count();
                List<emballage> ls6;
                // Packaging movements are kept when typeemb is true, their date falls in the
                // period and qte is below zero, with an optional SelectedSite filter.
                if (SelectedSite < 0)
                {
                    ls6 = ctx.emballages.Where(g => g.typeemb == true).Where(g => g.dateemb >= SelectedDateDebut).Where(g => g.dateemb <= SelectedDateFin).Where(g => g.qte < 0).ToList();
                }
                else
                {
                    ls6 = ctx.emballages.Where(g => g.typeemb == true).Where(g => g.dateemb >= SelectedDateDebut).Where(g => g.dateemb <= SelectedDateFin).Where(g => g.siteid == SelectedSite).Where(g => g.qte < 0).ToList();
                }
                List<produit> ls7 = (from l2 in ctx.produits select l2).ToList();
                List<cp<emballage, produit>> ls8 = (from l1 in ls6 join l2 in ls7 on l1.produitid equals l2.produitid select new cp<emballage, produit> (l1, l2)).ToList();
                List<cp<emballage, produit>> ls8bis;
                if (SelectedSite < 0)
                {
                    ls8bis = (from l1 in ls6 join l2 in ls7 on l1.produitid equals l2.produitid select new cp<emballage, produit> (l1, l2)).ToList();
                }
                else
                {
                    ls8bis = ls8.Where(v => v.l1.siteid == SelectedSite).ToList();
                }
                List<cp<emballage, produit>> ls8ter;
                // With no family selected, the list is rebuilt from ls6, which already carries the
                // site filter, so the site restriction still holds.
                if (SelectedFamille < 0)
                {
                    ls8ter = (from l1 in ls6 join l2 in ls7 on l1.produitid equals l2.produitid select new cp<emballage, produit> (l1, l2)).ToList();
                }
                else
                {
                    ls8ter = ls8bis.Where(v => v.l2.familleid == SelectedFamille).ToList();
                }


                // Only packaging linked to a kept production sheet survives this join.
                var ls9 = (from l3 in ls1ter join l4 in ls8ter on l3.fichesuiveuseid equals l4.l1.fichesuiveuseid select new { fichesuiveuse = l3, l3 = l4 }).GroupBy(u => u.l3.l1.produitid).Select((u) => new { produitid = u.Key, items = u.Select(g => new { fichesuiveuse = g.fichesuiveuse, l3 = g.l3 }) });
                // qte2 is the movement's own qte, which is below zero, and ht is its stored cout;
                // detid points at the emballage row.
                var ls10 = ls9.SelectMany(t => t.items.Select(c => new journalproduit() { produitid = t.produitid, produit = c.l3.l2, docnumero = c.fichesuiveuse.fichesuiveusenumero, clientid = c.fichesuiveuse.clientid ?? 0, familleid = c.l3.l2.familleid, sousfamilleid = c.l3.l2.sousfamilleid, categoryid = c.l3.l2.categoryid, qte2 = c.l3.l1.qte, qtetrans = 0, transfere = false, siteid = c.l3.l1.siteid, ht = c.l3.l1.cout, date = c.fichesuiveuse.fichesuiveusedate, typeid = 14, docid = c.fichesuiveuse.fichesuiveuseid, doclibelle = "Prod.Emb", doctype = "Stock", detid = c.l3.l1.emballageid, tiers = c.fichesuiveuse.client != null ? c.fichesuiveuse.client.nom : "" })).ToList();
                NVconfig.GC.DGCProgression = 20 + ls1bis0.Count();




                // Inventory lines with inventaireq false are kept when their inventory date lies
                // in the period. ListSite is not applied here; only SelectedSite narrows them.
                var ls11 = ctx.detinventaires.Where(l3 => l3.inventaireq == false && ctx.inventaires.Where(g => g.inventairedate >= SelectedDateDebut).Where(g => g.inventairedate <= SelectedDateFin).Select(t => t.inventaireid).Contains(l3.inventaireid)).ToList();
                var ls12 = (from l1 in ls11 join l2 in ls2 on l1.produitid equals l2.produitid select new cp<detinventaire, produit> (l1, l2)).ToList();
                var ls12bis = (from l1 in ls11 join l2 in ls2 on l1.produitid equals l2.produitid select new cp<detinventaire, produit> (l1, l2)).ToList();
                if (SelectedSite >= 0)
                {
                    ls12bis = ls12.Where(v => v.l1.siteid == SelectedSite).ToList();
                }
                List<cp<detinventaire, produit>> ls12ter;
                if (SelectedFamille >= 0)
                {
                    ls12ter = ls12bis.Where(v => v.l2.familleid == SelectedFamille).ToList();
                }
                else
                {
                    ls12ter = ls12bis;
                }
                NVconfig.GC.DGCProgression = 25 + ls1bis0.Count();
                // The second join with the inventories of the period supplies the document number,
                // date, client and user for each line.
                var ls13 = (from l3 in ctx.inventaires.Where(g => g.inventairedate >= SelectedDateDebut).Where(g => g.inventairedate <= SelectedDateFin).Include(g => g.user) join l4 in ls12ter on l3.inventaireid equals l4.l1.inventaireid select new { inv = l3, l3 = l4 }).GroupBy(u => u.l3.l1.produitid).Select((u) => new { produitid = u.Key, items = u.Select(g => new { inv = g.inv, l3 = g.l3 }) });
                NVconfig.GC.DGCProgression = 30 + ls1bis0.Count();
                // qte2 is the counted quantity, ht is 0, and tiers is the inventory user's name or
                // empty.
                var ls14 = ls13.SelectMany(t => t.items.Select(c => new journalproduit() { produitid = t.produitid, produit = c.l3.l2, docnumero = c.inv.inventairenumero, clientid = c.inv.clientid ?? 0, familleid = c.l3.l2.familleid, sousfamilleid = c.l3.l2.sousfamilleid, categoryid = c.l3.l2.categoryid, qte2 = c.l3.l1.qtecomptee, qtetrans = 0, transfere = false, siteid = c.l3.l1.siteid, ht = 0, date = c.inv.inventairedate, typeid = 17, docid = c.inv.inventaireid, doclibelle = "Inv", doctype = "Stock", detid = c.l3.l1.detinventaireid, tiers = c.inv.user != null ? c.inv.user.nom : "" })).ToList();
                NVconfig.GC.DGCProgression = 35 + ls1bis0.Count();
                // The order is production lines, then packaging, then inventory. Fields taken from
                // a product's first entry therefore come from a production line when one exists.
                // Example: a product with a production entry of ht -12 and an inventory entry ends
                // with ht -12 and typeid 14.
                List<journalproduit> ls15 = ls5.Concat(ls10).Concat(ls14).ToList();
                NVconfig.GC.DGCProgression = 45 + ls1bis0.Count();
                // There is one row per product. qte2 is the sum of each entry's qte2, the totals
                // are summed, and every other field comes from the product's first entry.
                List<journalproduit> ls15bis = ls15.GroupBy(x => x.produitid).Select((x) =>
                   new journalproduit()
                   {
                       produitid = x.Key,
                       produit = x.Select(g => g.produit).FirstOrDefault(),
                       ht = x.Select(g => g.ht).FirstOrDefault(),
                       qte2 = x.Sum(j => j.qte2),
                       totalttc = x.Sum(j => j.totalttc),
                       totalhtnet = x.Sum(j => j.totalhtnet),
                       qtetrans = x.Sum(j => j.qtetrans),
                       totalht = x.Sum(j => j.totalht),
                       ttc = x.Select(g => g.ttc).FirstOrDefault(),
                       tva = x.Select(g => g.tva).FirstOrDefault(),
                       typeid = x.Select(g => g.typeid).FirstOrDefault(),
                       clientid = x.Select(g => g.clientid).FirstOrDefault(),
                       siteid = x.Select(g => g.siteid).FirstOrDefault(),
                       familleid = x.Select(g => g.familleid).FirstOrDefault(),
                       sousfamilleid = x.Select(g => g.sousfamilleid).FirstOrDefault(),
                       categoryid = x.Select(g => g.categoryid).FirstOrDefault(),
                       docid = x.Select(g => g.docid).FirstOrDefault(),
                       docnumero = x.Select(g => g.docnumero).FirstOrDefault(),
                       date = x.Select(g => g.date).FirstOrDefault(),
                       doclibelle = x.Select(g => g.doclibelle).FirstOrDefault(),
                       doctype = x.Select(g => g.doctype).FirstOrDefault()
                   }).ToList();
                // Removal and insertion go through one SaveChanges, so the old typeid 2 rows and
                // the new rows, which carry typeid 14 or 17, are written in one call.
                ctx.journalproduit.RemoveRange(ls0);
                ctx.journalproduit.AddRange(ls15bis);
                ctx.SaveChanges();
            }
        }

        public void setshortcuts()
        {
            // Ctrl+Shift+Q reruns setconfig with the current dates, site and family, replacing the
            // stored typeid 2 rows each time. The other gestures call checkES, removeES,
            // refreshPage and receiptPage.
            SetShortkeys(
                new DXKeyGesture(Key.A, ModifierKeys.Control, x => checkES()),
                new DXKeyGesture(Key.A, ModifierKeys.Alt, x =>  removeES()),
                new DXKeyGesture(Key.E, ModifierKeys.Control | ModifierKeys.Shift, x => refreshPage()),
                new DXKeyGesture(Key.Q, ModifierKeys.Control | ModifierKeys.Shift , x => setconfig()),
                new DXKeyGesture(Key.P, ModifierKeys.Control | ModifierKeys.Shift, x => receiptPage())

            );
        }

    }

}
