/*
 * Turns one stored ffacture or fcommande into a FastReport data source and prints it. Each method
 * loads the header through its GetXInfoToPrint helper and reads the detail lines through the
 * shared static mycontext. From those lines it builds a tax breakdown (DC, Fodec and TVA, one line
 * per rate) and an ordered list of subtotals, then packs them with the company record into one
 * MyMasterObjectSource. PrintMyffacture replaces mycontext with a new context before reading,
 * while PrintMyfcommande reads mycontext as it stands, so it needs a context to be set already.
 * Invoices can instead be appended to the shared MergedReport for combined printing, while orders
 * are always shown one at a time through ShowReport.
 */
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Channels;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Resources;
using System.Data.Common;
using System.Data;
using System.Net.Http;
using System.Drawing.Imaging;
using System.Windows.Media; 
using FastReport.Utils;

namespace Galvalia
{
    public static partial class mycalcul
    {
        /// <summary>
        /// Builds the data source for one invoice and either shows the matching report or, when
        /// ismultiple is set, appends it to MergedReport. The returned report is never assigned
        /// here, so callers always get null. Any exception is shown in a message box and not
        /// rethrown.
        /// </summary>
        public static FastReport.Report PrintMyffacture(ffacture facture,bool sans_prix= false,bool ismultiple=false)
        {
            FastReport.Report report=null;
            try
            {
               

                // Replaces the shared static context, so every later read through mycontext, here
                // and in other methods such as PrintMyfcommande, uses this new instance.
                mycontext = new departmentContext();
                // The detail lines below are queried by the ffactureid of the argument, not of the
                // header this helper returns.
                ffacture myffacture = mycalcul.GetffacturesInfoToPrint(facture);
                ObservableCollection<detffacture> mydetffactureR = new ObservableCollection<detffacture>();

                // Lines are filtered by invoice id, passed through detffacture.GetProduitInfo and
                // sorted by ordre, so printed line order follows ordre.
                ObservableCollection<detffacture> mydet2 = new ObservableCollection<detffacture>(detffacture.GetProduitInfo(mycontext.detffactures.Where(x => x.ffactureid == facture.ffactureid)).OrderBy(x => x.ordre));



                // In size and colour mode, lines with the same produitid and ttcnet are merged
                // into one printed line.
                if (mydbinit.Istaillecouleur)
                {
                    // Quantities, totals and tax amounts are summed, while rates, unit prices and
                    // remise come from the group's first line. dtcts keeps the group's own lines
                    // that have a produit2id, ordered by produit2.ordree. For example, lines with
                    // qte 2 and 3 for one produitid at ttcnet 10 become one line with qte 5.
                    mydetffactureR = new ObservableCollection<detffacture>(mydet2.GroupBy(v => new { v.produitid, v.ttcnet }).Select(x => new detffacture()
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

                        dtcts = new ObservableCollection<detffacture>(from vv in mydet2 where vv.produitid == x.Key.produitid && vv.ttcnet == x.Key.ttcnet && vv.produit2id.HasValue orderby vv.produit2.ordree select vv),


                    }));
                }
                else
                {
                    // Without that mode, the loaded lines are printed as they are.
                    mydetffactureR = mydet2;
                }



                // tauxtaxe1 and tauxtaxe2 end up holding the rate of the last DC or Fodec group.
                // Since groups are built only for rates above zero, later code uses them just as
                // flags that at least one such group exists. fsomme1 and fsomme2 add up the tax
                // over all groups.
                decimal basetaxe1=0;
                decimal basetaxe2=0;
                decimal tauxtaxe1=0;
                decimal tauxtaxe2=0;
                decimal valeurtaxe2 = 0;
                decimal valeurtaxe1 = 0;
                decimal fsomme1 = 0;
                decimal fsomme2 = 0;

                // Starts true and is cleared only when prices are printed, so in this method it
                // mirrors sans_prix. It then decides whether the amount in words is filled.
                bool isdevise=true;

                ObservableCollection<MySousTaxe> mysoustaxe3 = new ObservableCollection<MySousTaxe>();
                mysoustaxe3 = new ObservableCollection<MySousTaxe>();
                // Without prices no tax lines are built, and SousTaxe is handed to the report
                // empty.
                if (!sans_prix)
                {
                    isdevise = false;
                    // One DC line per distinct taxe1 rate above zero, with the base summed from
                    // totalhtnet and the tax from vtaxe1.
                    var mygrtaxe1 = mydetffactureR.Where(x => x.taxe1 > 0).GroupBy(v => v.taxe1).Select(g => new { basetaxe = g.Sum(v => v.totalhtnet), tauxtaxe = g.Key, valeurtaxe = g.Sum(v => v.vtaxe1) });

                    // v is the priority counter shared by all three loops, so tax lines come out
                    // DC first, then Fodec, then TVA. For example, one DC rate, one Fodec rate and
                    // two TVA rates give priorities 1, 2, 3 and 4.
                    int v = 0;
                    foreach (var ffacture in mygrtaxe1)
                    {
                        v++;
                        basetaxe1 = ffacture.basetaxe;
                        tauxtaxe1 = ffacture.tauxtaxe;
                        valeurtaxe1 = ffacture.valeurtaxe;
                        fsomme1 += valeurtaxe1;
                        mysoustaxe3.Add(new MySousTaxe() { libelle = "DC", base_taxe = basetaxe1, taux = tauxtaxe1, taxe = valeurtaxe1, priorite = v });
                    }

                    // One Fodec line per distinct taxe2 rate above zero.
                    var mygrtaxe2 = mydetffactureR.Where(x => x.taxe2 > 0).GroupBy(v => v.taxe2).Select(g => new { basetaxe = g.Sum(v => v.totalhtnet), tauxtaxe = g.Key, valeurtaxe = g.Sum(v => v.vtaxe2) });

                    foreach (var ffacture in mygrtaxe2)
                    {
                        v++;
                        basetaxe2 = ffacture.basetaxe;
                        tauxtaxe2 = ffacture.tauxtaxe;
                        valeurtaxe2 = ffacture.valeurtaxe;

                        fsomme2 += valeurtaxe2;

                        // The printed Fodec base is rebuilt from this group's Fodec, e.g.
                        // valeurtaxe2 = 1.000 at 1 % gives 100.000.
                        var basefodec = ((valeurtaxe2 * 100) / tauxtaxe2);
                        if (basefodec != basetaxe2)
                        {
                            basetaxe2 = basefodec;
                        }

                        mysoustaxe3.Add(new MySousTaxe() { libelle = "Fodec", base_taxe = basetaxe2, taux = tauxtaxe2, taxe = valeurtaxe2, priorite = v });
                    }

                    // TVA is grouped over every rate, zero included, and its base is net TTC minus
                    // TVA. For example, lines with totalttcnet 119 and 59.5 and vtva 19 and 9.5 at
                    // one rate give base 150 and tax 28.5.
                    var mygrtvatotal = mydetffactureR.GroupBy(k => k.tva).Select(m => new { basetva = m.Sum(j => j.totalttcnet) - m.Sum(j => j.vtva), tauxtva = m.Key, valeurtva = m.Sum(j => j.vtva) });

                    // ToList runs the grouping once before the loop adds the lines.
                    var mygrtva = mygrtvatotal.ToList();
                    foreach (var ffacture in mygrtva)
                    {
                        var basetva = ffacture.basetva;
                        v++;
                        mysoustaxe3.Add(new MySousTaxe() { libelle = "TVA", base_taxe = ( ffacture.basetva), taux = ffacture.tauxtva, taxe = ffacture.valeurtva, priorite = v });
                    }
                }
                ;
                ObservableCollection<MySousTotal> mysoustotal3 = new ObservableCollection<MySousTotal>();
                // Without prices the subtotal list stays empty.
                if(!sans_prix)
                {
                    if (isdevise)
                    {
                        mysoustotal3.Add(new MySousTotal() { libelle = "Total Qte", montant = myffacture.totalqte, priorite = 0 });
                        mysoustotal3.Add(new MySousTotal() { libelle = "Net à Payer", montant = myffacture.totalttc, priorite = 1 });
                    }
                    else
                    {
                        // Subtotal priorities are fixed slots 0 to 6, so a skipped Remise, DC,
                        // Fodec or Timbre leaves a gap instead of renumbering the rest.
                        mysoustotal3.Add(new MySousTotal() { libelle = "Total HT", montant = myffacture.totalbrutht, priorite = 0 });
                        if (myffacture.remise > 0) /////// ajoute remise
                            mysoustotal3.Add(new MySousTotal() { libelle = "Remise", montant = myffacture.vremise, priorite = 1 });

                        // Only tests that a DC group existed; the printed amount is the sum over
                        // all DC groups.
                        if (tauxtaxe1 > 0)
                            mysoustotal3.Add(new MySousTotal() { libelle = "Total DC", montant = fsomme1, priorite = 2 });
                        if (tauxtaxe2 > 0)
                            mysoustotal3.Add(new MySousTotal() { libelle = "Total Fodec", montant = fsomme2, priorite = 3 });
                        // Total TVA and Net à Payer come from the header totals, not from the tax
                        // lines built above.
                        mysoustotal3.Add(new MySousTotal() { libelle = "Total TVA", montant = myffacture.totaltva, priorite = 4 });


                        if (myffacture.droittimbre > 0)
                            mysoustotal3.Add(new MySousTotal() { libelle = "Timbre", montant = myffacture.droittimbre, priorite = 5 });
                        mysoustotal3.Add(new MySousTotal() { libelle = "Net à Payer", montant = myffacture.totalttc, priorite = 6 });
                    }
           
                }
                // The header goes into a one-element collection beside the detail lines,
                // subtotals, tax lines and company record, all carried by one object that becomes
                // the report's data source.
                ObservableCollection<ffacture> myffactures3 = new ObservableCollection<ffacture>();
                myffactures3.Add(myffacture);
                MyMasterObjectSource myobject = new MyMasterObjectSource();
                myobject.ffactures = myffactures3;
                myobject.detffactures = mydetffactureR;
                myobject.SousTotal = mysoustotal3;
                myobject.SousTaxe = mysoustaxe3;
                myobject.mysociete = mydbinit.mysociete;
                if (! isdevise)
                {
                    // The amount in words uses totalttc rounded to three decimals, e.g. 1234.5678
                    // becomes 1234.568. Without prices Totalenlettre is left unset.
                    myobject.Totalenlettre = ConvertisseurNombreEnLettre.NumberConverted(Math.Round(myffacture.totalttc,3));
                }


                // The preset myetatffacture layout wins when set; otherwise the "ffacture_entete"
                // record is read without change tracking.
                var currentreport = myetatffacture;
                if (currentreport == null)
                    currentreport = mycontext.masterreports.AsNoTracking().Where(x => x.libelle == "ffacture_entete").FirstOrDefault();
                // The no-price layout replaces the chosen layout, in combined mode too.
                if (sans_prix)
                    currentreport = mycontext.masterreports.AsNoTracking().Where(x => x.libelle == "ffacture_sansprix").FirstOrDefault();
                // Combined mode accumulates pages in the shared MergedReport instead of showing
                // this invoice.
                if(ismultiple)
                {
                 

                    // This invoice's single source is registered under "MasterreportDB", then the
                    // chosen layout text is loaded into MergedReport.
                    MergedReport.RegisterData(new List<MyMasterObjectSource>() { myobject }, "MasterreportDB");
                    MergedReport.LoadFromString(currentreport.texteformat);
                    // A background image is applied only when the layout has arriereplan set and
                    // modeprint is 0. It goes on the object named Page1, cast to a ReportPage.
                    if (currentreport.arriereplan && mydbinit.modeprint == 0)
                    {
                        FastReport.ReportPage page = (FastReport.ReportPage)MergedReport.FindObject("Page1");
                        FastReport.Watermark watermark = new FastReport.Watermark();
                        watermark.Enabled = true;

                        byte[] bytimage = mydbinit.mysociete.imageback;
                        // An image that fails to decode is caught and ignored, so the watermark is
                        // still attached, only without an image.
                        try
                        {
                            var mem = new System.IO.MemoryStream(bytimage);
                            watermark.Image = System.Drawing.Image.FromStream(mem);
                        }
                        catch (Exception ex)
                        {
                        }
                        finally
                        {
                            bytimage = null;
                        }
                        watermark.ImageSize = FastReport.WatermarkImageSize.Stretch;

                        page.Watermark = watermark;

                    }

                    // Prepare(true) appends the prepared pages to those already in MergedReport,
                    // so repeated calls build one combined document. This method does not show it.
                    MergedReport.Prepare(true);
                    
                }
                else
                {
                    // Single mode hands the data and the layout record to ShowReport.
                    ShowReport(myobject, currentreport);
                };
               
                
            }
            catch (Exception myerr)
            {
                // In combined mode, a layout lookup that finds nothing leaves currentreport null,
                // and the resulting error ends up here.
                MessageBox.Show(myerr.Message);
            }
            return report;
        }


