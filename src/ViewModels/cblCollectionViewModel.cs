/*
 * Drives a grid of cbl records that can be narrowed by an optional date range, by a partial
 * selection of etatbl rows, by a payment-status index, and by one entry picked from a side list of
 * clients, users, employees, etatbl rows or months. The constructor derives the default view id
 * and start date from the current user's rights. firststart then picks a grouping from modeblid,
 * and RemplirGroupe rebuilds Listeclients for it and selects a default entry. Valider calls
 * filtercbl to compose a single expression into FilterExpression and to rebuild the summary text
 * in Tilefiltre. Setting Selectedclient to a different non-null item runs Valider, so any
 * selection change refilters at once. New, Edit, Delete and Print open, remove or print records
 * through other view models and helpers, and loadgrid captures the GridControl so column
 * visibility can follow the grouping.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.CodeGenerators;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Galvalia;
using Galvalia.Common;
using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using Galvalia.Services;
using Galvalia.Views;
using Syncfusion.XlsIO;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using System.Timers;
using System.Windows;
using System.Windows.Input;

namespace Galvalia.ViewModels
{
    public class cblCollectionViewModel : CollectionViewModel<cbl, long, IdepartmentContextUnitOfWork>
    {
        /// <summary>
        /// Guards the one-time grouping setup shared by firststart and OnLoaded; once it is true,
        /// both methods only restore the earlier selection.
        /// </summary>
        bool _isloaded = false;
        ObservableCollection<mygroupeproduit> _Listeclients = new ObservableCollection<mygroupeproduit>();
        /// <summary>
        /// Stays true until loadgrid runs; while it is true, changing Myviewid sends no refresh
        /// message.
        /// </summary>
        bool _is_first = true;
        /// <summary>
        /// Starts true; while it is true, Refresh reloads the view list and Myviewid changes made
        /// after loadgrid broadcast Myviewrefrech.
        /// </summary>
        bool refrechcolumns = true;

        ObservableCollection<user> _myusers;
        public ObservableCollection<user> myusers
        {
            get
            {
                try
                {

                    if (_myusers == null)
                    {
                        // Loaded lazily, once, without change tracking, and reused for every later
                        // Utilisateur grouping, so users added afterwards appear only if the
                        // property is reassigned.
                        _myusers = new ObservableCollection<user>(mycontext.users.AsNoTracking());
                    }
                    return _myusers;
                }
                catch (Exception)
                {
                }
                // Any exception during the first load is swallowed and null is returned; the field
                // stays null, so the next read retries the query.
                return null;
            }
            set
            {
                _myusers = value;
                RaisePropertyChanged(x => myusers);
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


                // Replacing the collection raises the notification here; the branches of
                // RemplirGroupe that write _Listeclients directly raise it themselves afterwards.
                this._Listeclients = value;
                RaisePropertyChanged(x => Listeclients);
            }
        }
        mygroupeproduit mySelectedclient;
        public mygroupeproduit Selectedclient
        {
            get { return mySelectedclient; }
            set
            {
                // Reference equality short-circuits, so reselecting the same item neither
                // refilters nor notifies.
                if (mySelectedclient == value)
                    return;
                mySelectedclient = value;
                // A null selection does not refilter here; filtercbl handles the
                // grouped-with-nothing-selected case when Valider is called by other code.
                if (mySelectedclient != null)
                {
                    // Refilters before the change notification below, so FilterExpression and
                    // TileClient already reflect the new item when bound controls are told about
                    // it.
                    Valider();
                }
                RaisePropertyChanged(x => Selectedclient);
            }
        }
        ObservableCollection<etatbl> _etats;
        public ObservableCollection<etatbl> etats
        {
            get
            {
                try
                {
                    if (_etats == null)
                    {
                        // Loaded once with tracking, then used both to build the Etat group list
                        // and, in filtercbl, to tell whether every etatbl row is selected.
                        _etats = new ObservableCollection<etatbl>(mycontext.etatbls);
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
                RaisePropertyChanged(x => etats);
            }
        }
        /// <summary>
        /// Label for the active group filter, rebuilt by filtercbl and embedded in Tilefiltre.
        /// </summary>
        public string TileClient { get; set; }

        protected override void OnInitializeInRuntime()
        {
            base.OnInitializeInRuntime();
        }

        public static cblCollectionViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        {
            return ViewModelSource.Create(() => new cblCollectionViewModel(unitOfWorkFactory));
        }
        public ICommand FilterCommand { get; set; }
        /// <summary>
        /// When no factory is passed, the default one from UnitOfWorkSource is used; cbls is the
        /// entity source handed to the base collection view model.
        /// </summary>
        protected cblCollectionViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
            : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.cbls, x => cbl.GetblInfo(x))
        {
            // Classename must be set before Lookupviews is read, because that getter looks up
            // views by this name.
            Classename = "cblCollectionView";
            RaisePropertyChanged(x => x.Classename);
            // A view flagged isdefault wins, otherwise the first standard view is used; if neither
            // exists, Myviewid stays 0. _is_first is still true, so the setter sends no message
            // here.
            var defaultview = Lookupviews?.Where(x => x.isdefault).FirstOrDefault();
            if (defaultview!=null)
            {
                this.Myviewid =defaultview.masterviewid;
            }
            else
            {
                var standardview = Lookupviews?.Where(x => x.standard).FirstOrDefault();
                if(standardview!=null)
                {
                    Myviewid=standardview.masterviewid;
                    RaisePropertyChanged(x => x.Myviewid);
                }
            }
            // modeblid drives the initial grouping in firststart; reculventeid controls how far
            // back the start date goes.
            this.Myafficheid = mydbinit.CurrentUser.userdroit.modeblid;
            this.Myreculid = mydbinit.CurrentUser.userdroit.reculventeid;
            // Example: reculventeid 1 gives today at midnight, 30 gives now minus 30 days keeping
            // the current time of day, and 0 or a negative value gives January 1 of the current
            // year.
            if (Myreculid == 1)
            {
                this.datedebut = DateTime.Now.Date;
                RaisePropertyChanged(x => x.datedebut);
            }
            else if (Myreculid>1)
            {
                this.datedebut = DateTime.Now.AddDays(-Myreculid);
                RaisePropertyChanged(x => x.datedebut);
            }
            else
            {
                this.datedebut = new DateTime(DateTime.Now.Year, 1, 1);
                RaisePropertyChanged(x => x.datedebut);
            }
            // Runs the grouping setup here, so Listeclients and the filter are ready before the
            // view loads.
            firststart();

        }
       void firststart()
        {
            try
            {
                // The current selection is kept only to reapply it on a later call; on the first
                // pass it is dropped because the group list is about to be rebuilt.
                mygroupeproduit olddata = Selectedclient;
                if (_isloaded == false)
                    olddata = null;
                if (_isloaded == false)
                {
                    // Set before the setup runs, so OnLoaded does not repeat it.
                    _isloaded = true;
                    // modeblid selects the starting grouping: 1 means Tous (no grouping), 0
                    // Client, 2 Utilisateur, 3 Commercial, 4 Mois and 5 Etat.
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
                    // With any other modeblid, TypeGroupe is still null at this point and
                    // RemplirGroupe treats it as Tous, leaving grouping off.
                    RaisePropertyChanged(x => x.TypeGroupe);
                    RemplirGroupe(TypeGroupe);
                    // RemplirGroupe has already called Valider; this call rebuilds the filter
                    // again from the same state.
                    Valider();
                }
                if (olddata != null)
                    this.Selectedclient = olddata;
                // When grouping, an empty selection would make filtercbl match nothing, so the
                // first list entry is used as a fallback.
                if (IsGroup==true)
                {
                    if (Selectedclient == null)
                    {
                        Selectedclient = Listeclients.FirstOrDefault();
                    }

                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// After the base class assigns the entities, the captured grid, if any, is rebound to
        /// Entities and focus moves to its first row; grid errors are ignored. grid_detail is null
        /// until loadgrid runs, so early loads skip this step.
        /// </summary>
        protected override void OnEntitiesAssigned(Func<cbl> getSelectedEntityCallback)
        {
            base.OnEntitiesAssigned(getSelectedEntityCallback);
            try
            {
                if (this.grid_detail != null)
                {
                    this.grid_detail.ItemsSource = Entities;
                    this.grid_detail.View.FocusedRowHandle = 0;
                    this.grid_detail.View.MoveFirstRow();
                }
            }
            catch (Exception)
            {
            }
        }
        protected override void OnEntitiesLoaded(IdepartmentContextUnitOfWork unitOfWork, IEnumerable<cbl> entities)
        {
            base.OnEntitiesLoaded(unitOfWork, entities);
        }
        /// <summary>
        /// Current grouping name, compared as a plain string everywhere: Tous, Client, Utilisateur,
        /// Commercial, Mois or Etat.
        /// </summary>
        public string TypeGroupe { get; set; }
        public bool IsGroup { get; set; }
        public int TypefilterIndex { get; set; }
        /// <summary>
        /// Accepts either a plain grouping name or a combo box item whose ToString carries a type
        /// prefix. Any value containing Tous turns grouping off; otherwise Listeclients is rebuilt
        /// from the records in the current date range, a default entry is selected, and Valider
        /// runs.
        /// </summary>
        [Command]
        public void RemplirGroupe(object obj)
        {
            try
            {
                if (obj == null)
                    TypeGroupe = "Tous";
                else
                    TypeGroupe = obj.ToString();
                // Removes the text that ComboBoxEditItem.ToString puts before the caption,
                // including its non-breaking space, so the switch below sees only the caption.
                TypeGroupe = TypeGroupe.Replace("DevExpress.Xpf.Editors.ComboBoxEditItem\u00A0: ", "");
                // This checks obj itself, not the stripped TypeGroupe, for Tous; a null obj also
                // means no grouping.
                if (obj == null || obj.ToString().Contains("Tous"))
                {
                    IsGroup = false;
                    RaisePropertyChanged(x => x.IsGroup);
                    Valider();
                }
                else
                {
                    // Reset through the setter before the switch. A TypeGroupe that matches no
                    // case leaves the list empty but still sets IsGroup below.
                    Listeclients = new ObservableCollection<mygroupeproduit>();
                    switch (TypeGroupe)
                    {
                        case "Client":
                            // Distinct client ids of records inside the optional bounds; a null
                            // bound leaves that side open. Unlike filtercbl, datedebut is compared
                            // here without cutting off its time of day.
                            var distclt = mycontext.cbls.AsNoTracking().Where(x => (datedebut.HasValue ? x.cbldate.Date >= datedebut : true)
                                && (datefin.HasValue ? x.cbldate.Date <= datefin : true)).Select(x => x.clientid).Distinct().ToList();

                            if (distclt != null)
                            {
                                // Clients are sorted by descending solde, so the one with the
                                // highest solde becomes the default selection.
                                var mydataclient = mycontext.clients.AsNoTracking().Where(x => distclt.Contains(x.clientid)).OrderByDescending(x => x.solde);

                                // Written to the field, bypassing the setter, so the notification
                                // is raised explicitly below.
                                _Listeclients = new ObservableCollection<mygroupeproduit>();
                                foreach (var dd in mydataclient)
                                {
                                    _Listeclients.Add(new mygroupeproduit
                                    {
                                        id = dd.clientid,
                                        libelle = dd.nom
                                    });
                                }
                            }
                            else
                                _Listeclients.Clear();

                            RaisePropertyChanged(x => x.Listeclients);
                            // Assigning the first client runs Valider through the setter; when no
                            // client has a record in range, the selection is null and no refilter
                            // happens there.
                            Selectedclient = Listeclients.FirstOrDefault();

                            break;
                        case "Utilisateur":
                            // Left as an unexecuted query; the Contains check in the user filter
                            // below evaluates it against the database for each user whose id is
                            // not the signed-in one.
                            var mydata = mycontext.cbls.AsNoTracking()
                              .Where(x => x.userid != null
                               && (datedebut.HasValue ? x.cbldate.Date >= datedebut : true)
                                && (datefin.HasValue ? x.cbldate.Date <= datefin : true))
                              .Select(x => x.userid).Distinct();
                            if (mydata != null)
                            {
                                // The signed-in user is listed even without records in range;
                                // entries are ordered by user id.
                                _Listeclients = new ObservableCollection<mygroupeproduit>(
                                    myusers.Where(x => x.userid == mydbinit.userid || mydata.Contains(x.userid))
                                    .Select(x => new mygroupeproduit
                                    {
                                        id = x.userid,
                                        libelle = x.login,
                                    }).OrderBy(x => x.id)
                                    );
                            }
                            else
                                _Listeclients.Clear();
                            RaisePropertyChanged(x => x.Listeclients);
                            // The signed-in user becomes the default entry whenever myusers holds
                            // that id; otherwise the selection becomes null.
                            Selectedclient = Listeclients.Where(x => x.id == mydbinit.userid).FirstOrDefault();

                            break;
                        case "Commercial":
                            // Distinct non-null employee ids among the records in range,
                            // materialised so the Contains below can use the list.
                            var mydata2 = mycontext.cbls.AsNoTracking()
                            .Where(x => x.employeeid != null
                            && (datedebut.HasValue ? x.cbldate.Date >= datedebut : true)
                                && (datefin.HasValue ? x.cbldate.Date <= datefin : true))
                            .Select(x => x.employeeid).Distinct().ToList();


                            if (mydata2 != null)
                                _Listeclients = new ObservableCollection<mygroupeproduit>(
                                    mycontext.employees.Where(x => mydata2.Contains(x.employeeid)).
                                    Select(x => new mygroupeproduit
                                    {
                                        id = x.employeeid,
                                        libelle = x.name,
                                    }).OrderBy(x => x.id));
                            else
                                _Listeclients.Clear();
                            // A Vide entry with id 0 is appended last; in filtercbl an id of 0
                            // matches records that have no employeeid.
                            _Listeclients.Add(new mygroupeproduit
                            {
                                id = 0,
                                libelle = "Vide",
                            });
                            RaisePropertyChanged(x => x.Listeclients);
                            // The lowest employee id becomes the default, or Vide when no record
                            // in range has an employee.
                            Selectedclient = Listeclients.FirstOrDefault();
                            break;
                        case "Etat":
                            // Etat entries list every etatbl row, whatever the date range.
                            Listeclients = new ObservableCollection<mygroupeproduit>(etats.Select(x => new mygroupeproduit { id = x.etatblid, libelle = x.libelle }));
                            RaisePropertyChanged(x => x.Listeclients);
                            Selectedclient = Listeclients.FirstOrDefault();
                            break;
                        case "Mois":
                            // Records in range are grouped by calendar year and month.
                            var gc = mycontext.cbls.AsNoTracking().Where(x => (datedebut.HasValue ? x.cbldate.Date >= datedebut : true)
                                && (datefin.HasValue ? x.cbldate.Date <= datefin : true));
                            var gg = gc.GroupBy(x => new { Year = x.cbldate.Year, Month = x.cbldate.Month });
                            // Each month's id is the four-digit year followed by the two-digit
                            // month, built as a string, so month 7 of a year gives that year times
                            // 100 plus 7; the label uses the current culture's month name followed
                            // by the year.
                            var listemois = gg.Select(x => new { moisannee = System.Globalization.DateTimeFormatInfo.CurrentInfo.GetMonthName(x.Key.Month) + " " + x.Key.Year.ToString(), id = Convert.ToInt32(x.Key.Year.ToString() + x.Key.Month.ToString("00")) }).ToList();
                            if (listemois != null)
                            {
                                _Listeclients = new ObservableCollection<mygroupeproduit>(
                                  listemois.Select(x => new mygroupeproduit
                                  {
                                      id = x.id,
                                      libelle = x.moisannee,
                                  }).OrderBy(x => x.id)); ;
                            }
                            else
                                _Listeclients.Clear();
                            RaisePropertyChanged(x => x.Listeclients);
                            // The current month is preferred as the default, matched by the same
                            // year-month id; otherwise the earliest month in range is chosen.
                            var mmd = Listeclients.Where(x => x.id == Convert.ToInt32(DateTime.Now.Year.ToString() + (DateTime.Now.Month.ToString("00")))).FirstOrDefault();
                            if (mmd != null)
                            {
                                Selectedclient = mmd;
                            }
                            else
                            {
                                Selectedclient = Listeclients.FirstOrDefault();
                            }
                            break;
                    }
                    // The Selectedclient assignments above ran Valider while IsGroup still held
                    // its old value, so this final Valider applies the new grouping state.
                    IsGroup = true;
                    RaisePropertyChanged(x => x.IsGroup);
                    Valider();
                }
            }
            catch (Exception mye)
            {
                // Any failure, such as a null myusers or etats, is reported in a message box.
                DXMessageBox.Show(mye.Message);
            }
        }
        /// <summary>
        /// This mirrors firststart. Because the constructor already sets _isloaded, usually only the
        /// selection-restore part runs here.
        /// </summary>
        public override void OnLoaded()
        {
            try
            {
                base.OnLoaded();
                // Captured after base.OnLoaded has run; as in firststart, it is dropped if setup
                // has not yet happened.
                mygroupeproduit olddata = Selectedclient;
                if (_isloaded == false)
                    olddata = null;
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
                    RaisePropertyChanged(x => x.TypeGroupe);
                    RemplirGroupe(TypeGroupe);
                    Valider();
                }
                if (olddata != null)
                    this.Selectedclient = olddata;
                if (IsGroup==true)
                {
                    if (Selectedclient == null)
                    {
                        Selectedclient = Listeclients.FirstOrDefault();
                    }

                }
            }
            catch (Exception)
            {

            }

        }
        /// <summary>
        /// Clears both date bounds, the etatbl selections and the payment-status index, then
        /// refilters. The group list is not rebuilt, so its entries still reflect the previous date
        /// range until ValiderDate or Refresh runs.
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
        /// Closes ISOPEN, rebuilds the filter, hides the grid column that would repeat the active
        /// grouping, and composes Tilefiltre from the pieces that filtercbl produced.
        /// </summary>
        [Command]
        public void Valider()
        {
            try
            {

                ISOPEN = false;
                RaisePropertyChanged(x => x.ISOPEN);
                filtercbl();
                if (grid_detail != null)
                {
                    // Example: when grouped by Client, the client.nom column is hidden since every
                    // row shows the same client; under every other grouping it is visible again.
                    if (grid_detail.Columns.Where(x => x.FieldName == "client.nom").FirstOrDefault() != null)
                        grid_detail.Columns.Where(x => x.FieldName == "client.nom").FirstOrDefault().Visible = TypeGroupe != "Client";
                    if (grid_detail.Columns.Where(x => x.FieldName == "employee.name").FirstOrDefault() != null)
                        grid_detail.Columns.Where(x => x.FieldName == "employee.name").FirstOrDefault().Visible = TypeGroupe != "Commercial";
                    if (grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault() != null)
                        grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault().Visible = TypeGroupe != "Utilisateur";
                    if (grid_detail.Columns.Where(x => x.FieldName == "etatbl.libelle").FirstOrDefault() != null)
                        grid_detail.Columns.Where(x => x.FieldName == "etatbl.libelle").FirstOrDefault().Visible = TypeGroupe != "Etat";
                }
                // TileClient, MycurrentFilterDate and Tileetat are read after filtercbl has
                // refreshed them; Tilestatus is taken as it stands.
                Tilefiltre = "Filtre     " + TileClient + "    " + this.MycurrentFilterDate + "   " + Tileetat + "         " + Tilestatus;
                RaisePropertyChanged(x => x.Tilefiltre);
            }
            catch (Exception ee)
            {
                DXMessageBox.Show(ee.Message);
            }
        }
        /// <summary>
        /// A date change rebuilds the group list, since which clients, users, employees or months
        /// appear depends on the range; RemplirGroupe then refilters through Valider.
        /// </summary>
        [Command]
        public void ValiderDate()
        {
            try
            {

                RemplirGroupe(TypeGroupe);
            }
            catch (Exception ee)
            {
                DXMessageBox.Show(ee.Message);
            }
        }
        /// <summary>
        /// Builds one expression from up to three parts: an etatbl and payment-status part, an
        /// optional date part, and, when grouping, a part for the selected group entry.
        /// </summary>
        void filtercbl()
        {
            try
            {
                // Grouped with nothing selected gives a filter that matches no record and skips
                // the rest, so Tileetat and MycurrentFilterDate keep their earlier values.
                if (IsGroup)
                {
                    if (Selectedclient == null)
                    { TileClient = ""; RaisePropertyChanged(x => x.TileClient); FilterExpression = m => false; return; }
                }
                Expression<Func<cbl, bool>> filterdate = null;
                Expression<Func<cbl, bool>> filterstatus = null;
                MycurrentFilterDate = "";
                var curu = CultureInfo.CurrentCulture;
                var distetatid = new List<int>();
                if (Selectedetats != null)
                {
                    foreach (etatbl ii in Selectedetats)
                    {
                        distetatid.Add(ii.etatblid);
                    }
                }
                // The etatbl condition applies only to a partial selection: none selected, or as
                // many selected as etats holds, both mean no etatbl restriction. With four etatbl
                // rows, picking two restricts to those two ids, while picking all four does not.
                bool isetat = true;
                if (distetatid.Count == 0 || distetatid.Count == etats.Count)
                {
                    isetat = false;
                }
                if (isetat)
                {
                    Tileetat = "Etat :";
                    foreach (var ii in etats.Where(x => distetatid.Contains(x.etatblid)))
                    {
                        Tileetat = Tileetat + " " + ii.libelle;

                    }
                    RaisePropertyChanged(x => x.Tileetat);
                }
                else
                {
                    Tileetat = "";
                    RaisePropertyChanged(x => x.Tileetat);
                }
                // indexstatus 0 keeps any payment state, 1 keeps records whose netapayer is 0, 2
                // keeps records with an acompte above 0 and below totalttc, and 3 keeps records
                // whose netapayer is above 0; any other index leaves filterstatus null.
                switch (indexstatus)
                {
                    case 0:
                        filterstatus = m => isetat == true ? distetatid.Contains(m.etatblid) : true;
                        break;
                    case 1:
                        filterstatus = m => (isetat == true ? distetatid.Contains(m.etatblid) : true) && m.netapayer == 0;
                        break;
                    case 2:
                        filterstatus = m => (isetat == true ? distetatid.Contains(m.etatblid) : true) && m.acompte > 0 && m.acompte < m.totalttc;
                        break;
                    case 3:
                        filterstatus = m => (isetat == true ? distetatid.Contains(m.etatblid) : true) && m.netapayer > 0;
                        break;
                }

                // Bounds are compared on the date part only, so both end days are included; equal
                // DU and AU dates keep every record of that day.
                if (datedebut != null && datefin != null)
                {
                    filterdate = m => m.cbldate.Date >= Convert.ToDateTime(datedebut).Date && m.cbldate.Date <= Convert.ToDateTime(datefin).Date;
                    MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString() + " AU :" + Convert.ToDateTime(datefin).ToShortDateString();
                }
                else if (datedebut != null)
                {
                    filterdate = m => m.cbldate.Date >= Convert.ToDateTime(datedebut).Date;
                    MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString();
                }
                else if (datefin != null)
                {
                    filterdate = m => m.cbldate.Date <= Convert.ToDateTime(datefin).Date;
                    MycurrentFilterDate = "Date  AU :" + Convert.ToDateTime(datefin).ToShortDateString();
                }
                Expression<Func<cbl, bool>> filter = null;
                Expression<Func<cbl, bool>> filteruser = null;
                // Whichever parts exist are merged with And; when neither exists, filter stays
                // null.
                if (filterstatus != null && filterdate != null)
                {
                    filter = And(filterdate, filterstatus);
                }
                else if (filterstatus != null)
                {
                    filter = filterstatus;
                }
                else if (filterdate != null)
                {
                    filter = filterdate;
                }
                TileClient = "";
                if (IsGroup == true)
                {
                    // Copied into a local so the expressions capture the id value, not the
                    // Selectedclient property.
                    var selid = Selectedclient.id;
                    switch (TypeGroupe)
                    {
                        case "Client":
                            TileClient = "Client :" + Selectedclient.libelle;
                            filteruser = m => m.clientid == selid;
                            // filter can still be null here when indexstatus is outside 0 to 3 and
                            // no date is set, so And then receives a null first argument.
                            filter = And(filter, filteruser);
                            break;
                        case "Utilisateur":

                            TileClient = "User :" + Selectedclient.libelle;
                            // An id above 0 matches that userid; 0 or below matches records with a
                            // null userid.
                            filteruser = m => selid > 0 ? m.userid == selid : m.userid == null;
                            filter = And(filter, filteruser);
                            break;
                        case "Commercial":
                            TileClient = "Commercial :" + Selectedclient.libelle;
                            // The Vide entry added by RemplirGroupe has id 0, so choosing it keeps
                            // records that have no employeeid.
                            filteruser = m => selid > 0 ? m.employeeid == selid : m.employeeid == null;
                            filter = And(filter, filteruser);
                            break;
                        case "Etat":
                            TileClient = "Etat :" + Selectedclient.libelle;
                            filteruser = m => m.etatblid == selid;
                            filter = And(filter, filteruser);
                            break;
                        case "Mois":
                            int annee = 0;
                            int mois = 0;
                            // Splits the year-month id apart again: the first four characters give
                            // the year and the next two the month.
                            var idmois = Selectedclient.id.ToString();
                            annee = Convert.ToInt32(idmois.Substring(0, 4));
                            mois = Convert.ToInt32(idmois.Substring(4, 2));
                            TileClient = "Mois :" + Selectedclient.libelle;
                            filteruser = m => m.cbldate.Year == annee && m.cbldate.Month == mois;
                            filter = And(filter, filteruser);
                            break;

                    }
                }
                RaisePropertyChanged(x => x.TileClient);
                // The previous filter is replaced; the value is null when no date, status or group
                // part applies.
                this.FilterExpression = filter;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Captures the GridControl passed from the view on the first call only, applies the column
        /// layout for Myviewid via Affectcolumns, then sets column visibility for the current
        /// grouping; later calls keep the first grid.
        /// </summary>
        [Command]
        public virtual void loadgrid(object obj)
        {
            try
            {
                 this.MyfirstSorting = true;

                if (obj != null)
                {
                    if (grid_detail == null)
                    {
                        grid_detail = (GridControl)obj;
                        this.Affectcolumns(grid_detail, Myviewid, Classename);
                        if (grid_detail != null)
                        {
                            if (grid_detail.Columns.Where(x => x.FieldName == "client.nom").FirstOrDefault() != null)
                                grid_detail.Columns.Where(x => x.FieldName == "client.nom").FirstOrDefault().Visible = TypeGroupe != "Client";
                            if (grid_detail.Columns.Where(x => x.FieldName == "employee.name").FirstOrDefault() != null)
                                grid_detail.Columns.Where(x => x.FieldName == "employee.name").FirstOrDefault().Visible = TypeGroupe != "Commercial";
                            if (grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault() != null)
                                grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault().Visible = TypeGroupe != "Utilisateur";
                            if (grid_detail.Columns.Where(x => x.FieldName == "etatbl.libelle").FirstOrDefault() != null)
                                grid_detail.Columns.Where(x => x.FieldName == "etatbl.libelle").FirstOrDefault().Visible = TypeGroupe != "Etat";
                        }
                    }
                }
                // Clearing this enables the Myviewid setter's refresh message from now on, whether
                // or not a grid was passed.
                _is_first = false;
            }
            catch (Exception me)
            {
                DXMessageBox.Show(me.Message);
            }
        }
        /// <summary>
        /// obj selects the output: 0 prints the selected record; 1 prints the grid's selected rows
        /// when more than one is selected and otherwise all visible rows; 2 prints the visible rows
        /// as a list with a caption built from the date bounds.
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
                            mycalcul.PrintMycbl(SelectedEntity, false, false, false, false);
                        }
                        break;
                    case "1":
                        if (grid_detail.SelectedItems != null && grid_detail.SelectedItems.Count > 1)
                        {
                            mycalcul.PrintMycblmultiple(new ObservableCollection<cbl>((grid_detail.SelectedItems as ObservableCollection<object>).Select(x => x as cbl).ToList()));
                        }
                        else
                        {
                            mycalcul.PrintMycblmultiple(new ObservableCollection<cbl>((grid_detail.VisibleItems as ObservableCollection<object>).Select(x => x as cbl).ToList()));
                        }
                        break;
                    case "2":
                        // Example: with only datefin set, the caption is just the AU part, with a
                        // leading space.
                        string periode = "";
                        if (datedebut.HasValue)
                        {
                            periode = periode + "Periode DU : " + datedebut.Value.ToShortDateString();
                        }
                        if (datefin.HasValue)
                        {
                            periode = periode + " AU : " + datefin.Value.ToShortDateString();
                        }
                        mycalcul.PrintMycblliste(new ObservableCollection<cbl>((grid_detail.VisibleItems as ObservableCollection<object>).Select(x => x as cbl).ToList()), periode);
                        break;
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
            /// <summary>
            /// Opens a blank cbl editor in its own tab with an isolated unit of work. The
            /// tick-based key makes every New tab distinct, and the current user's clientid, or 0
            /// when absent, is passed to cblViewModel.Create.
            /// </summary>
            public override void New()
            {
                try
                {
                    IUnitOfWorkFactory<IdepartmentContextUnitOfWork> factory = null;
                    var info = new ViewModelInitInfo
                    {
                        UnitOfWorkPolicy =  UnitOfWorkPolicy.Isolated,
                        UnitOfWorkFactory = factory,
                        IsSharedTreeRoot = false,
                    };
                    var key = "cblViewNew" + DateTime.Now.Ticks.ToString();

                    var viewModel = cblViewModel.Create(null, info, key, mydbinit.CurrentUser.clientid.HasValue ? mydbinit.CurrentUser.clientid.Value : 0);
                    viewModel.ParentViewModel = this;
                // saisiegridrow selects cblwindowView, which also takes the view model in its
                // constructor, instead of the plain cblView.
                if (mydbinit.saisiegridrow == true)
                { DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new cblwindowView(viewModel) { DataContext = viewModel }, "Nouveau BL Client", key)); }
                    else { DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new cblView { DataContext = viewModel }, "Nouveau BL Client", key)); }



                }
            catch (Exception  ex)
            {
                DXMessageBox.Show( ex.Message);
            }
        }
            /// <summary>
            /// The key is built from cblid, so opening the same record twice produces the same key,
            /// unlike New; the tab is shown through Showdetail rather than Adddetail.
            /// </summary>
            public override void Edit(cbl projectionEntity)
            {
            try
            {
                if (projectionEntity == null)
                {
                    return;
                }

                IUnitOfWorkFactory<IdepartmentContextUnitOfWork> factory = null;

                var info = new ViewModelInitInfo
                {
                    UnitOfWorkPolicy =  UnitOfWorkPolicy.Isolated,
                    PrimaryKey = projectionEntity.cblid,

                    UnitOfWorkFactory = factory,
                    IsSharedTreeRoot = false,
                };
                var key = $"cbl {projectionEntity.cblid}";
                var viewModel = cblViewModel.Create(null, info, key, 0);

                viewModel.ParentViewModel = this;

                if (mydbinit.saisiegridrow == true)
                { DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new cblwindowView(viewModel) { DataContext = viewModel }, $"BL CLient { projectionEntity.cblnumero }", key)); }
                else { DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new cblView { DataContext = viewModel }, $"BL CLient { projectionEntity.cblnumero }", key)); }

            }
            catch (Exception  ex)
            {
                DXMessageBox.Show( ex.Message);
            }

        }
            /// <summary>
            /// Checks run in order and each one can stop the deletion: a null entity or a transfere
            /// record stops silently, while a missing deletedocvente right, payments in creglements
            /// or creglementdets with typeid 2 pointing at this cblid, or a No answer to the
            /// confirmation stop it with or without a message.
            /// </summary>
            public override void Delete(cbl projectionEntity)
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
                if (mydbinit.verifdroitbyname("deletedocvente") == false)
                {
                    DXMessageBox.Show("Suppression non autorisé");
                    return;
                }
                if (mycontext.creglements.Where(x=>x.clientid==projectionEntity.clientid && x.typeid==2 && x.documentid==projectionEntity.cblid).FirstOrDefault()!=null)
                {
                    MessageBox.Show("Suppression impossible ,des reglements affectés à ce BL", "Information");
                    return;
                }
                if (mycontext.creglementdets.Where(x => x.typeid == 2&& x.documentid==projectionEntity.cblid).FirstOrDefault() != null)
                {
                    MessageBox.Show("Suppression impossible ,des reglements affectés à cet BL", "Information");
                    return;
                }
                if (DXMessageBox.Show("Confirmation", Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
            {
                return;
            }
            // Removal uses a new departmentContext rather than the view model's unit of work; a
            // save failure is shown, but OnEntityDeleted and LoadEntities still run afterwards.
            using (departmentContext context = new departmentContext())
            {
                try
                {
                    context.cbls.Remove(projectionEntity);
                    context.SaveChanges();
                }
                catch (Exception  ex)
                {
                    DXMessageBox.Show( ex.Message);
                }
            }
            OnEntityDeleted(projectionEntity.cblid, projectionEntity);
            LoadEntities(true);


        }
        catch (Exception  ex)
        {
            DXMessageBox.Show( ex.Message);
        }
        }

        /// <summary>
        /// Rebuilds the group list first so its entries match current data; then, while
        /// refrechcolumns is true, reloads the view list and puts the chosen view id back.
        /// </summary>
        public override void Refresh()
        {
            RemplirGroupe(TypeGroupe);
            base.Refresh();
            if (refrechcolumns == true)
            {
                var nn = Myviewid;
                _view = mydbinit.GetListMasterview(Classename, mycontext);
                RaisePropertyChanged(x => x.Lookupviews);
                // Reassigning the saved id goes through the setter, which after loadgrid also
                // sends Myviewrefrech.
                Myviewid = nn;
                RaisePropertyChanged(x => x.Myviewid);

            }
        }
        /// <summary>
        /// Set by loadgrid; Valider and OnEntitiesAssigned skip their grid work while it is null.
        /// </summary>
        public GridControl grid_detail { get; set; }

        #region affichage
        int _Myviewid;
        public int Myviewid
        {
            get { return _Myviewid; }
            set
            {

                this._Myviewid = value;
                RaisePropertyChanged(x => x.Myviewid);
                // The message is sent only after loadgrid has run, so assigning the view in the
                // constructor does not trigger it.
                if (_is_first == false && refrechcolumns == true)
                {
                    Messenger.Default.Send("Myviewrefrech");

                }
            }
        }
        masterview _Selectedview;
        public masterview Selectedview
        {
             set
            {
                this._Selectedview = value;
                RaisePropertyChanged(x => x.Selectedview);
            }
            get
            {
                return _Selectedview;
            }
        }
        List<masterview> _view;
        public List<masterview> Lookupviews
        {
            get
            {
                try
                {
                    // Every read queries again through GetListMasterview and overwrites _view, so
                    // a value assigned through the setter is replaced at the next read.
                    _view = mydbinit.GetListMasterview(Classename, mycontext);
                    return _view;
                }
                catch (Exception )
                {
                }
                // Errors give null, which the constructor's null-conditional lookups allow for.
                return null;
            }
            set
            {

                this._view = value;
                RaisePropertyChanged(x => x.Lookupviews);
            }
        }

        #endregion
    }
}
