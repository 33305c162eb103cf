/*
 * Keeps a delivery slip (bordereau de livraison) and its detail lines in step with the database,
 * and lets the user pick delivery notes or invoices to add to it. Detail rows are loaded from the
 * database into _MydetbordereauLivraison by Remplirbord. Edits to a loaded row are written back
 * through the PropertyChanged handler that the collection's CollectionChanged event attaches.
 * Picking works in three steps: afficherDocument fills itemDocumentInfo with candidates,
 * Addselectdocument copies grid selections into SelecteditemDocumentInfo, and Ajouter inserts
 * those as detail rows in one transaction. After each write, the header's totalttc or nbrcolis is
 * recomputed from freshly queried detail rows.
 */
using System.Collections.Generic;
using Galvalia.Common;
using Galvalia.Model;
using DevExpress.Mvvm.DataModel;
using Galvalia.departmentContextDataModel;
using Galvalia.Views;

using System;
using System.Linq;
using System.IO;

using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using System.ComponentModel;
using Microsoft.VisualBasic;
using System.Collections.ObjectModel;
using Microsoft.EntityFrameworkCore;


using System.Data;

using System.Threading.Tasks;
using MimeKit.Encodings;
using Syncfusion.UI.Xaml.Grid;
using EntityState = Microsoft.EntityFrameworkCore.EntityState;

namespace Galvalia.ViewModels
{
    public class bordereauLivraisonViewModel : SingleObjectViewModel<bordereaulivraison, long, IdepartmentContextUnitOfWork>
    {
        public System.Windows.WindowState WindowState { get; set; }
        int _Myviewid;
        masterview _Selectedview;
        List<masterview> _view;
        bool _isloaded = false;
        public MydetbordereauLivraison _MycurrentItem;
        public TypeDocument _selectedTypedoc;
        public bool _is_Refresh;
        /// <summary>
        /// Holds one pending action shared by every timer that LaunchThisWhenUiLoaded creates; a
        /// second call made before the first tick overwrites it, so both ticks run the newer
        /// action.
        /// </summary>
        private Action ActionToExecuteWhenUiLoaded;

        public void LaunchThisWhenUiLoaded(Action toExec)
        {

            try
            {

                ActionToExecuteWhenUiLoaded = toExec;
                // This DispatcherTimer constructor starts the timer at once; with a zero interval
                // and ContextIdle priority, the tick comes after the dispatcher has finished
                // pending layout and render work. Nothing keeps the timer in a field: the
                // dispatcher holds it while it runs, and UiLoaded stops it.
                new DispatcherTimer(TimeSpan.Zero, DispatcherPriority.ContextIdle, UiLoaded,
                  App.Current.Dispatcher);
            }
            catch (Exception x)
            {


            }

        }
        protected async void UiLoaded(Object sender, EventArgs e)
        {
            try
            {

                // The timer is stopped first, then the action runs on a thread-pool thread, so the
                // action runs once, even when it fails.
                ((DispatcherTimer)sender).Stop();
                // Task.Run moves the action off the UI thread, so an action must not touch
                // controls directly; awaiting it lets a failure be caught here.
                if (ActionToExecuteWhenUiLoaded != null)
                    await Task.Run(ActionToExecuteWhenUiLoaded);
            }
            catch (Exception x)
            {
            }
        }



        [Command]
        public void MyConfigMasterView(object classename)
        {
            try
            {
                string tabname = "EditMasterView" + "bordereauLivraisonView";
                // The editor is keyed by the fixed view key "bordereauLivraisonView", the same key
                // that Lookupviews and Refresh use to query master views, and ParentViewModel
                // links it back to this view model.
                var viewModel = detailMasterViewModel.Create(null, "bordereauLivraisonView", tabname);
                viewModel.ParentViewModel = this;
                var detail = new EditMasterView();
                detail.DataContext = viewModel;
                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(detail, "MasterView" + "bordereauLivraisonView", tabname));

            }
            catch (Exception x)
            {
                DXMessageBox.Show("Ereur", x.Message, MessageBoxButton.OK, MessageBoxImage.Error);

            }
        }


