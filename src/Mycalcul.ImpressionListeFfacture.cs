/*
 * Builds an invoice-list report. It loads the detail lines of the given invoices and groups them
 * into per-rate summary rows for DC, Fodec and TVA, all held in one collection. It then passes
 * those rows, the invoices and the duau string to ShowReport. The method assigns a new context to
 * the shared mycontext first. With collecte set, it also writes per-VAT-rate bases and amounts
 * back onto each invoice before reporting.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.EntityFrameworkCore;
using Galvalia.Model;
using System.Runtime.CompilerServices;
using System.Net.Http;
using FastReport;
using MimeKit;
using FastReport.Preview;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using DevExpress.Xpf.Core.Native;
using DevExpress.Data.Filtering;
using Dapper;







namespace Galvalia
{
    public static partial class mycalcul

    {




        public static void PrintMyffactureliste(ObservableCollection<ffacture> prod,
       string duau, bool collecte = false)
        {
            try
            {
                mycontext = new departmentContext();




                // The distinct ids feed a Contains filter. detffactureadd stays an unexecuted
                // query, so each later grouping and sum runs its own database query.
                var ffactureids = prod.Select(x => x.ffactureid).Distinct();

                var detffactureadd = mycontext.detffactures.Where(x => ffactureids.Contains(x.ffactureid));

                ObservableCollection<MySousTaxe> CollectionSousTaxe = new ObservableCollection<MySousTaxe>();

                decimal tvawt = 0;

                decimal baseht7wt = 0;

                decimal baseht;
                decimal tauxval;
                decimal val;


                decimal patchval;

                decimal clt;
                decimal cin;

                int i = 0;


                // Lines whose taxe1 is not above zero are skipped. Each remaining rate gives one
                // DC row with its summed net base and its levy rounded to 3 decimals.
                var resultat1 = detffactureadd.Where(x => x.taxe1 > 0)
               .GroupBy(v => v.taxe1)
               .Select(g => new
               {
                   basetaxe1 = g.Sum(v => v.totalhtnet),
                   tauxtaxe1 = g.Key,
                   valeurtaxe1 = g.Sum(v => v.vtaxe1)
               });


                baseht = 0;
                val = 0;
                tvawt = 0;

                foreach (var t in resultat1)
                {
                    i = i + 1;
                    baseht = t.basetaxe1;

                    tauxval = t.tauxtaxe1;
                    val = t.valeurtaxe1;
                    val = Math.Round(val, 3);
                    tvawt = tvawt + val;

                    CollectionSousTaxe.Add(new MySousTaxe { libelle = "DC", base_taxe = baseht, taux = tauxval, taxe = val, priorite = i });

                }





                var resultat2 = detffactureadd.Where(x => x.taxe2 > 0)
              .GroupBy(v => v.taxe2)
              .Select(g => new
              {
                  basetaxe2 = g.Sum(v => v.totalhtnet),
                  tauxtaxe2 = g.Key,
                  valeurtaxe2 = g.Sum(v => v.vtaxe2)
              });


                baseht7wt = 0;

                patchval = 0;

                clt = 0;
                cin = 0;

                // The counter resets here, so Fodec priorities restart at 1 independently of the
                // DC rows.
                i = 0;


                foreach (var t in resultat2)
                {
                    i = i + 1;

                    baseht7wt = t.basetaxe2;
                    cin = t.tauxtaxe2;
                    clt = t.valeurtaxe2;

                    // The levy base is recomputed from this rate's own levy (levy × 100 / rate)
                    // and replaces the summed base whenever the two differ at 3 decimals. Example:
                    // a levy of 1.000 at rate 1 gives a base of 100. A zero rate never reaches
                    // here because of the taxe2 > 0 filter.
                    patchval = (clt * 100) / cin;

                    if (Math.Round(patchval, 3) != baseht7wt)
                        baseht7wt = patchval;






                    CollectionSousTaxe.Add(new MySousTaxe { libelle = "Fodec", base_taxe = baseht7wt, taux = cin, taxe = clt, priorite = i });

                }



                // The VAT grouping has no filter, so a zero rate also gets a row. Its base is net
                // TTC minus VAT rather than summed HT.
                var resultat3 = detffactureadd.GroupBy(k => k.tva)
              .Select(m => new
              {
                  basetva = m.Sum(j => j.totalttcnet) - m.Sum(j => j.vtva),
                  tauxtva = m.Key,
                  valeurtva = m.Sum(j => j.vtva)
              }).ToList();


                // The counter is not reset before this loop, so TVA priorities continue from the
                // last Fodec one. With two Fodec rates, the TVA rows get 3, 4 and so on.
                foreach (var t in resultat3)
                {

                    var ff = t.basetva;
                    i = i + 1;


                    CollectionSousTaxe.Add(new MySousTaxe { libelle = "TVA", base_taxe = t.basetva, taux = t.tauxtva, taxe = t.valeurtva, priorite = i });

                }




                MyMasterObjectSource MyObjectSource = new MyMasterObjectSource();





                if (collecte == true)
                {
                    foreach (var col in prod)
                    {
                        var add = col;
                        // Each base adds the line's taxe1 and taxe2 percentages on top of its net
                        // HT before rounding to 3 decimals. Every rate costs one more query per
                        // invoice. Because add refers to the same object held in prod, the report
                        // sees these values.
                        add.baseht0 = Math.Round(detffactureadd.Where(x => x.ffactureid == add.ffactureid && x.tva == 0).Sum(x => x.totalhtnet * (1 + (x.taxe1 + x.taxe2) / 100)), 3);
                        add.tva0 = 0;

                        add.baseht7 = Math.Round(detffactureadd.Where(x => x.ffactureid == add.ffactureid && x.tva == 7).Sum(x => x.totalhtnet * (1 + (x.taxe1 + x.taxe2) / 100)), 3);
                        // The VAT amounts are computed from the rounded base but are not rounded
                        // themselves.
                        add.tva7 = add.baseht7 * 7 / 100;

                        add.baseht13 = Math.Round(detffactureadd.Where(x => x.ffactureid == add.ffactureid && x.tva == 13).Sum(x => x.totalhtnet * (1 + (x.taxe1 + x.taxe2) / 100)), 3);
                        add.tva13 = add.baseht13 * 13 / 100;

                        // The 19% rate is stored in baseht1 and tva1, not in fields named after
                        // 19.
                        add.baseht1 = Math.Round(detffactureadd.Where(x => x.ffactureid == add.ffactureid && x.tva == 19).Sum(x => x.totalhtnet * (1 + (x.taxe1 + x.taxe2) / 100)), 3);
                        add.tva1 = add.baseht1 * 19 / 100;


                    }

                }

                MyObjectSource.ffactures = prod;
                MyObjectSource.SousTaxe = CollectionSousTaxe;
                MyObjectSource.paramstring = duau;


                // Only the template name depends on collecte; the same data source is passed in
                // both cases.
                if (collecte == true)
                    ShowReport(MyObjectSource, "Journalffacturecollecte", false);
                else
                    ShowReport(MyObjectSource, "Journalffacture", false);


            }
            catch (Exception)
            {
                // A bare throw rethrows the exception with its original stack trace.
                throw;
            }
        }




    }
}
