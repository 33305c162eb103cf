/*
 * Holds the screen state for listing, adding, editing and deleting retourprod records, with the
 * grid layout taken from stored masterview definitions. The constructor picks a view id, sets the
 * start date to now, loads the product lookup and fills the list through remplir_griddet. loadgrid
 * captures the grid once and hands it to Affectcolumns, which applies search, filter, summary and
 * sort settings from the chosen view. Setting MyCurrentItem copies a row into the form fields, and
 * Saveretourprod then inserts or updates depending on ISNEW before reloading the list and
 * resetting the form. Reads go through the shared mycontext without tracking, while every write
 * uses its own short-lived departmentContext.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using Galvalia.Model;
using Galvalia.Views;
using System.IO;



using System.Text.Json.Serialization;
using Microsoft.EntityFrameworkCore;
using DevExpress.Xpf.Grid;
using System.Windows.Controls;

using DevExpress.Mvvm.UI;




namespace Galvalia.ViewModels
{
    public class retourprodViewModel : ViewModelBase
    {
        /// <summary>
        /// Backing field for mycontext. The getter creates the context on first read, and Refresch
        /// replaces it with a new one.
        /// </summary>
        private departmentContext _context;
        protected departmentContext mycontext { get { return _context ?? (_context = new departmentContext()); } set { _context = value; RaisePropertyChanged(nameof(mycontext)); } }
        #region private private
        /// <summary>
        /// Id of the masterview whose layout loadgrid applies. It stays 0 when neither a default
        /// nor a standard view is found.
        /// </summary>
        private int _Myviewid;
        private masterview _Selectedview;
        private List<masterview> _view;
        #endregion

        #region contstructor 
        /// <summary>
        /// Prefers the view flagged isdefault and falls back to the one flagged standard. Any
        /// exception is swallowed, so a failure while loading products also skips the initial list
        /// fill.
        /// </summary>
        public retourprodViewModel()
        {
            try
            {
                // Every read of Lookupviews runs the query again, so this line and the fallback
                // below each run the lookup and may each create the standard view.
                var defaultlay = Lookupviews?.Where(x => x.isdefault == true).FirstOrDefault();
                if (defaultlay != null)
                    Myviewid = defaultlay.masterviewid;
                else
                {
                    var standardlay = Lookupviews?.Where(x => x.standard == true).FirstOrDefault();
                    if (standardlay != null)
                    {
                        Myviewid = standardlay.masterviewid;
                        RaisePropertyChanged("Myviewid");
                    }
                }
                // datedebut is set and datefin stays null, so the first fill keeps only rows dated
                // today or later, comparing date parts.
                datedebut = DateTime.Now;
                RaisePropertyChanged("datedebut");
                // Products come from mydbinit.mycontext and not from this class's mycontext. The
                // backing field is set directly, so the change is announced by hand.
                _LookUpproduits = new ObservableCollection<produit>(produit.GetProduitInfo3((from p in mydbinit.mycontext.produits.AsNoTracking()
                                                                                             select p), null));
                RaisePropertyChanged("LookUpproduits");
                remplir_griddet();

            }
            catch (Exception ex)
            { }
        }
        #endregion

        #region property


        /// <summary>
        /// Sends the "Myviewrefrech" message through the default Messenger only when _is_first is
        /// false and refrechcolumns is true. It raises its own change notification whether or not
        /// the value differs.
        /// </summary>
        public int Myviewid
        {
            get { return _Myviewid; }
            set
            {
                _Myviewid = value;
                RaisePropertyChanged("Myviewid");
                if (!_is_first && refrechcolumns)
                    Messenger.Default.Send("Myviewrefrech");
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
        /// Returns the masterviews of class "retourprodView". When that list is empty and no
        /// masterviewclasse row with that libelle exists, it creates the class row and a public
        /// "Standard" view and reads the list again. Anything stored through the setter is replaced
        /// on the next read.
        /// </summary>
        public List<masterview> Lookupviews
        {
            get
            {
                try
                {
                    _view = mydbinit.GetListMasterview("retourprodView", mycontext);
                    if (!(_view.Any()))
                    {
                        // Rows are created only when the class row is missing. If a class row
                        // exists but no views come back, the empty list is returned unchanged.
                        if (mycontext.masterviewclasses.AsNoTracking().Where(x => x.libelle == "retourprodView").FirstOrDefault() == null)
                        {
                            try
                            {
                                // The insert uses its own context, so nothing is left pending in
                                // mycontext. If the save fails, the error is swallowed and the
                                // second lookup returns whatever exists.
                                using (var vcontext = new departmentContext())
                                {
                                    vcontext.masterviewclasses.Add(new masterviewclasse() { libelle = "retourprodView", tablename = "retourprod", titre = "retourprod", isvisible = true });
                                    vcontext.masterviews.Add(new masterview() { classename = "retourprodView", libelle = "Standard", standard = true, ispublic = true });
                                    vcontext.SaveChanges();
                                }
                            }
                            catch (Exception ex)
                            {

                            }
                            _view = mydbinit.GetListMasterview("retourprodView", mycontext);
                        }
                    }
                    return _view;
                }
                catch (Exception ex)
                {

                }

                // Null is returned when the lookup throws. A null list leaves the constructor's
                // Myviewid at 0.
                return null;
            }
            set
            {
                _view = value;
                RaisePropertyChanged("Lookupviews");
            }
        }

        /// <summary>
        /// Builds a detailMasterViewModel for "retourprodView" and gives it this instance as
        /// parent, then shows EditMasterView in a tab. The title string serves as the tab's key
        /// argument.
        /// </summary>
        [Command]
        public void MyConfigMasterView(object classename)
        {
            try
            {
                var title = "EditMasterView" + "retourprodView";
                var vm = detailMasterViewModel.Create(null, "retourprodView", title);
                vm.ParentViewModel = this;
                var document = new Galvalia.Views.EditMasterView(null) { DataContext = vm };
                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(document, "MasterView Sorties Prod", title, null));
            }
            catch (Exception ex)
            {
                DXMessageBox.Show("Ereur", ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Set once by loadgrid. Print reads its VisibleItems, so Print depends on loadgrid having
        /// run first.
        /// </summary>
        GridControl mygrid = null;

        /// <summary>
        /// Only the first non-null argument is kept, and only then are columns applied. Later calls
        /// do nothing, so summary items and sort entries are not added a second time. A
        /// non-GridControl argument throws on the cast and is shown in a message box.
        /// </summary>
        [Command]
        public void loadgrid(object obj)
        {

            try
            {
                if (obj != null && mygrid == null)
                {
                    mygrid = (GridControl)obj;
                    Affectcolumns(mygrid, this.Myviewid, "retourprodView");
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Does nothing when GetMasterview returns null. Otherwise it configures the grid from the
        /// view and builds Columns from the view's visible detail rows. Any exception is swallowed,
        /// and the steps after the failing one are skipped.
        /// </summary>
        public void Affectcolumns(GridControl griddata, int viewid, string classename)
        {
            try
            {
                var myview = mydbinit.GetMasterview(classename, viewid, mycontext);
                if (myview != null)
                {
                    // Maps filtermulticolumnposition 0 to Center, 1 to Stretch, 2 to Right and any
                    // other value to Left. For example, 3 gives Left.
                    griddata.View.ShowSearchPanelMode = myview.allowfiltermulticolumn == true ? DevExpress.Xpf.Grid.ShowSearchPanelMode.Always : ShowSearchPanelMode.Never;
                    griddata.View.SearchPanelHorizontalAlignment = myview.filtermulticolumnposition == 0 ? HorizontalAlignment.Center : myview.filtermulticolumnposition == 1 ? HorizontalAlignment.Stretch : myview.filtermulticolumnposition == 2 ? HorizontalAlignment.Right : HorizontalAlignment.Left;


                    ((griddata.View as TableView)).ShowAutoFilterRow = !myview.hidefilterrow;
                    ((griddata.View as TableView)).ShowTotalSummary = myview.showsummary;
                    // Passed as the last Column argument for every type except Boolean, which
                    // always gets false.
                    bool showcriteria = myview.showcriteria;
                    // Keeps only detail rows marked visible for the given viewid, in ascending
                    // ordree order, so column order follows ordree.
                    var gg = mycontext.masterviewdets.AsNoTracking().Where(x => x.masterviewid == viewid && x.visible == true).OrderBy(x => x.ordree).ToList();

                    List<Column> cols = new List<Column>();
                    foreach (var col in gg)
                    {
                        // Matches the exact CLR type name text. "System.Int64" maps to Int, and an
                        // unmatched name such as "System.Int32" falls through to String.
                        if (col.coltype == "System.Int64")
                            cols.Add(
                                new Column(
                                    col.libelle,
                                    col.caption,
                                    FieldTypes.Int,
                                    col.displayformat,
                                    col.largeur,
                                    col.minlargeur,
                                    col.maxlargeur,
                                    col.istotal,
                                    showcriteria
                                    ));
                        else if (col.coltype == "System.Decimal")
                            cols.Add(
                                new Column(
                                    col.libelle,
                                    col.caption,
                                    FieldTypes.Decimal,
                                    !string.IsNullOrEmpty(col.displayformat) ? col.displayformat : "{0:### ### ##0.000}",
                                    col.largeur,
                                    col.minlargeur,
                                    col.maxlargeur,
                                    col.istotal,
                                    showcriteria
                                    ));
                        else if (col.coltype == "System.Boolean")
                            cols.Add(
                                new Column(
                                    col.libelle,
                                    col.caption,
                                    FieldTypes.Bool,
                                    col.displayformat,
                                    col.largeur,
                                    col.minlargeur,
                                    col.maxlargeur,
                                    false,
                                    false
                                    ));
                        else if (col.coltype == "System.DateTime")
                            cols.Add(
                                new Column(
                                    col.libelle,
                                    col.caption,
                                    FieldTypes.Date,
                                    !string.IsNullOrEmpty(col.displayformat) ? col.displayformat : "dd/MM/yyyy",
                                    col.largeur,
                                    col.minlargeur,
                                    col.maxlargeur,
                                    false,
                                    showcriteria
                                    ));
                        else
                            cols.Add(
                                new Column(
                                    col.libelle,
                                    col.caption,
                                    FieldTypes.String,
                                    col.displayformat,
                                    col.largeur,
                                    col.minlargeur,
                                    col.maxlargeur,
                                    col.istotal,
                                    showcriteria
                                    ));
                    }
                    Columns = cols;
                    // Adds a Count item on the first column not flagged as a total, then a Sum
                    // item for each total column, using that column's Mask as the display format.
                    // Items are appended without clearing existing ones.
                    if (myview.showsummary)
                    {
                        var t1 = cols
                             .Where(x => x.Istotal == false)
                             .FirstOrDefault();

                        if (t1 != null)
                        {
                            griddata.TotalSummary.Add(new GridSummaryItem()
                            {
                                SummaryType = DevExpress.Data.SummaryItemType.Count,
                                FieldName = t1.FieldName,

                                DisplayFormat = "{0}"
                            });
                        }

                        foreach (var cValue in cols.Where(x => x.Istotal == true))
                        {
                            griddata.TotalSummary.Add(new GridSummaryItem()
                            {
                                SummaryType = DevExpress.Data.SummaryItemType.Sum,
                                FieldName = cValue.FieldName,
                                DisplayFormat = cValue.Mask
                            });
                        }
                    }
                    // Clears the grid's sorting and adds each masterviewtrie entry in ordree
                    // order. A tritype of "Ascending" sorts ascending, and any other value sorts
                    // descending. A null list leaves the current sort untouched.
                    if (myview.allowSorting)
                    {
                        var mytrie = myview.masterviewtrie;
                        if (mytrie != null)
                        {
                            griddata.ClearSorting();
                            foreach (var t in mytrie.OrderBy(x => x.ordree))
                            {
                                var gs = new GridSortInfo(t.libelle, (t.tritype == "Ascending" ? System.ComponentModel.ListSortDirection.Ascending : System.ComponentModel.ListSortDirection.Descending));
                                griddata.SortInfo.Add(gs);
                            }
                        }
                    }
                    // When the grid has any column, the first one is pinned to the left edge.
                    if (griddata.Columns.Count > 0)
                    {
                        griddata.Columns[0].Fixed = DevExpress.Xpf.Grid.FixedStyle.Left;
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        public virtual List<Column> Columns { get; set; }
        #endregion
        #region Override
        /// <summary>
        /// Acts only on a long parameter, which becomes Myclientid; Print uses it for the client
        /// name. It then reloads products and the list and resets the form. Any other parameter
        /// type is ignored. Unlike most methods here, exceptions are rethrown.
        /// </summary>
        protected override void OnParameterChanged(object parameter)
        {

            base.OnParameterChanged(parameter);
            try
            {
                if (parameter != null && parameter is long)
                {
                    Myclientid = (long)parameter;

                    _LookUpproduits = new ObservableCollection<produit>(produit.GetProduitInfo3((from p in mydbinit.mycontext.produits.AsNoTracking()
                                                                                                 select p), null));
                    RaisePropertyChanged("LookUpproduits");

                    remplir_griddet();
                    Newretourprod(null);
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        ObservableCollection<produit> _LookUpproduits;

        public ObservableCollection<produit> LookUpproduits
        {
            get
            {
                try
                {
                    return _LookUpproduits;
                }
                catch (Exception ex)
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
        /// Empty handler with no subscription in this class.
        /// </summary>
        private void Inpc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
        #endregion

        #region qteprops
        /// <summary>
        /// Plain auto-properties that raise no notification on their own. MyCurrentItem raises the
        /// change for the ones it sets.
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
        /// <summary>
        /// Raises the change notification even when the value is unchanged.
        /// </summary>
        public long Myproduitid
        {
            get { return _Myproduitid; }
            set
            {
                if (_Myproduitid != value)
                {
                    _Myproduitid = value;

                }
                RaisePropertyChanged("Myproduitid");
            }
        }
        #endregion
        retourprod mySelectedretourprod;
        /// <summary>
        /// The entity that Saveretourprod updates in edit mode. Assigning the same reference again
        /// raises nothing.
        /// </summary>
        public retourprod Selectedretourprod
        {
            get { return mySelectedretourprod; }
            set
            {
                if (mySelectedretourprod == value)
                    return;
                mySelectedretourprod = value;
                this.RaisePropertyChanged(x => x.Selectedretourprod);

            }
        }

        public virtual string TileEdit { get; set; }

        private produit selectedProduct;
        /// <summary>
        /// Raises on every assignment. Saveretourprod refuses to save while it is null.
        /// </summary>
        public produit SelectedProduct
        {
            get { return selectedProduct; }
            set
            {
                if (selectedProduct != value)
                {
                    selectedProduct = value;
                }
                RaisePropertyChanged("SelectedProduct");
            }
        }
        private retourprod myCurrentItem;
        /// <summary>
        /// A null value resets the form to new-entry state: ISNEW is true, a fresh retourprod
        /// becomes Selectedretourprod, text fields are cleared, the quantity is 0 and the date is
        /// now. The reset runs before the equality check, so it happens even when the item was
        /// already null.
        /// </summary>
        public retourprod MyCurrentItem
        {

            get { return myCurrentItem; }
            set
            {
                if (value == null)
                {
                    ISNEW = true;
                    Selectedretourprod = new retourprod();
                    SelectedProduct = null;
                    Mylibelle = "";
                    Mydescription = "";
                    Myqte = 0;
                    Mylot = "";
                    Tileretourprod = "Nouveau Retour";
                    Mydate = DateTime.Now;
                    this.RaisePropertyChanged(x => x.Mydate);


                    this.RaisePropertyChanged(x => x.Mydescription);
                    this.RaisePropertyChanged(x => x.Mylot);
                }
                // Choosing the same row again returns here without copying its values, so edits
                // still in the form are kept.
                if (myCurrentItem == value)
                    return;
                myCurrentItem = value;
                this.RaisePropertyChanged(x => x.MyCurrentItem);
                if (myCurrentItem != null)
                {
                    try
                    {
                        ISNEW = false;
                        // Selectedretourprod becomes the same instance as the chosen row. The edit
                        // path of Saveretourprod therefore changes that row object directly.
                        Selectedretourprod = MyCurrentItem;
                        Mydescription = myCurrentItem.description;
                        Myqte = myCurrentItem.qte;
                        Mylot = MyCurrentItem.lot;
                        SelectedProduct = myCurrentItem.produit;
                        if (SelectedProduct != null)
                        {
                            Myproduitid = SelectedProduct.produitid;
                            Tileretourprod = "Détail Retour  ";

                        }
                        else
                        {
                            // When no product is loaded on the row, the product id is set to 0 and
                            // SelectedProduct stays null, so saving is refused until a product is
                            // picked.
                            Myproduitid = 0;

                            Tileretourprod = "Détail Retour  ";
                        }
                        Mydate = MyCurrentItem.date;
                        this.RaisePropertyChanged(x => x.Mydate);
                        this.RaisePropertyChanged(x => x.Myqte);
                        this.RaisePropertyChanged(x => x.Mylot);

                        this.RaisePropertyChanged(x => x.Mydescription);
                    }
                    catch (Exception ex)
                    {

                    }
                }
            }
        }

        public virtual string Tileretourprod { get; set; }
        public virtual bool ISNEW { get; set; }
        [Command]
        public void Newretourprod(object obj)
        {
            try
            {
                MyCurrentItem = null;
                ISNEW = true;
                this.RaisePropertyChanged(x => x.MyCurrentItem);
            }
            catch (Exception ex)
            { }
        }
        [Command]
        public void Deleteretourprod(Object obj)
        {
            try
            {
                if (myCurrentItem == null)
                    return;
                var msg = DXMessageBox.Show("Confirmation", Galvalia.Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (msg == MessageBoxResult.Yes)
                {
                    using (var vcontext = new departmentContext())
                    {
                        var myretourprod = vcontext.retourprods.Where(x => x.retourprodid == myCurrentItem.retourprodid).FirstOrDefault();
                        if (myretourprod != null)
                        {
                            vcontext.retourprods.Remove(myretourprod);
                            vcontext.SaveChanges();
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
        [Command]
        public void Saveretourprod(object obj)
        {
            try
            {
                if (SelectedProduct == null)
                    return;
                if (Selectedretourprod == null)
                    return;
                if (Myqte <= 0)
                    return;
                if (Mydate == null)
                    return;
                if (mydbinit.lotachatobligatoire)
                {
                    // obligation du lot
                    if (string.IsNullOrEmpty(Mylot))
                    {
                        DXMessageBox.Show("Attention", "Lot obligatoire");
                        return;
                    }
                    // The lot must match an existing stockbylots row for the same product,
                    // ignoring case. For example, "ab12" matches a stored "AB12", while a row with
                    // a null lot never matches.
                    if (mycontext.stockbylots.Where(x => x.produitid == SelectedProduct.produitid && x.lot != null && x.lot.ToLower() == Mylot.ToLower()).FirstOrDefault() == null)
                    {
                        DXMessageBox.Show("Attention", "Lot non valide");
                        return;
                    }
                }
                using (var vcontext = new departmentContext())
                {
                    if (ISNEW == true)
                    {

                        // The insert builds a new row from the form fields and takes the product
                        // id from SelectedProduct, not Myproduitid. Selectedretourprod is not used
                        // on this path.
                        vcontext.retourprods.Add(new retourprod() { qte = Myqte, lot = Mylot, description = Mydescription, date = Mydate, produitid = SelectedProduct.produitid });

                        vcontext.SaveChanges();
                    }
                    else
                    {
                        // The product is copied onto an edited row too. The loaded product is
                        // dropped so that attaching it does not set the old product id back.
                        Selectedretourprod.qte = Myqte;
                        Selectedretourprod.lot = Mylot;
                        Selectedretourprod.produitid = SelectedProduct.produitid;
                        Selectedretourprod.produit = null;
                        Selectedretourprod.description = Mydescription;
                        Selectedretourprod.date = Mydate;
                        // Selectedretourprod came from a no-tracking query, so it must be attached
                        // and marked Modified before SaveChanges will issue an update. Every
                        // column is written, not only the ones set above.
                        vcontext.retourprods.Attach(Selectedretourprod);
                        vcontext.Entry(Selectedretourprod).State = EntityState.Modified;
                        vcontext.SaveChanges();
                    }
                }
                remplir_griddet();

                Newretourprod(null);
            }

            catch (Exception ex)
            {

            }
        }

        #region "properties"
        /// <summary>
        /// Inclusive date bounds used by remplir_griddet and shown in the Print heading. Either one
        /// may be null.
        /// </summary>
        public virtual DateTime? datedebut { get; set; }
        public virtual DateTime? datefin { get; set; }


        #endregion
        /// <summary>
        /// Starts true and raises a change only when the value differs.
        /// </summary>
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

        public virtual List<string> Listprint { get; set; }

        private bool _isBusy = true;

        /// <summary>
        /// These two flags together decide whether setting Myviewid sends the refresh message.
        /// </summary>
        private bool refrechcolumns = true;
        private bool _is_first = true;
        /// <summary>
        /// Replaced with a new collection on each reload instead of being changed in place. Raising
        /// Listeretourprods is what updates the bindings.
        /// </summary>
        private ObservableCollection<retourprod> _Listeretourprods = new ObservableCollection<retourprod>();

        /// <summary>
        /// Builds a predicate from whichever bounds are set, comparing only the date parts, with
        /// both ends inclusive. For example, datedebut 3 March 15:00 and datefin 5 March keep rows
        /// from 3 March 00:00 through 5 March 23:59. With no bounds, all rows are kept. On an
        /// exception, the previous list stays in place.
        /// </summary>
        private void remplir_griddet()
        {

            try
            {

                System.Linq.Expressions.Expression<Func<retourprod, bool>> pre = null;
                if (datedebut != null && datefin != null)
                    pre = (m) => m.date.Date >= Convert.ToDateTime(datedebut).Date && m.date.Date <= Convert.ToDateTime(datefin).Date;
                else if (datedebut != null)
                    pre = (m) => (m.date.Date >= Convert.ToDateTime(datedebut).Date);
                else if (datefin != null)
                    pre = (m) => (m.date.Date <= Convert.ToDateTime(datefin).Date);
                if (pre != null)
                {

                    // Rows are read without tracking, so an edited row must be attached before it
                    // can be saved.
                    _Listeretourprods = new ObservableCollection<retourprod>(retourprod.GetProduitInfo(mycontext.retourprods.AsNoTracking().Where(pre)));
                }
                else
                {


                    _Listeretourprods = new ObservableCollection<retourprod>(retourprod.GetProduitInfo(mycontext.retourprods.AsNoTracking()));
                }


                RaisePropertyChanged("Listeretourprods");


            }
            catch (Exception ex)
            {
            }
        }
        [Command]
        public void Refresch()
        {
            try
            {
                mycontext = new departmentContext();
                remplir_griddet();
            }
            catch (Exception ex)
            { }
        }
        [Command]
        public void MyClose(object obj)
        {

        }
        [Command]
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


        [Command]
        public void Print(string obj)
        {
            try
            {

                var libelle = "Retour Production :";
                var client = mycontext.clients.Where(x => x.clientid == Myclientid).FirstOrDefault();
                if (client != null) libelle = libelle + " " + client.nom;
                if (datedebut != null) libelle = libelle + " DU : " + datedebut.Value.ToShortDateString();
                if (datefin != null) libelle = libelle + " AU : " + datefin.Value.ToShortDateString();

                mycalcul.PrintMyretourprodliste(new ObservableCollection<Galvalia.Model.retourprod>((((mygrid.VisibleItems) as ObservableCollection<object>).Select(x => (x as Galvalia.Model.retourprod)).ToList()))
                    , libelle
                    );


            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Bound list of rows. remplir_griddet sets the backing field and raises this property's
        /// name.
        /// </summary>
        public ObservableCollection<retourprod> Listeretourprods
        {
            get
            {
                try
                {
                    return _Listeretourprods;
                }
                catch (Exception ex)
                {

                }
                return null;
            }
            set
            {
                _Listeretourprods = value;
                RaisePropertyChanged("Listeretourprods");
            }
        }



    }
}
