/*
 * Loads a favoir or cavoir record and its detail lines without change tracking, then builds tax
 * summary rows (DC, Fodec and TVA) and a fixed list of subtotal rows from them. It packs these
 * rows, the company record and the total in words into one MyMasterObjectSource. Each method then
 * picks a report template by name and either passes it to ShowReport or, for a favoir in batch
 * mode, loads it into the shared MergedReport and appends prepared pages. One counter numbers the
 * tax rows in order across all three groups, while subtotal rows carry fixed priorities. Any
 * exception is caught and shown in a message box rather than thrown to the caller.
 */
using FastReport;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;

namespace Galvalia
{
    public static partial class mycalcul
    {
        /// <summary>
        /// Prints one favoir. With ismultiple, the template is loaded into MergedReport and its
        /// pages are added after those already prepared, so a batch caller calls this once per
        /// record. Otherwise ShowReport gets the data and the template object directly. sans_prix
        /// swaps in the no-price layout in either mode.
        /// </summary>
        public static Report PrintMyfavoir(favoir myfavoirp, bool sans_prix = false, bool ismultiple = false)
        {
            Report mysecondReport = null;
            try
            {
                // The record is reloaded by id rather than taken from the passed object. If no row
                // matches, favoir is null, the detail query below fails, and the outer catch shows
                // the message.
                favoir favoir = favoir.GetfactureInfo(mycontext.favoirs.AsNoTracking().Where(x => x.favoirid == myfavoirp.favoirid)).FirstOrDefault();
                ObservableCollection<detfavoir> detfavoirs = new ObservableCollection<detfavoir>(detfavoir.GetProduitInfo(mycontext.detfavoirs.AsNoTracking().Where(x => x.favoirid == favoir.favoirid)));
                // num2 and num9 sum the DC and Fodec tax over all groups. num3 and num6 keep only
                // the last group's rate and serve below to test whether any DC or Fodec group
                // existed.
                decimal num = 0, num2 = 0, num3 = 0, num4 = 0, num5 = 0, num6 = 0, num7 = 0, num9 = 0;
                ObservableCollection<MySousTaxe> observableCollection = new ObservableCollection<MySousTaxe>();
                // DC rows group lines with a positive taxe1 by that rate, summing net HT as the
                // base and vtaxe1 as the tax. Example: two lines at rate 1 with HT 500 and 300 and
                // tax 5 and 3 give one row with base 800 and tax 8.
                var source = from v in detfavoirs.Where((detfavoir x) => x.taxe1 > 0)
                             group v by v.taxe1 into g
                             select new
                             {
                                 basetaxe1 = g.Sum((detfavoir v) => v.totalhtnet),
                                 tauxtaxe1 = g.Key,
                                 valeurtaxe1 = g.Sum((detfavoir v) => v.vtaxe1)
                             };
                // num13 is not reset between the DC, Fodec and TVA loops, so rows are numbered in
                // that order without restarting. With two DC rates, one Fodec rate and two TVA
                // rates, the priorities are 1–2, 3 and 4–5.
                int num13 = 0;
                foreach (var n2 in source)
                {
                    num13++;
                    num = n2.basetaxe1;
                    num3 = n2.tauxtaxe1;
                    num4 = n2.valeurtaxe1;
                    num2 += num4;
                    observableCollection.Add(new MySousTaxe
                    {
                        libelle = "DC",
                        base_taxe = num,
                        taux = num3,
                        taxe = num4,
                        priorite = num13
                    });
                }

                // Fodec rows group by taxe2 the same way, but the base finally stored is rebuilt
                // from the tax below instead of the HT sum.
                var source2 = from v in detfavoirs.Where((detfavoir x) => x.taxe2 > 0)
                              group v by v.taxe2 into g
                              select new
                              {
                                  basetaxe2 = g.Sum((detfavoir v) => v.totalhtnet),
                                  tauxtaxe2 = g.Key,
                                  valeurtaxe2 = g.Sum((detfavoir v) => v.vtaxe2)
                              };
                foreach (var n2 in source2)
                {
                    num13++;
                    num5 = n2.basetaxe2;
                    num6 = n2.tauxtaxe2;
                    num7 = n2.valeurtaxe2;
                    num9 += num7;
                    // The Fodec base is recomputed from this group's own tax num7. Example:
                    // groups with tax 10 then 20 at rate 1 give bases 1000, then 2000. A zero
                    // rate is never reached here because the filter keeps taxe2 > 0.
                    decimal num10 = (num7 * 100) / num6;
                    if (num10 != num5)
                    {
                        num5 = num10;
                    }

                    observableCollection.Add(new MySousTaxe
                    {
                        libelle = "Fodec",
                        base_taxe = num5,
                        taux = num6,
                        taxe = num7,
                        priorite = num13
                    });
                }

                // TVA rows group every line, including those at a zero rate, and derive the base
                // as TTC minus TVA instead of from HT. Example: lines totalling TTC 119 with TVA
                // 19 at rate 19 give a base of 100.
                var value = from k in detfavoirs
                            group k by k.tva into m
                            select new
                            {
                                basetva = m.Sum((detfavoir j) => j.totalttcnet) - m.Sum((detfavoir j) => j.vtva),
                                tauxtva = m.Key,
                                valeurtva = m.Sum((detfavoir j) => j.vtva)
                            };
                foreach (var value2 in value)
                {
                    _ = value2.basetva;
                    num13++;
                    observableCollection.Add(new MySousTaxe
                    {
                        libelle = "TVA",
                        base_taxe = value2.basetva,
                        taux = value2.tauxtva,
                        taxe = value2.valeurtva,
                        priorite = num13
                    });
                }

                // Subtotal rows carry fixed priorities 0 to 6, so an omitted optional row leaves a
                // gap instead of renumbering the rest. Total HT, Total TVA and Net à Payer come
                // from header fields, not from the line sums above.
                ObservableCollection<MySousTotal> observableCollection2 = new ObservableCollection<MySousTotal>();
                observableCollection2.Add(new MySousTotal
                {
                    libelle = "Total HT",
                    montant = favoir.totalbrutht,
                    priorite = 0
                });
                // Remise appears only when a discount rate is set, and it shows the discount
                // amount vremise.
                if (favoir.remise > 0)
                {
                    observableCollection2.Add(new MySousTotal
                    {
                        libelle = "Remise",
                        montant = favoir.vremise,
                        priorite = 1
                    });
                }

                // num3 is nonzero only if the DC loop ran at least once, since every DC group has
                // a positive rate. The amount printed is the summed num2, not the last group's
                // tax.
                if (num3 > 0)
                {
                    observableCollection2.Add(new MySousTotal
                    {
                        libelle = "Total DC",
                        montant = num2,
                        priorite = 2
                    });
                }

                // num6 is nonzero only when at least one Fodec group exists. The amount is the tax
                // summed over all groups.
                if (num6 > 0)
                {
                    observableCollection2.Add(new MySousTotal
                    {
                        libelle = "Total Fodec",
                        montant = num9,
                        priorite = 3
                    });
                }

                observableCollection2.Add(new MySousTotal
                {
                    libelle = "Total TVA",
                    montant = favoir.totaltva,
                    priorite = 4
                });
                // The stamp duty row is shown only for a positive amount.
                if (favoir.droittimbre > 0)
                {
                    observableCollection2.Add(new MySousTotal
                    {
                        libelle = "Timbre",
                        montant = favoir.droittimbre,
                        priorite = 5
                    });
                }

                observableCollection2.Add(new MySousTotal
                {
                    libelle = "Net à Payer",
                    montant = favoir.totalttc,
                    priorite = 6
                });
                // The header is wrapped in a one-item collection so that it is supplied as a list,
                // like the detail lines beside it.
                ObservableCollection<favoir> myco = new ObservableCollection<favoir>();
                myco.Add(favoir);
                var myobjet = new MyMasterObjectSource();
                myobjet.favoirs = myco;
                myobjet.detfavoirs = detfavoirs;
                myobjet.SousTotal = observableCollection2;
                myobjet.SousTaxe = observableCollection;
                myobjet.mysociete = mydbinit.mysociete;
                // The amount in words uses the TTC total rounded to three decimals.
                myobjet.Totalenlettre = ConvertisseurNombreEnLettre.NumberConverted(Math.Round(favoir.totalttc, 3));
                // myetatfavoir takes precedence, and the database is queried for the favoir_entete
                // layout only when it is null.
                masterreport masterreport = myetatfavoir;
                if (masterreport == null)
                {
                    masterreport = mycontext.masterreports.AsNoTracking().Where(x => x.libelle == "favoir_entete").FirstOrDefault();
                }

                // A no-price print overrides the template chosen above, in batch mode too; the
                // no-price layout is always read by name.
                if (sans_prix)
                {
                    masterreport = mycontext.masterreports.AsNoTracking().Where(x => x.libelle == "favoir_sansprix").FirstOrDefault();
                }

                if (ismultiple)
                {
                    // MergedReport is shared across calls, so each batch call registers its own
                    // single MyMasterObjectSource and reloads the template text before preparing.
                    MergedReport.RegisterData(new List<MyMasterObjectSource> { myobjet }, "MasterreportDB");
                    MergedReport.LoadFromString(masterreport.texteformat);
                    // The company background image is applied only when the template's arriereplan
                    // is set and modeprint is 0.
                    if (masterreport.arriereplan && mydbinit.modeprint == 0)
                    {
                        ReportPage reportPage = (ReportPage)MergedReport.FindObject("Page1");
                        Watermark watermark = new Watermark();
                        watermark.Enabled = true;
                        byte[] imageback = mydbinit.mysociete.imageback;
                        // A null or unreadable imageback throws inside this try and is swallowed.
                        // The watermark then stays enabled without an image, and printing goes on.
                        try
                        {
                            MemoryStream stream = new MemoryStream(imageback);
                            watermark.Image = Image.FromStream(stream);
                        }
                        catch (Exception)
                        {
                        }
                        finally
                        {
                            imageback = null;
                        }

                        watermark.ImageSize = WatermarkImageSize.Stretch;
                        reportPage.Watermark = watermark;
                    }

                    // Prepare(true) appends this record's pages to those MergedReport already
                    // holds, so pages build up across batch calls.
                    MergedReport.Prepare(true);
                }
                else
                {
                    // For a single print, ShowReport receives the data source and the template
                    // record selected above.
                    ShowReport(myobjet, masterreport);
                }
            }
            catch (Exception ex2)
            {
                // Every failure above, from a missing record to a template that cannot be loaded,
                // ends here. The user sees the message, and the method still returns normally.
                MessageBox.Show(ex2.Message);
            }

            return mysecondReport;
        }

