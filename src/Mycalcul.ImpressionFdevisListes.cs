/*
 * Builds the data behind several printed reports: a payment's withholding slip, a quote with its
 * tax breakdown, expense and supply lists, and a credit-note journal. Each method loads what it
 * needs through the shared mycontext, fills one MyMasterObjectSource with collections, and passes
 * it to ShowReport together with a report name. The quote and credit-note methods share a pattern:
 * they group line items by tax rate into MySousTaxe rows, numbered by one running priority
 * counter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using Microsoft.EntityFrameworkCore;
using Galvalia.Model;
using Syncfusion.UI.Xaml.Grid;
using System.Web;
using System.Windows;
using Microsoft.Web.WebView2.Wpf;
using System.Reflection.Metadata.Ecma335;
using Syncfusion.XlsIO;
using FastReport;
namespace Galvalia
{
    public static partial class mycalcul
    {

        /// <summary>
        /// Prints the withholding report for one payment. If no fretenue is linked to the payment,
        /// the report still runs with only the payment in it. Errors are shown in a message box
        /// here and are not passed on to the caller.
        /// </summary>
        public static void PrintMyFretenue(freglement fact)
        {
            try
            {
              
                MyMasterObjectSource mymemory = new MyMasterObjectSource();

                mymemory.freglements = new ObservableCollection<freglement>() { fact };
                fretenue myrett = mycontext.fretenues.AsNoTracking().Where(x => x.freglementid == fact.freglementid).FirstOrDefault();
                if (myrett != null)
                {
                    // Only fretenue rows fetched by id reach this point, so the detail lines are
                    // loaded untracked, and the totals set below change only this in-memory copy.
                    List<detfretenue> detfretenues = detfretenue.GetInfo(mycontext.detfretenues.AsNoTracking().Where(x => x.fretenueid == myrett.fretenueid)).ToList();
                    mymemory.detfretenues = new ObservableCollection<detfretenue>(detfretenues);
                    // Stamp duty counts positive for invoice lines and negative for credit-note
                    // lines. For example, two invoices at 1.000 and one credit note at 1.000 give
                    // a total of 1.000.
                    decimal totaltimbre = detfretenues.Where(x=>x.ffactureid!=null).Sum(x => x.ffacture.droittimbre);
                    totaltimbre -= detfretenues.Where(x => x.favoirid != null).Sum(x => x.favoir.droittimbre);
                    myrett.totaltimbre = totaltimbre;
                    // Net is gross minus the withheld amount, and the stamp total is then added.
                    // For example, gross 1000, withheld 15 and stamp 1 give net 985 and 986 to
                    // pay.
                    myrett.montantnet = myrett.montantbrut - myrett.montant;
                    myrett.montantapayer = myrett.montantnet + myrett.totaltimbre;
                    mymemory.fretenues = new ObservableCollection<fretenue>() { myrett };
                }
                ShowReport(mymemory, "freglement_retenue2");

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }



        }
        /// <summary>
        /// Prints one quote under the report name mylibelle. The header comes from
        /// GetfdevisInfoToPrint, the lines come from detfdevis.GetProduitInfo, and the DC, Fodec
        /// and TVA breakdowns are rebuilt here from those lines.
        /// </summary>
        public static void PrintMyfdevis(fdevis devis, string mylibelle)
        {
            try
            {
                fdevis anyfracture = GetfdevisInfoToPrint(devis);

                ObservableCollection<detfdevis> aa = new ObservableCollection<detfdevis>(detfdevis.GetProduitInfo(mycontext.detfdeviss).Where(x => x.fdevisid == devis.fdevisid));

                var mmessous = new ObservableCollection<MySousTaxe>();
                decimal sum1 = 0;
                sum1 = 0;
                // One DC row per distinct positive rate. The base is the summed net HT of the
                // lines at that rate, and the tax is their summed vtaxe1.
                var SousTaxe1 = aa.Where(x => x.taxe1 > 0).GroupBy(v => v.taxe1).Select(g => (basetaxe1 : g.Sum(v => v.totalhtnet), tauxtaxe1 : g.Key, valeurtaxe1 : g.Sum(v => v.vtaxe1)));
                decimal basetaxe1 = 0, tauxtaxe1 = 0, valeurtaxe1 = 0;
                // priorite1 carries on through the DC, then Fodec, then TVA loops, so the report
                // lists every DC group first, then Fodec, then TVA.
                int priorite1 = 0;

                foreach (var v in SousTaxe1)
                {
                    priorite1 += 1;
                    basetaxe1 = v.basetaxe1;
                    tauxtaxe1 = v.tauxtaxe1;
                    valeurtaxe1 = v.valeurtaxe1;
                    sum1 += valeurtaxe1;
                    mmessous.Add(new MySousTaxe() { libelle = "DC", base_taxe = basetaxe1, taux = tauxtaxe1, taxe = valeurtaxe1, priorite = priorite1 });
                }

                decimal sum2 = 0;
                var SousTaxe2 = aa.Where(x => x.taxe2 > 0).GroupBy(v => v.taxe2).Select(g => (basetaxe2 : g.Sum(v => v.totalhtnet), tauxtaxe2 : g.Key, valeurtaxe2 : g.Sum(v => v.vtaxe2)));
                decimal basetaxe2 = 0, tauxtaxe2 = 0, valeurtaxe2 = 0;
                foreach (var v in SousTaxe2)
                {
                    priorite1 += 1;
                    basetaxe2 = v.basetaxe2;
                    tauxtaxe2 = v.tauxtaxe2;
                    valeurtaxe2 = v.valeurtaxe2;
                    sum2 += valeurtaxe2;
                    // Fodec base is recomputed from this group's own tax: valeurtaxe2 * 100 /
                    // rate. With a group at 1% and tax 2.500 the base is 250.000. A zero rate
                    // cannot reach here because of the taxe2 > 0 filter.
                    decimal basetaxe22 = valeurtaxe2 * 100 / tauxtaxe2;
                    if (basetaxe22 != basetaxe2)
                    {
                        basetaxe2 = basetaxe22;
                    }
                    mmessous.Add(new MySousTaxe() { libelle = "Fodec", base_taxe = basetaxe2, taux = tauxtaxe2, taxe = valeurtaxe2, priorite = priorite1 });
                }




                decimal basetva = 0, tauxtva = 0, valeurtva = 0;
                // TVA is grouped over every line, rate 0 included, and the base is net TTC minus
                // VAT. For example, lines at 19% with TTC 119 and VAT 19 give a base of 100.
                var SousTaxe3 = aa.GroupBy(k => k.tva).Select(m => (basetva : m.Sum(j => j.totalttcnet) - m.Sum(j => j.vtva), tauxtva : m.Key, valeurtva : m.Sum(j => j.vtva))).ToList();
                foreach (var v in SousTaxe3)
                {
                    priorite1 += 1;
                    basetva = v.basetva;
                    tauxtva = v.tauxtva;
                    valeurtva = v.valeurtva;
                    mmessous.Add(new MySousTaxe() { libelle = "TVA", base_taxe = basetva, taux = tauxtva, taxe = valeurtva, priorite = priorite1 });
                }

                var SousTotal = new ObservableCollection<MySousTotal>();
                // Subtotal rows have fixed priorities from 0 to 6, which sets their order
                // whichever optional rows are left out.
                SousTotal.Add(new MySousTotal() { libelle = "Total HT", montant = anyfracture.totalbrutht, priorite = 0 });
                if (anyfracture.remise > 0)
                {
                    SousTotal.Add(new MySousTotal() { libelle = "Remise", montant = anyfracture.vremise, priorite = 1 });
                }
                // tauxtaxe1 still holds the rate of the last DC group, or 0 if there was none. So
                // "Total DC" appears only when at least one line had a positive DC rate. The same
                // holds for Fodec below.
                if (tauxtaxe1 > 0)
                {
                    SousTotal.Add(new MySousTotal() { libelle = "Total DC", montant = sum1, priorite = 2 });
                }
                if (tauxtaxe2 > 0)
                {
                    SousTotal.Add(new MySousTotal() { libelle = "Total Fodec", montant = sum2, priorite = 3 });
                }
                SousTotal.Add(new MySousTotal() { libelle = "Total TVA", montant = anyfracture.totaltva, priorite = 4 });
                if (anyfracture.droittimbre > 0)
                {
                    SousTotal.Add(new MySousTotal() { libelle = "Timbre", montant = anyfracture.droittimbre, priorite = 5 });
                }
                SousTotal.Add(new MySousTotal() { libelle = "Net à Payer", montant = anyfracture.totalttc, priorite = 6 });




                ObservableCollection<fdevis> mlist = new ObservableCollection<fdevis>();
                mlist.Add(anyfracture);
                // The net amount is rounded to 3 decimals before it is written out in words.
                ShowReport(new MyMasterObjectSource { fdeviss = mlist, detfdevis = aa, SousTotal = SousTotal, SousTaxe = mmessous, mysociete = mydbinit.mysociete, Totalenlettre = ConvertisseurNombreEnLettre.NumberConverted(decimal.Round(anyfracture.totalttc, 3)) }, mylibelle);

            }
            catch (Exception EX)
            {
                throw;
            }
        }
        /// <summary>
        /// Passes an expense list that the caller has already loaded, plus its period text,
        /// straight to the "depenseliste" report.
        /// </summary>
        public static void PrintMydepenseliste(ObservableCollection<depense> prod,string duau)
        {
            try
            {

             
                ShowReport(new MyMasterObjectSource { depenses = prod,paramstring=duau }, "depenseliste");


            }
            catch (Exception EX)
            {
                throw;
            }
        }

        /// <summary>
        /// Passes an already loaded supply list, plus its period text, to the "alimentationliste"
        /// report.
        /// </summary>
        public static void PrintMyalimentationliste(ObservableCollection<alimentation> prod, string duau)
        {
            try
            {


                ShowReport(new MyMasterObjectSource { alimentations = prod, paramstring = duau }, "alimentationliste");


            }
            catch (Exception EX)
            {
                throw;
            }
        }

        /// <summary>
        /// Prints a journal of credit notes. When collecte is true, it also fills per-VAT-rate
        /// bases on each credit note and uses the collected-tax layout.
        /// </summary>
        public static void PrintMyfavoirliste(ObservableCollection<favoir> prod,string duau,bool collecte=false)
        {
            try
            {
                var favoirids = prod.Select(x => x.favoirid).Distinct();
                // The lines of every listed credit note are loaded in one query. The breakdowns
                // below are therefore combined across all of them, not kept per credit note.
                ObservableCollection<detfavoir> aa = new ObservableCollection<detfavoir>(detfavoir.GetProduitInfo(mycontext.detfavoirs.AsNoTracking().Where(x => favoirids.Contains(x.favoirid))));

                var mmessous = new ObservableCollection<MySousTaxe>();
                var SousTaxe1 = aa.Where(x => x.taxe1 > 0).GroupBy(v => v.taxe1).Select(g => (basetaxe1 : g.Sum(v => v.totalhtnet), tauxtaxe1 : g.Key, valeurtaxe1 : g.Sum(v => v.vtaxe1)));
                decimal basetaxe1 = 0, tauxtaxe1 = 0, valeurtaxe1 = 0;
                int priorite1 = 0;

                foreach (var v in SousTaxe1)
                {
                    priorite1 += 1;
                    basetaxe1 = v.basetaxe1;
                    tauxtaxe1 = v.tauxtaxe1;
                    valeurtaxe1 = v.valeurtaxe1;
                    mmessous.Add(new MySousTaxe() { libelle = "DC", base_taxe = basetaxe1, taux = tauxtaxe1, taxe = valeurtaxe1, priorite = priorite1 });
                }

                var SousTaxe2 = aa.Where(x => x.taxe2 > 0).GroupBy(v => v.taxe2).Select(g => (basetaxe2 : g.Sum(v => v.totalhtnet), tauxtaxe2 : g.Key, valeurtaxe2 : g.Sum(v => v.vtaxe2)));
                decimal basetaxe2 = 0, tauxtaxe2 = 0, valeurtaxe2 = 0;
                foreach (var v in SousTaxe2)
                {
                    priorite1 += 1;
                    basetaxe2 = v.basetaxe2;
                    tauxtaxe2 = v.tauxtaxe2;
                    valeurtaxe2 = v.valeurtaxe2;
                    // Same derivation as in the quote path: base = this group's Fodec tax * 100 /
                    // rate.
                    decimal basetaxe22 = valeurtaxe2 * 100 / tauxtaxe2;
                    if (basetaxe22 != basetaxe2)
                    {
                        basetaxe2 = basetaxe22;
                    }
                    mmessous.Add(new MySousTaxe() { libelle = "Fodec", base_taxe = basetaxe2, taux = tauxtaxe2, taxe = valeurtaxe2, priorite = priorite1 });
                }
                decimal basetva = 0, tauxtva = 0, valeurtva = 0;
                var SousTaxe3 = aa.GroupBy(k => k.tva).Select(m => (basetva : m.Sum(j => j.totalttcnet) - m.Sum(j => j.vtva), tauxtva : m.Key, valeurtva : m.Sum(j => j.vtva))).ToList();
                foreach (var v in SousTaxe3)
                {
                    priorite1 += 1;
                    basetva = v.basetva;
                    tauxtva = v.tauxtva;
                    valeurtva = v.valeurtva;
                    mmessous.Add(new MySousTaxe() { libelle = "TVA", base_taxe = basetva, taux = tauxtva, taxe = valeurtva, priorite = priorite1 });
                }
                var mymaster = new MyMasterObjectSource();
                if (collecte)
                {
                    // This changes the caller's favoir objects in place. Each one gets its own
                    // bases, taken only from its own lines.
                    foreach (var z in prod)
                    {
                        // Each line's net HT is grossed up by its DC and Fodec rates, then rounded
                        // to 3 decimals. For example, 100 with 1% DC and 1% Fodec gives 102.000.
                        z.baseht0 =aa.Where(x => x.favoirid== z.favoirid && x.tva == 0).Sum(x => Math.Round(x.totalhtnet*(1+(x.taxe1+x.taxe2)/100),3));
                        // VAT for the 0% bucket is set to zero outright. The three buckets below
                        // take VAT as base times 7%, 13% and 19%.
                        z.tva0 = 0;
                        z.baseht7 = aa.Where(x => x.favoirid == z.favoirid&& x.tva == 7).Sum(x => Math.Round(x.totalhtnet*(1+(x.taxe1+x.taxe2)/100),3));
                        z.tva7 = z.baseht7 * 0.07m;
                        z.baseht13 = aa.Where(x => x.favoirid == z.favoirid&& x.tva == 13).Sum(x =>Math.Round(x.totalhtnet*(1+(x.taxe1+x.taxe2)/100),3));
                        z.tva13 = z.baseht13 * 0.13m;
                        
                        // The 19% bucket is stored in baseht1 and tva1. For example, a base of
                        // 102.000 gives tva1 = 19.38. Lines at any rate other than 0, 7, 13 or 19
                        // fall into no bucket.
                        z.baseht1 = aa.Where(x => x.favoirid == z.favoirid && x.tva == 19).Sum(x => Math.Round(x.totalhtnet * (1 + (x.taxe1 + x.taxe2) / 100), 3));
                        z.tva1 = z.baseht1 * 0.19m;


                    }
                }
                mymaster.favoirs = prod;
                mymaster.SousTaxe = mmessous;
                mymaster.paramstring = duau;

                // Both layouts receive the same master object. Only the report name depends on
                // collecte.
                if (collecte)
                {
                    ShowReport(mymaster, "Journalfavoircollecte");
                }
                else
                {
                    ShowReport(mymaster, "Journalfavoir");
                }
            }
            catch (Exception EX)
            {
                throw;
            }
        }

        

    }

}
