/*
 * Shows a window listing the components of one line of a chiffrage production sheet whose missing
 * quantity is not covered by stock. The constructor copies the sheet's ids, then looks up the
 * chiffrage, the matching detail row and its product. It then fills the grid from the
 * vdetficheprodchiffrages view. All queries go through one lazily created departmentContext and
 * are read with AsNoTracking, so nothing shown here is saved back. The export button passes the
 * grid and its visible columns to an exportinfo window. The print button hands the sheet to
 * mycalcul.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;


namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour listemanquechiffrageView.xaml
    /// </summary>
    public partial class listemanquechiffrageView : Window, System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Product id of the detail row; set by the constructor and by Setproduit, and used by
        /// remplirgrid as one of its filters.
        /// </summary>
        public long? Myproduitid { get; set; }
        public decimal Myqte { get; set; }
        public composantchiffrage MyCurrentItem { get; set; }
        public produit Selectedcomposant { get; set; }
        public long Mycomposantid { get; set; }
        public bool ISNEWARTICLE { get; set; }
        public bool ISARTICLE { get; set; }
        public bool ISADD { get; set; }
        private chiffrage Mychiffrage { get; set; }
        private produit myprod;
        long detchiffrageid { get; set; }
        long chiffrageid { get; set; }
        private detchiffrage detrow { get; set; }
        private departmentContext _context;
        public System.Collections.ObjectModel.ObservableCollection<vdetficheprodchiffrage> Listecomposants { get; set; }

        public System.Collections.ObjectModel.ObservableCollection<detchiffrage> Listedetchiffrages { get; set; }

        public System.Collections.ObjectModel.ObservableCollection<produit> LookUpproduits { get; set; }

        public System.Collections.ObjectModel.ObservableCollection<produit> LookUppfs { get; set; }
        /// <summary>
        /// True only while the body of Setproduit runs, because the finally block always resets it
        /// to false.
        /// </summary>
        private bool currentcalc = false;
        ficheprodchiffrage Myentity { get; set; }
        /// <summary>
        /// The ids must be copied from the sheet before any query runs, because the query lambdas
        /// read the detchiffrageid and chiffrageid properties rather than the sheet itself.
        /// </summary>
        public listemanquechiffrageView(ficheprodchiffrage _ficheprodchiffrage)
        {
            try
            {
                this.InitializeComponent();
                Myentity = _ficheprodchiffrage;
                detchiffrageid = Myentity.detchiffrageid;
                chiffrageid = Myentity.chiffrageid;
                // Setting DataContext to the window lets the XAML bindings reach the public
                // properties declared above.
                DataContext = this;
                Mychiffrage = mycontext.chiffrages.AsNoTracking().Where(x => x.chiffrageid == chiffrageid).FirstOrDefault();

                detrow = mycontext.detchiffrages.AsNoTracking().Where(x => x.chiffrageid == chiffrageid && x.detchiffrageid == detchiffrageid).FirstOrDefault();
                // Only a detail row matching both ids leads to the product lookup, the grid fill
                // and the title; with no match the window is closed instead.
                if (detrow != null)
                {
                    Myproduitid = detrow.produitid;
                    myprod = mycontext.produits.AsNoTracking().Where(x => x.produitid == Myproduitid).FirstOrDefault();
                    remplirgrid();
                    // The title joins the chiffrage number with the product label and reference,
                    // for example "Liste manquants  Chiffrage N°12  Produit Bolt   B-10".
                    this.Title = "Liste manquants  Chiffrage N°" + Mychiffrage.chiffragenumero + "  Produit " + myprod.produitlibelle + "   " + myprod.reference;
                    
                }
                else
                {
                    this.Close();
                }

            }
            catch (Exception ex)
            {
                // Any exception raised while loading is shown as a message box, and the window
                // stays open with whatever was loaded before the failure.
                DXMessageBox.Show(ex.Message);
            }

        }


        /// <summary>
        /// Replaces the current product and its id without reloading the grid. A null product is
        /// ignored and leaves both values unchanged.
        /// </summary>
        public void Setproduit(produit prr)
        {
            try
            {
                if (prr == null)
                {
                    return;
                }
                currentcalc = true;
                myprod = prr;
                Myproduitid = prr.produitid;
                return;

            }
            catch (Exception ex)
            {
                return;
            }
            finally
            {
                currentcalc = false;
            }
        }

        /// <summary>
        /// Loads the rows only when detchiffrageid is positive. A row is kept when qtemanque &gt;
        /// 0, qtedemande &gt; 0 and qtestock &lt; qtemanque. For example, qtemanque 10 with
        /// qtestock 4 is listed, while qtestock 10 is not. Rows are sorted by ascending priorite.
        /// </summary>
        private void remplirgrid()
        {
            try
            {
                if (detchiffrageid <= 0)
                {
                    return;
                }
                Listecomposants = new System.Collections.ObjectModel.ObservableCollection<vdetficheprodchiffrage>(mycontext.vdetficheprodchiffrages.AsNoTracking().Where(x => x.produitid == Myproduitid && x.chiffrageid == chiffrageid && x.detchiffrageid == detchiffrageid && x.qtemanque > 0 && x.qtedemande > 0 && x.qtestock < x.qtemanque).OrderBy(x => x.priorite));

                // The collection is assigned straight to the grid, because replacing
                // Listecomposants raises no PropertyChanged and a binding would not see the new
                // list.
                gridControl.ItemsSource = Listecomposants;
                return;

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {

        }

        private void TableView_ValidateCell(object sender, DevExpress.Xpf.Grid.GridCellValidationEventArgs e)
        {
           
        }

        /// <summary>
        /// Tab moves keyboard focus to the next element. The event is marked handled so the default
        /// Tab navigation does not run a second time.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Tab)
                {
                    TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Next);
                    UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
                    if (keyboardFocus != null)
                        keyboardFocus.MoveFocus(request);
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void btup_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btdown_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// The first read creates a departmentContext, and every later query reuses that same
        /// instance. Assigning a context replaces it and raises PropertyChanged.
        /// </summary>
        protected departmentContext mycontext
        {
            get => _context ?? (_context = new departmentContext());
            set
            {
                _context = value;
                RaisePropertyChanged(nameof(mycontext));
            }
        }
        private decimal qtepf { get; set; }
        private void gridControl_SelectionChanged(object sender, GridSelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// The "as" cast yields null whenever the current row is not a composantchiffrage, so
        /// MyCurrentItem can be null even when a row is selected.
        /// </summary>
        private void gridControl_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            try
            {
                if (gridControl.CurrentItem != null)
                {
                    MyCurrentItem = gridControl.CurrentItem as composantchiffrage;
                }
                else
                {
                    MyCurrentItem = null;
                }

            }
            catch (Exception ex)
            {

            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {

        }

        private void Wpp_Closed(object sender, EventArgs e)
        {
            try
            {
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Builds one exportdata entry per visible column, made of its FieldName and its header
        /// text. The column list goes to the exportinfo window together with the grid itself, keyed
        /// by the same "listemanquechiffrage" name used for printing.
        /// </summary>
        private void btexport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                exportinfo wpp = new exportinfo("listemanquechiffrage");

                DevExpress.Xpf.Grid.GridControl rr = gridControl;
                System.Collections.Generic.IList<GridColumn> li = TableView.VisibleColumns;
                List<exportdata> liex = new List<exportdata>();
                foreach (var lcol in li)
                {
                    liex.Add(new exportdata() { colonne = lcol.FieldName, libelle = lcol.Header.ToString() });
                }
                wpp.gridControl2.ItemsSource = liex;
                wpp.gridcontrolfinal = rr;
                wpp.Show();
            }
            catch (Exception ex)
            {
                // A column with a null Header makes ToString throw here, and the message box
                // reports it.
                DXMessageBox.Show(ex.Message);
            }
        }

        private void griddet_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                var grid = (DevExpress.Xpf.Grid.GridControl)sender;

            }
            catch (Exception ex)
            {

            }
        }

        private void griddet_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
          
        }

        private void TableView_RowEditStarted(object sender, RowEditStartedEventArgs e)
        {
        }

        private void TableView_RowEditStarting(object sender, RowEditStartingEventArgs e)
        {
        }

        private void btcreerprod_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Printing passes the whole sheet entity and the report key to mycalcul; any exception it
        /// raises is swallowed with no message.
        /// </summary>
        private void btprint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                mycalcul.Printficheprodchiffrage(Myentity,"listemanquechiffrage");


            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Closes the window without saving anything, since no changes are ever tracked.
        /// </summary>
        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            
        }

        private void btlistemq_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// This button only closes the window; exceptions from closing are swallowed.
        /// </summary>
        private void btachat_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception ex)
            {

            }
        }
    }
}
