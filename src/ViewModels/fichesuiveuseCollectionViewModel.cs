/*
 * A list view model that loads fichesuiveuse records through a unit of work and limits them to
 * typeprodid 0, plus an optional date range. It also opens detail tabs for creating or editing
 * single records. The constructor picks a starting saved view, sets the start date from a
 * configured number of look-back days and calls Valider. Valider rebuilds FilterExpression and the
 * Tilefiltre summary text, and the selection setters, the status command and the reset command all
 * go through it. The grid arrives later through loadgrid, which applies columns and clears
 * _is_first, so later Myviewid changes send a "Myviewrefrech" message.
 */
using System.Collections.Generic;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.DataModel;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using DevExpress.Mvvm.DataAnnotations;
using Galvalia.Common;
using System.Linq.Expressions;
using DevExpress.Mvvm.ViewModel;
using Galvalia.departmentContextDataModel;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.ViewModels
{
    /// <summary>
    /// This view model provides data to <see cref="Galvalia.Views.fichesuiveuseCollectionView"/>.
    /// </summary>
    public class fichesuiveuseCollectionViewModel : CollectionViewModel<Galvalia.Model.fichesuiveuse, long, Galvalia.departmentContextDataModel.IdepartmentContextUnitOfWork>, IDisposable {
        #region members
        /// <summary>
        /// Cache for myusers, filled on first read from mycontext with no change tracking.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<Galvalia.Model.user> _myusers;
        /// <summary>
        /// Starts as an empty collection, so Listefournisseurs returns a collection until something
        /// assigns null.
        /// </summary>
        private ObservableCollection<Galvalia.Model.mygroupeproduit> _Listefournisseurs = new ObservableCollection<Galvalia.Model.mygroupeproduit>();
        private bool _isloaded = false;
        private Galvalia.Model.mygroupeproduit mySelectedfournisseur;
        private Galvalia.Model.typefacture _SelectedTypefacture;
        private ObservableCollection<typefacture> _ListeTypes;
        private ObservableCollection<Galvalia.Model.etatbl> _etats;
        /// <summary>
        /// Stays true until loadgrid runs. While it is true, the Myviewid setter sends no refresh
        /// message, so the constructor's assignment stays silent.
        /// </summary>
        private bool _is_first=true;
        private int _Myviewid;
        private masterview _Selectedview;
        private List<masterview> _view;
        /// <summary>
        /// Initialized true. When false, Refresh skips reloading the view list and Myviewid changes
        /// send no message.
        /// </summary>
        private bool refrechcolumns = true;
        /// <summary>
        /// Lets Dispose(bool) dispose the context only once.
        /// </summary>
        private bool disposedValue;
        #endregion
        /// <summary>
        /// Creates a new <see cref="fichesuiveuseCollectionViewModel"/> instance. For usage details see the <a href="http://documentation.devexpress.com/#WPF/DevExpressMvvmPOCOViewModels"><u>POCO View Model</u></a> documentation topic.
        /// </summary>
        /// <param name="unitOfWorkFactory"></param>
        /// <returns>A <see cref="fichesuiveuseCollectionViewModel"/> instance.</returns>
        public static fichesuiveuseCollectionViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null) {
            // ViewModelSource.Create builds the DevExpress POCO proxy, which generates commands
            // for the [Command] methods. Calling the protected constructor directly would skip
            // that.
            return ViewModelSource.Create(() => new fichesuiveuseCollectionViewModel(unitOfWorkFactory));
        }

        public ICommand FilterCommand { get; set; }
        
        /// <summary>
        /// The base class gets the fichesuiveuses repository, a projection through
        /// GetfichesuiveuseInfo and an individual unit-of-work policy.
        /// </summary>
        protected fichesuiveuseCollectionViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null) :
            base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.fichesuiveuses, query => Galvalia.Model.fichesuiveuse.GetfichesuiveuseInfo(query), null, null, false, UnitOfWorkPolicy.Individual) {
            // Classename is later passed to Affectcolumns together with Myviewid when the grid is
            // attached.
            Classename = "fichesuiveuseCollectionView";
            this.RaisePropertyChanged(x => x.Classename);
            // The view flagged isdefault wins; otherwise the first standard view is used. If
            // neither exists, or Lookupviews returns null after a failed lookup, Myviewid stays 0.
            masterview defaultview = Lookupviews?.Where(x => x.isdefault).FirstOrDefault();
            if (defaultview != null)
            {
                Myviewid = defaultview.masterviewid;
            }
            else
            {
                masterview standardview = Lookupviews?.Where(x => x.standard).FirstOrDefault();
                if (standardview != null)
                {
                    Myviewid = standardview.masterviewid;
                    this.RaisePropertyChanged(x => Myviewid);
                }
            }
            // Myreculid is a number of days to look back from now.
            Myafficheid= mydbinit.CurrentUser.userdroit.modeblid;
            Myreculid = mydbinit.reculfichesuiveuse;
            // For example, Myreculid 30 gives a datedebut of now minus 30 days. Zero or a negative
            // value gives January 1 of the current year. Only the date part is compared later, so
            // the time of day does not matter.
            if (Myreculid > 0)
            {
                datedebut=DateTime.Now.AddDays(-Myreculid);
                this.RaisePropertyChanged(x => x.datedebut);
            }
            else
            {
                datedebut = new  DateTime(DateTime.Now.Year,1,1);
                this.RaisePropertyChanged(x => x.datedebut);
            }
            // No datefin is set yet, so the first filter is open-ended: every typeprodid 0 record
            // from datedebut on.
            Valider();
        }
        protected override void OnEntitiesLoaded(IdepartmentContextUnitOfWork unitOfWork, IEnumerable<Galvalia.Model.fichesuiveuse> entities)
        {
            base.OnEntitiesLoaded(unitOfWork, entities);
            
        }
        #region filtredate
        public string TypeGroupe { get; set; }
        public bool IsGroup { get; set; }
        public int TypefilterIndex { get; set; }
        /// <summary>
        /// If the load throws, null is returned and the cache stays null, so the next read tries
        /// again.
        /// </summary>
        public ObservableCollection<Galvalia.Model.user> myusers
        {
            get
            {
                try
                {
                    if (_myusers == null)
                    {
                        _myusers = new ObservableCollection<Galvalia.Model.user>(mycontext.users.AsNoTracking());
                    }
                    return _myusers;
                }
                catch (Exception)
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
        /// Exceptions from the base loading are swallowed here, so view loading never shows an
        /// error.
        /// </summary>
        public override void OnLoaded()
        {
            try
            {
                
                base.OnLoaded();
                
                
            }
            catch (Exception)                
            {                
            }            
        }            
        public ObservableCollection<Galvalia.Model.mygroupeproduit> Listefournisseurs
        {
            get
            {
                try
                {
                    
                    return _Listefournisseurs;
                }
                catch (Exception) { }
                return null;
            }
            set
            {
                _Listefournisseurs = value;
                this.RaisePropertyChanged(x => x.Listefournisseurs);
            }
        }
        /// <summary>
        /// Assigning the same reference returns early with no notification. A non-null value runs
        /// Valider before the change is announced, and null does not reapply the filter. Because
        /// filterfichesuiveuse returns early while IsGroup is set and nothing is selected, choosing
        /// a value here lets filtering go ahead.
        /// </summary>
        public Galvalia.Model.mygroupeproduit Selectedfournisseur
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
                this.RaisePropertyChanged(x => x.Selectedfournisseur);
            }
        }
        /// <summary>
        /// Works like Selectedfournisseur. The chosen libelle appears at the front of the
        /// Tilefiltre text.
        /// </summary>
        public Galvalia.Model.typefacture SelectedTypefacture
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
                this.RaisePropertyChanged(x => x.SelectedTypefacture);
            }
        }
        public ObservableCollection<Galvalia.Model.typefacture> ListeTypes
        {
            get
            {
                try
                {
                    // Loaded once from typefactures. An extra entry with typefactureid 0 is then
                    // added to the end of this in-memory collection only.
                    if (_ListeTypes == null)
                    {
                        _ListeTypes = new ObservableCollection<typefacture>(mycontext.typefactures);
                        _ListeTypes.Add(new typefacture() { typefactureid = 0, libelle = "Tous",description="" });
                    }
                    return _ListeTypes;
                }
                catch (Exception) { }
                return null;
            }
            set
            {
                _ListeTypes = value;
                this.RaisePropertyChanged(x => x.ListeTypes);
            }
        }
        public ObservableCollection<Galvalia.Model.etatbl> etats
        {
            get
            {
                try
                {
                    // Loaded once; if the query throws, null is returned and the next read tries
                    // again.
                    if (_etats == null)
                    {
                        _etats = new ObservableCollection<Galvalia.Model.etatbl>(mycontext.etatbls);

                    }
                    return _etats;
                }
                catch (Exception) { }
                return null;
            }
            set
            {
                _etats = value;
                this.RaisePropertyChanged(x => x.etats);
            }
        }
        public string Tilefournisseur { get; set; }
        #endregion
        /// <summary>
        /// Sets the same baseline restriction, typeprodid == 0, that filterfichesuiveuse starts
        /// from.
        /// </summary>
        protected override void OnInitializeInRuntime()
        {
            base.OnInitializeInRuntime();
            this.FilterExpression = m => m.typeprodid == 0;

        }
        
        /// <summary>
        /// Creates a new entity and passes it to the corresponding POCO view model.
        /// </summary>
        public override void New() {
            try
            {
                // No PrimaryKey is given, so the detail view model works on a new entity with its
                // own unit of work.
                ViewModelInitInfo fichesuiveused = new ViewModelInitInfo() { UnitOfWorkPolicy = UnitOfWorkPolicy.Individual, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                // The tab key holds only the date, not the time, so New calls made on the same day
                // produce the same key.
                string corr = "fichesuiveuseViewNew"+ DateTime.Now.ToLongDateString();
                var vm = Galvalia.ViewModels.fichesuiveuseViewModel.Create(null, fichesuiveused, corr);
                vm.ParentViewModel = this;
                // Matches the typeprodid == 0 restriction this list applies.
                vm.Mytypeprodid  = 0;
                DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Galvalia.Views.fichesuiveuseView() { DataContext = vm }, "Nouveau " + mydbinit.libellefichesuiveuse, (corr)));
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(ex.Message);
            }            
        }            
        /// <summary>
        /// Opens a POCO view model for the selected entity.
        /// </summary>
        /// <param name="projectionEntity"></param>
        public override void Edit(Galvalia.Model.fichesuiveuse projectionEntity) {
            try
            {
                if (projectionEntity != null)
                {
                    ViewModelInitInfo fichesuiveused = new ViewModelInitInfo() { UnitOfWorkPolicy = UnitOfWorkPolicy.Individual, PrimaryKey = projectionEntity.fichesuiveuseid, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                    // The key comes from the record id; for example, id 42 gives "fichesuiveuse
                    // 42".
                    string corr = string.Format("fichesuiveuse {0}", projectionEntity.fichesuiveuseid);
                    var vm = Galvalia.ViewModels.fichesuiveuseViewModel.Create(null, fichesuiveused, corr);
                    vm.ParentViewModel = this;
                    vm.Mytypeprodid = 0;
                    // The tab title joins the configured label and the record number.
                    DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Galvalia.Views.fichesuiveuseView() { DataContext = vm }, string.Format("{0} {1}", mydbinit.libellefichesuiveuse, projectionEntity.fichesuiveusenumero), (corr)));
                }
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Removes an entity from the underlying repository.
        /// </summary>
        /// <param name="projectionEntity"></param>
        public override void Delete(Galvalia.Model.fichesuiveuse projectionEntity) {
            try
            {
                // A null entity or a No answer returns before any database work.
                if (projectionEntity == null)
                    return;
                if (DevExpress.Xpf.Core.DXMessageBox.Show("Confirmation", Galvalia.Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
                    return;
                // Uses a fresh departmentContext instead of the view model's unit of work. EF
                // Core's Remove attaches the projected entity as Deleted, so SaveChanges deletes
                // by its key.
                using (departmentContext ctx = new departmentContext())
                {
                    try
                    {
                        ctx.fichesuiveuses.Remove(projectionEntity);
                        ctx.SaveChanges();
                    }
                    catch (Exception ex)
                    {
                        // Returning here skips the deleted event and the reload when the save
                        // fails.
                        DevExpress.Xpf.Core.DXMessageBox.Show(ex.Message);
                        return;
                    }                    
                }                
                
                // The deleted event and the reload run only when SaveChanges succeeded.
                OnEntityDeleted(projectionEntity.fichesuiveuseid, projectionEntity);
                LoadEntities(true);
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// refresh entities from the underlying repository.
        /// </summary>
        public override void Refresh() {
            // Myviewid is saved before the view list is fetched again and then assigned back.
            // Going through the setter again means the refresh message is sent once the grid is
            // loaded.
            base.Refresh();
            if (refrechcolumns)
            {
                int vw = Myviewid;
                _view = mydbinit.GetListMasterview("fichesuiveuseCollectionView", mycontext);
                this.RaisePropertyChanged(x => x.Lookupviews);
                Myviewid = vw;
                this.RaisePropertyChanged(x => Myviewid);
            }
    }
        public GridControl grid_detail { get; set; }
        #region MyView 
        public int Myviewid
        {
            get
            {
                return _Myviewid;
            }
            set
            {
                _Myviewid = value;
                this.RaisePropertyChanged(x => Myviewid);
                // The message goes out only after loadgrid has run and while refrechcolumns is
                // true.
                if (!_is_first)
                {
                    if (refrechcolumns)
                    {
                        Messenger.Default.Send("Myviewrefrech");
                    }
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
                this.RaisePropertyChanged(x => Selectedview);

            }
        }
        /// <summary>
        /// Each read queries again and overwrites _view, so the constructor can run up to two
        /// lookups. On failure it returns null.
        /// </summary>
        public List<masterview> Lookupviews
        {
            get
            {
                try
                {

                    _view = mydbinit.GetListMasterview("fichesuiveuseCollectionView", mycontext);
                    
                    return _view;
                }
                catch (Exception) { }
                return null;
            }
            set
            {
                _view = value;
                this.RaisePropertyChanged(x => Lookupviews);
            }
        }
        #endregion
        #region Function
        /// <summary>
        /// Clears both dates and the status and etat selections, sets indexstatus to 0 and
        /// refilters. The resulting filter is typeprodid 0 only. Selectedfournisseur and
        /// SelectedTypefacture are left unchanged.
        /// </summary>
        [Command]
        public void MyReset()
        {
            try
            {
                datedebut = null;
                datefin = null;
                Tilestatus = "";
                if (Selectedetats != null)
                    Selectedetats.Clear();
                Tileetat = "";
                indexstatus = 0;
                Valider();
            }
            catch (Exception) { ; }
        }
        [Command]
        public void ValiderDate()
        {
            try
            {
                Valider();
            }
            catch (Exception ex) { DevExpress.Xpf.Core.DXMessageBox.Show(ex.Message); }
        }
        [Command]
        public void Valider()
        {
            try
            {                
                // ISOPEN is set to false and announced before the filter is rebuilt.
                ISOPEN = false;
                this.RaisePropertyChanged(x => ISOPEN);
                filterfichesuiveuse();
                // Null parts join as empty text. For example, a type "X" with no dates gives
                // "Filtre    Type : X" followed by the remaining segments, which may be blank.
                if (SelectedTypefacture != null)
                    Tilefiltre = "Filtre    Type : " + SelectedTypefacture.libelle + " " + Tilefournisseur + "    " + MycurrentFilterDate + "   " + Tileetat + "         " + Tilestatus;
                else
                    Tilefiltre = "Filtre     " + Tilefournisseur + "    " + MycurrentFilterDate + "   " + Tileetat + "         " + Tilestatus;
                this.RaisePropertyChanged(x => x.Tilefiltre);
            }
            catch (Exception ex)
            {                
                DevExpress.Xpf.Core.DXMessageBox.Show(ex.Message);                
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
                this.RaisePropertyChanged(x => x.Tilestatus);
                Valider();
            }
            catch (Exception)
            {
            }
        }
        private void filterfichesuiveuse()
        {
            try
            {
                // Returning here leaves the previous FilterExpression in place.
                if (IsGroup && Selectedfournisseur==null)
                    return;
                // The baseline restriction, used when neither date is set.
                Expression<Func<Galvalia.Model.fichesuiveuse, bool>> _firstFilter=m => m.typeprodid == 0;
                Expression<Func<Galvalia.Model.fichesuiveuse, bool>> _secondFilter = null; 
                Expression<Func<Galvalia.Model.fichesuiveuse, bool>> _finalFilter = null;
                MycurrentFilterDate = "";
                
                // Four cases: both dates, start only, end only, or neither. The summary text
                // follows the same case.
                if (datedebut.HasValue)
                {

                    if (datefin.HasValue)
                    {
                        // Comparing .Date on both sides makes the range inclusive of whole days. A
                        // record at any time on datefin's day is included.
                        _firstFilter = m => m.typeprodid == 0 && m.fichesuiveusedate.Date >= Convert.ToDateTime(datedebut).Date && m.fichesuiveusedate.Date <= Convert.ToDateTime(datefin).Date;
                        MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString()+ " AU :" + Convert.ToDateTime(datefin).ToShortDateString();
                    }
                        
                    else
                    {
                        _firstFilter =  m => m.typeprodid == 0 && m.fichesuiveusedate.Date >= Convert.ToDateTime(datedebut).Date;
                        MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString();
                    }
                }
                else if (datefin.HasValue)
                {
                    _firstFilter = m => m.typeprodid == 0 && m.fichesuiveusedate.Date <= Convert.ToDateTime(datefin).Date;
                    MycurrentFilterDate = "Date  AU :" +  Convert.ToDateTime(datefin).ToShortDateString();
                }

                // When both parts exist, And combines them; otherwise whichever part exists is
                // used.
                if (_secondFilter != null && _firstFilter != null)
                {
                    _finalFilter = And(_firstFilter, _secondFilter);

                }
                else if (_secondFilter != null)
                {
                    _finalFilter = _secondFilter;
                }
                else if (_firstFilter != null)
                {
                    _finalFilter = _firstFilter;
                }

                // Hands the filter to the base class; the OnFilterExpressionChanged override below
                // only delegates.
                FilterExpression = _finalFilter;

            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// After the base class assigns Entities, a grid already attached through loadgrid gets
        /// them pushed directly as its ItemsSource.
        /// </summary>
        protected override void OnEntitiesAssigned(Func<Galvalia.Model.fichesuiveuse> getSelectedEntityCallback)
        {
            base.OnEntitiesAssigned(getSelectedEntityCallback);
            try
            {
                if (grid_detail != null)
                    grid_detail.ItemsSource = Entities;
            }
            catch (Exception)
            { }

        }
        protected override void OnFilterExpressionChanged()
        {
            base.OnFilterExpressionChanged();
        }

        /// <summary>
        /// Only the first non-null grid is kept and given columns for the current view. _is_first
        /// is cleared even when obj is null, which turns on the Myviewid messages.
        /// </summary>
        [Command]
        public virtual void loadgrid(object obj)
        {
            try
            {
                MyfirstSorting = true;
                if (obj != null && grid_detail == null)
                {
                    grid_detail = (DevExpress.Xpf.Grid.GridControl)obj;
                    Affectcolumns(grid_detail, Myviewid, Classename);
                }
                _is_first = false;
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// visualiser et imprimmer le rapport
        /// </summary>
        /// <param name="obj"></param>
        [Command]
        public void Print(string obj)
        {
            try
            {
                string NameString = "";
                if (obj != null)
                {
                    if (obj.ToString() == "1")
                    {
                        if (datedebut != null)
                            NameString = NameString + "Periode DU : " + datedebut.Value.ToShortDateString();
                        if (datefin != null)
                            NameString = NameString + " AU : " + datefin.Value.ToShortDateString();
                        if (grid_detail.SelectedItems != null)
                            mycalcul.PrintMyListeFicheSuiveuse(new ObservableCollection<fichesuiveuse>((grid_detail.SelectedItems as ObservableCollection<object>).Select(x => x as fichesuiveuse).ToList()), "fichesuiveuseliste", NameString);
                    }
                    else
                    {
                        switch (obj.ToString())
                        {
                            case "0": mycalcul.PrintMyFicheSuiveuse(SelectedEntity, "fichesuiveuse",null,null); break;
                            case "2": mycalcul.PrintMyFicheSuiveuse(SelectedEntity, "demande_de_sortie",null,null); break;
                            case "3":mycalcul.PrintMyFicheSuiveuse(SelectedEntity, "fichesuiveuse2",null,null); break;
                            case "4": mycalcul.PrintMyFicheSuiveuse(SelectedEntity, "fichesuiveuse3",null,null); break;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(ex.Message);
            }
        }
        #endregion
        #region Dispose
        /// <summary>
        /// On the first call with disposing true, mycontext is disposed and set to null. Later
        /// calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (!disposedValue) {
                if (disposing) {
                    mycontext?.Dispose();
                    mycontext = null;
                }
                disposedValue = true;
            }
        }

        /// <summary>
        /// Finalization is suppressed because the managed context has already been released here.
        /// </summary>
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
