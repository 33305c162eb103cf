
/*
 * Drives a grid of sales quotes (cdevis) whose rows are narrowed by a date range, a set of
 * selected states, and an optional grouping: one client, user, employee, month or state picked
 * from a side list. The constructor picks the saved grid view and a start date, then firststart
 * chooses the grouping from the user's rights and calls RemplirGroupe, which fills Listeclients
 * from the database. Setting Selectedclient or calling Valider runs filtercdevis, which builds a
 * LINQ expression and assigns it to the inherited FilterExpression. The _isloaded flag must be set
 * before Valider will filter, and loadgrid clears _is_first once the grid control is captured.
 * New, Edit, Delete and Print act on single quotes or on the visible rows.
 */
using Galvalia.ViewModels;


using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using Galvalia.Views;

using MailKit.Search;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;

using System.Windows.Automation.Peers;

using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Core;
using Microsoft.EntityFrameworkCore;

using Galvalia.Common;
using Galvalia.Localization;

namespace Galvalia.ViewModels
{
    public class cdevisCollectionViewModel : Galvalia.Common.CollectionViewModel<cdevis, long, IdepartmentContextUnitOfWork>
    {

        public System.Windows.Input.ICommand FilterCommand { get; set; }
        /// <summary>
        /// Backing list for the grouping side list, replaced wholesale by RemplirGroupe each time
        /// the grouping or the date range changes.
        /// </summary>
        ObservableCollection<mygroupeproduit> _Listeclients = new ObservableCollection<mygroupeproduit>();

        public ObservableCollection<mygroupeproduit> Listeclients
        {
            get {
                try
                {
                    return _Listeclients;
                }
                catch (Exception ex)
                {
                }
                return null; }
            set { _Listeclients = value; this.RaisePropertyChanged(x => x.Listeclients); }
        }

        mygroupeproduit mySelectedclient;
        /// <summary>
        /// Currently chosen group entry; filtercdevis reads its id and libelle to build the group
        /// predicate and the caption text.
        /// </summary>
        public mygroupeproduit Selectedclient
        {
            get { return mySelectedclient; }
            set
            {
                // The equality guard means assigning the same object again does nothing, so it
                // neither refilters nor raises a change notification.
                if (mySelectedclient == value)
                    return;
                mySelectedclient = value;
                // A non-null selection refilters at once; clearing the selection to null does not,
                // so callers that may clear it call Valider themselves afterwards.
                if (mySelectedclient != null)
                    this.Valider();
                 this.RaisePropertyChanged(x => x.Selectedclient);
            }
        }
        /// <summary>
        /// Plain text naming the grouping dimension: "Tous" for none, or "Client", "Utilisateur",
        /// "Commercial", "Mois" or "Etat"; every switch in this class matches on these exact
        /// strings.
        /// </summary>
        public string TypeGroupe { get; set; }
        /// <summary>
        /// True when rows are limited to the selected group entry; with it true and no selection,
        /// filtercdevis shows no rows at all.
        /// </summary>
        public bool IsGroup { get; set; }
        /// <summary>
        /// Stays true until loadgrid runs; while true, Myviewid changes send no refresh message and
        /// RemplirGroupe("0") returns without rebuilding the list.
        /// </summary>
        private bool _is_first = true;
        public static cdevisCollectionViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        {
            return ViewModelSource.Create(() => new cdevisCollectionViewModel(unitOfWorkFactory));
        }

