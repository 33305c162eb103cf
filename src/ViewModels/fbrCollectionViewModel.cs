/*
 * Drives a DevExpress grid of fbr records, titled "Retour Achat" in the tabs it opens, that can be
 * filtered by date range, selected states, a payment status and an optional grouping by supplier
 * or by month. The constructor picks a column view, sets the start date from the current user's
 * rights and runs Valider. Valider calls filterfbr, which combines the optional conditions into
 * FilterExpression, and then rebuilds the filter summary text. RemplirGroupe fills the group list
 * from the date range and selects an item, and that selection setter runs Valider again. loadgrid
 * captures the GridControl once, and New, Edit and Delete open or remove single records through
 * fbrViewModel tabs or a separate context. datedebut, datefin, IsGroup, TypeGroupe,
 * Selectedfournisseur, indexstatus and Selectedetats are shared by all of these steps and together
 * decide what rows are shown.
 */
using DevExpress.Data.Filtering;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using Galvalia.Common;
using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using Galvalia.Views;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Input;
using Galvalia.Localization;
namespace Galvalia.ViewModels
{
    /// <summary>
    /// Implements IDisposable so that mycontext, which the lazy lists and the group queries read,
    /// is released together with the view model.
    /// </summary>
    public class fbrCollectionViewModel : CollectionViewModel<Galvalia.Model.fbr, long, Galvalia.departmentContextDataModel.IdepartmentContextUnitOfWork>, IDisposable
    {
        /// <summary>
        /// Factory to create a valid ViewModel - please note that the return type isn't a 'fbrCollectionViewModel'
        /// </summary>
        public static fbrCollectionViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        {
            // ViewModelSource.Create builds a runtime-generated subclass that turns the [Command]
            // methods into commands. A null factory is resolved to UnitOfWorkSource inside the
            // constructor.
            return ViewModelSource.Create<fbrCollectionViewModel>(() => new fbrCollectionViewModel(unitOfWorkFactory));
        }

        public ICommand FilterCommand { get; set; }

        /// <summary>
        /// Holds the entries of the group selector: suppliers or months, depending on TypeGroupe.
        /// RemplirGroupe replaces the whole collection rather than editing it in place.
        /// </summary>
        ObservableCollection<Galvalia.Model.mygroupeproduit> _Listefournisseurs = new ObservableCollection<Galvalia.Model.mygroupeproduit>();
        /// <summary>
        /// Stays true until loadgrid has run once. While it is true, setting Myviewid sends no
        /// Myviewrefrech message, so the view chosen in the constructor is not broadcast before a
        /// grid is captured.
        /// </summary>
        private bool _is_first = true;
        /// <summary>
        /// Controls both the column-view reload in Refresh and the Myviewrefrech broadcast in the
        /// Myviewid setter.
        /// </summary>
        private bool refrechcolumns = true;
        private int _Myviewid;
        /// <summary>
        /// The base class receives the fbrs set and the GetblInfo projection. The body then chooses
        /// the column view and the start date, and applies a first filter.
        /// </summary>
        protected fbrCollectionViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
            : base(unitOfWorkFactory ?? Galvalia.departmentContextDataModel.UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.fbrs, query => Galvalia.Model.fbr.GetblInfo(query))
        {
            this.Classename = "fbrCollectionView";
            this.RaisePropertyChanged(x => x.Classename);
            // A view flagged isdefault wins, then the first standard view; if neither exists,
            // Myviewid stays 0. Each read of Lookupviews queries the views again, so the two
            // lookups here are two separate loads.
            var view = Lookupviews?.Where(x => x.isdefault == true).FirstOrDefault();
            if (view != null)
            {
                this.Myviewid = view.masterviewid;
            }
            else
            {
                var viewstandard = Lookupviews?.Where(x => x.standard == true).FirstOrDefault();
                if (viewstandard != null)
                {
                    this.Myviewid = viewstandard.masterviewid;
                    this.RaisePropertyChanged(x => x.Myviewid);
                }
            }
            // The user's rights supply the grouping mode that OnLoaded applies later and the
            // number of days the list reaches back.
            Myafficheid = mydbinit.CurrentUser.userdroit.modeblid;
            Myreculid = mydbinit.CurrentUser.userdroit.reculachatid;
            // Example: a value of 30 sets datedebut to 30 days before now, keeping the current
            // time of day. A value of 0 or below starts the range on January 1 of the current
            // year.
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
            // This first filter runs with IsGroup still false, so only the date, state and status
            // conditions apply until OnLoaded sets a grouping.
            this.Valider();

        }
        protected override void OnEntitiesLoaded(Galvalia.departmentContextDataModel.IdepartmentContextUnitOfWork unitOfWork, IEnumerable<Galvalia.Model.fbr> entities)
        {
            base.OnEntitiesLoaded(unitOfWork, entities);
        }

