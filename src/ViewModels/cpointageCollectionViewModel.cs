/*
 * Lists cpointage records in a grid, filters them by date, and opens detail tabs to create or edit
 * a record. Rows come through the CollectionViewModel base class, and the FilterExpression built
 * in filtercpointage limits which rows are loaded. Saved grid layouts are masterview rows that
 * Lookupviews reads and, on first use, seeds. The Myviewid setter broadcasts "Myviewrefrech"
 * through the Messenger once loadgrid has captured the grid. Deleting a record first detaches its
 * creglements inside a transaction, and any creglement entity message reloads the list through
 * Refresh.
 */
namespace Galvalia.ViewModels {
    using DevExpress.Mvvm;
    using DevExpress.Mvvm.DataAnnotations;
    using DevExpress.Mvvm.DataModel;
    using DevExpress.Mvvm.POCO;
    using DevExpress.Mvvm.ViewModel;
    using Galvalia.Common;
    using Galvalia.departmentContextDataModel;
    using Galvalia.Model;
    using Galvalia.Views;
    using Microsoft.EntityFrameworkCore;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Windows.Input;

    /// <summary>
    /// Rows are keyed by the long cpointageid, and data comes through the department context unit
    /// of work.
    /// </summary>
    public class cpointageCollectionViewModel : CollectionViewModel<cpointage, long, IdepartmentContextUnitOfWork>, IDisposable
    {
        /// <summary>
        /// Goes through ViewModelSource so the generated subclass turns the [Command] methods into
        /// commands. A null factory falls back to UnitOfWorkSource in the constructor.
        /// </summary>
        public static cpointageCollectionViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        {
            return ViewModelSource.Create(() => new cpointageCollectionViewModel(unitOfWorkFactory));
        }


