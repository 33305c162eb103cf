/*
 * Lists supplier purchase invoices (ffacture) in a grid that can be filtered and grouped, and
 * opens, deletes and prints them. The constructor picks the default column layout, the start date
 * and the status choices from the current user's rights, then builds a first filter. OnLoaded
 * picks a grouping mode, and RemplirGroupe fills the side list of group entries (suppliers, users,
 * employees or months). Changes of group entry, invoice type, status or dates all lead to Valider,
 * which calls filterffacture to compose status, date, group and type predicates into
 * FilterExpression, then updates grid column visibility and the Tilefiltre summary. The grid
 * arrives through loadgrid and is kept in grid_detail, which Valider, OnEntitiesAssigned and Print
 * use.
 */
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.ViewModel;
using Galvalia.Common;
using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using System.Collections.ObjectModel;
using System.Data.Common;
using Microsoft.EntityFrameworkCore;
using Dapper;
using System.Windows.Input;
using System.Windows;
using System.Collections;
using Galvalia.Views;
using System.Globalization;
using DevExpress.Xpf.Grid;

namespace Galvalia.ViewModels
{
    /// <summary>
    /// Collection view model over ffacture entities keyed by long, built on the DevExpress
    /// CollectionViewModel. Its Dispose releases mycontext.
    /// </summary>
    public class ffactureCollectionViewModel : CollectionViewModel<ffacture, long, IdepartmentContextUnitOfWork>, IDisposable
    {
        /// <summary>
        /// The base receives the unit-of-work factory (the shared source when none is passed), the
        /// ffactures set selector, and a projection through ffacture.GetfactureInfo that shapes
        /// each loaded query. The constructor is protected so that instances come through Create.
        /// </summary>
        protected ffactureCollectionViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
            : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.ffactures, query => ffacture.GetfactureInfo(query))
        {



            // Classename names the column layout this list uses; Refresh reloads the layout list
            // by it and loadgrid passes it to Affectcolumns.
            Classename = "ffactureCollectionView";
            this.RaisePropertyChanged(x => x.Classename);
            // A layout flagged isdefault wins, otherwise the first one flagged standard is used,
            // and if neither exists Myviewid stays 0. Lookupviews queries again on every read, so
            // this fallback can cost two lookups. Because _is_first is still true here, setting
            // Myviewid sends no layout message.
            var item = Lookupviews?.Where(x => x.isdefault).FirstOrDefault();
            if (item != null)
            {
                Myviewid = item.masterviewid;
            }
            else
            {
                var item1 = Lookupviews?.Where(x => x.standard).FirstOrDefault();
                if (item1 != null)
                {
                    Myviewid = item1.masterviewid;
                    this.RaisePropertyChanged(x => x.Myviewid);
                }
            }

            

            // Both values come from the current user's rights. Myafficheid later selects the
            // grouping mode in OnLoaded, and Myreculid is a number of days to look back for the
            // start date.
            Myafficheid = mydbinit.CurrentUser.userdroit.modefactureid;
            Myreculid = mydbinit.CurrentUser.userdroit.reculachatid;
          
            // With Myreculid 30 the start date is 30 days before now, with the time of day kept.
            // With 0 or a negative value it falls back to 1 January of the current year. datefin
            // is not assigned here, so the first filter has no end bound.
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
            // Status choices shown to the user. The ids are not in display order: 1 is paid in
            // full, 3 is not paid in full and 2 is deposits, matching the cases filterffacture
            // switches on.
            this.ListeStatus = new List<typeprod>()
             {
                 new typeprod(){typeprodid=0, libelle="Tous"},
                 new typeprod(){typeprodid=1, libelle="Soldées"},
                 new typeprod(){typeprodid=3, libelle="Non soldées"},
                 new typeprod(){typeprodid=2, libelle="Acomptes"},
             };

            // Builds the first filter straight away, so the list loads already limited to the
            // start date. IsGroup is still false here, so no group entry is needed.
            Valider();
        }

