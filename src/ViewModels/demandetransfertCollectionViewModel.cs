/*
 * Lists rows of the demandetransfertsviews projection in a DevExpress collection view model and
 * lets the user filter, create, open, delete and print them. The constructor picks a saved grid
 * layout (masterview) and a start date from the current user's rights, then calls Valider. Valider
 * rebuilds FilterExpression through filterdemandetransfert and rebuilds the Tilefiltre caption,
 * and most filter inputs (dates, status, selected fournisseur or type, reset) end in a call to it.
 * loadgrid must run once the view's GridControl exists: it stores the grid, applies the columns
 * and clears _is_first, after which changing Myviewid broadcasts "Myviewrefrech". New and Edit
 * open a demandetransfertViewModel in a detail tab whose ParentViewModel is this instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Input;
using Microsoft.EntityFrameworkCore;
using Galvalia.departmentContextDataModel;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Core;
using Galvalia.Common;
using Galvalia.Model;
using Galvalia.Localization;
namespace Galvalia.ViewModels
{
    /// <summary>
    /// Works on demandetransfertsview rows keyed by long through IdepartmentContextUnitOfWork, and
    /// implements IDisposable so that mycontext is released with the view model.
    /// </summary>
    public class demandetransfertCollectionViewModel: CollectionViewModel<demandetransfertsview, long, IdepartmentContextUnitOfWork>, IDisposable
    {
        /// <summary>
        /// Creates a new instance of demandetransfertCollectionViewModel as a POCO view model.
        /// </summary>
        public static demandetransfertCollectionViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        {
            // ViewModelSource.Create builds the DevExpress POCO proxy, which generates commands
            // for the [Command] methods and supports RaisePropertyChanged; the protected
            // constructor is reached only through this proxy.
            return ViewModelSource.Create(() => new demandetransfertCollectionViewModel(unitOfWorkFactory));
        }

        /// <summary>
        /// Initializes a new instance of demandetransfertCollectionViewModel class.
        /// This constructor is declared protected to avoid undesired instantiation of the demandetransfertCollectionViewModel type without the POCO proxy factory.
        /// </summary>
        protected demandetransfertCollectionViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
            : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.demandetransfertsviews)
        {
            // Classename is the key later passed to Affectcolumns when loadgrid applies the grid
            // columns.
            Classename = "demandetransfertCollectionView";
            this.RaisePropertyChanged(x => x.Classename);
            // Each read of Lookupviews queries the database and may first insert a default view
            // class and a "Standard" view. A view flagged isdefault wins over one flagged
            // standard. If neither exists, Myviewid keeps its default of 0. Because _is_first is
            // still true here, setting Myviewid sends no "Myviewrefrech" message.
            masterview defaultview = Lookupviews?.Where(x => x.isdefault).FirstOrDefault();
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
            // Both values come from the current user's rights. Myreculid is used as a number of
            // days to look back.
            this.Myafficheid = mydbinit.CurrentUser.userdroit.modeblid;
            this.Myreculid = mydbinit.CurrentUser.userdroit.reculachatid;
            // Example: with Myreculid 30, datedebut becomes now minus 30 days, and the filter
            // later compares only the date part. With 0 or less, it becomes January 1 of the
            // current year.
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
            var y = Entities.Count;
            // Applies the start date just chosen, so the first load is already filtered before the
            // view is shown.
            Valider();
        }

        /// <summary>
        /// Passes straight to the base class and is kept as the hook that runs after rows are
        /// loaded.
        /// </summary>
        protected override void OnEntitiesLoaded(IdepartmentContextUnitOfWork unitOfWork, IEnumerable<demandetransfertsview> entities)
        {
            base.OnEntitiesLoaded(unitOfWork, entities);
        }

        public ICommand FilterCommand { get; set; }
        public string TypeGroupe { get; set; }
        /// <summary>
        /// When IsGroup is true, filterdemandetransfert leaves the filter untouched until
        /// Selectedfournisseur is set.
        /// </summary>
        public bool IsGroup { get; set; }
        public int TypefilterIndex { get; set; }
        private ObservableCollection<user> _myusers = null;
        public ObservableCollection<user> myusers
        {
            get
            {
                try
                {
                    // The users are read once, without change tracking. If the read throws, the
                    // getter returns null and _myusers stays null, so the next read tries again.
                    if(_myusers == null)
                    {
                        _myusers = new ObservableCollection<user>(mycontext.users.AsNoTracking());
                    }
                    return _myusers;
                }
                catch(Exception)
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
        private bool _isloaded = false;
        /// <summary>
        /// Any exception from the base OnLoaded is caught, so loading the view goes on even if it
        /// fails.
        /// </summary>
        public override void OnLoaded()
        {
            try
            {
                base.OnLoaded();
            }
            catch(Exception)
            {
            }
        }
        /// <summary>
        /// Starts as an empty collection, so the getter returns null only if null was assigned.
        /// </summary>
        private ObservableCollection<mygroupeproduit> _Listefournisseurs = new ObservableCollection<mygroupeproduit>();
        public ObservableCollection<mygroupeproduit> Listefournisseurs
        {
            get
            {
                try
                {
                    return _Listefournisseurs;
                }
                catch (Exception)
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
        public mygroupeproduit Selectedfournisseur
        {
            get
            {
                return mySelectedfournisseur;
            }
            set
            {
                // Reassigning the same item is ignored, so the filter is not rebuilt for nothing.
                // Setting null clears the selection and raises the change, but does not call
                // Valider.
                if(mySelectedfournisseur == value)
                {
                    return;
                }
                mySelectedfournisseur = value;
                if(mySelectedfournisseur != null)
                {
                    Valider();
                }
                this.RaisePropertyChanged(x => x.Selectedfournisseur);
            }
        }
        private typefacture _SelectedTypefacture;
        public typefacture SelectedTypefacture
        {
            get
            {
                return _SelectedTypefacture;
            }
            set
            {
                // Same rule as Selectedfournisseur: Valider runs only for a non-null new value.
                // Valider then puts the type's libelle into the Tilefiltre caption.
                if(_SelectedTypefacture == value)
                {
                    return;
                }
                _SelectedTypefacture = value;
                if(_SelectedTypefacture != null)
                {
                    Valider();
                }
                this.RaisePropertyChanged(x => x.SelectedTypefacture);
            }
        }
        private ObservableCollection<typefacture> _ListeTypes = null;
        public ObservableCollection<typefacture> ListeTypes
        {
            get
            {
                try
                {
                    if(_ListeTypes == null)
                    {
                        // The types are loaded once. An extra in-memory typefacture with id 0 and
                        // libelle "Tous" is then appended at the end of the list; it is added to
                        // the collection only, not to the context.
                        _ListeTypes = new ObservableCollection<typefacture>(mycontext.typefactures);
                        _ListeTypes.Add(new typefacture() { typefactureid = 0, libelle = "Tous", description = "" });
                    }
                    return _ListeTypes;
                }
                catch(Exception)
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
        /// <summary>
        /// Stays true until loadgrid runs, so Myviewid changes made during construction broadcast
        /// nothing.
        /// </summary>
        private bool _is_first = true;
        private ObservableCollection<etatbl> _etats = null;
        public ObservableCollection<etatbl> etats
        {
            get
            {
                try
                {
                    if(_etats == null)
                    {
                        // The states are loaded once from mycontext.etatbls. If the read throws,
                        // the getter returns null and tries again on the next read.
                        _etats = new ObservableCollection<etatbl>(mycontext.etatbls);
                    }
                    return _etats;
                }
                catch(Exception)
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
        /// Inserted as is into the Tilefiltre caption by Valider; assigning it raises no change
        /// notification.
        /// </summary>
        public string Tilefournisseur { get; set; }
        protected override void OnInitializeInRuntime()
        {
            base.OnInitializeInRuntime();

            // Any EntityMessage<creglement, long> sent on the default messenger triggers Refresh,
            // which reloads the rows and re-applies the current filter. The registration uses this
            // instance as recipient.
            Messenger.Default.Register<EntityMessage<creglement, long>>(this, x => { this.Refresh(); });
        }
        public override void New()
        {

            try
            {
                // Policy One without a PrimaryKey gives the detail view model its own unit of work
                // for a new entity.
                ViewModelInitInfo ss = new ViewModelInitInfo { UnitOfWorkPolicy = UnitOfWorkPolicy.One, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                // The tab key joins a fixed prefix and the long date text, so it is the same for
                // every New opened on the same day.
                string viewModelkey1 = "demandetransfertViewNew" + DateTime.Now.ToLongDateString();
                demandetransfertViewModel ViewModel = demandetransfertViewModel.Create(null, ss, viewModelkey1);
                // ParentViewModel lets the detail view model reach this list.
                ViewModel.ParentViewModel = this;
                DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Galvalia.Views.demandetransfertwindowView(ViewModel) { DataContext = ViewModel }, "Nouveau Demande Transfert", viewModelkey1, null));
            }
            catch(Exception e)
            {
                DXMessageBox.Show(e.Message);
            }
        }
        public override void Edit(demandetransfertsview projectionEntity)
        {
            if(projectionEntity == null)
            {
                return;
            }
            try
            {
                // Loads the full entity by id through GetdemandetransfertInfo. If no row matches,
                // FirstOrDefault returns null, the next line throws, and the message box shows the
                // error.
                demandetransfert cc = Galvalia.Model.demandetransfert.GetdemandetransfertInfo(mycontext.demandetransferts.Where(x => x.demandetransfertid == projectionEntity.demandetransfertid)).FirstOrDefault();
                // Copies the state label from the grid row, because the projection already holds
                // it.
                cc.etatdemandetransfertlibelle = projectionEntity.etatlibelle;
                ViewModelInitInfo ss = new ViewModelInitInfo { UnitOfWorkPolicy = UnitOfWorkPolicy.One, PrimaryKey = cc.demandetransfertid, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                // Example: id 42 gives the key "demandetransfertsview 42". Editing the same row
                // again passes the same key to Showdetail.
                string viewModelkey1 = string.Format("demandetransfertsview {0}", cc.demandetransfertid);
                demandetransfertViewModel ViewModel = demandetransfertViewModel.Create(null,ss, viewModelkey1);
                ViewModel.ParentViewModel = this;
                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Galvalia.Views.demandetransfertwindowView(ViewModel) { DataContext = ViewModel }, string.Format("Demande Transfert {0}", cc.demandetransfertnumero), viewModelkey1, null));
            }
            catch(Exception e)
            {
                DXMessageBox.Show(e.Message);
            }
        }
        public override void Delete(demandetransfertsview projectionEntity)
        {
            if(projectionEntity == null)
            {
                return;
            }
            try
            {
                // Only the No answer stops the delete; with YesNo buttons, Yes goes ahead.
                if(DXMessageBox.Show("Confirmation",
                    ViewResources.Confirmation_Delete_row,
                    MessageBoxButton.YesNo) == MessageBoxResult.No)
                    return;
                // The delete uses its own short-lived departmentContext rather than mycontext. If
                // the remove or save fails, the error is shown and the method returns before
                // OnEntityDeleted, so the list is not updated.
                using(departmentContext db = new departmentContext())
                {
                    try
                    {
                        demandetransfert p = db.demandetransferts.Where(x => x.demandetransfertid == projectionEntity.demandetransfertid).FirstOrDefault();
                        db.demandetransferts.Remove(p);
                        db.SaveChanges();
                    }
                    catch(Exception e)
                    {
                        DXMessageBox.Show(e.Message);
                        return;
                    }
                }
                // Notifies that the entity was removed, then forces a reload so the grid drops the
                // row.
                OnEntityDeleted(projectionEntity.demandetransfertid, projectionEntity);
                this.LoadEntities(true);
            }
            catch(Exception e)
            {
                DXMessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// The base reload runs first, then Valider re-applies the filter and caption. While
        /// refrechcolumns is set, the view list is re-read.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();
            Valider();
            if(refrechcolumns)
            {
                var viewid = Myviewid;
                // _view is refreshed directly. Myviewid is then reassigned to its saved value so
                // that its setter raises the change and, after loadgrid, sends "Myviewrefrech".
                _view = mydbinit.GetListMasterview("demandetransfertCollectionView", mycontext);
                this.RaisePropertyChanged(x => x.Lookupviews);
                Myviewid = viewid;
                this.RaisePropertyChanged(x => x.Myviewid);
            }
        }
        /// <summary>
        /// Set by loadgrid from the view. It stays null until then, and OnEntitiesAssigned skips it
        /// while null.
        /// </summary>
        public DevExpress.Xpf.Grid.GridControl grid_detail { get; set; }
        private bool refrechcolumns = true;
        private int _Myviewid;

        /// <summary>
        /// The setter always raises the change. The "Myviewrefrech" string goes out on the default
        /// messenger only after loadgrid has cleared _is_first and while refrechcolumns is true.
        /// </summary>
        public int Myviewid
        {
            get { return _Myviewid; }
            set
            {
                _Myviewid = value;
                this.RaisePropertyChanged(x => x.Myviewid);
                if(!_is_first && refrechcolumns)
                {
                    Messenger.Default.Send("Myviewrefrech");
                }
            }
        }
        private masterview _Selectedview;
        public masterview Selectedview
        {
            get
            {
                return _Selectedview;
            }
            set
            {
                _Selectedview = value;
                this.RaisePropertyChanged(x => x.Selectedview);
            }
        }
        private List<masterview> _view = null;
        /// <summary>
        /// Each read queries the masterviews for "demandetransfertCollectionView". If none exist
        /// and no masterviewclasse with that libelle exists either, a class and a public "Standard"
        /// view are inserted through a separate context and the list is read again. Insert errors
        /// are ignored. If the class exists but has no views, an empty list is returned.
        /// </summary>
        public List<masterview> Lookupviews
        {
            get
            {
                try
                {
                    _view = mydbinit.GetListMasterview("demandetransfertCollectionView", mycontext);
                    if(!_view.Any())
                    {
                        var viewclasse = mycontext.masterviewclasses.AsNoTracking().Where(x => x.libelle == "demandetransfertCollectionView").FirstOrDefault();
                        if(viewclasse == null)
                        {
                            try
                            {
                                using(departmentContext db = new departmentContext())
                                {
                                    db.masterviewclasses.Add(new masterviewclasse { libelle = "demandetransfertCollectionView", tablename = "demandetransfertsview", titre = "Demande Transfert", isvisible = true });
                                    db.masterviews.Add(new masterview() { classename = "demandetransfertCollectionView", libelle = "Standard", standard = true, ispublic = true });
                                    db.SaveChanges();
                                }
                            }
                            catch(Exception)
                            {
                            }
                            _view = mydbinit.GetListMasterview("demandetransfertCollectionView", mycontext);
                        }
                    }
                    return _view;
                }
                catch(Exception)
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
        public void MyReset()
        {
            try
            {
                // Clearing both dates leaves no date condition, so after a reset the filter built
                // by Valider matches every row.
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
            catch(Exception)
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
            catch(Exception e)
            {
                DXMessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Hides a base member named Valider. It sets ISOPEN to false and raises the change before
        /// filtering, then rebuilds the caption from the type, Tilefournisseur,
        /// MycurrentFilterDate, Tileetat and Tilestatus. MycurrentFilterDate is refreshed by
        /// filterdemandetransfert just before.
        /// </summary>
        [Command]
        public new void Valider()
        {
            try
            {
                ISOPEN = false;
                this.RaisePropertyChanged(x => x.ISOPEN);
                filterdemandetransfert();
                if(SelectedTypefacture != null)
                {
                    Tilefiltre = "Filtre    Type : " + SelectedTypefacture.libelle + " " + Tilefournisseur + "    " + MycurrentFilterDate + "   " + Tileetat + "         " + Tilestatus;
                }
                else
                {
                    Tilefiltre = "Filtre     " + Tilefournisseur + "    " + MycurrentFilterDate + "   " + Tileetat + "         " + Tilestatus;
                }
                this.RaisePropertyChanged(x => x.Tilefiltre);
            }
            catch(Exception e)
            {
                DXMessageBox.Show(e.Message);
            }

        }

        [Command]
        public void FilterStatus(object obj)
        {
            try
            {
                if(obj == null)
                {
                    return;
                }
                // A value that is not numeric throws here; the exception is caught and everything
                // stays unchanged. A number outside 0 to 3 sets indexstatus but keeps the previous
                // Tilestatus text.
                indexstatus = Convert.ToInt32(obj);
                switch(obj.ToString())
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
            catch(Exception)
            {
            }
        }

        private void filterdemandetransfert()
        {
            try
            {
                // The early return also leaves MycurrentFilterDate and FilterExpression as they
                // were.
                if(IsGroup && Selectedfournisseur == null)
                {
                    return;
                }
                Expression<Func<demandetransfertsview, bool>> exp = null;
                // filterdata is always the match-all predicate, so the result is either And(exp,
                // filterdata) or filterdata alone, and it is never null.
                Expression<Func<demandetransfertsview, bool>> filterdata = m => true;
                MycurrentFilterDate = "";

                var culture = CultureInfo.CurrentCulture;
                List<int> etatlist = new List<int>();
                if(Selectedetats != null)
                {
                    foreach(etatbl v in Selectedetats)
                    {
                        etatlist.Add(v.etatblid);
                    }
                }
                // Three date cases: both dates give an inclusive range, only datedebut gives on or
                // after, and only datefin gives on or before. Comparing .Date on both sides drops
                // the time of day. For example, a datedebut of now minus 30 days at 15:00 still
                // includes the whole of that day.
                if(datedebut.HasValue)
                {
                    if(datefin.HasValue)
                    {
                        exp = (m => m.demandetransfertdate.Date >= Convert.ToDateTime(datedebut).Date && m.demandetransfertdate.Date <= Convert.ToDateTime(datefin).Date);
                        MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString() + " AU :" + Convert.ToDateTime(datefin).ToShortDateString();
                    }
                    else
                    {
                        exp = (m => m.demandetransfertdate.Date >= Convert.ToDateTime(datedebut).Date);
                        MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString();
                    }
                }
                else if(datefin.HasValue)
                {
                    exp = (m => m.demandetransfertdate.Date <= Convert.ToDateTime(datefin).Date);
                    // The caption text uses the short date format of the current culture.
                    MycurrentFilterDate = "Date  AU :" + Convert.ToDateTime(datefin).ToShortDateString();
                }
                var predicate = (Expression<Func<demandetransfertsview, bool>>)null;
                if(filterdata != null && exp != null)
                {
                    predicate = And(exp, filterdata);
                }
                else if(filterdata != null)
                {
                    predicate = filterdata;
                }
                else if(exp != null)
                {
                    predicate = exp;
                }
                // Assigning FilterExpression makes the base collection view model run
                // OnFilterExpressionChanged and reload the rows with this predicate.
                this.FilterExpression = predicate;



            }
            catch(Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }
        /// <summary>
        /// After the base assigns Entities, the rows are pushed to grid_detail. This happens only
        /// once loadgrid has captured the grid.
        /// </summary>
        protected override void OnEntitiesAssigned(Func<demandetransfertsview> getSelectedEntityCallback)
        {
            base.OnEntitiesAssigned(getSelectedEntityCallback);
            try
            {
                if(grid_detail != null)
                {
                    this.grid_detail.ItemsSource = base.Entities;
                }
            }
            catch(Exception)
            {
            }
        }

        protected override void OnFilterExpressionChanged()
        {
            base.OnFilterExpressionChanged();
        }

        #region Commandes
        /// <summary>
        /// The object is expected to be the GridControl, so a different type throws and is shown.
        /// Only the first call with a grid captures it and applies the columns. Later calls only
        /// set MyfirstSorting and clear _is_first.
        /// </summary>
        [Command]
        public virtual void loadgrid(object obj)
        {
            try
            {
                MyfirstSorting = true;
                if(obj != null && grid_detail == null)
                {
                    grid_detail = (DevExpress.Xpf.Grid.GridControl)obj;
                    Affectcolumns(grid_detail, Myviewid, Classename);
                }
                _is_first = false;
            }
            catch(Exception e)
            {
                DXMessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// "0" prints the full entity of the selected row through mycalcul.PrintMydemandetransfert.
        /// "1" builds a period title from the dates and copies the grid's visible rows into a typed
        /// collection.
        /// </summary>
        [Command]
        public void Print(string obj)
        {
            try
            {
                string title = "";
                switch(obj)
                {
                    case "0":
                        if(SelectedEntity != null)
                        {
                            mycalcul.PrintMydemandetransfert(Galvalia.Model.demandetransfert.GetdemandetransfertInfo(mycontext.demandetransferts.Where(x => x.demandetransfertid == SelectedEntity.demandetransfertid)).FirstOrDefault(), true);
                        }
                        break;
                    case "1":
                        if(datedebut.HasValue)
                        {
                            // Example: with both dates set the title reads "Periode DU : start AU
                            // : end"; with only datefin it reads " AU : end".
                            title = title + "Periode DU : " + datedebut.Value.ToShortDateString();
                        }
                        if(datefin.HasValue)
                        {
                            title = title + " AU : " + datefin.Value.ToShortDateString();
                        }
                        var vk = grid_detail.VisibleItems;
                        // If VisibleItems is not an ObservableCollection<object>, the cast gives
                        // null, Select throws, and the error is shown.
                        var lls = new ObservableCollection<demandetransfertsview>((grid_detail.VisibleItems as ObservableCollection<object>).Select(x => x as demandetransfertsview).ToList());

                        break;
                }
            }
            catch(Exception e)
            {
                DXMessageBox.Show(e.Message);
            }
        }
        #endregion
        /// <summary>
        /// Ensures the body of Dispose(bool) runs once. After disposal mycontext is null, so the
        /// lazy list getters catch the failure and return null.
        /// </summary>
        private bool disposedValue;
        protected virtual void Dispose(bool disposing)
        {
            if(!disposedValue)
            {
                if(disposing)
                {
                    mycontext?.Dispose();

                    mycontext = null;
                }
                disposedValue = true;
            }
        }
        /// <summary>
        /// Standard dispose pattern: releases the managed context and asks the garbage collector to
        /// skip finalization.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
