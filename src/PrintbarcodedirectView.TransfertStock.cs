/*
 * Prints barcode labels for a transfer document or for stock, with no print dialog, from a small
 * window that starts work once it is loaded. InitializeComponent builds a message text and a
 * progress bar in code and hooks Loaded, and Window_Loaded then picks a print routine from
 * modeprintid. The two transfer routines group source lines by product variant and join them with
 * product details read fresh from mycontext. They expand each variant into one label per unit,
 * feed the labels to a FastReport template held in mymasterredport and send it to the chosen
 * printer. After printing they mark the transfer record as printed and close the window, while gwy
 * builds a single label priced with a discount chosen by demarqueid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.ComponentModel;
using Galvalia.Model;
using System.Collections.ObjectModel;
using Galvalia.ViewModels;
using FastReport;
using FastReport.Utils;
using System.IO.Ports;
using static System.Net.Mime.MediaTypeNames;
using Microsoft.EntityFrameworkCore;

namespace Galvalia
{
    public partial class PrintbarcodedirectView : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Status text shown above the progress bar; created in InitializeComponent, so it is null
        /// until that method has run.
        /// </summary>
        private System.Windows.Controls.TextBlock pbMessage;
        /// <summary>
        /// Progress bar ranging from 0 to 100, set to 0 and then 50 by Window_Loaded before
        /// printing starts.
        /// </summary>
        private System.Windows.Controls.ProgressBar prgTask;

        /// <summary>
        /// Builds the window content in code: the message and the progress bar are stacked
        /// vertically. Loaded is subscribed here, so this must run before the window is shown or no
        /// printing will start.
        /// </summary>
        public void InitializeComponent()
        {
            pbMessage = new System.Windows.Controls.TextBlock()
            {
                TextWrapping = TextWrapping.Wrap
            };

            prgTask = new System.Windows.Controls.ProgressBar()
            {
                Height = 20,
                Minimum = 0,
                Maximum = 100
            };

            StackPanel panel = new StackPanel();
            panel.Children.Add(pbMessage);
            panel.Children.Add(prgTask);
            Content = panel;

            Loaded += Window_Loaded;
        }

        /// <summary>
        /// Prints one label per unit of each product variant in lsdata, optionally laid out four to
        /// a page, then flags the transfer docid as printed.
        /// </summary>
        private void printdirectbarcode()
        {
            // Declared outside the try so it keeps its value, docid, for the status update that
            // follows printing.
            long idbontransfert = 0;
            try
            {
                // Both an absent list and an empty list give no labels, so nothing is printed in
                // either case.
                if (lsdata == null) { return; }
                if (lsdata.Count() == 0) { return; }

                // The report record supplies both the template text and the page layout flag;
                // without it there is nothing to print with.
                if (mymasterredport == null) { return; }

                string menumes = "Impression Code à Barre Transfert N° " + docnumero.ToString();

                PrinterSettings settings = new PrinterSettings();

                // Reloads every product view without change tracking, so label details reflect the
                // database at print time and these rows are not tracked by mycontext.
                lsprod = mycontext.produitctviews.AsNoTracking().ToList();

                // Grouper et totaliser les données
                ObservableCollection<Model.produitctview> lsprodo = new ObservableCollection<Model.produitctview>(lsdata
        .GroupBy(v => new { v.produitid, v.produit2id })
        .Select(g => new Detailvente
        {
            produitid = g.Key.produitid,
            produit2id = g.Key.produit2id,
            qte = g.Sum(v => v.qte),
        })
        .GroupJoin(lsprod,
            prod => prod.produit2id,
            detail => detail.produit2id,
            (prod, Details) => new { prod, Details })
         .SelectMany(m => m.Details, (a, m) => new { a.prod, m })
         .Select(x => new Model.produitctview()
         {
             produitid = x.prod.produitid.Value,
             produitcode = x.m.produitcode,
             produit2code = x.m.produit2code,
             reference = x.m.reference,
             barcode2 = x.m.barcode2,
             ordree = x.m.ordree,
             produitlibelle = x.m.produitlibelle,


             produit2id = x.prod.produit2id.Value,
             tailleid = x.m.tailleid,
             taillelibelle = x.m.taillelibelle,
             couleurid = x.m.couleurid,
             couleurlibelle = x.m.couleurlibelle,
             ht_vente = x.m.ht_vente,
             ttc_vente = x.m.ttc_vente,
             ttcapresremise = x.m.ttc_vente,
             remiseduau = 0,


             familleid = x.m.familleid,
             famillelibelle = x.m.famillelibelle,
             sousfamilleid = x.m.sousfamilleid,
             sousfamillelibelle = x.m.sousfamillelibelle,
             fournisseurid = x.m.fournisseurid,
             fournisseur = x.m.fournisseur,
             categoryid = x.m.categoryid,
             categorylibelle = x.m.categorylibelle,
             category2id = x.m.category2id,
             category2libelle = x.m.category2libelle,
             category3id = x.m.category3id,
             category3libelle = x.m.category3libelle,
             category4id = x.m.category4id,
             category4libelle = x.m.category4libelle,


             qtebarcode = x.prod.qte
         })
        .OrderBy(x => x.produitcode).ThenBy(x => x.ordree)
        );

                // Single data source object; the report sees it as a one-item list registered
                // under "MasterreportDB".
                Model.MyMasterObjectSource myds = new Model.MyMasterObjectSource();

                // Each site is wrapped as a one-element collection only when set, so the template
                // sees a null collection rather than a list holding a null entry.
                if (site1 != null) { myds.sites = new ObservableCollection<site>() { site1 }; }
                if (site2 != null) { myds.site2s = new ObservableCollection<site>() { site2 }; }

                // Flat list of labels, one entry per unit to print. The grouping above has already
                // summed the quantities, so lines of the same variant with qte 2 and 3 give 5
                // labels here. Because the GroupJoin followed by SelectMany acts as an inner join,
                // a variant with no matching produit2id in lsprod gives no label.
                ObservableCollection<Views.barcodeprint> lsbarcodes = new ObservableCollection<Views.barcodeprint>();
                foreach (var x in lsprodo)
                {


                    // Quantity converted to a whole number of labels; a quantity of zero or below
                    // makes the loop below run no times.
                    int ww = Convert.ToInt32(x.qtebarcode);

                    for (int w = ww; w > 0; w--)
                    {

                        // The price after discount equals the normal price and the discount is 0,
                        // because ttcapresremise and remiseduau were set that way in the
                        // projection above.
                        Views.barcodeprint xx = new Views.barcodeprint()
                        {

                            produitid = x.produitid,
                            produitcode = x.produitcode,
                            produit2code = x.produit2code,
                            produitlibelle = x.produitlibelle,
                            produitlibellecourt = x.produitlibellecourt,
                            taillelibelle = x.taillelibelle,
                            couleurlibelle = x.couleurlibelle,
                            prixttc = x.ttc_vente,
                            remise = x.remiseduau,
                            prixttcapresremise = x.ttcapresremise,
                            barcode2 = x.barcode2,
                            reference = x.reference

                        };
                        lsbarcodes.Add(xx);
                    }

                }

                // Only a report whose description is exactly "A4" gets the page-of-four layout;
                // any other description uses the flat label list alone.
                if (!string.IsNullOrEmpty(mymasterredport.description))
                {
                    if (mymasterredport.description == "A4")
                    {
                        ObservableCollection<Galvalia.Views.pagebarcodeprint> mypagebarcodeprint = new ObservableCollection<Views.pagebarcodeprint>();

                        // Position within the current page, from 1 to 4. After the fourth label it
                        // is reset to 0 and then incremented, so the next label starts a new page
                        // at slot 1.
                        int compteurgp = 1;

                        // Page number, starting at 1.
                        int compteurpage = 1;
                        Galvalia.Views.barcodeprint ab = null;
                        Galvalia.Views.barcodeprint ab2 = null;
                        Galvalia.Views.barcodeprint ab3 = null;
                        Galvalia.Views.barcodeprint ab4 = null;

                        // Example with 6 labels: labels 1 to 4 fill page 1, labels 5 and 6 go into
                        // ab and ab2, and the block after the loop adds page 2 with slots 3 and 4
                        // left empty.
                        foreach (Galvalia.Views.barcodeprint v in lsbarcodes)
                        {
                            // The fourth label closes the page, so all four slots are added
                            // together and then cleared for the next page.
                            if (compteurgp == 4)
                            {

                                ab4 = v;

                                mypagebarcodeprint.Add(new Views.pagebarcodeprint()
                                {
                                    pageid = compteurpage,
                                    barcode1 = ab,
                                    barcode2 = ab2,
                                    barcode3 = ab3,
                                    barcode4 = ab4

                                });
                                compteurpage = compteurpage + 1;
                                compteurgp = 0;
                                ab = null;
                                ab2 = null;
                                ab3 = null;
                                ab4 = null;
                            }
                            else if (compteurgp == 1)
                            {

                                ab = v;
                            }
                            else if (compteurgp == 2)
                            {
                                ab2 = v;
                            }
                            else if (compteurgp == 3)
                            {

                                ab3 = v;
                            }

                            compteurgp = compteurgp + 1;
                        }

                        // Adds the last, partly filled page. ab is non-null only if labels remain
                        // after the last full page; with exactly 4 or 8 labels it is null, so no
                        // empty page is added.
                        if (compteurgp>0)
                        {
                            if (ab!=null)
                            {
                                mypagebarcodeprint.Add(new Views.pagebarcodeprint()
                                {
                                    pageid = compteurpage,
                                    barcode1 = ab,
                                    barcode2 = ab2,
                                    barcode3 = ab3,
                                    barcode4 = ab4
                                }); 
                            }

                        }


                        // Page rows are supplied only in A4 mode; barcodeprints is supplied in
                        // every mode.
                        myds.pagebarcodeprints = mypagebarcodeprint;
                    }
                }

                myds.barcodeprints = lsbarcodes;
                // Short pause, then the window is hidden so it is not on screen while the report
                // prints.
                System.Threading.Thread.Sleep(500);
                Hide();

                var report = new Report();
                List<Model.MyMasterObjectSource> mz = new List<Model.MyMasterObjectSource>() { myds };
                // The template loaded next must refer to this data source by the name
                // "MasterreportDB".
                report.RegisterData(mz, "MasterreportDB");

                // The report layout is stored as text in the report record and is loaded after the
                // data is registered.
                report.LoadFromString(mymasterredport.texteformat);
                // A printer name given for this window takes priority; if it is empty, the ticket
                // printer from mydbinit is used instead.
                if (string.IsNullOrEmpty(Myimprimante))
                {
                    settings.PrinterName = mydbinit.TicketPrinter;
                    report.PrintSettings.Printer = mydbinit.TicketPrinter;
                }
                else
                {

                    settings.PrinterName = Myimprimante;
                    report.PrintSettings.Printer = Myimprimante;
                }
                // Prints at once, one copy, with no dialog. ShowProgress is a static FastReport
                // setting, so turning it off here also affects other reports printed later in the
                // same process.
                report.PrintSettings.ShowDialog = false;

                report.PrintSettings.Copies = 1;
                FastReport.Utils.Config.ReportSettings.ShowProgress = false;
                report.Print();

                idbontransfert = docid;

                // Status update runs on its own short-lived context, not on mycontext, which was
                // used only for reading.
                using (var con = new departmentContext())
                {
                    try
                    {
                        // Looks up the transfer by docid; if none matches, nothing is written.
                        var ent = con.bontransferts.Where(x => x.bontransfertid == idbontransfert).FirstOrDefault();
                        if (ent != null)
                        {

                            ent.libelleprint = "Imprimé";
                            // Setting the state to Modified marks every property of the entity as
                            // changed, so SaveChanges writes the whole row, including the new
                            // libelleprint.
                            con.bontransferts.Attach(ent);
                            con.Entry(ent).State = EntityState.Modified;

                            con.SaveChanges();
                        }


                    }
                    catch (Exception) { }

                }
            }
            catch (Exception ex)
            {

                // Any error in loading data, building labels or printing closes the window and
                // shows the exception message.
                Close();
                MessageBox.Show(ex.Message);




            }

            Close();

        }
        /// <summary>
        /// Same flow as printdirectbarcode, but it reads lsdatastock and sums qtestock instead of
        /// qte. It never builds A4 pages, so the template receives only the flat barcodeprints
        /// list.
        /// </summary>
        private void printdirectbarcodestock()
        {
            long idbontransfert = 0;
            try
            {
                if (lsdatastock == null) { return; }
                if (lsdatastock.Count() == 0) { return; }

                if (mymasterredport == null) { return; }

                // The sites are copied into locals before use; they are added to the data source
                // only when they are not null.
                Model.site rsite2 = site2;
                Model.site rsite1 = site1;

                PrinterSettings settings = new PrinterSettings();

                // Fresh, untracked read of the product views, joined by produit2id as in the
                // transfer routine, so variants with no match are left out.
                lsprod = mycontext.produitctviews.AsNoTracking().ToList();

                // Grouper et totaliser les données
                ObservableCollection<Model.produitctview> lsprodo = new ObservableCollection<Model.produitctview>(lsdatastock
                    .GroupBy(v => new { v.produitid, v.produit2id })
                    .Select(g => new Detailvente
                    {
                        produitid = g.Key.produitid,
                        produit2id = g.Key.produit2id,
                        qte = g.Sum(v => v.qtestock),
                    })
                    .GroupJoin(lsprod,
                        prod => prod.produit2id,
                        detail => detail.produit2id,
                        (prod, Details) => new { prod, Details })
                 .SelectMany(m => m.Details, (a, m) => new { a.prod, m })
                 .Select(x => new Model.produitctview()
                 {
                     produitid = x.prod.produitid.Value,
                     produitcode = x.m.produitcode,
                     produit2code = x.m.produit2code,
                     reference = x.m.reference,
                     barcode2 = x.m.barcode2,
                     ordree = x.m.ordree,
                     produitlibelle = x.m.produitlibelle,


                     produit2id = x.prod.produit2id.Value,
                     tailleid = x.m.tailleid,
                     taillelibelle = x.m.taillelibelle,
                     couleurid = x.m.couleurid,
                     couleurlibelle = x.m.couleurlibelle,
                     ht_vente = x.m.ht_vente,
                     ttc_vente = x.m.ttc_vente,
                     ttcapresremise = x.m.ttc_vente,
                     remiseduau = 0,


                     familleid = x.m.familleid,
                     famillelibelle = x.m.famillelibelle,
                     sousfamilleid = x.m.sousfamilleid,
                     sousfamillelibelle = x.m.sousfamillelibelle,
                     fournisseurid = x.m.fournisseurid,
                     fournisseur = x.m.fournisseur,
                     categoryid = x.m.categoryid,
                     categorylibelle = x.m.categorylibelle,
                     category2id = x.m.category2id,
                     category2libelle = x.m.category2libelle,
                     category3id = x.m.category3id,
                     category3libelle = x.m.category3libelle,
                     category4id = x.m.category4id,
                     category4libelle = x.m.category4libelle,


                     qtebarcode = x.prod.qte
                 })
                 .OrderBy(x => x.produitcode).ThenBy(x => x.ordree)
                 );

                Model.MyMasterObjectSource myds = new Model.MyMasterObjectSource();

                if (rsite1 != null) { myds.sites = new ObservableCollection<site>() { rsite1 }; }
                if (rsite2 != null) { myds.site2s = new ObservableCollection<site>() { rsite2 }; }

                ObservableCollection<Views.barcodeprint> lsbarcodes = new ObservableCollection<Views.barcodeprint>();
                foreach (var x in lsprodo)
                {
                    {
                        // One label per unit of summed stock quantity; a zero or negative total
                        // gives none.
                        for (int i = Convert.ToInt32(x.qtebarcode); i > 0; i--)
                        {

                            Views.barcodeprint xx = new Views.barcodeprint()
                            {

                                produitid = x.produitid, 
                                produitcode = x.produitcode,
                                produit2code = x.produit2code,
                                produitlibelle = x.produitlibelle,
                                produitlibellecourt = x.produitlibellecourt,
                                taillelibelle = x.taillelibelle,
                                couleurlibelle = x.couleurlibelle,
                                prixttc = x.ttc_vente,
                                remise = x.remiseduau,
                                prixttcapresremise = x.ttcapresremise,
                                barcode2 = x.barcode2,
                                reference = x.reference

                            }; 
                               
                            lsbarcodes.Add(xx);
                        }
                    }
                }

                // Only the flat label list is set; pagebarcodeprints stays unset for stock
                // printing.
                myds.barcodeprints = lsbarcodes;
                System.Threading.Thread.Sleep(500);
                Hide();

                var report = new Report();
                List<Model.MyMasterObjectSource> mz = new List<Model.MyMasterObjectSource>() { myds };
                report.RegisterData(mz, "MasterreportDB");
                report.LoadFromString(mymasterredport.texteformat);  
                // The window's own printer, if set, is preferred over the ticket printer from
                // mydbinit.
                if (string.IsNullOrEmpty(Myimprimante))
                {
                    settings.PrinterName = mydbinit.TicketPrinter;
                    report.PrintSettings.Printer = mydbinit.TicketPrinter;
                }
                else
                {

                    settings.PrinterName = Myimprimante;
                    report.PrintSettings.Printer = Myimprimante;
                }
                report.PrintSettings.ShowDialog = false;

                report.PrintSettings.Copies = 1;
                FastReport.Utils.Config.ReportSettings.ShowProgress = false;
                report.Print();

                // Stock labels still mark the bontransfert with id docid as printed, the same way
                // the transfer routine does.
                idbontransfert = docid;

                using (var con = new departmentContext())
                {
                    try
                    {
                        var ent = con.bontransferts.Where(x => x.bontransfertid == idbontransfert).FirstOrDefault();
                        if (ent != null)
                        {
                            ent.libelleprint = "Imprimé";

                            con.bontransferts.Attach(ent);
                            con.Entry(ent).State = EntityState.Modified;

                            con.SaveChanges();
                        }
                    }
                    catch (Exception) { }
                }
            }
            catch (Exception ex)
            {
                Close();
                MessageBox.Show(ex.Message);
            }

            Close();

        }



        /// <summary>
        /// Runs once the window is shown. It advances the progress bar, then dispatches on
        /// modeprintid: 0 is transfer labels, 10 is stock labels, and 77 is printetiquetteessai.
        /// Values 1, 3 and 11 call printetiquettesolde with 0, 1 and 2, and values 2 and 4 call
        /// printetiquettevitrine with 0 and 1.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            try
            {
                prgTask.Value = 0;
                System.Threading.Thread.Sleep(500);
                prgTask.Value = 50;
                System.Threading.Thread.Sleep(1000);

                // Any modeprintid not listed here prints nothing and leaves the window open.
                if (modeprintid == 0)
                {
                    printdirectbarcode();
                }
                else if (modeprintid==77)
                {
                    printetiquetteessai();
                }
                else if (modeprintid==10)
                {
                    printdirectbarcodestock();
                }
                else if (modeprintid==11)
                {
                    printetiquettesolde(2);
                }
                else if (modeprintid == 1)
                {
                    printetiquettesolde(0);
                }
                else if (modeprintid == 2)
                {
                    printetiquettevitrine(0);
                }
                else if (modeprintid == 3)
                {
                    printetiquettesolde(1);
                }
                else if (modeprintid == 4)
                {
                    printetiquettevitrine(1);
                }
            }
            catch (Exception exs) { }

        }

        /// <summary>
        /// Maps a sale and promotion row to a label. The starting price is ancienprix, and the
        /// discount is the remise field picked by demarqueid.
        /// </summary>
        Views.barcodeprint gwy(Model.vdetcodesoldepromo x)
        {
            // For example, a demarqueid of 0 or 1 uses remise, 3 uses remise3, and 6 or more gives
            // 0. The price after discount applies that percentage to ancienprix, rounds it to
            // three decimals, then passes it through ArrondirMillimes with valeurarrondisolde.
            Views.barcodeprint xx = new Views.barcodeprint()
            {
                produitid = x.produitid,
                produitcode = x.produitcode,
                reference = x.reference,
                barcode2 = x.barcode2,
                produitlibelle = x.produitlibelle,
                prixttc = x.ancienprix,
                remise = demarqueid <= 1 ? x.remise : demarqueid == 2 ? x.remise2 : demarqueid == 3 ? x.remise3 : demarqueid == 4 ? x.remise4 : demarqueid == 5 ? x.remise5 : 0,
                prixttcapresremise = mydbinit.ArrondirMillimes(Math.Round((x.ancienprix * (1 - ((demarqueid <= 1 ? x.remise : demarqueid == 2 ? x.remise2 : demarqueid == 3 ? x.remise3 : demarqueid == 4 ? x.remise4 : demarqueid == 5 ? x.remise5 : 0) / 100))), 3), mydbinit.valeurarrondisolde)
            };

            return xx;
        }

    }

}
