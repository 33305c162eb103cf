/*
 * Shows stock rows in a DevExpress grid, gives each row a size-by-colour quantity table, and
 * filters the rows by one grouping dimension plus optional multi-select filters. The constructor
 * picks the default or standard saved grid view, caches the colour and size tables, and starts
 * grouped by "Saison". RemplirGroupe fills ProduitGroupe for a dimension and selects its first
 * entry. The SelectedGroupe setter then calls Valider, which runs filterProduit to build a LINQ
 * expression for FilterExpression and then rebuilds the summary tile text. OnEntitiesAssigned
 * builds each row's detail table with Getdetailtc, loadgrid binds the grid and applies saved
 * columns, and New, Edit and Print open product tabs or print the visible rows.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Globalization;
using System.Windows.Input;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using Galvalia.Model;
using Galvalia.Views;
using DevExpress.Xpf.Core;
using DevExpress.Mvvm.DataModel;
using Galvalia.Common;
using DevExpress.Xpf.Grid.TreeList;
using Galvalia.departmentContextDataModel;
using DevExpress.Xpf.Grid;
using System.Collections;
using System.Data.Common;
using System.Dynamic;
using System.Windows;
using System.Windows.Controls.Primitives;
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Editors;
using System.ServiceModel;
using Syncfusion.Windows.Controls.Grid;
using System.CodeDom.Compiler;
using DevExpress.Xpf.Core.Native;
using ViewModelInitInfo = DevExpress.Mvvm.ViewModel.ViewModelInitInfo;
using UnitOfWorkPolicy = DevExpress.Mvvm.ViewModel.UnitOfWorkPolicy;

namespace Galvalia.ViewModels
{
    /// <summary>
    /// Collection view model over the stocks set, keyed by Int64, with each row projected through
    /// stock.GetstockctInfo before it reaches Entities.
    /// </summary>
    public class stockctViewModel : CollectionViewModel<stock, Int64, IdepartmentContextUnitOfWork>
    {
        protected ObservableCollection<GridColumnDescriptor> _DetailColumns;
        /// <summary>
        /// Set by whichever of firststart or OnLoaded runs first, so the initial "Saison" grouping
        /// is applied at most once per instance.
        /// </summary>
        bool _isloaded;
        int _Myviewid;
        masterview _Selectedview;
        List<masterview> _view;
        /// <summary>
        /// Backing field for SelectedGroupe. The setter compares against it by reference to skip
        /// redundant Valider calls.
        /// </summary>
        mygroupeproduit mySelectedGroupe;
        /// <summary>
        /// Multi-select picks bound to the filter editors. filterProduit casts each item back to
        /// its entity type, so each collection must hold only that type.
        /// </summary>
        ObservableCollection<object> selectedfamille;
        ObservableCollection<object> selectedsousfamille;
        ObservableCollection<object> selectedcategory4;
        ObservableCollection<object> selectedcategory;
        ObservableCollection<object> selectedfournisseur;

        ObservableCollection<sousfamille> _lookupSousfamille;
        ObservableCollection<famille> _lookupfamille;
        ObservableCollection<category4> _lookupcategory4;
        ObservableCollection<category> _lookupcategory;
        ObservableCollection<fournisseur> _lookupfournisseur;
        /// <summary>
        /// Loaded once in the constructor and turned into id-to-label maps for every row in
        /// Getdetailtc. Colours or sizes added later are not seen by this instance.
        /// </summary>
        private List<taille> LookUptailles = new List<taille>();
        private List<couleur> LookUpcouleurs = new List<couleur>();
        /// <summary>
        /// _is_first stays true until loadgrid runs, so Myviewid changes made during construction
        /// send no refresh message. refrechcolumns gates both that message and the view-list reload
        /// in Refresh.
        /// </summary>
        bool _is_first = true;
        bool refrechcolumns = true;




        /// <summary>
        /// Builds the instance through ViewModelSource so the POCO runtime adds commands for the
        /// [Command] methods. Calling the protected constructor directly would skip that.
        /// </summary>
        public static stockctViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        {
            return ViewModelSource.Create(() => new stockctViewModel(unitOfWorkFactory));

        }
        public ICommand FilterCommand { get; set; }
        protected stockctViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
            : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.stocks, query => stock.GetstockctInfo(query))
        {
            this.Classename = "stockctView";
            this.RaisePropertyChanged(x => x.Classename);

            // Prefers the saved view flagged isdefault. Lookupviews queries the database on every
            // read, so the fallback below reads the list again.
            masterview selectedview = this.Lookupviews?.Where(x => x.isdefault == true).FirstOrDefault();
            if (selectedview != null)
            {
                Myviewid = selectedview.masterviewid;
            }
            else
            {
                // With no default view, falls back to the view flagged standard. If neither
                // exists, Myviewid stays 0.
                masterview newview = this.Lookupviews?.Where(x => x.standard == true).FirstOrDefault();
                if (newview != null)
                {

                    Myviewid = newview.masterviewid;
                    this.RaisePropertyChanged(x => x.Myviewid);
                }
            }

            // Cached here so Getdetailtc can map colour and size ids to labels whenever rows are
            // assigned.
            LookUpcouleurs = mycontext.couleurs.ToList();

            LookUptailles = mycontext.tailles.ToList();

            // Runs the initial "Saison" grouping, which also applies the first filter through
            // Valider.
            firststart();
          



        }

        /// <summary>
        /// Created lazily on first read, so the getter never returns null.
        /// </summary>
        public ObservableCollection<GridColumnDescriptor> DetailColumns
        {
            get
            {
                if (_DetailColumns == null)
                    _DetailColumns = new ObservableCollection<GridColumnDescriptor>();
                return _DetailColumns;
            }
        }

        ObservableCollection<mygroupeproduit> _produitGroupe = new ObservableCollection<mygroupeproduit>();
        /// <summary>
        /// Pivots one stock's stock2s lines into rows, one ExpandoObject per colour with one member
        /// per size label holding the rounded stock quantity. For example, lines Red/S qty 3.6 and
        /// Blue/M qty 2 give rows Red{S=4, M=0} and Blue{S=0, M=2}. myid is not read. Any exception
        /// leaves the rows built so far and returns them.
        /// </summary>
        ObservableCollection<object> Getdetailtc(ObservableCollection<stock> list_stock2,long myid)
        {

            ObservableCollection<object> mes_list = new ObservableCollection<object>();
            try
            {

              
                int dd = 10;
                List<produit2> list_produit2 = new List<produit2>();
                if (list_stock2 != null && list_stock2.Any())
                {
                    // Distinct keeps first-occurrence order, so sizes and colours follow
                    // produit2.ordree. Both queries are deferred, so tailles is re-enumerated for
                    // each colour. p.produit2 is read here without a null test, and a throw ends
                    // in the catch with an empty list.
                    var tailles = list_stock2.OrderBy(p => p.produit2.ordree).Select(p => p.produit2.tailleid).Distinct();
                    var couleurs = list_stock2.OrderBy(p => p.produit2.ordree).Select(p => p.produit2.couleurid).Distinct();
                    // ToDictionary throws on a duplicate colour or size id, which also lands in
                    // the catch and returns an empty list.
                    var dicocouleurs = LookUpcouleurs.ToDictionary(s => s.couleurid, s => s.couleurlibelle);
                    var dicotailles = LookUptailles.ToDictionary(s => s.tailleid, s => s.taillelibelle);
                    var dicocouleurs2 = LookUpcouleurs.ToDictionary(s => s.couleurid, s => s.couleurcode);
                    foreach (var cc in couleurs)
                    {
                        // Used through IDictionary so members can be added by runtime name. The
                        // grid then sees couleurid, couleur, couleurcode and one member per size
                        // label as columns.
                        IDictionary<string, object> ligne = new ExpandoObject();
                        ligne["couleurid"] = cc;
                        if (dicocouleurs.ContainsKey(cc))
                        {
                            ligne["couleur"] = dicocouleurs[cc];
                        }
                        else
                        {
                            ligne["couleur"] = "inconnu";
                        }
                        // couleurcode is added only for known colours. Rows for unknown colours
                        // have no such member, rather than a null value.
                        if (dicocouleurs2.ContainsKey(cc))
                        {
                            ligne["couleurcode"] = dicocouleurs2[cc];
                        }
                        foreach (var tt in tailles)
                        {
                            // Reads the size label from the cached sizes. A size id missing there
                            // makes FirstOrDefault return null, and the member access throws into
                            // the catch. Two sizes with the same label write to the same member,
                            // the later one winning.
                            string sizelib =   LookUptailles.Where(x => x.tailleid == tt).FirstOrDefault().taillelibelle;
                            // Takes the first stock line for this size and colour pair. Further
                            // lines for the same pair are not added in.
                            stock prd = list_stock2.Where(p => p.produit2 != null && p.produit2.tailleid==tt && p.produit2.couleurid== cc).FirstOrDefault();
                            if (prd != null)
                            {
                                long mydetailprixid = (long)prd.produit2id;
                                decimal myqty = prd.qtestock;
                                // Decimal.Round with no mode rounds halves to even, so 2.5 shows
                                // as 2 and 3.5 as 4.
                                ligne[sizelib.ToString()] = Decimal.Round(myqty,0);
                              } else
                            {
                                // Sizes with no line for this colour still get a member set to
                                // zero, so every row has the same columns.
                                ligne[sizelib.ToString()] = Decimal.Zero;
                            }
                            

                          
                            dd = dd + 10;
                        }
                        mes_list.Add(ligne as ExpandoObject);

                    }



                }
                // With at least two colour rows, drops the first row whose couleurid entry equals
                // the boxed int -1 under default equality. A lone row is kept whatever its
                // couleurid.
                if (mes_list.Count > 1)
                {

                    ExpandoObject ligneasupprimer = null;
                    foreach (var items in mes_list)
                    {
                        IDictionary<string, object> tt = items as ExpandoObject;
                        if (tt.Contains(new KeyValuePair<string, object>("couleurid", -1)))
                        {
                            ligneasupprimer = tt as ExpandoObject;
                            break;
                        }
                    }
                    if (ligneasupprimer != null)
                    {
                        mes_list.Remove(ligneasupprimer);
                    }

                }
            }
            catch (Exception mye) { 
            }
         
                return mes_list;

        }

        /// <summary>
        /// One-time start-up grouping, called from the constructor. It sets _isloaded first, so
        /// OnLoaded skips its own grouping block afterwards.
        /// </summary>
        void firststart()
        {
            try
            {
                // Keeps the current group choice to restore after the first grouping. On the first
                // call it is cleared, so the first group chosen by RemplirGroupe stays selected.
                mygroupeproduit selecteditem = SelectedGroupe;
                if (!_isloaded) selecteditem = null;
               if (!_isloaded)
                {
                    _isloaded = true;

                    // Sets the state directly and raises TypeGroupe before RemplirGroupe, which
                    // sets it again from its argument.
                    IsGroup = true;
                    TypeGroupe = "Saison";
                    this.RaisePropertyChanged(x => x.TypeGroupe);

                    RemplirGroupe(TypeGroupe);
                    // RemplirGroupe has already run Valider through the SelectedGroupe setter when
                    // it found a group, so the filter can be applied twice here.
                    Valider();
                }
                if (selecteditem != null) this.SelectedGroupe = selecteditem;
            }
            catch (Exception e) { };
        
        }
        public override void OnLoaded()
        {
            try
            {
                base.OnLoaded();
                // This block runs only if firststart did not set _isloaded. It regroups by "Saison"
                // only when mydbinit.Istaillecouleur is true.
                if (!_isloaded)
                {
                    _isloaded = true;
                    if (mydbinit.Istaillecouleur == true)
                    {
                        TypeGroupe = "Saison";
                        this.RaisePropertyChanged(x => x.TypeGroupe);
                        this.RaisePropertyChanged(x => x.TypefilterIndex);

                        RemplirGroupe("Saison");
                        Valider();
                    }
                                    
                }
            }
            catch (Exception myex) { };

        }
        protected override void OnInitializeInRuntime()
        {
            base.OnInitializeInRuntime();

        }

        /// <summary>
        /// After the base assigns the loaded rows, gives each stock its size-by-colour table in
        /// detailstocktc. This must run on every reload, since new row objects carry no table.
        /// </summary>
        protected override void OnEntitiesAssigned(Func<stock> getSelectedEntityCallback)
        {
            base.OnEntitiesAssigned(getSelectedEntityCallback);
            try
            {

                foreach (stock ss in this.Entities)
                {
                    ss.detailstocktc = Getdetailtc(ss.stock2s,ss.produitid);
                }
                // Rebinds the captured grid to the fresh Entities. It is null until loadgrid has
                // run.
                if (grid_detail != null) grid_detail.ItemsSource = this.Entities;


            }
            catch (Exception myex) { };


        }
        /// <summary>
        /// Grid captured by loadgrid from its command parameter. Print reads its VisibleItems and
        /// throws if it was never set.
        /// </summary>
        public DevExpress.Xpf.Grid.GridControl grid_detail { get; set; }
        
        /// <summary>
        /// Opens an empty product editor in a new tab with its own unit of work. This view model
        /// becomes its parent.
        /// </summary>
        public override void New()
        {

            try
            {

               

                ViewModelInitInfo viewModelInitInfo = new ViewModelInitInfo
                {
                    UnitOfWorkPolicy = UnitOfWorkPolicy.Individual,
                    UnitOfWorkFactory = null,
                    IsSharedTreeRoot = false
                };
                // The key joins a fixed prefix and the long date, so every new-product tab opened
                // on the same day gets the same key.
                string viewkey = "produitViewNew" + DateTime.Now.ToLongDateString();

                var ProduitViewModel = Galvalia.ViewModels.ProduitViewModel.Create(null,viewModelInitInfo,viewkey, null, 1, false);
                ProduitViewModel.ParentViewModel = this;

                DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Galvalia.Views.produitView(0) { DataContext = ProduitViewModel }, "Nouveau Produit", viewkey, null));

            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(ex.Message);
            }




        }
        /// <summary>
        /// Opens the product editor for the row's produitid in a tab keyed "Produit {id}", giving
        /// the same product the same key each time. The tab title uses produit.produitlibelle, so a
        /// row without produit throws into the silent catch.
        /// </summary>
        public override void Edit(stock projectionEntity)
        {
            try
            {

                if (projectionEntity != null)
                {
                    ViewModelInitInfo viewModelInitInfo = new ViewModelInitInfo
                    {
                        UnitOfWorkPolicy = UnitOfWorkPolicy.Individual,                 
                        PrimaryKey = projectionEntity.produitid,
                        UnitOfWorkFactory = null,
                        IsSharedTreeRoot = false
                    };
                    string viewkey = string.Format("Produit {0}", projectionEntity.produitid);

                    var ProduitViewModel = Galvalia.ViewModels.ProduitViewModel.Create(null,viewModelInitInfo, viewkey, null, 1, false);
                    ProduitViewModel.ParentViewModel = this;
                    DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Galvalia.Views.produitView(0) { DataContext = ProduitViewModel }, string.Format("Produit {0}", projectionEntity.produit.produitlibelle), viewkey, null));

                }
            }
            catch (Exception ex)
            {

            }


        }
        /// <summary>
        /// Reloads rows through the base class, then reloads the saved grid views and reassigns the
        /// current view id. Once loadgrid has run, that reassignment sends "Myviewrefrech" so
        /// listeners can reapply columns.
        /// </summary>
        public override void Refresh()
        {
            var enr = Entities;
            base.Refresh();
            if (refrechcolumns)
            {
                int curid = Myviewid;
                _view = mydbinit.GetListMasterview("stockctView", this.mycontext);
                RaisePropertyChanged(x => x.Lookupviews);
                Myviewid = curid;
                RaisePropertyChanged(x => x.Myviewid);
            }
        }
        /// <summary>
        /// Setting the id always raises change notification. It broadcasts "Myviewrefrech" only
        /// after loadgrid has cleared _is_first and while refrechcolumns is set.
        /// </summary>
        public int Myviewid
        {
            get { return _Myviewid; }
            set
            {
                _Myviewid = value;
                RaisePropertyChanged(x => x.Myviewid);

                if (!_is_first && refrechcolumns) Messenger.Default.Send<string>("Myviewrefrech");
            }
        }
        public masterview Selectedview
        {
            get { return _Selectedview; }
            set
            {
                _Selectedview = value;

                RaisePropertyChanged(x => x.Selectedview);
            }
        }

        /// <summary>
        /// Every read runs mydbinit.GetListMasterview for "stockctView" against mycontext and
        /// overwrites _view. The setter value is replaced on the next read. A failing query yields
        /// null.
        /// </summary>
        public List<masterview> Lookupviews
        {
            get
            {
                try
                {

                    _view = mydbinit.GetListMasterview("stockctView", this.mycontext);
                    return _view;

                }
                catch (Exception e) { }
                return null;

            }
            set
            {
                _view = value;

                RaisePropertyChanged(x => x.Lookupviews);
            }
        }
        public string TypeGroupe { get; set; }
        /// <summary>
        /// Switches the grouping dimension and fills ProduitGroupe with id and label pairs from the
        /// matching table. Null or "Tous" turns grouping off and refilters at once. For any other
        /// value, selecting the first entry triggers Valider through the SelectedGroupe setter.
        /// </summary>
        [Command]
        public void RemplirGroupe(object obj)
        {


            try
            {
                if (obj == null) { TypeGroupe = "Tous"; }
                else TypeGroupe = obj.ToString();
                if (obj == null || obj.ToString() == "Tous")
                {
                    IsGroup = false;
                    this.RaisePropertyChanged(x => x.IsGroup);
                    Valider();
                    return;
                }
                // A new collection is created on each call, so the previous SelectedGroupe no
                // longer appears in it. The reference test in the setter therefore lets the new
                // first entry through.
                ProduitGroupe = new ObservableCollection<mygroupeproduit>();
                dynamic galiste = null;
                switch (obj.ToString())
                {
                    case "Famille": galiste = mycontext.familles.Select(x => new { id = x.familleid, libelle = x.famillelibelle }).ToList(); break;

                    // Seasons are listed by descending category4id, so the one with the highest id
                    // becomes the default selection.
                    case "Saison": galiste = mycontext.categories4.OrderByDescending(x => x.category4id).Select(x => new { id = x.category4id, libelle = x.category4libelle }).ToList(); break;
                    case "Sous Famille": galiste = mycontext.sousfamilles.Select(x => new { id = x.sousfamilleid, libelle = x.sousfamillelibelle }).ToList(); break;
                    case "Categorie": galiste = mycontext.categories.Select(x => new { id = x.categoryid, libelle = x.categorylibelle }).ToList(); break;
                    case "Type Produit": galiste = mycontext.typeproduits.Select(x => new { id = x.typeproduitid, libelle = x.typeproduitlibelle }).ToList(); break;
                    case "Fournisseur":
                        // Only suppliers referenced by some stock's product are offered, not the
                        // whole supplier table.
                        var na = mycontext.stocks.Where(x => x.produit.fournisseurid != null).Select(x => x.produit.fournisseurid).Distinct();
                        if (na != null) galiste = mycontext.fournisseurs.Where(x => na.Contains(x.fournisseurid)).Select(x => new { id = x.fournisseurid, libelle = x.nom }).ToList(); break;

                }
                // An unrecognised dimension leaves galiste null and ProduitGroupe empty.
                // SelectedGroupe then becomes null, and no Valider is run by the setter.
                if (galiste != null)
                {
                    foreach (dynamic su in galiste)
                    {
                        int myid = 0; string mylibelle = null;
                        switch (obj.ToString())
                        {
                            case "Famille":
                                // Each branch casts id to int, so ids in ProduitGroupe are int
                                // whatever the source column type.
                                myid = (int)su.id;
                                mylibelle = (string)su.libelle;
                                break;

                            case "Saison":
                                myid = (int)su.id;
                                mylibelle = (string)su.libelle;
                                break;

                            default:
                                myid = (int)su.id;
                                mylibelle = (string)su.libelle;
                                break;
                        }

                        ProduitGroupe.Add(new mygroupeproduit()
                        {
                            id = myid,
                            libelle = mylibelle
                        });
                    }

                    // Appends "Vide" with id 0. filterProduit maps that id to products with no
                    // supplier.
                    if (obj.ToString() == "Fournisseur")
                    {
                        ProduitGroupe.Add(new mygroupeproduit()
                        {
                            id = 0,
                            libelle = "Vide"
                        });
                    }





                }
                RaisePropertyChanged(x => x.ProduitGroupe);
                this.IsGroup = true;
                this.RaisePropertyChanged(x => x.IsGroup);
                this.SelectedGroupe = ProduitGroupe.FirstOrDefault();
                RaisePropertyChanged(x => x.SelectedGroupe);

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Plain auto-properties, so code that changes them raises PropertyChanged itself, as done
        /// here after each change.
        /// </summary>
        public bool IsGroup { get; set; }
        public int TypefilterIndex { get; set; }
        public ObservableCollection<mygroupeproduit> ProduitGroupe
        {
            get
            {
                try
                {
                    return _produitGroupe;

                }
                catch (Exception e) { }
                return null;

            }
            set
            {
                _produitGroupe = value;
                RaisePropertyChanged(x => x.ProduitGroupe);
            }
        }
        /// <summary>
        /// Clears all filter tiles and multi-select picks, then reruns Valider so the filter holds
        /// only the current group.
        /// </summary>
        [Command]
        public void MyReset()
        {
            try
            {
                this.Tilefamille = "";
                this.Tilesousfamille = "";
                this.Tilecategory = "";
                this.Tilecategory4 = "";
                this.Tilefournisseur = "";
                this.Tilefiltre = "";

                if (selectedcategory != null) selectedcategory.Clear();
                if (selectedcategory4 != null) selectedcategory4.Clear();
                if (selectedfamille != null) selectedfamille.Clear();
                if (selectedsousfamille != null) selectedsousfamille.Clear();
                if (selectedfournisseur != null) selectedfournisseur.Clear();

                this.RaisePropertyChanged(x => x.Tilefamille);
                this.RaisePropertyChanged(x => x.Tilesousfamille);

                this.RaisePropertyChanged(x => x.Tilecategory);

                this.RaisePropertyChanged(x => x.Tilecategory4);

                this.RaisePropertyChanged(x => x.Tilefournisseur);

                this.RaisePropertyChanged(x => x.Tilefiltre);
                Valider();
            }
            catch (Exception ex)
            {

            }

        }

        /// <summary>
        /// Reference comparison stops re-selecting the same group from refiltering. Setting null
        /// updates the field without refiltering.
        /// </summary>
        public mygroupeproduit SelectedGroupe
        {
            get { return mySelectedGroupe; }
            set
            {

                if (mySelectedGroupe == value)
                    return;
                mySelectedGroupe = value;
                if (mySelectedGroupe != null)
                {
                    Valider();
                }

                this.RaisePropertyChanged(x => x.SelectedGroupe);
            }
        }
        /// <summary>
        /// Closes the filter popup, rebuilds FilterExpression, then composes Tilefiltre. The tiles
        /// are filled by filterProduit, so this order keeps the summary current.
        /// </summary>
        [Command]
        public void Valider()
        {

            try
            {
                ISOPEN = false;
                RaisePropertyChanged(x => x.ISOPEN);
                filterProduit();
                // Empty tiles still add their spacing, so the summary keeps the same layout
                // whichever filters are active.
                this.Tilefiltre = "Filtre     " + this.Tilecategory4 + "  " + this.TileGroupe + "    " + this.Tilefamille + "         " + this.Tilesousfamille + "         " + this.Tilecategory + "         " + this.Tilefournisseur;
                this.RaisePropertyChanged(x => x.Tilefiltre);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }


        /// <summary>
        /// When mycalcul.Count reports zero for the new value, the assignment is ignored and the
        /// previous selection kept. MyReset clears these collections in place instead.
        /// </summary>
        public ObservableCollection<object> Selectedfamilles
        {
            get { return selectedfamille; }
            set
            {
                if (mycalcul.Count(value) == 0) return;
                selectedfamille = value;
                RaisePropertyChanged(x => x.Selectedfamilles);
            }
        }

        public ObservableCollection<object> Selectedsousfamilles
        {
            get { return selectedsousfamille; }
            set
            {
                if (mycalcul.Count(value) == 0) return;
                selectedsousfamille = value;
                RaisePropertyChanged(x => x.Selectedsousfamilles);
            }
        }
        public ObservableCollection<object> Selectedcategory4s
        {
            get { return selectedcategory4; }
            set
            {
                if (mycalcul.Count(value) == 0) return;
                selectedcategory4 = value;
                RaisePropertyChanged(x => x.Selectedcategory4s);
            }
        }
        public ObservableCollection<object> Selectedcategorys
        {
            get { return selectedcategory; }
            set
            {
                if (mycalcul.Count(value) == 0) return;
                selectedcategory = value;
                RaisePropertyChanged(x => x.Selectedcategorys);
            }
        }
        public ObservableCollection<object> Selectedfournisseurs
        {
            get { return selectedfournisseur; }
            set
            {
                if (mycalcul.Count(value) == 0) return;
                selectedfournisseur = value;
                RaisePropertyChanged(x => x.Selectedfournisseurs);
            }
        }


        public string TileGroupe { get; set; }
        public string Tilefamille { get; set; }
        public string Tilesousfamille { get; set; }
        public string Tilecategory { get; set; }
        public string Tilecategory4 { get; set; }
        public string Tilefournisseur { get; set; }
        public string Tilefiltre { get; set; }


        /// <summary>
        /// Loads the whole table on first read and caches it. The setter replaces the cache and
        /// notifies. If the load fails the getter returns null.
        /// </summary>
        public ObservableCollection<sousfamille> LookupSousfamilles
        {
            get
            {
                try
                {
                    if (_lookupSousfamille == null) _lookupSousfamille = new ObservableCollection<sousfamille>(mycontext.sousfamilles.AsEnumerable());
                    return _lookupSousfamille;
                }
                catch (Exception e) { }
                return null;
            }
            set
            {
                _lookupSousfamille = value;
                RaisePropertyChanged(x => x.LookupSousfamilles);
            }
        }

        public ObservableCollection<famille> Lookupfamilles
        {
            get
            {
                try
                {
                    if (_lookupfamille == null) _lookupfamille = new ObservableCollection<famille>(mycontext.familles.AsEnumerable());
                    return _lookupfamille;
                }
                catch (Exception e) { }
                return null;
            }
            set
            {
                _lookupfamille = value;
                RaisePropertyChanged(x => x.Lookupfamilles);
            }
        }




        public ObservableCollection<category4> Lookupcategory4s
        {
            get
            {
                try
                {
                    if (_lookupcategory4 == null) _lookupcategory4 = new ObservableCollection<category4>(mycontext.categories4.AsEnumerable());
                    return _lookupcategory4;
                }
                catch (Exception e) { }
                return null;
            }
            set
            {
                _lookupcategory4 = value;
                RaisePropertyChanged(x => x.Lookupcategory4s);
            }
        }
        public ObservableCollection<category> Lookupcategorys
        {
            get
            {
                try
                {
                    if (_lookupcategory == null) _lookupcategory = new ObservableCollection<category>(mycontext.categories.AsEnumerable());
                    return _lookupcategory;
                }
                catch (Exception e) { }
                return null;
            }
            set
            {
                _lookupcategory = value;
                RaisePropertyChanged(x => x.Lookupcategorys);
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
                catch (Exception e) { }
                return null;
            }
            set
            {
                _lookupfournisseur = value;
                RaisePropertyChanged(x => x.Lookupfournisseurs);
            }
        }








        /// <summary>
        /// Builds the stock filter in two parts. One part holds the active multi-select filters,
        /// each also writing its tile text. The other matches the chosen group's id on the current
        /// dimension. Their combination goes to FilterExpression, and any exception is shown in a
        /// message box.
        /// </summary>
        void filterProduit()
        {
            try
            {

                Expression<Func<stock, bool>> groupe = null;
                Expression<Func<stock, bool>> stocks = null;










                CultureInfo culture = CultureInfo.CurrentCulture;
                List<int> distfamilleid = new List<int>();
                // A dimension currently used for grouping skips its multi-select ids, so the group
                // choice alone decides it.
                if (selectedfamille != null && TypeGroupe != "Famille")
                    foreach (famille s in selectedfamille)
                    {
                        distfamilleid.Add(s.familleid);
                    }


                bool isfamille = true;
                // A filter counts only when some but not all entries are picked. With 5 familles,
                // picking 2 filters by them, but picking all 5 adds no famille condition and
                // clears the tile.
                if (distfamilleid.Count == 0 || distfamilleid.Count == Lookupfamilles.Count)
                {
                    isfamille = false;
                }


                if (isfamille)
                {

                    Tilefamille = "Famille :";
                    foreach (famille s in Lookupfamilles.Where(x => distfamilleid.Contains(x.familleid)))
                    {
                        Tilefamille = Tilefamille + " " + s.famillelibelle;
                    }
                    RaisePropertyChanged(x => x.Tilefamille);
                }
                else
                {
                    this.Tilefamille = "";
                    RaisePropertyChanged(x => x.Tilefamille);
                }
                List<int> distsousfamilleid = new List<int>();
                if (Selectedsousfamilles != null && TypeGroupe != "Sous Famille")
                    foreach (sousfamille s in Selectedsousfamilles)
                    {
                        distsousfamilleid.Add(s.sousfamilleid);
                    }
                bool issfamille = true;
                if (distsousfamilleid.Count == 0 || distsousfamilleid.Count == LookupSousfamilles.Count)
                {
                    issfamille = false;
                }
                if (issfamille)
                {
                    this.Tilesousfamille = "Sous Famille :";
                    foreach (sousfamille s in LookupSousfamilles.Where(x => distsousfamilleid.Contains(x.sousfamilleid)))
                    {
                        Tilesousfamille = Tilesousfamille + " " + s.sousfamillelibelle;
                    }
                    RaisePropertyChanged(x => x.Tilesousfamille);
                }
                else
                {
                    this.Tilesousfamille = "";
                    RaisePropertyChanged(x => x.Tilesousfamille);
                }

                List<int> distcategoryid = new List<int>();
                if (selectedcategory != null && TypeGroupe != "Categorie")
                    foreach (category s in selectedcategory)
                    {
                        distcategoryid.Add(s.categoryid);
                    }


                bool iscategory = true;
                // Unlike famille, picking everything still filters when the table has a single
                // entry. With 1 category selected out of 1, iscategory stays true.
                if (distcategoryid.Count == 0 || (distcategoryid.Count == Lookupcategorys.Count && distcategoryid.Count != 1))
                {
                    iscategory = false;
                }

                if (iscategory)
                {
                    this.Tilecategory = "Catégorie :";
                    foreach (category s in Lookupcategorys.Where(x => distcategoryid.Contains(x.categoryid)))
                    {
                        Tilecategory = Tilecategory + " " + s.categorylibelle;
                    }
                    RaisePropertyChanged(x => x.Tilecategory);

                }
                else
                {
                    this.Tilecategory = "";
                    RaisePropertyChanged(x => x.Tilecategory);
                }
                List<int> distcategory4id = new List<int>();
                if (selectedcategory4 != null && TypeGroupe != "Saison")
                    foreach (category4 s in selectedcategory4)
                    {
                        distcategory4id.Add(s.category4id);
                    }


                bool iscategory4 = true;
                if (distcategory4id.Count == 0 || (distcategory4id.Count == Lookupcategory4s.Count && distcategory4id.Count != 1))
                {
                    iscategory4 = false;
                }
                if (iscategory4)
                {
                    this.Tilecategory4 = "Saison :";
                    foreach (category4 s in Lookupcategory4s.Where(x => distcategory4id.Contains(x.category4id)))
                    {
                        Tilecategory4 = Tilecategory4 + " " + s.category4libelle;
                    }
                    RaisePropertyChanged(x => x.Tilecategory4);
                }
                else
                {
                    this.Tilecategory4 = "";
                    RaisePropertyChanged(x => x.Tilecategory4);
                }

                List<long> distfournisseurid = new List<long>();
                if (Selectedfournisseurs != null && TypeGroupe != "Fournisseur")
                    foreach (fournisseur s in Selectedfournisseurs)
                    {
                        distfournisseurid.Add(s.fournisseurid);
                    }


                bool isfournisseur = true;
                if (distfournisseurid.Count == 0 || (distfournisseurid.Count == Lookupfournisseurs.Count && distfournisseurid.Count != 1))
                {
                    isfournisseur = false;
                }
                if (isfournisseur)
                {
                    this.Tilefournisseur = "Fournisseur :";
                    foreach (fournisseur s in Lookupfournisseurs.Where(x => distfournisseurid.Contains(x.fournisseurid)))
                    {
                        Tilefournisseur = Tilefournisseur + " " + s.nom;
                    }
                    RaisePropertyChanged(x => x.Tilefournisseur);
                }
                else
                {
                    this.Tilefournisseur = "";
                    RaisePropertyChanged(x => x.Tilefournisseur);
                }


                // Each inactive dimension reduces to true inside the expression. The int and long
                // casts read possibly null foreign keys, so a product with no supplier fails an
                // active supplier filter.
                stocks = (m => (iscategory4 ? distcategory4id.Contains((int)m.produit.category4id) : true) &&
                         (issfamille ? distsousfamilleid.Contains(m.produit.sousfamilleid) : true) &&
                          (isfamille ? distfamilleid.Contains(m.produit.familleid) : true) &&
                           (iscategory ? distcategoryid.Contains((int)m.produit.categoryid) : true) &&
                           (isfournisseur ? distfournisseurid.Contains((long)m.produit.fournisseurid) : true)
                         );




                this.TileGroupe = "";
                // The group condition applies only when a group is selected and grouping is not
                // "Tous". It compares the product key for the current dimension with
                // SelectedGroupe.id.
                if (SelectedGroupe != null && TypeGroupe != "Tous")
                {
                    switch (TypeGroupe)
                    {
                        case "Famille": groupe = (m => m.produit.familleid == SelectedGroupe.id); break;
                        case "Saison": groupe = (m => m.produit.category4id == SelectedGroupe.id); break;
                        case "Sous Famille": groupe = (m => m.produit.sousfamilleid == SelectedGroupe.id); break;
                        case "Categorie": groupe = (m => m.produit.categoryid == SelectedGroupe.id); break;
                        case "Type Produit": groupe = (m => m.produit.typeproduitid == SelectedGroupe.id); break;
                        case "Fournisseur":
                            // Id 0 comes from the "Vide" entry and selects products with a null
                            // supplier.
                            if (SelectedGroupe.id == 0) groupe = (m => m.produit.fournisseurid == null);
                            else
                                groupe = (m => m.produit.fournisseurid == SelectedGroupe.id); break;

                    }
                    this.TileGroupe = this.TypeGroupe + ":" + SelectedGroupe.libelle;
                }


                Expression<Func<stock, bool>> globalProduit = null;


                // stocks is always assigned above, so the result is stocks alone or stocks
                // combined with groupe through And.
                if (stocks != null && groupe != null)
                {
                    globalProduit = And(groupe, stocks);
                }
                else if (stocks != null) globalProduit = stocks;
                else if (groupe != null) globalProduit = groupe;

                this.FilterExpression = globalProduit;



            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Called when the grid loads. It captures the grid passed in once, applies the saved
        /// columns for Myviewid, and hides columns that would repeat the grouping value.
        /// </summary>
        [Command]
        public virtual void loadgrid(object obj)
        {


            try
            {
                this.MyfirstSorting = true;
                if (obj != null && grid_detail == null)
                {
                    grid_detail = (DevExpress.Xpf.Grid.GridControl)obj;
                }


                // Cleared before Affectcolumns, so Myviewid changes from now on broadcast
                // "Myviewrefrech".
                _is_first = false;
                Affectcolumns(grid_detail, this.Myviewid, this.Classename);
                if (grid_detail != null)
                {
                    GridColumn mycolumn = grid_detail.Columns.Where(x => x.FieldName == "fournisseur.nom").FirstOrDefault();
                    if (mycolumn != null)
                    {

                        // Every visible row shares the grouped supplier or season, so that column
                        // is hidden while grouped by it and shown otherwise.
                        mycolumn.Visible =   this.TypeGroupe !="Fournisseur";
                    }
                    GridColumn mycolumn2 = grid_detail.Columns.Where(x => x.FieldName == "category4.category4libelle").FirstOrDefault();
                    if (mycolumn2 != null)
                    {

                        mycolumn2.Visible = this.TypeGroupe != "Saison";
                    }
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }




        }
        /// <summary>
        /// Prints the rows the grid currently shows, so grid-side sorting and filtering carry into
        /// the printout. obj picks the title: "0" stock, "1" non-valued, "2" preparatory, and any
        /// other code an empty base title. The code is also passed on to the print routine.
        /// </summary>
        [Command]
        public void Print(string obj)
        {
            try
            {
                string mytitre = "" ;

                // VisibleItems is cast to stock per item, so non-stock items become null entries
                // in the list.
                ObservableCollection<stock> mylist = new ObservableCollection<stock>(((IEnumerable<object>)grid_detail.VisibleItems).Select(x => x as stock).ToList());
                switch(obj)
                {
                    case "0":
                        mytitre = "Stock ";
                        break;
                    case "1":
                        mytitre = "Stock Non Valorisé ";
                        break;
                    case "2":
                        mytitre = "Stock Préparatoire ";
                        break;
                }
                // With grouping active, the group dimension and label are appended to the title. A
                // null SelectedGroupe here throws, and the message is shown below.
                if (TypeGroupe != null && TypeGroupe != "Tous") {
                    mytitre = mytitre + " " + this.TypeGroupe + " " + this.SelectedGroupe.libelle;
                }
                foreach (stock stk in mylist) {
                    var po = stk.stock2s;
                }

         
                mycalcul.PrintMystockctliste(mylist,mytitre, obj.ToString());
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }



        }
    }
}
