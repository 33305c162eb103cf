/*
 * Edits one stock inventory record (inventaire, keyed by a long) through the DevExpress
 * unit-of-work base class, and shows its detail lines in a grid. Lookups run on a separate, lazily
 * created EF Core context. When a new record is saved, the code first fills in the site, the
 * partial flag, the group and the number. If a supplier id is set, it then writes one zero-count
 * detail line for each product of that supplier. The grid's column layout comes from a master
 * view. If no layout exists yet, the code seeds one by copying the columns of "InventaireView".
 * The constructor picks the default or standard layout, and views are refreshed by sending a
 * "Myviewrefrech" message.
 */
#nullable disable
namespace Galvalia.ViewModels
{
    using DevExpress.Mvvm;
    using DevExpress.Mvvm.DataAnnotations;
    using DevExpress.Mvvm.DataModel;
    using DevExpress.Mvvm.POCO;
    using DevExpress.Mvvm.ViewModel;
    using Galvalia.Model;
    using Galvalia.Common;
    using Galvalia.departmentContextDataModel;
    using Syncfusion.UI.Xaml.Grid;
    using Syncfusion.Windows.Tools.Controls;
    using Microsoft.EntityFrameworkCore;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;
    using System.Data;
    using System.IO;
    using System.Net.Mail;
    using System.CodeDom.Compiler;
    using System.Windows.Controls.Primitives;

    public partial class inventaireViewModel : SingleObjectViewModel<inventaire, long, IdepartmentContextUnitOfWork>
    {
        /// <summary>
        /// Built on first access to mycontext and then reused for the life of the view model.
        /// Queries through it read the database directly, apart from the unit of work that holds
        /// the edited Entity.
        /// </summary>
        private departmentContext _context;
        protected departmentContext mycontext => _context ?? (_context = new departmentContext());

        /// <summary>
        /// Copied from base.IsNew() in OnEntityChanged and reset to false at the start of SaveCore.
        /// It is a plain property, so bindings only learn of a change when it is raised explicitly.
        /// </summary>
        public bool IsNew { get; set; }
        public bool IsValider { get; set; }

        private ObservableCollection<detinventaire> _LookUpdetinventaires;
        /// <summary>
        /// The getter queries again on every read. It builds a new collection from the untracked
        /// detail rows whose inventaireid matches Entity, shaped by
        /// detinventaire.GetdetinventaireInfo. Raising this property is therefore what makes a
        /// bound grid reload. It returns null when Entity is null or the query throws.
        /// </summary>
        public ObservableCollection<detinventaire> LookUpdetinventaires
        {
            get
            {
                if (Entity == null)
                    return null;
                try
                {
                    _LookUpdetinventaires = new ObservableCollection<detinventaire>(detinventaire.GetdetinventaireInfo(mycontext.detinventaires
                    .AsNoTracking().Where(x => x.inventaireid == Entity.inventaireid)));
                    return _LookUpdetinventaires;
                }
                catch (Exception ee)
                {
                    return null;
                }
            }
            // A stored value only lasts until the next read, because the getter replaces it with a
            // fresh query result.
            set
            {
                if (_LookUpdetinventaires == value)
                    return;
                _LookUpdetinventaires = value;
                this.RaisePropertyChanged(x => x.LookUpdetinventaires);
            }
        }

 

        /// <summary>
        /// Makes the detail grid re-read its lines from the database and clears the product
        /// selection to 0. SaveCore calls it after the generated lines are written.
        /// </summary>
        public void remplirgrid()
        {
            try
            {
                this.RaisePropertyChanged(x => x.LookUpdetinventaires);
                Myproduitid = 0;
            }
            catch (Exception ee)
            {
                DXMessageBox.Show(ee.Message);
            }

        }

        /// <summary>
        /// Created through ViewModelSource so the generated POCO proxy exposes the [Command]
        /// methods as commands and raises change notices for virtual properties such as TileEdit.
        /// </summary>
        public static inventaireViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null, string docid = null)
        {
            return ViewModelSource.Create(() => new
                    inventaireViewModel(unitOfWorkFactory, parametre, docid));
        }

