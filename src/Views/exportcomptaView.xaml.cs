/*
 * Lists cfactures, ffactures, cavoirs and favoirs whose declare flag is false within an optional
 * date range, then copies the rows the user selects through a second departmentContext before
 * marking the originals as declared. remplirdata queries the four tables through mycontext and
 * fills four observable collections. The window is its own DataContext and exposes these
 * collections. The constructor and the validate button call remplirdata, and the export handler
 * calls it again at the end. The export handler loads every related detail, client, fournisseur,
 * produit, famille and sousfamille up front, writes the copies in one transaction, and only after
 * that commits marks the originals in a second transaction.
 */
using System;
using DevExpress.Xpf.Editors;
using Galvalia.ViewModels;
using Microsoft.VisualBasic;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using System.Windows;
using Syncfusion.Windows.Controls;

using Syncfusion.Data;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Galvalia.Views
{
    public partial class exportcomptaView : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for mycontext; null until the getter first runs or the setter assigns it.
        /// </summary>
        private Model.departmentContext _context;
        /// <summary>
        /// Shared read context for the lists, the site lookups and the export handler's up-front
        /// loads. Writes during export go through their own short-lived contexts, never this one.
        /// </summary>
        public Model.departmentContext mycontext
        {
            // Creates the context lazily on first read, so every later read reuses the same
            // instance and its tracked entities.
            get { return _context ?? (_context = new Model.departmentContext()); }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        } // Declaring new property of our partial view
     /// <summary>
     /// Raises PropertyChanged with the given name so bindings refresh. Property names are passed
     /// as literal strings, so renaming a property requires updating its string too.
     /// </summary>
     public event PropertyChangedEventHandler PropertyChanged; private void RaisePropertyChanged(string propertyName)
        {
            // With no subscribers the event is null and the call does nothing.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Progress window for the export; created per export run and closed both on success and in
        /// the handler's finally block.
        /// </summary>
        private ProgressDialog pb;

        /// <summary>
        /// Lower bound of the date filter in remplirdata. Null removes the lower bound. It raises
        /// no change notification by itself, so code that sets it must call RaisePropertyChanged
        /// explicitly.
        /// </summary>
        public virtual System.Nullable<System.DateTime> datedebut { get; set; }
        /// <summary>
        /// Upper bound of the date filter in remplirdata. Null removes the upper bound. Like
        /// datedebut, it does not notify on set.
        /// </summary>
        public virtual System.Nullable<System.DateTime> datefin { get; set; }

        /// <summary>
        /// Sets up bindings, default dates and the site id, then loads the lists once so the grids
        /// open already filled for the current month.
        /// </summary>
        public exportcomptaView()
        {
            try
            {
                InitializeComponent();
                // Binding against the window itself lets the XAML reach Lscfactures, datedebut and
                // the other properties directly.
                this.DataContext = this;
                // Takes the site id from mydbinit.mysite. The same siteid is later stamped on
                // every exported copy.
                Mysiteimpressionid = mydbinit.mysite.siteid;
                // Starts the range at day 1 of the current month, at midnight.
                datedebut = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                // datedebut has no notifying setter, so the change is announced here by hand.
                RaisePropertyChanged("datedebut");
                // Ends the range on the day that LastDay() reports for the current month, at
                // midnight. remplirdata compares dates by their Date part, so documents later on
                // that day still match.
                datefin = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.LastDay().Day);
                
                // Runs after both dates are set, so the first query already uses the default
                // range.
                remplirdata();

            }
            catch (Exception)
            {


            }
        }


        
        /// <summary>
        /// Site selection holder. Together with Selectedsite and Selectedsite2, it notifies only
        /// when a different object is assigned.
        /// </summary>
        private Model.site _Selectedsiteimpression;
        public Model.site Selectedsiteimpression
        {
            get
            {
                return this._Selectedsiteimpression;
            }
            set
            {
                // Compares by reference, so assigning the same instance again raises no
                // notification.
                if (object.ReferenceEquals(this._Selectedsiteimpression, value) != true)
                {
                    this._Selectedsiteimpression = value;
                    this.RaisePropertyChanged("Selectedsiteimpression");
                }
            }
        }
        private Model.site selectedsite;
        public Model.site Selectedsite
        {
            get
            {
                return this.selectedsite;
            }
            set
            {
                if (object.ReferenceEquals(this.selectedsite, value) != true)
                {
                    this.selectedsite = value;
                    this.RaisePropertyChanged("Selectedsite");
                }
            }
        }
        /// <summary>
        /// Cached site list for the first site selector.
        /// </summary>
        private System.Collections.Generic.List<Model.site> _Lookupsite;
        public System.Collections.Generic.List<Model.site> Lookupsite
        {
            get
            {
                // Loads all sites from mycontext on first read. Later reads return the cached list
                // until the setter replaces it.
                if ((this._Lookupsite == null))
                {
                    this._Lookupsite = System.Linq.Enumerable.ToList(this.mycontext.sites);
                }
                return this._Lookupsite;
            }
            set
            {
                // Uses == on List, which compares references, so only a different list instance
                // triggers a notification.
                if ((_Lookupsite == value) != true)
                {
                    this._Lookupsite = value;
                    this.RaisePropertyChanged("Lookupsite");
                }
            }
        }
        /// <summary>
        /// Site id set in the constructor from mydbinit.mysite.siteid.
        /// </summary>
        private int _Mysiteimpressionid;
        public int Mysiteimpressionid
        {
            get
            {
                return this._Mysiteimpressionid;
            }
            set
            {
                // Value comparison of ints: setting the current value again does not notify.
                if ((this._Mysiteimpressionid != value))
                {
                    this._Mysiteimpressionid = value;
                    this.RaisePropertyChanged("Mysiteimpressionid");
                }
            }
        }
        /// <summary>
        /// Integer site id that notifies only when the value actually changes.
        /// </summary>
        private int _Mysiteid;
        public int Mysiteid
        {
            get
            {
                return this._Mysiteid;
            }
            set
            {
                if ((this._Mysiteid != value))
                {
                    this._Mysiteid = value;
                    this.RaisePropertyChanged("Mysiteid");
                }
            }
        }
        /// <summary>
        /// Second integer site id with the same change-only notification rule.
        /// </summary>
        private int _Mysite2id;
        public int Mysite2id
        {
            get
            {
                return this._Mysite2id;
            }
            set
            {
                if ((this._Mysite2id != value))
                {
                    this._Mysite2id = value;
                    this.RaisePropertyChanged("Mysite2id");
                }
            }
        }
        /// <summary>
        /// Selection holder paired with Lookupsite2.
        /// </summary>
        private Model.site selectedsite2;
        public Model.site Selectedsite2
        {
            get
            {
                return this.selectedsite2;
            }
            set
            {
                if (object.ReferenceEquals(this.selectedsite2, value) != true)
                {
                    this.selectedsite2 = value;
                    this.RaisePropertyChanged("Selectedsite2");
                }
            }
        }
        /// <summary>
        /// Separate cached list for the second selector, filled by its own query on first read, so
        /// replacing one lookup list does not affect the other.
        /// </summary>
        private System.Collections.Generic.List<Model.site> _Lookupsite2;
        public System.Collections.Generic.List<Model.site> Lookupsite2
        {
            get
            {
                if ((this._Lookupsite2 == null))
                {
                    this._Lookupsite2 = System.Linq.Enumerable.ToList(this.mycontext.sites);
                }
                return this._Lookupsite2;
            }
            set
            {
                if ((_Lookupsite2 == value) != true)
                {
                    this._Lookupsite2 = value;
                    this.RaisePropertyChanged("Lookupsite2");
                }
            }
        }
        /// <summary>
        /// Reloads all four lists with the current datedebut and datefin values. This also clears
        /// the grid selections, because remplirdata ends with UnselectAll calls.
        /// </summary>
        private void bvalider_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                remplirdata();
            }
            catch (Exception)
            {
            }


        }

        /// <summary>
        /// Closes the window without touching any data.
        /// </summary>
        private void bclose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Backing field for the cfactures grid source. It is replaced wholesale by remplirdata and
        /// never edited in place.
        /// </summary>
        private ObservableCollection<Model.cfacture> _Lscfactures;
    
        public ObservableCollection<Model.cfacture> Lscfactures
        {
            get
            {
                try
                {
                    return this._Lscfactures;
                }
                catch (Exception)
                {


                }
                return null;
            }
            // Always notifies, even for the same instance. remplirdata assigns a new collection on
            // every reload, so the grid rebinds each time.
            set
            {
                _Lscfactures = value;
                RaisePropertyChanged("Lscfactures");
            }
        }

        /// <summary>
        /// Backing field for the cavoirs grid source; replaced on each reload.
        /// </summary>
        private ObservableCollection<Model.cavoir> _Lscavoirs;

        public ObservableCollection<Model.cavoir> Lscavoirs
        {
            get
            {
                try
                {
                    return this._Lscavoirs;
                }
                catch (Exception)
                {


                }
                return null;
            }
            set
            {
                _Lscavoirs = value;
                RaisePropertyChanged("Lscavoirs");
            }
        }
        /// <summary>
        /// Backing field for the ffactures grid source; replaced on each reload.
        /// </summary>
        private ObservableCollection<Model.ffacture> _Lsffactures;

        public ObservableCollection<Model.ffacture> Lsffactures
        {
            get
            {
                try
                {
                    return this._Lsffactures;
                }
                catch (Exception)
                {


                }
                return null;
            }
            set
            {
                _Lsffactures = value;
                RaisePropertyChanged("Lsffactures");
            }
        }
        /// <summary>
        /// Backing field for the favoirs grid source; replaced on each reload.
        /// </summary>
        private ObservableCollection<Model.favoir> _Lsfavoirs;

        public ObservableCollection<Model.favoir> Lsfavoirs
        {
            get
            {
                try
                {
                    return this._Lsfavoirs;
                }
                catch (Exception)
                {


                }
                return null;
            }
            set
            {
                _Lsfavoirs = value;
                RaisePropertyChanged("Lsfavoirs");
            }
        }
        /// <summary>
        /// Runs four similar queries, each keeping rows whose declare is false and whose date falls
        /// in the optional range, and publishes each result sorted by its numero. The export sets
        /// declare to true, so exported documents drop out on the next call.
        /// </summary>
        private void remplirdata()
        {
            try
            {
                // When mydbinit.typefactureid is above 0, only rows with typefactureid 1 pass,
                // whatever the positive value. At 0 or below the ternary yields true and the type
                // is not filtered. Each null date bound likewise becomes true. Example: datefin is
                // midnight of day D, and a row dated D at 15:30 has Date equal to D at midnight,
                // so it passes.
                var cft = Model.cfacture.GetfactureInfo(
                    mycontext.cfactures.AsNoTracking().Where(x=> x.declare==false && (mydbinit.typefactureid > 0 ? x.typefactureid == 1 : true) &&
               (datedebut.HasValue ? x.cfacturedate.Date >= datedebut : true)
               && (datefin.HasValue ? x.cfacturedate.Date <= datefin : true)
               )
                    ).ToList(
                    );
                // Sorting happens in memory after ToList, on the rows that GetfactureInfo
                // returned.
                Lscfactures = new ObservableCollection<Model.cfacture>(cft.OrderBy(x => x.cfacturenumero));

                // Same filter as for cfactures, applied to ffacturedate.
                var ft = Model.ffacture.GetfactureInfo(
                    mycontext.ffactures.AsNoTracking().Where(x=> x.declare==false && (mydbinit.typefactureid > 0 ? x.typefactureid == 1 : true) &&
               (datedebut.HasValue ? x.ffacturedate.Date >= datedebut : true)
               && (datefin.HasValue ? x.ffacturedate.Date <= datefin : true)
               )
                    ).ToList(
                    );
                Lsffactures = new ObservableCollection<Model.ffacture>(ft.OrderBy(x => x.ffacturenumero));


                // cavoirs get only the declare and date filters. The typefactureid condition used
                // for the two invoice tables is not applied here.
                var cav = Model.cavoir.GetfactureInfo(
                    mycontext.cavoirs.AsNoTracking().Where(x=>x.declare == false && 
               (datedebut.HasValue ? x.cavoirdate.Date >= datedebut : true)
               && (datefin.HasValue ? x.cavoirdate.Date <= datefin : true)
               )
                    ).ToList(
                    );
                Lscavoirs = new ObservableCollection<Model.cavoir>(cav.OrderBy(x => x.cavoirnumero));

                // Same filter as for cavoirs, on favoirdate.
                var fav = Model.favoir.GetfactureInfo(
                    mycontext.favoirs.AsNoTracking().Where(x => x.declare == false && 
               (datedebut.HasValue ? x.favoirdate.Date >= datedebut : true)
               && (datefin.HasValue ? x.favoirdate.Date <= datefin : true)
               )
                    ).ToList(
                    );
                Lsfavoirs = new ObservableCollection<Model.favoir>(fav.OrderBy(x => x.favoirnumero));
                // Clears selections in all four grids, so a reload never leaves rows selected from
                // a previous list.
                griddet.UnselectAll();
                griddetcavoir.UnselectAll();
                griddet2.UnselectAll();
                griddetfavoir.UnselectAll();
            }
            catch (Exception)
            {


            }
        }

     
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
          
        }

        private void TableView_ValidateCell(object sender, DevExpress.Xpf.Grid.GridCellValidationEventArgs e)
        {
            try
            {
                
            }
            catch (Exception)
            {

            }

        }

        private void TableView_CustomCellAppearance(object sender, DevExpress.Xpf.Grid.CustomCellAppearanceEventArgs e)
        {
            try
            {
               
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Builds a period caption from the date range. Each part is appended only when its date is
        /// set. With only datefin set, the text starts with " AU : ".
        /// </summary>
        private void bprint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var nomimpressionencour = "";

                // datedebut and datefin are nullable, so each part is guarded separately.
                if (datedebut != null)
                {
                    nomimpressionencour += "Periode DU : " + datedebut?.ToShortDateString();
                }
                if (datefin != null)
                {
                    nomimpressionencour += " AU : " + datefin?.ToShortDateString();
                }


            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Exports the selected documents in two phases. First, copies of them with their details
        /// and missing reference rows are written through departmentContext(true) in one
        /// transaction. Then the originals are marked declare=true with etatfactureid 3 through a
        /// fresh default context. Any check failing before the confirmation returns without writing
        /// anything.
        /// </summary>
        private void bexportcompta_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Starts empty, so a grid with no selection still yields a list and the Any checks
                // below work.
                var selectedcfactures = new List<Model.cfacture>();
                // Each grid is checked in turn. The first grid that holds a zero or negative total
                // stops the whole export, before later grids are read.
                if (griddet.SelectedItems !=null)
                {
                    // The selection is cast to ObservableCollection<object> and each item is
                    // converted to cfacture with as, so items of another type become null entries.
                    selectedcfactures = (griddet.SelectedItems as System.Collections.ObjectModel.ObservableCollection<object>).Select(x => x as Model.cfacture).ToList();
                    // Any selected row with totalttc of 0 or less blocks the export, even if all
                    // other rows are valid.
                    if (selectedcfactures.FirstOrDefault(x => x.totalttc <= 0) != null)
                    {
                        DXMessageBox.Show("Attention des Factures vente Avec valeur 0 ");
                        return;
                    }
                }
                // Same selection and zero-total check for the ffactures grid.
                var selectedffactures = new List<Model.ffacture>();
                if (griddet2.SelectedItems != null)
                {
                    selectedffactures = (griddet2.SelectedItems as System.Collections.ObjectModel.ObservableCollection<object>).Select(x => x as Model.ffacture).ToList();
                    if (selectedffactures.FirstOrDefault(x => x.totalttc <= 0) != null)
                    {
                        DXMessageBox.Show("Attention des Factures achat Avec valeur 0 ");
                        return;
                    }
                }
                // Same check for the cavoirs grid.
                var selectedcavoirs = new List<Model.cavoir>();
                if (griddetcavoir.SelectedItems != null)
                {
                    selectedcavoirs = (griddetcavoir.SelectedItems as System.Collections.ObjectModel.ObservableCollection<object>).Select(x => x as Model.cavoir).ToList();
                    if (selectedcavoirs.FirstOrDefault(x => x.totalttc <= 0) != null)
                    {
                        DXMessageBox.Show("Attention des Factures vente Avec valeur 0 ");
                        return;
                    }
                }
                // Same check for the favoirs grid.
                var selectedfavoirs = new List<Model.favoir>();
                if (griddetfavoir.SelectedItems != null)
                {
                    selectedfavoirs = (griddetfavoir.SelectedItems as System.Collections.ObjectModel.ObservableCollection<object>).Select(x => x as Model.favoir).ToList();
                    if (selectedfavoirs.FirstOrDefault(x => x.totalttc <= 0) != null)
                    {
                        DXMessageBox.Show("Attention des Factures achat Avec valeur 0 ");
                        return;
                    }
                }

                // Stops only when all four selections are empty; one selected document in any grid
                // is enough to continue.
                if (!selectedcfactures.Any() && !selectedffactures.Any() && !selectedcavoirs.Any() && !selectedfavoirs.Any())
                {
                    DXMessageBox.Show("Veuillez selectionner des factures ou avoirs ");
                    return;
                }


                // Only an explicit No cancels; the dialog offers just Yes and No.
                if (DXMessageBox.Show("Confirmation", "Voulez vous confirmer ?", MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    return;
                }

                // Created only after confirmation, so cancelled runs never show a progress window.
                pb = new ProgressDialog();
                // The maximum is the total document count. For example, 3 cfactures and 2 cavoirs
                // give 5.
                pb.SetProgressProprity(1, selectedcfactures.Count + selectedffactures.Count + selectedcavoirs.Count + selectedfavoirs.Count, false);

                pb.Show();

                // Count of documents finished so far, shared across all four loops to drive the
                // progress bar.
                var ic = 0;
                // Everything the copy needs is loaded from mycontext before the write transaction
                // starts. Each later lookup is then done in memory by id.
                var distcfactid =selectedcfactures.Select(x => x.cfactureid).Distinct().ToList();
                // Detail rows of all selected cfactures in one query, untracked, so they are not
                // bound to mycontext.
                var cfactdets= mycontext.detcfactures.AsNoTracking().Where(x => distcfactid.Any(vv => vv == x.cfactureid)).ToList();
                var listclt = selectedcfactures.Select(x=>x.clientid).Distinct().ToList();
                var distcavid = selectedcavoirs.Select(x => x.cavoirid).Distinct().ToList();
                var cavoirdets = mycontext.detcavoirs.AsNoTracking().Where(x => distcavid.Any(vv => vv == x.cavoirid)).ToList();
                var litcltavs = selectedcavoirs.Select(x => x.clientid).Distinct().ToList();
                // Client ids from cfactures and cavoirs are merged and deduplicated, so each
                // client is loaded once even if it appears in both lists.
                var distcltid = listclt.Concat(litcltavs).Distinct().ToList();
                // Clients are loaded with tracking, unlike the other reference loads.
                var listtcl = mycontext.clients.Where(x => distcltid.Any(vv => vv == x.clientid)).ToList();

                var distffactid = selectedffactures.Select(x => x.ffactureid).Distinct().ToList();
                var ffactdets = mycontext.detffactures.AsNoTracking().Where(x => distffactid.Any(vv => vv == x.ffactureid)).ToList();
                var listfrsf = selectedffactures.Select(x => x.fournisseurid).Distinct().ToList();
                var distfavid = selectedfavoirs.Select(x => x.favoirid).Distinct().ToList();
                var favdets = mycontext.detfavoirs.AsNoTracking().Where(x => distfavid.Any(vv => vv == x.favoirid)).ToList();
                var listfrfv = selectedfavoirs.Select(x => x.fournisseurid).Distinct().ToList();
                // Fournisseur ids from ffactures and favoirs are merged the same way.
                var distfrsid = listfrsf.Concat(listfrfv).Distinct().ToList();
                var listfrs = mycontext.fournisseurs.Where(x => distfrsid.Any(vv => vv == x.fournisseurid)).ToList();

                var listprcf = cfactdets.Select(x => x.produitid).Distinct().ToList();
                var listprffs = ffactdets.Select(x => x.produitid).Distinct().ToList();
                var listprcas = cavoirdets.Select(x => x.produitid).Distinct().ToList();
                var listpffvs = favdets.Select(x => x.produitid).Distinct().ToList();
                // Product ids used by any of the four detail sets, deduplicated across them, so
                // each produit is fetched once.
                var distprodid=listprcf.Concat(listprffs).Concat(listprcas).Concat(listpffvs).Distinct().ToList();
                var listprodcts = mycontext.produits.AsNoTracking().Where(x => distprodid.Any(vv => vv == x.produitid)).ToList();
                // Familles and sousfamilles are loaded in full rather than filtered by the
                // products' ids.
                var listfams = mycontext.familles.AsNoTracking().ToList();
                var listsfams = mycontext.sousfamilles.AsNoTracking().ToList();
                // Write target for the copies. Being a separate context, it tracks none of the
                // entities loaded from mycontext.
                using (var mbc = new Model.departmentContext(true))
                {

                    try
                    {
                        // All copies for the run go into this one transaction, so a failure on any
                        // document rolls back every copy written in this run.
                        mbc.Database.BeginTransaction();
                        // cfactures are copied first, then cavoirs, ffactures and favoirs. ic
                        // keeps counting across the loops in that order.
                        foreach (var ff in selectedcfactures)
                        {
                            // Reports the count before this document is processed. With 5
                            // documents the bar receives 0 through 4.
                            pb.UpdateProgress(ic);

                            // Queries the target database, not tracked entities. A client added
                            // for an earlier document is found here only because it was already
                            // saved.
                            if (mbc.clients.Where(x => x.clientid == ff.clientid).FirstOrDefault() == null)
                            {
                                // Copies only clients found in the pre-loaded list. If none is
                                // found, no client row is added and the document is still copied.
                                var dcl =listtcl.Where(x => x.clientid == ff.clientid).FirstOrDefault();
                                if(dcl != null)
                                {
                                    mbc.clients.Add(new Model.client()
                                    {
                                        clientid = dcl.clientid,
                                        clientcode = dcl.clientcode,
                                        nom = dcl.nom,
                                        mf = dcl.mf,
                                        rc = dcl.rc,
                                        tel = dcl.tel,
                                        adressefacturation = dcl.adressefacturation,
                                        adresselivraison = dcl.adresselivraison,
                                        fax = dcl.fax,
                                        modepieceid = dcl.modepieceid
                                    });
                                    // Saving right away makes the new client visible to the
                                    // existence query for the next document with the same
                                    // clientid. Without it, that client would be added twice.
                                    mbc.SaveChanges();
                                }


                            }
                            // The copy keeps the source cfactureid and number, takes the current
                            // site's id, and is stored already declared with etatfactureid 3.
                            mbc.cfactures.Add(new Model.cfacture()

                                {
                                    cfactureid = ff.cfactureid,
                                    clientid = ff.clientid,
                                    cfacturenumero = ff.cfacturenumero,
                                    cfacturedate = ff.cfacturedate,
                                    totalbrutht = ff.totalbrutht,
                                    siteid = mydbinit.mysite.siteid,
                                    droittimbre = ff.droittimbre,                                
                                    declare = true,
                                    etatfactureid = 3,
                                    modepieceid = ff.modepieceid,
                                    raison = ff.raison

                                });
                            // Saves the header before its details are added.
                            mbc.SaveChanges();
                            // Details are matched to this header in memory from the pre-loaded
                            // list.
                            foreach (var dd in cfactdets.Where(x => x.cfactureid == ff.cfactureid))
                            {
                                // Same save-then-query pattern as for clients, so a produit used
                                // by several lines or documents is inserted once.
                                if(mbc.produits.Where(x=>x.produitid == dd.produitid).FirstOrDefault() ==null)
                                {
                                    // If the source produit is missing from the pre-loaded list,
                                    // no product is copied, but the detail line is still added.
                                    var produitorigine = listprodcts.Where(x => x.produitid == dd.produitid).FirstOrDefault();
                                    if (produitorigine!=null)
                                    {
                                        // The famille and sousfamille are made present before the
                                        // produit that references them is inserted.
                                        if (mbc.familles.Where(x => x.familleid == produitorigine.familleid).FirstOrDefault() == null)
                                        {
                                            var nfm = listfams.Where(x => x.familleid == produitorigine.familleid).FirstOrDefault();
                                            if (nfm!=null)
                                            {
                                                // Adds the untracked entity loaded from mycontext as
                                                // a new row in the target, with its key.
                                                mbc.familles.Add(nfm);
                                                mbc.SaveChanges();
                                            }
                                           
                                        }
                                        // Same existence check and copy for the sousfamille.
                                        if (mbc.sousfamilles.Where(x => x.sousfamilleid == produitorigine.sousfamilleid).FirstOrDefault() == null)
                                        {
                                            var snfm = listsfams.Where(x => x.sousfamilleid == produitorigine.sousfamilleid).FirstOrDefault();
                                            if (snfm != null)
                                            {
                                                mbc.sousfamilles.Add(snfm);
                                                mbc.SaveChanges();
                                            }
                                        }
                                        // Copies the produit's own fields field by field into a
                                        // new object, rather than attaching the loaded entity.
                                        mbc.produits.Add(new Model.produit()

                                        {
                                            produitid = produitorigine.produitid,
                                            produitcode = produitorigine.produitcode,
                                            produitlibelle = produitorigine.produitlibelle,
                                            produitlibellecourt = produitorigine.produitlibellecourt,
                                            typeproduitid = produitorigine.typeproduitid,
                                            familleid = produitorigine.familleid,
                                            sousfamilleid = produitorigine.sousfamilleid,
                                            reference = produitorigine.reference,
                                            uniteid = produitorigine.uniteid,
                                            ht_achat = produitorigine.ht_achat,
                                            ttc_achat = produitorigine.ttc_achat,
                                            ht_vente = produitorigine.ht_vente,
                                            ht_vente2 = produitorigine.ht_vente2,
                                            ttc_vente = produitorigine.ttc_vente,
                                            ttc_vente2 = produitorigine.ttc_vente2,
                                            fodecachat = produitorigine.fodecachat,
                                            dcachat = produitorigine.dcachat,
                                            fodecvente = produitorigine.fodecvente,
                                            dcvente = produitorigine.dcvente,
                                            tvaachat = produitorigine.tvaachat,
                                            tvavente = produitorigine.tvavente,
                                            taxefamilleid = produitorigine.taxefamilleid,
                                            barcode2 = produitorigine.barcode2

                                        });
                                        // Saved at once so the next line that uses the same
                                        // produitid finds it.
                                        mbc.SaveChanges();
                                    }
                                   
                                }
                                // Stored amounts are copied, while vtaxe1, vtaxe2 and vtva are
                                // recomputed from totalhtnet. In decimal arithmetic, totalhtnet
                                // 100, taxe1 1, taxe2 0 and tva 19 give vtaxe1 1, vtaxe2 0 and
                                // vtva 100 × 1.01 × 0.19 = 19.19, so tva is applied on top of both
                                // taxes.
                                mbc.detcfactures.Add(new Model.detcfacture()
                                {
                                    cfactureid = ff.cfactureid,
                                    siteid = mydbinit.mysite.siteid,
                                    produitid = dd.produitid,
                                    description = dd.description,
                                 ht = dd.ht,
                                    ttc= dd.ttc,
                                    qte = dd.qte,
                                    remise = dd.remise,
                                    taxe1 = dd.taxe1,
                                    vtaxe1 = dd.totalhtnet * dd.taxe1 / 100,
                                    taxe2 = dd.taxe2,
                                    vtaxe2 = dd.totalhtnet * dd.taxe2 / 100,
                                    tva = dd.tva,
                                    vtva =dd.totalhtnet *(1+(dd.taxe1+dd.taxe2)/100)* (dd.tva/100),
                                    taxefamilleid = dd.taxefamilleid,
                                    totalht = dd.totalht,
                                    totalhtnet = dd.totalhtnet,
                                    totalttc = dd.totalttc,
                                    totalttcnet = dd.totalttcnet
                                });
                            }
                            // Saves the detail lines of this document together.
                            mbc.SaveChanges();
                            // Counts the document as done once its header and lines are saved.
                            ic++;

                        }
                        // Copies cavoirs with the same client, product and detail steps as
                        // cfactures.
                        foreach (var ff in selectedcavoirs)
                        {
                            pb.UpdateProgress(ic);
                            // Client check against the target, which also finds clients added
                            // while copying cfactures.
                            if (mbc.clients.Where(x => x.clientid == ff.clientid).FirstOrDefault() == null)
                            {
                                var dcl= listtcl.Where(x => x.clientid == ff.clientid).FirstOrDefault();
                                if (dcl != null)
                                {
                                    mbc.clients.Add(new Model.client()
                                    {
                                        clientid = dcl.clientid,
                                        clientcode = dcl.clientcode,
                                        nom = dcl.nom,
                                        mf = dcl.mf,
                                        rc = dcl.rc,
                                        tel = dcl.tel,
                                        adressefacturation = dcl.adressefacturation,
                                        adresselivraison = dcl.adresselivraison,
                                        fax = dcl.fax,
                                        modepieceid = dcl.modepieceid
                                    });
                                    mbc.SaveChanges();
                                }
                            }
                            // Copy keeps the source cavoirid and number and is stored declared
                            // with etatfactureid 3.
                            mbc.cavoirs.Add(new Model.cavoir()

                            {
                                cavoirid = ff.cavoirid,
                                clientid = ff.clientid,
                                cavoirnumero = ff.cavoirnumero,
                                cavoirdate = ff.cavoirdate,
                                totalbrutht = ff.totalbrutht,
                                siteid = mydbinit.mysite.siteid,
                                droittimbre = ff.droittimbre,
                                declare = true,
                                etatfactureid = 3,
                                modepieceid = ff.modepieceid,
                                raison = ff.raison

                            });
                            mbc.SaveChanges();
                            // Detail lines for this cavoir from the pre-loaded set.
                            foreach (var dd in cavoirdets.Where(x => x.cavoirid == ff.cavoirid))
                            {
                                if (mbc.produits.Where(x => x.produitid == dd.produitid).FirstOrDefault() == null)
                                {
                                    var produitorigine = listprodcts.Where(x => x.produitid == dd.produitid).FirstOrDefault();
                                    if (produitorigine != null)
                                    {
                                        if (mbc.familles.Where(x => x.familleid == produitorigine.familleid).FirstOrDefault() == null)
                                        {
                                            var nfm = listfams.Where(x => x.familleid == produitorigine.familleid).FirstOrDefault();
                                            if (nfm != null)
                                            {
                                                mbc.familles.Add(nfm);
                                                mbc.SaveChanges();
                                            }
                                        }
                                        if (mbc.sousfamilles.Where(x => x.sousfamilleid == produitorigine.sousfamilleid).FirstOrDefault() == null)
                                        {
                                            var snfm = listsfams.Where(x => x.sousfamilleid == produitorigine.sousfamilleid).FirstOrDefault();
                                            if (snfm != null)
                                            {
                                                mbc.sousfamilles.Add(snfm);
                                                mbc.SaveChanges();
                                            }
                                        }
                                        mbc.produits.Add(new Model.produit()

                                        {
                                            produitid = produitorigine.produitid,
                                            produitcode = produitorigine.produitcode,
                                            produitlibelle = produitorigine.produitlibelle,
                                            produitlibellecourt = produitorigine.produitlibellecourt,
                                            typeproduitid = produitorigine.typeproduitid,
                                            familleid = produitorigine.familleid,
                                            sousfamilleid = produitorigine.sousfamilleid,
                                            reference = produitorigine.reference,
                                            uniteid = produitorigine.uniteid,
                                            ht_achat = produitorigine.ht_achat,
                                            ttc_achat = produitorigine.ttc_achat,
                                            ht_vente = produitorigine.ht_vente,
                                            ht_vente2 = produitorigine.ht_vente2,
                                            ttc_vente = produitorigine.ttc_vente,
                                            ttc_vente2 = produitorigine.ttc_vente2,
                                            fodecachat = produitorigine.fodecachat,
                                            dcachat = produitorigine.dcachat,
                                            fodecvente = produitorigine.fodecvente,
                                            dcvente = produitorigine.dcvente,
                                            tvaachat = produitorigine.tvaachat,
                                            tvavente = produitorigine.tvavente,
                                            taxefamilleid = produitorigine.taxefamilleid,
                                            barcode2 = produitorigine.barcode2

                                        });
                                        mbc.SaveChanges();
                                    }

                                }
                                // Same recomputation of vtaxe1, vtaxe2 and vtva from totalhtnet as
                                // for cfacture lines.
                                mbc.detcavoirs.Add(new Model.detcavoir()
                                {
                                    cavoirid = ff.cavoirid,
                                    siteid = mydbinit.mysite.siteid,
                                    produitid = dd.produitid,
                                    description = dd.description,
                                    ht = dd.ht,
                                    ttc = dd.ttc,
                                    qte = dd.qte,
                                    remise = dd.remise,
                                    taxe1 = dd.taxe1,
                                    vtaxe1 = dd.totalhtnet * dd.taxe1 / 100,
                                    taxe2 = dd.taxe2,
                                    vtaxe2 = dd.totalhtnet * dd.taxe2 / 100,
                                    tva = dd.tva,
                                    vtva = dd.totalhtnet * (1 + (dd.taxe1 + dd.taxe2) / 100) * (dd.tva / 100),
                                    taxefamilleid = dd.taxefamilleid,
                                    totalht = dd.totalht,
                                    totalhtnet = dd.totalhtnet,
                                    totalttc = dd.totalttc,
                                    totalttcnet = dd.totalttcnet
                                });
                            }
                            // Saves this cavoir's lines before moving on.
                            mbc.SaveChanges();
                            ic++;

                        }
                        // Copies ffactures, with fournisseurs in place of clients.
                        foreach (var ff in selectedffactures)
                        {
                            pb.UpdateProgress(ic);
                            // Fournisseur check against the target; it is saved immediately when
                            // added, for the same reason as clients.
                            if (mbc.fournisseurs.Where(x => x.fournisseurid == ff.fournisseurid).FirstOrDefault() == null)
                            {
                                var dcl =listfrs.Where(x => x.fournisseurid == ff.fournisseurid).FirstOrDefault();
                                if (dcl != null)
                                {
                                    mbc.fournisseurs.Add(new Model.fournisseur()
                                    {
                                        fournisseurid = dcl.fournisseurid,
                                        fournisseurcode = dcl.fournisseurcode,
                                        nom = dcl.nom,
                                        mf = dcl.mf,
                                        rc = dcl.rc,
                                        tel = dcl.tel,
                                        adressefacturation = dcl.adressefacturation,
                                        adresselivraison = dcl.adresselivraison,
                                        fax = dcl.fax,
                                        modepieceid = dcl.modepieceid
                                    });
                                    mbc.SaveChanges();
                                }
                            }
                            // The header also carries numerointerne. No etatfactureid is set here,
                            // unlike the other three copies.
                            mbc.ffactures.Add(new Model.ffacture()

                            {
                                ffactureid = ff.ffactureid,
                                fournisseurid = ff.fournisseurid,
                                ffacturenumero = ff.ffacturenumero,
                                numerointerne= ff.numerointerne,
                                ffacturedate = ff.ffacturedate,
                                totalbrutht = ff.totalbrutht,
                                siteid = mydbinit.mysite.siteid,
                                droittimbre = ff.droittimbre,
                                declare = true,
                                modepieceid = ff.modepieceid,
                                raison = ff.raison

                            });
                            mbc.SaveChanges();
                            // Detail lines for this ffacture from the pre-loaded set.
                            foreach (var dd in ffactdets.Where(x => x.ffactureid == ff.ffactureid))
                            {
                                if (mbc.produits.Where(x => x.produitid == dd.produitid).FirstOrDefault() == null)
                                {
                                    var produitorigine = listprodcts.Where(x => x.produitid == dd.produitid).FirstOrDefault();
                                    if (produitorigine != null)
                                    {
                                        if (mbc.familles.Where(x => x.familleid == produitorigine.familleid).FirstOrDefault() == null)
                                        {
                                            var nfm = listfams.Where(x => x.familleid == produitorigine.familleid).FirstOrDefault();
                                            if (nfm != null)
                                            {
                                                mbc.familles.Add(nfm);
                                                mbc.SaveChanges();
                                            }
                                        }
                                        if (mbc.sousfamilles.Where(x => x.sousfamilleid == produitorigine.sousfamilleid).FirstOrDefault() == null)
                                        {
                                            var snfm = listsfams.Where(x => x.sousfamilleid == produitorigine.sousfamilleid).FirstOrDefault();
                                            if (snfm != null)
                                            {
                                                mbc.sousfamilles.Add(snfm);
                                                mbc.SaveChanges();
                                            }
                                        }
                                        mbc.produits.Add(new Model.produit()

                                        {
                                            produitid = produitorigine.produitid,
                                            produitcode = produitorigine.produitcode,
                                            produitlibelle = produitorigine.produitlibelle,
                                            produitlibellecourt = produitorigine.produitlibellecourt,
                                            typeproduitid = produitorigine.typeproduitid,
                                            familleid = produitorigine.familleid,
                                            sousfamilleid = produitorigine.sousfamilleid,
                                            reference = produitorigine.reference,
                                            uniteid = produitorigine.uniteid,
                                            ht_achat = produitorigine.ht_achat,
                                            ttc_achat = produitorigine.ttc_achat,
                                            ht_vente = produitorigine.ht_vente,
                                            ht_vente2 = produitorigine.ht_vente2,
                                            ttc_vente = produitorigine.ttc_vente,
                                            ttc_vente2 = produitorigine.ttc_vente2,
                                            fodecachat = produitorigine.fodecachat,
                                            dcachat = produitorigine.dcachat,
                                            fodecvente = produitorigine.fodecvente,
                                            dcvente = produitorigine.dcvente,
                                            tvaachat = produitorigine.tvaachat,
                                            tvavente = produitorigine.tvavente,
                                            taxefamilleid = produitorigine.taxefamilleid,
                                            barcode2 = produitorigine.barcode2

                                        });
                                        mbc.SaveChanges();
                                    }

                                }
                                // Same tax recomputation as for the other detail copies.
                                mbc.detffactures.Add(new Model.detffacture()
                                {
                                    ffactureid = ff.ffactureid,
                                    siteid = mydbinit.mysite.siteid,
                                    produitid = dd.produitid,
                                    description = dd.description,
                                    ht = dd.ht,
                                    ttc = dd.ttc,
                                    qte = dd.qte,
                                    remise = dd.remise,
                                    taxe1 = dd.taxe1,
                                    vtaxe1 = dd.totalhtnet * dd.taxe1 / 100,
                                    taxe2 = dd.taxe2,
                                    vtaxe2 = dd.totalhtnet * dd.taxe2 / 100,
                                    tva = dd.tva,
                                    vtva = dd.totalhtnet * (1 + (dd.taxe1 + dd.taxe2) / 100) * (dd.tva / 100),
                                    taxefamilleid = dd.taxefamilleid,
                                    totalht = dd.totalht,
                                    totalhtnet = dd.totalhtnet,
                                    totalttc = dd.totalttc,
                                    totalttcnet = dd.totalttcnet
                                });
                            }
                            // Saves this ffacture's lines together.
                            mbc.SaveChanges();
                            ic++;

                        }

                        // Copies favoirs last, with the same fournisseur and product handling.
                        foreach (var ff in selectedfavoirs)
                        {
                            pb.UpdateProgress(ic);
                            // Finds fournisseurs added earlier in the run, including those added
                            // while copying ffactures.
                            if (mbc.fournisseurs.Where(x => x.fournisseurid == ff.fournisseurid).FirstOrDefault() == null)
                            {
                                var dcl =listfrs.Where(x => x.fournisseurid == ff.fournisseurid).FirstOrDefault();
                                if (dcl != null)
                                {
                                    mbc.fournisseurs.Add(new Model.fournisseur()
                                    {
                                        fournisseurid = dcl.fournisseurid,
                                        fournisseurcode = dcl.fournisseurcode,
                                        nom = dcl.nom,
                                        mf = dcl.mf,
                                        rc = dcl.rc,
                                        tel = dcl.tel,
                                        adressefacturation = dcl.adressefacturation,
                                        adresselivraison = dcl.adresselivraison,
                                        fax = dcl.fax,
                                        modepieceid = dcl.modepieceid
                                    });
                                    mbc.SaveChanges();
                                }
                            }
                            // Carries numerointerne and is stored declared with etatfactureid 3.
                            mbc.favoirs.Add(new Model.favoir()

                            {
                                favoirid = ff.favoirid,
                                fournisseurid = ff.fournisseurid,
                                favoirnumero = ff.favoirnumero,
                                numerointerne = ff.numerointerne,
                                favoirdate = ff.favoirdate,
                                totalbrutht = ff.totalbrutht,
                                siteid = mydbinit.mysite.siteid,
                                droittimbre = ff.droittimbre,
                                declare = true,
                                etatfactureid = 3,
                                modepieceid = ff.modepieceid,
                                raison = ff.raison

                            });
                            mbc.SaveChanges();
                            // Detail lines for this favoir from the pre-loaded set.
                            foreach (var dd in favdets.Where(x => x.favoirid == ff.favoirid))
                            {
                                if (mbc.produits.Where(x => x.produitid == dd.produitid).FirstOrDefault() == null)
                                {
                                    var produitorigine = listprodcts.Where(x => x.produitid == dd.produitid).FirstOrDefault();
                                    if (produitorigine != null)
                                    {
                                        if (mbc.familles.Where(x => x.familleid == produitorigine.familleid).FirstOrDefault() == null)
                                        {
                                            var nfm = listfams.Where(x => x.familleid == produitorigine.familleid).FirstOrDefault();
                                            if (nfm != null)
                                            {
                                                mbc.familles.Add(nfm);
                                                mbc.SaveChanges();
                                            }
                                        }
                                        if (mbc.sousfamilles.Where(x => x.sousfamilleid == produitorigine.sousfamilleid).FirstOrDefault() == null)
                                        {
                                            var snfm = listsfams.Where(x => x.sousfamilleid == produitorigine.sousfamilleid).FirstOrDefault();
                                            if (snfm != null)
                                            {
                                                mbc.sousfamilles.Add(snfm);
                                                mbc.SaveChanges();
                                            }
                                        }
                                        mbc.produits.Add(new Model.produit()

                                        {
                                            produitid = produitorigine.produitid,
                                            produitcode = produitorigine.produitcode,
                                            produitlibelle = produitorigine.produitlibelle,
                                            produitlibellecourt = produitorigine.produitlibellecourt,
                                            typeproduitid = produitorigine.typeproduitid,
                                            familleid = produitorigine.familleid,
                                            sousfamilleid = produitorigine.sousfamilleid,
                                            reference = produitorigine.reference,
                                            uniteid = produitorigine.uniteid,
                                            ht_achat = produitorigine.ht_achat,
                                            ttc_achat = produitorigine.ttc_achat,
                                            ht_vente = produitorigine.ht_vente,
                                            ht_vente2 = produitorigine.ht_vente2,
                                            ttc_vente = produitorigine.ttc_vente,
                                            ttc_vente2 = produitorigine.ttc_vente2,
                                            fodecachat = produitorigine.fodecachat,
                                            dcachat = produitorigine.dcachat,
                                            fodecvente = produitorigine.fodecvente,
                                            dcvente = produitorigine.dcvente,
                                            tvaachat = produitorigine.tvaachat,
                                            tvavente = produitorigine.tvavente,
                                            taxefamilleid = produitorigine.taxefamilleid,
                                            barcode2 = produitorigine.barcode2

                                        });
                                        mbc.SaveChanges();
                                    }

                                }
                                // Same tax recomputation as for the other detail copies.
                                mbc.detfavoirs.Add(new Model.detfavoir()
                                {
                                    favoirid = ff.favoirid,
                                    siteid = mydbinit.mysite.siteid,
                                    produitid = dd.produitid,
                                    description = dd.description,
                                    ht = dd.ht,
                                    ttc = dd.ttc,
                                    qte = dd.qte,
                                    remise = dd.remise,
                                    taxe1 = dd.taxe1,
                                    vtaxe1 = dd.totalhtnet * dd.taxe1 / 100,
                                    taxe2 = dd.taxe2,
                                    vtaxe2 = dd.totalhtnet * dd.taxe2 / 100,
                                    tva = dd.tva,
                                    vtva = dd.totalhtnet * (1 + (dd.taxe1 + dd.taxe2) / 100) * (dd.tva / 100),
                                    taxefamilleid = dd.taxefamilleid,
                                    totalht = dd.totalht,
                                    totalhtnet = dd.totalhtnet,
                                    totalttc = dd.totalttc,
                                    totalttcnet = dd.totalttcnet
                                });
                            }
                            // Saves this favoir's lines.
                            mbc.SaveChanges();
                            ic++;

                        }

                        // Commits every copy at once. Nothing is marked on the source side until
                        // this point has been reached.
                        mbc.Database.CommitTransaction();

                    }
                    catch (Exception)
                    {
                        // Any failure during copying undoes all inserts of this run, including
                        // clients, fournisseurs, produits, familles and sousfamilles.
                        mbc.Database.RollbackTransaction();
                        // Leaves the handler before the marking phase, so the originals stay
                        // undeclared and remain listed. The outer finally still closes pb.
                        return;
                    }
 
                }





                // A fresh default context for marking the source rows, kept separate from
                // mycontext and the copy context.
                using (var mbc = new Model.departmentContext())
                {
                    try
                    {
                        // All four kinds of update share this transaction, so a partial marking is
                        // rolled back.
                        mbc.Database.BeginTransaction();
                        foreach (var ff in selectedcfactures)
                        {
                     
                            // The {0} placeholder is turned into a database parameter by
                            // ExecuteSqlRaw. One statement runs per selected document, matched by
                            // its id.
                            mbc.Database.ExecuteSqlRaw("update cfactures set declare=true,etatfactureid=3 where cfactureid={0}", ff.cfactureid);

                        }
                        // Marks the selected ffactures the same way.
                        foreach (var ff in selectedffactures)
                        {
                            mbc.Database.ExecuteSqlRaw("update ffactures set declare=true,etatfactureid=3 where ffactureid={0}", ff.ffactureid);

                        }
                        // Marks the selected cavoirs the same way.
                        foreach (var ff in selectedcavoirs)
                        {
                            mbc.Database.ExecuteSqlRaw("update cavoirs set declare=true,etatfactureid=3 where cavoirid={0}", ff.cavoirid);

                        }

                        // Marks the selected favoirs the same way.
                        foreach (var ff in selectedfavoirs)
                        {
                            mbc.Database.ExecuteSqlRaw("update favoirs set declare=true,etatfactureid=3 where favoirid={0}", ff.favoirid);

                        }

                        mbc.SaveChanges();
                        // After this commit, the next remplirdata call excludes these rows through
                        // the declare==false filter.
                        mbc.Database.CommitTransaction();

                    }
                    catch (Exception)
                    {
                        mbc.Database.RollbackTransaction();
                        return;
                    }

                }
                // Closes the progress window before the success message, so the two do not
                // overlap.
                pb?.Close();
                DXMessageBox.Show("Information", "Import Terminé avec sussés");

                // Reloads the lists, which drops the exported rows and clears every grid
                // selection.
                remplirdata();
            }
            catch (Exception)
            {


            }
            finally
            {
                // Runs on every exit path, including the early returns after a rollback. pb is
                // null if the export stopped before the confirmation.
                pb?.Close();
            }
        
        }
    }
}
