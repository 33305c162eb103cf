/*
 * Backs a list screen of transfer vouchers read through the vcollbontransfertsview projection,
 * with date filtering, saved grid layouts, and commands to create, open, delete and print
 * vouchers. The constructor picks a layout from Lookupviews, derives a start date from the user's
 * rights and calls Valider. Valider is the common path: filterbontransfert turns the dates into
 * FilterExpression, then the Tilefiltre summary is rebuilt, and the selection setters,
 * FilterStatus, MyReset and Refresh all end there. loadgrid captures the view's GridControl and
 * clears _is_first, after which Myviewid changes broadcast "Myviewrefrech"; OnEntitiesAssigned and
 * Print then work through that grid.
 */
using DevExpress.Data.Filtering;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using Syncfusion.Data;
using System.Globalization;
using System.Drawing.Printing;
using System.Windows.Controls;
using System.Data.Common;
using DevExpress.Xpf.Grid;

using DevExpress.Xpf.Core.Native;
using System.Collections.ObjectModel;
using System.Data;
using DevExpress.Xpf.Grid.TreeList;
using System.Windows;
using System.Windows.Input;


using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.ViewModel;
using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using DevExpress.Mvvm;
using System.Linq;
using System.Linq.Expressions;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.DataAnnotations;
using Galvalia.Common;
using Galvalia.Views.Stock;


namespace Galvalia.ViewModels {
	/// <summary>
	/// Adds a filter panel, saved column layouts and document commands to the base collection view
	/// model, and disposes mycontext through its own Dispose.
	/// </summary>
	public class bontransfertCollectionViewModel : Galvalia.Common.CollectionViewModel<vcollbontransfertsview, long, IdepartmentContextUnitOfWork>, IDisposable {
	   
