/*
 * A view model for editing one document record that names a sending site and a receiving site,
 * plus its detail rows in the detdemandetransferts table. The base SingleObjectViewModel loads the
 * record into Entity, and each reload runs OnEntityChanged. That method copies the record's site,
 * driver and vehicle ids into the My* properties, whose setters write any later edits back to
 * Entity. Changes to detail rows and to the state id (1, 2 or 3) go to the database as raw SQL
 * through a separate departmentContext. Each such change then calls myrefresh, which reloads
 * Entity by key, and usually remplirgriddet, which rebuilds Listedets. Tabs for detail, note and
 * attachment frames are navigated lazily through EditOrder, guarded by the Loaded* flags.
 */
using System;
using System.Linq;
using System.Windows;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Core;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.ViewModels {
   /// <summary>
   /// The entity key is a 64-bit id. Saving, loading by key and IsNew come from the generic base,
   /// which is given the demandetransferts collection and the demandetransfertnumero property as
   /// selectors.
   /// </summary>
   public class demandetransfertViewModel: Galvalia.Common.SingleObjectViewModel<Galvalia.Model.demandetransfert, System.Int64, Galvalia.departmentContextDataModel.IdepartmentContextUnitOfWork> {
      public System.Windows.WindowState WindowState { get; set; }
      [DevExpress.Mvvm.DataAnnotations.Command]
      public void Print() { 
      } 
      /// <summary>
      /// ViewModelSource.Create builds a DevExpress POCO proxy of this class rather than a plain
      /// instance. The proxy is what turns virtual auto-properties such as TileEdit and
      /// SelectedEntity into properties that raise change notifications, and exposes the [Command]
      /// methods as commands.
      /// </summary>
      public static demandetransfertViewModel Create(DevExpress.Mvvm.DataModel.IUnitOfWorkFactory<Galvalia.departmentContextDataModel.IdepartmentContextUnitOfWork> unitOfWorkFactory = null, DevExpress.Mvvm.ViewModel.ViewModelInitInfo parametre = null, string docid = null, System.Int64 ccid = default(System.Int64), System.Int64 cltid = default(System.Int64)) {
         return DevExpress.Mvvm.POCO.ViewModelSource.Create(() => new demandetransfertViewModel(unitOfWorkFactory, parametre, docid, ccid, cltid));
      }
      /// <summary>
      /// Backing field for Mystate. It starts as true until OnEntityChanged sets it from IsNew.
      /// </summary>
      bool _Mystate = true;
      /// <summary>
      /// Evaluated once, when the instance is created. A later change to the current user's rights
      /// is not reflected.
      /// </summary>
      bool IsAdmin {
         get;
         set;
      } = mydbinit.CurrentUser.userdroitid == 1;
      /// <summary>
      /// Seeds Mysiteid with the current site, so it has a value before any entity is loaded.
      /// Assigning the field skips the Mysiteid setter, so Entity is not touched here.
      /// </summary>
      int _Mysiteid = mydbinit.mysite.siteid;
      /// <summary>
      /// When no factory is passed, the application's default unit-of-work factory is used. The
      /// init parameter is applied before Docid is stored.
      /// </summary>
      protected demandetransfertViewModel(DevExpress.Mvvm.DataModel.IUnitOfWorkFactory<Galvalia.departmentContextDataModel.IdepartmentContextUnitOfWork> unitOfWorkFactory = null, DevExpress.Mvvm.ViewModel.ViewModelInitInfo parametre = null, string docid = null, System.Int64 ccid = default(System.Int64), System.Int64 cltid = default(System.Int64)) : base(unitOfWorkFactory ?? Galvalia.departmentContextDataModel.UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.demandetransferts, x => x.demandetransfertnumero) {
         OnParameterChanged(parametre);
         Docid = docid;
      }
      [DevExpress.Mvvm.DataAnnotations.Command]
      public void Getgridtotal(object obj) {
      }
      /// <summary>
      /// Only forwards to the base. This is the place to react to a new init parameter.
      /// </summary>
      protected override void OnParameterChanged(object parameter) {
         base.OnParameterChanged(parameter);
      }
      /// <summary>
      /// Window title text. OnEntityChanged writes it; as a virtual POCO property it notifies the
      /// view without explicit calls.
      /// </summary>
      public virtual string TileEdit { get; set; }
      public virtual string Trajet { get; set; }
      /// <summary>
      /// Runs each time Entity is replaced, including after every myrefresh reload. Any exception,
      /// such as a missing state row in the label lookups, is shown in a message box and the rest
      /// of the step is skipped.
      /// </summary>
      protected override void OnEntityChanged() {
         try {
            base.OnEntityChanged();
            // Set before the key check so the edit and read-only bindings are right even when
            // Entity is null.
            Mystate = IsNew();
            Isedit = !IsNew();
            this.RaisePropertyChanged(vm => vm.Isedit);
            // Everything below needs a loaded record that the repository reports as having a
            // primary key.
            if (Entity != null && Repository.HasPrimaryKey(Entity)) {
               if(IsNew()) {
                  TileEdit = "Nouveau Bon Transfert";
                  // A new record starts on the current site with state id 1. The label is copied
                  // from the matching etatdemandetransferts row; FirstOrDefault().libelle throws
                  // when no such row exists.
                  Entity.siteid = mydbinit.mysite.siteid;
                  Entity.etatdemandetransfertid = 1;
                  Entity.etatdemandetransfertlibelle = mycontext.etatdemandetransferts.Where(x => x.etatdemandetransfertid == 1).FirstOrDefault().libelle;
                  this.RaisePropertyChanged(x => x.Entity);
               } else {
                  TileEdit = "Bon Transfert N° " + Entity.demandetransfertnumero.ToString();
                  // For a saved record, only the label is refreshed, from the record's own state
                  // id.
                  Entity.etatdemandetransfertlibelle = mycontext.etatdemandetransferts.Where(x => x.etatdemandetransfertid == Entity.etatdemandetransfertid).FirstOrDefault().libelle;
                  this.RaisePropertyChanged(x => x.Entity);
               }
               Mystate = IsNew();
               this.RaisePropertyChanged(vm => vm.Mystate);
               // Each assignment below goes through a setter that writes the value back to Entity.
               // The values come from Entity itself, so the record ends unchanged while the
               // properties now hold its values.
               Mysiteid = Entity.siteid;
               this.RaisePropertyChanged(vm => vm.Mysiteid);
               Mysite2id = Entity.siterecepteurid;
               this.RaisePropertyChanged(vm => vm.Mysite2id);
               Mychauffeurid = Entity.chauffeurid;
               this.RaisePropertyChanged(vm => vm.Mychauffeurid);
               Myvehiculeid = Entity.vehiculeid;
               this.RaisePropertyChanged(vm => vm.Myvehiculeid);
               // && binds tighter than ||. The block runs when a previously seen sender differs
               // from the current one, or a previously seen receiver differs from the current one.
               // Example: anciensiteid 3 and Mysiteid 5 gives true. On the first load both old ids
               // are 0, so it is skipped.
               if ((anciensiteid > 0 && anciensiteid != Mysiteid || anciensite2id > 0 && anciensite2id != Mysite2id)) {
                  // recalculdet rewrites the site ids on all detail rows. It reloads through
                  // myrefresh, which first sets the old ids to the current ones, so a re-entry
                  // here does not repeat the rewrite.
                  recalculdet();
                  // Clearing the flag makes the next EditOrder call rebuild the grid with the
                  // rewritten rows.
                  Loadeddetail = false;
               }
               this.RaisePropertyChanged(x => x.Entity);
               // With Loadeddetail false this fills Listedets once and returns; otherwise it may
               // navigate the detail frame.
               EditOrder(0);
               // Remembered so the next reload can detect a site change.
               anciensiteid = Mysiteid;
               anciensite2id = Mysite2id;
            }
         } catch (System.Exception ex) {
            System.Windows.MessageBox.Show(ex.Message);
         }
      }
      System.Int64? _Myproduitid;
      public System.Int64? Myproduitid {
         get {
            return _Myproduitid;
         }
         set {
            if(_Myproduitid == value)
                return;
            _Myproduitid = value;
            this.RaisePropertyChanged(x => x.Myproduitid);
         }
      }
      /// <summary>
      /// The getter recomputes the value from IsNew on every read, so a value given to the setter
      /// only lasts until the next read.
      /// </summary>
      bool _Isedit;
      public bool Isedit {
         get {
            _Isedit = !IsNew();
            return _Isedit;
         }
         set {
            if(_Isedit == value)
                return;
            _Isedit = value;
            this.RaisePropertyChanged(x => x.Isedit);
         }
      }
      int? myvehiculeid;
      /// <summary>
      /// The setter writes straight into Entity.vehiculeid, so Entity must be set whenever a
      /// different value is assigned.
      /// </summary>
      public int? Myvehiculeid {
         get {
            return myvehiculeid;
         }
         set {
            if(myvehiculeid == value)
                return;
            myvehiculeid = value;
            this.RaisePropertyChanged(x => x.Myvehiculeid);
            Entity.vehiculeid = Myvehiculeid;
         }
      }
      int? mychauffeurid;
      /// <summary>
      /// Like Myvehiculeid, this mirrors its value into Entity.chauffeurid on each change.
      /// </summary>
      public int? Mychauffeurid {
         get {
            return mychauffeurid;
         }
         set {
            if(mychauffeurid == value)
                return;
            mychauffeurid = value;
            this.RaisePropertyChanged(x => x.Mychauffeurid);
            Entity.chauffeurid = Mychauffeurid;
         }
      }
      System.Collections.Generic.List<Galvalia.Model.vehicule> _Lookupvehicules;
      /// <summary>
      /// Loaded on first read and cached. AsNoTracking keeps the vehicles out of the context's
      /// change tracking. Assigning a list replaces the cache.
      /// </summary>
      public System.Collections.Generic.List<Galvalia.Model.vehicule> Lookupvehicules {
         get {
            if(_Lookupvehicules == null) {
               _Lookupvehicules = mycontext.vehicules.AsNoTracking().ToList();
            }
            return _Lookupvehicules;
         }
         set {
            if(_Lookupvehicules == value)
                return;
            _Lookupvehicules = value;
            this.RaisePropertyChanged(x => x.Lookupvehicules);
         }
      }
      Galvalia.Model.vehicule selectedvehicule;
      public Galvalia.Model.vehicule Selectedvehicule {
         get {
            return selectedvehicule;
         }
         set {
            if(selectedvehicule == value)
                return;
            selectedvehicule = value;
            this.RaisePropertyChanged(x => x.Selectedvehicule);
         }
      }
      System.Collections.Generic.List<Galvalia.Model.employee> _Lookupemployee;
      /// <summary>
      /// Loaded once on first read, with change tracking, and cached until replaced.
      /// </summary>
      public System.Collections.Generic.List<Galvalia.Model.employee> Lookupemployees {
         get {
            if(_Lookupemployee == null) {
               _Lookupemployee = mycontext.employees.ToList();
            }
            return _Lookupemployee;
         }
         set {
            if(_Lookupemployee == value)
                return;
            _Lookupemployee = value;
            this.RaisePropertyChanged(x => x.Lookupemployees);
         }
      }
      Galvalia.Model.employee selectedemployee;
      public Galvalia.Model.employee Selectedemployee {
         get {
            return selectedemployee;
         }
         set {
            if(selectedemployee == value)
                return;
            selectedemployee = value;
            this.RaisePropertyChanged(x => x.Selectedemployee);
         }
      }
      [DevExpress.Mvvm.DataAnnotations.Command]
      public void Cloner(object obj) {
         try {
            System.Collections.Generic.Dictionary<string, object> Paramsdic = new System.Collections.Generic.Dictionary<string, object>();
            Paramsdic.Add("demandetransfert", Entity.demandetransfertid);
            Paramsdic.Add("siteid", Entity.siteid);
            Paramsdic.Add("site2id", Entity.siterecepteurid);
            var win = new Galvalia.Views.clonageView(Paramsdic);
            win.WindowState = System.Windows.WindowState.Maximized;
            win.Closed += (object sender, EventArgs e) => myrefreshTab();
            win.ShowDialog();
         } catch (Exception ex) {
            DXMessageBox.Show("Erreur", ex.Message);
         }
      }
      /// <summary>
      /// A plain auto-property, so myrefreshTab raises its change notification itself.
      /// </summary>
      public int SelectedIndex { get; set; }
      /// <summary>
      /// Selects the first tab, reloads the record, then navigates the detail frame again. It
      /// passes the document id, date and both sites, so the frame shows the record as it now
      /// stands in the database.
      /// </summary>
      public void myrefreshTab() {
         SelectedIndex = 0;
         this.RaisePropertyChanged(x => x.SelectedIndex);
         myrefresh();
         var declserv = this.GetService<DevExpress.Mvvm.INavigationService>("dxFrameNavigationServicedetail");

         System.Collections.Generic.Dictionary<string, object> parameterd = new System.Collections.Generic.Dictionary<string, object>();
         parameterd.Add("typeid", 9);
         parameterd.Add("documentid", Entity.demandetransfertid);
         parameterd.Add("date", Entity.demandetransfertdate);
         parameterd.Add("siteid", Entity.siteid);
         parameterd.Add("site2id", Entity.siterecepteurid);
         declserv.Navigate("detailffactureView", parameterd, this);
      }
      /// <summary>
      /// Moves every detail row of this document to the current sender and receiver. The {0}..{2}
      /// placeholders are sent as database parameters by ExecuteSqlRaw. On failure the transaction
      /// is rolled back without a message. myrefresh runs in both cases.
      /// </summary>
      public void recalculdet() {
         try {
            using(Galvalia.Model.departmentContext context = new Galvalia.Model.departmentContext()) {
               try {
                  context.Database.BeginTransaction();
                  context.Database.ExecuteSqlRaw("update detdemandetransferts set siteid={0},siterecepteurid={1} where demandetransfertid={2}", Mysiteid, Mysite2id, Entity.demandetransfertid);
                  context.Database.CommitTransaction();
               } catch(Exception ex) {
                  context.Database.RollbackTransaction();
               }
            }
            myrefresh();
         } catch(Exception ex1) {
            DXMessageBox.Show(ex1.Message);
         }
      }
      /// <summary>
      /// Unlike the other setters, this one raises the notification even when the value does not
      /// change.
      /// </summary>
      public bool Mystate {
         get {
            return _Mystate;
         }
         set {
            _Mystate = value;
            this.RaisePropertyChanged(vm => vm.Mystate);
         }
      }
      /// <summary>
      /// Setting Entity to null and back forces bindings on Entity to re-read it.
      /// RaisePropertiesChanged then refreshes every property of this view model.
      /// </summary>
      private void ChildViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
         var entitecourante = Entity;
         Entity = null;
         Entity = entitecourante;
         this.RaisePropertiesChanged();
      }
      /// <summary>
      /// A save is refused with a message when sender and receiver are equal. Example: both are 4,
      /// or both are 0. A new record first gets a number from Getnumber, computed over the
      /// untracked documents for the year of its date. If these checks throw, the base save still
      /// runs.
      /// </summary>
      protected override bool SaveCore() {
         try {
            if (Mysiteid == Mysite2id) {
               DXMessageBox.Show("Expediteur et benéficiaire sont identiques !!");
               return false;
            }
            if(IsNew()) {
               Entity.demandetransfertnumero = Galvalia.Model.demandetransfert.Getnumber(mycontext.demandetransferts.AsNoTracking(), Entity.demandetransfertdate.Year);
            }
         } catch(Exception ex) {
         }
         return base.SaveCore();
      }
      [DevExpress.Mvvm.DataAnnotations.Command]
      public void ViewLoaded() {
         try {
            if(!IsNew()) {
               Loadedcommande = true;
               EditOrder(0);
            }
         }
         catch(Exception ex) {
         }
         Loadedcommande = true;
      }
      /// <summary>
      /// One flag per tab, so each frame is filled or navigated once. A flag is cleared only where
      /// the code explicitly sets it back to false.
      /// </summary>
      public bool Loadeddetail { get; set; } = false;
      public bool Loadedcommande { get; set; } = false;
      bool Loadednote {
         get;
         set;
      } = false;
      public bool Loadedpiece {
         get;
         set;
      } = false;
      /// <summary>
      /// The row selected in the grid, used by EditRow. It is virtual so the POCO proxy notifies on
      /// change.
      /// </summary>
      public virtual Detailvente SelectedEntity { get; set; }
      System.Collections.Generic.List<Detailvente> _Listedets;
      public System.Collections.Generic.List<Detailvente> Listedets {
         get {
            return _Listedets;
         }
         set {
            if(_Listedets == value)
                return;
            _Listedets = value;
            this.RaisePropertyChanged(x => x.Listedets);
         }
      }
      /// <summary>
      /// A new record gets an empty list, since it has no rows in the database yet. Otherwise the
      /// rows are read untracked from detdemandetransfertsview, converted by
      /// GetInfocdemandetransfert and sorted by ordre ascending. Assigning a new list raises
      /// Listedets' change notification.
      /// </summary>
      public void remplirgriddet() {
         try {
            if(IsNew()) {
               Listedets = new System.Collections.Generic.List<Detailvente>();
            } else {
               Listedets = Detailvente.GetInfocdemandetransfert(mycontext.detdemandetransfertsviews.AsNoTracking().Where(x => x.demandetransfertid == Entity.demandetransfertid)).OrderBy(x => x.ordre).ToList();
            }
         }
         catch(Exception ex) {
         }
      }
      [DevExpress.Mvvm.DataAnnotations.Command]
      public virtual void EditOrder(object parameter) {
         try {
            // While the grid is not yet filled, any non-null call only fills it and returns,
            // whatever the tab index.
            if (parameter != null) {
               if (!Loadeddetail) {
                  remplirgriddet();
                  Loadeddetail = true;
                  return;
               }
            }
            // Until ViewLoaded has run, no frame is navigated.
            if(!Loadedcommande)
               return;
            if(parameter != null) {
               if((int)parameter == 0) {
                  if(Loadeddetail == false) {
                     // An unsaved record has no id to pass to the frame, so nothing is navigated.
                     if(this == null || this.Entity == null || IsNew()) { return; }
                     var declserv = this.GetService<DevExpress.Mvvm.INavigationService>("dxFrameNavigationServicedetail");

                     System.Collections.Generic.Dictionary<string, object> parameterd = new System.Collections.Generic.Dictionary<string, object>();
                     parameterd.Add("typeid", 9);
                     parameterd.Add("documentid", Entity.demandetransfertid);
                     parameterd.Add("date", Entity.demandetransfertdate);
                     parameterd.Add("siteid", Entity.siteid);
                     parameterd.Add("site2id", Entity.siterecepteurid);
                     declserv.Navigate("detailffactureView", parameterd, this);
                     Loadeddetail = true;
                  }
               } else if ((int)parameter == 3) {
                  if (Loadednote == false) {
                     if(this == null || this.Entity == null || IsNew()) { return; }
                     var declserv = this.GetService<DevExpress.Mvvm.INavigationService>("dxFrameNavigationnote");

                     System.Collections.Generic.Dictionary<string, object> parameterd = new System.Collections.Generic.Dictionary<string, object>();
                     parameterd.Add("typeid", 9);
                     parameterd.Add("documentid", Entity.demandetransfertid);
                     declserv.Navigate("noteView", parameterd, this);
                     Loadednote = true;
                  }
               } else if ((int)parameter == 2) {
                  if (Loadedpiece == false) {
                     if(this == null || this.Entity == null || IsNew()) { return; }

                     var declserv = this.GetService<DevExpress.Mvvm.INavigationService>("dxFrameNavigationpiece");

                     System.Collections.Generic.Dictionary<string, object> parameterd = new System.Collections.Generic.Dictionary<string, object>();
                     parameterd.Add("typeid", 9);
                     parameterd.Add("documentid", Entity.demandetransfertid);
                     declserv.Navigate("piecejointeView", parameterd, this);
                     Loadedpiece = true;
                  }
               }
            }
         }
         catch(Exception ex) {
         }
      }
      /// <summary>
      /// True once the state id is above 1, which Envoyer and Confirmer set. It throws while Entity
      /// is null.
      /// </summary>
      public bool IsEnvoyee {
            get { return Entity.etatdemandetransfertid>1; }
      }
      System.Collections.ObjectModel.ObservableCollection<Galvalia.Model.produitsview> _LookUpproduits;
      /// <summary>
      /// Only products with isvente set, ordered by produitcode. They are loaded once and reused by
      /// the code and id lookups below.
      /// </summary>
      public System.Collections.ObjectModel.ObservableCollection<Galvalia.Model.produitsview> LookUpproduits {
         get {
            if (_LookUpproduits == null) {
               _LookUpproduits = new System.Collections.ObjectModel.ObservableCollection<Galvalia.Model.produitsview>(mycontext.produitsviews.AsNoTracking().Where(x => x.isvente).OrderBy(v => v.produitcode));
            }
            return _LookUpproduits;
         }
         set {
            if(_LookUpproduits == value)
                return;
            _LookUpproduits = value;
            this.RaisePropertyChanged(x => x.LookUpproduits);
         }
      }
      /// <summary>
      /// Writes to Entity.siteid only for positive ids. Setting 0 changes this property but leaves
      /// the record's sender as it was.
      /// </summary>
      public int Mysiteid {
         get {
            return _Mysiteid;
         }
         set {
            if(_Mysiteid == value)
                return;
            _Mysiteid = value;
            this.RaisePropertyChanged(x => x.Mysiteid);
            if (_Mysiteid > 0)
                Entity.siteid = Mysiteid;
         }
      }
      Galvalia.Model.site selectedsite;
      public Galvalia.Model.site Selectedsite {
         get {
            return selectedsite;
         }
         set {
            if(selectedsite == value)
                return;
            selectedsite = value;
            this.RaisePropertyChanged(x => x.Selectedsite);
         }
      }
      /// <summary>
      /// Stays null until an Entity exists, then is loaded once. Lookupsite2 holds its own list
      /// from the same query.
      /// </summary>
      public System.Collections.Generic.List<Galvalia.Model.site> Lookupsite {
         get {
            if(Entity != null && _Lookupsite == null) {
               _Lookupsite = mycontext.sites.ToList();
            }
            return _Lookupsite;
         }
         set {
            if(_Lookupsite == value)
                return;
            _Lookupsite = value;
            this.RaisePropertyChanged(x => x.Lookupsite);
         }
      }
      /// <summary>
      /// The last sender and receiver ids seen by OnEntityChanged or myrefresh. 0 means none seen
      /// yet.
      /// </summary>
      int anciensiteid=0;
      int anciensite2id=0;
      System.Collections.Generic.List<Galvalia.Model.site> _Lookupsite;
      int _Mysite3id;
      /// <summary>
      /// Also writes Entity.siteid, but without updating Mysiteid. The two can hold different
      /// values until the next OnEntityChanged copies the record's site back into Mysiteid.
      /// </summary>
      public int Mysite3id {
         get {
            return _Mysite3id;
         }
         set {
            if(_Mysite3id == value)
                return;
            _Mysite3id = value;
            this.RaisePropertyChanged(x => x.Mysite3id);
            if (_Mysite3id > 0)
                Entity.siteid = Mysite3id;
         }
      }
      int _Mysite2id;
      /// <summary>
      /// The receiving-site counterpart of Mysiteid. Positive values are written to
      /// Entity.siterecepteurid.
      /// </summary>
      public int Mysite2id {
         get {
            return _Mysite2id;
         }
         set {
            if(_Mysite2id == value)
                return;
            _Mysite2id = value;
            this.RaisePropertyChanged(x => x.Mysite2id);
            if (_Mysite2id > 0)
                Entity.siterecepteurid = Mysite2id;
         }
      }
      Galvalia.Model.site selectedsite2;
      public Galvalia.Model.site Selectedsite2 {
         get {
            return selectedsite2;
         }
         set {
            if(selectedsite2 == value)
                return;
            selectedsite2 = value;
            this.RaisePropertyChanged(x => x.Selectedsite2);
         }
      }
      System.Collections.Generic.List<Galvalia.Model.site> _Lookupsite2;
      public System.Collections.Generic.List<Galvalia.Model.site> Lookupsite2 {
         get {
            if(Entity != null && _Lookupsite2 == null) {
               _Lookupsite2 = mycontext.sites.ToList();
            }
            return _Lookupsite2;
         }
         set {
            if(_Lookupsite2 == value)
                return;
            _Lookupsite2 = value;
            this.RaisePropertyChanged(x => x.Lookupsite2);
         }
      }
      /// <summary>
      /// Only rows with a produit2id open the multi-edit dialog. It gets the document date, the
      /// product and document ids and both sites. Owning the dialog by the first MetroWindow ties
      /// it to the main window. Me_Closed reloads the grid and record when it closes. Any error,
      /// including a null SelectedEntity, is ignored.
      /// </summary>
      public void EditRow() {
         try {
            if(!SelectedEntity.produit2id.HasValue)
               return;

            var win = new Galvalia.Views.editmultiple2(Entity.demandetransfertdate, 10, (long)SelectedEntity.produitid, Entity.demandetransfertid, true,false, Mysiteid, null, Mysite2id, null);
            win.Closed += Me_Closed;
            try {

               MahApps.Metro.Controls.MetroWindow parentWindow = System.Windows.Application.Current.Windows.OfType<MahApps.Metro.Controls.MetroWindow>().FirstOrDefault<MahApps.Metro.Controls.MetroWindow>();
               if(parentWindow != null) {
                  win.Owner = parentWindow;
               }
            } catch(Exception ex) {

            }
            win.ShowDialog();
         } catch(Exception ex) {
         }
      }
      public Galvalia.Model.produitsview SelectedProduct {
         get;
         set;
      }
      /// <summary>
      /// Looks the id up in LookUpproduits. A product with declinaison opens the multi-edit dialog
      /// instead of filling the row. Any other match copies code, reference, label and sale prices
      /// into vv, with qte 1 and the other quantities 0. No match clears the product id, price and
      /// quantities. The in modifier still allows vv's members to be changed.
      /// </summary>
      public void getproduitbyid(System.Nullable<System.Int64> id, in Detailvente vv) {
         try {
            if (vv == null)
               return;
            var selectedproduit = LookUpproduits.Where(x => x.produitid == id).FirstOrDefault();
            if (selectedproduit != null) {
               var declension = selectedproduit.declinaison;
               if (declension) {
                  var win = new Galvalia.Views.editmultiple2(Entity.demandetransfertdate, 10, (long)selectedproduit.produitid, Entity.demandetransfertid, true,true,Mysiteid, null, Mysite2id, selectedproduit);
                  win.Closed += Me_Closed;
                  try {

                     MahApps.Metro.Controls.MetroWindow parentWindow = System.Windows.Application.Current.Windows.OfType<MahApps.Metro.Controls.MetroWindow>().FirstOrDefault<MahApps.Metro.Controls.MetroWindow>();
                     if (parentWindow != null) {
                        win.Owner = parentWindow;
                     }
                  } catch (Exception ex) {

                  }
                  win.ShowDialog();
               } else {
                  Myproduitid = selectedproduit.produitid;
                  vv.produitid = selectedproduit.produitid;
                  vv.code = selectedproduit.produitcode;
                  vv.reference = selectedproduit.reference;
                  vv.libelle = selectedproduit.produitlibelle;
                  vv.prixttc = selectedproduit.ttc_vente;
                  vv.prixht = selectedproduit.ht_vente;
                  vv.qte=1;
                  vv.qteecart=0;
                  vv.qteenvoi=0;
                  vv.qterecu=0;
               }
            } else {
               Myproduitid = null;
               vv.produitid = 0;
               vv.prixttc = 0;
               vv.qte=0;
               vv.qteecart=0;
               vv.qteenvoi=0;
               vv.qterecu=0;
            }
         }
         catch (Exception ex) {
         }
      }
      /// <summary>
      /// Shared close handler of the edit dialogs. It rebuilds the grid and reloads the record so
      /// rows added in the dialog appear.
      /// </summary>
      void Me_Closed(object sender, EventArgs e) {
         try {
            remplirgriddet();
            myrefresh();
         }
         catch(Exception ex) {
         }
      }
      /// <summary>
      /// Resolves typed or scanned text to a product. A numeric text may match produitid; any text
      /// may match produitcode, reference or barcode2 without regard to case. Example: "00123"
      /// matches id 123 or a product coded "00123". The first match wins. With no match,
      /// Myproduitid keeps its previous value; empty text clears it.
      /// </summary>
      public void setproduitbycode(string code) {
         try {
            if (string.IsNullOrEmpty(code)) {
               Myproduitid = null;
               return;
            }
            var conversionResult = long.TryParse(code, out long barcoderesult);
            var selectedproduit = LookUpproduits.Where(x => (conversionResult && x.produitid == barcoderesult) || x.produitcode.ToLower() == code.ToLower() || (x.reference != null && x.reference.ToLower() == code.ToLower()) || (x.barcode2 != null && x.barcode2.ToLower() == code.ToLower())).FirstOrDefault();
            if (selectedproduit != null)
               Myproduitid = selectedproduit.produitid;
         }
         catch (Exception ex) {
         }
      }
      /// <summary>
      /// Deletes one row, matched by both document id and row id, so a row of another document is
      /// never removed. On failure the delete is rolled back; the grid and record are reloaded
      /// either way.
      /// </summary>
      public void deleterowdet(System.Int64 id) {
         try {
            using (Galvalia.Model.departmentContext context = new Galvalia.Model.departmentContext()) {
               try {
                  context.Database.BeginTransaction();
                  context.Database.ExecuteSqlRaw("delete from detdemandetransferts where demandetransfertid={0} and detdemandetransfertid={1}", Entity.demandetransfertid, id);
                  context.Database.CommitTransaction();
               }
               catch (Exception ex) {
                  context.Database.RollbackTransaction();
               }
            }
            remplirgriddet();
            myrefresh();
         }
         catch (Exception ex1) {
         }
      }
      /// <summary>
      /// Inserts a row built from rr through a fresh context, then reloads. Any failure, such as a
      /// null Listedets or produitid, skips the insert without a message.
      /// </summary>
      public void addrowdet(Detailvente rr) {
         try {
            using (Galvalia.Model.departmentContext context = new Galvalia.Model.departmentContext()) {
               try {
                  // Tax amounts on the net total. Example: totalhtnet 100, dc 1, fodec 1 and tva
                  // 19 give vtva 100 × 1.02 × 0.19 = 19.38, vtaxe1 1 and vtaxe2 1.
                  var vtva = rr.totalhtnet *(1+ ((rr.dc+rr.fodec) / 100))*( rr.tva / 100);
                  var vtaxe1 = rr.totalhtnet *( rr.dc / 100);
                  var vtaxe2 = rr.totalhtnet *( rr.fodec / 100);
                  // The new position is the ordre of Listedets' first row plus 1; Listedets is
                  // sorted by ordre ascending. Example: a first row with ordre 4 gives 5, and an
                  // empty list gives 1.
                  var vlast = Listedets.FirstOrDefault();
                  int newpos = 1;
                  if(vlast != null)
                     newpos=vlast.ordre + 1;
                  context.detdemandetransferts.Add(new Galvalia.Model.detdemandetransfert() {
                     demandetransfertid = Entity.demandetransfertid, 
                     produitid = rr.produitid.Value, 
                     produit2id = rr.produit2id, 
                     date = DateTime.Now, 
                     qte = rr.qte, 
                     qteecart = rr.qteecart, 
                     qteenvoi = rr.qteenvoi, 
                     qterecu = rr.qterecu,
                     siteid = Entity.siteid, 
                     siterecepteurid = Entity.siterecepteurid, 
                     etatdemandetransfertid = Entity.etatdemandetransfertid, 
                     ordre = newpos, 
                     ht = rr.prixht, 
                     ttc = rr.prixttc, 
                     totalht = rr.totalht, 
                     totalhtnet = rr.totalhtnet, 
                     totalttc = rr.totalttc, 
                     totalttcnet = rr.totalttcnet,
                     remise = rr.remise, 
                     remise2 = rr.remise2, 
                     tva = rr.tva, 
                     vtva = vtva, 
                     taxe1 = rr.dc, 
                     vtaxe1 = vtaxe1, 
                     taxe2 = rr.fodec, 
                     vtaxe2 = vtaxe2, 
                     description = rr.description, 
                     prodid = rr.prodid
                  });
                  context.SaveChanges();
               }
               catch (Exception ex) {
               }
            }
            remplirgriddet();
            myrefresh();
         }
         catch (Exception ex1) {
         }
      }
      /// <summary>
      /// Once the state id is above 1, only users whose userdroitid is 1 may change quantities.
      /// Other users return silently.
      /// </summary>
      public void editrowdet(Detailvente rr) {
         try {
            if(Entity.etatdemandetransfertid > 1 && mydbinit.CurrentUserdroit.userdroitid != 1)
               return;
            using (Galvalia.Model.departmentContext context = new Galvalia.Model.departmentContext()) {
               try {

                  if(rr != null) {
                     // From state 3 on, the difference is recomputed as received minus sent.
                     // Example: qterecu 8 and qteenvoi 10 give qteecart -2.
                     if(Entity.etatdemandetransfertid > 2)
                        rr.qteecart=rr.qterecu-rr.qteenvoi;
                     context.Database.BeginTransaction();
                     // Only the four quantity columns of the row with rr.id are written. Prices
                     // and totals stay as they are.
                     string sqlstr = "update detdemandetransferts set qte={0},qteecart={1},qteenvoi={2},qterecu={3} where detdemandetransfertid ={4}";
                     context.Database.ExecuteSqlRaw(sqlstr, rr.qte, rr.qteecart, rr.qteenvoi, rr.qterecu, rr.id);
                     context.Database.CommitTransaction();
                  }
               }
               catch (Exception ex) {
                  DXMessageBox.Show(ex.Message);
               }
            }
            myrefresh();
         }
         catch (Exception ex1) {
         }
      }
      /// <summary>
      /// In state 1, every row's sent quantity is set to its ordered quantity. In any other state,
      /// every row's received quantity is set to its sent quantity. Only when isconfirmee is true
      /// do the header and rows also move to state 2 or 3. SQL errors are shown in a message box;
      /// other exceptions are thrown again to the caller.
      /// </summary>
      public void pointerall(bool isconfirmee) {
         try {
            string strqtenvoye ="";
            string strdemandetransfertentete ="";
            string strdemandetransferdetail ="";
            if (Entity.etatdemandetransfertid == 1) {
               strqtenvoye = "update detdemandetransferts set qteenvoi=qte where demandetransfertid ={0}";
               strdemandetransfertentete = "update demandetransferts set etatdemandetransfertid=" + 2.ToString() + " where demandetransfertid ={0}";
               strdemandetransferdetail = "update detdemandetransferts set etatdemandetransfertid=" + 2.ToString() + " where demandetransfertid ={0}";
            }else {
               strqtenvoye = "update detdemandetransferts set qterecu=qteenvoi where demandetransfertid ={0}";
               strdemandetransfertentete = "update demandetransferts set etatdemandetransfertid=" + 3.ToString() + " where demandetransfertid ={0}";
               strdemandetransferdetail = "update detdemandetransferts set etatdemandetransfertid=" + 3.ToString() + " where demandetransfertid ={0}";
            }
            using (Galvalia.Model.departmentContext context = new Galvalia.Model.departmentContext()) {
               try
               {
                  context.Database.BeginTransaction();
                  context.Database.ExecuteSqlRaw(strqtenvoye, Entity.demandetransfertid);
                  if(isconfirmee) {
                     context.Database.ExecuteSqlRaw(strdemandetransfertentete, Entity.demandetransfertid);
                     context.Database.ExecuteSqlRaw(strdemandetransferdetail, Entity.demandetransfertid);
                  }
                  context.Database.CommitTransaction();
               } catch (Exception ex)
               {
                  DXMessageBox.Show(ex.Message);
               }
            }
            remplirgriddet();
            myrefresh();
         } catch (Exception ex)
         {
            throw;
         }
      }
      /// <summary>
      /// Sets state 2 on header and rows after a yes/no prompt. If any grid row still has qteenvoi
      /// 0, the row update also copies qte into qteenvoi. That copy applies to every row of the
      /// document, not only the zero ones.
      /// </summary>
      public void Envoyer() {
         try {
            if(DXMessageBox.Show("Confirmation", "Voulez vous Envoyer Bon Transfert N° " + Entity.demandetransfertnumero.ToString(), MessageBoxButton.YesNo) == MessageBoxResult.No)
               return;
            using (Galvalia.Model.departmentContext context = new Galvalia.Model.departmentContext()) {
               try {
                  context.Database.BeginTransaction();
                  string strSqlEntete = "update demandetransferts set etatdemandetransfertid=" + 2.ToString() + " where demandetransfertid ={0}";
                  string strSqlDetail = "update detdemandetransferts set etatdemandetransfertid=" + 2.ToString() + " where demandetransfertid ={0}";
                  // The check uses the in-memory Listedets, so it follows the grid as last loaded
                  // rather than the database.
                  if(Listedets.Where(x => x.qteenvoi == 0).Any()) {
                     strSqlEntete = "update demandetransferts set etatdemandetransfertid=" + 2.ToString() + " where demandetransfertid ={0}";
                     strSqlDetail = "update detdemandetransferts set  qteenvoi=qte, etatdemandetransfertid=" + 2.ToString() + " where demandetransfertid ={0}";
                  }
                  context.Database.ExecuteSqlRaw(strSqlEntete, Entity.demandetransfertid);
                  context.Database.ExecuteSqlRaw(strSqlDetail, Entity.demandetransfertid);
                  context.Database.CommitTransaction();
               }
               catch (Exception ex) {
                  DXMessageBox.Show(ex.Message);
               }
            }
            myrefresh();
         }
         catch (Exception ex) {
         }
      }
      /// <summary>
      /// After a prompt, returns header and rows to state 1. Quantities are left as they are, and a
      /// failure is not reported.
      /// </summary>
      public void CancelEnvoie() {
         try {
            if(DXMessageBox.Show("Confirmation", "Voulez vous annuler l'envoi de  Bon Transfert N° " + Entity.demandetransfertnumero.ToString(), MessageBoxButton.YesNo) == MessageBoxResult.No)
               return;
            using (Galvalia.Model.departmentContext context = new Galvalia.Model.departmentContext()) {
               try {
                  context.Database.BeginTransaction();
                   string strEntete = "update demandetransferts set etatdemandetransfertid=" + 1.ToString() + " where demandetransfertid ={0}";
                  context.Database.ExecuteSqlRaw(strEntete, Entity.demandetransfertid);
                  string strDetail = "update detdemandetransferts set etatdemandetransfertid=" + 1.ToString() + " where demandetransfertid ={0}";
                  context.Database.ExecuteSqlRaw(strDetail, Entity.demandetransfertid);
                  context.Database.CommitTransaction();
               }
               catch (Exception ex) {
               }
            }
            myrefresh();
         }
         catch (Exception ex1) {
         }
      }
      /// <summary>
      /// Does nothing if the record is already in state 3, and asks for confirmation otherwise.
      /// Header and rows move to state 3, and the row update may also fill quantities.
      /// </summary>
      public void Confirmer() {
         try {
            if(Entity.etatdemandetransfertid == 3)
               return;
            if(DXMessageBox.Show("Confirmation", "Voulez vous Confirmer Bon Transfert N° " + Entity.demandetransfertnumero.ToString(), MessageBoxButton.YesNo) == MessageBoxResult.No)
               return;
            using (Galvalia.Model.departmentContext context = new Galvalia.Model.departmentContext()) {
               try {

                  string strdetail = "update detdemandetransferts set etatdemandetransfertid=" + 3.ToString() + " where demandetransfertid ={0}";
                  // The quantity rule is chosen from Listedets, and the later test wins. Example:
                  // one row with qteenvoi 0 and another with qteenvoi 5 and qterecu 0 pick the
                  // second rule. The first row then gets qterecu 0, not its ordered quantity.
                  if(Listedets.Where(x => x.qteenvoi == 0).Any()) {
                     strdetail = "update detdemandetransferts set qteenvoi=qte,qterecu=qte,  etatdemandetransfertid=" + 3.ToString() + " where demandetransfertid ={0}";
                  }

                  if(Listedets.Where(x => x.qteenvoi > 0 && x.qterecu == 0).Any()) {
                     strdetail = "update detdemandetransferts set qterecu=qteenvoi , etatdemandetransfertid=" + 3.ToString() + " where demandetransfertid ={0}";
                  }

                  context.Database.BeginTransaction();
                  string strdemandetransferttentete = "update demandetransferts set  etatdemandetransfertid=" + 3.ToString() + " where demandetransfertid ={0}";
                  context.Database.ExecuteSqlRaw(strdemandetransferttentete, Entity.demandetransfertid);
                  context.Database.ExecuteSqlRaw(strdetail, Entity.demandetransfertid);
                  context.Database.CommitTransaction();
               }
               catch (Exception ex) {
                  DXMessageBox.Show(ex.Message);
               }
            }
            remplirgriddet();
            myrefresh();
         }
         catch (Exception ex1) {
         }
      }
      /// <summary>
      /// After a prompt, returns header and rows to state 2. Quantities are unchanged, and failures
      /// are not reported.
      /// </summary>
      public void CancelConfirmation() {
         try {
            if(DXMessageBox.Show("Confirmation", "Voulez-vous annuler la validation de  Bon Transfert N° " + Entity.demandetransfertnumero.ToString(), MessageBoxButton.YesNo) == MessageBoxResult.No)
               return;
            using (Galvalia.Model.departmentContext context = new Galvalia.Model.departmentContext()) {
               try {
                  context.Database.BeginTransaction();
                   string strdemandetransferttentete = "update demandetransferts set etatdemandetransfertid=" + 2.ToString() + " where demandetransfertid ={0}";
                  context.Database.ExecuteSqlRaw(strdemandetransferttentete, Entity.demandetransfertid);
                  string strdetail = "update detdemandetransferts set etatdemandetransfertid=" + 2.ToString() + " where demandetransfertid ={0}";
                  context.Database.ExecuteSqlRaw(strdetail, Entity.demandetransfertid);
                  context.Database.CommitTransaction();
               }
               catch (Exception ex) {
               }
            }
            myrefresh();
         }
         catch (Exception ex1) {
         }
      }
      /// <summary>
      /// Numbers the rows from Count down to 1 in their current list order, in one transaction that
      /// is rolled back on failure. Example: A(1), B(2), C(3) become A=3, B=2, C=1. The reload
      /// sorts by ordre ascending, so the grid then shows C, B, A.
      /// </summary>
      public void Rorder(int Mytypeid) {
         try {
            if(!Listedets.Any())
               return;
            using (Galvalia.Model.departmentContext context = new Galvalia.Model.departmentContext()) {
               try {
                  var neworder = Listedets.Count;
                  context.Database.BeginTransaction();
                  foreach(var order in Listedets) {
                     context.Database.ExecuteSqlRaw("update detdemandetransferts set ordre={0} where detdemandetransfertid={1} ", neworder, order.id);
                     neworder--;
                  }
                  context.Database.CommitTransaction();
               }
               catch (Exception ex) {
                  context.Database.RollbackTransaction();
               }
            }
            remplirgriddet();
         } catch (Exception ex)
         {
            System.Windows.MessageBox.Show(ex.Message,"",System.Windows.MessageBoxButton.OK,System.Windows.MessageBoxImage.Error);
         }
      }
      /// <summary>
      /// arg must be a FindCommandParameters. Myid 0 and models other than produit or client are
      /// ignored. The matching record opens in its own document through DocumentManagerService.
      /// </summary>
      public void EditDocument(object arg) {
         try {
            if (arg == null)
                return;
            FindCommandParametersConverter.FindCommandParameters parm = arg as FindCommandParametersConverter.FindCommandParameters;
            if (parm.Myid == 0)
                return;
            switch (parm.Mymodel) {
               case "produit":
                  DocumentManagerService.ShowExistingEntityDocument<Galvalia.Model.produit, System.Int64>(this, parm.Myid);
                  break;
               case "client":
                  DocumentManagerService.ShowExistingEntityDocument<Galvalia.Model.client, System.Int64>(this, parm.Myid);
                  break;
               default:
                  break;
            }
         } catch (Exception ex)
         {

         }
      }
      /// <summary>
      /// Opens a new tab in the main menu. Its key combines a prefix with the current date as long
      /// date text. For "demandetransfert" this view is closed first and the new view model gets it
      /// as parent; for "produit" it stays open. Other arguments do nothing.
      /// </summary>
      public void CreateDocument(object arg) {
         try {
            string cleonglet = "produitViewNew";
            var parameterd = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo() { UnitOfWorkPolicy = default(DevExpress.Mvvm.ViewModel.UnitOfWorkPolicy), UnitOfWorkFactory = null, IsSharedTreeRoot = false };
            switch (arg as string) {
               case "produit":
                  parameterd = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo() { UnitOfWorkPolicy = default(DevExpress.Mvvm.ViewModel.UnitOfWorkPolicy), UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                  cleonglet = "produitViewNew" + DateTime.Now.ToLongDateString();
                  var vmproduit = ProduitViewModel.Create(null, parameterd, cleonglet, null, 1, false);
                  vmproduit.ParentViewModel = this;
                  var ongletproduit = new TabItem(new Galvalia.Views.produitView(0) { DataContext = vmproduit }, "Nouveau Produit", cleonglet, null);
                  DevAVDbViewModel.DefaultMenu.Adddetail(ongletproduit);

                  break;
               case "demandetransfert":
                  MyClose();
                  parameterd = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo() { UnitOfWorkPolicy = default(DevExpress.Mvvm.ViewModel.UnitOfWorkPolicy), UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                  cleonglet = "demandetransfertViewNew" + DateTime.Now.ToLongDateString();
                  var vmdemande = Create(parametre: parameterd, docid: cleonglet);
                  vmdemande.ParentViewModel = this;
                  var ongletdemande = new TabItem(new Galvalia.Views.demandetransfertwindowView(vmdemande) { DataContext = vmdemande }, "Nouveau Demande Transfert", cleonglet, null);
                  DevAVDbViewModel.DefaultMenu.Adddetail(ongletdemande);

                  break;
               default:
                  break;
            }
         } catch (Exception ex) {
            System.Windows.MessageBox.Show(ex.Message);
         }
      }
      /// <summary>
      /// Stores the current site ids as the old ones first, so the reload's OnEntityChanged sees no
      /// site change. The base is told the record was saved, and the record is then reloaded by its
      /// key, so Entity reflects updates made through other contexts.
      /// </summary>
      public void myrefresh() {
         try {
            anciensiteid = Mysiteid;
            anciensite2id = Mysite2id;

            this.OnEntitySaved(Entity.demandetransfertid, Entity, false);

            var key = Entity.demandetransfertid;
            base.LoadEntityByKey(key);
         }
         catch(Exception ex) {
         }
      }
      [DevExpress.Mvvm.DataAnnotations.Command]
      public void MyPrint(object obj) {
         try {
            if (Entity != null) {
               if (obj.ToString() == "demandetransfert2")
                  mycalcul.PrintMydemandetransfert(Entity, false);
               else
                  mycalcul.PrintMydemandetransfert(Entity, true);
            }
         }
         catch (Exception ex) {
            System.Windows.MessageBox.Show(ex.Message);
         }
      }
   }
}
