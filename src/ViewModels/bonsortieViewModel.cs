/*
 * Edits one bonsortie record, keyed by a long, through the department unit of work, and gives a
 * WPF view its lookups, line grid and commands. A separate departmentContext called mycontext is
 * created on first use and runs the no-tracking reads that fill the product, site, client and
 * ccommande lists. Writes to detbonsorties rows go through raw SQL in short-lived contexts, each
 * inside its own transaction, and are then followed by remplirgriddet and myrefresh to rebuild
 * Listedets and reload Entity. OnEntityChanged copies the site, ccid and client ids from Entity
 * into Mysiteid, Myccid and Myclientid, and those setters write positive values back into Entity.
 * EditOrder navigates the detail, note and attachment panes once each, guarded by the Loaded
 * flags.
 */
using DevExpress.Data.Async.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Mvvm.DataModel;
using Microsoft.EntityFrameworkCore;
using Galvalia.Common;
using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using Galvalia.Views;

namespace Galvalia.ViewModels
{
    public class bonsortieViewModel : Galvalia.Common.SingleObjectViewModel<Galvalia.Model.bonsortie, long, Galvalia.departmentContextDataModel.IdepartmentContextUnitOfWork>
    {
        /// <summary>
        /// bonsortieViewModel()
        ///  Factory method that creates a new instance of the bonsortieViewModel as a POCO view model.
        /// </summary>
        public static bonsortieViewModel Create( DevExpress.Mvvm.DataModel.IUnitOfWorkFactory<Galvalia.departmentContextDataModel.IdepartmentContextUnitOfWork> unitOfWorkFactory = null, DevExpress.Mvvm.ViewModel.ViewModelInitInfo parametre = null,string docid = null,long ccid=0,long cltid=0)
        {
            // ViewModelSource.Create returns a DevExpress runtime subclass of this type. That is
            // why the constructor is protected and why virtual auto-properties such as TileEdit
            // raise change notifications.
            return ViewModelSource.Create(() => new bonsortieViewModel( unitOfWorkFactory, parametre,  docid,  ccid,  cltid));
        }
        /// <summary>
        /// Backing field for mycontext. It stays null until the first read of mycontext, and that
        /// one instance is then reused by every lookup query in this class.
        /// </summary>
        private Galvalia.Model.departmentContext _context;
        protected Galvalia.Model.departmentContext mycontext
        {
            get
            {
                return _context ?? (_context = new Galvalia.Model.departmentContext());
            }
            set
            {
                _context = value;
                this.RaisePropertyChanged(x => mycontext);
            }
        }
        /// <summary>
        /// Runs the same two steps as myrefresh: it hands Entity to OnEntitySaved and then reloads
        /// it by bonsortieid. Unlike myrefresh, it does not copy Mysiteid into anciensiteid first.
        /// </summary>
        public void reload()
        {
            try
            {
                OnEntitySaved(Entity.bonsortieid, Entity, false);
                LoadEntityByKey(Entity.bonsortieid);
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Subscribed to the email window's Closed event in SendEmail, so the entity is reread once
        /// that dialog ends.
        /// </summary>
        void Rr_Closed(object sender, EventArgs e)
        {
            try
            {
                myrefresh();
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Opens masteremail modally. Its view model gets a dictionary with the document id, title,
        /// subject, typeid 13 and client id through getparams before the window is shown. Any
        /// exception raised while building or showing the window is displayed in a DXMessageBox.
        /// </summary>
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void SendEmail()
        {
            try
            {


                masteremail rr = new masteremail();
                var vm = new masteremailViewModel(rr);
                var dico = new Dictionary<string, object>();

                dico.Add("documentid", Entity.bonsortieid);
                dico.Add("Mytitle", "Envoi Email BC Achat N° : " + Entity.bonsortienumero.ToString());
                dico.Add("typeid", 13);

                dico.Add("Myobjet", "BC N° : " + Entity.bonsortienumero.ToString());
                dico.Add("clientid", Entity.clientid);


                vm.getparams(dico);
                rr.DataContext = vm;
                // The handler is attached before ShowDialog because ShowDialog blocks until the
                // window closes.
                rr.Closed += Rr_Closed;
                rr.ShowDialog();
            }


            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Opens historiqueproduitView modally for one product. The dialog gets the document id,
        /// typeid 13, a title built from the product label, the product id and Myclientid.
        /// </summary>
        [Command]
        public void ShowMyJournal(long? prid = null)
        {
            try
            {
                // A null prid returns without opening anything.
                if (prid is null)
                    return;





                // The search only covers LookUpproduits, which holds products with isachat true. A
                // product outside that set ends the method here with no dialog.
                var produit = LookUpproduits.Where(x => x.produitid == prid).FirstOrDefault();
                if (produit == null)
                { return; }


                var vm = new historiqueproduitView(null);
                var dico = new Dictionary<string, object>
                {
                    { "documentid", Entity.bonsortieid },
                    { "typeid", 13 },
                    { "Mytitle", "Historique Achat : " + produit.produitlibelle },
                    { "prodid", prid },
                    { "clientid", Myclientid }
                };



                vm.getparams(dico);


                vm.ShowDialog();

            }
            catch (Exception ex)
            {

            }






        }

        public bool Nochangemodestock { get; set; }
        private long? _Myproduitid;
        /// <summary>
        /// The equality check skips the notification when the same id is assigned again, including
        /// null to null.
        /// </summary>
        public long? Myproduitid
        {
            get
            {
                return _Myproduitid;
            }
            set
            {
                if (_Myproduitid == value)
                    return;
                _Myproduitid = value;
                this.RaisePropertyChanged(x => Myproduitid);

            }
        }
        private bool _Isedit;
        /// <summary>
        /// The getter recomputes the value from IsNew on every read, so a value set earlier is
        /// replaced at the next read. The setter only raises a notification when the stored flag
        /// actually changes.
        /// </summary>
        public bool Isedit
        {
            get
            {
                _Isedit = !IsNew();
                return _Isedit;
            }
            set
            {
                if (_Isedit == value)
                    return;
                _Isedit = value;
                this.RaisePropertyChanged(x => Isedit);
            }
        }

        /// <summary>
        /// Closed handler for the editmultiple window opened in getproduitbyid. It reloads the
        /// entity and rebuilds Listedets so the grid shows what is stored after that window ends.
        /// </summary>
        void Me_Closed(object sender, EventArgs e)
        {
            try
            {
                myrefresh();
                remplirgriddet();

            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Returns qtestock plus qtestock2 from the first stocks row that matches the product and
        /// the current Mysiteid, narrowed by produit2id when id2 is given. For example, qtestock 5
        /// and qtestock2 2 give 7. It returns 0 when no row matches or the query throws.
        /// </summary>
        decimal getstockbyid(long id, long? id2 = null)
        {
                try
                {
                    // When id2 is null, the conditional becomes true, so the produit2id filter has
                    // no effect.
                    var st = mycontext.stocks.AsNoTracking().Where(  x => x.produitid == id && x.siteid==Mysiteid &&  (id2 != null ?  x.produit2id == id2 : true)).FirstOrDefault();
                    if (st != null)
                    {
                        return st.qtestock + st.qtestock2;
                    }



                }
                catch (Exception ss)
                {


                }
          return 0;


        }

        public Galvalia.Model.produitsview SelectedProduct { get; set; }
        /// <summary>
        /// Fills a grid line from the purchase product with the given id. The in modifier stops the
        /// caller's reference from being replaced, but the line's properties are still set here. A
        /// null vv returns at once.
        /// </summary>
        public void getproduitbyid(long? id, in Detailvente vv)
        {
          
            try
            {
                 if (vv == null)
                { return; }
                var produit = LookUpproduits.Where(x => x.produitid == id).FirstOrDefault();

                if (produit != null)
                {
                    // With Istaillecouleur set, vv is left unchanged. The editmultiple window
                    // takes over for this product, and Me_Closed reloads the grid after it closes.
                    if (mydbinit.Istaillecouleur)
                    {
                        editmultiple winmul = new editmultiple(Entity.bonsortiedate, 15,  produit.produitid, Entity.bonsortieid, true, true, Mysiteid, null, 0, produit);
                        winmul.Closed += Me_Closed;
                       winmul.ShowDialog();
                    }
                    else
                    {
                        SelectedProduct = produit;
                        Myproduitid = produit.produitid; vv.produitid = Myproduitid;
                        vv.libelle = produit.produitlibelle; vv.code = produit.produitcode; vv.reference = produit.reference; vv.dc = produit.dcachat;vv.fodec = produit.fodecachat;
                        vv.tva = produit.tvaachat;vv.prixht = produit.ht_achat;vv.remise = produit.remise_achat; vv.remise2 = 0;vv.remise3 = 0;
                        // Unit price including taxes is ht × (1 + (dc + fodec)/100) × (1 +
                        // tva/100). For example, ht 100, dc 0, fodec 1 and tva 19 give 100 × 1.01
                        // × 1.19 = 120.19.
                        vv.prixttc = produit.ht_achat * (1 + (produit.dcachat + produit.fodecachat) / 100) * (1 + produit.tvaachat / 100);
                        vv.taxefamilleid = produit.taxefamilleid;

                        // Quantity starts at 1, so totalht equals the unit price. totalhtnet then
                        // takes off remise_achat as a percentage: 100 with remise 10 gives 90.
                        vv.qte = 1; vv.totalht = produit.ht_achat; vv.totalhtnet = vv.totalht * (1 - produit.remise_achat / 100);
                        // The net total applies the discount first and then both tax factors. For
                        // example, 100 × 0.9 × 1.01 × 1.19 = 108.171.
                        vv.totalttc = vv.prixttc; vv.totalttcnet = produit.ht_achat * (1 - produit.remise_achat / 100) * (1 + (produit.dcachat + produit.fodecachat) / 100) * (1 + produit.tvaachat / 100);
                        vv.prixttcnet = vv.totalttcnet;
                            // Stock is read for the current site without a produit2id filter.
                            vv.qtestock = getstockbyid(produit.produitid);

                    }
                }
                else
                {
                    // For an unknown id, every product-derived field is cleared to empty strings
                    // or zero and Myproduitid becomes null. vv.qte keeps its current value.
                    Myproduitid = null; vv.produitid = null; vv.libelle = ""; vv.code = "";vv.reference = "";
                    vv.dc = 0;vv.fodec = 0;vv.tva = 0;vv.prixht = 0;vv.remise = 0;vv.remise2 = 0;vv.remise3 = 0;vv.prixttc = 0;vv.taxefamilleid = 0;
                     vv.totalht = 0; vv.totalhtnet = 0;vv.totalttc = 0;vv.totalttcnet = 0;
                            vv.qtestock = 0;
                    vv.prixttcnet = 0;
                }
            }
            catch (Exception ex)
            {


            }
        }
        /// <summary>
        /// Sets Myproduitid from a typed code and does not change any grid line. An empty or null
        /// code clears the id.
        /// </summary>
        public void setproduitbycode(string code)
        {
            try
            {
                if (string.IsNullOrEmpty(code))
                {
                    Myproduitid = null;
                }
                else
                {
                    Int64 val;
                    // conversionResult is true only when the whole code parses as an Int64. Only
                    // in that case can the code also match a produitid.
                    bool conversionResult = Int64.TryParse(code, out val);


                    // Matching runs in memory over LookUpproduits and ignores case. It compares
                    // against produitcode, reference, barcode2, or produitid when the code is
                    // numeric. The first hit in produitcode order wins, so "123" picks whichever
                    // comes first between a product coded "123" and the product whose id is 123.
                    var produit = LookUpproduits.Where(x => x.produitcode.ToLower() == code.ToLower() || (x.reference != null && x.reference.ToLower() == code.ToLower()) || (x.barcode2 != null && x.barcode2.ToLower() == code.ToLower()) || (conversionResult && x.produitid == val)).FirstOrDefault();

                    if (produit != null)
                    {

                        Myproduitid = produit.produitid;
                    }
                    else
                    {

                        Myproduitid = null;
                    }

                }
            }
            catch (Exception ex)
            {


            }

        }
        /// <summary>
        /// Cached purchase-product list. It is filled on the first get and replaced only through
        /// the setter or remplirproduit.
        /// </summary>
        private ObservableCollection<Galvalia.Model.produitsview> _LookUpproduits;
        public ObservableCollection<Galvalia.Model.produitsview> LookUpproduits
        {
            get
            {

                if (_LookUpproduits == null)
                {


                    // Loads only products with isachat true, without change tracking, ordered by
                    // produitcode. setproduitbycode's first-match rule depends on this order.
                    _LookUpproduits = new ObservableCollection<Galvalia.Model.produitsview>(mycontext.produitsviews.AsNoTracking().Where(x =>  x.isachat ==true).OrderBy(v => v.produitcode));
                }
                return _LookUpproduits;
            }
            set
            {
                if (_LookUpproduits == value)
                    return;
                _LookUpproduits = value;
                this.RaisePropertyChanged(x => LookUpproduits);


            }
        }
        /// <summary>
        /// Replaces the cached product list with a fresh query using the same filter and order,
        /// then raises the LookUpproduits notification.
        /// </summary>
        public void remplirproduit()
        {
            try
            {
                LookUpproduits = new ObservableCollection<Galvalia.Model.produitsview>(mycontext.produitsviews.AsNoTracking().Where(x =>  x.isachat == true).OrderBy(v => v.produitcode));

                this.RaisePropertyChanged(x => LookUpproduits);
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Deletes one detail row of the current bonsortie by detbonsortieid. When prodidparent is
        /// positive, the same statement also deletes every row of this bonsortie whose produitid
        /// equals prodidparent.
        /// </summary>
        public void deleterowdet(long id, long prodidparent = 0)
        {
            try
            {
                using (var context = new Galvalia.Model.departmentContext())
                {
                    try
                    {
                        // The delete runs in a transaction on its own context, and any failure
                        // rolls it back. The {0}-style placeholders are passed to ExecuteSqlRaw as
                        // parameters rather than pasted into the SQL text.
                        context.Database.BeginTransaction();
                        if (prodidparent > 0)
                        {
                            context.Database.ExecuteSqlRaw("delete from detbonsorties where bonsortieid={0} and (detbonsortieid={1} or produitid={2})", Entity.bonsortieid, id, prodidparent);
                        }
                        else
                        {
                            context.Database.ExecuteSqlRaw("delete from detbonsorties where bonsortieid={0} and detbonsortieid={1}", Entity.bonsortieid, id);
                        }
                        context.SaveChanges();
                        context.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        context.Database.RollbackTransaction();
                    }


                }
                // The grid rebuild and entity reload run whether the delete committed or rolled
                // back.
                remplirgriddet();
                myrefresh();
               
            }
            catch (Exception ex)
            {


            }
        }

        /// <summary>
        /// Saves the grid's current row order into the ordre column. Because remplirgriddet sorts
        /// by ordre descending, the first row gets the highest number. For example, three rows
        /// receive 3, 2 and 1.
        /// </summary>
        public void Rorder(Int32 Mytypeid)
        {
            try
            {
                // An empty list returns without opening a context. A null list throws in Any, and
                // the outer catch shows the message.
                if (!Listedets.Any())
                    return;
                using (var context = new Galvalia.Model.departmentContext())
                {
                    try
                    {
                        Int32 valeq = Listedets.Count;
                        context.Database.BeginTransaction();
                        foreach (var item in Listedets)
                        {
                            // Each update targets the row whose detbonsortieid equals the line's
                            // id. All updates commit together or all roll back.
                            context.Database.ExecuteSqlRaw("update detbonsorties set ordre={0} where detbonsortieid={1} ", valeq, item.id);
                            valeq = valeq - 1;
                        }
                        context.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        context.Database.RollbackTransaction();
                    }


                }
                remplirgriddet();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private ObservableCollection<Detailvente> _Listedets;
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
                this.RaisePropertyChanged(x => Listedets);
            }
        }

        /// <summary>
        /// Rebuilds Listedets from detbonsortieviews for this bonsortie, ordered by ordre
        /// descending. The rows go through Detailvente.GetInfobonsortie with the display mode from
        /// modeaffichedetdocument.
        /// </summary>
        public void remplirgriddet()
        {
            try
            {
                // The list is emptied first, so a new, unsaved entity returns with an empty grid
                // instead of the previous rows.
                Listedets = new ObservableCollection<Detailvente>();
                if (IsNew())
                    return;
                Listedets = new ObservableCollection<Detailvente>(Detailvente.GetInfobonsortie(mycontext.detbonsortieviews.AsNoTracking().Where(x => x.documentid == Entity.bonsortieid).OrderByDescending(x => x.ordre), mydbinit.modeaffichedetdocument));
            }
            catch (Exception ex)
            {

            }


        }


        public WindowState WindowState { get; set; }
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Print()
        {

        }
        /// <summary>
        /// Starts from mydbinit.mysite.siteid, read when the instance is created. OnEntityChanged
        /// later replaces it with the entity's own siteid.
        /// </summary>
        private Int32 _Mysiteid = mydbinit.mysite.siteid;

        // This constructor is declared as protected to prevent direct usage.
        // Call a static Create method to obtain a view model instance.
        protected bonsortieViewModel( DevExpress.Mvvm.DataModel.IUnitOfWorkFactory<Galvalia.departmentContextDataModel.IdepartmentContextUnitOfWork> unitOfWorkFactory = null,
            DevExpress.Mvvm.ViewModel.ViewModelInitInfo parametre = null,string docid = null,long ccid=0,long cltid=0)
            : base(unitOfWorkFactory ?? Galvalia.departmentContextDataModel.UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.bonsorties, x => x.bonsortienumero)
        {
          
            // Hands parametre to OnParameterChanged. This happens before the ccid and client
            // setters run.
            this.OnParameterChanged(parametre);
            this.Docid = docid;
            // Zero leaves Myccid and Myclientid untouched. Their setters are reached only for
            // positive ids, and those setters also write into Entity and reload lists.
            if (ccid > 0)
            {
                this.Myccid =  ccid;
            }
            if(cltid >0)
            {
                this.Myclientid = cltid;
            }
        }
        public Boolean Showsite { get; set; }
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Getgridtotal(object obj)
        {
        }
        /// <summary>
        /// Only forwards to the base implementation.
        /// </summary>
        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);
        }

        /// <summary>
        /// A positive site id is also copied into Entity.siteid. Zero or a negative value is kept
        /// only in this view model.
        /// </summary>
        public Int32 Mysiteid
        {
            get
            {
                return _Mysiteid;
            }
            set
            {
                if (_Mysiteid == value)
                    return;
                _Mysiteid = value;
                this.RaisePropertyChanged(x => Mysiteid);
                if (_Mysiteid > 0)
                {
                    Entity.siteid = Mysiteid;
                }
            }
        }
        private Galvalia.Model.site selectedsite;
        public Galvalia.Model.site Selectedsite
        {
            get { return selectedsite; }
            set
            {
                if (selectedsite == value)
                    return;
                selectedsite = value;
                this.RaisePropertyChanged(x => Selectedsite);
            }
        }
        /// <summary>
        /// Stays null until Entity is non-null. From then on, the full sites table is loaded once
        /// through mycontext and cached.
        /// </summary>
        private List<Galvalia.Model.site> _Lookupsite;
        public List<Galvalia.Model.site> Lookupsite
        {
            get
            {

                if ((Entity != null) && (_Lookupsite == null))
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
                this.RaisePropertyChanged(x => Lookupsite);
            }
        }
        public virtual string TileEdit { get; set; }
        /// <summary>
        /// Site id seen at the last OnEntityChanged or myrefresh. It starts at 0, so the first load
        /// never counts as a site change.
        /// </summary>
        private int anciensiteid ;
        /// <summary>
        /// Runs only for a non-null Entity that the repository says has a primary key. It sets the
        /// title, copies site, ccid and client ids from Entity, and handles a site change. It then
        /// tries to open the detail pane and records the site for the next comparison.
        /// </summary>
        protected override void OnEntityChanged()
        {
            try
            {
                base.OnEntityChanged();
                if (Entity != null && (Repository.HasPrimaryKey(Entity)))
                {
                    if (IsNew())
                    {
                        TileEdit = "Nouveau Bon Sortie";

                    }
                    else
                    {
                        TileEdit = "Bon Sortie N° " + Entity.bonsortienumero.ToString();
                    }
                    
                    Showsite = mydbinit.showsite;
                    this.RaisePropertyChanged(vm => vm.Showsite);
                    // Assigning Mysiteid copies the same positive value back into Entity.siteid
                    // through the setter.
                    Mysiteid = Entity.siteid;
                    this.RaisePropertyChanged(vm => vm.Mysiteid);
                    if (Entity.ccommandeid != null)
                    {
                        Myccid = Convert.ToInt64(Entity.ccommandeid);
                        this.RaisePropertyChanged(vm => vm.Myccid);
                    }
                    if (Entity.clientid != null)
                    {
                        Myclientid = Convert.ToInt64(Entity.clientid);
                        this.RaisePropertyChanged(vm => vm.Myclientid);
                    }
                    // When the site differs from the one seen last time, every detail row is moved
                    // to the new site and the detail pane is marked unloaded. For example,
                    // anciensiteid 1 with Entity.siteid 2 sets all rows to site 2. EditOrder(0)
                    // then navigates the pane again.
                    if (anciensiteid > 0 && anciensiteid != Mysiteid)
                    {
                        recalculdet();
                        Loadeddetail = false;
                    }
                    // This call returns at once until ViewLoaded has set Loadedcommande, unless
                    // saisiegridrow is on.
                    EditOrder(0);
                    // The current site is recorded last, so the next call compares against the
                    // site seen in this one.
                    anciensiteid = Mysiteid;







                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Sets siteid on all detbonsorties rows of this bonsortie to Mysiteid in one transaction,
        /// then calls myrefresh. myrefresh copies Mysiteid into anciensiteid before reloading, so a
        /// reload that calls OnEntityChanged again finds no site change.
        /// </summary>
        public void recalculdet()
        {
            try
            {
              

                using (var context = new Galvalia.Model.departmentContext())
                {
                    try
                    {
                        context.Database.BeginTransaction();
                        context.Database.ExecuteSqlRaw("update detbonsorties set siteid={0} where bonsortieid={1}", Mysiteid, Entity.bonsortieid);

                        context.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        context.Database.RollbackTransaction();
                    }


                }
                myrefresh();

            }
            catch (Exception ss)
            {
                DXMessageBox.Show(ss.Message);

            }


        }

        void ChildViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {

            // Force the parent View Model to raise a notification that the Entity (parent) property has changed
            bonsortie tempEntity = Entity;
            Entity = null;
            Entity = tempEntity;
            // RaisePropertiesChanged with no arguments refreshes every binding on this view model,
            // not only Entity.
            this.RaisePropertiesChanged();
        }
        /// <summary>
        /// Before the base save, copies the selected client's id into Entity. For a new record it
        /// also fills a default site and a number. Exceptions in this preparation are swallowed, so
        /// base.SaveCore still runs.
        /// </summary>
        protected override bool SaveCore()
        {

            try
            {
                if (Selectedclient != null)
                {
                    Entity.clientid = Selectedclient.clientid;

                }


                if (IsNew())
                {
                    // A site id of zero or below falls back to the default site from
                    // mydbinit.mysite.
                    if (Mysiteid <= 0)
                    {
                        Entity.siteid = mydbinit.mysite.siteid;
                    }
                    // The number comes from Getnumber over the existing bonsorties for the year of
                    // bonsortiedate. It is set only while the record is new, so a saved record
                    // keeps its number.
                    Entity.bonsortienumero = Galvalia.Model.bonsortie.Getnumber(mycontext.bonsorties.AsNoTracking(), Entity.bonsortiedate.Year);
                }




            }
            catch (Exception ex)
            {

            }
            return base.SaveCore();
            
        }
        /// <summary>
        /// For a saved record, it allows navigation and opens the detail pane. Loadedcommande is
        /// set to true afterwards for new records too, and also when an exception occurred.
        /// </summary>
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void ViewLoaded()
        {
            try
            {
                if (IsNew())
                {
                }
                else
                {
                    Loadedcommande = true;
                    EditOrder(0);
                }

            }
            catch (Exception ex)
            {

            }
            Loadedcommande = true;
        }

        public bool Loadeddetail { get; set; }
        public bool Loadedcommande { get; set; }
        bool Loadednote { get; set; }
        public bool Loadedpiece { get; set; }

        /// <summary>
        /// Opens one sub-pane per tab index: 0 for the detail, 4 for notes and 3 for attachments.
        /// Each pane is opened once and then flagged as loaded. Other values do nothing.
        /// </summary>
        [DevExpress.Mvvm.DataAnnotations.Command]
        public virtual void EditOrder(object parameter)
        {
            try
            {
                // Nothing happens before ViewLoaded unless saisiegridrow is on. A null parameter
                // also returns.
                if (!Loadedcommande && !mydbinit.saisiegridrow) return;
              if (parameter == null) return;
                // The parameter is unboxed to int. A value that is not a boxed int throws, and the
                // surrounding catch absorbs it.
                if ((int)parameter == 0)
                {

                    if (!Loadeddetail)
                    {
                        if (this == null || Entity == null || IsNew()) return;
                        // In saisiegridrow mode no detail view is navigated; the pane is only
                        // marked as loaded.
                        if (mydbinit.saisiegridrow)
                        {


                            Loadeddetail = true;
                        }
                        else
                        {


                            var nav = this.GetService<INavigationService>("dxFrameNavigationServicedetail");


                            // The detail view receives typeid 7 together with the document id,
                            // client, date and site of this bonsortie.
                            var dict = new Dictionary<string, object>(){
    {"typeid", 7}, {"documentid",Entity.bonsortieid},{"clientid",Entity.clientid},{"date",Entity.bonsortiedate},{"siteid",Entity.siteid}
};

                            nav.Navigate("detailffactureView", dict, this);
                            Loadeddetail = true;
                        }
                    }
                }
                else
                    if ((int)parameter == 4)
                {
                    if (!Loadednote)
                    {
                        if (this == null ||  Entity == null || IsNew()) return;
                        var nav = this.GetService<INavigationService>("dxFrameNavigationnote");

                        // The note and attachment panes receive only typeid 7, the document id and
                        // the client id.
                        var dict = new Dictionary<string, object>(){
            {"typeid", 7}, {"documentid",Entity.bonsortieid},{"clientid",Entity.clientid}
            };

                        nav.Navigate("noteView", dict, this);

                        Loadednote = true;
                    }
                }
                else
                        if ((int)parameter == 3)
                {
                    if (!Loadedpiece)
                    {
                        if (this == null ||  Entity == null || IsNew()) return;
                        var nav = this.GetService<INavigationService>("dxFrameNavigationpiece");

                        var dict = new Dictionary<string, object>(){
            {"typeid", 7}, {"documentid",Entity.bonsortieid},{"clientid",Entity.clientid}
            };

                        nav.Navigate("piecejointeView", dict, this);

                        Loadedpiece = true;
                    }
                }




        }
        catch (Exception ex)
            {
            }
    }

        private long myccid;
        /// <summary>
        /// A positive id is also written into Entity.ccommandeid. Zero is stored locally without
        /// touching Entity.
        /// </summary>
        public long Myccid
        {
            get
            {
                return myccid;
            }
            set
            {
                if (myccid == value)
                    return;
                myccid = value;
                this.RaisePropertyChanged(x => Myccid);
                if (Myccid > 0)
                {
                    Entity.ccommandeid = Myccid;
                }
            }
        }

        private long myclientid;
        /// <summary>
        /// For a positive client id, the setter rebuilds Listeccs, writes the id into
        /// Entity.clientid and loads Selectedclient. For zero, it clears Selectedclient and leaves
        /// Listeccs and Entity unchanged.
        /// </summary>
        public long Myclientid
        {
            get
            {
                
                return myclientid;
            }
            set
            {
                if (myclientid == value)
                    return;
                myclientid = value;
                this.RaisePropertyChanged(x => Myclientid);
                if (Myclientid > 0 )
                {
                    try
                    {

                        // Collects the ccommandeid of every bonsortie of this client. The query is
                        // deferred, so Any and the foreach each run it against the database.
                        var llbon = mycontext.bonsorties.AsNoTracking().Where(x => x.clientid != null && x.clientid == Myclientid && x.ccommandeid != null).Select(x => x.ccommandeid);
                        if (llbon != null && llbon.Any())
                        {
                            List<long> llcc = new List<long>();
                            foreach (var item in llbon)
                            {
                                if (item != null)
                                { llcc.Add(Convert.ToInt64(item)); }
                            }
                            // Already-linked ccommandes are left out, except the current Myccid.
                            // For example, a client with ccommandes 5, 6 and 7, where bonsorties
                            // link 5 and 6, and Myccid is 6, lists 6 and 7, ordered by date.
                            if (Myccid > 0)
                            {
                                Listeccs = new ObservableCollection<Galvalia.Model.ccommande>(mycontext.ccommandes.AsNoTracking().Where(x => x.clientid == Myclientid && (!llcc.Contains(x.ccommandeid) || x.ccommandeid == Myccid)).OrderBy(x => x.ccommandedate.Date));
                            }
                            else
                            {
                                Listeccs = new ObservableCollection<Galvalia.Model.ccommande>(mycontext.ccommandes.AsNoTracking().Where(x => x.clientid == Myclientid && !llcc.Contains(x.ccommandeid)).OrderBy(x => x.ccommandedate.Date));
                            }

                            this.RaisePropertyChanged(x => Listeccs);
                        }
                        else
                        {
                            // When no bonsortie of this client links a ccommande, every ccommande
                            // of the client is listed.
                            Listeccs = new ObservableCollection<Galvalia.Model.ccommande>(mycontext.ccommandes.AsNoTracking().Where(x => x.clientid == Myclientid).OrderBy(x => x.ccommandedate.Date));

                            this.RaisePropertyChanged(x => Listeccs);

                        }
                    }
                    catch (Exception ex)
                    {


                    }
                }
             
                if (Myclientid > 0)
                {
                    Entity.clientid = Myclientid;
                }
                try
                {
                    if (Myclientid > 0)
                    {
                        // Selectedclient is replaced only when the client row exists; otherwise it
                        // keeps its previous value.
                        var clt = mycontext.clients.AsNoTracking().Where(x => x.clientid == Myclientid).FirstOrDefault();
                        if (clt != null)
                        {
                            Selectedclient = clt;
                        }
                    }
                    else
                    {
                        Selectedclient = null;
                    }

                }

                catch (Exception ex)
                {

                }


            }
        }
        private object selectedclient2;
        /// <summary>
        /// The setter expects a value wrapped as ReadonlyThreadSafeProxyForObjectFromAnotherThread.
        /// It unwraps OriginalRow into Selectedclient, and a null row or a null value clears
        /// Selectedclient. The notification is raised on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public object Selectedclient2
        {
            get { return selectedclient2; }
            set
            {
                if (selectedclient2 != value)
                {
                    selectedclient2 = value;
                }
                this.RaisePropertyChanged(x => Selectedclient2);
                if (value != null)
                {
                    ReadonlyThreadSafeProxyForObjectFromAnotherThread rw = (ReadonlyThreadSafeProxyForObjectFromAnotherThread)value;
                    if (rw.OriginalRow != null)
                    {
                        Selectedclient = (Galvalia.Model.client)rw.OriginalRow;
                    }
                    else
                    {
                        Selectedclient = null;
                    }



                }
                else
                {
                    if (Selectedclient != value)
                    {
                        Selectedclient = null;
                    }
                }
            }
        }
        private Galvalia.Model.client selectedclient;
        /// <summary>
        /// SaveCore copies this client's id into Entity.clientid when it is not null.
        /// </summary>
        public Galvalia.Model.client Selectedclient
        {
            get { return selectedclient; }
            set
            {
                if (selectedclient == value)
                    return;
                selectedclient = value;
                this.RaisePropertyChanged(x => Selectedclient);
            }
        }
        private Galvalia.Model.ccommande selectedcc;
        public Galvalia.Model.ccommande Selectedcc
        {
            get { return selectedcc; }
            set
            {
                if (selectedcc == value)
                    return;
                selectedcc = value;
                this.RaisePropertyChanged(x => Selectedcc);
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
                this.RaisePropertyChanged(x => Selectedmode);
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
                this.RaisePropertyChanged(x => Selectedetat);
            }
        }
        public IEntitiesViewModel<Galvalia.Model.modepiece> Lookupmode
        {
            get
            {
                return GetLookUpEntitiesViewModel<bonsortieViewModel, Galvalia.Model.modepiece, int>(x => x.Lookupmode, x => x.modepieces, null);
            }
        }
        public IEntitiesViewModel<Galvalia.Model.etatbl> Lookupetat
        {
            get
            {
                return GetLookUpEntitiesViewModel<bonsortieViewModel, Galvalia.Model.etatbl, int>(x => x.Lookupetat, x => x.etatbls, null);
            }
        }

        public IEntitiesViewModel<Galvalia.Model.client> LookUpclients
        {
            get
            {
                return GetLookUpEntitiesViewModel<bonsortieViewModel, Galvalia.Model.client, long>(x => x.LookUpclients, x => x.clients, null);
            }
        }
        /// <summary>
        /// Backing list for ccommandes offered for the current client. It is rebuilt only by the
        /// Myclientid setter.
        /// </summary>
        private ObservableCollection<Galvalia.Model.ccommande> _Listeccs;
        public ObservableCollection<Galvalia.Model.ccommande> Listeccs
        {
            get
            {
                    return _Listeccs;
            }
            // There is no equality guard, so every assignment raises the notification.
            set
            {
                _Listeccs = value;
               
                this.RaisePropertyChanged(x => Listeccs);


            }
        }


        /// <summary>
        /// Opens an existing produit or client document by Myid through DocumentManagerService. A
        /// null argument, Myid 0 or any other model name does nothing.
        /// </summary>
        public void EditDocument(object arg)
        {
            try
            {
                if (arg == null) return;
                FindCommandParametersConverter.FindCommandParameters fc = arg as FindCommandParametersConverter.FindCommandParameters;
                if (fc.Myid == 0) return;
                switch (fc.Mymodel)
                {


                    case "produit":

                        DocumentManagerService.ShowExistingEntityDocument<Galvalia.Model.produit, Int64>(this, fc.Myid); break;
                    case "client":
                        DocumentManagerService.ShowExistingEntityDocument<Galvalia.Model.client, Int64>(this, fc.Myid); break;

                }
            }
            catch (Exception ex)
            {

            }

        }
        public void CreateDocument(object arg)
        {
            try
            {
            }
            catch (Exception ss)
            {
                MessageBox.Show(ss.Message);

            }
        }
        /// <summary>
        /// Copies Mysiteid into anciensiteid before reloading, so the reload is not seen as a site
        /// change by OnEntityChanged. Then it hands Entity to OnEntitySaved and reloads it by key.
        /// </summary>
        public void myrefresh()
        {
            try
            {
                anciensiteid = Mysiteid;
                OnEntitySaved(Entity.bonsortieid, Entity, false);
                LoadEntityByKey(Entity.bonsortieid);

            }
            catch (Exception ss)
            {

            }
        }
        /// <summary>
        /// Prints the current bonsortie through mycalcul.PrintMybonsortie, choosing flag and report
        /// name from the parameter's text. "sansprix" passes true with an empty name. "etat_ticket"
        /// maps to etat_ticketsortie and "etat_blsortie" keeps its own name. Anything else uses
        /// bonsortie_entete.
        /// </summary>
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void MyPrint(Object obj)
        {
            try
            {
                // A null Entity prints nothing. A null obj throws on ToString, and the catch shows
                // that message.
                if (Entity != null)
                {

                    if (obj.ToString() == "sansprix")
                    {

                        mycalcul.PrintMybonsortie(Entity, true,"");

                    }
                    else
                    {
                        if (obj.ToString() == "etat_ticket")
                        {
                            mycalcul.PrintMybonsortie(Entity, false,"etat_ticketsortie");
                        }
                        else
                        if (obj.ToString() == "etat_blsortie")
                        {
                            mycalcul.PrintMybonsortie(Entity, false, "etat_blsortie");
                        }
                        else {
                            mycalcul.PrintMybonsortie(Entity, false, "bonsortie_entete");
                        }
                    }

                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);

            }
        }
    }
}
