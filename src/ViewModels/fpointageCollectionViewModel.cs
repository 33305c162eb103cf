/*
 * Lists fpointage records in a grid, narrows them by a date range, and opens detail tabs to create
 * or edit a record. Records are loaded through the base collection view model, using the
 * fpointages set and the fpointage.GetInfo projection. The constructor picks a saved column layout
 * (masterview), sets a start date from the current user's rights, then calls Valider, which sets
 * FilterExpression and builds the Tilefiltre summary text. The grid arrives later through loadgrid
 * and clears _is_first, so only later Myviewid changes send "Myviewrefrech". Deleting a record
 * first detaches its freglements inside a transaction, and freglement entity messages trigger
 * Refresh.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.UI;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Galvalia.Common;
using Galvalia.Model;
using Galvalia.Views;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Input;
using Galvalia.Localization;

namespace Galvalia.ViewModels
{
    public class fpointageCollectionViewModel : CollectionViewModel<fpointage, long, departmentContextDataModel.IdepartmentContextUnitOfWork>, IDisposable
    {
        /// <summary>
        /// Starts as an empty collection and changes only when the Listefournisseurs setter
        /// replaces it.
        /// </summary>
        ObservableCollection<mygroupeproduit> _Listefournisseurs = new();
        private ObservableCollection<user> _myusers;
        /// <summary>
        /// Stays true until loadgrid runs. While it is true, the Myviewid setter sends no
        /// "Myviewrefrech" message, so the layout chosen in the constructor cannot ask for a column
        /// refresh before a grid exists.
        /// </summary>
        bool _is_first = true;
        private bool _isloaded;

        private mygroupeproduit mySelectedfournisseur;
        private typefacture _SelectedTypefacture;
        private ObservableCollection<typefacture> _ListeTypes;
        private ObservableCollection<etatbl> _etats;

        int _Myviewid;
        private masterview _Selectedview;
        private List<masterview> _view;
        /// <summary>
        /// Gates two things: whether Refresh reloads the layout list, and whether a Myviewid change
        /// broadcasts "Myviewrefrech". It is only initialised to true here.
        /// </summary>
        bool refrechcolumns = true;
        public static fpointageCollectionViewModel Create(IUnitOfWorkFactory<departmentContextDataModel.IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        {
            return ViewModelSource.Create(() => new fpointageCollectionViewModel(unitOfWorkFactory));
        }
        public ICommand FilterCommand { get; set; }








        /// <summary>
        /// A null factory falls back to the shared UnitOfWorkSource factory. The third argument
        /// projects each query through fpointage.GetInfo before the rows reach the grid.
        /// </summary>
        protected fpointageCollectionViewModel(IUnitOfWorkFactory<departmentContextDataModel.IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
            : base(unitOfWorkFactory ?? departmentContextDataModel.UnitOfWorkSource.GetUnitOfWorkFactory(),
                x => x.fpointages, query => fpointage.GetInfo(query))
        {
            Classename = "fpointageCollectionView";
            this.RaisePropertyChanged(x => x.Classename);
            // Reading Lookupviews queries the database and may create a "Standard" layout on first
            // use. A layout flagged isdefault wins over one flagged standard. If neither exists,
            // Myviewid stays 0.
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



            Myafficheid = mydbinit.CurrentUser.userdroit.modeblid;
            Myreculid = mydbinit.CurrentUser.userdroit.reculachatid;
            // Myreculid is a number of days to look back. For example, 30 sets datedebut to now
            // minus 30 days, time of day included. The filter compares only .Date, so the time
            // part does not matter. Zero or less starts the range at 1 January of the current
            // year.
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
            // Building the filter here means the first load is already limited to the start date.
            Valider();
        }

        protected override void OnEntitiesLoaded(departmentContextDataModel.IdepartmentContextUnitOfWork unitOfWork, IEnumerable<fpointage> entities)
        {
            base.OnEntitiesLoaded(unitOfWork, entities);
        }
        public string TypeGroupe { get; set; }



        public bool IsGroup { get; set; }
        public int TypefilterIndex { get; set; }



        /// <summary>
        /// Loads every user once, without change tracking, and caches the result. If the query
        /// throws, the getter returns null and the field stays null, so the next read tries again.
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
        /// Any exception from the base load is swallowed, so a failed load leaves the view open
        /// without a message.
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
            { _Listefournisseurs = value; this.RaisePropertyChanged(x => x.Listefournisseurs); }
        }
        /// <summary>
        /// Assigning the same instance does nothing. A non-null supplier rebuilds the filter at
        /// once. Setting null only raises the change, and the current filter stays as it was.
        /// </summary>
        public mygroupeproduit Selectedfournisseur
        {
            get
            { return mySelectedfournisseur; }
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
        /// Works like Selectedfournisseur: a non-null type re-runs Valider, which puts the type's
        /// libelle at the start of the filter summary.
        /// </summary>
        public typefacture SelectedTypefacture
        {
            get
            { return _SelectedTypefacture; }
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
        /// <summary>
        /// Built once from the database types. A "Tous" entry with id 0 is then added at the end of
        /// the list, so the view can offer an "all types" choice.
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
                        _ListeTypes.Add(new typefacture() { typefactureid = 0, libelle = "Tous", description = "" });
                    }
                    return _ListeTypes;
                }
                catch (Exception ex)
                {

                }
                return null;
            }
            set
            { _ListeTypes = value; this.RaisePropertyChanged(x => x.ListeTypes); }
        }
        /// <summary>
        /// Loaded lazily once, like myusers, but with change tracking. On error the getter returns
        /// null and the next read retries.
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
                catch (Exception ex)
                {

                }
                return null;
            }
            set
            { _etats = value; this.RaisePropertyChanged(x => x.etats); }
        }

        public string Tilefournisseur { get; set; }



        /// <summary>
        /// Any freglement entity message refreshes the list, because the payments shown alongside a
        /// pointage may have changed. Registration happens only at runtime initialisation, not at
        /// design time.
        /// </summary>
        protected override void OnInitializeInRuntime()
        {
            base.OnInitializeInRuntime();
            Messenger.Default.Register<EntityMessage<freglement, long>>(this, x => Refresh());
        }



        /// <summary>
        /// The detail view model gets its own unit of work and no primary key, so it starts a new
        /// record. Its document id is "fpointageViewNew" plus the long date string, so the id
        /// depends only on the current day.
        /// </summary>
        public override void New()
        {
            try
            {

                ViewModelInitInfo info = new ViewModelInitInfo()
                {

                    UnitOfWorkPolicy = UnitOfWorkPolicy.Individual,

                    UnitOfWorkFactory = null,

                    IsSharedTreeRoot = false,
                };

                var guid = "fpointageViewNew" + DateTime.Now.ToLongDateString();
                var model = fpointageViewModel.Create(parametre: info, docid: guid);
                model.ParentViewModel = this;

                DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new fpointageView { DataContext = model }, "Nouveau Pointage Achat", guid));


            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Setting PrimaryKey makes the detail model load this record. For example, id 42 gives the
        /// document id "fpointage 42", and the tab title uses the record's numero.
        /// </summary>
        public override void Edit(fpointage projectionEntity)
        {
            try
            {
                if (projectionEntity != null)
                {
                    ViewModelInitInfo info = new ViewModelInitInfo()
                    {

                        UnitOfWorkPolicy = UnitOfWorkPolicy.Individual,
                        PrimaryKey = projectionEntity.fpointageid,
                        UnitOfWorkFactory = null,

                        IsSharedTreeRoot = false,
                    };

                    var guid = $"fpointage {projectionEntity.fpointageid}";
                    var model = fpointageViewModel.Create(parametre: info, docid: guid);
                    model.ParentViewModel = this;
                    DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new fpointageView { DataContext = model }, $"Pointage Achat {projectionEntity.numero}", guid));

                }




            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// The delete runs in a fresh departmentContext with its own transaction, separate from the
        /// list's unit of work. Answering No, or passing null, leaves everything untouched.
        /// </summary>
        public override void Delete(fpointage projectionEntity)
        {
            try
            {
                if (projectionEntity is null)
                    return;
                if (DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, System.Windows.MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    return;
                }
                using (departmentContext _context = new departmentContext())
                {
                    try
                    {
                        _context.Database.BeginTransaction();
                        // Payments linked to this pointage are unlinked and set to status 1 before
                        // the row is removed, so no freglement keeps pointing at a deleted id. The
                        // {0} placeholder is sent as a SQL parameter by ExecuteSqlRaw.
                        _context.Database.ExecuteSqlRaw("update freglements set fpointageid=null,statusreglementid=1 where   fpointageid={0}", projectionEntity.fpointageid);
                        _context.fpointages.Remove(projectionEntity);
                        _context.SaveChanges();
                        _context.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        // On any failure the unlink and the removal are rolled back together, and
                        // the early return skips the notification and reload below, so the list is
                        // unchanged.
                        _context.Database.RollbackTransaction();
                        DXMessageBox.Show(ex.Message);
                        return;
                    }
                }

                // The deletion is reported only after the commit succeeds, and then the entities
                // are reloaded from the database.
                OnEntityDeleted(projectionEntity.fpointageid, projectionEntity);
                LoadEntities(true);
            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);
            }

        }


        /// <summary>
        /// Once the base reload finishes, the layout list is fetched again while the current layout
        /// id is kept. Assigning Myviewid back goes through its setter, so once a grid is loaded
        /// this also broadcasts "Myviewrefrech".
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();
            if (refrechcolumns)
            {
                var id = Myviewid;
                _view = mydbinit.GetListMasterview(Classename, mycontext);
                this.RaisePropertyChanged(x => x.Lookupviews);
                Myviewid = id;
                this.RaisePropertyChanged(x => x.Myviewid);
            }

        }
        public GridControl grid_detail { get; set; }
        /// <summary>
        /// The setter has no equality check, so assigning the same id again still raises the change
        /// and, after loadgrid, sends the refresh message.
        /// </summary>
        public int Myviewid
        {
            get { return _Myviewid; }
            set
            {
                _Myviewid = value;
                this.RaisePropertyChanged(x => x.Myviewid);
                if (!_is_first)
                    if (refrechcolumns)
                    {
                        Messenger.Default.Send("Myviewrefrech");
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
                this.RaisePropertyChanged(x => x.Selectedview);
            }
        }
        /// <summary>
        /// Every read queries the layouts again, with no caching. If none exist and no
        /// masterviewclasse is named "fpointageCollectionView", a class and a public "Standard"
        /// layout are created in a separate context and the list is read again. If creation fails,
        /// the error is ignored. If the class exists but has no layouts, an empty list comes back.
        /// </summary>
        public List<masterview> Lookupviews
        {
            get
            {
                try
                {
                    _view = mydbinit.GetListMasterview("fpointageCollectionView", mycontext);
                    if (!_view.Any())
                    {
                        if (mycontext.masterviewclasses.AsNoTracking().Where(x => x.libelle == "fpointageCollectionView").FirstOrDefault() == null)
                        {
                            try
                            {
                                using (departmentContext _mycontext = new departmentContext())
                                {
                                    _mycontext.masterviewclasses.Add(new masterviewclasse()
                                    {
                                        libelle = "fpointageCollectionView",
                                        tablename = "fpointage",
                                        titre = "Pointage Achat",
                                        isvisible = true,
                                    });
                                    _mycontext.masterviews.Add(new masterview() { classename = "fpointageCollectionView", libelle = "Standard", standard = true, ispublic = true });
                                    _mycontext.SaveChanges();
                                }
                            }
                            catch (Exception ex)
                            {

                            }

                            _view = mydbinit.GetListMasterview("fpointageCollectionView", mycontext);
                        }

                    }

                    return _view;
                }
                catch (Exception ex)
                {

                }
                return null;
            }
            set { _view = value; this.RaisePropertyChanged(x => x.Lookupviews); }
        }

        /// <summary>
        /// Both dates become null, so filterfpointage builds no criterion and FilterExpression
        /// becomes null, which shows every record. The status and state fields cleared here only
        /// change the summary texts and indexes; the filter built in this class reads only the
        /// dates.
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

        /// <summary>
        /// Clears ISOPEN, rebuilds the filter, then composes Tilefiltre. The type part appears only
        /// when a type is selected. Null pieces such as an unset Tilefournisseur add nothing,
        /// because string concatenation treats null as empty.
        /// </summary>
        [Command]
        public void Valider()
        {
            try
            {
                ISOPEN = false;
                this.RaisePropertyChanged(x => x.ISOPEN);
                filterfpointage();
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
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// The value is converted to an integer before the switch, so a non-numeric argument
        /// throws. That exception is swallowed silently, and Valider is not called. Numbers outside
        /// 0 to 3 still set indexstatus but leave Tilestatus unchanged.
        /// </summary>
        [Command]
        public void FilterStatus(object obj)
        {
            try
            {
                if (obj is null)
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
            catch (Exception ex)
            {

            }
        }



        /// <summary>
        /// When IsGroup is set, nothing is filtered until a supplier is chosen. In that case the
        /// previous FilterExpression and date label stay as they were.
        /// </summary>
        private void filterfpointage()
        {
            try
            {
                if (IsGroup && Selectedfournisseur == null)
                    return;

                Expression<Func<fpointage, bool>> filterCriteria10 = null;
                Expression<Func<fpointage, bool>> filterCriteria12 = null;


                MycurrentFilterDate = "";

                // The lambdas read datedebut and datefin through this, so the values are taken
                // when the query is evaluated, not when the expression is built. Both bounds are
                // inclusive by calendar day. With only datefin set, the label reads "Date  AU :"
                // followed by the short date.
                if (datedebut != null && datefin != null)
                {
                    filterCriteria10 = m => m.date.Date >= Convert.ToDateTime(datedebut).Date && m.date.Date <= Convert.ToDateTime(datefin).Date;
                    MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString() + " AU :" + Convert.ToDateTime(datefin).ToShortDateString();
                }
                else if (datedebut != null)
                {
                    filterCriteria10 = m => m.date.Date >= Convert.ToDateTime(datedebut).Date;
                    MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString();
                }
                else if (datefin != null)
                {
                    filterCriteria10 = m => m.date.Date <= Convert.ToDateTime(datefin).Date;
                    MycurrentFilterDate = "Date  AU :" + Convert.ToDateTime(datefin).ToShortDateString();
                }



                // When both criteria exist they are combined with And; otherwise whichever exists
                // is used. A null result clears any earlier filter.
                Expression<Func<fpointage, bool>> filterCriteria = null;
                if (filterCriteria12 != null && filterCriteria10 != null)
                {
                    filterCriteria = And(filterCriteria10, filterCriteria12);
                }
                else if (filterCriteria12 != null)
                {
                    filterCriteria = filterCriteria12;
                }
                else if (filterCriteria10 != null)
                {
                    filterCriteria = filterCriteria10;
                }
                // Assigning FilterExpression hands the predicate to the base class, which applies
                // it when the entities are queried.
                FilterExpression = filterCriteria;
            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// After the base class assigns entities, the captured grid is pointed at them directly.
        /// Before loadgrid has run, grid_detail is null and nothing happens. Errors are ignored.
        /// </summary>
        protected override void OnEntitiesAssigned(Func<fpointage> getSelectedEntityCallback)
        {
            base.OnEntitiesAssigned(getSelectedEntityCallback);
            try
            {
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


        /// <summary>
        /// Only the first grid passed in is captured, and its columns are laid out for the current
        /// view. Later calls just clear _is_first again. _is_first is cleared after Affectcolumns,
        /// so the initial layout work never sends "Myviewrefrech".
        /// </summary>
        [Command]
        public virtual void loadgrid(object obj)
        {
            try
            {
                MyfirstSorting = true;
                // The single & evaluates both sides, which changes nothing here because neither
                // side has side effects.
                if (obj != null & grid_detail == null)
                {
                    grid_detail = (GridControl)obj;
                    Affectcolumns(grid_detail, Myviewid, Classename);

                }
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
                switch (obj)
                {
                    case "0":
                        var value = base.SelectedEntity;

                        break;
                    case "1":

                        break;
                }

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }


        }

        private void RefreshOnReglement(EntityMessage<freglement, long> x)
        {
            this.Refresh();
        }

        #region IDisposable Support
        private bool disposedValue = false;
        /// <summary>
        /// Disposing releases the shared context and nulls it. disposedValue makes any later call a
        /// no-op.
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

        /// <summary>
        /// Runs the managed cleanup, then tells the garbage collector that no finalizer needs to
        /// run for this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
