/*
 * Lists bordereaulivraison records through the base collection view model, whose query is shaped
 * by bordereaulivraison.GetblInfo, and narrows them with a date-range FilterExpression built by
 * filterbordereau. Valider is the filtering entry point, but it does nothing until OnLoaded has
 * set _isloaded, so the first real filter runs on load. New and Edit open a
 * bordereauLivraisonViewModel in a tab of DevAVDbViewModel.DefaultMenu with this view model as
 * parent. Delete removes a record in its own departmentContext transaction and then reloads the
 * list. The grid handed to loadgrid is kept in grid_detail, takes its columns from the saved view
 * chosen in Myviewid, and is re-fed Entities on each assignment.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using Galvalia.Common;
using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using Galvalia.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using DevExpress.Mvvm.UI;
using System.IO;
using DevExpress.Mvvm.Native;
using System.Linq.Expressions;
using DevExpress.Mvvm.Internal;
using System.Windows.Input;
using Galvalia.Localization;

namespace Galvalia.ViewModels
{
    public class bordereauLivraisonCollectionViewModel : CollectionViewModel<bordereaulivraison, long, IdepartmentContextUnitOfWork>
    {
        /// <summary>
        /// Set once by OnLoaded; while it is false Valider returns at once, so any filter request
        /// made before the view has loaded is ignored.
        /// </summary>
        private bool _isloaded;
        /// <summary>
        /// Backing field for Myviewid, the masterviewid of the saved view whose column layout the
        /// grid uses.
        /// </summary>
        private int _Myviewid;
        private masterview _Selectedview;
        List<masterview> _view;
        /// <summary>
        /// Builds the instance through ViewModelSource, so the generated POCO type supplies
        /// commands for the [Command] methods; a null factory is replaced by UnitOfWorkSource's
        /// default in the constructor.
        /// </summary>
        public static bordereauLivraisonCollectionViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        {
            return ViewModelSource.Create(() => new bordereauLivraisonCollectionViewModel(unitOfWorkFactory));
        }

        public ICommand FilterCommand { get; set; }

        /// <summary>
        /// Stays true until loadgrid runs; while true, setting Myviewid sends no Myviewrefrech
        /// message, so the constructor's choice of view triggers no column refresh.
        /// </summary>
        private bool _is_first = true;
        /// <summary>
        /// When true, Refresh re-reads the view list and Myviewid changes are broadcast; when
        /// false, both are skipped.
        /// </summary>
        bool refrechcolumns = true;
        /// <summary>
        /// Picks the starting saved view: the first flagged isdefault, else the first flagged
        /// standard; if neither exists Myviewid stays 0. Each read of Lookupviews re-queries the
        /// list.
        /// </summary>
        protected bordereauLivraisonCollectionViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
            : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.bordereaulivraisons, query => bordereaulivraison.GetblInfo(query))
        {
            Classename = "bordereauLivraisonCollectionView";
            var vue = Lookupviews?.Where(x => x.isdefault).FirstOrDefault();
            if (vue != null)
            {
                Myviewid = vue.masterviewid;
            }
            else
            {
                vue = Lookupviews?.Where(x => x.standard).FirstOrDefault();
                if (vue != null)
                {
                    Myviewid = vue.masterviewid;
                    this.RaisePropertyChanged(x => x.Myviewid);
                }
            }


            // Returns immediately here because _isloaded is still false; OnLoaded makes the first
            // effective call.
            Valider();
        }


        /// <summary>
        /// Raises SumResteapercevoir, runs the base handling, then points the stored grid at the
        /// new Entities so the grid shows the latest load.
        /// </summary>
        protected override void OnEntitiesAssigned(Func<bordereaulivraison> getSelectedEntityCallback)
        {
            this.RaisePropertyChanged(x => x.SumResteapercevoir);
            base.OnEntitiesAssigned(getSelectedEntityCallback);
            try
            {
                if (grid_detail != null)
                    grid_detail.ItemsSource = Entities;
            }
            catch (Exception) { }
        }
        public override void OnLoaded()
        {
            try
            {
                base.OnLoaded();
                // Guarded so the initial filter is applied only on the first load; later loads
                // only run the base.
                if (!_isloaded)
                {
                    _isloaded = true;
                    Valider();
                }
            }
            catch (Exception) { }
        }
        [Command]
        public void MyReset()
        {
            try
            {
                datedebut = null;
                datefin = null;
                Tileetat = "";
                this.RaisePropertyChanged(x => x.Tilestatus);
                this.RaisePropertyChanged(x => x.Tileetat);
                this.RaisePropertyChanged(x => x.datedebut);
                this.RaisePropertyChanged(x => x.datefin);

                Valider();
            }
            catch (Exception) { }
        }



        protected override void OnInitializeInRuntime()
        {
            base.OnInitializeInRuntime();
        }
        public override void New()
        {
            try
            {
                ViewModelInitInfo initInfo = new ViewModelInitInfo
                {
                    UnitOfWorkPolicy = UnitOfWorkPolicy.Individual,
                    UnitOfWorkFactory = null,
                    IsSharedTreeRoot = false
                };
                // The tab key is the fixed prefix plus DateTime.Now.ToLongDateString(), which
                // carries the date but no time of day.
                var backid = "bordereauLivraisonViewNew" + System.DateTime.Now.ToLongDateString();
              
                var vm = bordereauLivraisonViewModel.Create(null, initInfo, backid);
                vm.ParentViewModel = this;
                // New adds its tab through Adddetail, whereas Edit uses Showdetail with a key
                // built from the record id.
                Galvalia.ViewModels.DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new bordereauLivraisonView() { DataContext = vm }, "Nouveau Bordereau Livraison", backid, null));
            }
            catch (System.Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }

        public override void Edit(bordereaulivraison projectionEntity)
        {
            try
            {

                if (projectionEntity != null)
                {
                    // PrimaryKey tells the detail view model which record to load; the Individual
                    // policy gives each opened window its own unit of work.
                    ViewModelInitInfo initInfo = new ViewModelInitInfo
                    {
                        UnitOfWorkPolicy = UnitOfWorkPolicy.Individual,
                        PrimaryKey = projectionEntity.bordereaulivraisonid,
                        UnitOfWorkFactory = null,
                        IsSharedTreeRoot = false
                    };
                    string title_window = string.Format("Bordereau Livraison {0}", projectionEntity.bordereaulivraisonid);
                    // The title doubles as the tab key, so record 42 always maps to "Bordereau
                    // Livraison 42".
                    var backid = title_window;
                    var vm = bordereauLivraisonViewModel.Create(null, initInfo, title_window);
                    vm.ParentViewModel = this;
                    Galvalia.ViewModels.DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new bordereauLivraisonView() { DataContext = vm }, string.Format("Bordereau Livraison {0}", projectionEntity.bordereaulivraisonid), backid, null));

                }

            }
            catch (Exception) { }

        }
        public override void Delete(bordereaulivraison projectionEntity)
        {
            try
            {
                if (projectionEntity == null) return;

                // Answering No cancels; any other result goes on to delete.
                if (DXMessageBox.Show("Confirmation" ,ViewResources .Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
                    return;

                // The delete uses a new departmentContext with its own transaction; errors are
                // rolled back and shown here but not rethrown, so OnEntityDeleted and the reload
                // below run in either case.
                using (departmentContext context = new departmentContext())
                {
                    try
                    {
                        context.Database.BeginTransaction();
                        context.bordereaulivraisons.Remove(projectionEntity);
                        context.SaveChanges();
                        context.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        context.Database.RollbackTransaction();
                        DXMessageBox.Show(ex.Message);
                    }
                }

                OnEntityDeleted(projectionEntity.bordereaulivraisonid, projectionEntity);

                LoadEntities(true);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }




        /// <summary>
        /// Saves Myviewid before re-reading the view list and writes it back afterwards so the
        /// chosen view survives the refresh; the write goes through the setter, which after
        /// loadgrid has run also sends Myviewrefrech.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();
            if (refrechcolumns)
            {
                var myviewid = Myviewid;
                _view = mydbinit.GetListMasterview("bordereauLivraisonCollectionView", mycontext);
                this.RaisePropertyChanged(x => x.Lookupviews);
                Myviewid = myviewid;
                this.RaisePropertyChanged(x => x.Myviewid);
            }
        }

        #region COMMANDE

        public GridControl grid_detail { get; set; }

        /// <summary>
        /// Setting always raises the change; once loadgrid has run and while refrechcolumns is
        /// true, it also sends the string "Myviewrefrech" through the default Messenger.
        /// </summary>
        public int Myviewid
        {
            get { return _Myviewid; }
            set
            {
                _Myviewid = value;
                this.RaisePropertyChanged(x => x.Myviewid);
                if (!_is_first && refrechcolumns)
                    Messenger.Default.Send<string>("Myviewrefrech");
            }
        }
        public masterview Selectedview
        {
            get { return _Selectedview; }
            set
            {
                _Selectedview = value;
                this.RaisePropertyChanged(x => x.Selectedview);
            }
        }
        /// <summary>
        /// Every read re-queries GetListMasterview for this screen's name and overwrites _view, so
        /// a list assigned through the setter is replaced on the next read; any exception yields
        /// null, which the constructor's ?. absorbs.
        /// </summary>
        public List<masterview> Lookupviews
        {
            get
            {
                try
                {
                    _view = mydbinit.GetListMasterview("bordereauLivraisonCollectionView", mycontext);


                    return _view;
                }
                catch (Exception) { }

                return null;
            }
            set
            {
                _view = value;
                this.RaisePropertyChanged(x => x.Lookupviews);
            }
        }
        #endregion


        #region MyRegion
        [Command]
        public void Valider()
        {
            try
            {
                if (!_isloaded)
                    return;
                // Closes the filter panel before applying the filter, then builds the tile text as
                // "Filtre", the date summary from filterbordereau, and Tileetat.
                this.ISOPEN = false;
                this.RaisePropertyChanged(x => x.ISOPEN);
                filterbordereau();

                Tilefiltre = "Filtre     " + MycurrentFilterDate + "   " + Tileetat;
                this.RaisePropertyChanged(x => x.Tilefiltre);
            }
            catch (Exception ex) { DXMessageBox.Show(ex.Message); }
        }
        void filterbordereau()
        {
            try
            {

                Expression<Func<bordereaulivraison, bool>> filter = null;
                Expression<Func<bordereaulivraison, bool>> expressionimport = null;
                MycurrentFilterDate = "";

                // Both dates keep records whose datedebut day is on or after the start and whose
                // datefin day is on or before the end; one date gives a one-sided bound; neither
                // leaves filter null. Using .Date drops the time of day from both sides.
                if (datedebut != null && datefin != null)
                {
                    filter = m => m.datedebut.Date >= Convert.ToDateTime(datedebut).Date && m.datefin.Date <= Convert.ToDateTime(datefin).Date;
                    MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString() + " AU :" + Convert.ToDateTime(datefin).ToShortDateString();
                }
                else
                {
                    if (datedebut != null)
                    {
                        filter = m => m.datedebut.Date >= Convert.ToDateTime(datedebut).Date;
                        MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString();
                    }
                    else
                    {
                        if (datefin != null)
                        {
                            filter = m => m.datefin.Date <= Convert.ToDateTime(datefin).Date;
                            MycurrentFilterDate = "Date  AU :" + Convert.ToDateTime(datefin).ToShortDateString();
                        }
                    }
                }


                // finalexpression is filter, expressionimport, or both joined by And, whichever
                // are non-null; null means the list is not filtered.
                Expression<Func<bordereaulivraison, bool>> finalexpression = null;
                if (expressionimport != null) { if (filter != null) { finalexpression = And(filter, expressionimport); } else finalexpression = expressionimport; }
                else
                {
                    if (filter != null) { finalexpression = filter; }
                }

                FilterExpression = finalexpression;
            }
            catch (Exception ex) { DXMessageBox.Show(ex.Message); }
        }


        #endregion


        /// <summary>
        /// Stores only the first non-null grid and applies the columns of Myviewid and Classename
        /// to it; later calls keep that grid. Every call sets MyfirstSorting and clears _is_first,
        /// which enables Myviewrefrech messages from then on.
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
                    Affectcolumns(grid_detail, Myviewid, Classename);
                }

                _is_first = false;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);

            }
        }

        /// <summary>
        /// "0" prints the selected record as a "bordereaulivraison" report wrapped in a one-item
        /// collection; with no selection the null access is caught and its message shown. "1"
        /// builds a title from whichever dates are set.
        /// </summary>
        [Command]
        public void Print(string obj)
        {
            try
            {
                string titlereport = "";


               
               
                    switch (obj)
                    {
                        case ("0"):
                            MyMasterObjectSource bt = new MyMasterObjectSource();
                            var bts = new ObservableCollection<bordereaulivraison>();
                            var li= detbordereaulivraison.GetblInfo(mycontext.detbordereaulivraisons.Where(x => x.bordereaulivraisonid ==SelectedEntity .bordereaulivraisonid));
                           // Replaces the selected entity's detail collection with lines freshly
                           // read from mycontext, so the row keeps these lines after printing.
                           SelectedEntity.detbordereaulivraisons = new ObservableCollection<detbordereaulivraison>(li);
                            bts.Add(SelectedEntity);
                            bt.bordereaulivraisons = bts;
                            mycalcul.ShowReport(bt, "bordereaulivraison");
                            break;
                        case ("1"):
                            titlereport = "Bordereaux  ";
                            if (datedebut != null) titlereport += "  Periode DU : " + datedebut.Value.ToShortDateString();
                            if (datefin != null) titlereport += " AU : " + datefin.Value.ToShortDateString();
                            break;
                    }
               
            }
            catch (Exception ex) { DXMessageBox.Show(ex.Message); }

        }

    }


    }
