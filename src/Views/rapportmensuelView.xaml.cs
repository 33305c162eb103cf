/*
 * Builds a monthly financial summary for a date range and a set of sites that the user chooses. It
 * shows the summary as a grid, two bar charts and two donut charts, and passes the grid rows to a
 * printed report. The constructor fills the site picker and sets the range to the current year up
 * to today. filtertype widens the range to whole months, loads rapportmensuel and
 * reglementmodemensuel rows, filters them in memory by date and site, and totals them. Print sends
 * the rows that filtertype last left in items2, so it prints an empty list until filtertype has
 * run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Galvalia.Model;
using System.Windows.Threading;
using Galvalia.ViewModels;
using Syncfusion.Windows.Controls;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour rapportmensuelView.xaml
    /// </summary>
    public partial class rapportmensuelView : UserControl
    {
        List<string> list { get; set; } = new List<string>();
        /// <summary>
        /// Bar-chart points, one per date row, holding CaVente (datashisto2 holds CaAchat).
        /// filtertype clears and refills both collections in place rather than replacing them.
        /// </summary>
        public ObservableCollection<histo2> datashisto1 { get; private set; } = new ObservableCollection<histo2>();
        public ObservableCollection<histo2> datashisto2 { get; private set; } = new ObservableCollection<histo2>();
        /// <summary>
        /// Donut slices holding payment totals per libelle over the whole range: sales payments
        /// here, purchase payments in datasdonut2.
        /// </summary>
        public ObservableCollection<histo3> datasdonut1 { get; private set; } = new ObservableCollection<histo3>();
        public ObservableCollection<histo3> datasdonut2 { get; private set; } = new ObservableCollection<histo3>();
        /// <summary>
        /// Grid rows, one per distinct dateoperation value. filtertype replaces this list on each
        /// run, and Print reads it as it was last left.
        /// </summary>
        public List<rotationmensuel2> items2 { get; set; } = new List<rotationmensuel2>();

        /// <summary>
        /// One summary row per dateoperation value. The date is kept as the source text, so sorting
        /// on it compares strings, not dates.
        /// </summary>
        public class rotationmensuel2
        {
            public String date { get; set; }
            public decimal CaVente { get; set; }

            public decimal CaAchat { get; set; }

            public decimal RegVente { get; set; }

            public decimal RegAchat { get; set; }

            public decimal depense { get; set; }
            public decimal resultat { get; set; }
        }

        /// <summary>
        /// Payment total for one libelle. It is copied into histo3 before it reaches the donuts.
        /// </summary>
        public class rotationmensuel3
        {
            public decimal montant { get; set; }
            public String libelle { get; set; }
        }


        public class histo2
        {
            public string date { get; set; }
            public decimal value { get; set; }
        }

        public class histo3
        {
            public string libelle { get; set; }
            public decimal total { get; set; }
        }

        /// <summary>
        /// Sets the range to January 1 of the current year through today and loads every site into
        /// the picker. Any exception, including a database failure, is swallowed and leaves the
        /// view without sites.
        /// </summary>
        public rapportmensuelView()
        {
            try
            {
                InitializeComponent();
                datedebut.EditValue = new DateTime(DateTime.Now.Year, 1, 1);
                datefin.EditValue = DateTime.Now;
                using (departmentContext model = new departmentContext())
                {
                    List<Galvalia.Model.site> allbs = model.sites.ToList();
                    site.ItemsSource = allbs;
                }
            }
            catch (Exception) { }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Closing removes the tab by its id, the menu link's libelle "rapportmensuelView".
            DevAVDbViewModel.DefaultMenu.RemoveByid("rapportmensuelView");
        }

        public long siteid { get; set; }

        public decimal CaVente { get; set; }

        public decimal CaAchat { get; set; }

        public decimal RegVente { get; set; }

        public decimal RegAchat { get; set; }
        public decimal Depense { get; set; }
        public decimal resultat { get; set; }

        private void filtertype(object sender, RoutedEventArgs e)
        {
            // Any exception is swallowed. Controls updated before the failure keep their new data,
            // and controls updated after it keep their old data.
            try
            {
                using (departmentContext model = new departmentContext())
                {
                    // Widens the range to whole months when both dates are set: the start moves to
                    // the first of its month and the end to the last day of its month. For
                    // example, 15 Mar to 10 Jun becomes 1 Mar to 30 Jun.
                    if (datedebut.EditValue != null && datefin.EditValue != null)
                    {
                        int days = DateTime.DaysInMonth(datefin.EditValue.ToDateTime().Year, datefin.EditValue.ToDateTime().Month);
                        datefin.EditValue = new DateTime(datefin.EditValue.ToDateTime().Year, datefin.EditValue.ToDateTime().Month, days);
                        datedebut.EditValue = new DateTime(datedebut.EditValue.ToDateTime().Year, datedebut.EditValue.ToDateTime().Month, 1);
                    }
                    else if (datedebut.EditValue != null && datefin.EditValue == null)
                    {
                        // With only a start, the end becomes December 31 of the start's year.
                        datefin.EditValue = new DateTime(datedebut.EditValue.ToDateTime().Year, 12, 31);
                        datedebut.EditValue = new DateTime(datedebut.EditValue.ToDateTime().Year, datedebut.EditValue.ToDateTime().Month, 1);
                    }
                    else if (datedebut.EditValue == null && datefin.EditValue != null)
                    {
                        // With only an end, the start becomes January 1 of the end's year. The end
                        // is set first, but its year does not change, so the start comes out the
                        // same.
                        int days = DateTime.DaysInMonth(datefin.EditValue.ToDateTime().Year, datefin.EditValue.ToDateTime().Month);
                        datefin.EditValue = new DateTime(datefin.EditValue.ToDateTime().Year, datefin.EditValue.ToDateTime().Month, days);
                        datedebut.EditValue = new DateTime(datefin.EditValue.ToDateTime().Year, 1, 1);
                    }
                    else if (datedebut.EditValue == null && datefin.EditValue == null)
                    {
                        // With no dates, the range becomes the whole current calendar year.
                        DateTime date = DateTime.Now;
                        int days = DateTime.DaysInMonth(date.Year, date.Month);
                        DateTime dateTime = new DateTime(date.Year, 12, 31);
                        datefin.EditValue = dateTime;
                        DateTime todateTime = new DateTime(date.Year, 1, 1);
                        datedebut.EditValue = todateTime;
                    }

                    // Every row is read into memory and the date test runs on the client.
                    // dateoperation is text parsed by Convert.ToDateTime, so a row that cannot be
                    // parsed throws and stops the whole refresh.
                    List<rapportmensuel> allbsdeb = model.rapportmensuels.ToList().Where(x => (datedebut.EditValue != null ? Convert.ToDateTime(x.dateoperation).Date >= datedebut.EditValue.ToDateTime() : true) && (datefin.EditValue != null ? Convert.ToDateTime(x.dateoperation).Date <= datefin.EditValue.ToDateTime() : true)).ToList();
                    List<rapportmensuel> allbsdeb2 = new List<rapportmensuel>();
                    // With sites selected, rows are gathered for each selected site. If the
                    // selected sites have no rows, the result is empty rather than falling back to
                    // all sites.
                    if (site.SelectedItems.Count > 0)
                    {
                        foreach (Model.site item in site.SelectedItems)
                        {
                            List<rapportmensuel> allbsdeb3 = allbsdeb.FindAll(x => x.site == item.siteid).ToList();

                            if (allbsdeb3.Count > 0)
                            {
                                allbsdeb2.AddRange(allbsdeb3);
                            }
                        }
                    }
                    // No site selected means rows from every site are used.
                    if (site.SelectedItems.Count == 0 && allbsdeb2.Count == 0)
                    {
                        allbsdeb2 = allbsdeb;
                    }

                    items2.Clear();
                    // items2 and bin are equal but separate lists, each with one row per distinct
                    // date. The loop below enumerates bin so that it can remove and re-add rows in
                    // items2 without changing the list it is iterating.
                    items2 = allbsdeb2.GroupBy(st => st.dateoperation).Select(g => g.First()).Select(x => new rotationmensuel2() { date = x.dateoperation }).ToList();
                    List<rotationmensuel2> bin = allbsdeb2.GroupBy(to => to.dateoperation).Select(g => g.First()).Select(x => new rotationmensuel2() { date = x.dateoperation }).ToList();

                    // Each tab and typeop pair picks one kind of document. Rows with any other
                    // combination are left out of every total.
                    List<rapportmensuel> cavente = allbsdeb2.Where(x => x.tab == "cbl" && x.typeop == "CAVENTE").ToList(); ;
                    List<rapportmensuel> cavente2 = allbsdeb2.Where(x => x.tab == "cfacture" && x.typeop == "CAVENTE").ToList(); ;
                    List<rapportmensuel> cavente3 = allbsdeb2.Where(x => x.tab == "cbr" && x.typeop == "CAVENTE").ToList(); ;
                    List<rapportmensuel> Cavente4 = allbsdeb2.Where(x => x.tab == "cavoir" && x.typeop == "CAVENTE").ToList(); ;

                    List<rapportmensuel> cachat1 = allbsdeb2.Where(x => x.tab == "fbl" && x.typeop == "CAACHAT").ToList(); ;
                    List<rapportmensuel> cachat2 = allbsdeb2.Where(x => x.tab == "ffacture" && x.typeop == "CAACHAT").ToList(); ;
                    List<rapportmensuel> cachat3 = allbsdeb2.Where(x => x.tab == "fbr" && x.typeop == "CAACHAT").ToList(); ;
                    List<rapportmensuel> cachat4 = allbsdeb2.Where(x => x.tab == "favoir" && x.typeop == "CAACHAT").ToList(); ;

                    List<rapportmensuel> regvente = allbsdeb2.Where(x => x.tab == "creglement" && x.typeop == "REGVENTE").ToList(); ;
                    List<rapportmensuel> regachat = allbsdeb2.Where(x => x.tab == "freglement" && x.typeop == "REGACHAT").ToList(); ;
                    List<rapportmensuel> Depense = allbsdeb2.Where(x => x.tab == "depense" && x.typeop == "DEPENSE").ToList(); ;

                    // Fills each date row in items2 with its totals taken from the lists above.
                    foreach (rotationmensuel2 item in bin)
                    {
                        // Every row for each tab and month is summed, across the sites used. A
                        // missing row counts as zero.
                        decimal cav = cavente.Where(x => x.dateoperation == item.date).Sum(x => x.value);
                        decimal cav2 = cavente2.Where(x => x.dateoperation == item.date).Sum(x => x.value);
                        decimal cav3 = cavente3.Where(x => x.dateoperation == item.date).Sum(x => x.value);
                        decimal cav4 = Cavente4.Where(x => x.dateoperation == item.date).Sum(x => x.value);
                        // Sales turnover is cbl plus cfacture, minus cbr and cavoir. For example,
                        // 1000 + 500 - (200 + 100) = 1200.
                        decimal val = (cav + cav2) - (cav3 + cav4);

                        decimal cach = cachat1.Where(x => x.dateoperation == item.date).Sum(x => x.value);
                        decimal cach2 = cachat2.Where(x => x.dateoperation == item.date).Sum(x => x.value);
                        decimal cach3 = cachat3.Where(x => x.dateoperation == item.date).Sum(x => x.value);
                        decimal cach4 = cachat4.Where(x => x.dateoperation == item.date).Sum(x => x.value);
                        // Purchase turnover follows the same pattern: fbl plus ffacture, minus fbr
                        // and favoir.
                        decimal valca = (cach + cach2) - (cach3 + cach4);

                        decimal rev = regvente.Where(x => x.dateoperation == item.date).Sum(x => x.value);
                        decimal raa = regachat.Where(x => x.dateoperation == item.date).Sum(x => x.value);
                        decimal dep = Depense.Where(x => x.dateoperation == item.date).Sum(x => x.value);
                        // Removing and re-adding the row moves it to the end of items2. This order
                        // is never shown directly, because the grid, the charts and Print all sort
                        // by date.
                        rotationmensuel2 itemobj = items2.First(c => c.date == item.date);
                        items2.Remove(itemobj);
                        itemobj.CaVente = val;
                        itemobj.CaAchat = valca;
                        itemobj.RegVente = rev;
                        itemobj.RegAchat = raa;
                        itemobj.depense = dep;
                        // The result uses only payments and expenses, not turnover. For example,
                        // RegVente 800, RegAchat 300 and depense 100 give 400.
                        itemobj.resultat = rev - raa - dep;
                        items2.Add(itemobj);
                    }

                    // The grid shows the newest date first and the charts the oldest first. Both
                    // sort the date text, which is chronological only if the text format sorts
                    // that way.
                    grid.ItemsSource = items2.OrderByDescending(x => x.date);
                    datashisto1.Clear();
                    datashisto2.Clear();
                    foreach (var a in items2)
                    {
                        histo2 his = new histo2();
                        his.date = a.date;
                        his.value = a.CaVente;
                        datashisto1.Add(his);

                        histo2 his2 = new histo2();
                        his2.date = a.date;
                        his2.value = a.CaAchat;
                        datashisto2.Add(his2);
                    }

                    // Each bar chart gets its points in ascending date-text order.
                    histogram1.DataSource = datashisto1.OrderBy(x => x.date);
                    histogram2.DataSource = datashisto2.OrderBy(x => x.date);


                    List<reglementmodemensuel> reglementmodemensuels = model.reglementmodemensuels.ToList();
                    // Payment-mode rows get the same date and site filtering as the rows above,
                    // but the dates are compared against the pickers' DateTime values.
                    List<reglementmodemensuel> reglementmodemensuelss = model.reglementmodemensuels.ToList().Where(x => (datedebut.EditValue != null ? Convert.ToDateTime(x.dateoperation).Date >= datedebut.DateTime.Date : true) && (datefin.EditValue != null ? Convert.ToDateTime(x.dateoperation).Date <= datefin.DateTime.Date : true)).ToList();
                    List<reglementmodemensuel> reglementmodemensuelss2 = new List<reglementmodemensuel>();
                    if (site.SelectedItems.Count > 0)
                    {
                        foreach (Model.site item in site.SelectedItems)
                        {
                            List<reglementmodemensuel> allbsdeb3 = reglementmodemensuelss.FindAll(x => x.site == item.siteid).ToList();
                            if (allbsdeb3.Count > 0)
                            {
                                reglementmodemensuelss2.AddRange(allbsdeb3);
                            }
                        }
                    }
                    if (site.SelectedItems.Count == 0 && reglementmodemensuelss2.Count == 0)
                    {
                        reglementmodemensuelss2 = reglementmodemensuelss;
                    }

                    // Sales payments are totalled per libelle over the whole range, not per date.
                    // For example, two REGVENTE rows with the same libelle, worth 300 and 200,
                    // give one slice of 500.
                    List<rotationmensuel3> regversment = reglementmodemensuelss2.Where(x => x.typeop == "REGVENTE").GroupBy(x => new { x.libelle }).Select(x => new rotationmensuel3()
                    {
                        libelle = x.First().libelle,
                        montant = x.Sum(y => y.value),

                    }).ToList();

                    // Purchase payments are grouped and totalled the same way for the second
                    // donut.
                    List<rotationmensuel3> regachatt = reglementmodemensuelss2.Where(x => x.typeop == "REGACHAT").GroupBy(x => new { x.libelle }).Select(x => new rotationmensuel3()
                    {
                        libelle = x.First().libelle,
                        montant = x.Sum(y => y.value),

                    }).ToList();
                    datasdonut1.Clear();
                    datasdonut2.Clear();
                    foreach (var a in regversment)
                    {
                        histo3 his = new histo3();
                        his.libelle = a.libelle;
                        his.total = a.montant;
                        datasdonut1.Add(his);
                    }
                    donut.DataSource = datasdonut1;

                    foreach (var a in regachatt)
                    {
                        histo3 his = new histo3();
                        his.libelle = a.libelle;
                        his.total = a.montant;
                        datasdonut2.Add(his);
                    }
                    donut.DataSource = datasdonut1;
                    // Each donut is bound to its own collection, which is rebuilt on every run.
                    donut2.DataSource = datasdonut2;
                }
            }
            catch (Exception)
            {
            }

        }

        private void Print(object sender, RoutedEventArgs e)
        {
            try
            {
                // The report receives a copy of the grid rows, newest first, plus the date texts
                // as the pickers display them. A date left empty leaves its parameter unset.
                MyMasterObjectSource myMasterObjectSource = new MyMasterObjectSource();
                ObservableCollection<rotationmensuel2> rotationmensuel2s = new ObservableCollection<rotationmensuel2>();
                foreach (rotationmensuel2 item in items2.OrderByDescending(x => x.date).ToList())
                {
                    rotationmensuel2s.Add(item);
                }
                if (datedebut.EditValue != null)
                {
                    myMasterObjectSource.paramstring = datedebut.DisplayText;
                }
                if (datefin.EditValue != null)
                {
                    myMasterObjectSource.paramstring2 = datefin.DisplayText;
                }

                myMasterObjectSource.rotationmensuel2s = rotationmensuel2s;
                myMasterObjectSource.mysociete = mydbinit.mysociete;
                // The report is picked by the name "rapportmensuel". Any failure while building or
                // showing it is swallowed.
                mycalcul.ShowReport(myMasterObjectSource, "rapportmensuel");
            }
            catch (Exception)
            {
            }
        }
    }
}
