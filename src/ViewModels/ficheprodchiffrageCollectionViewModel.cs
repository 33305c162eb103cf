/*
 * Backs a list screen of ficheprodchiffrage records. It loads them through the DevExpress
 * CollectionViewModel base using the ficheprodchiffrage.GetInfo projection, narrows them with a
 * date filter, and opens, deletes or reloads rows on request. The constructor picks a saved grid
 * layout from Lookupviews, derives a default start date from the current user's rights and calls
 * Valider once. Valider is the common entry point: the supplier and invoice-type setters, MyReset,
 * ValiderDate and Refresh all run it, and it rebuilds FilterExpression and the Tilefiltre summary
 * text. The grid control arrives later through loadgrid, which applies the column layout and
 * clears _is_first, so that later Myviewid changes broadcast a "Myviewrefrech" message.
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
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Galvalia.Common;
using Galvalia.Localization;

namespace Galvalia.ViewModels
{
    public class ficheprodchiffrageCollectionViewModel : CollectionViewModel<ficheprodchiffrage, long, departmentContextDataModel.IdepartmentContextUnitOfWork>, IDisposable
    {

        #region Métrhodes
        /// <summary>
        /// Builds the instance through ViewModelSource so the DevExpress POCO runtime generates the
        /// bindable subclass and exposes the [Command] methods as commands; callers must use this
        /// because the constructor is protected.
        /// </summary>
        public static ficheprodchiffrageCollectionViewModel Create(IUnitOfWorkFactory<departmentContextDataModel.IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        {
            return ViewModelSource.Create(() => new ficheprodchiffrageCollectionViewModel(unitOfWorkFactory));
        }

        #region Icommand
        public ICommand FilterCommand { get; set; }



      

        #endregion

        /// <summary>
        /// Backing list for Listefournisseurs; it starts empty rather than null, so bindings get an
        /// empty collection until the setter replaces it.
        /// </summary>
        ObservableCollection<mygroupeproduit> _Listefournisseurs = new ObservableCollection<mygroupeproduit>();
        /// <summary>
        /// Stays true until loadgrid has run. While it is true, the Myviewid setter does not send
        /// its refresh message, so the constructor's layout choice stays silent before any grid
        /// exists.
        /// </summary>
        bool _is_first = true;
        /// <summary>
        /// Read by Refresh and the Myviewid setter; while true, Refresh reloads the layout list and
        /// a layout change after loadgrid broadcasts "Myviewrefrech".
        /// </summary>
        bool refrechcolumns = true;
        #region Constructeur

        /// <summary>
        /// Falls back to the shared factory from UnitOfWorkSource when none is passed. The second
        /// lambda selects the repository, and the third shapes every query through
        /// ficheprodchiffrage.GetInfo before rows reach the grid.
        /// </summary>
        protected ficheprodchiffrageCollectionViewModel(IUnitOfWorkFactory<departmentContextDataModel.IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
            : base(unitOfWorkFactory ?? Galvalia.departmentContextDataModel.UnitOfWorkSource.GetUnitOfWorkFactory(),
                  x => x.ficheprodchiffrages,
                  query =>ficheprodchiffrage.GetInfo(query))
        {
            Classename = "ficheprodchiffrageCollectionView";
            RaisePropertyChanged(x => x.Classename);
           
         
            // Lookupviews queries the database and returns null on any error, hence the
            // null-conditional. The first view flagged isdefault wins, then the first standard
            // view; if neither exists, Myviewid stays 0.
            var firstview = Lookupviews?.Where(x => x.isdefault).FirstOrDefault();  // 查询第一个 isdefault 为 true 的视图
            if (firstview != null)
            {
                Myviewid = firstview.masterviewid;  // 设置 Myviewid 为 isdefault 为 true 的记录的 masterviewid
            }
            else
            {
                // 如果没有找到 isdefault 为 true 的记录，可以在这里处理相应的逻辑
                var defaultStandardView = Lookupviews?.Where(x => x.standard).FirstOrDefault();
                if (defaultStandardView != null)
                {
                    Myviewid = defaultStandardView.masterviewid;
                    RaisePropertyChanged(x => x.Myviewid);
                }
            }

           
            // Both values come from the logged-in user's rights record, so they differ per user.
            Myafficheid = mydbinit.CurrentUser.userdroit.modeblid;
            Myreculid = mydbinit.CurrentUser.userdroit.reculachatid;
            // reculachatid is treated as a number of days to look back. With 30, datedebut becomes
            // 30 days before now. With 0 or less, it becomes 1 January of the current year. No end
            // date is set here, so the first filter is open-ended.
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
            var y = Entities.Count;
            // Builds the initial filter before any grid is attached, so the first load already
            // applies the default start date.
            Valider();


        }
        #endregion
        protected override void OnEntitiesLoaded(departmentContextDataModel.IdepartmentContextUnitOfWork unitOfWork, IEnumerable<ficheprodchiffrage> entities)
        {
            base.OnEntitiesLoaded(unitOfWork, entities);
          

         
        }
        public string TypeGroupe { get; set; }
        public bool IsGroup { get; set; }
        public int TypefilterIndex { get; set; } = 0;
        private ObservableCollection<user> _myusers;
        public ObservableCollection<user> myusers
        {
            get
            {
                try
                {
                    // Loaded once and kept; AsNoTracking keeps these users out of mycontext's
                    // change tracker. If the query throws, null is returned and _myusers stays
                    // null, so the next read retries.
                    if (_myusers == null)
                    {
                        _myusers = new ObservableCollection<user>(mycontext.users.AsNoTracking());
                    }
                    return _myusers;
                }
                catch (Exception ex)
                { }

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

        bool _isloaded = false;
        public ObservableCollection<mygroupeproduit> Listefournisseurs
        {
            get
            {
                try
                {
                   
                    return _Listefournisseurs;
                }
                catch (Exception ex)
                { }

                return null;
            }
            set
            {
                _Listefournisseurs = value;
                RaisePropertyChanged(x => x.Listefournisseurs);
            }
        }
        mygroupeproduit mySelectedfournisseur;
        public mygroupeproduit Selectedfournisseur
        {
            get
            {
                return mySelectedfournisseur;
            }
            set
            {
                // Reassigning the same object does nothing, which avoids a second reload. Setting
                // null stores it and notifies, but does not refilter.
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


        typefacture _SelectedTypefacture;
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
                // Only a non-null type triggers Valider; clearing the type leaves the current
                // filter and summary text until something else calls Valider.
                if (_SelectedTypefacture != null)
                {
                    Valider();
                }
                RaisePropertyChanged(x => x.SelectedTypefacture);
            }
        }
        public string Tilefournisseur { get; set; }
        protected override void OnInitializeInRuntime()
        {

          
            base.OnInitializeInRuntime();
            // Any EntityMessage about a creglement, from anywhere in the application, triggers a
            // full Refresh of this list while this instance stays registered.
            Messenger.Default.Register<EntityMessage<creglement, long>>(this, x =>
            {
                Refresh();
            });

        }
        #endregion
        #region Commands
        /// <summary>
        /// Overridden with an empty body, so the base New command does nothing on this screen.
        /// </summary>
        public override void New()
        {
        }

        public override void Edit(ficheprodchiffrage projectionEntity)
        {

            try
            {

                if (projectionEntity != null)
                {

                    // Opens the detail window on the projected row from the grid; any exception
                    // while building or showing it is reported in a message box.
                    mydbinit.Showwindow(new Galvalia.Views.ficheprodchiffrageView(projectionEntity));

                  
                   
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }


       

        public override void Delete(ficheprodchiffrage projectionEntity)
        {
            try
            {


                if (projectionEntity == null)
                    return;
                // Answering No returns before any database work.
                if (DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
                    return;
              
                // Deletion uses its own short-lived departmentContext rather than the unit of work
                // behind the grid. For that reason, the base class must be told about the deletion
                // afterwards and the list reloaded.
                using (var context = new departmentContext())
                {

                    try
                    {
                       // The row is looked up again by id because projectionEntity comes from the
                       // GetInfo projection and is not tracked by this new context.
                       var  entity = context.ficheprodchiffrages.Where(x => x.ficheprodchiffrageid == projectionEntity.ficheprodchiffrageid).FirstOrDefault();
                                context.ficheprodchiffrages.Remove(entity);
                                context.SaveChanges();
                    }
                    catch (Exception ex)
                    { DXMessageBox.Show(ex.Message); return; }
                }
                   
                        // Reached only after the database call above succeeded. Notifies the base class
                        // and then reloads, so the grid drops the row.
                        OnEntityDeleted(projectionEntity.ficheprodchiffrageid, projectionEntity);
                
                // Forces a fresh load from the database so the displayed list matches the store
                // after the delete.
                LoadEntities(true);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        #region Method
        public override void Refresh()
        {
            base.Refresh();
            Valider();
            if (refrechcolumns)
            {
                // Keeps the current layout id so it can be put back after the layout list is
                // replaced. Assigning it again raises notifications, which makes bindings re-read
                // the selection against the new list.
                int _Myviewid = Myviewid;
                // Assigns the field directly, so the seeding logic in the Lookupviews getter is
                // skipped here.
                _view = mydbinit.GetListMasterview("ficheprodchiffrageCollectionView", mycontext);
                RaisePropertyChanged(x => x.Lookupviews);
                Myviewid = _Myviewid;
                RaisePropertyChanged(x => x.Myviewid);

            }
        }
        public DevExpress.Xpf.Grid.GridControl grid_detail { get; set; }
        public int Myviewid
        {
            get { return _Myviewid; }
            set
            {
               
                    _Myviewid = value;
                    RaisePropertyChanged(x => x.Myviewid);
                    // The message is sent only after loadgrid has run. Before that, an assignment
                    // just stores the id, and loadgrid applies it to the columns itself.
                    if (!_is_first && refrechcolumns)
                    {
                        Messenger.Default.Send("Myviewrefrech");
                    }

            }
        }
        private int _Myviewid;
        private masterview _Selectedview;
        public masterview Selectedview
        {
            get { return _Selectedview; }
            set
            {
                _Selectedview = value;
                RaisePropertyChanged(x => x.Selectedview);


            }
        }
        List<masterview> _view;
        public List<masterview> Lookupviews
        {
            get
            {
                try
                {
                    // Runs a query on every read of the property, so each binding refresh reads
                    // the layout list from the database again.
                    _view = mydbinit.GetListMasterview("ficheprodchiffrageCollectionView", mycontext);
                    if (!_view.Any())
                    {
                        var viewclasse = mycontext.masterviewclasses.AsNoTracking().Where(x => x.libelle == "ficheprodchiffrageCollectionView").FirstOrDefault();
                        // Seeding happens only when there are no views and also no class row; if
                        // the class row exists but has no views, an empty list is returned.
                        if (viewclasse == null)
                        {
                            try
                            {
                                // The class row and a public "Standard" layout are written through
                                // a separate context, and failures are swallowed. The re-read
                                // below therefore returns whatever ended up in the database,
                                // possibly still empty.
                                using (var ctx = new departmentContext())
                                {
                                    ctx.masterviewclasses.Add(new masterviewclasse { libelle = "ficheprodchiffrageCollectionView", tablename = "ficheprodchiffrage", titre = "Ficheprodchiffrages", isvisible = true });
                                    ctx.masterviews.Add(new masterview { classename = "ficheprodchiffrageCollectionView", libelle = "Standard", standard = true, ispublic = true, tablename = "ficheprodchiffrage" });
                                    ctx.SaveChanges();
                                }
                            }
                            catch (Exception ex)
                            { }
                            _view = mydbinit.GetListMasterview("ficheprodchiffrageCollectionView", mycontext);

                        }
                    }

                    return _view;
                }
                catch (Exception ex)
                { }
                // Any error while reading yields null; the constructor's null-conditional calls
                // tolerate this.
                return null;
            }
            set
            {
                _view = value;
                RaisePropertyChanged(x => x.Lookupviews);
            }
        }
        [Command]
        public void MyReset()
        {
            try
            {
                // Clears both dates, unlike the constructor's default start date, so the next
                // filter has no date condition and matches every row.
                datedebut = null;
                datefin = null;
                Tilestatus = "";
                if (Selectedetats != null)
                    Selectedetats.Clear();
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
        [Command]
        public void Valider()
        {
            try
            {
                // Closes the filter popup before applying, so each path through Valider, including
                // setters, hides it.
                ISOPEN = false;
                RaisePropertyChanged(x => x.ISOPEN);
                filterficheprodchiffrage();
                
                if (SelectedTypefacture != null)
                {
                    // Empty parts such as an unset Tileetat simply leave gaps between the fixed
                    // spacing in the summary line.
                    Tilefiltre = "Filtre    Type : " + SelectedTypefacture.libelle + " " + Tilefournisseur + "    " + MycurrentFilterDate + "   " + Tileetat + "         " + Tilestatus;
                }
                else
                {
                    Tilefiltre = "Filtre     " + Tilefournisseur + "    " + MycurrentFilterDate + "   " + Tileetat + "         " + Tilestatus;
                }
                RaisePropertyChanged(x => x.Tilefiltre);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        
      
        private void filterficheprodchiffrage()
        {
            try
            {
                // In group mode, with no supplier chosen, nothing is rebuilt. The previous
                // FilterExpression and MycurrentFilterDate stay, so Valider rebuilds the summary
                // with the old date text.
                if (IsGroup && Selectedfournisseur == null)
                {
                    return;
                }
                Expression<Func<ficheprodchiffrage, bool>> filter_i = null;
                // Always-true base predicate; a date condition, when present, is combined with it.
                Expression<Func<ficheprodchiffrage, bool>> filter_f = m => true;
                MycurrentFilterDate = "";
                var culture = CultureInfo.CurrentCulture;
                List<int> statuts=new List<int>();
                if (Selectedetats != null)
                {
                    foreach (etatbl select in Selectedetats)
                    {
                        statuts.Add(select.etatblid);
                    }
                }

                // Both sides are compared on .Date, so bounds are whole days. A row stamped late
                // in the evening on datefin's day still passes, and a start computed from now
                // minus 30 days still includes rows from earlier that morning.
                if (datedebut.HasValue && datefin.HasValue)
                {

                    filter_i = m => m.ficheproddate.Date >= Convert.ToDateTime(datedebut).Date && m.ficheproddate.Date <= Convert.ToDateTime(datefin).Date;
                    MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString() + " AU :" + Convert.ToDateTime(datefin).ToShortDateString();
                }
                else if (datedebut.HasValue)
                {
                    filter_i = m => m.ficheproddate.Date >= Convert.ToDateTime(datedebut).Date;
                    MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString();

                }
                else if (datefin.HasValue)
                {
                    filter_i = m => m.ficheproddate.Date <= Convert.ToDateTime(datefin).Date;
                    MycurrentFilterDate = "Date  AU :" + Convert.ToDateTime(datefin).ToShortDateString();

                }
                Expression<Func<ficheprodchiffrage, bool>> filter = null;
                {
                    // filter_f is never null here, so only the first two branches can run. With no
                    // dates, filter becomes the always-true predicate and every row is shown.
                    if (filter_f != null && filter_i != null)
                        filter = And(filter_i, filter_f);
                    else if (filter_f != null)
                        filter = filter_f;
                    else if (filter_i != null)
                        filter = filter_i;
                }

                // Hands the predicate to the base class, which filters the loaded entities by it;
                // the OnFilterExpressionChanged override below only forwards to the base.
                FilterExpression = filter;

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        #endregion


        protected override void OnEntitiesAssigned(Func<ficheprodchiffrage> getSelectedEntityCallback)
        {
            base.OnEntitiesAssigned(getSelectedEntityCallback);
            try
            {
                if (grid_detail != null)
                {
                    // Rebinds the grid to the current Entities each time the base assigns a new
                    // collection; nothing happens before loadgrid has stored the grid.
                    grid_detail.ItemsSource = Entities;
                }
            }
            catch (Exception ex)
            { }
        }

        #region Commands



       
        protected override void OnFilterExpressionChanged()
        {
            base.OnFilterExpressionChanged();
        }
        [Command]
        public virtual void loadgrid(object obj)
        {
            try
            {
                // Set on every call, even when the grid was already captured.
                MyfirstSorting = true;
                if (obj != null)
                {
                    // Only the first grid passed in is kept and laid out; later calls with another
                    // control are ignored. A non-GridControl argument throws on the cast and ends
                    // up in the message box.
                    if (grid_detail == null)
                    {
                        grid_detail = (GridControl)obj;
                        Affectcolumns(grid_detail, Myviewid, Classename);
                     
                    }
                }
                // Cleared even when obj is null, so from here on Myviewid changes send the refresh
                // message whether or not a grid was captured.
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
                var reporttype = obj;
                if (reporttype == "0")
                {
                  
                }
                else if (reporttype == "1")
                {
                  
                   
                }
               
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        #endregion
        
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Disposes the shared context once and drops the reference; the disposedValue
                    // guard makes further calls do nothing.
                    mycontext?.Dispose();
                    mycontext = null;

                }
                disposedValue = true;
            }
        }
        /// <summary>
        /// Declared with new, so it hides an inherited member of the same name; Dispose(bool) reads
        /// and writes this field, not the inherited one.
        /// </summary>
        new bool disposedValue;
        public void Dispose()
        {
            // Ne changez pas ce code. Placez le code de nettoyage (de mise à disposition des ressources) dans la méthode 'Dispose(bool disposing)'
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
