/*
 * Shows production-order follow-up rows (suiviecmdprod) in a DevExpress grid, filtered by a date
 * range, and lays the grid out from a stored master view definition. The constructor picks a
 * default Monday-to-Sunday week and a starting view id from Lookupviews. When the grid loads,
 * loadgrid keeps the grid control, builds its columns, summaries and sorting once through
 * Affectcolumns, and then fills the row collections through remplir_griddet. Valider and MyReset
 * reload the rows later. Entity messages and view changes go through the DevExpress Messenger, and
 * every database read goes through one lazily created departmentContext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Microsoft.VisualBasic.ApplicationServices;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Mvvm.Xpf;
using DevExpress.Xpf.Core;
using System.Collections.ObjectModel;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Windows.Threading;
using System.Net.NetworkInformation;
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Grid;
using System.Windows.Input;
using System.Runtime.CompilerServices;

namespace Galvalia.ViewModels
{
    public class suiviecmdprodViewModel : ViewModelBase
    {
        private departmentContext _context;

        /// <summary>
        /// Creates the context on first read. After it is set to null, as Dispose does, the next
        /// read creates a fresh one.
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
                RaisePropertyChanged("mycontext");
            }
        }
        private readonly BackgroundWorker worker;
        private readonly ICommand instigateWorkCommand;
        private bool disposedValue;
        private GridControl mygrid;
        public virtual List<Column> Columns { get; set; }
        /// <summary>
        /// datedebut and datefin are the optional bounds that remplir_griddet applies to
        /// suiviecmdprod.date. A null bound drops that side of the filter.
        /// </summary>
        public virtual DateTime? datedebut { get; set; }
        public virtual DateTime? datedebutgrid1 { get; set; }
        public virtual DateTime? datefingrid1 { get; set; }
        public virtual DateTime? datefin { get; set; }
        public virtual DateTime? heuredebut { get; set; }
        public virtual DateTime? heurefin { get; set; }


        public string Classename { get; set; }
        private int _Myviewid;
        masterview _Selectedview;
        private List<masterview> _view;
        private ObservableCollection<suiviecmdprod> _Listesuiviecmdprods = new ObservableCollection<suiviecmdprod>();
        private ObservableCollection<suiviecmdprod> _ListesuiviecmdprodsAgenda = new ObservableCollection<suiviecmdprod>();
        /// <summary>
        /// _is_first stays true until loadgrid runs, which keeps the Myviewid setter from
        /// broadcasting while the constructor picks the first view.
        /// </summary>
        private bool _isfirst = true;
        private bool _is_first = true;
        /// <summary>
        /// refrechcolumns gates both Refresh and the Myviewrefrech broadcast in the Myviewid
        /// setter.
        /// </summary>
        private bool refrechcolumns = true;

        public suiviecmdprodViewModel()
        {

            try
            {
                Classename = "suiviecmdprodView";
                RaisePropertyChanged(() => Classename);

                DateTime today = DateTime.Today;
                // DayOfWeek counts Sunday as 0. On a Wednesday (3), weekStart is today plus 4
                // days, the coming Sunday, and thisWeek is 6 days before it, the Monday. On a
                // Sunday the range ends today.
                DateTime weekStart = today.DayOfWeek == DayOfWeek.Sunday ? today : today.AddDays(7 - (int)today.DayOfWeek);
                DateTime thisWeek = weekStart.AddDays(-6);

                datedebut = datedebutgrid1 = thisWeek;
                datefin = datefingrid1 = weekStart;
                // Myafficheid is taken from the logged-in user's rights record at construction and
                // is not re-read later.
                Myafficheid = mydbinit.CurrentUser.userdroit.modeblid;
                // Each read of Lookupviews queries the database again. A view flagged isdefault
                // wins, otherwise the first standard view is used, and if neither exists Myviewid
                // stays 0.
                var masterview = Lookupviews?.Where(x => x.isdefault).FirstOrDefault();
                if (masterview != null)
                {
                    Myviewid = masterview.masterviewid;
                }
                else
                {
                    masterview = Lookupviews?.Where(x => x.standard).FirstOrDefault();
                    if (masterview != null)
                    {
                        Myviewid = masterview.masterviewid;
                        RaisePropertyChanged("Myviewid");
                    }
                }
            }
            catch (Exception ex)
            { }
        }

        public ObservableCollection<suiviecmdprod> ListesuiviecmdprodsAgenda
        {
            get
            {
                return _ListesuiviecmdprodsAgenda;
            }
            set
            {
                _ListesuiviecmdprodsAgenda = value;
                RaisePropertyChanged("ListesuiviecmdprodsAgenda");
            }
        }
        public ObservableCollection<suiviecmdprod> Listesuiviecmdprods
        {
            get
            {
                return _Listesuiviecmdprods;
            }
            set
            {
                _Listesuiviecmdprods = value;
                RaisePropertyChanged("Listesuiviecmdprods");
            }
        }

        protected override void OnInitializeInRuntime()
        {
            base.OnInitializeInRuntime();
            // Any suiviecmdprod entity message triggers Refresh, which reloads the list of views
            // but not the grid rows.
            Messenger.Default.Register<EntityMessage<suiviecmdprod, long>>(this, x => Refresh());
        }
        [Command]
        public void ViewLoaded(object obj)
        {
            try
            {
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
        }

        public void Refresh()
        {
            if (refrechcolumns == true)
            {
                // The current id is saved before the list reload and then assigned again. The
                // setter re-raises it, and once loadgrid has run it also sends Myviewrefrech.
                int viewid = Myviewid;
                _view = mydbinit.GetListMasterview("suiviecmdprodView", mycontext);
                RaisePropertyChanged(() => Lookupviews);
                Myviewid = viewid;
                RaisePropertyChanged(() => Myviewid);
            }
        }
        public GridControl grid_detail { get; set; }
        public GridControl grid_detail1 { get; set; }
        public int Myviewid
        {
            get
            {
                return _Myviewid;
            }
            set
            {
                _Myviewid = value;
                RaisePropertyChanged(() => Myviewid);
                // Both operands are plain bools, so the non-short-circuit & gives the same result
                // as &&. The string message goes out only after loadgrid has cleared _is_first.
                if (!_is_first & refrechcolumns == true)
                {
                    Messenger.Default.Send("Myviewrefrech");
                }
            }
        }
        public masterview Selectedview
        {
            get
            {
                return _Selectedview;
            }
            set
            {
                _Selectedview = value;
                RaisePropertyChanged(() => Selectedview);
            }
        }
        [Command]
        public void ConfigMasterView(object classename)
        {
            try
            {
                var viewName = "EditMasterViewsuiviecmdprodView";
                Galvalia.Views.EditMasterView MasterViewForm = new Galvalia.Views.EditMasterView(null);
                // The editor view model receives this instance as ParentViewModel, and the form
                // opens as a menu tab named after this view.
                detailMasterViewModel detailviewmodel = detailMasterViewModel.Create(null, "suiviecmdprodView", viewName);
                detailviewmodel.ParentViewModel = this;
                MasterViewForm.DataContext = detailviewmodel;
                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(MasterViewForm, "MasterViewsuiviecmdprodView", viewName));
            }
            catch (Exception e)
            {
                DXMessageBox.Show("Ereur", e.Message, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        public List<masterview> Lookupviews
        {
            get
            {
                try
                {
                    // If no views exist and no masterviewclasse row is named suiviecmdprodView, a
                    // class row and a public "Standard" view are saved through a separate
                    // short-lived context and the list is read again. If the class row exists but
                    // has no views, an empty list is returned.
                    _view = mydbinit.GetListMasterview("suiviecmdprodView", mycontext);
                    if (!_view.Any())
                    {
                        if (mycontext.masterviewclasses.AsNoTracking().Where(x => x.libelle == "suiviecmdprodView").FirstOrDefault() == null)
                        {
                            try
                            {
                                using (departmentContext dd = new departmentContext())
                                {
                                    dd.masterviewclasses.Add(new masterviewclasse { libelle = "suiviecmdprodView", tablename = "suiviecmdprod", titre = "Suivie Production", isvisible= true });
                                    dd.masterviews.Add(new masterview { classename = "suiviecmdprodView", libelle = "Standard", standard = true, ispublic=true });

                                    dd.SaveChanges();
                                }
                            }
                            catch (Exception ex)
                            {
                            }
                            _view = mydbinit.GetListMasterview("suiviecmdprodView", mycontext);
                        }
                    }
                    return _view;
                }
                catch (Exception ex)
                {
                }
                // null comes back only when an exception occurs, which is why the constructor
                // reads this property with ?.
                return null;
            }
            set
            {
                _view = value;
                RaisePropertyChanged(() => Lookupviews);
            }
        }


        public int Myafficheid
        {
            get; set;
        }
        public int Myreculid
        {
            get; set;
        }

        public void Affectcolumns(GridControl griddata, int viewid, string classename)
        {
            try
            {
                // Does nothing when no master view matches classename and viewid. loadgrid calls
                // this once per captured grid, so the summary items and sort entries added below
                // are not added again.
                var viewdata = mydbinit.GetMasterview(classename, viewid, mycontext);
                if (viewdata != null)
                {
                    griddata.View.ShowSearchPanelMode = viewdata.allowfiltermulticolumn ? DevExpress.Xpf.Grid.ShowSearchPanelMode.Always : DevExpress.Xpf.Grid.ShowSearchPanelMode.Never;
                    // filtermulticolumnposition maps 0 to Center, 1 to Stretch, 2 to Right, and
                    // any other value to Left.
                    griddata.View.SearchPanelHorizontalAlignment = viewdata.filtermulticolumnposition == 0 ? HorizontalAlignment.Center : viewdata.filtermulticolumnposition == 1 ? HorizontalAlignment.Stretch : (viewdata.filtermulticolumnposition == 2 ? HorizontalAlignment.Right : HorizontalAlignment.Left);
                    ((griddata.View as TableView).ShowAutoFilterRow) = viewdata.hidefilterrow ? false : true;
                    (griddata.View as TableView).ShowTotalSummary = viewdata.showsummary;
                    var showcriteria = viewdata.showcriteria;
                    // Only visible detail rows are used, in ordree order, so the grid's column
                    // order follows ordree.
                    var masterviewdets = mycontext.masterviewdets.AsNoTracking().Where(x => x.masterviewid == viewid && x.visible == true).OrderBy(x => x.ordree).ToList();
                    List<Column> _Columns = new List<Column>();
                    List<Column> _ColumnsTot = new List<Column>();
                    foreach (var gg in masterviewdets)
                    {
                        if (gg.coltype == "System.Int64")
                        {
                            _Columns.Add(new Column(gg.libelle, gg.caption, FieldTypes.Int, gg.displayformat, gg.largeur, gg.minlargeur, gg.maxlargeur, gg.istotal, showcriteria));

                        }
                        else if (gg.coltype == "System.Decimal")
                        {
                            // A decimal column with no stored format falls back to three decimals
                            // with space-separated thousands. For example, 1234.5 displays as 1
                            // 234.500.
                            _Columns.Add(new Column(gg.libelle, gg.caption, FieldTypes.Decimal, !string.IsNullOrEmpty(gg.displayformat) ? gg.displayformat : "{0:### ### ##0.000}", gg.largeur, gg.minlargeur, gg.maxlargeur, gg.istotal, showcriteria));

                        }
                        else if (gg.coltype == "System.Boolean")
                        {
                            // Boolean columns are never totalled and never show criteria, whatever
                            // the detail row says. Date columns below are never totalled either.
                            _Columns.Add(new Column(gg.libelle, gg.caption, FieldTypes.Bool, gg.displayformat, gg.largeur, gg.minlargeur, gg.maxlargeur, false, false));

                        }
                        else if (gg.coltype == "System.DateTime")
                        {
                            _Columns.Add(new Column(gg.libelle, gg.caption, FieldTypes.Date, !string.IsNullOrEmpty(gg.displayformat) ? gg.displayformat : "dd/MM/yyyy", gg.largeur, gg.minlargeur, gg.maxlargeur, false, showcriteria));

                        }
                        else
                        {
                            _Columns.Add(new Column(gg.libelle, gg.caption, FieldTypes.String, gg.displayformat, gg.largeur, gg.minlargeur, gg.maxlargeur, gg.istotal, showcriteria));
                        }
                    }
                    Columns = _Columns;
                    if (viewdata.showsummary)
                    {
                        // The count summary is placed on the first non-total column. If every
                        // column is a total column, no count is added.
                        var myfirst = _Columns.Where(x => !x.Istotal).FirstOrDefault();
                        if (myfirst != null)
                        {
                            griddata.TotalSummary.Add(new GridSummaryItem() { SummaryType = DevExpress.Data.SummaryItemType.Count, FieldName = myfirst.FieldName, DisplayFormat = "{0}" });
                        }

                        foreach (var gs in _Columns.Where(x => x.Istotal))
                        {
                            // Each total column gets a Sum summary that uses the column's Mask as
                            // its display format.
                            griddata.TotalSummary.Add(new GridSummaryItem() { SummaryType = DevExpress.Data.SummaryItemType.Sum, FieldName = gs.FieldName, DisplayFormat = gs.Mask });
                        }
                    }
                    if (viewdata.allowSorting == true)
                    {
                        var masterviewtries = viewdata.masterviewtrie;

                        if (masterviewtries != null)
                        {
                            griddata.ClearSorting();
                            foreach (var sr in masterviewtries.OrderBy(x => x.ordree))
                            {
                                // Any tritype other than "Ascending" sorts descending. Existing
                                // sorting is cleared first so the stored order fully replaces it.
                                var g = new DevExpress.Xpf.Grid.GridSortInfo(sr.libelle, sr.tritype == "Ascending" ? ListSortDirection.Ascending : ListSortDirection.Descending);


                                griddata.SortInfo.Add(g);
                            }
                        }
                    }
                    if (griddata.Columns.Count > 0)
                    {
                        // Pins the grid's first column to the left.
                        griddata.Columns[0].Fixed = FixedStyle.Left;
                    }


                }
            }
            catch (Exception ex)
            {
            }
        }


        private void remplir_griddet()
        {
            try
            {
                // The leading true lets each date condition collapse independently. For example,
                // datedebut set and datefin null keeps every row on or after datedebut.
                _Listesuiviecmdprods = new ObservableCollection<suiviecmdprod>(mycontext.suiviecmdprods.Where(x => true
                                             && (datedebut.HasValue ? x.date >= datedebut : true)
                                             && (datefin.HasValue ? x.date <= datefin : true)
                                            ));
                // The agenda collection always gets every row, with no date filter.
                _ListesuiviecmdprodsAgenda = new ObservableCollection<suiviecmdprod>(mycontext.suiviecmdprods);
                // The backing fields are assigned directly, so both property names are raised here
                // to make the bindings pick up the new collections.
                RaisePropertyChanged("ListesuiviecmdprodsAgenda");
                RaisePropertyChanged("Listesuiviecmdprods");
            }
            catch (Exception ex)
            {
            }
        }

        [Command]
        public void MyReset()
        {
            try
            {
                // Clearing both bounds makes the following reload return all rows.
                datedebut = null;
                datefin = null;
                Valider();
            }
            catch (Exception)
            {
            }
        }
        public bool ISOPEN
        {
            get { return _isopen; }
            set { _isopen = value; RaisePropertyChanged(() => ISOPEN); }
        }
        private bool _isopen;

        public bool MyfirstSorting { get; private set; }


        [Command]
        public void Valider()
        {
            try
            {
                // Closes the filter panel and reloads the rows with the current date bounds.
                ISOPEN = false;
                RaisePropertyChanged(() => ISOPEN);
                remplir_griddet();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show( ex.Message);
            }
        }

        public string MycurrentFilterDate { get; set; }

        [Command]
        public void MyClose()
        {
            try
            {
                // Removes the menu tab whose id is "suiviecmdprodView", the same value as
                // Classename.
                DevAVDbViewModel.DefaultMenu.RemoveByid("suiviecmdprodView");

            }
            catch (Exception ex)
            { }
        }

        [Command]
        public virtual void loadgrid(object obj)
        {
            try
            {
                MyfirstSorting = true;

                if (obj != null)
                {
                    // The grid is captured and configured only on the first non-null call. Later
                    // calls only reload the rows.
                    if (grid_detail == null)
                    {
                        grid_detail = (GridControl)obj;
                        Console.WriteLine(datedebut);
                        Console.WriteLine(datefin);
                        Affectcolumns(grid_detail, Myviewid, Classename);
                    }
                }

                // From here on, changes to Myviewid broadcast Myviewrefrech.
                _is_first = false;
                remplir_griddet();
            }
            catch (Exception ex)
            {

                DXMessageBox.Show( ex.Message);
            }
        }


        [Command]
        public void Print(string obj)
        {
            try
            {
                // Takes the rows currently visible in the grid, after filtering and sorting,
                // rather than the whole collection.
                var Listemyresult = new ObservableCollection<suiviecmdprod>((grid_detail.VisibleItems as System.Collections.ObjectModel.ObservableCollection<object>).ToList().Select(x => x as suiviecmdprod));
                // If either date bound is null, for example after MyReset, .Value throws and the
                // message box shows the error instead of a report.
                mycalcul.ShowReport(new MyMasterObjectSource {suiviecmdprods = Listemyresult, paramdate = datedebut.Value, paramdate2=datefin.Value },"suiviecmdprod");
            }
            catch (Exception ex)
            { DXMessageBox.Show( ex.Message); }
        }



        #region IDisposable Support
        protected virtual void Dispose(bool disposing)
        {
            // disposedValue makes repeated Dispose calls do nothing.
            if (!disposedValue)
            {
                if (disposing)
                {
                    _context?.Dispose();
                    // Setting mycontext to null raises a property change. Any later read of
                    // mycontext would create a new context.
                    mycontext = null;
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
