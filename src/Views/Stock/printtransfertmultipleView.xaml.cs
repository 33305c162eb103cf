/*
 * Shows the transfer vouchers (vcollbontransfertsview rows) between a sending and a receiving site
 * in a grid, and prints the selected ones. Rows come from one of two places. The constructor
 * either filters a collection handed in by the caller down to the two site ids, or queries the
 * database through remplirdata for the current month. Either way, detjournalproduits is replaced,
 * the header text boxes are filled and every grid row is selected. The window is its own
 * DataContext, so the XAML binds directly to these properties, and one lazily created
 * departmentContext serves the site lookups, the refresh query and the print query.
 */
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using Syncfusion.Windows.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace Galvalia.Views.Stock
{
    /// <summary>
    /// Logique d'interaction pour printtransfertmultipleView.xaml
    /// </summary>
    public partial class printtransfertmultipleView : Window,INotifyPropertyChanged
    {
        /// <summary>
        /// Stays null until mycontext is first read; the getter then creates a single context that
        /// is reused by every later query in the window.
        /// </summary>
        departmentContext? _context = null;
        public departmentContext mycontext { get
            { return _context??= new (); }
            set
            { 
                _context = value;
                RaisePropertyChanged(nameof(mycontext));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The event is raised only when something has subscribed, for example the XAML bindings
        /// set up through DataContext = this.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// datedebut and datefin are plain auto-properties that raise no notification of their own,
        /// so the constructor raises it for them by hand. In remplirdata, a null value means that
        /// side of the date range is not filtered.
        /// </summary>
        public virtual Nullable<DateTime> datedebut { get; set; }
        public virtual Nullable<DateTime> datefin { get; set; }
       
        /// <summary>
        /// site1id is the sending site and site2id the receiving site. When lsdata has rows, the
        /// grid is filled from lsdata and the database is not queried for them. Any exception
        /// during setup is caught, and the window still opens.
        /// </summary>
        public printtransfertmultipleView(int site1id,int site2id,ObservableCollection<vcollbontransfertsview> lsdata)
        {
            try
            {
                InitializeComponent();
                DataContext = this;
                Mysiteid = site1id;
                Mysite2id = site2id;
                // The print site id starts from mydbinit.mysite rather than from either
                // constructor argument.
                Mysiteimpressionid= mydbinit.mysite.siteid;
                
                // Sets the start of the range to the first day of the current month: in month M of
                // year Y it becomes day 1 of M/Y at midnight.
                datedebut = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                RaisePropertyChanged(nameof(datedebut));
                // Sets the end of the range to the current month and year, with the day number
                // taken from DateTime.Now.LastDay().
                datefin = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.LastDay().Day);
                // The print date defaults to now; bprint_Click passes its value to the print
                // routine.
                mydateprint.EditValue = DateTime.Now;
                RaisePropertyChanged(nameof(datefin));

                 if (lsdata != null && lsdata.Any())
                {
                    // Keeps only the rows whose sender and receiver exactly match the two ids,
                    // ordered by voucher number. Unlike remplirdata, this path applies no date
                    // filter and does not treat a zero id as "any site".
                    detjournalproduits = new ObservableCollection<vcollbontransfertsview>(lsdata.Where(x=> x.siteid == site1id && x.siterecepteurid == site2id).OrderBy(x => x.bontransfertnumero));
                    RaisePropertyChanged(nameof(detjournalproduits));
                    // Every row is selected from the start, so by default printing covers all the
                    // rows shown.
                    griddet.SelectAll();
                    if (detjournalproduits != null && detjournalproduits.Count > 0)
                    {
                        // The header boxes take the voucher number, vehicle and driver from the
                        // first row in number order; remplirdata later updates only the number.
                        var mydet = detjournalproduits.FirstOrDefault();
                        txtnumero.Text = mydet.bontransfertnumero.ToString();
                        txtvehicule.Text = mydet.vehicule.ToString();
                        txtchauffeur.Text = mydet.chauffeur.ToString();
                    }
                    else
                    {
                        txtnumero.Text = "";
                    }
                }
                else
                {
                    // With no rows supplied, the grid is filled from the database using the site
                    // ids and the current-month range.
                    remplirdata();
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// When this is set, its siteid replaces Mysiteid as the sending site passed to the group
        /// print.
        /// </summary>
        public site Selectedsiteimpression
        {
            get
            {
                return _Selectedsiteimpression;
            }
            set
            {
                if (_Selectedsiteimpression == value)
                {
                    return;
                }

                _Selectedsiteimpression = value;
                RaisePropertyChanged(nameof(Selectedsiteimpression));
            }
        }
        site _Selectedsiteimpression;

        public site Selectedsite
        {
            get
            {
                return selectedsite;
            }
            set
            {
                if (selectedsite == value)
                {
                    return;
                }

                selectedsite = value;
                RaisePropertyChanged(nameof(Selectedsite));
            }
        }
        site selectedsite;

        /// <summary>
        /// The full site list is loaded from the context on first read and kept afterwards;
        /// Lookupsite2 loads its own separate copy the same way.
        /// </summary>
        public List<site> Lookupsite
        {
            get
            {
                if (_Lookupsite is null)
                {
                    _Lookupsite = mycontext.sites.ToList();
                }

                return _Lookupsite;
            }
            set
            {
                if (_Lookupsite == value)
                {
                    return;
                }

                _Lookupsite = value;
                RaisePropertyChanged(nameof(Lookupsite));
            }
        }
        List<site> _Lookupsite;

        public int Mysiteimpressionid
        {
            get
            {
                return _Mysiteimpressionid;
            }
            set
            {
                if (_Mysiteimpressionid == value)
                {
                    return;
                }

                _Mysiteimpressionid = value;
                RaisePropertyChanged(nameof(Mysiteimpressionid));
            }
        }
        int _Mysiteimpressionid;

        /// <summary>
        /// Sending site filter used by remplirdata: 0 means any sender and a negative value means
        /// no rows at all.
        /// </summary>
        public int Mysiteid
        {
            get
            {
                return _Mysiteid;
            }
            set
            {
                if (_Mysiteid == value)
                {
                    return;
                }

                _Mysiteid = value;
                RaisePropertyChanged(nameof(Mysiteid));
            }
        }
        int _Mysiteid;

        /// <summary>
        /// Receiving site filter: remplirdata returns no rows unless this is greater than zero.
        /// </summary>
        public int Mysite2id
        {
            get
            {
                return _Mysite2id;
            }
            set
            {
                if (_Mysite2id == value)
                {
                    return;
                }

                _Mysite2id = value;
                RaisePropertyChanged(nameof(Mysite2id));
            }
        }
        int _Mysite2id;

        public site Selectedsite2
        {
            get
            {
                return selectedsite2;
            }
            set
            {
                if (selectedsite2 == value)
                {
                    return;
                }

                selectedsite2 = value;
                RaisePropertyChanged(nameof(Selectedsite2));
            }
        }
        site selectedsite2;

        public List<site> Lookupsite2
        {
            get
            {
                if (_Lookupsite2 is null)
                {
                    _Lookupsite2 = mycontext.sites.ToList();
                }

                return _Lookupsite2;
            }
            set
            {
                if (_Lookupsite2 == value)
                {
                    return;
                }

                _Lookupsite2 = value;
                RaisePropertyChanged(nameof(Lookupsite2));
            }
        }
        List<site> _Lookupsite2;

        /// <summary>
        /// Re-runs the query with the current site ids and dates, replacing the grid contents and
        /// reselecting all rows.
        /// </summary>
        private void bvalider_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                remplirdata();
            }
            catch (Exception ex)
            {

            }
        }

        private void bclose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private ObservableCollection<vcollbontransfertsview> _detjournalproduits;

        public ObservableCollection<vcollbontransfertsview> detjournalproduits
        {
            get
            {
                try
                {
                    return _detjournalproduits;
                }
                catch (Exception ex)
                {
                }
                return null;
            }
            set
            {

                _detjournalproduits = value;

                RaisePropertyChanged(nameof(detjournalproduits));
            }
        }

        void remplirdata()
        {
            try
            {
                // Guard against an unusable site pair. For example, Mysite2id = 0 produces an
                // empty grid without querying, while Mysiteid = 0 falls through and means "any
                // sender".
                if (Mysite2id <= 0 || Mysiteid <0)
                {
                    detjournalproduits = new ObservableCollection<vcollbontransfertsview>();
                    RaisePropertyChanged(nameof(detjournalproduits));
                    return;
                }
                // Each clause collapses to true when its criterion is absent. For example, with
                // Mysiteid = 0, Mysite2id = 5 and both dates set, the result is every voucher
                // received by site 5 inside the range, whatever its sender. Comparing
                // bontransfertdate.Date against datefin, which is set at midnight, keeps vouchers
                // from any hour of the last day.
                var mydts = mycontext.vcollbontransfertsviews.AsNoTracking().Where(x =>  true 
                && (Mysiteid > 0 ? x.siteid == Mysiteid : true)
                && (Mysite2id > 0 ? x.siterecepteurid == Mysite2id : true)
                && (datedebut.HasValue ? x.bontransfertdate.Date >= datedebut : true)
                && (datefin.HasValue ? x.bontransfertdate.Date <= datefin : true)).ToList();
               
                // Ordering by number makes the first row the lowest voucher number, and that
                // number is what goes into txtnumero.
                detjournalproduits = new ObservableCollection<vcollbontransfertsview>(mydts.OrderBy(x => x.bontransfertnumero));
                RaisePropertyChanged(nameof(detjournalproduits));
                if (mydts != null &&  mydts.Count > 0)
                {
                    txtnumero.Text = mydts.FirstOrDefault().bontransfertnumero.ToString();
                }
                else
                {
                    txtnumero.Text = "";
                }
                // Selecting all again after every refresh keeps the rule that printing defaults to
                // the whole result set.
                griddet.SelectAll();
            }
            catch (Exception ex)
            {

            }
        }

        

        /// <summary>
        /// Selects every grid row once the window has loaded.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (griddet != null)
                {
                    griddet.SelectAll();
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void TableView_ValidateCell(object sender, GridCellValidationEventArgs e)
        {
            
        }

        private void TableView_CustomCellAppearance(object sender, CustomCellAppearanceEventArgs e)
        {
        }
        private   void bprint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var mycriteres = "";
               
                if (datedebut.HasValue)
                {
                    mycriteres += "Periode DU : " + datedebut.Value.ToShortDateString();
                }
                if (datefin.HasValue)
                {
                    mycriteres += " AU : " + datefin.Value.ToShortDateString();
                }
                

                if (griddet.SelectedItems != null && griddet.SelectedItems.Count>=1)
                {
                    // The grid's selection is read as an ObservableCollection<object>, and each
                    // item is mapped back to its bontransfertid.
                    var mysdselected = griddet.SelectedItems as ObservableCollection<object>;
                    var viewObjects = mysdselected.Select(x=>x as vcollbontransfertsview).Select(x=>x.bontransfertid).ToList();
                    // The detail rows for every selected voucher are loaded from
                    // detbontransfertsviews in voucher-number order and printed together as one
                    // group.
                    var myfinissds = mycontext.detbontransfertsviews.Where(x => viewObjects.Contains(x.bontransfertid)).OrderBy(x=>x.bontransfertnumero).ToList();
                   
                    
                    // The sending site is the chosen print site if one is set, otherwise Mysiteid.
                    // The receiving site, print date and header texts are passed to the print call
                    // unchanged.
                    if (Selectedsiteimpression != null)
                    {
                        mycalcul.PrintMygroupetransfert(new ObservableCollection<detbontransfertsview>(myfinissds),Selectedsiteimpression.siteid, Mysite2id, mydateprint.DateTime, txtnumero.Text, txtvehicule.Text, txtchauffeur.Text, true);
                    }
                    else
                    {
                        mycalcul.PrintMygroupetransfert(new ObservableCollection<detbontransfertsview>(myfinissds),Mysiteid, Mysite2id, mydateprint.DateTime, txtnumero.Text, txtvehicule.Text, txtchauffeur.Text, true);
                    }
                    
                }
                else if(griddet.SelectedItems!=null)
                {
                    var mysdselected = griddet.SelectedItems as ObservableCollection<object>;
                    var viewObjects = mysdselected.Select(x => x as vcollbontransfertsview).Select(x => x.bontransfertid).ToList();
                    var myfinissds = mycontext.bontransferts.AsNoTracking().Where(x => viewObjects.Contains(x.bontransfertid)).FirstOrDefault();
                    if(myfinissds != null)
                    {
                        mycalcul.PrintMybontransfert(myfinissds, false);
                    }
                    
                }
               
            }
            catch (Exception ex)
            {
                // Any failure while querying or printing is shown to the user as a message box,
                // and the window stays open.
                MessageBox.Show(ex.Message);
            }
        }
    }
}