        #region PropertiesAndCommands
        public string TypeGroupe { get; set; }
        public bool IsGroup { get; set; }
        public int TypefilterIndex { get; set; }
        private Galvalia.Model.mygroupeproduit mySelectedfournisseur;
        private ObservableCollection<Galvalia.Model.user> _myusers;
        private bool _isloaded = false;
        /// <summary>
        /// The users are read once without change tracking. If the query fails, the error is
        /// swallowed and null is returned, and the next read tries again because the field is still
        /// null.
        /// </summary>
        public ObservableCollection<Galvalia.Model.user> myusers
        {
            get
            {
                try
                {
                    if (this._myusers == null)
                    {
                        this._myusers = new ObservableCollection<Galvalia.Model.user>(this.mycontext.users.AsNoTracking());
                    }
                    return this._myusers;
                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {
                this._myusers = value;
                this.RaisePropertyChanged(x => x.myusers);
            }
        }
        [Command]
        public void RemplirGroupe(object obj)
        {
            // obj is either a plain string, as passed by OnLoaded and ValiderDate, or a combo box
            // item. For a combo box item, ToString adds the DevExpress type prefix, which the
            // Replace below strips off.
            try
            {

                if (obj == null)
                    this.TypeGroupe = "Tous";
                else
                    this.TypeGroupe = obj.ToString();
                this.TypeGroupe = this.TypeGroupe.Replace("DevExpress.Xpf.Editors.ComboBoxEditItem\u00A0: ", "");
                // "Tous" turns grouping off and refilters without touching Listefournisseurs, so
                // the previous group list and its selection stay in place.
                if (obj == null || this.TypeGroupe == "Tous")
                {
                    this.IsGroup = false;
                    this.RaisePropertyChanged(x => x.IsGroup);
                    this.Valider();
                }
                else
                {


                    // Assigning through the property announces an empty list at once. Each case
                    // below then replaces the backing field directly and raises the notification
                    // itself.
                    this.Listefournisseurs = new ObservableCollection<mygroupeproduit>();

                    switch (this.TypeGroupe.Replace("DevExpress.Xpf.Editors.ComboBoxEditItem\u00A0: ", ""))
                    {
                        case "Fournisseur":
                            {
                                // Collects the distinct supplier ids of fbr rows inside the
                                // current date range; an open end of the range adds no bound. The
                                // suppliers are then ordered by solde, highest first, so the first
                                // item selected is the supplier with the largest balance.
                                var distclt = mycontext.fbrs.AsNoTracking().Where(x => true && (datedebut.HasValue ? x.fbrdate.Date >= datedebut : true)
                        && (datefin.HasValue ? x.fbrdate.Date <= datefin : true))
                                .Select(x => x.fournisseurid).Distinct().ToList();
                                if (distclt != null)
                                {
                                    var listelt = mycontext.fournisseurs.AsNoTracking().Where(x => distclt.Contains(x.fournisseurid)).OrderByDescending(x => x.solde);
                                    this._Listefournisseurs = new ObservableCollection<mygroupeproduit>();
                                    foreach (var item in listelt)
                                    {
                                        this._Listefournisseurs.Add(new Galvalia.Model.mygroupeproduit() { id = item.fournisseurid, libelle = item.nom });
                                    }

                                }
                                else
                                    this._Listefournisseurs.Clear();

                                this.RaisePropertyChanged(x => x.Listefournisseurs);

                                // The setter calls Valider when the new item differs and is not
                                // null, so a filter runs here while IsGroup still has its earlier
                                // value. The Valider after the switch runs again once IsGroup is
                                // true.
                                this.Selectedfournisseur = Listefournisseurs.FirstOrDefault();
                            }
                            break;


                        case "Mois":

                            // Groups the rows in range by year and month. The id packs both values
                            // as yyyyMM text turned into a number: year 2024 and month 3 give
                            // "2024" + "03", so the id is 202403. The label is the month name in
                            // the current culture followed by the year.
                            var q = mycontext.fbrs.AsNoTracking().Where(x => true && (datedebut.HasValue ? x.fbrdate.Date >= datedebut : true)
                       && (datefin.HasValue ? x.fbrdate.Date <= datefin : true)).
                  GroupBy(x => new { Year = x.fbrdate.Year, Month = x.fbrdate.Month })
                   .Select(g => new { moisannee = DateTimeFormatInfo.CurrentInfo.GetMonthName(g.Key.Month) + " " + g.Key.Year, id = Convert.ToInt32(g.Key.Year + g.Key.Month.ToString("00")) });

                            var dates = q.ToList();
                            if (dates != null)
                            {
                                // Ordering by the packed id gives chronological order, because
                                // yyyyMM numbers grow with time.
                                this._Listefournisseurs = new ObservableCollection<mygroupeproduit>(dates.Select(x => new mygroupeproduit { id = x.id, libelle = x.moisannee }).OrderBy(x => x.id));


                            }
                            else
                            {
                                this._Listefournisseurs.Clear();
                            }
                            this.RaisePropertyChanged(x => x.Listefournisseurs);
                            // The current month, packed the same way, is preselected when it is in
                            // the list. Otherwise the earliest month is chosen, or null when the
                            // range holds no rows.
                            var firstmois = Listefournisseurs.Where(x => x.id == Convert.ToInt32(DateTime.Now.Year.ToString() + DateTime.Now.Month.ToString("00"))).FirstOrDefault();
                            if (firstmois != null)
                            {
                                this.Selectedfournisseur = firstmois;
                            }
                            else
                            {
                                this.Selectedfournisseur = Listefournisseurs.FirstOrDefault();
                            }
                            break;

                        // Every other value lands here, including "Utilisateur" and "Commercial",
                        // which OnLoaded can pass. Grouping is turned off, and the list emptied
                        // above stays empty.
                        default:
                            this.IsGroup = false;
                            this.RaisePropertyChanged(x => x.IsGroup);
                            this.Valider();
                            return;
                    }
                    // Grouping is switched on only after the list and its selection are set, so
                    // this last Valider applies the group condition.
                    this.IsGroup = true;
                    this.RaisePropertyChanged(x => x.IsGroup);
                    this.Valider();
                }
            }
            catch (Exception es)
            {

                DXMessageBox.Show(es.Message);
            }



        }
        /// <summary>
        /// Runs each time the view loads. The first load applies the grouping mode from the user's
        /// rights; later loads only put the previous selection back.
        /// </summary>
        public override void OnLoaded()
        {
            try
            {
                base.OnLoaded();
                var sy = Selectedfournisseur;
                // On the first load the captured selection is discarded, so the item chosen by
                // RemplirGroupe stands. On later loads, the item held before base.OnLoaded is
                // restored.
                if (this._isloaded == false)
                {
                    sy = null;
                }
                if (this._isloaded == false)
                {
                    this._isloaded = true;

                    // Myafficheid maps 1 to no grouping, 0 to supplier, 2 to user, 3 to commercial
                    // and 4 to month. Any other value leaves TypeGroupe null, which RemplirGroupe
                    // treats as "Tous".
                    if (Myafficheid == 1)//tous
                    {
                        this.IsGroup = false;
                        this.TypeGroupe = "Tous";

                    }
                    else if (Myafficheid == 0)//fournisseurs
                    {
                        this.IsGroup = true;
                        this.TypeGroupe = "Fournisseur";

                    }
                    else if (Myafficheid == 2)//utilisateurs
                    {
                        this.IsGroup = true;
                        this.TypeGroupe = "Utilisateur";

                    }
                    else if (Myafficheid == 3)//commerciaux
                    {
                        this.IsGroup = true;
                        this.TypeGroupe = "Commercial";


                    }
                    else if (Myafficheid == 4)//annee mois
                    {
                        this.IsGroup = true;
                        this.TypeGroupe = "Mois";


                    }

                    this.RaisePropertyChanged(x => x.TypeGroupe);

                    // RemplirGroupe recomputes IsGroup from TypeGroupe, so the value set just
                    // above can be overridden.
                    RemplirGroupe(TypeGroupe);

                    this.Valider();
                }
                if (sy != null)
                {
                    Selectedfournisseur = sy;
                }
                // Makes sure a grouped view has a selected item, because filterfbr does nothing
                // while IsGroup is true and nothing is selected.
                if (this.IsGroup == true && Selectedfournisseur == null)
                {
                    Selectedfournisseur = Listefournisseurs.FirstOrDefault();
                }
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
                    return this._Listefournisseurs;
                }
                catch (Exception)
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
        public Galvalia.Model.mygroupeproduit Selectedfournisseur
        {
            get
            {
                return this.mySelectedfournisseur;
            }
            set
            {
                // Sets of the same reference are ignored. A new non-null item refilters before the
                // change is announced; clearing the selection to null does not refilter.
                if (this.mySelectedfournisseur == value)
                {
                    return;
                }

                this.mySelectedfournisseur = value;
                if (this.mySelectedfournisseur != null)
                {
                    this.Valider();
                }
                this.RaisePropertyChanged(x => x.Selectedfournisseur);
            }
        }
        private typefacture _SelectedTypefacture;
        /// <summary>
        /// Follows the same pattern as Selectedfournisseur. The selected type is read only to build
        /// the Tilefiltre text in Valider.
        /// </summary>
        public typefacture SelectedTypefacture
        {
            get
            {
                return this._SelectedTypefacture;
            }
            set
            {
                if (this._SelectedTypefacture == value)
                {
                    return;
                }

                this._SelectedTypefacture = value;
                if (this._SelectedTypefacture != null)
                {
                    this.Valider();
                }
                this.RaisePropertyChanged(x => x.SelectedTypefacture);
            }
        }
        private ObservableCollection<Galvalia.Model.typefacture> _ListeTypes;
        public ObservableCollection<Galvalia.Model.typefacture> ListeTypes
        {
            get
            {
                try
                {
                    // The types are loaded once from typefactures, and a "Tous" entry with id 0 is
                    // appended at the end of the list.
                    if (this._ListeTypes == null)
                    {
                        this._ListeTypes = new ObservableCollection<Galvalia.Model.typefacture>(this.mycontext.typefactures);
                        this._ListeTypes.Add(new Galvalia.Model.typefacture() { typefactureid = 0, libelle = "Tous", description = "" });
                    }
                    return this._ListeTypes;
                }
                catch (Exception)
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
        ObservableCollection<etatbl> _etats;
        public ObservableCollection<etatbl> etats
        {
            get
            {
                try
                {
                    // The states are loaded once. filterfbr compares the number of selected states
                    // with the size of this list to decide whether a state condition applies.
                    if (this._etats == null)
                    {
                        this._etats = new ObservableCollection<etatbl>(this.mycontext.etatbls);
                    }
                    return this._etats;
                }
                catch (Exception)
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
        public string Tilefournisseur { get; set; }
        #endregion
        protected override void OnInitializeInRuntime()
        {
            base.OnInitializeInRuntime();
            // Any EntityMessage about a freglement entity triggers Refresh, which reloads the rows
            // and the column views.
            Messenger.Default.Register<EntityMessage<freglement, long>>(this, x => { Refresh(); });
        }
        /// <summary>
        /// Creates and shows the view for the EntityViewModel
        /// </summary>
        public override void New()
        {
            try
            {
                // The docid and the tab key both embed today's long date string, so a second New
                // on the same day produces the same key as the first.
                var ViewModel = fbrViewModel.Create(unitOfWorkFactory: null, parametre: new ViewModelInitInfo
                {
                }, docid: "fbrViewNew" + DateTime.Now.ToLongDateString());
                ViewModel.ParentViewModel = this;
                // saisiegridrow chooses between the fbrView layout and fbrwindowView;
                // fbrwindowView also receives the view model in its constructor.
                if (mydbinit.saisiegridrow == false)
                {
                    DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new fbrView() { DataContext = ViewModel, }, "Nouveau Retour Achat", "fbrViewNew"+DateTime.Now.ToLongDateString(), null));
                }
                else
                {
                    DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new fbrwindowView(ViewModel) { DataContext = ViewModel, }, "Nouveau Retour Achat", "fbrViewNew" + DateTime.Now.ToLongDateString(), null));
                }
            }
            catch (Exception es)
            {

                DXMessageBox.Show(es.Message);
            }

        }
        public override void Edit(Galvalia.Model.fbr projectionEntity)
        {
            try
            {
                if (projectionEntity != null)
                {
                    // "fbr {id}" serves as both the docid and the tab key, so reopening the same
                    // record passes the same key to Showdetail.
                    var ViewModel = fbrViewModel.Create(unitOfWorkFactory: null, parametre: new ViewModelInitInfo
                    {
                        PrimaryKey = projectionEntity.fbrid,
                    }, docid: string.Format("fbr {0}", projectionEntity.fbrid));
                    ViewModel.ParentViewModel = this;
                    if (mydbinit.saisiegridrow == false)
                    {
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new fbrView() { DataContext = ViewModel, }, "Retour Achat " + projectionEntity.fbrnumero, string.Format("fbr {0}", projectionEntity.fbrid), null));
                    }
                    else
                    {
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new fbrwindowView(ViewModel) { DataContext = ViewModel, }, "Retour Achat " + projectionEntity.fbrnumero, string.Format("fbr {0}", projectionEntity.fbrid), null));
                    }

                }
            }
            catch (Exception es)
            {

                DXMessageBox.Show(es.Message);
            }
        }
        public override void Delete(Galvalia.Model.fbr projectionEntity)
        {
            try
            {
                if (projectionEntity == null)
                {
                    return;
                }
                // A record marked transfere returns here with no message, just like a null input
                // or a declined confirmation.
                if (projectionEntity.transfere == true)
                {
                    return;
                }
                if (DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    return;
                }
                // Deletion is refused if a freglement exists with typeid 1, the same fournisseurid
                // and a documentavid equal to this fbrid.
                var mreglmt = this.mycontext.freglements.Where(x => x.fournisseurid == projectionEntity.fournisseurid && x.typeid == 1 && x.documentavid == projectionEntity.fbrid).FirstOrDefault();
                if (mreglmt != null)
                {
                    System.Windows.MessageBox.Show("Suppression impossible ,des reglements affectés à ce BR", "Information");
                    return;
                }
                // The removal uses a fresh departmentContext rather than mycontext. EF Core's
                // Remove attaches the given entity to that context in the Deleted state, so
                // SaveChanges deletes it by its key.
                using (var _context = new departmentContext())
                {
                    try
                    {

                        _context.fbrs.Remove(projectionEntity);
                        _context.SaveChanges();
                    }
                    catch (Exception ex)
                    {

                        // SaveChanges wraps database errors in a DbUpdateException, so the inner
                        // message is shown whenever there is one.
                        DXMessageBox.Show(ex.InnerException != null ? ex.InnerException.Message : ex.Message);
                        return;
                    }
                }
                // Listeners are notified before the list is reloaded. Both steps run only when
                // SaveChanges succeeded inside the inner try.
                OnEntityDeleted(projectionEntity.fbrid, projectionEntity);
                LoadEntities(true);
            }
            catch (Exception es)
            {

                DXMessageBox.Show(es.Message);
            }

        }

