/*
 * Lists customer invoices, keeping only those whose deviseid is above 1, and narrows them by date
 * range, payment status, invoice state, invoice type and an optional grouping by client, user,
 * salesperson or month. The constructor sets the saved grid view, a default start date and the
 * status choices. The first OnLoaded picks a grouping mode from the current user's rights.
 * RemplirGroupe fills Listeclients for that mode and picks a Selectedclient, and both paths lead
 * to Valider. Valider runs filtercfacture, which builds a single FilterExpression, then hides the
 * grid column that grouping makes redundant and rebuilds the filter caption. New, Edit, Delete and
 * Print act on rows through the captured grid and the detail tabs.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Grid;
using Galvalia.Common;
using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using Galvalia.Views;
using Galvalia.Views.Stock;
using Microsoft.EntityFrameworkCore;
using Microsoft.Win32;
using MimeKit;
using Syncfusion.Windows.Tools.Controls;
using System.IO;
using System.Text.Json.Serialization;
using System.Globalization;
using System.Data.Common;
using Syncfusion.UI.Xaml.Controls.DataPager;
using MailKit.Security;
using System.Collections.Generic;
using Syncfusion.Windows.Shared;
using MailKit;
using Galvalia.Localization;

namespace Galvalia.ViewModels;

/// <summary>
/// Uses the shared cfacture collection machinery, but the filters it builds add the deviseid &gt; 1
/// condition. It also owns a database context that Dispose releases.
/// </summary>
public class cfacturedeviseCollectionViewModel : CollectionViewModel<cfacture, long, IdepartmentContextUnitOfWork>, IDisposable
{
    /// <summary>
    /// The projection comes from cfacture.GetfactureInfo, and the unit-of-work factory falls back
    /// to the default source when none is passed. Classename is set to the plain invoice view name,
    /// so saved column layouts and views are looked up under that name.
    /// </summary>
    protected cfacturedeviseCollectionViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null) : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.cfactures, query => cfacture.GetfactureInfo(query))
    {
        Classename = "cfactureCollectionView";
        this.RaisePropertyChanged(x => x.Classename);
        // A view marked as default takes priority over the standard one. If neither exists,
        // Myviewid keeps its initial value of 0. At this point _is_first is still true, so the
        // Myviewid setter sends no refresh message.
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
        // Both values come from the current user's rights: the grouping mode used by OnLoaded and
        // the number of days to look back.
        Myafficheid = mydbinit.CurrentUser.userdroit.modefactureid;
        Myreculid = mydbinit.CurrentUser.userdroit.reculventeid;
        // With a look-back of 30 days, datedebut becomes the current date and time minus 30 days.
        // With 0 or less, the range starts on January 1 of the current year.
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

        // These ids match the cases in filtercfacture: 1 means paid, 2 means down payment and 3
        // means unpaid. The list order differs from the id order, so the ids are what the filter
        // relies on.
        ListeStatus =
        [
            new typeprod() { typeprodid = 0, libelle = "Tous" },
            new typeprod() { typeprodid = 1, libelle = "Soldées" },
            new typeprod() { typeprodid = 3, libelle = "Non soldées" },
            new typeprod() { typeprodid = 2, libelle = "Acomptes" }
        ];
        // Builds the first filter before any view is loaded. IsGroup is still false here, so no
        // group condition applies.
        Valider();
    }
    public List<typeprod> ListeStatus { get; set; }
    private int _Mystatusid;

    /// <summary>
    /// filtercfacture switches on this value to choose the status condition. The setter ignores
    /// repeated values and does not call Valider itself.
    /// </summary>
    public int Mystatusid
    {
        get { return _Mystatusid; }
        set
        {
            if (_Mystatusid == value) return;
            _Mystatusid = value;
            this.RaisePropertyChanged(vm => vm.Mystatusid);
        }
    }
    // Factory method
    public static cfacturedeviseCollectionViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
    {
        // Both branches go through ViewModelSource.Create so the generated proxy supplies the
        // [Command] methods and property notifications.
        if (unitOfWorkFactory == null)
        {
            return ViewModelSource.Create(() => new cfacturedeviseCollectionViewModel());
        }

        return ViewModelSource.Create(() => new cfacturedeviseCollectionViewModel(unitOfWorkFactory));
    }
    protected override void OnEntitiesLoaded(IdepartmentContextUnitOfWork unitOfWork, IEnumerable<cfacture> entities)
    {
        base.OnEntitiesLoaded(unitOfWork, entities);
    }
    public ICommand FilterCommand { get; set; }
    public string TypeGroupe { get; set; }
    public bool IsGroup { get; set; }
    /// <summary>
    /// Holds the group entries (clients, users, salespeople or months) that RemplirGroupe rebuilds.
    /// The field is sometimes replaced directly and a notification is raised afterwards.
    /// </summary>
    private ObservableCollection<mygroupeproduit> _Listeclients = [];
    public int TypefilterIndex { get; set; }
    private ObservableCollection<user> _myusers;

    /// <summary>
    /// Loaded once without change tracking and cached. If loading throws, the getter returns null
    /// and the next read tries again.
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
    /// Rebuilds the group list for the chosen grouping and selects an entry in it. Setting
    /// Selectedclient to a new non-null entry already runs Valider, and the method calls Valider
    /// again at the end, so the filter can be rebuilt twice. Any exception is shown in a message
    /// box.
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
            // The combo box may pass its item object, whose ToString has this prefix followed by a
            // non-breaking space. Removing the prefix leaves the bare label, such as "Client".
            TypeGroupe = TypeGroupe.Replace("DevExpress.Xpf.Editors.ComboBoxEditItem\u00A0: ", "");

            // "Tous" or no choice turns grouping off. It refilters at once and leaves Listeclients
            // as it was.
            if (obj == null || obj.ToString().Contains("Tous"))
            {
                IsGroup = false;
                this.RaisePropertyChanged(x => x.IsGroup);
                Valider();
                return;
            }
            // The setter raises a change notification for the emptied list before the chosen case
            // fills the backing field.
            Listeclients = new ObservableCollection<mygroupeproduit>();
            switch (obj.ToString().Replace("DevExpress.Xpf.Editors.ComboBoxEditItem\u00A0: ", ""))
            {
                case "Client":
                    // Only clients with at least one invoice in the current date range are listed.
                    // An unset bound places no limit on that side.
                    var distclt = mycontext.cfactures.AsNoTracking().Where(x => 1 == 1 && (datedebut.HasValue ? x.cfacturedate.Date >= datedebut :1==1) && (datefin.HasValue ? x.cfacturedate.Date <= datefin : 1 == 1)).Select(x => x.clientid).Distinct().ToList();
                    if (distclt != null)
                    {
                        // Clients are ordered by balance, highest first, so Selectedclient
                        // defaults to the client with the largest balance.
                        var myclients = mycontext.clients.AsNoTracking().Where(x => distclt.Contains(x.clientid)).OrderByDescending(x => x.solde);
                        _Listeclients = new ObservableCollection<mygroupeproduit>();
                        foreach (var client in myclients)
                        {
                            _Listeclients.Add(new mygroupeproduit() { id = client.clientid, libelle = client.nom });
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
                    var mydata = mycontext.cfactures.AsNoTracking().Where(x => x.userid != null && (datedebut.HasValue ? x.cfacturedate.Date >= datedebut : 1 == 1) && (datefin.HasValue ? x.cfacturedate.Date <= datefin : 1 == 1)).Select(x => x.userid).Distinct();
                    if (mydata != null)
                    {
                        // The current user is always included, even without invoices in the range.
                        // Entries are sorted by user id.
                        _Listeclients = new ObservableCollection<mygroupeproduit>(myusers.Where(x => x.userid == mydbinit.userid || mydata.Contains(x.userid)).Select(x => new mygroupeproduit { id = x.userid, libelle = x.login }).OrderBy(x => x.id));
                    }
                    else
                    {
                        _Listeclients.Clear();
                    }
                    this.RaisePropertyChanged(x => x.Listeclients);
                    // Selects the current user's own entry. This stays null only if the user is
                    // missing from myusers.
                    Selectedclient = Listeclients.Where(x => x.id == mydbinit.userid).FirstOrDefault();
                    break;
                case "Commercial":
                    var mydata2 = mycontext.cfactures.AsNoTracking().Where(x => x.employeeid != null && (datedebut.HasValue ? x.cfacturedate.Date >= datedebut : 1 == 1) && (datefin.HasValue ? x.cfacturedate.Date <= datefin : 1 == 1)).Select(x => x.employeeid).Distinct().ToList();
                    if (mydata2 != null)
                    {
                        // Only salespeople with invoices in the range are listed. The query reads
                        // employees through the tracked context.
                        _Listeclients = new ObservableCollection<mygroupeproduit>(mycontext.employees.Where(x => mydata2.Contains(x.employeeid)).Select(x => new mygroupeproduit { id = x.employeeid, libelle = x.name }).OrderBy(x => x.id));
                    }
                    else
                    {
                        _Listeclients.Clear();
                    }
                    // The "Vide" entry has id 0, which filtercfacture turns into a match on
                    // invoices with no employeeid.
                    _Listeclients.Add(new mygroupeproduit { id = 0, libelle = "Vide" });
                    this.RaisePropertyChanged(x => x.Listeclients);
                    Selectedclient = Listeclients.FirstOrDefault();
                    break;
                case "Mois":

                    var gv = mycontext.cfactures.AsNoTracking().Where(x => 1 == 1 && (datedebut.HasValue ? x.cfacturedate.Date >= datedebut: 1==1) && (datefin.HasValue ? x.cfacturedate.Date <= datefin : 1 == 1));
                    // Each year/month pair gets a sortable id, for example March 2024 gives "2024"
                    // + "03" = 202403, and a caption of the local month name plus the year.
                    // filtercfacture later splits that id back into year and month.
                    var gg=gv.GroupBy(x => new {x.cfacturedate.Year,x.cfacturedate.Month}).Select(x=>new {moisannee=CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(x.Key.Month)+" "+Convert.ToString(x.Key.Year), id=Convert.ToInt32(Convert.ToString(x.Key.Year)+x.Key.Month.ToString("00"))});
                    var cx=gg.ToList();
                    if (cx  != null)
                    {
                        _Listeclients = new ObservableCollection<mygroupeproduit>(cx.Select(x=> new mygroupeproduit{id=x.id,libelle=x.moisannee}).OrderBy(x => x.id));
                    }
                    else
                    {
                        _Listeclients.Clear();
                    }
                    this.RaisePropertyChanged(x => x.Listeclients);
                    // Preselects the current month when it has invoices in the range, otherwise
                    // the earliest month, because the list is sorted by id.
                    var selclt2 = Listeclients.Where(x => x.id == Convert.ToInt32(Convert.ToString(DateTime.Now.Year) + DateTime.Now.Month.ToString("00"))).FirstOrDefault();
                    if (selclt2 != null)
                    {
                        Selectedclient = selclt2;
                    }
                    else
                    {

                        Selectedclient = Listeclients.FirstOrDefault();
                    }

                    break;


                default:
                    break;
            }
            // Reached for every grouping label except "Tous", including labels that match no case.
            // In that case the list stays empty.
            IsGroup = true;
            this.RaisePropertyChanged(x => x.IsGroup);
            Valider();
        }
        catch (Exception ex)
        {
            DXMessageBox.Show(ex.Message);
        }
    }
    /// <summary>
    /// Makes the first OnLoaded apply the user's default grouping. Later loads only restore the
    /// earlier selection.
    /// </summary>
    private bool _isloaded;

    /// <summary>
    /// Exceptions here are swallowed silently, unlike most commands, which show them in a message
    /// box.
    /// </summary>
    public override void OnLoaded()
    {
        try
        {

            base.OnLoaded();

            // On the first load the remembered selection is dropped, so the one chosen by
            // RemplirGroupe stands. On later loads the selection held before the reload is put
            // back.
            mygroupeproduit myselectclient = Selectedclient;
            if (!_isloaded)
            {
                myselectclient = null;
            }
            if (!_isloaded)
            {
                _isloaded = true;
                // Maps the user's grouping right to a mode: 1 means no grouping, 0 client, 2 user,
                // 3 salesperson and 4 month. Any other value leaves grouping as it is.
                if (Myafficheid == 1)
                {
                    IsGroup = false;
                    this.RaisePropertyChanged(x => x.IsGroup);

                    TypeGroupe = "Tous";
                    this.RaisePropertyChanged(x => x.TypeGroupe);
                    RemplirGroupe(TypeGroupe);
                    Valider();
                }
                else
                {
                    if (Myafficheid == 0)
                    {
                        IsGroup = true;
                        this.RaisePropertyChanged(x => x.IsGroup);

                        TypeGroupe = "Client";
                        this.RaisePropertyChanged(x => x.TypeGroupe);
                        RemplirGroupe(TypeGroupe);
                        Valider();
                    }
                    else
                    {
                        if (Myafficheid == 2)
                        {
                            IsGroup = true;
                            this.RaisePropertyChanged(x => x.IsGroup);

                            TypeGroupe = "Utilisateur";
                            this.RaisePropertyChanged(x => x.TypeGroupe);
                            RemplirGroupe(TypeGroupe);
                            Valider();
                        }
                        else
                        {
                            if (Myafficheid == 3)
                            {
                                IsGroup = true;
                                this.RaisePropertyChanged(x => x.IsGroup);

                                TypeGroupe = "Commercial";
                                this.RaisePropertyChanged(x => x.TypeGroupe);
                                RemplirGroupe(TypeGroupe);
                                Valider();
                            }
                            else
                            {
                                if (Myafficheid == 4)
                                {
                                    IsGroup = true;
                                    this.RaisePropertyChanged(x => x.IsGroup);

                                    TypeGroupe = "Mois";
                                    this.RaisePropertyChanged(x => x.TypeGroupe);
                                    RemplirGroupe(TypeGroupe);
                                    Valider();
                                }
                            }
                        }
                    }

                }
            }
            if (myselectclient != null)
            {
                Selectedclient = myselectclient;
            }
            // Ensures that a grouped view never stays with no selection, because filtercfacture
            // would then show no rows.
            if (IsGroup)
            {
                if (Selectedclient == null)
                    Selectedclient = Listeclients.FirstOrDefault();
            }
        }
        catch (Exception ex)
        {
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
    private mygroupeproduit mySelectedclient;

    /// <summary>
    /// The current group entry. Its id is a client, user or employee id, or a yyyymm month value,
    /// depending on TypeGroupe.
    /// </summary>
    public mygroupeproduit Selectedclient
    {
        get { return mySelectedclient; }
        set
        {
            // Equality is by reference, so choosing the same entry again does not refilter.
            // Setting it to null skips Valider, which leaves the previous filter in place.
            if (mySelectedclient == value) return;
            mySelectedclient = value;
            if (mySelectedclient != null)
            {
                Valider();
            }
            this.RaisePropertyChanged(x => x.Selectedclient);
        }
    }
    private typefacture _SelectedTypefacture;

    /// <summary>
    /// Choosing a type refilters. A type with id 0 ("Tous") removes the type condition in
    /// filtercfacture.
    /// </summary>
    public typefacture SelectedTypefacture
    {
        get { return _SelectedTypefacture; }
        set
        {
            if (_SelectedTypefacture == value) return;
            _SelectedTypefacture = value;
            if (_SelectedTypefacture != null)
            {
                Valider();
            }
            this.RaisePropertyChanged(x => x.SelectedTypefacture);
        }
    }
    private ObservableCollection<typefacture> _ListeTypes;

    public ObservableCollection<typefacture> ListeTypes
    {
        get
        {
            try
            {
                // Loaded once, with an extra "Tous" entry of id 0 added at the end. That entry is
                // not stored in the database.
                if (_ListeTypes == null)
                {
                    _ListeTypes = new ObservableCollection<typefacture>(mycontext.typefactures);
                    _ListeTypes.Add(new typefacture() { typefactureid = 0, libelle = "Tous", description = "" });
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
    private ObservableCollection<etatfacture> _etats;

    /// <summary>
    /// All invoice states, loaded once. filtercfacture compares the number of selected states with
    /// this count to decide whether a state filter applies.
    /// </summary>
    public ObservableCollection<etatfacture> etats
    {
        get
        {
            try
            {
                if (_etats == null)
                {
                    _etats = new ObservableCollection<etatfacture>(mycontext.etatfactures);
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
        try
        {
            // Sets the currency condition before any other filter exists, so the first load
            // already excludes invoices with no deviseid or a deviseid of 1 or less.
            this.FilterExpression =m => m.deviseid!=null && m.deviseid>1;
        }
        catch
        (Exception ex)
        {
        }
    }
    /// <summary>
    /// Opens a new invoice in a tab, using its own unit of work so the new document is separate
    /// from this list. Nothing happens when mydbinit.isdbcompta is set.
    /// </summary>
    public override void New()
    {
        try
        {
            if (mydbinit.isdbcompta)
            {
                return;
            }
            ViewModelInitInfo info = new ViewModelInitInfo()
            {
                UnitOfWorkPolicy = UnitOfWorkPolicy.Individual,
                UnitOfWorkFactory = null,
                IsSharedTreeRoot = false
            };
            // The key depends only on the current date, so every New on the same day produces the
            // same key.
            string key = "cfactureViewNew" + DateTime.Now.ToLongDateString();
            var vm = cfactureViewModel.Create(null, info, key);
            vm.ParentViewModel = this;
            // mydbinit.saisiegridrow decides whether the invoice opens in the window-style view or
            // the standard view. Both get the same view model.
            if (mydbinit.saisiegridrow)
            {
                DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new cfacturewindowView(vm) { DataContext = vm }, "Nouveau Facture Vente", key));
            }
            else
            {
                DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new cfactureView() { DataContext = vm }, "Nouveau Facture Vente", key));
            }
        }
        catch (Exception ex)
        {
            DXMessageBox.Show(ex.Message);
        }
    }
    /// <summary>
    /// Opens the invoice whose key is the row's cfactureid. The tab key "cfacture {id}" is the same
    /// each time, so every Showdetail call for one invoice uses one key.
    /// </summary>
    public override void Edit(cfacture projectionEntity)
    {
        try
        {
            if (projectionEntity == null)
            {
                return;
            }
            ViewModelInitInfo info = new ViewModelInitInfo()
            {
                UnitOfWorkPolicy = UnitOfWorkPolicy.Individual,
                PrimaryKey = projectionEntity.cfactureid,
                UnitOfWorkFactory = null,
                IsSharedTreeRoot = false
            };
            string key = $"cfacture {projectionEntity.cfactureid}";
            var vm = cfactureViewModel.Create(null, info, key);
            vm.ParentViewModel = this;
            if (mydbinit.saisiegridrow)
            {
                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new cfacturewindowView(vm) { DataContext = vm }, $"Facture CLient {projectionEntity.cfacturenumero}", key, Classename));
            }
            else
            {
                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new cfactureView() { DataContext = vm }, $"Facture CLient {projectionEntity.cfacturenumero}", key, Classename));
            }

        }
        catch (Exception ex)
        {
            DXMessageBox.Show(ex.Message);
        }
    }
    /// <summary>
    /// Refuses when mydbinit.isdbcompta is set, when no row is given, or when the user lacks the
    /// "deletedocvente" right. It asks for confirmation before checking for linked payments.
    /// </summary>
    public override void Delete(cfacture projectionEntity)
    {
        try
        {
            if (mydbinit.isdbcompta)
            {
                return;
            }
            if (projectionEntity == null)
            {
                return;
            }
            if (!mydbinit.verifdroitbyname("deletedocvente"))
            {
                DXMessageBox.Show("Suppression non autorisé");
                return;
            }
            if (DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
            {
                return;
            }
            //// verifier la facture si appliquer dans encaissement.
            var myverifreg = mycontext.creglements.Where(x => x.clientid == projectionEntity.clientid && x.typeid == 0 && x.documentid == projectionEntity.cfactureid).FirstOrDefault();
            // Any payment with typeid 0 for this client that points at this invoice blocks the
            // operation.
            if (myverifreg != null)
            {
                DXMessageBox.Show("Suppression impossible ,des reglements affectés à cette facture", "Information");
                return;
            }
            //// verifier la facture dans truites bancair
            var myverifreg2 = mycontext.creglementdets.Where(x =>  x.typeid == 0 && x.documentid == projectionEntity.cfactureid).FirstOrDefault();
            // The same check is made on payment detail lines, with typeid 0 and this invoice id,
            // without matching the client.
            if (myverifreg2 != null)
            {
                DXMessageBox.Show("Suppression impossible ,des reglements affectés à cette facture", "Information");
                return;
            }
            // Works in a separate context and transaction, so the invoice's detail rows are
            // removed and its links are cleared together. A failure rolls back both.
            using (departmentContext ctx = new departmentContext())
            {
                try
                {
                    ctx.Database.BeginTransaction();
                    // Clears the delivery note, ticket and order links on the invoice row, while
                    // the row itself stays. The {0} placeholders become SQL parameters in
                    // ExecuteSqlRaw.
                    ctx.Database.ExecuteSqlRaw("delete from detcfactures where cfactureid={0}", projectionEntity.cfactureid);
                    ctx.Database.ExecuteSqlRaw("update cfactures set cblid=null,cticketid=null,ccommandeid=null where cfactureid={0}", projectionEntity.cfactureid);
                    ctx.Database.CommitTransaction();
                }
                catch (Exception ex)
                {
                    ctx.Database.RollbackTransaction();
                }
            }
            // Reports the entity as saved, not deleted, and then reloads the list so the grid
            // shows the database state.
            OnEntitySaved(projectionEntity.cfactureid, projectionEntity);

            this.LoadEntities(true);
        }
        catch (Exception ex)
        {
            DXMessageBox.Show(ex.Message);
        }
    }


    /// <summary>
    /// The view list is reloaded, but the current view id is put back afterwards so the grid keeps
    /// its columns. Setting Myviewid sends the column refresh message once loadgrid has run.
    /// </summary>
    public override void Refresh()
    {
        base.Refresh();
        if (refrechcolumns)
        {
            int currentviewid = Myviewid;
            _view = mydbinit.GetListMasterview("cfactureCollectionView", mycontext);
            this.RaisePropertyChanged(x => x.Lookupviews);
            Myviewid = currentviewid;
            this.RaisePropertyChanged(x => x.Myviewid);
        }
    }
    public DevExpress.Xpf.Grid.GridControl grid_detail { get; set; }
    /// <summary>
    /// Clears the dates, the status and state captions, the state selection and indexstatus, then
    /// refilters. Grouping and the type choice are kept.
    /// </summary>
    [Command]
    public void MyReset()
    {
        try
        {
            datedebut = null;
            datefin = null;
            Tilestatus = "";
            if (Selectedetats != null) Selectedetats.Clear();
            Tileetat = "";
            indexstatus = 0;
            Valider();
        }
        catch (Exception ex)
        {
        }
    }
private int _Myviewid;

    /// <summary>
    /// Setting the view id tells listeners to rebuild the grid columns, but only after loadgrid has
    /// captured the grid and while refrechcolumns is true.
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

            if (!_is_first && refrechcolumns)
            {

                Messenger.Default.Send<string>("Myviewrefrech");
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
    private List<masterview> _view;

    /// <summary>
    /// Each read queries the saved views again and replaces _view, so bindings always see the
    /// current list. If the query throws, the getter returns null.
    /// </summary>
    public List<masterview> Lookupviews
    {
        get
        {
            try
            {
                _view = mydbinit.GetListMasterview("cfactureCollectionView", mycontext);
                return _view;
            }
            catch
            (Exception ex)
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
    /// Set to true here and not changed in this class, so view changes always send the column
    /// refresh message once the grid is loaded.
    /// </summary>
    private bool refrechcolumns = true;

    /// <summary>
    /// After a date change the group list is rebuilt, because the client, user, salesperson and
    /// month lists depend on the date range. RemplirGroupe then refilters.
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
    /// Central refresh step. It closes the popup flagged by ISOPEN, rebuilds FilterExpression and
    /// then updates the column visibility and caption.
    /// </summary>
    [Command]
    public void Valider()
    {
        try
        {
            ISOPEN = false;
            this.RaisePropertyChanged(x => x.ISOPEN);
            filtercfacture();

            // The column for the grouped dimension is hidden, because every row shows the same
            // value there. For example, grouping by "Client" hides client.nom.
            if (grid_detail != null)
            {
                if (grid_detail.Columns.Where(x => x.FieldName == "client.nom").FirstOrDefault() != null)
                {
                    grid_detail.Columns.Where(x => x.FieldName == "client.nom").FirstOrDefault().Visible =
                        TypeGroupe != "Client";
                }
                if (grid_detail.Columns.Where(x => x.FieldName == "employee.name").FirstOrDefault() != null)
                {
                    grid_detail.Columns.Where(x => x.FieldName == "employee.name").FirstOrDefault().Visible =
                        TypeGroupe != "Commercial";
                }
                if (grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault() != null)
                {
                    grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault().Visible =
                        TypeGroupe != "Utilisateur";
                }
            }
            // Tilefiltre joins the type, group, date, state and status captions. TileClient,
            // MycurrentFilterDate and Tileetat were just set by filtercfacture.
            if (SelectedTypefacture != null)
            {
                Tilefiltre = "Filtre    Type : " + SelectedTypefacture.libelle + " " + TileClient + "    " + MycurrentFilterDate + "   " + Tileetat + "         " + Tilestatus;
            }
            else
            {
                Tilefiltre = "Filtre     " + TileClient + "    " + MycurrentFilterDate + "   " + Tileetat + "         " + Tilestatus;
            }

            this.RaisePropertyChanged(x => x.Tilefiltre);
        }
        catch (Exception ex)
        {
            DXMessageBox.Show(ex.Message);
        }
    }
    # region " Gestion affichage"


    /// <summary>
    /// Takes the status code as a string or number, sets indexstatus and the status caption, then
    /// refilters. Codes other than 0 to 3 keep the previous caption.
    /// </summary>
    [Command]
    public void FilterStatus(object obj)
    {
        try
        {
            if (obj == null) return;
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
                default:
                    break;
            }
            this.RaisePropertyChanged(x => x.Tilestatus);
            Valider();
        }
        catch (Exception ex)
        {
        }
    }
    /// <summary>
    /// Combines the state, status, date, group and type conditions with And, then adds the currency
    /// condition. Exceptions are shown in a message box and leave the previous filter.
    /// </summary>
    private void filtercfacture()
    {
        try
        {
            // While grouping is on and nothing is selected, the method empties the list and
            // returns.
            if (IsGroup)
            {
                if (Selectedclient == null)
                { TileClient = ""; this.RaisePropertyChanged(x => x.TileClient); FilterExpression = m => false; return; }
            }
            Expression<Func<cfacture, bool>> expression1 = null;
            Expression<Func<cfacture, bool>> expression4 = null;


            Expression<Func<cfacture, bool>> expression5;


            MycurrentFilterDate = "";
            // The selected states are copied into a list of ids so the expression compares plain
            // ints with Contains.
            var distetatid = new List<int>();
            if (Selectedetats != null)
            {
                foreach (etatfacture item in Selectedetats)
                {
                    distetatid.Add(item.etatfactureid);
                }
            }
            bool isetat = true;
            // Selecting no states or all of them means no state filter. For example, with 3 states
            // and all 3 selected, isetat is false.
            if (distetatid.Count == 0 || distetatid.Count == etats.Count)
            {
                isetat = false;
            }

            if (isetat)
            {
                Tileetat = "Etat :";
                foreach (var item in etats.Where(x => distetatid.Contains(x.etatfactureid)))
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
            // Status codes match ListeStatus: 0 applies only the state filter. Any other value
            // adds no status condition at all.
            switch (Mystatusid)
            {
                case 0:
                    expression4 = m => isetat ? distetatid.Contains(m.etatfactureid) : 1 == 1;
                    break;
                case 1:
                    // Paid means the amount still due is at most 0.001, which also counts tiny
                    // rounding leftovers as paid.
                    expression4 = m => (isetat ? distetatid.Contains(m.etatfactureid) : 1 == 1) && m.netapayer <= Convert.ToDecimal(0.001);
                    break;
                case 2:
                    // A down payment is a positive acompte that differs from the total by more
                    // than 0.001. For example, 200 against 1000 matches, and 1000 against 1000
                    // does not.
                    expression4 = m => (isetat ? distetatid.Contains(m.etatfactureid) : 1 == 1) && m.acompte > Convert.ToDecimal(0) && Math.Abs(m.acompte - m.totalttc) > Convert.ToDecimal(0.001);
                    break;
                case 3:
                    expression4 = m => (isetat ? distetatid.Contains(m.etatfactureid) : 1 == 1) && m.netapayer > Convert.ToDecimal(0.001);
                    break;

                default:

                    break;
            }


            // Each bound compares dates only, so a start date of the 5th includes invoices from
            // any time on the 5th. The caption shows whichever bounds are set.
            if (datedebut.HasValue)
            {
                if (datefin.HasValue)
                {
                    expression1 = m => m.cfacturedate.Date >= Convert.ToDateTime(datedebut).Date && m.cfacturedate.Date <= Convert.ToDateTime(datefin).Date;
                    MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString() + " AU :" + Convert.ToDateTime(datefin).ToShortDateString();
                }
                else
                {
                    expression1 = m => m.cfacturedate.Date >= Convert.ToDateTime(datedebut).Date;
                    MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString();
                }
            }
            else
            {
                if (datefin.HasValue)
                {
                    expression1 = m => m.cfacturedate.Date <= Convert.ToDateTime(datefin).Date;
                    MycurrentFilterDate = "Date  AU :" + Convert.ToDateTime(datefin).ToShortDateString();
                }
            }

            // Starts from whichever of the date and status conditions exist. expression5 stays
            // null when neither does.
            expression5 = null;
            if (expression4 != null && expression1 != null)
                expression5 = And(expression1, expression4);
            else if (expression4 != null)
                expression5 = expression4;
            else if (expression1 != null)
                expression5 = expression1;

            Expression<Func<cfacture, bool>> expression6 = null;
            TileClient = "";
            if (IsGroup)
            {

                // The group condition uses Selectedclient, which the early return has guaranteed
                // is non-null while grouping.
                switch (TypeGroupe)
                {

                    case "Client":
                        TileClient = "Client :" + Selectedclient.libelle;
                        expression6 = m => (m.clientid == Selectedclient.id);
                        expression5 = And(expression5, expression6);
                        break;
                    case "Utilisateur":
                        TileClient = "User :" + Selectedclient.libelle;
                        // An id of 0 or less matches invoices with no user. The salesperson case
                        // handles its "Vide" entry with id 0 the same way.
                        expression6 = m => (Selectedclient.id > 0 ? m.userid == Selectedclient.id : m.userid == null);
                        expression5 = And(expression5, expression6);
                        break;
                    case "Commercial":
                        TileClient = "Commercial :" + Selectedclient.libelle;
                        expression6 = m => (Selectedclient.id > 0 ? m.employeeid == Selectedclient.id : m.employeeid == null);
                        expression5 = And(expression5, expression6);
                        break;
                    case "Mois":
                        int annee=222;
                        int mois=44; 
                        string idmois=Convert.ToString(Selectedclient.id);
                        
                         // The month id is read back as yyyymm. For example, 202403 gives annee
                         // 2024 and mois 3, and the filter keeps invoices dated in that month.
                         annee=Convert.ToInt32(idmois.Substring(0,4));
                         mois=Convert.ToInt32(idmois.Substring(4,2));
                        TileClient = "Mois :" + Selectedclient.libelle;
                        expression6 = m =>  (m.cfacturedate.Year==annee &&  m.cfacturedate.Month==mois);
                        expression5 = And(expression5, expression6);
                        break;


                    default:

                        break;
                }
            }
            // Type id 0 is the "Tous" entry, so only real types add a condition.
            if (SelectedTypefacture != null)
            {
                if (SelectedTypefacture.typefactureid > 0)
                {
                    Expression<Func<cfacture, bool>> expression2 = m => m.typefactureid == SelectedTypefacture.typefactureid;
                    expression5 = And(expression5, expression2);
                }
            }
            this.RaisePropertyChanged(x => x.TileClient);

            // Added after every other condition, so the combined filter always carries the
            // currency rule.
            expression5 = And(expression5, m => m.deviseid!=null && m.deviseid > 1);

            this.FilterExpression = expression5;
        }

        catch (Exception ex)
        {
            DXMessageBox.Show(ex.Message);
        }
    }
    #endregion
    /// <summary>
    /// Once the grid has been captured by loadgrid, it is bound directly to the loaded entities
    /// whenever a new set is assigned.
    /// </summary>
    protected override void OnEntitiesAssigned(Func<cfacture> getSelectedEntityCallback)
    {
        base.OnEntitiesAssigned(getSelectedEntityCallback);
        try
        {
            if (grid_detail != null)

                grid_detail.ItemsSource = this.Entities;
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
    /// Stays true until loadgrid first runs, which keeps Myviewid changes made during construction
    /// from sending refresh messages.
    /// </summary>
    private bool _is_first = true;
    /// <summary>
    /// Called with the grid control. Only the first non-null grid is captured, and the saved column
    /// layout for Myviewid and Classename is applied to it.
    /// </summary>
    [Command]
    public virtual void loadgrid(object obj)

    {
        try
        {
            MyfirstSorting = true;
            // Later calls keep the grid captured earlier and only reset MyfirstSorting and
            // _is_first.
            if (obj != null && grid_detail == null)
            {

                grid_detail = (DevExpress.Xpf.Grid.GridControl)obj;
                Affectcolumns(grid_detail, Myviewid, Classename);

                if (grid_detail != null)
                {
                    if (grid_detail.Columns.Where(x => x.FieldName == "client.nom").FirstOrDefault() != null)
                    {
                        grid_detail.Columns.Where(x => x.FieldName == "client.nom").FirstOrDefault().Visible =
                            TypeGroupe != "Client";
                    }
                    if (grid_detail.Columns.Where(x => x.FieldName == "employee.name").FirstOrDefault() != null)
                    {
                        grid_detail.Columns.Where(x => x.FieldName == "employee.name").FirstOrDefault().Visible =
                            TypeGroupe != "Commercial";
                    }
                    if (grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault() != null)
                    {
                        grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault().Visible =
                            TypeGroupe != "Utilisateur";
                    }
                }

            }
            // From now on, changes to Myviewid send the column refresh message.
            _is_first = false;
        }
        catch (Exception ex)
        {
            DXMessageBox.Show(ex.Message);
        }
    }
    /// <summary>
    /// The code picks the output: "0" the selected invoice, "1" several invoices, "2" and "3" an
    /// invoice list that differ in their last flag, and "4" the treasury dialog. Codes 1 to 3 need
    /// the captured grid.
    /// </summary>
    [Command]
    public void Print(string obj)
    {
        try
        {
            string mytitreExport = "";
            switch (obj)
            {
                case "0":
                    // Grouped printing is requested only when mydbinit.ISPrintcfactgroupe is set
                    // and the invoice is linked to a delivery note or, failing that, to a ticket.
                    // Other invoices print singly.
                    if (SelectedEntity != null)
                    {
                        if (SelectedEntity.cblid != null)
                        {
                            mycalcul.PrintMycfacture(SelectedEntity, mydbinit.ISPrintcfactgroupe && SelectedEntity.cblid != null);
                        }
                        else if (SelectedEntity.cticketid != null)
                        {
                            mycalcul.PrintMycfacture(SelectedEntity, mydbinit.ISPrintcfactgroupe && SelectedEntity.cticketid != null);
                        }
                        else
                        {
                            mycalcul.PrintMycfacture(SelectedEntity, false);
                        }
                    }
                    break;
                case "1":
                    if (datedebut != null)
                    {
                        mytitreExport += "Periode DU : " + datedebut.Value.ToShortDateString();
                    }
                    if (datefin != null)
                    {
                        mytitreExport += " AU : " + datefin.Value.ToShortDateString();
                    }

                    // More than one selected row prints only the selection. Otherwise every row
                    // the grid currently shows is printed.
                    if (grid_detail.SelectedItems != null)
                    {
                        if( grid_detail.SelectedItems.Count>1)
                        mycalcul.PrintMycfacturemultiple(new ObservableCollection<cfacture>((grid_detail.SelectedItems as ObservableCollection<object>).Select(x => x as cfacture).ToList()));
                        else
                        mycalcul.PrintMycfacturemultiple(new ObservableCollection<cfacture>((grid_detail.VisibleItems as ObservableCollection<object>).Select(x => x as cfacture).ToList()));
                    }
                    else
                    {
                        mycalcul.PrintMycfacturemultiple(new ObservableCollection<cfacture>((grid_detail.VisibleItems as ObservableCollection<object>).Select(x => x as cfacture).ToList()));
                    }

                    break;
                case "2":
                    if (datedebut != null)
                    {
                        mytitreExport += "Periode DU : " + datedebut.Value.ToShortDateString();
                    }
                    if (datefin != null)
                    {
                        mytitreExport += " AU : " + datefin.Value.ToShortDateString();
                    }

                    // mytitreExport holds the date range caption, for example "Periode DU : 01/01
                    // AU : 31/01", and is passed to the list print as its title.
                    var myliste = grid_detail.VisibleItems;
                    if (grid_detail.SelectedItems != null)
                    {
                        if( grid_detail.SelectedItems.Count>1)
                        mycalcul.PrintMycfactureliste(new ObservableCollection<cfacture>((grid_detail.SelectedItems as ObservableCollection<object>).Select(x => x as cfacture).ToList()), mytitreExport, false);
                        else
                        mycalcul.PrintMycfactureliste(new ObservableCollection<cfacture>((grid_detail.VisibleItems as ObservableCollection<object>).Select(x => x as cfacture).ToList()), mytitreExport, false);
                    }
                    else
                    {
                        mycalcul.PrintMycfactureliste(new ObservableCollection<cfacture>((grid_detail.VisibleItems as ObservableCollection<object>).Select(x => x as cfacture).ToList()), mytitreExport, false);
                    }
                    break;
                case "3":
                    if (datedebut != null)
                    {
                        mytitreExport += "Periode DU : " + datedebut.Value.ToShortDateString();
                    }
                    if (datefin != null)
                    {
                        mytitreExport += " AU : " + datefin.Value.ToShortDateString();
                    }

                    if (grid_detail.SelectedItems != null)
                    {
                        if( grid_detail.SelectedItems.Count>1)
                        mycalcul.PrintMycfactureliste(new ObservableCollection<cfacture>((grid_detail.SelectedItems as ObservableCollection<object>).Select(x => x as cfacture).ToList()), mytitreExport, true);
                        else
                        mycalcul.PrintMycfactureliste(new ObservableCollection<cfacture>((grid_detail.VisibleItems as ObservableCollection<object>).Select(x => x as cfacture).ToList()), mytitreExport, true);
                    }
                    else
                    {
                        mycalcul.PrintMycfactureliste(new ObservableCollection<cfacture>((grid_detail.VisibleItems as ObservableCollection<object>).Select(x => x as cfacture).ToList()), mytitreExport, true);
                    }
                    break;
                case "4":

                    // The dialog is owned by the first Metro window when one exists, so it stays
                    // in front of the application. A failure there only skips setting the owner.
                    cfacturetresorerieView win = new cfacturetresorerieView();
                    try
                    {
                        var activeWindow = System.Windows.Application.Current.Windows.OfType<MahApps.Metro.Controls.MetroWindow>().FirstOrDefault();
                        if (activeWindow != null)
                        {
                            win.Owner = activeWindow;

                        }
                    }
                    catch (Exception)
                    {
                    }
                    win.ShowDialog();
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
    private bool disposedValue;
    /// <summary>
    /// Disposes the context only on the first call, then marks the object disposed. Later calls do
    /// nothing.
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
    /// Runs the managed cleanup and tells the garbage collector that no finalizer is needed.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
