/*
 * Drives a grid of production orders (pcommande) filtered by a date range, a multi-select of order
 * states and one grouping dimension: Tous, Client, Utilisateur, Commercial, Mois or Etat. The
 * constructor takes the saved grid view, grouping mode and start date from the current user's
 * settings, then firststart chooses the grouping and calls RemplirGroupe. RemplirGroupe fills
 * Listeclients with the values of that dimension and selects one, and setting Selectedclient calls
 * Valider. Valider rebuilds FilterExpression through filterpcommande, hides the grid column of the
 * grouped dimension and updates the filter summary. The grid control arrives later through
 * loadgrid, and Valider does nothing until _isloaded is set.
 */
using Microsoft.EntityFrameworkCore;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Galvalia.Model;
using Galvalia.departmentContextDataModel;

namespace Galvalia.ViewModels
{
    /// <summary>
    /// Collection view model keyed by long; the base constructor receives the pcommandes set and
    /// pcommande.GetcommandeInfo as the shaping function for its entities.
    /// </summary>
    public class pcommandeCollectionViewModel : Common.CollectionViewModel<pcommande, long, IdepartmentContextUnitOfWork>
    {
        /// <summary>
        /// Set once by firststart; while false, Valider returns at once, so no property set during
        /// construction applies a filter before the grouping is chosen.
        /// </summary>
        bool _isloaded;
        /// <summary>
        /// Backing field of Selectedclient: the one value of the active grouping dimension that the
        /// list is narrowed to.
        /// </summary>
        mygroupeproduit mySelectedclient;
        /// <summary>
        /// Group values shown to the user; RemplirGroupe often replaces this field directly and
        /// then raises the Listeclients change itself.
        /// </summary>
        ObservableCollection<mygroupeproduit> _Listeclients = new ObservableCollection<mygroupeproduit>();
        ObservableCollection<user> _myusers;
        ObservableCollection<etatpcommande> _etats;

        /// <summary>
        /// Stays true until loadgrid runs; while true, the Myviewid setter does not send the
        /// "Myviewrefrech" message, so setting the view during construction stays silent.
        /// </summary>
        bool _is_first = true;

        /// <summary>
        /// Gates both the view-list reload in Refresh and the message sent by the Myviewid setter;
        /// nothing in this class changes it.
        /// </summary>
        bool refrechcolumns = true;

        /// <summary>
        /// ViewModelSource.Create builds the DevExpress POCO proxy, which turns the [Command]
        /// methods into bindable commands; a null factory falls back to UnitOfWorkSource in the
        /// constructor.
        /// </summary>
        public static pcommandeCollectionViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        {
            return ViewModelSource.Create(() => new pcommandeCollectionViewModel(unitOfWorkFactory));
        }

        public ICommand FilterCommand { get; set; }

