/*
 * Backs a grid of promotion codes (codesoldepromo) that is filtered by start date, and opens each
 * record in its own detail tab for creating or editing. Records are deleted through a separate
 * context. Saved grid layouts (masterview records) are listed per class name, with a default or
 * standard one chosen at construction. The constructor sets a start date from the current user's
 * rights and ends with Valider. Valider refreshes, rebuilds FilterExpression through
 * filtercodesoldepromo and then builds the filter caption. loadgrid captures the GridControl and
 * clears _is_first, and from then on changing the layout id broadcasts a "Myviewrefrech" message.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Input;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Grid;
using Microsoft.EntityFrameworkCore;
using Galvalia.Common;
using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using Galvalia.Views;

namespace Galvalia.ViewModels {
    /// <summary>
    /// The collection is keyed by int over the department unit of work, and IDisposable lets the
    /// owner release mycontext.
    /// </summary>
    public class codesoldepromoCollectionViewModel : CollectionViewModel<codesoldepromo, int, IdepartmentContextUnitOfWork>, IDisposable {
        /// <summary>
        /// This cache starts null and is filled on the first read of myusers.
        /// </summary>
        ObservableCollection<user> _myusers;
        bool _isloaded = false;
        /// <summary>
        /// Assigning a non-null value here re-runs the whole filter through Valider.
        /// </summary>
        mygroupeproduit mySelectedfournisseur;
        typefacture _SelectedTypefacture;
        ObservableCollection<typefacture> _ListeTypes;
        ObservableCollection<etatbl> _etats;


        /// <summary>
        /// Holds the id of the masterview layout currently applied to the grid columns.
        /// </summary>
        int _Myviewid;
        masterview _Selectedview;
        /// <summary>
        /// This cache of layouts is reloaded from the database on every read of Lookupviews and by
        /// Refresh.
        /// </summary>
        List<masterview> _view;

        /// <summary>
        /// ViewModelSource.Create builds the DevExpress POCO proxy, which turns the [Command]
        /// methods into commands. A null factory is passed on, and the constructor then falls back
        /// to UnitOfWorkSource.
        /// </summary>
        public static codesoldepromoCollectionViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null) {
            return ViewModelSource.Create(() => new codesoldepromoCollectionViewModel(unitOfWorkFactory));
        }
        public ICommand FilterCommand { get; set; }
        ObservableCollection<mygroupeproduit> _Listefournisseurs = new ObservableCollection<mygroupeproduit>();
        /// <summary>
        /// This flag stays true until loadgrid runs, so layout ids set during construction do not
        /// broadcast "Myviewrefrech" before a grid exists.
        /// </summary>
        bool _is_first = true;
        /// <summary>
        /// Gates both the layout reload in Refresh and the message sent from the Myviewid setter.
        /// </summary>
        bool refrechcolumns = true;
        /// <summary>
        /// The base class gets the codesoldepromos set as the entity source and
        /// codesoldepromo.GetInfo as the entity info.
        /// </summary>
        protected codesoldepromoCollectionViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
            : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.codesoldepromos,
                x => codesoldepromo.GetInfo(x)) {
            Classename = "codesoldepromoCollectionView";
            this.RaisePropertyChanged(x => x.Classename);
            // Reading Lookupviews can create the layout class and a "Standard" view on first use.
            // A view flagged isdefault wins, and a standard view is only the fallback.
            var defaultview = Lookupviews?.Where(x => x.isdefault == true).FirstOrDefault();
            if (defaultview != null) {
                Myviewid = defaultview.masterviewid;
            } else {
                var standardview = Lookupviews?.Where(x => x.standard == true).FirstOrDefault();
                if (standardview != null) {
                    Myviewid = standardview.masterviewid;
                    this.RaisePropertyChanged(x => x.Myviewid);
                }
            }
            // Myreculid is a look-back in days. For 30 the start date becomes now minus 30 days,
            // and for zero or less it becomes January 1 of the current year.
            Myafficheid = mydbinit.CurrentUser.userdroit.modeblid;
            Myreculid = mydbinit.CurrentUser.userdroit.reculachatid;
            if (Myreculid > 0) {
                datedebut = DateTime.Now.AddDays(-Myreculid);
                this.RaisePropertyChanged(x => x.datedebut);
            } else {
                datedebut = new DateTime(DateTime.Now.Year, 01, 01);
                this.RaisePropertyChanged(x => x.datedebut);
            }
            // Valider runs last, so the first FilterExpression already carries the start date
            // chosen above.
            Valider();
        }

        protected override void OnEntitiesLoaded(IdepartmentContextUnitOfWork unitOfWork, IEnumerable<codesoldepromo> entities) {
            base.OnEntitiesLoaded(unitOfWork, entities);
        }

        public string TypeGroupe { get; set; }
        public bool IsGroup { get; set; }
        public int TypefilterIndex { get; set; }
        public ObservableCollection<user> myusers {
            get {
                try {
                    if (_myusers == null) {
                        // Users are read without change tracking. If the query throws, the getter
                        // returns null and the field stays null, so the next read tries again.
                        _myusers = new ObservableCollection<user>(mycontext.users.AsNoTracking());
                    }
                    return _myusers;
                } catch (Exception) {
                }
                return null;
            }
            set {
                _myusers = value;
                this.RaisePropertyChanged(x => x.myusers);
            }
        }

        public override void OnLoaded() {
            // Any exception raised by the base load is swallowed, and the view opens anyway.
            try {
                base.OnLoaded();
            } catch (Exception) {
            }
        }
        public ObservableCollection<mygroupeproduit> Listefournisseurs {
            get {
                try {
                    return _Listefournisseurs;
                } catch (Exception) {
                }
                return null;
            }
            set {
                _Listefournisseurs = value;
                this.RaisePropertyChanged(x => x.Listefournisseurs);
            }
        }
        public mygroupeproduit Selectedfournisseur {
            get {
                return mySelectedfournisseur;
            }
            set {
                // The equality check stops a second reload when the same value is bound again.
                // Assigning null still raises the notification but does not re-filter.
                if (mySelectedfournisseur == value) {
                    return;
                }
                mySelectedfournisseur = value;
                if (mySelectedfournisseur != null) {
                    Valider();
                }
                this.RaisePropertyChanged(x => x.Selectedfournisseur);
            }
        }

        public typefacture SelectedTypefacture {
            get {
                return _SelectedTypefacture;
            }
            set {
                // This works like Selectedfournisseur: only a non-null new value triggers Valider,
                // and its libelle then appears in the filter caption.
                if (_SelectedTypefacture == value) {
                    return;
                }
                _SelectedTypefacture = value;
                if (_SelectedTypefacture != null) {
                    Valider();
                }
                this.RaisePropertyChanged(x => x.SelectedTypefacture);
            }
        }
        public ObservableCollection<typefacture> ListeTypes {
            get {
                try {
                    if (_ListeTypes == null) {
                        // The database types come first, and a synthetic "Tous" entry with id 0 is
                        // appended at the end of the list.
                        _ListeTypes = new ObservableCollection<typefacture>(mycontext.typefactures);
                        _ListeTypes.Add(new typefacture() { typefactureid = 0, libelle = "Tous", description = "" });
                    }
                    return _ListeTypes;
                } catch (Exception) {
                }
                return null;
            }
            set {
                _ListeTypes = value;
                this.RaisePropertyChanged(x => x.ListeTypes);
            }
        }
        public ObservableCollection<etatbl> etats {
            get {
                try {
                    if (_etats == null) {
                        // States are loaded once and kept until the setter replaces the
                        // collection.
                        _etats = new ObservableCollection<etatbl>(mycontext.etatbls);
                    }
                    return _etats;
                } catch (Exception) {
                }
                return null;
            }
            set {
                _etats = value;
                this.RaisePropertyChanged(x => x.etats);
            }
        }
        public string Tilefournisseur { get; set; }
        protected override void OnInitializeInRuntime() {
            base.OnInitializeInRuntime();
        }
        public override void New() {
            try {

                // The true flag and the fixed tab key "codesoldepromoView" mark the tab for an
                // unsaved record.
                DevAVDbViewModel.DefaultMenu.Adddetail(
                        new TabItem(
                            new codesoldepromoView(new codesoldepromo(), true,"codesoldepromoView"),
                            "Nouveau SoldePromo","codesoldepromoView"));

            } catch (Exception ex) {
                DXMessageBox.Show(ex.Message);
            }
        }
        public override void Edit(codesoldepromo projectionEntity) {
            try {

                // A null entity does nothing. Otherwise the tab key embeds codesoldepromoid, so
                // each record maps to its own tab; for id 12 the key is "codesoldepromoView12".
                if (projectionEntity != null) {
                    DevAVDbViewModel.DefaultMenu.Showdetail(
                 new TabItem(
                     new codesoldepromoView(projectionEntity, false, $"codesoldepromoView{projectionEntity.codesoldepromoid}"),
                     $"SoldePromos  {projectionEntity.libelle}",
                     $"codesoldepromoView{projectionEntity.codesoldepromoid}"));
                }

            } catch (Exception ex) {
                DXMessageBox.Show(ex.Message);
            }
        }
        public override void Delete(codesoldepromo projectionEntity) {
            try {
                if (projectionEntity == null)
                    return;
                // Only an explicit No answer aborts at this point.
                if (DXMessageBox.Show("Confirmation", Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No) {
                    return;
                }
                // A separate context performs the delete. A save error is shown and stops the
                // delete, so the list is notified and reloaded only after a successful delete.
                using (departmentContext ctx = new departmentContext()) {
                    try {
                        // Remove on a context that is not tracking the entity attaches it by key
                        // in the Deleted state, so SaveChanges issues the delete.
                        ctx.codesoldepromos.Remove(projectionEntity);
                        ctx.SaveChanges();
                    } catch (Exception e) {
                        DXMessageBox.Show(e.Message);
                        return;
                    }
                }
                OnEntityDeleted(projectionEntity.codesoldepromoid, projectionEntity);
                // Passing true forces the list to reload from the database after the deleted row
                // has been announced.
                LoadEntities(true);
            } catch (Exception ex) {
                DXMessageBox.Show(ex.Message);
            }
        }
        public override void Refresh() {
            // The layout list is re-read after the base refresh, and the previous layout id is put
            // back. Once loadgrid has run, this reassignment also sends "Myviewrefrech".
            base.Refresh();
            if (refrechcolumns) {
                var selectedmasterviewold = Myviewid;
                _view = mydbinit.GetListMasterview("codesoldepromoCollectionView", mycontext);
                this.RaisePropertyChanged(x => x.Lookupviews);
                Myviewid = selectedmasterviewold;
                this.RaisePropertyChanged(x => x.Myviewid);
            }
        }
        public GridControl grid_detail { get; set; }

        public int Myviewid {
            get {
                return _Myviewid;
            }
            // The setter always notifies. The message goes out only after loadgrid has cleared
            // _is_first and while refrechcolumns is true.
            set {
                _Myviewid = value;
                this.RaisePropertyChanged(x => x.Myviewid);
                if (!_is_first && refrechcolumns) {
                    Messenger.Default.Send<string>("Myviewrefrech");
                }
            }
        }
        public masterview Selectedview {
            get {
                return _Selectedview;
            }
            set {
                _Selectedview = value;
                this.RaisePropertyChanged(x => x.Selectedview);
            }

        }
        public List<masterview> Lookupviews {
            get {
                try {
                    // When no layout exists and the class record is missing, the class and a
                    // public "Standard" view are saved through a separate context. Save errors are
                    // swallowed, and the query is still repeated. Any other failure makes the
                    // getter return null, which is why the constructor reads it with ?.
                    _view = mydbinit.GetListMasterview("codesoldepromoCollectionView", mycontext);
                    if (!_view.Any()) {
                        if (mycontext.masterviewclasses.AsNoTracking().Where(x => x.libelle == "codesoldepromoCollectionView")?.FirstOrDefault() == null) {
                            try {
                                using (departmentContext ctx = new departmentContext()) {
                                    ctx.masterviewclasses.Add(new masterviewclasse() {
                                        libelle = "codesoldepromoCollectionView",
                                        tablename = "codesoldepromo",
                                        titre = "Promotions",
                                        isvisible = true
                                    });
                                    ctx.masterviews.Add(new masterview() { classename = "codesoldepromoCollectionView", libelle = "Standard", standard = true, ispublic = true });
                                    ctx.SaveChanges();
                                }
                            } catch (Exception) {
                            }
                            _view = mydbinit.GetListMasterview("codesoldepromoCollectionView", mycontext);
                        }
                    }
                    return _view;

                } catch (Exception) {
                }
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
                // Clearing both dates leaves filtercodesoldepromo with no criterion, so
                // FilterExpression becomes null and every record is shown.
                datedebut = null;
                datefin = null;
                Tilestatus = "";
                if (Selectedetats != null) {
                    Selectedetats.Clear();
                }
                Tileetat = "";
                indexstatus = 0;
                Valider();
            } catch (Exception) {
            }
        }

        [Command]
        public void ValiderDate() {
            try {
                Valider();
            } catch (Exception ex) {
                DXMessageBox.Show(ex.Message);
            }
        }
        [Command]
        public void Valider() {
            try {
                // The popup is closed first. Refresh then reloads data and layouts before the
                // filter is rebuilt.
                ISOPEN = false;
                this.RaisePropertyChanged(x => x.ISOPEN);
                Refresh();
                // This must run before the caption below, because it recomputes
                // MycurrentFilterDate.
                filtercodesoldepromo();
                if (SelectedTypefacture != null) {
                    Tilefiltre = "Filtre    Type : " + SelectedTypefacture.libelle + " " + Tilefournisseur + "    " + MycurrentFilterDate + "   " + Tileetat + "         " + Tilestatus;
                } else {
                    Tilefiltre = "Filtre     " + Tilefournisseur + "    " + MycurrentFilterDate + "   " + Tileetat + "         " + Tilestatus;
                }
                this.RaisePropertyChanged(x => x.Tilefiltre);
            } catch (Exception ex) {
                DXMessageBox.Show(ex.Message);
            }
        }
        [Command]
        public void FilterStatus(object obj) {
            try {
                if (obj == null) {
                    return;
                }
                // A non-numeric argument makes Convert.ToInt32 throw, and the catch then skips
                // both the label and Valider. Values other than 0 to 3 keep the previous status
                // label.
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
                }
                this.RaisePropertyChanged(x => x.Tilestatus);
                Valider();
            } catch (Exception) {
            }
        }
        private void filtercodesoldepromo() {
            try {
                // In group mode, no filter is built until a group is chosen, and the previous
                // FilterExpression stays in place.
                if (IsGroup && Selectedfournisseur == null) {
                    return;
                };
                Expression<Func<codesoldepromo, bool>> criteriadate = null;
                Expression<Func<codesoldepromo, bool>> filter = null;
                // The caption is reset on every call, so it stays empty when neither date is set.
                MycurrentFilterDate = "";
                List<int> Mycurrentetats = new List<int>();
                if (Selectedetats != null) {
                    foreach (etatbl et in Selectedetats) {
                        Mycurrentetats.Add(et.etatblid);
                    }
                }
                if (datedebut != null && datefin != null) {
                    // Both bounds compare date parts only and are inclusive, so a code starting
                    // on datefin at any hour is kept.
                    criteriadate = m => m.datedebut >= Convert.ToDateTime(datedebut).Date
                               && m.datedebut.Date <= Convert.ToDateTime(datefin).Date;
                    MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString() + " AU :" + Convert.ToDateTime(datefin).ToShortDateString();
                } else if (datedebut != null) {
                    // The lower bound compares the full timestamp with midnight of datedebut, so a
                    // start date set with a time of day, as the constructor does, still keeps the
                    // whole first day.
                    criteriadate = m => m.datedebut >= Convert.ToDateTime(datedebut).Date;
                    MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString();
                } else if (datefin != null) {
                    // With only datefin set, the caption reads "Date  AU :" followed by the short
                    // date.
                    criteriadate = m => m.datedebut.Date <= Convert.ToDateTime(datefin).Date;
                    MycurrentFilterDate = "Date  AU :" + Convert.ToDateTime(datefin).ToShortDateString();
                }

                Expression<Func<codesoldepromo, bool>> criteria = null;
                // filter is never assigned above, so in practice criteria is either the date
                // criterion or null.
                if (filter != null && criteriadate != null) {
                    criteria = And(criteriadate, filter);
                } else if (filter != null) {
                    criteria = filter;
                } else if (criteriadate != null) {
                    criteria = criteriadate;
                }

                // Assigning null here removes any filtering.
                FilterExpression = criteria;

            } catch (Exception ex) {
                DXMessageBox.Show(ex.Message);
            }
        }
        protected override void OnEntitiesAssigned(Func<codesoldepromo> getSelectedEntityCallback) {
            base.OnEntitiesAssigned(getSelectedEntityCallback);
            try {
                // The grid exists only after loadgrid has run, so early loads leave the data to
                // binding alone.
                if (grid_detail != null) {
                    grid_detail.ItemsSource = Entities;
                }
            } catch (Exception) {
            }
        }

        protected override void OnFilterExpressionChanged() {
            base.OnFilterExpressionChanged();
        }
        [Command]
        public virtual void loadgrid(object obj) {
            try {
                MyfirstSorting = true;
                // The grid is captured and its columns are laid out only once, for the current
                // Myviewid. _is_first is cleared even when obj is null.
                if (obj != null && grid_detail == null) {
                    grid_detail = (DevExpress.Xpf.Grid.GridControl)obj;
                    Affectcolumns(grid_detail, Myviewid, this.Classename);
                }
                _is_first = false;
            } catch (Exception ex) {
                DXMessageBox.Show(ex.Message);
            }
        }
        [Command]
        public void Print(string obj) {
            try {
                string filtre = "";
                switch (obj) {
                    case "0":
                        // Mode "0" needs a selected row and returns without action otherwise.
                        if (SelectedEntity == null) {
                            return;
                        }
                        break;
                    case "1":
                        if (datedebut != null)
                            filtre += "Periode DU : " + datedebut.Value.ToShortDateString();
                        if (datefin != null)
                            filtre += " AU : " + datefin.Value.ToShortDateString();
                        var mydata = grid_detail.VisibleItems;
                        ObservableCollection<codesoldepromo> prst2 = new ObservableCollection<codesoldepromo>((mydata as ObservableCollection<object>).Select(x => x as codesoldepromo).ToList());
                        break;
                }
            } catch (Exception ex) {
                DXMessageBox.Show(ex.Message);
            }
        }

        #region IDisposable Support
        private bool disposedValue;

        protected virtual void Dispose(bool disposing) {
            // disposedValue makes repeated calls harmless. mycontext is disposed and then nulled
            // only when disposing is true.
            if (!disposedValue) {
                if (disposing) {
                    mycontext?.Dispose();
                    mycontext = null;
                }
                disposedValue = true;
            }
        }
        public void Dispose() {
            // SuppressFinalize tells the runtime that no finalization work remains after an
            // explicit Dispose.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