        /// <summary>
        /// Cache for myusers; it stays null until the getter first succeeds, then holds a
        /// no-tracking snapshot of the users table.
        /// </summary>
        private ObservableCollection<user> _myusers  ;
        private bool _isloaded;
        /// <summary>
        /// Guards Dispose(bool) so mycontext is released at most once.
        /// </summary>
        private bool disposedValue;
        /// <summary>
        /// Builds the instance through ViewModelSource so the POCO runtime adds its generated
        /// members, such as the commands for the [Command] methods; a null factory falls through to
        /// the constructor's default.
        /// </summary>
        public static bontransfertCollectionViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null) {
			return ViewModelSource.Create(() => new bontransfertCollectionViewModel(unitOfWorkFactory));
		}
        public ICommand FilterCommand { get; set; }		
        /// <summary>
        /// Starts as an empty collection; only the setter replaces it, raising the change so bound
        /// lists rebind.
        /// </summary>
        private ObservableCollection<mygroupeproduit> _Listefournisseurs = new ObservableCollection<mygroupeproduit>();
        /// <summary>
        /// Stays true until loadgrid runs; while it is true, Myviewid changes send no Myviewrefrech
        /// message, so the constructor can pick a layout before any grid exists.
        /// </summary>
        private bool _is_first = true;
        /// <summary>
        /// Rows are projected with GetbtInfo(query, 2); setup then runs in a fixed order: class
        /// name, layout id, start date from the user's rights, and last Valider, which turns that
        /// start date into the first FilterExpression.
        /// </summary>
        protected bontransfertCollectionViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
            : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.vcollbontransfertsviews, query => vcollbontransfertsview.GetbtInfo(query, 2))
        {

            // loadgrid later passes this name to Affectcolumns together with Myviewid.
            Classename = "btCollectionView";

            this.RaisePropertyChanged(x => x.Classename);
            // A layout flagged isdefault wins and one flagged standard is the fallback; if neither
            // exists Myviewid stays 0. Lookupviews returns null after an error, hence the
            // null-conditional.
            var defaultview = Lookupviews?.Where(x => x.isdefault).FirstOrDefault();
            if (defaultview != null)
            {

                Myviewid = defaultview.masterviewid;


            }
            else
            {
                var standardview = Lookupviews?.Where(x => x.standard).FirstOrDefault();
                if (standardview != null)
                {
                    Myviewid = standardview.masterviewid;
                    this.RaisePropertyChanged(x => x.Myviewid);
                }
            }

            // Both values come from the current user's rights record; Myreculid is used as a
            // number of days back from today.
            Myafficheid = mydbinit.CurrentUser.userdroit.modeblid;
            Myreculid = mydbinit.CurrentUser.userdroit.reculachatid;
            // Example: Myreculid 30 sets the start 30 days before now, keeping the time of day; 0
            // or a negative value falls back to January 1 of the current year.
            if (Myreculid > 0)
            {
                datedebut = DateTime.Now.AddDays(-Myreculid);
                this.RaisePropertyChanged(x => x.datedebut);
            }
            else
            {
                datedebut = new DateTime(DateTime.Now.Year, 01, 01);
                this.RaisePropertyChanged(x => x.datedebut);
            }
                      

            var rowcount = this.Entities.Count;
           
            Valider();
        }
         private bool refrechcolumns = true;
        protected override void OnEntitiesLoaded(IdepartmentContextUnitOfWork unitOfWork, IEnumerable<vcollbontransfertsview> entities) {
            base.OnEntitiesLoaded(unitOfWork, entities);          
        }		
         public string TypeGroupe { get; set; }
         /// <summary>
         /// When true, filterbontransfert returns at once until a Selectedfournisseur is chosen,
         /// leaving the previous FilterExpression in place.
         /// </summary>
         public  bool IsGroup { get; set; }
         public Int32 TypefilterIndex { get; set; }
         /// <summary>
         /// Loaded on first read and reused afterwards. An error while reading the users table is
         /// swallowed and null is returned; because the cache is still null, the next read tries
         /// again.
         /// </summary>
         public ObservableCollection<user> myusers
         {
             get
             {
               try
               {
                 if (_myusers == null)
                 {
                     _myusers = new ObservableCollection<user>(mycontext.users.AsNoTracking());
                 }

                 return _myusers;
                }
               catch (Exception ex)
               {

                }
                return null;

             }
             set
             {
                 _myusers = value;
                 this.RaisePropertyChanged(x => x.myusers);
             }
         }
         /// <summary>
         /// An exception from the base load is swallowed, so the screen stays open with no message.
         /// </summary>
         public override void OnLoaded()
         {
             try
             {
                 base.OnLoaded();
             }
             catch (Exception ex)
             {

             }
         }
         public  ObservableCollection<mygroupeproduit> Listefournisseurs
         {
             get
             {
              try
                {
                 return _Listefournisseurs;
                }
             catch (Exception ex)
             {

             }
                return null;

             }
             set
             {
                 _Listefournisseurs = value;
                 this.RaisePropertyChanged(x => x.Listefournisseurs);
             }
         }
         private mygroupeproduit mySelectedfournisseur;
        /// <summary>
        /// Setting the same instance does nothing. A non-null choice reruns Valider before the
        /// change notification is raised; setting null only updates the property and does not
        /// refilter.
        /// </summary>
        public mygroupeproduit Selectedfournisseur
        {
            get
            {
                return this.mySelectedfournisseur ;
            }
            set
            {
                if (this.mySelectedfournisseur == value)
                    return; 
                this.mySelectedfournisseur = value;
                if (this.mySelectedfournisseur != null)
                {
                    Valider();
                }
                this.RaisePropertyChanged(x => x.Selectedfournisseur);
            }
        }	
        private typefacture _SelectedTypefacture;
        /// <summary>
        /// Same pattern as Selectedfournisseur: an equal value is ignored and a non-null value
        /// reruns Valider, whose Tilefiltre text then includes this type's libelle.
        /// </summary>
        public typefacture SelectedTypefacture
        {
            get
            {
                return this._SelectedTypefacture;
            }
            set
            {
                if (this._SelectedTypefacture == value)
                    return;
                this._SelectedTypefacture = value;
                if (this._SelectedTypefacture != null)
                {
                    Valider();
                }
                this.RaisePropertyChanged(x => x.SelectedTypefacture);
            }
        }		
        private ObservableCollection<typefacture> _ListeTypes;
         /// <summary>
         /// Built once from the typefactures table, with an extra entry appended at the end. On an
         /// error it returns null and retries on the next read.
         /// </summary>
         public ObservableCollection<typefacture> ListeTypes
		 {
          get
              {
              try
               {
                 if (_ListeTypes == null)
                 {
                     _ListeTypes = new ObservableCollection<typefacture>(mycontext.typefactures);
                     // Id 0 with the label "Tous" gives the picker an all-types choice; the entry
                     // exists only in this collection and is never added to the context.
                     _ListeTypes.Add(new typefacture { typefactureid = 0, libelle = "Tous" ,description=""});
                 }
                 return _ListeTypes;
                  }
               catch (Exception ex)
               {

               }
                  return null;

              }
              set
              {
                 _ListeTypes = value;
                 this.RaisePropertyChanged(x => x.ListeTypes);
              }
          }
        private ObservableCollection<etatbl> _etats;
         /// <summary>
         /// Loaded once from the etatbls table for the state picker; like the other lookups, an
         /// error returns null and the still-empty cache makes the next read retry.
         /// </summary>
         public  ObservableCollection<etatbl> etats
         {
             get
             {
              try
               {
                 if (_etats == null)
                 {
                     _etats = new ObservableCollection<etatbl>(mycontext.etatbls);

                 }
                 return _etats;
               }
             catch (Exception ex)
             {

             }
                return null;

             }
             set
             {
                 _etats = value;
                 this.RaisePropertyChanged(x => x.etats);
             }
         }
         /// <summary>
         /// Inserted verbatim into Tilefiltre by Valider; a null value adds nothing because string
         /// concatenation treats null as empty.
         /// </summary>
         public  string Tilefournisseur { get; set; }
         
        /// <summary>
        /// Registers after the base setup; every EntityMessage for creglement entities, whatever
        /// kind of change it reports, reruns Refresh and with it the filter and layout reload.
        /// </summary>
        protected override void OnInitializeInRuntime()
        {
            base.OnInitializeInRuntime();
            Messenger.Default.Register<EntityMessage<creglement, long>>(this, x =>
            {
                this.Refresh();               
            });
        }
        /// <summary>
        /// Opens an empty voucher editor in a new tab. ParentViewModel links the editor back to
        /// this list, and the null factory with the Inherit policy is passed to the editor's
        /// Create.
        /// </summary>
        public override void New() {
        try {
            ViewModelInitInfo info = new ViewModelInitInfo {
                UnitOfWorkPolicy = UnitOfWorkPolicy.Inherit,
                UnitOfWorkFactory = null,
                IsSharedTreeRoot = false
            };
            // The key is a fixed prefix plus today's long date, so it changes only from one day to
            // the next.
            string key = "bontransfertViewNew" + DateTime.Now.ToLongDateString();

            var viewModel = bontransfertViewModel.Create(null,info,key);
            viewModel.ParentViewModel = this;
            var tabItem = new TabItem(new Views.bontransfertwindowView(viewModel) { DataContext = viewModel }, "Nouveau Bon Transfert", key);
            DevAVDbViewModel.DefaultMenu.Adddetail(tabItem);
        }
        catch(Exception ex)
        {
            // Any failure while building the editor is shown in a message box instead of
            // propagating.
            DXMessageBox.Show(ex.Message);
        }
        }
		/// <summary>
		/// Loads the full voucher by id through GetbontransfertInfo and opens it in a tab keyed by
		/// that id, so opening the same voucher twice produces the same key; the tab title shows
		/// the voucher number.
		/// </summary>
		public override void Edit(vcollbontransfertsview projectionEntity) {
            try
            {
                if (projectionEntity != null)

                {
                    
                   
                    bontransfert myproject =   bontransfert.GetbontransfertInfo(mycontext.bontransferts.Where(x=>x.bontransfertid ==  projectionEntity.bontransfertid)).FirstOrDefault();
                    // The state label is copied from the grid row rather than read again from the
                    // database.
                    myproject.etatbontransfertlibelle = projectionEntity.etatlibelle;
                    ViewModelInitInfo info = new ViewModelInitInfo
                    {
                        UnitOfWorkPolicy = UnitOfWorkPolicy.Inherit,
                        PrimaryKey = myproject.bontransfertid,
                        UnitOfWorkFactory = null,
                        IsSharedTreeRoot = false
                    };
                    string key = string.Format("bontransfertsview {0}", myproject.bontransfertid);
                    var viewModel = bontransfertViewModel.Create(null, info, key);
                    viewModel.ParentViewModel = this;
                    var tabItem = new TabItem(new Views.bontransfertwindowView(viewModel) { DataContext = viewModel }, string.Format("Bon Transfert {0}", myproject.bontransfertnumero), key);
                    DevAVDbViewModel.DefaultMenu.Showdetail(tabItem);
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
		}
        /// <summary>
        /// Checks run in order: null row, user confirmation, the deletedocachat right, then a state
        /// check. Rows with etatbontransfertid above 1 also need userdroitid 1 or lower and a
        /// second confirmation naming the state. For example, state 2 with userdroitid 3 is
        /// refused, while state 1 skips this block.
        /// </summary>
        public override void Delete(vcollbontransfertsview projectionEntity) {
            try {
                if (projectionEntity == null) 
                {
                    return;
                }
                if (DXMessageBox.Show(Galvalia.Localization.ViewResources.Confirmation, Galvalia.Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
                {


                    return;

                }
                if (mydbinit.verifdroitbyname("deletedocachat")==false) {
                    DXMessageBox.Show("Suppression non autorisé");
                    return;
                }
                if (projectionEntity.etatbontransfertid > 1) 
                {
                    if (mydbinit.CurrentUserdroit.userdroitid > 1)
                    {
                        DXMessageBox.Show("Suppresion non autorié");
                        return;
                    }
                    if (DXMessageBox.Show("Attention", "Bontransfert est " + projectionEntity.etatlibelle + " Voulez vous continuer ????", MessageBoxButton.YesNo) == MessageBoxResult.No)
                    {


                        return;

                    }
                }

                // The delete runs in its own short-lived context, separate from mycontext.
                // A failure in this block shows the error and stops before the row is reported
                // deleted or the list reloads.
                using (departmentContext ctx = new departmentContext())
                {
                    try
                    {
                        // If the row no longer exists, FirstOrDefault returns null and Remove
                        // throws; the inner catch shows the message and the method returns.
                        bontransfert projectentity = ctx.bontransferts.Where(x => x.bontransfertid == projectionEntity.bontransfertid).FirstOrDefault();
                        ctx.bontransferts.Remove(projectentity);
                        var et= ctx.SaveChanges();
                    }
                    catch(Exception ex)
                    {
                        DXMessageBox.Show(ex.Message);
                        return;
                    }
                }

                // Runs only after SaveChanges succeeded; it tells the base about the removal and
                // then reloads so the list matches the database.
                OnEntityDeleted(projectionEntity.bontransfertid, projectionEntity);
                LoadEntities(true);

            }
            catch (Exception ex){
                 DXMessageBox.Show(ex.Message);
            }
        }
		/// <summary>
		/// Reloads through the base, reapplies the filter through Valider, then rereads the
		/// layouts. Myviewid is saved first and written back afterwards so the selected layout
		/// survives; once the grid is loaded, writing it also sends Myviewrefrech.
		/// </summary>
		public override void Refresh()
        {
            
            base.Refresh();
          Valider();
            if (refrechcolumns)
            {
                var x = Myviewid;
                // Refills the layout cache directly; the Lookupviews notification makes bound
                // controls read the getter, which queries again.
                _view = mydbinit.GetListMasterview("btCollectionView", mycontext);
                this.RaisePropertyChanged(x1 => x1.Lookupviews);
                Myviewid = x;
                this.RaisePropertyChanged(x1 => x1.Myviewid);
            }
        }
        /// <summary>
        /// Set once by loadgrid from the view's GridControl; OnEntitiesAssigned skips the grid
        /// while it is null, and Print reads its selection and visible rows.
        /// </summary>
        public GridControl grid_detail { get; set; }
        private int _Myviewid;
         /// <summary>
         /// Each set raises the change even when the value is the same; after loadgrid has run it
         /// also sends the plain string message "Myviewrefrech" to any registered listener.
         /// </summary>
         public int Myviewid
        {
            get {
                return _Myviewid;
            }
            set
            {
                _Myviewid = value;
                this.RaisePropertyChanged(x => x.Myviewid);
                if (_is_first == false && refrechcolumns)
                {
                     Messenger.Default.Send("Myviewrefrech");
                }
            }
        }
        private masterview _Selectedview;
        public masterview Selectedview
        {
            get {
                return _Selectedview;
            }
            set
            {
                _Selectedview = value;
                this.RaisePropertyChanged(x => x.Selectedview);
            }
        }
        private List<masterview> _view;
        /// <summary>
        /// Queries the layouts on every read instead of relying on _view as a cache. If none exist
        /// and there is also no masterviewclasse row named btCollectionView, it creates that row
        /// and one public Standard layout, then queries again. If the class row exists but has no
        /// layouts, an empty list is returned; any error returns null.
        /// </summary>
        public List<masterview> Lookupviews
        {
            get
            {
             try
               {
                _view = mydbinit.GetListMasterview("btCollectionView", mycontext);
                if (_view.Any() != true)
                {
                    // AsNoTracking keeps this existence check from attaching rows to mycontext.
                    var eds = mycontext.masterviewclasses.AsNoTracking().Where(x => x.libelle == "btCollectionView").FirstOrDefault();
                    if (eds == null)
                    {
                        try
                        {
                            // The seed uses its own context, and both new rows go out in one
                            // SaveChanges, so they are stored together or not at all; an error is
                            // swallowed and the query below returns whatever exists.
                            using var ctx = new departmentContext();
                            ctx.masterviewclasses.Add(new Model.masterviewclasse() {libelle = "btCollectionView",tablename = "vcollbontransfertsview", titre = "Bontransferts", isvisible = true});
                            ctx.masterviews.Add(new masterview() { classename = "btCollectionView", libelle = "Standard", standard = true, ispublic = true, tablename = "vcollbontransfertsview" });
                            ctx.SaveChanges();
                        }
                        catch (Exception ex)
                        {

                        }
                        _view = mydbinit.GetListMasterview("btCollectionView", mycontext);
                    }

                }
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
        [Command]
		public void MyReset() {
            try {
                datedebut = null;
                datefin = null;
                Tilestatus = "";
                if(Selectedetats != null)
                {
                    Selectedetats.Clear();
                }
                Tileetat = "";
                indexstatus = 0;
                Valider();
            }
            catch (Exception ex)
            {
            }
        }
		[Command]
		public void ValiderDate() {
            try {
                Valider();
            }
            catch (Exception ex){
               DXMessageBox.Show(ex.Message);
            }
        }
		[Command]
		public void Valider() {
            try {
                ISOPEN = false;
                this.RaisePropertyChanged(x => x.ISOPEN);
                filterbontransfert();
                if (SelectedTypefacture != null)
                {
                    Tilefiltre = "Filtre    Type : " + SelectedTypefacture.libelle + " " + Tilefournisseur + "    " + MycurrentFilterDate + "   " + Tileetat + "         " + Tilestatus;
                }
                else
                {
                    Tilefiltre = "Filtre     " + Tilefournisseur + "    " + MycurrentFilterDate + "   " + Tileetat + "         " + Tilestatus;
                }
                this.RaisePropertyChanged(x => x.Tilefiltre);
            }
            catch (Exception ex){
               DXMessageBox.Show(ex.Message);
            }
        }
        [Command]
		public void FilterStatus(object obj) {
            try {
                if(obj == null)
                {
                    return;
                }
                indexstatus = Convert.ToInt32(obj);
                switch (obj.ToString()) {
                //0 = tous   1= soldé     2=acompte   3=-Non soldé
                case "0":
                    Tilestatus = "Status : Tous";
                    break;
                case "1":
                    Tilestatus = "Status : Soldée";
                    break;
                case "2":
                    Tilestatus = "Status : Acompte";
                    break;
                case "3":
                    Tilestatus = "Status : Non Soldée";
                    break;
                
            }
                this.RaisePropertyChanged(x => x.Tilestatus);
                Valider();
            }
            catch (Exception ex){}
        }
        /// <summary>
        /// Builds the expression assigned to FilterExpression. With both dates set, rows whose
        /// bontransfertdate day lies between them, inclusive, pass; with one date the range is open
        /// on the other side; with neither, only the accept-all typefilter remains. The comparisons
        /// use .Date, so a start set 30 days ago at 15:00 still admits rows from that morning.
        /// </summary>
        private  void filterbontransfert() {
        try {
                    // Grouped mode without a chosen supplier leaves FilterExpression and
                    // MycurrentFilterDate as they were.
                    if(IsGroup == true && Selectedfournisseur == null) {
                        return;
                    }                

                    Expression<Func<vcollbontransfertsview, bool>> typefilter = m => true;
                    Expression<Func<vcollbontransfertsview, bool>> datefiltre1 = null;
                    MycurrentFilterDate = "";
                    var c = CultureInfo.CurrentCulture;

                    List<int> Listid = new List<int>();


                    if (Selectedetats != null)
                    {
                        foreach (etatbl w in Selectedetats)
                        {
                            Listid.Add(w.etatblid);
                        }

                    }

                    if (datedebut.HasValue && datefin.HasValue)
                    {
                            // The lambdas read datedebut and datefin through this, so their values
                            // are taken when the expression is evaluated, not when it is built.
                            datefiltre1 = m => m.bontransfertdate.Date >= Convert.ToDateTime(datedebut).Date && (m.bontransfertdate.Date <= Convert.ToDateTime(datefin).Date);
                            MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString() + " AU :" + Convert.ToDateTime(datefin).ToShortDateString();

                    }
                    else if (datedebut.HasValue)
                    {
                        datefiltre1 = m => m.bontransfertdate.Date >= Convert.ToDateTime(datedebut).Date;
                        MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString();

                    }
                    else if (datefin.HasValue)
                    {
                        datefiltre1 = m => m.bontransfertdate.Date <= Convert.ToDateTime(datefin).Date;
                        MycurrentFilterDate = "Date  AU :" + Convert.ToDateTime(datefin).ToShortDateString();

                    }
                
               
                // typefilter is never null at this point, so a date filter is joined to it with
                // And, and otherwise the accept-all typefilter alone becomes the filter.
                Expression<Func<vcollbontransfertsview, bool>> filter = null;

                if (typefilter != null && datefiltre1 != null)
                {
                    filter = And(datefiltre1, typefilter);
                }                

                else if (typefilter != null)
                {
                    filter = typefilter;
                }
                else if (datefiltre1 != null)
                {
                    filter = datefiltre1;
                }

                this.FilterExpression = filter;
                
            }
            catch (Exception ex){
               DXMessageBox.Show(ex.Message);
            }

           
        }
        /// <summary>
        /// After the base assigns Entities, the captured grid is pointed at the same collection;
        /// any error here is ignored.
        /// </summary>
        protected override void OnEntitiesAssigned(Func<vcollbontransfertsview> getSelectedEntityCallback) {
            base.OnEntitiesAssigned(getSelectedEntityCallback);
            try
            {
                if(grid_detail != null)
                {
                    grid_detail.ItemsSource = Entities;
                }     
            }
            catch(Exception ex) { }
        }
        protected override void OnFilterExpressionChanged() {
            base.OnFilterExpressionChanged();
        }
        [Command]
        public virtual void  loadgrid(object obj) {
        try
        {
            MyfirstSorting = true;
            if (obj != null)
            {
              if(grid_detail == null)
                 {
                    grid_detail = (GridControl)obj;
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

        [Command()]
        public void Print(string obj)
        {
            try
            {
                #region Imprimante
                if (mydbinit.verifdroitbyname("printlisttransfert") == false)
                { return; }
                switch (obj)
                {

                    case "1":// par date page
                        string titre = "";
                        if (datedebut != null)
                        {
                            titre = titre + "Periode DU : " + datedebut.Value.ToShortDateString();
                        }
                        if (datefin != null)
                        {
                            titre = titre + " AU : " + datefin.Value.ToShortDateString();
                        }
                        var MypageLDF = new ObservableCollection<vcollbontransfertsview>((this.grid_detail.VisibleItems as ObservableCollection<object>).Select(x => x as vcollbontransfertsview).ToList());


                        break;
                    case "0":
                        // More than one selected row switches to the multi-voucher dialog; with
                        // one row or none, only SelectedEntity is printed.
                        if (this.grid_detail.SelectedItems != null && this.grid_detail.SelectedItems.Count > 1)
                        {
                            ObservableCollection<vcollbontransfertsview> listtransfert = new ObservableCollection<vcollbontransfertsview>((this.grid_detail.SelectedItems as ObservableCollection<object>).Select(x => x as vcollbontransfertsview).ToList());
                            var item= listtransfert.FirstOrDefault();
                            printtransfertmultipleView printtransfert = new printtransfertmultipleView(item.siteid, item.siterecepteurid, listtransfert);
                            printtransfert.ShowDialog();

                        }
                        else
                        {
                            if (this.SelectedEntity != null)
                            {
                                // The grid row is only the projection, so the full voucher is
                                // reloaded by id before being passed to PrintMybontransfert.
                                var myentity = bontransfert.GetbontransfertInfo(mycontext.bontransferts.Where(x => x.bontransfertid == this.SelectedEntity.bontransfertid)).FirstOrDefault();
                                mycalcul.PrintMybontransfert(myentity, true);
                            }
                        }
                        break;
                    case "2":
                        if (this.grid_detail.SelectedItems != null && this.grid_detail.SelectedItems.Count > 1)
                        {
                            ObservableCollection<vcollbontransfertsview> listtransfert = new ObservableCollection<vcollbontransfertsview>((this.grid_detail.SelectedItems as ObservableCollection<object>).Select(x => x as vcollbontransfertsview).ToList());
                            var item = listtransfert.FirstOrDefault();
                            printtransfertmultipleView printtransfert = new printtransfertmultipleView(item.siteid, item.siterecepteurid, listtransfert);
                            printtransfert.ShowDialog();
                        }
                        else { 
                        printtransfertmultipleView printtransfert = new printtransfertmultipleView(0, 0,null);
                        printtransfert.ShowDialog();
                        
                        }
                        break;

                }
                #endregion
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        #region IDispsable
        /// <summary>
        /// Releases mycontext only when called from Dispose() and only on the first call; the field
        /// is set to null once it has been released.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (!disposedValue)
            {
                if (disposing)
                {                   
                    mycontext?.Dispose();
                    mycontext = null;                   
                }
                disposedValue = true;
            }
        }
		/// <summary>
		/// Follows the usual dispose pattern; the class declares no finalizer of its own, and
		/// SuppressFinalize is called after the managed cleanup.
		/// </summary>
		public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
        /// <summary>
        /// Reruns Refresh for a creglement entity message, the same action as the handler
        /// registered in OnInitializeInRuntime.
        /// </summary>
        private void her(EntityMessage<creglement, long> x)
        {
            this.Refresh();
        }
    }
}
