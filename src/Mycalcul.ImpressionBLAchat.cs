/*
 * Builds a FastReport print of one fbl record, its header and detail lines, reading them through
 * the shared mycontext and settings from mydbinit. The detail lines are loaded, optionally merged
 * per product and net price, and then summarised into tax rows (DC, Fodec, TVA) and subtotal rows
 * unless the print is without prices. Header, lines, taxes, subtotals and company data go into one
 * MyMasterObjectSource. That object is then either shown on its own through ShowReport or appended
 * to the shared MergedReport, so repeated multiple-mode calls add their pages to one report.
 */
using DevExpress.Data.Helpers;
using FastReport;
using FastReport.Preview;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Ports;
using System.Linq;

namespace Galvalia
{
    public static partial class mycalcul
    {
        /// <summary>
        /// is_sansprix drops every price element: no tax rows, no subtotals, no amount in words,
        /// and the fbl_sansprix template. ismultiple sends the output to MergedReport instead of
        /// ShowReport.
        /// </summary>
        static public FastReport.Report PrintMyfbl(Galvalia.Model.fbl bl,bool is_sansprix=false,bool ismultiple = false)
        {

            Report b = null;

            try
            {

                // x can be null when no row matches this id; in a priced print the total reads
                // further down then throw and end in the catch at the bottom.
                Galvalia.Model.fbl? x = Galvalia.Model.fbl.GetblInfo(mycontext.fbls.AsNoTracking().Where(x => x.fblid == bl.fblid)).FirstOrDefault();

                // These lines, sorted by ordre, feed both branches below.
                ObservableCollection<Model.detfbl> prz = new ObservableCollection<Model.detfbl>(Model.detfbl.GetProduitInfo(mycontext.detfbls.Where(x => x.fblid == bl.fblid)).OrderBy(x=>x.ordre));

                ObservableCollection<Galvalia.Model.detfbl> mydet = new ObservableCollection<Galvalia.Model.detfbl>();
                // With mydbinit.Istaillecouleur set, lines are merged into one row per product and
                // net unit price. Quantities and amounts are summed, while rates, unit prices and
                // remise come from the group's first line. For example, three lines of one product
                // at ttcnet 12 with qte 2, 1 and 4 become one row with qte 7. Each merged row
                // keeps, in dtcts, the group's original lines that have a produit2id, ordered by
                // produit2.ordree.
                if (mydbinit.Istaillecouleur)
                {
                    mydet = new ObservableCollection<Model.detfbl>(prz.GroupBy(v => new { v.produitid, v.ttcnet }).Select(x => new Model.detfbl()
                    {
                        produitid = x.Key.produitid,
                        produit = x.Select(j => j.produit).FirstOrDefault(),
                        qte = x.Sum(j => j.qte),
                        totalht = x.Sum(j => j.totalht),
                        totalhtnet = x.Sum(j => j.totalhtnet),
                        tva = x.Select(j => j.tva).FirstOrDefault(),
                        ht = x.Select(j => j.ht).FirstOrDefault(),
                        ttc = x.Select(j => j.ttc).FirstOrDefault(),
                        ttcnet = x.Select(j => j.ttcnet).FirstOrDefault(),
                        taxe1 = x.Select(j => j.taxe1).FirstOrDefault(),
                        taxe2 = x.Select(j => j.taxe2).FirstOrDefault(),

                        remise = x.Select(j => j.remise).FirstOrDefault(),
                        vtva = x.Sum(j => j.vtva),
                        vtaxe1 = x.Sum(j => j.vtaxe1),
                        vtaxe2 = x.Sum(j => j.vtaxe2),
                        vtaxe3 = x.Sum(j => j.vtaxe3),
                        vtaxe4 = x.Sum(j => j.vtaxe4),
                        totalttc = x.Sum(j => j.totalttc),
                        totalttcnet = x.Sum(j => j.totalttcnet),
                        dtcts = new ObservableCollection<Model.detfbl>(prz.Where(vv => vv.produitid == x.Key.produitid && vv.ttcnet==x.Key.ttcnet && vv.produit2id!=null).OrderBy(cc => cc.produit2.ordree))
                    }));
                }
                else
                {
                    // Without that setting the sorted lines are printed one by one.
                    mydet = prz;
                }

                // tota and totalf_taxe accumulate the DC and Fodec amounts. tauxd_taxe and
                // tauxf_taxe end up holding the last group's rate and are later used only to test
                // whether any group existed.
                Decimal tota = 0;
                Decimal bd_taxe = 0;
                Decimal tauxd_taxe = 0;
                Decimal valeurd_taxe = 0;
                Decimal bf_taxe = 0;
                Decimal tauxf_taxe = 0;
                Decimal valeurf_taxe = 0;
                Decimal totalf_taxe = 0;
                Decimal b_tva = 0;
                Decimal taux_tva = 0;
                Decimal valeur_tva = 0;
                // Stays true only for a print without prices, where it also skips the amount in
                // words.
                bool is_totalvh = true;
 

                ObservableCollection<Model.MySousTaxe> mystax = new ObservableCollection<Model.MySousTaxe>();
                if (is_sansprix==false)
                {
                    is_totalvh = false;
                  
                    // One DC row per distinct taxe1 rate above zero. The base sums totalhtnet and
                    // the tax sums vtaxe1, so two lines at rate 1 with net HT 100 and 300 give a
                    // base of 400.
                    var taxesM = mydet.Where(x => x.taxe1 > 0).GroupBy(v => v.taxe1).Select(g => new { totalht = g.Sum(v => v.totalhtnet), Key = g.Key, totaltax = g.Sum(v => v.vtaxe1) });
                    // i runs across all three tax loops, so priorite keeps the DC, Fodec, TVA
                    // order.
                    var i = 0;
                    foreach (var item in taxesM)
                    {
                        i += 1;

                        bd_taxe = item.totalht;
                        tauxd_taxe = item.Key;
                        valeurd_taxe = item.totaltax;
                        tota += valeurd_taxe;

                        mystax.Add(new Model.MySousTaxe()
                        {
                            libelle = "DC",
                            base_taxe = bd_taxe,
                            taux = tauxd_taxe,
                            taxe = valeurd_taxe,
                            priorite = i
                        });

                    }
                    // Same grouping for Fodec, keyed on taxe2 and summing vtaxe2.
                    var taxesM2 = mydet.Where(x => x.taxe2 > 0).GroupBy(v => v.taxe2).Select(g => new { totalht = g.Sum(v => v.totalhtnet), Key = g.Key, totaltax = g.Sum(v => v.vtaxe2) });

                    foreach (var item in taxesM2)
                    {
                        i += 1;
                        bf_taxe = item.totalht;
                        tauxf_taxe = item.Key;
                        valeurf_taxe = item.totaltax;
                        totalf_taxe += valeurf_taxe;

                        // The printed Fodec base is rebuilt from the group's Fodec and rate,
                        // rather than taken from the summed line bases. For example, a Fodec of
                        // 10 at rate 1 gives a base of 10 * 100 / 1 = 1000. The rate is never
                        // zero here because the grouping keeps only taxe2 > 0.
                        Decimal totalvh = (valeurf_taxe * 100) / tauxf_taxe;

                        if (totalvh != bf_taxe)
                        {
                            bf_taxe = totalvh;


                        }
                        mystax.Add(new Model.MySousTaxe()
                        {
                            libelle = "Fodec",
                            base_taxe = bf_taxe,
                            taux = tauxf_taxe,
                            taxe = valeurf_taxe,
                            priorite = i
                        });
                    }

                    // Every TVA rate gets a row, zero included. The base is net TTC minus TVA, so
                    // lines totalling 119 TTC with 19 of TVA give a base of 100.
                    var taxesM3 = mydet.GroupBy(k => k.tva).Select(m => new { totalttc = m.Sum(j => j.totalttcnet) - m.Sum(j => j.vtva), Key = m.Key, totaltx = m.Sum(j => j.vtva) }).ToList();

                    foreach (var item in taxesM3)
                    {
                        i += 1;
                        b_tva = item.totalttc;
                        taux_tva = item.Key;
                        valeur_tva = item.totaltx;


                        mystax.Add(new Model.MySousTaxe()
                        {
                            libelle = "TVA",
                            base_taxe = b_tva,
                            taux = taux_tva,
                            taxe = valeur_tva,
                            priorite = i
                        });
                    }

                }



                ObservableCollection<Galvalia.Model.MySousTotal> myst = new ObservableCollection<Galvalia.Model.MySousTotal>();

                if (is_sansprix==false)
                {
                    // Priorities run 0 to 4 and then 6 for the net amount.
                    if (is_totalvh==false) {
                        myst.Add(new Galvalia.Model.MySousTotal()
                        {
                            libelle = "Total HT",
                            montant = x.totalbrutht,
                            priorite = 0
                        });
                        // The discount row appears only when the header's remise rate is positive,
                        // and it prints the amount vremise.
                        if (x.remise > 0)
                        {
                            myst.Add(new Galvalia.Model.MySousTotal()
                            {
                                libelle = "Remise",
                                montant = x.vremise,
                                priorite = 1
                            });
                        }
                        // A zero here means no DC group was found, so the DC total row is left
                        // out; the same holds for Fodec below.
                        if (tauxd_taxe > 0)
                        {
                            myst.Add(new Galvalia.Model.MySousTotal()
                            {
                                libelle = "Total DC",
                                montant = tota,
                                priorite = 2
                            });
                        }



                        if (tauxf_taxe > 0)
                        {
                            myst.Add(new Galvalia.Model.MySousTotal()
                            {
                                libelle = "Total Fodec",
                                montant = totalf_taxe,
                                priorite = 3
                            });
                        }


                        // TVA and net amount come from the header totals, not from the line sums
                        // above.
                        myst.Add(new Galvalia.Model.MySousTotal()
                        {
                            libelle = "Total TVA",
                            montant = x.totaltva,
                            priorite = 4
                        });

                        myst.Add(new Galvalia.Model.MySousTotal()
                        {
                            libelle = "Net à Payer",
                            montant = x.totalttc,
                            priorite = 6
                        });
                    }
                    else {
                        myst.Add(new Galvalia.Model.MySousTotal()
                        {
                            libelle = "Total Qte",
                            montant = x.totalqte,
                            priorite = 0
                        });

                        myst.Add(new Galvalia.Model.MySousTotal()
                        {
                            libelle = "Net à Payer",
                            montant = x.totalttc,
                            priorite = 1
                        });
                    }

                }

                // The header goes in as a one-item collection so the template can bind it like a
                // list.
                ObservableCollection<Model.fbl> myhd = new ObservableCollection<Model.fbl>();
                myhd.Add(x);

                var mymasterobjectsource = new Model.MyMasterObjectSource();
                mymasterobjectsource.fbls = myhd;
                mymasterobjectsource.detfbls = mydet;
                mymasterobjectsource.SousTotal = myst;
                mymasterobjectsource.SousTaxe = mystax;
                mymasterobjectsource.mysociete = mydbinit.mysociete;


                if (is_totalvh==false)
                {
                    // The total is rounded to three decimals before conversion to words, so
                    // 1234.5678 becomes 1234.568.
                    mymasterobjectsource.Totalenlettre = ConvertisseurNombreEnLettre.NumberConverted(Decimal.Round(x.totalttc, 3));
                }
                

                // myetatfbl takes precedence; otherwise the stored template named fbl_entete is
                // used. If neither exists, masterreport is null and the template load throws into
                // the catch.
                Model.masterreport masterreport = myetatfbl ?? mycontext.masterreports.AsNoTracking().FirstOrDefault(x => x.libelle == "fbl_entete");

                // A print without prices swaps in the "fbl_sansprix" template in place of the
                // header template, for a combined print too.
                if (is_sansprix == true)
                {
                    masterreport = mycontext.masterreports.AsNoTracking().FirstOrDefault(x => x.libelle == "fbl_sansprix");
                }

                if (ismultiple)
                {

                    if (ismultiple == true)
                    {
                        // The template's data source must be named MasterreportDB to bind to this
                        // one-item list.
                        var mylist2 = new List<Model.MyMasterObjectSource> { mymasterobjectsource };



                        MergedReport.RegisterData(mylist2, "MasterreportDB");



                        // The template text stored in texteformat is reloaded into the shared
                        // MergedReport on every call.
                        MergedReport.LoadFromString(masterreport.texteformat);

                        // The background watermark is added only when the template's arriereplan
                        // flag is set and mydbinit.modeprint is 0.
                        if (masterreport.arriereplan == true && mydbinit.modeprint ==0)
                        {
                            
                            // FindObject returns null when the template has no Page1, and the
                            // watermark assignment below then throws into the outer catch.
                            var pages = (FastReport.ReportPage)MergedReport.FindObject("Page1");

                            var watr = new FastReport.Watermark();
                            watr.Enabled = true;
                            var byteArray = mydbinit.mysociete.imageback;
                         
                            // Unreadable or missing image bytes are ignored here, leaving an
                            // enabled watermark without an image so the print still goes ahead.
                            try
                            {
                                var stream = new MemoryStream(byteArray);
                                watr.Image = System.Drawing.Image.FromStream(stream);
                            }
                            catch (Exception)
                            {


                            }



                            watr.ImageSize = WatermarkImageSize.Stretch;
                            pages.Watermark = watr;
                        }
                        // Prepare(true) appends these pages to those already prepared, which is
                        // how several notes stack into one merged report.
                        MergedReport.Prepare(true);


                    }
                 
                }
                else
                {
                    // A single print hands data and template to ShowReport.
                    ShowReport(mymasterobjectsource, masterreport);
                }



            }
            catch (Exception ex)
            {
                // Any failure ends here with only the exception message shown, and the method
                // still returns.
                System.Windows.MessageBox.Show(ex.Message);
            }
            // b is not assigned in this method, so the result is null; the output is reached
            // through MergedReport or ShowReport.
            return b;
        }




    }






}
