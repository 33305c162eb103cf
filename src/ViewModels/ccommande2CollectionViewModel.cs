/*
 * Drives a filterable list of sales orders (ccommande) shown in a DevExpress grid, with optional
 * grouping by client, user, salesperson, month or order state. The constructor picks a saved
 * column layout, a grouping mode and a start date, then runs firststart once. RemplirGroupe fills
 * Listeclients with the group entries for the current date range and picks one. Each change of
 * selection, dates or states ends in Valider, which calls filterccommande to rebuild
 * FilterExpression and then adjusts grid columns and the filter summary text. The view hands its
 * GridControl to loadgrid, and New, Edit and Delete open order tabs or remove rows.
 */
using DevExpress.Data;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.UI;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.Printing;
using Galvalia.Common;
using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Management;
using System.Net.Http;
using System.Net.Mail;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using Galvalia.Localization;

namespace Galvalia.ViewModels
{
    /// <summary>
    /// Collection of orders keyed by long; the base class queries ccommandes through the unit of
    /// work and shapes each query with ccommande.GetcommandeInfo.
    /// </summary>
    public class ccommande2CollectionViewModel : CollectionViewModel<ccommande, long, IdepartmentContextUnitOfWork>
    {
        /// <summary>
        /// Instances come from ViewModelSource.Create, which builds the DevExpress POCO subclass
        /// that generates commands for the [Command] methods; the constructor is protected, so this
        /// is the way to get one.
        /// </summary>
        public static ccommande2CollectionViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        {
            return ViewModelSource.Create(() => new ccommande2CollectionViewModel(unitOfWorkFactory));
        }

        public ICommand FilterCommand { get; set; }
        /// <summary>
        /// False until firststart runs; Valider does nothing while it is false, so property setters
        /// during construction do not filter.
        /// </summary>
        private bool _isloaded;
        /// <summary>
        /// Backing list of group entries; RemplirGroupe often replaces it directly and then raises
        /// the Listeclients change itself.
        /// </summary>
        private ObservableCollection<mygroupeproduit> _Listeclients = new ObservableCollection<mygroupeproduit>();
        /// <summary>
        /// The constructor picks the column layout, the grouping mode and the start date before
        /// firststart runs; Valider returns early until _isloaded is set, so setting properties here
        /// does not query anything yet.
        /// </summary>
        protected ccommande2CollectionViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
             : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.ccommandes, query => ccommande.GetcommandeInfo(query))
        {
            // Classename names this screen for the shared base logic; the layout lookups below use
            // the "ccommandeCollectionView" key instead.
            Classename = "ccommande2CollectionView";
            this.RaisePropertyChanged(x => x.Classename);

            // A layout flagged isdefault wins; a standard layout is the fallback, and with neither
            // Myviewid stays 0. _is_first is still true here, so setting Myviewid sends no refresh
            // message.
            masterview defaultview = Lookupviews?.Where(x => x.isdefault).FirstOrDefault();
            if (defaultview != null)
            {
                Myviewid = defaultview.masterviewid;
            }
            else
            {



                masterview standardview = Lookupviews?.Where(x => x.standard).FirstOrDefault();
                if (standardview != null)
                {
                    Myviewid = standardview.masterviewid;
                    this.RaisePropertyChanged(x => x.Myviewid);

                }

            }
            // modecommandeid chooses the initial grouping in firststart: 0 Client, 1 Tous (no
            // grouping), 2 Utilisateur, 3 Commercial, 4 Mois, 5 Etat.
            Myafficheid = mydbinit.CurrentUser.userdroit.modecommandeid;
            Myreculid = mydbinit.CurrentUser.userdroit.reculventeid;
            // reculventeid is a look-back in days: with 30, the start date is 30 days before now,
            // time of day included; with 0 or less, the range starts on 1 January of the current
            // year.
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
            firststart();


        }

        /// <summary>
        /// Stays true until loadgrid has run; while true, Myviewid changes do not ask the view to
        /// rebuild columns.
        /// </summary>
        private bool _is_first = true;

