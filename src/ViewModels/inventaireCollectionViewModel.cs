/*
 * A DevExpress MVVM collection view model that lists inventory records (inventaire) from the
 * department unit of work, narrows them by opening date and opens detail tabs to create or edit
 * one. The constructor picks a saved grid layout and a start date from the current user's rights,
 * then calls Valider. Valider rebuilds FilterExpression through filterinventaire and composes the
 * Tilefiltre caption. The grid control is captured by loadgrid; after that, a change to Myviewid
 * broadcasts "Myviewrefrech", and each reload is pushed into that grid by OnEntitiesAssigned.
 * Lookup lists are read lazily from mycontext, which Dispose releases.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Windows.Input;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using Galvalia.Model;
using Galvalia.Views;
using DevExpress.Xpf.Grid;
using Galvalia.Common;
using DevExpress.Xpf.Editors;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Collections;

using System.Data;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;

using Galvalia.departmentContextDataModel;
using System.ComponentModel.DataAnnotations;

using System.Net.Http;
using Syncfusion.XlsIO;
using Microsoft.EntityFrameworkCore;

using System.Globalization;
using System.Net.Http.Headers;

namespace Galvalia.ViewModels
{
	/// <summary>
	/// The entity type doubles as the projection type, keyed by long; IDisposable lets the owner
	/// release mycontext through Dispose.
	/// </summary>
	public class  inventaireCollectionViewModel : CollectionViewModel<inventaire,long, IdepartmentContextUnitOfWork>,IDisposable
	{
		/// <summary>
		/// Going through ViewModelSource builds the POCO proxy, which turns the [Command] methods
		/// into bindable commands; a null factory is replaced in the constructor by
		/// UnitOfWorkSource's default.
		/// </summary>
		public static inventaireCollectionViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
		{
			return ViewModelSource.Create(() => new inventaireCollectionViewModel(unitOfWorkFactory));
		}
		public ICommand FilterCommand { get; set; }
        /// <summary>
        /// Starts as an empty collection, so the getter returns null only if a caller assigns null.
        /// </summary>
        private ObservableCollection<mygroupeproduit> _Listefournisseurs = new ObservableCollection<mygroupeproduit>();
        private ObservableCollection<user> _myusers;
        
        /// <summary>
        /// Stays true until loadgrid runs; while it is true, the Myviewid setter sends no
        /// "Myviewrefrech", so layout choices made in the constructor do not ask for a column
        /// refresh before a grid exists.
        /// </summary>
        bool _is_first = true;
        bool _isloaded = false;
        private mygroupeproduit mySelectedfournisseur=default(mygroupeproduit);
        private typefacture _SelectedTypefacture = default(typefacture);
        private ObservableCollection<typefacture> _ListeTypes;
        private ObservableCollection<etatbl> _etats;
        /// <summary>
        /// The base class gets the inventaires set and a projection through
        /// inventaire.GetinventaireInfo, which it applies to each query it loads.
        /// </summary>
        protected inventaireCollectionViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
		: base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.inventaires, query => inventaire.GetinventaireInfo(query))
		{        
            // Classename is later passed to Affectcolumns in loadgrid along with Myviewid.
            Classename = "inventaireCollectionView";

            RaisePropertyChanged(x => x.Classename);
            // Layout choice: the view flagged isdefault wins; otherwise the first standard view is
            // used; if neither exists, Myviewid keeps 0. The null-conditional covers Lookupviews
            // returning null when its query throws.
            masterview _mydefault = Lookupviews?.Where(x => x.isdefault).FirstOrDefault();
            if (_mydefault != null)
            {
                Myviewid = _mydefault.masterviewid;
            }
            else
            {
                masterview _mystandard = Lookupviews?.Where(x => x.standard).FirstOrDefault();
                if (_mystandard != null)
                {
                    Myviewid = _mystandard.masterviewid;
                    RaisePropertyChanged(x => x.Myviewid);
                }
            }
            // reculachatid is used as a look-back in days for the start date below.
            Myafficheid = mydbinit.CurrentUser.userdroit.modeblid;
            Myreculid = mydbinit.CurrentUser.userdroit.reculachatid;
            // For example, a Myreculid of 30 sets datedebut to 30 days before now, time of day
            // included; the filter compares only the date parts. Zero or a negative value falls
            // back to 1 January of the current year.
            if (Myreculid > 0)
            {
                datedebut = DateTime.Now.AddDays(-Myreculid);
                RaisePropertyChanged(x => x.datedebut);
            }
            else
            {
                datedebut = new DateTime(DateTime.Now.Year, 1, 1);
                RaisePropertyChanged(x => x.datedebut);
            }          

            // Runs the filter at the end of construction so the first load is already limited to
            // datedebut; datefin is still null here, so the range is open-ended.
            Valider();            
        }      
        protected override void OnEntitiesLoaded(IdepartmentContextUnitOfWork unitOfWork, IEnumerable<inventaire> entities)
        {
            base.OnEntitiesLoaded(unitOfWork, entities);          
        }
       
        public string TypeGroupe { get; set; }
        public bool IsGroup { get; set; }
        public int TypefilterIndex { get; set; }
        /// <summary>
        /// Users are read once without change tracking and cached; if the query throws, null is
        /// returned and _myusers stays null, so the next read tries again.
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
                catch (Exception exc)
                {

                }
                return null;
            }
            set
            {
                _myusers = value;
                RaisePropertyChanged(x => x.myusers);
            }
        }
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
        /// <summary>
        /// The getter returns the stored collection; the setter raises change notification for the
        /// new instance.
        /// </summary>
        public ObservableCollection<mygroupeproduit> Listefournisseurs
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
                RaisePropertyChanged(x => x.Listefournisseurs);
            }
        }
       
        /// <summary>
        /// Re-assigning the same object returns early; a non-null selection reruns Valider. When
        /// IsGroup is true and nothing is selected, filterinventaire returns early and leaves the
        /// previous FilterExpression in place.
        /// </summary>
        public mygroupeproduit Selectedfournisseur
        {
            get
            {
                return mySelectedfournisseur;
            }
            set
            {
                if (mySelectedfournisseur == value)
                    return;
                mySelectedfournisseur = value;
                if (mySelectedfournisseur != null)
                {                   
                    Valider();
                }
                RaisePropertyChanged(x => x.Selectedfournisseur);
            }
        }
        /// <summary>
        /// Same pattern as Selectedfournisseur; the selected type's libelle appears at the start of
        /// the Tilefiltre caption built by Valider.
        /// </summary>
        public typefacture SelectedTypefacture
        {
            get
            {
                return _SelectedTypefacture;
            }
            set
            {
                if (_SelectedTypefacture == value)
                    return;
                _SelectedTypefacture = value;
                if (_SelectedTypefacture != null)
                {
                    Valider();
                }
                RaisePropertyChanged(x => x.SelectedTypefacture);
            }
        }
        /// <summary>
        /// Built once from typefactures, with an extra "Tous" entry (id 0) appended at the end of
        /// the list. That entry exists only in this collection and is not added to the context.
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
                        _ListeTypes.Add(new typefacture { typefactureid = 0, libelle = "Tous", description = "" });
                    }
                    return _ListeTypes;
                }
                catch (Exception exc)
                {

                }
                return null;
            }
            set
            {
                _ListeTypes = value;
                RaisePropertyChanged(x => x.ListeTypes);
            }
        }
        /// <summary>
        /// Loaded once from etatbls; items chosen from it end up in Selectedetats, which MyReset
        /// clears.
        /// </summary>
        public ObservableCollection<etatbl> etats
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
                catch (Exception exc)
                {

                }
                return null;
            }
            set
            {
                _etats = value;
                RaisePropertyChanged(x => x.etats);
            }
        }
        public string Tilefournisseur { get; set; }
        /// <summary>
        /// When true, Refresh reloads the saved view list and the Myviewid setter may broadcast a
        /// column refresh.
        /// </summary>
        bool refrechcolumns = true;
        /// <summary>
        /// Every EntityMessage for creglement, whatever its kind, reloads the list. The handler
        /// calls base.Refresh, so the saved view list is not reloaded on these messages.
        /// </summary>
        protected override void OnInitializeInRuntime()
        {
            base.OnInitializeInRuntime();
            Messenger.Default.Register<EntityMessage<creglement, long>>(this, (x) => 
            {
                base.Refresh();
            });
        }
        

        /// <summary>
        /// Opens a blank inventory editor in a new tab. Because no PrimaryKey is given, the detail
        /// view model starts on a new entity. The unit name is the prefix plus today's long date
        /// string, with no time part.
        /// </summary>
        public override void New()
        {
            try
            {
                var info = new ViewModelInitInfo
                {
                    UnitOfWorkPolicy = UnitOfWorkPolicy.UseSingleGlobalUnitOfWork,
                    UnitOfWorkFactory = null,
                    IsSharedTreeRoot = false
                };
                string unitname = "inventaireViewNew" + DateTime.Now.ToLongDateString();
                var viewmodel = inventaireViewModel.Create(null, info, unitname);
                viewmodel.ParentViewModel = this;
                DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new InventaireView { DataContext = viewmodel }
                , "Nouveau Inventaire"
                , unitname, null));
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Opens an existing inventory keyed by inventaireid. The unit name uses the id, while the
        /// tab title shows inventairenumero. A null entity does nothing.
        /// </summary>
        public override void Edit(inventaire projectionEntity)
        {
            try
            {
                if (projectionEntity == null)
                {
                    return;
                }
                var info = new ViewModelInitInfo
                {
                    UnitOfWorkPolicy = UnitOfWorkPolicy.UseSingleGlobalUnitOfWork,
                    PrimaryKey = projectionEntity.inventaireid,
                    UnitOfWorkFactory = null,
                    IsSharedTreeRoot = false
                };
                string unitname = string.Format("inventaire {0}", projectionEntity.inventaireid);
                var viewmodel = inventaireViewModel.Create(null, info, unitname);
                viewmodel.ParentViewModel = this;
                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new InventaireView { DataContext = viewmodel }
                , string.Format("Inventaire {0}", projectionEntity.inventairenumero)
                , unitname, null));
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

		/// <summary>
		/// For a validated inventory, only the user with userid 1 may delete it, after three
		/// confirmations: the generic one and two warnings. Any other user's attempt returns
		/// without a message. A non-validated inventory needs one confirmation.
		/// </summary>
		public override void Delete(inventaire projectionEntity)
        {
            try
            {
                if (projectionEntity == null)
                {
                    return;
                }
                if (mydbinit.CurrentUser.userid != 1 && projectionEntity.validee)
                { return; }
                if (DXMessageBox.Show("Confirmation", Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    return;
                }
                if (mydbinit.CurrentUser.userid == 1 && projectionEntity.validee)
                {
                    if (DXMessageBox.Show("Confirmation", "Attention inventaire confirmé voulez vous continuer !?", MessageBoxButton.YesNo) == MessageBoxResult.No)
                        return;
                    if (DXMessageBox.Show("Confirmation", "Attention vous êtes sûr de supprimer cet inventaire confirmé !?", MessageBoxButton.YesNo) == MessageBoxResult.No)
                        return;
                }

                // The delete runs on a fresh, short-lived context rather than the view model's own
                // context. Any exception from Remove or SaveChanges is shown and stops before the
                // grid is told about the delete and reloaded.
                using (Model.departmentContext mycontext = new Model.departmentContext())
                {
                    try
                    {
                        // The projected entity is not tracked by this new context; EF Core's
                        // Remove attaches it in the Deleted state so SaveChanges issues the delete
                        // by key.
                        mycontext.inventaires.Remove(projectionEntity);
                        mycontext.SaveChanges();
                    }
                    catch (Exception ux)
                    {
                        DXMessageBox.Show(ux.Message);
                        return;
                    }
                }
                // Signals the removal to the base collection logic, then forces a reload so the
                // grid reflects the database.
                OnEntityDeleted(projectionEntity.inventaireid, projectionEntity);
                LoadEntities(true);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Reloads entities, then re-reads the saved views and restores the previously chosen id.
        /// Once loadgrid has run, restoring it goes through the setter and sends "Myviewrefrech".
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();
            if (refrechcolumns == true)
            {
                int oldview = Myviewid;
                _view = mydbinit.GetListMasterview("inventaireCollectionView", mycontext);
                RaisePropertyChanged(x => x.Lookupviews);
                Myviewid = oldview;
                RaisePropertyChanged(x => x.Myviewid);
            }
        }
        public GridControl grid_detail { get; set; }
        /// <summary>
        /// The setter raises change notification even when the value is unchanged, so re-assigning
        /// the same id still triggers a layout refresh after the grid is loaded.
        /// </summary>
        public int Myviewid
        {
            get
            {
                return _Myviewid;
            }
            set
            {
                _Myviewid = value;
                RaisePropertyChanged(x => x.Myviewid);
                if (_is_first == false && refrechcolumns == true)
                {
                    Messenger.Default.Send<string>("Myviewrefrech");
                }
            }
        }
        
        public masterview Selectedview
        {
            get
            {
                return _Selectedview;
            }
            set
            {
                _Selectedview = value;
                RaisePropertyChanged(x => x.Selectedview);
            }
        }
        int _Myviewid;
        masterview _Selectedview;

        List<masterview> _view;
        /// <summary>
        /// Each read queries mydbinit again and replaces the cache; a failing query yields null.
        /// </summary>
        public List<masterview> Lookupviews
        {
            get
            {
                try
                {
                    _view = mydbinit.GetListMasterview("inventaireCollectionView", mycontext);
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
                RaisePropertyChanged(x => x.Lookupviews);
            }
        }

        /// <summary>
        /// Clears both dates, the status caption and the selected states, resets indexstatus to 0,
        /// then reruns Valider. With no dates, filterinventaire sets FilterExpression to null and
        /// the list is unfiltered.
        /// </summary>
        [Command]
        public void MyReset()
        {
            try
            {
                datedebut = null;
                datefin = null;
                Tilestatus = "";
                if(Selectedetats!=null)
                {
                    Selectedetats.Clear();
                }
                Tileetat = "";
                indexstatus = 0;
                Valider();
            }
            catch (Exception exc)
            {
            }
        }

        [Command]
        public void ValiderDate()
        {
            try
            {
                Valider();
            }
            catch (Exception exc)
            {
                DXMessageBox.Show(exc.Message);
            }
        }
        
        [Command]
        public void Valider()
        {
            try
            {
                ISOPEN = false;
                RaisePropertyChanged(x => x.ISOPEN);
                filterinventaire();
                if (SelectedTypefacture != null)
                {
                    Tilefiltre = "Filtre    Type : " + SelectedTypefacture.libelle + " " + Tilefournisseur + "    " + MycurrentFilterDate + "   " + Tileetat + "         " + Tilestatus;
                }
                else
                {
                    Tilefiltre = "Filtre     " + Tilefournisseur + "    " + MycurrentFilterDate + "   " + Tileetat + "         " + Tilestatus;
                }
                RaisePropertyChanged(x => x.Tilefiltre);
            }
            catch (Exception exc)
            {
                DXMessageBox.Show(exc.Message);
            }
        }
        [Command]
        public void FilterStatus(object obj)
        {
            try
            {
                if (obj == null)
                    return;
                indexstatus = Convert.ToInt32(obj);
                switch (obj.ToString())
                {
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
                RaisePropertyChanged(x => x.Tilestatus);
                Valider();
            }
            catch (Exception exc)
            {

            }
        }
        /// <summary>
        /// Builds a date predicate on dateouverture and assigns it to FilterExpression; the base
        /// class reloads on that change. MycurrentFilterDate is reset first, so it stays empty when
        /// no date is set.
        /// </summary>
        private void filterinventaire()
        {
            try
            {
                if (IsGroup == true && Selectedfournisseur == null)
                {
                    return;
                }
                Expression<Func<inventaire, bool>> firstFilter = null;
                Expression<Func<inventaire, bool>> seconddFilter = null;
                MycurrentFilterDate = "";

                CultureInfo culture = CultureInfo.CurrentCulture;

                List<int> mytab = new List<int>();
                if (Selectedetats != null)
                {
                    foreach (etatbl myetat in Selectedetats)
                    {
                        mytab.Add(myetat.etatblid);
                    }
                }
                
                // Both bounds are inclusive and compared on the date part only. For example, a
                // start at 15:30 on one day and an end on the next day keep records opened at any
                // hour on either day.
                if (datedebut.HasValue && datefin.HasValue)
                {
                    // The lambdas capture this, so datedebut and datefin are read when the query
                    // is evaluated, not when the expression is built.
                    firstFilter = (m => m.dateouverture.Date >= Convert.ToDateTime(datedebut).Date && m.dateouverture.Date <= Convert.ToDateTime(datefin).Date);
                    MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString() + " AU :" + Convert.ToDateTime(datefin).ToShortDateString();
                }
                else if (datedebut.HasValue)
                {
                    firstFilter = (m => m.dateouverture.Date >= Convert.ToDateTime(datedebut).Date);
                    MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString();
                }
                else if (datefin.HasValue)
                {
                    firstFilter = (m => m.dateouverture.Date <= Convert.ToDateTime(datefin).Date);
                    MycurrentFilterDate = "Date  AU :" + Convert.ToDateTime(datefin).ToShortDateString();
                }
                // Combination: And merges both predicates when both exist; otherwise whichever
                // exists is used. When neither exists, null clears the filter.
                Expression<Func<Model.inventaire, bool>> mymyFilter = null;

                if (seconddFilter != null && firstFilter != null)
                {
                    mymyFilter = CollectionViewModel<inventaire, inventaire, long, IdepartmentContextUnitOfWork>.And(firstFilter, seconddFilter);
                }
                else if (seconddFilter != null)
                {
                    mymyFilter = seconddFilter;
                }
                else if (firstFilter != null)
                {
                    mymyFilter = firstFilter;
                }
                FilterExpression = mymyFilter;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// After each load, the entities are pushed into the grid captured by loadgrid, so that
        /// grid follows every reload and filter change.
        /// </summary>
        protected override void OnEntitiesAssigned(Func<inventaire> getSelectedEntityCallback)
        {
            base.OnEntitiesAssigned(getSelectedEntityCallback);
            try
            {
                if (grid_detail != null)
                {
                    grid_detail.ItemsSource = Entities;
                }                
            }
            catch (Exception ex)
            {
            }
        }
        protected override void OnFilterExpressionChanged()
        {
            base.OnFilterExpressionChanged();
        }

        [Command]
        public virtual void loadgrid(object obj)
        {
            try
            {
                MyfirstSorting = true;
                if (obj != null && grid_detail == null)
                {
                    grid_detail = (GridControl)obj;
                    Affectcolumns(grid_detail, Myviewid, Classename);
                }
                
                _is_first=false;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        bool disposedValue;

        /// <summary>
        /// "0" prints the selected inventory's detail lines, read through mydbinit.mycontext rather
        /// than this view model's context, as the "detailinventaire" report. "1" builds period text
        /// from the dates and gathers the grid's visible rows as inventaire.
        /// </summary>
        [Command]
        public void Print(string obj)
        {
            try
            {
                string myparam = "";
                switch (obj)
                {
                    case "0":
                        if (base.SelectedEntity != null)
                        {
                            var mydet = new ObservableCollection<detinventaire>(detinventaire.GetdetinventaireInfo(mydbinit.mycontext.detinventaires.Where(x => x.inventaireid == SelectedEntity.inventaireid)));

                            mycalcul.ShowReport(new Model.MyMasterObjectSource() { detinventaires = mydet }, "detailinventaire");
                        }
                        break;
                    case "1":
                        if (datedebut.HasValue)
                        {
                            myparam = myparam + "Periode DU : " + datedebut.Value.ToShortDateString();
                        }
                        if (datefin.HasValue)
                        {
                            myparam = myparam + " AU : " + datefin.Value.ToShortDateString();
                        }
                        var resultats = grid_detail.VisibleItems;
                        ObservableCollection<inventaire> mycommandess = new ObservableCollection<inventaire>((grid_detail.VisibleItems as ObservableCollection<object>).Select(x => x as inventaire).ToList());
                        break;                    
                }

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Standard dispose pattern: when disposing is true, the view model's context is released
        /// and cleared. disposedValue makes repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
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

        public void Dispose()
        {
            // Ne changez pas ce code. Placez le code de nettoyage dans la méthode 'Dispose(bool disposing)'
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Unlike the handler registered in OnInitializeInRuntime, this calls the overriding
        /// Refresh, which also reloads the saved view list.
        /// </summary>
        private void RefreshOnReglement(EntityMessage<creglement, long> x)
        {
            Refresh();
        }
    }
}