        public List<typeprod> ListeStatus { get; set; }
        /// <summary>
        /// Factory entry point. It returns the ViewModelSource proxy, which generates the commands
        /// for the methods marked with the Command attribute.
        /// </summary>
        public static ffactureCollectionViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        {
            return ViewModelSource.Create(() => new ffactureCollectionViewModel(unitOfWorkFactory));
        }
        public ICommand FilterCommand { get; set; }
        private int _Mystatusid;
        /// <summary>
        /// Status used by filterffacture: 0 all, 1 paid, 2 deposits, 3 unpaid; any other value adds
        /// no status condition. Assigning the same value raises nothing, and a change does not
        /// refilter by itself.
        /// </summary>
        public int Mystatusid
        {
            get { return _Mystatusid; }
            set
            {
                if (this._Mystatusid == value)
                {
                    return;
                }
                this._Mystatusid = value;
                this.RaisePropertyChanged(vm => vm.Mystatusid);
            }
        }
        protected override void OnEntitiesLoaded(IdepartmentContextUnitOfWork unitOfWork, IEnumerable<ffacture> entities)
        {
            base.OnEntitiesLoaded(unitOfWork, entities);
        }
        /// <summary>
        /// Grouping mode as plain text (Tous, Fournisseur, Utilisateur, Commercial or Mois), with
        /// IsGroup telling whether a group entry must narrow the list. Both are plain
        /// auto-properties, so code that changes them raises the change notification itself.
        /// </summary>
        public string TypeGroupe { get; set; }
        public bool IsGroup { get; set; }
        public int TypefilterIndex { get; set; }
        /// <summary>
        /// Users are loaded once, without change tracking, on first read. A failed load returns
        /// null and leaves the cache empty, so the next read tries again.
        /// </summary>
        ObservableCollection<user> _myusers;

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
        /// Backing list of group entries. It holds suppliers, users, employees or months depending
        /// on TypeGroupe, each reduced to an id and a label.
        /// </summary>
        private ObservableCollection<mygroupeproduit> _Listefournisseurs=new ObservableCollection<mygroupeproduit>();
        /// <summary>
        /// Stays true until loadgrid runs, which keeps Myviewid changes made during construction
        /// from broadcasting a layout refresh.
        /// </summary>
        private bool _is_first = true;
        /// <summary>
        /// Makes the grouping set-up in OnLoaded run only on the first load.
        /// </summary>
        private bool _isloaded;
        private bool disposedValue;
        /// <summary>
        /// Switches the grouping mode and rebuilds the group list. obj is either a mode string or a
        /// combo item whose ToString carries the mode after a type prefix, and null or Tous turns
        /// grouping off. Selecting the default entry triggers Valider through the setter, and
        /// Valider runs again at the end, so one call can build the filter twice.
        /// </summary>
        [DevExpress.Mvvm.DataAnnotations.Command()]
        public void RemplirGroupe(object obj)
        {
            try
            {
                if (obj == null)
                {
                    TypeGroupe="Tous";
                }
                else
                {
                    TypeGroupe=obj.ToString();
                }


                // Strips the combo item prefix, so "DevExpress.Xpf.Editors.ComboBoxEditItem :
                // Mois" becomes "Mois". A plain string passes through unchanged.
                TypeGroupe=TypeGroupe.Replace("DevExpress.Xpf.Editors.ComboBoxEditItem : ","");

                // Ungrouped mode ignores Selectedfournisseur in the filter, so the group list is
                // left as it was and only the filter is rebuilt.
                if (obj == null || TypeGroupe == "Tous")
                {

                    IsGroup = false;
                    this.RaisePropertyChanged(x => x.IsGroup);
                    Valider();
                    return;
                }
                // Replacing the list through the property notifies the view at once, so the old
                // entries disappear before the new ones are queried.
                Listefournisseurs = new ObservableCollection<mygroupeproduit>();
               
                

                switch (TypeGroupe.Replace("DevExpress.Xpf.Editors.ComboBoxEditItem : ", ""))
                {
                    case "Fournisseur":
                        // Only suppliers with at least one invoice in the current date range are
                        // listed. An unset bound is skipped, so with no dates every supplier that
                        // has an invoice appears.
                        var distclt = mycontext.ffactures.AsNoTracking().Where(x=>true && (datedebut.HasValue? x.ffacturedate.Date >= datedebut:true) && (datefin.HasValue? x.ffacturedate.Date <= datefin:true) ).Select(x => x.fournisseurid).Distinct().ToList();
                        if (distclt != null)
                        {
                            // Suppliers are ordered by solde, highest first, so the one with the
                            // largest solde becomes the default selection.
                            var donclt = mycontext.fournisseurs.AsNoTracking().Where(x => distclt.Contains(x.fournisseurid)).OrderByDescending(x => x.solde);
                            _Listefournisseurs = new ObservableCollection<mygroupeproduit>();

                            foreach (var item in donclt)
                            {
                                _Listefournisseurs.Add(new mygroupeproduit() { id = item.fournisseurid, libelle = item.nom });
                            }
                        }
                        else
                        {
                            _Listefournisseurs.Clear();
                        }
                        this.RaisePropertyChanged(x => x.Listefournisseurs);
                        Selectedfournisseur = Listefournisseurs?.FirstOrDefault();
                        break;
                    case "Utilisateur":
                        // Every user is listed whatever the dates, in the order the database
                        // returns them. The user id becomes the group id and the login the label.
                        var us = mycontext.users.AsNoTracking().ToList();
                        _Listefournisseurs = new ObservableCollection<mygroupeproduit>();

                        foreach (var item in us)
                        {
                            _Listefournisseurs.Add(new mygroupeproduit() { id = item.userid, libelle = item.login });
                        }
                        this.RaisePropertyChanged(x => x.Listefournisseurs);
                        Selectedfournisseur = Listefournisseurs?.FirstOrDefault();
                        break;
                    case "Commercial":
                        // All employees are listed, ordered by name, whether or not they have
                        // invoices in the range.
                        var ok = mycontext.employees.AsNoTracking().OrderBy(x => x.name).ToList();
                        _Listefournisseurs = new ObservableCollection<mygroupeproduit>();

                        foreach (var item in ok)
                        {
                            _Listefournisseurs.Add(new mygroupeproduit() { id = item.employeeid, libelle = item.name });

                        }
                        this.RaisePropertyChanged(x => x.Listefournisseurs);
                        Selectedfournisseur = Listefournisseurs?.FirstOrDefault();
                        break;
                    case "Mois":
                        // Same date-range query as the supplier case, so only months that hold at
                        // least one invoice in the range become entries.
                        var query = mycontext.ffactures.AsNoTracking().Where(x => true && (datedebut.HasValue ? x.ffacturedate.Date >= datedebut : true) && (datefin.HasValue ? x.ffacturedate.Date <= datefin : true) );

                        // Each month gets a label made of the current culture's month name and the
                        // year. Its id concatenates the year and the two-digit month: year 2024
                        // plus "03" gives the string "202403", converted to the int 202403.
                        var result = query.GroupBy(x => new { x.ffacturedate.Year, x.ffacturedate.Month }).Select(x => new { moisannee = System.Globalization.DateTimeFormatInfo.CurrentInfo.GetMonthName(x.Key.Month) + " " + x.Key.Year, id = Convert.ToInt32(x.Key.Year + x.Key.Month.ToString("00")) }).ToList();
                        if (result != null)
                        {
                            // Sorting by the yyyyMM id puts the months in calendar order, oldest
                            // first, because a later year always gives a larger number.
                            _Listefournisseurs = new ObservableCollection<mygroupeproduit>(result.Select(x => new mygroupeproduit() { id = x.id, libelle = x.moisannee }).OrderBy(x => x.id));
                        }
                        else
                        {
                            _Listefournisseurs.Clear();
                        }
                        this.RaisePropertyChanged(x => x.Listefournisseurs);
                        // Prefers the current month, found with the same yyyyMM rule, when it is
                        // in the list; otherwise the oldest month is selected.
                        var aa = Listefournisseurs.Where(x => x.id == Convert.ToInt32(DateTime.Now.Year.ToString() + DateTime.Now.Month.ToString("00"))).FirstOrDefault() ;
                        if (aa != null)
                        {
                            Selectedfournisseur = aa;
                        }
                        else
                        {
                            Selectedfournisseur = Listefournisseurs?.FirstOrDefault();
                        }

                        break;
                    default:

                        break;

                }
                // Grouping is switched on only after the list and its selection are in place, and
                // Valider then rebuilds the filter for the chosen entry.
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
        /// Runs each time the view loads. The first time, it turns Myafficheid into a grouping mode
        /// and fills the group list. Later loads only keep the current group selection and make
        /// sure grouped mode has one.
        /// </summary>
        public override void OnLoaded()
        {
            try
            {
                base.OnLoaded();
                // Later loads keep the existing selection. On the first load it is dropped,
                // because RemplirGroupe is about to pick a new default.
                var selectionprecedente=  Selectedfournisseur;
                if (!_isloaded)
                {
                    selectionprecedente = null;
                }
                if (!_isloaded)
                {
                    _isloaded = true;
                    // Maps the user's display mode: 1 is ungrouped, 0 by supplier, 2 by user, 3 by
                    // commercial and 4 by month. Any other value leaves TypeGroupe and IsGroup as
                    // they were.
                    if (Myafficheid == 1)
                    {
                        this.IsGroup = false;
                        this.TypeGroupe = "Tous";
                    }
                    else
                        if (Myafficheid == 0)
                    {
                        this.IsGroup = true;
                        this.TypeGroupe = "Fournisseur";
                    }
                    else if (Myafficheid == 2)
                    {
                        this.IsGroup = true;
                        this.TypeGroupe = "Utilisateur";
                    }
                    else if (Myafficheid == 3)
                    {
                        this.IsGroup = true;
                        this.TypeGroupe = "Commercial";
                    }
                    else if (Myafficheid == 4)
                    {
                        this.IsGroup = true;
                        this.TypeGroupe = "Mois";
                    }
                    this.RaisePropertyChanged(x => x.TypeGroupe);
                    // RemplirGroupe sets IsGroup again from the mode and fills the list, so the
                    // IsGroup values set above only hold until it runs.
                    RemplirGroupe(TypeGroupe);
                    Valider();
                }
                // Puts back the selection saved above. On the first load it is null and nothing
                // changes.
                if (selectionprecedente != null)
                {
                    Selectedfournisseur = selectionprecedente;
                }
                // In grouped mode the list always needs a selected entry, or filterffacture shows
                // no rows.
                if (IsGroup)
                {
                    if (Selectedfournisseur == null)
                    {
                        this.Selectedfournisseur = this.Listefournisseurs.FirstOrDefault();
                    }


                }
            }
            catch (Exception ex)
            {

            }

        }

        /// <summary>
        /// Exposes the group entries to the view. RemplirGroupe writes the backing field directly
        /// and then raises the change itself.
        /// </summary>
        public ObservableCollection<mygroupeproduit> Listefournisseurs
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
                _Listefournisseurs = value;
                this.RaisePropertyChanged(x => x.Listefournisseurs);

            }
        }
        private mygroupeproduit mySelectedfournisseur;

