/*
 * Window that prints barcode labels from stored FastReport templates: either one label for a
 * nomenclatureessai or two labels per detail line of a fichesuiveuse, depending on which
 * constructor opened it. Both constructors fill the printer combo from local and connected print
 * queues and the template combo from stored report templates, then preselect saved defaults. The
 * print button runs directprint, which reads the chosen template and printer from the combos and
 * calls the matching print method. That method hides the window, prints, and closes it.
 */
using DevExpress.Xpf.Editors;
using Galvalia.Model;
using Galvalia.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Drawing.Printing;
using System.Linq;
using System.Printing;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Microsoft.EntityFrameworkCore;
using FastReport;
using FastReport.Utils;
using DevExpress.Xpf.Core;
using System.Threading;
using LorraFen.Views;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour barcodeessaiView.xaml
    /// </summary>
    public partial class barcodeessaiView : Window, INotifyPropertyChanged
    {
        private departmentContext _context;
        private List<int> lssiteid;
        protected departmentContext mycontext
        {
            // Creates the database context on first access and reuses it for every later query in
            // the window, such as the template load and the detail lookups.
            get { return _context ?? (_context = new departmentContext()); }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");

            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The window sets DataContext to itself, so these notifications reach bindings to its own
        /// properties.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        public int Mypromoid
        { get; set; }
        public int Mymodeprintid
        { get; set; }


        /// <summary>
        /// Set only by the nomenclatureessai constructor; directprint uses it when
        /// Entityfichesuiveuse is null.
        /// </summary>
        private nomenclatureessai Entity
        { get; set; }
        /// <summary>
        /// Set only by the fichesuiveuse constructor; a non-null value makes directprint print
        /// component labels instead of a trial label.
        /// </summary>
        private fichesuiveuse Entityfichesuiveuse
        { get; set; }
        private List<fichesuiveusedet> Lsdet
        { get; set; }
        private List<Detailvente> Lsdatatransfert
        {
            get; set;
        }
        /// <summary>
        /// Opens the window for a single trial label. Any exception during setup is caught and
        /// ignored, so the window can still appear with the combos only partly filled.
        /// </summary>
        public barcodeessaiView(nomenclatureessai _Entity)
        {

            try
            {
                InitializeComponent();
                DataContext = this;
                Entity = _Entity;
                // Lists print queues from both local and connected printers; only their names are
                // kept for the printer combo.
                LocalPrintServer defaultPrintServer= new LocalPrintServer();
                Listprint = new List<string>();
                var printQueues = defaultPrintServer.GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Connections, EnumeratedPrintQueueTypes.Local });
                Listprint.AddRange(printQueues.Select(x => x.Name).ToList());
                RaisePropertyChanged("Listprint");
                comboprint.ItemsSource = Listprint;
                // The saved barcode printer is preselected only when it is still among the listed
                // queues; an unknown name leaves the combo empty.
                if (!string.IsNullOrEmpty(mydbinit.mybarcodeprinter))
                {
                    if (Listprint.Contains(mydbinit.mybarcodeprinter))
                    {
                        comboprint.EditValue = mydbinit.mybarcodeprinter;
                    }
                }
                combomodel.ItemsSource = modelebarcode;
                combomodel.DisplayMember = "libelle";
                combomodel.ValueMember = "masterreportid";
                // A saved default template is matched by its libelle, and the first match sets
                // Mymodeleid and the combo selection.
                if (!string.IsNullOrEmpty(mydbinit.mybarcodesolde))
                {
                    var mysolde = modelebarcode.Where(x => x.libelle == mydbinit.mybarcodesolde).FirstOrDefault();
                    if (mysolde != null)
                    {
                        Mymodeleid = mysolde.masterreportid;
                        combomodel.SelectedItem = mysolde;
                    }
                }
                // Mymodeleid stays 0 when no saved default matched, for example when
                // mybarcodesolde is empty or names a template that is not listed; the template
                // named barcodeessai is then used as a fallback.
                if (Mymodeleid <= 0)
                {
                    var mymod = modelebarcode.Where(x => x.libelle=="barcodeessai").FirstOrDefault();
                    if (mymod != null)
                    {
                        Mymodeleid =mymod.masterreportid;
                        combomodel.EditValue = Mymodeleid;
                       combomodel.SelectedItem = mymod;
                        
                    }
                }
                RaisePropertyChanged("Mymodeleid");
            }
            catch (Exception)
            {
            }
           

        }

        /// <summary>
        /// Opens the window for the component labels of one fichesuiveuse. Printer and template
        /// preselection work as in the other constructor, but the fallback template is the one
        /// named Etiquettecomposant.
        /// </summary>
        public barcodeessaiView(fichesuiveuse _Entity)
        {
            try
            {
                InitializeComponent();
                DataContext = this;
              
                this.Title = "Impresssion Etiquettes Composants";
                Entityfichesuiveuse = _Entity;
                LocalPrintServer defaultPrintServer = new LocalPrintServer();
                Listprint = new List<string>();
                var printQueues = defaultPrintServer.GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Connections, EnumeratedPrintQueueTypes.Local });
                Listprint.AddRange(printQueues.Select(x => x.Name).ToList());
                RaisePropertyChanged("Listprint");
                comboprint.ItemsSource = Listprint;
                if (!string.IsNullOrEmpty(mydbinit.mybarcodeprinter))
                {
                    if (Listprint.Contains(mydbinit.mybarcodeprinter))
                    {
                        comboprint.EditValue = mydbinit.mybarcodeprinter;
                    }
                }
                combomodel.ItemsSource = modelebarcode;
                combomodel.DisplayMember = "libelle";
                combomodel.ValueMember = "masterreportid";
                if (!string.IsNullOrEmpty(mydbinit.mybarcodesolde))
                {
                    var mysolde = modelebarcode.Where(x => x.libelle == mydbinit.mybarcodesolde).FirstOrDefault();
                    if (mysolde != null)
                    {
                        Mymodeleid = mysolde.masterreportid;
                        combomodel.SelectedItem = mysolde;
                    }
                }
                if (Mymodeleid <= 0)
                {
                    var mymod = modelebarcode.Where(x => x.libelle == "Etiquettecomposant").FirstOrDefault();
                    if (mymod != null)
                    {
                        Mymodeleid = mymod.masterreportid;
                        combomodel.EditValue = Mymodeleid;
                        combomodel.SelectedItem = mymod;

                    }
                }
                RaisePropertyChanged("Mymodeleid");
            }
            catch (Exception)
            {
            }

        }
        public virtual List<string> Listprint
        { get; set; }
        public int Mymodeleid
        { get { return _Mymodeleid; } set { _Mymodeleid = value; RaisePropertyChanged("Mymodeleid"); } }
        private int _Mymodeleid;

        private List<string> _Listprint;
        public ObservableCollection<masterreport> modelebarcode
        {
            get
            {
                try
                {
                    // Loaded from the database on first read: only templates with reporttypeid 4,
                    // without change tracking. If the query throws, the error is swallowed, null
                    // is returned, and the next read tries again.
                    if (this._modelebarcode == null)
                    {
                        this._modelebarcode = new ObservableCollection<masterreport>(mycontext.masterreports
                        .AsNoTracking().Where(x => x.reporttypeid == 4));
                    }
                }
                catch (Exception)
                {
                }

                return this._modelebarcode;
            }
            set
            {
                this._modelebarcode = value;
                this.RaisePropertyChanged("modelebarcode");
            }
        }
        private  ObservableCollection<masterreport> _modelebarcode;


        /// <summary>
        /// Builds label rows from the detail lines of Entityfichesuiveuse and prints them through
        /// the chosen template. Returns quietly when the sheet or the template is missing; errors
        /// close the window and are shown in a message box.
        /// </summary>
        private void printetiquettecomposants(masterreport mymasterredport, string Myimprimante)
        {
            try
            {
                if (Entityfichesuiveuse == null)
                {
                    return;
                }
                if (mymasterredport == null)
                {
                    return;
                }

                // Detail lines are filtered by fichesuiveuseid and passed through
                // GetfichesuivedetInfo. Each resulting line must carry its produit, because the
                // code and libelle below are read from it.
                var mydet = fichesuiveusedet.GetfichesuivedetInfo(mycontext.fichesuiveusedets.AsNoTracking().Where(x => x.fichesuiveuseid == Entityfichesuiveuse.fichesuiveuseid)).ToList();
                if (mydet == null)
                {
                    return;
                }
                PrinterSettings mysetting = new PrinterSettings();
                MyMasterObjectSource myreportObjectSource = new MyMasterObjectSource();
                // The sheet number and lot number reach the template as paramstring and
                // paramstring2.
                myreportObjectSource.paramstring = Entityfichesuiveuse.fichesuiveusenumero.ToString();
                myreportObjectSource.paramstring2 = Entityfichesuiveuse.numerolot.ToString();
                var list = new ObservableCollection<barcodeprint>();
                // Each detail line adds two identical rows, so a sheet with 3 lines yields 6
                // labels; the line quantity travels in prixttc.
                foreach (var item in mydet)
                { 
                    list.Add(new barcodeprint() { produitid = item.produitid, produitcode = item.produit.produitcode,
                        produitlibelle = item.produit.produitlibelle, prixttc=item.qte
                    });
                    list.Add(new barcodeprint() { produitid = item.produitid, produitcode = item.produit.produitcode,
                        produitlibelle = item.produit.produitlibelle,prixttc=item.qte
                    });
                }
                myreportObjectSource.barcodeprints = list;

                // The window is hidden after a half-second pause and before the report runs; both
                // print methods close it on success and on error.
                Thread.Sleep(500);
                this.Hide();

                Report mReport = new FastReport.Report();
                List<MyMasterObjectSource> myreport = new List<MyMasterObjectSource>() { myreportObjectSource };

                // The data is registered under the name MasterreportDB as a one-item list, so the
                // template text in texteformat must refer to that data source name.
                mReport.RegisterData(myreport, "MasterreportDB");
                mReport.LoadFromString(mymasterredport.texteformat);

                // An empty printer name falls back to mydbinit.TicketPrinter; calls from
                // directprint never pass an empty name.
                if (string.IsNullOrEmpty(Myimprimante))
                {
                    mysetting.PrinterName = mydbinit.TicketPrinter;
                    mReport.PrintSettings.Printer = mydbinit.TicketPrinter;
                }
                else
                {
                    mysetting.PrinterName = Myimprimante;
                    mReport.PrintSettings.Printer = Myimprimante;

                }

                mReport.PrintSettings.ShowDialog = false;
                mReport.PrintSettings.Copies = 1;
                // ShowProgress is a process-wide FastReport setting, so turning it off here also
                // affects every later report.
                FastReport.Utils.Config.ReportSettings.ShowProgress = false;
                // Show opens the report in a preview window rather than sending it to the printer,
                // unlike the trial path, which calls Print.
                mReport.Show();
            }
            catch (Exception ex)
            {
                this.Close();
                MessageBox.Show(ex.Message);
            }
           
            this.Close();
        }
        /// <summary>
        /// Prints one label for a trial record, combining its own fields with those of its
        /// projetdev.
        /// </summary>
        private void printetiquetteessai(nomenclatureessai Myessai, masterreport mymasterredport, string Myimprimante)
        {
            try
            {
                if (Myessai == null)
                {
                    return;
                }
                if (mymasterredport == null)
                {
                    return;
                }
                string mytitle = "Impression Etiquette Essai N° " + Myessai.nomenclatureessaicode.ToString();
                PrinterSettings mysetting = new PrinterSettings();
                MyMasterObjectSource myreportObjectSource = new MyMasterObjectSource();
                // If no projetdev matches projetdevid, myprojet is null and reading its fields
                // throws; the catch then closes the window and shows the message.
                var myprojet = projetdev.GetprojetdevInfo(mycontext.projetdevs.AsNoTracking()
                    .Where(x => x.projetdevid==Myessai.projetdevid)).FirstOrDefault();
               
                var list = new ObservableCollection<barcodeprint>();
                // The trial id serves as produitid and, as text, as barcode2; ph and phreel are
                // carried in couleurlibelle and taillelibelle, and the quantity in prixttc.
                list.Add(new barcodeprint()
                {
                     produitid = Myessai.nomenclatureessaiid,
                     produitcode = Myessai.nomenclatureessaicode,
                     produit2code = myprojet.projetdevcode,
                    produitlibelle = myprojet.descriptionproduit,
                    produitlibellecourt = myprojet.libelleclient,
                    date = Myessai.dateoperation,
                    prixttc = Myessai.qte,
                    couleurlibelle = Myessai.ph,
                    taillelibelle = Myessai.phreel,
                    barcode2 = Myessai.nomenclatureessaiid.ToString(),
                    reference =Myessai.nomenclatureessaicode
                });
               
             
                myreportObjectSource.barcodeprints = list;

                Thread.Sleep(500);
                this.Hide();

                Report mReport = new Report();
                List<MyMasterObjectSource> myreport = new List<MyMasterObjectSource>() { myreportObjectSource };

                mReport.RegisterData(myreport, "MasterreportDB");
                mReport.LoadFromString(mymasterredport.texteformat);

                if (string.IsNullOrEmpty(Myimprimante))
                {
                    mysetting.PrinterName = mydbinit.TicketPrinter;
                    mReport.PrintSettings.Printer = mydbinit.TicketPrinter;
                }
                else
                {
                    mysetting.PrinterName = Myimprimante;
                    mReport.PrintSettings.Printer = Myimprimante;

                }

                mReport.PrintSettings.ShowDialog = false;
                mReport.PrintSettings.Copies = 1;
                FastReport.Utils.Config.ReportSettings.ShowProgress = false;
                // Prints straight to the selected printer, with no dialog and one copy.
                mReport.Print();
            }
            catch (Exception ex)
            {
                this.Close();
                MessageBox.Show(ex.Message);
            }

            this.Close();

        }

        /// <summary>
        /// Reads the chosen template and printer from the combos and calls the print method for
        /// whichever entity opened the window. Returns false with a message when either choice is
        /// missing. Otherwise returns true, including when an exception is caught and ignored.
        /// </summary>
        private async Task<bool> directprint()
        {
            try
            {
                if (combomodel.SelectedItem != null)
                {
                    // The template is found by matching the combo's displayed text against
                    // libelle, so when two templates share a libelle the first one is used.
                    var mymasterreport = modelebarcode.Where(x => x.libelle == combomodel.Text).FirstOrDefault();
                    if (mymasterreport == null)
                    {
                        DXMessageBox.Show("Model Barcode non valide");
                        return false;
                    }
                   
                    var myimprimante = comboprint.Text;
                    if (String.IsNullOrEmpty(myimprimante))
                    {
                        DXMessageBox.Show("Imprimante Barcode non valide");
                        return false;
                    }
                    barcodeprintinfo mybarcodeinfo = new barcodeprintinfo();
                    mybarcodeinfo.mymasterredport = mymasterreport;
                    mybarcodeinfo.Myimprimante = myimprimante;
                    mybarcodeinfo.modeprintid = Mymodeprintid;
                    // A fichesuiveuse takes precedence; the trial path runs only when that
                    // constructor was not used.
                    if (Entityfichesuiveuse != null)
                    {
                        printetiquettecomposants(mymasterreport, myimprimante);
                    }
                    else
                    {
                        printetiquetteessai(Entity,mymasterreport, myimprimante);
                    }
                    
                }
                else
                {
                    DXMessageBox.Show("Model Barcode non valide");
                    return false;
                }


                
                
            }
            catch (Exception)
            {
            }
            return true;
        }

        /// <summary>
        /// Runs directprint and ignores its boolean result.
        /// </summary>
        private async void btadd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                await directprint();
            }
            catch (Exception)
            {
            }
           
        }

        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        private void Combosite_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
        }
    }
}
