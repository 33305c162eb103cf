/*
 * Code-behind for a WPF user control that edits the detail lines (detinventaire) of one inventory
 * in a DevExpress grid, with an inventaireViewModel as DataContext doing the loading, adding and
 * printing. On Loaded, initcolumns builds the grid's columns, summaries and sort order from the
 * masterview records of class "detailinventaireView", and first creates a default class and view
 * when none exist. Entry goes from barcode or product lookup to quantity: Enter keys move focus,
 * call the view model's add methods and reset the entry row through focusnewrow. Edited stockreel
 * cells and the lists from the import and terminal dialogs are written straight to detinventaires,
 * each through its own short-lived departmentContext and transaction, after which the view model
 * reloads the grid. The view model is cached in MyDataContext, and handlers that find it null read
 * it again from DataContext, while the configuration queries share the lazily created mycontext.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Data.Filtering.Helpers;
using DevExpress.Utils;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views
{
    public partial class InventaireView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for mycontext. It stays null until the getter first runs, and the getter
        /// then keeps the created context for the life of the control.
        /// </summary>
        private departmentContext _context;
        /// <summary>
        /// View model cached from DataContext by the constructor. It is null when DataContext is
        /// not yet set at that point, which is why the handlers that use it read DataContext again
        /// when they find it null.
        /// </summary>
        private inventaireViewModel MyDataContext;
        /// <summary>
        /// Backing field for Columns. It is assigned only through the setter, so that
        /// PropertyChanged is raised.
        /// </summary>
        private ObservableCollection<Column> _Columns;
        /// <summary>
        /// Progress dialog that btimport_Click and btterminal_Click create anew for each confirmed
        /// import. Both close it in their catch and finally blocks, and the field keeps the last
        /// instance between calls.
        /// </summary>
        private ProgressDialog pb;

        /// <summary>
        /// Shared context for the read-only configuration lookups in initcolumns and Affectcolumns.
        /// The getter creates a departmentContext on first use, and assigning a new one replaces it
        /// and notifies bindings. Every SaveChanges and raw SQL write in this control runs on a
        /// separate departmentContext, so nothing tracked here is saved by them.
        /// </summary>
        public departmentContext mycontext
        {
            get { return _context ?? (_context = new departmentContext()); }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }

        /// <summary>
        /// Raised by the mycontext and Columns setters.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The null-conditional call does nothing when no handler is attached.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Any failure while loading the XAML or reading the settings is shown in a message box
        /// instead of propagating, and the lines after the failing one are skipped.
        /// </summary>
        public InventaireView()
        {
            try
            {
                InitializeComponent();
                // Only a user whose userdroitid is 1 sees btrecalcul. For everyone else the button
                // is Hidden, which, unlike Collapsed, keeps its layout space.
                btrecalcul.Visibility = mydbinit.CurrentUser.userdroitid == 1 ? Visibility.Visible : Visibility.Hidden;
                // The as cast yields null when DataContext is unset or of another type. The later
                // handlers cover that case by reading DataContext again.
                MyDataContext = DataContext as inventaireViewModel;
                // Hiding the barcode label matches focusnewrow, which sends focus to the product
                // lookup instead of the barcode box under the same setting.
                lbbarcode.Visibility = mydbinit.hidebarcodeinventaire ? Visibility.Collapsed : Visibility.Visible;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Column collection exposed for binding. Affectcolumns assigns it a new empty collection
        /// and raises the notification, while the grid columns themselves are added to
        /// gridControl.Columns.
        /// </summary>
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
                RaisePropertyChanged("Columns");
            }
        }

        /// <summary>
        /// Enter in the barcode box moves focus to the next element and then asks the view model to
        /// filter by the typed barcode. Other keys reach the box unchanged. Marking Enter as
        /// handled keeps the bubbling KeyDown from being acted on again by handlers on ancestor
        /// elements.
        /// </summary>
        private void barcode_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Next);
                    // Nothing is filtered when no UIElement holds keyboard focus, but the key is
                    // still marked handled below.
                    if (Keyboard.FocusedElement is UIElement element)
                    {
                        element.Focus();
                        element.MoveFocus(request);
                        (DataContext as inventaireViewModel).filterBarcode2(barcode.Text);
                    }
                    e.Handled = true;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds the grid columns from stored configuration, but only while the grid has none, so
        /// a second Loaded event does not add them twice. It looks up the masterview records of
        /// class "detailinventaireView" and uses the first one's id. When there are none and the
        /// masterviewclasse row is also missing, it inserts that class and a public standard view,
        /// then looks again. When views are missing but the class row exists, viewid stays 0 and
        /// Affectcolumns is called with 0. Any exception ends the method silently.
        /// </summary>
        private void initcolumns()
        {
            try
            {
                if (gridControl.Columns == null || !gridControl.Columns.Any())
                {
                    List<masterview> views = mydbinit.GetListMasterview("detailinventaireView", mycontext);
                    int viewid = 0;
                    if (!views.Any())
                    {
                        // AsNoTracking keeps this existence check out of mycontext's change
                        // tracker.
                        if (mycontext.masterviewclasses.AsNoTracking().Where(x => x.libelle == "detailinventaireView").FirstOrDefault() == null)
                        {
                            try
                            {
                                // A separate context saves the two new rows, so its SaveChanges
                                // cannot flush anything tracked by mycontext.
                                using (departmentContext context = new departmentContext())
                                {
                                    context.masterviewclasses.Add(new masterviewclasse
                                    {
                                        libelle = "detailinventaireView",
                                        tablename = "detinventaire",
                                        titre = "Détails Inventaire",
                                        isvisible = true
                                    });
                                    context.masterviews.Add(new masterview
                                    {
                                        classename = "detailinventaireView",
                                        libelle = "Standard",
                                        standard = true,
                                        ispublic = true,
                                        showcriteria = true,
                                        showsummary = true,
                                        allowfiltermulticolumn = true,
                                        allowresizecolumn = true,
                                        allowSorting = true
                                    });
                                    context.SaveChanges();
                                }
                            }
                            catch (Exception)
                            {
                            }
                            // This second lookup runs whether or not the inserts above succeeded.
                            // If it still finds no view, viewid stays 0.
                            views = mydbinit.GetListMasterview("detailinventaireView", mycontext);
                            if (views != null && views.Any())
                            {
                                viewid = views.FirstOrDefault().masterviewid;
                            }
                        }
                    }
                    else
                    {
                        // When the class has several views, the first one in the list returned by
                        // GetListMasterview is used.
                        viewid = views.FirstOrDefault().masterviewid;
                    }
                    // Example: on a database with neither the class nor a view, the inserts above
                    // create the "Standard" view, and its new masterviewid is passed here.
                    Affectcolumns(viewid, "detailinventaireView");
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Applies one masterview configuration to the grid in this order: search panel and filter
        /// options, one GridColumn per visible masterviewdet in ordree order, total summaries, sort
        /// order, and a fixed first column. Columns and summaries are appended, not replaced, while
        /// sorting is cleared first, so calling this on a grid that already has columns adds a
        /// second set. A null view leaves the grid unchanged. Any exception stops the method where
        /// it occurs and keeps the steps done before it.
        /// </summary>
        public void Affectcolumns(int viewid, string classename)
        {
            try
            {
                masterview view = mydbinit.GetMasterview(classename, viewid, mycontext);
                if (view == null)
                {
                    return;
                }

                gridControl.View.ShowSearchPanelMode = view.allowfiltermulticolumn ? ShowSearchPanelMode.Always : ShowSearchPanelMode.Never;
                // Maps the stored position code: 0 to Center, 1 to Stretch, 2 to Right, and any
                // other value, such as 3 or -1, to Left.
                gridControl.View.SearchPanelHorizontalAlignment =
                    view.filtermulticolumnposition == 0 ? HorizontalAlignment.Center :
                    view.filtermulticolumnposition == 1 ? HorizontalAlignment.Stretch :
                    view.filtermulticolumnposition == 2 ? HorizontalAlignment.Right :
                    HorizontalAlignment.Left;
                // The lines after this assume the grid's view is a TableView. With another view
                // type tableView is null, the next access throws, and the outer catch ends the
                // method before any column is added.
                TableView tableView = gridControl.View as TableView;
                // A set hidefilterrow hides the auto-filter row, while showsummary and
                // allowresizecolumn map directly onto the view.
                tableView.ShowAutoFilterRow = !view.hidefilterrow;
                tableView.ShowTotalSummary = view.showsummary;
                tableView.AllowResizing = view.allowresizecolumn;

                // Detail rows that are not visible are skipped, and the rest keep their ordree
                // sequence, which sets the column order. AsNoTracking means the width corrections
                // below change only these in-memory copies, not the database.
                List<masterviewdet> details = mycontext.masterviewdets.AsNoTracking()
                    .Where(x => x.masterviewid == viewid && x.visible == true)
                    .OrderBy(x => x.ordree)
                    .ToList();

                Columns = new ObservableCollection<Column>();
                foreach (masterviewdet det in details)
                {
                    // A zero or negative minimum width becomes 100.
                    if (det.minlargeur <= 0)
                    {
                        det.minlargeur = 100;
                    }
                    // After the correction above, minWidth always equals minlargeur. The maximum
                    // is maxlargeur only when it exceeds that minimum. Example: minlargeur 0 and
                    // maxlargeur 80 give 100 and 100, a column fixed at 100; minlargeur 120 and
                    // maxlargeur 300 give a column between 120 and 300.
                    double minWidth = det.minlargeur > 0 ? det.minlargeur : 100;
                    double maxWidth = det.maxlargeur > det.minlargeur ? det.maxlargeur : det.minlargeur;

                    if (det.coltype == "System.Int64")
                    {
                        // Each column gets a star width of 100, so the visible columns share the
                        // free width equally within their own minimum and maximum. Int64 fields
                        // filter by exact match on the displayed text.
                        gridControl.Columns.Add(new GridColumn
                        {
                            FieldName = det.libelle,
                            Header = det.caption,
                            AutoFilterCriteria = ClauseType.Equals,
                            ColumnFilterMode = ColumnFilterMode.DisplayText,
                            MinWidth = minWidth,
                            MaxWidth = maxWidth,
                            Width = new GridColumnWidth(100d, GridColumnUnitType.Star),
                            ShowCriteriaInAutoFilterRow = true,
                            AllowConditionalFormattingMenu = true,
                            EditSettings = new TextEditSettings { HorizontalContentAlignment = EditSettingsHorizontalAlignment.Default }
                        });
                    }
                    else if (det.coltype == "System.Decimal")
                    {
                        // The stockreel column is the only one this method explicitly makes
                        // editable, and TableView_ValidateCell checks and stores its edits.
                        // Without a stored displayformat, decimals use a three-decimal pattern,
                        // and filtering works on the underlying values.
                        if (det.libelle == "stockreel")
                        {
                            gridControl.Columns.Add(new GridColumn
                            {
                                FieldName = det.libelle,
                                Header = det.caption,
                                AutoFilterCriteria = ClauseType.Equals,
                                ColumnFilterMode = ColumnFilterMode.Value,
                                MinWidth = minWidth,
                                MaxWidth = maxWidth,
                                Width = new GridColumnWidth(100d, GridColumnUnitType.Star),
                                ShowCriteriaInAutoFilterRow = true,
                                AllowConditionalFormattingMenu = true,
                                AllowEditing = DefaultBoolean.True,
                                EditSettings = new SpinEditSettings { DisplayFormat = !string.IsNullOrEmpty(det.displayformat) ? det.displayformat : "{0:### ### ##0.000}" }
                            });
                        }
                        else
                        {
                            // Other decimal columns get the same editor and default format,
                            // without the explicit AllowEditing setting.
                            gridControl.Columns.Add(new GridColumn
                            {
                                FieldName = det.libelle,
                                Header = det.caption,
                                AutoFilterCriteria = ClauseType.Equals,
                                ColumnFilterMode = ColumnFilterMode.Value,
                                MinWidth = minWidth,
                                MaxWidth = maxWidth,
                                Width = new GridColumnWidth(100d, GridColumnUnitType.Star),
                                ShowCriteriaInAutoFilterRow = true,
                                AllowConditionalFormattingMenu = true,
                                EditSettings = new SpinEditSettings { DisplayFormat = !string.IsNullOrEmpty(det.displayformat) ? det.displayformat : "{0:### ### ##0.000}" }
                            });
                        }
                    }
                    else if (det.coltype == "System.Boolean")
                    {
                        // Booleans use a two-state check box, and a null value is shown as false.
                        gridControl.Columns.Add(new GridColumn
                        {
                            FieldName = det.libelle,
                            Header = det.caption,
                            AutoFilterCriteria = ClauseType.Equals,
                            MinWidth = minWidth,
                            MaxWidth = maxWidth,
                            Width = new GridColumnWidth(100d, GridColumnUnitType.Star),
                            ShowCriteriaInAutoFilterRow = true,
                            AllowConditionalFormattingMenu = true,
                            EditSettings = new CheckEditSettings { IsThreeState = false, NullValue = false }
                        });
                    }
                    else if (det.coltype == "System.DateTime")
                    {
                        // Dates filter on their displayed text and use the dd/MM/yyyy pattern when
                        // no displayformat is stored.
                        gridControl.Columns.Add(new GridColumn
                        {
                            FieldName = det.libelle,
                            Header = det.caption,
                            ColumnFilterMode = ColumnFilterMode.DisplayText,
                            MinWidth = minWidth,
                            MaxWidth = maxWidth,
                            Width = new GridColumnWidth(100d, GridColumnUnitType.Star),
                            ShowCriteriaInAutoFilterRow = true,
                            AllowConditionalFormattingMenu = true,
                            EditSettings = new DateEditSettings { DisplayFormat = !string.IsNullOrEmpty(det.displayformat) ? det.displayformat : "dd/MM/yyyy" }
                        });
                    }
                    else
                    {
                        // Every other coltype, strings included, becomes a text column whose
                        // auto-filter row matches values that begin with the typed text.
                        gridControl.Columns.Add(new GridColumn
                        {
                            FieldName = det.libelle,
                            Header = det.caption,
                            AutoFilterCriteria = ClauseType.BeginsWith,
                            ColumnFilterMode = ColumnFilterMode.DisplayText,
                            MinWidth = minWidth,
                            MaxWidth = maxWidth,
                            Width = new GridColumnWidth(100d, GridColumnUnitType.Star),
                            ShowCriteriaInAutoFilterRow = true,
                            AllowConditionalFormattingMenu = true,
                            EditSettings = new TextEditSettings
                            {
                                MaxWidth = maxWidth,
                                HorizontalContentAlignment = EditSettingsHorizontalAlignment.Default
                            }
                        });
                    }
                }
                gridControl.RefreshData();

                // The count goes on the first visible column not marked istotal, and a sum goes on
                // each istotal column. Example: details code, libelle and stockreel, with only
                // stockreel marked istotal, give a row count under code and the stockreel total,
                // formatted with its displayformat or the three-decimal default.
                if (view.showsummary)
                {
                    masterviewdet countColumn = details.Where(x => !x.istotal).FirstOrDefault();
                    if (countColumn != null)
                    {
                        gridControl.TotalSummary.Add(new GridSummaryItem
                        {
                            SummaryType = DevExpress.Data.SummaryItemType.Count,
                            FieldName = countColumn.libelle,
                            DisplayFormat = "{0}"
                        });
                    }
                    foreach (masterviewdet totalColumn in details.Where(x => x.istotal))
                    {
                        gridControl.TotalSummary.Add(new GridSummaryItem
                        {
                            SummaryType = DevExpress.Data.SummaryItemType.Sum,
                            FieldName = totalColumn.libelle,
                            DisplayFormat = !string.IsNullOrEmpty(totalColumn.displayformat) ? totalColumn.displayformat : "{0:### ### ##0.000}"
                        });
                    }
                }

                // The view's masterviewtrie entries replace any existing sort, in ordree order. A
                // tritype of exactly "Ascending" sorts up, and any other value sorts down. A null
                // list leaves the current sorting in place.
                if (view.allowSorting)
                {
                    List<masterviewtrie> sorts = view.masterviewtrie;
                    if (sorts != null)
                    {
                        gridControl.ClearSorting();
                        foreach (masterviewtrie sort in sorts.OrderBy(x => x.ordree))
                        {
                            gridControl.SortInfo.Add(new GridSortInfo(sort.libelle, sort.tritype == "Ascending" ? ListSortDirection.Ascending : ListSortDirection.Descending));
                        }
                    }
                }

                // Pinning the first column to the left keeps it in view when the grid scrolls
                // horizontally.
                if (gridControl.Columns.Count > 0)
                {
                    gridControl.Columns[0].Fixed = FixedStyle.Left;
                }
            }
            catch (Exception)
            {
            }
        }

        private void LayoutItem_KeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Enter in the quantity box adds the current entry. With the barcode box empty it calls
        /// ajouterproduit, otherwise Addproduit, so the barcode text decides which view-model path
        /// runs. The entry row is then reset for the next product.
        /// </summary>
        private void myqte_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    inventaireViewModel vm = DataContext as inventaireViewModel;
                    if (string.IsNullOrEmpty(barcode.Text))
                    {
                        vm.ajouterproduit();
                    }
                    else
                    {
                        vm.Addproduit();
                    }
                    focusnewrow();
                    e.Handled = true;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns keyboard focus to the barcode box without clearing it.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            barcode.Focus();
        }

        private void TableView_CustomCellAppearance(object sender, CustomCellAppearanceEventArgs e)
        {
        }

        private void TableView_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
        }

        private void TableView_CellValueChanging(object sender, CellValueChangedEventArgs e)
        {
        }

        private void TableView_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Returns the quantity of a product at a site as of just before dateaffectation, by adding
        /// signed quantities from each movement table: issues are negated at their query, receipts
        /// stay positive, and validated inventory lines add their ecart. Each sum is its own
        /// database query with a strict earlier-than date test, so movements on the date itself are
        /// left out. Any exception yields 0. Example: 5 from detcbls, 20 from detfbls and a
        /// validated inventory ecart of -2 give -5 + 20 - 2 = 13.
        /// </summary>
        private decimal getstockactuel(long prodid, int siteid, DateTime dateaffectation, long? prod2id = 0L)
        {
            decimal stockactuel = default(decimal);
            try
            {
                // A null or zero prod2id turns off the produit2id filter in the queries below, so
                // all variants of the product are counted.
                long produit2id = prod2id.HasValue ? prod2id.Value : 0L;
                int Mysiteid = siteid;
                using (departmentContext context = new departmentContext())
                {
                    decimal livraisonsclients = -context.detcbls
                        .Where(x => x.produitid == prodid && (produit2id > 0L ? x.produit2id == produit2id : true) && x.siteid == Mysiteid && x.cbl.cbldate < dateaffectation)
                        .Sum(x => x.qte);
                    decimal ventestickets = -context.detctickets
                        .Where(x => x.produitid == prodid && (produit2id > 0L ? x.produit2id == produit2id : true) && x.siteid == Mysiteid && x.retour == false && x.cticket.cticketdate < dateaffectation)
                        .Sum(x => x.qte);
                    decimal retourstickets = context.detctickets
                        .Where(x => x.produitid == prodid && (produit2id > 0L ? x.produit2id == produit2id : true) && x.siteid == Mysiteid && x.retour == true && x.cticket.cticketdate < dateaffectation)
                        .Sum(x => x.qte);
                    // facturesclients counts only lines without a detcblid. facturesfournisseurs,
                    // avoirsclients and avoirsfournisseurs likewise skip lines that carry a
                    // detfblid, detcbrid or detfbrid.
                    decimal facturesclients = -context.detcfactures
                        .Where(x => x.produitid == prodid && (produit2id > 0L ? x.produit2id == produit2id : true) && x.detcblid == null && x.siteid == Mysiteid && x.cfacture.cfacturedate < dateaffectation)
                        .Sum(x => x.qte);
                    decimal receptionsfournisseurs = context.detfbls
                        .Where(x => x.produitid == prodid && (produit2id > 0L ? x.produit2id == produit2id : true) && x.siteid == Mysiteid && x.fbl.fbldate < dateaffectation)
                        .Sum(x => x.qte);
                    decimal facturesfournisseurs = context.detffactures
                        .Where(x => x.produitid == prodid && (produit2id > 0L ? x.produit2id == produit2id : true) && x.detfblid == null && x.siteid == Mysiteid && x.ffacture.ffacturedate < dateaffectation)
                        .Sum(x => x.qte);
                    decimal retoursclients = context.detcbrs
                        .Where(x => x.produitid == prodid && (produit2id > 0L ? x.produit2id == produit2id : true) && x.siteid == Mysiteid && x.cbr.cbrdate < dateaffectation)
                        .Sum(x => x.qte);
                    decimal retoursfournisseurs = -context.detfbrs
                        .Where(x => x.produitid == prodid && (produit2id > 0L ? x.produit2id == produit2id : true) && x.siteid == Mysiteid && x.fbr.fbrdate < dateaffectation)
                        .Sum(x => x.qte);
                    decimal avoirsclients = context.detcavoirs
                        .Where(x => x.produitid == prodid && (produit2id > 0L ? x.produit2id == produit2id : true) && x.detcbrid == null && x.siteid == Mysiteid && x.cavoir.cavoirdate < dateaffectation)
                        .Sum(x => x.qte);
                    decimal avoirsfournisseurs = -context.detfavoirs
                        .Where(x => x.produitid == prodid && (produit2id > 0L ? x.produit2id == produit2id : true) && x.detfbrid == null && x.siteid == Mysiteid && x.favoir.favoirdate < dateaffectation)
                        .Sum(x => x.qte);
                    decimal sorties = -context.detbonsorties
                        .Where(x => x.produitid == prodid && (produit2id > 0L ? x.produit2id == produit2id : true) && x.siteid == Mysiteid && x.bonsortie.bonsortiedate < dateaffectation)
                        .Sum(x => x.qte);
                    decimal entrees = context.detbonentrees
                        .Where(x => x.produitid == prodid && (produit2id > 0L ? x.produit2id == produit2id : true) && x.siteid == Mysiteid && x.bonentree.bonentreedate < dateaffectation)
                        .Sum(x => x.qte);
                    // detbontransferts is read twice: lines whose siteid is this site are
                    // subtracted, and lines whose siterecepteurid is this site are added. A
                    // transfer line with both fields equal to this site therefore nets to zero.
                    decimal transfertssortants = -context.detbontransferts
                        .Where(x => x.produitid == prodid && (produit2id > 0L ? x.produit2id == produit2id : true) && x.siteid == Mysiteid && x.bontransfert.bontransfertdate < dateaffectation)
                        .Sum(x => x.qte);
                    decimal transfertsentrants = context.detbontransferts
                        .Where(x => x.produitid == prodid && (produit2id > 0L ? x.produit2id == produit2id : true) && x.siterecepteurid == Mysiteid && x.bontransfert.bontransfertdate < dateaffectation)
                        .Sum(x => x.qte);
                    // Only validated inventory lines count, and they contribute their ecart rather
                    // than a quantity.
                    decimal inventaires = context.detinventaires
                        .Where(x => x.produitid == prodid && (produit2id > 0L ? x.produit2id == produit2id : true) && x.siteid == Mysiteid && x.validee == true && x.dateaffectaion < dateaffectation)
                        .Sum(x => x.ecart);
                    // The production, consommation and emballages sums consider only confirmed
                    // rows and ignore produit2id. Production divides qtereel by qteunitaire when
                    // that is positive: qtereel 50 with qteunitaire 10 adds 5, and with
                    // qteunitaire 0 it adds 50.
                    decimal production = context.fichesuiveuses
                        .Where(x => x.confirme && x.produitid == prodid && x.siteid == Mysiteid && x.fichesuiveusedate < dateaffectation)
                        .Sum(x => x.qtereel / (x.qteunitaire > 0m ? x.qteunitaire : 1m));
                    decimal consommation = -context.fichesuiveusedets
                        .Where(x => x.confirme && x.produitid == prodid && x.siteid == Mysiteid && x.fichesuiveuse.fichesuiveusedate < dateaffectation)
                        .Sum(x => x.qtereel);
                    decimal emballages = -context.emballages
                        .Where(x => x.confirme && x.produitid == prodid && x.siteid == Mysiteid && x.fichesuiveuse.fichesuiveusedate < dateaffectation)
                        .Sum(x => x.qte);
                    // The chiffrage term is subtracted only when mydbinit.ischiffrage is set, and
                    // then only for rows with a positive qteprod whose produitcmpid is this
                    // product. Otherwise it is zero.
                    decimal chiffrage;
                    if (!mydbinit.ischiffrage)
                    {
                        chiffrage = decimal.Zero;
                    }
                    else
                    {
                        chiffrage = -context.vdetficheprodchiffrages
                            .Where(x => x.produitcmpid == prodid && x.siteid == Mysiteid && x.ficheproddate < dateaffectation && x.qteprod > 0m)
                            .Sum(x => x.qteprod);
                    }
                    // The total simply adds the terms, so each term's sign is fixed where it is
                    // computed above.
                    return chiffrage + livraisonsclients + ventestickets + retourstickets + facturesclients + receptionsfournisseurs
                        + facturesfournisseurs + avoirsclients + retoursclients + retoursfournisseurs + avoirsfournisseurs + sorties
                        + transfertssortants + transfertsentrants + entrees + inventaires + production + consommation + emballages;
                }
            }
            catch (Exception)
            {
            }
            // Reached only when an exception skipped the return above, so the result is 0.
            return stockactuel;
        }

        /// <summary>
        /// Validates an edit in any column whose field name starts with "stockreel" and writes it
        /// to the database at once. An edit on a validated row is rejected. Otherwise ecart is
        /// recomputed from the row's stockactuelle, and the line is updated by raw SQL in its own
        /// transaction. The in-memory row then gets the new values and its three valuations.
        /// Example: stockactuelle 12 and an entered 15 give ecart 3; with pamp 2.5 that is
        /// valeurecart 7.5 and valeurstock 37.5.
        /// </summary>
        private void TableView_ValidateCell(object sender, GridCellValidationEventArgs e)
        {
            try
            {
                if (!e.Column.FieldName.StartsWith("stockreel"))
                {
                    return;
                }
                // The cast requires the editor to supply a boxed decimal. Anything else throws and
                // is reported by the outer catch.
                decimal value = (decimal)e.Value;
                detinventaire row = (detinventaire)e.Row;
                // A validated row keeps its stored count: the cell edit is refused and nothing is
                // written.
                if (row.validee)
                {
                    e.IsValid = false;
                    return;
                }
                // Apart from stockreel and ecart, the values written below are read back from the
                // row, so the update keeps stockactuelle, qteav and dateaffectaion as the row
                // already holds them.
                decimal stockactuelle = row.stockactuelle;
                decimal stockreel = value;
                decimal ecart = stockreel - stockactuelle;
                long detinventaireid = row.detinventaireid;
                long produitid = row.produitid;
                long? produit2id = row.produit2id;
                DateTime dateaffectation = row.dateaffectaion;
                decimal qteav = row.qteav;
                using (departmentContext context = new departmentContext())
                {
                    try
                    {
                        context.Database.BeginTransaction();
                        // When mydbinit.Istaillecouleur is set, the row is also matched on
                        // produit2id. ExecuteSqlRaw turns the {n} placeholders into database
                        // parameters rather than pasting the values into the SQL text.
                        if (mydbinit.Istaillecouleur)
                        {
                            context.Database.ExecuteSqlRaw(
                                "update detinventaires set stockreel={0},ecart={1},stockactuelle={2},qteav={3},dateaffectaion={4} where inventaireid={5} and  produitid={6} and produit2id={7} and detinventaireid={8}",
                                stockreel, ecart, stockactuelle, qteav, dateaffectation, row.inventaireid, produitid, produit2id, detinventaireid);
                        }
                        else
                        {
                            context.Database.ExecuteSqlRaw(
                                "update detinventaires set stockreel={0},ecart={1},stockactuelle={2},qteav={3},dateaffectaion={4} where inventaireid={5} and  produitid={6}  and detinventaireid={7}",
                                stockreel, ecart, stockactuelle, qteav, dateaffectation, row.inventaireid, produitid, detinventaireid);
                        }
                        context.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        context.Database.RollbackTransaction();
                        DXMessageBox.Show(ex.Message);
                    }
                }
                // Copying the values onto the bound row lets the grid show them without reloading
                // from the database.
                row.stockreel = stockreel;
                row.ecart = ecart;
                row.stockactuelle = stockactuelle;
                row.qteav = qteav;
                row.dateaffectaion = dateaffectation;
                // Operands are rounded to six decimals before multiplying. valeurachat uses the
                // product's ttc_achat, while valeurecart and valeurstock use pamp when it is
                // positive, else dernachat. Example: stockreel 4 with pamp 0 and dernachat 3 gives
                // valeurstock 12.
                row.valeurachat = decimal.Round(row.stockreel, 6) * decimal.Round(row.produit.ttc_achat, 6);
                row.valeurecart = decimal.Round(row.ecart, 6) * decimal.Round(row.produit.pamp > decimal.Zero ? row.produit.pamp : row.produit.dernachat, 6);
                row.valeurstock = decimal.Round(row.stockreel, 6) * decimal.Round(row.produit.pamp > decimal.Zero ? row.produit.pamp : row.produit.dernachat, 6);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show("Erreur", ex.Message);
            }
        }

        /// <summary>
        /// Acts only when mydbinit.Istaillecouleur is set. Picking a product opens the editmultiple
        /// dialog modally with the inventory's dateouverture, the chosen product, the inventory id
        /// and the site, unless the inventory is already validated. Editmultiple_Closed reloads the
        /// grid once the dialog shuts.
        /// </summary>
        private void lookproduct_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mydbinit.Istaillecouleur)
                {
                    inventaireViewModel vm = DataContext as inventaireViewModel;
                    if (vm != null && vm.Entity.validee)
                    {
                        return;
                    }
                    editmultiple dialog = new editmultiple(vm.Entity.dateouverture, 99, vm.Myproduitid, vm.Entity.inventaireid, true, true, vm.Mysiteid, vm.Entity.dateouverture, 0, null, false, null);
                    // The Closed handler must be attached before ShowDialog, because ShowDialog
                    // blocks until the dialog has closed.
                    dialog.Closed += Editmultiple_Closed;
                    dialog.ShowDialog();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reloads the grid through the view model after the editmultiple dialog closes, so the
        /// lines shown match the database again.
        /// </summary>
        private void Editmultiple_Closed(object sender, EventArgs e)
        {
            try
            {
                inventaireViewModel vm = DataContext as inventaireViewModel;
                if (vm != null)
                {
                    vm.remplirgrid();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sets the view up once the control is loaded, but only when DataContext is an
        /// inventaireViewModel. initcolumns does nothing if columns already exist. For an inventory
        /// that is not new, combostock is set from ispartiel using the same mapping as
        /// combostock_SelectedIndexChanged (index 0 for partial, 1 otherwise), and the entry row is
        /// reset with focus on the barcode box or product lookup.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                inventaireViewModel vm = DataContext as inventaireViewModel;
                if (vm != null)
                {
                    initcolumns();
                    if (!vm.IsNew())
                    {
                        combostock.SelectedIndex = vm.Entity.ispartiel ? 0 : 1;
                        focusnewrow();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// btfonction1, btfonction2 and the print buttons only forward to the view model. Those
        /// that use MyDataContext first fill it from DataContext when it is still null; a null view
        /// model then throws, and the exception is swallowed.
        /// </summary>
        private void btfonction1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MyDataContext == null)
                {
                    MyDataContext = DataContext as inventaireViewModel;
                }
                MyDataContext.Import();
            }
            catch (Exception)
            {
            }
        }

        private void btfonction2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MyDataContext == null)
                {
                    MyDataContext = DataContext as inventaireViewModel;
                }
                MyDataContext.Miseajour(null);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The four print buttons differ only in the string passed to Print, "0" to "3". btprint0
        /// and btprint1 read DataContext each time and skip a null view model, while btprint2 and
        /// btprint3 use MyDataContext.
        /// </summary>
        private void btprint0_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                inventaireViewModel vm = DataContext as inventaireViewModel;
                if (vm != null)
                {
                    vm.Print("0");
                }
            }
            catch (Exception)
            {
            }
        }

        private void btprint1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                inventaireViewModel vm = DataContext as inventaireViewModel;
                if (vm != null)
                {
                    vm.Print("1");
                }
            }
            catch (Exception)
            {
            }
        }

        private void btprint2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MyDataContext == null)
                {
                    MyDataContext = DataContext as inventaireViewModel;
                }
                MyDataContext.Print("2");
            }
            catch (Exception)
            {
            }
        }

        private void btprint3_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MyDataContext == null)
                {
                    MyDataContext = DataContext as inventaireViewModel;
                }
                MyDataContext.Print("3");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Opens the non-modal exportinfo window with one exportdata entry per visible column,
        /// holding its FieldName and header text, and hands the window the grid itself. TableView
        /// here is the named view element, not the type. A column with a null Header makes ToString
        /// throw, and the message is shown.
        /// </summary>
        private void btexport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                exportinfo export = new exportinfo("inventaire");
                GridControl grid = gridControl;
                IList<GridColumn> visibleColumns = TableView.VisibleColumns;
                List<exportdata> columns = new List<exportdata>();
                foreach (GridColumn column in visibleColumns)
                {
                    columns.Add(new exportdata { colonne = column.FieldName, libelle = column.Header.ToString() });
                }
                export.gridControl2.ItemsSource = columns;
                export.gridcontrolfinal = grid;
                export.Show();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Imports counted quantities from the import dialog into the current inventory; a new
        /// inventory is skipped. After the dialog is confirmed, all journalproduit items are
        /// handled in one transaction. For each item the product is looked up, its current stock at
        /// the site is read, and its inventory line is either updated by raw SQL, adding qte to
        /// stockreel, or created with stockreel = qte. When the view model reports IsGlobal, a
        /// second transaction adds lines for stock records the inventory lacks and recomputes each
        /// ecart. The grid is reloaded at the end.
        /// </summary>
        private void btimport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MyDataContext == null)
                {
                    MyDataContext = DataContext as inventaireViewModel;
                }
                if (MyDataContext.IsNew())
                {
                    return;
                }
                // The site is read once from the inventory and used for every stock lookup and new
                // line below.
                int Mysiteid = MyDataContext.Entity.siteid;
                import dialog = new import(99);
                bool? result = dialog.ShowDialog();
                // Progress starts at 10, with a maximum of the item count plus 10, and moves by
                // one per item. Example: 5 items give a maximum of 15 and positions 10 to 14.
                int progress = 10;
                bool isGlobal = MyDataContext.IsGlobal;
                if (result.HasValue && result.Value)
                {
                    using (departmentContext context = new departmentContext())
                    {
                        try
                        {
                            pb = new ProgressDialog();
                            pb.SetProgressProprity(1d, mycalcul.Count<journalproduit>(dialog.Mydataimport) + 10, false);
                            pb.Show();
                            pb.UpdateProgress(10d);
                            context.Database.BeginTransaction();
                            // SaveChanges runs per item inside the open transaction, so a later
                            // item finds lines added by an earlier one, and nothing is committed
                            // until the loop ends. A product repeated in the list therefore goes
                            // to the update branch the second time.
                            foreach (journalproduit item in dialog.Mydataimport)
                            {
                                pb.UpdateProgress(progress);
                                if (mydbinit.Istaillecouleur)
                                {
                                    produit2 myprod = context.produit2s.AsNoTracking()
                                        .Where(x => x.produitid == item.produitid && (mydbinit.Istaillecouleur ? x.produit2id == item.produit2id : true))
                                        .FirstOrDefault();
                                    // A product with no stock row at the site is treated as having
                                    // 0 in stock.
                                    decimal stockqte = default(decimal);
                                    if (myprod != null)
                                    {
                                        stock2 stock = context.stock2s.AsNoTracking()
                                            .Where(x => x.produitid == myprod.produitid && x.produit2id == myprod.produit2id && x.siteid == Mysiteid)
                                            .FirstOrDefault();
                                        if (stock != null)
                                        {
                                            stockqte = stock.qtestock;
                                        }
                                    }
                                    else
                                    {
                                        // An unknown article stops the whole import. Returning
                                        // before the commit leaves the transaction uncommitted,
                                        // the finally block closes the progress dialog, and the
                                        // remplirgrid call at the end of the method is skipped.
                                        DXMessageBox.Show("Information", "Article " + item.produitlibelle + " Inexistant", MessageBoxButton.OK);
                                        return;
                                    }
                                    decimal qte = item.qte;
                                    detinventaire existing = context.detinventaires
                                        .Where(x => x.inventaireid == MyDataContext.Entity.inventaireid && x.produitid == item.produitid && (mydbinit.Istaillecouleur ? x.produit2id == item.produit2id : true))
                                        .FirstOrDefault();
                                    // For an existing line, stockactuelle is replaced by the
                                    // current stock, qte is added to the stored stockreel, and
                                    // ecart is set from stockreel + qte - stockactuelle in the
                                    // same statement.
                                    if (existing != null)
                                    {
                                        context.Database.ExecuteSqlRaw(
                                            "update detinventaires set stockactuelle={0},stockreel=stockreel+{1},ecart=stockreel+{1}-{0} where  produitid = {2} and produit2id={3} and detinventaireid={4}",
                                            stockqte, qte, myprod.produitid, myprod.produit2id, existing.detinventaireid);
                                    }
                                    else
                                    {
                                        produit prod = context.produits.Where(x => x.produitid == myprod.produitid).FirstOrDefault();
                                        // A new line takes the imported qte as both stockreel and
                                        // qtesaisie, sets ecart = qte - stock, uses the
                                        // inventory's site and dateouverture, and copies its price
                                        // fields from the produit row. Example: qte 3 against a
                                        // stock of 9 gives ecart -6.
                                        context.detinventaires.Add(new detinventaire
                                        {
                                            produitid = myprod.produitid,
                                            produit2id = myprod.produit2id,
                                            stockactuelle = stockqte,
                                            stockreel = qte,
                                            qtesaisie = qte,
                                            ecart = qte - stockqte,
                                            siteid = MyDataContext.Entity.siteid,
                                            dateaffectaion = MyDataContext.Entity.dateouverture,
                                            pointer = true,
                                            validee = false,
                                            inventaireid = MyDataContext.Entity.inventaireid,
                                            htachat = prod.ht_achat,
                                            htvente = prod.ht_vente,
                                            ttcachat = prod.ttc_achat,
                                            ttcvente = prod.ttc_vente,
                                            pamp = prod.pamp,
                                            dernachat = prod.dernachat
                                        });
                                    }
                                    pb.UpdateProgress(progress);
                                    context.SaveChanges();
                                }
                                else
                                {
                                    // Without mydbinit.Istaillecouleur, products, stock rows and
                                    // lines are matched on produitid alone, and new lines do not
                                    // set produit2id or qtesaisie.
                                    produit myprod = context.produits.AsNoTracking()
                                        .Where(x => x.produitid == item.produitid)
                                        .FirstOrDefault();
                                    decimal stockqte = default(decimal);
                                    if (myprod != null)
                                    {
                                        stock stock = context.stocks.AsNoTracking()
                                            .Where(x => x.produitid == myprod.produitid && x.siteid == Mysiteid)
                                            .FirstOrDefault();
                                        if (stock != null)
                                        {
                                            stockqte = stock.qtestock;
                                        }
                                    }
                                    else
                                    {
                                        DXMessageBox.Show("Information", "Article " + item.produitlibelle + " Inexistant", MessageBoxButton.OK);
                                        return;
                                    }
                                    decimal qte = item.qte;
                                    detinventaire existing = context.detinventaires
                                        .Where(x => x.inventaireid == MyDataContext.Entity.inventaireid && x.produitid == item.produitid)
                                        .FirstOrDefault();
                                    if (existing != null)
                                    {
                                        context.Database.ExecuteSqlRaw(
                                            "update detinventaires set stockactuelle={0},stockreel=stockreel+{1},ecart=stockreel+{1}-{0} where  produitid = {2}  and detinventaireid={3}",
                                            stockqte, qte, myprod.produitid, existing.detinventaireid);
                                    }
                                    else
                                    {
                                        context.detinventaires.Add(new detinventaire
                                        {
                                            produitid = myprod.produitid,
                                            stockactuelle = stockqte,
                                            stockreel = qte,
                                            ecart = qte - stockqte,
                                            siteid = MyDataContext.Entity.siteid,
                                            dateaffectaion = MyDataContext.Entity.dateouverture,
                                            pointer = true,
                                            validee = false,
                                            inventaireid = MyDataContext.Entity.inventaireid,
                                            htachat = myprod.ht_achat,
                                            htvente = myprod.ht_vente,
                                            ttcachat = myprod.ttc_achat,
                                            ttcvente = myprod.ttc_vente,
                                            pamp = myprod.pamp,
                                            dernachat = myprod.dernachat
                                        });
                                    }
                                    context.SaveChanges();
                                }
                                progress++;
                            }
                            context.Database.CommitTransaction();
                        }
                        catch (Exception ex)
                        {
                            context.Database.RollbackTransaction();
                            DXMessageBox.Show(ex.Message);
                        }
                    }
                    // For a global inventory, each stock record at the site that has no line in
                    // this inventory gets one counted at zero: stockreel 0, qteav equal to
                    // qtestock, and ecart equal to -qtestock. Example: a stock of 7 that was not
                    // imported gives stockreel 0 and ecart -7.
                    if (isGlobal)
                    {
                        using (departmentContext context = new departmentContext())
                        {
                            try
                            {
                                context.Database.BeginTransaction();
                                if (mydbinit.Istaillecouleur)
                                {
                                    // Lines are matched on produit2id alone, cast to long. The set
                                    // stays a query, so the Contains test is sent to the database
                                    // as part of the stock query.
                                    IQueryable<long> lookuinv = context.detinventaires
                                        .Where(x => x.inventaireid == MyDataContext.Entity.inventaireid && x.siteid == Mysiteid)
                                        .Select(x => (long)x.produit2id)
                                        .Distinct();
                                    IQueryable<stock2> missingStocks = context.stock2s
                                        .Where(x => x.siteid == Mysiteid && !lookuinv.Contains(x.produit2id));
                                    if (missingStocks != null && missingStocks.Any())
                                    {
                                        // All products are loaded once, so each new line's prices
                                        // come from memory rather than from a query per stock row.
                                        List<produit> produits = context.produits.ToList();
                                        foreach (stock2 dd in missingStocks)
                                        {
                                            produit prod = produits.Where(x => x.produitid == dd.produitid).FirstOrDefault();
                                            context.detinventaires.Add(new detinventaire
                                            {
                                                produitid = dd.produitid,
                                                produit2id = dd.produit2id,
                                                stockactuelle = dd.qtestock,
                                                stockreel = decimal.Zero,
                                                ecart = -dd.qtestock,
                                                pointer = false,
                                                validee = false,
                                                siteid = Mysiteid,
                                                inventaireid = MyDataContext.Entity.inventaireid,
                                                dateaffectaion = MyDataContext.Entity.dateouverture,
                                                qteav = dd.qtestock,
                                                htachat = prod.ht_achat,
                                                htvente = prod.ht_vente,
                                                ttcachat = prod.ttc_achat,
                                                ttcvente = prod.ttc_vente,
                                                pamp = dd.produit.pamp,
                                                dernachat = prod.dernachat
                                            });
                                        }
                                        context.SaveChanges();
                                    }
                                }
                                else
                                {
                                    // Here stock rows are filtered on the inventory's siteid, and
                                    // products are loaded only where they have no line yet, which
                                    // covers the produitid of each missing stock row.
                                    IQueryable<long> lookuinv = context.detinventaires
                                        .Where(x => x.inventaireid == MyDataContext.Entity.inventaireid && x.siteid == Mysiteid)
                                        .Select(x => x.produitid)
                                        .Distinct();
                                    IQueryable<stock> missingStocks = context.stocks
                                        .Where(x => x.siteid == MyDataContext.Entity.siteid && !lookuinv.Contains(x.produitid));
                                    List<produit> produits = context.produits
                                        .Where(x => !lookuinv.Contains(x.produitid))
                                        .ToList();
                                    if (missingStocks != null && missingStocks.Any())
                                    {
                                        foreach (stock dd in missingStocks)
                                        {
                                            produit prod = produits.Where(x => x.produitid == dd.produitid).FirstOrDefault();
                                            // In this branch the added lines are written checked
                                            // but unvalidated, while the size-and-colour branch
                                            // writes them unvalidated and unchecked.
                                            context.detinventaires.Add(new detinventaire
                                            {
                                                produitid = dd.produitid,
                                                produit2id = dd.produit2id,
                                                stockactuelle = dd.qtestock,
                                                stockreel = decimal.Zero,
                                                ecart = -dd.qtestock,
                                                pointer = true,
                                                validee = false,
                                                siteid = Mysiteid,
                                                inventaireid = MyDataContext.Entity.inventaireid,
                                                dateaffectaion = MyDataContext.Entity.dateouverture,
                                                qteav = dd.qtestock,
                                                htachat = prod.ht_achat,
                                                htvente = prod.ht_vente,
                                                ttcachat = prod.ttc_achat,
                                                ttcvente = prod.ttc_vente,
                                                pamp = prod.pamp,
                                                dernachat = prod.dernachat
                                            });
                                        }
                                        context.SaveChanges();
                                    }
                                }
                                // After the additions, ecart is recomputed as stockreel -
                                // stockactuelle for every line of this inventory at the site,
                                // including the lines the import updated.
                                context.SaveChanges();
                                context.Database.ExecuteSqlRaw(
                                    "update detinventaires set ecart=stockreel-stockactuelle where inventaireid={0} and siteid={1}",
                                    MyDataContext.Entity.inventaireid, Mysiteid);
                                context.SaveChanges();
                                context.Database.CommitTransaction();
                            }
                            catch (Exception ex)
                            {
                                context.Database.RollbackTransaction();
                                DXMessageBox.Show(ex.Message);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors outside the inner transactions, such as from the dialog or the progress
                // window, end up here and are shown in a PrettyMessageBox. The finally block then
                // closes the progress dialog again.
                if (pb != null)
                {
                    pb.Close();
                }
                Pretty.PrettyMessageBox.Show("Problème d'import ", ex.Message, ex);
            }
            finally
            {
                if (pb != null)
                {
                    pb.Close();
                }
            }
            // Reached after the import and also after a caught error, so the grid is reloaded from
            // the database that the separate contexts wrote to.
            MyDataContext.remplirgrid();
        }

        /// <summary>
        /// Index 0, or -1 when nothing is selected, marks the inventory as partial, and any higher
        /// index clears IsPartiel. This is the reverse of the mapping UserControl_Loaded applies
        /// from ispartiel.
        /// </summary>
        private void combostock_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                inventaireViewModel vm = DataContext as inventaireViewModel;
                if (combostock.SelectedIndex <= 0)
                {
                    if (vm != null)
                    {
                        vm.IsPartiel = true;
                    }
                }
                else if (vm != null)
                {
                    vm.IsPartiel = false;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Follows the same flow as btimport_Click, but takes the lines from terminaldataView,
        /// which receives the inventory id, the inventory entity and the site. A confirmed dialog
        /// supplies detterminaldata items in Detailbls. The product lookup, stock read,
        /// update-or-add and global completion match the import, and the outermost catch drops any
        /// error that escapes the inner handler.
        /// </summary>
        private void btterminal_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                try
                {
                    if (MyDataContext == null)
                    {
                        MyDataContext = DataContext as inventaireViewModel;
                    }
                    if (MyDataContext.IsNew())
                    {
                        return;
                    }
                    int Mysiteid = MyDataContext.Entity.siteid;
                    terminaldataView dialog = new terminaldataView(MyDataContext.Entity.inventaireid, 0L, MyDataContext.Entity, Mysiteid, 0);
                    bool? result = dialog.ShowDialog();
                    bool isGlobal = MyDataContext.IsGlobal;
                    if (result.HasValue && result.Value)
                    {
                        using (departmentContext context = new departmentContext())
                        {
                            try
                            {
                                pb = new ProgressDialog();
                                pb.SetProgressProprity(1d, mycalcul.Count<detterminaldata>(dialog.Detailbls) + 10, false);
                                pb.Show();
                                pb.UpdateProgress(10d);
                                // Progress starts at 10 and advances by 10 per item, against a
                                // maximum of the item count plus 10.
                                int progress = 10;
                                context.Database.BeginTransaction();
                                foreach (detterminaldata item in dialog.Detailbls)
                                {
                                    pb.UpdateProgress(progress);
                                    if (mydbinit.Istaillecouleur)
                                    {
                                        produit2 myprod = context.produit2s.AsNoTracking()
                                            .Where(x => x.produitid == item.produitid && (mydbinit.Istaillecouleur ? x.produit2id == item.produit2id : true))
                                            .FirstOrDefault();
                                        decimal stockqte = default(decimal);
                                        if (myprod != null)
                                        {
                                            stock2 stock = context.stock2s.AsNoTracking()
                                                .Where(x => x.produitid == myprod.produitid && x.produit2id == myprod.produit2id && x.siteid == Mysiteid)
                                                .FirstOrDefault();
                                            if (stock != null)
                                            {
                                                stockqte = stock.qtestock;
                                            }
                                        }
                                        else
                                        {
                                            DXMessageBox.Show("Information", "Article " + item.produitlibelle + " Inexistant", MessageBoxButton.OK);
                                            // As in the import, an unknown article ends the method
                                            // before the commit and before the grid reload.
                                            return;
                                        }
                                        decimal qte = item.qte;
                                        detinventaire existing = context.detinventaires
                                            .Where(x => x.inventaireid == MyDataContext.Entity.inventaireid && x.produitid == item.produitid && (mydbinit.Istaillecouleur ? x.produit2id == item.produit2id : true))
                                            .FirstOrDefault();
                                        if (existing != null)
                                        {
                                            context.Database.ExecuteSqlRaw(
                                                "update detinventaires set stockactuelle={0},stockreel=stockreel+{1},ecart=stockreel+{1}-{0} where  produitid = {2} and produit2id={3} and detinventaireid={4}",
                                                stockqte, qte, myprod.produitid, myprod.produit2id, existing.detinventaireid);
                                        }
                                        else
                                        {
                                            produit prod = context.produits.Where(x => x.produitid == myprod.produitid).FirstOrDefault();
                                            context.detinventaires.Add(new detinventaire
                                            {
                                                produitid = myprod.produitid,
                                                produit2id = myprod.produit2id,
                                                stockactuelle = stockqte,
                                                stockreel = qte,
                                                qtesaisie = qte,
                                                ecart = qte - stockqte,
                                                siteid = MyDataContext.Entity.siteid,
                                                dateaffectaion = MyDataContext.Entity.dateouverture,
                                                pointer = true,
                                                validee = false,
                                                inventaireid = MyDataContext.Entity.inventaireid,
                                                htachat = prod.ht_achat,
                                                htvente = prod.ht_vente,
                                                ttcachat = prod.ttc_achat,
                                                ttcvente = prod.ttc_vente,
                                                pamp = prod.pamp,
                                                dernachat = prod.dernachat
                                            });
                                        }
                                        pb.UpdateProgress(1d);
                                        context.SaveChanges();
                                    }
                                    else
                                    {
                                        produit myprod = context.produits.AsNoTracking()
                                            .Where(x => x.produitid == item.produitid)
                                            .FirstOrDefault();
                                        decimal stockqte = default(decimal);
                                        if (myprod != null)
                                        {
                                            stock stock = context.stocks.AsNoTracking()
                                                .Where(x => x.produitid == myprod.produitid && x.siteid == Mysiteid)
                                                .FirstOrDefault();
                                            if (stock != null)
                                            {
                                                stockqte = stock.qtestock;
                                            }
                                        }
                                        else
                                        {
                                            DXMessageBox.Show("Information", "Article " + item.produitlibelle + " Inexistant", MessageBoxButton.OK);
                                            return;
                                        }
                                        decimal qte = item.qte;
                                        detinventaire existing = context.detinventaires
                                            .Where(x => x.inventaireid == MyDataContext.Entity.inventaireid && x.produitid == item.produitid)
                                            .FirstOrDefault();
                                        if (existing != null)
                                        {
                                            context.Database.ExecuteSqlRaw(
                                                "update detinventaires set stockactuelle={0},stockreel=stockreel+{1},ecart=stockreel+{1}-{0} where  produitid = {2}  and detinventaireid={3}",
                                                stockqte, qte, myprod.produitid, existing.detinventaireid);
                                        }
                                        else
                                        {
                                            context.detinventaires.Add(new detinventaire
                                            {
                                                produitid = myprod.produitid,
                                                stockactuelle = stockqte,
                                                stockreel = qte,
                                                ecart = qte - stockqte,
                                                siteid = MyDataContext.Entity.siteid,
                                                dateaffectaion = MyDataContext.Entity.dateouverture,
                                                pointer = true,
                                                validee = false,
                                                inventaireid = MyDataContext.Entity.inventaireid,
                                                htachat = myprod.ht_achat,
                                                htvente = myprod.ht_vente,
                                                ttcachat = myprod.ttc_achat,
                                                ttcvente = myprod.ttc_vente,
                                                pamp = myprod.pamp,
                                                dernachat = myprod.dernachat
                                            });
                                        }
                                        context.SaveChanges();
                                    }
                                    progress += 10;
                                }
                                context.Database.CommitTransaction();
                            }
                            catch (Exception ex)
                            {
                                context.Database.RollbackTransaction();
                                DXMessageBox.Show(ex.Message);
                            }
                        }
                        // Completes a global inventory with zero-counted lines and a full ecart
                        // recompute, exactly as btimport_Click does.
                        if (isGlobal)
                        {
                            using (departmentContext context = new departmentContext())
                            {
                                try
                                {
                                    context.Database.BeginTransaction();
                                    if (mydbinit.Istaillecouleur)
                                    {
                                        IQueryable<long> lookuinv = context.detinventaires
                                            .Where(x => x.inventaireid == MyDataContext.Entity.inventaireid && x.siteid == Mysiteid)
                                            .Select(x => (long)x.produit2id)
                                            .Distinct();
                                        IQueryable<stock2> missingStocks = context.stock2s
                                            .Where(x => x.siteid == Mysiteid && !lookuinv.Contains(x.produit2id));
                                        if (missingStocks != null && missingStocks.Any())
                                        {
                                            List<produit> produits = context.produits.ToList();
                                            foreach (stock2 dd in missingStocks)
                                            {
                                                produit prod = produits.Where(x => x.produitid == dd.produitid).FirstOrDefault();
                                                context.detinventaires.Add(new detinventaire
                                                {
                                                    produitid = dd.produitid,
                                                    produit2id = dd.produit2id,
                                                    stockactuelle = dd.qtestock,
                                                    stockreel = decimal.Zero,
                                                    ecart = -dd.qtestock,
                                                    pointer = false,
                                                    validee = false,
                                                    siteid = Mysiteid,
                                                    inventaireid = MyDataContext.Entity.inventaireid,
                                                    dateaffectaion = MyDataContext.Entity.dateouverture,
                                                    qteav = dd.qtestock,
                                                    htachat = prod.ht_achat,
                                                    htvente = prod.ht_vente,
                                                    ttcachat = prod.ttc_achat,
                                                    ttcvente = prod.ttc_vente,
                                                    pamp = dd.produit.pamp,
                                                    dernachat = prod.dernachat
                                                });
                                            }
                                            context.SaveChanges();
                                        }
                                    }
                                    else
                                    {
                                        IQueryable<long> lookuinv = context.detinventaires
                                            .Where(x => x.inventaireid == MyDataContext.Entity.inventaireid && x.siteid == Mysiteid)
                                            .Select(x => x.produitid)
                                            .Distinct();
                                        IQueryable<stock> missingStocks = context.stocks
                                            .Where(x => x.siteid == MyDataContext.Entity.siteid && !lookuinv.Contains(x.produitid));
                                        List<produit> produits = context.produits
                                            .Where(x => !lookuinv.Contains(x.produitid))
                                            .ToList();
                                        if (missingStocks != null && missingStocks.Any())
                                        {
                                            foreach (stock dd in missingStocks)
                                            {
                                                produit prod = produits.Where(x => x.produitid == dd.produitid).FirstOrDefault();
                                                context.detinventaires.Add(new detinventaire
                                                {
                                                    produitid = dd.produitid,
                                                    produit2id = dd.produit2id,
                                                    stockactuelle = dd.qtestock,
                                                    stockreel = decimal.Zero,
                                                    ecart = -dd.qtestock,
                                                    pointer = true,
                                                    validee = false,
                                                    siteid = Mysiteid,
                                                    inventaireid = MyDataContext.Entity.inventaireid,
                                                    dateaffectaion = MyDataContext.Entity.dateouverture,
                                                    qteav = dd.qtestock,
                                                    htachat = prod.ht_achat,
                                                    htvente = prod.ht_vente,
                                                    ttcachat = prod.ttc_achat,
                                                    ttcvente = prod.ttc_vente,
                                                    pamp = prod.pamp,
                                                    dernachat = prod.dernachat
                                                });
                                            }
                                            context.SaveChanges();
                                        }
                                    }
                                    context.SaveChanges();
                                    context.Database.ExecuteSqlRaw(
                                        "update detinventaires set ecart=stockreel-stockactuelle where inventaireid={0} and siteid={1}",
                                        MyDataContext.Entity.inventaireid, Mysiteid);
                                    context.SaveChanges();
                                    context.Database.CommitTransaction();
                                }
                                catch (Exception ex)
                                {
                                    context.Database.RollbackTransaction();
                                    DXMessageBox.Show(ex.Message);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (pb != null)
                    {
                        pb.Close();
                    }
                    Pretty.PrettyMessageBox.Show("Problème d'import ", ex.Message, ex);
                }
                finally
                {
                    if (pb != null)
                    {
                        pb.Close();
                    }
                }
                // Reloads the grid after the terminal lines are written or an error has been
                // reported.
                MyDataContext.remplirgrid();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Resets the entry row: no product selected, an empty barcode, quantity 1, and focus on
        /// the product lookup when the barcode entry is hidden or on the barcode box otherwise. It
        /// runs after each add, on Escape, when an existing inventory is loaded, and from btcreer.
        /// </summary>
        private void focusnewrow()
        {
            try
            {
                lookproduct.EditValue = null;
                barcode.Text = "";
                myqte.Value = decimal.One;
                if (mydbinit.hidebarcodeinventaire)
                {
                    lookproduct.Focus();
                }
                else
                {
                    barcode.Focus();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Enter acts like Tab across the entry fields. When the focused element's Tag is "tgqte",
        /// Enter instead resets the entry row and returns without marking the key handled. Escape
        /// also resets the entry row.
        /// </summary>
        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Next);
                    if (Keyboard.FocusedElement is UIElement element)
                    {
                        try
                        {
                            // Elements without a string tag give null here and fall through to
                            // MoveFocus.
                            string tag = element.GetValue(FrameworkElement.TagProperty) as string;
                            if (tag != null && tag == "tgqte")
                            {
                                focusnewrow();
                                return;
                            }
                        }
                        catch (Exception)
                        {
                        }
                        element.MoveFocus(request);
                    }
                    e.Handled = true;
                }
                else if (e.Key == Key.Escape)
                {
                    focusnewrow();
                }
            }
            catch (Exception)
            {
            }
        }

        private void SimpleButton_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Calls the view model's ajouterproduit. The finally block resets the entry row even when
        /// the add throws.
        /// </summary>
        private void badd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                (DataContext as inventaireViewModel).ajouterproduit();
            }
            catch (Exception)
            {
            }
            finally
            {
                focusnewrow();
            }
        }

        private void buttonbuscar_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Only resets the entry row and moves focus to its first field.
        /// </summary>
        private void btcreer_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                focusnewrow();
            }
            catch (Exception)
            {
            }
        }
    }
}
