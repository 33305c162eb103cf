/*
 * Code-behind for a WPF stock-state screen that uses itself as its own DataContext, so the XAML
 * binds straight to these properties. At construction it picks a saved grid layout ("master
 * view"). When the grid loads, `loadgrid2` applies that layout's columns, totals and sort order
 * from the database. The user narrows the data through a filter dialog, the Validate button or the
 * search box. `Consulter` turns the current selections into a `filterproduit`, awaits the stock
 * service, deserializes the JSON reply and replaces `detetatstocks`. The print button sends the
 * grid's visible rows to the "etatstocks" report, and `isloading` keeps overlapping `Consulter`
 * runs from starting.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Galvalia.Model;
using Galvalia.ViewModels;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using DevExpress.Mvvm;
using DevExpress.Xpf.Editors;

namespace Galvalia.Views
{
    public partial class etatstockView : INotifyPropertyChanged
    {
        private static ProgressDialog pb = null;
        private static readonly object SyncRoot = new object();
        departmentContext _context;
        /// <summary>
        /// Creates one `departmentContext` on first read and reuses it, so every lookup, layout
        /// query and product search in this view goes through the same context; assigning a new one
        /// replaces it and notifies bindings.
        /// </summary>
        public departmentContext mycontext { get { return _context ?? (_context = new departmentContext()); } set { _context = value; RaisePropertyChanged("mycontext"); } }

        bool _ISBUSY = true;

        /// <summary>
        /// Stays true until `loadgrid2` runs once. While it is true, setting `Myviewid` only
        /// notifies and does not broadcast "Myviewrefrech", so the constructor's initial choice of
        /// layout triggers no refresh.
        /// </summary>
        bool _is_first = true;
        /// <summary>
        /// When false, later `Myviewid` changes skip the refresh broadcast even after the grid has
        /// loaded.
        /// </summary>
        bool refrechcolumns = true;

        private int _currentProgress;
        private bool _ProgressVisibility;
        readonly BackgroundWorker worker;
        readonly ICommand instigateWorkCommand;

        ObservableCollection<client> _LookUpclients = new ObservableCollection<client>();
        ObservableCollection<fournisseur> _LookUpfournisseurs = new ObservableCollection<fournisseur>();
        ObservableCollection<produit> _LookUpproduits = new ObservableCollection<produit>();

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Replaced by a fresh indicator at the start of every `Consulter` call; it is shown just
        /// before the service request and closed on every exit path.
        /// </summary>
        productupdateIndicator Progressindicator = new productupdateIndicator();
       
        /// <summary>
        /// Picks the starting layout from `Lookupviews`, which queries the database. A layout
        /// flagged `isdefault` wins; otherwise the first `standard` layout is used. If neither
        /// exists, or the query fails and the exception is swallowed, `Myviewid` stays 0.
        /// </summary>
        public etatstockView()
        {
            try
            {
                this.InitializeComponent();
                this.DataContext = this;
                // The null-conditional is needed because the `Lookupviews` getter returns null
                // when its query throws.
                var getdefault = Lookupviews?.Where(x => x.isdefault).FirstOrDefault();
                if (getdefault != null)
                {
                    Myviewid = getdefault.masterviewid;
                }
                else
                {
                    var getstandart = Lookupviews?.Where(x => x.standard).FirstOrDefault();
                    if (getstandart != null)
                    {
                        Myviewid = getstandart.masterviewid;
                        RaisePropertyChanged("Myviewid");
                    }

                }



            }
            catch (Exception)
            {

            }
        }
        public ICommand InstigateWorkCommand
        {
            get { return this.instigateWorkCommand; }
        }

        /// <summary>
        /// Resets the progress UI after background work: it hides the progress display, sets
        /// progress back to 0 and notifies `ISBUSY` so bound controls re-read their state.
        /// </summary>
        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                _ProgressVisibility = false;
                RaisePropertyChanged("ProgressVisibility");
                CurrentProgress = 0;
                RaisePropertyChanged("CurrentProgress");
                _ISBUSY = true;
                RaisePropertyChanged("ISBUSY");

            }
            catch (Exception ex)
            {
                ISBUSY = true;
                RaisePropertyChanged("ISBUSY");
            }

        }

        /// <summary>
        /// The getter is inverted with respect to its name: it returns true when there is no worker
        /// or the worker is idle, so it reads as "controls may be used". The setter changes only
        /// `_ISBUSY` and notifies, and the getter never reads that field.
        /// </summary>
        public bool ISBUSY
        {
            get { return this.worker == null ? true : !this.worker.IsBusy; }
            set
            {
                if (_ISBUSY != value)
                {
                    _ISBUSY = value;
                    RaisePropertyChanged("ISBUSY");
                }
            }
        }
        public int CurrentProgress
        {
            get { return _currentProgress; }
            private set
            {
                if (_currentProgress != value)
                {
                    _currentProgress = value;
                    RaisePropertyChanged("CurrentProgress");
                }
            }
        }
        public bool ProgressVisibility
        {
            get { return _ProgressVisibility; }
            private set
            {
                if (_ProgressVisibility != value)
                {
                    _ProgressVisibility = value;
                    RaisePropertyChanged("ProgressVisibility");
                }
            }
        }

        /// <summary>
        /// Copies the worker's percentage into `CurrentProgress`, whose setter notifies only when
        /// the value actually changes.
        /// </summary>
        void ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            CurrentProgress = e.ProgressPercentage;
        }
        private ObservableCollection<object> selectedfamilles;
        /// <summary>
        /// Empty collections are stored as null, so `Consulter` can treat null as "no family
        /// filter". For example, clearing every family in the dialog stores null, not an empty
        /// collection.
        /// </summary>
        public ObservableCollection<object> Selectedfamilles
        {
            get { return selectedfamilles; }
            set
            {
                if (value == null || value.Count() == 0)
                {
                    selectedfamilles = null;
                    RaisePropertyChanged("Selectedfamilles");
                    return;
                }
                else if (value.Count() != 0)
                {
                    selectedfamilles = value;
                    RaisePropertyChanged("Selectedfamilles");
                }

            }
        }
        private ObservableCollection<object> selectedsousfamilles;
        /// <summary>
        /// Same normalization as `Selectedfamilles`: null or empty is stored as null, meaning no
        /// sub-family filter.
        /// </summary>
        public ObservableCollection<object> Selectedsousfamilles
        {
            get { return selectedsousfamilles; }
            set
            {

                if (value == null || value.Count() == 0)
                {
                    selectedsousfamilles = null;
                    RaisePropertyChanged("Selectedsousfamilles");
                    return;
                }
                else if (value.Count() != 0)
                {
                    selectedsousfamilles = value;
                    RaisePropertyChanged("Selectedsousfamilles");
                }
            }
        }
        private ObservableCollection<object> selectedcategorys;
        /// <summary>
        /// Unlike the other selection setters, an empty non-null collection is ignored here and the
        /// previous value is kept. `Filtrer` therefore converts an empty selection to null before
        /// assigning it.
        /// </summary>
        public ObservableCollection<object> Selectedcategorys
        {
            get { return selectedcategorys; }
            set
            {
                if (value == null)
                {
                    selectedcategorys = value;
                    RaisePropertyChanged("Selectedcategorys");
                    return;
                }
                else if (value.Count() != 0)
                {
                    selectedcategorys = value;
                    RaisePropertyChanged("Selectedcategorys");
                }
            }
        }

        private ObservableCollection<object> selectedcategory4s;
        /// <summary>
        /// Null or empty is stored as null, meaning no category4 filter.
        /// </summary>
        public ObservableCollection<object> Selectedcategory4s
        {
            get { return selectedcategory4s; }
            set
            {
                if (value == null || value.Count() == 0)
                {
                    selectedcategory4s = null;
                    RaisePropertyChanged("Selectedcategory4s");
                    return;
                }
                else if (value.Count() != 0)
                {
                    selectedcategory4s = value;
                    RaisePropertyChanged("Selectedcategory4s");
                }
            }
        }

        private produit _SelectedProduct;

        /// <summary>
        /// The reference-equality check avoids redundant notifications. The search box handler sets
        /// this before calling `Consulter` so that `Consulter`'s mandatory-filter check passes.
        /// </summary>
        public produit SelectedProduct
        {
            get { return _SelectedProduct; }
            set
            {
                if (_SelectedProduct == value) return;
                _SelectedProduct = value;
                RaisePropertyChanged("SelectedProduct");
            }
        }

        private fournisseur _SelectedFournisseur;

        public fournisseur SelectedFournisseur
        {
            get { return _SelectedFournisseur; }
            set
            {
                if (_SelectedFournisseur == value) return;
                _SelectedFournisseur = value;
                RaisePropertyChanged("SelectedFournisseur");
            }
        }

        List<object> selectedsites;
        /// <summary>
        /// `Consulter` casts every element to `site` to collect site ids, and printing uses only
        /// the first element's `libelle`. The setter always notifies, even when the same list is
        /// assigned again.
        /// </summary>
        public List<object> Selectedsites
        { get { return selectedsites; } set { selectedsites = value; RaisePropertyChanged("Selectedsites"); } }


        public virtual long? Myproduitid { get; set; }
        public virtual long? Myfournisseurid { get; set; }
  


        ObservableCollection<etatstock> _detetatstocks;
        /// <summary>
        /// `Consulter` writes the backing field directly and then raises the notification, so the
        /// bound grid gets each new result set at once.
        /// </summary>
        public ObservableCollection<etatstock> detetatstocks
        {
            get
            {
                try
                {
                    return _detetatstocks
                    ;
                }
                catch (Exception)
                {

                }
                return null;
            }
            set
            {
                _detetatstocks = value;
                RaisePropertyChanged("detetatstocks");
            }
        }



        int _Myviewid;
        /// <summary>
        /// Always notifies. After the first grid load, when `refrechcolumns` is true, it also
        /// broadcasts the string "Myviewrefrech" on the DevExpress default messenger.
        /// </summary>
        public int Myviewid
        {
            get { return _Myviewid; }
            set
            {
                _Myviewid = value;
                RaisePropertyChanged("Myviewid");
                if (!_is_first)
                {
                    if (refrechcolumns)
                    {
                        Messenger.Default.Send("Myviewrefrech");
                    }

                }
            }
        }


        private masterview _Selectedview;

        public masterview Selectedview
        {
            get { return _Selectedview; }
            set { _Selectedview = value; RaisePropertyChanged("Selectedview"); }
        }

        List<masterview> _view;
        /// <summary>
        /// Each read queries the layouts registered under "etatstockView" through
        /// `mydbinit.GetListMasterview`, so a value assigned through the setter is overwritten on
        /// the next read. It returns null if the query throws.
        /// </summary>
        public List<masterview> Lookupviews
        {
            get
            {
                try
                {

                    _view = mydbinit.GetListMasterview("etatstockView", mycontext);
                    return _view;


                }
                catch (Exception)
                {

                }
                return null;

            }
            set { _view = value; RaisePropertyChanged("Lookupviews"); }


        }
        /// <summary>
        /// Caches the grid after the first load so that `Affectcolumns` runs only once, even if the
        /// grid's Loaded event fires again.
        /// </summary>
        DevExpress.Xpf.Grid.GridControl mygrid;
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void loadgrid2(object obj)
        {
            try
            {
                if (mygrid == null)
                {
                    mygrid = this.gridControl;
                    Affectcolumns(gridControl, Myviewid, "etatstockView");
                }
                _is_first = false;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

        }

        public virtual List<Column> Columns { get; set; }
        /// <summary>
        /// Loads the layout record for `viewid` and configures the grid: search panel, auto-filter
        /// row and summary row, then one `Column` per visible detail row in `ordree` order. It then
        /// adds count and sum totals, replaces the sort order when sorting is allowed, pins the
        /// first grid column and publishes `Columns`. A missing layout or any exception leaves the
        /// grid unchanged.
        /// </summary>
        public void Affectcolumns(DevExpress.Xpf.Grid.GridControl griddata, int viewid, string classename)
        {
            try
            {

                masterview myview = mydbinit.GetMasterview(classename, viewid, mycontext);
                if (myview != null)
                {
                    griddata.View.ShowSearchPanelMode = myview.allowfiltermulticolumn ? DevExpress.Xpf.Grid.ShowSearchPanelMode.Always : DevExpress.Xpf.Grid.ShowSearchPanelMode.Never;
                    // Maps the stored position code to an alignment: 0 is Center, 1 is Stretch, 2
                    // is Right, and any other value (for example 3) is Left.
                    griddata.View.SearchPanelHorizontalAlignment = myview.filtermulticolumnposition == 0 ? System.Windows.HorizontalAlignment.Center : myview.filtermulticolumnposition == 1 ? System.Windows.HorizontalAlignment.Stretch : myview.filtermulticolumnposition == 2 ? System.Windows.HorizontalAlignment.Right : System.Windows.HorizontalAlignment.Left;
                    (griddata.View as DevExpress.Xpf.Grid.TableView).ShowAutoFilterRow = myview.hidefilterrow ? false : true;
                    (griddata.View as DevExpress.Xpf.Grid.TableView).ShowTotalSummary = myview.showsummary;
                    // `showcriteria` is passed as the last `Column` argument for numeric, date and
                    // string columns; boolean columns always get false there.
                    var view = myview.showcriteria ? true : false;
                    // `AsNoTracking` reads the detail rows without attaching them to the shared
                    // context. Hidden rows are skipped entirely, so they get no column.
                    var getcolumns = mycontext.masterviewdets.AsNoTracking().Where(x => x.masterviewid == viewid && x.visible == true).OrderBy(x => x.ordree).ToList();
                    var cols = new List<Column>();
                    foreach (var item in getcolumns)
                    {
                        // Column types are matched on the stored .NET type name string. Any name
                        // not listed, such as "System.Int32", falls through to a string column.
                        if (item.coltype == "System.Int64")
                        {
                            cols.Add(new Column(item.libelle, item.caption, FieldTypes.Int, item.displayformat, item.largeur, item.minlargeur, item.maxlargeur, item.istotal, view));
                        }
                        else if (item.coltype == "System.Decimal")
                        {
                            // Decimal columns fall back to a three-decimal grouped format when no
                            // display format is stored.
                            cols.Add(new Column(item.libelle, item.caption, FieldTypes.Decimal, !string.IsNullOrEmpty(item.displayformat) ? item.displayformat : "{0:### ### ##0.000}", item.largeur, item.minlargeur, item.maxlargeur, item.istotal, view));
                        }
                        else if (item.coltype == "System.Boolean")
                        {
                            // Boolean columns are never totals, whatever `istotal` says.
                            cols.Add(new Column(item.libelle, item.caption, FieldTypes.Bool, item.displayformat, item.largeur, item.minlargeur, item.maxlargeur, false, false));
                        }
                        else if (item.coltype == "System.DateTime")
                        {
                            // Date columns default to day/month/year and are never totals.
                            cols.Add(new Column(item.libelle, item.caption, FieldTypes.Date, !string.IsNullOrEmpty(item.displayformat) ? item.displayformat : "dd/MM/yyyy", item.largeur, item.minlargeur, item.maxlargeur, false, view));
                        }
                        else
                        {
                            cols.Add(new Column(item.libelle, item.caption, FieldTypes.String, item.displayformat, item.largeur, item.minlargeur, item.maxlargeur, item.istotal, view));
                        }


                    }
                    this.Columns = cols;
                    if (myview.showsummary)
                    {
                        // The row count goes on the first non-total column. For example, with
                        // columns Ref, Qty (total) and Value (total), Ref shows the count while
                        // Qty and Value show sums formatted with their own `Mask`.
                        var totalcol = cols.Where(x => !x.Istotal).FirstOrDefault();
                        if (totalcol != null)
                        {
                            griddata.TotalSummary.Add(new DevExpress.Xpf.Grid.GridSummaryItem { SummaryType = DevExpress.Data.SummaryItemType.Count, FieldName = (totalcol.FieldName), DisplayFormat = "{0}" });
                        }

                        foreach (var total in cols.Where(x => x.Istotal))
                        {

                            griddata.TotalSummary.Add(new DevExpress.Xpf.Grid.GridSummaryItem { SummaryType = DevExpress.Data.SummaryItemType.Sum, FieldName = (total.FieldName), DisplayFormat = total.Mask });

                        }

                    }
                    if (myview.allowSorting)
                    {
                        // Sort entries are applied in `ordree` order, so the first entry is the
                        // primary key. A `tritype` of "Ascending" sorts ascending and any other
                        // value sorts descending.
                        var masterviewtrie = myview.masterviewtrie;
                        if (masterviewtrie != null)
                        {
                            // Existing sorting is cleared first so that the layout's order fully
                            // replaces whatever the grid had.
                            griddata.ClearSorting();
                            foreach (var item in masterviewtrie.OrderBy(x => x.ordree).ToList())
                            {

                                var info = new DevExpress.Xpf.Grid.GridSortInfo(item.libelle, item.tritype == "Ascending" ? System.ComponentModel.ListSortDirection.Ascending : System.ComponentModel.ListSortDirection.Descending);
                                griddata.SortInfo.Add(info);
                            }
                        }
                    }
                    // Pins the first grid column to the left only when the grid already holds
                    // columns at this point.
                    if (griddata.Columns.Count > 0)
                    {
                        griddata.Columns[0].Fixed = DevExpress.Xpf.Grid.FixedStyle.Left;
                    }

                    // `Columns` is an auto-property that does not notify, so bindings learn of the
                    // new list only here, after all setup is done.
                    RaisePropertyChanged("Columns");
                }
            }
            catch (Exception)
            {

            }
        }





        ObservableCollection<Model.site> _sites;
        /// <summary>
        /// Each read builds a new collection from the whole sites table, so a value assigned
        /// through the setter is replaced on the next read. It returns null if the query throws.
        /// </summary>
        public ObservableCollection<Model.site> sites
        {
            get
            {
                try
                {
                    _sites = new ObservableCollection<Model.site>(mycontext.sites);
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
        ObservableCollection<category> _categorys;
        /// <summary>
        /// Re-queried on every read, like `sites`; it feeds the rayon choices in the filter dialog.
        /// </summary>
        public ObservableCollection<category> categorys
        {
            get
            {
                try
                {
                    _categorys = new ObservableCollection<category>(mycontext.categories);
                    return _categorys;
                }
                catch (Exception)
                {

                }
                return null;
            }
            set
            {
                _categorys = value;
                RaisePropertyChanged("categorys");
            }
        }

        ObservableCollection<category4> _category4s;
        /// <summary>
        /// Re-queried on every read; it feeds the saison choices in the filter dialog.
        /// </summary>
        public ObservableCollection<category4> category4s
        {
            get
            {
                try
                {
                    _category4s = new ObservableCollection<category4>(mycontext.categories4);
                    return _category4s;
                }
                catch (Exception)
                {

                }
                return null;
            }
            set
            {
                _category4s = value;
                RaisePropertyChanged("category4s");
            }
        }


        ObservableCollection<sousfamille> _sousfamilles;
        /// <summary>
        /// Re-queried on every read from the sub-family table.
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

        ObservableCollection<famille> _familles;
        /// <summary>
        /// Re-queried on every read from the family table.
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
        /// Each read builds a fresh list through `client.GetclientInfo` with false as its second
        /// argument, so the dialog always gets current rows. It returns null on failure.
        /// </summary>
        public ObservableCollection<client> LookUpclients
        {
            get
            {
                try
                {
                    return new ObservableCollection<client>(client.GetclientInfo(mycontext.clients, false));
                }
                catch (Exception)
                {


                }
                return null;
            }
            set
            {
                _LookUpclients = value;
                RaisePropertyChanged("LookUpclients");
            }
        }
        /// <summary>
        /// Each read builds a fresh supplier list through `fournisseur.GetfournisseurInfo`.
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
        /// Each read builds a fresh product list through `produit.GetProduitInfo2`.
        /// </summary>
        public ObservableCollection<produit> LookUpproduits
        {
            get
            {
                try
                {
                    return new ObservableCollection<produit>(produit.GetProduitInfo2(mycontext.produits));
                }
                catch (Exception)
                {


                }
                return null;
            }
            set
            {
                _LookUpproduits = value;
                RaisePropertyChanged("LookUpproduits");
            }
        }



        /// <summary>
        /// `Consulter` converts a non-null value before passing it on as a lower bound. Null leaves
        /// that side of the date range open.
        /// </summary>
        public virtual DateTime? datedebut { get; set; }
        public virtual DateTime? datefin { get; set; }
        public virtual DateTime? heuredebut { get; set; }
        public virtual DateTime? heurefin { get; set; }
        /// <summary>
        /// Holds a readable summary that `Consulter` builds, for example "Produit : X || Famille :
        /// AB || Fournisseur : Y". Being an auto-property, it sends no change notification.
        /// </summary>
        public string CurrentFiltre { get; set; }

        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Filtrer()
        {
            try
            {

                var ff = new journalproduitfilter1(LookUpproduits, LookUpclients, LookUpfournisseurs, familles, sousfamilles, SelectedProduct, null, SelectedFournisseur, Selectedfamilles, Selectedsousfamilles, categorys, category4s,Selectedcategorys,Selectedcategory4s);
                var result = ff.ShowDialog();

                if (result.HasValue && result.Value)
                {



                    // The casts give null when nothing is selected, which clears the product or
                    // supplier filter.
                    SelectedProduct = ((produit)ff.lookproduct.SelectedItem);
                    SelectedFournisseur = (fournisseur)ff.lookfournisseur.SelectedItem;
                    Selectedfamilles = ff.Lookfamille.SelectedItems;
                    Selectedsousfamilles = ff.Looksousfamille.SelectedItems;
                    // Empty rayon and saison selections are turned into null here, because
                    // `Selectedcategorys` ignores empty collections.
                    Selectedcategorys = ff.Lookrayon.SelectedItems == null || ff.Lookrayon.SelectedItems.Count == 0 ? null : ff.Lookrayon.SelectedItems;
                    Selectedcategory4s = ff.Looksaison.SelectedItems == null || ff.Looksaison.SelectedItems.Count == 0 ? null : ff.Looksaison.SelectedItems;
                    CurrentFiltre = "";
                    Consulter(null);
                }



            }
            catch (Exception ex)
            {
                DXMessageBox.Show("Ereur", ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
            }


        }
        /// <summary>
        /// `async void`, so callers cannot await it and any exception is handled inside. `obj` can
        /// carry a product id from the search box; otherwise the search text is looked up again.
        /// The method requires at least one filter, builds a `filterproduit` and awaits the stock
        /// service. The JSON reply replaces `detetatstocks`.
        /// </summary>
        public async void Consulter(object obj)
        {

            // Stops re-entry while a request is awaited: a second call returns at once. The flag
            // is set before the try block, and the finally block resets it, including after the
            // early "Filtre Obligatoire" return.
            if (isloading)
            {
                return;
            }
            isloading = true;
            Progressindicator = new productupdateIndicator();
            try
            {
                bool Iscarteonefilter = false;
                long myproduitid = 0;
                if (obj != null && obj is long)
                {
                    myproduitid = (long)obj;
                }
                else
                {
                    // Matches the lower-cased search text against reference, barcode2 and
                    // produitcode ignoring case, and takes the first matching product.
                    var rftxt = txtsearch.Text.ToLower();
                    if (!string.IsNullOrEmpty(rftxt))
                    {
                        var prdget = mycontext.produits.AsNoTracking().Where(x => x.reference.ToLower() == rftxt.ToLower() || x.barcode2.ToLower() == rftxt.ToLower() || x.produitcode.ToLower() == rftxt.ToLower()).FirstOrDefault();
                        if (prdget != null)
                        {
                            myproduitid = prdget.produitid;
                        }

                    }

                }
                // With no family or sub-family chosen, a product, a supplier or a search match is
                // required. When `obj` is a long, the id alone does not satisfy this check. For
                // example, `Consulter(5L)` with no selected product and no supplier shows the
                // alert. The search box handler sets `SelectedProduct` first, so its call passes.
                if ((Selectedfamilles == null || Selectedfamilles.Count == 0) && (Selectedsousfamilles == null || Selectedsousfamilles.Count == 0))
                {
                    if (SelectedProduct == null && SelectedFournisseur == null && (obj is long || myproduitid == 0))
                    {
                        DXMessageBox.Show("Alert", "Filtre Obligatoire");
                        return;
                    }
                }

                // Starts as null. `+=` on a null string treats it as empty, so the pieces can be
                // appended without initializing it.
                string filtres = null;
                List<int> siteids = null;
                List<int> familleids2 = null;
                List<int> sousfamilleids2 = null;
                List<int?> categoryids2 = null;
                List<int?> category4ids2 = null;



                

                if (Selectedsites != null)
                {
                    siteids = new List<int>();

                    // Each entry is cast to `site`. A non-site entry throws, and the exception is
                    // caught and swallowed at the end of the method.
                    foreach (site item in Selectedsites)
                    {
                        siteids.Add(item.siteid);
                    }
                }

                filtres = SelectedProduct != null ? "Produit : " + SelectedProduct.produitlibelle + " || " : null;

                if (Selectedfamilles != null)
                {
                    familleids2 = new List<int>();
                    // Labels are appended with no separator, so families "A" and "B" produce
                    // "Famille : AB || ".
                    filtres += "Famille : ";
                    foreach (famille item in Selectedfamilles)
                    {
                        familleids2.Add(item.familleid);
                        filtres += item.famillelibelle;
                    }
                    filtres += " || ";
                }
                if (Selectedsousfamilles != null)
                {
                    filtres += "Sous Famille : ";
                    sousfamilleids2 = new List<int>();
                    foreach (sousfamille item in Selectedsousfamilles)
                    {
                        sousfamilleids2.Add(item.sousfamilleid);
                        filtres += item.sousfamillelibelle;
                    }
                    filtres += " || ";
                }
             
                // Category and category4 ids go into the request filter but do not appear in the
                // summary text.
                if (Selectedcategorys != null)
                {
                    categoryids2 = new List<int?>();
                    foreach (category item in Selectedcategorys)
                    {
                        categoryids2.Add(item.categoryid);

                    }

                }
                if (Selectedcategory4s != null)
                {
                    category4ids2 = new List<int?>();

                    foreach (category4 item in Selectedcategory4s)
                    {
                        category4ids2.Add(item.category4id);

                    }
                }



                filtres += SelectedFournisseur != null ? "Fournisseur : " + SelectedFournisseur.nom : null;
                CurrentFiltre = filtres;
                // Clears the current collection in place so the bound grid empties before the
                // request starts.
                if (_detetatstocks != null)
                {
                    _detetatstocks.Clear();
                }


                // A product id from `obj` or the search text takes precedence over the dialog's
                // product and clears `SelectedProduct`. For example, if P1 is selected and the
                // search matches P2, the request uses P2 and the selection becomes null.
                if (myproduitid > 0)
                {
                    Iscarteonefilter = true;
                    SelectedProduct = null;
                }
                else if (SelectedProduct != null)
                {
                    myproduitid = SelectedProduct.produitid;
                    Iscarteonefilter = true;
                }
                bool _isfournisseur = false;
                if (SelectedFournisseur != null)
                {
                    _isfournisseur = true;
                }



                // Null means "no product filter" in the request; the same holds for the supplier
                // id below.
                var _produitid = Iscarteonefilter ? (long?)myproduitid : null;
                var _fournisseurid = _isfournisseur ? (long?)SelectedFournisseur.fournisseurid : null;
                var _datedebut = datedebut == null ? null : (DateTime?)Syncfusion.Windows.Controls.DateTimeExtension.ToDateTime(datedebut);
                var _datefin = datefin == null ? null : (DateTime?)Syncfusion.Windows.Controls.DateTimeExtension.ToDateTime(datefin);
                // Blocks the calling thread for 200 ms before the filter is built and sent.
                System.Threading.Thread.Sleep(200);

                var getfilter = new filterproduit();
                getfilter.familleid = familleids2;
                getfilter.sousfamilleid = sousfamilleids2;
                getfilter.categoryid = categoryids2;
                getfilter.category4id = category4ids2;
                getfilter.datedebut = _datedebut;
                getfilter.datefin = _datefin;
                getfilter.siteid = siteids;
                getfilter.produitid = _produitid;
                getfilter.fournisseurid = _fournisseurid;
                List<etatstock> resultetatstock = new List<etatstock>();
                Progressindicator.Show();
                // The awaited service call returns a response with a success flag and a content
                // object.
                var mempvtResponse = await new Services.ProduitService().Getetatdestock(getfilter);
                if (mempvtResponse.IsSuccess)
                {
                    if (mempvtResponse.Content != null)
                    {
                        // The content's string form is deserialized as a JSON list of `etatstock`.
                        // A failed response or null content leaves the empty list, so the grid
                        // then shows no rows.
                        resultetatstock = Newtonsoft.Json.JsonConvert.DeserializeObject<List<etatstock>>(mempvtResponse.Content.ToString());
                    }
                }



                Progressindicator.Close();

                // A new collection replaces the one cleared above, and the notification makes the
                // grid rebind to it.
                _detetatstocks = new ObservableCollection<etatstock>(resultetatstock);
                RaisePropertyChanged("detetatstocks");


            }
            catch (Exception ex)
            {
                // Errors, including a failed deserialization, are swallowed; the indicator is
                // still closed and the grid keeps whatever it held after the clear.
                Progressindicator?.Close();
            }
            finally
            {
                isloading = false;
                Progressindicator?.Close();
            }

        }





      




        [DevExpress.Mvvm.DataAnnotations.Command]
        public void ConfigMasterView()
        {
            try
            {
                var prv = "EditMasteretatstockView";
                var vm = Galvalia.ViewModels.detailMasterViewModel.Create(null, "etatstockView", prv);
                vm.ParentViewModel = this;

                var tabItem = new TabItem(new Galvalia.Views.EditMasterView(null) { DataContext = vm }, "MasterViewetatstock", prv, null);


                Galvalia.ViewModels.DevAVDbViewModel.DefaultMenu.Showdetail(tabItem);

            }
            catch (Exception ex)
            {
                DXMessageBox.Show("Ereur", ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }


        

        private void btprint2_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Shared with `Consulter` as its re-entry guard.
        /// </summary>
        bool isloading = false;
        /// <summary>
        /// Prints what the grid currently shows, after its own filtering and sorting. The visible
        /// items are converted to `etatstock` rows and packed, together with the first selected
        /// site's label, into a `MyMasterObjectSource`, then rendered with the "etatstocks" report.
        /// Any failure, such as `VisibleItems` not being an `ObservableCollection&lt;object&gt;`,
        /// is swallowed and nothing prints.
        /// </summary>
        private async void btprint1_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                var getitems = new ObservableCollection<etatstock>(((gridControl.VisibleItems as ObservableCollection<object>).Select(x => x as etatstock).ToList()));

                string siteslibelle = "";
                if (Selectedsites != null && Selectedsites.Count > 0)
                {
                    // Only the first selected site is named on the report; with no site selected
                    // the label stays empty.
                    siteslibelle = (Selectedsites[0] as site).libelle;
                }
                var myobj = new Model.MyMasterObjectSource();
                myobj.etatstocks = getitems;
                myobj.paramstring2 = siteslibelle;

                var rr = await new Services.PrintService().Getreportbyname("etatstocks");
                // If no report named "etatstocks" is returned, nothing is shown.
                if (rr != null)
                {
                    mycalcul.ShowReport(myobj, rr);
                }



            }
            catch (Exception)
            {
            }





        }

        private void simpleButton3_Click(object sender, RoutedEventArgs e)
        {
        }

        private void masterview_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ConfigMasterView();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs a query with the current selections and search text; `Consulter` itself ignores the
        /// click while a request is in flight.
        /// </summary>
        private void ValiderButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Consulter(null);
            }
            catch (Exception)
            {
            }
        }

        private void FiltrerButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Filtrer();

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Fires on each grid load, but `loadgrid2` applies the layout only the first time.
        /// </summary>
        private void gridControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                loadgrid2(null);

            }
            catch (Exception)
            {


            }
        }

        /// <summary>
        /// Runs on every edit of the search box. A non-empty text is looked up as an exact,
        /// case-insensitive reference, barcode2 or produitcode. The result, null when nothing
        /// matches, becomes `SelectedProduct`. A match immediately starts `Consulter` with its id.
        /// Clearing the box does nothing and keeps the previous selection.
        /// </summary>
        private void txtsearch_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                var rftxt = txtsearch.Text.ToLower();
                if (!string.IsNullOrEmpty(rftxt))
                {
                    var getprd = mycontext.produits.AsNoTracking().Where(x => x.reference.ToLower() == rftxt || x.barcode2.ToLower() == rftxt || x.produitcode.ToLower() == rftxt).FirstOrDefault();
                    SelectedProduct = getprd;
                    if (getprd != null)
                    {
                        Consulter(getprd.produitid);
                    }

                }
            }
            catch (Exception)
            {
            }
        }
    }
}
