/*
 * Backs an edit form for one reclamationclt record, built on the DevExpress single-object view
 * model whose unit of work owns the entity that gets saved. Lookups for clients, orders, order
 * lines, sites, employees and states are read through a separate, lazily created departmentContext
 * with no change tracking. Selections cascade: Myclientid loads that client's orders into
 * Lookupcommande, Myccid picks one of them and exposes its lines, and Mydetccid picks a line and
 * copies its quantities. Each of these ids is written back to the matching key on Entity, and
 * OnEntityChanged replays the chain for a loaded record. SaveCore checks the client and
 * description, copies order details onto Entity, then lets the base class persist it.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using System;
using System.Collections.Generic;
using System.Linq;
using Galvalia.Model;
using Galvalia.Common;
using Galvalia.departmentContextDataModel;
using Microsoft.EntityFrameworkCore;
using System.Collections.ObjectModel;
using System.Windows;
using ViewModelInitInfo = DevExpress.Mvvm.ViewModel.ViewModelInitInfo;

namespace Galvalia.ViewModels
{
    /// <summary>
    /// Entity type reclamationclt is keyed by a long, and the collection and key selectors are
    /// supplied to the base constructor.
    /// </summary>
    public class reclamationcltViewModel
        : SingleObjectViewModel<reclamationclt, long, IdepartmentContextUnitOfWork>
    {
        /// <summary>
        /// ViewModelSource.Create builds the DevExpress POCO proxy, which turns the [Command]
        /// methods into commands and raises change notifications for virtual auto-properties such
        /// as ISNEW. Call this instead of the protected constructor. A nonzero ccid preselects that
        /// order and its client.
        /// </summary>
        public static reclamationcltViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null, string docid = null,long ccid=0)
        {
            return ViewModelSource.Create(() => new reclamationcltViewModel(unitOfWorkFactory, parametre, docid, ccid));
        }
        private departmentContext _context;
        protected departmentContext mycontext
        {
            // One context is created on first use and kept for the view model's lifetime. It is
            // separate from the unit of work's context, and every query on it uses AsNoTracking,
            // so nothing loaded here is saved by SaveCore.
            get { return _context ?? (_context = new departmentContext()); }
            set { _context = value; }
        }
        private DateTime? _Mydatelivraison;
        /// <summary>
        /// A non-null value is also written to Entity.datelivraison. Setting null clears only this
        /// property and leaves the entity's date unchanged.
        /// </summary>
        public DateTime? Mydatelivraison
        {
            get
            { return _Mydatelivraison; }
            set
            {
                _Mydatelivraison = value;
                this.RaisePropertyChanged(vm => vm.Mydatelivraison);
                if (value.HasValue)
                {
                    this.Entity.datelivraison = value.Value;
                }
            }
        }







        private bool _showDetails;

        public bool ShowDetails
        {
            get
            {
                return _showDetails;
            }
            set
            {
                _showDetails = value;
            }
        }
        public bool IsEnabledCondition
        {
            get; set;
        }
        private reclamationclt Myreclamationclt
        {
            get;
            set;
        }
        /// <summary>
        /// When no factory is given, the default from UnitOfWorkSource is used.
        /// </summary>
        protected reclamationcltViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null, string docid = null,long ccid=0)
            : base(unitOfWorkFactory == null ? UnitOfWorkSource.GetUnitOfWorkFactory() : unitOfWorkFactory, x => x.reclamationclts, x => x.reclamationcltid)
        {
            // Any exception here is caught and discarded, so construction still returns a view
            // model, possibly with no preselection.
            try
            {
                OnParameterChanged(parametre);
                
                // Myccid looks the order up in Lookupcommande. That list is filled only when
                // Myclientid is set, so the order's client is set first.
                if (ccid>0)
                {
                   var cmd = mycontext.ccommandes.AsNoTracking().Where(x => x.ccommandeid == ccid).FirstOrDefault();
                   if (cmd != null)
                       Myclientid = cmd.clientid;
                   Myccid=ccid;
                    this.RaisePropertyChanged(x => x.Myccid);
                }    

            }
            catch (Exception)
            {


            }
        }
        /// <summary>
        /// Starts true. OnEntityChanged sets it from Isenabled only when it loads a record that has
        /// a primary key.
        /// </summary>
        private bool _Nochangeclient = true;
        private RelayCommand _savereclamationcltCommand;

        public RelayCommand SavereclamationcltCommand
        {
            get
            {
                return _savereclamationcltCommand;
            }
            set
            {
                _savereclamationcltCommand = value;
            }
        }

        public bool Nochangeclient
        {
            get
            { return _Nochangeclient; }
            set
            {
                _Nochangeclient = value;
                this.RaisePropertyChanged(vm => vm.Nochangeclient);
            }
        }

        public string chauffeurlibelle
        {
            get; set;
        }
        public string sitelibelle
        {
            get; set;
        }

        public string Mytitle
        {
            get; set;
        }
        private long myclientid;
        /// <summary>
        /// Setting the same id returns early and nothing is reloaded. A new id goes to
        /// Entity.clientid and clears the order first: Myccid = 0 also nulls Entity.ccommandeid and
        /// Entity.detccid. For a positive id, the client and that client's orders are then loaded.
        /// Example: changing from client 5 to client 7 drops order 12 from Entity and fills
        /// Lookupcommande with client 7's orders.
        /// </summary>
        public long Myclientid
        {
            get => myclientid; set
            {
                if (myclientid == value)
                    return;

                myclientid = value;
                this.RaisePropertyChanged(x => x.Myclientid);
                this.Entity.clientid = Myclientid;
                Myccid = 0;
                Selectedcommande = null;
                try
                {
                    if (Myclientid > 0)
                    {
                        Selectedclient = mycontext.clients.AsNoTracking().Where(x => x.clientid == Myclientid).FirstOrDefault();
                        this.RaisePropertyChanged(x => x.Selectedclient);
                        // Orders are sorted newest day first, using only the date part of
                        // ccommandedate.
                        Lookupcommande = ccommande.GetcommandeInfo(mycontext.ccommandes.AsNoTracking().Where(x => x.clientid == Myclientid)).OrderByDescending(x => x.ccommandedate.Date).ToList();

                    }
                }
                catch (Exception)
                {


                }

            }
        }
        private int myetatid;
        /// <summary>
        /// Writes straight through to Entity.etatreclamationcltid. An unchanged value writes
        /// nothing.
        /// </summary>
        public int Myetatid
        {
            get => myetatid; set
            {
                if (myetatid == value)
                    return;

                myetatid = value;
                this.RaisePropertyChanged(x => x.Myetatid);
                this.Entity.etatreclamationcltid = Myetatid;
            }
        }
        private List<etatreclamationclt> _Lookupetat;
        public List<etatreclamationclt> Lookupetat
        {
            // Re-queried from the database on every read, so a value assigned through the setter
            // is replaced on the next get.
            get
            {
                _Lookupetat = mycontext.etatreclamationclts.AsNoTracking().ToList();
                return _Lookupetat;
            }
            set
            {
                _Lookupetat = value;
                this.RaisePropertyChanged(x => x.Lookupetat);
            }
        }
        #region Livraison


        private ccommande selectedcommande;
        /// <summary>
        /// A non-null order loads the site by the entity's current siteid and the chauffeur by the
        /// order's chauffeurid. It also copies the order's delivery date, which reaches Entity
        /// through Mydatelivraison. Setting null leaves the site, chauffeur and date as they were.
        /// </summary>
        public ccommande Selectedcommande
        {
            get => selectedcommande; set
            {
                if (selectedcommande == value)
                    return;

                selectedcommande = value;
                this.RaisePropertyChanged(x => x.Selectedcommande);
                if (value != null)
                {
                    if (this.Selectedcommande == null)
                        return;
                    Selectedsite = mycontext.sites.AsNoTracking().Where(x => x.siteid == Entity.siteid).FirstOrDefault();
                    this.RaisePropertyChanged(x => x.Selectedsite);

                    Selectedchauffeur = mycontext.employees.AsNoTracking().Where(x => x.employeeid == this.Selectedcommande.chauffeurid).FirstOrDefault();
                    this.RaisePropertyChanged(x => x.Selectedchauffeur);

                    Mydatelivraison = Selectedcommande.datelivraison;
                    this.RaisePropertyChanged(vm => vm.Mydatelivraison);
                }
            }
        }
        private site selectedsite;

        public site Selectedsite
        {
            get => selectedsite; set
            {
                if (selectedsite == value)
                    return;

                selectedsite = value;
                this.RaisePropertyChanged(x => x.Selectedsite);
            }
        }
        private employee selectedchauffeur;

        public employee Selectedchauffeur
        {
            get => selectedchauffeur; set
            {
                if (selectedchauffeur == value)
                    return;

                selectedchauffeur = value;
                this.RaisePropertyChanged(x => x.Selectedchauffeur);
            }
        }
        private detcc _SelectedProduct;


        public detcc SelectedProduct
        {
            get => _SelectedProduct; set
            {
                if (_SelectedProduct == value)
                    return;

                _SelectedProduct = value;
                this.RaisePropertyChanged(x => x.SelectedProduct);
            }
        }
        /// <summary>
        /// These are not virtual, so the POCO proxy raises no change notification when Mydetccid
        /// updates them.
        /// </summary>
        public decimal Myqte { get; set; }
        public decimal Myqtetrans { get; set; }

        #endregion


        private client selectedclient;

        public client Selectedclient
        {
            get => selectedclient; set
            {
                if (selectedclient == value)
                    return;

                selectedclient = value;
                this.RaisePropertyChanged(x => x.Selectedclient);
            }
        }
        private int? myemployeeid = 0;
        /// <summary>
        /// Any value that is not positive, including null and the initial 0, is stored on Entity as
        /// null. Example: 0 gives employeeid = null, and 3 gives employeeid = 3.
        /// </summary>
        public int? Myemployeeid
        {
            get => myemployeeid; set
            {
                if (myemployeeid == value)
                    return;

                myemployeeid = value;
                this.RaisePropertyChanged(x => x.Myemployeeid);
                if (Myemployeeid > 0)
                {
                    this.Entity.employeeid = Myemployeeid;
                }
                else
                {
                    this.Entity.employeeid = null;
                }

            }
        }
        private long myccid;
        /// <summary>
        /// Relies on Lookupcommande having been filled by Myclientid, because the order is looked
        /// up in that list and not in the database. A change clears the selected line first. The
        /// LookUpproduits notification makes the view re-read the lines for the new order.
        /// </summary>
        public long Myccid
        {
            get => myccid; set
            {
                if (myccid == value)
                    return;

                myccid = value;
                this.RaisePropertyChanged(x => x.Myccid);
                // Zero or a negative id is stored on Entity as null.
                this.Entity.ccommandeid = value > 0 ? value : null;
                Mydetccid = 0;
                SelectedProduct = null;
                if (value > 0)
                {
                    this.Selectedcommande = Lookupcommande.Where(x => x.ccommandeid == value).FirstOrDefault();
                    this.RaisePropertyChanged(x => x.Selectedcommande);
                    if (this.Selectedcommande == null)
                        return;
                    Mydatelivraison = Selectedcommande.datelivraison;
                    this.RaisePropertyChanged(vm => vm.Mydatelivraison);
                    this.RaisePropertyChanged(vm => vm.LookUpproduits);
                }
            }
        }

        private long mydetccid;

        public long Mydetccid
        {
            get => mydetccid; set
            {
                if (mydetccid == value)
                    return;

                mydetccid = value;
                this.RaisePropertyChanged(x => x.Mydetccid);
                this.Entity.detccid = value > 0 ? value : null;
                if (value > 0)
                {
                    this.SelectedProduct = LookUpproduits.Where(x => x.detccid == value).FirstOrDefault();
                    this.RaisePropertyChanged(x => x.SelectedProduct);
                    if (this.SelectedProduct == null)
                        return;
                    Myqte = SelectedProduct.qte;
                    Myqtetrans = SelectedProduct.qtetrans;
                }
                else
                {
                    Myqte = 0;
                    Myqtetrans = 0;
                }
            }
        }
       
        /// <summary>
        /// Virtual, so the POCO proxy raises change notification for it. OnEntityChanged sets it
        /// from IsNew().
        /// </summary>
        public virtual bool ISNEW { get; set; }
        private List<detcc> _LookUpproduits;

        /// <summary>
        /// Queries the lines of the current Myccid on every read through detcc.GetProduitInfo, and
        /// returns null when no order is selected. A value assigned through the setter is replaced
        /// on the next get.
        /// </summary>
        public List<detcc> LookUpproduits
        {
            get
            {
                if (Myccid > 0)
                {
                    _LookUpproduits = detcc.GetProduitInfo(mycontext.detccs.AsNoTracking().Where(x => x.ccommandeid == Myccid)).ToList();
                    return _LookUpproduits;
                }
                else
                    return null;

            }
            set
            {
                _LookUpproduits = value;
                this.RaisePropertyChanged(x => x.LookUpproduits);
            }
        }


        private ObservableCollection<produit> _Selected = new ObservableCollection<produit>();
        public ObservableCollection<produit> Selected { get; set; }

        private List<ccommande> _Lookupcommande;
        /// <summary>
        /// Filled only by the Myclientid setter. It stays null until a positive client id is set.
        /// </summary>
        public List<ccommande> Lookupcommande
        {
            get
            {

                return _Lookupcommande;
            }
            set
            {
                _Lookupcommande = value;
                this.RaisePropertyChanged(x => x.Lookupcommande);
            }
        }




        private List<employee> _LookUpemployees;
        /// <summary>
        /// Like Lookupetat, this reads all employees again on every get.
        /// </summary>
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
        public void Printreclamationclt(object obj)
        {
            try
            {
             

                mycalcul.Printreclamationclt(this.Entity);
            }
            catch (Exception ex)
            {
               DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// The lookup view model is obtained from the base class over the unit of work's clients,
        /// projected through client.GetclientInfo and sorted by nom.
        /// </summary>
        public DevExpress.Mvvm.ViewModel.IEntitiesViewModel<client> LookUpclients
        {
            get
            {
                return GetLookUpEntitiesViewModel(x => x.LookUpclients, x => x.clients, x => client.GetclientInfo(x).OrderBy(v => v.nom));

            }
        }
        public bool Isretourargent { get; set; }
        cbr Mycurrentcbr;



        private long? cbrid;
        private bool Busy;
        [Command]
        protected override Boolean SaveCore()
        {


            IsNew();

            bool istrue = false;
            try
            {
                if (Myclientid <= 0)
                {
                    DXMessageBox.Show("Veuillez selectionner Client");
                    return false;
                }
                if (string.IsNullOrEmpty(Entity.description))
                {
                    DXMessageBox.Show("Reclamation vide");
                    return false;
                }
                if (Selectedcommande != null)
                {
                    Entity.siteid = Selectedcommande.siteid;
                    Entity.employeeid = Selectedcommande.employeeid;
                    Entity.datelivraison = Selectedcommande.datelivraison;
                }
                if (SelectedProduct != null)
                {
                    Entity.produitid = SelectedProduct.produitid;
                }
                istrue = base.SaveCore();
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }


            return istrue;
        }


        #region acces code a barre
        public bool Loadeddetail { get; set; }
        /// <summary>
        /// Gates EditOrder, which returns immediately until this is true.
        /// </summary>
        public bool Loadedcommande { get; set; }
        #endregion

        [Command]
        public void ViewLoaded()
        {
            try
            {
                if(!IsNew())
                {
                    Loadedcommande = true;
                    EditOrder(0);
                }    

            }
            catch (Exception)
            {


            }
            this.Loadedcommande = true;
        }

        [Command]
        public virtual void EditOrder(object parameter)

        {
            try
            {
                if (!Loadedcommande)
                    return;


                if (this != null && this.Entity != null)
                {
                    IsNew();
                }
            }
            catch (Exception ex)
            {
            }
        }


        #region Construct
        protected override void OnEntityChanged()
        {
            try
            {
                base.OnEntityChanged();
                ISNEW = IsNew();
                this.Isenabled = !IsNew();
                if (this.Entity != null && base.Repository.HasPrimaryKey(this.Entity))
                {
                    Myclientid = Entity.clientid;
                    Myemployeeid = Entity.employeeid;
                    Myetatid = Entity.etatreclamationcltid;
                    this.RaisePropertyChanged(x => x.Myclientid);
                    if (Entity.ccommandeid.HasValue)
                        Myccid = Entity.ccommandeid.Value;
                    this.RaisePropertyChanged(x => x.Myccid);
                    if (Entity.detccid.HasValue)
                        Mydetccid = Entity.detccid.Value;
                    this.RaisePropertyChanged(x => x.Myemployeeid);
                    // The site is looked up by the stored siteid, so it reflects the record and
                    // not the order.
                    Selectedsite = mycontext.sites.AsNoTracking().Where(x => x.siteid == Entity.siteid).FirstOrDefault();
                    this.RaisePropertyChanged(x => x.Selectedsite);
                    this.Nochangeclient = Isenabled;
                    this.RaisePropertyChanged(x => x.Nochangeclient);
                    EditOrder(0);
                }

            }
            catch (Exception e)
            {
                DXMessageBox.Show(e.Message);
            }

        }
        #endregion










        private bool _isenabled = false;

        /// <summary>
        /// Set only in OnEntityChanged, as the negation of IsNew(). Nochangeclient copies it when a
        /// keyed record loads.
        /// </summary>
        public bool Isenabled
        {
            get
            {
                return _isenabled;
            }
            set
            {
                _isenabled = value;
                this.RaisePropertyChanged(x => x.Isenabled);
            }
        }
        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);

        }
    }
}
