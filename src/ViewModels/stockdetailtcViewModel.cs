/*
 * View model for a stock-by-supplier screen that pivots each product's variant stock into a
 * size-by-colour table. The constructor picks a display layout id from the saved master views,
 * fills the supplier list from suppliers that have stock, then calls remplir_griddet.
 * remplir_griddet loads the selected supplier's stocks into ListeAllstocks, keeps one row per
 * product in Listestocks, and attaches to each product the pivot built by Getdetailtc. Getdetailtc
 * and remplir_declinaisons read quantities from ListeAllstocks, so remplir_griddet must have
 * filled it first; both also overwrite the shared mydata and gridwidth. Commands receive grids and
 * a panel from the view, and most members swallow exceptions, keeping whatever state was already
 * set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Mvvm;
using System.Collections.ObjectModel;
using Galvalia.Model;
using Syncfusion.UI.Xaml.Grid;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Galvalia.Views;
using System.Windows.Controls.Primitives;
using System.Dynamic;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
namespace Galvalia.ViewModels
{
    public class stockdetailtcViewModel : ViewModelBase
    {
        /// <summary>
        /// Shared data context behind every query in this class; it is created on first read and
        /// replaced by Refresch.
        /// </summary>
        private departmentContext _context;
        protected departmentContext mycontext
        {
            // Lazy creation: the first read makes the context and later reads reuse it, so
            // entities stay cached until the context is replaced.
            get => _context ?? (_context = new departmentContext());
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }
        /// <summary>
        /// Starts true; the setter skips equal values, so bindings are notified only on a real
        /// change.
        /// </summary>
        private bool _isBusy = true;

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (value == _isBusy)
                    return;

                _isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }


        /// <summary>
        /// Setter-level state: _is_first and refrechcolumns gate the Messenger broadcast in
        /// Myviewid, and _view caches the last master-view lookup.
        /// </summary>
        public virtual List<string> Listprint { get; set; }
        int _Myviewid;
        masterview _Selectedview;
        List<masterview> _view;
        bool _is_first = true;
        bool refrechcolumns = true;

        stock _Selectedstock;

        ObservableCollection<fournisseur> _Listefournisseurs = new ObservableCollection<fournisseur>();

        ObservableCollection<stock> _Listestocks = new ObservableCollection<stock>();
        public stockdetailtcViewModel()
        {
            try
            {

                #region Galvalia.Model.masterview Myview

                // The default view is preferred and the standard view is the fallback. Lookupviews
                // queries again on every read and returns null if the query throws; a null list
                // leaves Myviewid at 0.
                masterview _Myview = Lookupviews?.Where(x => x.isdefault == true).FirstOrDefault();

                if (_Myview != null)
                {
                    // The default view wins; the standard view below is looked up only when no
                    // default exists.
                    Myviewid = _Myview.masterviewid;
                }
                else
                {
                    masterview _newmyview = Lookupviews?.Where(x => x.standard == true).FirstOrDefault();
                    if (_newmyview != null)
                    {
                        Myviewid = _newmyview.masterviewid;
                        RaisePropertyChanged("Myviewid");
                    }

                }

                #endregion

                // Supplier ids taken from the stock records, deduplicated, then used to filter the
                // supplier table, so only suppliers that actually have stock are listed.
                var distfrs = stock.GetstockInfofrs(mycontext.stocks).Select(x => x.fournisseur.fournisseurid).Distinct();
                if (distfrs != null)
                {
                    _Listefournisseurs = new ObservableCollection<fournisseur>(mycontext.fournisseurs.Where(x => distfrs.Contains(x.fournisseurid)));

                }
                else
                {
                    _Listefournisseurs.Clear();
                }
                RaisePropertyChanged("Listefournisseurs");

                // At this point Selectedfournisseur has not been set, so remplir_griddet takes its
                // else branch and Listestocks starts empty until a supplier is chosen and Editfrs
                // or Refresch runs.
                remplir_griddet();

            }
            catch (Exception)
            { }

        }
        /// <summary>
        /// Id of the layout applied to the grid; the setter always notifies, and it broadcasts
        /// "Myviewrefrech" only when both _is_first is false and refrechcolumns is true.
        /// </summary>
        public int Myviewid
        {
            get { return _Myviewid; }
            set
            {
                _Myviewid = value;
                RaisePropertyChanged("Myviewid");
                if (!_is_first && refrechcolumns)
                {
                    Messenger.Default.Send<string>("Myviewrefrech");
                }
            }
        }
        public masterview Selectedview
        {
            get { return _Selectedview; }
            set
            {
                _Selectedview = value;

                RaisePropertyChanged("Selectedview");
            }
        }
        /// <summary>
        /// Each read queries the context again for the "stockdetailtcView" master views and caches
        /// the result in _view; a failed query yields null instead of an exception.
        /// </summary>
        public List<masterview> Lookupviews
        {
            get
            {
                try
                {
                    _view = mydbinit.GetListMasterview("stockdetailtcView", mycontext);
                    return _view;
                }
                catch (Exception)
                { }
                return null;
            }
            set
            {
                _view = value;
                this.RaisePropertyChanged(x => x.Lookupviews);

            }
        }
        private void Inpc_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
        }
       
        public int Mytypeid { get; set; }
        public long? Myclientid { get; set; }
        public long? Myfournisseurid { get; set; }

        public long Mydocumentid { get; set; }
        public string Mylibelle { get; set; }
        public string Mydescription { get; set; }
      
        public DateTime Mydate { get; set; }


        /// <summary>
        /// The setter returns early on the same reference, so re-selecting a row raises no
        /// notification.
        /// </summary>
        public stock Selectedstock
        {

            get { return _Selectedstock; }
            set
            {
                if (_Selectedstock == value)
                    return;

                _Selectedstock = value;
                RaisePropertyChanged("Selectedstock");
            }
        }
        /// <summary>
        /// Rows of the last pivot built; each call to Getdetailtc or remplir_declinaisons replaces
        /// it with a new collection.
        /// </summary>
        public ObservableCollection<object> mydata { get; set; }
        public double gridwidth { get; set; }
        public double panelwidth { get; set; }

        public IQueryable<taille> LookUptailles { get; set; }
        public bool Showtaillecouleur { get; set; }

        /// <summary>
        /// Builds a size-by-colour pivot for the given variants and adds a
        /// tailleCouleurDecliaisonStk control showing it to the captured StackPanel. Column keys
        /// here are size ids as text, unlike Getdetailtc, which uses size labels. A null list
        /// reaches the Select near the end and throws into the catch, so no control is added.
        /// </summary>
        public void remplir_declinaisons(List<produit2> list_produit2)
        {

            try
            {
                gridwidth = 10;
                mydata = new ObservableCollection<object>();


                System.Collections.Generic.IEnumerable<int> listetailles;
                var lookupcouleur = mycontext.couleurs;
                LookUptailles = mycontext.tailles;

                if (list_produit2 != null && list_produit2.Any())
                {
                    // Sizes are ordered by the variant's ordree field before deduplication, so
                    // columns keep that order; colours follow ascending variant id.
                    listetailles = list_produit2.OrderBy(p => p.ordree).Select(p => p.tailleid).Distinct();
                    var listecouleurs = list_produit2.OrderBy(p => p.produit2id).Select(p => p.couleurid).Distinct();
                    Dictionary<int, string> lookupcouleurlib = lookupcouleur.ToDictionary(s => s.couleurid, s => s.couleurlibelle);
                    Dictionary<int, string> lookuptaillelib = LookUptailles.ToDictionary(s => s.tailleid, s => s.taillelibelle);
                    Dictionary<int, string> lookupcouleurref = lookupcouleur.ToDictionary(s => s.couleurid, s => s.couleurcode);


                    foreach (var uu in listecouleurs)
                    {
                        IDictionary<string, object> eo = new ExpandoObject();
                        eo["couleurid"] = uu;
                        if (lookupcouleurlib.ContainsKey(uu))
                        {
                            eo["couleur"] = lookupcouleurlib[uu];
                        }
                        else
                        {
                            eo["couleur"] = "inconnu";
                        }
                        if (lookupcouleurref.ContainsKey(uu))
                        {
                            eo["couleurcode"] = lookupcouleurref[uu];
                        }
                        foreach (var tt in listetailles)
                        {
                            // A size with no variant for this colour gets no key at all, leaving
                            // that cell empty, but still widens the grid.
                            if (list_produit2.Where(p => p.tailleid == tt && p.couleurid == uu).FirstOrDefault() != null)
                            {
                                long myproduit2id = list_produit2.Where(p => p.tailleid == tt && p.couleurid == uu).FirstOrDefault().produit2id;
                                // Quantity comes from ListeAllstocks, so remplir_griddet must
                                // already have loaded the matching stock for this variant.
                                var qtestock = ListeAllstocks.Where(x => x.produit2id == myproduit2id).FirstOrDefault().qtestock;

                                // Math.Round with 0 digits uses banker's rounding: 12.6 gives 13,
                                // 12.5 gives 12.
                                eo[tt.ToString()] = Math.Round(qtestock, 0);
                            }
                            gridwidth += 10;
                        }

                        mydata.Add(eo as ExpandoObject);
                    }
                }
                RaisePropertyChanged("gridwidth");
                // With more than one row, the first row whose couleurid equals -1 is dropped; a
                // single-row table keeps it.
                if (mydata.Count > 1)
                {

                    dynamic result = null;
                    foreach (var row in mydata)
                    {
                        IDictionary<string, object> idd = row as IDictionary<string, object>;
                        if (idd.Contains(new KeyValuePair<string, object>("couleurid", -1)))
                        {
                            result = idd as ExpandoObject;
                            break;
                        }
                    }
                    if (result != null) mydata.Remove(result);

                }

                // gridwidth is still 10 plus 10 per colour-size pair: 2 colours by 3 sizes gives
                // 70, so panelwidth becomes 220.
                panelwidth = gridwidth + 150;

                listetailles = list_produit2.Select(x => x.tailleid).Distinct();

                // gridwidth is then replaced by a width based on the count of distinct sizes from
                // mycalcul.Count, times 100 plus 100.
                gridwidth = (100 * mycalcul.Count(listetailles)) + 100;

                RaisePropertyChanged("gridwidth");

                // The control receives the size lookup and the pivot rows, and binds to this view
                // model.
                mytaillecouleurdec = new tailleCouleurDecliaisonStk(LookUptailles, mydata) { DataContext = this };

                mytaillecouleurdec.VerticalAlignment = VerticalAlignment.Stretch;
                mytaillecouleurdec.HorizontalAlignment = HorizontalAlignment.Stretch;


                // The control is added only after Getgridclinaisons has captured the panel;
                // otherwise it is built but not shown.
                if (myStackPanel != null && mytaillecouleurdec != null)
                {
                    myStackPanel.Children.Add(mytaillecouleurdec);
                }

            }
            catch (Exception)
            {
            }

        }
        tailleCouleurDecliaisonStk mytaillecouleurdec;



        fournisseur mySelectedfournisseur;
        public fournisseur Selectedfournisseur
        {
            get { return mySelectedfournisseur; }
            set
            {
                if (mySelectedfournisseur == value) return;
                mySelectedfournisseur = value;
                RaisePropertyChanged("Selectedfournisseur");
            }
        }


        fournisseur myCurrentItem;
        /// <summary>
        /// Setting null prepares a blank new supplier: ISNEW becomes true, fields reset and the
        /// date becomes now. This reset runs even when the current item is already null, before the
        /// equality check returns. A non-null item becomes Selectedfournisseur with ISNEW false.
        /// </summary>
        public fournisseur MyCurrentItem
        {
            get { return myCurrentItem; }
            set
            {
                if (value == null)
                {
                    ISNEW = true;
                    Selectedfournisseur = new fournisseur();
                    Mylibelle = "";
                    Mydescription = "";
                    Tilefournisseur = "Nouveau fournisseur";
                    Mydate = DateTime.Now;
                    this.RaisePropertyChanged(x => x.Mydate);
                    this.RaisePropertyChanged(x => x.Mylibelle);
                    this.RaisePropertyChanged(x => x.Mydescription);
                }
                if (myCurrentItem == value)
                    return;
                myCurrentItem = value;
                this.RaisePropertyChanged(x => x.MyCurrentItem);
                if (myCurrentItem != null)
                {
                    try
                    {
                        ISNEW = false;
                        Selectedfournisseur = MyCurrentItem;
                    }
                    catch (Exception)
                    {
                    }

                }
            }
        }

        public virtual string TileEdit { get; set; }
        public virtual string Tilefournisseur { get; set; }
        public virtual bool ISNEW { get; set; }

        [Command]
        public void Newfournisseur(object obj)
        {
            try
            {
                MyCurrentItem = null;
                ISNEW = true;
                this.RaisePropertyChanged(x => x.MyCurrentItem);
            }
            catch (Exception)
            {
            }
        }
        SfDataGrid mygrid2;
        [Command]
        public void loadgrid2(object obj)
        {
            try
            {
                if (obj != null)
                {
                    mygrid2 = (obj as SfDataGrid);
                }
            }
            catch (Exception)
            {
            }
        }
        SfDataGrid mygrid;
        [Command]
        public void loadgrid(object obj)
        {
            try
            {
                if (obj != null)
                {
                    mygrid = (obj as SfDataGrid);
                }
            }
            catch (Exception)
            {
            }
        }


        StackPanel myStackPanel;
        bool isfirst = true;
        [Command]
        public void Getgridclinaisons(object obj)
        {
            if (!isfirst)
                return ;
            if (obj != null)
            {
                myStackPanel = (obj as StackPanel);
                isfirst = false;
            }
        }

        SfDataGrid griddynamique;
        [Command]
        public void loadgridtc(object obj)
        {
            try
            {
                if (obj != null)
                {
                    griddynamique = (obj as SfDataGrid);
                }
            }
            catch (Exception)
            {
            }
        }

        #region Gridview
        [Command]
        public void ConfigMasterView(string classename)
        {
            try
            {
                string code_udc = "EditMasterView" + classename;

                var _detailMasterViewModel = detailMasterViewModel.Create(null, classename, code_udc);

                _detailMasterViewModel.ParentViewModel = this;
                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new EditMasterView(null) { DataContext = _detailMasterViewModel }, "MasterView" + classename, code_udc));
            }
            catch (Exception ex)
            {
                DXMessageBox.Show("Ereur", ex.Message, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }

        }


      
        #endregion
        /// <summary>
        /// Loads every stock of the selected supplier's products into ListeAllstocks, keeps one
        /// stock per product in Listestocks, and fills each product's detailstocktc with its
        /// size-by-colour pivot. A null supplier empties Listestocks instead.
        /// </summary>
        void remplir_griddet()
        {
            try
            {
                if (Selectedfournisseur != null)
                {

                    ListeAllstocks = new ObservableCollection<stock>(stock.GetstockInfo(mycontext.stocks.Where(x => x.produit.fournisseurid == Selectedfournisseur.fournisseurid)));

                    // Grouping by produitid keeps the first stock of each product as the row shown
                    // in the main grid.
                    var stocksparproduit = ListeAllstocks.GroupBy(x => x.produitid).Select(g => new dm<stock>(g.FirstOrDefault()));
                    if (stocksparproduit != null)
                    {

                        var stocksdistincts = stocksparproduit.Select(x => x.disttocks).Distinct();
                        _Listestocks = new ObservableCollection<stock>(stocksdistincts);


                        var produitall = ListeAllstocks.Where(x => x.produit2 != null).Select(x => x.produit2).ToList();


                        if (ListeAllstocks.Where(x => x.produit2 != null).Any())
                        {
                           

                            if (ListeAllstocks.Where(x => x.produit2 != null).Any())
                            {
                                // The loop runs once per variant stock, so a product with N
                                // variants has its pivot rebuilt N times from the same variant
                                // list; the last result is kept.
                                foreach (var item in ListeAllstocks.Where(x => x.produit2 != null).Select(x => x.produit2).ToList())
                                {
                                    var variantes = ListeAllstocks.Where(x => x.produitid == item.produitid).Select(x => x.produit2).ToList();
                                    // Each Getdetailtc call returns a new collection, so products
                                    // do not share pivot rows even though mydata is overwritten.
                                    _Listestocks.Where(x => x.produitid == item.produitid).FirstOrDefault().detailstocktc = Getdetailtc(variantes);

                                }
                            }
                        }
                    }
                }
                else
                {
                    _Listestocks.Clear();
                }

                RaisePropertyChanged("Listestocks");

            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Builds the pivot rows for a product's variants: one ExpandoObject per colour with keys
        /// "couleurid", "couleur" (or "inconnu" when the colour is unknown), optional
        /// "couleurcode", and one key per size label holding the rounded stock. Two colours by two
        /// sizes give two rows and gridwidth 10 + 4 × 10 = 50. On an empty or null list, or on
        /// failure, the rows built so far are returned.
        /// </summary>
        public ObservableCollection<object> Getdetailtc(List<produit2> list_produit2)
        {

            try
            {
                gridwidth = 10;
                mydata = new ObservableCollection<object>();


                var lookupcouleur = mycontext.couleurs;
                LookUptailles = mycontext.tailles;


                if (list_produit2 != null && list_produit2.Any())
                {
                    // Sizes are sorted by ordree and colours by variant id before deduplication,
                    // which sets the column and row order of the table.
                    var listetailles = list_produit2.OrderBy(p => p.ordree).Select(p => p.tailleid).Distinct();
                    var listecouleurs = list_produit2.OrderBy(p => p.produit2id).Select(p => p.couleurid).Distinct();
                    Dictionary<int, string> lookupcouleurlib = lookupcouleur.ToDictionary(s => s.couleurid, s => s.couleurlibelle);
                    Dictionary<int, string> lookuptaillelib = LookUptailles.ToDictionary(s => s.tailleid, s => s.taillelibelle);
                    Dictionary<int, string> lookupcouleurref = lookupcouleur.ToDictionary(s => s.couleurid, s => s.couleurcode);


                    foreach (var uu in listecouleurs)
                    {
                        IDictionary<string, object> eo = new ExpandoObject();
                        eo["couleurid"] = uu;
                        if (lookupcouleurlib.ContainsKey(uu))
                        {
                            eo["couleur"] = lookupcouleurlib[uu];
                        }
                        else
                        {
                            eo["couleur"] = "inconnu";
                        }
                        if (lookupcouleurref.ContainsKey(uu))
                        {
                            eo["couleurcode"] = lookupcouleurref[uu];
                        }
                        foreach (var tt in listetailles)
                        {
                            if (list_produit2.Where(p => p.tailleid == tt && p.couleurid == uu).FirstOrDefault() != null)
                            {
                                long myproduit2id = list_produit2.Where(p => p.tailleid == tt && p.couleurid == uu).FirstOrDefault().produit2id;
                                var qtestock = ListeAllstocks.Where(x => x.produit2id == myproduit2id).FirstOrDefault().qtestock;


                                // The column key is the size label from the size table, so two
                                // sizes sharing a label write to the same key and the later one
                                // overwrites the earlier.
                                string mytaille = LookUptailles.Where(x => x.tailleid == tt).FirstOrDefault().taillelibelle;
                                eo[mytaille.ToString()] = Math.Round(qtestock, 0);
                            }
                            gridwidth += 10;
                        }

                        mydata.Add(eo as ExpandoObject);
                    }
                }
                RaisePropertyChanged("gridwidth");
                // As in remplir_declinaisons, with more than one row the first row whose couleurid
                // is -1 is removed.
                if (mydata.Count > 1)
                {

                    dynamic result = null;
                    foreach (var row in mydata)
                    {
                        IDictionary<string, object> idd = row as IDictionary<string, object>;
                        if (idd.Contains(new KeyValuePair<string, object>("couleurid", -1)))
                        {
                            result = idd as ExpandoObject;
                            break;
                        }
                    }
                    if (result != null) mydata.Remove(result);
                }
            }
            catch (Exception)
            {
            }
            return mydata;
        }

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

        [Command]
        public void Editfrs(object obj)
        {
            try
            {
                // Reloads the grid for whichever supplier Selectedfournisseur holds; the parameter
                // is not read.
                remplir_griddet();

            }
            catch (Exception)
            { }
        }
        [Command]
        public void Edit(object obj) 
        {

        }
        [Command]
        public void MyClose(object obj)
        {
            try
            {

                // Removes the open tab registered under "stockdetailtcView" from the main menu.
                DevAVDbViewModel.DefaultMenu.RemoveByid("stockdetailtcView");
            }
            catch (Exception)
            {
            }
        }

        public ObservableCollection<fournisseur> Listefournisseurs
        {
            get
            {
                try
                {
                    return _Listefournisseurs;
                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {
                _Listefournisseurs = value;

                RaisePropertyChanged("Listefournisseurs");
            }
        }


        /// <summary>
        /// Every stock of the selected supplier, one per variant; the pivot builders read
        /// quantities from here by produit2id.
        /// </summary>
        ObservableCollection<stock> ListeAllstocks { get; set; }



        /// <summary>
        /// One stock per product for the main grid, each carrying its pivot in detailstocktc;
        /// remplir_griddet replaces the collection and raises "Listestocks" itself.
        /// </summary>
        public ObservableCollection<stock> Listestocks
        {
            get
            {
                try
                {
                    return _Listestocks;
                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {
                _Listestocks = value;

                RaisePropertyChanged("Listestocks");
            }
        }

    }
}
