/*
 * Builds label data for a FastReport template held in a masterreport and sends it to a printer
 * from a WPF window. Each constructor stores the template, a printer name and one set of source
 * lists in fields, and the print methods later read them. printetiquettevitrine pairs discounted
 * products that still have stock, two labels per page, and opens the report. printetiquetteessai
 * fills a single label from a trial record and its project, and prints it with no dialog. Both
 * print methods hide the window before building the report and fall back to mydbinit.TicketPrinter
 * when no printer name was given. Database reads go through a context that is created on first
 * use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using FastReport;
using FastReport.Utils;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;

namespace Galvalia
{
    /// <summary>
    /// Logique d'interaction pour PrintbarcodedirectView.xaml
    /// </summary>
    public partial class PrintbarcodedirectView : Window, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Entity Framework context behind mycontext; it stays null until the property is first
        /// read.
        /// </summary>
        private Galvalia.Model.departmentContext _context;
        /// <summary>
        /// Report definition whose texteformat string is loaded into each new FastReport Report.
        /// </summary>
        private masterreport mymasterredport;
        /// <summary>
        /// Printer name chosen by the caller; when it is null or empty, both print methods use
        /// mydbinit.TicketPrinter instead.
        /// </summary>
        private string Myimprimante;
        /// <summary>
        /// Sale lines; when printetiquettevitrine gets origineid 1, their qte values are summed per
        /// produitid to give the stock that filters the labels.
        /// </summary>
        private List<ViewModels.Detailvente> lsdata;
        private List<Model.stockstcview> lsdatastock;
        /// <summary>
        /// Discount and promotion rows that become the labels in printetiquettevitrine.
        /// </summary>
        private List<vdetcodesoldepromo> lsdatasolde;
        /// <summary>
        /// Sites whose ids limit the database stock query; they are also handed to the report as
        /// its sites collection.
        /// </summary>
        private List<Model.site> lssite;
        private long docnumero;
        private site site1;
        private site site2;
        private List<produitctview> lsprod;
        private long docid;
        protected departmentContext mycontext
        {
            get
            {

                // Creates the context lazily, so a window that never reads the database never
                // opens one.
                if (_context == null)
                    _context = new departmentContext();
                return _context;
            }
            set
            {
                _context = value;
                // Notifies bindings only when a context is assigned; lazy creation in the getter
                // raises no notification.
                RaisePropertyChanged("mycontext");
            }
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        Window fenetreappelante;
        int Mychoixprintid = 0;
        Views.barcodeprintinfo Mybarcodeprintinfo;
        /// <summary>
        /// Trial record read by printetiquetteessai; only the first constructor sets it.
        /// </summary>
        private nomenclatureessai Myessai { get; set; }
        private int modeprintid { get; set; }
        /// <summary>
        /// Selects the discount tier in printetiquettevitrine: 0 or 1 uses remise, and 2 to 5 use
        /// remise2 to remise5 and also drop rows whose tier discount is not positive. Any other
        /// value prints a discount of 0.
        /// </summary>
        private int demarqueid { get; set; }
        /// <summary>
        /// Trial-label overload: it stores the template, the printer and the trial record that
        /// printetiquetteessai reads. modeprintid defaults to 77.
        /// </summary>
        public PrintbarcodedirectView(masterreport mymasterredport, string Myimprimante, nomenclatureessai _essai, int modeprintid = 77)
        {
                try
                {
                    // The field assignments below run only if InitializeComponent succeeds; any
                    // exception is caught and ignored, leaving those fields unset.
                    InitializeComponent();
                    this.mymasterredport = mymasterredport;
                    this.Myimprimante = Myimprimante;
                    this.modeprintid = modeprintid;
                    this.Myessai = _essai;
                }
                catch (Exception vm)
                {

                }
        }
        /// <summary>
        /// Stores sale lines, document number and id, and two sites. modeprintid defaults to 1 and
        /// demarqueid to 0.
        /// </summary>
        public PrintbarcodedirectView(masterreport mymasterredport, string Myimprimante,List<ViewModels.Detailvente> lsdata, long docnumero, site site1, site site2, long docid, int modeprintid = 1,int demarqueid=0)
        {
            try
            {
                 InitializeComponent();
                this.mymasterredport = mymasterredport;
                this.Myimprimante = Myimprimante;
                this.lsdata = lsdata;
                this.docnumero = docnumero;
                this.demarqueid = demarqueid;
                this.site1 = site1;
                this.site2 = site2;
                this.docid = docid;
                this.modeprintid = modeprintid;
                this.lsdatasolde = lsdatasolde;
            }
            catch (Exception vm)
            {

            }
        }
        /// <summary>
        /// Takes stock view rows and two sites; modeprintid defaults to 10.
        /// </summary>
        public PrintbarcodedirectView(masterreport mymasterredport, string Myimprimante,List<Model.stockstcview> lsdatastock, site site1, site site2, int modeprintid = 10, int demarqueid = 0)
        {
            try
            {
                InitializeComponent();
                this.mymasterredport = mymasterredport;
                this.Myimprimante = Myimprimante;
                this.docnumero = docnumero;
                this.demarqueid = demarqueid;
                this.site1 = site1;
                this.site2 = site2;
                this.modeprintid = modeprintid;
                this.lsdatastock = lsdatastock;
            }
            catch (Exception vm)
            {

            }
        }
        /// <summary>
        /// Supplies everything printetiquettevitrine reads: promotion rows, sites, optional sale
        /// lines and the calling window, which is closed when printing starts. Every parameter
        /// after docid is optional.
        /// </summary>
        public PrintbarcodedirectView(masterreport mymasterredport, string Myimprimante, List<vdetcodesoldepromo> lsdatasolde, List<Model.site> lssite, long docid, Window _ww=null, int modeprintid = 1, int demarqueid = 0, List<ViewModels.Detailvente> lsdata=null,int _Mychoixprintid=0, List<Model.stockstcview> lsdatastock=null, Galvalia.Views.barcodeprintinfo barinfo=null)
        {
            try
            {
                InitializeComponent();
                this.mymasterredport = mymasterredport;
                this.Myimprimante = Myimprimante;
                this.lsdatasolde = lsdatasolde;
                this.lssite = lssite;
                this.docid = docid;
                this.modeprintid = modeprintid;
                this.demarqueid = demarqueid;
                this.Mychoixprintid = _Mychoixprintid;
                this.fenetreappelante = _ww;
                this.lsdata = lsdata;
                this.lsdatastock = lsdatastock;
                this.Mybarcodeprintinfo = barinfo;
            }
            catch (Exception vm)
            {

            }
        }
        
        /// <summary>
        /// Prints shelf labels for discounted products that have stock, two per report page, and
        /// opens the result in FastReport's viewer. With origineid 1, stock comes from the sale
        /// lines in lsdata; with any other value it is summed across lssite from the database.
        /// </summary>
        private void printetiquettevitrine(int origineid = 0)
        {
            try
            {
                if (this.fenetreappelante != null)
                {
                    this.fenetreappelante.Close();
                }
                // Close does not leave this method, so execution continues past these checks.
                if (this.lsdatasolde == null || this.lsdatasolde.Count() == 0)
                {
                    this.Close();
                }
                if (mymasterredport == null)
                {
                    this.Close();
                }
                System.Drawing.Printing.PrinterSettings vr = new System.Drawing.Printing.PrinterSettings();
                Model.MyMasterObjectSource uy = new Model.MyMasterObjectSource();
                // lssite must not be null here, because both the ObservableCollection constructor
                // and Select throw on null, which lands in the catch.
                uy.sites = new System.Collections.ObjectModel.ObservableCollection<Model.site>(this.lssite);
                List<int> siteid = this.lssite.Select(x => x.siteid).ToList();
                List<Model.vdetcodesoldepromo> lsvdatasolde = new List<Model.vdetcodesoldepromo>();
                if (origineid == 1)
                {
                    // Sums qte per produitid: for example, two lines of product 5 with qte 2 and 3
                    // become one stock row of 5. produitid.Value throws if a line has no product
                    // id.
                    List<Model.stock> Stockdata = (from v in this.lsdata
                                             group v by new { v.produitid } into g
                                             select new Model.stock
                                             {
                                                 produitid = g.Key.produitid.Value,
                                                 qtestock = g.Sum(j => j.qte)
                                             }).ToList();
                    // The left join keeps every promotion row and gives 0 stock to products
                    // missing from Stockdata. The Where that follows removes those rows, so only
                    // products with positive summed stock get a label.
                    lsvdatasolde = (from prod in this.lsdatasolde
                                    join detail in Stockdata
              on prod.produitid equals detail.produitid into Details
                                    from m in Details.DefaultIfEmpty()
                                    select new { prod, m })
                .Select(x => new Model.vdetcodesoldepromo
                {
                    produitid = x.prod.produitid,
                    produitcode = x.prod.produitcode,
                    reference = x.prod.reference,
                    produitlibelle = x.prod.produitlibelle,
                    produitlibellecourt = x.prod.produitlibellecourt,
                    barcode2 = x.prod.barcode2,
                    ancienprix = x.prod.ancienprix,
                    remise = x.prod.remise,
                    prixttc = x.prod.prixttc,
                    remise2 = x.prod.remise2,
                    remise3 = x.prod.remise3,
                    remise4 = x.prod.remise4,
                    remise5 = x.prod.remise5,
                    prixttc2 = x.prod.prixttc2,
                    prixttc3 = x.prod.prixttc3,
                    prixttc4 = x.prod.prixttc4,
                    prixttc5 = x.prod.prixttc5,
                    qtestock = (x.m != null) ? x.m.qtestock : 0
                }).Where(x => x.qtestock > 0).OrderBy(x => x.produitcode).ToList();
                }
                else
                {
                    // Sums qtestock per product over the selected sites. ToList runs the query
                    // here, so the join below is done in memory.
                    var result1 = mycontext.vstockgeneralcts.AsNoTracking().Where(x => siteid.Contains(x.siteid)).GroupBy(
                  v => new
                  {
                      v.produitid
                  }).
                  Select(x => new Model.stock
                  {
                      produitid = x.Key.produitid,
                      qtestock = x.Sum(j => j.qtestock)
                  }).ToList();
                    // Same left join, copy and stock filter as the origineid 1 branch, but using
                    // database stock instead of sale quantities.
                    lsvdatasolde = (from prod in this.lsdatasolde
                                    join detail in result1
               on prod.produitid equals detail.produitid into Details
                                    from m in Details.DefaultIfEmpty()
                                    select new { prod, m })
            .Select(x => new Model.vdetcodesoldepromo
            {
                produitid = x.prod.produitid,
                produitcode = x.prod.produitcode,
                reference = x.prod.reference,
                produitlibelle = x.prod.produitlibelle,
                produitlibellecourt = x.prod.produitlibellecourt,
                barcode2 = x.prod.barcode2,
                ancienprix = x.prod.ancienprix,
                remise = x.prod.remise,
                prixttc = x.prod.prixttc,
                remise2 = x.prod.remise2,
                remise3 = x.prod.remise3,
                remise4 = x.prod.remise4,
                remise5 = x.prod.remise5,
                prixttc2 = x.prod.prixttc2,
                prixttc3 = x.prod.prixttc3,
                prixttc4 = x.prod.prixttc4,
                prixttc5 = x.prod.prixttc5,
                qtestock = (x.m != null) ? x.m.qtestock : 0
            }).Where(x => x.qtestock > 0).OrderBy(x => x.produitcode).ToList();
                }
                // For tiers 2 to 5, products without a positive discount at that tier are dropped;
                // tiers 0 and 1 keep every row.
                if (this.demarqueid == 2)
                {
                    lsvdatasolde = lsvdatasolde.Where(x => x.remise2 > 0).ToList();
                }
                else if (this.demarqueid == 3)
                {
                    lsvdatasolde = lsvdatasolde.Where(x => x.remise3 > 0).ToList();
                }
                else if (this.demarqueid == 4)
                {
                    lsvdatasolde = lsvdatasolde.Where(x => x.remise4 > 0).ToList();
                }
                else if (this.demarqueid == 5)
                {
                    lsvdatasolde = lsvdatasolde.Where(x => x.remise5 > 0).ToList();
                }

                if (lsvdatasolde != null && lsvdatasolde.Any())
                {
                    // The label's prixttc is the old price. prixttcapresremise applies the chosen
                    // tier as a percentage of ancienprix, rounds to 3 decimals, then passes the
                    // result to mydbinit.ArrondirMillimes with valeurarrondisolde. The last
                    // OrderBy leaves the labels sorted by produitcode.
                    var lsart = new System.Collections.ObjectModel.ObservableCollection<Galvalia.Views.barcodeprint>(lsvdatasolde.OrderBy(x => x.sousfamillelibelle).ThenBy(x => x.produitcode).
                         Select(x => new Galvalia.Views.barcodeprint
                         {
                             produitid = x.produitid,
                             produitcode = x.produitcode,
                             reference=x.reference,
                             barcode2 = x.barcode2,
                             produitlibelle = x.produitlibelle,
                             prixttc = x.ancienprix,
                             remise = (demarqueid <= 1) ? x.remise : (demarqueid == 2) ? x.remise2 : ((demarqueid == 3) ? x.remise3 : ((demarqueid == 4) ? x.remise4 : ((demarqueid == 5) ? x.remise5 : 0))),
                             prixttcapresremise = mydbinit.ArrondirMillimes(Math.Round((x.ancienprix) * (1-  (((demarqueid <= 1) ? x.remise : (demarqueid == 2) ? x.remise2 : ((demarqueid == 3) ? x.remise3 : ((demarqueid == 4) ? x.remise4 : ((demarqueid == 5) ? x.remise5 : 0)))) / 100)), 3), mydbinit.valeurarrondisolde) 
                         }).ToList()
                         .OrderBy(x => x.produitcode));

                    if (lsart != null && lsart.Any())
                    {
                        var mypagebarcodeprint = new System.Collections.ObjectModel.ObservableCollection<Galvalia.Views.pagebarcodeprint>();
                        // j is the slot within a page: at 1 the label goes into barcode1, and at 2
                        // it goes into barcode2 and the page is emitted. For labels A, B, C, A
                        // fills barcode1, B completes page 1, then C fills barcode1 and the loop
                        // ends with j at 2.
                        int j = 1;
                        int pageid = 1;
                        Galvalia.Views.barcodeprint barcode1 = null;
                        Galvalia.Views.barcodeprint barcode2 = null;
                        foreach (var c in lsart)
                        {
                            if (j == 2)
                            {
                                barcode2 = c;

                                mypagebarcodeprint.Add(new Galvalia.Views.pagebarcodeprint { pageid = pageid, barcode1 = barcode1, barcode2 = barcode2 });
                                pageid += 1;
                                j = 0;
                            }
                            else
                            {
                                barcode1 = c;
                            }
                            j += 1;
                        }
                        // j at 2 after the loop means an odd count left one label pending, so it
                        // gets its own page with an empty second slot. With an even count j is 1
                        // and nothing is added.
                        if (j == 2 && barcode1 != null)
                        {
                            mypagebarcodeprint.Add(new Galvalia.Views.pagebarcodeprint { pageid = pageid, barcode1 = barcode1, barcode2 = null });
                        }
                        uy.pagebarcodeprints = mypagebarcodeprint;
                        // Pauses half a second, then hides this window before FastReport opens its
                        // own view.
                        Thread.Sleep(500);
                        this.Hide();
                        Report report1 = new Report();
                        List<Model.MyMasterObjectSource> source1 = new List<Model.MyMasterObjectSource>() { uy };
                        // The template finds its data by the name MasterreportDB, so this name has
                        // to match the one used inside texteformat.
                        report1.RegisterData(source1, "MasterreportDB");
                        report1.LoadFromString(mymasterredport.texteformat);
                        // An empty printer name falls back to the ticket printer configured in
                        // mydbinit.
                        if (string.IsNullOrEmpty(this.Myimprimante))
                        {
                            vr.PrinterName = mydbinit.TicketPrinter;
                            report1.PrintSettings.Printer = mydbinit.TicketPrinter;
                        }
                        else
                        {
                            vr.PrinterName = this.Myimprimante;
                            report1.PrintSettings.Printer = this.Myimprimante;
                        }
                        // Show opens the report preview rather than printing directly, unlike
                        // printetiquetteessai.
                        report1.Show();
                    }
                }
            }
            catch (Exception vm)
            {
                // On any error the window closes and the exception message is shown; the finally
                // block and the last line close it again.
                this.Close();
                System.Windows.MessageBox.Show(vm.Message);
            }
            finally
            {
                this.Close();
            }
            this.Close();
        }
        /// <summary>
        /// Prints one label for the trial Myessai straight to the printer, with no dialog and one
        /// copy.
        /// </summary>
        private void printetiquetteessai()
        {
            try
            {
                // Returning here skips the Close after the try block, so the window stays open.
                if (Myessai == null)
                {
                    return;
                }
                #region je lis le masterreport
                
                if (this.mymasterredport == null)
                {
                    return;
                }

                #endregion
                System.Drawing.Printing.PrinterSettings vr = new System.Drawing.Printing.PrinterSettings();
                Model.MyMasterObjectSource uy = new Model.MyMasterObjectSource();
                // Takes the first project whose prospectid equals the trial's projetdevid. If none
                // is found, the property reads below throw and the catch shows the message.
                var vprojetdevetude = Model.projetdev.GetprojetdevInfo(mycontext.projetdevs.AsNoTracking().Where(x => x.prospectid == this.Myessai.projetdevid)).FirstOrDefault();
                // Trial values reuse barcodeprint fields: qte goes into prixttc, ph into
                // couleurlibelle and phreel into taillelibelle, so the template must read them
                // under those names.
                System.Collections.ObjectModel.ObservableCollection<Galvalia.Views.barcodeprint> mybarcodeprint = new System.Collections.ObjectModel.ObservableCollection<Galvalia.Views.barcodeprint>
                    {
                        new Galvalia.Views.barcodeprint {produitid = Myessai.nomenclatureessaiid, 
                            produitcode = Myessai.nomenclatureessaicode, 
                            produit2code = vprojetdevetude.projetdevcode, 
                            produitlibelle= vprojetdevetude.descriptionproduit, 
                            produitlibellecourt= vprojetdevetude.libelleclient, 
                            date=Myessai.dateoperation,prixttc=Myessai.qte, couleurlibelle=Myessai.ph, taillelibelle=Myessai.phreel}
                    };
                uy.barcodeprints = mybarcodeprint;
                Thread.Sleep(500);
                this.Hide();
                Report report1 = new Report();
                List<Model.MyMasterObjectSource> source1 = new List<Model.MyMasterObjectSource>() { uy };
                report1.RegisterData(source1, "MasterreportDB");
                report1.LoadFromString(mymasterredport.texteformat);
                if (string.IsNullOrEmpty(this.Myimprimante))
                {
                    vr.PrinterName = mydbinit.TicketPrinter;
                    report1.PrintSettings.Printer = mydbinit.TicketPrinter;
                }
                else
                {
                    vr.PrinterName = this.Myimprimante;
                    report1.PrintSettings.Printer = this.Myimprimante;
                }
                // No dialog and a single copy make this a direct print.
                report1.PrintSettings.ShowDialog = false;
                report1.PrintSettings.Copies = 1;
                // ShowProgress is a static FastReport setting, so switching it off also applies to
                // any report printed later in the process.
                Config.ReportSettings.ShowProgress = false;
                report1.Print();
            }
            catch (Exception vm)
            {
                // Errors close the window and show the exception text; the Close after the block
                // runs as well.
                this.Close();
                System.Windows.MessageBox.Show(vm.Message);
            }
            this.Close();
        }
    }
}
