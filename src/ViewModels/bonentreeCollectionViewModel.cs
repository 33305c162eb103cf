/*
 * Backs a filterable list of bonentree records on the DevExpress collection view model base,
 * loading them through a unit of work and narrowing them with a date-range FilterExpression built
 * in filterbonentree. The constructor picks the initial saved grid view, takes a display mode and
 * a look-back day count from the current user's rights, and sets the start date. It then calls
 * Valider so the first load is already filtered. Type, supplier, status and reset changes route
 * through Valider, which rebuilds the expression and the banner text. New and Edit open
 * bonentreeViewModel instances in tabs, Delete removes rows through its own context, and loadgrid
 * must run once the grid exists before view-change messages are sent.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Grid;
using Galvalia.Common;
using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.CodeDom;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Galvalia.Localization;
namespace Galvalia.ViewModels
{
    /// <summary>
    /// The IDisposable part only releases mycontext; the entity list itself is owned and loaded by
    /// the base CollectionViewModel.
    /// </summary>
    public class bonentreeCollectionViewModel : CollectionViewModel<bonentree, long, IdepartmentContextUnitOfWork>, IDisposable
    {
        /// <summary>
        /// Cache behind myusers, filled on first read and reused afterwards.
        /// </summary>
        private ObservableCollection<user> _myusers;
        /// <summary>
        /// Goes through ViewModelSource so the [Command] methods below are exposed as commands on
        /// the generated type; a null factory is replaced in the constructor.
        /// </summary>
        public static bonentreeCollectionViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null) { return ViewModelSource.Create(() => new bonentreeCollectionViewModel(unitOfWorkFactory)); }
        public ICommand FilterCommand { get; set; }
        /// <summary>
        /// The base receives the given factory or the default one, the bonentrees set to query, and
        /// GetbonentreeInfo as the projection applied to each query.
        /// </summary>
        protected bonentreeCollectionViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null) : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.bonentrees, query => bonentree.GetbonentreeInfo(query)) {

            Classename = "bonentreeCollectionView";
            this.RaisePropertyChanged(x => x.Classename);
            
            // A view flagged isdefault wins over one flagged standard; if neither exists, Myviewid
            // keeps its initial 0.
            var defaultview = Lookupviews?.Where(x => x.isdefault).FirstOrDefault();
            if (defaultview != null)
            {
                // The Myviewid setter raises its own change event, and because _is_first is still
                // true here it sends no "Myviewrefrech" message.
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

            Myafficheid = mydbinit.CurrentUser.userdroit.modeblid;
            Myreculid = mydbinit.CurrentUser.userdroit.reculachatid;
            // Example: a reculachatid of 30 sets datedebut to now minus 30 days, while 0 or a
            // negative value falls back to 1 January of the current year. Any time of day is
            // ignored later because the filter compares only date parts.
            if (Myreculid > 0)
            {
                datedebut = DateTime.Now.AddDays(-Myreculid);
                this.RaisePropertyChanged(x => x.datedebut);
            }
            else
            {
                datedebut = new DateTime(DateTime.Now.Year, 1, 1);
                this.RaisePropertyChanged(x => x.datedebut);
            }
            // Runs before any grid is attached, so FilterExpression is already set when the base
            // first loads entities.
            Valider();
        }
        private ObservableCollection<mygroupeproduit> _Listefournisseurs = new ObservableCollection<mygroupeproduit>();
        /// <summary>
        /// Only forwards to the base; kept as a hook for reacting to loaded entities.
        /// </summary>
        protected override void OnEntitiesLoaded(IdepartmentContextUnitOfWork unitOfWork, IEnumerable<bonentree> entities)
        {
            base.OnEntitiesLoaded(unitOfWork, entities);
        }
        public string TypeGroupe { get; set; }
        public bool IsGroup { get; set; }
        public int TypefilterIndex { get; set; }
        public ObservableCollection<user> myusers
        {
            get
            {
                try
                {
                    // Loaded once with AsNoTracking, so the users are not tracked by mycontext;
                    // any failure, including a null context, is swallowed and null is returned.
                    if (_myusers == null)
                    {
                        _myusers = new ObservableCollection<user>(mycontext.users.AsNoTracking());
                        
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
       
        /// <summary>
        /// Starts as an empty collection, so the getter returns null only if an exception escapes,
        /// which a plain field read does not raise.
        /// </summary>
        public ObservableCollection<mygroupeproduit> Listefournisseurs { get { try { return _Listefournisseurs; } catch (Exception) { } return null; } set { _Listefournisseurs = value; this.RaisePropertyChanged(x => x.Listefournisseurs); } }
 
       
        mygroupeproduit mySelectedfournisseur;
        public mygroupeproduit Selectedfournisseur
        {
            get
            {
                return mySelectedfournisseur;
            }
            set
            {
                // Re-selecting the same supplier does nothing, which avoids a redundant filter
                // rebuild.
                if (mySelectedfournisseur == value)
                    return;
                mySelectedfournisseur = value;
                // Clearing the supplier raises the change event but does not re-filter, so the
                // previous filter stays in place.
                if (mySelectedfournisseur != null)
                {
                    Valider();
                }
                this.RaisePropertyChanged(x => x.Selectedfournisseur);
            }
        }

        public typefacture SelectedTypefacture
        {
            get
            {
                return _SelectedTypefacture;
            }
            set
            {
                // Same guard as the supplier: re-filter only on a real, non-null change.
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
        typefacture _SelectedTypefacture;
        ObservableCollection<typefacture> _ListeTypes;
        public ObservableCollection<typefacture> ListeTypes 
        { 
            get
            { 
                try 
                {
                    // Built once from mycontext.typefactures, with a "Tous" entry of id 0 appended
                    // after the database types.
                    if (_ListeTypes == null)
                    {
                        _ListeTypes = new ObservableCollection<typefacture>(mycontext.typefactures);
                        _ListeTypes.Add(new typefacture() { typefactureid = 0, libelle = "Tous",description=""});
                    }
                    
                    return _ListeTypes;                    
                } catch (Exception) 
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
        /// Lazily built list of etatbl states; like the other lists it returns null if loading
        /// throws.
        /// </summary>
        public ObservableCollection<etatbl> etats { get { try { if (_etats == null) { _etats = new ObservableCollection<etatbl>(mycontext.etatbls); } return _etats; } catch (Exception) { } return null; } set { _etats = value; this.RaisePropertyChanged(x => x.etats); } }
        public string Tilefournisseur { get; set; }
        bool _isloaded = false;

        protected override void OnInitializeInRuntime()
        {
            base.OnInitializeInRuntime();
            // Any creglement entity message from the messenger reloads this list through Refresh.
            Messenger.Default.Register<EntityMessage<creglement, long>>(this, x =>
            {
            Refresh();
            });
        }
        public override void New()
        {
            try
            {
                var info = new ViewModelInitInfo()
                {
                    UnitOfWorkPolicy = UnitOfWorkPolicy.Individual,
                    UnitOfWorkFactory = null,
                    IsSharedTreeRoot = false,
                };
                // The id is a fixed prefix plus today's long date string, so it changes by day
                // rather than per call.
                string id = "bonentreeViewNew" + DateTime.Now.ToLongDateString();
                // A null factory with Individual policy gives the new view model its own unit of
                // work; ParentViewModel links it back to this list.
                var viewModel = bonentreeViewModel.Create(null, info, id);
                viewModel.ParentViewModel = this;
                // saisiegridrow selects the window view, which takes the view model in its
                // constructor, instead of the plain bonentreeView bound only through DataContext.
                if (mydbinit.saisiegridrow)
                {
                    DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Views.bonentreewindowView(viewModel) { DataContext = viewModel }, "Nouveau Bon Entree", id, null));
                }
                else
                {
                    DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Views.bonentreeView() { DataContext = viewModel }, "Nouveau Bon Entree", id, null));
                }
            }
            catch (Exception a)
            {
                DXMessageBox.Show(a.Message);
            }
        }
        public override void Edit(bonentree projectionEntity)
        {
            try
            {
                if (projectionEntity != null)
                {
                    // PrimaryKey tells the detail view model which record to load. The tab id,
                    // e.g. "bonentree 42", is derived from the same key.
                    var info = new ViewModelInitInfo()
                    {
                        UnitOfWorkPolicy = UnitOfWorkPolicy.Individual,
                        PrimaryKey = projectionEntity.bonentreeid,
                        UnitOfWorkFactory = null,
                        IsSharedTreeRoot = false,
                    };

                    string id = string.Format("bonentree {0}", projectionEntity.bonentreeid);
                    var viewModel = bonentreeViewModel.Create(null, info, id);
                    viewModel.ParentViewModel = this;
                    if (mydbinit.saisiegridrow)
                    {
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Views.bonentreewindowView(viewModel) { DataContext = viewModel }, string.Format("Bonentree {0}", projectionEntity.bonentreenumero), id, null));
                    }
                    else
                    {
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Views.bonentreeView() { DataContext = viewModel }, string.Format("Bon Entree {0}", projectionEntity.bonentreenumero), id, null));
                    }
                }
            }
            catch (Exception a)
            {
                DXMessageBox.Show(a.Message);
            }
        }

        public override void Delete(bonentree projectionEntity)
        {
            try
            {
                if(projectionEntity == null)
                    return;

                // Only an explicit No cancels; any other result proceeds with the delete.
                if (DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
                    return;
                // Removal runs in a fresh departmentContext. EF Core's Remove attaches the
                // detached projection entity as Deleted, and SaveChanges issues the delete.
                using (var context = new Galvalia.Model.departmentContext())
                {
                    try
                    {
                        context.bonentrees.Remove(projectionEntity);
                        context.SaveChanges();
                    }
                    catch (Exception e)
                    {
                        DXMessageBox.Show(e.Message);
                        // A failed save shows the message and returns before OnEntityDeleted, so
                        // the list is not told of a delete that did not happen.
                        return;
                    }
                }
                OnEntityDeleted(projectionEntity.bonentreeid, projectionEntity);
                // OnEntityDeleted notifies the base of the removed key, then the entities are
                // reloaded from the database.
                LoadEntities(true);
            }
            catch (Exception a)
            {
                DXMessageBox.Show(a.Message);
            }
        }
        public override void Refresh()
        {
            // After the base reload, the saved views are fetched again when refrechcolumns is set.
            base.Refresh();
            if (refrechcolumns == true)
            {
                // Myviewid is captured first and reassigned afterwards so its setter raises the
                // change event and, once the grid is loaded, sends "Myviewrefrech" to reapply
                // columns.
                var _myindex = Myviewid;
                _view = mydbinit.GetListMasterview("bonentreeCollectionView", mycontext);
                this.RaisePropertyChanged(x => x.Lookupviews);
                Myviewid = _myindex;
                this.RaisePropertyChanged(x => x.Myviewid);
            }
        }
        
        public GridControl grid_detail { get; set; }
        /// <summary>
        /// The "Myviewrefrech" message is only sent after loadgrid has cleared _is_first and while
        /// refrechcolumns is true.
        /// </summary>
        public int Myviewid { get { return _Myviewid; } set { _Myviewid = value; this.RaisePropertyChanged(x => x.Myviewid); if ((_is_first == false) && (refrechcolumns == true)) { Messenger.Default.Send("Myviewrefrech"); } } }
        bool _is_first = true;
        bool refrechcolumns = true;
        private int _Myviewid;
        public masterview Selectedview { get { return _Selectedview; } set { _Selectedview = value; this.RaisePropertyChanged(x => x.Selectedview); } }
        private masterview _Selectedview;
        private List<masterview> _view;
        /// <summary>
        /// Each read queries the views again and overwrites _view, so every binding read costs a
        /// lookup.
        /// </summary>
        public List<masterview> Lookupviews { get { try { _view = mydbinit.GetListMasterview("bonentreeCollectionView", mycontext); return _view; } catch (Exception) { } return null; } set { _view = value; this.RaisePropertyChanged(x => x.Lookupviews); } }

        /// <summary>
        /// Clearing both dates removes the date filter entirely, and status index 0 matches the
        /// "Tous" status; any exception is swallowed.
        /// </summary>
        [Command]
        public void MyReset()
        {
            try
            {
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
            catch (Exception)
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
            catch (Exception a)
            {
                DXMessageBox.Show(a.Message);
            }
        }
        /// <summary>
        /// Closes the filter popup via ISOPEN, rebuilds FilterExpression, then composes the banner
        /// from the pieces the filter and commands left behind.
        /// </summary>
        [Command]
        public void Valider()
        {
            try
            {
                ISOPEN = false;
                this.RaisePropertyChanged(x => x.ISOPEN);

                filterbonentree();
                if(SelectedTypefacture != null)
                {
                    // Example: type "Achat", supplier tile "F1" and a one-sided date give "Filtre
                    // Type : Achat F1    Date  DU :…" followed by the state and status tiles.
                    Tilefiltre = "Filtre    Type : " + SelectedTypefacture.libelle + " " + Tilefournisseur + "    " + MycurrentFilterDate + "   " + Tileetat + "         " + Tilestatus;
                }
                else
                {
                    Tilefiltre = "Filtre     " + Tilefournisseur + "    " + MycurrentFilterDate + "   " + Tileetat + "         " + Tilestatus;
                }
                this.RaisePropertyChanged(x => x.Tilefiltre);
            }
            catch (Exception a)
            {
                DXMessageBox.Show(a.Message);
            }
        }
        /// <summary>
        /// The parameter is the status index as a string or number, e.g. "2" sets indexstatus to 2
        /// and the tile to "Status : Acompte".
        /// </summary>
        [Command]
        public void FilterStatus(object obj)
        {
            try
            {
                if (obj == null) return;
                // A non-numeric value throws here; the exception is swallowed and Valider never
                // runs. Numbers outside 0–3 set the index but keep the previous tile text.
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
        private void filterbonentree()
        {
            try
            {
                // In group mode without a chosen supplier it returns before touching anything, so
                // the old FilterExpression and date text stay as they were.
                if (IsGroup == true && Selectedfournisseur == null)
                    return;
                #region Filtres
                Expression<Func<bonentree, bool>> filterdatebonentree = null;
                Expression<Func<bonentree, bool>> filteretat = null;

                MycurrentFilterDate = "";
                
                CultureInfo culture = CultureInfo.CurrentCulture;
                var _status = new List<int>();
                if (Selectedetats != null)
                {
                    foreach (etatbl item in Selectedetats)
                    {
                        _status.Add(item.etatblid);
                    }
                }
                // The three date cases give an inclusive range, a lower bound only, or an upper
                // bound only. Example: a start of the 1st and an end of the 31st keep records
                // dated from the 1st through the 31st whatever their time of day.
                if (datedebut != null)
                {
                    if (datefin != null)
                    {
                        filterdatebonentree = m => (m.bonentreedate.Date >= Convert.ToDateTime(datedebut).Date && m.bonentreedate.Date <= Convert.ToDateTime(datefin).Date);
                        MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString() + " AU :" + Convert.ToDateTime(datefin).ToShortDateString();

                    }
                    else
                    {
                        filterdatebonentree = m => (m.bonentreedate.Date >= Convert.ToDateTime(datedebut).Date);
                        MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString();

                    }
                }
                else
                {
                    if (datefin != null)
                    {
                        filterdatebonentree = m => (m.bonentreedate.Date <= Convert.ToDateTime(datefin).Date);
                        MycurrentFilterDate = "Date  AU :" + Convert.ToDateTime(datefin).ToShortDateString();

                    }
                }
                               
                
                // Filters present are combined with And; when none is set, filterexp stays null
                // and FilterExpression is cleared, showing all records.
                Expression<Func<bonentree, bool>> filterexp = null;
                if (filteretat != null && filterdatebonentree != null)
                    filterexp = CollectionViewModel<bonentree, bonentree, long, IdepartmentContextUnitOfWork>.And(filterdatebonentree, filteretat);
                else if (filteretat != null)
                    filterexp = filteretat;
                else if (filterdatebonentree != null)
                    filterexp = filterdatebonentree;
                FilterExpression = filterexp;
                #endregion
            }
            catch (Exception a)
            {
                DXMessageBox.Show(a.Message);
            }
        }
        /// <summary>
        /// After each assignment the detail grid is pointed at the current Entities, so it follows
        /// every reload.
        /// </summary>
        protected override void OnEntitiesAssigned(Func<bonentree> getSelectedEntityCallback)
        {
            base.OnEntitiesAssigned(getSelectedEntityCallback);
            try
            {
                if(grid_detail != null)
                {
                    grid_detail.ItemsSource = Entities;
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Only forwards to the base, which reacts to the new FilterExpression.
        /// </summary>
        protected override void OnFilterExpressionChanged()
        {
            base.OnFilterExpressionChanged();
        }
     
     
        /// <summary>
        /// Bound to the grid's load event. The first non-null grid is kept and given the saved
        /// column layout for the current view; later calls keep the same grid.
        /// </summary>
        [Command]
        public virtual void loadgrid(object obj)
        {
            try
            {
                MyfirstSorting = true;
                if (obj != null && grid_detail == null)
                {
                    grid_detail = (GridControl)obj;
                    Affectcolumns(grid_detail,Myviewid,Classename);
                }
                // From here on, Myviewid changes send "Myviewrefrech" so the attached grid can
                // reapply columns.
                _is_first = false;
            }
            catch (Exception a)
            {
                DXMessageBox.Show(a.Message);
            }
        }
        
        /// <summary>
        /// "0" prints the selected record through mycalcul; "1" builds a period text from whichever
        /// dates are set and reads the grid's visible rows.
        /// </summary>
        [Command]
        public void Print(string obj)
        {
            try
            {
                switch (obj)
                {
                    case "0":
                        if (this.SelectedEntity != null)
                        {
                            mycalcul.PrintMybonentree(this.SelectedEntity);
                        }
                        break;
                    case "1":
                        var filter = "";
                        if (datedebut != null)
                        {
                            filter = filter + "Periode DU : " + datedebut.Value.ToShortDateString();
                        }
                        if (datefin != null)
                        {
                            filter = filter + " AU : " + datefin.Value.ToShortDateString();
                        }
                        _ = grid_detail.VisibleItems;
                        _ = new ObservableCollection<bonentree>((grid_detail.VisibleItems as ObservableCollection<object>).Select(x => x as bonentree).ToList());
                        break;
                }
            }
            catch (Exception a)
            {
                DXMessageBox.Show(a.Message);
            }
        }
        bool disposedValue;
        /// <summary>
        /// Standard dispose pattern: the context is disposed once and set to null; later reads of
        /// the lazy lists then fail inside their try blocks and return null.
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
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
	}
}
