/*
 * Lets the user pick a stock lot for one sales line and, when a detail id is given, writes that
 * lot's code onto the matching detail row. The constructor loads the product's lots that still
 * have stock into the grid. Every confirm path (button, double-click, Return or F5) goes through
 * validedescription, which saves and closes with DialogResult true. Escape or Cancel closes
 * without saving. SelectedLot is the one piece of state the confirm path reads.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Microsoft.EntityFrameworkCore;
using Galvalia.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Galvalia.ViewModels;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for EditlotventeView.xaml
    /// </summary>
    public partial class EditlotventeView : Window, INotifyPropertyChanged
    {
        private departmentContext _context;
        /// <summary>
        /// Creates a departmentContext on first read and keeps it, so every later read gets the
        /// same instance until the setter replaces it.
        /// </summary>
        protected departmentContext mycontext
        {
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
            get
            {
                return _context ?? (_context = new departmentContext());
            }
        }
        // create a new PropertyChanged event  
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Only raises the event when at least one handler is subscribed, so the null check keeps
        /// the invoke from throwing.
        /// </summary>
        void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        private stockbylot _SelectedLot;
        public stockbylot SelectedLot
        {
            get { return _SelectedLot; }
            set
            {
                // Assigning the lot that is already selected returns early, so no change
                // notification fires.
                if (_SelectedLot==value)
                {
                    return;
                }
                _SelectedLot = value;
                RaisePropertyChanged("SelectedLot");

            }
        }
        public int Mypromoid { get;set; }
        private ViewModels.Detailvente Entity { get; set; }
        private int Mytypeid { get; set; }
        private long Mydocumentid { get; set; }
        private long Mydetid { get; set; }
        public List<stockbylot> Listestks { get; set; }

        /// <summary>
        /// A null entity is replaced by an empty Detailvente so later reads of produitid and
        /// libelle do not throw. The three ids default to 0, which means there is no existing
        /// detail row to update.
        /// </summary>
        public EditlotventeView(ViewModels.Detailvente _Entity,int _Mytypeid = 0, long _docid = 0,long _detid=0)
        {
            try
            {
                InitializeComponent();
                Entity = (_Entity is not null) ? _Entity : new ViewModels.Detailvente();
                Mytypeid = _Mytypeid;
                Mydocumentid = _docid;
                Mydetid = _detid;
                // The title shows the line's label only when the window edits an existing detail
                // row.
                if (Mydetid>0)
                {
                    Title = "Saisie Lot   "+ Entity .libelle;
                }

                // Keeps lots of the line's product with stock above zero, sorted by dlc ascending,
                // so the earliest one is listed first. For example, lots holding 0, 5 and 3 units
                // show only the 5 and 3 lots. The read goes through mydbinit.mycontext without
                // change tracking, not through this window's mycontext.
                Listestks = Galvalia.Model.stockbylot.GetstockInfo(mydbinit.mycontext.stockbylots.AsNoTracking()).Where(x => x.produitid == Entity.produitid && x.qtestock > 0).OrderBy(x => x.dlc).ToList();

                gridclt.ItemsSource = Listestks;
            }
            catch (Exception)
            {

                
            }
           
        }
        private long? Ancienprodid { get; set; }
        private produit Ancienproduit { get; set; }
        private void btadd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                validedescription();
            }
            catch (Exception)
            {
             
            }
           
        }

        /// <summary>
        /// With no lot selected it returns and the window stays open. With Mydetid above 0 it
        /// updates the detail row in its own short-lived context. It then sets DialogResult true
        /// and closes, even when nothing was written.
        /// </summary>
        private void validedescription()
        {
            try
            {
                if (SelectedLot is null)
                {
                    return;
                }

                if (Mydetid>0)
                {
                    // Each document type maps to a different entity class. dynamic lets a single
                    // lot assignment work on whichever class the switch returns.
                    dynamic detail;
                    using (departmentContext db = new departmentContext())
                    {
                        switch (Mytypeid)
                        {
                            case 2:
                                detail = db.detcbls.Where(x => x.cblid == Mydocumentid && x.detcblid == Mydetid).FirstOrDefault();
                                break;
                            case 3:
                                detail = db.detcfactures.Where(x => x.cfactureid == Mydocumentid && x.detcfactureid == Mydetid).FirstOrDefault();
                                break;
                            case 4:
                                detail = db.detctickets.Where(x => x.cticketid == Mydocumentid && x.detcticketid == Mydetid).FirstOrDefault();
                                break;
                            case 5:
                                detail = db.detcbrs.Where(x => x.cbrid == Mydocumentid && x.detcbrid == Mydetid).FirstOrDefault();
                                break;
                            case 6:
                                detail = db.detcavoirs.Where(x => x.cavoirid == Mydocumentid && x.detcavoirid == Mydetid).FirstOrDefault();
                                break;
                            case 17:
                                detail = db.detfbrs.Where(x => x.fbrid == Mydocumentid && x.detfbrid == Mydetid).FirstOrDefault();
                                break;
                            case 18:
                                detail = db.detfavoirs.Where(x => x.favoirid == Mydocumentid && x.detfavoirid == Mydetid).FirstOrDefault();
                                break;
                            // An unlisted type id leaves detail null, so nothing is saved, but the
                            // dialog still closes as accepted.
                            default:
                                detail = null;
                                break;
                        }

                        // A detail id that matches no row under the given document also skips the
                        // save.
                        if (detail != null)
                        {
                            detail.lot = SelectedLot.lot;
                            // Marking the whole entity Modified makes EF Core write every column
                            // of the row, not only lot.
                            db.Entry(detail).State = EntityState.Modified;
                            db.SaveChanges();
                        }
                    }
                }
               
                DialogResult = true;
                Close();
                
             
            }
            catch (Exception ex)
            { DXMessageBox.Show(ex.Message); }

        }

        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Return moves keyboard focus to the next element instead of confirming. F5 confirms and
        /// Escape cancels with DialogResult false. Each handled key is marked Handled so it goes no
        /// further.
        /// </summary>
        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {

          

            if (e.Key == Key.Return)
            {
                var tRequest = new TraversalRequest(FocusNavigationDirection.Next);
                if (Keyboard.FocusedElement is UIElement focusedElmt)
                {
                    focusedElmt.MoveFocus(tRequest);
                }
                e.Handled = true;
            }
            else if (e.Key == Key.F5)
            {
                e.Handled = true;

                validedescription();
            }
            else if (e.Key == Key.Escape)
                {
                e.Handled = true;
                DialogResult = false;
                Close();

            }
            }
            catch (Exception)
            {

                
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

         

        }

        /// <summary>
        /// Double-clicking a grid row confirms the currently selected lot.
        /// </summary>
        private void Viewclt_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

            try { validedescription(); } catch (Exception) { }
        }

        /// <summary>
        /// Here Return confirms directly. Escape closes without setting DialogResult, unlike the
        /// Cancel button.
        /// </summary>
        private void Viewclt_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    validedescription();

                }
                else if (e.Key == Key.Escape)
                {
                    Close();
                }
                // Passes the key event on to the base window's preview handling after the key has
                // been processed here.
                base.OnPreviewKeyDown(e);
            }
            catch (Exception)
            {

                
            }
        }

        private void gridclt_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Uses the same key mapping as view_PreviewKeyDown, for keys that reach the grid's
        /// KeyDown.
        /// </summary>
        private void gridclt_KeyDown(object sender, KeyEventArgs e)
        {

            try
            {
                if (e.Key == Key.Return)
                {
                    var tRequest = new TraversalRequest(FocusNavigationDirection.Next);
                    if (Keyboard.FocusedElement is UIElement focusedElmt)
                    {
                        focusedElmt.MoveFocus(tRequest);
                    }
                    e.Handled = true;
                }
                else if (e.Key == Key.F5)
                {
                    e.Handled = true;

                    validedescription();
                }
                else if (e.Key == Key.Escape)
                {
                    e.Handled = true;
                    DialogResult = false;
                    Close();

                }
            }
            catch (Exception)
            {


            }
        }

        /// <summary>
        /// Runs before the grid handles the key, so Return confirms the selected lot instead of the
        /// grid moving to the next row. Escape closes without setting DialogResult.
        /// </summary>
        private void gridclt_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    validedescription();

                }
                else if (e.Key == Key.Escape)
                {
                    Close();
                }
                base.OnPreviewKeyDown(e);
            }
            catch (Exception)
            {


            }
        }
    }
}
