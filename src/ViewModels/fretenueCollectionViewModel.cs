/*
 * Drives a grid of fretenue records, loaded through the generic collection view model over an
 * IdepartmentContextUnitOfWork. The constructor picks a saved grid view, sets a start date from
 * the current user's look-back rights, and calls Valider. Valider turns datedebut and datefin into
 * a date predicate and hands it to the base class through FilterExpression. Once loadgrid has
 * captured the GridControl, its columns are laid out for Myviewid and each later entity load is
 * pushed into it. Refresh reloads the saved-view list while keeping the chosen view, and any
 * freglement entity message triggers Refresh.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Grid;
using Galvalia.Common;
using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;

namespace Galvalia.ViewModels {
public class fretenueCollectionViewModel : CollectionViewModel<
    fretenue,
    long, IdepartmentContextUnitOfWork>, IDisposable {
        /// <summary>
        /// Building through ViewModelSource lets the POCO runtime supply command and
        /// property-change plumbing for the [Command] methods. A null factory falls back to
        /// UnitOfWorkSource in the constructor.
        /// </summary>
        public static fretenueCollectionViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null) {
            return ViewModelSource.Create(() => new fretenueCollectionViewModel(unitOfWorkFactory));
        }
        #region ICommand

        public System.Windows.Input.ICommand FilterCommand { get; set; }
        #endregion
        /// <summary>
        /// Starts as an empty collection, so binding to Listefournisseurs never sees null unless a
        /// null value is set.
        /// </summary>
        ObservableCollection<mygroupeproduit> _Listefournisseurs = new ObservableCollection<mygroupeproduit>();
        /// <summary>
        /// Stays true until loadgrid runs, so Myviewid assignments made during construction do not
        /// broadcast "Myviewrefrech".
        /// </summary>
        bool _is_first = true;
        /// <summary>
        /// Gates both the view-list reload in Refresh and the "Myviewrefrech" broadcast in the
        /// Myviewid setter.
        /// </summary>
        bool refrechcolumns = true;
        bool _isloaded;
        bool disposedValue;
        #region Constructeur

        protected fretenueCollectionViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
            : base(
                unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(),
                x => x.fretenues, (query) => fretenue.GetInfo(query))
        {
            Classename = "fretenueCollectionView";
            this.RaisePropertyChanged(x => x.Classename);
            // Each read of Lookupviews queries the database again. A view flagged isdefault wins,
            // then one flagged standard. If neither exists, Myviewid stays 0.
            masterview masterViewDefault = Lookupviews?.Where(x => x.isdefault == true).FirstOrDefault();
            if (masterViewDefault != null) {
                Myviewid = masterViewDefault.masterviewid;
            }
            else {
                masterview myviewDefaut = Lookupviews?.Where(x => x.standard == true).FirstOrDefault();
                if (myviewDefaut != null) {
                    Myviewid = myviewDefaut.masterviewid;
                    this.RaisePropertyChanged(x => x.Myviewid);
                }
            }
            // reculachatid is a day count: 30 gives a start 30 days before now, and the filter
            // later trims it to midnight. Zero or a negative value gives January 1 of the current
            // year instead. datefin is left unset, so the range is open-ended.
            Myreculid = mydbinit.CurrentUser.userdroit.reculachatid;
            if (Myreculid > 0) {
                datedebut = DateTime.Now.AddDays(-Myreculid);
                this.RaisePropertyChanged(x => x.datedebut);
            }
            else {
                datedebut = new DateTime(DateTime.Now.Year, 1, 1);
                this.RaisePropertyChanged(x => x.datedebut);
            }
            // Builds the filter once during construction, so the first load is already limited by
            // datedebut.
            Valider();
        }

        protected override void OnEntitiesLoaded(IdepartmentContextUnitOfWork unitOfWork, IEnumerable<fretenue> entities) {
            base.OnEntitiesLoaded(unitOfWork, entities);
        }
        public string TypeGroupe { get; set; }
        public bool IsGroup { get; set; }
        public int TypefilterIndex { get; set; }

        ObservableCollection<user> _myusers;

        /// <summary>
        /// Loaded lazily with AsNoTracking on the first read. If the query throws, null is returned
        /// and _myusers stays null, so the next read tries again.
        /// </summary>
        public ObservableCollection<user> myusers {
            get {
                try {
                    if (_myusers == null) {
                        _myusers = new ObservableCollection<user>(mycontext.users.AsNoTracking());
                    }
                    return _myusers;
                }
                catch (Exception) {
                }
                return null;
            }
            set {
                _myusers = value;
                this.RaisePropertyChanged(x => x.myusers);
            }
        }

        public override void OnLoaded() {
            try {
                base.OnLoaded();
            }
            catch (Exception) { }
        }
        #endregion
        public ObservableCollection<mygroupeproduit> Listefournisseurs {
            get {
                try {
                    return _Listefournisseurs;
                }
                catch (Exception) { }
                return null;
            }
            set {
                _Listefournisseurs = value;
                this.RaisePropertyChanged(x => x.Listefournisseurs);
            }
        }
        mygroupeproduit mySelectedfournisseur;
        public mygroupeproduit Selectedfournisseur {
            get { return mySelectedfournisseur; }
            set {
                // Assigning the same reference does nothing. Setting null clears the selection
                // without refiltering, while any non-null supplier reruns Valider.
                if (mySelectedfournisseur == value)
                    return;
                mySelectedfournisseur = value;
                if (mySelectedfournisseur != null)
                    Valider();
                this.RaisePropertyChanged(x => x.Selectedfournisseur);

            }
        }
        protected override void OnInitializeInRuntime() {
            base.OnInitializeInRuntime();
            // Every freglement entity message, whatever the kind of change, reloads this list, so
            // rows follow changes made to freglement records elsewhere.
            Messenger.Default.Register<EntityMessage<freglement, long>>(this, (x) => {
                Refresh();
            });
        }

        /// <summary>
        /// New and Delete are overridden with empty bodies, so the base add and delete actions have
        /// no effect on this list.
        /// </summary>
        public override void New() {
        }

        public override void Edit(fretenue projectionEntity) {
            try {
                if (projectionEntity != null) {
                    // Opens the freglement the row points to, not the fretenue itself. If no
                    // freglement matches, no window is shown. The dialog is modal, and its Closed
                    // handler refreshes the list so edits appear.
                    freglement fr = mycontext.freglements.AsNoTracking().Where(x => x.freglementid == projectionEntity.freglementid).FirstOrDefault();
                    if (fr != null) {
                        Views.freglementwindow details = new Views.freglementwindow(fr) { Title = string.Format("Reglement Fournisseur {0}", projectionEntity.freglementid) };
                        details.Closed += Cc_Closed;
                        details.ShowDialog();
                    }
                }
            }
            catch (Exception ex) {
                DXMessageBox.Show(ex.Message);
            }
        }

        private void Cc_Closed(object sender, EventArgs e) {
            try {
                Refresh();
            }
            catch (Exception) {

            }
        }

        public override void Delete(fretenue projectionEntity) {
        }
        /// <summary>
        /// The current view id is saved before _view is replaced and then reassigned afterwards, so
        /// reloading the list keeps the selection. Once loadgrid has run, that reassignment also
        /// sends "Myviewrefrech".
        /// </summary>
        public override void Refresh() {
            base.Refresh();
            if (refrechcolumns) {
                int myviewid = Myviewid;
                _view = mydbinit.GetListMasterview("fretenueCollectionView", this.mycontext);
                this.RaisePropertyChanged(x => x.Lookupviews);
                Myviewid = myviewid;
                this.RaisePropertyChanged(x => x.Myviewid);
            }
        }
        public GridControl grid_detail { get; set; }
        int _Myviewid;
        public int Myviewid {
            get => _Myviewid;
            set {
                _Myviewid = value;
                this.RaisePropertyChanged(x => x.Myviewid);
                if (!_is_first && refrechcolumns) {
                    Messenger.Default.Send("Myviewrefrech");

                }
            }
        }

        masterview _Selectedview;
        public masterview Selectedview {
            get => _Selectedview;
            set {
                _Selectedview = value;
                this.RaisePropertyChanged(x => x.Selectedview);
            }
        }
        List<masterview> _view;
        /// <summary>
        /// The list is queried on every read. If it is empty and no masterviewclasse with this
        /// libelle exists, a separate context seeds the class and a public "Standard" view, then
        /// the list is read again. A failed seed is swallowed. If the class exists but has no
        /// views, an empty list is returned.
        /// </summary>
        public List<masterview> Lookupviews {
            get {
                try {
                    _view = mydbinit.GetListMasterview("fretenueCollectionView", this.mycontext);
                    if (!_view.Any()) {
                        if (mycontext.masterviewclasses.AsNoTracking().Where(x => x.libelle == "fretenueCollectionView").FirstOrDefault() == null) {
                            try {
                                using (var tmpcontext = new departmentContext()) {
                                    tmpcontext.masterviewclasses.Add(new masterviewclasse() { libelle = "fretenueCollectionView", tablename = "fretenue", titre = "Retenues Fournisseurs", isvisible = true });
                                    tmpcontext.masterviews.Add(new masterview() { classename = "fretenueCollectionView", libelle = "Standard", standard = true, ispublic = true });
                                    tmpcontext.SaveChanges();
                                }
                            }
                            catch (Exception) {

                            }
                            _view = mydbinit.GetListMasterview("fretenueCollectionView", this.mycontext);
                        }
                    }
                    return _view;
                }
                catch (Exception) { }
                return null;
            }
            set {
                _view = value;
                this.RaisePropertyChanged(x => x.Lookupviews);
            }
        }
        [Command]
        public void MyReset() {
            try {
                // Clearing both dates means the following Valider sets FilterExpression to null,
                // so every row becomes eligible again.
                datedebut = null;
                datefin = null;
                Tilestatus = "";
                if (Selectedetats != null) {
                    Selectedetats.Clear();
                }
                Tileetat = "";
                indexstatus = 0;
                Valider();

            }
            catch (Exception) { }

        }
        #region FilterTotalClient
        [Command]
        public void ValiderDate() {
            try {
                Valider();
            }
            catch (Exception ex) {
                DXMessageBox.Show(ex.Message);
            }
        }
        [Command]
        public void Valider() {
            try {
                // ISOPEN is set to false and announced before the filter is rebuilt.
                ISOPEN = false;
                this.RaisePropertyChanged(x=>x.ISOPEN);
                filterfretenue();
            }
            catch (Exception ex) {
                DXMessageBox.Show(ex.Message);
            }
        }
        [Command]
        public void FilterStatus(object obj) {
            try {
                if (obj == null) return;
                // For example, "2" sets indexstatus to 2 and Tilestatus to "Status : Acompte". An
                // unlisted number such as "7" sets indexstatus but leaves Tilestatus unchanged. A
                // non-numeric value throws in Convert, and the exception is swallowed before
                // Valider runs.
                indexstatus = Convert.ToInt32(obj);
                switch (obj.ToString()) {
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
            catch (Exception) { }

        }

        void filterfretenue()
        {
            try
            {
                // In group mode nothing changes until a supplier is chosen, so the previous
                // FilterExpression stays in force.
                if (IsGroup && Selectedfournisseur == null)
                    return;
                Expression<Func<fretenue, bool>> FillterDate = null;
                Expression<Func<fretenue, bool>> FilterBoncde = null;
                MycurrentFilterDate = "";
                var ci = System.Globalization.CultureInfo.CurrentCulture;
                if (datedebut.HasValue)
                {
                    if (datefin.HasValue)
                    {
                        // The lambdas read datedebut and datefin through the captured instance, so
                        // the values used are those present when the expression is evaluated. Both
                        // bounds are cut to midnight. If m.date carries a time of day, a row timed
                        // after midnight on the end day falls outside the range.
                        FillterDate = m => m.date >= Convert.ToDateTime(datedebut).Date && m.date <= Convert.ToDateTime(datefin).Date;
                        MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString() + " AU :" +
                                              Convert.ToDateTime(datefin).ToShortDateString();
                    }
                    else
                    {
                        FillterDate = m => m.date >= Convert.ToDateTime(datedebut).Date;
                        MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString();
                    }
                }
                else if (datefin.HasValue)
                {
                    FillterDate = m => m.date <= Convert.ToDateTime(datefin).Date;
                    MycurrentFilterDate = "Date  AU :" + Convert.ToDateTime(datefin).ToShortDateString();
                }

                Expression<Func<fretenue, bool>> ExpressionFilter = null;
                if (FilterBoncde != null && FillterDate != null)
                    ExpressionFilter = And(FillterDate, FilterBoncde);
                else if (FilterBoncde != null)
                    ExpressionFilter = FilterBoncde;
                else if (FillterDate != null)
                    ExpressionFilter = FillterDate;
                // Null when neither date is set, which removes any date restriction.
                FilterExpression = ExpressionFilter;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        
        #endregion
        /// <summary>
        /// Pushes freshly loaded Entities into the grid captured by loadgrid. Before loadgrid has
        /// run, grid_detail is null and this step is skipped.
        /// </summary>
        protected override void OnEntitiesAssigned(Func<fretenue> getSelectedEntityCallback) {
            base.OnEntitiesAssigned(getSelectedEntityCallback);
            try {
                if (grid_detail != null) {
                    grid_detail.ItemsSource = Entities;

                }
            }
            catch (Exception) {
            }
        }

        protected override void OnFilterExpressionChanged() {
            base.OnFilterExpressionChanged();
        }

        [Command]
        public virtual void loadgrid(object obj) {
            try {
                MyfirstSorting = true;
                if (obj != null && grid_detail == null) {
                    grid_detail = (GridControl)obj;
                    Affectcolumns(grid_detail, Myviewid, Classename);
                }
                _is_first = false;
            }
            catch (Exception ex) {
                DXMessageBox.Show(ex.Message);
            }
        }

        [Command]
        public void Print(string obj) {
            try {
                string MyPeriode = "";
                switch (obj) {
                    case "1":
                        if (SelectedEntity != null) {
                            mycalcul.PrintMyFretenue(mycontext.freglements.Where(x => x.freglementid == SelectedEntity.freglementid).FirstOrDefault());
                        }
                        break;
                    case "2":
                        if (datedebut != null)
                            MyPeriode = MyPeriode + "Periode DU : " + datedebut.Value.ToShortDateString();
                        if (datefin != null)
                            MyPeriode = MyPeriode + " AU : " + datefin.Value.ToShortDateString();
                        var t = grid_detail.VisibleItems;
                        var imports = new ObservableCollection<fretenue>((grid_detail.VisibleItems as ObservableCollection<object>).Select<object, fretenue>((x) => { return x as fretenue; }).ToList<fretenue>());
                        mycalcul.Printlistfretenue(imports, MyPeriode);
                        break;

                }

            }
            catch (Exception ex) {
                DXMessageBox.Show(ex.Message);
            }
        }
        #region IDisposable Support
        /// <summary>
        /// The first call with disposing true disposes the shared mycontext and sets it to null.
        /// Later calls do nothing, because disposedValue is already set.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (!disposedValue) {
                if (disposing) {
                    mycontext?.Dispose();
                    mycontext = null;

                }
                disposedValue = true;
            }
        }
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
