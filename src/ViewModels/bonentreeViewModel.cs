/*
 * Edits one bonentree purchase document through the DevExpress single-object view model and its
 * unit of work. It also keeps a separate departmentContext for product, stock and site lookups and
 * for numbering. Detail lines are read into Listedets through Detailvente.GetInfobonentree.
 * Deletes, reordering and site changes on detbonentrees run raw SQL in their own short-lived
 * context and transaction, then call remplirgriddet and/or myrefresh, which reloads the entity by
 * key and so re-enters OnEntityChanged. OnEntityChanged sets the title, client and site, rewrites
 * detail site ids when the site differs from anciensiteid, and asks EditOrder(0) to load the
 * detail frame once, guarded by the Loaded flags. Modal dialogs (email, editmultiple) hook Closed
 * so the document reloads after they close.
 */
using DevExpress.Data.Async.Helpers;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Grid;
using Galvalia.Common;
using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using Galvalia.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.VisualBasic;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Markup;

namespace Galvalia.ViewModels
{
    public class bonentreeViewModel : SingleObjectViewModel<bonentree, long, IdepartmentContextUnitOfWork>
    {
        /// <summary>
        /// Context separate from the unit of work, created on first use of mycontext and then kept
        /// for the life of this view model.
        /// </summary>
        private departmentContext _context;
        protected departmentContext mycontext
        {
            // The first read creates and caches a departmentContext. Later reads return the same
            // instance until the setter replaces it.
            get { return _context ?? (_context = new departmentContext()); }
            set { this._context = value; this.RaisePropertyChanged(x => x.mycontext); }
        }
        /// <summary>
        /// Tells the base class the entity was saved under its key, then reloads it from the store,
        /// which re-runs OnEntityChanged. Unlike myrefresh it leaves anciensiteid as it is. With a
        /// null Entity the first line throws and the exception is caught, so nothing happens.
        /// </summary>
        public void reload()
        {
            try
            {
                this.OnEntitySaved(this.Entity.bonentreeid, this.Entity, false);
                LoadEntityByKey(this.Entity.bonentreeid);
            }
            catch (Exception ex) { }
        }
        /// <summary>
        /// Closed handler of the email dialog. It reloads the document so that anything the dialog
        /// changed is shown.
        /// </summary>
        private void Rr_Closed(object sender, EventArgs e)
        {
            try
            {
                myrefresh();
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Builds the parameters for masteremailViewModel.getparams from the current document
        /// number and client, then shows the dialog modally. For bonentreenumero 42, Mytitle
        /// becomes "Envoi Email BC Achat N° : 42". Errors appear in a message box.
        /// </summary>
        [Command]
        public void SendEmail()
        {
            try
            {
                var rr = new masteremail();
                var vm = new masteremailViewModel(rr);
                Dictionary<string, object> pars = new Dictionary<string, object>();
                pars.Add("documentid", this.Entity.bonentreeid);
                pars.Add("Mytitle", "Envoi Email BC Achat N° : " + this.Entity.bonentreenumero.ToString());
                pars.Add("typeid", 13);
                pars.Add("Myobjet", "BC N° : " + this.Entity.bonentreenumero.ToString());

                pars.Add("clientid", this.Entity.clientid);
                vm.getparams(pars);
                rr.DataContext = vm;
                // Subscribed before ShowDialog, which blocks until the window closes, so the
                // reload runs as soon as it is dismissed.
                rr.Closed += Rr_Closed;
                rr.ShowDialog();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Opens the product history window for one product of this document. It returns silently
        /// when prid is null or the product is not in LookUpproduits, which holds only isachat
        /// products. The client sent is Myclientid, not Entity.clientid.
        /// </summary>
        [Command]
        public void ShowMyJournal(long? prid = null)
        {
            try
            {
                if (!prid.HasValue) return;
                var my = LookUpproduits.Where(x => x.produitid == prid.GetValueOrDefault() && prid.HasValue).FirstOrDefault();
                if (my == null) return;
                var rr = new historiqueproduitView(null);
                Dictionary<string, object> pars = new Dictionary<string, object>();
                pars.Add("documentid", this.Entity.bonentreeid);
                pars.Add("typeid", 13);
                pars.Add("Mytitle", "Historique Achat : " + my.produitlibelle);
                pars.Add("prodid", prid);
                pars.Add("clientid", Myclientid);

                rr.getparams(pars);
                rr.ShowDialog();
            }
            catch (Exception ex)
            {

            }
        }

        public bool Nochangemodestock { get; set; }
        private long? _Myproduitid;
        /// <summary>
        /// Id of the last product picked, set by getproduitbyid and setproduitbycode. It raises
        /// PropertyChanged only when the value really changes.
        /// </summary>
        public long? Myproduitid
        {
            get { return this._Myproduitid; }
            set
            {
                if (this._Myproduitid == value)
                    return;

                this._Myproduitid = value;
                this.RaisePropertyChanged(x => x.Myproduitid);
            }
        }
        private bool _Isedit;
        public bool Isedit
        {
            // The getter recomputes the value from IsNew on every read. A value given to the
            // setter therefore lasts only until the next read.
            get { _Isedit = !IsNew(); return _Isedit; }
            set
            {
                if (_Isedit == value)
                    return;
                _Isedit = value;
                this.RaisePropertyChanged(x => x.Isedit);
            }
        }

        /// <summary>
        /// Runs after the editmultiple dialog closes. It reloads the entity and then rebuilds the
        /// detail grid so that lines added in the dialog appear.
        /// </summary>
        private void Me_Closed(object sender, EventArgs e)
        {
            try
            {
                myrefresh();
                remplirgriddet();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Returns qtestock + qtestock2 of the first stock row for the product at the current
        /// Mysiteid. For example, 5 and 2 give 7. It returns 0 when no row exists or the query
        /// throws.
        /// </summary>
        private decimal getstockbyid(long id, long? id2 = null)
        {
            try
            {
                // When id2 is null the third condition is true, so a row with any produit2id can
                // match.
                var stock = mycontext.stocks.AsNoTracking().Where(x => x.produitid == id && x.siteid == Mysiteid && (id2 != null ? x.produit2id == id2 : true)).FirstOrDefault();

                if (stock != null) return stock.qtestock + stock.qtestock2;
            }
            catch (Exception ex) { }
            return 0;
        }
        public produitsview SelectedProduct { get; set; }
        /// <summary>
        /// Fills the detail line vv from the product found in LookUpproduits. The in modifier only
        /// stops vv from being reassigned; its properties are still changed. In Istaillecouleur
        /// mode the editmultiple dialog opens instead, and vv is left untouched.
        /// </summary>
        public void getproduitbyid(long? id, in Detailvente vv)
        {
            try
            {
                if (vv == null) return;
                var produit = LookUpproduits.Where(x => x.produitid == id.GetValueOrDefault() && id.HasValue).FirstOrDefault();
                if (produit != null)
                {
                    if (mydbinit.Istaillecouleur)
                    {
                        // The dialog receives the document date, key and current site. Its Closed
                        // event is wired to Me_Closed, which reloads the grid.
                        var vm = new editmultiple(this.Entity.bonentreedate, 15, (produit.produitid), this.Entity.bonentreeid, true, true, Mysiteid, null, 0, produit, false, null);
                        vm.Closed += Me_Closed;
                        vm.ShowDialog();

                        return;
                    }

                    SelectedProduct = produit;
                    Myproduitid = produit.produitid;
                    vv.produitid = Myproduitid;
                    vv.libelle = produit.produitlibelle;
                    vv.code = produit.produitcode;
                    vv.reference = produit.reference;
                    vv.dc = produit.dcachat;
                    vv.fodec = produit.fodecachat;
                    vv.tva = produit.tvaachat;
                    vv.prixht = produit.ht_achat;
                    vv.remise = produit.remise_achat;
                    vv.remise2 = 0m;
                    vv.remise3 = 0m;
                    // Unit TTC price is the HT price raised by dcachat + fodecachat percent, then
                    // by tvaachat percent. For example, 100 with 1, 1 and 19 gives 100 × 1.02 ×
                    // 1.19 = 121.38.
                    vv.prixttc = produit.ht_achat * (1 + (produit.dcachat + produit.fodecachat) / 100) * (1 + (produit.tvaachat / 100));
                    vv.taxefamilleid = produit.taxefamilleid;
                    // The line starts at quantity 1, so every total below equals one unit's value.
                    vv.qte = 1;
                    vv.totalht = produit.ht_achat;
                    // Net HT applies remise_achat as a percentage. For example, 100 with remise 10
                    // gives 90.
                    vv.totalhtnet = (vv.totalht * (1 - (produit.remise_achat / 100)));
                    vv.totalttc = vv.prixttc;
                    // Net TTC applies the discount first and then the same two tax factors. With
                    // the example values this is 100 × 0.9 × 1.02 × 1.19 = 109.242. prixttcnet
                    // copies it because qte is 1.
                    vv.totalttcnet = (produit.ht_achat * (1 - (produit.remise_achat / 100)) * (1 + (produit.dcachat + produit.fodecachat) / 100) * (1 + (produit.tvaachat / 100)));
                    vv.prixttcnet = vv.totalttcnet;
                    // Stock is read without id2, so the first row for the product at this site
                    // counts, whatever its produit2id.
                    vv.qtestock = getstockbyid(produit.produitid);

                }
                else
                {
                    // When no product matches (or id is null), the line is blanked to empty
                    // strings and zeros. qte is not reset and keeps its previous value.
                    Myproduitid = null;
                    vv.produitid = null;
                    vv.libelle = "";
                    vv.code = "";
                    vv.reference = "";
                    vv.dc = 0;
                    vv.fodec = 0;
                    vv.tva = 0;
                    vv.prixht = 0;
                    vv.remise = 0;
                    vv.remise2 = 0;
                    vv.remise3 = 0;
                    vv.prixttc = 0;
                    vv.taxefamilleid = 0;
                    vv.totalht = 0;
                    vv.totalhtnet = 0;
                    vv.totalttc = 0;
                    vv.totalttcnet = 0;
                    vv.qtestock = 0;
                    vv.prixttcnet = 0;
                }
            }
            catch (Exception ex) { }
        }
        /// <summary>
        /// Resolves typed text to a product id only and does not fill a line. Matching ignores case
        /// on produitcode, reference or barcode2, and on produitid when the text parses as a long.
        /// The first hit in produitcode order wins. For example, "123" can match code "123" or id
        /// 123, whichever comes first. Empty text or no hit sets Myproduitid to null.
        /// </summary>
        public void setproduitbycode(string code)
        {
            try
            {
                if (string.IsNullOrEmpty(code))
                {
                    Myproduitid = null;
                    return;
                }

                var has = long.TryParse(code, out long myid);
                var produit = LookUpproduits.Where(x => x.produitcode.ToLower() == code.ToLower()
                || (x.reference != null && x.reference.ToLower() == code.ToLower())
                || (x.barcode2 != null && x.barcode2.ToLower() == code.ToLower())
                 || (has && x.produitid == myid)
                ).FirstOrDefault();
                if (produit != null)
                {
                    Myproduitid = produit.produitid;
                }
                else
                {
                    Myproduitid = null;
                }
            }
            catch (Exception ex)
            {
            }
        }
        private ObservableCollection<produitsview> _LookUpproduits;
        /// <summary>
        /// Products with isachat set, ordered by produitcode and loaded untracked on first read.
        /// The list stays cached until remplirproduit or the setter replaces it. Every product
        /// lookup in this view model searches this list.
        /// </summary>
        public ObservableCollection<produitsview> LookUpproduits
        {
            get
            {
                if (_LookUpproduits == null)
                {
                    _LookUpproduits = new ObservableCollection<produitsview>(mycontext.produitsviews.AsNoTracking().Where(x => x.isachat).OrderBy(v => v.produitcode));

                }
                return _LookUpproduits;
            }
            set
            {
                if (_LookUpproduits == value)
                    return;
                _LookUpproduits = value;
                this.RaisePropertyChanged(x => x.LookUpproduits);
            }
        }
        /// <summary>
        /// Re-queries the product list so that products created since the first load become
        /// selectable.
        /// </summary>
        public void remplirproduit()
        {
            try
            {
                LookUpproduits = new ObservableCollection<produitsview>(mycontext.produitsviews.AsNoTracking().Where(x => x.isachat).OrderBy(v => v.produitcode));
                this.RaisePropertyChanged(x => x.LookUpproduits);
            }
            catch (Exception ex)
            {
            }


        }



        /// <summary>
        /// Deletes one detail line by detbonentreeid inside its own context and transaction. Values
        /// passed to ExecuteSqlRaw for the {n} placeholders are sent as parameters. When
        /// prodidparent is positive, it also deletes every line of this document whose produitid
        /// equals prodidparent. A failure rolls back, but the grid and entity are still reloaded
        /// afterwards.
        /// </summary>
        public void deleterowdet(long id, long prodidparent = 0)
        {
            try
            {
                using (var context = new departmentContext())
                {
                    try
                    {
                        context.Database.BeginTransaction();

                        if (prodidparent > 0)
                        {
                            context.Database.ExecuteSqlRaw("delete from detbonentrees where bonentreeid={0} and (detbonentreeid={1} or produitid={2})", this.Entity.bonentreeid, id, prodidparent);
                        }
                        else
                        {
                            context.Database.ExecuteSqlRaw("delete from detbonentrees where bonentreeid={0} and detbonentreeid={1}", this.Entity.bonentreeid, id);

                        }
                        context.SaveChanges();
                        context.Database.CommitTransaction();
                    }
                    catch (Exception ex) { context.Database.RollbackTransaction(); }
                }
                // The detail list is rebuilt first, then the entity is reloaded so the header
                // reflects the state after the delete.
                remplirgriddet();
                myrefresh();
            }
            catch (Exception ex)
            { }

        }

        /// <summary>
        /// Rewrites ordre for every line so that the first item in Listedets gets Count and the
        /// last gets 1. Three lines become 3, 2, 1. Because remplirgriddet sorts by ordre
        /// descending, the reload keeps the on-screen order. A null Listedets makes Any throw, and
        /// the message box shows the error.
        /// </summary>
        public void Rorder(int Mytypeid)
        {
            try
            {
                if (!Listedets.Any()) return;
                using (var myc = new departmentContext())
                {
                    try
                    {
                        var dao = Listedets.Count;
                        myc.Database.BeginTransaction();
                        foreach (var det in Listedets)
                        {
                            myc.Database.ExecuteSqlRaw("update detbonentrees set ordre={0} where detbonentreeid={1} ", dao, det.id);
                            dao--;
                        }
                        myc.Database.CommitTransaction();
                    }
                    catch (Exception ex) { myc.Database.RollbackTransaction(); }
                }
                remplirgriddet();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        private ObservableCollection<Detailvente> _Listedets;
        /// <summary>
        /// Detail lines shown in the grid. It is null until remplirgriddet runs, and replaced as a
        /// whole on each reload.
        /// </summary>
        public ObservableCollection<Detailvente> Listedets
        {
            get
            {
                return _Listedets;
            }
            set
            {
                if (_Listedets == value)
                    return;
                _Listedets = value;
                this.RaisePropertyChanged(x => x.Listedets);
            }
        }
        /// <summary>
        /// An empty collection is assigned first, so a new, unsaved document shows an empty grid
        /// and stops there. Otherwise the untracked detbonentreeviews rows of this document,
        /// ordered by ordre descending, are converted by Detailvente.GetInfobonentree using the
        /// configured display mode.
        /// </summary>
        public void remplirgriddet()
        {
            try
            {
                Listedets = new ObservableCollection<Detailvente>();
                if (IsNew()) return;
                Listedets = new ObservableCollection<Detailvente>(
                    Detailvente.GetInfobonentree(
                    mycontext.detbonentreeviews.AsNoTracking()
                    .Where(x => x.documentid == this.Entity.bonentreeid).OrderByDescending(x => x.ordre), mydbinit.modeaffichedetdocument));
            }
            catch (Exception ex)
            {
            }
        }
        public WindowState WindowState { get; set; }
        [Command]
        public void Print()
        {
        }
        /// <summary>
        /// ViewModelSource.Create builds the DevExpress POCO subclass, which turns the [Command]
        /// methods into commands and makes virtual properties such as TileEdit raise change
        /// notifications.
        /// </summary>
        public static bonentreeViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null, string docid = null)
        {
            return ViewModelSource.Create(() => new bonentreeViewModel(unitOfWorkFactory, parametre, docid));
        }
        /// <summary>
        /// A field initializer runs before the base constructor, so Mysiteid already holds the
        /// configured site before any entity is loaded.
        /// </summary>
        private int _Mysiteid=mydbinit.mysite.siteid;
        /// <summary>
        /// The base class gets the bonentrees collection and bonentreenumero as the display
        /// property. The factory falls back to UnitOfWorkSource when none is given.
        /// </summary>
        protected bonentreeViewModel(
            IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null, string docid = null)
            : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(),
                 x => x.bonentrees, x => x.bonentreenumero)
        {
            this.OnParameterChanged(parametre);
            Docid = docid; 
        }
        [Command]
        public void Getgridtotal(object obj)
        {
        }
        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);
        }

        public bool Showsite { get; set; }

        /// <summary>
        /// The setter copies a positive site id into Entity.siteid. Zero or a negative value
        /// changes only the property. A null Entity makes a positive assignment throw.
        /// </summary>
        public int Mysiteid
        {
            get
            {
                return _Mysiteid;
            }
            set
            {
                if (_Mysiteid == value) return;
                _Mysiteid = value;
                this.RaisePropertyChanged(x => x.Mysiteid);
                if (_Mysiteid > 0) this.Entity.siteid = this.Mysiteid;
            }
        }
        private Model.site selectedsite;
        public Model.site Selectedsite
        {
            get { return selectedsite; }
            set
            {
                if (selectedsite == value)
                    return;
                selectedsite = value;
                RaisePropertyChanged(() => this.Selectedsite);
            }
        }
        private List<Model.site> _Lookupsite;
        /// <summary>
        /// All sites are read on the first access made after an Entity exists, and this query does
        /// not use AsNoTracking. Before that, the getter returns null.
        /// </summary>
        public List<Model.site> Lookupsite
        {
            get
            {
                if (Entity != null && _Lookupsite == null)
                {
                    _Lookupsite = mycontext.sites.ToList();
                }
                return _Lookupsite;
            }
            set
            {
                if (_Lookupsite == value)
                    return;
                _Lookupsite = value;
                this.RaisePropertyChanged(x => x.Lookupsite);
            }
        }
        public virtual string TileEdit { get; set; }
        /// <summary>
        /// Runs whenever the base class sets or reloads the entity. It refreshes the title, client
        /// and site. If the site differs from the one recorded at the previous load, it rewrites
        /// the detail site ids and clears Loadeddetail. It then asks for the detail frame and
        /// records the current site in anciensiteid. Errors appear in a message box.
        /// </summary>
        protected override void OnEntityChanged()
        {
            try
            {
                base.OnEntityChanged();
                if (Entity != null && this.Repository.HasPrimaryKey(Entity))
                {
                    if (IsNew()) TileEdit = "Nouveau Bon Entrée";
                    else TileEdit = "Bon Entrée N° " + Entity.bonentreenumero.ToString();
                    if (Entity.clientid.HasValue)
                    {
                        // A null clientid leaves Myclientid at its previous value.
                        Myclientid = Entity.clientid.Value;
                        this.RaisePropertyChanged(vm => vm.Myclientid);
                    }
                    Showsite = mydbinit.showsite;
                    this.RaisePropertyChanged(vm => vm.Showsite);
                    // Goes through the setter, which writes the same value back to Entity.siteid.
                    Mysiteid = Entity.siteid;

                    this.RaisePropertyChanged(vm => vm.Mysiteid);

                    // For example, if the previous load had site 2 and the reloaded entity has
                    // site 3, detail lines are moved to site 3. anciensiteid starts at 0, so the
                    // first load never triggers this.
                    if (anciensiteid > 0 && anciensiteid != Mysiteid)
                    {
                        recalculdet();
                        Loadeddetail = false;
                    }
                    // Loadeddetail was just reset after a site change, so the detail frame is
                    // navigated again where EditOrder allows it.
                    EditOrder(0);
                    anciensiteid = Mysiteid;

                }
            }
            catch (Exception exx)
            {
                MessageBox.Show(exx.Message);
            }
        }
        /// <summary>
        /// Sets siteid on every detbonentrees row of this document to Mysiteid in one transaction.
        /// It then reloads through myrefresh, which first sets anciensiteid to Mysiteid, so the
        /// nested OnEntityChanged finds no site change and does not call back here.
        /// </summary>
        public void recalculdet()
        {
            try
            {
                using (var context = new departmentContext())
                {
                    try
                    {
                        context.Database.BeginTransaction();

                        context.Database.ExecuteSqlRaw("update detbonentrees set siteid={0} where bonentreeid={1}", Mysiteid, Entity.bonentreeid);

                        context.Database.CommitTransaction();
                    }
                    catch (Exception ex) { context.Database.RollbackTransaction(); }
                }
                myrefresh();
            }
            catch (Exception ex)
            { DXMessageBox.Show(ex.Message); }
        }
        /// <summary>
        /// Setting Entity to null and back forces the base entity-change handling and bindings to
        /// run again. RaisePropertiesChanged then refreshes every bound property.
        /// </summary>
        private void ChildViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var temp = this.Entity;
            this.Entity = null;
            this.Entity = temp;
            this.RaisePropertiesChanged();
        }
        /// <summary>
        /// Before the base save, the selected client's id is copied onto the document. A new
        /// document gets the configured site when none is chosen, and a number from
        /// bonentree.Getnumber for the year of bonentreedate. Errors in these steps are ignored,
        /// and the base save still runs.
        /// </summary>
        protected override bool SaveCore()
        {

            try
            {
                if (this.Selectedclient != null)
                {
                    this.Entity.clientid = Selectedclient.clientid;
                }
                if (IsNew())
                {
                    if (Mysiteid <= 0) Entity.siteid = mydbinit.mysite.siteid;
                    Entity.bonentreenumero = bonentree.Getnumber(this.mycontext.bonentrees, Entity.bonentreedate.Year);
                }
            }
            catch (Exception ex)
            {
            }
            return base.SaveCore();

        }
        /// <summary>
        /// Marks the view as loaded, so EditOrder no longer depends on saisiegridrow, and opens the
        /// detail frame for an existing document. Loadedcommande ends up true even for a new
        /// document or after an error.
        /// </summary>
        [Command]
        public void ViewLoaded()
        {
            try
            {
                //charger detail
                if (!IsNew())
                {
                    this.Loadedcommande = true;
                    EditOrder(0);
                }
            }
            catch (Exception ex) { }
            Loadedcommande = true;
        }
        public bool Loadeddetail { get; set; }
        public bool Loadedcommande { get; set; }
        bool Loadednote { get; set; }
        public bool Loadedpiece { get; set; }

        /// <summary>
        /// The parameter is an int tab index: 0 loads the detail frame, 3 the notes and 4 the
        /// attachments. Each one navigates only once, guarded by its Loaded flag. Before
        /// ViewLoaded, only the saisiegridrow setting lets it run. A non-int parameter fails the
        /// cast and the exception is caught.
        /// </summary>
        [Command]
        public virtual void EditOrder(object parameter)
        {
            try
            {
                if (!Loadedcommande)
                {
                    if (!mydbinit.saisiegridrow) return;
                }
                if (parameter != null)
                {
                    if ((int)parameter == 0)
                    {
                        if (!Loadeddetail)
                        {
                            if (this == null || this.Entity == null || this.IsNew()) return;
                            // With saisiegridrow set, no frame is navigated; the detail is only
                            // flagged as loaded.
                            if (mydbinit.saisiegridrow) { this.Loadeddetail = true; }
                            else
                            {
                                var rr = GetService<INavigationService>("dxFrameNavigationServicedetail");
                                var pars = new Dictionary<string, object>();
                                pars.Add("typeid", 8);
                                pars.Add("documentid", Entity.bonentreeid);
                                pars.Add("clientid", Entity.clientid);
                                pars.Add("date", Entity.bonentreedate);
                                pars.Add("siteid", Entity.siteid);
                                // The view model itself is passed as the parent of the navigated
                                // view.
                                rr.Navigate("detailffactureView", pars, this);
                                this.Loadeddetail = true;
                            }
                        }
                    }
                    else if ((int)parameter == 3)
                    {
                        if (!Loadednote)
                        {
                            if (this == null || this.Entity == null || this.IsNew()) return;
                            var rr = GetService<INavigationService>("dxFrameNavigationnote");
                            var pars = new Dictionary<string, object>();
                            pars.Add("typeid", 14);
                            pars.Add("documentid", Entity.bonentreeid);
                            pars.Add("clientid", Entity.clientid);
                            rr.Navigate("noteView", pars, this);
                            Loadednote = true;
                        }
                    }
                    else if ((int)parameter == 4)
                    {
                        if (!Loadedpiece)
                        {
                            if (this == null || this.Entity == null || this.IsNew()) return;

                            var rr = GetService<INavigationService>("dxFrameNavigationpiece");
                            var pars = new Dictionary<string, object>();
                            pars.Add("typeid", 14);
                            pars.Add("documentid", Entity.bonentreeid);
                            pars.Add("clientid", Entity.clientid);
                            rr.Navigate("piecejointeView", pars, this);
                            Loadedpiece = true;
                        }

                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        private long myclientid;
        /// <summary>
        /// Client id taken from the entity in OnEntityChanged and passed to the product history
        /// window.
        /// </summary>
        public long Myclientid
        {
            get { return this.myclientid; }
            set
            {
                if (myclientid == value)
                    return;
                myclientid = value;
                this.RaisePropertyChanged(x => x.Myclientid);
            }
        }
        private object selectedclient2;
        /// <summary>
        /// Receives the row from the asynchronous client lookup and unwraps its OriginalRow into
        /// Selectedclient, which SaveCore copies onto the document. It raises PropertyChanged even
        /// when the value is unchanged. A non-null value that is not a
        /// ReadonlyThreadSafeProxyForObjectFromAnotherThread makes the cast throw.
        /// </summary>
        public object Selectedclient2
        {
            get { return this.selectedclient2; }
            set
            {
                if (this.selectedclient2 != value)
                    this.selectedclient2 = value;

                this.RaisePropertyChanged(x => x.Selectedclient2);
                if (value != null)
                {
                    ReadonlyThreadSafeProxyForObjectFromAnotherThread pap = (ReadonlyThreadSafeProxyForObjectFromAnotherThread)value;
                    if (pap.OriginalRow != null)
                    {
                        this.Selectedclient = (Galvalia.Model.client)pap.OriginalRow;
                    }
                    else
                    {
                        this.Selectedclient = null;
                    }
                }
                else
                {
                    // value is null here, so this clears Selectedclient whenever it is set.
                    if (this.Selectedclient != value)
                        this.Selectedclient = null;
                }
            }
        }
        private Galvalia.Model.client selectedclient;
        public Galvalia.Model.client Selectedclient
        {
            get { return selectedclient; }
            set
            {
                if (selectedclient == value)
                    return;
                selectedclient = value;
                this.RaisePropertyChanged(x => x.Selectedclient);
            }
        }
        private Galvalia.Model.modepiece selectedmode;
        public Galvalia.Model.modepiece Selectedmode
        {
            get { return selectedmode; }
            set
            {
                if (selectedmode == value)
                    return;
                selectedmode = value;
                this.RaisePropertyChanged(x => x.Selectedmode);
            }
        }
        private Galvalia.Model.etatbl selectedetat;
        public Galvalia.Model.etatbl Selectedetat
        {
            get { return selectedetat; }
            set
            {
                if (selectedetat == value)
                    return;
                selectedetat = value;
                this.RaisePropertyChanged(x => x.Selectedetat);
            }
        }

        /// <summary>
        /// Lookup lists built by the base class from the unit of work collections modepieces,
        /// etatbls and clients. Each one is keyed by its own property expression.
        /// </summary>
        public IEntitiesViewModel<Galvalia.Model.modepiece> Lookupmode
        {

            get
            {
                return GetLookUpEntitiesViewModel((bonentreeViewModel x) => x.Lookupmode, x => x.modepieces);
            }
        }
        public IEntitiesViewModel<Galvalia.Model.etatbl> Lookupetat
        {

            get
            {
                return GetLookUpEntitiesViewModel((bonentreeViewModel x) => x.Lookupetat, x => x.etatbls);
            }
        }

        public IEntitiesViewModel<Galvalia.Model.client> LookUpclients
        {

            get
            {
                return GetLookUpEntitiesViewModel((bonentreeViewModel x) => x.LookUpclients, x => x.clients);
            }
        }
        /// <summary>
        /// Opens an existing produit or client document by Myid. Id 0 or any other model name does
        /// nothing. If arg is not a FindCommandParameters, the as cast yields null, and the
        /// resulting exception is caught.
        /// </summary>
        public void EditDocument(object arg)
        {
            try
            {
                if (arg == null) return;
                var mesParams = arg as FindCommandParametersConverter.FindCommandParameters;
                if (mesParams.Myid == 0) return;
                switch (mesParams.Mymodel)
                {
                    case "produit":
                        DocumentManagerService.ShowExistingEntityDocument<Galvalia.Model.produit, long>(this, mesParams.Myid);
                        break;
                    case "client":
                        DocumentManagerService.ShowExistingEntityDocument<Galvalia.Model.client, long>(this, mesParams.Myid);
                        break;
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Opens a new produit, client or bonentree document from a string key. For bonentree, this
        /// document is closed before the new one opens. Other strings and non-string args do
        /// nothing.
        /// </summary>
        public void CreateDocument(object arg)
        {
            try
            {
                var mes = arg as string;
                if (mes != null)
                {
                    switch (mes)
                    {
                        case "produit":
                            DocumentManagerService.ShowNewEntityDocument<Galvalia.Model.produit>(this);
                            break;
                        case "client":
                            DocumentManagerService.ShowNewEntityDocument<Galvalia.Model.client>(this);
                            break;
                        case "bonentree":
                            Close();
                            DocumentManagerService.ShowNewEntityDocument<bonentree>(this);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Records the current site as anciensiteid before reloading, so the OnEntityChanged
        /// triggered by the reload does not treat the reload as a site change.
        /// </summary>
        public void myrefresh()
        {
            try
            {
                anciensiteid = Mysiteid;
                this.OnEntitySaved(this.Entity.bonentreeid, this.Entity, false);
                LoadEntityByKey(this.Entity.bonentreeid);
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Site id recorded at the last load or refresh. It starts at 0, which the site-change test
        /// in OnEntityChanged ignores.
        /// </summary>
        int anciensiteid;

        /// <summary>
        /// Sends the loaded document to mycalcul.PrintMybonentree. It does nothing when no entity
        /// is loaded, and errors appear in a message box.
        /// </summary>
        [Command]
        public void MyPrint(object obj)
        {
            try
            {
                if (Entity != null)
                {
                    mycalcul.PrintMybonentree(Entity);
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }


    }
}
