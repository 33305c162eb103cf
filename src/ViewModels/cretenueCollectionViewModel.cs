/*
 * Lists cretenue records through the DevExpress MVVM collection base and narrows them by a date
 * range. The constructor sets the class name, picks a saved grid view id, derives the start date
 * from the current user's rights and calls Valider, which runs filtercretenue to build
 * FilterExpression. Edit opens the linked creglement in a modal window and refreshes when it
 * closes, and any creglement entity message also refreshes the list. loadgrid must hand over the
 * GridControl before column layout and the printing of visible rows can work. It also ends the
 * first-load phase, so later view id changes broadcast a refresh message.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Grid;
using Galvalia.Common;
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
using System.Windows.Input;
using Grid = DevExpress.Xpf.Grid;

namespace Galvalia.ViewModels
{
    /// <summary>
    /// The key type is long, and rows are loaded from the cretenues set and projected through
    /// cretenue.GetInfo.
    /// </summary>
    public class cretenueCollectionViewModel : CollectionViewModel<cretenue, long, Galvalia.departmentContextDataModel.IdepartmentContextUnitOfWork>, IDisposable
    {
        /// <summary>
        /// Cache for myusers, filled on first read.
        /// </summary>
        ObservableCollection<user> _myusers;
        bool _isloaded;
        public ICommand FilterCommand { get; set; }
        /// <summary>
        /// Starts as an empty collection, so the getter returns null only if null is assigned
        /// through the setter.
        /// </summary>
        ObservableCollection<mygroupeproduit> _Listefournisseurs = new ObservableCollection<mygroupeproduit>();

        /// <summary>
        /// Stays true until loadgrid runs, which keeps Myviewid changes during construction from
        /// sending "Myviewrefrech".
        /// </summary>
        bool _is_first = true;
        public static cretenueCollectionViewModel Create(IUnitOfWorkFactory<Galvalia.departmentContextDataModel.IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        {
            // ViewModelSource.Create builds the DevExpress POCO proxy, which generates commands
            // for the [Command] methods and property change support.
            return ViewModelSource.Create(() => new cretenueCollectionViewModel(unitOfWorkFactory));
        }
        protected cretenueCollectionViewModel(IUnitOfWorkFactory<Galvalia.departmentContextDataModel.IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
            : base(unitOfWorkFactory ?? Galvalia.departmentContextDataModel.UnitOfWorkSource.GetUnitOfWorkFactory()
               , x => x.cretenues,
                  query => cretenue.GetInfo(query))
        {

            Classename = "cretenueCollectionView";
            this.RaisePropertyChanged((x => x.Classename));
            // Each read of Lookupviews queries the database again, so this can hit it twice. A
            // view flagged isdefault wins, otherwise the first standard view is used. If neither
            // exists, Myviewid keeps its default value.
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
                    this.RaisePropertyChanged((x => x.Myviewid));
                }
            }

            // reculventeid is a count of days back. For example, 30 gives datedebut as now minus
            // 30 days, with the time part dropped later by the filter. Zero or less falls back to
            // January 1 of the current year.
            Myreculid = mydbinit.CurrentUser.userdroit.reculventeid;
            if (Myreculid > 0)
            {
                datedebut = DateTime.Now.AddDays(-Myreculid);
                this.RaisePropertyChanged((x => x.datedebut));
            }
            else
            {
                datedebut = new DateTime(DateTime.Now.Year, 1, 1);
                this.RaisePropertyChanged((x => x.datedebut));
            }
            // No end date is set yet, so the first filter has only a lower bound.
            Valider();
        }
        protected override void OnEntitiesLoaded(Galvalia.departmentContextDataModel.IdepartmentContextUnitOfWork unitOfWork, IEnumerable<cretenue> entities)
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
                    // Loads every user untracked on first read. If the load throws, the exception
                    // is swallowed and null is returned, and because the cache stays null, the
                    // next read tries again.
                    if (_myusers == null)
                    {
                        _myusers = new ObservableCollection<user>(mycontext.users.AsNoTracking());
                    }
                    return _myusers;
                }
                catch (Exception) { }
                return null;
            }
            set
            {
                _myusers = value;
                this.RaisePropertyChanged((x => x.myusers));
            }
        }
        public override void OnLoaded()
        {
            try
            {
                // Any exception from the base load is swallowed, so loading never raises to the
                // view.
                try
                {
                    base.OnLoaded();
                }
                catch (Exception) { }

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
                { }

                return null;
            }
            set
            {
                _Listefournisseurs = value;
                this.RaisePropertyChanged((x => x.Listefournisseurs));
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
                // This is a reference comparison, so assigning the same object does nothing.
                if (mySelectedfournisseur == value)
                    return;
                mySelectedfournisseur = value;
                // In group mode, filtercretenue exits until something is selected, so choosing an
                // item re-runs the filter. Clearing the selection to null leaves the current
                // filter in place.
                if (mySelectedfournisseur != null)
                    Valider();
                this.RaisePropertyChanged((x => x.Selectedfournisseur));
            }
        }
        protected override void OnInitializeInRuntime()
        {
            base.OnInitializeInRuntime();
            // Every EntityMessage for creglement triggers Refresh, so payment changes made in
            // other views reload this list.
            Messenger.Default.Register<EntityMessage<creglement, long>>(this, x => Refresh());
        }
        public override void New()
        {

        }
        /// <summary>
        /// Finds the creglement whose id matches the row's creglementid, reading it without
        /// tracking. If none matches, nothing opens.
        /// </summary>
        public override void Edit(cretenue projectionEntity)
        {
            try
            {
                if (projectionEntity != null)
                {
                    var mp = mycontext.creglements.AsNoTracking()
                        .Where(x => x.creglementid == projectionEntity.creglementid)?.FirstOrDefault();
                    if (mp != null)
                    {

                        creglementwindow cc = new creglementwindow(mp)
                        {
                            Title = string.Format("Reglement CLient {0}", projectionEntity.creglementid)
                        };
                        // Closed is hooked before the blocking ShowDialog, so Refresh runs as the
                        // window closes.
                        cc.Closed += Cc_Closed;
                        cc.ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        private void Cc_Closed(object sender, EventArgs e)
        {
            try
            {
                // Failures while refreshing after the dialog are swallowed.
                Refresh();
            }
            catch (Exception)
            {
            }

        }

        public override void Delete(cretenue projectionEntity)
        {

        }
        public override void Refresh()
        {

            base.Refresh();
            // Reloads the saved views after the data. The selected id is captured first and
            // re-applied, so the same view stays selected after Lookupviews is re-raised.
            if (refrechcolumns)
            {
                var m = Myviewid;
                _view = mydbinit.GetListMasterview("cretenueCollectionView", mycontext);
                this.RaisePropertyChanged((x => x.Lookupviews));

                Myviewid = m;
                this.RaisePropertyChanged((x => x.Myviewid));
            }
        }
        public Grid.GridControl grid_detail { get; set; }
        int _Myviewid;
        public int Myviewid
        {
            get
            {
                return _Myviewid;
            }
            set
            {
                _Myviewid = value;
                this.RaisePropertyChanged((x => x.Myviewid));
                // Once loadgrid has run, each assignment sends the string message "Myviewrefrech"
                // through the default messenger, even if the value has not changed.
                if (!_is_first && refrechcolumns)
                {
                    Messenger.Default.Send("Myviewrefrech");
                }
            }
        }
        public masterview Selectedview { get { return _Selectedview; } set { _Selectedview = value; this.RaisePropertyChanged((x => x.Selectedview)); } }
        masterview _Selectedview;
        List<masterview> _view;
        bool refrechcolumns = true;
        public List<masterview> Lookupviews
        {
            get
            {
                try
                {
                    // Each read replaces _view with a fresh database query.
                    _view = mydbinit.GetListMasterview("cretenueCollectionView", mycontext);
                    if (!_view.Any())
                    {
                        // When no views come back, the view class row is looked up. Only if that
                        // row is missing is it seeded, together with a public "Standard" view. If
                        // the class exists with no views, the empty list is returned.
                        var vs = mycontext.masterviewclasses.AsNoTracking().Where(x => x.libelle == "cretenueCollectionView").FirstOrDefault();
                        if (vs == null)
                        {
                            try
                            {
                                // Writes through a separate short-lived context that is disposed
                                // after SaveChanges. A failed save is swallowed, and the list is
                                // simply re-read.
                                using (departmentContext cc = new departmentContext())
                                {
                                    cc.masterviewclasses.Add(new masterviewclasse() { libelle = "cretenueCollectionView", tablename = "cretenue", titre = "Retenues Clients", isvisible = true });
                                    cc.masterviews.Add(new masterview() { classename = "cretenueCollectionView", libelle = "Standard", standard = true, ispublic = true });
                                    cc.SaveChanges();
                                }
                            }
                            catch (Exception)
                            {

                            }
                            _view = mydbinit.GetListMasterview("cretenueCollectionView", mycontext);
                        }


                    }
                    return _view;
                }
                catch (Exception)
                {

                }
                // Returns null on any exception, which is why the constructor reads it with ?.
                return null;
            }
            set
            {
                _view = value;
                this.RaisePropertyChanged((x => x.Lookupviews));
            }
        }
        [Command]
        public void MyReset()
        {
            try
            {
                // With both dates cleared, filtercretenue builds no predicate and sets
                // FilterExpression to null, so every row is shown.
                datedebut = null;
                datefin = null;

                Tilestatus = "";
                if (Selectedetats != null)
                {
                    Selectedetats.Clear();
                }
                Tileetat = "";

                // 0 matches the "Status : Tous" label set by FilterStatus.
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
                // ISOPEN is closed and announced before the filter is rebuilt.
                ISOPEN = false;
                this.RaisePropertyChanged((x => x.ISOPEN));

                filtercretenue();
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
                if (obj == null)
                    return;

                // A value that cannot be converted makes Convert.ToInt32 throw, and the outer
                // catch swallows it. For example, "2" sets indexstatus to 2 and Tilestatus to
                // "Status : Acompte". Any value outside "0" to "3" updates indexstatus but leaves
                // the label unchanged.
                indexstatus = Convert.ToInt32(obj);
                switch (obj?.ToString())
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
                this.RaisePropertyChanged((x => x.Tilestatus));

                Valider();
            }
            catch (Exception)
            {
            }
        }
        void filtercretenue()
        {
            try
            {
                // In group mode with no selection, FilterExpression is left as it was.
                if (IsGroup && Selectedfournisseur == null)
                    return;

                Expression<Func<cretenue, bool>> predcretenue = null;
                Expression<Func<cretenue, bool>> predcretenu = null;
                MycurrentFilterDate = "";


                var descriptionCulture = CultureInfo.CurrentCulture;
                if (datedebut.HasValue)
                {
                    if (datefin.HasValue)
                    {

                        // Both bounds are truncated to midnight. A datedebut taken at 15:40
                        // therefore still includes the whole of its first day.
                        predcretenue = m => m.date >= Convert.ToDateTime(datedebut).Date && m.date <= Convert.ToDateTime(datefin).Date;

                        // The label uses the current culture's short date format.
                        MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString() + " AU :" + Convert.ToDateTime(datefin).ToShortDateString();
                    }
                    else
                    {

                        predcretenue = m => m.date >= Convert.ToDateTime(datedebut).Date;

                        MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString();
                    }
                }
                else if (datefin.HasValue)
                {

                    predcretenue = m => m.date <= Convert.ToDateTime(datefin).Date;

                    MycurrentFilterDate = "Date  AU :" + Convert.ToDateTime(datefin).ToShortDateString();
                }

                Expression<Func<cretenue, bool>> allexper = null;
                // The two predicates are joined with And when both exist, otherwise whichever one
                // exists is used. If neither exists, the result is null.
                if (predcretenu != null && predcretenue != null)
                {
                    allexper = And(predcretenue, predcretenu);
                }
                else if (predcretenu != null)
                {
                    allexper = predcretenu;
                }
                else if (predcretenue != null)
                {
                    allexper = predcretenue;
                }

                // Handing the predicate to the base collection applies it to the loaded rows, and
                // null removes filtering.
                FilterExpression = allexper;

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        protected override void OnEntitiesAssigned(Func<cretenue> getSelectedEntityCallback)
        {
            base.OnEntitiesAssigned(getSelectedEntityCallback);
            try
            {
                // The grid gets Entities only once loadgrid has captured it.
                if (grid_detail != null)
                {
                    grid_detail.ItemsSource = Entities;

                }
            }
            catch (Exception) { }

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
                // MyfirstSorting is set on every call.
                MyfirstSorting = true;
                if (obj != null)
                {
                    // Only the first non-null grid is kept, and its columns are laid out for the
                    // current Myviewid and Classename. Later calls keep that grid and skip
                    // Affectcolumns.
                    if (grid_detail == null)
                    {
                        grid_detail = (Grid.GridControl)obj;
                        Affectcolumns(grid_detail,Myviewid,Classename);
                    }
                }
                // This is cleared even when obj is null, so Myviewid changes start broadcasting
                // from here on.
                _is_first = false;
            }
            catch (Exception exx)
            {
                DXMessageBox.Show(exx.Message);
            }
        }


        [Command]
        public void Print(string obj)
        {
            try
            {
                string criteria = "";
               
                // "1" prints the payment behind the selected row. "2" prints the rows currently
                // visible in the grid. Any other value prints nothing.
                switch (obj)
                {
                    case "1":
                        if (SelectedEntity != null)
                        {
                            var m = mycontext.creglements.Where(x => x.creglementid == SelectedEntity.creglementid)?.FirstOrDefault();
                            mycalcul.PrintMyCretenue(m);
                        }
                        break;
                    case "2":

                        if (datedebut.HasValue)
                        {
                            // For example, with both dates set the text reads "Periode DU : d1 AU
                            // : d2". With only an end date it starts " AU : d2".
                            criteria += "Periode DU : " + datedebut.Value.ToShortDateString();
                        }
                        if (datefin.HasValue)
                        {
                            criteria += " AU : " + datefin.Value.ToShortDateString();
                        }

                        // This relies on loadgrid having set grid_detail and on VisibleItems being
                        // an ObservableCollection<object>. Any failure here ends up in the message
                        // box, and rows that are not cretenue become null entries.
                        var visibleitems = grid_detail.VisibleItems;

                        var myresult = visibleitems as ObservableCollection<object>;
                        var z = myresult.Select(x => x as cretenue).ToList();
                        mycalcul.Printlistcretenue(new ObservableCollection<cretenue>(z), criteria);

                        break;
                    default:
                        break;
                }




            }
            catch (Exception exx)
            {
                DXMessageBox.Show(exx.Message);
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// disposedValue makes repeat calls do nothing. Only an explicit Dispose releases mycontext
        /// and sets it to null, so later reads see null.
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
        /// Reloads the list for a creglement entity message.
        /// </summary>
        void hag(EntityMessage<creglement, long> x)
        {
            Refresh();
        }
        #region IDisposable
        /// <summary>
        /// Set once by Dispose(bool), so cleanup runs a single time.
        /// </summary>
        private bool disposedValue;
        #endregion
    }
}
