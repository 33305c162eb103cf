/*
 * Lists fdevis records in a grid and lets the user narrow them by date range, by selected etats
 * and by one optional grouping (supplier or month). The constructor picks a saved column layout,
 * sets a start date from the current user's rights and calls Valider. Valider runs filterfdevis,
 * which builds a LINQ predicate and hands it to the base class as FilterExpression. RemplirGroupe
 * fills Listefournisseurs with the entries for the chosen grouping, and picking an entry through
 * Selectedfournisseur runs Valider again. OnLoaded applies the user's default grouping once,
 * loadgrid captures the GridControl that the filter and column code later use, and New, Edit and
 * Delete open detail tabs or remove a record through a separate context.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Mvvm.DataAnnotations;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Galvalia.departmentContextDataModel;
using Galvalia.Common;
using Microsoft.EntityFrameworkCore;
using DevExpress.Xpf.Editors;
using DevExpress.Mvvm.DataModel;
using System.Windows;
using Galvalia.Model;
using System.Globalization;
using DevExpress.Xpf.Grid;
using Galvalia.Views;
using DevExpress.Utils;
using Microsoft.Win32;
using System.Data;
using System.IO;
using FastReport;
using Galvalia.Localization;

namespace Galvalia.ViewModels
{
    /// <summary>
    /// Collection view model over fdevis keyed by long, working through an
    /// IdepartmentContextUnitOfWork. It implements IDisposable so that Dispose can release
    /// mycontext.
    /// </summary>
    public class fdevisCollectionViewModel : Galvalia.Common.CollectionViewModel<Galvalia.Model.fdevis, long, Galvalia.departmentContextDataModel.IdepartmentContextUnitOfWork>, IDisposable
    {
        /// <summary>
        /// Cache for myusers; filled on the first successful read of that property.
        /// </summary>
        ObservableCollection<user> _myusers;
        /// <summary>
        /// False until OnLoaded has run once. It decides whether OnLoaded applies the user's
        /// default grouping or keeps the current selection.
        /// </summary>
        bool _isloaded;

        /// <summary>
        /// The constructor is protected, so instances come from here. ViewModelSource.Create builds
        /// the DevExpress POCO proxy, which turns the [Command] methods into bindable commands.
        /// </summary>
        public static fdevisCollectionViewModel Create(IUnitOfWorkFactory<Galvalia.departmentContextDataModel.IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        {
            return ViewModelSource.Create(() => new fdevisCollectionViewModel(unitOfWorkFactory));
        }
        public System.Windows.Input.ICommand FilterCommand { get; set; }
        /// <summary>
        /// Backing list for Listefournisseurs. Depending on TypeGroupe it holds rows from the
        /// fournisseurs table or one entry per month, each reduced to an id and a libelle.
        /// </summary>
        private ObservableCollection<Model.mygroupeproduit> _Listefournisseurs = new ObservableCollection<Galvalia.Model.mygroupeproduit>();
        /// <summary>
        /// A null factory falls back to UnitOfWorkSource.GetUnitOfWorkFactory(). Rows come from the
        /// fdeviss set, shaped by fdevis.GetdevisInfo.
        /// </summary>
        protected fdevisCollectionViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
            : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.fdeviss, query => fdevis.GetdevisInfo(query))
        {
            // Classename is passed to Affectcolumns in loadgrid. It matches the literal key that
            // Lookupviews passes to GetListMasterview.
            this.Classename = "fdevisCollectionView";
            this.RaisePropertyChanged(x => x.Classename);
            // Picks the first layout flagged isdefault, otherwise the first flagged standard. If
            // neither exists, Myviewid keeps 0. _is_first is still true here, so setting Myviewid
            // sends no Myviewrefrech message.
            var standardformat = Lookupviews?.Where(x => x.isdefault == true).FirstOrDefault();
            if (standardformat != null)
            {
                Myviewid = standardformat.masterviewid;
            }
            else
            {
                var standard = Lookupviews?.Where(x => x.standard == true).FirstOrDefault();
                if (standard != null)
                {
                    Myviewid = standard.masterviewid;
                    this.RaisePropertyChanged(x => x.Myviewid);
                }
            }

            // Myafficheid later selects the default grouping in OnLoaded. Myreculid is a number of
            // days to look back.
            Myafficheid = mydbinit.CurrentUser.userdroit.modedevisid;
            Myreculid = mydbinit.CurrentUser.userdroit.reculachatid;
            // Example: Myreculid 30 gives a datedebut 30 days before now. The time of day is
            // carried along, but filterfdevis compares only .Date. Zero or a negative value gives
            // January 1 of the current year.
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

            // Runs before any grid is attached and while IsGroup is still false, so only the date
            // predicate applies at this point.
            this.Valider();
        }

        protected override void OnEntitiesLoaded(IdepartmentContextUnitOfWork unitOfWork, IEnumerable<fdevis> entities)
        {
            base.OnEntitiesLoaded(unitOfWork, entities);

        }
        /// <summary>
        /// Holds one of "Tous", "Fournisseur", "Utilisateur", "Commercial" or "Mois".
        /// RemplirGroupe, filterfdevis and the column-visibility code all switch on it. Setting it
        /// raises no change notification on its own.
        /// </summary>
        public string TypeGroupe { get; set; }
        public Boolean IsGroup { get; set; }
        public int TypefilterIndex { get; set; }
        /// <summary>
        /// Loads users once, without change tracking. If the query throws, the getter returns null
        /// and leaves the cache empty, so the next read tries again.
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
                    return null;
                }
            }
            set
            {
                this._myusers = value;
                this.RaisePropertyChanged(x => x.myusers);
            }
        }
        /// <summary>
        /// obj is either a combo item from the view or a plain string, which is what OnLoaded and
        /// ValiderDate pass. Null is treated as "Tous".
        /// </summary>
        [Command]
        public void RemplirGroupe(object obj)
        {
            try
            {
                if (obj == null)
                {
                    TypeGroupe = "Tous";
                }
                else
                {
                    TypeGroupe = obj.ToString();
                }
                // A combo item's ToString carries a type prefix that ends in a non-breaking space
                // and a colon. Removing it leaves just the item text.
                TypeGroupe = TypeGroupe.Replace("DevExpress.Xpf.Editors.ComboBoxEditItem\u00A0: ", "");
                // No grouping: the filter is rebuilt without a group predicate and the entry list
                // is left as it was.
                if (obj == null || TypeGroupe == "Tous")
                {
                    IsGroup = false;
                    this.RaisePropertyChanged(x => x.IsGroup);
                    this.Valider();
                    return;
                }
                // Going through the setter clears the bound list and raises the change before the
                // case below rebuilds it.
                Listefournisseurs = new ObservableCollection<mygroupeproduit>();
                // The switch tests the stripped TypeGroupe, so a combo item and a plain string
                // match the same case.
                switch (TypeGroupe)
                {
                    case "Fournisseur":
                        // Collects the distinct fournisseurid values of records inside the current
                        // date range. A missing datedebut or datefin leaves that side of the range
                        // open. The matching suppliers are then listed by solde, highest first.
                        var distclt = (mycontext.fdeviss.AsNoTracking().Where(x => true && (datedebut.HasValue ? x.fdevisdate.Date >= datedebut : true) && (datefin.HasValue ? x.fdevisdate.Date <= datefin : true)).Select(x => x.fournisseurid)).Distinct().ToList();
                        if (distclt != null)
                        {
                            var myquery = mycontext.fournisseurs.AsNoTracking().Where(x => distclt.Contains(x.fournisseurid)).OrderByDescending(x => x.solde);
                            // Built into the backing field, so the change notification is raised
                            // once, after the loop.
                            _Listefournisseurs = new ObservableCollection<mygroupeproduit>();
                            foreach (var item in myquery)
                            {
                                _Listefournisseurs.Add(new mygroupeproduit() { id = item.fournisseurid, libelle = item.nom });
                            }
                        }
                        else
                        {
                            _Listefournisseurs.Clear();
                        }
                        this.RaisePropertyChanged(x => x.Listefournisseurs);
                        // A non-null first entry makes the Selectedfournisseur setter run Valider.
                        // Valider then runs again at the end of this method.
                        Selectedfournisseur = Listefournisseurs.FirstOrDefault();
                        break;
                    case "Mois":
                        // Groups the records in range by year and month. The id joins the year and
                        // the two-digit month; for example, month 7 of year YYYY gives YYYY07. The
                        // label is the current culture's month name followed by the year.
                        var mylist = (from x in mycontext.fdeviss.AsNoTracking().Where(x => true && (datedebut.HasValue ? x.fdevisdate.Date >= datedebut : true) && (datefin.HasValue ? x.fdevisdate.Date <= datefin : true))
                                      group x by new { x.fdevisdate.Year, x.fdevisdate.Month } into datesAvailable
                                      select new { moisannee = DateTimeFormatInfo.CurrentInfo.GetMonthName(datesAvailable.Key.Month) + " " + datesAvailable.Key.Year, id = Convert.ToInt32(datesAvailable.Key.Year.ToString() + "" + datesAvailable.Key.Month.ToString("00")) }).ToList();
                        if (mylist != null)
                        {
                            // Because the id is year then month, sorting by id also sorts the
                            // months in time order.
                            _Listefournisseurs = new ObservableCollection<mygroupeproduit>((from x in mylist
                                                                                            select new mygroupeproduit()
                                                                                            {
                                                                                                id = x.id,
                                                                                                libelle = x.moisannee
                                                                                            }).OrderBy(x => x.id));
                        }
                        else
                        {
                            _Listefournisseurs.Clear();
                        }
                        this.RaisePropertyChanged(x => x.Listefournisseurs);
                        // Prefers the entry for the current month. If no record falls in it, the
                        // earliest month is selected.
                        var moiscourant = Listefournisseurs.Where(x => x.id == Convert.ToInt32(DateTime.Now.Year.ToString() + "" + DateTime.Now.Month.ToString("00"))).FirstOrDefault();
                        if (moiscourant != null)
                        {
                            Selectedfournisseur = moiscourant;
                        }
                        else
                        {
                            Selectedfournisseur = Listefournisseurs.FirstOrDefault();
                        }
                        break;
                    // "Utilisateur", "Commercial" and any other text end here. They switch
                    // grouping off and rebuild the filter without a group predicate.
                    default:
                        IsGroup = false;
                        this.RaisePropertyChanged(x => x.IsGroup);
                        this.Valider();
                        return;
                }
                // Grouping is switched on only after the list and the selection have been set, so
                // filterfdevis sees both.
                IsGroup = true;
                this.RaisePropertyChanged(x => x.IsGroup);
                this.Valider();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// On the first call, applies the grouping mode stored in the user's rights. On later
        /// calls, keeps the current selection.
        /// </summary>
        public override void OnLoaded()
        {
            try
            {
                base.OnLoaded();
                // On the first load the saved selection is dropped, so the entry that
                // RemplirGroupe picks stands. On later loads it is restored below.
                var mysavegroup = Selectedfournisseur;
                if (!_isloaded)
                {
                    mysavegroup = null;
                }

                if (!_isloaded)
                {
                    _isloaded = true;
                    // If Myafficheid matches no modeaffichedevis value, TypeGroupe stays unset and
                    // RemplirGroupe treats it as "Tous".
                    if (Myafficheid == (int)modeaffichedevis.tous)
                    {
                        IsGroup = false;
                        TypeGroupe = "Tous";
                    }
                    else if (Myafficheid == (int)modeaffichedevis.Fournisseur)
                    {
                        IsGroup = true;
                        TypeGroupe = "Fournisseur";
                    }
                    else if (Myafficheid == (int)modeaffichedevis.user)
                    {
                        IsGroup = true;
                        TypeGroupe = "Utilisateur";
                    }
                    else if (Myafficheid == (int)modeaffichedevis.commercial)
                    {
                        IsGroup = true;
                        TypeGroupe = "Commercial";
                    }
                    else if (Myafficheid == (int)modeaffichedevis.mois)
                    {
                        IsGroup = true;
                        TypeGroupe = "Mois";
                    }
                    this.RaisePropertyChanged(x => x.TypeGroupe);
                    // RemplirGroupe sets IsGroup again from TypeGroupe, so it overrides the
                    // IsGroup values assigned above.
                    RemplirGroupe(TypeGroupe);
                    this.Valider();

                }
                if (mysavegroup != null)
                {
                    Selectedfournisseur = mysavegroup;
                }
                // A grouped list with no selection would make filterfdevis return early, so the
                // first entry is selected.
                if (IsGroup && Selectedfournisseur == null)
                {
                    Selectedfournisseur = Listefournisseurs.FirstOrDefault();
                }

            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Bound list of the entries for the current grouping. The setter replaces the whole
        /// collection and notifies.
        /// </summary>
        public ObservableCollection<Model.mygroupeproduit> Listefournisseurs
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
            {
                this._Listefournisseurs = value;
                this.RaisePropertyChanged(x => x.Listefournisseurs);
            }
        }
        Model.mygroupeproduit mySelectedfournisseur;
        /// <summary>
        /// Setting the value it already holds does nothing. Setting null stores it and notifies but
        /// does not rerun Valider, so the previous filter stays in place.
        /// </summary>
        public Model.mygroupeproduit Selectedfournisseur
        {
            get
            {
                return mySelectedfournisseur;
            }
            set
            {
                if (mySelectedfournisseur == value) return;
                mySelectedfournisseur = value;
                if (mySelectedfournisseur != null)
                {

                    Valider();
                }
                this.RaisePropertyChanged(x => x.Selectedfournisseur);
            }
        }

        private typefacture _SelectedTypefacture;
        /// <summary>
        /// Same pattern as Selectedfournisseur. A non-null choice reruns Valider, and its libelle
        /// is shown at the start of Tilefiltre.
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
                    Valider();
                this.RaisePropertyChanged(x => x.SelectedTypefacture);
            }
        }
        private ObservableCollection<typefacture> _ListeTypes;
        /// <summary>
        /// Loads typefactures once and appends an entry with id 0 and libelle "Tous", so that entry
        /// comes last in the list.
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
            {
                this._ListeTypes = value;
                this.RaisePropertyChanged(x => x.ListeTypes);
            }
        }

        private ObservableCollection<etatdevis> _etats;
        /// <summary>
        /// Loaded once from etatdeviss. filterfdevis compares the number of selected etats with
        /// this count to decide whether an etat predicate applies.
        /// </summary>
        public ObservableCollection<etatdevis> etats
        {
            get
            {
                try
                {
                    if (_etats == null)
                    {
                        _etats = new ObservableCollection<etatdevis>(mycontext.etatdeviss);
                    }
                    return _etats;
                }
                catch (Exception ex)
                {

                }
                return null;
            }
            set
            {
                this._etats = value;
                this.RaisePropertyChanged(x => x.etats);
            }
        }
        /// <summary>
        /// Text for the active group, written by filterfdevis and placed inside Tilefiltre.
        /// </summary>
        public string Tilefournisseur { get; set; }
        /// <summary>
        /// Whenever an EntityMessage for creglement is sent through the default Messenger, this
        /// list reloads through Refresh.
        /// </summary>
        protected override void OnInitializeInRuntime()
        {
            base.OnInitializeInRuntime();
            Messenger.Default.Register<EntityMessage<creglement, Int64>>(this, x => this.Refresh());
        }

        /// <summary>
        /// Opens an empty detail editor in a new tab. The editor has its own unit of work, and this
        /// view model is its parent. The tab key depends only on the current day.
        /// </summary>
        public override void New()
        {
            try
            {
                var info = new ViewModelInitInfo
                {
                    UnitOfWorkPolicy = UnitOfWorkPolicy.Individual,
                    UnitOfWorkFactory = null,
                    IsSharedTreeRoot = false
                };
                string myguid = "fdevisViewNew" + DateTime.Now.ToLongDateString();
                var viewModel = fdevisViewModel.Create(null, info, myguid);
                viewModel.ParentViewModel = this;
                var grdCurProd = new fdevisView() { DataContext = viewModel };
                DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(grdCurProd, "Nouveau Devis Achat", myguid, null));
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// The tab key is built from fdevisid, so the key identifies the record, while the title
        /// shows fdevisnumero. A null entity does nothing.
        /// </summary>
        public override void Edit(fdevis projectionEntity)
        {
            try
            {
                if (projectionEntity != null)
                {
                    var info = new ViewModelInitInfo
                    {
                        UnitOfWorkPolicy = UnitOfWorkPolicy.Individual,
                        PrimaryKey = projectionEntity.fdevisid,
                        UnitOfWorkFactory = null,
                        IsSharedTreeRoot = false
                    };
                    string myguid = string.Format("fdevis {0}", projectionEntity.fdevisid);
                    var viewModel = fdevisViewModel.Create(null, info, myguid);
                    viewModel.ParentViewModel = this;
                    var grdCurProd = new fdevisView() { DataContext = viewModel };
                    DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(grdCurProd, string.Format("Devis Achat {0}", projectionEntity.fdevisnumero), myguid, null));
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Null entities and entities with transfere set return without asking. Any other entity is
        /// deleted only after the user confirms.
        /// </summary>
        public override void Delete(fdevis projectionEntity)
        {
            try
            {

                if (projectionEntity == null)
                {
                    return;
                }
                if (projectionEntity.transfere == true)
                {
                    return;
                }

                if (DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
                    return;
                // Works in a fresh departmentContext rather than mycontext. In EF Core, Remove on
                // an entity this context does not track attaches it and marks it Deleted.
                using (var context = new Galvalia.Model.departmentContext())
                {
                    try
                    {
                        context.fdeviss.Remove(projectionEntity);
                        context.SaveChanges();
                    }
                    catch (Exception ex)
                    {
                        // Shows the inner exception when there is one, because EF Core wraps the
                        // database's error there. Returning stops the refresh below.
                        DXMessageBox.Show(ex.InnerException != null ? ex.InnerException.Message : ex.Message);
                        return;
                    }
                }
                // This step runs only when SaveChanges succeeded, because the inner catch returns
                // after showing the error.
                OnEntityDeleted(projectionEntity.fdevisid, projectionEntity);
                // Reloads the list so the removed record disappears from the grid.
                base.LoadEntities(true);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Guard that makes Dispose(bool) run its cleanup only once.
        /// </summary>
        bool disposedValue;

        /// <summary>
        /// When true, Refresh reloads the layout list and a change to Myviewid sends Myviewrefrech.
        /// </summary>
        private bool refrechcolumns = true;
        /// <summary>
        /// Keeps the layout selection across a refresh. The layout list is re-read, and the same
        /// Myviewid is assigned again so the view reapplies it.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();
            if (refrechcolumns == true)
            {
                var save = Myviewid;

                this._view = mydbinit.GetListMasterview("fdevisCollectionView", mycontext);
                this.RaisePropertyChanged(x => x.Lookupviews);
                // After loadgrid has run, this assignment sends Myviewrefrech through the
                // Messenger.
                Myviewid = save;
                this.RaisePropertyChanged(x => x.Myviewid);
            }

        }
        public GridControl grid_detail { get; set; }

        /// <summary>
        /// Id of the selected saved grid layout.
        /// </summary>
        private int _Myviewid;
        public int Myviewid
        {
            get
            {
                return _Myviewid;
            }
            // The message goes out only after loadgrid has set _is_first to false. Assignments
            // from the constructor therefore stay silent.
            set
            {
                this._Myviewid = value;
                this.RaisePropertyChanged(x => x.Myviewid);
                if (_is_first == false && refrechcolumns == true)
                {
                    Messenger.Default.Send<string>("Myviewrefrech");

                }
            }
        }
        /// <summary>
        /// Stays true until loadgrid first runs; it silences Myviewrefrech before then.
        /// </summary>
        bool _is_first = true;
        private masterview _Selectedview;
        public masterview Selectedview
        {
            get
            {
                return _Selectedview;
            }
            set
            {
                this._Selectedview = value;
                this.RaisePropertyChanged(x => x.Selectedview);
            }

        }

        /// <summary>
        /// Last layout list read by Lookupviews or Refresh.
        /// </summary>
        List<masterview> _view;
        public List<masterview> Lookupviews
        {
            // Queries GetListMasterview on every read, so each binding gets the current list.
            // Returns null if the query throws.
            get
            {
                try
                {
                    this._view = mydbinit.GetListMasterview("fdevisCollectionView", mycontext);
                    return this._view;
                }
                catch (Exception ex)
                {
                }
                return null;
            }
            set
            {
                this._view = value;
                this.RaisePropertyChanged(x => x.Lookupviews);
            }
        }

        /// <summary>
        /// Clears both dates, the status and the etat selection, then rebuilds the filter. The
        /// group list is not rebuilt, so its entries still reflect the earlier range.
        /// </summary>
        [Command]
        public void MyReset()
        {
            try
            {
                datedebut =  null;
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
        /// <summary>
        /// Called after the dates change. RemplirGroupe rebuilds the group entries for the new
        /// range and then runs Valider itself.
        /// </summary>
        [Command]
        public void ValiderDate()
        {
            try
            {
                RemplirGroupe(TypeGroupe);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Closes the filter popup, rebuilds the predicate and then updates the summary text.
        /// Valider is the single entry point that the setters and the commands use to reapply
        /// filters.
        /// </summary>
        [Command]
        public void Valider()
        {
            try
            {
                ISOPEN = false;
                this.RaisePropertyChanged(x => x.ISOPEN);

                this.filterfdevis();
                // Hides the column that matches the active grouping. With a supplier group, for
                // example, every remaining row has the same supplier.
                if (grid_detail != null)
                {
                    if (grid_detail.Columns.Where(x => x.FieldName == "fournisseur.nom").FirstOrDefault() != null)
                    {
                        grid_detail.Columns.Where(x => x.FieldName == "fournisseur.nom").FirstOrDefault().Visible = TypeGroupe != "Fournisseur";
                    }
                    if (grid_detail.Columns.Where(x => x.FieldName == "employee.name").FirstOrDefault() != null)
                    {
                        grid_detail.Columns.Where(x => x.FieldName == "employee.name").FirstOrDefault().Visible = TypeGroupe != "Commercial";
                    }
                    if (grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault() != null)
                    {
                        grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault().Visible = TypeGroupe != "Utilisateur";
                    }
                }
                // Summary line joining the type, the group, the date range, the etats and the
                // status text built by filterfdevis and FilterStatus.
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
        /// obj must convert to an int. Values 0 to 3 set the status text; any other number leaves
        /// that text unchanged but is still stored in indexstatus.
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


                // Stored before the switch, so filterfdevis sees the new index even when no case
                // matches.
                indexstatus = Convert.ToInt32(obj);
                switch (obj.ToString())
                {

                    case "0": // all
                        {
                            Tilestatus = "Status : Tous";
                        }
                        break;
                    case "1": //soldée
                        {
                            Tilestatus = "Status : Soldée";
                        }
                        break;

                    case "2": // sans paimenent
                        {
                            Tilestatus = "Status : Acompte";
                        }
                        break;

                    case "3": // non soldée
                        {
                            Tilestatus = "Status : Non Soldée";
                        }
                        break;
                }
                this.RaisePropertyChanged(x => x.Tilestatus);
                Valider();

            }
            catch (System.Exception ex)
            {
            }
        }
        /// <summary>
        /// Builds the FilterExpression from three optional parts: etats with status, dates, and
        /// group. Each part is joined to the others with And.
        /// </summary>
        void filterfdevis()
        {
            try
            {
                // Grouped with nothing selected: FilterExpression is left unchanged.
                if (IsGroup == true && Selectedfournisseur == null)
                {
                    return;
                }
                System.Linq.Expressions.Expression<Func<fdevis, bool>> expr1 = null;
                System.Linq.Expressions.Expression<Func<fdevis, bool>> expr2 = null;
                MycurrentFilterDate = "";
                var culture = CultureInfo.CurrentCulture;
                List<int> distetatid = new List<int>();
                if (Selectedetats != null)
                {
                    foreach (etatdevis item in Selectedetats)
                    {
                        distetatid.Add(item.etatdevisid);
                    }
                }
                bool isetat = true;
                // Selecting no etat or every etat means no restriction. Example: with 4 etats,
                // choosing 2 filters on those 2, while choosing all 4 adds no etat predicate.
                if (distetatid.Count == 0 || distetatid.Count == etats.Count)
                {
                    isetat = false;
                }
                if (isetat)
                {
                    Tileetat = "Etat :";
                    foreach (var item in etats.Where(x => distetatid.Contains(x.etatdevisid)))
                    {
                        Tileetat = Tileetat + " " + item.libelle;
                    }
                    this.RaisePropertyChanged(x => x.Tileetat);
                }
                else
                {
                    Tileetat = "";
                    this.RaisePropertyChanged(x => x.Tileetat);
                }

                // Cases 0 to 3 all assign the same etat predicate. Any other indexstatus leaves
                // expr2 null.
                switch (indexstatus)
                {
                    case 0: // all
                        {

                            expr2 = m => isetat ? (distetatid.Contains(m.etatdevisid)) : true;
                        }

                        break;
                    case 1: //soldée
                        {
                            expr2 = m => isetat ? (distetatid.Contains(m.etatdevisid)) : true;
                        }
                        break;

                    case 2: // sans paimenent
                        {
                            expr2 = m => isetat ? (distetatid.Contains(m.etatdevisid)) : true;
                        }
                        break;
                    case 3: // non soldée
                        {
                            expr2 = m => isetat ? (distetatid.Contains(m.etatdevisid)) : true;
                        }
                        break;
                }
                // Both bounds are compared on .Date, so the range includes the whole first and
                // last day. A datedebut at 14:30 still includes that morning.
                if (datedebut.HasValue)
                {
                    if (datefin.HasValue)
                    {
                        expr1 = (m => m.fdevisdate.Date >= Convert.ToDateTime(datedebut).Date && m.fdevisdate.Date <= Convert.ToDateTime(datefin).Date);
                        MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString() + " AU :" + Convert.ToDateTime(datefin).ToShortDateString();
                    }
                    else
                    {
                        expr1 = (m => m.fdevisdate.Date >= Convert.ToDateTime(datedebut).Date);
                        MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString();
                    }
                }
                else
                {
                    if (datefin.HasValue)
                    {
                        expr1 = (m => m.fdevisdate.Date <= Convert.ToDateTime(datefin).Date);
                        MycurrentFilterDate = "Date  AU :" + Convert.ToDateTime(datefin).ToShortDateString();
                    }
                }

                System.Linq.Expressions.Expression<Func<fdevis, bool>> expr = null;
                // Combines whichever of the date and etat predicates exist. If neither exists,
                // expr stays null.
                if (expr2 != null && expr1 != null)
                {
                    expr = Galvalia.Common.CollectionViewModel<Galvalia.Model.fdevis, Galvalia.Model.fdevis, Int64, Galvalia.departmentContextDataModel.IdepartmentContextUnitOfWork>.And<fdevis>(expr1, expr2);
                }
                else
                {
                    if (expr2 != null)
                    {
                        expr = expr2;
                    }
                    else
                    {
                        if (expr1 != null)
                        {
                            expr = expr1;
                        }
                    }
                }
                System.Linq.Expressions.Expression<Func<fdevis, bool>> expr0 = null;
                Tilefournisseur = "";
                // The group predicate is joined onto expr. Tilefournisseur records which group is
                // active.
                if (IsGroup == true)
                {
                    switch (TypeGroupe)
                    {
                        case "Fournisseur":
                            Tilefournisseur = "fournisseur :" + Selectedfournisseur.libelle;
                            // The selected id is copied first, so the predicate keeps that id when
                            // the query runs.
                            var selectedfournisseurid = Selectedfournisseur.id;
                            expr0 = m => m.fournisseurid == selectedfournisseurid;
                            expr = Galvalia.Common.CollectionViewModel<Galvalia.Model.fdevis, Galvalia.Model.fdevis, Int64, Galvalia.departmentContextDataModel.IdepartmentContextUnitOfWork>.And<fdevis>(expr, expr0);
                            break;
                        case "Utilisateur":
                            Tilefournisseur = "User :" + Selectedfournisseur.libelle;
                            // This lambda reads Selectedfournisseur through the instance when the
                            // query runs. An id of 0 or less selects records whose userid is null.
                            expr0 = m => Selectedfournisseur.id > 0 ? m.userid == Selectedfournisseur.id : m.userid == null;
                            expr = Galvalia.Common.CollectionViewModel<Galvalia.Model.fdevis, Galvalia.Model.fdevis, Int64, Galvalia.departmentContextDataModel.IdepartmentContextUnitOfWork>.And<fdevis>(expr, expr0);
                            break;
                        // Splits the month id back apart: characters 0 to 3 are the year and
                        // characters 4 and 5 are the month. For example, YYYY07 gives month 7.
                        case "Mois":
                            int annee = 222;
                            int mois = 44;
                            string kk = Selectedfournisseur.id.ToString();
                            annee = Convert.ToInt32(kk.Substring(0, 4));
                            mois = Convert.ToInt32(kk.Substring(4, 2));
                            Tilefournisseur = "Mois :" + Selectedfournisseur.libelle;
                            expr0 = m => m.fdevisdate.Year == annee && m.fdevisdate.Month == mois;
                            expr = Galvalia.Common.CollectionViewModel<Galvalia.Model.fdevis, Galvalia.Model.fdevis, Int64, Galvalia.departmentContextDataModel.IdepartmentContextUnitOfWork>.And<fdevis>(expr, expr0);
                            break;
                    }
                }
                this.RaisePropertyChanged(x => x.Tilefournisseur);
                // Passes the finished predicate, possibly null, to the base collection view model.
                this.FilterExpression = expr;
            }
            catch (System.Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// After each assignment of Entities, points the captured grid at the new collection so
        /// that it shows the filtered set.
        /// </summary>
        protected override void OnEntitiesAssigned(Func<fdevis> getSelectedEntityCallback)
        {
            base.OnEntitiesAssigned(getSelectedEntityCallback);
            try
            {
                if (grid_detail != null)
                {
                    grid_detail.ItemsSource = Entities;
                }
            }
            catch (Exception ex)
            {

            }
        }
        protected override void OnFilterExpressionChanged()
        {
            base.OnFilterExpressionChanged();
        }
        /// <summary>
        /// Called by the view with its GridControl. Only the first non-null grid is kept, and it
        /// gets the saved column layout for Myviewid. Setting _is_first afterwards lets later
        /// Myviewid changes notify the view.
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
                    if (grid_detail != null)
                    {
                        if (grid_detail.Columns.Where(x => x.FieldName == "fournisseur.nom").FirstOrDefault() != null)
                        {
                            grid_detail.Columns.Where(x => x.FieldName == "fournisseur.nom").FirstOrDefault().Visible = TypeGroupe != "Fournisseur";
                        }
                        if (grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault() != null)
                        {
                            grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault().Visible = TypeGroupe != "Utilisateur";
                        }
                    }
                }
                _is_first = false;
            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// "0" needs a selected record. "1" builds the period text from the dates and copies the
        /// grid's visible rows, cast to fdevis, into a new collection.
        /// </summary>
        [Command]
        public void Print(string obj)
        {
            try
            {
                string tabfilter = "";
                switch (obj)
                {
                    case "0":
                        if (this.SelectedEntity == null) return;
                        break;
                    case "1": // list

                        if (datedebut.HasValue)
                        {
                            tabfilter += "Periode DU : " + datedebut.Value.ToShortDateString();
                        }
                        if (datefin.HasValue)
                        {
                            tabfilter += " AU : " + datefin.Value.ToShortDateString();
                        }
                        var list = grid_detail.VisibleItems;

                        ObservableCollection<Galvalia.Model.fdevis> collectionready = new System.Collections.ObjectModel.ObservableCollection<fdevis>(((list as System.Collections.ObjectModel.ObservableCollection<object>).Select(x => x as fdevis).ToList()));
                        break;

                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Standard dispose pattern: the shared context is disposed and set to null once. There is
        /// no finalizer, so nothing runs when disposing is false.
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
        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Same effect as the handler registered in OnInitializeInRuntime: it reloads the list
        /// through Refresh.
        /// </summary>
        private void RefreshOnReglement(EntityMessage<creglement, Int64> x)
        {
            this.Refresh();
        }
    }
}
