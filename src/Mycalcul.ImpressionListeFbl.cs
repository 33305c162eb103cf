/*
 * Builds a tax summary for a set of fbl records and passes it, with the records, to the report
 * named "Journalfbl". Detail lines of the given records are loaded without change tracking, then
 * grouped three ways: by taxe1 rate as "DC" rows, by taxe2 rate as "Fodec" rows, and by tva rate
 * as "TVA" rows. One counter, l, numbers rows across all three passes, so priorite orders DC rows
 * first, then Fodec, then TVA.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Galvalia.Model;

namespace Galvalia;


public static partial class mycalcul
{

    public static void PrintMyfblliste(ObservableCollection<Galvalia.Model.fbl> prod, string duau)
    {
        try
        {

            // The ids are deduplicated here and only read inside the detail query's Where filter
            // below.
            var productsIds = prod.Select(x => x.fblid).Distinct();

            ObservableCollection<Galvalia.Model.detfbl> details = new ObservableCollection<Galvalia.Model.detfbl>(Galvalia.Model.detfbl.GetProduitInfo(mycontext.detfbls.AsNoTracking().Where(x => productsIds.Contains(x.fblid))));


            ObservableCollection<Galvalia.Model.MySousTaxe> SousTaxs = new ObservableCollection<Galvalia.Model.MySousTaxe>();


            decimal base_taxe = 0;
            decimal boxbasetaxe1 = 0;
            decimal boxbasetaxe2 = 0;
            decimal boxbasetva = 0;
            decimal boxtauxtaxe1 = 0;
            decimal boxtauxtaxe2 = 0;
            decimal boxtaxe1 = 0;
            decimal boxtaxe2 = 0;
            int l = 0;

            // Only lines with a positive taxe1 are kept, so rate-zero lines get no DC row. For
            // example, two lines at rate 1 with totalhtnet 100 and 50 give one DC row with base
            // 150.
            var taxe1List = details
                .Where(x => x.taxe1 > 0)
                .GroupBy(v => v.taxe1)
                .Select(g => new
                {
                    totalhtnet = g.Sum(v => v.totalhtnet),
                    Key = g.Key,
                    vtaxe1 = g.Sum(v => v.vtaxe1)
                });

            foreach (var groupetaxe1 in taxe1List)
            {
                l = l + 1;

                boxbasetaxe1 = groupetaxe1.totalhtnet;

                boxtauxtaxe1 = groupetaxe1.Key;

                boxtaxe1 = groupetaxe1.vtaxe1;
                base_taxe = base_taxe + boxtaxe1;
                SousTaxs.Add(new Galvalia.Model.MySousTaxe { libelle = "DC", base_taxe = boxbasetaxe1, taux = boxtauxtaxe1, taxe = boxtaxe1, priorite = l });


            }

            var taxe2List = details
                .Where(x => x.taxe2 > 0)
                .GroupBy(v => v.taxe2)
                .Select(g => new
                {
                    totalhtnet = g.Sum(v => v.totalhtnet),
                    Key = g.Key,
                    vtaxe2 = g.Sum(v => v.vtaxe2)
                });
            foreach (var groupetaxe2 in taxe2List)
            {
                l = l + 1;
                boxbasetaxe2 = groupetaxe2.totalhtnet;

                boxtauxtaxe2 = groupetaxe2.Key;

                boxtaxe2 = groupetaxe2.vtaxe2;

                // The Fodec base is recomputed from this group's levy divided by the rate.
                // Example: levy 1.000 at rate 1 gives base 100.000.
                decimal basecalculee = boxtaxe2 * 100 / boxtauxtaxe2;
                // The taxe2 > 0 filter keeps the rate nonzero for the division above. The summed
                // totalhtnet survives only when it already equals the recomputed base.
                if (basecalculee != boxbasetaxe2)
                {
                    boxbasetaxe2 = basecalculee;
                }
                SousTaxs.Add(new Galvalia.Model.MySousTaxe { libelle = "Fodec", base_taxe = boxbasetaxe2, taux = boxtauxtaxe2, taxe = boxtaxe2, priorite = l });

            }


            // Nothing is filtered here, so lines at rate 0 still form a TVA row. The base is TTC
            // minus VAT: totalttcnet 119 and vtva 19 give base 100.
            var tvaList = details.GroupBy(k => k.tva).Select(m => new
            {
                totalttcnet = m.Sum(j2 => j2.totalttcnet) - m.Sum(j => j.vtva),
                Key = m.Key,
                vtva = m.Sum(j => j.vtva)
            }).ToList();


            foreach (var ev in tvaList)
            {
                boxbasetva = ev.totalttcnet;

                l = l + 1;
                SousTaxs.Add(new Galvalia.Model.MySousTaxe { libelle = "TVA", base_taxe = ev.totalttcnet, taux = ev.Key, taxe = ev.vtva, priorite = l });


            }


            // The caller's collection and the duau text go to the report unchanged, the latter as
            // paramstring.
            ShowReport(new MyMasterObjectSource
            {
                fbls = prod,
                SousTaxe = SousTaxs,
                paramstring = duau,
            }, "Journalfbl");



        }
        catch (Exception)
        {
            // Any exception is rethrown as is, keeping its original stack trace.
            throw;
        }



    }






}
