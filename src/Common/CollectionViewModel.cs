/*
 * Extends the generic collection view model with grid layout, column configuration and tab-closing
 * logic for a named view. Affectcolumns reads a stored view definition and its visible detail rows
 * from a departmentContext that is created on first use. It turns those rows into Column objects
 * in Columns and then applies the search panel, auto-filter row, totals and sort order to the
 * GridControl it is given. ConfigMasterView opens an editor tab for the current Classename, and
 * MyClose drops the context and removes the view's tab by id. And/Or merge two predicate
 * expressions over one parameter.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Galvalia.ViewModels;
using Galvalia.Views;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;

namespace Galvalia.Common
{
    public class CollectionViewModel<TEntity, TProjection, TPrimaryKey, TUnitOfWork> : CollectionViewModelBase<TEntity, TProjection, TPrimaryKey, TUnitOfWork>
        where TEntity : class
        where TProjection : class
        where TUnitOfWork : IUnitOfWork
    {

        /// <summary>
        /// Backing field for mycontext. It stays null until the first read, and MyClose sets it
        /// back to null so the next read builds a fresh departmentContext.
        /// </summary>
        private departmentContext _context;
        private bool _showstatus = false;
        private bool _isopen;

        /// <summary>
        /// Builds the instance through ViewModelSource.Create, so the generated proxy supplies
        /// notification for the virtual properties and the [Command] methods. Because the
        /// constructor is protected, this factory is the public way to create one.
        /// </summary>
        public static CollectionViewModel<TEntity, TProjection, TPrimaryKey, TUnitOfWork> CreateProjectionCollectionViewModel(IUnitOfWorkFactory<TUnitOfWork> unitOfWorkFactory, Func<TUnitOfWork, IRepository<TEntity, TPrimaryKey>> getRepositoryFunc, Func<IRepositoryQuery<TEntity>, IQueryable<TProjection>> projection, Action<TEntity>? newEntityInitializer = null, Func<bool>? canCreateNewEntity = null, bool ignoreSelectEntityMessage = false, UnitOfWorkPolicy unitOfWorkPolicy = UnitOfWorkPolicy.Individual)
        {
            return ViewModelSource.Create(() => new CollectionViewModel<TEntity, TProjection, TPrimaryKey, TUnitOfWork>(unitOfWorkFactory, getRepositoryFunc, projection, newEntityInitializer, canCreateNewEntity, ignoreSelectEntityMessage, unitOfWorkPolicy));
        }

        protected CollectionViewModel(IUnitOfWorkFactory<TUnitOfWork> unitOfWorkFactory, Func<TUnitOfWork, IRepository<TEntity, TPrimaryKey>> getRepositoryFunc, Func<IRepositoryQuery<TEntity>, IQueryable<TProjection>> projection, Action<TEntity>? newEntityInitializer = null, Func<bool>? canCreateNewEntity = null, bool ignoreSelectEntityMessage = false, UnitOfWorkPolicy unitOfWorkPolicy = UnitOfWorkPolicy.Individual) : base(unitOfWorkFactory, getRepositoryFunc, projection, newEntityInitializer, canCreateNewEntity, ignoreSelectEntityMessage, unitOfWorkPolicy)
        {

        }

        /// <summary>
        /// Replaced as a whole by each Affectcolumns call rather than appended to.
        /// </summary>
        public virtual List<Column> Columns { get; set; }
        /// <summary>
        /// Lazily creates a departmentContext on first read. Assigning null discards it, and the
        /// next read creates a new one.
        /// </summary>
        protected departmentContext mycontext { get => _context ?? (_context = new departmentContext()); set { _context = value; this.RaisePropertyChanged(x => x.mycontext); } }


        /// <summary>
        /// Does nothing when GetMasterview returns null for classename/viewid. Any exception is
        /// caught and ignored, so the steps already applied to griddata stay in place.
        /// </summary>
        public void Affectcolumns(GridControl griddata, int viewid, string classename)
        {
            try
            {
                List<Column> views1 = new List<Column>();
                var views = mydbinit.GetMasterview(classename, viewid, mycontext);
                if (views != null)
                {
                    griddata.View.ShowSearchPanelMode = views.allowfiltermulticolumn ? DevExpress.Xpf.Grid.ShowSearchPanelMode.Always : DevExpress.Xpf.Grid.ShowSearchPanelMode.Never;
                    // filtermulticolumnposition 0 gives Center, 1 gives Stretch, 2 gives Right,
                    // and any other value gives Left.
                    griddata.View.SearchPanelHorizontalAlignment = views.filtermulticolumnposition == 0 ? HorizontalAlignment.Center : views.filtermulticolumnposition == 1 ? HorizontalAlignment.Stretch : views.filtermulticolumnposition == 2 ? HorizontalAlignment.Right : HorizontalAlignment.Left;
                    (griddata.View as DevExpress.Xpf.Grid.TableView).ShowAutoFilterRow = !views.hidefilterrow;
                    // showcriteria becomes the last Column argument for every type except Bool,
                    // which is always given false.
                    bool flag = views.showcriteria;
                    // Loads only the visible detail rows of this viewid, sorted by ordree, and
                    // without tracking so the shared context does not keep them.
                    List<masterviewdet> getdet = mycontext.masterviewdets.AsNoTracking().Where(x => x.masterviewid == viewid && x.visible == true).OrderBy(x => x.ordree).ToList();
                    // ftdr is true when the current user lacks the "showinfoachat" right. In that
                    // case, any field whose libelle contains one of the listed fragments is left
                    // out.
                    var ftdr = !mydbinit.verifdroitbyname("showinfoachat");
                    foreach (var item in getdet)
                    {

                        // A libelle already added is skipped, so only the first row per field name
                        // in ordree order becomes a column.
                        if (views1.Where(x => x.FieldName == item.libelle).FirstOrDefault() == null)
                        {
                            if (ftdr && (item.libelle.Contains("pamp") || item.libelle.Contains("achat") || item.libelle.Contains("valeurstock") || item.libelle.Contains("valeurach") || item.libelle.Contains("cout"))) { continue; }
                            // A field named exactly "password" never becomes a column.
                            if (item.libelle == "password") { continue; }
                            // coltype holds a CLR type name. Int64, Decimal, Boolean and DateTime
                            // map to their FieldTypes, and anything else, for example
                            // "System.Int32", becomes String. When displayformat is empty, Decimal
                            // falls back to a three-decimal format and DateTime to dd/MM/yyyy.
                            // DateTime and Bool columns are never totals.
                            if (item.coltype == "System.Int64") views1.Add(new Column(item.libelle, item.caption, FieldTypes.Int, item.displayformat, item.largeur, item.minlargeur, item.maxlargeur, item.istotal, flag));

                            else
                            if (item.coltype == "System.Decimal") views1.Add(new Column(item.libelle, item.caption, FieldTypes.Decimal, !string.IsNullOrEmpty(item.displayformat) ? item.displayformat : "{0:### ### ##0.000}", item.largeur, item.minlargeur, item.maxlargeur, item.istotal, flag));
                            else
                            if (item.coltype == "System.Boolean") views1.Add(new Column(item.libelle, item.caption, FieldTypes.Bool, item.displayformat, item.largeur, item.minlargeur, item.maxlargeur, false, false));
                            else
                            if (item.coltype == "System.DateTime") views1.Add(new Column(item.libelle, item.caption, FieldTypes.Date, !string.IsNullOrEmpty(item.displayformat) ? item.displayformat : "dd/MM/yyyy", item.largeur, item.minlargeur, item.maxlargeur, false, flag));
                            else
                                views1.Add(new Column(item.libelle, item.caption, FieldTypes.String, item.displayformat, item.largeur, item.minlargeur, item.maxlargeur, item.istotal, flag));



                        }
                    }
                    this.Columns = views1;
                    var vc = views;
                    // With showsummary set, the first column that is not a total gets a Count
                    // summary, and each istotal column gets a Sum summary shown with its Mask.
                    // Existing TotalSummary items are kept.
                    if (vc.showsummary == true)
                    {
                        var colstot = views1.Where(x => x.Istotal == false).FirstOrDefault();
                        if (colstot != null)
                        {
                            griddata.TotalSummary.Add(new GridSummaryItem()
                            {
                                SummaryType = DevExpress.Data.SummaryItemType.Count,
                                FieldName = colstot.FieldName,
                                DisplayFormat = "{0}"
                            });
                        }
                        var cols = views1.Where(x => x.Istotal == true).ToList();

                        foreach (var item in cols)
                        {

                            griddata.TotalSummary.Add(new GridSummaryItem()
                            {
                                SummaryType = DevExpress.Data.SummaryItemType.Sum,
                                FieldName = item.FieldName,
                                DisplayFormat = item.Mask
                            });
                        }
                    }


                    // When sorting is allowed and masterviewtrie is present, the grid's sorting is
                    // cleared and rebuilt in ordree order. Any tritype other than "Ascending"
                    // sorts descending.
                    if (views.allowSorting)
                    {
                        var readView = views.masterviewtrie;
                        if (readView != null)
                        {
                            griddata.ClearSorting();
                            foreach (masterviewtrie mydata in readView.OrderBy(x => x.ordree).ToList())
                            {
                                GridSortInfo gridData = new GridSortInfo(mydata.libelle, mydata.tritype == "Ascending" ? ListSortDirection.Ascending : ListSortDirection.Descending);
                                griddata.SortInfo.Add(gridData);
                            }
                        }
                    }
                    // Pins whichever column is first in the grid at this point to the left edge.
                    if (griddata.Columns.Count > 0)
                        griddata.Columns[0].Fixed = DevExpress.Xpf.Grid.FixedStyle.Left;

                    // Refreshes the grid so it shows the new summaries, sorting and column
                    // settings.
                    griddata.RefreshData();
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Merges two predicates into one lambda over expressionOne's parameters by invoking
        /// expressionTwo with those parameters. Expression.And is the non-short-circuit &amp;, so
        /// both sides are evaluated. For example, x =&gt; x.a &gt; 0 and x =&gt; x.b &lt; 5 give x
        /// =&gt; (x.a &gt; 0) &amp; Invoke(second, x).
        /// </summary>
        public static Expression<Func<T, bool>>? And<T>(Expression<Func<T, bool>> expressionOne, Expression<Func<T, bool>> expressionTwo)
        {
            var invokedExpr = System.Linq.Expressions.Expression.Invoke(expressionTwo, expressionOne.Parameters.Cast<System.Linq.Expressions.Expression>());
            return System.Linq.Expressions.Expression.Lambda<Func<T, bool>>(System.Linq.Expressions.Expression.And(expressionOne.Body, invokedExpr), expressionOne.Parameters);
        }

        /// <summary>
        /// Same merge as And, but joined with the non-short-circuit | operator, so the result is
        /// true when either predicate holds.
        /// </summary>
        public static Expression<Func<T, bool>> Or<T>(Expression<Func<T, bool>> expressionOne, Expression<Func<T, bool>> expressionTwo)
        {
            var invokedExpr = System.Linq.Expressions.Expression.Invoke(expressionTwo, expressionOne.Parameters.Cast<System.Linq.Expressions.Expression>());
            return System.Linq.Expressions.Expression.Lambda<Func<T, bool>>(System.Linq.Expressions.Expression.Or(expressionOne.Body, invokedExpr), expressionOne.Parameters);
        }
        public bool MyfirstSorting { get; set; }



        public int Myafficheid { get; set; }
        public int Myreculid { get; set; }
        /// <summary>
        /// Runs only for the user right with userdroitid 1 and returns silently for everyone else.
        /// The tab id and title come from the Classename property, which falls back to ViewName
        /// when empty. Errors are shown in a message box.
        /// </summary>
        [Command]
        public void ConfigMasterView(string classename)
        {
            try
            {
                if (mydbinit.CurrentUserdroit.userdroitid != 1) return;
                if (string.IsNullOrEmpty(this.Classename)) Classename = this.ViewName;

                string vid = "EditMasterView" + Classename;
                var detailmastervm = detailMasterViewModel.Create(null, Classename, vid);
                // Links the editor back to this instance before it is shown in the new tab.
                detailmastervm.ParentViewModel = this;
                var pcls = new EditMasterView(null)
                {
                    DataContext = detailmastervm
                };
                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(pcls, "MasterView" + Classename, vid, null));
            }
            catch (Exception ex)
            {

                DXMessageBox.Show("Ereur", ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
            }



        }
        /// <summary>
        /// Defaults to true, unlike Showstatus, which starts false.
        /// </summary>
        private bool _showfiltre = true;
        public bool Showfiltre { get => _showfiltre; set { _showfiltre = value; this.RaisePropertyChanged(x => x.Showfiltre); } }
        public bool Showstatus { get => _showstatus; set { _showstatus = value; this.RaisePropertyChanged(x => x.Showstatus); } }

        public bool ISOPEN { get => _isopen; set { _isopen = value; this.RaisePropertyChanged(x => x.ISOPEN); } }
        public virtual DateTime? datedebut { get; set; }
        public virtual DateTime? datefin { get; set; }
        private ObservableCollection<object> selectedetats;

        public ObservableCollection<object> Selectedetats
        {

            get
            {
                return selectedetats;
            }
            set

            {
                // Null or empty collections are ignored, so the previous selection stays and no
                // notification is raised. The selection cannot be cleared through this setter.
                if (value == null || value.Count() == 0) return;
                selectedetats = value;
                this.RaisePropertyChanged(x => x.Selectedetats);
            }
        }
        public string MycurrentFilterDate { get; set; }
        public string Classename { get; set; }
        public string Classename2 { get; set; }

        public string Tilestatus { get; set; }
        public string Tileetat { get; set; }

        public string Tilefiltre { get; set; }


        public int indexstatus { get; set; }
        /// <summary>
        /// Two names close a tab with a fixed id: Classename2 "produitmpCollectionView" removes its
        /// own tab, and Classename "btCollectionView" removes "bontransfertCollectionView". Any
        /// other view removes the tab named by Classename, falling back to ViewName. Each path
        /// drops mycontext first, and exceptions are ignored.
        /// </summary>
        [Command]
        protected void MyClose()
        {
            try
            {
                if (Classename2 == "produitmpCollectionView")
                {
                    mycontext = null;
                    DevAVDbViewModel.DefaultMenu.RemoveByid(Classename2);
                    return;
                }
                if (Classename == "btCollectionView")
                {
                    mycontext = null;
                    DevAVDbViewModel.DefaultMenu.RemoveByid("bontransfertCollectionView");
                    return;
                }
                else
                {
                    if (string.IsNullOrEmpty(this.Classename)) Classename = this.ViewName;
                    mycontext = null;
                    GC.SuppressFinalize(this);
                    DevAVDbViewModel.DefaultMenu.RemoveByid(Classename);
                }
            }
            catch (Exception)
            {


            }


        }

    }

}
