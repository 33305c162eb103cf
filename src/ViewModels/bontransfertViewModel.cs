/*
 * Drives the edit screen for one transfer document (bontransfert), which moves product lines from
 * a sending site to a receiving site. It is built on DevExpress's SingleObjectViewModel, with
 * bontransfertnumero as the display name. OnEntityChanged copies the loaded header into bindable
 * site, driver and vehicle properties, whose setters write back into Entity. It also opens the
 * detail, note and attachment frames on demand through EditOrder. Detail lines are read from
 * detbontransfertsviews into Listedets and written with raw SQL on separate departmentContext
 * instances, and each write is followed by myrefresh to reload the header. Envoyer, Confirmer,
 * pointerall and the two cancel methods move etatbontransfertid among 1, 2 and 3 on the header and
 * on all of its lines in one transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DevExpress.Mvvm;
using DevExpress.Mvvm.UI;
using System.Data;
using System.IO;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.ViewModel;
using System.ComponentModel;
using DevExpress.Mvvm.POCO;
using System.Collections.ObjectModel;
using Galvalia.Model;
using Microsoft.Win32;
using Galvalia.Common;
using DevExpress.Utils;
using System.Dynamic;
using System.Windows.Documents;
using System.Text.Json;
using System.Drawing.Printing;
using Galvalia.departmentContextDataModel;
using System.Windows.Controls;
using System.Security.Cryptography;
using Galvalia.Views;
using System.Management;
using System.Net.Http.Headers;
using System.Net.Mime;
using static Galvalia.FindCommandParametersConverter;
using System.Net.Http;
using System.IO.Ports;
using System.ServiceProcess;
using System.Net.Mail;
using MahApps.Metro.Controls;
using System.ComponentModel.DataAnnotations;
using System.Net.Http.Json;
using Microsoft.EntityFrameworkCore;



namespace Galvalia.ViewModels
{
    /// <summary>
    /// The generic arguments fix the entity type, a long key and the unit of work; the repository
    /// selector and the display-name selector are supplied by the constructor.
    /// </summary>
    public class bontransfertViewModel : SingleObjectViewModel<Galvalia.Model.bontransfert, long, IdepartmentContextUnitOfWork>
    {
        public WindowState WindowState { get; set; }

        [Command]
        public void Print()
        {

        }

        /// <summary>
        /// Callers use this factory instead of the protected constructor, because ViewModelSource
        /// builds a runtime subclass in which virtual properties such as TileEdit and Trajet raise
        /// change notifications without extra code.
        /// </summary>
        public static bontransfertViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null, string docid = null, long ccid = 0, long cltid = 0)
        {
            return ViewModelSource.Create(() => new bontransfertViewModel(unitOfWorkFactory, parametre, docid, ccid, cltid));
        }
        /// <summary>
        /// Mirrors IsNew(); it starts true and is overwritten in OnEntityChanged once an entity is
        /// loaded.
        /// </summary>
        bool _Mystate = true;
        /// <summary>
        /// Field initializers run before the constructor body, so the sending site defaults to
        /// mydbinit's current site before any entity is loaded.
        /// </summary>
        int _Mysiteid  = mydbinit.mysite.siteid;
        bool IsAdmin { get; set; } = (mydbinit.CurrentUser.userdroitid == 1);
        /// <summary>
        /// Sites recorded on the previous OnEntityChanged or myrefresh pass. The value 0 means
        /// nothing has been recorded yet, which keeps the first load from rewriting the lines.
        /// </summary>
        int anciensiteid;
        int anciensite2id;

        /// <summary>
        /// A null factory falls back to UnitOfWorkSource's default. The init parameter is applied
        /// before Docid is stored.
        /// </summary>
        protected bontransfertViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null, string docid = null, long ccid = 0, long cltid = 0) :
            base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.bontransferts, x => x.bontransfertnumero)
        {
            this.OnParameterChanged(parametre);
            this.Docid = docid;
        }

        [Command]
        public void Getgridtotal(object obj)
        {
        }

        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);
        }
        public virtual string TileEdit { get; set; }
        public virtual string Trajet { get; set; }

        /// <summary>
        /// Runs whenever the base assigns Entity, including after myrefresh calls LoadEntityByKey.
        /// It sets the caption and the state label, pushes the header's sites, driver and vehicle
        /// into the bound properties, and rewrites every detail line when either site differs from
        /// the value recorded on the previous pass. Any exception is shown in a message box and the
        /// rest of the pass is skipped.
        /// </summary>
        protected override void OnEntityChanged()
        {
            try
            {
     
                base.OnEntityChanged();
              
                // Isedit is raised explicitly because its getter recomputes from IsNew() and the
                // setter only raises on a change.
                Mystate = this.IsNew();
                Isedit = (this.IsNew() == false);
                this.RaisePropertyChanged(vm => vm.Isedit);
                // HasPrimaryKey also rules out a null Entity, so everything below can read Entity
                // freely.
                if (Entity != null && Repository.HasPrimaryKey(Entity))
                {
                    if (this.IsNew())
                    {

                        // A new document starts at the current site with state 1. Its label is
                        // taken from the etatbontranferts row with id 1, and
                        // FirstOrDefault().libelle throws if that row is missing, which the outer
                        // catch reports.
                        TileEdit = "Nouveau Bon Transfert" ;
                        Entity.siteid = mydbinit.mysite.siteid;                       
                        Entity.etatbontransfertid = 1;
                        Entity.etatbontransfertlibelle = mycontext.etatbontranferts.Where(x => x.etatbontransfertid == 1).FirstOrDefault().libelle;
                        this.RaisePropertyChanged(x => x.Entity);

                    }
                    else
                    {
                        // For a saved document the caption carries the number; for example, number
                        // 57 gives "Bon Transfert N° 57". The label follows the stored state id.
                        TileEdit = "Bon Transfert N° " + Entity.bontransfertnumero.ToString();
                        Entity.etatbontransfertlibelle = mycontext.etatbontranferts.Where(x => x.etatbontransfertid == Entity.etatbontransfertid).FirstOrDefault().libelle;
                        this.RaisePropertyChanged(x => x.Entity);

                    }
                    Mystate = this.IsNew();
                    this.RaisePropertyChanged(vm => vm.Mystate);
                    // These setters also write back into Entity, but each value equals the field
                    // it came from, so the write-back changes nothing. The setters' change checks
                    // keep repeated passes from raising again.
                    Mysiteid = Entity.siteid;
                    this.RaisePropertyChanged(vm => vm.Mysiteid);
                    Mysite2id = Entity.siterecepteurid;
                    this.RaisePropertyChanged(vm => vm.Mysite2id);
                    Mychauffeurid = Entity.chauffeurid;
                    this.RaisePropertyChanged(vm => vm.Mychauffeurid);
                    Myvehiculeid = Entity.vehiculeid;
                    this.RaisePropertyChanged(vm => vm.Myvehiculeid);
                    // Example: the previous pass recorded site 2 and receiving site 5, and the
                    // receiving site is now 7. Because 5 differs from 7, recalculdet rewrites
                    // every line with sites 2 and 7. On first load both recorded values are 0, so
                    // this is skipped.
                    if (( anciensiteid > 0 && anciensiteid != Mysiteid) || (anciensite2id > 0 && anciensite2id != Mysite2id)            )
                    {
                        recalculdet();
                        // Clearing the flag makes the EditOrder(0) call below refill the grid with
                        // the rewritten lines.
                        Loadeddetail = false;
                    }
                    this.RaisePropertyChanged(x => x.Entity);
                    // With Loadeddetail false, EditOrder(0) only refills Listedets. The current
                    // sites are then recorded as the baseline for the next comparison.
                    this.EditOrder(0);
                    anciensiteid = Mysiteid;
                    anciensite2id = Mysite2id;
                }
            }
            catch (Exception w)
            {
                MessageBox.Show(w.Message);
            }
        }

        /// <summary>
        /// Product currently chosen for entry. getproduitbyid and setproduitbycode set it, and it
        /// is null after an empty code or an unknown id.
        /// </summary>
        private long? _Myproduitid;
        public long? Myproduitid
        {
            get
            {
                return _Myproduitid;
            }
            set
            {
                if (_Myproduitid != value)
                {
                    _Myproduitid = value;
                    this.RaisePropertyChanged(x => x.Myproduitid);
                }

            }
        }
        bool _Isedit;
        /// <summary>
        /// The getter recomputes from IsNew() on every read, so a value written through the setter
        /// lasts only until the next read. It is true for any saved document.
        /// </summary>
        public bool Isedit
        {
            get
            {
                _Isedit = (this.IsNew() == false);
                return _Isedit;
            }
            set
            {
                if (_Isedit != value)
                {
                    _Isedit = value;
                    this.RaisePropertyChanged(x => x.Isedit);
                }

            }

        }
        /// <summary>
        /// On a change, the vehicle id is written straight into Entity.vehiculeid, so Entity must
        /// already be loaded when this is set.
        /// </summary>
        int? myvehiculeid;
        public int? Myvehiculeid
        {
            get
            {
                return myvehiculeid;
            }
            set
            {
                if (myvehiculeid != value)
                {
                    myvehiculeid = value;
                    this.RaisePropertyChanged(x => x.Myvehiculeid);
                    this.Entity.vehiculeid = Myvehiculeid;
                }

            }
        }
        /// <summary>
        /// Same write-through pattern as the vehicle, into Entity.chauffeurid.
        /// </summary>
        int? mychauffeurid;
        public int? Mychauffeurid
        {
            get
            {
                return mychauffeurid;
            }
            set
            {
                if (mychauffeurid != value)
                {
                    mychauffeurid = value;
                    this.RaisePropertyChanged(x => x.Mychauffeurid);
                    this.Entity.chauffeurid = Mychauffeurid;
                }

            }
        }

        /// <summary>
        /// Loaded once, untracked, on first read; later reads reuse the cached list until a
        /// different list is assigned.
        /// </summary>
        List<vehicule> _Lookupvehicules;
        public List<vehicule> Lookupvehicules
        {
            get
            {
                if (_Lookupvehicules == null)
                {
                    _Lookupvehicules = mycontext.vehicules.AsNoTracking().ToList();
                }
                return _Lookupvehicules;
            }
            set
            {
                if (_Lookupvehicules != value)
                {
                    _Lookupvehicules = value;
                    this.RaisePropertyChanged(x => x.Lookupvehicules);
                }
            }
        }
        vehicule selectedvehicule;
        public vehicule Selectedvehicule
        {
            get
            {
                return selectedvehicule;
            }
            set
            {
                if (selectedvehicule != value)
                {
                    selectedvehicule = value;
                    this.RaisePropertyChanged(x => x.Selectedvehicule);
                }

            }
        }

        /// <summary>
        /// Loaded once on first read and cached. Unlike vehicles, the query is tracked by
        /// mycontext.
        /// </summary>
        List<employee> _Lookupemployee;
        public List<employee> Lookupemployees
        {
            get
            {
                if (_Lookupemployee == null)
                {
                    _Lookupemployee = mycontext.employees.ToList();
                }
                return _Lookupemployee;
            }
            set
            {
                if (_Lookupemployee != value)
                {
                    _Lookupemployee = value;
                    this.RaisePropertyChanged(x => x.Lookupemployees);
                }
            }
        }
        employee selectedemployee;
        public employee Selectedemployee
        {
            get
            {
                return selectedemployee;
            }
            set
            {
                if (selectedemployee != value)
                {
                    selectedemployee = value;
                    this.RaisePropertyChanged(x => x.Selectedemployee);
                }

            }
        }
        /// <summary>
        /// Opens clonageView modally with the document id and both sites. When that window closes,
        /// myrefreshTab reloads the header and the detail grid, and any exception is reported in a
        /// DXMessageBox.
        /// </summary>
        [Command]
        public void Cloner(object obj)
        {
            try
            {
                Views.clonageView ndview = new Views.clonageView(new Dictionary<string, object>
                {
                    { "bontransfert", this.Entity.bontransfertid },
                    { "siteid", this.Entity.siteid }, { "site2id", this.Entity.siterecepteurid }
                });
                ndview.WindowState = WindowState.Maximized;
                // The handler must be attached before ShowDialog, which blocks until the window
                // closes, so the refresh runs before ShowDialog returns.
                ndview.Closed += delegate (object sender, EventArgs e)
                {
                    myrefreshTab();
                };
                ndview.ShowDialog();
            }
            catch(Exception e)
            {
                DXMessageBox.Show("Erreur", e.Message);
            }
        }

        public int SelectedIndex { get; set; }
        /// <summary>
        /// Sets SelectedIndex to 0 and raises it, reloads the header, then refills the lines. Any
        /// exception is discarded.
        /// </summary>
        public void myrefreshTab()
        {
            try
            {
                SelectedIndex = 0;
                this.RaisePropertyChanged(x => x.SelectedIndex);
                myrefresh();
                remplirgriddet();
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Sets siteid and siterecepteurid on every line of this document to the current Mysiteid
        /// and Mysite2id. The update runs in a transaction on a fresh context and rolls back on
        /// error, then the header is reloaded. OnEntityChanged calls this when either site has
        /// changed since the last pass.
        /// </summary>
        public void recalculdet()
        {
            try
            {
                using (var context = new Model.departmentContext())
                {
                    try
                    {
                        context.Database.BeginTransaction();
                        // ExecuteSqlRaw turns {0}, {1} and {2} into database parameters filled, in
                        // order, from the arguments that follow.
                        string detQry = "update detbontransferts set siteid={0},siterecepteurid={1} where bontransfertid={2}";
                        context.Database.ExecuteSqlRaw(detQry, Mysiteid, Mysite2id, Entity.bontransfertid);

                        context.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        context.Database.RollbackTransaction();
                    }
                }
                myrefresh();

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Unlike the other properties, this setter raises on every assignment, even when the value
        /// is unchanged.
        /// </summary>
        public bool Mystate
        {
            get
            {
                return _Mystate;
            }
            set
            {
                _Mystate = value;
                this.RaisePropertyChanged(vm => vm.Mystate);
            }
        }

        /// <summary>
        /// Forces bindings to re-read Entity by passing it through null and back, then raises
        /// change for every property.
        /// </summary>
        private void ChildViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var temp = this.Entity;
            this.Entity = null;
            this.Entity = temp;
            this.RaisePropertiesChanged();
        }
        
        /// <summary>
        /// Refuses to save when sending and receiving sites are equal, returning false so the base
        /// save never runs. For a new document, the number comes from bontransfert.Getnumber, using
        /// untracked bontransferts, the year of bontransfertdate and the sending site. An exception
        /// while numbering is ignored, and the base save still runs.
        /// </summary>
        protected override bool SaveCore()
        {
            try
            {
                if (Mysiteid == Mysite2id)
                {
                    DXMessageBox.Show("Expediteur et benéficiaire sont identiques !!");
                    return false;
                }

                if (IsNew())
                {
                    Entity.bontransfertnumero = Model.bontransfert.Getnumber(mycontext.bontransferts.AsNoTracking(), Entity.bontransfertdate.Year, Mysiteid);
                }

            }
            catch (Exception e) { }

            return base.SaveCore();
        }

        /// <summary>
        /// For a saved document, this sets Loadedcommande and calls EditOrder(0) so the lines load.
        /// Loadedcommande is then set true in every case, so later tab changes in EditOrder are no
        /// longer stopped by that check.
        /// </summary>
        [Command]
        public void ViewLoaded()
        {
            try
            {
                if (!base.IsNew())
                {
                    Loadedcommande = true;
                    EditOrder(0);
                }
            }
            catch (Exception)
            {

            }
            Loadedcommande = true;

        }
        /// <summary>
        /// Each flag records that its grid or frame has been loaded, so EditOrder does the work
        /// once. OnEntityChanged clears Loadeddetail when the sites change.
        /// </summary>
        public bool Loadeddetail { get; set; } = false;
        public bool Loadedcommande { get; set; } = false;
        bool Loadednote { get; set; } = false;
        public bool Loadedpiece { get; set; } = false;
        /// <summary>
        /// Row selected in the detail grid. EditRow reads it, and a null row makes EditRow throw
        /// into its catch.
        /// </summary>
        public virtual Detailvente SelectedEntity { get; set; }
        /// <summary>
        /// Grid rows sorted ascending by ordre, replaced as a whole by remplirgriddet. addrowdet,
        /// Rorder, Envoyer and Confirmer decide their SQL from its contents, so it must reflect the
        /// database before those run.
        /// </summary>
        List<Detailvente> _Listedets;
        public List<Detailvente> Listedets
        {
            get { return _Listedets; }
            set
            {
                if (_Listedets == value)
                    return;
                _Listedets = value;
                this.RaisePropertyChanged(x => x.Listedets);
            }
        }
     
        /// <summary>
        /// Replaces the product lookup with products flagged isachat, sorted by code, whereas the
        /// getter's default load uses isvente. Every search in getproduitbyid, setproduitbycode and
        /// addrowdet then runs against this new list.
        /// </summary>
        public void remplirproduit()
        {
            try
            {
                LookUpproduits = new ObservableCollection<produitsview>(mycontext.produitsviews.AsNoTracking().Where(x => x.isachat).OrderBy(v => v.produitcode).ToList());
                this.RaisePropertyChanged(x => x.LookUpproduits);
            }
            catch (Exception) { }
        }
        /// <summary>
        /// A new document gets an empty list. Otherwise the untracked view rows for this document
        /// are converted by Detailvente.GetInfocbontransfert using mydbinit.modeaffichedetdocument,
        /// then sorted ascending by ordre.
        /// </summary>
        public void remplirgriddet()
        {
            try
            {
                if (base.IsNew())
                {
                    Listedets = new List<Detailvente>();
                    return;
                }
                Listedets = Detailvente.GetInfocbontransfert(mycontext.detbontransfertsviews.AsNoTracking().Where(x => x.bontransfertid == Entity.bontransfertid),mydbinit.modeaffichedetdocument).OrderBy(x => x.ordre).ToList();
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Tab handler keyed by an integer parameter. A non-null parameter while Loadeddetail is
        /// false only refills the grid and marks it loaded. Otherwise nothing happens until
        /// Loadedcommande is true; after that, 0, 3 and 2 each navigate one named frame service at
        /// most once, guarded by their own flags, and only for a saved Entity. A non-int parameter
        /// makes the cast throw, and the exception is dropped.
        /// </summary>
        [Command]
        public virtual void EditOrder(object parameter)
        {
            try
            {
                if (parameter != null && !Loadeddetail)
                {
                    remplirgriddet();
                    Loadeddetail = true;
                    return;
                }
                if (!Loadedcommande)
                {
                    return;
                }
                if (parameter != null)
                {
                    int arg = (int)parameter;
                    if (arg == 0)
                    {
                        if (!Loadeddetail)
                        {
                            if (this != null && Entity != null && !base.IsNew())
                            {
                                // The detail frame receives typeid 9, the document id and date,
                                // and both sites, with this view model as parent so the child can
                                // reach it.
                                INavigationService nav = this.GetService<INavigationService>("dxFrameNavigationServicedetail");
                                Dictionary<string, object> parametre = new Dictionary<string, object>();
                                parametre.Add("typeid", 9);
                                parametre.Add("documentid", Entity.bontransfertid);
                                parametre.Add("date", Entity.bontransfertdate);
                                parametre.Add("siteid",Entity.siteid);
                                parametre.Add("site2id", Entity.siterecepteurid);
                                nav.Navigate(nameof(detailffactureView), parametre, this);
                                Loadeddetail = true;
                            }
                        }
                    }
                    else
                    if (arg == 3)
                    {
                        if (!Loadednote)
                        {
                            if (this != null && Entity != null && !base.IsNew())
                            {
                                // Note frame: same pattern with only typeid and document id,
                                // guarded by Loadednote.
                                INavigationService nav = this.GetService<INavigationService>("dxFrameNavigationnote");
                                Dictionary<string, object> parametre = new Dictionary<string, object>();
                                parametre.Add("typeid", 9);
                                parametre.Add("documentid", Entity.bontransfertid);
                                nav.Navigate(nameof(noteView), parametre, this);
                                Loadednote = true;
                            }
                        }

                    }
                    else
                    if (arg == 2)
                    {
                        if (!Loadedpiece)
                        {
                            if (this != null && Entity != null && !base.IsNew())
                            {
                                // piecejointeView frame: same pattern, guarded by Loadedpiece.
                                INavigationService nav = this.GetService<INavigationService>("dxFrameNavigationpiece");
                                Dictionary<string, object> parametre = new Dictionary<string, object>();
                                parametre.Add("typeid", 9);
                                parametre.Add("documentid", Entity.bontransfertid);
                                nav.Navigate(nameof(piecejointeView), parametre, this);
                                Loadedpiece = true;
                            }
                        }
                    }
                }
            }
            catch (Exception r)
            {
            }
        }
        /// <summary>
        /// True once the state id is above 1. A null state id makes the lifted comparison false.
        /// </summary>
        public bool IsEnvoyee { get { return Entity.etatbontransfertid > 1; } }
        ObservableCollection<produitsview> _LookUpproduits;
        /// <summary>
        /// Lazily loads isvente products sorted by code. Lookups by id, code and merge in this
        /// class all search this list, so a product missing from it is treated as unknown.
        /// </summary>
        public ObservableCollection<produitsview> LookUpproduits
        {
            get
            {
                if (_LookUpproduits == null)
                {
                    _LookUpproduits = new ObservableCollection<produitsview>(mycontext.produitsviews.AsNoTracking().Where(x=>x.isvente).OrderBy(v => v.produitcode).ToList());
                }
                return _LookUpproduits;
            }
            set
            {
                if (_LookUpproduits != value)
                {
                    _LookUpproduits = value;
                    this.RaisePropertyChanged(x => x.LookUpproduits);
                }
            }
        }

        /// <summary>
        /// On a change it raises, and a positive value is copied into Entity.siteid. Zero or
        /// negative values are kept here but never written to Entity.
        /// </summary>
        public int Mysiteid
        {
            get
            {
                return _Mysiteid;
            }
            set
            {
                if (_Mysiteid != value)
                {
                    _Mysiteid = value;
                    this.RaisePropertyChanged(x => x.Mysiteid);
                    if (_Mysiteid > 0)
                    {
                        Entity.siteid = Mysiteid;
                    }
                }

            }
        }
        private site selectedsite;
        public site Selectedsite
        {
            get { return selectedsite; }
            set
            {
                if (selectedsite != value)
                {
                    selectedsite = value;
                    this.RaisePropertyChanged(x => x.Selectedsite);
                }

            }
        }
        /// <summary>
        /// Returns null until Entity exists, then loads all sites once through a tracked query and
        /// caches them.
        /// </summary>
        List<site> _Lookupsite;
        public List<site> Lookupsite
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
                if (_Lookupsite != value)
                {
                    _Lookupsite = value;
                    this.RaisePropertyChanged(x => x.Lookupsite);
                }
            }
        }

        
        /// <summary>
        /// Acts only on rows with produit2id set. It opens editmultiple when
        /// mydbinit.modesaisiedeclinaison is 0, otherwise editmultiple2, passing the date, 9, the
        /// row's product, the document id and both sites. Closing the window refills the grid and
        /// reloads the header through ndview_Closed.
        /// </summary>
        public void EditRow()
        {
            try
            {
                if (SelectedEntity.produit2id != null)
                {
                    if (mydbinit.modesaisiedeclinaison == 0)
                    {
                        var ndview = new Views.editmultiple(this.Entity.bontransfertdate, 9, (long)SelectedEntity.produitid, this.Entity.bontransfertid, true, false, Mysiteid,null, Mysite2id);
                        ndview.Closed += ndview_Closed;
                        mydbinit.Showwindow(ndview);
                    }
                    else
                    {
                        var ndview = new Views.editmultiple2(this.Entity.bontransfertdate, 9, (long)SelectedEntity.produitid, this.Entity.bontransfertid, true, false, Mysiteid, null, Mysite2id);
                        ndview.Closed += ndview_Closed;
                        mydbinit.Showwindow(ndview);
                    }
                }
            }
            catch (Exception ex) { }
        }


        /// <summary>
        /// Returns qtestock plus qtestock2 from the first stock row for the product at a site. A
        /// siteid of 0 means Mysiteid, and a null id2 matches any produit2id. Example: a row with
        /// 10 and 2.5 gives 12.5. No row, or any error, gives 0.
        /// </summary>
        decimal getstockbyid(long id, long? id2 = null, int siteid = 0)
        {
            try
            {
                int mysiteid = Mysiteid;
                if (siteid > 0)
                {
                    mysiteid = siteid;
                }

                // The id2 test is evaluated inside the query, so with id2 null the condition
                // reduces to true and only product and site filter.
                Model.stock p = mycontext.stocks.AsNoTracking().Where(x => x.produitid == id && x.siteid == mysiteid&& ( id2 != null? x.produit2id == id2:true )).FirstOrDefault();
                if (p != null)
                {
                    return p.qtestock + p.qtestock2;
                }

            }
            catch (Exception) { }
            return 0;
        }
        public produitsview SelectedProduct { get; set; }
        /// <summary>
        /// Fills grid row vv from the product with this id in LookUpproduits. vv is passed with in,
        /// which fixes the reference but still allows its properties to be set. Nothing changes
        /// once the document is past state 1 while mydbinit.modebontransfert is positive. A product
        /// with declinaison opens a multi-entry window instead of filling vv; other products fill
        /// code, prices and totals for quantity 1 and stock at both sites. An unknown id resets the
        /// row.
        /// </summary>
        public void getproduitbyid(long? id, in Detailvente vv)
        {

            try
            {
                if (vv == null) { return; }
                produitsview p = LookUpproduits.Where(x => x.produitid == id).FirstOrDefault();
                if (p != null)
                {
                    if (mydbinit.modebontransfert > 0 && Entity.etatbontransfertid > 1)
                    {
                        return;
                    }

                    // For these products the window writes its own lines, and ndview_Closed then
                    // refills the grid and replaces this row.
                    if (p.declinaison)
                    {
                        if (mydbinit.modesaisiedeclinaison == 0)
                        {
                            var ndview = new Views.editmultiple(Entity.bontransfertdate, 9, p.produitid, Entity.bontransfertid, true, true, Mysiteid,null, Mysite2id, p);
                            ndview.Closed += ndview_Closed;
                            mydbinit.Showwindow(ndview);
                        }
                        else
                        {
                            var ndview = new Views.editmultiple2(this.Entity.bontransfertdate, 9, p.produitid, Entity.bontransfertid, true, true, Mysiteid, null, Mysite2id, p);
                            ndview.Closed += ndview_Closed;
                            mydbinit.Showwindow(ndview);
                        }
                    }
                    else
                    {
                        Myproduitid = p.produitid;
                        vv.produitid = p.produitid;
                        vv.code = p.produitcode;
                        vv.reference = p.reference;
                        vv.libelle = p.produitlibelle;
                        vv.prixttc = p.ttc_vente;
                        vv.prixht = p.ht_vente;
                        // With qte 1 each total equals its unit price; for example, ht_vente 12.5
                        // gives totalht and totalhtnet of 12.5.
                        vv.totalht = vv.prixht;
                        vv.totalhtnet = vv.totalht;
                        vv.totalttc = vv.prixttc;
                        vv.totalttcnet = vv.totalttc;
                        vv.qte = 1;
                        vv.qteecart = 0;
                        // A new row starts with nothing sent or received, so Envoyer and Confirmer
                        // treat it as unsent when choosing their queries.
                        vv.qteenvoi = 0;
                        vv.qterecu = 0;
                        vv.etatbontransfertid = Entity.etatbontransfertid.Value;
                        // qtestock is read at the sending site (siteid 0 falls back to Mysiteid),
                        // and qtestock2 at the receiving site.
                        vv.qtestock = getstockbyid(p.produitid,null,0);
                        vv.qtestock2 = getstockbyid(p.produitid, null, Mysite2id);
                    }
                }
                else
                {
                    // The unknown-product path clears quantities, totals and stock but keeps the
                    // row's code and labels.
                    Myproduitid = null;
                    vv.produitid = 0;
                    vv.prixttc = 0;
                    vv.qte = 0;
                    vv.qteecart = 0;
                    vv.qteenvoi = 0;
                    vv.qterecu = 0;
                    vv.totalht = 0;
                    vv.totalhtnet = 0;
                    vv.totalttc = 0;
                    vv.totalttcnet = 0;
                    vv.qtestock = 0;
                    vv.qtestock2 = 0;
                }
            }
            catch (Exception r)
            {

            }

        }

        /// <summary>
        /// Shared close handler for the editmultiple windows: refills the lines first, then reloads
        /// the header.
        /// </summary>
        private void ndview_Closed(object sender, EventArgs e)
        {
            try
            {
                remplirgriddet();
                myrefresh();
            }
            catch (Exception w)
            {

            }
        }

        /// <summary>
        /// Also writes a positive value into Entity.siteid, the same field Mysiteid writes, without
        /// updating _Mysiteid.
        /// </summary>
        int _Mysite3id;
        public int Mysite3id
        {
            get
            {
                return _Mysite3id;
            }
            set
            {
                if (_Mysite3id != value)
                {
                    _Mysite3id = value;
                    this.RaisePropertyChanged(x => x.Mysite3id);
                    if (_Mysite3id > 0)
                    {
                        Entity.siteid = Mysite3id;
                    }
                }

            }
        }
        /// <summary>
        /// Matches the typed text against LookUpproduits case-insensitively by code, reference or
        /// barcode2, and also by product id when the text parses as a long; the first match in list
        /// order wins. Example: "00042" parses to 42, so a product with id 42 matches as well as
        /// one coded "00042". Null or empty text clears Myproduitid, and no match leaves it
        /// unchanged.
        /// </summary>
        public void setproduitbycode(string  code)
        {
            try
            {
                if (string.IsNullOrEmpty(code))
                {
                    Myproduitid = null;
                }
                else
                {
                    bool conversionResult = long.TryParse(code, out long result);

                    produitsview p = LookUpproduits.Where(x => (conversionResult && x.produitid == result) || x.produitcode.ToLower() == code.ToLower() || (x.reference != null && x.reference.ToLower() == code.ToLower())||(x.barcode2 != null && x.barcode2.ToLower() == code.ToLower())).FirstOrDefault();
                    if (p != null)
                    {
                        Myproduitid = p.produitid;
                    }

                }
            }
            catch (Exception r)
            {

            }
        }
        /// <summary>
        /// On a change, a positive value is copied into Entity.siterecepteurid; zero or negative
        /// values stay local.
        /// </summary>
        int _Mysite2id;
        public int Mysite2id
        {
            get
            {
                return _Mysite2id;
            }
            set
            {
                if (_Mysite2id != value)
                {
                    _Mysite2id = value;
                    this.RaisePropertyChanged(x => x.Mysite2id);
                    if (_Mysite2id > 0)
                    {
                        Entity.siterecepteurid = Mysite2id;
                    }
                }

            }
        }
        private site selectedsite2;
        public site Selectedsite2
        {
            get { return selectedsite2; }
            set
            {
                if (selectedsite2 != value)
                {
                    selectedsite2 = value;
                    this.RaisePropertyChanged(x => x.Selectedsite2);
                }

            }
        }
        /// <summary>
        /// Separate cached copy of all sites, loaded the same way as Lookupsite, so the two pickers
        /// do not share a list instance.
        /// </summary>
        List<site> _Lookupsite2;
        public List<site> Lookupsite2
        {
            get
            {
                if (Entity != null && _Lookupsite2 == null)
                {
                    _Lookupsite2 = mycontext.sites.ToList();
                }

                return _Lookupsite2;
            }
            set
            {
                if (_Lookupsite2 != value)
                {
                    _Lookupsite2 = value;
                    this.RaisePropertyChanged(x => x.Lookupsite2);
                }
            }
        }

        /// <summary>
        /// Deletes one line, matched on both document id and line id, so only a line of this
        /// document can be removed. It runs in a transaction on a fresh context, rolls back on
        /// error, then refills the grid and reloads the header.
        /// </summary>
        public void deleterowdet(long id)
        {
            try
            {
                using (var context = new Model.departmentContext())
                {
                    try
                    {
                        context.Database.BeginTransaction();
                        string detQry = "delete from detbontransferts where bontransfertid={0} and detbontransfertid={1}";
                        context.Database.ExecuteSqlRaw(detQry, Entity.bontransfertid, id);
                        context.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        context.Database.RollbackTransaction();
                    }
                }
                remplirgriddet();
                myrefresh();
            }
            catch (Exception)
            {

            }
        }


        /// <summary>
        /// Stores a new grid row. When mydbinit.isregroupeqte is on and moderegroupeqte is not 1, a
        /// saved line (id not null) for the same product is offered for merging. On Yes its
        /// quantity and totals grow and editrowdet saves it; on No the grid is reloaded and nothing
        /// is added. Otherwise a detbontransfert is inserted with computed tax amounts and an order
        /// number.
        /// </summary>
        public void addrowdet(Detailvente rr)
        {
            try
            {
                produitsview p = LookUpproduits.Where(x => x.produitid == rr.produitid).FirstOrDefault();

                if (mydbinit.isregroupeqte && mydbinit.moderegroupeqte != 1)
                {
                    Detailvente ligneexistante = _Listedets.Where(x => x.produitid == p.produitid && x.id != null).FirstOrDefault();
                    if (ligneexistante != null)
                    {
                        var rest = DXMessageBox.Show("Confirmation", "Article existe déja Voulez vous Continuer ?", MessageBoxButton.YesNo);
                        if (rest != MessageBoxResult.Yes)
                        {
                            remplirgriddet();
                            return;
                        }
                        // Example: existing qte 3 plus new 2 gives 5. With prixht 10, remise 10
                        // and the other discounts 0, totalht is 50 and totalhtnet is 50 × 0.9 =
                        // 45. The three discounts apply one after another.
                        ligneexistante.qte = ligneexistante.qte + rr.qte;
                        ligneexistante.totalht = ligneexistante.qte * ligneexistante.prixht;
                        ligneexistante.totalhtnet = ligneexistante.totalht * (1 - ligneexistante.remise / 100) * (1 - ligneexistante.remise2 / 100) * (1 - ligneexistante.remise3 / 100);
                        ligneexistante.totalttc = ligneexistante.prixttc * ligneexistante.qte;
                        ligneexistante.totalttcnet = ligneexistante.totalttc * (1 - ligneexistante.remise / 100) * (1 - ligneexistante.remise2 / 100) * (1 - ligneexistante.remise3 / 100);
                        ligneexistante.prixttcnet = ligneexistante.prixttc * (1 - ligneexistante.remise / 100) * (1 - ligneexistante.remise2 / 100) * (1 - ligneexistante.remise3 / 100);
                        // editrowdet writes only the quantity columns, so the recomputed totals
                        // live on the in-memory row until remplirgriddet replaces it.
                        editrowdet(ligneexistante);
                        remplirgriddet();
                        return;
                    }
                }

                using (var context = new Model.departmentContext())
                {
                    try
                    {                        
                        // The VAT base includes dc and fodec. Example: net 100, dc 1, fodec 1 and
                        // tva 19 give vtva = 100 × 1.02 × 0.19 = 19.38, with vtaxe1 and vtaxe2
                        // each 1.
                        decimal mytva = (rr.totalhtnet) * (1 + (rr.dc + rr.fodec) / 100) * (rr.tva / 100);
                        decimal mydc = (rr.totalhtnet) * (rr.dc / 100);
                        decimal myfodec = (rr.totalhtnet) * (rr.fodec / 100);
                        // Listedets is sorted ascending by ordre, so its first row holds the
                        // smallest ordre, and the new line takes that value plus 1. An empty list
                        // gives 1.
                        Detailvente odr = Listedets.FirstOrDefault();
                        int myordre = 1;
                        if (odr != null)
                        {
                            myordre = odr.ordre + 1;
                        }
                        // Sites and state come from the header, not from the row, and the line
                        // date is the current time.
                        context.detbontransferts.Add(new Model.detbontransfert { bontransfertid = Entity.bontransfertid, produitid=rr.produitid.Value,produit2id=rr.produit2id, date = DateTime.Now, qte = rr.qte, qteecart = rr.qteecart, qteenvoi = rr.qteenvoi, qterecu = rr.qterecu, siteid = Entity.siteid,siterecepteurid=Entity.siterecepteurid, etatbontransfertid = Entity.etatbontransfertid.Value, ordre = myordre, ht = rr.prixht, ttc = rr.prixttc, totalht = rr.totalht, totalhtnet = rr.totalhtnet, totalttc = rr.totalttc, totalttcnet = rr.totalttcnet, remise = rr.remise, remise2 = rr.remise2, tva = rr.tva, vtva = mytva, taxe1 = rr.dc, vtaxe1 = mydc, taxe2 = rr.fodec, vtaxe2 = myfodec,description=rr.description,prodid=rr.prodid });
                        context.SaveChanges();
                    }
                    catch (Exception ex)
                    {
                    }
                }
                remplirgriddet();
                myrefresh();
            }
            catch (Exception w)
            {
            }
        }
        
        /// <summary>
        /// Saves the four quantity columns of one line. Once past state 1, only users whose
        /// userdroitid is 1 may edit. From state 3 on, qteecart is recomputed as received minus
        /// sent; for example, 8 received of 10 sent gives -2. A null row only reloads the header.
        /// </summary>
        public void editrowdet(Detailvente rr)
        {
            try
            {
                if (Entity.etatbontransfertid > 1 && mydbinit.CurrentUserdroit.userdroitid != 1)
                {
                    return;
                }
                using (var context = new Model.departmentContext())
                {
                    try {

                        if (rr != null)
                        {
                            if (Entity.etatbontransfertid > 2)
                            {
                                rr.qteecart = rr.qterecu - rr.qteenvoi;
                            }
                            context.Database.BeginTransaction();
                            string idstr = "update detbontransferts set qte={0},qteecart={1},qteenvoi={2},qterecu={3} where detbontransfertid ={4}";
                            context.Database.ExecuteSqlRaw(idstr, rr.qte, rr.qteecart, rr.qteenvoi, rr.qterecu, rr.id);
                            context.Database.CommitTransaction();
                        }

                    }
                    catch (Exception ex) {
                    }
                }
                myrefresh();
            }
            catch (Exception w)
            {
                
            }
        }
        /// <summary>
        /// Copies quantities forward for the whole document: in state 1 qteenvoi takes qte, and in
        /// any other state qterecu takes qteenvoi. With isconfirmee, the header and lines also move
        /// to state 2 or 3 respectively, in the same transaction. Errors inside the transaction are
        /// dropped, while the outer catch rethrows.
        /// </summary>
        public void pointerall(bool isconfirmee)
        {
            try
            {
                string detQry = "";
                string detQry2 = "";
                string detQry3 = "";
                if (Entity.etatbontransfertid == 1)
                {
                    detQry = "update detbontransferts set qteenvoi=qte where bontransfertid ={0}";
                    detQry2 = "update bontransferts set etatbontransfertid=" + (2) + " where bontransfertid ={0}";
                    detQry3 = "update detbontransferts set etatbontransfertid=" + (2) + " where bontransfertid ={0}";
                }
                else
                {
                    detQry = "update detbontransferts set qterecu=qteenvoi where bontransfertid ={0}";
                    detQry2 = "update bontransferts set etatbontransfertid=" + (3)  + " where bontransfertid ={0}";
                    detQry3 = "update detbontransferts set etatbontransfertid=" + (3) + " where bontransfertid ={0}";
                }
                using (var context = new Model.departmentContext())
                {
                    try
                    {
                        context.Database.BeginTransaction();
                        context.Database.ExecuteSqlRaw(detQry, Entity.bontransfertid);
                        if (isconfirmee)
                        {
                            context.Database.ExecuteSqlRaw(detQry2, Entity.bontransfertid);
                            context.Database.ExecuteSqlRaw(detQry3, Entity.bontransfertid);
                        }                        
                        context.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                    }
                }
                remplirgriddet();
                myrefresh();
            }
            catch (Exception )
            {
                throw;
            }
        }
        /// <summary>
        /// After a Yes, moves the header and lines to state 2. If any grid line has qteenvoi 0,
        /// every line's qteenvoi becomes qte, including lines already holding another value. Only
        /// the header is reloaded afterwards.
        /// </summary>
        public void Envoyer()
        {
            try
            {
                var resultconf = DXMessageBox.Show("Confirmation", "Voulez vous Envoyer Bon Transfert N° " + Entity.bontransfertnumero, MessageBoxButton.YesNo);
                if (resultconf == MessageBoxResult.No) { return; }
                using (var context = new Model.departmentContext())
                {
                    try
                    {
                        context.Database.BeginTransaction();
                        string detQry2 = "update bontransferts set etatbontransfertid=" + (2) + " where bontransfertid ={0}";
                        string detQry3 = "update detbontransferts set etatbontransfertid=" + (2) + " where bontransfertid ={0}";
                        if (Listedets.Where(x=>x.qteenvoi==0).Any()) {
                            detQry2 = "update bontransferts set etatbontransfertid=" + (2) + " where bontransfertid ={0}";
                            detQry3 = "update detbontransferts set  qteenvoi=qte, etatbontransfertid=" + (2) + " where bontransfertid ={0}";
                        }
                        context.Database.ExecuteSqlRaw(detQry2, Entity.bontransfertid);
                        context.Database.ExecuteSqlRaw(detQry3, Entity.bontransfertid);
                        context.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                    }
                }
                myrefresh();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// After a Yes, returns the header and lines to state 1, leaving every quantity as it is.
        /// </summary>
        public void CancelEnvoie()
        {
            try
            {
                var resultconf = DXMessageBox.Show("Confirmation", "Voulez vous annuler l'envoi de  Bon Transfert N° " + Entity.bontransfertnumero, MessageBoxButton.YesNo);
                if (resultconf == MessageBoxResult.No) { return; }
                using (var context = new Model.departmentContext())
                {
                    try
                    {
                        context.Database.BeginTransaction();
                        string detQry2 = "update bontransferts set etatbontransfertid=" + (1) + " where bontransfertid ={0}";
                        context.Database.ExecuteSqlRaw(detQry2, Entity.bontransfertid);
                        string detQry3 = "update detbontransferts set etatbontransfertid=" + (1) + " where bontransfertid ={0}";
                        context.Database.ExecuteSqlRaw(detQry3, Entity.bontransfertid);
                        context.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                    }
                }
                myrefresh();
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Moves the header and lines to state 3 unless the header is already there. The line query
        /// depends on Listedets: if any line has qteenvoi 0, sent and received both take qte on
        /// every line; if any line was sent but not received, received takes sent instead. With
        /// neither case, quantities stay.
        /// </summary>
        public void Confirmer()
        {
            try
            {
                if (Entity.etatbontransfertid == 3) { return; }
                var resultconf = DXMessageBox.Show("Confirmation", "Voulez vous Confirmer Bon Transfert N° " + Entity.bontransfertnumero, MessageBoxButton.YesNo);
                if (resultconf == MessageBoxResult.No) { return; }
                using (var context = new Model.departmentContext())
                {
                    try
                    {
                        string detQry3 = "update detbontransferts set etatbontransfertid=" + (3) + " where bontransfertid ={0}";
                        if (Listedets.Where(x => x.qteenvoi == 0).Any())
                        {
                            detQry3 = "update detbontransferts set qteenvoi=qte,qterecu=qte,  etatbontransfertid=" + (3) + " where bontransfertid ={0}";
                        }
                        // This test runs after the first one, so when both kinds of lines exist
                        // this query replaces the previous one.
                        if (Listedets.Where(x => x.qteenvoi>0 && x.qterecu==0).Any())
                        {
                            detQry3 = "update detbontransferts set qterecu=qteenvoi , etatbontransfertid=" + (3) + " where bontransfertid ={0}";
                        }
                        // Both queries are chosen before the transaction begins, and both updates
                        // then commit together.
                        context.Database.BeginTransaction();
                        string detQry2 = "update bontransferts set  etatbontransfertid=" + (3) + " where bontransfertid ={0}";
                        context.Database.ExecuteSqlRaw(detQry2, Entity.bontransfertid);                        
                        context.Database.ExecuteSqlRaw(detQry3, Entity.bontransfertid);
                        context.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                    }
                }
                remplirgriddet();
                myrefresh();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// After a Yes, steps the header and lines back to state 2, leaving received quantities as
        /// they are.
        /// </summary>
        public void CancelConfirmation()
        {
            try
            {
                var resultconf = DXMessageBox.Show("Confirmation", "Voulez-vous annuler la validation de  Bon Transfert N° " + Entity.bontransfertnumero, MessageBoxButton.YesNo);
                if (resultconf == MessageBoxResult.No) { return; }
                using (var context = new Model.departmentContext())
                {
                    try
                    {
                        context.Database.BeginTransaction();
                        string detQry2 = "update bontransferts set etatbontransfertid=" + (2) + " where bontransfertid ={0}";
                        context.Database.ExecuteSqlRaw(detQry2, Entity.bontransfertid);
                        string detQry3 = "update detbontransferts set etatbontransfertid=" + (2) + " where bontransfertid ={0}";
                        context.Database.ExecuteSqlRaw(detQry3, Entity.bontransfertid);
                        context.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                    }
                }
                myrefresh();
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Renumbers ordre from the line count down to 1 in the current Listedets order; for
        /// example, three lines get 3, 2 and 1. The grid is then reloaded sorted ascending, so the
        /// displayed order comes out reversed.
        /// </summary>
        public void Rorder(int Mytypeid)
        {
            try
            {

                if (!Listedets.Any())
                {
                    return;
                }

                using (var context = new Model.departmentContext())
                {
                    try
                    {
                        int mycpt = Listedets.Count;
                        context.Database.BeginTransaction();

                        foreach (Detailvente orr in Listedets)
                        {
                            string carQry = "update detbontransferts set ordre={0} where detbontransfertid={1} ";
                            context.Database.ExecuteSqlRaw(carQry, mycpt, orr.id);
                            mycpt = mycpt - 1;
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
            catch (Exception r)
            {
                MessageBox.Show(r.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

            /// <summary>
            /// Opens an existing produit or client document by id from a FindCommandParameters
            /// argument. A null argument, an id of 0 or any other model name does nothing, and any
            /// other argument type makes the as-cast null, so the exception is dropped.
            /// </summary>
            public void EditDocument(object arg)
        {
            try
            {
                if (arg == null)
                {
                    return;
                }
                FindCommandParameters Mydevdataid = arg as FindCommandParameters;
                if (Mydevdataid.Myid == 0)
                {
                    return;
                }
                switch (Mydevdataid.Mymodel)
                {
                    case "produit":
                        DocumentManagerService.ShowExistingEntityDocument<produit, long>(this, Mydevdataid.Myid, null);
                        break;
                    case "client":
                        DocumentManagerService.ShowExistingEntityDocument<client, long>(this, Mydevdataid.Myid, null);
                       
                        break;
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// For "produit", opens a new product tab whose key has the long date string appended. For
        /// "bontransfert", closes this view first, then opens a new transfer tab. Both set
        /// ParentViewModel to this, and any other argument does nothing.
        /// </summary>
        public void CreateDocument(object arg)
        {
            try
            {
                string cleonglet = "produitViewNew";
                ViewModelInitInfo parametre = new ViewModelInitInfo()
                {
                    UnitOfWorkPolicy = UnitOfWorkPolicy.CreateOwn,
                    UnitOfWorkFactory = null,
                    IsSharedTreeRoot = false,

                };
                switch (arg as string)
                {
                    case "produit":
                        parametre = new ViewModelInitInfo()
                        {
                            UnitOfWorkPolicy = UnitOfWorkPolicy.CreateOwn,
                            UnitOfWorkFactory = null,
                            IsSharedTreeRoot = false,

                        };
                        cleonglet = "produitViewNew" + DateTime.Now.ToLongDateString();
                        ProduitViewModel ProduitViewModel = Galvalia.ViewModels.ProduitViewModel.Create(null, parametre, cleonglet, null, 1);
                        ProduitViewModel.ParentViewModel = this;
                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Galvalia.Views.produitView(0) { DataContext = ProduitViewModel }, "Nouveau Produit", cleonglet));
                        break;
                    case "bontransfert":
                        MyClose();
                        parametre = new ViewModelInitInfo()
                        {
                            UnitOfWorkPolicy = UnitOfWorkPolicy.CreateOwn,
                            UnitOfWorkFactory = null,
                            IsSharedTreeRoot = false,

                        };
                        cleonglet = "bontransfertViewNew" + DateTime.Now.ToLongDateString();
                        var bontransfertViewModel = Galvalia.ViewModels.bontransfertViewModel.Create(null, parametre, cleonglet);
                        bontransfertViewModel.ParentViewModel = this;
                      DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Galvalia.Views.bontransfertwindowView(bontransfertViewModel) { DataContext = bontransfertViewModel }, "Nouveau Bon Transfert", cleonglet));

                        break;

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Records the current sites as the previous ones, so the OnEntityChanged triggered by the
        /// reload does not rewrite the lines again. It then tells the base that Entity was saved,
        /// so lists showing it update, and reloads the entity by key from the repository.
        /// </summary>
        public void myrefresh()
        {
            try
            {
                anciensiteid = Mysiteid;
                anciensite2id = Mysite2id;
                base.OnEntitySaved(Entity.bontransfertid, Entity, false);
                
                base.LoadEntityByKey(Entity.bontransfertid);

            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Only the saved notification, with no reload of Entity.
        /// </summary>
        public void Refreshcollection()
        {
            try
            {
                base.OnEntitySaved(Entity.bontransfertid, Entity, false);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Chooses a print routine from the command parameter: "bontransfert2" calls
        /// PrintMybontransfert with false, "bontransfertticket" calls the ticket routine, and
        /// anything else calls PrintMybontransfert with true. A null parameter throws on ToString
        /// and is shown in a message box.
        /// </summary>
        [Command]
        public void MyPrint(object obj)
        {
            try
            {
                if (Entity != null)
                {
                    if (obj.ToString() == "bontransfert2")
                    {
                        mycalcul.PrintMybontransfert (Entity, false);
                    }
                    else
                    if (obj.ToString() == "bontransfertticket")
                    {
                        mycalcul.PrintMybontransfertticket(Entity);
                    }
                    else
                    {
                        mycalcul.PrintMybontransfert(Entity, true);
                    }
                }
            }
            catch (Exception r)
            {
                MessageBox.Show(r.Message);
            }
        }

    }

}
