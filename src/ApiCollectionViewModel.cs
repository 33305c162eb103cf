/*
 * Holds a grid-bound list of entities for a WPF screen and configures a DevExpress grid from a
 * stored master-view definition. The constructor wires the commands and starts LoadLookupsAsync
 * and LoadAsync without awaiting them, so both begin while the view model is still being built.
 * UpdateOrAddEntity replaces or appends one entity in EntitiesObservable and rebinds grid_detail,
 * which the view must assign before rebinding or selection printing can use it. Affectcolumns
 * reads the column layout from the web API when mydbinit.UrlwebApi is set, or from the department
 * database otherwise, then builds Columns, summaries and sort order. Print, ConfigMasterView and
 * MyClose pass work on to the report, the master-view editor and the tab menu.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using System.Windows.Input;
using Galvalia.Model;
using Galvalia.Models;
using Galvalia.Services;
using Galvalia.Views;
using Galvalia.ViewModels;

using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Galvalia;
using DevExpress.Xpf.Core;

using DevExpress.Mvvm.DataAnnotations;
using Newtonsoft.Json;
using System.Net;
using System.Data;
using Dapper;
using static System.Net.Mime.MediaTypeNames;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore;
using System.Windows;
using System.Collections;
using FastReport;
using System.IO;
using MahApps.Metro;
using DevExpress.Xpf.Grid;
using System.Dynamic;
using Humanizer;

namespace Galvalia
{
    /// <summary>
    /// TEntity must be a reference type so that FirstOrDefault in UpdateOrAddEntity can return null
    /// to mean no match.
    /// </summary>
    public class ApiCollectionViewModel<TEntity, TPrimaryKey> : BindableBase
        where TEntity : class
    {
        private ObservableCollection<TEntity> _EntitiesObservable;
        private departmentContext _context;
        private int _Myviewid = 0;

        public ObservableCollection<TEntity> EntitiesObservable
        {
            // Created on first read, so the getter never returns null and callers can add to it at
            // once.
            get { return _EntitiesObservable ?? (_EntitiesObservable = new ObservableCollection<TEntity>()); }
            // Replacing the whole collection raises a change so bindings re-read it; grid_detail
            // is not rebound here.
            set { _EntitiesObservable = value; this.RaisePropertyChanged(x => x.EntitiesObservable); }
        }

        public IQueryable<TEntity> Entities
        {
            get
            {
                // A new in-memory queryable is built on each read, so queries run as LINQ to
                // objects over whatever collection is current, not against a database.
                return EntitiesObservable.AsQueryable();
            }
        }

        public string Classename { get; set; }
        public string Classename2 { get; set; }
        public bool Showstatus { get; set; }

        public bool ISOPEN { get; set; }
        public DateTime? datedebut { get; set; }
        public DateTime? datefin { get; set; }
        public DateTime? datedebut2 { get; set; }
        public DateTime? datefin2 { get; set; }

        public string MycurrentFilterDate { get; set; }
        public bool MyfirstSorting { get; set; } = true;

        public ObservableCollection<object> Selectedetats { get; set; } = new ObservableCollection<object>();

        public string Tileetat { get; set; } = "";

        public bool Showfiltre { get; set; } = true;
        public string Tilestatus { get; set; } = "";

        public string Tilefiltre { get; set; } = "";

        public virtual List<Column> Columns { get; set; }

        public ICommand LoadCommand { get; protected set; }
        public ICommand FilterCommand { get; protected set; }
        public ICommand PrintCommand { get; protected set; }
        
        public ICommand ConfigMasterViewCommand { get; protected set; }

        public ICommand MyCloseCommand { get; protected set; }

        protected readonly HttpClient _httpClient = new HttpClient { BaseAddress = new Uri("http://203.0.113.4:5000/") };
        /// <summary>
        /// Default endpoint is the entity type name lowercased and pluralized, so a type named
        /// Client gives "clients".
        /// </summary>
        protected string EntityEndpoint { get; set; } =
            typeof(TEntity).Name.ToLower().Pluralize();

        /// <summary>
        /// Defaults to the identity projection, which returns the query unchanged.
        /// </summary>
        protected Func<IQueryable<TEntity>, IQueryable<TEntity>> Projection { get; }

        protected departmentContext mycontext
        {
            // Created lazily; MyClose sets it to null, so a later read builds a fresh context.
            get { return _context ?? (_context = new departmentContext()); }
            set { _context = value; this.RaisePropertyChanged(x => x.mycontext); }
        }

        public virtual int Myviewid
        {
            get { return _Myviewid; }
            set { _Myviewid = value; this.RaisePropertyChanged(x => x.Myviewid); }
        }

        protected virtual Task New() { return Task.CompletedTask; }
        public virtual Task Edit(TEntity entity) { return Task.CompletedTask; }
        protected virtual Task Delete(TEntity entity) { return Task.CompletedTask; }

        private bool refrechcolumns = true;

        protected ApiCollectionViewModel(string endpoint = null,
        Func<IQueryable<TEntity>, IQueryable<TEntity>> projection = null)
        {
            EntityEndpoint = endpoint ?? EntityEndpoint;
            // A null projection becomes q => q, so Projection is never null.
            Projection = projection ?? (q => q);
            LoadCommand = new AsyncCommand(LoadAsync);
            FilterCommand = new AsyncCommand<object>(FilterAsync);
            PrintCommand = new DelegateCommand<string>(Print);
            ConfigMasterViewCommand = new DelegateCommand<string>(ConfigMasterView);
            MyCloseCommand = new DelegateCommand(MyClose);
            // Both tasks are discarded, so the constructor does not wait for them and does not see
            // their exceptions. Because they are virtual, a derived override runs before the
            // derived constructor body has executed.
            _ = LoadLookupsAsync();
            _ = LoadAsync();
        }

        /// <summary>
        /// The predicate identifies the entity to replace; only its first match is replaced, and if
        /// nothing matches the entity is appended. For example, with rows for ids 1 and 2, a
        /// predicate matching id 2 overwrites the second row in place.
        /// </summary>
        public void UpdateOrAddEntity(TEntity entity, Func<TEntity, bool> predicate)
        {
            try
            {
                var existingEntity = EntitiesObservable.FirstOrDefault(predicate);

                if (existingEntity == null)
                {
                    // Add the new entity since it doesn't exist
                    EntitiesObservable.Add(entity);
                }
                else
                {
                    // Update the existing entity
                    int index = EntitiesObservable.IndexOf(existingEntity);
                    // Setting through the indexer raises a Replace change, so the row keeps its
                    // position in the grid.
                    EntitiesObservable[index] = entity;
                }

                // Notify that the Entities collection has changed
                RaisePropertyChanged(nameof(Entities));

                // grid_detail stays null until the view assigns it, so without it only the
                // property change notifies bindings.
                if (grid_detail != null)
                {
                    // A fresh queryable is assigned so the grid picks up the changed collection.
                    grid_detail.ItemsSource = Entities;
                }

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Builds the instance through DevExpress ViewModelSource, which generates a runtime
        /// subclass; the constructor is protected, so callers go through here or through a derived
        /// type.
        /// </summary>
        public static ApiCollectionViewModel<TEntity, TPrimaryKey> Create(string endpoint = null,
            Func<IQueryable<TEntity>, IQueryable<TEntity>> projection = null)
        {
            return ViewModelSource.Create(() => new ApiCollectionViewModel<TEntity, TPrimaryKey>(endpoint, projection));
        }


        /// <summary>
        /// Virtual hook for filling EntitiesObservable; this base body completes at once, as does
        /// LoadLookupsAsync.
        /// </summary>
        [Command]
        public virtual async Task LoadAsync()
        {
            
        }

        protected virtual async Task LoadLookupsAsync() { }

        /// <summary>
        /// Being async void, callers cannot await it or learn when it ends, and every exception is
        /// caught inside. The grid's view must be a TableView, because the cast below is used
        /// without a null check and an exception there ends the setup early.
        /// </summary>
        public async void Affectcolumns(GridControl griddata, string classename)
        {
            try
            {
                var grilldata = griddata;

                masterview _Masterview = null;
                List<masterviewdet> mydet = new List<masterviewdet>();
                // A configured web API URL selects the remote source; otherwise the layout is read
                // from the local database context.
                if (!string.IsNullOrEmpty(mydbinit.UrlwebApi))
                {
                    packmasterviews _item = null;
                    MainResponseModel returnResponse = new MainResponseModel();
                    try
                    {
                        using (HttpClient client = new HttpClient())
                        {
                            // The request path ends with the class name whose layout is wanted.
                            string requestUri = mydbinit.UrlwebApi+ "/api/MasterView/Getmasterviewbyclassename/" + classename;
                            var mygetResponseApi = await client.GetAsync(requestUri);
                            // Only a 200 response is parsed; any other status leaves the freshly
                            // created MainResponseModel in place.
                            if (mygetResponseApi.StatusCode == HttpStatusCode.OK)
                            {
                                returnResponse = JsonConvert.DeserializeObject<MainResponseModel>(await mygetResponseApi.Content.ReadAsStringAsync());
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A network or parse failure is recorded on the response instead of being
                        // thrown.
                        returnResponse.ErrorMessage = ex.Message;
                    }
                    if (returnResponse.IsSuccess)
                    {
                        // Content holds JSON, which is turned back into text and parsed as the
                        // master view plus its detail rows.
                        _item = JsonConvert.DeserializeObject<packmasterviews>(returnResponse.Content.ToString());

                        _Masterview = _item.masterviews;
                        // Rows from the API are used in the order returned, with no visible
                        // filter, unlike the database branch.
                        mydet = _item.masterviewdets.ToList();
                    }

                }
                else
                {
                    // The first master view for the class is used; detail rows are read without
                    // tracking, kept only when visible, and ordered by ordree.
                    _Masterview = mydbinit.GetListMasterview(classename, mycontext).FirstOrDefault();
                    if (_Masterview != null)
                    {
                        Myviewid = _Masterview.masterviewid;
                        mydet = mycontext.masterviewdets.AsNoTracking().Where(x => x.masterviewid == Myviewid
                                && x.visible == true).OrderBy(x => x.ordree).ToList();
                    }
                }

                if (_Masterview != null)
                {
                    // Set here so both the API and database branches leave Myviewid pointing at
                    // the loaded view.
                    Myviewid = _Masterview.masterviewid;
                    if (_Masterview.allowfiltermulticolumn)
                    {
                        grilldata.View.ShowSearchPanelMode = DevExpress.Xpf.Grid.ShowSearchPanelMode.Always;
                    }
                    else
                    {
                        grilldata.View.ShowSearchPanelMode = DevExpress.Xpf.Grid.ShowSearchPanelMode.Never;
                    }

                    // Position code 0 gives Center, 1 Stretch, 2 Right, and any other value Left.
                    grilldata.View.SearchPanelHorizontalAlignment = _Masterview.filtermulticolumnposition == 0 ? HorizontalAlignment.Center : _Masterview.filtermulticolumnposition == 1 ? HorizontalAlignment.Stretch : _Masterview.filtermulticolumnposition == 2 ? HorizontalAlignment.Right : HorizontalAlignment.Left;
                    (grilldata.View as TableView).ShowAutoFilterRow = !_Masterview.hidefilterrow;

                    var showcriteria = _Masterview.showcriteria;

                    List<Galvalia.Column> mylcolumnes = new List<Galvalia.Column>();
                    bool hideinfocotachat = false;


                    // Users without the "showinfoachat" right have purchase and cost columns
                    // removed below.
                    if (!mydbinit.verifdroitbyname("showinfoachat"))
                    {
                        hideinfocotachat = true;
                    }

                    foreach (var _item in mydet)
                    {
                        // A second detail row with the same libelle is skipped, so the first one
                        // wins.
                        Galvalia.Column _col = mylcolumnes.Where(x => x.FieldName == _item.libelle).FirstOrDefault();
                        if (_col == null)
                        {
                            // Matching is by substring, so when hidden, a field such as
                            // "prixachat" or "coutrevient" is dropped along with any other name
                            // containing these fragments.
                            if (!hideinfocotachat || (!_item.libelle.Contains("pamp") && !_item.libelle.Contains("achat") && !_item.libelle.Contains("valeurstock") && !_item.libelle.Contains("valeurach") && !_item.libelle.Contains("cout")))
                            {
                               // A field named exactly "password" never becomes a column.
                               if (_item.libelle != "password")
                               {
                                    // The column type is chosen from the CLR type name stored as
                                    // text; any name not listed here becomes a String column.
                                    if (_item.coltype == "System.Int64")
                                    {

                                        mylcolumnes.Add(new Galvalia.Column(_item.libelle, _item.caption, Galvalia.FieldTypes.Int, _item.displayformat, _item.largeur, _item.minlargeur,
                                            _item.maxlargeur, _item.istotal, showcriteria));
                                    }
                                    else if (_item.coltype == "System.Decimal")
                                    {
                                        // Without a stored format, decimals show three places with
                                        // space grouping, so 1234567.5 displays as "1 234
                                        // 567.500".
                                        mylcolumnes.Add(new Galvalia.Column(_item.libelle, _item.caption, Galvalia.FieldTypes.Decimal, string.IsNullOrEmpty(_item.displayformat) == false ? _item.displayformat : "{0:### ### ##0.000}", _item.largeur, _item.minlargeur,
                                            _item.maxlargeur, _item.istotal, showcriteria));
                                    }
                                    else if (_item.coltype == "System.Boolean")
                                    {
                                        // Booleans are never totalled and never shown as criteria,
                                        // whatever the stored flags say.
                                        mylcolumnes.Add(new Galvalia.Column(_item.libelle, _item.caption, Galvalia.FieldTypes.Bool, _item.displayformat, _item.largeur, _item.minlargeur,
                                            _item.maxlargeur, false, false));
                                    }
                                    else if (_item.coltype == "System.DateTime")
                                    {
                                        // Dates default to day/month/year and are never totalled.
                                        mylcolumnes.Add(new Galvalia.Column(_item.libelle, _item.caption, Galvalia.FieldTypes.Date, string.IsNullOrEmpty(_item.displayformat) == false ? _item.displayformat : "dd/MM/yyyy", _item.largeur, _item.minlargeur,
                                            _item.maxlargeur, false, showcriteria));
                                    }
                                    else
                                    {
                                        mylcolumnes.Add(new Galvalia.Column(_item.libelle, _item.caption, Galvalia.FieldTypes.String, _item.displayformat, _item.largeur, _item.minlargeur,
                                            _item.maxlargeur, _item.istotal, showcriteria));
                                    }
                               }
                            }
                        }
                    }

                    Columns = mylcolumnes;

                    if (_Masterview.showsummary == true)
                    {
                        // The row count is shown under the first non-total column, so it does not
                        // collide with a sum.
                        var anycol = mylcolumnes.Where(x => x.Istotal == false).FirstOrDefault();

                        if (anycol != null)
                        {
                            // Items are appended to whatever TotalSummary already holds; it is not
                            // cleared first.
                            var gridsum = griddata.TotalSummary;
                            gridsum.Add(new GridSummaryItem
                            {
                                SummaryType = DevExpress.Data.SummaryItemType.Count,
                                FieldName = anycol.FieldName,
                                DisplayFormat = "{0}"
                            });
                        }
                        // Each total column gets a sum formatted with its own Mask.
                        List<Column> totalcolumns = mylcolumnes.Where(x => x.Istotal == true).ToList();

                        foreach (var total in totalcolumns)
                        {

                            var gridsum = griddata.TotalSummary;
                            gridsum.Add(new GridSummaryItem
                            {
                                SummaryType = DevExpress.Data.SummaryItemType.Sum,
                                FieldName = total.FieldName,
                                DisplayFormat = total.Mask
                            });
                        }
                    }

                    if (_Masterview.allowSorting == true)
                    {
                        var sorts = _Masterview.masterviewtrie;


                        if (sorts != null)
                        {
                            // Existing sorting is cleared first, so only the stored sorts remain,
                            // applied in ordree order.
                            griddata.ClearSorting();

                            foreach (var sort in sorts.OrderBy(x => x.ordree))
                            {
                                // Only the exact text "Ascending" sorts upward; any other tritype
                                // value sorts descending.
                                GridSortInfo sortInfo = new GridSortInfo(sort.libelle, (sort.tritype == "Ascending") ? ListSortDirection.Ascending : ListSortDirection.Descending);
                                griddata.SortInfo.Add(sortInfo);
                            }
                        }

                    }

                    if (griddata.Columns.Count > 0)
                    {
                        // The first grid column is pinned to the left so it stays visible while
                        // scrolling sideways.
                        griddata.Columns[0].Fixed = DevExpress.Xpf.Grid.FixedStyle.Left;
                    }
                    
                    // Makes the grid reapply the new sorting and summaries.
                    griddata.RefreshData();

                }

            }
            catch (Exception ex)
            {
            }

        }

        /// <summary>
        /// Combines two predicates by invoking each on one shared parameter. AndAlso
        /// short-circuits, so for x = 3 with x &gt; 5 and x &lt; 10, the second test is never
        /// evaluated.
        /// </summary>
        public static Expression<Func<T, bool>> And<T>(
        Expression<Func<T, bool>> expr1,
        Expression<Func<T, bool>> expr2)
        {
            var param = System.Linq.Expressions.Expression.Parameter(typeof(T));
            var body = System.Linq.Expressions.Expression.AndAlso(
                System.Linq.Expressions.Expression.Invoke(expr1, param),
                System.Linq.Expressions.Expression.Invoke(expr2, param));

            return System.Linq.Expressions.Expression.Lambda<Func<T, bool>>(body, param);
        }

        /// <summary>
        /// Same construction as And but with OrElse, so the second predicate runs only when the
        /// first returns false.
        /// </summary>
        public static Expression<Func<T, bool>> Or<T>(
            Expression<Func<T, bool>> expr1,
            Expression<Func<T, bool>> expr2)
        {
            var param = System.Linq.Expressions.Expression.Parameter(typeof(T));
            var body = System.Linq.Expressions.Expression.OrElse(
                System.Linq.Expressions.Expression.Invoke(expr1, param),
                System.Linq.Expressions.Expression.Invoke(expr2, param));

            return System.Linq.Expressions.Expression.Lambda<Func<T, bool>>(body, param);
        }

        [Command]
        public virtual async Task FilterAsync(object obj)
        {
            try
            {
                var query = new Dictionary<string, string>();
                var queryString = "?" + string.Join("&", query.Select(kv => kv.Key + "=" + kv.Value));
            }
            catch (Exception ex)
            {
                // Errors are shown to the user instead of being rethrown to the command.
                DXMessageBox.Show("Erreur filtre: " + ex.Message);
            }
        }

        [Command]
        public virtual void Print(string obj)
        {
            try
            {

                // With grid_detail assigned, only the selected rows are printed, and a selection
                // of zero rows prints an empty list rather than falling back.
                IList datacontrol = grid_detail?.SelectedItems;
                var mylist = datacontrol?.OfType<TEntity>().ToList();


                if (mylist == null)
                {
                    // The full collection is used only when no grid is attached.
                    mylist = Entities.ToList();
                }
                MyMasterObjectSource ln = new MyMasterObjectSource();
                // The rows go into the report's list named, like the endpoint, after the entity's
                // plural (produit gives produits).
                typeof(MyMasterObjectSource).GetProperty(typeof(TEntity).Name.ToLower().Pluralize())?.SetValue(ln, new ObservableCollection<TEntity>(mylist));

                // Only the argument "0" opens the "Liste" report; any other value does nothing.
                if (obj == "0")
                {
                    mycalcul.ShowReport(ln, "Liste");
                }


            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);
            }
        }

        [Command]
        public virtual void ConfigMasterView(string classename)
        {
            // Only the user whose right id is 1 may edit the layout; anyone else returns silently.
            if (mydbinit.CurrentUserdroit.userdroitid != 1)
            {
                return;
            }

            // An already set Classename wins, so the argument is used only when none was stored.
            Classename = Classename ?? classename;
            // The editor id is derived from the class name, so each grid gets its own layout
            // editor tab.
            string _myeditors = "EditMasterView" + Classename;

            detailMasterViewModel viewmodel = detailMasterViewModel.Create(null, Classename, _myeditors);
            // The parent link lets the editor reach back to this view model.
            viewmodel.ParentViewModel = this;

            EditMasterView ordonnance = new EditMasterView(null);
            ordonnance.DataContext = viewmodel;

            TabItem tabItem1 = new TabItem(ordonnance, "MasterView" + Classename, _myeditors, null);
            // The editor opens as a tab in the shared default menu.
            DevAVDbViewModel.DefaultMenu.Showdetail(tabItem1);


        }



        [Command]
        public virtual void MyClose()
        {
            try
            {
                // Every branch drops the database context, so a later mycontext read creates a new
                // one.
                if (Classename2 == "produitmpCollectionView")
                {
                    mycontext = null;
                    Galvalia.ViewModels.DevAVDbViewModel.DefaultMenu.RemoveByid(Classename2);
                }
                else if (Classename == "btCollectionView")
                {
                    mycontext = null;
                    Galvalia.ViewModels.DevAVDbViewModel.DefaultMenu.RemoveByid("bontransfertCollectionView");
                }
                else
                {
                    mycontext = null;
                    GC.SuppressFinalize(this);
                    Galvalia.ViewModels.DevAVDbViewModel.DefaultMenu.RemoveByid(Classename);
                }
                GC.SuppressFinalize(this);
                // In all branches the tab named by Classename is removed at the end, after any
                // branch-specific removal; exceptions from closing are swallowed.
                Galvalia.ViewModels.DevAVDbViewModel.DefaultMenu.RemoveByid(Classename);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Assigned by the view; UpdateOrAddEntity rebinds it and Print reads its selection.
        /// </summary>
        public GridControl grid_detail { get; set; }
        public int Myafficheid { get; set; }
        public int Myreculid { get; set; }
    }
}
