/*
 * Collects the options for printing sale or promotion price labels (sites, printer, report model
 * and promotion) and then sends the print job to one of three targets. The constructors fill the
 * site list, the active promotions, the local and connected print queues and the report models,
 * and preselect defaults from mydbinit. When the add button is pressed, directprint checks the
 * choices and builds a barcodeprintinfo. Without Isbarcode, it reloads the promotion detail rows
 * and then either awaits PrintServices.PrintBarcode when mydbinit.UrlApi is set or opens a
 * PrintbarcodedirectView. With Isbarcode, printetiquettesolde builds the label rows itself and
 * shows a FastReport report. Isbarcode is read when the window loads and again on print, so a
 * caller has to set it before showing the window.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using FastReport;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing.Printing;
using System.Linq;
using System.Printing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour barcodesoldeview.xaml
    /// </summary>
    public partial class barcodesoldeView : Window, INotifyPropertyChanged
    {
        #region declaration
        /// <summary>
        /// Backing field for mycontext. It stays null until the first read, which creates the
        /// context.
        /// </summary>
        private departmentContext _context;
        /// <summary>
        /// When true, Window_Loaded hides the promotion-related labels, directprint skips the
        /// promotion check, and printing goes through printetiquettesolde instead of PrintServices
        /// or PrintbarcodedirectView.
        /// </summary>
        public bool Isbarcode { get; set; }
        /// <summary>
        /// Print mode passed on to every print target. printetiquettesolde builds rows only for 11
        /// (units from Lsdatastock) and 32 (units from Lsdatatransfert), and the vitrine
        /// constructor forces 2.
        /// </summary>
        public int Mymodeprintid { get; set; }
        /// <summary>
        /// Promotion given to the constructor. Only the first constructor accepts null here, and it
        /// then builds Listepromos so the user can pick one.
        /// </summary>
        private codesoldepromo Entity { get; set; }
        private List<int> lssiteid;
        /// <summary>
        /// Transfer lines used by print mode 32. printetiquettesolde groups them by product pair
        /// before it counts labels.
        /// </summary>
        private List<Detailvente> Lsdatatransfert { get; set; }
        /// <summary>
        /// Stock rows used by print mode 11. Each row yields one label per unit of qtestock.
        /// </summary>
        private List<stockstcview> Lsdatastock { get; set; }
        /// <summary>
        /// Promotion detail rows passed in by the caller. directprint replaces this collection with
        /// rows reloaded from the database before printing, so the caller's collection is not the
        /// one that gets printed.
        /// </summary>
        private ObservableCollection<vdetcodesoldepromo> Lsdets { get; set; }
        /// <summary>
        /// Creates the context on first use and keeps it for the window's lifetime. All property
        /// getters and constructors share this one instance.
        /// </summary>
        protected departmentContext mycontext
        {
            get { return _context ??= new departmentContext(); }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }
        #endregion
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies bindings. This matters because DataContext is the window itself, so XAML
        /// bindings read these properties directly.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {

            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Main constructor. The site list is chosen in priority order: a positive siteid gives
        /// just that site, preselected; otherwise the entity's collectsite list; otherwise every
        /// site. With no entity, it also assembles the promotion list.
        /// </summary>
        public barcodesoldeView(codesoldepromo _Entity, ObservableCollection<vdetcodesoldepromo> lsdetpromo, int modeprintid = 1, int siteid = 0,List<Detailvente> lsdatatransfert=null, List<stockstcview> lsdatastock = null)
        {
            // Any exception here is swallowed, so the window can still open with only part of its
            // combos filled.
            try
            {
                InitializeComponent();
                // Binding to the window itself lets XAML see sites, Selectedsites, Listepromos and
                // the other properties.
                DataContext = this;
                Entity = _Entity;
                Lsdets = lsdetpromo;
                Mymodeprintid = modeprintid;
                Lsdatastock = lsdatastock;
                Lsdatatransfert = lsdatatransfert;

                if (siteid > 0)
                {
                    // The siteid filter returns at most the one matching site. If no site has that
                    // id, sites is empty while Selectedsites still holds the id.
                    sites= new ObservableCollection<site>(mycontext.sites.AsNoTracking().Where(x => x.siteid == siteid));

                    // Selected sites are stored as boxed ints. directprint and printetiquettesolde
                    // cast each item back with (int), so anything else placed here throws and the
                    // print is silently abandoned.
                    Selectedsites = new List<object> { siteid };
                }
                else if(Entity != null)
                {
                    if (!string.IsNullOrEmpty(Entity.collectsite))
                    {
                        string collectsite = Entity.collectsite;
                        RaisePropertyChanged("sites");
                        // collectsite holds site ids separated by semicolons, e.g. "3;7" becomes
                        // [3, 7]. A non-numeric or empty part (such as one after a trailing
                        // semicolon) makes Convert.ToInt32 throw. The catch then skips the rest of
                        // the constructor, including printer and model setup.
                        var lstsite = collectsite.Split(';');
                        var lessitesint = new List<int>();
                        foreach (var itemsit in lstsite)
                        {
                            lessitesint.Add(Convert.ToInt32(itemsit));
                        }
                         // The local id list is used inside the query, so EF Core sends it to the
                         // database as a list of values.
                         sites = new ObservableCollection<site>(mycontext.sites.AsNoTracking().Where(x => lessitesint.Contains(x.siteid)));
                    }
                    else
                    {
                        sites= new ObservableCollection<site>(mycontext.sites.AsNoTracking());
                    }
                }
                else
                {
                    sites = new ObservableCollection<site>(mycontext.sites.AsNoTracking());
                }

                // With no entity given, the promotion list is built as follows: active promotions
                // without a site restriction, plus active promotions whose collectsite names one
                // of the sites shown.
                if (Entity == null)
                {
                    var lspr = new List<codesoldepromo>();
                    var lspr0 = mycontext.codesoldepromos.AsNoTracking().Where(x => x.isactif && string.IsNullOrEmpty(x.collectsite)).ToList();
                    if (lspr0 != null && lspr0.Any())
                        lspr.AddRange(lspr0);

                   
                    // These are loaded into memory so that string.Split can run on collectsite,
                    // which the site match below needs.
                    var lsprsites = mycontext.codesoldepromos.AsNoTracking().Where(x => x.isactif && !string.IsNullOrEmpty(x.collectsite)).ToList();
                    // lspr gets the matches once per shown site, so a promotion listing two of the
                    // shown sites appears twice in Listepromos.
                    foreach (var ss in sites)
                    {
                        // Promos with a site list are matched against each shown site by exact
                        // id among the semicolon-separated parts of collectsite.
                        var lspr1 = lsprsites.Where(x => x.collectsite.Split(';').Any(p => p.Trim() == ss.siteid.ToString())).ToList();
                        if (lspr1 != null && lspr1.Any())
                            lspr.AddRange(lspr1);
                    }
                    // Assigning through the setter means the lazy getter's all-active-promotions
                    // query never runs for this window. Newest start date comes first, and that
                    // first promotion becomes Mypromoid.
                    Listepromos = new ObservableCollection<codesoldepromo>(lspr.OrderByDescending(x => x.datedebut));
                    var Mypr = Listepromos.FirstOrDefault();
                    if (Mypr != null)
                        Mypromoid = Mypr.codesoldepromoid;
                }
                else
                {
                    // With an entity, its id is used directly and Listepromos is left to its lazy
                    // getter.
                    Mypromoid = Entity.codesoldepromoid;
                }

                // Lists print queues installed on this machine (Local) and printers connected from
                // other machines (Connections). Their names fill comboprint.
                LocalPrintServer printServer = new LocalPrintServer();

                Listprint = new List<string>();

                // Retrieving collection of local printer on user machine
                PrintQueueCollection printQueuesOnLocalMachine = printServer.GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections });

                // Adding name of printers to List<String>
                Listprint.AddRange(printQueuesOnLocalMachine.Select(x => x.Name).ToList());

                RaisePropertyChanged("Listprint");
                comboprint.ItemsSource = Listprint;
                // The saved barcode printer is preselected only if it is still among the queues
                // found; otherwise comboprint stays empty and directprint will refuse to print.
                if (!string.IsNullOrEmpty(mydbinit.mybarcodeprinter) && Listprint.Contains(mydbinit.mybarcodeprinter))
                {
                    comboprint.EditValue = mydbinit.mybarcodeprinter;
                }

                // Reading modelebarcode here triggers its lazy load of report models. The combo
                // shows libelle and uses masterreportid as its value.
                combomodel.ItemsSource = modelebarcode;
                combomodel.DisplayMember = "libelle";
                combomodel.ValueMember = "masterreportid";
                // First choice is the model named in mydbinit.mybarcodesolde. If that name is
                // unset or not found, Mymodeleid stays 0 and the fallback below looks for a model
                // named "barcodesolde".
                if (!string.IsNullOrEmpty(mydbinit.mybarcodesolde))
                {
                    var mdl = modelebarcode.Where(x => x.libelle == mydbinit.mybarcodesolde).FirstOrDefault();
                    if (mdl != null)
                    {
                        Mymodeleid = mdl.masterreportid;
                        combomodel.SelectedItem = mdl;
                    }
                }
                if (Mymodeleid <= 0)
                {
                    var mdl = modelebarcode.Where(x => x.libelle == "barcodesolde").FirstOrDefault();
                    if (mdl != null)
                    {
                        Mymodeleid = mdl.masterreportid;
                        combomodel.EditValue = Mymodeleid;
                        combomodel.SelectedItem = mdl;
                    }
                }
                // Raised again so bindings pick up the final model id even when neither lookup
                // found a model and the value is still 0.
                RaisePropertyChanged("Mymodeleid");
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Constructor for display-case ("Impression Etiquette Vitrine") labels. It fixes
        /// Mymodeprintid to 2 and prefers the "Promotion" model. Entity must not be null:
        /// Entity.collectsite is read first, and a null entity ends the constructor in the empty
        /// catch. Unlike the main constructor, it preselects no site.
        /// </summary>
        public barcodesoldeView(codesoldepromo _Entity, ObservableCollection<vdetcodesoldepromo> lsdetpromo, string typeprint="vitrine")
        {
            try
            {
                InitializeComponent();
                DataContext = this;
                Title = "Impression Etiquette Vitrine";
                Mymodeprintid = 2;
                Entity = _Entity;
                 Lsdets = lsdetpromo;
                if (!string.IsNullOrEmpty(Entity.collectsite))
                {
                    string collectsite = Entity.collectsite;
                    RaisePropertyChanged("sites");
                    // Same semicolon-separated site id parsing as the main constructor, with the
                    // same exception behaviour on a non-numeric part.
                    var lstsite = collectsite.Split(';');
                    var lessitesint = new List<int>();
                    foreach (var itemsit in lstsite)
                    {
                        lessitesint.Add(Convert.ToInt32(itemsit));
                    }
                    sites = new ObservableCollection<site>(mycontext.sites.AsNoTracking().Where(x => lessitesint.Contains(x.siteid)));
                }
                else
                {
                    sites = new ObservableCollection<site>(mycontext.sites.AsNoTracking());
                }
                // Printer discovery and saved-printer preselection work exactly as in the main
                // constructor.
                LocalPrintServer printServer = new LocalPrintServer();

                Listprint = new List<string>();

                // Retrieving collection of local printer on user machine
                PrintQueueCollection printQueuesOnLocalMachine = printServer.GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections });

                // Adding name of printers to List<String>
                Listprint.AddRange(printQueuesOnLocalMachine.Select(x => x.Name).ToList());

                RaisePropertyChanged("Listprint");
                comboprint.ItemsSource = Listprint;
                if (!string.IsNullOrEmpty(mydbinit.mybarcodeprinter) && Listprint.Contains(mydbinit.mybarcodeprinter))
                {
                    comboprint.EditValue = mydbinit.mybarcodeprinter;
                }

                combomodel.ItemsSource = modelebarcode;
                combomodel.DisplayMember = "libelle";
                combomodel.ValueMember = "masterreportid";

                // The model is chosen by the fixed name "Promotion", not by the mydbinit
                // preference. If it is missing, Mymodeleid stays 0 and combomodel has no
                // selection.
                var mdl2 = modelebarcode.Where(x => x.libelle == "Promotion").FirstOrDefault();
                if (mdl2 != null)
                {
                    Mymodeleid = mdl2.masterreportid;
                    combomodel.SelectedItem = mdl2;
                }
                if (Mymodeleid <= 0)
                {
                    var mdl = modelebarcode.Where(x => x.libelle == "Promotion").FirstOrDefault();
                    if (mdl != null)
                    {
                        Mymodeleid = mdl.masterreportid;
                        combomodel.EditValue = Mymodeleid;
                        combomodel.SelectedItem = mdl;
                    }
                }
                RaisePropertyChanged("Mymodeleid");

                // Mypromoid is set last. An exception earlier in this constructor therefore leaves
                // it at 0, and directprint then asks the user to choose a promotion.
                if (Entity != null)
                {
                    Mypromoid = Entity.codesoldepromoid;
                }

            }
            catch (Exception)
            {
            }

        }

        #region proprieter

        /// <summary>
        /// Sites the user can pick from. The constructors narrow it, and the print methods match
        /// Selectedsites against it, so a selected id that is not in this list is dropped without
        /// notice.
        /// </summary>
        private ObservableCollection<site>_sites;
        public ObservableCollection<site> sites
        {
            get { return _sites; }
            set
            {
                _sites = value;
                RaisePropertyChanged("sites");
            }
        }


        /// <summary>
        /// Ids of the chosen sites as boxed ints. It starts empty, so directprint refuses to print
        /// until something is selected.
        /// </summary>
        private List<object> selectedsites = new List<object>();
        public List<object> Selectedsites
        {
            get { return selectedsites; }
            set
            {
                // Notification is raised only when a new list instance is assigned. Changing the
                // current list in place raises nothing.
                if (selectedsites != value)
                {
                    selectedsites = value;
                    RaisePropertyChanged("Selectedsites");
                }
            }
        }

        /// <summary>
        /// Printer names. It has no change notification of its own, so the constructors raise
        /// "Listprint" by hand after filling it.
        /// </summary>
        public virtual List<string> Listprint
        {
            get;
            set;
        }

        /// <summary>
        /// masterreportid of the chosen label model. A value of 0 means no model was found by name.
        /// The print methods look the model up again from combomodel.Text rather than reading this
        /// value.
        /// </summary>
        private int _Mymodeleid;

        public int Mymodeleid
        {
            get { return _Mymodeleid; }
            set
            {
                _Mymodeleid = value;
                RaisePropertyChanged("Mymodeleid");
            }
        }

        /// <summary>
        /// codesoldepromoid of the promotion to print. directprint requires it to be greater than 0
        /// unless Isbarcode is set, and uses it to filter the detail rows it reloads.
        /// </summary>
        private int _Mypromoid;

        public int Mypromoid
        {
            get { return _Mypromoid; }
            set
            {
                _Mypromoid = value;
                RaisePropertyChanged("Mypromoid");
            }
        }
        /// <summary>
        /// Label report models, loaded once from masterreports with reporttypeid 4. A failed query
        /// is swallowed, leaving the getter returning null; the next read then tries the query
        /// again.
        /// </summary>
        private ObservableCollection<masterreport> _modelebarcode;
        public ObservableCollection<masterreport> modelebarcode
        {
            get
            {
                try
                {
                    if (_modelebarcode == null)
                    {
                        _modelebarcode = new ObservableCollection<masterreport>(mycontext.masterreports.AsNoTracking().Where(x => x.reporttypeid == 4));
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

        /// <summary>
        /// Active promotions. If no constructor assigned the list, the first read loads every
        /// active promotion regardless of site. A failed query returns null and is retried on the
        /// next read.
        /// </summary>
        private ObservableCollection<codesoldepromo> _Listepromos;
        public ObservableCollection<codesoldepromo> Listepromos
        {

            get
            {
                try
                {
                    if (_Listepromos == null)
                    {
                        _Listepromos = new ObservableCollection<codesoldepromo>(mycontext.codesoldepromos.AsNoTracking().Where(x=>x.isactif));
                    }
                }
                catch (Exception)
                {


                }
                return _Listepromos;
            }
            set
            {
                _Listepromos = value;
                RaisePropertyChanged("Listepromos");
            }
        }
        #endregion
        /// <summary>
        /// Checks model, printer and sites in that order, showing a message for the first one that
        /// fails, then opens PrintbarcodedirectView with the caller's Lsdets and Entity's promotion
        /// id. Entity must be non-null here; otherwise the exception is swallowed and nothing
        /// opens.
        /// </summary>
        private void directprint2()
        {
            try
            {
                if (combomodel.SelectedItem != null)
                {
                    // The model is found by matching the combo's displayed text against libelle.
                    // Two models with the same libelle resolve to the first one.
                    var modele = modelebarcode.Where(x => x.libelle == combomodel.Text).FirstOrDefault();
                    if (modele == null)
                    {
                        DXMessageBox.Show("Model Barcode non valide");
                        return;
                    }
                    var Myprint = comboprint.Text;
                    if (string.IsNullOrEmpty(Myprint))
                    {
                        DXMessageBox.Show("Imprimante Barcode non valide");
                        return;
                    }
                    if (Selectedsites == null || Selectedsites.Count() == 0)
                    {
                        DXMessageBox.Show("Veuillez choisir Site");
                        return;
                    }
                    List<int> distsiteid = new List<int>();
                    foreach (var item in Selectedsites)
                    {
                        distsiteid.Add((int)item);
                    }

                    // Keeps only selected ids that are present in sites, so a stale selection
                    // yields an empty site list instead of an error.
                    var lssites = sites.Where(x => distsiteid.Contains(x.siteid)).ToList();

                    // Reduction choice is sent 1-based: the first comboremise entry gives 1. No
                    // selection (index -1) gives 0.
                    var demarqueid = comboremise.SelectedIndex+1;

                    new PrintbarcodedirectView(modele, Myprint, Lsdets.ToList(), lssites, Entity.codesoldepromoid, this,Mymodeprintid, demarqueid).Show();

                }
                else
                {
                    DXMessageBox.Show("Model Barcode non valide");
                    return;
                }
            }
            catch (Exception)
            {

            }
            return;
        }

        /// <summary>
        /// Builds label rows locally for print modes 11 and 32, puts them into a
        /// MyMasterObjectSource, and shows the selected FastReport template. Because of the finally
        /// block, every exit from the try closes the window, including the early return after the
        /// invalid-model message. myinfo supplies only the printer name.
        /// </summary>
        private void printetiquettesolde(barcodeprintinfo myinfo =null) 
        {
            try
            {
                // A stock or transfer mode with nothing to print closes the window at once,
                // without a message.
                if(Mymodeprintid==11 && (Lsdatastock==null || Lsdatastock.Count()==0))
                {
                    Close();
                    return;
                }
                if (Mymodeprintid == 32 && (Lsdatatransfert == null || Lsdatatransfert.Count() == 0))
                {
                    Close();
                    return;
                }


                var modele = modelebarcode.Where(x => x.libelle == combomodel.Text).FirstOrDefault();
                if (modele == null)
                {
                    DXMessageBox.Show("Model Barcode non valide");
                    return;
                }
                PrinterSettings printerSettings = new PrinterSettings();
                MyMasterObjectSource mylocBrowseSrc = new MyMasterObjectSource { };


                List<int> distsiteid = new List<int>();
                foreach (var item in Selectedsites)
                {
                    distsiteid.Add((int)item);
                }

                var lssites = sites.Where(x => distsiteid.Contains(x.siteid)).ToList();

                mylocBrowseSrc.sites = new ObservableCollection<site>(lssites);
                var lssolde = new ObservableCollection<barcodeprint>();

                if (Mymodeprintid == 11)
                {
                    if (Lsdatastock != null && Lsdatastock.Any())
                    {
                        // An A4 model is recognised only by its description being exactly "A4". In
                        // that case labels are also grouped four to a page.
                        var ismodeA4 = false;
                        if (!string.IsNullOrEmpty(modele.description) && modele.description == "A4")
                        {
                            ismodeA4 = true;
                        }
                        foreach (var item in Lsdatastock)
                        {
                            // One label per unit: a row with qtestock 3 yields three identical
                            // labels. A zero or negative quantity yields none, and Convert.ToInt32
                            // rounds any fraction.
                            for (int i = Convert.ToInt32(item.qtestock); i > 0; i--)
                            {
                                // Both prices are set to ttc_vente, so these labels carry no
                                // discounted price.
                                lssolde.Add(new barcodeprint() { produitid = item.produitid, produitcode = item.produitcode, produitlibelle = item.produitlibelle, produitlibellecourt = item.produitlibellecourt, taillelibelle = item.taillelibelle, couleurlibelle = item.couleurlibelle, prixttc = item.ttc_vente, prixttcapresremise = item.ttc_vente, barcode2 = item.barcode2, reference = item.reference });
                            }
                        }

                        // Packs labels four per pagebarcodeprint. idcount counts 1 to 3 into b1 to
                        // b3, and on 4 the page is emitted. It is then reset to 0 and incremented
                        // back to 1. For 6 labels: page 1 holds labels 1 to 4, and page 2 holds
                        // labels 5 and 6 with b3 and b4 null.
                        if (ismodeA4)
                        {
                            var lssolde2 = new ObservableCollection<pagebarcodeprint>();
                            var idocount = 1;
                            var idcount = 1;
                            barcodeprint b1 = null;
                            barcodeprint b2 = null;
                            barcodeprint b3 = null;
                            barcodeprint b4 = null;
                            foreach (var itemsolde in lssolde)
                            {
                                if (idcount == 4)
                                {
                                    b4 = itemsolde;
                                    lssolde2.Add(new pagebarcodeprint() { pageid = idocount, barcode1 = b1, barcode2 = b2, barcode3 = b3, barcode4 = b4 });
                                    idocount++;
                                    idcount = 0;
                                    b1 = null;
                                    b2 = null;
                                    b3 = null;
                                    b4 = null;
                                }
                                else
                                {
                                    if (idcount == 1)
                                    {
                                        b1 = itemsolde;
                                    }
                                    else if (idcount == 2)
                                    {
                                        b2 = itemsolde;
                                    }
                                    else if (idcount == 3)
                                    {
                                        b3 = itemsolde;
                                    }
                                }
                                idcount++;
                            }
                            // Emits the last partial page. When the count is an exact multiple of
                            // four, b1 is null after the last full page, so no empty page is
                            // added.
                            if (idcount > 0 && b1 != null)
                            {
                                lssolde2.Add(new pagebarcodeprint() { pageid = idocount, barcode1 = b1, barcode2 = b2, barcode3 = b3, barcode4 = b4 });
                            }
                            // pagebarcodeprints is filled only in A4 mode. barcodeprints is
                            // assigned for every mode further down.
                            mylocBrowseSrc.pagebarcodeprints = lssolde2;
                        }

                    }
                    else
                    {
                        return;
                    }
                }

                if (Mymodeprintid == 32)
                {
                    if (Lsdatatransfert != null && Lsdatatransfert.Any())
                    {
                        var ismodeA4 = false;
                        if (!string.IsNullOrEmpty(modele.description) && modele.description == "A4")
                        {
                            ismodeA4 = true;
                        }

                       

                        // Transfer lines are merged per (produitid, produit2id) with their
                        // quantities summed. For example, two lines of the same pair with qte 2
                        // and 3 become one line with qte 5.
                        var GoupByTransferts = from v in Lsdatatransfert
                                          group v by new { v.produitid, v.produit2id } into g
                                          select new Detailvente
                                          {
                                              produitid=g.Key.produitid,
                                              produit2id=g.Key.produit2id,
                                              qte = g.Sum(v => v.qte)
                                          };

                        var qrypr2id =Lsdatatransfert.Select(x => x.produit2id).Distinct().ToList();
                        // Catalogue rows are loaded for every produit2id that appears in the
                        // transfer, in one query.
                        var lsdata= mycontext.produitctviews.AsNoTracking().Where(x => qrypr2id.Any(vv => vv == x.produit2id)).ToList();

                        var myqry = from prod in GoupByTransferts
                                    join detail in lsdata on prod.produit2id equals detail.produit2id into Details
                                    from m in Details.DefaultIfEmpty() // this gives you left outer join
                                    select new
                                    {
                                        prod,
                                        m
                                    };
                        // Pairs with no catalogue row (m null) are dropped after the left join, so
                        // those products print no label. The summed quantity travels on as
                        // qtebarcode.
                        var mydata = myqry.ToList().Where(x => x.m != null).Select(x => new produitctview()
                        {
                            produitid = x.prod.produitid.Value,
                            produitcode= x.m.produitcode,
                            reference=x.m.reference,
                            barcode2=x.m.barcode2,
                            produitlibelle=x.m.produitlibelle,
                            produit2id=x.prod.produit2id.Value,
                            tailleid= x.m.tailleid,
                            taillelibelle=x.m.taillelibelle,
                            couleurid=x.m.couleurid,
                            couleurlibelle=x.m.couleurlibelle,
                            ht_vente=x.m.ht_vente,
                            ttc_vente=x.m.ttc_vente,
                            ttcapresremise=x.m.ttc_vente,
                            remiseduau=0,
                            familleid=x.m.familleid,
                            famillelibelle=x.m.famillelibelle,
                            sousfamilleid=x.m.sousfamilleid,
                            sousfamillelibelle=x.m.sousfamillelibelle,
                            fournisseurid=x.m.fournisseurid,
                            fournisseur=x.m.fournisseur,
                            categoryid=x.m.categoryid,
                            categorylibelle=x.m.categorylibelle,
                            category2id=x.m.category2id,
                            category2libelle=x.m.category2libelle,
                            category3id=x.m.category3id,
                            category3libelle=x.m.category3libelle,
                            category4id=x.m.category4id,
                            category4libelle=x.m.category4libelle,
                            qtebarcode=x.prod.qte
                        }).OrderBy(x=>x.produitcode).ThenBy(x=> x.ordree);

                        // As in mode 11, each unit of qtebarcode yields one label at the ttc_vente
                        // price, in produitcode order.
                        foreach (var itemsolde in  new ObservableCollection<produitctview>(mydata))
                        {
                            for (int i = Convert.ToInt32(itemsolde.qtebarcode); i > 0; i--)
                            {
                                lssolde.Add(new barcodeprint() { produitid = itemsolde.produitid, produitcode = itemsolde.produitcode, produitlibelle = itemsolde.produitlibelle, produitlibellecourt = itemsolde.produitlibellecourt, taillelibelle = itemsolde.taillelibelle, couleurlibelle = itemsolde.couleurlibelle, prixttc = itemsolde.ttc_vente, prixttcapresremise = itemsolde.ttc_vente, barcode2 = itemsolde.barcode2, reference = itemsolde.reference });
                            }
                        }

                        // Same four-per-page packing as in mode 11, including the partial last
                        // page.
                        if (ismodeA4)
                        {
                            var lssolde2 = new ObservableCollection<pagebarcodeprint>();
                            var idocount = 1;
                            var idcount = 1;
                            barcodeprint b1 = null;
                            barcodeprint b2 = null;
                            barcodeprint b3 = null;
                            barcodeprint b4 = null;
                            foreach (var itemsolde in lssolde)
                            {
                                if (idcount == 4)
                                {
                                    b4 = itemsolde;
                                    lssolde2.Add(new pagebarcodeprint() { pageid = idocount, barcode1 = b1, barcode2 = b2, barcode3 = b3, barcode4 = b4 });
                                    idocount++;
                                    idcount = 0;
                                    b1 = null;
                                    b2 = null;
                                    b3 = null;
                                    b4 = null;
                                }
                                else
                                {
                                    if (idcount == 1)
                                    {
                                        b1 = itemsolde;
                                    }
                                    else if (idcount == 2)
                                    {
                                        b2 = itemsolde;
                                    }
                                    else if (idcount == 3)
                                    {
                                        b3 = itemsolde;
                                    }
                                }
                                idcount++;
                            }
                            if (idcount > 0 && b1 != null)
                            {
                                lssolde2.Add(new pagebarcodeprint() { pageid = idocount, barcode1 = b1, barcode2 = b2, barcode3 = b3, barcode4 = b4 });
                            }
                            mylocBrowseSrc.pagebarcodeprints = lssolde2;
                        }

                    }
                    else
                    {
                        return;
                    }
                }



                // The flat label list is always provided alongside any page grouping, so templates
                // can use either source.
                mylocBrowseSrc.barcodeprints = lssolde;

                // Blocks the calling thread for 500 ms and then hides the window before the report
                // is built and shown.
                Thread.Sleep(500);
                Hide();

                Report myReport = new Report();
                List<MyMasterObjectSource> LocList = new List<MyMasterObjectSource>() { mylocBrowseSrc };
                // The template in modele.texteformat must refer to its data by the name
                // "MasterreportDB" to find these labels and sites.
                myReport.RegisterData(LocList, "MasterreportDB");

                myReport.LoadFromString(modele.texteformat);

                // The printer chosen in comboprint wins. mydbinit.TicketPrinter is used only when
                // myinfo has no printer name.
                if (string.IsNullOrEmpty(myinfo.Myimprimante))
                {
                    printerSettings.PrinterName = mydbinit.TicketPrinter;
                    myReport.PrintSettings.Printer = mydbinit.TicketPrinter;
                }
                else
                {
                    printerSettings.PrinterName = myinfo.Myimprimante;
                    myReport.PrintSettings.Printer = myinfo.Myimprimante;
                }

                // Show opens the report for display rather than sending it straight to the
                // printer.
                myReport.Show();
            }
            catch (Exception ex)
            {
                // On failure, the window closes before the error text is shown. The finally block
                // and the line after it close it again.
                Close();
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                Close();
            }
            Close();
        }

        /// <summary>
        /// Validates model, promotion (unless Isbarcode), printer and sites in that order,
        /// returning false with a message at the first failure. It then fills a barcodeprintinfo
        /// and sends it to one of three targets. Exceptions are swallowed, so true comes back both
        /// after a successful launch and after an unexpected error. The value from PrintServices is
        /// returned as is.
        /// </summary>
        private async Task<bool> directprint()
        {
            try
            {
                if (combomodel.SelectedItem != null)
                {
                   
                    var modele = modelebarcode.Where(x => x.libelle == combomodel.Text).FirstOrDefault();
                    if (modele == null)
                    {
                        DXMessageBox.Show("Model Barcode non valide");
                        return false;
                    }
                    if (!Isbarcode)
                    {
                        if (Mypromoid <= 0)
                        {
                            DXMessageBox.Show("Veuillez choisir Promo");
                            return false;
                        }
                    }
                    var Myprint = comboprint.Text;
                    if (string.IsNullOrEmpty(Myprint))
                    {
                        DXMessageBox.Show("Imprimante Barcode non valide");
                        return false;
                    }
                    if (Selectedsites == null || Selectedsites.Count() == 0)
                    {
                        DXMessageBox.Show("Veuillez choisir Site");
                        return false;
                    }

                    barcodeprintinfo myinfo = new barcodeprintinfo();
                    myinfo.mymasterredport = modele;
                    myinfo.Myimprimante = Myprint;
                    myinfo.docid = Mypromoid;
                    myinfo.modeprintid = Mymodeprintid;
                    myinfo.Lsdatastock = Lsdatastock;
                    // Unlike demarqueid, this index is sent 0-based.
                    myinfo.modearticlesoldeid = comboremise0.SelectedIndex;
                    myinfo.Lsdatatransfert = Lsdatatransfert;
                    if (!Isbarcode)
                    {
                        var disttidd = new List<long>();
                        // Promotion details are reloaded from the database for Mypromoid, trying
                        // three sources in turn until one gives rows: the detail ids of Lsdets,
                        // then the products in Lsdatastock, then the products in Lsdatatransfert.
                        // Details of another promotion are therefore never printed even if the
                        // caller passed them.
                        if (Lsdets != null && Lsdets.Count > 0)
                        {
                            disttidd = Lsdets.Select(x => x.detcodesoldepromoid).ToList();
                        }
                        var lsdetpromo = mycontext.vdetcodesoldepromos.Where(x => x.codesoldepromoid == Mypromoid && disttidd.Any(vv => vv == x.detcodesoldepromoid)).ToList();
                        if ((Lsdatastock != null && Lsdatastock.Count > 0) && !lsdetpromo.Any())
                        {
                            disttidd = Lsdatastock.Select(x => x.produitid).Distinct().ToList();
                            lsdetpromo = mycontext.vdetcodesoldepromos.Where(x => x.codesoldepromoid == Mypromoid && disttidd.Any(vv => vv == x.produitid)).ToList();
                        }
                        if ((Lsdatatransfert != null && Lsdatatransfert.Count > 0) && !lsdetpromo.Any())
                        {
                            disttidd = Lsdatatransfert.Select(x => x.produitid.Value).Distinct().ToList();
                            lsdetpromo = mycontext.vdetcodesoldepromos.Where(x => x.codesoldepromoid == Mypromoid && disttidd.Any(vv => vv == x.produitid)).ToList();
                        }
                        // Unless combochoix is on its second entry (index 1), only detail rows
                        // with a positive value in at least one of remise, remise2, remise3 or
                        // remise4 are kept.
                        if (combochoix.SelectedIndex != 1)
                        {
                            Lsdets = new ObservableCollection<vdetcodesoldepromo>(lsdetpromo.Where(x => x.remise > 0 || x.remise2 > 0 || x.remise3 > 0 || x.remise4 > 0));
                        }
                        else
                        {
                            Lsdets = new ObservableCollection<vdetcodesoldepromo>(lsdetpromo);
                        }

                        // Selected ids are cast back to int and matched against sites, as in
                        // directprint2.
                        List<int> distsiteid = new List<int>();
                        foreach (var item in Selectedsites)
                        {
                            distsiteid.Add((int)item);
                        }

                        var lssites = sites.Where(x => distsiteid.Contains(x.siteid)).ToList();
                        var demarqueid = comboremise.SelectedIndex + 1;
                        myinfo.lssite = lssites.ToList();
                        myinfo.lsdatasolde = Lsdets.ToList();
                        myinfo.demarqueid = demarqueid;
                        myinfo.Lsdatatransfert = Lsdatatransfert;
                        // A non-empty mydbinit.UrlApi sends the job to PrintServices and returns
                        // its result. Otherwise the job opens in PrintbarcodedirectView with the
                        // window passed as its owner argument.
                        if (!string.IsNullOrEmpty(mydbinit.UrlApi))
                        {
                            PrintServices prt = new PrintServices();
                            return await prt.PrintBarcode(myinfo);
                        }
                        else
                        {
                            new PrintbarcodedirectView(modele, Myprint, Lsdets.ToList(), lssites, Mypromoid, this,Mymodeprintid, demarqueid, Lsdatatransfert, combochoix.SelectedIndex, Lsdatastock, myinfo).Show();
                        }
                    }
                    
                    // With Isbarcode, the promotion block above is skipped entirely and labels are
                    // built locally from stock or transfer data. printetiquettesolde closes this
                    // window when it finishes.
                    if (Isbarcode)
                    {
                        printetiquettesolde(myinfo);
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
        /// Entry point of the add button. The boolean from directprint is ignored, and the window
        /// stays open except when printetiquettesolde closes it.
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
            Close();
        }

        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
          
        }

        private void Combosite_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            
        }

        /// <summary>
        /// Reads Isbarcode at load time, so setting it after the window has loaded leaves these
        /// elements visible. printetiquettesolde reads only the printer name from barcodeprintinfo,
        /// so these elements are not needed in that mode.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Isbarcode)
                {
                    lbchoix.Visibility = Visibility.Collapsed;
                    lbdemarque.Visibility = Visibility.Collapsed;
                    lbpromo.Visibility = Visibility.Collapsed;
                    lbremise0.Visibility = Visibility.Collapsed;
                }
               
            }
            catch (Exception)
            {


            }
        }
    }
}
