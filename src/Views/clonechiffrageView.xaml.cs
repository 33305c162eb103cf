/*
 * Lets the user pick a product line (detchiffrage), either from the current chiffrage or from any
 * chiffrage found by numero, révision and reference, preview its components, and hand both to the
 * chiffragecomposantView that opened the window. remplirproduit fills Listedets for griddetprod
 * according to the combo choice. Moving the current row of griddetprod calls remplirgriddet, which
 * fills Listedet2s with that line's composantchiffrage rows. All queries share one
 * departmentContext created on first use. Copying reloads the components of the current row,
 * passes them to Copyproduit and closes the window.
 */
using DocumentFormat.OpenXml.Drawing.Diagrams;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Syncfusion.Windows.Controls.Grid;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Syncfusion.Windows.Controls.PivotGrid;
using System.Collections.ObjectModel;
using DevExpress.Xpf.Grid.TreeList;
using Colors = System.Windows.Media.Colors;
using DevExpress.Mvvm.POCO;
using System.Data.Common;
using DevExpress.Xpf.Grid.Native;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour clonechiffrageView.xaml
    /// </summary>
    public partial class clonechiffrageView : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for mycontext; it stays null until the getter first runs.
        /// </summary>
        private departmentContext _context;
        protected departmentContext mycontext
        {
            // Creates the context lazily, so every query made by this window shares the same
            // instance; setting the property replaces it and raises a change notification.
            get { return _context ?? (_context = new departmentContext()); }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Receives the chosen line and its components in btcopy_Click.
        /// </summary>
        private chiffragecomposantView Mywindowcomposant;
        public clonechiffrageView(chiffrage chiff, chiffragecomposantView wcompo)
        {
            try
            {
                // A null chiff makes the title line throw; the empty catch hides it and the grids
                // stay unfilled.
                this.Mychiffrage = chiff;
                this.Mywindowcomposant = wcompo;
                InitializeComponent();
                // The window is its own binding source, so the grids follow Listedets and
                // Listedet2s, whose setters raise PropertyChanged whenever a different collection
                // is assigned.
                this.DataContext = this;
                this.Title = "COPIER PF                 Chiffrage N° " + this.Mychiffrage.chiffragenumero.ToString();
                remplirproduit();

            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Product lines shown in griddetprod; each search assigns a fresh collection instead of
        /// editing this one.
        /// </summary>
        ObservableCollection<detchiffrage> _Listedets;
        public ObservableCollection<detchiffrage> Listedets
        {
            get
            {
                return _Listedets;
            }
            set
            {
                if (_Listedets == value)
                {
                    return;
                }
                _Listedets = value;
                RaisePropertyChanged("Listedets");
            }
        }
        /// <summary>
        /// Components of the current product line; this is the list handed to Copyproduit.
        /// </summary>
        ObservableCollection<composantchiffrage> _Listedet2s;
        public ObservableCollection<composantchiffrage> Listedet2s
        {
            get
            {
                return _Listedet2s;
            }
            set
            {
                if (_Listedet2s == value)
                {
                    return;
                }
                _Listedet2s = value;
                RaisePropertyChanged("Listedet2s");
            }
        }
        private List<long> distprodid { get; set; }
        private List<composantchiffrage> Listecomposants { get; set; }
        private chiffrage Mychiffrage { get; set; }
        public void remplirproduit()
        {
            try
            {
                // Index 0 means the current chiffrage: all of its lines are loaded and the search
                // fields are ignored.
                if (this.combochiffrage.SelectedIndex == 0)
                {
                    Listedets = new ObservableCollection<detchiffrage>(detchiffrage.GetProduitInfo(mycontext.detchiffrages.AsNoTracking()).Where(x => x.chiffrageid == this.Mychiffrage.chiffrageid));
                }
                else
                {
                    long chiffragenumero = 0;
                    int revisionnumero = 0;
                    string reference = "";

                    // c and d record whether the numero and révision text parsed; a text that
                    // fails to parse leaves its value at 0 and its flag false.
                    bool c = false;
                    bool d = false;
                 
                    if (!string.IsNullOrEmpty(this.txtnumero.Text))
                    {
                        c = long.TryParse(this.txtnumero.Text, out chiffragenumero);
                    }
                    if (!string.IsNullOrEmpty(this.txtrevision.Text))
                    {                        
                        // Only a révision that parses (d true) filters; a révision left empty
                        // or that is not a number does not restrict the search.
                        d = int.TryParse(this.txtrevision.Text, out revisionnumero);
                    }
                    if(!string.IsNullOrEmpty(this.txtreference.Text))
                    {
                         reference = this.txtreference.Text;
                    }
                    // A search runs only when at least one criterion was given; with all three
                    // empty the grid is cleared rather than listing every line.
                    if(d | c | (!string.IsNullOrEmpty(reference)))
                    {
                        // Each criterion is either an equality test or true, so only the supplied
                        // ones narrow the result. The numero test checks chiffragenumero > 0
                        // rather than c: numero "0" sets c true yet adds no numero test, while
                        // révision "0" sets d and does require versionnumero 0. The reference must
                        // match exactly.
                        Listedets = new ObservableCollection<detchiffrage>(detchiffrage.GetProduitInfo(mycontext.detchiffrages.AsNoTracking())
                                                .Where(x => true 
                                                    && (chiffragenumero > 0 ? x.chiffrage.chiffragenumero == chiffragenumero : true)
                                                     && (d ? x.chiffrage.versionnumero == revisionnumero : true)
                                                     && (!string.IsNullOrEmpty(reference) ? x.produit.reference == reference : true)));
                    
                    }
                    else
                    {
                        Listedets = new ObservableCollection<detchiffrage>();
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
        public void remplirgriddet(long detid)
        {
            try
            {
                // A zero or negative id stands for no line and yields an empty list without a
                // query.
                if(detid <= 0)
                {
                    Listedet2s = new ObservableCollection<composantchiffrage>();

                }
                else
                {
                    Listedet2s = new ObservableCollection<composantchiffrage>(composantchiffrage.GetInfo(mycontext.composantchiffrages.Where(x => x.detchiffrageid == detid)));
                }
               
            }
            catch (Exception ex)
            {
                // The grid is emptied before the exception is rethrown, so a failed load leaves no
                // components of another line visible; the callers' catch blocks then swallow it.
                Listedet2s = new ObservableCollection<composantchiffrage>();
                throw;
            }
        }
        private void TableView_ValidateRow(object sender, DevExpress.Xpf.Grid.GridRowValidationEventArgs e)
        {
        }

        private void TableView_InitNewRow(object sender, DevExpress.Xpf.Grid.InitNewRowEventArgs e)
        {

        }
        private void TableView_InvalidRowException(object sender, DevExpress.Xpf.Grid.InvalidRowExceptionEventArgs e)
        {
        }
        /// <summary>
        /// Enter moves to the next cell and is marked handled; a sender that is not a TableView
        /// makes the cast throw, which the empty catch swallows.
        /// </summary>
        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    ((DevExpress.Xpf.Grid.TableView)sender).MoveNextCell();
                    e.Handled = true;
                }
                // The Window's own OnPreviewKeyDown is then called with the same arguments,
                // whether or not Enter was handled.
                base.OnPreviewKeyDown(e);
            }
            catch (Exception ex)
            {
            }
        }
        private void gridprix_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)

        {
        }

        private void lookUpEditDatabase_Loaded(object sender, RoutedEventArgs e)
        {
        }
        private void lookUpEditDatabase_PopupOpening(object sender, DevExpress.Xpf.Editors.OpenPopupEventArgs e)
        {

        }
        /// <summary>
        /// Reads griddetprod's current item rather than the event arguments; an item that is not a
        /// detchiffrage gives null, the dereference throws, and Listedet2s stays as it was.
        /// </summary>
        private void griddetfam_CurrentItemChanged(object sender, DevExpress.Xpf.Grid.CurrentItemChangedEventArgs e)
        {
            try
            {
                if (griddetprod.CurrentItem != null)
                {
                    var newval = this.griddetprod.CurrentItem as detchiffrage;
                    remplirgriddet(newval.detchiffrageid);

                }

            }
            catch (Exception ex)
            {
            }
        }
        private void btadd_Click(object sender, RoutedEventArgs e)
        {

        }
        private void btdelete_Click(object sender, RoutedEventArgs e)
        {

        }
        private void Viewfam_ValidateCell(object sender, DevExpress.Xpf.Grid.GridCellValidationEventArgs e)
        {

        }

        /// <summary>
        /// Reruns the search with the current field values.
        /// </summary>
        private void btaddrowClick(object sender, RoutedEventArgs e)
        {
            try
            {

                this.remplirproduit();
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Components are reloaded for the row current at click time instead of reusing Listedet2s,
        /// so the copy matches the selected line. If that reload throws, Copyproduit is not called
        /// and the window stays open.
        /// </summary>
        private void btcopy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (griddetprod.CurrentItem != null)
                {
                    var newval = this.griddetprod.CurrentItem as detchiffrage;
                    remplirgriddet(newval.detchiffrageid);
                    Mywindowcomposant.Copyproduit(newval, Listedet2s);
                    this.Close();
                }

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Enter in the numero box runs the same search as the button.
        /// </summary>
        private void txtnumero_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    this.remplirproduit();

                }
            }
            catch (Exception ex)
            {
            }
        }
        private void combochiffrage_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                // Hidden rather than Collapsed, so the search panel keeps its space when index 0
                // is chosen; the list is then refilled for the new choice.
                this.grsearch.Visibility = this.combochiffrage.SelectedIndex == 0 ? Visibility.Hidden : Visibility.Visible;
                this.remplirproduit();

            }
            catch (Exception ex)
            {
            }
        }
    }

}
