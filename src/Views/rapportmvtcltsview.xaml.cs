/*
 * Builds a per-client report of monthly net sales over one year, filtered by zone and by employee,
 * and shows it in a grid, two charts and a printable report. Valider turns the chosen period into
 * whole-month bounds and reads the caventes rows. It narrows them first by the selected zones and
 * then by the selected employees, and nets four kinds of rows per client and month into the items2
 * list. For each client with a positive total it then adds the days since the newest invoice,
 * delivery or order. It passes items2 to grid1, which hides month columns past the period's end,
 * and to dashbord, which fills the chart collections. Print also reads items2, so it shows
 * whatever the last Valider run left there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Collections.ObjectModel;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Galvalia.ViewModels;
using DevExpress.Xpf.Core;
using Syncfusion.Windows.Controls;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour rapportmvtcltsView.xaml
    /// </summary>
    public partial class rapportmvtcltsView : UserControl
    {
        /// <summary>
        /// Progress dialog that Valider opens during the per-client document lookups. It is kept in
        /// a field so both the normal path and the catch block can close it.
        /// </summary>
        ProgressDialog pb;

        public long siteid { get; set; }

        public decimal CaVente { get; set; }
        public decimal CaAchat { get; set; }

        public decimal RegVente { get; set; }
        public decimal RegAchat { get; set; }
        public decimal Depense { get; set; }

        public decimal resultat { get; set; }
        private List<string> list { get; set; } = new List<string>();
        /// <summary>
        /// Sets the default period and fills the zone and employee selectors. Any error here is
        /// swallowed, which leaves the selectors without items.
        /// </summary>
        public rapportmvtcltsView()
        {
            try
            {
                InitializeComponent();
                // The default period runs from 1 January to 31 December of the current year, so a
                // first Valider run covers the whole year.
                myperiode.Start = new DateTime(DateTime.Now.Year, 1, 1);
                myperiode.End = new DateTime(DateTime.Now.Year, 12, 31);
                // ToList loads the rows before the context is disposed at the end of the using
                // block, so the selectors keep their items afterwards.
                using (var db = new departmentContext())
                {
                    zone.ItemsSource = db.clientcategorie2s.ToList();
                    commercial.ItemsSource = db.employees.ToList();
                    
                }

            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Computes the report into items2, then refreshes the grid, its month columns and the
        /// charts. Errors are shown in a message box, and the progress dialog is closed on both
        /// paths.
        /// </summary>
        private void Valider()
        {
            try
            {
                DateTime debut = new DateTime();
                DateTime fin = new DateTime();
                using (var db = new departmentContext())
                {
                    List<cavente> Items = new List<cavente>();
                    // Each end of the period is widened to whole months. For example, with a start
                    // of 15 March and an end of 10 June of one year, debut is 1 March and fin is
                    // 30 June.
                    if (myperiode.Start!=null && myperiode.End !=null)
                    {
                        // Both ends must fall in the same year because the month columns M1 to M12
                        // carry no year. On a mismatch the method shows a message and returns
                        // before touching the grid or items2.
                        if (myperiode.Start.ToDateTime().Year != myperiode.End.ToDateTime().Year)
                        {
                            DXMessageBox.Show("date n'est pas dans la meme année");
                            return;
                        }
                        // DaysInMonth gives the last day of the end month, such as 29 for February
                        // in a leap year.
                        int daysInMonth = DateTime.DaysInMonth(myperiode.End.ToDateTime().Year, myperiode.End.ToDateTime().Month);
                        fin = new DateTime(myperiode.End.ToDateTime().Year, myperiode.End.ToDateTime().Month, daysInMonth);
                        debut = new DateTime(myperiode.Start.ToDateTime().Year, myperiode.Start.ToDateTime().Month, 1);
                    }
                    else if (myperiode.Start != null && myperiode.End == null)
                    {
                        // With only a start, the period runs from the first of the start month to
                        // 31 December of that year.
                        fin = new DateTime(myperiode.Start.ToDateTime().Year, 12, 31);
                        debut = new DateTime(myperiode.Start.ToDateTime().Year, myperiode.Start.ToDateTime().Month, 1);
                    }
                    else if (myperiode.Start == null && myperiode.End != null)
                    {
                        // With only an end, the period runs from 1 January of the end's year to
                        // the last day of the end month.
                        int daysInMonth = DateTime.DaysInMonth(myperiode.End.ToDateTime().Year, myperiode.End.ToDateTime().Month);
                        fin = new DateTime(myperiode.End.ToDateTime().Year, myperiode.End.ToDateTime().Month, daysInMonth);
                        debut = new DateTime(myperiode.End.ToDateTime().Year, 1, 1);
                    }
                    else if (myperiode.Start == null && myperiode.End == null)
                    {
                        // With neither end set, the period is the whole current year.
                        var dt = DateTime.Now;
                        int daysInMonth = DateTime.DaysInMonth(dt.Year, dt.Month);
                        fin = new DateTime(dt.Year, 12, 31);
                        debut = new DateTime(dt.Year, 1, 1);
                    }
                        // dateoperation is stored as text, which the server cannot convert, so the rows are read and it is converted to a date before
                        // comparing with the whole-month bounds, which include both ends.
                        Items = db.caventes.AsEnumerable().Where(x=> Convert.ToDateTime(x.dateoperation).Date>=debut.Date && Convert.ToDateTime(x.dateoperation).Date <= fin.Date).ToList();

                    // Zone filter: for each selected zone, the rows whose zoneclient equals that
                    // zone's id are appended to itemZ.
                    List<cavente> itemZ = new List<cavente>();
                    if (zone.SelectedItems.Count > 0)
                    {
                        foreach (clientcategorie2 item in zone.SelectedItems)
                        {
                            var items = Items.FindAll(x => x.zoneclient == item.clientcategorie2id).ToList();
                            if (items.Count > 0)
                            {
                                itemZ.AddRange(items);
                            }
                        }
                    }
                    // With no zone selected, every row in the period passes. If zones are selected
                    // but none of them match, itemZ stays empty and the report comes out empty.
                    if (zone.SelectedItems.Count == 0 && itemZ.Count == 0)
                    {
                        itemZ = Items;
                    }

                    // Employee filter: it works the same way as the zone filter but applies to the
                    // zone result, so a row must pass both filters.
                    List<cavente> itemZC = new List<cavente>();
                    if (commercial.SelectedItems.Count > 0)
                    {
                        foreach (employee item in commercial.SelectedItems)
                        {
                            var items = itemZ.FindAll(x => x.commercial == item.employeeid).ToList();
                            if (items.Count > 0)
                            {
                                itemZC.AddRange(items);
                            }
                        }
                    }
                    if (commercial.SelectedItems.Count == 0 && itemZC.Count == 0)
                    {
                        itemZC = itemZ;
                    }


                    // items2 gets one row per clientcode, taken from that client's first row, with
                    // total starting at 0. A null clientid makes Value throw, and the outer catch
                    // shows that error.
                    items2.Clear();
                    this.items2 = itemZC
                             .GroupBy(e => e.clientcode)
                             .Select(g => g.First()) // select one element from each group
                             .Select(x => new Caventeparclient
                             {
                                 clientcode = x.clientcode,
                                 dateoperation = x.dateoperation,
                                 nom = x.nom,
                                 clientid = x.clientid.Value,
                                 total = 0
                             }).ToList();

                    // One entry per distinct pair of client and dateoperation text. The loop below
                    // nets the amounts for each pair.
                    var results = itemZC
                           .GroupBy(x => new { x.clientcode, x.dateoperation })
                           .Select(g => g.First()) // select one element from each group
                           .Select(x => new Caventeparclient
                           {
                               clientcode = x.clientcode,
                               dateoperation = x.dateoperation,
                               nom = x.nom,
                               clientid = x.clientid.Value
                           })
                           .ToList();

                    // Filtrage des éléments selon les propriétés typeop et tab
                    var caventeList = itemZC.Where(x => x.tab == "cbl" && x.typeop == "CAVENTE").ToList();
                    // Only rows whose typeop is CAVENTE count. cbl and cfacture rows add to the
                    // net amount, and cbr and cavoir rows subtract from it.
                    var reglementList = itemZC.Where(x => x.tab == "cfacture" && x.typeop == "CAVENTE").ToList();
                    var avoirdevisList = itemZC.Where(x => x.tab == "cbr" && x.typeop == "CAVENTE").ToList();
                    var avoirsauveList = itemZC.Where(x => x.tab == "cavoir" && x.typeop == "CAVENTE").ToList();

                    foreach (var item1 in results)
                    {

                            // Each of the four lists is narrowed to the rows for the current
                            // client and dateoperation text.
                            var caventeResults = caventeList.Where(c => c.clientcode == item1.clientcode && c.dateoperation == item1.dateoperation).ToList();
                            var reglementResults = reglementList.Where(c => c.clientcode == item1.clientcode && c.dateoperation == item1.dateoperation).ToList();
                            var avoirdevisResults = avoirdevisList.Where(c => c.clientcode == item1.clientcode && c.dateoperation == item1.dateoperation).ToList();
                            var avoirsauveResults = avoirsauveList.Where(c => c.clientcode == item1.clientcode && c.dateoperation == item1.dateoperation).ToList();

                        decimal? Cavente = 0;
                        decimal? reglement = 0;
                        decimal? avoirdevis = 0;
                        decimal? avoirsauve = 0;

                        // Null values are skipped. Because every sum starts at 0, the net amount
                        // is never null.
                        foreach (var item2 in caventeResults) { if (item2.value != null) { Cavente += item2.value; } }
                        foreach (var item2 in reglementResults) { if (item2.value != null) { reglement += item2.value; } }
                        foreach (var item2 in avoirdevisResults) { if (item2.value != null) { avoirdevis += item2.value; } }
                        foreach (var item2 in avoirsauveResults) { if (item2.value != null) { avoirsauve += item2.value; } }


                        // For example, cbl 100, cfacture 50, cbr 20 and cavoir 10 give a net
                        // amount of 100 + 50 - 20 - 10 = 120.
                        decimal? sum = Cavente + reglement - avoirdevis - avoirsauve;

                        // First always finds a row because items2 was built from the same itemZC.
                        // Removing the row and adding it back moves it to the end of the list, and
                        // the net amount is added to the client's running total.
                        var item11 = items2.Where(c => c.clientcode == item1.clientcode).First();
                        items2.Remove(item11);
                        item11.total = item11.total + sum ?? 0;

                        // The month is taken from the first two characters of dateoperation. Text
                        // that does not begin with 01 to 12 adds only to total and sets no month
                        // column.
                        if (item1.dateoperation.StartsWith("01"))
                        {
                            item11.M1 = sum ?? 0;
                        }
                        else if (item1.dateoperation.StartsWith("02"))
                        {
                            item11.M2 = sum ?? 0;
                        }
                        else if (item1.dateoperation.StartsWith("03"))
                        {
                            item11.M3 = sum ?? 0;
                        }
                        else if (item1.dateoperation.StartsWith("04"))
                        {
                            item11.M4 = sum ?? 0;
                        }
                        else if (item1.dateoperation.StartsWith("05"))
                        {
                            item11.M5 = sum ?? 0;
                        }
                        else if (item1.dateoperation.StartsWith("06"))
                        {
                            item11.M6 = sum ?? 0;
                        }
                        else if (item1.dateoperation.StartsWith("07"))
                        {
                            item11.M7 = sum ?? 0;
                        }
                        else if (item1.dateoperation.StartsWith("08"))
                        {
                            item11.M8 = sum ?? 0;
                        }
                        else if (item1.dateoperation.StartsWith("09"))
                        {
                            item11.M9 = sum ?? 0;
                        }
                        else if (item1.dateoperation.StartsWith("10"))
                        {
                            item11.M10 = sum ?? 0;
                        }
                        else if (item1.dateoperation.StartsWith("11"))
                        {
                            item11.M11 = sum ?? 0;
                        }
                        else if (item1.dateoperation.StartsWith("12"))
                        {
                            item11.M12 = sum ?? 0;
                        }
                        items2.Add(item11);
                    }
                    // The progress maximum is ten times the number of clients with a positive
                    // total. Each such client advances the bar by 10, so the bar ends full.
                    int cc = 0;
                    pb = new ProgressDialog();
                    pb.SetProgressProprity(1, mycalcul.Count(items2.Where(x => x.total > 0)) * 10, false);
                    pb.Show();
                    // Only clients with a positive total get the document lookups. The others keep
                    // nbrdernier at 0 and reclamation unset.
                    foreach (var item in items2.Where(x=>x.total>0))
                    {
                        cc++;
                        pb.UpdateProgress(cc * 10);
                        item.reclamation = "----";
                        // Latest invoice of the client that is linked to neither a delivery nor an
                        // order.
                        var facture = db.cfactures
                         .Where(x => x.clientid == item.clientid && x.cblid == null && x.ccommandeid == null)
                         .OrderByDescending(x => x.cfacturedate)
                         .FirstOrDefault();
                        // Latest delivery of the client that is not linked to an order.
                        var cbl = db.cbls
                        .Where(x => x.clientid == item.clientid && x.ccommandeid == null)
                        .OrderByDescending(x => x.cbldate)
                        .FirstOrDefault();
                        // Latest order of the client.
                        var ccommande = db.ccommandes
                        .Where(x => x.clientid == item.clientid )
                        .OrderByDescending(x => x.ccommandedate)
                        .FirstOrDefault();

                        // Year 1 marks a missing document. If none of the three is found, the
                        // maximum stays at that mark and nbrdernier is left at 0.
                        DateTime dateinit = new DateTime(1,1,1);
                        DateTime datef = dateinit;
                        DateTime datec = dateinit;
                        DateTime datecom = dateinit;
                        if (facture != null)
                        {
                            datef = facture.cfacturedate;
                        }
                        if (cbl != null)
                        {
                            datec = cbl.cbldate;
                        }
                        if (ccommande != null)
                        {
                            datecom = ccommande.ccommandedate;
                        }
                        // The newest of the three dates is used. For example, an invoice on 3 May,
                        // a delivery on 10 May and no order give 10 May.
                        DateTime maxDate = new List<DateTime> { datef, datec, datecom }.Max();
                        if (maxDate != dateinit)
                        {
                            var dt2 = DateTime.Now;
                            // Both values are whole dates, so TotalDays is a whole number and its
                            // text parses as an int. A document dated after today gives a negative
                            // count.
                            TimeSpan ts = dt2.Date - maxDate.Date;
                            // 2. Get the total number of days between both dates
                            item.nbrdernier = int.Parse(ts.TotalDays.ToString());
                        }

                    }
                    // The grid is shown sorted by total in descending order. grid1 and dashbord
                    // then read the period and the freshly built items2.
                    grid.ItemsSource = items2.OrderByDescending(x => x.total);
                    grid1();
                    dashbord();
                }
                // The dialog is closed only on this path and in the catch. The early return for a
                // year mismatch happens before any dialog is opened in that run.
                if (pb != null) { pb.Close(); }
            }

            catch (Exception ex)
            {
                // Any failure, such as an unparsable dateoperation or a null clientid, closes the
                // dialog and shows the exception text.
                if (pb != null) { pb.Close(); }
                DXMessageBox.Show(ex.Message);
            }

        }


        /// <summary>
        /// One report row per client. M1 to M12 hold the net amount per month, total is the sum of
        /// all nets added for the client, and nbrdernier is the day count since the newest
        /// document. reclamation is shown as "----" for clients with a positive total.
        /// </summary>
        public class Caventeparclient
        {
            public long clientid { get; set; }
            public string clientcode { get; set; }
            public string nom { get; set; }
            public decimal M1 { get; set; }
            public decimal M2 { get; set; }
            public decimal M3 { get; set; }
            public decimal M4 { get; set; }
            public decimal M5 { get; set; }
            public decimal M6 { get; set; }
            public decimal M7 { get; set; }
            public decimal M8 { get; set; }
            public decimal M9 { get; set; }
            public decimal M10 { get; set; }
            public decimal M11 { get; set; }
            public decimal M12 { get; set; }
            public string dateoperation { get; set; }
            public decimal Cavente { get; set; }
            public decimal total { get; set; }

            public int nbrdernier { get; set; }
            public string reclamation { get; set; }
        }

        /// <summary>
        /// Closes this view by removing its entry, by id, from the default menu.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DevAVDbViewModel.DefaultMenu.RemoveByid("rapportmvtcltsView");
        }


        /// <summary>
        /// Runs the report when the event fires.
        /// </summary>
        private void filtertype(object sender, RoutedEventArgs e)
        {
            try
            {
                // Errors inside Valider are shown in a message box; errors here are swallowed.
                Valider();
            }
            catch (Exception ex)
            {

            }

        }
        /// <summary>
        /// Shows the month columns M1 up to the period's end month and hides the later ones. For
        /// example, an end in April leaves M1 to M4 visible and hides M5 to M12. Errors are
        /// swallowed.
        /// </summary>
        private void grid1()
        {
            try
            {
                // The month comes from the end of the period only, or December when no end is set.
                // December falls through the switch and keeps all twelve columns.
                var month = myperiode.End != null ? myperiode.End.Value.Month : 12;
                // All twelve columns are first made visible so that columns hidden by an earlier
                // run with an earlier end month reappear.
                grid.Columns["M1"].Visible = true;
                grid.Columns["M2"].Visible = true;
                grid.Columns["M3"].Visible = true;
                grid.Columns["M4"].Visible = true;
                grid.Columns["M5"].Visible = true;
                grid.Columns["M6"].Visible = true;
                grid.Columns["M7"].Visible = true;
                grid.Columns["M8"].Visible = true;
                grid.Columns["M9"].Visible = true;
                grid.Columns["M10"].Visible = true;
                grid.Columns["M11"].Visible = true;
                grid.Columns["M12"].Visible = true;

                switch (month)
                {
                    case 1:
                        grid.Columns["M2"].Visible = false;
                        grid.Columns["M3"].Visible = false;
                        grid.Columns["M4"].Visible = false;
                        grid.Columns["M5"].Visible = false;
                        grid.Columns["M6"].Visible = false;
                        grid.Columns["M7"].Visible = false;
                        grid.Columns["M8"].Visible = false;
                        grid.Columns["M9"].Visible = false;
                        grid.Columns["M10"].Visible = false;
                        grid.Columns["M11"].Visible = false;
                        grid.Columns["M12"].Visible = false;
                        break;
                    case 2:
                        grid.Columns["M3"].Visible = false;
                        grid.Columns["M4"].Visible = false;
                        grid.Columns["M5"].Visible = false;
                        grid.Columns["M6"].Visible = false;
                        grid.Columns["M7"].Visible = false;
                        grid.Columns["M8"].Visible = false;
                        grid.Columns["M9"].Visible = false;
                        grid.Columns["M10"].Visible = false;
                        grid.Columns["M11"].Visible = false;
                        grid.Columns["M12"].Visible = false;
                        break;
                    case 3:
                        grid.Columns["M4"].Visible = false;
                        grid.Columns["M5"].Visible = false;
                        grid.Columns["M6"].Visible = false;
                        grid.Columns["M7"].Visible = false;
                        grid.Columns["M8"].Visible = false;
                        grid.Columns["M9"].Visible = false;
                        grid.Columns["M10"].Visible = false;
                        grid.Columns["M11"].Visible = false;
                        grid.Columns["M12"].Visible = false;
                        break;
                    case 4:
                        grid.Columns["M5"].Visible = false;
                        grid.Columns["M6"].Visible = false;
                        grid.Columns["M7"].Visible = false;
                        grid.Columns["M8"].Visible = false;
                        grid.Columns["M9"].Visible = false;
                        grid.Columns["M10"].Visible = false;
                        grid.Columns["M11"].Visible = false;
                        grid.Columns["M12"].Visible = false;
                        break;
                    case 5:
                        grid.Columns["M6"].Visible = false;
                        grid.Columns["M7"].Visible = false;
                        grid.Columns["M8"].Visible = false;
                        grid.Columns["M9"].Visible = false;
                        grid.Columns["M10"].Visible = false;
                        grid.Columns["M11"].Visible = false;
                        grid.Columns["M12"].Visible = false;
                        break;
                    case 6:
                        grid.Columns["M7"].Visible = false;
                        grid.Columns["M8"].Visible = false;
                        grid.Columns["M9"].Visible = false;
                        grid.Columns["M10"].Visible = false;
                        grid.Columns["M11"].Visible = false;
                        grid.Columns["M12"].Visible = false;
                        break;
                    case 7:
                        grid.Columns["M8"].Visible = false;
                        grid.Columns["M9"].Visible = false;
                        grid.Columns["M10"].Visible = false;
                        grid.Columns["M11"].Visible = false;
                        grid.Columns["M12"].Visible = false;
                        break;
                    case 8:
                        grid.Columns["M9"].Visible = false;
                        grid.Columns["M10"].Visible = false;
                        grid.Columns["M11"].Visible = false;
                        grid.Columns["M12"].Visible = false;
                        break;
                    case 9:
                        grid.Columns["M10"].Visible = false;
                        grid.Columns["M11"].Visible = false;
                        grid.Columns["M12"].Visible = false;
                        break;
                    case 10:
                        grid.Columns["M11"].Visible = false;
                        grid.Columns["M12"].Visible = false;
                        break;
                    case 11:
                        grid.Columns["M12"].Visible = false;
                        break;     
                }
            }
            catch (Exception ex)
            {

            }


        }

        public class rotationmensuel3
        {
            public decimal montant { get; set; }
            public string libelle { get; set; }
        }

        /// <summary>
        /// Sends items2 to the mouvementclts report together with the period ends, the start year
        /// and the company value from mydbinit. Errors are swallowed.
        /// </summary>
        private void Print(object sender, RoutedEventArgs e)
        {
            try
            {


                var mycolleciton = new ObservableCollection<Caventeparclient>();

                // The rows are copied into a new collection ordered by dateoperation text,
                // descending. That text is the first row's value for each client, so the order is
                // by text and not by date.
                foreach (var item in items2.OrderByDescending(x => x.dateoperation).ToList())
                {
                    mycolleciton.Add(item);
                }
                MyMasterObjectSource source = new MyMasterObjectSource();
                // Each period end is passed as its text, or as an empty string when it is not set.
                // The year is taken from the start only.
                source.paramstring = myperiode.Start!=null ? myperiode.Start.Value.ToString() : "";
                source.paramstring2 = myperiode.End != null ? myperiode.End.Value.ToString() : "";
                source.paramstring3 = myperiode.Start != null ? myperiode.Start.Value.ToDateTime().Year.ToString() : "";
                source.Caventeparclients = mycolleciton;
                source.mysociete = mydbinit.mysociete;
                mycalcul.ShowReport(source, "mouvementclts");


            }
            catch (Exception ex)
            {

            }

        }

        /// <summary>
        /// One chart point: the series name, a month label such as "03-2024" and the amount.
        /// </summary>
        public class histo2
        {
            public string date { get; set; }
            public string nom { get; set; }
            public decimal value { get; set; }
        }
        /// <summary>
        /// A client's code and name with the sum of its twelve month columns, used to pick the top
        /// clients for the charts.
        /// </summary>
        public class clientCA
        {
            public string codeclient { get; set; }
            public string nom { get; set; }
            public decimal total { get; set; }
        }

        /// <summary>
        /// Chart data that dashbord clears and refills on each run. The histogram gets twelve
        /// points per top client.
        /// </summary>
        public ObservableCollection<histo2> datashisto1 { get; private set; } = new ObservableCollection<rapportmvtcltsView.histo2>();
        /// <summary>
        /// Donut data with one slice per top client.
        /// </summary>
        public ObservableCollection<histo2> datasdonut1 { get; private set; } = new ObservableCollection<rapportmvtcltsView.histo2>();
        /// <summary>
        /// Report rows built by Valider and read by the grid, dashbord and Print.
        /// </summary>
        public List<Caventeparclient> items2 { get; set; } = new List<Caventeparclient>();

        /// <summary>
        /// Fills the two charts from items2 for the ten clients with the largest sum of month
        /// columns. Errors are swallowed.
        /// </summary>
        private void dashbord()
        {
            try
            {
                // The chart labels use the start year, or the current year when no start is set.
                // This matches Valider, which keeps both ends in one year.
                int year = DateTime.Now.Year;
                if (myperiode.Start != null)
                {
                    year = myperiode.Start.Value.Year;
                }
                
                var listCa = new List<clientCA>();
                datashisto1.Clear();
                datasdonut1.Clear();
                foreach (Caventeparclient item in items2)
                {
                    var cltca = new clientCA();
                    cltca.codeclient = item.clientcode;
                    cltca.nom = item.nom;
                    // This sum covers only M1 to M12, so amounts on dateoperation text without a
                    // month prefix do not count here, even though they count in total.
                    cltca.total = item.M1 + item.M2 + item.M3 + item.M4 + item.M5 + item.M6 + item.M7 + item.M8 + item.M9 + item.M10 + item.M11 + item.M12;
                    listCa.Add(cltca);
                }

                // Take(10) keeps at most ten clients. Ties keep their order from items2 because
                // OrderByDescending is stable.
                foreach (var clt in listCa.OrderByDescending(x => x.total).Take(10))
                {
                    // The row is found by code and name. Every clientCA was built from an items2
                    // row, so the lookup always finds one.
                    var item = items2.Where(x => x.clientcode == clt.codeclient && x.nom == clt.nom).FirstOrDefault();

                    // Adds twelve points for the client, one per month, each labelled with the
                    // two-digit month, a dash and the year.
                    for (int i = 1; i <= 12; i++)
                    {
                        var histo2 = new histo2();
                        histo2.nom = item.nom;
                        if (i == 1)
                        {
                            histo2.date = "01-" + year.ToString();
                            histo2.value = item.M1;
                        }
                        if (i == 2)
                        {
                            histo2.date = "02-" + year.ToString();
                            histo2.value = item.M2;
                        }
                        if (i == 3)
                        {
                            histo2.date = "03-" + year.ToString();
                            histo2.value = item.M3;
                        }
                        if (i == 4)
                        {
                            histo2.date = "04-" + year.ToString();
                            histo2.value = item.M4;
                        }
                        if (i == 5)
                        {
                            histo2.date = "05-" + year.ToString();
                            histo2.value = item.M5;
                        }
                        if (i == 6)
                        {
                            histo2.date = "06-" + year.ToString();
                            histo2.value = item.M6;
                        }
                        if (i == 7)
                        {
                            histo2.date = "07-" + year.ToString();
                            histo2.value = item.M7;
                        }
                        if (i == 8)
                        {
                            histo2.date = "08-" + year.ToString();
                            histo2.value = item.M8;
                        }
                        if (i == 9)
                        {
                            histo2.date = "09-" + year.ToString();
                            histo2.value = item.M9;
                        }

                        if (i == 10)
                        {
                            histo2.date = "10-" + year.ToString();
                            histo2.value = item.M10;
                        }
                        if (i == 11)
                        {
                            histo2.date = "11-" + year.ToString();
                            histo2.value = item.M11;
                        }
                        if (i == 12)
                        {
                            histo2.date = "12-" + year.ToString();
                            histo2.value = item.M12;
                        }
                        datashisto1.Add(histo2);
                    }

                    // One donut slice per top client, holding the client's month-column sum.
                    var histo3 = new histo2();
                    histo3.nom = clt.nom;
                    histo3.value =clt.total;
                    datasdonut1.Add(histo3);
                }
                // The charts are given the collections themselves, which were cleared and refilled
                // above.
                histogram1.DataSource = datashisto1;
                donut.DataSource = datasdonut1;

            }
            catch (Exception e)
            {

            }

        }
        /// <summary>
        /// Opens the reclamation dialog for the hyperlink's CommandParameter, passed as a string.
        /// ShowDialog blocks until the dialog closes.
        /// </summary>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            reclamationcltsView vv = new reclamationcltsView(((Hyperlink)sender).CommandParameter.ToString());
            vv.ShowDialog();
        }
    }
}
