/*
 * Lists bordereau records through the generic collection base, narrows them by a date range, and
 * opens, deletes and prints them. The constructor picks the initial grid view from Lookupviews,
 * sets the start date from the current user's rights, then calls Valider. Valider rebuilds
 * FilterExpression and the summary text Tilefiltre. The supplier, invoice type and status setters
 * also call Valider. loadgrid captures the grid once and applies its columns, and only after that
 * do Myviewid changes send the "Myviewrefrech" message.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DevExpress.Xpf.Grid;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.ViewModel;
using System.Globalization;
using System.Linq.Expressions;
using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.ViewModels
{
    /// <summary>
    /// Represents a CollectionViewModel for 'bordereau' objects.
    /// </summary>
    public class bordereauCollectionViewModel : Galvalia.Common.CollectionViewModel<bordereau, long, IdepartmentContextUnitOfWork>,IDisposable
    {
        /// <summary>
        /// Cache behind myusers, filled on the first successful read.
        /// </summary>
        ObservableCollection<user> _myusers;
        
        bool _isloaded;
        /// <summary>
        /// ViewModelSource.Create builds a runtime-generated POCO descendant, which exposes the
        /// [Command] methods as commands, so instances are made here rather than through the
        /// protected constructor.
        /// </summary>
        public static bordereauCollectionViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        {
            return ViewModelSource.Create(() => new bordereauCollectionViewModel(unitOfWorkFactory));
        }

       
        public ICommand FilterCommand { get; set; }
        /// <summary>
        /// Falls back to the default unit-of-work factory when none is given, reads the bordereaus
        /// set, and projects each query through bordereau.GetInfo, so listed rows carry whatever
        /// GetInfo computes.
        /// </summary>
        protected bordereauCollectionViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
            : base(
                unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(),
                x => x.bordereaus,
                query => bordereau.GetInfo(query),
                  null, null)
        {

            Classename = "bordereauCollectionView";
            this.RaisePropertyChanged(x => x.Classename);
           // A view flagged isdefault wins over one flagged standard; if neither exists, Myviewid
           // stays 0. Because _is_first is still true here, the Myviewid setter sends no refresh
           // message.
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
                    this.RaisePropertyChanged(x => x.Myviewid);
                }

            }


            // Both values come from the current user's rights; Myreculid is used as a look-back in
            // days.
            Myafficheid = mydbinit.CurrentUser.userdroit.modeblid;
            Myreculid = mydbinit.CurrentUser.userdroit.reculachatid;

            // With reculachatid 30, datedebut becomes now minus 30 days; with 0 or less it becomes
            // January 1 of the current year. The time of day left by DateTime.Now does not matter,
            // because the filter compares only .Date.
            if (Myreculid>0)
            {
                datedebut = DateTime.Now.AddDays(-Myreculid);
                this.RaisePropertyChanged(x => x.datedebut);
            }
            else
            {
                datedebut = new DateTime(DateTime.Now.Year, 1, 1);
                this.RaisePropertyChanged(x => x.datedebut);
            }


            // Builds the first FilterExpression and Tilefiltre before any grid is attached.
            Valider();

        }

        /// <summary>
        /// Stays true until loadgrid runs, which keeps the Myviewid setter quiet during
        /// construction.
        /// </summary>
        bool _is_first = true;

        private ObservableCollection<mygroupeproduit> _Listefournisseurs = new ObservableCollection<mygroupeproduit>();

        protected override void OnEntitiesLoaded(IdepartmentContextUnitOfWork unitOfWork, IEnumerable<bordereau> entities)
        {
            base.OnEntitiesLoaded(unitOfWork, entities);
        }

        public string TypeGroupe { get; set; }
        public bool IsGroup { get; set; }
        public int TypefilterIndex { get; set; }

        /// <summary>
        /// While true, Refresh reloads the view list, and Myviewid changes made after the grid
        /// loads send the refresh message.
        /// </summary>
        private bool refrechcolumns = true;

        public ObservableCollection<user> myusers
        {
            get
            {
                try
                {
                    // Users are read without change tracking. If the query throws, null is
                    // returned and the cache stays empty, so the next read tries again.
                    if (_myusers == null) _myusers = new ObservableCollection<user>(mycontext.users.AsNoTracking());
                    return _myusers;
                }
                catch (Exception)
                {


                }


                return null;
            }
            set { _myusers = value; this.RaisePropertyChanged(x => x.myusers); }
        }

        public override void OnLoaded()
        {

            try
            {
                try
                {
                    base.OnLoaded();
                }
                catch (Exception)
                {


                }

            }
            catch (Exception)
            {

            }

        }
        public ObservableCollection<mygroupeproduit> Listefournisseurs { 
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
        mygroupeproduit mySelectedfournisseur;
        public mygroupeproduit Selectedfournisseur
        {
            get { return mySelectedfournisseur; }
            set
            {
                // Reassigning the same instance is ignored, so the filter is not rebuilt. Setting
                // null stores it and notifies, but does not refilter.
                if (mySelectedfournisseur == value)
                    return;
                mySelectedfournisseur = value;
                if (mySelectedfournisseur !=  null)
                {
                    Valider();
                }
                this.RaisePropertyChanged(x => x.Selectedfournisseur);
            }
        }
       

        typefacture _SelectedTypefacture;
        ObservableCollection<typefacture> _ListeTypes;
       
        public typefacture SelectedTypefacture
        {
            get { return _SelectedTypefacture; }
            set
            {
                // Same early-return rule as Selectedfournisseur. The selected type only changes
                // the Tilefiltre text, because filterbordereau adds no type condition.
                if (_SelectedTypefacture == value)
                    return;
                _SelectedTypefacture = value;
                if (_SelectedTypefacture != null )
                {
                    // The supplier is required when IsGroup is true; filterbordereau returns early
                    // without one.
                    Valider();
                }
                this.RaisePropertyChanged(x => x.SelectedTypefacture);
            }
        }

        public ObservableCollection<typefacture> ListeTypes
        {
            get
            {
                try
                {
                    if (_ListeTypes == null) {
                        // The loaded types get an extra "Tous" entry with id 0, appended at the
                        // end of the list.
                        _ListeTypes = new ObservableCollection<typefacture>(mycontext.typefactures);
                        _ListeTypes.Add(new typefacture() { typefactureid = 0, libelle = "Tous" ,description = "" }); 
                    }
                    return _ListeTypes;
                }
                catch (Exception)
                {


                }
                return null;
            }
            set { _ListeTypes = value; this.RaisePropertyChanged(x => x.ListeTypes); }
        }

        ObservableCollection<etatbl> _etats;
        public ObservableCollection<etatbl> etats
        {
            get
            {
                try
                {
                    // Loaded once on first read; an exception yields null and leaves the cache
                    // empty, so the next read retries.
                    if (_etats == null) _etats = new ObservableCollection<etatbl>(mycontext.etatbls);
                    return _etats;
                }
                catch (Exception)
                {


                }
                return null;
            }
            set { _etats = value; this.RaisePropertyChanged(x => x.etats); }
        }
        public string Tilefournisseur
        {
            get;
            set;
        }

       
        protected override void OnInitializeInRuntime()
        {
            base.OnInitializeInRuntime();
            // Any creglement entity message reloads the list, because payments are tied to a
            // bordereau through bordereauid.
            Messenger.Default.Register<EntityMessage<creglement, long>>(this, (x) => { Refresh(); });
        }
        
        public override void New()
        {
            try
            {

                // No primary key is set, so the detail view model starts with a new entity in its
                // own unit of work.
                var documentManager = new ViewModelInitInfo
                {
                    UnitOfWorkPolicy = UnitOfWorkPolicy.Individual,
                    UnitOfWorkFactory = null,
                    IsSharedTreeRoot =false,

                };
                // The tag is a fixed prefix plus today's long date, and it identifies the tab
                // passed to Adddetail.
                string tag = "bordereauViewNew" + DateTime.Now.ToLongDateString();
                var viewModel = bordereauViewModel.Create(null, documentManager, tag);
                viewModel.ParentViewModel = this;
                DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Galvalia.Views.bordereauView() { DataContext = viewModel }, "Nouveau Bodereau", tag));
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        public override void Edit(bordereau projectionEntity)
        {
            try
            {
                if (projectionEntity != null)
                {
                    // Same setup as New, except PrimaryKey is set so the detail view loads this
                    // bordereau. The tab tag uses the id and the title uses numero.
                    var documentManager = new ViewModelInitInfo
                    {
                        UnitOfWorkPolicy = UnitOfWorkPolicy.Individual,
                        PrimaryKey = projectionEntity.bordereauid,
                        UnitOfWorkFactory = null,
                        IsSharedTreeRoot = false
                    };
                    string tag = string.Format("bordereau {0}", projectionEntity.bordereauid);
                    var viewModel = bordereauViewModel.Create(null, documentManager, tag);
                    viewModel.ParentViewModel = this;
                    DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Galvalia.Views.bordereauView() { DataContext = viewModel }, string.Format("Bordereau {0}", projectionEntity.numero), tag));
                }

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        public override void Delete(bordereau projectionEntity)
        {
            try
            {
                if (projectionEntity == null) return;

                // Answering No cancels the deletion before any database work.
                if (DXMessageBox.Show("Confirmation", Galvalia.Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
                    return;
                // A separate departmentContext with its own transaction is used, so the release of
                // payments and the removal commit together or roll back together.
                using (var context = new departmentContext())
                {
                    try
                    {
                        context.Database.BeginTransaction();


                        // Each payment pointing at this bordereau is detached (bordereauid null)
                        // and set to status 1 before the bordereau row is removed. ExecuteSqlRaw
                        // turns {0} into a database parameter.
                        context.Database.ExecuteSqlRaw("update creglements set bordereauid=null,statusreglementid=1 where   bordereauid={0}", projectionEntity.bordereauid);
                        // Remove attaches the projected entity to the new context in the Deleted
                        // state, keyed by its bordereauid.
                        context.bordereaus.Remove(projectionEntity);
                        context.SaveChanges();
                        context.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        context.Database.RollbackTransaction();
                        DXMessageBox.Show(ex.Message);
                    }
                }
                // Lets the base collection drop the row, then reloads the entities.
                OnEntityDeleted(projectionEntity.bordereauid, projectionEntity);
                LoadEntities(true);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }

        #region Fonction

        public override void Refresh()
        {
            base.Refresh();
            if (refrechcolumns)
            {
                // Myviewid is saved before the view list is replaced and reassigned afterwards, so
                // the selection survives. The reassignment goes through the setter, so once the
                // grid has loaded it also sends Myviewrefrech.
                int mview = Myviewid;
                _view = mydbinit.GetListMasterview(Classename, mycontext);
                this.RaisePropertyChanged(x => x.Lookupviews);
                Myviewid = mview;
                this.RaisePropertyChanged(x => x.Myviewid);
            }
          
        }
        /// <summary>
        /// Set by loadgrid and used by OnEntitiesAssigned and by Print for visible rows.
        /// </summary>
        public DevExpress.Xpf.Grid.GridControl grid_detail { get; set; }
        int _Myviewid;
        public int Myviewid
        {
            get { 
                
                return _Myviewid; 
            }
            set {
               
                // The string message "Myviewrefrech" goes through the default Messenger only after
                // loadgrid has cleared _is_first and while refrechcolumns is true.
                _Myviewid = value; this.RaisePropertyChanged(x => x.Myviewid); if (!_is_first && refrechcolumns)
                    Messenger.Default.Send("Myviewrefrech");

            }
        }

        masterview _Selectedview;
        public masterview Selectedview
        {
            get { return _Selectedview; }
            set { _Selectedview = value;  this.RaisePropertyChanged(x => x.Selectedview); }
        }


        List<masterview> _view;

        public List<masterview> Lookupviews
        {
            get
            {
                try
                {
                    // Every read queries the views again and refreshes _view. On an exception it
                    // returns null, which the constructor's null-conditional calls tolerate.
                    _view = mydbinit.GetListMasterview("bordereauCollectionView", mycontext);
                    return _view;
                }
                catch (Exception)
                {


                }
                return null;
            }
            set { _view = value; this.RaisePropertyChanged(x => x.Lookupviews); }
        }

        [Command]
        public void MyReset()
        {
            try
            {
                // Clears the dates, status and state selections and sets indexstatus to 0. The
                // supplier and invoice type keep their values, then the filter is rebuilt.
                datedebut = null;
                datefin = null;
                Tilestatus="";
                if (Selectedetats != null) Selectedetats.Clear();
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
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }
        [Command]
        public void Valider()
        {
            try
            {
                // Resets ISOPEN and notifies before filtering. With no type selected and only
                // datedebut set, Tilefiltre reads "Filtre" followed by the supplier tile, "Date
                // DU :" plus the short date, and the state and status tiles. Null tiles
                // concatenate as empty text.
                ISOPEN = false ;
                this.RaisePropertyChanged(x => x.ISOPEN);
                filterbordereau();
                if (SelectedTypefacture != null)
                {
                    Tilefiltre = "Filtre    Type : " + SelectedTypefacture.libelle + " " + Tilefournisseur + "    " + MycurrentFilterDate + "   " + Tileetat+ "         "+ Tilestatus;
                }
                else
                {
                    Tilefiltre = "Filtre     " + Tilefournisseur + "    " + MycurrentFilterDate + "   " + Tileetat + "         " + Tilestatus;
                }
                this.RaisePropertyChanged(x => x.Tilefiltre);
               
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }
        [Command]
        public void FilterStatus(object obj)
        {
            try
            {
                // obj is the status index: "2" sets indexstatus to 2 and Tilestatus to "Status :
                // Acompte". A number outside 0 to 3 updates indexstatus but keeps the old
                // Tilestatus. Non-numeric text throws in Convert.ToInt32 before anything changes.
                if (obj == null) return;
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
                    default:
                        break;
                }
                this.RaisePropertyChanged(x => x.Tilestatus);

                Valider();
            }
            catch (Exception)
            {
            }
        }
        #endregion 
        private void filterbordereau()
        {
            try
            {
                // This return comes before MycurrentFilterDate is reset, so the previous
                // FilterExpression and date text stay in place.
                if (IsGroup && Selectedfournisseur == null) return;
                Expression<Func<bordereau, bool>> mydateFilter = null;
                Expression<Func<bordereau, bool>> ModeFilter = null;

                MycurrentFilterDate = "";
                CultureInfo ci = CultureInfo.CurrentCulture;
                List<int> mybfilter = new List<int>();


                if (Selectedetats != null)
                {
                    foreach (etatbl item in Selectedetats)
                    {
                        mybfilter.Add(item.etatblid);
                    }
                }

                // Both dates give an inclusive range by calendar day, only datedebut gives "on or
                // after", only datefin gives "on or before", and neither leaves the filter null.
                // For example, datedebut ten days ago at 15:30 keeps rows dated any time on that
                // day or later.
                if (datedebut != null)
                {
                    if (datefin != null)
                    {
                        // The lambdas reach datedebut and datefin through this, so they read the
                        // property values at the time the expression is evaluated.
                        mydateFilter = m => m.date.Date >= Convert.ToDateTime(datedebut).Date && m.date.Date <= Convert.ToDateTime(datefin).Date;
                        MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString() + " AU :" + Convert.ToDateTime(datefin).ToShortDateString();
                    }
                    else
                    {
                        mydateFilter = m => m.date.Date >= Convert.ToDateTime(datedebut).Date;
                        MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString();
                    }
                }else if(datefin != null)
                {
                    mydateFilter = m => m.date.Date <= Convert.ToDateTime(datefin).Date;
                    MycurrentFilterDate = "Date  AU :" + Convert.ToDateTime(datefin).ToShortDateString();
                }

                Expression<Func<bordereau, bool>> aux = null;

                // Both filters present are combined with And; otherwise whichever one is non-null
                // is used as is.
                if (ModeFilter != null && mydateFilter != null) aux = And(mydateFilter, ModeFilter);
                else if (ModeFilter != null) aux = ModeFilter;
                else if (mydateFilter != null) aux = mydateFilter;

                // A null aux leaves the list without a date restriction.
                FilterExpression = aux;

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
                return;



            }
        }
        protected override void OnEntitiesAssigned(Func<bordereau> getSelectedEntityCallback)
        {
            base.OnEntitiesAssigned(getSelectedEntityCallback);

            try
            {
                // Once loadgrid has captured the grid, each assignment of entities is pushed
                // straight into its ItemsSource.
                if (grid_detail != null)
                    grid_detail.ItemsSource = Entities;

            }
            catch (Exception)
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
                // The grid is captured and its columns are applied only on the first call with a
                // non-null control. A control that is not a GridControl throws on the cast, and
                // the message box is shown before _is_first is cleared.
                if (obj != null && grid_detail == null)
                {

                    grid_detail = (DevExpress.Xpf.Grid.GridControl)obj;
                    Affectcolumns(grid_detail, Myviewid, Classename);
                }
                    // From here on, Myviewid changes send the refresh message.
                    _is_first = false;
                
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
                string q = "";
                // "0" prints the selected bordereau with its payments; "1" prints the rows
                // currently visible in the grid with a period caption. Any other value does
                // nothing.
                switch (obj)
                {
                    case "0":
                        if (this.SelectedEntity == null) return;
                        MyMasterObjectSource mytest = new MyMasterObjectSource();
                        // Payments and the bordereau are re-read without tracking, and the
                        // bordereau goes through the same GetInfo projection as the list.
                        ObservableCollection<creglement> myreglements = new ObservableCollection<creglement>(mycontext.creglements.AsNoTracking().Where(x => x.bordereauid == this.SelectedEntity.bordereauid).ToList());
                        ObservableCollection<bordereau> mybordereaus = new ObservableCollection<bordereau>();
                        bordereau mybordereau = bordereau.GetInfo(mycontext.bordereaus.AsNoTracking().Where(x => x.bordereauid == this.SelectedEntity.bordereauid)).FirstOrDefault();
                        mybordereaus.Add(mybordereau);
                        mytest.bordereaus = mybordereaus;
                        mytest.creglements = myreglements;
                        // The real amount is rounded to 3 decimals before being written out in
                        // words; 1234.5678 becomes 1234.568. Decimal.Round uses banker's rounding
                        // at midpoints.
                        mytest.Totalenlettre= ConvertisseurNombreEnLettre.NumberConverted(Decimal.Round(mybordereau.montantreel, 3));
                        mycalcul.ShowReport(mytest, "bordereau");
                        break;
                    case "1":
                        // With both dates set, q reads "Periode DU : start AU : end". With only
                        // datefin set, it starts with " AU :".
                        if (datedebut != null)
                        {
                            q = q + "Periode DU : " + ((DateTime)datedebut).ToShortDateString();
                        }
                        if (datefin != null)
                        {
                            q = q + " AU : " + ((DateTime)datefin).ToShortDateString();
                        }
                       // VisibleItems keeps the grid's current sorting and filtering, so the
                       // printed list matches what is on screen.
                       var listbl= grid_detail.VisibleItems as ObservableCollection<object>;

                        mycalcul.PrintMybordereauliste(new ObservableCollection<bordereau>(listbl.Select(x => x as bordereau).ToList()), q);

                        break;
                    default:
                        break;
                }



            }
            catch ( Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }


        #region IDispose
        private bool disposedValue;

        /// <summary>
        /// disposedValue makes repeat calls do nothing. mycontext is disposed and set to null only
        /// on the explicit path (disposing true).
        /// </summary>
        protected virtual void  Dispose(bool disposing)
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
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
