/*
 * A WPF window that previews and prints barcode labels for the rows in _Listeproduits, using
 * FastReport templates taken from masterreport rows whose reporttypeid is 4. The constructor fills
 * the printer list and picks a default template id. Window_Loaded then runs initparams, which
 * overrides that choice depending on the Issolde or Ispromo flag and reads the printer name from
 * mydbinit. Preview and print both wrap the rows in a MyMasterObjectSource and register it as
 * "MasterreportDB" before loading the template text from Selectedmodele. In promo mode, MyPrint
 * first groups the rows two per pagebarcodeprint page.
 */
using DevExpress.Mvvm;
using FastReport;
using FastReport.Export;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using Galvalia.Model;
using DevExpress.Xpf.Core;
using System.Collections.ObjectModel;
using System.Runtime.ConstrainedExecution;
using System.Threading.Tasks;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for barcodectsearch.xaml
    /// </summary>
    public partial class barcodectsearch : Window, INotifyPropertyChanged
    {

        /// <summary>
        /// Creates the departmentContext on first read and then reuses it. Assigning a new context
        /// replaces the cached one and notifies bindings.
        /// </summary>
        public departmentContext mycontext { get { return _context ?? (_context = new departmentContext()); } set { _context = value;  RaisePropertyChanged("mycontext"); } }
        private departmentContext _context;
        private List<string> _Listprint;
        private Window mywindow1;
        private bool Issolde;
        private bool Ispromo;
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given name, and does nothing when no handler is attached.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        public site Mysite { get; set; }
        public site Mysite2 { get; set; }
        private ObservableCollection<barcodeprint> _Myprodselects = new ObservableCollection<barcodeprint>();
        /// <summary>
        /// Holds the rows that get previewed and printed. It is replaced by the constructor's prod
        /// argument when one is passed, and otherwise stays an empty collection.
        /// </summary>
        public ObservableCollection<barcodeprint> _Listeproduits = new ObservableCollection<barcodeprint>();

        /// <summary>
        /// All setup runs inside one try block whose catch is empty. An exception at any step skips
        /// the remaining steps, and the window still opens.
        /// </summary>
        public barcodectsearch(bool issolde = false, ObservableCollection<barcodeprint> prod = null, site Mysite = null, site Mysite2 = null, bool ispromo = false)
        {
            try
            {
                InitializeComponent();
                // Binds the XAML to this window's own properties, so RaisePropertyChanged calls
                // reach the controls.
                DataContext = this;
                if (prod != null)
                {
                    _Listeproduits = prod;
                }
                this.Mysite = Mysite;
                this.Mysite2 = Mysite2;
                RaisePropertyChanged("Myentetelibellle");
                Issolde = issolde;
                Ispromo = ispromo;
                RaisePropertyChanged("modelebarcode");
                var localPrinter = new System.Printing.LocalPrintServer();
                Listprint = new List<string>();
                // Collects the names of local and connected print queues into Listprint.
                var printers = localPrinter.GetPrintQueues(new[] { System.Printing.EnumeratedPrintQueueTypes.Local, System.Printing.EnumeratedPrintQueueTypes.Connections });
                Listprint.AddRange(printers.Select(x => x.Name).ToList());

                RaisePropertyChanged("Listprint");
                // Looks for a template whose libelle equals the configured name
                // mydbinit.mybarcodemodele1.
                if (!string.IsNullOrEmpty(mydbinit.mybarcodemodele1))
                {
                    var r = modelebarcode.Where(x => x.libelle == mydbinit.mybarcodemodele1).FirstOrDefault();
                    if (r != null)
                    {
                        Mymodeleid = r.masterreportid;
                    }
                }

                // Mymodeleid is still 0 when no name is configured or no template matched, so the
                // first template is used. If modelebarcode is empty, FirstOrDefault returns null,
                // the member access throws, and the catch below swallows it.
                if (Mymodeleid <= 0)
                {
                    Mymodeleid = modelebarcode.FirstOrDefault().masterreportid;
                }
                RaisePropertyChanged("Mymodeleid");
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// variable pour les parametres set from parent
        /// </summary>
        public string Mylibellesite { get; set; }
        public string Myentetelibellle { get; set; }
        public ObservableCollection<barcodeprint> Myprodselects
        {
            get
            {
                try
                {
                    return _Myprodselects;
                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {
                _Myprodselects = value;
                RaisePropertyChanged("Myprodselects");
            }
        }
        public string Myimprimante { get; set; }

        private string _Selectedimprimante;
        public string Selectedimprimante
        {
            get { return _Selectedimprimante; }
            set { _Selectedimprimante = value; RaisePropertyChanged("Selectedimprimante"); }
        }
        public virtual List<string> Listprint { get; set; }
        private int _Mymodeleid;
        public int Mymodeleid
        {
            get { return _Mymodeleid; }
            set { _Mymodeleid = value; RaisePropertyChanged("Mymodeleid"); }
        }

        private ObservableCollection<masterreport> _modelebarcode;
        /// <summary>
        /// Runs the query for reporttypeid 4 only on first access, without change tracking, and
        /// keeps the result. If the query throws, the field stays null and the getter returns null.
        /// </summary>
        public ObservableCollection<masterreport> modelebarcode
        {
            get
            {
                try
                {
                    if (_modelebarcode == null)
                    {

                        _modelebarcode = new ObservableCollection<masterreport>(mycontext.masterreports.Where(x => x.reporttypeid == 4).AsNoTracking());
                    }
                }
                catch (Exception)
                {
                }
                return _modelebarcode;
            }
            set
            {
                _modelebarcode = value;
                RaisePropertyChanged("modelebarcode");
            }
        }
        private masterreport _Selectedmodele;
        public masterreport Selectedmodele { get { return _Selectedmodele; } set { _Selectedmodele = value; RaisePropertyChanged("Selectedmodele"); } }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Lets the user drag the borderless window by holding the left button on any area that
        /// does not handle the press itself.
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left && e.ButtonState == MouseButtonState.Pressed)
                DragMove();
        }
        /// <summary>
        /// Replaced by a new Report each time a preview is built. CurrentReport only reads it.
        /// </summary>
        private FastReport.Report m_FReport;
        protected FastReport.Report CurrentReport
        {
            get
            {
                return m_FReport;
            }
        }
        /// <summary>
        /// Builds the preview only when the second tab (index 1) becomes selected. Only the first
        /// row of _Listeproduits is shown. If the list is empty, prod is null and col holds a
        /// single null entry.
        /// </summary>
        private void DXTabControl_SelectionChanged_3(object sender, TabControlSelectionChangedEventArgs e)
        {
            try
            {
                if (mytab.SelectedIndex == 1)
                {
                    if (DataContext == null)
                        return;

                    var prod = _Listeproduits.FirstOrDefault();
                    if (Selectedmodele == null)
                        return;

                    m_FReport = new FastReport.Report();
                    Galvalia.Model.MyMasterObjectSource myobjsource = new MyMasterObjectSource();
                    List<MyMasterObjectSource> mm = new List<MyMasterObjectSource>();
                    ObservableCollection<barcodeprint> col = new ObservableCollection<barcodeprint>();
                    col.Add(prod);
                    myobjsource.mysociete = mydbinit.mysociete;
                    myobjsource.barcodeprints = col;
                    if (Mysite != null)
                    {
                        myobjsource.sites = new ObservableCollection<site>() { Mysite };
                    }
                    if (Mysite2 != null)
                    {
                        myobjsource.site2s = new ObservableCollection<site>() { Mysite2 };
                    }
                    myobjsource.paramstring = Myentetelibellle;
                    myobjsource.paramstring2 = Mylibellesite;
                    mm.Add(myobjsource);
                    // The data is registered under "MasterreportDB" before the template text is
                    // loaded. Assigning frPreviewControl before Show makes the report render in
                    // the embedded control, not in a separate window.
                    CurrentReport.RegisterData(mm, "MasterreportDB");
                    CurrentReport.LoadFromString(Selectedmodele.texteformat);
                    CurrentReport.Preview = frPreviewControl;
                    CurrentReport.Show();
                }
            }
            catch (Exception ex)
            {
            }

        }

        /// <summary>
        /// Rebuilds the same first-row preview as the tab handler, but only while tab 1 is active,
        /// and without the DataContext check.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mytab.SelectedIndex == 1)
                {
                    var prod = _Listeproduits.FirstOrDefault();
                    if (Selectedmodele == null)
                        return;

                    m_FReport = new FastReport.Report();
                    Galvalia.Model.MyMasterObjectSource myobjsource = new MyMasterObjectSource();
                    List<MyMasterObjectSource> mm = new List<MyMasterObjectSource>();
                    ObservableCollection<barcodeprint> col = new ObservableCollection<barcodeprint>();
                    col.Add(prod);
                    myobjsource.mysociete = mydbinit.mysociete;
                    myobjsource.barcodeprints = col;

                    if (Mysite != null)
                    {
                        myobjsource.sites = new ObservableCollection<site>() { Mysite };
                    }
                    if (Mysite2 != null)
                    {
                        myobjsource.site2s = new ObservableCollection<site>() { Mysite2 };
                    }
                    myobjsource.paramstring = Myentetelibellle;
                    myobjsource.paramstring2 = Mylibellesite;
                    mm.Add(myobjsource);
                    CurrentReport.RegisterData(mm, "MasterreportDB");
                    CurrentReport.LoadFromString(Selectedmodele.texteformat);
                    CurrentReport.Preview = frPreviewControl;
                    CurrentReport.Show();
                }

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Chooses Mymodeleid by mode. Issolde is tested first, so it wins over Ispromo. When a
        /// branch finds no matching template, Mymodeleid keeps the value set by the constructor.
        /// The printer name is taken from mydbinit in every mode.
        /// </summary>
        public void initparams()
        {
            try
            {
                if (Issolde)
                {
                    if (!string.IsNullOrEmpty(mydbinit.mybarcodesolde))
                    {
                        var r = modelebarcode.Where(x => x.libelle == mydbinit.mybarcodesolde).FirstOrDefault();
                        if (r != null)
                        {
                            Mymodeleid = r.masterreportid;
                        }
                    }

                    if (string.IsNullOrEmpty(mydbinit.mybarcodesolde) || !modelebarcode.Any(x => x.libelle == mydbinit.mybarcodesolde))
                    {
                        var r = modelebarcode.Where(x => x.libelle == "barcodesolde").FirstOrDefault();
                        if (r != null)
                        {
                            Mymodeleid = r.masterreportid;
                        }
                    }
                    RaisePropertyChanged("Mymodeleid");
                }
                else if (Ispromo)
                {
                    // For promotions the "Promotion" template replaces the earlier choice when it
                    // exists.
                    var r = modelebarcode.Where(x => x.libelle == "Promotion").FirstOrDefault();
                    if (r != null)
                    {
                        Mymodeleid = r.masterreportid;
                    }
                    RaisePropertyChanged("Mymodeleid");
                }
                else
                {
                    if (!string.IsNullOrEmpty(mydbinit.mybarcodemodele1))
                    {
                        var r = modelebarcode.Where(x => x.libelle == mydbinit.mybarcodemodele1).FirstOrDefault();
                        if (r != null)
                        {
                            Mymodeleid = r.masterreportid;
                        }
                    }

                    // This repeats the constructor's default rule, so it only changes anything if
                    // the constructor left Mymodeleid at 0 or below.
                    if (Mymodeleid <= 0)
                    {
                        Mymodeleid = modelebarcode.FirstOrDefault().masterreportid;
                    }
                    RaisePropertyChanged("Mymodeleid");
                }

                Myimprimante = mydbinit.mybarcodeprinter;
                RaisePropertyChanged("Myimprimante");
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// A parameter whose ToString is "1" prints directly through ShowReportbarcode. Any other
        /// value, including null, goes through mycalcul.ShowReport with false. The window closes
        /// after either path. It stays open when Selectedmodele is null, when the reloaded template
        /// is missing, or when an exception is swallowed.
        /// </summary>
        public void MyPrint(object obj)
        {
            try
            {
                if (Selectedmodele == null)
                {
                    DXMessageBox.Show("Model Barcode non valide");
                    return;
                }
                MyMasterObjectSource myobjsource = new MyMasterObjectSource();
                myobjsource.mysociete = mydbinit.mysociete;
                myobjsource.paramstring = Myentetelibellle;
                myobjsource.paramstring2 = Mylibellesite;


                // Pairs the rows two per page, with ncpt1 cycling 1,2. With rows A, B, C: A sets
                // bk; B emits page 1 (A, B) and resets ncpt1 to 1; C sets bk and leaves ncpt1 at
                // 2, so the check after the loop emits page 2 (C, null). With two rows or none,
                // ncpt1 ends at 1 and no extra page is added.
                if (Ispromo)
                {
                    ObservableCollection<pagebarcodeprint> pagebarcodeprints = new ObservableCollection<pagebarcodeprint>();
                    int ncpt1 = 1;
                    ObservableCollection<barcodeprint> mypagebarcodeprint = new ObservableCollection<barcodeprint>();
                    int pageid = 1;
                    barcodeprint bk = null;
                    barcodeprint bk2 = null;
                    foreach (barcodeprint row in _Listeproduits)
                    {
                        if (ncpt1 == 2)
                        {
                            bk2 = row;
                            pagebarcodeprints.Add(new pagebarcodeprint()
                            {
                                pageid = pageid,
                                barcode1 = bk,
                                barcode2 = bk2,
                            });
                            pageid += 1;
                            ncpt1 = 0;
                        }
                        else
                        {
                            bk = row;
                        }
                        ncpt1 += 1;
                    }
                    // Adds the odd last row alone on a final page. The emptied counter after a
                    // full pair prevents a stale bk from being repeated.
                    if (ncpt1 == 2 && bk != null)
                    {
                        pagebarcodeprints.Add(new pagebarcodeprint()
                        {
                            pageid = pageid,
                            barcode1 = bk,
                            barcode2 = null,
                        });
                    }
                    myobjsource.pagebarcodeprints = pagebarcodeprints;
                }
                else
                {
                    // Outside promo mode, the whole list is passed as it stands, without paging.
                    myobjsource.barcodeprints = _Listeproduits;
                }



                if (Mysite != null)
                {
                    myobjsource.sites = new ObservableCollection<site>() { Mysite };
                }
                if (Mysite2 != null)
                {
                    myobjsource.site2s = new ObservableCollection<site>() { Mysite2 };
                }

                if (obj != null && obj.ToString() == "1")
                {
                    // The template is read again from the database by libelle, without tracking.
                    // If no row matches, the method returns without printing and without closing
                    // the window.
                    var testmodele = mycontext.masterreports.AsNoTracking().Where(x => x.libelle == Selectedmodele.libelle)
                 .FirstOrDefault();
                    if (testmodele == null)
                        return;
                    ShowReportbarcode(myobjsource, testmodele, true, 1, Myimprimante);
                }
                else
                {
                    mycalcul.ShowReport(myobjsource, Selectedmodele.libelle, false, Myimprimante);
                }
                this.Close();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Prints directly or opens a preview dialog for one MyMasterObjectSource. When the company
        /// has an email address, its mail settings are written into FastReport's global Config with
        /// SSL on, so they apply to every later report in the process. The report's own email
        /// recipients and subject are set only when myobj supplies them. Any exception is reported
        /// in a message box rather than swallowed.
        /// </summary>
        public static void ShowReportbarcode(MyMasterObjectSource myobj, masterreport mymasterredport, bool isdirect, int nbrcopy = 1, string printname = "")
        {
            try
            {
                if (mymasterredport == null)
                    return;
                FastReport.Report compReport = new FastReport.Report();
                if (!string.IsNullOrEmpty(mydbinit.mysociete.emailadresse))
                {
                    FastReport.Utils.Config.EmailSettings.Address = mydbinit.mysociete.emailadresse;
                    FastReport.Utils.Config.EmailSettings.Name = mydbinit.mysociete.emailname;
                    FastReport.Utils.Config.EmailSettings.Host = mydbinit.mysociete.emailhost;
                    FastReport.Utils.Config.EmailSettings.Port = mydbinit.mysociete.emailport;
                    FastReport.Utils.Config.EmailSettings.UserName = mydbinit.mysociete.emailusername;
                    FastReport.Utils.Config.EmailSettings.Password = mydbinit.mysociete.emailpassword;
                    FastReport.Utils.Config.EmailSettings.EnableSSL = true;
                }

                List<MyMasterObjectSource> my = new List<MyMasterObjectSource>();
                my.Add(myobj);
                compReport.RegisterData(my, "MasterreportDB");
                compReport.LoadFromString(mymasterredport.texteformat);
                if (!string.IsNullOrEmpty(myobj.paramsemail))
                {
                    compReport.EmailSettings.Recipients = new string[] { myobj.paramsemail };
                }
                if (!string.IsNullOrEmpty(myobj.paramsemailsubject))
                {
                    compReport.EmailSettings.Subject = myobj.paramsemailsubject;
                }

                System.Drawing.Printing.PrinterSettings printSettings = new System.Drawing.Printing.PrinterSettings();
                // The CustomPreview control is attached in both modes, but its dialog is opened
                // only for non-direct output.
                MasterReport.CustomPreview custPreview = new MasterReport.CustomPreview();
                compReport.Preview = custPreview.previewcontrol;
                if (isdirect)
                {
                    // An empty printname falls back to mydbinit.TicketPrinter. The print dialog is
                    // suppressed and nbrcopy copies are sent.
                    if (string.IsNullOrEmpty(printname))
                    {
                        printSettings.PrinterName = mydbinit.TicketPrinter;
                        compReport.PrintSettings.Printer = mydbinit.TicketPrinter;
                    }
                    else
                    {
                        printSettings.PrinterName = printname;
                        compReport.PrintSettings.Printer = printname;
                    }

                    compReport.PrintSettings.ShowDialog = false;
                    compReport.PrintSettings.Copies = nbrcopy;
                    compReport.Print();
                }
                else
                {
                    compReport.Show();
                    custPreview.ShowDialog();
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Runs MyPrint on a thread-pool task with the given mode string. It returns null only if
        /// starting the task throws.
        /// </summary>
        private Task DoWorkAsync(string modeprintid)
        {
            try
            {
                return Task.Run(() =>
                {
                    this.MyPrint(modeprintid);
                });
            }
            catch (Exception ex)
            {
            }
            return null;
        }

        /// <summary>
        /// Runs after the constructor, so the mode-specific template and printer chosen in
        /// initparams replace the constructor's defaults.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            { 
                initparams();

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Mode "0" hands the labels to mycalcul.ShowReport.
        /// </summary>
        private void bprint0_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MyPrint("0");

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Mode "1" sends the labels straight to the printer through ShowReportbarcode.
        /// </summary>
        private void bprint1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MyPrint("1");
            }
            catch (Exception ex)
            {
            }
        }
    }


    public partial class pagebarcodeprint
    {
        /// <summary>
        /// One label page in promo mode. MyPrint numbers pageid from 1 upward and fills barcode1
        /// and barcode2. It never sets barcode3 or barcode4.
        /// </summary>
        public int pageid { get; set; }
        public barcodeprint barcode1 { get; set; }
        public barcodeprint barcode2 { get; set; }
        public barcodeprint barcode3 { get; set; }
        public barcodeprint barcode4 { get; set; }


    }
    public partial class barcodeprint
    {

        /// <summary>
        /// One label's data. Instances reach the templates through MyMasterObjectSource, either
        /// directly as barcodeprints or inside pagebarcodeprint pages.
        /// </summary>
        public long produitid { get; set; }
        public long produit2id { get; set; }
        public string produitcode { get; set; }
        public string produit2code { get; set; }
        public string codeparent { get; set; }
        public string produitlibelle { get; set; }
        public string produitlibellecourt { get; set; }
        public string reference { get; set; }
        public string taillelibelle { get; set; }
        public string couleurlibelle { get; set; }
        public string barcode2 { get; set; }
        public decimal prixttcapresremise { get; set; }
        public decimal remise { get; set; }
        public decimal prixttc { get; set; }
        public string famillelibelle { get; set; }
        public string sousfamillelibelle { get; set; }
        public string marquelibelle { get; set; }
        public string rayonlibelle { get; set; }
        public string saisonlibelle { get; set; }
        public string groupelibelle { get; set; }
        public DateTime date { get; set; }

    }
}
