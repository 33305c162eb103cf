/*
 * Lists alimentation records through DevExpress's CollectionViewModel, filters them by date, and
 * prints them. It also opens dialogs to create or edit a record and deletes records directly. The
 * constructor picks a saved layout id from Lookupviews, sets the start date to the first of the
 * month and calls Valider, which builds FilterExpression. loadgrid later takes the view's
 * GridControl once and applies its columns. From then on, OnEntitiesAssigned feeds Entities to
 * that grid, and Print reads its visible rows. So grid_detail must be captured before a list print
 * can work.
 */
using System;
using System.Collections.Generic;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using System.Linq;
using Galvalia.departmentContextDataModel;
using System.Linq.Expressions;
using System.Windows;
using Galvalia.Common;
using Galvalia.Model;
using System.Data;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using DevExpress.Mvvm.ViewModel;
using Galvalia.Views;

namespace Galvalia.ViewModels
{
    public class alimentationCollectionViewModel : CollectionViewModel<alimentation, long, IdepartmentContextUnitOfWork>
    {
        private departmentContext _context;
        /// <summary>
        /// Created on first read and then reused; Lookupviews reads through it, while Delete opens
        /// its own short-lived departmentContext.
        /// </summary>
        protected departmentContext mycontext { get => _context ?? (_context = new departmentContext()); set => _context = value; }
        private bool _isloaded;
        /// <summary>
        /// Builds the instance through ViewModelSource.Create so DevExpress POCO can generate the
        /// proxy; a null factory falls back to UnitOfWorkSource's default in the constructor.
        /// </summary>
        public static alimentationCollectionViewModel Create(IUnitOfWorkFactory<Galvalia.departmentContextDataModel.IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        {
            return ViewModelSource.Create(() => new alimentationCollectionViewModel(unitOfWorkFactory));
        }
        /// <summary>
        /// Stays true until loadgrid runs, so Myviewid assignments made during construction do not
        /// broadcast a column refresh.
        /// </summary>
        private bool _is_first = true;
        /// <summary>
        /// Rows come from x.alimentations projected through alimentation.GetfichesuivedetInfo, with
        /// an individual unit of work per operation.
        /// </summary>
        protected alimentationCollectionViewModel(IUnitOfWorkFactory<Galvalia.departmentContextDataModel.IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
            : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.alimentations, query => alimentation.GetfichesuivedetInfo(query), null, null, false, UnitOfWorkPolicy.Individual)
        {
            Classename = "alimentationCollectionView";
            this.RaisePropertyChanged(x => x.Classename);
            // Lookupviews queries on every read, so this line and the fallback below each run a
            // query; a view marked isdefault wins, else one marked standard, else Myviewid stays
            // 0.
            var defaultview = Lookupviews?.Where(x => x.isdefault == true).FirstOrDefault();
            if (defaultview != null)
            {
                Myviewid = defaultview.masterviewid;
            }
            else
            {
                var standardview = Lookupviews?.Where(x => x.standard == true).FirstOrDefault();
                if (standardview != null)
                {
                    Myviewid = standardview.masterviewid;
                    this.RaisePropertyChanged(x => x.Myviewid);
                }
            }
            // First day of the current month at midnight, e.g. any day in March gives March 1;
            // datefin is not set here, so the first filter has only a lower bound.
            this.datedebut = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            this.RaisePropertyChanged(x => x.datedebut);
            // Applies the initial filter before the view loads.
            Valider();
        }

        /// <summary>
        /// Any exception from the base load is swallowed without a message.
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
        public override void New()
        {
            try
            {

                var metadata = new ViewModelInitInfo { };
                // Key string passed to the new editor, built from a fixed prefix and today's long
                // date text.
                var myrandom = "alimentationViewNew" + DateTime.Now.ToLongDateString();
                var viewModel = alimentationViewModel.Create(null, metadata, myrandom);
                // Links the editor back to this collection; ShowDialog then blocks until the
                // window closes.
                viewModel.ParentViewModel = this;
                var openview = new Galvalia.Views.alimentationView(viewModel);
                openview.Title = "Nouveau Alimentation";
                openview.ShowDialog();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        public override void Edit(alimentation projectionEntity)
        {
            try
            {
                if (projectionEntity != null)
                {
                    // Passing the primary key makes the editor open the existing row; for id 42
                    // the key string is "Alimentation 42" and the title "Alimentation 42".
                    var metadata = new ViewModelInitInfo { PrimaryKey = projectionEntity.alimentationid };
                    var myrandom = $"Alimentation {projectionEntity.alimentationid}";
                    var viewModel = alimentationViewModel.Create(null, metadata, myrandom);
                    viewModel.ParentViewModel = this;
                    var openview = new Galvalia.Views.alimentationView(viewModel);
                    openview.Title = "Alimentation " + projectionEntity.alimentationid.ToString();
                    openview.ShowDialog();
                }

            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);

            }

        }

        public override void Delete(alimentation projectionEntity)
        {
            try
            {
                if (projectionEntity == null)
                    return;
                // Answering No cancels; any other answer goes on to delete.
                if (DXMessageBox.Show("Confirmation", Galvalia.Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
                    return;
                // A fresh context is used and disposed here, separate from mycontext and the base
                // unit of work.
                using (var context = new departmentContext())
                {
                    try
                    {
                        context.alimentations.Remove(projectionEntity);
                        context.SaveChanges();
                    }
                    catch (Exception ex)
                    {
                        DXMessageBox.Show(ex.Message);

                    }


                }
                // After the save attempt, the base class is told of the deletion and the list
                // reloads, with true passed to LoadEntities.
                OnEntityDeleted(projectionEntity.alimentationid, projectionEntity);
                LoadEntities(true);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);

            }
        }
        /// <summary>
        /// "0" prints the selected row; "1" prints the rows the grid currently shows, in grid
        /// order, under a period caption; any other value does nothing.
        /// </summary>
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Print(string obj)
        {
            try
            {
                var filters = "";
                switch (obj)
                {
                    case "0":
                        if (this.SelectedEntity != null)
                        {
                            mycalcul.Printalimentation(SelectedEntity);
                        }

                        break;
                    case "1":
                        // The caption holds only the bounds that are set, e.g. with only datefin
                        // it starts with " AU : ".
                        if (datedebut != null)
                        {
                            filters = filters + "Periode DU : " + datedebut.Value.ToShortDateString();
                        }
                        if (datefin != null)
                        {
                            filters = filters + " AU : " + datefin.Value.ToShortDateString();
                        }
                        var fiche = grid_detail.VisibleItems as ObservableCollection<Object>;
                        // Each visible item is cast with as, so anything that is not an
                        // alimentation becomes null in the list.
                        var myfiche = fiche.Select(x => x as alimentation).ToList();
                        mycalcul.PrintMyalimentationliste(new ObservableCollection<alimentation>(myfiche), filters);
                        break;
                    default:
                        break;
                }

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);

            }
        }
        /// <summary>
        /// Closes the filter panel, rebuilds the filter, then sets the tile caption from
        /// MycurrentFilterDate, Tileetat and Tilestatus.
        /// </summary>
        [DevExpress.Mvvm.DataAnnotations.Command]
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
        /// Turns the set date bounds into one predicate and hands it to the base class through
        /// FilterExpression, where null means no filter.
        /// </summary>
        void filterdepence()
        {
            try
            {
                Expression<Func<alimentation, bool>> datef = null;
                Expression<Func<alimentation, bool>> etat = null;
                // Cleared first so the caption is empty when neither date is set.
                MycurrentFilterDate = "";

                // Collects the agencebid of each selected agenceb.
                var myetatslist = new List<int>();
                if (Selectedetats != null)
                {
                    foreach (agenceb item in Selectedetats)
                    {
                        myetatslist.Add(item.agencebid);

                    }
                }
                if (datedebut != null && datefin != null)
                {
                    // Both bounds are inclusive and compare only the Date part, so time of day is
                    // ignored; the lambda reads datedebut and datefin through this when evaluated,
                    // not as copied values.
                    datef = m => m.date.Date >= datedebut.Value.Date && m.date.Date <= datefin.Value.Date;
                    MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString() + " AU :" + Convert.ToDateTime(datefin).ToShortDateString();
                }
                else
                {
                    if (datedebut != null)
                    {
                        datef = m => m.date.Date >= datedebut.Value.Date;
                        MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString();
                    }
                    else
                    {
                        if (datefin != null)
                        {
                            datef = m => m.date.Date <= datefin.Value.Date;
                            MycurrentFilterDate = "Date  AU :" + Convert.ToDateTime(datefin).ToShortDateString();
                        }
                    }

                }



                Expression<Func<alimentation, bool>> filterExpression = null;
                // Both parts are joined with And only when both exist; otherwise whichever one
                // exists is used alone.
                if (etat != null && datef != null)
                {
                    filterExpression = And(datef, etat);
                }
                else if (etat != null)
                {
                    filterExpression = etat;
                }
                else if (datef != null)
                {
                    filterExpression = datef;
                }

                FilterExpression = filterExpression;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);

            }
        }

        /// <summary>
        /// Set once by loadgrid; Print and OnEntitiesAssigned use it.
        /// </summary>
        public GridControl grid_detail { get; set; }
        private int _Myviewid;

        /// <summary>
        /// After the first grid load, and while refrechcolumns is true, each assignment sends the
        /// "Myviewrefrech" string through Messenger.Default.
        /// </summary>
        public int Myviewid
        {
            get => _Myviewid; set
            {
                _Myviewid = value;
                this.RaisePropertyChanged(x => x.Myviewid);
                if (!_is_first)
                {
                    if (refrechcolumns == true)
                        Messenger.Default.Send("Myviewrefrech");
                }
            }
        }
        private bool refrechcolumns = true;
        private masterview _Selectedview;

        public masterview Selectedview
        {
            get => _Selectedview; set
            {
                _Selectedview = value;
                this.RaisePropertyChanged(x => x.Selectedview);
            }
        }
        private List<masterview> _view;

        /// <summary>
        /// Each read reloads the layouts stored for "alimentationCollectionView" through mycontext;
        /// on failure it returns null, which the constructor's ?. calls tolerate.
        /// </summary>
        public List<masterview> Lookupviews
        {
            get
            {
                try
                {
                    _view = mydbinit.GetListMasterview("alimentationCollectionView", mycontext);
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

        private RelayCommand _savealimentationCommand;

        /// <summary>
        /// obj must be the view's GridControl; only the first non-null call captures it and applies
        /// columns for Myviewid and Classename, and later calls change nothing.
        /// </summary>
        [DevExpress.Mvvm.DataAnnotations.Command]
        public virtual void loadgrid(object obj)
        {

            try
            {

                if (obj != null)
                {
                    if (grid_detail == null)
                    {
                        grid_detail = (GridControl)obj;
                        Affectcolumns(grid_detail, Myviewid, Classename);
                    }

                }
                // Cleared even when obj is null, which enables the refresh broadcast in Myviewid.
                _is_first = false;

            }
            catch (Exception ex)
            {


                DXMessageBox.Show(ex.Message);
            }

        }


        /// <summary>
        /// After the base class assigns Entities, they are pushed into the captured grid as its
        /// ItemsSource; errors are swallowed.
        /// </summary>
        protected override void OnEntitiesAssigned(Func<alimentation> getSelectedEntityCallback)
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
        /// Exceptions from the base selection update are swallowed silently.
        /// </summary>
        public override void UpdateSelectedEntity()
        {
            try
            {
                base.UpdateSelectedEntity();
            }
            catch (Exception)
            {


            }
        }
        public virtual string TileEdit { get; set; }
        public virtual bool ISNEW { get; set; }
        public RelayCommand SavealimentationCommand
        {
            get => _savealimentationCommand;
            set
            {
                _savealimentationCommand = value;
            }
        }

      
        public bool CommandEnabled { get; set; }

        /// <summary>
        /// Prints SelectedEntity directly, unlike Print("0"), which checks for null first.
        /// </summary>
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Printalimentation(object obj)
        {
            try
            {
                mycalcul.Printalimentation(SelectedEntity);

            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);
            }
        }
    }
}
