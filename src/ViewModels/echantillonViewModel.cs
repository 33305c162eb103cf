/*
 * Edits one echantillon record through a DevExpress single-object view model backed by a unit of
 * work, keyed by a long and shown by its libelle. The proxy properties for supplier, manufacturer
 * and price mirror the entity: OnEntityChanged fills them from a loaded record, and their setters
 * write back into Entity before the base save. SaveCore checks required text and duplicates before
 * it hands over to the base save. For an existing record with a price, OnEntitySaved can then push
 * that price into the nomenclatureessaidets rows inside its own context and transaction. Confirmer
 * opens a modal product window, and its Closed handler marks the sample as confirmed once a
 * produit points at it; CreateDocument opens related editors as tabs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.UI;
using Galvalia.Common;
using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.ValueGeneration.Internal;
using System.Windows;
using System.Windows.Input;
using DevExpress.Mvvm.ViewModel;

namespace Galvalia.ViewModels
{
    /// <summary>
    /// The generic arguments tie the view model to the echantillon entity, its long key and the
    /// department unit-of-work interface used by the base class for loading and saving.
    /// </summary>
    public class echantillonViewModel : SingleObjectViewModel<echantillon, long, IdepartmentContextUnitOfWork>
    {
        public bool Loaded { get; set; }
        /// <summary>
        /// Builds the instance through ViewModelSource so that the DevExpress POCO runtime can add
        /// its generated members, such as commands for the [Command] methods; a plain new would not
        /// get them.
        /// </summary>
        public static new echantillonViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null, string docid = null)
        {
            return ViewModelSource.Create(() => new echantillonViewModel(unitOfWorkFactory, parametre, docid));
        }
        /// <summary>
        /// Backing field for Myfournisseurid; it starts at 0 rather than null.
        /// </summary>
        Int64? myfournisseurid = 0;
        public echantillonViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null, string docid = null)
            : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(),x => x.echantillons, x => x.libelle)
        {
            // The parameter is processed before Docid is assigned, so anything run from
            // OnParameterChanged sees Docid still unset.
            OnParameterChanged(parametre);
            Docid = docid;
        }
        private List<fabriquant> _LookUpfabriquants;

        public List<fabriquant> LookUpfabriquants
        {
            get
            {
                try
                {
                    // The manufacturer list is read once, without tracking, and then cached. If
                    // the query throws, the error is swallowed and null is returned, so the next
                    // read tries again.
                    if (_LookUpfabriquants == null)
                    {
                        _LookUpfabriquants = mycontext.fabriquants.AsNoTracking().ToList();
                    }
                }
                catch (Exception ex)
                {
                }
                return _LookUpfabriquants;
            }
            set
            {
                // This compares list references, so assigning a different list with the same items
                // still raises the notification.
                if (this._LookUpfabriquants == value)
                    return;
                this._LookUpfabriquants = value;
                this.RaisePropertyChanged(x => x.LookUpfabriquants);
            }
        }
        Int32? _Myfabriquantid;
        public Int32? Myfabriquantid
        {
            get
            { return _Myfabriquantid; }
            set
            {
                if (_Myfabriquantid == value)
                    return;
                _Myfabriquantid = value;
                RaisePropertyChanged(x => x.Myfabriquantid);
                // Writing through to Entity lets the entity saved by the base class carry the
                // selected manufacturer.
                Entity.fabriquantid = Myfabriquantid;
            }
        }
        public Int64? Myfournisseurid
        {
            get
            {
                return myfournisseurid;
            }
            set
            {
                if (myfournisseurid == value)
                    return;
                myfournisseurid = value;
                RaisePropertyChanged(x => x.Myfournisseurid);
                // Same write-through as Myfabriquantid, here for the supplier key.
                Entity.fournisseurid = Myfournisseurid;
            }
        }
        /// <summary>
        /// Calls the base OnEntitySaved directly, which skips this class's override and its
        /// price-propagation prompt, and then reloads the entity from its key; errors are ignored.
        /// </summary>
        public void myrefresh()
        {
            try
            {
                base.OnEntitySaved(Entity.echantillonid, Entity, false);

                LoadEntityByKey(Entity.echantillonid);
            }
            catch (Exception ex)
            {
            }
        }
        
        [Command]
        public void Confirmer(object arg)
        {
            try
            {
                // An unsaved record has no echantillonid to link a product to, and a record that
                // is already confirmed is not converted a second time.
                if (IsNew())
                    return;
                if (Entity != null && Entity.confirme == true)
                    return;
                if (DXMessageBox.Show("Confirmation", "Voulez vous transformez en Produit(MP)", MessageBoxButton.YesNo) ==
                         MessageBoxResult.No)
                    return;
                var unitOfWorkFactory = new ViewModelInitInfo { UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                // The document id includes the current long date, so it is not tied to this
                // record.
                string docid = "produitViewNew" + DateTime.Now.ToLongDateString();

                var edit = ProduitViewModel.Create(null, unitOfWorkFactory, docid, null, 1, true);
                edit.ParentViewModel = this;
                Window wdd = new Window() { DataContext = edit }; ;
                // The product view receives the current echantillon so the new product can be
                // built from it.
                Views.produitmpView customControl = new Views.produitmpView(1, Entity) { DataContext = edit } ;
                wdd.Content = customControl;
                wdd.WindowState = WindowState.Maximized;
                wdd.Title = string.Format("Nouveau Produit(MP)");
                // The handler is attached before ShowDialog, which blocks until the window closes,
                // so Wdd_Closed runs once the product window is dismissed.
                wdd.Closed += Wdd_Closed;
                wdd.ShowDialog();
              
            }
            catch (Exception ex)
            {
            }
        }

        private void Wdd_Closed(object sender, EventArgs e)
        {
            try
            {
                bool reload = false;
                // Uses a separate context, not the view model's unit of work. The sample only
                // counts as converted if some produit now refers to this echantillonid.
                using (departmentContext db = new departmentContext())
                {
                    try
                    {
                        var exist = db.produits.Where(x => x.echantillonid == Entity.echantillonid).FirstOrDefault();
                        if (exist != null)
                        {
                            var existclient = db.echantillons.Where(x => x.echantillonid == Entity.echantillonid).FirstOrDefault();
                            // The confirme flag is written only when the sample row is found
                            // again. A reload is still requested whenever a product exists, even
                            // if that row is missing.
                            if (existclient != null)
                            {
                                existclient.confirme = true;
                                db.echantillons.Attach(existclient);
                                db.Entry(existclient).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                db.SaveChanges();
                            }
                            reload = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any database error cancels the reload, and the view keeps its current
                        // state.
                        reload = false;
                    }
                }
                if (reload)
                {
                    // The base notification is followed by Reload, so the editor shows the
                    // confirme value just written by the other context.
                    base.OnEntitySaved(Entity.echantillonid, Entity, false);
                    Reload();
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Opens an editor for the kind of item named by arg. If arg is null, ToString throws and
        /// the catch swallows it, so nothing opens.
        /// </summary>
        public void CreateDocument(object arg)
        {
            try
            {
                string docid = "familleViewNew";
                var unitOfWorkFactory = new ViewModelInitInfo { UnitOfWorkPolicy = UnitOfWorkPolicy.Explicit, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                    // By default the tab id is arg plus "View", for example "unite" gives
                    // "uniteView"; some cases below replace it with a fixed id.
                    docid = arg.ToString() + "View";
                switch (arg as string)
                {
                    case "groupe":
                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Views.groupeView() { DataContext = new groupeViewModel() { Myparent = this } }, "Groupes", docid));
                        break;
                    case "famille":
                        var edit = new familleViewModel();
                        edit.SetParentViewModel(this);
                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Views.familleView() { DataContext = edit }, "Familles", docid));
                        break;
                    // "sousfamille" opens the famille editor, using the tab id "familleView" and
                    // not "sousfamilleView".
                    case "sousfamille":
                        docid = "familleView";
                        var sedit = new familleViewModel();
                        sedit.SetParentViewModel(this);
                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Views.familleView() { DataContext = sedit }, "Familles", docid));
                        break;
                    case "category":
                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Views.categoryView() { DataContext = new categoryViewModel() { Myparent = this } }, "Catégories", docid));
                        break;
                    case "category2":
                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Views.category2View() { DataContext = new category2ViewModel() { Myparent = this } }, "Catégorie2s", docid));
                        break;
                    case "category3":
                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Views.category3View() { DataContext = new category3ViewModel() { Myparent = this } }, "Catégorie3s", docid));
                        break;
                    case "category4":
                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Views.category4View() { DataContext = new category4ViewModel() { Myparent = this } }, "Catégorie4s", docid));
                        break;
                    case "unite":
                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Views.uniteView() { DataContext = new uniteViewModel() { Myparent = this } }, "Unités", docid));
                        break;
                    case "fournisseur":
                        docid = "fournisseurViewNew";
                        // Supplier and client editors are built with the explicit unit-of-work
                        // policy set in unitOfWorkFactory, and they get this view model as their
                        // parent.
                        var editfournisseur = fournisseurViewModel.Create(null, unitOfWorkFactory, docid);
                        editfournisseur.ParentViewModel = this;
                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Views.fournisseurView(0) { DataContext = editfournisseur }, "Nouveau Fournisseur", docid));
                        break;
                    case "client":
                        docid = "clientViewNew";
                        var editclient = clientViewModel.Create(null, unitOfWorkFactory, docid);
                        editclient.ParentViewModel = this;
                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Views.clientView(0) { DataContext = editclient }, "Nouveau Client", docid));
                        break;
                    case "gamme1":
                        // These entity types go through the document manager service and not
                        // through the menu tabs.
                        this.DocumentManagerService.ShowNewEntityDocument<gamme1>(this);
                        break;
                    case "gamme2":
                        this.DocumentManagerService.ShowNewEntityDocument<gamme2>(this);
                        break;
                    case "detgamme1":
                        this.DocumentManagerService.ShowNewEntityDocument<detgamme1>(this);
                        break;
                    case "detgamme2":
                        this.DocumentManagerService.ShowNewEntityDocument<detgamme2>(this);
                        break;
                    case "taille":
                        this.DocumentManagerService.ShowNewEntityDocument<taille>(this);
                        break;
                    case "couleur":
                        this.DocumentManagerService.ShowNewEntityDocument<couleur>(this);
                        break;
                    case "echantillon":
                        docid = "echantillonViewNew";
                        // This editor closes first. Any tab already registered under
                        // "echantillonViewNew" is removed before the new one is added, so only one
                        // blank sample tab stays open.
                        MyClose();
                        var nedit = Create(null, unitOfWorkFactory, docid);
                        nedit.ParentViewModel = this;
                        DevAVDbViewModel.DefaultMenu.RemoveByid(docid);
                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Views.echantillonView() { DataContext = nedit }, "Nouveau echantillon", docid));
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {

            }

        }
        
        decimal _prixht;

        /// <summary>
        /// Proxy for the entity price. Unlike the other proxies, the setter raises the notification
        /// and writes into Entity even when the value has not changed.
        /// </summary>
        public decimal prixht
        {
            get
            { return _prixht; }
            set
            {
                if (_prixht != value)
                {
                    _prixht = value;
                }
                RaisePropertyChanged(x => x.prixht);
                Entity.prixht = value; ;
            }
        }
        /// <summary>
        /// Opens a blank sample editor only after a successful save; a failed validation leaves
        /// this editor open.
        /// </summary>
        [Command]
        public void SaveNew()
        {
            try
            {
                if(SaveCore())
                    CreateDocument("echantillon");
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        [Command]
        public void SaveClose()
        {
            try
            {
                if (SaveCore())
                    MyClose();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Starts true; OnEntityChanged resets it to false for a new record and true for an
        /// existing one. SaveCore's duplicate check for new records only runs while it is false.
        /// </summary>
        bool _Mystate = true;

		public bool Mystate
		{
			get { return _Mystate; }
			set
			{
				_Mystate = value;
				RaisePropertyChanged(vm => vm.Mystate);
			}
		}
		/// <summary>
		/// After the base has swapped entities, the proxies are refreshed only when the entity has
		/// a primary key. A new record therefore keeps the previous proxy values, and they are not
		/// written into it.
		/// </summary>
		protected override void OnEntityChanged()
        {
            try
            {
                base.OnEntityChanged();
                Mystate = !IsNew();
                RaisePropertyChanged(vm => vm.Mystate);
                if (Entity != null)
                {
                    if (Repository.HasPrimaryKey(Entity))
                    {
                        // Each proxy setter writes the same value back into Entity, so loading
                        // does not change the record's data.
                        Myfournisseurid = Entity.fournisseurid;
                        RaisePropertyChanged(vm => vm.Myfournisseurid);
						prixht = Entity.prixht;
						RaisePropertyChanged(vm => vm.prixht);
						Myfabriquantid = Entity.fabriquantid;
						RaisePropertyChanged(vm => vm.Myfabriquantid);
					}
				}
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        protected override void OnEntitySaved(Int64 primaryKey, echantillon entity, bool isNewEntity)
        {
            // The base handler runs first. Propagation is then limited to updates of existing
            // records with a positive price, and it needs the user's Yes.
            base.OnEntitySaved(primaryKey, entity, isNewEntity);
            try
            {
                if (isNewEntity == true)
                    return;
                if (Entity == null)
                    return; 
                if (Entity.prixht <= 0)
                    return;
                if (DXMessageBox.Show("Confirmation", "Voulez vous mettre à jour le prix de cet echantillon dans tous les essais", MessageBoxButton.YesNo) == MessageBoxResult.No)
                    return;

                using (departmentContext mydde = new departmentContext())
                {
                    try
                    {
                        nomenclatureessai entit = null;
                        var existrr = mydde.nomenclatureessaidets.Where(x => x.echantillonid != null && x.echantillonid == Entity.echantillonid).ToList();
                        // With no linked rows, the method returns before any transaction starts;
                        // the using still disposes the context.
                        if (!existrr.Any())
                            return; 
                        mydde.Database.BeginTransaction();
                        foreach (var item in existrr)
                        {
                            // Worked example: prixht 12.5 and qte 4 give cout 50. If the parent
                            // nomenclatureessai has qte 10, coutureel is 5; if its qte is 0,
                            // coutureel stays 50.
                            item.prixu = Entity.prixht;
                            item.cout = Math.Round(item.prixu * item.qte, 3);
                            // The parent row is looked up once for each detail row, so that
                            // coutureel is divided by that row's own parent quantity.
                            entit = mydde.nomenclatureessais.Where(x => x.nomenclatureessaiid == item.nomenclatureessaiid).FirstOrDefault();
                            item.coutureel = entit.qte > 0 ? item.cout / entit.qte : item.cout;
                            mydde.nomenclatureessaidets.Attach(item);
                            mydde.Entry(item).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                        }
                        mydde.SaveChanges();
                        mydde.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        // Any error rolls back every detail update together; the user is not told
                        // about it.
                        mydde.Database.RollbackTransaction();
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// The checks run in order: designation, then chemical name, then duplicates. The first
        /// failure shows a message and returns false, and the base save does not run.
        /// </summary>
        protected override bool SaveCore()
		{
            try
            {
                if (string.IsNullOrEmpty(Entity.libelle))
                {
                    DXMessageBox.Show("Attention", "Désignation obligatoire");
                    return false;
                }
                if (string.IsNullOrEmpty(Entity.nomchimique))
                {
                    DXMessageBox.Show("Attention", "Nom chimique obligatoire");
                    return false;
                }
                if (IsNew())
                {

                    // The creation date is stamped on every save attempt of a new record,
                    // including one that is then refused as a duplicate.
                    Entity.datecreation = DateTime.Now;
                    // For a new record the duplicate test matches libelle exactly, so a different
                    // letter case counts as a different designation.
                    if (Mystate==false)
                        if (mydbinit.mycontext.echantillons.AsNoTracking().Where(x => x.libelle == Entity.libelle).FirstOrDefault() != null)
                        {
                            DXMessageBox.Show("Attention", "Echantillon existe déja");
                            return false;
                        }
				}
                else 
                {
                 // For an existing record the test only runs when controledupliquelibelle is true.
                 // It ignores letter case and excludes the record itself, so saving a record under
                 // its own name passes.
                 if   (mydbinit.controledupliquelibelle == true)
                    if (mycontext.echantillons.AsNoTracking().Where(x => x.echantillonid != (Entity.echantillonid) && x.libelle.ToLower() == Entity.libelle.ToLower()).FirstOrDefault() != null)
                    {
                        DXMessageBox.Show("Attention", "Désignation existe déja");
                        return false;
                    }
                }
                // The base save is reached only after every check has passed; an exception from it
                // is shown and reported as false.
                if (!base.SaveCore())
                    return false;
                return true;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
                return false;
            }
        }

        [Command]
        public void ViewLoaded(object obj)
        {
            // Set once the view signals it has loaded; nothing in this class resets it.
            Loaded = true;
        }
		public ICommand RemplirafixerCommand { get; private set; }

		protected override void OnParameterChanged(object parameter)
		{
			base.OnParameterChanged(parameter);
		}
		[Command]
		public void ViewClose(object obj)
		{
			// OnDestroy runs before Close, so the view model's cleanup happens before the document
			// is closed.
			OnDestroy();
			Close();
		}

		protected override void OnClosing(CloseAllMessage message)
		{
			base.OnClosing(message);
		}
		/// <summary>
		/// Lookup of subfamilies that are not blocked, projected through sousfamille.GetInfo. The
		/// base caches the lookup by the property expression; if building it throws, null is
		/// returned.
		/// </summary>
		public IEntitiesViewModel<sousfamille> LookUpsousfamilles
		{
			get
			{
				IEntitiesViewModel<sousfamille> res = null;
				try
				{
					res = GetLookUpEntitiesViewModel((echantillonViewModel x) => x.LookUpsousfamilles, x => x.sousfamilles, query => sousfamille.GetInfo(query.Where(x => x.bloque.Equals(false))));
				}
				catch (Exception ex)
				{
				}
				return res;
			}
		}
		protected override void RefreshLookUpCollections(bool raisePropertyChanged)
		{
			base.RefreshLookUpCollections(raisePropertyChanged);
		}
		public void MyPropertyChanged(string obj, int idlook = 0)
		{
		}
		/// <summary>
		/// Lookup of suppliers that are not blocked, projected through GetfournisseurInfo; a
		/// failure returns null.
		/// </summary>
		public IEntitiesViewModel<fournisseur> LookUpfournisseurs
		{
			get
			{
				IEntitiesViewModel<fournisseur> res = null;
				try
				{
					res = GetLookUpEntitiesViewModel((echantillonViewModel x) => x.LookUpfournisseurs, x => x.fournisseurs, query => fournisseur.GetfournisseurInfo(query.Where(x => x.bloque.Equals(false))));
				}
				catch (Exception ex)
				{
				}
				return res;
			}
		}
		/// <summary>
		/// Called after a supplier has been added elsewhere. A non-null obj refreshes every lookup
		/// with change notifications. A positive idlook then selects that supplier: Refreshfrs("x",
		/// 42) sets Myfournisseurid and Entity.fournisseurid to 42.
		/// </summary>
		public void Refreshfrs(string obj, Int64 idlook = 0)
		{
			try
			{
				if (obj != null)
				{
					RefreshLookUpCollections(true);
					if (idlook > 0)
					{
						Myfournisseurid = idlook;
						RaisePropertyChanged(x => x.Myfournisseurid);
					}
				}
			}
			catch (Exception ex)
			{
			}
		}

		/// <summary>
		/// Lookup of families that are not blocked, used as entities with no projection; a failure
		/// returns null.
		/// </summary>
		public IEntitiesViewModel<famille> LookUpfamilles
		{
			get
			{
				IEntitiesViewModel<famille> res = null;
				try
				{
					res = GetLookUpEntitiesViewModel((echantillonViewModel x) => x.LookUpfamilles, x => x.familles, query => query.Where(x => x.bloque.Equals(false)));
				}
				catch (Exception ex)
				{
				}
				return res;
			}
		}
	}
}
