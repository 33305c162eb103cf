/*
 * Builds the application's side-menu model and opens screens as dock tabs. A fixed catalogue of 19
 * menu groups and their links is built in code, merged with the backgrlinks and backlinks tables
 * of departmentContext, and written to those tables when they are empty or lack links. Per-user
 * rows in userbackgrlinks and userbacklinks decide what stays enabled. The constructor runs
 * CreateModules and then splits Myinitlink into one Filtered_ list per group id for the view to
 * bind. The navigation methods turn a link's libelle into a view type by reflection and either
 * open a modal dialog or add a TabItem to TabItems, activating the matching layout item through
 * the DockLayoutManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Docking;
using Galvalia.Model;
using Galvalia.Views;
using LorraFen.Views;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.ViewModels
{

    /// <summary>
    /// View model behind the main menu and the tab area. Each instance keeps its own menu catalogue
    /// and its own database context, and it holds the DocumentGroup and DockLayoutManager handed to
    /// its constructor for the lifetime of the object.
    /// </summary>
    public class DevAVDbViewModel : ViewModelBase
    {
        private const string MyWorldGroup = "My World";
        private const string OperationsGroup = "Operations";
        private const string TablesGroup = "Tables";
        private const string ViewsGroup = "Views";

        /// <summary>
        /// The libelle values given to the groups built by initgroupelink. Several groups
        /// (promotions, web, chiffrage, developpement, stockbobine) use string literals instead of
        /// a constant, so a search on these constants alone misses them.
        /// </summary>
        private const string TablesGroup_nav = "navigation";
        private const string TablesGroup_fich = "fichier";
        private const string TablesGroup_vente = "vente";
        private const string TablesGroup_achat = "achat";
        private const string TablesGroup_import = "import";
        private const string TablesGroup_production = "production";
        private const string TablesGroup_finance = "finance";
        private const string TablesGroup_banque = "banque";
        private const string TablesGroup_journal = "journal";
        private const string TablesGroup_stock = "stock";
        private const string TablesGroup_statistique = "statistique";
        private const string TablesGroup_init = "initialisation";
        private const string TablesGroup_gen = "general";
        private const string TablesGroup_class = "classification";
        private const string TablesGroup_style = "style";
        private const string TablesGroup_aide = "aide";

        /// <summary>
        /// Menu groups built in code by initgroupelink. The isactif flags are later rewritten by
        /// CreateModules from the stored rows and the user's rights, so after construction they
        /// hold the final visibility and not only the feature flags.
        /// </summary>
        private ObservableCollection<backgrlink> _Myinitgroupe = new ObservableCollection<backgrlink>();
        /// <summary>
        /// Flat list of every link across all groups, with the extra links that createlink appends.
        /// The constructor's Filtered_ lists, mydbinit.MesClasses and MyNavigatecollection all read
        /// from it, and a libelle may occur more than once.
        /// </summary>
        private List<backlink> _Myinitlink = new List<backlink>();
        private ObservableCollection<TabItem> tabItems;
        /// <summary>
        /// Per-user group rows read from userbackgrlinks for the logged-in user. Only the user
        /// branch of CreateModules fills it, so for root or when no user is set it stays empty.
        /// </summary>
        private ObservableCollection<userbackgrlink> mygroupe = new ObservableCollection<userbackgrlink>();
        /// <summary>
        /// Document group that shows the open tabs. The code casts it to LayoutGroup and searches
        /// its Items for an entry whose Tag string equals a tab ID, so each tab ID must also be the
        /// Tag of its layout item for activation to work.
        /// </summary>
        public DocumentGroup MyTabItem;
        /// <summary>
        /// Dock manager whose DockController activates the layout item found in MyTabItem. It is
        /// only assigned in the constructor.
        /// </summary>
        private DockLayoutManager Mydoc;
        private ContentControl myfram;
        /// <summary>
        /// Backing field for mycontext. It is created on first use and then reused for every later
        /// query made through mycontext.
        /// </summary>
        private departmentContext _context;
        public virtual IList Filtered_import { get; set; }
        /// <summary>
        /// Each Filtered_ list holds the links of one group id, taken from Myinitlink once in the
        /// constructor. Later changes to Myinitlink do not reach these lists unless they are
        /// rebuilt.
        /// </summary>
        public virtual IList Filtered_nav { get; set; }
        public virtual IList Filtered_gen { get; set; }
        public virtual IList Filtered_init { get; set; }
        public virtual IList Filtered_class { get; set; }
        public virtual IList Filtered_fichier { get; set; }
        public virtual IList Filtered_vente { get; set; }
        public virtual IList Filtered_achat { get; set; }
        public virtual IList Filtered_promo { get; set; }
        public virtual IList Filtered_finance { get; set; }
        public virtual IList Filtered_banque { get; set; }
        public virtual IList Filtered_journal { get; set; }
        public virtual IList Filtered_production { get; set; }
        public virtual IList Filtered_chiffrage { get; set; }
        public virtual IList Filtered_stock { get; set; }
        public virtual IList Filtered_stat { get; set; }
        public virtual IList Filtered_update { get; set; }
        public virtual IList Filtered_style { get; set; }
        public virtual IList Filtered_aide { get; set; }
        public virtual IList Filtered_web { get; set; }
        public virtual IList Filtered_dev { get; set; }
        public virtual IList Filtered_stockbobine { get; set; }
        public virtual IList BarList { get; set; }
        public virtual IList FilteredMyModules { get; set; }
        public virtual System.Windows.Media.Color PanelCaptionForegroundColor { get; set; }

        /// <summary>
        /// Open tabs. Every tab is found by its ID, which the navigation methods set to the link's
        /// libelle, and the setter raises a change notification so a new collection reaches the
        /// bindings.
        /// </summary>
        public ObservableCollection<TabItem> TabItems
        {
            get => tabItems;
            set
            {
                tabItems = value;
                RaisePropertyChanged("TabItems");
            }
        }

        public ObservableCollection<backgrlink> Myinitgroupe
        {
            get => _Myinitgroupe;
            set
            {
                _Myinitgroupe = value;
                RaisePropertyChanged("Myinitgroupe");
            }
        }

        public List<backlink> Myinitlink
        {
            get => _Myinitlink;
            set
            {
                _Myinitlink = value;
                RaisePropertyChanged("Myinitlink");
            }
        }

        public ObservableCollection<userbackgrlink> Mygroupe
        {
            get => mygroupe;
            set
            {
                mygroupe = value;
                RaisePropertyChanged("Mygroupe");
            }
        }

        /// <summary>
        /// Static handle to the most recently constructed instance. Each new DevAVDbViewModel
        /// replaces it, so code that reads it after a second construction gets the newer menu.
        /// </summary>
        public static DevAVDbViewModel DefaultMenu { get; private set; }

        /// <summary>
        /// The order matters: CreateModules must finish before the Filtered_ lists and MesClasses
        /// are built, because they read the final isactif flags and the extra links in Myinitlink.
        /// Any exception in the setup is caught here and shown in a message box, so construction
        /// never fails but may leave some lists unset.
        /// </summary>
        public DevAVDbViewModel(DocumentGroup mytab = null, DockLayoutManager mydoc = null)
        {
            try
            {
                IsTablet = true;
                MyTabItem = mytab;
                Mydoc = mydoc;
                // Assigned before CreateModules, so code reached during module creation can
                // already find this instance through DefaultMenu.
                DefaultMenu = this;
                CreateModules();
                // Group ids follow the order in which initgroupelink creates the groups:
                // navigation 1, fichiers 2, vente 3, import 4, achat 5, production 6, finance 7,
                // promotions 8, banques 9, journal 10, stock 11, statistiques 12, initialisation
                // 13, general 14, classification 15, web 16, chiffrage 17, developpement 18, stock
                // bobines 19.
                Filtered_nav = Myinitlink.Where(x => x.backgrlinkid == 1).ToList();
                Filtered_gen = Myinitlink.Where(x => x.backgrlinkid == 14).ToList();
                Filtered_init = Myinitlink.Where(x => x.backgrlinkid == 13).ToList();
                Filtered_class = Myinitlink.Where(x => x.backgrlinkid == 15).ToList();
                Filtered_fichier = Myinitlink.Where(x => x.backgrlinkid == 2).ToList();
                Filtered_vente = Myinitlink.Where(x => x.backgrlinkid == 3).ToList();
                Filtered_achat = Myinitlink.Where(x => x.backgrlinkid == 5).ToList();
                Filtered_finance = Myinitlink.Where(x => x.backgrlinkid == 7).ToList();
                Filtered_promo = Myinitlink.Where(x => x.backgrlinkid == 8).ToList();
                Filtered_banque = Myinitlink.Where(x => x.backgrlinkid == 9).ToList();
                Filtered_production = Myinitlink.Where(x => x.backgrlinkid == 6).ToList();
                Filtered_journal = Myinitlink.Where(x => x.backgrlinkid == 10).ToList();
                Filtered_stock = Myinitlink.Where(x => x.backgrlinkid == 11).ToList();
                Filtered_stat = Myinitlink.Where(x => x.backgrlinkid == 12).ToList();
                // No link built in this class carries group id 0, so Filtered_style and
                // Filtered_aide come out as empty lists.
                Filtered_style = Myinitlink.Where(x => x.backgrlinkid == 0).ToList();
                Filtered_aide = Myinitlink.Where(x => x.backgrlinkid == 0).ToList();
                Filtered_import = Myinitlink.Where(x => x.backgrlinkid == 4).ToList();
                Filtered_web = Myinitlink.Where(x => x.backgrlinkid == 16).ToList();
                Filtered_chiffrage = Myinitlink.Where(x => x.backgrlinkid == 17).ToList();
                Filtered_dev = Myinitlink.Where(x => x.backgrlinkid == 18).ToList();
                Filtered_stockbobine = Myinitlink.Where(x => x.backgrlinkid == 19).ToList();


                PanelCaptionForegroundColor = System.Windows.Media.Colors.Black;

                #region "New Module Navigate"
                // The filter compares each link's libelle, which holds a view name, with the group
                // names "aide" and "Operations". Every link whose libelle differs from both goes
                // into MesClasses.
                mydbinit.MesClasses = Myinitlink.Where(x => x.libelle != TablesGroup_aide && x.libelle != OperationsGroup).ToList();
                #endregion
                // Assigned to the field, not through the property, so no change notification is
                // raised for the first empty tab collection.
                tabItems = new ObservableCollection<TabItem>();


            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
          
        }


        /// <summary>
        /// A context made lazily on first read and kept for the life of this view model. The
        /// methods that write data open their own departmentContext inside a using block, and use
        /// this one only for reads with AsNoTracking.
        /// </summary>
        protected departmentContext mycontext
        {
            get => _context ?? (_context = new departmentContext());
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }



        /// <summary>
        /// Builds the default catalogue in memory. ii is the group id and its order, and k is one
        /// running counter shared by all links, so link ids and ordre values are unique across the
        /// whole catalogue. Both collections are replaced at the start, so a second call discards
        /// earlier contents. Any exception is swallowed, which leaves the lists built up to that
        /// point.
        /// </summary>
        private void initgroupelink()
        {
            try
            {
                Myinitgroupe = new ObservableCollection<backgrlink>();
                Myinitlink = new List<backlink>();
                #region "Module Group"

                // The navigation group gets id 1. Each following group adds 1 to ii, so a group's
                // id and its ordre are always equal.
                var ii = 1;
                var mylink = new backgrlink { backgrlinkid = ii, libelle = TablesGroup_nav, caption = "Navigation", niveauid = 0, ordre = ii, isactif = true };

                #region "Module Link"

                // Navigation links take ids 1 to 14. Since ordre is set to the same k, sorting by
                // ordre gives the order in which the links are added here.
                var k = 1;
                var lseldes = new ObservableCollection<backlink>();
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "accueilview", caption = "Accueil", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "produitCollectionView", caption = "Produits", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "cdevisCollectionView", caption = "Devis", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "ccommandeCollectionView", caption = "Commande Client", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "cblCollectionView", caption = "Bons de livraison", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "cticketCollectionView", caption = "Tickets", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "cfactureCollectionView", caption = "Factures Vente", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "cavoirCollectionView", caption = "Avoirs Vente", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "fdevisCollectionView", caption = "Demande Prix", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "fcommandeCollectionView", caption = "Commande Achat", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "fblCollectionView", caption = "Bons de reception", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "ffactureCollectionView", caption = "Factures Achat", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                // Worked case: with Istaillecouleur true, the plain Stock link here is off, while
                // stockctView and stocktcCollectionView in the stock group are switched on by the
                // same flag. With ismultisite true it is also off.
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "stockCollectionView", caption = "Stock",niveauid = 0, ordre = k,isactif = !mydbinit.Istaillecouleur && !mydbinit.ismultisite });
                k = k + 1;
               
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "barcodeprintView", caption = "Code à barre", niveauid = 0, ordre = k, isactif = !mydbinit.Istaillecouleur });
                k = k + 1;
                // The same collection is stored on the group and copied into the flat Myinitlink
                // list. The group keeps its own list, and the flat list is the one the rest of the
                // class filters.
                mylink.lsbacklink = lseldes;

                Myinitlink.AddRange(lseldes);
                Myinitgroupe.Add(mylink);
                #endregion
                #endregion

                #region "Module Group"

                ii = ii + 1;
                // Group 2, "Fichiers". Its links continue the shared counter at 15 and run to 19,
                // so produitCollectionView appears again under a new id.
                mylink = new backgrlink { backgrlinkid = ii, libelle = TablesGroup_fich, caption = "Fichiers", niveauid = 0, ordre = ii, isactif = true };

                #region "Module Link"

                lseldes = new ObservableCollection<backlink>();

                // produitCollectionView now exists with id 2 in navigation and id 15 here, and
                // later with id 41 in production. Lookups by libelle with FirstOrDefault always
                // land on id 2.
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "produitCollectionView", caption = "Produits", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "clientCollectionView", caption = "Clients", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "fournisseurCollectionView", caption = "Fournisseurs", niveauid = 0, ordre = k, isactif = true });
               
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "reclamationcltCollectionView", caption = "Réclamations Clients", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "importxlsView", caption = "Import XLS", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;


                mylink.lsbacklink = lseldes;

                Myinitlink.AddRange(lseldes);
                Myinitgroupe.Add(mylink);
                #endregion
                #endregion

                #region "Module Group"

                ii = ii + 1;
                // Group 3, "Vente". Its first link takes id 20.
                mylink = new backgrlink { backgrlinkid = ii, libelle = TablesGroup_vente, caption = "Vente", niveauid = 0, ordre = ii, isactif = true  };

                #region "Module Link"

                lseldes = new ObservableCollection<backlink>();
               
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "cblplanning", caption = "Planning Vente", niveauid = 0, ordre = k, isactif = false });
                k = k + 1;
                // The counter is raised twice here, so id 21 is never given out.
                // cdevisCollectionView takes id 22, and the group's links end at
                // cavoirCollectionView with id 29.
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "cdevisCollectionView", caption = "Devis", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                // Enabled only when mydbinit.typecommande2id is above zero. With 0 or a negative
                // value the "Commande PF" entry starts off.
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "ccommande2CollectionView", caption = "Commande PF", niveauid = 0, ordre = k, isactif = mydbinit.typecommande2id > 0 });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "ccommandeCollectionView", caption = "Bons de commande", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "cblCollectionView", caption = "Bons de livraison", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "cticketCollectionView", caption = "Tickets de vente", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "cfactureCollectionView", caption = "Factures Vente", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "cbrCollectionView", caption = "Bons de retour", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "cavoirCollectionView", caption = "Avoirs", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;

                mylink.lsbacklink = lseldes;

                Myinitlink.AddRange(lseldes);
                Myinitgroupe.Add(mylink);
                #endregion
                #endregion

                #region "Module Group"

                ii = ii + 1;
                // Group 4, "Import". The group itself is active only when mydbinit.isdbcompta is
                // true, while its five links (ids 30 to 34) are all created active. In
                // CreateModules a link stays visible only if its group is too, unless a per-user
                // row overrides it.
                mylink = new backgrlink { backgrlinkid = ii, libelle = TablesGroup_import, caption = "Import", niveauid = 0, ordre = ii, isactif = mydbinit.isdbcompta };

                #region "Module Link"

                lseldes = new ObservableCollection<backlink>();

                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "importcfactureView", caption = "Import Factures Vente", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "importfactureView", caption = "Import Bls Vente", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "importticketView", caption = "Import Tickets Vente", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "importachatView", caption = "Import BL Achats", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "importffactureView", caption = "Import Factures Achats", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;

                mylink.lsbacklink = lseldes;

                Myinitlink.AddRange(lseldes);
                Myinitgroupe.Add(mylink);
                #endregion
                #endregion

                #region "Module Group"

                ii = ii + 1;
                // Group 5, "Achat", with links 35 to 40 that are all created active.
                mylink = new backgrlink { backgrlinkid = ii, libelle = TablesGroup_achat, caption = "Achat", niveauid = 0, ordre = ii, isactif = true };

                #region "Module Link"

                lseldes = new ObservableCollection<backlink>();

                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "fdevisCollectionView", caption = "Demande de prix", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "fcommandeCollectionView", caption = "Bons de commande", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "fblCollectionView", caption = "Bons de reception", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "ffactureCollectionView", caption = "Factures Achat", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "fbrCollectionView", caption = "Retours Achat", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "favoirCollectionView", caption = "Avoirs Achat", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                mylink.lsbacklink = lseldes;

                Myinitlink.AddRange(lseldes);
                Myinitgroupe.Add(mylink);
                #endregion
                #endregion

                #region "Module Group"
                ii = ii + 1;
                // Group 6, "Production", active only with mydbinit.isproduction. Its twelve links
                // take ids 41 to 52.
                mylink = new backgrlink { backgrlinkid = ii, libelle = TablesGroup_production, caption = "Production", niveauid = 0, ordre = ii, isactif = mydbinit.isproduction };

                #region "Module Link"

                lseldes = new ObservableCollection<backlink>();

                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "produitCollectionView", caption = "Produits", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "produitmpCollectionView", caption = "Matières Premières", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "nomenclatureCollectionView", caption = "Formules PF", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "nomenclaturesfCollectionView", caption = "Formules SF", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                // The caption is built from mydbinit.libellefichesuiveuse at build time, with "
                // PF" here and " SF" on the next entry. A change to that setting shows only after
                // the catalogue is rebuilt.
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "fichesuiveuseCollectionView", caption = mydbinit.libellefichesuiveuse + " PF", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "fichesuiveusesfCollectionView", caption = mydbinit.libellefichesuiveuse+" SF", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "nomenclatureessaiCollectionView", caption = "Formules Essais", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "fichesuiveuseversionCollectionView", caption = "FicheSuiveuse Essais", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "echantillonCollectionView", caption = "Echantillons", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "suiviecmdprodView", caption = "Suivie Production", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "planningprodCollectionView", caption = "Planning journalier", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "configfichesuiveuseView", caption = "Paramétres Ordre de fabrication", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;

                mylink.lsbacklink = lseldes;
                Myinitlink.AddRange(lseldes);
                Myinitgroupe.Add(mylink);
                #endregion
                #endregion

                #region "Module Group"

                ii = ii + 1;
                // Group 7, "Finance", with thirteen links, ids 53 to 65.
                mylink = new backgrlink { backgrlinkid = ii, libelle = TablesGroup_finance, caption = "Finance", niveauid = 0, ordre = ii, isactif = true };

                #region "Module Link"

                lseldes = new ObservableCollection<backlink>();
               
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "creglementCollectionView", caption = "Reglements Client", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "freglementCollectionView", caption = "Reglement Fournisseur", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "cretenueCollectionView", caption = "Retenues Client", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "fretenueCollectionView", caption = "Retenues Fournisseur", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "depenseCollectionView", caption = "Depenses", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "alimentationCollectionView", caption = "Alimentations", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "releveclientwindowView", caption = "Relevé Clients", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "releveclientmultipleView", caption = "Liste Relevés Clients", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "relevefournisseurwindowView", caption = "Relevé Fournisseurs", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "relevefournisseurmultipleView", caption = "Liste Relevés Fournisseurs", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "echeanceView", caption = "Suivie écheancier", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "balanceView", caption = "Balance", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "chargefixeprevCollectionView", caption = "Charges fixes", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                mylink.lsbacklink = lseldes;

                Myinitlink.AddRange(lseldes);
                Myinitgroupe.Add(mylink);
                #endregion
                #endregion

                #region "Module Group"

                ii = ii + 1;
                // Group 8 uses the literal libelle "soldepromo". It is active when either
                // issoldepromo or ispromotion is set, and each of its two links (ids 66 and 67)
                // follows its own flag. With only ispromotion on, the group shows and only
                // "Promotions" is active.
                mylink = new backgrlink { backgrlinkid = ii, libelle = "soldepromo", caption = "Promotions Solde", niveauid = 0, ordre = ii, isactif = (mydbinit.issoldepromo || mydbinit.ispromotion) };

                #region "Module Link"
                lseldes = new ObservableCollection<backlink>();

                
                // Worked case: issoldepromo false and ispromotion true gives the group true, this
                // link false and the next link true.
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "codesoldepromoCollectionView", caption = "SoldePromos", niveauid = 0, ordre = k, isactif = mydbinit.issoldepromo });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "codepromoCollectionView", caption = "Promotions", niveauid = 0, ordre = k, isactif = mydbinit.ispromotion });
                k = k + 1;

                mylink.lsbacklink = lseldes;
                Myinitlink.AddRange(lseldes);
                Myinitgroupe.Add(mylink);
                #endregion
                #endregion

                #region "Module Group"

                ii = ii + 1;
                // Group 9, "Banques", with links 68 to 73. agencebCollectionView appears here and
                // again in the initialisation group under id 111.
                mylink = new backgrlink { backgrlinkid = ii, libelle = TablesGroup_banque, caption = "Banques", niveauid = 0, ordre = ii, isactif = true };

                #region "Module Link"
                lseldes = new ObservableCollection<backlink>();

                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "mouvementbancaireView", caption = "Mouvements bancaires", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "agencebCollectionView", caption = "Banques", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "carnetchequeCollectionView", caption = "Chéquiers", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "bordereauCollectionView", caption = "Bordereaux", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "cpointageCollectionView", caption = "Pointages Vente", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "fpointageCollectionView", caption = "Pointages Achat", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                mylink.lsbacklink = lseldes;

                Myinitlink.AddRange(lseldes);
                Myinitgroupe.Add(mylink);
                #endregion
                #endregion

                #region "Module Group"

                ii = ii + 1;
                // Group 10, "Journal", with links 74 to 81.
                mylink = new backgrlink { backgrlinkid = ii, libelle = TablesGroup_journal, caption = "Journal", niveauid = 0, ordre = ii, isactif = true };

                #region "Module Link"

                lseldes = new ObservableCollection<backlink>();
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "journalproduitView", caption = "Journal Produit", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                // Only the negative-stock journal (id 75) depends on a flag,
                // mydbinit.isjournalnegatif. The other journal links start active.
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "journalventenegatifView", caption = "Journal Stock Négatif", niveauid = 0, ordre = k, isactif = mydbinit.isjournalnegatif });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "verifstockView", caption = "Journal Stock", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "journaldocumentView", caption = "Journal Document", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "produitcommissionView", caption = "Commission/Produit", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "journalcommissionView", caption = "Journal Commission", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "journalreglementView", caption = "Journal Reglement", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "journaltransactionView", caption = "Journal Transactions", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;

                mylink.lsbacklink = lseldes;

                Myinitlink.AddRange(lseldes);
                Myinitgroupe.Add(mylink);
                #endregion
                #endregion

                #region "Module Group"

                ii = ii + 1;
                // Group 11, "Stock", with thirteen links, ids 82 to 94.
                mylink = new backgrlink { backgrlinkid = ii, libelle = TablesGroup_stock, caption = "Stock", niveauid = 0, ordre = ii, isactif = true };

                #region "Module Link"

                lseldes = new ObservableCollection<backlink>();

                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "stockCollectionView", caption = "Stock general", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "stockbydateView", caption = "Stock/Date", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                // Ids 84 and 85 follow Istaillecouleur, ids 86 to 88 follow isproduction, and id
                // 90 follows ismultisite.
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "stockctView", caption = "Stock Couleur-Taille", niveauid = 0, ordre = k, isactif = mydbinit.Istaillecouleur });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "stocktcCollectionView", caption = "Stock C/T", niveauid = 0, ordre = k, isactif = mydbinit.Istaillecouleur });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "sortieprodView", caption = "Sortie Production", niveauid = 0, ordre = k, isactif = mydbinit.isproduction });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "retourprodView", caption = "Retour Production", niveauid = 0, ordre = k, isactif = mydbinit.isproduction });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "stockcltView", caption = "Stock/CLient", niveauid = 0, ordre = k, isactif = mydbinit.isproduction });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "cbltCollectionView", caption = "BL Transport", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                // The transfers link (id 90) is active only on multi-site setups. complementlink
                // adds further multi-site stock screens under ids 146 and 149 to 151.
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "bontransfertCollectionView", caption = "Transferts", niveauid = 0, ordre = k, isactif = mydbinit.ismultisite });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "reassortView", caption = "Réassort Stock", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "inventaireCollectionView", caption = "Inventaires", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "bonsortieCollectionView", caption = "Bons de Sortie", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "bonentreeCollectionView", caption = "Bons Entrées", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;

                mylink.lsbacklink = lseldes;
                Myinitlink.AddRange(lseldes);
                Myinitgroupe.Add(mylink);
                #endregion
                #endregion

                #region "Module Group"

                ii = ii + 1;
                // Group 12, "Statistiques", with links 95 to 102. complementlink adds more links
                // to this group under ids 138 to 140, 144, 163 and 164.
                mylink = new backgrlink { backgrlinkid = ii, libelle = TablesGroup_statistique, caption = "Statistiques", niveauid = 0, ordre = ii, isactif = true };

                #region "Module Link"

                lseldes = new ObservableCollection<backlink>();

                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "rotationarticleparzoneView", caption = "Rotation Article/Zone", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "venterubriqueView", caption = "Vente Par Rubrique", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "margeproduitView", caption = "Marge Bénéficiaire", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "achatrubriqueView", caption = "Achat Par Rubrique", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "journalproductionView", caption = "Synthése Production", niveauid = 0, ordre = k, isactif = mydbinit.isproduction });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "suiviecheanceView", caption = "Synthése géneral", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "facturesnonregleesView", caption = "Factures non règlées", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "bordereauLivraisonCollectionView", caption = "Bordereaux Livraison", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                mylink.lsbacklink = lseldes;
                Myinitlink.AddRange(lseldes);
                Myinitgroupe.Add(mylink);
                #endregion
                #endregion

                #region "Module Group"

                ii = ii + 1;
                // Group 13, "Initialisation", with fifteen links, ids 103 to 117.
                mylink = new backgrlink { backgrlinkid = ii, libelle = TablesGroup_init, caption = "Initialisation", niveauid = 0, ordre = ii, isactif = true };

                #region "Module Link"

                lseldes = new ObservableCollection<backlink>();

                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "uniteView", caption = "Unites", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "uniteventeView", caption = "Unites Vente", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "centrechargeView", caption = "Centres des charges", niveauid = 0, ordre = k, isactif = mydbinit.isproduction });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "etatcommandeView", caption = "Etats Commande", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                // The tariffs screen (id 107) depends on mydbinit.ismultitarif. The size, colour
                // and range screens (ids 113 to 115) follow Istaillecouleur, and ids 105 and 116
                // follow isproduction.
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "tarifView", caption = "Tarifs", niveauid = 0, ordre = k, isactif = mydbinit.ismultitarif });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "statusreglementView", caption = "Status Reglement", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "modalitereglementView", caption = "Modalité Reglement", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "taxefamilleView", caption = "Taxes familles", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "agencebCollectionView", caption = "Banques", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "vehiculeView", caption = "Véhicules", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "tailleCollectionView", caption = "Tailles", niveauid = 0, ordre = k, isactif = mydbinit.Istaillecouleur });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "couleurCollectionView", caption = "Couleurs", niveauid = 0, ordre = k, isactif = mydbinit.Istaillecouleur });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "gamme1CollectionView", caption = "Gammes", niveauid = 0, ordre = k, isactif = mydbinit.Istaillecouleur });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "phaseproductionCollectionView", caption = "Phase Production", niveauid = 0, ordre = k, isactif = mydbinit.isproduction });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "modecommissionView", caption = "Mode Commission", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;

                mylink.lsbacklink = lseldes;
                Myinitlink.AddRange(lseldes);
                Myinitgroupe.Add(mylink);
                #endregion
                #endregion

                #region "Module Group"

                ii = ii + 1;
                // Group 14, "General", with twelve links, ids 118 to 129. This is the one group
                // whose links use niveauid 1 and 2, and that level decides who can see them.
                mylink = new backgrlink { backgrlinkid = ii, libelle = TablesGroup_gen, caption = "General", niveauid = 0, ordre = ii, isactif = true };

                #region "Module Link"

                lseldes = new ObservableCollection<backlink>();

                // niveauid 2 hides a link from every logged-in user in CreateModules, because user
                // 1 needs a level below 2 and other users a level below 1. It is also left out of
                // the per-user rows, which only cover niveauid below 2. Only the root branch,
                // which activates every id below 1000, shows such links. niveauid 1 links show for
                // user 1 only.
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "backlinkView", caption = "Backoffice links", niveauid = 2, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "userdroitCollectionView", caption = "Users droits", niveauid = 1, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "typedroitCollectionView", caption = "Types droits", niveauid = 2, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "recalculstockView", caption = "Recalcul Stock", niveauid = 2, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "MybackupView", caption = "Sauvegarde", niveauid = 1, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "societeView", caption = "Identification", niveauid = 1, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "employeeView", caption = "Employées", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "siteCollectionView", caption = "Sites", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "userCollectionView", caption = "Utilisateurs", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "defaultConfigView", caption = "Configuration Initiale", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "masterreportCollectionView", caption = "Master Report", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "exportcfactureView", caption = "Export FACTSUSPENSION", niveauid = 2, ordre = k, isactif = true });
                k = k + 1;

                mylink.lsbacklink = lseldes;
                Myinitlink.AddRange(lseldes);
                Myinitgroupe.Add(mylink);
                #endregion
                #endregion

                #region "Module Group"

                ii = ii + 1;
                // Group 15, "Classification", with links 130 to 137. The shared counter leaves
                // here at 138, which is exactly where the fixed ids of complementlink begin.
                mylink = new backgrlink { backgrlinkid = ii, libelle = TablesGroup_class, caption = "Classification", niveauid = 0, ordre = ii, isactif = true };

                #region "Module Link"

                lseldes = new ObservableCollection<backlink>();

                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "groupeView", caption = "Groupes", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "familleView", caption = "Familles", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "categoryView", caption = "Rayons", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "category2View", caption = "Marques", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "category4View", caption = "Saisons", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "familleclientCollectionView", caption = "Familles client", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "famillefournisseurCollectionView", caption = "Familles fournisseur", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                lseldes.Add(new backlink { backlinkid = k, backgrlinkid = ii, libelle = "clientcategorie2CollectionView", caption = "Zone", niveauid = 0, ordre = k, isactif = true });
                k = k + 1;
                mylink.lsbacklink = lseldes;
                Myinitlink.AddRange(lseldes);
                Myinitgroupe.Add(mylink);
                #endregion
                #endregion

                #region "Module Group"

                // Groups 16 to 19 (web, chiffrage, developpement, stock bobines) add no links to
                // Myinitlink here. Their links are created by complementlink with these group ids,
                // and each group's isactif follows its feature flag: modewebid above zero,
                // ischiffrage, isproduction and isstockbybobine.
                ii = ii + 1;
                mylink = new backgrlink { backgrlinkid = ii, libelle = "web", caption = "Web", niveauid = 0, ordre =
                    ii, isactif = mydbinit.modewebid > 0
                };
                mylink.lsbacklink = lseldes;
                Myinitgroupe.Add(mylink);
                #endregion

                #region "Module Group"

                ii = ii + 1;
                mylink = new backgrlink { backgrlinkid = ii, libelle = "chiffrage", caption = "Chiffrage", niveauid = 0, ordre =
                    ii,
                    isactif = mydbinit.ischiffrage
                };
                mylink.lsbacklink = lseldes;
                Myinitgroupe.Add(mylink);
                #endregion

                #region "Module Group"

                ii = ii + 1;
                mylink = new backgrlink { backgrlinkid = ii, libelle = "developpement", caption = "Developpement", niveauid = 0, ordre =
                    ii,
                    isactif = mydbinit.isproduction
                };
                mylink.lsbacklink = lseldes;
                Myinitgroupe.Add(mylink);
                #endregion

                #region "Module Group"
                ii = ii + 1;
                mylink = new backgrlink { backgrlinkid = ii, libelle = "stockbobine", caption = "Stock Bonines", niveauid = 0, ordre = ii, isactif = mydbinit.isstockbybobine };
                mylink.lsbacklink = lseldes;
                Myinitgroupe.Add(mylink);
                #endregion
            }
            catch (Exception vg)
            {
                
            }
        }


        /// <summary>
        /// Adds links with fixed ids from 138 upward that are not yet stored. lsinit is the list of
        /// stored links, and only its backlinkid values are compared, so a stored row with a
        /// matching id is kept unchanged even if its libelle, group or flag differ. Every candidate
        /// also lands in Myinitlink through createlink, whether stored or not. Missing ones are
        /// written in one transaction. Failures are swallowed, so a failed write leaves the
        /// database as it was and the menu still shows the in-memory entries.
        /// </summary>
        private void complementlink(List<backlink> lsinit)
        {
            try 
            {
                // The ids are fixed, not counted, so they stay stable across runs. 141 and 171 are
                // never used, and the caisse entry takes 888. Each call passes the id as ordre as
                // well, so these entries sort after every link built in initgroupelink.
                var k = 138;
                var liensmanquants = new List<backlink>();
                var lien  = createlink(k, 12, "rapportmvtcltsView", "Mouvements Clients", 0, k, true);
                // The lookup is by id alone. For example, if 138 is stored, "Mouvements Clients"
                // is not written again, but it has still been appended to Myinitlink by
                // createlink.
                if (lsinit.Where(x => x.backlinkid == k).FirstOrDefault() == null)
                {
                    liensmanquants.Add(lien);
                }
               

                k = 139;
                lien = createlink(k, 12, "rapportmensuelView", "Rapport Mensuel", 0, k, true);
                if (lsinit.Where(x => x.backlinkid == k).FirstOrDefault() == null)
                {
                    liensmanquants.Add(lien);
                }

                k =140;
                lien = createlink(k, 12, "rapportjournalierView", "Rapport Journalier", 0, k, true);
                if (lsinit.Where(x => x.backlinkid == k).FirstOrDefault() == null)
                {
                    liensmanquants.Add(lien);
                }

                k = 142;
                // Group 11 receives several extra links from here on: ids 142, 145, 146, 149 to
                // 151, 179, 180, 190 and 191, each gated by its own flags.
                lien = createlink(k, 11, "reassortCollectionView", "Réassort Stock T/C", 0, k, mydbinit.Istaillecouleur);
                if (lsinit.Where(x => x.backlinkid == k).FirstOrDefault() == null)
                {
                    liensmanquants.Add(lien);
                }
                

                k = 143;
                lien = createlink(k, 1, "barcodeprintctView", "Code à Barre", 0, k, mydbinit.Istaillecouleur);
                if (lsinit.Where(x => x.backlinkid == k).FirstOrDefault() == null)
                {
                    liensmanquants.Add(lien);
                }

                k = 144;
                lien = createlink(k, 12, "syntheseventeView", "Synthèse Vente", 0, k, mydbinit.Istaillecouleur);
                if (lsinit.Where(x => x.backlinkid == k).FirstOrDefault() == null)
                {
                    liensmanquants.Add(lien);
                }

                k = 145;
                lien = createlink(k, 11, "dispatchingView", "Dispatching", 0, k, mydbinit.Istaillecouleur);
                if (lsinit.Where(x => x.backlinkid == k).FirstOrDefault() == null)
                {
                    liensmanquants.Add(lien);
                }

                k = 146;
                lien = createlink(k, 11, "demandetransfertCollectionView", "Demande Transfert", 0, k, mydbinit.ismultisite);
                if (lsinit.Where(x => x.backlinkid == k).FirstOrDefault() == null)
                {
                    liensmanquants.Add(lien);
                }

                k = 147;
                lien = createlink(k, 2, "bonconventionCollectionView", "Bons de convention", 0, k, mydbinit.Istaillecouleur);
                if (lsinit.Where(x => x.backlinkid == k).FirstOrDefault() == null)
                {
                    liensmanquants.Add(lien);
                }

                k = 148;                         
                lien = createlink(k, 3, "journalcaisseCollectionView", "Journal Caisse", 0, k, mydbinit.Istaillecouleur);
                if (lsinit.Where(x => x.backlinkid == k).FirstOrDefault() == null)
                {
                    liensmanquants.Add(lien);
                }

                k = 149;
                lien = createlink(k, 11, "stockmultisiteView", "Stock Multi-site", 0, k, mydbinit.Istaillecouleur && mydbinit.ismultisite);
                if (lsinit.Where(x => x.backlinkid == k).FirstOrDefault() == null)
                {
                    liensmanquants.Add(lien);
                }

                k = 150;
                lien = createlink(k, 11, "stockgeneralctView", "Stock Géneral", 0, k, mydbinit.Istaillecouleur && mydbinit.ismultisite);
                if (lsinit.Where(x => x.backlinkid == k).FirstOrDefault() == null)
                {
                    liensmanquants.Add(lien);
                }


                k = 151;
                lien = createlink(k, 11, "alimentationstockView", "Alimentation Stock", 0, k, mydbinit.Istaillecouleur && mydbinit.ismultisite);
                if (lsinit.Where(x => x.backlinkid == k).FirstOrDefault() == null)
                {
                    liensmanquants.Add(lien);
                }

                k = 152;
                lien = createlink(k, 16, "produitwebView", "Produits Web", 0, k, mydbinit.Istaillecouleur && mydbinit.ismultisite && (mydbinit.modewebid > 0));
                if (lsinit.Where(x => x.backlinkid == k).FirstOrDefault() == null)
                {
                    liensmanquants.Add(lien);
                }

                k = 153;
                lien = createlink(k, 16, "categorywebView", "Categories Web", 0, k, mydbinit.Istaillecouleur && mydbinit.ismultisite && (mydbinit.modewebid > 0));
                if (lsinit.Where(x => x.backlinkid == k).FirstOrDefault() == null)
                {
                    liensmanquants.Add(lien);
                }

                k = 154;
                // Active only when mydbinit.site1id is above zero. With 0 the "Facturation
                // Journalier" entry is stored inactive.
                lien = createlink(k, 3, "facturationjournalierView", "Facturation Journalier", 0, k, (mydbinit.site1id > 0));
                if (lsinit.Where(x => x.backlinkid == k).FirstOrDefault() == null)
                {
                    liensmanquants.Add(lien);
                }

                k = 155;
                lien = createlink(k, 16, "produitstoupdateView", "Mise à jour Web", 0, k, mydbinit.Istaillecouleur && mydbinit.ismultisite && (mydbinit.modewebid > 0));
                if (lsinit.Where(x => x.backlinkid == k).FirstOrDefault() == null)
                {
                    liensmanquants.Add(lien);
                }


                k = 156;
                lien = createlink(k, 10, "mvtsproduitsView", "Mouvement des Produits", 0, k, mydbinit.Istaillecouleur);
                if (lsinit.Where(x => x.backlinkid == k).FirstOrDefault() == null)
                {
                    liensmanquants.Add(lien);
                }

                k = 157;
                lien = createlink(k, 10, "etatstockView", "Etat de Stock", 0, k, mydbinit.Istaillecouleur);
                if (lsinit.Where(x => x.backlinkid == k).FirstOrDefault() == null)
                {
                    liensmanquants.Add(lien);
                }

                k = 158;
                lien = createlink(k, 2, "exportcomptaView", "Export Comptabilité", 0, k, mydbinit.isbaseexport);
                if (lsinit.Where(x => x.backlinkid == k).FirstOrDefault() == null)
                {
                    liensmanquants.Add(lien);
                }

                k = 159;
                lien = createlink(k, 17, "ficheprodchiffrageCollectionView", "Fiche Production", 0, k, mydbinit.ischiffrage);
                if (lsinit.Where(x => x.backlinkid == k).FirstOrDefault() == null)
                {
                    liensmanquants.Add(lien);
                }

                k = 160;
                lien = createlink(k, 17, "propositionachatView", "Propositions Achat", 0, k, mydbinit.ischiffrage);
                if (lsinit.Where(x => x.backlinkid == k).FirstOrDefault() == null)
                {
                    liensmanquants.Add(lien);
                }

                k = 161;
                lien = createlink(k, 17, "chiffrageCollectionView", "Chiffrages", 0, k, mydbinit.ischiffrage);
                if (lsinit.Where(x => x.backlinkid == k).FirstOrDefault() == null)
                {
                    liensmanquants.Add(lien);
                }

                k = 162;
                lien = createlink(k, 17, "recapmanquechiffrageView", "Liste matières manquants", 0, k, mydbinit.ischiffrage);
                if (lsinit.Where(x => x.backlinkid == k).FirstOrDefault() == null)
                {
                    liensmanquants.Add(lien);
                }

                k = 163;
                lien = createlink(k, 12, "tableaucomparatifView", "Tableaux Comparatifs", 0, k, true);
                if (lsinit.Where(x => x.backlinkid == k).FirstOrDefault() == null)
                {
                    liensmanquants.Add(lien);
                }

                k = 164;
                lien = createlink(k, 12, "analyseurgeneralView", "Analyseur Général", 0, k, true);
                if (lsinit.Where(x => x.backlinkid == k).FirstOrDefault() == null)
                {
                    liensmanquants.Add(lien);
                }

                k = 165;
                lien = createlink(k, 18, "projetdevCollectionView", "Projets Développement", 0, k, true);
                if (lsinit.Where(x => x.backlinkid == k).FirstOrDefault() == null)
                {
                    liensmanquants.Add(lien);
                }

                k = 166;
                lien = createlink(k, 2, "prospectCollectionView", "Prospects", 0, k, true);
                if (lsinit.Where(x => x.backlinkid == k).FirstOrDefault() == null)
                {
                    liensmanquants.Add(lien);
                }

                k = 167;
                lien = createlink(k, 18, "echantillonCollectionView", "Echantillons", 0, k, true);
                if (lsinit.Where(x => x.backlinkid == k).FirstOrDefault() == null)
                {
                    liensmanquants.Add(lien);
                }

                k = 168;
                lien = createlink(k, 18, "prospectCollectionView", "Prospects", 0, k, true);
                if (lsinit.Where(x => x.backlinkid == k).FirstOrDefault() == null)
                {
                    liensmanquants.Add(lien);
                }

                k = 169;
                lien = createlink(k, 13, "typematiereView", "Type matières", 0, k, true);
                if (lsinit.Where(x => x.backlinkid == k).FirstOrDefault() == null)
                {
                    liensmanquants.Add(lien);
                }

                k = 170;
                lien = createlink(k, 13, "emplacementView", "Emplacements", 0, k, true);
                if (lsinit.Where(x => x.backlinkid == k).FirstOrDefault() == null)
                {
                    liensmanquants.Add(lien);
                }

                k = 172;
                lien = createlink(k, 13, "fabriquantView", "Fabriquants", 0, k, true);
                if (lsinit.Where(x => x.backlinkid == k).FirstOrDefault() == null)
                {
                    liensmanquants.Add(lien);
                }

                // The caisse link with id 888 is only a candidate when mydbinit.iscaisse is set.
                // Without it, the link is neither added to Myinitlink nor stored.
                if (mydbinit.iscaisse) 
                {
                    k = 888;
                    lien = createlink(k, 1, "menuView", "Caisse", 0, k, true);
                    if (lsinit.Where(x => x.backlinkid == k).FirstOrDefault() == null)
                    {
                        liensmanquants.Add(lien);
                    }
                }

                k = 173;
                lien = createlink(k, 19, "fblbobineCollectionView", "Bons Reception Bobines", 0, k, mydbinit.isstockbybobine);
                if (lsinit.Where(x => x.backlinkid == k).FirstOrDefault() == null)
                {
                    liensmanquants.Add(lien);
                }

                k = 174;
                lien = createlink(k, 19, "stockbobineView", "Stock/Bobine", 0, k, mydbinit.isstockbybobine);
                if (lsinit.Where(x => x.backlinkid == k).FirstOrDefault() == null)
                {
                    liensmanquants.Add(lien);
                }

                k = 175;
                lien = createlink(k, 19, "btbobineCollectionView", "Transfert Bobines", 0, k, mydbinit.isstockbybobine);
                if (lsinit.Where(x => x.backlinkid == k).FirstOrDefault() == null)
                {
                    liensmanquants.Add(lien);
                }

                k = 176;
                lien = createlink(k, 19, "sortieprodbobineView", "Sortie Bobines", 0, k, mydbinit.isstockbybobine);
                if (lsinit.Where(x => x.backlinkid == k).FirstOrDefault() == null)
                {
                    liensmanquants.Add(lien);
                }

                k = 177;
                lien = createlink(k, 19, "entreeprodbobineView", "Entree Bobines", 0, k, mydbinit.isstockbybobine);
                if (lsinit.Where(x => x.backlinkid == k).FirstOrDefault() == null)
                {
                    liensmanquants.Add(lien);
                }

                k = 178;
                lien = createlink(k, 2, "interventionCollectionView", "Interventions", 0, k, mydbinit.isstockbybobine);
                if (lsinit.Where(x => x.backlinkid == k).FirstOrDefault() == null)
                {
                    liensmanquants.Add(lien);
                }

                k = 179;
                lien = createlink(k, 11, "suiviealimentationstockView", "Suivie Alimentation", 0, k, mydbinit.Istaillecouleur);
                if (lsinit.Where(x => x.backlinkid == k).FirstOrDefault() == null)
                {
                    liensmanquants.Add(lien);
                }

                k = 180;
                lien = createlink(k, 11, "suiviedemandetransfertView", "Suivie Demandes Transferts", 0, k, mydbinit.Istaillecouleur);
                if (lsinit.Where(x => x.backlinkid == k).FirstOrDefault() == null)
                {
                    liensmanquants.Add(lien);
                }

                k = 181;
                lien = createlink(k, 10, "cticketacompteView", "Journal Tickets", 0, k, true);
                if (lsinit.Where(x => x.backlinkid == k).FirstOrDefault() == null)
                {
                    liensmanquants.Add(lien);
                }

                k = 182;
                lien = createlink(k, 15, "category3View", "Modeles", 0, k, true);
                if (lsinit.Where(x => x.backlinkid == k).FirstOrDefault() == null)
                {
                    liensmanquants.Add(lien);
                }

                k = 183;
                lien = createlink(k, 16, "shopifyimageView", "Images/Gallery", 0, k, mydbinit.Istaillecouleur && (mydbinit.modewebid > 0) && (mydbinit.modewebApi > 2));
                if (lsinit.Where(x => x.backlinkid == k).FirstOrDefault() == null)
                {
                    liensmanquants.Add(lien);
                }

                k = 184;
                lien = createlink(k, 2, "tarifcategclientfamsfamView", "Remise/Categorieclient", 0, k, mydbinit.modemultitarif == 3);
                if (lsinit.Where(x => x.backlinkid == k).FirstOrDefault() == null)
                {
                    liensmanquants.Add(lien);
                }

                k = 185;
                lien = createlink(k, 19, "synthesebobineView", "Suivie Bobines", 0, k, mydbinit.isstockbybobine);
                if (lsinit.Where(x => x.backlinkid == k).FirstOrDefault() == null)
                {
                    liensmanquants.Add(lien);
                }

                k = 186;
                lien = createlink(k, 14, "siteView", "Sites", 0, k, mydbinit.ismultisite);
                if (lsinit.Where(x => x.backlinkid == k).FirstOrDefault() == null)
                {
                    liensmanquants.Add(lien);
                }

                k = 187;
                // Ids 187 and 189 are created with isactif false, so they are stored switched off
                // whatever the settings.
                lien = createlink(k, 2, "tacheCollectionView", "Gestion des taches", 0, k, false);
                if (lsinit.Where(x => x.backlinkid == k).FirstOrDefault() == null)
                {
                    liensmanquants.Add(lien);
                }

                k = 188;
                lien = createlink(k, 17, "configchiffrageView", "Config chiffrage", 0, k, mydbinit.modechiffrage == 1);
                if (lsinit.Where(x => x.backlinkid == k).FirstOrDefault() == null)
                {
                    liensmanquants.Add(lien);
                }

                k = 189;
                lien = createlink(k, 2, "clientsmsView", "Envoi SMS", 0, k, false);
                if (lsinit.Where(x => x.backlinkid == k).FirstOrDefault() == null)
                {
                    liensmanquants.Add(lien);
                }

                k = 190;
                lien = createlink(k, 11, "ecartinventairerecapView", "Comparatif Ecart", 0, k, mydbinit.Istaillecouleur && mydbinit.ismultisite);
                if (lsinit.Where(x => x.backlinkid == k).FirstOrDefault() == null)
                {
                    liensmanquants.Add(lien);
                }


                k = 191;
                lien = createlink(k, 11, "bontransformationCollectionView", "Transformations", 0, k, (mydbinit.modetransformation > 0));
                if (lsinit.Where(x => x.backlinkid == k).FirstOrDefault() == null)
                {
                    liensmanquants.Add(lien);
                }

                if (liensmanquants != null)
                {
                    if (liensmanquants.Any())
                    {
                        // Uses its own context rather than mycontext, so the transaction, the
                        // inserts and the rollback stay within this block.
                        using (var ctx = new departmentContext())
                        {
                            try
                            {
                                ctx.Database.BeginTransaction();
                                // Groups 16 to 19 are inserted first, each only if absent, so
                                // every group id used by the new links has a stored group row.
                                // Their isactif takes the feature flag at the moment of insertion
                                // and is not updated by later runs.
                                var cm = ctx.backgrlinks.Where(x=>x.backgrlinkid==16).FirstOrDefault();
                                if(cm==null)
                                {
                                    var goup = new backgrlink { backgrlinkid = 16, libelle = "web", caption = "Web", niveauid = 0, ordre = 16, isactif = mydbinit.modewebid > 0 };
                                    ctx.backgrlinks.Add(goup);
                                    ctx.SaveChanges();
                                }

                                var cm1 = ctx.backgrlinks.Where(x => x.backgrlinkid == 17).FirstOrDefault();
                                if (cm1 == null)
                                {
                                    var goup = new backgrlink { backgrlinkid = 17, libelle = "chiffrage", caption = "Chiffrage", niveauid = 0, ordre = 17, isactif = mydbinit.ischiffrage };
                                    ctx.backgrlinks.Add(goup);
                                    ctx.SaveChanges();
                                }

                                var cm2 = ctx.backgrlinks.Where(x => x.backgrlinkid == 18).FirstOrDefault();
                                if (cm2 == null)
                                {
                                    var goup = new backgrlink { backgrlinkid = 18, libelle = "developpement", caption = "Développement", niveauid = 0, ordre = 18, isactif = mydbinit.isproduction };
                                    ctx.backgrlinks.Add(goup);
                                    ctx.SaveChanges();
                                }
                                var cm3 = ctx.backgrlinks.Where(x => x.backgrlinkid == 19).FirstOrDefault();
                                if (cm3 == null)
                                {
                                    var goup = new backgrlink { backgrlinkid = 19, libelle = "stockbobine", caption = "Stock Bobines", niveauid = 0, ordre = 19, isactif = mydbinit.isstockbybobine };
                                    ctx.backgrlinks.Add(goup);
                                    ctx.SaveChanges();
                                }
                                // The same backlink instances that createlink put into Myinitlink
                                // are handed to the context here. Every SaveChanges in this block
                                // runs inside the transaction, so a failure in any step rolls back
                                // the groups and the links together.
                                ctx.backlinks.AddRange(liensmanquants);
                                ctx.SaveChanges();

                                ctx.Database.CommitTransaction();
                            }
                            catch (Exception ex)
                            {
                                // The exception is not reported. After the rollback, CreateModules
                                // goes on with whatever is stored.
                                ctx.Database.RollbackTransaction();
                            }
                        }
                    }
                }
               
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Builds one link and appends it to Myinitlink before returning it. Myinitlink therefore
        /// grows even when the caller does not store the link. It returns null only if building or
        /// appending throws.
        /// </summary>
        private backlink createlink(int id, int grid, string libelle, string caption, int niveau, int ordre, bool isactif)
        {
            try
            {
                backlink lk = new backlink { backlinkid = id, backgrlinkid = grid, libelle = libelle, caption = caption, niveauid = niveau, ordre = ordre, isactif = isactif };

                Myinitlink.Add(lk);

                return lk;
            }
            catch (Exception ae) { }

            return null;
        }


        #region CreateModules
        /// <summary>
        /// Runs the menu setup in a fixed order. First the in-memory catalogue is built. The tables
        /// are seeded if they are empty, and missing extra links are added. Then the stored state
        /// is read back and the visibility rules are applied to Myinitgroupe and Myinitlink, either
        /// for root or for the logged-in user. Errors that reach the outer catch are shown in a
        /// message box.
        /// </summary>
        protected void CreateModules()
        {
            try
            {
                // Must run first, since the seeding step and the visibility loops both read
                // Myinitgroupe and Myinitlink.
                initgroupelink();
                // Read without tracking, so these objects are detached copies. They are only read
                // for decisions and are never saved through mycontext.
                var listegroupes = mycontext.backgrlinks.AsNoTracking().ToList();
                var dlk = mycontext.backlinks.AsNoTracking().ToList();
                
                #region "old init config"
                // Seeding happens only when no group is stored at all. A table with some groups
                // but missing ones is not filled from the in-memory catalogue, apart from what
                // complementlink adds.
                if (listegroupes == null || !listegroupes.Any())
                {
                    try
                    {
                        using (var ctx = new departmentContext())
                        {
                            try
                            {
                                ctx.Database.BeginTransaction();
                                var ll = ctx.backgrlinks.ToList();
                                // The table is checked again inside the transaction on the new
                                // context, so rows stored between the first read and this point
                                // are not seeded twice.
                                if (ll == null || !ll.Any())
                                {
                                    #region "lien group"
                                    ctx.backgrlinks.AddRange(Myinitgroupe);
                                    ctx.backlinks.AddRange(Myinitlink);
                                    ctx.SaveChanges();
                                    // The stored rights of user 1 with isgroupe true are matched
                                    // to groups by libelle. A right can only switch a flag off:
                                    // isvisible false makes isactif false, and isvisible true
                                    // leaves the code-built flag as it was.
                                    var useradmin = ctx.userlinks.Where(x => x.userid == 1 && x.isgroupe == true).ToList();

                                    bool visibleinfo = false;

                                    var ok = ctx.backgrlinks.Where(x => x.niveauid < 2);

                                    foreach (var dd in ok)
                                    {
                                        var droitadmin = useradmin.FirstOrDefault(x => x.libelle == dd.libelle);

                                        if (droitadmin != null)
                                        {
                                            // Worked case: a group built active whose matching
                                            // right has isvisible false is saved with isactif
                                            // false. A group built inactive stays inactive
                                            // whatever the right says.
                                            visibleinfo = droitadmin.isvisible && dd.isactif;
                                            dd.isactif = visibleinfo;
                                            ctx.backgrlinks.Attach(dd);
                                            ctx.Entry(dd).State = EntityState.Modified;
                                        }
                                    }

                                    ctx.SaveChanges();
                                    // The same rule is applied to links with niveauid below 2,
                                    // using the rights of user 1 whose isgroupe is false. Level-2
                                    // links keep their built flag.
                                    var link = ctx.backlinks.Where(x => x.niveauid < 2);
                                    var useradmin1 = ctx.userlinks.Where(x => x.userid == 1 && x.isgroupe == false).ToList();

                                    foreach (var dd in link)
                                    {
                                        var droitadmin = useradmin1.FirstOrDefault(x => x.libelle == dd.libelle);

                                        if (droitadmin != null)
                                        {
                                            visibleinfo = droitadmin.isvisible && dd.isactif;
                                            dd.isactif = visibleinfo;
                                            ctx.backlinks.Attach(dd);
                                            ctx.Entry(dd).State = EntityState.Modified;
                                        }
                                    }

                                    ctx.SaveChanges();
                                    #endregion
                                }

                                ctx.Database.CommitTransaction();
                                // After the commit, both lists are reloaded from the seeding
                                // context, so complementlink compares against what was just
                                // written.
                                listegroupes = ctx.backgrlinks.ToList();
                                dlk = ctx.backlinks.ToList();
                            }
                            catch (Exception ex)
                            {
                                ctx.Database.RollbackTransaction();
                            }
                        }
                    }
                    catch (Exception ex) { }
                }
                #endregion
                // Runs on every call, not only after seeding, so new extra ids are stored once the
                // catalogue above knows them.
                complementlink(dlk);
                // Reloaded after complementlink, so the visibility rules below see the links it
                // just stored.
                listegroupes = mycontext.backgrlinks.AsNoTracking().ToList();
                var listlink = mycontext.backlinks.AsNoTracking().ToList();

                // Root skips the per-user rules. In the root branch below, every group and link
                // with an id under 1000 is switched on, including the caisse entry 888.
                if (!mydbinit.isroot)
                {
                    // If nothing is stored, for example after a failed seeding, the in-memory
                    // catalogue stands in for the stored lists, and the flags built from mydbinit
                    // decide alone.
                    if (listegroupes == null || !listegroupes.Any())
                    {
                        listegroupes = Myinitgroupe.ToList();
                    }
                    if (listlink == null || !listlink.Any())
                    {
                        listlink = Myinitlink.ToList();
                    }

                  

                    // Without a current user or with userid 0 or less, no visibility rules run.
                    // Myinitgroupe and Myinitlink keep their built flags and Mygroupe stays empty.
                    if (mydbinit.CurrentUser != null && mydbinit.userid>0)
                    {
                        #region "USER MENUES"

                   
                        try
                        {
                            var groupesutilisateur = mycontext.userbackgrlinks.AsNoTracking().Where(x => x.userid == mydbinit.userid);
                            // Per-user rows are created only when the user has no group rows yet.
                            // A user who already has rows does not receive rows for groups or
                            // links added later.
                            if(groupesutilisateur==null || !groupesutilisateur.Any())
                            {
                                var droitsgroupes = mycontext.userlinks.AsNoTracking().Where(x => x.userid == mydbinit.userid && x.isgroupe == true);
                                using (var ctx = new departmentContext())
                                {
                                    try
                                    {
                                        ctx.Database.BeginTransaction();
                                        // The per-user ordre is the position in the sorted list,
                                        // starting at 1, and not the stored ordre. Groups are
                                        // sorted by their stored ordre, which equals the group id.
                                        int i = 1;
                                       
                                        foreach (var dd in listegroupes.OrderBy(x => x.ordre))
                                        {
                                            
                                            // The user's group rights are matched by libelle. With
                                            // a right, accorde is the group's flag and isvisible
                                            // together. Without one, accorde copies the group's
                                            // flag. Each query runs against the database, since
                                            // droitsgroupes is not materialised.
                                            var dm = droitsgroupes.FirstOrDefault(x => x.libelle == dd.libelle);
                                            if(dm!=null)
                                            {
                                                var visible = dd.isactif && dm.isvisible;
                                                ctx.userbackgrlinks.Add(new userbackgrlink
                                                {
                                                    backgrlinkid = dd.backgrlinkid,
                                                    userid = mydbinit.userid,
                                                    libelle = dd.libelle,
                                                    caption = dd.caption,
                                                    description=dd.description,
                                                    accorde = visible,
                                                    ordre = i
                                                });
                                            }
                                            else
                                            {
                                                ctx.userbackgrlinks.Add(new userbackgrlink
                                                {
                                                    backgrlinkid = dd.backgrlinkid,
                                                    userid = mydbinit.userid,
                                                    libelle = dd.libelle,
                                                    caption = dd.caption,
                                                    description = dd.description,
                                                    accorde = dd.isactif,
                                                    ordre = i
                                                });
                                            }

                                            i = i + 1;
                                        }

                                        ctx.SaveChanges();
                                        i = 1;
                                        // Only links with niveauid below 2 get a per-user row, so
                                        // the level-2 general links never have one. The counter
                                        // restarts at 1, in stored ordre order.
                                        var liste = ctx.backlinks.Where(x => x.niveauid < 2).OrderBy(x => x.ordre).ToList();
                                        var droitsliens = ctx.userlinks.Where(x => x.userid == mydbinit.userid && x.isgroupe == false);
                                        foreach (var dd in liste)
                                        {
                                          
                                            // The same rule as for groups: an isvisible false
                                            // right gives accorde false, and no right copies the
                                            // link's stored isactif.
                                            var dm = droitsliens.FirstOrDefault(x => x.libelle == dd.libelle);
                                            if (dm != null)
                                            {

                                                var visible = dd.isactif && dm.isvisible;
                                                ctx.userbacklinks.Add(new userbacklink
                                                {
                                                    backlinkid = dd.backlinkid,
                                                    backgrlinkid = dd.backgrlinkid,
                                                    userid = mydbinit.userid,
                                                    libelle = dd.libelle,
                                                    caption = dd.caption,
                                                    description = dd.description,
                                                    accorde = visible,
                                                    ordre = i
                                                });
                                            }
                                            else
                                            {
                                                ctx.userbacklinks.Add(new userbacklink
                                                {
                                                    backlinkid = dd.backlinkid,
                                                    backgrlinkid = dd.backgrlinkid,
                                                    userid = mydbinit.userid,
                                                    libelle = dd.libelle,
                                                    caption = dd.caption,
                                                    description = dd.description,
                                                    accorde = dd.isactif,
                                                    ordre = i
                                                });

                                            }

                                            i = i + 1;
                                          
                                        }

                                        ctx.SaveChanges();

                                        ctx.Database.CommitTransaction();
                                    }
                                    catch (Exception ex)
                                    {
                                        ctx.Database.RollbackTransaction();
                                    }
                                }

                            }

                           

                        }
                        catch (Exception ex)
                        {
                            
                        }

                        //gestion des droits utilisateurs
                        Mygroupe = new ObservableCollection<userbackgrlink>(mycontext.userbackgrlinks.AsNoTracking().Where(x => x.userid == mydbinit.userid));
                        // The user's link rows, matched below by the pair backlinkid and
                        // backgrlinkid and not by libelle, so the same view name under two groups
                        // keeps two separate settings.
                        var mylinks = mycontext.userbacklinks.AsNoTracking().Where(x => x.userid == mydbinit.userid);
                        bool visibleinfo = false;
                        bool visibleinfo1 = false;
                        // Visibility is computed on the in-memory groups, which the menu binds to.
                        // The stored group, when found by id, supplies isactif and niveauid.
                        // Otherwise the built values are used.
                        foreach (var ii in Myinitgroupe)
                        {
                            var g1 = listegroupes.FirstOrDefault(x => x.backgrlinkid == ii.backgrlinkid);
                            // User 1 sees groups of level 0 and 1, and any other user only level
                            // 0. Worked case: a stored active group with niveauid 1 is visible for
                            // user 1 and hidden for user 5.
                            if (mydbinit.userid == 1)
                            {
                                if (g1 != null)
                                {
                                    visibleinfo = g1.isactif && g1.niveauid <2;
                                }
                                else
                                {
                                    visibleinfo = ii.isactif && ii.niveauid < 2;
                                }
                            }
                            else
                            {
                                if (g1 != null)
                                {
                                    visibleinfo = g1.isactif && g1.niveauid < 1;
                                }
                                else
                                {
                                    visibleinfo = ii.isactif && ii.niveauid < 1;
                                }
                            }
                            
                            // The stored flag and the level replace the flag built from feature
                            // settings, so a group switched off in the database stays off even
                            // when its feature is on.
                            ii.isactif = visibleinfo;

                            // The user's group row is matched by libelle. Its accorde can only
                            // narrow visibility, and its caption replaces the built caption, so a
                            // renamed menu entry comes from that row.
                            var kk = Mygroupe.FirstOrDefault(x => x.libelle == ii.libelle);
                            if (kk != null)
                            {

                                ii.isactif = visibleinfo && kk.accorde;
                                ii.caption = kk.caption;
                            }

                          


                            // Only links built in memory are visited, grouped under their
                            // in-memory group id. Stored links with no in-memory counterpart are
                            // not shown.
                            foreach (var jj in Myinitlink.Where(x => x.backgrlinkid == ii.backgrlinkid))
                            {
                                // The stored link with the same pair of ids overrides the built
                                // flag. Without a stored match the flag from the feature settings
                                // stays.
                                var lienstocke = listlink.FirstOrDefault(x => x.backlinkid == jj.backlinkid && x.backgrlinkid == jj.backgrlinkid);
                                if (lienstocke != null)
                                {
                                    jj.isactif = lienstocke.isactif;
                                }

                                // Level thresholds match the groups: user 1 accepts niveauid 0 and
                                // 1, and other users only 0. A level-2 link is therefore hidden
                                // here for every user.
                                if (mydbinit.userid == 1)
                                {
                                    visibleinfo1 = jj.isactif && jj.niveauid < 2;
                                }
                                else
                                {
                                    visibleinfo1 = jj.isactif && jj.niveauid < 1;
                                }

                                // Without a per-user row, a link shows only when its group shows
                                // too. Worked case: the group off and the link active and level 0
                                // leaves the link off.
                                jj.isactif = visibleinfo1 && ii.isactif;
                                // With a per-user row the result becomes visibleinfo1 && accorde,
                                // which does not include the group's flag, and the row's caption
                                // replaces the link caption.
                                var kk1 = mylinks.FirstOrDefault(x => x.backlinkid == jj.backlinkid && x.backgrlinkid == jj.backgrlinkid);
                                if (kk1 != null)
                                {

                                    jj.isactif = visibleinfo1 && kk1.accorde;
                                    jj.caption = kk1.caption;
                                }
                            }

                        }

                        #endregion
                    }
                }
                else
                {
                    #region "Root MENUES"

                    // Root gets every group and link with an id below 1000 switched on, regardless
                    // of stored flags, feature settings or levels.
                    foreach (var ii in Myinitgroupe.Where(x => x.backgrlinkid < 1000))
                    {
                        ii.isactif = true;
                    }

                    foreach (var ii in Myinitlink.Where(x => x.backlinkid<1000))
                    {
                        ii.isactif = true;
                    }

                    #endregion
                }

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }


        }

        #endregion
        #region Navigate
        /// <summary>
        /// Opens the screen for a view name given as a string. It checks only the in-memory link's
        /// isactif, not getetatlink. Unlike MyNavigate, it never calls Clearmaxitems before adding
        /// a tab, so the tab limit is not applied on this path. Errors are shown in a message box.
        /// </summary>
        public void MyNavigatecollection(string classename)
        {

            try
            {
                // A view name used by several links resolves to the first match in Myinitlink. For
                // produitCollectionView that is the navigation link with id 2, so only that
                // entry's isactif is checked.
                var module = Myinitlink.Where(x => x.libelle == classename).FirstOrDefault();

                if (module != null)
                {
                    // An inactive link stops here without a message. An active link goes on to the
                    // type lookup below.
                    if (!module.isactif)
                    {
                        return;
                    }

                }

                {
                    Type libelletype = null;


                    // The view type is looked up by name in four namespaces, in this order. The
                    // libelle of a link must therefore equal a class name in one of them.
                    // Type.GetType without an assembly name searches only the calling assembly and
                    // the core library.
                    libelletype = Type.GetType("Galvalia.Views." + module.libelle);
                    if (libelletype == null)
                    {
                        libelletype = Type.GetType("Galvalia." + module.libelle);
                    }
                    if (libelletype == null)
                    {
                        libelletype = Type.GetType("Galvalia.Views.Report." + module.libelle);
                    }
                    if (libelletype == null)
                    {
                        libelletype = Type.GetType("LorraFen.Views." + module.libelle);
                    }
                    // Links whose screen class bears another name, as in MyNavigate.
                    if (module.libelle == "suiviecheanceView")
                    {
                        libelletype = typeof(suivieecheanceView);
                    }
                    else if (module.libelle == "shopifyimageView")
                    {
                        libelletype = typeof(shopifyimage2View);
                    }
                    else if (module.libelle == "siteCollectionView")
                    {
                        libelletype = typeof(siteView);
                    }
                    else if (module.libelle == "familleclientCollectionView")
                    {
                        libelletype = typeof(clientfamilleCollectionView);
                    }
                    else if (module.libelle == "famillefournisseurCollectionView")
                    {
                        libelletype = typeof(fournisseurfamilleCollectionView);
                    }


                    if (module.libelle == "societeView")
                    {
                        if (mydbinit.mysociete == null)
                        {
                            return;
                        }
                        // The company screen gets its own view model, loaded by
                        // mydbinit.mysociete.societeid with a linked or newly created unit of
                        // work. Without a company set, the method returns before building
                        // anything.
                        var initInfo = new ViewModelInitInfo { UnitOfWorkPolicy = UnitOfWorkPolicy.UseLinkedOrCreateNew, PrimaryKey = mydbinit.mysociete.societeid, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                        var vm = SocieteViewModel.Create(null, initInfo, module.libelle);
                        vm.ParentViewModel = this;
                        var view = new societeView() { DataContext = vm };

                        // A tab is added only if none has this ID yet. The new view model is still
                        // created each time, even when an existing tab is reused.
                        if (TabItems.Where(x => x.ID == module.libelle).FirstOrDefault() == null)
                        {
                            TabItems.Add(new TabItem(view, module.caption, module.libelle));
                        }
                        // The layout item is found by its Tag and activated. If it is not in
                        // MyTabItem yet, the method returns and the tab simply isn't brought
                        // forward.
                        var selecteditem = ((LayoutGroup)MyTabItem).Items.Where(p => p.Tag.ToString() == module.libelle).FirstOrDefault();
                        if (selecteditem == null)
                        {
                            return;
                        }

                        Mydoc.DockController.Activate(selecteditem);
                    }
                    else
                    {
                        // These screens open as modal windows and never become tabs. The wait
                        // cursor is cleared first for the ones that set it, so the dialog does not
                        // run under it.
                        if (module.libelle == "importxlsView")
                        {
                            Mouse.OverrideCursor = null;
                            var vm = new importxlsView(null);
                            vm.ShowDialog();
                        }
                        else if (module.libelle == "releveclientwindowView")
                        {
                            Mouse.OverrideCursor = null;
                            var vm = new releveclientwindowView(null);
                            vm.ShowDialog();
                        }
                        else if (module.libelle == "relevefournisseurwindowView")
                        {
                            Mouse.OverrideCursor = null;
                            var vm = new relevefournisseurwindowView(null);
                            vm.ShowDialog();
                        }
                        else if (module.libelle == "barcodeprintView")
                        {
                            Mouse.OverrideCursor = null;
                            var vm = new barcodeprintView();
                            vm.DataContext = new barcodeprintViewModel(null);
                            vm.ShowDialog();
                        }
                        else if (module.libelle == "cblplanning")
                        {
                            var vm = new cblplanning();
                            vm.ShowDialog();
                        }
                        else if (module.libelle == "defaultConfigView")
                        {
                            var vm = new defaultconfigView();
                            vm.ShowDialog();
                        }
                        else if (module.libelle == "MybackupView")
                        {
                            var vm = new Mybackup();
                            vm.ShowDialog();
                        }
                        else if (module.libelle == "recalculstockView")
                        {
                            var vm = new recalculstockView();
                            vm.ShowDialog();
                        }
                        else
                        {
                            // Any other screen is built with its parameterless constructor through
                            // Activator.CreateInstance. If the type lookup found nothing, that
                            // call throws and the catch shows the message.
                            if (TabItems.Where(x => x.ID == module.libelle).FirstOrDefault() == null)
                            {
                                TabItems.Add(new TabItem(Activator.CreateInstance(libelletype), module.caption, module.libelle));
                                var selecteditem = ((LayoutGroup)MyTabItem).Items.Where(p => p.Tag.ToString() == module.libelle).FirstOrDefault();
                                if (selecteditem == null)
                                {
                                    return;
                                }

                                Mydoc.DockController.Activate(selecteditem);

                            }
                            else
                            {
                                var selecteditem = ((LayoutGroup)MyTabItem).Items.Where(p => p.Tag.ToString() == module.libelle).FirstOrDefault();
                                if (selecteditem == null)
                                {
                                    return;
                                }

                                Mydoc.DockController.Activate(selecteditem);

                            }
                        }


                    }

                }


            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }


        }

        /// <summary>
        /// Opens a new context only to call CanConnect, and returns its answer. Any exception,
        /// whether from making the context or from the check, is shown in a message box and gives
        /// false.
        /// </summary>
        public static bool CheckConnection()
        {
            try
            {
                using (var ctx = new departmentContext())
                {
                    try
                    {
                        bool fre = ctx.Database.CanConnect();
                        return fre;
                    }
                    catch (Exception mm)
                    {
                        DXMessageBox.Show(mm.Message);
                        return false;
                    }
                }

            }
            catch (Exception ad)
            {
                DXMessageBox.Show(ad.Message);
                return false;
            }
        }

        #endregion

        #region service

        /// <summary>
        /// Decides whether the current user may open a link by name. Root is always allowed.
        /// Otherwise the name is refused only when Currentlinks has a row with accorde false and no
        /// row with accorde true, so a single granting row wins over any number of denials. A name
        /// with no rows at all is allowed. An exception while checking gives false.
        /// </summary>
        private bool getetatlink(string linkname)
        {
            try
            {

                if (mydbinit.isroot)
                {
                    return true;
                }


               // Worked cases: rows [false] refuse, rows [false, true] allow, rows [] allow, rows
               // [true] allow.
               if(mydbinit.Currentlinks.FirstOrDefault(x => x.libelle == linkname && x.accorde==false)!=null && mydbinit.Currentlinks.FirstOrDefault(x => x.libelle == linkname && x.accorde == true) == null)
                   {
                   return false;
                }

                return true;
            }
            catch (Exception ex)
            {
               
            }

            return false;
        }
        /// <summary>
        /// The Command attribute lets DevExpress MVVM expose this method to the view as a bindable
        /// command. The view passes the backlink of the menu entry that was clicked.
        /// </summary>
        [Command]      
        public void MyNavigate(object obj)
        {
            try
            {
                // Before a connection exists, only the entry named LoginView is let through. Any
                // other entry returns without a message.
                if (!mydbinit.Isconnect && (obj as backlink).libelle != "LoginView")
                   return;

                var module = obj as backlink;

                // Rights are checked by name through Currentlinks here, unlike
                // MyNavigatecollection, which looks at the link's isactif.
                if (!getetatlink(module.libelle))
                    return;

                Type libelletype1 = null;

                libelletype1 = Type.GetType("Galvalia.Views." + module.libelle);
                if (libelletype1 == null)
                {
                    libelletype1 = Type.GetType("Galvalia." + module.libelle);
                }
                if (libelletype1 == null)
                {
                     libelletype1 = Type.GetType("Galvalia.Views.Report." + module.libelle);
                }
                if (libelletype1 == null)
                {
                    libelletype1 = Type.GetType("LorraFen.Views." + module.libelle);
                }
                // Links whose screen class bears another name.
                if (module.libelle == "suiviecheanceView")
                {
                    libelletype1 = typeof(suivieecheanceView);
                }
                else if (module.libelle == "shopifyimageView")
                {
                    libelletype1 = typeof(shopifyimage2View);
                }
                else if (module.libelle == "siteCollectionView")
                {
                    libelletype1 = typeof(siteView);
                }
                else if (module.libelle == "familleclientCollectionView")
                {
                    libelletype1 = typeof(clientfamilleCollectionView);
                }
                else if (module.libelle == "famillefournisseurCollectionView")
                {
                    libelletype1 = typeof(fournisseurfamilleCollectionView);
                }

               

                if (module.libelle == "societeView")
                {
                    if (mydbinit.mysociete == null)
                    {
                        return;
                    }
                    var initInfo = new ViewModelInitInfo { UnitOfWorkPolicy = UnitOfWorkPolicy.UseLinkedOrCreateNew, PrimaryKey = mydbinit.mysociete.societeid, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                    var vm = SocieteViewModel.Create(null, initInfo, module.libelle);
                    vm.ParentViewModel = this;
                    var view = new societeView() { DataContext = vm };

                    if (TabItems.Where(x => x.ID == module.libelle).FirstOrDefault() == null)
                    {
                        TabItems.Add(new TabItem(view, module.caption, module.libelle));
                    }
                    var selecteditem = ((LayoutGroup)MyTabItem).Items.Where(p => p.Tag.ToString() == module.libelle).FirstOrDefault();
                    if (selecteditem == null)
                    {
                        return;
                    }

                    Mydoc.DockController.Activate(selecteditem);
                }
                else
                {
                    // Modal screens. This branch includes several that MyNavigatecollection opens
                    // as tabs, such as backlinkView, exportcomptaView, verifstockView and
                    // stockbydateView. The two stock views get a view model built with false.
                    if (module.libelle == "importxlsView")
                    {
                        Mouse.OverrideCursor = null;
                        var vm = new importxlsView(null);
                        vm.ShowDialog();
                    }
                    else if (module.libelle == "backlinkView")
                    {
                        Mouse.OverrideCursor = null;
                        var vm = new backlinkView();
                        vm.ShowDialog();
                    }
                    else if (module.libelle == "barcodeprintView")
                    {
                        Mouse.OverrideCursor = null;
                        var vm = new barcodeprintView();
                        barcodeprintViewModel fg = new barcodeprintViewModel(null);
                        vm.DataContext = fg;
                        vm.ShowDialog();
                    }
                    else if (module.libelle == "barcodeprintctView")
                    {
                        Mouse.OverrideCursor = null;
                        var vm = new barcodeprintctView(null,"",0,false,null,null,false);
                        vm.ShowDialog();
                    }
                    else if (module.libelle == "exportcomptaView")
                    {
                        Mouse.OverrideCursor = null;
                        var vm = new exportcomptaView();
                        vm.ShowDialog();
                    }
                    else if (module.libelle == "verifstockView")
                    {
                        Mouse.OverrideCursor = null;
                        var vm = new verifstockView();
                        verifstockViewModel kl = new verifstockViewModel(false);
                        vm.DataContext = kl;
                        vm.ShowDialog();
                    }
                    else if (module.libelle == "stockbydateView")
                    {
                        Mouse.OverrideCursor = null;
                        var vm = new stockbydateView();
                        stockbydateViewModel vv = new stockbydateViewModel(false);
                        vm.DataContext = vv;
                        vm.ShowDialog();
                    }
                    else if (module.libelle == "cblplanning")
                    {
                        Mouse.OverrideCursor = null;
                        var vm = new cblplanning();
                        vm.ShowDialog();
                    }
                    else if (module.libelle == "defaultConfigView")
                    {
                        Mouse.OverrideCursor = null;
                        var vm = new defaultconfigView();
                        vm.ShowDialog();
                    }
                    else if (module.libelle == "MybackupView")
                    {
                        Mouse.OverrideCursor = null;
                        var vm = new Mybackup();
                        vm.ShowDialog();
                    }
                    else if (module.libelle == "recalculstockView")
                    {
                        Mouse.OverrideCursor = null;
                        var vm = new recalculstockView();
                        vm.ShowDialog();
                    }
                    else if (module.libelle == "releveclientwindowView")
                    {
                        Mouse.OverrideCursor = null;
                        var vm = new releveclientwindowView(null);
                        vm.ShowDialog();
                    }
                    else if (module.libelle == "relevefournisseurwindowView")
                    {
                        Mouse.OverrideCursor = null;
                        var vm = new relevefournisseurwindowView(null);
                        vm.ShowDialog();
                    }
                    else
                    {
                        // Before a new tab is added, Clearmaxitems may close older tabs to respect
                        // mydbinit.maxonglet. An already open tab is only reactivated and never
                        // counts against the limit.
                        if (TabItems.Where(x => x.ID == module.libelle).FirstOrDefault() == null)
                        {
                            Clearmaxitems();
                            TabItems.Add(new TabItem(Activator.CreateInstance(libelletype1), module.caption, module.libelle));
                            var selecteditem = ((LayoutGroup)MyTabItem).Items.Where(p => p.Tag.ToString() == module.libelle).FirstOrDefault();
                            if (selecteditem == null)
                            {
                                return;
                            }

                            Mydoc.DockController.Activate(selecteditem);

                        }
                        else
                        {
                            var selecteditem = ((LayoutGroup)MyTabItem).Items.Where(p => p.Tag.ToString() == module.libelle).FirstOrDefault();
                            if (selecteditem == null)
                            {
                                return;
                            }

                            Mydoc.DockController.Activate(selecteditem);

                        }
                    }
                }


            }
            catch (Exception aed)
            {
                DXMessageBox.Show(aed.Message);
            }
            finally
            {
                // The cursor is reset on every exit path, including the early returns and errors
                // caught above.
                Mouse.OverrideCursor = null;
            }

        }

        /// <summary>
        /// A lighter variant of navigation: it resolves the type from the link's libelle and opens
        /// or reactivates a tab. It does no rights check, no renaming of special views and opens no
        /// dialogs. Any failure, such as a type that cannot be found, is swallowed without a
        /// message.
        /// </summary>
        protected void Show(object obj)
        {
            try
            {
                if (obj != null)
                {
                    var module = obj as backlink;

                    Type libelle1type1 = null;
                    libelle1type1 = Type.GetType("Galvalia.Views." + module.libelle);
                    if (libelle1type1 == null)
                    {
                        libelle1type1 = Type.GetType("Galvalia." + module.libelle);
                    }
                    if (libelle1type1 == null)
                    {
                        libelle1type1 = Type.GetType("Galvalia.Views.Report." + module.libelle);
                    }
                    if (libelle1type1 == null)
                    {
                        libelle1type1 = Type.GetType("LorraFen.Views." + module.libelle);
                    }
                    object instancevue = Activator.CreateInstance(libelle1type1);
                    TabItem ongletexistant = TabItems.Where(x => x.ID == module.libelle).FirstOrDefault();
                    if (ongletexistant == null)
                    {
                        // The tab limit is applied before the new tab is added, the same way as in
                        // MyNavigate.
                        Clearmaxitems();

                        TabItems.Add(new TabItem(Activator.CreateInstance(libelle1type1), module.caption, module.libelle));
                        var selecteditem = ((LayoutGroup)MyTabItem).Items.Where(p => p.Tag.ToString() == module.libelle).FirstOrDefault();
                        if (selecteditem == null)
                        {
                            return;
                        }

                        Mydoc.DockController.Activate(selecteditem);

                    }
                    else
                    {
                        var selecteditem = MyTabItem.Items.Where(p => p.Tag.ToString() == ongletexistant.ID).FirstOrDefault();
                        if (selecteditem == null)
                        {
                            return;
                        }

                        Mydoc.DockController.Activate(selecteditem);

                    }
                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Shows a TabItem built by the caller and keeps one tab per ID: if a tab with the same ID
        /// is open, that one is selected and the passed item is dropped. The wait cursor is cleared
        /// by the inner finally on every exit path, and errors are swallowed.
        /// </summary>
        public void Showdetail(object item)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                try
                {
                    if (item == null)
                    {
                        return;
                    }

                    var module = item as TabItem;

                    // Matching is by ID only. A second detail screen for the same record reuses
                    // the open tab even if the passed item holds a different view.
                    TabItem ongletexistant = TabItems.Where(x => x.ID == module.ID).FirstOrDefault();
                    if (ongletexistant == null)
                    {
                        Clearmaxitems();
                        TabItems.Add(module);
                        // The selected index is set right after adding, so it refers to the new
                        // tab's position. Clearmaxitems has already run and may have shifted the
                        // positions of earlier tabs.
                        MyTabItem.SelectedTabIndex = TabItems.IndexOf(module);
                    }
                    else
                    {
                        MyTabItem.SelectedTabIndex = TabItems.IndexOf(ongletexistant);
                    }

                    var selecteditem = ((LayoutGroup)MyTabItem).Items.Where(p => p.Tag.ToString() == module.ID).FirstOrDefault();
                    if (selecteditem == null)
                    {
                        return;
                    }

                    Mydoc.DockController.Activate(selecteditem);
                }
                finally
                {
                    Mouse.OverrideCursor = null;


                }
            }
            catch (Exception add)
            {
            }
        }

        /// <summary>
        /// Closes every tab through RemoveByid, so menuView and accueilview stay open. The distinct
        /// IDs are copied into a list first, because RemoveByid changes TabItems, and changing a
        /// collection while enumerating it throws.
        /// </summary>
        public void Clearitems()
        {
            try
            {
                var lis = TabItems.Select(x => x.ID).Distinct();
                List<string> vs = new List<string>();
                foreach (string clMuc in lis)
                {
                    vs.Add(clMuc);
                }

                foreach (string vz in vs)
                {
                    RemoveByid(vz);
                }
            }
            catch (Exception ee) { }
        }

        /// <summary>
        /// Trims the open tabs when their count has reached mydbinit.maxonglet. Tabs are walked in
        /// order, skipping the selected index, and their IDs are collected while the remaining
        /// count is at least the limit. A limit of zero or less disables trimming. The removal pass
        /// skips menuView and accueilview, and App.ClearMemoire is called afterwards.
        /// </summary>
        public void Clearmaxitems()
        {
            try
            {
                if (TabItems.Count >= mydbinit.maxonglet)
                {
                    int maxit = mydbinit.maxonglet;
                    // Because the count test comes first, a limit of 0 always reaches this check
                    // and returns with nothing removed.
                    if (maxit <= 0)
                    {
                        return;
                    }
                    List<string> vs = new List<string>();
                    int maxverif = TabItems.Count;
                    int jk = 0;
                    // Worked case: limit 5, five tabs and index 2 selected. Tab 0 is collected and
                    // maxverif drops to 4, then the loop stops at tab 1 because 4 < 5. Removing
                    // one leaves four tabs, so the caller's new tab brings the count back to 5.
                    foreach (TabItem dvc in TabItems)
                    {
                        if (maxverif < maxit)
                        {
                            break;
                        }
                        if (MyTabItem.SelectedTabIndex != jk)
                        {
                            vs.Add(dvc.ID);
                            maxverif = maxverif - 1;
                        }
                        jk = jk + 1;
                    }

                    foreach (string vz in vs)
                    {
                        // The two home screens are collected like any other tab but never removed.
                        // If one of them is the only ID collected, this call closes nothing.
                        if (vz == "menuView" || vz == "accueilview")
                            continue;

                        TabItem info = TabItems.Where(x => x.ID == vz).FirstOrDefault();
                        if (info != null)
                        {
                            TabItems.Remove(info);
                        }
                    }

                    // Runs only when trimming was needed, after the tabs have been removed from
                    // TabItems.
                    App.ClearMemoire();
                }

            }
            catch (Exception ex) { }
        }
        /// <summary>
        /// Adds the given TabItem as a new tab and selects it, without checking for an open tab
        /// with the same ID, so two tabs may share an ID. Lookups by ID with FirstOrDefault then
        /// find the older one. The wait cursor is cleared on every exit path.
        /// </summary>
        public void Adddetail(object item)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                try
                {
                    if (item == null)
                    {
                        return;
                    }

                    var module = item as TabItem;


                    // The limit is applied before the add, so the new tab itself is never a
                    // candidate for removal.
                    Clearmaxitems();
                    TabItems.Add(module);
                    MyTabItem.SelectedTabIndex = TabItems.IndexOf(module);

                    var selecteditem = ((LayoutGroup)MyTabItem).Items.Where(p => p.Tag.ToString() == module.ID).FirstOrDefault();
                    if (selecteditem == null)
                    {
                        return;
                    }

                    Mydoc.DockController.Activate(selecteditem);
                }
                finally
                {
                    Mouse.OverrideCursor = null;


                }
            }
            catch (Exception add)
            {
            }

            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Activates the open tab with the given ID and then calls App.ClearMemoire. An unknown ID
        /// or a tab with no matching layout item does nothing, and errors are swallowed.
        /// </summary>
        public void SelectByid(string itemtag)
        {
            try
            {
                TabItem module = TabItems.Where(x => x.ID == itemtag).FirstOrDefault();

                if (module != null)
                {
                    var selecteditem = ((LayoutGroup)MyTabItem).Items.Where(p => p.Tag.ToString() == module.ID).FirstOrDefault();
                    if (selecteditem == null)
                    {
                        return;
                    }

                    Mydoc.DockController.Activate(selecteditem);
                    App.ClearMemoire();
                }

            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Closes one tab by ID and, when it has a parentid, brings the parent tab forward if it is
        /// still open. menuView and accueilview are never closed.
        /// </summary>
        public void RemoveByid(string itemid)
        {
            try
            {
                if (itemid == "menuView" || itemid == "accueilview")
                    return;

                TabItem module = TabItems.Where(x => x.ID == itemid).FirstOrDefault();

                if (module != null)
                {
                    var selecteditem = ((LayoutGroup)MyTabItem).Items.Where(p => p.Tag.ToString() == itemid).FirstOrDefault();
                    // If the tab has no layout item in MyTabItem, it is only dropped from
                    // TabItems, and the parent is not activated.
                    if (selecteditem == null)
                    {
                        TabItems.Remove(module);
                        return;
                    }

                    // The layout item is removed from the document group before the tab leaves
                    // TabItems.
                    MyTabItem.Remove(selecteditem);
                    TabItems.Remove(module);
                    // Worked case: closing a detail tab whose parentid is "clientCollectionView"
                    // activates that list tab if it is still open. If the parent is closed or has
                    // no layout item, nothing else is activated.
                    if (module.parentid != null)
                    {
                        TabItem info = TabItems.Where(x => x.ID == module.parentid).FirstOrDefault();

                        if (info != null)
                        {
                            var selecteditem1 = ((LayoutGroup)MyTabItem).Items.Where(p => p.Tag.ToString() == info.ID).FirstOrDefault();
                            if (selecteditem1 == null)
                            {
                                return;
                            }

                            Mydoc.DockController.Activate(selecteditem1);
                        }
                    }

                    App.ClearMemoire();
                }


            }
            catch (Exception ee) { }
        }
        #endregion
        #region Command

        [Command]
        public void CloseButton(object obj)
        {


        }

        public void Login()
        {


        }
        #endregion

        /// <summary>
        /// Set to true in the constructor. Nothing else in this class reads it.
        /// </summary>
        public virtual bool IsTablet { get; set; }
    }



}
