/*
 * Lists cticket records in a DevExpress grid and offers printing, export, view configuration and a
 * detail tab for the current row. Every query goes through one departmentContext, created on first
 * use through mycontext and disposed when the close button is clicked. The display button runs
 * Afficher, which first calls initcolumns. initcolumns builds the grid columns once from the
 * stored master view for "cticketCollectionView", seeding that definition when it is absent.
 * Afficher then filters tickets by the selected sites, the comboetat state and the
 * datedebut/datefin range, and binds the result to the grid. The print, export and detail handlers
 * then read the grid's current row, visible rows or visible columns.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.IO;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.Data;
using System.Data;
using System.Data.Common;
using Galvalia.Views;
using Galvalia;
using Galvalia.Model;
using Galvalia.ViewModels;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using System.Net.Mail;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using DevExpress.Xpf.PivotGrid;
using DevExpress.Utils;
using DevExpress.Data.Filtering.Helpers;
using System.Management;
using System.Windows.Controls.Primitives;
using System.Windows.Forms.VisualStyles;

namespace Galvalia.Views
{
    public partial class cticketacompteView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for mycontext; it stays null until the first read of mycontext, so the
        /// constructor itself opens no context.
        /// </summary>
        departmentContext _context;
        /// <summary>
        /// The getter creates the context with ?? on first access, so every later query in this
        /// control shares that one instance and its connection.
        /// </summary>
        public departmentContext mycontext { get { return _context ?? (_context = new departmentContext()); } set { _context = value; RaisePropertyChanged(nameof(mycontext)); } }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The control is its own DataContext, so this notification is what refreshes XAML bindings
        /// to properties such as Listedets, sites and Selectedsites.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }


        /// <summary>
        /// Any exception from InitializeComponent or the date setup is swallowed, so the control
        /// can still be created with a partial or missing visual tree.
        /// </summary>
        public cticketacompteView()
        {
            try {
             
                InitializeComponent();
                // Binding to itself lets the XAML bind directly to datedebut, datefin, sites and
                // the other public properties of this control.
                this.DataContext = this;
                // The default range is the last 15 days. For example, when called at 14:30 on day
                // 20, datedebut is midnight of day 5.
                datedebut = DateTime.Now.Date.AddDays(-15);
                // AddHours(23).AddMinutes(59) on midnight gives 23:59:00 of today, the inclusive
                // upper bound used by the <= date filter in Afficher.
                datefin = DateTime.Now.Date.AddHours(23).AddMinutes(59);
			}
            catch (Exception)
            {
                
            }
           
        }
        void MyPrint(object obj)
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

        /// <summary>
        /// Marking the event handled with the conditional value as the result makes conditional
        /// formatting rules decide the cell appearance instead of the grid's default choice, such
        /// as the focused or selected style.
        /// </summary>
        private void TableView_CustomCellAppearance(object sender, CustomCellAppearanceEventArgs e)
        {
            try
            {
                e.Result = e.ConditionalValue;
                e.Handled = true;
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
        /// Removes this view's tab from the shared menu by its id, then disposes the shared
        /// context. Any failure in either step is ignored, so closing never raises an error to the
        /// user.
        /// </summary>
        private void btclose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DevAVDbViewModel.DefaultMenu.RemoveByid("cticketacompteView");
                mycontext.Dispose();
            }
            catch (Exception)
            {
            }
        }

      

        /// <summary>
        /// Nullable range bounds bound to the UI. A null bound makes Afficher skip that side of the
        /// date filter, and btprint3 leaves it out of the printed period text.
        /// </summary>
        public virtual DateTime? datedebut { get; set; }
        public virtual DateTime? datefin { get; set; }


        /// <summary>
        /// Columns are built only while the grid has none, so repeated clicks on the display button
        /// keep the first set and do not add duplicates through Affectcolumns, which only appends.
        /// </summary>
        void initcolumns()
        {
            try
            {
                if (gridControl.Columns == null || !gridControl.Columns.Any())
                {
                    // Looks up the saved views for the class name "cticketCollectionView" through
                    // the shared context. masterviewid stays 0 unless a view is found.
                    var masterviews = mydbinit.GetListMasterview("cticketCollectionView", mycontext);
                    int masterviewid = 0;

                    // With no saved view, a class row and a public standard view are seeded, but
                    // only when the class row itself is also missing. If the class exists without
                    // views, masterviewid stays 0.
                    if (!masterviews.Any())
                    {
                        // Check if the master view class exists


                        var existingClass = mycontext.masterviewclasses
                            .AsNoTracking()
                            .Where(x => x.libelle == "cticketCollectionView").FirstOrDefault();

                        if (existingClass == null)
                        {
                            try
                            {
                                // A separate short-lived context is used for the inserts, so the
                                // new rows are saved and released without tracking entries left in
                                // the shared mycontext.
                                using (var context = new departmentContext())
                                {
                                    context.masterviewclasses.Add(new masterviewclasse
                                    {
                                        libelle = "cticketCollectionView",
                                        tablename = "cticketCollectionView",
                                        titre = "Journal Tickets",
                                        isvisible = true
                                    });
                                    context.masterviews.Add(new masterview
                                    {
                                        classename = "cticketCollectionView",
                                        libelle = "Standard",
                                        standard = true,
                                        ispublic = true
                                    });
                                    // A failed save is swallowed. The refetch below then finds
                                    // nothing and masterviewid remains 0 for Affectcolumns.
                                    context.SaveChanges();
                                }
                            }
                            catch (Exception)
                            {
                            }

                            // Re-fetch master views
                            masterviews = mydbinit.GetListMasterview("cticketCollectionView", mycontext);
                            if (masterviews != null && masterviews.Any())
                            {
                                masterviewid = masterviews.FirstOrDefault().masterviewid;
                            }
                        }
                    }
                    else
                    {
                        // When several views exist, the first one returned is used.
                        masterviewid = masterviews.FirstOrDefault().masterviewid;
                    }

                    Affectcolumns(masterviewid,"cticketCollectionView");
                }
            }
            catch (Exception)
            {


            }
        }



        /// <summary>
        /// Backing store for Columns. Affectcolumns replaces it with a new empty collection on each
        /// run, and the setter raises the change notification.
        /// </summary>
        ObservableCollection<Column> _Columns;
        public ObservableCollection<Column> Columns
        {
            get
            {
                try
                {
                    return _Columns;
                }
                catch (Exception)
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
        /// Reads the master view's grid settings and applies them: search panel, filter row,
        /// summary, resizing, then one column per visible detail ordered by ordree, then summaries,
        /// sorting and a pinned first column. Nothing is applied when GetMasterview returns null,
        /// and every exception is swallowed.
        /// </summary>
        public void Affectcolumns(int viewid,string classename) {
            try
            {
                var masterview = mydbinit.GetMasterview(classename, viewid, mycontext);

                if (masterview != null)
                {
                    // Apply the obtained parameters to the gridControl
                    gridControl.View.ShowSearchPanelMode = masterview.allowfiltermulticolumn ? ShowSearchPanelMode.Always : ShowSearchPanelMode.Never;
                    // Maps filtermulticolumnposition as 0 to Center, 1 to Stretch, 2 to Right and
                    // any other value to Left. For example, 5 gives Left.
                    gridControl.View.SearchPanelHorizontalAlignment = masterview.filtermulticolumnposition == 0 ? HorizontalAlignment.Center :
                        masterview.filtermulticolumnposition == 1 ? HorizontalAlignment.Stretch :
                        masterview.filtermulticolumnposition == 2 ? HorizontalAlignment.Right :
                        HorizontalAlignment.Left;
                    // The lines that follow assume the grid's view is a TableView; with another
                    // view type the cast yields null and the outer catch ends the method.
                    var tableView = gridControl.View as TableView;
                    tableView.ShowAutoFilterRow = !masterview.hidefilterrow;
                    tableView.ShowTotalSummary = masterview.showsummary;
                    // The details are read untracked, so the minlargeur default written below
                    // changes only the in-memory copy and is never saved.
                    tableView.AllowResizing = masterview.allowresizecolumn;
                    // Fetch columns based on the provided viewId and filter
                    var visibledets = mycontext.masterviewdets
                        .AsNoTracking()
                        .Where(x => x.masterviewid == viewid && x.visible == true)
                        .OrderBy(x => x.ordree)
                        .ToList();

                    // Columns receives a new, empty collection here; the grid columns themselves
                    // are added directly to gridControl.Columns.
                    Columns = new ObservableCollection<Column>();

                    // Map masterview details to columns
                    foreach (var col in visibledets)
                    {
                        // After this default every minlargeur is positive, so the later "> 0 ? :
                        // 100" checks always keep the stored or defaulted value.
                        if (col.minlargeur <= 0)
                        {
                            col.minlargeur = 100;
                        }
                        // Column type is chosen by the stored .NET type name. Int64, Decimal,
                        // Boolean and DateTime get dedicated editors, and any other name,
                        // including null, falls to the text column in the final else.
                        if (col.coltype == "System.Int64")
                        {
                            // Each column gets a star width of 100, so the columns share the spare
                            // width equally within their limits. MaxWidth is maxlargeur only when
                            // it exceeds the minimum; for example, min 120 and max 0 give a fixed
                            // width of 120.
                            gridControl.Columns.Add(new DevExpress.Xpf.Grid.GridColumn()
                            {
                                FieldName = col.libelle,
                                Header = col.caption,
                                AutoFilterCriteria = ClauseType.Equals,
                                ColumnFilterMode = DevExpress.Xpf.Grid.ColumnFilterMode.DisplayText,
                                MinWidth =  col.minlargeur > 0 ? col.minlargeur : 100,
                                MaxWidth = col.maxlargeur > col.minlargeur ? col.maxlargeur : col.minlargeur,
                                Width = new DevExpress.Xpf.Grid.GridColumnWidth(100, GridColumnUnitType.Star),
                                ShowCriteriaInAutoFilterRow = true,
                                AllowConditionalFormattingMenu = true,
                                EditSettings = new DevExpress.Xpf.Editors.Settings.TextEditSettings()
                                {
                                    HorizontalContentAlignment = DevExpress.Xpf.Editors.Settings.EditSettingsHorizontalAlignment.Left
                                }
                            });
                        }
                        else if (col.coltype == "System.Decimal")
                        {
                            // Decimal columns filter on values and display through a spin editor.
                            // The default format groups thousands with spaces and shows three
                            // decimals, so 1234567.5 is shown as "1 234 567.500".
                            gridControl.Columns.Add(new DevExpress.Xpf.Grid.GridColumn()
                            {
                                FieldName = col.libelle,
                                Header = col.caption,
                                AutoFilterCriteria = ClauseType.Equals,
                                ColumnFilterMode = DevExpress.Xpf.Grid.ColumnFilterMode.Value,
                                MinWidth = col.minlargeur > 0 ? col.minlargeur : 100,
                                MaxWidth = col.maxlargeur > col.minlargeur ? col.maxlargeur : col.minlargeur,
                                Width = new DevExpress.Xpf.Grid.GridColumnWidth(100, GridColumnUnitType.Star),
                                ShowCriteriaInAutoFilterRow = true,
                                AllowConditionalFormattingMenu = true,
                                EditSettings = new DevExpress.Xpf.Editors.Settings.SpinEditSettings()
                                {
                                    DisplayFormat = !string.IsNullOrEmpty(col.displayformat) ? col.displayformat : "{0:### ### ##0.000}"
                                }
                            });

                        }
                        else if (col.coltype == "System.Boolean")
                        {
                            // The two-state check editor shows a null value as unchecked, so a
                            // null and a false field look the same in the grid.
                            gridControl.Columns.Add(new DevExpress.Xpf.Grid.GridColumn()
                            {
                                FieldName = col.libelle,
                                Header = col.caption,
                                AutoFilterCriteria = ClauseType.Equals,
                                
                                MinWidth = col.minlargeur > 0 ? col.minlargeur : 100,
                                MaxWidth = col.maxlargeur > col.minlargeur ? col.maxlargeur : col.minlargeur,
                                Width = new DevExpress.Xpf.Grid.GridColumnWidth(100, GridColumnUnitType.Star),
                                ShowCriteriaInAutoFilterRow = true,
                                AllowConditionalFormattingMenu = true,
                                EditSettings = new DevExpress.Xpf.Editors.Settings.CheckEditSettings()
                                {
                                    IsThreeState = false,
                                    NullValue = false,
                                }
                            });
                        }
                        else if (col.coltype == "System.DateTime")
                        {
                            // No AutoFilterCriteria is set for dates, so the grid's default filter
                            // condition applies. The default display format is
                            // day/month/four-digit year.
                            gridControl.Columns.Add(new DevExpress.Xpf.Grid.GridColumn()
                            {
                                FieldName = col.libelle,
                                Header = col.caption,
                                
                                ColumnFilterMode = DevExpress.Xpf.Grid.ColumnFilterMode.DisplayText,
                                MinWidth = col.minlargeur > 0 ? col.minlargeur : 100,
                                MaxWidth = col.maxlargeur > col.minlargeur ? col.maxlargeur : col.minlargeur,
                                Width = new DevExpress.Xpf.Grid.GridColumnWidth(100, GridColumnUnitType.Star),
                                ShowCriteriaInAutoFilterRow = true,
                                AllowConditionalFormattingMenu = true,
                                EditSettings = new DevExpress.Xpf.Editors.Settings.DateEditSettings()
                                {
                                    DisplayFormat = !string.IsNullOrEmpty(col.displayformat) ? col.displayformat : "dd/MM/yyyy"
                                }
                            });

                        }
                        else
                        {
                            // Text columns filter by prefix (BeginsWith) on display text. The max
                            // width is also passed to the editor settings.
                            gridControl.Columns.Add(new DevExpress.Xpf.Grid.GridColumn()
                            {
                                FieldName = col.libelle,
                                Header = col.caption,
                                AutoFilterCriteria = ClauseType.BeginsWith,
                                ColumnFilterMode = DevExpress.Xpf.Grid.ColumnFilterMode.DisplayText,
                                MinWidth = col.minlargeur > 0 ? col.minlargeur : 100,
                                MaxWidth = col.maxlargeur > col.minlargeur ? col.maxlargeur : col.minlargeur,
                                Width = new DevExpress.Xpf.Grid.GridColumnWidth(100, GridColumnUnitType.Star),
                                ShowCriteriaInAutoFilterRow = true,
                                AllowConditionalFormattingMenu = true,
                                EditSettings = new DevExpress.Xpf.Editors.Settings.TextEditSettings()
                                {
                                    MaxWidth = col.maxlargeur > col.minlargeur ? col.maxlargeur : col.minlargeur,
                                    HorizontalContentAlignment = DevExpress.Xpf.Editors.Settings.EditSettingsHorizontalAlignment.Left
                                }
                            });
                        }
                    }

                    // Refresh data
                    gridControl.RefreshData();

                    // Set summary if enabled
                    if (masterview.showsummary)
                    {
                        // The count summary goes on the first visible detail whose istotal is not
                        // true, whether false or null. For example, with details [numero, date,
                        // totalttc(istotal)] the row count appears under numero.
                        var sumcoltoshow = visibledets.Where(x => x.istotal != true).FirstOrDefault();
                        if (sumcoltoshow != null)
                        {
                            gridControl.TotalSummary.Add(new DevExpress.Xpf.Grid.GridSummaryItem()
                            {
                                SummaryType = DevExpress.Data.SummaryItemType.Count,
                                FieldName = sumcoltoshow.libelle,
                                DisplayFormat = "{0}",
                            });


                        }

                        // Each detail flagged istotal gets a Sum summary. It uses the same
                        // three-decimal default format as decimal columns when no displayformat is
                        // stored.
                        var sumcols = visibledets.Where(x => x.istotal == true);

                        foreach (var sumcol in sumcols)
                        {
                            gridControl.TotalSummary.Add(new DevExpress.Xpf.Grid.GridSummaryItem()
                            {
                                FieldName = sumcol.libelle,
                                SummaryType = DevExpress.Data.SummaryItemType.Sum,
                                DisplayFormat = !string.IsNullOrEmpty(sumcol.displayformat) ? sumcol.displayformat : "{0:### ### ##0.000}",
                            });


                        }


                    }

                    // Set sorting if allowed
                    if (masterview.allowSorting)
                    {
                        var trie = masterview.masterviewtrie;
                        if (trie != null)
                        {
                            // Existing sort entries are cleared first, so the stored sort order
                            // fully replaces any previous one rather than stacking onto it.
                            gridControl.ClearSorting();
                            foreach (var tr in trie.OrderBy(x => x.ordree))
                            {

                                // Only the exact text "Ascending" sorts ascending; any other
                                // tritype value, including null, sorts descending.
                                GridSortInfo grsortinfo = new GridSortInfo(tr.libelle, tr.tritype == "Ascending" ? System.ComponentModel.ListSortDirection.Ascending : System.ComponentModel.ListSortDirection.Descending);
                                gridControl.SortInfo.Add(grsortinfo);
                            }
                        }
                    }


                    // Pinning the first column to the left keeps it visible while scrolling
                    // horizontally through wide column sets.
                    if (gridControl.Columns.Count > 0)
                    {

                        gridControl.Columns[0].Fixed = DevExpress.Xpf.Grid.FixedStyle.Left;
                    }



                }

            } catch (Exception)
            {


            }
        }

        /// <summary>
        /// Loads the ticket list shown in the grid. It shows a progress dialog, makes sure the
        /// columns exist, builds the site filter, picks one of five queries by the comboetat index,
        /// then wraps the result in Listedets and binds it. Any exception closes the dialog and
        /// shows its message.
        /// </summary>
        private void Afficher(object obj)
        {
            try
            {
                pb = new ProgressDialog();

                pb.SetProgressProprity(1, 100);
                pb.Show();
                pb.UpdateProgress(10);
                initcolumns();



                // Site ids come from Selectedsites. Each entry is cast to site in the loop, so a
                // non-site entry throws and ends up in the message box.
                var distsiteid = new List<int>();
                bool issite = true;

                if (Selectedsites != null)
                {

                    distsiteid = new List<int>();


                    foreach (site item in Selectedsites)
                    {
                        distsiteid.Add(item.siteid);


                    }



                }



                // With no sites selected, or with all of them selected, the site filter is turned
                // off. For example, with 3 sites loaded, selecting 3 or 0 shows every site, while
                // selecting 2 filters to those 2. Reading sites here triggers its lazy load.
                if (distsiteid.Count == 0 || distsiteid.Count == sites.Count)
                {
                    issite = false;
                }



                // The selected index chooses the query below. An index outside 0 to 4, such as -1
                // with nothing selected, matches no case and leaves tab1 empty.
                var comboboxet = comboetat.SelectedIndex;



                pb.UpdateProgress(20);



                List<cticket> tab1 = new List<cticket>();


                // Cases 0 to 3 exclude rows with retour set and require totalttc > 0. Case 0 keeps
                // netapayer above 0.01, case 1 adds acompte > 0, case 2 adds acompte == 0, and
                // case 3 keeps |netapayer| ≤ 0.01. Case 4 applies only the site and date filters.
                // A netapayer of 0.005 is therefore excluded from cases 0 to 2 but included in
                // case 3.
                switch (comboboxet)
                {
                    case 0:
                        // The conditional Where clauses capture issite, distsiteid and the dates,
                        // so one query shape covers both filtered and unfiltered runs. The
                        // filtered query goes to GetblInfo, and ordering and ToList apply to what
                        // it returns.
                        tab1 = cticket.GetblInfo(mycontext.ctickets.AsNoTracking()
                       .Where(x => issite ? distsiteid.Contains(x.siteid) : true)
                       .Where(x => x.retour == false)
                       .Where(x => (x.totalttc > 0 && x.netapayer > (decimal)0.01))
                      

                       .Where(x => datedebut.HasValue ? x.cticketdate >= datedebut : true)
                       .Where(x => datefin.HasValue ? x.cticketdate <= datefin : true))
                       .OrderByDescending(x => x.cticketdate.Date)
                        .ThenByDescending(x => x.cticketnumero)
                        .ToList();

                        break;
               


                    case 1:
                        tab1 = cticket.GetblInfo(mycontext.ctickets.AsNoTracking()
                       .Where(x => issite ? distsiteid.Contains(x.siteid) : true)
                       .Where(x => x.retour == false)
                       .Where(x => (x.acompte > 0 && x.totalttc > 0 && x.netapayer > (decimal)0.01))
                       .Where(x => datedebut.HasValue ? x.cticketdate >= datedebut : true)
                       .Where(x => datefin.HasValue ? x.cticketdate <= datefin : true))
                       .OrderByDescending(x => x.cticketdate.Date)
                        .ThenByDescending(x => x.cticketnumero)
                        .ToList();

                        break;



                    case 2:
                        tab1 = cticket.GetblInfo(mycontext.ctickets.AsNoTracking()
                       .Where(x => issite ? distsiteid.Contains(x.siteid) : true)
                       .Where(x => x.retour == false)
                       .Where(x => (x.acompte==0 && x.totalttc > 0 && x.netapayer > (decimal)0.01))
                       .Where(x => datedebut.HasValue ? x.cticketdate >= datedebut : true)
                       .Where(x => datefin.HasValue ? x.cticketdate <= datefin : true))
                       .OrderByDescending(x => x.cticketdate.Date)
                        .ThenByDescending(x => x.cticketnumero)
                        .ToList();

                        break;

                    case 3:
                        tab1 = cticket.GetblInfo(mycontext.ctickets.AsNoTracking()
                       .Where(x => issite ? distsiteid.Contains(x.siteid) : true)
                       .Where(x => x.retour == false)
                       .Where(x => (x.totalttc > 0 && Math.Abs(x.netapayer)<= (decimal)0.01))
                       .Where(x => datedebut.HasValue ? x.cticketdate >= datedebut : true)
                       .Where(x => datefin.HasValue ? x.cticketdate <= datefin : true))
                       .OrderByDescending(x => x.cticketdate.Date)
                        .ThenByDescending(x => x.cticketnumero)
                        .ToList();

                        break;

                    case 4:
                        tab1 = cticket.GetblInfo(mycontext.ctickets.AsNoTracking()
                       .Where(x => issite ? distsiteid.Contains(x.siteid) : true)
                       .Where(x => datedebut.HasValue ? x.cticketdate >= datedebut : true)
                       .Where(x => datefin.HasValue ? x.cticketdate <= datefin : true))
                       .OrderByDescending(x => x.cticketdate.Date)
                        .ThenByDescending(x => x.cticketnumero)
                        .ToList();

                        break;


                }

                pb.UpdateProgress(30);
                // Copies the list into a new observable collection; the setter raises the change
                // notification for bindings.
                Listedets = new ObservableCollection<Galvalia.Model.cticket>(tab1);


                pb.UpdateProgress(50);

                // The grid is bound directly in code, in addition to any XAML binding on
                // Listedets.
                gridControl.ItemsSource = Listedets;

                pb.UpdateProgress(60);

                pb.UpdateProgress(100);



            }
            catch (Exception ex)
            {

                if (pb != null) { pb.Close(); }
                DXMessageBox.Show(ex.Message);
            }
            finally
            {
                if (pb != null) { pb.Close(); }
            }

            if (pb != null) { pb.Close(); }


        }
        /// <summary>
        /// Property with change notification over _Listeregs. Its getter returns the field, or null
        /// if the read throws.
        /// </summary>
        public List<creglementsview> Listeregs
        {
            get
            {
                try
                {
                    return _Listeregs;
                }
                catch (Exception)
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
        /// Holds the rows currently bound to the grid. Afficher replaces the whole collection on
        /// each run instead of editing it in place.
        /// </summary>
        public ObservableCollection<Galvalia.Model.cticket> Listedets
        {
            get
            {
                try
                {
                    return _Listedets;
                }
                catch (Exception)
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
        /// The progress dialog for the current Afficher run; each run creates a new one.
        /// </summary>
        ProgressDialog pb;


        /// <summary>
        /// The selected sites as plain objects; Afficher expects each entry to be a site.
        /// </summary>
        List<object> selectedsites;

        public List<object> Selectedsites
        {
            get { return selectedsites; }
            set { selectedsites = value; RaisePropertyChanged(nameof(Selectedsites)); }
        }

        ObservableCollection<Galvalia.Model.site> _sites;
        /// <summary>
        /// Sites are loaded untracked on first read and then cached. If loading throws, the getter
        /// returns null and the field stays null, so the next read tries again.
        /// </summary>
        public ObservableCollection<Galvalia.Model.site> sites { get {

                try
                {
                    if (_sites == null) {
                        _sites = new ObservableCollection<Galvalia.Model.site>(mycontext.sites.AsNoTracking());
                    }
                    return _sites;
                } catch (Exception)
                {

                    
                }
               
                return null; } set { _sites = value; RaisePropertyChanged(nameof(sites)); } }


        private ObservableCollection<Galvalia.Model.cticket> _Listedets;

        private List<Model.creglementsview> _Listeregs;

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

        /// <summary>
        /// Runs Afficher with no argument and swallows anything that escapes it.
        /// </summary>
        private void bafficher_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                Afficher(null);
            }
            catch (Exception)
            {

            }

        }

        private void SplitButton_Click(object sender, RoutedEventArgs e)
        {
          
        }

        /// <summary>
        /// Prints only the current row, and only when the "printcticket" right check passes. A
        /// failed or throwing check returns silently with no message. The false argument is passed
        /// unchanged to PrintMycticket.
        /// </summary>
        private void bprint_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                try
                {
                    if (!mydbinit.verifdroitbyname("printcticket"))
                    {
                      return;
                    }
                }catch (Exception) { return; }

                var ticket1 = gridControl.CurrentItem as Galvalia.Model.cticket;
                if (ticket1 == null) return;
                mycalcul.PrintMycticket(ticket1, false);

            }
            catch (Exception)
            {


            }
        }

        string indicateurlib { get; set; }
        private void btprint2_Click(object sender, RoutedEventArgs e)
        {
        }


        /// <summary>
        /// Opens the master-view editor for "cticketCollectionView" in a menu tab keyed by addkey.
        /// This control is set as the editor's ParentViewModel.
        /// </summary>
        private void btconfig_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                string addkey = "EditMastercticketCollectionView";
                detailMasterViewModel mr = detailMasterViewModel.Create(null, "cticketCollectionView",addkey);

                mr.ParentViewModel = this;

               DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new EditMasterView(null) { DataContext = mr }, "MasterViewjournalticket", addkey));

                
            }
            catch (Exception)
            {


            }
        }

        /// <summary>
        /// Prints every row currently visible in the grid, after filtering and sorting, under the
        /// same "printcticket" right as single-ticket printing.
        /// </summary>
        private void btprint3_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                try
                {
                    if (!mydbinit.verifdroitbyname("printcticket"))
                    {
                       return;
                       

                    }
                }
                catch (Exception) { return; }

                // Visible rows are converted with "as cticket", so any row that is not a cticket
                // becomes a null entry in the printed list.
                var ticketall = new ObservableCollection<cticket>(((gridControl.VisibleItems as ObservableCollection<object>).Select(x=>x as cticket)).ToList());
                var period = "";

                // The period text is built from whichever bounds are set. With both set it reads
                // "Periode DU : <start> AU : <end>"; with only datefin it starts with " AU : ";
                // with neither it is empty. ToShortDateString follows the current culture.
                if (datedebut.HasValue)
                {
                    period = period + "Periode DU : " + datedebut.Value.ToShortDateString();

                }
                if (datefin.HasValue)
                {
                    period = period + " AU : " + datefin.Value.ToShortDateString();

                }

                mycalcul.PrintMycticketliste(ticketall, period);


            }
            catch (Exception)
            {


            }
        }

        /// <summary>
        /// Opens a detail tab for the current row's cticketid with a standalone unit of work. The
        /// tab key "cticket &lt;id&gt;" (for example "cticket 42") is unique per record, and the
        /// header shows cticketnumero. Nothing happens when no row is current.
        /// </summary>
        void showreleve()
        {
            try
            {
                var etat1 = gridControl.CurrentItem as cticket;
                if (etat1 == null) return;
                ViewModelInitInfo viewModelInfo = new ViewModelInitInfo() { UnitOfWorkPolicy = UnitOfWorkPolicy.CreateStandaloneUow, PrimaryKey = etat1.cticketid, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                string addkey = string.Format("cticket {0}",etat1.cticketid);

                cticketViewModel mr = cticketViewModel.Create(null, viewModelInfo,addkey);

                mr.ParentViewModel = this;

                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new cticketwindowView(mr) { DataContext = mr }, $"Ticket CLient {etat1.cticketnumero}", addkey));

            }
            catch (Exception)
            {

              
            }
        }
        /// <summary>
        /// Double-clicking the grid and clicking the betat button both open the current row through
        /// showreleve.
        /// </summary>
        private void gridControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {

                showreleve();
                
            }
            catch (Exception)
            {


            }
        }

        private void betat_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                showreleve();


            }
            catch (Exception)
            {


            }
        }

       

        /// <summary>
        /// Opens the export window after the "exportjournalcticket" right check. The window
        /// receives the visible columns as field name and header pairs, plus the grid itself as
        /// gridcontrolfinal.
        /// </summary>
        private void btexport_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                try
                {
                    if (!mydbinit.verifdroitbyname("exportjournalcticket"))
                    {
                      return;

                    }
                }
                catch (Exception) { return; }

                exportinfo export1 = new exportinfo("journalcticket");

                var gridcontfinal = gridControl;

                // VisibleColumns gives the columns the user currently sees, in display order, so
                // hidden columns are not offered for export.
                var visiblecols = TableView.VisibleColumns;

                List<exportdata> exportdatas = new List<exportdata>();


                foreach (var item1 in visiblecols)
                {
                    exportdatas.Add(new exportdata()
                    {
                        colonne = item1.FieldName,
                        libelle = item1.Header.ToString(),
                    });
                }


                export1.gridControl2.ItemsSource = exportdatas;
               
                export1.gridcontrolfinal = gridcontfinal;
                export1.Show();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
                
                
            }
        }

        private void mypivot_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void mypivot_CustomFieldListSort(object sender, PivotCustomFieldListSortEventArgs e)
        {

        }
    }
}
