/*
 * Loads a commission journal: Consulter reads orders with a positive commission through a lazily
 * created database context, filters them by optional date bounds, selected sites and a client, and
 * publishes them as detjournalcommissions. Valider sets ISOPEN to false and then runs Consulter.
 * MyPrint takes the rows the grid captured by loadgrid2 currently shows, adds a period header
 * built from the two dates, and sends both to a report. Lookupviews, sites and LookUpclients query
 * the database again on every read. Myviewid sends a "Myviewrefrech" message only after loadgrid2
 * has run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.IO;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using Galvalia.Model;
using System.Security.Cryptography;
using Microsoft.EntityFrameworkCore;
using System.Text.Json;
using System.Text.Json.Serialization;
using Syncfusion.Data;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.XlsIO;
using DevExpress.Xpf.Grid;
using Syncfusion.Windows.Tools.Controls;
using Galvalia.ViewModels;

namespace Galvalia.ViewModels
{
    public class journalcommissionViewModel : ViewModelBase
    {
        /// <summary>
        /// The single context behind every query here; mycontext creates it on first use, Refresch
        /// replaces it and MyClose disposes it.
        /// </summary>
        departmentContext _context;
        bool _isfirst = true;
        /// <summary>
        /// Stays true until loadgrid2 runs; while true, setting Myviewid raises the change but
        /// sends no refresh message, so the default view chosen in the constructor does not trigger
        /// one.
        /// </summary>
        bool _is_first = true;
        /// <summary>
        /// A second condition on the refresh message sent by Myviewid.
        /// </summary>
        bool refrechcolumns = true;

        protected IDocumentManagerService DocumentManagerService
        {
            get { return this.GetService<IDocumentManagerService>(); }
        }

        protected departmentContext mycontext
        {
            // Creates the context on first read and reuses it until the setter assigns another
            // one.
            get { return _context ?? (_context = new departmentContext()); }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }
        /// <summary>
        /// Both dates start at today, so the first query covers the current day only; exceptions
        /// are swallowed, so construction still succeeds if the database cannot be read.
        /// </summary>
        public journalcommissionViewModel()
        {
            try
            {
              

                datedebut = System.DateTime.Now.Date;
                datefin = System.DateTime.Now.Date;
                remplir_griddet();
                // Each read of Lookupviews runs a query, so falling back to the standard view
                // queries the database a second time; if neither view exists, Myviewid stays 0.
                var _curview = Lookupviews?.Where(x => x.isdefault).FirstOrDefault();
                if (_curview != null)
                {
                    // Because _is_first is still true, the setter only raises the property change
                    // here.
                    Myviewid = _curview.masterviewid;
                }
                else
                {
                    var _curview2 = Lookupviews?.Where(x => x.standard).FirstOrDefault();
                    if (_curview2 != null)
                    {
                        Myviewid = _curview2.masterviewid;
                        RaisePropertyChanged("Myviewid");
                    }
                }

            }
            catch (Exception ex)
            {
            }
        }
        [Command]
        public void ConfigMasterView(string classename)
        {
            try
            {
                var keymasterview = "EditMasterjournalcommissionView";
                // Opens the master-view editor keyed "EditMasterjournalcommissionView" as a new
                // tab in the default menu, with this view model as its parent.
                var ext = detailMasterViewModel.Create(null, "journalcommissionView", keymasterview);
                ext.ParentViewModel = this;
                TabItem tabitem2 = new TabItem(new Galvalia.Views.EditMasterView(null) { DataContext = ext }, "MasterViewjournalcommission", keymasterview);
                DevAVDbViewModel.DefaultMenu.Showdetail(tabitem2);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show("Ereur", ex.Message, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        [Command()]
        public void ViewLoaded(object obj)
        {
        }
        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);
        }
        public bool ISOPEN
        {
            get { return _isopen; }
            set
            {
                _isopen = value;
                RaisePropertyChanged(() => ISOPEN);
            }
        }

        bool _isopen;
        private ObservableCollection<object> selectedsites;
        public ObservableCollection<object> Selectedsites
        {
            get
            {

                return selectedsites;
            }
            set
            {
                // Every new value is stored, including an empty or null selection, so clearing
                // the selection also clears the site filter for the next query.
                if (selectedsites != value)
                {
                    selectedsites = value;
                    RaisePropertyChanged(() => Selectedsites);
                }

            }
        }
        public client SelectedClient
        {
            get
            {

                return _SelectedClient;
            }
            set
            {
                if (_SelectedClient == value) return;
                _SelectedClient = value;
                this.RaisePropertyChanged(x => x.SelectedClient);
            }
        }
        public virtual Int64 Myclientid { get; set; }
        client _SelectedClient = null;

        TaskBar mytask;
        SfDataGrid mygrid;

        [Command()]
        public void loadtask(object obj)
        {
            try
            {
                // Only the first non-null TaskBar is kept and later calls are ignored; an object
                // of another type throws a cast exception that is shown in a message box.
                if (obj != null)
                {
                    if (mytask == null)
                    {
                        mytask = (TaskBar)obj;
                    }
                }

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

        }



        [Command()]
        public void loadgrid2(object obj)
        {
            try
            {
                if (obj != null)
                {

                    // Keeps the first grid received; MyPrint reads its rows, so printing fails
                    // until this has run.
                    if (mygrid == null)
                    {
                        mygrid = (SfDataGrid)obj;

                    }
                }

                // Cleared even when obj is null, which from then on lets Myviewid send the refresh
                // message.
                _is_first = false;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

        }
        ccommande mycurrentjournal;

        [Command]
        public void MyPrint(object obj)
        {
            try
            {
                string _signatureH = "";
                MyMasterObjectSource source = new MyMasterObjectSource();
                // Reads the grid view's records rather than detjournalcommissions, so the report
                // follows what the view shows; an entry that is not a ccommande becomes null, and
                // a null grid throws, which the catch swallows so no report appears.
                ObservableCollection<ccommande> dist2 = new ObservableCollection<ccommande>(mygrid.View.Records.Select((RecordEntry recordentry) => recordentry.Data).Select((object x) => x as ccommande).ToList());

                // A missing bound prints a dotted blank in its place, so the header always has
                // both the "DU" and the "AU" parts.
                if (datedebut.HasValue)
                {
                    _signatureH = _signatureH + "Periode DU : " + datedebut.Value.ToShortDateString();
                }
                else
                {
                    _signatureH += "Periode DU : .................";
                }
                if (datefin.HasValue)
                {
                    _signatureH = _signatureH + " AU : " + datefin.Value.ToShortDateString();
                }
                else
                {
                    _signatureH += " AU : .................";
                }
                source.ccommandes = dist2;
                source.paramstring = _signatureH;
                mycalcul.ShowReport(source, "journalcommission");
            }
            catch (Exception ex)
            {
            }
        }

        void remplir_griddet()
        {
           
        }
        public ccommande Mycurrentjournal
        {
            get { return mycurrentjournal; }

            set
            {
                if (mycurrentjournal == value) return;
                mycurrentjournal = value;
                this.RaisePropertyChanged("Mycurrentjournal");
            }
        }
        ObservableCollection<ccommande> _detjournalcommissions;

        /// <summary>
        /// Only returns the stored collection; Consulter is what fills or replaces it.
        /// </summary>
        public ObservableCollection<ccommande> detjournalcommissions
        {
            get
            {


                try
                {

                    return _detjournalcommissions;
                }
                catch (Exception)
                {


                }
                return null;


            }
            set
            {


                _detjournalcommissions = value;
                this.RaisePropertyChanged("detjournalcommissions");


            }
        }

        public SfDataGrid grid_detail2 { get; set; }



        int _Myviewid;

        /// <summary>
        /// Raises the change on every assignment, even when the value is unchanged.
        /// </summary>
        public int Myviewid
        {
            get { return _Myviewid; }

            set
            {
                _Myviewid = value;
                this.RaisePropertyChanged(x => x.Myviewid);
                if (!_is_first)
                {
                    if (refrechcolumns)
                    {
                        Messenger.Default.Send("Myviewrefrech");

                    }
                }

            }
        }

        masterview _Selectedview;

        public masterview Selectedview
        {
            get { return _Selectedview; }

            set
            {
                _Selectedview = value;
                this.RaisePropertyChanged(x => x.Selectedview);
            }
        }

        List<masterview> _view;

        /// <summary>
        /// Each read re-queries the "journalcommissionView" master views through the current
        /// context and overwrites _view, so a value given to the setter lasts only until the next
        /// read; a failure returns null.
        /// </summary>
        public List<masterview> Lookupviews

        {
            get
            {
                try
                {

                    _view = mydbinit.GetListMasterview("journalcommissionView", mycontext);
                    return _view;
                }
                catch (Exception ex)
                {

                }
                return null;
            }
            set
            {
                _view = value;
                this.RaisePropertyChanged(x => x.Lookupviews);
            }
        }

        [Command()]
        public void Consulter()
        {
            try
            {
                RaisePropertyChanged("ISOPEN");
                
                // Each selected item is read through an "as site" cast; an item of another type
                // gives null, and the resulting exception ends the query silently.
                List<int> distsiteid = new List<int>();
                bool issite = true;
                if (Selectedsites != null)
                {
                    foreach (var item in Selectedsites)
                    {
                        distsiteid.Add((item as site).siteid);
                    }
                  
                }
                // The old collection is emptied before the query, so anything bound to it shows no
                // rows even if the query then fails.
                if (_detjournalcommissions != null)
                {
                    _detjournalcommissions.Clear();

                }
                // Time parts are dropped so the bounds compare calendar days, and both ends are
                // inclusive.
                DateTime? datedepart = datedebut;

                if (datedebut.HasValue)
                {
                    datedepart = datedebut.Value.Date;
                }
                DateTime? mydatefin = datefin;

                if (datefin.HasValue)
                {
                    mydatefin = datefin.Value.Date;
                }
                // The site filter is turned off when no site is selected or when every site is;
                // sites re-reads the table, so with 3 sites, selecting all 3 disables the filter
                // while selecting 2 limits rows to those two ids.
                if (distsiteid.Count == 0 || (distsiteid.Count == sites.Count))
                {
                    issite = false;
                }
               

             
                List<ccommande> commands = new List<ccommande>();
                bool isclient=false;
                // A selected client only switches the filter on; the comparison uses Myclientid,
                // not the id of SelectedClient.
                if(SelectedClient != null)
                {
                    isclient = true;
                }
                    // Each optional condition becomes true when its flag or bound is absent, so
                    // only commission > 0 always applies; results are ordered by date and passed
                    // with a fresh client lookup to GetcommandeInfocom.
                    var _mycomms = ccommande.GetcommandeInfocom(mycontext.ccommandes.Where(x => x.commission > 0 &&(issite == true ? distsiteid.Contains(x.siteid) : true) && (isclient == true ? x.clientid == Myclientid : true )&& (datedepart.HasValue ? x.ccommandedate.Date >= datedepart : true) && (mydatefin.HasValue ? x.ccommandedate.Date <= mydatefin : true)).OrderBy(x => x.ccommandedate.Date), LookUpclients); 
                    commands.AddRange(_mycomms.AsEnumerable());
                // A new collection replaces the old one, and the change event lets bindings pick
                // up the new instance.
                _detjournalcommissions = new ObservableCollection<ccommande>(commands);
                    this.RaisePropertyChanged("detjournalcommissions");
            }
            catch (Exception ex)
            {

            }
        }

        [Command]
        public void Valider()
        {
            try
            {
                // Writes the field directly and raises the change itself before running the query.
                _isopen = false;
                RaisePropertyChanged("ISOPEN");
                Consulter();
            }
            catch (Exception)
            {

            }
        }

        [Command]
        public virtual void MyReset()
        {
           
        }
        [Command]
        public void Refresch()
        {
            try
            {
                // The setter raises "mycontext", and later queries and lookups read through the
                // new context.
                mycontext = new departmentContext();
                remplir_griddet();

            }
            catch (Exception)
            {


            }

        }

        [Command]
        public void MyClose(object obj)
        {
            try
            {
                // The tab is removed before the context is disposed; mycontext keeps returning the
                // disposed instance, so any later query throws inside its own catch.
                DevAVDbViewModel.DefaultMenu.RemoveByid("journalcommissionView");
                mycontext.Dispose();

            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// A null date leaves that side of the query range open.
        /// </summary>
        public virtual DateTime? datedebut { get; set; }
        public virtual DateTime? datefin { get; set; }

        ObservableCollection<site> _sites;

        /// <summary>
        /// Every read builds a new collection from the sites table, so a value given to the setter
        /// is replaced on the next read.
        /// </summary>
        public ObservableCollection<site> sites
        {
            get
            {
                try
                {
                    _sites = new ObservableCollection<site>(mycontext.sites);
                    return _sites;
                }
                catch (Exception)
                {


                }
                return null;


            }
            set
            {


                _sites = value;
                this.RaisePropertyChanged("sites");


            }
        }

        ObservableCollection<client> _LookUpclients = new ObservableCollection<client>();

        /// <summary>
        /// Returns a new collection from the database on every read and never uses _LookUpclients;
        /// a failure returns null.
        /// </summary>
        public ObservableCollection<client> LookUpclients
        {
            get
            {
                try
                {
                    return new ObservableCollection<client>(client.GetclientInfo(mycontext.clients, false));
                }
                catch (Exception)
                {
                }
                return null;


            }
            set
            {


                _LookUpclients = value;
                this.RaisePropertyChanged("LookUpclients");


            }
        }
    }
}
