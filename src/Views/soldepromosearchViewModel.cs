/*
 * Backs a product search screen that sets a second sale discount. It offers lookup lists read from
 * a database context. It filters stocked, unhidden products by supplier, famille, sousfamille,
 * saison (category4), rayon (category) and site, and attaches a summed stock quantity to each
 * product. Commands bound from the view drive the flow, and loadgrid must hand over the grid first
 * because Print, generer, Remplir and Remplirvendu all read the grid's visible rows. Consulter
 * fills LookUpproduits, Remplir writes a discount percentage and a discounted price into the rows
 * still visible after grid filtering, and Print or generer then act on those rows. One lazily
 * created context serves every query; most commands show errors in a message box, while the lookup
 * getters return null on failure.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Galvalia.Properties;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace Galvalia.Views
{
    /// <summary>
    /// Holds the filter selections and search results for one search window. The owning view
    /// supplies the initial site selection, and generer closes the optional window when it
    /// finishes.
    /// </summary>
    public class soldepromosearchViewModel : ViewModelBase
    {
        departmentContext _context;
        /// <summary>
        /// Created on first read and kept afterwards, so every lookup getter and every Consulter
        /// query runs on the same context. Assigning a new context replaces it for all later reads.
        /// </summary>
        protected departmentContext mycontext
        {
            get => _context != null ? _context : (_context = new departmentContext());
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }

        codesoldepromoView Vuecodesoldepromo;
        private Window _wd;
        private static ProgressDialog pb;
        private ObservableCollection<fournisseur> _LookUpfournisseurs = new ();
        private ObservableCollection<produit> _LookUpproduits = new ();

        List<string> exeltype = new List<string>();
        /// <summary>
        /// Starts with the current site from mydbinit.mysite, the stock-only switch on and the
        /// view's site selection. Exceptions are swallowed, so a failure in the first step also
        /// leaves stockactif false and Selectedsites null, with no notice given.
        /// </summary>
        public soldepromosearchViewModel(codesoldepromoView vuecodesoldepromo, Window wd = null)
        {
            try
            {
                _wd = wd;
                Vuecodesoldepromo = vuecodesoldepromo;
                Mysiteid = mydbinit.mysite.siteid;
                RaisePropertyChanged("Mysiteid");
                stockactif = true;
                RaisePropertyChanged("stockactif");
                Selectedsites = Vuecodesoldepromo.Selectedsites;
                RaisePropertyChanged("Selectedsites");
            }
            catch (Exception)
            {
            }
           
        }
        List<object> selectedsites;
        /// <summary>
        /// Holds site ids as boxed ints, which Consulter unboxes one by one; any other element type
        /// makes Consulter fail with a cast error. The setter compares references, so changing the
        /// contents of the same list raises no notification.
        /// </summary>
        public List<object> Selectedsites
        {
            get => selectedsites;
            set
            {
                if (selectedsites != value)
                {
                    selectedsites = value;
                    RaisePropertyChanged(nameof(Selectedsites));
                }
            }
        }

       

        /// <summary>
        /// Read only by Consulter's stock query, where it decides which produit2id the summed stock
        /// rows must carry.
        /// </summary>
        public virtual long? Myproduitid
        {
            get;

            set;
        }

        private int _Mysiteid;
        /// <summary>
        /// Seeded in the constructor. Print uses it to pick the site whose libelle heads the
        /// report.
        /// </summary>
        public int Mysiteid
        {
            get { return _Mysiteid; }
            set
            {
                if (_Mysiteid == value)
                    return;

                _Mysiteid = value;
                RaisePropertyChanged("Mysiteid");
                // Setting a new site also assigns sites from the other sites flagged istransfert
                // and raises the sites notification.
                sites = new ObservableCollection<site>(mycontext.sites.AsNoTracking().Where(x => x.siteid != Mysiteid && x.istransfert));
                RaisePropertyChanged("sites");
            }
        }



        /// <summary>
        /// Consulter treats a value of 0 or below as no supplier filter; any positive id restricts
        /// products to that fournisseurid.
        /// </summary>
        public virtual long Myfournisseurid
        {
            get;

            set;
        }
        private fournisseur _SelectedFournisseur;

        public fournisseur SelectedFournisseur
        {
            get => _SelectedFournisseur;
            set
            {
                if (_SelectedFournisseur == value)
                    return;

                _SelectedFournisseur = value;
                RaisePropertyChanged("SelectedFournisseur");
            }
        }
        List<object> selectedfamilles;
        /// <summary>
        /// Same contract as Selectedsites: boxed int ids, here matched against each product's
        /// familleid.
        /// </summary>
        public List<object> Selectedfamilles
        {
            get => selectedfamilles;
            set
            {
                if (selectedfamilles != value)
                {
                    selectedfamilles = value;
                    RaisePropertyChanged(nameof(Selectedfamilles));
                }
            }
        }

        List<object> selectedsousfamilles;
        /// <summary>
        /// Boxed int ids matched against sousfamilleid in Consulter.
        /// </summary>
        public List<object> Selectedsousfamilles
        {
            get => selectedsousfamilles;
            set
            {
                if (selectedsousfamilles != value)
                {
                    selectedsousfamilles = value;
                    RaisePropertyChanged(nameof(Selectedsousfamilles));
                }
            }
        }

        List<object> selectedsaisons;
        /// <summary>
        /// Boxed int ids matched against the product's nullable category4id. When this filter is
        /// active, products without a category4id are excluded.
        /// </summary>
        public List<object> Selectedsaisons
        {
            get => selectedsaisons;
            set
            {
                if (selectedsaisons != value)
                {
                    selectedsaisons = value;
                    RaisePropertyChanged(nameof(Selectedsaisons));
                }
            }
        }
        List<object> selectedrayons;
        /// <summary>
        /// Boxed int ids matched against the product's nullable categoryid, with the same exclusion
        /// of null values as Selectedsaisons.
        /// </summary>
        public List<object> Selectedrayons
        {
            get => selectedrayons;
            set
            {
                if (selectedrayons != value)
                {
                    selectedrayons = value;
                    RaisePropertyChanged(nameof(Selectedrayons));
                }
            }
        }

        ObservableCollection<site> _Lookupsite;
        /// <summary>
        /// Each read runs a new query over all sites through the shared context and returns a fresh
        /// collection, or null on failure. Print searches it for the report's site.
        /// </summary>
        public ObservableCollection<site> Lookupsite
        {
            get
            {
                try
                {
                    _Lookupsite = new ObservableCollection<site>(mycontext.sites);
                    return _Lookupsite;
                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {
                _Lookupsite = value;
                RaisePropertyChanged("Lookupsite");
            }
        }

        ObservableCollection<site> _sites;
        /// <summary>
        /// Each read returns a freshly queried collection of sites flagged isstock. Consulter
        /// compares the site selection count with this count, so selecting as many sites as this
        /// list holds counts as no site filter.
        /// </summary>
        public ObservableCollection<site> sites
        {
            get
            {
                try
                {
                    _sites = new ObservableCollection<site>(mycontext.sites.AsNoTracking().Where(x => x.isstock));
                    return _sites;
                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {
                _sites = value;
                RaisePropertyChanged("sites");
            }
        }

        public decimal Myqteremplir
        {
            get;

            set;
        }

        ObservableCollection<sousfamille> _sousfamilles;
        /// <summary>
        /// Like the other lookup getters, every read queries the database and builds a new
        /// collection, so each use of Count in Consulter costs a round trip.
        /// </summary>
        public ObservableCollection<sousfamille> sousfamilles
        {
            get
            {
                try
                {
                    _sousfamilles = new ObservableCollection<sousfamille>(mycontext.sousfamilles);
                    return _sousfamilles;
                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {
                _sousfamilles = value;
                RaisePropertyChanged("sousfamilles");
            }
        }

        ObservableCollection<category4> _saisons;
        /// <summary>
        /// Lists the category4 rows; its Count is Consulter's all-selected test for
        /// Selectedsaisons.
        /// </summary>
        public ObservableCollection<category4> saisons
        {
            get
            {
                try
                {
                    _saisons = new ObservableCollection<category4>(mycontext.categories4);
                    return _saisons;
                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {
                _saisons = value;
                RaisePropertyChanged("saisons");
            }
        }
        ObservableCollection<category> _rayons;
        /// <summary>
        /// Lists the category rows; its Count is Consulter's all-selected test for Selectedrayons.
        /// </summary>
        public ObservableCollection<category> rayons
        {
            get
            {
                try
                {
                    _rayons = new ObservableCollection<category>(mycontext.categories);
                    return _rayons;
                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {
                _rayons = value;
                RaisePropertyChanged("rayons");
            }
        }
        ObservableCollection<famille> _familles;
        /// <summary>
        /// Lists the famille rows; its Count is Consulter's all-selected test for Selectedfamilles.
        /// </summary>
        public ObservableCollection<famille> familles
        {
            get
            {
                try
                {
                    _familles = new ObservableCollection<famille>(mycontext.familles);
                    return _familles;
                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {
                _familles = value;
                RaisePropertyChanged("familles");
            }
        }

        /// <summary>
        /// Each read passes the context's fournisseurs through fournisseur.GetfournisseurInfo and
        /// wraps the result in a new collection. An exception yields null.
        /// </summary>
        public ObservableCollection<fournisseur> LookUpfournisseurs
        {
            get
            {

                try
                {
                    return new ObservableCollection<fournisseur>(fournisseur.GetfournisseurInfo(mycontext.fournisseurs));
                }
                catch (Exception)
                {

                }
                return null;

            }
            set
            {
                _LookUpfournisseurs = value;

                RaisePropertyChanged("LookUpfournisseurs");
            }
        }
        /// <summary>
        /// Holds Consulter's result. Remplir edits its items in place, so discount updates never go
        /// through this setter.
        /// </summary>
        public ObservableCollection<produit> LookUpproduits {
            get
            {
                return _LookUpproduits;
              
            }
            set
            {
                _LookUpproduits = value;

                RaisePropertyChanged("LookUpproduits");
            }
        } 
               

       /// <summary>
       /// Builds the report data from the grid's visible rows, so grid filtering and sorting decide
       /// what is printed. It needs loadgrid to have run, and every exception, including a missing
       /// grid, is swallowed without a message.
       /// </summary>
       [Command]
        public void Print(object obj)
        {
            try
            {
                MyMasterObjectSource rapprint = new MyMasterObjectSource();
               
                // VisibleItems is read as ObservableCollection<object>. If it is some other type,
                // the as-cast gives null and Select throws, which ends the command silently.
                var li=new ObservableCollection<journalproduit>( (mygrid.VisibleItems as ObservableCollection<object>).Select(x => x as journalproduit).ToList());
                rapprint.journalproduits = li;

                // The report parameter is the libelle of the site whose id equals Mysiteid; when
                // no site matches, it stays unset.
                site site = Lookupsite.Where(x => x.siteid == Mysiteid).FirstOrDefault();
                if (site != null)
                    rapprint.paramstring = site.libelle;
                // Hands the data to mycalcul.ShowReport under the name journalsoldepromo.
                mycalcul.ShowReport(rapprint, "journalsoldepromo");
            }
            catch (System.Exception)
            {

            }
       
        }
        public virtual Nullable<DateTime> Mydatelivraison
        {
            get;

            set;
        }

        [Command]
        public void MyClose(object obj)
        {
           
        }

        /// <summary>
        /// Set once by loadgrid. Every command that reads visible rows depends on it.
        /// </summary>
        GridControl mygrid;
        [Command]
        public void loadgrid(object obj)
        {
            try
            {
                if (obj != null && mygrid == null)
                {
                    mygrid = (GridControl)obj;

                }
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
        }
        public int SelectedMode0Index
        {
            get;
            set;
        }

        public int SelectedModeIndex
        {
            get;
            set;
        }
        bool _stockactif;
        /// <summary>
        /// When true, Consulter keeps only products whose summed stock is above zero. The
        /// constructor switches it on.
        /// </summary>
        public bool stockactif
        {
            get
            {
                return _stockactif;
            }
            set
            {
                if (_stockactif == value)
                    return;

                _stockactif = value;
                RaisePropertyChanged("stockactif");
            }
        }
        [Command]
        public void Consulter(object args)
        {
            try {
                List<int> distsiteid = new List<int>();
                
                List<int> distfamilleid = new List<int>();
                bool isfamille = true;
                List<int> distsousfamilleid = new List<int>();
                bool issousfamille = true;
                List<int> distsaisonid = new List<int>();
                bool issaison = true;
                List<int> distrayonid = new List<int>();
                bool israyon = true;
                bool issite = true;
                // Each selection list is unboxed into an int id list; a null selection leaves its
                // id list empty.
                if (Selectedfamilles != null)
                {
                    foreach (var item in Selectedfamilles)
                    {
                        distfamilleid.Add((int)item);
                    }
                }
                if (Selectedsousfamilles != null)
                {
                    foreach (var item in Selectedsousfamilles)
                    {
                        distsousfamilleid.Add((int)item);
                    }
                }
                if (Selectedsaisons != null)
                {
                    foreach (var item in Selectedsaisons)
                    {
                        distsaisonid.Add((int)item);
                    }
                }
                if (Selectedrayons != null)
                {
                    foreach (var item in Selectedrayons)
                    {
                        distrayonid.Add((int)item);
                    }
                }
                if (Selectedsites != null)
                {
                    foreach (var item in Selectedsites)
                    {
                        distsiteid.Add((int)item);
                    }
                }
                bool isfournisseur = false;
                // Only a positive supplier id switches on the supplier filter.
                if(Myfournisseurid > 0)
                {
                    isfournisseur = true;
                }
               // An empty selection and a selection as large as the full lookup list both turn the
               // filter off. For example, with 4 familles and all 4 selected, isfamille is false
               // and no familleid test applies; with 2 selected, only those two ids pass.
               if(distfamilleid.Count==0 || distfamilleid.Count==familles.Count)
                {
                    isfamille = false;
                }
                if (distsousfamilleid.Count == 0 || distsousfamilleid.Count == sousfamilles.Count)
                {
                    issousfamille = false;
                }
                if (distsaisonid.Count == 0 || distsaisonid.Count == saisons.Count)
                {
                    issaison = false;
                }
                if (distrayonid.Count == 0 || distrayonid.Count == rayons.Count)
                {
                    israyon = false;
                }
                if (distsiteid.Count == 0 || distsiteid.Count == sites.Count)
                {
                    issite = false;
                }
                // Each flag turns its test into either a Contains on the id list or true, so one
                // query covers every filter combination. Nullable category4id and categoryid are
                // checked for null before the cast. ToList runs the query at this point.
                List<produit> listep = produit.GetProduitInfosolde(mycontext.produits.AsNoTracking().Where(x => x.isstock && x.ismasque == false && (isfournisseur?x.fournisseurid == Myfournisseurid:true) && (isfamille ? distfamilleid.Contains(x.familleid) : true) && (issousfamille ? distsousfamilleid.Contains(x.sousfamilleid) : true) && (issaison ? (x.category4id != null && distsaisonid.Contains((int)x.category4id)) : true) && (israyon ? (x.categoryid != null && distrayonid.Contains((int)x.categoryid)) : true) )).ToList();
                // Stock rows are summed per product id across the matching rows, giving one total
                // per product. For example, 3 at one site and 5 at another give 8. Without
                // Myproduitid these are the product's own rows, which count all its variants.
                List<stock> liste= mycontext.stocks.AsNoTracking().Where(x =>Myproduitid==null ? x.produit2id == null : x.produit2id == Myproduitid && (issite ? distsiteid.Contains(x.siteid): true)).GroupBy(v => new
                {
                    produitid = v.produitid
                }).Select(x => new stock
                {

                    produitid = x.Key.produitid,

                    qtestock = x.Sum(j => j.qtestock)

                }).ToList();
                // Left join of products with stock totals: a product with no stock row gets a null
                // m, and its qtestock becomes 0 below. Each result is a new produit with the
                // loaded fields copied and qtestock replaced by the summed total.
                var query2 = (from prod in listep
                              join detail in
                        liste on prod.produitid equals detail.produitid into Details
                              from m in Details.DefaultIfEmpty()
                              select new { prod, m }).Select(x => new produit()
                              {
                                  produitid = x.prod.produitid,
                                  produitlibelle = x.prod.produitlibelle,
                                  produitcode = x.prod.produitcode,
                                  produitlibellecourt = x.prod.produitlibellecourt,
                                  description = x.prod.description,
                                  reference = x.prod.reference,
                                  barcode2 = x.prod.barcode2,
                                  groupeid = x.prod.groupeid,
                                  groupe = x.prod.groupe,
                                  familleid = x.prod.familleid,
                                  famille = x.prod.famille,
                            sousfamille = x.prod.sousfamille,
                                  sousfamilleid = x.prod.sousfamilleid,
                                  category = x.prod.category,
                                  category2 = x.prod.category2,
                                  category3 = x.prod.category3,
                                  category4 = x.prod.category4,
                                  categoryid = x.prod.categoryid,
                                  category2id = x.prod.category2id,
                                  category3id = x.prod.category3id,
                                  category4id = x.prod.category4id,
                                  uniteid = x.prod.uniteid,
                                  unite = x.prod.unite,
                                  typeproduitid = x.prod.typeproduitid,
                                  typeproduit = x.prod.typeproduit,
                                  ht_achat = x.prod.ht_achat,
                                  ht_vente = x.prod.ht_vente,
                                  remise_vente = x.prod.remise_vente,
                                  remise_achat = x.prod.remise_achat,
                                  remise_max = x.prod.remise_max,
                                  stock_min = x.prod.stock_min,
                                  pamp = x.prod.pamp,
                                  pmarge = x.prod.pmarge,
                                  pmarque = x.prod.pmarque,
                                  coefficient = x.prod.coefficient,
                                  frais = x.prod.frais,
                                  prix_revient = x.prod.prix_revient,
                                  ttc_achat = x.prod.ttc_achat,
                                  ttc_vente = x.prod.ttc_vente,
                                  fournisseurid = x.prod.fournisseurid,
                                  fournisseur = x.prod.fournisseur,
                                  taxefamilleid = x.prod.taxefamilleid,
                                  taxefamille = x.prod.taxefamille,
                                  ismasque = x.prod.ismasque,
                                  isfidelite = x.prod.isfidelite,
                                  isvente = x.prod.isvente,
                                  isachat = x.prod.isachat,
                                  isstock = x.prod.isstock,
                                  islotachat = x.prod.islotachat,
                                  islotvente = x.prod.islotvente,
                                  isserial = x.prod.isserial,
                                  ispesable = x.prod.ispesable,
                                  isbloqueremachat = x.prod.isbloqueremachat,
                                  isbloqueremvente = x.prod.isbloqueremvente,
                                  valstock = x.prod.valstock,
                                  periodepamp = x.prod.periodepamp,
                                  equivalentid = x.prod.equivalentid,
                                  datecreation = x.prod.datecreation,
                                  datemodification = x.prod.datemodification,
                                  productiondate = x.prod.productiondate,
                                  prefixelot = x.prod.prefixelot,
                                  debutlot = x.prod.debutlot,
                                  suffixelot = x.prod.suffixelot,
                                  tvaachat = x.prod.tvaachat,
                                  tvavente = x.prod.tvavente,
                                  declinaison = x.prod.declinaison,
                                  dcachat = x.prod.dcachat,
                                  dcvente = x.prod.dcvente,
                                  fodecachat = x.prod.fodecachat,
                                  fodecvente = x.prod.fodecvente,
                                  isbloqueupdate = x.prod.isbloqueupdate,
                                  cout_revient = x.prod.cout_revient,
                                  dernachat = x.prod.dernachat,
                                  tarifid = x.prod.tarifid,
                                  tarif = x.prod.tarif,
                                  ht_vente2 = x.prod.ht_vente2,
                                  remise_vente2 = x.prod.remise_vente2,
                                  pmarge2 = x.prod.pmarge2,
                                  ttc_vente2 = x.prod.ttc_vente2,
                                  prixarrondi = x.prod.prixarrondi,
                                  qtestock = x.m != null ? x.m.qtestock : 0,
                                  qtecolisage = x.prod.qtecolisage,
                                  urlimage = x.prod.urlimage,
                                  codepromoid = x.prod.codepromoid,
                                  codepromo = x.prod.codepromo,
                                  promoactif = x.prod.promoactif,
                                  remiseduau = x.prod.remiseduau,
                                  datedebutlot = x.prod.datedebutlot,
                                  datedebutremise = x.prod.datedebutremise,
                                  datefinremise = x.prod.datefinremise,
                                  siteid = x.prod.siteid,
                                  site = x.prod.site,
                                  codebalance = x.prod.codebalance,
                                  favori = x.prod.favori,
                                  ispack = x.prod.ispack,
                                  dlcbalance = x.prod.dlcbalance,
                                  codesimilaire = x.prod.codesimilaire,
                                  nomchimique = x.prod.nomchimique,
                              });

                // With stockactif on, products whose total is 0 or below drop out, including every
                // product that had no stock row.
                if (stockactif)
                {
                    _LookUpproduits = new ObservableCollection<produit>( query2.Where(x => x.qtestock > 0));
                }
                else
                    _LookUpproduits = new ObservableCollection<produit>(query2);
                // The field is written directly, so this explicit notification is what makes
                // bindings read the new collection.
                RaisePropertyChanged("LookUpproduits");
                
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }

        [Command]
        public void generer(object obj)
        {
            try
            {
                if ((DXMessageBox.Show("Confirmation", "Voulez vous générer remise ?", System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.No))
                    return;
                // VisibleItems must be an ObservableCollection<object>; otherwise Select throws
                // and the error is shown. Rows that are not produit become null entries.
                List<produit> li = (mygrid.VisibleItems as ObservableCollection<object>).Select(x => x as produit).ToList();

                if (li == null || li.Any() == false)
                    return;

                List<produit> lie = li.Where(x => x.remise_vente2 > 0).ToList();
                if (_wd != null)
                    _wd.Close();
              
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        decimal _Myremise;
        /// <summary>
        /// Discount percentage applied by Remplir. Negative values are refused there, while 0 is
        /// accepted.
        /// </summary>
        public decimal Myremise
        {
            get
            {
                return _Myremise;
            }
            set
            {
                if (_Myremise == value)
                    return;

                _Myremise = value;
                RaisePropertyChanged("Myremise");
            }
        }
        [Command]
        public void Remplir(object obj)
        {
            try
            {
                if ((DXMessageBox.Show("Confirmation", "Voulez vous remplir les lignes affichés", System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.No))
                    return;
                if(Myremise<0)
                {
                    DXMessageBox.Show("Remise non valide");

                    return;
                }
                // Needs loadgrid to have run. With a null grid or rows that are not produit, the
                // next lines throw and the message is shown.
                var li= mygrid.VisibleItems as ObservableCollection<object>;
                var list = li.Select(x => x as produit).Select(x => x.produitid).ToList();

                if (list == null || list.Any() == false)
                    return;
                foreach (produit item in LookUpproduits.Where(x=>list.Contains( x.produitid)))
                {
                    item.remise_vente2 = Myremise;
                    // The new price is ttc_vente times (1 - percent/100), rounded to 3 decimals
                    // with Math.Round's default round-half-to-even rule. For example, ttc_vente
                    // 12.5 with Myremise 20 gives 12.5 × 0.8 = 10.000, and a raw 1.0005 rounds to
                    // 1.000.
                    item.ttc_vente2 = Math.Round(item.ttc_vente*(1-Myremise/100), 3);
                }


                // The items were changed in place, so this notification together with RefreshData
                // makes the grid show the new values.
                RaisePropertyChanged("LookUpproduits");
                mygrid.RefreshData();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }

        ObservableCollection<produit> _Listeproduits = new ();
        /// <summary>
        /// Starts as an empty collection and changes only through the setter. Remplirvendu reads
        /// it.
        /// </summary>
        public ObservableCollection<produit> Listeproduits
        {
            get
            {
                try
                {

                    return _Listeproduits;
                }
                catch (Exception)
                {

                }
                return null;
            }
            set
            {
                _Listeproduits = value;

                RaisePropertyChanged("Listeproduits");
            }
        }
        [Command]
        public void Remplirvendu(object obj)
        {
            try
            {
                foreach (produit item in Listeproduits)
                {
                }
                RaisePropertyChanged("Listeproduits");
                mygrid.RefreshData();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }
    }
}