        /// <summary>
        /// Gates both the message sent from the Myviewid setter and the layout reload in Refresh.
        /// </summary>
        private bool refrechcolumns = true;

        /// <summary>
        /// Runs the first grouping setup once. Any exception is swallowed, so a failing query here
        /// leaves the list empty without a message.
        /// </summary>
        private void firststart()
        {

            try
            {
                // On the first call _isloaded is false, so the captured selection is always
                // dropped; it is only restored if this runs again after loading.
                mygroupeproduit mm = Selectedclient;
                if (_isloaded == false)
                {
                    mm = null;
                }
                if (_isloaded == false)
                {
                    // Set before RemplirGroupe so that the Valider calls it makes, directly and
                    // through the Selectedclient setter, actually filter.
                    _isloaded = true;

                    // A modecommandeid outside 0 to 5 leaves TypeGroupe null; RemplirGroupe then
                    // treats null as "Tous".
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
                if (mm != null)
                {
                    Selectedclient = mm;
                }
                // Guarantees a selection when grouping, because filterccommande shows nothing
                // while grouped with no selection; setting it runs Valider through the setter.
                if (IsGroup == true && Selectedclient == null)
                {
                    Selectedclient = this.Listeclients.FirstOrDefault();
                }
            }
            catch (Exception ex) { }
        }


        /// <summary>
        /// When the base class assigns a new entity list, the grid registered by loadgrid is
        /// rebound to it.
        /// </summary>
        protected override void OnEntitiesAssigned(Func<ccommande> getSelectedEntityCallback)
        {
            base.OnEntitiesAssigned(getSelectedEntityCallback);
            try
            {
                if (grid_detail != null) grid_detail.ItemsSource = this.Entities;
            }
            catch (Exception lk)
            {


            }
        }


        protected override void OnEntitiesLoaded(IdepartmentContextUnitOfWork unitOfWork, IEnumerable<ccommande> entities)
        {
            base.OnEntitiesLoaded(unitOfWork, entities);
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








        /// <summary>
        /// Current grouping key: "Tous", "Client", "Utilisateur", "Commercial", "Mois" or "Etat";
        /// Valider and filterccommande switch on this exact text.
        /// </summary>
        public string TypeGroupe { get; set; }

        /// <summary>
        /// True when the list is restricted to the selected group entry; filterccommande only adds
        /// a group condition when this is set.
        /// </summary>
        public bool IsGroup { get; set; }

        public int TypefilterIndex { get; set; }



        /// <summary>
        /// Bound as a command to the grouping selector; obj is either a plain string or an editor
        /// item whose text carries a type prefix.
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
                { TypeGroupe = obj.ToString(); }
                // The combo item's text is "DevExpress.Xpf.Editors.ComboBoxEditItem", a
                // non-breaking space and ": " followed by the label, so stripping that prefix
                // leaves e.g. "Client"; plain strings pass through unchanged.
                TypeGroupe = TypeGroupe.Replace("DevExpress.Xpf.Editors.ComboBoxEditItem\u00A0: ", "");
                // This test and the switch below use TypeGroupe, which has the prefix removed.
                if (obj == null || TypeGroupe == "Tous")
                {

                    IsGroup = false;
                    this.RaisePropertyChanged(x => x.IsGroup);
                    Valider();
                }
                else
                {


                    // The setter raises the change right away, so the view shows an empty list
                    // until the case below fills it.
                    Listeclients = new ObservableCollection<mygroupeproduit>();
                    switch (TypeGroupe)
                    {

                        case "Client":

                          // Distinct client ids among orders dated in the current range; when
                          // either bound is null that side of the range is open.
                          var distclt = mycontext.ccommandes.AsNoTracking().Where(x => (datedebut.HasValue ? x.ccommandedate.Date >= datedebut : true)
                            && (datefin.HasValue ? x.ccommandedate.Date <= datefin : true)).Select(x => x.clientid).Distinct().ToList();
                            if (distclt != null)
                            {
                                // Clients are ordered by descending solde, so the first entry
                                // selected below is the client with the highest balance.
                                var clts = mycontext.clients.AsNoTracking().Where(x => distclt.Contains(x.clientid)).OrderByDescending(x => x.solde);

                                _Listeclients = new ObservableCollection<mygroupeproduit>();

                                foreach (var item in clts)
                                {

                                    _Listeclients.Add(new mygroupeproduit() { id = item.clientid, libelle = item.nom });

                                };

                            }
                            else
                            {
                                _Listeclients.Clear();


                            }



                            this.RaisePropertyChanged(x => x.Listeclients);

                            Selectedclient = Listeclients.FirstOrDefault();



                            break;

                        case "Utilisateur":
                            // Distinct user ids among orders in the range, ignoring orders without
                            // a user.
                            var mydata = mycontext.ccommandes.AsNoTracking().Where(x => x.userid != null && (datedebut.HasValue ? x.ccommandedate.Date >= datedebut : true)
                           && (datefin.HasValue ? x.ccommandedate.Date <= datefin : true)).Select(x => x.userid).Distinct().ToList();



                            if (mydata != null)
                            {
                                // Uses the cached myusers list; the signed-in user is always added
                                // even with no orders in the range, and that entry is selected
                                // below.
                                _Listeclients = new ObservableCollection<mygroupeproduit>(myusers.Where(x => x.userid == mydbinit.userid || mydata.Contains(x.userid)).Select(
                               x => new mygroupeproduit() { id = x.userid, libelle = x.login }).OrderBy(x => x.id));

                            }
                            else
                            {
                                _Listeclients.Clear();
                            }




                            this.RaisePropertyChanged(x => x.Listeclients);

                            Selectedclient = Listeclients.Where(x => x.id == mydbinit.userid).FirstOrDefault();


                            break;


                        case "Commercial":
                            // Distinct salesperson ids among orders in the range, ignoring orders
                            // without one.
                            var mydata2 = mycontext.ccommandes.AsNoTracking().Where(x => x.employeeid != null && (datedebut.HasValue ? x.ccommandedate.Date >= datedebut : true)
                           && (datefin.HasValue ? x.ccommandedate.Date <= datefin : true)).Select(x => x.employeeid).Distinct().ToList();



                            if (mydata2 != null)
                            {
                                _Listeclients = new ObservableCollection<mygroupeproduit>(mycontext.employees.Where(x => mydata2.Contains(x.employeeid)).Select(
                               x => new mygroupeproduit() { id = x.employeeid, libelle = x.name }).OrderBy(x => x.id));

                            }
                            else
                            {
                                _Listeclients.Clear();
                            }

                            // The "Vide" entry with id 0 lets the user list orders with no
                            // salesperson; filterccommande maps id 0 to employeeid == null.
                            _Listeclients.Add(new mygroupeproduit() { id = 0, libelle = "Vide" });

                            this.RaisePropertyChanged(x => x.Listeclients);

                            Selectedclient = Listeclients.FirstOrDefault();



                            break;



                        case "Etat":

                            // States do not depend on the date range: every state is listed in
                            // priorite order and its couleurcode is kept for display.
                            _Listeclients = new ObservableCollection<mygroupeproduit>(etats.Select(
                           x => new mygroupeproduit() { id = x.etatcommandeid, libelle = x.libelle, couleurcode = x.couleurcode }));

                            this.RaisePropertyChanged(x => x.Listeclients);

                            Selectedclient = Listeclients.FirstOrDefault();



                            break;


                        case "Mois":

                            var newccommandes = mycontext.ccommandes.AsNoTracking().Where(x =>

                           (datedebut.HasValue ? x.ccommandedate.Date >= datedebut : true)
                           && (datefin.HasValue ? x.ccommandedate.Date <= datefin : true));

                            // Each month becomes id year*100+month built as text: March 2024 gives
                            // "2024" + "03" = 202403, so sorting by id is chronological; the label
                            // is the current culture's month name and the year.
                            var data = newccommandes.GroupBy(x => new { x.ccommandedate.Year, x.ccommandedate.Month }).Select(x => new { moisannee = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(x.Key.Month) + " " + x.Key.Year, id = Convert.ToInt32(x.Key.Year.ToString() + x.Key.Month.ToString("00")) }).ToList();


                            if (data != null)
                            {
                                _Listeclients = new ObservableCollection<mygroupeproduit>(data.Select(x => new mygroupeproduit() { id = x.id, libelle = x.moisannee }).OrderBy(x => x.id));

                            }
                            else
                            {

                                _Listeclients.Clear();
                            }


                            this.RaisePropertyChanged(x => x.Listeclients);

                            // Selects the current month when it has orders; otherwise the oldest
                            // month in the range.
                            var result = Listeclients.Where(x => x.id == Convert.ToInt32(DateTime.Now.Year.ToString() + DateTime.Now.Month.ToString("00"))).FirstOrDefault();
                            if (result != null)
                            {

                                Selectedclient = result;
                            }
                            else
                            {


                                Selectedclient = Listeclients.FirstOrDefault();
                            }


                            break;

                    }
                    // IsGroup is set only after the selection, so a setter-triggered Valider above
                    // may still run ungrouped; this final call applies the group filter and also
                    // covers a selection that did not change.
                    IsGroup = true;
                    this.RaisePropertyChanged(x => x.IsGroup);
                    Valider();

                }


            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);
            }


        }

        /// <summary>
        /// Group entries shown next to the grid; the setter raises the change so a replaced list
        /// rebinds.
        /// </summary>
        public ObservableCollection<mygroupeproduit> Listeclients
        {

            get
            {
                try
                {

                    return _Listeclients;
                }
                catch (Exception) { }
                return null;
            }
            set
            {
                _Listeclients = value;
                this.RaisePropertyChanged(x => x.Listeclients);

            }

        }


        private mygroupeproduit mySelectedclient;



        /// <summary>
        /// The setter skips work when the same reference is assigned, and refilters only for a
        /// non-null value; assigning null updates the binding without calling Valider.
        /// </summary>
        public mygroupeproduit Selectedclient
        {
            get { return mySelectedclient; }
            set
            {

                if (mySelectedclient == value) return;
                mySelectedclient = value;

                if (mySelectedclient != null) { Valider(); }
                this.RaisePropertyChanged(x => x.Selectedclient);


            }
        }

        private ObservableCollection<user> _myusers;

        /// <summary>
        /// All users, loaded untracked on first read and cached for the life of this view model;
        /// the "Utilisateur" grouping reads it for logins.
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
                catch (Exception) { }
                return null;
            }
            set
            {
                _myusers = value;
                this.RaisePropertyChanged(x => x.myusers);

            }

        }





        private ObservableCollection<etatcommande> _etats;

        /// <summary>
        /// All order states in priorite order, loaded once; filterccommande compares the selected
        /// states against this count, and the "Etat" grouping lists it.
        /// </summary>
        public ObservableCollection<etatcommande> etats
        {
            get
            {
                try
                {
                    if (_etats == null)
                    {
                        _etats = new ObservableCollection<etatcommande>(mycontext.etatcommandes.OrderBy(x => x.priorite));

                    }
                    return _etats;
                }
                catch (Exception) { }
                return null;
            }
            set
            {
                _etats = value;
                this.RaisePropertyChanged(x => x.etats);

            }

        }


       
        /// <summary>
        /// Group part of the filter summary, e.g. "Client :" plus the entry label; filterccommande
        /// sets it and Valider puts it in Tilefiltre.
        /// </summary>
        public string TileClient { get; set; }


        protected override void OnInitializeInRuntime()
        {
            base.OnInitializeInRuntime();
        }
           
        /// <summary>
        /// Opens an empty order editor for order type mydbinit.typecommande2id in a new tab, with
        /// this view model as its parent.
        /// </summary>
        public override void New()
        {
            try
            {

                ViewModelInitInfo vm = new ViewModelInitInfo
                {
                    UnitOfWorkPolicy = UnitOfWorkPolicy.CreateOrJoin,
                    UnitOfWorkFactory = null,
                    IsSharedTreeRoot = false
                };
                // The tab key is "ccommandeViewNew" followed by the current long date string, so
                // it changes from day to day but not between new orders on the same day.
                string newTabKey = "ccommandeViewNew" + DateTime.Now.ToLongDateString();
                var mydata = ccommandeViewModel.Create(null, vm, newTabKey, mydbinit.typecommande2id);
                mydata.ParentViewModel = this;
                // saisiegridrow picks the view: the window view also takes the view model in its
                // constructor, while the other view only gets it as DataContext.
                if (mydbinit.saisiegridrow == true)
                {
                    DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Galvalia.Views.ccommandewindowView((ccommandeViewModel)mydata) { DataContext = mydata }, "Nouveau Commande Vente", newTabKey));
                }
                else
                {
                    DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Galvalia.Views.ccommandeView() { DataContext = mydata }, "Nouveau Commande Vente", newTabKey));
                }
            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);
            }



        }
      


        /// <summary>
        /// Opens the selected order in a tab keyed "ccommande {id}"; the PrimaryKey in the init
        /// info tells the editor which order to load. A null entity does nothing.
        /// </summary>
        public override void Edit(ccommande projectionEntity)
        {
            try
            {



                if (projectionEntity != null)
                {

                    ViewModelInitInfo vm = new ViewModelInitInfo
                    {
                        UnitOfWorkPolicy = UnitOfWorkPolicy.CreateOrJoin,
                        PrimaryKey = projectionEntity.ccommandeid,
                        UnitOfWorkFactory = null,
                        IsSharedTreeRoot = false
                    };

                    string newTabKey = $"ccommande {projectionEntity.ccommandeid}";

                    var mydata = ccommandeViewModel.Create(null, vm, newTabKey, mydbinit.typecommande2id);
                    mydata.ParentViewModel = this;

                    if (mydbinit.saisiegridrow == true)
                    {
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Galvalia.Views.ccommandewindowView((ccommandeViewModel)mydata) { DataContext = mydata }, $"Commande CLient {projectionEntity.ccommandenumero}", newTabKey));
                    }
                    else
                    {
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Galvalia.Views.ccommandeView() { DataContext = mydata }, $"Commande CLient {projectionEntity.ccommandenumero}", newTabKey));
                    }



                }
            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Deletes one order after confirmation; orders flagged transfere and a null argument are
        /// ignored without a message.
        /// </summary>
        public override void Delete(ccommande projectionEntity)

        {
            try
            {
                if (projectionEntity == null) return;
                if (projectionEntity.transfere == true) return;
                if (DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No) { return; }
                // A fresh context is used, so Remove attaches the untracked entity and marks it
                // deleted before SaveChanges.
                using (var mycontext = new Model.departmentContext())

                {
                    // This inner catch only reports the save error; the calls after the using
                    // block run either way.
                    try
                    {
                        mycontext.ccommandes.Remove(projectionEntity);
                        mycontext.SaveChanges();
                    }
                    catch (Exception ex)
                    {
                        DXMessageBox.Show(ex.Message);
                    }

                }
                this.OnEntityDeleted(projectionEntity.ccommandeid, projectionEntity);
                // Reloads the list from the database after the base class has been told about the
                // deleted key.
                this.LoadEntities(true);
            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// After the base reload, the layout list is read again; the saved id is assigned back
        /// through the setter so that, once loadgrid has run, the view is told to rebuild its
        /// columns.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();
            if (refrechcolumns)
            {
                int te = Myviewid;
                _view = mydbinit.GetListMasterview("ccommandeCollectionView", mycontext);
                this.RaisePropertyChanged(x => x.Lookupviews);
                Myviewid = te;

                this.RaisePropertyChanged(x => x.Myviewid);

            }
        }



        /// <summary>
        /// Set once by loadgrid from the view; Valider and OnEntitiesAssigned check for null
        /// because it is absent until the view has loaded.
        /// </summary>
        public GridControl grid_detail { get; set; }




        private int _Myviewid;

        /// <summary>
        /// Id of the saved column layout; after loadgrid has run, each assignment, even of the same
        /// value, sends "Myviewrefrech" through the default messenger.
        /// </summary>
        public int Myviewid
        {
            get { return _Myviewid; }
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


        private masterview _Selectedview;



        public masterview Selectedview

        {
            get { return _Selectedview; }
            set
            {
                _Selectedview = value;
                this.RaisePropertyChanged(x => x.Selectedview);
            }
        }


        List<masterview> _view;

        /// <summary>
        /// Every read queries the saved layouts for "ccommandeCollectionView" again and overwrites
        /// the cached field; on failure it returns null, which the constructor's ?. calls allow
        /// for.
        /// </summary>
        public List<masterview> Lookupviews
        {
            get
            {
                try
                {
                    _view = mydbinit.GetListMasterview("ccommandeCollectionView", mycontext);
                    return _view;
                }
                catch (Exception) { }
                return null;

            }
            set
            {
                _view = value;
                this.RaisePropertyChanged(x => x.Lookupviews);

            }
        }


        /// <summary>
        /// Clears both date bounds, the status text and the selected states, then refilters; the
        /// group entry and group list are kept as they are.
        /// </summary>
        [Command]
        public void MyReset()
        {
            try
            {
                this.datedebut = null;
                this.datefin = null;
                this.Tilestatus = "";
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
        /// After a date change the group list itself must be rebuilt, since the entries come from
        /// orders in the range; RemplirGroupe ends with Valider.
        /// </summary>
        [Command]
        public void ValiderDate()
        {
            try
            {




                RemplirGroupe(TypeGroupe);


            }

            catch (Exception lk)
            {

                DXMessageBox.Show(lk.Message);
            }
        }




        /// <summary>
        /// Central refresh: rebuilds the filter, then hides the grid column that repeats the group
        /// key, since every row in a group shares that value, and updates the summary line.
        /// </summary>
        [Command]
        public void Valider()
        {
            try
            {

                // Ignored until firststart has marked the view as loaded.
                if (_isloaded == false) return;
                ISOPEN = false;
                this.RaisePropertyChanged(x => x.ISOPEN);

                filterccommande();


                if (grid_detail != null)
                {

                    // Grouping by "Client" hides client.nom, "Commercial" hides employee.name,
                    // "Utilisateur" hides user.login and "Etat" hides etatcommande.libelle; other
                    // modes show all four.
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


                    if (grid_detail.Columns.Where(x => x.FieldName == "etatcommande.libelle").FirstOrDefault() != null)
                    {
                        grid_detail.Columns.Where(x => x.FieldName == "etatcommande.libelle").FirstOrDefault().Visible = TypeGroupe != "Etat";

                    }
                }

                // Tilefiltre joins the group, date, state and status texts with fixed spacing;
                // empty parts leave only the spaces.
                Tilefiltre = "Filtre     " + TileClient + "    " + MycurrentFilterDate + "   " + Tileetat + "         " + Tilestatus;

                this.RaisePropertyChanged(x => x.Tilefiltre);


            }


            catch (Exception lk)
            {

                DXMessageBox.Show(lk.Message);
            }


        }



        /// <summary>
        /// Builds FilterExpression from the state selection, the date range, the selected group
        /// entry and the order type, joining them with the base class's And.
        /// </summary>
        private void filterccommande()
        {


            try
            {

                // Grouping with nothing selected would make the group filter read a null
                // selection, so the list is emptied instead in that case.
                if (IsGroup == true && Selectedclient == null) { TileClient = ""; this.RaisePropertyChanged(x => x.TileClient); FilterExpression = m => false; return; }

                Expression<Func<ccommande, bool>> filterDate = null;
                Expression<Func<ccommande, bool>> filterclient = null;

                MycurrentFilterDate = "";
                var culture = System.Globalization.CultureInfo.CurrentCulture;


                // Ids of the states the user ticked; a null Selectedetats counts as none.
                var distetatid = new List<int>();
                if (Selectedetats != null)
                {
                    foreach (etatcommande item in Selectedetats)
                    {
                        distetatid.Add(item.etatcommandeid);
                    }
                }


                var isetat = true;
                // Selecting no state or every state means no state filter: with 5 states, ticking
                // 0 or 5 gives isetat false, ticking 2 gives true.
                if (distetatid.Count == 0 || distetatid.Count == etats.Count)
                {
                    isetat = false;
                }


                if (isetat == true)
                {
                    Tileetat = "Etat :";
                    foreach (var item in etats.Where(x => distetatid.Contains(x.etatcommandeid)))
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

                // Always built; when isetat is false, !isetat makes it true for every order.
                filterclient = m => !isetat || distetatid.Contains(m.etatcommandeid);

                if (datedebut.HasValue && datefin.HasValue)
                {

                    // Both bounds compare dates only and are inclusive, so an order at any time on
                    // the end day is kept.
                    filterDate = m => m.ccommandedate.Date >= Convert.ToDateTime(datedebut).Date && m.ccommandedate.Date <= Convert.ToDateTime(datefin).Date;
                    MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString() + " AU :" + Convert.ToDateTime(datefin).ToShortDateString();

                }
                else
                {

                    if (datedebut.HasValue)
                    {
                        filterDate = m => m.ccommandedate.Date >= Convert.ToDateTime(datedebut).Date;
                        MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString();


                    }
                    else if (datefin.HasValue)
                    {
                        filterDate = m => m.ccommandedate.Date <= Convert.ToDateTime(datefin).Date;
                        MycurrentFilterDate = "Date  AU :" + Convert.ToDateTime(datefin).ToShortDateString();

                    }
                }




                Expression<Func<ccommande, bool>> filterResult = null;

                if (filterDate != null && filterclient != null)
                {
                    filterResult = CollectionViewModel<ccommande, ccommande, long, IdepartmentContextUnitOfWork>.And(filterDate, filterclient);
                }
                else
                {

                    if (filterclient != null)
                    {
                        filterResult = filterclient;

                    }
                    else if (filterDate != null)
                    {
                        filterResult = filterDate;
                    }


                }
                // The group lambdas below read Selectedclient through this when the query runs,
                // not when the expression is built.
                Expression<Func<ccommande, bool>> filterclt = null;
                TileClient = "";
                if (IsGroup == true)
                {
                    
                    switch (TypeGroupe)
                    {
                        case "Client":
                            TileClient = "Client :" + Selectedclient.libelle;
                            filterclt = m => m.clientid == Selectedclient.id;


                            filterResult = CollectionViewModel<ccommande, ccommande, long, IdepartmentContextUnitOfWork>.And(filterResult, filterclt);


                            break;

                        case "Utilisateur":

                            TileClient = "User :" + Selectedclient.libelle;
                            // An id above 0 matches that user; id 0 would match orders with no
                            // user.
                            filterclt = m => Selectedclient.id>0?m.userid == Selectedclient.id: m.userid == null;


                            filterResult = CollectionViewModel<ccommande, ccommande, long, IdepartmentContextUnitOfWork>.And(filterResult, filterclt);


                            break;


                        case "Commercial":
                          
                            TileClient = "Commercial :" + Selectedclient.libelle;
                            // The "Vide" entry has id 0 and so matches orders with no salesperson.
                            filterclt = m => Selectedclient.id > 0 ? m.employeeid == Selectedclient.id : m.employeeid == null;


                            filterResult = CollectionViewModel<ccommande, ccommande, long, IdepartmentContextUnitOfWork>.And(filterResult, filterclt);


                            break;
                        case "Etat":
                            TileClient = "Etat :" + Selectedclient.libelle;
                            filterclt = m => m.etatcommandeid == Selectedclient.id;


                            filterResult = CollectionViewModel<ccommande, ccommande, long, IdepartmentContextUnitOfWork>.And(filterResult, filterclt);


                            break;


                        case "Mois":
                            int annee = 0;
                            int mois = 0;
                            // Splits the month id back apart: 202403 gives year "2024" from the
                            // first four digits and month "03", i.e. 3, from the next two.
                            string idmois = Selectedclient.id.ToString();
                            annee = Convert.ToInt32(idmois.Substring(0, 4));
                            mois = Convert.ToInt32(idmois.Substring(4, 2));
                            TileClient = "Mois :" + Selectedclient.libelle;
                            filterclt = m => m.ccommandedate.Year == annee && m.ccommandedate.Month == mois;


                            filterResult = CollectionViewModel<ccommande, ccommande, long, IdepartmentContextUnitOfWork>.And(filterResult, filterclt);


                            break;

                    }

                }
                this.RaisePropertyChanged(x => x.TileClient);


                // When both order-type settings are positive, the list is limited to the second
                // type, the one New and Edit pass to the editor.
                if (mydbinit.typecommandeid > 0 && mydbinit.typecommande2id > 0)
                {
                    filterResult = CollectionViewModel<ccommande, ccommande, long, IdepartmentContextUnitOfWork>.And(filterResult, m => m.typecommandeid == mydbinit.typecommande2id);
                }
                // The combined expression replaces the base collection's previous filter.
                FilterExpression = filterResult;

            }
            catch (Exception dc) { DXMessageBox.Show(dc.Message); }
        }







        /// <summary>
        /// Called by the view with its GridControl; only the first non-null grid is kept, later
        /// calls leave it in place.
        /// </summary>
        [Command]
        public virtual void loadgrid(object obj)
        {
            try
            {

                // MyfirstSorting is set on every call, not only when a grid is stored.
                MyfirstSorting = true;

                if (obj != null && grid_detail == null)
                {

                    
                    // The argument is cast directly, so any object other than a GridControl throws
                    // and the catch shows the message.
                    grid_detail = (GridControl)obj;
                    // Applies the columns of the chosen saved layout before the group-based
                    // visibility below overrides the four key columns.
                    Affectcolumns(grid_detail, Myviewid, "ccommandeCollectionView");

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

                        if (grid_detail.Columns.Where(x => x.FieldName == "etatcommande.libelle").FirstOrDefault() != null)
                        {
                            grid_detail.Columns.Where(x => x.FieldName == "etatcommande.libelle").FirstOrDefault().Visible = TypeGroupe != "Etat";

                        }

                    }
                }

                // From here on, Myviewid changes send the layout refresh message, since a grid now
                // exists to rebuild.
                _is_first = false;


            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);
            }

        }



        #region Command
        /// <summary>
        /// "0" prints the selected order and "1" prints the grid's visible rows; any other value
        /// does nothing.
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
                        {
                            mycalcul.PrintMyccommande(SelectedEntity);

                        }
                        

                        break;

                    case "1":
                        // Builds the period caption, e.g. "Periode DU : 01/01/2024 AU :
                        // 31/03/2024"; with only an end date the text starts with " AU :".
                        string temp = "";
                        if (datedebut != null)
                        {
                            temp = "Periode DU : " + datedebut.Value.ToShortDateString();
                        }
                        if (datefin != null)
                        {
                            temp += " AU : " + datefin.Value.ToShortDateString();
                        }
                     
                        // Uses the grid's visible items, so the printed list follows the grid's
                        // current filter and sort order.
                        mycalcul.PrintMyccommandeliste(new ObservableCollection<ccommande>((grid_detail.VisibleItems as ObservableCollection<object>).Select(x => x as ccommande).ToList()), temp);


                        break;

                }
            }
            catch (Exception ex) { DXMessageBox.Show(ex.Message); }
        }
        #endregion

    }
}
