/*
 * Edits one projetdev record through a unit of work and keeps five bindable wrapper properties
 * (client, prospect, client-or-prospect type, packaging type, delivery mode) in step with it.
 * OnEntityChanged copies the loaded entity's values into the wrappers, and each wrapper setter
 * writes its value back to Entity, so the view binds to the wrappers rather than to the entity.
 * SaveCore checks the description, builds a yearly per-client or per-prospect sequence code for
 * new records and rejects duplicate descriptions before handing off to the base save.
 * CreateDocument opens new product, client or project tabs that point back to this view model, and
 * the lookup lists are read without change tracking and cached on first use.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using Galvalia.Common;
using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using Galvalia.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Galvalia.ViewModels
{
    public class projetdevViewModel : SingleObjectViewModel<projetdev, long, IdepartmentContextUnitOfWork>
    {
        /// <summary>
        /// Backs Mytypecltprospectid: 0 selects the client branch and any other value the prospect
        /// branch in SaveCore, matching the two entries of LStypeprods.
        /// </summary>
        int _Mytypecltprospectid;
        /// <summary>
        /// Starts at 0 rather than null, so the first assignment of null from OnEntityChanged
        /// counts as a change and raises PropertyChanged.
        /// </summary>
        long? myprospectid = 0;
        public bool Loaded { get; set; }
        public static projetdevViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null, string docid = null)
        {
            return ViewModelSource.Create(() => new projetdevViewModel(unitOfWorkFactory, parametre, docid));
        }

        public projetdevViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null, string docid = null)
            : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.projetdevs, x => x.descriptionproduit)
        {
            // Runs before Docid and LStypeprods are set.
            OnParameterChanged(parametre);
            Docid = docid;
            // Fixed two-item choice list for the client-or-prospect selector; its ids are the
            // values SaveCore tests against 0.
            LStypeprods = new List<typeprod>
            {
                new typeprod { typeprodid = 0, libelle = "Client" },
                new typeprod { typeprodid = 1, libelle = "Prospect" }
            };
        }
        public List<typeprod> LStypeprods { get; set; }
        public int Mytypecltprospectid
        {
            get { return _Mytypecltprospectid; }
            // Writes through to Entity only on a real change, so reassigning the same value leaves
            // the entity untouched.
            set
            {
                if (_Mytypecltprospectid == value)
                    return;
                _Mytypecltprospectid = value;
                this.RaisePropertyChanged(vm => vm.Mytypecltprospectid);
                Entity.typecltprospectid = value;
            }
        }
        public long? Myprospectid
        {
            get { return myprospectid; }
            // Same write-through pattern as Mytypecltprospectid: the wrapper is what the view
            // edits, Entity.prospectid is what gets saved.
            set
            {
                if (myprospectid == value)
                    return;
                myprospectid = value;
                this.RaisePropertyChanged(x => x.Myprospectid);
                Entity.prospectid = Myprospectid;

            }
        }

        /// <summary>
        /// Opens a new editing tab chosen by the string argument; any other value, or a non-string
        /// argument, falls into the default case and does nothing. Errors during creation are shown
        /// in a message box instead of propagating.
        /// </summary>
        public void CreateDocument(object arg)
        {
            try
            {
                switch ((arg as string))
                {
                    case "produit":
                        var docidptduit = "produitViewNew";
                        // ExistingOrNew with a null factory lets the child view model obtain its
                        // own unit of work, and the child is not a shared tree root.
                        var docinitptd = new ViewModelInitInfo
                        {
                            UnitOfWorkPolicy = UnitOfWorkPolicy.ExistingOrNew,
                            UnitOfWorkFactory = null,
                            IsSharedTreeRoot = false
                        };
                        var ParentViewModel = ProduitViewModel.Create(null, parametre: docinitptd, docid: docidptduit);
                        // Links the new product view model back to this one so it can reach the
                        // project that opened it.
                        ParentViewModel.ParentViewModel = this;
                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new produitView() { DataContext = ParentViewModel }, "Nouveau Produit", docidptduit));
                        break;
                    case "client":
                        var docidclient = "clientViewNew";
                        var docinit = new ViewModelInitInfo
                        {
                            UnitOfWorkPolicy = UnitOfWorkPolicy.ExistingOrNew,
                            UnitOfWorkFactory = null,
                            IsSharedTreeRoot = false
                        };
                        var clientl = clientViewModel.Create(null, parametre: docinit, docid: docidclient);
                        clientl.ParentViewModel = this;
                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new clientView() { DataContext = clientl }, "Nouveau Client", docidclient));
                        break;
                    case "projetdev":
                        // Appending the current time makes each new project tab's id differ by
                        // when it was opened, so a second new project opens its own tab instead of
                        // sharing an id.
                        var docidproj = "projetdevNew" + DateTime.Now.ToLongTimeString();
                        var docinituser = new ViewModelInitInfo
                        {
                            UnitOfWorkPolicy = UnitOfWorkPolicy.ExistingOrNew,
                            UnitOfWorkFactory = null,
                            IsSharedTreeRoot = false
                        };
                        var projdevs = projetdevViewModel.Create(null, parametre: docinituser, docid: docidproj);
                        projdevs.ParentViewModel = this;
                        // The new project starts with the same client-or-prospect choice as this
                        // one, so SaveNew keeps the user on the same branch.
                        projdevs.Mytypecltprospectid = Mytypecltprospectid;
                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new projetdevView() { DataContext = projdevs }, "Nouveau Projet Dev", docidproj));
                        break;
                    default:
                        break;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Backs Mytypeemballageid; null means no packaging type is selected.
        /// </summary>
        int? _Mytypeemballageid;

        public int? Mytypeemballageid
        {
            get
            {
                return _Mytypeemballageid;
            }

            set
            {
                if (_Mytypeemballageid == value)
                    return;
                _Mytypeemballageid = value;
                this.RaisePropertyChanged(x => x.Mytypeemballageid);
                Entity.typeemballageid = Mytypeemballageid;

            }
        }
        /// <summary>
        /// Backs Mymodelivraisonid; null means no delivery mode is selected.
        /// </summary>
        int? _Mymodelivraisonid;

        public int? Mymodelivraisonid
        {
            get
            {
                return _Mymodelivraisonid;
            }

            set
            {
                if (_Mymodelivraisonid == value)
                    return;
                _Mymodelivraisonid = value;
                this.RaisePropertyChanged(x => x.Mymodelivraisonid);
                Entity.modelivraisonid = Mymodelivraisonid;

            }
        }
        /// <summary>
        /// Starts at 0 for the same reason as myprospectid; SaveCore filters on this value for the
        /// client branch.
        /// </summary>
        long? myclientid = 0;
        public long? Myclientid
        {
            get { return myclientid; }
            set
            {
                if (myclientid == value)
                    return;
                myclientid = value;
                this.RaisePropertyChanged(x => x.Myclientid);
                Entity.clientid = Myclientid;

            }
        }
        /// <summary>
        /// Reports the entity as saved (not new) under its current key, then reloads it from the
        /// repository, which runs OnEntityChanged again and refreshes the wrappers. Any exception
        /// is swallowed, leaving the view as it was.
        /// </summary>
        public void myrefresh()
        {
            try
            {
                OnEntitySaved(Entity.projetdevid, Entity, false);
                LoadEntityByKey(Entity.projetdevid);
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Saves and, only when SaveCore returns true, opens a blank project tab; this tab stays
        /// open.
        /// </summary>
        [Command]
        public void SaveNew()
        {
            try
            {
                if (SaveCore())
                {
                    CreateDocument("projetdev");
                }
            }
            catch (Exception e)
            {
                DXMessageBox.Show(e.Message);
            }
        }
        /// <summary>
        /// Saves and closes this document only when SaveCore returns true, so a failed validation
        /// keeps the form open with the user's edits.
        /// </summary>
        [Command]
        public void SaveClose()
        {
            try
            {
                if (SaveCore())
                {
                    MyClose();
                }
            }
            catch (Exception e)
            {
                DXMessageBox.Show(e.Message);
            }
        }
        /// <summary>
        /// True for a loaded record and false for a new one once OnEntityChanged has run; SaveCore
        /// runs its duplicate check for new records only while this is false.
        /// </summary>
        bool _Mystate = true;
        public bool Mystate
        {
            get
            {
                return _Mystate;
            }

            // No equality check, so every assignment raises PropertyChanged.
            set
            {
                _Mystate = value;
                this.RaisePropertyChanged(vm => vm.Mystate);
            }
        }
        /// <summary>
        /// Runs whenever the base swaps in a new Entity; copies its stored ids into the wrapper
        /// properties so bound controls show them.
        /// </summary>
        protected override void OnEntityChanged()
        {
            try
            {
                base.OnEntityChanged();
                Mystate = !IsNew();
                this.RaisePropertyChanged(vm => vm.Mystate);
                if (Entity != null)
                {
                    // Only a record that already has a key is copied in; a new entity keeps
                    // whatever the wrappers held before. Each wrapper setter also writes the same
                    // value back to Entity, which leaves it unchanged.
                    if (Repository.HasPrimaryKey(Entity))
                    {
                        Myclientid = Entity.clientid;
                        this.RaisePropertyChanged(vm => vm.Myclientid);
                        Myprospectid = Entity.prospectid;
                        this.RaisePropertyChanged(vm => vm.Myprospectid);
                        Mytypecltprospectid = Entity.typecltprospectid;
                        this.RaisePropertyChanged(vm => vm.Mytypecltprospectid);
                        Mytypeemballageid = Entity.typeemballageid;
                        this.RaisePropertyChanged(vm => vm.Mytypeemballageid);
                        Mymodelivraisonid = Entity.modelivraisonid;
                        this.RaisePropertyChanged(vm => vm.Mymodelivraisonid);
                    }
                }
            }
            catch (Exception e)
            {
                DXMessageBox.Show(e.Message);
            }

        }
        protected override void OnEntitySaved(long primaryKey, projetdev entity, bool isNewEntity)
        {
            base.OnEntitySaved(primaryKey, entity, isNewEntity);
        }
        /// <summary>
        /// Validates and completes the entity before the base save. Returns false without saving on
        /// an empty description, a duplicate description or any exception, each reported in a
        /// message box.
        /// </summary>
        protected override bool SaveCore()
        {
            try
            {
                if (string.IsNullOrEmpty(Entity.descriptionproduit))
                {
                    DXMessageBox.Show("Attention", "Désignation obligatoire");
                    return false;
                }
                // Numbering is assigned only on first save, so editing an existing project keeps
                // its code and sequence.
                if (IsNew())
                {
                    Entity.datecreation = DateTime.Now;
                    // The project number is derived from the year of projetdevdate, not from the
                    // creation time set just above.
                    Entity.projetdevnumero = projetdev.Getnumber(Entity.projetdevdate.Year);
                    int ls = 1;
                    string code = "";
                    if (Mytypecltprospectid == 0)
                    {
                        // Finds the highest sequence already used this year by the same client;
                        // with none found the sequence stays 1.
                        var lastseq = mycontext.projetdevs.AsNoTracking().Where(x => x.projetdevdate.Year == Entity.projetdevdate.Year && x.clientid == Myclientid).OrderByDescending(x => x.projetdevsequence).FirstOrDefault();
                        if (lastseq != null)
                        {
                            ls = lastseq.projetdevsequence + 1;
                        }
                        // Only clients whose bloque is false are in this lookup, so a client
                        // missing from it makes the next line throw, which the catch reports
                        // before returning false.
                        var cltcode = LookUpclients.Entities.FirstOrDefault(x => x.clientid == Myclientid);
                        // Example: projetdevdate in 2024, client code ABC, last sequence 3 gives
                        // ls = 4 and code "24-ABC-04"; a first project that year gives
                        // "24-ABC-01". ToString("00") pads to two digits, so a 100th project gives
                        // "24-ABC-100".
                        code = Entity.projetdevdate.Year.ToString().Substring(2, 2) + "-" + cltcode.clientcode + "-" + ls.ToString("00");
                    }
                    else
                    {
                        // Same numbering as the client branch, counted per prospect and year.
                        var lastseq = mycontext.projetdevs.AsNoTracking().Where(x => x.projetdevdate.Year == Entity.projetdevdate.Year && x.prospectid == Myprospectid).OrderByDescending(x => x.projetdevsequence).FirstOrDefault();
                        if (lastseq != null)
                        {
                            ls = lastseq.projetdevsequence + 1;
                        }
                        var cltcode = LookUpprospects.Entities.FirstOrDefault(x => x.prospectid == Myprospectid);
                        code = Entity.projetdevdate.Year.ToString().Substring(2, 2) + "-" + cltcode.prospectcode + "-" + ls.ToString("00");
                    }
                    // Set before base.SaveCore so the sequence and code are stored with the new
                    // record and found by the next lookup for this client or prospect.
                    Entity.projetdevsequence = ls;
                    Entity.projetdevcode = code;
                    if (!Mystate)
                    {
                        if (Mytypecltprospectid == 0)
                        {
                            // Lower-casing both sides makes the match case-insensitive: "Tube A"
                            // and "tube a" count as the same description for one client.
                            if (mydbinit.mycontext.projetdevs.AsNoTracking().Where(x => x.clientid == Myclientid && x.descriptionproduit.ToLower() == Entity.descriptionproduit.ToLower()).FirstOrDefault() != null)
                            {
                                DXMessageBox.Show("Attention", "Désignation existe déja");
                                return false;
                            }
                        }
                        else
                        {
                            if (mydbinit.mycontext.projetdevs.AsNoTracking().Where(x => x.prospectid == Myprospectid && x.descriptionproduit.ToLower() == Entity.descriptionproduit.ToLower()).FirstOrDefault() != null)
                            {
                                DXMessageBox.Show("Attention", "Désignation existe déja");
                                return false;
                            }
                        }

                    }

                }
                else
                {
                    // For an existing record the duplicate check skips the record itself by
                    // projetdevid, so saving unchanged text succeeds.
                    if (Mytypecltprospectid == 0)
                    {
                        if (mydbinit.mycontext.projetdevs.AsNoTracking().Where(x => x.projetdevid != Entity.projetdevid && x.clientid == Myclientid && x.descriptionproduit.ToLower() == Entity.descriptionproduit.ToLower()).FirstOrDefault() != null)
                        {
                            DXMessageBox.Show("Attention", "Désignation existe déja");
                            return false;
                        }
                    }
                    else
                    {
                        if (mydbinit.mycontext.projetdevs.AsNoTracking().Where(x => x.projetdevid != Entity.projetdevid && x.prospectid == Myprospectid && x.descriptionproduit.ToLower() == Entity.descriptionproduit.ToLower()).FirstOrDefault() != null)
                        {
                            DXMessageBox.Show("Attention", "Désignation existe déja");
                            return false;
                        }
                    }
                }
                // The base save runs last, after every field above has been filled in, and its
                // failure is passed on as false.
                if (!base.SaveCore())
                    return false;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
                return false;

            }
            return true;

        }
        [Command]
        public void ViewLoaded(object obj)
        {
            Loaded = true;
        }
        public ICommand RemplirafixerCommand { get; private set; }
        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);

        }
        [Command]
        public void ViewClose(object obj)
        {
            OnDestroy();
            Close();
        }
        protected override void OnClosing(CloseAllMessage message)
        {
            base.OnClosing(message);
        }
        protected override void RefreshLookUpCollections(bool raisePropertyChanged)
        {
            base.RefreshLookUpCollections(raisePropertyChanged);
        }
        /// <summary>
        /// Loads the current project's nomenclatureessai rows, ordered by nomenclatureessaicode,
        /// into Listeessais; with no entity it sets an empty list. A failure is swallowed and the
        /// previous list stays in place.
        /// </summary>
        public void rempliressais()
        {
            try
            {
                if (Entity == null)
                {
                    Listeessais = new List<nomenclatureessai>();
                }
                else
                {
                    Listeessais = (nomenclatureessai.GetnomenclatureessaiInfo(mycontext.nomenclatureessais.AsNoTracking().Where(x => x.projetdevid == Entity.projetdevid))).OrderBy(x => x.nomenclatureessaicode).ToList();
                }

            }
            catch
            {

            }
        }
        nomenclatureessai _Mycurrentitem;
        public nomenclatureessai Mycurrentitem
        {
            get
            {
                return _Mycurrentitem;
            }
            set
            {
                // Reference comparison: selecting the same object again raises nothing.
                if (_Mycurrentitem == value)
                    return;
                _Mycurrentitem = value;
                this.RaisePropertyChanged(x => x.Mycurrentitem);
            }
        }
        List<nomenclatureessai> _Listeessais;

        public List<nomenclatureessai> Listeessais
        {
            get
            {
                return _Listeessais;
            }
            set
            {
                // Reference comparison, so every reload by rempliressais hands the view a new list
                // and raises PropertyChanged.
                if (_Listeessais == value)
                    return;
                _Listeessais = value;
                this.RaisePropertyChanged(x => x.Listeessais);
            }
        }
        List<typeemballage> _LookUptypeemballages;
        /// <summary>
        /// Loaded from the database on first read and cached afterwards; setting it to null makes
        /// the next read query again.
        /// </summary>
        public List<typeemballage> LookUptypeemballages
        {
            get
            {
                try
                {
                    if (_LookUptypeemballages == null)
                    {
                        _LookUptypeemballages = mycontext.typeemballages.AsNoTracking().ToList();
                    }
                }
                catch (Exception)
                {

                    // On a failed query the cached value, null on a first load, is returned
                    // instead of throwing into the binding.
                    return _LookUptypeemballages;
                }
                return _LookUptypeemballages;
            }
            set
            {
                if (_LookUptypeemballages == value)
                    return;
                _LookUptypeemballages = value;
                this.RaisePropertyChanged(x => x.LookUptypeemballages);
            }
        }
        List<modelivraison> _LookUpmodelivraisons;
        /// <summary>
        /// Same lazy, cached loading as LookUptypeemballages, applied to delivery modes.
        /// </summary>
        public List<modelivraison> LookUpmodelivraisons
        {
            get
            {
                try
                {
                    if (_LookUpmodelivraisons == null)
                    {
                        _LookUpmodelivraisons = mycontext.modelivraisons.AsNoTracking().ToList();
                    }
                }
                catch (Exception)
                {

                    return _LookUpmodelivraisons;
                }
                return _LookUpmodelivraisons;
            }
            set
            {
                if (_LookUpmodelivraisons == value)
                    return;
                _LookUpmodelivraisons = value;
                this.RaisePropertyChanged(x => x.LookUpmodelivraisons);
            }
        }
        /// <summary>
        /// Client choices exclude blocked clients; SaveCore reads its Entities to resolve the
        /// client code. If building it throws, the getter returns null.
        /// </summary>
        public IEntitiesViewModel<client> LookUpclients
        {

            get
            {
                IEntitiesViewModel<client> entitiesviewmodel = null;
                try
                {

                    entitiesviewmodel = this.GetLookUpEntitiesViewModel(x => x.LookUpclients, x => x.clients, query => client.GetclientInfo(query.Where(x => x.bloque.Equals(false)), false));

                }
                catch (Exception)
                {

                }
                return entitiesviewmodel;
            }
        }
        /// <summary>
        /// Prospect choices exclude blocked prospects, mirroring LookUpclients; SaveCore uses it to
        /// resolve prospectcode. It also returns null if building it throws.
        /// </summary>
        public IEntitiesViewModel<prospect> LookUpprospects
        {

            get
            {
                IEntitiesViewModel<prospect> entitiesviewmodel = null;
                try
                {

                    entitiesviewmodel = this.GetLookUpEntitiesViewModel(x => x.LookUpprospects, x => x.prospects, query => prospect.GetprospectInfo(query.Where(x => x.bloque.Equals(false))));

                }
                catch (Exception)
                {

                }
                return entitiesviewmodel;
            }
        }
    }
}