        /// <summary>
        /// With no factory given, the default one from UnitOfWorkSource is used. The repository is
        /// inventaires, and inventairenumero serves as the entity's display title.
        /// </summary>
        protected inventaireViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null, string docid = null)
            : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.inventaires, x => x.inventairenumero)
        {
            try
            {
                Docid = docid;
                OnParameterChanged(parametre);
                // Six grouping choices. "Tous" comes first and matches the default value of
                // TypeGroupe.
                ListGroup = new ObservableCollection<mylistGroup>();
                ListGroup.Add(new mylistGroup { libelle = "Tous" });
                ListGroup.Add(new mylistGroup { libelle = "Famille" });
                ListGroup.Add(new mylistGroup { libelle = "Sous Famille" });
                ListGroup.Add(new mylistGroup { libelle = "Fournisseur" });
                ListGroup.Add(new mylistGroup { libelle = "Categorie" });
                ListGroup.Add(new mylistGroup { libelle = "Type Produit" });
                this.RaisePropertyChanged(x => x.ListGroup);
                // Each read of Lookupviews goes to the database and may seed the default layout. A
                // view flagged isdefault is preferred; otherwise the first standard view is used.
                var defaultview = Lookupviews?.Where(x => x.isdefault).FirstOrDefault();
                // Cleared before Myviewid is assigned, so the assignment below already sends
                // "Myviewrefrech" through the Messenger, since refrechcolumns starts true.
                _is_first = false;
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
                        // The Myviewid setter has already raised this notice, so this raise
                        // repeats it.
                        this.RaisePropertyChanged(x => x.Myviewid);
                    }
                }
                Isroot = mydbinit.isroot;
                this.RaisePropertyChanged(x => x.Isroot);
            }
            catch (Exception ee)
            {
                DXMessageBox.Show(ee.Message);
            }
        }

        /// <summary>
        /// The setter raises the notice and writes the value into Entity.emplacementid on every
        /// call, even when the value has not changed. Entity must not be null here, or the setter
        /// throws.
        /// </summary>
        private Int32? _Myemplacementid; public Int32? Myemplacementid
        {
            get { return _Myemplacementid; }
            set
            {
                if (_Myemplacementid != value)
                    _Myemplacementid = value;
                this.RaisePropertyChanged(x => x.Myemplacementid);
                Entity.emplacementid = value;
            }
        }

      

        /// <summary>
        /// Cached after the first successful load, and a null assignment forces a reload on the
        /// next read. If the load throws, null is returned and the cache stays empty, so the next
        /// read tries again.
        /// </summary>
        private List<emplacement> _LookUpemplacements;
        public List<emplacement> LookUpemplacements
        {
            get
            {
                try
                {
                    if (_LookUpemplacements == null)
                    {
                        
                        _LookUpemplacements = emplacement.Getinfo(mycontext.emplacements
                        .AsNoTracking()).ToList();
                    }
                    return _LookUpemplacements;
                }
                catch (Exception ee)
                {
                    return null;
                }
            }
            set
            {
                _LookUpemplacements = value;
                this.RaisePropertyChanged(x => x.LookUpemplacements);
            }
        }
        private bool _isloaded;

     
        /// <summary>
        /// Classename starts as "detailinventaireView", so the argument is only used when
        /// Classename has been set to an empty string. The new tab's editor gets this view model as
        /// its ParentViewModel, and the menu name "EditMasterView" + Classename.
        /// </summary>
        [Command]
        public void MyConfigMasterView(object classename)
        {
            try
            {
                if (Classename == "")
                {
                    Classename = classename.ToString();
                }
                var menuname = "EditMasterView" + Classename;
                var detailview = detailMasterViewModel.Create(null, Classename, menuname);
                detailview.ParentViewModel = this;
                var ee = new Galvalia.Views.EditMasterView();
                ee.DataContext = detailview;
                DevAVDbViewModel.DefaultMenu.Showdetail(new Galvalia.TabItem(ee, "MasterView" + Classename, menuname));
            }
            catch (Exception ee)
            {
                DXMessageBox.Show("Ereur", ee.Message, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public bool _is_Refresh;
        /// <summary>
        /// The setter always stores and notifies. The refresh message is only sent after the
        /// constructor has cleared _is_first and while refrechcolumns is true.
        /// </summary>
        private int _Myviewid; public int Myviewid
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
                        Messenger.Default.Send("Myviewrefrech");
                }
            }
        }
        private masterview _Selectedview; public masterview Selectedview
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
        /// <summary>
        /// True until the constructor's default-view step clears it, so Myviewid assignments before
        /// that point send no refresh message.
        /// </summary>
        private bool _is_first = true;
        private bool refrechcolumns = true;

        /// <summary>
        /// Reads the layouts for "detailinventaireView" on every access. If none exist and no
        /// masterviewclasse of that name exists either, it seeds the class and a public "Standard"
        /// view, then copies columns into it. If the class already exists but has no views, nothing
        /// is seeded and an empty list is returned. Any outer failure returns null.
        /// </summary>
        private List<masterview> _view; public List<masterview> Lookupviews
        {
            get
            {
                try
                {
                    _view = mydbinit.GetListMasterview("detailinventaireView", mycontext);
                    if (!_view.Any())
                    {

                        if (mycontext.masterviewclasses.AsNoTracking().Where(x => x.libelle == "detailinventaireView").FirstOrDefault() == null)
                        {
                            try
                            {
                                // This local context shadows the mycontext property, so the
                                // seeding writes go through a short-lived context that is disposed
                                // here. The re-read after the using block goes back to the shared
                                // property context.
                                using (var mycontext = new departmentContext())
                                {
                                    mycontext.masterviewclasses.Add(new masterviewclasse
                                    {
                                        libelle = "detailinventaireView",
                                        tablename = "detinventaire",
                                        titre = "Détails Inventaire",
                                        isvisible = true
                                    });
                                    var masterviewInsert = mycontext.masterviews.Add(new masterview
                                    {
                                        classename = "detailinventaireView",
                                        libelle = "Standard",
                                        standard = true,
                                        ispublic = true,
                                        showcriteria = true,
                                        showsummary = true,
                                        allowfiltermulticolumn = true,
                                        allowresizecolumn = true,
                                        allowSorting = true
                                    });
                                    // Saved before the columns are added so that
                                    // masterviewInsert.Entity carries the new view's key, which
                                    // each copied column references as its masterviewid.
                                    mycontext.SaveChanges();
                                    //ajouter les colonnes comme Inventaire View
                                    var ancienmaster = mycontext.masterviews.Where(x => x.classename == "InventaireView").FirstOrDefault();
                                    if (ancienmaster != null)
                                    {
                                        // Only visible columns of the first "InventaireView"
                                        // layout are copied, and the column named "id" is left
                                        // out. Each copy keeps its width, fonts, colours, order,
                                        // alignment, format and read-only settings.
                                        var colinvent = mycontext.masterviewdets.Where(x => x.masterviewid == ancienmaster.masterviewid && x.visible && x.libelle != "id");
                                        foreach (var item in colinvent)
                                        {
                                            mycontext.masterviewdets.Add(new masterviewdet
                                            {
                                                masterviewid = masterviewInsert.Entity.masterviewid,
                                                libelle = item.libelle,
                                                caption = item.caption,
                                                largeur = item.largeur,
                                                fontfamily = item.fontfamily,
                                                fontsize = item.fontsize,
                                                fontstyle = item.fontstyle,
                                                fontcolor = item.fontcolor,
                                                backcolor = item.backcolor,
                                                visible = item.visible,
                                                ordree = item.ordree,
                                                isgras = item.isgras,
                                                istotal = item.istotal,
                                                alignementhorizontal = item.alignementhorizontal,
                                                alignementverticale = item.alignementverticale,
                                                isfixed = item.isfixed,
                                                coltype = item.coltype,
                                                fixedalignement = item.fixedalignement,
                                                columnSizer = item.columnSizer,
                                                maxlargeur = item.maxlargeur,
                                                minlargeur = item.minlargeur,
                                                displayformat = item.displayformat,
                                                isreadonly = item.isreadonly
                                            });
                                        }
                                    }

                                    mycontext.SaveChanges();
                                }
                            }
                            catch (Exception ee)
                            {
                            }

                            // Read again after seeding. Seeding errors are swallowed above, so if
                            // seeding failed this may still return an empty list.
                            _view = mydbinit.GetListMasterview("detailinventaireView", mycontext);
                        }
                    }
                    return _view;
                }
                catch (Exception ee)
                {
                }
                return null;
            }
            set { _view = value; this.RaisePropertyChanged(x => x.Lookupviews); }
        }

        public ObservableCollection<mylistGroup> _listGroup = new ObservableCollection<mylistGroup>();
        public ObservableCollection<mylistGroup> ListGroup
        {
            get
            {
                try
                {
                    return _listGroup;
                }
                catch (Exception ee)
                {
                }
                return null;
            }
            set
            {
                _listGroup = value;
                this.RaisePropertyChanged(x => x.ListGroup);
            }
        }


        private string Classename = "detailinventaireView";

        #region detail
        /// <summary>
        /// Subscribes each added line to the property handler and unsubscribes each removed line,
        /// keeping the subscriptions balanced. Items that are not Mydetinventaire fail the cast in
        /// the foreach, and the error is shown in a message box.
        /// </summary>
        private void ItemDocumentInfodet_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                if (e.NewItems != null)
                {
                    foreach (Mydetinventaire newItem in e.NewItems)
                    {
                        newItem.PropertyChanged += OnItemDocumentInfodetPropertyChanged;
                    }
                }
                if (e.OldItems != null)
                {
                    foreach (Mydetinventaire oldItem in e.OldItems)
                        oldItem.PropertyChanged -= OnItemDocumentInfodetPropertyChanged;
                }
            }
            catch (Exception ee)
            {
                DXMessageBox.Show("Erreur", ee.Message);
            }
        }
        /// <summary>
        /// The same bookkeeping as above, wired to the second property handler.
        /// </summary>
        private void ItemDocumentInfodet2_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                if (e.NewItems != null)
                {
                    foreach (Mydetinventaire newItem in e.NewItems)
                    {
                        newItem.PropertyChanged += OnItemDocumentInfodet2PropertyChanged;
                    }
                }
                if (e.OldItems != null)
                {
                    foreach (Mydetinventaire oldItem in e.OldItems)
                        oldItem.PropertyChanged -= OnItemDocumentInfodet2PropertyChanged;
                }
            }
            catch (Exception ee)
            {
                DXMessageBox.Show("Erreur", ee.Message);
            }
        }

        private void OnItemDocumentInfodetPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
        private void OnItemDocumentInfodet2PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
        public detinventaire myCurrentItem;
        /// <summary>
        /// Assigning the same reference again returns early, so no change notice is raised.
        /// </summary>
        public detinventaire MyCurrentItem
        {
            get { return myCurrentItem; }
            set
            {
                if (myCurrentItem == value)
                    return;
                myCurrentItem = value;
                this.RaisePropertyChanged(x => x.MyCurrentItem);
            }
        }
        #endregion
        /// <summary>
        /// A null argument is ignored, and any other value goes to Remplirtotal.
        /// </summary>
        [Command]
        public void Getgridtotal(object obj)
        {
            if (obj != null)
            {
                Remplirtotal(obj);
            }
        }
        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);
        }

        public virtual string TileEdit
        {
            get;
            set;
        }

        /// <summary>
        /// Reloads Entity from the repository by its inventaireid. Any error, including a null
        /// Entity, is silently ignored.
        /// </summary>
        public void myrefresh()
        {
            try
            {
                LoadEntityByKey(this.Entity.inventaireid);
            }
            catch (Exception ee)
            {

            }

        }

        public bool Isshowexpeder { get; set; } = false;

        /// <summary>
        /// Does nothing for a record that has not been saved yet. Otherwise it turns the flag on
        /// and notifies the view.
        /// </summary>
        [Command]
        public void Showexpeder()
        {
            try
            {
                if (base.IsNew())
                {
                    return;
                }
                Isshowexpeder = true;
                this.RaisePropertyChanged(x => x.Isshowexpeder);
            }
            catch (Exception ee)
            {
                DXMessageBox.Show(ee.Message);
            }
        }


        private ComboBoxAdv myComboBoxgroup;

        private Action ActionToExecuteWhenUiLoaded;

        /// <summary>
        /// The first call only marks the view as loaded. Later calls read Entity.validee for saved
        /// records, and the value is discarded.
        /// </summary>
        public override void OnLoaded()
        {
            try
            {
                base.OnLoaded();
                if (!_isloaded)
                {
                    _isloaded = true;
                    return;
                }


                if (!base.IsNew())
                {
                    _ = this.Entity.validee;
                }



            }
            catch (Exception ee)
            {
                DXMessageBox.Show(ee.Message);
            }
        }

        public void Remplirtotal(object fam_taxe)
        {
        }
        public int SelectedIndex { get; set; }
        DispatcherTimer dispatchTimer;
        /// <summary>
        /// Order: select the first tab, reload the entity, reload through the base class, then
        /// navigate the "dxFrameNavigationServicedetail" frame to "detailinventaireView".
        /// Navigation passes the inventaireid as parameter and this view model as parent, and the
        /// entity is reloaded once more at the end.
        /// </summary>
        public void myrefreshTab()
        {


            SelectedIndex = 0;
            this.RaisePropertyChanged(x => x.SelectedIndex);


            myrefresh();
            Reload();
            this.GetService<INavigationService>("dxFrameNavigationServicedetail").Navigate("detailinventaireView", this.Entity.inventaireid, this);
            myrefresh();

        }
        private int _Mysiteid;
        private object selectedfournisseur2;
        private long? myfournisseurid = 0;
        private long myproduitid;
        private produit2 selectedproduit2;
        private produit selectedproduit;
        private fournisseur selectedfournisseur;
        private site selectedsite1;
        private string mylot;
        private decimal myqte = 1;
        private ObservableCollection<produit> _LookUpproduits;
        private List<site> _Lookupsite;
        private bool IsLockedPrix;
        /// <summary>
        /// Only syncs the editor fields when Entity exists and has a primary key; otherwise only
        /// the title is reset. As an example, a saved record numbered 12 gets the title "Inventaire
        /// N° 12".
        /// </summary>
        protected override void OnEntityChanged()
        {
            try
            {

                base.OnEntityChanged();
                if (Entity != null && Repository.HasPrimaryKey(Entity))
                {
                    IsNew = base.IsNew();
                    ShowLot = mydbinit.lotachatobligatoire;
                    this.RaisePropertyChanged(x => x.ShowLot);
                    Myfournisseurid = Entity.fournisseurid;
                    this.RaisePropertyChanged(vm => vm.Myfournisseurid);
                    // Through the Myemplacementid setter, this also writes the same emplacementid
                    // back into Entity.
                    Myemplacementid = Entity.emplacementid;
                    if (base.IsNew())
                    {
                        TileEdit = "Nouveau Inventaire";
                    }
                    else TileEdit = "Inventaire N° " + this.Entity.inventairenumero.ToString();
                    this.RaisePropertyChanged(vm => vm.TileEdit);

                    IsPartiel = Entity.ispartiel;
                    this.RaisePropertyChanged(vm => vm.IsPartiel);
                    Mysiteid = Entity.siteid;
                    this.RaisePropertyChanged(vm => vm.Mysiteid);
                }
                else
                {
                    TileEdit = "Nouveau Inventaire";
                    this.RaisePropertyChanged(vm => vm.TileEdit);
                }

            }
            catch (Exception ee)
            {
                DXMessageBox.Show(ee.Message);
            }
        }
        /// <summary>
        /// Setting Entity to null and back triggers entity-changed handling twice for the same
        /// record. Raising all properties then makes every binding read its value again.
        /// </summary>
        private void ChildViewModel_PropertyChanged(object sender,
                                PropertyChangedEventArgs e)
        {
            inventaire save = Entity;
            Entity = null;
            Entity = save;
            this.RaisePropertiesChanged();
        }


        public bool IsBusy { get; set; } = false;
        private bool _isPartiel = true;
        /// <summary>
        /// Before a new record is saved, a site is required, and the group, site, partial flag and
        /// a number are filled in. inventaire.Getnumber computes the number from the inventaires
        /// table and the year of dateouverture. Any exception during this preparation returns false
        /// without saving.
        /// </summary>
        protected override bool SaveCore()
        {
            bool isnew = false;
            try
            {

                if (base.IsNew())
                {
                    if (selectedsite1 == null)
                    {
                        DXMessageBox.Show("Information", "Le Site est obligatoire !!");
                        return false;
                    }
                    if (IsGroup && SelectedGroupe != null)
                    {
                        Entity.typegroupe = TypeGroupe;
                        Entity.groupeid = Convert.ToInt32(SelectedGroupe.id);
                        Entity.groupelibelle = SelectedGroupe.libelle;
                    }
                    // Captured before base.SaveCore so the line-generation step below knows the
                    // record was just created.
                    isnew = base.IsNew();
                    if (selectedsite1 != null)
                        Entity.siteid = selectedsite1.siteid;
                    Entity.ispartiel = this.IsPartiel;
                    Entity.inventairenumero = inventaire.Getnumber(mycontext.inventaires, this.Entity.dateouverture.Year);
                }

                // Cleared for every save that gets this far, whether or not the base save then
                // succeeds.
                IsNew = false;
                this.RaisePropertyChanged(x => x.IsNew);

            }
            catch (Exception ee)
            {
                return false;
            }
            // Once this succeeds, Entity.inventaireid holds the key that the generated detail
            // lines point to.
            var r = base.SaveCore();


            if (isnew && r)
            {
                System.Collections.Generic.IEnumerable<long> distinctprod;
                try
                {
                    // Lines are generated only when myfournisseurid has a value. It starts at 0,
                    // so this holds unless it was set to null. Products are then filtered by
                    // Myfournisseurid.
                    if (myfournisseurid.HasValue)
                    {
                        var mylstprod = LookUpproduits.Where(x => x.fournisseurid == Myfournisseurid);
                        if (mylstprod == null)
                            return false;
                        distinctprod = mylstprod.Select(x => x.produitid).Distinct();
                        // stocklignes is a deferred EF query, so each FirstOrDefault in the loop
                        // below runs its own database query.
                        var stocklignes = mycontext.stocks.Where(x => distinctprod.Contains(x.produitid));
                        foreach (var myprod in mylstprod)
                        {
                            // Only the first stock row of each product is used. A product with no
                            // stock row is counted with a current stock of 0.
                            var mystockactuel=stocklignes.FirstOrDefault(x => x.produitid == myprod.produitid)?.qtestock ?? 0;
                            // Each line is written in its own context and transaction, so a
                            // failure rolls back only that line and ends the loop through the
                            // outer catch.
                            using (departmentContext db = new departmentContext())
                            {
                                try
                                {
                                    IsBusy = true;
                                    db.Database.BeginTransaction();
                                    // Each line starts with a real count of 0, so the difference
                                    // is minus the book stock. For example, a book stock of 15
                                    // gives ecart = -15. Prices are copied from the product at
                                    // creation time.
                                    db.detinventaires.Add(new detinventaire
                                    {
                                        produitid = myprod.produitid,
                                        stockactuelle = mystockactuel,
                                        stockreel = 0,
                                        ecart = 0 - mystockactuel,
                                        pointer = false,
                                        validee = false,
                                        inventaireid = this.Entity.inventaireid,
                                        prixrevient = myprod.prix_revient,
                                        htachat = myprod.ht_achat,
                                        htvente = myprod.ht_vente,
                                        ttcachat = myprod.ttc_achat,
                                        ttcvente = myprod.ttc_vente,
                                        pamp=myprod.pamp,
                                        dernachat=myprod.dernachat,
                                    });
                                    db.SaveChanges();
                                    db.Database.CommitTransaction();
                                    IsBusy = false;
                                    this.RaisePropertyChanged(x => x.IsBusy);
                                }
                                catch (Exception)
                                {
                                    db.Database.RollbackTransaction();
                                    // The rethrow reaches the outer catch, which shows the message
                                    // and returns false. By then the inventory header and any
                                    // earlier lines are already committed.
                                    throw;
                                }
                            }
                        }
                        // Runs once, after all lines are written, so the grid re-queries and shows
                        // them.
                        remplirgrid();
                    }
                }
                catch (Exception ee)
                {
                    DXMessageBox.Show(ee.Message);
                    return false;
                }
            }
            return r;
        }

        private List<string> exeltype = new List<string>();
        private ObservableCollection<mygroupeproduit> _produitGroupe = new ObservableCollection<mygroupeproduit>();
        private int? mytypeGroupeid = 0;
        /// <summary>
        /// Copied into Entity.typegroupe when a grouped inventory is saved.
        /// </summary>
        public string TypeGroupe = "Tous";

        mylistGroup mySelectedTypeGroupe;
        private mygroupeproduit mySelectedGroupe;

        private static ProgressDialog pb;
        /// <summary>
        /// Keeps the combo box for later use and selects the entity's saved group type in it. If
        /// Entity is null, the error is shown in a message box.
        /// </summary>
        [Command]
        public void loadComboBoxgroup(ComboBoxAdv cmb)
        {
            try
            {
                if (cmb != null)
                {
                    myComboBoxgroup = cmb;
                    myComboBoxgroup.SelectedValue = Entity.typegroupe;
                }


            }
            catch (Exception ee)
            {
                DXMessageBox.Show(ee.Message);
            }
        }

        string mybarcodefilter;
    }
}
