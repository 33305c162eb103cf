/*
 * A WPF user control that reports daily operations over a date range and an optional set of sites.
 * The constructor sets a default range and loads the sites. The filter handler reads report rows
 * and payment-mode rows from the data context and narrows them to the chosen sites. It builds
 * per-date totals into items2, which feeds the grid and two trend charts, and groups payment rows
 * by libelle into two donuts. Print sends the items2 of the last filter run to a report, so with
 * no prior run the report has no rows.
 */
using Galvalia.Model;
using Galvalia.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{
    public partial class rapportjournalierView : UserControl
    {
        public rapportjournalierView()
        {
            try
            {
                InitializeComponent();
                // The range starts on day 1 of the current month at midnight. datefin keeps the
                // current time, but filtering compares only .Date, so that time has no effect.
                datedebut.EditValue = new System.DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                datefin.EditValue = System.DateTime.Now;
                using (departmentContext dp = new departmentContext())
                {
                    // ToList loads the sites before the context is disposed at the end of the
                    // using block, so the selector keeps a plain list that no longer needs the
                    // context.
                    var l2 = dp.sites.ToList();
                    site.ItemsSource = l2;
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Closing removes the tab by its id, the menu link's libelle this view was opened
            // under.
            DevAVDbViewModel.DefaultMenu.RemoveByid("rapportjournalierView");
        }

        private List<string> list { get; set; } = new List<string>();

        public long siteid { get; set; }
        public decimal CaVente { get; set; }
        public decimal CaAchat { get; set; }
        public decimal RegVente { get; set; }
        public decimal RegAchat { get; set; }
        public decimal Depense { get; set; }
        public decimal resultat { get; set; }
        /// <summary>
        /// Sales trend points, one per distinct operation timestamp, cleared and refilled on each
        /// filter run; datashisto2 holds the purchase points.
        /// </summary>
        public ObservableCollection<histo2> datashisto1 { get;private set; } = new ObservableCollection<histo2>();

        public ObservableCollection<histo2> datashisto2 { get;private set; } = new ObservableCollection<histo2>();


        /// <summary>
        /// Donut slices of sales-side payment totals, one per libelle; datasdonut2 holds the
        /// purchase side.
        /// </summary>
        public ObservableCollection<histo3> datasdonut1 { get;private set; } = new ObservableCollection<histo3>();

        public ObservableCollection<histo3> datasdonut2 { get;private set; } = new ObservableCollection<histo3>();

        /// <summary>
        /// Per-date rows built by filtertype. Both the grid and Print read this list.
        /// </summary>
        public List<rotationjournalier2> items2 { get; set; } = new List<rotationjournalier2>();
        /// <summary>
        /// Rebuilds the grid, both trend charts and both payment donuts from the current date range
        /// and site selection. Any error is reported in a message; parts not yet rebuilt keep their previous results.
        /// </summary>
        private void filtertype(object sender, RoutedEventArgs e)
        {
            try
            {
                
                using (departmentContext dp = new departmentContext())
                {
                    // A null date editor drops that bound, so with both editors empty every
                    // rapportjournalier row is loaded. Site narrowing happens afterwards in
                    // memory.
                    var l0 = dp.rapportjournaliers.Where(x => true
                      && (datedebut.EditValue != null ? x.dateoperation.Date >= datedebut.DateTime.Date : true)
                      && (datefin.EditValue != null ? x.dateoperation.Date <= datefin.DateTime.Date : true)).ToList();
                    var l0s = new List<rapportjournalier>();
                    if (site.SelectedItems.Count > 0)
                    {
                        foreach (var selected in site.SelectedItems)
                        {
                            site item = (site)selected;
                            var tem2 = l0.FindAll(x => x.site == item.siteid).ToList();
                            if (tem2.Count > 0)
                            {
                                l0s.AddRange(tem2);
                            }
                        }
                    }
                    // The fallback to all rows applies only when no site is selected. If sites are
                    // selected but none match, l0s stays empty and the report shows nothing.
                    if(site.SelectedItems.Count==0 && l0s.Count == 0)
                    {
                        l0s=l0;
                    }
                    items2.Clear();
                    // Rows are keyed on the exact dateoperation value, time included, so two
                    // operations on the same day at different times give two rows.
                    items2 = l0s.Select(x => x.dateoperation).Distinct().Select(x=>new rotationjournalier2() { date=x}).ToList();

                    // l011 holds the same dates as a separate list so the loop below can remove
                    // and re-add items2 entries. Changing items2 while enumerating it would throw.
                    var l011 = l0s.Select(x => x.dateoperation).Distinct().Select(x => new rotationjournalier2() { date = x }).ToList();

                    // Each list keeps only one tab and typeop pair. Rows with any other pair are
                    // left out of every total.
                    var l1 = l0s.Where(x => x.tab == "cbl" && x.typeop == "CAVENTE").ToList();
                    var l2 = l0s.Where(x => x.tab == "cfacture" && x.typeop == "CAVENTE").ToList();
                    var l3 = l0s.Where(x => x.tab == "cbr" && x.typeop == "CAVENTE").ToList();
                    var l4 = l0s.Where(x => x.tab == "cavoir" && x.typeop == "CAVENTE").ToList();

                    var l5 = l0s.Where(x => x.tab == "fbl" && x.typeop == "CAACHAT").ToList();
                    var l6 = l0s.Where(x => x.tab == "ffacture" && x.typeop == "CAACHAT").ToList();
                    var l7 = l0s.Where(x => x.tab == "fbr" && x.typeop == "CAACHAT").ToList();
                    var l8 = l0s.Where(x => x.tab == "favoir" && x.typeop == "CAACHAT").ToList();

                    var l9 = l0s.Where(x => x.tab == "creglement" && x.typeop == "REGVENTE").ToList();
                    var l10 = l0s.Where(x => x.tab == "freglement" && x.typeop == "REGACHAT").ToList();
                    var l11 = l0s.Where(x => x.tab == "depense" && x.typeop == "DEPENSE").ToList();

                    foreach (var item in l011)
                    {
                        // Every row of the date is summed for each tab and type, across the
                        // sites used. A missing row counts as zero.
                        decimal ca11 = l1.Where(c => c.dateoperation == item.date).Sum(c => c.value);
                        decimal ca12 = l2.Where(c => c.dateoperation == item.date).Sum(c => c.value);
                        decimal ca13 = l3.Where(c => c.dateoperation == item.date).Sum(c => c.value);
                        decimal ca14 = l4.Where(c => c.dateoperation == item.date).Sum(c => c.value);

                        // Sales figure: cbl plus cfacture, minus cbr plus cavoir. Example: cbl
                        // 100, cfacture 50, cbr 20, cavoir 10 gives 150 − 30 = 120. The purchase
                        // figure below follows the same shape with the f-prefixed tabs.
                        decimal ca1 = (ca11 + ca12) - (ca13 + ca14);

                        decimal ca21 = l5.Where(c => c.dateoperation == item.date).Sum(c => c.value);
                        decimal ca22 = l6.Where(c => c.dateoperation == item.date).Sum(c => c.value);
                        decimal ca23 = l7.Where(c => c.dateoperation == item.date).Sum(c => c.value);
                        decimal ca24 = l8.Where(c => c.dateoperation == item.date).Sum(c => c.value);

                        decimal ca2 = (ca21 + ca22) - (ca23 + ca24);

                        decimal ca31 = l9.Where(c => c.dateoperation == item.date).Sum(c => c.value);

                        decimal ca32 = l10.Where(c => c.dateoperation == item.date).Sum(c => c.value);

                        decimal ca33 = l11.Where(c => c.dateoperation == item.date).Sum(c => c.value);
                        // First cannot fail here, because items2 and l011 come from the same
                        // distinct dates.
                        var lignejour = items2.Where(c => c.date == item.date).First();
                        // Removing and re-adding moves the row to the end of items2. Order does
                        // not matter, because the grid and the charts sort on date.
                        items2.Remove(lignejour);
                        lignejour.CaVente =ca1;
                        lignejour.CaAchat =ca2;
                        lignejour.RegVente =ca31;
                        lignejour.RegAchat =ca32;
                         lignejour.depense=ca33;
                        // The result is built from payments and expenses, not from the CaVente and
                        // CaAchat figures. Example: RegVente 500, RegAchat 200, depense 50 gives
                        // 250.
                        lignejour.resultat =(ca31-ca32-ca33); 
                        items2.Add(lignejour);
                    }
                    // The grid shows newest dates first.
                    grid.ItemsSource = items2.OrderByDescending(x => x.date);

                    // Both series are cleared first so repeated runs do not stack points from
                    // earlier ranges.
                    datashisto1.Clear();datashisto2.Clear();
                    foreach(var x in items2)
                    {

                        var pointvente = new histo2();
                        pointvente.date = x.date;
                        pointvente.value = x.CaVente;
                        datashisto1.Add(pointvente);

                        var pointachat = new histo2();
                        pointachat.date = x.date;
                        pointachat.value = x.CaAchat;
                        datashisto2.Add(pointachat);
                    }
                    // The charts get their points in ascending date order, the opposite of the
                    // grid.
                    histogram1.DataSource = datashisto1.OrderBy(x => x.date);
                    histogram2.DataSource = datashisto2.OrderBy(x => x.date);

                    // Payment-mode rows use the same date bounds and the same site rule as above,
                    // so the donuts cover the same selection as the grid.
                    var lr = dp.reglementmodes.Where(x => true
                      && (datedebut.EditValue != null ? x.dateoperation.Date >= datedebut.DateTime.Date : true)
                      && (datefin.EditValue != null ? x.dateoperation.Date <= datefin.DateTime.Date : true)).ToList();
                    var lrs = new List<reglementmode>();

                    if (site.SelectedItems.Count > 0)
                    {
                        foreach (var selected in site.SelectedItems)
                        {
                            site item = (site)selected;
                            var tem2 = lr.FindAll(x => x.site == item.siteid).ToList();
                            if (tem2.Count > 0)
                            {
                                lrs.AddRange(tem2);
                            }
                        }
                    }
                    if (site.SelectedItems.Count == 0 && lrs.Count == 0)
                    {
                        lrs = lr;
                    }

                    // Rows of each typeop are grouped by libelle and summed. Example: two REGVENTE
                    // rows with the same libelle worth 100 and 40 become one slice of 140. Rows
                    // with any other typeop appear in neither donut.
                    var lrtt = lrs.Where(x => x.typeop == "REGVENTE").GroupBy(x => new { x.libelle }).Select(x => new rotationjournalier3() { libelle = x.First().libelle, montant = x.Sum(y => y.value) }).ToList();
                    var lrtt1 = lrs.Where(x => x.typeop == "REGACHAT").GroupBy(x => new { x.libelle }).Select(x => new rotationjournalier3() { libelle = x.First().libelle, montant = x.Sum(y => y.value) }).ToList();
                    // Both slice collections are cleared before refilling, so each run replaces
                    // the previous slices.
                    datasdonut1.Clear();datasdonut2.Clear();
                    foreach(var x in lrtt)
                    {
                        var tranche = new histo3();
                        tranche.libelle = x.libelle;
                        tranche.total = x.montant;
                        datasdonut1.Add(tranche);
                    }

                    donut.DataSource = datasdonut1;

                    foreach (var x in lrtt1)
                    {
                        var tranche = new histo3();
                        tranche.libelle = x.libelle;
                        tranche.total = x.montant;
                        datasdonut2.Add(tranche);
                    }

                    donut.DataSource = datasdonut1;
                    donut2.DataSource = datasdonut2;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void Print(object sender, RoutedEventArgs e)
        {
            try
            {
                var source = new MyMasterObjectSource();

                ObservableCollection<rotationjournalier2> l0 = new ObservableCollection<rotationjournalier2>();
                // Copies the rows of the last filter run newest first, matching the grid order,
                // into the collection the report reads.
                foreach (var x in items2.OrderByDescending(x => x.date).ToList())
                {
                    l0.Add(x);
                }
                // Header dates are read from the editors when printing, not taken from the run
                // that built the rows. An empty editor leaves its parameter unset.
                if (datedebut.EditValue != null)
                {
                    source.paramstring = Convert.ToDateTime(datedebut.EditValue).ToShortDateString();
                }
                if (datefin.EditValue != null)
                {
                    source.paramstring2 = Convert.ToDateTime(datefin.EditValue).ToShortDateString();
                }

                source.rotationjournalier2s = l0;

                // Company details for the report come from mydbinit.mysociete at print time.
                source.mysociete = mydbinit.mysociete;
                // The report is chosen by the name "rapportjournalier" and filled from the source
                // built above.
                mycalcul.ShowReport(source, "rapportjournalier");
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// One grid and report row for one distinct operation timestamp. resultat is RegVente minus
        /// RegAchat minus depense.
        /// </summary>
        public class rotationjournalier2
        {
            public DateTime date { get; set; }

            public decimal CaVente { get; set; }

            public decimal CaAchat { get; set; }

            public decimal RegVente { get; set; }

            public decimal RegAchat { get; set; }

            public decimal depense { get; set; }

            public decimal resultat { get; set; }
        }

        /// <summary>
        /// Summed payment amount for one libelle within one typeop. It is copied into histo3 before
        /// display.
        /// </summary>
        public class rotationjournalier3
        {
            public decimal montant { get; set; }

            public string libelle { get; set; }
        }

        /// <summary>
        /// One point of a trend chart: a timestamp and that day's sales or purchase figure.
        /// </summary>
        public class histo2
        {
            public DateTime date { get; set; }

            public decimal value { get; set; }
        }
        /// <summary>
        /// One donut slice: a libelle and its summed payment total.
        /// </summary>
        public class histo3
        {
            public string libelle { get; set; }

            public decimal total { get; set; }
        }
    }
}
