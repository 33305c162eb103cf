/*
 * Builds the printable data for three kinds of records and passes it to a report template.
 * PrintMyfbr and PrintMycbr reload the header by its id and fetch its lines. Unless sansprix is
 * true, they also compute a per-rate tax breakdown (DC on taxe1, Fodec on taxe2, TVA on tva) and a
 * list of labelled subtotals. These lists, the header wrapped in a one-item collection, the
 * company and the total in words all go into a MyMasterObjectSource that the template binds to.
 * PrintMyfbr can instead feed the shared MergedReport so several invoices build up one document,
 * while PrintMydossiertravail passes a single record with the company. Every method catches any
 * exception and only shows its message.
 */
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Galvalia
{
    public static partial class mycalcul
    {

        #region printing -----------------------------------------------------------------------------------------------

        /// <summary>
        /// Uses myfbrp only for its fbrid; the header and its lines are read again from mycontext.
        /// When sansprix is true, the tax and subtotal lists stay empty and the fbr_sansprix
        /// template is used. When ismultiple is true, nothing goes to ShowReport; the invoice is
        /// loaded into MergedReport and prepared there.
        /// </summary>
        public static FastReport.Report PrintMyfbr(fbr myfbrp, bool sansprix = false, bool ismultiple = false)
        {
            FastReport.Report returned = null;

            try
            {
                // FirstOrDefault gives null when no row has this id. The next line then throws on
                // myfbr.fbrid, and the catch at the end shows the message.
                var myfbr = fbr.GetblInfo(mycontext.fbrs.AsNoTracking().Where(x => x.fbrid == myfbrp.fbrid)).FirstOrDefault();
                var mydet = new ObservableCollection<detfbr>(detfbr.GetProduitInfo(mycontext.detfbrs.Where(x => x.fbrid == myfbr.fbrid)).OrderBy(x => x.detfbrid));
                // The tax loops fill these accumulators and the subtotal block reads them again.
                // tauxdc and tauxco keep the rate of the last group seen, so a value above zero
                // means at least one DC or Fodec group was found. montantdc and sommeco hold the
                // summed tax amounts.
                decimal basedc = 0, montantdc = 0, tauxdc = 0, valeurdc = 0, baseco = 0, tauxco = 0, mtaxeco = 0, sommeco = 0;
                ObservableCollection<MySousTaxe> _mysoustaxe = new ObservableCollection<MySousTaxe>();


                

                if (!sansprix)
                {


                    // One DC row per distinct taxe1 rate above zero, with the group's summed
                    // totalhtnet as its base and summed vtaxe1 as its tax. For example, lines with
                    // net 200 and 300 at the same rate give one row with base 500.
                    var grr1 = mydet.Where(x => x.taxe1 > 0).GroupBy(v => v.taxe1).Select(g => new
                    {
                        ht_net = g.Sum(v => v.totalhtnet),
                        taux = g.Key,
                        taxe = g.Sum(v => v.vtaxe1)
                    });

                    // prio keeps counting across the DC, Fodec and TVA loops, so rows are numbered
                    // 1, 2, 3 and on in that order: all DC rows first, then Fodec, then TVA.
                    int prio = 0;

                    foreach (var item in grr1)
                    {
                        prio = prio + 1;
                        basedc = item.ht_net;
                        tauxdc = item.taux;
                        valeurdc = item.taxe;
                        montantdc = montantdc + valeurdc;


                        _mysoustaxe.Add(new MySousTaxe
                        {
                            libelle = "DC",
                            base_taxe = basedc,
                            taux = tauxdc,
                            taxe = valeurdc,
                            priorite = prio
                        });
                    }


                    // Fodec rows are grouped the same way, by each taxe2 rate above zero, summing
                    // vtaxe2 for the tax.
                    var grr2 = mydet.Where(x => x.taxe2 > 0).GroupBy(v => v.taxe2).Select(g => new
                    {
                        ht_net = g.Sum(v => v.totalhtnet),
                        taux = g.Key,
                        taxe = g.Sum(v => v.vtaxe2)
                    });


                    foreach (var item in grr2)
                    {
                        prio = prio + 1;
                        baseco = item.ht_net;
                        tauxco = item.taux;
                        mtaxeco = item.taxe;
                        sommeco = sommeco + mtaxeco;
                        // The printed Fodec base is the group's Fodec amount divided by the rate,
                        // times 100, not the group's own net base; e.g. amounts 10 then 5 at rate
                        // 1 give bases 1000 then 500. A rate of zero never reaches here because
                        // the filter keeps only rates above zero.
                        var xr = (mtaxeco * 100) / tauxco;
                        if (xr != baseco)
                        {
                            baseco = xr;
                        }

                        _mysoustaxe.Add(new MySousTaxe
                        {
                            libelle = "Fodec",
                            base_taxe = baseco,
                            taux = tauxco,
                            taxe = mtaxeco,
                            priorite = prio
                        });
                    }




                    // TVA groups take every rate, zero included, so a zero-rate group still gets a
                    // row. Each group's base is its TTC minus its TVA; for example, totalttcnet
                    // 119 with vtva 19 gives base 100.
                    var grr = mydet.GroupBy(m => m.tva)
                           .Select(m => new
                           {
                               basetva = m.Sum(j => j.totalttcnet) - m.Sum(j => j.vtva),
                               tauxtva = m.Key,
                               valeurtva = m.Sum(j => j.vtva)
                           }).ToList();


                    foreach (var item in grr)
                    {
                        prio = prio + 1;
                        _mysoustaxe.Add(new MySousTaxe
                        {
                            libelle = "TVA",
                            base_taxe = item.basetva,
                            taux = item.tauxtva,
                            taxe = item.valeurtva,
                            priorite = prio
                        });

                    }

                }
                // Subtotal rows carry fixed priorite values rather than a running count, so a row
                // that is left out just leaves a gap. For example, with no discount, priority 1 is
                // absent.
                ObservableCollection<MySousTotal> _mysoustotal = new ObservableCollection<MySousTotal>();
                if (!sansprix)
                {
                    _mysoustotal.Add(new MySousTotal
                    {
                        libelle = "Total HT",
                        montant = myfbr.totalbrutht,
                        priorite = 0
                    });
                    // The discount row appears only when the header's remise is above zero, and it
                    // shows the amount vremise.
                    if (myfbr.remise > 0)
                    {
                        _mysoustotal.Add(new MySousTotal
                        {
                            libelle = "Remise",
                            montant = myfbr.vremise,
                            priorite = 1
                        });
                    }

                    // This tests whether the DC loop saw any group: that loop only meets rates
                    // above zero, so tauxdc stays 0 when there were none.
                    if (tauxdc > 0)
                    {

                        _mysoustotal.Add(new MySousTotal
                        {
                            libelle = "Total DC",
                            montant = montantdc,
                            priorite = 2
                        });
                    }
                    if (tauxco > 0)
                    {

                        _mysoustotal.Add(new MySousTotal
                        {
                            libelle = "Total Fodec",
                            montant = sommeco,
                            priorite = 3
                        });
                    }



                    // Total TVA and Net à Payer come from the header's stored totals, not from the
                    // TVA rows computed above.
                    _mysoustotal.Add(new MySousTotal
                    {
                        libelle = "Total TVA",
                        montant = myfbr.totaltva,
                        priorite = 4
                    });

                    _mysoustotal.Add(new MySousTotal
                    {
                        libelle = "Net à Payer",
                        montant = myfbr.totalttc,
                        priorite = 6
                    });

                }

                // The template data expects a collection of headers, so the single invoice is
                // wrapped in one.
                ObservableCollection<fbr> myfbrs = new ObservableCollection<fbr>();
                myfbrs.Add(myfbr);

                // Totalenlettre is the TTC total rounded to three decimals and turned into words
                // by ConvertisseurNombreEnLettre.
                MyMasterObjectSource _mymasterobjsource = new MyMasterObjectSource
                {
                    fbrs = myfbrs,
                    detfbrs = mydet,
                    SousTotal = _mysoustotal,
                    SousTaxe = _mysoustaxe,
                    mysociete = mydbinit.mysociete,
                    Totalenlettre = ConvertisseurNombreEnLettre.NumberConverted(decimal.Round(myfbr.totalttc, 3))
                };




                // The template is myetatfbr when set; otherwise it is the masterreports row
                // labelled fbr_entete. If neither exists, ss is null, and the multiple path then
                // throws on ss.texteformat.
                var ss = myetatfbr;
                if(ss==null) ss = mycontext.masterreports.AsNoTracking().Where(x=>x.libelle =="fbr_entete").FirstOrDefault();
                // The no-price printout always uses the "fbr_sansprix" template, replacing the one
                // chosen above, for multiple printing too.
                if (sansprix) ss = mycontext.masterreports.AsNoTracking().Where(x => x.libelle == "fbr_sansprix").FirstOrDefault();

                if (ismultiple)
                {
                    if (ismultiple)
                    {
                        // Each multiple call registers this invoice's data on the same
                        // MergedReport and loads the template text again before preparing.
                        MergedReport.RegisterData(new List<MyMasterObjectSource>() { _mymasterobjsource }, "MasterreportDB");
                        MergedReport.LoadFromString(ss.texteformat);
                        // A background image is added only when the template's arriereplan flag is
                        // set and mydbinit.modeprint is 0. It goes on the page object named Page1.
                        if (ss.arriereplan && mydbinit.modeprint==0)
                        {

                            var page = (FastReport.ReportPage)MergedReport.FindObject("Page1");
                            FastReport.Watermark w = new FastReport.Watermark();
                            w.Enabled = true;


                            byte[] img = mydbinit.mysociete.imageback;
                            // If imageback is null or not a readable image, the exception is
                            // swallowed. The watermark keeps no image and printing goes on.
                            try
                            {
                                System.IO.MemoryStream m = new System.IO.MemoryStream(img);

                                w.Image = System.Drawing.Image.FromStream(m);
                            }
                            catch (Exception)
                            {


                            }


                            // Stretch scales the company background image to fill the page.
                            w.ImageSize = FastReport.WatermarkImageSize.Stretch;
                            page.Watermark = w;
                        }
                       
                        // Prepare(true) appends this invoice's pages to those already prepared in
                        // MergedReport, so repeated calls build one combined document.
                        MergedReport.Prepare(true);
                    }
                }
                else
                {
                    // Single printing hands the source and the chosen masterreports record to
                    // ShowReport.
                    ShowReport(_mymasterobjsource, ss);
                }


            }
            catch (Exception ee)
            {
                // Any failure, such as a missing header or template, is reported only through this
                // message box; nothing is rethrown.
                MessageBox.Show(ee.Message);
            }
            return returned;
        }

        /// <summary>
        /// Builds the same tax breakdown and subtotals as PrintMyfbr, reading both header and lines
        /// without tracking. It can merge lines before the taxes are computed, and it always goes
        /// through ShowReport.
        /// </summary>
        public static void PrintMycbr(cbr mycbrp, bool sansprix)
        {
            try
            {
                var mycbr = cbr.GetblInfo(mycontext.cbrs.AsNoTracking().Where(x => x.cbrid == mycbrp.cbrid)).FirstOrDefault();
                var mydet = new ObservableCollection<detcbr>(detcbr.GetProduitInfo(mycontext.detcbrs.AsNoTracking().Where(x => x.cbrid == mycbr.cbrid)).OrderBy(x => x.detcbrid));

                // When mydbinit.Istaillecouleur is set, lines with the same produitid and ttcnet
                // merge into one printed line. Quantities and amounts are summed, while ht, ttc,
                // the rates and remise come from the group's first line. For example, quantities 2
                // and 3 at one ttcnet print as one line of 5. The taxes below are then computed
                // from the merged lines.
                if(mydbinit.Istaillecouleur)
                {
                    // The inner dtcts query reads mydet while it still holds the original lines,
                    // because the ObservableCollection constructor enumerates all groups before
                    // the result is assigned back. Groups keep the order in which each key first
                    // appears in the detcbrid-sorted lines.
                    mydet = new ObservableCollection<detcbr>(mydet.GroupBy(v => new { v.produitid, v.ttcnet}).Select(x => new detcbr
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
                        dtcts = new ObservableCollection<detcbr>(mydet.Where(vv=>vv.produitid == x.Key.produitid && vv.ttcnet==x.Key.ttcnet && vv.produit2id!=null).OrderBy(cc=>cc.produit2.ordree)) ,
                      
                    }));
                }

                // These accumulators play the same role as in PrintMyfbr: tauxdc and tauxco above
                // zero mark that DC or Fodec groups exist.
                decimal basedc = 0, montantdc = 0, tauxdc = 0, valeurdc = 0, baseco = 0, tauxco = 0, mtaxeco = 0, sommeco = 0;
                ObservableCollection<MySousTaxe> _mysoustaxe = new ObservableCollection<MySousTaxe>();
                if (!sansprix)
                {


                    var grr1 = mydet.Where(x => x.taxe1 > 0).GroupBy(v => v.taxe1).Select(g => new
                    {
                        ht_net = g.Sum(v => v.totalhtnet),
                        taux = g.Key,
                        taxe = g.Sum(v => v.vtaxe1)
                    });

                    int prio = 0;

                    foreach (var item in grr1)
                    {
                        prio = prio + 1;
                        basedc = item.ht_net;
                        tauxdc = item.taux;
                        valeurdc = item.taxe;
                        montantdc = montantdc + valeurdc;


                        _mysoustaxe.Add(new MySousTaxe
                        {
                            libelle = "DC",
                            base_taxe = basedc,
                            taux = tauxdc,
                            taxe = valeurdc,
                            priorite = prio
                        });
                    }


                    // Fodec rows come from each taxe2 rate above zero, after any merging of lines
                    // above.
                    var grr2 = mydet.Where(x => x.taxe2 > 0).GroupBy(v => v.taxe2).Select(g => new
                    {
                        ht_net = g.Sum(v => v.totalhtnet),
                        taux = g.Key,
                        taxe = g.Sum(v => v.vtaxe2)
                    });


                    foreach (var item in grr2)
                    {
                        prio = prio + 1;
                        baseco = item.ht_net;
                        tauxco = item.taux;
                        mtaxeco = item.taxe;
                        sommeco = sommeco + mtaxeco;
                        // The printed Fodec base is the group's Fodec amount divided by the rate,
                        // times 100, not the group's own net base; e.g. amounts 10 then 5 at rate
                        // 1 give bases 1000 then 500. A rate of zero never reaches here because
                        // the filter keeps only rates above zero.
                        var xr = (mtaxeco * 100) / tauxco;
                        if (xr != baseco)
                        {
                            baseco = xr;
                        }

                        _mysoustaxe.Add(new MySousTaxe
                        {
                            libelle = "Fodec",
                            base_taxe = baseco,
                            taux = tauxco,
                            taxe = mtaxeco,
                            priorite = prio
                        });
                    }




                    // TVA rows include the zero rate, and each base is the summed totalttcnet
                    // minus the summed vtva.
                    var grr = mydet.GroupBy(m => m.tva)
                           .Select(m => new
                           {
                               basetva = m.Sum(j => j.totalttcnet) - m.Sum(j => j.vtva),
                               tauxtva = m.Key,
                               valeurtva = m.Sum(j => j.vtva)
                           }).ToList();


                    foreach (var item in grr)
                    {
                        prio = prio + 1;
                        _mysoustaxe.Add(new MySousTaxe
                        {
                            libelle = "TVA",
                            base_taxe = item.basetva,
                            taux = item.tauxtva,
                            taxe = item.valeurtva,
                            priorite = prio
                        });

                    }

                }
                // Same fixed priorities as the invoice: 0 Total HT, 1 Remise, 2 DC, 3 Fodec, 4 TVA
                // and 6 Net à Payer.
                ObservableCollection<MySousTotal> _mysoustotal = new ObservableCollection<MySousTotal>();
                if (!sansprix)
                {
                    _mysoustotal.Add(new MySousTotal
                    {
                        libelle = "Total HT",
                        montant = mycbr.totalbrutht,
                        priorite = 0
                    });
                    if (mycbr.remise > 0)
                    {
                        _mysoustotal.Add(new MySousTotal
                        {
                            libelle = "Remise",
                            montant = mycbr.vremise,
                            priorite = 1
                        });
                    }

                    if (tauxdc > 0)
                    {

                        _mysoustotal.Add(new MySousTotal
                        {
                            libelle = "Total DC",
                            montant = montantdc,
                            priorite = 2
                        });
                    }
                    if (tauxco > 0)
                    {

                        _mysoustotal.Add(new MySousTotal
                        {
                            libelle = "Total Fodec",
                            montant = sommeco,
                            priorite = 3
                        });
                    }



                    _mysoustotal.Add(new MySousTotal
                    {
                        libelle = "Total TVA",
                        montant = mycbr.totaltva,
                        priorite = 4
                    });

                    _mysoustotal.Add(new MySousTotal
                    {
                        libelle = "Net à Payer",
                        montant = mycbr.totalttc,
                        priorite = 6
                    });

                }


                ObservableCollection<cbr> mycbrs = new ObservableCollection<cbr>();
                mycbrs.Add(mycbr);

                MyMasterObjectSource _mymasterobjsource = new MyMasterObjectSource
                {
                    cbrs = mycbrs,
                    detcbrs = mydet,
                    SousTotal = _mysoustotal,
                    SousTaxe = _mysoustaxe,
                    mysociete = mydbinit.mysociete,
                     Totalenlettre = ConvertisseurNombreEnLettre.NumberConverted(decimal.Round(mycbr.totalttc, 3))
                };
                // Printing without prices passes the template name cbrsansprix_entete straight to
                // ShowReport. Otherwise myetatcbr is passed as it is, with no lookup by label.
                if (sansprix)
                {
                    ShowReport(_mymasterobjsource, "cbrsansprix_entete");
                }
                else
                {
                    ShowReport(_mymasterobjsource, myetatcbr);

                }
            }
            catch (Exception ee)
            {
                MessageBox.Show(ee.Message);
            }
        }

        /// <summary>
        /// Prints the passed object directly rather than reloading it by id, so its current
        /// in-memory values are what the template sees.
        /// </summary>
        public static void PrintMydossiertravail(dossiertravail myccommandep)
        {
            try
            {

                ObservableCollection<dossiertravail> mydossiertravails = new ObservableCollection<dossiertravail>();
                mydossiertravails.Add(myccommandep);


                // Only the record and the company are set; there are no tax rows, subtotals or
                // amount in words.
                MyMasterObjectSource _mymasterobjsource = new MyMasterObjectSource
                {
                    dossiertravails = mydossiertravails,             
                    mysociete = mydbinit.mysociete
                };
              

                // The template is chosen by the fixed name dossiertravail.
                ShowReport(_mymasterobjsource, "dossiertravail");


            }
            catch (Exception ee)
            {
                // Any exception, including one from ShowReport, ends here and is only shown to the
                // user.
                MessageBox.Show(ee.Message);
            }
        }

        #endregion



    }
}
