/*
 * Lists the tickets put on hold in the current cash journal and hands a chosen one back to the
 * cash register. The constructor runs a single non-tracking query filtered by journal and the
 * on-hold flag, enriches the rows through cticket.GetblInfo with the status table, and puts the
 * result straight into the grid. Changing the current row, double-clicking or pressing the open
 * button all pass the ticket to caisseViewModel.DefaultCaisse.myrefreshTicket with the "enattante"
 * tag. Another button returns to the register view. The class raises its own property-change
 * events for the list.
 */
using Galvalia.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using System.Windows;
using Galvalia.ViewModels;
using DevExpress.Xpf.Grid;

namespace Galvalia.Views
{
    public partial class ListTicketenattenteView : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        private departmentContext _context;
        protected departmentContext mycontext
        {
            get
            {
                // Created on first use by the constructor's query and kept for the control's
                // lifetime.
                return _context ?? (_context = new departmentContext());
            }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }

        private List<cticket> _LookupCtickets;

        public ListTicketenattenteView()
        {
            try
            {
                this.InitializeComponent();
                // AsNoTracking means the loaded tickets are not tracked by mycontext, so edits to
                // them are not saved through it. All status rows are loaded into memory for the
                // lookup, and the list is a snapshot taken once at construction.
                LookupCtickets = cticket.GetblInfo(mycontext.ctickets.AsNoTracking().Where(x => x.journalcaisseid == mydbinit.CurrentJournalCaisse.journalcaisseid && x.enattente), mycontext.statutdocuments.ToList()).ToList();
                // The grid gets the list directly, so a later assignment to LookupCtickets does
                // not reach gridControl.ItemsSource from this code.
                gridControl.ItemsSource = LookupCtickets;
            }
            catch (Exception ex)
            {


            }

        }

        public List<cticket> LookupCtickets
        {
            get { return _LookupCtickets; }
            set
            {
                _LookupCtickets = value;
                RaisePropertyChanged("LookupCtickets");
            }
        }

        #region Property Changed Event
        private void RaisePropertyChanged(string propertyName)
        {
            // With no subscribers the event is skipped; otherwise every handler gets the property
            // name.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));

            }
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        #endregion

        private void buttonUP_Click(object sender, RoutedEventArgs e)
        {

        }

        private void buttondown_Click(object sender, RoutedEventArgs e)
        {

        }

        private void showkeybord_Click(object sender, RoutedEventArgs e)
        {

        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            try
            {
                KeyboardManager.LaunchOnScreenKeyboard();
            }
            catch (Exception ex)
            {


            }
        }

        /// <summary>
        /// Fires as soon as the current row changes, so moving through the grid loads each ticket
        /// in turn into the register.
        /// </summary>
        private void gridControl_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            try
            {
                // A null current item or a non-ticket row does nothing.
                if (gridControl.CurrentItem is cticket x)
                    caisseViewModel.DefaultCaisse.myrefreshTicket(x,"enattante");
            }
            catch (Exception ex)
            {


            }
        }

        private void gridControl_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // Repeats the same hand-off as a row change, for the row under the double-click.
                if (gridControl.CurrentItem is cticket x)
                    caisseViewModel.DefaultCaisse.myrefreshTicket(x,"enattante");
            }
            catch (Exception ex)
            {


            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (gridControl.CurrentItem is cticket x)
                   caisseViewModel.DefaultCaisse.myrefreshTicket(x,"enattante");
            }
            catch (Exception ex)
            {


            }

        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                // Switches back to the register screen without loading a ticket.
                caisseViewModel.DefaultCaisse.ShowCaisse();
            }
            catch (Exception ex)
            {


            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // As in the plain ticket list, only language id 1 swaps headers and flips the
                // grid; the title uses the on-hold text.
                if (mydbinit.langueid == 1)
                {
                    colacompte.Header = Viewarabe.acompte;
                    colnumero.Header = Viewarabe.numero;
                    colnom.Header = Viewarabe.Client;
                    colacompte.Header = Viewarabe.acompte;
                    colstatus.Header = Viewarabe.status;
                    coltotalttc.Header = Viewarabe.totalnet;
                    colnetapayer.Header = Viewarabe.restenonpaye;
                    gridControl.FlowDirection = System.Windows.FlowDirection.RightToLeft;
                    txttitle.Label = Viewarabe.ticketenattente;
                }

            }
            catch (Exception ex)
            {


            }
        }
    }
}
