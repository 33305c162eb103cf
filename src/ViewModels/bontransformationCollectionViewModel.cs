/*
 * Lists transformation vouchers (bontransformation rows) in a DevExpress grid, limited by a date
 * range and shown through a saved column layout (a masterview) chosen for this screen. The
 * constructor picks the default or standard layout, takes the opening start date from the current
 * user's rights and calls Valider, which turns datedebut and datefin into the base collection's
 * FilterExpression. New and Edit go through a modal transformationView dialog, and Delete removes
 * the row through its own database context; each of these ends in a reload. The grid control only
 * arrives through loadgrid, and until then layout-change messages are held back. Dispose releases
 * the shared mycontext.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Mvvm.Xpf;
using DevExpress.Xpf.Grid;
using Galvalia.Common;
using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using Galvalia.Views;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using Galvalia.Localization;

namespace Galvalia.ViewModels
{
    /// <summary>
    /// Implements IDisposable so the owner can release mycontext, the context that the user list,
    /// layout lookup and printing below all read from.
    /// </summary>
    public class bontransformationCollectionViewModel : CollectionViewModel<Galvalia.Model.bontransformation, long, IdepartmentContextUnitOfWork>, IDisposable
    {
        /// <summary>
        /// Cache for myusers, filled on first read and replaced only through the setter.
        /// </summary>
        private ObservableCollection<Galvalia.Model.user> _myusers;
        private bool _isloaded;
        private int _Myviewid;
        private masterview _Selectedview;
        /// <summary>
        /// Last layout list read for this screen; Lookupviews overwrites it on every read and
        /// Refresh reloads it.
        /// </summary>
        private List<masterview> _view;
        /// <summary>
        /// Builds through ViewModelSource instead of the protected constructor so the runtime POCO
        /// subclass is used; a null factory falls back to UnitOfWorkSource inside the constructor.
        /// </summary>
        public static bontransformationCollectionViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        {
            return ViewModelSource.Create(() => new bontransformationCollectionViewModel(unitOfWorkFactory));
        }
        public System.Windows.Input.ICommand FilterCommand { get; set; }
        /// <summary>
        /// Stays true until loadgrid runs, so Myviewid assignments made during construction do not
        /// broadcast a layout change before a grid exists.
        /// </summary>
        bool _is_first = true;
        /// <summary>
        /// Gates both the layout-list reload in Refresh and the layout-change broadcast in the
        /// Myviewid setter.
        /// </summary>
        bool refrechcolumns = true;
        protected bontransformationCollectionViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
            : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.bontransformations, query => Model.bontransformation.GetInfo(query))
        {

            this.Classename = "bontransformationCollectionView";
            this.RaisePropertyChanged(x => x.Classename);
            // A layout flagged isdefault wins, and otherwise the first standard layout is used; if
            // neither exists, Myviewid keeps zero. The null-conditional covers Lookupviews
            // returning null after a failed query.
            var view = Lookupviews?.Where(x => x.isdefault).FirstOrDefault();
            if (view != null)
            {
                Myviewid = view.masterviewid;
            }
            else
            {
                var view1 = Lookupviews?.Where(x => x.standard).FirstOrDefault();
                if (view1 != null)
                {
                    Myviewid = view1.masterviewid;
                    this.RaisePropertyChanged(x => x.Myviewid);
                }
            }

            // Both values come from the logged-in user's rights, and Myreculid is used as a number
            // of days to look back.
            Myafficheid = mydbinit.CurrentUser.userdroit.modeblid;
            Myreculid = mydbinit.CurrentUser.userdroit.reculachatid;

            // Example: Myreculid 30 starts the list 30 days before now, keeping the time of day,
            // but the filter compares dates only. Zero or a negative value starts at January 1 of
            // the current year.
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
            var coun = base.Entities.Count;
            // Builds the first FilterExpression from the start date just set; datefin is not
            // assigned here.
            Valider();
        }
        protected override void OnEntitiesLoaded(IdepartmentContextUnitOfWork unitOfWork, IEnumerable<Model.bontransformation> entities)
        {
            base.OnEntitiesLoaded(unitOfWork, entities);

        }
        public string TypeGroupe { get; set; }
        public bool IsGroup { get; set; }
        public int TypefilterIndex { get; set; }
        /// <summary>
        /// Loaded lazily without change tracking. Any exception during the load makes the getter
        /// return null, and because the cache stays null, the next read tries again.
        /// </summary>
        public ObservableCollection<Model.user> myusers
        {
            get
            {
                try
                {

                    if (_myusers == null)
                    {
                        _myusers = new ObservableCollection<Model.user>(mycontext.users.AsNoTracking()); ;
                    }
                    return _myusers;
                }
                catch (System.Exception)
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
        /// Any exception thrown by the base loading is swallowed rather than shown to the user.
        /// </summary>
        public override void OnLoaded()
        {
            try
            {
                try
                {
                    base.OnLoaded();
                }
                catch (System.Exception)
                {

                }
            }
            catch (System.Exception)
            {
            }
        }
        protected override void OnInitializeInRuntime()
        {
            base.OnInitializeInRuntime();
            // Any creglement entity message, whatever its kind or key, triggers a full Refresh,
            // including the filter rebuild and the layout-list reload.
            Messenger.Default.Register<EntityMessage<creglement, long>>(this, x =>
            {
                Refresh();
            });

        }
        /// <summary>
        /// Opens the transformation dialog with no entity, for creation; the list reloads only when
        /// the dialog returns true, so a cancelled dialog leaves the grid as it was.
        /// </summary>
        public override void New()
        {
            try
            {
                var cind = new transformationView(null);
                if (cind.ShowDialog() == true)
                {
                    Refresh();
                }
            }
            catch (System.Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Opens the same dialog with the given row; a null row does nothing, and dialog exceptions
        /// are shown as a message instead of propagating.
        /// </summary>
        public override void Edit(bontransformation projectionEntity)
        {
            try
            {
                if (projectionEntity != null)
                {
                    var cind = new transformationView(projectionEntity);

                    if (cind.ShowDialog() == true)
                    {
                        Refresh();
                    }
                }
            }
            catch (System.Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Returns early in two cases: there is no row, or the user answers No to the confirmation.
        /// </summary>
        public override void Delete(bontransformation projectionEntity)
        {
            try
            {
                if (projectionEntity == null)
                    return;
                if (DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
                    return;
                // Uses a fresh context rather than the unit of work behind Entities, so the row is
                // looked up again by bontransformationid before removal. The inner catch rethrows,
                // which sends any failure to the outer message box.
                using (var db = new Model.departmentContext())
                {
                    try
                    {
                        var ct = db.bontransformations.Where(x => x.bontransformationid == projectionEntity.bontransformationid).FirstOrDefault();
                        db.bontransformations.Remove(ct);
                        db.SaveChanges();

                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }
                // The deleted-entity notification is raised and the list reloaded only when the
                // database step inside the inner try succeeded.
                this.OnEntityDeleted(projectionEntity.bontransformationid, projectionEntity);
                LoadEntities(true);
            }
            catch (System.Exception e)
            {
                DXMessageBox.Show(e.Message);
            }
        }
        /// <summary>
        /// Order matters: the base reload runs first, then Valider applies the date filter again,
        /// then the layout list is read again. Myviewid is saved and written back after the list is
        /// replaced, and that write also sends the layout-change message once the grid is loaded.
        /// </summary>
        public override void Refresh()
        {

            base.Refresh();
            Valider();
            if (refrechcolumns)
            {
                var current = Myviewid;
                this._view = mydbinit.GetListMasterview(Classename, mycontext);
                this.RaisePropertyChanged(x => x.Lookupviews);
                Myviewid = current;
                this.RaisePropertyChanged(x => x.Myviewid);
            }

        }
        public GridControl grid_detail { get; set; }

        /// <summary>
        /// The setter raises change notification on every assignment, even of the same value. After
        /// loadgrid has run, it also sends the string "Myviewrefrech" through the default
        /// Messenger.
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
        /// Each read queries this screen's layouts again instead of returning the cached _view.
        /// When none exist and no masterviewclasse row carries this screen's name, it creates that
        /// class with a public Standard layout on the vbontransformation table, saves, and reads
        /// again. If the class exists but has no layout, the empty list is returned.
        /// </summary>
        public List<masterview> Lookupviews
        {

            get
            {
                try
                {
                    _view = mydbinit.GetListMasterview("bontransformationCollectionView", mycontext);
                    if (!_view.Any())
                    {

                        var cla = mycontext.masterviewclasses.AsNoTracking().Where(x => x.libelle == "bontransformationCollectionView").FirstOrDefault();
                        if (cla == null)
                        {
                            // Errors while creating the default class and layout are ignored; the
                            // read that follows returns whatever the database then holds.
                            try
                            {
                                using (var madb = new Model.departmentContext())
                                {
                                    madb.masterviewclasses.Add(new Model.masterviewclasse()
                                    {
                                        libelle = "bontransformationCollectionView",
                                        tablename = "bontransformation",

                                        titre = "Bon Transformation",
                                        isvisible = true
                                    });
                                    madb.masterviews.Add(new Model.masterview()
                                    {
                                        classename = "bontransformationCollectionView",
                                        libelle = "Standard",
                                        standard = true,
                                        ispublic = true,
                                        tablename = "vbontransformation"
                                    });
                                    madb.SaveChanges();
                                }

                            }
                            catch (System.Exception)
                            {

                            }
                            _view = mydbinit.GetListMasterview("bontransformationCollectionView", mycontext);
                        }
                    }
                    return _view;
                }
                catch (System.Exception)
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
        /// Clears every filter input and applies the filter again; with both dates null, the filter
        /// becomes the match-all expression and the full list shows.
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
            catch (System.Exception)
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
        /// Closes the filter panel flag, rebuilds FilterExpression and notifies Tilefiltre so its
        /// bound summary text is read again.
        /// </summary>
        [Command]
        public void Valider()
        {
            try
            {
                ISOPEN = false;
                this.RaisePropertyChanged(x => x.ISOPEN);
                filterbontransfert();
                this.RaisePropertyChanged(x => x.Tilefiltre);
            }
            catch (System.Exception ex)
            {

                DXMessageBox.Show(ex.Message);
            }

        }
        /// <summary>
        /// Builds FilterExpression from the date range. Both dates give an inclusive range on the
        /// date part of datetransformation, one date gives an open-ended bound, and no date gives
        /// no date condition. MycurrentFilterDate gets the matching caption.
        /// </summary>
        void filterbontransfert()
        {
            try
            {

                Expression<Func<Model.bontransformation, bool>> afficheFilter = null;
                Expression<Func<Model.bontransformation, bool>> searchfilter = e => true;
                MycurrentFilterDate = "";
                CultureInfo provider = CultureInfo.CurrentCulture;
                List<int> idsetats = new List<int>();
                if (Selectedetats != null)
                {
                    foreach (etatbl i in Selectedetats)
                    {
                        idsetats.Add(i.etatblid);
                    }
                }

                // Example: datedebut at noon on one day and datefin on a later day; comparing on
                // .Date keeps rows from the whole first day through the whole last day.
                if (datedebut != null && datefin != null)
                {
                    afficheFilter = (m) => m.datetransformation.Date >= Convert.ToDateTime(datedebut).Date && m.datetransformation.Date <= Convert.ToDateTime(datefin).Date;
                    MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString() + " AU :" + Convert.ToDateTime(datefin).ToShortDateString();
                }
                else if (datedebut != null)
                {
                    afficheFilter = (m) => m.datetransformation.Date >= Convert.ToDateTime(datedebut).Date;
                    MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString();
                }
                else if (datefin != null)
                {
                    afficheFilter = (m) => m.datetransformation.Date <= Convert.ToDateTime(datefin).Date;
                    MycurrentFilterDate = "Date  AU :" + Convert.ToDateTime(datefin).ToShortDateString();
                }
                Expression<Func<Model.bontransformation, bool>> filter = null;

                // searchfilter is a non-null match-all lambda here, so the first branch runs
                // whenever a date bound exists and the second branch otherwise; filter never stays
                // null.
                if (searchfilter != null && afficheFilter != null)
                {
                    filter = And(afficheFilter, searchfilter);
                }
                else if (searchfilter != null)
                {
                    filter = searchfilter;
                }
                else if (afficheFilter != null)
                {
                    filter = afficheFilter;
                }


                // Assigning FilterExpression hands the combined condition to the base collection
                // view model.
                this.FilterExpression = filter;


            }
            catch (System.Exception ex)
            {

                DXMessageBox.Show(ex.Message);
                return;
            }



        }

        /// <summary>
        /// After the base class assigns Entities, the same collection is pushed to the captured
        /// detail grid; before loadgrid has run, grid_detail is null and nothing happens.
        /// </summary>
        protected override void OnEntitiesAssigned(Func<bontransformation> getSelectedEntityCallback)
        {
            base.OnEntitiesAssigned(getSelectedEntityCallback);

            try
            {
                if (grid_detail!=null)
                {
                    grid_detail.ItemsSource = Entities;
                }

            }
            catch (System.Exception)
            {

            }
        }

        protected override void OnFilterExpressionChanged()
        {
            base.OnFilterExpressionChanged();

        }

        /// <summary>
        /// Refreshes the list in response to a creglement entity message, like the handler
        /// registered at runtime initialization.
        /// </summary>
        private void het(EntityMessage<creglement, long> x)
        {
            Refresh();
        }
        /// <summary>
        /// The grid is captured, and its columns laid out, only on the first call with a non-null
        /// control; later calls keep that first grid. Clearing _is_first here is what enables
        /// layout-change broadcasts from Myviewid.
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
                   Affectcolumns(grid_detail, Myviewid,Classename);

                }
                _is_first = false;
            }
            catch (System.Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }


        }
        /// <summary>
        /// "0" prints the selected voucher, read again from mycontext through GetInfo. "1" prints
        /// the rows currently visible in the grid with a period caption. Any other value does
        /// nothing.
        /// </summary>
        [Command]
        public void Print(string obj)
        {
            try
            {
                string filtre = "";
                switch (obj)
                {
                    case "0":
                        if (SelectedEntity != null)
                        {
                            mycalcul.Printtransformation(Model.bontransformation.GetInfo(mycontext.bontransformations.Where(x => x.bontransformationid == this.SelectedEntity.bontransformationid)).FirstOrDefault());
                        }

                        break;
                    case "1":
                        // Example: with only datedebut set, the caption is "Periode DU : "
                        // followed by its short date; with only datefin set, the caption starts
                        // with " AU : ".
                        if (datedebut != null)
                        {
                            filtre += "Periode DU : " + datedebut.Value.ToShortDateString() ;
                        }
                        if (datefin != null)
                        {
                            filtre += " AU : " + datefin.Value.ToShortDateString();
                        }


                        // Needs grid_detail from loadgrid. Each visible item is cast with as, so
                        // any item that is not a bontransformation becomes a null entry in the
                        // printed list.
                        var _mesbl = this.grid_detail.VisibleItems as ObservableCollection<object>;
                        mycalcul.Printlisttransformation(new ObservableCollection<bontransformation>(_mesbl.Select(x => x as bontransformation).ToList()), filtre);

                        break;

                    default:

                        break;
                }
            }
            catch (System.Exception ex)
            {

                DXMessageBox.Show(ex.Message);

            }

        }

        #region IDisposable Support
        /// <summary>
        /// Set once disposal has run, so a second Dispose call does nothing.
        /// </summary>
        private bool disposedValue = false;

        /// <summary>
        /// Only the disposing path releases mycontext and clears the reference, so later
        /// null-conditional calls see null.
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
        /// Suppresses finalization after releasing the context, following the standard dispose
        /// pattern.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
