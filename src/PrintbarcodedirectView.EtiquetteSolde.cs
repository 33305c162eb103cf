/*
 * Builds and shows a FastReport run of barcode labels for the rows in lsdatasolde. Stock
 * quantities are taken from one of three sources chosen by origineid and left-joined to those
 * rows, and only rows with positive stock are kept. Mychoixprintid decides the row shape. When it
 * is 1, rows come from produitctviews, one per produit2id, with couleurlibelle, taillelibelle and
 * ordre filled in. Otherwise there is one row per lsdatasolde entry. Unless modearticlesoldeid is
 * 1, rows without a discount at the demarqueid level are dropped. Each remaining row then yields
 * one barcodeprint per stock unit, packed four per page when the template is "A4".
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Microsoft.EntityFrameworkCore;
using Galvalia.Model;
using Galvalia.Views;

namespace Galvalia
{
    public partial class PrintbarcodedirectView
    {
        /// <summary>
        /// origineid picks the stock source: 1 reads lsdata, 2 reads lsdatasolde's companion
        /// lsdatastock, and any other value (the default 0) queries the database views. Inside each
        /// source, Mychoixprintid equal to 1 means rows keyed by produit2id with fields from
        /// produitctviews. Any other value means rows copied from lsdatasolde keyed by produitid.
        /// The window is closed on every way out, through the finally block.
        /// </summary>
        private void printetiquettesolde(int origineid = 0)
        {
            try
            {

                // The calling window is closed before any data work starts, so it is gone even if
                // the method later fails.
                if (fenetreappelante != null) { fenetreappelante.Close(); }
                if (lsdatasolde == null || mycalcul.Count(lsdatasolde) == 0) { Close(); }
                if (mymasterredport == null) { Close(); }

                var prinfoan = new System.Drawing.Printing.PrinterSettings();

                // mm is the single object handed to the report as its data source; sites,
                // barcodeprints and, for A4, pagebarcodeprints are all hung on it.
                var mm = new MyMasterObjectSource();
                mm.sites = new ObservableCollection<site>(lssite);
                // distsiteid restricts stock sums to the sites in lssite in origineid 2 and in the
                // database branches; the origineid 1 branch does not use it.
                List<int> distsiteid = lssite.Select(x => x.siteid).ToList();

                // barcodeprint collects one entry per physical label; ls holds one row per product
                // or per produit2id before expansion.
                var barcodeprint = new ObservableCollection<barcodeprint>();
                List<Galvalia.Model.vdetcodesoldepromo> ls = new List<Model.vdetcodesoldepromo>();

                if (origineid == 1)
                {
                    // One row per lsdatasolde entry: stock is summed per produitid over every
                    // lsdata row, without a site filter.
                    if (Mychoixprintid != 1)
                    {
                        // produitid is nullable in lsdata, so .Value assumes every grouped lsdata
                        // row carries a produitid; a null key would throw and land in the catch.
                        var lsstock = lsdata
                       .GroupBy(v => new
                        { produitid = v.produitid })
                        .Select(x => new Galvalia.Model.stock
                        { produitid = x.Key.produitid.Value,
                            qtestock=x.Sum(j=>j.qte) }).ToList();

                        // Left join: a solde row with no stock group gets m null, hence qtestock
                        // 0, and is then removed by the qtestock > 0 filter, so products without
                        // stock print no label. A produitid repeated in lsdatasolde yields one row
                        // per repetition.
                        ls = (from prod in lsdatasolde
                                  
                              join detail in lsstock on prod.produitid equals detail.produitid into Details
                              from m in Details.DefaultIfEmpty()
                              select new { prod, m })
                                  .Select(x => new Galvalia.Model.vdetcodesoldepromo
                                  {
                                      produitid = x.prod.produitid,
                                      produitcode = x.prod.produitcode,
                                      produitlibelle = x.prod.produitlibelle,
                                      reference = x.prod.reference,
                                      produitlibellecourt = x.prod.produitlibellecourt,
                                      barcode2 = x.prod.barcode2,
                                      ancienprix = x.prod.ancienprix,
                                      remise = x.prod.remise,
                                      prixttc = x.prod.prixttc,
                                      remise2 = x.prod.remise2,
                                      remise3 = x.prod.remise3,
                                      remise4 = x.prod.remise4,
                                      remise5 = x.prod.remise5,
                                      prixttc2 = x.prod.prixttc2,
                                      prixttc3 = x.prod.prixttc3,
                                      prixttc4 = x.prod.prixttc4,
                                      prixttc5 = x.prod.prixttc5,
                                      qtestock = x.m == null ? 0 : x.m.qtestock

                                  }).Where(x => x.qtestock > 0).OrderBy(x => x.produitcode).ToList();
                    }
                    else
                    {
                        // Stock is summed per produitid and produit2id pair, giving one quantity
                        // per produit2id; both keys must be non-null for .Value to succeed.
                        var lsstock = lsdata
                      .GroupBy(v => new { produitid = v.produitid, produitpoidid=v.produit2id })
                       .Select(x => new Galvalia.Model.stock
                       {
                           produitid = x.Key.produitid.Value,produit2id=x.Key.produitpoidid.Value,
                           qtestock = x.Sum(j => j.qte)
                       }).ToList();


                        // distpr2id lists the produit2id values that have stock, and it drives
                        // which produitctviews rows are fetched.
                        List<long> distpr2id = lsstock.Select(x => x.produit2id.Value).ToList();

                        // ToList brings the matching view rows into memory, so both joins below
                        // run as LINQ to Objects against the in-memory lists. When no solde row
                        // matches, prices fall back to ttc_vente and all remises to 0. Example:
                        // ttc_vente 40 with no solde row gives ancienprix 40, remise 0.
                        ls = (from prod in mycontext.produitctviews.Where(x => distpr2id.Any(vv => vv == x.produit2id)).ToList()
                              join detail2 in lsdatasolde on prod.produitid equals detail2.produitid into Detailsoldes
                              from msolde in Detailsoldes.DefaultIfEmpty()
                              join detail in lsstock on prod.produit2id equals detail.produit2id into Details
                              from m in Details.DefaultIfEmpty()
                              select new { prod, m, msolde })
                                  .Select(x => new Galvalia.Model.vdetcodesoldepromo
                                  {
                                      produitid = x.prod.produitid,
                                      produitcode = x.prod.produitcode,
                                      produitlibelle = x.prod.produitlibelle,
                                      reference = x.prod.reference,
                                      couleurlibelle = x.prod.couleurlibelle,
                                      taillelibelle = x.prod.taillelibelle,
                                      ordre = x.prod.ordree,
                                      produitlibellecourt = x.prod.produitlibellecourt,
                                      barcode2 = x.prod.barcode2,
                                      ancienprix = x.msolde==null? x.prod.ttc_vente: x.msolde.ancienprix,
                                      remise = x.msolde == null ? 0: x.msolde.remise,
                                      prixttc = x.msolde == null ? x.prod.ttc_vente : x.msolde.prixttc,
                                      remise2 = x.msolde == null ? 0 : x.msolde.remise2,
                                      remise3 = x.msolde == null ? 0 : x.msolde.remise3,
                                      remise4 = x.msolde == null ? 0 : x.msolde.remise4,
                                      remise5 = x.msolde == null ? 0 : x.msolde.remise5,
                                      prixttc2 = x.msolde == null ? x.prod.ttc_vente : x.msolde.prixttc2,
                                      prixttc3 = x.msolde == null ? x.prod.ttc_vente : x.msolde.prixttc3,
                                      prixttc4 = x.msolde == null ? x.prod.ttc_vente : x.msolde.prixttc4,
                                      prixttc5 = x.msolde == null ? x.prod.ttc_vente : x.msolde.prixttc5,
                                      qtestock = x.m == null ? 0 : x.m.qtestock

                                  }).Where(x => x.qtestock > 0).OrderBy(x => x.produitcode).ThenBy(x=>x.ordre).ToList();

                    }


                }
                else if (origineid == 2)
                {
                    if (lsdatastock == null || mycalcul.Count(lsdatastock) == 0) { Close(); }
                    // Same two shapes as origineid 1, but stock comes from lsdatastock and is
                    // limited to the sites in distsiteid.
                    if(Mychoixprintid == 1)
                    {
                        // Here produitid and produit2id are used without .Value, so lsdatastock
                        // carries them as non-nullable or matching types.
                        var lsstock = lsdatastock
                           .Where(x => distsiteid.Contains(x.siteid))
                           .GroupBy(v => new
                           { produitid = v.produitid, produit2id = v.produit2id })
                           .Select(x => new Galvalia.Model.stock
                           { produitid = x.Key.produitid , produit2id=x.Key.produit2id,
                               qtestock = x.Sum(j => j.qtestock) }).ToList();

                        // Despite its name, this list holds produitid values from lsdatasolde.
                        // Every produitctviews row fetched below therefore has at least one
                        // matching solde row.
                        List<long> distpr2id = lsdatasolde.Select(x => x.produitid).ToList();

                        // Rows are selected by produitid but stock is matched by produit2id. Each
                        // produit2id of a discounted product gets its own row with its own
                        // quantity, ordered by produitcode then ordre.
                        ls = (from prod in mycontext.produitctviews.Where(x=>distpr2id.Any(vv=>vv== x.produitid)).ToList()
                              join detail2 in lsdatasolde on prod.produitid equals detail2.produitid into Detailsoldes
                              from msolde in Detailsoldes.DefaultIfEmpty()
                              join detail in lsstock on prod.produit2id equals detail.produit2id into Details
                              from m in Details.DefaultIfEmpty()
                              select new { prod, m,msolde })
                                  .Select(x => new Galvalia.Model.vdetcodesoldepromo
                                  {
                                      produitid = x.prod.produitid,
                                      produitcode = x.prod.produitcode,
                                      produitlibelle = x.prod.produitlibelle,
                                      reference = x.prod.reference,
                                      couleurlibelle = x.prod.couleurlibelle,
                                      taillelibelle = x.prod.taillelibelle,
                                      ordre = x.prod.ordree,
                                      produitlibellecourt = x.prod.produitlibellecourt,
                                      barcode2 = x.prod.barcode2,
                                      ancienprix = x.msolde == null ? x.prod.ttc_vente : x.msolde.ancienprix,
                                      remise = x.msolde == null ? 0 : x.msolde.remise,
                                      prixttc = x.msolde == null ? x.prod.ttc_vente : x.msolde.prixttc,
                                      remise2 = x.msolde == null ? 0 : x.msolde.remise2,
                                      remise3 = x.msolde == null ? 0 : x.msolde.remise3,
                                      remise4 = x.msolde == null ? 0 : x.msolde.remise4,
                                      remise5 = x.msolde == null ? 0 : x.msolde.remise5,
                                      prixttc2 = x.msolde == null ? x.prod.ttc_vente : x.msolde.prixttc2,
                                      prixttc3 = x.msolde == null ? x.prod.ttc_vente : x.msolde.prixttc3,
                                      prixttc4 = x.msolde == null ? x.prod.ttc_vente : x.msolde.prixttc4,
                                      prixttc5 = x.msolde == null ? x.prod.ttc_vente : x.msolde.prixttc5,
                                      qtestock = x.m == null ? 0 : x.m.qtestock 

                                  }).Where(x => x.qtestock > 0).OrderBy(x => x.produitcode).ThenBy(x => x.ordre).ToList();

                    }
                    else
                    {
                        // One stock total per produitid across the selected sites, ignoring
                        // produit2id.
                        var lsstock = lsdatastock
                        .Where(x => distsiteid.Contains(x.siteid))
                        .GroupBy(v => new
                        { produitid = v.produitid })
                        .Select(x => new Galvalia.Model.stock
                        {
                            produitid = x.Key.produitid,
                            qtestock = x.Sum(j => j.qtestock)
                        }).ToList();

                        // The lsdatasolde prices and remises are copied unchanged; only qtestock
                        // comes from the stock totals, 0 when the product has no stock row.
                        ls = (from prod in lsdatasolde
                              join detail in lsstock on prod.produitid equals detail.produitid into Details
                              from m in Details.DefaultIfEmpty()
                              select new { prod, m })
                            .Select(x => new Galvalia.Model.vdetcodesoldepromo
                              {
                                  produitid = x.prod.produitid,
                                  produitcode = x.prod.produitcode,
                                  reference = x.prod.reference,
                                  produitlibelle = x.prod.produitlibelle,
                                  produitlibellecourt = x.prod.produitlibellecourt,
                                  barcode2 = x.prod.barcode2,
                                  ancienprix = x.prod.ancienprix,
                                  remise = x.prod.remise,
                                  prixttc = x.prod.prixttc,
                                  remise2 = x.prod.remise2,
                                  remise3 = x.prod.remise3,
                                  remise4 = x.prod.remise4,
                                  remise5 = x.prod.remise5,
                                  prixttc2 = x.prod.prixttc2,
                                  prixttc3 = x.prod.prixttc3,
                                  prixttc4 = x.prod.prixttc4,
                                  prixttc5 = x.prod.prixttc5,
                                  qtestock = x.m == null ? 0 : x.m.qtestock

                              }).Where(x => x.qtestock > 0).OrderBy(x => x.produitcode).ToList();

                    }

                }

                else
                {
                    // Database branch: stock is read from views rather than from lists already
                    // held by the window.
                    if (Mychoixprintid == 1)
                    {

                        // AsNoTracking keeps these read-only rows out of the change tracker. The
                        // GroupBy and Sum are composed into the query, which runs at ToList.
                        var lsstock = mycontext.stockstcviews.AsNoTracking().Where(x => distsiteid.Contains(x.siteid))   
                       .GroupBy(v => new { produitid = v.produitid, produit2id = v.produit2id })
                       .Select(x => new Galvalia.Model.stock
                       { produitid = x.Key.produitid, produit2id = x.Key.produit2id,
                       qtestock = x.Sum(j => j.qtestock) }).ToList();

                        // As in origineid 2, the view rows are chosen by the produitid values of
                        // lsdatasolde.
                        List<long> distpr2id = lsdatasolde.Select(x => x.produitid).ToList();

                        // msolde fields are read without a null check. Each prod row here was
                        // fetched by a produitid taken from lsdatasolde, so the group join finds a
                        // solde row for it.
                        ls = (from prod in mycontext.produitctviews.Where(x => distpr2id.Any(vv => vv == x.produitid)).ToList()
                              join detail2 in lsdatasolde on prod.produitid equals detail2.produitid into Detailsoldes
                              from msolde in Detailsoldes.DefaultIfEmpty()
                              join detail in lsstock on prod.produit2id equals detail.produit2id into Details
                              from m in Details.DefaultIfEmpty()
                              select new { prod, m, msolde }).
                              Select(x => new Galvalia.Model.vdetcodesoldepromo
                              {
                                  produitid =                x.prod.produitid,
                                  produitcode =              x.prod.produitcode,
                                  produitlibelle =           x.prod.produitlibelle,
                                  reference =                x.prod.reference,
                                  couleurlibelle =           x.prod.couleurlibelle,
                                  taillelibelle =            x.prod.taillelibelle,
                                  ordre = x.prod.ordree,
                                  produitlibellecourt =      x.prod.produitlibellecourt,
                                  barcode2 =                 x.prod.barcode2,
                                  ancienprix =               x.msolde.ancienprix,
                                  remise =                   x.msolde.remise,
                                  prixttc =                  x.msolde.prixttc,
                                  remise2 =                  x.msolde.remise2,
                                  remise3 =                  x.msolde.remise3,
                                  remise4 =                  x.msolde.remise4,
                                  remise5 =                  x.msolde.remise5,
                                  prixttc2 =                 x.msolde.prixttc2,
                                  prixttc3 =                 x.msolde.prixttc3,
                                  prixttc4 =                 x.msolde.prixttc4,
                                  prixttc5 =                 x.msolde.prixttc5,
                                  qtestock = x.m == null ? 0 : x.m.qtestock

                              }).Where(x => x.qtestock > 0).OrderBy(x => x.produitcode).ThenBy(x=>x.ordre).ToList();



                    }
                    else
                    {
                        // wpp is still a deferred query; it runs only when the grouped query below
                        // reaches ToList.
                        var wpp = mycontext.vstockgeneralcts.AsNoTracking().Where(x => distsiteid.Contains(x.siteid));
                                
                        // Totals per produitid over the selected sites, read from vstockgeneralcts
                        // instead of stockstcviews.
                        var lsstock = wpp
                        .GroupBy(v => new
                        { produitid = v.produitid })
                        .Select(x => new Galvalia.Model.stock
                        {
                            produitid = x.Key.produitid, 
                            qtestock = x.Sum(j => j.qtestock)
                        }).ToList();

                        // Same copy of lsdatasolde prices as the origineid 2 per-product branch;
                        // the only difference is where the stock totals came from.
                        ls = (from prod in lsdatasolde
                              join detail in lsstock on prod.produitid equals detail.produitid into Details
                              from m in Details.DefaultIfEmpty()
                              select new { prod, m })
                              .Select(x => new Galvalia.Model.vdetcodesoldepromo
                              {
                                  produitid = x.prod.produitid,
                                  produitcode = x.prod.produitcode,
                                  reference = x.prod.reference,
                                  produitlibelle = x.prod.produitlibelle,
                                  produitlibellecourt = x.prod.produitlibellecourt,
                                  barcode2 = x.prod.barcode2,
                                  ancienprix = x.prod.ancienprix,
                                  remise = x.prod.remise,
                                  prixttc = x.prod.prixttc,
                                  remise2 = x.prod.remise2,
                                  remise3 = x.prod.remise3,
                                  remise4 = x.prod.remise4,
                                  remise5 = x.prod.remise5,
                                  prixttc2 = x.prod.prixttc2,
                                  prixttc3 = x.prod.prixttc3,
                                  prixttc4 = x.prod.prixttc4,
                                  prixttc5 = x.prod.prixttc5,
                                  qtestock = x.m == null ? 0 : x.m.qtestock

                              }).Where(x => x.qtestock > 0).OrderBy(x => x.produitcode).ToList();


                    }
                }

                // With modearticlesoldeid equal to 1, every stocked row is printed even at zero
                // discount. Otherwise only rows with a positive remise at the chosen level remain.
                if (Mybarcodeprintinfo == null || Mybarcodeprintinfo.modearticlesoldeid != 1)
                {
                    // demarqueid 0 or 1 means the first remise; 2 to 5 select remise2 to remise5.
                    // A value above 5 matches no branch, so no row is filtered out.
                    if (demarqueid < 2)
                    {
                        ls = ls.Where(x => x.remise > 0).OrderBy(x=>x.produitcode).ToList();
                    }
                    else if (demarqueid == 2)
                    {
                        ls = ls.Where(x => x.remise2 > 0).OrderBy(x => x.produitcode).ToList();
                    }
                    else if (demarqueid == 3)
                    {
                        ls = ls.Where(x => x.remise3 > 0).OrderBy(x => x.produitcode).ToList();
                    }
                    else if (demarqueid == 4)
                    {
                        ls = ls.Where(x => x.remise4 > 0).OrderBy(x => x.produitcode).ToList();
                    }
                    else if (demarqueid == 5)
                    {
                        ls = ls.Where(x => x.remise5 > 0).OrderBy(x => x.produitcode).ToList();
                    }
                }

                // An empty ls returns without printing; the finally block still closes the window.
                if (ls != null && ls.Any())
                {
                    foreach (var detail in ls)
                    {
                        // A fractional qtestock is rounded to the nearest integer by
                        // Convert.ToInt32, with midpoints going to the even number, so 2.5 gives 2
                        // labels. A quantity below 1 after rounding gives none.
                        int n = Convert.ToInt32(detail.qtestock);
                        // ancienprix is the base price for every demarque level; the prixttc
                        // columns of the row are not used for the label price.
                        decimal ppu = detail.ancienprix;
                        // The remise column matching demarqueid, the same choice as the filter
                        // above. Any level above 5 gives 0, so the label price equals ancienprix.
                        decimal remise = demarqueid <= 1 ? detail.remise : demarqueid == 2 ? detail.remise2 : demarqueid == 3 ? detail.remise3 : demarqueid == 4 ? detail.remise4 : demarqueid == 5 ? detail.remise5 : 0;
                        // Discounted price to three decimals. Example: ancienprix 12.345 with
                        // remise 15 gives 12.345 × 0.85 = 10.49325, rounded to 10.493; ancienprix
                        // 50 with remise 30 gives 35.000.
                        decimal prixttc= Math.Round(ppu*(1- (remise/100)),3);

                        // A positive valeurarrondisolde passes the rounded price through
                        // ArrondirMillimes; with 0 or less the three-decimal value is kept.
                        if (mydbinit.valeurarrondisolde > 0) { prixttc = mydbinit.ArrondirMillimes(prixttc, mydbinit.valeurarrondisolde); }
                        // One label per unit: a row with 3 in stock adds three identical
                        // barcodeprint entries.
                        while (n > 0)
                        {
                            // prixttc on the label holds the original ancienprix, and
                            // prixttcapresremise holds the discounted price computed above.
                            barcodeprint.Add(new barcodeprint { produitid = detail.produitid, produitcode = detail.produitcode, produitlibelle = detail.produitlibelle, produitlibellecourt = detail.produitlibellecourt, taillelibelle = detail.taillelibelle, couleurlibelle = detail.couleurlibelle, prixttc = detail.ancienprix, remise = demarqueid <= 1 ? detail.remise : demarqueid == 2 ? detail.remise2 : demarqueid == 3 ? detail.remise3 : demarqueid == 4 ? detail.remise4 : demarqueid == 5 ? detail.remise5 : 0, prixttcapresremise = prixttc, barcode2 = detail.barcode2, reference = detail.reference });
                            n -= 1;

                        }

                    }
                }
                else { return; }

                // Only an "A4" template gets the page grouping; other templates receive just the
                // flat barcodeprints list.
                if (!string.IsNullOrEmpty(mymasterredport.description) && mymasterredport.description == "A4")
                {
                    var pagebarcodeprint = new ObservableCollection<pagebarcodeprint>();
                    // n is the slot (1 to 4) the next label fills, and i is the page number,
                    // starting at 1.
                    int n = 1;
                    var i = 1;
                    var barcodelist = new ObservableCollection<barcodeprint>();
                    barcodeprint barcode1 = null;
                    barcodeprint barcode2 = null;
                    barcodeprint barcode3 = null;
                    barcodeprint barcode4 = null;

                    foreach (var v in barcodeprint)
                    {

                        // The fourth label completes a page, which is added and the slots cleared.
                        // n is set to 0 so the n++ below brings it back to 1 for the next label.
                        if (n == 4)
                        {
                            barcode4 = v;

                            pagebarcodeprint.Add(new pagebarcodeprint { pageid = i, barcode1 = barcode1, barcode2 = barcode2, barcode3 = barcode3, barcode4 = barcode4 });
                            i += 1;
                            n = 0;
                            barcode1 = null;
                            barcode2 = null;
                            barcode3 = null;
                            barcode4 = null;
                        }
                        else
                        {



                            // Slots 1 to 3 are only remembered; a page is emitted only when slot 4
                            // is filled or after the loop.
                            if (n == 1)
                            {
                                barcode1 = v;

                            }
                            else if (n == 2)
                            {
                                barcode2 = v;
                            }
                            else if (n == 3)
                            {
                                barcode3 = v;
                            }

                        }
                        n++;
                    }

                    // A partly filled last page is added with its empty slots left null. Example:
                    // 6 labels give page 1 full and page 2 with barcode1 and barcode2. With
                    // exactly 8 labels, barcode1 is null after the loop, so no empty third page is
                    // added.
                    if (n > 0) { if (barcode1 != null) { pagebarcodeprint.Add(new pagebarcodeprint { pageid = i, barcode1 = barcode1, barcode2 = barcode2, barcode3 = barcode3, barcode4 = barcode4 }); } }
                    // pagebarcodeprints stays unset on mm when the template is not "A4".
                    mm.pagebarcodeprints = pagebarcodeprint;

                }
                mm.barcodeprints = barcodeprint;



                // The calling thread is blocked for half a second before the window is hidden and
                // the report is built.
                System.Threading.Thread.Sleep(500);
                Hide();

                var report1 = new FastReport.Report();


                var masters = new List<MyMasterObjectSource>() { mm };
                // The report sees the data under the name "MasterreportDB" as a one-element list
                // holding mm, so the template must refer to that name.
                report1.RegisterData(masters, "MasterreportDB");
                // The report layout itself is the text stored in mymasterredport.texteformat.
                report1.LoadFromString(mymasterredport.texteformat);
                // An empty Myimprimante falls back to the TicketPrinter configured in mydbinit.
                if (string.IsNullOrEmpty(Myimprimante))
                {
                    prinfoan.PrinterName = mydbinit.TicketPrinter;
                    report1.PrintSettings.Printer = mydbinit.TicketPrinter;
                }
                else
                {
                    prinfoan.PrinterName = Myimprimante;
                    report1.PrintSettings.Printer = Myimprimante;
                }
                // The printer chosen above becomes the report's print setting when the shown
                // report is printed.
                report1.Show();


            }
            catch (Exception ex)
            {
                // The window is closed before the error text is shown.
                Close();
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Runs after a normal end, after the empty-list return and after an exception, so
                // the window is closed in every case.
                Close();
            }
            Close();
        }
    }
}
