/*
 * Lists coil receipt documents (fbl records projected through fbl.GetblInfo with mode 1) and
 * narrows them by a date range, a payment status, the selected states and an optional grouping by
 * supplier or month. The constructor and OnLoaded take the layout, the start date and the grouping
 * mode from the current user's rights. RemplirGroupe fills the group list, and every filter change
 * ends in Valider, which calls filterfbl to rebuild FilterExpression and then updates the grid
 * columns and the filter caption. The grid control is handed in once through loadgrid and is then
 * used for column visibility, binding and printing. Delete checks for linked payments before it
 * removes a record through a separate context, and Dispose releases the shared mycontext.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Input;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Galvalia.Common;
using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using Galvalia.Localization;

namespace Galvalia.ViewModels
{
    /// <exclude/>
    public class fblbobineCollectionViewModel : CollectionViewModel<fbl, fbl, long, IdepartmentContextUnitOfWork>, IDisposable
    {
        #region ViewModel

        /// <summary>
        /// Builds the instance through ViewModelSource so that the methods marked [Command] are
        /// exposed as bindable commands. A null factory is replaced by the default unit-of-work
        /// factory in the constructor.
        /// </summary>
        public static fblbobineCollectionViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null) {
			return ViewModelSource.Create(() => new fblbobineCollectionViewModel(unitOfWorkFactory));
		}

        public ICommand FilterCommand { get; set; }

        /// <summary>
        /// Holds the entries of the current grouping, either supplier names or month labels.
        /// filterfbl matches each entry's id against fournisseurid, or decodes it into a year and a
        /// month.
        /// </summary>
        private ObservableCollection<mygroupeproduit> _Listefournisseurs = new ObservableCollection<mygroupeproduit>();
        /// <summary>
        /// Stays true until loadgrid has run. While it is true, changes to Myviewid do not send the
        /// grid refresh message.
        /// </summary>
        private bool _is_first = true;
        /// <summary>
        /// When true, Refresh reloads the view list, and changes to Myviewid may send the refresh
        /// message.
        /// </summary>
        private bool refrechcolumns = true;
        /// <summary>
        /// Set by the first OnLoaded so that the grouping taken from the user's rights is applied
        /// only once.
        /// </summary>
        private bool _isloaded;
        /// <summary>
        /// Guards Dispose so that the context is released only on the first call.
        /// </summary>
        private bool disposedValue;

        protected fblbobineCollectionViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null) : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.fbls, query => fbl.GetblInfo(query, 1))
        {
            // Classename must be set before Lookupviews is read below, because that getter looks
            // up views under this name and may create them.
            Classename = "fblbobineCollectionView";
            this.RaisePropertyChanged(x => x.Classename);

            // The view flagged isdefault wins; otherwise the view flagged standard is used. If
            // neither exists, Myviewid keeps its default value.
            var mainView = Lookupviews?.Where(x => x.isdefault == true).FirstOrDefault();
            if (mainView != null)
                {
                    Myviewid = mainView.masterviewid;
                }
                else
                {
                    var standardView = Lookupviews?.Where(x => x.standard == true).FirstOrDefault();
                    if (standardView != null)
                    {
                        Myviewid = standardView.masterviewid;
                        this.RaisePropertyChanged(x => x.Myviewid);
                    }
                }

                // The grouping mode (modeblid) and the number of days the list reaches back both
                // come from the current user's rights.
                Myafficheid = mydbinit.CurrentUser.userdroit.modeblid;
                Myreculid = mydbinit.CurrentUser.userdroit.reculachatid;

                // A positive value starts the range that many days ago, so 30 gives now minus 30
                // days. Zero or a negative value starts the range on January 1 of the current
                // year. datefin is not set here, so the range has no upper bound.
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

            // Builds the first filter from these dates while the view model is being constructed.
            this.Valider();
        }

        /// <summary>
        /// Runs base initialization first, then sets the filter to receipts with modereceptionid 1.
        /// Any exception here is swallowed.
        /// </summary>
        protected override void OnInitializeInRuntime() {
            try
            {
                     base.OnInitializeInRuntime();
                     this.FilterExpression = m => m.modereceptionid == 1;

            }
            catch (Exception Ex)
            {
               
            }
        }

        /// <summary>
        /// Only forwards to the base class.
        /// </summary>
        protected override void OnEntitiesLoaded(IdepartmentContextUnitOfWork unitOfWork, IEnumerable<fbl> entities) {
			base.OnEntitiesLoaded(unitOfWork, entities);
		}

		#endregion

        /// <exclude/>

        public string TypeGroupe { get; set; }
        /// <exclude/>
        public bool IsGroup { get; set; }
        
        public int TypefilterIndex { get; set; }

        private ObservableCollection<user> _myusers;

        public ObservableCollection<user> myusers
        {
            get
            {
                try
                {
                    // All users are loaded once, without change tracking, on the first read. If
                    // the load fails, null is returned and the cache stays empty, so the next read
                    // tries again.
                    if (_myusers == null)
                    {
                        _myusers = new ObservableCollection<user>(mycontext.users.AsNoTracking().Select(X => X));
                    }
                    return _myusers;
                }
                catch (Exception Ex)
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
        /// Turns the chosen grouping caption into a group list and a default selection, then
        /// refilters. obj may be a combo-box item whose ToString carries a DevExpress type prefix;
        /// that prefix is stripped to leave the caption. A null obj is treated as "Tous".
        /// </summary>
        [Command]
        /// <exclude/>
        public void RemplirGroupe(object obj)
        {
            try
            {               
                if(obj==null)
                    TypeGroupe = "Tous";
                else
                TypeGroupe = obj.ToString();
                TypeGroupe = TypeGroupe.Replace("DevExpress.Xpf.Editors.ComboBoxEditItem\u00A0: ", "");

                // "Tous" turns grouping off and refilters over the whole range. The existing group
                // list is left untouched.
                if (obj==null || TypeGroupe == "Tous")
                {                  
                    IsGroup = false;
                    this.RaisePropertyChanged(x => x.IsGroup);
                    this.Valider();
                    return;
                }
                // The switch only matches "Fournisseur" and "Mois". Any other caption leaves this
                // list empty and turns grouping off.
                Listefournisseurs = new ObservableCollection<mygroupeproduit>();
                switch (TypeGroupe.Replace("DevExpress.Xpf.Editors.ComboBoxEditItem\u00A0: ", ""))
                {
                    case "Fournisseur":
                        // Collects the distinct supplier ids of receipts whose date, compared by
                        // day only, lies inside the inclusive range. A bound that is not set does
                        // not limit its side.
                        var distclt = mycontext.fbls.AsNoTracking().Where(x => true
&& (datedebut.HasValue ? x.fbldate.Date >= datedebut : true) && (datefin.HasValue ? x.fbldate.Date <= datefin : true)).Select(x => x.fournisseurid).Distinct().ToList();
                        if (distclt != null)
                        {
                           // Suppliers are ordered by descending solde, so the supplier with the
                           // highest balance becomes the default selection.
                           var y =mycontext.fournisseurs.AsNoTracking().Where(x => distclt.Contains(x.fournisseurid)).OrderByDescending(x=>x.solde);
                            _Listefournisseurs = new ObservableCollection<mygroupeproduit>();
                            foreach (var item in y)
                            {
                                _Listefournisseurs.Add(new mygroupeproduit { id = item.fournisseurid, libelle = item.nom });
                            }
                        }
                        else
                        {
                            _Listefournisseurs.Clear();
                        }
                        this.RaisePropertyChanged(x => x.Listefournisseurs);
                        // Assigning a new non-null selection runs Valider through the setter. The
                        // Valider at the end of this method runs again once IsGroup is true.
                        Selectedfournisseur = Listefournisseurs.FirstOrDefault();
                        break;
                    
                    case "Mois":
                        // Receipts in range are grouped by year and month. Each group's id is the
                        // four-digit year followed by the two-digit month, so March gives the year
                        // digits then 03. Its label is the current culture's month name followed
                        // by the year.
                        var f = mycontext.fbls.AsNoTracking().Where(x => true
&& (datedebut.HasValue ? x.fbldate.Date >= datedebut : true) && (datefin.HasValue ? x.fbldate.Date <= datefin : true)).GroupBy(x => new { x.fbldate.Year, x.fbldate.Month }).Select(x => new { moisannee = DateTimeFormatInfo.CurrentInfo.GetMonthName(x.Key.Month) + " " + x.Key.Year, id = Convert.ToInt32(x.Key.Year + "" + x.Key.Month.ToString("00")) }).ToList();
                        if (f != null)
                        {
                            // Sorting by this id puts the months in time order, because the year
                            // digits come first.
                            _Listefournisseurs = new ObservableCollection<mygroupeproduit>(f.Select(x => new mygroupeproduit { id = x.id, libelle = x.moisannee }).OrderBy(x=>x.id));
                        }
                        else
                            _Listefournisseurs.Clear();
                        this.RaisePropertyChanged(x => x.Listefournisseurs);
                        // Selects the current month when it has receipts; otherwise the earliest
                        // month in the list is selected.
                        var nn = _Listefournisseurs.Where(x => x.id == Convert.ToInt32(DateTime.Now.Year + "" + DateTime.Now.Month.ToString("00"))).FirstOrDefault();
                        if (nn != null)
                        {
                            Selectedfournisseur = nn;
                        }
                        else
                            Selectedfournisseur = Listefournisseurs.FirstOrDefault();

                        break;
                    default:
                        this.IsGroup = false;
                        this.RaisePropertyChanged(x => x.IsGroup);
                        this.Valider();
                        return;
                }
               
                // Grouping is switched on only after a list has been built, so filterfbl has a
                // Selectedfournisseur to work with.
                this.IsGroup = true;
                this.RaisePropertyChanged(x => x.IsGroup);
                this.Valider();
            }
            catch (Exception ex)
            {
                // Query errors are shown to the user and do not reach the binding.
                DXMessageBox.Show(ex.Message);
            }
        }
        //Valeur standard
        /// <exclude/>
        public override void OnLoaded()
        {
            // On the first call only, maps the user's grouping mode to a caption and builds the
            // group list. On later calls, the selection the user had before the base load is put
            // back.
            try
            {
                base.OnLoaded();
                // The selection is captured before any change. On the first load it is dropped so
                // that the default chosen by RemplirGroupe applies.
                var cfournisseur = Selectedfournisseur;
                if (!_isloaded)
                {
                    cfournisseur = null;
                }
                if (!_isloaded)
                {
                    _isloaded = true;
                    // 1 means no grouping. 0, 2, 3 and 4 group by supplier, user, salesperson and
                    // month. Captions other than "Fournisseur", "Mois" and "Tous" do not match the
                    // cases in RemplirGroupe, so they yield an empty group list.
                    if (Myafficheid == 1)
                    {
                        this.IsGroup = false;
                        this.TypeGroupe = "Tous";
                    }
                    else if (Myafficheid == 0)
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
                    // RemplirGroupe already refilters, so the Valider that follows runs the filter
                    // a second time.
                    RemplirGroupe(this.TypeGroupe);
                    this.Valider();
                }
                if (cfournisseur != null)
                {
                    Selectedfournisseur = cfournisseur;
                }
                // Makes sure there is a selection in group mode, because filterfbl does nothing
                // while grouped with no selection.
                if (IsGroup && Selectedfournisseur == null)
                {
                    Selectedfournisseur = Listefournisseurs.FirstOrDefault();
                }

                

            }
            catch (Exception)
            {


            }
        }

        /// <exclude/>
        public ObservableCollection<mygroupeproduit> Listefournisseurs {
		get
		{
			try
                {
                    return _Listefournisseurs;
                }
                catch (Exception Ex)
                {

                }
                return null;
            }
        set
        {
            // The setter notifies the view. RemplirGroupe instead writes the backing field
            // directly and raises the notification itself.
            _Listefournisseurs =  value
            ;
            this.RaisePropertyChanged(x => x.Listefournisseurs);
        }
    }

		private mygroupeproduit mySelectedfournisseur;
        /// <exclude/>
        	public mygroupeproduit Selectedfournisseur
		{
		get
		{
            return mySelectedfournisseur;
            }
		set
		{
                // Assigning the same object again is ignored, so no refilter happens.
                if (mySelectedfournisseur == value)
                    return;
                mySelectedfournisseur = value;
                // Clearing the selection only raises the change notification; it does not
                // refilter.
                if (mySelectedfournisseur != null)
                {
                    this.Valider();
                }

                this.RaisePropertyChanged(x => x.Selectedfournisseur);
            }
		}

        private typefacture? _SelectedTypefacture;

        /// <exclude/>
        public typefacture? SelectedTypefacture
        {
            get
            {
                return _SelectedTypefacture;
            }
            set
            {
                // Follows the same pattern: only a new non-null type refilters. Valider shows the
                // type's libelle in the filter caption.
                if (_SelectedTypefacture == value)
                    return;
                _SelectedTypefacture = value;
                if (_SelectedTypefacture != null)
                {
                    this.Valider();
                }
                this.RaisePropertyChanged(x => x.SelectedTypefacture);

            }
        }

        private ObservableCollection<typefacture> _ListeTypes;

        /// <exclude/>
        public ObservableCollection<typefacture> ListeTypes
        {
            get
            {
                try
                {
                    // Built once from the stored types, with a "Tous" entry (id 0) appended at the
                    // end. If loading fails, null is returned and the next read tries again.
                    if (_ListeTypes == null)
                    {
                        _ListeTypes = new ObservableCollection<typefacture>(mycontext.typefactures!);
                        _ListeTypes.Add(new typefacture { typefactureid = 0, libelle = "Tous", description = "" });
                    }
                    return _ListeTypes;
                }
                catch (Exception Ex)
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

        private ObservableCollection<etatbl> _etats;

        /// <exclude/>
        public ObservableCollection<etatbl> etats
        {
            get
            {
                try
                {
                    if (_etats == null)
                    {
                        // Loaded once. filterfbl compares the number of selected states with this
                        // count to detect that every state is selected.
                        _etats = new ObservableCollection<etatbl>(mycontext.etatbls!);
                    }
                    return _etats;
                }
                catch (Exception Ex)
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
        /// <exclude/>
        public string Tilefournisseur { get; set; }

        [Command]
        /// <exclude/>
        public override void New()
        {

            try
            {

                // The tab name is a fixed prefix plus the current date in long format. The detail
                // view receives no entity and a reference to this view model.
                var documentName = $"fblbobineViewNew" + DateTime.Now.ToLongDateString();
                DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Galvalia.Views.fblbobineView(null, documentName, this), "Nouveau Reception Bobines", documentName, null));
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        [Command]
        /// <exclude/>
        public override void Edit(fbl projectionEntity)
        {
            try
            {
                // A null entity does nothing. The tab key is "fbl" plus the record id, and the
                // title shows the document number. Edit opens the tab through Showdetail, while
                // New uses Adddetail.
                if (projectionEntity != null)
                {
                    var xs = $"fbl {projectionEntity.fblid}";
                    DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Galvalia.Views.fblbobineView(projectionEntity, xs, this), $"Reception Bobines {projectionEntity.fblnumero}", xs, null));
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }


        [Command]
        /// <exclude/>
        public override void Delete(fbl projectionEntity)
        {
            try
            {
                if (projectionEntity == null)
                    return;
                // Records with transfere set are skipped silently, before any confirmation is
                // asked.
                if (projectionEntity.transfere)
                    return;
                if (DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.No)
                {
                    return;
                }
                // A payment row of type 1 for the same supplier that points at this receipt blocks
                // deletion. The next check blocks on payment detail rows of type 1 for this
                // receipt, whatever the supplier.
                if (mycontext.freglements.Where(x => x.fournisseurid == projectionEntity.fournisseurid && x.typeid == 1 && x.documentid == projectionEntity.fblid).FirstOrDefault() != null)
                {
                    System.Windows.MessageBox.Show("Suppression impossible ,des reglements affectés à cette facture", "Information");
                    return;
                }
                if (mycontext.freglementdets.Where(x => x.typeid == 1 && x.documentid == projectionEntity.fblid).FirstOrDefault() != null)
                {
                    System.Windows.MessageBox.Show("Suppression impossible ,des reglements affectés à cette facture", "Information");
                    return;
                }
                // The removal runs in a fresh departmentContext that is disposed at the end of the
                // block. If the save fails, the inner exception's message (or the outer one when
                // there is none) is shown and the list is not reloaded.
                using (var mycont = new departmentContext())
                {
                    try
                    {


                        mycont.fbls.Remove(projectionEntity);

                        mycont.SaveChanges();
                    }
                    catch (Exception ex)
                    {

                        DXMessageBox.Show(ex.InnerException != null ? ex.InnerException.Message : ex.Message);
                        return;
                    }
                }

                // The deleted-entity notification is raised and the list reloaded after the using
                // block, only when the save inside it succeeded.
                OnEntityDeleted(projectionEntity.fblid, projectionEntity);
                base.LoadEntities(true);
            }
            catch (Exception Ex)
            {
                DXMessageBox.Show(Ex.Message);
            }
        }

        public override void Refresh()
        {
            // After the base refresh, the view list is reloaded under "fblCollectionView".
            // Myviewid is then written back to its old value, which raises the change and, once
            // the grid is loaded, sends "Myviewrefrech".
            base.Refresh();
            if (refrechcolumns)
            {
                var oldView = Myviewid;
                _view = mydbinit.GetListMasterview("fblCollectionView", mycontext!);
                this.RaisePropertyChanged(x => x.Lookupviews);
                Myviewid = oldView;
                this.RaisePropertyChanged(x => x.Myviewid);
            }
        }
        public DevExpress.Xpf.Grid.GridControl grid_detail { get; set; }

        public int Myviewid
        {
            get
            {
                return _Myviewid;
            }
            set
            {
                // The change is always raised. The message is sent only after loadgrid has run, so
                // the assignment made in the constructor does not send it.
                _Myviewid = value;
                this.RaisePropertyChanged(x => x.Myviewid);

                if (!_is_first && refrechcolumns)
                    Messenger.Default.Send("Myviewrefrech");
            }
        }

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


        private int _Myviewid;

        private masterview _Selectedview;

        private List<masterview>? _view;

        /// <exclude/>
        public List<masterview>? Lookupviews {
    get {
        try {


                    // The views are queried on every read and are not cached. If none exist and no
                    // masterviewclasse row has this class name, a class row for table "fbl" and a
                    // public "Standard" view are inserted through a separate context, and the list
                    // is read again. A failed insert is ignored. If the class row exists but has
                    // no views, an empty list is returned.
                    _view = mydbinit.GetListMasterview(Classename,mycontext);
                    if (!_view.Any())
                    {
                        var vueclasse = mycontext.masterviewclasses.AsNoTracking().Where(x => x.libelle == Classename).FirstOrDefault();
                        if (vueclasse == null)
                        {
                            try
                            {
                                using var myOPEN = new departmentContext();
                                {
                                    myOPEN.masterviewclasses.Add(new masterviewclasse { libelle = this.Classename, tablename = "fbl", titre = "Reception Bobines", isvisible = true });
                                    myOPEN.masterviews.Add(new masterview { classename = this.Classename, libelle = "Standard", standard = true, ispublic = true });
                                    myOPEN.SaveChanges();
                                }
                            }
                            catch (Exception Ex)
                            {
                            }

                            _view = mydbinit.GetListMasterview(Classename, mycontext);
                        }
                    }

                    return _view;
        }
        catch (Exception ) {
        }
        return null;
    }
    set {
        _view =    value;
        this.RaisePropertyChanged(x => x.Lookupviews);
        }
    }

        #region command principaux

        [Command]
        /// <exclude/>
        public void MyReset()
        {
            try
            {
                // Clears both dates, the state selection and the status and state captions.
                // indexstatus 0 means all statuses, so the following Valider applies no payment
                // condition.
                datedebut = null;
                datefin = null;
                Tilestatus = "";
                if (Selectedetats != null)
                    Selectedetats.Clear();
                Tileetat = "";
                indexstatus = 0;

                this.Valider();
            }
            catch (Exception Ex)
            {
            }
        }
        [Command]
        /// <exclude/>
        public void ValiderDate()
        {
            try
            {
                // Rebuilding the group list makes it follow the new date range, and RemplirGroupe
                // ends with Valider. An unset TypeGroupe arrives as null and is treated as "Tous".
                RemplirGroupe(TypeGroupe);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        [Command]
        /// <exclude/>
        public void Valider()
        {
            try
            {
                // Sets ISOPEN to false and notifies the view before refiltering.
                this.ISOPEN = false;
                this.RaisePropertyChanged(x => x.ISOPEN);
                // filterfbl must run first, because it sets Tilefournisseur, Tileetat and
                // MycurrentFilterDate, which the caption below uses.
                filterfbl();
               
                // Each column is found by field name and hidden when TypeGroupe equals the caption
                // it is compared with. Columns that do not exist are skipped.
                if (grid_detail != null)
                {
                    if (grid_detail.Columns.Where(x => x.FieldName == "fournisseur.nom").FirstOrDefault() != null)
                        grid_detail.Columns.Where(x => x.FieldName == "fournisseur.nom").FirstOrDefault().Visible = TypeGroupe != "fournisseur";
                    if (grid_detail.Columns.Where(x => x.FieldName == "employee.name").FirstOrDefault() != null)
                        grid_detail.Columns.Where(x => x.FieldName == "employee.name").FirstOrDefault().Visible = TypeGroupe != "Commercial";
                    if (grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault() != null)
                        grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault().Visible = TypeGroupe != "Utilisateur";
                    
                }
                // The caption joins the type, group, date, state and status parts with fixed
                // spacing. The type part appears only when a type is selected.
                if (this.SelectedTypefacture != null)
                {
                    Tilefiltre = "Filtre    Type : " + SelectedTypefacture.libelle + " " + Tilefournisseur + "    " + MycurrentFilterDate + "   " + Tileetat + "         " + Tilestatus;
                }
                else
                {
                    Tilefiltre = "Filtre     " + Tilefournisseur + "    " + MycurrentFilterDate + "   " + Tileetat + "         " + Tilestatus;
                }
                this.RaisePropertyChanged(x => x.Tilefiltre);
               
            }
            catch (Exception Ex)
            {
                DXMessageBox.Show(Ex.Message);
            }
        }

        [Command]
        /// <exclude/>
        public void FilterStatus(object obj)
        {
            try
            {
                if (obj == null)
                    return;
                
                // The parameter must convert to an integer; a non-numeric value throws, and the
                // exception is swallowed with nothing changed. Values other than 0 to 3 still set
                // indexstatus but leave the caption as it was, and filterfbl then builds no status
                // condition.
                indexstatus = Convert.ToInt32(obj);
                switch (obj.ToString())
                {
                    case "0":
                        Tilestatus="Status : Tous";
                        break;
                 
                    case "1":
                        Tilestatus="Status : Soldée";
                        break;
                    case "2":
                        Tilestatus="Status : Acompte";
                        break;
                    case "3":
                        Tilestatus="Status : Non Soldée";
                        break;
                   
                }
              this.RaisePropertyChanged(x => x.Tilestatus);
                this.Valider();
            }
            catch (Exception)
            {


            }
        }
        /// <summary>
        /// Builds the filter in three layers combined with And: state and payment status, then the
        /// date range, then the selected group.
        /// </summary>
        private void filterfbl()
        {
            try
            {
                
                // When grouped with nothing selected, the current FilterExpression is kept as it
                // is.
                if (IsGroup && Selectedfournisseur == null)
                    return;
               
            
                
                 Expression<Func<fbl, bool>>? expd = null;
                Expression<Func<fbl, bool>>? exp = null;
                MycurrentFilterDate = "";

                var distetatid = new List<int>();

                if (Selectedetats != null)
                    foreach (etatbl item in Selectedetats)
                    {
                        distetatid.Add(item.etatblid);
                    }
                var isetat = true;
                // Selecting no state and selecting every state both mean that no state condition
                // is applied.
                if (distetatid.Count == 0 || distetatid.Count == etats.Count)
                {
                    isetat = false;

                }

                if (isetat)
                {
                    // The caption lists the libelle of each selected state.
                    this.Tileetat = "Etat :";
                    foreach (var item in etats.Where(x => distetatid.Contains(x.etatblid)))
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


                // Each case keeps the state test and adds a payment test with a 0.09 tolerance. A
                // netapayer of 0.05 counts as settled and 0.10 as not settled. Case 2 keeps
                // receipts whose acompte is positive and differs from totalttc by more than 0.09,
                // so an acompte of 50 on a totalttc of 120 is kept, while 120 on 120 is not.
                switch (indexstatus)
                {
                    case 0://Tous
                              exp = m => isetat ? distetatid.Contains(m.etatblid) : true;
                        break;

                    case 1://soldées
                               exp = m => (isetat ? distetatid.Contains(m.etatblid) : true) && m.netapayer <= (decimal)0.09;
                        break;
                    case 2://acomptes
                              exp = m => (isetat ? distetatid.Contains(m.etatblid) : true) && m.acompte > 0 && Math.Abs(m.acompte - m.totalttc) > (decimal)0.09;
                        break;
                    case 3://non soldées
                              exp = m => (isetat ? distetatid.Contains(m.etatblid) : true) && m.netapayer > (decimal)0.09;
                        break;
                 
                }

                // With both bounds set, the range includes both end days. Only the Date part is
                // compared, so the time of day is ignored.
                if (datedebut.HasValue)
                {
                    if (datefin.HasValue)
                    {
                        expd = m => m.fbldate.Date >= Convert.ToDateTime(datedebut).Date && m.fbldate.Date <= Convert.ToDateTime(datefin).Date;
                        if (datedebut.HasValue && datefin.HasValue)
                        {
                            MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString() +
                                                  " AU :" + Convert.ToDateTime(datefin).ToShortDateString();
                        }

                    }
                }
                // With only one bound set, the range is open on the other side. With neither bound
                // set, expd stays null and MycurrentFilterDate stays empty.
                if (datedebut != null && datefin == null)
                {
                    expd = m => m.fbldate.Date >= Convert.ToDateTime(datedebut).Date;
                    MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString();
                }
                else if (datedebut == null && datefin != null)
                {
                    expd = m => m.fbldate.Date <= Convert.ToDateTime(datefin).Date;
                    MycurrentFilterDate = "Date  AU :" + Convert.ToDateTime(datefin).ToShortDateString();
                }

                Expression<Func<fbl, bool>>? newfilter = null;
                // The status and date conditions are joined with And when both exist; otherwise
                // whichever one exists is used.
                if (exp != null && expd != null)
                    newfilter = And(expd, exp);
                else
                {
                    if (exp != null)
                        newfilter = exp;
                    else if (expd != null)
                        newfilter = expd;
                }

                Expression<Func<fbl, bool>> exptop = null;
                // Reset first so that the caption stays empty when no grouping is active.
                Tilefournisseur = "";
                if (IsGroup)
                {
                    switch (TypeGroupe)
                    {
                        case "Fournisseur":
                            Tilefournisseur = "fournisseur :" + Selectedfournisseur.libelle;
                            // Copying the id into a local makes the expression capture its value
                            // now, rather than reading Selectedfournisseur when the query runs.
                            var selectedfournisseurid = Selectedfournisseur.id;
                            exptop = m => m.fournisseurid == selectedfournisseurid;
                            newfilter = And(newfilter, exptop);
                            break;
                        case "Utilisateur":
                            Tilefournisseur = "User :" + Selectedfournisseur.libelle;
                           // A selection whose id is 0 or less matches receipts that have no
                           // userid.
                           exptop = m => Selectedfournisseur.id > 0? m.userid == Selectedfournisseur.id:m.userid == null;
                           newfilter = And(newfilter, exptop);
                            break;
                        case "Mois":
                            int annee = 222;
                            int mois = 44;
                            // The month id is split back into its first four digits (the year) and
                            // the next two digits (the month), reversing the encoding from
                            // RemplirGroupe.
                            string valeur = Selectedfournisseur.id.ToString();
                           annee = Convert.ToInt32( valeur.Substring(0, 4) );
                            mois = Convert.ToInt32(valeur.Substring(4, 2));
                           
                            Tilefournisseur = "Mois :" + Selectedfournisseur.libelle;
                            exptop = m => (m.fbldate.Year == annee) && (m.fbldate.Month == mois);
                            newfilter = And(newfilter, exptop);

                            break;
                        
                    }
                }
                this.RaisePropertyChanged(x => x.Tilefournisseur);
                // Assigning FilterExpression hands the new filter to the base class.
                this.FilterExpression = newfilter;
            }
            catch (Exception Ex)
            {
                DXMessageBox.Show(Ex.Message);
            }
        }
        /// <exclude/>
        protected override void OnEntitiesAssigned(Func<fbl> getSelectedEntityCallback)
        {
            base.OnEntitiesAssigned(getSelectedEntityCallback);
            try
            {
                
                // Rebinds the captured grid to the loaded entities each time entities are
                // assigned. Without a grid, nothing happens.
                if (grid_detail != null)
                {
                    grid_detail.ItemsSource = Entities;
                }

            }
            catch (Exception ex)
            {
            }
        }
        /// <exclude/>
        protected override void OnFilterExpressionChanged()
        {
            // Only forwards to the base class.
            base.OnFilterExpressionChanged();
            
        }

        [Command]
        /// <exclude/>
        public virtual void loadgrid(object obj)
        {
            try
            {
                // Set on every call, whether or not a grid is captured.
                MyfirstSorting = true;
                // Only the first non-null grid is kept; later calls leave grid_detail unchanged.
                if (obj != null && grid_detail==null
)
                {
                    grid_detail = (DevExpress.Xpf.Grid.GridControl)obj;
                    // Applies the column layout of the current view to the new grid.
                    Affectcolumns(grid_detail, Myviewid,Classename);
                    if (grid_detail != null)
                    {
                        if (grid_detail.Columns.Where(x => x.FieldName == "fournisseur.nom").FirstOrDefault() != null)
                            grid_detail.Columns.Where(x => x.FieldName == "fournisseur.nom").FirstOrDefault().Visible = TypeGroupe !="fournisseur";
                        if (grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault() != null)
                            grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault().Visible = TypeGroupe != "Utilisateur";
                    }
                }

                // From this point on, changes to Myviewid send the refresh message.
                _is_first = false;
            }
            catch (Exception Ex)
            {
                DXMessageBox.Show(Ex.Message);
            }
        }

        #endregion
        #region Impression

        [Command]
        /// <exclude/>
        public void Print(string obj)
        {
            try
            {

                var filterby = "";
                // "0" prints the selected record. "1" passes records to PrintMyfblmultiple, and
                // "2" passes them to PrintMyfblliste together with the period text. Both take the
                // selected rows when more than one row is selected, and the visible rows
                // otherwise. Any other value does nothing.
                switch (obj)
                {
                    case "0":
                        if (SelectedEntity != null)
                            mycalcul.PrintMyfbl(SelectedEntity, false, false);
                        break;
                    case "1":
                        if (datedebut != null)
                        {
                            filterby += "Periode DU : " + datedebut.Value.ToShortDateString();
                        }
                        if (datefin != null)
                        {
                            filterby += " AU : " + datefin.Value.ToShortDateString();
                        }
                        if (grid_detail.SelectedItems != null && grid_detail.SelectedItems.Count>1)
                            mycalcul.PrintMyfblmultiple(new ObservableCollection<fbl>((grid_detail.SelectedItems as ObservableCollection<object>).Select(x => x as fbl).ToList()));
                        else
                            mycalcul.PrintMyfblmultiple(new ObservableCollection<fbl>((grid_detail.VisibleItems as ObservableCollection<object>).Select(x => x as fbl).ToList()));
                        break;
                    case "2":
                        // The period text names whichever bounds are set, so a missing start date
                        // yields only the " AU :" part.
                        if (datedebut != null)
                        {
                            filterby += "Periode DU : " + datedebut.Value.ToShortDateString();
                        }
                        if (datefin != null)
                        {
                            filterby += " AU : " + datefin.Value.ToShortDateString();
                        }
                        var result = grid_detail.VisibleItems;
                        if (grid_detail.SelectedItems != null && grid_detail.SelectedItems.Count > 1)
                            mycalcul.PrintMyfblliste(new ObservableCollection<fbl>((grid_detail.SelectedItems as ObservableCollection<object>).Select(x => x as fbl).ToList()),filterby);
                        else
                            mycalcul.PrintMyfblliste(new ObservableCollection<fbl>((grid_detail.VisibleItems as ObservableCollection<object>).Select(x => x as fbl).ToList()),filterby);

                        break;

                }


            }
            catch (Exception Ex)
            {
                DXMessageBox.Show(Ex.Message);
            }
        }

        #endregion
        #region IDisposable Support
        protected virtual void Dispose(bool disposing)
        {
            // Releases mycontext only when called from Dispose() and only once, then sets the
            // field to null.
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
            // The context has already been released, so the runtime is told not to finalize this
            // object.
            GC.SuppressFinalize(this);
        }

        #endregion

    }
}
