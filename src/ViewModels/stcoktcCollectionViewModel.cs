/*
 * A stock consultation screen's view model loads stock rows from the stockstcviews query and
 * filters them by site, supplier, product, season, department, family and sub-family selections.
 * It also configures a DevExpress grid from a saved master view definition and prints the rows the
 * grid currently shows. The constructor sets the default site, view and season. The grid command
 * then binds the grid and applies that view's columns, summaries and sorting. Consulter and the
 * advanced filter dialog both read the same selection lists, so whatever the dialog edits is what
 * the next query uses. Lookup lists are re-queried from one lazily created context each time they
 * are read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using System.Windows;
using DevExpress.Mvvm;
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using System.Data;
using Galvalia.Views;
using System.Windows.Media.Media3D;
using DevExpress.Mvvm.DataAnnotations;

namespace Galvalia.ViewModels
{
    /// <summary>
    /// Acts as the data context for the stock view and for the advanced filter dialog opened by
    /// filtre.
    /// </summary>
    public class stcoktcCollectionViewModel : ViewModelBase
    {
        /// <summary>
        /// Sets the defaults in order: the current site, the selected site, the view id and then
        /// the most recent season. Any exception, for example when no site matches so mysite is
        /// null, ends the constructor silently and leaves the later defaults unset.
        /// </summary>
        public stcoktcCollectionViewModel()
        {
            try
            {
                // The Mysiteid setter runs here and queries the sites table, so the context must
                // be reachable at construction.
                Mysiteid = mydbinit.mysite.siteid;
                RaisePropertyChanged(() => Mysiteid);
                // The sites getter reloads every site with no tracking, so this looks up the
                // current site in a fresh list.
                var mysite = sites.Where(x => x.siteid == Mysiteid).FirstOrDefault();
                Selectedsites = new List<object> { mysite.siteid, };
                RaisePropertyChanged(() => Selectedsites);
                // Prefers the view flagged as default. If none exists it falls back to the
                // standard view, and if neither exists Myviewid stays 0.
                var myview = Lookupviews?.Where(x => x.isdefault == true).FirstOrDefault();
                if (myview != null)
                {
                    Myviewid = myview.masterviewid;
                }
                else
                {
                    var myview2 = Lookupviews?.Where(x => x.standard == true).FirstOrDefault();
                    if (myview2 != null)
                    {
                        Myviewid = myview2.masterviewid;
                        RaisePropertyChanged(() => Myviewid);
                    }
                }
                // The season with the highest ordre counts as the latest. For example, with ordre
                // values 1, 2 and 3 the one at 3 is preselected. The backing field is assigned
                // directly, so the Selectedsaisonss setter's equality check is bypassed.
                var mysaison = saisons.OrderByDescending(x => x.ordre).ToList().FirstOrDefault();
                selectedsaisonss = new List<object> { mysaison.category4id };
                RaisePropertyChanged(() => selectedsaisonss);
            }
            catch (Exception ex)
            {
            }
        }
        private departmentContext _context;
        /// <summary>
        /// Created on first access and then reused by every lookup, query and grid configuration in
        /// this class. Assigning a new context replaces it for all later reads.
        /// </summary>
        protected departmentContext mycontext { get { return _context ?? (_context = new departmentContext()); } set { _context = value; RaisePropertyChanged("mycontext"); } }

        public virtual DateTime? datedebut { get; set; }
        public virtual DateTime? datefin { get; set; }

        private int _Myviewid;
        /// <summary>
        /// Holds the masterviewid whose columns loadgrid2 passes to Affectcolumns. Changing it
        /// after the grid is bound does not rebuild the columns.
        /// </summary>
        public int Myviewid { get { return _Myviewid; } set { _Myviewid = value; RaisePropertyChanged(() => this.Myviewid); } }

        private masterview _Selectedview;
        public masterview Selectedview { get { return _Selectedview; } set { _Selectedview = value; RaisePropertyChanged(() => Selectedview); } }

        private List<masterview> _view;
        /// <summary>
        /// Each read queries the saved views for this screen again. On the first run no views
        /// exist, so the getter also seeds them.
        /// </summary>
        public List<masterview> Lookupviews
        {
            get
            {
                try
                {
                    _view = mydbinit.GetListMasterview("stocktcCollectionView", mycontext);
                    // An empty list with an existing class record is returned as is. Seeding only
                    // happens when the class itself is missing.
                    if (!_view.Any())
                    {
                        var exist = mycontext.masterviewclasses.AsNoTracking().Where(x => x.libelle == "stocktcCollectionView").FirstOrDefault();
                        if (exist == null)
                        {
                            try
                            {
                                // A separate short-lived context saves the class and its public
                                // Standard view, so nothing is left pending in the shared context.
                                // A failed save is ignored and the reload below may still return
                                // an empty list.
                                using (var mycontext = new departmentContext())
                                {
                                    mycontext.masterviewclasses.Add(new masterviewclasse { libelle = "stocktcCollectionView", tablename = "stockstcview", titre = "Stock C/T", isvisible = true });
                                    mycontext.masterviews.Add(new masterview { classename = "stocktcCollectionView", libelle = "Standard", standard = true, ispublic = true });
                                    mycontext.SaveChanges();
                                }
                            }
                            catch (Exception ex)
                            {
                            }
                            // Reads back through the shared context so the newly seeded Standard
                            // view is included.
                            _view = mydbinit.GetListMasterview("stocktcCollectionView", mycontext);
                        }
                    }
                    return _view;
                }
                catch (Exception ex)
                {
                }
                // Reached only when the lookup throws, so callers using ?. get null rather than an
                // exception.
                return null;
            }
            set { _view = value; RaisePropertyChanged(() => this.Lookupviews); }
        }

        /// <summary>
        /// Holds the boxed site ids picked in the UI. Consulter and LookUpproduits cast each item
        /// to int, so the items must be boxed int values.
        /// </summary>
        public List<object> Selectedsites
        {
            get { return selectedsites; }
            set
            {
                // Compares by reference, so assigning a different list with the same ids still
                // raises the notification.
                if (selectedsites != value)
                {
                    selectedsites = value;

                    RaisePropertyChanged(() => Selectedsites);
                }
            }
        }
        public virtual long? Myproduitid { get; set; }

        private int _Mysiteid;
        public int Mysiteid
        {
            get { return _Mysiteid; }
            // Returns early on an unchanged id, so the sites query below runs only when the site
            // really changes.
            set
            {
                if (_Mysiteid == value)
                    return;

                _Mysiteid = value;
                RaisePropertyChanged(() => this.Mysiteid);
                // The assigned collection holds only transfer sites other than the current one.
                sites = new ObservableCollection<site>(mycontext.sites.AsNoTracking().Where(x => x.siteid != Mysiteid && x.istransfert));
                RaisePropertyChanged(() => this.sites);
            }
        }

        public virtual long? Myfournisseurid { get; set; }
        private fournisseur _SelectedFournisseur;
        /// <summary>
        /// Reference comparison skips the notification when the same supplier object is assigned
        /// again.
        /// </summary>
        public fournisseur SelectedFournisseur { get { return _SelectedFournisseur; } set { if (_SelectedFournisseur == value) return; _SelectedFournisseur = value; RaisePropertyChanged(() => SelectedFournisseur); } }

        /// <summary>
        /// Like the other selection lists, an empty or null list means no season filter, and so
        /// does a list whose count equals the full season table.
        /// </summary>
        public List<object> Selectedsaisonss
        {
            get { return selectedsaisonss; }
            set
            {
                if (selectedsaisonss != value)
                {
                    selectedsaisonss = value;

                    RaisePropertyChanged(() => Selectedsaisonss);
                }
            }
        }
        public List<object> Selectedrayons
        {
            get { return selectedrayon; }
            set
            {
                if (selectedrayon != value)
                {
                    selectedrayon = value;

                    RaisePropertyChanged(() => Selectedrayons);
                }
            }
        }
        public List<object> Selectedfamilles
        {
            get { return selectedfamilles; }
            set
            {
                if (selectedfamilles != value)
                {
                    selectedfamilles = value;

                    RaisePropertyChanged(() => Selectedfamilles);
                }
            }
        }
        public List<object> Selectedsousfamilles
        {
            get { return selectedsousfamilles; }
            set
            {
                if (selectedsousfamilles != value)
                {
                    selectedsousfamilles = value;

                    RaisePropertyChanged(() => Selectedsousfamilles);
                }
            }
        }
        private ObservableCollection<Model.site> _Lookupsite;
        private List<object> selectedsites;
        private List<object> selectedsaisonss;
        private List<object> selectedrayon;
        private List<object> selectedfamilles;
        private List<object> selectedsousfamilles;

        /// <summary>
        /// Like the lookups below, this is rebuilt from the context on every read, so edits to the
        /// returned collection are lost on the next read. Failures return null.
        /// </summary>
        public ObservableCollection<Model.site> Lookupsite { get { try { _Lookupsite = new ObservableCollection<site>(mycontext.sites); return _Lookupsite; } catch (Exception ex) { } return null; } set { _Lookupsite = value; RaisePropertyChanged("Lookupsite"); } }
        private ObservableCollection<Model.site> _sites;
        /// <summary>
        /// Each read builds a new untracked list of all sites. Consulter compares its site count
        /// with the selection to decide whether to filter by site.
        /// </summary>
        public ObservableCollection<Model.site> sites { get { try { _sites = new ObservableCollection<site>(mycontext.sites.AsNoTracking()); return _sites; } catch (Exception ex) { } return null; } set { _sites = value; RaisePropertyChanged("sites"); } }


        public decimal Myqteremplir { get; set; }
        private ObservableCollection<Model.sousfamille> _sousfamilles;
        public ObservableCollection<Model.sousfamille> sousfamilles { get { try { _sousfamilles = new ObservableCollection<sousfamille>(mycontext.sousfamilles); return _sousfamilles; } catch (Exception ex) { } return null; } set { _sousfamilles = value; RaisePropertyChanged("sousfamilles"); } }
        private ObservableCollection<Model.famille> _familles;
        public ObservableCollection<Model.famille> familles { get { try { _familles = new ObservableCollection<famille>(mycontext.familles); return _familles; } catch (Exception ex) { } return null; } set { _familles = value; RaisePropertyChanged("familles"); } }
        private ObservableCollection<Model.category4> _saisons;
        public ObservableCollection<Model.category4> saisons { get { try { _saisons = new ObservableCollection<category4>(mycontext.categories4); return _saisons; } catch (Exception ex) { } return null; } set { _saisons = value; RaisePropertyChanged("saisons"); } }
        private ObservableCollection<Model.category> _rayons;
        public ObservableCollection<Model.category> rayons { get { try { _rayons = new ObservableCollection<category>(mycontext.categories); return _rayons; } catch (Exception ex) { } return null; } set { _rayons = value; RaisePropertyChanged("rayons"); } }

        private ObservableCollection<Model.fournisseur> _LookUpfournisseurs = new ObservableCollection<fournisseur>();
        /// <summary>
        /// Passes the suppliers through fournisseur.GetfournisseurInfo on every read. The backing
        /// field set by the setter is not what the getter returns.
        /// </summary>
        public ObservableCollection<Model.fournisseur> LookUpfournisseurs { get { try { return new ObservableCollection<fournisseur>(fournisseur.GetfournisseurInfo(mycontext.fournisseurs)); } catch (Exception ex) { } return null; } set { _LookUpfournisseurs = value; RaisePropertyChanged("LookUpfournisseurs"); } }

        private ObservableCollection<Model.produit> _LookUpproduits = new ObservableCollection<produit>();
        /// <summary>
        /// Builds the product choices for the filter dialog from the current selections, using the
        /// same "none or all means no filter" rule as Consulter. The query is sent to
        /// produit.GetProduitInfo2 and rebuilt on every read.
        /// </summary>
        public ObservableCollection<Model.produit> LookUpproduits
        {
            get
            {
                try
                {
                    var distfamilleid = new List<int>();
                    var distsousfamilleid = new List<int>();
                    var distsaisons = new List<int>();
                    var distrayons = new List<int>();
                    var isfamille = true;
                    // Each selected item is unboxed to int here. A selection holding any other
                    // type throws, and the getter then returns null.
                    if (Selectedfamilles != null)
                    {
                        foreach (var i in Selectedfamilles)
                        {
                            distfamilleid.Add((int)i);
                        }
                    }
                    var issousfamille = true;
                    if (Selectedsousfamilles != null)
                    {
                        foreach (var i in Selectedsousfamilles)
                        {
                            distsousfamilleid.Add((int)i);
                        }
                    }

                    var issaison = false;
                    if (Selectedsaisonss != null)
                    {
                        foreach (var i in Selectedsaisonss)
                        {
                            distsaisons.Add((int)i);
                        }
                    }

                    var israyon = true;
                    if (Selectedrayons != null)
                    {
                        foreach (var i in Selectedrayons)
                        {
                            distrayons.Add((int)i);
                        }
                    }
                    var distsites = new List<int>();

                    if (Selectedsites != null)
                    {
                        foreach (var i in Selectedsites)
                        {
                            distsites.Add((int)i);
                        }
                    }


                    var isfournisseur = false;
                    // A supplier filter applies only to positive ids. Null or 0 matches every
                    // supplier here.
                    if (Myfournisseurid > 0)
                    {
                        isfournisseur = true;
                    }
                    // Selecting every family is treated like selecting none. For example, with 12
                    // families and all 12 selected, isfamille becomes false and no Contains test
                    // is added to the query.
                    if (distfamilleid.Count == 0 || distfamilleid.Count == familles.Count)
                    {
                        isfamille = false;
                    }
                    if (distsousfamilleid.Count == 0 || distsousfamilleid.Count == sousfamilles.Count)
                    {
                        issousfamille = false;
                    }
                    if (distsaisons.Count == 0 || distsaisons.Count == saisons.Count)
                    {
                        issaison = false;
                    }
                    if (distrayons.Count == 0 || distrayons.Count == rayons.Count)
                    {
                        israyon = false;
                    }

                    // Each flag picks either a real test or true, so disabled filters drop out of
                    // the predicate while the query keeps one shape.
                    return new ObservableCollection<produit>(produit.GetProduitInfo2(mycontext.produits.Where(x => true
                     && (isfournisseur ? x.fournisseurid == Myfournisseurid : true)
                     && (issaison ? x.category4id != null && distsaisons.Contains((int)x.category4id) : true)
                     && (israyon ? x.categoryid != null && distrayons.Contains((int)x.categoryid) : true)
                     && (isfamille ? distfamilleid.Contains(x.familleid) : true)
                     && (issousfamille ? distsousfamilleid.Contains(x.sousfamilleid) : true)
                        )));
                }
                catch (Exception ex)
                {
                }
                return null;
            }
            set { _LookUpproduits = value; RaisePropertyChanged("LookUpproduits"); }
        }
        /// <summary>
        /// The field is set at declaration and is not read anywhere in this class.
        /// </summary>
        private bool refrechcolumns = true;

        /// <summary>
        /// Set once by loadgrid2. Print reads its visible rows, so printing before the grid is
        /// bound throws inside the swallowed catch and nothing prints.
        /// </summary>
        private GridControl mygrid;
        [Command]
        public void filtre()
        {
            try
            {
                var myview = new stockfilteravancee();
                myview.DataContext = this;
                var res = myview.ShowDialog();
                if (res == true)
                {

                    this.Consulter(null);
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Static, so it would be shared by every instance of this view model. It is not used in
        /// this class.
        /// </summary>
        private static ProgressDialog pb = null;
        [Command]
        public void Print(object obj)
        {
            try
            {
                string titre = "";
                MyMasterObjectSource myobjects = new MyMasterObjectSource();

                // Any row that is not a stockstcview becomes null in the printed list.
                var mystrings = (mygrid.VisibleItems as ObservableCollection<object>).Select(x => x as stockstcview).ToList();
                ObservableCollection<stockstcview> myitems = new ObservableCollection<stockstcview>(mystrings.ToList());
                var item = obj as String;
                // Codes "0" to "4" pick the report title. Any other code or a null argument leaves
                // the title empty, and the raw code is still passed on to
                // mycalcul.PrintMystocktcliste.
                switch (item)
                {
                    case "0":
                        {
                            titre = "Stock ";
                            break;
                        }
                    case "1":
                        {
                            titre = "Stock Non Valorisé ";
                            break;
                        }
                    case "2":
                        {
                            titre = "Stock Préparatoire ";
                            break;
                        }
                    case "3":
                        {
                            titre = "Stock Tableau ";
                            break;
                        }
                    case "4":
                        {
                            titre = "Stock Regroupé Non Valorisé ";
                            break;
                        }
                }
                mycalcul.PrintMystocktcliste(myitems, titre, obj.ToString());
            }
            catch (Exception)
            {
            }
        }

        public virtual DateTime? Mydatelivraison { get; set; }
        [Command]
        public void MyClose(object obj)
        {
            try
            {
                // Closes this screen's tab by the same id that ConfigMasterView and Lookupviews
                // use for the view class.
                DevAVDbViewModel.DefaultMenu.RemoveByid("stocktcCollectionView");
            }
            catch (Exception)
            {
            }
        }
        public virtual List<Column> Columns { get; set; }
        /// <summary>
        /// Applies a saved view to the grid: search panel, filter row, summaries, columns, sort
        /// order and the pinned first column. If the view is not found the grid is left unchanged,
        /// and any error is ignored.
        /// </summary>
        public void Affectcolumns(GridControl griddata, int viewid, string classename)
        {
            try
            {
                var myview = mydbinit.GetMasterview(classename, viewid, mycontext);
                if (myview != null)
                {
                    griddata.View.ShowSearchPanelMode = myview.allowfiltermulticolumn ? ShowSearchPanelMode.Always : ShowSearchPanelMode.Never;
                    // The position codes map as follows: 0 is Center, 1 is Stretch, 2 is Right,
                    // and any other value is Left.
                    griddata.View.SearchPanelHorizontalAlignment = myview.filtermulticolumnposition == 0 ? HorizontalAlignment.Center : myview.filtermulticolumnposition == 1 ? HorizontalAlignment.Stretch : myview.filtermulticolumnposition == 2 ? HorizontalAlignment.Right : HorizontalAlignment.Left;
                    (griddata.View as TableView).ShowAutoFilterRow = !myview.hidefilterrow;
                    (griddata.View as TableView).ShowTotalSummary = myview.showsummary;
                    var showcriteriteria = myview.showcriteria;
                    // Only visible column definitions are loaded, ordered by ordree, so the
                    // display order follows the saved order.
                    List<Model.masterviewdet> mycolumns = mycontext.masterviewdets.AsNoTracking().Where(x => x.masterviewid == viewid && x.visible == true).OrderBy(x => x.ordree).ToList();
                    var col = new List<Column>();

                    foreach (var i in mycolumns)
                    {
                        // The column type is matched by the .NET type name stored as text. Any
                        // unmatched name, including the string type, becomes a String column.
                        if (i.coltype == "System.Int64")
                        {
                            col.Add(new Column(i.libelle, i.caption, FieldTypes.Int, i.displayformat, i.largeur, i.minlargeur, i.maxlargeur, i.istotal, showcriteriteria));
                        }
                        else if (i.coltype == "System.Decimal")
                        {
                            // Decimal columns with no stored format get a three-decimal grouped
                            // mask.
                            col.Add(new Column(i.libelle, i.caption, FieldTypes.Decimal, !String.IsNullOrEmpty(i.displayformat) ? i.displayformat : "{0:### ### ##0.000}", i.largeur, i.minlargeur, i.maxlargeur, i.istotal, showcriteriteria));
                        }
                        else if (i.coltype == "System.Boolean")
                        {
                            // Boolean columns are never totaled and never show filter criteria,
                            // whatever the view says.
                            col.Add(new Column(i.libelle, i.caption, FieldTypes.Bool, i.displayformat, i.largeur, i.minlargeur, i.maxlargeur, false, false));
                        }
                        else if (i.coltype == "System.DateTime")
                        {
                            // Date columns default to day/month/year. They can show criteria but
                            // are never totaled.
                            col.Add(new Column(i.libelle, i.caption, FieldTypes.Date, !String.IsNullOrEmpty(i.displayformat) ? i.displayformat : "dd/MM/yyyy", i.largeur, i.minlargeur, i.maxlargeur, false, showcriteriteria));
                        }
                        else
                        {
                            col.Add(new Column(i.libelle, i.caption, FieldTypes.String, i.displayformat, i.largeur, i.minlargeur, i.maxlargeur, i.istotal, showcriteriteria));
                        }
                    }
                    // Columns is bound by the view. The summary items below refer to these field
                    // names.
                    this.Columns = col;
                    if (myview.showsummary)
                    {
                        // The row count is placed on the first column that is not totaled. If
                        // every column is totaled, no count summary is added.
                        var mincol = col.Where(x => !x.Istotal).FirstOrDefault();
                        if (mincol != null)
                        {
                            GridSummaryItem summaryItem1 = new GridSummaryItem
                            {
                                SummaryType = DevExpress.Data.SummaryItemType.Count,
                                FieldName = mincol.FieldName,
                                DisplayFormat = "{0}"
                            };
                            griddata.TotalSummary.Add(summaryItem1);
                        }
                        // Each totaled column gets a sum that uses its own display mask.
                        foreach (var i in col.Where(x => x.Istotal))
                        {
                            GridSummaryItem summaryItem1 = new GridSummaryItem
                            {
                                SummaryType = DevExpress.Data.SummaryItemType.Sum,
                                FieldName = i.FieldName,
                                DisplayFormat = i.Mask
                            };
                            griddata.TotalSummary.Add(summaryItem1);
                        }
                    }
                    if (myview.allowSorting)
                    {
                        var mygridsort = myview.masterviewtrie;
                        if (mygridsort != null)
                        {
                            // Existing sorting is cleared first so the saved order, applied by
                            // ordree, fully replaces it. Entries not marked "Ascending" sort
                            // descending.
                            griddata.ClearSorting();
                            foreach (var i in mygridsort.OrderBy(x => x.ordree))
                            {
                                GridSortInfo sortInfo = new GridSortInfo(i.libelle, i.tritype == "Ascending" ? System.ComponentModel.ListSortDirection.Ascending : System.ComponentModel.ListSortDirection.Descending);
                                griddata.SortInfo.Add(sortInfo);
                            }
                        }
                    }
                    if (griddata.Columns.Count > 0)
                    {
                        // Pins the first grid column to the left so it stays visible while the
                        // user scrolls horizontally.
                        griddata.Columns[0].Fixed = DevExpress.Xpf.Grid.FixedStyle.Left;
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }


        public int SelectedMode0Index { get; set; }
        public int SelectedModeIndex { get; set; }

        [Command]
        public void ConfigMasterView(string classename)
        {
            try
            {
                string myview = "EditMasterstocktcCollectionView";
                var vm = detailMasterViewModel.Create(null, "stocktcCollectionView", myview);
                vm.ParentViewModel = this;
                var MyTab = new TabItem(new EditMasterView(null) { DataContext = vm }, "MasterViewstocktc", myview, null);
                DevAVDbViewModel.DefaultMenu.Showdetail(MyTab);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show("Ereur", ex.Message, System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        [Command]
        public void loadgrid2(object obj)
        {
            try
            {
                if (obj != null && mygrid == null)
                {
                    mygrid = (GridControl)obj;
                    Affectcolumns(mygrid, Myviewid, "stocktcCollectionView");
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        [Command]
        public void Consulter(object args)
        {
            try
            {
                // Since the constructor preselects a site, this exit is normally reached only
                // after the user clears the site selection.
                if (Mysiteid == 0 || Selectedsites == null || !Selectedsites.Any())
                {
                    return;
                }
                var distsiteid = new List<int>();
                var distfamilleid = new List<int>();
                var distsousfamilleid = new List<int>();
                var distsaisons = new List<int>();
                var distrayons = new List<int>();
                var issite = true;
                var isfamille = true;
                if (Selectedfamilles != null)
                {
                    foreach (var i in Selectedfamilles)
                    {
                        distfamilleid.Add((int)i);
                    }
                }
                var issousfamille = true;
                if (Selectedsousfamilles != null)
                {
                    foreach (var i in Selectedsousfamilles)
                    {
                        distsousfamilleid.Add((int)i);
                    }
                }
                var issaison = true;
                if (Selectedsaisonss != null)
                {
                    foreach (var i in Selectedsaisonss)
                    {
                        distsaisons.Add((int)i);
                    }
                }

                var israyon = true;
                if (Selectedrayons != null)
                {
                    foreach (var i in Selectedrayons)
                    {
                        distrayons.Add((int)i);
                    }
                }
                if (Selectedsites != null)
                {
                    foreach (var i in Selectedsites)
                    {
                        distsiteid.Add((int)i);
                    }
                }


                var isfournisseur = false;
                // Unlike the product lookup, any non-null supplier id filters here, including 0.
                if (Myfournisseurid != null)
                {
                    isfournisseur = true;
                }
                var isproduit = false;
                // A product filter applies only to a positive id.
                if (Myproduitid > 0)
                {
                    isproduit = true;
                }
                if (distfamilleid.Count == 0 || distfamilleid.Count == familles.Count)
                {
                    isfamille = false;
                }
                if (distsousfamilleid.Count == 0 || distsousfamilleid.Count == sousfamilles.Count)
                {
                    issousfamille = false;
                }
                if (distsaisons.Count == 0 || distsaisons.Count == saisons.Count)
                {
                    issaison = false;
                }
                if (distrayons.Count == 0 || distrayons.Count == rayons.Count)
                {
                    israyon = false;
                }
                // Selecting every site drops the site filter, using the count of all sites from
                // the sites getter. For example, with 4 sites and all 4 selected, rows from every
                // site are returned.
                if (distsiteid.Count == 0 || distsiteid.Count == sites.Count)
                {
                    issite = false;
                }

                // Runs one untracked query with only the active filters. Rows are sorted by
                // product code and then by ordree, so each product's rows stay together.
                var requete = mycontext.stockstcviews.AsNoTracking()
                    .   Where(x => true
                    && (isproduit ? x.produitid == Myproduitid : true)
                    && (issite ? distsiteid.Contains(x.siteid) : true)
                    && (isfournisseur ? x.fournisseurid == Myfournisseurid : true)
                    && (issaison ? x.category4id != null && distsaisons.Contains((int)x.category4id) : true)
                    && (israyon ? x.categoryid != null && distrayons.Contains((int)x.categoryid) : true)
                    && (isfamille ? distfamilleid.Contains(x.familleid) : true)
                    && (issousfamille ? distsousfamilleid.Contains(x.sousfamilleid) : true)
                       )
                       .OrderBy(x => x.produitcode)
                       .ThenBy(x => x.ordree);

                // Writes the backing field and raises the notification by name, so the grid sees a
                // new collection.
                _detjournalproduits = new ObservableCollection<stockstcview>(requete);
                RaisePropertyChanged("detjournalproduits");
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        private ObservableCollection<Model.stockstcview> _detjournalproduits;
        public ObservableCollection<Model.stockstcview> detjournalproduits { get { try { return _detjournalproduits; } catch (Exception ex) { } return null; } set { _detjournalproduits = value; RaisePropertyChanged("detjournalproduits"); } }

        public ObservableCollection<ParentTestData> Data { get; set; }

        public ObservableCollection<ParentTestData> Databr { get; set; }

        private ObservableCollection<TestData> _SelectedItems;
        public ObservableCollection<TestData> SelectedItems
        {
            get { return _SelectedItems; }
            set
            {
                _SelectedItems = value;
                RaisePropertyChanged("SelectedItems");
            }
        }
        private ObservableCollection<TestData> _SelectedbrItems;
        public ObservableCollection<TestData> SelectedbrItems
        {
            get { return _SelectedbrItems; }
            set
            {
                _SelectedbrItems = value;
                RaisePropertyChanged("SelectedbrItems");
            }
        }
        private bool selectAllItems;
        private bool selectbrAllItems;

        /// <summary>
        /// Sets the flag and then marks every item in Data. Data must be assigned before this is
        /// set, or the loop throws.
        /// </summary>
        public bool SelectAllItems
        {
            get { return selectAllItems; }
            set
            {
                selectAllItems = value;
                RaisePropertyChanged("SelectAllItems");
                foreach (var i in Data)
                {
                    i.IsSelected = value;
                }
            }
        }

        /// <summary>
        /// Same as SelectAllItems but applied to Databr. It needs Databr to be non-null.
        /// </summary>
        public bool SelectbrAllItems
        {
            get { return selectbrAllItems; }
            set
            {
                selectbrAllItems = value;
                RaisePropertyChanged("SelectbrAllItems");
                foreach (var i in Databr)
                {
                    i.IsSelected = value;
                }
            }
        }

        private ObservableCollection<ParentTestData> _SelectedfactItems;
        public ObservableCollection<ParentTestData> SelectedfactItems
        {
            get { return _SelectedfactItems; }
            set
            {
                _SelectedfactItems = value;
                RaisePropertyChanged("SelectedfactItems");
            }
        }
        private List<string> exeltype = new List<string>();
    }
}
