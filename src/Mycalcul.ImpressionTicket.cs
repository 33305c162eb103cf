/*
 * Loads records from the database without change tracking, packs them into a MyMasterObjectSource,
 * and hands that object to a FastReport template to show, preview or append to the shared
 * MergedReport. Ticket printing also groups detail lines by tax rate into DC, Fodec and TVA rows.
 * Unless prices are hidden, it adds subtotal rows. The other methods feed the same kind of data
 * object for production sheets, nomenclatures, exit-voucher lists, transfer requests and an image
 * page. Every method shares mycontext, mydbinit.mysociete and the stored templates, and catches
 * any exception to show its message in a message box instead of rethrowing.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Collections.Generic;
using System.Text.Json;
using System.IO;
using FastReport;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Data.Common;
using System.Runtime.CompilerServices;
using Galvalia.Model;


namespace Galvalia
{
    public static partial class mycalcul
    {
        /// <summary>
        /// The mode is chosen in a fixed order: sansprix wins over ismultiple, and ismultiple wins
        /// over showpreview. For example, sansprix=true with ismultiple=true shows the no-price
        /// report and merges nothing.
        /// </summary>
        public static FastReport.Report PrintMycticket(cticket mycticketp, bool sansprix, bool ismultiple = false, bool showpreview = false)
        {
            FastReport.Report rapport = null;
            try
            {
                // Reloads the ticket by id so the printout uses stored values rather than the
                // caller's object. If no row matches, the next line fails on the null ticket and
                // the catch below shows the message.
                var mycticket = cticket.GetblInfo(mycontext.ctickets.AsNoTracking().Where(x => x.cticketid == mycticketp.cticketid)).FirstOrDefault();
                // Detail lines are ordered by their id, and that collection feeds both the tax
                // grouping and the report rows.
                var mydet = new ObservableCollection<detcticket>(detcticket.GetProduitInfo(mycontext.detctickets.AsNoTracking().Where(x => x.cticketid == mycticket.cticketid)).OrderBy(x => x.detcticketid));
                decimal basetaxe1 = 0;
                decimal TotaltaxeDC = 0;
                // After the loops, tauxtaxe1 and tauxtaxe2 hold the rate of the last group seen,
                // or stay 0. Later they only serve as flags for whether any DC or Fodec group
                // exists.
                decimal tauxtaxe1 = 0;
                decimal valeurtaxe1 = 0;
                decimal basetaxe2 = 0;
                decimal tauxtaxe2 = 0;
                decimal valeurtaxe2 = 0;
                decimal TotaltaxeFodec = 0;
                var mysoustaxe = new ObservableCollection<MySousTaxe>();
                // i2 is one counter running across all three loops, so DC rows come first, then
                // Fodec, then TVA. For example, two DC rates and one Fodec rate give priorities 1,
                // 2 and 3, and TVA rows start at 4.
                int i2 = 0;
                // Only lines with a positive taxe1 are grouped by that rate. Each group's base is
                // the sum of totalhtnet and its tax is the sum of vtaxe1. For example, two lines
                // at rate 1 with net 100 and 200 give one DC row with base 300.
                foreach (var v in from det in mydet where det.taxe1 > 0 group det by det.taxe1 into g select new { base_taxr = g.Sum(v => v.totalhtnet), taux = g.Key, taxe = g.Sum(v => v.vtaxe1) })
                {
                    i2++;
                    basetaxe1 = v.base_taxr;
                    tauxtaxe1 = v.taux;
                    valeurtaxe1 = v.taxe;
                    TotaltaxeDC = TotaltaxeDC + valeurtaxe1;

                    mysoustaxe.Add(new MySousTaxe { libelle = "DC", base_taxe = basetaxe1, taux = tauxtaxe1, taxe = valeurtaxe1, priorite = i2 });


                }
                // Fodec groups are built the same way from taxe2 and vtaxe2, but the summed base
                // is then replaced by the value derived from the tax.
                foreach (var v in from det in mydet where det.taxe2 > 0 group det by det.taxe2 into g select new { base_taxr = g.Sum(v => v.totalhtnet), taux = g.Key, taxe = g.Sum(v => v.vtaxe2) })
                {
                    i2++;
                    basetaxe2 = v.base_taxr;
                    tauxtaxe2 = v.taux;
                    valeurtaxe2 = v.taxe;
                    TotaltaxeFodec = TotaltaxeFodec + valeurtaxe2;
                    // The Fodec base is recomputed from this group's own tax: base = Fodec × 100
                    // / rate. Example: with 14 of Fodec at rate 1, the base becomes 1400. The
                    // rate cannot be zero here because the query keeps only taxe2 > 0.
                    var basefodec2 = valeurtaxe2 * 100 / tauxtaxe2; if (basefodec2 != basetaxe2) { basetaxe2 = basefodec2; }
                    mysoustaxe.Add(new MySousTaxe { libelle = "Fodec", base_taxe = basetaxe2, taux = tauxtaxe2, taxe = valeurtaxe2, priorite = i2 });

                }
                // TVA groups take every line with no positive-rate filter, so a 0 % rate also gets
                // a row. The base is net TTC minus TVA; for example, totalttcnet 119 and vtva 19
                // give base 100 at rate 19.
                foreach (var v in (from det in mydet
                                   group det
                               by det.tva into g
                                   select new { basetva = g.Sum(j => j.totalttcnet) - g.Sum(j => j.vtva), tauxtva = g.Key, valeurtva = g.Sum(j => j.vtva) }).ToList())
                {
                    decimal basetva = v.basetva;
                    i2++;
                    mysoustaxe.Add(new MySousTaxe() { libelle = "TVA", base_taxe = v.basetva, taux = v.tauxtva, taxe = v.valeurtva, priorite = i2 });

                }
                var soustotal = new ObservableCollection<MySousTotal>();
                // With sansprix the subtotal collection stays empty and is still attached to the
                // data object.
                if (!sansprix)
                {
                    soustotal.Add(new MySousTotal() { libelle = "Total HT", montant = mycticket.totalbrutht, priorite = 0 });
                    if (mycticket.remise > 0)
                    {
                        soustotal.Add(new MySousTotal() { libelle = "Remise", montant = mycticket.vremise, priorite = 1 });
                    }
                    // The DC and Fodec totals appear only when at least one group of that tax was
                    // found.
                    if (tauxtaxe1 > 0)
                    {
                        soustotal.Add(new MySousTotal() { libelle = "Total DC", montant = TotaltaxeDC, priorite = 2 });
                    }
                    if (tauxtaxe2 > 0)
                    {
                        soustotal.Add(new MySousTotal() { libelle = "Total Fodec", montant = TotaltaxeFodec, priorite = 3 });
                    }
                    // TVA and the amount due come from the ticket's stored totals, not from the
                    // grouped rows above.
                    soustotal.Add(new MySousTotal() { libelle = "Total TVA", montant = mycticket.totaltva, priorite = 4 });
                    soustotal.Add(new MySousTotal() { libelle = "Net à Payer", montant = mycticket.totalttc, priorite = 6 });
                }
                // The report data source expects collections, so the single ticket is wrapped in
                // one.
                var mypp = new ObservableCollection<cticket>();
                mypp.Add(mycticket);
                MyMasterObjectSource f = new MyMasterObjectSource();
                f.ctickets = mypp;
                f.detctickets = mydet;
                f.SousTotal = soustotal;
                f.SousTaxe = mysoustaxe;
                f.mysociete = mydbinit.mysociete;
                // The total is formatted to three decimals and parsed back, so the amount in words
                // uses the rounded value. For example, 12.34567 becomes 12.346.
                f.Totalenlettre = ConvertisseurNombreEnLettre.NumberConverted(decimal.Parse(mycticket.totalttc.ToString("0.000")));


                if (sansprix)
                {
                    ShowReport(f, myetatcticketsansprix);
                }
                else if (ismultiple) {
                    // In multiple mode the template is loaded into the shared MergedReport.
                    // Prepare(true) appends this ticket's pages to those already prepared, so
                    // callers build a batch by calling this once per ticket and then use
                    // MergedReport.
                    MergedReport.RegisterData(new List<MyMasterObjectSource> { f }, "MasterreportDB");
                    MergedReport.LoadFromString(myetatcticket.texteformat);

                    // The background is drawn only when the template asks for it and modeprint is
                    // 0. The page must be named "Page1".
                    if (myetatcticket.arriereplan && mydbinit.modeprint == 0)
                    {
                        ReportPage image = (ReportPage)MergedReport.FindObject("Page1");
                        FastReport.Watermark watermark = new () { Enabled = true };
                        var mydword = mydbinit.mysociete.imageback;
                        // If the company background bytes cannot be decoded, the error is dropped
                        // and the page prints without a watermark.
                        try { MemoryStream ms = new MemoryStream(mydword); watermark.Image = System.Drawing.Image.FromStream(ms); } catch (Exception ez) { }
                        watermark.ImageSize = FastReport.WatermarkImageSize.Zoom;
                        image.Watermark = watermark;
                    }
                    MergedReport.Prepare(true);
                   

                }
                else if (showpreview)
                { rapport = PreviewReport(f, myetatcticket); }
                else
                { ShowReport(f, myetatcticket); }
            }
            catch (Exception ex)
            { System.Windows.MessageBox.Show(ex.Message); }
            // rapport is set only in preview mode; every other call returns null. Callers in
            // multiple mode read the result from MergedReport.
            return rapport;
        }
      

        /// <summary>
        /// Finds the template whose libelle matches and returns silently if there is none. The data
        /// object carries only the company, and the given bytes become the page watermark when the
        /// template has arriereplan set.
        /// </summary>
        public static void PrintMyimage(byte[] image, string libelle)
        {
            try
            {
                MyMasterObjectSource f = new MyMasterObjectSource();
               
                f.mysociete = mydbinit.mysociete;


                var myetat = mycontext.masterreports.AsNoTracking().Where(x => x.libelle == libelle).FirstOrDefault(); if (myetat == null) { return; }
                Report report = new Report();
                var list = new List<MyMasterObjectSource>() { f };
                report.RegisterData(list, "MasterreportDB");
                report.LoadFromString(myetat.texteformat);

                if (myetat.arriereplan) {

                    ReportPage image2 = (ReportPage)report.FindObject("Page1");
                    FastReport.Watermark watermark = new () { Enabled = true };                   
                    // Unlike the ticket path, an unreadable image here reaches the outer catch, so
                    // the report is not shown and the message is displayed.
                    MemoryStream ms = new MemoryStream(image);                    
                    watermark.Image = System.Drawing.Image.FromStream( ms );
                    watermark.ImageSize = FastReport.WatermarkImageSize.Zoom;
                    image2.Watermark = watermark;
                    
                } 

               report.Show(); 


            }
            catch (Exception ex)
            { System.Windows.MessageBox.Show(ex.Message); }


        }


        /// <summary>
        /// Delegates to GetfichesuiveuseInfoToPrint with a fixed "Ascending" order and the given
        /// field name.
        /// </summary>
        public static void PrintMyFicheSuiveuse(fichesuiveuse fact, string report_name, string filed_name)
        {
            try
            {
                GetfichesuiveuseInfoToPrint(fact, filed_name, "Ascending");
           }
            catch (Exception ex)
            { System.Windows.MessageBox.Show(ex.Message); }

        }

        /// <summary>
        /// Prints a whole list of exit vouchers with the fixed "journalbonsortie" template. param
        /// is passed as paramstring for the template to display.
        /// </summary>
        public static void PrintMybonsortieliste(ObservableCollection<Model.bonsortie> fact, string param)
        {
            try
            {


                ShowReport(new MyMasterObjectSource() { bonsorties = fact, paramstring = param, mysociete = mydbinit.mysociete }, "journalbonsortie");
            
            }
            catch (Exception ex)
            { System.Windows.MessageBox.Show(ex.Message); }

        }
        /// <summary>
        /// Same list pattern for production sheets, but the template name comes from the caller.
        /// </summary>
        public static void PrintMyListeFicheSuiveuse(ObservableCollection<fichesuiveuse> fact, string report_name, string param)
        {
            try
            {




                ShowReport(new MyMasterObjectSource() { fichesuiveuses = fact, paramstring = param, mysociete = mydbinit.mysociete }, report_name);
               
            }
            catch (Exception ex)
            { System.Windows.MessageBox.Show(ex.Message); }

        }

        /// <summary>
        /// Reloads the sheet by id and loads all of its detail lines by the reloaded sheet's id
        /// before showing the named template.
        /// </summary>
        public static void PrintMyFicheSuiveuse(fichesuiveuse fact, string report_name, string filed_name, string sort_type)
        {
            try
            {
     
                var myfact = fichesuiveuse.GetfichesuiveuseInfo(mycalcul.mycontext.fichesuiveuses.AsNoTracking().Where(x => x.fichesuiveuseid == fact.fichesuiveuseid)).FirstOrDefault();
                MyMasterObjectSource f = new MyMasterObjectSource();
                ObservableCollection<fichesuiveuse> fichesuiveuses = new ObservableCollection<fichesuiveuse>();
                fichesuiveuses.Add(myfact);
                f.fichesuiveuses = fichesuiveuses;
                f.fichesuiveusedets = new ObservableCollection<fichesuiveusedet>(fichesuiveusedet.GetfichesuivedetInfo3(mycalcul.mycontext.fichesuiveusedets.AsNoTracking().Where(x => x.fichesuiveuseid == myfact.fichesuiveuseid)));
                f.mysociete = mydbinit.mysociete;
                ShowReport(f, report_name);
               
            }
            catch (Exception ex)
            { System.Windows.MessageBox.Show(ex.Message); }

        }


        public static void PrintMyNomenclature(nomenclature fact, string etat, string filed_sort, string sort_type)
        {
            try
            {

                // The sort field and direction are applied by GetnomenclatureInfoToPrint. The
                // detail lines are then loaded by the returned header's nomenclatureid.
                var myfact = GetnomenclatureInfoToPrint(fact, filed_sort, sort_type);

                MyMasterObjectSource f = new MyMasterObjectSource();
                ObservableCollection<nomenclature> ff = new ObservableCollection<nomenclature>();
                ff.Add(myfact);
                f.nomenclatures = ff;
                f.nomenclaturedets = new ObservableCollection<nomenclaturedet>(nomenclaturedet.GetfichesuivedetInfo(mycalcul.mycontext.nomenclaturedets.AsNoTracking().Where(x => x.nomenclatureid == myfact.nomenclatureid)));
                f.mysociete = mydbinit.mysociete;
                ShowReport(f, etat);
              
            }
            catch (Exception ex)
            { System.Windows.MessageBox.Show(ex.Message); }

        }
        /// <summary>
        /// sansprix defaults to true and selects between two stored templates. Nothing is shown if
        /// the chosen template is missing.
        /// </summary>
        public static void PrintMydemandetransfert(demandetransfert mybs, bool sansprix = true)
        {
            try
            {
                var mybs2 = demandetransfert.GetdemandetransfertInfo(mycontext.demandetransferts.AsNoTracking().Where(x => x.demandetransfertid == mybs.demandetransfertid)).FirstOrDefault();
                var mydet = new ObservableCollection<detdemandetransfert>();
                var mydet2 = new ObservableCollection<detdemandetransfert>(detdemandetransfert.GetProduitInfo(mycontext.detdemandetransferts.AsNoTracking().Where(x => x.demandetransfertid == mybs.demandetransfertid), null).OrderBy(x => x.detdemandetransfertid));
                // With the size/colour option, lines are merged per product and discount.
                // Quantities and amounts are summed, while rates and unit prices come from the
                // group's first line. For example, three lines of one product at discount 0 with
                // qte 2, 3 and 1 become one line with qte 6.
                if (mydbinit.Istaillecouleur)
                {
                    mydet = new ObservableCollection<detdemandetransfert>(mydet2.GroupBy(v => new { v.produitid, v.remise }).Select(x => new detdemandetransfert
                    {
                        produitid = x.Key.produitid,
                        produit = x.Select(j => j.produit).FirstOrDefault(),
                        qte = x.Sum(j => j.qte),
                        totalht = x.Sum(j => j.totalht),
                        totalhtnet = x.Sum(j => j.totalhtnet),
                        tva = (x.Select(j => j.tva).FirstOrDefault()),
                        ht = (x.Select(j => j.ht).FirstOrDefault()),
                        ttc = (x.Select(j => j.ttc).FirstOrDefault()),
                        taxe1 = (x.Select(j => j.taxe1).FirstOrDefault()),
                        taxe2 = (x.Select(j => j.taxe2).FirstOrDefault()),
                        remise = x.Key.remise,

                        vtva = x.Sum(j => j.vtva),
                        vtaxe1 = x.Sum(j => j.vtaxe1),
                        vtaxe2 = x.Sum(j => j.vtaxe2),
                        vtaxe3 = x.Sum(j => j.vtaxe3),
                        vtaxe4 = x.Sum(j => j.vtaxe4),
                        totalttc = x.Sum(j => j.totalttc),
                        totalttcnet = x.Sum(j => j.totalttcnet),

                        dtcts = new ObservableCollection<detdemandetransfert>((from vv in mydet2 where vv.produitid == x.Key.produitid && vv.remise == x.Key.remise && vv.produit2id != null select vv).OrderBy(cc => cc.produit2.ordree)),


                    })); ;
                }
                else
                {
                    // Without that option the lines print exactly as loaded.
                    mydet = mydet2;
                }

                ObservableCollection<MySousTaxe> mysousttaxe = new ObservableCollection<MySousTaxe>();
              
                var demandetransfer = new ObservableCollection<demandetransfert>();
                demandetransfer.Add(mybs2);
                MyMasterObjectSource f = new MyMasterObjectSource();
                f.demandetransferts = demandetransfer;
                f.detdemandetransferts = mydet;
               
                // The sending and receiving sites are looked up from the caller's mybs ids, not
                // from the reloaded mybs2.
                f.sites = new ObservableCollection<site>(mycalcul.mycontext.sites.Where(x => x.siteid == mybs.siteid));
    
                f.site2s = new ObservableCollection<site>(mycalcul.mycontext.sites.Where(x => x.siteid == mybs.siterecepteurid));
             
                f.mysociete = mydbinit.mysociete;
               
                 {
                    if (sansprix)
                    {
                        // "demandetransfert_entete" is used when prices are hidden and
                        // "demandetransfert_entete2" otherwise.
                        var myetat = mycontext.masterreports.AsNoTracking().Where(x => x.libelle == "demandetransfert_entete").FirstOrDefault();
                        if (myetat != null) { ShowReport(f,myetat); }
                    }
                    else
                    {
                        var myetat = mycontext.masterreports.AsNoTracking().Where(x => x.libelle == "demandetransfert_entete2").FirstOrDefault();
                        if (myetat != null) { ShowReport(f, myetat); }
                    }
                }
            }
            catch (Exception ex)
            { System.Windows.MessageBox.Show(ex.Message); }

        }
    }
}