        /// <summary>
        /// Prints one cavoir through ShowReport by template name and passes ismultiple on to it.
        /// Unlike PrintMyfavoir, it has no preset template; it chooses the layout from sansprix and
        /// the note's currency.
        /// </summary>
        public static void PrintMycavoir(cavoir mycavoirp, bool ismultiple = false, bool sansprix = false)
        {
            try
            {
                // As for favoir, a missing record leaves cavoir null, and the detail query then
                // fails into the catch.
                cavoir cavoir = cavoir.GetfactureInfo(mycontext.cavoirs.AsNoTracking().Where(x => x.cavoirid == mycavoirp.cavoirid)).FirstOrDefault();
                ObservableCollection<detcavoir> detcavoirs = new ObservableCollection<detcavoir>(detcavoir.GetProduitInfo(mycontext.detcavoirs.AsNoTracking().Where(x => x.cavoirid == cavoir.cavoirid)));
                // These are the same accumulators as in PrintMyfavoir. flag marks a note in a
                // currency other than the home one.
                decimal num = 0, num2 = 0, num3 = 0, num4 = 0, num5 = 0, num6 = 0, num7 = 0, num9 = 0;
                bool flag = false;
                ObservableCollection<MySousTaxe> observableCollection = new ObservableCollection<MySousTaxe>();
                // DC rows group lines with a positive taxe1 by rate, summing net HT as the base
                // and vtaxe1 as the tax.
                var source = from v in detcavoirs.Where((detcavoir x) => x.taxe1 > 0)
                             group v by v.taxe1 into g
                             select new
                             {
                                 basetaxe1 = g.Sum((detcavoir v) => v.totalhtnet),
                                 tauxtaxe1 = g.Key,
                                 valeurtaxe1 = g.Sum((detcavoir v) => v.vtaxe1)
                             };
                // The shared counter numbers the DC, then Fodec, then TVA rows in one run.
                int num13 = 0;
                foreach (var n2 in source)
                {
                    num13++;
                    num = n2.basetaxe1;
                    num3 = n2.tauxtaxe1;
                    num4 = n2.valeurtaxe1;
                    num2 += num4;
                    observableCollection.Add(new MySousTaxe
                    {
                        libelle = "DC",
                        base_taxe = num,
                        taux = num3,
                        taxe = num4,
                        priorite = num13
                    });
                }

                // Fodec rows group lines with a positive taxe2 by rate. The stored base is
                // recomputed from the tax below.
                var source3 = from v in detcavoirs.Where((detcavoir x) => x.taxe2 > 0)
                              group v by v.taxe2 into g
                              select new
                              {
                                  basetaxe2 = g.Sum((detcavoir v) => v.totalhtnet),
                                  tauxtaxe2 = g.Key,
                                  valeurtaxe2 = g.Sum((detcavoir v) => v.vtaxe2)
                              };
                foreach (var n2 in source3)
                {
                    num13++;
                    num5 = n2.basetaxe2;
                    num6 = n2.tauxtaxe2;
                    num7 = n2.valeurtaxe2;
                    num9 += num7;
                    // Same base as in the supplier note, from this group's own tax num7.
                    // taxe2 > 0 keeps the division away from zero.
                    decimal num10 = (num7 * 100) / num6;
                    if (num10 != num5)
                    {
                        num5 = num10;
                    }

                    observableCollection.Add(new MySousTaxe
                    {
                        libelle = "Fodec",
                        base_taxe = num5,
                        taux = num6,
                        taxe = num7,
                        priorite = num13
                    });
                }

                // TVA rows cover all lines, and the base is TTC minus TVA. Example: TTC 238 with
                // TVA 38 gives a base of 200.
                var source2 = from k in detcavoirs
                              group k by k.tva into m
                              select new
                              {
                                  basetva = m.Sum((detcavoir j) => j.totalttcnet) - m.Sum((detcavoir j) => j.vtva),
                                  tauxtva = m.Key,
                                  valeurtva = m.Sum((detcavoir j) => j.vtva)
                              };
                foreach (var v3 in source2)
                {
                    _ = v3.basetva;
                    num13++;
                    observableCollection.Add(new MySousTaxe
                    {
                        libelle = "TVA",
                        base_taxe = v3.basetva,
                        taux = v3.tauxtva,
                        taxe = v3.valeurtva,
                        priorite = num13
                    });
                }

                // Subtotals use the same fixed priorities as for favoir, so optional rows leave
                // gaps when skipped.
                ObservableCollection<MySousTotal> observableCollection2 = new ObservableCollection<MySousTotal>();
                observableCollection2.Add(new MySousTotal
                {
                    libelle = "Total HT",
                    montant = cavoir.totalbrutht,
                    priorite = 0
                });
                if (cavoir.remise > 0)
                {
                    observableCollection2.Add(new MySousTotal
                    {
                        libelle = "Remise",
                        montant = cavoir.vremise,
                        priorite = 1
                    });
                }

                // The DC and Fodec totals appear only if their loops produced at least one row.
                if (num3 > 0)
                {
                    observableCollection2.Add(new MySousTotal
                    {
                        libelle = "Total DC",
                        montant = num2,
                        priorite = 2
                    });
                }

                if (num6 > 0)
                {
                    observableCollection2.Add(new MySousTotal
                    {
                        libelle = "Total Fodec",
                        montant = num9,
                        priorite = 3
                    });
                }

                observableCollection2.Add(new MySousTotal
                {
                    libelle = "Total TVA",
                    montant = cavoir.totaltva,
                    priorite = 4
                });
                if (cavoir.droittimbre > 0)
                {
                    observableCollection2.Add(new MySousTotal
                    {
                        libelle = "Timbre",
                        montant = cavoir.droittimbre,
                        priorite = 5
                    });
                }

                observableCollection2.Add(new MySousTotal
                {
                    libelle = "Net à Payer",
                    montant = cavoir.totalttc,
                    priorite = 6
                });

                // The single header is wrapped in a collection next to its detail lines for the
                // report data source.
                ObservableCollection<cavoir> myco = new ObservableCollection<cavoir>();
                myco.Add(cavoir);
                var myobjet = new MyMasterObjectSource();
                myobjet.cavoirs = myco;
                myobjet.detcavoirs = detcavoirs;
                myobjet.SousTotal = observableCollection2;
                myobjet.SousTaxe = observableCollection;
                myobjet.mysociete = mydbinit.mysociete;
                // This local-currency wording is kept unless the foreign-currency branch below
                // replaces it.
                myobjet.Totalenlettre =ConvertisseurNombreEnLettre.NumberConverted(Math.Round(cavoir.totalttc, 3));

                // A no-price print uses cavoir_nv and skips the currency check, so the total in
                // words stays the local figure.
                if (sansprix)
                {
                    ShowReport(myobjet, "cavoir_nv", ismultiple: ismultiple);
                }
                else
                {
                    // A deviseid that is null or 1 is treated as the home currency, and any other
                    // id selects an export layout.
                    if (cavoir.deviseid != null && cavoir.deviseid != 1)
                    {
                        flag = true;
                    }

                    if (flag)
                    {
                        // The export template name ends with the currency id. For example,
                        // deviseid 3 gives cavoir_export3.
                        string text3 = "cavoir_export" + cavoir.deviseid;
                        masterreport masterreport = mycontext.masterreports.AsNoTracking().Where(x => x.libelle == text3).FirstOrDefault();
                        devise devise = mycontext.devises.AsNoTracking().Where(x => x.deviseid == cavoir.deviseid).FirstOrDefault();
                        // The total in words is rebuilt with the currency record. The TTC is
                        // rounded to three decimals by formatting and then parsing it in the
                        // current culture.
                        myobjet.Totalenlettre = ConvertisseurNombreEnLettre.NumberConverted(decimal.Parse(cavoir.totalttc.ToString("0.000")), devise);
                        // If no export layout exists for that currency, cavoir_entete is used, but
                        // the currency-worded total set above is kept.
                        if (masterreport != null)
                        {
                            ShowReport(myobjet, text3, ismultiple: ismultiple);
                        }
                        else
                        {
                            ShowReport(myobjet, "cavoir_entete", ismultiple: ismultiple);
                        }
                    }
                    else
                    {
                        ShowReport(myobjet, "cavoir_entete", ismultiple: ismultiple);
                    }

                }
            }
            catch (Exception ex2)
            {
                // Any failure while loading, grouping or printing ends here with a message box,
                // and the method then returns.
                MessageBox.Show(ex2.Message);
            }
        }
    }
}
