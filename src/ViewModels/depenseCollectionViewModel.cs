/*
 * Lists, filters, edits, deletes and prints expense records in a grid. It can also be scoped to a
 * single cbr record, in which case it pre-fills new entries from that record. The constructor
 * loads the rows and a selection, and OnSelectedEntityChanged then copies the selected row into
 * the editing properties (amount, bank, family, client, employee, cheque). ExecuteSavedepense
 * writes those properties back through a fresh context, and Delete frees any linked cheque inside
 * a transaction. Lookup lists and queries go through one lazily created context held for the view
 * model's lifetime. Cheque choices depend on the payment mode, the ISchequier flag and the
 * selected bank, so the order in which these properties are set matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using DevExpress.Mvvm.DataModel;
using Galvalia.departmentContextDataModel;
using DevExpress.Mvvm.POCO;
using System.Collections.ObjectModel;
using Microsoft.EntityFrameworkCore;
using System.Windows;
using Galvalia.Model;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.ViewModel;
using System.Net.Http;
using Galvalia.Common;
using Galvalia.Localization;
using EntityState = Microsoft.EntityFrameworkCore.EntityState;

namespace Galvalia.ViewModels
{
    public class depenseCollectionViewModel : Galvalia.Common.CollectionViewModel<Galvalia.Model.depense, long, IdepartmentContextUnitOfWork>
    {

        /// <summary>
        /// Backing field for mycontext; it stays null until the first read creates the shared
        /// context.
        /// </summary>
        private  Galvalia.Model.departmentContext _context;
        /// <summary>
        /// The cbr record loaded without tracking when the view is scoped to a cbrid. It switches
        /// OnSelectedEntityChanged into the pre-filled "Retour Argent" mode.
        /// </summary>
        private Galvalia.Model.cbr Mycurrentcbr;
        private long? cbrid;
        private bool isperiod;
        private bool _isloaded;
        /// <summary>
        /// Lazily creates one departmentContext and reuses it for every lookup and constructor
        /// query. Deletes and saves open their own short-lived contexts instead.
        /// </summary>
        protected departmentContext mycontext
        {
            get { return _context ?? (_context = new departmentContext()); }
            set { _context = value; }
        }

        /// <summary>
        /// Builds the view model through ViewModelSource so that POCO features such as commands and
        /// virtual property notifications are generated. Passing a null factory makes the
        /// constructor fall back to the default unit-of-work source.
        /// </summary>
        public static depenseCollectionViewModel Create (IUnitOfWorkFactory<Galvalia.departmentContextDataModel.IdepartmentContextUnitOfWork> unitOfWorkFactory = null,ViewModelInitInfo parameter = null, long? cbrid = null, long selectedid = 0)
        {
            
                return ViewModelSource.Create(() => new depenseCollectionViewModel(unitOfWorkFactory, cbrid,selectedid));
           
        }

        
        /// <summary>
        /// With a cbrid, the rows come from depense.GetfichesuivedetInfo. The selection is the
        /// first expense of that cbr when selectedid is 0, otherwise the expense with that id. For
        /// example, cbrid 12 with selectedid 0 selects the first depense whose cbrid is 12.
        /// </summary>
        protected depenseCollectionViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory, long? cbrid, long selectedid)
              : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.depenses)
        {
           
                this.cbrid = cbrid;

                if (cbrid != null)
                {
                    Entities = new ObservableCollection<depense>(Galvalia.Model.depense.GetfichesuivedetInfo(mycontext.depenses, cbrid));
                    if (selectedid == 0)
                    {
                        // AsTracking keeps the selected entity attached to the shared context,
                        // unlike the AsNoTracking cbr lookup below.
                        SelectedEntity = EntityFrameworkQueryableExtensions.AsTracking(mycontext.depenses).Where(x => x.cbrid == cbrid).FirstOrDefault();
                    }
                    else
                    {
                        SelectedEntity = EntityFrameworkQueryableExtensions.AsTracking(mycontext.depenses).Where(x => x.depenseid == selectedid).FirstOrDefault();
                    }
                    // The amount shown for editing starts from the selected row; with no match it
                    // keeps its default of 0.
                    if(SelectedEntity != null)
                {
                 Montantnet = SelectedEntity.montant;
                }
                    
                    Mycurrentcbr = EntityFrameworkQueryableExtensions.AsNoTracking(mycontext.cbrs)
        .FirstOrDefault(x => x.cbrid == cbrid);
                   
                    isperiod = false;
               }

                
            
        }

        long myclientid;
        public long Myclientid
        {
            get { return myclientid; }
            set
            {
                if (myclientid == value) return;
                myclientid = value;
                this.RaisePropertyChanged(x => x.Myclientid);
            }
        }
        Galvalia.Model.client selectedclient;
        public Galvalia.Model.client Selectedclient
        {
            get { return selectedclient; }
            set
            {
                if (selectedclient == value) return;
                selectedclient = value;
                this.RaisePropertyChanged(x => x.Selectedclient);

            }
        }
        int myemployeeid;
        public int Myemployeeid
        {
            get { return myemployeeid; }
            set
            {
                if (myemployeeid == value) return;
                myemployeeid = value;
                this.RaisePropertyChanged(x => x.Myemployeeid);
            }

        }
        Galvalia.Model.employee selectedemployee;
        public Galvalia.Model.employee Selectedemployee
        {
            get { return selectedemployee; }
            set
            {
                if (selectedemployee == value) return;
                selectedemployee = value;
                this.RaisePropertyChanged(x => x.Selectedemployee);

            }
        }
        /// <summary>
        /// Auto-property with no change notification, so bindings only see the value read at
        /// binding time.
        /// </summary>
        public bool Isretourargent
        {
            get;
            set;
        }

        /// <summary>
        /// Asks for confirmation, then deletes in a new context inside a transaction. The rows are
        /// reloaded afterwards, and the parent cbr view is refreshed when scoped.
        /// </summary>
        public override void Delete(depense projectionEntity)
        {
            try
            {
                if (projectionEntity == null)
                    return;
                
                MessageBoxResult result = DXMessageBox.Show("Confirmation", @ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo);
               if (result == MessageBoxResult.No)
                {
                    return;
                }
                using (var cont = new departmentContext())
                {

                    try
                    {
                        cont.Database.BeginTransaction();
                        // An expense paid by cheque first gets its cheque row reset with raw SQL
                        // (status 4, depenseid cleared) in the same transaction, so the cheque and
                        // the delete commit or roll back together.
                        if (projectionEntity.fchequeid.HasValue)
                        {
                            cont.Database.ExecuteSqlRaw("update cheques set statuschequeid=4,depenseid=null where chequeid={0}", projectionEntity.fchequeid.Value);
                        }
                        // Remove on an entity this context does not track attaches it in the
                        // Deleted state; SaveChanges then issues the DELETE inside the open
                        // transaction.
                        cont.depenses.Remove(projectionEntity);
                        cont.SaveChanges();
                        cont.Database.CommitTransaction();

                    }
                    catch (Exception ex)
                    {
                        // A failure in the raw update or the delete rolls both back and shows the
                        // message; execution then continues to the notification and reload below.
                        cont.Database.RollbackTransaction();
                        DXMessageBox.Show(ex.Message);
                    }
                }
                // Runs after the using block, whether or not the transaction committed, and is
                // followed by a full reload of the grid rows.
                OnEntityDeleted(projectionEntity.depenseid, projectionEntity);
                base.LoadEntities(true);
                // When scoped to a cbr, the parent is expected to be a cbrViewModel; its myrefresh
                // call updates the parent after the delete.
                if (cbrid != null)
                {
                    (((ISupportParentViewModel)this).ParentViewModel as cbrViewModel).myrefresh();
                }


            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }
        /// <summary>
        /// Forces a selection-change pass after the base load so that the editing properties
        /// reflect the current row, or a blank new expense if none is selected. Exceptions here are
        /// swallowed.
        /// </summary>
        public override void OnLoaded()
        {
            try
            {
                base.OnLoaded();
                OnSelectedEntityChanged();
            }
            catch (Exception ex)
            {

            }
        }
        decimal montantnet;
        /// <summary>
        /// Amount bound to the editor; it is written back to montant on save and must be above 0
        /// for SavedepenseCanExecute to pass.
        /// </summary>
        public decimal Montantnet
        {
            get
            {
                return montantnet;
            }
            set {
               
                if(montantnet != value)
                {
                    montantnet = value;
                    this.RaisePropertyChanged(x => x.Montantnet);
                }
            }
        }

        /// <summary>
        /// Opens a blank expense editor in its own window with an individual unit of work. The
        /// document key is built from the current long date string.
        /// </summary>
        public override void New()
        {
            try
            {
                var vm = depenseViewModel.Create(null, new ViewModelInitInfo() { UnitOfWorkPolicy = UnitOfWorkPolicy.Individual, UnitOfWorkFactory = null, IsSharedTreeRoot = false }, "depenseViewNew" + System.DateTime.Now.ToLongDateString());
                // Setting the parent lets the child editor reach this collection view model.
                vm.ParentViewModel = this;
                mydbinit.Showwindow(new Views.depenseView(vm) { Title = "Nouveau Depense" });
               


            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }
        /// <summary>
        /// Opens the editor for an existing row by passing its depenseid as PrimaryKey; a null row
        /// does nothing.
        /// </summary>
        public override void Edit(depense projectionEntity)
        {

            try
            {
                if (projectionEntity != null)
                {
                    var vm = depenseViewModel.Create(null, new ViewModelInitInfo() { UnitOfWorkPolicy = UnitOfWorkPolicy.Individual, PrimaryKey = projectionEntity.depenseid, UnitOfWorkFactory = null, IsSharedTreeRoot = false }, string.Format("depense {0}", projectionEntity.depenseid));
                    vm.ParentViewModel = this;
                    mydbinit.Showwindow(new Views.depenseView(vm) { Title = "Depense " + projectionEntity.depenseid.ToString() });


                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }
        ObservableCollection<Galvalia.Model.agenceb> _banques;
        /// <summary>
        /// Loads the bank list from the shared context on first read and caches it; later reads
        /// return the same collection. If loading throws, null is returned.
        /// </summary>
        public ObservableCollection<Galvalia.Model.agenceb> banques
        {
            get
            {
                try
                {
                    if (_banques == null)
                    {
                        _banques = new ObservableCollection<agenceb>(mycontext.agencebs);
                    }
                    return _banques;
                }
                catch (Exception ex)
                {

                }
                return null;
            }
            set
            {
                _banques = value;
                this.RaisePropertyChanged(x => x.banques);
            }
        }
        /// <summary>
        /// Applies the filter panel: it closes the panel, rebuilds FilterExpression and then
        /// composes the filter title from the date text, bank text and status text.
        /// </summary>
        [Command]
        public void Valider()
        {
            try
            {
                ISOPEN = false;
                this.RaisePropertyChanged(x => x.ISOPEN);
                filterdepence();
                Tilefiltre = "Filtre     " + MycurrentFilterDate + "   " + Tileetat + "         " + Tilestatus;
                this.RaisePropertyChanged(x => x.Tilefiltre);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Builds FilterExpression from the selected banks and the optional start and end dates. It
        /// also fills MycurrentFilterDate and Tileetat for the title.
        /// </summary>
        private void filterdepence()
        {
            try
            {
                Expression<Func<depense, bool>> predicatedate = null;
                Expression<Func<depense, bool>> predicateetat = null;
                MycurrentFilterDate = "";

                var distetatid = new List<int>();
                // Selectedetats holds agenceb items; only their ids are kept for the predicate.
                if (Selectedetats != null)
                {
                    foreach (agenceb etat in Selectedetats)
                    {
                        distetatid.Add(etat.agencebid);
                    }
                }
                // Bank filtering is switched off when nothing is selected or when every bank is
                // selected. For example, with 3 banks, picking 2 gives isetat true and a title
                // like "Banques : A B", while picking 0 or 3 gives no bank condition and an empty
                // title.
                bool isetat = true;
                if (distetatid.Count == 0 || distetatid.Count == banques.Count)
                {
                    isetat = false;
                }

                if (isetat)
                {
                    Tileetat = "Banques :";
                    foreach (var etat in banques.Where(x => distetatid.Contains(x.agencebid)))
                    {
                        Tileetat = Tileetat + " " + etat.libelle;
                    }
                    this.RaisePropertyChanged(x => x.Tileetat);
                }
                else
                {
                    Tileetat = "";
                    this.RaisePropertyChanged(x => x.Tileetat);
                }
                // Always assigned; when isetat is false the predicate evaluates to true for every
                // row.
                predicateetat = m => (isetat ? distetatid.Contains(m.agencebid) : true);

                // date
                if (datedebut != null)
                {
                    if (datefin != null)
                    {
                        // Both bounds are inclusive and compare dates only, so a start of 1/3 and
                        // an end of 5/3 keep rows dated anywhere from 1/3 through 5/3.
                        predicatedate = m => m.date.Date >= Convert.ToDateTime(datedebut).Date && m.date.Date <= Convert.ToDateTime(datefin).Date;
                        MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString() + " AU :" + Convert.ToDateTime(datefin).ToShortDateString();
                    }
                    else
                    {
                        predicatedate = m => m.date.Date >= Convert.ToDateTime(datedebut).Date;
                        MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString();
                    }

                }
                else
                {
                    if (datefin != null)
                    {

                        predicatedate = m => m.date.Date <= Convert.ToDateTime(datefin).Date;
                        MycurrentFilterDate = "Date  AU :" + Convert.ToDateTime(datefin).ToShortDateString();

                    }
                }
                // Since predicateetat is assigned above in every case, the result is either the
                // date and bank predicates combined by And, or the bank predicate alone.
                Expression<Func<depense, bool>> predicate = null;
                
              
                
                if (predicateetat != null && predicatedate != null)
                    predicate = And(predicatedate, predicateetat);
                else if ( predicateetat != null)
                    predicate = predicateetat;
                
                else if (predicatedate != null)
                    predicate = predicatedate;
               // Assigning FilterExpression hands the predicate to the base collection view model,
               // which applies it to the rows it loads.
               FilterExpression = predicate;
                
            
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// After the base assigns a new Entities collection, the captured grid is re-pointed at it
        /// so it shows the reloaded rows.
        /// </summary>
        protected override void OnEntitiesAssigned(Func<depense> getSelectedEntityCallback)
        {
            base.OnEntitiesAssigned(getSelectedEntityCallback);
            try
            {
                if (grid_detail != null)
                    grid_detail.ItemsSource = Entities;
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Set by loadgrid from the view; Print option "1" and the rebinding above depend on it.
        /// </summary>
        public DevExpress.Xpf.Grid.GridControl grid_detail
        {
            get;
            set;
        }
        int _Myviewid;
        /// <summary>
        /// Each set notifies; the "Myviewrefrech" message is sent only when _is_first is false and
        /// refrechcolumns is true.
        /// </summary>
        public int Myviewid
        {
            get { return _Myviewid; }
            set
            {
          
                _Myviewid = value;
                this.RaisePropertyChanged(x => x.Myviewid);
               if(!_is_first && refrechcolumns) 
                { Messenger.Default.Send("Myviewrefrech"); }
            }
        }
        Galvalia.Model.masterview _Selectedview;
        public Galvalia.Model.masterview Selectedview
        {
            get { return _Selectedview; }
            set
            {
                _Selectedview = value;

                this.RaisePropertyChanged(x => x.Selectedview);

            }

        }
        List<Galvalia.Model.masterview> _view;

        /// <summary>
        /// Every read queries the saved grid layouts for "depenseCollectionView" again through the
        /// shared context; on failure it returns null.
        /// </summary>
        public List<Galvalia.Model.masterview> Lookupviews
        {
            get
            {
                try
                {
                    _view = mydbinit.GetListMasterview("depenseCollectionView", mycontext);
                    return _view;
                }
                catch (Exception ex)
                {

                }
                return null;
            }
            set
            {
                _view = value;

                this.RaisePropertyChanged(x => x.Lookupviews);

            }
        }
        bool refrechcolumns;
        /// <summary>
        /// Captures the grid passed from the view the first time only and applies the column layout
        /// for Myviewid. Later calls keep the first grid.
        /// </summary>
        [Command]
        public virtual void loadgrid(object obj)
        {

            try
            {


                if (obj != null)
                {
                    if (grid_detail == null)
                    {
                        grid_detail = (DevExpress.Xpf.Grid.GridControl)obj;
                        Affectcolumns(grid_detail, Myviewid, Classename);

                    }
                }
                _is_first = false;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        bool _is_first;



        /// <summary>
        /// Bank id of the expense being edited, copied from the selection in
        /// OnSelectedEntityChanged.
        /// </summary>
        int myagencebid;

        public int Myagencebid
        {
            get { return myagencebid; }
            set
            {
                if (myagencebid == value) return;
                myagencebid = value;

                this.RaisePropertyChanged(x => x.Myagencebid);
            }
        }
        int myfamilledepenseid;

        /// <summary>
        /// Changing the family also decides which party field is shown: family 11 shows the client
        /// and families 6 or 7 show the employee. ExecuteSavedepense uses the same ids for
        /// validation.
        /// </summary>
        public int Myfamilledepenseid
        {
            get { return myfamilledepenseid; }
            set
            {
                if (myfamilledepenseid == value) return;
                myfamilledepenseid = value;

                this.RaisePropertyChanged(x => x.Myfamilledepenseid);
                Showclient = Myfamilledepenseid == 11;
                this.RaisePropertyChanged(x => x.Showclient);
                Showemployee = Myfamilledepenseid == 7 || Myfamilledepenseid == 6;
                this.RaisePropertyChanged(x => x.Showemployee);
            }
        }

        public depense depenseInfo;

        /// <summary>
        /// Copies the new selection into the editing properties, or prepares a blank depense when
        /// nothing is selected. Busy is cleared on every change.
        /// </summary>
        protected override void OnSelectedEntityChanged()
        {
            base.OnSelectedEntityChanged();
            Busy = false;
            if (SelectedEntity != null)
            {
                Selecteddepense = SelectedEntity;
                ISNEW = false;
                Montantnet = Selecteddepense.montant;
                TileEdit = "Détails depense:" + SelectedEntity.depenseid.ToString();
                Myagencebid = Selecteddepense.agencebid;
                this.RaisePropertyChanged(vm => vm.Myagencebid);
                Myfamilledepenseid = Selecteddepense.familledepenseid;
                this.RaisePropertyChanged(vm => vm.Myfamilledepenseid);
                Myclientid = Selecteddepense.clientid.HasValue ? Selecteddepense.clientid.Value : 0;
                this.RaisePropertyChanged(vm => vm.Myclientid);
                Myemployeeid = Selecteddepense.employeeid.HasValue ? Selecteddepense.employeeid.Value : 0;
                this.RaisePropertyChanged(vm => vm.Myemployeeid);
                // For a cheque payment, the cheque list is reloaded to that single cheque before
                // Mychequeid is set.
                if (Selecteddepense.fchequeid != null)
                {
                    remplir_cheque(Selecteddepense.fchequeid.Value);
                    Mychequeid = Selecteddepense.fchequeid.Value;
                    this.RaisePropertyChanged(vm => vm.Mychequeid);
                }
                if (Mycurrentcbr != null)
                {
                    TileEdit = "Retour Argent:" + SelectedEntity.depenseid.ToString();
                
                }

            }
            else
            {
                // With no selection a fresh depense is used, and the amount, cheque, client and
                // employee are reset to 0 or null. Bank and family come from the new object's
                // default ids.
                Selecteddepense = new depense();
                this.RaisePropertyChanged(x => x.Selecteddepense);
              
                ISNEW = true;
                TileEdit = "Depense:Nouveau";
                Montantnet = 0;
                this.RaisePropertyChanged(x => x.Montantnet);
                Mychequeid = 0;
                Selectedcheque = null;
                this.RaisePropertyChanged(x => x.Mychequeid);
                this.RaisePropertyChanged(x => x.Selectedcheque);
                Myagencebid = Selecteddepense.agencebid;
                this.RaisePropertyChanged(vm => vm.Myagencebid);
                Myclientid = 0;
                this.RaisePropertyChanged(vm => vm.Myclientid);
                Myemployeeid = 0;
                this.RaisePropertyChanged(vm => vm.Myemployeeid);
                Myfamilledepenseid = Selecteddepense.familledepenseid;
                this.RaisePropertyChanged(vm => vm.Myfamilledepenseid);
                // In cbr mode a new entry is pre-filled: the amount becomes the cbr's netapayer
                // and the family is forced to 10, which through the setter also updates Showclient
                // and Showemployee.
                if (Mycurrentcbr != null)
                {
                    TileEdit = "Retour Argent:" + "Nouveau";
                    Montantnet = Mycurrentcbr.netapayer;
                    this.RaisePropertyChanged(x => x.Montantnet);
                    Myfamilledepenseid = 10;
                    this.RaisePropertyChanged(vm => vm.Myfamilledepenseid);
                }
            }
         
        }

        /// <summary>
        /// Delegates to the base and swallows any exception it throws.
        /// </summary>
        public override void UpdateSelectedEntity()
        {
            try
            {
                base.UpdateSelectedEntity();
               
            }
            catch (Exception ex)
            {

            }
        }
        List<Galvalia.Model.agenceb> _Lookupagences;
        /// <summary>
        /// Re-queried through agenceb.GetInfo on every read; the cached field is overwritten each
        /// time.
        /// </summary>
        public List<Galvalia.Model.agenceb> Lookupagences
        {
            get
            {
                    _Lookupagences = Galvalia.Model.agenceb.GetInfo(mycontext.agencebs).ToList();


                return _Lookupagences;
            }
            set
            {
                _Lookupagences = value;
                this.RaisePropertyChanged(x => x.Lookupagences);
            }
        }
        List<Galvalia.Model.modereglement> _Lookupmode;
        public List<Galvalia.Model.modereglement> Lookupmode
        {
            get
            {
                // Re-queried on every read, like the other lookup lists.
                _Lookupmode = Galvalia.Model.modereglement.GetInfo(mycontext.modereglements).ToList();
                return _Lookupmode;
            }
            set
            {
                _Lookupmode = value;
                this.RaisePropertyChanged(x => x.Lookupmode);
            }
        }
        bool _ischequier;
        /// <summary>
        /// Flag read by Selectedmode, remplir_cheque and the save path to decide whether cheques
        /// are picked from a list.
        /// </summary>
        public bool ISchequier
        {
            get { return _ischequier; }
            set
            {
                _ischequier = value;
                this.RaisePropertyChanged(vm => vm.ISchequier);
            }
        }
        Galvalia.Model.modereglement selectedmode;
        /// <summary>
        /// Mode ids above 1 show the cheque info fields. Mode 2 with ISchequier also shows the
        /// cheque picker and, for a new expense, reloads the available cheques. Because of this,
        /// ISchequier and Selectedagence should be set before the mode.
        /// </summary>
        public Galvalia.Model.modereglement Selectedmode
        {
            get { return selectedmode; }
            set
            {
                if (selectedmode == value)
                    return;
                selectedmode = value;
                this.RaisePropertyChanged(x => x.Selectedmode);
                
                if (value != null)
                {
                    _showinfocheque = value.modereglementid > 1;
                    this.RaisePropertyChanged(x => x.Showinfocheque);
                    
                }
                if (value != null)
                {

                    // Example: ISchequier true and mode 2 gives Showcheque true; mode 3 gives
                    // Showcheque false but Showinfocheque true; mode 1 hides both.
                    if (ISchequier && value.modereglementid == 2)
                    {
                        _showcheque = true;
                        _showinfocheque = true;
                        if(ISNEW)
                        {
                            remplir_cheque(null);
                        }
                       
                       
                    }
                    else
                    {
                        _showcheque = false;
                        _showinfocheque = value.modereglementid > 1;

                    }
                    // The Show properties' own setters raise no notification, so the backing
                    // fields are set directly and the notifications are raised here.
                    this.RaisePropertyChanged(x => x.Showcheque);
                    this.RaisePropertyChanged(x => x.Showinfocheque);
                }
            }
        }
        ObservableCollection<Galvalia.Model.cheque> _detcheques;
        /// <summary>
        /// Holds the cheques offered for selection; remplir_cheque replaces it and raises the
        /// change.
        /// </summary>
        public ObservableCollection<Galvalia.Model.cheque> Detcheques
        {
            get
            {
                try
                {
                    return _detcheques;
                }
                catch (Exception ex)
                {

                }
                return null;
            }
            set
            {
                _detcheques = value; this.RaisePropertyChanged(x => x.Detcheques);
            }
        }
        int _Mychequeid;
        public int Mychequeid
        {
            get { return _Mychequeid; }
            set
            {
                _Mychequeid = value;
                this.RaisePropertyChanged(x => x.Mychequeid);
                     
  
            }
        }
        Galvalia.Model.cheque _Selectedcheque;
        public Galvalia.Model.cheque Selectedcheque
        {
            get
            {
                return _Selectedcheque;
            }
            set
            {
                
                _Selectedcheque = value;
              
                this.RaisePropertyChanged(x => x.Selectedcheque);
             
            }
        }
        /// <summary>
        /// Rebuilds the cheque choices. It clears the current list, then for an existing expense
        /// loads only its own cheque, and for a new one loads the selected bank's status-4 cheques
        /// ordered by numero. When neither case applies, the list is left cleared.
        /// </summary>
        private void remplir_cheque(object obj)
        {
            try
            {
                 _detcheques?.Clear();
                
                if (ISchequier)
                {
                    if (!ISNEW && obj !=null)
                    {
                        // The id arrives boxed as object and its hash code is what is compared
                        // with chequeid. The first match becomes the selected cheque.
                        _detcheques = new ObservableCollection<cheque>(Model.cheque.GetInfo(mycontext.cheques.Where(x => x.chequeid == obj.GetHashCode()).AsNoTracking().OrderBy(x => x.numero)));
                        Selectedcheque = (from l in _detcheques select l).FirstOrDefault();
                        this.RaisePropertyChanged(x => x.Selectedcheque);

                    }
                    else if (ISNEW && Selectedagence!=null && Selectedmode!=null && Selectedmode.modereglementid == 2)
                    {
                        _detcheques = new ObservableCollection<cheque>(Model.cheque.GetInfo(mycontext.cheques.Where(x => x.agencebid == Selectedagence.agencebid && x.statuschequeid==4).OrderBy(x => x.numero)));
                     
                    }
                }
               
                    // Raised even when no reload happened, so the UI also picks up the cleared
                    // list.
                    this.RaisePropertyChanged(x => x.Detcheques);
                


            }
            catch (Exception ex)
            {

            }
        }
        bool _showcheque;
        /// <summary>
        /// Setter does not notify; Selectedmode raises the change itself after writing the field.
        /// </summary>
        public bool Showcheque
        {
            get
            {
                return _showcheque;
            }
            set
            {
                _showcheque = value;
            }
        }
        bool _showinfocheque;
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
            get;
            set;
        }
        public bool Showemployee
        {
            get;
            set;
        }

        Galvalia.Model.agenceb selectedagence;
        /// <summary>
        /// Always raises the change, even when the value is unchanged. For a new expense, each set
        /// reloads the available cheques for the bank.
        /// </summary>
        public Galvalia.Model.agenceb Selectedagence
        {
            get { return selectedagence; }
            set
            {
                if (selectedagence != value)
                    selectedagence = value;
                this.RaisePropertyChanged(x => x.Selectedagence);
                if (ISNEW)
                    {
                        remplir_cheque(null);
                }
               
            }
        }
        Galvalia.Model.familledepense selectedfamilledepense;
        /// <summary>
        /// Raises the change even when the value is unchanged; the family id used on save is read
        /// from here.
        /// </summary>
        public Galvalia.Model.familledepense Selectedfamilledepense
        {
            get { return selectedfamilledepense; }
            set
            {
                if (selectedfamilledepense != value)
                    selectedfamilledepense = value;
                this.RaisePropertyChanged(x => x.Selectedfamilledepense);

            }
        }
        List<Galvalia.Model.familledepense> _Lookupfamilledepense;
        /// <summary>
        /// Uses a tracking query on the shared context, unlike the client and employee lookups.
        /// </summary>
        public List<Galvalia.Model.familledepense> Lookupfamilledepense
        {
            get
            {
                _Lookupfamilledepense = Galvalia.Model.familledepense.GetInfo(mycontext.familledepenses.AsTracking()).ToList();
                return _Lookupfamilledepense;
            }
            set
            {
                _Lookupfamilledepense = value;
                this.RaisePropertyChanged(x => x.Lookupfamilledepense);
            }
        }
       public virtual depense Selecteddepense { get; set; }
        public virtual string TileEdit { get; set; }
        public virtual bool ISNEW { get; set; }


        RelayCommand _savedepenseCommand;
       

        /// <summary>
        /// Plain get and set with no notification; whatever assigns it decides which save logic it
        /// runs.
        /// </summary>
        public RelayCommand SavedepenseCommand
        {

            get
            {
                return _savedepenseCommand;
            }
            set
            {
                _savedepenseCommand = value;
            }
        }
        List<Galvalia.Model.client> _LookUpclients;
        public List<Galvalia.Model.client> LookUpclients
        {
            get
            {
                // Re-queried untracked on every read; the false argument is passed through to
                // client.GetclientInfo.
                _LookUpclients = Galvalia.Model.client.GetclientInfo(mycontext.clients.AsNoTracking(), false).ToList();
                return _LookUpclients;
            }
            set
            {
                _LookUpclients = value;
                this.RaisePropertyChanged(x => x.LookUpclients);
            }
        }
        List<Galvalia.Model.employee> _LookUpemployees;
        public List<Galvalia.Model.employee> LookUpemployees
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

        public bool CommandEnabled
        {

            get; set;

        }

        /// <summary>
        /// Cleared on every selection change; while it is true, MyCanExecutePredicate returns
        /// false.
        /// </summary>
        bool Busy;

        
        /// <summary>
        /// Validates the party, then inserts a new depense or updates the selected one through a
        /// fresh context. Afterwards it refreshes the parent cbr view, resets to a new entry and
        /// refreshes the list.
        /// </summary>
        private void ExecuteSavedepense(object o)
        {
            try
            {
                int? idemployee = null;
                long? idclient = null;
                // A positive employee id overrides the client: with client 5 and employee 3, the
                // row gets employeeid 3 and clientid null.
                if (Myclientid > 0)
                {
                    idclient = Myclientid;
                }
                if (Myemployeeid > 0)
                {
                    idemployee = Myemployeeid;
                    idclient = null;
                }
                // Families 6 and 7 need an employee and family 11 needs a client. A failed check
                // shows a message and returns before New and Refresh run.
                if(Myfamilledepenseid == 7 || Myfamilledepenseid == 6 )
                {
                    if(Myemployeeid<=0)
                    {
                        MessageBox.Show("Employee non valide"); return;
                    }
                }
                if (Myfamilledepenseid == 11)
                {
                  if(Myclientid<=0)
                    {
                        MessageBox.Show("Client non valide"); return;
                    }
               }
                if (ISNEW)
                {
                   
                   // The number typed by the user is used unless a listed cheque is chosen. In
                   // that case the cheque's id and number are taken instead, and the cheque is
                   // linked through fchequeid.
                   string numero = Selecteddepense.numero;
                    int? IDC = null;
                    
                    if (ISchequier && Selectedcheque != null && Showcheque)
                    {
                        IDC = Selectedcheque.chequeid;
                        numero = Selectedcheque.numero;

                    }
                   // Modes 2 and 3 need a non-empty number. Selectedmode, Selectedagence and
                   // Selectedfamilledepense must all be non-null here, because their ids are read
                   // directly.
                   if(Selectedmode.modereglementid == 2 || Selectedmode.modereglementid == 3)
                    {
                        if(numero==null || numero =="")
                        {
                            MessageBox.Show("Numero de cheque non valide");return;
                        }
                    }


                    using (var context = new departmentContext())
                    {
                        // Builds a new entity instead of saving Selecteddepense itself. It copies
                        // the typed fields and takes cbrid from the constructor, so entries made
                        // in cbr mode stay linked to that record.
                        context.depenses.Add(new Model.depense { libelle = Selecteddepense.libelle, description = Selecteddepense.description, montant = Montantnet, modereglementid = Selectedmode.modereglementid, agencebid = Selectedagence.agencebid, familledepenseid = Selectedfamilledepense.familledepenseid, date = Selecteddepense.date, datecreation = Selecteddepense.datecreation, echeance = Selecteddepense.echeance, observation = Selecteddepense.observation, numero = numero, fchequeid = IDC, benificiaire = Selecteddepense.benificiaire, cbrid = cbrid, clientid = idclient, employeeid = idemployee });
                        context.SaveChanges();
                    }

                }
                else
                {

                    using (var cont = new departmentContext())
                    {
                        // The edited object is attached to a new context, overwritten from the
                        // editor properties and then marked Modified, so every column is written
                        // back, including fields changed through bindings.
                        cont.depenses.Attach(Selecteddepense);
                        Selecteddepense.montant = Montantnet;
                        Selecteddepense.modereglementid = Selectedmode.modereglementid;
                        Selecteddepense.familledepenseid = Selectedfamilledepense.familledepenseid;
                        Selecteddepense.agencebid = Selectedagence.agencebid;
                        Selecteddepense.clientid = idclient;
                        Selecteddepense.employeeid = idemployee;
                        cont.Entry(Selecteddepense).State = EntityState.Modified;
                        cont.SaveChanges();
                    }

                }
               

                if (cbrid != null)
                {
                    (((ISupportParentViewModel)this).ParentViewModel as cbrViewModel).myrefresh() ;
                }
            }
            catch (Exception ex)
            {
                // Errors are only shown; execution then falls through to New and Refresh.
                MessageBox.Show(ex.Message);
            }
            New();
            Refresh();
        }
        /// <summary>
        /// Enables saving only when there is an expense object and a positive amount; for example,
        /// Montantnet 0 disables it.
        /// </summary>
        private bool SavedepenseCanExecute(object o)
        {
            if (Selecteddepense == null || Montantnet <= 0)
                return false;
            else
                return true;
        }
        
        /// <summary>
        /// Requires a non-empty libelle and no Busy state.
        /// </summary>
        private bool MyCanExecutePredicate()
        {
            if (Selecteddepense == null || string.IsNullOrEmpty(Selecteddepense.libelle) || Busy)
                return false;
            else
                return true;

        }

        [Command]
        public void Printdepense(object obj)
        {
            try
            {
                // Prints the current selection through mycalcul.Printdepense.
                mycalcul.Printdepense(SelectedEntity);

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        [Command]
        public void Print(string obj)
        {
            try
            {
                var t = "";
                switch (obj)
                {
                    case "0":
                        if (SelectedEntity != null)
                        {
                            mycalcul.Printdepense(SelectedEntity);
                        }
                        break;
                    case "1":
                        if (datedebut != null)
                        {
                            // With only an end date the caption starts directly with " AU : ...";
                            // with neither date it stays empty.
                            t = "Periode DU : " + datedebut.Value.ToShortDateString();
                        }
                        if (datefin != null)
                        {
                            t = t + " AU : " + datefin.Value.ToShortDateString();
                        }
                        var vss = grid_detail.VisibleItems;
                        // The visible grid items are cast back to depense and copied into a new
                        // collection, so the printout follows the grid's current filtering and
                        // sorting.
                        mycalcul.PrintMydepenseliste(new ObservableCollection<depense>((grid_detail.VisibleItems as ObservableCollection<object>).Select(x => x as depense).ToList()), t);
                        break;
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }
    }
}
