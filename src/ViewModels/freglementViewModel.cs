/*
 * Edits one freglement entity of a fournisseur on top of the DevExpress SingleObjectViewModel,
 * holding the documents it pays in two observable row collections: itemsreglement for ffactures,
 * fbls or fcommandes, and itemsavoir for favoirs. Row PropertyChanged handlers, attached through
 * the collections' CollectionChanged events, recompute the totals in calcultotal whenever a row of
 * a new entity changes. Affectdocument spreads Montantnet plus Totalavoir over the rows
 * automatically. SaveCore validates the totals, writes the amounts and lookup ids into Entity and
 * saves the header through the base class; when several documents are paid it also writes
 * freglementdets rows in its own departmentContext transaction. The islockedreglement flag is
 * shared by the handlers, Affectdocument and remplir_gridreglementdet so that bulk row changes do
 * not re-enter the handlers, and a saved entity's rows are only rebuilt once the view passes its
 * grid to Getgridreglementdet.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using Galvalia.Common;
using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using Galvalia.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;
using System.Runtime.CompilerServices;
using FastReport;
using System.Data;
using DevExpress.Xpf.Core;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Grid;
using Microsoft.EntityFrameworkCore;
using MessageBox = System.Windows.MessageBox;


namespace Galvalia.ViewModels {
    /// <summary>
    /// Keyed by freglementid in the freglements set of IdepartmentContextUnitOfWork. Besides Entity
    /// it keeps lookup selections (My* keys and Selected* objects), which are written into Entity
    /// either by their setters or at save time.
    /// </summary>
    public class freglementViewModel : SingleObjectViewModel<Galvalia.Model.freglement, long, IdepartmentContextUnitOfWork> {
        Model.devise selecteddevise;
        /// <summary>
        /// Cheque key passed to Create. When it is above zero, Getgridreglementdet preloads that
        /// cheque with its agency and mode 2.
        /// </summary>
        int Chequeid;
        /// <summary>
        /// fournisseur key passed to Create. When it is above zero, Getgridreglementdet assigns it
        /// to Myfournisseurid and fills raisonreglement for a new entity.
        /// </summary>
        long Fournisseurid;
        bool _isloaded=false;
        /// <summary>
        /// True only while calcultotal runs, and reset in its finally block. The Montantnet setter
        /// checks it so that values derived there do not trigger its Montantrs readjustment.
        /// </summary>
        bool ischangetotal;
        public System.Windows.WindowState WindowState { get; set; }
        [Command]
        public void Print()
        {
        }
        /// <summary>
        /// A new ListCollectionView is built over itemsreglement on every read, so sorting,
        /// filtering and currency held by one returned view are not shared with the next read. Rows
        /// added to or removed from itemsreglement still show in every view, because each one wraps
        /// the same observable collection.
        /// </summary>
        public System.Windows.Data.ListCollectionView Viewreglement
        {
            get
            {
                return new System.Windows.Data.ListCollectionView(itemsreglement);
            }
        }
        /// <summary>
        /// Same construction over itemsavoir, which holds the favoir rows.
        /// </summary>
        public System.Windows.Data.ListCollectionView Viewavoir {
            get {
                return new System.Windows.Data.ListCollectionView(itemsavoir);
            }
        }
        /// <summary>
        /// Wraps the five TypereglementObject entries built in the constructor.
        /// </summary>
        public System.Windows.Data.ListCollectionView Viewtypereglement
        {
            get
            {
                return new System.Windows.Data.ListCollectionView(Typereglements);
            }
        }
        /// <summary>
        /// Goes through ViewModelSource.Create so DevExpress builds its POCO proxy, which exposes
        /// the [Command] methods as bindable commands. A null factory falls back to
        /// UnitOfWorkSource in the constructor, and a chequeid or fournisseurid of 0 means nothing
        /// is preset.
        /// </summary>
        public static freglementViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork>
            unitOfWorkFactory = null, ViewModelInitInfo parametre = null,string docid=null, int chequeid = 0, long fournisseurid = 0) {
            return ViewModelSource.Create(() => new freglementViewModel(unitOfWorkFactory, parametre, docid,chequeid,fournisseurid));
        }
        /// <summary>
        /// Payable document rows shown in the grid; which document kind they hold depends on
        /// SelectedType. Every row added gets NewItem_PropertyChanged attached through
        /// Itemsreglement_CollectionChanged.
        /// </summary>
        ObservableCollection<Detailreglements> itemsreglement=new ObservableCollection<Detailreglements>();
        /// <summary>
        /// favoir rows, filled only when SelectedType.typeid is 0. Each row gets
        /// NewItemavoir_PropertyChanged attached when it is added.
        /// </summary>
        ObservableCollection<Detailreglements> itemsavoir =new ObservableCollection<Detailreglements>();
        public ObservableCollection<TypereglementObject> Typereglements = new ObservableCollection<TypereglementObject>();
        /// <summary>
        /// The base class receives the freglements set and freglementid as its collection and key
        /// selectors. The preset ids are only stored here and are used later by
        /// Getgridreglementdet.
        /// </summary>
        protected freglementViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null,string docid=null, int chequeid=0,long fournisseurid=0) : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.freglements, x => x.freglementid) {
            try {
                OnParameterChanged(parametre);
                Docid = docid;
                Chequeid = chequeid;
                Fournisseurid= fournisseurid; 
                // The handlers are hooked before any row is added, so every row that
                // remplir_gridreglementdet adds later gets its PropertyChanged subscription.
                itemsavoir.CollectionChanged += Itemsavoir_CollectionChanged;
                itemsreglement.CollectionChanged += Itemsreglement_CollectionChanged;
                // Replaces the empty collection from the field initialiser with entries numbered 0
                // to 4, in the order Facture, Ticket, BL, Commande, Acomptesursolde. Loading and
                // saving compare SelectedType.typeid against 0, 2, 3 and 4.
                Typereglements = new ObservableCollection<TypereglementObject>() {
                    new TypereglementObject(0,Typereglement.Facture),
                    new TypereglementObject(1,Typereglement.Ticket),
                    new TypereglementObject(2,Typereglement.BL),
                    new TypereglementObject(3,Typereglement.Commande),
                    new TypereglementObject(4,Typereglement.Acomptesursolde)
                };
            } catch (Exception ex) {
                // Errors are shown instead of rethrown, so Create still returns a view model when
                // setup fails.
                DXMessageBox.Show(ex.Message);
            }
        }
        public IEntitiesViewModel<Galvalia.Model.devise> Lookupdevises {
            get {
                return GetLookUpEntitiesViewModel<freglementViewModel, Galvalia.Model.devise, int>(x => x.Lookupdevises, x => x.devises);
            }
        }
        public devise Selecteddevise {
            get {
                return selecteddevise;
            }
            set {
                if (selecteddevise == value) return;
                selecteddevise = value;
                this.RaisePropertyChanged(x => x.Selecteddevise);
            }
        }
        /// <summary>
        /// Calls the base first; _isloaded only records that the first load has happened.
        /// </summary>
        public override void OnLoaded() {
            base.OnLoaded();
            try {
                if (!_isloaded) {
                    _isloaded = true;
                }
            } catch (Exception ex) {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Attaches NewItemavoir_PropertyChanged to each added favoir row and detaches it from each
        /// removed row, so ticking an avoir recomputes the totals.
        /// </summary>
        private void Itemsavoir_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
            try {
                if (e.NewItems != null) {
                    foreach (Detailreglements item in e.NewItems) {
                        item.PropertyChanged += NewItemavoir_PropertyChanged;
                    }
                }
                if (e.OldItems != null) {
                    foreach (Detailreglements item in e.OldItems) {
                        item.PropertyChanged -= NewItemavoir_PropertyChanged;
                    }
                }
            } catch (Exception ex) {

            }
        }
        /// <summary>
        /// Same attach and detach logic for document rows, using NewItem_PropertyChanged. Unlike
        /// the avoir handler, an exception here is not caught.
        /// </summary>
        private void Itemsreglement_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
            if (e.NewItems != null) {
                foreach (Detailreglements item in e.NewItems) {
                    item.PropertyChanged += NewItem_PropertyChanged;
                }
            }
            if (e.OldItems != null) {
                foreach (Detailreglements item in e.OldItems) {
                    item.PropertyChanged -= NewItem_PropertyChanged;
                }
            }
        }
        bool islockedavoir = false;
        /// <summary>
        /// Handles favoir row edits for a new entity and returns at once while islockedreglement is
        /// set or Mystate is false. Ticking a row fills montantaffecte with its whole resteapaye
        /// (200 left gives 200), and any change recalculates the totals. The lock is raised around
        /// the work so the handler's own montantaffecte write does not re-enter it.
        /// </summary>
        private void NewItemavoir_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            if (islockedreglement) return;
            if (!Mystate) return;
            Detailreglements item = sender as Detailreglements;
            if (item != null) {
                islockedreglement = true;
                if (item.iselected && e.PropertyName == "iselected") {
                    item.montantaffecte = item.resteapaye;
                }
                calcultotal();
            }
            islockedreglement = false;
        }
        /// <summary>
        /// Re-entrancy guard shared by both row handlers, Affectdocument and
        /// remplir_gridreglementdet. While it is true, row PropertyChanged events are ignored, so
        /// bulk row changes do not recompute totals once per row and handler writes do not trigger
        /// the handler again. Each of these callers runs calcultotal itself.
        /// </summary>
        bool islockedreglement = false;
        /// <summary>
        /// For a new entity, ticking a document row sets its montantaffecte to the full resteapaye
        /// when rspaye is above zero or ISRS is off. Otherwise it sets resteapaye minus rs and adds
        /// that rs to Montantrs; unticking removes the rs again. Example with ISRS on, resteapaye
        /// 1000, rs 15 and rspaye 0: montantaffecte becomes 985 and Montantrs grows by 15. Any
        /// other property change, such as a typed montantaffecte, only recalculates the totals.
        /// </summary>
        private void NewItem_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            if (islockedreglement) return;
            if (!Mystate) return;
            Detailreglements item = sender as Detailreglements;
            if (item != null) {
                islockedreglement = true;
                if (e.PropertyName == "iselected") {
                    if (item.iselected) {
                        if (item.rspaye > 0) {
                            item.montantaffecte = item.resteapaye;
                        } else if (ISRS) {
                            item.montantaffecte = item.resteapaye - item.rs;
                        } else {
                            item.montantaffecte = item.resteapaye;
                        }
                        // Montantrs only accumulates the rs of rows whose rspaye is zero, which
                        // are the same rows that had rs deducted above.
                        if (ISRS && item.rspaye == 0) {
                            Montantrs += item.rs;
                        }
                    } else {
                        if (ISRS && item.rspaye == 0) {
                            Montantrs -= item.rs;
                            // Keeps Montantrs from going below zero when more rs is removed than
                            // it holds.
                            if (Montantrs < 0) Montantrs = 0;
                        }
                    }
                }
                calcultotal();
            }
            islockedreglement = false;
        }
        /// <summary>
        /// Derives the displayed totals from the ticked rows. Totalaffect is the sum of the ticked
        /// documents' montantaffecte, and Totalavoir is the ticked favoir sum, which stays zero
        /// unless Showavoir is set. For a new entity Montantnet becomes Totalaffect minus
        /// Totalavoir; a saved one shows its stored amounts instead. Example (new, ISRS on, one
        /// ticked row of 985, Montantrs 15, no avoir): Totalaffect 985, Montantnet 985,
        /// Montantglobal 1000 through the setter, Totalaffectgeneral 1000, Resteaffect 0.
        /// </summary>
        private void calcultotal() {
            try {
                // Raised for the whole recalculation so the Montantnet setter skips its ISRS
                // adjustment while Montantnet is being derived here. The finally block lowers it
                // even when an error occurs.
                ischangetotal = true;
                decimal _totaltable = itemsreglement.Where(x => x.iselected == true).Sum(x => x.montantaffecte);
                Totalavoir = 0;
                if (Showavoir) {
                    Totalavoir = itemsavoir.Where(x => x.iselected == true).Sum(x => x.montantaffecte); 
                }

                Totalaffect = _totaltable;
                if (Resteaffect < 0) Resteaffect = 0;

                if (IsNew()) {
                    Montantnet = _totaltable - Totalavoir;
                }
                if (IsNew()) {
                Totalaffectrs = Montantrs;
                Totalaffectgeneral = Totalaffect + Montantrs;
                Resteaffect = Montantnet - Totalaffect;
                } else {
                    // A saved freglement shows its stored montantnet and montantrs, so edits to
                    // its rows no longer move these totals.
                    Totalaffect = Entity.montantnet;
                    Totalaffectrs = Entity.montantrs;
                    Totalaffectgeneral = Totalaffect + Totalaffectrs;
                    Resteaffect = 0;
                    // ISRS is re-derived from the loaded Montantrs. Because the entity is not new,
                    // the ISRS setter leaves the rows untouched.
                    ISRS = Montantrs > 0;
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            } finally {
                ischangetotal = false;
            }
        }
        /// <summary>
        /// Initial value comes from mydbinit.ISchequier. When it is false, remplir_cheque loads no
        /// cheques and Selectedmode never shows the cheque picker.
        /// </summary>
        bool _ischequier = mydbinit.ISchequier;
        public bool ISchequier {
            get { return _ischequier; }
            set {
                _ischequier = value;
                this.RaisePropertyChanged(vm => vm.ISchequier);
            }
        }
        bool _MyRead;
        public bool MyRead
        {
            get { return _MyRead; }
            set
            {
                _MyRead = value;
                this.RaisePropertyChanged(vm => vm.MyRead);
            }
        }
        /// <summary>
        /// True while the entity is new, because OnEntityChanged sets it from IsNew(). The setter
        /// also sets MyRead to the opposite value. The row handlers and the status default in
        /// Mymodeid only act while it is true.
        /// </summary>
        bool _Mystate=true;
        public bool Mystate
        {
            get { return _Mystate; }
            set
            {
                _Mystate = value;
                this.RaisePropertyChanged(vm => vm.Mystate);
                _MyRead = !Mystate;
                this.RaisePropertyChanged(vm => vm.MyRead);
            }
        }        
        bool _ISRS=false;
        /// <summary>
        /// Toggling ISRS on a new entity discards the current affectation. Switching it off zeroes
        /// Montantrs, and then every ticked row is unticked with montantaffecte 0. The untick
        /// events run through NewItem_PropertyChanged with the new ISRS value already stored. So
        /// when ISRS is switched on, they subtract rs from Montantrs for rows whose rspaye is 0,
        /// with a floor of zero.
        /// </summary>
        public bool ISRS {
            get { return _ISRS; }
            set {
                if (_ISRS == value) return;
                _ISRS = value;
                this.RaisePropertyChanged(vm => vm.ISRS);
                try {
                    if (!ISRS) {
                        Montantrs = 0;
                    }
                    if (IsNew()) {
                        foreach (var item in itemsreglement.Where(x => x.iselected)) {
                            item.montantaffecte = 0;
                            item.iselected = false;
                        }
                    }
                } catch (Exception ex) {

                }
            }
        }
        /// <summary>
        /// Set by Mymodeid for modes 22 and 23 to show the creglement list. The auto property
        /// raises no change itself, so Mymodeid raises it.
        /// </summary>
        public bool Showchequeclt { get; set; }
        bool _showcheque = true;
        /// <summary>
        /// The Showcheque, Shownumero and Showinfocheque setters raise nothing. Selectedmode and
        /// Mymodeid write the backing fields and raise the changes themselves.
        /// </summary>
        public bool Showcheque
        {
            get { return _showcheque; }
            set
            {
                _showcheque = value;
            }
        }
        bool _shownumero;
        public bool Shownumero
        {
            get { return _shownumero; }
            set
            {
                _shownumero = value;
            }
        }
        bool _showinfocheque = true;
        public bool Showinfocheque {
            get { return _showinfocheque; }
            set
            {
                _showinfocheque = value;
            }
        }
        /// <summary>
        /// Only forwards to the base. The constructor calls it with the ViewModelInitInfo before
        /// the other constructor arguments are stored.
        /// </summary>
        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);
        }
        /// <summary>
        /// True only when SelectedType.typeid is 0 and mydbinit.typefactureid is above zero, as set
        /// by OnEntityChanged and SelectedType.
        /// </summary>
        bool _Showtypefacture=true;
        public bool Showtypefacture
        {
            get { return _Showtypefacture; }
            set
            {
                _Showtypefacture = value;
                this.RaisePropertyChanged(vm => vm.Showtypefacture);
            }
        }
        /// <summary>
        /// Runs whenever the base loads or replaces Entity. Mystate is set first so that the
        /// Mymodeid setter used below, which rewrites Mystatusid while Mystate is true, leaves a
        /// saved entity's status alone. For a saved entity, the stored ids go through the My*
        /// setters, which write them back into Entity and may reload lists. The stored cheque and
        /// creglement are then loaded, and the amounts are restored.
        /// </summary>
        protected override void OnEntityChanged() {
            try {
                base.OnEntityChanged();
                Mystate = IsNew();
                this.RaisePropertyChanged(vm => vm.Mystate);
                // SelectedType may still be null on the first load, in which case Showtypefacture
                // is false.
                if (mydbinit.typefactureid > 0 && SelectedType != null && SelectedType.typeid == 0) {
                    Showtypefacture = true;
                } else {
                    Showtypefacture = false;
                }
                this.RaisePropertyChanged(vm => vm.Showtypefacture);
            if (Entity != null && Repository.HasPrimaryKey(Entity)) {
                EditOrder(0);
                Myfournisseurid = Entity.fournisseurid;
                this.RaisePropertyChanged(vm => vm.Myfournisseurid);
                // Mymodeid is set before Myagencebid. For modes 22 and 23 its setter calls
                // remplir_chqclt, which returns early while the agency may still be unset. The
                // explicit remplir_chqclt call below then loads the stored creglement.
                Mymodeid = Entity.modereglementid;
                this.RaisePropertyChanged(vm => vm.Mymodeid);
                Myagencebid = Entity.agencebid;
                this.RaisePropertyChanged(vm => vm.Myagencebid);
                Mystatusid = Entity.statusreglementid;
                this.RaisePropertyChanged(vm => vm.Mystatusid);
                // fchequeid is nullable, so only a stored cheque is loaded; remplir_cheque itself
                // does nothing unless ISchequier is true.
                if (Entity.fchequeid != null) {
                    remplir_cheque(Entity.fchequeid.Value);
                    Mychequeid = Entity.fchequeid.Value;
                    this.RaisePropertyChanged(vm => vm.Mychequeid);
                }
                // remplir_chqclt only loads when Mymodeid is 22 or 23 and Myagencebid is positive,
                // and both are set above.
                if (Entity.reglementcltid > 0) {
                    remplir_chqclt(Entity.reglementcltid);
                    Mycreglementid = Entity.reglementcltid;
                    this.RaisePropertyChanged(vm => vm.Mycreglementid);
                }
                // Montantglobal is assigned first. The Montantrs and Montantnet setters then
                // overwrite it with net plus rs plus Totalavoir whenever those values actually
                // change.
                Montantglobal = Entity.montant;
                Montantrs = Entity.montantrs;
                Montantnet = Entity.montantnet;
            }
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Forces every binding to Entity to refresh by setting Entity to null and back, then
        /// raises a change for all properties.
        /// </summary>
        void ChildViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            var tempEntity = Entity;
            Entity = null;
            Entity = tempEntity;
            this.RaisePropertiesChanged();
        }
        /// <summary>
        /// Command that copies the lookup choices into Entity and saves. With exactly one row, that
        /// row's id becomes documentid before SaveCore. With several rows, SaveCore runs first and
        /// freglementdets rows are added for ticked rows with a positive amount. This happens only
        /// when the saved header has documentid 0 and no detail exists yet for the same
        /// freglementid and document, so rows already written by SaveCore are not duplicated. With
        /// no rows, only SaveCore runs.
        /// </summary>
        [Command]
        public void Savereglement(object obj)
        {
            
            try
            {

                if (Selectedfournisseur != null)
                {
                    Entity.fournisseurid = Selectedfournisseur.fournisseurid;
                }
                if (Selectedstatus != null)
                {
                    Entity.statusreglementid = Selectedstatus.statusreglementid;
                }
                if (Selectedmode != null)
                {
                    Entity.modereglementid = Selectedmode.modereglementid;
                }
                if (IsNew())
                {
                    Entity.siteid = mydbinit.mysite.siteid;
                    Entity.typeid = SelectedType.typeid;
                }
                if (itemsreglement.Count == 1)
                {
                    // With a single row, FirstOrDefault returns it whether or not it is ticked.
                    Entity.documentid = itemsreglement.FirstOrDefault().id;
                    SaveCore();
                }
                else
                if (itemsreglement.Count > 1)
                {
                    // The detail rows need the generated freglementid. So nothing more is written
                    // when the header save fails, and the entity is first reloaded by its key.
                    if (!SaveCore()) return;
                    LoadEntityByKey(Repository.GetPrimaryKey(Entity));
                    var id = Entity.freglementid;
                    using (var contextdb = new departmentContext())
                    {
                        try
                        {
                            // The detail inserts use their own context and transaction. On failure
                            // they are rolled back and nothing is reported.
                            contextdb.Database.BeginTransaction();
                            foreach (var item in itemsreglement.Where(x => x.iselected == true && x.montantaffecte > 0 && Entity.documentid == 0 && !contextdb.freglementdets.Any(d => d.freglementid == id && d.documentid == x.id)))
                            {
                                contextdb.freglementdets.Add(new Model.freglementdet()
                                {
                                    freglementid = id,
                                    typeid = Entity.typeid,
                                    documentid = item.id,
                                    montant = item.montantaffecte
                                });
                            }
                            contextdb.SaveChanges();
                            contextdb.Database.CommitTransaction();
                        }
                        catch (Exception)
                        {
                            contextdb.Database.RollbackTransaction();
                        }
                    }
                }
                else
                {
                    SaveCore();
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// After the base handling, a carnetchequeCollectionViewModel parent is asked to refresh
        /// the cheque Mychequeid. Any other parent is left alone, and errors are ignored.
        /// </summary>
        protected override void OnEntitySaved(long primaryKey, freglement entity, bool isNewEntity) {
            base.OnEntitySaved(primaryKey, entity, isNewEntity);
            try {
                if (ParentViewModel != null && ParentViewModel is Galvalia.ViewModels.carnetchequeCollectionViewModel) {
                    dynamic tmp = null;
                    tmp = ((ISupportParentViewModel)this).ParentViewModel as Galvalia.ViewModels.carnetchequeCollectionViewModel;
                    tmp.Refreshcheque(Mychequeid);
                }
            } catch (Exception) {
            }
        } 
         /// <summary>
         /// Checks run in this order: Montantrs under ISRS, the creglement for modes 22 and 23,
         /// then the cheque number for mode 2. A saved entity then goes straight to the base save.
         /// A new one needs a positive Montantnet plus Acomptesursolde, or ticked avoirs, and gets
         /// its rows auto-affected when none are ticked (except type 4). Under ISRS its totals must
         /// match. Its amounts are then written into Entity, and it is stored with one documentid,
         /// as a header with freglementdets, or with no document. Returns false on any failed check
         /// or error.
         /// </summary>
         protected override bool SaveCore()
        {
            bool _myisvalid=false;
           
            try {
                if (IsNew() && ShowRS) {
                    if (ISRS && Montantrs < 0) {
                        DXMessageBox.Show("Montant retenue non valide");
                        return false;
                    }
                }
                if (Selectedmode != null) {
                    // The cheque link is kept only for modereglementid 2; any other mode clears
                    // it.
                    if (Selectedmode.modereglementid != 2) {
                        Entity.fchequeid = null;
                    }
                }
            // Modes 22 and 23 need a positive Mycreglementid, which is stored in reglementcltid
            // together with the chosen creglement's numero. For every other mode, reglementcltid
            // is reset to zero.
            if (Mymodeid == 22 || Mymodeid == 23) {
            if (Mycreglementid <= 0) {
                    DXMessageBox.Show("Numero chèque non valide");
                    return false;
                }
                else {
                        Entity.reglementcltid = Mycreglementid;
                        if (Selectedchequeclt!=null) {
                            Entity.numero = Selectedchequeclt.numero;
                        }
                }
            } else {
                    Entity.reglementcltid = 0;
            }
            // Mode 2 needs either a typed numero or a selected cheque. Selectedcheque's numero is
            // only copied further down.
            if (Selectedmode!=null && Mymodeid ==2 && string.IsNullOrEmpty(Entity.numero) && Selectedcheque ==null) {
                    DXMessageBox.Show("Numero chèque non valide");
                return false;
            }
             // Saved entities keep their stored amounts and details; only the header goes to the
             // base save.
             if (!IsNew())
                {
                    _myisvalid = base.SaveCore();
                return _myisvalid;
                 }
            // When there is nothing to pay, it returns false without a message, unless ticked
            // avoirs alone carry the payment (Showavoir set and Totalavoir above zero).
            if (Montantnet+ Acomptesursolde <= 0)
            {
                    if (Showavoir && Totalavoir > 0) {

                    } else {
                        return false;
                    }
            }
            // docnumber counts ticked rows with a positive amount and later selects the storage
            // path. When it is zero for a type other than 4, Affectdocument fills the rows from
            // Montantnet and the count is taken again.
            int docnumber = itemsreglement.Where(x => x.iselected == true && x.montantaffecte > 0).Count();
            if (docnumber == 0 && (SelectedType.typeid != 4)) {
                Affectdocument(null);
                docnumber = itemsreglement.Where(x => x.iselected == true && x.montantaffecte > 0).Count();
            }
                // After the automatic affectation, types other than 4 still need a positive
                // affected total or leftover.
                if (Totalaffect + Acomptesursolde <= 0  && (SelectedType.typeid != 4))
                {
                    DXMessageBox.Show("Affectation non valide");
                    return false;
                }
                    // Under ISRS, the affected total plus Montantrs must equal Montantglobal, and
                    // Affectdocument is tried once more before failing. Example: rows totalling
                    // 985 with Montantrs 15 give a Totalaffectgeneral of 1000, which passes
                    // against a Montantglobal of 1000.
                    if (ShowRS && ISRS)
                    {
                        if (Totalaffectgeneral != Montantglobal)
                        {
                        Affectdocument(null);
                        docnumber = itemsreglement.Where(x => x.iselected == true && x.montantaffecte > 0).Count();
                        if (Totalaffectgeneral!= Montantglobal)
                        {
                            DXMessageBox.Show("Affectation non valide");
                            return false;
                        }
                    }
                }
                // The ticked avoirs may not exceed Montantglobal rounded to three decimals.
                if (Totalavoir > Math.Round(Montantglobal,3) && Showavoir) {
                    MessageBox.Show("Affectation avoir non valide");
                        return false;
                } 

                // Type 4 stores Montantnet alone, with zero rs. With ticked avoirs, montant is
                // Montantglobal minus Totalavoir, and montantnet also subtracts Montantrs: 1200,
                // 200 and 15 give montant 1000 and montantnet 985. Otherwise Acomptesursolde is
                // added to both Montantglobal and Montantnet.
                int docnumberavoir = 0;
                if (SelectedType.typeid== 4) {
                    Entity.montant= Montantnet;
                    Entity.montantrs = 0;
                    Entity.montantnet = Montantnet;
                } else
                if (Showavoir && Totalavoir > 0) {
                    // Counts every ticked avoir, whatever its amount.
                    docnumberavoir = itemsavoir.Where(x => x.iselected == true).Count();
                    Entity.montantav = Totalavoir;
                    Entity.montant = Montantglobal - Totalavoir;
                    Entity.montantrs = Montantrs;
                    Entity.montantnet=Montantglobal - Totalavoir - Montantrs;
                } else {
                    Entity.montant = Montantglobal+ Acomptesursolde;
                    Entity.montantrs = Montantrs;
                    Entity.montantnet = Montantnet+ Acomptesursolde;
                }
                if (Selectedfournisseur != null)
                {
                    Entity.fournisseurid = Selectedfournisseur.fournisseurid;
                }
                if (Selectedstatus != null)
                {
                    Entity.statusreglementid = Selectedstatus.statusreglementid;
                }  
                if (Selectedmode != null)
                {
                    Entity.modereglementid = Selectedmode.modereglementid;
                }
                // With a cheque book and mode 2, the chosen cheque's key and numero go into
                // Entity, so the numero check below passes.
                if (ISchequier==true && Selectedcheque != null && Showcheque == true && (Selectedmode.modereglementid ==2)) {
                    Entity.fchequeid = Selectedcheque.chequeid;
                    Entity.numero = Selectedcheque.numero;
                }
                // Modes 2 and 3 need a numero once all copying is done.
                if (Selectedmode.modereglementid == 2 || Selectedmode.modereglementid == 3) {
                    if (Entity.numero == null || Entity.numero== "") {
                        MessageBox.Show("Numero de cheque non valide");
                        return false;
                    }
                }
                bool isnewreglement = false;
                if (IsNew()) {
                    Entity.siteid = mydbinit.mysite.siteid;
                    Entity.typeid = SelectedType.typeid;
                    Entity.userid = mydbinit.userid;
                    isnewreglement = true;
                }
                // Any part of Montantnet not covered by the ticked rows becomes Acomptesursolde;
                // for example, Montantnet 1000 with rows totalling 600 leaves 400.
                if (itemsreglement.Where(x => x.iselected == true && x.montantaffecte > 0).Sum(x => x.montantaffecte) < Montantnet) {
                    Acomptesursolde = Montantnet - itemsreglement.Where(x => x.iselected == true && x.montantaffecte > 0).Sum(x => x.montantaffecte);
                }

                // A single document is still stored through detail rows when more than one avoir
                // is ticked or a leftover exists. The value 5 simply forces the multi-document
                // branch.
                if (docnumber == 1) {
                    if (docnumberavoir > 1) {
                        docnumber = 5;
                    }
                    if (Acomptesursolde > 0) {
                        docnumber = 5;
                    }
                }
                Entity.nonaffecte = Acomptesursolde;
                // One document: its id goes on the header itself, with the first ticked avoir in
                // documentavid when there is one. No freglementdets rows are written for a new
                // freglement.
                if (docnumber == 1)
                {
                    Entity.documentid = itemsreglement.Where(x => x.iselected == true && x.montantaffecte > 0).FirstOrDefault().id;
                    if (docnumberavoir > 0) {
                        Entity.documentavid = itemsavoir.Where(x => x.iselected == true).FirstOrDefault().id;
                    }
                    _myisvalid = base.SaveCore();
                    if (!isnewreglement) {
                        using (var contextdb = new Model.departmentContext()) {
                            var det = contextdb.freglementdets.Where(x => x.freglementid == Entity.freglementid).FirstOrDefault();
                            if (det != null) {
                                try {
                                    contextdb.Database.BeginTransaction();
                                    RelationalDatabaseFacadeExtensions.ExecuteSqlRaw(contextdb.Database, "delete from freglementdets where freglementid={0}", Entity.freglementid);
                                    contextdb.Database.CommitTransaction();
                                } catch (Exception) {
                                    contextdb.Database.RollbackTransaction();
                                }
                            }
                        }
                    }
                }
                else
                if (docnumber > 1)
                {
                    // Several documents: the header gets documentid 0 and is saved first. It is
                    // then reloaded so that freglementid holds the generated key used by every
                    // detail row.
                    Entity.documentid = 0;
                    _myisvalid = base.SaveCore();
                    if (!_myisvalid) {
                        return false;
                    }
                    LoadEntityByKey(Repository.GetPrimaryKey(Entity));
                    var id = Entity.freglementid;
                    decimal montantrsall = 0;
                    using (var contextdb = new Model.departmentContext())
                    {
                        try
                        {
                            contextdb.Database.BeginTransaction();
                            if (!isnewreglement) {
                                RelationalDatabaseFacadeExtensions.ExecuteSqlRaw(contextdb.Database, "delete from freglementdets where freglementid={0}", Entity.freglementid);
                            }
                            // Each ticked avoir with a positive amount is paired with the first
                            // unpaired ticked document whose montantaffecte plus rs covers it. The
                            // detail row's montant is the document amount plus its rs part minus
                            // the avoir. Example under ISRS: document 985, rs 15, rspaye 0 and
                            // avoir 200 give montant 800, montantrs 15 and montantav 200. An avoir
                            // with no covering document gets no row.
                            if (docnumberavoir > 0) {
                                List<long> idavdet = new List<long>();
                                foreach (var item in itemsavoir.Where(x => x.iselected == true && x.montantaffecte >0)) {
                                    var docaff = itemsreglement.Where(x => x.iselected == true && x.montantaffecte + x.rs >= item.montantaffecte && !idavdet.Contains(x.id)).FirstOrDefault();
                                    if (docaff != null) {
                                        // The rs part is recorded only when ISRS is on, the saved
                                        // montantrs is positive and the document's rspaye is zero.
                                        if (ISRS && Entity.montantrs > 0 && docaff.rspaye == 0) {
                                            montantrsall = docaff.rs;
                                        } else {
                                            montantrsall = 0;
                                        }
                                        contextdb.freglementdets.Add(new Model.freglementdet() {
                                            freglementid = id,
                                            typeid = Entity.typeid,
                                            documentid = docaff.id,
                                            montant = docaff.montantaffecte + montantrsall-item.montantaffecte,
                                            montantrs = montantrsall,
                                            montantav = item.montantaffecte,
                                            documentavid = item.id
                                        });
                                        idavdet.Add(docaff.id);
                                    }
                                }
                                // Documents that were not paired with an avoir get their own row,
                                // with their amount plus their rs part.
                                foreach (var item in itemsreglement.Where(x => x.iselected == true && x.montantaffecte > 0 && !idavdet.Contains(x.id))) {
                                    if (ISRS && Entity.montantrs > 0 && item.rspaye == 0) {
                                        montantrsall = item.rs;
                                    } else {
                                        montantrsall = 0;
                                    }
                                    contextdb.freglementdets.Add(new Model.freglementdet() {
                                        freglementid = id,
                                        typeid = Entity.typeid,
                                        documentid = item.id,
                                        montant = item.montantaffecte + montantrsall,
                                        montantrs = montantrsall,
                                    });
                                }
                                // The leftover is stored as a row with typeid 4 and documentid 0.
                                // remplir_gridreglementdet reads that row back into
                                // Acomptesursolde.
                                if (Acomptesursolde > 0)
                                                          {
                                    contextdb.freglementdets.Add(new Model.freglementdet() {
                                        freglementid = id,
                                        typeid = 4,
                                        documentid = 0,
                                        montant = Acomptesursolde,
                                        montantrs = 0
                                    });
                                }
                            } else {
                                // Without avoirs, Montantrs and Montantglobal act as budgets
                                // consumed row by row in grid order. Each amount is capped at what
                                // is left of Montantglobal. Under ISRS, the rs part is capped at
                                // what is left of Montantrs, and the amount is reduced so that
                                // amount plus rs stays within resteapaye. Example: Montantglobal
                                // 1000, Montantrs 15 and one row of 985 with rs 15 and resteapaye
                                // 1000 give montant 1000 and montantrs 15.
                                Decimal totalrs = Montantrs;
                                Decimal totalttc = Montantglobal;
                                foreach (var itemmydoc in itemsreglement.Where(x => x.iselected == true && x.montantaffecte > 0))
                                {
                                    montantrsall = 0;
                                    Decimal item_montantaffect = itemmydoc.montantaffecte;
                                    if (item_montantaffect > totalttc) {
                                        item_montantaffect = totalttc;
                                    }
                                    if (ISRS && ShowRS) {
                                        if (ISRS && Entity.montantrs > 0 && itemmydoc.rspaye == 0) {
                                            montantrsall = itemmydoc.rs;
                                        } else {
                                            montantrsall = 0;
                                        }
                                        if (totalrs - montantrsall < 0) {
                                            montantrsall = totalrs;
                                        }
                                        totalrs = totalrs - montantrsall;
                                        if (item_montantaffect + montantrsall > itemmydoc.resteapaye) {
                                            item_montantaffect = itemmydoc.resteapaye- montantrsall;
                                        }
                                    }
                                    totalttc = totalttc - item_montantaffect;
                                    contextdb.freglementdets.Add(new Model.freglementdet()
                                    {
                                        freglementid = id,
                                        typeid = Entity.typeid,
                                        documentid = itemmydoc.id,
                                        montant = item_montantaffect+ montantrsall,
                                        montantrs = montantrsall
                                    });
                                }
                                if (Acomptesursolde > 0) {
                                    contextdb.freglementdets.Add(new Model.freglementdet() {
                                        freglementid = id,
                                        typeid = 4,
                                        documentid = 0,
                                        montant = Acomptesursolde,
                                        montantrs = 0
                                    });
                                }
                            }
                            // All detail rows are saved and committed together. On failure, this
                            // context's inserts are rolled back, the method returns false and the
                            // error is shown.
                            contextdb.SaveChanges();
                            contextdb.Database.CommitTransaction();
                        }
                        catch (Exception ex)
                        {
                            contextdb.Database.RollbackTransaction();
                            _myisvalid = false;
                            DXMessageBox.Show(ex.Message);
                        }
                    }
                } else {
                    // No ticked document, as with a type 4 payment: only the header is saved, with
                    // documentid 0.
                    Entity.documentid = 0;
                    _myisvalid = base.SaveCore();
                    if (!isnewreglement) {
                        using (var contextdb = new Model.departmentContext()) {
                            var det = contextdb.freglementdets.Where(x => x.freglementid == Entity.freglementid).FirstOrDefault();
                            if (det != null) {
                                try {
                                    contextdb.Database.BeginTransaction();
                                    RelationalDatabaseFacadeExtensions.ExecuteSqlRaw(contextdb.Database, "delete from freglementdets where freglementid={0}", Entity.freglementid);
                                    contextdb.Database.CommitTransaction();
                                } catch (Exception) {
                                    contextdb.Database.RollbackTransaction();
                                }
                            }
                        }
                    }

                }
            // After a successful save, the rows are rebuilt from the stored data (mode 0), so the
            // grid shows what was written.
            if (_myisvalid==true) {
                    try
                    {
                        remplir_gridreglementdet(0);
                }catch (Exception)
                {
                }
            }
            } catch (Exception ex) {
                DXMessageBox.Show(ex.Message);
                return false;
            }
            return _myisvalid; 
        }
        public ObservableCollection<Detailreglements> Selected { get; set; }

        /// <summary>
        /// Loads the fournisseur's open documents for SelectedType into the grid (mode 1), dropping
        /// any current selection.
        /// </summary>
        [Command]
        public void Afficherdocument(object obj)
        {
            try
            {
                remplir_gridreglementdet(1);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        decimal acomptesursolde;
        /// <summary>
        /// Part of the payment that is not tied to a document. Affectdocument and SaveCore set it
        /// when the rows cover less than the amount, and it is read back from the detail row with
        /// documentid 0.
        /// </summary>
        public decimal Acomptesursolde {
            get {
                return acomptesursolde;
            }
            set {
                if (acomptesursolde != value) {
                    acomptesursolde = value;
                    this.RaisePropertyChanged(x => x.Acomptesursolde);
                }
            }
        }
        decimal montantglobal;
        /// <summary>
        /// The Montantnet and Montantrs setters recompute it as Montantnet plus Montantrs plus
        /// Totalavoir; OnEntityChanged also assigns it directly.
        /// </summary>
        public decimal Montantglobal
        {
            get
            {
                return montantglobal;
            }
            set
            {
                if (montantglobal != value)
                {
                    montantglobal = value;
                    this.RaisePropertyChanged(x => x.Montantglobal);
                }
            }
        }
        decimal montantrs;
        /// <summary>
        /// Reads zero whenever ShowRS is false, whatever is stored, and the setter stores zero in
        /// that case. A change recomputes Montantglobal; for example, net 985 plus rs 15 with no
        /// avoir gives 1000.
        /// </summary>
        public decimal Montantrs
        {
            get
            {
                if (!ShowRS) return 0;
                return montantrs;
            }
            set
            {
                if (montantrs != value)
                {
                    montantrs = ShowRS ? value : 0;
                    this.RaisePropertyChanged(x => x.Montantrs);
                    Montantglobal = Montantnet + Montantrs + Totalavoir;
                    this.RaisePropertyChanged(x => x.Montantglobal);
                }
            }
        }
        decimal montantnet;
        /// <summary>
        /// Besides recomputing Montantglobal, a change made outside calcultotal on a new ISRS
        /// entity lowers Montantrs so that Montantglobal does not exceed Totalaffectgeneral.
        /// Example: with Totalaffectgeneral 1000 and Montantrs 15, typing 990 gives a Montantglobal
        /// of 1005. Montantrs then becomes 1000 - 990 - 0 = 10, bringing Montantglobal back to
        /// 1000.
        /// </summary>
        public decimal Montantnet
        {
            get
            {
                return montantnet;
            }
            set
            {
                if (montantnet != value)
                {
                    montantnet = value;
                    this.RaisePropertyChanged(x => x.Montantnet);
                    Montantglobal = Montantnet + Montantrs + Totalavoir;
                    this.RaisePropertyChanged(x => x.Montantglobal);
                    if (!ischangetotal) {
                        if (IsNew()) {
                            if (ISRS) {
                                if (Montantglobal > Totalaffectgeneral) {
                                    Montantrs = Totalaffectgeneral - Montantnet - Totalavoir;
                                    this.RaisePropertyChanged(x => x.Montantnet);
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Ticked favoir total, written by calcultotal; it stays zero unless Showavoir is set.
        /// </summary>
        decimal totalavoir;
        public decimal Totalavoir {
            get { return totalavoir; }
            set {
                if (totalavoir != value) {
                    totalavoir = value;
                    this.RaisePropertyChanged(x => x.Totalavoir);
                }
            }
        }
        decimal totalaffect;
        /// <summary>
        /// Sum of the ticked document amounts for a new entity, or the stored montantnet for a
        /// saved one, as written by calcultotal.
        /// </summary>
        public decimal Totalaffect {
            get { return totalaffect; }
            set {
                if (totalaffect != value) {
                    totalaffect = value;
                    this.RaisePropertyChanged(x => x.Totalaffect);
                }
            }
        }
        decimal totalaffectrs;
        /// <summary>
        /// Copy of Montantrs for a new entity, or of the stored montantrs for a saved one, set in
        /// calcultotal.
        /// </summary>
        public decimal Totalaffectrs {
            get {
                return totalaffectrs;
            }
            set {
                if (totalaffectrs != value) {
                    totalaffectrs = value;
                    this.RaisePropertyChanged(x => x.Totalaffectrs);
                }
            }
        }
        decimal totalaffectgeneral;
        /// <summary>
        /// Totalaffect plus the rs total. SaveCore and the Montantnet setter compare it with
        /// Montantglobal.
        /// </summary>
        public decimal Totalaffectgeneral {
            get { return totalaffectgeneral; }
            set {
                if (totalaffectgeneral != value) {
                    totalaffectgeneral = value;
                    this.RaisePropertyChanged(x => x.Totalaffectgeneral);
                }
            }
        }
        decimal resteaffect;
        /// <summary>
        /// Montantnet minus Totalaffect for a new entity, and zero for a saved one.
        /// </summary>
        public decimal Resteaffect {
            get { return resteaffect; }
            set {
                if (resteaffect != value) {
                    resteaffect = value;
                    this.RaisePropertyChanged(x => x.Resteaffect);
                }
            }
        }
        /// <summary>
        /// Spreads the amount to pay (Montantnet plus Totalavoir) over the document rows in grid
        /// order, with the row handlers locked out and a single calcultotal at the end. Nothing
        /// happens when that amount is zero or less. Ticked rows are reused when there are any.
        /// Otherwise every row with something left to pay is a candidate, and the last one may be
        /// paid in part. Whatever the rows cannot absorb becomes Acomptesursolde.
        /// </summary>
        [Command]
        public void Affectdocument(object obj)
        {
            try {
                decimal _restesolde = Montantnet + Totalavoir;
                if (_restesolde <= 0) {
                    return;
                }
                islockedreglement = true;
                decimal somglobal = 0;
                decimal item_montantaffect = 0;
                if (itemsreglement.Any(x => x.iselected == true)) {
                    // With ISRS, the ticked rows are zeroed and dejapaye is reused as each row's
                    // share of Montantrs. A first pass gives rows whose rspaye is 0 up to their rs
                    // out of Montantrs, and a second pass adds the rest of the amount. Example
                    // (one row, resteapaye 1000, rs 15, Montantrs 15, Montantnet 985): the first
                    // pass assigns 15 and leaves 970. The second adds 970, which is under 1000 -
                    // 15, so the row ends at 985.
                    if (ISRS) {
                        foreach (var item in itemsreglement.Where(x => x.iselected == true && x.resteapaye > 0)) {
                            item.montantaffecte = 0; item.dejapaye = 0;
                        }
                        foreach (var item in itemsreglement.Where(x => x.iselected == true && x.resteapaye > 0 && x.rspaye == 0)) {
                            item_montantaffect = Montantrs - somglobal;
                            if (item_montantaffect >= item.rs) {
                                item_montantaffect = item.rs;
                                if (item_montantaffect>item.resteapaye) {
                                    item_montantaffect = item.resteapaye;
                                }
                            }
                            item.montantaffecte = item_montantaffect; item.dejapaye = item_montantaffect;
                            somglobal += item_montantaffect;
                            if (somglobal == Montantrs) break;
                        }
                        _restesolde = _restesolde - somglobal;
                        item_montantaffect = 0;
                        somglobal = 0;
                        foreach (var item in itemsreglement.Where(x => x.iselected == true && x.resteapaye > 0)) {
                            item_montantaffect = _restesolde - somglobal;
                            if (item_montantaffect >= item.resteapaye- item.dejapaye) {
                                item_montantaffect = item.resteapaye - item.dejapaye;
                                // When the whole rest of a row fits, its rs share is taken out
                                // again: the dejapaye already given when it is positive, otherwise
                                // rs.
                                if (ISRS && item.rs > 0 && item.rspaye == 0) {
                                    if (item.dejapaye > 0) {
                                        item_montantaffect -= item.dejapaye;
                                    } else {
                                        item_montantaffect -= item.rs;
                                    }
                                }
                            }
                            item.montantaffecte = item.montantaffecte + item_montantaffect;
                            somglobal += item_montantaffect;
                            if (somglobal == _restesolde) break;
                        }
                    } else {
                        // Without ISRS, the ticked rows are zeroed, and only rows whose full
                        // resteapaye fits in what is left get paid; a row that does not fit stays
                        // at zero. Example: 1000 spread over rows of 600 and 500 pays 600, skips
                        // the 500 and leaves 400 as Acomptesursolde.
                        foreach (var item in itemsreglement.Where(x => x.iselected == true)) { item.montantaffecte = 0; }
                        foreach (var item in itemsreglement.Where(x => x.iselected == true && x.resteapaye > 0)) {
                            item_montantaffect = _restesolde - somglobal;
                            if (item_montantaffect >= item.resteapaye) {
                                item_montantaffect = item.resteapaye;
                                item.montantaffecte = item_montantaffect;
                                item.iselected = true;
                                somglobal += item_montantaffect;
                            }
                            if (somglobal == _restesolde) break;
                        }
                    }
                } else {
                    // With nothing ticked, every row is reset and rows are ticked in order. A row
                    // takes its whole resteapaye if it fits (less rs under ISRS when rspaye is 0),
                    // and otherwise whatever is left. Example: 1000 spread over rows of 600 and
                    // 500 ticks both, paying 600 and 400.
                    foreach (var item in itemsreglement) {
                        item.iselected = false; item.montantaffecte = 0;
                    }
                    foreach (var item in itemsreglement.Where(x => x.resteapaye > 0)) {
                        item_montantaffect = _restesolde - somglobal;
                        if (item_montantaffect >= item.resteapaye) {
                            if (ISRS && item.rs > 0 && item.rspaye == 0) {
                                item_montantaffect = item.resteapaye- item.rs;
                            } else {
                                item_montantaffect = item.resteapaye;
                            }
                        }
                        item.montantaffecte = item_montantaffect;
                        item.iselected = true;
                        somglobal += item_montantaffect;
                        if (somglobal == _restesolde) break;
                    }
                }
                // Acomptesursolde is set only when the rows absorb less than the amount; it is not
                // cleared otherwise.
                if (somglobal < _restesolde) {
                    Acomptesursolde = _restesolde - somglobal;
                }
                calcultotal();
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }finally {
                islockedreglement = false;
            }
        }
        /// <summary>
        /// For a saved freglement only, opens the freglementaffect dialog for its type and key,
        /// with this as parent. ShowDialog blocks until the dialog closes. The saved event is then
        /// raised again, the entity is reloaded from storage and the grid is rebuilt from the
        /// stored details.
        /// </summary>
        [Command]
        public void Desaffectdocument(object obj)
        {
            try {
                if (IsNew()) {
                    return;
                }
                var w = new freglementaffect((SelectedType.typeid),Entity.freglementid);
                w.DataContext.SetParentViewModel(this);
                w.Closed +=new EventHandler((sender, e) =>
                {
                    base.OnEntitySaved(Entity.freglementid, Entity, false);
                    LoadEntityByKey(Entity.freglementid);
                    Reload();
                    remplir_gridreglementdet(0);
                });
                w.ShowDialog();
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Same reload of open documents as Afficherdocument.
        /// </summary>
        [Command]
        public void Refreshdocument(object obj)
        {
            try
            {
                remplir_gridreglementdet(1);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        [Command]
        public void ViewLoaded() {
            try {
                if (!IsNew()) {
                    Loadedcommande = true;
                    EditOrder(0);
                }
            } catch (Exception ex) {
                                                                 
            }
            Loadedcommande = true;
        }
        public bool Loadeddetail { get; set; }
        public bool Loadedcommande { get; set; }
        /// <summary>
        /// Set once the attachment frame has been navigated, so EditOrder(1) navigates only once
        /// per view model.
        /// </summary>
        public bool Loadedpiece { get; set; }
        [Command]
       
        public virtual void EditOrder(object parameter) {
            try {
                if (!(Loadedcommande)) {
                    return;
                }
                if (parameter != null) {
                    switch ((int)parameter) {
                        case 1:
                            if (!Loadedpiece) {
                                if (this == null || Entity == null || IsNew()) {
                                    return;
                                }
                                var frame = this.GetService<INavigationService>("dxFrameNavigationpiece");
                                Dictionary<string, object> dicparameter = new Dictionary<string, object> {
                                            { "typeid", 21 },
                                            { "documentid", Entity.freglementid },
                                            { "fournisseurid", Entity.fournisseurid },
                                        };
                                frame.Navigate("piecejointeView", dicparameter, this);
                                Loadedpiece = true;
                            }
                            break;

                        default:
                            break;
                    }
                }
            } catch (Exception ex) {

            }
        }
        long myfournisseurid;
        /// <summary>
        /// Writes the key into Entity. For a new entity it also copies the matching fournisseur's
        /// nom into raisonreglement, read without tracking from mycontext; a key of zero or below
        /// skips the lookup.
        /// </summary>
        public long Myfournisseurid
        {
            get
            {
                return myfournisseurid;
            }
            set
            {
                if (myfournisseurid == value) return;
                myfournisseurid = value;
                this.RaisePropertyChanged(x => x.Myfournisseurid);
                Entity.fournisseurid = Myfournisseurid;
                if (Myfournisseurid>0) {
                    var fourn=mycontext.fournisseurs.AsNoTracking().Where(x => x.fournisseurid == Myfournisseurid).FirstOrDefault();
                    if (fourn!=null && IsNew()) {
                        Entity.raisonreglement = fourn.nom;
                    }
                }
            }
        }
        Model.fournisseur selectedfournisseur;
        /// <summary>
        /// Copied into Entity.fournisseurid only by Savereglement and SaveCore, not by this setter.
        /// </summary>
        public Model.fournisseur Selectedfournisseur {
            get {
                return selectedfournisseur;
            }
            set {
                if (selectedfournisseur == value) return;
                selectedfournisseur = value;
                this.RaisePropertyChanged(x => x.Selectedfournisseur);
            }
        }
        ObservableCollection<cheque> _detcheques = new ObservableCollection<cheque>();
        /// <summary>
        /// Cheques offered for mode 2. remplir_cheque replaces the backing collection and raises
        /// this property.
        /// </summary>
        public ObservableCollection<cheque> Detcheques {
            get {
                try {
                    return _detcheques;
                }
                catch (Exception) {

                }
                return null;
            }
            set {
                _detcheques = value;
                this.RaisePropertyChanged(x => x.Detcheques);
            }
        }

        ObservableCollection<creglement> _detchqclts = new ObservableCollection<creglement>();
        /// <summary>
        /// creglement rows offered for modes 22 and 23, rebuilt by remplir_chqclt.
        /// </summary>
        public ObservableCollection<creglement> Detchqclts {
            get {
                try {
                    return _detchqclts;
                } catch (Exception) {

                }
                return null;
            }
            set {
                _detchqclts = value;
                this.RaisePropertyChanged(x => x.Detchqclts);
            }
        }
        long _Mycreglementid;
        /// <summary>
        /// Key of the chosen creglement, which SaveCore requires for modes 22 and 23. Each
        /// assignment also copies Selectedchequeclt's numero into Entity when one is chosen.
        /// </summary>
        public long Mycreglementid
        {
            get
            {
                return _Mycreglementid;
            }
            set
            {
                _Mycreglementid = value;
                this.RaisePropertyChanged(x => x.Mycreglementid);
                if (Selectedchequeclt != null) {
                    Entity.numero = Selectedchequeclt.numero;
                }
            }
        }
        int _Mychequeid;
        /// <summary>
        /// Key of the cheque used, passed to a carnetchequeCollectionViewModel parent after a save.
        /// </summary>
        public int Mychequeid
        {
            get
            {
                return _Mychequeid;
            }
            set
            {
                _Mychequeid = value;
                this.RaisePropertyChanged(x => x.Mychequeid);
            }
        }
        creglement _Selectedchequeclt;
        /// <summary>
        /// Copies the creglement's numero into Entity. For a new entity it also takes the
        /// creglement's montantnet as Montantnet, which recomputes Montantglobal.
        /// </summary>
        public creglement Selectedchequeclt
        {
            get
            {
                return _Selectedchequeclt;
            }
            set
            {
                _Selectedchequeclt = value;
                this.RaisePropertyChanged(x => x.Selectedchequeclt);
                if (Selectedchequeclt != null)
                {
                    Entity.numero = Selectedchequeclt.numero;
                    if (IsNew()) {
                        Montantnet = Selectedchequeclt.montantnet;
                        this.RaisePropertyChanged(x => x.Montantnet);
                    }
                }
            }
        }
        cheque _Selectedcheque;
        /// <summary>
        /// The chosen cheque; for mode 2 with a cheque book, SaveCore copies its chequeid and
        /// numero into Entity.
        /// </summary>
        public cheque Selectedcheque {
            get {
                return _Selectedcheque;
            }
            set {
                _Selectedcheque = value;
                this.RaisePropertyChanged(x => x.Selectedcheque);
            }
        }
        /// <summary>
        /// Rebuilds Detchqclts only when an agency is set and Mymodeid is 22 or 23. For a saved
        /// entity, obj carries a key, taken through obj.GetHashCode(), and only that creglement is
        /// loaded. For a new entity with Selectedagence, it lists creglement rows with status 1
        /// that no freglement references in reglementcltid, using modereglementid 2 for mode 22 and
        /// 3 for mode 23. A null obj on a saved entity only clears the list.
        /// </summary>
        private void remplir_chqclt(object obj) {
            try {
                if (Myagencebid <= 0) {
                    return;
                }
                if (Mymodeid != 22 && Mymodeid != 23) {
                    return;
                }
                // The old collection is cleared before being replaced, so bindings still attached
                // to it see it empty.
                _detchqclts.Clear();
                if (!IsNew() && obj !=null)
                {  
                    _detchqclts = new ObservableCollection<Model.creglement>((Model.creglement.GetfichesuivedetInfo(mycontext.creglements.AsNoTracking().Where(x => x.creglementid == (obj.GetHashCode())))));
                    _Mycreglementid = obj.GetHashCode();
                    this.RaisePropertyChanged(x => x.Mycreglementid);
                }else if (IsNew() && Selectedagence!=null)
                {
                    // Every reglementcltid already in use is read into memory so the queries below
                    // can filter with Contains on that list.
                    var distinctvalue = mycontext.freglements.AsNoTracking().Where(x => x.reglementcltid > 0).Select(x => x.reglementcltid).ToList();
                        if (Mymodeid == 22)
                    {
                    _detchqclts = new ObservableCollection<Model.creglement>((Model.creglement.GetfichesuivedetInfo(mycontext.creglements.AsNoTracking().Where(x => !distinctvalue.Contains(x.creglementid) && x.modereglementid == 2 && x.statusreglementid==1))));
                        }
                        else
                        {
                       _detchqclts = new ObservableCollection<Model.creglement>((Model.creglement.GetfichesuivedetInfo(mycontext.creglements.AsNoTracking().Where(x => !distinctvalue.Contains(x.creglementid) && x.modereglementid == 3 && x.statusreglementid == 1))));
                            }
                }
                this.RaisePropertyChanged(x => x.Detchqclts);
            } catch (Exception ex) {
                
            }
        }
        /// <summary>
        /// Backing field of ShowRS. SelectedType writes it directly, so Montantrs reads zero as
        /// soon as a type other than 0 is chosen.
        /// </summary>
        bool _showRS = true;
        /// <summary>
        /// Rebuilds Detcheques only when ISchequier is true. A saved entity gets its own cheque
        /// (its key taken from obj.GetHashCode()), which also becomes Selectedcheque. A new entity
        /// with an agency and mode 2 gets that agency's cheques with statuschequeid 4, ordered by
        /// numero. In every other case the list stays empty.
        /// </summary>
        private void remplir_cheque(object obj) {
            try {
                _detcheques.Clear();
                if (ISchequier) {
                    if (!IsNew() && obj != null) {
                        _detcheques = new ObservableCollection<Model.cheque>((Model.cheque.GetInfo(mycontext.cheques.AsNoTracking().Where(x => x.chequeid == (obj.GetHashCode())).OrderBy(x=>x.numero))));
                        Selectedcheque = _detcheques.FirstOrDefault();
                        this.RaisePropertyChanged(x => x.Selectedcheque);
                    }else if (IsNew() && Selectedagence != null && Selectedmode !=null && Selectedmode.modereglementid==2) {
                        _detcheques = new ObservableCollection<Model.cheque>((Model.cheque.GetInfo(mycontext.cheques.Where(x =>  x.agencebid == Selectedagence.agencebid && x.statuschequeid==4).OrderBy(x => x.numero))));
                    }
                }
                this.RaisePropertyChanged(x => x.Detcheques);
            }
            catch (Exception ex) {

            }
        }
        bool _showavoir;
        /// <summary>
        /// Rebuilds both row collections under the lock and finishes with calcultotal. Mode 1 lists
        /// the fournisseur's open documents for SelectedType (netapayer rounded to three decimals
        /// above zero), with nothing ticked. Mode 0 rebuilds, ticked, what the saved freglement
        /// paid, from its documentid or its freglementdets rows. In every case resteapaye is
        /// totalttc minus acompte.
        /// </summary>
        private void remplir_gridreglementdet(int modeaffcihage) {
            try {
                // A new departmentContext replaces mycontext on each call, and later members that
                // read mycontext use this one.
                mycontext = new departmentContext();
                islockedreglement = true;
                // Showavoir is reset here and only set back to true when a favoir row is added.
                Showavoir = false;
                string typelibellefacture = "";
                if (modeaffcihage==1) {
                    itemsreglement.Clear();
                    itemsavoir.Clear();
                    // Only types 0, 2 and 3 have documents to list; types without a case, such as
                    // 1 and 4, leave both collections empty.
                    switch (SelectedType.typeid) {
                        case 0:
                            // ffacture rows come through GetfactureInfo so that typefacture is
                            // available for the libelle, and they are ordered by date, then
                            // number.
                            foreach (var item in Model.ffacture.GetfactureInfo(mycontext.ffactures.Where(x => x.fournisseurid == Myfournisseurid && Math.Round(x.netapayer, 3) > 0).OrderBy(x => x.ffacturedate).ThenBy(x => x.ffacturenumero))) {
                                if (item.typefacture != null) {
                                    typelibellefacture = item.typefacture.libelle;
                                } else {
                                    typelibellefacture = "";
                                }
                                itemsreglement.Add(new Detailreglements() { 
                                    id = item.ffactureid, 
                                    numero2 = item.numerointerne, 
                                    numero = item.ffacturenumero, 
                                    libelle = typelibellefacture, 
                                    date = item.ffacturedate, 
                                    totalttc = item.totalttc, 
                                    rs = item.totalrs, 
                                    rspaye = item.rspaye, 
                                    dejapaye = item.acompte, 
                                    resteapaye = item.totalttc - item.acompte, 
                                    montantaffecte = 0 
                                });
                            }
                            // favoirs are listed only alongside ffactures, and Showavoir turns on
                            // as soon as one is found.
                            foreach (var item in mycontext.favoirs.Where(x => x.fournisseurid == Myfournisseurid && Math.Round(x.netapayer, 3) > 0).OrderBy(x => x.favoirdate).ThenBy(x => x.favoirnumero)) {
                                itemsavoir.Add(new Detailreglements() { 
                                    id = item.favoirid, 
                                    numero2 = item.numerointerne, 
                                    numero = item.favoirnumero, 
                                    date = item.favoirdate, 
                                    totalttc = item.totalttc, 
                                    rs = item.totalrs, 
                                    rspaye = item.rspaye, 
                                    dejapaye = item.acompte, 
                                    resteapaye=item.totalttc-item.acompte,
                                    montantaffecte = 0 
                                });

                                Showavoir = true;
                            }
                            break;
                        case 2:
                            // fbls already marked transfere are excluded.
                            foreach (var item in mycontext.fbls.Where(x => x.fournisseurid == Myfournisseurid && Math.Round(x.netapayer, 3) > 0 && x.transfere == false).OrderBy(x => x.fbldate).ThenBy(x => x.fbldate)) {
                                itemsreglement.Add(new Detailreglements() { 
                                    id = item.fblid, 
                                    numero2 = item.numerointerne, 
                                    numero = item.fblnumero, 
                                    date = item.fbldate, 
                                    totalttc = item.totalttc, 
                                    dejapaye = item.acompte, 
                                    resteapaye = item.totalttc - item.acompte, 
                                    montantaffecte = 0 
                                });
                            }
                            break;
                        case 3:
                            foreach (var item in mycontext.fcommandes.Where(x => x.fournisseurid == Myfournisseurid && Math.Round(x.netapayer, 3) > 0 && x.transfere==false).OrderBy(x => x.fcommandedate).ThenBy(x => x.fcommandenumero)) {
                                itemsreglement.Add(new Detailreglements() { 
                                    id = item.fcommandeid, 
                                    numero2 = item.numerointerne, 
                                    numero = item.fcommandenumero, 
                                    date = item.fcommandedate, 
                                    totalttc = item.totalttc, 
                                    dejapaye = item.acompte, 
                                    resteapaye = item.totalttc - item.acompte, 
                                    montantaffecte = 0 
                                });
                            }
                            break;
                        default:
                            break;
                    }
                } else { 
                    itemsreglement.Clear();
                    itemsavoir.Clear();
                    // A type 4 payment has no document rows. Returning here still releases the
                    // lock in the finally block but skips calcultotal.
                    if (Entity.typeid == 4) {
                        return;
                    }
                    // reglementdets stays a query, so each enumeration below runs against the
                    // database. listid collects the distinct documentids for the batched document
                    // lookups.
                    var reglementdets = mycontext.freglementdets.Where(x => x.freglementid == Entity.freglementid);
                    var listid=reglementdets.Select(p => p.documentid).Distinct();
                    switch (SelectedType.typeid) {
                        case 0:
                            // A positive documentid comes from SaveCore's single-document path. It
                            // gives one ticked row showing the stored montantnet, plus the avoir
                            // in documentavid when there is one.
                            if (Entity.documentid>0) {
                                var item = Model.ffacture.GetfactureInfo(mycontext.ffactures.Where(x => x.fournisseurid == Myfournisseurid && x.ffactureid == Entity.documentid)).FirstOrDefault();
                                if (item.typefacture != null) {
                                    typelibellefacture = item.typefacture.libelle;
                                } else {
                                    typelibellefacture = "";
                                }
                                itemsreglement.Add(new Detailreglements() { 
                                    id = item.ffactureid, 
                                    numero2 = item.numerointerne, 
                                    numero = item.ffacturenumero, 
                                    libelle= typelibellefacture, 
                                    date = item.ffacturedate, 
                                    totalttc = item.totalttc, 
                                    rs = item.totalrs, 
                                    rspaye = item.rspaye, 
                                    dejapaye = item.acompte, 
                                    resteapaye = item.totalttc - item.acompte, 
                                    montantaffecte = Entity.montantnet, 
                                    iselected = true 
                                });

                                if (Entity.documentavid > 0) {
                                    var item2 = mycontext.favoirs.Where(x => x.fournisseurid == Myfournisseurid && x.favoirid == Entity.documentavid).FirstOrDefault();
                                    itemsavoir.Add(new Detailreglements() { 
                                        id = item2.favoirid, 
                                        numero = item2.favoirnumero, 
                                        date = item2.favoirdate, 
                                        totalttc = item2.totalttc, 
                                        rs = item2.totalrs, 
                                        rspaye = item2.rspaye, 
                                        dejapaye = item2.acompte, 
                                        resteapaye = item2.totalttc - item2.acompte, 
                                        montantaffecte = Entity.montantav, 
                                        iselected = true 
                                    });
                                    Showavoir = true;
                                }
                            } else {
                                // Otherwise each detail row with a document becomes a ticked row
                                // whose montantaffecte excludes montantrs (stored montant 1000
                                // with montantrs 15 shows 985). The row with documentid 0 holds
                                // the leftover and goes to Acomptesursolde.
                                var factures = Model.ffacture.GetfactureInfo(mycontext.ffactures.Where(x => x.fournisseurid == Myfournisseurid && listid.Contains(x.ffactureid)).OrderBy(x => x.ffacturedate).ThenBy(x => x.ffacturenumero));
                                foreach (var ccdet in reglementdets) {
                                    if (ccdet.documentid > 0) {
                                        var dd = factures.Where(x => x.ffactureid == ccdet.documentid).FirstOrDefault();
                                        if (dd.typefacture != null) {
                                            typelibellefacture = dd.typefacture.libelle;
                                        } else {
                                            typelibellefacture = "";
                                        }
                                        itemsreglement.Add(new Detailreglements() { 
                                            id = dd.ffactureid, 
                                            numero2 = dd.numerointerne, 
                                            numero = dd.ffacturenumero, 
                                            libelle = typelibellefacture, 
                                            date = dd.ffacturedate, 
                                            totalttc = dd.totalttc, 
                                            rs = dd.totalrs, 
                                            rspaye = dd.rspaye, 
                                            dejapaye = dd.acompte, 
                                            resteapaye = dd.totalttc - dd.acompte, 
                                            montantaffecte = ccdet.montant- ccdet.montantrs, 
                                            iselected = true 
                                        });
                                    }
                                    else {
                                        Acomptesursolde = ccdet.montant;
                                    }
                                }
                                // Adds one favoir row per distinct documentavid, whose amount is
                                // the sum of montantav over all detail rows pointing at it.
                                // Favoirs already added are skipped.
                                foreach (var idavoir in reglementdets.Select(p => p.documentavid).Distinct()) {
                                    if (idavoir > 0 && itemsavoir.Where(x=>x.id== idavoir).FirstOrDefault()==null) {
                                        var item2 = mycontext.favoirs.Where(x => x.fournisseurid == Myfournisseurid && x.favoirid == idavoir).FirstOrDefault();
                                        var montantav = reglementdets.Where(x => x.documentavid == idavoir).Sum(x=>x.montantav);
                                        itemsavoir.Add(new Detailreglements() { 
                                            id = item2.favoirid, 
                                            numero2 = item2.numerointerne, 
                                            numero = item2.favoirnumero, 
                                            date = item2.favoirdate, 
                                            totalttc = item2.totalttc, 
                                            rs = item2.totalrs,
                                            rspaye = item2.rspaye,
                                            dejapaye = item2.acompte,
                                            resteapaye = item2.totalttc - item2.acompte, 
                                            montantaffecte = montantav, 
                                            iselected = true 
                                        });
                                        Showavoir = true;
                                    }
                                }

                            }
                            break;
                        case 2:
                            if (Entity.documentid > 0) {
                                var item = mycontext.fbls.Where(x => x.fournisseurid == Myfournisseurid && x.fblid == Entity.documentid).FirstOrDefault();
                                itemsreglement.Add(new Detailreglements() { 
                                    id = item.fblid, 
                                    numero2 = item.numerointerne, 
                                    numero = item.fblnumero, 
                                    date = item.fbldate, 
                                    totalttc = item.totalttc, 
                                    dejapaye = item.acompte, 
                                    resteapaye = item.totalttc - item.acompte, 
                                    montantaffecte = Entity.montantnet, 
                                    iselected = true 
                                });
                            } else {
                                var bls = mycontext.fbls.Where(x => x.fournisseurid == Myfournisseurid && listid.Contains(x.fblid)).OrderBy(x => x.fbldate).ThenBy(x => x.fblnumero);
                                foreach (var ccdet in reglementdets) {
                                    if (ccdet.documentid > 0) {
                                        var dd = bls.Where(x => x.fblid == ccdet.documentid).FirstOrDefault();
                                        itemsreglement.Add(new Detailreglements() { 
                                            id = dd.fblid, 
                                            numero2 = dd.numerointerne, 
                                            numero = dd.fblnumero, 
                                            date = dd.fbldate, 
                                            totalttc = dd.totalttc, 
                                            dejapaye = dd.acompte, 
                                            resteapaye = dd.totalttc - dd.acompte, 
                                            montantaffecte = ccdet.montant- ccdet.montantrs, 
                                            iselected = true 
                                        });
                                    } else {
                                        Acomptesursolde = ccdet.montant;
                                    }
                                }
                            }
                            break;
                        case 3:
                            if (Entity.documentid > 0) {
                                var item = mycontext.fcommandes.Where(x => x.fournisseurid == Myfournisseurid && x.fcommandeid == Entity.documentid).FirstOrDefault();
                                itemsreglement.Add(new Detailreglements() { 
                                    id = item.fcommandeid, 
                                    numero2 = item.numerointerne, 
                                    numero = item.fcommandenumero, 
                                    date = item.fcommandedate, 
                                    totalttc = item.totalttc, 
                                    dejapaye = item.acompte, 
                                    resteapaye = item.totalttc - item.acompte, 
                                    montantaffecte = Entity.montantnet, 
                                    iselected = true 
                                });
                            } else {
                                var commandes = mycontext.fcommandes.Where(x => x.fournisseurid == Myfournisseurid && listid.Contains(x.fcommandeid)).OrderBy(x => x.fcommandedate).ThenBy(x => x.fcommandenumero);
                                foreach (var ccdet in reglementdets) {
                                    // Here the leftover row is tested first and skipped with
                                    // continue, which gives the same outcome as in the other
                                    // types' branches.
                                    if (ccdet.documentid == 0) {
                                        Acomptesursolde = ccdet.montant;
                                        continue;
                                    }
                                    var dd = commandes.Where(x => x.fcommandeid == ccdet.documentid).FirstOrDefault();
                                    itemsreglement.Add(new Detailreglements() { 
                                        id = dd.fcommandeid, 
                                        numero2 = dd.numerointerne, 
                                        numero = dd.fcommandenumero, 
                                        date = dd.fcommandedate, 
                                        totalttc = dd.totalttc, 
                                        dejapaye = dd.acompte, 
                                        resteapaye = dd.totalttc - dd.acompte, 
                                        montantaffecte = ccdet.montant - ccdet.montantrs, 
                                        iselected = true 
                                    });
                                }
                            } 
                            break;
                        default:
                            break;
                    }
                }
                // The Showavoir setter raises nothing, so the change is raised here before the
                // totals are recomputed.
                this.RaisePropertyChanged(x => x.Showavoir);
                calcultotal();
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            } finally {
                islockedreglement = false;
            }

        }
        /// <summary>
        /// Grid passed in by the view through Getgridreglementdet.
        /// </summary>
        DevExpress.Xpf.Grid.GridControl gridreglementdet;
        [Command]
        public void Getgridreglementdet(object obj) {
            try {
                if (obj != null) {
                    gridreglementdet = obj as DevExpress.Xpf.Grid.GridControl;
                    if (!IsNew()) {
                        
                        remplir_gridreglementdet(0);
                    } 
                    if (Chequeid > 0) {
                        var rtm = mycontext.cheques.Where(x => x.chequeid == Chequeid).FirstOrDefault();
                        // Selectedcheque is assigned directly from the loaded cheque rather than
                        // picked from Detcheques.
                        Myagencebid = rtm.agencebid; this.RaisePropertyChanged(vm => vm.Myagencebid);
                        Mymodeid = 2;  this.RaisePropertyChanged(vm => vm.Mymodeid);
                        Mychequeid = Chequeid;  this.RaisePropertyChanged(vm => vm.Mychequeid);
                        Selectedcheque = rtm;this.RaisePropertyChanged(vm => vm.Selectedcheque);
                    }
                    if (Fournisseurid>0) {
                        Myfournisseurid = Fournisseurid;
                        this.RaisePropertyChanged(vm => vm.Myfournisseurid);
                        if (Myfournisseurid > 0) {
                            var fourn = mycontext.fournisseurs.AsNoTracking().Where(x => x.fournisseurid == Myfournisseurid).FirstOrDefault();
                            if (fourn != null && IsNew()) {
                                Entity.raisonreglement = fourn.nom;
                            }
                        }
                    }
                }
            } catch (Exception) {

            }
        }
        Model.modereglement selectedmode;
        /// <summary>
        /// Decides which cheque inputs are visible. Mode 2 with a cheque book shows the cheque
        /// picker and, for a new entity, loads the available cheques. Any other mode hides the
        /// picker and shows the cheque info only when modereglementid is above 1, and Shownumero is
        /// on when neither picker is shown. Example: mode 3 without Showchequeclt gives Showcheque
        /// false, Showinfocheque true and Shownumero true.
        /// </summary>
        public Model.modereglement Selectedmode {
            get {
                return selectedmode;
            }
            set {
                if (selectedmode == value) return;
                selectedmode = value;
                this.RaisePropertyChanged(x => x.Selectedmode);
                if (value != null)
                {
                    if (ISchequier == true && value.modereglementid == 2)
                    {
                        _showcheque = true;
                        _showinfocheque = true;
                        if (IsNew()) {
                            remplir_cheque(null);
                        }
                    }
                    else
                    {
                        _showcheque = false;
                        _showinfocheque = value.modereglementid > 1;
                    }
                    this.RaisePropertyChanged(x => x.Showcheque);
                    this.RaisePropertyChanged(x => x.Showinfocheque);
                    _shownumero = !Showcheque && !Showchequeclt;
                    this.RaisePropertyChanged(x => x.Shownumero);
                }
            }
        }
        int mymodeid;
        /// <summary>
        /// Writes the mode into Entity. For a new entity (Mystate true) it sets Mystatusid to 2 for
        /// mode 1 and to 1 otherwise. Modes 22 and 23 show the creglement picker and reload it,
        /// other modes hide it, and Shownumero is then recomputed as in Selectedmode.
        /// </summary>
        public int Mymodeid
        {
            get { return mymodeid; }
            set
            {
                if (mymodeid == value) return;
                mymodeid = value;
                this.RaisePropertyChanged(x => x.Mymodeid);
                Entity.modereglementid = Mymodeid;
                if (Mystate)
                {
                    if (Mymodeid==1) {
                        Mystatusid = 2;
                        this.RaisePropertyChanged(x => x.Mystatusid);
                    } else {
                        Mystatusid = 1;
                        this.RaisePropertyChanged(x => x.Mystatusid);
                    }
                }
                if (Mymodeid == 22 || Mymodeid==23)
                {
                    Showchequeclt = true;
                    this.RaisePropertyChanged(x => x.Showchequeclt);
                    remplir_chqclt(null);
                }else
                {
                    Showchequeclt = false;
                    this.RaisePropertyChanged(x => x.Showchequeclt);
                }
                _shownumero = !Showcheque && !Showchequeclt;
                this.RaisePropertyChanged(x => x.Shownumero);
            }
        }
        int mystatusid;
        /// <summary>
        /// Writes the status into Entity.statusreglementid on each change.
        /// </summary>
        public int Mystatusid {
            get { return mystatusid; }
            set {
                if (mystatusid == value) return;
                mystatusid = value;
                this.RaisePropertyChanged(x => x.Mystatusid);
                Entity.statusreglementid = Mystatusid;
            }
        }
        int myagencebid;
        /// <summary>
        /// Writes the agency into Entity and reloads the creglement choices for modes 22 and 23.
        /// </summary>
        public int Myagencebid {
            get { return myagencebid; }
            set {
                if (myagencebid == value) return;
                myagencebid = value;
                this.RaisePropertyChanged(x => x.Myagencebid);
                Entity.agencebid = Myagencebid;
                if (Mymodeid == 22 || Mymodeid ==23) {
                    remplir_chqclt(null);
                } 
            }
        }
        /// <summary>
        /// The setter raises nothing; SelectedType writes the backing field and raises ShowRS
        /// itself.
        /// </summary>
        public bool ShowRS {
            get { return _showRS; }
            set {
                _showRS = value;
            }
        }
        public bool Showavoir {
            get { return _showavoir; }
            set { 
                _showavoir = value;
            }
        } 
        TypereglementObject selectedType;
        /// <summary>
        /// Picking a type hides avoirs until the rows are reloaded. Type 0 shows the rs inputs and
        /// shows typefacture when mydbinit.typefactureid is positive. Every other type hides both,
        /// and Montantrs then reads zero.
        /// </summary>
        public TypereglementObject SelectedType {
            get { return selectedType; }
            set {
                if (selectedType == value) return;
                selectedType = value;
                this.RaisePropertyChanged(x => x.SelectedType);
                Showavoir = false;
                if (SelectedType!=null && SelectedType.typeid!=0) {
                    _showRS = false;
                    this.RaisePropertyChanged(x => x.ShowRS);
                    Showtypefacture = false;
                    this.RaisePropertyChanged(x => x.Showtypefacture);
                } else {
                    _showRS = true;this.RaisePropertyChanged(x => x.ShowRS);
                    Showtypefacture = mydbinit.typefactureid > 0;
                    this.RaisePropertyChanged(x => x.Showtypefacture);
                }
            }
        }
        Model.statusreglement selectedstatus;
        public Model.statusreglement Selectedstatus {
            get {
                return selectedstatus;
            }
            set {
                if (selectedstatus == value) return;
                selectedstatus = value;
                this.RaisePropertyChanged(x => x.Selectedstatus);
            }
        }
        Model.agenceb selectedagence;
        /// <summary>
        /// Raises a change and, for a new entity, reloads the cheques even when the same agency is
        /// assigned again.
        /// </summary>
        public Model.agenceb Selectedagence {
            get {
                return selectedagence;
            }
            set {
                if (selectedagence != value) {
                    selectedagence = value;
                }
                this.RaisePropertyChanged(x => x.Selectedagence);
                if (IsNew()) {
                    remplir_cheque(null);
                }
            }
        }
        public IEntitiesViewModel<Galvalia.Model.agenceb> Lookupagences {
            get {
                return GetLookUpEntitiesViewModel<reglementcticketdetViewModel, Galvalia.Model.agenceb, int>(x => x.Lookupagences, x => x.agencebs);
            }
        }
        /// <summary>
        /// Only modes with hideachat false are offered, ordered by priorite.
        /// </summary>
        public IEntitiesViewModel<Galvalia.Model.modereglement> Lookupmode {
            get {
                return GetLookUpEntitiesViewModel<reglementcticketdetViewModel, Galvalia.Model.modereglement, int>(x => x.Lookupmode, x => x.modereglements, q => q.Where(a => a.hideachat == false).OrderBy(x => x.priorite));
            }
        }
        public IEntitiesViewModel<Galvalia.Model.statusreglement> Lookupstatus {
            get {
                return GetLookUpEntitiesViewModel<reglementcticketdetViewModel, Galvalia.Model.statusreglement, int>(x => x.Lookupstatus, x => x.statusreglements);
            }
        }
        public IEntitiesViewModel<Galvalia.Model.fournisseur> LookUpfournisseurs {
            get {
                return GetLookUpEntitiesViewModel<freglementViewModel, Galvalia.Model.fournisseur, long>(x => x.LookUpfournisseurs, x => x.fournisseurs);
            }
        }
        /// <summary>
        /// Opens the existing produit or fournisseur whose Myid arrives in the
        /// FindCommandParameters argument, through DocumentManagerService. A null argument, a Myid
        /// of 0 or any other Mymodel does nothing.
        /// </summary>
        public void EditDocument(object arg) {
            try {
                if (arg == null) {
                    return;
                }
                var docobj = arg as FindCommandParametersConverter.FindCommandParameters;
                if (docobj.Myid == 0) {
                    return;
                }
                switch (docobj.Mymodel) {
                    case "produit":
                        DocumentManagerService.ShowExistingEntityDocument<Model.produit, long>(this, docobj.Myid, null);
                        break;
                    case "fournisseur":
                        DocumentManagerService.ShowExistingEntityDocument<Model.fournisseur, long>(this, docobj.Myid, null);
                        break;
                    default:
                        break;
                }


            }
            catch (Exception ex) {
            }
        }
        /// <summary>
        /// Opens a new tab through DevAVDbViewModel.DefaultMenu with a fresh view model in create
        /// mode and this as parent, for produit, fournisseur or freglement. The tab id gets
        /// DateTime.Now.ToLongDateString() appended. For freglement, this editor is closed first
        /// and the new one is preset with the current Myfournisseurid; any other argument does
        /// nothing.
        /// </summary>
        public void CreateDocument(object arg) {
            try {
                string docid = "produitViewNew";
                ViewModelInitInfo parametre = new ViewModelInitInfo() {
                    UnitOfWorkPolicy = UnitOfWorkPolicy.Create,
                    UnitOfWorkFactory = null,
                    IsSharedTreeRoot = false
                };
                switch (arg as string) {
                    case "produit":
                        parametre = new ViewModelInitInfo() {
                            UnitOfWorkPolicy = UnitOfWorkPolicy.Create,
                            UnitOfWorkFactory = null,
                            IsSharedTreeRoot = false
                        };
                        docid = "produitViewNew"+DateTime.Now.ToLongDateString();
                        ProduitViewModel _produitViewModel = ProduitViewModel.Create(null, parametre, docid, null, 1, false);
                         _produitViewModel.ParentViewModel = this;
                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new produitView() { DataContext = _produitViewModel }, "Nouveau Produit", docid));
                        
                        break;
                    case "fournisseur":
                        parametre = new ViewModelInitInfo() {
                            UnitOfWorkPolicy = UnitOfWorkPolicy.Create,
                            UnitOfWorkFactory = null,
                            IsSharedTreeRoot = false
                        };
                        docid = "fournisseurViewNew"+DateTime.Now.ToLongDateString();
                        fournisseurViewModel _fournisseurViewModel = fournisseurViewModel.Create(parametre: parametre,docid:docid);
                        _fournisseurViewModel.ParentViewModel = this;
                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new fournisseurView() { DataContext = _fournisseurViewModel }, "Nouveau Fournisseur", docid));
                        break;
                    case "freglement":
                        MyClose();
                        parametre = new ViewModelInitInfo() {
                            UnitOfWorkPolicy = UnitOfWorkPolicy.Create,
                            UnitOfWorkFactory = null,
                            IsSharedTreeRoot = false
                        };
                        docid = "freglementViewNew"+DateTime.Now.ToLongDateString();
                        freglementViewModel _freglementViewModel = Create(parametre: parametre, docid: docid, fournisseurid: Myfournisseurid);
                        _freglementViewModel.ParentViewModel = this;
                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new freglementView() { DataContext = _freglementViewModel }, "Nouveau Reglement Fournisseur", docid));
                        break;
                    default:
                        break;
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Prints only for a saved freglement whose typeid is 0, delegating to
        /// mycalcul.PrintMyFretenue.
        /// </summary>
        [Command]
        public void Printretenue(object obj) {
            try {
                if (IsNew()) {
                    return;
                }
                if (Entity.typeid != 0) {
                    return;
                }
                mycalcul.PrintMyFretenue(Entity);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// For a saved freglement, reloads it without tracking through GetfichesuivedetInfo and
        /// rounds montantnet to three decimals. It then converts that amount to words with
        /// ConvertisseurNombreEnLettre and shows the recufreglement report with the text as
        /// paramstring. Nothing is printed when the reload finds no row.
        /// </summary>
        [Command]
        public void Printrecu(object obj) {
            try {
                if (IsNew()) {
                    return;
                }
                var reglements = Model.freglement.GetfichesuivedetInfo(mycontext.freglements.AsNoTracking().Where(x => x.freglementid == Entity.freglementid));
                var myfact = reglements.FirstOrDefault();
                if (myfact != null) {
                    myfact.montantnet = Math.Round(reglements.FirstOrDefault().montantnet, 3);
                } else {
                    return;
                }
                string montantlettre = ConvertisseurNombreEnLettre.NumberConverted(Math.Round(reglements.FirstOrDefault().montantnet, 3));
                FastReport.Report report = new FastReport.Report();
                MyMasterObjectSource parametre = new MyMasterObjectSource() { freglements = new ObservableCollection<Model.freglement>(){ myfact }, paramstring = montantlettre };
                mycalcul.ShowReport(parametre, "recufreglement");
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// For a saved freglement, builds the amount in words and as a figure with three decimals
        /// framed by '#', then prints inside mycalcul.imprimeravecsociete. Mode 2 uses the report
        /// named in the agency's chequemodel, and prints nothing when the agency or its model is
        /// missing. Any other mode uses the traite report, with an optional choixprintView choice
        /// first when mydbinit.modeprinttraite is 1.
        /// </summary>
        [Command]
        public void Printcheque(object obj) {
            try {
                if (IsNew()) {
                    return;
                }
                var myfact = Model.freglement.GetInfoRetenue2(Entity).FirstOrDefault();
                string montantlettre = ConvertisseurNombreEnLettre.NumberConverted(Math.Round(myfact.montantnet, 3));
                string montantlettre2 = "#" + Math.Round(myfact.montantnet, 3).ToString("# ### ###.000") + "#";
                FastReport.Report report = new FastReport.Report();
                mycalcul.imprimeravecsociete(myssoc => {
                myssoc.description = montantlettre;
                myssoc.activite = (montantlettre2);
                // The adresse2 of mydbinit.mysociete replaces the printed adresse when it is not
                // empty.
                if (!string.IsNullOrEmpty(mydbinit.mysociete.adresse2)) {
                    myssoc.adresse = mydbinit.mysociete.adresse2;
                }
                if (Mymodeid==2) {
                    var ageneb = mycontext.agencebs.AsNoTracking().Where(x => x.agencebid == myfact.agencebid).FirstOrDefault();
                    if (ageneb!=null) {
                        MyMasterObjectSource parametre = new MyMasterObjectSource() { freglements = new ObservableCollection<Model.freglement>() { myfact }, paramstring = montantlettre, paramstring2 = montantlettre2 };
                        if (!string.IsNullOrEmpty(ageneb.chequemodel)) {
                            mycalcul.ShowReport(parametre, ageneb.chequemodel);
                        }
                    }
                }else {
                    MyMasterObjectSource parametre = new MyMasterObjectSource() { freglements = new ObservableCollection<Model.freglement>() { myfact }, mysociete = myssoc };
                    if (mydbinit.modeprinttraite==1) {
                        choixprintView choix = new choixprintView();
                        bool? result = choix.ShowDialog();
                        // paramint is set only when the dialog returns true; otherwise the report
                        // runs without it.
                        if (result == true) {
                            parametre.paramint = choix.choixprintid;
                        }
                    }
                    mycalcul.ShowReport(parametre, "traite");
                }
                });
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }
    }

}
