/*
 * Builds, then prints or previews, a customer invoice report with FastReport. PrintMycfacture
 * loads the invoice and its lines, grouped with delivery notes or not depending on isgroup and the
 * mydbinit settings. It checks each line's stored DC, Fodec and TVA amounts against values
 * recomputed from net HT and rates, and stops with a message and null when one is off by more than
 * 0.005. It then fills a MyMasterObjectSource with the invoice, lines, delivery-note triplets, tax
 * rows, subtotal rows, payments, warranty lines and mail parameters. The report is chosen from the
 * currency, grouping, discount and company settings. With ismultiple, each call appends its pages
 * to the shared MergedReport instead of showing a report.
 */
using DevExpress.Xpf.Core;
using FastReport.Utils;
using Galvalia.Model;
using MailKit.Net.Smtp;
using MimeKit;
using Microsoft.EntityFrameworkCore;
using Syncfusion.Windows.Shared;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;
using MessageBox = System.Windows.MessageBox;

namespace Galvalia
{
    public static partial class mycalcul
    {





        /// <summary>
        /// The params array agence is only read for its first element, an agenceb. The method
        /// returns a report only on the preview paths; in every other case it returns null,
        /// including when a line fails the tax check or an exception is caught.
        /// </summary>
        public static FastReport.Report PrintMycfacture(cfacture mycfacturep, bool isgroup = false, bool isblfacture = false, bool showpreview = false, bool ismultiple = false, params object[] agence)
        {
            // Stays null unless PreviewReport is called, so callers that print directly or merge
            // always get null back.
            FastReport.Report result = null;
            try
            {
                // Filled by one of the loaders below. The whole rest of the method reads invoice
                // fields from it, not from the argument.
                cfacture mycfacture = null;

                // Holds the delivery notes packed three per row. It stays empty unless the invoice
                // is printed grouped.
                ObservableCollection<BlFact> myblfacts = new ObservableCollection<BlFact>();
                // Replaced through the out parameter only on the grouped loader paths. On the
                // other paths it stays this empty collection, so the delivery-note block below
                // adds nothing.
                ObservableCollection<cbl> mycbls = new ObservableCollection<cbl>();
                ObservableCollection<detcfacture> mydetcfacturesp = new ObservableCollection<detcfacture>();




                // Grouped printing is turned off for invoices whose typefactureid is above 1 when
                // modegroupebl is 1. Those invoices then take the plain loading path and the plain
                // report.
                if (isgroup && mydbinit.modegroupebl == 1 && mycfacturep.typefactureid > 1)
                {
                    isgroup = false;
                }
                if (isgroup)
                {
                    // With modegroupecfacture set to 1, the grouped loader supplies both the
                    // invoice lines and the delivery notes.
                    if (mydbinit.modegroupecfacture == 1)
                    {
                        mycfacture = GetfactureInfoToPrint(mycfacturep, true, out mycbls);
                        mydetcfacturesp = mycfacture.detcfactures;
                    }
                    else
                    {
                        // modegroupebl 1 loads the plain invoice and reads its lines straight from
                        // the database, untracked and sorted by ordre. The other setting goes
                        // through the grouped loader.
                        if (mydbinit.modegroupebl == 1)
                        {
                            mycfacture = GetcfactureInfoToPrint(mycfacturep);
                            mydetcfacturesp = new ObservableCollection<detcfacture>(detcfacture.GetProduitInfo( mycontext.detcfactures.AsNoTracking().Where(x => x.cfactureid == mycfacture.cfactureid)).OrderBy(x=>x.ordre));
                        }
                        else
                        {
                            mycfacture = GetfactureInfoToPrint(mycfacturep, true, out mycbls);
                            mydetcfacturesp = mycfacture.detcfactures;
                        }
                    }
                }
                else
                {
                    mycfacture = GetcfactureInfoToPrint(mycfacturep);
                    // The lines are read without change tracking and sorted by their ordre field,
                    // so the report lists them in entry order.
                    mydetcfacturesp = new ObservableCollection<detcfacture>(detcfacture.GetProduitInfo( mycontext.detcfactures.AsNoTracking().Where(x => x.cfactureid == mycfacture.cfactureid)).OrderBy(x => x.ordre));
                }

                // Takes the first line whose stored DC (vtaxe1) differs from totalhtnet × taxe1 /
                // 100 once both are rounded to 6 places. Example: net HT 200 at rate 1 gives 2. A
                // stored 2.004 passes the 0.005 tolerance below; 2.01 stops the print.
                var detcfacture_dc = mydetcfacturesp.Where(x => decimal.Round(x.vtaxe1, 6) != decimal.Round(x.totalhtnet * x.taxe1 / 100,6)).FirstOrDefault();
                if (detcfacture_dc != null)
                {
                    decimal myligneht = detcfacture_dc.vtaxe1;
                    decimal myhtcalcul = detcfacture_dc.totalhtnet * detcfacture_dc.taxe1 / 100;
                    if (Math.Abs(myligneht - myhtcalcul) > 0.005M)
                    {
                        // The message names the line's ordre and its product label, so the user
                        // can find the line. Returning null here means nothing is printed or
                        // merged for this invoice.
                        DXMessageBox.Show("Erreur DC dans ligne facture " + detcfacture_dc.ordre.ToString()+ " Article " + detcfacture_dc.produit.produitlibelle);

                        return null;
                    }
                }
                // Same check for the Fodec amount vtaxe2 against totalhtnet × taxe2 / 100, with
                // the same 0.005 tolerance.
                var detcfacture_fodec = mydetcfacturesp.Where(x => decimal.Round(x.vtaxe2,6) != decimal.Round(x.totalhtnet * x.taxe2 / 100,6)).FirstOrDefault();
                if (detcfacture_fodec != null)
                {
                    decimal myligneht = detcfacture_fodec.vtaxe2;
                    decimal myhtcalcul = detcfacture_fodec.totalhtnet * detcfacture_fodec.taxe2 / 100;
                    if (Math.Abs(myligneht - myhtcalcul) > 0.005M)
                    {
                        DXMessageBox.Show("Erreur Fodec dans ligne facture " + detcfacture_fodec.ordre.ToString() + " Article " + detcfacture_fodec.produit.produitlibelle);

                        return null;
                    }
                }
                // TVA is checked on a base that already includes DC and Fodec. Example: net HT
                // 100, taxe1 1, taxe2 1 and TVA 19 give 100 × 1.02 × 19 / 100 = 19.38.
                var detcfacture_tva = mydetcfacturesp.Where(x => decimal.Round(x.vtva, 6) != decimal.Round(x.totalhtnet * (1 + ((x.taxe1 + x.taxe2) / 100)) * x.tva / 100, 6)).FirstOrDefault();
                if (detcfacture_tva != null)
                {
                    decimal myligneht = detcfacture_tva.vtva;
                    decimal myhtcalcul = detcfacture_tva.totalhtnet * (1 + ((detcfacture_tva.taxe1 + detcfacture_tva.taxe2) / 100)) * detcfacture_tva.tva / 100;
                    if (Math.Abs(myligneht - myhtcalcul) > 0.005M)
                    {
                        DXMessageBox.Show("Erreur TVA dans ligne facture " + detcfacture_tva.ordre.ToString() + " Article " + detcfacture_tva.produit.produitlibelle);

                        return null;
                    }
                }

                // These three flags tell the report how many delivery-note columns are filled. One
                // note sets the first, two set the first two, and three or more set all three.
                // With no notes all stay false.
                bool paramtrans = false;
                bool paramtrans2 = false;
                bool paramtrans3 = false;

                if (isgroup && mycbls != null)
                {

                    var currentbl = mycbls;
                    if (currentbl.Count() >= 3)
                    {
                        paramtrans = true;
                        paramtrans2 = true;
                        paramtrans3 = true;
                    }
                    else
                    {
                        if (currentbl.Count() == 2)
                        {
                            paramtrans = true;
                            paramtrans2 = true;
                        }
                        else
                        {
                            if (currentbl.Count() == 1)
                            {
                                paramtrans = true;
                            }
                        }
                    }


                    // Packs the delivery notes three per BlFact row, stepping i by 3. Example with
                    // 5 notes: i=0 gives notes 0, 1 and 2, and i=3 equals Count − 2, so it gives
                    // notes 3 and 4. With 4 notes, i=3 equals Count − 1 and gives a single note.
                    // Empty slots get 0 and DateTime.MinValue.
                    for (int i = 0; i < currentbl.Count(); i += 3)
                    {
                        if (i == currentbl.Count() - 1)
                        {
                            myblfacts.Add(new BlFact
                            {
                                numbl = currentbl.ToList()[i].cblnumero,
                                datebl = currentbl.ToList()[i].cbldate,
                                numbl2 = 0,
                                datebl2 = DateTime.MinValue,
                                numbl3 = 0,
                                datebl3 = DateTime.MinValue
                            });
                        }
                        else
                        {
                            if (i == currentbl.Count() - 2)
                            {
                                myblfacts.Add(new BlFact
                                {
                                    numbl = currentbl.ToList()[i].cblnumero,
                                    datebl = currentbl.ToList()[i].cbldate,
                                    numbl2 = currentbl.ToList()[i + 1].cblnumero,
                                    datebl2 = currentbl.ToList()[i + 1].cbldate,
                                    numbl3 = 0,
                                    datebl3 = DateTime.MinValue
                                });
                            }
                            else
                            {
                                myblfacts.Add(new BlFact
                                {
                                    numbl = currentbl.ToList()[i].cblnumero,
                                    datebl = currentbl.ToList()[i].cbldate,
                                    numbl2 = currentbl.ToList()[i + 1].cblnumero,
                                    datebl2 = currentbl.ToList()[i + 1].cbldate,
                                    numbl3 = currentbl.ToList()[i + 2].cblnumero,
                                    datebl3 = currentbl.ToList()[i + 2].cbldate
                                });
                            }
                        }
                    }
                }

                decimal paramtaxe1 = 0;
                decimal paramtaxe2 = 0;

                decimal paramtauxtaxe1 = 0;
                decimal paramtauxtaxe2 = 0;

                decimal paramvaleurtaxe1 = 0;
                decimal paramvaleurtaxe2 = 0;

                decimal paramtotaltaxe1 = 0;
                decimal paramtotaltaxe2 = 0;


                // isAr is false when the invoice has no currency id or currency 1. When it is
                // true, the tax and subtotal rows are not built and the export report branch
                // further down is used.
                bool isAr = true;
                if (mycfacture.deviseid == null || mycfacture.deviseid == 1)
                {
                    isAr = false;
                }

                ObservableCollection<MySousTaxe> mySousTaxes = new ObservableCollection<MySousTaxe>();


                // Single data object handed to the report. It is registered under the name
                // MasterreportDB when merging, or passed to ShowReport and PreviewReport.
                MyMasterObjectSource x = new MyMasterObjectSource();
                if (!isAr)
                {

                    // Groups lines with a DC rate by that rate and sums net HT and DC value. Each
                    // group becomes one DC row, and paramtotaltaxe1 accumulates the total across
                    // groups.
                    var regs1 = from c in mydetcfacturesp.Where(v => v.taxe1 > 0)
                                group c by c.taxe1 into g
                                select new
                                {
                                    TotalExclVAT = g.Sum(v => v.totalhtnet),
                                    Taxrate = g.Key,
                                    TotalVAT = g.Sum(v => v.vtaxe1)
                                };
                    // The priority counter runs on through the DC, Fodec and TVA loops, so the
                    // rows are ordered DC groups first, then Fodec groups, then TVA groups.
                    int mypriorite = 0;
                    foreach (var item in regs1)
                    {
                        mypriorite += 1;
                        paramtaxe1 = item.TotalExclVAT;
                        // After the loop this holds the last group's rate. Since the filter keeps
                        // only rates above 0, it is above 0 exactly when some line carries DC, and
                        // the subtotal code tests it that way.
                        paramtauxtaxe1 = item.Taxrate;
                        paramvaleurtaxe1 = item.TotalVAT;
                        paramtotaltaxe1 = paramtotaltaxe1 + paramvaleurtaxe1;
                        mySousTaxes.Add(new MySousTaxe
                        {
                            libelle = "DC",
                            base_taxe = paramtaxe1,
                            taux = paramtauxtaxe1,
                            taxe = paramvaleurtaxe1,
                            priorite = mypriorite
                        });
                    }

                    // Same grouping for the Fodec rate taxe2. Its base is then replaced by the
                    // value rebuilt from the Fodec amount below.
                    var regs2 = from c in mydetcfacturesp.Where(v => v.taxe2 > 0)
                                group c by c.taxe2 into g
                                select new
                                {
                                    TotalExclVAT = g.Sum(v => v.totalhtnet),
                                    Taxrate = g.Key,
                                    TotalVAT = g.Sum(v => v.vtaxe2)
                                };

                    foreach (var item in regs2)
                    {
                        mypriorite += 1;
                        paramtaxe2 = item.TotalExclVAT;
                        paramtauxtaxe2 = item.Taxrate;
                        paramvaleurtaxe2 = item.TotalVAT;
                        paramtotaltaxe2 = paramtotaltaxe2 + paramvaleurtaxe2;

                        // The Fodec base is recomputed from this group's Fodec and rate. Example:
                        // a Fodec of 1.5 at rate 1 gives a base of 150. The filter on taxe2 > 0
                        // keeps the rate from being zero here.
                        decimal paramttaxe2 = paramvaleurtaxe2 * 100 / paramtauxtaxe2;
                        if (paramttaxe2 != paramtaxe2)
                        {
                            paramtaxe2 = paramttaxe2;
                        }
                        mySousTaxes.Add(new MySousTaxe
                        {
                            libelle = "Fodec",
                            base_taxe = paramtaxe2,
                            taux = paramtauxtaxe2,
                            taxe = paramvaleurtaxe2,
                            priorite = mypriorite
                        });
                    }

                    // TVA groups take every line, including rate 0. Each group's base is its TTC
                    // net minus its TVA, so DC and Fodec are part of the base.
                    var regs3 = from c in mydetcfacturesp
                                group c by c.tva into g
                                select new
                                {
                                    TotalExclVAT = g.Sum(v => v.totalttcnet)-g.Sum(v=>v.vtva),
                                    Taxrate = g.Key,
                                    TotalVAT = g.Sum(v => v.vtva)
                                };

                    // ToList makes the grouped query run here once before the rows are added.
                    foreach (var item in regs3.ToList())
                    {
                        mypriorite += 1;
                        mySousTaxes.Add(new MySousTaxe
                        {
                            libelle = "TVA",
                            base_taxe = item.TotalExclVAT,
                            taux = item.Taxrate,
                            priorite = mypriorite,
                            taxe = item.TotalVAT
                        });
                    }

                    // Subtotal rows are sorted by priorite in the report. The Arabic-label branch
                    // numbers them with a running counter, and the other branch uses fixed slots 0
                    // to 10.
                    var xmysoustotal = new ObservableCollection<MySousTotal>();
                    int myrang = 0;
                    // ISPrintarabe selects labels that carry both French and Arabic text.
                    if (mydbinit.ISPrintarabe)
                    {
                        string mlibelle ="Total HT الجملة قبل الأداء";
                       

                        xmysoustotal.Add(new MySousTotal
                        {
                            libelle = mlibelle,
                            montant = mycfacture.totalbrutht,
                            priorite = myrang
                        });
                        // Holds the running amount: net HT after a discount, or gross HT when
                        // there is none. It is overwritten below with net HT plus DC and Fodec
                        // when either tax is present.
                        decimal remisep;
                        // The discount and after-discount rows appear only when the invoice has a
                        // discount rate above 0.
                        if (mycfacture.remise > 0)
                        {
                            myrang += 1;
                            mlibelle = "Remise التخفيض";
                            xmysoustotal.Add(new MySousTotal
                            {
                                libelle = mlibelle,
                                montant = mycfacture.vremise,
                                priorite = myrang
                            });

                            remisep = mycfacture.totalnetht;
                            myrang += 1;
                            mlibelle = "Total aprés Remise الجملة بعد التخفيض";
                            xmysoustotal.Add(new MySousTotal
                            {
                                libelle = mlibelle,
                                montant = mycfacture.totalnetht,
                                priorite = myrang
                            });
                        }
                        else
                        {
                            remisep = mycfacture.totalbrutht;
                        }

                        // paramtauxtaxe1 is above 0 only when some line carried DC, so the DC
                        // total row is skipped for invoices without DC.
                        if (paramtauxtaxe1 > 0)
                        {
                            myrang += 1;


                            xmysoustotal.Add(new MySousTotal
                            {
                                libelle = "Total DC",
                                montant = paramtotaltaxe1,
                                priorite = myrang
                            });

                        }



                        if (paramtauxtaxe2 > 0)
                        {
                            myrang += 1;
                            mlibelle = "Fodec  الفوداك";
                            xmysoustotal.Add(new MySousTotal
                            {
                                libelle =mlibelle,
                                montant = paramtotaltaxe2,
                                priorite = myrang
                            });

                        }
                        // The total before TVA is shown only when DC or Fodec exists, since
                        // otherwise it would equal the HT amount already shown.
                        if (paramtauxtaxe1 > 0 || paramtauxtaxe2 > 0)
                        {
                            // Example: net HT 1000 with DC 10 and Fodec 10 gives a total before
                            // TVA of 1020.
                            remisep = mycfacture.totalnetht + paramtotaltaxe1 + paramtotaltaxe2;
                            myrang += 1;
                            mlibelle = "Total H.TVA الجملة قبل ق.م";
                            xmysoustotal.Add(new MySousTotal
                            {
                                libelle = mlibelle,
                                montant = remisep,
                                priorite = myrang
                            });
                        }
                        myrang += 1;
                        mlibelle = "Total TVA جملة ق.م";
                        xmysoustotal.Add(new MySousTotal
                        {
                            libelle = mlibelle,
                            montant = mycfacture.totaltva,
                            priorite = myrang
                        });
                        // Ajouter le cachet
                        if (mycfacture.droittimbre > 0)
                        {



                            myrang += 1;
                            mlibelle = "Timbre ط.الجبائي";
                            xmysoustotal.Add(new MySousTotal
                            {
                                libelle = mlibelle,
                                montant = mycfacture.droittimbre,
                                priorite = myrang
                            });



                        }

                        // The rank moves on whether or not the AV.Impot row is added, so the net
                        // to pay keeps the same rank either way.
                        myrang += 1;

                        if (mycfacture.totalavimpot > 0)
                        {
                            xmysoustotal.Add(new MySousTotal
                            {
                                libelle = "AV.Impot",
                                montant = mycfacture.totalavimpot,
                                priorite = myrang
                            });
                        }

                        myrang += 1;
                        mlibelle = "Net à Payer الصافي للدفع";
                        // The net to pay is the invoice's stored totalttc, not a sum of the rows
                        // above.
                        xmysoustotal.Add(new MySousTotal
                        {
                            libelle = mlibelle,
                            montant = mycfacture.totalttc,
                            priorite = myrang
                        });



                    }
                    else
                    {

                        // Fixed priorities keep the same order whichever optional rows are
                        // missing. Gross HT is always 0, TVA is always 5 and the net to pay is 8
                        // or 10.
                        xmysoustotal.Add(new MySousTotal
                            {
                                libelle = "Total HT",
                                montant = mycfacture.totalbrutht,
                                priorite = 0
                            });
                    // Both discount rows depend on the same test, so discount and net HT after
                    // discount appear together or not at all.
                    if (mycfacture.remise > 0)
                  
                        {
                            xmysoustotal.Add(new MySousTotal
                            {
                                libelle = "Remise",
                                montant = mycfacture.vremise,
                                priorite = 1
                            });
                        }

                    if (mycfacture.remise > 0)
                        {
                            xmysoustotal.Add(new MySousTotal
                            {
                                libelle = "TotalNet HT",
                                montant = mycfacture.totalnetht,
                                priorite = 2
                            });
                        }

                        if (paramtauxtaxe1 > 0)
                        {



                            xmysoustotal.Add(new MySousTotal
                            {
                                libelle = "Total DC",
                                montant = paramtotaltaxe1,
                                priorite = 3
                            });

                        }



                        if (paramtauxtaxe2 > 0)
                        {

                            xmysoustotal.Add(new MySousTotal
                            {
                                libelle = "Total Fodec",
                                montant = paramtotaltaxe2,
                                priorite = 4
                            });

                        }

                        xmysoustotal.Add(new MySousTotal
                        {
                            libelle = "Total TVA",
                            montant = mycfacture.totaltva,
                            priorite = 5
                        });
                        // Ajouter le cachet
                        if (mycfacture.droittimbre > 0)
                        {
                            xmysoustotal.Add(new MySousTotal
                            {
                                libelle = "Timbre",
                                montant = mycfacture.droittimbre,
                                priorite = 6
                            });

                        }

                        if (mycfacture.totalavimpot > 0)
                        {
                            xmysoustotal.Add(new MySousTotal
                            {
                                libelle = "AV.Impot",
                                montant = mycfacture.totalavimpot,
                                priorite = 7
                            });

                        }


                        // A cash discount above 0.01 splits the ending into three rows. Example:
                        // TTC 1190 with a cash discount of 50 shows 1190, then −50, then 1140 as
                        // the net to pay.
                        if (mycfacture.vremiseexcep > 0.01M)
                        {

                            xmysoustotal.Add(new MySousTotal
                            {
                                libelle = "Total TTC",
                                montant = mycfacture.totalttc,
                                priorite = 8
                            });

                            xmysoustotal.Add(new MySousTotal
                            {
                                libelle = "Remise Comptant",
                                montant = -mycfacture.vremiseexcep,
                                priorite = 9
                            });

                            xmysoustotal.Add(new MySousTotal
                            {
                                libelle = "Net à payer",
                                montant = mycfacture.totalttc - mycfacture.vremiseexcep,
                                priorite = 10
                            });

                        }
                        else
                        {
                            xmysoustotal.Add(new MySousTotal
                            {
                                libelle = "Net à Payer",
                                montant = mycfacture.totalttc,
                                priorite = 8
                            });
                    }
                    }

                    // The subtotal and tax rows are set only for invoices where isAr is false;
                    // export invoices leave them unset.
                    x.SousTotal = xmysoustotal;


                    x.SousTaxe = mySousTaxes;
                }

              // The report takes invoices as a collection, so the single invoice is wrapped in a
              // one-item list.
              var  myfactures = new ObservableCollection<cfacture>();
                myfactures.Add(mycfacture);
                x.cfactures = myfactures;

                x.detcfactures = mydetcfacturesp;

                // caclculer le montant des reglments de la facture







                if (mydbinit.modeprintreglement == 1)
                {

                        // Payments whose typeid is 0 and whose documentid is this invoice are
                        // taken whole.
                        var ocreglementdts = new ObservableCollection<creglement>(creglement.GetfichesuivedetInfo(mycontext.creglements.AsNoTracking().
                    Where(x => x.typeid == 0 && x.documentid == mycfacture.cfactureid)));

                        // Payment detail rows linked to this invoice bring in further payments.
                        // Each parent payment's montant, montantnet and montantrs are overwritten
                        // with the detail's amounts, so only the part allocated to this invoice is
                        // printed.
                        foreach (var xcreglementdt in mycontext.creglementdets.AsNoTracking().
                    Where(x => x.typeid == 0 && x.documentid == mycfacture.cfactureid).ToList())
                        {
                            var xcreglement = creglement.GetfichesuivedetInfo(mycontext.creglements.AsNoTracking().Where(x => x.creglementid == xcreglementdt.creglementid)).FirstOrDefault();
                            xcreglement.montantnet = xcreglementdt.montant;
                            xcreglement.montant = xcreglementdt.montant;
                            xcreglement.montantrs = xcreglementdt.montantrs;
                            ocreglementdts.Add(xcreglement);
                        }

                        x.creglements = ocreglementdts;
                }


                // fin
                // mode planche garantie on récupere le articles ayant garantie

                if (mydbinit.modeprintcertificatgarantie == 1)
                {
                    // Only lines whose product has a warranty period above 0 feed the warranty
                    // certificate section.
                    var xgarantie = new ObservableCollection<detcfacture>(mydetcfacturesp.Where(x => x.produit.periodegarantie > 0).ToList());
                    x.detcfgaranties = xgarantie;
                }

                // fin


                x.mysociete = mydbinit.mysociete;
                x.BlFacts = myblfacts;
                x.parambool = paramtrans;
                x.parambool2 = paramtrans2;
                x.parambool3 = paramtrans3;
                // The mail address is set only when the client exists and has a non-empty address.
                // Otherwise the field keeps whatever default MyMasterObjectSource gives it.
                if (mycfacture.client != null && !string.IsNullOrEmpty(mycfacture.client.email))
                {
                    x.paramsemail = mycfacture.client.email;
                }
                x.paramsemailsubject = "Facture " + mycfacture.cfacturenumero.ToString();
                // paramint is 1 when isblfacture is set, otherwise 2 for invoices whose
                // typefactureid is above 1. In the remaining case it keeps its default.
                if (isblfacture)
                {
                    x.paramint = 1;
                }
                else
                {
                    if (mycfacture.typefactureid > 1)
                    {
                        x.paramint = 2;
                    }
                }
                if (agence != null && agence.Length>0 )
                {
                    var agencebs = new ObservableCollection<agenceb>();
                    // The as cast gives null when the first argument is not an agenceb, and that
                    // null is then stored as the collection's single entry.
                    agencebs.Add(agence[0] as agenceb);
                    x.agencebs = agencebs;
                }
                if (isAr)
                {
                    var mydevise = mycontext.devises.Where(x => x.deviseid == mycfacture.deviseid).FirstOrDefault();
                    // The amount in words includes the three import values and is rounded to 3
                    // places. Example: totalttc 1000.1234 plus imports of 0 gives 1000.123.
                    decimal mntarrondi = decimal.Round(mycfacture.totalttc+mycfacture.valeurimport1+mycfacture.valeurimport2+mycfacture.valeurimport3,3);
                    // Formatting with "0.000" and then parsing again keeps exactly three decimals
                    // for the converter, which here also receives the invoice's currency.
                    x.Totalenlettre = ConvertisseurNombreEnLettre.NumberConverted(decimal.Parse( mntarrondi.ToString("0.000")), mydevise);
                    x.paramdecimal = mntarrondi;
                    string mylibetat = "cfacture_export";
                    // A langueid above 0 switches to the English export report and replaces the
                    // French words with English ones.
                    if (mycfacture.langueid > 0)
                    {
                        mylibetat = "cfacture_export_anglais";
                        var resttc = NumberToWordsConverter.ConvertAmountToWords(decimal.Parse(mntarrondi.ToString("0.000")));
                        x.Totalenlettre = resttc;
                    }

                    var myetatcfactureexport = mycontext.masterreports.AsNoTracking().Where(x => x.libelle == mylibetat).FirstOrDefault();
                    if (ismultiple)
                    {
                        // Prepare(true) appends this invoice's pages to those already prepared in
                        // MergedReport, so repeated calls build one combined document.
                        MergedReport.RegisterData(new List<MyMasterObjectSource> { x }, "MasterreportDB");
                        MergedReport.LoadFromString(myetatcfactureexport.texteformat);
                        MergedReport.Prepare(true);
                    }
                    else
                    {
                        if (showpreview)
                        {
                        result = PreviewReport(x, myetatcfactureexport);

                        }
                        else
                        {
                        ShowReport(x, myetatcfactureexport);

                        }

                    }



                    // Export invoices stop here, so none of the report selection below applies to
                    // them.
                    return result;

                }
               
                // The name test is case-insensitive because both sides are lowered. It applies
                // only when modepieceid is 3, and then the cfacture_export2 report is used with
                // the import values added to the total.
                if (mydbinit.mysociete.raison.ToLower() == "SAMPLE TRADING".ToLower() && mycfacture.modepieceid == 3)
                {
                    var myetatcfactureformygros = mycontext.masterreports.AsNoTracking().Where(x => x.libelle == "cfacture_export2").FirstOrDefault();
                    decimal mntarrondi = decimal.Round(mycfacture.totalttc + mycfacture.valeurimport1 + mycfacture.valeurimport2 + mycfacture.valeurimport3, 3);
                    x.Totalenlettre = ConvertisseurNombreEnLettre.NumberConverted(decimal.Round(mntarrondi, 3));
                    x.paramdecimal = mntarrondi;
                    if (ismultiple)
                    {
                        MergedReport.RegisterData(new List<MyMasterObjectSource> { x }, "MasterreportDB");
                        MergedReport.LoadFromString(myetatcfactureformygros.texteformat);
                        MergedReport.Prepare(true);
                    }
                    else
                    {
                        if (showpreview)
                        {
                            result = PreviewReport(x, myetatcfactureformygros);

                        }
                        else
                        {
                            ShowReport(x, myetatcfactureformygros);
                        }
                    }
                }
                // adding totalnet convet into letters

                string mymnt = mycfacture.totalttc.ToString("0.000");
               
                // On the standard path the total in words uses totalttc alone, without the import
                // values, formatted to three decimals.
                x.Totalenlettre = ConvertisseurNombreEnLettre.NumberConverted(decimal.Parse(mymnt));
                // fin

                masterreport usereport = null;
                // Grouped invoices with modegroupecfacture 0 use the cfacture_bl report when
                // modegroupebl is 1, and the myetatcfacturegroupe report otherwise.
                if (isgroup && mydbinit.modegroupecfacture == 0)
                {
                    if (mydbinit.modegroupebl == 1)
                    {
                        usereport = mycontext.masterreports.AsNoTracking().Where(x => x.libelle == "cfacture_bl").FirstOrDefault();
                    }
                    else
                    {
                        usereport = myetatcfacturegroupe;
                    }



                }
                else
                {

                    usereport = myetatcfacture;
                    // When modeprintremise is above 0 and the invoice has no discount, the
                    // cfacture_sansremise report is used if it exists; otherwise the default
                    // report stays.
                    if (mydbinit.modeprintremise > 0 && mycfacture.remise == 0)
                    {
                        var myetatnoremise = mycontext.masterreports.AsNoTracking().Where(x => x.libelle == "cfacture_sansremise").FirstOrDefault();
                        if (myetatnoremise != null)
                        {
                            usereport = myetatnoremise;
                        }
                        


                    }

        

                }
                if (ismultiple)
                {
                    MergedReport.RegisterData(new List<MyMasterObjectSource> { x }, "MasterreportDB");
                    MergedReport.LoadFromString(usereport.texteformat);
                    // The company's background image is applied as a stretched watermark on Page1
                    // only when the report asks for a background and modeprint is 0. An image that
                    // fails to load is ignored, and the watermark is still set.
                    if (usereport.arriereplan && mydbinit.modeprint == 0)
                    {
                        var page = (FastReport.ReportPage)MergedReport.FindObject("Page1");
                        FastReport.Watermark watermark = new FastReport.Watermark();
                        watermark.Enabled = true;
                        var mybytes = mydbinit.mysociete.imageback;
                        try
                        {
                            MemoryStream stream = new MemoryStream(mybytes);
                            watermark.Image = System.Drawing.Image.FromStream(stream); ;

                        }
                        catch (Exception ex)
                        {

                        }
                        finally { mybytes = null; }


                        watermark.ImageSize = FastReport.WatermarkImageSize.Stretch;
                        page.Watermark = watermark;


                    }
                    // Appends this invoice to the pages already prepared in MergedReport, with the
                    // watermark in place when one was set.
                    MergedReport.Prepare(true);

                }
                else
                {
                    if (showpreview)
                    {


                        // Only this preview path and the two preview calls above produce a
                        // non-null result.
                        return PreviewReport(x, usereport);

                    }
                    else
                    {
                        ShowReport(x, usereport);

                    }

                }


            }
            catch (Exception ex)
            {

                // Any failure while loading, checking or printing is shown to the user, and the
                // method then returns what result holds, normally null.
                MessageBox.Show(ex.Message);
            }

            return result;
        }

    }




}