        [Command]
        public virtual void loadgrid2(object obj)
        {
            try
            {
                if (obj != null)
                {
                    // The grid is captured only on the first call with a control, so the document
                    // type list, the detail rows and the selection are set up once per grid.
                    if (grid_detail2 == null)
                    {
                        grid_detail2 = (SfDataGrid)obj;
                        MyTypedocument = new ObservableCollection<TypeDocument>();
                        MyTypedocument.Add(new TypeDocument() { id = 1, libelle = "Bon de Livraison" });
                        MyTypedocument.Add(new TypeDocument() { id = 2, libelle = "Facture" });
                        RaisePropertyChanged(x => x.MyTypedocument);
                        Remplirbord(null);
                        Selected = new System.Collections.ObjectModel.ObservableCollection<object>();
                    }

                }

                // When _is_Refresh is set, the view list is reloaded after the UI settles;
                // refrechcolumns is cleared around Refresh so that resetting Myviewid does not
                // send the "Myviewrefrech" message.
                if (_is_Refresh)
                {
                    this.LaunchThisWhenUiLoaded(() =>
                    {
                        refrechcolumns = false;
                        Refresh();
                        refrechcolumns = true;


                    });
                }

            }
            catch (Exception x)
            {
                DXMessageBox.Show(x.Message);
            }
        }


        /// <summary>
        /// Attaches the row edit handler to each row added to _MydetbordereauLivraison and detaches
        /// it from each row removed, so only the rows in the list push edits to the database.
        /// </summary>
        private void _MydetbordereauLivraison_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                if (e.NewItems != null)
                    foreach (MydetbordereauLivraison newModel in e.NewItems)
                    {
                        newModel.PropertyChanged += new PropertyChangedEventHandler(OnItemDocumentInfodetPropertyChanged);
                    }

