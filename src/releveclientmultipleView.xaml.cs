/*
 * Lists client balance rows from the verifsoldeclt set, filtered by employee, tariff and zone, and
 * shows their totals in a DevExpress grid. The control is its own DataContext, so XAML binds
 * directly to its properties, each of which raises PropertyChanged by name. The constructor hides
 * pickers that have nothing to offer, may preselect a configured tariff, and then calls
 * remplirclt. remplirclt first makes sure the grid has columns through initcolumns, then turns the
 * current selections into ID filters, runs the query and recomputes the totals. One lazily created
 * departmentContext serves the reads, and Regler opens a dialog for the grid's current row.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using FastReport;

using DevExpress.Xpf.Grid;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using DevExpress.Xpf.Core;
using Galvalia.Model;

namespace Galvalia
{
    /// <summary>
    /// Logique d'interaction pour releveclientmultipleView.xaml
    /// </summary>
    public partial class releveclientmultipleView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for mycontext; stays null until the first read of mycontext and is then
        /// reused by every query the control runs through mycontext.
        /// </summary>
        private departmentContext _context;
        protected departmentContext mycontext
        {
            // The ??-assignment creates the context once, on first access, so later reads share
            // the same instance.
            get { return _context ?? (_context = new departmentContext()); }
            set { _context = value; RaisePropertyChanged("mycontext"); }
        }
        //  tarif and zone
        private ObservableCollection<tarif> _Listetarifs;
        private ObservableCollection<clientcategorie2> _Listezones;
        /// <summary>
        /// Items are expected to be tarif instances, because remplirclt casts each one with as
        /// tarif before reading tarifid; the same holds for zones with clientcategorie2.
        /// </summary>
        private List<object> _Selectedtarifs;
        private List<object> _Selectedzones;
#pragma warning disable 67
        public event PropertyChangedEventHandler PropertyChanged;
#pragma warning restore 67
        private void RaisePropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Null means no employee filter is applied in remplirclt.
        /// </summary>
        int? _Myemployeeid;

        public releveclientmultipleView()
        {
            try
            {
                InitializeComponent();
                // Setting DataContext to the control itself lets the XAML bindings reach
                // Listeclients, the totals and the selections without a separate view model.
                this.DataContext = this;
                combomode.SelectedIndex = mydbinit.modereleve;
                // The tariff picker is hidden only when both settings are off: modemultitarif at
                // zero or below, and ismultitarif false.
                if (mydbinit.modemultitarif <= 0 && mydbinit.ismultitarif == false)
                {
                    txttarif.Visibility = Visibility.Collapsed;
                }

                // Reading Listezones here triggers its lazy load from clientcategorie2s, so the
                // zone picker is hidden when that table returns no rows.
                if (Listezones == null || Listezones.Count <= 0)
                {
                    txtzones.Visibility = Visibility.Collapsed;
                }
                // With a configured tariff, the list is reloaded and the matching row is
                // preselected so that the first remplirclt already filters by it. For example,
                // tarifreleveid 3 selects the tarif whose tarifid is 3; if no row matches, nothing
                // is preselected and all tariffs are shown.
                if (mydbinit.tarifreleveid > 0)
                {
                    Listetarifs = new ObservableCollection<tarif>(mycontext.tarifs.AsNoTracking().ToList());
                    RaisePropertyChanged("Listetarifs");

                    var mytrf = Listetarifs.Where(x => x.tarifid == mydbinit.tarifreleveid).FirstOrDefault();
                    if (mytrf != null)
                    {
                        Selectedtarifs = new List<object> { mytrf };
                        RaisePropertyChanged("Selectedtarifs");
                    }
                }

                // Runs last so that any preselected tariff is already in Selectedtarifs; an
                // exception anywhere in the constructor is swallowed by the catch.
                remplirclt();

            }
            catch (Exception ex)
            {

            }
        }

        public ObservableCollection<tarif> Listetarifs
        {
            get
            {
                // Loads every tariff without change tracking on first read; a reassignment through
                // the setter replaces the cached list.
                if (_Listetarifs == null)
                {
                    _Listetarifs = new ObservableCollection<tarif>(mycontext.tarifs.AsNoTracking().ToList());
                }

                return _Listetarifs;
            }
            set
            {
                // Reference comparison: assigning the same collection instance raises no
                // notification.
                if (this._Listetarifs == value)
                    return;
                this._Listetarifs = value;
                RaisePropertyChanged("Listetarifs");
            }
        }
        public ObservableCollection<clientcategorie2> Listezones
        {
            get
            {
                if (_Listezones == null)
                {
                    // Loads all zones once without tracking; the constructor uses this load to
                    // decide whether the zone picker is shown.
                    _Listezones = new ObservableCollection<clientcategorie2>(mycontext.clientcategorie2s.AsNoTracking().ToList());
                }

                return _Listezones;
            }
            set
            {
                if (this._Listezones == value)
                    return;
                this._Listezones = value;
                RaisePropertyChanged("Listezones");
            }
        }

        /// <summary>
        /// A null or empty selection means remplirclt applies no tariff filter.
        /// </summary>
        public virtual List<object> Selectedtarifs
        {
            get
            {
                return _Selectedtarifs;
            }
            set
            {
                if (this._Selectedtarifs == value)
                    return;
                this._Selectedtarifs = value;
                RaisePropertyChanged("Selectedtarifs");
            }
        }
        public virtual List<object> Selectedzones
        {
            get
            {
                return _Selectedzones;
            }
            set
            {
                if (this._Selectedzones == value)
                    return;
                this._Selectedzones = value;
                RaisePropertyChanged("Selectedzones");
            }
        }
        /// <summary>
        /// Runs only while the grid has no columns, so repeated refreshes do not rebuild them. It
        /// looks up the saved views for "releveclientmultipleView". If none exist and no
        /// masterviewclasse row has that label either, it creates the class and a standard public
        /// view and then reads the list again. It passes the first view's id, or 0 when no view is
        /// found, to Affectcolumns.
        /// </summary>
        private void initcolumns()
        {
            try
            {
                if (gridControl0.Columns == null || !gridControl0.Columns.Any())
                {
                    var maliste = mydbinit.GetListMasterview("releveclientmultipleView", mycontext);
                    int masterviewid = 0;
                    if (!maliste.Any())
                    {
                        var myview = mycontext.masterviewclasses.AsNoTracking().Where(x => x.libelle == "releveclientmultipleView").FirstOrDefault();
                        if (myview == null)
                        {
                            try
                            {
                                // The insert uses its own short-lived context, disposed after
                                // SaveChanges, so the shared mycontext is used only for reads. A
                                // failed save is ignored and the lookup below then simply finds
                                // nothing.
                                using (var contextw = new departmentContext())
                                {
                                    masterviewclasse mynewclasse = new masterviewclasse
                                    {
                                        libelle = "releveclientmultipleView",
                                        tablename = "verifsoldeclt",
                                        titre = "Relevés Clients",
                                        isvisible = true,
                                    };
                                    masterview master = new masterview
                                    {
                                        classename = "releveclientmultipleView",
                                        libelle = "Standard",
                                        standard = true,
                                        ispublic = true,
                                    };


                                    contextw.masterviewclasses.Add(mynewclasse);
                                    contextw.masterviews.Add(master);
                                    contextw.SaveChanges();
                                }
                            }
                            catch (Exception ex)
                            {

                            }
                            // Read again through mycontext so the newly saved view, if the save
                            // succeeded, provides masterviewid.
                            maliste = mydbinit.GetListMasterview("releveclientmultipleView", mycontext);
                            if (maliste != null && maliste.Any())
                            {
                                var firstview = maliste.FirstOrDefault();
                                masterviewid = firstview.masterviewid;
                            }
                        }
                    }
                    else
                    {
                        var firstview = maliste.FirstOrDefault();
                        masterviewid = firstview.masterviewid;
                    }
                    Affectcolumns(this.gridControl0, masterviewid, "releveclientmultipleView");

                }
            }
            catch (Exception ex)
            {

            }
        }
        private void remplirclt()
        {
            try
            {

                initcolumns();
                // Empty ID lists stand for "no filter" in the query below.
                var filtertarifid = new List<int>();
                var filterzoneid = new List<int>();
                if (Selectedtarifs != null && Selectedtarifs.Any())
                {
                    var listetarif = Selectedtarifs.Select(x => x as tarif).ToList();
                    filtertarifid = listetarif.Select(x => x.tarifid).ToList();
                }
                if (Selectedzones != null && Selectedzones.Any())
                {
                    var listezone = Selectedzones.Select(x => x as clientcategorie2).ToList();
                    filterzoneid = listezone.Select(x => x.clientcategorie2id).ToList();
                }

                // Each optional term collapses to true when its filter is unset. For example,
                // Myemployeeid 7, tariffs [2, 5] and no zones keep rows with employeeid 7 whose
                // tarifid is 2 or 5, whatever their zone. Rows with a null tarifid are dropped
                // once any tariff filter is set. Results are ordered by soldetheo, largest first.
                var newlist = mycontext.verifsoldeclt.AsNoTracking().Where(x => (true)
                        && (Myemployeeid != null ? x.employeeid == Myemployeeid : true)
                 && (filtertarifid != null && filtertarifid.Any() ? (x.tarifid != null && filtertarifid.Contains((int)x.tarifid)) : true)
                 && (filterzoneid != null && filterzoneid.Any() ? (x.zoneid != null && filterzoneid.Contains((int)x.zoneid)) : true)

                ).OrderByDescending(x => x.soldetheo);
                // Building the ObservableCollection enumerates the query, which runs it against
                // the database; the Listeclients setter notifies the grid.
                Listeclients = new ObservableCollection<verifsoldeclt>(newlist);
                // Totals are summed over the loaded rows, so an empty result gives 0. They are
                // plain auto-properties, so the notifications are raised here by hand.
                Mytotalsolde = Listeclients.Sum(x => x.solde);
                RaisePropertyChanged("Mytotalsolde");
                Mytotalecheance = Listeclients.Sum(x => x.echeance);
                RaisePropertyChanged("Mytotalecheance");
                gridControl0.RefreshData();
            }
            catch (Exception e)
            {

            }
        }
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Regler()
        {
            try
            {
                // Both a bound Selectedclient and a grid CurrentItem are required. The client
                // passed to the dialog is looked up by the CurrentItem's clientid, and ShowDialog
                // blocks until the window closes. Any error is shown in a message box.
                if (Selectedclient == null)
                    return;
                if (gridControl0.CurrentItem == null)
                    return;

                releveclientwindowView fenetrereleve = new releveclientwindowView(mycontext.clients.AsNoTracking().Where(x => x.clientid == (gridControl0.CurrentItem as verifsoldeclt).clientid).FirstOrDefault());
                fenetrereleve.ShowDialog();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Both Closed handlers call reselectrow and ignore any exception it throws.
        /// </summary>
        private void Reselectrow_Closed(object sender, EventArgs e)
        {
            try
            {
                reselectrow();
            }
            catch (Exception ex)
            {

            }
        }
        private void Reselectrow2_Closed(object sender, EventArgs e)
        {
            try
            {
                reselectrow();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Reloads the list with whatever employee, tariff and zone selections are current.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                remplirclt();
            }
            catch (Exception ex)
            {

            }
        }

        public int? Myemployeeid
        {
            get
            {
                return _Myemployeeid;
            }
            set
            {
                if (_Myemployeeid == value)
                    return;
                _Myemployeeid = value;
                RaisePropertyChanged("Myemployeeid");
            }
        }
        verifsoldeclt selectedclient;
        /// <summary>
        /// Setting a row copies its solde and echeance into Mysolde and Myecheance; clearing it
        /// resets both to 0.
        /// </summary>
        public verifsoldeclt Selectedclient
        {
            get
            {
                return selectedclient;
            }
            set
            {
                if (selectedclient == value)
                    return;
                selectedclient = value;
                if (selectedclient != null)
                {
                    Mysolde = selectedclient.solde;
                    Myecheance = selectedclient.echeance;
                    RaisePropertyChanged("Myecheance");
                }
                else
                {
                    Mysolde = 0;
                    Myecheance = 0;
                    // Myecheance is notified in each branch; Mysolde and
                    // Selectedclient are notified in both cases.
                    RaisePropertyChanged("Myecheance");
                }
                RaisePropertyChanged("Mysolde");
                RaisePropertyChanged("Selectedclient");
            }
        }

        /// <summary>
        /// These auto-properties raise no change notification, so bindings see only the values
        /// present when they were first read.
        /// </summary>
        public virtual DateTime? datedebut { get; set; }
        public virtual DateTime? datefin { get; set; }
        public virtual string Mytitle { get; set; }
        public virtual decimal Mysoldedepart { get; set; }
        public virtual decimal Mysoldefinal { get; set; }
        public virtual decimal Mytotalfacture { get; set; }
        public virtual decimal Mytotalbl { get; set; }
        public virtual decimal Mytotalreglement { get; set; }
        public virtual decimal Mytotalavoir { get; set; }

        /// <summary>
        /// Written by remplirclt, which raises the notification after each assignment.
        /// </summary>
        public decimal Mytotalsolde
        {
            get;
            set;
        }

        public decimal Mytotalecheance
        {
            get;
            set;
        }
        /// <summary>
        /// Written by the Selectedclient setter, which raises its notification.
        /// </summary>
        public decimal Myecheance
        {
            get;
            set;
        }
        private void TextEdit_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {

        }
        /// <summary>
        /// Holds the selected row's solde, or 0 when no row is selected; notified from the
        /// Selectedclient setter.
        /// </summary>
        public decimal Mysolde
        {
            get;
            set;
        }
        ObservableCollection<detreleveclient> _detreleves;
        public ObservableCollection<detreleveclient> Detreleves
        {
            get
            {
                try
                {
                    return _detreleves;

                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {

                // The setter notifies on every assignment, even when the same instance is
                // assigned.
                _detreleves = value;
                RaisePropertyChanged("Detreleves");
            }
        }
        ObservableCollection<employee> _Lookupemployees;
        public ObservableCollection<employee> Lookupemployees
        {
            get
            {
                try
                {
                    // Loads all employees once, without tracking. If loading throws, the getter
                    // returns null and the field stays null, so the next read tries again.
                    if (_Lookupemployees == null)
                    {

                        _Lookupemployees = new ObservableCollection<employee>(mycontext.employees.AsNoTracking().ToList());
                    }
                    return _Lookupemployees;

                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {

                _Lookupemployees = value;
                RaisePropertyChanged("Lookupemployees");
            }
        }
        ObservableCollection<verifsoldeclt> _Listeclients;
        public ObservableCollection<verifsoldeclt> Listeclients
        {
            get
            {
                try
                {
                    return _Listeclients;

                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {

                // Notifies unconditionally, so each remplirclt run rebinds the grid to the new
                // collection.
                _Listeclients = value;
                RaisePropertyChanged("Listeclients");
            }
        }

        /// <summary>
        /// Returns null when typeid is null, and "(" + libelle + ")" when a matching typefacture
        /// exists. It returns an empty string when no row matches or the lookup throws. For
        /// example, a type whose libelle is Vente yields "(Vente)".
        /// </summary>
        private string getTypeFacture(int? typeid)
        {
            var libelle = "";

            if (typeid == null)
                return null;
            try
            {
                var typefacture = mycontext.typefactures.Where(x => x.typefactureid == typeid).FirstOrDefault();
                if (typefacture != null)
                    libelle = "(" + typefacture.libelle + ")";
            }
            catch (Exception e)
            {

            }
            return libelle;
        }
    }
}