        /// <summary>
        /// Current group entry. Choosing a non-null entry refilters the list at once, before the
        /// change is announced, while setting it to null refilters nothing.
        /// </summary>
        public mygroupeproduit Selectedfournisseur
        {
            get { return mySelectedfournisseur; }
            set
            {
                // The comparison is by reference, so an entry rebuilt with the same id and label
                // still counts as a change.
                if (this.mySelectedfournisseur == value)
                {
                    return;
                }
                this.mySelectedfournisseur = value;
                if (mySelectedfournisseur != null)
                {
                    Valider();
                }

                this.RaisePropertyChanged(x => x.Selectedfournisseur);
            }
        }

        typefacture _SelectedTypefacture;
        /// <summary>
        /// Selected invoice type; a non-null choice refilters at once. The Tous entry is a real
        /// object, so choosing it also refilters, and filterffacture then adds no type condition
        /// because its id is 0.
        /// </summary>
        public typefacture SelectedTypefacture
        {
            get { return _SelectedTypefacture; }
            set
            {
                if (this._SelectedTypefacture == value)
                {
                    return;
                }
                this._SelectedTypefacture = value;
                if (_SelectedTypefacture != null)
                {
                    Valider();
                }

                this.RaisePropertyChanged(x => x.SelectedTypefacture);
            }
        }
        ObservableCollection<Model.typefacture> _ListeTypes;

