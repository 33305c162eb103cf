/*
 * Implements a WPF window for building a stock reassort, a plan that moves product quantities from
 * one sending site to one or more destination sites and ends as transfer vouchers. The window is
 * its own DataContext and raises PropertyChanged for the bound collections. Saving creates or
 * updates the reassort header. The product filter dialog then adds detail rows (detreassort) per
 * product and destination. The fill actions build per-variant rows (detreassorttc) with sending
 * stock, destination stock, entries and exits, set the quantity to transfer and rewrite those rows
 * in the database; generating vouchers writes one bontransfert per chosen destination and marks
 * the reassort confirmed, after which every fill and save returns at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Xpf.Editors.Helpers;
using DevExpress.Xpf.Grid;
using System.Windows.Controls.Primitives;
using System.Linq.Expressions;
using System.Collections.ObjectModel;
using Microsoft.EntityFrameworkCore;
using System.Windows.Interactivity;
using MahApps.Metro.Controls;
using System.Windows.Forms;
using Form = System.Windows.Forms.Form;
using Microsoft.Win32;
using Galvalia.ViewModels;
using Galvalia.Model;
using DevExpress.Xpf.PivotGrid;
using Pretty;
using System.Dynamic;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using Button = System.Windows.Controls.Button;
using TextBox = System.Windows.Controls.TextBox;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for reassorttcView.xaml
    /// </summary>
    public partial class reassorttcView : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for mycontext, created on first read and then reused for the read queries
        /// of the view; the write operations open their own short-lived departmentContext inside a
        /// transaction.
        /// </summary>
        private departmentContext _context;
        public departmentContext mycontext
        {
            get { return _context ?? (_context = new departmentContext()); }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Bindings match on the name string, so each name passed here must equal the property name
        /// exactly.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        bool isloading;
        System.Windows.Forms.Timer time = new System.Windows.Forms.Timer();
        private client _SelectedClient;
        /// <summary>
        /// Static, so one progress dialog is shared by every instance of this view; each long
        /// operation creates a new one and closes it in its finally block, and the helpers those
        /// operations call update or close the same instance.
        /// </summary>
        private static ProgressDialog pb;
        /// <summary>
        /// Reassort being edited; null until the first save. The fill, filter and voucher actions
        /// read reassortid and confirme from it.
        /// </summary>
        public reassort Myentity { get; set; }

        public int Moderemplissage { get; set; }

        /// <summary>
        /// Voucher date picked in the confirmation dialog; it is stamped on each voucher and on
        /// each of its lines.
        /// </summary>
        public virtual DateTime Bontransfertdate { get; set; }

        /// <summary>
        /// Optional period bounds for the entry and exit totals; a null bound leaves that side of
        /// the period open.
        /// </summary>
        public virtual DateTime? datedebut { get; set; }

        public virtual DateTime? datefin { get; set; }

        public virtual long Myclientid { get; set; }
        List<string> exeltype = new List<string>();
        public string lblTitle { get; set; }

        public client SelectedClient
        {
            get { return _SelectedClient; }
            set
            {
                if (_SelectedClient == value) return;
                _SelectedClient = value;
                RaisePropertyChanged("SelectedClient");
            }
        }

        /// <summary>
        /// Set in the constructors from mydbinit.modeaffichagereassort; when false, generated rows
        /// get 0 as their entry quantity.
        /// </summary>
        public bool IsShowEntrer { get; set; }

        /// <summary>
        /// Set in the constructors from mydbinit.modeaffichagereassort; when false, generated rows
        /// get 0 as their exit quantity.
        /// </summary>
        public bool IsShowSortie { set; get; }

        private string Myselectedsiteexpid;
        private List<object> selectedsites;
        /// <summary>
        /// Ids of the destination sites, held as boxed int values; the (int) casts elsewhere unbox
        /// them, so any other boxed type throws InvalidCastException. The setter notifies only when
        /// a different list instance is assigned, so items changed in place raise nothing.
        /// </summary>
        public List<object> Selectedsites
        {
            get
            {
                return selectedsites;
            }

            set
            {
                if (this.selectedsites != value)
                {
                    this.selectedsites = value;
                    this.RaisePropertyChanged("Selectedsites");

                }
            }
        }
        public virtual long? Myproduitfiltrerid { get; set; }

        public virtual long? Myproduitid { get; set; }

        private int _Mysiteid;
        /// <summary>
        /// Sending site id. A new value also reloads Mysiteexp and rebuilds sites from the database
        /// without the sending site; assigning the same value again returns before any of that.
        /// Example: changing from 2 to 4 removes site 4 from the destination choices and lists site
        /// 2 again if it accepts transfers.
        /// </summary>
        public int Mysiteid
        {
            get { return _Mysiteid; }
            set
            {
                if (_Mysiteid == value) return;
                _Mysiteid = value;
                RaisePropertyChanged("Mysiteid");
                // FirstOrDefault gives null when no site has this id, which leaves Mysiteexp null;
                // the detail window reloads it in that case before building its title.
                site _mysiteid = mycontext.sites.AsNoTracking().Where(x => x.siteid == Mysiteid).FirstOrDefault();
                Mysiteexp = _mysiteid;
                RaisePropertyChanged("Mysiteexp");
                // Only sites flagged istransfert are offered, ordered by ordre.
                sites = new ObservableCollection<site>(mycontext.sites.AsNoTracking().Where(x => x.siteid != Mysiteid && x.istransfert).OrderBy(x => x.ordre).ToList());
                RaisePropertyChanged("sites");
            }
        }

        public site Mysiteexp { get; set; }
        private fournisseur _SelectedFournisseur;
        public virtual long? Myfournisseurid { get; set; }

        public fournisseur SelectedFournisseur
        {
            get { return _SelectedFournisseur; }
            set
            {
                if (_SelectedFournisseur == value) return;
                _SelectedFournisseur = value;
                RaisePropertyChanged("SelectedFournisseur");
            }
        }

        private List<object> selectedmarques;
        public List<object> Selectedmarques
        {
            get
            {
                return selectedmarques;
            }

            set
            {
                if (this.selectedmarques != value)
                {
                    this.selectedmarques = value;
                    this.RaisePropertyChanged("Selectedmarques");

                }
            }
        }

        private List<object> selectedgroupes;
        public List<object> Selectedgroupes
        {
            get
            {
                return selectedgroupes;
            }

            set
            {
                if (this.selectedgroupes != value)
                {
                    this.selectedgroupes = value;
                    this.RaisePropertyChanged("Selectedgroupes");

                }
            }
        }

        private List<object> selectedrayons;
        public List<object> Selectedrayons
        {
            get
            {
                return selectedrayons;
            }

            set
            {
                if (this.selectedrayons != value)
                {
                    this.selectedrayons = value;
                    this.RaisePropertyChanged("Selectedrayons");

                }
            }
        }

        private List<object> selectedsaisons;
        public List<object> Selectedsaisons
        {
            get
            {
                return selectedsaisons;
            }

            set
            {
                if (this.selectedsaisons != value)
                {
                    this.selectedsaisons = value;
                    this.RaisePropertyChanged("Selectedsaisons");

                }
            }
        }

        private List<object> selectedfamilles;
        public List<object> Selectedfamilles
        {
            get
            {
                return selectedfamilles;
            }

            set
            {
                if (this.selectedfamilles != value)
                {
                    this.selectedfamilles = value;
                    this.RaisePropertyChanged("Selectedfamilles");

                }
            }
        }

        private List<object> selectedsousfamilles;
        public List<object> Selectedsousfamilles
        {
            get
            {
                return selectedsousfamilles;
            }

            set
            {
                if (this.selectedsousfamilles != value)
                {
                    this.selectedsousfamilles = value;
                    this.RaisePropertyChanged("Selectedsousfamilles");

                }
            }
        }

        private ObservableCollection<site> _Lookupsite;
        /// <summary>
        /// Each read runs a new query over all sites through mycontext and replaces the backing
        /// field, so a value given to the setter lasts only until the next read; an error during
        /// the query yields null.
        /// </summary>
        public ObservableCollection<site> Lookupsite
        {
            get
            {
                try
                {
                    _Lookupsite = new ObservableCollection<site>(mycontext.sites);
                    return _Lookupsite;
                }
                catch (Exception)
                {


                }


                return null;
            }


            set
            {
                _Lookupsite = value;
                RaisePropertyChanged("Lookupsite");
            }
        }

        private ObservableCollection<produit2minmaxbysite> _Lookupproduitminmaxbysite;
        /// <summary>
        /// Minimum and maximum stock rows per product variant and site, loaded when a reassort is
        /// opened or its products change; remplirauto reads the sending site's stock_min from it.
        /// </summary>
        public ObservableCollection<produit2minmaxbysite> Lookupproduitminmaxbysite
        {
            get
            {
                try
                {
                    return _Lookupproduitminmaxbysite;
                }
                catch (Exception)
                {


                }


                return null;
            }

            set
            {
                _Lookupproduitminmaxbysite = value;
                RaisePropertyChanged("Lookupproduitminmaxbysite");
            }
        }
        private ObservableCollection<site> _sites;
        /// <summary>
        /// Destination choices: every read queries the sites again, excluding the sending site and
        /// sites without istransfert, ordered by ordre. A value given to the setter is replaced on
        /// the next read.
        /// </summary>
        public ObservableCollection<site> sites
        {
            get
            {
                try
                {
                    _sites = new ObservableCollection<site>(mycontext.sites.AsNoTracking().Where(x => x.siteid != Mysiteid && x.istransfert).OrderBy(x => x.ordre).ToList());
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
                RaisePropertyChanged("sites");
            }
        }

        /// <summary>
        /// Fixed quantity that remplir writes into every matching row. It must be above 0, and
        /// remplir sets it back to 0 when it ends, whatever the outcome.
        /// </summary>
        public decimal Myqteremplir { get; set; }

        public vproduitstock SelectedProduct { get; set; }
        private ObservableCollection<vproduitstock> _LookUpproduits;
        /// <summary>
        /// Products picked in the filter dialog and filled by SetProduitfiltrer; Consultertc adds
        /// detail rows for those the reassort does not have yet.
        /// </summary>
        public ObservableCollection<vproduitstock> LookUpproduits
        {
            get { return _LookUpproduits; }
            set
            {
                if (_LookUpproduits == value) return;
                _LookUpproduits = value;
                RaisePropertyChanged("LookUpproduits");
            }
        }

        [Command]
        public void Print(object obj)
        {


        }

        public virtual DateTime? Mydatelivraison { get; set; }
        /// <summary>
        /// Removes this view's entry from the default menu by its id. It does not close the window,
        /// and any error from the removal is ignored.
        /// </summary>
        public void MyClose(object obj)
        {
            try
            {
                DevAVDbViewModel.DefaultMenu.RemoveByid("reassorttcView");
            }
            catch (Exception)
            {

            }




        }

        /// <summary>
        /// Index of the stock-type combo, stored as typestockid. With 0, sending stock comes from
        /// the available-stock statistics and the grid checks quantities; any other value takes
        /// variants from the product view with zero stock.
        /// </summary>
        public int SelectedMode0Index { get; set; }
        /// <summary>
        /// Index of the mode combo, stored as modeid; with 1, the fills respect the sending site's
        /// minimum stock.
        /// </summary>
        public int SelectedModeIndex { get; set; }

        public void afficherreassort()
        {


        }


        /// <summary>
        /// Adds missing detail rows for the filtered products and reloads the pivot grid. A product
        /// already in the reassort is skipped, and each new product gets one row per selected
        /// destination. Afterwards the per-variant rows are cleared, so the next fill regenerates
        /// them for the new product set, and the min/max rows are reloaded.
        /// </summary>
        public void Consultertc()
        {
            try
            {
                // Read before the insert so that products already in the reassort can be
                // recognised; it is read again below once the new rows are committed.
                List<vdetreassort> listdetreassorts = mycontext.vdetreassorts.AsNoTracking().Where(x => x.reassortid == Myentity.reassortid).ToList();

                pb = new ProgressDialog();
                pb.SetProgressProprity(1, 100, false);
                pb.Show();
                pb.UpdateProgress(10);

                if (LookUpproduits != null && LookUpproduits.Any())
                {
                    // The progress range grows with the product count: 12 products give a maximum
                    // of 12 * 10 + 50 = 170.
                    pb.SetProgressProprity(1, LookUpproduits.Count * 10 + 50, false);
                    try
                    {
                        using (var db = new departmentContext())
                        {
                            try
                            {
                                // The inserts are committed together. On an error they are rolled
                                // back and a message shows, and the method still goes on to reload
                                // the grid.
                                db.Database.BeginTransaction();
                                pb.UpdateProgress(10);
                                foreach (vproduitstock item in LookUpproduits)
                                {
                                    // The match is by produitid alone, so a product present for
                                    // any destination counts as present for all of them.
                                    var MyIdDetRessort = listdetreassorts.Where(x => x.produitid == item.produitid).FirstOrDefault();
                                    if (MyIdDetRessort == null)
                                    {
                                        foreach (var ss in Selectedsites)
                                        {
                                            // (int)ss unboxes the destination id; siteexpid takes
                                            // the current sending site, not the one stored on the
                                            // reassort.
                                            db.Add(new detreassort()
                                            {
                                                reassortid = Myentity.reassortid,
                                                produitid = item.produitid,
                                                sitedestid = (int)ss,
                                                siteexpid = Mysiteid
                                            });
                                        }
                                    }

                                }

                                db.SaveChanges();
                                db.Database.CommitTransaction();
                            }
                            catch (Exception ex)
                            {
                                db.Database.RollbackTransaction();
                                DXMessageBox.Show("Erreur Enregistrement de détail ressort " + ex.Message);
                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        DXMessageBox.Show("Erreur Enregistrement de détail ressort " + ex.Message);

                    }

                }


                mygrid.DataSource = null;
                listdetreassorts = mycontext.vdetreassorts.AsNoTracking().Where(x => x.reassortid == Myentity.reassortid).ToList();
                // The backing field is replaced and the change raised by hand, which gives the
                // same notification as the setter; the rows are ordered by produitid.
                _detjournalreassorts = new ObservableCollection<vdetreassort>(listdetreassorts.OrderBy(x => x.produitid).ToList());
                RaisePropertyChanged("detjournalreassorts");

                mygrid.DataSource = detjournalreassorts;
                mygrid.RefreshData();
               

                // Assigning null and then the saved template makes the field apply its cell
                // template again for the new data; assigning the same template alone would not
                // change the property.
                var b1 = filedqtestockexp.CellTemplate;
                filedqtestockexp.CellTemplate = null;
                filedqtestockexp.CellTemplate = b1;

                // An empty collection makes the next remplir, remplirauto or remplirvendu call
                // genererdetreassorttc, so the variant rows are rebuilt for the new product list.
                detjournalreassorttcs = new ObservableCollection<detreassorttc>();

                // Min/max rows are loaded whatever the stock type, as when an existing reassort is
                // opened; they cover the listed products for the destination sites and the sending
                // site.
                var distinctprod = detjournalreassorts.Select(x => x.produitid).Distinct();
                var distinctsite = detjournalreassorts.Select(x => x.sitedestid).Distinct();
                this.Lookupproduitminmaxbysite = new ObservableCollection<produit2minmaxbysite>(mycontext.produit2minmaxbysites.AsNoTracking().Where(x => distinctprod.Contains(x.produitid) && (distinctsite.Contains(x.siteid)||x.siteid==Mysiteid )));


                pb.UpdateProgress(10);
            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);

            }
            finally
            {if (pb != null)
                    pb.Close();
            }
        }

        /// <summary>
        /// Replaces LookUpproduits with a new collection built from the given list. With null, the
        /// ObservableCollection constructor throws ArgumentNullException, which is caught, so the
        /// previous product list stays.
        /// </summary>
        public void SetProduitfiltrer(List<vproduitstock> lsprod = null)
        {
            try
            {
                LookUpproduits = new ObservableCollection<vproduitstock>(lsprod);
            }
            catch (Exception)
            {

            }
        }

        public void SetProduitidfiltrer(long? prodid = null)
        {
            try
            {
                this.Myproduitfiltrerid = prodid;
            }
            catch (Exception)
            {

            }
        }


        private ObservableCollection<vdetreassort> _detjournalreassorts;
        /// <summary>
        /// Detail rows (vdetreassort) of the current reassort, one per product and destination,
        /// shown in the pivot grid. Several methods set the backing field and raise the change by
        /// hand instead of going through this setter.
        /// </summary>
        public ObservableCollection<vdetreassort> detjournalreassorts

        {

            get
            {
                try
                {
                    return _detjournalreassorts;
                }
                catch (Exception)
                {


                }


                return null;
            }


            set
            {
                _detjournalreassorts = value;
                RaisePropertyChanged("detjournalreassorts");
            }

        }

        private ObservableCollection<detreassorttc> _detjournalreassorttcs;
        /// <summary>
        /// Per-variant transfer rows, one per product variant and destination. The fills change
        /// their qtetrans in memory and Savedetreassorttc writes them back; an empty collection
        /// means they still have to be generated.
        /// </summary>
        public ObservableCollection<detreassorttc> detjournalreassorttcs

        {

            get
            {
                try
                {
                    return _detjournalreassorttcs;
                }
                catch (Exception)
                {


                }


                return null;
            }


            set
            {
                _detjournalreassorttcs = value;
                RaisePropertyChanged("detjournalreassorttcs");
            }

        }

        private List<vdetreassort> _detjournalreassorts2;
        /// <summary>
        /// Detail rows of the product picked by double-click in the pivot grid, for the detail
        /// window that shares this DataContext.
        /// </summary>
        public List<vdetreassort> detjournalreassorts2

        {

            get
            {
                try
                {
                    return _detjournalreassorts2;
                }
                catch (Exception)
                {


                }


                return null;
            }


            set
            {
                _detjournalreassorts2 = value;
                RaisePropertyChanged("detjournalreassorts2");
            }

        }
        /// <summary>
        /// Starts with no reassort, so the first save creates one. The display mode decides which
        /// totals are computed: 1 gives entries only, 2 exits only, 3 both, and any other value
        /// neither.
        /// </summary>
        public reassorttcView()
        {
            try
            {
                this.InitializeComponent();
                DataContext = this;

                Myentity = null;

                this.IsShowEntrer = mydbinit.modeaffichagereassort == 1 || mydbinit.modeaffichagereassort == 3;
                this.IsShowSortie = mydbinit.modeaffichagereassort == 2 || mydbinit.modeaffichagereassort == 3;

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }


        }

        /// <summary>
        /// Opens an existing reassort when one is given; a null argument leaves Myentity null, as
        /// in the parameterless constructor.
        /// </summary>
        public reassorttcView(reassort _Myentity = null)
        {

            try
            {
                this.InitializeComponent();

                DataContext = this;
                if (_Myentity != null)
                {
                    Myentity = _Myentity;
                }

                this.IsShowEntrer = mydbinit.modeaffichagereassort == 1 || mydbinit.modeaffichagereassort == 3;
                this.IsShowSortie = mydbinit.modeaffichagereassort == 2 || mydbinit.modeaffichagereassort == 3;

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

        }


        /// <summary>
        /// Puts the form into the state of the reassort being edited, or into defaults for a new
        /// one. For an existing reassort it sets the sending site, restores the destination list
        /// from the stored comma string, loads the detail, variant and min/max rows, and restores
        /// both combos. For a new one it takes mydbinit.mysite as sender and, when the
        /// configuration holds a site1id entry, preselects that site as the only destination.
        /// mygrid_Loaded calls this method too, so it can run more than once.
        /// </summary>
        private void ReassorttcView_Loaded(object sender, RoutedEventArgs e)
        {

            try
            {
                isloading = true;
                if (Myentity != null)
                {
                    // Setting Mysiteid first rebuilds sites, which the destination lookups below
                    // rely on.
                    Mysiteid = Myentity.siteexpid;


                    this.looksitedest.ItemsSource = this.sites.Where(x => x.siteid != Mysiteid).ToList();
                    // Destinations are matched against the whole ids of the stored comma list.
                    List<site> mysite = this.sites.Where(x => Myentity.sitedestid.Split(',').Contains(x.siteid.ToString())).ToList();
                    // ll keeps only the ids still present in sites, so a stored destination that
                    // lost istransfert or is now the sender drops out of the selection.
                    List<object> ll = new List<object>();
                    foreach (site s in mysite)
                    {
                        ll.Add(s.siteid);
                    }

                    Selectedsites = ll;

                    RaisePropertyChanged("Mysiteid");
                    RaisePropertyChanged("Selectedsites");
                    _detjournalreassorts = new ObservableCollection<vdetreassort>(mycontext.vdetreassorts.Where(x => x.reassortid == Myentity.reassortid).ToList().OrderBy(x => x.produitid));
                    RaisePropertyChanged("detjournalreassorts");


                    // Rows come from detreassorttc.GetInfo over the stored rows and are ordered by
                    // the ordree of their produit2.
                    _detjournalreassorttcs = new ObservableCollection<detreassorttc>(detreassorttc.GetInfo(mycontext.detreassorttcs.Where(x => x.reassortid == Myentity.reassortid)).OrderBy(x => x.produit2.ordree));
                    RaisePropertyChanged("detjournalreassorttcs");


                    this.SelectedMode0Index = Myentity.typestockid;
                    this.SelectedModeIndex = Myentity.modeid;

                    this.looksitedest.EditValue = Selectedsites;
                    looksitedest.RefreshData();
                    RaisePropertyChanged("SelectedMode0Index");
                    RaisePropertyChanged("SelectedModeIndex");
                    this.comboBox0.SelectedIndex = Myentity.typestockid;

                    this.comboBox1.SelectedIndex = Myentity.modeid;

                    var distinctprod = detjournalreassorts.Select(x => x.produitid).Distinct();
                    var distinctsite = detjournalreassorts.Select(x => x.sitedestid).Distinct();
                    this.Lookupproduitminmaxbysite = new ObservableCollection<produit2minmaxbysite>(mycontext.produit2minmaxbysites.Where(x => distinctprod.Contains(x.produitid) && (distinctsite.Contains(x.siteid) || x.siteid == Mysiteid)));




                }
                else
                {

                    // The sender defaults to mydbinit.mysite.
                    Mysiteid = mydbinit.mysite.siteid;

                    RaisePropertyChanged("Mysiteid");
                    // The configured paramintvalue is looked up in sites, so it is found only if
                    // it is a transfer site other than the sender; otherwise mysite is null, and
                    // the resulting exception ends the load with a message.
                    defaultconfig mydef = mydbinit.mydefaultconfigs.Where(x => x.paramstringname == "site1id").FirstOrDefault();
                    if (mydef != null)
                    {
                        site mysite = sites.Where(x => x.siteid == mydef.paramintvalue).FirstOrDefault();
                        this.Selectedsites = new List<object> { mysite.siteid };
                        RaisePropertyChanged("Selectedsites");
                    }


                }



                isloading = false;
            }
            catch (Exception ex)
            {

                System.Windows.MessageBox.Show(ex.Message);
            }










        }


        private void bsave_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                createreassort();

            }
            catch (Exception)
            {


            }


        }

        /// <summary>
        /// Saves the reassort header. It needs a sending site and at least one destination, and
        /// does nothing for a confirmed reassort. A new reassort is inserted with the current time.
        /// An existing one is rewritten only when its destinations, mode or stock type changed, and
        /// then all its detreassort rows are deleted, so the products have to be filtered in again.
        /// </summary>
        private void createreassort()
        {
            try
            {
                if (Mysiteid <= 0)
                {
                    DXMessageBox.Show("Erreur , Site Expediteur Obligatoire");
                    return;
                }
                if (Selectedsites == null || !Selectedsites.Any())
                {
                    DXMessageBox.Show("Erreur , Sites Destinateurs Vide");
                    return;
                }
                if (Myentity != null && Myentity.confirme) return;
                bool isnew = Myentity == null;
                bool hasmodification = false;
                if (Myentity != null)
                {
                    // Destinations are compared as the joined string, so the same sites picked in
                    // another order count as a change: "5,3" differs from "3,5".
                    if (Myentity.sitedestid != string.Join(",", this.selectedsites) || Myentity.modeid != SelectedModeIndex || Myentity.typestockid != SelectedMode0Index)
                    {
                        hasmodification = true;
                    }
                }

                using (var dd = new departmentContext())
                {
                    try
                    {
                        if (isnew)
                        {
                            // string.Join writes the boxed ids in list order, for example 3 and 5
                            // give "3,5", the form the loader splits on commas.
                            var vv = dd.reassorts.Add(new reassort()
                            {
                                datereassort = DateTime.Now,
                                siteexpid = Mysiteid,
                                sitedestid = string.Join(",", this.selectedsites),
                                modeid = SelectedModeIndex,
                                typestockid = SelectedMode0Index
                            });
                            dd.SaveChanges();
                            // SaveChanges filled in the generated key, so Myentity now carries the
                            // new reassortid that the detail actions use.
                            Myentity = vv.Entity;
                        }
                        else if (hasmodification)
                        {
                            Myentity.siteexpid = Mysiteid;
                            Myentity.sitedestid = string.Join(",", this.selectedsites);
                            Myentity.modeid = SelectedModeIndex;
                            Myentity.typestockid = SelectedMode0Index;
                            // Myentity was not loaded by this context, so it is attached and
                            // marked Modified, which updates all of its columns.
                            dd.reassorts.Attach(Myentity);
                            dd.Entry(Myentity).State = EntityState.Modified;
                            dd.SaveChanges();

                            // Only detreassort rows are removed here; detreassorttcs rows and the
                            // in-memory collections stay as they were.
                            List<detreassort> mydet = dd.detreassorts.Where(x => x.reassortid == Myentity.reassortid).ToList();
                            dd.detreassorts.RemoveRange(mydet);
                            dd.SaveChanges();
                        }
                    }
                    catch (Exception ex)
                    {
                        DXMessageBox.Show(ex.Message);


                    }
                }





            }
            catch (Exception)
            {


            }

        }

        /// <summary>
        /// Needs a saved reassort. The filter dialog receives this view and uses it as DataContext;
        /// when it closes with a true result, Consultertc adds the chosen products.
        /// </summary>
        private void btnfiltre_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Myentity == null) return;

                var f = new produitstockshowView(this) { DataContext = this };
                var i = f.ShowDialog();
                if (i.HasValue && i.Value)
                {
                    this.Consultertc();
                }



            }
            catch (Exception)
            {


            }

        }

        private void Fitre_Closed(object sender, EventArgs e)
        {

        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }

        private void gridControl_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        private void TableView_CustomCellAppearance(object sender, CustomCellAppearanceEventArgs e)
        {


        }

        /// <summary>
        /// Checks the per-destination columns qtetrans2 to qtetrans5 only when the stock type is 0:
        /// the entered value plus the other three must not exceed the row's qtestock. Example:
        /// qtestock 10 with qtetrans3 = 2, qtetrans4 = 3 and qtetrans5 = 0 accepts 5 in qtetrans2
        /// (total 10) but rejects 6 (total 11) as a critical error.
        /// </summary>
        private void TableView_ValidateCell(object sender, GridCellValidationEventArgs e)
        {

            try
            {
                if (comboBox0.SelectedIndex > 0) return;
                if (!e.Column.FieldName.StartsWith("qtetrans") || e.Column.FieldName == "qtetrans") return;

                // A null cell value, or a row that is not a journalproduit, throws here; the catch
                // then leaves the cell valid.
                var CurrentValue = (decimal)e.CellValue;
                journalproduit row = (journalproduit)e.Row;
                var qtestock = row.qtestock;
                decimal cumul=0;
                switch (e.Column.FieldName)
                {
                    case "qtetrans2":
                        
                        // e.Value is the value being entered, while the row still holds the
                        // current values of the other three columns.
                        cumul = Convert.ToDecimal(e.Value) + row.qtetrans3 + row.qtetrans4 + row.qtetrans5;
                        break;
                    case "qtetrans3":
                         cumul = Convert.ToDecimal(e.Value) + row.qtetrans2 + row.qtetrans4 + row.qtetrans5;
                        break;
                    case "qtetrans4":
                        cumul = Convert.ToDecimal(e.Value) + row.qtetrans3 + row.qtetrans2 + row.qtetrans5;
                        break;
                    case "qtetrans5":

                        cumul = Convert.ToDecimal(e.Value)
     + row.qtetrans3 + row.qtetrans4 + row.qtetrans2;
                        break;
                }
                if (cumul <= qtestock) return;

                e.IsValid = false;
                e.ErrorType = DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical;
                e.ErrorContent = "Qte non valide";



            }
            catch (Exception)
            {


            }


        }

        private void btconfig_Click(object sender, RoutedEventArgs e)
        {


        }

        /// <summary>
        /// When the window this handler is attached to closes, the column setup is loaded again.
        /// </summary>
        private void Cc_Closed(object sender, EventArgs e)
        {
            try
            {
                loadcolumns();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Finds the first saved master view for "reassortView" and builds a query over its detail
        /// rows ordered by ordree; it returns early when there is no such view.
        /// </summary>
        private void loadcolumns()
        {
            try
            {
                List<masterview> ll = mydbinit.GetListMasterview("reassortView", mycontext);
                if (ll == null || !ll.Any()) return;

                    int MyViewid = ll.FirstOrDefault().masterviewid;
                    var ll2 = mycontext.masterviewdets.AsNoTracking().Where(x => x.masterviewid == MyViewid).OrderBy(x => x.ordree);
              

            }
            catch (Exception)
            {

            }
        }

        private void bafficher_Click(object sender, RoutedEventArgs e)
        {
        }

        private void bremplir_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                remplir();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Writes Myqteremplir as the quantity to transfer into every variant row that matches the
        /// filter, then saves and reloads. With a produitid, only that product's rows change
        /// whatever siteid is; without one, siteid limits the change to one destination, and with
        /// neither, all rows change. Rows are visited by destination ordre, then by product, and
        /// the variant rows are generated first when there are none yet.
        /// </summary>
        public void remplir(long? produitid = null, int? siteid = null)
        {

            try
            {
                // A confirmed reassort cannot be filled. A null Myentity throws here, and the
                // catch below shows the message.
                if (Myentity.confirme) return;

                pb = new ProgressDialog();
                pb.Show();

                // This check comes after the dialog is shown; the finally block closes the dialog
                // and resets the quantity.
                if (Myqteremplir <= 0)
                {
                    DXMessageBox.Show("Qte non valide");
                    return;
                }
                if (Mysiteid == 0 || Selectedsites == null || !Selectedsites.Any()) return;
                pb.SetProgressProprity(1, mycalcul.Count(detjournalreassorts.Where(x => produitid == null ? (siteid == null || x.sitedestid == siteid) : x.produitid == produitid)) + 20, false);
                if (mycalcul.Count(detjournalreassorttcs) == 0)
                {
                    genererdetreassorttc(produitid);
                }


                decimal donne;
                donne = 0;



                mygrid.DataSource = null;
                int nbproduitgenerer = mycalcul.Count(detjournalreassorttcs) + 10;
                pb.SetProgressProprity(1, nbproduitgenerer, false);
                pb.Show();
                pb.UpdateProgress(10);


                int k = 1;
                bool showmess = true;


                foreach (detreassorttc dd in detjournalreassorttcs.Where(x => produitid == null ? (siteid == null || x.sitedestid == siteid) : x.produitid == produitid).OrderBy(x => x.sitedest.ordre).ThenBy(x => x.produitid))
                {
                    // def is the first row for the same variant and destination, which is normally
                    // dd itself.
                    var def = detjournalreassorttcs.Where(x => x.produit2id == dd.produit2id && x.sitedestid == dd.sitedestid).FirstOrDefault();
                    var def2 = def.qtetrans;
                    donne = Myqteremplir;
                    // The check uses the total already planned for the variant over all
                    // destinations, before this row's new value is written. Example: sending stock
                    // 20, minimum 5 and 16 already planned give diff 4, which is below 5, so the
                    // alert appears.
                    var sum3 = detjournalreassorttcs.Where(x => x.produit2id == dd.produit2id).Sum(x => x.qtetrans);
                    var stockmin = detjournalreassorttcs.Where(x => x.produit2id == dd.produit2id).FirstOrDefault().stockexpmin;
                    var diff = detjournalreassorttcs.Where(x => x.produit2id == dd.produit2id).FirstOrDefault().qtestockexp - sum3;
                    // The alert shows at most once per call. Answering No returns at once, leaving
                    // the rows already changed in memory but not saved; Yes lets the rest of the
                    // loop run without asking again.
                    if (this.SelectedModeIndex == 1 && diff < stockmin && showmess)
                    {
                        if (Pretty.PrettyMessageBox.Show("Alert",
                       "La Somme de quantité transférée est supérieure au stock minimal d'expéditeur !! Voulez-vous contenir",
                       Pretty.ImageOptions.Exclamation,
                       Pretty.ButtonOptions.YesNo) == Pretty.MessageBoxResults.No) return;

                        showmess = false;
                    }


                    def.qtetrans = donne;


                    pb.UpdateProgress(k);
                    k = k + 1;



                }





                // Once bindings are told to reread the rows, Savedetreassorttc rewrites them in
                // the database with the same product and site filter, and Refresh reloads the
                // grid.
                RaisePropertyChanged("detjournalreassorttcs");
                Savedetreassorttc(produitid, siteid);
                Refresh();
                pb.UpdateProgress(10);
                this.Moderemplissage = 0;



            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);
            }
            finally
            {
                Myqteremplir = 0;
                RaisePropertyChanged("Myqteremplir");

                if (pb != null)
                    pb.Close();
            }




        }

        private void bremplirauto_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                remplirauto();
            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);


            }

        }

        /// <summary>
        /// Splits each variant's available sending stock over the selected destinations. For each
        /// product, it takes the variant rows of the first selected destination and computes what
        /// can be sent. That is the sending stock, less the sending site's minimum when the mode is
        /// 1 and a min/max row exists. The share is then written into each destination's row for
        /// that variant.
        /// </summary>
        public void remplirauto(long? produitid = null, int? siteid = null)
        {
            if (Myentity.confirme) return;
            try
            {
                pb = new ProgressDialog();
                pb.Show();
                if (Mysiteid == 0 || Selectedsites == null || !Selectedsites.Any()) return;
                decimal donne;
                donne = 0;
                pb.SetProgressProprity(1, mycalcul.Count(detjournalreassorts) + 20, false);
                if (detjournalreassorttcs.Count() == 0)
                {
                    genererdetreassorttc();
                }




                // ll2 holds the destination sites that get a share, limited to siteid when it is
                // given; ll1 holds the products to handle, limited to produitid when it is given.
                var ll2 = detjournalreassorttcs.Where(x => siteid == null || x.sitedestid == siteid).Select(x => x.sitedest).Distinct();
                var ll1 = detjournalreassorttcs.Where(x => produitid == null || x.produitid == produitid).Select(x => x.produitid).Distinct();
                int nbproduitgenerer = mycalcul.Count(ll1) * 10 + mycalcul.Count(detjournalreassorts) + 10;

                pb.SetProgressProprity(1, nbproduitgenerer, false);
                pb.Show();
                pb.UpdateProgress(10);
                int nn1 = 1;
                decimal sr = -1;



                foreach (long myproduitid in ll1)
                {
                    int reste = 0;
                    // Each variant of the product is visited once, through its row for the first
                    // selected destination; the rows of the other destinations are reached by site
                    // in the inner loop.
                    foreach (detreassorttc dd in detjournalreassorttcs.Where(x => x.sitedestid == (int)Selectedsites.FirstOrDefault() && x.produitid == myproduitid))
                    {
                        var def = detjournalreassorttcs.Where(x => x.produit2id == dd.produit2id && x.sitedestid == dd.sitedestid).FirstOrDefault();


                        if (SelectedModeIndex == 1 && this.Lookupproduitminmaxbysite.Where(x => x.produit2id == dd.produit2id && x.siteid == Mysiteid).FirstOrDefault() != null)
                        {
                            var minstock = this.Lookupproduitminmaxbysite.Where(x => x.produit2id == dd.produit2id && x.siteid == Mysiteid).FirstOrDefault().stock_min;
                            // sr is negative when the sending stock is below the minimum, and the
                            // shares are then negative as well.
                            sr = def.qtestockexp - minstock;
                        }
                        else
                        {
                            sr = def.qtestockexp;
                        }


                        // The share is the truncated quotient, and the remainder goes to the first
                        // site in ordre order. Example: sr = 10 over 3 destinations gives reste 1
                        // and donne 3, so the sites get 4, 3 and 3, which add back to 10.
                        if (Selectedsites.Count() > 1)
                        {
                            reste = Convert.ToInt32(sr % Selectedsites.Count());
                            donne = (int)((double)sr / Selectedsites.Count());
                        }
                        else
                        {
                            donne = sr;
                        }


                        int kk = 0;
                        foreach (int site in ll2.OrderBy(x => x.ordre).Select(x => x.siteid).Distinct())
                        {
                            // Generation makes one row per variant and selected destination; that
                            // row is the one found here.
                            var def2 = detjournalreassorttcs.Where(x => x.produit2id == dd.produit2id && x.sitedestid == site).FirstOrDefault();
                            if (kk == 0)
                                def2.qtetrans = donne + reste;
                            else def2.qtetrans = donne;


                            kk = kk + 1;

                        }


                    }
                    pb.UpdateProgress(nn1 * 10);
                    nn1 = nn1 + 1;
                }









                RaisePropertyChanged("detjournalreassorttcs");
                Savedetreassorttc(produitid, siteid);
                Refresh();
                pb.UpdateProgress(10);
                Moderemplissage = 0;






            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);

            }
            finally
            {

                if (pb != null)
                    pb.Close();
            }


        }

        /// <summary>
        /// Reloads the detail rows of the current reassort through mycontext and binds the pivot
        /// grid to them again. Without a reassort it does nothing, and errors are ignored.
        /// </summary>
        public void Refresh()
        {
            try
            {
                if (Myentity == null)
                    return;
                _detjournalreassorts = new ObservableCollection<vdetreassort>(mycontext.vdetreassorts.Where(x => x.reassortid == Myentity.reassortid).ToList().OrderBy(x => x.produitid));
                RaisePropertyChanged("detjournalreassorts");
                mygrid.DataSource = null;
                mygrid.DataSource = detjournalreassorts;
                mygrid.RefreshData();



            }
            catch (Exception)
            {


            }

        }


        /// <summary>
        /// Turns the planned quantities into transfer vouchers. It totals qtetrans per destination
        /// and shows only destinations with a positive total in the confirmation dialog. Each
        /// destination selected there gets one voucher, with a line for every variant whose
        /// quantity is above 0. The reassort is marked confirmed in the same transaction, so either
        /// all vouchers and the flag are stored or none of them is.
        /// </summary>
        private void bgtransfert_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                if (Mysiteid == 0 || Selectedsites == null || !Selectedsites.Any()) return;
                if (Myentity.confirme) return;
                if (DXMessageBox.Show("Confirmation", "Voulez vous générer bon transfert ?", MessageBoxButton.YesNo) == MessageBoxResult.No) return;


                DbSet<detreassorttc> db = this.mycontext.detreassorttcs;


                // Example: rows of 4 and 0 for site 3 and a row of 0 for site 7 give a single
                // entry for site 3 with quantity 4; site 7 is left out.
                var ff = detjournalreassorttcs.GroupBy(x => x.sitedestid).Select(x => new { mysite = x.FirstOrDefault().sitedest, siteid = x.FirstOrDefault().sitedest.siteid, qte = x.Sum(j => j.qtetrans) }).Where(x => x.qte > 0).ToList().Select(l1 => new detreassort()
                {
                    sitedest = l1.mysite,
                    qtetrans = l1.qte,
                    sitedestid = l1.siteid
                }).ToList();


                RaisePropertyChanged("Bontransfertdate");
                confirmationreassort cc = new confirmationreassort();
                cc.DataContext = this;

                cc.griddet.ItemsSource = ff;
                cc.mydate.EditValue = System.DateTime.Now.Date;
                var ss = cc.ShowDialog();
                if (ss.HasValue && ss.Value)
                {

                    // Accepting with no destination selected writes nothing and leaves the
                    // reassort open.
                    if (cc.griddet.SelectedItems.Count == 0) return;
                    Bontransfertdate = cc.mydate.DateTime;
                    pb = new ProgressDialog();
                    pb.Show();
                    pb.SetProgressProprity(1, 100, false);
                    using (var mm = new departmentContext())
                    {


                        try
                        {
                            // Returns before the transaction starts when there is no reassort or
                            // it is already confirmed.
                            if (Myentity == null || Myentity.confirme)
                            {
                                return;

                            }

                            mm.Database.BeginTransaction();
                            pb.UpdateProgress((selectedsites.Count) * 10 + 20);
                            int n = 10;
                            foreach (detreassort zz in cc.griddet.SelectedItems)
                            {


                                int siteid = zz.sitedestid;
                                // Each voucher starts in state 1 and takes its number from
                                // bontransfert.Getnumber, called with the voucher set, the current
                                // year and the sending site. It is saved at once so that its
                                // generated id can go on the lines.
                                bontransfert newbontransf = new bontransfert()
                                {
                                    siteid = Mysiteid,
                                    siterecepteurid = siteid,
                                    datedebut = DateTime.Now,
                                    datefin = DateTime.Now,
                                    bontransfertdate = Bontransfertdate,
                                    bontransfertnumero = bontransfert.Getnumber(mm.bontransferts, DateTime.Now.Year, Mysiteid),
                                    etatbontransfertid = 1
                                };
                                mm.bontransferts.Add(newbontransf);
                                mm.SaveChanges();

                                // Line order numbers restart at 1 for each voucher.
                                int k = 1;

                                foreach (detreassorttc d2 in detjournalreassorttcs.Where(x => x.sitedestid == siteid))
                                {

                                    if (d2.qtetrans <= 0) continue;
                                    mm.detbontransferts.Add(new detbontransfert()
                                    {
                                        bontransfertid = newbontransf.bontransfertid,
                                        produitid = d2.produitid,
                                        produit2id = d2.produit2id,
                                        date = Bontransfertdate,
                                        qte = d2.qtetrans,
                                        qteecart = 0,
                                        qteenvoi = d2.qtetrans,
                                        qterecu = 0,
                                        siteid = newbontransf.siteid,
                                        siterecepteurid = newbontransf.siterecepteurid,
                                        etatbontransfertid = (int)newbontransf.etatbontransfertid,
                                        ordre = k
                                    });
                                    k++;


                                }
                                mm.SaveChanges();
                                pb.UpdateProgress(n);
                                n = n + 10;

                            }

                            // The confirmation flag is set with raw SQL inside the same
                            // transaction; ExecuteSqlRaw sends reassortid as a parameter for {0}.
                            string query = "update  reassorts set confirme = true  where reassortid ={0}";


                            mm.Database.ExecuteSqlRaw(query, Myentity.reassortid);
                            mm.Database.CommitTransaction();
                            pb.UpdateProgress(10);




                        }
                        catch (Exception ex)
                        {

                            // Rolling back drops every voucher of this run; the rethrow reaches
                            // the outer catch, which shows the message.
                            mm.Database.RollbackTransaction();
                            throw;


                        }
                    }
                    // Reached only after the commit, since the catch above rethrows after the
                    // rollback.
                    DXMessageBox.Show("Operation effctuée  avec sussés");
                    // The in-memory flag now matches the database, so the fill and save methods
                    // return at once; MyClose then removes the menu entry.
                    Myentity.confirme = true;
                    MyClose(null);


                }


            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
            finally
            {

                if (pb != null)
                    pb.Close();
            }

        }


        /// <summary>
        /// Sets each matching row's quantity to transfer to its exit quantity (qtesortie) for that
        /// destination, using the same product and site filter as remplir, then saves and reloads.
        /// When exits were not computed because IsShowSortie is false, qtesortie is 0 and so is the
        /// result.
        /// </summary>
        public void remplirvendu(long? produitid = null, int? siteid = null)
        {
            try
            {
                if (Myentity.confirme) return;

                pb = new ProgressDialog();
                pb.Show();
                if (Mysiteid == 0 || Selectedsites == null || !Selectedsites.Any()) return;
                // Generation here always covers all products, even when a produitid is given.
                if (detjournalreassorttcs.Count() == 0)
                {
                    genererdetreassorttc();
                }

                int nbproduitgenerer = (mycalcul.Count(detjournalreassorttcs.Where(x => produitid == null ? (siteid == null || x.sitedestid == siteid) : x.produitid == produitid)) + mycalcul.Count(detjournalreassorts.Where(x => produitid == null ? (siteid == null || x.sitedestid == siteid) : x.produitid == produitid))) + 10;
                pb.SetProgressProprity(1, nbproduitgenerer, false);
                pb.UpdateProgress(10);
                int n = 1;
                foreach (var d in detjournalreassorttcs.Where(x => produitid == null ? (siteid == null || x.sitedestid == siteid) : x.produitid == produitid).OrderBy(x => x.sitedest.ordre).ThenBy(x => x.produitid))
                {
                    d.qtetrans = d.qtesortie;


                    pb.UpdateProgress(n);
                    n = n + 1;

                }

                mygrid.DataSource = null;
                RaisePropertyChanged("detjournalreassorttcs");
                Savedetreassorttc(produitid, siteid);
                Refresh();
                pb.UpdateProgress(10);
                Moderemplissage = 0;







            }
            catch (Exception ex)
            {


                DXMessageBox.Show(ex.Message);
            }
            finally
            {
                if (pb != null)
                    pb.Close();
            }




        }

        private void bremplirvendu_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                remplirvendu();
            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);


            }

        }

        private void brefresh_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Refresh();
            }
            catch (Exception)
            {


            }


        }

        private void bclose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception)
            {


            }


        }

        private void bprint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Print(null);
            }
            catch (Exception)
            {


            }


        }

        private void mygrid_CustomCellAppearance(object sender, PivotCustomCellAppearanceEventArgs e)
        {
            try
            {
                if (e.RowField != null && e.RowField.Name == "filedqtestockexp")
                {
                    var greenBrush = (Color)ColorConverter.ConvertFromString("Red");
                }
            }
            catch (Exception)
            {


            }

        }

        private void mygrid_CustomValueAppearance(object sender, PivotCustomValueAppearanceEventArgs e)
        {

        }

        /// <summary>
        /// Replaces the stored variant rows of the reassort with the in-memory ones, in one
        /// transaction: one delete, narrowed by product and/or destination when given, then an
        /// insert of the matching rows. Nothing happens when the reassort has no detail rows, and
        /// the shared progress dialog is closed when the method ends.
        /// </summary>
        public void Savedetreassorttc(long? produitid = null, int? sitedestid = null)
        {

            try
            {
                if (mycalcul.Count(detjournalreassorts) > 0)
                {
                    try
                    {
                        // The optional clauses only add the placeholders {1} and {2}; all three
                        // values are always passed, with 0 for a missing id. Example: produitid 42
                        // alone gives a delete on reassortid={0} and produitid={1}.
                        string mywhere = " ";
                        if (produitid != null) mywhere = mywhere + "  and produitid={1}";
                        string mywhere2 = " ";
                        if (sitedestid != null) mywhere2 = mywhere2 + "  and sitedestid = {2}";
                        string query = "delete from detreassorttcs where reassortid={0}" + mywhere + mywhere2;
                        using (var ww = new departmentContext())
                        {

                            try
                            {
                                var iddetreassorttc = detjournalreassorttcs.ToList();
                                // The reinsert is narrowed like the delete: to the product, and
                                // to the site when one is given too.
                                if (produitid != null)
                                {
                                    iddetreassorttc = detjournalreassorttcs.Where(x => x.produitid == produitid && (sitedestid == null || x.sitedestid == sitedestid)).ToList();
                                }


                                ww.Database.BeginTransaction();
                                ww.Database.ExecuteSqlRaw(query, Myentity.reassortid, produitid ?? 0, sitedestid ?? 0);
                                foreach (detreassorttc ii in iddetreassorttc)
                                {
                                    // Each row is copied into a new entity for this context, and
                                    // siteexpid always takes the current sending site.
                                    ww.detreassorttcs.Add(new detreassorttc()
                                    {
                                        reassortid = Myentity.reassortid,
                                        produitid = ii.produitid,
                                        produit2id = ii.produit2id,
                                        qtetrans = ii.qtetrans,
                                        qtestockdest = ii.qtestockdest,
                                        qteentree = ii.qteentree,
                                        qtesortie = ii.qtesortie,
                                        sitedestid = ii.sitedestid,
                                        siteexpid = Mysiteid,
                                        qtestockexp = ii.qtestockexp,
                                        ordree=ii.ordree
                                    });


                                }
                                ww.SaveChanges();
                                ww.Database.CommitTransaction();

                            }
                            catch (Exception ex)
                            {
                                ww.Database.RollbackTransaction();
                                DXMessageBox.Show("Erreur Enregistrement de détail ressort " + ex.Message);

                            }

                        }
                    }
                    catch (Exception ex)
                    {

                        DXMessageBox.Show("Erreur Enregistrement de détail ressort " + ex.Message);


                    }



                }



            }
            catch (Exception ex)
            {
                DXMessageBox.Show("Erreur Enregistrement de détail ressort " + ex.Message);
            }
            finally
            {
                if (pb != null)
                    pb.Close();
            }

        }

        /// <summary>
        /// Builds the per-variant rows of the reassort, for all products or only for one, and
        /// stores them. It lists the variants of the products in the detail rows together with
        /// their sending stock. For each selected destination it then joins in that site's stock
        /// and, when the display mode asks for them, its entries and exits over the period. The
        /// result goes into detjournalreassorttcs and is inserted into detreassorttcs.
        /// </summary>
        private void genererdetreassorttc(long? produitid = null)
        {

            try
            {
                var datedebutdd = datedebut;
                if (datedebut.HasValue)
                    datedebutdd = datedebut.Value.Date;
                var datefindd = datefin;
                if (datefin.HasValue)
                    datefindd = datefin.Value.Date;


                List<detreassorttc> l = new List<detreassorttc>();

                int k = 1;
                pb.UpdateProgress(10);
                var distinctprod = detjournalreassorts.Where(x => produitid == null || x.produitid == produitid).Select(x => x.produitid).Distinct();
                // Stock type 0 takes the variants, with stock and minimum at the sending site,
                // from the available-stock statistics; any other type takes every variant of the
                // products from produitctviews, with sending stock and minimum set to 0.
                if (this.SelectedMode0Index == 0)
                {
                    // Only variants that have a statistics row for the sending site are listed.
                    l = mycontext.stat_stockprod2disponibles.AsNoTracking().Where(x => x.siteid == Mysiteid && (produitid == null ?
                    distinctprod.Contains(x.produitid) : x.produitid == produitid)).ToList().Select(l1 => new detreassorttc()
                    {
                        produitid = l1.produitid,
                        produit2id = l1.produit2id,
                        qteentree = 0,
                        qtesortie = 0,
                        qtestockexp = l1.qtestock,
                        qtestockdest = 0,
                        siteexpid = Mysiteid,
                        reassortid = Myentity.reassortid,
                        qtetrans = 0,
                        ordree = l1.ordree,
                        stockexpmin=l1.stock_min
                    }).ToList();

                }
                else
                {
                    // Rows without a produit2id are left out.
                    l = mycontext.produitctviews.AsNoTracking().Where(x => (((produitid == null) ?
                            distinctprod.Contains(x.produitid) : x.produitid == produitid) && x.produit2id != null)).ToList().Select(l2 => new detreassorttc()
                            {
                                produitid = l2.produitid,
                                produit2id = l2.produit2id,
                                qteentree = 0,
                                qtesortie = 0,
                                qtestockexp = 0,
                                qtestockdest = 0,
                                siteexpid = Mysiteid,
                                reassortid = Myentity.reassortid,
                                qtetrans = 0,
                                ordree = l2.ordree,
                                stockexpmin=0

                            }).ToList();


                }

                List<detreassorttc> ll = new List<detreassorttc>();
                List<detreassorttc> l2 = new List<detreassorttc>(l);
                int mysiteid = 0;
                var my2 = l2.Select(x => x.produit2id).Distinct().ToList();
                // Each pass gives one row per variant for one destination and adds them to ll, so
                // n variants and 3 destinations give 3n rows.
                foreach (object ss in Selectedsites)
                {
                    int ll0 = ll.Count;
                    // gg comes from sites, so a selected id is found only if it is a transfer site
                    // other than the sender.
                    var gg = sites.Where(x => x.siteid == (int)ss).FirstOrDefault();
                    var myselect2 = mycontext.stocks.AsNoTracking().Where(x => x.siteid == gg.siteid);
                    var ss2 = myselect2.Where(x => (this.SelectedModeIndex == 0 && x.qtestock <= 0)
                    || (this.SelectedModeIndex == 1 && x.qtestock <= x.produit.stock_min)
                    || true);
               

                    var q = new List<journalproduit>();
                    if (IsShowEntrer)
                    {
                        // Totals are per variant for this destination; with the display flag off
                        // the list stays empty, and the join below then gives 0.
                        q = recalculentreesortie(true, l2, (int)ss);

                    }

                    var r = new List<journalproduit>();
                    if (IsShowSortie)
                    {
                        r = recalculentreesortie(false, l2, (int)ss);

                    }
                    // Left joins on produit2id keep every variant even when the destination has no
                    // stock row, entry or exit, and each missing value becomes 0. The sending-side
                    // fields are copied from the previous pass while this destination's values are
                    // written fresh. Example: a variant with no stock row at the destination, 6 in
                    // entries and 2 in exits gets qtestockdest 0, qteentree 6 and qtesortie 2.
                    l2 = (from l1 in l2
                          join Details in ss2 on
                          l1.produit2id equals Details.produit2id into g3
                          from det2 in g3.DefaultIfEmpty()
                          join det3 in q on l1.produit2id equals det3.produit2id into g
                          from m3 in g.DefaultIfEmpty()

                          join det4 in r on l1.produit2id equals det4.produit2id into s
                          from h4 in s.DefaultIfEmpty()
                          select new detreassorttc()
                          {
                              produitid = l1.produitid,
                              produit = l1.produit,
                              produit2id = l1.produit2id,
                              produit2 = l1.produit2,
                              qtestockexp = l1.qtestockexp,
                              qtestockdest = det2?.qtestock ?? 0,
                              qteentree = m3?.qte ?? 0,
                              qtesortie = h4?.qte ?? 0,
                              sitedestid = (int)ss,
                              sitedest = gg,
                              siteexpid = l1.siteexpid,
                              siteexp = l1.siteexp,
                              qtetrans = l1.qtetrans,
                              stockexpmin=l1.stockexpmin,
                              ordree=l1.ordree

                          }).ToList();
                    int jj = mycalcul.Count(ll);
                    if (mycalcul.Count(ll) > 0)
                        jj = jj + 1;

                    // New rows go to the front of ll; the order is settled by the sort on ordree
                    // that follows.
                    ll.InsertRange(0, l2);
                    mysiteid = mysiteid + 1;
                    pb.UpdateProgress(k);
                    k = k + 1;

                }


                // With a produitid and an existing collection, that product's old rows are dropped
                // and the new ones added; otherwise the new rows replace the whole collection. The
                // backing field is set without raising a change.
                _detjournalreassorttcs = new ObservableCollection<detreassorttc>((produitid == null || detjournalreassorttcs == null ? ll : detjournalreassorttcs.Where(x => x.produitid != produitid).Concat(ll)).OrderBy(x => x.ordree));

                using (var bb = new departmentContext())
                {

                    try
                    {

                        bb.Database.BeginTransaction();
                        // Only the given product's rows, or all rows, are inserted. remplir and
                        // the double-click path then call Savedetreassorttc, whose delete removes
                        // these rows before inserting them again.
                        foreach (detreassorttc ii in detjournalreassorttcs.Where(x => (produitid == null || x.produitid == produitid)))
                        {
                            bb.detreassorttcs.Add(new detreassorttc()
                            {
                                reassortid = Myentity.reassortid,
                                produitid = ii.produitid,
                                qtestockdest = ii.qtestockdest,
                                qtestockexp = ii.qtestockexp,
                                qteentree = ii.qteentree,
                                qtesortie = ii.qtesortie,
                                sitedestid = ii.sitedestid,
                                siteexpid = Mysiteid,
                                ordree = ii.ordree,
                                produit2id = ii.produit2id,
                                qtetrans = ii.qtetrans

                            });


                        }
                        bb.SaveChanges();
                        bb.Database.CommitTransaction();

                    }
                    catch (Exception ex)
                    {

                        DXMessageBox.Show(ex.Message);


                    }


                }

            }
            catch (Exception ex)
            {

                // The shared dialog is closed here only for a single-product run; for a full run
                // the calling fill closes it in its own finally block.
                if (pb != null && produitid != null)
                    pb.Close();
                DXMessageBox.Show(ex.Message);

            }



        }





        /// <summary>
        /// Sums, per product variant, the quantities that entered the given site (isentree true) or
        /// left it over the period set by datedebut and datefin. Entries add the open part of
        /// detfbls lines, the transfer lines received by the site and the detffactures lines. Exits
        /// add the open part of detcbls lines, the detcfactures lines and the transfer lines sent
        /// from the site. The per-source totals are then merged so that each variant appears once.
        /// </summary>
        public List<journalproduit> recalculentreesortie(bool isentree, List<detreassorttc> ll, int mysiteid)
        {
            List<journalproduit> aa = new List<journalproduit>();
            try
            {
                var datedepart = this.datedebut;
                // The start is cut to midnight and the end moved to the last instant of its day,
                // so every entry of the end day is included; a null bound means no limit on that
                // side.
                if (datedebut.HasValue)
                    datedepart = datedebut.Value.Date;
                var mydatefin = this.datefin;
                if (datefin.HasValue)
                    mydatefin = datefin.Value.Date.AddDays(1).AddTicks(-1);



                var distinctp = ll.Select(x => x.produit2id).Distinct().ToList();



                if (isentree)
                {

                    List<journalproduit> aa2 = new List<journalproduit>();
                    // Only lines not yet fully passed on count, and only their open part: a line
                    // with qte 10 and qtetrans 4 adds 6.
                    var q1 = mycontext.detfbls.AsNoTracking().Where(x => x.siteid == mysiteid && distinctp.Contains((long)x.produit2id) &&
                    x.qtetrans < x.qte && (datedepart.HasValue ? x.fbl.fbldate >= datedepart : true) && (mydatefin.HasValue ? x.fbl.fbldate <= mydatefin : true)).ToList().GroupBy(x => x.produit2id).Select(l1 => new journalproduit()
                    {
                        qte = l1.Sum(v => v.qte - v.qtetrans),
                        produit2id = l1.Key
                    }).ToList();
                    aa.AddRange(q1);
                    q1 = mycontext.detbontransferts.AsNoTracking().Where(x => x.siterecepteurid == mysiteid &&
                distinctp.Contains((long)x.produit2id) && (datedepart.HasValue ? x.bontransfert.bontransfertdate >= datedepart : true) && (mydatefin.HasValue ? x.bontransfert.bontransfertdate <= mydatefin : true)).ToList().GroupBy(x => x.produit2id).Select(l1 => new journalproduit()
                {
                    qte = l1.Sum(v => v.qte),
                    produit2id = l1.Key
                }).ToList();
                    aa.AddRange(q1);

                    q1 = mycontext.detffactures.AsNoTracking().Where(x => x.siteid == mysiteid && distinctp.Contains((long)x.produit2id) &&
                   (datedepart.HasValue ? x.ffacture.ffacturedate >= datedepart : true) && (mydatefin.HasValue ? x.ffacture.ffacturedate <= mydatefin : true)).ToList().GroupBy(x => x.produit2id).Select(l1 => new journalproduit()
                   {
                       qte = l1.Sum(v => v.qte),
                       produit2id = l1.Key
                   }).ToList();
                    aa.AddRange(q1);
                    // Merging on produit2id adds the sources together: 6 from detfbls and 4 from a
                    // received transfer give 10 for that variant.
                    aa = aa.ToList().GroupBy(x => x.produit2id).Select(l1 => new journalproduit()
                    {
                        qte = l1.Sum(v => v.qte),
                        produit2id = l1.Key
                    }).ToList();

                    aa2.AddRange(aa);




                }
                else
                {
                    List<journalproduit> aa2 = new List<journalproduit>();

                    var q1 = mycontext.detcbls.AsNoTracking().Where(x => x.siteid == mysiteid && distinctp.Contains((long)x.produit2id) && x.qtetrans < x.qte && (datedepart.HasValue ? x.cbl.cbldate >= datedepart : true) && (mydatefin.HasValue ? x.cbl.cbldate <= mydatefin : true)).ToList().GroupBy(x => x.produit2id).Select(l1 => new journalproduit()
                    {
                        qte = l1.Sum(v => v.qte - v.qtetrans),
                        produit2id = l1.Key
                    }).ToList();
                    aa.AddRange(q1);
                    q1 = mycontext.detcfactures.AsNoTracking().Where(x => x.siteid == mysiteid && distinctp.Contains((long)x.produit2id) &&
                   (datedepart.HasValue ? x.cfacture.cfacturedate >= datedepart : true) && (mydatefin.HasValue ? x.cfacture.cfacturedate <= mydatefin : true)).ToList().GroupBy(x => x.produit2id).Select(l1 => new journalproduit()
                   {
                       qte = l1.Sum(v => v.qte),
                       produit2id = l1.Key
                   }).ToList();

                    aa.AddRange(q1);
                    q1 = mycontext.detbontransferts.AsNoTracking().Where(x => x.siteid == mysiteid &&
                    (datedepart.HasValue ? x.bontransfert.bontransfertdate >= datedepart : true) && distinctp.Contains((long)x.produit2id) && (mydatefin.HasValue ? x.bontransfert.bontransfertdate <= mydatefin : true)).ToList().GroupBy(x => x.produit2id).Select(l1 => new journalproduit()
                    {
                        qte = l1.Sum(v => v.qte),
                        produit2id = l1.Key
                    }).ToList();
                    aa.AddRange(q1);
                    aa = aa.ToList().GroupBy(x => x.produit2id).Select(l1 => new journalproduit()
                    {
                        qte = l1.Sum(v => v.qte),
                        produit2id = l1.Key
                    }).ToList();
                    aa2.AddRange(aa);


                }


            }
            catch (Exception ex)
            {
                if (pb != null)
                    pb.Close();
                DXMessageBox.Show(ex.Message);
            }
            // On an error the shared dialog closes and a message shows, and the totals gathered
            // before the error are returned.
            return aa;




        }


        /// <summary>
        /// Opens the variant detail window for the product of a double-clicked pivot row. It acts
        /// only when exactly one whole row is selected and the drill-down for that row returns
        /// exactly one source record. When the product has no variant rows yet, they are generated
        /// and saved for that product alone first, and closing the detail window reloads the grid.
        /// </summary>
        private void mygrid_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

            try
            {
                var datedebutdd = this.datedebut;
                if (datedebut.HasValue)
                    datedebutdd = datedebut.Value.Date;
                var datefindd = this.datefin;
                if (datefin.HasValue)
                    datefindd = datefin.Value.Date;



                if (mygrid.Selection.IsEmpty)
                    return;

                if (!(mygrid.Selection.Height == 1)) return;
                if (!(mygrid.Selection.Width == mygrid.ColumnCount)) return;

                int rowIndex = mygrid.Selection.Top;
                int fieldIndex = mygrid.Selection.Left;

                var myold = mygrid.CreateDrillDownDataSource(fieldIndex, rowIndex);

                if (myold.RowCount == 1)
                {
                    var drillDownRow = myold[0];



                    // ListSourceRowIndex points into the bound collection, which Refresh and
                    // Consultertc set to detjournalreassorts; any other data source type gives
                    // null, and then nothing happens.
                    vdetreassort record = (mygrid.DataSource as ObservableCollection<vdetreassort>)?[drillDownRow.ListSourceRowIndex];


                    if (record != null)
                    {

                        detjournalreassorts2 = detjournalreassorts.Where(x => x.produitid == record.produitid).ToList();
                        RaisePropertyChanged("detjournalreassorts2");
                        if (!detjournalreassorttcs.Where(x => x.produitid == record.produitid).Any() || detjournalreassorttcs.Where(x => x.produitid == record.produitid).ToList().Count() == 0)
                        {
                            pb = new ProgressDialog();
                            pb.Show();
                            pb.SetProgressProprity(1, mycalcul.Count(detjournalreassorts) + 40, false);
                            genererdetreassorttc(record.produitid);
                            pb.UpdateProgress(10);
                            Savedetreassorttc(record.produitid);

                        }
                        // The detail window shares this view as DataContext, so its edits act on
                        // the same collections.
                        reassordetttcView dd = new reassordetttcView {};
                        dd.Closed += Detview_Closed;
                        dd.DataContext = this;
                        if (Mysiteexp == null)
                        {
                            Mysiteexp = mycontext.sites.Where(x => x.siteid == this.Mysiteid).FirstOrDefault();

                        }
                        dd.Title = "Reassort Stock  // Produit " + record.produitlibelle + "           //Site " + Mysiteexp.libelle;
                        dd.ShowDialog();



                    }

                }

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
            finally
            {
                if (pb != null)
                    pb.Close();
            }
        }

        private void Detview_Closed(object sender, EventArgs e)
        {
            try
            {
                Refresh();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Runs the whole form load when the pivot grid loads, passing null arguments, which
        /// ReassorttcView_Loaded does not use.
        /// </summary>
        private void mygrid_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.ReassorttcView_Loaded(null, null);
            }
            catch (Exception)
            {


            }
        }

        private void txtsearch_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {

        }

        private void SimpleButton_Click(object sender, RoutedEventArgs e)
        {
        }

        
    }
}
