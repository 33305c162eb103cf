/*
 * Lists supplier receipt documents (fbl entities) in a DevExpress grid and filters them by date
 * range, document state, payment status and an optional grouping dimension. The constructor picks
 * a saved grid layout and a start date from the current user's rights. OnLoaded then chooses the
 * grouping kind, and RemplirGroupe fills Listefournisseurs with the group entries for the current
 * date range. Filter changes go through Valider, which calls filterfbl to rebuild FilterExpression
 * for the base collection and then rebuilds the Tilefiltre summary text. New, Edit, Delete and
 * Print act on single documents or on grid rows, and loadgrid must receive the grid control before
 * column visibility and layout refresh messages take effect.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Grid;
using Galvalia.Common;
using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Input;

namespace Galvalia.ViewModels
{   public class fblCollectionViewModel : Galvalia.Common.CollectionViewModel<fbl, long, IdepartmentContextUnitOfWork>, IDisposable
    {
        #region Constructor
        /// <summary>
        /// Factory used by the views. ViewModelSource builds a runtime subclass, so members marked
        /// [Command] become commands and property notifications work. A null factory falls back to
        /// the default unit-of-work source in the constructor.
        /// </summary>
        public static fblCollectionViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        {
            return ViewModelSource.Create(() => new fblCollectionViewModel(unitOfWorkFactory));
        }
        public ICommand FilterCommand { get; set; }

        /// <summary>
        /// The base class gets the fbls set, a projection through fbl.GetblInfo and an individual
        /// unit-of-work policy, so each instance works with its own data context.
        /// </summary>
        protected fblCollectionViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
            : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.fbls, query => fbl.GetblInfo(query, 0), null, null, false, UnitOfWorkPolicy.Individual)
        {
            Classename = "fblCollectionView";
            this.RaisePropertyChanged(x => x.Classename);
            // A layout flagged isdefault wins; otherwise the first layout flagged standard is
            // used. With neither, Myviewid stays 0. The null-conditional lookups cope with
            // Lookupviews returning null after a failed read.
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
            // Both values come from the current user's rights: the first selects the initial
            // grouping kind in OnLoaded, the second is the number of days to look back.
            Myafficheid = mydbinit.CurrentUser.userdroit.modeblid;
            Myreculid = mydbinit.CurrentUser.userdroit.reculachatid;
            // With a look-back of 30, the list starts 30 days before now, time of day included.
            // Zero or less falls back to 1 January of the current year. datefin stays unset, so
            // the range has no upper bound.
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
            // Builds the first filter before any grid is attached; the column visibility part of
            // Valider is skipped while grid_detail is null.
            Valider();
        }

        /// <summary>
        /// Lazily loaded, non-tracked user list. An exception during the load is swallowed and the
        /// getter returns null.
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
                catch (Exception ex)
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
        /// Set by the first OnLoaded so that the grouping setup runs once per instance.
        /// </summary>
        bool _isloaded;
        /// <summary>
        /// Accepts either a plain string or a combo box item. The item's ToString carries a
        /// DevExpress prefix with a non-breaking space, which is stripped to get the grouping kind.
        /// Null or "Tous" turns grouping off. "Fournisseur" and "Mois" fill Listefournisseurs from
        /// documents inside the current date range and select an entry. Any other kind also turns
        /// grouping off. Every path ends in Valider, and selecting an entry can already have run
        /// Valider through the Selectedfournisseur setter.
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
                TypeGroupe = TypeGroupe.Replace("DevExpress.Xpf.Editors.ComboBoxEditItem\u00A0: ", "");
                if (obj == null || TypeGroupe == "Tous")
                {
                    IsGroup = false;
                   
                   

                    this.RaisePropertyChanged(x => x.IsGroup);
                    Valider();
                    return;
                }


                // Reset first, so a query that fails further down leaves an empty list instead of
                // entries from the previous grouping kind.
                Listefournisseurs = new ObservableCollection<mygroupeproduit>();
                switch (TypeGroupe.Replace("DevExpress.Xpf.Editors.ComboBoxEditItem\u00A0: ", ""))
                {
                    case "Fournisseur":
                        // Only suppliers with at least one document in the date range are listed.
                        // An unset bound on either side leaves that side of the range open.
                        var distclt = mycontext.fbls.AsNoTracking().Where(x => (true) && (datedebut.HasValue ? x.fbldate.Date >= datedebut : true) && (datefin.HasValue ? x.fbldate.Date <= datefin : true)).Select(x => x.fournisseurid).Distinct().ToList();
                        if (distclt != null)
                        {
                            // Suppliers are ordered by descending solde, so the supplier with the
                            // highest balance comes first and is the one selected below.
                            var orders = mycontext.fournisseurs.AsNoTracking().Where(x => distclt.Contains(x.fournisseurid)).OrderByDescending(x => x.solde);
                            _Listefournisseurs = new ObservableCollection<mygroupeproduit>();
                            foreach (var item in orders)
                            {
                                _Listefournisseurs.Add(new mygroupeproduit { id = item.fournisseurid, libelle = item.nom});
                            }
                        }
                        else
                        {
                            _Listefournisseurs.Clear();
                        }
                        
                        this.RaisePropertyChanged(x => x.Listefournisseurs);
                        // A non-null entry runs Valider through the setter. With an empty list the
                        // selection becomes null, and filterfbl later returns without changing the
                        // filter.
                        Selectedfournisseur = Listefournisseurs.FirstOrDefault();
                        break;
                    case "Mois":
                        var requete = mycontext.fbls.AsNoTracking().Where(x => (true) && (datedebut.HasValue ? x.fbldate.Date >= datedebut : true) && (datefin.HasValue ? x.fbldate.Date <= datefin  : true));
                        // The group id packs the year and a two-digit month into one integer. For
                        // example, March 2024 gives "2024" + "03" = 202403, so sorting by id is
                        // chronological and filterfbl can split the value back. The label is the
                        // current culture's month name followed by the year.
                        var grouped = requete.GroupBy(x => new { x.fbldate.Year, x.fbldate.Month }).Select(x => new { moisannee = DateTimeFormatInfo.CurrentInfo.GetMonthName(x.Key.Month) + " " + x.Key.Year, id = Convert.ToInt32(x.Key.Year + "" + x.Key.Month.ToString("00")) }).ToList();
                        if (grouped != null)
                        {
                            _Listefournisseurs = new ObservableCollection<mygroupeproduit>(grouped.Select(x => new mygroupeproduit { id = x.id, libelle = x.moisannee }).OrderBy(x => x.id));

                        }
                        else
                        {
                            _Listefournisseurs.Clear();
                        }
                        this.RaisePropertyChanged(x => x.Listefournisseurs);
                        // The current month is preselected when it has documents in the range;
                        // otherwise the earliest listed month is selected.
                        var monthencours = Listefournisseurs.Where(x => x.id == Convert.ToInt32(DateTime.Now.Year + "" + DateTime.Now.Month.ToString("00"))).FirstOrDefault();
                        if (monthencours != null)
                        {
                            Selectedfournisseur = monthencours;
                        }
                        else
                        {
                            Selectedfournisseur = Listefournisseurs.FirstOrDefault();
                        }
                        break;
                    // Kinds that build no list here, such as the "Utilisateur" and "Commercial"
                    // values set by OnLoaded, end up ungrouped.
                    default:
                        IsGroup = false;
                        this.RaisePropertyChanged(x => x.IsGroup);
                        Valider();
                        return;
                }
                // The final Valider reruns the filter with IsGroup true, because the Valider
                // triggered by the selection above may have run while IsGroup still held its
                // previous value.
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
        /// Stays true until loadgrid runs. While it is true, the Myviewid setter sends no layout
        /// refresh message.
        /// </summary>
        bool _is_first = true;
        /// <summary>
        /// Runtime setup. In the bobine stock mode, FilterExpression is limited to documents with
        /// modereceptionid 0, but filterfbl assigns FilterExpression outright, so this limit lasts
        /// only until the next filter pass. Any freglement entity message sent through the default
        /// messenger reloads the list.
        /// </summary>
        protected override void OnInitializeInRuntime()
        {
            try
            {
                base.OnInitializeInRuntime();
                if (mydbinit.isstockbybobine)
                {
                    FilterExpression = m => m.modereceptionid == 0;
                }
 
                Messenger.Default.Register<EntityMessage<freglement, long>>(this,(x =>
                    {
                        Refresh();
                    }));
            }
            catch (Exception ex)
            {

            }

        }
        public string TypeGroupe { get; set; }
        public bool IsGroup { get; set; }
        /// <summary>
        /// Passes straight through to the base class.
        /// </summary>
        protected override void OnEntitiesLoaded(IdepartmentContextUnitOfWork unitOfWork, IEnumerable<fbl> entities)
        {


            base.OnEntitiesLoaded(unitOfWork, entities);
        }
       
    
        public int TypefilterIndex { get; set; }
        /// <summary>
        /// On the first load, Myafficheid chooses the grouping kind: 1 gives "Tous", 0
        /// "Fournisseur", 2 "Utilisateur", 3 "Commercial" and 4 "Mois". Any other value leaves
        /// TypeGroupe unset, and RemplirGroupe treats null as "Tous". On later loads the previously
        /// selected group entry is put back.
        /// </summary>
        public override void OnLoaded()
        {
            try
            {
                base.OnLoaded();
                // Saved before the first-load setup so that returning to the view keeps the
                // selected group entry; on the first load the saved value is discarded.
                mygroupeproduit prec = Selectedfournisseur;
                if (_isloaded == false)
                {
                    prec = null;
                }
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
                        TypeGroupe = "Fournisseur";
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

                    this.RaisePropertyChanged(x => x.TypeGroupe);

                  
                    // Passes the string rather than a combo item, so there is no prefix to strip.
                    // RemplirGroupe may reset IsGroup to false for kinds it does not list.
                    RemplirGroupe(TypeGroupe);
                    Valider();
                }
                if (prec != null)
                {
                    Selectedfournisseur = prec;
                }

                // Covers loads where a group list exists but nothing is selected.
                if (IsGroup && Selectedfournisseur == null)
                {
                    Selectedfournisseur = Listefournisseurs.FirstOrDefault();
                }

            }
            catch (Exception ex)
            {

            }
         }

        #endregion
        #region Command

        #endregion
        #region Specialized Methods

        #endregion
        #region ViewModel
        /// <summary>
        /// The backing field starts as an empty collection, so the getter returns a non-null list
        /// unless a setter assigns null.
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
          mygroupeproduit mySelectedfournisseur;
        /// <summary>
        /// Assigning the same instance does nothing. A new non-null entry reruns Valider before the
        /// change is announced, while null only clears the selection without refiltering.
        /// </summary>
        public mygroupeproduit Selectedfournisseur
        {
            get { return mySelectedfournisseur; }
            set
            {
                if (mySelectedfournisseur == value)
                    return;
                mySelectedfournisseur = value;
                if(mySelectedfournisseur != null)
                {
                    Valider();
                }
               
                this.RaisePropertyChanged(x => x.Selectedfournisseur);

            }
        }

        typefacture _SelectedTypefacture;
        /// <summary>
        /// Follows the same pattern as Selectedfournisseur. A non-null type runs Valider, which
        /// uses it only in the Tilefiltre text, not in the filter expression.
        /// </summary>
        public typefacture SelectedTypefacture
        {
            get { return _SelectedTypefacture; }
            set
            {
                if (_SelectedTypefacture == value)
                    return;
                _SelectedTypefacture = value;
                if(_SelectedTypefacture != null)
                {
                    Valider();
                }    
                
               
                this.RaisePropertyChanged(x => x.SelectedTypefacture);

            }
        }
        ObservableCollection<typefacture> _ListeTypes;
        /// <summary>
        /// Loaded once from typefactures. A "Tous" entry with id 0 is appended, so it is the last
        /// item, not the first.
        /// </summary>
        public ObservableCollection<typefacture> ListeTypes
        {
            get
            {
                try
                {
                    if (_ListeTypes == null)
                    {
                        _ListeTypes = new ObservableCollection<typefacture>(mycontext.typefactures);
                        _ListeTypes.Add(new typefacture {
                            typefactureid = 0,
                             libelle ="Tous",
                              description =""
                        });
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
        ObservableCollection<etatbl> _etats;
        /// <summary>
        /// Loaded once from etatbls. filterfbl compares the number of selected states with this
        /// count to decide whether the state filter applies.
        /// </summary>
        public ObservableCollection<etatbl> etats
        {
            get
            {
                try
                {
                    if (_etats == null)
                    {
                        _etats = new ObservableCollection<etatbl>(mycontext.etatbls);
                       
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
        public string Tilefournisseur { get; set; }
 
       
        /// <summary>
        /// Opens an empty document in a new tab with its own unit of work. The saisiegridrow
        /// setting chooses between the window-style view, which also receives the view model in its
        /// constructor, and the plain view.
        /// </summary>
        public override void New()
        {
            try
            {
                var pvmsi = new ViewModelInitInfo
                {
                    UnitOfWorkPolicy = UnitOfWorkPolicy.Individual,
                    UnitOfWorkFactory = null,
                    IsSharedTreeRoot = false


                };
                var uniqueid = "fblViewNew" + DateTime.Now.ToLongDateString();
                var viewmodel = fblViewModel.Create(null, pvmsi, uniqueid);
                viewmodel.ParentViewModel = this;
                if (mydbinit.saisiegridrow)
                {
                    DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Views.fblwindowView(viewmodel) { DataContext = viewmodel }, "Nouveau Bon Reception", uniqueid));
                }
                else
                {
                    DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Views.fblView { DataContext = viewmodel }, "Nouveau Bon Reception", uniqueid));
                }
               
            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Null does nothing. Otherwise the primary key goes into the init info so the detail view
        /// model loads that document, and "fbl {fblid}" names the tab, e.g. "fbl 42" for fblid 42.
        /// The tab title uses fblnumero instead.
        /// </summary>
        public override void Edit(fbl projectionEntity)
        {
            try
            {
                if (projectionEntity != null)
                {
                    var pvmsi = new ViewModelInitInfo
                    {
                        UnitOfWorkPolicy = UnitOfWorkPolicy.Individual,
                        PrimaryKey = projectionEntity.fblid,
                        UnitOfWorkFactory = null,
                        IsSharedTreeRoot = false
                    };
                    var uniqueid = string.Format("fbl {0}", projectionEntity.fblid);
                    var viewmodel = fblViewModel.Create(null, pvmsi, uniqueid);
                    viewmodel.ParentViewModel = this;
                    if (mydbinit.saisiegridrow)
                    {
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Views.fblwindowView(viewmodel) { DataContext = viewmodel }, string.Format("Bon Reception {0}", projectionEntity.fblnumero), uniqueid));
                    }
                    else
                    {
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Views.fblView { DataContext = viewmodel }, string.Format("Bon Reception {0}", projectionEntity.fblnumero), uniqueid));
                    }
                }
            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Stops silently for null or transferred documents, then asks for confirmation. It refuses
        /// with a message when a payment references the document, either in freglements for the
        /// same supplier or in freglementdets, both matched with typeid 1.
        /// </summary>
        public override void Delete(fbl projectionEntity)
        {
            try
            {
                if (projectionEntity == null)
                {
                    return;
                }
                if (projectionEntity.transfere==true)
                {
                    return;
                }
                if (DXMessageBox.Show("Confirmation", Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    return;
                }
                var f = mycontext.freglements.Where(x => x.fournisseurid == projectionEntity.fournisseurid && x.typeid == 1 && x.documentid == projectionEntity.fblid).FirstOrDefault();
                if (f != null)
                {
                    System.Windows.MessageBox.Show("Suppression impossible ,des reglements affectés à cette facture", "Information");
                    return;
                }
                var k = mycontext.freglementdets.Where(x => x.typeid == 1 && x.documentid == projectionEntity.fblid).FirstOrDefault();
                if (k != null)
                {
                    System.Windows.MessageBox.Show("Suppression impossible ,des reglements affectés à cette facture", "Information");
                    return;
                }
                // Removal and save go through a fresh departmentContext that is disposed when the
                // block ends. On a save error the inner exception's message is shown when there is
                // one, and the method returns before the list is touched.
                using (var mycontexts = new departmentContext())
                {
                    try
                    {
                        mycontexts.fbls.Remove(projectionEntity);

                        mycontexts.SaveChanges();
                    }
                    catch (Exception ex)
                    {
                        DXMessageBox.Show(ex.InnerException != null ? ex.InnerException.Message : ex.Message);
                        return;
                    }
                }
                // Reached only after a successful save: reports the deletion through the base
                // class and reloads the entities.
                OnEntityDeleted(projectionEntity.fblid, projectionEntity);
                LoadEntities(true);

            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);
            }

        }
        /// <summary>
        /// Controls whether Refresh rereads the layouts and whether Myviewid changes broadcast a
        /// layout refresh.
        /// </summary>
        bool refrechcolumns = true;
        /// <summary>
        /// After the base reload, the layout list is read again and Myviewid is written back with
        /// its old value. Once loadgrid has run, that write makes the setter broadcast
        /// "Myviewrefrech".
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();
         
            if (refrechcolumns)
            {
                int myviewids = Myviewid;
             
                _view = mydbinit.GetListMasterview("fblCollectionView", mycontext);
                this.RaisePropertyChanged(x => x.Lookupviews);
                Myviewid = myviewids;
                this.RaisePropertyChanged(x => x.Myviewid);
            }
               

                
              

                
            
        }
        public DevExpress.Xpf.Grid.GridControl grid_detail { get; set; }
        int _Myviewid;
        /// <summary>
        /// Each set notifies the view. After loadgrid has run, and while refrechcolumns is true, it
        /// also sends the "Myviewrefrech" string through the default messenger.
        /// </summary>
        public int Myviewid
        {
            get { return _Myviewid; }
            set
            {
                _Myviewid = value;
                this.RaisePropertyChanged(x => x.Myviewid);
                if( !_is_first && refrechcolumns)
                    Messenger.Default.Send("Myviewrefrech");
            }
        }
        masterview _Selectedview;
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
        /// The getter rereads the layouts for "fblCollectionView" on every access, so each read
        /// hits the store. An exception yields null.
        /// </summary>
        public List<masterview> Lookupviews
        {
            get
            {
                try
                {

                   
                        _view = mydbinit.GetListMasterview("fblCollectionView", mycontext);
                 

                   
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
        /// Clears both dates, the status text, the selected states and the status index, then
        /// refilters. The grouping kind and group selection are kept. Unlike the constructor
        /// default, a null datedebut means no lower bound at all.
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
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Reruns the grouping for the current kind, because the group entries depend on the date
        /// range. RemplirGroupe ends with Valider, so the filter is rebuilt as well.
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
        /// Closes the filter popup, rebuilds FilterExpression, sets visibility of the group-related
        /// grid columns, then rebuilds Tilefiltre. filterfbl must run before the text is built,
        /// since it refreshes Tilefournisseur and MycurrentFilterDate, which the text uses.
        /// </summary>
        [Command]
        public void Valider()
        {
            try
            {
                ISOPEN = false;
                this.RaisePropertyChanged(x => x.ISOPEN);
                filterfbl();
                if (grid_detail != null)
                {
                    // Each column is looked up by FieldName and left alone when the current layout
                    // lacks it. Its visibility comes from comparing TypeGroupe with a fixed
                    // string.
                    if(grid_detail.Columns.Where(x => x.FieldName == "fournisseur.nom").FirstOrDefault() != null)
                    {
                        grid_detail.Columns.Where(x => x.FieldName == "fournisseur.nom").FirstOrDefault().Visible = TypeGroupe != "fournisseur";
                    }    
                    if(grid_detail.Columns.Where(x => x.FieldName == "employee.name").FirstOrDefault() != null)
                    {
                        grid_detail.Columns.Where(x => x.FieldName == "employee.name").FirstOrDefault().Visible = TypeGroupe != "Commercial";
                    }    
                    if(grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault() != null)
                    {
                        grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault().Visible = TypeGroupe != "Utilisateur";
                    }    
                  

                }
                if (SelectedTypefacture != null)
                {
                    Tilefiltre = "Filtre    Type : " + SelectedTypefacture.libelle + " " + Tilefournisseur + "    " + MycurrentFilterDate + "   " + Tileetat + "         " + Tilestatus;
                }
                else
                {
                    Tilefiltre = "Filtre     " + Tilefournisseur + "    " + MycurrentFilterDate + "   " + Tileetat + "         " + Tilestatus;
                }
                this.RaisePropertyChanged(x => x.Tilefiltre);


            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Null is ignored. A value that Convert cannot turn into a number throws, and the
        /// exception is swallowed. A number outside 0 to 3 updates indexstatus but keeps the
        /// previous status text.
        /// </summary>
        [Command]
        public void FilterStatus(object obj)
        {
            try
            {
                if (obj==null)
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
        /// Builds three expression parts (state with payment status, date range, and group) and
        /// joins them with And before assigning the result to FilterExpression. A grouped view
        /// without a selected entry returns at once and keeps the current filter.
        /// </summary>
        void filterfbl()
        {
            try
            {
                if (IsGroup && Selectedfournisseur == null)
                {
                    return;
                }
                System.Linq.Expressions.Expression<Func<fbl, bool>> filter1 = null;
                System.Linq.Expressions.Expression<Func<fbl, bool>> filter2 = null;
                MycurrentFilterDate = "";
                List<int> distetatid = new List<int>();
                if (Selectedetats != null)
                    foreach (etatbl r in Selectedetats)
                    {
                        distetatid.Add(r.etatblid);
                    }
                bool isetat = true;
                // Selecting no state or every state means no state restriction. With 5 states,
                // picking 0 or 5 leaves isetat false; picking 2 lists those two labels in Tileetat
                // and filters on their ids.
                if (distetatid.Count == 0 || distetatid.Count == etats.Count)
                    isetat = false;
                if (isetat)
                {
                    Tileetat = "Etat :";
                    foreach (var e in etats.Where(x => distetatid.Contains(x.etatblid)))
                    {
                        Tileetat = Tileetat + " " + e.libelle;
                    }
                    this.RaisePropertyChanged(x => x.Tileetat);
                }
                else
                {
                    Tileetat = "";
                    this.RaisePropertyChanged(x => x.Tileetat);
                }


                // Amounts within 0.09 count as settled. A netapayer of 0.05 matches status 1,
                // while 0.10 matches status 3. Status 2 needs a positive acompte that differs from
                // totalttc by more than 0.09. Status 0 applies only the state part.
                switch (indexstatus)
                {
                    //Tous
                    case 0:
                        filter2 = m => isetat ? distetatid.Contains(m.etatblid) : true;
                      
                        break;
                    //Regler
                    case 1:
                        filter2 = m => (isetat ? distetatid.Contains(m.etatblid) : true) && m.netapayer <= 0.09m;
                        break;
                    //Acompte
                    case 2:
                        filter2 = m => (isetat ? distetatid.Contains(m.etatblid) : true) && m.acompte > Decimal.Zero && Math.Abs(m.acompte - m.totalttc) > 0.09m;
                        break;
                    //Non Regler
                    case 3:
                        filter2 = m => (isetat ? distetatid.Contains(m.etatblid) : true) && m.netapayer > 0.09m;
                        break;


                    default:
                        break;
                }
                // Bounds compare calendar dates without time. Either bound alone gives an open
                // range, and MycurrentFilterDate gets matching text, or stays empty when neither
                // bound is set.
                if (datedebut.HasValue && datefin.HasValue)
                {
                    filter1 = (m => m.fbldate.Date >= Convert.ToDateTime(datedebut).Date
                        && m.fbldate.Date <= Convert.ToDateTime(datefin).Date
                        );
                    MycurrentFilterDate = "Date" + "  " + "DU :" + Convert.ToDateTime(datedebut).ToShortDateString() + " AU :" + Convert.ToDateTime(datefin).ToShortDateString();

                }
                else if (datedebut.HasValue)
                {
                    filter1 = (m => m.fbldate.Date >= Convert.ToDateTime(datedebut).Date);


                    MycurrentFilterDate = "Date" + "  " + "DU :" + Convert.ToDateTime(datedebut).ToShortDateString();
                }
                else if (datefin.HasValue)
                {
                    filter1 = (m => m.fbldate.Date <= Convert.ToDateTime(datefin).Date);
                    MycurrentFilterDate = "Date" + "  " + "AU :" + Convert.ToDateTime(datefin).ToShortDateString();
                }

                // The parts that exist are combined; when both the date part and the status part
                // exist they are joined with And.
                System.Linq.Expressions.Expression<Func<fbl, bool>> filter = null;
                if (filter2 != null && filter1 != null)
                {
                    filter = And(filter1, filter2);
                }
                else if (filter2 != null)
                {
                    filter = filter2;
                }
                else if (filter1 != null)
                {
                    filter = filter1;
                }
                System.Linq.Expressions.Expression<Func<fbl, bool>> filter3 = null;
                Tilefournisseur = "";
                if (IsGroup == true)
                {
                    switch (TypeGroupe)
                    {
                        case "Fournisseur":
                            Tilefournisseur = "fournisseur :" + Selectedfournisseur.libelle;
                            // The id is copied into a local so the expression holds a fixed value
                            // rather than a reference to the property.
                            var selectedfournisseurid = Selectedfournisseur.id;
                            filter3 = m => m.fournisseurid == selectedfournisseurid;
                            filter = And(filter, filter3);
                            break;
                        case "Utilisateur":
                            Tilefournisseur = "User :" + Selectedfournisseur.libelle;
                            // This expression reads the Selectedfournisseur property itself, so
                            // its value at evaluation time is what counts. A positive id matches
                            // that user; zero or less matches documents with no user.
                            filter3 = m => Selectedfournisseur.id > 0 ? m.userid == Selectedfournisseur.id : m.userid == null;
                            filter = And(filter, filter3);
                            break;
                        case "Mois":
                            int annee = 222;int mois = 44;
                            // Splits the packed month id back: 202403 gives the year 2024 from the
                            // first four digits and the month 3 from the next two.
                            var mye = Selectedfournisseur.id.ToString();
                            annee = Convert.ToInt32(mye.Substring(0,4));
                            mois = Convert.ToInt32(mye.Substring(4, 2));
                            Tilefournisseur = "Mois :" + Selectedfournisseur.libelle;
                            filter3 = m => m.fbldate.Year == annee && m.fbldate.Month == mois;
                            filter = And(filter, filter3);
                            break;
                        default:

                            break;
                    }
                }
                this.RaisePropertyChanged(x => x.Tilefournisseur);

                FilterExpression = filter;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Rebinds the attached grid to the newly assigned Entities; errors here are ignored.
        /// </summary>
        protected override void OnEntitiesAssigned(Func<fbl> getSelectedEntityCallback)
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
        /// <summary>
        /// Passes straight through to the base class.
        /// </summary>
        protected override void OnFilterExpressionChanged()
        {
            base.OnFilterExpressionChanged();

        }


        /// <summary>
        /// Backing list for Listefournisseurs. It is non-null from the start so that RemplirGroupe
        /// can clear it before anything has been built.
        /// </summary>
        ObservableCollection<mygroupeproduit> _Listefournisseurs = new ObservableCollection<mygroupeproduit>();
        /// <summary>
        /// The first non-null argument is cast to the grid control, its columns are laid out from
        /// the current Myviewid and Classename, and the supplier and user columns get their
        /// visibility. Later calls keep the first grid. Every call clears _is_first, which lets
        /// Myviewid changes broadcast layout refreshes.
        /// </summary>
        [Command]
        public virtual void loadgrid(Object obj)
        {
            try
            {
                MyfirstSorting = true;
                if (obj != null && grid_detail == null)
                {
                    
                    grid_detail = (DevExpress.Xpf.Grid.GridControl)obj;
                  
                    Affectcolumns(grid_detail, Myviewid, Classename);
                    if (grid_detail != null)
                    {
                        if (grid_detail.Columns.Where(x => x.FieldName == "fournisseur.nom").FirstOrDefault() != null)
                        {
                            grid_detail.Columns.Where(x => x.FieldName == "fournisseur.nom").FirstOrDefault().Visible = TypeGroupe != "fournisseur";
                        }
                        
                        if (grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault() != null)
                        {
                            grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault().Visible = TypeGroupe != "Utilisateur";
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
        /// <summary>
        /// "0" prints the selected document. "1" prints the documents themselves, and "2" prints a
        /// list headed by the period text. For "1" and "2", only the selected rows are printed when
        /// more than one is selected; otherwise the rows visible in the grid are printed. With no
        /// grid attached, these two options throw and the error message is shown.
        /// </summary>
        [Command]
        public void Print(string obj)
        {
            try
            {
                var s = "";
                switch (obj)
                {
                    case "0":
                        if (SelectedEntity != null)
                        {
                            mycalcul.PrintMyfbl(SelectedEntity, false, false);
                        }
                        break;
                    case "1":
                        // Builds text such as "Periode DU : start AU : end", dropping either half
                        // when its date is unset.
                        if (datedebut.HasValue)
                        {
                            s = s + ("Periode DU : " + datedebut.Value.ToShortDateString());
                        }
                        if (datefin.HasValue)
                        {
                            s = s + (" AU : " + datefin.Value.ToShortDateString());
                        }

                       
                        if (grid_detail.SelectedItems != null && grid_detail.SelectedItems.Count > 1)
                            mycalcul.PrintMyfblmultiple(new ObservableCollection<fbl>((grid_detail.SelectedItems as ObservableCollection<object>).Select(x => x as fbl).ToList()));
                        else
                            mycalcul.PrintMyfblmultiple(new ObservableCollection<fbl>((grid_detail.VisibleItems as ObservableCollection<object>).Select(x => x as fbl).ToList()));
                        break;
                    case "2":
                        if (datedebut.HasValue)
                        {
                            s = s + ("Periode DU : " + datedebut.Value.ToShortDateString());
                        }
                        if (datefin.HasValue)
                        {
                            s = s + (" AU : " + datefin.Value.ToShortDateString());
                        }
                        if (grid_detail.SelectedItems != null && grid_detail.SelectedItems.Count > 1)

                            mycalcul.PrintMyfblliste(new ObservableCollection<fbl>((grid_detail.SelectedItems as ObservableCollection<object>).Select(x => x as fbl).ToList()), s);
                        else
                            mycalcul.PrintMyfblliste(new ObservableCollection<fbl>((grid_detail.VisibleItems as ObservableCollection<object>).Select(x => x as fbl).ToList()), s);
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
        /// Guards against disposing the data context twice.
        /// </summary>
        private bool disposedValue = false;

        /// <summary>
        /// Only a call with disposing true releases the context, and the reference is cleared
        /// afterwards. Later calls find disposedValue set and do nothing.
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

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Ne modifiez pas ce code. Placez le code de nettoyage dans Dispose(bool disposing) .
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
        #endregion
    }
}
