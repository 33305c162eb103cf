/*
 * Backs a window that shows and edits the component lines of one production sheet for a costed
 * item. The constructor loads the costing header, the costing detail line and its product, fills
 * the component lookup, then calls remplirgrid to load the view rows ordered by priorite. Grid
 * cell edits write quantities or an exit date straight to the detficheprodchiffrages table through
 * raw SQL, then reload the grid. Buttons add a component line, copy quantities from one column to
 * another for all rows, set the sheet state to 1 or 2, open or load the shortage list, create
 * purchase proposals from it and print reports. Display reads go through the lazily created shared
 * context mycontext with AsNoTracking, while each write opens its own departmentContext, so the
 * shown lists change only when remplirgrid or remplirgridmanque runs again.
 */
using DevExpress.Mvvm.Native;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using static Galvalia.Model.produit;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour ficheprodchiffrageView.xaml
    /// </summary>
    public partial class ficheprodchiffrageView : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised only by the setters of mycontext and Etatficheprods; the other properties here
        /// are plain auto-properties and notify nothing when set.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propertyName)
        {
            // The null check skips raising when nothing is subscribed.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Product of the costing detail line, taken from detrow in the constructor. remplirgrid,
        /// remplirgridmanque and btlistemq filter on it, and btadd casts it to long, which throws
        /// while it is still null.
        /// </summary>
        public long? Myproduitid { get; set; }
        public decimal Myqte { get; set; }

        /// <summary>
        /// Set from the grid's current item by gridControl_CurrentItemChanged, and set to null when
        /// no row is current.
        /// </summary>
        public composantchiffrage MyCurrentItem { get; set; }
        /// <summary>
        /// Component chosen for btadd, which returns early while it is null and copies its ht_vente
        /// and ttc_vente into the new line's sale prices.
        /// </summary>
        public produit Selectedcomposant { get; set; }


        /// <summary>
        /// Component id written into produitcmpid by btadd; a value of zero or less makes btadd
        /// return without doing anything.
        /// </summary>
        public long Mycomposantid { get; set; }
        public bool ISNEWARTICLE { get; set; }
        public bool ISARTICLE { get; set; }
        /// <summary>
        /// When true, btcancelprod and btlancerprod return before asking for confirmation.
        /// </summary>
        public bool ISADD { get; set; }
        /// <summary>
        /// Costing header loaded untracked in the constructor; supplies the number shown in the
        /// title and the business name and number copied into each purchase proposal.
        /// </summary>
        private chiffrage Mychiffrage { get; set; }

        /// <summary>
        /// Product of the detail line; its code and label go into the window title and into each
        /// purchase proposal description.
        /// </summary>
        private produit myprod;
        /// <summary>
        /// Rows shown in the main grid, replaced on every remplirgrid call. The bulk-update buttons
        /// loop over it, so they act on the rows from the last reload.
        /// </summary>
        public ObservableCollection<vdetficheprodchiffrage> Listecomposants { get; set; }
        /// <summary>
        /// Shortage rows; stays null until remplirgridmanque runs, either from the tab change or
        /// from btachat.
        /// </summary>
        public ObservableCollection<vdetficheprodchiffrage> Listemanques { get; set; }

        public ObservableCollection<detchiffrage> Listedetchiffrages { get; set; }
        /// <summary>
        /// Keys of the costing detail line and of the costing header, copied from Myentity in the
        /// constructor; a detchiffrageid of zero or less makes both grid loaders return early.
        /// </summary>
        private long detchiffrageid;
        private long chiffrageid;

        /// <summary>
        /// Item source of lookproduct, filled once in the constructor.
        /// </summary>
        public ObservableCollection<produit> LookUpproduits { get; set; }
        public ObservableCollection<produit> LookUppfs { get; set; }

        /// <summary>
        /// Costing detail line found in the constructor; it decides whether the window loads or
        /// closes.
        /// </summary>
        detchiffrage detrow;

        /// <summary>
        /// Backing field of mycontext, created on first read.
        /// </summary>
        private departmentContext _context;
        /// <summary>
        /// Set to true and back to false only inside Setproduit.
        /// </summary>
        private bool currentcalc;

        /// <summary>
        /// A detailed model data.
        /// </summary>
        private ficheprodchiffrage Myentity { get; set; }
        /// <summary>
        /// Takes the production sheet whose keys drive every query in the window.
        /// </summary>
        public ficheprodchiffrageView(ficheprodchiffrage _ficheprodchiffrage)
        {
            try
            {
                InitializeComponent();
                this.Myentity = _ficheprodchiffrage;
                // The keys are copied before any query, because the lambdas below and remplirgrid
                // read these fields.
                detchiffrageid = this.Myentity.detchiffrageid;
                this.chiffrageid = this.Myentity.chiffrageid;

                // Binding sources in the XAML resolve against this window's own properties, such
                // as Etatficheprods.
                this.DataContext = this;

                // AsNoTracking returns a detached snapshot of the header; nothing changed on it is
                // saved through mycontext.
                Mychiffrage = mycontext.chiffrages.AsNoTracking().Where(x => x.chiffrageid == chiffrageid).FirstOrDefault();

                // The detail line must match both keys; if none does, the window closes without
                // loading anything.
                detrow = mycontext.detchiffrages.AsNoTracking().Where(x => x.chiffrageid == chiffrageid && x.detchiffrageid == detchiffrageid).FirstOrDefault();
                if (detrow != null)
                {

                    Myproduitid = detrow.produitid;

                    myprod = mycontext.produits.AsNoTracking().Where(x => x.produitid == Myproduitid).FirstOrDefault();
                    // If Mychiffrage is null this line throws, and the catch below shows the
                    // exception message.
                    txtaffaire.Text = Mychiffrage.nomaffaire;
                    // The lookup lists visible products (ismasque false) of type 1, leaving out
                    // the sheet's own product so it cannot be added as its own component.
                    LookUpproduits = new ObservableCollection<produit>(produit.GetProduitInfo3(mydbinit.mycontext.produits.Where(x => x.ismasque == false && x.typeproduitid == 1 && x.produitid != this.Myproduitid), null));
                    lookproduct.ItemsSource = LookUpproduits;
                    // The lookup shows produitlibelle and returns produitid as its value.
                    lookproduct.DisplayMember = "produitlibelle";
                    lookproduct.ValueMember = "produitid";

                   

                    // The grid is loaded before the title is built; the title reads myprod, so a
                    // missing product throws there and ends in the catch with the grid already
                    // filled.
                    remplirgrid();
                    // Title is the costing number followed by the product's code and label.
                    Title = "Fiche Production Chiffrage N°" + this.Mychiffrage.chiffragenumero + "  Armoire Code  " + myprod.produitcode+"  "+ myprod.produitlibelle;
                }
                else
                {
                    // Closes the window when no detail line matches both keys; the constructor
                    // still returns the instance.
                    this.Close();
                }

            }
            catch (Exception ex)
            {
                // Any exception during loading is shown to the user, and the window keeps whatever
                // was filled before it.
                DXMessageBox.Show(ex.Message);
            }






        }

        /// <summary>
        /// Switches the window's product to prr and returns early on null. It does not reload the
        /// grid, so the shown rows keep matching the old Myproduitid until remplirgrid runs again.
        /// </summary>
        public void Setproduit(produit prr)
        {
            try
            {
                if (prr == null)
                    return;

                currentcalc = true;
                myprod = prr;
                Myproduitid = prr.produitid;
            }
            catch (Exception e)
            {


            }
            finally
            {
                // finally resets the flag whether or not the assignments succeed.
                currentcalc = false;

            }

        }
        /// <summary>
        /// Rebuilds Listecomposants from the view vdetficheprodchiffrages, matching all four keys
        /// of this sheet (sheet, product, costing header, detail line), ordered by priorite, then
        /// refreshes the state label. Every edit handler and most buttons call it afterwards so the
        /// grid shows what the database now holds.
        /// </summary>
        private void remplirgrid()
        {
            try
            {
                if (detchiffrageid <= 0)
                    return;


                Listecomposants = new ObservableCollection<vdetficheprodchiffrage>(mycontext.vdetficheprodchiffrages.AsNoTracking()
                    .Where(x =>x.ficheprodchiffrageid==Myentity.ficheprodchiffrageid  && x.produitid == Myproduitid && x.chiffrageid == chiffrageid && x.detchiffrageid == detchiffrageid).OrderBy(x => x.priorite));
                // The grid source is replaced with the new collection rather than updated in
                // place.
                gridControl.ItemsSource = Listecomposants;
                // The state label is refreshed with every grid reload.
                reloadetatprod();
            }
            catch (Exception e)
            {

            }

        }

        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
          

        }



        /// <summary>
        /// Handles four editable columns; other columns pass through untouched. Each accepted edit
        /// is saved at once as a single UPDATE keyed by detficheprodchiffrageid, in its own context
        /// and transaction, then the whole grid is reloaded from the database.
        /// </summary>
        private void TableView_ValidateCell(object sender, DevExpress.Xpf.Grid.GridCellValidationEventArgs e)
        {
            try
            {
                if (e.Column.FieldName != "qtedemande" && e.Column.FieldName != "qteprod" && e.Column.FieldName != "qtechiffre" && e.Column.FieldName != "datesortie")
                    return;
                var test = false;
                // The edited row is a view row; values are written to the base table
                // detficheprodchiffrages, not to the view.
                var rr = (vdetficheprodchiffrage)e.Row;


                if (e.Column.FieldName == "qtechiffre")
                {
                    // An empty cell is rejected outright.
                    if (e.CellValue != null)
                    {
                        decimal val;
                        test = decimal.TryParse(e.Value.ToString(), out val);
                        // The costed quantity must be strictly positive: 0, a negative number or
                        // text that does not parse is rejected.
                        e.IsValid = test && val > 0;
                        if (!e.IsValid)
                            return;
                        decimal qte = Convert.ToDecimal(e.Value);
                        // Cost is quantity times unit price: for example 4 units at 12.50 gives
                        // 50.00.
                        decimal tot = qte * rr.prixuht;

                        using (var ctx = new departmentContext())
                        {
                            try
                            {
                                ctx.Database.BeginTransaction();

                                // Changing the costed quantity also sets qtedemande to the same
                                // value and stores the new cost, so all three columns move
                                // together.
                                ctx.Database.ExecuteSqlInterpolated($"UPDATE detficheprodchiffrages SET qtechiffre={qte}, qtedemande={qte}, coutht={tot} WHERE detficheprodchiffrageid={rr.detficheprodchiffrageid}");
                               

                                ctx.Database.CommitTransaction();

                            }
                            catch
                            {
                                // A failing UPDATE is rolled back without a message; the edit
                                // still counts as valid, and the reload at the end then shows the
                                // values still stored.
                                ctx.Database.RollbackTransaction();
                            }

                            // The local row is updated too, but the reload at the end replaces it.
                            rr.coutht = tot;


                        }



                    }
                    else
                    {
                        e.IsValid = false;
                    }

                }
                else

                  if (e.Column.FieldName == "qtedemande")
                {

                    if (e.CellValue != null)
                    {
                        decimal val;
                        test = decimal.TryParse(e.Value.ToString(), out val);
                        // The requested quantity may be zero but not negative.
                        e.IsValid = test && val >= 0;
                        if (!e.IsValid)
                            return;
                        decimal qte = Convert.ToDecimal(e.Value);
                        decimal tot = qte * rr.prixuht;
                        using (var ctx = new departmentContext())
                        {
                            try
                            {
                                ctx.Database.BeginTransaction();

                                // Only qtedemande is written here; the stored coutht is not
                                // changed by this branch.
                                ctx.Database.ExecuteSqlInterpolated($"UPDATE detficheprodchiffrages SET qtedemande={qte} WHERE detficheprodchiffrageid={rr.detficheprodchiffrageid}");


                                ctx.Database.CommitTransaction();

                            }
                            catch
                            {
                                ctx.Database.RollbackTransaction();
                            }
                            rr.coutht = tot;
                        }

                    }
                    else
                    {
                        e.IsValid = false;
                    }

                }

                else if (e.Column.FieldName == "qteprod")
                {

                    if (e.CellValue != null)
                    {
                        decimal val;
                        test = decimal.TryParse(e.Value.ToString(), out val);
                        // The produced quantity is capped by the same row's requested quantity:
                        // with qtedemande 10, values 0 to 10 pass and 11 is rejected; a negative
                        // qtedemande rejects every value.
                        var max = rr.qtedemande;
                        e.IsValid = test && val >= 0 && max >= 0 && val <= max;
                        if (!e.IsValid)
                            return;
                        decimal qte = Convert.ToDecimal(e.Value);
                        using (var ctx = new departmentContext())
                        {
                            try
                            {
                                ctx.Database.BeginTransaction();
                                ctx.Database.ExecuteSqlInterpolated($"UPDATE detficheprodchiffrages SET qteprod={qte} WHERE detficheprodchiffrageid={rr.detficheprodchiffrageid}");


                                ctx.Database.CommitTransaction();

                            }
                            catch
                            {
                                ctx.Database.RollbackTransaction();
                            }

                        }

                    }
                    else
                    {
                        e.IsValid = false;
                    }


                }
                else
                if (e.Column.FieldName == "datesortie")
                {

                    try
                    {
                        // A date value is stored with its date part only; .Date drops the time of
                        // day.
                        if (e.Value != null)
                        {

                            // Convert.ToDateTime throws on a value it cannot read, and the catch
                            // around this branch then marks the cell invalid.
                            DateTime d = Convert.ToDateTime(e.Value);
                            e.IsValid = true;
                            using (var ctx = new departmentContext())
                            {
                                try
                                {
                                    ctx.Database.BeginTransaction();

                                    ctx.Database.ExecuteSqlInterpolated($"UPDATE detficheprodchiffrages SET datesortie = {d.Date} WHERE detficheprodchiffrageid = {rr.detficheprodchiffrageid}");

                                    ctx.Database.CommitTransaction();

                                }
                                catch
                                {
                                    ctx.Database.RollbackTransaction();
                                }

                            }
                            rr.datesortie = d;

                        }
                        else
                        {
                            // Clearing the cell is accepted, and the exit date falls back to the
                            // row's ficheproddate.
                            e.IsValid = true;
                            using (var ctx = new departmentContext())
                            {
                                try
                                {
                                    ctx.Database.BeginTransaction();

                                    ctx.Database.ExecuteSqlInterpolated($"UPDATE detficheprodchiffrages SET datesortie = {rr.ficheproddate} WHERE detficheprodchiffrageid = {rr.detficheprodchiffrageid}");

                                    ctx.Database.CommitTransaction();

                                }
                                catch
                                {
                                    ctx.Database.RollbackTransaction();
                                }
                            }
                            rr.datesortie = rr.ficheproddate;

                        }
                    }
                    catch
                    {
                        e.IsValid = false;
                    }



                }
                // The reload runs only for accepted edits, so a rejected value causes no database
                // read.
                if (e.IsValid)
                    remplirgrid();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Makes Enter move keyboard focus to the next control in tab order, and marks the key
        /// handled so it is not processed further.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {

                if (e.Key == Key.Enter)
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
            catch (Exception e1)
            {
            }
        }



        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// Writes priorite 0, 1, 2 and so on into composantchiffrages in the current order of
        /// Listecomposants, so the first displayed row gets 0. All writes share one transaction, so
        /// a failure rolls back every position, and the grid reloads afterwards.
        /// </summary>
        void reorder()
        {
            try
            {
                using (var ctx = new departmentContext())
                {
                    try
                    {
                        int i = 0;
                        ctx.Database.BeginTransaction();
                        foreach (var row in Listecomposants)
                        {

                            ctx.Database.ExecuteSqlInterpolated($"update composantchiffrages set priorite={i} where composantchiffrageid={row.composantchiffrageid} ");
                            i++;
                        }

                        ctx.Database.CommitTransaction();

                    }
                    catch (Exception e1)
                    {

                        ctx.Database.RollbackTransaction();
                    }



                }

                remplirgrid();
            }
            catch (Exception e)
            {

            }
        }


       

        private void btup_Click(object sender, RoutedEventArgs e)
        {
           
        }

        private void btdown_Click(object sender, RoutedEventArgs e)
        {
           
        }
        /// <summary>
        /// Shared context for display reads, created on first access and kept for the window's
        /// lifetime. All queries on it in this window use AsNoTracking, so it holds no entities to
        /// save.
        /// </summary>
        protected departmentContext mycontext
        {
            // ?? creates the context only when none exists yet.
            get => _context ?? (_context = new departmentContext());
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }

        private decimal qtepf { get; set; }

        private void gridControl_SelectionChanged(object sender, DevExpress.Xpf.Grid.GridSelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Keeps MyCurrentItem in step with the grid's focused row.
        /// </summary>
        private void gridControl_CurrentItemChanged(object sender, DevExpress.Xpf.Grid.CurrentItemChangedEventArgs e)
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

        }

        /// <summary>
        /// Opens the export window with one entry per visible column of TableView, pairing each
        /// FieldName with its header text, and hands it this grid.
        /// </summary>
        private void btexport_Click(object sender, RoutedEventArgs e)
        {
            try
            {



                exportinfo wp = new exportinfo("ficheprodchiffrage");
                var gridcontrolPrint = this.gridControl;
                var listcol = TableView.VisibleColumns;
                List<exportdata> collist = new List<exportdata>();

                foreach (var col in listcol)
                {


                    collist.Add(new exportdata { colonne = col.FieldName, libelle = col.Header.ToString() });




                }

                wp.gridControl2.ItemsSource = collist;
                // The same grid instance is passed, so the export window works on the control
                // shown here.
                wp.gridcontrolfinal = (DevExpress.Xpf.Grid.GridControl)gridcontrolPrint;
                wp.Show();


            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }

        private void griddet_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                var grid = (DevExpress.Xpf.Grid.GridControl)sender;

               

            }
            catch (Exception e1)
            {
            }

        }

        private void griddet_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

        }
     

        /// <summary>
        /// Only reloads the grid; edits are already saved cell by cell in TableView_ValidateCell.
        /// </summary>
        private void btconfimer_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                try
                {
                    remplirgrid();
                }
                catch (Exception er)
                {
                }


            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        private void TableView_ValidateRow(object sender, DevExpress.Xpf.Grid.GridRowValidationEventArgs e)
        {

        }

        private void TableView_RowEditStarted(object sender, DevExpress.Xpf.Grid.RowEditStartedEventArgs e)
        {

        }

        /// <summary>
        /// Blocks editing of a row whose etatchiffrageid is 2.
        /// </summary>
        private void TableView_RowEditStarting(object sender, DevExpress.Xpf.Grid.RowEditStartingEventArgs e)
        {
            try
            {
                var r = (composantchiffrage)e.Row;
                if (r != null)
                {
                    if (r.etatchiffrageid == 2)
                        e.Cancel = true;                
                }

            }
            catch (Exception e1)
            {
            }
        }

        private void btcreerprod_Click(object sender, RoutedEventArgs e)
        {
           
        }

        /// <summary>
        /// Prints the sheet through mycalcul with the report key ficheprodchiffrage; the three
        /// print buttons differ only by that key, and print errors are ignored.
        /// </summary>
        private void btprint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                mycalcul.Printficheprodchiffrage(Myentity,"ficheprodchiffrage");

            }
            catch (Exception ex)
            {
            }
        }

        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Same print call with the exit request report key.
        /// </summary>
        private void btprintordre_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                mycalcul.Printficheprodchiffrage(Myentity, "demandesortiechiffrage");

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// After confirmation, copies each displayed row's qtechiffre into qtedemande inside one
        /// transaction, so either every row changes or, on error, none do; then reloads the grid.
        /// </summary>
        private void btupdateqtedemande_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (DXMessageBox.Show("Confirmation", "Voulez vous confirmer Remplir Qte demandé Automatique", MessageBoxButton.YesNo) == MessageBoxResult.No)
                    return;

                using (var ctx = new departmentContext())
                {
                    try
                    {

                        ctx.Database.BeginTransaction();

                        // Loops over the rows from the last reload, so rows added to the table
                        // since then are not touched.
                        foreach (var row in Listecomposants) 
                        {
                            ctx.Database.ExecuteSqlInterpolated($"update detficheprodchiffrages set qtedemande={row.qtechiffre} where detficheprodchiffrageid={row.detficheprodchiffrageid} ");

                        }

                        ctx.Database.CommitTransaction();

                    }
                    catch (Exception e1)
                    {

                        ctx.Database.RollbackTransaction();
                    }



                }

                remplirgrid();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Opens the shortage window only if some row has a positive shortage, a positive requested
        /// quantity and stock below the shortage, and the sheet itself is found; otherwise nothing
        /// happens.
        /// </summary>
        private void btlistemq_Click(object sender, RoutedEventArgs e)
        {
            try
            {



                var data = mycontext.vdetficheprodchiffrages.AsNoTracking().FirstOrDefault(x => x.produitid == this.Myproduitid
                && x.chiffrageid == chiffrageid
                && x.detchiffrageid == detchiffrageid && x.qtemanque > 0 && x.qtedemande > 0 && x.qtestock < x.qtemanque);


                // The sheet is read again by its costing keys, so the shortage window gets the
                // stored row rather than Myentity.
                var proddet = mycontext.ficheprodchiffrages.AsNoTracking().Where(x =>x.chiffrageid == chiffrageid && x.detchiffrageid==detchiffrageid).FirstOrDefault();

                if (data != null && proddet != null)
                    mydbinit.Showwindow(new listemanquechiffrageView(proddet));

            }
            catch (Exception e1)
            {


            }


        }

        /// <summary>
        /// After confirmation, copies each displayed row's qtedemande into qteprod in one
        /// transaction. That keeps qteprod within the cap that TableView_ValidateCell enforces,
        /// since the two end up equal.
        /// </summary>
        private void btupdateqteprod_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (DXMessageBox.Show("Confirmation", "Voulez vous confirmer Remplir Qte validé Automatique", MessageBoxButton.YesNo) == MessageBoxResult.No)
                    return;

                using (var ctx = new departmentContext())
                {
                    try
                    {

                        ctx.Database.BeginTransaction();

                        foreach (var row in Listecomposants)
                        {
                            ctx.Database.ExecuteSqlInterpolated($"update detficheprodchiffrages set qteprod={row.qtedemande} where detficheprodchiffrageid={row.detficheprodchiffrageid} ");

                        }

                        ctx.Database.CommitTransaction();

                    }
                    catch (Exception e1)
                    {

                        ctx.Database.RollbackTransaction();
                    }



                }

                remplirgrid();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Loads rows with a positive shortage and a positive requested quantity for this product
        /// and detail line, ordered by priorite. Unlike remplirgrid it does not filter on
        /// ficheprodchiffrageid, and unlike btlistemq it does not compare stock with the shortage.
        /// </summary>
        private void remplirgridmanque()
        {
            try
            {
                if (detchiffrageid <= 0)
                    return;

                Listemanques = new ObservableCollection<vdetficheprodchiffrage>(mycontext.vdetficheprodchiffrages.AsNoTracking()
                    .Where(x => x.produitid == Myproduitid && x.chiffrageid == chiffrageid && x.detchiffrageid == detchiffrageid 
                    && x.qtemanque>0 && x.qtedemande>0).OrderBy(x => x.priorite));
                gridmanque.ItemsSource = Listemanques;

            }
            catch (Exception e)
            {

            }

        }

        /// <summary>
        /// Prints the shortage list report for this sheet.
        /// </summary>
        private void btprintmanque_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                mycalcul.Printficheprodchiffrage(Myentity, "listemanquechiffrage");

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Index 0, or -1 when nothing is selected, reloads the main grid and index 1 the shortage
        /// grid; any other tab loads nothing.
        /// </summary>
        private void DXTabControl_SelectionChanged(object sender, DevExpress.Xpf.Core.TabControlSelectionChangedEventArgs e)
        {

            try
            {
                int index = dxtab1.SelectedIndex;
                if (index <= 0)
                {
                    remplirgrid();

                }
                else if (index == 1)
                {
                    remplirgridmanque();

                }
            }
            catch (Exception er)
            {
            }

        }

        /// <summary>
        /// Creates one purchase proposal per shortage row, for the component and its shortage
        /// quantity, skipping rows that already have a proposal for the same component and sheet
        /// line, so a second press adds nothing for rows already covered. All inserts are saved and
        /// committed together.
        /// </summary>
        private void btachat_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (DXMessageBox.Show("Confirmation", "Voulez vous confirmer proposition achat", MessageBoxButton.YesNo) == MessageBoxResult.No)
                    return;

                using (var ctx = new departmentContext())
                {
                    try
                    {

                        ctx.Database.BeginTransaction();
                    


                        // Listemanques is filled when the shortages tab is selected, or here if it
                        // never was. The proposals therefore follow that last load.
                        if (Listemanques == null)
                            remplirgridmanque();
                        foreach (var item in Listemanques)
                        {
                            // This query goes to the database, so proposals added earlier in this
                            // same loop are not found by it.
                            var prop = ctx.propositionachats.Where(x => x.produitid == item.produitcmpid && x.detficheprodchiffrageid == item.detficheprodchiffrageid).FirstOrDefault();
                            if (prop == null)
                            {
                                // The description is a fixed prefix followed by the sheet
                                // product's code and label.
                                string description = "Armoire " + myprod.produitcode + "  " + myprod.produitlibelle;
                                ctx.propositionachats.Add(new()
                                {
                                    produitid = item.produitcmpid,
                                    qtedemande = item.qtemanque,
                                    description = description,
                                    detficheprodchiffrageid = item.detficheprodchiffrageid,
                                    affairelibelle = Mychiffrage.nomaffaire,
                                    chiffragenumero = Mychiffrage.chiffragenumero
                                });
                            }
                        }
                        // SaveChanges runs inside the explicit transaction, so the commit makes
                        // all proposals visible together and a failure rolls them all back.
                        ctx.SaveChanges();
                        ctx.Database.CommitTransaction();

                    }
                    catch (Exception e1)
                    {

                        ctx.Database.RollbackTransaction();
                    }



                }

            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Adds the selected component as a new line at the end of the priority order, with the
        /// quantity and unit price from the input boxes. It first checks that a component id and
        /// object are set, the quantity is positive and the component is not already on this sheet
        /// line.
        /// </summary>
        private void btadd_Click(object sender, RoutedEventArgs e)
        {
            try
            {


                if (Mycomposantid <= 0)
                    return;
                if (Selectedcomposant == null)
                    return;
                if (txtqte.Value <= 0)
                    return;

                // Cost is price times quantity, for example 3 at 20 gives 60.
                decimal tot = txtprixht.Value * txtqte.Value;
                // The duplicate check runs only when detchiffrageid is positive; a match shows a
                // message and adds nothing.
                if (detchiffrageid > 0)
                {
                    var ligne = mycontext.detficheprodchiffrages.AsNoTracking().Where(x => x.ficheprodchiffrageid == Myentity.ficheprodchiffrageid && x.chiffrageid == chiffrageid && x.detchiffrageid == detchiffrageid && x.produitcmpid == Mycomposantid).FirstOrDefault();
                    if (ligne != null)
                    {
                        DXMessageBox.Show("Composant existe déja");

                        return;
                    }
                }



                using (var ctx = new departmentContext())
                {
                    try
                    {
                        int pr = 0;
                        // Finds the highest priorite on this sheet line; the new line gets one
                        // more, or 0 when the sheet line has none. With priorities 0, 1 and 2
                        // present it gets 3.
                        var derniereligne = ctx.detficheprodchiffrages.Where(x =>x.ficheprodchiffrageid==Myentity.ficheprodchiffrageid && x.chiffrageid == chiffrageid && x.detchiffrageid == detchiffrageid)
                                                              .OrderByDescending(x => x.priorite)
                                                              .ThenBy(x => x.detficheprodchiffrageid)
                                                              .FirstOrDefault();
                        if (derniereligne != null)
                        {
                            pr = derniereligne.priorite + 1;
                        }



                        ctx.Database.BeginTransaction();

                        // qtechiffre and qtedemande both start at the entered quantity, as a
                        // qtechiffre edit sets them in TableView_ValidateCell.
                        var data = new detficheprodchiffrage()
                        {
                            ficheprodchiffrageid=Myentity.ficheprodchiffrageid,
                            chiffrageid=chiffrageid,
                            detchiffrageid=detchiffrageid,
                            produitid=(long)Myproduitid,
                            produitcmpid=Mycomposantid,
                            qtechiffre=txtqte.Value,
                            qtedemande=txtqte.Value,
                            prixuht=txtprixht.Value,
                            coutht=tot,
                            prixuvht=Selectedcomposant.ht_vente,
                            prixuvttc=Selectedcomposant.ttc_vente,
                            priorite = pr,
                            siteid = Myentity.siteid
                        };

                        ctx.detficheprodchiffrages.Add(data);
                        ctx.SaveChanges();
                        ctx.Database.CommitTransaction();

                    }
                    catch (Exception e1)
                    {

                        ctx.Database.RollbackTransaction();
                    }

                }
                remplirgrid();
                // Resets the quantity box for the next entry; focus returns to the lookup in
                // finally, even after an early return.
                txtqte.Value = 0;

            }
            catch (Exception e1)
            {


            }
            finally
            {
                lookproduct.Focus();
            }
           
        }

        private void lookproduct_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
        }
        List<etatficheprod> _Etatficheprods;
        /// <summary>
        /// Production sheet states, read once on first access and cached. The setter replaces the
        /// cache and notifies bindings only when the reference changes.
        /// </summary>
        public List<etatficheprod> Etatficheprods
        {
            get
            {
                if (_Etatficheprods == null)
                {
                    _Etatficheprods = mycontext.etatficheprods.AsNoTracking().ToList();
                }
                return _Etatficheprods;
            }
            set
            {
                if (_Etatficheprods == value)
                    return;
                _Etatficheprods = value;
                RaisePropertyChanged("Etatficheprods");
            }
        }

       /// <summary>
       /// Shows the label of the sheet's current state, looked up by etatficheprodid in the cached
       /// state list; if the sheet or state is not found, the label keeps its previous text.
       /// </summary>
       void reloadetatprod()
        {
            try
            {
                var ficheprod = mycontext.ficheprodchiffrages.AsNoTracking().Where(x => x.chiffrageid == chiffrageid && x.detchiffrageid == detchiffrageid).FirstOrDefault();
                if (ficheprod != null)
                { 
                    var etat = Etatficheprods.Where(x => x.etatficheprodid == ficheprod.etatficheprodid).FirstOrDefault();
                    if (etat != null)
                    {
                        txtetatprod.Text = etat.libelle;
                    }
                }
            }
            catch (Exception e1)
            {


            }
        }
        /// <summary>
        /// After confirmation sets the sheet state to 1 and refreshes the label; btlancerprod does
        /// the same with state 2.
        /// </summary>
        private void btcancelprod_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ISADD)
                    return;

                if (DXMessageBox.Show("Confirmation", "Voulez vous annuler production", MessageBoxButton.YesNo) == MessageBoxResult.No)
                    return;

                // The untracked read only confirms the sheet exists; the change is made on a
                // second copy loaded through ctx.
                var ficheprod = mycontext.ficheprodchiffrages.AsNoTracking().Where(x => x.chiffrageid == chiffrageid && x.detchiffrageid == detchiffrageid).FirstOrDefault();
                if (ficheprod != null)
                {
                    using (var ctx = new departmentContext())
                    {
                        var ficheprod2 = ctx.ficheprodchiffrages.Where(x => x.chiffrageid == chiffrageid && x.detchiffrageid == detchiffrageid).FirstOrDefault();
                        if (ficheprod2 != null)
                        {
                            ficheprod2.etatficheprodid = 1;
                            ctx.ficheprodchiffrages.Attach(ficheprod2);
                            // Setting the state to Modified marks every column of the row for the
                            // UPDATE, not just etatficheprodid.
                            ctx.Entry(ficheprod2).State = EntityState.Modified;
                            ctx.SaveChanges();

                        }

                    }
                }

                reloadetatprod();
            }
            catch (Exception e1)
            {


            }


        }

        /// <summary>
        /// Confirms, then sets the sheet state to 2 through a separate context and refreshes the
        /// state label.
        /// </summary>
        private void btlancerprod_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                if (ISADD)
                    return;

                if (DXMessageBox.Show("Confirmation", "Voulez vous valider production ", MessageBoxButton.YesNo) == MessageBoxResult.No)
                    return;

                var ficheprod = mycontext.ficheprodchiffrages.AsNoTracking().Where(x => x.chiffrageid == chiffrageid && x.detchiffrageid == detchiffrageid).FirstOrDefault();
                if (ficheprod != null)
                {
                    using (var ctx = new departmentContext())
                    {
                        var ficheprod2 = ctx.ficheprodchiffrages.Where(x => x.chiffrageid == chiffrageid && x.detchiffrageid == detchiffrageid).FirstOrDefault();
                        if (ficheprod2 != null)
                        {
                            ficheprod2.etatficheprodid = 2;
                            ctx.ficheprodchiffrages.Attach(ficheprod2);
                            ctx.Entry(ficheprod2).State = EntityState.Modified;
                            ctx.SaveChanges();

                        }

                    }
                }

                reloadetatprod();
            }
            catch (Exception e1)
            {


            }
        }

 
    }
}
