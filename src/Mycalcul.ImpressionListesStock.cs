/*
 * Builds report data sources for printed lists and hands each one to ShowReport under a report
 * name. Every method puts its input collection and the duau string (stored as paramstring) into a
 * new MyMasterObjectSource. The stock methods pick the report from a typeid string. The cavoir and
 * fbr journals first load the matching detail lines and summarise them into DC, Fodec and TVA rows
 * grouped by rate. Most methods assign a new departmentContext to the shared static mycontext
 * before printing; PrintMystocktcliste and PrintMyfbrliste do not, so they work with whatever
 * context that field already holds.
 */
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace Galvalia
{
    public static partial class mycalcul
    {
        //cavoir
       
        public static void PrintMycavoirliste(ObservableCollection<cavoir> prod,string duau, bool collecte = false)
        {
            // Prints the cavoir journal for the given headers. With collecte set, it also fills
            // each header's per-rate TVA fields and switches to the collecte report. The tax
            // summary rows are built from all detail lines of all listed headers together, not per
            // header.
            try
            {
                // The shared field is replaced before querying, so the detail lines are read
                // through a new departmentContext, and later calls that use mycontext will see
                // this same context.
                mycontext = new departmentContext();
                // Duplicate header ids collapse here, and the Contains filter then loads only
                // detail lines that belong to the listed headers. An empty prod yields no ids, so
                // the query matches no detail lines.
                var myidsite = prod.Select(x => x.cavoirid).Distinct();
                ObservableCollection<detcavoir> mygridprod = new ObservableCollection<detcavoir>(detcavoir.GetProduitInfo(
        mycontext.detcavoirs.Where(x => myidsite.Contains(x.cavoirid))));
              
                // Summary rows are collected in the order DC, then Fodec, then TVA. n keeps
                // counting across all three loops, so priorite numbers the rows in that order.
                // Example: two DC rates, one Fodec rate and two TVA rates give priorite 1 to 5.
                ObservableCollection<MySousTaxe> MyTaxe = new ObservableCollection<MySousTaxe>();
                decimal vtaxe1 = 0m;
                // DC rows drop lines with a zero taxe1 and group the rest by rate. Each group's
                // base is the sum of totalhtnet and its amount the sum of vtaxe1. Example: two
                // lines at rate 1 with totalhtnet 100 and 50 give one row with base 150.
                var tabTaxe1 = mygridprod.Where(x => x.taxe1 > 0)
                  .GroupBy(v => v.taxe1)
                     .Select(g => new
                     {
                         basetaxe1 = g.Sum(v => v.totalhtnet),
                         tauxtaxe1 = g.Key,
                         valeurtaxe1 = g.Sum(v => v.vtaxe1)
                     });
                decimal basetaxe1 = 0m, valeurtaxe1 = 0m, tauxtaxe1 = 0m;
                decimal basetaxe2 = 0m, valeurtaxe2 = 0m, tauxtaxe2 = 0m;
                decimal basetva, tauxtva, valeurtva;
                int n = 0;
                foreach (var x in tabTaxe1)
                {
                    n = n + 1;
                    basetaxe1 = x.basetaxe1;
                    tauxtaxe1 = x.tauxtaxe1;
                    valeurtaxe1 = x.valeurtaxe1;
                    vtaxe1 = vtaxe1 + valeurtaxe1;
                    MyTaxe.Add(new MySousTaxe() { libelle = "DC", base_taxe = basetaxe1, taux = tauxtaxe1, taxe = valeurtaxe1, priorite = n });
                }
                // Fodec rows group the lines with a positive taxe2 in the same way, but the summed
                // totalhtnet is only a first value for the base and is replaced just below.
                var tabTaxe2 = mygridprod.Where(x => x.taxe2 > 0)
                 .GroupBy(v => v.taxe2)
                    .Select(g => new
                    {
                        basetaxe2 = g.Sum(v => v.totalhtnet),
                        tauxtaxe2 = g.Key,
                        valeurtaxe2 = g.Sum(v => v.vtaxe2)
                    });
                foreach (var x in tabTaxe2)
                {
                    n = n + 1;
                    basetaxe2 = x.basetaxe2;
                    tauxtaxe2 = x.tauxtaxe2;
                    valeurtaxe2 = x.valeurtaxe2;
                    // Fodec base is rebuilt from this group's own amount: num = Fodec amount * 100
                    // / rate. Example: amounts 1.5 then 0.5 at rate 1 give bases 150 then 50. A
                    // rate of zero never reaches here because the filter keeps only taxe2 > 0.
                    var num = valeurtaxe2 * 100 / tauxtaxe2;
                    if (num != basetaxe2)
                    {
                        basetaxe2 = num;
                    }
                    MyTaxe.Add(new MySousTaxe() { libelle = "Fodec", base_taxe = basetaxe2, taux = tauxtaxe2, taxe = valeurtaxe2, priorite = n });
                }                var tabTax3 = mygridprod.GroupBy(k => k.tva)
                   .Select(m => new
                   {
                       basetva = m.Sum(j => j.totalttcnet) - m.Sum(j => j.vtva),
                       tauxtva = m.Key,
                       valeurtva = m.Sum(j => j.vtva)
                   }).ToList();
                // TVA rows group every detail line by tva, including rate 0, because no filter is
                // applied here. The base is the summed totalttcnet less the summed vtva: a line
                // with totalttcnet 119 and vtva 19 at rate 19 gives base 100 and amount 19.
                foreach (var x in tabTax3)
                {
                    basetva = x.basetva;
                    n = n + 1;
                    tauxtva = x.tauxtva;
                    valeurtva = x.valeurtva;
                    MyTaxe.Add(new MySousTaxe() { libelle = "TVA", base_taxe = x.basetva, taux = x.tauxtva, taxe = x.valeurtva, priorite = n });
                } 
                var ad = new MyMasterObjectSource();

                // In collecte mode each header gets bases for the TVA rates 0, 7, 13 and 19 from
                // its own detail lines only. Lines at any other rate are counted in none of these
                // fields.
                if (collecte)
                {
                    foreach (var detail in prod)
                    {
                        // Each line's base adds its DC and Fodec rates to totalhtnet and is
                        // rounded to 3 decimals before summing. Example: totalhtnet 100 with taxe1
                        // 1 and taxe2 1 gives 102.000.
                        detail.baseht0 = mygridprod.Where(x => x.cavoirid == detail.cavoirid && x.tva == 0).Sum(x => Math.Round(x.totalhtnet * (1m + (x.taxe1 + x.taxe2) / 100), 3));
                        detail.tva0 = 0;
                        detail.baseht7 = mygridprod.Where(x => x.cavoirid == detail.cavoirid && x.tva == 7).Sum(x => Math.Round(x.totalhtnet * (1m + (x.taxe1 + x.taxe2) / 100), 3));
                        // The TVA amount is the rounded base sum times the rate and is not rounded
                        // again: a base of 102.000 at 7 gives 7.14000.
                        detail.tva7 = detail.baseht7 * 0.07m;
                        detail.baseht13 = mygridprod.Where(x => x.cavoirid == detail.cavoirid && x.tva == 13).Sum(x => Math.Round(x.totalhtnet * (1m + (x.taxe1 + x.taxe2) / 100), 3));
                        detail.tva13 = detail.baseht13 * 0.13m;
                        // The rate 19 fills baseht1 and tva1, going by the field names as they
                        // stand.
                        detail.baseht1 = mygridprod.Where(x => x.cavoirid == detail.cavoirid && x.tva == 19).Sum(x => Math.Round(x.totalhtnet * (1m + (x.taxe1 + x.taxe2) / 100), 3));
                        detail.tva1 = detail.baseht1 * 0.19m;
                    }
                }



                // The report reads the headers (including any collecte fields just set), the
                // summary rows and duau as paramstring, all from this one source object.
                ad.cavoirs = prod;
                ad.SousTaxe = MyTaxe;
                ad.paramstring = duau;

                if (collecte)
                {
                    ShowReport(ad, "Journalcavoircollecte");
                }
                else
                {
                    ShowReport(ad, "Journalcavoir");
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        //stockct
        public static void PrintMystockctliste(ObservableCollection<stock> prod,string duau,string typeid)
        {
            // Prints stock rows with a report chosen by typeid: "0" gives stockct, and "1" and "2"
            // give the same stocksansprix and stockpreparatoire reports that PrintMystockliste
            // uses. Any other typeid matches no branch, so no report is shown and no exception is
            // thrown.
            try
            {
                mycontext = new departmentContext();
                var ad = new MyMasterObjectSource();
                ad.stocks = prod;
                ad.paramstring = duau;
                if (typeid == "0")
                {
                    ShowReport(ad, "stockct");
                }
                else if (typeid == "1")
                {
                    ShowReport(ad, "stocksansprix");
                }
                else if (typeid=="2")
                {
                    ShowReport(ad, "stockpreparatoire");
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        //stock
        public static void PrintMystockliste(ObservableCollection<stock> prod, string duau,string typeid)
        {
            // Follows the pattern of PrintMystockctliste, but "0" maps to stock and an extra "3"
            // maps to stocktableau. typeid is compared as an exact string, so values such as "03"
            // or " 0" show nothing.
            try
            {
                mycontext = new departmentContext();
                var ad = new MyMasterObjectSource();
                ad.stocks = prod;
                ad.paramstring = duau;
                if (typeid=="0")
                {
                    ShowReport(ad, "stock");
                }
                else if(typeid=="1")
                {
                    ShowReport(ad, "stocksansprix");
                }
                else if (typeid == "2")
                {
                    ShowReport(ad, "stockpreparatoire");
                }
                else if (typeid == "3")
                {
                    ShowReport(ad, "stocktableau");
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        //stocktc
        public static void PrintMystocktcliste(ObservableCollection<stockstcview> prod, string duau, string typeid)
        {
            // Works on stockstcview rows and, unlike the neighbouring methods, leaves the shared
            // mycontext unchanged. Each of "0" to "4" selects a stocktc report. Testing "4" before
            // "3" has no effect, because the branches are exclusive exact matches.
            try
            {
                var ad = new MyMasterObjectSource();
                ad.stockstcviews = prod;
                ad.paramstring = duau;
                if (typeid == "0")
                {
                    ShowReport(ad, "stocktc");
                }
                else if (typeid == "1")
                {
                    ShowReport(ad, "stocktcsansprix");
                }
                else if (typeid == "2")
                {
                    ShowReport(ad, "stocktcpreparatoire");
                }
               
                else if (typeid == "4")
                {
                    ShowReport(ad, "stocktcsansprixgroupe");
                }
                else if (typeid == "3")
                {
                    // This branch queries stocksviews through whatever context mycontext already
                    // holds, so it needs that field to have been set by an earlier call.
                    var dd = mycontext.stocksviews.AsNoTracking().ToList();
                    var dy = prod.GroupBy(v => new { v.produitid, v.siteid }).ToList();                    
                    ShowReport(ad, "stocktctableau");
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        //stockfrs
        public static void PrintMystockfrsliste(ObservableCollection<stock> prod,string duau, string typeid)
        {
            // Offers the same three typeid choices as PrintMystockctliste, using stockfrs report
            // names and the stocks property of the source.
            try
            {
                mycontext = new departmentContext();
                var ad = new MyMasterObjectSource();
                ad.stocks = prod;
                ad.paramstring = duau;
                if (typeid == "0")
                {
                    ShowReport(ad, "stockfrs");
                }
                else if (typeid == "1")
                {
                    ShowReport(ad, "stockfrssansprix");
                }
                else if (typeid == "2")
                {
                    ShowReport(ad, "stockfrspreparatoire");
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        //stockclt
        public static void PrintMystockcltliste(ObservableCollection<produitclt> prod, string duau, string typeid)
        {
            // Only typeid "0" and "2" print here. "1" has no branch and shows nothing, which
            // differs from the other stock lists.
            try
            {
                mycontext = new departmentContext();
                var ad = new MyMasterObjectSource();
                ad.produitclts = prod;
                ad.paramstring = duau;
                if (typeid == "0")
                {
                    ShowReport(ad, "stockclt");
                }
                else if (typeid == "2")
                {
                    ShowReport(ad, "stockcltpreparatoire");
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        //clt
        public static void PrintMyentreecltliste(ObservableCollection<entreeclt> prod, string duau)
        {
            // Lists without a typeid go straight to one fixed report. The methods below follow
            // this same shape, each with its own collection property and report name.
            try
            {
                mycontext = new departmentContext();
                var ad = new MyMasterObjectSource();
                ad.entreeclts = prod;
                ad.paramstring = duau;
                ShowReport(ad, "entreeclt");
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        public static void PrintMysortieprodliste(ObservableCollection<sortieprod> prod, string duau)
        {
            try
            {
                mycontext = new departmentContext();
                var ad = new MyMasterObjectSource();
                ad.sortieprods = prod;
                ad.paramstring = duau;
                ShowReport(ad, "sortieprod");
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        public static void PrintMyretourprodliste(ObservableCollection<retourprod> prod, string duau)
        {
            try
            {
                mycontext = new departmentContext();
                var ad = new MyMasterObjectSource();
                ad.retourprods = prod;
                ad.paramstring = duau;
                ShowReport(ad, "retourprod");
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        public static void PrintMyreclamationcltliste(ObservableCollection<reclamationclt> prod, string duau)
        {
            try
            {
                mycontext = new departmentContext();
                var ad = new MyMasterObjectSource();
                ad.reclamationclts = prod;
                ad.paramstring = duau;
                ShowReport(ad, "reclamationcltliste");
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        public static void PrintMysortiecltliste(ObservableCollection<sortieclt> prod, string duau)
        {
            try
            {
                mycontext = new departmentContext();
                var ad = new MyMasterObjectSource();
                ad.sortieclts = prod;
                ad.paramstring = duau;
                ShowReport(ad, "sortiecltliste");
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        /// <summary>
        /// Takes the same sortieclt collection as PrintMysortiecltliste but prints the sortieclt
        /// report instead of sortiecltliste.
        /// </summary>
        public static void PrintMysortieclt(ObservableCollection<sortieclt> prod, string duau)
        {
            try
            {
                mycontext = new departmentContext();
                var ad = new MyMasterObjectSource();
                ad.sortieclts = prod;
                ad.paramstring = duau;
                ShowReport(ad, "sortieclt");
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        public static void PrintMyfbrliste(ObservableCollection<fbr> prod, string duau)
        {
            // Prints the fbr journal with the same DC, Fodec and TVA summary as the cavoir
            // journal, but with no collecte option and without creating a new context.
            try
            {
                // Detail lines are read through the existing mycontext with AsNoTracking, so that
                // context does not track the loaded detfbr rows. The field must already hold a
                // context when this runs.
                var myidsite = prod.Select(x => x.fbrid).Distinct();
                ObservableCollection<detfbr> mygridprod = new ObservableCollection<detfbr>(detfbr.GetProduitInfo(
        mycontext.detfbrs.AsNoTracking().Where(x => myidsite.Contains(x.fbrid))));
                ObservableCollection<MySousTaxe> MyTaxe = new ObservableCollection<MySousTaxe>();
                decimal vtaxe1 = 0m;
                var tabTaxe1 = mygridprod.Where(x => x.taxe1 > 0)
                  .GroupBy(v => v.taxe1)
                     .Select(g => new
                     {
                         basetaxe1 = g.Sum(v => v.totalhtnet),
                         tauxtaxe1 = g.Key,
                         valeurtaxe1 = g.Sum(v => v.vtaxe1)
                     });
                decimal basetaxe1 = 0m, valeurtaxe1 = 0m, tauxtaxe1 = 0m;
                decimal basetaxe2 = 0m, valeurtaxe2 = 0m, tauxtaxe2 = 0m;
                decimal basetva, tauxtva, valeurtva;
                int n = 0;
                // DC rows skip zero taxe1 rates and take their priorite numbers first, so the
                // Fodec and TVA rows follow in the same numbering sequence as in the cavoir
                // journal.
                foreach (var x in tabTaxe1)
                {
                    n = n + 1;
                    basetaxe1 = x.basetaxe1;
                    tauxtaxe1 = x.tauxtaxe1;
                    valeurtaxe1 = x.valeurtaxe1;
                    vtaxe1 = vtaxe1 + valeurtaxe1;
                    MyTaxe.Add(new MySousTaxe() { libelle = "DC", base_taxe = basetaxe1, taux = tauxtaxe1, taxe = valeurtaxe1, priorite = n });
                }
                var tabTaxe2 = mygridprod.Where(x => x.taxe2 > 0)
                 .GroupBy(v => v.taxe2)
                    .Select(g => new
                    {
                        basetaxe2 = g.Sum(v => v.totalhtnet),
                        tauxtaxe2 = g.Key,
                        valeurtaxe2 = g.Sum(v => v.vtaxe2)
                    });
                foreach (var x in tabTaxe2)
                {
                    n = n + 1;
                    basetaxe2 = x.basetaxe2;
                    tauxtaxe2 = x.tauxtaxe2;
                    valeurtaxe2 = x.valeurtaxe2;
                    // Same as the credit-note journal: the Fodec base is this group's Fodec
                    // amount scaled back by its rate, amount * 100 / rate.
                    var num = valeurtaxe2 * 100 / tauxtaxe2;
                    if (num != basetaxe2)
                    {
                        basetaxe2 = num;
                    }
                    MyTaxe.Add(new MySousTaxe() { libelle = "Fodec", base_taxe = basetaxe2, taux = tauxtaxe2, taxe = valeurtaxe2, priorite = n });
                }
                // TVA rows again cover every rate, including 0, with the base equal to the summed
                // totalttcnet less the summed vtva.
                var tabTax3 = mygridprod.GroupBy(k => k.tva)
                   .Select(m => new
                   {
                       basetva = m.Sum(j => j.totalttcnet) - m.Sum(j => j.vtva),
                       tauxtva = m.Key,
                       valeurtva = m.Sum(j => j.vtva)
                   }).ToList();
                foreach (var x in tabTax3)
                {
                    basetva = x.basetva;
                    n = n + 1;
                    tauxtva = x.tauxtva;
                    valeurtva = x.valeurtva;
                    MyTaxe.Add(new MySousTaxe() { libelle = "TVA", base_taxe = x.basetva, taux = x.tauxtva, taxe = x.valeurtva, priorite = n });
                } 
                // Unlike the cavoir journal, no header fields are changed before printing; only
                // fbrs, the summary rows and duau are passed to Journalfbr.
                var ad = new MyMasterObjectSource();
                ad.fbrs = prod;
                ad.SousTaxe = MyTaxe;
                ad.paramstring = duau;
                ShowReport(ad, "Journalfbr");
            }
            catch (Exception ex)
            {
                throw;
            }
        }
    }
}
