/*
 * Edits one nomenclatureessai record and its detail lines in a WPF user control that is its own
 * binding source. A lazily created departmentContext serves the reads and the cached lookup lists,
 * while each write opens its own short-lived departmentContext, usually inside a transaction, and
 * then reloads the lines through remplir_det. Selecting a grid row sets MyCurrentItem, whose
 * setter runs getinforow to fill the line editor. The quantity and percentage setters keep each
 * other in step against the header quantity, and picking a product or echantillon drives calc_cout
 * and afficher_lot to fill price, lot and stock figures. btsave_Click writes the header fields
 * and, when the header quantity changes, rescales every line's quantity from its percentage.
 */
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for formuleessaiView.xaml
    /// </summary>
    public partial class formuleessaiView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for mycontext; it stays null until the first read, so no context is opened
        /// until something queries.
        /// </summary>
        private departmentContext _context;
        /// <summary>
        /// One context is created on first access and reused for every read in this control. Reads
        /// here mostly use AsNoTracking, so their results come from the database rather than from
        /// entities this long-lived context already tracks.
        /// </summary>
        protected departmentContext mycontext
        {
            get
            {
                return _context ?? (_context = new departmentContext());
            }
            set
            {
                _context = value;
                RaisePropertyChanged(); 
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills the name when a property setter calls this with no argument.
        /// Other callers pass the name as a string, which must match the bound property name
        /// exactly for the view to refresh.
        /// </summary>
        private void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Yields 0 while no Entity is loaded, so callers get an id without a null check.
        /// </summary>
        public long Mydocid { get { return Entity == null ? 0 : Entity.nomenclatureessaiid; } }
        /// <summary>
        /// True while the line editor creates a new line and false while it edits MyCurrentItem.
        /// btadd_Click branches on it, and calc_cout fills the catalog price only when it is true.
        /// It raises no notification itself, so callers raise it by hand.
        /// </summary>
        public bool ISADD { get; set; }
        public nomenclatureessai Entity { get; set; }
        System.Nullable<int> myPhaseid = 0;

        System.Nullable<int> myemployeeid = 0;

        /// <summary>
        /// Phase that a new line defaults to in getinforow. remplir_det sets it to the first loaded
        /// line's phase, or 1 when there are none, and after an add or edit it becomes the phase
        /// just used.
        /// </summary>
        System.Nullable<int> lastphase = 1;
        /// <summary>
        /// DataContext is set to the control itself before anything loads, so the XAML bindings
        /// resolve against the properties below. Lines and header fields load only for a non-null
        /// entity, and any exception is shown in a message box instead of failing construction.
        /// </summary>
        public formuleessaiView(nomenclatureessai _Entity)
        {
            try
            {
                InitializeComponent();
                DataContext = this;
                Entity = _Entity;
                RaisePropertyChanged("Entity");
                if (Entity != null)
                {
                    remplir_det();
                    getinfo();
                }
             
            } 
            catch (Exception ex) 
            {
                MessageBox.Show(ex.Message);
            }
        }

        public DateTime Mydate { get; set; }
        public DateTime? Mydateenvoi { get; set; }
        public string Myphtheo { get; set; }
        public string Myphreel { get; set; }
        public string Mydescription { get; set; }
        public string Mymodeoperatoire { get; set; }
        public bool Isenvoye { get; set; }
        public decimal Myqteparent { get; set; }
        /// <summary>
        /// Copies the header fields of Entity into the bound properties and raises their
        /// notifications, because these auto-properties raise none themselves. A null Entity throws
        /// at the first field read, and the catch leaves the remaining properties unchanged.
        /// </summary>
        void getinfo()
        {
            try
            {
                RaisePropertyChanged("Entity");
                Mydate = Entity.dateoperation;
                Mydateenvoi = Entity.dateenvoi;
                RaisePropertyChanged("Mydateenvoi");
                Myphreel = Entity.phreel;
                Myphtheo = Entity.ph;
                RaisePropertyChanged("Myphreel");
                RaisePropertyChanged("Myphtheo");
                Mydescription = Entity.description;
                Mymodeoperatoire = Entity.modeoperatoire;
                RaisePropertyChanged("Mymodeoperatoire");
                RaisePropertyChanged("Mydescription");
                Isenvoye = Entity.envoye;
                RaisePropertyChanged("Isenvoye");
                Myqteparent = Entity.qte;
                RaisePropertyChanged("Myqteparent");
                Myemployeeid = Entity.employeeid;
                RaisePropertyChanged("Myemployeeid");
            }
            catch (Exception)
            {
               
            }
        }
        /// <summary>
        /// 0 when the editor adds a product line and 1 for an echantillon line.
        /// ComboBoxEdit_SelectedIndexChanged derives it from combotype, and btadd_Click branches on
        /// it.
        /// </summary>
        public int Mytypeadd { get; set; }  
        decimal myqte = 0;
        /// <summary>
        /// These are re-entry guards between Myqte and Mypourcentage. Each setter raises its own
        /// flag while it writes the other value, and the other setter returns early while that flag
        /// is set. Both flags are cleared in finally blocks.
        /// </summary>
        bool changep = false;
        bool changeq = false;
        public decimal Myqte
        {
            get { return myqte; }
            set
            {
                try
                {
                    // Everything below runs only on a real change, but the finally still clears
                    // changeq on every call.
                    if (myqte != value)
                    {
                        myqte = value;
                        RaisePropertyChanged("Myqte");
                        // When the percentage setter is driving this change, stop here so the
                        // percentage is not recomputed from the quantity it just produced.
                        if (changep) { return; }
                        changeq = true;
                        // The percentage is the share of the header quantity. With Entity.qte 200
                        // and a new quantity of 50, mypourcentage becomes 50 / 200 * 100 = 25. A
                        // header quantity of 0 or less gives 0 instead of dividing by zero. The
                        // field is written directly, so the Mypourcentage setter does not run.
                        if (Entity.qte > 0)
                        {
                            mypourcentage = (value / Entity.qte) * 100;
                        }
                        else
                        {
                            mypourcentage = 0;
                        }
                        RaisePropertyChanged("Mypourcentage");
                        if (notupdatecout) { return; }
                        // Line cost is quantity times unit cost; for example, 50 × 12.5 gives 625.
                        Mycout = Mycoutureel * Myqte; 
                    }
                  
                }
                finally
                {
                    changeq = false;
                }
            }
        }

        string _Myfournisseur;
        public string Myfournisseur 
        {
            get { return _Myfournisseur; }
            set
            {
                if (_Myfournisseur != value)
                {
                    _Myfournisseur = value;
                    RaisePropertyChanged("Myfournisseur");
                }
            }
        }
        string _Mynomchimique;
        public string Mynomchimique 
        {
            get { return _Mynomchimique; }
            set
            {
                if (_Mynomchimique != value)
                {
                    _Mynomchimique = value;
                    RaisePropertyChanged("Mynomchimique");
                }
            }
        }
        /// <summary>
        /// Total cost of the line being edited, shown in the editor. btadd_Click computes and
        /// rounds its own cost from Mycoutureel and Myqte rather than reading this property.
        /// </summary>
        decimal mycout;
        public decimal Mycout 
        {
            get { return mycout; }
            set
            {
                if (mycout != value)
                {
                    mycout = value;
                    RaisePropertyChanged("Mycout");
                }
            }
        }
        /// <summary>
        /// While true, changes to Myqte or Mycoutureel leave Mycout untouched.
        /// </summary>
        bool notupdatecout = false;
        decimal mycoutureel;
        /// <summary>
        /// Unit cost of the line being edited. calc_cout fills it from the catalog and getinforow
        /// fills it from the stored line, and any change recomputes Mycout from the current Myqte.
        /// </summary>
        public decimal Mycoutureel
        {
            get { return mycoutureel; }
            set
            {
                if (mycoutureel != value)
                {
                    mycoutureel = value;
                    RaisePropertyChanged("Mycoutureel");
                    if (notupdatecout) { return; }
                    Mycout = Mycoutureel * Myqte;
                }
            }
        }
        decimal mypourcentage = 0;
        public decimal Mypourcentage
        {
            get { return mypourcentage; }
            set
            {
                try
                {
                    if (mypourcentage != value)
                    {
                        mypourcentage = value;
                        RaisePropertyChanged("Mypourcentage");
                        // Skip when the quantity setter is driving this change.
                        if (changeq) { return; }
                        changep = true;
                        // The quantity follows the percentage of the header quantity: 25 % of
                        // Entity.qte 200 gives myqte = 200 * 25 / 100 = 50. The field is written
                        // directly and then notified, bypassing the Myqte setter.
                        myqte = Entity.qte * value / 100;
                        RaisePropertyChanged("Myqte");
                    }
                }
                finally
                {
                    changep = false;
                }
            }
        }

        long? myEchantillonid;
        /// <summary>
        /// Any change reloads the catalog price and the lot and supplier display. getinforow first
        /// sets it to null, so assigning the same id again still counts as a change.
        /// </summary>
        public long? MyEchantillonid
        {
            get { return myEchantillonid; }
            set
            {
                if (myEchantillonid != value)
                {
                    myEchantillonid = value;
                    RaisePropertyChanged("MyEchantillonid");
                    calc_cout();
                    afficher_lot();
                }
            }
        }

        long? myProductid;
        /// <summary>
        /// Same flow as MyEchantillonid: calc_cout loads the price, and afficher_lot loads the lots
        /// and stock.
        /// </summary>
        public long? MyProductid
        {
            get { return myProductid; }
            set
            {
                if (myProductid != value)
                {
                    myProductid = value;
                    RaisePropertyChanged("MyProductid");
                    calc_cout();
                    afficher_lot();
                }
            }
        }

        /// <summary>
        /// Stock quantity summed over the stockbylot rows of the selected product, filled by
        /// afficher_lot.
        /// </summary>
        decimal _Myqtestock = 0;
        public decimal Myqtestock
        {
            get { return _Myqtestock; }
            set
            {
                if (_Myqtestock != value)
                {
                    _Myqtestock = value;
                }
                else { return; }
                RaisePropertyChanged("Myqtestock");
            }
        }
        /// <summary>
        /// Sum over stockbylot rows of other products that share the selected product's non-zero
        /// codesimilaire.
        /// </summary>
        decimal _Myqtestocksimilaire = 0;
        public decimal Myqtestocksimilaire
        {
            get { return _Myqtestocksimilaire; }
            set
            {
                if (_Myqtestocksimilaire != value)
                {
                    _Myqtestocksimilaire = value;
                }
                else { return; }
                RaisePropertyChanged("Myqtestocksimilaire");
            }
        }
        /// <summary>
        /// Lot rows shown in gridlot; the setter notifies even when the same list is assigned
        /// again.
        /// </summary>
        List<Detailvente> _Listestks;
        public List<Detailvente> Listestks
        {
            get { return _Listestks; }
            set
            {
                if (_Listestks != value)
                {
                    _Listestks = value;
                }

                RaisePropertyChanged("Listestks");
            }
        }
        /// <summary>
        /// Fills the lot grid, the stock totals, nomchimique and the supplier name for the current
        /// selection. In product mode (combotype index 0 or below), it queries lot stock for the
        /// product and for any product sharing its non-zero codesimilaire. In echantillon mode, it
        /// clears the lots and stock and copies only the echantillon's own fields. Any exception,
        /// including a null lookup list, is swallowed.
        /// </summary>
        void afficher_lot()
        {
            try
            {
                // These are cleared first, so a product or echantillon that is not found leaves
                // blank fields rather than the previous selection's values.
                Mynomchimique = "";
                Myfournisseur = "";
                if (combotype.SelectedIndex <= 0 && MyProductid != null)
                {
                    produit MyProduit = LookUpproduits.Where(x => x.produitid== MyProductid).FirstOrDefault();
                       
                        if (MyProduit != null)
                        {
                            int Mysimilaireid= MyProduit.codesimilaire;
                            // Lot rows come from two sources, vstockfbllots and
                            // vstockffacturelots. The codesimilaire > 0 test keeps products whose
                            // codesimilaire is 0 from matching one another.
                            List<Detailvente> Listestksr = vstockfbllot.GetInfo(mycontext.vstockfbllots.AsNoTracking().Where(x => x.produitid== MyProductid || (x.codesimilaire>0 && x.codesimilaire== Mysimilaireid))).ToList();
                            List<Detailvente> Listestksfac= vstockffacturelot.GetInfo(mycontext.vstockffacturelots.AsNoTracking().Where(x => x.produitid == MyProductid || (x.codesimilaire > 0 && x.codesimilaire == Mysimilaireid))).ToList();
                            Listestks = new List<Detailvente>();
                            Listestks.AddRange(Listestksr);
                            Listestks.AddRange(Listestksfac);
                            // The merged rows are ordered by dlc, so the per-lot pass below sees
                            // the earliest dates first.
                            Listestks=Listestks.OrderBy(x => x.dlc).ToList();
                            // One entry per distinct (produitid, lot) pair, used only as keys for
                            // the loop below.
                            List<Detailvente> Dsitinctlist = Listestks
                            .GroupBy(x=> new { x.produitid, x.lot })
                                .Select(x => new Detailvente
                                {
                                    produitid = x.Key.produitid,
                                    lot = x.Key.lot
                                }).ToList();



                            // Within each (produitid, lot) group ordered by dlc, only the earliest
                            // row keeps its qtenet, and every later row is set to 0. These rows
                            // are the same objects held in Listestks. A lot listed twice with
                            // qtenet 10 therefore shows 10 and 0 and sums to 10, not 20.
                            bool findfirst = true;
                            foreach (var item in Dsitinctlist)
                            {
                                findfirst = true;
                                foreach (var f in Listestks.Where(x => x.produitid == item.produitid && x.lot == item.lot).OrderBy(x => x.dlc).ToList())
                                {
                                    if (!findfirst)
                                    {
                                        f.qtenet = 0;
                                    }
                                    findfirst = false;
                                }
                            }

                            // The stock totals come from stockbylot, not from the lot rows above.
                            // Rows of the selected product sum into Myqtestock, and rows of its
                            // similar products sum into Myqtestocksimilaire.
                            List<stockbylot> Listestockbylots = stockbylot.GetstockInfo(mycontext.stockbylots).Where(x => x.produitid == MyProductid || (x.codesimilaire > 0 && x.codesimilaire == Mysimilaireid)).ToList();
                            Myqtestock = Listestockbylots.Where(x => x.produitid == MyProductid).Sum(x => x.qtenet);
                            Myqtestocksimilaire = Listestockbylots.Where(x => x.produitid != MyProductid).Sum(x => x.qtenet);
                            Mynomchimique = MyProduit.nomchimique;
                            Myfournisseur = MyProduit.fournisseur ==null ?"" : MyProduit.fournisseur.nom;
                        }

                }
                else
                {
                    Listestks = new List<Detailvente>(); Myqtestock = 0; Myqtestocksimilaire = 0;

                    if (MyEchantillonid != null)
                    {
                        echantillon MyEchanillon = LookUpechantillons.Where(x => x.echantillonid == MyEchantillonid).FirstOrDefault();
                        if(MyEchanillon != null)
                        {
                            Mynomchimique=MyEchanillon.nomchimique;
                            Myfournisseur = MyEchanillon.fournisseur==null?"": MyEchanillon.fournisseur.nom;
                        }
                       
                    }
                }
                RaisePropertyChanged("Mynomchimique");
                RaisePropertyChanged("Myfournisseur");
                // GroupSummary[0] requires at least one group summary on gridlot; without one, the
                // index throws and the catch ends the method. The groups are then ordered by that
                // summary's dlc value, ascending.
                gridlot.ItemsSource = Listestks;
                gridlot.GroupSummarySortInfo.Clear();
                GridSummaryItem summaryitem = gridlot.GroupSummary[0];
                gridlot.GroupSummarySortInfo.Add(new GridGroupSummarySortInfo(summaryitem, "dlc", System.ComponentModel.ListSortDirection.Ascending));
            }
            catch (Exception)
            {
                
            }

        }
        /// <summary>
        /// Loads the catalog unit cost into Mycoutureel, but only while adding a line, so editing
        /// keeps the stored prixu. Product mode takes produit.ht_achat and echantillon mode takes
        /// echantillon.prixht. With no selection or no match, the cost stays 0. The Mycoutureel
        /// setter then refreshes Mycout.
        /// </summary>
        void calc_cout()
        {
            try
            {
                if(!ISADD) { return; }
                // Reset first, so a selection that is not found leaves a cost of 0 rather than the
                // previous one.
                Mycoutureel = 0;
                if (combotype.SelectedIndex <= 0)
                {
                    if (MyProductid != null)
                    {
                        produit MyProduit = LookUpproduits.Where(x => x.produitid == MyProductid).FirstOrDefault();
                        if (MyProduit != null)
                        {
                            Mycoutureel = MyProduit.ht_achat;
                        }
                    }

                }
                if (combotype.SelectedIndex > 0)
                {
                    if (MyEchantillonid != null)
                    {
                        echantillon MyEchantillon = LookUpechantillons.Where(x => x.echantillonid == MyEchantillonid).FirstOrDefault();
                        if(MyEchantillon != null)
                        {
                            Mycoutureel = MyEchantillon.prixht;
                        }

                    }

                }
                RaisePropertyChanged("Mycoutureel");
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Phases load once on first read and are then cached, and the setter replaces the cache. A
        /// failed load returns null and leaves the cache null, so the next read tries again.
        /// </summary>
        private List<phaseproduction> _LookUpPhases;
        public List<phaseproduction> LookUpPhases
        {
            get
            {
                try
                {
                    if (_LookUpPhases == null )
                    {
                        _LookUpPhases = mycontext.phaseproductions.AsNoTracking().ToList();
                    }
                    return _LookUpPhases;
                }
                catch (Exception) { return null; }
            }
            set 
            {
                _LookUpPhases = value;
                RaisePropertyChanged("LookUpPhases");
            }
        }
        /// <summary>
        /// Only produits with typeproduitid 1 or 5 are offered. afficher_lot and calc_cout look up
        /// the selected product in this cached list, so a product outside it gets no price or lots.
        /// </summary>
        private List<produit>_LookUpproduits;
        public List<produit> LookUpproduits
        {
            get
            {
                try
                {
                    if (_LookUpproduits == null)
                    {
                        _LookUpproduits = produit.GetProduitInfo3(mycontext.produits.AsNoTracking().Where(x => x.typeproduitid == 1 || x.typeproduitid == 5), null).ToList();
                    }
                    return _LookUpproduits;
                }
                catch (Exception) { return null; }
            }
            set
            {
                _LookUpproduits = value;
                RaisePropertyChanged("LookUpproduits");
            }
        }
        /// <summary>
        /// Cached like the other lookups. calc_cout, afficher_lot and the price check in
        /// btadd_Click read echantillon data from this list.
        /// </summary>
        private List<echantillon> _LookUpechantillons;
        public List<echantillon> LookUpechantillons
        {
            get
            {
                try
                {
                    if (_LookUpechantillons == null)
                    {
                         _LookUpechantillons = echantillon.GetProduitInfo(mycontext.echantillons.AsNoTracking()).ToList();
                      
                    } 
                    return _LookUpechantillons;
                }
                catch (Exception) { return null; }
            }
            set
            {
                _LookUpechantillons = value;
                RaisePropertyChanged("LookUpechantillons");
            }
        }
        /// <summary>
        /// Detail lines of the current nomenclatureessai. On first read, the getter loads them
        /// through remplir_det when an Entity exists; with no Entity, the value stays null. The
        /// setter notifies only when a different collection is assigned.
        /// </summary>
        ObservableCollection<nomenclatureessaidet> _LookUpnomenclatureessaidets;
        public ObservableCollection<nomenclatureessaidet> LookUpnomenclatureessaidets
        {
            get
            {
                try
                {
                    if (_LookUpnomenclatureessaidets == null && Entity!=null)
                    {
                        remplir_det();

                    }
                }
                catch (Exception) { }
                return _LookUpnomenclatureessaidets;
            }
            set
            {
                if (_LookUpnomenclatureessaidets != value)
                {
                    _LookUpnomenclatureessaidets = value;
                    RaisePropertyChanged("LookUpnomenclatureessaidets");
                }

            }
        }

        /// <summary>
        /// A combotype index of 0 or below means a product line, and above 0 means an echantillon
        /// line. The product picker and the grachat panel show only for products, and the
        /// echantillon picker only for echantillons.
        /// </summary>
        private void ComboBoxEdit_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                Mytypeadd = combotype.SelectedIndex > 0 ? 1 : 0;
                lblookprod.Visibility = Mytypeadd <= 0 ? Visibility.Visible : Visibility.Collapsed;
                lblookechantillon.Visibility= Mytypeadd >0 ? Visibility.Visible : Visibility.Collapsed;
                grachat.Visibility= Mytypeadd <= 0 ? Visibility.Visible : Visibility.Collapsed;

            }
            catch (Exception) { }
        }
      

        public System.Nullable<int> MyPhaseid
        {
            get { return myPhaseid; }
            set
            {
                if (myPhaseid != value)
                {
                    myPhaseid =value;
                }
                RaisePropertyChanged("MyPhaseid");
            }

        }

        /// <summary>
        /// Like MyPhaseid, this raises PropertyChanged even when the value is unchanged.
        /// </summary>
        public System.Nullable<int> Myemployeeid
        {
            get { return myemployeeid; }
            set
            {
                if (myemployeeid != value)
                {
                    myemployeeid = value;
                }
                RaisePropertyChanged("Myemployeeid");
            }

        }

        /// <summary>
        /// Only employees whose bloque flag is false are offered. Wpp_Closed reloads this list
        /// through the setter after the employee window closes.
        /// </summary>
        private List<employee> _LookUpemployees;
        public List<employee> LookUpemployees
        {
            get
            {
                try
                {
                    if (_LookUpemployees == null)
                    {
                        _LookUpemployees = mycontext.employees.AsNoTracking().Where(x => x.bloque == false).ToList();
                    }
                    return _LookUpemployees;
                }
                catch (Exception) { return null; }
            }
            set
            {
                _LookUpemployees = value;
                RaisePropertyChanged("LookUpemployees");
            }
        }

        public string TileEdit { get; set; }
        /// <summary>
        /// Fills the line editor from MyCurrentItem, or resets it for a new line when MyCurrentItem
        /// is null. It runs from the MyCurrentItem setter, so each selection change in griddet and
        /// each reset after a save or delete passes through here.
        /// </summary>
        void getinforow()
        {
            try
            {
                if (MyCurrentItem == null)
                {
                    ISADD = true;
                    TileEdit = "Nouvelle Ligne";
                    // changep is set before the resets, but the finally in the Mypourcentage
                    // setter clears it again. The Myqte reset therefore still runs its own
                    // percentage and cost updates, both of which come out as 0.
                    changep = true;
                    Mypourcentage = 0;
                    Myqte = 0;
                    MyProductid = null;
                    MyEchantillonid = null;
                    // A new line starts in the phase of the last line added or edited, or in the
                    // first loaded line's phase.
                    MyPhaseid = lastphase;
                    Mycoutureel = 0;
                    combotype.SelectedIndex = 0;
                    RaisePropertyChanged("Mypourcentage");
                    RaisePropertyChanged("Myqte");
                    RaisePropertyChanged("MyProductid");
                    RaisePropertyChanged("MyEchantillonid");
                    RaisePropertyChanged("Mycoutureel");
                    Mycout = 0;
                    RaisePropertyChanged("Mycout");
                    RaisePropertyChanged("TileEdit");


                }
                else
                {
                    // The quantity is not read from the row. When the percentage changes, the
                    // setter recomputes Myqte from the header quantity; for example, pourcentage
                    // 25 with Entity.qte 200 gives 50.
                    Mypourcentage = MyCurrentItem.pourcentage;
                    // Both ids are cleared first, so assigning the row's id below registers as a
                    // change even when it equals the previous one, which triggers calc_cout and
                    // afficher_lot.
                    MyProductid = null;
                    MyEchantillonid = null;
                    
                    if (MyCurrentItem.produitid == null)
                    {
                        // A row without a produitid is an echantillon line.
                        combotype.SelectedIndex = 1;
                        MyEchantillonid = MyCurrentItem.echantillonid;
                    }
                    else
                    {
                        // Passing through -1 forces a real index change even when the combo
                        // already shows products.
                        combotype.SelectedIndex = -1;
                        combotype.SelectedIndex = 0;
                        MyProductid = MyCurrentItem.produitid;
                        lookproduct.Visibility = Visibility.Visible;
                    }

                    // Set after the id, so the stored unit price replaces whatever calc_cout
                    // loaded from the catalog.
                    Mycoutureel = MyCurrentItem.prixu;
                    MyPhaseid = MyCurrentItem.phaseproductionid;

                    // Switches the editor to edit mode, so btadd_Click updates this row instead of
                    // inserting a new one.
                    ISADD = false;
                    RaisePropertyChanged("ISADD");
                    RaisePropertyChanged("Mypourcentage");
                    RaisePropertyChanged("Myqte");
                    RaisePropertyChanged("MyProductid");
                    RaisePropertyChanged("MyEchantillonid");
                    RaisePropertyChanged("Mycoutureel");
                    RaisePropertyChanged("Mycout");
                    TileEdit = MyCurrentItem.designation;
                    RaisePropertyChanged("TileEdit");
                }
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Clearing griddet's current item and MyCurrentItem resets the editor through getinforow.
        /// The combo is then cycled through -1 so the product pickers show.
        /// </summary>
        private void btnewrow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                griddet.CurrentItem = null;
                MyCurrentItem = null;
                gradd.Visibility = Visibility.Visible;
                combotype.SelectedIndex = -1;
                combotype.SelectedIndex = 0;
                ISADD = true;
                RaisePropertyChanged("ISADD");
              
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Only opens the editor in edit mode; its fields hold what getinforow last loaded from
        /// MyCurrentItem.
        /// </summary>
        private void bteditrow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                gradd.Visibility = Visibility.Visible;
                ISADD = false;

            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Reloads the detail lines from the database into a new collection, which the setter
        /// assigns and notifies. It then resets lastphase to the phase of the first line, or to 1
        /// when there are none.
        /// </summary>
        private void remplir_det()
        {
            try
            {
                if (Entity != null)
                {
                   LookUpnomenclatureessaidets = new ObservableCollection<nomenclatureessaidet>(nomenclatureessaidet.GetfichesuivedetInfo( mycontext.nomenclatureessaidets.AsNoTracking().Where(x => x.nomenclatureessaiid == Entity.nomenclatureessaiid)).ToList());
                }
                else { LookUpnomenclatureessaidets = new ObservableCollection<nomenclatureessaidet>(); }
                lastphase = LookUpnomenclatureessaidets.FirstOrDefault() != null ? LookUpnomenclatureessaidets.FirstOrDefault().phaseproductionid : 1;
            }
            catch (Exception)
            {


            }
        }
        /// <summary>
        /// Deletes the current grid row after confirmation, using a separate context that finds the
        /// row by its id. If the row is already gone, it is skipped without error. The lines are
        /// then reloaded, and clearing MyCurrentItem resets the editor to a new line.
        /// </summary>
        private void btdeleterow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MyCurrentItem = griddet.CurrentItem as nomenclatureessaidet;
                if (MyCurrentItem == null)
                {
                    return;
                }
                if (DXMessageBox.Show("Confirmation", Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No) { return; }
                using (departmentContext db = new departmentContext())
                {
                    var existrr = db.nomenclatureessaidets.Where(x => x.nomenclatureessaidetid == MyCurrentItem.nomenclatureessaidetid).FirstOrDefault();
                    if (existrr != null)
                    {

                        db.nomenclatureessaidets.Remove(existrr);
                        db.SaveChanges();
                    }
                  
                }
                remplir_det();
                MyCurrentItem = null;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "",MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }
        /// <summary>
        /// The setter always raises the notification and calls getinforow, even when the same row
        /// is assigned again, so reassigning refreshes the editor.
        /// </summary>
        nomenclatureessaidet _MyCurrentItem;
        public nomenclatureessaidet MyCurrentItem
        {
            get
            {
                return _MyCurrentItem;
            }
            set
            {
                if (_MyCurrentItem != value)
                {
                    _MyCurrentItem = value;
                }
                RaisePropertyChanged("MyCurrentItem");
                getinforow();

            }
        }
    
        /// <summary>
        /// Same as bteditrow_Click: opens the editor for the current row in edit mode.
        /// </summary>
        private void griddet_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                gradd.Visibility = Visibility.Visible;
                ISADD = false;
               
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Keeps MyCurrentItem in step with griddet's current row. No current row, or one that is
        /// not a line, becomes null, which resets the editor for a new line.
        /// </summary>
        private void griddet_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            try
            {
                MyCurrentItem = griddet.CurrentItem as nomenclatureessaidet;
                RaisePropertyChanged("MyCurrentItem");
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Saves the header from the editor controls. The stored record is loaded first so its
        /// previous qte is known. If qte changed, every line's qte is recomputed in SQL from its
        /// pourcentage within the same transaction, and only then are the lines reloaded. A failure
        /// rolls back, and Entity is refreshed after the attempt.
        /// </summary>
        private void btsave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A header quantity of 0 or less is refused before anything is written.
                if (txtqte.Value <= 0) { DXMessageBox.Show("Attention", "Qte non Valide"); return; }
                using (departmentContext db = new departmentContext())
                {
                    try
                    {
                        nomenclatureessai existss = db.nomenclatureessais.Where(x => x.nomenclatureessaiid == Entity.nomenclatureessaiid).FirstOrDefault();
                        decimal oldqte = existss.qte;
                        db.Database.BeginTransaction();
                        existss.dateoperation = txtdate.DateTime; 
                        existss.qte = txtqte.Value;
                        existss.ph = txtphtheo.Text;
                        existss.phreel = txtphreel.Text;
                        existss.description= txtdescription.Text;
                        existss.modeoperatoire = txtmodeoperatoire.Text;
                        existss.employeeid = Myemployeeid;
                        db.nomenclatureessais.Attach(existss);
                        db.Entry(existss).State = EntityState.Modified;
                        db.SaveChanges();
                        if (oldqte != existss.qte)
                        {
                            // ExecuteSqlRaw passes the placeholders as SQL parameters. For
                            // example, a line at 25 % under a new header qte of 300 gets 300 * 25
                            // / 100 = 75.
                            db.Database.ExecuteSqlRaw("update nomenclatureessaidets set qte={0}*pourcentage / 100  where nomenclatureessaiid = {1}", txtqte.Value, Entity.nomenclatureessaiid);
                            db.SaveChanges();
                        }
                        db.Database.CommitTransaction();
                        if (oldqte != existss.qte)
                        {
                            remplir_det();
                        }
                    }
                    catch (Exception)
                    {

                        db.Database.RollbackTransaction();
                    }
                

                }

                refrechentity();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Opens the fiche window with a freshly queried copy of the header rather than the Entity
        /// instance held here.
        /// </summary>
        private void btfiche_Click(object sender, RoutedEventArgs e)
        {
            try
            {
               
                mydbinit.Showwindow(new fichetechniqueessaiView(nomenclatureessai.GetnomenclatureessaiInfo(mycontext.nomenclatureessais.AsNoTracking().Where(x => x.nomenclatureessaiid == Entity.nomenclatureessaiid)).ToList().FirstOrDefault()));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds the report source from fresh queries of the header and its lines plus
        /// mydbinit.mysociete, then shows the report named nomenclatureessai.
        /// </summary>
        private void btprint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Entity != null)
                {
                    MyMasterObjectSource dss = new MyMasterObjectSource();
                    dss.nomenclatureessais = new System.Collections.ObjectModel.ObservableCollection<nomenclatureessai>() { nomenclatureessai.GetnomenclatureessaiInfo(mycontext.nomenclatureessais.AsNoTracking().Where(x => x.nomenclatureessaiid == Entity.nomenclatureessaiid)).ToList().FirstOrDefault() };
                    dss.nomenclatureessaidets = new ObservableCollection<nomenclatureessaidet>(nomenclatureessaidet.GetfichesuivedetInfo(mycontext.nomenclatureessaidets.AsNoTracking().Where(x => x.nomenclatureessaiid == Entity.nomenclatureessaiid)));
                    dss.mysociete = mydbinit.mysociete;
                    mycalcul.ShowReport(dss, "nomenclatureessai");
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }


        }

        /// <summary>
        /// Same data as btprint_Click, sent to the nomenclatureessainv report.
        /// </summary>
        private void btprint2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Entity != null)
                {
                    MyMasterObjectSource dss = new MyMasterObjectSource();
                    dss.nomenclatureessais = new System.Collections.ObjectModel.ObservableCollection<nomenclatureessai>() { nomenclatureessai.GetnomenclatureessaiInfo(mycontext.nomenclatureessais.AsNoTracking().Where(x => x.nomenclatureessaiid == Entity.nomenclatureessaiid)).ToList().FirstOrDefault() };
                    dss.nomenclatureessaidets = new ObservableCollection<nomenclatureessaidet>(nomenclatureessaidet.GetfichesuivedetInfo(mycontext.nomenclatureessaidets.AsNoTracking().Where(x => x.nomenclatureessaiid == Entity.nomenclatureessaiid)));
                    dss.mysociete = mydbinit.mysociete;
                    mycalcul.ShowReport(dss, "nomenclatureessainv");
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Adds or updates one line, depending on ISADD. The cost values are computed first. With
        /// Mycoutureel 12.5 and Myqte 4, mycout is 50.000, and with Entity.qte 200, mycoutureel2 is
        /// 50 / 200 = 0.25. A header qte of 0 or less divides by 1, so mycoutureel2 equals mycout.
        /// </summary>
        private void btadd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                decimal mycout = 0;
                mycout= Math.Round(Mycoutureel * Myqte,3);
                decimal mycoutureelf = Entity.qte > 0 ? Entity.qte : 1;
                decimal mycoutureel2 = Math.Round(mycout / mycoutureelf,3);
                // The picker for the current line type must have a selection.
                if (Mytypeadd <= 0)
                {
                    if(MyProductid == null)
                    {
                        DXMessageBox.Show("Attention", "Veuillez choisir Produit"); return;

                    }
                }
                if (Mytypeadd > 0)
                {
                    if (MyEchantillonid == null)
                    {
                        DXMessageBox.Show("Attention", "Veuillez choisir Echantillon"); return;

                    }
                }

                // The quantity must be positive, so a percentage of 0, which yields a quantity of
                // 0, also stops here.
                if (Myqte <= 0) { DXMessageBox.Show("Erreur", "Qte non Valide"); return; }
                bool istyperawmaterial = Mytypeadd<=0;
                bool majprix = false;
                if (ISADD)
                {
                    if (LookUpnomenclatureessaidets != null)
                    {
                        // The new line's percentage plus all existing ones may reach 100 but not
                        // exceed it; for example, 80 + 25 = 105 is refused.
                        if(LookUpnomenclatureessaidets.Sum(x=>x.pourcentage) + Mypourcentage > 100)
                        {
                            DXMessageBox.Show("Pourcentage non valide"); return;
                        }
                    }
                    // A product can appear only once per nomenclatureessai; echantillon lines have
                    // no such check.
                    if (istyperawmaterial) { if(LookUpnomenclatureessaidets.Where(x => x.produitid == MyProductid).FirstOrDefault()!=null)
                        {
                            DXMessageBox.Show("Composant Existe déja"); return;
                        }
                    }
                    if (!istyperawmaterial)
                    {
                        echantillon myechantillon = LookUpechantillons.Where(x => x.echantillonid == MyEchantillonid).FirstOrDefault();
                        if(myechantillon != null)
                        {
                            // Prices are compared at three decimals. A difference prompts the
                            // user, and any answer other than No sets majprix, so the new price is
                            // written to the echantillon and to each line that uses it.
                            if(Math.Round(myechantillon.prixht, 3)!= Math.Round(Mycoutureel, 3))
                            {
                                if(DXMessageBox.Show("Confirmation", "Voulez vous mettre à jour le prix de cet echantillon dans tous les essais", MessageBoxButton.YesNo) != MessageBoxResult.No) 
                                {
                                    majprix= true;
                                }
                            }
                          
                        }
                    }
                    int position = 0;
                    // priorite places the new line after the existing ones: with 3 lines loaded,
                    // it gets 4.
                    if (position == 0) { position = LookUpnomenclatureessaidets.Count() + 1; }
                    using (departmentContext db = new departmentContext())
                    {
                        try
                        {
                            // The insert and the optional price propagation share one transaction,
                            // so a failure rolls back both.
                            db.Database.BeginTransaction();
                            if (istyperawmaterial)
                            {
                                db.nomenclatureessaidets.Add(new nomenclatureessaidet()
                                {
                                    nomenclatureessaiid = Entity.nomenclatureessaiid,
                                    produitid= MyProductid,
                                    echantillonid=null,
                                    qte= Myqte,
                                    pourcentage=Mypourcentage,
                        
                                    cout = mycout,
                                    prixu= Mycoutureel,
                                    phaseproductionid= MyPhaseid,
                                    priorite=position,
                                    coutureel= mycoutureel2,
                                });
                                db.SaveChanges();
                            }
                            else
                            {
                                db.nomenclatureessaidets.Add(new nomenclatureessaidet()
                                {
                                    nomenclatureessaiid = Entity.nomenclatureessaiid,
                                    produitid=null,
                                    echantillonid= MyEchantillonid,
                                    qte = Myqte,
                                    pourcentage = Mypourcentage,
                                    prixu= Mycoutureel,
                                    cout = mycout,
                                    phaseproductionid = MyPhaseid,
                                    priorite = position,
                                    coutureel = mycoutureel2,
                                });
                                db.SaveChanges();
                                if(majprix)
                                {
                                    if(MyEchantillonid != null)
                                    {
                                        nomenclatureessai myFiche = null;
                                        // Read after the SaveChanges above, so the line just
                                        // inserted is among those repriced.
                                        var existrr = db.nomenclatureessaidets.Where(x => x.echantillonid != null && x.echantillonid == MyEchantillonid).ToList();
                                        if(!existrr.Any())
                                        {
                                            return ;
                                        }
                                        // The unit cost of each line is divided by the quantity of
                                        // the trial that owns that line.
                                        foreach (var item in existrr)
                                        {
                                            item.prixu = Mycoutureel;
                                            item.cout = Math.Round(item.prixu * item.qte,3);
                                            myFiche = db.nomenclatureessais.Where(x => x.nomenclatureessaiid == item.nomenclatureessaiid).FirstOrDefault();
                                            // For example, cout 50 with an owning qte of 200 gives
                                            // 0.25. An owning qte of 0 or less leaves coutureel
                                            // equal to cout.
                                            item.coutureel= myFiche.qte>0 ? item.cout / myFiche.qte:item.cout;
                                            db.nomenclatureessaidets.Attach(item);
                                            db.Entry(item).State = EntityState.Modified;
                                        }
                                        // The echantillon's own prixht is updated in the same
                                        // transaction, so the stored price matches the repriced
                                        // lines.
                                        var existechantillon= db.echantillons.Where(x => x.echantillonid == MyEchantillonid).FirstOrDefault();
                                        if(existechantillon != null)
                                        {
                                            existechantillon.prixht = Mycoutureel;
                                            db.echantillons.Attach(existechantillon);
                                            db.Entry(existechantillon).State = EntityState.Modified;
                                        }
                                        db.SaveChanges();

                                    }
                                }
                            }
                           
                            db.Database.CommitTransaction();
                        }
                        catch (Exception)
                        {

                            db.Database.RollbackTransaction();
                        }
                     
                    }
                    // The next new line defaults to this phase.
                    lastphase = MyPhaseid;

                }
                else
                {
                    if (LookUpnomenclatureessaidets != null)
                    {
                        // In edit mode, the row's own stored percentage is left out of the sum.
                        // Changing a line to 35 with 60 on the other lines checks 60 + 35 = 95.
                        if (LookUpnomenclatureessaidets.Where(x=>!x.nomenclatureessaidetid.Equals( MyCurrentItem.nomenclatureessaidetid)).Sum(x => x.pourcentage) + Mypourcentage > 100)
                        {
                            DXMessageBox.Show("Pourcentage non valide"); return;
                        }
                    }
                    // The same price prompt as for a new line.
                    if (!istyperawmaterial)
                    {
                        echantillon myechantillon = LookUpechantillons.Where(x => x.echantillonid == MyEchantillonid).FirstOrDefault();
                        if (myechantillon != null)
                        {
                            if (Math.Round(myechantillon.prixht, 3) != Math.Round(Mycoutureel, 3))
                            {
                                if (DXMessageBox.Show("Confirmation", "Voulez vous mettre à jour le prix de cet echantillon dans tous les essais", MessageBoxButton.YesNo) != MessageBoxResult.No)
                                {
                                    majprix = true;
                                }
                            }

                        }
                    }
                        using (departmentContext db = new departmentContext())
                    {
                        try
                        {
                            
                            // The row is found by id in a fresh context. Only qte, pourcentage,
                            // prixu, cout, coutureel and the phase change; produitid and
                            // echantillonid stay as stored.
                            var existsr = db.nomenclatureessaidets.Where(x => x.nomenclatureessaidetid== MyCurrentItem.nomenclatureessaidetid).FirstOrDefault();
                           
                            db.Database.BeginTransaction();
                            existsr.qte = Myqte;
                            existsr.pourcentage = Mypourcentage;
                            existsr.prixu = Mycoutureel;                            
                            existsr.cout = mycout;
                            existsr.coutureel = mycoutureel2;
                            existsr.phaseproductionid = MyPhaseid;
                            existsr.phaseproductionid = MyPhaseid;
                            db.nomenclatureessaidets.Attach(existsr);
                            db.Entry(existsr).State = EntityState.Modified;
                          
                            db.SaveChanges();
                            lastphase = MyPhaseid;
                            if (majprix)
                            {
                                if (MyEchantillonid != null)
                                {
                                    nomenclatureessai myFiche = null;
                                    // Repricing covers each line that uses this echantillon,
                                    // including the row just saved, within the same transaction.
                                    var existrr = db.nomenclatureessaidets.Where(x => x.echantillonid != null && x.echantillonid == MyEchantillonid).ToList();
                                    if (!existrr.Any())
                                    {
                                        return;
                                    }
                                    foreach (var item in existrr)
                                    {
                                        item.prixu = Mycoutureel;
                                        item.cout = Math.Round(item.prixu * item.qte, 3);
                                        myFiche = db.nomenclatureessais.Where(x => x.nomenclatureessaiid == item.nomenclatureessaiid).FirstOrDefault();
                                        item.coutureel = myFiche.qte > 0 ? item.cout / myFiche.qte : item.cout;
                                        db.nomenclatureessaidets.Attach(item);
                                        db.Entry(item).State = EntityState.Modified;
                                    }
                                    var existechantillon = db.echantillons.Where(x => x.echantillonid == MyEchantillonid).FirstOrDefault();
                                    if (existechantillon != null)
                                    {
                                        existechantillon.prixht = Mycoutureel;
                                        db.echantillons.Attach(existechantillon);
                                        db.Entry(existechantillon).State = EntityState.Modified;
                                    }
                                    db.SaveChanges();

                                }
                            }
                            db.Database.CommitTransaction();

                        }   catch (Exception)
                        {

                            db.Database.RollbackTransaction();
                        }
                        


                    }
                }
                // After either branch, the lines are reloaded and MyCurrentItem is cleared, which
                // resets the editor for a new line through getinforow.
                remplir_det();
                MyCurrentItem = null;
                RaisePropertyChanged("MyCurrentItem");
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message, "",MessageBoxButton.OK, MessageBoxImage.Error);
                
            }
          
        }

        /// <summary>
        /// Only hides the editor panel; the values entered stay in the properties.
        /// </summary>
        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                gradd.Visibility = Visibility.Collapsed;
                
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Opens the envoi window for the current record, and Envoi_Closed refreshes the header
        /// when it closes.
        /// </summary>
        private void btenvoi_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var win = new envoiformuleessaiView(Entity);
                win.Closed += Envoi_Closed;
                
                mydbinit.Showwindow(win);
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Refreshes Entity and the header fields only when the window closed with DialogResult
        /// true and exposes a MyEssai. The lines are not reloaded here.
        /// </summary>
        private void Envoi_Closed(object sender, EventArgs e)
        {
            try
            {
                var win = sender as envoiformuleessaiView;
                if (win.DialogResult == true)
                {
                    if (win.MyEssai != null)
                    {
                        refrechentity();
                        getinfo();
                    }
                }
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Opens the clone window for the current record; on close, Clonne_Closed reloads the
        /// header and the lines.
        /// </summary>
        private void btcloner_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                if (Entity == null) { return; }
                var win = new essaicloneView(Entity);
                win.Closed += Clonne_Closed;

                mydbinit.Showwindow(win);
            }
            catch (Exception )
            {

            }
        }

        /// <summary>
        /// Replaces Entity with a fresh no-tracking query by its id through
        /// GetnomenclatureessaiInfo. If the record no longer exists, FirstOrDefault leaves Entity
        /// null.
        /// </summary>
        void refrechentity()
        {
            try
            {
                if(Entity != null) {
                    Entity= nomenclatureessai.GetnomenclatureessaiInfo(mycontext.nomenclatureessais.AsNoTracking().Where(x => x.nomenclatureessaiid== Entity.nomenclatureessaiid)).FirstOrDefault();
                    RaisePropertyChanged("Entity");
                }
            }
            catch (Exception)
            {
                
            }
        }
        /// <summary>
        /// Reloads the header and the lines whenever a clone window closes, whatever its result.
        /// refrechentity runs first, so getinfo and remplir_det read the refreshed Entity.
        /// </summary>
        private void Clonne_Closed(object sender, EventArgs e)
        {
            try
            {
                refrechentity();
                
                getinfo();
                remplir_det();
               
              
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Same flow as btcloner_Click, using formuleessaicloneView.
        /// </summary>
        private void btcloner2_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                if (Entity == null) { return; }
                var win = new formuleessaicloneView(Entity);
                win.Closed += Clonne_Closed;

                mydbinit.Showwindow(win);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Opens barcodeessaiView with Show rather than through mydbinit.Showwindow.
        /// </summary>
        private void btprint0_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var win = new barcodeessaiView(Entity);
                win.Show();
            }
            catch (Exception)
            {
                
            }
        }

        private void gridlot_CustomSummary(object sender, DevExpress.Data.CustomSummaryEventArgs e)
        {

        }

        /// <summary>
        /// Hosts employeeView in a new window, so closing it can reload the employee list.
        /// </summary>
        private void btnewemplyee_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Entity == null) { return; }
                var win = new employeeView();

                Window wpp = new Window();
                
                wpp.Content = win;
                wpp.Title = "Employees";
                wpp.Closed += Wpp_Closed;

                mydbinit.Showwindow(wpp);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Reloads the non-blocked employees through the setter so the bound pickers refresh.
        /// Unlike the other handlers, this one rethrows its exception.
        /// </summary>
        private void Wpp_Closed(object sender, EventArgs e)
        {
            try
            {
                LookUpemployees = mycontext.employees.AsNoTracking().Where(x => x.bloque == false).ToList();

            }
            catch (Exception)
            {

                throw;
            }

        }
    }
}
