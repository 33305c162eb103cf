/*
 * View model for the stock list screen. It loads stock rows through the generic collection base
 * and narrows them with a single FilterExpression that filterProduit builds from two parts: one
 * group chosen through RemplirGroupe and SelectedGroupe, and the multi-select lists such as
 * Selectedfamilles. Valider is the common path: it resets ISOPEN, rebuilds the expression and the
 * summary tile texts, and hides the supplier column when grouping by supplier. The grid control
 * passed to loadgrid is kept in grid_detail and used by OnEntitiesAssigned, Valider and Print. A
 * saved column layout is picked through Myviewid, and changes to it after the first loadgrid call
 * broadcast "Myviewrefrech". Edit, New, Showverificateur and Showstockbylot open product or stock
 * detail windows for a row.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DevExpress.Data.Filtering;
using Galvalia.Model;
using System.Windows;
using System.Windows.Input;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using System.Globalization;
using Microsoft.EntityFrameworkCore;
using System.Data.Common;
using DevExpress.Mvvm.DataModel;
using Galvalia.departmentContextDataModel;
using Galvalia.Common;
using Galvalia.Views;
using DevExpress.Xpf.Grid;
using DevExpress.Mvvm.UI;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using Point = System.Windows.Point;
using Rectangle = System.Drawing.Rectangle;
using System.IO.Packaging;
using System.Transactions;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.ViewModel;

namespace Galvalia.ViewModels
{
    /// <summary>
    /// Works over stock entities keyed by long through an IdepartmentContextUnitOfWork; the
    /// constructor passes the base the stocks set and the stock.GetstockInfo projection, so
    /// Entities holds projected rows.
    /// </summary>
    public class stockCollectionViewModel : CollectionViewModel<stock, long, IdepartmentContextUnitOfWork>
    {
        bool _isloaded = false;
        private int _Myviewid;
        private masterview _Selectedview;
        private List<masterview> _view;
        private mygroupeproduit mySelectedGroupe;
        /// <summary>
        /// Stays true until loadgrid runs once; while it is true, setting Myviewid does not send
        /// the refresh message, so choosing the initial view in the constructor broadcasts nothing.
        /// </summary>
        private bool _is_first = true;
        /// <summary>
        /// Holds the items the view's multi-select editor picked; filterProduit casts each item to
        /// famille, so anything else there throws and ends up in its error box.
        /// </summary>
        private ObservableCollection<object> selectedfamille;
        private ObservableCollection<object> selectedsousfamille;
        /// <summary>
        /// Gates both the layout reload in Refresh and the "Myviewrefrech" message in the Myviewid
        /// setter.
        /// </summary>
        private bool refrechcolumns = true;
        private ObservableCollection<object> selectedcategory;
        private ObservableCollection<object> selectedfournisseur;
        /// <summary>
        /// The lookup caches below are filled from the context on their first read and then reused;
        /// they are later compared against selection counts to tell "all selected" from a partial
        /// choice.
        /// </summary>
        private ObservableCollection<sousfamille> _lookupSousfamille;
        private ObservableCollection<famille> _lookupfamille;
        private ObservableCollection<category> _lookupcategory;
        private ObservableCollection<fournisseur> _lookupfournisseur;

        /// <summary>
        /// Goes through ViewModelSource.Create so the DevExpress POCO runtime subclass is built,
        /// which is what turns the [Command] methods into bindable commands; the constructor is
        /// protected for this reason.
        /// </summary>
        public static stockCollectionViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        {
            return ViewModelSource.Create(() => new stockCollectionViewModel(unitOfWorkFactory));
        }

        public ICommand FilterCommand { get; set; }
        /// <summary>
        /// Uses UnitOfWorkSource's factory when none is given. The starting layout is the first
        /// view marked isdefault, else the first marked standard; if neither exists Myviewid stays
        /// 0. Every read of Lookupviews queries the database, so this can query twice.
        /// </summary>
        protected stockCollectionViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null) : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.stocks, query => stock.GetstockInfo(query)) {
            this.Classename = "stockCollectionView";
            this.RaisePropertyChanged(x => x.Classename);
            var view = Lookupviews?.Where(x => x.isdefault).FirstOrDefault();
            if (view != null)
            {
                // _is_first is still true here, so the setter raises only the property change and
                // sends no message.
                this.Myviewid = view.masterviewid;
            }
            else { 
                var viewTemp = Lookupviews?.Where(x => x.standard).FirstOrDefault();
                if (viewTemp != null)
                {
                    this.Myviewid = viewTemp.masterviewid;
                    this.RaisePropertyChanged(x => x.Myviewid);
                }
            }
            // At this point TypeGroupe and SelectedGroupe are null and no list is selected, so
            // every flag in filterProduit is false and the first FilterExpression accepts every
            // row.
            Valider();

        }

        /// <summary>
        /// Any exception from the base load is caught and dropped, so the screen still opens when
        /// loading fails.
        /// </summary>
        public override void OnLoaded()
        {
            try
            {
                base.OnLoaded();

            }

            catch (Exception)
            {
                
            }
        }

        protected override void OnInitializeInRuntime()
        {
            base.OnInitializeInRuntime();
        }
        /// <summary>
        /// After the base assigns Entities, the same collection is pushed into the grid captured by
        /// loadgrid; before loadgrid has run grid_detail is null and only the base assignment
        /// happens.
        /// </summary>
        protected override void OnEntitiesAssigned(Func<stock> getSelectedEntityCallback)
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
        /// Opens an empty product editor in a new tab with its own unit of work; any failure is
        /// shown in a message box.
        /// </summary>
        public override void New()
        {
            try
            {
                var ViewModelInit = new ViewModelInitInfo()
                {
                    UnitOfWorkPolicy = UnitOfWorkPolicy.Individual,
                    UnitOfWorkFactory = null,
                    IsSharedTreeRoot = false,
                };

                // The tab key is the prefix followed by the current date as a long date string;
                // the same key is given to the view model as docid and to Adddetail as the tab id.
                var key = "produitViewNew" + DateTime.Now.ToLongDateString();
                var produitViewModel = ProduitViewModel.Create(parametre: ViewModelInit, docid: key);
                produitViewModel.ParentViewModel = this;
                DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new produitView(0) { DataContext = produitViewModel }, "Nouveau Produit", key));
            }

            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        [Command()]
        public void Showverificateur(stock projectionEntity)
        {
            try
            {
                if (projectionEntity != null)
                {
                    verifstockView ww = new verifstockView();
                    verifstockViewModel aa = new verifstockViewModel(true);

                    Dictionary<string, object> parameters = new Dictionary<string, object>();
                    parameters.Add("siteid", projectionEntity.siteid);
                    parameters.Add("produitid", projectionEntity.produitid);
                    ww.Title = "Verification Stock " + projectionEntity.produit.produitlibelle;

                    aa.getparams(parameters);
                    ww.DataContext = aa;
                    ww.ShowDialog();
                }
            }
            catch (Exception)
            {
                
            }

        }

        [Command()]
        public void Showstockbylot(stock projectionEntity)
        {
            
            try
            {
                if (projectionEntity != null)
                {
                    stockbylotView ww = new stockbylotView(projectionEntity.produit, projectionEntity.produitid,projectionEntity.codesimilaire,projectionEntity.siteid);
                    ww.ShowDialog();
                }
            }
            catch (Exception)
            {
                
            }

        }

        /// <summary>
        /// The editor opens only when mydbinit.verifdroitbyname("showinfoachat") returns true,
        /// because showprixachat holds its negation and the test is !showprixachat.
        /// </summary>
        public override void Edit(stock projectionEntity)
        {
            try
            {
                bool showprixachat = !mydbinit.verifdroitbyname("showinfoachat");
                if (!showprixachat && projectionEntity != null)
                {
                    var ViewModelInit = new ViewModelInitInfo()
                    {
                        UnitOfWorkPolicy = UnitOfWorkPolicy.Individual,
                        PrimaryKey = projectionEntity.produitid,
                        UnitOfWorkFactory = null,
                        IsSharedTreeRoot = false,

                    };

                    // The tab id is built from the product id, e.g. product 42 gives "Produit 42",
                    // and the same text is used as docid so the detail menu gets one id for both.
                    var ID = string.Format("Produit {0}", projectionEntity.produitid);

                    var produitViewModel = ProduitViewModel.Create(parametre: ViewModelInit, docid: ID);
                    produitViewModel.ParentViewModel = this;
                    DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new produitView(0) { DataContext = produitViewModel }, string.Format("Produit {0}", projectionEntity.produit.produitlibelle), ID, null));
                }


            }
            catch (Exception ex)
            {
               
            }
        }

        /// <summary>
        /// Reloads rows through the base, then, while refrechcolumns is true, re-reads the saved
        /// layouts and raises Lookupviews so bound editors read the list again.
        /// </summary>
        public override void Refresh()
        {
            var temp1 = this.Entities; 
            base.Refresh();

            if (refrechcolumns)
            {
                // The current id is kept and written back after the list is re-raised; once
                // loadgrid has run, that write also sends "Myviewrefrech".
                var mypos = Myviewid;
                _view = mydbinit.GetListMasterview("stockctView", mycontext);
                RaisePropertyChanged(x => x.Lookupviews);
                this.Myviewid = mypos;
                this.RaisePropertyChanged(x => x.Myviewid);

            }
        }

        /// <summary>
        /// Set only by loadgrid from the view's grid and null before that; Valider and
        /// OnEntitiesAssigned test for null, Print uses it directly.
        /// </summary>
        public GridControl grid_detail {get; set; }
 
        /// <summary>
        /// Every assignment raises the change, even with an unchanged value, and after the first
        /// loadgrid it also broadcasts "Myviewrefrech" while refrechcolumns is true.
        /// </summary>
        public int Myviewid
        {
            get { return _Myviewid; }
            set
            {
                _Myviewid = value;
                this.RaisePropertyChanged(x => x.Myviewid);
                if(!_is_first && refrechcolumns)
                Messenger.Default.Send<string>("Myviewrefrech");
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

        /// <summary>
        /// Each read re-queries the "stockCollectionView" layouts through mydbinit and stores them
        /// in _view; if the query throws, the result is null, which the constructor allows for with
        /// ?. calls.
        /// </summary>
        public List<masterview> Lookupviews
        {
            get
            {
                try
                {
                    _view = mydbinit.GetListMasterview("stockCollectionView",mycontext);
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
        /// Caption of the grouping mode taken from the editor. null or "Tous" means no grouping;
        /// the other values checked are "Famille", "Saison", "Sous Famille", "Categorie", "Type
        /// Produit" and "Fournisseur".
        /// </summary>
        public string TypeGroupe { get; set; }

        /// <summary>
        /// Switches the grouping mode: for "Tous" it only turns IsGroup off and re-filters,
        /// otherwise it fills ProduitGroupe with the id and label pairs of the chosen table and
        /// selects the first entry, which re-filters through the SelectedGroupe setter.
        /// </summary>
        [Command()]
        public void RemplirGroupe(object obj)
        {
            try
            {
                // Kept so that the "Fournisseur" case can put the mode back when the user lacks
                // the right.
                var previousTypeGroupe = TypeGroupe;

                if (obj == null)
                {
                    TypeGroupe = "Tous";

                }
                else
                { TypeGroupe = obj.ToString(); }
                // obj may be a ComboBoxEditItem, whose ToString carries this type prefix before
                // the caption. Stripping it leaves the caption, e.g. "Famille", which the
                // comparisons below use.
                TypeGroupe = TypeGroupe.Replace("DevExpress.Xpf.Editors.ComboBoxEditItem\u00A0: ", "");




                // SelectedGroupe keeps its old value here; filterProduit ignores it because it
                // builds no group filter while TypeGroupe is "Tous".
                if (obj == null || TypeGroupe=="Tous")
                {
                   
                    this.IsGroup = false;
                    this.RaisePropertyChanged(x => x.IsGroup);
                    Valider();

                }
                else
                {
                    // A new collection on each call, so entries from the previous grouping never
                    // mix with the new ones; the setter raises the change at once.
                    ProduitGroupe = new ObservableCollection<mygroupeproduit>();

                    int myid = 0;
                    string liblelle = null;

                 

                    // A caption that matches no case leaves ProduitGroupe empty, so SelectedGroupe
                    // becomes null below and no group filter is applied.
                    switch (TypeGroupe)
                    {
                        case "Famille":

                            var familles = mycontext.familles.Select(x => new { x.familleid, x.famillelibelle });
                            if (familles != null)
                            {
                                foreach (var item in familles)
                                {

                                    myid = item.familleid;
                                    liblelle = item.famillelibelle;

                                    ProduitGroupe.Add(new mygroupeproduit() { id = myid, libelle = liblelle });
                              
                                }
                            }
                            break;
                        case"Saison":


                            var category4s = mycontext.categories4.OrderByDescending(x=>x.category4id).Select(x => new { x.category4id, x.category4libelle });
                            if (category4s != null)
                            {
                                foreach (var item in category4s)
                                {

                                    myid = item.category4id;
                                    liblelle = item.category4libelle;

                                    ProduitGroupe.Add(new mygroupeproduit() { id = myid, libelle = liblelle });

                                }
                            }
                            break;
                        case "Sous Famille":

                            var sousfamilles = mycontext.sousfamilles.Select(x => new { x.sousfamilleid, x.sousfamillelibelle });
                            if (sousfamilles != null)
                            {
                                foreach (var item in sousfamilles)
                                {

                                    myid = item.sousfamilleid;
                                    liblelle = item.sousfamillelibelle;

                                    ProduitGroupe.Add(new mygroupeproduit() { id = myid, libelle = liblelle });

                                }
                            }
                            break;
                        case "Categorie":

                            var categories = mycontext.categories.Select(x => new { x.categoryid, x.categorylibelle });
                            if (categories != null)
                            {
                                foreach (var item in categories)
                                {

                                    myid = item.categoryid;
                                    liblelle = item.categorylibelle;

                                    ProduitGroupe.Add(new mygroupeproduit() { id = myid, libelle = liblelle });

                                }
                            }
                            break;
                        case "Type Produit":

                            var typeproduits = mycontext.typeproduits.Select(x => new { x.typeproduitid, x.typeproduitlibelle });
                            if (typeproduits != null)
                            {
                                foreach (var item in typeproduits)
                                {

                                    myid = item.typeproduitid;
                                    liblelle = item.typeproduitlibelle;

                                    ProduitGroupe.Add(new mygroupeproduit() { id = myid, libelle = liblelle });
                           
                                }
                            }
                            break;
                        case "Fournisseur":
                            // Unlike in Edit, this is the direct result of the right check.
                            // Without the right the mode is restored and the method returns before
                            // IsGroup or SelectedGroupe change.
                            var showprixachat = mydbinit.verifdroitbyname("showinfoachat");
                            if (!showprixachat)
                            {
                                TypeGroupe = previousTypeGroupe;
                                return;
                            }
                            // Only suppliers referenced by the product of at least one stock row
                            // are offered. The query is left unexecuted and used inside the next
                            // one through Contains, so both run as a single database query.
                            var dd = mycontext.stocks.Where(x => x.produit.fournisseurid != null).Select(x => x.produit.fournisseurid).Distinct();
                            if (dd != null)
                            {
                                var fournit = mycontext.fournisseurs.Where(x => dd.Contains(x.fournisseurid)).Select(x => new { x.fournisseurid, x.nom });

                                if (fournit != null)
                                {
                                    foreach (var item in fournit)
                                    {

                                        // Supplier ids are long, but group ids are int here, so
                                        // each id is cast down.
                                        myid = (int)item.fournisseurid;
                                        liblelle = item.nom;

                                        ProduitGroupe.Add(new mygroupeproduit() { id = myid, libelle = liblelle });
                                 
                                    }
                                }


                            }
                            break;

                    }
                    if (ProduitGroupe != null)
                    {
                        // The extra "Vide" entry with id 0 is what filterProduit turns into a test
                        // for products with no supplier.
                        if (TypeGroupe == "Fournisseur")
                        {
                            ProduitGroupe.Add(new mygroupeproduit() { id = 0, libelle = "Vide" });

                        }

                    }
                             this.RaisePropertyChanged(x => x.ProduitGroupe);
                    this.IsGroup = true;
                    this.RaisePropertyChanged(x => x.IsGroup);
                    // Picking the first entry calls Valider through the setter when it is not
                    // null; an empty list gives null and no re-filter.
                    SelectedGroupe = ProduitGroupe.FirstOrDefault();
                    this.RaisePropertyChanged(x => x.SelectedGroupe);


                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        public bool IsGroup { get; set; }

        public int TypefilterIndex { get; set; }
       

        private ObservableCollection<mygroupeproduit> _produitGroupe = new ObservableCollection<mygroupeproduit>();



        public ObservableCollection<mygroupeproduit> ProduitGroupe
        {
            get
            {
                try
                {
                    return _produitGroupe;
                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {
                _produitGroupe = value;
                this.RaisePropertyChanged(x => x.ProduitGroupe);
            }
        }





        /// <summary>
        /// Setting the same instance again does nothing. A new non-null group stores the value and
        /// re-filters through Valider before raising the change; null is stored without
        /// re-filtering.
        /// </summary>
        public mygroupeproduit SelectedGroupe
        {
            get
            {
                return mySelectedGroupe;
            }
            set
            {
                if (mySelectedGroupe == value)
                    return;
                mySelectedGroupe = value;
                if (mySelectedGroupe != null)
                {
                    this.Valider();
                }
                this.RaisePropertyChanged(x => x.SelectedGroupe);
             
            }
        }
        /// <summary>
        /// Empties the tile texts and clears the selection collections in place, so editors bound
        /// to those same collection instances are notified, then re-filters; the grouping choice is
        /// left as it is.
        /// </summary>
        [Command()]
        public void MyReset()
        {
            try
            {
                Tilefamille = "";
                Tilesousfamille = "";
                Tilecategory = "";
                Tilefournisseur = "";
                Tilefiltre = "";

                if (selectedcategory  != null)
                {
                    selectedcategory.Clear();
                }
                if (selectedfamille != null)
                {
                    selectedfamille.Clear();
                }
                if (selectedsousfamille != null)
                {
                    selectedsousfamille.Clear();
                }

                if (selectedfournisseur != null)
                {
                    selectedfournisseur.Clear();
                }
                this.RaisePropertyChanged(x => x.Tilefamille);
                this.RaisePropertyChanged(x => x.Tilesousfamille);
                this.RaisePropertyChanged(x => x.Tilecategory);
                this.RaisePropertyChanged(x => x.Tilefournisseur);
                this.RaisePropertyChanged(x => x.Tilefiltre);


                // With the lists now empty, every flag in filterProduit is false and only the
                // group filter, if any, remains.
                this.Valider();
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Central re-filter step, run by the constructor, MyReset and the SelectedGroupe setter.
        /// It resets ISOPEN, rebuilds FilterExpression, shows the supplier column only when not
        /// grouping by supplier, and rebuilds the summary line.
        /// </summary>
        [Command()]
        public void Valider()
        {
            try
            {
                ISOPEN = false;
                this.RaisePropertyChanged(x => x.ISOPEN);
                filterProduit();
                if (grid_detail != null)
                {
                    if (grid_detail.Columns.Where(x => x.FieldName == "fournisseur.nom").FirstOrDefault() != null)
                    {
                        grid_detail.Columns.Where(x => x.FieldName == "fournisseur.nom").FirstOrDefault().Visible = TypeGroupe != "Fournisseur";
                    }

                }
                // The summary joins the tile texts with fixed runs of spaces, e.g. grouping by
                // family "X" with nothing else selected gives "Filtre     Famille:X" followed by
                // the separator spaces.
                Tilefiltre = "Filtre" + "     "+TileGroupe+ "    " + Tilefamille + "         " + Tilesousfamille + "         " + Tilecategory + "         " + Tilefournisseur;
                this.RaisePropertyChanged(x => x.Tilefiltre);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The value is stored only when mycalcul.Count reports a non-zero count, so an editor
        /// pushing an empty selection leaves the previous one in place; MyReset is the path that
        /// empties it. The three setters below follow the same rule.
        /// </summary>
        public ObservableCollection<object> Selectedfamilles
        {
            get
            {
                return selectedfamille;
            }
            set
            {
                 if (mycalcul.Count<object>(value) != 0)
                {
                    selectedfamille = value;
                    this.RaisePropertyChanged(x => x.Selectedfamilles);
                }
               
            }
        }

        public ObservableCollection<object> Selectedsousfamilles
        {
            get
            {
                return selectedsousfamille;
            }
            set
            {
                if (mycalcul.Count<object>(value) != 0)
                {
                    selectedsousfamille = value;
                    this.RaisePropertyChanged(x => x.Selectedsousfamilles);
                }
                
            }
        }

        public ObservableCollection<object> Selectedcategorys
        {
            get
            {
                return selectedcategory;
            }
            set
            {
                if (mycalcul.Count<object>(value) != 0)
                {
                    selectedcategory = value;
                    this.RaisePropertyChanged(x => x.Selectedcategorys);
                }
             
            }
        }


        public ObservableCollection<object> Selectedfournisseurs
        {
            get
            {
                return selectedfournisseur;
            }
            set
            {
                if (mycalcul.Count<object>(value) != 0)
                {
                    selectedfournisseur = value;
                    this.RaisePropertyChanged(x => x.Selectedfournisseurs);
                }
            }
        }

        /// <summary>
        /// These tile texts are plain auto-properties that the POCO runtime does not watch (they
        /// are not virtual), so each change is raised by hand after it is set.
        /// </summary>
        public string TileGroupe { get; set; }

        public string Tilefamille { get; set; }

        public string Tilesousfamille { get; set; }
        public string Tilecategory { get; set; }
        public string Tilefournisseur { get; set; }

        public string Tilefiltre { get; set; }


        /// <summary>
        /// Loaded from the context on the first read and cached, so later changes to the table are
        /// not seen until the setter replaces the cache; if loading throws, the getter returns
        /// null.
        /// </summary>
        public ObservableCollection<sousfamille> LookupSousfamilles
        {
            get
            {
                try
                {
                    if (_lookupSousfamille == null)
                    {
                        _lookupSousfamille = new ObservableCollection<sousfamille>(mycontext.sousfamilles);
                    }
                    return _lookupSousfamille;
                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {
                _lookupSousfamille = value;
                this.RaisePropertyChanged(x => x.LookupSousfamilles);
            }
        }


        public ObservableCollection<famille> Lookupfamilles
        {
            get
            {
                try
                {
                    if (_lookupfamille == null)
                    {
                        _lookupfamille = new ObservableCollection<famille>(mycontext.familles);
                    }
                    return _lookupfamille;
                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {
                _lookupfamille = value;
                this.RaisePropertyChanged(x => x.Lookupfamilles);
            }
        }


        public ObservableCollection<category> Lookupcategorys
        {
            get
            {
                try
                {
                    if (_lookupcategory == null)
                    {
                        _lookupcategory = new ObservableCollection<category>(mycontext.categories);
                    }
                    return _lookupcategory;
                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {
                _lookupcategory = value;
                this.RaisePropertyChanged(x => x.Lookupcategorys);
            }
        }
        public ObservableCollection<fournisseur> Lookupfournisseurs
        {
            get
            {
                try
                {
                    return null;
                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {
                _lookupfournisseur = value;
                this.RaisePropertyChanged(x => x.Lookupfournisseurs);
            }
        }

        public string Tilecategory4 { get; set; }

        /// <summary>
        /// Builds the row filter and the tile texts. For each dimension it collects the selected
        /// ids, skipping the dimension that is the current grouping, and marks the dimension active
        /// only when the selection is a real subset. The active dimensions are combined into
        /// criteria2 and ANDed with the group filter.
        /// </summary>
        void filterProduit()
        {
            try
            {
                System.Linq.Expressions.Expression<Func<stock, bool>> criteria1 = null;
                System.Linq.Expressions.Expression<Func<stock, bool>> criteria2 = null;

                var culture = CultureInfo.CurrentCulture;
                List<int> distfamilleid = new List<int>();
                List<int> distsousfamilleid = new List<int>();
                List<int> distcategoryid = new List<int>();
                List<int> distcategory4id = new List<int>();
                List<long> distfournisseurid = new List<long>();



                            // When grouping by family, the family selection is ignored so the
                            // single group value decides.
                            if (selectedfamille != null && TypeGroupe != "Famille")
                            {
                                foreach (famille t in selectedfamille)
                                {
                                    distfamilleid.Add(t.familleid);
                                }
                            }
                            bool isfamille = true;
                            // Selecting nothing or every family means no family filter, e.g. 2 of
                            // 5 families keeps it active while 5 of 5 turns it off.
                            if (distfamilleid.Count == 0 || (distfamilleid.Count() == Lookupfamilles.Count))
                            {
                                isfamille = false;
                            }


                            if (isfamille)
                            {
                                Tilefamille = "Famille :";
                                // The tile lists labels in lookup order, e.g. ids 3 and 7 give
                                // "Famille :" followed by both labels, each after a space.
                                foreach (var item in Lookupfamilles.Where(x=> distfamilleid.Contains(x.familleid)))
                                {
                                    Tilefamille = Tilefamille + " " + item.famillelibelle;
                                }
                                this.RaisePropertyChanged(x => x.Tilefamille);
                            }
                            else
                            {
                                Tilefamille = "";
                                this.RaisePropertyChanged(x => x.Tilefamille);
                            }

                            if (Selectedsousfamilles != null && TypeGroupe != "Sous Famille")
                            {
                                foreach (sousfamille t in Selectedsousfamilles)
                                {
                                    distsousfamilleid.Add(t.sousfamilleid);
                                }
                            }
                            bool issfamille = true;
                            if (distsousfamilleid.Count == 0 || (distsousfamilleid.Count() == LookupSousfamilles.Count))
                            {
                                issfamille = false;
                            }
                            if (issfamille)
                            {
                                
                        Tilesousfamille = "Sous Famille :";
                                foreach (var item in LookupSousfamilles.Where(x => distsousfamilleid.Contains(x.sousfamilleid)))
                                {
                                    Tilesousfamille = Tilesousfamille + " " + item.sousfamillelibelle;
                                }
                                this.RaisePropertyChanged(x => x.Tilesousfamille);
                            }
                            else
                            {
                                Tilesousfamille = "";
                                this.RaisePropertyChanged(x => x.Tilesousfamille);
                            }

                            if (selectedcategory != null && TypeGroupe != "Categorie")
                            {
                                foreach (category t in selectedcategory)
                                {
                                    distcategoryid.Add(t.categoryid);
                                }
                            }
                            bool iscategory = true;
                            // For categories a full selection still counts as a filter when it
                            // holds exactly one id, e.g. a single category that is selected keeps
                            // iscategory true; the season and supplier checks below use the same
                            // rule.
                            if (distcategoryid.Count == 0 || ((distcategoryid.Count() == Lookupcategorys.Count) && distcategoryid.Count() != 1))
                            {
                                iscategory = false;
                            }
                            if (iscategory)
                            {
                                Tilecategory = "Catégorie :";
                                foreach (var item in Lookupcategorys.Where(x => distcategoryid.Contains(x.categoryid)))
                                {
                                    Tilecategory = Tilecategory + " " + item.categorylibelle;
                                }
                                this.RaisePropertyChanged(x => x.Tilecategory);
                            }
                            else
                            {
                                Tilecategory = "";
                                this.RaisePropertyChanged(x => x.Tilecategory);
                            }

                            // Same pattern for seasons, skipped while grouping by "Saison"; its
                            // tile goes into Tilecategory4.
                            if (selectedcategory4 != null && TypeGroupe != "Saison")
                            {
                                foreach (category4 t in selectedcategory4)
                                {
                                    distcategory4id.Add(t.category4id);
                                }
                            }
                            bool iscategory4 = true;
                            if (distcategory4id.Count == 0 || ((distcategory4id.Count() == Lookupcategory4s.Count) && distcategory4id.Count() != 1))
                            {
                                iscategory4 = false;
                            }
                            if (iscategory4)
                            {
                                Tilecategory4 = "Saison :";
                                foreach (var item in Lookupcategory4s.Where(x => distcategory4id.Contains(x.category4id)))
                                {
                                    Tilecategory4 = Tilecategory4 + " " + item.category4libelle;
                                }
                                this.RaisePropertyChanged(x => x.Tilecategory4);
                            }
                            else
                            {
                                Tilecategory4 = "";
                                this.RaisePropertyChanged(x => x.Tilecategory4);
                            }

                            if (Selectedfournisseurs != null && TypeGroupe != "Fournisseur")
                            {
                                foreach (fournisseur t in Selectedfournisseurs)
                                {
                                    distfournisseurid.Add(t.fournisseurid);
                                }
                            }

                            bool isfournisseur = true;
                            if (distfournisseurid.Count == 0 || ((distfournisseurid.Count() == Lookupfournisseurs.Count) && distfournisseurid.Count() != 1))
                            {
                                isfournisseur = false;
                            }
                            if (isfournisseur)
                            {
                                Tilefournisseur = "Fournisseur :";
                                foreach (var item in Lookupfournisseurs.Where(x => distfournisseurid.Contains(x.fournisseurid)))
                                {
                                    Tilefournisseur = Tilefournisseur + " " + item.nom;
                                }
                                this.RaisePropertyChanged(x => x.Tilefournisseur);
                            }
                            else
                            {
                                Tilefournisseur = "";
                                this.RaisePropertyChanged(x => x.Tilefournisseur);
                            }

                


                // The flags and id lists are captured in the expression; an inactive dimension
                // becomes true, so criteria2 is always built and, with nothing selected, matches
                // every row. Nullable ids are cast for Contains.
                criteria2 =

                   m => (iscategory4 ? distcategory4id.Contains((int)m.produit.category4id) : true) &&
                    (issfamille ? distsousfamilleid.Contains(m.produit.sousfamilleid) : true) &&
                   (isfamille ? distfamilleid.Contains(m.produit.familleid) : true) &&
                   (iscategory ? distcategoryid.Contains((int)m.produit.categoryid) : true) &&
                   (isfournisseur ? distfournisseurid.Contains((long)m.produit.fournisseurid) : true);

                // Cleared on every run so the tile never shows a grouping that no longer applies.
                TileGroupe = "";
                if (SelectedGroupe != null  && TypeGroupe != "Tous")
                {

                    switch (TypeGroupe)
                        {
                        case "Famille":
                            // The lambdas read SelectedGroupe through this when the expression is
                            // evaluated, not when it is built.
                            criteria1 = m => m.produit.familleid == SelectedGroupe.id;
                                break;
                            case "Saison":
                            criteria1 = m => m.produit.category4id == SelectedGroupe.id;
                            break;
                            case "Sous Famille":
                            criteria1 = m => m.produit.sousfamilleid == SelectedGroupe.id;
                                break;
                            case "Categorie":
                            criteria1 = m => m.produit.categoryid == SelectedGroupe.id;
                                break;
                            case "Type Produit":
                            criteria1 = m => m.produit.typeproduitid == SelectedGroupe.id;
                                break;
                            case "Fournisseur":
                            // Id 0 is the "Vide" entry added by RemplirGroupe, so it selects
                            // products whose fournisseurid is null.
                            if (SelectedGroupe.id == 0)
                            {
                                criteria1 = m => m.produit.fournisseurid == null;
                            }
                            else
                            {
                                criteria1 = m => m.produit.fournisseurid == SelectedGroupe.id;
                            }
                                break;
                        }
                    // For example grouping by "Saison" with a season labelled "E" gives
                    // "Saison:E".
                    TileGroupe = TypeGroupe + ":" + SelectedGroupe.libelle;
                }

                System.Linq.Expressions.Expression<Func<stock, bool>> ff = null;

                // criteria2 is always set by this point, so the result is either criteria2 alone
                // or the group filter ANDed with it through And.
                if (criteria2 != null && criteria1 != null)
                    ff = stockCollectionViewModel.And(criteria1, criteria2);
                else if (criteria2 != null)
                    ff = criteria2;
                else if (criteria1 != null)
                    ff = criteria1;

                // Hands the combined expression to the base collection, which applies it to the
                // entities it loads.
                FilterExpression = ff;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Season selection and its lookup cache, following the same rules as the other dimensions
        /// above.
        /// </summary>
        private ObservableCollection<object> selectedcategory4;
        private ObservableCollection<category4> _lookupcategory4;

        public ObservableCollection<object> Selectedcategory4s
        {
            get
            {
                return selectedcategory4;
            }
            set
            {
                if (mycalcul.Count<object>(value) != 0)
                {
                    selectedcategory4 = value;
                    this.RaisePropertyChanged(x => x.Selectedcategory4s);
                }

            }
        }

        public ObservableCollection<category4> Lookupcategory4s
        {
            get
            {
                try
                {
                    if (_lookupcategory4 == null)
                    {
                        _lookupcategory4 = new ObservableCollection<category4>(mycontext.categories4);
                    }
                    return _lookupcategory4;
                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {
                _lookupcategory4 = value;
                this.RaisePropertyChanged(x => x.Lookupcategory4s);
            }
        }


        /// <summary>
        /// Called by the view with its grid. Only the first non-null call while grid_detail is null
        /// captures it, applies the layout for Myviewid and Classename, and hides the supplier or
        /// season column when that is the grouping; every call sets MyfirstSorting and clears
        /// _is_first.
        /// </summary>
        [Command()]
        public virtual void loadgrid(object obj)
        {
            try
            {
              MyfirstSorting = true;

                if (obj != null && grid_detail == null)
                {

                    grid_detail = (GridControl)obj;
                    Affectcolumns(grid_detail, Myviewid,Classename);

                        if (grid_detail != null)
                        {

                            if (grid_detail.Columns.Where(x => x.FieldName == "fournisseur.nom").FirstOrDefault() != null)
                            {
                                grid_detail.Columns.Where(x => x.FieldName == "fournisseur.nom").FirstOrDefault().Visible = TypeGroupe != "Fournisseur";
                            }
                            if (grid_detail.Columns.Where(x => x.FieldName == "category4.category4libelle").FirstOrDefault() != null)
                            {
                                grid_detail.Columns.Where(x => x.FieldName == "category4.category4libelle").FirstOrDefault().Visible = TypeGroupe != "Saison";
                            }

                        }

                }

                   // From here on, changes to Myviewid broadcast "Myviewrefrech".
                   _is_first = false;

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Prints the rows the grid currently shows, so the printout follows the current filter.
        /// obj is a code from "0" to "4" that picks the title and is passed on to the print
        /// routine.
        /// </summary>
        [Command()]
        public void Print(string obj)
        {
            try
            {
            
                string MyTitre = "";
                var mylistsouche = new ObservableCollection<stock>(((grid_detail.VisibleItems as ObservableCollection<object>).Select(x => x as stock).ToList()));

                switch (obj.ToString())
                {
                    case "0":
                        MyTitre = "Stock ";
                        // Code "0" prints only when the user has the "showinfoachat" right;
                        // without it the method returns and prints nothing.
                        var showprixachat = mydbinit.verifdroitbyname("showinfoachat");
                        if (!showprixachat)
                            return;
                        break;
                   
                    case "1":
                        MyTitre = "Stock Non Valorisé ";
                        break;
                    case "2":
                        MyTitre = "Stock Préparatoire ";
                        break;
                    case "3":
                        MyTitre = "Stock tableau ";
                        break;
                    case "4":
                        MyTitre = "promo";
                        break;
                }

                // The grouping is added to the title, e.g. code "1" with group "Famille" labelled
                // "X" gives "Stock Non Valorisé  Famille X", with two spaces because the base
                // title already ends in one.
                if (TypeGroupe != null && TypeGroupe != "Tous")
                {
                    MyTitre = MyTitre + " " + TypeGroupe + " " + SelectedGroupe.libelle;
                }

                mycalcul.PrintMystockliste(mylistsouche, MyTitre, obj.ToString());

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

   

    }

}
