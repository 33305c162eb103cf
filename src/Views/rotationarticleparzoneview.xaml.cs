/*
 * A WPF view that reports sales rotation per zone and per product: quantity, net HT and net TTC
 * totals, read from departmentContext. Rows are limited to the date range in datedebut/datefin
 * and, when any are picked, to the selected families and subfamilies. They are then summed per
 * zone, per zone and product, or per product, and fed to grids, donuts, histograms and a pivot
 * grid. filtertype does the loading for the active tab, and mytab_SelectionChanged reloads the
 * family lists before calling it. On the first tab, filtertype fills gridzone and listalltab1
 * first. Selecting a zone then fills listtab1, and Print reads both lists for its reports.
 */
using DevExpress.Xpf.PivotGrid;
using Galvalia.Model;
using Galvalia.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for rotationarticleparzoneView.xaml
    /// </summary>
    public partial class rotationarticleparzoneView : UserControl
    {
        /// <summary>
        /// Rebuilt on each refresh with one entry per zone label and its summed quantity; it is
        /// replaced by a new instance, not cleared.
        /// </summary>
        public ObservableCollection<histo> datas
        {
            get;
            private set;
        }

        /// <summary>
        /// Per-product quantity totals for the selected zone. filtertype also fills it briefly with
        /// zone totals before rebuilding it with product totals.
        /// </summary>
        public ObservableCollection<histo> datasgrid1
        {
            get;
            private set;
        }
        /// <summary>
        /// Per-product net HT totals for the selected zone, paired entry by entry with datasgrid1.
        /// </summary>
        public ObservableCollection<histo> datasgrid2
        {
            get;
            private set;
        }

        /// <summary>
        /// Per-product net TTC totals for the selected zone, built alongside datasgrid1 and
        /// datasgrid2.
        /// </summary>
        public ObservableCollection<histo> datasgrid3
        {
            get;
            private set;
        }

        /// <summary>
        /// Rows of the currently selected zone, already summed per product. Print reads this for
        /// parameter "2", so it stays empty until a zone selection has been handled.
        /// </summary>
        public List<rotationzoneproduit> listtab1 = new List<rotationzoneproduit>();
        /// <summary>
        /// Filtered, ungrouped rows from the last first-tab refresh, read by Print for parameter
        /// "1". It is assigned before the empty check, so a refresh that matches nothing stores an
        /// empty list.
        /// </summary>
        public List<rotationzoneproduit> listalltab1 = new List<rotationzoneproduit>();
        /// <summary>
        /// Defaults the end date to now, leaving the start date open. Any failure during
        /// initialisation is swallowed, leaving the control partly built.
        /// </summary>
        public rotationarticleparzoneView()
        {
            try
            {
                InitializeComponent();
                datefin.EditValue = DateTime.Now;
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Hands this view's class name to DefaultMenu.RemoveByid as the entry id to remove.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            ViewModels.DevAVDbViewModel.DefaultMenu.RemoveByid("rotationarticleparzoneView");
        }

        /// <summary>
        /// Re-runs the first tab's load and filter so the totals match the current filters, then
        /// shows the newly selected zone's products. Nothing is written to the grid or charts until
        /// the selected item has been read, so any exception leaves the earlier display in place.
        /// </summary>
        private void gridzone_SelectedItemChanged(object sender, DevExpress.Xpf.Grid.SelectedItemChangedEventArgs e)
        {
            try
            {
                using (departmentContext db = new departmentContext())
                {
                    // Only the date bounds go to the database; family filtering happens in memory
                    // on the loaded list. Each bound applies only when its editor has a value and
                    // compares dates only, so both ends are whole days. With start 01/03 and end
                    // 31/03, a row at 31/03 18:00 is kept.
                    List<rotationzoneproduit> list = db.rotationzoneproduits.Where(x =>
                    (1 == 1)
                   && (datedebut.EditValue != null ? x.detdate.Date >= datedebut.DateTime.Date : true)
                   && (datefin.EditValue != null ? x.detdate.Date <= datefin.DateTime.Date : true)
                   ).ToList();
                    List<rotationzoneproduit> o = new List<rotationzoneproduit>();
                    // The family and subfamily selections are added up, not intersected. A row
                    // whose family and subfamily are both selected is kept once.
                    if (famille.SelectedItems.Count > 0)
                    {
                        foreach (famille item in famille.SelectedItems)
                        {
                            List<rotationzoneproduit> fa = list.FindAll(x => x.famille == item.famillelibelle).ToList();
                            if (fa.Count > 0)
                            {
                                o.AddRange(fa);
                            }
                        }

                    }
                    if (sousfamille.SelectedItems.Count > 0)
                    {

                        foreach (sousfamille item in sousfamille.SelectedItems)
                        {
                            List<rotationzoneproduit> fa = list.FindAll(x => x.sousfamille == item.sousfamillelibelle).ToList();
                            if (fa.Count > 0)
                            {
                                o.AddRange(fa);
                            }
                        }
                    }
                    o = o.Distinct().ToList();

                    // An empty result falls back to the full date-filtered list. This covers both
                    // no selection and a selection that matches no row, so an unmatched filter
                    // shows everything.
                    if (o.Count == 0)
                    {
                        o = list;
                    }

                    foreach (rotationzoneproduit item in o)
                    {
                        // Rows without a zone label get the text "Vide", so charts and reports
                        // show a name for them. This changes the loaded objects in memory.
                        if (item.libellezone == null)
                        {
                            item.libellezone = "Vide";
                        }

                    }
                    // One row per zone, with the three totals summed. Descriptive fields such as
                    // product code, designation and date come from the first row of each group
                    // only. Example: two rows in zone 3 with quantities 5 and 7 give one zone-3
                    // row with quantity 12.
                    var groupedData = o
                                    .GroupBy(x => new { x.zoneid })
                                    .Select(x => new rotationzoneproduit
                                    {
                                        zoneid = x.First().zoneid,
                                        produitid = x.First().produitid,
                                        designation = x.First().designation,
                                        produitcode = x.First().produitcode,
                                        libellezone = x.First().libellezone,
                                        detdate = x.First().detdate,
                                        famille = x.First().famille,
                                        sousfamille = x.First().sousfamille,
                                        totalqte = x.Sum(y => y.totalqte),
                                        totalhtnet = x.Sum(y => y.totalhtnet),
                                        totalttcnet = x.Sum(y => y.totalttcnet),
                                    }).ToList();

                    // One row per zone and product pair, so a product sold in two zones yields two
                    // rows. The totals are summed within each pair.
                    var groupedData1 = o
                                    .GroupBy(x => new { x.zoneid, x.produitid })
                                    .Select(x => new rotationzoneproduit
                                    {
                                        zoneid = x.First().zoneid,
                                        produitid = x.First().produitid,
                                        produitcode = x.First().produitcode,
                                        libellezone = x.First().libellezone,
                                        designation = x.First().designation,
                                        detdate = x.First().detdate,
                                        famille = x.First().famille,
                                        sousfamille = x.First().sousfamille,
                                        totalqte = x.Sum(y => y.totalqte),
                                        totalhtnet = x.Sum(y => y.totalhtnet),
                                        totalttcnet = x.Sum(y => y.totalttcnet),
                                    }).ToList();

                    var c = (DevExpress.Xpf.Grid.CurrentItemChangedEventArgs)e;
                    // If the new item is null, reading zoneid throws, and the empty catch leaves
                    // the previous product grid and charts unchanged.
                    var zone = (rotationzoneproduit)c.NewItem;
                    var datalikezone = groupedData1.Where(x => x.zoneid == zone.zoneid).ToList();
                    gridzonetab1.ItemsSource = datalikezone;
                    // Kept for Print, which reports exactly these per-product rows of the selected
                    // zone.
                    listtab1 = datalikezone;
                    datas = new ObservableCollection<histo>();
                    foreach (rotationzoneproduit item in groupedData)
                    {
                        histo str1 = new histo();
                        str1.zone = item.libellezone;
                        str1.total = item.totalqte;
                        datas.Add(str1);
                    }
                    // Zone quantities, largest first, for the zone histogram.
                    histogramtab11.DataSource = datas.OrderByDescending(x => x.total);

                    datasgrid1 = new ObservableCollection<histo>();
                    datasgrid2 = new ObservableCollection<histo>();
                    datasgrid3 = new ObservableCollection<histo>();
                    // Builds three parallel series keyed by product code: quantity, net HT and net
                    // TTC.
                    foreach (rotationzoneproduit item in datalikezone)
                    {
                        histo str1 = new histo();
                        str1.zone = item.produitcode;
                        str1.total = item.totalqte;

                        histo str2 = new histo();
                        str2.zone = item.produitcode;
                        str2.total = item.totalhtnet;


                        histo str3 = new histo();
                        str3.zone = item.produitcode;
                        str3.total = item.totalttcnet;
                        datasgrid1.Add(str1);
                        datasgrid2.Add(str2);
                        datasgrid3.Add(str3);
                    }
                    // Only the ten largest totals reach each chart; ties keep their original
                    // order, since OrderByDescending is stable.
                    histogramtab1qte.DataSource = datasgrid1.OrderByDescending(x => x.total).Take(10);
                    histogramtab1ht.DataSource = datasgrid2.OrderByDescending(x => x.total).Take(10);
                }

            }
            catch (Exception)
            {
            }
        }

        private void ComboAV_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {

        }
       
    
        /// <summary>
        /// A chart point: a label and a decimal total. Depending on the chart, the label holds a
        /// zone label or a product code.
        /// </summary>
        public class histo
        {
            public string zone
            {
                get; set;
            }
            public decimal total
            {
                get; set;
            }
        }
        /// <summary>
        /// Reloads the full family and subfamily lists on every tab change. This replaces any
        /// subfamily list narrowed by a family selection. For each of the three handled tab indexes
        /// it then calls filtertype, which has branches only for indexes 0 and 1.
        /// </summary>
        private void mytab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                using (departmentContext db = new departmentContext())
                {
                    List<famille> famillelist = db.familles.ToList();
                    List<sousfamille> sousfamillelist = db.sousfamilles.ToList();
                    famille.ItemsSource = famillelist;
                    sousfamille.ItemsSource = sousfamillelist;
                }
                if (mytab.SelectedIndex == 0)
                {
                    filtertype(null, null);
                }
                else if (mytab.SelectedIndex == 1)
                {
                    filtertype(null, null);
                }
                else if (mytab.SelectedIndex == 2)
                {
                    filtertype(null, null);
                }
               
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Narrows the subfamily choices to those belonging to the selected families. Each family's
        /// subfamilies are queried separately and appended in selection order. With no family
        /// selected, every subfamily is offered again.
        /// </summary>
        private void famille_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                List<sousfamille> listfiltre = new List<sousfamille>();
                using (departmentContext db = new departmentContext())
                {
                    if (famille.SelectedItems.Count > 0)
                    {
                        foreach (var item in famille.SelectedItems)
                        {
                            var sousfamilles = db.sousfamilles.Where(x => x.familleid == ((famille)item).familleid).ToList();
                            if (sousfamilles != null)
                            {
                                listfiltre.AddRange(sousfamilles);
                            }
                        }
                        sousfamille.ItemsSource = listfiltre;
                    }
                    else
                    {
                        var sousfamilles = db.sousfamilles.ToList();
                        sousfamille.ItemsSource = sousfamilles;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Refreshes the active tab. Index 0 shows zone totals and the selected zone's products;
        /// index 1 fills the pivot grid and the two top-10 product donuts. Other indexes leave the
        /// view unchanged. Exceptions are swallowed, so a failure part way through leaves some
        /// controls with new data and others with old.
        /// </summary>
        private void filtertype(object sender, RoutedEventArgs e)
        {
            try
            {
                using (departmentContext db = new departmentContext())
                {
                    if (mytab.SelectedIndex == 0)
                    {
                        // Same date-only query as in gridzone_SelectedItemChanged; family and
                        // subfamily filtering follows in memory, with the same union and fallback
                        // to all rows.
                        List<rotationzoneproduit> list = db.rotationzoneproduits.Where(x =>
                    (1 == 1)
                   && (datedebut.EditValue != null ? x.detdate.Date >= datedebut.DateTime.Date : true)
                   && (datefin.EditValue != null ? x.detdate.Date <= datefin.DateTime.Date : true)
                   ).ToList();
                        List<rotationzoneproduit> o = new List<rotationzoneproduit>();

                        if (famille.SelectedItems.Count > 0)
                        {
                            foreach (famille item in famille.SelectedItems)
                            {
                                List<rotationzoneproduit> fa = list.FindAll(x => x.famille == item.famillelibelle).ToList();
                                if (fa.Count > 0)
                                {
                                    o.AddRange(fa);
                                }
                            }

                        }
                        if (sousfamille.SelectedItems.Count > 0)
                        {

                            foreach (sousfamille item in sousfamille.SelectedItems)
                            {
                                List<rotationzoneproduit> fa = list.FindAll(x => x.sousfamille == item.sousfamillelibelle).ToList();
                                if (fa.Count > 0)
                                {
                                    o.AddRange(fa);
                                }
                            }
                        }
                        o = o.Distinct().ToList();

                        if (o.Count == 0)
                        {
                            o = list;
                        }

                        foreach (rotationzoneproduit item in o)
                        {
                            if (item.libellezone == null)
                            {
                                item.libellezone = "Vide";
                            }

                        }
                        listalltab1 = o;
                        // With no rows at all, the method stops here, and gridzone and every chart
                        // keep their previous contents.
                        if (o.Count == 0)
                        {
                            return;
                        }
                        var groupedData = o
                                    .GroupBy(x => new { x.zoneid })
                                    .Select(x => new rotationzoneproduit
                                    {
                                        zoneid = x.First().zoneid,
                                        produitid = x.First().produitid,
                                        designation = x.First().designation,
                                        produitcode = x.First().produitcode,
                                        libellezone = x.First().libellezone,
                                        detdate = x.First().detdate,
                                        famille = x.First().famille,
                                        sousfamille = x.First().sousfamille,
                                        totalqte = x.Sum(y => y.totalqte),
                                        totalhtnet = x.Sum(y => y.totalhtnet),
                                        totalttcnet = x.Sum(y => y.totalttcnet),
                                    }).ToList();
                        // Zones are listed by id, highest first, not by total.
                        gridzone.ItemsSource = groupedData.OrderByDescending(x => x.zoneid);

                        // The donut gets one point per zone in grouping order, unsorted.
                        List<histo> histodatas = new List<histo>();
                        datas = new ObservableCollection<histo>();
                        foreach (rotationzoneproduit item in groupedData)
                        {
                            histo str1 = new histo();
                            str1.zone = item.libellezone;
                            str1.total = item.totalqte;

                            histodatas.Add(str1);
                        }

                        foreach (histo item in histodatas)
                        {
                            datas.Add(item);
                        }

                        donut.DataSource = datas;

                        datas = new ObservableCollection<histo>();
                        foreach (rotationzoneproduit item in groupedData)
                        {
                            histo str1 = new histo();
                            str1.zone = item.libellezone;
                            str1.total = item.totalqte;

                            datas.Add(str1);
                        }

                        // Set here unsorted, then reassigned below in descending order once the
                        // selected zone is known.
                        histogramtab11.DataSource = datas;

                        var groupedData1 = o
                                    .GroupBy(x => new { x.zoneid, x.produitid })
                                    .Select(x => new rotationzoneproduit
                                    {
                                        zoneid = x.First().zoneid,
                                        produitid = x.First().produitid,
                                        produitcode = x.First().produitcode,
                                        libellezone = x.First().libellezone,
                                        designation = x.First().designation,
                                        detdate = x.First().detdate,
                                        famille = x.First().famille,
                                        sousfamille = x.First().sousfamille,
                                        totalqte = x.Sum(y => y.totalqte),
                                        totalhtnet = x.Sum(y => y.totalhtnet),
                                        totalttcnet = x.Sum(y => y.totalttcnet),
                                    }).ToList();

                        if (groupedData.Count == 0)
                        {
                            return;
                        }
                        // The zone comes from the grid's selection after its items were replaced.
                        // If nothing is selected, reading zoneid throws, and the outer catch skips
                        // the product grid and top-10 charts, leaving their previous data.
                        var zone = (rotationzoneproduit)gridzone.SelectedItem;
                        var datalikezone = groupedData1.Where(x => x.zoneid == zone.zoneid).ToList();
                        gridzonetab1.ItemsSource = datalikezone;
                        datasgrid1 = new ObservableCollection<histo>();
                        datasgrid2 = new ObservableCollection<histo>();
                        foreach (rotationzoneproduit item in groupedData)
                        {
                            histo str1 = new histo();
                            str1.zone = item.libellezone;
                            str1.total = item.totalqte;
                            datasgrid1.Add(str1);
                        }
                        // Replaces the unsorted zone histogram with one ordered by quantity,
                        // largest first.
                        histogramtab11.DataSource = datasgrid1.OrderByDescending(x => x.total);

                        datasgrid1 = new ObservableCollection<histo>();
                        datasgrid2 = new ObservableCollection<histo>();
                        datasgrid3 = new ObservableCollection<histo>();


                        // Per-product series for the selected zone, rebuilt the same way as in
                        // gridzone_SelectedItemChanged.
                        foreach (rotationzoneproduit item in datalikezone)
                        {
                            histo str1 = new histo();
                            str1.zone = item.produitcode;
                            str1.total = item.totalqte;

                            histo str2 = new histo();
                            str2.zone = item.produitcode;
                            str2.total = item.totalhtnet;


                            histo str3 = new histo();
                            str3.zone = item.produitcode;
                            str3.total = item.totalttcnet;
                            datasgrid1.Add(str1);
                            datasgrid2.Add(str2);
                            datasgrid3.Add(str3);
                        }
                        histogramtab1qte.DataSource = datasgrid1.OrderByDescending(x => x.total).Take(10);
                        histogramtab1ht.DataSource = datasgrid2.OrderByDescending(x => x.total).Take(10);
                    }
                    else if (mytab.SelectedIndex == 1)
                    {
                        // The pivot tab reads the same date-filtered rows. An empty result clears
                        // the pivot and returns before the donuts are touched, so they keep older
                        // data.
                        List<rotationzoneproduit> list = db.rotationzoneproduits.Where(x =>
                    (1 == 1)
                   && (datedebut.EditValue != null ? x.detdate.Date >= datedebut.DateTime.Date : true)
                   && (datefin.EditValue != null ? x.detdate.Date <= datefin.DateTime.Date : true)
                   ).ToList();
                        if (list.Count == 0)
                        {
                            pivotGridControlOld.DataSource = list;
                            return;
                        }
                        List<rotationzoneproduit> o = new List<rotationzoneproduit>();
                        // The family filter here runs on already grouped rows. Each zone and
                        // product pair is matched on the family and subfamily of its first row.
                        var groupedData = list
                                   .GroupBy(x => new { x.zoneid, x.produitid })
                                   .Select(x => new rotationzoneproduit
                                   {
                                       zoneid = x.First().zoneid,
                                       produitid = x.First().produitid,
                                       produitcode = x.First().produitcode,
                                       libellezone = x.First().libellezone,
                                       designation = x.First().designation,
                                       detdate = x.First().detdate,
                                       famille = x.First().famille,
                                       sousfamille = x.First().sousfamille,
                                       totalqte = x.Sum(y => y.totalqte),
                                       totalhtnet = x.Sum(y => y.totalhtnet),
                                       totalttcnet = x.Sum(y => y.totalttcnet),
                                   }).ToList();
                        if (famille.SelectedItems.Count > 0)
                        {
                            foreach (famille item in famille.SelectedItems)
                            {
                                List<rotationzoneproduit> fa = groupedData.FindAll(x => x.famille == item.famillelibelle).ToList();
                                if (fa.Count > 0)
                                {
                                    o.AddRange(fa);
                                }
                            }

                        }
                        if (sousfamille.SelectedItems.Count > 0)
                        {
                            foreach (sousfamille item in sousfamille.SelectedItems)
                            {
                                List<rotationzoneproduit> fa = groupedData.FindAll(x => x.sousfamille == item.sousfamillelibelle).ToList();
                                if (fa.Count > 0)
                                {
                                    o.AddRange(fa);
                                }
                            }
                        }
                        // Grouped rows are distinct objects, and a pair matched by both its family
                        // and its subfamily appears once after Distinct.
                        o = o.Distinct().ToList();


                        if (o.Count == 0)
                        {
                            o = groupedData;
                        }


                        foreach (rotationzoneproduit item in o)
                        {
                            if (item.libellezone == null)
                            {
                                item.libellezone = "Vide";
                            }

                        }
                        // The pivot receives zone and product rows, largest quantity first.
                        pivotGridControlOld.DataSource = o.OrderByDescending(x => x.totalqte);

                        // A second grouping per product across all zones, for the donuts. The zone
                        // label is that of the product's first row.
                        var groupedData1 = list
                                   .GroupBy(x => new { x.produitid })
                                   .Select(x => new rotationzoneproduit
                                   {
                                       zoneid = x.First().zoneid,
                                       produitid = x.First().produitid,
                                       produitcode = x.First().produitcode,
                                       libellezone = x.First().libellezone,
                                       designation = x.First().designation,
                                       detdate = x.First().detdate,
                                       famille = x.First().famille,
                                       sousfamille = x.First().sousfamille,
                                       totalqte = x.Sum(y => y.totalqte),
                                       totalhtnet = x.Sum(y => y.totalhtnet),
                                       totalttcnet = x.Sum(y => y.totalttcnet),
                                   }).ToList();
                        // The same family union and fallback as above, applied to the per-product
                        // groups.
                        List<rotationzoneproduit> o1 = new List<rotationzoneproduit>();
                        if (famille.SelectedItems.Count > 0)
                        {
                            foreach (famille item in famille.SelectedItems)
                            {
                                List<rotationzoneproduit> fa = groupedData1.FindAll(x => x.famille == item.famillelibelle).ToList();
                                if (fa.Count > 0)
                                {
                                    o1.AddRange(fa);
                                }
                            }

                        }
                        if (sousfamille.SelectedItems.Count > 0)
                        {
                            foreach (sousfamille item in sousfamille.SelectedItems)
                            {
                                List<rotationzoneproduit> fa = groupedData1.FindAll(x => x.sousfamille == item.sousfamillelibelle).ToList();
                                if (fa.Count > 0)
                                {
                                    o1.AddRange(fa);
                                }
                            }
                        }
                        o1 = o1.Distinct().ToList();

                        if (o1.Count == 0)
                        {
                            o1 = groupedData1;
                        }

                        foreach (rotationzoneproduit item in o1)
                        {
                            if (item.libellezone == null)
                            {
                                item.libellezone = "Vide";
                            }

                        }
                        // Two series keyed by product code, one with quantities and one with net
                        // HT, each trimmed to its ten largest totals.
                        ObservableCollection<histo> dqte = new ObservableCollection<histo>();
                        ObservableCollection<histo> dh = new ObservableCollection<histo>();
                       

                        foreach (rotationzoneproduit item in o1)
                        {
                            histo str1 = new histo();
                            str1.zone = item.produitcode;
                            str1.total = item.totalqte;
                            dqte.Add(str1);
                        }
                        foreach (rotationzoneproduit item in o1)
                        {
                           

                            histo str2 = new histo();
                            str2.zone = item.produitcode;
                            str2.total = item.totalhtnet;
                            dh.Add(str2);
                        }
                        donut1.DataSource = dqte.OrderByDescending(x => x.total).Take(10);
                        donut2.DataSource = dh.OrderByDescending(x => x.total).Take(10);
                    }

                    
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same narrowing of the subfamily list as famille_EditValueChanged, also driven by the
        /// famille control's selection.
        /// </summary>
        private void famille12_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                List<sousfamille> listfiltre = new List<sousfamille>();
                using (departmentContext db = new departmentContext())
                {
                    if (famille.SelectedItems.Count > 0)
                    {
                        foreach (var item in famille.SelectedItems)
                        {
                            var sousfamilles = db.sousfamilles.Where(x => x.familleid == ((famille)item).familleid).ToList();
                            if (sousfamilles != null)
                            {
                                listfiltre.AddRange(sousfamilles);
                            }
                        }
                        sousfamille.ItemsSource = listfiltre;
                    }
                    else
                    {
                        var sousfamilles = db.sousfamilles.ToList();
                        sousfamille.ItemsSource = sousfamilles;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Only grand-total headers get new text. Column-area totals read "Total Ligne", the others
        /// "Total Colonne", and all other headers keep their default text.
        /// </summary>
        private void pivotGridControlOld_FieldValueDisplayText(object sender, PivotFieldDisplayTextEventArgs e)
        {
            try
            {
                if (e.ValueType == FieldValueType.GrandTotal)
                {
                    if (e.IsColumn)
                    {
                        e.DisplayText = "Total Ligne";
                    }
                    else
                    {
                        e.DisplayText = "Total Colonne";
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The button's CommandParameter picks the report on the first tab. "1" prints every
        /// filtered row, and "2" prints only the products of the selected zone. On the pivot tab,
        /// the pivot is written to a CSV file on the current user's desktop.
        /// </summary>
        private void Print(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mytab.SelectedIndex == 0)
                {
                    try
                    {
                        // The parameter is compared as a string, so only "1" and "2" produce a
                        // report; any other value does nothing.
                        var p = ((Button)sender).CommandParameter;

                        MyMasterObjectSource listorder = new MyMasterObjectSource();
                        listorder.mysociete = mydbinit.mysociete;
                        // Each bound is passed as a short date string in the current culture, and
                        // only when its editor holds a value.
                        if (datedebut.EditValue != null)
                        {
                            listorder.paramstring = Convert.ToDateTime(datedebut.EditValue).ToShortDateString();
                        }
                        if (datefin.EditValue != null)
                        {
                            listorder.paramstring2 = Convert.ToDateTime(datefin.EditValue).ToShortDateString();
                        }

                        ObservableCollection<rotationzoneproduit> coll = new ObservableCollection<rotationzoneproduit>();
                        ObservableCollection<rotationzoneproduit> coll1 = new ObservableCollection<rotationzoneproduit>();

                        // Parameter "2" prints listtab1. It is empty until a zone has been
                        // selected in gridzone, in which case the report gets no rows.
                        if (p.ToString() == "2")
                        {
                            foreach (rotationzoneproduit item in listtab1)
                            {
                                coll.Add(item);
                            }
                            listorder.rotationzoneproduits = coll;
                            mycalcul.ShowReport(listorder, "journalproduitzone");
                        }
                        else if (p.ToString() == "1")
                        {
                            // Parameter "1" prints listalltab1: all rows kept by the last
                            // first-tab refresh, ungrouped.
                            foreach (rotationzoneproduit item in listalltab1)
                            {
                                coll1.Add(item);
                            }
                            listorder.rotationzoneproduits = coll1;
                            mycalcul.ShowReport(listorder, "journalproduitzone2");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Report errors on the first tab are shown to the user. The outer catch
                        // only silences errors raised before this branch is chosen.
                        MessageBox.Show(ex.Message);
                    }
                }
                else if (mytab.SelectedIndex == 1)
                {
                    try
                    {
                        // The file name is fixed, so each export targets the same pivot.csv on the
                        // desktop.
                        pivotGridControlOld.ExportToCsv(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "pivot.csv"));
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
