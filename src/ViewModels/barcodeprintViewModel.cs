/*
 * Builds the list of products to print barcode labels for, lets the user set a label count per
 * product, and expands that list into one barcodeprint record per label. The list is filled at
 * construction, either from the product table or from a parameter dictionary whose document lines
 * are joined against the database and sorted by ordre. The view supplies its report preview
 * control through ViewLoaded and its grid through Getgridprint. Remplirproduct, Resetproduct and
 * MyPrint all read that grid, so Getgridprint must have run before them. Choosing a current
 * product renders a one-product preview from a stored report template, and assigning Listeproduits
 * merges products into the print list.
 */
using DevExpress.Mvvm.DataAnnotations;
using Galvalia.Model;
using Galvalia.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using System.Windows;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Galvalia.Views;
using FastReport;
using FastReport.Preview;
using DevExpress.Xpf.Grid;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.ViewModels
{
    /// <summary>
    /// Queries go through one lazily created departmentContext. The bound collection is
    /// Listeprintproduits, and each entry's qtebarcode holds the number of labels wanted for it.
    /// </summary>
    public class barcodeprintViewModel : ViewModelBase
    {
        #region Constructor, Destructor
        /// <summary>
        /// Backing field for mycontext. It stays null until the first query, and Refresch replaces
        /// it.
        /// </summary>
        private departmentContext _context;
        /// <summary>
        /// OnParameterChanged runs before the docid check. When docid is null, the list loaded
        /// below replaces whatever the parameters produced, so a parameter-driven list is kept only
        /// when a docid is passed. Any exception here is swallowed, which leaves the print list as
        /// the empty collection it was initialised to.
        /// </summary>
        public barcodeprintViewModel(Dictionary<string, object> parametre = null, string docid = null,bool issolde = false)
        {
            try
            {
                remplir_griddet();

                // ISSEARCH is a plain auto property, so the change is announced by hand right
                // after it is set.
                ISSEARCH = true;
                Issolde = issolde;
                RaisePropertyChanged("ISSEARCH");
                // Runs the dictionary handling before the default load, so the parameter keys are
                // processed during construction as well.
                OnParameterChanged(parametre);
                if (docid == null)
                {
                    // In size/colour mode the whole produits table is loaded as tracked entities,
                    // with no masked filter and no GetProduitbarcode projection.
                    if (mydbinit.Istaillecouleur)
                    {
                        var listeproduitctview = mycontext.produitctviews.ToList();
                        var listeproduit = mycontext.produits.ToList();
                        _Listeprintproduits = new ObservableCollection<produit>(listeproduit);
                        RaisePropertyChanged("Listeprintproduits");
                    }
                    else
                    {
                        // Otherwise only products whose ismasque is false are read, untracked and
                        // shaped by GetProduitbarcode, and then materialised into the bound
                        // collection.
                        _Listeprintproduits = new ObservableCollection<produit>(
                            produit.GetProduitbarcode(mycontext.produits.AsNoTracking().Where(x => x.ismasque == false)).ToList());
                    }
                    RaisePropertyChanged("Listeprintproduits");
                }

            }
            catch (Exception)
            {

            }

        }
        /// <summary>
        /// Creates a context on first read and reuses it afterwards, so every query in this view
        /// model shares one context until Refresch assigns a new one through the setter.
        /// </summary>
        protected departmentContext mycontext
        {
            get { return _context ?? (_context = new Model.departmentContext()); }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }
        #endregion
        #region Propriete        
        /// <summary>
        /// Starts true, and the setter raises no notification when the value is unchanged.
        /// </summary>
        private bool _isBusy = true;
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (value == _isBusy) return;

                _isBusy = value;

                RaisePropertyChanged("IsBusy");
            }
        }
        /// <summary>
        /// Set to false once ViewLoaded has stored a preview control, so later ViewLoaded calls are
        /// ignored.
        /// </summary>
        private bool _isfirst = true;

        /// <summary>
        /// A new Report is created each time a non-null current item is chosen, and CurrentReport
        /// exposes the latest one.
        /// </summary>
        private FastReport.Report m_FReport;
        protected FastReport.Report CurrentReport { get { return m_FReport; } }
        private bool _showsearch = true;
        /// <summary>
        /// Preview surface captured by ViewLoaded. MyCurrentItem assigns it to the report before
        /// Show.
        /// </summary>
        private PreviewControl _myreviewcontrol;
        /// <summary>
        /// Label count that Remplirproduct writes into qtebarcode for every visible row.
        /// </summary>
        private int _mynombre;
        private int _Mymodeleid;
        private string _Selectedimprimante;
        private masterreport _Selectedmodele;
        /// <summary>
        /// Rows shown in the print grid. Each row's qtebarcode is the number of labels MyPrint
        /// generates for it.
        /// </summary>
        private ObservableCollection<produit> _Listeprintproduits = new ObservableCollection<produit>();
        /// <summary>
        /// Staging collection. Its setter moves new items into the print list and then empties it.
        /// </summary>
        private ObservableCollection<produit> _Listeproduits = new ObservableCollection<produit>();
        private produit mySelectedItem;
        private produit myCurrentItem;
        private RelayCommand _savecarnetchequeCommand;
        /// <summary>
        /// Grid captured by Getgridprint. Remplirproduct, Resetproduct and MyPrint dereference it,
        /// so while it is null they throw inside their try blocks and end in their catch handlers.
        /// </summary>
        private GridControl mygrid;
        /// <summary>
        /// Passed to every barcodesearch dialog this view model opens.
        /// </summary>
        public bool Issolde { get; set; }
        #endregion
        #region Command

        /// <summary>
        /// Keeps the first non-null argument as the preview control. A non-PreviewControl argument
        /// becomes null through the as cast, but it still clears _isfirst, so no later call can
        /// replace it.
        /// </summary>
        [Command]
        public void ViewLoaded(object obj)
        {
            try
            {
                if (!_isfirst) return;
                if (obj != null)
                {
                    _myreviewcontrol = obj as PreviewControl;
                    _isfirst = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Only a Dictionary&lt;string, object&gt; is processed. It hides the search (which turns
        /// Showproduct into a no-op) and handles the keys myprodfbl, myprodsolde, myprodffact and
        /// mynumero, ignoring any other key. Each list key builds a new print list, so when several
        /// are present the last one enumerated wins. Exceptions are rethrown, and during
        /// construction they land in the constructor's catch.
        /// </summary>
        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);
            try
            {
                if (parameter != null && parameter is Dictionary<string,object>)
                {
                    // The Showsearch setter raises nothing, so the notification follows here.
                    Showsearch = false;
                    RaisePropertyChanged("Showsearch");
                    foreach (var param in parameter as Dictionary<string, object>)
                    {
                        // The value must be a List<detfbl>. The as cast yields null for any other
                        // type, and the Select below then throws an ArgumentNullException.
                        if (param.Key == "myprodfbl") 
                        {
                            // In size/colour mode the labels come from two sources: lines pointing
                            // at a variant (produit2id set) and lines for products without
                            // variants.
                            if (mydbinit.Istaillecouleur)
                            {
                                var myprodfbl = param.Value as List<detfbl>;

                                // Distinct product ids from the lines, used to restrict the
                                // product query to the products the document mentions.
                                var disttprod = myprodfbl.Select(x => x.produitid).ToList().Distinct();
                                // Distinct variant ids, taken only from lines whose produit2id has
                                // a value, used to restrict the variant query.
                                var disttprod2 = myprodfbl.Where(x => x.produit2id.HasValue).Select(x => x.produit2id).ToList().Distinct();
                                // Builds a query only; nothing runs against the database until the
                                // Any and ToList calls below.
                                IQueryable<produit> imyprod1 = produit.GetProduitbarcode(mycontext.produits.AsNoTracking()
                                    .Where(x => disttprod.Contains(x.produitid)));
                                // The lambda parameter is a non-nullable id while the list holds
                                // long? values; the id converts implicitly to long? so that
                                // Contains compares matching types.
                                IQueryable<produit2> imyprod2 = produit2.GetProduit2Info(mycontext.produit2s.AsNoTracking().Where(x => disttprod2.Contains(x.produit2id)));

                                // using join with NEW
                                var list = imyprod2
                                .Join(imyprod1,
                                     l1 => l1.produitid,
                                     l2 => l2.produitid,
                                     (l1, l2) => new
                                     {
                                         l1,
                                         l2
                                     })
                                .Join(myprodfbl,
                                     h => h.l1.produit2id,
                                     l3 => l3.produit2id,
                                     (h, l3) => new produit()
                                     {
                                         produitid = h.l1.produit2id,
                                         barcode2 = h.l1.barcode2,
                                         sousfamilleid = h.l2.sousfamilleid,
                                         sousfamille = h.l2.sousfamille,
                                         familleid = h.l2.familleid,
                                         famille = h.l2.famille,
                                         category2id = h.l2.category2id,
                                         category2 = h.l2.category2,
                                         category4id = h.l2.category4id,
                                         category4 = h.l2.category4,
                                         ht_vente = h.l2.ht_vente,
                                         ht_vente2 = h.l2.ht_vente2,
                                         ttc_vente = h.l2.ttc_vente,
                                         ttc_vente2 = h.l2.ttc_vente2,
                                         ht_achat = h.l2.ht_achat,
                                         ttc_achat = h.l2.ht_achat,
                                         tvaachat = h.l2.tvaachat,
                                         tvavente = h.l2.tvavente,
                                         reference = h.l2.reference,
                                         produitcode = h.l2.produitcode,
                                         produitlibelle = h.l2.produitlibelle,
                                         qtebarcode = l3.qte,
                                         ordre = l3.ordre,
                                         taillelibelle = h.l1.taillelibelle,
                                         couleurlibelle = h.l1.couleurlibelle,
                                         produitlibellecourt = h.l2.produitcode,
                                     });

                                // The variant query is joined to its parent product on produitid
                                // and then to the document lines on produit2id. These are inner
                                // joins, so a line whose variant or product is not found yields no
                                // row, and two lines for one variant yield two rows. Each row
                                // takes its id, barcode2, size and colour from the variant, its
                                // prices and labels from the product, and qtebarcode and ordre
                                // from the line. Example: a line with produit2id 7 and qte 3 gives
                                // a row with produitid 7 and qtebarcode 3.
                                List<produit> listeprod = new List<produit>();
                                // Any and ToList each evaluate the joined query.
                                if (list.Any()) listeprod.AddRange(list.ToList());
                                // Lines are also matched to products whose declinaison is false.
                                // Products flagged declinaison are excluded here, so their lines
                                // reach the list only through the variant join above.
                                var imypord1 = imyprod1.Where(x => x.declinaison == false)
                                 .Join(myprodfbl,
                                     l2 => l2.produitid,
                                     l1 => l1.produitid,
                                     (l2, l1) => new produit()
                                     {
                                         produitid = l2.produitid,
                                         barcode2 = l2.barcode2,
                                         sousfamilleid = l2.sousfamilleid,
                                         sousfamille = l2.sousfamille,
                                         familleid = l2.familleid,
                                         famille = l2.famille,
                                         category2id = l2.category2id,
                                         category2 = l2.category2,
                                         category4id = l2.category4id,
                                         category4 = l2.category4,
                                         ht_vente = l2.ht_vente,
                                         ht_vente2 = l2.ht_vente2,
                                         ttc_vente = l2.ttc_vente,
                                         ttc_vente2 = l2.ttc_vente2,
                                         ht_achat = l2.ht_achat,
                                         ttc_achat = l2.ht_achat,
                                         tvaachat = l2.tvaachat,
                                         tvavente = l2.tvavente,
                                         reference = l2.reference,
                                         produitcode = l2.produitcode,
                                         produitlibelle = l2.produitlibelle,
                                         qtebarcode = l1.qte,
                                         ordre = l1.ordre,
                                         taillelibelle = l2.taillelibelle,
                                         couleurlibelle = l2.couleurlibelle,
                                         produitlibellecourt = l2.produitcode,
                                     });
                                if (imypord1.Any()) listeprod.AddRange(imypord1.ToList());
                                // Both sets are merged and ordered by the line's ordre, so the
                                // labels follow the order of the document lines rather than the
                                // order of the two joins.
                                _Listeprintproduits = new ObservableCollection<produit>(listeprod.OrderBy(x => x.ordre));
                                RaisePropertyChanged("Listeprintproduits");
                            }
                            else
                            {
                                // Without size/colour there is a single inner join on produitid,
                                // so each line whose product exists gives one row carrying that
                                // line's qte and ordre.
                                var myprodfbl = param.Value as List<detfbl>;
                                var disttprod = myprodfbl.Select(x => x.produitid).ToList().Distinct();
                                IQueryable<produit> imyprod1 = produit.GetProduitbarcode(mycontext.produits.AsNoTracking()
                                    .Where(x => disttprod.Contains(x.produitid)));
                                var imyprod3 = imyprod1.Join(myprodfbl,
                                   l2 => l2.produitid, l1 => l1.produitid, (l2, l1) => new produit()
                                   {
                                       produitid = l2.produitid,
                                       barcode2 = l2.barcode2,
                                       sousfamilleid = l2.sousfamilleid,
                                       sousfamille = l2.sousfamille,
                                       familleid = l2.familleid,
                                       famille = l2.famille,
                                       category2id = l2.category2id,
                                       category2 = l2.category2,
                                       category4id = l2.category4id,
                                       category4 = l2.category4,
                                       ht_vente = l2.ht_vente,
                                       ht_vente2 = l2.ht_vente2,
                                       ttc_vente = l2.ttc_vente,
                                       ttc_vente2 = l2.ttc_vente2,
                                       ht_achat = l2.ht_achat,
                                       ttc_achat = l2.ht_achat,
                                       tvaachat = l2.tvaachat,
                                       tvavente = l2.tvavente,
                                       reference = l2.reference,
                                       produitcode = l2.produitcode,
                                       produitlibelle = l2.produitlibelle,
                                       qtebarcode = l1.qte,
                                       ordre = l1.ordre,
                                       taillelibelle = l2.taillelibelle,
                                       couleurlibelle = l2.couleurlibelle,
                                       produitlibellecourt = l2.produitcode,
                                   });                                
                                // Sorting by ordre keeps the grid in document-line order.
                                _Listeprintproduits = new ObservableCollection<produit>(imyprod3.OrderBy(x => x.ordre));
                                RaisePropertyChanged("Listeprintproduits");
                            }

                        }
                        // The value is expected to be a ready List<produit>, which is used as is
                        // and only sorted by ordre. Both mode branches do the same thing.
                        if (param.Key == "myprodsolde")
                        {
                            if (mydbinit.Istaillecouleur)
                            {
                                var myprodfbl = param.Value as List<produit>;                             
                                
                                _Listeprintproduits = new ObservableCollection<produit>(myprodfbl.OrderBy(x => x.ordre));
                                RaisePropertyChanged("Listeprintproduits");
                            }
                            else
                            {
                                var myprodfbl = param.Value as List<produit>;

                                _Listeprintproduits = new ObservableCollection<produit>(myprodfbl.OrderBy(x => x.ordre));
                                RaisePropertyChanged("Listeprintproduits");
                            }
                        }

                        // Same handling as myprodfbl, but for a List<detffacture>. A value of any
                        // other type becomes null through the as cast and throws on the first
                        // Select.
                        if (param.Key == "myprodffact")
                        {
                            if (mydbinit.Istaillecouleur)
                            {
                                // The size/colour branch repeats the two-part variant and
                                // plain-product build from the myprodfbl case.
                                var myprodfbl = param.Value as List<detffacture>;

                                // Distinct product ids from the lines, used to restrict the
                                // product query.
                                var disttprod = myprodfbl.Select(x => x.produitid).ToList().Distinct();
                                // Distinct non-null variant ids, used to restrict the variant
                                // query.
                                var disttprod2 = myprodfbl.Where(x => x.produit2id.HasValue).Select(x => x.produit2id).ToList().Distinct();
                                IQueryable<produit> imyprod1 = produit.GetProduitbarcode(mycontext.produits.AsNoTracking()
                                    .Where(x => disttprod.Contains(x.produitid)));
                                IQueryable<produit2> imyprod2 = produit2.GetProduit2Info(mycontext.produit2s.AsNoTracking().Where(x => disttprod2.Contains(x.produit2id)));

                                // using join with NEW
                                var list = imyprod2
                                .Join(imyprod1,
                                     l1 => l1.produitid,
                                     l2 => l2.produitid,
                                     (l1, l2) => new
                                     {
                                         l1,
                                         l2
                                     })
                                .Join(myprodfbl,
                                     h => h.l1.produit2id,
                                     l3 => l3.produit2id,
                                     (h, l3) => new produit()
                                     {
                                         produitid = h.l1.produit2id,
                                         barcode2 = h.l1.barcode2,
                                         sousfamilleid = h.l2.sousfamilleid,
                                         sousfamille = h.l2.sousfamille,
                                         familleid = h.l2.familleid,
                                         famille = h.l2.famille,
                                         category2id = h.l2.category2id,
                                         category2 = h.l2.category2,
                                         category4id = h.l2.category4id,
                                         category4 = h.l2.category4,
                                         ht_vente = h.l2.ht_vente,
                                         ht_vente2 = h.l2.ht_vente2,
                                         ttc_vente = h.l2.ttc_vente,
                                         ttc_vente2 = h.l2.ttc_vente2,
                                         ht_achat = h.l2.ht_achat,
                                         ttc_achat = h.l2.ht_achat,
                                         tvaachat = h.l2.tvaachat,
                                         tvavente = h.l2.tvavente,
                                         reference = h.l2.reference,
                                         produitcode = h.l2.produitcode,
                                         produitlibelle = h.l2.produitlibelle,
                                         qtebarcode = l3.qte,
                                         ordre = l3.ordre,
                                         taillelibelle = h.l1.taillelibelle,
                                         couleurlibelle = h.l1.couleurlibelle,
                                         produitlibellecourt = h.l2.produitcode,
                                     });

                                List<produit> listeprod = new List<produit>();
                                // The variant rows, matched on produit2id, are added first.
                                if (list.Any()) listeprod.AddRange(list.ToList());
                                // Rows for products whose declinaison is false are matched on
                                // produitid and added after the variant rows.
                                var imypord1 = imyprod1.Where(x => x.declinaison == false)
                                 .Join(myprodfbl,
                                     l2 => l2.produitid,
                                     l1 => l1.produitid,
                                     (l2, l1) => new produit()
                                     {
                                         produitid = l2.produitid,
                                         barcode2 = l2.barcode2,
                                         sousfamilleid = l2.sousfamilleid,
                                         sousfamille = l2.sousfamille,
                                         familleid = l2.familleid,
                                         famille = l2.famille,
                                         category2id = l2.category2id,
                                         category2 = l2.category2,
                                         category4id = l2.category4id,
                                         category4 = l2.category4,
                                         ht_vente = l2.ht_vente,
                                         ht_vente2 = l2.ht_vente2,
                                         ttc_vente = l2.ttc_vente,
                                         ttc_vente2 = l2.ttc_vente2,
                                         ht_achat = l2.ht_achat,
                                         ttc_achat = l2.ht_achat,
                                         tvaachat = l2.tvaachat,
                                         tvavente = l2.tvavente,
                                         reference = l2.reference,
                                         produitcode = l2.produitcode,
                                         produitlibelle = l2.produitlibelle,
                                         qtebarcode = l1.qte,
                                         ordre = l1.ordre,
                                         taillelibelle = l2.taillelibelle,
                                         couleurlibelle = l2.couleurlibelle,
                                         produitlibellecourt = l2.produitcode,
                                     });
                                if (imypord1.Any()) listeprod.AddRange(imypord1.ToList());
                                // The merged rows are ordered by the line's ordre.
                                _Listeprintproduits = new ObservableCollection<produit>(listeprod.OrderBy(x => x.ordre));
                                RaisePropertyChanged("Listeprintproduits");
                            }
                            else
                            {
                                // The non-size/colour branch uses one join on produitid, and each
                                // matching line gives one row.
                                var myprodfbl = param.Value as List<detffacture>;
                                var disttprod = myprodfbl.Select(x => x.produitid).ToList().Distinct();
                                IQueryable<produit> imyprod1 = produit.GetProduitbarcode(mycontext.produits.AsNoTracking()
                                    .Where(x => disttprod.Contains(x.produitid)));
                                var imyprod3 = imyprod1.Join(myprodfbl,
                                   l2 => l2.produitid, l1 => l1.produitid, (l2, l1) => new produit()
                                   {
                                       produitid = l2.produitid,
                                       barcode2 = l2.barcode2,
                                       sousfamilleid = l2.sousfamilleid,
                                       sousfamille = l2.sousfamille,
                                       familleid = l2.familleid,
                                       famille = l2.famille,
                                       category2id = l2.category2id,
                                       category2 = l2.category2,
                                       category4id = l2.category4id,
                                       category4 = l2.category4,
                                       ht_vente = l2.ht_vente,
                                       ht_vente2 = l2.ht_vente2,
                                       ttc_vente = l2.ttc_vente,
                                       ttc_vente2 = l2.ttc_vente2,
                                       ht_achat = l2.ht_achat,
                                       ttc_achat = l2.ht_achat,
                                       tvaachat = l2.tvaachat,
                                       tvavente = l2.tvavente,
                                       reference = l2.reference,
                                       produitcode = l2.produitcode,
                                       produitlibelle = l2.produitlibelle,
                                       qtebarcode = l1.qte,
                                       ordre = l1.ordre,
                                       taillelibelle = l2.taillelibelle,
                                       couleurlibelle = l2.couleurlibelle,
                                       produitlibellecourt = l2.produitcode,
                                   });
                                // Ordered by ordre before being bound.
                                _Listeprintproduits = new ObservableCollection<produit>(imyprod3.OrderBy(x => x.ordre));
                                RaisePropertyChanged("Listeprintproduits");
                            }

                        }

                        // Sets the window title to the fixed prefix followed by the value's text.
                        // A null value throws at ToString, and that exception is rethrown.
                        if (param.Key == "mynumero")
                        {
                            TileEdit = "Impression Etiquette Code à barre : " + param.Value.ToString();

                            RaisePropertyChanged("TileEdit");
                        }

                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        private void Inpc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {


        }

        /// <summary>
        /// Raises the change on every set, even when the value is unchanged.
        /// </summary>
        public int Mynombre
        {
            get { return _mynombre; }
            set
            {
                _mynombre = value;
                RaisePropertyChanged("Mynombre");
            }

        }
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
        /// Read by Showproduct to decide whether the search dialog may open. The setter raises no
        /// notification, so callers raise it themselves.
        /// </summary>
        public bool Showsearch
        {
            get { return _showsearch; }
            set
            {
                _showsearch = value;
            }
        }
        public string Myimprimante
        {
            get;
            set;
        }
        /// <summary>
        /// Raises the change on every set.
        /// </summary>
        public string Selectedimprimante
        {
            get
            {
                return _Selectedimprimante;
            }
            set
            {
                _Selectedimprimante = value;
                RaisePropertyChanged("Selectedimprimante");
            }
        }
        /// <summary>
        /// Raises the change on every set.
        /// </summary>
        public masterreport Selectedmodele
        {
            get
            {
                return _Selectedmodele;
            }
            set
            {
                _Selectedmodele = value;
                RaisePropertyChanged("Selectedmodele");
            }
        }
        public virtual bool ISSEARCH { get; set; }
        /// <summary>
        /// Returns early on the same reference, so reselecting a row raises nothing.
        /// </summary>
        public produit MySelectedItem
        {
            get { return mySelectedItem; }
            set
            {
                if (mySelectedItem == value)
                    return;
                mySelectedItem = value;
                this.RaisePropertyChanged(x => x.MySelectedItem);
            }
        }
        /// <summary>
        /// Every assignment, even one repeating the current value, first resets datedebut to the
        /// first day of the current month and datefin to the last day. In a 30-day month that gives
        /// day 1 and day 30.
        /// </summary>
        public produit MyCurrentItem
        {
            get { return myCurrentItem; }
            set
            {
                datedebut = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).Date;
                datefin = datedebut.Value.AddMonths(1).AddDays(-1);
                // A null value sets ISNEW before the equality check, so clearing an already empty
                // selection still sets it.
                if (value == null)
                {
                    ISNEW = true;
                    RaisePropertyChanged("Myid");
                }

                if (myCurrentItem == value)
                    return;
                myCurrentItem = value;
                this.RaisePropertyChanged(x => x.MyCurrentItem);

                // A non-null item switches the view to tab index 1 and renders a label preview for
                // that product alone.
                if (myCurrentItem != null)
                {
                    try
                    {
                        Mytabselect = 1;
                        this.RaisePropertyChanged(x => x.Mytabselect);

                        // The template is the masterreports row whose libelle is barcodemodele1.
                        // If that row is missing, the method returns and no preview is drawn.
                        masterreport modeledocument = mycontext.masterreports.Where(x => x.libelle == "barcodemodele1").FirstOrDefault();
                        if (modeledocument == null) return;
                        
                        // Initialiser l'objet pour FastReport                        
                        m_FReport = new FastReport.Report();
                        // The report data is one master object holding the company and a
                        // collection with only the current product. It is registered as
                        // MasterreportDB before the template text is loaded.
                        MyMasterObjectSource mymaster = new MyMasterObjectSource();
                        List<MyMasterObjectSource> mylist = new List<MyMasterObjectSource>();
                        ObservableCollection<produit> produits = new ObservableCollection<produit>();
                        produits.Add(MyCurrentItem);

                        mymaster.mysociete = mydbinit.mysociete;
                        mymaster.produits = produits;                        
                        mylist.Add(mymaster);
                        CurrentReport.RegisterData(mylist, "MasterreportDB");
                        CurrentReport.LoadFromString(modeledocument.texteformat);
                        // Routes the output to the control captured in ViewLoaded.
                        CurrentReport.Preview = _myreviewcontrol;
                        CurrentReport.Show();
                    }
                    catch (Exception)
                    { }
                }

            }
        }
        /// <summary>
        /// Tab index; MyCurrentItem sets it to 1 and notifies by hand.
        /// </summary>
        public virtual int Mytabselect { get; set; }
        public virtual carnetcheque Selectedcarnetcheque { get; set; }
        public virtual string TileEdit { get; set; }
        public virtual string TileEditcheques { get; set; }
        public virtual bool ISNEW { get; set; }
        public RelayCommand SavecarnetchequeCommand
        {
            get { return _savecarnetchequeCommand; }
            set
            {
                _savecarnetchequeCommand = value;
            }
        }
        public bool CommandEnabled { get; set; }
        private bool Busy;

        /// <summary>
        /// Returns false when no carnetcheque is selected, when its numero is null or empty, or
        /// when Busy is set. Otherwise it returns true.
        /// </summary>
        private bool MyCanExecutePredicate()
        {
            if (Selectedcarnetcheque == null || string.IsNullOrEmpty(Selectedcarnetcheque.numero) || Busy)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        /// <summary>
        /// Does nothing once a parameter dictionary has hidden the search. Otherwise it opens
        /// barcodesearch modally with Issolde and no label list, and passes this view model as the
        /// dialog's parent view model.
        /// </summary>
        [Command]
        public void Showproduct()
        {
            try
            {
                if (!Showsearch) return;
                barcodesearch search = new barcodesearch(Issolde, null);
                search.DataContext.SetParentViewModel(this);
                search.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Ignores zero or negative counts. For each row the grid currently shows (after its
        /// filtering), every print-list entry with the same produitid gets qtebarcode set to
        /// Mynombre. Example: Mynombre 5 with only ids 3 and 8 visible sets both to 5 and leaves
        /// the hidden rows unchanged.
        /// </summary>
        [Command]
        public void Remplirproduct()
        {
            try
            {
                if (Mynombre <= 0) return;
                // VisibleItems is cast to ObservableCollection<object>. If it is some other type,
                // the cast yields null and Select throws, which ends in the message box.
                var listeuniqueselect = (mygrid.VisibleItems as ObservableCollection<object>).Select(x => x as produit).ToList();
                var listeview = listeuniqueselect.Select(x => x.produitid);
                foreach (var item in Listeprintproduits.Where(x => listeview.Contains(x.produitid)))
                {
                    item.qtebarcode = Mynombre;
                }
                RaisePropertyChanged("Listeprintproduits");
                // The property notification is followed by RefreshData, which makes the grid
                // redraw the edited quantities.
                mygrid.RefreshData();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Sets qtebarcode to zero for each print-list entry whose id is among the visible grid
        /// rows and whose current count is above zero. Hidden rows keep their counts.
        /// </summary>
        [Command]
        public void Resetproduct()
        {
            try
            {
                var listeuniqueselect = (mygrid.VisibleItems as ObservableCollection<object>).Select(x => x as produit).ToList();

                var listeview = listeuniqueselect.Select(x => x.produitid);
                foreach (var item in _Listeprintproduits.Where(x => x.qtebarcode > 0 && listeview.Contains(x.produitid)))
                {
                    item.qtebarcode = 0;
                }
                RaisePropertyChanged("Listeprintproduits");
                mygrid.RefreshData();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Stores the grid passed from the view. An argument of another type becomes null through
        /// the as cast.
        /// </summary>
        [Command]
        public void Getgridprint(object obj)
        {
            try
            {
                if (obj != null)
                {
                    mygrid = obj as GridControl;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Expands the chosen rows into one barcodeprint record per label and opens barcodesearch
        /// with that list. Any exception is swallowed, so a failure shows nothing.
        /// </summary>
        [Command]
        public void MyPrint(object obj)
        {
            try
            {
                List<produit> iprintliste = new List<produit>();
                // The selection is used only when more than one row is selected. With a single
                // selected row, or none, every visible row is printed.
                if (mygrid.SelectedItems != null && mygrid.SelectedItems.Count > 1)
                {
                    iprintliste = (mygrid.SelectedItems as ObservableCollection<object>).Select(x => x as produit).ToList();
                }
                else
                {
                    iprintliste = (mygrid.VisibleItems as ObservableCollection<object>).Select(x => x as produit).ToList();
                }
                ObservableCollection<barcodeprint> barcodeprints = new ObservableCollection<barcodeprint>();
                foreach (var itemx in iprintliste)
                {
                    // Counts down from qtebarcode, so a count of zero or below adds nothing.
                    // Example: row A with 2 and row B with 3 give five records, in the order A, A,
                    // B, B, B.
                    for (int i = Convert.ToInt32(itemx.qtebarcode); i > 0; i--)
                    {
                        // The record takes its price from ttc_vente and its discount from
                        // remiseduau.
                        barcodeprints.Add(new barcodeprint()
                        {
                            produitid = itemx.produitid,
                            produitcode = itemx.produitcode,
                            produitlibelle = itemx.produitlibelle,
                            produitlibellecourt = itemx.produitlibellecourt,
                            taillelibelle = itemx.taillelibelle,
                            couleurlibelle = itemx.couleurlibelle,
                            prixttc = itemx.ttc_vente,
                            remise = itemx.remiseduau,
                            barcode2 = itemx.barcode2,
                            reference = itemx.reference
                        });
                    }
                }

                barcodesearch s = new barcodesearch(Issolde, barcodeprints.ToList());
                s.ShowDialog();
            }
            catch (Exception)
            {
            }
        }
        private void remplir_griddet()
        {
        }

        /// <summary>
        /// Swaps in a new context, so later queries read fresh data. The print list that is already
        /// loaded stays as it is.
        /// </summary>
        [Command]
        public void Refresch()
        {
            try
            {
                mycontext = new departmentContext();
                remplir_griddet();

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Asks DevAVDbViewModel.DefaultMenu to remove the entry with id barcodeprintView. Any
        /// error is ignored.
        /// </summary>
        [Command]
        public void MyClose(object obj)
        {
            try
            {
                DevAVDbViewModel.DefaultMenu.RemoveByid("barcodeprintView");
            }
            catch (Exception)
            { }
        }

        #endregion
        public virtual DateTime? dateecheance { get; set; }
        /// <summary>
        /// Set together with datefin by the MyCurrentItem setter.
        /// </summary>
        public virtual DateTime? datedebut { get; set; }
        public virtual DateTime? datefin { get; set; }

        /// <summary>
        /// The grid's item source. The setter replaces the whole collection and notifies.
        /// </summary>
        public ObservableCollection<produit> Listeprintproduits
        {
            get
            {
                try
                {
                    return _Listeprintproduits;
                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {
                _Listeprintproduits = value;

                RaisePropertyChanged("Listeprintproduits");
            }
        }
        /// <summary>
        /// Assigning here merges the items into the print list instead of keeping them. When the
        /// print list is empty, every incoming item is added, duplicates included. Otherwise only
        /// items whose produitid is not yet present are added. An empty collection changes nothing,
        /// and a null one throws inside the try and is swallowed.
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
                try
                {
                    if(_Listeproduits.Any())
                    {
                        if(_Listeprintproduits == null || !_Listeprintproduits.Any())
                        {
                            foreach (var item in _Listeproduits)
                            {
                                _Listeprintproduits.Add(item);
                            }
                        }
                        else
                        {
                            // The filter is lazy and reads the print list again for each item
                            // while items are being added, so repeated ids in the incoming set are
                            // also dropped. Example: print ids {1,2} with incoming {2,3,3} adds 3
                            // once.
                            var liste = _Listeproduits.Where(x => !_Listeprintproduits.Select(v => v.produitid).Contains(x.produitid));
                            foreach (var item in liste)
                            {
                                _Listeprintproduits.Add(item);
                            }
                        }
                        // _Listeproduits is the same instance the caller assigned, so the caller's
                        // collection is emptied too.
                        _Listeproduits.Clear();
                        RaisePropertyChanged("Listeprintproduits");
                        RaisePropertyChanged("Listeproduits");
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
