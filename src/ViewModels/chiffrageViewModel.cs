/*
 * Backs the screen for a single chiffrage, an estimate, and its detchiffrage lines on top of the
 * DevExpress SingleObjectViewModel, which loads and saves the header through the unit of work.
 * Reads for lookups, grid layouts and revisions go through one lazily created departmentContext,
 * while every write (line deletion, tax recalculation, site change, cloning, new revisions) opens
 * its own short-lived context and transaction. Child windows for editing lines, transferring,
 * mailing or cloning are opened with a Closed handler that reloads the header, and the line grid
 * is reloaded too after line edits. OnEntityChanged copies header fields into the My* properties,
 * and each of those setters writes its value back into Entity. A change of payment mode detected
 * across a reload triggers recalculdet, which rewrites every line's taxes in SQL and then reloads
 * again.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Grid;
using Galvalia.Common;
using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using Galvalia.Services;
using Galvalia.Views;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Galvalia.ViewModels
{
    /// <summary>
    /// Keyed by the Int64 chiffrageid through the chiffrages set, and uses numerointerne as the
    /// display property passed to the base class; instances are meant to come from Create so the
    /// DevExpress POCO proxy adds commands and change notification.
    /// </summary>
    public class chiffrageViewModel : SingleObjectViewModel<chiffrage, Int64, IdepartmentContextUnitOfWork>
    {
        /// <summary>
        /// Index of the selected tab; myrefreshTab resets it to 0 and raises the change itself,
        /// since this auto-property does not notify.
        /// </summary>
        public int SelectedIndex { get; set; }
        /// <summary>
        /// Backing field for mycontext, created on first access and kept for the life of the view
        /// model.
        /// </summary>
        private departmentContext _context;
        private long Affaireid { get; set; }

        /// <summary>
        /// Shared read context for lookups, grid layouts, client data and revisions; writes in this
        /// class use separate departmentContext instances so a failed transaction does not leave
        /// changes tracked here.
        /// </summary>
        protected departmentContext mycontext
        {
            get { return _context ?? (_context = new departmentContext()); }
        }


        /// <summary>
        /// ViewModelSource.Create builds the runtime proxy, which turns the [Command] methods into
        /// bindable commands and gives the virtual properties (Columndets, TileEdit, EditOrder,
        /// Transfert) change notification or overriding.
        /// </summary>
        public static chiffrageViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null, string docid = null, long affaireid = 0)
        {
            return ViewModelSource.Create(() => new chiffrageViewModel(unitOfWorkFactory, parametre, docid, affaireid));
        }

        public WindowState WindowState { get; set; }


        /// <summary>
        /// Falls back to UnitOfWorkSource's default factory when none is given; docid and affaireid
        /// are stored for the view, and the margin flags are computed once here from the current
        /// user's rights.
        /// </summary>
        protected chiffrageViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null, string docid = null, long affaireid = 0)
            : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.chiffrages, x => x.numerointerne)
        {
            // Forwards the init info (primary key, unit-of-work policy) to the base class before
            // the other fields are set.
            OnParameterChanged(parametre);
            Docid = docid;
            Affaireid = affaireid;
            // The HT margin shows only when margins are enabled globally and the user is the
            // "Admin" login or holds the showmargeht right; for example showmarge false hides it
            // even for Admin.
            Showmargeht = mydbinit.showmarge && (  mydbinit.CurrentUser.login == "Admin" ||  mydbinit.CurrentUserdroit.showmargeht);
            RaisePropertyChanged(vm => vm.Showmargeht);
           
            // Unlike the HT flag, the TTC margin has no exception for the "Admin" login: it needs
            // both the global showmarge switch and the user's showmargettc right.
            Showmargettc = mydbinit.showmarge && mydbinit.CurrentUserdroit.showmargettc;
            RaisePropertyChanged(vm => vm.Showmargettc);




            // Classename identifies this screen by the string "chiffrageView".
            Classename = "chiffrageView";
        }


        #region"entités"
        /// <summary>
        /// Revision row selected in the revisions grid; Deleterevision acts on it.
        /// </summary>
        private chiffrage myCurrentrevision;
        public chiffrage MyCurrentrevision
        {
            get { return myCurrentrevision; }
            set
            {
                if (myCurrentrevision == value)
                    return;
                myCurrentrevision = value;
                RaisePropertyChanged(x => x.MyCurrentrevision);
            }
        }


        /// <summary>
        /// Line selected in the details grid; Editdetail and Deletedetail act on it and
        /// Wwchiffrage_Closed restores it after a reload.
        /// </summary>
        private detchiffrage myCurrentItem;
        public detchiffrage MyCurrentItem
        {
            get { return myCurrentItem; }
            set
            {
                if (myCurrentItem == value)
                    return;
                myCurrentItem = value;
                RaisePropertyChanged(x => x.MyCurrentItem);
            }
        }
        #endregion"entités"

        /// <summary>
        /// Opens the grid-layout editor for the detail grid as a tab. The keys are built from the
        /// field classeeditname, not from the argument, so they read
        /// "EditMasterViewdetailchiffrageView" and "MasterViewdetailchiffrageView".
        /// </summary>
        [Command]
        public void ConfigMasterView(string classeeditname)
        {
            try
            {
                // The same key string is given to the layout view model and to the tab, and the
                // layout view model gets this instance as its parent.
                var keyeditview = "EditMasterView" + this.classeeditname;
                var masterviewmodel = detailMasterViewModel.Create(null, this.classeeditname, keyeditview);
                masterviewmodel.ParentViewModel = this;
                var masterview = new Galvalia.Views.EditMasterView(null) { DataContext = masterviewmodel };

                string keytab = "MasterView" + this.classeeditname;
                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(masterview, keytab, keyeditview));
            }
            catch (Exception ex)
            {
                DXMessageBox.Show("Ereur", ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        /// <summary>
        /// Opens the line editor for a new line (detail id 0) of the current estimate; the estimate
        /// must be saved first because the editor needs a real chiffrageid.
        /// </summary>
        [Command]
        public void Adddetail()
        {
            try
            {
                // A new, unsaved estimate has no chiffrageid yet, so adding lines is skipped until
                // it is saved.
                if (IsNew()) return;
                MyCurrentItem = null;
                RaisePropertyChanged(x => x.MyCurrentItem);

                // modechiffrage 1 selects the chiffrageimpressionView editor; any other value uses
                // chiffragecomposantView. Both share the same constructor shape and the same
                // Closed handler.
                if (mydbinit.modechiffrage == 1)
                {
                    var wnd_chiffrage_ok = new chiffrageimpressionView(this, Entity.chiffrageid, 0);
                    wnd_chiffrage_ok.Closed += Wwchiffrage_Closed;
                    mydbinit.Showwindow(wnd_chiffrage_ok);
                }
                else
                {
                    var wnd_chiffrage_ok = new chiffragecomposantView(this, Entity.chiffrageid, 0);
                    wnd_chiffrage_ok.Closed += Wwchiffrage_Closed;
                    mydbinit.Showwindow(wnd_chiffrage_ok);
                }

            }
            catch (Exception e)
            {
                DXMessageBox.Show(e.Message);
            }

        }


        /// <summary>
        /// Runs when a line editor closes: reloads the header through myrefresh, then reloads the
        /// grid rows, and puts back the line that was selected before.
        /// </summary>
        async void Wwchiffrage_Closed(object sender, EventArgs e)
        {
            try
            {
                // Captured before the reload because remplirgriddet replaces Listedets and the
                // grid selection with it.
                var currentt = MyCurrentItem;
                myrefresh();
                await remplirgriddet();
                if (currentt is not null)
                    MyCurrentItem = currentt;
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Same editor choice as Adddetail, but passes the selected line's detchiffrageid so the
        /// editor opens that line; nothing happens when no line is selected.
        /// </summary>
        [Command]
        public void Editdetail()
        {
            try
            {
                if (MyCurrentItem == null) return;
                if (mydbinit.modechiffrage == 1)
                {
                    var wnd_chiffrage_ok = new chiffrageimpressionView(this, Entity.chiffrageid, MyCurrentItem.detchiffrageid);
                    wnd_chiffrage_ok.Closed += Wwchiffrage_Closed;
                    mydbinit.Showwindow(wnd_chiffrage_ok);
                }
                else
                {

                    var wnd_chiffrage_ok = new chiffragecomposantView(this, Entity.chiffrageid, MyCurrentItem.detchiffrageid);
                    wnd_chiffrage_ok.Closed += Wwchiffrage_Closed;
                    mydbinit.Showwindow(wnd_chiffrage_ok);
                }


            }
            catch (Exception e)
            {
                DXMessageBox.Show(e.Message);
            }

        }

        /// <summary>
        /// Captures the revisions GridControl passed from the view; only the first non-null grid is
        /// kept, so later calls are ignored.
        /// </summary>
        [Command]
        public void loadgridrevision(object obj)
        {
            try
            {
                if (obj != null && gridrevision == null)
                {
                    gridrevision = (GridControl)obj;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Deletes the selected revision after a Yes/No prompt, re-reading the row in a fresh
        /// context so the current database state decides whether it can go.
        /// </summary>
        [Command]
        public void Deleterevision()
        {
            try
            {
                if (MyCurrentrevision == null) return;
                // Answering No ends the command; any other result continues to the deletion.
                if (DXMessageBox.Show("Confirmation", Galvalia.Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No) return;
                using (var ctx = new departmentContext())
                {
                    try
                    {
                        var rev = ctx.chiffrages.Where(x => x.chiffrageid == MyCurrentrevision.chiffrageid).FirstOrDefault();
                        // A revision already transferred (transfere true) or no longer in the
                        // database is left untouched and the list is not reloaded.
                        if (rev == null || rev.transfere) return;
                        // Removal and SaveChanges run inside an explicit transaction; any
                        // exception rolls it back and the revisions list keeps its current
                        // content.
                        ctx.Database.BeginTransaction();
                        ctx.chiffrages.Remove(rev);
                        ctx.SaveChanges();
                        ctx.Database.CommitTransaction();
                        remplirrevision();
                    }
                    catch (Exception ex)
                    {
                        ctx.Database.RollbackTransaction();
                    }
                }
            }
            catch (Exception e)
            {
                DXMessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Captures the details GridControl on its first load and fills it with the estimate's
        /// lines; later calls with the grid already set do nothing.
        /// </summary>
        [Command]
        public async Task loadgrid(object obj)
        {
            try
            {
                if (obj != null && griddet == null)
                {

                    griddet = (GridControl)obj;
                    // Reading Lookupviews also seeds the default "Standard" layout when none
                    // exists for classeeditname.
                    masterview view = Lookupviews?.FirstOrDefault();
                    if (view is not null)
                    {
                        var viewid = view.masterviewid;
                    }
                    await remplirgriddet();
                }

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The details grid captured by loadgrid; remplirgriddet and Affectcolumndets write to it
        /// directly, so they need it set first.
        /// </summary>
        public DevExpress.Xpf.Grid.GridControl griddet { get; set; }
        public DevExpress.Xpf.Grid.GridControl gridrevision { get; set; }

        /// <summary>
        /// Layout class name under which the detail grid's master views are stored and looked up.
        /// </summary>
        string classeeditname { get; set; } = "detailchiffrageView";
        List<masterview> _view;
        /// <summary>
        /// Re-queries the saved grid layouts for classeeditname on every read. When none exist and
        /// no masterviewclasse with that libelle exists either, it inserts that class (table
        /// "detchiffrage") plus a public standard view named "Standard", then queries again.
        /// </summary>
        public List<masterview> Lookupviews
        {
            get
            {
                try
                {
                    _view = mydbinit.GetListMasterview(classeeditname, mycontext);
                    // Seeding is attempted only when the list is empty; an existing class with no
                    // views leaves the list empty.
                    if (!_view.Any())
                    {
                        // AsNoTracking keeps this existence check out of the shared context's
                        // change tracker.
                        if (mycontext.masterviewclasses.AsNoTracking().Where(x => x.libelle == classeeditname).FirstOrDefault() == null)
                        {
                            using (var ctx = new departmentContext())
                            {
                                try
                                {

                                    ctx.masterviewclasses.Add(new masterviewclasse() { libelle = classeeditname, tablename = "detchiffrage", titre = "Détails Chiffrages", isvisible = true });
                                    ctx.masterviews.Add(new masterview() { classename = classeeditname, libelle = "Standard", tablename = "detchiffrage", standard = true, ispublic = true });
                                    ctx.SaveChanges();
                                }
                                catch (Exception ex)
                                {

                                }
                            }
                            // Queried again through mycontext so the freshly inserted standard
                            // view appears in the returned list.
                            _view = mydbinit.GetListMasterview(classeeditname, mycontext);
                        }

                    }
                    return _view;
                }
                catch (Exception ex)
                {

                }
                // Any exception while reading or seeding makes the property return null rather
                // than an empty list.
                return null;

            }
            set
            {
                _view = value;
                RaisePropertyChanged(x => x.Lookupviews);
            }
        }
        /// <summary>
        /// Builds the detail grid from a saved layout: search panel, filter row, total summaries,
        /// sort order and the column list taken from the visible masterviewdets rows of viewid,
        /// ordered by ordree. Nothing changes when the layout is not found.
        /// </summary>
        void Affectcolumndets(GridControl griddata, int viewid, string classename)
        {
            try
            {
                var mastv = mydbinit.GetMasterview(classename, viewid, mycontext);
                if (mastv != null)
                {
                    // allowfiltermulticolumn is compared with true, so a null value hides the
                    // search panel just like false.
                    griddet.View.ShowSearchPanelMode = mastv.allowfiltermulticolumn == true ? ShowSearchPanelMode.Always : ShowSearchPanelMode.Never;
                    // Position code 0 centres the search panel, 1 stretches it, 2 aligns it right,
                    // and any other value, such as 3 or -1, aligns it left.
                    griddet.View.SearchPanelHorizontalAlignment = mastv.filtermulticolumnposition == 0 ? HorizontalAlignment.Center : mastv.filtermulticolumnposition == 1 ? HorizontalAlignment.Stretch : mastv.filtermulticolumnposition == 2 ? HorizontalAlignment.Right : HorizontalAlignment.Left;
                    ((TableView)griddet.View).ShowAutoFilterRow = !mastv.hidefilterrow;
                    ((TableView)griddet.View).ShowTotalSummary = mastv.showsummary;
                    // showcriteria is passed to every non-boolean column; boolean columns always
                    // get false.
                    var allowcriteria = mastv.showcriteria;
                    // Only visible detail rows become columns, and their ordree value fixes the
                    // column order.
                    var dtt = mycontext.masterviewdets.AsNoTracking().Where(x => x.masterviewid == viewid && x.visible == true).OrderBy(x => x.ordree).ToList();
                    List<Column> columns = new List<Column>();
                    List<Column> columnsfonc = new List<Column>();
                    foreach (var dtl in dtt)
                    {
                        // The stored coltype is a .NET type name string; any name not listed here,
                        // such as "System.String" or "System.Int32", falls through to a string
                        // column.
                        if (dtl.coltype == "System.Int64")
                            columns.Add(new Column(dtl.libelle, dtl.caption, FieldTypes.Int, dtl.displayformat, dtl.largeur, dtl.minlargeur, dtl.maxlargeur, dtl.istotal, allowcriteria));
                        else if (dtl.coltype == "System.Decimal")
                            columns.Add(new Column(dtl.libelle, dtl.caption, FieldTypes.Decimal, (!string.IsNullOrEmpty(dtl.displayformat)) ? dtl.displayformat : "{0:### ### ##0.000}", dtl.largeur, dtl.minlargeur, dtl.maxlargeur, dtl.istotal, allowcriteria));
                        else if (dtl.coltype == "System.Boolean")
                            columns.Add(new Column(dtl.libelle, dtl.caption, FieldTypes.Bool, dtl.displayformat, dtl.largeur, dtl.minlargeur, dtl.maxlargeur, false, false));
                        else if (dtl.coltype == "System.DateTime")
                            columns.Add(new Column(dtl.libelle, dtl.caption, FieldTypes.Date, !string.IsNullOrEmpty(dtl.displayformat) ? dtl.displayformat : "dd/MM/yyyy", dtl.largeur, dtl.minlargeur, dtl.maxlargeur, false, allowcriteria));
                        else
                            columns.Add(new Column(dtl.libelle, dtl.caption, FieldTypes.String, dtl.displayformat, dtl.largeur, dtl.minlargeur, dtl.maxlargeur, dtl.istotal, allowcriteria));

                    }
                    // Columndets is virtual, so on the POCO proxy this assignment notifies
                    // bindings.
                    Columndets = columns;


                    // With summaries on, the first column not flagged as a total gets a Count
                    // item, and every total column gets a Sum item that uses the column's own Mask
                    // as display format.
                    if (mastv.showsummary)
                    {
                        // For example with columns A (total), B and C, the Count item goes on B
                        // and a Sum goes on A.
                        var grpitm = columns.Where(x => x.Istotal == false).FirstOrDefault();
                        if (grpitm is not null)
                            griddet.TotalSummary.Add(new GridSummaryItem
                            {
                                SummaryType = DevExpress.Data.SummaryItemType.Count,
                                FieldName = grpitm.FieldName,
                                DisplayFormat = "{0}",

                            });
                        // Summary items are added to the grid's existing TotalSummary collection
                        // without clearing it first.
                        foreach (var dtl in columns.Where(x => x.Istotal == true))
                        {

                            griddet.TotalSummary.Add(new GridSummaryItem
                            {
                                SummaryType = DevExpress.Data.SummaryItemType.Sum,
                                FieldName = dtl.FieldName,
                                DisplayFormat = dtl.Mask
                            });
                        }

                    }
                    // Sorting is rebuilt only when the layout allows it and has sort rows; the
                    // grid's previous sort is cleared first.
                    if (mastv.allowSorting)
                    {
                        var lstsrt = mastv.masterviewtrie;
                        if (lstsrt is not null)
                        {
                            griddet.ClearSorting();
                            foreach (var dsrt in lstsrt.OrderBy(x => x.ordree))
                            {
                                // Any tritype other than the exact string "Ascending" sorts
                                // descending, so "ascending" in lower case gives a descending
                                // sort.
                                var sorting = new GridSortInfo(dsrt.libelle, dsrt.tritype == "Ascending" ? System.ComponentModel.ListSortDirection.Ascending : System.ComponentModel.ListSortDirection.Descending);
                                griddet.SortInfo.Add(sorting);
                            }
                        }
                    }

                    // Checked against the columns present before ColumnsSource is assigned below,
                    // so the pin applies to the first column currently in the grid.
                    if (griddet.Columns.Count > 0)
                    {

                        griddet.Columns[0].Fixed = FixedStyle.Left;
                    }


                    // Setting ColumnsSource makes the grid generate its columns from the Column
                    // objects built above.
                    griddet.ColumnsSource = Columndets;
                    griddet.RefreshData();
                }
            }
            catch (Exception ex)
            {

            }

        }
        /// <summary>
        /// Column definitions for the detail grid, produced by Affectcolumndets.
        /// </summary>
        public virtual List<Column> Columndets { get; set; }

        /// <summary>
        /// Deletes the selected line after a Yes/No prompt and reloads the grid; the lookup matches
        /// both the estimate id and the line id, so a line of another estimate cannot be removed
        /// from here.
        /// </summary>
        [Command]
        public async Task Deletedetail()
        {
            try
            {
                if (myCurrentItem == null) return;
                if (DXMessageBox.Show("Confirmation", Galvalia.Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No) return;
                using (var ctx = new departmentContext())
                {
                    try
                    {

                        // The transaction is committed even when no matching row is found, in
                        // which case nothing is saved.
                        ctx.Database.BeginTransaction();
                        var dtt = ctx.detchiffrages.Where(x => x.chiffrageid == Entity.chiffrageid && x.detchiffrageid == MyCurrentItem.detchiffrageid).FirstOrDefault();
                        if (dtt != null)
                        {
                            ctx.detchiffrages.Remove(dtt);
                            ctx.SaveChanges();
                        }
                        ctx.Database.CommitTransaction();
                        await remplirgriddet();

                    }
                    catch (Exception ex)
                    {
                        ctx.Database.RollbackTransaction();

                    }
                }

            }
            catch (Exception e)
            {
                DXMessageBox.Show(e.Message);
            }

        }


        /// <summary>
        /// Rows shown in the detail grid; remplirgriddet replaces the whole collection on each
        /// reload and this setter raises the change.
        /// </summary>
        public ObservableCollection<detchiffrage> Listedets
        {
            get
            {
                try
                {
                    return _Listedets;
                }
                catch (Exception ex)
                {

                }
                return null;
            }
            set
            {
                _Listedets = value;
                RaisePropertyChanged(x => x.Listedets);
            }
        }

        /// <summary>
        /// Component rows of the estimate, held with change notification.
        /// </summary>
        public ObservableCollection<composantchiffrage> Listerecomposants
        {
            get
            {
                try
                {
                    return _Listerecomposants;
                }
                catch (Exception ex)
                {

                }
                return null;
            }
            set
            {
                _Listerecomposants = value;
                RaisePropertyChanged(x => x.Listerecomposants);
            }
        }

        /// <summary>
        /// Backing store for Listerevisions, replaced wholesale by remplirrevision.
        /// </summary>
        ObservableCollection<chiffrage> _Listerevisions;

        /// <summary>
        /// Other estimates in the same revision series as the current one, for the revisions grid.
        /// </summary>
        public ObservableCollection<chiffrage> Listerevisions
        {
            get
            {
                try
                {

                    return _Listerevisions;
                }
                catch (Exception ex)
                {

                }
                return null;
            }
            set
            {
                _Listerevisions = value;
                RaisePropertyChanged(x => x.Listerevisions);
            }
        }

        ObservableCollection<detchiffrage> _Listedets;
        ObservableCollection<composantchiffrage> _Listerecomposants;

        /// <summary>
        /// Per-total rows behind Viewtotal.
        /// </summary>
        private ObservableCollection<Common.Detailtotal> itemstotal = new ObservableCollection<Common.Detailtotal>();
        /// <summary>
        /// Returns a new ListCollectionView over itemstotal on every read, so each binding gets its
        /// own view with its own sorting and current item.
        /// </summary>
        public ListCollectionView Viewtotal
        {
            get { return new ListCollectionView(itemstotal); }
        }
        /// <summary>
        /// Reloads Listerevisions for saved estimates; a new estimate keeps the previous list.
        /// </summary>
        void remplirrevision()
        {

            try
            {
                if (IsNew()) return;
                // Revisions share the root id. The series is the root plus every row whose
                // affaireid equals the root id, and the estimate being shown is always left out.
                var affid = (Entity.affaireid == 0 ? Entity.chiffrageid : Entity.affaireid);
                // For a root estimate with id 40 (affaireid 0), affid is 40, so the list holds
                // every row whose affaireid is 40 except the one on screen.
                Listerevisions = new ObservableCollection<chiffrage>(chiffrage.GetInfo(mycontext.chiffrages.AsNoTracking().Where(x => x.chiffrageid != Entity.chiffrageid && (x.affaireid == affid || x.chiffrageid == affid))));
                RaisePropertyChanged(x => x.Listerevisions);

            }
            catch (Exception ex)
            {

            }

        }

        /// <summary>
        /// Reloads the estimate's lines into Listedets through a fresh context, so it sees rows
        /// just written by other contexts, and hands the collection to griddet.
        /// </summary>
        public async Task remplirgriddet()
        {
            try
            {
                if (!IsNew())
                {


                    using (var ctx = new departmentContext())
                    {
                        // The query is materialised with ToList inside the using block, so the
                        // collection no longer depends on the context once it is disposed.
                        Listedets = new ObservableCollection<detchiffrage>(detchiffrage.GetProduitInfo(ctx.detchiffrages.Where(x => x.chiffrageid == Entity.chiffrageid)).ToList());
                        // ItemsSource is set directly rather than through a binding, so this line
                        // requires loadgrid to have stored griddet.
                        griddet.ItemsSource = Listedets;

                    }

                }
            }
            catch (Exception ex)
            {


            }
        }


        /// <summary>
        /// Computed once in the constructor.
        /// </summary>
        public bool Showmargeht { get; set; }
        public bool Showmargettc { get; set; }


        /// <summary>
        /// Opens the full-clone window with the current entity and this view model; that window can
        /// call clonerchiffrage to copy lines into this estimate.
        /// </summary>
        [Command]
        public void Cloner(object obj)
        {
            try
            {
                mydbinit.Showwindow(new clonechiffragecompletView(Entity, this));
            }
            catch (Exception ex)
            {
                DXMessageBox.Show("Erreur", ex.Message);
            }
        }
        /// <summary>
        /// Reloads the whole screen after an outside change: selects the first tab, reloads the
        /// entity, marks the details as needing reload and refreshes the revisions.
        /// </summary>
        public void myrefreshTab()
        {
            SelectedIndex = 0;
            RaisePropertyChanged(x => x.SelectedIndex);
            myrefresh();
            Loadeddetail = false;
            // The boxed 0 is not null, so EditOrder reloads the revisions; only a null argument
            // skips it.
            EditOrder(0);
        }

        public virtual string TileEdit
        {
            get;
            set;
        }

        /// <summary>
        /// Only passes the parameter to the base, which uses the init info to load the entity.
        /// </summary>
        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);

        }

        /// <summary>
        /// Mode id recorded before a reload; OnEntityChanged compares it with the reloaded mode to
        /// detect a change of payment mode.
        /// </summary>
        int ancienmodeid;
        int anciensiteid;
        /// <summary>
        /// Reloads the current entity from the database by its key, after calling OnEntitySaved
        /// with the same key and entity.
        /// </summary>
        public void myrefresh()
        {
            try
            {
                // Must be captured before LoadEntityByKey, because the reload runs
                // OnEntityChanged, which compares this value with the new mode.
                ancienmodeid = Mymodeid;
                OnEntitySaved(Entity.chiffrageid, Entity);
                LoadEntityByKey(Entity.chiffrageid);


            }
            catch (Exception e)
            {


            }
        }

        /// <summary>
        /// Mirrors IsNew after each entity change; starts true.
        /// </summary>
        private bool _Mystate = true;
        public bool Mystate
        {

            get { return _Mystate; }
            set
            {
                _Mystate = value;
                RaisePropertyChanged(vm => vm.Mystate);
            }

        }
        /// <summary>
        /// Rewrites the tax columns of every line with raw SQL when the payment mode differs from
        /// the one recorded before the last reload, then reloads the entity. A mode with both
        /// istaxe and istva zeroes all taxes; istva alone applies the two product taxes without
        /// TVA; istaxe alone applies only TVA; neither applies both product taxes and TVA.
        /// </summary>
        public void recalculdet()
        {
            try
            {
                // ancienmodeid is 0 until OnEntityChanged has run once, so the first load never
                // recalculates.
                if (ancienmodeid > 0 && ancienmodeid != Mymodeid)
                {
                    var md = mycontext.modepieces.Where(x => x.modepieceid == Entity.modepieceid).FirstOrDefault();
                    if (md != null)
                    {

                        // Both flags set: every tax field is zeroed and each TTC total is copied
                        // from its HT counterpart in a single UPDATE over the estimate's lines.
                        if (md.istaxe && md.istva)
                        {
                            using (var ctx = new departmentContext())
                            {
                                try
                                {
                                    ctx.Database.BeginTransaction();
                                    ctx.Database.ExecuteSqlRaw("update detchiffrages set taxe1=0,taxe2=0,tva=0,vtaxe1=0,vtaxe2=0,vtva=0,ttc=ht,totalttc=totalht,totalttcnet=totalhtnet where chiffrageid={0}", Entity.chiffrageid);
                                    ctx.Database.CommitTransaction();
                                }
                                catch (Exception ex)
                                {
                                    ctx.Database.RollbackTransaction();
                                }

                            }
                        }
                        else if (md.istva)
                        {
                            // istva alone: taxe1 and taxe2 come from the product's dcvente and
                            // fodecvente and TVA is zero. With totalhtnet 100, dcvente 1 and
                            // fodecvente 2, vtaxe1 is 1, vtaxe2 is 2 and htnetfodec becomes 100 ×
                            // 1.03 = 103.
                            decimal taxe1 = 0, taxe2 = 0, vtaxe1 = 0, vtaxe2 = 0, totalttc = 0, totalttcnet = 0, htnetfodec = 0;
                            using (var ctx = new departmentContext())
                            {
                                try
                                {
                                    var dtt = ctx.detchiffrages.Where(x => x.chiffrageid == Entity.chiffrageid);
                                    ctx.Database.BeginTransaction();
                                    foreach (var item in dtt)
                                    {
                                        // The product row is read for each line; a line whose
                                        // product is missing makes pr null, the exception rolls
                                        // back the transaction and no line of the estimate is
                                        // updated.
                                        var pr = ctx.produits.AsNoTracking().Where(x => x.produitid == item.produitid).FirstOrDefault();
                                        taxe1 = pr.dcvente;
                                        taxe2 = pr.fodecvente;
                                        vtaxe1 = item.totalhtnet * taxe1 / 100;
                                        htnetfodec = item.totalhtnet;
                                        vtaxe2 = htnetfodec * taxe2 / 100;
                                        htnetfodec = htnetfodec * (1 + taxe2 / 100 + taxe1 / 100);
                                        totalttc = item.totalht + vtaxe1 + vtaxe2;
                                        totalttcnet = item.ht * (1 + taxe1 / 100 + taxe2 / 100);


                                        // Positional arguments go into the SQL as parameters; ttc
                                        // receives ht × (1 + rates), totalttc receives totalht
                                        // plus both tax amounts, and totalttcnet receives
                                        // htnetfodec.
                                        ctx.Database.ExecuteSqlRaw("update detchiffrages set taxe1={0},taxe2={1},tva=0,vtaxe1={2},vtaxe2={3},vtva=0,ttc={4},totalttc={5},totalttcnet={6} where detchiffrageid={7}", taxe1, taxe2, vtaxe1, vtaxe2, totalttcnet, totalttc, htnetfodec, item.detchiffrageid);

                                    }
                                    ctx.Database.CommitTransaction();
                                }
                                catch (Exception ex)
                                {
                                    ctx.Database.RollbackTransaction();
                                }

                            }
                        }
                        else if (md.istaxe)
                        {
                            // istaxe alone: taxe1 and taxe2 are zero and only the product's TVA
                            // rate applies. With totalhtnet 100 and tvavente 19, vtva is 19 and
                            // htnetfodec is 119.
                            decimal taxe1 = 0, taxe2 = 0, vtaxe1 = 0, vtaxe2 = 0, vtva = 0, totalttc = 0, totalttcnet = 0, htnetfodec = 0;
                            using (var ctx = new departmentContext())
                            {
                                try
                                {
                                    var dtt = ctx.detchiffrages.Where(x => x.chiffrageid == Entity.chiffrageid);
                                    ctx.Database.BeginTransaction();
                                    foreach (var item in dtt)
                                    {
                                        var pr = ctx.produits.AsNoTracking().Where(x => x.produitid == item.produitid).FirstOrDefault();
                                        taxe1 = 0;
                                        taxe2 = 0;
                                        // The loop body runs once and then leaves through break.
                                        while (true)
                                        {


                                            vtaxe1 = 0;
                                            htnetfodec = item.totalhtnet;
                                            vtaxe2 = 0;
                                            vtva = htnetfodec * pr.tvavente / 100;
                                            htnetfodec = htnetfodec * (1 + pr.tvavente / 100);
                                            totalttc = item.totalht + vtaxe1 + vtva;
                                            totalttcnet = item.ht * (1 + pr.tvavente / 100);
                                            break;
                                        }
                                        ;

                                        // Same column mapping as the other branches, with tva set
                                        // from the product's tvavente.
                                        ctx.Database.ExecuteSqlRaw("update detchiffrages set taxe1={0},taxe2={1},tva={2},vtaxe1={3},vtaxe2={4},vtva={5},ttc={6},totalttc={7},totalttcnet={8} where detchiffrageid={9}", taxe1, taxe2, pr.tvavente, vtaxe1, vtaxe2, vtva, totalttcnet, totalttc, htnetfodec, item.detchiffrageid);

                                    }
                                    ctx.Database.CommitTransaction();
                                }
                                catch (Exception ex)
                                {
                                    ctx.Database.RollbackTransaction();
                                }

                            }
                        }
                        else
                        {
                            // Neither flag: the two product taxes apply first, then TVA on the
                            // taxed amount. With totalhtnet 100, dcvente 1, fodecvente 2 and
                            // tvavente 19, htnetfodec becomes 103, vtva 19.57 and htnetfodec
                            // 122.57.
                            decimal taxe1 = 0, taxe2 = 0, vtaxe1 = 0, vtaxe2 = 0, vtva = 0, totalttc = 0, totalttcnet = 0, htnetfodec = 0;
                            using (var ctx = new departmentContext())
                            {
                                try
                                {
                                    var dtt = ctx.detchiffrages.Where(x => x.chiffrageid == Entity.chiffrageid);
                                    ctx.Database.BeginTransaction();
                                    foreach (var item in dtt)
                                    {
                                        var pr = ctx.produits.AsNoTracking().Where(x => x.produitid == item.produitid).FirstOrDefault();
                                        taxe1 = pr.dcvente;
                                        taxe2 = pr.fodecvente;
                                        vtaxe1 = item.totalhtnet * taxe1 / 100;
                                        htnetfodec = item.totalhtnet;
                                        vtaxe2 = htnetfodec * taxe2 / 100;
                                        htnetfodec = htnetfodec * (1 + taxe2 / 100 + taxe1 / 100);
                                        vtva = htnetfodec * pr.tvavente / 100;
                                        htnetfodec = htnetfodec * (1 + pr.tvavente / 100);
                                        totalttc = item.totalht + vtaxe1 + vtaxe2 + vtva;
                                        // The per-unit value compounds the same way: ht × 1.03 ×
                                        // 1.19 with the rates above.
                                        totalttcnet = item.ht * (1 + taxe1 / 100 + taxe2 / 100) * (1 + pr.tvavente / 100);


                                        ctx.Database.ExecuteSqlRaw("update detchiffrages set taxe1={0},taxe2={1},tva={2},vtaxe1={3},vtaxe2={4},vtva={5},ttc={6},totalttc={7},totalttcnet={8} where detchiffrageid={9}", taxe1, taxe2, pr.tvavente, vtaxe1, vtaxe2, vtva, totalttcnet, totalttc, htnetfodec, item.detchiffrageid);

                                    }
                                    ctx.Database.CommitTransaction();
                                }
                                catch (Exception ex)
                                {
                                    ctx.Database.RollbackTransaction();
                                }

                            }
                        }


                    }

                }
                // Runs whether or not anything was recalculated; the reload stores the current
                // mode in ancienmodeid, so the OnEntityChanged it triggers does not call
                // recalculdet again.
                myrefresh();

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);

            }
        }
        /// <summary>
        /// Refreshes the screen state from a newly loaded or reset Entity: lock flags, tab title
        /// and the My* properties. It detects a payment-mode change to recalculate line taxes and,
        /// for a new estimate, picks the default condition text.
        /// </summary>
        protected override void OnEntityChanged()
        {
            base.OnEntityChanged();
            // Mystate is read further down to decide whether to apply the default condition.
            Mystate = IsNew();
            if (Entity != null && Repository.HasPrimaryKey(Entity))
            {
                // The site is locked for a saved estimate that already has quantity when the user
                // lacks the "updatesitevente" right.
                Nochangesite = !IsNew() && Entity.totalqte > 0 && !mydbinit.verifdroitbyname("updatesitevente");
                RaisePropertyChanged(vm => vm.Nochangesite);
                // The client is locked for a saved estimate with quantity when the user lacks the
                // client-update right or the estimate has been transferred.
                Nochangeclient = !IsNew() && Entity.totalqte > 0 && (notupdateclient == true || Entity.transfere == true);
                RaisePropertyChanged(vm => vm.Nochangeclient);
                if (!IsNew())
                    TileEdit = "Chiffrage  N° " + Entity.chiffragenumero;
                else
                    TileEdit = "Nouveau Chiffrage";
                RaisePropertyChanged(vm => vm.TileEdit);

                // Each My* setter skips equal values and otherwise writes the value back into
                // Entity, so assigning the loaded values here leaves the entity unchanged.
                Myclientid = Entity.clientid;
                RaisePropertyChanged(vm => vm.Myclientid);
                Mymodeid = Entity.modepieceid;
                RaisePropertyChanged(vm => vm.Mymodeid);
                Mydescription = Entity.description;
                RaisePropertyChanged(vm => vm.Mydescription);
                Myetatid = Entity.etatdevisid;
                RaisePropertyChanged(vm => vm.Myetatid);
                Mymodalitereglementid = Entity.modalitereglementid;
                RaisePropertyChanged(vm => vm.Mymodalitereglementid);
                Mysiteid = Entity.siteid;
                RaisePropertyChanged(vm => vm.Mysiteid);
                // A mode differing from the one recorded by myrefresh means the payment mode
                // changed across the reload, so line taxes are recomputed and the details are
                // marked for reload.
                if (ancienmodeid > 0 && ancienmodeid != Mymodeid)
                {
                    recalculdet();
                    Loadeddetail = false;
                }
                EditOrder(0);
                // Recorded after the comparison so the next reload compares against this mode.
                ancienmodeid = Mymodeid;
                anciensiteid = Mysiteid;
                // Only while Mystate is true, the first defaultconfig with typeid 100 and
                // paramboolvalue true becomes the condition, and its setter copies its text into
                // the description.
                if (Mystate)
                {
                    var df = mydbinit.mydefaultconfigs.Where(x => x.typeid == 100 && x.paramboolvalue == true).FirstOrDefault();
                    if (df != null)
                    {
                        Myconditionid = df.defaultconfigid;
                        RaisePropertyChanged(vm => vm.Myconditionid);
                    }
                }

                // A null employeeid on the entity clears the employee selection instead of keeping
                // the previous one.
                if (Entity.employeeid != null)
                { Myemployeeid = Entity.employeeid.Value; RaisePropertyChanged(vm => vm.Myemployeeid); }
                else
                { Myemployeeid = null; RaisePropertyChanged(vm => vm.Myemployeeid); }
            }
            else
            {
                TileEdit = "Nouveau Chiffrage";
                RaisePropertyChanged(vm => vm.TileEdit);
            }

        }


        /// <summary>
        /// Payment terms of the estimate; the setter writes the value into
        /// Entity.modalitereglementid, so Entity must not be null.
        /// </summary>
        private int? mymodalitereglementid;
        public int? Mymodalitereglementid
        {
            get
            {
                return mymodalitereglementid;
            }
            set
            {
                if (mymodalitereglementid == value)
                    return;
                mymodalitereglementid = value;
                RaisePropertyChanged(x => x.Mymodalitereglementid);
                Entity.modalitereglementid = Mymodalitereglementid;
            }
        }



        List<modalitereglement> _Lookupmodalitereglements;
        /// <summary>
        /// Loaded on first read from the shared context and cached; later reads return the same
        /// list.
        /// </summary>
        public List<modalitereglement> Lookupmodalitereglements
        {
            get
            {
                if (_Lookupmodalitereglements == null)
                {
                    _Lookupmodalitereglements = mycontext.modalitereglements.AsNoTracking().ToList();
                }
                return _Lookupmodalitereglements;
            }
            set
            {
                if (_Lookupmodalitereglements == value)
                    return;
                _Lookupmodalitereglements = value;
                RaisePropertyChanged(x => x.Lookupmodalitereglements);
            }
        }

        /// <summary>
        /// Forces bindings to re-read the entity by setting it to null and back, then raises change
        /// notification for all properties.
        /// </summary>
        void ChildViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var currentEntity = Entity;
            Entity = null;
            Entity = currentEntity;
            this.RaisePropertiesChanged();
        }



        /// <summary>
        /// DevExpress lookup collection of currencies, created through the base class helper.
        /// </summary>
        public IEntitiesViewModel<devise> Lookupdevises
        {
            get
            {
                return GetLookUpEntitiesViewModel<chiffrageViewModel, devise, int>(x => x.Lookupdevises, x => x.devises);
            }
        }
        /// <summary>
        /// Set in OnEntityChanged; this auto-property does not notify, so that method raises the
        /// change.
        /// </summary>
        public bool Nochangesite { get; set; }
        /// <summary>
        /// Starts at the current site's id, so a new estimate defaults to it.
        /// </summary>
        int _Mysiteid = mydbinit.mysite.siteid;
        public int Mysiteid
        {
            get { return _Mysiteid; }
            set
            {
                if (_Mysiteid == value) return;
                _Mysiteid = value;
                RaisePropertyChanged(x => x.Mysiteid);
                // Only positive ids are written into the entity; 0 or a negative value changes the
                // property but not Entity.siteid.
                if (_Mysiteid > 0) Entity.siteid = Mysiteid;


            }
        }

        private devise selecteddevise;
        public devise Selecteddevise
        {
            get { return selecteddevise; }
            set
            {
                if (selecteddevise == value)
                    return;
                selecteddevise = value;
                RaisePropertyChanged(x => x.Selecteddevise);
            }
        }





        /// <summary>
        /// Copies the selected lookups into the entity, sets the stamp duty and, for a new
        /// estimate, fills site, user and number before the base save. Any exception shows its
        /// message and reports the save as failed.
        /// </summary>
        protected override bool SaveCore()
        {
            try
            {
                if (Selectedclient != null) Entity.clientid = Selectedclient.clientid;
                if (Selectedetat != null) Entity.etatdevisid = Selectedetat.etatdevisid;
                if (Selectedmode != null) Entity.modepieceid = Selectedmode.modepieceid;
                // The client's currency is used only when no currency is selected and the client
                // has one.
                if (Selecteddevise == null && Selectedclient != null)
                    if (Selectedclient.deviseid != null)
                        Entity.deviseid = Selectedclient.deviseid;
                // A mode flagged istimbre sets droittimbre to 0; with no mode selected or an
                // unflagged mode, the company's droittimbre is used.
                if (Selectedmode != null && Selectedmode.istimbre) Entity.droittimbre = 0;
                else Entity.droittimbre = mydbinit.mysociete.droittimbre;



                // For a new estimate droittimbre is set to the company value regardless of the
                // mode rule above.
                if (IsNew())
                {
                    if (Mysiteid <= 0)
                        Entity.siteid = mydbinit.mysite.siteid;

                    Entity.userid = mydbinit.userid;
                    Entity.droittimbre = mydbinit.mysociete.droittimbre;
                    // The number is computed by chiffrage.Getnumber from the estimates of the same
                    // year and site.
                    Entity.chiffragenumero = chiffrage.Getnumber(mycontext.chiffrages.AsNoTracking(), Entity.chiffragedate.Year, Entity.siteid);
                }
                return base.SaveCore();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
                return false;
            }
        }


        /// <summary>
        /// Marks the estimate screen as loaded and, for a saved estimate, reloads its revisions.
        /// </summary>
        [Command]
        public void ViewLoaded()
        {
            try
            {
                if (!IsNew())
                {
                    Loadeddevis = true;
                    EditOrder(0);

                }



            }
            catch (Exception ex)
            {

            }
            // Set again after the try block, so the flag is true even when the reload fails or the
            // estimate is new.
            Loadeddevis = true;
        }
        public bool Loadeddetail { get; set; }
        public bool Loadeddevis { get; set; }

        /// <summary>
        /// Opens the transfer window for a saved, not yet transferred estimate, passing its id,
        /// client and entity; the header reloads when the window closes.
        /// </summary>
        private void createcdevis()
        {
            try {
                // Transferred estimates cannot be transferred again.
                if (IsNew() || Entity.transfere) return;
                var wnd = new mastertransfertchiffrage(Entity.chiffrageid, Entity.clientid, Entity);
                wnd.Closed += Rr_Closed;
                mydbinit.Showwindow(wnd);
            }
            catch (DbException ex)
            {                
                MessageBox.Show(ex.Message, "Erreur: "+  ex.HResult.ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Dispatches transfers by the command parameter: "cdevis" opens the transfer window,
        /// "facture" prepares an invoice transfer, any other value does nothing.
        /// </summary>
        [Command]
        public virtual void Transfert(object parameter)
        {
            try
            {
                if (IsNew() || Entity.transfere) return;
                if (parameter != null)
                {
                    // A parameter that is not a string becomes null through the as cast and falls
                    // to the default case.
                    switch (parameter as string)
                    {
                        case "cdevis":
                            createcdevis();
                            break;
                        case "facture":
                            createfacture();
                            break;
                        default:
                            break;
                    }
                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Sets up the invoice transfer window: the view model receives the estimate id, mode,
        /// site, transfer type 3 and a title carrying the estimate number, and the header reloads
        /// when the window closes.
        /// </summary>
        private void createfacture()
        {
            try {
                if (IsNew() || Entity.transfere) return;
                var wnddoc = new Views.mastertransfert();

                var vmm = new Views.masterfactViewModel(wnddoc);

                Dictionary<string, object> params1 = new Dictionary<string, object>();
                params1.Add("documentid", Entity.chiffrageid);
                params1.Add("modeid", Entity.modepieceid);
                params1.Add("siteid", Entity.siteid);
                params1.Add("typetransfertid", 3);
                params1.Add("Mytitle", "Transfert Devis de Vente N° : " + Entity.chiffragenumero + " ---> Facture");
                // getparams receives the dictionary before the window gets its DataContext.
                vmm.getparams(params1);

                wnddoc.DataContext = vmm;

                wnddoc.Closed += Rr_Closed;
                mydbinit.Showwindow(wnddoc);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message, "Erreur: " + ex.HResult.ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Shared Closed handler for transfer and mail windows: reloads the header only, not the
        /// line grid.
        /// </summary>
        private void Rr_Closed(object sender, EventArgs e)
        {
            try
            {
                myrefresh();
            }
            catch (Exception ex)
            {

            }
        }

        public bool Loadedpiece { get; set; }
        bool Loadednote { get; set; }

        /// <summary>
        /// Stores the Frame passed from the view and reloads the revisions.
        /// </summary>
        [Command]
        public void LoadFram(object obj)
        {
            try
            {
                if (obj != null)
                {

                    myfram = obj as Frame;
                    EditOrder(0);

                }

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Virtual command that reloads the revisions list for any non-null parameter; the
        /// parameter's value is not otherwise read.
        /// </summary>
        [Command]
        public virtual void EditOrder(object parameter)
        {

            try
            {
                if (parameter != null)
                {
                    remplirrevision();


                }

            }
            catch (Exception ex)
            {

            }
        }


        /// <summary>
        /// Frame stored by LoadFram.
        /// </summary>
        private Frame myfram;
        /// <summary>
        /// Estimate status id; the setter writes it into Entity.etatdevisid.
        /// </summary>
        private int myetatid;
        public int Myetatid
        {
            get { return myetatid; }
            set
            {
                if (myetatid == value)
                    return;
                myetatid = value;
                RaisePropertyChanged(x => x.Myetatid);
                Entity.etatdevisid = Myetatid;
            }
        }
        /// <summary>
        /// Unlike the other setters, this one raises the change and writes Entity.description even
        /// when the value is unchanged.
        /// </summary>
        private string mydescription;
        public string Mydescription
        {
            get { return mydescription; }
            set
            {
                if (mydescription != value)
                    mydescription = value;
                RaisePropertyChanged(x => x.Mydescription);
                Entity.description = Mydescription;
            }
        }
        /// <summary>
        /// Selected condition; a positive id replaces the description with that condition's text.
        /// </summary>
        private int myconditionid;
        public int Myconditionid
        {
            get { return myconditionid; }
            set
            {
                if (myconditionid == value)
                    return;
                myconditionid = value;
                RaisePropertyChanged(x => x.Myconditionid);
                try
                {
                    if (Myconditionid > 0)
                    {
                        // Uses the loaded lookup entities when available; otherwise queries
                        // defaultconfigs for that id with typeid 100. An id with no match leaves
                        // the description unchanged because the exception is caught.
                        if (Lookupcondition != null && Lookupcondition.Entities.Count > 0)
                            Mydescription = Lookupcondition.Entities.Where(x => x.defaultconfigid == Myconditionid).FirstOrDefault().paramstringvalue;
                        else
                            Mydescription = mycontext.defaultconfigs.Where(x => x.defaultconfigid == Myconditionid && x.typeid == 100).FirstOrDefault().paramstringvalue;
                        RaisePropertyChanged(x => x.Mydescription);

                    }

                }
                catch (Exception ex)
                {

                }

            }
        }
        /// <summary>
        /// Payment mode id; the setter writes it into Entity.modepieceid, and OnEntityChanged
        /// compares it with ancienmodeid to trigger recalculdet.
        /// </summary>
        private int mymodeid = 0;
        public int Mymodeid
        {
            get { return mymodeid; }
            set
            {
                if (mymodeid == value)
                    return;
                mymodeid = value;
                RaisePropertyChanged(x => x.Mymodeid);
                Entity.modepieceid = Mymodeid;
            }
        }
        /// <summary>
        /// Starts at 0, which counts as a value for HasValue until OnEntityChanged sets it from the
        /// entity.
        /// </summary>
        private int? myemployeeid = 0;
        public int? Myemployeeid
        {
            get { return myemployeeid; }
            set
            {
                if (myemployeeid == value)
                    return;
                myemployeeid = value;
                RaisePropertyChanged(x => x.Myemployeeid);
                Entity.employeeid = Myemployeeid;
            }
        }
        /// <summary>
        /// Client balance shown next to the client, loaded by the Myclientid setter.
        /// </summary>
        private decimal _MySolde;
        public decimal MySolde
        {
            get { return _MySolde; }
            set
            {
                if (_MySolde == value)
                    return;
                _MySolde = value;
                RaisePropertyChanged(x => x.MySolde);
            }
        }
        /// <summary>
        /// Client due amount, loaded alongside the balance.
        /// </summary>
        private decimal _MyEcheance;
        public decimal MyEcheance
        {
            get { return _MyEcheance; }
            set
            {
                if (_MyEcheance == value)
                    return;
                _MyEcheance = value;
                RaisePropertyChanged(x => x.MyEcheance);
            }
        }

        /// <summary>
        /// Computed once per instance when fields are initialised; true when the user lacks the
        /// "updateclient" right.
        /// </summary>
        private bool notupdateclient = !mydbinit.verifdroitbyname("updateclient");

        public bool Nochangeclient { get; set; }
        /// <summary>
        /// Client id; the setter writes it into the entity and reloads the client's balance, due
        /// amount and, for new estimates, default employee.
        /// </summary>
        private long myclientid = 0;
        public long Myclientid
        {
            get { return myclientid; }
            set
            {
                if (myclientid == value)
                    return;
                myclientid = value;
                RaisePropertyChanged(x => x.Myclientid);
                Entity.clientid = Myclientid;
                try
                {
                    if (Myclientid > 0)
                    {

                        // Read without tracking from the shared context; an unknown id leaves the
                        // balance and due amount unchanged.
                        var cltx = mycontext.clients.AsNoTracking().Where(x => x.clientid == Myclientid).FirstOrDefault();
                        if (cltx != null)
                        {
                            MySolde = cltx.solde;
                            RaisePropertyChanged(x => x.MySolde);
                            MyEcheance = cltx.echeance;
                            RaisePropertyChanged(x => x.MyEcheance);
                            if (IsNew())
                            {
                                // The client's employee is taken only for a new estimate whose
                                // employee has no value yet and only when the client has one.
                                if (!Myemployeeid.HasValue)
                                    if (cltx.employeeid.HasValue)
                                    {
                                        Myemployeeid = cltx.employeeid;
                                        RaisePropertyChanged(x => x.Myemployeeid);
                                    }


                            }
                        }


                    }

                }
                catch (Exception ex)
                {

                }
            }
        }

        /// <summary>
        /// Raw selection from the asynchronous client lookup; rows arrive wrapped in DevExpress
        /// thread-safe proxies, and this setter unwraps them into Selectedclient.
        /// </summary>
        private object selectedclient2;
        public object Selectedclient2
        {
            get { return selectedclient2; }
            set
            {
                if (selectedclient2 != value)
                {
                    selectedclient2 = value;
                }
                RaisePropertyChanged(x => x.Selectedclient2);
                if (value != null)
                {
                    // The cast expects the DevExpress proxy type; a value of any other type throws
                    // InvalidCastException here.
                    var dpp = (DevExpress.Data.Async.Helpers.ReadonlyThreadSafeProxyForObjectFromAnotherThread)value;
                    if (dpp is not null && dpp.OriginalRow is not null)

                        Selectedclient = (client)dpp.OriginalRow;
                    else
                        Selectedclient = null;
                }
                else
                {
                    if (Selectedclient != value)
                        Selectedclient = null;
                }

            }
        }
        /// <summary>
        /// Selected client; setting one copies its employee and, for a new estimate whose client
        /// has a mode, that mode too.
        /// </summary>
        private client selectedclient;
        public client Selectedclient
        {
            get { return selectedclient; }
            set
            {

                if (selectedclient == value)
                    return;
                selectedclient = value;
                RaisePropertyChanged(x => x.Selectedclient);
                if (Selectedclient != null)
                {
                    Myemployeeid = Selectedclient.employeeid = Selectedclient.employeeid;
                    RaisePropertyChanged(x => x.Myemployeeid);
                }
                // Existing estimates keep their mode when the client changes, since a mode change
                // would trigger a tax recalculation of every line.
                if (IsNew() && Selectedclient != null && Selectedclient.modepieceid != null)
                {
                    Mymodeid = Selectedclient.modepieceid.Value;
                    RaisePropertyChanged(x => x.Mymodeid);
                }
            }
        }
        public IEntitiesViewModel<employee> Lookupemployees
        {
            get
            {
                return GetLookUpEntitiesViewModel<chiffrageViewModel, employee, int>(x => x.Lookupemployees, x => x.employees);
            }
        }
        private modepiece selectedmode;
        public modepiece Selectedmode
        {
            get { return selectedmode; }
            set
            {
                if (selectedmode == value)
                    return;
                selectedmode = value;
                RaisePropertyChanged(x => x.Selectedmode);

            }
        }
        /// <summary>
        /// Condition texts from defaultconfigs, shaped by defaultconfig.GetInfo; Myconditionid
        /// reads the loaded entities from it.
        /// </summary>
        public IEntitiesViewModel<defaultconfig> Lookupcondition
        {
            get
            {
                return GetLookUpEntitiesViewModel<chiffrageViewModel, defaultconfig, int>(x => x.Lookupcondition, x => x.defaultconfigs, query => defaultconfig.GetInfo(query));
            }
        }
        private defaultconfig selectedcondition;
        public defaultconfig Selectedcondition
        {
            get { return selectedcondition; }
            set
            {
                if (selectedcondition == value)
                    return;
                selectedcondition = value;
                RaisePropertyChanged(x => x.Selectedcondition);

            }
        }
        /// <summary>
        /// Payment modes lookup.
        /// </summary>
        public IEntitiesViewModel<modepiece> Lookupmode
        {
            get
            {
                return GetLookUpEntitiesViewModel<chiffrageViewModel, modepiece, int>(x => x.Lookupmode, x => x.modepieces);
            }
        }
        private etatdevis selectedetat;
        public etatdevis Selectedetat
        {
            get { return selectedetat; }
            set
            {
                if (selectedetat == value)
                    return;
                selectedetat = value;
                RaisePropertyChanged(x => x.Selectedetat);
            }
        }

        public IEntitiesViewModel<etatdevis> Lookupetat
        {
            get
            {
                return GetLookUpEntitiesViewModel<chiffrageViewModel, etatdevis, int>(x => x.Lookupetat, x => x.etatdeviss);
            }
        }
        /// <summary>
        /// Clients lookup built from client.GetclientInfo, with shorter names first: "Ali" comes
        /// before "Alimentation".
        /// </summary>
        public IEntitiesViewModel<client> LookUpclients
        {
            get
            {
                return GetLookUpEntitiesViewModel<chiffrageViewModel, client, long>(x => x.LookUpclients, x => x.clients, x =>
                {                    
                    var cld = client.GetclientInfo(x,false).OrderBy(v => v.nom.Length);
                    return cld;
                });
            }
        }

        /// <summary>
        /// Sites cache behind Lookupsite.
        /// </summary>
        List<site> _Lookupsite;
        public List<site> Lookupsite
        {
            get
            {
                // Stays null until an entity exists; after the first load the list is cached,
                // including any later reads.
                if (Entity != null && _Lookupsite == null)
                {
                    _Lookupsite = mycontext.sites.ToList();
                }
                return _Lookupsite;
            }
            set
            {
                if (_Lookupsite == value) return;
                _Lookupsite = value;
                RaisePropertyChanged(x => x.Lookupsite);
            }
        }
        /// <summary>
        /// Sets siteid on every line of the estimate to Mysiteid in one UPDATE inside a
        /// transaction, then reloads the header.
        /// </summary>
        public void recalculsite()
        {
            try
            {
                using (var ctx = new departmentContext())
                {
                    try
                    {
                        ctx.Database.BeginTransaction();
                        // Both values are passed as SQL parameters; a failure rolls back and the
                        // reload still runs.
                        ctx.Database.ExecuteSqlRaw("update detchiffrages set siteid={0} where chiffrageid={1}", Mysiteid, Entity.chiffrageid);
                        ctx.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        ctx.Database.RollbackTransaction();
                    }
                }
                myrefresh();

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);

            }
        }

        private employee selectedemployee;
        public employee Selectedemployee
        {
            get { return selectedemployee; }
            set
            {
                if (selectedemployee == value)
                    return;
                selectedemployee = value;
                RaisePropertyChanged(x => x.Selectedemployee);

            }
        }



        /// <summary>
        /// Copies the given lines and their components into the current estimate in one
        /// transaction, then reloads the grid and the header; on failure everything is rolled back
        /// and the message is shown.
        /// </summary>
        public async Task clonerchiffrage(ObservableCollection<detchiffrage> detailschiffrage)
        {
            try
            {
                if (IsNew()) return;

                using (var ctx = new departmentContext())
                {
                    try
                    {
                        ctx.Database.BeginTransaction();
                        foreach (var item in detailschiffrage)
                        {
                            // Each copied line gets the current estimate's id and the current
                            // date; prices, quantities, discounts and tax amounts are taken from
                            // the source line.
                            var ss = ctx.detchiffrages.Add(new detchiffrage
                            {
                                chiffrageid = Entity.chiffrageid,
                                date = DateTime.Now,
                                produitid = item.produitid,
                                qte = item.qte,
                                ht = item.ht,
                                ttc = item.ttc,
                                taxefamilleid = item.taxefamilleid,
                                totalht = item.totalht,
                                totalhtnet = item.totalhtnet,
                                remise = item.remise,
                                taxe1 = item.taxe1,
                                vtaxe1 = item.vtaxe1,
                                taxe2 = item.taxe2,
                                vtaxe2 = item.vtaxe2,
                                tva = item.tva,
                                vtva = item.vtva,
                                totalttc = item.totalttc,
                                totalttcnet = item.totalttcnet,
                                htachat = item.htachat,
                                ttcachat = item.ttcachat,

                            });

                            // Saved per line so the store-generated detchiffrageid is available on
                            // ss.Entity before the line's components are linked to it.
                            ctx.SaveChanges();

                            // Components are found by the source line's own estimate and line ids,
                            // so lines taken from another estimate bring their components along.
                            foreach (var its in ctx.composantchiffrages.Where(x => x.chiffrageid == item.chiffrageid && x.detchiffrageid == item.detchiffrageid))
                            {
                                ctx.composantchiffrages.Add(new composantchiffrage
                                {
                                    chiffrageid = Entity.chiffrageid,
                                    detchiffrageid = ss.Entity.detchiffrageid,
                                    produitid = its.produitid,
                                    produitcmpid = its.produitcmpid,
                                    qte = its.qte,
                                    priorite = its.priorite,
                                    prixuht = its.prixuht,
                                    prixuvht = its.prixuvht,
                                    prixuvttc = its.prixuvttc,
                                    coutht = its.coutht,
                                    couthtnet = its.couthtnet,                                
                                });
                            }

                            ctx.SaveChanges();
                        }


                        ctx.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        ctx.Database.RollbackTransaction();
                        DXMessageBox.Show(ex.Message);
                    }
                }

                // Runs after the using block, so the grid reload and header reload happen even
                // when the copy was rolled back.
                await remplirgriddet();
                myrefresh();

            }
            catch (Exception ex)
            {

            }

        }

        /// <summary>
        /// Creates the next revision of this estimate: a new chiffrage in the same series with the
        /// same number and the next version number, plus copies of all lines and their components,
        /// then opens it in place of this tab.
        /// </summary>
        private void createchiffrage()
        {
            try
            {
                if (IsNew()) return;
                long mychiffrageid = 0;
                long numerochiffrge = 0;
                using (var ctx = new departmentContext())
                {
                    try
                    {
                        var chif = ctx.chiffrages.FirstOrDefault(x => x.chiffrageid == Entity.chiffrageid);
                        if (chif == null) return;
                        // A root estimate (affaireid 0) is the series root itself; a revision
                        // points to it through affaireid.
                        var affid = (chif.affaireid == 0 ? chif.chiffrageid : chif.affaireid);
                        int vernumero = 1;
                        ctx.Database.BeginTransaction();
                        // Takes the highest versionnumero in the series; if it is 2, the new
                        // revision gets 3, and 1 is used only when the query returns nothing.
                        var versions = ctx.chiffrages.Where(x => x.chiffrageid == affid || x.affaireid == affid).OrderByDescending(x => x.versionnumero).FirstOrDefault();
                        if (versions is not null)
                        {
                            vernumero = versions.versionnumero + 1;
                        }
                        // Header fields are copied from the stored row, but the date is now and
                        // affaireid points to the series root, so revisions of revisions stay in
                        // one flat series.
                        var chh = ctx.chiffrages.Add(new chiffrage
                        {
                            affaireid = affid,
                            nomaffaire = chif.nomaffaire,
                            chiffragedate = DateTime.Now,
                            clientid = chif.clientid,
                            modepiece = chif.modepiece,
                            siteid = chif.siteid,
                            employeeid = chif.employeeid,
                            chiffragenumero = chif.chiffragenumero,
                            versionnumero = vernumero,
                            description = chif.description,
                            modalitereglementid = chif.modalitereglementid,
                            deviseid = chif.deviseid,                            
                            droittimbre=chif.droittimbre,

                        });
                        // Saved before the lines so the new chiffrageid exists for them.
                        ctx.SaveChanges();
                        if (chh != null)
                        {
                            mychiffrageid = chh.Entity.chiffrageid;
                            numerochiffrge = chh.Entity.chiffragenumero;
                        }
                        // Source lines are materialised with ToList before new lines are added to
                        // the same set.
                        foreach (var item in ctx.detchiffrages.Where(x => x.chiffrageid == Entity.chiffrageid).ToList())
                        {
                            var ss = ctx.detchiffrages.Add(new detchiffrage
                            {
                                chiffrageid = mychiffrageid,
                                ordre = item.ordre,
                                date = DateTime.Now,
                                produitid = item.produitid,
                                qte = item.qte,
                                ht = item.ht,
                                ttc = item.ttc,
                                taxefamilleid = item.taxefamilleid,
                                totalht = item.totalht,
                                totalhtnet = item.totalhtnet,
                                remise = item.remise,
                                taxe1 = item.taxe1,
                                vtaxe1 = item.vtaxe1,
                                taxe2 = item.taxe2,
                                vtaxe2 = item.vtaxe2,
                                tva = item.tva,
                                vtva = item.vtva,
                                totalttc = item.totalttc,
                                totalttcnet = item.totalttcnet,
                                htachat = item.htachat,
                                ttcachat = item.ttcachat,

                            });
                            // Saved per line so ss.Entity carries the new detchiffrageid that the
                            // copied components point to.
                            ctx.SaveChanges();

                            foreach (var its in ctx.composantchiffrages.Where(x => x.chiffrageid == item.chiffrageid && x.detchiffrageid == item.detchiffrageid).ToList())
                            {
                                ctx.composantchiffrages.Add(new composantchiffrage
                                {
                                    chiffrageid = mychiffrageid,
                                    detchiffrageid = ss.Entity.detchiffrageid,
                                    couthtnet = its.couthtnet,
                                    produitid = its.produitid,
                                    produitcmpid = its.produitcmpid,
                                    qte = its.qte,
                                    priorite = its.priorite,
                                    prixuht = its.prixuht,
                                    prixuvht = its.prixuvht,
                                    prixuvttc = its.prixuvttc,
                                    coutht = its.coutht,                                    
                                });
                            }
                            ctx.SaveChanges();
                        }





                        ctx.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        ctx.Database.RollbackTransaction();

                    }
                }
                // A positive id means the new header was saved; this tab is then closed and the
                // new revision opens with the key "chiffrage {id}" and its number as title.
                if (mychiffrageid > 0)
                {

                    MyClose();
                    var aff = string.Format("chiffrage {0}", mychiffrageid);
                    var mview = new ViewModelInitInfo() { UnitOfWorkPolicy = UnitOfWorkPolicy.Individual, UnitOfWorkFactory = null, PrimaryKey = mychiffrageid, IsSharedTreeRoot = false };
                    var vm = Create(null, mview, aff);
                    vm.ParentViewModel = ParentViewModel;
                    DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new chiffrageView() { DataContext = vm }, string.Format("Chiffrage {0}", numerochiffrge), aff));
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Replaces this tab with the chosen revision, opened under the key "chiffrage {id}" and
        /// titled with its number; new estimates are ignored.
        /// </summary>
        public void setrevision(chiffrage chiffragechoisi)
        {
            try
            {
                if (IsNew()) return;
                MyClose();
                var aff = string.Format("chiffrage {0}", chiffragechoisi.chiffrageid);
                MyClose();
                var mview = new ViewModelInitInfo() { UnitOfWorkPolicy = UnitOfWorkPolicy.Individual, UnitOfWorkFactory = null, PrimaryKey = chiffragechoisi.chiffrageid, IsSharedTreeRoot = false };
                var vm = Create(null, mview, aff);
                vm.ParentViewModel = ParentViewModel;
                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new chiffrageView() { DataContext = vm }, string.Format("Chiffrage {0}", chiffragechoisi.chiffragenumero), aff));

            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Opens related screens by argument: a new product, client or estimate tab, a new revision
        /// of this estimate, or the estimate with the next or previous number of the same year and
        /// site.
        /// </summary>
        public void CreateDocument(object arg)
        {
            try
            {
                string key = "produitViewNew";

                var mview = new ViewModelInitInfo() { UnitOfWorkPolicy = UnitOfWorkPolicy.Individual, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                switch (arg as string)
                {
                    case "produit":
                        mview = new ViewModelInitInfo() { UnitOfWorkPolicy = UnitOfWorkPolicy.Individual, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                        // The key appends the long date string to a fixed prefix.
                        key = "produitViewNew" + DateTime.Now.ToLongDateString();
                        var vm = ProduitViewModel.Create(null, mview, key, null, 1);
                        vm.ParentViewModel = this;
                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new produitView(0) { DataContext = vm }, "Nouveau Produit", key));

                        break;
                    case "client":
                        mview = new ViewModelInitInfo() { UnitOfWorkPolicy = UnitOfWorkPolicy.Individual, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                        key = "clientViewNew" + DateTime.Now.ToLongDateString();
                        var vmy = clientViewModel.Create(null, mview, key);
                        vmy.ParentViewModel = this;
                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new clientView(0, null) { DataContext = vmy }, "Nouveau Client", key));

                        break;
                    case "chiffrage":
                        // A new estimate replaces the current tab, and its parent is this view
                        // model.
                        MyClose();
                        mview = new ViewModelInitInfo() { UnitOfWorkPolicy = UnitOfWorkPolicy.Individual, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                        key = "chiffrageViewNew" + DateTime.Now.ToLongDateString();
                        var vmss = Create(null, mview, key);
                        vmss.ParentViewModel = this;
                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new chiffrageView() { DataContext = vmss }, "Chiffrage", key));

                        break;

                    case "revision":
                        createchiffrage();
                        break;
                    // With number 57, "next" looks for number 58 in the same year and site; when
                    // none exists nothing happens and the current tab stays open.
                    case "next":
                        if (IsNew()) return;
                        // The current tab is closed only after the neighbour is found.
                        var chiffragesuivant = mycontext.chiffrages.AsNoTracking().Where(x => x.chiffragedate.Date.Year == Entity.chiffragedate.Date.Year && x.siteid == Entity.siteid && x.chiffragenumero == Entity.chiffragenumero + 1).FirstOrDefault();
                        if (chiffragesuivant == null) return;
                        key = string.Format("chiffrage {0}", chiffragesuivant.chiffrageid);
                        MyClose();
                        mview = new ViewModelInitInfo() { UnitOfWorkPolicy = UnitOfWorkPolicy.Individual, UnitOfWorkFactory = null, PrimaryKey = chiffragesuivant.chiffrageid, IsSharedTreeRoot = false };
                        var vmsuivant = Create(null, mview, key);
                        vmsuivant.ParentViewModel = ParentViewModel;
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new chiffrageView() { DataContext = vmsuivant }, string.Format("Chiffrage {0}", chiffragesuivant.chiffragenumero), key));
                        break;
                    // Mirror of "next" with number minus 1.
                    case "previous":
                        if (IsNew()) return;
                        var chiffrageprecedent = mycontext.chiffrages.AsNoTracking().Where(x => x.chiffragedate.Year == Entity.chiffragedate.Year && x.siteid == Entity.siteid && x.chiffragenumero == Entity.chiffragenumero - 1).FirstOrDefault();
                        if (chiffrageprecedent == null) return;
                        key = string.Format("chiffrage {0}", chiffrageprecedent.chiffrageid);
                        MyClose();
                        mview = new ViewModelInitInfo() { UnitOfWorkPolicy = UnitOfWorkPolicy.Individual, UnitOfWorkFactory = null, PrimaryKey = chiffrageprecedent.chiffrageid, IsSharedTreeRoot = false };
                        var vmprecedent = Create(null, mview, key);
                        vmprecedent.ParentViewModel = ParentViewModel;
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new chiffrageView() { DataContext = vmprecedent }, string.Format("Chiffrage {0}", chiffrageprecedent.chiffragenumero), key));
                        break;
                    default:

                        break;
                }

            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Opens the mail window for this estimate with its id, the client id, typeid 0 and a title
        /// and subject carrying the estimate number; the header reloads when it closes.
        /// </summary>
        [Command]
        public void SendEmail()
        {
            try
            {
                var wnd_sendmail_ok = new masteremail();
                var vmm = new masteremailViewModel(wnd_sendmail_ok);

                Dictionary<string, object> params1 = new Dictionary<string, object>();
                params1.Add("documentid", Entity.chiffrageid);
                params1.Add("Mytitle", "Envoi Email Devis Client N° : " + Entity.chiffragenumero);
                params1.Add("typeid", 0);
                params1.Add("Myobjet", "Devis N° : " + Entity.chiffragenumero);
                params1.Add("clientid", Entity.clientid);
                vmm.getparams(params1);

                wnd_sendmail_ok.DataContext = vmm;
               
                wnd_sendmail_ok.Closed += Rr_Closed;
                mydbinit.Showwindow(wnd_sendmail_ok);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Print command keyed by the parameter's text: "0" and "1" print the whole estimate with a
        /// different first flag, "2" opens the print-options window, "3" prints only the selected
        /// grid rows. Any other value does nothing; a null parameter fails in ToString and shows
        /// the message.
        /// </summary>
        [Command]
        public void MyPrint(object obj)
        {
            try
            {
                if (Entity != null)
                {
                    if (obj.ToString() == "0")
                        mycalcul.PrintMychiffrage(Entity, false, false, null);
                    else if (obj.ToString() == "1")
                        mycalcul.PrintMychiffrage(Entity, true, false, null);
                    else if (obj.ToString() == "2")
                    {
                        var Firstwindow = new mpchiffrageView(Entity);
                        mydbinit.Showwindow(Firstwindow);
                    }
                    else
                        if (obj.ToString() == "3"&& griddet.SelectedItems!=null)
                    {
                        // SelectedItems is cast to ObservableCollection of object; a different
                        // collection type makes the cast null and the Select throws, which the
                        // catch reports.
                        var selItem = (griddet.SelectedItems as ObservableCollection<object>).Select(x => x as detchiffrage).ToList();
                        mycalcul.PrintMychiffrage(Entity, true, false, selItem);
                    }                    
                }             
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