        /// <summary>
        /// Starts as an empty collection, so Listefournisseurs returns an empty list rather than
        /// null until something replaces it.
        /// </summary>
        ObservableCollection<mygroupeproduit> _Listefournisseurs = new ObservableCollection<mygroupeproduit>();
        public ICommand FilterCommand { get; set; }
        /// <summary>
        /// Stays true until loadgrid runs. Until then, Myviewid changes raise PropertyChanged but
        /// do not broadcast "Myviewrefrech", so the constructor's choice of view asks for no column
        /// relayout before a grid exists.
        /// </summary>
        bool _is_first = true;
        /// <summary>
        /// Nothing in this class sets this to false. It gates both the view-list reload in Refresh
        /// and the broadcast in the Myviewid setter.
        /// </summary>
        bool refrechcolumns = true;
        /// <summary>
        /// Initializes a new instance of the cpointageCollectionViewModel class.
        /// This constructor is declared protected to avoid accidental usage in XAML.
        /// Use the Create method to instantiate this class, e.g. cpointageCollectionViewModel.Create().
        /// </summary>
        protected cpointageCollectionViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
            : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.cpointages, query => cpointage.GetInfo(query))
        {
            
            Classename = "cpointageCollectionView";
            this.RaisePropertyChanged(x => x.Classename);
            // Reading Lookupviews queries the saved views and may seed them. A view marked
            // isdefault wins, otherwise the standard one is used. If neither exists, Myviewid
            // stays 0.
            masterview defaultview = Lookupviews?.Where(x => x.isdefault).FirstOrDefault();
            if (defaultview!= null)
            {
                this.Myviewid = defaultview.masterviewid;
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
            // Both values come from the current user's rights. Myreculid is the number of days the
            // default date filter looks back.
            Myafficheid = mydbinit.CurrentUser.userdroit.modeblid;
            Myreculid = mydbinit.CurrentUser.userdroit.reculachatid;

            if (Myreculid > 0)
            {
                // With Myreculid 30, datedebut becomes the moment 30 days before now. The time of
                // day does not matter, because filtercpointage compares only the .Date parts.
                datedebut = DateTime.Now.AddDays(-Myreculid);
                this.RaisePropertyChanged(x => x.datedebut);
            }
            else
            {
                // Zero or a negative look-back falls back to the first of January of the current
                // year.
                datedebut = new DateTime(DateTime.Now.Year, 1, 1);
                this.RaisePropertyChanged(x => x.datedebut);
            }

            // datefin is still null here, so the first filter has only a lower date bound.
            Valider();
           
        }


        protected override void OnEntitiesLoaded(IdepartmentContextUnitOfWork unitOfWork, IEnumerable<cpointage> entities)
        {
            base.OnEntitiesLoaded(unitOfWork, entities);

        }
        public string TypeGroupe { get; set; } 
        public bool IsGroup { get; set; }
        public int TypefilterIndex { get; set; }
        ObservableCollection<user> _myusers;
        /// <summary>
        /// Loaded once without change tracking. If the query throws, the getter returns null and
        /// leaves _myusers unset, so the next read tries again.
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
        bool _isloaded = false;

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
        mygroupeproduit mySelectedfournisseur;
        /// <summary>
        /// The equality check avoids refiltering on the same value. Clearing the selection to null
        /// skips Valider, so the current filter stays as it is.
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
                this.RaisePropertyChanged(x => x.Selectedfournisseur);
            }
        }
        typefacture _SelectedTypefacture;
        /// <summary>
        /// Works like Selectedfournisseur: only a non-null, changed value triggers Valider. The
        /// caption built in Valider then shows this type's libelle.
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
                this.RaisePropertyChanged(x => x.SelectedTypefacture);
            }
        }
        ObservableCollection<typefacture> _ListeTypes;
        /// <summary>
        /// The "Tous" entry with id 0 is added in memory after the database rows, so it comes last
        /// in the list and is never saved.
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
                catch (Exception)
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

        ObservableCollection<etatbl> _etats;
        /// <summary>
        /// Loaded from etatbls on first read and cached afterwards. A failed query returns null
        /// without caching.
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
                catch (Exception)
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
        public string Tilefournisseur { get; set; }
        /// <summary>
        /// Any creglement entity message, whatever the change, runs Refresh. That reloads the rows
        /// and the view list.
        /// </summary>
        protected override void OnInitializeInRuntime()
        {
            base.OnInitializeInRuntime();
            Messenger.Default.Register<EntityMessage<creglement, long>>(this, x =>
            {
                Refresh();

            });
        }
        /// <summary>
        /// The tab key changes only with the calendar day, so every new-pointage tab opened on the
        /// same day gets the same key.
        /// </summary>
        public override void New()
        {
            try
            {
                string mynewkey = "cpointageViewNew" + DateTime.Now.ToLongDateString();
                // CreateNew gives the detail view model its own unit of work, separate from the
                // one this list uses.
                var parameter = new ViewModelInitInfo { UnitOfWorkPolicy = UnitOfWorkPolicy.CreateNew, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                var osdb_detailViewModel = cpointageViewModel.Create(null, parameter, mynewkey);
                // The back reference lets the detail view model reach this list.
                osdb_detailViewModel.ParentViewModel = this;
                DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new cpointageView { DataContext = osdb_detailViewModel }, "Nouveau Pointage", mynewkey));

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }
        public override void Edit(cpointage projectionEntity)
        {
            try
            {
                if (projectionEntity != null)
                {
                    // PrimaryKey makes the detail load the existing record. The tab key uses the
                    // id, while the tab title shows numero.
                    var parameter = new ViewModelInitInfo { UnitOfWorkPolicy = UnitOfWorkPolicy.CreateNew, PrimaryKey = projectionEntity.cpointageid, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                    string mynewkey = string.Format("cpointage {0}", projectionEntity.cpointageid);
                    var osdb_detailViewModel = cpointageViewModel.Create(null, parameter, mynewkey);
                    osdb_detailViewModel.ParentViewModel = this;
                    DevAVDbViewModel.DefaultMenu.Showdetail(new
                        TabItem(new cpointageView
                        {
                            DataContext = osdb_detailViewModel
                        },
                        string.Format("Pointage {0}", projectionEntity.numero), mynewkey));
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// A null row or a "No" answer returns before any database work. The list reloads only
        /// after a successful commit.
        /// </summary>
        public override void Delete(cpointage projectionEntity)
        {
            try
            {
                if (projectionEntity==null)
                {
                    return;
                }
                if (DXMessageBox.Show("Confirmation", Localization.ViewResources.Confirmation_Delete_row, System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.No)
                {
                    return;
                }
                using (var _context = new departmentContext())
                {
                    try
                    {
                        // The transaction covers both the raw update and the removal, so a failure
                        // in either rolls back both.
                        _context.Database.BeginTransaction();
                        // Releases every creglement linked to this pointage by clearing
                        // cpointageid and setting statusreglementid to 1. This happens before the
                        // row is removed. The {0} placeholder is sent as a database parameter.
                        _context.Database.ExecuteSqlRaw("update creglements set cpointageid=null,statusreglementid=1 where   cpointageid={0}", projectionEntity.cpointageid);
                        // The entity belongs to the list's unit of work. Remove on this fresh
                        // context attaches it there and marks it Deleted.
                        _context.cpointages.Remove(projectionEntity);

                        _context.SaveChanges();
                        _context.Database.CommitTransaction(); 
                    }
                    catch (Exception ex)
                    {
                        _context.Database.RollbackTransaction();
                        DXMessageBox.Show(ex.Message);
                        return;
                    }
                   
                    
                }
               
                // Reached only when the transaction committed, since the inner catch returns
                // after showing the error; the list is then reloaded.
                OnEntityDeleted(projectionEntity.cpointageid, projectionEntity);
                LoadEntities(true);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);

               
            }
        }
        /// <summary>
        /// The current view id is saved before the view list is re-read, then set again. Setting it
        /// broadcasts "Myviewrefrech" once the grid is loaded, so the columns are reapplied.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();
            if (refrechcolumns)
            {
                int myid = Myviewid;
                _view = mydbinit.GetListMasterview("cpointageCollectionView", mycontext);
                this.RaisePropertyChanged(x => x.Lookupviews);
                Myviewid = myid;
                this.RaisePropertyChanged(x => x.Myviewid);
            }
        }
        public DevExpress.Xpf.Grid.GridControl grid_detail { get; set; }
        int _Myviewid;
        /// <summary>
        /// There is no equality check: every assignment raises PropertyChanged and, after loadgrid,
        /// broadcasts the refresh message, even for the same id.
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
                this.RaisePropertyChanged(x => x.Myviewid);
                if (!_is_first)
                {
                    if (refrechcolumns)
                    {
                        Messenger.Default.Send("Myviewrefrech");
                    }
                }
            }

        }
        masterview _Selectedview;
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
        List<masterview> _view;
        /// <summary>
        /// Queries the database on every read. If there are no views and no masterviewclasse named
        /// "cpointageCollectionView", it creates that class and a public "Standard" view in a
        /// separate context, then queries again. If the class already exists without views, the
        /// list stays empty.
        /// </summary>
        public List<masterview> Lookupviews
        {
            get
            {
                try
                {
                    _view = mydbinit.GetListMasterview("cpointageCollectionView", mycontext);
                    if (!_view.Any())
                    {
                        var myviewclasse = mycontext.masterviewclasses.AsNoTracking().Where(x => x.libelle == "cpointageCollectionView").FirstOrDefault();
                        if (myviewclasse == null)
                        {
                            try
                            {
                                using (var ctx = new departmentContext())
                                {
                                    ctx.masterviewclasses.Add(new masterviewclasse { libelle = "cpointageCollectionView", tablename = "cpointage", titre = "Pointage", isvisible = true });
                                    ctx.masterviews.Add(new masterview { classename = "cpointageCollectionView", libelle = "Standard", standard = true, ispublic = true });
                                    // A failed seed is ignored, and the re-query below simply
                                    // returns whatever exists.
                                    ctx.SaveChanges();
                                }
                            }
                            catch (Exception)
                            {
                                //ignored
                            }

                            _view = mydbinit.GetListMasterview("cpointageCollectionView", mycontext);
                        }
                    }

                    return _view;
                }
                catch (Exception)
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
      
      
        /// <summary>
        /// Clearing both dates leaves filtercpointage with no date expression. The supplier and
        /// type selections are kept.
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

        /// <summary>
        /// Closes the filter popup first, then rebuilds FilterExpression, then the caption, so the
        /// caption shows the date text that filtercpointage just produced.
        /// </summary>
        [Command]
        public void Valider()
        {
            try
            {

                ISOPEN = false;
                this.RaisePropertyChanged(x => x.ISOPEN);
                filtercpointage();
                if (SelectedTypefacture != null)
                {
                    // Only this branch puts the type's libelle into the caption. Otherwise both
                    // captions are made the same way.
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
        /// obj is read with Convert.ToInt32, so the string "2" gives indexstatus 2. Non-numeric
        /// input throws, the exception is caught, and Valider is skipped. Numbers outside 0 to 3
        /// set indexstatus but keep the previous Tilestatus text.
        /// </summary>
        [Command]
        public void FilterStatus(object obj)
        {
            try
            {
                if (obj == null)
                {
                    return;
                }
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

        /// <summary>
        /// In group mode with no supplier selected, this returns early and the previous
        /// FilterExpression stays in place.
        /// </summary>
        void filtercpointage()
        {
            try
            {
                if (IsGroup)
                {
                    if (Selectedfournisseur == null)
                    {
                        return;
                    }
                }

                Expression<Func<cpointage, bool>> expression1Main = null;
                Expression<Func<cpointage, bool>> expression2Main = null;
                MycurrentFilterDate = "";
                var cultureInfo = System.Globalization.CultureInfo.CurrentCulture;

                List<int> selecteidsmain = new List<int>();
                if (Selectedetats != null)
                {
                    foreach (etatbl item in Selectedetats)
                    {
                        selecteidsmain.Add(item.etatblid);
                    }
                }

                if (datedebut.HasValue && datefin.HasValue)
                {
                    // Both bounds are inclusive and compare dates only. With datedebut ten days
                    // ago at 14:00 and datefin today, rows from any time on either day are kept.
                    // The lambdas reach the dates through this, so they use the values current
                    // when the query runs.
                    expression1Main = m => m.date.Date >= Convert.ToDateTime(datedebut).Date && m.date.Date <= Convert.ToDateTime(datefin).Date;
                    MycurrentFilterDate = "Date  DU :"
                        + Convert.ToDateTime(datedebut).ToShortDateString()
                        + " AU :"
                        + Convert.ToDateTime(datefin).ToShortDateString();
                }
                else if (datedebut.HasValue)
                {
                    expression1Main = m => m.date.Date >= Convert.ToDateTime(datedebut).Date;
                    MycurrentFilterDate = "Date  DU :"
                        + Convert.ToDateTime(datedebut).ToShortDateString();
                }
                else if (datefin.HasValue)
                {
                    expression1Main = m => m.date.Date <= Convert.ToDateTime(datefin).Date;
                    MycurrentFilterDate = "Date  AU :"
                        + Convert.ToDateTime(datefin).ToShortDateString();
                }
                // When both parts exist they are joined with And; otherwise whichever exists is
                // used. With no dates, FilterExpression is set to null.
                Expression<Func<cpointage, bool>> myexpression = null;
                if (expression2Main != null && expression1Main != null)
                {
                    myexpression = And(expression1Main, expression2Main);
                }
                else if (expression2Main != null)
                {
                    myexpression = expression2Main;
                }
                else if (expression1Main != null)
                {
                    myexpression = expression1Main;
                }
                FilterExpression = myexpression;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }



        /// <summary>
        /// After the base class assigns rows, they are pushed straight into the captured grid.
        /// Before loadgrid has run, grid_detail is null and this step is skipped.
        /// </summary>
        protected override void OnEntitiesAssigned(Func<cpointage> getSelectedEntityCallback)
        {
            base.OnEntitiesAssigned(getSelectedEntityCallback);
            try
            {
                if (grid_detail != null)
                {
                    grid_detail.ItemsSource = Entities;
                }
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
        /// Only the first grid passed in is kept and given the columns of the current view; later
        /// calls leave it in place. Clearing _is_first afterwards lets later Myviewid changes
        /// broadcast refresh messages.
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

        #region IDisposable Support

        /// <summary>
        /// disposedValue makes a second call do nothing. After disposal, mycontext is null. A lazy
        /// getter that has not yet cached its list then hits an exception, which its catch handles
        /// by returning null.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    mycontext.Dispose();
                    mycontext = null;
                }

                disposedValue = true;
            }
        }
        public  void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void OnReglementMessage(EntityMessage<creglement, long> x)
        {
            Refresh();
        }


   
        /// <summary>
        /// Set once by Dispose(bool), and never reset.
        /// </summary>
        bool disposedValue = false;
        #endregion
    }
}