        /// <summary>
        /// Set once by firststart (or OnLoaded) after the grouping has been chosen; Valider does
        /// nothing while it is false.
        /// </summary>
        bool _isloaded = false;
        /// <summary>
        /// Gates both the column-refresh message in the Myviewid setter and the master-view reload
        /// in Refresh; nothing in this class sets it to false.
        /// </summary>
        bool refrechcolumns = true;
        /// <summary>
        /// Falls back to the UnitOfWorkSource factory when none is passed, and projects each quote
        /// through cdevis.GetdevisInfo.
        /// </summary>
        protected cdevisCollectionViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.cdeviss, x => cdevis.GetdevisInfo(x))
        {
             Classename = "cdevisCollectionView";
                this.RaisePropertyChanged(x => x.Classename);
                // A view flagged isdefault wins; otherwise the first view flagged standard is
                // used; if neither exists, Myviewid keeps its default of zero.
                masterview defaultview = Lookupviews?.Where(x => x.isdefault == true).FirstOrDefault();
                if (defaultview != null)
                {
                    this.Myviewid = defaultview.masterviewid;
                }
                else
                {
                    masterview standardview = Lookupviews?.Where(x => x.standard == true).FirstOrDefault();
                    if (standardview != null)
                    {
                        this.Myviewid = standardview.masterviewid;
                        this.RaisePropertyChanged(x => x.Myviewid);
                    }
                }
                // Both values come from the current user's rights: modedevisid picks the starting
                // grouping and reculventeid the number of days to look back.
                Myafficheid = mydbinit.CurrentUser.userdroit.modedevisid;
                Myreculid = mydbinit.CurrentUser.userdroit.reculventeid;
                // With a positive look-back the range starts that many days before now, for
                // example 30 gives the moment 30 days ago; zero or a negative value starts the
                // range on January 1 of the current year.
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
                
                // Runs last so that the start date and the grouping mode are already set when the
                // group list is queried.
                firststart();
        }
       /// <summary>
       /// Chooses the grouping from Myafficheid the first time only: 1 means no grouping, while 0,
       /// 2, 3, 4 and 5 map to client, user, employee, month and state. A value outside 0 to 5
       /// leaves TypeGroupe null, and RemplirGroupe then treats it as "Tous".
       /// </summary>
       void firststart()
        {
            try
            {
                // Before the first load there is no earlier selection worth keeping, so it is
                // forced to null.
                mygroupeproduit oldgroupe = Selectedclient;
                if (_isloaded == false)
                    oldgroupe = null;
                if (_isloaded == false)
                {
                    _isloaded = true;
                    // _isloaded is set true before RemplirGroupe and Valider run, because Valider
                    // returns early while the flag is false.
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
                    RemplirGroupe(TypeGroupe);
                    Valider();
                }
                // On later calls this reassigns the same object, so the setter's equality guard
                // returns early.
                if (oldgroupe != null)
                {
                    Selectedclient = oldgroupe;
                }
                // If grouping is on but nothing is selected, the first list entry is taken, which
                // triggers Valider through the setter.
                if (IsGroup && Selectedclient == null)
                {
                    Selectedclient = Listeclients.FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// After the base class assigns its entity collection, the captured grid is pointed at that
        /// same collection directly.
        /// </summary>
        protected override void OnEntitiesAssigned(Func<cdevis> getSelectedEntityCallback)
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
        protected override void OnEntitiesLoaded(IdepartmentContextUnitOfWork unitOfWork, IEnumerable<cdevis> entities)
        {
            base.OnEntitiesLoaded(unitOfWork, entities);
            return;
        }
        /// <summary>
        /// Because the constructor has already run firststart, _isloaded is normally true here, and
        /// the block only falls back to the first group entry when there is no selection.
        /// </summary>
        public override void OnLoaded()
        {
            try
            {
                // Set before base.OnLoaded so that the base load sees it.
                MyfirstSorting = true;
                base.OnLoaded();
                mygroupeproduit oldgroupe = Selectedclient;
                if (_isloaded == false)
                    oldgroupe = null;
                if (_isloaded == false)
                {
                    _isloaded = true;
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
                    RemplirGroupe(TypeGroupe);
                    Valider();
                }
                if (oldgroupe != null)
                {
                    Selectedclient = oldgroupe;
                }
                if (IsGroup && Selectedclient == null)
                {
                    Selectedclient = Listeclients.FirstOrDefault();
                }
            }
            catch(Exception ex) 
            {
            }
        }
        public int TypefilterIndex { get; set; }



        /// <summary>
        /// Rebuilds the group side list for a grouping and then refilters. A grouping name (or
        /// combo item) switches grouping and selects a default entry. The special value "0"
        /// rebuilds the list for the current grouping and keeps the old selection, and it is
        /// ignored before the grid is loaded or when grouping is off.
        /// </summary>
        [Command]
        public void RemplirGroupe(object obj)
        {
            try
            {
                // A null argument means no grouping; "0" keeps TypeGroupe as it is; any other
                // value becomes the new TypeGroupe.
                if (obj == null)
                {
                    TypeGroupe = "Tous";
                }
                else
                    if (obj.ToString() != "0")
                    TypeGroupe = obj.ToString();
                else
                    if (_is_first == true || _isloaded == false || TypeGroupe.Contains("Tous"))
                    return;

                // Strips the text a DevExpress combo box item produces from ToString (type name,
                // non-breaking space, colon), leaving only the item caption such as "Client".
                TypeGroupe = TypeGroupe.Replace("DevExpress.Xpf.Editors.ComboBoxEditItem\u00A0: ", "");
                // This test uses the raw argument, so a prefixed "Tous" item also turns grouping
                // off; the list is left as it was and only the filter is rebuilt.
                if (obj==null || obj.ToString().Contains("Tous"))
                {
                    IsGroup = false;
                    this.RaisePropertyChanged(x => x.IsGroup);
                    Valider();
                    return;
                }
                // Saved before the list is replaced so the "0" path can put the same selection
                // back.
                mygroupeproduit oldgroupe = Selectedclient;
                Listeclients= new ObservableCollection<mygroupeproduit>();
               
                switch (TypeGroupe.Replace("DevExpress.Xpf.Editors.ComboBoxEditItem\u00A0: ",""))
                {
                    case "Client":
                        // Only clients that have a quote inside the current date range are listed;
                        // each bound of the range applies only when that date is set.
                        var distclt = mycontext.cdeviss.AsNoTracking().Where(x=> true && (datedebut.HasValue == true ? x.cdevisdate.Date >= datedebut : true) && (datefin.HasValue == true ? x.cdevisdate.Date <= datefin : true)).Select(x =>  x.clientid).Distinct().ToList();
                        if (distclt != null)
                        {
                            // Clients are ordered by solde, highest first, so the default
                            // selection on a grouping change is the client with the largest solde.
                            var mylist2 = mycontext.clients.AsNoTracking().Where(x => distclt.Contains(x.clientid)).OrderByDescending(x => x.solde).Select(x => new mygroupeproduit { id = x.clientid, libelle = x.nom });
                            Listeclients = new ObservableCollection<mygroupeproduit>(mylist2);
                            // Setting Selectedclient here already calls Valider through the
                            // setter; the method calls Valider again at its end.
                            if (obj.ToString() != "0")
                                Selectedclient = Listeclients.FirstOrDefault();
                            else
                                Selectedclient = oldgroupe;
                            break;
                        }
                        Listeclients.Clear();
                        this.RaisePropertyChanged(x => x.Listeclients);
                        if (obj.ToString() != "0")
                            Selectedclient = Listeclients.FirstOrDefault();
                        else
                            Selectedclient = oldgroupe;
                        break;
                    case "Utilisateur":
                         // Distinct user ids taken from quotes in the date range that have a user.
                         var mydata = mycontext.cdeviss.AsNoTracking().Where(x => x.userid != null && (datedebut.HasValue == true ? x.cdevisdate.Date >= datedebut : true) && (datefin.HasValue == true ? x.cdevisdate.Date <= datefin : true)).Select(x => x.userid).Distinct().ToList();
                        if (mydata != null)
                        {
                            // The logged-in user is always added even without quotes, which lets
                            // the default selection below find the current user.
                            var mylist = myusers.Where(x =>x.userid == mydbinit.userid || mydata.Contains(x.userid)).Select(x => new mygroupeproduit { id = x.userid, libelle = x.login }).OrderBy(x=>x.id);
                            Listeclients = new ObservableCollection<mygroupeproduit>(mylist);
                        }
                        else
                        {
                            Listeclients.Clear();
                        }
                        this.RaisePropertyChanged(x => x.Listeclients);
                        if (obj.ToString() != "0")
                        {
                            // Defaults to the logged-in user rather than the first entry; if that
                            // user is not in the list, the selection becomes null and the grid
                            // shows nothing.
                            Selectedclient = Listeclients.Where(x => x.id == mydbinit.userid).FirstOrDefault();
                        }
                        else
                            Selectedclient = oldgroupe;
                        break;
                    case "Commercial":
                        // Left as a query rather than a list and used inside the employees query
                        // below.
                        var data2 = mycontext.cdeviss.AsNoTracking().Where(x => x.employeeid != null && (datedebut.HasValue == true ? x.cdevisdate.Date >= datedebut : true) && (datefin.HasValue == true ? x.cdevisdate.Date <= datefin : true)).Select(x => x.employeeid).Distinct();
                        if (data2 == null)
                        {
                            Listeclients.Clear();
                            Listeclients.Add(new mygroupeproduit { id = 0, libelle = "Vide" });
                            this.RaisePropertyChanged(x => x.Listeclients);
                            if (obj.ToString() != "0")
                                Selectedclient = Listeclients.FirstOrDefault();
                            else
                                Selectedclient = oldgroupe;
                            break;
                        }
                        else
                        {
                            // An entry with id 0, such as "Vide", makes filtercdevis match quotes
                            // whose employeeid is null.
                            var mylist = mycontext.employees.Where(x => data2.Contains(x.employeeid)).Select(x => new mygroupeproduit { id = x.employeeid, libelle = x.name }).OrderBy(x => x.id);
                            Listeclients = new ObservableCollection<mygroupeproduit>(mylist);
                            this.RaisePropertyChanged(x => x.Listeclients);
                            if (obj.ToString() != "0")
                                Selectedclient = Listeclients.FirstOrDefault();
                            else
                                Selectedclient = oldgroupe;
                        }
                        break;
                    case "Etat":
                        // Lists every state from the cached etats collection, whatever the date
                        // range.
                        Listeclients = new ObservableCollection<mygroupeproduit>(etats.Select(x=> new mygroupeproduit { id = x.etatdevisid, libelle = x.libelle }));
                        this.RaisePropertyChanged(x => x.Listeclients);
                        if (obj.ToString() != "0")
                            Selectedclient = Listeclients.FirstOrDefault();
                        else
                            Selectedclient = oldgroupe;
                        break;
                    case "Mois":

                        // Month entries come from quotes in the date range, grouped by year and
                        // month of cdevisdate.
                        var gr = mycontext.cdeviss.AsNoTracking().Where(x => true && (datedebut.HasValue == true ? x.cdevisdate.Date >= datedebut : true) && (datefin.HasValue == true ? x.cdevisdate.Date <= datefin : true));
                        var hh = gr.GroupBy(x => new { x.cdevisdate.Year, x.cdevisdate.Month });
                        // The id packs year and two-digit month into one number: March 2024
                        // becomes "2024" + "03" = 202403. filtercdevis unpacks it with Substring.
                        // The label uses the current culture's month name.
                        var listemois = hh.Select(x => new { moisannee = System.Globalization.DateTimeFormatInfo.CurrentInfo.GetMonthName(x.Key.Month) + " " + x.Key.Year, id = Convert.ToInt32(x.Key.Year.ToString() + x.Key.Month.ToString("00")) }).ToList();
                        if (listemois != null)
                        {
                            Listeclients = new ObservableCollection<mygroupeproduit>(listemois.Select(x=> new mygroupeproduit { id = x.id, libelle = x.moisannee }).OrderBy(x => x.id));
                        }
                        else
                        {
                            Listeclients.Clear();
                        }
                        this.RaisePropertyChanged(x => x.Listeclients);
                        if (obj.ToString() != "0")
                        {
                           // Prefers the current month's entry built with the same packing, and
                           // falls back to the first month in the list when the range has no quote
                           // this month.
                           var  tr=   Listeclients.Where(x => x.id == Convert.ToInt32(System.DateTime.Now.Year.ToString()+ System.DateTime.Now.Month.ToString("00"))).FirstOrDefault();
                            if (tr!=null)
                                Selectedclient =tr ;
                            else
                                Selectedclient= Listeclients.FirstOrDefault();

                        }   
                        else
                            Selectedclient= oldgroupe;
                        break;
                        
                    default:
                        break;
                }
                // Reached for every grouping except "Tous", which returned earlier.
                IsGroup = true;

                this.RaisePropertyChanged(x => x.IsGroup);
                
                Valider();
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Users are read once without change tracking and cached; later reads reuse the cache
        /// until the setter replaces it.
        /// </summary>
        private ObservableCollection<user> _myusers;
        public ObservableCollection<user> myusers
        {
            get {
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
                }
    return null; }
            set { _myusers = value; this.RaisePropertyChanged(x => x.myusers); }
        }
        /// <summary>
        /// States are loaded once from mycontext and cached; they feed the "Etat" grouping and the
        /// state-filter caption.
        /// </summary>
        private ObservableCollection<etatdevis> _etats;
        public ObservableCollection<etatdevis> etats
        {
            get {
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
    return null; }
            set { _etats = value; this.RaisePropertyChanged(x => x.etats); }
        }

        /// <summary>
        /// Group part of the filter caption, rebuilt by filtercdevis on every filter pass.
        /// </summary>
        public string TileClient { get; set; }
        protected override void OnInitializeInRuntime()
        {
            base.OnInitializeInRuntime();
            // Initial filter: only quotes with revisionnumero 0. Every predicate built later in
            // filtercdevis keeps this condition, except the one used when no group entry is
            // selected.
            FilterExpression = m => m.revisionnumero == 0;

        }

        /// <summary>
        /// Opens a tab for a new quote whose detail view model has its own unit of work, with this
        /// list set as its parent.
        /// </summary>
        public override void New()
        {
            try
            {


                ViewModelInitInfo information = new ViewModelInitInfo
                {
                    UnitOfWorkPolicy = UnitOfWorkPolicy.Individual,
                    UnitOfWorkFactory = null,
                    IsSharedTreeRoot = false
                };
                // The key combines a fixed prefix and the long date string, which carries the day
                // but no time of day.
                var viewKey = "cdevisViewNew" + DateTime.Now.ToLongDateString();

                cdevisViewModel viewModel = cdevisViewModel.Create(null, information, viewKey);
                viewModel.ParentViewModel = this;
                
                // The saisiegridrow setting chooses between the window-style editor, which also
                // takes the view model in its constructor, and the standard view.
                if (mydbinit.saisiegridrow)
                {
                   
                    DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new cdeviswindowView(viewModel) { DataContext = viewModel }, "Nouveau Devis Vente", viewKey));
                }
                else
                {
                   
                    DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new cdevisView { DataContext = viewModel }, "Nouveau Devis Vente", viewKey));
                }
            }
            catch (Exception ex2)
            {
                DXMessageBox.Show(ex2.Message);
            }
        }
        /// <summary>
        /// Opens the selected quote in a detail tab, loading it by cdevisid through an individual
        /// unit of work; a null entity does nothing.
        /// </summary>
        public override void Edit(cdevis projectionEntity)
        {
            try
            {
                if (projectionEntity != null)
                {
                    ViewModelInitInfo information = new ViewModelInitInfo
                    {
                        UnitOfWorkPolicy = UnitOfWorkPolicy.Individual,
                        PrimaryKey = projectionEntity.cdevisid,
                        UnitOfWorkFactory = null,
                        IsSharedTreeRoot = false
                    };
                    // The key depends only on the quote id, so opening the same quote twice gives
                    // the same key.
                    var viewKey = string.Format("cdevis {0}", projectionEntity.cdevisid);

                    cdevisViewModel viewModel = cdevisViewModel.Create(null, information, viewKey);
                    viewModel.ParentViewModel = this;
                    if (mydbinit.saisiegridrow)
                    {
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new cdeviswindowView(viewModel) { DataContext = viewModel }, string.Format("Devis CLient {0}", projectionEntity.cdevisnumero), viewKey));

                    }
                    else
                    {
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new cdevisView { DataContext = viewModel }, string.Format("Devis CLient {0}", projectionEntity.cdevisnumero), viewKey));

                    }

                }

            }
            catch (Exception ex2)
            {
                DXMessageBox.Show(ex2.Message);
            }
        }

        /// <summary>
        /// Checks run in order before any database work: no entity, a quote already transferred
        /// (left without a message), missing "deletedocvente" right, then the user's confirmation.
        /// </summary>
        public override void Delete(cdevis projectionEntity)
        {
            try
            {
                if (projectionEntity == null)
                    return;

                if (projectionEntity.transfere == true)
                {
                    return;
                }
                if (mydbinit.verifdroitbyname("deletedocvente") == false)
                {
                    DXMessageBox.Show("Suppression non autorisé");
                    return;
                }

                if (DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
                    return;
                // Deletion uses a new departmentContext, separate from mycontext, which is
                // disposed when the block ends.
                using (departmentContext context = new departmentContext())
                {
                    try
                    {
                        // Remove on an entity this new context does not track attaches it and
                        // marks it deleted, so SaveChanges issues the delete by key.
                        context.cdeviss.Remove(projectionEntity);
                        context.SaveChanges();
                    }
                    catch (Exception ex)
                    {

                        DXMessageBox.Show(ex.Message);
                    }

                }

                // After the delete, the base class is told about the removed entity and the list
                // is reloaded.
                OnEntityDeleted(projectionEntity.cdevisid, projectionEntity);
                LoadEntities(true);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }



        }
        /// <summary>
        /// After the base refresh, reloads the list of saved grid views and puts back the view id
        /// that was active before.
        /// </summary>
        public override void Refresh()
        {
            try
            {
                base.Refresh();
                if (refrechcolumns)
                {
                    var oldid = Myviewid;
                    _view = mydbinit.GetListMasterview("cdevisCollectionView", mycontext);
                    this.RaisePropertyChanged(x => x.Lookupviews);

                    // Reassigning the view id goes through the setter, which sends "Myviewrefrech"
                    // once the grid has been loaded.
                    Myviewid = oldid;
                    this.RaisePropertyChanged(x => x.Myviewid);
                }

            }
            catch (Exception ex)
            {

            }
        }



        /// <summary>
        /// Null until loadgrid captures the control; Valider and OnEntitiesAssigned check for null
        /// before touching it.
        /// </summary>
        public DevExpress.Xpf.Grid.GridControl grid_detail { get; set; }




        public int Myviewid
        {
            get { return _Myviewid; }
            set
            {
                _Myviewid = value;
                this.RaisePropertyChanged(x => x.Myviewid);
                // No message is sent during construction or before loadgrid, when _is_first is
                // still true.
                if (!_is_first && refrechcolumns)
                {

                    Messenger.Default.Send("Myviewrefrech");


                }

            }
        }
        int _Myviewid;

        public masterview Selectedview
        {
            get { return _Selectedview; }
            set { _Selectedview = value; this.RaisePropertyChanged(x => x.Selectedview); }
        }
        masterview _Selectedview;

        List<masterview> _view;
        /// <summary>
        /// Each read queries the master views again and overwrites _view; the stored field is only
        /// what the last read or Refresh returned.
        /// </summary>
        public List<masterview> Lookupviews
        {
            get
            {

                try
                {
                    
                    _view = mydbinit.GetListMasterview("cdevisCollectionView", mycontext);
                    return _view;
                }
                catch (Exception ex)
                {
                }
                return null;
            }
            set { _view = value; this.RaisePropertyChanged(x => x.Lookupviews); }
        }

        /// <summary>
        /// Clears the date range, the state selection and the status text, then refilters. The
        /// group side list is not rebuilt, so it still reflects the earlier date range until
        /// ValiderDate runs.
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
                    Selectedetats.Clear();
              
                Tileetat = "";
                indexstatus = 0;
                Valider();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Called after the dates change: passing TypeGroupe rather than "0" rebuilds the group
        /// list for the new range and resets the selection to the default entry.
        /// </summary>
        [Command]
        public void ValiderDate()
        {
              try  {
                     RemplirGroupe(TypeGroupe);
                }
                catch (Exception ex)
                {
                    DXMessageBox.Show(ex.Message);
                }
        }
        /// <summary>
        /// Rebuilds the filter, then hides the grid column for the current grouping dimension,
        /// since every visible row would show the same value there, and refreshes the caption.
        /// </summary>
        [Command]
        public void Valider()
        {
            try
            {
                // Filtering is suppressed until firststart or OnLoaded has set the grouping. This
                // stops selection changes made during setup from querying early.
                if (_isloaded == false)
                    return;
                // Closes whatever ISOPEN controls before the filter is applied.
                ISOPEN = false;
                this.RaisePropertyChanged(x => x.ISOPEN);
                filtercdevis();
                if (grid_detail != null)
                {

                    // Only columns present in the active grid view are touched, which is why each
                    // is looked up before its visibility is set.
                    if (grid_detail.Columns.Where(x => x.FieldName == "client.nom").FirstOrDefault() != null)
                        grid_detail.Columns.Where(x => x.FieldName == "client.nom").FirstOrDefault().Visible = (TypeGroupe != "Client");

                    if (grid_detail.Columns.Where(x => x.FieldName == "employee.name").FirstOrDefault() != null)
                        grid_detail.Columns.Where(x => x.FieldName == "employee.name").FirstOrDefault().Visible = (TypeGroupe != "Commercial");

                    if (grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault() != null)
                        grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault().Visible = (TypeGroupe != "Utilisateur");

                    if (grid_detail.Columns.Where(x => x.FieldName == "etatdevis.libelle").FirstOrDefault() != null)
                        grid_detail.Columns.Where(x => x.FieldName == "etatdevis.libelle").FirstOrDefault().Visible = (TypeGroupe != "Etat");
  
                   
                }
                // The caption joins the group, date, state and status parts with fixed spacing;
                // empty parts leave only the gaps.
                Tilefiltre = "Filtre     " + TileClient + "    " + MycurrentFilterDate + "   " + Tileetat + "         " + Tilestatus;
                this.RaisePropertyChanged(x => x.Tilefiltre);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }



        /// <summary>
        /// Builds one expression from three parts joined with the inherited And helper: the
        /// revision-and-date condition, the state condition and the group condition. It then
        /// assigns the result to FilterExpression, and also sets the date, state and group caption
        /// texts along the way.
        /// </summary>
        void filtercdevis()
        {
            try
            {
                // With grouping on but nothing selected, the list is emptied rather than being
                // widened to all quotes.
                if (IsGroup && Selectedclient == null)
                {
                    TileClient = ""; this.RaisePropertyChanged(x => x.TileClient); FilterExpression = m => false;
                    return;

                }


               
                Expression<Func<cdevis, bool>> predicateEtat = null;
                // Default when neither date is set: no date limit, but revision 0 still applies.
                Expression<Func<cdevis, bool>> predicateDate = m => m.revisionnumero == 0;
                MycurrentFilterDate = "";

               
                
                // Ids of the states picked in the state filter, gathered so the lambda below can
                // test membership.
                List<int> distetatid = new List<int>();
                if(Selectedetats!=null)
                foreach (etatdevis item in Selectedetats)
                {
                    distetatid.Add(item.etatdevisid);
                }

                Boolean isetat = true;
                // Picking no states or all of them means no state limit. For example, with 5
                // states and 2 picked the limit applies and the caption reads "Etat :" followed by
                // the two labels.
                if (distetatid.Count()==0 || distetatid.Count() == etats.Count())
                {
                    isetat = false;
                }
                if (isetat == true)
                {
                    Tileetat = "Etat :";
                    foreach (var item in etats.Where(x=> distetatid.Contains(x.etatdevisid)))
                    {
                       

                        Tileetat += " " + item.libelle;
                    }
                    this.RaisePropertyChanged(x => x.Tileetat);
                }
                else
                {
                    Tileetat = "";
                    this.RaisePropertyChanged(x => x.Tileetat);
                }
                // isetat and distetatid are captured by the lambda, so the state test is part of
                // the expression even when it always passes.
                predicateEtat = m => isetat == true ? distetatid.Contains(m.etatdevisid) : true;

                // Both bounds compare calendar dates only, so a quote made late on the end day
                // still falls inside the range.
                if (datedebut.HasValue == true && datefin.HasValue == true)
                {
                    predicateDate = m => m.revisionnumero == 0 && m.cdevisdate.Date >= Convert.ToDateTime(datedebut).Date && m.cdevisdate.Date <= Convert.ToDateTime(datefin).Date;

                    MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString() + " AU :" + Convert.ToDateTime(datefin).ToShortDateString();

                }
                else if (datedebut.HasValue == true)
                {
                    predicateDate = m => m.revisionnumero == 0 && m.cdevisdate.Date >= Convert.ToDateTime(datedebut).Date;
                    MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString();
                }
                else if (datefin.HasValue == true)
                {
                    predicateDate = m => m.revisionnumero == 0 && m.cdevisdate.Date <= Convert.ToDateTime(datefin).Date;
                    MycurrentFilterDate = "Date  AU :" + Convert.ToDateTime(datefin).ToShortDateString();
                }

                // Combines the date and state parts; the group part is added below only when
                // grouping is on.
                Expression<Func<cdevis, bool>> predicate = null;
                if (predicateEtat != null && predicateDate != null)
                {
                    predicate = And(predicateDate, predicateEtat);
                }
                else if (predicateEtat != null)
                {
                    predicate = predicateEtat;
                }
                else if (predicateDate != null)
                {
                    predicate = predicateDate;
                }

                Expression<Func<cdevis, bool>> predicategroup = null;
                TileClient = "";

                if (IsGroup)
                {
                    // The id is copied to a local so that each group lambda captures a fixed
                    // number.
                    var selectedclientid = Selectedclient.id;
                    switch (TypeGroupe)
                    {
                        case "Client":
                            TileClient = "Client :" + Selectedclient.libelle;
                            // The lambda captures the current id, not the Selectedclient property.
                            // Changing the selection later without calling Valider again does not
                            // change what an already-built expression reads when it is evaluated.
                            predicategroup = m => m.clientid == selectedclientid;
                            predicate = And(predicate, predicategroup);
                            break;
                        case "Utilisateur":
                            TileClient = "User :" + Selectedclient.libelle;
                            // A positive id matches that user; an id of 0 or less matches quotes
                            // with no user.
                            predicategroup = m => selectedclientid > 0 ? m.userid == selectedclientid : m.userid == null;
                            predicate = And(predicate, predicategroup);
                            break;
                        case "Commercial":
                            TileClient = "Commercial :" + Selectedclient.libelle;
                            // Same rule for employees: the id-0 entry ("Vide") matches quotes
                            // without an employee.
                            predicategroup = m => selectedclientid > 0 ? m.employeeid == selectedclientid : m.employeeid == null;
                            predicate = And(predicate, predicategroup);
                            break;
                        case "Etat":
                            TileClient = "Etat :" + Selectedclient.libelle;
                            predicategroup = m => m.etatdevisid == selectedclientid;
                            predicate = And(predicate, predicategroup);
                            break;
                        case "Mois":
                            // Unpacks the month id built in RemplirGroupe: 202403 gives year 2024
                            // from the first four digits and month 3 from the next two.
                            int annee = 0; int mois = 0;

                            string idmois = Selectedclient.id.ToString();
                            annee = Convert.ToInt32(idmois.Substring(0, 4));
                            mois = Convert.ToInt32(idmois.Substring(4, 2));
                            TileClient = "Mois :" + Selectedclient.libelle;
                            predicategroup = m => m.cdevisdate.Year == annee && m.cdevisdate.Month == mois;
                            predicate = And(predicate, predicategroup);
                            break;
                        default:
                            break;
                    }
                }

                this.RaisePropertyChanged(x => x.TileClient);

                // This is the only place a full filter, not the empty one, reaches
                // FilterExpression.
                FilterExpression = predicate;

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }




        /// <summary>
        /// Receives the grid control from the view. On the first call it stores the control,
        /// applies the columns of the current saved view, and hides the column for the current
        /// grouping. Later calls only reset the sorting flag and _is_first.
        /// </summary>
        [Command]
        public virtual void loadgrid(object obj)
        {
            try
            {
                MyfirstSorting = true;
                if (obj != null)
                {
                    // Only the first control is captured; a different control passed later is
                    // ignored.
                    if (grid_detail == null)
                    {
                        grid_detail = (DevExpress.Xpf.Grid.GridControl)obj;
                        Affectcolumns(grid_detail, Myviewid, Classename);

                        if (grid_detail != null)
                        {

                            if (grid_detail.Columns.Where(x => x.FieldName =="client.nom").FirstOrDefault() != null)
                                grid_detail.Columns.Where(x => x.FieldName == "client.nom").FirstOrDefault().Visible = (TypeGroupe != "Client");

                            if (grid_detail.Columns.Where(x => x.FieldName == "employee.name").FirstOrDefault() != null)
                                grid_detail.Columns.Where(x => x.FieldName == "employee.name").FirstOrDefault().Visible = (TypeGroupe != "Commercial");

                            if (grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault() != null)
                                grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault().Visible = (TypeGroupe != "Utilisateur");

                            if (grid_detail.Columns.Where(x => x.FieldName == "etatdevis.libelle").FirstOrDefault() != null)
                                grid_detail.Columns.Where(x => x.FieldName == "etatdevis.libelle").FirstOrDefault().Visible = (TypeGroupe != "Etat");
                        }

                    }

                }
                
                // From here on, Myviewid changes send the refresh message and RemplirGroupe("0")
                // is allowed to rebuild the list.
                _is_first = false;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Prints either the selected quote ("0") or a list of the rows currently visible in the
        /// grid ("1"); any other argument does nothing.
        /// </summary>
        [Command]
        public void Print(string obj)
        {
            try
            {
                switch (obj)
                {
                    case "0":
                        if (SelectedEntity != null)
                            mycalcul.PrintMycdevis(SelectedEntity, false, false);
                        break;
                    
                    // The period text includes each date only when it is set, so with only an end
                    // date it starts with " AU :".
                    case "1":
                        
                        string periode = "";
                        if (datedebut.HasValue == true)
                        {
                            periode += "Periode DU : " + datedebut.Value.ToShortDateString();
                        }
                        if (datefin.HasValue == true)
                        {
                            periode += " AU : " + datefin.Value.ToShortDateString();
                        }
                        // The list comes from the grid's visible rows, so it follows the grid's
                        // own filtering and sorting, not just FilterExpression.
                        mycalcul.PrintMycdevisliste(new ObservableCollection<cdevis>((grid_detail.VisibleItems as ObservableCollection<Object>).Select(x => x as cdevis).ToList()), periode);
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

    }
}
