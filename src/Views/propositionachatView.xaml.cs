/*
 * Lists purchase-proposition rows from an Entity Framework view in a DevExpress grid, filtered by
 * a date range and by selected sites, and optionally merged per product. The control is its own
 * DataContext and raises PropertyChanged from its bindable properties, so the XAML binds straight
 * to the dates, the site lists, the grouping choices and the rows. The show button calls Afficher,
 * which first calls initcolumns: that builds the grid columns once, from a stored layout
 * (masterview) found or created under the key "propositionachatView", and Affectcolumns applies
 * that layout's search, filter, summary and sort settings. Every query shares one lazily created
 * departmentContext, which the close button disposes after removing the tab from the menu.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using Galvalia.ViewModels;
using System.Windows.Controls;
using System.Windows.Media;
using Galvalia.Model;
using System.ComponentModel.Design;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Mvvm.POCO;
using FastReport;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views
{
    public partial class propositionachatView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for the shared context. It stays null until mycontext is first read or
        /// assigned.
        /// </summary>
        private departmentContext? _context;
        /// <summary>
        /// Single context used by every query in this control. Disposing it does not reset
        /// _context, so after btclose_Click the getter keeps returning the disposed instance rather
        /// than creating a new one.
        /// </summary>
        public departmentContext mycontext
        {
            get
            {
                // The null-coalescing assignment creates and stores a context only when none
                // exists, so all later reads share the same instance.
                return _context ?? (_context = new departmentContext()); ;
            }
            set
            {
                _context = value;
                RaisePropertyChanged(nameof(mycontext));
            }
        }
        /// <summary>
        /// Progress dialog for one run of Afficher. It is kept as a field so the code after that
        /// method's try/catch can close it.
        /// </summary>
        private ProgressDialog pb;
        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// Used by every setter in the control. Nothing is raised when no handler is attached.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public propositionachatView()
        {
            try
            {
                InitializeComponent();
                // Pointing DataContext at the control itself is what lets the XAML bind to
                // datedebut, datefin, sites, Selectedsites, the grouping lists and Listedets
                // declared here.
                this.DataContext = this;
                // The default range covers the last five days plus today. If today is day D,
                // datedebut is 00:00 on D-5 and datefin is 23:59 on D.
                datedebut = DateTime.Now.Date.AddDays(-5);
                datefin = DateTime.Now.Date.AddHours(23).AddMinutes(59);
            }
            catch (Exception e)
            {
            }
        }
        private void MyPrint(object obj)
        {

        }
        private void Rr_Closed(object? sender, EventArgs e)
        {
        }

        private void WindowsFormsHost_ChildChanged(object sender, ChildChangedEventArgs e)
        {
        }
        private void DXTabControl_SelectionChanged_3(object sender, DevExpress.Xpf.Core.TabControlSelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Copies the value produced by conditional formatting into the result and marks the event
        /// handled, so the grid uses that value for the cell's appearance.
        /// </summary>
        private void TableView_CustomCellAppearance(object sender, CustomCellAppearanceEventArgs e)
        {
            try
            {
                e.Result = e.ConditionalValue;
                e.Handled = true;
            }
            catch (Exception exc)
            {
                // The catch only rethrows, so any error reaches the grid unchanged.
                throw;
            }
        }
        /// <summary>
        /// Clearing the items source when the grid unloads drops the loaded rows, and the
        /// gridControl field is set to null. Both are restored when the grid is loaded again.
        /// </summary>
        private void gridControl_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Util.RestoreOnNextLoad((GridControl)sender, g => gridControl = g);
                ((GridControl)sender).ItemsSource = null;
                // gridControl stays null until the grid loads again. initcolumns, Affectcolumns
                // and Afficher all dereference it, so they can only work while the grid is loaded.
                gridControl = null;
            }
            catch (Exception exc)

            {
            }
        }
        /// <summary>
        /// Removes the tab registered under "propositionachatView" from the main menu, then
        /// disposes the shared context. If RemoveByid throws, the catch skips the Dispose call.
        /// </summary>
        private void btclose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DevAVDbViewModel.DefaultMenu.RemoveByid("propositionachatView");
                mycontext.Dispose();
            }
            catch (Exception exc)
            {
            }
        }
        /// <summary>
        /// Lower and upper bounds on dateproposition used by Afficher. A null value drops the bound
        /// on that side.
        /// </summary>
        public virtual DateTime? datedebut { get; set; }
        public virtual DateTime? datefin { get; set; }
        /// <summary>
        /// Builds the grid columns only while the grid has none, so repeated calls from Afficher do
        /// nothing once the columns exist. It takes the first layout returned by GetListMasterview.
        /// When there is none and no masterviewclasse named "propositionachatView" exists either,
        /// it inserts that class (table "vpropositionachat") and a public standard layout named
        /// "Standard", then reads the list again. When the class row exists but has no layout,
        /// masterviewid stays 0 and Affectcolumns is called with 0.
        /// </summary>
        void initcolumns()
        {
            try
            {
                if (gridControl.Columns == null || !gridControl.Columns.Any())
                {
                    var Masterviews = mydbinit.GetListMasterview("propositionachatView", mycontext);
                    // Stays 0 if no layout is found, including when the retry after the inserts
                    // still returns nothing.
                    int masterviewid = 0;
                    if (!Masterviews.Any())
                    {
                        var masterviewclasse = mycontext.masterviewclasses.AsNoTracking().Where(x => x.libelle == "propositionachatView").FirstOrDefault();
                        if (masterviewclasse == null)
                        {
                            try
                            {
                                // This local shadows the mycontext property inside the using
                                // block. The two inserts and SaveChanges therefore go through a
                                // short-lived context that is disposed at the end of the block,
                                // not through the shared one.
                                using (departmentContext mycontext = new departmentContext())
                                {
                                    mycontext.masterviewclasses.Add(new masterviewclasse { libelle = "propositionachatView", tablename = "vpropositionachat", titre = "Propositionachat", isvisible = true });
                                    mycontext.masterviews.Add(new Model.masterview { classename = "propositionachatView", libelle = "Standard", standard = true, ispublic = true });
                                    mycontext.SaveChanges();
                                }
                            }
                            catch (Exception e)
                            {
                            }
                            // Outside the block mycontext is the shared property again, so the
                            // re-read runs on the long-lived context and can see the rows just
                            // saved.
                            Masterviews = mydbinit.GetListMasterview("propositionachatView", mycontext);
                            if (Masterviews != null && Masterviews.Any())
                            {
                                masterviewid = Masterviews.FirstOrDefault().masterviewid;
                            }
                        }
                    }
                    else
                    {
                        masterviewid = Masterviews.FirstOrDefault().masterviewid;
                    }
                    // Called in both branches, with 0 when no layout id could be found.
                    Affectcolumns(masterviewid, "propositionachatView");
                }
            }
            catch (Exception e)
            {
            }
        }
        ObservableCollection<Column> _Columns;
        /// <summary>
        /// Bindable column collection. Affectcolumns replaces it with a new empty collection each
        /// time it runs and adds the real columns to gridControl.Columns.
        /// </summary>
        public ObservableCollection<Column> Columns
        {
            get
            {
                try
                {
                    return _Columns;
                }
                catch (Exception e)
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
        ObservableCollection<indicateurstat> _indicateur2s;
        /// <summary>
        /// Grouping choices built on first read. Id 0, with an empty label, means no grouping; ids
        /// 1 to 7 are labelled "Produit", "Fournisseur", "Marque", "Sous Famille", "Famille",
        /// "Rayon" and "Saison". Afficher branches on the id alone, so the labels and list order
        /// can change without changing behaviour.
        /// </summary>
        public ObservableCollection<indicateurstat> indicateur2s
        {
            get
            {
                try
                {
                    if (_indicateur2s == null)
                    {
                        _indicateur2s = new ObservableCollection<indicateurstat>() { new indicateurstat { id = 0, libelle = "", priorite = 0 }, new indicateurstat { id = 1, libelle = "Produit", priorite = 1 }, new indicateurstat { id = 2, libelle = "Fournisseur", priorite = 2 }, new indicateurstat { id = 3, libelle = "Marque", priorite = 3 }, new indicateurstat { id = 4, libelle = "Sous Famille", priorite = 4 }, new indicateurstat { id = 5, libelle = "Famille", priorite = 5 }, new indicateurstat { id = 6, libelle = "Rayon", priorite = 6 }, new indicateurstat { id = 7, libelle = "Saison", priorite = 7 } };
                        // Sorting by priorite creates a new collection. Because each priority
                        // equals its id, the order here stays 0 to 7; a change to the priorities
                        // would change only the display order.
                        _indicateur2s = new ObservableCollection<indicateurstat>(_indicateur2s.OrderBy(x => x.priorite));
                    }
                    return _indicateur2s;
                }
                catch (Exception e)
                {
                }
                return null;
            }
            set
            {
                _indicateur2s = value;
                RaisePropertyChanged(nameof(indicateur2s));
            }
        }
        ObservableCollection<indicateurstat> _indicateurs;
        /// <summary>
        /// Same entries as indicateur2s, but a separate instance, so the items of one list are
        /// never the objects of the other.
        /// </summary>
        public ObservableCollection<indicateurstat> indicateurs
        {
            get
            {
                try
                {
                    if (_indicateurs == null)
                    {
                        _indicateurs = new ObservableCollection<indicateurstat>() { new indicateurstat { id = 0, libelle = "", priorite = 0 }, new indicateurstat { id = 1, libelle = "Produit", priorite = 1 }, new indicateurstat { id = 2, libelle = "Fournisseur", priorite = 2 }, new indicateurstat { id = 3, libelle = "Marque", priorite = 3 }, new indicateurstat { id = 4, libelle = "Sous Famille", priorite = 4 }, new indicateurstat { id = 5, libelle = "Famille", priorite = 5 }, new indicateurstat { id = 6, libelle = "Rayon", priorite = 6 }, new indicateurstat { id = 7, libelle = "Saison", priorite = 7 } };
                        _indicateurs = new ObservableCollection<indicateurstat>(_indicateurs.OrderBy(x => x.priorite));
                    }
                    return _indicateurs;
                }
                catch (Exception e)
                {
                }
                return null;
            }
            set
            {
                _indicateurs = value;
                RaisePropertyChanged(nameof(indicateurs));
            }
        }
        /// <summary>
        /// Applies the layout found by GetMasterview for (classename, viewid). If none is found,
        /// nothing changes. Otherwise it sets the search panel, filter row, summary and resizing
        /// options, adds one grid column per visible detail row, adds the total summaries, applies
        /// the stored sort order and pins the first column.
        /// </summary>
        public void Affectcolumns(int viewid, string classename)
        {
            try
            {
                var master = mydbinit.GetMasterview(classename, viewid, mycontext);
                if (master != null)
                {
                    gridControl.View.ShowSearchPanelMode = master.allowfiltermulticolumn ? ShowSearchPanelMode.Always : ShowSearchPanelMode.Never;
                    // Maps filtermulticolumnposition: 0 gives Center, 1 Stretch, 2 Right, and any
                    // other value, such as 3 or -1, gives Left.
                    gridControl.View.SearchPanelHorizontalAlignment = master.filtermulticolumnposition == 0 ? HorizontalAlignment.Center : (master.filtermulticolumnposition == 1 ? HorizontalAlignment.Stretch : (master.filtermulticolumnposition == 2 ? HorizontalAlignment.Right : HorizontalAlignment.Left));
                    (gridControl.View as TableView).ShowAutoFilterRow = !master.hidefilterrow;
                    (gridControl.View as TableView).ShowTotalSummary = master.showsummary;
                    (gridControl.View as TableView).AllowResizing = master.allowresizecolumn;
                    // Only detail rows with visible set become columns, and ordree fixes their
                    // left-to-right order.
                    bool isShowcriteria = master.showcriteria;
                    var columns = mycontext.masterviewdets.AsNoTracking().Where(x => x.masterviewid == viewid && x.visible == true).OrderBy(x => x.ordree).ToList();
                    ObservableCollection<Column> mycolumns = new ObservableCollection<Column>();
                    List<Column> _columns = new List<Column>();
                    Columns = new ObservableCollection<Column>();
                    foreach (var col in columns)
                    {
                        // A zero or negative minimum width becomes 100. The entity is read with
                        // AsNoTracking, so this change is never saved. MaxWidth uses maxlargeur
                        // only when it exceeds the minimum: min 0 and max 80 end up as min 100 and
                        // max 100.
                        if (col.minlargeur <= 0)
                        {
                            col.minlargeur = 100;
                        }
                        // coltype is matched exactly against these type-name strings. Any other
                        // value, including null, falls through to the text column with a
                        // begins-with filter.
                        if (col.coltype == "System.Int64")
                        {
                            // Long integers are filtered for equality against their display text
                            // and edited in a plain text editor.
                            gridControl.Columns.Add(new GridColumn
                            {
                                FieldName = col.libelle,
                                Header = col.caption,
                                AutoFilterCriteria = DevExpress.Data.Filtering.Helpers.ClauseType.Equals,
                                ColumnFilterMode = ColumnFilterMode.DisplayText,
                                MinWidth = col.minlargeur > 0 ? col.minlargeur : 100,
                                MaxWidth = col.maxlargeur > col.minlargeur ? col.maxlargeur : col.minlargeur,
                                Width = new GridColumnWidth(100, GridColumnUnitType.Auto),
                                ShowCriteriaInAutoFilterRow = true,
                                AllowConditionalFormattingMenu = true,
                                EditSettings = new TextEditSettings { HorizontalContentAlignment = DevExpress.Xpf.Editors.Settings.EditSettingsHorizontalAlignment.Default }
                            });

                        }
                        else if (col.coltype == "System.Decimal")
                        {
                            // Decimals are filtered by value and shown in a spin editor. Unless
                            // displayformat is set, they show three decimal places with spaces
                            // between digit groups.
                            gridControl.Columns.Add(new GridColumn
                            {
                                FieldName = col.libelle,
                                Header = col.caption,
                                AutoFilterCriteria = DevExpress.Data.Filtering.Helpers.ClauseType.Equals,
                                ColumnFilterMode = ColumnFilterMode.Value,
                                MinWidth = col.minlargeur > 0 ? col.minlargeur : 100,
                                MaxWidth = col.maxlargeur > col.minlargeur ? col.maxlargeur : col.minlargeur,
                                Width = new GridColumnWidth(100, GridColumnUnitType.Auto),
                                ShowCriteriaInAutoFilterRow = true,
                                AllowConditionalFormattingMenu = true,
                                EditSettings = new DevExpress.Xpf.Editors.Settings.SpinEditSettings { DisplayFormat = !string.IsNullOrEmpty(col.displayformat) ? col.displayformat : "{0:### ### ##0.000}" }
                            });
                        }
                        else if (col.coltype == "System.Boolean")
                        {
                            // Booleans use a two-state check editor that shows a null value as
                            // unchecked.
                            gridControl.Columns.Add(new GridColumn
                            {
                                FieldName = col.libelle,
                                Header = col.caption,
                                AutoFilterCriteria = DevExpress.Data.Filtering.Helpers.ClauseType.Equals,

                                MinWidth = col.minlargeur > 0 ? col.minlargeur : 100,
                                MaxWidth = col.maxlargeur > col.minlargeur ? col.maxlargeur : col.minlargeur,
                                Width = new GridColumnWidth(100, GridColumnUnitType.Auto),
                                ShowCriteriaInAutoFilterRow = true,
                                AllowConditionalFormattingMenu = true,
                                EditSettings = new DevExpress.Xpf.Editors.Settings.CheckEditSettings { IsThreeState = false, NullValue = false }

                            });

                        }
                        else if (col.coltype == "System.DateTime")
                        {
                            // Dates get no auto-filter clause here and are filtered by display
                            // text. Without displayformat they show day first, as "dd/MM/yyyy".
                            gridControl.Columns.Add(new GridColumn
                            {
                                FieldName = col.libelle,
                                Header = col.caption,
                                ColumnFilterMode = ColumnFilterMode.DisplayText,

                                MinWidth = col.minlargeur > 0 ? col.minlargeur : 100,
                                MaxWidth = col.maxlargeur > col.minlargeur ? col.maxlargeur : col.minlargeur,
                                Width = new GridColumnWidth(100, GridColumnUnitType.Auto),
                                ShowCriteriaInAutoFilterRow = true,
                                AllowConditionalFormattingMenu = true,
                                EditSettings = new DevExpress.Xpf.Editors.Settings.DateEditSettings { DisplayFormat = !string.IsNullOrEmpty(col.displayformat) ? col.displayformat : "dd/MM/yyyy" }
                            });

                        }
                        else
                        {
                            // All other types are filtered with begins-with on display text. The
                            // editor's MaxWidth matches the column's.
                            gridControl.Columns.Add(new GridColumn
                            {
                                FieldName = col.libelle,
                                Header = col.caption,
                                AutoFilterCriteria = DevExpress.Data.Filtering.Helpers.ClauseType.BeginsWith,
                                ColumnFilterMode = ColumnFilterMode.DisplayText,

                                MinWidth = col.minlargeur > 0 ? col.minlargeur : 100,
                                MaxWidth = col.maxlargeur > col.minlargeur ? col.maxlargeur : col.minlargeur,
                                Width = new GridColumnWidth(100, GridColumnUnitType.Auto),
                                ShowCriteriaInAutoFilterRow = true,
                                AllowConditionalFormattingMenu = true,
                                EditSettings = new TextEditSettings { MaxWidth = col.maxlargeur > col.minlargeur ? col.maxlargeur : col.minlargeur, HorizontalContentAlignment = DevExpress.Xpf.Editors.Settings.EditSettingsHorizontalAlignment.Default }
                            });
                        }
                    }
                    gridControl.RefreshData();

                    if (master.showsummary)
                    {
                        // The row count is attached to the first column not flagged istotal. For
                        // columns A (not total), B (total) and C (total), the count goes under A
                        // and sums go under B and C. If every column is a total, no count is
                        // added.
                        var firstsum = columns.Where(x => !x.istotal)?.FirstOrDefault();
                        if (firstsum != null)
                        {
                            gridControl.TotalSummary.Add(new GridSummaryItem { SummaryType = DevExpress.Data.SummaryItemType.Count, FieldName = firstsum.libelle, DisplayFormat = "{0}" });
                        }
                        foreach (var summarycolum in columns.Where(x => x.istotal))
                        {
                            // Each total column gets a sum, using its displayformat or the same
                            // three-decimal default as the decimal editor.
                            gridControl.TotalSummary.Add(new GridSummaryItem { SummaryType = DevExpress.Data.SummaryItemType.Sum, FieldName = summarycolum.libelle, DisplayFormat = !string.IsNullOrEmpty(summarycolum.displayformat) ? summarycolum.displayformat : "{0:### ### ##0.000}" });
                        }
                    }
                    if (master.allowSorting)
                    {
                        var mytri = master.masterviewtrie;
                        if (mytri != null)
                        {
                            // Any existing sort is cleared before the stored sort entries are
                            // added, in ordree order. Only the exact string "Ascending" sorts
                            // ascending; any other tritype, including null, sorts descending.
                            gridControl.ClearSorting();
                            foreach (var tri in mytri.OrderBy(x => x.ordree))
                            {
                                GridSortInfo sortInfo = new GridSortInfo(tri.libelle, tri.tritype == "Ascending" ? ListSortDirection.Ascending : ListSortDirection.Descending);
                                gridControl.SortInfo.Add(sortInfo);
                            }
                        }
                    }
                    if (gridControl.Columns.Count > 0)
                    {
                        // Pins the first column to the left edge so it stays visible during
                        // horizontal scrolling.
                        gridControl.Columns[0].Fixed = DevExpress.Xpf.Grid.FixedStyle.Left;

                    }
                }
            }
            catch (Exception e)
            {
            }
        }
        /// <summary>
        /// Shows the progress dialog, ensures the columns exist, reads the filtered rows, merges
        /// them per product when the first grouping choice is "Produit", and binds the result to
        /// the grid. Any exception goes to a message box, and the dialog is closed afterwards in
        /// both cases.
        /// </summary>
        private void Afficher(object obj)
        {
            try
            {
                pb = new ProgressDialog();
                pb.SetProgressProprity(1, 100, false);

                pb.Show();
                pb.UpdateProgress(10);
                // Columns are built before any rows are bound, so the first run shows the stored
                // layout.
                initcolumns();
                var prod = new List<int>();
                var forn = new List<int>();
                var famillue = new List<int>();
                var sousf = new List<int>();
                var distsiteid = new List<int>();
                bool issite = true;
                // Each selected object is cast to site. An element of another type throws, and the
                // outer catch reports it in the message box.
                if (Selectedsites != null)
                {
                    distsiteid = new List<int>();
                    foreach (site item in Selectedsites)
                    {
                        distsiteid.Add(item.siteid);
                    }
                }
                // The site filter is dropped when nothing is selected or every site is selected.
                // With 3 sites, selecting 3 means no filter, while selecting 2 restricts rows to
                // those 2 siteids.
                if (distsiteid.Count == 0 || distsiteid.Count == sites.Count)
                {
                    issite = false;
                }
                DateTime? vdatedeb = datedebut != null ? datedebut.Value : null;
                DateTime? vdatefin = datefin != null ? datefin.Value : null;

                // A null EditValue gives id 0 and a null label, which means no grouping at that
                // level.
                int indicateurid = comboindicateur.EditValue != null ? (comboindicateur.EditValue as indicateurstat).id : 0;
                int indicateurid2 = comboindicateur2.EditValue != null ? (comboindicateur2.EditValue as indicateurstat).id : 0;
                string choixgroupage = comboindicateur.EditValue != null ? (comboindicateur.EditValue as indicateurstat).libelle : null;
                string groupage2 = comboindicateur2.EditValue != null ? (comboindicateur2.EditValue as indicateurstat).libelle : null;
                pb.UpdateProgress(20);
                // Each conditional stands for "no condition" when its bound is null or the site
                // filter is off, so one query covers every combination of filters. Sorting is by
                // the date part of dateproposition only, so this query does not set the order of
                // rows within one day.
                var Listedet1 = mycontext.vpropositionachats.AsNoTracking().Where(x => 1 == 1 && (datedebut != null ? (x.dateproposition >= vdatedeb) : 1 == 1) && (datefin != null ? (x.dateproposition <= vdatefin) : 1 == 1) && (issite ? distsiteid.Contains(x.siteid) : 1 == 1)).OrderBy(x => x.dateproposition.Date).ToList();
                pb.UpdateProgress(30);
                var Listdet = Listedet1.ToList();
                // Merging happens only when the first choice is id 1 ("Produit"). Any other first
                // choice binds the rows ungrouped, whatever the second choice is.
                if (indicateurid > 0)
                {
                    if (indicateurid == 1)
                    {
                        // A second choice that is 0, or the same as the first, falls to the
                        // product-only merge below.
                        if (indicateurid2 > 0 && indicateurid2 != indicateurid)
                        {
                            if (indicateurid2 == 2)
                            {
                                // Rows sharing a product and supplier are merged: quantities asked
                                // are summed, while every descriptive field, including site, date
                                // and stock, is taken from the first row of the group. For
                                // example, two rows asking 3 and 5 of the same product from one
                                // supplier become one row asking 8 with the first row's stock.
                                // qtevalide is summed as well.
                                Listdet = Listdet.GroupBy(x => new { x.produitid, x.fournisseurid })
                                    .Select(x => new vpropositionachat
                                    {
                                        produitid = x.FirstOrDefault().produitid,
                                        produitcode = x.FirstOrDefault().produitcode,
                                        produitlibelle = x.FirstOrDefault().produitlibelle,
                                        libelle = x.FirstOrDefault().produitlibelle,
                                        libelle2 = x.FirstOrDefault().fournisseurlibelle,
                                        sitelibelle = x.FirstOrDefault().sitelibelle,
                                        dateproposition = x.FirstOrDefault().dateproposition,
                                        datecreation = x.FirstOrDefault().datecreation,
                                        fournisseurlibelle = x.FirstOrDefault().fournisseurlibelle,
                                        famillelibelle = x.FirstOrDefault().famillelibelle,
                                        sousfamillelibelle = x.FirstOrDefault().sousfamillelibelle,
                                        categorylibelle = x.FirstOrDefault().categorylibelle,
                                        category4libelle = x.FirstOrDefault().category4libelle,
                                        category2libelle = x.FirstOrDefault().category2libelle,
                                        category3libelle = x.FirstOrDefault().category3libelle,
                                        reference = x.FirstOrDefault().reference,
                                        qtedemande = x.Sum(j => j.qtedemande),
                                        qtevalide = x.Sum(j => j.qtevalide),
                                        qtestock = x.FirstOrDefault().qtestock
                                    }).ToList();

                            }
                            else if (indicateurid2 == 3)
                            {
                                Listdet = Listdet.GroupBy(x => new { x.produitid, x.category2id })
                                  .Select(x => new vpropositionachat
                                  {


                                  }).ToList();

                            }
                            else if (indicateurid2 == 4)
                            {

                                Listdet = Listdet.GroupBy(x => new { x.produitid, x.sousfamilleid })
                                    .Select(x => new vpropositionachat
                                    {


                                    }).ToList();
                            }
                            else if (indicateurid2 == 5)
                            {

                                Listdet = Listdet.GroupBy(x => new { x.produitid, x.familleid })
                                    .Select(x => new vpropositionachat
                                    {


                                    }).ToList();
                            }
                            else if (indicateurid2 == 6)
                            {
                                Listdet = Listdet.GroupBy(x => new { x.produitid, x.categoryid })
                                    .Select(x => new vpropositionachat
                                    {


                                    }).ToList();
                            }
                            else if (indicateurid2 == 7)
                            {
                                Listdet = Listdet.GroupBy(x => new { x.produitid, x.category4id })
                                    .Select(x => new vpropositionachat
                                    {


                                    }).ToList();
                            }
                        }
                        else
                        {
                            // One row per product, with qtedemande and qtevalide summed. For
                            // example, rows for one product from two sites asking 2, 4 and 6
                            // become one row asking 12 that carries the first row's site and
                            // supplier. Unlike the product-and-supplier merge, libelle2 is not set
                            // here.
                            Listdet = Listdet
                                .GroupBy(x => new { x.produitid })
                                .Select(x => new vpropositionachat
                                {
                                    produitid = x.FirstOrDefault().produitid,
                                    produitcode = x.FirstOrDefault().produitcode,
                                    produitlibelle = x.FirstOrDefault().produitlibelle,
                                    libelle = x.FirstOrDefault().produitlibelle,
                                    sitelibelle = x.FirstOrDefault().sitelibelle,
                                    dateproposition = x.FirstOrDefault().dateproposition,
                                    datecreation = x.FirstOrDefault().datecreation,
                                    fournisseurlibelle = x.FirstOrDefault().fournisseurlibelle,
                                    famillelibelle = x.FirstOrDefault().famillelibelle,
                                    sousfamillelibelle = x.FirstOrDefault().sousfamillelibelle,
                                    categorylibelle = x.FirstOrDefault().categorylibelle,
                                    category4libelle = x.FirstOrDefault().category4libelle,
                                    category2libelle = x.FirstOrDefault().category2libelle,
                                    category3libelle = x.FirstOrDefault().category3libelle,
                                    reference = x.FirstOrDefault().reference,
                                    qtedemande = x.Sum(j => j.qtedemande),
                                    qtevalide = x.Sum(j => j.qtevalide),
                                    qtestock = x.FirstOrDefault().qtestock
                                }).ToList();
                        }
                    }
                }

                // The rows are published through Listedets, which raises PropertyChanged, and are
                // also assigned directly to the grid's ItemsSource.
                Listedets = new ObservableCollection<vpropositionachat>(Listdet);
                pb.UpdateProgress(50);
                gridControl.ItemsSource = Listedets;
                pb.UpdateProgress(60);
                pb.UpdateProgress(100);
            }
            catch (Exception e)
            {
                DXMessageBox.Show(e.Message);
            }
            // Runs after both success and a caught error, so the dialog is closed either way.
            if (pb != null)
            {
                pb.Close();
            }
        }
        ObservableCollection<vpropositionachat>? _Listedets;
        /// <summary>
        /// Rows currently shown, replaced as a whole on each run of Afficher.
        /// </summary>
        public ObservableCollection<vpropositionachat>? Listedets
        {
            get
            {
                try
                {
                    return _Listedets;
                }
                catch (Exception e)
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
        List<Object>? selectedsites;
        /// <summary>
        /// Objects chosen in the site selector. Afficher casts each one to site and reads its
        /// siteid.
        /// </summary>
        public List<Object>? Selectedsites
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
        ObservableCollection<site>? _sites;
        /// <summary>
        /// All sites, read untracked on first access and kept afterwards. Afficher compares the
        /// selection count against this list's count to decide whether to filter by site.
        /// </summary>
        public ObservableCollection<site>? sites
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
                catch (Exception e)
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
        /// <summary>
        /// Entry point for loading data. Any exception that escapes Afficher is ignored here.
        /// </summary>
        private void bafficher_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Afficher(null);
            }
            catch (Exception v)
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

        /// <summary>
        /// Creates a layout editor for "propositionachatView", sets this control as its
        /// ParentViewModel, and opens it as a detail tab through the main menu.
        /// </summary>
        private void btconfig_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var Viewname = "EditMasterpropositionachatView";
                var myviewmodel = detailMasterViewModel.Create(null, "propositionachatView", Viewname);
                myviewmodel.ParentViewModel = this;
                EditMasterView ite = new EditMasterView(null) { DataContext = myviewmodel };
                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(ite, "MasterViewpropositionachat", Viewname));
            }
            catch (Exception o)
            {
            }
        }

        private void btprint3_Click(object sender, RoutedEventArgs e)
        {

        }

        private void betat_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Builds a list of (FieldName, Header) pairs from the table view's visible columns, and
        /// gives it and the live grid to a new export window, which is then shown. A column with a
        /// null Header throws at ToString, and the message box reports it.
        /// </summary>
        private void btexport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var exportinfo = new exportinfo("propositionachat");
                var gridcontrol1 = gridControl;
                var cols = TableView.VisibleColumns;
                var mydata = new List<exportdata>();
                foreach (GridColumn col in cols)
                {
                    mydata.Add(new exportdata { colonne = col.FieldName, libelle = col.Header.ToString() });
                }
                exportinfo.gridControl2.ItemsSource = mydata;
                var mydatasource = TableView.DataContext;
                exportinfo.gridcontrolfinal = gridcontrol1;
                exportinfo.Show();
            }
            catch (Exception o)
            {
                DXMessageBox.Show(o.Message);
            }
        }

        private void gridControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }
    }
}