                if (e.OldItems != null)
                    foreach (MydetbordereauLivraison oldModel in e.OldItems)
                    {
                        oldModel.PropertyChanged -= OnItemDocumentInfodetPropertyChanged;
                    }
            }
            catch (Exception x)
            {
                DXMessageBox.Show("Erreur", x.Message);
            }


        }
        /// <summary>
        /// Builds the view model through ViewModelSource, which makes the runtime subclass that
        /// supports the [Command] methods and virtual properties; the protected constructor is not
        /// called directly.
        /// </summary>
        public static bordereauLivraisonViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, DevExpress.Mvvm.ViewModel.ViewModelInitInfo parametre = null, string docid = null)
        {

            return DevExpress.Mvvm.POCO.ViewModelSource.Create(() => new bordereauLivraisonViewModel(unitOfWorkFactory, parametre, docid));


        }
        protected bordereauLivraisonViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, DevExpress.Mvvm.ViewModel.ViewModelInitInfo parametre = null, string docid = null)
            : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.bordereaulivraisons, x => x.bordereaulivraisonid)
        {
            OnParameterChanged(parametre);
            this.Docid = docid;
            // Subscribed before any rows load, so the rows added later by Remplirbord get the edit
            // handler.
            _MydetbordereauLivraison.CollectionChanged += _MydetbordereauLivraison_CollectionChanged;
            // The starting view is the first one marked isdefault; if there is none, the first one
            // marked standard is used; if neither exists, Myviewid stays 0. Each Lookupviews read
            // runs a new database query.
            var defaultview = Lookupviews?.Where(x => x.isdefault).FirstOrDefault();
            if (defaultview != null)
                this.Myviewid = defaultview.masterviewid;
            else
            {
                var standardview = Lookupviews?.Where(x => x.standard).FirstOrDefault();
                if (standardview != null)
                {
                    this.Myviewid = standardview.masterviewid;

                    this.RaisePropertyChanged(x => x.Myviewid);
                }

            }
            // _is_first stays true until the end of construction, so setting Myviewid above does
            // not send the refresh message.
            _is_first = false;
        }


        public int Myviewid
        {
            get { return _Myviewid; }
            set
            {
                _Myviewid = value;
                this.RaisePropertyChanged(x => x.Myviewid);
                // The message is sent only after construction and only when refrechcolumns is
                // true; Refresh called from loadgrid2 clears refrechcolumns to suppress it.
                if (!_is_first)
                    if (refrechcolumns == true)
                    {
                        DevExpress.Mvvm.Messenger.Default.Send<string>("Myviewrefrech");


                    }


            }
        }
        public masterview Selectedview
        {
            get { return _Selectedview; }
            set
            {
                _Selectedview = value;
                this.RaisePropertyChanged(x => x.Selectedview);

            }
        }
        public List<masterview> Lookupviews
        {
            get
            {
                try
                {


                    // The list is queried again on every read, and _view keeps the latest result.
                    _view = mydbinit.GetListMasterview("bordereauLivraisonView", mycontext);
                    return _view;

                }
                catch (Exception x)
                {

                }
                return null;

            }
            set
            {
                _view = value;
                RaisePropertyChanged(x => x.Lookupviews);
            }
        }
        /// <summary>
        /// Keeps the current view id, reloads the view list, and then assigns and raises Myviewid
        /// again, so bound selectors match the reloaded list.
        /// </summary>
        public virtual void Refresh()
        {
            try
            {
                {
                    var myvid = this.Myviewid;
                    // This reads through mydbinit.mycontext, while the Lookupviews getter passes
                    // mycontext.
                    _view = mydbinit.GetListMasterview("bordereauLivraisonView", mydbinit.mycontext);
                    RaisePropertyChanged(x => x.Lookupviews);
                    this.Myviewid = myvid;
                    this.RaisePropertyChanged(x => x.Myviewid);
                }


            }
            catch (Exception exception)
            {
                DXMessageBox.Show(exception.Message);
            }
        }


        public override void OnLoaded()
        {
            base.OnLoaded();
            try
            {
                if (!_isloaded)
                {
                    _isloaded = true;
                }
            }
            catch (Exception x)
            {

            }
        }

        public SfDataGrid grid_detail { get; set; }
        public SfDataGrid grid_detail2 { get; set; }
        /// <summary>
        /// A new ListCollectionView is made on every read; each one wraps the same observable list,
        /// so it still follows the Clear and Add calls made on itemDocumentInfo.
        /// </summary>
        public ListCollectionView ViewDocumentInfo
        {
            get { return new ListCollectionView(itemDocumentInfo); }
        }
        public ListCollectionView SelectedViewDocumentInfo
        {
            get { return new ListCollectionView(SelecteditemDocumentInfo); }
        }

        /// <summary>
        /// Holds the candidate documents that afficherDocument fills for the current type and date
        /// range.
        /// </summary>
        ObservableCollection<MydetbordereauLivraison> itemDocumentInfo = new()

            ;
        /// <summary>
        /// Holds the documents the user has picked to add to the slip; Ajouter inserts exactly
        /// these rows.
        /// </summary>
        ObservableCollection<MydetbordereauLivraison> SelecteditemDocumentInfo = new()
         ;

        /// <summary>
        /// StartDate and DueDate bound the candidate search by calendar day; loadgrid sets both to
        /// now, so the default range is today only.
        /// </summary>
        public virtual DateTime StartDate
        {
            get;
            set;
        }
        public virtual DateTime DueDate
        {
            get;
            set;
        }
        public string Mytypedocuement { get; set; }

        public MydetbordereauLivraison MycurrentItem
        {
            get { return _MycurrentItem; }
            set
            {
                if (_MycurrentItem == value)
                {
                    return;
                }

                _MycurrentItem = value;
                RaisePropertyChanged(x => x.MycurrentItem);
            }
        }



        public TypeDocument SelectedTypedocument
        {
            get { return _selectedTypedoc; }
            set
            {
                if (_selectedTypedoc == value)
                {
                    return;
                }

                _selectedTypedoc = value;
               
                RaisePropertyChanged(x => x.SelectedTypedocument);

                // Id 1 maps to the delivery note title; any other non-null type maps to the
                // invoice title. Setting the type to null clears the title but leaves the
                // candidate list as it is.
                Mytypedocuement = null;

                if (_selectedTypedoc != null)
                {
                    if (_selectedTypedoc.id == 1)
                    {
                        Mytypedocuement = "Liste Bon Livraisons";

                    }

                    else
                    {
                        Mytypedocuement = "Liste des Factures";

                    }
                    // Clearing the candidate list on a type change removes rows of the old type
                    // until afficherDocument runs again.
                    itemDocumentInfo.Clear();
                }
                RaisePropertyChanged(x => x.Mytypedocuement);
            }
        }

        [Command]
        public void afficherDocument()
        {
            try
            {
                if (SelectedTypedocument == null)
                {
                    return;

                }
                itemDocumentInfo.Clear();
               
                
                // StartDate is a non-nullable DateTime, so the test against null is false and
                // datedepart gets StartDate.Date. For example, 14:30 on the 10th becomes 00:00 on
                // the 10th, and the date filters below always apply.
                var datedepart = new DateTime?(StartDate);
                datedepart = StartDate == null ? datedepart : StartDate.Date;
                var mydatefin = new DateTime?(DueDate);
                mydatefin = DueDate == null ? mydatefin : DueDate.Date;
                List<long> distint = new List<long>();
                bool isselecteditem = false;
                // When picked rows exist, their ids of the current type (BL or FAC) are collected
                // so the query can exclude them. Ids of the other type are left out because
                // delivery note ids and invoice ids can overlap.
                if (mycalcul.Count(SelecteditemDocumentInfo) > 0)
                {
                    distint = SelecteditemDocumentInfo.Where(x => x.typepiece == (_selectedTypedoc.id == 1 ? "BL" : "FAC")).Select(x => x.id).Distinct().ToList();
                    isselecteditem = true;
                }
                string type = null;
                if (_selectedTypedoc.id == 1)
                {
                    type = "BL";
                }
                else
                {
                    type = "FAC";
                }


             

                if (_selectedTypedoc.id == 1)
                {
                    // Dates are compared by day on both sides, so with StartDate and DueDate both
                    // on the 10th, every delivery note dated any time on the 10th qualifies.
                    foreach (var fact in cbl.GetblInfo(mycontext.cbls.AsNoTracking().Where(x => (true) &&
                                                                   (datedepart == null || x.cbldate.Date >= datedepart) &&
                                                                   (mydatefin == null || x.cbldate.Date <= mydatefin) && (isselecteditem ? distint.Contains(x.cblid) == false : true))).ToList())
                    {

                        if (!SelecteditemDocumentInfo.Where(x => x.id == fact.cblid && x.typepiece == type).Any())
                        {
                            // A delivery note already listed on any slip, matched by type "BL" and
                            // number and not only on this slip, is left out, so a document cannot
                            // be added to two slips. This runs one database query per candidate.
                            if (!mycontext.detbordereaulivraisons.Where(x => x.typepiece == type && x.numeropiece == fact.cblnumero).Any())
                                itemDocumentInfo.Add(new MydetbordereauLivraison()
                                {
                                    id = fact.cblid,
                                    typepiece = type,
                                    employee = fact.employee,
                                    employeeid = fact.employeeid,
                                    zoneclient = fact.clientzone,
                                    numeropiece = fact.cblnumero,
                                    date = fact.cbldate,
                                    clientid = fact.clientid,
                                    client = fact.client,
                                    totalttc = fact.totalttc,


                                }
                                ); ;
                        }
                    }
                }
                else
                {
                    // Invoices use the same day range and the same exclusion of already picked ids
                    // as delivery notes, applied to cfacturedate and cfactureid.
                    foreach (var fact in cfacture.GetfactureInfo(mycontext.cfactures.AsNoTracking().Where(x => (true) &&
                                                                   (datedepart == null || x.cfacturedate.Date >= datedepart) &&
                                                                   (mydatefin == null || x.cfacturedate.Date <= mydatefin) && (isselecteditem ? distint.Contains(x.cfactureid) == false : true))).ToList())
                    {
                        // Looks up the slip lines on any slip that already list this invoice
                        // number with type "FAC"; a match keeps the invoice off the candidate
                        // list.
                        var mybord = mycontext.detbordereaulivraisons.Where(x => x.typepiece == type && x.numeropiece == fact.cfacturenumero).ToList();

                        // This test compares the picked ids with the invoice's cfactureid, as the
                        // query above excludes picked invoices by
                        // cfactureid.
                        if (!SelecteditemDocumentInfo.Where(x => x.id == fact.cfactureid && x.typepiece == type).Any()
                            && !mybord.Any()
                            )
                        {
                            itemDocumentInfo.Add(new MydetbordereauLivraison()
                            {
                                id = fact.cfactureid,
                                typepiece = type,
                                employee = fact.employee,
                                employeeid = fact.employeeid,
                                zoneclient = fact.clientzone,
                                numeropiece = fact.cfacturenumero,
                                date = fact.cfacturedate,
                                clientid = fact.clientid,
                                client = fact.client,
                                totalttc = fact.totalttc,


                            }
                           );
                        }
                    }
                }






            }
            catch (Exception x)
            {
                DXMessageBox.Show(x.Message);
            }
        }


        [Command]
        public void onSelectionChanged(Syncfusion.UI.Xaml.Grid.SfDataGrid obj)
        {
            if (obj != null)
            {
                var mydatagrid = obj as Syncfusion.UI.Xaml.Grid.SfDataGrid;
                // Keeps a reference to the grid's own SelectedItems collection, so Selected
                // follows later selection changes without another call.
                Selected = mydatagrid.SelectedItems;
            }
        }


        [Command]
        public void Addselectdocument(object myvals)
        {
            try
            {
                if (Selected == null)
                {
                    return;
                }
                if (Selected.Count <= 0)
                {
                    return;
                }

                // Each selected row is copied into a new object, so later edits to the candidate
                // rows do not change the picked ones. employee and zoneclient are not copied. A
                // selected item that is not a MydetbordereauLivraison makes the cast throw.
                foreach (MydetbordereauLivraison m in Selected)
                {
                    SelecteditemDocumentInfo.Add(new MydetbordereauLivraison()
                    {
                        id = m.id,
                        typepiece = m.typepiece,
                        numeropiece = m.numeropiece,
                        employeeid = m.employeeid,
                        date = m.date,
                        clientid = m.clientid,
                        client = m.client,
                        totalttc = m.totalttc,
                        ordree = m.ordree


                    }
                       );
                }
                // Rerunning the search drops the newly picked documents from the candidates,
                // because their ids are now excluded by type.
                afficherDocument();
            }
            catch (Exception x)
            {

            }
        }

        public ObservableCollection<object> Selected { get; set; }
        [Command]
        public virtual void loadgrid(object obj)
        {
            try
            {
                if (obj != null)
                {
                    if (grid_detail == null)
                    {
                        // The detail grid is kept only on the first call, but the dates, the type
                        // list, the selection and both document lists are reset on every call.
                        grid_detail = (SfDataGrid)obj;
                    }
                }

                this.StartDate = DateTime.Now;
                this.DueDate = DateTime.Now;

                MyTypedocument = new ObservableCollection<TypeDocument>();
                MyTypedocument.Add(new TypeDocument() { id = 1, libelle = "Bon de Livraison" });
                MyTypedocument.Add(new TypeDocument() { id = 2, libelle = "Facture" });
                RaisePropertyChanged(x => x.MyTypedocument);
                Selected = new System.Collections.ObjectModel.ObservableCollection<object>();
                this.SelecteditemDocumentInfo.Clear();
                this.itemDocumentInfo.Clear();

            }
            catch (Exception x)
            {
                DXMessageBox.Show(x.Message);
            }
        }






        [Command]
        public void DeleteDocument()
        {
            try
            {
                if (MycurrentItem == null)
                {
                    return;
                }
                if (DXMessageBox.Show("Confirmation", Localization.ViewResources.Confirmation_Delete_row,
                     MessageBoxButton.YesNo) == MessageBoxResult.No)

                {
                    return;
                }
                using (var ee = new Model.departmentContext())
                {
                    try
                    {
                        // Removing the row from the picked list and searching again makes that
                        // document a candidate once more, if it still matches the type and date
                        // range.
                        SelecteditemDocumentInfo.Remove(MycurrentItem);
                        RaisePropertyChanged(x => x.SelecteditemDocumentInfo);
                        afficherDocument();

                    }
                    catch (Exception e)
                    {
                        ee.Database.RollbackTransaction();
                        DXMessageBox.Show(e.Message);

                    }
                }

            }
            catch (Exception x)
            {
                DXMessageBox.Show(x.Message);
            }
        }
        public MydetbordereauLivraison Selectedbord
        {
            get
            {
                return _Selectedbord;
            }
            set
            {
                if (_Selectedbord == value)
                {
                    return;
                }

                _Selectedbord = value;
                RaisePropertyChanged(x => x.Selectedbord);
            }
        }
        private MydetbordereauLivraison _Selectedbord;
        public void Deletebord(object projectionEntity)
        {
            try
            {
                if (Selectedbord == null)
                {
                    return;
                }
                if (DXMessageBox.Show("Confirmation", Localization.ViewResources.Confirmation_Delete_row,
                     MessageBoxButton.YesNo) == MessageBoxResult.No)

                {
                    return;
                }
                // Selectedbord.id holds detbordereaulivraisonid, because Remplirbord copies that
                // key into id; the row is looked up in a fresh no-tracking query.
                var mydet = LookUpdetdetbordereaulivraison.Where(x => x.detbordereaulivraisonid == Selectedbord.id).FirstOrDefault();
                using (var ee = new Model.departmentContext())
                {
                    try
                    {
                        ee.Database.BeginTransaction();
                        // The row comes from a no-tracking query, so Remove attaches it to this
                        // new context as deleted, and SaveChanges issues the delete.
                        ee.detbordereaulivraisons.Remove(mydet);
                        ee.SaveChanges();
                        ee.Database.CommitTransaction();
                        // Runs after the commit, so the fresh query no longer returns the deleted
                        // row. For example, lines of 100, 250 and 50 with the 250 line deleted
                        // give a header totalttc of 150.
                        var mytotal = LookUpdetdetbordereaulivraison.Sum(x => x.totalttc);
                        // ExecuteSqlRaw turns the {0} and {1} placeholders into parameters. The
                        // update runs outside the committed transaction, so the header total is
                        // written separately from the delete.
                        ee.Database.ExecuteSqlRaw("update bordereaulivraisons set totalttc={0} where bordereaulivraisonid={1} ", mytotal, Entity.bordereaulivraisonid);

                    }
                    catch (Exception e)
                    {
                        ee.Database.RollbackTransaction();
                        DXMessageBox.Show(e.Message);

                    }
                }
                // Reloads the bound detail rows, so the grid stops showing the deleted line.
                this.Remplirbord(null);
            }
            catch (Exception x)
            {
                DXMessageBox.Show(x.Message);
            }
        }

        bool _isopen;
        public bool ISOPEN
        {
            get { return _isopen; }
            set
            {
                _isopen = value;
                RaisePropertyChanged(x => x.ISOPEN);

            }
        }

        protected override void OnEntityChanged()
        {
            try
            {

                base.OnEntityChanged();
                if (Entity != null)
                {
                    Repository.HasPrimaryKey(Entity);
                }
            }
            catch (Exception x)
            {
                MessageBox.Show(x.Message);
            }
        }

        /// <summary>
        /// A new slip gets the current site and a number from Getnumber, based on the year of the
        /// slip's date, before the base save. Existing slips keep their number. On any exception
        /// the method returns false.
        /// </summary>
        protected override bool SaveCore()
        {
            var mysave = false;
            try
            {
                if (IsNew())
                {
                    Entity.siteid = mydbinit.mysite.siteid;

                    Entity.bordereaulivraisonnumero = bordereaulivraison.Getnumber(mycontext.bordereaulivraisons.AsNoTracking(), Entity.date.Year);
                }
                // Any exception here is shown to the user and reported to the caller as a failed save.
                mysave = base.SaveCore();
            }
            catch (Exception x)
            {
                DXMessageBox.Show(x.Message);
            }
            return mysave;
        }


        /// <summary>
        /// Wraps the detail rows loaded by Remplirbord; each read returns a new view over the same
        /// collection.
        /// </summary>
        public ListCollectionView BordereauDets
        {
            get { return new ListCollectionView(_MydetbordereauLivraison); }
        }

        ObservableCollection<MydetbordereauLivraison> _MydetbordereauLivraison = new()
         ;


        /// <summary>
        /// Each read runs a new no-tracking query for the lines of the current slip and returns
        /// null when there is no entity. The sums that follow each write therefore see committed
        /// data, not cached rows.
        /// </summary>
        public ObservableCollection<detbordereaulivraison> LookUpdetdetbordereaulivraison
        {
            get
            {
                if (Entity == null)
                {
                    return null;
                }
                return new ObservableCollection<detbordereaulivraison>(detbordereaulivraison.GetblInfo(mycontext.detbordereaulivraisons.AsNoTracking().Where(x => x.bordereaulivraisonid == Entity.bordereaulivraisonid)).ToList());
            }
        }

        /// <summary>
        /// Set while an edit is being written back, so property changes raised during the write are
        /// ignored instead of starting a second write.
        /// </summary>
        bool IsLockedPrix = false;
        private void OnItemDocumentInfodetPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (IsLockedPrix)
                {
                    return;
                }
                if (Selectedbord == null)
                {
                    return;
                }
                IsLockedPrix = true;
                // The row written is the one whose id matches Selectedbord, not necessarily the
                // row that raised the event; the lookup finds the row's stored state by
                // detbordereaulivraisonid.
                MydetbordereauLivraison toUpdate = _MydetbordereauLivraison.Where(item => item.id == Selectedbord.id).FirstOrDefault();
                detbordereaulivraison mygetbord = LookUpdetdetbordereaulivraison.Where(x => x.detbordereaulivraisonid == toUpdate.id).FirstOrDefault();

                using (var db = new Model.departmentContext())
                {
                    // Only the user-editable fields espece, traite, cheque, ins, nbrcolis and
                    // description are copied onto the stored row; the other columns keep their
                    // database values.
                    mygetbord.espece = toUpdate.espece;
                    mygetbord.traite = toUpdate.traite;
                    mygetbord.cheque = toUpdate.cheque;
                    mygetbord.ins = toUpdate.ins;
                    mygetbord.nbrcolis = toUpdate.nbrcolis;
                    mygetbord.description = toUpdate.description;
                    db.detbordereaulivraisons.Attach(mygetbord);
                    // Marking the attached row Modified makes SaveChanges update every column of
                    // that row from mygetbord.
                    db.Entry(mygetbord).State = EntityState.Modified;
                    db.SaveChanges();
                    // The parcel count is summed from a fresh query after SaveChanges, so it
                    // includes the edit just saved; for example, lines with 2, 3 and 5 parcels
                    // give a header nbrcolis of 10.
                    var nbrcolis = LookUpdetdetbordereaulivraison.Sum(x => x.nbrcolis);
                    db.Database.ExecuteSqlRaw("update bordereaulivraisons set nbrcolis={0} where bordereaulivraisonid={1} ", nbrcolis, Entity.bordereaulivraisonid);

                }


                // The lock is released on success and in the catch below, so a failed write does
                // not block later edits.
                IsLockedPrix = false;


            }
            catch (Exception x)
            {
                IsLockedPrix = false;
                DXMessageBox.Show("Erreur", x.Message);
            }
        }
        bool refrechcolumns = true;
        bool _is_first = true;

        #region Command

        /// <summary>
        /// Rebuilds the bound detail rows from the database; each row added raises
        /// CollectionChanged, which attaches the edit handler to it.
        /// </summary>
        public void Remplirbord(object obj)
        {
            try
            {
                _MydetbordereauLivraison.Clear();
                foreach (var x in LookUpdetdetbordereaulivraison)
                {
                    _MydetbordereauLivraison.Add(new MydetbordereauLivraison()
                    {
                        id = x.detbordereaulivraisonid,
                        date = x.Date,
                        ordree = x.ordree,
                        clientid = x.clientid,
                        client = x.client,
                        employeeid = x.employeeid,
                        employee = x.employee,
                        zoneclient = x.clientzone,
                        typepiece = x.typepiece,
                        numeropiece = x.numeropiece,
                        description = x.description,
                        espece = x.espece,
                        cheque = x.cheque,
                        totalttc = x.totalttc,
                        nbrcolis = x.nbrcolis,
                        traite = x.traite,
                        ins = x.ins


                    }
                     );
                }
                RaisePropertyChanged(x => x._MydetbordereauLivraison);
            }
            catch (Exception x)
            {
                DXMessageBox.Show(x.Message);
            }
        }



        documentsearch rr;
        [Command]
        public void Inserer(object obj)
        {
            try
            {
                // Lines can be added only to a slip that is already saved, because new lines need
                // its bordereaulivraisonid.
                if (IsNew())
                    return;
                // The search dialog shares this view model as its DataContext, so its picks fill
                // SelecteditemDocumentInfo here; rr is kept so Ajouter can close it after a
                // successful insert.
                rr = new documentsearch();
                rr.DataContext = this;
                rr.DataContext.SetParentViewModel(this);
                rr.ShowDialog();


            }
            catch (Exception x)
            {
                MessageBox.Show(x.Message);
            }
        }

        [Command]
        public void Ajouter(object obj)
        {
            try
            {

                // New lines continue the slip's line order after its highest existing ordree. For
                // example, with a maximum of 3 and two picked documents, the new lines get 4 and
                // 5. A slip with no lines starts from 0, so its first line gets 1.
                var ordree = 0;
                if (mycontext.detbordereaulivraisons.Where(x => x.bordereaulivraisonid == Entity.bordereaulivraisonid).Any())
                    ordree = mycontext.detbordereaulivraisons.Where(x => x.bordereaulivraisonid == Entity.bordereaulivraisonid).Max(x => x.ordree);
                using (var ee = new Model.departmentContext())
                {
                    try
                    {
                        ee.Database.BeginTransaction();
                        foreach (var mypiece in SelecteditemDocumentInfo)
                        {
                            ordree += 1;
                            ee.detbordereaulivraisons.Add(new Model.detbordereaulivraison()
                            {
                                bordereaulivraisonid = Entity.bordereaulivraisonid,
                                typepiece = mypiece.typepiece,
                                numeropiece = mypiece.numeropiece,
                                clientid = mypiece.clientid,
                                datecreation = DateTime.Now,
                                nbrcolis = mypiece.nbrcolis,
                                totalttc = mypiece.totalttc,
                                cheque = mypiece.cheque,
                                espece = mypiece.espece,
                                traite = mypiece.traite,
                                ins = mypiece.ins,
                                description = mypiece.description,
                                employeeid = mypiece.employeeid,
                                ordree = ordree,
                                Date=mypiece.date


                            }
                          );
                        }
                        // All picked documents are saved in one transaction, so a failure stores
                        // none of them; on failure the rollback runs and the error is shown.
                        ee.SaveChanges();
                        ee.Database.CommitTransaction();
                        // Remplirbord and the sums below run after the commit, so their fresh
                        // queries include the inserted lines.
                        this.Remplirbord(null);
                        var mytotal = LookUpdetdetbordereaulivraison.Sum(x => x.totalttc);
                        var nbrcolis = LookUpdetdetbordereaulivraison.Sum(x => x.nbrcolis);
                        // Both header totals are rewritten from the sums in a single parameterized
                        // update.
                        ee.Database.ExecuteSqlRaw("update bordereaulivraisons set totalttc={0} ,nbrcolis={1} where bordereaulivraisonid={2} ", mytotal, nbrcolis, Entity.bordereaulivraisonid);

                    }
                    catch (Exception e)
                    {
                        ee.Database.RollbackTransaction();
                        DXMessageBox.Show(e.Message);
                        // On failure the method returns before closing the dialog, so the user can
                        // keep the current selection and try again.
                        return;
                    }
                }

                if (rr != null)
                {
                    rr.Close();
                }
            }
            catch (Exception x)
            {
                DXMessageBox.Show(x.Message);
            }
        }

        [Command]
        public void Myprint(object obj)
        {
            try
            {
                MyMasterObjectSource data = new MyMasterObjectSource();
                ObservableCollection<bordereaulivraison> mybons = new ObservableCollection<bordereaulivraison>();
                // The current detail lines are attached to the entity before it is wrapped in a
                // one-item list, so the report gets the header together with its lines.
                Entity.detbordereaulivraisons = LookUpdetdetbordereaulivraison;
                mybons.Add(Entity);
                data.bordereaulivraisons = mybons;

                mycalcul.ShowReport(data, "bordereaulivraison");

            }
            catch (Exception x)
            {
                DXMessageBox.Show(x.Message);
            }
        }
        #endregion

        #region Selection
        /// <summary>
        /// Lists the two document types, id 1 for delivery notes and id 2 for invoices; loadgrid
        /// and loadgrid2 rebuild it, and SelectedTypedocument and afficherDocument map id 1 to "BL"
        /// and any other id to "FAC".
        /// </summary>
        public ObservableCollection<TypeDocument> MyTypedocument
        {
            get
            {
                return _mytypedoc;
            }
            set
            {
                _mytypedoc = value;
                RaisePropertyChanged(x => x.MyTypedocument);
            }
        }
        ObservableCollection<TypeDocument> _mytypedoc;
        #endregion


    }
}
