/*
 * Backs the edit form for one supplier record. It loads or creates the entity through the
 * DevExpress single-object base, mirrors the opening balance, rate and payment-terms fields into
 * view-model properties that write back into Entity, and saves through SaveCore. A second
 * departmentContext, mycontext, serves the supplier-code generator and the payment-terms list,
 * apart from the unit of work. Tabs for details, notes and attachments are navigated lazily, each
 * at most once per instance, and only for a supplier that already has a key. String keys passed to
 * EditDocument and CreateDocument open related family and category documents or a fresh supplier
 * tab.
 */
using Galvalia.Common;
using Galvalia.departmentContextDataModel;

using Galvalia.Model;
using Galvalia.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using System.ComponentModel.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.ViewModel;
using System.Windows;
using Microsoft.EntityFrameworkCore;
namespace Galvalia.ViewModels {
/// <summary>
/// Keyed by long, listed from the unit of work's fournisseurs set and titled by nom. Instances come
/// from Create, so DevExpress POCO generation supplies the commands and service properties.
/// </summary>
public class fournisseurViewModel : SingleObjectViewModel<fournisseur, long, IdepartmentContextUnitOfWork> {
    public WindowState WindowState { get; set; }
    /// <summary>
    /// ServicePropertyAttribute makes the POCO-generated subclass override this getter to return
    /// the service registered under that key. The null body is what a plain, non-generated instance
    /// returns.
    /// </summary>
    [Required]
    [ServicePropertyAttribute(Key = "OrderWindowedDocumentUIService")]
    protected virtual IDocumentManagerService WindowedDocumentUIService => null;
    [CommandAttribute]
    public void Print() {
    }
    /// <summary>
    /// Every argument may be null. A null factory falls back to UnitOfWorkSource, a null init info
    /// creates a blank supplier, and docid is stored in Docid.
    /// </summary>
    public static fournisseurViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null, string docid = null) {
        return ViewModelSource.Create(() => new fournisseurViewModel(unitOfWorkFactory, parametre, docid));
    }
    protected fournisseurViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null, string docid = null) : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.fournisseurs, x => x.nom) {
        // The context is created first. The entity is loaded or created next, before Docid and the
        // admin flag are set.
        this.mycontext = new departmentContext();
        OnParameterChanged(parametre);
        this.Docid = docid;
        // The comparison is exact and case-sensitive, so a login of "admin" still yields
        // IsnotAdmin true.
        this.IsnotAdmin = (mydbinit.CurrentUser.login != "Admin");
        this.RaisePropertyChanged(x => x.IsnotAdmin);
    }

    fournisseur selectedfournisseur;
    public fournisseur Selectedfournisseur {
        get {
            return selectedfournisseur;
        }
        set {
            if (selectedfournisseur == value)
                return;
            selectedfournisseur = value;
            this.RaisePropertyChanged(x => x.Selectedfournisseur);
        }
    }
    public bool IsnotAdmin { get; set; }

    decimal _Mysoldeinitial;

    /// <summary>
    /// The setter raises change and copies the value into Entity.soldeinitial on every assignment,
    /// equal or not. Entity must therefore be non-null whenever this property is set.
    /// </summary>
    public decimal Mysoldeinitial {
        get { return _Mysoldeinitial; }
        set {
            if (_Mysoldeinitial != value) {
            _Mysoldeinitial = value; 
            }
            this.RaisePropertyChanged(x => x._Mysoldeinitial);
            Entity.soldeinitial = this.Mysoldeinitial;
        }
    }
    decimal _Mytauxrs;

    /// <summary>
    /// Same pattern as Mysoldeinitial: each assignment writes Entity.tauxrs, so Entity must exist
    /// first.
    /// </summary>
    public decimal Mytauxrs {
        get { return _Mytauxrs; }
        set {
            if (_Mytauxrs != value) {
            _Mytauxrs = value; 
            }
            this.RaisePropertyChanged(x => x._Mytauxrs);
            Entity.tauxrs = this.Mytauxrs;
        }
    }
    long _MyID;

    /// <summary>
    /// Holds the saved key. SaveCore sets it after a successful save and ViewLoaded sets it for an
    /// existing supplier; OnEntityChanged does not set it.
    /// </summary>
    public long MyID {
        get { return _MyID; }
        set {
            if (_MyID != value) {
            _MyID = value; 
            }
            this.RaisePropertyChanged(x => x.MyID);
        }
    }
    [CommandAttribute]
    public void Getgridtotal(object obj) {
    }
    /// <summary>
    /// A null parameter makes the repository create a blank supplier instead of letting the base
    /// look one up. Any other value, including a ViewModelInitInfo, goes to the base.
    /// </summary>
    protected override void OnParameterChanged(object parameter) {
        if (parameter == null) {
            this.Entity = base.Repository.Create(true);
            return;
        }
        base.OnParameterChanged(parameter);
    }
    /// <summary>
    /// Runs after the base has handled the save. Refreshfrs is called through dynamic, with the
    /// supplier id, only when the parent is a ProduitViewModel. A collection-view parent or no
    /// parent gets nothing, and a runtime binding failure is caught.
    /// </summary>
    protected override void OnEntitySaved(long primaryKey, fournisseur entity, bool isNewEntity) {
        base.OnEntitySaved(primaryKey, entity, isNewEntity);
        try {
            if (this.ParentViewModel != null && (!(this.ParentViewModel is fournisseurCollectionViewModel))) {
                object newparent = null;
                if (this.ParentViewModel is ProduitViewModel) {
                    newparent = (this.ParentViewModel as ProduitViewModel);
                    (newparent as dynamic).Refreshfrs("fournisseur", Entity.fournisseurid);
                }
            }
        } catch (Exception ex) {
        }
    }

    protected override void OnEntityChanged() {
        base.OnEntityChanged();
        // The three fields are mirrored only for an entity the repository reports as keyed. A
        // freshly created supplier keeps whatever the mirrors already held. Assigning through the
        // setters also writes each value back into Entity. base.Update() runs in every case.
        if (Entity != null && base.Repository.HasPrimaryKey(Entity)) {
            Mysoldeinitial = Entity.soldeinitial;
            this.RaisePropertyChanged(vm => vm.Mysoldeinitial);

            Mymodalitereglementid= Entity.modalitereglementid;
            this.RaisePropertyChanged(vm => vm.Mymodalitereglementid);

            Mytauxrs = Entity.tauxrs;
            this.RaisePropertyChanged(vm => vm.Mytauxrs);
            RefreshLookUpCollections(true);
        }
        base.Update();
    }

    /// <summary>
    /// Assigning null first makes the second assignment a real change, so change handling runs
    /// again for the same object before all properties are re-raised.
    /// </summary>
    void ChildViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
        fournisseur fr = Entity;
        Entity = null;
        Entity = fr;
        this.RaisePropertiesChanged();
    }
    protected override bool SaveCore() {
            try {
                // A chosen Selectedfournisseur replaces the entity's key with its own. A code is
                // generated only for a new supplier when mydbinit.usecodeclient is on, by passing
                // mycontext.fournisseurs to fournisseur.GetCode.
                if (Selectedfournisseur != null) {
                    Entity.fournisseurid = Selectedfournisseur.fournisseurid;
                }
                if (IsNew() && mydbinit.usecodeclient) {
                    Entity.fournisseurcode = fournisseur.GetCode(mycontext.fournisseurs);
                }

            }
            catch (Exception) {

            }   

            // An exception in either step above is caught and the save still proceeds. On success
            // MyID takes the stored key, for example 42 after saving supplier 42.
            bool resul = base.SaveCore();
            if (resul) {
                this.MyID = this.Entity.fournisseurid;
                this.RaisePropertyChanged(x => x.MyID);
            }
        return resul;
    }
    [CommandAttribute]
    public void SaveClose() {
        try {
            // The form closes only when SaveCore returns true. An exception from the save is shown
            // in a message box and leaves the form open.
            if (SaveCore())
                this.MyClose();

        } catch (Exception e) {
            DXMessageBox.Show(e.Message);
        }
    }
    [CommandAttribute]
    public void SaveNew() {
        try {
            // The new-supplier tab opens whatever the save result is.
            SaveCore();
            // CreateDocument closes this form itself before opening the blank one.
            this.CreateDocument("fournisseur");

        } catch (Exception e) {
            DXMessageBox.Show(e.Message);
          
        }
    }
    [CommandAttribute]
    public void ViewLoaded() {
        try {
            this.RaisePropertyChanged(x => x.Entity);

                // A new supplier leaves MyID unchanged; an existing one copies its key.
                if (!IsNew()) {
                    MyID = Entity.fournisseurid;
                    this.RaisePropertyChanged(x => x.MyID);
                }
            }
            catch (Exception e) {
            
        }

    }
    /// <summary>
    /// Per-tab flags: once a tab's frame has navigated, its flag stays true, so later selections of
    /// that tab do not navigate again.
    /// </summary>
    public bool Loadeddetail { get; set; }
    bool Loadednote { get; set; }
    bool Loadedstock { get; set; }
    public bool Loadedpiece { get; set; }
    [CommandAttribute]
    public virtual void EditOrder(object parameter) {
        try {
            if (parameter != null) {
                // The parameter must be a boxed int matching a typepage value. Anything else fails
                // the cast and the exception is caught.
                int mytypepage = (int)parameter;
                if (mytypepage == (int)typepage.detail){
                   if (Loadeddetail !=true) {
                        // Returning before the flag is set means a tab picked while the supplier
                        // is unsaved will still navigate on a later selection, once the entity has
                        // a key.
                        if (this == null || Entity==null || IsNew()) return;
                        var nav = GetService<INavigationService>("dxFrameNavigationServicedetail");
                        nav.Navigate("detailView", Entity.fournisseurid, this);
                        Loadeddetail = true;
                    }

                }
                else if (mytypepage == (int)typepage.note) {
                    if (Loadednote != true) {
                        if (this == null || Entity == null || IsNew()) return;
                        var nav = GetService<INavigationService>("dxFrameNavigationnote");
                        // The note and attachment frames get the same dictionary: typeid marks the
                        // supplier document kind, and both documentid and fournisseurid carry the
                        // supplier key. The detail frame receives the bare key instead.
                        Dictionary<string, object> par = new Dictionary<string, object> {
                  { "typeid", (int)modepiececonstante.FOURNISSEUR },
                 {"documentid",Entity.fournisseurid},
                 { "fournisseurid",Entity.fournisseurid},

            };
                        nav.Navigate("noteView", par, this);
                        Loadednote = true;
                    }
                }
                    else if (mytypepage == (int)typepage.piece) {
                        if (Loadedpiece != true) {
                            if (this == null || Entity == null || IsNew()) return;
                            var nav = GetService<INavigationService>("dxFrameNavigationpiece");
                            Dictionary<string, object> par = new Dictionary<string, object> {
                  { "typeid", (int)modepiececonstante.FOURNISSEUR },
                 {"documentid",Entity.fournisseurid},
                 { "fournisseurid",Entity.fournisseurid},

            };
                            nav.Navigate("piecejointeView", par, this);
                            Loadedpiece = true;
                        }
                    }
                }
                } catch(Exception ex) {

                }

            }
            public void EditDocument(object arg) {
                try {
                    if (arg == null) {
                        return;
                    }
                    // The as-cast yields null for any other argument type, and the resulting
                    // exception is caught. A Myid of 0 means nothing is selected. Each known model
                    // name opens the existing record of that type by int key; unknown names do
                    // nothing.
                    FindCommandParametersConverter.FindCommandParameters find = arg as FindCommandParametersConverter.FindCommandParameters;
                    if (find.Myid == 0) return;
                    switch (find.Mymodel) {
                        case "fournisseurfamille":
                            DocumentManagerService.ShowExistingEntityDocument<fournisseurfamille, int>(this, find.Myid);
                            break;
                        case "fournisseurcategorie":
                            DocumentManagerService.ShowExistingEntityDocument<fournisseurcategorie, int>(this, find.Myid);
                            break;
                        case "fournisseurcategorie2":
                            DocumentManagerService.ShowExistingEntityDocument<fournisseurcategorie2, int>(this, find.Myid);
                            break;

                        default:
                            break;
                    }
                    return;
                } catch (Exception ex) {
                }
            }
            public void CreateDocument(object arg) {
            try {
                if (arg is string) {
                    switch (arg as string) {
                        case "fournisseur":
                            // The current form is closed before the new one is built. The new
                            // model gets a null factory, so its constructor falls back to
                            // UnitOfWorkSource. Its init info is non-null, so its
                            // OnParameterChanged takes the base path rather than Create(true).
                            // "fournisseurView" serves as both its Docid and the tab id.
                            this.MyClose();
                            var param = new ViewModelInitInfo { UnitOfWorkPolicy = default(UnitOfWorkPolicy), UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                            var param2= arg as string + "View";
                            fournisseurViewModel model = Create(null,param,param2);
                            model.ParentViewModel = this;
                            DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new fournisseurView(0) { DataContext = model }, "Nouveau Fournisseur", param2));
                            break;
                        case "famille":
                            // The family list opens as a tab with this form as parent. The two
                            // category cases below open blank entity documents through the
                            // document manager.
                            string param3 = "fournisseurfamilleCollectionView";
                            fournisseurfamilleViewModel model3 = new fournisseurfamilleViewModel();
                            model3.SetParentViewModel(this);
                            DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new fournisseurfamilleCollectionView() { DataContext = model3 }, "Famille Fournisseur", param3));
                      break;
                    case "fournisseurcategorie":
                        DocumentManagerService.ShowNewEntityDocument<fournisseurcategorie>(this);
                        break;
                    case "fournisseurcategorie2":
                        DocumentManagerService.ShowNewEntityDocument<fournisseurcategorie2>(this);
                        break;
                    default:
                        break;
                }
            }
        } catch (Exception ex) {

        }
    }
    /// <summary>
    /// Selection holders for mode and currency. Unlike the mirrored fields, they are not written
    /// into Entity here.
    /// </summary>
    modepiece selectedmode;
    public modepiece Selectedmode {
        get {
            return selectedmode;
        }
        set {
            if (selectedmode == value)
                return;
            selectedmode = value;
            this.RaisePropertyChanged(x => x.Selectedmode);
        }
    }
    devise selecteddevise;
    public devise Selecteddevise {
        get {
            return selecteddevise;
        }
        set {
            if (selecteddevise == value)
                return;
            selecteddevise = value;
            this.RaisePropertyChanged(x => x.Selecteddevise);
        }
    }
    int? mymodalitereglementid;
    public int? Mymodalitereglementid {
        get { return mymodalitereglementid; }
        // Unlike the decimal mirrors, an equal value returns early, so Entity.modalitereglementid
        // is written only on a real change.
        set {
            if (mymodalitereglementid == value)
                return;
            mymodalitereglementid = value;
            this.RaisePropertyChanged(x => x.Mymodalitereglementid);
            Entity.modalitereglementid = this.Mymodalitereglementid;
        }
    }
    List<modalitereglement> _Lookupmodalitereglements;
    public List<modalitereglement> Lookupmodalitereglements {
        get {
            // Loaded once from mycontext without change tracking, then cached. Later database
            // changes appear only if the setter replaces the list.
            if (_Lookupmodalitereglements == null)
                _Lookupmodalitereglements = mycontext.modalitereglements.AsNoTracking().ToList();
            return _Lookupmodalitereglements;
        }
        set {
            if (_Lookupmodalitereglements == value)
                return;
            _Lookupmodalitereglements = value;
            this.RaisePropertyChanged(x => x.Lookupmodalitereglements);
        }
    }
    public IEntitiesViewModel<devise> Lookupdevises {
        // Each lookup comes from the base's lookup helper over a unit-of-work set, is identified
        // by its own property expression and uses an int key.
        get { return base.GetLookUpEntitiesViewModel<fournisseurViewModel, devise, int>(e => e.Lookupdevises, x => x.devises); }
    }
    public IEntitiesViewModel<modepiece> Lookupmode {
        get { return base.GetLookUpEntitiesViewModel<fournisseurViewModel, modepiece, int>(e => e.Lookupmode, x => x.modepieces); }
    }
    public IEntitiesViewModel<fournisseurcategorie> Lookupfournisseurcategories {
        get { return base.GetLookUpEntitiesViewModel<fournisseurViewModel, fournisseurcategorie, int>(e => e.Lookupfournisseurcategories, x => x.fournisseurcategories); }
    }
    public IEntitiesViewModel<fournisseurcategorie2> Lookupfournisseurcategorie2s {
        get { return base.GetLookUpEntitiesViewModel<fournisseurViewModel, fournisseurcategorie2, int>(e => e.Lookupfournisseurcategorie2s, x => x.fournisseurcategorie2s); }
    }
    public IEntitiesViewModel<fournisseurfamille> LookUpfournisseurfamilles {
        get { return base.GetLookUpEntitiesViewModel<fournisseurViewModel, fournisseurfamille, int>(e => e.LookUpfournisseurfamilles, x => x.fournisseurfamilles); }
    }
  }
}
