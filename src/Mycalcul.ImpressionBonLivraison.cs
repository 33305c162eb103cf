/*
 * Builds and prints a delivery note. PrintMycbl loads the note with GetblInfoToPrint and may merge
 * its lines by product. It then works out the DC, Fodec and TVA rows and the subtotal rows, and
 * packs them with the company, the payments and the amount in words into one MyMasterObjectSource.
 * Settings come from mydbinit, and templates and payments come from mycontext. The chosen
 * masterreport goes to PreviewReport, to ShowReport or to the shared MergedReport, and only the
 * preview paths return a report; other paths, and any exception shown in a message box, yield
 * null.
 */
using FastReport;
using FastReport.Export.Email;
using Galvalia.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.EntityFrameworkCore;
using Application = System.Windows.Application;
using Clipboard = System.Windows.Clipboard;
using Control = System.Windows.Controls.Control;
using DataFormats = System.Windows.DataFormats;
using DataObject = System.Windows.DataObject;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using Image = System.Windows.Controls.Image;
using MessageBox = System.Windows.MessageBox;

namespace Galvalia
{
    public static partial class mycalcul
    {
        /// <summary>
        /// Imprime un document de type 'mycbl' (bon de livraison) avec les informations spécifiées.
        /// </summary>
        /// <param name="mycblp">L'objet 'mycbl' à imprimer.</param>
        /// <param name="sansprix">Indique s'il faut imprimer sans les prix (facultatif).</param>
        /// <param name="showpreview">Indique s'il faut afficher une prévisualisation avant l'impression (facultatif).</param>
        /// <param name="ismultiple">Indique s'il s'agit d'une impression multiple (facultatif).</param>
        /// <param name="issortie">Indique s'il s'agit d'une sortie (facultatif).</param>
        /// <returns>Un objet 'FastReport.Report' représentant le rapport généré.</returns>
        public static FastReport.Report PrintMycbl(cbl mycblp, bool sansprix = false, bool showpreview = false, bool ismultiple = false, bool issortie = false)
        {
            // rp is set only by the two preview branches, so it stays null after ShowReport, after
            // batch printing and when an exception is caught.
            FastReport.Report rp = null;
            try
            {
                // Everything below reads the copy returned by GetblInfoToPrint, never mycblp
                // itself.
                cbl mycbl = GetblInfoToPrint(mycblp);

                // mydet is the note's own line collection, and it goes to the report unchanged
                // when no grouping applies or nothing merges.
                ObservableCollection<detcbl> mydet = mycbl.detcbls;
                ObservableCollection<detcbl> mydet2;

                if (mydbinit.Istaillecouleur)
                {
                    // Size/colour mode merges lines per product and net TTC price, so one product
                    // at two prices gives two rows. Quantities, totals and tax amounts are summed,
                    // while unit prices and rates come from the group's first line. dtcts keeps
                    // the original lines that have a produit2id, sorted by produit2.ordree.
                    // Example: two lines of one product at the same price, with qte 2 and 3,
                    // become one row with qte 5.
                    mydet2 = new ObservableCollection<detcbl>(mydet.GroupBy(v => new { v.produitid, v.ttcnet }).Select(x => new detcbl()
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
                        dtcts = new ObservableCollection<detcbl>(mydet.Where(vv => vv.produitid == x.Key.produitid && vv.ttcnet == x.Key.ttcnet && vv.produit2id.HasValue).OrderBy(cc => cc.produit2.ordree)),

                    }));
                }
                else if (mydbinit.isregroupeqte)
                {
                    // Quantity-grouping mode merges on product alone, and each per-product field
                    // is copied from the first line of that product in mydet.
                    IEnumerable<detcbl> query = mydet.GroupBy(v => new { v.produitid }).Select(x => new detcbl()
                    {
                        produitid = x.Key.produitid,
                        produit = mydet.Where(cc => cc.produitid == x.Key.produitid).FirstOrDefault().produit,
                        qte = x.Sum(j => j.qte),
                        totalht = x.Sum(j => j.totalht),
                        totalhtnet = x.Sum(j => j.totalhtnet),
                        tva = mydet.Where(cc => cc.produitid == x.Key.produitid).FirstOrDefault().tva,
                        ht = mydet.Where(cc => cc.produitid == x.Key.produitid).FirstOrDefault().ht,
                        ttc = mydet.Where(cc => cc.produitid == x.Key.produitid).FirstOrDefault().ttc,
                        ttcnet = mydet.Where(cc => cc.produitid == x.Key.produitid).FirstOrDefault().ttcnet,
                        description = mydet.Where(cc => cc.produitid == x.Key.produitid).FirstOrDefault().description,
                        taxe1 = mydet.Where(cc => cc.produitid == x.Key.produitid).FirstOrDefault().taxe1,
                        taxe2 = mydet.Where(cc => cc.produitid == x.Key.produitid).FirstOrDefault().taxe2,
                        remise = mydet.Where(cc => cc.produitid == x.Key.produitid).FirstOrDefault().remise,
                        vtva = x.Sum(j => j.vtva),
                        vtaxe1 = x.Sum(j => j.vtaxe1),
                        vtaxe2 = x.Sum(j => j.vtaxe2),
                        vtaxe3 = x.Sum(j => j.vtaxe3),
                        vtaxe4 = x.Sum(j => j.vtaxe4),
                        totalttc = x.Sum(j => j.totalttc),
                        totalttcnet = x.Sum(j => j.totalttcnet),
                        unite = mydet.Where(cc => cc.produitid == x.Key.produitid).FirstOrDefault().unite
                    });
                    // The query is deferred, so Count() runs it here and the collection
                    // constructor runs it again. Equal counts mean no product occurs twice, so the
                    // original lines are kept with all their fields.
                    if (mydet.Count == query.Count())
                    {
                        mydet2 = mydet;
                    }
                    else
                    {
                        mydet2 = new ObservableCollection<detcbl>(query);
                    }
                }
                else
                {
                    // With neither grouping setting, the lines print as stored.
                    mydet2 = mydet;
                }
                // After the loops below, each rate variable holds only the last group's rate.
                // Later code uses a rate above zero only as a sign that at least one DC or Fodec
                // group existed, while mytotaltaxe1 and mytotaltaxe2 carry the sums.
                decimal mybasetaxe1 = 0;
                decimal mytotaltaxe1 = 0;
                decimal mytauxtaxe1 = 0;
                decimal myvaltaxe1 = 0;
                decimal mybasetaxe2 = 0;
                decimal mytauxtaxe2 = 0;
                decimal myvaltaxe2 = 0;
                decimal mytotaltaxe2 = 0;

                bool isbls = false;
                // These are the tax breakdown rows. priorite runs on across all three loops, so DC
                // rows come first, then Fodec, then TVA.
                ObservableCollection<MySousTaxe> mysoustaxes = new ObservableCollection<MySousTaxe>();
                if (sansprix == false)
                {
                    // DC gives one row per non-zero taxe1 rate. Its base is the sum of net HT and
                    // its value is the sum of vtaxe1. Example: lines with net HT 400 and 600 at
                    // rate 1 give a base of 1000.
                    var query = mydet2.Where(x => x.taxe1 > 0).GroupBy(v => v.taxe1).Select(g => new { basetaxe1 = g.Sum(v => v.totalhtnet), tauxtaxe1 = g.Key, valeurtaxe1 = g.Sum(v => v.vtaxe1) });
                    int priorite = 0;
                    foreach (var query2 in query)
                    {
                        priorite++;
                        mybasetaxe1 = query2.basetaxe1;
                        mytauxtaxe1 = query2.tauxtaxe1;
                        myvaltaxe1 = query2.valeurtaxe1;
                        mytotaltaxe1 += myvaltaxe1;
                        mysoustaxes.Add(new MySousTaxe() { libelle = "DC", base_taxe = mybasetaxe1, taux = mytauxtaxe1, taxe = myvaltaxe1, priorite = priorite });
                    }

                    foreach (var x in mydet2.Where(x => x.taxe2 > 0).GroupBy(v => v.taxe2).Select(g => new { basetaxe2 = g.Sum(v => v.totalhtnet), tauxtaxe2 = g.Key, valeurtaxe2 = g.Sum(v => v.vtaxe2) }))
                    {
                        priorite++;
                        mybasetaxe2 = x.basetaxe2;
                        mytauxtaxe2 = x.tauxtaxe2;
                        myvaltaxe2 = x.valeurtaxe2;
                        mytotaltaxe2 += myvaltaxe2;
                        // The Fodec base is recomputed from this rate's own tax. Example: a tax
                        // of 10 at rate 1 gives a base of 1000. A rate key is always above zero
                        // here, so the division cannot fail.
                        decimal baseht = (myvaltaxe2 * 100) / mytauxtaxe2;
                        // When the recomputed base differs from the summed net HT, the recomputed
                        // one is printed, so the row always satisfies base × rate / 100 = tax.
                        if (baseht != mybasetaxe2)
                        {
                            mybasetaxe2 = baseht;
                        }

                        mysoustaxes.Add(new MySousTaxe() { libelle = "Fodec", base_taxe = mybasetaxe2, taux = mytauxtaxe2, taxe = myvaltaxe2, priorite = priorite });
                    }
                    // TVA groups by every rate, zero included, and its base is net TTC minus TVA.
                    // Example: net TTC 119 with TVA 19 at rate 19 gives a base of 100.
                    foreach (var x in mydet2.GroupBy(k => k.tva).Select(m => new { basetva = m.Sum(j => j.totalttcnet) - m.Sum(j => j.vtva), tauxtva = m.Key, valeurtva = m.Sum(j => j.vtva) }).ToList())
                    {
                        priorite++;
                        mysoustaxes.Add(new MySousTaxe() { libelle = "TVA", base_taxe = x.basetva, taux = x.tauxtva, taxe = x.valeurtva, priorite = priorite });
                    }
                }

                ObservableCollection<MySousTotal> mySousTotals = new ObservableCollection<MySousTotal>();
                // Subtotal rows exist only when prices are printed, and the report orders them by
                // priorite.
                if (sansprix == false && isbls == false)
                {
                    int compt = 0;
                    // These are bilingual labels. compt rises only when a row is added, so the
                    // priorities stay consecutive.
                    if (mydbinit.ISPrintarabe)
                    {
                        string libtot = "Total HT الجملة قبل الأداء";
                        mySousTotals.Add(new MySousTotal() { libelle = libtot, montant = mycbl.totalbrutht, priorite = compt });

                        // basetva starts at gross HT and becomes net HT after a discount. It is
                        // printed only in the "Total H.TVA" row.
                        decimal basetva = mycbl.totalbrutht;

                        if (mycbl.remise > 0)
                        {
                            compt++;
                            libtot = "Remise التخفيض";
                            mySousTotals.Add(new MySousTotal() { libelle = libtot, montant = mycbl.vremise, priorite = compt });

                            basetva = mycbl.totalnetht;
                            compt++;
                            libtot = "Total aprés Remise الجملة بعد التخفيض";
                            mySousTotals.Add(new MySousTotal() { libelle = libtot, montant = mycbl.totalnetht, priorite = compt });
                        }

                        if (mytauxtaxe1 > 0)
                        {
                            compt++;
                            mySousTotals.Add(new MySousTotal() { libelle = "Total DC", montant = mytotaltaxe1, priorite = compt });
                        }

                        if (mytauxtaxe2 > 0)
                        {
                            compt++;
                            libtot = "Fodec  الفوداك";
                            mySousTotals.Add(new MySousTotal() { libelle = libtot, montant = mytotaltaxe2, priorite = compt });
                        }

                        if (mytauxtaxe1 > 0 || mytauxtaxe2 > 0)
                        {
                            // The base before TVA adds DC and Fodec to net HT. Example: net HT
                            // 1000, DC 10 and Fodec 7 give 1017.
                            basetva = mycbl.totalnetht + mytotaltaxe1 + mytotaltaxe2;
                            compt++;
                            libtot = "Total H.TVA الجملة قبل ق.م";
                            mySousTotals.Add(new MySousTotal() { libelle = libtot, montant = basetva, priorite = compt });
                        }
                        compt++;
                        libtot = "Total TVA جملة ق.م";
                        mySousTotals.Add(new MySousTotal() { libelle = libtot, montant = mycbl.totaltva, priorite = compt });
                        compt++;
                        libtot = "Net à Payer الصافي للدفع";
                        mySousTotals.Add(new MySousTotal() { libelle = libtot, montant = mycbl.totalttc, priorite = compt });
                    }
                    else
                    {
                        // Fixed priorities 0 to 6 keep the order, and rows that are skipped leave
                        // gaps in the numbering.
                        mySousTotals.Add(new MySousTotal() { libelle = "Total HT", montant = mycbl.totalbrutht, priorite = 0 });
                        if (mycbl.remise > 0)
                        {
                            mySousTotals.Add(new MySousTotal() { libelle = "Remise", montant = mycbl.vremise, priorite = 1 });
                        }
                        if (mycbl.remise > 0)
                        {
                            mySousTotals.Add(new MySousTotal() { libelle = "TotalNet HT", montant = mycbl.totalnetht, priorite = 2 });
                        }
                        if (mytauxtaxe1 > 0)
                        {
                            mySousTotals.Add(new MySousTotal() { libelle = "Total DC", montant = mytotaltaxe1, priorite = 3 });
                        }
                        if (mytauxtaxe2 > 0)
                        {
                            mySousTotals.Add(new MySousTotal() { libelle = "Total Fodec", montant = mytotaltaxe2, priorite = 4 });
                        }
                        mySousTotals.Add(new MySousTotal() { libelle = "Total TVA", montant = mycbl.totaltva, priorite = 5 });
                        mySousTotals.Add(new MySousTotal() { libelle = "Net à Payer", montant = mycbl.totalttc, priorite = 6 });
                    }
                }

                // The data source takes collections, so the single note is wrapped in a
                // one-element list.
                ObservableCollection<cbl> mycbls = new ObservableCollection<cbl>();
                mycbls.Add(mycbl);
                MyMasterObjectSource myx = new MyMasterObjectSource();

                myx.cbls = mycbls;
                myx.detcbls = mydet2;
                myx.SousTotal = mySousTotals;
                myx.SousTaxe = mysoustaxes;
                myx.mysociete = mydbinit.mysociete;
                // Total TTC goes through a format and parse in the current culture, which rounds
                // it to three decimals before it becomes words. Example: 1234.5678 becomes
                // 1234.568.
                myx.Totalenlettre = ConvertisseurNombreEnLettre.NumberConverted(decimal.Parse(mycbl.totalttc.ToString("0.000")));

                // Payments are attached only with prices and modeprintreglement 1. These are the
                // payments of typeid 2 linked to this note directly, plus those reached through
                // detail rows.
                if (sansprix == false && mydbinit.modeprintreglement == 1)
                {
                    ObservableCollection<creglement> myresult = new ObservableCollection<creglement>(creglement.GetfichesuivedetInfo(mycontext.creglements.AsNoTracking().Where(x => x.typeid == 2 && x.documentid == mycbl.cblid)));
                    // Each detail row points at a payment shared across documents. That payment is
                    // reloaded, and its amounts are replaced by this note's share, so only the
                    // part for this note is shown.
                    foreach (var ch2 in mycontext.creglementdets.AsNoTracking().Where(x => x.typeid == 2 && x.documentid == mycbl.cblid).ToList())
                    {
                        creglement creglement = creglement.GetfichesuivedetInfo(mycontext.creglements.AsNoTracking().Where(x => x.creglementid == ch2.creglementid)).FirstOrDefault();
                        creglement.montantnet = ch2.montant;
                        creglement.montant = ch2.montant;
                        creglement.montantrs = ch2.montantrs;
                        myresult.Add(creglement);
                    }
                    myx.creglements = myresult;
                }
                // The recipient is filled only when the client has a non-empty address, while the
                // subject is always set from the note number.
                if (mycbl.client != null)
                {
                    if (string.IsNullOrEmpty(mycbl.client.email) == false)
                    {
                        myx.paramsemail = mycbl.client.email;
                    }
                }
                myx.paramsemailsubject = "BL " + mycbl.cblnumero.ToString();
                // Without prices a fixed template is used.
                if (sansprix == true)
                {
                    if (showpreview == true)
                    {
                        rp = PreviewReport(myx, myetatcblsansprix);
                    }
                    else
                    {
                        ShowReport(myx, myetatcblsansprix);
                    }
                }
                else
                {
                    // Exit printing uses the stored "cbl_sortie" template, or the default one when
                    // it is missing. It always goes through ShowReport, whatever showpreview and
                    // ismultiple say.
                    if (issortie)
                    {
                        masterreport _myreport = mycontext.masterreports.AsNoTracking().Where(x => x.libelle == "cbl_sortie").FirstOrDefault();
                        if (_myreport == null)
                        {
                            _myreport = myetatcbl;
                        }
                        ShowReport(myx, _myreport);

                    }
                    else
                    {
                        masterreport _myreport = myetatcbl;
                        // When modeprintremise is above zero, a note with no discount uses
                        // "cbl_sansremise" if that template is stored.
                        if (mydbinit.modeprintremise > 0 && mycbl.remise == 0)
                        {
                            masterreport _myreport2 = mycontext.masterreports.AsNoTracking().Where(x => x.libelle == "cbl_sansremise").FirstOrDefault();
                            if (_myreport2 != null)
                            {
                                _myreport = _myreport2;
                            }
                        }
                        bool isexport = false;
                        // A currency id of 1, or no currency at all, counts as local; any other id
                        // marks an export.
                        if (mycbl.deviseid.HasValue)
                        {
                            if (mycbl.deviseid != 1)
                            {
                                isexport = true;
                            }
                        }
                        if (isexport == true)
                        {
                            // The export template name ends with the currency id, so id 3 gives
                            // "cbl_export3". The amount in words is redone in that currency, and
                            // the template chosen so far stays when no export template is stored.
                            string libetat = "cbl_export" + mycbl.deviseid;
                            devise mydevise = mycontext.devises.AsNoTracking().Where(x => x.deviseid == mycbl.deviseid).FirstOrDefault();
                            myx.Totalenlettre = ConvertisseurNombreEnLettre.NumberConverted(decimal.Parse(mycbl.totalttc.ToString("0.000")), mydevise);
                            masterreport _myreport2 = mycontext.masterreports.AsNoTracking().Where(x => x.libelle == libetat).FirstOrDefault();
                            if (_myreport2 != null)
                            {
                                _myreport = _myreport2;
                            }
                        }
                        if (ismultiple == false)
                        {
                            if (showpreview == true)
                            {
                                rp = PreviewReport(myx, _myreport);
                            }
                            else
                            {
                                ShowReport(myx, _myreport);

                            }
                        }
                        else
                        {

                            // In batch mode the data is registered under "MasterreportDB" and the
                            // template text is loaded into the shared MergedReport.
                            MergedReport.RegisterData(new List<MyMasterObjectSource>() { myx }, "MasterreportDB");
                            MergedReport.LoadFromString(_myreport.texteformat);
                            if (_myreport.arriereplan)
                            {
                                // A watermark is added only when the template asks for a
                                // background and modeprint is 0, and it stretches the company
                                // image over "Page1".
                                if (mydbinit.modeprint == 0)
                                {
                                    ReportPage page = (ReportPage)MergedReport.FindObject("Page1");
                                    Watermark watermark = new Watermark();
                                    watermark.Enabled = true;
                                    byte[] rawData = mydbinit.mysociete.imageback;
                                    try
                                    {
                                        // The stream is left open because GDI+ needs it for as
                                        // long as the image lives. If decoding fails, the
                                        // watermark is still attached, but with no image.
                                        System.IO.MemoryStream stream = new System.IO.MemoryStream(rawData);
                                        watermark.Image = System.Drawing.Image.FromStream(stream);
                                    }
                                    catch (Exception)
                                    {

                                    }
                                    finally
                                    {
                                        rawData = null;
                                    }

                                    // make it as big as possible
                                    watermark.ImageSize = WatermarkImageSize.Stretch;
                                    // set the Watermark object to the page
                                    page.Watermark = watermark;

                                }
                            }

                            // Prepare(true) appends pages to those MergedReport already holds, so
                            // successive calls build one combined document, and nothing is
                            // returned from here.
                            MergedReport.Prepare(true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is only shown, and the method then returns rp, which is null unless a
                // preview finished.
                MessageBox.Show(ex.Message);
            }
            return rp;
        }
    }
}
