/*
 * Prints a cblt document and a cbr ticket through FastReport templates stored in the masterreports
 * table. Each method loads a header and its detail lines through a new departmentContext kept in
 * the shared mycontext field. Unless prices are suppressed, each method then builds per-rate tax
 * rows (DC, Fodec, TVA) and an ordered list of subtotal rows. It wraps all of this in a
 * MyMasterObjectSource together with the company record and the total written out in words.
 * PrintMycblt can append to the shared MergedReport, preview or show, while PrintMycbrticket sends
 * straight to ShowReportDirect with the configured ticket printer. Errors are caught and shown in
 * a message box rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Printing;
using System.Transactions;
using System.Windows;
using System.Windows.Media;


namespace Galvalia
{
    using FastReport;
    using FastReport.Design.StandardDesigner;
    using FastReport.Utils;
    using Galvalia.Model;
    using Microsoft.EntityFrameworkCore;
    using System.Data.Common;
    using System.Text.Json;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    public static partial class mycalcul
    {
        /// <summary>
        /// ismultiple takes precedence over showpreview. Only the preview path assigns the return
        /// value, so the merged path, the direct-show path and any error all return null. sansprix
        /// both skips every tax and subtotal row and switches to the "cblt_sansprix" template.
        /// </summary>
        public static Report PrintMycblt(cblt mycbltp, bool sansprix, bool showpreview = false, bool ismultiple = false)
        {
            Report MyReport =null;
            
            try
            {
                // Replaces the class-wide mycontext before any query here; the detail lines and
                // the template lookup below both read through this new context.
                mycontext = new departmentContext();
                cblt mycblt = mycalcul.GetblInfoToPrint(mycbltp);

                // Detail lines are selected by the header's cbltid, passed through
                // detcblt.GetProduitInfo and ordered by ordre, so the report lists them in their
                // stored sequence.
                ObservableCollection<detcblt> ocdetcblt = new ObservableCollection<detcblt>(detcblt.GetProduitInfo(mycontext.detcblts.Where(x => x.cbltid == mycblt.cbltid)).OrderBy(x=>x.ordre));

                // These accumulators outlive the grouping loops. Each rate variable ends up
                // holding the last group's rate, which the subtotal section only tests for being
                // above zero. Each totaltaxevaleur variable holds the sum over all groups.
                decimal basetaxe1 = new decimal();
                decimal ttauxtaxe1 = new decimal();

                var valeurtaxe1 = new decimal();

                decimal totaltaxevaleurtaxe1 = new decimal();

                var basetaxe2 = new decimal();
                var tauxtaxe2 = new decimal();
                var totaltaxevaleurtaxe2 = new decimal();
                var valeurtaxe2 = new decimal();

                // boolisnultaxe is set to false right after its declaration, so the subtotal block
                // below is entered whenever prices are shown.
                bool boolisnultaxe = true;
                ObservableCollection<MySousTaxe> ocmysoustaxe = new ObservableCollection<MySousTaxe>();
                boolisnultaxe = false;
                #region sous totaux
                // With sansprix true, no tax row is built, ocmysoustaxe stays empty and every rate
                // and total variable stays 0.
                if (!sansprix)
                {
                    //sousgroupement

                    var sous1 = ocdetcblt.Where(x => x.taxe1 > 0)
               .GroupBy(v => v.taxe1)
               .Select(g => new
               {
                   basetaxe1 = g.Sum(v => v.totalhtnet),
                   tauxtaxe1 = g.Key,
                   valeurtaxe1 = g.Sum(v => v.vtaxe1)
               });

                    // incrementA numbers every tax row in one sequence across DC, Fodec and TVA,
                    // starting at 1. For example, two DC rates, one Fodec rate and two TVA rates
                    // get priorite 1, 2, 3, 4 and 5. The sous1 query above only groups lines with
                    // taxe1 above zero and is enumerated once, by this loop.
                    int incrementA = 0;

                    foreach (var item in sous1)
                    {
                        incrementA += 1;
                        basetaxe1 = item.basetaxe1;
                        ttauxtaxe1 = item.tauxtaxe1;

                        valeurtaxe1 = item.valeurtaxe1;
                        // Running sum over all DC groups; after the loop it becomes the amount of
                        // the "Total DC" subtotal row.
                        totaltaxevaleurtaxe1 += valeurtaxe1;


                        ocmysoustaxe.Add(new MySousTaxe()
                        {
                            libelle = "DC",
                            base_taxe = basetaxe1,
                            taux = ttauxtaxe1,
                            taxe = valeurtaxe1,
                            priorite = incrementA
                        });

                    }

                    // Fodec rows follow the same pattern as DC: only lines with taxe2 above zero,
                    // grouped by rate, summing totalhtnet and vtaxe2.
                    var sous2 = ocdetcblt.Where(x => x.taxe2 > 0)
             .GroupBy(v => v.taxe2)
             .Select(g => new
             {
                 basetaxe2 = g.Sum(v => v.totalhtnet),
                 tauxtaxe2 = g.Key,
                 valeurtaxe2 = g.Sum(v => v.vtaxe2)
             });

                    foreach (var item in sous2)
                    {
                        incrementA += 1;
                        basetaxe2 = item.basetaxe2;
                        tauxtaxe2 = item.tauxtaxe2;

                        valeurtaxe2 = item.valeurtaxe2;
                        totaltaxevaleurtaxe2 += valeurtaxe2;

                        // The Fodec base is recomputed from this group's own amount. For example,
                        // 5.000 at rate 1 gives 5.000 * 100 / 1 = 500. The divisor is never zero,
                        // because only lines with taxe2 > 0 are grouped.
                        decimal basefodec = valeurtaxe2 * decimal.Parse("100") / tauxtaxe2;

                        // Compare the calculated basefodec to the original decimal value
                        if (basefodec != basetaxe2)
                        {
                            // Because basefodec times tauxtaxe2 / 100 gives back valeurtaxe2, the
                            // printed base, rate and amount agree up to decimal rounding. This
                            // holds even when the summed totalhtnet, say 499.990, differs from the
                            // recomputed 500.
                            basetaxe2 = basefodec;
                        }

                        ocmysoustaxe.Add(new MySousTaxe()
                        {
                            libelle = "Fodec",
                            base_taxe = basetaxe2,
                            taux = tauxtaxe2,
                            taxe = valeurtaxe2,
                            priorite = incrementA
                        });

                    }

                    // TVA rows group every line by tva with no filter, so lines at rate 0 get
                    // their own row. The base is the TTC total minus the TVA amount. For example,
                    // lines with totalttcnet 119 and vtva 19 give base 100. ToList runs the
                    // grouping once before the loop.
                    var sous6 = ocdetcblt
                .GroupBy(k => k.tva)
                .Select(m => new
                {
                    basetva = m.Sum(j => j.totalttcnet) - m.Sum(j => j.vtva),
                    tauxtva = m.Key,
                    valeurtva = m.Sum(j => j.vtva)
                }).ToList();

                    // Continues the numbering after the last DC or Fodec row, so TVA rows always
                    // sort after them.
                    foreach (var item in sous6)
                    {
                        incrementA += 1;
                        ocmysoustaxe.Add(new MySousTaxe()
                        {
                            libelle = "TVA",
                            base_taxe = item.basetva,
                            taux = item.tauxtva,
                            taxe = item.valeurtva,
                            priorite = incrementA
                        });
                    }

                }
                #endregion

                ObservableCollection<MySousTotal> ocmysoustotal = new ObservableCollection<MySousTotal>();
                if (sansprix == false)
                {
                    if (boolisnultaxe == false)
                    {
                        int increment = 0;

                        // The bilingual layout numbers subtotal rows consecutively from 0 in the
                        // order they are added, so priorite never has gaps. For example, with a
                        // discount and DC but no Fodec, the rows are Total HT 0, Remise 1, Total
                        // après Remise 2, Total DC 3, Total H.TVA 4, Total TVA 5 and Net à Payer
                        // 6.
                        if (mydbinit.ISPrintarabe)
                        {
                            string libelletotal = "Total HT الجملة قبل الأداء";
                            ocmysoustotal.Add(new MySousTotal()
                            {
                                libelle = libelletotal,
                                montant = mycblt.totalbrutht,
                                priorite = increment
                            });
                            decimal montanttotal = mycblt.totalbrutht;
                            // Only a positive remise adds the discount row and the after-discount
                            // row; otherwise Total HT is followed directly by the tax rows.
                            if (mycblt.remise > 0)
                            {
                                increment++;
                                libelletotal = "Remise التخفيض";
                                ocmysoustotal.Add(new MySousTotal()
                                {
                                    libelle = libelletotal,
                                    montant = mycblt.vremise,
                                    priorite = increment
                                });
                                montanttotal = mycblt.totalnetht;
                                increment++;
                                libelletotal = "Total aprés Remise الجملة بعد التخفيض";
                                ocmysoustotal.Add(new MySousTotal()
                                {
                                    libelle = libelletotal,
                                    montant = mycblt.totalnetht,
                                    priorite = increment
                                });
                            }

                            // ttauxtaxe1 is above zero exactly when at least one DC group was
                            // found, since only lines with taxe1 above zero were grouped.
                            if (ttauxtaxe1 > 0)
                            {
                                increment++;
                                ocmysoustotal.Add(new MySousTotal()
                                {
                                    libelle = "Total DC",
                                    montant = totaltaxevaleurtaxe1,
                                    priorite = increment
                                });
                            }

                            // The same reasoning applies to Fodec: tauxtaxe2 is above zero only if
                            // some line had taxe2 above zero.
                            if (tauxtaxe2 > 0)
                            {
                                increment++;
                                libelletotal = "Fodec  الفوداك";
                                ocmysoustotal.Add(new MySousTotal()
                                {
                                    libelle = libelletotal,
                                    montant = totaltaxevaleurtaxe2,
                                    priorite = increment
                                });
                            }

                            if (ttauxtaxe1 > 0 || tauxtaxe2 > 0)
                            {
                                // The total before TVA is net HT plus all DC and Fodec amounts.
                                // For example, 1000 + 10 + 5 = 1015. This row exists only when DC
                                // or Fodec is present.
                                montanttotal = mycblt.totalnetht + totaltaxevaleurtaxe1 + totaltaxevaleurtaxe2;
                                increment++;
                                libelletotal = "Total H.TVA الجملة قبل ق.م";
                                ocmysoustotal.Add(new MySousTotal()
                                {
                                    libelle = libelletotal,
                                    montant = montanttotal,
                                    priorite = increment
                                });
                            }

                            // The TVA row and the net-to-pay row use the header's stored totaltva
                            // and totalttc, not the grouped TVA sums built above.
                            increment++;
                            libelletotal = "Total TVA جملة ق.م";
                            ocmysoustotal.Add(new MySousTotal()
                            {
                                libelle = libelletotal,
                                montant = mycblt.totaltva,
                                priorite = increment
                            });

                            increment++;
                            libelletotal = "Net à Payer الصافي للدفع";
                            ocmysoustotal.Add(new MySousTotal()
                            {
                                libelle = libelletotal,
                                montant = mycblt.totalttc,
                                priorite = increment
                            });
                        }
                        else
                        {
                            // The French-only layout uses fixed priorite values (0, 1, 2, 3, 4 and
                            // 6) whatever rows are present. Skipped rows leave gaps and the value
                            // 5 is never used. This layout has no after-discount row and no
                            // before-TVA row.
                            ocmysoustotal.Add(new MySousTotal()
                            {
                                libelle = "Total HT",
                                montant = mycblt.totalbrutht,
                                priorite = 0
                            });
                            if (mycblt.remise > 0)
                            {
                                ocmysoustotal.Add(new MySousTotal()
                                {
                                    libelle = "Remise",
                                    montant = mycblt.vremise,
                                    priorite = 1
                                });
                            }

                            if (ttauxtaxe1 > 0)
                            {
                                ocmysoustotal.Add(new MySousTotal()
                                {
                                    libelle = "Total DC",
                                    montant = totaltaxevaleurtaxe1,
                                    priorite = 2
                                });
                            }

                            if (tauxtaxe2 > 0)
                            {
                                ocmysoustotal.Add(new MySousTotal()
                                {
                                    libelle = "Total Fodec",
                                    montant = totaltaxevaleurtaxe2,
                                    priorite = 3
                                });
                            }

                            ocmysoustotal.Add(new MySousTotal()
                            {
                                libelle = "Total TVA",
                                montant = mycblt.totaltva,
                                priorite = 4
                            });

                            ocmysoustotal.Add(new MySousTotal()
                            {
                                libelle = "Net à Payer",
                                montant = mycblt.totalttc,
                                priorite = 6
                            });
                        }
                    }
                }

                // The header is wrapped in a one-item collection so the template can bind it the
                // same way as the detail lines.
                ObservableCollection<cblt> ocmycblt = new ObservableCollection<cblt>();
                ocmycblt.Add(mycblt);

                Model.MyMasterObjectSource mymaster = new MyMasterObjectSource();
                mymaster.cblts = ocmycblt;
                mymaster.detcblts = ocdetcblt;
                mymaster.SousTotal = ocmysoustotal;
                mymaster.SousTaxe = ocmysoustaxe;

                mymaster.mysociete = mydbinit.mysociete;

                // The amount in words uses totalttc rounded to 3 decimals; for example, 1234.5678
                // becomes 1234.568.
                mymaster.Totalenlettre = ConvertisseurNombreEnLettre.NumberConverted(decimal.Round(mycblt.totalttc, 3));

                Model.masterreport MyMasterReport = null;
                // The template is chosen by its libelle. FirstOrDefault gives null when no row
                // matches; on the merged path, reading texteformat then throws and the outer catch
                // reports it.
                if (sansprix)
                {
                    MyMasterReport = mycontext.masterreports.AsNoTracking().Where(x => x.libelle == "cblt_sansprix").FirstOrDefault();
                }
                else
                {
                    MyMasterReport = mycontext.masterreports.AsNoTracking().Where(x => x.libelle == "cblt_entete").FirstOrDefault();
                }

                // The merged path adds to the shared MergedReport instead of showing anything. The
                // data is registered as "MasterreportDB", the template text replaces the loaded
                // layout, and Prepare(true) appends the new pages to those already prepared.
                // Repeated calls therefore accumulate one multi-document report.
                if (ismultiple)
                {
                    MergedReport.RegisterData(new List<MyMasterObjectSource>() { mymaster }, "MasterreportDB");
                    MergedReport.LoadFromString(MyMasterReport.texteformat);
                    // A watermark is added only when the template has arriereplan set and
                    // modeprint is 0. It puts the company background image, stretched, on the page
                    // named "Page1".
                    if (MyMasterReport.arriereplan && mydbinit.modeprint == 0)
                    {
                        ReportPage page = (ReportPage)MergedReport.FindObject("Page1");
                        Watermark watermark = new Watermark();
                        watermark.Enabled = true;
                        byte[] imageback = mydbinit.mysociete.imageback;
                        // If the company image is null or not a readable image, the exception is
                        // swallowed. The watermark is still enabled and attached, just without an
                        // image.
                        try
                        {
                            MemoryStream stream = new MemoryStream(imageback);
                            watermark.Image = System.Drawing.Image.FromStream(stream);
                            stream = null;
                        }
                        catch (Exception)
                        {
                        }
                        finally
                        {
                            imageback = null;
                        }
                        watermark.ImageSize = WatermarkImageSize.Stretch;
                        page.Watermark = watermark;
                    }
                    MergedReport.Prepare(true);
                }
                else if (showpreview)
                {
                    // Only this path hands a prepared Report back to the caller.
                    MyReport = PreviewReport(mymaster, MyMasterReport);
                }
                else
                {
                    ShowReport(mymaster, MyMasterReport);
                }

            }
            catch (Exception error)
            {
                // Any failure while loading, computing or printing ends here. The user sees the
                // message, and the method returns null because MyReport is only set by a
                // successful preview.
                MessageBox.Show(error.Message);
            }

            return MyReport;
        }

         
    

        /// <summary>
        /// Prints one cbr as a ticket through the "ticketbr001" template. Unlike PrintMycblt, it
        /// returns nothing and has no preview or merge path. sansprix only controls whether tax and
        /// subtotal rows are built.
        /// </summary>
        public static void PrintMycbrticket(cbr mycbrp, bool sansprix)
        {

            try
            {
                // As in PrintMycblt, the shared mycontext is replaced first, and every later
                // query, including the template lookup, goes through it.
                mycontext = new departmentContext();
                // The header is re-read by cbrid through cbr.GetblInfo. When nothing matches,
                // mycbr is null, and the detail query on the next line fails and lands in the
                // catch below.
                cbr mycbr = cbr.GetblInfo(mycalcul.mycontext.cbrs.Where(x => x.cbrid == mycbrp.cbrid)).FirstOrDefault();

                ObservableCollection<detcbr> ocdetcbr = new ObservableCollection<detcbr>(detcbr.GetProduitInfo(mycalcul.mycontext.detcbrs.Where(x => x.cbrid == mycbr.cbrid)).OrderBy(x=>x.ordre));

                decimal basetaxe1 = new decimal();
                decimal ttauxtaxe1 = new decimal();

                var valeurtaxe1 = new decimal();

                decimal totaltaxevaleurtaxe1 = new decimal();

                var basetaxe2 = new decimal();
                var tauxtaxe2 = new decimal();
                var totaltaxevaleurtaxe2 = new decimal();
                var valeurtaxe2 = new decimal();

                bool boolisnultaxe = true;
                ObservableCollection<MySousTaxe> ocmysoustaxe = new ObservableCollection<MySousTaxe>();
                boolisnultaxe = false;
                #region sous totaux
                // Tax rows are built exactly as in PrintMycblt: DC and Fodec per positive rate,
                // then TVA per rate including 0, all numbered in one sequence starting at 1.
                if (!sansprix)
                {
                    //sousgroupement

                    var sous1 = ocdetcbr.Where(x => x.taxe1 > 0)
               .GroupBy(v => v.taxe1)
               .Select(g => new
               {
                   basetaxe1 = g.Sum(v => v.totalhtnet),
                   tauxtaxe1 = g.Key,
                   valeurtaxe1 = g.Sum(v => v.vtaxe1)
               });

                    int incrementA = 0;

                    foreach (var item in sous1)
                    {
                        incrementA += 1;
                        basetaxe1 = item.basetaxe1;
                        ttauxtaxe1 = item.tauxtaxe1;

                        valeurtaxe1 = item.valeurtaxe1;
                        totaltaxevaleurtaxe1 += valeurtaxe1;


                        ocmysoustaxe.Add(new MySousTaxe()
                        {
                            libelle = "DC",
                            base_taxe = basetaxe1,
                            taux = ttauxtaxe1,
                            taxe = valeurtaxe1,
                            priorite = incrementA
                        });

                    }

                    var sous2 = ocdetcbr.Where(x => x.taxe2 > 0)
             .GroupBy(v => v.taxe2)
             .Select(g => new
             {
                 basetaxe2 = g.Sum(v => v.totalhtnet),
                 tauxtaxe2 = g.Key,
                 valeurtaxe2 = g.Sum(v => v.vtaxe2)
             });

                    foreach (var item in sous2)
                    {
                        incrementA += 1;
                        basetaxe2 = item.basetaxe2;
                        tauxtaxe2 = item.tauxtaxe2;

                        valeurtaxe2 = item.valeurtaxe2;
                        totaltaxevaleurtaxe2 += valeurtaxe2;

                        // The Fodec base is recomputed from this group's own amount. For example,
                        // 5.000 at rate 1 gives 5.000 * 100 / 1 = 500. The divisor is never zero,
                        // because only lines with taxe2 > 0 are grouped.
                        decimal basefodec = valeurtaxe2 * decimal.Parse("100") / tauxtaxe2;

                        // Compare the calculated basefodec to the original decimal value
                        if (basefodec != basetaxe2)
                        {
                            basetaxe2 = basefodec;
                        }

                        ocmysoustaxe.Add(new MySousTaxe()
                        {
                            libelle = "Fodec",
                            base_taxe = basetaxe2,
                            taux = tauxtaxe2,
                            taxe = valeurtaxe2,
                            priorite = incrementA
                        });

                    }

                    var sous6 = ocdetcbr
                .GroupBy(k => k.tva)
                .Select(m => new
                {
                    basetva = m.Sum(j => j.totalttcnet) - m.Sum(j => j.vtva),
                    tauxtva = m.Key,
                    valeurtva = m.Sum(j => j.vtva)
                }).ToList();

                    foreach (var item in sous6)
                    {
                        incrementA += 1;
                        ocmysoustaxe.Add(new MySousTaxe()
                        {
                            libelle = "TVA",
                            base_taxe = item.basetva,
                            taux = item.tauxtva,
                            taxe = item.valeurtva,
                            priorite = incrementA
                        });
                    }

                }
                #endregion

                // Subtotal rows follow the same two layouts as in PrintMycblt: consecutive
                // priorite for bilingual output, fixed values with gaps otherwise.
                ObservableCollection<MySousTotal> ocmysoustotal = new ObservableCollection<MySousTotal>();
                if (sansprix == false)
                {
                    if (boolisnultaxe == false)
                    {
                        int increment = 0;

                        if (mydbinit.ISPrintarabe)
                        {
                            string libelletotal = "Total HT الجملة قبل الأداء";
                            ocmysoustotal.Add(new MySousTotal()
                            {
                                libelle = libelletotal,
                                montant = mycbr.totalbrutht,
                                priorite = increment
                            });
                            decimal montanttotal = mycbr.totalbrutht;
                            if (mycbr.remise > 0)
                            {
                                increment++;
                                libelletotal = "Remise التخفيض";
                                ocmysoustotal.Add(new MySousTotal()
                                {
                                    libelle = libelletotal,
                                    montant = mycbr.vremise,
                                    priorite = increment
                                });
                                montanttotal = mycbr.totalnetht;
                                increment++;
                                libelletotal = "Total aprés Remise الجملة بعد التخفيض";
                                ocmysoustotal.Add(new MySousTotal()
                                {
                                    libelle = libelletotal,
                                    montant = mycbr.totalnetht,
                                    priorite = increment
                                });
                            }

                            if (ttauxtaxe1 > 0)
                            {
                                increment++;
                                ocmysoustotal.Add(new MySousTotal()
                                {
                                    libelle = "Total DC",
                                    montant = totaltaxevaleurtaxe1,
                                    priorite = increment
                                });
                            }

                            if (tauxtaxe2 > 0)
                            {
                                increment++;
                                libelletotal = "Fodec  الفوداك";
                                ocmysoustotal.Add(new MySousTotal()
                                {
                                    libelle = libelletotal,
                                    montant = totaltaxevaleurtaxe2,
                                    priorite = increment
                                });
                            }

                            if (ttauxtaxe1 > 0 || tauxtaxe2 > 0)
                            {
                                // Net HT plus the DC and Fodec totals; for example, 800 + 0 + 8 =
                                // 808 when only Fodec applies.
                                montanttotal = mycbr.totalnetht + totaltaxevaleurtaxe1 + totaltaxevaleurtaxe2;
                                increment++;
                                libelletotal = "Total H.TVA الجملة قبل ق.م";
                                ocmysoustotal.Add(new MySousTotal()
                                {
                                    libelle = libelletotal,
                                    montant = montanttotal,
                                    priorite = increment
                                });
                            }

                            increment++;
                            libelletotal = "Total TVA جملة ق.م";
                            ocmysoustotal.Add(new MySousTotal()
                            {
                                libelle = libelletotal,
                                montant = mycbr.totaltva,
                                priorite = increment
                            });

                            increment++;
                            libelletotal = "Net à Payer الصافي للدفع";
                            ocmysoustotal.Add(new MySousTotal()
                            {
                                libelle = libelletotal,
                                montant = mycbr.totalttc,
                                priorite = increment
                            });
                        }
                        else
                        {
                            ocmysoustotal.Add(new MySousTotal()
                            {
                                libelle = "Total HT",
                                montant = mycbr.totalbrutht,
                                priorite = 0
                            });
                            if (mycbr.remise > 0)
                            {
                                ocmysoustotal.Add(new MySousTotal()
                                {
                                    libelle = "Remise",
                                    montant = mycbr.vremise,
                                    priorite = 1
                                });
                            }

                            if (ttauxtaxe1 > 0)
                            {
                                ocmysoustotal.Add(new MySousTotal()
                                {
                                    libelle = "Total DC",
                                    montant = totaltaxevaleurtaxe1,
                                    priorite = 2
                                });
                            }

                            if (tauxtaxe2 > 0)
                            {
                                ocmysoustotal.Add(new MySousTotal()
                                {
                                    libelle = "Total Fodec",
                                    montant = totaltaxevaleurtaxe2,
                                    priorite = 3
                                });
                            }

                            ocmysoustotal.Add(new MySousTotal()
                            {
                                libelle = "Total TVA",
                                montant = mycbr.totaltva,
                                priorite = 4
                            });

                            ocmysoustotal.Add(new MySousTotal()
                            {
                                libelle = "Net à Payer",
                                montant = mycbr.totalttc,
                                priorite = 6
                            });
                        }
                    }
                }

                ObservableCollection<cbr> ocmycbr =new ObservableCollection<cbr>();
                // This overwrites totalbrutht only after the subtotal rows have read it. The
                // "Total HT" row keeps the stored value, while the header given to the template
                // shows totalttc + vremise; for example, 118 + 10 = 128. Moving this line above
                // the subtotal block would change that row too.
                mycbr.totalbrutht = mycbr.totalttc+mycbr.vremise;
                ocmycbr.Add(mycbr);

                Model.MyMasterObjectSource mymaster=new MyMasterObjectSource();
                mymaster.cbrs = ocmycbr;
                mymaster.detcbrs = ocdetcbr;
                mymaster.SousTotal = ocmysoustotal;
                mymaster.SousTaxe = ocmysoustaxe;

                mymaster.mysociete= mydbinit.mysociete;

                // Rounds to 3 decimals by formatting with "0.000" and parsing back. Both steps use
                // the current culture, so the round trip keeps the value; for example, 1234.5678
                // becomes "1234.568" and then 1234.568.
                mymaster.Totalenlettre = ConvertisseurNombreEnLettre.NumberConverted(decimal.Parse(mycbr.totalttc.ToString("0.000")));
                // The recipient is filled only for a linked client with a non-empty email;
                // otherwise paramsemail keeps whatever MyMasterObjectSource starts with.
                if (mycbr.client!=null && !string.IsNullOrEmpty(mycbr.client.email))
                {
                    mymaster.paramsemail = mycbr.client.email;
                }

                // The subject is "BR " followed by the number; for example, 42 gives "BR 42".
                mymaster.paramsemailsubject = "BR " + mycbr.cbrnumero.ToString();


                Model.masterreport MyMasterReport = mycalcul.mycontext.masterreports.AsNoTracking().Where(x=>x.libelle== "ticketbr001").FirstOrDefault();
                // A missing ticket template ends the method silently, with no message, unlike the
                // errors caught below.
                if (MyMasterReport == null)
                {
                    return;
                }

                // An empty printer name is passed on whenever mydbinit.TicketPrinter is null or
                // empty.
                string metPrinterName = "";

                if (!string.IsNullOrEmpty(mydbinit.TicketPrinter))
                {
                    metPrinterName = mydbinit.TicketPrinter;
                }
                // Both branches make the same call, so the ticket is sent with identical arguments
                // whether or not prices were computed above.
                if (sansprix==true)
                {
                    ShowReportDirect(mymaster, MyMasterReport, false,1, metPrinterName);
                }
                else
                {
                    ShowReportDirect(mymaster, MyMasterReport, false, 1, metPrinterName);
                }
            }
            catch (Exception error)
            {
                // Errors are shown to the user and not rethrown, so callers cannot tell whether
                // the ticket was printed.
                MessageBox.Show(error.Message);
            }

           
        }


    }
}