        /// <summary>
        /// Builds the same kind of data source for an fcommande and always shows it. Unlike the
        /// invoice method, it keeps the current mycontext, does no size and colour grouping, and
        /// lets exceptions reach the caller.
        /// </summary>
        public static void PrintMyfcommande(fcommande commande,bool sans_prix=false)
        {
            try
            {
                fcommande myfcommande = mycalcul.GetfcommandesInfoToPrint(commande);
                // Reads through mycontext as already set, with lines filtered by fcommandeid and
                // not sorted here.
                ObservableCollection<detfc> mydetfcP = new ObservableCollection<detfc>(detfc.GetProduitInfo(mycontext.detfcs.Where(x => x.fcommandeid == commande.fcommandeid)));


                decimal basetaxe1 = 0;
                decimal basetaxe2 = 0;
                decimal tauxtaxe1 = 0;
                decimal tauxtaxe2 = 0;
                decimal valeurtaxe2 = 0;
                decimal valeurtaxe1 = 0;
                decimal fsomme1 = 0;
                decimal fsomme2 = 0;
                bool isdevise = true;
                ObservableCollection<MySousTaxe> mysoustaxe3 = new ObservableCollection<MySousTaxe>();
                mysoustaxe3 = new ObservableCollection<MySousTaxe>();
                // A null deviseid or deviseid 1 counts as local currency, the only case that gets
                // a tax breakdown. Any other currency leaves SousTaxe empty.
                if (myfcommande.deviseid == null || myfcommande.deviseid == 1)
                {
                    isdevise = false;
                    // Same DC grouping as for invoices: one line per taxe1 rate above zero.
                    var mygrtaxe1 = mydetfcP.Where(x => x.taxe1 > 0).GroupBy(v => v.taxe1).Select(g => new { basetaxe = g.Sum(v => v.totalhtnet), tauxtaxe = g.Key, valeurtaxe = g.Sum(v => v.vtaxe1) });

                    // Shared priority counter across the DC, Fodec and TVA loops, as in the
                    // invoice method.
                    int v = 0;
                    foreach (var fcommande in mygrtaxe1)
                    {
                        v++;
                        basetaxe1 = fcommande.basetaxe;
                        tauxtaxe1 = fcommande.tauxtaxe;
                        valeurtaxe1 = fcommande.valeurtaxe;
                        fsomme1 += valeurtaxe1;
                        mysoustaxe3.Add(new MySousTaxe() { libelle = "DC", base_taxe = basetaxe1, taux = tauxtaxe1, taxe = valeurtaxe1, priorite = v });
                    }

                    var mygrtaxe2 = mydetfcP.Where(x => x.taxe2 > 0).GroupBy(v => v.taxe2).Select(g => new { basetaxe = g.Sum(v => v.totalhtnet), tauxtaxe = g.Key, valeurtaxe = g.Sum(v => v.vtaxe2) });

                    foreach (var fcommande in mygrtaxe2)
                    {
                        v++;
                        basetaxe2 = fcommande.basetaxe;
                        tauxtaxe2 = fcommande.tauxtaxe;
                        valeurtaxe2 = fcommande.valeurtaxe;

                        fsomme2 += valeurtaxe2;

                        // Same Fodec base rebuild as for invoices, from this group's Fodec, e.g.
                        // 2.000 at 1 % gives 200.000.
                        var basefodec = ((valeurtaxe2 * 100) / tauxtaxe2);
                        if (basefodec != basetaxe2)
                        {
                            basetaxe2 = basefodec;
                        }

                        mysoustaxe3.Add(new MySousTaxe() { libelle = "Fodec", base_taxe = basetaxe2, taux = tauxtaxe2, taxe = valeurtaxe2, priorite = v });
                    }

                    // TVA lines cover every rate, with base equal to net TTC minus TVA.
                    var mygrtvatotal = mydetfcP.GroupBy(k => k.tva).Select(m => new { basetva = m.Sum(j => j.totalttcnet) - m.Sum(j => j.vtva), tauxtva = m.Key, valeurtva = m.Sum(j => j.vtva) });

                    var mygrtva = mygrtvatotal.ToList();
                    foreach (var fcommande in mygrtva)
                    {
                        var basetva = fcommande.basetva;
                        v++;
                        mysoustaxe3.Add(new MySousTaxe() { libelle = "TVA", base_taxe = (fcommande.basetva), taux = fcommande.tauxtva, taxe = fcommande.valeurtva, priorite = v });
                    }
                }
                ;
                ObservableCollection<MySousTotal> mysoustotal3 = new ObservableCollection<MySousTotal>();
                // A foreign-currency order gets only Total Qte (priority 0) and Net à Payer
                // (priority 1).
                if (isdevise)
                {
                    mysoustotal3.Add(new MySousTotal() { libelle = "Total Qte", montant = myfcommande.totalqte, priorite = 0 });
                    mysoustotal3.Add(new MySousTotal() { libelle = "Net à Payer", montant = myfcommande.totalttc, priorite = 1 });
                }
                else
                {
                    // Same slots as for invoices, but there is no Timbre, so priority 5 is never
                    // used.
                    mysoustotal3.Add(new MySousTotal() { libelle = "Total HT", montant = myfcommande.totalbrutht, priorite = 0 });
                    if (myfcommande.remise > 0) /////// ajoute remise
                        mysoustotal3.Add(new MySousTotal() { libelle = "Remise", montant = myfcommande.vremise, priorite = 1 });

                    if (tauxtaxe1 > 0)
                        mysoustotal3.Add(new MySousTotal() { libelle = "Total DC", montant = fsomme1, priorite = 2 });
                    if (tauxtaxe2 > 0)
                        mysoustotal3.Add(new MySousTotal() { libelle = "Total Fodec", montant = fsomme2, priorite = 3 });
                    mysoustotal3.Add(new MySousTotal() { libelle = "Total TVA", montant = myfcommande.totaltva, priorite = 4 });

                    mysoustotal3.Add(new MySousTotal() { libelle = "Net à Payer", montant = myfcommande.totalttc, priorite = 6 });
                }
                ObservableCollection<fcommande> myfcommandes3 = new ObservableCollection<fcommande>();
                myfcommandes3.Add(myfcommande);
                MyMasterObjectSource myobject = new MyMasterObjectSource();
                myobject.fcommandes = myfcommandes3;
                myobject.detfcommandes = mydetfcP;
                myobject.SousTotal = mysoustotal3;
                myobject.SousTaxe = mysoustaxe3;
                myobject.mysociete = mydbinit.mysociete;
                // For a foreign currency, the devise row is looked up by the argument's deviseid
                // and passed to the converter. Local currency uses the converter's default form.
                if (isdevise)
                {
                    devise mydevise = mycontext.devises.Where(x => x.deviseid == commande.deviseid).FirstOrDefault();
                    myobject.Totalenlettre = ConvertisseurNombreEnLettre.NumberConverted(Math.Round(myfcommande.totalttc, 3),mydevise);
                }
                else
                {
                    myobject.Totalenlettre = ConvertisseurNombreEnLettre.NumberConverted(Math.Round(myfcommande.totalttc,3));
                }
                // One of four layout names is picked from sans_prix and the currency case, and
                // passed by name to ShowReport.
                if (sans_prix)
                {
                    if (isdevise)
                        ShowReport(myobject, "fcommande_devisesansprix");
                    else
                        ShowReport(myobject, "fcommande_sansprix");


                }
                else
                {
                    if (isdevise)
                        ShowReport(myobject, "fcommande_devise");
                    else
                        ShowReport(myobject, "fcommande_entete");
                }


            }
            catch (Exception myerr)
            {
                // Rethrown unchanged, so the caller decides how the error is reported.
                throw; ;
            }
        }
    }
}
