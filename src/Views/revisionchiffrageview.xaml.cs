/*
 * Lets the user pick one version of a chiffrage from all versions that belong to the same root
 * record. The constructor sizes the window to half the primary screen and calls remplirgriddet,
 * which loads the versions into LookUpchiffrages through a lazily created context. A double-click,
 * the add button or Enter on the grid runs setrevision, which hands Selectedchiffrage to the
 * parent chiffrageViewModel and closes the window. btdelete_Click removes the current row and
 * reloads the list. The handlers ignore any exception they catch, so a failure leaves the window
 * as it was.
 */
using Galvalia.Localization;
using Galvalia.ViewModels;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour revisionchiffrageView.xaml
    /// </summary>
    public partial class revisionchiffrageView : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Created on first use and then reused for the window's lifetime, so every reload in
        /// remplirgriddet queries through this same context.
        /// </summary>
        protected departmentContext mycontext
        {
            get
            {
                if (_context == null)
                    _context = new departmentContext();
                return _context;
            }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }
        private departmentContext _context;
        /// <summary>
        /// Receives the chosen version. It may be null, in which case setrevision only closes the
        /// window.
        /// </summary>
        private chiffrageViewModel Windowparent ;
        private chiffrage Mychiffrage;

        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public revisionchiffrageView(chiffrageViewModel wdd, chiffrage _mychiffrage)
        {
            try
            {               
               
                InitializeComponent();
                DataContext = this;
                Windowparent = wdd;
                Mychiffrage = _mychiffrage;
                Height = SystemParameters.PrimaryScreenHeight * .5;
                Width = SystemParameters.PrimaryScreenWidth * .5;
                remplirgriddet();
            }
            catch (Exception) { }
        }
        public chiffrage Selectedchiffrage { get; set; }
        private ObservableCollection<chiffrage> _LookUpchiffrages;
        /// <summary>
        /// Setting a new collection raises PropertyChanged so the bound grid refreshes; assigning
        /// the same instance is ignored.
        /// </summary>
        public ObservableCollection<chiffrage> LookUpchiffrages
        {
            get
            {
                return _LookUpchiffrages;
            }
            set
            {
                if (_LookUpchiffrages == value) return;
                _LookUpchiffrages = value;
                RaisePropertyChanged("LookUpchiffrages");
            }
        }

        public void remplirgriddet()
        {
            try
            {
                // A positive affaireid means Mychiffrage points at a root, so the root id is
                // affaireid; otherwise Mychiffrage is itself the root. Either way, the list holds
                // the root plus every row whose affaireid equals the root id, ordered by
                // versionnumero. Example: root 7 with affaireid 0, and revisions 12 and 15 with
                // affaireid 7, give rows 7, 12 and 15 whether the window opens on 7 or on 12.
                if (Mychiffrage.affaireid > 0)
                {

                    LookUpchiffrages = new
                       ObservableCollection<chiffrage>(chiffrage.GetInfo(mycontext.chiffrages.Where(x => x.affaireid == Mychiffrage.affaireid || x.chiffrageid == Mychiffrage.affaireid).OrderBy(x => x.versionnumero))); 
                }
                else
                {
                    LookUpchiffrages = new
                        ObservableCollection<chiffrage>(chiffrage.GetInfo(mycontext.chiffrages.Where(x => x.affaireid == Mychiffrage.chiffrageid || x.chiffrageid == Mychiffrage.chiffrageid).OrderBy(x => x.versionnumero)));
                }
                              
            }
            catch (Exception) { }
        }

        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Enter moves to the next cell and is marked handled. If the sender is not a
                // TableView, the call throws and the exception is ignored.
                if (e.Key == Key.Enter)
                {
                    (sender as TableView).MoveNextCell();
                    e.Handled = true;
                }
                // After any cell move, the event is forwarded to the window's own
                // OnPreviewKeyDown.
                base.OnPreviewKeyDown(e);
            }
            catch (Exception) { }
        }

        private void btfiltrer_Click(object sender, RoutedEventArgs e)
        {

        }

        private void Viewclt_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                setrevision();
            }
            catch (Exception) { }
        }

        private void btaddrowClick(object sender, RoutedEventArgs e)
        {
            try
            {
                setrevision();
            }
            catch (Exception) { }
        }

        private void gridclt_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                base.OnPreviewKeyDown(e);
            }
            catch (Exception) { }
        }
        private void setrevision()
        {
            try
            {             
                // With no selected row nothing happens and the window stays open;
                // Selectedchiffrage is only read in this class.
                if (Selectedchiffrage != null)
                {
                    if (Windowparent != null)
                    {
                        Windowparent.setrevision(Selectedchiffrage);
                    }
                    // The window closes even when no parent is set.
                    this.Close();                    
                }
            }
            catch (Exception) { }
        }

        private void Viewclt_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    setrevision();
                }
                base.OnPreviewKeyDown(e);
            }
            catch (Exception) { }
        }

        private void gridclt_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Enter on the grid confirms the current selection. The key is not marked handled,
                // so the event continues on its route.
                if (e.Key == Key.Enter)
                {
                    setrevision();
                }
                base.OnPreviewKeyDown(e);
            }
            catch (Exception) { }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                gridclt.Focus();
            }
            catch (Exception) { }

        }

        private void gridclt_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The focus call is queued on the dispatcher instead of running inside Loaded, so
                // it executes once the current event processing is done.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    (sender as GridControl).View.SearchControl.Focus();
                }));
            }
            catch (Exception) { }
        }

        private void btdelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The question is asked before checking that a row is current, so answering Yes
                // with no current row does nothing.
                if (DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.No)
                    return;
                if (gridclt.CurrentItem == null)
                    return;
                chiffrage mychiffrage = (gridclt.CurrentItem as chiffrage);
                using (departmentContext contextt = new departmentContext())
                {
                    try
                    {
                        contextt.Database.BeginTransaction();
                        // EF Core turns the {0} placeholder into a parameter. Only the row with
                        // this chiffrageid is deleted, inside an explicit transaction on a
                        // separate context. If the delete fails, the transaction is rolled back
                        // and the failure is not reported.
                        contextt.Database.ExecuteSqlRaw("delete from chiffrages where chiffrageid={0}", mychiffrage.chiffrageid);
                        contextt.Database.CommitTransaction();
                    }
                    catch (Exception)
                    {
                        contextt.Database.RollbackTransaction();
                    }

                }
                // The list is reloaded whether or not the delete succeeded.
                remplirgriddet();
            }
            catch (Exception) { }
        }
    }
}
