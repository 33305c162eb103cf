/*
 * Loads reel stock rows from the vstockbybobines view into a DevExpress grid, narrowed by a
 * product search and by the site, famille, sousfamille, saison, rayon and supplier selections. The
 * control is its own DataContext, so those selections, the lookup lists and the Listedets result
 * are bound properties that raise PropertyChanged. Afficher is the one load path: it builds the
 * grid columns once from the stored master-view layout through initcolumns and Affectcolumns,
 * turns the selections into id lists, and runs one query on the shared, lazily created
 * departmentContext. It then replaces Listedets. The filter dialog, the display button, the search
 * box and closing the reel editor all call Afficher, and the close button removes the tab and
 * disposes that context.
 */
using DevExpress.Data.Filtering.Helpers;
using DevExpress.Xpf.Charts;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Helpers;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.PivotGrid;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace Galvalia.Views
{
    public partial class stockbobineView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing store for mycontext; it stays null until the first read, and every query in this
        /// view goes through the one instance it ends up holding.
        /// </summary>
        private departmentContext _context;
        public departmentContext mycontext
        {
            get
            {
                // Creates the context on first access and reuses it afterwards, so the lookup
                // lists, the layout queries and Afficher all share one context until btclose_Click
                // disposes it.
                return _context ?? (_context = new departmentContext());

            }
            set
            {
                _context = value;
                // Assigning a new context notifies bindings, but collections already cached from
                // the old context (familles, sites and the others) are kept, not reloaded.
                RaisePropertyChanged("mycontext");
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propertyName)
        {

            // The event is null when nothing has subscribed yet, for example before XAML bindings
            // attach, so the notification is skipped instead of throwing.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        private ObservableCollection<fournisseur> _LookUpfournisseurs = new ObservableCollection<fournisseur>();
        public stockbobineView()
        {

            try
            {
                this.InitializeComponent();


                // Making the control its own DataContext lets the XAML bind directly to Listedets,
                // the lookup collections and the Selected* properties declared below.
                base.DataContext = this;
                // The default period is the current day: datedebut is today at 00:00 and datefin
                // is today at 23:59, so a control opened at 15:40 gets 00:00 to 23:59 of that same
                // day.
                this.datedebut = DateTime.Now.Date;
                this.datefin = DateTime.Now.Date.AddHours(23).AddMinutes(59);
            }
            catch (Exception ex)
            {

            }


        }

        private void MyPrint(object obj)
        {

        }

        private void Rr_Closed(object sender, EventArgs e)
        {

        }

        private void WindowsFormsHost_ChildChanged(object sender, System.Windows.Forms.Integration.ChildChangedEventArgs e)
        {

        }

        private void DXTabControl_SelectionChanged_3(object sender, TabControlSelectionChangedEventArgs e)
        {

        }

        private void TableView_CustomCellAppearance(object sender, CustomCellAppearanceEventArgs e)
        {



            try
            {
                // Uses the conditional-formatting value as the cell's final appearance and marks
                // the event handled, so the grid applies that value instead of working out its
                // own.
                e.Result = e.ConditionalValue;
                e.Handled = true;
            }
            catch (Exception ex)
            {

                // Rethrows unchanged, so a failure here reaches the grid instead of being hidden
                // like most errors in this view.
                throw;
            }



        }

        private void gridControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Detaching ItemsSource when the grid unloads drops its reference to the Listedets
            // rows.
            try
            {
                ((GridControl)sender).ItemsSource = null;
            }
            catch (Exception ex)
            {

            }
        }

        private void btclose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Removes this view's tab from the main menu by the id "stockbobineView", then
                // disposes the shared context; any error in either step is caught and ignored.
                DevAVDbViewModel.DefaultMenu.RemoveByid("stockbobineView");
                mycontext.Dispose();

            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Supplier filter taken from the filter dialog; null means no supplier restriction, and
        /// any other value makes Afficher keep only products whose fournisseurid equals it.
        /// </summary>
        public virtual long? Myfournisseurid { get; set; }

        private fournisseur _SelectedFournisseur;
        public fournisseur SelectedFournisseur
        {
            get
            {
                return _SelectedFournisseur;
            }
            set
            {
                if (_SelectedFournisseur != value)
                {
                    _SelectedFournisseur = value;
                    RaisePropertyChanged("SelectedFournisseur");
                }
            }
        }
        /// <summary>
        /// The Selected* lists are untyped because they come from multi-select editors; Afficher
        /// casts each item to a specific entity type (famille, sousfamille, category4, category,
        /// site), so items of any other type make the cast throw and the load stop with a message
        /// box.
        /// </summary>
        private List<object> selectedsaisons;
        public List<object> Selectedsaisons
        {
            get
            {
                return selectedsaisons;
            }

            set
            {
                // Notifies only when a different list instance is assigned; changing items inside
                // the same list raises nothing.
                if (selectedsaisons != value)
                {
                    selectedsaisons = value;
                    RaisePropertyChanged("Selectedsaisons");
                }
            }
        }

        private List<object> selectedrayon;
        public List<object> Selectedrayons
        {
            get
            {
                return selectedrayon;
            }

            set
            {
                if (selectedrayon != value)
                {
                    selectedrayon = value;
                    RaisePropertyChanged("Selectedrayons");
                }
            }
        }

        private List<object> selectedfamilles;
        public List<object> Selectedfamilles
        {
            get
            {
                return selectedfamilles;
            }

            set
            {
                if (selectedfamilles != value)
                {
                    selectedfamilles = value;
                    RaisePropertyChanged("Selectedfamilles");
                }
            }
        }

        private List<object> selectedsousfamilles;
        public List<object> Selectedsousfamilles
        {
            get
            {
                return selectedsousfamilles;
            }

            set
            {
                if (selectedsousfamilles != value)
                {
                    selectedsousfamilles = value;
                    RaisePropertyChanged("Selectedsousfamilles");
                }
            }
        }
        /// <summary>
        /// datedebut and datefin default to the current day in the constructor; Afficher copies
        /// them into local values.
        /// </summary>
        public virtual DateTime? datedebut { get; set; }

        public virtual DateTime? datefin { get; set; }
        /// <summary>
        /// Builds the grid columns once per grid: when columns already exist nothing runs, so later
        /// reloads keep the current column set.
        /// </summary>
        private void initcolumns()
        {
            try
            {
                if (gridControl.Columns == null || !gridControl.Columns.Any())
                {
                    // Reads the saved layouts for this view's class name; the first one returned
                    // supplies the layout id.
                    List<masterview> masterviews = mydbinit.GetListMasterview("stockbobineView", mycontext);
                    int myid = 0;
                    if (!masterviews.Any())
                    {
                        // When no layout exists, checks whether the view class itself is
                        // registered before seeding anything.
                        var masst = mycontext.masterviewclasses.AsNoTracking().Where(x => x.libelle == ("stockbobineView")).FirstOrDefault();

                        if (masst == null)
                        {
                            try
                            {
                                // Seeding uses a separate short-lived context so the registration
                                // and the default public "Standard" layout are saved without
                                // touching entities held by the shared context; a failed save is
                                // caught and ignored.
                                using (var acontext = new departmentContext())
                                {
                                    acontext.masterviewclasses.Add(new masterviewclasse()
                                    {
                                        libelle = "stockbobineView",
                                        tablename = "vstockbybobine",
                                        titre = "Stock Bobines",
                                        isvisible = true
                                    });
                                    acontext.masterviews.Add(new masterview()
                                    {
                                        classename = "stockbobineView",
                                        libelle = "Standard",
                                        standard = true,
                                        ispublic= true
                                    });



                                    acontext.SaveChanges();

                                }

                            }
                            catch (Exception ex)
                            {

                            }


                            // Re-reads through the shared context so the layout just saved is
                            // picked up; if the class was already registered but had no layout, or
                            // the save failed, myid stays 0 and Affectcolumns receives 0.
                            masterviews = mydbinit.GetListMasterview("stockbobineView", mycontext);
                            if (masterviews != null && masterviews.Any())
                                myid = masterviews.FirstOrDefault().masterviewid;

                        }



                    }
                    else
                    {
                        myid = masterviews.FirstOrDefault().masterviewid;
                    }


                    // Hands the chosen layout id on; Affectcolumns does nothing when no layout is
                    // found for it.
                    Affectcolumns(myid, "stockbobineView");
                }


            }
            catch (Exception ex)
            {

            }
        }
        private ObservableCollection<Column> _Columns;
        public ObservableCollection<Column> Columns
        {
            get
            {
                try
                {
                    return _Columns;
                }
                catch (Exception ex)
                {

                }
                return null;
            }
            set
            {
                _Columns = value;
                RaisePropertyChanged("Columns");
            }
        }


        /// <summary>
        /// Applies a stored layout to the grid: view options first, then one column per visible
        /// detail row in ordree order, then total summaries, sorting, and a pinned first column.
        /// </summary>
        public void Affectcolumns(int viewid, string classename)
        {
            try
            {
                var myview = mydbinit.GetMasterview(classename, viewid, mycontext);
                if (myview != null)
                {

                    // allowfiltermulticolumn switches the search panel between always shown and
                    // never shown.
                    if (myview.allowfiltermulticolumn)
                        gridControl.View.ShowSearchPanelMode = DevExpress.Xpf.Grid.ShowSearchPanelMode.Always;
                    else
                        gridControl.View.ShowSearchPanelMode = DevExpress.Xpf.Grid.ShowSearchPanelMode.Never;
                    // filtermulticolumnposition maps 0 to Center, 1 to Stretch and 2 to Right; any
                    // other value, including negative numbers, gives Left.
                    gridControl.View.SearchPanelHorizontalAlignment = (myview.filtermulticolumnposition == 0) ? System.Windows.HorizontalAlignment.Center
                        : myview.filtermulticolumnposition == 1 ? System.Windows.HorizontalAlignment.Stretch : myview.filtermulticolumnposition == 2 ? System.Windows.HorizontalAlignment.Right : System.Windows.HorizontalAlignment.Left;
                    ((gridControl.View) as DevExpress.Xpf.Grid.TableView).ShowAutoFilterRow = !myview.hidefilterrow;

                    ((gridControl.View) as DevExpress.Xpf.Grid.TableView).ShowTotalSummary = myview.showsummary;
                    (gridControl.View as DevExpress.Xpf.Grid.TableView).AllowResizing = myview.allowresizecolumn;
                    bool showcriteria = myview.showcriteria;

                    // Only detail rows with visible set become columns, and their ordree value
                    // fixes the column order from left to right.
                    var mybc = mycontext.masterviewdets.AsNoTracking().Where(x => x.masterviewid == viewid && x.visible == true).OrderBy(x => x.ordree).ToList();
                    var mycolumns = new ObservableCollection<Column>();
                    List<Column> source = new List<Column>();
                    Columns = new ObservableCollection<Column>();
                    foreach (var obj in mybc)
                    {
                        // A minimum width of zero or less becomes 100; this changes only the
                        // untracked object in memory, nothing is written back.
                        if (obj.minlargeur <= 0)
                        {
                            obj.minlargeur = 100;
                        }
                        // The column type is chosen from the stored CLR type name: Int64 filters
                        // on display text with Equals, Decimal uses a spin editor and filters on
                        // value, Boolean uses a two-state check box, DateTime uses a date editor,
                        // and every other type is text filtered with BeginsWith.
                        if (obj.coltype == "System.Int64")
                        {
                            // MaxWidth is maxlargeur only when it exceeds minlargeur, otherwise
                            // minlargeur; for example minlargeur 0 (raised to 100 above) and
                            // maxlargeur 80 gives MinWidth 100 and MaxWidth 100, so the column
                            // cannot be resized. The star width of 100 on every column makes them
                            // share spare space equally.
                            this.gridControl.Columns.Add(new DevExpress.Xpf.Grid.GridColumn()
                            {
                                FieldName = obj.libelle,
                                Header = obj.caption,
                                AutoFilterCriteria = ClauseType.Equals,
                                ColumnFilterMode = DevExpress.Xpf.Grid.ColumnFilterMode.DisplayText,
                                MinWidth = (obj.minlargeur > 0) ? obj.minlargeur : 100,
                                MaxWidth = (obj.maxlargeur > obj.minlargeur) ? obj.maxlargeur : obj.minlargeur,
                                Width = new GridColumnWidth(100, DevExpress.Xpf.Grid.GridColumnUnitType.Star),
                                ShowCriteriaInAutoFilterRow = true,
                                AllowConditionalFormattingMenu = true,
                                EditSettings = new TextEditSettings { HorizontalContentAlignment = DevExpress.Xpf.Editors.Settings.EditSettingsHorizontalAlignment.Default }
                            });
                        }
                        else if (obj.coltype == "System.Decimal")
                        {
                            // With no displayformat on the row, decimals show three decimals with
                            // spaces as group separators.
                            this.gridControl.Columns.Add(new DevExpress.Xpf.Grid.GridColumn()
                            {
                                FieldName = obj.libelle,
                                Header = obj.caption,
                                AutoFilterCriteria = ClauseType.Equals,
                                ColumnFilterMode = DevExpress.Xpf.Grid.ColumnFilterMode.Value,
                                MinWidth = (obj.minlargeur > 0) ? obj.minlargeur : 100,
                                MaxWidth = (obj.maxlargeur > obj.minlargeur) ? obj.maxlargeur : obj.minlargeur,
                                Width = new GridColumnWidth(100, DevExpress.Xpf.Grid.GridColumnUnitType.Star),
                                ShowCriteriaInAutoFilterRow = true,
                                AllowConditionalFormattingMenu = true,
                                EditSettings = new SpinEditSettings { DisplayFormat = (!String.IsNullOrEmpty(obj.displayformat)) ? obj.displayformat : "{0:### ### ##0.000}" },

                            });

                        }
                        else if (obj.coltype == "System.Boolean")
                        {
                            // NullValue false with IsThreeState false makes a null boolean appear
                            // as an unticked box.
                            this.gridControl.Columns.Add(new DevExpress.Xpf.Grid.GridColumn()
                            {
                                FieldName = obj.libelle,
                                Header = obj.caption,
                                AutoFilterCriteria = ClauseType.Equals,
                                MinWidth = (obj.minlargeur > 0) ? obj.minlargeur : 100,
                                MaxWidth = (obj.maxlargeur > obj.minlargeur) ? obj.maxlargeur : obj.minlargeur,
                                Width = new GridColumnWidth(100, DevExpress.Xpf.Grid.GridColumnUnitType.Star),
                                ShowCriteriaInAutoFilterRow = true,
                                AllowConditionalFormattingMenu = true,
                                EditSettings = new CheckEditSettings() { IsThreeState = false, NullValue = false },

                            });

                        }
                        else if (obj.coltype == "System.DateTime")
                        {
                            // With no displayformat on the row, dates show as day/month/year.
                            this.gridControl.Columns.Add(new DevExpress.Xpf.Grid.GridColumn()
                            {
                                FieldName = obj.libelle,
                                Header = obj.caption,
                                ColumnFilterMode = DevExpress.Xpf.Grid.ColumnFilterMode.DisplayText,
                                MinWidth = (obj.minlargeur > 0) ? obj.minlargeur : 100,
                                MaxWidth = (obj.maxlargeur > obj.minlargeur) ? obj.maxlargeur : obj.minlargeur,
                                Width = new GridColumnWidth(100, DevExpress.Xpf.Grid.GridColumnUnitType.Star),
                                ShowCriteriaInAutoFilterRow = true,
                                AllowConditionalFormattingMenu = true,
                                EditSettings = new DateEditSettings { DisplayFormat = (!String.IsNullOrEmpty(obj.displayformat)) ? obj.displayformat : "dd/MM/yyyy" }
                            });

                        }
                        else
                        {
                            // Text columns also cap the editor itself at the column's maximum
                            // width.
                            this.gridControl.Columns.Add(new DevExpress.Xpf.Grid.GridColumn()
                            {
                                FieldName = obj.libelle,
                                Header = obj.caption,
                                AutoFilterCriteria = ClauseType.BeginsWith,
                                ColumnFilterMode = DevExpress.Xpf.Grid.ColumnFilterMode.DisplayText,
                                MinWidth = (obj.minlargeur > 0) ? obj.minlargeur : 100,
                                MaxWidth = (obj.maxlargeur > obj.minlargeur) ? obj.maxlargeur : obj.minlargeur,
                                Width = new GridColumnWidth(100, DevExpress.Xpf.Grid.GridColumnUnitType.Star),
                                ShowCriteriaInAutoFilterRow = true,
                                AllowConditionalFormattingMenu = true,
                                EditSettings = new TextEditSettings { MaxWidth = (double)((obj.maxlargeur > obj.minlargeur) ? obj.maxlargeur : obj.minlargeur), HorizontalContentAlignment = DevExpress.Xpf.Editors.Settings.EditSettingsHorizontalAlignment.Default },
                            });
                        }
                    }
                    // Refreshes the grid so rows already loaded are shown under the new columns.
                    gridControl.RefreshData();

                    if (myview.showsummary)
                    {

                        // The row count goes on the first visible column that is not a total
                        // column; when every visible column is a total column, no count is added.
                        var rcount = mybc.Where(x => x.istotal == false).FirstOrDefault();
                        if (rcount != null)
                        {
                            this.gridControl.TotalSummary.Add(new GridSummaryItem
                            {
                                SummaryType = DevExpress.Data.SummaryItemType.Count,
                                FieldName = rcount.libelle,
                                DisplayFormat = "{0}"
                            });

                        }
                        // Each istotal column gets a Sum summary, using the column's displayformat
                        // or the three-decimal default.
                        var mybcT = mybc.Where(x => x.istotal == true);
                        foreach (var cll in mybcT)
                        {
                            this.gridControl.TotalSummary.Add(new GridSummaryItem
                            {
                                SummaryType = DevExpress.Data.SummaryItemType.Sum,
                                FieldName = cll.libelle,
                                DisplayFormat = (!String.IsNullOrEmpty(cll.displayformat)) ? cll.displayformat : "{0:### ### ##0.000}"
                            });

                        }
                    }
                    if (myview.allowSorting)
                    {
                        // Sort keys are applied in ordree order after clearing any existing sort;
                        // a tritype of exactly "Ascending" sorts ascending and any other value
                        // sorts descending.
                        var mytri = myview.masterviewtrie;
                        if (mytri != null)
                        {
                            this.gridControl.ClearSorting();

                            foreach (var objt in mytri.OrderBy(x => x.ordree))
                            {
                                GridSortInfo sortInfo = new GridSortInfo(objt.libelle, objt.tritype == "Ascending" ? ListSortDirection.Ascending : ListSortDirection.Descending);

                                this.gridControl.SortInfo.Add(sortInfo);

                            }

                        }
                    }
                    // Pins the leftmost column so it stays visible during horizontal scrolling;
                    // skipped when the layout produced no columns.
                    if (this.gridControl.Columns.Count > 0)
                    {
                        this.gridControl.Columns[0].Fixed = FixedStyle.Left;
                    }



                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Runs one load: obj is a product id (a boxed long) when the caller already resolved the
        /// product, otherwise the search box text is resolved here. Each list selection becomes a
        /// list of ids, and together with the supplier they filter vstockbybobines; the result
        /// replaces Listedets. Errors are shown in a message box and the progress dialog is closed
        /// either way.
        /// </summary>
        private void Afficher(object obj)
        {
            try
            {

                // Clearing Listedets first empties the bound grid, so an error later in the load
                // leaves an empty grid rather than the previous rows.
                Listedets = new ObservableCollection<Model.vstockbybobine>();


                // Each load opens a new progress dialog and keeps it in pb, so the close step at
                // the end can reach it after both the success and the error path.
                pb = new ProgressDialog();
                pb.SetProgressProprity(1, 100, false);
                pb.Show();
                pb.UpdateProgress(10);
                // Columns must exist before rows arrive; on later loads this returns at once
                // because the grid already has columns.
                initcolumns();
                pb.UpdateProgress(10);
                List<int> distfamilleid = new List<int>();
                List<int> distsousfamilleid = new List<int>();
                List<int> distsaisonid = new List<int>();
                List<int> distrayonid = new List<int>();
                List<int> distsiteid = new List<int>();
                bool isfamille = true;
                bool issousfamille = true;
                bool issaison = true;
                bool israyon = true;
                bool issite = true;
                long myproduitid = 0;
                // Only a boxed long counts as a product id; null or any other type falls through
                // to the search text.
                if (obj != null && obj is long)
                {
                    myproduitid = (long)obj;
                }
                else
                {

                    // A text search matches reference, barcode2 or produitcode ignoring case; when
                    // nothing matches, myproduitid stays 0 and every product is kept, so typing an
                    // unknown code shows the full stock.
                    string rftxt = txtsearch.Text.ToLower();
                    if (!String.IsNullOrEmpty(rftxt))
                    {
                        var myitm = mycontext.produits.AsNoTracking().Where(x => x.reference.ToLower() == rftxt || x.barcode2.ToLower() == rftxt || x.produitcode.ToLower() == rftxt).FirstOrDefault();
                        if (myitm != null)
                        {
                            myproduitid = myitm.produitid;
                        }
                    }

                }
                // Only Selectedsites replaces its list before filling it; the other id lists are
                // fresh locals already.
                if (Selectedsites != null)
                {
                    distsiteid = new List<int>();
                    foreach (site newx in Selectedsites)
                    {
                        distsiteid.Add(newx.siteid);
                    }
                }


                if (Selectedfamilles != null)
                {
                    foreach (famille newx in Selectedfamilles)
                    {
                        distfamilleid.Add(newx.familleid);
                    }

                }
                if (Selectedsousfamilles != null)
                {
                    foreach (sousfamille newx in Selectedsousfamilles)
                    {
                        distsousfamilleid.Add(newx.sousfamilleid);
                    }
                }
                if (Selectedsaisons != null)
                {
                    foreach (category4 newx in Selectedsaisons)
                    {
                        distsaisonid.Add(newx.category4id);
                    }
                }
                if (Selectedrayons != null)
                {
                    foreach (category newx in Selectedrayons)
                    {
                        distrayonid.Add(newx.categoryid);
                    }

                }
                // Any non-null supplier id turns on the supplier part of the product subquery.
                bool isfrs = Myfournisseurid != null;

                // A category flag is cleared when no item or every item of that category is
                // selected, because selecting all of them is the same as selecting none.
                if (distfamilleid.Count == 0 || distfamilleid.Count == familles.Count)
                {
                    isfamille = false;
                }
                if (distsousfamilleid.Count == 0 || distsousfamilleid.Count == sousfamilles.Count)
                {
                    issousfamille = false;
                }
                if (distsaisonid.Count == 0 || distsaisonid.Count == saisons.Count)
                {
                    issaison = false;
                }
                if (distrayonid.Count == 0 || distrayonid.Count == rayons.Count)
                {
                    israyon = false;
                }
                // The site comparison reads sites, which loads the full site list on first use.
                if (distsiteid.Count == 0 || distsiteid.Count == sites.Count)
                {
                    issite = false;
                }
                pb.UpdateProgress(30);
                // The dates are copied into local variables before the query is built.
                DateTime? date1 = null, datte2 = null;
                if (datedebut != null)
                {
                    date1 = datedebut.Value;

                }
                if (datefin != null)
                {
                    datte2 = datefin.Value;

                }
                pb.UpdateProgress(20);
                // A product id of 0 means any product. The site list is only consulted when issite
                // is true, so an empty distsiteid never turns into an empty result. The family,
                // sub-family, season, aisle and supplier filters are read from the reel's product.
                List<vstockbybobine> mylisteart = mycontext.vstockbybobines.AsNoTracking().Where(x => true

                && (myproduitid > 0 ? x.produitid == myproduitid : true)
                 &&
                 (issite ? distsiteid.Contains(x.siteid) : true)
                 && (isfamille || issousfamille || issaison || israyon || isfrs ? mycontext.produits.Any(p => p.produitid == x.produitid
                     && (isfamille ? distfamilleid.Contains(p.familleid) : true)
                     && (issousfamille ? distsousfamilleid.Contains(p.sousfamilleid) : true)
                     && (issaison ? p.category4id != null && distsaisonid.Contains((int)p.category4id) : true)
                     && (israyon ? p.categoryid != null && distrayonid.Contains((int)p.categoryid) : true)
                     && (isfrs ? p.fournisseurid == Myfournisseurid : true)) : true)

                ).ToList();
                // Sorting by produitcode happens in memory after the query; OrderBy is stable, so
                // rows with the same code keep the order the database returned.
                List<vstockbybobine> mylist = mylisteart.OrderBy(x => x.produitcode).ToList();

                pb.UpdateProgress(40);

                // Assigning through the setter raises PropertyChanged, which makes the bound grid
                // show the new rows.
                Listedets = new ObservableCollection<Model.vstockbybobine>(mylist);
                pb.UpdateProgress(50);
                pb.UpdateProgress(60);
                pb.UpdateProgress(70);
                pb.UpdateProgress(80);

                pb.UpdateProgress(100);

            }
            catch (Exception ex)
            {

                // Any failure, including an item of the wrong type in a selection list, ends the
                // load here with the exception text shown to the user.
                DXMessageBox.Show(ex.Message);
            }
            // pb is only null before the first load; otherwise this closes the dialog shown by
            // this call.
            if (pb != null)
                pb.Close();


        }

        private void Chartrayon1_CustomDrawSeriesPoint(object sender, CustomDrawSeriesPointEventArgs e)
        {

            try
            {
                // Every series point of this chart is drawn in one fixed RGB colour, whatever its
                // value.
                e.DrawOptions.Color = Color.FromRgb(255, 69, 0);
            }
            catch (Exception ex)
            {

            }

        }

        private void Chartrayon1_CustomDrawCrosshair(object sender, CustomDrawCrosshairEventArgs e)
        {

        }

        /// <summary>
        /// Returns the week number of mydate using the current culture's calendar, with Monday as
        /// the first day and a first week that must hold at least four days of the new year; days
        /// before that week get the previous year's last week number. It returns 0 only if the
        /// calendar call throws.
        /// </summary>
        private int GetWeekNumber(DateTime mydate)
        {
            try
            {
                CultureInfo myCI = CultureInfo.CurrentCulture;
                System.Globalization.Calendar myCal = myCI.Calendar;

                CalendarWeekRule myCWR = CalendarWeekRule.FirstFourDayWeek;
                DayOfWeek myFirstDOW = DayOfWeek.Monday;

                Int32 weekNum = myCal.GetWeekOfYear(mydate, myCWR, myFirstDOW);
                return weekNum;
            }
            catch (Exception ex)
            {

            }
            return 0;
        }
        private ObservableCollection<vstockbybobine> _Listedets;
        public ObservableCollection<vstockbybobine> Listedets
        {
            get
            {
                try
                {
                    // Never returns null in normal use: an empty collection is created on first
                    // read so bindings always have a list.
                    if (_Listedets == null)
                    {
                        _Listedets = new ObservableCollection<vstockbybobine>();

                    }
                    return _Listedets;
                }
                catch (Exception ex)
                {

                }
                return null;
            }
            set { _Listedets = value; RaisePropertyChanged("Listedets"); }
        }
        private ObservableCollection<sousfamille> _sousfamilles;
        public ObservableCollection<sousfamille> sousfamilles
        {
            get
            {
                try
                {
                    // Each lookup list (sousfamilles, familles, saisons, rayons, sites) is loaded
                    // untracked on first read and then cached, so records added later are not seen
                    // until the setter replaces the list. Afficher compares selection counts with
                    // these cached counts.
                    if (_sousfamilles == null)
                    {
                        _sousfamilles = new ObservableCollection<sousfamille>(mycontext.sousfamilles.AsNoTracking());
                    }
                    return _sousfamilles;
                }
                catch (Exception ex)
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
        private ObservableCollection<famille> _familles;
        public ObservableCollection<famille> familles
        {
            get
            {
                try
                {
                    if (_familles == null)
                    {
                        _familles = new ObservableCollection<famille>(mycontext.familles.AsNoTracking());
                    }
                    return _familles;
                }
                catch (Exception ex)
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
        private ObservableCollection<category4> _saisons;
        public ObservableCollection<category4> saisons
        {
            get
            {
                try
                {
                    if (_saisons == null)
                    {
                        _saisons = new ObservableCollection<category4>(mycontext.categories4.AsNoTracking());
                    }
                    return _saisons;
                }
                catch (Exception ex)
                {

                }
                return null;
            }
            set
            {
                _saisons = value;
                RaisePropertyChanged("saisons");
            }
        }
        private ObservableCollection<category> _rayons;
        public ObservableCollection<category> rayons
        {
            get
            {
                try
                {
                    if (_rayons == null)
                    {
                        _rayons = new ObservableCollection<category>(mycontext.categories.AsNoTracking());
                    }
                    return _rayons;
                }
                catch (Exception ex)
                {

                }
                return null;
            }
            set
            {
                _rayons = value;
                RaisePropertyChanged("rayons");
            }
        }
        public ObservableCollection<fournisseur> LookUpfournisseurs
        {
            get
            {
                try
                {
                    // Unlike the other lookups, this getter builds a new collection from
                    // fournisseur.GetfournisseurInfo on every read, querying suppliers again each
                    // time.
                    return new ObservableCollection<fournisseur>(fournisseur.GetfournisseurInfo(mycontext.fournisseurs));

                }
                catch (Exception ex)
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
        private List<object> selectedsites;
        public List<object> Selectedsites
        {
            get
            {
                return selectedsites;
            }

            set
            {

                // Unlike the other Selected* setters, this one raises PropertyChanged even when
                // the same list instance is assigned again.
                selectedsites = value;
                RaisePropertyChanged("Selectedsites");

            }
        }
        private ObservableCollection<site> _sites;
        public ObservableCollection<site> sites
        {
            get
            {
                try
                {
                    if (_sites == null)
                    {
                        _sites = new ObservableCollection<site>(mycontext.sites.AsNoTracking());
                    }
                    return _sites;
                }
                catch (Exception ex)
                {

                }
                return null;
            }
            set { _sites = value; RaisePropertyChanged("sites"); }
        }
        private void btnfiltre_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The filter dialog shares this view as its DataContext and gets the lookup lists
                // plus the current selections as its starting values.
                var rr = new synthesefilter() { DataContext = this };
                rr.lookfournisseur.ItemsSource = LookUpfournisseurs;
                rr.Lookfamille.ItemsSource = familles;
                rr.Looksousfamille.ItemsSource = sousfamilles;
                rr.Lookrayon.ItemsSource = rayons;
                rr.Looksaison.ItemsSource = saisons;
                // Pre-filling EditValue from the current properties makes reopening the dialog
                // show the previous filter.
                rr.lookfournisseur.EditValue = this.Myfournisseurid;
                rr.Lookfamille.EditValue = this.Selectedfamilles;
                rr.Looksousfamille.EditValue = this.Selectedsousfamilles;
                rr.Lookrayon.EditValue = this.Selectedrayons;
                rr.Looksaison.EditValue = this.Selectedsaisons;
                // The data is reloaded only when the dialog returns true; a cancel or a null
                // result leaves the grid unchanged.
                var result = rr.ShowDialog();
                if (result != null && result.Value == true)
                {
                    Afficher(null);
                }

            }
            catch (Exception ex)
            {

            }
        }

        private void SimpleButton_Click(object sender, RoutedEventArgs e)
        {

        }

        private void SimpleButton_Click_1(object sender, RoutedEventArgs e)
        {

        }

        private void btremplir_Click(object sender, RoutedEventArgs e)
        {

        }

        private void bafficher_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Passing null makes Afficher read the search box, so the typed product filter
                // still applies to a reload started here.
                Afficher(null);


            }
            catch (Exception ex)
            {

            }
        }

        private void SplitButton_Click(object sender, RoutedEventArgs e)
        {

        }

        private void bprint_Click(object sender, RoutedEventArgs e)
        {

        }

        private string indicateurlib { get; set; }

        private void btprint2_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btconfig_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The key identifies the layout editor's tab and is passed to
                // detailMasterViewModel.Create together with this view's class name, so the editor
                // works on this view's saved layouts.
                string key = "EditMasterstockbobineView";
                var vmx = detailMasterViewModel.Create(null, "stockbobineView", key);
                // Setting ParentViewModel gives the layout editor a reference back to this view.
                vmx.ParentViewModel = this;
                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new EditMasterView(null) { DataContext = vmx }, "MasterViewstockgeneralct", key, null));

            }
            catch (Exception ex)
            {

            }
        }

        private void btprint3_Click(object sender, RoutedEventArgs e)
        {

        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    // Set Focus to next UIElement in the Tab Order
                    // UIElement => The element that is about to lose keyboard focus.
                    // FocusNavigationDirection.Next => Item after the 'sender' in the Tab Order will receive the focus. That's Next UIElement
                    TraversalRequest req = new TraversalRequest(FocusNavigationDirection.Next);
                    (Keyboard.FocusedElement as UIElement)?.MoveFocus(req);
                    // Marking the key handled stops the Enter press from reaching further handlers
                    // once focus has moved.
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void mygrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

        }

        private void Afficher_Closed(object sender, EventArgs e)
        {
            try
            {
                // Reloads with the current filters whenever a window wired to this handler closes.
                Afficher(null);
            }
            catch (Exception ex)
            {

            }
        }

        private void mygrid_CustomCellAppearance(object sender, PivotCustomCellAppearanceEventArgs e)
        {

        }

        private void mygrid_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void txtsearch_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                // Each edit of the search box repeats the case-insensitive lookup on reference,
                // barcode2 and produitcode; the grid reloads only on an exact match, so partial
                // text or an unknown code leaves the current rows in place.
                string rftxt = txtsearch.Text.ToLower();
                if (!String.IsNullOrEmpty(rftxt))
                {
                    var myitm = mycontext.produits.AsNoTracking().Where(x => x.reference.ToLower() == rftxt || x.barcode2.ToLower() == rftxt || x.produitcode.ToLower() == rftxt).FirstOrDefault();
                    if (myitm != null)
                    {
                        // Passes the resolved id as a long, so Afficher uses it directly instead
                        // of searching again.
                        Afficher(myitm.produitid);
                    }
                }


            }
            catch (Exception ex)
            {

            }
        }

        private void mygrid_CustomFieldListSort(object sender, PivotCustomFieldListSortEventArgs e)
        {

        }

        private void mygrid_CustomValueAppearance(object sender, PivotCustomValueAppearanceEventArgs e)
        {

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private PivotGridField fieldCompanyName;

        private void mygrid_CellDoubleClick(object sender, PivotCellEventArgs e)
        {

        }

        private void mygrid_CustomCellDisplayText(object sender, PivotCellDisplayTextEventArgs e)
        {

        }

        private void gridControl2_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {

        }
        List<object> companies;
        private ProgressDialog pb;

        private void btconfig_Click_1(object sender, RoutedEventArgs e)
        {

        }

        private void gridControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Uses the grid's current item rather than the clicked cell; the cast requires the
                // row to be a vstockbybobine, and a failed cast is caught and ignored.
                var myrow = gridControl.CurrentItem;
                if (myrow != null)
                {
                    var myobj = (Model.vstockbybobine)myrow;
                    if (myobj != null)
                    {
                        var rr = new addeditbobineView(myobj);
                        // Subscribing before the window is shown makes sure closing the editor
                        // reloads the stock with the current filters.
                        rr.Closed += Editbobine_Closed;
                        mydbinit.Showwindow(rr);


                    }
                }


            }
            catch (Exception ex)
            {

            }
        }

        private void Editbobine_Closed(object sender, EventArgs e)
        {
            try
            {
                // Reloading through Afficher with null keeps the search text and list filters that
                // were active before the editor opened.
                Afficher(null);


            }
            catch (Exception ex)
            {

            }
        }

        private void btexport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The export window receives one entry per visible column, with its field name and
                // header text, plus the grid itself as gridcontrolfinal.
                var rr = new exportinfo("stockgeneralct");
                var mydatasource = gridControl;
                var mycolumns = TableView.VisibleColumns;
                List<exportdata> myds = new List<exportdata>();
                foreach (var objt in mycolumns)
                {
                    // Header must be non-null here; a column without a header throws, and the
                    // message box below reports it.
                    myds.Add(new exportdata() { colonne = objt.FieldName, libelle = objt.Header.ToString() });
                }
                rr.gridControl2.ItemsSource = myds;
                var oldsource = TableView.DataContext;
                rr.gridcontrolfinal = mydatasource;
                rr.Show();
            }
            catch (Exception ex)
            {
                // Any failure while preparing the export is shown to the user instead of being
                // ignored like most handlers here.
                DXMessageBox.Show(ex.Message);
            }
        }
    }
}
