/*
 * Manages a screen that lists, creates, edits and deletes production output records (sortieprod)
 * over a date range, and lays out the grid that shows them from stored view settings. On
 * construction it picks a default or standard stored view, sets the start date to now, loads the
 * product lookup and fills the list. The hosting grid arrives later through loadgrid, which
 * applies the stored view's columns, summaries and sorting. The form fields (Myqte, Mylot, Mydate
 * and so on) mirror MyCurrentItem when a row is chosen and are reset when it is null.
 * Savesortieprod and Deletesortieprod write through short-lived contexts, then reload the list and
 * reset the form, while reads go through the shared mycontext that Refresch replaces.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using Galvalia.Model;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Grid;

namespace Galvalia.ViewModels
{
    /// <summary>
    /// This is a ViewModel of sortieprodViewModel context. ViewModel stores information about model state and implements presentation logic.  For more details how to work with a ViewModel, please refer to the https://devexpress.github.io/DevExpress.Mvvm/articles/viewmodel.html
    /// </summary>
    public class sortieprodViewModel : ViewModelBase
    {
        /// <summary>
        /// Backing field for the shared context; it stays null until mycontext is first read.
        /// </summary>
        private departmentContext _context;
        protected departmentContext mycontext
        {
            get
            {
                // The context is created on first use, so every query in this class shares one
                // context until the setter or Refresch replaces it.
                return _context ?? (_context = new departmentContext());
            }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }
        /// <summary>
        /// Starts true; the setter raises a change only when the value really differs.
        /// </summary>
        bool _isBusy = true;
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
        /// The refresh message in the Myviewid setter is sent only when _is_first is false and this
        /// flag is true.
        /// </summary>
        private bool refrechcolumns = true;
        bool _is_first = true;
        /// <summary>
        /// Set by loadgrid from the first non-null grid it receives; Print reads its visible rows.
        /// </summary>
        GridControl mygrid;
        private int _Myviewid;
        masterview _Selectedview;
        /// <summary>
        /// Filled again on each read of Lookupviews.
        /// </summary>
        private List<masterview> _view = new List<masterview> { };
        public virtual List<string> Listprint { get; set; }

        public sortieprodViewModel()
        {
            // Any exception in the constructor is swallowed, so a failed lookup or query leaves
            // later fields unset with no message.
            try
            {
                // Reading Lookupviews queries the database and may create this screen's class and
                // Standard view, so construction can write records. A default view wins, then the
                // first standard one; with neither, Myviewid stays 0.
                var defaultview = Lookupviews?.Where(x => x.isdefault).FirstOrDefault();
                if (defaultview != null)
                {
                    Myviewid = defaultview.masterviewid;
                }
                else
                {
                    var standardview = Lookupviews?.Where(x => x.standard).FirstOrDefault();
                    if (standardview != null)
                    {
                        Myviewid = standardview.masterviewid;
                        RaisePropertyChanged("Myviewid");
                    }
                }

                // With datedebut set to now and datefin left null, the first load keeps only rows
                // dated today or later, since the filter compares date parts.
                datedebut = DateTime.Now;
                RaisePropertyChanged("datedebut");
                // Products are read through mydbinit.mycontext rather than this class's mycontext.
                _LookUpproduits = new ObservableCollection<produit>(produit.GetProduitInfo3(mydbinit.mycontext.produits.AsNoTracking(), null));
                RaisePropertyChanged("LookUpproduits");
                remplir_griddet();
            }
            catch (Exception)
            {
            }
        }

        [Command()]
        public void loadgrid(object obj)
        {
            try
            {
                // Only the first grid is kept and configured; later calls with another grid do
                // nothing.
                if (obj != null && mygrid == null)
                {
                    mygrid = (GridControl)obj;
                    Affectcolumns(mygrid, Myviewid, "sortieprodView");

                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }
        /// <summary>
        /// Applies the stored view found by class name and id to a grid: search panel, filter row,
        /// summaries, column list and sort order. Nothing changes when no view is found, and errors
        /// are swallowed.
        /// </summary>
        public void Affectcolumns(GridControl griddata, int viewid, string classename)
        {
            try
            {


                var xx = mydbinit.GetMasterview(classename, viewid, mycontext);
                if (xx != null)
                {
                    griddata.View.ShowSearchPanelMode = xx.allowfiltermulticolumn ? DevExpress.Xpf.Grid.ShowSearchPanelMode.Always : DevExpress.Xpf.Grid.ShowSearchPanelMode.Never;
                    // Position codes map as 0 left, 1 right, 2 center; any other value stretches.
                    griddata.View.SearchPanelHorizontalAlignment = xx.filtermulticolumnposition == 0 ? HorizontalAlignment.Left : xx.filtermulticolumnposition == 1 ? HorizontalAlignment.Right : xx.filtermulticolumnposition == 2 ? HorizontalAlignment.Center : HorizontalAlignment.Stretch;
                    (griddata.View as DevExpress.Xpf.Grid.TableView).ShowAutoFilterRow = !xx.hidefilterrow;
                    (griddata.View as DevExpress.Xpf.Grid.TableView).ShowTotalSummary = xx.showsummary;
                    // The view's criteria flag becomes the grouping switch of every non-boolean
                    // column.
                    bool ShowGroupColumn = xx.showcriteria;
                    // Only visible detail rows of this view become columns, in ascending ordree.
                    var x = mycontext.masterviewdets.AsNoTracking().Where(x => x.masterviewid == viewid && x.visible == true).OrderBy(x => x.ordree).ToList();
                    var dd = new List<Column>();
                    foreach (var item in x)
                    {

                        // Type names are compared as exact CLR strings; anything unmatched, such
                        // as System.Int32, falls to the string branch.
                        if (item.coltype == "System.Int64")
                        {
                            dd.Add(new Column(item.libelle, item.caption, FieldTypes.Int, item.displayformat, item.largeur, item.minlargeur, item.maxlargeur, item.istotal, ShowGroupColumn));
                        }
                        else if (item.coltype == "System.Decimal")
                        {
                            // Decimals without a stored format use three decimals with
                            // space-separated thousands, so 1234567.5 shows as 1 234 567.500.
                            dd.Add(new Column(item.libelle, item.caption, FieldTypes.Decimal, !string.IsNullOrEmpty(item.displayformat) ? item.displayformat : "{0:### ### ##0.000}", item.largeur, item.minlargeur, item.maxlargeur, item.istotal, ShowGroupColumn));
                        }
                        else if (item.coltype == "System.Boolean")
                        {
                            // Boolean columns never get a total or grouping, whatever the stored
                            // flags say.
                            dd.Add(new Column(item.libelle, item.caption, FieldTypes.Bool, item.displayformat, item.largeur, item.minlargeur, item.maxlargeur, false, false));
                        }
                        else if (item.coltype == "System.DateTime")
                        {
                            // Dates without a stored format show as day/month/year, and they never
                            // get a total.
                            dd.Add(new Column(item.libelle, item.caption, FieldTypes.Date, !string.IsNullOrEmpty(item.displayformat) ? item.displayformat : "dd/MM/yyyy", item.largeur, item.minlargeur, item.maxlargeur, false, ShowGroupColumn));

                        }
                        else
                        {
                            dd.Add(new Column(item.libelle, item.caption, FieldTypes.String, item.displayformat, item.largeur, item.minlargeur, item.maxlargeur, item.istotal, ShowGroupColumn));
                        }
                    }
                    Columns = dd;
                    // With summaries on, a count goes on the first non-total column and a sum on
                    // each total column, formatted by that column's Mask. If every column is a
                    // total, no count is added.
                    if (xx.showsummary)
                    {
                        var mystringcols = dd.Where(x => x.Istotal == false).FirstOrDefault();
                        if (mystringcols != null)
                        {
                            griddata.TotalSummary.Add(new GridSummaryItem()
                            {
                                SummaryType = DevExpress.Data.SummaryItemType.Count,
                                FieldName = mystringcols.FieldName,
                                DisplayFormat = "{0}"
                            });
                        }

                        foreach (var item in dd.Where(x => x.Istotal == true))
                        {
                            griddata.TotalSummary.Add(new GridSummaryItem()
                            {
                                SummaryType = DevExpress.Data.SummaryItemType.Sum,
                                FieldName = item.FieldName,
                                DisplayFormat = item.Mask
                            });

                        }

                    }
                    // The stored sort replaces the grid's current sorting only when sorting is
                    // allowed and sort entries exist.
                    if (xx.allowSorting)
                    {
                        var trie = xx.masterviewtrie;
                        if (trie != null)
                        {
                            griddata.ClearSorting();

                            foreach (var item in trie.OrderBy(x => x.ordree))
                            {
                                // Only the exact text "Ascending" sorts upward; any other tritype
                                // value sorts descending.
                                var gridSortInfo = new GridSortInfo(item.libelle, item.tritype == "Ascending" ? ListSortDirection.Ascending : ListSortDirection.Descending);
                                griddata.SortInfo.Add(gridSortInfo);

                            }
                        }
                    }
                    // The first grid column is pinned to the near side so it stays in view while
                    // scrolling horizontally.
                    if (griddata.Columns.Count > 0)
                    {
                        griddata.Columns[0].Fixed = DevExpress.Xpf.Grid.FixedStyle.Near;
                    }

                }
            }
            catch (Exception)
            {
              
            }

        }
        public virtual List<Column> Columns { get; set; }
        /// <summary>
        /// The change is raised on every assignment; the refresh message further needs _is_first
        /// false and refrechcolumns true.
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
                        // Sends the text "Myviewrefrech" on the default messenger so registered
                        // listeners can react to the new view.
                        Messenger.Default.Send("Myviewrefrech");
                    }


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
        /// Each read queries the database again rather than returning the cached list.
        /// </summary>
        public List<masterview> Lookupviews
        {
            get
            {
                try
                {
                    _view = mydbinit.GetListMasterview("sortieprodView", mycontext);

                    // When no views exist and the class record is missing too, the class and a
                    // public Standard view are created in a separate context and the list is read
                    // again. If the class exists but has no views, the empty list is returned.
                    if (!_view.Any())
                    {
                        if (mycontext.masterviewclasses.AsNoTracking().Where(x => x.libelle == "sortieprodView").FirstOrDefault() == null)
                        {
                            try
                            {
                                using (departmentContext _Context = new departmentContext())
                                {
                                    _Context.masterviewclasses.Add(new masterviewclasse()
                                    {
                                        libelle = "sortieprodView",
                                        tablename = "sortieprod",
                                        titre = "sortieprod",
                                        isvisible = true
                                    });
                                    _Context.masterviews.Add(new masterview()
                                    {
                                        classename = "sortieprodView",
                                        libelle = "Standard",
                                        standard = true,
                                        ispublic = true
                                    });
                                    // A failure while creating the records is swallowed; the query
                                    // that follows returns whatever exists.
                                    _Context.SaveChanges();
                                }
                            }
                            catch (Exception)
                            {
                            }
                            _view = mydbinit.GetListMasterview("sortieprodView", mycontext);
                        }

                    }

                    return _view;
                }
                catch (Exception)
                {
                }
                // Any error in the lookup yields null, which the constructor tolerates through its
                // null-conditional reads.
                return null;
            }
            set
            {
                _view = value;
                RaisePropertyChanged("Lookupviews");
            }
        }
        /// <summary>
        /// Opens the stored-view editor for this screen in a tab keyed
        /// "EditMasterViewsortieprodView", with this view model as the editor's parent.
        /// </summary>
        [Command()]
        public void MyConfigMasterView(object classename)
        {
            try
            {
                var mykeyname = "EditMasterViewsortieprodView";
                var viewmodel = detailMasterViewModel.Create(null, "sortieprodView", mykeyname);
                viewmodel.ParentViewModel = this;
                var myview = new Views.EditMasterView(null) { DataContext = viewmodel };


                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(myview, "MasterView Sorties Prod", mykeyname));
            }
            catch (Exception ex)
            {
                DXMessageBox.Show("Ereur", ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }
        /// <summary>
        /// A long parameter is taken as the client id; products and the list are reloaded and the
        /// form is reset to a new entry. Other parameter types are ignored, and unlike most
        /// handlers here, errors are rethrown.
        /// </summary>
        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);
            try
            {
                if (parameter != null)
                {
                    if (parameter is long)
                    {
                        Myclientid = (long)parameter;
                        _LookUpproduits = new ObservableCollection<produit>(produit.GetProduitInfo3(mydbinit.mycontext.produits.AsNoTracking(), null));

                        RaisePropertyChanged("LookUpproduits");

                        remplir_griddet();
                        Newsortieprod(null);
                    }
                }
            }
            catch (Exception)
            {

                throw;
            }

        }

        /// <summary>
        /// Replaced wholesale on each reload rather than edited in place.
        /// </summary>
        ObservableCollection<produit> _LookUpproduits = new ObservableCollection<produit>();

        public ObservableCollection<produit> LookUpproduits
        {
            get
            {
                try
                {
                    return _LookUpproduits;

                }
                catch (Exception)
                {
                }
                return null;
            }
            set { _LookUpproduits = value; RaisePropertyChanged("LookUpproduits"); }
        }

        private void Inpc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

        }
        /// <summary>
        /// These form fields raise no change by themselves; code that assigns them raises the
        /// changes by hand, as MyCurrentItem does.
        /// </summary>
        public decimal Myqte { get; set; }
        public decimal Myqtetheo { get; set; }
        public decimal Myecart { get; set; }
        public int Mytypeid { get; set; }
        public long Myclientid { get; set; }
        public long? Myfournisseurid { get; set; }
        public long Mydocumentid { get; set; }
        public string Mylibelle { get; set; }
        public string Mydescription { get; set; }
        public string Mylot { get; set; }
        public DateTime Mydate { get; set; }

        private long _Myproduitid;
        public long Myproduitid
        {
            get
            {
                return _Myproduitid;
            }
            set
            {
                // The change is raised even when the value is unchanged, so bindings refresh on
                // every assignment.
                if (_Myproduitid != value)
                {
                    _Myproduitid = value;

                }
                RaisePropertyChanged("Myproduitid");
            }
        }
        sortieprod mySelectedsortieprod;
        /// <summary>
        /// The record being edited: for an existing row it is the same object as MyCurrentItem; for
        /// a new entry, an empty record.
        /// </summary>
        public sortieprod Selectedsortieprod
        {
            get
            {
                return mySelectedsortieprod;
            }
            set
            {
                if (mySelectedsortieprod == value) return;
                mySelectedsortieprod = value;
                this.RaisePropertyChanged(x => x.Selectedsortieprod);
            }
        }
        produit selectedProduct;

        public produit SelectedProduct
        {
            get { return selectedProduct; }
            set
            {
                // As with Myproduitid, the change is raised even when the same product is assigned
                // again.
                if (selectedProduct != value)
                {
                    selectedProduct = value;
                }

                RaisePropertyChanged("SelectedProduct");
            }
        }

        sortieprod myCurrentItem;
        /// <summary>
        /// Assigning a row copies its values into the form fields; assigning null resets the form
        /// to a blank new entry dated now.
        /// </summary>
        public sortieprod MyCurrentItem
        {
            get { return myCurrentItem; }
            set
            {
                // The reset runs for every null assignment, even when the current item is already
                // null, because it comes before the equality check.
                if (value == null)
                {
                    ISNEW = true;
                    Selectedsortieprod = new sortieprod();


                    SelectedProduct = null;
                    Mylibelle = "";

                    Mydescription = "";
                    Myqte = 0;
                    Mylot = "";
                    Tilesortieprod = "Nouveau Sortie";
                    Mydate = DateTime.Now;
                    this.RaisePropertyChanged(x => x.Mydate);
                    this.RaisePropertyChanged(x => x.Myqte);
                    this.RaisePropertyChanged(x => x.Mydescription);
                    this.RaisePropertyChanged(x => x.Mylot);
                }
                // Because of this early return, a second null assignment raises no MyCurrentItem
                // change; Newsortieprod raises it by hand.
                if (myCurrentItem == value) return;
                myCurrentItem = value;
                this.RaisePropertyChanged(x => x.MyCurrentItem);
                if (myCurrentItem != null)
                {
                    try
                    {
                        ISNEW = false;
                        Selectedsortieprod = MyCurrentItem;
                        Mydescription = MyCurrentItem.description;

                        Myqte = MyCurrentItem.qte;
                        Mylot = MyCurrentItem.lot;
                        // The product comes from the row's loaded navigation property; without it
                        // the product id falls back to 0 and the title drops "Ligne".
                        SelectedProduct = myCurrentItem.produit;
                        if (SelectedProduct != null)
                        {
                            Myproduitid = SelectedProduct.produitid;

                            Tilesortieprod = "Détail Ligne Sortie  ";
                        }
                        else
                        {
                            Myproduitid = 0;

                            Tilesortieprod = "Détail Sortie  ";
                        }
                        Mydate = MyCurrentItem.date;

                        this.RaisePropertyChanged(x => x.Mydate);
                        this.RaisePropertyChanged(x => x.Myqte);
                        this.RaisePropertyChanged(x => x.Mylot);
                        this.RaisePropertyChanged(x => x.Mydescription);
                    }
                    catch (Exception)
                    {
                    }
                }


            }
        }
        public virtual string TileEdit { get; set; }
        public virtual string Tilesortieprod { get; set; }
        public virtual bool ISNEW{ get; set; }
        [Command()]
        public void Newsortieprod(object obj)
        {
            try
            {
                MyCurrentItem = null;
                ISNEW = true;
                // Raised here because the setter returns without raising when the item was already
                // null.
                this.RaisePropertyChanged(x => x.MyCurrentItem);


            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// After confirmation the row is looked up by id in a fresh context and deleted; a row
        /// already gone is skipped. The list is then reloaded and the form reset, and errors show
        /// in a message box.
        /// </summary>
        [Command()]
        public void Deletesortieprod(object obj)
        {
            try
            {
                if (myCurrentItem == null)
                {
                    return;
                }
                MessageBoxResult result1 = DXMessageBox.Show("Confirmation", Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (result1 == MessageBoxResult.Yes)
                {
                    using (departmentContext context = new departmentContext())
                    {
                        var ss = context.sortieprods.Where(x => x.sortieprodid == myCurrentItem.sortieprodid).FirstOrDefault();

                        if (ss != null)
                        {
                            context.sortieprods.Remove(ss);
                            context.SaveChanges();
                        }

                    }
                    remplir_griddet();
                    MyCurrentItem = null;


                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Inserts or updates from the form fields depending on ISNEW, then reloads the list and
        /// resets the form. A missing product or record, or a quantity of zero or less, returns
        /// without a message, and database errors are swallowed.
        /// </summary>
        [Command()]
        public void Savesortieprod(object obj)
        {
            try
            {
                if ((SelectedProduct == null) || (Selectedsortieprod == null) || (Myqte <= 0) || (Mydate == null))
                {
                    return;
                }
                // When batches are mandatory, a batch must be entered and must match, ignoring
                // case, a stock-by-batch row of the chosen product; for example "L12" matches a
                // stored "l12".
                if (mydbinit.lotachatobligatoire)
                {
                    if (string.IsNullOrEmpty(Mylot))
                    {
                        DXMessageBox.Show("Attention", "Lot obligatoire");
                        return;
                    }
                    var xx = mycontext.stockbylots.Where(x => x.produitid == SelectedProduct.produitid && x.lot != null && x.lot.ToLower() == Mylot.ToLower()).FirstOrDefault();
                    if (xx == null)
                    {
                        DXMessageBox.Show("Attention", "Lot non valide");
                        return;
                    }
                }
                using (departmentContext context = new departmentContext())
                {
                    // A new record is built only from the form values; Selectedsortieprod is not
                    // used for inserts.
                    if (ISNEW)
                    {
                        
                        context.sortieprods.Add(new sortieprod()
                        {
                            qte = Myqte,
                            lot = Mylot,
                            description = Mydescription,
                            date = Mydate,
                            produitid = SelectedProduct.produitid
                        });
                        context.SaveChanges();

                    }
                    else
                    {
                        // The form's values, batch and product included, are copied onto the
                        // existing record. The loaded product is dropped so that attaching it does
                        // not set the old product id back.
                        Selectedsortieprod.qte = Myqte;
                        Selectedsortieprod.lot = Mylot;
                        Selectedsortieprod.produitid = SelectedProduct.produitid;
                        Selectedsortieprod.produit = null;
                        Selectedsortieprod.description = Mydescription;
                        Selectedsortieprod.date = Mydate;
                        // List rows are loaded with AsNoTracking, so the edited object can be
                        // attached to this fresh context; the Modified state makes the save write
                        // all its columns.
                        context.sortieprods.Attach(Selectedsortieprod);
                        context.Entry(Selectedsortieprod).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                        context.SaveChanges();

                    }
                }
                remplir_griddet();
                Newsortieprod(null);


            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Optional bounds for the list; each is compared by date part only, and either may be
        /// null.
        /// </summary>
        public virtual DateTime? datedebut { get; set; }
        public virtual DateTime? datefin { get; set; }
        ObservableCollection<sortieprod> _Listesortieprods = new ObservableCollection<sortieprod>();

        /// <summary>
        /// Rebuilds the list from untracked rows of mycontext, filtered by the date bounds and
        /// passed through sortieprod.GetProduitInfo, then raises the list change.
        /// </summary>
        private void remplir_griddet()
        {
            try
            {
                System.Linq.Expressions.Expression<Func<sortieprod, bool>> filter = null;

                if (datedebut != null)
                {
                    if (datefin != null)
                    {
                        // With both bounds the range is inclusive by calendar day, so a start at
                        // 10:45 still includes a row at 08:00 on that day.
                        filter = m => m.date.Date >= Convert.ToDateTime(datedebut).Date &&
                                       m.date.Date <= Convert.ToDateTime(datefin).Date;
                    }
                }
                // One bound alone gives a one-sided filter; with neither bound, all rows are
                // loaded.
                if (filter == null && datedebut != null)
                {
                    filter = m => m.date.Date >= Convert.ToDateTime(datedebut).Date;
                }
                else if (filter == null && datefin != null)
                {
                    filter = m => m.date.Date <= Convert.ToDateTime(datefin).Date;
                }
                if (filter != null)
                {
                    _Listesortieprods = new ObservableCollection<sortieprod>(sortieprod.GetProduitInfo(
                        mycontext.sortieprods.AsNoTracking()
                     .Where(filter)
                     ));
                }
                else
                {
                    _Listesortieprods = new ObservableCollection<sortieprod>(sortieprod.GetProduitInfo(mycontext.sortieprods.AsNoTracking()));
                }
                // The collection is replaced, not changed in place, so the property change tells
                // bindings to read it again.
                RaisePropertyChanged("Listesortieprods");

            }
            catch (Exception)
            {
            }
        }

        [Command()]
        public void Refresch()
        {
            try
            {
                // Assigning a new context discards the old one's cached state, so this reload and
                // later lookups read current data.
                mycontext = new departmentContext();
                remplir_griddet();
            }
            catch (Exception)
            {
            }
        }
        [Command()]
        public void MyClose(object obj)
        {

        }
        /// <summary>
        /// Reloads the list with the current date bounds, which is how edited bounds take effect.
        /// </summary>
        [Command()]
        public void Valider()
        {
            try
            {
                remplir_griddet();

            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// The title adds the client's name when a client matches Myclientid and each date bound
        /// that is set, as in "Sortie Production : name DU : start AU : end".
        /// </summary>
        [Command()]
        public void Print(string obj)
        {
            try
            {

                var libelle = "Sortie Production :";
                var cc = mycontext.clients.Where(x => x.clientid == Myclientid).FirstOrDefault();
                if (cc != null)
                {
                    libelle = libelle + " " + cc.nom;
                }
                if (datedebut != null)
                {
                    libelle = libelle + " DU : " + ((DateTime)datedebut).ToShortDateString();
                }
                if (datefin != null)
                {
                    libelle = libelle + " AU : " + ((DateTime)datefin).ToShortDateString();
                }
                // Only rows the grid currently shows are printed; this needs loadgrid to have
                // supplied the grid, or the resulting error is shown in a message box.
                mycalcul.PrintMysortieprodliste(new ObservableCollection<sortieprod>((
                        mygrid.VisibleItems as ObservableCollection<object>)
                        .Select(x => x as sortieprod).ToList()), libelle);

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Bound list of records for the grid; remplir_griddet fills it and raises its change.
        /// </summary>
        public ObservableCollection<sortieprod> Listesortieprods
        {
            get
            {
                try
                {
                    return _Listesortieprods;

                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {
                _Listesortieprods = value;
                RaisePropertyChanged("Listesortieprods");
            }
        }

    }
}
