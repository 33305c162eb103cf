/*
 * Prepares a delivery-note ticket and sends it to a report. It reloads the note and its lines, and
 * may merge the lines by product. It then builds per-rate tax rows (DC from taxe1, Fodec from
 * taxe2, TVA by tva rate) and a totals list, with French or French/Arabic labels. Everything is
 * packed into a MyMasterObjectSource and passed to ShowReportDirect with the "ticket001" template.
 * Settings in mydbinit drive the grouping, the labels and the printer, and the shared mycontext is
 * replaced on each call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
namespace Galvalia;

public static partial class mycalcul
{
    /// <summary>
    /// When sansprix is true, no tax or total rows are built, so the report gets both of those
    /// lists empty.
    /// </summary>
    public static void PrintMycblticket(cbl mycblp,  bool sansprix)
    {
        try
        {
            // Replaces the shared static context; the line query and the template lookup below
            // both run through this new instance.
            mycontext = new departmentContext();
            cbl mycbl = GetblInfoToPrint(mycblp);
            // The note's lines are sorted by ordre, and this order is the one the first-line
            // values are taken from when grouping.
            var mydet = new ObservableCollection<detcbl>(detcbl.GetProduitInfo(mycontext.detcbls.Where(x => x.cblid == mycbl.cblid)).OrderBy(x=>x.ordre));
            //Regrouper par produit si verrouiler
            if(mydbinit.isregroupeqte)
            {
                // Quantities and amounts are summed per product, while rates, unit prices, product
                // and unit come from the first line of that product. For example, lines qte
                // 2/totalht 10 and qte 3/totalht 15 become qte 5/totalht 25. Each group holds at
                // least one line, so FirstOrDefault finds a match.
                IEnumerable<detcbl> mydetmemo = mydet.GroupBy(v => new { v.produitid })
                    .Select(x => new detcbl
                    {
                        produitid = x.Key.produitid,
                        produit = mydet.Where(cc => cc.produitid == x.Key.produitid).FirstOrDefault().produit,
                        qte = x.Sum(j => j.qte),
                        totalht = x.Sum(j => j.totalht),
                        totalhtnet = x.Sum(j => j.totalhtnet),
                        tva = mydet.Where(cc => cc.produitid == x.Key.produitid).FirstOrDefault().tva,
                        ht = mydet.Where(cc => cc.produitid == x.Key.produitid).FirstOrDefault().ht,
                        ttc = mydet.Where(cc => cc.produitid == x.Key.produitid).FirstOrDefault().ttc,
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
                // From here on, both the tax breakdown and the report use the merged lines.
                mydet = new ObservableCollection<detcbl>(mydetmemo);
            }
            
            
            // After the loops, base1, taux1, base2 and taux2 hold the last group's values; taux1
            // or taux2 stays 0 only when no line has that tax.
            decimal base1 = 0; decimal dc = 0; decimal taux1 = 0; decimal montant_taxe1 = 0;
            decimal base2 = 0; decimal fodec = 0; decimal taux2 = 0; decimal montant_taxe2 = 0;
            decimal base3 = 0;
            //Calcul DC


            bool toutnetisZero = true;
            ObservableCollection<MySousTaxe> list = new ObservableCollection<MySousTaxe>();
            // The flag is reset to false at once, so the totals block below depends only on
            // sansprix.
            toutnetisZero = false;
                
            if(sansprix==false)
            {
                
                // Only lines with a positive taxe1 count; each distinct rate gives one DC row
                // whose base is the sum of totalhtnet.
                var myquery = mydet.Where(x => x.taxe1 > 0).GroupBy(v => v.taxe1)
                    .Select(g => new { basetaxe1 = g.Sum(v => v.totalhtnet), tauxtaxe1 = g.Key, valeurtaxe1 = g.Sum(v => v.vtaxe1) });
                // The ia counter runs across all three loops, so the priorities put DC rows first,
                // then Fodec, then TVA, numbered 1, 2, 3 and so on.
                int ia = 0;
                foreach (var item in myquery)
                {
                    ia++;
                    base1 = item.basetaxe1; //Sum
                    taux1 = item.tauxtaxe1; //key
                    montant_taxe1 = item.valeurtaxe1; //Sum sur vtaxe1
                    dc = dc + montant_taxe1;
                    list.Add(new MySousTaxe { libelle = "DC", base_taxe = base1, taux = taux1, taxe = montant_taxe1, priorite = ia });
                }
                //Calcul fodek

                var myquery2 = mydet.Where(x => x.taxe2 > 0).GroupBy(v => v.taxe2)
                    .Select(g => new { basetaxe2 = g.Sum(v => v.totalhtnet), tauxtaxe2 = g.Key, valeurtaxe2 = g.Sum(v => v.vtaxe2) });
                foreach (var re in myquery2)
                {
                    ia++;
                    base2 = re.basetaxe2; //Sum
                    taux2 = re.tauxtaxe2; //key
                    montant_taxe2 = re.valeurtaxe2; //Sum sur vtaxe2
                    fodec = fodec + montant_taxe2;
                    // The base is derived back from the amount and rate, and replaces the summed
                    // base when they differ. For example, 1.5 at rate 1 gives base 150. Division
                    // by zero cannot happen, since the query keeps only taxe2 > 0.
                    decimal testtotal = montant_taxe2 * 100 / taux2;
                    if (testtotal != base2)
                    {
                        base2 = testtotal;
                    }
                    list.Add(new MySousTaxe { libelle = "Fodec", base_taxe = base2, taux = taux2, taxe = montant_taxe2, priorite = ia });
                }
                // Every line is grouped here, including those with a zero tva rate. The base is
                // net TTC minus TVA: for example, 119 minus 19 gives 100.
                var myquery4 = mydet.GroupBy(k => k.tva)
                  .Select(m => new { basetva = m.Sum(j => j.totalttcnet) - m.Sum(j => j.vtva), tauxtva = m.Key, valeurtva = m.Sum(j => j.vtva) }).ToList();

                foreach (var mm in myquery4)
                {
                    base3 = mm.basetva;
                    ia++;
                    
                    list.Add(new MySousTaxe { libelle = "TVA", base_taxe = mm.basetva, taux = mm.tauxtva, taxe = mm.valeurtva, priorite = ia });
                }
            }
            
            //Totaux
            ObservableCollection<MySousTotal> totallist = new ObservableCollection<MySousTotal>();
            if (sansprix==false && toutnetisZero==false)
            {
                // The ord counter gives consecutive priorities only to the rows actually added.
                int ord = 0;
                if (mydbinit.ISPrintarabe)
                {
                    var unicode = "Total HT الجملة قبل الأداء";
                    totallist.Add(new MySousTotal { libelle = unicode, montant = mycbl.totalbrutht, priorite = ord });

                    // Without a discount or DC/Fodec, this stays the gross HT. With a discount it
                    // becomes the net HT, and with either tax it becomes the net HT plus dc plus
                    // fodec.
                    decimal totalnethtfinal = mycbl.totalbrutht;
                    if (mycbl.remise > 0)
                    {
                        ord += 1;
                        unicode = "Remise التخفيض";
                        totallist.Add(new MySousTotal { libelle = unicode, montant = mycbl.vremise, priorite = ord });
                        totalnethtfinal = mycbl.totalnetht;

                        ord += 1;
                        unicode = "Total aprés Remise الجملة بعد التخفيض";
                        totallist.Add(new MySousTotal { libelle = unicode, montant = mycbl.totalnetht, priorite = ord });
                    }
                    // The DC total is shown only when at least one taxe1 group exists.
                    if (taux1 > 0)
                    {
                        ord += 1;
                        totallist.Add(new MySousTotal { libelle = "Total DC", montant = dc, priorite = ord });
                    }
                    if (taux2 > 0)
                    {
                        ord += 1;
                        unicode = "Fodec  الفوداك";
                        totallist.Add(new MySousTotal { libelle = unicode, montant = fodec, priorite = ord });

                    }
                    if (taux1 > 0 || taux2 > 0)
                    {
                        // For example, net HT 100 with dc 1 and fodec 1 gives 102, shown as the
                        // total before TVA.
                        totalnethtfinal = mycbl.totalnetht + dc + fodec;
                        ord += 1;
                        unicode = "Total H.TVA الجملة قبل ق.م";
                        totallist.Add(new MySousTotal { libelle = unicode, montant = totalnethtfinal, priorite = ord });
                    }
                    ord += 1;
                    unicode = "Total TVA جملة ق.م";
                    totallist.Add(new MySousTotal { libelle = unicode, montant = mycbl.totaltva, priorite = ord });

                    ord += 1;
                    unicode = "Net à Payer الصافي للدفع";
                    totallist.Add(new MySousTotal { libelle = unicode, montant = mycbl.totalttc, priorite = ord });
                }
                else
                {
                    // Fixed priorities are used here; 5 is never assigned, and a skipped row
                    // leaves its number unused.
                    totallist.Add(new MySousTotal { libelle = "Total HT", montant = mycbl.totalbrutht, priorite = 0 });
                    if (mycbl.remise > 0)
                    {
                        totallist.Add(new MySousTotal { libelle = "Remise", montant = mycbl.vremise, priorite = 1 });
                    }
                    if (taux1 > 0)
                    {
                        totallist.Add(new MySousTotal { libelle = "Total DC", montant = dc, priorite = 2 }); 
                    }
                    if (taux2 > 0)
                    {
                        totallist.Add(new MySousTotal { libelle = "Total Fodec", montant = fodec, priorite = 3 });
                    }
                    totallist.Add(new MySousTotal { libelle = "Total TVA", montant = mycbl.totaltva, priorite = 4 });
                    totallist.Add(new MySousTotal { libelle = "Net à Payer", montant = mycbl.totalttc, priorite = 6 });
                }

            }
            ObservableCollection<cbl> list2 = new ObservableCollection<cbl>();
            // The object is changed after the totals list has read totalbrutht. The report header
            // therefore shows totalttc + vremise, while the totals rows keep the earlier value.
            mycbl.totalbrutht = mycbl.totalttc + mycbl.vremise;
            list2.Add(mycbl);
            MyMasterObjectSource Myobject = new MyMasterObjectSource();
            Myobject.cbls = list2;
            Myobject.detcbls = mydet;
            Myobject.SousTotal = totallist;
            Myobject.SousTaxe = list;
            Myobject.mysociete = mydbinit.mysociete;
            // The amount is formatted to three decimals and parsed back, which rounds it before it
            // is converted to words.
            Myobject.Totalenlettre = ConvertisseurNombreEnLettre.NumberConverted(decimal.Parse(mycbl.totalttc.ToString("0.000")));

            // The email parameter is set only when the note has a client with a non-empty email.
            if (mycbl.client != null)
            {
                if (string.IsNullOrEmpty(mycbl.client.email) == false)
                {
                    Myobject.paramsemail = mycbl.client.email;
                }
            }
            Myobject.paramsemailsubject = "BL " + mycbl.cblnumero.ToString();

            // The template is matched on its libelle and read without tracking. If it is not
            // found, the method returns and nothing is shown or printed.
            masterreport mytage = mycontext.masterreports.AsNoTracking().Where(x => x.libelle == "ticket001").FirstOrDefault();
            if (mytage == null)
            {
                return;
            }
            // The printer name stays empty when no ticket printer is configured.
            string printername = "";

            if (string.IsNullOrEmpty(mydbinit.TicketPrinter) == false)
            {
                printername = mydbinit.TicketPrinter;
            }
            // The third argument is true only when a ticket printer is configured and
            // modeprintticket is 0.
            if (sansprix)
            {
                ShowReportDirect(Myobject, mytage, !string.IsNullOrEmpty(mydbinit.TicketPrinter)&& mydbinit.modeprintticket==0, 1, printername);
            }
            else
            {
                ShowReportDirect(Myobject, mytage, !string.IsNullOrEmpty(mydbinit.TicketPrinter) && mydbinit.modeprintticket==0, 1,printername);
            }

        }
        catch (Exception ex)
        {
            // Any failure, including one from the lookups or the report call, ends in a message
            // box, and the method returns normally.
            System.Windows.MessageBox.Show(ex.Message);
        }
    }


}
