/*
 * Lists logged database actions and lets the user narrow them by date range, table and operation,
 * while the grid layout comes from a saved view configuration. Validating runs filterplanningprod,
 * which turns datedebut and datefin into FilterExpression and then calls remplir_griddet to query
 * mycontext, filter the rows further in memory and raise Listelog. The grid is handed over through
 * loadgrid, which applies the layout of view Myviewid in Affectcolumns; later changes of Myviewid
 * send a refresh message instead. Lookupviews supplies the selectable views and can seed a default
 * one, and Dispose releases the shared context.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;

namespace Galvalia.ViewModels
{
    public partial class journaltransactionsviewModel : DevExpress.Mvvm.ViewModelBase
    {

        #region Prop

        /// <summary>
        /// Set by loadgrid from the first non-null grid it receives, and stays null until then.
        /// </summary>
        public GridControl grid_detail { get; set; }
        public bool visolddata
        {

            get => _visolddata;
            set
            {
                _visolddata = value;
                this.RaisePropertyChanged(x => x.visolddata);
            }
        }
        public bool visnewdata
        {

            get => _visnewdata;
            set
            {
                _visnewdata = value;
                this.RaisePropertyChanged(x => x.visnewdata);
            }
        }
        public int Myviewid
        {

            get => _Myviewid;
            set
            {
                _Myviewid = value;
                this.RaisePropertyChanged(x => x.Myviewid);
                // The message goes out only after loadgrid has cleared _is_first and only while
                // refrechcolumns is true, so values assigned while the view is still being set up
                // do not trigger a refresh.
                if (!_is_first && refrechcolumns)
                {
                    DevExpress.Mvvm.Messenger.Default.Send("Myviewrefrech");
                }
            }
        }

        public Model.masterview Selectedview
        {
            get
            {
                return _Selectedview;
            }
            set
            {
                _Selectedview = value;
                this.RaisePropertyChanged(x => x.Selectedview);
            }
        }

        /// <summary>
        /// Opens the view-configuration editor for journaltransactionView in a new tab, with this
        /// view model set as its ParentViewModel; any failure is shown in an error message box.
        /// </summary>
        [Command]
        public void ConfigMasterView(object classename)
        {
            try
            {
                string title = "EditMasterViewjournaltransactionView";
                detailMasterViewModel diag = detailMasterViewModel.Create(null, "journaltransactionView", title);
                diag.ParentViewModel = this;
                var obj = new Views.EditMasterView();
                obj.DataContext = diag;
                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(obj, "MasterViewjournaltransactionView", title));

            }
            catch (Exception e)
            {

                DXMessageBox.Show("Ereur", e.Message, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Reads the saved views for journaltransactionView on every get, overwriting _view. If
        /// none are found and no masterviewclasse named journaltransactionView exists, it registers
        /// that class over the loggedaction table plus a public standard view called Standard, then
        /// reads the list again. When the class row already exists but has no views, nothing is
        /// added and an empty list is returned; an exception in the outer block yields null.
        /// </summary>
        public List<Model.masterview> Lookupviews
        {
            get
            {
                try
                {
                    _view = mydbinit.GetListMasterview("journaltransactionView", mycontext);
                    if (!_view.Any())
                    {
                        if (mycontext.masterviewclasses
                            .AsNoTracking()
                            .Where(x => x.libelle == "journaltransactionView").FirstOrDefault() == null)
                        {
                            try
                            {

                                // Seeding uses its own short-lived context, so these inserts are
                                // saved apart from mycontext; errors while saving are ignored, and
                                // the reload below then finds whatever is stored.
                                using var newmycontext = new Model.departmentContext();

                                newmycontext.masterviewclasses.Add(new Model.masterviewclasse()
                                {
                                    libelle = "journaltransactionView",
                                    tablename = "loggedaction",
                                    titre = "journal transaction",
                                    isvisible = true
                                });
                                Model.masterview newview = new Model.masterview();
                                newview.classename = "journaltransactionView";
                                newview.libelle = "Standard";
                                newview.standard = true;
                                newview.ispublic = true;
                                newmycontext.masterviews.Add(newview);
                                newmycontext.SaveChanges();
                            }
                            catch (Exception)
                            {

                            }
                            _view = mydbinit.GetListMasterview("journaltransactionView", mycontext);
                        }
                    }
                    return _view;
                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {
                // The assigned list lasts only until the next get, which reads the database again.
                _view = value;
                this.RaisePropertyChanged(x => x.Lookupviews);
            }
        }

        #endregion

        #region BackEnd

        /// <summary>
        /// Runs the same filtering path as Valider; errors are reported in a message box.
        /// </summary>
        [Command]
        public void ValiderDate()
        {
            try
            {
                Valider();
            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);
            }

        }

        [Command]
        public void Valider()
        {
            try
            {
                filterplanningprod();
            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Nullable bounds of the date filter; either or both can be left empty, and
        /// filterplanningprod handles each combination.
        /// </summary>
        public virtual DateTime? datedebut { get; set; }
        public virtual DateTime? datefin { get; set; }
        /// <summary>
        /// Date condition built by filterplanningprod; null means no date restriction, which makes
        /// remplir_griddet load every logged action.
        /// </summary>
        private Expression<Func<Model.loggedaction, bool>> FilterExpression { get; set; }






        /// <summary>
        /// Picks one of three date conditions. Both dates give an inclusive range of whole days, so
        /// with start and end on the same day every action of that day matches whatever its time.
        /// Only a start gives that day onward, and only an end gives everything up to the end of
        /// that day. With neither date, filterDate stays null.
        /// </summary>
        private void filterplanningprod()
        {
            try
            {
                var filterDate = default(Expression<Func<Model.loggedaction, bool>>);


                if (datedebut != null && datefin != null)
                {
                    // Comparing the full actiondate with the start day at midnight matches the
                    // same rows as comparing its date part, so the range still begins at the start
                    // of the first day.
                    filterDate = m => m.actiondate >= Convert.ToDateTime(datedebut).Date && m.actiondate.Date <= Convert.ToDateTime(datefin).Date;
                }
                else
                {
                    if (datedebut != null)
                    {
                        filterDate = m => m.actiondate.Date >= Convert.ToDateTime(datedebut).Date;
                    }
                    else if (datefin != null)
                    {
                        filterDate = m => m.actiondate.Date <= Convert.ToDateTime(datefin).Date;
                    }

                }
                // The expression is stored rather than passed along because remplir_griddet reads
                // it from the property.
                FilterExpression = filterDate;
                remplir_griddet();
                return;
            }
            catch (Exception e)
            {
                DXMessageBox.Show(e.Message);
            }
        }

        #endregion

        #region prop
        public List<newolditem> Listedetailloguser
        {
            get
            {
                return _Listedetailloguser;
            }
            set
            {
                _Listedetailloguser = value;
                this.RaisePropertyChanged(x => x.Listedetailloguser);
            }
        }

        public List<newolditem> Listedetaillog
        {
            get
            {
                return _Listedetaillog;
            }
            set
            {
                _Listedetaillog = value;
                this.RaisePropertyChanged(x => x.Listedetaillog);
            }
        }
        public List<Actionitem> lstaction
        {
            get
            {
                return _lstaction;
            }
            set
            {
                _lstaction = value;
                this.RaisePropertyChanged(x => x.lstaction);
            }
        }
        public List<Actionitem> lsttable
        {
            get
            {
                return _lsttable;
            }
            set
            {
                _lsttable = value;
                this.RaisePropertyChanged(x => x.lsttable);
            }
        }

        public List<newolditem> lcopie
        {
            get
            {
                return _lcopie;
            }
            set
            {
                _lcopie = value;
                this.RaisePropertyChanged(x => x.lcopie);
            }
        }

        public string Selectedoperation
        {
            get
            {
                return _Selectedoperation;
            }
            set
            {
                _Selectedoperation = value;
                this.RaisePropertyChanged(x => x.Selectedoperation);
            }
        }
        public string Selectedtable
        {
            get
            {
                return _Selectedtable;
            }
            set
            {
                _Selectedtable = value;
                this.RaisePropertyChanged(x => x.Selectedtable);
            }
        }
        /// <summary>
        /// Filtered log rows bound to the grid; remplir_griddet writes the backing field directly
        /// and raises this property itself once it is done.
        /// </summary>
        public List<Model.loggedaction> Listelog
        {
            get
            {
                return _Listelog;
            }
            set
            {
                _Listelog = value;
                this.RaisePropertyChanged(x => x.Listelog);
            }
        }
        #endregion
        /// <summary>
        /// The database query applies FilterExpression and sorts by loggedactionid descending, so
        /// the highest ids come first; the table and operation choices are then applied in memory.
        /// A null or empty Selectedtable or Selectedoperation means no filter on that field.
        /// Results go to _Listelog directly and the change is raised once at the end, so the grid
        /// updates a single time.
        /// </summary>
        private void remplir_griddet()
        {
            // The progress dialog is shown only after the database query has finished, so the slow
            // step runs before it appears. If an exception is thrown, the error is shown and the
            // dialog is closed.
            pb = new ProgressDialog();
            try
            {
                if (FilterExpression != null)
                {
                    _Listelog = new List<Model.loggedaction>(mycontext.loggedactions.Where(FilterExpression).OrderByDescending(x => x.loggedactionid).ToList().AsQueryable());

                }
                else
                {
                    _Listelog = new List<Model.loggedaction>(mycontext.loggedactions.OrderByDescending(x => x.loggedactionid).ToList().AsQueryable());

                }
                // The progress range is 1 to 100; the steps 60 and 80 are reached only when the
                // matching table or operation filter is set.
                pb.SetProgressProprity(1, 100, false);
                pb.UpdateProgress(50);
                pb.Show();
                if (Selectedtable != null && Selectedtable != "")
                {
                    pb.UpdateProgress(60);
                    // Matching is exact string equality on tablename; the rows are already in
                    // descending id order, so sorting again keeps that order.
                    _Listelog = _Listelog.FindAll(x => x.tablename == Selectedtable).OrderByDescending(x => x.loggedactionid).ToList().AsQueryable().ToList();
                }
                if (Selectedoperation != null && Selectedoperation != "")
                {
                    pb.UpdateProgress(80);
                    _Listelog = _Listelog.FindAll(x => x.modeaction == Selectedoperation).OrderByDescending(x => x.loggedactionid).ToList().AsQueryable().ToList();
                }
                pb.UpdateProgress(100);
                pb.Close();
                this.RaisePropertyChanged(x => x.Listelog);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
                pb?.Close();
            }
        }

        /// <summary>
        /// Applies the stored layout of view viewid for classename to griddata: search panel,
        /// filter row, summary footer, columns, summary items and sort order. When the view is not
        /// found nothing changes, and any exception is swallowed without a message, leaving the
        /// grid with the settings applied up to that point.
        /// </summary>
        public void Affectcolumns(DevExpress.Xpf.Grid.GridControl griddata, int viewid, string classename)
        {
            try
            {
                Model.masterview lview = mydbinit.GetMasterview(classename, viewid, mycontext);

                if (lview != null)
                {

                    griddata.View.ShowSearchPanelMode = lview.allowfiltermulticolumn ? DevExpress.Xpf.Grid.ShowSearchPanelMode.Always : DevExpress.Xpf.Grid.ShowSearchPanelMode.Never;
                    // Maps filtermulticolumnposition: 0 centers the search panel, 1 stretches it,
                    // 2 right-aligns it, and any other value, such as 3 or -1, left-aligns it.
                    griddata.View.SearchPanelHorizontalAlignment = lview.filtermulticolumnposition == 0 ? System.Windows.HorizontalAlignment.Center : (lview.filtermulticolumnposition == 1 ? System.Windows.HorizontalAlignment.Stretch : (lview.filtermulticolumnposition == 2 ? System.Windows.HorizontalAlignment.Right : System.Windows.HorizontalAlignment.Left));
                    (griddata.View as DevExpress.Xpf.Grid.TableView).ShowAutoFilterRow = !(lview.hidefilterrow);
                    (griddata.View as DevExpress.Xpf.Grid.TableView).ShowTotalSummary = lview.showsummary;
                    bool showcriteria = lview.showcriteria;
                    // Only visible column rows of this view are used, in ascending ordree, so
                    // hidden rows produce no Column.
                    List<Model.masterviewdet> gg = new List<Model.masterviewdet>(mycontext.masterviewdets.AsNoTracking().Where(x => ((x.masterviewid == viewid) && (x.visible == true))).OrderBy(x => x.ordree));

                    List<Column> columns = new List<Column>();
                    // The coltype name picks the field type, and any unrecognised name falls
                    // through to String. Decimal columns without a format get the three-decimal
                    // grouped format, dates get dd/MM/yyyy; booleans never total or show criteria,
                    // and dates never total.
                    foreach (Model.masterviewdet col in gg)
                    {
                        if (col.coltype == "System.Int64")
                        {
                            columns.Add(new Column(col.libelle, col.caption, FieldTypes.Int, col.displayformat, col.largeur, col.minlargeur, col.maxlargeur, col.istotal, showcriteria));
                        }
                        else if (col.coltype == "System.Decimal")
                        {
                            columns.Add(new Column(col.libelle, col.caption, FieldTypes.Decimal, (!string.IsNullOrEmpty(col.displayformat) ? col.displayformat : "{0:### ### ##0.000}"), col.largeur, col.minlargeur, col.maxlargeur, col.istotal, showcriteria));
                        }
                        else if (col.coltype == "System.Boolean")
                        {
                            columns.Add(new Column(col.libelle, col.caption, FieldTypes.Bool, col.displayformat, col.largeur, col.minlargeur, col.maxlargeur, false, false));
                        }
                        else if (col.coltype == "System.DateTime")
                        {
                            columns.Add(new Column(col.libelle, col.caption, FieldTypes.Date, (!string.IsNullOrEmpty(col.displayformat) ? col.displayformat : "dd/MM/yyyy"), col.largeur, col.minlargeur, col.maxlargeur, false, showcriteria));
                        }
                        else
                        {
                            columns.Add(new Column(col.libelle, col.caption, FieldTypes.String, col.displayformat, col.largeur, col.minlargeur, col.maxlargeur, col.istotal, showcriteria));
                        }
                    }
                    Columns = columns;

                    // Raised by name so bindings on Columns pick up the new list.
                    this.RaisePropertyChanged("Columns");
                    // Adds a Count on the first non-total column, then a Sum on every total column
                    // formatted with its Mask. For example, columns A (not total), B and C
                    // (totals) give a Count on A plus Sums on B and C. Items are appended to
                    // TotalSummary without clearing it first.
                    if (lview.showsummary)
                    {
                        var fcol = columns.Where(x => x.Istotal == false).FirstOrDefault();
                        if (fcol != null)
                        {
                            griddata.TotalSummary.Add(new DevExpress.Xpf.Grid.GridSummaryItem
                            {
                                SummaryType = DevExpress.Data.SummaryItemType.Count,
                                FieldName = fcol.FieldName,
                                DisplayFormat = "{0}"
                            });
                        }
                        foreach (var colsumm in columns.Where(x => x.Istotal == true).ToList())
                        {
                            griddata.TotalSummary.Add(new DevExpress.Xpf.Grid.GridSummaryItem
                            {
                                SummaryType = DevExpress.Data.SummaryItemType.Sum,
                                FieldName = colsumm.FieldName,
                                DisplayFormat = colsumm.Mask
                            });
                        }
                    }
                    if (lview.allowSorting)
                    {
                        // Sort rules from masterviewtrie replace the existing sorting and are
                        // applied in ordree order; tritype "Ascending" sorts ascending and any
                        // other value descending. Nothing changes when allowSorting is false or
                        // the rule collection is null.
                        var actionsert = lview.masterviewtrie;
                        if (actionsert != null)
                        {
                            griddata.ClearSorting();
                            foreach (Model.masterviewtrie item in actionsert.OrderBy(x => x.ordree).ToList())
                            {
                                var action = new GridSortInfo(item.libelle, item.tritype == "Ascending" ? System.ComponentModel.ListSortDirection.Ascending : System.ComponentModel.ListSortDirection.Descending);
                                griddata.SortInfo.Add(action);
                            }
                        }
                    }
                    // Pins the first grid column to the left so it stays in view during horizontal
                    // scrolling; skipped when the grid has no columns.
                    if (griddata.Columns.Count > 0)
                    {
                        griddata.Columns[0].Fixed = FixedStyle.Left;
                    }

                    griddata.RefreshData();
                }


            }
            catch (Exception ex)
            {


            }
        }

        /// <summary>
        /// Expects a GridControl; another type throws a cast error that is shown in a message box.
        /// Only the first non-null grid is kept and laid out, and later calls leave it alone. Once
        /// the call returns normally, _is_first is cleared even when obj is null, which enables the
        /// refresh message sent from Myviewid.
        /// </summary>
        [Command]
        public virtual void loadgrid(object obj)
        {
            try
            {
                if (obj != null && grid_detail == null)
                {
                    grid_detail = (GridControl)obj;
                    Affectcolumns(grid_detail, Myviewid, Classename);
                }
                _is_first = false;
            }
            catch (Exception e)
            {

                DXMessageBox.Show(e.Message);
            }
        }

        [Command]
        public void Print(string obj)
        {
            try
            {
            }
            catch (Exception e)
            {

                DXMessageBox.Show(e.Message);
            }
        }

        public string actionname
        {
            get
            {
                return _actionname;
            }
            set
            {
                _actionname = value;
                this.RaisePropertyChanged(x => x.actionname);
            }
        }
        /// <summary>
        /// disposedValue makes repeated calls do nothing; the context is disposed only on an
        /// explicit Dispose (disposing true) and then set to null.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    mycontext?.Dispose();
                    mycontext = null;
                }
                disposedValue = true;
            }
        }
        public void Dispose()
        {
            Dispose(disposing: true);
            // Tells the runtime that no finalizer run is needed for this object once it has been
            // disposed.
            GC.SuppressFinalize(this);
        }
    }
}
