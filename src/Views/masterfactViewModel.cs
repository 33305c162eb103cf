/*
 * Builds the view model behind a window that turns an existing sales or purchase document into a
 * new document, and, for stock transfers, writes a transfer slip to the database. getparams is the
 * entry point: it reads the caller's dictionary, picks which detail table to load from mycontext
 * by Mytypeid and Mydocumentid, and sets the Show and IS flags the view binds to. The lookup
 * properties read reference tables through the same lazily created mycontext. createtransfert then
 * turns the loaded journal lines into a bontransfert header and its detail rows in a separate
 * context and transaction, opens the new slip in a tab and closes the window.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.Xpf;
using DevExpress.Xpf.Core;
using Galvalia.Model;
using Galvalia.Views;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mime;
using System.Windows;
using System.Collections.ObjectModel;


namespace Galvalia.Views
{
    public partial class masterfactViewModel : ViewModelBase
    {

        /// <summary>
        /// Created on first read, so every lookup and detail query shares one context until
        /// something assigns a new one through the setter.
        /// </summary>
        protected  departmentContext mycontext { get => _context ?? (_context = new departmentContext()); set 
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            } }
        private departmentContext _context;
        private Window window;
        /// <summary>
        /// Starts true, but the constructor overwrites it from mydbinit.typefactureid before any
        /// binding reads it.
        /// </summary>
        private bool _Showtypefacture = true;
        private bool _Showtypecommande = false;
        private int mymodeid = 0;
        private int _Mytypefactureid = 0;
        private  int _Mytypecommandeid = 0 ;
        private List <detcdevis> _detaildevis =new List<detcdevis>();
        private List<detcc> _detailbls = new List<detcc>();
        private List<detcfacture> _detailfactures = new List<detcfacture>();
        private List<detcbr> _detailcbrs = new List<detcbr>();
        private List<typecommande> _Lookuptypecommande;
        private List<typefacture> _Lookuptype;
        private List<modepiece> _Lookupmode;
        private int initmode = 0;
        /// <summary>
        /// getparams fills this field directly and raises the change itself, because it does not go
        /// through the detjournalproduits setter.
        /// </summary>
        private ObservableCollection<journalproduit> _detjournalproduits;
        private ObservableCollection<site> _Lookupsite;
        /// <summary>
        /// The window is kept only so that CloseWindow can close it; a null window is allowed and
        /// makes CloseWindow do nothing.
        /// </summary>
        public masterfactViewModel(Window mywindows)
        {
            try
            {
                window = mywindows;
                // The invoice-type selector is shown only when mydbinit.typefactureid is positive,
                // for example 2 gives true and 0 gives false.
                Showtypefacture = (mydbinit.typefactureid > 0);
                RaisePropertyChanged("Showtypefacture");
                 
            }
            catch (Exception) { }
        }
        public bool Showtypefacture
        {
            // The setter below raises a change even when the value has not changed, so views
            // refresh on every assignment.
            get => _Showtypefacture;
            set
            {
                _Showtypefacture = value;
                RaisePropertyChanged("Showtypefacture");
            }
        }
        /// <summary>
        /// These flags are plain auto-properties, so a change reaches the view only through the
        /// explicit RaisePropertyChanged calls in getparams.
        /// </summary>
        public bool ISDevis { get; set; } = false;
        public bool ISFacture { get; set; } = false;
        public bool ISNotDevis { get; set; } = false;
        public bool IStransfert { get; set; } = false;
        public bool Showsite { get; set; } = false;
        public bool Showsite2 { get; set; } = false;
        public bool Showtypecommande
        {
            get => _Showtypecommande;
            set
            {
                _Showtypecommande = value;
                RaisePropertyChanged("Showtypecommande");

            }
        }
        public void CloseWindow()
        {
            try
            {
                if (window is not null)
                {
                    window.Close();
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Expects already boxed values of exact types: int for the id keys and long for
        /// documentid. A boxed long under "typeid" throws InvalidCastException, which the outer
        /// catch swallows, so the remaining keys and all the loading below are skipped.
        /// </summary>
        public void getparams(Dictionary<string, object> parameter)
        {
            try
            {
                if (parameter is not null)
                {
                    // Keys are matched exactly and case-sensitively; unknown keys are ignored, and
                    // a repeated key cannot occur in a Dictionary.
                    foreach (KeyValuePair<string, object> x in parameter)
                    {
                      
                        if (x.Key == "typeid")
                        {
                            // Mytypeid decides which detail table is loaded below: 1 order lines,
                            // 0 quote lines, 3 invoice lines, 5 cbr lines, and 15 or 16 the
                            // transfer journal when the transfer type is 9.
                            Mytypeid = (int)x.Value;
                        }
                        else if (x.Key == "Mytitle")
                        {
                            // ToString is called on the value, so a null value under "Mytitle"
                            // throws and ends the method through the outer catch.
                            Mytitle = x.Value.ToString();
                        }
                        else if (x.Key == "documentid")
                        {
                            Mydocumentid = (long)x.Value;
                        }
                        else if (x.Key == "modeid")
                        {
                            Mymodeid = (int)x.Value;
                            RaisePropertyChanged("Mymodeid");
                        }
                        else if (x.Key == "typefactureid")
                        {
                            Mytypefactureid = (int)x.Value;
                            RaisePropertyChanged("Mytypefactureid");
                        }
                        else if (x.Key == "typecommandeid")
                        {
                            Mytypecommandeid = (int)x.Value;
                            RaisePropertyChanged("Mytypecommandeid");
                        }
                        else if (x.Key == "typetransfertid")
                        {
                            // Mytypetransfertid chooses the target document kind: 1 shows the
                            // order-type selector, 3 shows the invoice-type selector, and 9
                            // switches to the site-to-site transfer layout.
                            Mytypetransfertid = (int)x.Value;
                        }
                        else if (x.Key == "siteid")
                        {
                            Mysiteid = (int)x.Value;

                        }
                
                    }
                    // The new document is always dated now; no key in the dictionary can supply a
                    // date.
                    Mydate = DateTime.Now;
                    RaisePropertyChanged("Mydate");
                    // Falls back to the configured default only when the caller passed 0 or no
                    // typefactureid at all; for example, with no key given and
                    // mydbinit.typefactureid 4, the selector starts on 4.
                    if (Mytypefactureid == 0 && mydbinit.typefactureid > 0)
                    { 
                        Mytypefactureid=mydbinit.typefactureid;
                        RaisePropertyChanged("Mytypefactureid");
                    }
                    if (Mytypeid == 1)//NON DEVIS
                    {
                        ISNotDevis = true;
                        ISDevis = false;
                        RaisePropertyChanged("ISNotDevis");
                        RaisePropertyChanged("ISDevis");
                        // AsNoTracking means the lines loaded for display are not tracked by
                        // mycontext, so editing them changes nothing on SaveChanges.
                        Detailbls = new List<detcc>( detcc.GetProduitInfo(mycontext.detccs.AsNoTracking().Where(x => x.ccommandeid == Mydocumentid)));
                        RaisePropertyChanged("Detailbls");
                    }
                    else
                    {
                        if (Mytypeid == 0)//devis
                        {
                            // Overwrites any typecommandeid passed in the dictionary with the
                            // configured default, because the assignment happens after the loop.
                            Mytypecommandeid = mydbinit.typecommandeid;
                            RaisePropertyChanged("Mytypecommandeid");
                            // Order-type choice appears only when converting to an order and a
                            // default exists; for example, typetransfertid 1 with
                            // mydbinit.typecommandeid 2 gives true, and with 0 gives false.
                            Showtypecommande = (Mytypetransfertid == 1 && Mytypecommandeid > 0);
                            RaisePropertyChanged("Showtypecommande");
                            Showtypefacture = (Mytypetransfertid == 3);
                            RaisePropertyChanged("Showtypefacture");
                            ISNotDevis = false;
                            ISDevis = true;
                            RaisePropertyChanged("ISNotDevis");
                            RaisePropertyChanged("ISDevis");
                            Detaildevis = new List<detcdevis>( detcdevis.GetProduitInfo(mycontext.detcdeviss.AsNoTracking().Where(x => x.cdevisid == Mydocumentid)));
                            RaisePropertyChanged("Detaildevis");
                        }
                        else if (Mytypeid == 3)//facture
                        {
                            Mytypecommandeid = mydbinit.typecommandeid;
                            RaisePropertyChanged("Mytypecommandeid");
                            Showtypecommande = (Mytypetransfertid == 1 && Mytypecommandeid > 0);
                            RaisePropertyChanged("Showtypecommande");
                            Showtypefacture = (Mytypetransfertid == 3);
                            RaisePropertyChanged("Showtypefacture");
                            ISNotDevis = false;
                            ISFacture = true;
                            RaisePropertyChanged("ISNotDevis");
                            RaisePropertyChanged("ISFacture");
                            Detailfactures = new List<detcfacture>(detcfacture.GetProduitInfo(mycontext.detcfactures.AsNoTracking().Where(x => x.cfactureid == Mydocumentid)));
                            RaisePropertyChanged("Detailfactures");
                        }
                        else if (Mytypeid == 5)//bon de livraison
                        {
                            Mytypecommandeid = mydbinit.typecommandeid;
                            RaisePropertyChanged("Mytypecommandeid");
                            Showtypecommande = (Mytypetransfertid == 1 && Mytypecommandeid > 0);
                            RaisePropertyChanged("Showtypecommande");
                            // Unlike the quote and invoice branches, a cbr source also shows the
                            // invoice-type selector when the target is 6.
                            Showtypefacture = (Mytypetransfertid == 3 || Mytypetransfertid ==6);//6 vers bon retour
                            RaisePropertyChanged("Showtypefacture");
                            ISNotDevis = false;
                            ISFacture = false;
                            RaisePropertyChanged("ISNotDevis");
                            RaisePropertyChanged("ISFacture");
                            Detailcbrs = new List<detcbr>(detcbr.GetProduitInfo(mycontext.detcbrs.AsNoTracking().Where(x => x.cbrid == Mydocumentid)));
                            RaisePropertyChanged("Detailcbrs");
                        }
                    }
                    // Runs after the Mytypeid branches. Types 15 and 16 match none of 0, 3 or 5,
                    // so for them only this block loads lines; for other type ids it just switches
                    // the flags.
                    if (Mytypetransfertid == 9)//bon de transfert
                    {
                        Showsite = true;
                        RaisePropertyChanged("Showsite");
                        Showsite2 = true;
                        RaisePropertyChanged("Showsite2");
                        ISNotDevis = false;
                        ISDevis = false;
                        IStransfert = true;
                        RaisePropertyChanged("IStransfert");
                        RaisePropertyChanged("ISNotDevis");
                        RaisePropertyChanged("ISDevis");
                        if (Mytypeid == 15)//bon de livraison
                        {
                            // Each fbl line becomes a journal line with qtetrans preset to the
                            // full qte, so by default the whole quantity is proposed for transfer.
                            var dets = from l1 in detfbl.GetProduitInfo(mycontext.detfbls.AsNoTracking().Where(x => x.fblid == Mydocumentid))
                                       select new journalproduit
                             {
                                 produitid = l1.produitid,
                                 produit = l1.produit,
                                 qte = l1.qte,
                                 qtetrans = l1.qte,
                                 ht = l1.ht,
                                 totalhtnet = l1.totalhtnet
                             };
                            _detjournalproduits = new ObservableCollection<journalproduit>(dets);
                            RaisePropertyChanged("detjournalproduits");
                        }
                        else if (Mytypeid == 16)//facture ou fblretour
                        {
                            // Builds the same projection as type 15, but from ffacture lines keyed
                            // on ffactureid.
                            var dets = from l1 in  detffacture.GetProduitInfo(mycontext.detffactures.AsNoTracking().Where(x => x.ffactureid == Mydocumentid))
                                       select new journalproduit
                             {
                                 produitid = l1.produitid,
                                 produit = l1.produit,
                                 qte = l1.qte,
                                 qtetrans = l1.qte,
                                 ht = l1.ht,
                                 totalhtnet = l1.totalhtnet
                             };
                            _detjournalproduits = new ObservableCollection<journalproduit>(dets);
                            RaisePropertyChanged("detjournalproduits");
                        }
                    }
                }
            }
            catch (Exception) { }
        }
        public int Mymodeid
        {
            get => mymodeid;
            set
            {
                // The equality guard stops repeated change notifications; getparams still raises
                // once more after calling it.
                if (mymodeid == value)
                    return;
                mymodeid = value;
                RaisePropertyChanged("Mymodeid");
            }
        }
        public  int Mytypefactureid
        {
            get => _Mytypefactureid ;
            set
            {
                if (_Mytypefactureid == value)
                    return;
                _Mytypefactureid = value;
                RaisePropertyChanged("Mytypefactureid");
            }
        }
        public int Mytypecommandeid
        {
            get => _Mytypecommandeid;
            set
            {
                if (_Mytypecommandeid == value)
                    return;
                _Mytypecommandeid = value;
                RaisePropertyChanged("Mytypecommandeid");
            }
        }
        /// <summary>
        /// Loaded once from the database on first read and cached; assigning a list replaces the
        /// cache, and assigning the same reference does nothing.
        /// </summary>
        public List<typecommande> Lookuptypecommande
        {
            get
            {
                if (_Lookuptypecommande == null)
                {
                    _Lookuptypecommande = mycontext.typecommandes.ToList();
                }
                return _Lookuptypecommande;
            }
            set
            {
                if (_Lookuptypecommande == value)
                    return;
                _Lookuptypecommande = value;
                RaisePropertyChanged("Lookuptypecommande");
            }
        }
        public List<typefacture> Lookuptype
        {
            get
            {
                if (_Lookuptype == null)
                {
                    _Lookuptype = mycontext.typefactures.ToList();
                }
                return _Lookuptype;
            }
            set
            {
                if (_Lookuptype == value)
                    return;
                _Lookuptype = value;
                RaisePropertyChanged("Lookuptype");
            }
        }
        public List<modepiece> Lookupmode
        {
            get
            {
                if (_Lookupmode == null)
                {
                    _Lookupmode = mycontext.modepieces.ToList();
                }
                return _Lookupmode;
            }
            set
            {
                if (_Lookupmode == value)
                    return;
                _Lookupmode = value;
                RaisePropertyChanged("Lookupmode");
            }
        }
        public virtual DateTime Mydate { get; set; }
        public int Mytypetransfertid { get; set; }
        public int Mytypeid { get; set; }
        public Int64 Mydocumentid { get; set; }
        public string Mytitle { get; set; }
        /// <summary>
        /// Only forwards to the base class; parameters arrive through getparams instead.
        /// </summary>
        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);
        }
        /// <summary>
        /// The try and catch around a field read cannot fire, so this getter simply returns the
        /// field, which stays null until a transfer type 9 with type 15 or 16 is loaded.
        /// </summary>
        public ObservableCollection<journalproduit> detjournalproduits
        {
            get
            {
                try
                {
                    return _detjournalproduits;
                }
                catch (Exception) { return null; }
            }
            set
            {
                _detjournalproduits = value;
                RaisePropertyChanged("detjournalproduits");
            }
        }
        public List<detcdevis> Detaildevis
        {
            get=> _detaildevis;
            // The notification is raised even when the same list is assigned again, so reassigning
            // forces the grid to rebind.
            set
            {
                if (_detaildevis != value)
                {
                    _detaildevis = value;
                }
                RaisePropertyChanged("Detaildevis");
            }
        }
        public List<detcc> Detailbls
        {
            get => _detailbls;
            set
            {
                if (_detailbls != value)
                {
                    _detailbls = value;
                }
                RaisePropertyChanged("Detailbls");
            }
        }
        public List<detcfacture> Detailfactures
        {
            get=> _detailfactures;
            set
            {
                if (_detailfactures != value)
                {
                    _detailfactures = value;
                }
                RaisePropertyChanged("Detailfactures");
            }
        }
        public List<detcbr> Detailcbrs
        {
            get => _detailcbrs;
            set
            {
                if (_detailcbrs != value)
                {
                    _detailcbrs = value;
                }
                RaisePropertyChanged("Detailcbrs");
            }
        }
        /// <summary>
        /// Mysiteid is the sending site and comes from the "siteid" key; Mysite2id, the receiving
        /// site, changes only through its public setter and is 0 otherwise.
        /// </summary>
        public int Mysiteid { get; set; }
        public int Mysite2id { get; set; }
        public ObservableCollection<site> Lookupsite
        {
            get
            {
                try
                {
                    // Unlike the other lookups this is not cached: every read queries sites again
                    // and builds a new collection, and a failed query returns null.
                    _Lookupsite = new ObservableCollection<site>(mycontext.sites);
                    return _Lookupsite;
                }
                catch (Exception) { }
                return null;
            }
            set
            {
                _Lookupsite = value;
                RaisePropertyChanged("Lookupsite");
            }
        }
        /// <summary>
        /// Writes one bontransfert header and one detail row per journal line with qtetrans above
        /// zero; when there are no such lines it returns before touching the database or closing
        /// the window.
        /// </summary>
        private void createtransfert()
        {
            try
            {
                var dets = detjournalproduits.Where(x => x.qtetrans > 0);
                if (dets is null || !dets.Any())
                    return;
                Int64 bontransfertid = 0, bontransfertnumero = 0;
                // A separate context keeps the inserts and their transaction apart from mycontext,
                // which holds the lookups and untracked display data.
                using (departmentContext nouveaucontext = new departmentContext())
                {
                    try
                    {
                        nouveaucontext.Database.BeginTransaction();
                        // The header is saved first so that the database assigns bontransfertid,
                        // which every detail row below needs as its foreign key.
                        var newfbl = nouveaucontext.bontransferts.Add(new bontransfert(){ siteid = Mysiteid,siterecepteurid=Mysite2id,  datedebut=Mydate,datefin=Mydate,bontransfertdate = Mydate, bontransfertnumero = bontransfert.Getnumber(nouveaucontext.bontransferts, Mydate.Year,Mysiteid) }) ;
                        nouveaucontext.SaveChanges();
                        bontransfertid = newfbl.Entity.bontransfertid;
                        bontransfertnumero = newfbl.Entity.bontransfertnumero;
                        // Only 15 and 16 add detail rows; any other Mytypeid commits a header with
                        // no lines.
                        switch (Mytypeid)
                        {
                            case 15: //BL TRANSFERT
                                foreach (journalproduit x in dets)
                                {
                                    // Purchase price net of the purchase discount: with ht_achat
                                    // 200 and remise_achat 10 as decimals, ht is 200 × 0.9 = 180,
                                    // and 3 units give totalht and totalhtnet of 540.
                                    var remiseachat = x.produit.ht_achat * (1 - x.produit.remise_achat / 100);
                                    // The gross and net totals are equal because the discount is
                                    // already in ht and remise is fixed at 0; ttc uses the
                                    // undiscounted ttc_achat.
                                    nouveaucontext.detbontransferts.Add(new detbontransfert()
                                    {
                                        bontransfertid = newfbl.Entity.bontransfertid,
                                        siteid = Mysiteid,
                                        siterecepteurid = Mysite2id,
                                        date = Mydate,
                                        qte = x.qtetrans,
                                        produitid = x.produitid,
                                        taxefamilleid = x.produit.taxefamilleid,
                                        ht = remiseachat,
                                        ttc = x.produit.ttc_achat,
                                        remise = 0,
                                        totalht = remiseachat * x.qtetrans,
                                        totalhtnet = remiseachat * x.qtetrans,
                                        totalttc = x.produit.ttc_achat * x.qtetrans,
                                        totalttcnet = x.produit.ttc_achat * x.qtetrans,

                                    });
                                }
                                break;
                            case 16: //BL TRANSFERT inverse
                                foreach (journalproduit x in dets)
                                {
                                    // Type 16 builds rows the same way as type 15, with the same
                                    // sending and receiving sites.
                                    var remiseachat = x.produit.ht_achat * (1 - x.produit.remise_achat / 100);
                                    nouveaucontext.detbontransferts.Add(new detbontransfert()
                                    {
                                        bontransfertid = newfbl.Entity.bontransfertid,
                                        siteid = Mysiteid,
                                        siterecepteurid = Mysite2id,
                                        date = Mydate,
                                        qte = x.qtetrans,
                                        produitid = x.produitid,
                                        taxefamilleid = x.produit.taxefamilleid,
                                        ht = remiseachat,
                                        ttc = x.produit.ttc_achat,
                                        remise = 0,
                                        totalht = remiseachat * x.qtetrans,
                                        totalhtnet = remiseachat * x.qtetrans,
                                        totalttc = x.produit.ttc_achat * x.qtetrans,
                                        totalttcnet = x.produit.ttc_achat * x.qtetrans,

                                    });
                                }
                                break;
                        }
                        // The second save and the commit make the header and all its lines persist
                        // together; if either save fails, the catch below rolls back both.
                        nouveaucontext.SaveChanges();
                        nouveaucontext.Database.CommitTransaction();
                    }
                    catch (Exception err)
                    {
                        // The error text is shown to the user and the method carries on with
                        // bontransfertid reset to zero.
                        bontransfertid = 0;
                        nouveaucontext.Database.RollbackTransaction();

                        DXMessageBox.Show(err.Message);
                    }
                }
                // A zero id means the transaction was rolled back, so no slip is opened; the
                // window is still closed below.
                if (bontransfertid > 0)
                {
                    // The key, built from the database id, identifies the tab, while the caption
                    // shows the yearly slip number; for example, id 57 with number 12 gives key
                    // "Bon Transfert 57" and caption "Bon Transfert N° 12".
                    string uniqueKey = string.Format("Bon Transfert {0}", bontransfertid),Mytitre= string.Format("Bon Transfert N° {0}", bontransfertnumero);
                    // Passes the new id as PrimaryKey so the opened view model loads the slip that
                    // was just saved.
                    var info = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo() { UnitOfWorkPolicy = default(DevExpress.Mvvm.ViewModel.UnitOfWorkPolicy), PrimaryKey = bontransfertid, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                    var viewModel = Galvalia.ViewModels.bontransfertViewModel.Create(null, info, uniqueKey, 0, 0);
                    // Setting the parent lets the new view model reach this one after the window
                    // closes.
                    viewModel.ParentViewModel = this;
                    var view = new Galvalia.Views.bontransfertwindowView(viewModel) { DataContext = viewModel };
                    Galvalia.ViewModels.DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(view, Mytitre, uniqueKey, null));

                }
                CloseWindow();
            }
            catch (Exception err)
            {
                // Errors outside the transaction, such as a null journal collection, are shown as
                // a message, and the window then stays open.
                DXMessageBox.Show(err.Message);
            }
        }
    }



}
