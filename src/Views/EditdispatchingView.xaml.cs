/*
 * Shows one product's dispatching rows in a pivot grid with one group of columns per destination
 * site, lets the user edit transfer quantities and source sites, and saves them as dispatching
 * headers and details. The constructor loads the rows, the sites to show, and the window title
 * with any promotion discount. Window_Loaded then builds the pivot layout, and pivotGrid_Loaded
 * attaches the editing manager that bsave_Click reads from. Modeid switches between a layout with
 * four calculations per site, including an editable source column (mode 0), and a layout with
 * three (mode 1). bsave_Click and bsave2_Click each save inside one database transaction and close
 * the window when the save succeeds. bsave_Click also copies the results back into the parent
 * dispatchingView.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Syncfusion.PivotAnalysis.Base;
using Syncfusion.Windows.Controls.Grid;
using Syncfusion.Windows.Controls.PivotGrid;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour EditdispatchingView.xaml
    /// </summary>
    public partial class EditdispatchingView : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for mycontext. It stays null until the property is first read.
        /// </summary>
        private Model.departmentContext _context;
        public Model.departmentContext mycontext
        {
            get
            {
                // Creates the context lazily on first read, and the constructor's queries run on
                // it. Both save handlers open their own short-lived contexts instead of using this
                // one.
                return _context ?? (_context = new Model.departmentContext());
            }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }
        #region proprités
        public event PropertyChangedEventHandler PropertyChanged;
        private DevExpress.Spreadsheet.Worksheet WorksheetSource;
        /// <summary>
        /// Backing field of Listedets. The getter replaces a null value with an empty collection.
        /// </summary>
        private ObservableCollection<dispatchingdata> _Listedets = null;
        /// <summary>
        /// Editing manager built in pivotGrid_Loaded. bsave_Click takes the edited rows from its
        /// Listedata, so the grid must have loaded before a save.
        /// </summary>
        private PivotEditingManager2 pvedit;
        /// <summary>
        /// Progress dialog shared by both save handlers. Each handler creates a new one and closes
        /// it on success and again at the end.
        /// </summary>
        private ProgressDialog pb;
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Product id and promotion code passed in by the caller. Together they select the
        /// promotion detail line in the constructor.
        /// </summary>
        private long Myproduitid { get; set; }
        /// <summary>
        /// Sites for the grid: the destinations found in the rows plus the default site, ordered by
        /// ordre. The editing manager receives this list, and bsave2_Click matches grid header
        /// names to it by siteabrege.
        /// </summary>
        private List<Model.site> listsites { get; set; }
        private int Mycodepromoid { get; set; }
        /// <summary>
        /// Parent window. bsave_Click writes the saved quantity and source site into the matching
        /// rows of its Listedets.
        /// </summary>
        private dispatchingView dispatchingView { get; set; }
        /// <summary>
        /// The code here tests for the values 0 and 1, and the value is also stored as typeid on
        /// every saved dispatching and detail. For other values, PrepareRenderCell leaves each
        /// cell's style as it is.
        /// </summary>
        public int Modeid { get; set; }
        #endregion
        #region constructeur
        /// <summary>
        /// If _data is empty, FirstOrDefault returns null at the price lookup. The resulting
        /// exception ends the constructor in its catch, after listsites is set but before the title
        /// or discount are set.
        /// </summary>
        public EditdispatchingView(long produitid, List<dispatchingdata> _data, int codepromoid, dispatchingView _window, int _modeid = 0)
        {
            try
            {
                this.InitializeComponent();
                // Binds the XAML to this window's own properties, such as Listedets.
                this.DataContext = this;
                this.dispatchingView = _window;
                this.Myproduitid = produitid;
                this.Mycodepromoid = codepromoid;
                this.Modeid = _modeid;
                // The rows go into a new observable collection, so adding or removing items here
                // leaves the caller's _data list unchanged.
                this.Listedets = new ObservableCollection<dispatchingdata>(_data);
                // Only destination sites that occur in the rows are loaded, and the default site
                // is added on top. The result is then sorted by ordre.
                List<int> distlistsites = Listedets.Select(x => x.sitedestid).Distinct().ToList();
                Model.site siteencur = mycontext.sites.Where(x => x.isdefault == true).FirstOrDefault();
                listsites = mycontext.sites.Where(x => distlistsites.Contains(x.siteid)).ToList();
                if (siteencur != null)
                    listsites.Add(siteencur);
                listsites = listsites.OrderBy(x => x.ordre).ToList();
                // Stays 0 when there is no active promotion, no matching detail line or no started
                // tier. A value of 0 keeps the discount out of the title.
                decimal tempremisepromo = 0;
                decimal prixvente = Listedets.FirstOrDefault().prixventettc;
                string temprefext = Listedets.FirstOrDefault().reference;


                DateTime dtencour = System.DateTime.Now;
                DateTime datedebut = dtencour.Date;

                // Takes the active promotion whose end date is today or later, choosing the one
                // that ends last. datedebut is today at midnight, so a promotion that ends today
                // still qualifies.
                Model.codesoldepromo codepromo = mycontext.codesoldepromos.Where(x => x.isactif == true
                && x.datefin >= datedebut).OrderByDescending(x => x.datefin).FirstOrDefault();

                if (codepromo != null)
                {
                    // The detail line is looked up by the promotion code passed to the constructor
                    // rather than by codepromo's id, and it needs at least one positive value
                    // among remise, remise2, remise3 and remise4. codepromo only supplies the tier
                    // and the start date.
                    Model.detcodesoldepromo detcodepromo = Model.detcodesoldepromo.GetdetInfo(mycontext.detcodesoldepromos.Where(x =>
                    x.codesoldepromoid == this.Mycodepromoid
                    && x.produitid == this.Myproduitid
                    && (x.remise > 0 || x.remise2 > 0 || x.remise3 > 0 || x.remise4 > 0))).FirstOrDefault();
                    if (detcodepromo != null)
                    {
                        // The latest active tier started by today is used, falling back to the
                        // base discount when that tier has none of its own. Tier 1 also needs
                        // the promotion itself to have started.
                        int palier = codepromo.Palieractif(datedebut);
                        if (palier > 1)
                        {
                            // Tiers 5, 4 and 3 read their own column, and tier 2 or any other
                            // value above 1 reads remise2. Example: tier 3 with remise3 = 0 and
                            // remise = 10 gives a 10 % discount.
                            decimal remisepalier = palier switch
                            {
                                5 => detcodepromo.remise5,
                                4 => detcodepromo.remise4,
                                3 => detcodepromo.remise3,
                                _ => detcodepromo.remise2
                            };
                            tempremisepromo = remisepalier > 0 ? remisepalier : detcodepromo.remise;
                        }
                        else if (codepromo.isactif && codepromo.datedebut <= datedebut)
                        {
                            tempremisepromo = detcodepromo.remise;
                        }
                    }
                }
                // The title uses the first row's label, reference and price. Example: a price of
                // 12.5 shows as 12.500, because the format ##0.000 always keeps three decimals.
                this.Title = Listedets.FirstOrDefault().produitlibelle + " " + temprefext + "  " + "PrixVente TTC = " + prixvente.ToString("##0.000");
                if (tempremisepromo > 0)
                {
                    // The format 0.### drops trailing zeros, so a discount of 15.50 shows as 15.5
                    // and a discount of 20 shows as 20.
                    this.Title = this.Title + "    Remise " + tempremisepromo.ToString("0.###") + " %";
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// The getter returns the existing collection, or an empty one when the backing field is
        /// null. The setter raises a change so that the binding refreshes.
        /// </summary>
        public ObservableCollection<dispatchingdata> Listedets
        {
            get
            {
                try
                {
                    if (_Listedets == null)
                        _Listedets = new ObservableCollection<dispatchingdata>();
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
                RaisePropertyChanged("Listedets");
            }
        }

        #endregion
        /// <summary>
        /// Decides per cell, at render time, whether the cell can be edited. In mode 0, columns 7
        /// and 8 and every fourth column after each are editable, which are the quantity and source
        /// columns that bsave2_Click reads at i2 - 1 and i2. In mode 1, columns 7, 10, 13 and so on
        /// are editable, following the three calculations per site.
        /// </summary>
        private void InternalGrid_PrepareRenderCell(object sender, GridPrepareRenderCellEventArgs e)
        {
            try
            {
                if (Modeid == 0)
                {
                    // Example: column 15 passes this test because (15 - 7) % 4 = 0, column 12
                    // passes the next test because (12 - 8) % 4 = 0, and column 9 fails both tests
                    // and becomes read-only.
                    if (e.Style.ColumnIndex == 7 || (e.Style.ColumnIndex > 7 && ((e.Style.ColumnIndex - 7)) % 4 == 0))
                    {
                        e.Style.ReadOnly = false;
                    }
                    else if (e.Style.ColumnIndex == 8 || (e.Style.ColumnIndex > 8 && ((e.Style.ColumnIndex - 8)) % 4 == 0))
                    {
                        e.Style.ReadOnly = false;
                    }
                    else
                    {
                        e.Style.ReadOnly = true;
                    }

                }
                else if (Modeid == 1)
                {
                    if (e.Style.ColumnIndex == 7 || (e.Style.ColumnIndex > 7 && ((e.Style.ColumnIndex - 7)) % 3 == 0))
                    {
                        e.Style.ReadOnly = false;
                    }

                    else
                    {
                        e.Style.ReadOnly = true;
                    }

                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Builds the pivot layout in code. It uses five row fields and the destination site as the
        /// only column field, so each site gets one group of calculations. Mode 0 adds EXP as a
        /// fourth calculation, which is why the column tests elsewhere step by four in mode 0 and
        /// by three in mode 1.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                PivotItem st1 = new PivotItem() { FieldHeader = "Ref", FieldMappingName = "reference", TotalHeader = "Total", ShowSubTotal = false, AllowFilter = false, AllowSort = false, AllowRunTimeGroupByField = false };
                PivotItem st2 = new PivotItem() { FieldHeader = "Couleur", FieldMappingName = "couleurlibelle", TotalHeader = "Total", ShowSubTotal = true, AllowFilter = false, AllowSort = false };
                PivotItem st3 = new PivotItem() { FieldHeader = "Taille", FieldMappingName = "taillelibelle", TotalHeader = "Total", ShowSubTotal = false, AllowFilter = false, AllowSort = false };
                PivotItem st4 = new PivotItem() { FieldHeader = "Dispo", FieldMappingName = "qtedispo", TotalHeader = "Total", Format = "n0", ShowSubTotal = false, AllowFilter = false, AllowSort = false };
                PivotItem st5 = new PivotItem() { FieldHeader = "DP", FieldMappingName = "qtestockexp", TotalHeader = "Total", Format = "#.###", ShowSubTotal = false, AllowFilter = false, AllowSort = false };
                // The destination site is the only column field, and unlike the row fields it
                // keeps sorting enabled.
                PivotItem st6 = new PivotItem() { FieldHeader = "Site", FieldMappingName = "sitedestlibelle", TotalHeader = "Total", AllowSort = true };

                this.pivotGrid.PivotRows.Add(st1);
                this.pivotGrid.PivotRows.Add(st2);
                this.pivotGrid.PivotRows.Add(st3);
                this.pivotGrid.PivotRows.Add(st4);
                this.pivotGrid.PivotRows.Add(st5);
                this.pivotGrid.PivotColumns.Add(st6);


                PivotComputationInfo st7 = new PivotComputationInfo() { CalculationName = "S", FieldHeader = "S", FieldName = "qtestockdest", Format = "#.###", SummaryType = Syncfusion.PivotAnalysis.Base.SummaryType.Sum };
                PivotComputationInfo st8 = new PivotComputationInfo() { FieldHeader = "V", CalculationName = "qtesortie", FieldName = "qtesortie", Format = "#.###", SummaryType = Syncfusion.PivotAnalysis.Base.SummaryType.Sum };
                PivotComputationInfo st9 = new PivotComputationInfo() { FieldHeader = "T", CalculationName = "T", FieldName = "qtetrans", Format = "#.###", SummaryType = Syncfusion.PivotAnalysis.Base.SummaryType.IntTotalSum };
                this.pivotGrid.PivotCalculations.Add(st7);
                this.pivotGrid.PivotCalculations.Add(st8);
                this.pivotGrid.PivotCalculations.Add(st9);
                if (Modeid == 0)
                {
                    // EXP sums sitedispid, so its total cells would add up site ids.
                    // QueryCellFormattedText blanks those totals in mode 0.
                    PivotComputationInfo st10 = new PivotComputationInfo() { FieldHeader = "EXP", CalculationName = "sitedispid", FieldName = "sitedispid", Format = "#.###", SummaryType = Syncfusion.PivotAnalysis.Base.SummaryType.IntTotalSum };
                    this.pivotGrid.PivotCalculations.Add(st10);
                }
                // The item source is assigned after all fields and calculations are in place. The
                // two grid event handlers are attached right after it.
                this.pivotGrid.ItemSource = this.Listedets;
                pivotGrid.VisualStyle = PivotGridVisualStyle.Office2019Colorful;
                pivotGrid.EnableValueEditing = true;
                pivotGrid.ShowFieldList = false;
                pivotGrid.ShowPivotValueChooser = false;
                pivotGrid.InternalGrid.PrepareRenderCell += InternalGrid_PrepareRenderCell;
                pivotGrid.InternalGrid.QueryCellFormattedText += InternalGrid_QueryCellFormattedText;
                pivotGrid.AllowDrop = false;
                this.pivotGrid.EnableUpdating = true;
                // The height limit is taken from the window's ActualHeight at the moment it loads,
                // minus 50.
                pivotGrid.MaxHeight = this.ActualHeight - 50;
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// In mode 0, each formatted-text query scans every engine row from bottom to top and every
        /// column from 8 onward. It blanks the text of total, grand total and calculation header
        /// cells in the EXP columns 8, 12, 16 and so on. Only the exact CellType values listed are
        /// matched, so a cell whose flags combine differently keeps its text. The full scan runs
        /// again for every cell that the grid queries.
        /// </summary>
        private void InternalGrid_QueryCellFormattedText(object sender, GridCellTextEventArgs e)
        {
            try
            {
                if (Modeid == 0)
                {
                    for (int i = pivotGrid.PivotEngine.RowCount - 1; i >= 0; i--)
                    {
                        for (int i2 = 8; i2 <= pivotGrid.PivotEngine.ColumnCount; i2++)
                        {
                            if (i2 == 8 || (i2 > 8 && ((i2 - 8)) % 4 == 0))
                            {
                                PivotCellInfo pivotCellInfo2 = pivotGrid.PivotEngine[i, i2];
                                if (pivotCellInfo2 != null)
                                {
                                    if (pivotCellInfo2.CellType == (Syncfusion.PivotAnalysis.Base.PivotCellType.ValueCell | Syncfusion.PivotAnalysis.Base.PivotCellType.GrandTotalCell) ||
                                    pivotCellInfo2.CellType == (Syncfusion.PivotAnalysis.Base.PivotCellType.ValueCell | Syncfusion.PivotAnalysis.Base.PivotCellType.CalculationHeaderCell) ||
                                    pivotCellInfo2.CellType == Syncfusion.PivotAnalysis.Base.PivotCellType.CalculationHeaderCell ||
                                    pivotCellInfo2.CellType == Syncfusion.PivotAnalysis.Base.PivotCellType.GrandTotalCell ||
                                    pivotCellInfo2.CellType == Syncfusion.PivotAnalysis.Base.PivotCellType.TotalCell
                                    )
                                    {
                                        pivotCellInfo2.FormattedText = "";
                                    }
                                }
                            }
                        }
                    }

                }

            }
            catch (Exception ex)
            {
            }
        }
        private void InternalGrid_CurrentCellKeyDown(object sender, GridCellKeyEventArgs args)
        {
        }
        /// <summary>
        /// Only clicks in the EXP columns (8, 12, 16 and so on) open a modal window, and ShowDialog
        /// blocks until that window closes. Clicks in other columns do nothing.
        /// </summary>
        private void PivotGrid_HyperlinkCellClick(object sender, HyperlinkCellClickEventArgs e)
        {
            try
            {
                if (e.RowColumnIndex.ColumnIndex == 8 || (e.RowColumnIndex.ColumnIndex > 8 && ((e.RowColumnIndex.ColumnIndex - 8)) % 4 == 0))
                {
                    Window window = new Window();
                    window.ShowDialog();
                }
            }
            catch (Exception ex)
            {
            }
        }
        private void gettypecolonne()
        {
        }
        /// <summary>
        /// When the current cell moves into an EXP column, the event is marked as handled. Other
        /// columns are left alone.
        /// </summary>
        private void InternalGrid_CurrentCellChanged(object sender, Syncfusion.Windows.ComponentModel.SyncfusionRoutedEventArgs args)
        {
            try
            {
                int columnpos = this.pivotGrid.InternalGrid.CurrentCell.ColumnIndex;
                if (
                    columnpos == 8 || (columnpos > 8 && ((columnpos - 8) % 4) == 0)
                    )
                {
                    args.Handled = true;
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Builds the editing manager once the grid has loaded. It receives the sites from the
        /// constructor and the same Listedets collection that the grid shows. If this step fails,
        /// pvedit stays null, and bsave_Click then fails into its outer catch, which re-enables the
        /// button.
        /// </summary>
        private void pivotGrid_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                pvedit = new PivotEditingManager2(
                      pivotGrid, listsites, this, Listedets, Modeid);
                pivotGrid.EditManager = pvedit;


            }
            catch (Exception ex)
            {
            }
        }
        private void GroupingBar_Loaded(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Returns the Couleur label from grid column 1 for a row. When that cell is empty, it
        /// searches upward, no further than row 2, and uses the nearest non-empty label. Example:
        /// row 2 = Red with rows 3 and 4 empty gives Red for row 4. It returns an empty string when
        /// nothing is found, and exceptions are passed on to the caller.
        /// </summary>
        private string getcouleurlib(int row)
        {
            try
            {
                object rowcouleurlibelle = pivotGrid.InternalGrid.Model[row, 1].CellValue;
                if (rowcouleurlibelle != null && rowcouleurlibelle.ToString() != "")
                {
                    return rowcouleurlibelle.ToString();
                }
                else
                {
                    for (int i = row; i >= 2; i--)
                    {
                        object rowcouleurlibelle2 = pivotGrid.InternalGrid.Model[i, 1].CellValue;
                        if (rowcouleurlibelle2 != null && rowcouleurlibelle2.ToString() != "")
                        {
                            return rowcouleurlibelle2.ToString();
                        }
                    }
                }
            }
            catch (Exception ee)
            {
                throw;
            }
            return "";

        }
        /// <summary>
        /// Saves the rows held by the editing manager using one new context and one transaction.
        /// SaveChanges runs after each step so later queries in the loop see earlier writes, and
        /// the rollback still undoes all of them.
        /// </summary>
        private void bsave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.bsave.IsEnabled = false;
                pb = new ProgressDialog();
                pb.SetProgressProprity(1, 100, false);
                pb.Show();
                pb.UpdateProgress(10);
                // The rows come from pvedit, so pivotGrid_Loaded must already have run. The local
                // Listedets declared below holds this list, not the window's property of the same
                // name.
                ObservableCollection<dispatchingdata> Listedet = pvedit.Listedata;
                pb.UpdateProgress(50);
                var Listedets = Listedet;
                if (Listedets != null && Listedets.Any())
                {
                    using (Model.departmentContext dbcontext = new Model.departmentContext())
                    {
                        try
                        {
                            dbcontext.Database.BeginTransaction();
                            foreach (dispatchingdata rr in Listedets)
                            {
                                // Mode 1 sets the source to 101 on every row before the checks. In
                                // that mode, only qtetrans decides whether a row is saved or
                                // removed.
                                if (Modeid == 1)
                                    rr.sitedispid = 101;
                                int compte = 0;
                                Model.dispatching tempdisp = null;
                                // Rows whose source is 100 are skipped: no detail is written or
                                // removed, and the parent row is left unchanged.
                                if (rr.sitedispid != 100)
                                {
                                    // A positive quantity with a source set is written as a
                                    // detail. Anything else, such as a quantity of 0 or a source
                                    // of 0, removes the pending detail for this destination and
                                    // product.
                                    if (rr.qtetrans > 0 && rr.sitedispid > 0)
                                    {
                                        // Reuses the pending order (state 0) for the same type,
                                        // source and destination, and creates one only when none
                                        // exists.
                                        tempdisp = Model.dispatching.GetPending(dbcontext, Modeid, rr.sitedispid, rr.sitedestid);
                                        // Looks for an existing detail with the same header, type,
                                        // source, destination and both product ids.
                                        Model.detdispatching detrr = dbcontext.detdispatchings.Where(x => x.dispatchingid == tempdisp.dispatchingid && x.typeid == this.Modeid && x.siteid == tempdisp.siteid && x.siterecepteurid == tempdisp.siterecepteurid && x.produitid == rr.produitid && x.produit2id == rr.produit2id).FirstOrDefault();

                                        if (detrr != null)
                                        {
                                            // Only a detail still in state 0 is overwritten. A
                                            // detail in another state keeps its quantity, but the
                                            // parent row below is updated anyway.
                                            if (detrr.etatdispatchingid == 0)
                                            {
                                                detrr.qte = rr.qtetrans;
                                                dbcontext.detdispatchings.Attach(detrr);
                                                dbcontext.Entry(detrr).State = EntityState.Modified;
                                                dbcontext.SaveChanges();
                                            }
                                        }
                                        else
                                        {
                                            // compte starts at 0 for each row, so every detail
                                            // added here gets ordre 1.
                                            compte++;
                                            dbcontext.detdispatchings.Add(
                                                                          new Model.detdispatching
                                                                          {
                                                                              ordre = compte,
                                                                              siteid = rr.sitedispid,
                                                                              siterecepteurid = rr.sitedestid,
                                                                              qte = rr.qtetrans,
                                                                              dispatchingid = tempdisp.dispatchingid,
                                                                              produitid = rr.produitid,
                                                                              produit2id = rr.produit2id,
                                                                              typeid = Modeid

                                                                          });
                                            dbcontext.SaveChanges();

                                        }

                                        // Copies the saved values into the parent window's row
                                        // with the same product pair and destination. If no such
                                        // row exists, nothing is copied.
                                        dispatchingdata drr = this.dispatchingView.Listedets.Where(x => x.produitid == rr.produitid
                                        && x.produit2id == rr.produit2id && x.sitedestid == rr.sitedestid).FirstOrDefault();
                                        if (drr != null)
                                        {
                                            drr.qtetrans = rr.qtetrans;
                                            drr.sitedispid = rr.sitedispid;
                                        }
                                    }
                                    else
                                    {
                                        // This lookup ignores the source site and the header, so
                                        // it takes the first pending detail of this type for the
                                        // destination and product pair.
                                        Model.detdispatching detrr = dbcontext.detdispatchings.Where(x => x.etatdispatchingid == 0 && x.typeid == this.Modeid && x.siterecepteurid == rr.sitedestid &&
                                        x.produitid == rr.produitid && x.produit2id == rr.produit2id).FirstOrDefault();
                                        if (detrr != null)
                                        {
                                            dbcontext.detdispatchings.Remove(detrr);
                                            dbcontext.SaveChanges();
                                            // The header is deleted only if it is pending, of this
                                            // type and has a totalqte of 0 when read after the
                                            // detail deletion was saved.
                                            Model.dispatching tempdisp2 = dbcontext.dispatchings.Where(x => x.etatdispatchingid == 0 && x.typeid == this.Modeid && x.totalqte == 0 && x.dispatchingid == detrr.dispatchingid).FirstOrDefault();
                                            if (tempdisp2 != null)
                                            {
                                                dbcontext.dispatchings.Remove(tempdisp2);
                                                dbcontext.SaveChanges();
                                            }
                                        }
                                        dispatchingdata drr = this.dispatchingView.Listedets.Where(x => x.produitid == rr.produitid
                                       && x.produit2id == rr.produit2id && x.sitedestid == rr.sitedestid).FirstOrDefault();
                                        if (drr != null)
                                        {
                                            drr.qtetrans = 0;
                                            drr.sitedispid = 0;
                                        }
                                    }
                                }
                            }
                            // Final save and commit. Any exception raised earlier skips the commit
                            // and goes to the rollback.
                            dbcontext.SaveChanges();
                            dbcontext.Database.CommitTransaction();
                        }
                        catch (Exception ex)
                        {
                            // On any failure, every database change made during this save is
                            // rolled back and the window stays open.
                            dbcontext.Database.RollbackTransaction();
                            MessageBox.Show(ex.Message);
                            // The rethrow reaches the outer catch, which re-enables bsave after
                            // the message box has shown the error.
                            throw;
                        }
                    }
                }
                pb.UpdateProgress(100);
                if (pb != null)
                    pb.Close();
                // The window closes only after a successful save. Any exception leaves it open.
                this.Close();

            }
            catch (Exception ex)
            {
                this.bsave.IsEnabled = true;
            }
            // Runs after both the success path and the failure path. It closes the dialog again
            // and re-enables bsave, even when the window has already closed.
            if (pb != null)
                pb.Close();
            bsave.IsEnabled = true;

        }
        /// <summary>
        /// Second save path. It reads the quantity and source straight from the grid cells instead
        /// of from the editing manager, then writes only rows with a positive quantity and a
        /// source. Rows set to zero are not removed, and the parent window is not updated.
        /// </summary>
        private void bsave2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.bsave.IsEnabled = false;
                pb = new ProgressDialog();
                pb.SetProgressProprity(1, 100, false);
                pb.Show();
                pb.UpdateProgress(10);


                string currentcouleurlib = "";
                // The values read from the grid are applied to listd, which is built from
                // Listedets, and only rows in listd are saved.
                List<dispatchingdata> listd = this.Listedets.ToList();
                for (int i = pivotGrid.PivotEngine.RowCount - 1; i >= 0; i--)
                {
                    // Visits the EXP columns 8, 12, 16 and so on, and stops before the last four
                    // model columns. Example: with 21 model columns, i2 takes the values 8, 12 and
                    // 16.
                    for (int i2 = 8; i2 < pivotGrid.InternalGrid.Model.ColumnCount - 4; i2 += 4)
                    {
                        if (i2 == 8 || (i2 > 8 && ((i2 - 8)) % 4 == 0))
                        {
                            object currentsite;
                            int currentsiteid;
                            PivotCellInfo pivotCellInfo2 = pivotGrid.PivotEngine[i, i2];
                            PivotCellInfo pivotCellInfo22 = pivotGrid.PivotEngine[i, i2 - 1];
                            // Only rows whose Taille cell, in grid column 2, holds text are read.
                            object rowtaillelibelle = pivotGrid.InternalGrid.Model[i, 2].CellValue;
                            if (rowtaillelibelle != null && rowtaillelibelle.ToString() != "")
                            {
                                // The cell just before i2 is read as the transfer quantity and the
                                // cell at i2 as the source site id. Both must be above 0, and the
                                // quantity cell must be a plain value cell.
                                if (pivotCellInfo22 != null && pivotCellInfo22.CellType == Syncfusion.PivotAnalysis.Base.PivotCellType.ValueCell &&
                                    pivotCellInfo22 != null && pivotCellInfo22.DoubleValue > 0
                                     && pivotCellInfo2 != null && pivotCellInfo2.DoubleValue > 0)
                                {
                                    currentcouleurlib = getcouleurlib(i);
                                    if (currentcouleurlib != "")
                                    {
                                        // The site name comes from header row 0, three columns to
                                        // the left of i2, and is matched to listsites by
                                        // siteabrege. A name with no match skips the cell.
                                        currentsite = pivotGrid.InternalGrid.Model[0, i2 - 3].CellValue;
                                        Model.site currentsite2 = listsites.Where(x => x.siteabrege == currentsite.ToString()).FirstOrDefault();
                                        if (currentsite2 != null)
                                        {
                                            currentsiteid = currentsite2.siteid;

                                            // The row is found by size, color and destination site
                                            // only, without the product ids.
                                            dispatchingdata drr = listd.Where(x => x.taillelibelle == rowtaillelibelle.ToString() && x.couleurlibelle == currentcouleurlib
                                            && x.sitedestid == currentsiteid).FirstOrDefault();
                                            if (drr != null)
                                            {
                                                // The casts truncate toward zero, so a value of 2.9
                                                // becomes 2.
                                                drr.sitedispid = (int)pivotCellInfo2.DoubleValue;
                                                drr.qtetrans = (int)pivotCellInfo22.DoubleValue;
                                            }
                                        }
                                    }

                                }
                            }
                        }
                    }
                }
                pb.UpdateProgress(50);
                // This query is deferred, so it is evaluated again at Any and at foreach, each
                // time over the values just written into listd.
                var Listedets = listd.Where(x => (x.qtetrans > 0 && x.sitedispid > 0));
                if (Listedets != null && Listedets.Any())
                {
                    using (Model.departmentContext dbcontext = new Model.departmentContext())
                    {
                        try
                        {
                            dbcontext.Database.BeginTransaction();
                            foreach (dispatchingdata rr in Listedets)
                            {
                                int compte = 0;
                                Model.dispatching tempdisp = null;
                                // Reuses a pending header of this type, source and destination
                                // only if it was created today. Otherwise it adds a new header and
                                // saves at once so that the new dispatchingid is available for the
                                // detail.
                                tempdisp = dbcontext.dispatchings.Where(x => x.etatdispatchingid == 0 && x.typeid == Modeid && x.siteid == rr.sitedispid && x.siterecepteurid == rr.sitedestid && x.datecreation.Date == System.DateTime.Now.Date).FirstOrDefault();
                                if (tempdisp == null)
                                {
                                    EntityEntry<Model.dispatching> entreedispatching = dbcontext.dispatchings.Add(new Model.dispatching
                                    { siteid = rr.sitedispid, siterecepteurid = rr.sitedestid, typeid = Modeid });
                                    dbcontext.SaveChanges();
                                    tempdisp = entreedispatching.Entity;
                                }
                                // Unlike the lookup in bsave_Click, this match leaves out typeid
                                // and state, and an existing detail is overwritten whatever its
                                // state.
                                Model.detdispatching detrr = dbcontext.detdispatchings.Where(x => x.dispatchingid == tempdisp.dispatchingid && x.siteid == tempdisp.siteid && x.siterecepteurid == tempdisp.siterecepteurid && x.produitid == rr.produitid && x.produit2id == rr.produit2id).FirstOrDefault();
                                if (detrr != null)
                                {
                                    detrr.qte = rr.qtetrans;
                                    dbcontext.detdispatchings.Attach(detrr);
                                    dbcontext.Entry(detrr).State = EntityState.Modified;
                                    dbcontext.SaveChanges();
                                }
                                else
                                {
                                    // compte is reset for each row, so every new detail added here
                                    // also gets ordre 1.
                                    compte += 1;
                                    dbcontext.detdispatchings.Add(
                                                                  new Model.detdispatching
                                                                  {
                                                                      ordre = compte,
                                                                      siteid = rr.sitedispid,
                                                                      siterecepteurid = rr.sitedestid,
                                                                      qte = rr.qtetrans,
                                                                      dispatchingid = tempdisp.dispatchingid,
                                                                      produitid = rr.produitid,
                                                                      produit2id = rr.produit2id,
                                                                      typeid = Modeid

                                                                  });
                                    dbcontext.SaveChanges();

                                }
                            }
                            dbcontext.SaveChanges();
                            dbcontext.Database.CommitTransaction();
                        }
                        catch (Exception ex)
                        {
                            // Undoes every header and detail written during this save. The rethrow
                            // then reaches the outer catch, which re-enables bsave.
                            dbcontext.Database.RollbackTransaction();
                            MessageBox.Show(ex.Message);
                            throw;
                        }
                    }
                }
                pb.UpdateProgress(100);
                if (pb != null)
                    pb.Close();
                // This line is reached only when the whole save ran without an exception.
                this.Close();

            }
            catch (Exception ex)
            {
                this.bsave.IsEnabled = true;
            }
            if (pb != null)
                pb.Close();
            bsave.IsEnabled = true;

        }
    }
}
