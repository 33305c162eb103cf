/*
 * View model for editing a single alimentation record, built on the DevExpress
 * SingleObjectViewModel that loads and saves the entity through the unit of work. Most editable
 * fields are wrapped in "My…" properties: each setter writes through to Entity and raises its own
 * change notification, and some also switch visibility flags. Lookup lists come from a separate
 * departmentContext and are queried again on every read. OnEntityChanged copies the loaded entity
 * into these wrappers or resets them for a new record. SaveCore checks the amount, the two
 * agencies and the cheque number before handing off to the base save.
 */
using DevExpress.Mvvm;
using System;
using System.Collections.Generic;

using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;

using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.Collections.ObjectModel;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.DataAnnotations;
using Galvalia.Common;
using Galvalia.departmentContextDataModel;
using System.Windows;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.ViewModels
{
    public class alimentationViewModel : SingleObjectViewModel<alimentation, long, IdepartmentContextUnitOfWork> {
        private departmentContext _context;
        private decimal _Mycoef = 1;
        /// <summary>
        /// Copied once from the static mydbinit.ISchequier when the instance is built, so later
        /// changes to that static value are not seen here.
        /// </summary>
        private bool _ischequier = mydbinit.ISchequier;
        private bool _showDetails = false;
        private ObservableCollection<cheque> _detcheques = new ObservableCollection<cheque>();
        private bool _showcheque = true;
        private bool _showinfocheque = true;
        private RelayCommand _savealimentationCommand;
        int mymodeid;
        int myagencebid;
        int myfamilledepenseid;
        decimal _Mymontant;
        private List<agenceb> _Lookupagences;
        private List<modereglement> _Lookupmode;
        modereglement selectedmode;
        agenceb selectedagence;
        familledepense selectedfamilledepense;
        cbr Mycurrentcbr;
        long? cbrid;
        bool Busy;
        private List<familledepense> _Lookupfamilledepense;
        private List<client> _LookUpclients;
        private List<employee> _LookUpemployees;
        bool _isenabled;
        int? _Myagencebsourceid = 0;
        /// <summary>
        /// Mycoef starts at 1, matching the value OnEntityChanged restores for a new record.
        /// </summary>
        private ObservableCollection<produit> _Selected = new ObservableCollection<produit>();
        
        protected departmentContext mycontext
        {
            // Created on first use and kept for the view model's lifetime; it is separate from the
            // unit of work the base class saves through, so entities read here are not the ones
            // being saved.
            get { return _context ?? (_context = new departmentContext()); }
            set
            {
                _context = value;
            }
        }
        public bool ShowDetails
        {
            get { return _showDetails; }
            set
            {
                _showDetails = value;
            }
        }
        public bool IsEnabledCondition { get; set; }

       
        alimentation Myalimentation { get; set; }

        /// <summary>
        /// Uses ViewModelSource.Create so DevExpress generates a POCO proxy; the proxy adds change
        /// notification to virtual auto-properties such as ISNEW.
        /// </summary>
        public static alimentationViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null, string docid = null)
        {
            return ViewModelSource.Create(() => new alimentationViewModel(unitOfWorkFactory, parametre, docid));
        }
        /// <summary>
        /// The base class is given the alimentations collection and alimentationid as the key, and
        /// falls back to the default factory when none is passed.
        /// </summary>
        protected alimentationViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null,string docid=null)
            : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.alimentations, x => x.alimentationid)

        {
            try {
                // Any exception from parameter handling is swallowed, so construction always
                // completes.
                OnParameterChanged(parametre);
            } catch (Exception) {
            }
        }

        public RelayCommand SavealimentationCommand {
            get { return _savealimentationCommand; }
            set
            {
                _savealimentationCommand = value;
            }
        }

        public string Mytitle { get; set; }

        /// <summary>
        /// All the wrapper setters below dereference Entity, so they must only be set once an
        /// entity is loaded. Setting the current value does nothing, including no write to Entity.
        /// </summary>
        public int Mymodeid
        {
            get { return mymodeid; }
            set
            {
                if (mymodeid != value) {
                    mymodeid = value;
                    this.RaisePropertyChanged(x => x.Mymodeid);
                    Entity.modereglementid = value;
                    // Showinfocheque has no notifying setter, so the field is set and the
                    // notification raised by hand. Example: mode id 1 hides the cheque info, and
                    // ids 2 or more show it.
                    _showinfocheque = value > 1;
                    this.RaisePropertyChanged(x => x.Showinfocheque);
                }
            }
        }

        public int Myagencebid
        {
            get { return myagencebid; }
            set
            {
                if (myagencebid != value) {
                    myagencebid = value;
                    this.RaisePropertyChanged(x => x.Myagencebid);
                    Entity.agencebid = value;
                }
            }
        }
        public int Myfamilledepenseid
        {
            get { return myfamilledepenseid; }
            set
            {
                if (myfamilledepenseid != value) {
                    myfamilledepenseid = value;
                    this.RaisePropertyChanged(x => x.Myfamilledepenseid);
                    // Showclient is on only for family id 11, and Showemployee only for ids 6 and
                    // 7; any other id turns both off.
                    Showclient = Myfamilledepenseid == 11;
                    this.RaisePropertyChanged(x => x.Showclient);
                    Showemployee = (Myfamilledepenseid == 7 || Myfamilledepenseid == 6);
                    this.RaisePropertyChanged(x => x.Showemployee);
                    Entity.familledepenseid = value;
                }
            }
        }
        public decimal Mycoef
        {
            get { return _Mycoef; }
            set
            {
                if (_Mycoef != value) {
                    _Mycoef = value;
                    this.RaisePropertyChanged(x => x.Mycoef);
                    Entity.coef = Mycoef;
                }
            }
        }
        public decimal Mymontant
        {
          
            get { return _Mymontant; }
            set
            {
                if (_Mymontant != value) {
                    _Mymontant = value;
                    this.RaisePropertyChanged(x => x.Mymontant);
                    Entity.montant = Mymontant;
                }
            }
        }
        public List<agenceb> Lookupagences
        {
            get
            {
                // Queried on every read, so a list assigned through the setter is replaced by
                // fresh data at the next get.
                _Lookupagences = agenceb.GetInfo(mycontext.agencebs).ToList();
                return _Lookupagences;
            }
            set
            {
                _Lookupagences = value;
                this.RaisePropertyChanged(x => x.Lookupagences);
            }
        }
        public List<modereglement> Lookupmode
        {
            get
            {
                _Lookupmode = modereglement.GetInfo(mycontext.modereglements).ToList();
                
                return _Lookupmode;
            }
            set
            {
                _Lookupmode = value;
                this.RaisePropertyChanged(x => x.Lookupmode);
            }
        }
        public bool ISchequier
        {
            get { return _ischequier; }
            set
            {
                _ischequier = value;
                this.RaisePropertyChanged(vm => vm.ISchequier);
            }
        }

        public modereglement Selectedmode
        {
            get
            {
                return selectedmode;
            }
            set
            {
                if (selectedmode != value) {
                    selectedmode = value;
                    this.RaisePropertyChanged(x => x.Selectedmode);
                }
            }
        }


        public ObservableCollection<cheque> Detcheques
        {
            get {
                try {
                    return _detcheques;
                } catch (Exception) {
                }
                return null;
            }
            set
            {
                _detcheques = value;
                this.RaisePropertyChanged(x => x.Detcheques);
            }
        }
        public virtual bool ISNEW { get; set; }
        public bool Showcheque
        {
            get { return _showcheque; }
            set
            {
                _showcheque = value;
            }
        }
        public bool Showinfocheque
        {
            get
            {
                return _showinfocheque;
            }
            set
            {
                _showinfocheque = value;
            }
        }
        public bool Showclient
        {
            get;set;
        }
        public bool Showemployee
        {
            get;set;
        }
        public agenceb Selectedagence
        {
            get
            {
                return selectedagence;
            }
            set
            {
                if (selectedagence != value) {
                    selectedagence = value;
                }
                // Raises the notification even when the value is unchanged, unlike the wrapper
                // setters above.
                this.RaisePropertyChanged(x => x.Selectedagence);
            }
        }
        public familledepense Selectedfamilledepense
        {
            get
            {
                return selectedfamilledepense;
            }
            set
            {
                if (selectedfamilledepense != value) {
                    selectedfamilledepense = value;
                }
                this.RaisePropertyChanged(x => x.Selectedfamilledepense);
            }
        }
        public List<familledepense> Lookupfamilledepense
        {
            get
            {
                // Unlike the other lookups, this one is tracked by mycontext, so the
                // familledepense objects it returns stay attached to that long-lived context.
                _Lookupfamilledepense = familledepense.GetInfo(mycontext.familledepenses.AsTracking()).ToList();
               
                return _Lookupfamilledepense;
            }
            set
            {
                _Lookupfamilledepense = value;
                this.RaisePropertyChanged(x => x.Lookupfamilledepense);
            }
        }
        public int? Myagencebsourceid
        {
            get
            {
                return _Myagencebsourceid;
            }
            set
            {
                if (_Myagencebsourceid != value) {
                    _Myagencebsourceid = value;
                    this.RaisePropertyChanged(x => x.Myagencebsourceid);
                    // Entity.agencesourceid is nullable, so null can be stored here. SaveCore only
                    // rejects a match with Myagencebid when both hold the same number.
                    Entity.agencesourceid = value;
                }
            }
        }
        public List<client> LookUpclients
        {
            get
            {
                _LookUpclients = client.GetclientInfo(mycontext.clients.AsNoTracking(), false).ToList();
                return _LookUpclients;
            }
            set
            {
                _LookUpclients = value;
                this.RaisePropertyChanged(x => x.LookUpclients);
            }
        }
        public List<employee> LookUpemployees
        {
            get
            {
                _LookUpemployees = mycontext.employees.AsNoTracking().ToList();
                return _LookUpemployees;
            }
            set
            {
                _LookUpemployees = value;
                this.RaisePropertyChanged(x => x.LookUpemployees);
            }
        }
        [Command]
        public void Printalimentation(object obj)
        {
            try {
                // Printing is done by mycalcul on the current Entity. Any failure is shown to the
                // user instead of being thrown.
                mycalcul.Printalimentation(Entity);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        public bool Isretourargent { get; set; }

        [Command]
        protected override bool SaveCore()
        {
            IsNew();
            var x = false;
            try
            {
                // Validation reads the wrapper values, not Entity. For a loaded or edited record
                // they match, because each setter writes through.
                if (Mymontant <= 0) {
                    DXMessageBox.Show("Montant non Valide");
                    return false;
                }
                // Example: agency 3 as both source and beneficiary is rejected. A null source
                // never equals the int id, so it passes this check.
                if (Myagencebid == Myagencebsourceid) { System.Windows.MessageBox.Show("Erreur Agence source=Agence beneficiaire !");return false; }
                // A coefficient of zero or less is quietly changed to 1 rather than rejected.
                if (Entity.coef <= 0) {
                    Entity.coef = 1;
                }
                if (ISNEW) {
                    var numeroextension = Entity.numero;
                    // Only a new record paid with mode 2 or 3 must carry a non-empty cheque
                    // number; existing records and other modes skip this check.
                    if (Mymodeid == 2 || Mymodeid == 3) {
                        if (numeroextension == null || numeroextension == "") {
                            System.Windows.MessageBox.Show("Numero de cheque non valide");
                            return false;
                        }
                    }
                    Entity.numero = numeroextension;
                }
                 // Exceptions from validation or the base save are shown in a message box, and
                 // false is returned.
                 x = base.SaveCore();
            }
            catch(Exception ex) {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return x;
        }


        [Command]
        public void ViewLoaded()
        {

            try {
                // For an existing record the flag is raised before EditOrder, which would
                // otherwise return at once. Loadedcommande is then set again whatever happened, so
                // later EditOrder calls go through for new records too.
                if (!IsNew()) {
                    Loadedcommande = true;
                    EditOrder(0);
                }
            } catch (Exception) {


            }
            Loadedcommande = true;

        }


        public bool Loadeddetail { get; set; }
        public bool Loadedcommande { get; set; }
        [Command]
        public virtual void EditOrder(object parameter)
        {
            try {
                // Until ViewLoaded has set Loadedcommande, this does nothing, so the call from
                // OnEntityChanged during loading returns early.
                if (!Loadedcommande) return;
                if (this != null && this.Entity != null) {
                    IsNew();
                }
            } catch (Exception) {

            }
            
        }
        protected override void OnEntityChanged()
        {
            try
            {
                // The base class runs first so that IsNew and HasPrimaryKey see the newly assigned
                // Entity.
                base.OnEntityChanged();
                ISNEW = IsNew();
                // Isenabled is true only for records that already exist.
                Isenabled = !IsNew();
                if (Entity!=null && Repository.HasPrimaryKey(Entity))
                {
                    // Going through the setters also writes the same values back to Entity and
                    // updates Showinfocheque, Showclient and Showemployee. The explicit
                    // notifications that follow cover wrappers whose value did not change, because
                    // their setters skip raising in that case.
                    Mymodeid = Entity.modereglementid;
                    Myagencebid = Entity.agencebid;
                    this.RaisePropertyChanged(x => x.Myagencebid);
                    Myagencebsourceid = Entity.agencesourceid;
                    this.RaisePropertyChanged(x => x.Myagencebsourceid);
                    Mymontant = Entity.montant;
                    Mycoef = Entity.coef;
                    Myfamilledepenseid = Entity.familledepenseid;
                    this.RaisePropertyChanged(x => x.Mymontant);
                    this.RaisePropertyChanged(x => x.Myfamilledepenseid);
                    this.RaisePropertyChanged(x => x.Mymodeid);
                    this.RaisePropertyChanged(x => x.Mycoef);
                    // This is reached during loading, before ViewLoaded, so it normally returns
                    // early.
                    EditOrder(0);
                }
                else if (Entity != null)
                {
                    // Backing fields are reset directly, so the new Entity is not written to and
                    // the Show flags keep their previous values. Mycoef shows 1 while Entity.coef
                    // is left as is; SaveCore corrects a coefficient of zero or less anyway.
                    mymodeid = 0; myagencebid = 0; myfamilledepenseid = 0;
                    _Mymontant = 0; _Mycoef = 1; _Myagencebsourceid = 0;
                    this.RaisePropertyChanged(x => x.Mymodeid);
                    this.RaisePropertyChanged(x => x.Myagencebid);
                    this.RaisePropertyChanged(x => x.Myagencebsourceid);
                    this.RaisePropertyChanged(x => x.Mymontant);
                    this.RaisePropertyChanged(x => x.Mycoef);
                    this.RaisePropertyChanged(x => x.Myfamilledepenseid);
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }


        public bool Isenabled
        {
            get { return _isenabled; }
            set
            {
                _isenabled = value;
                this.RaisePropertyChanged(x => x.Isenabled);
            }
        }
        public ObservableCollection<produit> Selected { get; set; }

        /// <summary>
        /// Adds nothing to the base behaviour. The constructor relies on it only through the base
        /// call.
        /// </summary>
        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);

        }
        
    }
}
