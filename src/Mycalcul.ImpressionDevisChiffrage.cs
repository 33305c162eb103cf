/*
 * Builds and prints two kinds of documents, a quote (cdevis) and a costing (chiffrage), through
 * FastReport. Each print method loads the document with its lines, builds any tax and subtotal
 * rows, and packs everything into one MyMasterObjectSource together with the company record and an
 * e-mail address and subject. It then picks a stored layout from masterreports by its libelle and
 * hands both to PreviewReport or ShowReport. Only the preview path returns a Report; printing
 * directly returns null. Any exception is shown in a message box and also yields null.
 */
using FastReport;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace Galvalia
{
    public static partial class mycalcul
    {
        /// <summary>
        /// Prints a quote. proformat chooses the pro forma layouts over the quote layouts.
        /// showpreview true returns the built Report; false shows it and returns null. A deviseid
        /// that is null or 1 counts as the local-currency case, which is the only case that gets
        /// tax and subtotal rows.
        /// </summary>
        public static Report PrintMycdevis(cdevis mycdevisp, bool proformat, bool showpreview = false)
        {
            Report myreport = null;
            try
            {
                // Works on the object GetdevisInfoToPrint returns, not on the argument. The
                // argument is used again only for the e-mail subject number.
                var mycdevis = GetdevisInfoToPrint(mycdevisp);
                // Fills the shared unit list on first use and reuses it on later calls.
                if (mydbinit.myunites==null)
                {
                    mydbinit.myunites = mycontext.unites.AsNoTracking().ToList();
                }
                var lsdetcdevis = mycdevis.cdevisdets;
                // The taxe1 and taxe2 variables keep the values of the last group seen, while
                // vtaxe1 and vtaxe2 add up all groups. The subtotal section below reads both
                // kinds.
                decimal basetaxe1 = 0,vtaxe1=0,tauxtaxe1=0,valeurtaxe1=0,basetaxe2=0,tauxtaxe2=0,valeurtaxe2=0,vtaxe2=0;
                var isdevise = true;
                var lssoustaxes = new ObservableCollection<MySousTaxe>();
                if (mycdevis.deviseid is null || mycdevis.deviseid == 1)
                {
                    isdevise = false;
                }
                if (isdevise==false)
                {
                    isdevise = false;
                    // Groups the lines with a nonzero taxe1 by rate. Each group gives one "DC"
                    // row: the base is the sum of totalhtnet and the tax is the sum of vtaxe1.
                    var reqval1 = (from v in lsdetcdevis where v.taxe1 > 0 group v by v.taxe1 into g select new { basetaxe1 = g.Sum(v=> v.totalhtnet), tauxtaxe1 = g.Key, valeurtaxe1 = g.Sum(v => v.vtaxe1) }).ToList();
                    // i numbers the tax rows across all three groupings, so "DC" rows come first,
                    // then "Fodec", then "TVA", with priorite 1, 2, 3 and so on.
                    var i = 0;
                    foreach (var x in reqval1)
                    {
                        i++;
                        basetaxe1 = x.basetaxe1;
                        tauxtaxe1 = x.tauxtaxe1;
                        valeurtaxe1 = x.valeurtaxe1;
                        // Because only rates above zero were grouped, tauxtaxe1 ends above zero
                        // exactly when at least one "DC" group exists. The subtotal checks rely on
                        // this.
                        vtaxe1 = vtaxe1 + valeurtaxe1;
                        lssoustaxes.Add(new MySousTaxe { libelle = "DC", base_taxe = basetaxe1, taux = tauxtaxe1, taxe = valeurtaxe1,priorite=i });
                      
                    }
                    // Same grouping for taxe2, which gives the "Fodec" rows. The rate is never
                    // zero here, so the division below cannot fail.
                    var reqval2 = (from v in lsdetcdevis where v.taxe2 > 0 group v by v.taxe2 into g select new  { basetaxe2 = g.Sum(v => v.totalhtnet), tauxtaxe2 = g.Key, valeurtaxe2 = g.Sum(v => v.vtaxe2) }).ToList();
                    foreach (var x in reqval2)
                    {
                        i++;
                        basetaxe2 = x.basetaxe2;
                        tauxtaxe2 = x.tauxtaxe2;
                        valeurtaxe2 = x.valeurtaxe2;
                        vtaxe2 = vtaxe2 + valeurtaxe2;
                        // The printed base is worked back from the tax and the rate, not taken
                        // from the summed line totals. For example, a tax of 10 at rate 1 gives
                        // 10*100/1 = 1000, which replaces a summed base of 1000.004.
                        decimal Mybasetaxelocal = (valeurtaxe2 * 100) / tauxtaxe2;
                        if (Mybasetaxelocal != basetaxe2)
                        {
                            basetaxe2 = Mybasetaxelocal;
                        }

                        lssoustaxes.Add(new MySousTaxe { libelle = "Fodec", base_taxe = basetaxe2, taux = tauxtaxe2, taxe = valeurtaxe2,priorite=i });
                        
                    }
                    // TVA groups every line, rate 0 included, and takes the base as TTC minus TVA.
                    // For example, 119 TTC with 19 TVA gives a base of 100.
                    var reqval3 = (from v in lsdetcdevis group v by v.tva into g select new { basetva = g.Sum(v => v.totalttcnet) - g.Sum(v => v.vtva), tauxtva = g.Key, valeurtva = g.Sum(v => v.vtva) }).ToList();
                    foreach (var x in reqval3)
                    {
                        i++;
                        lssoustaxes.Add(new MySousTaxe { libelle = "TVA", base_taxe = x.basetva, taux = x.tauxtva, taxe = x.valeurtva, priorite =i});
                       
                        
                    }

                }
                // In the foreign-currency case this list stays empty, and so does the tax list.
                var lstsoustotals = new ObservableCollection<MySousTotal>();
                if (isdevise == false)
                {
                    var k = 0;
                    // The bilingual layout numbers its rows one after another through k, so
                    // skipped rows leave no gaps. For example, with a discount and a stamp duty
                    // the order is 0 Total HT, 1 Remise, 2 Total after discount, 3 Total TVA, 4
                    // Timbre, 5 Net.
                    if (mydbinit.ISPrintarabe == true)
                    {
                        string myarabellib = "Total HT الجملة قبل الأداء";
                        lstsoustotals.Add(new MySousTotal { libelle = myarabellib, montant = mycdevis.totalbrutht ,priorite=k});
                        decimal totalhtapsremise = mycdevis.totalbrutht;
                        if (mycdevis.remise > 0)
                        {
                            k++;
                            myarabellib = "Remise التخفيض";
                            lstsoustotals.Add(new MySousTotal { libelle = myarabellib, montant = mycdevis.vremise ,priorite=k});
                            totalhtapsremise= mycdevis.totalnetht;
                            k++;
                            myarabellib = "Total aprés Remise الجملة بعد التخفيض";
                            lstsoustotals.Add(new MySousTotal { libelle = myarabellib, montant = mycdevis.totalnetht,priorite=k });
                        }
                        // True only when some line carried a taxe1 rate, as set by the grouping
                        // above.
                        if (tauxtaxe1>0)
                        {
                            k++;
                            lstsoustotals.Add(new MySousTotal { libelle = "Total DC", montant = vtaxe1 ,priorite=k});
                        }
                        if (tauxtaxe2 > 0)
                        {
                            k++;
                            myarabellib = "Fodec  الفوداك";
                            lstsoustotals.Add(new MySousTotal { libelle = myarabellib, montant = vtaxe2 ,priorite= k });
                        }
                        // The subtotal before TVA is the net total plus both summed extra taxes.
                        // It is shown only when at least one of those taxes exists.
                        if (tauxtaxe1 > 0 || tauxtaxe2 > 0)
                        {
                            totalhtapsremise = mycdevis.totalnetht + vtaxe1 + vtaxe2;
                            k++;
                            myarabellib = "Total H.TVA الجملة قبل ق.م";
                            lstsoustotals.Add(new MySousTotal { libelle = myarabellib, montant = totalhtapsremise, priorite=k });
                        }
                        k++;
                        myarabellib = "Total TVA جملة ق.م";
                        lstsoustotals.Add(new MySousTotal { libelle = myarabellib, montant = mycdevis.totaltva,priorite=k });
                        if (mycdevis.droittimbre > 0)
                        {
                            k++;
                            myarabellib = "Timbre ط.الجبائي";
                            lstsoustotals.Add(new MySousTotal { libelle = myarabellib, montant = mycdevis.droittimbre ,priorite=k});
                        }
                        k++;
                        myarabellib = "Net à Payer الصافي للدفع";
                        lstsoustotals.Add(new MySousTotal { libelle = myarabellib, montant = mycdevis.totalttc ,priorite=k});
                    }
                    else
                    {
                        // The single-language layout uses fixed priorities 0 to 7 and leaves gaps
                        // for rows it skips. With no discount, extra tax or stamp, the rows are 0,
                        // 5 and 7.
                        lstsoustotals.Add(new MySousTotal { libelle = "Total HT", montant = mycdevis.totalbrutht,priorite=0 });
                        if (mycdevis.remise > 0)
                        {
                            lstsoustotals.Add(new MySousTotal { libelle = "Remise", montant = mycdevis.vremise,priorite=1 });
                        }
                        if (mycdevis.remise > 0)
                        {
                            lstsoustotals.Add(new MySousTotal { libelle = "TotalNet HT", montant = mycdevis.totalnetht, priorite=2 });
                        }
                        if (tauxtaxe1 > 0)
                        {
                            lstsoustotals.Add(new MySousTotal { libelle = "Total DC", montant = vtaxe1 ,priorite=3});
                        }
                        if (tauxtaxe2 > 0)
                        {
                            lstsoustotals.Add(new MySousTotal { libelle = "Total Fodec", montant = vtaxe2 ,priorite=4});
                        }
                        lstsoustotals.Add(new MySousTotal { libelle = "Total TVA", montant = mycdevis.totaltva ,priorite=5});
                        if (mycdevis.droittimbre > 0)
                        {
                            lstsoustotals.Add(new MySousTotal { libelle = "Timbre", montant = mycdevis.droittimbre ,priorite=6});
                        }
                        lstsoustotals.Add(new MySousTotal { libelle = "Net à Payer", montant = mycdevis.totalttc ,priorite=7});
                    }
                }
                // When this option is on, each line gets the last net unit price charged to this
                // client for its product. If showjournal finds none, it returns 0, and the line
                // falls back to its own unit price.
                if (mydbinit.printderniervente == true)
                {
                    foreach (var x in lsdetcdevis)
                    {
                        x.dernierhtnet = showjournal(x.produitid, mycdevis.client.clientid);
                        if (x.dernierhtnet == 0)
                        {
                            // A quantity of zero gives 0, so there is no division.
                            x.dernierhtnet = x.qte != 0 ? x.totalhtnet / x.qte : 0;
                        }
                    }
                }

                // The report expects a collection, so the single quote is wrapped in a one-item
                // list.
                var lsparams = new ObservableCollection<cdevis>();
                lsparams.Add(mycdevis);
                var mymaster = new MyMasterObjectSource();
                mymaster.cdeviss = lsparams;
                mymaster.detcdevis = lsdetcdevis;
                mymaster.SousTotal = lstsoustotals;
                mymaster.SousTaxe = lssoustaxes;
                mymaster.mysociete = mydbinit.mysociete;
                // The e-mail address is set only when the client exists and has a non-empty
                // address; otherwise paramsemail keeps whatever MyMasterObjectSource starts with.
                if (mycdevis.client is not null)
                {

                    if (string.IsNullOrEmpty(mycdevis.client.email) == false)
                    {
                        mymaster.paramsemail = mycdevis.client.email;
                    }
                }
                mymaster.paramsemailsubject = "Devis " + mycdevisp.cdevisnumero.ToString();
                if (isdevise == true)
                {
                    // FirstOrDefault returns null when no currency row matches this id.
                    var devise = mycontext.devises.Where(x => x.deviseid == mycdevis.deviseid).FirstOrDefault();
                    // The amount written out in words adds the three import values to the total
                    // TTC and rounds it to 3 decimals. For example, 1000.1234 + 10 + 0 + 0 becomes
                    // 1010.123.
                    var myvaleur = mycdevis.totalttc + mycdevis.valeurimport1 + mycdevis.valeurimport2 + mycdevis.valeurimport3;
                    myvaleur = decimal.Round(myvaleur, 3);
                    mymaster.Totalenlettre = ConvertisseurNombreEnLettre.NumberConverted(decimal.Parse(myvaleur.ToString("0.000")), devise);
                    mymaster.paramdecimal = myvaleur;


                    if (proformat == true)
                    {
                        // Only the currency whose libelle is exactly "Dollars" gets its own pro
                        // forma layouts. Every other currency uses "proformat_devise".
                        if (devise.libelle == "Dollars")
                        {
                            var libetat = "proformat_dollar";

                            // A langueid above zero switches to the English dollar layout. It also
                            // replaces the words built above with the result of
                            // NumberToWordsConverter.
                            if (mycdevis.langueid > 0)
                            {
                                libetat = "proformat_dollar_anglais";
                                decimal myvalue = decimal.Parse(myvaleur.ToString("0.000"));
                                var resultInWords2 = NumberToWordsConverter.ConvertAmountToWords(myvalue);
                                mymaster.Totalenlettre = resultInWords2;
                            }
                            var myetatproforma = mycontext.masterreports.AsNoTracking().Where(x => x.libelle == libetat).FirstOrDefault();
                            if (showpreview == true)
                            {
                                myreport = PreviewReport(mymaster, myetatproforma);
                            }
                            else
                            {
                                ShowReport(mymaster, myetatproforma);
                            }
                        }
                        else
                        {
                            var myetatproforma = mycontext.masterreports.AsNoTracking().Where(x => x.libelle == "proformat_devise").FirstOrDefault();
                            if (showpreview == true)
                            {
                                myreport = PreviewReport(mymaster, myetatproforma);
                            }
                            else
                            {
                                ShowReport(mymaster, myetatproforma);
                            }
                        }
                    }
                    else
                    {
                        // A foreign-currency quote that is not pro forma uses the shared
                        // myetatcdevis layout, like a local one.
                        if (showpreview == true)
                        {
                            myreport = PreviewReport(mymaster, myetatcdevis);
                        }
                        else
                        {
                            ShowReport(mymaster, myetatcdevis);
                        }
                    }

                }

                else
                {
                    // The local-currency words start from the total TTC alone; the pro forma
                    // branch below overwrites them.
                    mymaster.Totalenlettre = ConvertisseurNombreEnLettre.NumberConverted(decimal.Parse(mycdevis.totalttc.ToString("0.000")));
                    if (proformat == true)
                    {
                        var myetatproforma = mycontext.masterreports.AsNoTracking().Where(x => x.libelle == "proformat_dinar").FirstOrDefault();

                        // When modeprintremise is on and the quote has no discount, the layout
                        // without a discount column is used. This happens only if that report row
                        // exists; otherwise the default layout stays.
                        if (mydbinit.modeprintremise > 0 && mycdevis.remise == 0)
                        {
                            var myetatpropsansremise = mycontext.masterreports.AsNoTracking().Where(x => x.libelle == "proformat_dinar_sansremise").FirstOrDefault();
                            if (myetatpropsansremise != null)
                            {
                                myetatproforma = myetatpropsansremise;
                            }
                        }


                        // The pro forma amount, like the currency case, includes the three import
                        // values and is rounded to 3 decimals before it is turned into words.
                        var myvaleur = mycdevis.totalttc + mycdevis.valeurimport1 + mycdevis.valeurimport2 + mycdevis.valeurimport3;
                        myvaleur = decimal.Round(myvaleur, 3);
                        mymaster.Totalenlettre = ConvertisseurNombreEnLettre.NumberConverted(decimal.Parse(myvaleur.ToString("0.000")));
                        mymaster.paramdecimal = myvaleur;
                        if (showpreview == true)
                        {
                            myreport = PreviewReport(mymaster, myetatproforma);
                        }
                        else
                        {
                            ShowReport(mymaster, myetatproforma);
                        }
                    }
                    else
                    {
                        // Starts from the shared quote layout and replaces it only when the
                        // no-discount variant applies and exists.
                        var myetatdevis = myetatcdevis;

                        if (mydbinit.modeprintremise > 0 && mycdevis.remise == 0)
                        {
                            var myetatcdevsansremise = mycontext.masterreports.AsNoTracking().Where(x => x.libelle == "cdevis_sansremise").FirstOrDefault();
                            if (myetatcdevsansremise != null)
                            {
                                myetatdevis = myetatcdevsansremise;
                            }
                        }

                        if (showpreview == true)
                        {
                            myreport = PreviewReport(mymaster, myetatdevis);
                        }
                        else
                        {
                            ShowReport(mymaster, myetatdevis);
                        }
                    }
                }

                return myreport ;
            }
            catch (Exception ex)
            {
                // Errors are shown to the user instead of being thrown, so callers see null both
                // on failure and on a print without preview.
                MessageBox.Show(ex.Message);
                return null;
            }



        }

        /// <summary>
        /// Prints a costing with the same flow as a quote, but with no tax or subtotal rows. lsprod
        /// is passed on to GetchiffrageInfoToPrint and also chooses the layout.
        /// </summary>
        public static Report PrintMychiffrage(chiffrage mycdevisp, bool nonvalorise, bool showpreview = false, List<detchiffrage> lsprod = null)
        {
            Report myreport = null;
            try
            {
                var mycdevis = GetchiffrageInfoToPrint(mycdevisp, lsprod);
                if (mydbinit.myunites == null)
                {
                    mydbinit.myunites = mycontext.unites.AsNoTracking().ToList();
                }
                var lsdetchiffrage = mycdevis.detchiffrages;
                // Both summary lists are given to the report empty.
                var lssoustaxes = new ObservableCollection<MySousTaxe>();

                var lssoustotals = new ObservableCollection<MySousTotal>();

                var lsparams = new ObservableCollection<chiffrage>();
                lsparams.Add(mycdevis);

                var mymaster = new MyMasterObjectSource();
                mymaster.chiffrages = lsparams;
                mymaster.detchiffrages = lsdetchiffrage;
                mymaster.SousTotal = lssoustotals;
                mymaster.SousTaxe = lssoustaxes;
                mymaster.mysociete = mydbinit.mysociete;

                if (mycdevis.client is not null)
                {
                    if (string.IsNullOrEmpty(mycdevis.client.email) == false)
                    {
                        mymaster.paramsemail = mycdevis.client.email;
                    }
                }
                // The subject number comes from the argument, not from the loaded copy.
                mymaster.paramsemailsubject = "Chiffrage " + mycdevisp.chiffragenumero.ToString();

                // The layout is chosen as follows. A valued costing uses "chiffrage_entete". A
                // non-valued one uses "chiffrage_nv" when lsprod is null and
                // "fichesuiviechiffrage" when a product list is given.
                var libetat = "chiffrage_entete";

                if (nonvalorise == true)
                {
                    if (lsprod == null)
                    {
                        libetat = "chiffrage_nv";
                    }
                    else
                    {
                        libetat = "fichesuiviechiffrage";
                    }
                }
                // If no report has this libelle, the result is null and is still passed on to the
                // preview or show call.
                var myetatxchiffrage = mycontext.masterreports.AsNoTracking().Where(x => x.libelle == libetat).FirstOrDefault();

                if (showpreview == true)
                {
                    myreport = PreviewReport(mymaster, myetatxchiffrage);
                }
                else
                {
                    ShowReport(mymaster, myetatxchiffrage);
                }
                return myreport;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return null;
            }

        }


        /// <summary>
        /// Returns the net unit price from this client's most recent delivery line or invoice line
        /// for the product, whichever document has the later date. It returns 0 when nothing is
        /// found or when anything fails.
        /// </summary>
        private static decimal showjournal(long prodid, long Myclientid)
        {

            try
            {
               
                    decimal myprix = 0;
                    // A product id of 0 is treated as "no product", and no query is run.
                    if (prodid == 0)
                    {
                        return 0;
                    }
                    // Takes the newest delivery line by delivery date and, in the same way, the
                    // newest invoice line by invoice date, both filtered on product and client.
                    var mycblproduit = detcbl.GetProduitInfo(mycontext.detcbls.AsNoTracking().Where(x => x.produitid == prodid && x.cbl.clientid == Myclientid).OrderByDescending(x => x.cbl.cbldate)).FirstOrDefault();
                    var mytvainfo = detcfacture.GetProduitInfo(mycontext.detcfactures.AsNoTracking().Where(x => x.produitid == prodid && x.cfacture.clientid == Myclientid).OrderByDescending(x => x.cfacture.cfacturedate)).FirstOrDefault();
                    if (mycblproduit != null)
                    {
                        // Unit price is totalhtnet divided by qte. A qte of 0 throws on decimal
                        // division, which the catch below turns into 0.
                        myprix = mycblproduit.totalhtnet / mycblproduit.qte;
                    }
                    if (mytvainfo != null)
                    {
                        if (mycblproduit != null)
                        {
                            // The invoice price wins only when the invoice date is strictly later;
                            // on equal dates the delivery price is kept.
                            if (mytvainfo.cfacture.cfacturedate > mycblproduit.cbl.cbldate)
                            {
                                myprix = mytvainfo.totalhtnet / mytvainfo.qte;
                            }
                        }
                        else
                        {
                            myprix = mytvainfo.totalhtnet / mytvainfo.qte;
                        }
                    }



                    return myprix;
               

            }
            catch (Exception)
            {

                // Any failure, a zero quantity included, returns 0, which the caller reads as "no
                // earlier price".
                return 0;
            }



        }
    }
}
