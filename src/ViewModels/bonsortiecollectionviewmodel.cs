/*
 * Drives a filterable list of bonsortie records over a department unit of work. It opens detail
 * tabs to create or edit a record, and deletes rows itself through a fresh departmentContext. The
 * constructor picks the starting saved grid view, sets the start date from the current user's
 * rights and calls Valider. Valider is the one path that rebuilds FilterExpression through
 * filterbonsortie and refreshes the Tilefiltre caption; the supplier and type setters,
 * FilterStatus, ValiderDate and MyReset all lead into it. The grid control arrives through
 * loadgrid, which stores it in grid_detail, applies the columns for Myviewid and clears _is_first
 * so that later view changes broadcast a refresh message; OnEntitiesAssigned and Print then read
 * that grid.
 */
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Mvvm.DataAnnotations;
using Galvalia.Common;
using Galvalia.Model;
using Galvalia.Views;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.Collections.ObjectModel;
using Galvalia.departmentContextDataModel;
using System.Windows.Input;
using System.Windows;
using System.Windows.Forms;
using DevExpress.Xpf.Grid;
using Microsoft.EntityFrameworkCore;
using Galvalia.Localization;

namespace Galvalia.ViewModels
{
    /// <summary>
    /// This is a generated class which represents the bonsortieCollectionViewModel view model POCO class.
    /// You can customize this view model as needed: https://msdn.microsoft.com/en-us/library/dn630229.aspx
    /// </summary>
    public class bonsortieCollectionViewModel : Galvalia.Common.CollectionViewModel<Galvalia.Model.bonsortie, System.Int64, Galvalia.departmentContextDataModel.IdepartmentContextUnitOfWork>, IDisposable
    {
        /// <summary>
        /// Cache behind myusers, filled on first read of that property.
        /// </summary>
        ObservableCollection<Galvalia.Model.user> _myusers;
        public ICommand FilterCommand { get; set; }
        bool _isloaded = false;
        /// <summary>
        /// Starts as an empty collection, so Listefournisseurs returns a non-null list until a
        /// caller assigns another one.
        /// </summary>
        ObservableCollection<Galvalia.Model.mygroupeproduit> _Listefournisseurs = new ObservableCollection<Galvalia.Model.mygroupeproduit>();
        Galvalia.Model.mygroupeproduit mySelectedfournisseur;
        /// <summary>
        /// Passing no factory leaves unitOfWorkFactory null, and the constructor then falls back to
        /// UnitOfWorkSource.GetUnitOfWorkFactory().
        /// </summary>
        public static bonsortieCollectionViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        {
            return ViewModelSource.Create(() => new bonsortieCollectionViewModel(unitOfWorkFactory));
        }
        /// <summary>
        /// Stays true until loadgrid runs. While it is true, the Myviewid setter sends no
        /// "Myviewrefrech" message, so the view chosen in the constructor does not ask for a
        /// refresh before any grid exists.
        /// </summary>
        bool _is_first = true;
        /// <summary>
        /// Initializes a new instance of the bonsortieCollectionViewModel class.
        /// This constructor is declared protected to avoid an undesired instantiation via reflection (use the <see cref="Create"/> method instead).
        /// </summary>
        protected bonsortieCollectionViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
            : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.bonsorties, query => bonsortie.GetbonsortieInfo(query))
        {
            // Classename is set before the views are looked up; loadgrid later passes it to
            // Affectcolumns together with Myviewid.
            Classename = "bonsortieCollectionView";
            this.RaisePropertyChanged(x => x.Classename);
            // Each read of Lookupviews queries the saved views again, so when no default view
            // exists the list is fetched twice. A default view takes priority over a standard one;
            // if neither exists, Myviewid keeps its initial 0.
            var defaultview = Lookupviews?.Where(x => x.isdefault).FirstOrDefault();
            if (defaultview != null)
            {
                Myviewid = defaultview.masterviewid;
            }
            else
            {
                var standardview = Lookupviews?.Where(x => x.standard).FirstOrDefault();
                if (standardview != null)
                {
                    Myviewid = standardview.masterviewid;
                    this.RaisePropertyChanged(x => x.Myviewid);
                }
            }
            // Both values come from the current user's rights; Myreculid is used below as a number
            // of days to look back.
            Myafficheid = mydbinit.CurrentUser.userdroit.modeblid;
            Myreculid = mydbinit.CurrentUser.userdroit.reculachatid;
            // Example: with Myreculid 30, datedebut becomes now minus 30 days, including the time
            // of day, which the filter later drops through .Date. With 0 or less, the start is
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
            // Builds the first FilterExpression and caption from the dates as they stand after the
            // constructor runs.
            Valider();
        }
        protected override void OnEntitiesLoaded(IdepartmentContextUnitOfWork unitOfWork, System.Collections.Generic.IEnumerable<bonsortie> entities)
        {
            base.OnEntitiesLoaded(unitOfWork, entities);
        }
        public string TypeGroupe { get; set; }
        public bool IsGroup { get; set; }
        public int TypefilterIndex { get; set; }
        /// <summary>
        /// Loads every user without tracking on first read. If loading throws, the getter returns
        /// null and leaves _myusers null, so the next read tries again.
        /// </summary>
        public ObservableCollection<Galvalia.Model.user> myusers
        {
            get
            {
                try
                {
                    if (_myusers == null)
                    {
                        // AsNoTracking means mycontext does not track these user objects, so
                        // changes made to them are not picked up by a save on that context.
                        _myusers = new ObservableCollection<Galvalia.Model.user>(mycontext.users.AsNoTracking());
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
        /// <summary>
        /// Any exception from the base OnLoaded is swallowed here, so loading failures do not reach
        /// the caller.
        /// </summary>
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
        public ObservableCollection<Galvalia.Model.mygroupeproduit> Listefournisseurs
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


        /// <summary>
        /// Assigning the same reference does nothing. A non-null value reruns Valider before the
        /// change notification fires, while null only notifies. filterbonsortie returns early when
        /// IsGroup is true and this is null.
        /// </summary>
        public Galvalia.Model.mygroupeproduit Selectedfournisseur
        {
            get
            {
                return mySelectedfournisseur;
            }
            set
            {
                if (mySelectedfournisseur == value)
                {
                    return;
                }

                mySelectedfournisseur = value;
                if (mySelectedfournisseur != null)
                {
                    Valider();
                }
                this.RaisePropertyChanged(x => x.Selectedfournisseur);
            }
        }

        Galvalia.Model.typefacture _SelectedTypefacture;
        /// <summary>
        /// Same pattern as Selectedfournisseur. filterbonsortie does not read this value; it only
        /// changes the "Type :" part of the caption built in Valider.
        /// </summary>
        public Galvalia.Model.typefacture SelectedTypefacture
        {
            get
            {
                return _SelectedTypefacture;
            }
            set
            {
                if (_SelectedTypefacture == value)
                {
                    return;
                }

                _SelectedTypefacture = value;
                if (_SelectedTypefacture != null)
                {
                    Valider();
                }
                this.RaisePropertyChanged(x => x.SelectedTypefacture);
            }
        }
        ObservableCollection<Galvalia.Model.typefacture> _ListeTypes;
        public ObservableCollection<Galvalia.Model.typefacture> ListeTypes
        {
            get
            {
                try
                {
                    if (_ListeTypes == null)
                    {
                        // The "Tous" entry with typefactureid 0 is appended after the database
                        // rows and exists only in this in-memory list, not in the context.
                        _ListeTypes = new ObservableCollection<Galvalia.Model.typefacture>(mycontext.typefactures);
                        _ListeTypes.Add(new Model.typefacture() { typefactureid = 0, libelle = "Tous", description = "" });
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

        ObservableCollection<Galvalia.Model.etatbl> _etats;
        /// <summary>
        /// Lazily loads the etatbl rows that feed Selectedetats; on failure it returns null and
        /// retries on the next read.
        /// </summary>
        public ObservableCollection<Galvalia.Model.etatbl> etats
        {
            get
            {
                try
                {
                    if (_etats == null)
                    {
                        _etats = new ObservableCollection<Galvalia.Model.etatbl>(mycontext.etatbls);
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

        /// <summary>
        /// Caption fragment that Valider concatenates into Tilefiltre as it stands; a null value
        /// adds nothing to the string.
        /// </summary>
        public string Tilefournisseur { get; set; }
        /// <summary>
        /// Performs the necessary actions after the ViewModel is initialized in runtime.
        /// </summary>
        protected override void OnInitializeInRuntime()
        {
            base.OnInitializeInRuntime();
            // Any EntityMessage about a creglement, sent anywhere through the default messenger,
            // triggers a full Refresh of this list.
            Messenger.Default.Register<EntityMessage<creglement, long>>(this, x => { Refresh(); });
        }
        public override void New()
        {
            try
            {
                // A null PrimaryKey marks the detail view model as one for a new record, unlike
                // the info built in Edit.
                var info = new ViewModelInitInfo()
                {
                    UnitOfWorkPolicy = 0,
                    UnitOfWorkFactory = null,
                    PrimaryKey = null,
                    IsSharedTreeRoot = false,
                };
                // ToLongDateString has no time part, so two New calls on the same day produce the
                // same pagetitle.
                string pagetitle = "bonsortieViewNew" + DateTime.Now.ToLongDateString();
                bonsortieViewModel model = bonsortieViewModel.Create(null, info, pagetitle, 0, 0);
                model.ParentViewModel = this;
                // The mydbinit.saisiegridrow flag chooses the view: bonsortiewindowView, which
                // also receives the model in its constructor, or bonsortieView. Both are opened as
                // an added tab through Adddetail.
                if (mydbinit.saisiegridrow)
                    DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new bonsortiewindowView(model)
                    {
                        DataContext = model
                    }, "Nouveau Bon Sortie", pagetitle));
                else
                    DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new bonsortieView()
                    {
                        DataContext = model
                    }, "Nouveau Bon Sortie", pagetitle));
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// A null entity opens nothing. The detail tab goes through Showdetail, and its pagetitle
        /// is built from the record id while the visible caption uses bonsortienumero.
        /// </summary>
        public override void Edit(bonsortie projectionEntity)
        {
            try
            {
                if (projectionEntity != null)
                {
                    var info = new ViewModelInitInfo()
                    {
                        UnitOfWorkPolicy = 0,
                        PrimaryKey = projectionEntity.bonsortieid,
                        UnitOfWorkFactory = null,
                        IsSharedTreeRoot = false,
                    };
                    string pagetitle = $"bonsortie {projectionEntity.bonsortieid}";
                    bonsortieViewModel model = bonsortieViewModel.Create(null, info, pagetitle, 0, 0);

                    model.ParentViewModel = this;
                    if (mydbinit.saisiegridrow)
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new bonsortiewindowView(model)
                        {
                            DataContext = model
                        }, $"Bonsortie {projectionEntity.bonsortienumero}", pagetitle));
                    else
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new bonsortieView()
                        {
                            DataContext = model
                        }, $"Bon Sortie {projectionEntity.bonsortienumero}", pagetitle));
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Only an explicit No cancels. Removal runs in a short-lived departmentContext that is not
        /// the list's unit of work. In EF Core, Remove on an entity that context does not yet track
        /// attaches it and marks it Deleted, so SaveChanges issues the delete.
        /// </summary>
        public override void Delete(Galvalia.Model.bonsortie projectionEntity)
        {
            try
            {
                if (projectionEntity == null)
                    return;
                if (DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
                    return;
                using (departmentContext ctx = new departmentContext())
                {
                    try
                    {
                        ctx.bonsorties.Remove(projectionEntity);
                        ctx.SaveChanges();
                    }
                    catch (Exception e)
                    {
                        // A failed save shows the error and returns before OnEntityDeleted, so the
                        // list is neither notified nor reloaded.
                        DXMessageBox.Show(e.Message);
                        return;
                    }
                }
                // Notification comes first, then LoadEntities(true) reloads the collection so the
                // deleted row leaves the grid.
                OnEntityDeleted(projectionEntity.bonsortieid, projectionEntity);
                LoadEntities(true);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// After the base refresh, and when refrechcolumns is true, it reloads the saved view list
        /// and puts the previous Myviewid back.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();
            if (refrechcolumns)
            {
                var old_viewid = Myviewid;
                _view = mydbinit.GetListMasterview("bonsortieCollectionView", mycontext);
                this.RaisePropertyChanged(x => x.Lookupviews);
                // Restores the chosen view so that reloading the list does not lose it. Once
                // loadgrid has run, the Myviewid setter then also sends "Myviewrefrech".
                Myviewid = old_viewid;
                this.RaisePropertyChanged(x => x.Myviewid);
            }
        }
        /// <summary>
        /// Set by loadgrid from the command parameter; OnEntitiesAssigned and Print use it.
        /// </summary>
        public DevExpress.Xpf.Grid.GridControl grid_detail { get; set; }
        private int _Myviewid;
        public int Myviewid
        {
            get
            {
                return _Myviewid;
            }
            // Always raises a change notification. After loadgrid has cleared _is_first, and while
            // refrechcolumns is true, it also broadcasts the string "Myviewrefrech" on the default
            // messenger to any string-message listeners.
            set
            {
                _Myviewid = value;
                this.RaisePropertyChanged(x => x.Myviewid);
                if (!_is_first && refrechcolumns)
                    Messenger.Default.Send("Myviewrefrech");
            }
        }

        private Galvalia.Model.masterview _Selectedview;
        public Galvalia.Model.masterview Selectedview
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
        List<Galvalia.Model.masterview> _view;
        /// <summary>
        /// The getter queries again and overwrites _view on every read, so a value given to the
        /// setter only lasts until the next read. On an exception it returns null, which is why the
        /// constructor reads it with ?.
        /// </summary>
        public List<Galvalia.Model.masterview> Lookupviews
        {
            get
            {
                try
                {
                    _view = mydbinit.GetListMasterview("bonsortieCollectionView", mycontext);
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
        /// Clears both dates, the selected states and the status, then refilters. It does not touch
        /// Selectedfournisseur, SelectedTypefacture or Tilefournisseur, so those parts stay in the
        /// caption.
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
        /// Sets ISOPEN to false and notifies before filtering. The caption is then rebuilt from the
        /// fragments that filterbonsortie and the other commands left behind.
        /// </summary>
        [Command]
        public void Valider()
        {
            try
            {
                ISOPEN = false;
                this.RaisePropertyChanged(x => x.ISOPEN);
                filterbonsortie();
                // Example: with type libelle "Tous", Tilefournisseur null and both dates set, the
                // caption reads "Filtre    Type : Tous " followed by the "Date  DU :… AU :…" text,
                // then the state and status fragments.
                if (SelectedTypefacture != null)
                    Tilefiltre = "Filtre    Type : " + SelectedTypefacture.libelle + " " + Tilefournisseur + "    " + MycurrentFilterDate + "   " + Tileetat + "         " + Tilestatus;
                else
                    Tilefiltre = "Filtre     " + Tilefournisseur + "    " + MycurrentFilterDate + "   " + Tileetat + "         " + Tilestatus;
                this.RaisePropertyChanged(x => x.Tilefiltre);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }


        }
        /// <summary>
        /// Convert.ToInt32 runs first, so a non-numeric parameter throws and is swallowed before
        /// anything changes. A number outside 0 to 3 still updates indexstatus but leaves the old
        /// Tilestatus text.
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
        /// When IsGroup is true and no supplier is chosen, it returns before touching anything, so
        /// the previous FilterExpression and MycurrentFilterDate stay in place.
        /// </summary>
        private void filterbonsortie()
        {
            try
            {
                if (IsGroup && Selectedfournisseur == null)
                {
                    return;
                }
                System.Linq.Expressions.Expression<Func<bonsortie, bool>> criteriadate = null;
                System.Linq.Expressions.Expression<Func<bonsortie, bool>> criteriaclient = null;
                // Reset so that the caption drops the date part when neither date is set.
                MycurrentFilterDate = "";

                var cultureInfo = CultureInfo.CurrentCulture;
                var idetats = new List<int>();
                System.Linq.Expressions.Expression<Func<bonsortie, bool>> lastexpression;
                #region etats
                if (Selectedetats != null)
                {
                    foreach (etatbl item in Selectedetats)
                    {
                        idetats.Add(item.etatblid);
                    }
                }
                #endregion
                #region date
                // The lambdas read the datedebut and datefin fields through this when the
                // expression is evaluated, not when it is built. Both sides compare .Date, so with
                // a start on the 5th at 14:30 and an end on the 10th, a row dated the 10th at
                // 18:00 passes.
                if (datedebut != null && datefin != null)
                {
                    criteriadate = (m) => m.bonsortiedate.Date >= Convert.ToDateTime(datedebut).Date && m.bonsortiedate.Date <= Convert.ToDateTime(datefin).Date;
                    MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString() + " AU :" + Convert.ToDateTime(datefin).ToShortDateString();
                }
                else if (datedebut != null)
                {
                    criteriadate = (m) => m.bonsortiedate.Date >= Convert.ToDateTime(datedebut).Date;
                    MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString();
                }
                else if (datefin != null)
                {
                    criteriadate = (m) => m.bonsortiedate.Date <= Convert.ToDateTime(datefin).Date;
                    MycurrentFilterDate = "Date  AU :" + Convert.ToDateTime(datefin).ToShortDateString();
                }

                #endregion

                // With neither date set, lastexpression stays null, and assigning it clears the
                // date filter.
                lastexpression = null;
                if (criteriaclient != null && criteriadate != null)
                    lastexpression = CollectionViewModel<bonsortie, bonsortie, long, IdepartmentContextUnitOfWork>.And(criteriadate, criteriaclient);
                else if (criteriaclient != null)
                    lastexpression = criteriaclient;
                else if (criteriadate != null)
                    lastexpression = criteriadate;

                // Hands the combined criterion to the base collection logic, which applies it to
                // the query.
                FilterExpression = lastexpression;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Gates two things: the view-list reload in Refresh and the "Myviewrefrech" broadcast in
        /// the Myviewid setter.
        /// </summary>
        bool refrechcolumns = true;
        /// <summary>
        /// Once loadgrid has supplied the grid, each new entity set is pushed into its ItemsSource;
        /// before that, only the base handling runs.
        /// </summary>
        protected override void OnEntitiesAssigned(Func<bonsortie> getSelectedEntityCallback)
        {
            base.OnEntitiesAssigned(getSelectedEntityCallback);
            try
            {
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
        /// <summary>
        /// Keeps only the first non-null grid it receives; later calls with another grid leave
        /// grid_detail unchanged. _is_first is cleared even when obj is null.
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
                    Affectcolumns(grid_detail, Myviewid, this.Classename);
                }
                _is_first = false;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// "0" prints the selected entity on its own. "1" prints the grid's visible rows with a
        /// period caption. Any other value does nothing.
        /// </summary>
        [Command]
        public void Print(string obj)
        {
            try
            {
                string criteraire = "";
                switch (obj)
                {
                    case "0":
                        if (SelectedEntity != null)
                            mycalcul.PrintMybonsortie(SelectedEntity, true,"");
                        break;
                    case "1":
                        // Example: with only datefin set, the caption becomes " AU : " plus the
                        // date, with its leading space and no start part.
                        if (datedebut != null)
                        {
                            criteraire += "Periode DU : " + ((DateTime)datedebut).ToShortDateString();
                        }
                        if (datefin != null)
                        {
                            criteraire += " AU : " + ((DateTime)datefin).ToShortDateString();
                        }
                        // VisibleItems is cast with as, and each item is then cast to bonsortie
                        // with as; a failure here, such as grid_detail not being set yet, ends in
                        // the message box below.
                        var mylist = (grid_detail as GridControl).VisibleItems as ObservableCollection<object>; ;


                        mycalcul.PrintMybonsortieliste(new ObservableCollection<bonsortie>(mylist.Select(x => x as bonsortie).ToList<bonsortie>()), criteraire);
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

        #region IDisposable Support
        /// <summary>
        /// The disposedValue flag makes repeated calls harmless. The context is disposed and set to
        /// null only on the first call made with disposing true.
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

        // Ce code est ajouté pour implémenter correctement le modèle supprimable.
        public void Dispose()
        {
            // Ne pas modifier ce code. Placez le code de nettoyage dans Dispose(bool disposing) ci-dessus.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
        private bool disposedValue = false; // Pour détecter les appels redondants

    }
}
