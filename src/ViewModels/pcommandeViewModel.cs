/*
 * Edits one pcommande record through a DevExpress SingleObjectViewModel, mirroring most entity
 * fields into "My…" properties whose setters raise change notification and write straight back to
 * Entity. OnEntityChanged fills those properties from a loaded entity and snapshots the starting
 * state id that SaveCore compares against. Quantity and price setters go through Mycalcul_prix,
 * which holds IsLockedPrix so the setters it calls start no second recalculation. SaveCore checks
 * the delivery date, client limits and state-change rights, numbers new orders, then calls the
 * base save. Commands open clone, transfer and related windows and reload the entity when they
 * close.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using DevExpress.Data.Filtering;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using Galvalia.Common;
using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.Win32;
using System.Windows.Controls.Primitives;
using Galvalia.Views;
using System.Collections.ObjectModel;
using System.Data.SqlTypes;
using Window = System.Windows.Window;
namespace Galvalia.ViewModels
{
    /// <summary>
    /// View model for one pcommande keyed by a long, using the department unit of work; the
    /// constructor hands the base class the pcommandes repository and pcommandenumero as the
    /// entity's display name.
    /// </summary>
    public class pcommandeViewModel : SingleObjectViewModel<pcommande, long, IdepartmentContextUnitOfWork>
    {
        /// <summary>
        /// Starts from mydbinit.mysite.siteid, so a new order shows that site until OnEntityChanged
        /// copies Entity.siteid in.
        /// </summary>
        private int _Mysiteid = mydbinit.mysite.siteid;
        /// <summary>
        /// Type id given to Create; CreateDocument("pcommande") passes it on to the next new order
        /// it opens.
        /// </summary>
        private int? Mytypeid;
        /// <summary>
        /// Passed to produit.GetProduitInfo4 to filter the product rows in LookUpproduits and
        /// produitsdutype.
        /// </summary>
        private int typeproduitid = 3;

        public WindowState WindowState { get; set; }
        
        [Command]
        public void Print()
        {
        }

        #region MyRegion
        /// <summary>
        /// Builds instances through ViewModelSource.Create, which makes a DevExpress runtime
        /// subclass that exposes the [Command] methods as commands; that is why the constructor is
        /// protected. docid and typeid carry the tab name and type id into the new instance.
        /// </summary>
        public static pcommandeViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null,string docid=null, int? typeid = null) {
	        return ViewModelSource.Create(() => new pcommandeViewModel(unitOfWorkFactory,  parametre, docid, typeid));
        }
        /// <summary>
        /// With no factory given, the default from UnitOfWorkSource is used; OnParameterChanged
        /// runs before Docid and Mytypeid are assigned.
        /// </summary>
        protected pcommandeViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null,  ViewModelInitInfo parametre = null, string docid=null, int? typeid = null) : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.pcommandes, x => x.pcommandenumero) {
            OnParameterChanged(parametre);
            this.Docid = docid;
            Mytypeid = typeid;
           
            // Needs the global showmarge switch plus either the login "Admin" or the user's
            // showmargeht right; e.g. showmarge true with login "Admin" gives true even without
            // the right, while showmarge false gives false for everyone.
            this.Showmargeht = mydbinit.showmarge && (mydbinit.CurrentUser.login=="Admin" ||  mydbinit.CurrentUserdroit.showmargeht);
            // Both flags are plain auto-properties, so the change is announced by hand for
            // bindings.
            this.RaisePropertyChanged(vm => vm.Showmargeht);
            
             // Unlike Showmargeht there is no "Admin" override here: an Admin without the
             // showmargettc right gets false.
             this.Showmargettc = mydbinit.showmarge && ( mydbinit.CurrentUserdroit.showmargettc);
            this.RaisePropertyChanged(vm => vm.Showmargettc);
        }

        public bool Showmargeht { get;  set; }
        public bool Showmargettc { get;  set; }
        /// <summary>
        /// Opens clonageView modally with a dictionary holding this order's id under "pcommande";
        /// when that window closes, the tab selection is reset and the entity reloaded. Errors from
        /// building or showing the window go to a DXMessageBox.
        /// </summary>
        [Command]
        public void Cloner(object obj) { 
        
            try
            {
                var frm = new clonageView(new Dictionary<string, object>((new Dictionary<string, object>() {
                {"pcommande",this.Entity.pcommandeid }
                })));
                // Inside this class WindowState names both a property and the enum type; C# binds
                // WindowState.Maximized to the System.Windows enum member.
                frm.WindowState = WindowState.Maximized;

                // Subscribed before ShowDialog, because the modal call does not return until the
                // window has closed.
                frm.Closed += (sender, e) =>
                {
                    this.myrefreshTab();

                };
                frm.ShowDialog();
            }
            catch (Exception ex)
            {

                DXMessageBox.Show("Erreur", ex.Message);
            }
        }
        /// <summary>
        /// Plain property with no notification of its own; writers raise the change themselves, as
        /// myrefreshTab does.
        /// </summary>
        public int SelectedIndex {

            get;set;        
        }
        /// <summary>
        /// Close handler for the clone window: moves the selection back to index 0, reloads the
        /// entity through myrefresh, then sets Loadeddetail to false after the reload rather than
        /// before.
        /// </summary>
        public void myrefreshTab()
        {
            
            SelectedIndex=0;
            this.RaisePropertyChanged(x=>x.SelectedIndex);
            this.myrefresh();
            Loadeddetail = false;

        }
        #endregion
        #region datelivraison
        DateTime? _Mydatelivraison;
        /// <summary>
        /// Nullable mirror of Entity.datelivraison; assigning null leaves the entity's date as it
        /// was, and SaveCore refuses to save while this is null.
        /// </summary>
        public DateTime? Mydatelivraison { get { return _Mydatelivraison; }
            set { _Mydatelivraison =value;
                this.RaisePropertyChanged(vm => vm.Mydatelivraison);
                if(value.HasValue) this.Entity.datelivraison = value.Value;
            } }


        #endregion
        protected override void OnParameterChanged(object parameter) {
            base.OnParameterChanged(parameter);
           
        }
        /// <summary>
        /// Reloads the current entity: calls the base OnEntitySaved with the current id and entity,
        /// then LoadEntityByKey with the same id. Failures are caught and dropped, so callers such
        /// as recalculsite and Rr_Closed see no error from here.
        /// </summary>
        public void myrefresh()
        {

            try
            {
                ancienmodeid = this.Mymodeid;
                base.OnEntitySaved(Entity.pcommandeid, Entity, false);

                base.LoadEntityByKey(Entity.pcommandeid);
                

            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Virtual so the DevExpress runtime subclass can notify on it; OnEntityChanged also raises
        /// it explicitly after setting the title.
        /// </summary>
        public virtual string TileEdit
        {
            get;
            set;
        }
        /// <summary>
        /// State id captured when the entity was loaded; SaveCore compares the chosen state's
        /// priorite with this one's.
        /// </summary>
        int initetatid;
        long ancienclientid;
        int anciensiteid;
     /// <summary>
     /// The setter writes Entity.siteid only for positive ids: setting 0 updates the view model but
     /// keeps the entity's site, and SaveCore then gives a new order mydbinit.mysite.siteid.
     /// </summary>
     public int Mysiteid
        {
            get
            { return this._Mysiteid; }
            set
            {
                if (this._Mysiteid == value)
                    return;
                this._Mysiteid = value;
                this.RaisePropertyChanged((System.Linq.Expressions.Expression<Func<pcommandeViewModel, int>>)(x => x.Mysiteid));
                if (this._Mysiteid>0)
                this.Entity.siteid = this.Mysiteid;
            }
        }


        /// <summary>
        /// Set in OnEntityChanged; true for an existing order that is transfere with totalqte above
        /// zero.
        /// </summary>
        public bool Nochangeclient{get; set; }
        bool _Mystate = true;

        /// <summary>
        /// Raises on every assignment, even of an unchanged value; OnEntityChanged sets it to
        /// IsNew(), so it reads true only for an unsaved order.
        /// </summary>
        public bool Mystate
        {
            get { return this._Mystate; }
            set
            {
                this._Mystate = value;
               
                this.RaisePropertyChanged(vm => vm.Mystate);

            }
        }

        /// <summary>
        /// Copied from mydbinit.showsitevente in OnEntityChanged.
        /// </summary>
        public bool Showsite { get; set; }
       

    #region prix / qt / ht

        /// <summary>
        /// Backing fields for the price trio; the relations kept by Mycalcul_prix are totalht = qte
        /// × ht and htunitaire = ht × qtebyunite.
        /// </summary>
        decimal _Myqte;
        decimal _Myhtunitaire;
        decimal _Myht;

        /// <summary>
        /// A changed value is written to Entity.qte and then totalht is recalculated from the
        /// current ht.
        /// </summary>
        public decimal Myqte
        {
            get { return this._Myqte; }
            set
            {
                if (this._Myqte != value)
                {
                    this._Myqte = value;
                    this.RaisePropertyChanged((System.Linq.Expressions.Expression<Func<pcommandeViewModel, decimal>>)(x => x.Myqte));
                  this.Entity.qte = value;
                    MychangePrix("qte");
                }
            }
        }
        /// <summary>
        /// A changed value goes to Entity.htunitaire and then ht is derived back from it by
        /// dividing by qtebyunite.
        /// </summary>
        public decimal Myhtunitaire
        {
            get { return this._Myhtunitaire; }
            set
            {
                if (this._Myhtunitaire != value)
                {
                    this._Myhtunitaire = value;
                    this.RaisePropertyChanged((System.Linq.Expressions.Expression<Func<pcommandeViewModel, decimal>>)(x => x.Myhtunitaire));
                    this.Entity.htunitaire = value;
                    MychangePrix("htunitaire");
                }
            }
        }
        /// <summary>
        /// A changed value goes to Entity.ht and then totalht and htunitaire are recomputed from
        /// it.
        /// </summary>
        public decimal Myht
        {
            get { return this._Myht; }
            set
            {
                if (this._Myht != value)
                {
                    this._Myht = value;
                    this.RaisePropertyChanged((System.Linq.Expressions.Expression<Func<pcommandeViewModel, decimal>>)(x => x.Myht));
                    this.Entity.ht = value;
                    MychangePrix("ht");
                }
            }
        }


        /// <summary>
        /// Re-entry guard: true while Mycalcul_prix or remplirprix assigns price properties, so the
        /// setters they call skip their own recalculation.
        /// </summary>
        bool IsLockedPrix;
        /// <summary>
        /// Entry point used by the price setters; mm names the field just changed, and exceptions
        /// from the recalculation are dropped.
        /// </summary>
        void MychangePrix(string mm)
        {
            try
            {
                if (IsLockedPrix) return;
                Mycalcul_prix(mm);
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Recomputes the other price fields from the one named by itemcode. For "qte" with qte 4
        /// and ht 2.5, totalht becomes 10; for "ht" with ht 3, qte 4 and qtebyunite 12, totalht
        /// becomes 12 and htunitaire 36.
        /// </summary>
        void Mycalcul_prix(string itemcode)
        {

            decimal qte = 0, Mypt = 0;
            try
            {
                // Set before the switch; the return statements inside the cases still pass through
                // finally, so the lock is always cleared.
                IsLockedPrix = true;
                switch (itemcode)
                {

                    // No zero check here: qte 0 simply gives totalht 0, and htunitaire is left
                    // alone.
                    case "qte":
                        qte =Myqte;
                        Mypt = Myht;
                        Mytotalht = qte * Mypt;
                        break;
                    case "ht":
                        qte =Myqte;
                        
                        // A zero or negative quantity stops the "ht" case before anything is
                        // derived, leaving only Entity.ht updated by the setter.
                        if (qte <= 0) return;
                        Mypt = Myht;
                        Mytotalht = qte * Mypt;
                        Myhtunitaire = Myht * Myqtebyunite;

                        break;
                    case "totalht":
                        qte =Myqte;

                        if (qte <= 0)
                            return;
                        else
                        {
                            // Division is reached only with qte above zero; e.g. totalht 20 and
                            // qte 4 give ht 5, and with qtebyunite 12 htunitaire becomes 60.
                            Mypt = Mytotalht/ qte;
                            Myht = Mypt;
                            Myhtunitaire = Myht * Myqtebyunite;
                        }
                        break;
                    case "htunitaire":
                        // Both guards keep the division defined and keep a zero htunitaire from
                        // wiping ht; e.g. htunitaire 36 and qtebyunite 12 give ht 3, and with qte
                        // 4 totalht 12.
                        if (Myqtebyunite <= 0)
                            return;
                        if (Myhtunitaire <= 0) return;
                        Myht = Myhtunitaire / Myqtebyunite;

                        Mytotalht =Myqte * Myht;
                        break;
                    // A new qtebyunite only rescales htunitaire; with ht 3 and qtebyunite 10 it
                    // becomes 30.
                    case "qtebyunite":
                        if (Myqtebyunite <= 0)
                            return;
                        Myhtunitaire = Myht * Myqtebyunite;

                        break;

                }



            }
            catch (Exception ex)
            {

            }
            finally
            {
                IsLockedPrix = false;
            }

        }
        #region produit

        /// <summary>
        /// For an unsaved order with a product chosen, finds the product in LookUpproduits and
        /// seeds ht from its ht_vente, qte 1 and totalht equal to ht, plus htunitaire when
        /// qtebyunite is positive. The lock is held throughout so these assignments do not run
        /// Mycalcul_prix; e.g. ht_vente 7.5 and qtebyunite 10 give totalht 7.5 and htunitaire 75.
        /// </summary>
        void remplirprix()
        {
            try
            {
                if (IsNew() && Myproduitid > 0)
                {
                    IsLockedPrix = true;
                    // Searches the lookup's loaded Entities; if no row matches, SelectedProduct is
                    // null, the next line throws, and the catch clears the lock.
                    SelectedProduct = this.LookUpproduits.Entities.Where(x => x.produitid == Myproduitid).FirstOrDefault();

                    Myht = SelectedProduct.ht_vente;
                    Myqte = 1;
                    Mytotalht = Myht;
                    if (Myqtebyunite>0) Myhtunitaire = Myht * Myqtebyunite;
                }
                // Cleared even when the condition above was false.
                IsLockedPrix = false;

            }
            catch (Exception ex)
            {
                IsLockedPrix = false;
            }
        }

        #endregion
        decimal _Mytotalht;
        /// <summary>
        /// Changes go to Entity.totalht and then back-compute ht and htunitaire through the
        /// "totalht" case.
        /// </summary>
        public decimal Mytotalht
        {
            get { return this._Mytotalht; }
            set
            {
                if (this._Mytotalht != value)
                {
                    this._Mytotalht = value;
                    this.RaisePropertyChanged((System.Linq.Expressions.Expression<Func<pcommandeViewModel, decimal>>)(x => x.Mytotalht));
                    Entity.totalht = value;
                    MychangePrix("totalht");
                }
            }
        }



        decimal _Myqteprod;
        /// <summary>
        /// Writes Entity.qteprod only; it takes no part in price recalculation.
        /// </summary>
        public decimal Myqteprod
        {
            get { return this._Myqteprod; }
            set
            {
                if (this._Myqteprod != value)
                {
                    this._Myqteprod = value;
                    this.RaisePropertyChanged((System.Linq.Expressions.Expression<Func<pcommandeViewModel, decimal>>)(x => x.Myqteprod));
                    this.Entity.qteprod = value;

                }
            }
        }

        decimal _Myqtebyunite;
        /// <summary>
        /// Changes go to Entity.qtebyunite and rescale htunitaire through the "qtebyunite" case.
        /// </summary>
        public decimal Myqtebyunite
        {
            get { return this._Myqtebyunite; }
            set
            {
                if (this._Myqtebyunite != value)
                {
                    this._Myqtebyunite = value;
                    this.RaisePropertyChanged((System.Linq.Expressions.Expression<Func<pcommandeViewModel, decimal>>)(x => x.Myqtebyunite));
                    this.Entity.qtebyunite = value;
                    MychangePrix("qtebyunite");
                }
            }
        }
        decimal _Myqtevente;
        /// <summary>
        /// Stored in Entity.nbrunite, which CreateDocument later hands to a new fichesuiveuse as
        /// Myqtevente.
        /// </summary>
        public decimal Myqtevente
        {
            get { return this._Myqtevente; }
            set
            {
                if (this._Myqtevente != value)
                {
                    this._Myqtevente = value;
                    this.RaisePropertyChanged((System.Linq.Expressions.Expression<Func<pcommandeViewModel, decimal>>)(x => x.Myqtevente));
                    this.Entity.nbrunite= value;
                }
            }
        }
        /// <summary>
        /// Flag for the view, set only in OnEntityChanged.
        /// </summary>
        public bool Nochangesite { get; set; }
        #endregion


        /// <summary>
        /// Copies the loaded entity into the mirrored properties and raises their change
        /// notifications. Because the mirrored setters also write to Entity, these assignments
        /// write the same values back, and the setters' side effects run too: Myclientid, for one,
        /// queries the client for its balances.
        /// </summary>
        protected override void OnEntityChanged() {
            base.OnEntityChanged();
            this.Mystate = IsNew();
            this.RaisePropertyChanged(vm => vm.Mystate);
            // Nothing is synchronised until the entity exists and has a primary key.
            if (Entity != null && Repository.HasPrimaryKey(Entity))
            {
                // e.g. an existing order with totalqte 5 locks the site for a user without the
                // "updatesitevente" right, while totalqte 0 leaves it editable.
                this.Nochangesite= !IsNew() && Entity.totalqte > 0 && !mydbinit.verifdroitbyname("updatesitevente");
                this.RaisePropertyChanged(vm => vm.Nochangesite);

                // The client stays editable unless the order is both transfere and has totalqte
                // above zero.
                this.Nochangeclient = !IsNew() && Entity.transfere && Entity.totalqte > 0;
                this.RaisePropertyChanged(vm => vm.Nochangeclient);
                if (this.IsNew()) {
                    this.TileEdit = "Nouveau Commande Client";
                }
                else
                {
                    // The delivery date is copied only for existing orders, so a new order keeps
                    // whatever Mydatelivraison held, null in a fresh view model, until one is
                    // picked.
                    this.TileEdit = "Commande Client N° " + this.Entity.pcommandenumero.ToString();
                    Mydatelivraison = Entity.datelivraison;
                    this.RaisePropertyChanged(vm => vm.Mydatelivraison);

                }
                this.RaisePropertyChanged(vm => vm.TileEdit);
                this.Showsite = mydbinit.showsitevente;
                // Runs the Myclientid setter, which reads the client's solde and echeance.
                this.Myclientid = this.Entity.clientid;
                this.RaisePropertyChanged(vm => vm.Myclientid);
                this.Myproduitid = this.Entity.produitid;
                this.RaisePropertyChanged(vm => vm.Myproduitid);
                
                this.Mymodeid = this.Entity.modepieceid;
                this.RaisePropertyChanged(vm => vm.Mymodeid);
                this.Myetatid = this.Entity.etatpcommandeid;
                this.RaisePropertyChanged(vm => vm.Myetatid);
                this.Mysiteid = this.Entity.siteid;
                this.RaisePropertyChanged(vm => vm.Mysiteid);
                
                this.Myuniteventeid = this.Entity.uniteventeid;
                this.RaisePropertyChanged(vm => vm.Myuniteventeid);
                // Snapshots are taken after the assignments above, so they reflect the loaded
                // entity.
                initetatid = Myetatid;

                ancienmodeid = Mymodeid;
                ancienclientid = Myclientid;
                anciensiteid = Mysiteid;
                
                this.Mydescription = this.Entity.description;
                this.RaisePropertyChanged(vm => vm.Mydescription);

                this.Mychauffeurid = this.Entity.chauffeurid;
                this.RaisePropertyChanged(vm => vm.Mychauffeurid);
                this.Myvehiculeid = this.Entity.vehiculeid;
                this.RaisePropertyChanged(vm => vm.Myvehiculeid);

                this.Mymodalitereglementid = this.Entity.modalitereglementid;
                this.RaisePropertyChanged(vm => vm.Mymodalitereglementid);
                
                // Any employee the client setter filled in above is replaced here by the entity's
                // own employee, or cleared when it has none.
                if (this.Entity.employeeid.HasValue)
                {
                    {
                        this.Myemployeeid = this.Entity.employeeid.Value;
                        this.RaisePropertyChanged(vm => vm.Myemployeeid);
                    }
                }
                else
                {
                    this.Myemployeeid = null;
                    this.RaisePropertyChanged(vm => vm.Myemployeeid);
                }
                if (this.Entity.clientcommissionid.HasValue)
                {
                   
                        this.Myclientcommissionid = this.Entity.clientcommissionid.Value;
                        this.RaisePropertyChanged(vm => vm.Myclientcommissionid);
                   
                }
                else
                {
                    this.Myclientcommissionid = null;
                    this.RaisePropertyChanged(vm => vm.Myclientcommissionid);
                }

                // Without a value on the entity, Mymodelivraisonid keeps its previous value.
                if (Entity.modelivraisonid.HasValue)
                {
                    Mymodelivraisonid = Entity.modelivraisonid.Value;

                  }
                this.RaisePropertyChanged(vm => vm.Mymodelivraisonid);
            }
        }

       
        List<site> _Lookupsite;
        /// <summary>
        /// Loaded from mycontext once, and only after Entity is set; before that the getter returns
        /// null and a later read fills it.
        /// </summary>
        public List<site> Lookupsite
        {
            get
            {
                if (Entity != null) if (_Lookupsite == null) _Lookupsite = mycontext.sites.ToList();
                return _Lookupsite;
            }
            set
            {
                if (_Lookupsite == value) return;

                _Lookupsite = value;
                this.RaisePropertyChanged(x => x.Lookupsite);

            }
        }

        /// <summary>
        /// Reloads the entity through myrefresh; errors are shown in a DXMessageBox.
        /// </summary>
        public void recalculsite() { 
        try
            {
                this.myrefresh();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Same reload; errors are dropped.
        /// </summary>
        private void recalcultarif()
        {
            try
            {
                this.myrefresh();
            }
            catch (Exception ex)
            {

            }
        }
        int? _Myuniteventeid;
        /// <summary>
        /// Writes Entity.uniteventeid, with null allowed.
        /// </summary>
        public int? Myuniteventeid
        {
            get { return this._Myuniteventeid; }
            set
            {
                if (this._Myuniteventeid != value)
                {
                    this._Myuniteventeid = value;
                    this.RaisePropertyChanged((System.Linq.Expressions.Expression<Func<pcommandeViewModel, int?>>)(x => x.Myuniteventeid));
                    this.Entity.uniteventeid = value;

                }
            }
        }

        ObservableCollection<unitevente> _Lookupunitevente;
        /// <summary>
        /// Filled once from a no-tracking query and cached; if the query throws, the getter returns
        /// null and the next read tries again. The setter raises the change even when the same
        /// collection is assigned.
        /// </summary>
        public ObservableCollection<unitevente> Lookupunitevente
        {
            get
            {
                try
                {
                    if (_Lookupunitevente != null) return _Lookupunitevente;

                    _Lookupunitevente = new ObservableCollection<unitevente>(mycontext
                  .uniteventes.AsNoTracking());
                    return _Lookupunitevente;


                }
                catch (Exception ex)
                {

                }
                return null;
            }
            set
            {

                _Lookupunitevente = value;

                this.RaisePropertyChanged((System.Linq.Expressions.Expression<Func<pcommandeViewModel, ObservableCollection<unitevente>>>)(x => x.Lookupunitevente));

            }
        }

        /// <summary>
        /// Sets Entity to null and back to the same instance so bindings on Entity see a change,
        /// then raises change notification for all properties.
        /// </summary>
        private void ChildViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var mya = Entity;
            Entity = null;
            Entity = mya;
            this.RaisePropertiesChanged();

        }

        /// <summary>
        /// Lookup over the unit of work's employees, built by the DevExpress lookup helper, which
        /// keys it by this property's expression.
        /// </summary>
        public IEntitiesViewModel<employee> Lookupemployees
        {
            get
            {
                return this.GetLookUpEntitiesViewModel(x => x.Lookupemployees, x => x.employees);
            }
        }

        employee selectedemployee;
        /// <summary>
        /// SaveCore copies its employeeid into Entity when one is selected.
        /// </summary>
        public employee Selectedemployee
        {
            get { return selectedemployee; }
            set
            {
                if (selectedemployee == value) return;
                selectedemployee = value;
                this.RaisePropertyChanged((System.Linq.Expressions.Expression<Func<pcommandeViewModel, employee>>)(x => x.Selectedemployee));

            }
        }
        public IEntitiesViewModel<devise> Lookupdevises
        {
            get
            {
                return this.GetLookUpEntitiesViewModel(x => x.Lookupdevises, x => x.devises);
            }
        }
        devise selecteddevise;

        /// <summary>
        /// SaveCore reads it only as a test: when none is selected and a client is, the client's
        /// deviseid goes to Entity.deviseid.
        /// </summary>
        public devise Selecteddevise
        {
            get { return selecteddevise; }
            set
            {
                if (selecteddevise == value) return;
                selecteddevise = value;
                this.RaisePropertyChanged((System.Linq.Expressions.Expression<Func<pcommandeViewModel, devise>>)(x => x.Selecteddevise));

            }
        }
        #region MyList

        /// <summary>
        /// Completes and validates the entity before the base save, in order: delivery date, client
        /// limits for new orders, state-change rights for existing ones, copying the selections,
        /// then site, user and number for new orders. A refused check shows a message and returns
        /// false; an exception is shown and also returns false.
        /// </summary>
        protected override bool SaveCore()
        {
            try
            {
                if (!Mydatelivraison.HasValue)
                {
                    DXMessageBox.Show("Erreur : Date Livraison Vide ");
                    return false;
                }
                else
                {
                    Entity.datelivraison = Mydatelivraison.Value;

                }
                // Limits are checked only for new orders with a client selected, and a limit of 0
                // disables its check. E.g. plafonsolde 1000 with solde 1000 refuses the save,
                // while solde 999 passes.
                if (this.IsNew() && Selectedclient!=null) 
                {
                    if(Selectedclient.clientid != Myclientid)
                    {
                        // Reselects the client matching Myclientid when the two disagree; if none
                        // matches, Selectedclient becomes null and the next check throws into the
                        // outer catch.
                        Selectedclient = this.LookUpclients.Entities.Where(x => x.clientid == Myclientid).FirstOrDefault();
                        
                    }
                    if (Selectedclient.plafonsolde > 0 && Selectedclient.solde >= Selectedclient.plafonsolde)
                    {
                        DXMessageBox.Show(string.Format("Operation Réfusé, Plafon Solde = {0}", Selectedclient.plafonsolde.ToString("### ##0.000")));
                        return false;
                    }
                    if (Selectedclient.plafonecheance > 0 && Selectedclient.echeance>= Selectedclient.plafonecheance)
                    {
                        DXMessageBox.Show(string.Format("Operation Réfusé, Plafon Echéance = {0}", Selectedclient.plafonecheance.ToString("### ##0.000")));
                        return false;
                    }
                }
                // For existing orders a non-Admin may not pick a state whose priorite is below the
                // loaded state's, and must also appear in the chosen state's userlist; the login
                // "Admin" skips both. E.g. loaded priorite 3 and chosen 2 refuses; chosen 3 with
                // userlist "4;9" and userid 9 passes.
                if (!IsNew())
                {
                    var admin = mydbinit.CurrentUser.login=="Admin";
                    if (!admin)
                    {
                        var etatinitial = LookUpetat.Where(x => x.etatpcommandeid == this.initetatid).FirstOrDefault();
                        if (Selectedetat.priorite < etatinitial.priorite)
                        {
                            DXMessageBox.Show("Erreur : Etat Commande non valide Probleme priorité ave facilite de commandfe et driver !");
                            return false;
                        }
                        // Entries are compared whole after splitting on ';', so userid 1 does not
                        // match "12;7"; an empty userlist grants nothing, so a non-Admin save is
                        // then refused.
                        if (!string.IsNullOrEmpty(Selectedetat.userlist) && Selectedetat.userlist.Split(';').Contains(mydbinit.userid.ToString()))
                        {
                            admin = true;
                        }

                    }
                    if (!admin)
                    {
                        DXMessageBox.Show("Erreur : Etat Commande non autorisé !");
                        return false;
                    }
                }

                // Selections override the ids written earlier by the My setters, but only when
                // they are set.
                if (Selectedclient != null) Entity.clientid = Selectedclient.clientid;
                if (Selectedemployee != null) Entity.employeeid = Selectedemployee.employeeid;
                if (Selectedetat != null) Entity.etatpcommandeid = Selectedetat.etatpcommandeid;
                if (Selectedmode != null) Entity.modepieceid = Selectedmode.modepieceid;
                if (Selecteddevise == null && Selectedclient != null)
                {
                    if (Selectedclient.deviseid.HasValue) Entity.deviseid = Selectedclient.deviseid.Value;

                }

                // The number comes from pcommande.Getnumber over a no-tracking query of
                // pcommandes, for the order's year and site; it runs after the site fallback so
                // the number uses the final siteid.
                if (this.IsNew())
                {
                    if(Mysiteid<=0)Entity.siteid = mydbinit.mysite.siteid;
                    Entity.userid = mydbinit.userid;
                    Entity.pcommandenumero = pcommande.Getnumber(mycontext.pcommandes.AsNoTracking(), Entity.pcommandedate.Year,Entity.siteid);
                }

                // The base SaveCore does the actual persistence.
                return base.SaveCore();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Sets Loadedcommande to true on every path, new order or existing.
        /// </summary>
        [Command]
        public void ViewLoaded()
        {
            try
            {
                if (!IsNew())
                {
                    Loadedcommande = true;
                    return;

                }
            }
            catch (Exception ex)
            {

            }
            Loadedcommande = true;
        }
        /// <summary>
        /// Load flags for the view: Loadedcommande is set by ViewLoaded and Loadeddetail is reset
        /// by myrefreshTab.
        /// </summary>
        public bool Loadeddetail { get; set; }
        public bool Loadedcommande { get; set; }
        bool Loadednote { get; set; }
        public bool Loadedpiece { get; set; }
        bool Loadedreglement { get; set; }
        /// <summary>
        /// Frame handed over by the view through LoadFram; a non-Frame argument leaves it null
        /// because of the as cast.
        /// </summary>
        Frame myfram;
        [Command]
        public void LoadFram(object obj) {
            try
            {
                if (obj != null)
                {myfram = obj as Frame;
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Same for the second frame, through LoadFramreclamation.
        /// </summary>
        Frame myframreclamation;
        [Command]
        public void LoadFramreclamation(object obj)
        {
            try
            {
                if (obj != null)
                {
                    myframreclamation = obj as Frame;
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        #endregion
        #region etat

        int myetatid;

        /// <summary>
        /// Writes Entity.etatpcommandeid; SaveCore replaces it with Selectedetat's id when a state
        /// is selected.
        /// </summary>
        public int Myetatid
        {
            get { return this.myetatid; }
            set
            {
                if (this.myetatid == value)
                    return;
                this.myetatid = value;
                this.RaisePropertyChanged((System.Linq.Expressions.Expression<Func<pcommandeViewModel, int>>)(x => x.Myetatid));
                this.Entity.etatpcommandeid = Myetatid;

            }
        }
        #endregion
        #region mydescription
        string mydescription;



        /// <summary>
        /// Raises and writes Entity.description on every assignment, even of an unchanged value.
        /// </summary>
        public string Mydescription
        {
            get { return this.mydescription; }
            set
            {
                if (mydescription != value)
                {
                    mydescription = value;
                }
                this.RaisePropertyChanged((System.Linq.Expressions.Expression<Func<pcommandeViewModel, string>>)(x => x.Mydescription));
                this.Entity.description = this.Mydescription;

            }
        }



        #endregion
        #region choix complete
        int mymodeid;
        /// <summary>
        /// Mode id recorded in OnEntityChanged and again in myrefresh before a reload.
        /// </summary>
        int ancienmodeid;

        public int Mymodeid
        {
            get { return mymodeid; }
            set
            {
                if (mymodeid == value) return;
                mymodeid = value;
                this.RaisePropertyChanged((System.Linq.Expressions.Expression<Func<pcommandeViewModel, int>>)(x => x.Mymodeid));
                this.Entity.modepieceid = Mymodeid;

            }
        }
        #endregion

        #region livraison

        int mymodelivraisonid;
        /// <summary>
        /// The int is assigned to Entity.modelivraisonid, so 0 is written as 0, not as null.
        /// </summary>
        public int Mymodelivraisonid
        {
            get { return mymodelivraisonid; }
            set
            {
                if (mymodelivraisonid == value) return;
                mymodelivraisonid = value;
                this.RaisePropertyChanged((System.Linq.Expressions.Expression<Func<pcommandeViewModel, int>>)(x => x.Mymodelivraisonid));
                this.Entity.modelivraisonid = Mymodelivraisonid;

            }
        }


        modelivraison selectedmodelivraison;
        public modelivraison Selectedmodelivraison
        {
            get { return selectedmodelivraison; }
            set
            {
                if (selectedmodelivraison == value) return;
                selectedmodelivraison = value;
                this.RaisePropertyChanged((System.Linq.Expressions.Expression<Func<pcommandeViewModel, modelivraison>>)(x => x.Selectedmodelivraison));

            }
        }

        #endregion
        #region commission client
        /// <summary>
        /// Starts at 0 rather than null; OnEntityChanged replaces it with the entity's value or
        /// null.
        /// </summary>
        long? myclientcommissionid = 0;
        public long? Myclientcommissionid
        {
            get { return myclientcommissionid; }
            set
            {
                if (myclientcommissionid == value) return;
                myclientcommissionid = value;
                this.RaisePropertyChanged((System.Linq.Expressions.Expression<Func<pcommandeViewModel, long?>>)(x => x.Myclientcommissionid));
                this.Entity.clientcommissionid = Myclientcommissionid;

            }
        }


        #endregion
        /// <summary>
        /// Nullable id written straight to Entity.vehiculeid; clearing it stores null, and the
        /// chauffeur and payment-term ids below work the same way.
        /// </summary>
        int? myvehiculeid;
        public int? Myvehiculeid
        {
            get { return myvehiculeid; }
            set
            {
                if (myvehiculeid == value) return;
                myvehiculeid = value;
                this.RaisePropertyChanged((System.Linq.Expressions.Expression<Func<pcommandeViewModel, int?>>)(x => x.Myvehiculeid));
                this.Entity.vehiculeid = Myvehiculeid;

            }
        }
        int? mychauffeurid;
        public int? Mychauffeurid
        {
            get { return mychauffeurid; }
            set
            {
                if (mychauffeurid == value) return;
                mychauffeurid = value;
                this.RaisePropertyChanged((System.Linq.Expressions.Expression<Func<pcommandeViewModel, int?>>)(x => x.Mychauffeurid));
                this.Entity.chauffeurid = Mychauffeurid;

            }
        }
        int? mymodalitereglementid;
        public int? Mymodalitereglementid
        {
            get { return mymodalitereglementid; }
            set
            {
                if (mymodalitereglementid == value) return;
                mymodalitereglementid = value;
                this.RaisePropertyChanged((System.Linq.Expressions.Expression<Func<pcommandeViewModel, int?>>)(x => x.Mymodalitereglementid));
                this.Entity.modalitereglementid = Mymodalitereglementid;

            }
        }
        /// <summary>
        /// Cached on first read from a no-tracking query, whether or not Entity is loaded.
        /// </summary>
        List<modalitereglement> _Lookupmodalitereglements;
        public List<modalitereglement> Lookupmodalitereglements
        {
            get
            {
                if (_Lookupmodalitereglements == null) _Lookupmodalitereglements = mycontext.modalitereglements.AsNoTracking().ToList();

                return _Lookupmodalitereglements;
            }
            set
            {
                if (_Lookupmodalitereglements == value) return;

                _Lookupmodalitereglements = value;
                this.RaisePropertyChanged((System.Linq.Expressions.Expression<Func<pcommandeViewModel, List<modalitereglement>>>)(x => x.Lookupmodalitereglements));

            }
        }
        /// <summary>
        /// Same caching for vehicules.
        /// </summary>
        List<vehicule> _Lookupvehicules;
        public List<vehicule> Lookupvehicules
        {
            get
            {
                if (_Lookupvehicules == null) _Lookupvehicules = mycontext.vehicules.AsNoTracking().ToList();

                return _Lookupvehicules;
            }
            set
            {
                if (_Lookupvehicules == value) return;

                _Lookupvehicules = value;
                this.RaisePropertyChanged((System.Linq.Expressions.Expression<Func<pcommandeViewModel, List<vehicule>>>)(x => x.Lookupvehicules));

            }
        }
        #region techniciens
        /// <summary>
        /// Starts at 0, which counts as a value: the client setters only fill the employee while it
        /// is null, so this default holds until OnEntityChanged copies the entity's employee or
        /// null.
        /// </summary>
        int? myemployeeid = 0;

        /// <summary>
        /// For a saved order not yet transfere, opens a mastertransfert window whose
        /// masterfactViewModel receives the parameters below with typetransfertid 2; closing it
        /// reloads this entity through Rr_Closed.
        /// </summary>
        private void createbl() {
            try
            {
                if (IsNew()) return;
                if (Entity.transfere) return;
                var fenetre = new Views.mastertransfert();
                var tr = new masterfactViewModel(fenetre);
                tr.getparams(new Dictionary<string, object>((new Dictionary<string, object>() {
                {"typeid",1 },
                    {"typetransfertid",2 },
                    {"documentid",this.Entity.pcommandeid},
                    {"modeid",this.Entity.modepieceid },
                    {"siteid",this.Entity.siteid },
                {"Mytitle","Transfert Bon de commande N° : " +this.Entity.pcommandenumero.ToString() + " ---> BL" }
                })));
                fenetre.DataContext = tr;
                fenetre.Closed += new EventHandler( Rr_Closed);
                   fenetre.ShowDialog();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Reloads after a transfer window closes; errors are dropped.
        /// </summary>
        private void Rr_Closed(object sender, EventArgs e)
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
        /// Same as createbl but with typetransfertid 3 and a title ending in "Facture"; database
        /// exceptions show their HResult in the caption.
        /// </summary>
        private void createfacture() {
            try
            {
                if (IsNew()) return;
                if (Entity.transfere) return;
                var fenetre = new Views.mastertransfert();
                var tr = new masterfactViewModel(fenetre);
                tr.getparams(new Dictionary<string, object>((new Dictionary<string, object>() {
                {"typeid",1 },
                 {"typetransfertid",3 },
                {"documentid",this.Entity.pcommandeid},
                {"modeid",this.Entity.modepieceid },
                {"siteid",this.Entity.siteid },
                {"Mytitle","Transfert Bon de commande N° : " +this.Entity.pcommandenumero.ToString() + " ---> Facture" }
                })));
                fenetre.DataContext = tr;
                fenetre.Closed += new EventHandler(Rr_Closed);
                fenetre.ShowDialog();;
            }
            catch (DbException ex)
            {
                MessageBox.Show(ex.Message, "Erreur: " + ex.HResult, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        /// <summary>
        /// Dispatches on the string parameter, "bl" or "facture"; any other value or null does
        /// nothing, as do unsaved or transfere orders.
        /// </summary>
        [Command]
        public virtual void Transfert(object parameter)
        {

            try
            {
                if (IsNew()) return;
                if (Entity.transfere) return;
                if (parameter != null)
                {
                    switch (parameter as String)
                    {
                        case "bl": createbl();
                            break;
                        case "facture": createfacture();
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
        /// Set and notified by the Selectedclient setter; distinct from MySolde and MyEcheance,
        /// which the Myclientid setter fills from the database.
        /// </summary>
        public decimal Mysolde { get; set; }
        public decimal Myecheance { get; set; }
        /// <summary>
        /// Writes Entity.employeeid; null stores null.
        /// </summary>
        public int? Myemployeeid
        {
            get { return myemployeeid; }
            set
            {
                if (myemployeeid == value) return;
                myemployeeid = value;
                this.RaisePropertyChanged((System.Linq.Expressions.Expression<Func<pcommandeViewModel, int?>>)(x => x.Myemployeeid));
                this.Entity.employeeid = Myemployeeid;

            }
        }
        #endregion
        #region MySolde

        decimal _MySolde;
        /// <summary>
        /// Filled by the Myclientid setter from a no-tracking client read.
        /// </summary>
        public decimal MySolde
        {
            get { return this._MySolde; }
            set
            {
                if (this._MySolde == value)
                    return;
                this._MySolde = value;
                this.RaisePropertyChanged((System.Linq.Expressions.Expression<Func<pcommandeViewModel, decimal>>)(x => x.MySolde));
            }
        }


        #endregion

        #region MyEcheance

        decimal _MyEcheance;
        public decimal MyEcheance
        {
            get { return this._MyEcheance; }
            set
            {
                if (this._MyEcheance == value)
                    return;
                this._MyEcheance = value;
                this.RaisePropertyChanged((System.Linq.Expressions.Expression<Func<pcommandeViewModel, decimal>>)(x => x.MyEcheance));
            }
        }


        #endregion


        #region clients

        long myclientid;
        /// <summary>
        /// Writes Entity.clientid, then reads the client without tracking to show its solde and
        /// echeance; for a new order with no employee, the client's employee is taken. Ids of 0 or
        /// below skip the read, and read errors are dropped.
        /// </summary>
        public long Myclientid
        {
            get { return this.myclientid; }
            set
            {
                if (this.myclientid == value)
                    return;
                this.myclientid = value;
                this.RaisePropertyChanged((System.Linq.Expressions.Expression<Func<pcommandeViewModel, long>>)(x => x.Myclientid));
                this.Entity.clientid = this.Myclientid;
                
                try
                {
                    if (this.Myclientid >0)
                    {
                        var deff = mycontext.clients.AsNoTracking().Where(x => x.clientid == this.Myclientid).FirstOrDefault();
                        if (deff != null)
                        {
                            MySolde = deff.solde;
                            this.RaisePropertyChanged((System.Linq.Expressions.Expression<Func<pcommandeViewModel, decimal>>)(x => x.MySolde));
                            MyEcheance = deff.echeance;

                            this.RaisePropertyChanged((System.Linq.Expressions.Expression<Func<pcommandeViewModel, decimal>>)(x => x.MyEcheance));
                            if (IsNew())
                            {
                                if (!Myemployeeid.HasValue)
                                {
                                    if (deff.employeeid.HasValue)
                                    {
                                        this.Myemployeeid = deff.employeeid.Value;
                                        this.RaisePropertyChanged(x => x.Myemployeeid);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {

                }
            }
        }
        object selectedclient2;

        /// <summary>
        /// Receives rows from a DevExpress asynchronous source as thread-safe proxies and unwraps
        /// OriginalRow into Selectedclient. Any non-null value must be that proxy type, since the
        /// cast is direct; a proxy with no OriginalRow clears the selection.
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
                this.RaisePropertyChanged((System.Linq.Expressions.Expression<Func<pcommandeViewModel, object>>)(x => x.Selectedclient2));

                if (value != null)
                {
                    var kk = (DevExpress.Data.Async.Helpers.ReadonlyThreadSafeProxyForObjectFromAnotherThread)value;
                    if (kk.OriginalRow != null)
                    {
                        this.Selectedclient = (client)kk.OriginalRow;

                    }
                    else
                    {
                        this.Selectedclient = null;
                    }
                }
                else if (Selectedclient != value)
                {
                    this.Selectedclient = null;
                }

            }
        }

        client selectedclient;
        /// <summary>
        /// Choosing a client copies its solde and echeance into Mysolde and Myecheance and, for a
        /// new order, defaults the employee (only while none is set) and the mode from the client's
        /// modepieceid.
        /// </summary>
        public client Selectedclient
        {
            get { return selectedclient; }
            set
            {
                if (selectedclient == value) return;
                selectedclient = value;
                this.RaisePropertyChanged((System.Linq.Expressions.Expression<Func<pcommandeViewModel, client>>)(x => x.Selectedclient));
                if (Selectedclient != null)
                {
                    Mysolde = Selectedclient.solde;
                    Myecheance = Selectedclient.echeance;
                    if (this.IsNew())
                    {
                        if (!Myemployeeid.HasValue)
                        {
                            if (Selectedclient.employeeid.HasValue)
                            {
                                this.Myemployeeid = Selectedclient.employeeid.Value;
                                this.RaisePropertyChanged(x => x.Myemployeeid);
                            }
                        }
                    }
                }
                // Raised even when the client was cleared; the previous figures then stay
                // displayed.
                this.RaisePropertyChanged((System.Linq.Expressions.Expression<Func<pcommandeViewModel, decimal>>)(x => x.Mysolde));

                this.RaisePropertyChanged((System.Linq.Expressions.Expression<Func<pcommandeViewModel, decimal>>)(x => x.Myecheance));
                if (this.IsNew() && Selectedclient != null)
                {
                    if (Selectedclient.modepieceid.HasValue)
                    {
                        this.Mymodeid = Selectedclient.modepieceid.Value;

                        this.RaisePropertyChanged((System.Linq.Expressions.Expression<Func<pcommandeViewModel, int>>)(x => x.Mymodeid));
                    }
                }
            }
        }

      

        #endregion

        modepiece selectedmode;
        defaultconfig selectedcondition;
        etatpcommande selectedetat;

        public modepiece Selectedmode
        {
            get { return selectedmode; }
            set
            {
                if (selectedmode == value) return;
                selectedmode = value;
                this.RaisePropertyChanged((System.Linq.Expressions.Expression<Func<pcommandeViewModel, modepiece>>)(x => x.Selectedmode));
            }
        }


        public defaultconfig Selectedcondition
        {
            get { return selectedcondition; }
            set
            {
                if (selectedcondition == value) return;
                selectedcondition = value;
                this.RaisePropertyChanged((System.Linq.Expressions.Expression<Func<pcommandeViewModel, defaultconfig>>)(x => x.Selectedcondition));
            }
        }

        /// <summary>
        /// SaveCore checks its priorite and userlist and copies its id into Entity.
        /// </summary>
        public etatpcommande Selectedetat
        {
            get { return selectedetat; }
            set
            {
                if (selectedetat == value) return;
                selectedetat = value;
                this.RaisePropertyChanged((System.Linq.Expressions.Expression<Func<pcommandeViewModel, etatpcommande>>)(x => x.Selectedetat));
            }
        }

        public IEntitiesViewModel<modelivraison> Lookupmodelivraison
        {
            get
            {
                return this.GetLookUpEntitiesViewModel(x => x.Lookupmodelivraison, x => x.modelivraisons);
            }
        }
        /// <summary>
        /// Rows are shaped through defaultconfig.GetInfo before display.
        /// </summary>
        public IEntitiesViewModel<defaultconfig> Lookupcondition
        {
            get
            {
                return this.GetLookUpEntitiesViewModel(x => x.Lookupcondition, x => x.defaultconfigs, query => defaultconfig.GetInfo(query));
            }
        }

        public IEntitiesViewModel<modepiece> Lookupmode
        {
            get
            {
                return this.GetLookUpEntitiesViewModel(x => x.Lookupmode, x => x.modepieces);
            }
        }
        ObservableCollection<etatpcommande> _LookUpetat;
        /// <summary>
        /// Cached no-tracking states; SaveCore looks up the loaded state here to compare priorite.
        /// </summary>
        public ObservableCollection<etatpcommande> LookUpetat
        {
            get
            {
                if (_LookUpetat == null) _LookUpetat = new ObservableCollection<etatpcommande>(mycontext.etatpcommandes.AsNoTracking());
                return _LookUpetat;
            }


            set
            {
                _LookUpetat = value;
                this.RaisePropertyChanged((System.Linq.Expressions.Expression<Func<pcommandeViewModel, ObservableCollection<etatpcommande>>>)(x => x.LookUpetat));
            }
        }

        #region produit
        produit selectedProduct;
        /// <summary>
        /// Raises on every assignment, even of the same product.
        /// </summary>
        public produit SelectedProduct
        {
            get
            {

                return selectedProduct;
            }
            set
            {
                if (selectedProduct != value)
                {
                    selectedProduct = value;
                }
                this.RaisePropertyChanged((System.Linq.Expressions.Expression<Func<pcommandeViewModel, produit>>)(x => x.SelectedProduct));
            }
        }

        long _Myproduitid;
        /// <summary>
        /// Writes Entity.produitid; remplirprix uses it to find the product.
        /// </summary>
        public long Myproduitid
        {
            get { return this._Myproduitid; }
            set
            {
                if (this._Myproduitid == value)
                    return;
                this._Myproduitid = value;
                this.RaisePropertyChanged((System.Linq.Expressions.Expression<Func<pcommandeViewModel, long>>)(x => x.Myproduitid));
                this.Entity.produitid = this.Myproduitid;
            }
        }



        #endregion


        #region get
        /// <summary>
        /// Client rows come through client.GetclientInfo sorted by name length, so "Ali" is listed
        /// before "Benali".
        /// </summary>
        public IEntitiesViewModel<client> LookUpclients
        {
            get
            {
                return this.GetLookUpEntitiesViewModel(x => x.LookUpclients, x => x.clients,

                    x => client.GetclientInfo(x).OrderBy(v => v.nom.Length));
            }
        }

        /// <summary>
        /// Product rows are limited by produit.GetProduitInfo4 with typeproduitid.
        /// </summary>
        public IEntitiesViewModel<produit> LookUpproduits
        {
            get
            {
                return this.GetLookUpEntitiesViewModel(x => x.LookUpproduits, x => x.produits,
                    query => produit.GetProduitInfo4(query,typeproduitid)
                    );
            }
        }
      
        /// <summary>
        /// Opens a related document chosen by a string argument: "produit" and "client" add new
        /// tabs parented to this view model, "pcommande" replaces this window with a new order
        /// dialog, and "fichesuiveuse" opens the sheet linked to this order. "next" and "previous"
        /// do nothing, and errors go to a MessageBox.
        /// </summary>
        public void CreateDocument(object arg)
        {


            try
            {
                var typename = "produitViewNew";
                ViewModelInitInfo initinfo = new ViewModelInitInfo
                { UnitOfWorkPolicy = UnitOfWorkPolicy.ReuseCurrentOrCreateNew, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                switch (arg as string)
                {

                    case ("next"):
                        break;
                    case ("previous"):
                        break;
                    case ("produit"):


                        initinfo = new ViewModelInitInfo
                        { UnitOfWorkPolicy = UnitOfWorkPolicy.ReuseCurrentOrCreateNew, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                        // The tab id is the prefix plus today's long date string, so it stays the
                        // same for the whole day.
                        typename = "produitViewNew" + DateTime.Now.ToLongDateString();
                        ProduitViewModel uu = ProduitViewModel.Create(null, initinfo, typename, null, 1, false);

                        uu.ParentViewModel = this;
                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new produitView(0) { DataContext = uu }, "Nouveau Produit", typename, null));

                        break;

                    case ("client"):





                        initinfo = new ViewModelInitInfo
                        { UnitOfWorkPolicy = UnitOfWorkPolicy.ReuseCurrentOrCreateNew, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                        typename = "clientViewNew" + DateTime.Now.ToLongDateString();
                        clientViewModel ff = clientViewModel.Create(null, initinfo, typename);
                        ff.ParentViewModel = this;
                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new clientView(0) { DataContext = ff }, "Nouveau Client", typename, null));

                        break;
                    case ("pcommande"):
                        MyClose();

                        initinfo = new ViewModelInitInfo
                        { UnitOfWorkPolicy = UnitOfWorkPolicy.ReuseCurrentOrCreateNew, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                        typename = "pcommandeViewNew" + DateTime.Now.ToLongDateString();
                        // Arguments map to parameter, docid and typeid, so the new order keeps
                        // this one's type id.
                        var ny = pcommandeViewModel.Create(null, initinfo, typename,this.Mytypeid);

                        ny.ParentViewModel = this;
                        var frm = new pcommandeView(ny);
                        this.Close();
                        frm.ShowDialog();
                        break;
                    case ("fichesuiveuse"):


                        // An unsaved order has no id to link, so nothing opens.
                        if (this.IsNew()) return;

                        MyClose();
                        var d = Entity.pcommandeid;
                        // Looks for a sheet whose detccid equals this order's pcommandeid.
                        var qq = mycontext.fichesuiveuses.AsNoTracking().Where(x => x.detccid == d).FirstOrDefault();
                        // No sheet yet: a new one is prefilled with client, order, product, qte,
                        // nbrunite and sale unit from this order.
                        if (qq == null)
                        {
                            typename = "fichesuiveuseView";
                            fichesuiveuseViewModel pq = fichesuiveuseViewModel.Create(null, initinfo, typename, Myclientid, d);

                            pq.ParentViewModel = this;
                            pq.Myclientid = Myclientid;
                            pq.Mypcommandeid = Entity.pcommandeid;
                            pq.Myproduitid = Entity.produitid;
                            pq.Myqte = Entity.qte;
                            pq.Myqtevente = Entity.nbrunite;
                            pq.Myuniteventeid = Entity.uniteventeid;
                            DevAVDbViewModel.DefaultMenu.RemoveByid(typename);
                            DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new fichesuiveuseView()
                            { DataContext = pq }, "Nouveau Fiche Suiveuse", typename, null));
                        }
                        else
                        {
                            // Existing sheet: its tab id carries fichesuiveuseid and its title
                            // carries fichesuiveusenumero.
                            typename = string.Format("fichesuiveuse {0}", qq.fichesuiveuseid);
                            fichesuiveuseViewModel wr = fichesuiveuseViewModel.Create(null, initinfo, typename, Myclientid, d);

                            wr.ParentViewModel = this;
                            DevAVDbViewModel.DefaultMenu.RemoveByid(typename);
                            DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new fichesuiveuseView()
                            { DataContext = wr }, string.Format("Fiche Suiveuse {0}", qq.fichesuiveusenumero), typename, null));

                        }




                        break;






                }




            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
        }
        [Command]
        public void createNewDoc(object obj)
        {


            try
            {
                // Any document already open for this order is closed before a new one is shown.
                // When none is found there is nothing to close.
                var name = string.Format("Bon de commande{0}", Entity.pcommandeid);
                // With pcommandeid 42 the id is "Bon de commande42", with no space before the
                // number.
                DocumentManagerService.FindDocumentById(name)?.Close();
                DocumentManagerService.CreateDocument(this).Show();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
       

        [Command]
        public void MyPrint(object obj)
        {
            try
            {
                if (Entity == null) return;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Applies the same typeproduitid filter as LookUpproduits to any product query passed in.
        /// </summary>
        private IQueryable<produit> produitsdutype(IRepositoryQuery<produit> query)
        {
            return produit.GetProduitInfo4(query, typeproduitid);
        }
        #endregion
    }
}
