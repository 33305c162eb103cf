/*
 * Shows journalcaisse records in a DevExpress grid and their linked creglementsview rows in a
 * pivot grid, all read through one lazily created departmentContext that is disposed when the tab
 * is closed. The constructor binds the control to itself and sets a default date range. The
 * display button calls Afficher, which builds the grid columns once from the stored masterview
 * configuration (creating a default configuration if none exists) and then queries the records by
 * state, dates and sites. The print, statement and export buttons then work on the loaded grid
 * rows, the current row or the pivot grid.
 */
using DevExpress.Data;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Microsoft.EntityFrameworkCore;
using MWindow = MahApps.Metro.Controls.MetroWindow;
using FastReport;
using Galvalia.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Input;
namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour journalcaisseCollectionView.xaml
    /// </summary>
    public partial class journalcaisseCollectionView : UserControl, INotifyPropertyChanged
    {
        departmentContext _context = null;
        ProgressDialog pb;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Created on first read, so every query in this control shares one context until
        /// btclose_Click disposes it.
        /// </summary>
        public departmentContext mycontext
        {
            get
            {
                return _context ??= new departmentContext();
            }
            set
            {
                _context = value;
                this.RaisePropertyChanged(nameof(mycontext));
            }
        }
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #region Constructor
        public journalcaisseCollectionView()
        {
            try
            {
                InitializeComponent();
                // Binding the control to itself lets the XAML bind directly to datedebut, datefin,
                // sites and Selectedsites.
                this.DataContext = this;
                this.datedebut = DateTime.Now.Date.AddDays(-5);
                // datedebut and datefin are plain auto-properties that raise no notification, so
                // the change is raised by hand after each assignment.
                RaisePropertyChanged(nameof(datedebut));
                // Today at 23:59 as the upper bound, so records dated any time up to the last
                // minute of today pass the "<= datefin" tests in Afficher.
                this.datefin = DateTime.Now.Date.AddHours(23).AddMinutes(59);
                RaisePropertyChanged(nameof(datefin));
            }
            catch (Exception ex)
            {
            }
        }
        #endregion

        #region print entete

        private void MyPrint(object obj)
        {

        }
        private void Rr_Closed(object sender, EventArgs e)
        {
        }
        #endregion
        #region Private Methods

        private void WindowsFormsHost_ChildChanged(object sender, ChildChangedEventArgs e)
        {

        }

        #endregion

        private void DXTabControl_SelectionChanged_3(object sender, DevExpress.Xpf.Core.TabControlSelectionChangedEventArgs e)
        {
        }

        private void TableView_CustomCellAppearance(object sender, DevExpress.Xpf.Grid.CustomCellAppearanceEventArgs e)
        {
            try
            {
                // The cell takes the value produced by the grid's conditional formatting rules,
                // and the event is marked handled so the grid keeps that appearance.
                e.Result = e.ConditionalValue; e.Handled = true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void gridControl_Unloaded(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// Removes this view's tab from the main menu by its identifier, then disposes the shared
        /// context.
        /// </summary>
        private void btclose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ViewModels.DevAVDbViewModel.DefaultMenu.RemoveByid("journalcaisseCollectionView");
                mycontext.Dispose();
            }
            catch (Exception ex)
            {

            }
        }

        public virtual DateTime? datedebut { get; set; }

        public virtual DateTime? datefin { get; set; }

        /// <summary>
        /// Builds the grid columns only when the grid has none yet, so repeated calls from Afficher
        /// keep the columns and sorts that are already in place.
        /// </summary>
        void initcolumns()
        {
            try
            {
                if (gridControl.Columns == null || !gridControl.Columns.Any())
                {
                    // Looks up the saved masterview layouts for this view class; the first one
                    // found gives the view id that Affectcolumns uses.
                    var mylistmasterviews = mydbinit.GetListMasterview("journalcaisseCollectionView", mycontext);
                    int vmasterviewid = 0;
                    if (!mylistmasterviews.Any())
                    {
                        // The default class and its "Standard" view are created only when no
                        // masterviewclasse with this label exists. If the class exists but has no
                        // views, vmasterviewid stays 0 and Affectcolumns is called with that id.
                        bool testdefault = mycontext.masterviewclasses.Where(x => x.libelle == "journalcaisseCollectionView").AsNoTracking().FirstOrDefault() != null;
                        if (!testdefault)
                        {
                            try
                            {
                                // The defaults are saved through a separate short-lived context,
                                // then read back through the shared context on the next lookup.
                                using (var mycontext = new departmentContext())
                                {
                                    mycontext.masterviewclasses.Add(new masterviewclasse() { libelle = "journalcaisseCollectionView", tablename = "journalcaisseview", titre = "Journal Caisse", isvisible = true });
                                    mycontext.masterviews.Add(new masterview() { classename = "journalcaisseCollectionView", libelle = "Standard", standard = true, ispublic = true });
                                    mycontext.SaveChanges();
                                }
                            }
                            catch (Exception ex)
                            {

                            }
                            mylistmasterviews = mydbinit.GetListMasterview("journalcaisseCollectionView", mycontext);
                            if (mylistmasterviews != null && mylistmasterviews.Any())
                            {
                                vmasterviewid = mylistmasterviews.FirstOrDefault().masterviewid;
                            }
                        }
                    }
                    else
                    {
                        vmasterviewid = mylistmasterviews.FirstOrDefault().masterviewid;
                    }
                    Affectcolumns(vmasterviewid, "journalcaisseCollectionView");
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
                RaisePropertyChanged(nameof(Columns));
            }
        }


        /// <summary>
        /// Applies one masterview layout to the grid: search panel, filter row, summary and resize
        /// options, then one column per visible detail row in "ordree" order, then summaries and
        /// sorts. When GetMasterview returns null, the grid is left unchanged.
        /// </summary>
        public void Affectcolumns(int viewid, string classename)
        {
            try
            {
                var mastervue = mydbinit.GetMasterview(classename, viewid, mycontext);
                if (mastervue != null)
                {
                    gridControl.View.ShowSearchPanelMode = mastervue.allowfiltermulticolumn ? ShowSearchPanelMode.Never : ShowSearchPanelMode.HotKey;
                    // filtermulticolumnposition 0 maps to Center, 1 to Stretch and 2 to Right; any
                    // other value maps to Left.
                    gridControl.View.SearchPanelHorizontalAlignment =
                        mastervue.filtermulticolumnposition == 0 ? System.Windows.HorizontalAlignment.Center :
                        mastervue.filtermulticolumnposition == 1 ? System.Windows.HorizontalAlignment.Stretch :
                        mastervue.filtermulticolumnposition == 2 ? System.Windows.HorizontalAlignment.Right :
                        System.Windows.HorizontalAlignment.Left;
                    (gridControl.View as TableView).ShowAutoFilterRow = !mastervue.hidefilterrow;
                    (gridControl.View as TableView).ShowTotalSummary = mastervue.showsummary;
                    (gridControl.View as TableView).AllowResizing = mastervue.allowresizecolumn;

                    // Only visible detail rows are loaded, untracked, so changes made to them
                    // below (such as the minimum width) are never written back to the database.
                    var columns = mycontext.masterviewdets.Where(x => x.masterviewid == viewid && x.visible == true).OrderBy(x => x.ordree).AsNoTracking().ToList();

                    Columns = new ObservableCollection<Column>();
                    foreach (var col in columns)
                    {
                        // A non-positive minimum width becomes 100. MaxWidth below is then the
                        // larger of the two widths: with minlargeur 0 and maxlargeur 80, the
                        // column gets min 100 and max 100, which fixes its width.
                        if (col.minlargeur <= 0) col.minlargeur = 100;
                        // The column is chosen by the stored .NET type name. Int64 gets an
                        // equality filter on its display text, Decimal a spin editor, Boolean a
                        // two-state check box, DateTime a date editor, and any other type a text
                        // column with a "begins with" filter.
                        if (col.coltype == "System.Int64")
                        {
                            gridControl.Columns.Add(new GridColumn()
                            {
                                FieldName = col.libelle,
                                Header = col.caption,
                                AutoFilterCriteria = DevExpress.Data.Filtering.Helpers.ClauseType.Equals,
                                ColumnFilterMode = DevExpress.Xpf.Grid.ColumnFilterMode.DisplayText,
                                MinWidth = col.minlargeur > 0 ? col.minlargeur : 100,
                                MaxWidth = col.maxlargeur > col.minlargeur ? col.maxlargeur : col.minlargeur,
                                Width = new DevExpress.Xpf.Grid.GridColumnWidth(100, DevExpress.Xpf.Grid.GridColumnUnitType.Auto),
                                ShowCriteriaInAutoFilterRow = true,
                                AllowConditionalFormattingMenu = true,
                                EditSettings =
                                    new DevExpress.Xpf.Editors.Settings.TextEditSettings()
                                    {
                                        HorizontalContentAlignment = DevExpress.Xpf.Editors.Settings.EditSettingsHorizontalAlignment.Left,
                                    }

                            });

                        }
                        else if (col.coltype == "System.Decimal")
                        {
                            gridControl.Columns.Add(new GridColumn()
                            {
                                FieldName = col.libelle,
                                Header = col.caption,
                                AutoFilterCriteria = DevExpress.Data.Filtering.Helpers.ClauseType.Equals,
                                ColumnFilterMode = DevExpress.Xpf.Grid.ColumnFilterMode.Value,
                                MinWidth = col.minlargeur > 0 ? col.minlargeur : 100,
                                MaxWidth = col.maxlargeur > col.minlargeur ? col.maxlargeur : col.minlargeur,
                                Width = new DevExpress.Xpf.Grid.GridColumnWidth(100, DevExpress.Xpf.Grid.GridColumnUnitType.Auto),
                                ShowCriteriaInAutoFilterRow = true,
                                AllowConditionalFormattingMenu = true,
                                EditSettings = new DevExpress.Xpf.Editors.Settings.SpinEditSettings
                                {
                                    DisplayFormat = !string.IsNullOrEmpty(col.displayformat) ? col.displayformat : "{0:### ### ##0.000}",
                                },

                            });
                        }
                        else if (col.coltype == "System.Boolean")
                        {
                            gridControl.Columns.Add(new GridColumn()
                            {
                                FieldName = col.libelle,
                                Header = col.caption,
                                AutoFilterCriteria = DevExpress.Data.Filtering.Helpers.ClauseType.Equals,
                                MinWidth = col.minlargeur > 0 ? col.minlargeur : 100,
                                MaxWidth = col.maxlargeur > col.minlargeur ? col.maxlargeur : col.minlargeur,
                                Width = new DevExpress.Xpf.Grid.GridColumnWidth(100, DevExpress.Xpf.Grid.GridColumnUnitType.Auto),
                                ShowCriteriaInAutoFilterRow = true,
                                AllowConditionalFormattingMenu = true,
                                EditSettings = new DevExpress.Xpf.Editors.Settings.CheckEditSettings { IsThreeState = false, NullValue = false }
                            });
                        }
                        else if (col.coltype == "System.DateTime")
                        {

                            gridControl.Columns.Add(new GridColumn()
                            {
                                FieldName = col.libelle,
                                Header = col.caption,
                                ColumnFilterMode = DevExpress.Xpf.Grid.ColumnFilterMode.DisplayText,
                                MinWidth = col.minlargeur > 0 ? col.minlargeur : 100,
                                MaxWidth = col.maxlargeur > col.minlargeur ? col.maxlargeur : col.minlargeur,
                                Width = new DevExpress.Xpf.Grid.GridColumnWidth(100, DevExpress.Xpf.Grid.GridColumnUnitType.Auto),
                                ShowCriteriaInAutoFilterRow = true,
                                AllowConditionalFormattingMenu = true,
                                EditSettings = new DevExpress.Xpf.Editors.Settings.DateEditSettings
                                {
                                    DisplayFormat = !string.IsNullOrEmpty(col.displayformat) ? col.displayformat : "dd/MM/yyyy",
                                },

                            });
                        }
                        else
                        {
                            gridControl.Columns.Add(new GridColumn()
                            {
                                FieldName = col.libelle,
                                Header = col.caption,
                                AutoFilterCriteria = DevExpress.Data.Filtering.Helpers.ClauseType.BeginsWith,
                                ColumnFilterMode = DevExpress.Xpf.Grid.ColumnFilterMode.DisplayText,
                                MinWidth = col.minlargeur > 0 ? col.minlargeur : 100,
                                MaxWidth = col.maxlargeur > col.minlargeur ? col.maxlargeur : col.minlargeur,
                                Width = new DevExpress.Xpf.Grid.GridColumnWidth(100, DevExpress.Xpf.Grid.GridColumnUnitType.Auto),
                                ShowCriteriaInAutoFilterRow = true,
                                AllowConditionalFormattingMenu = true,

                                EditSettings = new DevExpress.Xpf.Editors.Settings.TextEditSettings
                                {
                                    HorizontalContentAlignment = DevExpress.Xpf.Editors.Settings.EditSettingsHorizontalAlignment.Left,
                                    MaxWidth = col.maxlargeur > col.minlargeur ? col.maxlargeur : col.minlargeur,
                                },

                            });
                        }
                    }
                    gridControl.RefreshData();
                    // With summaries on, the first non-total column carries a row count, and every
                    // column flagged istotal carries a sum.
                    if (mastervue.showsummary)
                    {
                        var colinsummarytot = columns.FirstOrDefault(x => x.istotal == false);
                        if (colinsummarytot != null)
                            gridControl.TotalSummary.Add(new GridSummaryItem()
                            {
                                SummaryType = SummaryItemType.Count,
                                FieldName = colinsummarytot.libelle,
                                DisplayFormat = "{0}"
                            });
                        foreach (var col in columns.Where(x => x.istotal == true))
                        {
                            gridControl.TotalSummary.Add(new GridSummaryItem()
                            {
                                SummaryType = SummaryItemType.Sum,
                                FieldName = col.libelle,
                                DisplayFormat = !string.IsNullOrEmpty(col.displayformat) ? col.displayformat : "{0:### ### ##0.000}",
                            });
                        }
                    }
                    if (mastervue.allowSorting)
                    {

                        var mastersorts = mastervue.masterviewtrie;
                        if (mastersorts != null)
                        {
                            // Existing sorts are cleared first, so the stored sort entries,
                            // applied in "ordree" order, are the only ones active. Any tritype
                            // other than "Ascending" sorts descending.
                            gridControl.ClearSorting();
                            foreach (var itmsort in mastersorts.OrderBy(x => x.ordree))
                            {
                                GridSortInfo mysorter = new GridSortInfo(itmsort.libelle, itmsort.tritype == "Ascending" ? System.ComponentModel.ListSortDirection.Ascending : System.ComponentModel.ListSortDirection.Descending);
                                gridControl.SortInfo.Add(mysorter);
                            }

                        }

                    }


                    if (gridControl.Columns.Count > 0)
                    {
                        // The first column is pinned to the left so it stays visible during
                        // horizontal scrolling.
                        gridControl.Columns[0].Fixed = FixedStyle.Left;
                    }
                }
            }
            catch (Exception ex)
            {
               
            }
        }

        /// <summary>
        /// Loads the records shown on both tabs while a progress dialog is displayed. Any exception
        /// is reported in a message box, and the dialog is closed in every case by the finally
        /// block.
        /// </summary>
        private void Afficher(object obj)
        {
            try
            {
                
                pb = new ProgressDialog();
                pb.SetProgressProprity(1, 100, false);
                pb.Show();
                pb.UpdateProgress(10);

                // Columns are built before the data is loaded, so the grid already has its fields
                // when ItemsSource is assigned.
                initcolumns();
                List<int> distsiteid = new List<int>();
                bool issite = true;
                if (Selectedsites != null)
                {
                    distsiteid = new List<int>();
                    foreach (var item3 in Selectedsites)
                    {
                        distsiteid.Add((item3 as site).siteid);
                    }
                }
                // The site filter is dropped when no site is selected or when every site is
                // selected: with 3 sites and all 3 selected, issite is false and the query does
                // not test siteid.
                if (distsiteid.Count == 0 || distsiteid.Count == sites.Count)
                {
                    issite = false;
                }
                // Local copies of the bounds are captured by the query expression.
                DateTime? vdatedeb = datedebut is null ? null : datedebut.Value;
                DateTime? vdatefin = datefin is null ? null : datefin.Value;
                // comboetat index 0 keeps open records opened on or before datefin, 1 keeps closed
                // records whose closing date lies within the range, and 2 keeps both. datedebut
                // applies only to closed records, so an open record opened before the start date
                // still appears.
                var modeetat = comboetat.SelectedIndex;
                pb.UpdateProgress(20);
                var mylistcaisse = journalcaisse.GetjournalcaisseInfo3(mycontext.journalcaisses.Where(x => true &&
                  ((modeetat == 0 || modeetat == 2) && x.isclosed == false && (datefin.HasValue ? x.dateouverture <= vdatefin.Value : true) ||
                   (modeetat == 1 || modeetat == 2) && x.isclosed == true &&
                   (datedebut.HasValue? x.datecloture >= vdatedeb.Value:true) && (datefin.HasValue ? x.datecloture <= vdatefin.Value : true)) && (issite ? distsiteid.Contains(x.siteid) : true)
                ).AsNoTracking().OrderBy(x => x.dateouverture.Date));
                pb.UpdateProgress(30);
                Listedets = new ObservableCollection<journalcaisse>(mylistcaisse);
                // The ids of the loaded records limit the pivot data to regulations attached to
                // one of them; rows with no journalcaisseid are excluded.
                var distid = Listedets.Select(x => x.journalcaisseid).ToList();

                var listeregs = mycontext.creglementsviews.Where(x => x.journalcaisseid != null && distid.Any(vv => vv == x.journalcaisseid));
                Listeregs = listeregs.AsNoTracking().ToList();
                pb.UpdateProgress(50);

                // The grid receives the journalcaisse collection and the pivot receives the
                // regulation list, so the two tabs show related data from a single load.
                gridControl.ItemsSource = Listedets;
                pb.UpdateProgress(60);

                mypivot.DataSource = Listeregs;
                pb.UpdateProgress(100);
            }
            catch (Exception ex)
            {
                pb?.Close();
                DXMessageBox.Show(ex.Message);
            }
            finally
            {
                pb?.Close();
                
            }

        }

        /// <summary>
        /// Holds the regulation rows fed to the pivot grid; the setter raises a change notification
        /// for bindings.
        /// </summary>
        private List<creglementsview> _Listeregs;
        public List<creglementsview> Listeregs
        {
            get
            {
                try
                {

                    return _Listeregs;

                }
                catch (Exception ex)
                {
                }

                return null;
            }

            set
            {
                _Listeregs = value;
                RaisePropertyChanged(nameof(Listeregs));
            }
        }

        /// <summary>
        /// Holds the journalcaisse rows bound to the main grid; replaced as a whole on each call to
        /// Afficher.
        /// </summary>
        private ObservableCollection<journalcaisse> _Listedets;
        public ObservableCollection<journalcaisse> Listedets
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
                RaisePropertyChanged(nameof(Listedets));
            }
        }

        /// <summary>
        /// Filled by the site selector; each item is cast to site in Afficher, so any other item
        /// type would cause an exception there.
        /// </summary>
        List<object> selectedsites;

        public List<object> Selectedsites
        {
            get
            {
                return selectedsites;
            }
            set
            {
                selectedsites = value;
                RaisePropertyChanged(nameof(Selectedsites));
            }
        }
        private ObservableCollection<site> _sites;
        /// <summary>
        /// On first read, loads every site from the shared context, untracked; Afficher compares
        /// the selection count with this count.
        /// </summary>
        public ObservableCollection<site> sites
        {
            get
            {
                try
                {
                    return _sites ??= new ObservableCollection<site>(mycontext.sites.AsNoTracking());

                }
                catch (Exception ex)
                {
                }

                return null;
            }

            set
            {
                _sites = value;
                RaisePropertyChanged(nameof(sites));
            }
        }


        private void btnfiltre_Click(object sender, RoutedEventArgs e)
        {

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
                Afficher(null);
            }
            catch (Exception ex)
            {

            }
        }
        private void SplitButton_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Prints the current grid row only when the user holds the "printjournalcaisse" right; a
        /// failed rights check is treated as a refusal, and no current row means nothing is
        /// printed.
        /// </summary>
        private void bprint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!mydbinit.verifdroitbyname("printjournalcaisse")) { return; }
            }
            catch (Exception ex)
            {
                return;
            }
            try
            {
                var selectedrow = gridControl.CurrentItem as journalcaisse;
                if (selectedrow == null)
                {
                    return;
                }
                mycalcul.printjournalcaisse(selectedrow.journalcaisseid, false);
            }
            catch (Exception ex)
            {

            }
        }

        private string indicateurlib { get; set; }
        private void btprint2_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Opens the layout editor for this view's masterview settings in a new tab keyed
        /// "EditMaster" plus the class name, with this control as the editor's parent.
        /// </summary>
        private void btconfig_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var classe = "journalcaisseCollectionView";
                var vcle = "EditMaster" + classe;

                ViewModels.detailMasterViewModel myclasse = ViewModels.detailMasterViewModel.Create(null, "journalcaisseCollectionView", vcle);
                myclasse.ParentViewModel = this;
                EditMasterView frmedit = new EditMasterView();
                frmedit.DataContext = myclasse;
                ViewModels.DevAVDbViewModel.DefaultMenu.Showdetail(new Galvalia.TabItem(frmedit, "MasterViewjournalcaisse", vcle));
            }
            catch (Exception ex)
            {

            }


        }

        /// <summary>
        /// Prints every row the grid currently shows, after its filters and sorting, together with
        /// the selected date range. It requires the same print right as bprint_Click.
        /// </summary>
        private void btprint3_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                try
                {
                    if (!mydbinit.verifdroitbyname("printjournalcaisse")) { return; }
                }
                catch (Exception ex)
                {
                    return;
                }
                // VisibleItems is read as an ObservableCollection of object, and each item is cast
                // back to journalcaisse.
                ObservableCollection<journalcaisse> mylistobj = new ObservableCollection<journalcaisse>((gridControl.VisibleItems as ObservableCollection<object>).Select(x => x as journalcaisse).ToList());
                mycalcul.printlistjournalcaisse(mylistobj, datedebut, datefin);
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Opens a modal etatjourneeView for the current grid row. When a MetroWindow is open, the
        /// first one becomes its owner so the dialog stays above it; with no current row nothing
        /// opens.
        /// </summary>
        private void showreleve()
        {
            try
            {
                var selectedrow = gridControl.CurrentItem as journalcaisse;
                if (selectedrow == null)
                {
                    return;
                }
                var wrelevecaisse = new etatjourneeView(selectedrow);
                try
                {
                    MWindow parentWindow = Application.Current.Windows.OfType<MWindow>().FirstOrDefault();
                    if (parentWindow != null)
                    {
                        wrelevecaisse.Owner = parentWindow;
                    }
                }
                catch (Exception ex)
                {

                }
                wrelevecaisse.ShowDialog();
            }
            catch (Exception ex)
            {

            }

        }
        private void gridControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                showreleve();
            }
            catch (Exception ex)
            {
            }
        }

        private void betat_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                showreleve();

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Exports after checking the "exportjournalcaisse" right. On the first tab (or when no tab
        /// is selected) it opens the column-choice export window over the grid's visible columns;
        /// on the other tab it saves the pivot grid to an xlsx file.
        /// </summary>
        private void btexport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                try
                {
                    if (!mydbinit.verifdroitbyname("exportjournalcaisse")) { return; }
                }
                catch (Exception ex)
                {
                    return;
                }
                if (this.mytab.SelectedIndex <= 0)
                {
                    exportinfo myexport = new exportinfo("journalcaisse");
                    var mygridcontrol = gridControl;
                    var mycolumns = (TableView).VisibleColumns;
                    List<exportdata> dismycolumns = new List<exportdata>();
                    foreach (var itm in mycolumns)
                    {
                        dismycolumns.Add(new exportdata() { colonne = itm.FieldName, libelle = (itm.Header).ToString() });
                    }
                    myexport.gridControl2.ItemsSource = dismycolumns;
                    myexport.gridcontrolfinal = mygridcontrol;
                    myexport.Show();
                }
                else
                {

                    var wind = new Microsoft.Win32.SaveFileDialog();
                    var maintenant = DateTime.Now;
                    // The timestamp is year, month, day, hour, minute and second, each
                    // zero-padded, giving a default file name of "Cubereglement" followed by 14
                    // digits.
                    var horodatage = "" + maintenant.Year + maintenant.Month.ToString("00") + maintenant.Day.ToString("00") + maintenant.Hour.ToString("00") + maintenant.Minute.ToString("00") + maintenant.Second.ToString("00");
                    wind.FileName = "Cubereglement" + horodatage;
                    wind.DefaultExt = ".xlsx";
                    // Cancelling the save dialog ends the export without writing a file.
                    if (wind.ShowDialog() != true)
                    {
                        return;
                    }
                    string filename = wind.FileName;
                    mypivot.ExportToXlsx(filename);
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        private void mypivot_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void mypivot_CustomFieldListSort(object sender, DevExpress.Xpf.PivotGrid.PivotCustomFieldListSortEventArgs e)
        {

        }
    }
}
