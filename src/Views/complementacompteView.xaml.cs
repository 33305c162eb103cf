/*
 * Lists unpaid tickets for the current site within an optional date range and hands the one the
 * user picks to the cash register view. The constructor makes the control its own DataContext,
 * sets the start date to one month back and runs the query. The filter button runs the query again
 * with the current dates. The result goes into Lookupctickets, whose setter raises PropertyChanged
 * so the grid rebinds. Double-click, Return or the add button sends the grid's current ticket to
 * caisseViewModel.DefaultCaisse with "acompte", and the close button shows the register again.
 */
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Galvalia.Views 
{
    /// <summary>
    /// complementacompteView
    /// </summary>
    public partial class complementacompteView : System.Windows.Controls.UserControl, System.ComponentModel.INotifyPropertyChanged {
        
          #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {

            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));

            }
        }

        ///<summary>
        /// All entity framework objects are retrieved using a separate context per view.
        ///</summary>

        private departmentContext _context;

        protected Galvalia.Model.departmentContext mycontext
        {
            // The context is created on first access and reused for every later query from this
            // view, so all filter runs share one context.
            get { return _context ?? (_context = new departmentContext()); }
            set { _context = value; RaisePropertyChanged(nameof(mycontext)); }
        }
        #endregion


        private String TypeGroupe = "Tous";
        public complementacompteView()
        {
            try
            {
                // The DataContext is set before InitializeComponent so the XAML bindings resolve
                // against this control's own properties from the start.
                DataContext = this;
                // InitializeComponents
                this.InitializeComponent();
                this.datedebut = DateTime.Now.Date.AddMonths(-1);
                // datedebut is an auto-property that raises nothing by itself, so the bound date
                // field is notified here by hand. For example, on 15 March the start becomes 15
                // February at midnight.
                RaisePropertyChanged(nameof(datedebut));

                remplirprod();
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(ex.Message);
            }

        }

        private void remplirprod()
        {
            try
            {
                int siteid = mydbinit.mysite.siteid; 
                try
                {
                    // A ticket is kept when it belongs to the site and is not a return, and either
                    // it is dated before today with more than 0.01 still to pay, or it has a
                    // positive deposit and total with more than 0.01 to pay on any date. The date
                    // bounds apply only when set. datefin is compared with the full timestamp, so
                    // a datefin at midnight leaves out tickets from later that day. AsNoTracking
                    // keeps the shared context from tracking the loaded tickets. If the query
                    // throws, the previous list stays in place.
                    Lookupctickets = cticket.GetblInfo(mycontext.ctickets.AsNoTracking().Where(x => x.siteid == siteid
                    && x.retour == false   && ((x.cticketdate.Date < DateTime.Now.Date && x.netapayer > 0.01m)
                    || (x.acompte > 0 && x.totalttc > 0 && x.netapayer > 0.01m)) 
                    && (datedebut.HasValue ? x.cticketdate >= datedebut : true) 
                    && (datefin.HasValue ? x.cticketdate <= datefin : true)))
                     .OrderByDescending(x => x.cticketdate.Date).ThenByDescending(x => x.cticketnumero).ToList();
                }
                catch (Exception ly)
                {
                }
            }
            catch (Exception ex)
            {
            }
        }


        public virtual DateTime? datedebut { get; set; }

        public virtual DateTime? datefin{ get; set; }

        public bool IsGroup { get; set; }

        int Mysiteid { get; set; }

        private System.Collections.Generic.List<Galvalia.Model.cticket> _Lookupctickets;

        public System.Collections.Generic.List<Galvalia.Model.cticket> Lookupctickets
        {
            get
            {
                return _Lookupctickets;
            }
            set
            {
                // This compares references, so each new list from a query run counts as a change
                // and notifies the grid.
                if (_Lookupctickets == value)
                {
                    return;
                }
                _Lookupctickets = value;
                RaisePropertyChanged(nameof(Lookupctickets));
            }
        }

        private void gridclt_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {

        }



        private void setticket()
        {
            try
            {
                if (gridclt.CurrentItem == null)
                    return;
                // No ticket is sent when there is no current row or the row is not a cticket.
                var entity = (gridclt.CurrentItem as cticket);
                if (entity == null)
                    return;
                caisseViewModel.DefaultCaisse.myrefreshTicket(entity, "acompte");
            }
            catch (Exception ex)
            {
            }
        }

        public cticket SelectedEntity { get; set; }

        private void Viewclt_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                setticket();
            }
            catch (Exception ex)
            {
            }
        }

        private void Viewclt_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    setticket();
                }
                // The event is passed on to the control's own preview-key handling for every key,
                // after Return has been handled.
                base.OnPreviewKeyDown(e);
            }
            catch (Exception ex)
            {
            }
        }

        private void gridclt_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    setticket();
                }
                base.OnPreviewKeyDown(e);
            }
            catch (Exception ex)
            {
            }
        }

        private void gridclt_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    setticket();
                }
                base.OnPreviewKeyDown(e);
            }
            catch (Exception ex)
            {
            }
        }

        private void btadd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                setticket();
            }
            catch (Exception ex)
            {
            }
        }

        private void btclose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                caisseViewModel.DefaultCaisse.ShowCaisse();
            }
            catch (Exception ex)
            {
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

        }



        private void btnfiltre_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                remplirprod();
            }
            catch (Exception ex)
            {
            }
        }

        private void gridclt_CurrentItemChanged(object sender, DevExpress.Xpf.Grid.CurrentItemChangedEventArgs e)
        {
            try
            {
                // SelectedEntity follows the current row but raises no notification. setticket
                // reads gridclt.CurrentItem directly instead.
                SelectedEntity = gridclt.CurrentItem as cticket;
            }
            catch (Exception ex)
            {
            }
        }
    }
}