        public override void Refresh()
        {
            // After the base reload, the view list is fetched again and Myviewid is set to the
            // same number. Once loadgrid has run, that setter sends Myviewrefrech, so each such
            // Refresh also asks listeners to reapply the columns.
            base.Refresh();
            if (refrechcolumns)
            {
                var Myview = this.Myviewid;
                this._view = mydbinit.GetListMasterview("fbrCollectionView", mycontext);
                // The Lookupviews getter reloads on every read anyway; this notification makes
                // bound controls read it again.
                this.RaisePropertyChanged(x => x.Lookupviews);
                this.Myviewid = Myview;
                this.RaisePropertyChanged(x => x.Myviewid);
            }
        }

        public GridControl grid_detail { get; set; }
        public int Myviewid
        {
            get
            {
                return this._Myviewid;
            }
            set
            {
                this._Myviewid = value;
                this.RaisePropertyChanged(x => x.Myviewid);
                if (this._is_first == false && refrechcolumns == true)
                    DevExpress.Mvvm.Messenger.Default.Send("Myviewrefrech");
            }
        }
        private masterview _Selectedview;
        public masterview Selectedview
        {
            get
            {
                return this._Selectedview;
            }
            set
            {
                this._Selectedview = value;
                this.RaisePropertyChanged(x => x.Selectedview);
            }
        }
        private List<masterview> _view;
        /// <summary>
        /// Nothing is cached here: every read queries the fbrCollectionView master views again and
        /// overwrites _view, so a value given to the setter lasts only until the next read.
        /// </summary>
        public List<masterview> Lookupviews
        {
            get
            {
                try
                {

                    this._view = mydbinit.GetListMasterview("fbrCollectionView", mycontext);

                    return this._view;
                }
                catch (Exception)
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

        [Command]
        public void MyReset()
        {
            try
            {
                this.datedebut = null;
                this.datefin = null;
                this.Tilestatus = "";
                if (this.Selectedetats != null)
                {
                    this.Selectedetats.Clear();
                }
                this.Tileetat = "";
                this.indexstatus = 0;
                this.Valider();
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
                RemplirGroupe(TypeGroupe);
            }
            catch (Exception es)
            {

                DXMessageBox.Show(es.Message);
            }
        }
        [Command]
        public void Valider()
        {
            try
            {
                ISOPEN = false;
                this.RaisePropertyChanged(x => x.ISOPEN);
                // filterfbr sets FilterExpression and the Tileetat, MycurrentFilterDate and
                // Tilefournisseur texts that are read below, so it must run before Tilefiltre is
                // built.
                this.filterfbr();
                if (this.grid_detail != null)
                {
                    // Each of these columns is hidden when TypeGroupe equals the string it is
                    // compared with; the other columns are left visible.
                    var c1 = this.grid_detail.Columns.Where(x => x.FieldName == "fournisseur.nom").FirstOrDefault();
                    if (c1 != null)
                    {
                        c1.Visible = this.TypeGroupe != "fournisseur";
                    }
                    var c2 = this.grid_detail.Columns.Where(x => x.FieldName == "employee.name").FirstOrDefault();
                    if (c2 != null)
                    {
                        c2.Visible = this.TypeGroupe != "Commercial";
                    }
                    var c4 = this.grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault();
                    if (c4 != null)
                    {
                        c4.Visible = this.TypeGroupe != "Utilisateur";
                    }
                }

                // Tilefiltre joins the parts built by filterfbr with fixed runs of spaces, and the
                // type label is added only when a type is selected.
                if (SelectedTypefacture != null)
                    this.Tilefiltre = "Filtre    Type : " + this.SelectedTypefacture.libelle + " " + this.Tilefournisseur + "    " + this.MycurrentFilterDate + "   " + this.Tileetat + "         " + this.Tilestatus;
                else
                    this.Tilefiltre = "Filtre     " + this.Tilefournisseur + "    " + this.MycurrentFilterDate + "   " + this.Tileetat + "         " + this.Tilestatus;
                this.RaisePropertyChanged(x => x.Tilefiltre);

            }
            catch (Exception es)
            {

                DXMessageBox.Show(es.Message);
            }
        }
        [Command]
        public void FilterStatus(object obj)
        {
            try
            {
                if (obj == null)
                    return;
                else
                    this.indexstatus = Convert.ToInt32(obj);
                switch (obj.ToString())
                {
                    case "0":
                        this.Tilestatus = "Status : Tous";
                        break;
                    case "1":
                        this.Tilestatus = "Status : Soldée";
                        break;
                    case "2":
                        this.Tilestatus = "Status : Acompte";
                        break;
                    case "3":
                        this.Tilestatus = "Status : Non Soldée";
                        break;

                    default:
                        break;
                }
                this.RaisePropertyChanged(x => x.Tilestatus);
                this.Valider();
            }
            catch (Exception)
            {
            }
        }

        #region FilterRelatedProperties
        /// <summary>
        /// Builds a single expression from three optional parts (state and status, date range,
        /// group) and assigns it to FilterExpression. It rebuilds the matching summary texts along
        /// the way.
        /// </summary>
        void filterfbr()
        {
            try
            {
                if (this.IsGroup == true)
                {
                    // With grouping on but no item selected, the method returns early and the
                    // previous filter and texts stay in place.
                    if (Selectedfournisseur == null)
                        return;
                }
                Expression<Func<Galvalia.Model.fbr, bool>> filter2 = null;
                Expression<Func<Galvalia.Model.fbr, bool>> filter3 = null;
                this.MycurrentFilterDate = "";
                var distetatid = new List<int>();
                if (Selectedetats != null)
                {
                    foreach (etatbl item in Selectedetats)
                    {
                        distetatid.Add(item.etatblid);
                    }
                }
                bool isetat = true;
                // Selecting no states or every state means no state condition. For example, with 4
                // states, picking 2 adds a Contains test on those two ids, while picking 0 or 4
                // adds none.
                if (distetatid.Count == 0 || distetatid.Count == etats.Count)
                {
                    isetat = false;
                }
                if (isetat == true)
                {
                    this.Tileetat = "Etat :";
                    foreach (var item in etats.Where(x => distetatid.Contains(x.etatblid)))
                    {
                        Tileetat = Tileetat + " " + item.libelle;
                    }
                    this.RaisePropertyChanged(x => x.Tileetat);
                }
                else
                {
                    this.Tileetat = "";
                    this.RaisePropertyChanged(x => x.Tileetat);
                }
                // Amounts within 0.09 count as settled. Status 1 keeps rows with netapayer at or
                // below 0.09 and status 3 keeps rows above it. Status 2 keeps rows whose acompte
                // is positive and differs from totalttc by more than 0.09; for example, acompte 50
                // and totalttc 120 qualify. Every case also carries the state test.
                switch (this.indexstatus)
                {
                    case 0://tous
                        filter3 = m => isetat == true ? distetatid.Contains(m.etatblid) : true;
                        break;
                    case 1://soldes
                        filter3 = m => (isetat == true ? distetatid.Contains(m.etatblid) : true) && (m.netapayer <= 0.09M);
                        break;
                    case 2://acomptes
                        filter3 = m => (isetat == true ? distetatid.Contains(m.etatblid) : true) && (m.acompte > 0) && (Math.Abs(m.acompte - m.totalttc) > 0.09M);
                        break;
                    case 3://non soldes
                        filter3 = m => ((isetat == true ? distetatid.Contains(m.etatblid) : true) && (m.netapayer > 0.09M));
                        break;
                    default:
                        break;
                }

                // Both bounds compare only the Date part, so each end includes the whole day: a
                // datefin of 31 March keeps an fbr dated 31 March at 18:00. These lambdas capture
                // the view model, so the query reads datedebut and datefin when it runs.
                if (this.datedebut != null)
                {
                    if (this.datefin != null)
                    {
                        filter2 = m => m.fbrdate.Date >= Convert.ToDateTime(this.datedebut).Date && m.fbrdate.Date <= Convert.ToDateTime(datefin).Date;
                        this.MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(this.datedebut).ToShortDateString() + " AU :" + Convert.ToDateTime(this.datefin).ToShortDateString();

                    }
                    else
                    {
                        filter2 = m => m.fbrdate.Date >= Convert.ToDateTime(this.datedebut).Date;
                        this.MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(this.datedebut).ToShortDateString();
                    }


                }
                else if (this.datefin != null)
                {
                    filter2 = m => m.fbrdate.Date <= Convert.ToDateTime(datefin).Date;
                    this.MycurrentFilterDate = "Date  AU :" + Convert.ToDateTime(this.datefin).ToShortDateString();
                }
                Expression<Func<Galvalia.Model.fbr, bool>> filterBuild = null;
                // Without a status or a date part, filterBuild stays null at this point.
                if (filter3 != null && filter2 != null)
                {
                    filterBuild = And(filter2, filter3);
                }
                else if (filter3 != null)
                {
                    filterBuild = filter3;
                }
                else if (filter2 != null)
                {
                    filterBuild = filter2;
                }
                Expression<Func<Galvalia.Model.fbr, bool>> filter21 = null;
                this.Tilefournisseur = "";
                if (this.IsGroup == true)
                {
                    switch (this.TypeGroupe)
                    {
                        case "Fournisseur":
                            this.Tilefournisseur = "fournisseur :" + this.Selectedfournisseur.libelle;
                            // The id is copied to a local, so the built filter keeps this supplier
                            // even if the selection changes before the query runs.
                            var selectedfournisseurid = this.Selectedfournisseur.id;
                            filter21 = m => m.fournisseurid == selectedfournisseurid;
                            filterBuild = And(filterBuild, filter21);
                            break;



                        case "Utilisateur":
                            this.Tilefournisseur = "User :" + this.Selectedfournisseur.libelle;
                            // An id of 0 or below matches rows with no userid. Unlike the supplier
                            // case, this filter reads Selectedfournisseur itself when it is
                            // evaluated.
                            filter21 = m => Selectedfournisseur.id > 0 ? m.userid == Selectedfournisseur.id : m.userid == null;
                            filterBuild = And(filterBuild, filter21);
                            break;


                        case "Mois":
                            int annee = 222, mois = 44;
                            var myid = Selectedfournisseur.id.ToString();

                            // This reverses the month id built in RemplirGroupe: the first four
                            // characters are the year and the next two are the month, so 202403
                            // gives annee = 2024 and mois = 3. Any id that is not six digits long
                            // throws here, and the catch below shows the message.
                            annee = Convert.ToInt32(myid.Substring(0, 4));
                            mois = Convert.ToInt32(myid.Substring(4, 2));
                            this.Tilefournisseur = "Mois :" + this.Selectedfournisseur.libelle;
                            // annee and mois are locals, so the month is fixed when the filter is
                            // built.
                            filter21 = m => m.fbrdate.Year == annee && m.fbrdate.Month == mois;
                            filterBuild = And(filterBuild, filter21);
                            break;


                    }
                }

                this.RaisePropertyChanged(x => x.Tilefournisseur);
                // Only this assignment passes the filter on; the texts above are only used to
                // build Tilefiltre in Valider.
                this.FilterExpression = filterBuild;


            }
            catch (Exception es)
            {

                DXMessageBox.Show(es.Message);
            }
        }
        #endregion
        protected override void OnEntitiesAssigned(Func<Galvalia.Model.fbr> getSelectedEntityCallback)
        {
            base.OnEntitiesAssigned(getSelectedEntityCallback);
            try
            {
                // Once a grid has been captured, each new Entities collection is also assigned to
                // it directly as ItemsSource.
                if (grid_detail != null)
                    grid_detail.ItemsSource = Entities;

            }
            catch (Exception)
            {
            }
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
                // The first GridControl passed in is kept, and later calls do not replace it.
                // Columns come from Myviewid before their visibility is adjusted. _is_first is
                // cleared even when obj is null, which enables Myviewrefrech messages from then
                // on.
                this.MyfirstSorting = true;
                if (obj != null && this.grid_detail == null)
                {

                    this.grid_detail = (GridControl)obj;
                    Affectcolumns(this.grid_detail, this.Myviewid, this.Classename);

                    if (this.grid_detail != null)
                    {
                        var c1 = this.grid_detail.Columns.Where(x => x.FieldName == "fournisseur.nom").FirstOrDefault();
                        if (c1 != null)
                        {
                            c1.Visible = this.TypeGroupe != "fournisseur";
                        }

                        var c4 = this.grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault();
                        if (c4 != null)
                        {
                            c4.Visible = this.TypeGroupe != "Utilisateur";
                        }



                    }
                }
                _is_first = false;
            }
            catch (Exception es)
            {

                DXMessageBox.Show(es.Message);
            }
        }





        [Command]
        public void Print(string obj)
        {
            try
            {
                var duau = "";
                // "0" prints the selected record. "1" and "2" print several records: the grid
                // selection when more than one row is selected, and otherwise every visible row.
                switch (obj)
                {
                    case "0":

                        if (this.SelectedEntity != null)
                        {
                            mycalcul.PrintMyfbr(this.SelectedEntity);
                        }
                        break;
                    case "1":
                        // duau becomes "Periode DU : start AU : end" when both dates are set, or
                        // only one of the two parts when just one date is set.
                        if (this.datedebut != null)
                        {
                            duau = duau + "Periode DU : " + ((DateTime)this.datedebut).ToShortDateString();
                        }
                        if (this.datefin != null)
                        {
                            duau = duau + " AU : " + ((DateTime)this.datefin).ToShortDateString();
                        }
                        if (this.grid_detail.SelectedItems != null && this.grid_detail.SelectedItems.Count > 1)
                        {
                            mycalcul.PrintMyfbrmultiple(new ObservableCollection<fbr>((this.grid_detail.SelectedItems as ObservableCollection<object>).Select(x => x as fbr).ToList()));
                        }
                        else
                        {
                            mycalcul.PrintMyfbrmultiple(new ObservableCollection<fbr>((this.grid_detail.VisibleItems as ObservableCollection<object>).Select(x => x as fbr).ToList()));
                        }
                        break;
                    case "2":
                        if (this.datedebut != null)
                        {
                            duau = duau + "Periode DU : " + ((DateTime)this.datedebut).ToShortDateString();
                        }
                        if (this.datefin != null)
                        {
                            duau = duau + " AU : " + ((DateTime)this.datefin).ToShortDateString();
                        }
                        var li = this.grid_detail.VisibleItems;
                        if (this.grid_detail.SelectedItems != null && this.grid_detail.SelectedItems.Count > 1)
                        {
                            mycalcul.PrintMyfbrliste(new ObservableCollection<fbr>((this.grid_detail.SelectedItems as ObservableCollection<object>).Select(x => x as fbr).ToList()), duau);
                        }
                        else
                        {
                            mycalcul.PrintMyfbrliste(new ObservableCollection<fbr>((this.grid_detail.VisibleItems as ObservableCollection<object>).Select(x => x as fbr).ToList()), duau);
                        }

                        break;

                    default:
                        break;
                }

            }
            catch (Exception es)
            {

                DXMessageBox.Show(es.Message);
            }
        }

        #region Dispose
        // Pour détecter les appels redondants
        private bool disposedValue;
        /// <summary>
        /// Disposes mycontext once and sets it to null. After that, any lazy list not loaded
        /// earlier hits the null context inside its try, and its getter returns null.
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
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
