/*
 * Lets the user pick one revision of a cdevis from all revisions that share its root record,
 * following the same flow as revisionchiffrageView. remplirgriddet fills LookUpcdeviss through a
 * context created on first use. A double-click, the add button or Enter calls setrevision, which
 * passes Selecteddevis to the parent cdevisViewModel and closes the window. This window has no
 * delete action, and the handlers ignore any exception they catch.
 */
using Galvalia.ViewModels;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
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
    /// Logique d'interaction pour revisionshowView.xaml
    /// </summary>
    public partial class revisionshowView : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Created lazily and kept for the window's lifetime; setting it replaces the context and
        /// raises PropertyChanged.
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
        /// Target of setrevision; when it is null, choosing a row only closes the window.
        /// </summary>
        private cdevisViewModel Windowparent;
        private cdevis Mydevis;

        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public revisionshowView(cdevisViewModel wdd, cdevis _mydevis)
        {
            try
            {

                InitializeComponent();
                DataContext = this;
                Windowparent = wdd;
                Mydevis = _mydevis;
                // The window takes half the primary screen's height and width before the list is
                // loaded.
                Height = SystemParameters.PrimaryScreenHeight * .5;
                Width = SystemParameters.PrimaryScreenWidth * .5;
                remplirgriddet();
            }
            catch (Exception) { }
        }
        public cdevis Selecteddevis { get; set; }
        private ObservableCollection<cdevis> _LookUpcdeviss;
        /// <summary>
        /// Only a different collection instance replaces the list and notifies the bound grid.
        /// </summary>
        public ObservableCollection<cdevis> LookUpcdeviss
        {
            get
            {
                return _LookUpcdeviss;
            }
            set
            {
                if (_LookUpcdeviss == value) return;
                _LookUpcdeviss = value;
                RaisePropertyChanged("LookUpcdeviss");
            }
        }

        public void remplirgriddet()
        {
            try
            {
                // The root id is affaireid when it is positive, otherwise the cdevis's own
                // cdevisid. Rows that match the root by cdevisid or point to it by affaireid are
                // listed in revisionnumero order through GetdevisInfo. Example: opening on
                // revision 21 with affaireid 20 lists 20 and every cdevis whose affaireid is 20.
                if (Mydevis.affaireid > 0)
                {
                    LookUpcdeviss = new
                       ObservableCollection<cdevis>(cdevis.GetdevisInfo(mycontext.cdeviss.Where(x => x.affaireid == Mydevis.affaireid || x.cdevisid == Mydevis.affaireid).OrderBy(x => x.revisionnumero)));
                }
                else
                {
                    LookUpcdeviss = new
                        ObservableCollection<cdevis>(cdevis.GetdevisInfo(mycontext.cdeviss.Where(x => x.affaireid == Mydevis.cdevisid || x.cdevisid == Mydevis.cdevisid).OrderBy(x => x.revisionnumero)));
                }

            }
            catch (Exception) { }
        }

        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Enter advances to the next cell and is consumed here. If the sender is not a
                // TableView, the call fails and the error is ignored.
                if (e.Key == Key.Enter)
                {
                    (sender as TableView).MoveNextCell();
                    e.Handled = true;
                }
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
                // Only forwards the event to the window's OnPreviewKeyDown; no key is handled
                // here.
                base.OnPreviewKeyDown(e);
            }
            catch (Exception) { }
        }
        private void setrevision()
        {
            try
            {
                // Nothing happens while no row is selected, so the window stays open.
                if (Selecteddevis != null)
                {
                    if (Windowparent != null)
                    {
                        Windowparent.setrevision(Selecteddevis);
                    }
                    this.Close();
                }
            }
            catch (Exception) { }
        }

        private void Viewclt_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Enter chooses the selected revision before the event is forwarded.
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
                // Gives the grid focus when the window loads; gridclt_Loaded separately queues
                // focus to the grid's search box.
                gridclt.Focus();
            }
            catch (Exception) { }

        }

        private void gridclt_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Queued through the dispatcher so the search control is focused after the Loaded
                // event has been processed.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    (sender as GridControl).View.SearchControl.Focus();
                }));
            }
            catch (Exception) { }
        }

    }
}