        /// <summary>
        /// Invoice types are loaded on first read, with a Tous entry (id 0) appended at the end so
        /// the user can drop the type filter. A failed load returns null and is retried on the next
        /// read.
        /// </summary>
        public ObservableCollection<Model.typefacture> ListeTypes
        {
            get
            {
                try
                {
                    if (_ListeTypes == null)
                    {
                        _ListeTypes = new ObservableCollection<Model.typefacture>(mycontext.typefactures);
                        {
                            _ListeTypes.Add(new Model.typefacture() {typefactureid = 0, libelle = "Tous",description="" });
                        }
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
                _ListeTypes = value;
                this.RaisePropertyChanged(x => x.ListeTypes);

            }
        }
        ObservableCollection<Model.etatfacture> _etats;

        /// <summary>
        /// Invoice states are loaded once, on first read, with no Tous entry added. A failed load
        /// returns null.
        /// </summary>
        public ObservableCollection<Model.etatfacture> etats
        {
            get
            {
                try
                {
                    if (_etats == null)
                    {
                        _etats = new ObservableCollection<Model.etatfacture>(mycontext.etatfactures);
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
                _etats = value;
                this.RaisePropertyChanged(x => x.etats);

            }
        }
        /// <summary>
        /// Group part of the filter summary; filterffacture clears it and rebuilds it on each run.
        /// </summary>
        public string Tilefournisseur { get; set; }

        /// <summary>
        /// Message registration is tied to this instance as recipient and is made once the runtime
        /// instance is initialised.
        /// </summary>
        protected override void OnInitializeInRuntime()
        {
            base.OnInitializeInRuntime();
            // Any message about a supplier payment entity reloads this list, because payments
            // change paid and unpaid status.
            Messenger.Default.Register<EntityMessage<freglement, Int64>>(this, x =>
            {
                this.Refresh();
            });
        }
      
        /// <summary>
        /// Opens an empty invoice editor in a new tab whose ParentViewModel points back to this
        /// list. The tab key is a fixed prefix plus today's long date string.
        /// </summary>
        public override void New()
        {
            try
            {
                // When mydbinit.isdbcompta is set, the call returns without opening anything and
                // without a message.
                if (mydbinit.isdbcompta)
                {

                    return;
                }

                var entityInfo = new ViewModelInitInfo { UnitOfWorkPolicy = UnitOfWorkPolicy.Default, UnitOfWorkFactory = null, IsSharedTreeRoot = false };

                string _uniqueContext = "ffactureViewNew" + System.DateTime.Now.ToLongDateString();
                var mainViewModel = ffactureViewModel.Create(null, entityInfo, _uniqueContext);
                mainViewModel.ParentViewModel = this;
                // saisiegridrow chooses the editor: ffacturewindowView, which also receives the
                // view model in its constructor, or ffactureView, which gets it only as
                // DataContext.
                if (mydbinit.saisiegridrow)
                {
                    DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Views.ffacturewindowView(mainViewModel) { DataContext = mainViewModel }, "Nouveau Facture Achat", _uniqueContext));
                }
                else
                {

                    DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Views.ffactureView() { DataContext = mainViewModel }, "Nouveau Facture Achat", _uniqueContext));
                }

            }
            catch (Exception exm)
            {
                DXMessageBox.Show(exm.Message);
            }


        }

