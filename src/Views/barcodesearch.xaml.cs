/*
 * Lets the user choose a barcode report template and a printer, preview the first product with
 * that template, then print the whole product list. The constructor stores the caller's products
 * and fills the printer list, and Window_Loaded then calls initparams, which picks a default
 * template id and printer from mydbinit settings, with Issolde deciding which setting applies.
 * Switching to the second tab builds a FastReport preview from Selectedmodele. The two print
 * buttons go through MyPrint, either by template name via mycalcul.ShowReport or by fetching the
 * template again for ShowReportDirect, and then close the window.
 */
using DevExpress.Xpf.Core;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Input;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour barcodesearch.xaml
    /// </summary>
    public partial class barcodesearch : Window, INotifyPropertyChanged
    {
        #region initialisation

        private departmentContext _context;

        public departmentContext mycontext
        {
            // Created on first read and kept, so every template query in this window shares one
            // context.
            get => _context ?? (_context = new departmentContext());
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion initialisation
        private ObservableCollection<barcodeprint> _Myprodselects = new ObservableCollection<barcodeprint>();
        /// <summary>
        /// Products to print: MyPrint sends all of them, while the preview shows only the first.
        /// </summary>
        public ObservableCollection<barcodeprint> _Listeproduits = new ObservableCollection<barcodeprint>();
        public barcodesearch(bool issolde = false, List<barcodeprint> prod = null)
        {
            try
            {
                InitializeComponent();
                // Bindings resolve against this window's own properties, so each setter has to
                // raise PropertyChanged for the view to refresh.
                this.DataContext = this;
                if (prod != null)
                {
                    // Copies prod's items into a new collection; with no prod the list stays
                    // empty.
                    _Listeproduits = new(prod);
                }

                // Set before Window_Loaded runs, because initparams reads it to choose between the
                // solde and normal template settings.
                Issolde = issolde;
                // Makes bindings re-read modelebarcode, which runs the template query.
                RaisePropertyChanged("modelebarcode");
                LocalPrintServer LPS = new LocalPrintServer();
                this.Listprint = new List<string>();
                // Lists printers installed on this machine as well as connected ones; only their
                // names are kept.
                PrintQueueCollection qs = LPS.GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections });
                Listprint.AddRange(qs.Select(x => x.Name).ToList());
                // Listprint is a plain auto-property, so the change is announced by hand after it
                // is filled.
                RaisePropertyChanged("Listprint");
            }
            catch (Exception )
            {
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<barcodeprint> Myprodselects { get => _Myprodselects; set
            {
                _Myprodselects = value;
                RaisePropertyChanged("Myprodselects");
            }
        }
        public string Myimprimante { get; set; }
        private string _Selectedimprimante;

        public string Selectedimprimante { get => _Selectedimprimante; set {  _Selectedimprimante = value;
                RaisePropertyChanged("Selectedimprimante");
            } }
        public virtual List<string> Listprint { get; set; }
        private int _Mymodeleid;

        public int Mymodeleid { get => _Mymodeleid; set {
                _Mymodeleid = value;
                RaisePropertyChanged("Mymodeleid");
            } }
        private System.Collections.ObjectModel.ObservableCollection<masterreport> _modelebarcode;

        public System.Collections.ObjectModel.ObservableCollection<masterreport> modelebarcode
        {
            get
            {
                try
                {
                    // Each read runs a new untracked query for masterreports with reporttypeid 4
                    // and returns a fresh collection; on any error the getter returns null.
                    _modelebarcode = new System.Collections.ObjectModel.ObservableCollection<masterreport>(mycontext.masterreports.Where(x=>x.reporttypeid == 4).AsNoTracking());
                    return _modelebarcode;
                }
                catch (Exception )
                {
                }
                return null;
            }
            set
            {
                _modelebarcode = value;
                RaisePropertyChanged("modelebarcode");
            }
        }

        private masterreport _Selectedmodele;

        public masterreport Selectedmodele { get => _Selectedmodele; set
            {
                _Selectedmodele = value;
                RaisePropertyChanged("Selectedmodele");
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the window be dragged by pressing the left button anywhere on it.
            if (e.ChangedButton == MouseButton.Left && e.ButtonState == MouseButtonState.Pressed)
                DragMove();
        }

        private Window mywindow1 = null;
        private bool Issolde;
        private FastReport.Report m_FReport;
        protected FastReport.Report CurrentReport
        {
            get
            {
                return m_FReport;
            }
        }

        private void DXTabControl_SelectionChanged_3(object sender, TabControlSelectionChangedEventArgs e)
        {
            try
            {
                // Only the second tab builds a preview; selecting any other tab does nothing.
                if (mytab.SelectedIndex == 1)
                {
                    if (this.DataContext == null)
                    {
                        return;
                    }

                    var firstsup = _Listeproduits.FirstOrDefault();
                    var mymodele = this.Selectedmodele;
                    // With no template selected the preview is left unchanged.
                    if (mymodele == null)
                    {
                        return;
                    }
                    // A new report per preview keeps the previous template and data from carrying
                    // over.
                    m_FReport = new FastReport.Report();
                    MyMasterObjectSource s = new MyMasterObjectSource();
                    List<MyMasterObjectSource> l = new List<MyMasterObjectSource>();

                    // The data source is a one-item list holding one MyMasterObjectSource, whose
                    // barcodeprints carries just the first product alongside mysociete.
                    var mysearch = new ObservableCollection<barcodeprint> { firstsup };
                    s.mysociete = mydbinit.mysociete;
                    s.barcodeprints = mysearch;
                    l.Add(s);
                    // The template reaches this data by the name MasterreportDB.
                    CurrentReport.RegisterData(l, "MasterreportDB");
                    CurrentReport.LoadFromString(mymodele.texteformat);
                    // Shows the result in the embedded preview control rather than in a window of
                    // its own.
                    CurrentReport.Preview = this.frPreviewControl;
                    CurrentReport.Show();
                }
            }
            catch (Exception )
            {
            }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                // Rebuilds the preview the same way as the tab change, but only while the second
                // tab is selected.
                if (mytab.SelectedIndex == 1)
                {
                    if (this.DataContext == null)
                    {
                        return;
                    }

                    var firstsup = _Listeproduits.FirstOrDefault();
                    var mymodele = this.Selectedmodele;
                    if (mymodele == null)
                    {
                        return;
                    }
                    m_FReport = new FastReport.Report();
                    MyMasterObjectSource s = new MyMasterObjectSource();
                    List<MyMasterObjectSource> l = new List<MyMasterObjectSource>();

                    var mysearch = new ObservableCollection<barcodeprint> { firstsup };
                    s.mysociete = mydbinit.mysociete;
                    s.barcodeprints = mysearch;
                    l.Add(s);
                    CurrentReport.RegisterData(l, "MasterreportDB");
                    CurrentReport.LoadFromString(mymodele.texteformat);
                    CurrentReport.Preview = this.frPreviewControl;
                    CurrentReport.Show();
                }
            }
            catch (Exception )
            {
            }
        }

        /// <summary>
        /// Chooses the default template by setting Mymodeleid and presets the printer; it runs from
        /// Window_Loaded, after the constructor has set Issolde and filled the printer list.
        /// </summary>
        public void initparams()
        {
            try
            {
                if (Issolde ==true)
                {
                    // Solde mode first tries the template whose libelle equals the mybarcodesolde
                    // setting; each modelebarcode read here queries the database again.
                    if (!string.IsNullOrEmpty(mydbinit.mybarcodesolde) )
                    {
                        var mymodele = this.modelebarcode.FirstOrDefault(x => x.libelle == mydbinit.mybarcodesolde);
                        if (mymodele != null)
                        {
                            Mymodeleid = mymodele.masterreportid;
                        }
                    }

                    // Mymodeleid starts at 0, so this fallback runs when the setting is empty or
                    // matches nothing; for example, a setting naming a missing template leads to
                    // the template named barcodesolde.
                    if (Mymodeleid <= 0)
                    {
                        var mymodele = this.modelebarcode.FirstOrDefault(x => x.libelle == "barcodesolde");
                        if (mymodele != null)
                        {
                            Mymodeleid = mymodele.masterreportid;
                        }
                    }
                    // Raised even when nothing matched, so bindings still read the current id.
                    RaisePropertyChanged("Mymodeleid");
                }
                else
                {
                    // Normal mode matches the mybarcodemodele1 setting by libelle.
                    if (!string.IsNullOrEmpty(mydbinit.mybarcodemodele1))
                    {
                        var mymodele = this.modelebarcode.FirstOrDefault(x => x.libelle == mydbinit.mybarcodemodele1);
                        if (mymodele != null)
                        {
                            Mymodeleid = mymodele.masterreportid;
                        }
                    }

                    if (Mymodeleid <= 0)
                    {
                        // Otherwise the first template returned by modelebarcode becomes the
                        // default.
                        Mymodeleid = this.modelebarcode.FirstOrDefault().masterreportid;
                    }
                    RaisePropertyChanged("Mymodeleid");
                }
                // The printer is preset from settings; the printer combo box can change it
                // before printing.
                Myimprimante = mydbinit.mybarcodeprinter;
                // Myimprimante has no notifying setter, so bindings are told here.
                RaisePropertyChanged("Myimprimante");

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// faire un print selon 
        /// 0: pour Print Module
        /// 1: print directe
        /// </summary>
        /// <param name="obj"></param>
        public void MyPrint(object obj)
        {
            try
            {
                // Both print modes need a chosen template; without one a message is shown and the
                // window stays open.
                if (this.Selectedmodele == null)
                {
                    DXMessageBox.Show("Model Barcode non valide");
                    return;
                }

                MyMasterObjectSource s = new MyMasterObjectSource();
                // Unlike the preview, printing sends the whole product list.
                s.barcodeprints = _Listeproduits;
                s.paramstring ="barcode";
                // Only an argument whose text is 1 selects direct printing; null, 0 or anything
                // else goes through ShowReport by template name.
                if (obj != null && obj.ToString()=="1")
                {
                    // The direct path fetches the template again by libelle, untracked; if several
                    // share that name the first row returned is used, and if none exists nothing
                    // is printed and the window stays open.
                    masterreport? mymodel = mycontext.masterreports.AsNoTracking().Where(x => x.libelle == Selectedmodele.libelle).FirstOrDefault();
                    if (mymodel == null)
                    {
                        return;
                    }

                    // Passes the printer name held in Myimprimante.
                    mycalcul.ShowReportDirect(s, mymodel,true, 1, Myimprimante);
                }
                else
                {
                    // Passes the template's libelle rather than the template object, along with
                    // the printer name.
                    mycalcul.ShowReport(s,this.Selectedmodele.libelle,false, Myimprimante);
                }
                // Reached only after a print call returns without throwing; any exception skips
                // the close.
                this.Close();
            }
            catch (Exception )
            {
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Runs after the constructor, so Issolde and the product list are already set when
                // defaults are chosen.
                initparams();
            }
            catch (Exception )
            {
            }
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            try
            {
                // Argument 0 prints through ShowReport.
                MyPrint("0");
            }
            catch (Exception )
            {
            }
        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            try
            {
                // Argument 1 prints directly to the chosen printer.
                MyPrint("1");
            }
            catch (Exception )
            {
            }
        }
    }
}
