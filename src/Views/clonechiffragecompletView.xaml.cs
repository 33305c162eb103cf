/*
 * Lets the user pick another chiffrage, either of the same client or of other clients, optionally
 * within a date range, preview its product lines, and pass those lines to the chiffrageViewModel
 * for cloning. remplirproduit fills Listechiffrages for gridchiffrage. Moving its current row
 * stores Selectedchiffrage and calls remplirgriddet, which fills Listedets with that chiffrage's
 * lines. All queries go through one lazily created departmentContext. Copying reloads the lines of
 * the current row, calls clonerchiffrage when there is at least one, and closes the window.
 */
using DocumentFormat.OpenXml.Drawing.Diagrams;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using Galvalia.ViewModels;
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
    /// Logique d'interaction pour clonechiffragecompletView.xaml
    /// </summary>
    public partial class clonechiffragecompletView : Window, INotifyPropertyChanged
    {
        private departmentContext _context;
        protected departmentContext mycontext
        {
            // Creates the context on first read and reuses it for every later query of this
            // window.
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
        /// Receives the lines to clone; it is used only from btcopy_Click.
        /// </summary>
        private chiffrageViewModel Mymodel;
        public clonechiffragecompletView(chiffrage chiff, chiffrageViewModel wcompo)
        {
            try
            {
                // A null chiff makes the title line throw; the empty catch hides it and no
                // chiffrage is listed.
                this.Mychiffrage = chiff;
                this.Mymodel = wcompo;
                InitializeComponent();
                // Bindings resolve against this window, so assigning a new collection to
                // Listechiffrages or Listedets refreshes the grids through PropertyChanged.
                this.DataContext = this;
                this.Title = "Clonage Chiffrage N° " + this.Mychiffrage.chiffragenumero.ToString();
                remplirproduit();
               
            }
            catch (Exception ex)
            {
            }
        }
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
        /// Candidate chiffrages shown in gridchiffrage; each search replaces the whole collection.
        /// </summary>
        ObservableCollection<chiffrage> _Listechiffrages;
        public ObservableCollection<chiffrage> Listechiffrages
        {
            get
            {
                return _Listechiffrages;
            }
            set
            {
                if (_Listechiffrages == value)
                {
                    return;
                }
                _Listechiffrages = value;
                RaisePropertyChanged("Listechiffrages");
            }
        }
        private List< long> distprodid { get; set; }       
        private List<composantchiffrage> Listecomposants { get; set; }
        private chiffrage Mychiffrage { get; set; }
        /// <summary>
        /// Row chosen in gridchiffrage; null means none, and remplirgriddet then shows an empty
        /// list.
        /// </summary>
        private chiffrage Selectedchiffrage { get; set; }
        
        public void remplirproduit()
        {
            try
            {
                // The combo choice and both dates are read into locals before the query, so the
                // filter uses the values present when the search started.
                var choix = combochiffrage.SelectedIndex == 0;
                var datedebut = txtdatedebut.EditValue;
                var datefin = txtdatefin.EditValue;
                if (choix== true)
                {
                    // Index 0: chiffrages of the same client except the current one. Each date
                    // bound applies only when its editor has a value and is inclusive; with both
                    // empty, every other chiffrage of that client is listed.
                    Listechiffrages = new ObservableCollection<chiffrage>(chiffrage.GetInfo(mycontext.chiffrages.AsNoTracking())
                                                .Where(x => x.chiffrageid != Mychiffrage.chiffrageid && x.clientid == Mychiffrage.clientid
                                                             && (datedebut != null ? x.chiffragedate >= (DateTime)datedebut : true)
                                                             && (datefin != null ? x.chiffragedate <= (DateTime)datefin: true)));
                }
                else
                {
                    // Any other index: chiffrages of every other client, with the same optional
                    // bounds; the current chiffrage drops out because its client is the excluded
                    // one.
                    Listechiffrages = new ObservableCollection<chiffrage>(chiffrage.GetInfo(mycontext.chiffrages.AsNoTracking())
                                                .Where(x => x.clientid != Mychiffrage.clientid 
                                                                && (datedebut != null ? x.chiffragedate >= (DateTime)datedebut : true)
                                                             && (datefin != null ? x.chiffragedate <= (DateTime)datefin : true)));
                }
               
            }
            catch (Exception ex)
            {
            }
        }
        public void remplirgriddet()
        {
            try
            {
                if (this.Selectedchiffrage != null)
                {
                    // GetProduitInfo receives the untracked set and the chiffrageid filter is
                    // applied to what it returns.
                    Listedets = new ObservableCollection<detchiffrage>(detchiffrage.GetProduitInfo(mycontext.detchiffrages.AsNoTracking()).Where(x => x.chiffrageid == this.Selectedchiffrage.chiffrageid));
                }
                else
                {
                    Listedets = new ObservableCollection<detchiffrage>();
                }

            }
            catch (Exception ex)
            {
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
        /// makes the cast throw, which is swallowed.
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
                // The Window's own OnPreviewKeyDown is then called with the same arguments in
                // every case.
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
        private void griddetfam_CurrentItemChanged(object sender, DevExpress.Xpf.Grid.CurrentItemChangedEventArgs e)
        {
            try
            {
                // Uses gridchiffrage's current item rather than the event arguments and clears the
                // selection when there is none, so the lines grid follows the current row.
                if (gridchiffrage.CurrentItem != null)
                {
                    var newval = this.gridchiffrage.CurrentItem as chiffrage;
                    Selectedchiffrage = newval;

                }
                else
                {
                    Selectedchiffrage = null;
                }
                remplirgriddet();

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
        /// Reruns the search with the current dates and choice.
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
        /// Selection and lines are refreshed for the row current at click time before cloning.
        /// </summary>
        private void btcopy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (gridchiffrage.CurrentItem != null)
                {
                    var newval = this.gridchiffrage.CurrentItem as chiffrage;
                    Selectedchiffrage = newval;
                    remplirgriddet();
                    // A chiffrage without lines is not cloned, yet the window still closes.
                    if (Listedets!=null && Listedets.Any())
                    {
                        Mymodel.clonerchiffrage(Listedets);
                    }
                    this.Close();
                }

            }
            catch (Exception ex)
            {
                // Unlike the other handlers, a failure here is shown to the user and the window
                // stays open.
                System.Windows.MessageBox.Show("Erreur lors du clonage : " + ex.Message, this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Enter in this box reruns the search with the current dates and choice.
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
                
                // Refills the list for the newly chosen side, same client or other clients.
                this.remplirproduit();

            }
            catch (Exception ex)
            {
            }
        }
    }

}
