/*
 * Gives the dispatching pivot grid its filter lookup lists, the selections they bind to, and its
 * event handlers. Lookup lists come from mycontext without change tracking, and most are cached
 * after the first read. The search box, the display button and an accepted filter dialog all call
 * Afficher to refill the grid. Double-clicking a cell, or a full single row, that stands for
 * exactly one record opens EditdispatchingView for that product, and closing it reloads the grid.
 * Alternate bands are coloured by each row's position in the companies list that InitializePivot
 * builds. Most getters and handlers catch every exception and discard it, so a failure shows up
 * only as null or as no action.
 */
using DevExpress.Xpf.PivotGrid;
using Galvalia.Model;
using MahApps.Metro.Controls;
using Microsoft.EntityFrameworkCore;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Media;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour dispatchingView.xaml
    /// </summary>
    public partial class dispatchingView : UserControl,INotifyPropertyChanged
    {
        /// <summary>
        /// Queried once from mycontext.sousfamilles and cached in _sousfamilles, so later reads
        /// reuse that cache until the setter replaces it. If the query throws, null is returned and
        /// the cache stays null, so the next read queries again.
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
                catch (Exception ex) { }
                return null;
            }
            // Assigning a new list raises PropertyChanged, so bound lookups pick up the
            // replacement. The getter then returns this value and does not query again.
            set
            {
                _sousfamilles = value;
                RaisePropertyChanged("sousfamilles");
            }
        }
        /// <summary>
        /// Uses the same lazy, cached and untracked load as sousfamilles, read from
        /// mycontext.familles.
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
                catch (Exception ex) { }
                return null;
            }
            set
            {
                _familles = value;
                RaisePropertyChanged("familles");
            }
        }


        /// <summary>
        /// Filled from the categories4 set and cached in _saisons on first read.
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
                catch (Exception ex) { }
                return null;
            }
            set
            {
                _saisons = value;
                RaisePropertyChanged("saisons");
            }
        }
        /// <summary>
        /// Filled from the categories set and cached in _rayons on first read.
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
                catch (Exception ex) { }
                return null;
            }
            set
            {
                _rayons = value;
                RaisePropertyChanged("rayons");
            }
        }
        /// <summary>
        /// Not cached: each read runs fournisseur.GetfournisseurInfo over mycontext.fournisseurs
        /// again and wraps the result in a new collection. Two reads therefore give two separate
        /// collections.
        /// </summary>
        public ObservableCollection<fournisseur> LookUpfournisseurs
        {
            get
            {
                try
                {
                    return new ObservableCollection<fournisseur>(Galvalia.Model.fournisseur.GetfournisseurInfo(mycontext.fournisseurs));
                }
                catch (Exception ex) { }
                return null;
            }
            set
            {
                _LookUpfournisseurs = value;
                RaisePropertyChanged("LookUpfournisseurs");
            }
        }

        /// <summary>
        /// Raises PropertyChanged on every assignment, even when the same list is assigned again.
        /// </summary>
        public List<object> Selectedsites {
            get
            {
                return selectedsites;
            }
            set
            {
                selectedsites= value;
                RaisePropertyChanged("Selectedsites");
            }
        }

        /// <summary>
        /// Loaded lazily from mycontext.sites and cached in _sites. A failed query returns null and
        /// is retried on the next read.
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
                    catch (Exception ex) { }
                    return null;
                }
                set
                {
                    _sites = value;
                    RaisePropertyChanged("sites");

                }
            }
        /// <summary>
        /// Sorted by taillelibelle before caching, so the size lookup lists sizes in label order.
        /// </summary>
        public ObservableCollection<Galvalia.Model.taille> tailles
        {
            get
            {
                try
                {
                    if (_tailles == null)
                    {
                        _tailles = new ObservableCollection<taille>(mycontext.tailles.AsNoTracking().OrderBy(x => x.taillelibelle));
                    }
                    return _tailles;
                }
                catch (Exception ex) { }
                return null;
            }
            set
            {
                _tailles = value;
                RaisePropertyChanged("tailles");

         }
        }

        /// <summary>
        /// Sorted by couleurlibelle before caching, so the colour lookup lists colours in label
        /// order.
        /// </summary>
        public ObservableCollection<Galvalia.Model.couleur> couleurs
        {
            get
            {
                try
                {
                    if (_couleurs == null)
                    {
                        _couleurs = new ObservableCollection<couleur>(mycontext.couleurs.AsNoTracking().OrderBy(x => x.couleurlibelle));
                    }
                    return _couleurs;
                }
                catch (Exception ex) { }
                return null;
            }
            set
            {
                _couleurs = value;
                RaisePropertyChanged("couleurs");

            }
        }

        /// <summary>
        /// The check compares references, so assigning a new list with the same items still raises
        /// PropertyChanged. Only assigning the same instance again is ignored.
        /// </summary>
        public List<object> Selectedtailles
        {
            get
            {
                return selectedtailles;
            }
            set
            {
                if (selectedtailles != value)
                {
                    selectedtailles = value;
                    RaisePropertyChanged("Selectedtailles");
                }
            }
        }


        /// <summary>
        /// Follows the same reference-equality rule as Selectedtailles.
        /// </summary>
        public List<object> Selectedcouleurs
        {
            get
            {
                return selectedcouleurs;
            }
            set
            {
                if (selectedcouleurs != value)
                {
                    selectedcouleurs = value;
                    RaisePropertyChanged("Selectedcouleurs");
                }
            }

        }


        /// <summary>
        /// Gives every series point of the chart the same fixed colour (RGB 255, 69, 0), whatever
        /// its series or value.
        /// </summary>
        void Chartrayon1_CustomDrawSeriesPoint(object sender, DevExpress.Xpf.Charts.CustomDrawSeriesPointEventArgs e)
        {
            try
            {
                Color myc = Color.FromRgb(255, 69, 0);
                e.DrawOptions.Color = myc;
            }
            catch(Exception ex ) { }
        }

        void Chartrayon1_CustomDrawCrosshair(object sender, DevExpress.Xpf.Charts.CustomDrawCrosshairEventArgs e)
        {

        }

        /// <summary>
        /// The first week of the year is the first one with at least four days, and weeks start on
        /// Monday. The current culture's calendar does the counting, so a culture with another
        /// calendar gives other numbers. If the call throws, 0 is returned.
        /// </summary>
        int GetWeekNumber(DateTime mydate)
        {
            try
            {
               return System.Globalization.CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(mydate, System.Globalization.CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);     
            }
            catch (Exception ex)
            {

            }
            return 0;

        } string indicateurlib { get; set; }
        private void btremplir_Click(object sender, RoutedEventArgs e)
        {
          
        }

        /// <summary>
        /// Passing null refills the grid with no single-product restriction, unlike the search box,
        /// which passes a product id.
        /// </summary>
        private void bafficher_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Afficher(null);
            }
            catch (Exception ex) { }
        }

        private void SplitButton_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Builds one printable entry per product found in Listedets, with that product's
        /// dispatching rows attached, then sends the entries and a period label to Printdispovente.
        /// </summary>
        private void bprint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The ids are made distinct because Listedets can hold several rows for one
                // product, and each product must be printed once.
                var distinctprodid = Listedets.Select(x => x.produitid).Distinct().ToList();
                // The first ToList runs the database query. The sort by category, sous-famille and
                // product code, and the lookup of each product's Listedets rows into dtdipos, then
                // run in memory.
                var mydispos = new ObservableCollection<dispatchingprod>(mycontext.produitsviews.AsNoTracking()
                    .Where(x => distinctprodid.Contains(x.produitid)).ToList()
                    .OrderBy(x => x.categoryid).ThenBy(x => x.sousfamilleid).ThenBy(x => x.produitcode).ToList()
                    .Select(l1 => new dispatchingprod()
                    {
                        produitid = l1.produitid,
                        produitlibelle = l1.produitlibelle,
                        reference = l1.reference,
                        code = l1.produitcode,
                        prixttc = l1.ttc_vente,
                        remise = l1.remise_vente,
                        category4libelle = l1.category4libelle,
                        categorylibelle = l1.categorylibelle,
                        sousfamillelibelle = l1.sousfamillelibelle,
                        famillelibelle = l1.famillelibelle,
                        dtdipos = new ObservableCollection<dispatchingdata>(Listedets.Where(x => x.produitid == l1.produitid))
                    }).ToList());
                // The label is built from the bounds that are set. With both set it reads "Periode
                // DU : x AU : y". With only the end it starts with " AU :". With neither it stays
                // empty.
                string periode = "";
                if (datedebut.HasValue)
                {
                    periode = periode + "Periode DU : " + datedebut.Value.ToShortDateString();
                }
                if (datefin.HasValue)
                {
                    periode = periode + " AU : " + datefin.Value.ToShortDateString();
                }
                mycalcul.Printdispovente(mydispos, periode);
            }
            catch (Exception ex) { }
        }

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
        /// Tab moves focus to the next element and marks the key handled, so the default Tab
        /// handling does not move focus a second time. The key is also marked handled when no
        /// UIElement has focus, and then focus stays where it is.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Tab)
                {
                    TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
                    UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
                    if (keyboardFocus != null)
                    {
                        keyboardFocus.MoveFocus(tRequest);
                    }


                    e.Handled = true;
                }

            }
            catch (Exception ex)
            {

            }
        }



        /// <summary>
        /// Acts only when the selection is exactly one row high and spans every column, meaning one
        /// whole grid row is selected. It drills into that row's leftmost cell.
        /// </summary>
        private void mygrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (!mygrid.Selection.IsEmpty)
            {
                if (mygrid.Selection.Height == 1)
                {
                    if (mygrid.Selection.Width == mygrid.ColumnCount)
                    {
                        int row = mygrid.Selection.Top;
                        int col = mygrid.Selection.Left;
                        // CreateDrillDownDataSource takes the column index first and the row index
                        // second. The editor opens only when the cell stands for exactly one
                        // underlying record.
                        PivotDrillDownDataSource ds = mygrid.CreateDrillDownDataSource(col, row);
                        if (ds.RowCount == 1)
                        {
                            PivotDrillDownDataRow rd = ds[0];
                            // ListSourceRowIndex points into the grid's DataSource. If that source
                            // is not an ObservableCollection<dispatchingdata>, the cast gives null
                            // and the null-conditional index gives null, so nothing opens.
                            var myitem =  ((this.mygrid.DataSource as ObservableCollection<dispatchingdata>))?[rd.ListSourceRowIndex];
                            if (myitem != null)
                            {
                                    {
                                    // Every Listedets row for the product is passed, not only the
                                    // clicked one. This view, Mycodepromoid and Modeid are passed
                                    // as well.
                                    var mypds = Listedets.Where(x => x.produitid == myitem.produitid).ToList();
                                    EditdispatchingView ett = new EditdispatchingView(myitem.produitid, mypds,this.Mycodepromoid, this ,Modeid );
                                        ett.Closed += Editdispatching_Closed;
                                        try
                                        {
                                            // The first MetroWindow among the application's
                                            // windows becomes the owner, so the dialog stays above
                                            // it. If there is none, the dialog opens without an
                                            // owner.
                                            MahApps.Metro.Controls.MetroWindow parentWindow = Application.Current.Windows.OfType<MahApps.Metro.Controls.MetroWindow>().FirstOrDefault();
                                            if (parentWindow != null)
                                            {
                                                ett.Owner = parentWindow;
                                            }
                                        }
                                        catch (Exception ex) { }
                                        // ShowDialog blocks until the editor closes. By then the
                                        // Closed handler has already reloaded the grid.
                                        ett.ShowDialog();
                                    }
                                
                            }
                        }
                    }
                }
            }
            }
            catch (Exception ex) { }

        }

        /// <summary>
        /// Reloads the pivot data so that changes made in the editor appear in the grid.
        /// </summary>
        private void Editdispatching_Closed(object sender, EventArgs e)
        {
            try
            {
                mygrid.ReloadData();
            }
            catch (Exception ex) { }
        }

        private void SimpleButton_Click(object sender, RoutedEventArgs e)
        {

        }

        private void SimpleButton_Click_1(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Colours alternate bands by the position of the cell's fieldCompanyName value in
        /// companies. For example, indexes 0, 1 and 2 give light blue, white and light blue. A
        /// value that is not in the list gives IndexOf -1, and -1 % 2 is -1, so it is painted
        /// white.
        /// </summary>
        private void mygrid_CustomCellAppearance(object sender, PivotCustomCellAppearanceEventArgs e)
        {
            try
            {
                if (companies == null)
                    return;
                if (companies.IndexOf(e.GetFieldValue(fieldCompanyName)) % 2 == 0)
                {
                    e.Background = new SolidColorBrush(Colors.LightBlue);
                    e.Foreground = new SolidColorBrush(Colors.Black);
                }
                else e.Background = new SolidColorBrush(Colors.White);
            }
            catch (Exception ex) { }
        }

        private void mygrid_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Looks for an exact match on reference, barcode2 or produitcode, and shows the first
        /// product found. Empty text, or text that matches no product, leaves the grid as it is.
        /// </summary>
        private void txtsearch_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                string rftxt = txtsearch.Text;
                if (!string.IsNullOrEmpty(rftxt))
                {
                    var myprod = mycontext.produits.AsNoTracking().Where(x => x.reference == rftxt || x.barcode2 == rftxt || x.produitcode == rftxt).FirstOrDefault();
                    if (myprod != null)
                    {
                        Afficher(myprod.produitid);
                    }
                }
            }
            catch (Exception ex) { }
        }

        private void mygrid_CustomFieldListSort(object sender, PivotCustomFieldListSortEventArgs e)
        {

        }


        /// <summary>
        /// Opens the filter dialog with this view as its DataContext and the lookup lists as item
        /// sources. The grid is refilled only when the dialog returns true. Cancelling or closing
        /// it changes nothing.
        /// </summary>
        private void btnfiltre_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                synthesefilter frm = new synthesefilter();
            
                frm.DataContext = this;
                frm.lookfournisseur.ItemsSource = LookUpfournisseurs;
                frm.Lookfamille.ItemsSource = familles;
                frm.Looksousfamille.ItemsSource = sousfamilles;
                frm.Lookrayon.ItemsSource = rayons;
                frm.Looksaison.ItemsSource = saisons;
                frm.Looktaille.ItemsSource = tailles;
                frm.Lookcouleur.ItemsSource = couleurs;



                // The supplier lookup gets the single Myfournisseurid, while the other lookups are
                // preset with the current selection lists.
                frm.lookfournisseur.EditValue = Myfournisseurid;
                frm.Lookfamille.EditValue = Selectedfamilles;
                frm.Looksousfamille.EditValue = Selectedsousfamilles;
                frm.Lookrayon.EditValue = Selectedrayons;
                frm.Looksaison.EditValue = Selectedsaisons;
                frm.Looktaille.EditValue = Selectedtailles;
                frm.Lookcouleur.EditValue = Selectedcouleurs;

                bool? rslt = frm.ShowDialog();
                if (rslt != null && rslt.Value == true)
                {
                    Afficher(null);
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Gives row and column header values the same banding as the cells. A value of
        /// fieldCompanyName is used directly. For another field, the fieldCompanyName value above
        /// it is used, and headers with no such field above them keep their default look.
        /// </summary>
        private void mygrid_CustomValueAppearance(object sender, PivotCustomValueAppearanceEventArgs e)
        {
            try
            {
                if (companies == null)
                    return;
                object companyFieldValue;
                if (e.Field == fieldCompanyName)
                    companyFieldValue = e.Value;
                else
                {
                    if (!e.GetHigherLevelFields().Contains(fieldCompanyName))
                        return;
                    companyFieldValue = e.GetHigherLevelFieldValue(fieldCompanyName);
                }
                if (companies.IndexOf(companyFieldValue) % 2 == 0)
                {
                    e.Background = new SolidColorBrush(Colors.LightBlue);
                    e.Foreground = new SolidColorBrush(Colors.Black);
                }
                else e.Background = new SolidColorBrush(Colors.White);
            }
            catch (Exception ex) { }
        }
        /// <summary>
        /// The background change sits between BeginUpdate and EndUpdate, so the grid redraws once.
        /// filedreference becomes the banding field.
        /// </summary>
        private void InitializePivot()
        {
            try
            {
                mygrid.BeginUpdate();
                mygrid.Background = new SolidColorBrush(Colors.White);
                mygrid.EndUpdate();
                fieldCompanyName = filedreference;
                // Takes a copy of the values visible at this moment. If it is called before data
                // loads, the list is empty and every band paints white. Values that become visible
                // later stay out of the list until InitializePivot runs again.
                companies = new List<object>(fieldCompanyName.GetVisibleValues());
            }
            catch (Exception ex) { }
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Uses the clicked cell's column and row indexes directly, instead of requiring a whole
        /// selected row as the mouse double-click does. It then opens the same editor, under the
        /// same single-record condition.
        /// </summary>
        private void mygrid_CellDoubleClick(object sender, PivotCellEventArgs e)
        {
            try
            {
                PivotGridField dataField = e.DataField;
                PivotGridField rowField = e.RowField;
                PivotDrillDownDataSource ds = mygrid.CreateDrillDownDataSource(e.ColumnIndex, e.RowIndex);
                if (ds.RowCount == 1)
                {

                    PivotDrillDownDataRow rd = ds[0];
                    // The same DataSource cast and null check as in the mouse double-click
                    // handler: a source of another type gives null and opens nothing.
                    var myitem = ((this.mygrid.DataSource as ObservableCollection<dispatchingdata>))?[rd.ListSourceRowIndex];
                    if (myitem != null)
                    {

                        {
                            var mypds = Listedets.Where(x => x.produitid == myitem.produitid).ToList();
                            EditdispatchingView ett = new EditdispatchingView(myitem.produitid, mypds, this.Mycodepromoid, this,Modeid);
                            ett.Closed += Editdispatching_Closed;
                            try
                            {
                                MahApps.Metro.Controls.MetroWindow parentWindow = Application.Current.Windows.OfType<MahApps.Metro.Controls.MetroWindow>().FirstOrDefault();
                                if (parentWindow != null)
                                {
                                    ett.Owner = parentWindow;
                                }
                            }
                            catch (Exception ex) { }
                            ett.ShowDialog();
                        }

                    }
                }


            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Blanks the text of sitedispid data cells that stand for any number of records other than
        /// one. A total or empty cell therefore shows no id value, while a single-record cell keeps
        /// its text.
        /// </summary>
        private void mygrid_CustomCellDisplayText(object sender, PivotCellDisplayTextEventArgs e)
        {
            try
            {
                PivotGridField dataField = e.DataField;
                PivotGridField rowField = e.RowField;
                PivotDrillDownDataSource ds = mygrid.CreateDrillDownDataSource(e.ColumnIndex, e.RowIndex);
                if (ds.RowCount != 1)
                {
                    if (dataField.FieldName == "sitedispid")
                    {
                        e.DisplayText = string.Empty;
                    }
                }
            }
            catch (Exception ex) { }
        }
    }
}