        /// <summary>
        /// The order of steps matters: the view id and dates are set before firststart, because
        /// RemplirGroupe's queries and the first filter read datedebut and datefin.
        /// </summary>
        protected pcommandeCollectionViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null) : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.pcommandes, x => pcommande.GetcommandeInfo(x))
        {
            Classename = "pcommandeCollectionView";
            this.RaisePropertyChanged(x => x.Classename);
            {
                // Reading Lookupviews queries the database and may seed the default view rows; a
                // view flagged isdefault wins, otherwise the first standard view is used.
                var v_selected = Lookupviews?.Where(x => x.isdefault == true).FirstOrDefault();
                if (v_selected != null)
                {
                    // _is_first is still true here, so the Myviewid setter sends no refresh
                    // message.
                    Myviewid = v_selected.masterviewid;
                }
                else
                {
                    var v_selected2 = Lookupviews?.Where(x => x.standard == true).FirstOrDefault();
                    if (v_selected2 != null)
                    {
                        Myviewid = v_selected2.masterviewid;
                        this.RaisePropertyChanged(x => x.Myviewid);
                    }
                }
                // The user's rights decide the first grouping. firststart maps 0 to Client, 1 to
                // Tous, 2 to Utilisateur, 3 to Commercial, 4 to Mois and 5 to Etat.
                Myafficheid = mydbinit.CurrentUser.userdroit.modecommandeid;
                 

                // reculventeid is a number of days to look back: 30 gives a start date 30 days
                // before now, time of day included; 0 or less gives January 1 of the current year.
                // datefin is left untouched.
                Myreculid = mydbinit.CurrentUser.userdroit.reculventeid;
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
            }
            // Runs after the dates are set so that the group list built for Client, Utilisateur,
            // Commercial or Mois reflects the starting period.
            firststart();
        }

        /// <summary>
        /// On the first call the current selection is dropped, so the grouping and its selected
        /// value come from RemplirGroupe; on later calls only the fallback to the first group value
        /// applies. Any exception is swallowed, which leaves the screen unfiltered.
        /// </summary>
        void firststart()
        {
            try
            {
                var b = Selectedclient;
                if (_isloaded == false)
                {
                    b = null;
                }
                if (_isloaded == false)
                {
                    _isloaded = true;
                    // A Myafficheid outside 0 to 5 leaves TypeGroupe null and IsGroup false, and
                    // RemplirGroupe(null) then falls back to Tous.
                    if (Myafficheid == 1)
                    {
                        IsGroup = false;
                        TypeGroupe = "Tous";
                    }
                    else if (Myafficheid == 0)
                    {
                        IsGroup = true;
                        TypeGroupe = "Client";

                    }
                    else if (Myafficheid == 2)
                    {
                        IsGroup = true;
                        TypeGroupe = "Utilisateur";

                    }
                    else if (Myafficheid == 3)
                    {
                        IsGroup = true;
                        TypeGroupe = "Commercial";

                    }
                    else if (Myafficheid == 4)
                    {
                        IsGroup = true;
                        TypeGroupe = "Mois";

                    }
                    else if (Myafficheid == 5)
                    {
                        IsGroup = true;
                        TypeGroupe = "Etat";

                    }
                    this.RaisePropertyChanged(x => x.TypeGroupe);
                    // RemplirGroupe already selects a value, and the setter filters; the Valider
                    // that follows runs again once IsGroup and TypeGroupe are final.
                    RemplirGroupe(TypeGroupe);
                    Valider();
                }

                if (b != null)
                {
                    Selectedclient = b;
                }
                // When grouping is on but no value was chosen, as when the current user is absent
                // from Listeclients, the first group value is taken instead of showing an empty
                // list.
                if (IsGroup && Selectedclient == null)
                {
                    Selectedclient = Listeclients.FirstOrDefault();
                }
            }
            catch (Exception)
            {
            }         
        }

        /// <summary>
        /// Entities may be replaced with a new collection on reload; once loadgrid has attached the
        /// grid, it is rebound here, and before that grid_detail is null and nothing happens.
        /// </summary>
        protected override void OnEntitiesAssigned(Func<pcommande> getSelectedEntityCallback)
        {
            base.OnEntitiesAssigned(getSelectedEntityCallback);
            try
            {
                if (grid_detail != null)
                {
                    grid_detail.ItemsSource = Entities;
                }
            }
            catch (Exception)
            {
            }

        }

        protected override void OnEntitiesLoaded(IdepartmentContextUnitOfWork unitOfWork, IEnumerable<pcommande> entities)
        {
            base.OnEntitiesLoaded(unitOfWork, entities);

        }
        /// <summary>
        /// Errors raised while the base class loads are swallowed, so the view still opens.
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


        /// <summary>
        /// One of Tous, Client, Utilisateur, Commercial, Mois or Etat; it drives the group list,
        /// the group filter and column visibility. It is a non-virtual auto-property, so its
        /// changes are announced with explicit RaisePropertyChanged calls.
        /// </summary>
        public string TypeGroupe { get; set; }

        public bool IsGroup { get; set; }
        public int TypefilterIndex { get; set; }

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
                // Strips the combo item prefix, including the non-breaking space before the colon,
                // so that the switch below matches the bare name.
                TypeGroupe = TypeGroupe.Replace("DevExpress.Xpf.Editors.ComboBoxEditItem\u00A0: ", "");

                // Tous does not rebuild Listeclients: the old values stay in the list, but with
                // IsGroup false filterpcommande ignores them.
                if (obj == null || TypeGroupe == "Tous")
                {

                    IsGroup = false;
                    this.RaisePropertyChanged(x => x.IsGroup);
                    Valider();

                }
                else
                {
                    // The setter raises a change here, and each case below then builds and
                    // announces its own list.
                    Listeclients = new ObservableCollection<mygroupeproduit>();
                    switch (TypeGroupe)
                    {
                        case "Client":
                            // Distinct client ids of the orders in the date window; a missing
                            // bound imposes no limit. ToList gives an empty list when no orders
                            // match, which leaves the group list empty.
                            var distclt = mycontext.pcommandes.AsNoTracking().Where(x => true
                              && (datedebut.HasValue ? x.pcommandedate.Date >= datedebut : true)
                              && (datefin.HasValue ? x.pcommandedate.Date <= datefin : true)
                            ).Select(x => x.clientid).Distinct().ToList();
                            if (distclt != null)
                            {
                                // Clients are ordered by balance, highest first, so the automatic
                                // first selection is the client with the largest solde.
                                var data = mycontext.clients.AsNoTracking().Where(x => distclt.Contains(x.clientid)).OrderByDescending(x => x.solde);
                                _Listeclients = new ObservableCollection<mygroupeproduit>();
                                foreach (var item in data)
                                {
                                    _Listeclients.Add(new mygroupeproduit { id = item.clientid, libelle = item.nom });
                                }
                            }
                            else
                            {
                                _Listeclients.Clear();
                            }
                            this.RaisePropertyChanged(x => x.Listeclients);
                            Selectedclient = Listeclients.FirstOrDefault();
                            break;
                        case "Utilisateur":
                            // Only orders that have a user count, and each user id is taken once.
                            var mydata = mycontext.pcommandes.AsNoTracking().Where(x => x.userid != null && (datedebut.HasValue ? x.pcommandedate.Date >= datedebut : true)
                              && (datefin.HasValue ? x.pcommandedate.Date <= datefin : true)
                            ).Select(x => x.userid).Distinct().ToList();
                            if (mydata != null)
                            {
                                // The current user is always listed, even with no orders in the
                                // period; users come from the cached myusers list and are sorted
                                // by id.
                                _Listeclients = new ObservableCollection<mygroupeproduit>(myusers.Where(x => x.userid == mydbinit.userid || mydata.Contains(x.userid)).Select(x => new mygroupeproduit { id = x.userid, libelle = x.login }).OrderBy(x => x.id));
                            }
                            else
                            {
                                _Listeclients.Clear();
                            }
                            this.RaisePropertyChanged(x => x.Listeclients);
                            // Preselects the current user; if that user is missing from the list
                            // the result is null, and firststart's fallback then takes the first
                            // entry.
                            Selectedclient = Listeclients.Where(x => x.id == mydbinit.userid).FirstOrDefault();
                            break;
                        case "Commercial":
                            var mydata2 = mycontext.pcommandes.AsNoTracking().Where(x => x.employeeid != null && (datedebut.HasValue ? x.pcommandedate.Date >= datedebut : true)
                              && (datefin.HasValue ? x.pcommandedate.Date <= datefin : true)
                            ).Select(x => x.employeeid).Distinct().ToList();
                            if (mydata2 != null)
                            {
                                // Employees who are commercial on at least one order in the
                                // window, sorted by id, so the lowest id is selected first.
                                _Listeclients = new ObservableCollection<mygroupeproduit>(mycontext.employees.Where(x => mydata2.Contains(x.employeeid)).Select(x => new mygroupeproduit { id = x.employeeid, libelle = x.name }).OrderBy(x => x.id));
                            }
                            else
                            {
                                _Listeclients.Clear();
                            }
                            // The entry with id 0 is appended after sorting; filterpcommande
                            // treats an id of 0 as orders without an employee. With no matching
                            // employees, it is the only entry and is selected.
                            _Listeclients.Add(new mygroupeproduit { id = 0, libelle = "Vide" });
                            this.RaisePropertyChanged(x => x.Listeclients);
                            Selectedclient = Listeclients.FirstOrDefault();

                            break;

                        case "Etat":
                            // States are listed in priorite order and do not depend on the dates;
                            // couleurcode is carried along for display.
                            _Listeclients = new ObservableCollection<mygroupeproduit>(etats.Select(x => new mygroupeproduit { id = x.etatpcommandeid, libelle = x.libelle, couleurcode = x.couleurcode }));
                            this.RaisePropertyChanged(x => x.Listeclients);
                            Selectedclient = Listeclients.FirstOrDefault();

                            break;

                        case "Mois":

                            // Groups orders by year and month; the id is the year digits followed
                            // by a two-digit month, so month 3 ends in 03 and ids sort in calendar
                            // order. The label uses the current culture's month name followed by
                            // the year.
                            var qry = mycontext.pcommandes.AsNoTracking().Where(x => true && (datedebut.HasValue ? x.pcommandedate.Date >= datedebut : true)
                              && (datefin.HasValue ? x.pcommandedate.Date <= datefin : true)
                            ).GroupBy(x => new { x.pcommandedate.Year, x.pcommandedate.Month }).Select(x => new { moisannee = DateTimeFormatInfo.CurrentInfo.GetMonthName(x.Key.Month) + " " + x.Key.Year, id = Convert.ToInt32(string.Concat(x.Key.Year, x.Key.Month.ToString("00"))) }).ToList();
                            if (qry != null)
                            {
                                // Sorting by id gives chronological order because the numeric
                                // yyyyMM form grows with time.
                                _Listeclients = new ObservableCollection<mygroupeproduit>(qry.Select(x => new mygroupeproduit() { id = x.id, libelle = x.moisannee }).OrderBy(x => x.id));
                            }
                            else
                            {
                                _Listeclients.Clear();
                            }
                            this.RaisePropertyChanged(x => x.Listeclients);
                            // Prefers the current month's entry; if no order falls in it, the
                            // earliest month is selected.
                            var itm = Listeclients.Where(x => x.id == Convert.ToInt32(string.Concat(DateTime.Now.Year, DateTime.Now.Month.ToString("00")))).FirstOrDefault();
                            if (itm != null)
                            {
                                Selectedclient = itm;
                            }
                            else
                            {
                                Selectedclient = Listeclients.FirstOrDefault();
                            }
                            break;
                        default:
                            break;
                    }
                    // IsGroup becomes true for any name that reaches this branch, including an
                    // unknown one, for which filterpcommande then adds no group filter.
                    IsGroup = true;
                    this.RaisePropertyChanged(x => x.IsGroup);
                    Valider();
                }

            }
            catch (Exception ex)
            {
                // Errors from the database queries are shown to the user, and the previous filter
                // stays in place.
                DXMessageBox.Show(ex.Message);
            }
        }
        public ObservableCollection<mygroupeproduit> Listeclients
        {
            get
            {
                try
                {
                    return _Listeclients;
                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {
                _Listeclients = value;
                this.RaisePropertyChanged(x => x.Listeclients);
            }
        }

        /// <summary>
        /// Assigning the value already held does nothing, which avoids a second filter pass. A
        /// non-null value runs Valider before the change is announced, and null only clears the
        /// selection.
        /// </summary>
        public mygroupeproduit Selectedclient
        {
            get
            {
                return mySelectedclient;
            }
            set
            {
                if (mySelectedclient == value)
                {
                    return;
                }

                mySelectedclient = value;
                if (mySelectedclient != null)
                {
                    Valider();
                }
                this.RaisePropertyChanged(x => x.Selectedclient);
            }
        }

        /// <summary>
        /// Users are loaded once, untracked, and cached for the lifetime of the view model; on
        /// error the getter returns null.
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
        /// States are loaded once in priorite order; this list feeds the Etat grouping, and its
        /// count decides in filterpcommande whether every state is selected.
        /// </summary>
        public ObservableCollection<etatpcommande> etats
        {
            get
            {
                try
                {
                    if (_etats == null)
                    {
                        _etats = new ObservableCollection<etatpcommande>(mycontext.etatpcommandes.OrderBy(x => x.priorite));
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

        public string TileClient { get; set; }


        protected override void OnInitializeInRuntime()
        {
            base.OnInitializeInRuntime();
        }
        /// <summary>
        /// Opens the order editor as a modal window with no primary key, so it creates a new order;
        /// the document key includes the long date, and mydbinit.typecommandeid is handed to the
        /// editor.
        /// </summary>
        public override void New()
        {
            try
            {
                var vmItem = pcommandeViewModel.Create(null, new ViewModelInitInfo() { PrimaryKey = null, IsSharedTreeRoot = false }, $"pcommandeViewNew{ DateTime.Now.ToLongDateString()}", mydbinit.typecommandeid);
                vmItem.ParentViewModel = this;
                var lk = new Views.pcommandeView(vmItem) { Title = "Nouveau Commande Prod" };
                lk.ShowDialog();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// A null row is ignored; otherwise the editor opens modally on that order's id, and the
        /// window title shows its pcommandenumero.
        /// </summary>
        public override void Edit(pcommande projectionEntity)
        {
            try
            {
                if (projectionEntity != null)
                {
                    var vmItem = pcommandeViewModel.Create(null, new ViewModelInitInfo() { PrimaryKey = projectionEntity.pcommandeid, IsSharedTreeRoot = false }, $"pcommande {projectionEntity.pcommandeid}", mydbinit.typecommandeid);
                    vmItem.ParentViewModel = this;
                    var lk = new Views.pcommandeView(vmItem) { Title = $"Commande Propd {projectionEntity.pcommandenumero}" };
                    lk.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Checks run in order: null row, already transferred order, the "deletedocvente" right,
        /// then a Yes/No confirmation; any failed check returns without deleting.
        /// </summary>
        public override void Delete(pcommande projectionEntity)
        {
            try
            {
                if (projectionEntity == null) return;
                if (projectionEntity.transfere == true) return;
                if (mydbinit.verifdroitbyname("deletedocvente") == false) { DXMessageBox.Show("Suppression non autorisé"); return; }
                if (DXMessageBox.Show("Confirmation", Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    return;
                }

                // The removal goes through a fresh departmentContext, separate from mycontext; an
                // error inside is shown here, and the method still goes on to notify the deletion
                // and reload.
                using (var mycontext = new departmentContext())
                {
                    try
                    {
                        mycontext.pcommandes.Remove(projectionEntity);
                        mycontext.SaveChanges();
                    }
                    catch (Exception ex)
                    {
                        DXMessageBox.Show(ex.Message);

                    }

                }
                // The base class is told the key that was removed, then the entities are reloaded.
                OnEntityDeleted(projectionEntity.pcommandeid, projectionEntity);
                LoadEntities(true);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }



        /// <summary>
        /// After the base reload, the saved view list is read again; Myviewid is restored to its
        /// previous value, which sends "Myviewrefrech" once loadgrid has run.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();
            if (refrechcolumns)
            {
                var mytempview = Myviewid;
                _view = mydbinit.GetListMasterview("pcommandeCollectionView", mycontext);
                this.RaisePropertyChanged(x => x.Lookupviews);
                Myviewid = mytempview;
                this.RaisePropertyChanged(x => x.Myviewid);
            }
        }
        /// <summary>
        /// Attached by loadgrid from the view; it stays null until then, and every use is guarded.
        /// </summary>
        public GridControl grid_detail { get; set; }
        int _Myviewid;
        /// <summary>
        /// Each assignment sends the "Myviewrefrech" message through the default Messenger, but
        /// only after loadgrid has cleared _is_first and while refrechcolumns is true.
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
                if (_is_first == false && refrechcolumns)
                {
                    Messenger.Default.Send("Myviewrefrech");
                }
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
        /// Every read queries the views again. When there are none and no masterviewclasse row
        /// named pcommandeCollectionView exists, the getter adds that row and a public Standard
        /// view in its own context, then reads again. If the class row exists but has no views, an
        /// empty list is returned; any error returns null.
        /// </summary>
        public List<masterview> Lookupviews
        {
            get
            {
                try
                {
                    _view = mydbinit.GetListMasterview("pcommandeCollectionView", mycontext);
                    if (_view.Any() == false)
                    {
                        var chk = mycontext.masterviewclasses.AsNoTracking().Where(x => x.libelle == "pcommandeCollectionView").FirstOrDefault();
                        if (chk == null)
                        {
                            try
                            {
                                using (var mycontext = new departmentContext())
                                {
                                    mycontext.masterviewclasses.Add(new masterviewclasse() { libelle = "pcommandeCollectionView", tablename = "pcommande", titre = "Commande Production", isvisible = true });
                                    mycontext.masterviews.Add(new masterview() { classename = "pcommandeCollectionView", libelle = "Standard", standard = true, ispublic = true, showcriteria = true });
                                    mycontext.SaveChanges();
                                }
                            }
                            catch (Exception)
                            {
                            }
                            _view = mydbinit.GetListMasterview("pcommandeCollectionView", mycontext);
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
        /// Clears the dates, the state selection and their summary texts, then filters again; the
        /// grouping and its group list are left as they are.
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

        /// <summary>
        /// A date change must rebuild the group list, because the Client, Utilisateur, Commercial
        /// and Mois values depend on the period; RemplirGroupe then filters through Valider.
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
        /// Applies the current filter, closes whatever ISOPEN is bound to, hides the column of the
        /// grouped dimension and rebuilds the summary text.
        /// </summary>
        [Command]
        public void Valider()
        {
            try
            {

                // Nothing is filtered before firststart has marked the screen as loaded.
                if (!_isloaded) return;
                ISOPEN = false;
                this.RaisePropertyChanged(x => x.ISOPEN);

                filterpcommande();
                if (grid_detail != null)
                {
                    // A grouped dimension has a single value on every row, so its column is
                    // hidden: with TypeGroupe Client, client.nom is hidden and the other three are
                    // shown.
                    if (grid_detail.Columns.Where(x => x.FieldName == "client.nom").FirstOrDefault() != null)
                    {
                        grid_detail.Columns.Where(x => x.FieldName == "client.nom").FirstOrDefault().Visible = TypeGroupe != "Client";
                    }
                    if (grid_detail.Columns.Where(x => x.FieldName == "employee.name").FirstOrDefault() != null)
                    {
                        grid_detail.Columns.Where(x => x.FieldName == "employee.name").FirstOrDefault().Visible = TypeGroupe != "Commercial";
                    }
                    if (grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault() != null)
                    {
                        grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault().Visible = TypeGroupe != "Utilisateur";
                    }
                    if (grid_detail.Columns.Where(x => x.FieldName == "etatpcommande.libelle").FirstOrDefault() != null)
                    {
                        grid_detail.Columns.Where(x => x.FieldName == "etatpcommande.libelle").FirstOrDefault().Visible = TypeGroupe != "Etat";
                    }
                }

                // Joins the group, date, state and status summaries into the filter banner; empty
                // parts leave only spacing.
                Tilefiltre = "Filtre     " + TileClient + "    " + MycurrentFilterDate + "   " + Tileetat + "         " + Tilestatus;
                this.RaisePropertyChanged(x => x.Tilefiltre);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Builds one expression from the state filter, the date filter and the group filter, and
        /// hands it to FilterExpression; errors are shown and leave the previous filter in place.
        /// </summary>
        private void filterpcommande()
        {
            try
            {
                // With grouping on and nothing selected, the list is emptied.
                if (IsGroup && Selectedclient == null) { TileClient = ""; this.RaisePropertyChanged(x => x.TileClient); FilterExpression = m => false; return; }
                System.Linq.Expressions.Expression<Func<pcommande, bool>> _datefilter = null;
                System.Linq.Expressions.Expression<Func<pcommande, bool>> _isoldfilter = null;

                MycurrentFilterDate = "";

                CultureInfo uiCulture = CultureInfo.CurrentCulture;

                // Ids of the states ticked in the multi-select; a null selection counts as none.
                List<int> distetatid = new List<int>();
                if (Selectedetats != null)
                {
                    foreach (etatpcommande item in Selectedetats)
                    {
                        distetatid.Add(item.etatpcommandeid);
                    }
                }

                bool isetat = true;
                // Selecting no state or every state means no state filter: with 5 states and 2
                // ticked, the filter keeps those 2, and Tileetat lists their names after "Etat :".
                if (distetatid.Count == 0 || distetatid.Count == etats.Count) isetat = false;
                if (isetat)
                {
                    Tileetat = "Etat :";
                    foreach (var item in etats.Where(x => distetatid.Contains(x.etatpcommandeid)))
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

                // This expression is always assigned, so complexFilter below always starts from
                // it; when isetat is false it keeps every row.
                _isoldfilter = m => isetat ? distetatid.Contains(m.etatpcommandeid) : true;
                if (datedebut.HasValue && datefin.HasValue)
                {
                    // Both sides are compared on Date, so the time part of datedebut is dropped: a
                    // start set at 14:30 still includes that morning's orders.
                    _datefilter = m => m.pcommandedate.Date >= Convert.ToDateTime(datedebut).Date && m.pcommandedate.Date <= Convert.ToDateTime(datefin).Date;
                    MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString() + " AU :" + Convert.ToDateTime(datefin).ToShortDateString();
                }
                else
                {
                    if (datedebut.HasValue)
                    {

                        _datefilter = m => m.pcommandedate.Date >= Convert.ToDateTime(datedebut).Date;
                        MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString();


                    }
                    else if (datefin.HasValue)
                    {

                        _datefilter = m => m.pcommandedate.Date <= Convert.ToDateTime(datefin).Date;
                        MycurrentFilterDate = "Date  AU :" + Convert.ToDateTime(datefin).ToShortDateString();

                    }

                }
                System.Linq.Expressions.Expression<Func<pcommande, bool>> complexFilter = null;
                // _isoldfilter is never null here, so complexFilter is always set before a group
                // filter is added to it.
                if (_isoldfilter != null && _datefilter != null)
                {
                    complexFilter = And(_datefilter, _isoldfilter);
                }
                else if (_isoldfilter != null)
                {
                    complexFilter = _isoldfilter;
                }
                else if (_datefilter != null)
                {
                    complexFilter = _datefilter;
                }


                System.Linq.Expressions.Expression<Func<pcommande, bool>> mygroupefilter = null;
                TileClient = "";
                if (IsGroup)
                {
                    switch (TypeGroupe)
                    {
                        case "Client":

                            TileClient = "Client :" + Selectedclient.libelle;
                            // The expression reads the Selectedclient property rather than a copy
                            // of its id, so the value used is the one current when the query runs.
                            mygroupefilter = m => m.clientid == Selectedclient.id;
                            complexFilter = And(complexFilter, mygroupefilter);
                            break;
                        case "Utilisateur":

                            TileClient = "User :" + Selectedclient.libelle;
                            // An id of 0 selects orders with no user; any positive id matches that
                            // user.
                            mygroupefilter = m => Selectedclient.id > 0 ? m.userid == Selectedclient.id : m.userid == null;
                            complexFilter = And(complexFilter, mygroupefilter);
                            break;
                        case "Commercial":

                            TileClient = "Commercial :" + Selectedclient.libelle;
                            // The "Vide" entry has id 0, so choosing it keeps only orders without
                            // an employee.
                            mygroupefilter = m => Selectedclient.id > 0 ? m.employeeid == Selectedclient.id : m.employeeid == null;
                            complexFilter = And(complexFilter, mygroupefilter);
                            break;

                        case "Etat":
                            TileClient = "Etat :" + Selectedclient.libelle;
                            mygroupefilter = m => m.etatpcommandeid == Selectedclient.id;
                            complexFilter = And(complexFilter, mygroupefilter);

                            break;
                        case "Mois":
                            int annee = 0;
                            int mois = 0;
                            // Splits the six-digit yyyyMM id back into its parts: the first four
                            // digits are the year and the last two the month, so an id ending in
                            // 07 gives month 7.
                            string _id = Selectedclient.id.ToString();
                            annee = Convert.ToInt32(_id.Substring(0, 4));
                            mois = Convert.ToInt32(_id.Substring(4, 2));

                            TileClient = "Mois :" + Selectedclient.libelle;
                            mygroupefilter = m => m.pcommandedate.Year == annee && m.pcommandedate.Month == mois;
                            complexFilter = And(complexFilter, mygroupefilter);
                            break;
                        default:

                            break;
                    }
                }
                this.RaisePropertyChanged(x => x.TileClient);
                // The base class applies this expression to its entities; the group filter is
                // included only when IsGroup is true.
                FilterExpression = complexFilter;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }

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
                        if (grid_detail.Columns.Where(x => x.FieldName == "client.nom").FirstOrDefault() != null)
                        {
                            grid_detail.Columns.Where(x => x.FieldName == "client.nom").FirstOrDefault().Visible = TypeGroupe != "Client";
                        }
                        if (grid_detail.Columns.Where(x => x.FieldName == "employee.name").FirstOrDefault() != null)
                        {
                            grid_detail.Columns.Where(x => x.FieldName == "employee.name").FirstOrDefault().Visible = TypeGroupe != "Commercial";
                        }
                        if (grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault() != null)
                        {
                            grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault().Visible = TypeGroupe != "Utilisateur";
                        }
                        if (grid_detail.Columns.Where(x => x.FieldName == "etatpcommande.libelle").FirstOrDefault() != null)
                        {
                            grid_detail.Columns.Where(x => x.FieldName == "etatpcommande.libelle").FirstOrDefault().Visible = TypeGroupe != "Etat";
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

        [Command]
        public void Print(string obj)
        {
            try
            {
                switch (obj)
                {
                    case "0":
                        break;
                    case "2":
                        break;
                    case "1":
                        string filtertxt = "";
                        if (datedebut.HasValue)
                        {
                            filtertxt += "Periode DU : " + datedebut.Value.ToShortDateString();
                        }
                        if (datefin.HasValue)
                        {
                            filtertxt += " AU : " + datefin.Value.ToShortDateString();
                        }
                        // Copies the grid's visible rows, in their filtered and sorted order, as
                        // pcommande items.
                        var _mysrc = new ObservableCollection<pcommande>((grid_detail.VisibleItems as ObservableCollection<object>).Select(x => x as pcommande).ToList());
                        break;
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
    }


}
