/*
 * Summarises coil receptions and production output over a date range and a set of sites, grouped
 * by material type, width and grammage, then by day or by month depending on the indicator combo.
 * Afficher reads the stock-by-coil view (reception mode 1) and the production-output view from the
 * shared departmentContext, merges both into synthesevente rows, fills the main grid with optional
 * group summaries, and feeds a top-ten production chart plus an "Autres" remainder. The control is
 * its own DataContext, so the bound date, site and lookup properties raise PropertyChanged for the
 * XAML. A ribbon action separately gathers per-site stock, sales and today's dispatches for the
 * focused row's product and opens the dispatching editor.
 */
using Dapper;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Charts;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.ConditionalFormatting;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using DataTable = System.Data.DataTable;
using Color = System.Windows.Media.Color;
using tableview = DevExpress.Xpf.Grid.TableView;
using gridcontrol = DevExpress.Xpf.Grid.GridControl;
using DevExpress.Xpf.CodeView;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour synthesebobineView.xaml
    /// </summary>
    public partial class synthesebobineView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for the shared context, created on the first read of mycontext.
        /// </summary>
        private departmentContext _context;
        /// <summary>
        /// Every lookup collection and query in this control goes through this getter, so assigning
        /// a new context through the setter switches all later reads to it.
        /// </summary>
        public departmentContext mycontext { get { return _context ?? (_context = new departmentContext()); } set { _context = value; RaisePropertyChanged("mycontext"); } }
        #region N.A

        private ObservableCollection<indicateurstat> _indicateur2s;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The names passed here must match the bound property names exactly, or the XAML bindings
        /// are not refreshed.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        private ObservableCollection<fournisseur> _LookUpfournisseurs = new ObservableCollection<fournisseur>();
        #endregion
        /// <summary>
        /// Makes the control its own binding source, sets the default period to today and
        /// preselects an indicator before the first display.
        /// </summary>
        public synthesebobineView()
        {
            try
            {
                InitializeComponent();
                DataContext = this;
                this.datedebut = DateTime.Now.Date;
                // datedebut and datefin are auto-properties that raise nothing themselves, so the
                // constructor raises their notifications explicitly after setting them.
                RaisePropertyChanged("datedebut");
                // The default end of range is today; the filters take in the whole end day.
                this.datefin = DateTime.Now.Date.AddHours(23).AddMinutes(59);
                RaisePropertyChanged("datefin");
                RaisePropertyChanged("indicateurs");
                // Selection by index depends on the order of the combo's items, which is fixed by
                // sorting on priorite.
                comboindicateur2.SelectedIndex = 1;
            }
            catch (Exception ex)
            { }
        }
        /// <summary>
        /// Indicator choices that drive Afficher's regrouping: id 0 keeps one row per timestamp, 1
        /// totals over the whole period, 2 breaks down per day and 3 per month. The list is built
        /// once and cached, and on failure the getter returns null.
        /// </summary>
        public ObservableCollection<indicateurstat> indicateur2s
        {
            get
            {
                try
                {
                    if (_indicateur2s == null)
                    {
                        _indicateur2s = new ObservableCollection<indicateurstat>()
                        {
                         new indicateurstat() { id = 0 ,libelle = "",priorite = 0 },

                            new indicateurstat() { id = 1 ,libelle = "Type matière",priorite = 1 },
                             new indicateurstat() { id = 2 ,libelle = "Journée",priorite = 2  },

                              new indicateurstat() { id = 3 ,libelle = "Mois",priorite = 3 }
                        };
                        // Re-sorting by priorite fixes the item order that index-based selection
                        // relies on; the empty id-0 entry has priority 0 and comes first.
                        _indicateur2s = new ObservableCollection<indicateurstat>(_indicateur2s.OrderBy(x => x.priorite));

                    }
                    return _indicateur2s;
                }
                catch (Exception ex)
                {

                }
                return null;
            }
            set
            {
                _indicateur2s = value;
                RaisePropertyChanged("indicateur2s");
            }

        }
        private void MyPrint(object obj)
        {

            return;

        }

        void Rr_Closed(object sender, System.EventArgs e)
        {

        }

        private void WindowsFormsHost_ChildChanged(object sender, System.Windows.Forms.Integration.ChildChangedEventArgs e)
        {
        }

        private void DXTabControl_SelectionChanged_3(object sender, TabControlSelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Uses the value produced by the view's conditional formatting as the cell's appearance
        /// and marks the event handled.
        /// </summary>
        private void TableView_CustomCellAppearance(object sender, CustomCellAppearanceEventArgs e)
        {
            try
            {


                e.Result = e.ConditionalValue;
                e.Handled = true;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// On unload, passes the grid and a setter back to Util.RestoreOnNextLoad so gridControl
        /// can be assigned again, then detaches the rows and clears the field. Afficher
        /// dereferences gridControl, so it needs the field to be set again when the view is loaded.
        /// </summary>
        private void gridControl_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Util.RestoreOnNextLoad((GridControl)sender, g => gridControl = g);
                ((GridControl)sender).ItemsSource = null;

                this.gridControl = null;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Removes this view's menu entry, keyed "synthesebobineView", and disposes the context;
        /// any failure is ignored.
        /// </summary>
        private void btclose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Galvalia.ViewModels.DevAVDbViewModel.DefaultMenu.RemoveByid("synthesebobineView");
                this.mycontext.Dispose();
            }
            catch (Exception ex)
            {


            }
        }

        /// <summary>
        /// Notification fires only when the value actually changes, so assigning the same id twice
        /// raises a single event.
        /// </summary>
        public virtual long? Myfournisseurid
        {
            get { return _Myfournisseurid; }
            set
            {
                if (_Myfournisseurid == value)
                {
                    return;
                }
                _Myfournisseurid = value;
                RaisePropertyChanged("Myfournisseurid");


            }
        }
        private long? _Myfournisseurid;
        /// <summary>
        /// Same rule as the supplier id, by reference inequality: reassigning the same instance
        /// raises nothing.
        /// </summary>
        public fournisseur SelectedFournisseur
        {
            get { return _SelectedFournisseur; }
            set
            {
                if (_SelectedFournisseur != value)
                {
                    _SelectedFournisseur = value;
                    RaisePropertyChanged("SelectedFournisseur");
                }
            }
        }
        private fournisseur _SelectedFournisseur;
        /// <summary>
        /// Progress dialog for the current Afficher run; it is closed after the try/catch, whether
        /// the run succeeded or failed.
        /// </summary>
        private ProgressDialog pb;
        #region Database Columns

        /// <summary>
        /// Start of the range; null removes the lower date bound from every query here.
        /// </summary>
        public virtual DateTime? datedebut { get; set; }

        /// <summary>
        /// End of the range; only its date part matters, because the queries stop just before
        /// midnight of the following day.
        /// </summary>
        public virtual DateTime? datefin { get; set; }


        #endregion
        /// <summary>
        /// Main report builder, run from bafficher_Click. It reads receptions and production for
        /// the range and the sites, aggregates each by type, width, grammage and exact timestamp,
        /// and merges the two. It then regroups by the selected indicator, binds the grid and sets
        /// its columns and grouping, and builds the top-ten chart. Any exception is shown in a
        /// message box.
        /// </summary>
        private void Afficher(object obj)
        {
            try
            {
                pb = new ProgressDialog();
                pb.SetProgressProprity(1, 100, false);
                pb.Show();
                pb.UpdateProgress(10);
                var alldet = new List<int>();
                var allcli = new List<int>();
                var allprov = new List<int>();
                var allgrp = new List<int>();
                var distsiteid = new List<int>();
                var distsitelibelle = new List<string>();
                var issite = true;
                // Both ids and labels are collected because receptions are filtered on siteid and
                // production on sitelibelle.
                if (Selectedsites != null)
                {
                    distsiteid = new List<int>();
                    foreach (site gv in Selectedsites)
                    {
                        distsiteid.Add(gv.siteid);
                        distsitelibelle.Add(gv.libelle);
                    }

                }
                var myfournisseurid = Myfournisseurid;

                // Selecting no sites or every site turns the site filter off, so both cases read
                // all sites; for example, 3 selected out of 3 sets issite to false.
                if (distsiteid.Count == 0 || distsiteid.Count == sites.Count)
                {
                    issite = false;
                }
                System.DateTime? vdatedeb = datedebut == null ? null : datedebut.Value;
                // The upper bound is the exclusive midnight after datefin's day: a datefin at
                // 23:59 on day D gives D+1 at 00:00, so the whole of day D is included.
                System.DateTime? vdatefin = datefin == null ? null : datefin.Value.Date.AddDays(1);
                pb.UpdateProgress(20);
                // Only reception mode 1 rows are kept. Each other condition collapses to true when
                // its bound or the site filter is off. ToList materialises the rows, so all the
                // grouping below runs in memory.
                var alls = mycontext.vstockbybobines.AsNoTracking().Where(x => x.modereceptionid == 1 && (datedebut.HasValue ? x.datereception >= vdatedeb : true) && (datefin.HasValue ? x.datereception < vdatefin : true) && (issite ? distsiteid.Contains(x.siteid) : true)).OrderBy(x => x.datereception).ToList();

                pb.UpdateProgress(30);
                var af2onnes = new List<synthesevente>();
                // Indicator id from the combo, or 0 when nothing is selected; it picks the
                // regrouping branch and the column visibility below.
                var bb = comboindicateur2.EditValue != null ? ((indicateurstat)comboindicateur2.EditValue).id : 0;
                // Both chart series use production weight as their value field.
                var monchamp = "poidsprod";

                var monchampqte = "Type";
                var indicateurlibell = comboindicateur2.EditValue != null ? ((indicateurstat)comboindicateur2.EditValue).libelle : " ";
                indicateurlib = monchampqte;
                var totalpoids = alls.Sum(x => x.poids);
                // Every kept row has modereceptionid 1, so summing that field counts coils; the
                // grouping below uses the same approach for qte.
                var totalqte = alls.Sum(x => x.modereceptionid);
                // Receptions grouped by type, width, grammage and reception timestamp. The
                // production fields stay at 0, so these rows can be added to production rows after
                // merging.
                var af2gns = alls.GroupBy(x => new { x.typematiereid, x.largeurmm, x.grammagegr, x.datereception }).Select(x => new synthesevente()
                {
                    indicateurid = (long)x.Key.typematiereid,
                    largeurmm = (int)x.Key.largeurmm,
                    grammagegr = (int)(x.Key.grammagegr),
                    date = x.FirstOrDefault().datereception,
                    indicateurlibelle = x.FirstOrDefault().typematierelibelle,
                    indicateur2libelle = x.FirstOrDefault().datereception.ToString("dd/MM/yyyy"),
                    qte = x.Sum(j => j.modereceptionid),
                    poids = x.Sum(j => j.poids),
                    qteprod = 0,
                    poidsprod = 0,
                    pourcentage = x.Sum(j => j.modereceptionid) / totalpoids * 100,

                }).ToList();

                // Production output read with the same date bounds; here the site filter compares
                // site labels, not ids.
                var afprods = mycontext.vsortieprods.AsNoTracking().Where(x => true && (datedebut.HasValue ? x.datedocument >= vdatedeb : true) && (datefin.HasValue ? x.datedocument < vdatefin : true) && (issite ? distsitelibelle.Contains(x.sitelibelle) : true)).OrderBy(x => x.datedocument).ToList();

                var totalpoidprods = afprods.Sum(x => x.poids);
                var totalqte2s = afprods.Sum(x => x.qte);
                // Production grouped on the same key, using the document timestamp. The reception
                // fields keep their defaults, so each merged row takes receptions and production
                // from separate source rows.
                var af22prods = afprods.GroupBy(x => new { x.typematiereid, x.largeurmm, x.grammagegr, x.datedocument }).Select(x => new synthesevente()
                {
                    indicateurid = (long)x.Key.typematiereid,
                    largeurmm = (int)x.Key.largeurmm,
                    grammagegr = (int)(x.Key.grammagegr),

                    date = x.FirstOrDefault().datedocument,
                    indicateurlibelle = x.FirstOrDefault().typematierelibelle,
                    indicateur2libelle = x.FirstOrDefault().datedocument.ToString("dd/MM/yyyy"),
                    qteprod = x.Sum(j => j.qte),
                    poidsprod = x.Sum(j => j.poids),
                    pourcentage = x.Sum(j => j.poids) / totalpoidprods * 100,

                }).ToList();
                // Concatenates both lists so the next grouping adds reception and production
                // figures sharing a type, width, grammage and timestamp into one row. A key found
                // on only one side keeps zeros for the other.
                var moistock = new List<synthesevente>();
                moistock.AddRange(af2gns);
                moistock.AddRange(af22prods);
                // Merged rows keep the full timestamp as date; this is what indicator 0 shows in
                // the date column.
                af2onnes = moistock.GroupBy(x => new { x.indicateurid, x.largeurmm, x.grammagegr, x.date }).Select(x => new synthesevente
                {

                    indicateurid = x.Key.indicateurid,
                    largeurmm = x.Key.largeurmm,
                    grammagegr = x.Key.grammagegr,
                    date = x.Key.date,
                    indicateurlibelle = x.FirstOrDefault().indicateurlibelle,
                    indicateur2libelle = x.FirstOrDefault().date.ToString("dd/MM/yyyy"),
                    qte = x.Sum(j => j.qte),
                    poids = x.Sum(j => j.poids),
                    qteprod = x.Sum(j => j.qteprod),
                    poidsprod = x.Sum(j => j.poidsprod),

                }).ToList();

                pb.UpdateProgress(40);
                // Indicator 1 drops the date from the key, giving one row per type, width and
                // grammage for the whole period. pourcentage is the row's share of total
                // production weight, or 0 when nothing was produced: 250 out of 1000 gives 25.
                if (bb == 1)
                {

                    af2onnes = af2onnes.GroupBy(x => new { x.indicateurid, x.largeurmm, x.grammagegr }).Select(x => new synthesevente
                    {
                        indicateurid = x.Key.indicateurid,
                        largeurmm = x.Key.largeurmm,
                        grammagegr = x.Key.grammagegr,
                        indicateurlibelle = x.FirstOrDefault().indicateurlibelle,
                        qte = x.Sum(j => j.qte),
                        poids = x.Sum(j => j.poids),
                        qteprod = x.Sum(j => j.qteprod),
                        poidsprod = x.Sum(j => j.poidsprod),
                        pourcentage = totalpoidprods > 0 ? x.Sum(j => j.poidsprod) / totalpoidprods * 100 : 0
                    }).ToList();
                }
                else
                if (bb == 2)
                {

                    // Indicator 2 groups per calendar day. indicateur2id joins the year, two-digit
                    // month and two-digit day as text before converting, so day 7 of month 3 in
                    // year Y becomes the number Y0307, which sorts chronologically.
                    af2onnes = af2onnes.GroupBy(x => new { x.indicateurid, x.largeurmm, x.grammagegr, x.date.Date }).Select(x => new synthesevente
                    {
                        indicateurid = x.Key.indicateurid,
                        largeurmm = x.Key.largeurmm,
                        grammagegr = x.Key.grammagegr,
                        indicateur2id = Convert.ToInt64(x.Key.Date.Year + (x.Key.Date.Month.ToString("00")) + (x.Key.Date.Day.ToString("00"))),
                        indicateur2libelle = x.Key.Date.ToString("dd/MM/yyyy"),
                        indicateurlibelle = x.FirstOrDefault().indicateurlibelle,
                        qte = x.Sum(j => j.qte),
                        poids = x.Sum(j => j.poids),
                        qteprod = x.Sum(j => j.qteprod),
                        poidsprod = x.Sum(j => j.poidsprod),
                        pourcentage = totalpoidprods > 0 ? x.Sum(j => j.poidsprod) / totalpoidprods * 100 : 0

                    }).ToList();
                }
                else
                if (bb == 3)
                {
                    // Indicator 3 groups per calendar month. indicateur2id is the two-digit month
                    // followed by the year, converted to a long, so month 3 loses its leading
                    // zero. The label reads "03-" followed by the year.
                    af2onnes = af2onnes.GroupBy(x => new { x.indicateurid, x.largeurmm, x.grammagegr, x.date.Year, x.date.Month }).Select(x => new synthesevente
                    {
                        indicateurid = x.Key.indicateurid,
                        largeurmm = x.Key.largeurmm,
                        grammagegr = x.Key.grammagegr,
                        indicateur2id = Convert.ToInt64(x.Key.Month.ToString("00") + x.Key.Year),
                        indicateur2libelle = x.Key.Month.ToString("00") + "-" + x.Key.Year,
                        indicateurlibelle = x.FirstOrDefault().indicateurlibelle,
                        qte = x.Sum(j => j.qte),
                        poids = x.Sum(j => j.poids),
                        qteprod = x.Sum(j => j.qteprod),
                        poidsprod = x.Sum(j => j.poidsprod),
                        pourcentage = totalpoidprods > 0 ? x.Sum(j => j.poidsprod) / totalpoidprods * 100 : 0

                    }).ToList();
                }
                // Rows ordered by type id; the grid displays this collection directly.
                this.Listedets = new ObservableCollection<synthesevente>(af2onnes.OrderBy(x => x.indicateurid));

                pb.UpdateProgress(50);
                gridControl.ItemsSource = Listedets;
                pb.UpdateProgress(60);

                // The first label column is always headed "Type"; the period column takes the
                // selected indicator's label.
                this.gridControl.Columns["indicateurlibelle"].Header = monchampqte;
                this.gridControl.Columns["indicateur2libelle"].Header = indicateurlibell;
                // The period column appears only for day or month breakdowns and only while the
                // combo is visible; the raw timestamp column appears only for indicator 0.
                this.gridControl.Columns["indicateur2libelle"].Visible = bb > 1 && comboindicateur2.Visibility == Visibility.Visible ? true : false;
                this.gridControl.Columns["date"].Visible = bb == 0 ? true : false;

                // For day and month breakdowns, the grid groups on the period label and shows
                // per-group sums of reception and production quantity and weight. Summaries are
                // cleared first so that repeated runs do not stack them.
                if (bb > 1)
                {
                    var lacol = gridControl.Columns.FirstOrDefault(o => o.FieldName.Contains("indicateur2libelle"));

                    gridControl.GroupBy(lacol, 0, true);

                    if (gridControl.GroupSummary != null)
                        gridControl.GroupSummary.Clear();

                    gridControl.GroupSummary.Add(new GridSummaryItem()
                    {
                        SummaryType = SummaryItemType.Sum,
                        FieldName = "qte",
                        DisplayFormat = "0.###",
                        ShowInColumn = "qte",

                    });
                    gridControl.GroupSummary.Add(new GridSummaryItem()
                    {
                        SummaryType = SummaryItemType.Sum,
                        FieldName = "poids",
                        DisplayFormat = "# ### ##0.###",
                        ShowInColumn = "poids",

                    });
                    gridControl.GroupSummary.Add(new GridSummaryItem()
                    {
                        SummaryType = SummaryItemType.Sum,
                        FieldName = "qteprod",
                        DisplayFormat = "0.###",
                        ShowInColumn = "qteprod",

                    });
                    gridControl.GroupSummary.Add(new GridSummaryItem()
                    {
                        SummaryType = SummaryItemType.Sum,
                        FieldName = "poidsprod",
                        DisplayFormat = "# ### ##0.###",
                        ShowInColumn = "poidsprod",

                    });



                }
                else
                {
                    // Otherwise all grouping and group summaries are removed, so switching back
                    // from a day or month view leaves a flat grid.
                    gridControl.GroupCount = 0;
                    if (gridControl.GroupSummary != null)
                        gridControl.GroupSummary.Clear();

                }

                // Refreshing and expanding after regrouping opens every group so its detail rows
                // are visible.
                gridControl.RefreshData();

                gridControl.ExpandAllGroups();
                pb.UpdateProgress(70);

                var af2onnes6 = new List<synthesevente>();
                // Chart data per material type, with width and grammage folded in. Only types with
                // production weight above zero are kept, and the ten heaviest by production weight
                // are taken.
                af2onnes6 = af2onnes.GroupBy(x => x.indicateurid).Where(x => x.Sum(a => a.poidsprod) > 0).Select(x => new synthesevente
                {
                    indicateurid = x.Key,
                    indicateurlibelle = x.FirstOrDefault().indicateurlibelle,
                    qte = x.Sum(j => j.qte),
                    poids = x.Sum(j => j.poids),
                    qteprod = x.Sum(j => j.qteprod),
                    poidsprod = x.Sum(j => j.poidsprod),
                    pourcentage = totalpoidprods > 0 ? x.Sum(j => j.poidsprod) / totalpoidprods * 100 : 0
                }).OrderByDescending(x => x.poidsprod).Take(10).ToList();
                pb.UpdateProgress(80);
                Listedet2s = new ObservableCollection<synthesevente>(af2onnes6);
                // The "Autres" row holds what the top ten leave out: with 1000 total production
                // weight and 900 in the top ten, it receives 100. It gets id 0 and only production
                // figures.
                var qtedelautre = Listedets.Sum(x => x.qteprod) - af2onnes6.Sum(x => x.qteprod);
                var poidsdelautre = Listedets.Sum(x => x.poidsprod) - af2onnes6.Sum(x => x.poidsprod);
                Listedet2s.Add(new synthesevente()
                {
                    indicateurid = 0,
                    indicateurlibelle = "Autres",
                    reference = "Autres",
                    qteprod = qtedelautre,
                    poidsprod = poidsdelautre

                });

                // This series shows the top ten plus "Autres"; serierayon1 below shows the top ten
                // only and is marked as pre-sorted, since those rows arrive ordered by descending
                // production weight.
                series.DataSource = Listedet2s;
                series.ValueDataMember = monchamp;
                pb.UpdateProgress(90);


                // The handler below paints every point of this chart in one colour.
                chartrayon1.CustomDrawSeriesPoint += Chartrayon1_CustomDrawSeriesPoint;
                serierayon1.DataSource = af2onnes6;
                serierayon1.ValueDataMember = monchamp;
                serierayon1.DataSourceSorted = true;
                chartrayon1.Titles.Clear();
                chartrayon1.Titles.Add(new DevExpress.Xpf.Charts.Title() { Content = "Consommation/Types Matieres ", HorizontalAlignment = System.Windows.HorizontalAlignment.Center });
                // Focuses and selects the first visible row, which is a group row when grouping is
                // on.
                int Handle = this.gridControl.GetRowHandleByVisibleIndex(0);
                gridControl.View.FocusedRowHandle = Handle;
                gridControl.SelectItem(Handle);
                pb.UpdateProgress(100);

            }
            catch (Exception ex)
            { DXMessageBox.Show(ex.Message); }
            // Runs after both success and failure, because the catch above does not rethrow.
            if (pb != null)
                pb.Close();
        }

        /// <summary>
        /// Sets every series point to the same fixed RGB colour.
        /// </summary>
        private void Chartrayon1_CustomDrawSeriesPoint(object sender, CustomDrawSeriesPointEventArgs e)
        {
            try
            {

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
        /// Top-ten rows plus the "Autres" row, assigned by Afficher.
        /// </summary>
        public ObservableCollection<synthesevente> Listedet2s
        {
            get
            {
                try
                {


                    return _Listedet2s;
                }
                catch (Exception ex)
                {

                }
                return null;
            }
            set
            {
                _Listedet2s = value;
                RaisePropertyChanged("Listedet2s");
            }
        }
        public ObservableCollection<synthesevente> Listedet3s
        {
            get
            {
                try
                {


                    return _Listedet3s;
                }
                catch (Exception ex)
                {

                }
                return null;
            }
            set
            {
                _Listedet3s = value;
                RaisePropertyChanged("Listedet3s");
            }
        }


        private ObservableCollection<synthesevente> _Listedet2s;
        private ObservableCollection<synthesevente> _Listedet3s;
        private ObservableCollection<synthesevente> _Listedets;
        /// <summary>
        /// Week number with weeks starting on Monday, where week 1 is the first week with at least
        /// four days in the new year, using the current culture's calendar; returns 0 if the call
        /// throws.
        /// </summary>
        private int GetWeekNumber(DateTime mydate)
        {
            try
            {
                return CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(mydate, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
            }
            catch (Exception ex)
            {


            }
            return 0;
        }
        /// <summary>
        /// Rows shown in the main grid; each Afficher run replaces the whole collection.
        /// </summary>
        public ObservableCollection<synthesevente> Listedets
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
                RaisePropertyChanged("Listedets");
            }
        }
        private ObservableCollection<sousfamille> _sousfamilles;
        /// <summary>
        /// Lookup loaded once without tracking; if loading throws, the field stays null, so the
        /// next read tries again.
        /// </summary>
        public ObservableCollection<sousfamille> sousfamilles
        {
            get
            {
                try
                {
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
        /// <summary>
        /// Loaded once from the context without tracking; returns null on failure and retries on
        /// the next read.
        /// </summary>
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
        /// <summary>
        /// Same lazy, untracked load, from categories4.
        /// </summary>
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

        /// <summary>
        /// Same lazy, untracked load, from categories.
        /// </summary>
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
        /// <summary>
        /// Each read queries the suppliers again through fournisseur.GetfournisseurInfo and returns
        /// a new collection; the setter only writes _LookUpfournisseurs and raises the
        /// notification.
        /// </summary>
        public ObservableCollection<fournisseur> LookUpfournisseurs
        {
            get
            {
                try
                {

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
        /// <summary>
        /// Items chosen in the site picker; Afficher casts each one to site, so the list must hold
        /// only site objects.
        /// </summary>
        public List<object> Selectedsites
        {
            get { return selectedsites; }
            set
            {
                selectedsites = value;
                RaisePropertyChanged("Selectedsites");
            }
        }
        private ObservableCollection<site> _sites;
        /// <summary>
        /// Site list, loaded once; Afficher compares the selection count with it to detect an "all
        /// sites" selection, and the dispatch action picks its destination sites from it.
        /// </summary>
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
            set
            {
                _sites = value;
                RaisePropertyChanged("sites");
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

        /// <summary>
        /// Afficher shows its own errors, so this catch sees only what escapes it.
        /// </summary>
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

        private void bprint_Click(object sender, RoutedEventArgs e)
        {


        }
        private string indicateurlib { get; set; }
        private void btprint2_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btconfig_Click(object sender, RoutedEventArgs e)
        {


        }
        private void btprint3_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Opens the export window with one exportdata entry per visible column, holding the field
        /// name and header text, and passes it the grid itself.
        /// </summary>
        private void btexport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var exportinfo = new exportinfo("synthebobine");
                var gridc = this.gridControl;
                var lescolonnes = TableView.VisibleColumns;
                var mycolon = new List<exportdata>();
                foreach (var ccol in lescolonnes)
                {
                    mycolon.Add(new exportdata { colonne = ccol.FieldName, libelle = ccol.Header.ToString() });
                }
                exportinfo.gridControl2.ItemsSource = mycolon;
                var grView = this.TableView.DataContext;
                exportinfo.gridcontrolfinal = gridc;
                exportinfo.Show();
            }
            catch (Exception ex)
            { 
                DXMessageBox.Show(ex.Message); }
        }

        private void comboindicateur_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Opens the dispatching editor for the focused row's product; a menu item with no Tag does
        /// nothing.
        /// </summary>
        private void BarButtonItem_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                var myclick = e.Item.Tag;
                if (myclick == null)
                {
                    return;
                }
                // With no current synthesevente row, the product id stays 0 and every product
                // query below matches on 0.
                long prodid = 0;
                var lignecourante = gridControl.CurrentItem as synthesevente;
                if (lignecourante != null)
                    prodid = lignecourante.produitid;
                int ssalonid = 0;
                // Takes the active promo code ending latest among those ending on or after
                // datedebut; its id is passed on, or 0 when none matches.
                var promos = mycontext.codesoldepromos.Where(x => x.isactif == true && x.datefin >= this.datedebut);
                var curcodeprom = promos.OrderByDescending(x => x.datefin).FirstOrDefault();
                if (curcodeprom != null)
                    ssalonid = curcodeprom.codesoldepromoid;
                // Variants of the product; each one yields at least one output row per destination
                // site.
                var plist = mycontext.produitctviews.AsNoTracking().Where(x => x.produitid == prodid).ToList();
                var vdatedeb = datedebut == null ? (System.DateTime?)null : datedebut.Value;
                var vdatefin = datefin == null ? (System.DateTime?)null : datefin.Value.Date.AddDays(1);
                // Sales lines in the range are loaded, then grouped per product, variant and site;
                // groups netting to zero are dropped.
                var mylist = mycontext.statdetcticketviews.AsNoTracking().Where(x => true && (datedebut.HasValue ? x.datedocument >= vdatedeb : true)
                && (datefin.HasValue ? x.datedocument < vdatefin : true)).ToList().GroupBy(x => new { x.produitid, x.produit2id, x.siteid }).Where(x => x.Sum(a => a.qte) != 0).Select(x => new Galvalia.Model.statdetcticketview
                {
                    produit2id = x.Key.produit2id,
                    produitid = x.Key.produitid,
                    qte = x.Sum(j => j.qte),
                    siteid = x.Key.siteid,
                }).ToList();
                // modetypestkid is 1, so the positive-stock condition in the next queries reduces
                // to true and every stock row is kept. isstocktheorique is true, so every stock
                // figure below uses stockvirtuel instead of qtestock.
                var modetypestkid = 1;
                var isstocktheorique = true;

                // First the product's stock at site 101, which is also written as siteexpid. Then
                // its stock totalled per variant over all sites. Then per-site rows, used to match
                // each destination.
                var monftocklist = mycontext.stock2s.AsNoTracking().Where(x => x.produitid == prodid && x.siteid == 101 && (modetypestkid == 0 ? (x.qtestock > 0 || x.stockvirtuel > 0) : true)).ToList();
                var monftocklist4 = mycontext.stock2s.AsNoTracking().Where(x => x.produitid == prodid);
                var monftocklist2 = monftocklist4.Where(x => true).GroupBy(x => x.produit2id).Select(x => new Galvalia.Model.stock2
                {
                    produit2id = x.Key,
                    qtestock = x.Sum(j => j.qtestock),
                    stockvirtuel = x.Sum(j => j.stockvirtuel),
                }).ToList();
                var monftocklist3 = mycontext.stock2s.AsNoTracking().Where(x => x.produitid == prodid && (modetypestkid == 0 ? (x.qtestock > 0 || x.stockvirtuel > 0) : true)).ToList();
                // Destination sites are those flagged both for sale and for transfer, in their
                // display order.
                var mysites = sites.Where(x => x.isvente == true && x.istransfert).OrderBy(x => x.ordre).ToList();
                var reslist = new ObservableCollection<dispatchingdata>();
                foreach (var dd in mysites)
                {
                    var mydet2 = mylist.Where(x => x.siteid == dd.siteid).ToList();
                    var mystock2 = monftocklist3.Where(x => x.siteid == dd.siteid).ToList();
                    // Today's dispatch lines to this site with mode 0 are kept as they are; mode 1
                    // lines are summed per variant and tagged with siteid 100.
                    var vdetdispatching = mycontext.detdispatchings.AsNoTracking().Where(x => x.modeid == 0 && x.siterecepteurid == dd.siteid && x.datecreation.Date == DateTime.Now.Date).ToList();
                    var vdetdispatching2 = mycontext.detdispatchings.AsNoTracking().Where(x => x.modeid == 1 && x.siterecepteurid == dd.siteid && x.datecreation.Date == DateTime.Now.Date).GroupBy(x => x.produit2id).Select(x => new Galvalia.Model.detdispatching
                    {
                        produit2id = x.Key,
                        siterecepteurid = x.FirstOrDefault().siterecepteurid,
                        siteid = 100,
                        qte = x.Sum(j => j.qte),
                    }).ToList();
                    // Chain of left outer joins starting from the variant list: each GroupJoin
                    // plus SelectMany over DefaultIfEmpty keeps the variant even when nothing
                    // matches, and the initializer turns the resulting null into 0. A variant with
                    // several matches in one list yields one row per combination. The nested a.a…
                    // paths walk back to earlier join results, so adding or removing a join
                    // changes every depth. qtetrans and sitedispid take the mode-1 total first,
                    // then the mode-0 line, else 0.
                    var listsorted = plist.GroupJoin(monftocklist2, l1 => l1.produit2id, l2 => l2.produit2id, (l1, det2) => new { l1, det2 })
                        .SelectMany(a => a.det2.DefaultIfEmpty(), (a, stk2) => new { a, stk2 })
                        .GroupJoin(monftocklist, l3 => l3.a.l1.produit2id, l3 => l3.produit2id, (a, det3) => new { a, det3 })
                        .SelectMany(a => a.det3.DefaultIfEmpty(), (a, stk3) => new { a, stk3 })
                        .GroupJoin(mydet2, detv => detv.a.a.a.l1.produit2id, det4 => det4.produit2id, (a, det4) => new { a, det4 })
                        .SelectMany(a => a.det4.DefaultIfEmpty(), (a, detv) => new { a, detv })
                        .GroupJoin(mystock2, l0 => l0.a.a.a.a.a.l1.produit2id, stk => stk.produit2id, (a, det5) => new { a, det5 })
                        .SelectMany(a => a.det5.DefaultIfEmpty(), (a, detk) => new { a, detk })
                        .GroupJoin(vdetdispatching, l50 => l50.a.a.a.a.a.a.a.l1.produit2id, disp => disp.produit2id, (a, det6) => new { a, det6 })
                        .SelectMany(a => a.det6.DefaultIfEmpty(), (a, detd) => new { a, detd })
                        .GroupJoin(vdetdispatching2, l500 => l500.a.a.a.a.a.a.a.a.a.l1.produit2id, disp2 => disp2.produit2id, (a, det7) => new { a, det7 })
                        .SelectMany(a => a.det7.DefaultIfEmpty(), (a, detd2) => new dispatchingdata
                        {
                            produit2id = a.a.a.a.a.a.a.a.a.a.a.l1.produit2id,
                            tailleid = (int)a.a.a.a.a.a.a.a.a.a.a.l1.tailleid,
                            couleurid = (int)a.a.a.a.a.a.a.a.a.a.a.l1.couleurid,
                            couleurlibelle = a.a.a.a.a.a.a.a.a.a.a.l1.couleurlibelle,
                            taillelibelle = a.a.a.a.a.a.a.a.a.a.a.l1.taillelibelle,
                            produitid = a.a.a.a.a.a.a.a.a.a.a.l1.produitid,
                            produitlibelle = a.a.a.a.a.a.a.a.a.a.a.l1.produitlibelle,
                            barcode2 = a.a.a.a.a.a.a.a.a.a.a.l1.barcode2,
                            reference = a.a.a.a.a.a.a.a.a.a.a.l1.reference,
                            ordree = a.a.a.a.a.a.a.a.a.a.a.l1.ordree,
                            qtedispo = a.a.a.a.a.a.a.a.a.a.stk2 == null ? 0 : isstocktheorique ? a.a.a.a.a.a.a.a.a.a.stk2.stockvirtuel : a.a.a.a.a.a.a.a.a.a.stk2.qtestock,
                            qtestockexp = a.a.a.a.a.a.a.a.stk3 == null ? 0 : isstocktheorique ? a.a.a.a.a.a.a.a.stk3.stockvirtuel : a.a.a.a.a.a.a.a.stk3.qtestock,


                            siteexpid = 101,
                            sitedestid = dd.siteid,
                            sitedestlibelle = dd.siteabrege,
                            qtesortie = a.a.a.a.a.a.detv == null ? 0 : a.a.a.a.a.a.detv.qte,
                            qtestockdest = a.a.a.a.detk == null ? 0 : isstocktheorique ? a.a.a.a.detk.stockvirtuel : a.a.a.a.detk.qtestock,
                            qtetrans = detd2 != null ? detd2.qte : a.a.detd == null ? 0 : a.a.detd.qte,
                            sitedispid = detd2 != null ? detd2.siteid : a.a.detd == null ? 0 : a.a.detd.siteid,
                            prixventettc = a.a.a.a.a.a.a.a.a.a.a.l1.ttc_vente,
                            ordreesite = dd.ordre

                        }).ToList();
                    reslist.AddRange(listsorted);

                }
                // Tag "0" opens the editor with a final argument of 1, and "1" with 0; any other
                // tag builds the data but opens nothing.
                switch (myclick.ToString())
                {
                    case "0":
                        {
                            var mywi = new EditdispatchingView(prodid, reslist.ToList(), ssalonid, null, 1);
                            mydbinit.Showwindow(mywi);
                            break;
                        }
                    case "1":
                        {
                            var mywik = new EditdispatchingView(prodid, reslist.ToList(), ssalonid, null, 0);
                            mydbinit.Showwindow(mywik);
                            break;

                        }

                }

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
    }
}
