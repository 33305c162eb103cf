/*
 * Lists production plans (planningprod rows) in a DevExpress grid, filters them by a date range
 * and opens each plan in a modal editor window. The constructor picks a saved column layout
 * (Myviewid), seeds the date range from the current user's rights and calls Valider. Valider goes
 * through filterplanningprod to set FilterExpression and refill Listeplannigprod from the shared
 * mycontext. The view must pass its grid to loadgrid before Entities is bound to it or layout
 * changes are broadcast over the messenger. Confirm and delete write through short-lived
 * departmentContext instances and then reload the entities, and Dispose releases mycontext.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Core;
using Galvalia.Common;
using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Drawing.Printing;
using System.Windows.Controls;
using System.Windows.Documents;
using Syncfusion.UI.Xaml.Grid;
using System.Windows.Interop;
namespace Galvalia.ViewModels
{
    /// <summary>
    /// Instances come from Create, which lets ViewModelSource build the POCO proxy that exposes the
    /// [Command]-marked methods as commands.
    /// </summary>
    public class planningprodCollectionViewModel : CollectionViewModel<planningprod, long, IdepartmentContextUnitOfWork>, IDisposable
	{


        /// <summary>
        /// A null factory falls through to UnitOfWorkSource.GetUnitOfWorkFactory() in the
        /// constructor.
        /// </summary>
        public static planningprodCollectionViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        {
            return ViewModelSource.Create(() => new planningprodCollectionViewModel(unitOfWorkFactory));
        }

        public ICommand FilterCommand { get; set; }
        /// <summary>
        /// _is_first stays true until loadgrid completes, and while it is true the Myviewid setter
        /// sends no refresh message, so layout choices made during construction reach no view.
        /// </summary>
        bool _is_first = true;
        /// <summary>
        /// Gates both the layout-list reload in Refresh and the messenger broadcast in the Myviewid
        /// setter.
        /// </summary>
        bool refrechcolumns = true;
      

        /// <summary>
        /// Holds the date-filtered plans read straight from mycontext by remplir_griddet, separate
        /// from the base class Entities that grid_detail shows.
        /// </summary>
        ObservableCollection<planningprod> _Listeplannigprod = new ObservableCollection<planningprod>();
       
        /// <summary>
        /// The projection passes every query through planningprod.GetplanningInfo, so Entities
        /// holds whatever that method returns for the planningprods set.
        /// </summary>
        protected planningprodCollectionViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
            : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(),
                x => x.planningprods, 
                query => planningprod.GetplanningInfo(query),null,null,false)
        {
           Classename = "planningprodCollectionView";
           	this.RaisePropertyChanged (x => x.Classename);
            // A layout marked isdefault wins; otherwise the first standard one is used, and if
            // neither exists Myviewid keeps 0. Reading Lookupviews can itself create a Standard
            // layout when none exists, and this fallback then picks it; the null-conditional
            // covers a failed lookup returning null.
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
            // Both values come from the current user's rights record; Myreculid is used as a
            // number of days.
            Myafficheid = mydbinit.CurrentUser.userdroit.modeblid;
            Myreculid = mydbinit.CurrentUser.userdroit.reculachatid;
            // A positive day count starts the range that many days back, e.g. 30 gives now minus
            // 30 days; zero or a negative value starts it on the first of January of the current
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
            // datefin keeps the time of day, but the filter compares only its Date part, so the
            // whole current day is included.
            datefin = DateTime.Now;
            // Any change to Entities triggers a grid refresh through Entities_CollectionChanged.
            Entities.CollectionChanged += Entities_CollectionChanged;
            // Runs the first filter so Listeplannigprod and FilterExpression are set as soon as
            // the view model exists.
            Valider();
        }
       
        /// <summary>
        /// Wraps Refresh in BeginDataUpdate/EndDataUpdate so the grid redraws once for the whole
        /// batch. Before loadgrid has stored grid_detail, the first call throws, the exception is
        /// swallowed and Refresh is not reached.
        /// </summary>
        private void Entities_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                grid_detail.BeginDataUpdate();
                Refresh();
                grid_detail.EndDataUpdate();

            }
            catch (Exception )
            {


            }

        }

        protected override void OnEntitiesLoaded(IdepartmentContextUnitOfWork unitOfWork, IEnumerable<planningprod> entities)
        {
            base.OnEntitiesLoaded(unitOfWork, entities);
        }
        public string TypeGroupe { get; set; }
        public bool IsGroup { get; set; }

        public int TypefilterIndex { get; set; }
        ObservableCollection<user> _myusers;

        /// <summary>
        /// Loaded once from mycontext without change tracking and then cached. A failed query
        /// returns null and leaves the cache empty, so the next read tries again.
        /// </summary>
        public ObservableCollection<user> myusers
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
                catch (Exception )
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
        /// Exceptions from the base load are swallowed, so a failed load leaves the view showing
        /// whatever Entities already holds.
        /// </summary>
        public override void OnLoaded()
        {
            try
            {
                base.OnLoaded();
               
            }
            catch (Exception )
            {


            }
            

        
        }
        protected override void OnInitializeInRuntime()
        {
            base.OnInitializeInRuntime();
           
          
          

        }
        /// <summary>
        /// Opens an empty planningprodViewModel with its own unit of work in a maximized modal
        /// window. ShowDialog blocks until the window closes, after which Wdd_Closed refreshes this
        /// list. A new plan has no planningprodid yet, so it uses the fixed messenger token "-1".
        /// </summary>
        public override void New()
        {
            try
            {

              var vmInitInfoStrategy = new ViewModelInitInfo { UnitOfWorkPolicy = UnitOfWorkPolicy.Individual, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                var messengerToken = "-1";
                var TaskViewModel = planningprodViewModel.Create(null, vmInitInfoStrategy, messengerToken);
                TaskViewModel.ParentViewModel = this;
                var wdd =new System.Windows.Window()  { Title = "Nouveau Planning Production" };
                wdd.Content = new Galvalia.Views.planningprodView() { DataContext = TaskViewModel, };
                wdd.Closed += Wdd_Closed;
                wdd.WindowState = WindowState.Maximized;
                wdd.ShowDialog();

            }
            catch (System.Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Runs when either editor window closes; unlike the other handlers here, an exception from
        /// Refresh is rethrown.
        /// </summary>
        private void Wdd_Closed(object sender, EventArgs e)
        {
            try
            {
                Refresh();
            }
            catch (Exception )
            {

                throw;
            }
           
        }
        /// <summary>
        /// Follows the same flow as New, but the editor loads the plan by PrimaryKey, and both the
        /// messenger token and the window title carry its id, e.g. plan 42 gets the token
        /// "planningprodView 42".
        /// </summary>
        public override void Edit(planningprod projectionEntity)
        {
            try
            {
                if (projectionEntity == null)
                    return;
                var vmInitInfoStrategy = new ViewModelInitInfo { UnitOfWorkPolicy = UnitOfWorkPolicy.Individual, PrimaryKey = projectionEntity.planningprodid, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                var messengerToken = string.Format("planningprodView {0}", projectionEntity.planningprodid);
                var TaskViewModel = planningprodViewModel.Create(null, vmInitInfoStrategy, messengerToken);
                TaskViewModel.ParentViewModel = this;
                var wdd = new System.Windows.Window() { Title = string.Format("Planning Production {0}", projectionEntity.planningprodid) };
                wdd.Content = new Galvalia.Views.planningprodView() { DataContext = TaskViewModel, };
                wdd.Closed += Wdd_Closed;
                wdd.WindowState = WindowState.Maximized;
                wdd.ShowDialog();
            }
            catch (System.Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
            
        }
        /// <summary>
        /// Marks a plan and all of its detplanningprod lines as confirmed after a yes/no prompt.
        /// The work runs in a fresh departmentContext rather than mycontext, and EF Core's Update
        /// marks every mapped field of the passed entity as modified, so the header is written back
        /// with the values it holds in the grid.
        /// </summary>
        [Command]
        public void Myconfirmation(planningprod projectionEntity)
        {
            try
            {
                if (projectionEntity == null)
                    return;
                // DXMessageBox.Show takes the text first and the caption second, so "Confirmation"
                // is the message and the resource string is the caption.
                if (DXMessageBox.Show("Confirmation", Galvalia.Localization.ViewResources.Command_Edit, MessageBoxButton.YesNo) == MessageBoxResult.No)
                    return;
                if (projectionEntity != null)
                {
                    projectionEntity.confirme = true;
                    using (var context = new departmentContext())
                    {
                        try
                        {
                            context.Database.BeginTransaction();
                            context.planningprods.Update(projectionEntity);
                            context.SaveChanges();
                            // Every plan line is saved one at a time after the header has been
                            // saved, all inside one transaction that is rolled back if a line fails.
                            foreach (var det in context.detplanningprods.Where(x => x.planningprodid == projectionEntity.planningprodid).ToList())
                            {
                                det.confirme = true;
                                context.detplanningprods.Update(det);
                                context.SaveChanges();
                            }
                            context.Database.CommitTransaction();
                        }
                        catch (Exception ex)
                        {
                            context.Database.RollbackTransaction();
                            DXMessageBox.Show(ex.Message);
                        }
                    }
                    // The reload also runs after a rollback, so the grid ends up showing what the
                    // database holds.
                    LoadEntities(true);
                }


                }
            catch (System.Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Validated plans (valide == true) are refused with a message before any prompt, and
        /// nothing is removed.
        /// </summary>
        public override void Delete(planningprod projectionEntity)
        {
            try
            {
                if (projectionEntity == null)
                    return;
                if (projectionEntity.valide == true)
                {
                  
                        DXMessageBox.Show("Plan Valider");
                    
                    return;
                }
                    
                if (DXMessageBox.Show("Confirmation", Galvalia.Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
                    return;
                using (var context = new departmentContext())
                {
                    try
                    {
                        // Remove attaches the entity from the grid to this fresh context and marks
                        // it for deletion at SaveChanges.
                        context.planningprods.Remove(projectionEntity);
                        context.SaveChanges();
                    }
                    catch (Exception ex)
                    {
                        DXMessageBox.Show(ex.Message);
                        return;
                    }
                }
                // OnEntityDeleted and the reload run only when the save above succeeded.
                OnEntityDeleted(projectionEntity.planningprodid, projectionEntity);
                LoadEntities(true);
            }
            catch (System.Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }


        }
        /// <summary>
        /// After the base refresh, the saved layouts are reloaded and the earlier Myviewid is set
        /// again, so the selection survives the reload. Once the grid has been loaded, setting it
        /// also sends "Myviewrefrech".
        /// </summary>
        public override void Refresh()
        {


            base.Refresh();
            if (refrechcolumns)
            {
                var currentid = Myviewid;
                _view = mydbinit.GetListMasterview("planningprodCollectionViewModel", mycontext);

                // Raising Lookupviews makes bindings read its getter, which queries the layouts
                // again under the "planningprodCollectionView" key and overwrites _view.
                this.RaisePropertyChanged(x => x.Lookupviews);
                Myviewid = currentid;
                this.RaisePropertyChanged(x => x.Myviewid);
            }
        }
        /// <summary>
        /// Stored by loadgrid from the view and null until then; Entities_CollectionChanged and
        /// OnEntitiesAssigned both depend on it.
        /// </summary>
        public DevExpress.Xpf.Grid.GridControl grid_detail { get; set; }
        int _Myviewid;
        /// <summary>
        /// Id of the selected column layout. Once loadgrid has run, each set broadcasts
        /// "Myviewrefrech" on the default Messenger so listeners can apply the layout.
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
                if (!_is_first && refrechcolumns)
                    DevExpress.Mvvm.Messenger.Default.Send("Myviewrefrech");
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
        /// Each read queries the layouts again instead of returning the cached _view. When none
        /// exist and no masterviewclasse row named planningprodCollectionView exists, it adds that
        /// class and a public Standard layout in a separate context, then queries again. If the
        /// class row exists but has no layouts, the empty list comes back, and any failure returns
        /// null.
        /// </summary>
        public List<masterview> Lookupviews
        {
            get
            {
                try
                {
                   
                        _view = mydbinit.GetListMasterview("planningprodCollectionView", mycontext);
                        if (!_view.Any())
                        {
                            if (mycontext.masterviewclasses.AsNoTracking().Where(x => x.libelle == "planningprodCollectionView").FirstOrDefault() == null)
                            {
                                try
                                {
                                    using (var mydc = new departmentContext())
                                    {
                                        mydc.masterviewclasses.Add(new masterviewclasse { libelle = "planningprodCollectionView", tablename = "planningprod", titre = "Suivie planning", isvisible = true });
                                        mydc.masterviews.Add(new masterview { classename = "planningprodCollectionView", libelle = "Standard", standard = true, ispublic = true });
                                        mydc.SaveChanges();
                                    }
                                }
                                catch (Exception )
                                {
                                }
                                _view = mydbinit.GetListMasterview("planningprodCollectionView", mycontext);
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
        /// Clears both dates and the status and state selections, then rebuilds the filter; with
        /// both dates null, filterplanningprod sets FilterExpression to null and every plan is
        /// listed.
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
            catch (Exception )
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
            catch (System.Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Sets ISOPEN to false and notifies, then rebuilds the filter; the constructor,
        /// ValiderDate and MyReset all go through here.
        /// </summary>
        [Command]
        public void Valider()
        {
            try
            {
                ISOPEN = false;
                this.RaisePropertyChanged(x => x.ISOPEN);


                filterplanningprod();
            }
            catch (System.Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }
        /// <summary>
        /// Builds the date predicate from whichever of datedebut and datefin is set, plus a
        /// matching caption in MycurrentFilterDate; with neither set the predicate stays null.
        /// </summary>
        void filterplanningprod()
        {
            try
            {

                Expression<Func<planningprod, bool>> newExpr = null;
                MycurrentFilterDate = "";
                var culture = CultureInfo.CurrentCulture;
                List<int> clientIDs = new List<int>();

             if (datedebut != null)
                {
                    if (datefin != null)
                    {
                        // The start bound compares the full timestamp with midnight of the start
                        // day, which still admits any time on that day, e.g. a plan at 14:30 on
                        // the datedebut day passes. The end bound compares dates only, so the
                        // whole end day is included.
                        newExpr = m => m.planningproddate >= Convert.ToDateTime(datedebut).Date && m.planningproddate.Date <= Convert.ToDateTime(datefin).Date;
                        MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString() + " AU :" + Convert.ToDateTime(datefin).ToShortDateString();
                    }
                    else
                    {
                        newExpr = m => m.planningproddate.Date >= Convert.ToDateTime(datedebut).Date;
                        MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString();
                    }
                }
                else if (datefin != null)
                {
                    newExpr = m => m.planningproddate.Date <= Convert.ToDateTime(datefin).Date;
                    MycurrentFilterDate = "Date  AU :" + Convert.ToDateTime(datefin).ToShortDateString();
                }

                
                    // The predicate goes to the base class for Entities, and remplir_griddet then
                    // applies the same predicate to Listeplannigprod.
                    FilterExpression = newExpr;
                remplir_griddet();

            }
            catch (System.Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }



        /// <summary>
        /// Rebinds the grid to the new Entities each time the base class assigns them, but only
        /// once grid_detail is known.
        /// </summary>
        protected override void OnEntitiesAssigned(Func<planningprod> getSelectedEntityCallback)
        {
            base.OnEntitiesAssigned(getSelectedEntityCallback);
            try
            {
                if (grid_detail != null)
                {
                    grid_detail.ItemsSource = Entities;
                }
            }
            catch (Exception )
            {

                
            }
        }

        protected override void OnFilterExpressionChanged()
        {
            base.OnFilterExpressionChanged();
        }

        public ObservableCollection<planningprod> Listeplannigprod
        {
            get
            {
                return _Listeplannigprod;
            }
            set
            {
                _Listeplannigprod = value;
                this.RaisePropertyChanged(x => x.Listeplannigprod);
            }
        }
        /// <summary>
        /// Runs the query on the shared mycontext and copies the results into a new collection. The
        /// backing field is set directly, so the change event is raised by hand, and on failure the
        /// previous list stays.
        /// </summary>
        void remplir_griddet()
        {
            try
            {

                _Listeplannigprod = new ObservableCollection<planningprod>(FilterExpression == null ? mycontext.planningprods : mycontext.planningprods.Where(FilterExpression).AsQueryable());
                this.RaisePropertyChanged(x => x.Listeplannigprod);


            }
            catch (Exception ) { }
        }

        /// <summary>
        /// Called with the view's GridControl. Only the first non-null call stores the grid and
        /// applies the Myviewid layout through Affectcolumns, and later calls keep the first grid.
        /// _is_first turns false after every call that does not throw, so a failed cast leaves the
        /// layout broadcasts disabled.
        /// </summary>
        [Command]
        public virtual void loadgrid(object obj)
        {
            try
            {
                MyfirstSorting = true;
                if (obj != null)
                {

                    if (grid_detail == null)
                    {

                        grid_detail = (DevExpress.Xpf.Grid.GridControl)obj;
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
        [Command]
        public void Print(string obj)
        {
            try
            {
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        #region " Region: IDisposable Support "
        private bool disposedValue = false;
        // Pour détecter les appels redondants

        protected virtual void Dispose(bool disposing)
        {
            // Only the first call has any effect. With disposing false, mycontext is left alone
            // and only the flag is set.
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
        /// Releases mycontext through Dispose(true) and then calls GC.SuppressFinalize, as the
        /// standard dispose pattern does.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion


    }
   


}
