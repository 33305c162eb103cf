/*
 * Prepares an order for printing and opens it in a report. It reloads the order through
 * GetcommandeInfo. When the size/colour option is on, it merges detail lines that share a product
 * and net price. It then builds a list of tax rows (DC, Fodec, TVA) grouped by rate and a list of
 * subtotal rows, with bilingual Arabic/French or French-only labels. The order, its lines, both
 * lists and the amount in words go on a MyMasterObjectSource, and sansprix decides which report
 * shows them; any exception ends in a message box instead of reaching the caller.
 */
using Galvalia.Model;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Galvalia
{
    public static partial class mycalcul
    {
        /// <summary>
        /// sansprix leaves both summary lists empty and selects the "ccommande_sansprix" report;
        /// isproforma is only passed on to the report source as parambool.
        /// </summary>
        public static void PrintMyccommande(ccommande myccommandep,bool sansprix=false,bool isproforma=false)
        {
            try
            {
                // The reloaded order, not the parameter, is used from here on, and its
                // ccommandedets is the line list that every later step reads.
                var myccommande = GetcommandeInfo(myccommandep);
                var mydet = myccommande.ccommandedets;
                // taux1 and taux2 end up holding the rate of the last DC and Fodec group seen.
                // They stay zero when sansprix is set or no line carries that tax, and later
                // decide whether the DC and Fodec subtotal rows appear.
                decimal baseTaxe1 = 0, taux1 = 0, valeurTaxe1 = 0, baseTaxe2 = 0, taux2 = 0, valeurTaxe2 = 0, TotaltValeurTaxe2 = 0;
                bool isMandataire = true;

                // Lines with the same produitid and ttcnet collapse into one: quantities, totals
                // and tax amounts are summed, while unit fields such as tva, ht and remise come
                // from the first line of the group. For example, two lines of product 5 at ttcnet
                // 12 with qte 2 and 3 become one line with qte 5. dtcts keeps the group's original
                // lines that have a produit2id, sorted by produit2.ordree.
                if (mydbinit.Istaillecouleur)
                {
                    var aggregatedList = mydet
                        .GroupBy(v => new { v.produitid, v.ttcnet })
                        .Select(x => new detcc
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
                            dtcts = new ObservableCollection<detcc>(mydet.Where(vv => vv.produitid == x.Key.produitid && vv.ttcnet == x.Key.ttcnet && vv.produit2id.HasValue).OrderBy(cc => cc.produit2.ordree))
                        });

                    // Replacing mydet makes the tax summaries and the report's detail rows all use
                    // the merged lines.
                    mydet = new ObservableCollection<detcc>(aggregatedList);
                }
                // This is set to false before the subtotal step reads it, so that step's body runs
                // whenever prices are shown.
                isMandataire = false;

                decimal totalDC = 0;

                var sousTaxes = new ObservableCollection<MySousTaxe>();
                if (!sansprix)
                {
                    // i is shared by the three loops, so priorite runs through DC rows, then Fodec
                    // rows, then TVA rows in one sequence from 1. For example, one DC rate, two
                    // Fodec rates and one TVA rate give 1, 2, 3, 4.
                    int i = 0;
                    // Calculate totals for taxe1
                    var valueTaxes1 = mydet
                        .Where(x => x.taxe1 > 0)
                        .GroupBy(v => v.taxe1)
                        .Select(g => new
                        {
                            basetaxe1 = g.Sum(v => v.totalhtnet),
                            tauxtaxe1 = g.Key,
                            valeurtaxe1 = g.Sum(v => v.vtaxe1)
                        });
                    // Each distinct taxe1 rate above zero yields one DC row, whose base is the
                    // group's summed totalhtnet. totalDC adds up the DC amounts across all rates.
                    foreach (var valueTaxe in valueTaxes1)
                    {
                        i++;
                        baseTaxe1 = valueTaxe.basetaxe1;
                        taux1 = valueTaxe.tauxtaxe1;
                        valeurTaxe1 = valueTaxe.valeurtaxe1;
                        totalDC += valeurTaxe1;

                        sousTaxes.Add(new MySousTaxe
                        {
                            libelle = "DC",
                            base_taxe = baseTaxe1,
                            taux = taux1,
                            taxe = valeurTaxe1,
                            priorite = i
                        });
                    }
                    // Fodec rows are grouped on taxe2 the same way, and TotaltValeurTaxe2
                    // accumulates their amounts.
                    var valueTaxes12 = mydet
                        .Where(x => x.taxe2 > 0)
                        .GroupBy(v => v.taxe2)
                        .Select(g => new
                        {
                            basetaxe12 = g.Sum(v => v.totalhtnet),
                            tauxtaxe12 = g.Key,
                            valeurtaxe12 = g.Sum(v => v.vtaxe2)
                        });
                    foreach (var valueTaxe in valueTaxes12)
                    {
                        i++;
                        baseTaxe2 = valueTaxe.basetaxe12;
                        taux2 = valueTaxe.tauxtaxe12;
                        valeurTaxe2 = valueTaxe.valeurtaxe12;
                        TotaltValeurTaxe2 += valeurTaxe2;



                        // The base shown is derived back from this group's Fodec and its rate.
                        // For example, a Fodec of 10 at a rate of 1 gives a base of 1000.
                        // taux2 cannot be zero here because only taxe2 > 0 is grouped.
                        decimal baseCalculee = valeurTaxe2 * 100 / taux2;
                        // Whenever the two differ, the derived base wins, so each printed Fodec
                        // base always equals valeurTaxe2 * 100 / taux2.
                        if (baseCalculee != baseTaxe2)
                        {
                            baseTaxe2 = baseCalculee;
                        }
                        sousTaxes.Add(new MySousTaxe
                        {
                            libelle = "Fodec",
                            base_taxe = baseTaxe2,
                            taux = taux2,
                            taxe = valeurTaxe2,
                            priorite = i
                        });
                    }
                    // Calculate totals for TVA
                    var valueTaxes = mydet
                        .GroupBy(v => v.tva)
                        .Select(g => new
                        {

                            basetva = g.Sum(j => j.totalttcnet) - g.Sum(j => j.vtva),
                            tauxtva = g.Key,
                            valeurtva = g.Sum(j => j.vtva)
                        }).ToList();

                    // Add TVA line
                    foreach (var valueTaxe in valueTaxes)
                    {
                        // Every tva value gets a row, including zero. Its base is TTC net minus
                        // TVA, so it includes DC and Fodec: totalttcnet 119 with vtva 19 gives a
                        // base of 100.
                        i++;
                        sousTaxes.Add(new MySousTaxe
                        {
                            libelle = "TVA",
                            base_taxe = valueTaxe.basetva,
                            taux = valueTaxe.tauxtva,
                            taxe = valueTaxe.valeurtva,
                            priorite = i
                        });
                    }
                }

                // This list stays empty when sansprix is set.
                var sousToatal = new ObservableCollection<MySousTotal>();

                if (!sansprix)
                {
                    if(!isMandataire)
                    {
                        int i = 0;
                        // The bilingual branch numbers priorite as it goes, starting at 0, so
                        // skipped rows leave no gaps. The French branch uses fixed priorities from
                        // 0 to 6, which do leave gaps.
                        if (mydbinit.ISPrintarabe)
                        {
                            string ll = "Total HT الجملة قبل الأداء";
                            sousToatal.Add(new MySousTotal { libelle = ll, montant = myccommande.totalbrutht, priorite = i });


                            decimal total = myccommande.totalbrutht;
                            // The discount and after-discount rows appear only when the order's
                            // remise is above zero.
                            if (myccommande.remise > 0)
                            {
                                i++;
                                ll = "Remise التخفيض";
                                sousToatal.Add(new MySousTotal { libelle = ll, montant = myccommande.vremise, priorite = i });

                                total = myccommande.totalnetht;
                                i++;
                                ll = "Total aprés Remise الجملة بعد التخفيض";
                                sousToatal.Add(new MySousTotal { libelle = ll, montant = myccommande.totalnetht, priorite = i });

                            }


                            // taux1 is above zero when at least one line had taxe1 above zero,
                            // because only such rates were grouped.
                            if (taux1 > 0)
                            {
                                i++;
                                sousToatal.Add(new MySousTotal { libelle = "Total DC", montant = totalDC, priorite = i });
                            }
                            if (taux2 > 0)
                            {
                                i++;
                                ll = "Fodec  الفوداك";
                                sousToatal.Add(new MySousTotal { libelle = ll, montant = TotaltValeurTaxe2, priorite = i });
                            }
                            if (taux1 > 0 || taux2 > 0)
                            {
                                // This is the net HT plus all DC and Fodec, for example 1000 + 10
                                // + 5 = 1015. The row appears only when at least one of the two
                                // taxes is present.
                                total = myccommande.totalnetht + totalDC + TotaltValeurTaxe2;
                                i++;
                                ll = "Total H.TVA الجملة قبل ق.م";
                                sousToatal.Add(new MySousTotal { libelle = ll, montant = total, priorite = i });
                            }


                            i++;
                            ll = "Total TVA جملة ق.م";
                            // The TVA and net-to-pay rows use the totals stored on the order, not
                            // sums recomputed from the tax rows above.
                            sousToatal.Add(new MySousTotal { libelle = ll, montant = myccommande.totaltva, priorite = i });


                            i++;
                            ll = "Net à Payer الصافي للدفع";
                            sousToatal.Add(new MySousTotal { libelle = ll, montant = myccommande.totalttc, priorite = i });


                        }
                        else
                        {
                            // Fixed priorities keep the French rows in the same order whichever
                            // optional rows are skipped.
                            sousToatal.Add(new MySousTotal { libelle = "Total HT", montant = myccommande.totalbrutht, priorite = 0 });

                            if (myccommande.remise > 0)
                            {
                                sousToatal.Add(new MySousTotal { libelle = "Remise", montant = myccommande.vremise, priorite = 1 });
                            }

                            if (myccommande.remise > 0)
                            {
                                sousToatal.Add(new MySousTotal { libelle = "TotalNet HT", montant = myccommande.totalnetht, priorite = 2 });
                            }

                            if (taux1 > 0)
                            {
                                sousToatal.Add(new MySousTotal { libelle = "Total DC", montant = totalDC, priorite = 3 });
                            }
                            if (taux2 > 0)
                            {
                                sousToatal.Add(new MySousTotal { libelle = "Total Fodec", montant = TotaltValeurTaxe2, priorite = 4 });
                            }

                            sousToatal.Add(new MySousTotal { libelle = "Total TVA", montant = myccommande.totaltva, priorite = 5 });
                            sousToatal.Add(new MySousTotal { libelle = "Net à Payer", montant = myccommande.totalttc, priorite = 6 });


                        }
                    }

                   
                }

                // The single order is wrapped in a collection because the report source takes
                // orders as a collection.
                var ccommandes = new ObservableCollection<ccommande>();
                ccommandes.Add(myccommande);

                MyMasterObjectSource src = new MyMasterObjectSource();
                src.ccommandes = ccommandes;
                src.detccommandes = mydet;
                src.SousTotal = sousToatal;
                src.SousTaxe = sousTaxes;
                src.mysociete = mydbinit.mysociete;
                src.parambool = isproforma;

                // Formatting to three decimals and parsing back rounds the total before it is
                // converted to words, so 12.34567 is spelled as 12.346.
                string TotalEnLettre = ConvertisseurNombreEnLettre.NumberConverted(decimal.Parse(myccommande.totalttc.ToString("0.000")));
                src.Totalenlettre = TotalEnLettre;

                // The price-free print uses a fixed report name, while the priced print uses the
                // name held in myetatccommande.
                if (sansprix)
                {
                    ShowReport(src, "ccommande_sansprix");
                }
                else
                {
                    ShowReport(src, myetatccommande);
                }
            }

            catch (Exception ex)
            {
                // Every failure, including one from showing the report, ends here as a message
                // only, so the caller cannot tell that printing failed.
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

    }

}