        /// <summary>
        /// Opens the editor for an existing invoice. The tab key is "ffacture {id}", so it is tied
        /// to the invoice id, while the title shows the invoice number. A null entity does nothing,
        /// and unlike New this is not blocked by isdbcompta.
        /// </summary>
        public override void Edit(ffacture projectionEntity)
        {
            try
            {
                if (projectionEntity != null)
                {
                    var entityInfo = new ViewModelInitInfo { UnitOfWorkPolicy = UnitOfWorkPolicy.Default, PrimaryKey = projectionEntity.ffactureid, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                    string _uniqueContext = string.Format("ffacture {0}", projectionEntity.ffactureid);
                    var mainViewModel = ffactureViewModel.Create(null, entityInfo, _uniqueContext);
                    mainViewModel.ParentViewModel = this;
                    if (mydbinit.saisiegridrow)
                    {
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Views.ffacturewindowView(mainViewModel) { DataContext = mainViewModel }, string.Format("Facture Achat {0}", projectionEntity.ffacturenumero), _uniqueContext));
                    }
                    else
                    {
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Views.ffactureView() { DataContext = mainViewModel }, string.Format("Facture Achat {0}", projectionEntity.ffacturenumero), _uniqueContext));
                    }
                }
            }
            catch (Exception exm)
            {
                DXMessageBox.Show(exm.Message);
            }
        }
        /// <summary>
        /// Deletes one invoice after confirmation, and refuses when a payment points at it. Like
        /// New, it returns without a message when isdbcompta is set.
        /// </summary>
        public override void Delete(ffacture projectionEntity)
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
                // Only a No answer cancels the deletion.
                var dr = DXMessageBox.Show("Confirmation", Galvalia.Localization.ViewResources.Confirmation_Delete_row, System.Windows.MessageBoxButton.YesNo);
                if (dr == System.Windows.MessageBoxResult.No)
                {
                    return;
                }
                // A payment is linked when its typeid is 0, its documentid equals the invoice id
                // and it belongs to the same supplier. Finding one blocks the deletion.
                if (mycontext.freglements.Where(x => x.fournisseurid == projectionEntity.fournisseurid && x.typeid == 0 && x.documentid == projectionEntity.ffactureid).FirstOrDefault() != null)
                {
                    System.Windows.MessageBox.Show("Suppression impossible ,des reglements affectés à cette facture", "Information");
                    return;
                }
                // The same link is also checked in payment detail lines, without the supplier
                // condition.
                if (mycontext.freglementdets.Where(x => x.typeid == 0 && x.documentid == projectionEntity.ffactureid).FirstOrDefault() != null)
                {
                    System.Windows.MessageBox.Show("Suppression impossible ,des reglements affectés à cette facture", "Information");
                    return;
                }
                // A new context, disposed at the end of the block, does the removal, so mycontext
                // is not involved; the projected entity is passed straight to Remove. On failure
                // the inner database error is shown when there is one, and the method returns
                // before the list is updated.
                using (departmentContext context = new departmentContext())
                {
                    try
                    {
                        context.ffactures.Remove(projectionEntity);
                        context.SaveChanges();
                    }
                    catch (Exception ex)
                    {
                        DXMessageBox.Show(ex.InnerException != null ? ex.InnerException.Message : ex.Message);
                        return;
                    }
                }
                // The list is told about the deletion and reloaded only when the save succeeded
                // inside the inner try.
                this.OnEntityDeleted(projectionEntity.ffactureid, projectionEntity);
                LoadEntities(true);
            }
            catch (Exception exm)
            {
                DXMessageBox.Show(exm.Message);
            }


        }
        /// <summary>
        /// Gates the layout work in Refresh and the layout message in Myviewid. It starts true and
        /// this class only reads it.
        /// </summary>
        bool refrechcolumns = true;
        /// <summary>
        /// Reloads the entities through the base, then reloads the layout list under Classename.
        /// The chosen Myviewid is saved first and assigned again afterwards, which announces it to
        /// listeners.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();
            if (refrechcolumns)
            {
                int viewid = Myviewid;
                _view = mydbinit.GetListMasterview(Classename, mycontext);
                this.RaisePropertyChanged(x => x.Lookupviews);
                Myviewid = viewid;
                this.RaisePropertyChanged(x => x.Myviewid);
            }
        }

        /// <summary>
        /// Grid bound to this list, set once by loadgrid. Until then Valider skips the column work
        /// and OnEntitiesAssigned skips binding; Print expects it to be set.
        /// </summary>
        public GridControl grid_detail { get; set; }
        private int _Myviewid;
        /// <summary>
        /// Id of the column layout in use. Every assignment raises the change, even with the same
        /// value. Once loadgrid has run and refrechcolumns is true, it also sends the
        /// "Myviewrefrech" string message.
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


                if (!_is_first)
                {

                    if (refrechcolumns)
                    {
                        Messenger.Default.Send<string>("Myviewrefrech");
                    }
                }
            }
        }

        masterview _Selectedview;
        /// <summary>
        /// Selected layout record, stored and announced for binding.
        /// </summary>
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
        /// Each read queries the layouts again by the literal class name and overwrites _view, so
        /// repeated reads cost one lookup each. An exception yields null.
        /// </summary>
        public List<masterview> Lookupviews
        {
            get
            {
                try
                {
                    _view = mydbinit.GetListMasterview("ffactureCollectionView", mycontext);
                    return _view;
                }
                catch (Exception ex)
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
        /// Clears the date range, the status tile and the selected states, resets indexstatus to 0,
        /// then refilters. With both dates null, filterffacture builds no date condition. The
        /// grouping mode and group selection are left as they were.
        /// </summary>
        [DevExpress.Mvvm.DataAnnotations.Command()]
        public void MyReset()
        {
            try
            {

                this.datedebut = null;
                this.datefin = null;
                Tilestatus = "";                
                if (Selectedetats != null)
                {
                    Selectedetats.Clear();
                }
                Tileetat = "";
                indexstatus =0;
                Valider();
            }
            catch (Exception)
            {


            }
        }

        /// <summary>
        /// Applies a new date range by rebuilding the group list first, because the supplier and
        /// month lists depend on the dates. RemplirGroupe ends in Valider, which puts the dates
        /// into the filter.
        /// </summary>
        [DevExpress.Mvvm.DataAnnotations.Command()]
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
        /// Central refresh: clears and announces ISOPEN, rebuilds FilterExpression, hides the grid
        /// column that would repeat the current group, and rewrites the Tilefiltre summary.
        /// </summary>
        [DevExpress.Mvvm.DataAnnotations.Command()]
        public void Valider()
        {
            try
            {

                ISOPEN = false;
                this.RaisePropertyChanged(x => x.ISOPEN);
                filterffacture();
                // Grouped by supplier, the supplier name column is hidden, since every row shows
                // the same supplier; grouped by user, the login column is hidden. Only these two
                // columns are toggled here, while loadgrid also handles the employee column.
                if (grid_detail != null)
                {
                    var ff = grid_detail.Columns.Where(x => x.FieldName == "fournisseur.nom").FirstOrDefault();
                    if (ff != null)
                    {
                        grid_detail.Columns.Where(x => x.FieldName == "fournisseur.nom").FirstOrDefault().Visible = TypeGroupe!= "Fournisseur";

                    }
                    var uu = grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault();
                    if (uu != null)
                    {
                        grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault().Visible = TypeGroupe!= "Utilisateur";
                    }
                }

                // The summary joins the parts filled by filterffacture with the stored state and
                // status texts. The invoice type appears whenever one is selected, Tous included.
                if (SelectedTypefacture != null)
                {
                    Tilefiltre = "Filtre    Type : "+ SelectedTypefacture.libelle +" " + Tilefournisseur + "    " + MycurrentFilterDate + "   " + Tileetat+ "         " + Tilestatus;
                }
                else
                {
                    Tilefiltre = "Filtre     " + Tilefournisseur + "    " + MycurrentFilterDate + "   " + Tileetat + "         " + Tilestatus;
                }

                this.RaisePropertyChanged(x => x.Tilefiltre);
            }
            catch (Exception exm)
            {
                DXMessageBox.Show(exm.Message);
            }


        }

        /// <summary>
        /// Handles a status choice. obj is converted to a number for indexstatus, and its string
        /// form picks the label, so "3" gives Status : Non Soldée. A number outside 0 to 3 keeps
        /// the previous label, and a value that does not convert ends silently in the catch.
        /// </summary>
        [DevExpress.Mvvm.DataAnnotations.Command()]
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
        /// Composes FilterExpression from up to four parts joined with And: status, date range,
        /// group entry and invoice type. MycurrentFilterDate and Tilefournisseur are rebuilt along
        /// the way for the summary.
        /// </summary>
        private void filterffacture()
        {
            try
            {

                // In grouped mode with no group entry selected, the filter matches no rows.
                // Building it would dereference a null selection in the switch below.
                if (IsGroup)
                {
                    if (Selectedfournisseur == null)
                    {
                        FilterExpression = m => false;
                        return;
                    }
                }

                Expression<Func<Model.ffacture, bool>> expr = null;
                Expression<Func<Model.ffacture, bool>> expr2 = null;
                MycurrentFilterDate = "";
               
                // Status part. An invoice with netapayer 0.005 counts as paid (case 1) and one
                // with 12.50 as unpaid (case 3); the 0.01 margin absorbs rounding leftovers.
                switch (Mystatusid)
                {
                    case 0:
                        expr2 = m => true;
                        break;
                    case 1:
                        expr2 = m => m.netapayer <= 0.01m;
                        break;
                    // Deposit means some acompte was paid and it differs from totalttc by more
                    // than 0.01. An acompte of 100 on a totalttc of 300 qualifies, and one of 300
                    // on 300 does not.
                    case 2:
                        expr2 = m => m.acompte > 0m && Math.Abs(m.acompte - m.totalttc) > 0.01m;
                        break;
                    case 3:
                        expr2 = m => m.netapayer > 0.01m;
                        break;
                    default:
                        break;

                }

                // Date part. Both sides compare dates only, so times are ignored and the end day
                // is included in full: an invoice at 18:00 on datefin matches. With only one bound
                // set, the other side is open.
                if (datedebut.HasValue)
                {
                    if (datefin.HasValue)
                    {
                        expr = m => m.ffacturedate.Date >= Convert.ToDateTime(datedebut).Date && m.ffacturedate.Date <= Convert.ToDateTime(datefin).Date;
                        MycurrentFilterDate = string.Concat("Date  DU :", Convert.ToDateTime(datedebut).ToShortDateString(), " AU :", Convert.ToDateTime(datefin).ToShortDateString());

                    }
                    else
                    {
                        expr = m => m.ffacturedate.Date >= Convert.ToDateTime(datedebut).Date;
                        MycurrentFilterDate = string.Concat("Date  DU :", Convert.ToDateTime(datedebut).ToShortDateString());
                    }
                }
                else
                {
                    if (datefin.HasValue)
                    {
                        expr = m => m.ffacturedate.Date <= Convert.ToDateTime(datefin).Date;
                        MycurrentFilterDate = string.Concat("Date  AU :", Convert.ToDateTime(datefin).ToShortDateString());
                    }
                }
                Expression<Func<Model.ffacture, bool>> finalexpression = null;
                // When both the status and date parts exist they are joined. Otherwise whichever
                // exists is used, and with neither, finalexpression stays null.
                if (expr2 != null && expr != null)
                {
                    finalexpression =  And(expr, expr2);
                }
                else if (expr2 != null)
                {
                    finalexpression = expr2;
                }
                else if (expr != null)
                {
                    finalexpression = expr;
                }

                Expression<Func<Model.ffacture, bool>> finalexpression2 = null;
                Tilefournisseur = "";
                // Group part. The summary text uses the entry's libelle, while the predicate uses
                // its id.
                if (IsGroup)
                {
                    switch (TypeGroupe)
                    {
                        case "Fournisseur":
                            Tilefournisseur = string.Concat("fournisseur :", Selectedfournisseur.libelle);
                            finalexpression2 =  m => m.fournisseurid == Selectedfournisseur.id;
                            finalexpression = And(finalexpression, finalexpression2);
                            break;
                        case "Utilisateur":
                            Tilefournisseur = string.Concat("User :", Selectedfournisseur.libelle);
                            // An entry with an id above 0 matches that user, and an entry with id
                            // 0 or below matches invoices that have no user.
                            finalexpression2 =  m => Selectedfournisseur.id > 0 ? m.userid == Selectedfournisseur.id : m.userid == null;
                            finalexpression = And(finalexpression, finalexpression2);
                            break;
                        case "Commercial":
                            Tilefournisseur = string.Concat("Comm. :", Selectedfournisseur.libelle);
                            // Same rule for employees: an id of 0 or below selects invoices
                            // without a commercial.
                            finalexpression2 =  m => Selectedfournisseur.id > 0 ? m.employeeid == Selectedfournisseur.id : m.employeeid == null;
                            finalexpression = And(finalexpression, finalexpression2);
                            break;
                        case "Mois":
                            int annee = 222;
                            int mois = 44;
                            string idmois = Selectedfournisseur.id.ToString();
                            annee=Convert.ToInt32(idmois.Substring(0, 4));
                            mois = Convert.ToInt32(idmois.Substring(4, 2));

                            Tilefournisseur = string.Concat("Mois :", Selectedfournisseur.libelle);
                            // The month group id packs year and month as yyyyMM, so the first four
                            // digits are the year and the next two the month; for 202403 this
                            // gives annee 2024 and mois 3. This relies on a four-digit year, since a
                            // shorter or longer year would shift the split.
                            finalexpression2 =  m => m.ffacturedate.Year == annee && m.ffacturedate.Month == mois;
                            finalexpression = And(finalexpression, finalexpression2);
                            break;
                    }

                }
                // Type part, skipped when no type is selected and for the Tous entry, whose id is
                // 0.
                if(SelectedTypefacture!=null && SelectedTypefacture.typefactureid>0)
                {
                    Expression<Func<Model.ffacture, bool>> finalexpression3 = m => m.typefactureid == SelectedTypefacture.typefactureid;
                    finalexpression = And(finalexpression, finalexpression3);

                }

                this.RaisePropertyChanged(x => x.Tilefournisseur);
                // The composed predicate becomes the list's filter. If an exception was raised
                // above, the previous FilterExpression stays in place.
                FilterExpression = finalexpression;

            }
            catch (Exception exm)
            {
                DXMessageBox.Show(exm.Message);
            }


        }
        /// <summary>
        /// After the base assigns the entities, they are bound straight into grid_detail when it is
        /// known, so the grid shows the reloaded list.
        /// </summary>
        protected override void OnEntitiesAssigned(Func<ffacture> getSelectedEntityCallback)
        {
            base.OnEntitiesAssigned(getSelectedEntityCallback);
            try
            {
                if (grid_detail != null)
                {
                    grid_detail.ItemsSource = this.Entities;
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
        /// Receives the GridControl from the view. Only the first non-null grid is kept and gets
        /// its columns from Affectcolumns with the current Myviewid and Classename; later grids are
        /// ignored. Every call still clears _is_first, which lets Myviewid send layout messages
        /// from then on.
        /// </summary>
        [DevExpress.Mvvm.DataAnnotations.Command()]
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
                        // Hides the supplier, employee and user columns when the list is grouped
                        // by that same field, as Valider does for two of them.
                        var ff = grid_detail.Columns.Where(x => x.FieldName == "fournisseur.nom").FirstOrDefault();
                        if (ff != null)
                        {
                            grid_detail.Columns.Where(x => x.FieldName == "fournisseur.nom").FirstOrDefault().Visible = TypeGroupe != "Fournisseur";

                        }
                        var emp = grid_detail.Columns.Where(x => x.FieldName == "employee.name").FirstOrDefault();
                        if (emp != null)
                        {
                            grid_detail.Columns.Where(x => x.FieldName == "employee.name").FirstOrDefault().Visible = TypeGroupe != "Commercial";
                        }
                        var uu = grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault();
                        if (uu != null)
                        {
                            grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault().Visible = TypeGroupe != "Utilisateur";
                        }
                    }


                }
                _is_first = false;
            }
            catch (Exception exm)
            {
                DXMessageBox.Show(exm.Message);
            }

        }
        /// <summary>
        /// Printing chosen by a string code. "0" prints the selected invoice, "1" passes several
        /// invoices to PrintMyffacturemultiple, and "2" and "3" print an invoice list with the
        /// period text, differing only in the flag passed last. Any other code does nothing.
        /// </summary>
        [DevExpress.Mvvm.DataAnnotations.Command()]
        public void Print(string obj)
        {
            try
            {
                string duau = "";
                switch (obj)
                {
                    case "0":
                        if (SelectedEntity == null)
                        {
                            break;
                        }
                        mycalcul.PrintMyffacture(SelectedEntity, false);
                        break;
                    case "1":
                        if (datedebut.HasValue)
                        {
                            duau = duau + "Periode DU : " + datedebut.Value.ToShortDateString();
                        }
                        if (datefin.HasValue)
                        {
                            duau = duau + " AU : " + datefin.Value.ToShortDateString();
                        }

                        // With more than one row selected, only the selected invoices are printed.
                        // Otherwise every visible row is printed, so a single selected row still
                        // prints the whole filtered list.
                        if (grid_detail.SelectedItems != null && grid_detail.SelectedItems.Count > 1)
                        {
                            mycalcul.PrintMyffacturemultiple(new ObservableCollection<ffacture>((grid_detail.SelectedItems as ObservableCollection<object>).Select(x => x as ffacture).ToList()));
                        }
                        else
                        {
                            mycalcul.PrintMyffacturemultiple(new ObservableCollection<ffacture>((((GridControl)grid_detail).VisibleItems as ObservableCollection<object>).Select(x => x as ffacture).ToList()));

                        }

                        break;
                    case "2":
                        // Period text: with both dates it reads "Periode DU : <start> AU : <end>",
                        // with only an end date it starts with " AU : ", and with no dates it is
                        // empty. Dates use the current culture's short format.
                        if (datedebut.HasValue)
                        {
                            duau = duau + "Periode DU : " + datedebut.Value.ToShortDateString();
                        }
                        if (datefin.HasValue)
                        {
                            duau = duau + " AU : " + datefin.Value.ToShortDateString();
                        }
                        if (grid_detail.SelectedItems != null && grid_detail.SelectedItems.Count > 1)
                        {
                            mycalcul.PrintMyffactureliste(new ObservableCollection<ffacture>((grid_detail.SelectedItems as ObservableCollection<object>).Select(x => x as ffacture).ToList()), duau, false);
                        }
                        else
                        {
                            mycalcul.PrintMyffactureliste(new ObservableCollection<ffacture>((((GridControl)grid_detail).VisibleItems as ObservableCollection<object>).Select(x => x as ffacture).ToList()), duau, false);

                        }

                        break;
                    case "3":
                        if (datedebut.HasValue)
                        {
                            duau = duau + "Periode DU : " + datedebut.Value.ToShortDateString();
                        }
                        if (datefin.HasValue)
                        {
                            duau = duau + " AU : " + datefin.Value.ToShortDateString();
                        }
                        if (grid_detail.SelectedItems != null && grid_detail.SelectedItems.Count > 1)
                        {
                            mycalcul.PrintMyffactureliste(new ObservableCollection<ffacture>((grid_detail.SelectedItems as ObservableCollection<object>).Select(x => x as ffacture).ToList()), duau, true);
                        }
                        else
                        {
                            mycalcul.PrintMyffactureliste(new ObservableCollection<ffacture>((((GridControl)grid_detail).VisibleItems as ObservableCollection<object>).Select(x => x as ffacture).ToList()), duau, true);

                        }
                        break;
                    default:
                        break;
                }

            }
            catch (Exception exm)
            {
                DXMessageBox.Show(exm.Message);
            }
        }

        /// <summary>
        /// Dispose pattern: the context is released only on explicit disposal and only once, and
        /// disposedValue makes later calls do nothing.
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
    }
}
