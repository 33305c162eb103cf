/*
 * Edits the size and colour variants (produit2 rows) of the single produit that the DevExpress
 * base class loads and saves as Entity. The variant matrix lives in data_set, where each
 * ExpandoObject is one colour row holding couleurid, couleur and couleurcode plus one boolean
 * entry per size id, and a Syncfusion grid shows it with one column per size. remplir_declinaisons
 * builds that matrix from stored variants, the add and delete commands change rows and columns in
 * memory, and SaveTaille writes it back in one transaction, taking each variant's order from its
 * column position. The grids arrive through GetObjectdeclinaisonsCommand and
 * Getgridproduit2Command, which must run before any command that reads them. Deletes are first
 * checked against nine detail tables, from detcdeviss to detctickets.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Core;
using Microsoft.EntityFrameworkCore;
using Syncfusion.UI.Xaml.Grid;
using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using Galvalia.Common;
using Galvalia.Views;
using EntityState = Microsoft.EntityFrameworkCore.EntityState;

namespace Galvalia.ViewModels
{
    /// <summary>
    /// The base class owns Entity and its unit of work. Variant rows are read and written outside
    /// that unit of work, through mycontext and short-lived departmentContext instances, so saving
    /// the product and saving its variants are separate operations.
    /// </summary>
    public class Produit2ViewModel : SingleObjectViewModel<Galvalia.Model.produit, long, IdepartmentContextUnitOfWork>
    {
        /// <summary>
        /// Created in the constructor and kept for the view model's lifetime. Lookups, usage checks
        /// and variant loads go through it. Queries run without AsNoTracking, in
        /// remplir_declinaisons and the delete methods, leave entities tracked here.
        /// </summary>
        private departmentContext mycontext;
        /// <summary>
        /// Lazily filled cache: null means the next read of LookUptailles queries the database
        /// again.
        /// </summary>
        private ObservableCollection<taille> _LookUptailles;
        /// <summary>
        /// Same lazy cache rule as _LookUptailles, for colours.
        /// </summary>
        private ObservableCollection<couleur> _LookUpcouleurs;
        /// <summary>
        /// Tells the first OnLoaded apart from later ones, so only reloads refresh the lookups.
        /// </summary>
        private bool _isloaded;
        private bool IsLocked;
        public Dispatcher Dispatcher;
        /// <summary>
        /// Set once by ExecuteGetObjectdeclinaisonsCommand. Its Columns decide which sizes exist
        /// and in what order SaveTaille numbers the variants, so the grid and data_set must agree.
        /// </summary>
        private SfDataGrid mygriddeclinaisons;
        private SfDataGrid gridproduit2;
        /// <summary>
        /// Read by verifdeleteproduittc, which checks whichever variant is current at the time of
        /// the call.
        /// </summary>
        private produit2 myCurrentItem;
        private int selectedIndex;
        private gamme1 selectedgamme1;
        private gamme2 selectedgamme2;
        private taille selectedtaille;
        private couleur selectedcouleur;

        public ObservableCollection<ExpandoObject> mycollection = new ObservableCollection<ExpandoObject>();

        public ObservableCollection<string> ListData = new ObservableCollection<string>();

        /// <summary>
        /// Holds the sizes last loaded by the Listdetgamme1 getter. addgamme1 reads this field
        /// directly and does not query again.
        /// </summary>
        private ObservableCollection<detgamme1> listdetgamme1 = new ObservableCollection<detgamme1>();
        /// <summary>
        /// Filled in place by the Selectedgamme2 setter, so a view bound to this collection
        /// instance sees the new sizes without a property change.
        /// </summary>
        private ObservableCollection<detgamme2> listdetgamme2 = new ObservableCollection<detgamme2>();
        /// <summary>
        /// Cached snapshot of the product's variants. The List_produit2 getter,
        /// remplir_declinaisons and SaveTaille overwrite it, and the usage checks, SaveTaille and
        /// Saveproduit2 read it, so those results depend on when it was last refreshed.
        /// </summary>
        private ObservableCollection<produit2> list_produit2 = new ObservableCollection<produit2>();
        private ObservableCollection<couleur> list_couleur = new ObservableCollection<couleur>();
        private ObservableCollection<taille> list_taille = new ObservableCollection<taille>();

        /// <summary>
        /// Resolved from the DevExpress service container on every access, not cached.
        /// </summary>
        protected IMessageBoxService MessageBoxService
        {
            get { return this.GetRequiredService<IMessageBoxService>(); }
        }

        /// <summary>
        /// ComboBoxItems_CurrentChanged uses this flag to skip the first currency change.
        /// </summary>
        public bool Loaded { get; set; }

        public int SelectedTabIndex { get; set; }

        public CollectionView comboBoxItems { get; set; }

        /// <summary>
        /// Use this factory rather than the protected constructor: ViewModelSource.Create builds
        /// the DevExpress POCO proxy that supplies property-change and service support. A null
        /// factory falls through to the default one in the constructor.
        /// </summary>
        public static Produit2ViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        {
            return ViewModelSource.Create(() => new Produit2ViewModel(unitOfWorkFactory));
        }

        public ObservableCollection<taille> LookUptailles
        {
            
            // Loads non-blocked sizes once, sorted by ordre and untracked. Later reads return the
            // same collection until OnLoaded or the setter replaces it.
            get
            {

                try
                {
                    if (_LookUptailles == null)
                    {
                        // AsNoTracking keeps these lookup rows out of mycontext's change tracker.
                        // The query runs when the ObservableCollection constructor enumerates it.
                        _LookUptailles = new ObservableCollection<taille>(mycontext.tailles.AsNoTracking().Where(x=>x.bloque==false).OrderBy(x=>x.ordre));
                    }
                   
                    return _LookUptailles;
                }
                catch (Exception ex)
                {
                }
                // Reached only when the query throws. Callers such as remplir_declinaisons then
                // fail on the null, and their own catch blocks swallow that error.
                return null;
            }
            set
            {
                // Reference check: assigning the same collection raises no notification.
                if (_LookUptailles == value)
                    return;
                _LookUptailles = value;
               
                this.RaisePropertyChanged(x => x.LookUptailles);
            }
        }
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void CopierGrid( object arg)
        {
            try
            {
                produit2cloneView myview = new produit2cloneView (Entity);
                // The handler is attached before ShowDialog, which blocks until the window closes,
                // so the rebuild runs on close.
                myview.Closed += (sender, e) =>
                {
                   remplir_declinaisons();
                };
                myview.ShowDialog();
              
            }
            catch (Exception ex)
            {
            }
        }

        public ObservableCollection<couleur> LookUpcouleurs
        {
            
            // Same lazy pattern as LookUptailles, but without sorting: non-blocked colours in
            // database order.
            get
            {

                try
                {
                    if (_LookUpcouleurs == null)
                    {
                        _LookUpcouleurs = new ObservableCollection<couleur>(mycontext.couleurs.AsNoTracking()
                            .Where(x => x.bloque == false));
                    }
                   
                    return _LookUpcouleurs;
                }
                catch (Exception ex)
                {
                }
                return null;
            }
            set
            {
                if (_LookUpcouleurs == value)
                    return;
                _LookUpcouleurs = value;
                this.RaisePropertyChanged(x => x.LookUpcouleurs);
            }
        }

        public   ObservableCollection<produit2> List_produit2
        {
            // Every read queries the database again and replaces the list_produit2 field. Reading
            // this property therefore also refreshes the snapshot used by the usage checks and by
            // Saveproduit2.
            get
            {
                if (Entity != null)
                {
                    // Rows pass through produit2.GetProduit2Info, are materialised with ToList,
                    // then are ordered in memory by ordree.
                    list_produit2 = new ObservableCollection<produit2>(
                    produit2.GetProduit2Info(this.mycontext.produit2s.AsNoTracking().Where(x => x.produitid == Entity.produitid)).ToList()
                    .OrderBy(x => x.ordree));

                }

                // With no Entity, the last cached list is returned unchanged.
                return list_produit2;
            }
            set
            {
                // Replaces the cache without comparing, and always notifies.
                list_produit2 = value;
                this.RaisePropertyChanged(x => x.List_produit2);
            }
        }

        /// <summary>
        /// The base class gets the unit of work factory, or the default one when none is passed,
        /// plus the selectors for the produits repository and the produitlibelle display name.
        /// </summary>
        protected Produit2ViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
            : base((unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory()), x => x.produits, x => x.produitlibelle)
        {
            // A separate context from the base class unit of work, used for every variant query in
            // this class.
            mycontext = new departmentContext();
            // The two grid commands take the Syncfusion grid as their parameter. The others wrap
            // the private handlers below.
            Getgridproduit2Command = new DelegateCommand<object>(ExecuteGetgridproduit2Command);
            GetObjectdeclinaisonsCommand = new DelegateCommand<object>(ExecuteGetObjectdeclinaisonsCommand);
            AddtailleCommand = new RelayCommand(addtaille);
            AddcouleurCommand = new RelayCommand(addcouleur);
            SaveTailleCommand = new RelayCommand(SaveTaille);
            Saveproduit2Command = new RelayCommand(Saveproduit2);
            Deleteproduit2Command = new RelayCommand(Deleteproduit2);
            DeleteAllproduit2Command = new RelayCommand(Deleteallproduit2);
            Addgamme1Command = new RelayCommand(addgamme1);
            DeleteRowCommand = new RelayCommand(DeleteRow);
            DeleteColsCommand = new RelayCommand(DeleteCols);
            ResetGridCommand = new RelayCommand(ResetGrid);


        }
        /// <summary>
        /// The first load only sets the flag, because the lookup getters load themselves on first
        /// read. Each later load reloads non-blocked colours and sizes and notifies, so entries
        /// changed in other tabs appear.
        /// </summary>
        public override void OnLoaded()
        {
            base.OnLoaded();
            try
            {
                if (!_isloaded)
                {
                    _isloaded = true;

                }
                else
                {

                    // Fields are set directly and notifications are raised by hand, bypassing the
                    // setters' reference check.
                    _LookUpcouleurs = new ObservableCollection<couleur>(mycontext.couleurs.AsNoTracking().Where(x => x.bloque == false));
                    this.RaisePropertyChanged(x => x.LookUpcouleurs);
                    _LookUptailles = new ObservableCollection<taille>(mycontext.tailles.AsNoTracking().Where(x => x.bloque == false));
                    this.RaisePropertyChanged(x => x.LookUptailles);


                }

              



            }
            catch (Exception ex)
            {
            }


        }
        #region Command

       /// <summary>
       /// The variant matrix: one ExpandoObject per colour. Keys are "couleurid", "couleur",
       /// "couleurcode" and one size id string per size, whose bool value means the variant exists.
       /// A row with couleurid 0 named "Standard" stands in until a real colour is added. The
       /// property raises no notification, so methods that replace it hand it to the grid through
       /// remplir_griddeclinaisons.
       /// </summary>
       public ObservableCollection<dynamic> data_set { get; set; }

        public ICommand ButtonCommand { get; set; }
        public ICommand AddtailleCommand { get; set; }
        public ICommand AddcouleurCommand { get; set; }

        public ObservableCollection<detgamme1> Listdetgamme1
        {
            // Re-queries the detail rows of the selected range on each read, ordered by ordree and
            // untracked. It also writes the listdetgamme1 field that addgamme1 later uses.
            get
            {
                try
                {
                    if (Selectedgamme1 != null)
                    {
                        listdetgamme1 = new ObservableCollection<detgamme1>(detgamme1.Getdetgamme1Info(mycontext.detgamme1s.Where(x => x.gamme1id == Selectedgamme1.gamme1id).AsNoTracking().OrderBy(x => x.ordree)));
                    }
                    else
                    {
                        // No range selected gives an empty collection, never null.
                        listdetgamme1 = new ObservableCollection<detgamme1>();
                    }

                    return listdetgamme1;
                }
                catch (Exception ex)
                {
                }
                // null only after a query failure.
                return null;
            }
            set
            {
                listdetgamme1 = value;
                this.RaisePropertyChanged(x => x.Listdetgamme1);
            }
        }


        private void LoadSelectedApplicationRights(IDictionary<string, object> obj)
        {

        }
        public ObservableCollection<object> SelectedApplications { get; set; }
        public ICommand LoadSelectedAppRightsCommand { get; private set; }

        public ICommand ResetGridCommand { get; private set; }

        public ICommand ViewLoadedCommand { get; private set; }
        #endregion





        /// <summary>
        /// arg is a string key. gamme1, taille and couleur open their collection views as tabs
        /// through DevAVDbViewModel.DefaultMenu. gamme2, detgamme1 and detgamme2 open a new-entity
        /// document. Any other value, or a non-string, does nothing.
        /// </summary>
        public void CreateDocument(object arg)
        {

            try
            {
                switch (arg as string)
                {
                    case "gamme1":
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new LorraFen.Views.gamme1CollectionView(), "GammeTaille", "gamme1CollectionView"));
                        break;
                    case "gamme2":
                        DocumentManagerService.ShowNewEntityDocument<gamme2>(this, null);
                        break;
                    case "detgamme1":
                        DocumentManagerService.ShowNewEntityDocument<detgamme1>(this, null);
                        break;
                    case "detgamme2":
                        DocumentManagerService.ShowNewEntityDocument<detgamme2>(this, null);
                        break;
                    case "taille":
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new LorraFen.Views.tailleCollectionView(), "Tailles", "tailleCollectionView"));
                        break;

                    case "couleur":
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new LorraFen.Views.couleurCollectionView(), "Couleurs", "couleurCollectionView"));
                        break;
                }

            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Opens the existing entity named by Mymodel with key Myid. Keys are int for every case.
        /// An unknown model name opens nothing.
        /// </summary>
        public void EditDocument(object arg)
        {
            try
            {
                if (arg == null) return;
                // When arg is not a FindCommandParameters, args is null and the next line throws;
                // the catch below swallows it.
                var args = arg as FindCommandParametersConverter.FindCommandParameters;
                // An id of 0 means nothing is selected, so no document opens.
                if (args.Myid == 0) return;
                switch (args.Mymodel)
                {
                    case "groupe":
                        DocumentManagerService.ShowExistingEntityDocument<groupe, int>(this, args.Myid);
                        break;
                    case "famille":
                        DocumentManagerService.ShowExistingEntityDocument<famille, int>(this, args.Myid);
                        break;
                    case "sousfamille":
                        DocumentManagerService.ShowExistingEntityDocument<sousfamille, int>(this, args.Myid);
                        break;
                    case "category":
                        DocumentManagerService.ShowExistingEntityDocument<category, int>(this, args.Myid);
                        break;
                    case "category2":
                        DocumentManagerService.ShowExistingEntityDocument<category2, int>(this, args.Myid);
                        break;
                    case "category3":
                        DocumentManagerService.ShowExistingEntityDocument<category3, int>(this, args.Myid);
                        break;
                    case "category4":
                        DocumentManagerService.ShowExistingEntityDocument<category4, int>(this, args.Myid);
                        break;

                    case "unite":
                        DocumentManagerService.ShowExistingEntityDocument<unite, int>(this, args.Myid);
                        break;
                    case "fournisseur":
                        DocumentManagerService.ShowExistingEntityDocument<fournisseur, int>(this, args.Myid);
                        break;
                }

            }
            catch (Exception ex)
            {
            }
        }

        public ICommand Getgridproduit2Command { get; private set; }

        public ICommand GetObjectCommand { get; private set; }
        public ICommand GetObjectdeclinaisonsCommand { get; private set; }
        public ICommand SaveTailleCommand { get; private set; }
        public ICommand Saveproduit2Command { get; private set; }
        public ICommand Deleteproduit2Command { get; private set; }
        public ICommand DeleteAllproduit2Command { get; private set; }
        public ICommand Addgamme1Command { get; private set; }
        public ICommand Addgamme2Command { get; private set; }
        public ICommand CocherRowCommand { get; private set; }
        public ICommand CocherColsCommand { get; private set; }
        public ICommand DecocherRowCommand { get; private set; }
        public ICommand DecocherColsCommand { get; private set; }
        public ICommand DeleteRowCommand { get; private set; }
        public ICommand DeleteColsCommand { get; private set; }


        /// <summary>
        /// The first currency change only sets Loaded. Each later one shows the current item's text
        /// in a message box.
        /// </summary>
        private void ComboBoxItems_CurrentChanged(object sender, EventArgs e)
        {
            if (Loaded)
            {
                MessageBox.Show(((CollectionView)sender).CurrentItem.ToString());
            }
            Loaded = true;
          
        }

        /// <summary>
        /// Removes the selected colour row from the matrix after confirmation, unless that colour's
        /// variants appear in a detail table. Nothing reaches the database here: SaveTaille later
        /// deletes the variants of colours missing from data_set.
        /// </summary>
        private void DeleteRow(object myvals)
        {
            try
            {
                if (DXMessageBox.Show(Galvalia.Localization.ViewResources.Confirmation_Caption, Galvalia.Localization.ViewResources.Confirmation_Delete_row,
                      MessageBoxButton.YesNo) == MessageBoxResult.Yes)

                {
                    // SelectedIndex is -1 when no row is selected, so nothing is removed.
                    if (mygriddeclinaisons.SelectedIndex >= 0)
                    {
                        try
                        {
                            // Reads couleurid from the row dictionary. If the key is missing,
                            // FirstOrDefault gives a default pair with a null Value,
                            // Convert.ToInt32(null) gives 0, and a colour id of 0 matches no
                            // cached variant, so the check returns false.
                            var zuserA =(mygriddeclinaisons.SelectedItem as IDictionary<String, object>).Where(x => x.Key == "couleurid").FirstOrDefault();
                              // If this check throws, the inner catch swallows it and the row is
                              // still removed.
                              if(verifdeleteproduitcouleur(Convert.ToInt32(zuserA.Value))==true)
                            {
                                DXMessageBox.Show("Suppression Impossible Couleur déja utilisé");
                                return;
                            }
                        }
                        catch (Exception ex)
                        {
                        }
                        // The selected item is removed by reference, so sorting or filtering the
                        // grid view does not change which row is removed.
                        data_set.Remove(mygriddeclinaisons.SelectedItem);
                    }
                }

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Deletes the key mycolss from every row, in place, then refills data_set as a new
        /// collection with the same row objects.
        /// </summary>
        private void deletetaille(string mycolss)
        {
            try
            {
                ObservableCollection<IDictionary<string, object>> mycoll = new ObservableCollection<IDictionary<string, object>>();

                foreach (ExpandoObject item in data_set)
                {
                    IDictionary<string, object> x = item;
                    x.Remove(mycolss);
                    mycoll.Add(x);
                }
                data_set = new ObservableCollection<dynamic>();
                foreach (IDictionary<string, object> item in mycoll)
                {
                    data_set.Add(item as ExpandoObject);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Sets the cell mycolss to myvalss in every row, adding the key where missing, then
        /// refills data_set as a new collection with the same rows.
        /// </summary>
        private void decochertaille(string mycolss, bool myvalss)
        {
            try
            {
                ObservableCollection<IDictionary<string, object>> mycoll = new ObservableCollection<IDictionary<string, object>>();

                foreach (ExpandoObject item in data_set)
                {
                    IDictionary<string, object> x = item;
                    x[mycolss] = myvalss;
                    mycoll.Add(x);
                }
                data_set = new ObservableCollection<dynamic>();
                foreach (IDictionary<string, object> item in mycoll)
                {
                    data_set.Add(item as ExpandoObject);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Sets every size cell of one row to valtaille, leaving the three colour keys alone. The
        /// dictionary is changed in place, so the caller's row carries the change.
        /// </summary>
        private void Updatetaille(ExpandoObject expando, bool valtaille)
        {
            try
            {
                IDictionary<string, object> _item = expando;
                List<string> mytotalCol = new List<string>();
                // Keys are first copied into a list so the row is not changed while its keys are
                // being enumerated.
                foreach (string key in _item.Keys)
                {
                    if (key != "couleurid" && key != "couleur" && key != "couleurcode")
                        mytotalCol.Add(key);
                }
                foreach (var item in mytotalCol)
                {
                    _item[item] = valtaille;

                }
                expando = _item as ExpandoObject;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Sets the key valss to true on obj and, by recursion, on every ExpandoObject nested
        /// inside it, changing them in place.
        /// </summary>
        public static ExpandoObject DoWork(ExpandoObject obj, string valss)
        {
            dynamic x = obj;
            try
            {
                ((IDictionary<string, object>)x)[valss] = true;
                foreach (var child in x)
                {
                    if (child.Value is ExpandoObject)
                    {
                        DoWork(child.Value, valss);
                    }
                }
            }
            catch (Exception ex)
            {
            }
            if (obj.Any(c => c.Key == "price"))
            {
                // we have price prop here.

                x.price = 354.11;
            }
            ExpandoObject publisher = (ExpandoObject)x;

          
            return publisher;
        }

        /// <summary>
        /// Removes the current size column after confirmation, unless variants of that size appear
        /// in a detail table. The colour columns are never removed here.
        /// </summary>
        private void DeleteCols(object myvals)
        {
            try
            {

                if (mygriddeclinaisons.CurrentColumn != null)
                {
                    // The mapping name of a size column is the size id as a string, for example
                    // "12".
                    string mynomcol = mygriddeclinaisons.CurrentColumn.MappingName;
                    if (mynomcol != "couleurid" && mynomcol != "couleur" && mynomcol != "couleurcode")
                    {
                        if (DXMessageBox.Show("Confirmation", Galvalia.Localization.ViewResources.Confirmation_Delete_column,

                   MessageBoxButton.YesNo) == MessageBoxResult.No)

                            return;


                        // Convert.ToInt32 throws for a non-numeric mapping name; the outer catch
                        // swallows it and the column stays.
                        if (verifdeleteproduit2(Convert.ToInt32(mynomcol)) == true)
                        {
                            DXMessageBox.Show("Suppression Impossible Taille déja utilisé");
                            return;
                        }
                       
                        // Only the grid column goes. Every row keeps the size key, and SaveTaille
                        // deletes stored variants whose key has no column left.
                        GridColumn colonne = mygriddeclinaisons.Columns[mynomcol];
                        mygriddeclinaisons.Columns.Remove(colonne);
                        // data_set is created as ObservableCollection<dynamic>, which at run time
                        // is ObservableCollection<object>, so the cast succeeds while the grid
                        // still shows that collection.
                        data_set = (ObservableCollection<object>)mygriddeclinaisons.ItemsSource;
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// After confirmation, drops all unsaved matrix edits and rebuilds the matrix from the
        /// stored variants. Nothing happens while data_set is still null.
        /// </summary>
        private void ResetGrid(object myvals)
        {
            try
            {
                if (MessageBoxService.ShowMessage("Voulez Vous réinitialiser les déclinaisons ?", Galvalia.Localization.ViewResources.Confirmation_Caption,   MessageButton.YesNo) == MessageResult.Yes)
                {
                    if (data_set != null)
                    {
                        data_set.Clear();
                        // remplir_declinaisons replaces data_set anyway; clearing first empties
                        // the grid rows straight away.
                        remplir_declinaisons(); 
                    }
                }
                   
               
            }
            catch (Exception ex)
            {
            }
        }

        #region Methods
        protected override void OnInitializeInRuntime()
        {
            base.OnInitializeInRuntime();
        }
        protected override void OnBeforeEntitySaved(long primaryKey, Galvalia.Model.produit entity, bool isNewEntity)
        {
            base.OnBeforeEntitySaved(primaryKey, entity, isNewEntity);
        }
        /// <summary>
        /// Stores the variant list grid on every call, then raises List_produit2, whose getter
        /// re-queries.
        /// </summary>
        private void ExecuteGetgridproduit2Command(object obj)
        {
            if (obj != null)
            {
                gridproduit2 = obj as SfDataGrid;
                remplir_gridproduit2();
            }
        }
        private void ExecuteGetObjectdeclinaisonsCommand(object obj)
        {
            // Only the first grid is kept, so repeated Loaded events do not rebuild the matrix
            // again.
            if (obj != null && mygriddeclinaisons == null)
            {
                mygriddeclinaisons = obj as SfDataGrid;
                remplir_declinaisons();
            }
        }

        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);
        }


        #region Grids


        #endregion

        /// <summary>
        /// Active ranges for the combo box, built through the DevExpress lookup helper and filtered
        /// to bloque false.
        /// </summary>
        public DevExpress.Mvvm.ViewModel.IEntitiesViewModel<Model.gamme1> LookUpgamme1s { get { return GetLookUpEntitiesViewModel((Produit2ViewModel x) => x.LookUpgamme1s, x => x.gamme1s, query => query.Where(x => x.bloque.Equals(false))); } }


        public DevExpress.Mvvm.ViewModel.IEntitiesViewModel<Model.gamme2> LookUpgamme2s { get { return GetLookUpEntitiesViewModel((Produit2ViewModel x) => x.LookUpgamme2s, x => x.gamme2s, query => query.Where(x => x.bloque.Equals(false))); } }

        public produit2 MyCurrentItem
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

        public gamme1 Selectedgamme1
        {
            get { return selectedgamme1; }
            // Changing the range notifies Listdetgamme1 first, then addgamme1 builds the
            // "Standard" row from listdetgamme1. That field holds the sizes only once the
            // Listdetgamme1 getter has run for the new range, so this order matters.
            set
            {
                if (selectedgamme1 == value)
                    return;
                selectedgamme1 = value;
                this.RaisePropertyChanged(x => x.Selectedgamme1);
                this.RaisePropertyChanged(x => x.Listdetgamme1);
                addgamme1(null);
            }
        }

        public gamme2 Selectedgamme2
        {
            get { return selectedgamme2; }
            // The sizes of the chosen range are copied into listdetgamme2 through the base unit of
            // work; a null range empties it.
            set
            {
                if (selectedgamme2 == value)
                    return;
                selectedgamme2 = value;
                this.RaisePropertyChanged(x => x.Selectedgamme2);
                try
                {
                    if (selectedgamme2 == null)
                    {
                        listdetgamme2.Clear();
                    }
                    else
                    {
                        listdetgamme2.Clear();
                        foreach (var item in UnitOfWork.detgamme2s.Where(x => x.gamme2id.Equals(selectedgamme2.gamme2id)))
                        {
                            listdetgamme2.Add(item);
                        }
                    }
                }
                catch (Exception ex)
                {
                }
            }
        }

        public taille Selectedtaille
        {
            get { return selectedtaille; }
            set
            {
                if (selectedtaille == value)
                    return;
                selectedtaille = value;
                this.RaisePropertyChanged(x => x.Selectedtaille);
            }
        }

        public couleur Selectedcouleur
        {
            get { return selectedcouleur; }
            set
            {
                if (selectedcouleur == value)
                    return;
                selectedcouleur = value;
                this.RaisePropertyChanged(x => x.Selectedcouleur);
            }
        }

        /// <summary>
        /// Asks the bound view to re-read List_produit2, which reloads the variants from the
        /// database.
        /// </summary>
        private void remplir_gridproduit2()
        {
            try
            {
                this.RaisePropertyChanged(x => x.List_produit2);

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Hands data_set to the declinaisons grid and relabels its columns. Size columns get their
        /// taillelibelle as header and the MyCellTemplate cell template; colour columns get fixed
        /// headers.
        /// </summary>
        private void remplir_griddeclinaisons()
        {
            try
            {
                // View is null before the grid has a source.
                if (mygriddeclinaisons.View != null)
                    mygriddeclinaisons.View.Refresh();


                // With more than one row, the first row whose couleurid equals 0 is removed.
                // Example: rows "Standard" and one real colour become the real colour alone. A
                // lone "Standard" row is kept.
                if (data_set.Count > 1)
                {
                    ExpandoObject myrows = null;
                    foreach (IDictionary<string, object> item1 in data_set)
                    {
                        bool dd = item1.Contains(new KeyValuePair<string, object>("couleurid", 0));
                        if (dd == true)
                        {
                            myrows = item1 as ExpandoObject;
                            break;

                        }
                    }
                    if (myrows != null)
                        data_set.Remove(myrows);
                }

                // Assigning the current data_set here is the step that shows a freshly built
                // collection in the grid.
                mygriddeclinaisons.ItemsSource = data_set;
              
                // FindResource throws when the resource is missing, which the outer catch swallows
                // before any header is set.
                DataTemplate datat = Application.Current.FindResource("MyCellTemplate") as DataTemplate;
                // Not run here: each Where(...).FirstOrDefault below sends its own query, one per
                // size column.
                var query = (from p in mycontext.tailles select p);
                foreach (GridColumn item in mygriddeclinaisons.Columns)
                {
                    int idtaille = 0;
                    if (item.MappingName != "couleurid" && item.MappingName != "couleur" && item.MappingName != "couleurcode")
                    {
                        try
                        {
                            // A non-numeric mapping name leaves idtaille at 0 and the column
                            // unlabelled.
                            idtaille = Convert.ToInt32(item.MappingName);
                        }
                        catch (Exception ex)
                        {
                        }
                        if ((idtaille > 0))
                        {
                            var resultat = query.Where(p => p.tailleid.Equals(idtaille)).FirstOrDefault();
                            // A size id with no row in tailles keeps its default header and
                            // template.
                            if (resultat != null)
                            {
                                item.HeaderText = resultat.taillelibelle;
                                item.CellTemplate = datat;
                            }
                        }
                    }
                    else
                    {
                        // couleurcode gets an empty header and couleur carries the combined row
                        // and column title.
                        if (item.MappingName == "couleurcode")
                        {
                            item.HeaderText = "";
                        }
                        if (item.MappingName == "couleur")
                        {
                            item.HeaderText = "Couleur/taille";
                        }

                    }

                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Builds the matrix when a range is chosen, for a product that has no stored variants yet.
        /// It makes a single "Standard" row (couleurid 0) with every size of the range checked.
        /// Example: a range with sizes 3, 5 and 7 gives keys "3", "5" and "7", all true.
        /// </summary>
        private void addgamme1(object myvals)
        {
            try
            {
                if (data_set == null)
                    data_set = new ObservableCollection<dynamic>();
                // Clearing the range only redraws the current matrix.
                if (selectedgamme1 == null)
                {
                    remplir_griddeclinaisons();
                    return;
                }
                // Any stored variant for this product stops the range from overwriting the matrix.
                var myrows1 = (from p in mycontext.produit2s.AsNoTracking() select p).
                   Where(x => x.produitid == Entity.produitid).FirstOrDefault();
                if (myrows1 != null) return;
                // When the matrix already has rows, both branches build the same row, but the
                // second starts from a new collection, so earlier rows are dropped.
                if (data_set.Count == 0)
                {
                    IDictionary<string, object> expoo = new ExpandoObject();
                    expoo["couleurid"] = 0;
                    expoo["couleurcode"] = 0;
                    expoo["couleur"] = "Standard";
                    foreach (var item in listdetgamme1)
                    {
                        expoo[item.tailleid.ToString()] = true;
                    }
                    data_set.Add(expoo as ExpandoObject);
                }
                else
                {
                    data_set = new ObservableCollection<dynamic>();
                    IDictionary<string, object> expoo = new ExpandoObject();
                    expoo["couleurid"] = 0;
                    expoo["couleurcode"] = 0;
                    expoo["couleur"] = "Standard";
                    foreach (var item in listdetgamme1)
                    {
                        expoo[item.tailleid.ToString()] = true;
                    }
                    data_set.Add(expoo as ExpandoObject);
                }
                remplir_griddeclinaisons();
            }
            catch (Exception ex)
            {
            }
        }

      

        /// <summary>
        /// Adds the selected size as a column checked for every colour. With no rows yet, it
        /// creates the "Standard" row holding just that size.
        /// </summary>
        private void addtaille(object myvals)
        {
            try
            {
                // Nothing happens without a selected size.
                if (selectedtaille == null) return;
                if (data_set == null)
                    data_set = new ObservableCollection<dynamic>();
                if (data_set.Count == 0)
                {
                    IDictionary<string, object> expoo = new ExpandoObject();
                    expoo["couleurid"] = 0;
                    expoo["couleurcode"] =0;
                    expoo["couleur"] = "Standard";
                    expoo[selectedtaille.tailleid.ToString()] = true;
                    data_set.Add(expoo as ExpandoObject);
                }
                else
                {
                    // Columns[...] returning null means the size is not in the grid yet; an
                    // existing size is left as is. This branch needs mygriddeclinaisons to be set.
                    if(mygriddeclinaisons.Columns[selectedtaille.tailleid.ToString()]==null)
                    {
                        ObservableCollection<IDictionary<string, object>> lignes = new ObservableCollection<IDictionary<string, object>>();
                        foreach (ExpandoObject itemd in data_set)
                        {
                           
                            IDictionary<string, object> x = itemd;
                          
                            lignes.Add(x);
                        }
                        // The same row objects move into a new collection, each gaining the size
                        // key set to true, and remplir_griddeclinaisons gives the new collection
                        // to the grid.
                        data_set = new ObservableCollection<dynamic>();
                        foreach (IDictionary<string, object> itemd in lignes)

                        {
                            itemd[selectedtaille.tailleid.ToString()] = true;
                            data_set.Add(itemd as ExpandoObject);
                        }
                    }
                }
                remplir_griddeclinaisons();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Adds one row for a colour, checked in every size the first row has. A couleur passed as
        /// the command parameter replaces the selected colour directly, with no property change
        /// raised.
        /// </summary>
        private void addcouleur(object myvals)
        {
            try
            {
                if (myvals != null && myvals is Galvalia.Model.couleur)
                 selectedcouleur = (myvals as Galvalia.Model.couleur);
                if (selectedcouleur == null) return;

             
             if (data_set == null)
                    data_set = new ObservableCollection<dynamic>();
                // The first row of an empty matrix holds only the colour keys and no sizes; sizes
                // come later through addtaille or a range.
                if (data_set.Count == 0)
                {
                    IDictionary<string, object> expoo = new ExpandoObject();
                    expoo["couleurid"] = selectedcouleur .couleurid;
                    expoo["couleur"] = selectedcouleur.couleurlibelle;
                    expoo["couleurcode"] = selectedcouleur.couleurcode;
                    data_set.Add(expoo as ExpandoObject);
                }
                else
                {
                  // Duplicates are checked against the grid source through dynamic member access,
                  // so a colour already shown is not added twice. With no grid source, the check
                  // is skipped.
                  var mytable = mygriddeclinaisons.ItemsSource as ObservableCollection<dynamic>;
                    if (mytable == null || mytable.Where(x => x.couleurid == selectedcouleur.couleurid).FirstOrDefault() == null)
                    {
                        // data_set[0] gives the size keys. Each new cell is true whatever the
                        // first row holds; for example a first row with "3" true and "5" false
                        // still gives "3" and "5" true here.
                        IDictionary<string, object> holder = data_set[0] as IDictionary<string, object>;
                        IDictionary<string, object> ligne = new ExpandoObject();
                        ligne["couleurid"] = selectedcouleur.couleurid;
                        ligne["couleur"] = selectedcouleur.couleurlibelle;
                        ligne["couleurcode"] = selectedcouleur.couleurcode;
                        var keys = holder.Keys.ToList();
                        foreach (var key in keys)
                        {
                            if (key != "couleurid" && key != "couleur" && key != "couleurcode")
                                ligne[key] = true;
                        }
                        data_set.Add(ligne as ExpandoObject);
                    }
                }
                remplir_griddeclinaisons();
            }
            catch (Exception ex)
            {
            }
        }
        #endregion

        #region Command
        /// <summary>
        /// Writes the matrix to produit2 in one transaction. Checked cells without a stored variant
        /// are created, stored variants whose cell is unchecked or whose column is gone are
        /// deleted, kept variants are renumbered, and colours dropped from the matrix lose all
        /// their variants. The product is then flagged as having variants and the list is reloaded.
        /// </summary>
        public void SaveTaille(object arr)
        {
         
            try
            {
                if (DXMessageBox.Show(Galvalia.Localization.ViewResources.Confirmation_Caption, Galvalia.Localization.ViewResources.Confirmation_Save,
                      MessageBoxButton.YesNo) == MessageBoxResult.Yes)

                {
                    // A product with no variants yet, but already used in a detail line without a
                    // variant id, cannot gain variants; verifisnotdeclinaison shows the reason.
                    if (verifisnotdeclinaison() == true)
                        return;
                    // Deferred query over the list_produit2 snapshot taken now: the colours that
                    // had variants when the list was last loaded. It runs only in the removal loop
                    // below.
                    var myliste = list_produit2.Select(p => p.couleurid).Distinct();
                  
                    List<int> mycolId = new List<int>(); 
                    int myordre = 0;
                    using (departmentContext mydata = new departmentContext())
                    {
                        try
                        {

                            // Begun before any change, so all three SaveChanges calls below commit
                            // or roll back together.
                            mydata.Database.BeginTransaction();
                            var myordre2 = 0;
                            foreach (var item in data_set)
                            {
                                var ch = item as ExpandoObject;
                                {
                                    var colexpando = ch as IDictionary<string, object>;
                                    // The unboxing cast needs couleurid stored as an int, as every
                                    // row builder here writes it. Any other type throws, and the
                                    // whole save rolls back.
                                    int colid = (int)(colexpando["couleurid"]);
                                    mycolId.Add(colid);
                                    // myordre2 holds the last order given in the previous row, so
                                    // each colour's numbers follow on from the one before.
                                    myordre2 = myordre;
                                    foreach (var entry in colexpando)
                                    {
                                        if (entry.Key != "couleur" && entry.Key != "couleurid" && entry.Key != "couleurcode")
                                        {
                                            // Every key other than the three colour keys must be a
                                            // numeric size id, or Convert throws and the save
                                            // rolls back.
                                            int tailleid = Convert.ToInt32(entry.Key);
                                            // Looked up in the database through mydata, not in the
                                            // cached list, so variants added by another screen are
                                            // seen.
                                            var myrows1 = mydata.produit2s.Where(x => x.produitid == Entity.produitid && x.couleurid.Equals(colid) && x.tailleid.Equals(tailleid)).FirstOrDefault();
                                            if (myrows1 == null)
                                            {
                                                // A new variant is created only when its size column
                                                // still exists and its cell is checked.
                                                if (mygriddeclinaisons.Columns.Where(x => x.MappingName == entry.Key).FirstOrDefault() != null && Convert.ToBoolean(entry.Value))
                                                {
                                                    // Example: the first row has myordre2 = 0, and a
                                                    // size column at index 4 gives 4 - 2 + 0 = 2. If
                                                    // that row's last order is 5, the same column in the
                                                    // next row gives 7.
                                                    myordre = mygriddeclinaisons.Columns.IndexOf(mygriddeclinaisons.Columns[entry.Key]) - 2 + myordre2;
                                                    // PadLeft gives at least three digits: order 2
                                                    // becomes "002", so code P10 gives "P10002". Order
                                                    // 1234 stays "1234".
                                                    var produit2code = Entity.produitcode+myordre.ToString().PadLeft(3, '0');
                                                    mydata.produit2s.Add(new produit2 { couleurid = colid, tailleid = tailleid, produitid = Entity.produitid, produit2code = produit2code, ordree = myordre });
                                                }
                                            }
                                            else
                                            {
                                                // An existing variant whose size column was removed
                                                // from the grid, or whose cell is unchecked, is deleted.
                                                // The loop then moves to the next size without
                                                // recalculating its order.
                                                if(mygriddeclinaisons.Columns.Where(x => x.MappingName == entry.Key).FirstOrDefault()==null || !Convert.ToBoolean(entry.Value))
                                                {
                                                    mydata.produit2s.Remove( myrows1);
                                                    continue;
                                                }

                                                // A kept variant gets the order and code of its
                                                // current column position, so moving a column
                                                // renumbers it.
                                                myordre = mygriddeclinaisons.Columns.IndexOf(mygriddeclinaisons.Columns[entry.Key]) - 2 + myordre2;
                                                myrows1.ordree = myordre;
                                                myrows1.produit2code= Entity.produitcode + myordre.ToString().PadLeft(3, '0');
                                                mydata.produit2s.Attach(myrows1);
                                                mydata.Entry(myrows1).State = EntityState.Modified;
                                            }
                                        }
                                    }
                                }
                            }
                            // Saving here first means the colour query below reads the rows as
                            // they stand after the cell changes.
                            mydata.SaveChanges();
                            // Example: colours 1 and 2 had variants and the matrix now has only
                            // colour 1's row, so every variant of colour 2 is removed.
                            foreach (var item in myliste)
                            {
                                if (!mycolId.Contains(item))
                                {
                                    var mywhere = mydata.produit2s.Where(x => x.produitid == Entity.produitid && x.couleurid == item);
                                    mydata.produit2s.RemoveRange(mywhere);
                                }
                            }
                            mydata.SaveChanges();
                            // The product is flagged the first time its variants are saved,
                            // through mydata, inside the same transaction.
                            if (Entity.declinaison == false)
                            {
                                Entity.declinaison = true ;
                                mydata.produits.Attach(Entity);
                                mydata.Entry(Entity).State = EntityState.Modified;
                            }
                            mydata.SaveChanges();
                            mydata.Database.CommitTransaction();
                            // Reloaded after commit from mydata, untracked and ordered by ordree.
                            // Selecting tab 1 then brings the variant list into view.
                            // SelectedTabIndex is a plain auto-property, so its notification is
                            // raised by hand.
                            list_produit2 = new ObservableCollection<produit2>(
                          mydata.produit2s.AsNoTracking().Where(x => x.produitid.Equals(Entity.produitid)).OrderBy(x => x.ordree));
                            this.RaisePropertyChanged(x => x.List_produit2);
                            SelectedTabIndex = 1;
                            this.RaisePropertyChanged(x => x.SelectedTabIndex);
                        
                        }
                        catch (Exception ex)
                        {
                            // Any error inside the transaction rolls back all three saves and
                            // shows its message. Errors before the context is opened reach the
                            // outer catch.
                            mydata.Database.RollbackTransaction();
                            DXMessageBox.Show(ex.Message);
                        }
                    }
                }
            }
           catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Older matrix save that keeps a separate order for each colour row and matches stored
        /// variants against the cached list_produit2, not the database.
        /// </summary>
        public void SaveTaille22(object arr)
        {
            try
            {
                if (DXMessageBox.Show(Galvalia.Localization.ViewResources.Confirmation_Caption, Galvalia.Localization.ViewResources.Confirmation_Save,
                      MessageBoxButton.YesNo) == MessageBoxResult.Yes)

                {

                    var myliste = list_produit2.Select(p => p.couleurid).Distinct();
                    List<int> mycolId = new List<int>();
                    int myordre = 0;
                    using (departmentContext mydata = new departmentContext())
                    {
                        try
                        {

                            foreach (var item in data_set)
                            {

                                var ch = item as ExpandoObject;
                                {
                                    var colexpando = ch as IDictionary<string, object>;

                                    int colid = (int)(colexpando["couleurid"]);
                                    mycolId.Add(colid);
                                    myordre = 0;
                                    foreach (var entry in colexpando)
                                    {

                                        if (entry.Key != "couleur" && entry.Key != "couleurid" && entry.Key != "couleurcode")
                                        {
                                            var mygridColumnElements = Syncfusion.UI.Xaml.Grid.Helpers.GridHelper.GetVisualContainer(mygriddeclinaisons);

                                            // Order is the column index minus 1, counted afresh in
                                            // each row.
                                            myordre = mygriddeclinaisons.Columns.IndexOf(mygriddeclinaisons.Columns[entry.Key]) - 1;
                                            int tailleid = Convert.ToInt32(entry.Key);
                                            var myrows1 =list_produit2.Where(x => x.couleurid.Equals(colid) && x.tailleid.Equals(tailleid)).FirstOrDefault();
                                            if (myrows1 == null)
                                            {
                                                // Code is the plain concatenation of product code,
                                                // colour id and size id: code "A", colour 4 and size
                                                // 12 give "A412".
                                                mydata.produit2s.Add(new produit2 { couleurid = colid, tailleid = tailleid, produitid = Entity.produitid, produit2code = Entity.produitcode + colid + tailleid, ordree = myordre });
                                            }
                                            else
                                            {
                                                if(mygriddeclinaisons.Columns.Where(x => x.MappingName == entry.Key).FirstOrDefault()==null)
                                                {
                                                    mydata.produit2s.Remove(myrows1);
                                                    continue;
                                                }
                                                myrows1.ordree = myordre;
                                                mydata.produit2s.Attach(myrows1);
                                                mydata.Entry(myrows1).State = EntityState.Modified;
                                            }
                                        }
                                    }
                                }
                            }

                            foreach (var item in myliste)
                            {

                                if (!mycolId.Contains(item))
                                {
                                    var mywhere = list_produit2.Where(x => x.couleurid == item);
                                    mydata.produit2s.RemoveRange(mywhere);
                                }
                            }

                            mydata.Database.BeginTransaction();
                            if (Entity.declinaison == false)
                            {
                                Entity.declinaison = true ;
                                mydata.produits.Attach(Entity);
                                mydata.Entry(Entity).State = EntityState.Modified;
                            }


                            mydata.SaveChanges();
                            mydata.Database.CommitTransaction();

                            // remplir les datas
                            list_produit2 = new ObservableCollection<produit2>(
                            mydata.produit2s.Where(x => x.produitid.Equals(Entity.produitid)));
                            this.RaisePropertyChanged(x => x.List_produit2);
                            SelectedTabIndex = 1;
                            this.RaisePropertyChanged(x => x.SelectedTabIndex);
                        }
                        catch (Exception ex)
                        {
                            mydata.Database.RollbackTransaction();
                            DXMessageBox.Show(ex.Message);
                        }
                    }
                }
            }
           catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }



        /// <summary>
        /// Rebuilds data_set from the product's stored variants, one row per colour. Sizes and
        /// colours are taken in order of first appearance when variants are sorted by ordree, so
        /// the grid columns follow the saved order. New or missing products are skipped.
        /// </summary>
        public void remplir_declinaisons()
        {
            try
            {
                // Entity is null before the base class loads it, and a new product has no id to
                // query by.
                if (Entity == null)
                {
                  
                    return;
                }
                if (IsNew())
                {
                    return;
                }
                data_set = new ObservableCollection<dynamic>();
                // This query is tracked by mycontext, unlike the other reads.
                list_produit2 = new ObservableCollection<produit2>(
                  (from p in mycontext.produit2s  
                   select p).Where(x => x.produitid.Equals(Entity.produitid)));

               
                if (list_produit2 != null)
                {
                   
                
                    if (list_produit2.Any())
                {
                    List<int> myCoulLs = new List<int>();
                    List<int> mytailleLs = new List<int>();
                    {
                        // Example: variants (colour 1, size 3, ordree 1), (1, 5, 2) and (2, 3, 3)
                        // give sizes [3, 5] and colours [1, 2].
                        foreach (var item in list_produit2.OrderBy(p => p.ordree))
                        {
                            if (!mytailleLs.Contains(item.tailleid))
                                mytailleLs.Add(item.tailleid);
                            if (!myCoulLs.Contains(item.couleurid))
                                myCoulLs.Add(item.couleurid);
                        }
                    }
                    // Lookups hold only non-blocked rows, so a blocked colour's name and code are
                    // not found here.
                    var lookupcouleurs = LookUpcouleurs.ToDictionary(s => s.couleurid, s => s.couleurlibelle);
                          var lookuptailles = LookUptailles.ToDictionary(s => s.tailleid, s => s.taillelibelle);
                            var lookuptcouleurs = LookUpcouleurs.ToDictionary(s => s.couleurid, s => s.couleurcode);
                    
                      
                        foreach (var uu in myCoulLs)
                    {
                       
                            IDictionary<string, object> expo = new ExpandoObject();
                            expo["couleurid"] = uu;
                        if (lookupcouleurs.ContainsKey(uu))
                            {
                                expo["couleur"] = lookupcouleurs[uu];

                        }
                        else
                        {
                            // A colour missing from the lookup is labelled "inconnu" and gets no
                            // couleurcode key at all.
                            expo["couleur"] = "inconnu";
                        }
                        if (lookuptcouleurs.ContainsKey(uu))
                        {
                            expo["couleurcode"] = lookuptcouleurs[uu];
                        }
                        foreach (var tt in mytailleLs)
                        {
                        
                            // Continuing the example: colour 1 gets "3" and "5" true, while colour
                            // 2 gets "3" true and "5" false.
                            if (list_produit2.Where(p => p.tailleid == tt && p.couleurid == uu).FirstOrDefault() != null)
                            {
                                       expo[tt.ToString()] = true;
                            }
                            else
                            {
                             expo[tt.ToString()] = false;

                            }

                        }
                    data_set.Add(expo as ExpandoObject);
                            
                        }

                  
                    }

                }
                // A product with no variants and no range picks the first active range. The
                // Selectedgamme1 setter then builds the "Standard" row through addgamme1.
                if ( data_set.Count == 0 && Selectedgamme1 == null)
                {
                    Selectedgamme1 = LookUpgamme1s.Entities.FirstOrDefault();
                    this.RaisePropertyChanged(x => x.Selectedgamme1);
                }
                remplir_griddeclinaisons();


            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Plain storage with no change notification, separate from SelectedTabIndex.
        /// </summary>
        public int SelectedIndexTab
        {
            get
            {
                return selectedIndex;
            }
            set
            {
                selectedIndex = value;
            }
        }

        /// <summary>
        /// Saves only the barcode2 values edited in the variant list. Each cached row is compared
        /// with a fresh untracked copy by produit2id, and only changed copies are written. With no
        /// change, no transaction is opened.
        /// </summary>
        public void Saveproduit2(object arr)
        {
            bool existe = false;
            try
            {
                if (DXMessageBox.Show(Galvalia.Localization.ViewResources.Confirmation_Caption, Galvalia.Localization.ViewResources.Confirmation_Save,
                      MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // Fresh untracked rows, so the cached list's edits are compared with what is
                    // stored and not with themselves.
                    ObservableCollection<produit2> myprod = new ObservableCollection<produit2>(
                        mycontext.produit2s.AsNoTracking().Where(x => x.produitid.Equals(Entity.produitid)));
                    using (departmentContext myprod2 = new departmentContext()) 
                    {
                        try
                        {

                            // Cached rows whose produit2id is no longer stored are skipped.
                            foreach (var cc in list_produit2)
                            {

                                
                                var myprod1 = myprod.Where(x => x.produit2id == cc.produit2id ).FirstOrDefault();
                                if (myprod1 != null)
                                {
                                    if (myprod1.barcode2 != cc.barcode2)
                                    {
                                        myprod1.barcode2 = cc.barcode2;
                                        myprod2.produit2s.Attach(myprod1);
                                        myprod2.Entry(myprod1).State = EntityState.Modified;
                                        existe = true;
                                    }
                                }
                            }
                            // existe is true only when at least one barcode differs.
                            if (existe == true)
                            {
                                myprod2.Database.BeginTransaction();
                                myprod2.SaveChanges();
                                myprod2.Database.CommitTransaction();
                            }

                        }
                        catch (Exception ex)
                        {
                            // Rolls back only when a transaction was actually begun, since an
                            // error can happen before BeginTransaction.
                            if (existe == true && myprod2.Database.CurrentTransaction != null)
                                myprod2.Database.RollbackTransaction();
                            DXMessageBox.Show(ex.Message);

                        }
                       }
                    }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Repeats the barcode2 comparison and save of Saveproduit2.
        /// </summary>
        public void Saveproduit22(object arr)
        {
            bool existe = false;
            try
            {
                if (DXMessageBox.Show(Galvalia.Localization.ViewResources.Confirmation_Caption, Galvalia.Localization.ViewResources.Confirmation_Save,
                      MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    ObservableCollection<produit2> myprod = new ObservableCollection<produit2>(
                        mycontext.produit2s.AsNoTracking().Where(x => x.produitid.Equals(Entity.produitid)));
                    using (departmentContext myprod2 = new departmentContext()) 
                    {
                        try
                        {

                        foreach (var cc in list_produit2)
                        {

                                var myprod1 = myprod.Where(x => x.produit2id == cc.produit2id ).FirstOrDefault();
                                if (myprod1 != null)
                                {
                                    if (myprod1.barcode2 != cc.barcode2)
                                    {
                                        myprod1.barcode2 = cc.barcode2;
                                        myprod2.produit2s.Attach(myprod1);
                                        myprod2.Entry(myprod1).State = EntityState.Modified;
                                        existe = true;
                                    }
                                }
                            }
                          
                           if (existe == true)
                            {
                                myprod2.Database.BeginTransaction();
                                myprod2.SaveChanges();
                                myprod2.Database.CommitTransaction();
                            }

                        }
                        catch (Exception ex)
                        {
                            if (existe == true)
                                mycontext.Database.RollbackTransaction();
                            DXMessageBox.Show(ex.Message);

                        }
                       }
                    }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Deletes the current variant after confirmation, unless a detail line uses it, then
        /// reloads the list.
        /// </summary>
        public void Deleteproduit2(object arr)
        {
            try
            {
                if (MyCurrentItem != null)
                    if (DXMessageBox.Show(Galvalia.Localization.ViewResources.Confirmation_Caption, Galvalia.Localization.ViewResources.Confirmation_Delete_row,
                      MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        // verifdeleteproduittc reads MyCurrentItem, which is set at this point.
                        if (verifdeleteproduittc() == true)
                        {

                            DXMessageBox.Show("Suppression Impossible Produit déja utilisé");
                            return;
                        }
                        // Loaded through mycontext and tracked there; the new context below
                        // attaches it as Deleted when Remove is called.
                        var produit2asupprimer = (from p in mycontext.produit2s select p).Where(x => x.produit2id == MyCurrentItem.produit2id).FirstOrDefault();
                        if (produit2asupprimer != null)
                        {
                            using (departmentContext mydata = new departmentContext())
                            {
                                mydata.produit2s.Remove(produit2asupprimer);
                                mydata.SaveChanges();
                            }
                        }
                        // Reloads the list even when the row was already gone from the database.
                        remplir_gridproduit2();

                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Deletes every variant of the product that no detail line uses; variants in use are kept
        /// without a message. Each deletion is saved alone, so an error stops the loop with earlier
        /// deletions already stored.
        /// </summary>
        public void Deleteallproduit2(object arr)
        {
            try
            {
                if (list_produit2 == null)
                    return;

                if (DXMessageBox.Show(Galvalia.Localization.ViewResources.Confirmation_Caption, "Voulez vous supprimer tous les produits ",
                      MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // The getter runs once here, giving a fresh collection to loop over, separate
                    // from the list_produit2 field.
                    foreach (var item in List_produit2)
                    {
                        // verifdeleteproduittc reads MyCurrentItem, so each item becomes current
                        // before its check.
                        MyCurrentItem = item;
                        if (verifdeleteproduittc() == true)
                        {

                            continue;
                        }
                        var produit2asupprimer = (from p in mycontext.produit2s select p).Where(x => x.produit2id == item.produit2id).FirstOrDefault();
                        if (produit2asupprimer != null)
                        {
                            using (departmentContext mydata = new departmentContext())
                            {
                                mydata.produit2s.Remove(produit2asupprimer);
                                mydata.SaveChanges();
                            }
                        }
                    }
                    remplir_gridproduit2();

                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region outils
        /// <summary>
        /// Returns true when the current variant appears in any of the nine detail tables. A
        /// variant not found in the database returns false, and any error returns true, so a failed
        /// check blocks the delete.
        /// </summary>
        private bool verifdeleteproduittc()
        {
            try
            {
                // Confirms the variant is still stored before the detail tables are searched.
                var produit2ids = (from p in mycontext.produit2s where p.produit2id == MyCurrentItem.produit2id select p.produit2id).ToList();
                if (produit2ids == null || mycalcul.Count(produit2ids) == 0)
                    return false;
                // Each check stops at the first match, and the checks run one after another.
                if (mycontext.detcdeviss.Where(x => x.produit2id == MyCurrentItem.produit2id).FirstOrDefault() != null)
                    return true;
                if (mycontext.detccs.Where(x => x.produit2id == MyCurrentItem.produit2id).FirstOrDefault() != null)
                    return true;
                if (mycontext.detcbls.Where(x => x.produit2id == MyCurrentItem.produit2id).FirstOrDefault() != null)
                    return true;
                if (mycontext.detcfactures.Where(x => x.produit2id == MyCurrentItem.produit2id).FirstOrDefault() != null)
                    return true;
                if (mycontext.detfdeviss.Where(x => x.produit2id == MyCurrentItem.produit2id).FirstOrDefault() != null)
                    return true;
                if (mycontext.detfcs.Where(x => x.produit2id == MyCurrentItem.produit2id).FirstOrDefault() != null)
                    return true;
                if (mycontext.detfbls.Where(x => x.produit2id == MyCurrentItem.produit2id).FirstOrDefault() != null)
                    return true;
                if (mycontext.detffactures.Where(x => x.produit2id == MyCurrentItem.produit2id).FirstOrDefault() != null)
                    return true;
                if (mycontext.detctickets.Where(x => x.produit2id == MyCurrentItem.produit2id).FirstOrDefault() != null)
                    return true;
            }
            catch (Exception ex)
            {
                // On an error the variant is treated as in use.
                return true;
            }
            return false;
        }

        /// <summary>
        /// This is the same usage check, applied to every variant of this article in the given
        /// size. It reads the cached list_produit2, so the last loaded snapshot is kept.
        /// </summary>
        private bool verifdeleteproduit2(int tailleid)
        {
            try
            {
                var produit2ids = (from c in list_produit2 where c.tailleid == tailleid select c.produit2id).ToList();
                if (produit2ids == null || mycalcul.Count(produit2ids) == 0)
                    return false;
                // produit2id is nullable, so null rows are filtered out before the cast. EF Core
                // turns Contains on the id list into an IN list.
                if (mycontext.detcdeviss.Where(x => x.produit2id != null && produit2ids.Contains((long)x.produit2id)).FirstOrDefault() != null)               
                    return true;
                if (mycontext.detccs.Where(x => x.produit2id != null && produit2ids.Contains((long)x.produit2id)).FirstOrDefault() != null)
                    return true;
                if (mycontext.detcbls.Where(x => x.produit2id != null && produit2ids.Contains((long)x.produit2id)).FirstOrDefault() != null)
                    return true;
                if (mycontext.detcfactures.Where(x => x.produit2id != null && produit2ids.Contains((long)x.produit2id)).FirstOrDefault() != null)
                    return true;
                if (mycontext.detfdeviss.Where(x => x.produit2id != null && produit2ids.Contains((long)x.produit2id)).FirstOrDefault() != null)
                    return true;
                if (mycontext.detfcs.Where(x => x.produit2id != null && produit2ids.Contains((long)x.produit2id)).FirstOrDefault() != null)
                    return true;
                if (mycontext.detfbls.Where(x => x.produit2id != null && produit2ids.Contains((long)x.produit2id)).FirstOrDefault() != null)
                    return true;
                if (mycontext.detffactures.Where(x => x.produit2id != null && produit2ids.Contains((long)x.produit2id)).FirstOrDefault() != null)
                    return true;
                if (mycontext.detctickets.Where(x => x.produit2id != null && produit2ids.Contains((long)x.produit2id)).FirstOrDefault() != null)
                    return true;
            }
            catch (Exception ex)
            {
                return true;
            }
       
            return false;
        }
        /// <summary>
        /// Same usage check for every cached variant of one colour. A colour with no cached
        /// variants, such as 0, returns false, and an error returns true.
        /// </summary>
        private bool verifdeleteproduitcouleur(int couleurid)
        {
            try
            {
                var produit2ids = (from c in list_produit2 where c.couleurid == couleurid select c.produit2id).ToList();
                if (produit2ids == null || mycalcul.Count(produit2ids) == 0)
                    return false;
                if (mycontext.detcdeviss.Where(x => x.produit2id != null && produit2ids.Contains((long)x.produit2id)).FirstOrDefault() != null)
                    return true;
                if (mycontext.detccs.Where(x => x.produit2id != null && produit2ids.Contains((long)x.produit2id)).FirstOrDefault() != null)
                    return true;
                if (mycontext.detcbls.Where(x => x.produit2id != null && produit2ids.Contains((long)x.produit2id)).FirstOrDefault() != null)
                    return true;
                if (mycontext.detcfactures.Where(x => x.produit2id != null && produit2ids.Contains((long)x.produit2id)).FirstOrDefault() != null)
                    return true;
                if (mycontext.detfdeviss.Where(x => x.produit2id != null && produit2ids.Contains((long)x.produit2id)).FirstOrDefault() != null)
                    return true;
                if (mycontext.detfcs.Where(x => x.produit2id != null && produit2ids.Contains((long)x.produit2id)).FirstOrDefault() != null)
                    return true;
                if (mycontext.detfbls.Where(x => x.produit2id != null && produit2ids.Contains((long)x.produit2id)).FirstOrDefault() != null)
                    return true;
                if (mycontext.detffactures.Where(x => x.produit2id != null && produit2ids.Contains((long)x.produit2id)).FirstOrDefault() != null)
                    return true;
                if (mycontext.detctickets.Where(x => x.produit2id != null && produit2ids.Contains((long)x.produit2id)).FirstOrDefault() != null)
                    return true;
            }
            catch (Exception ex)
            {
                return true;
            }
  
            return false;
        }

        /// <summary>
        /// Returns true, after a message, when a product with no variants yet already appears in a
        /// client or supplier detail line with a null produit2id. Queries go through
        /// mydbinit.mycontext. A product that already has variants returns false at once.
        /// </summary>
        private bool verifisnotdeclinaison()
        {
            try
            {
                var mylist = ((from p in mydbinit.mycontext.produit2s.AsNoTracking()
                               select p).
                    Where(x => x.produitid == Entity.produitid )).ToList();
                // Once variants exist, detail lines already refer to them, so the null-variant
                // check is not needed.
                if (mylist!=null && mylist.Any())
                    return false;
                // Lines of this product stored without a variant id would lose their link if
                // variants were created.
                if (mydbinit.mycontext.detcdeviss.Where(x => x.produitid == Entity.produitid   && x.produit2id == null).FirstOrDefault() != null)
                {
                    DXMessageBox.Show("Modification Impossible Produit utilisé dans Devis client");
                    return true;
                }
                if (mydbinit.mycontext.detccs.Where(x => x.produitid == Entity.produitid && x.produit2id == null).FirstOrDefault() != null)
                {
                    DXMessageBox.Show("Modification Impossible Produit utilisé dans Commande Client");
                    return true;
                }
                if (mydbinit.mycontext.detcbls.Where(x => x.produitid == Entity.produitid && x.produit2id == null).FirstOrDefault() != null)
                {
                    DXMessageBox.Show("Modification Impossible Produit utilisé dans BL client");
                    return true;
                }
                if (mydbinit.mycontext.detcfactures.Where(x => x.produitid == Entity.produitid && x.produit2id == null).FirstOrDefault() != null)
                {
                    DXMessageBox.Show("Modification Impossible Produit utilisé dans Facture Client");
                    return true;
                }
                if (mydbinit.mycontext.detfdeviss.Where(x => x.produitid == Entity.produitid && x.produit2id == null).FirstOrDefault() != null)
                {
                    DXMessageBox.Show("Modification Impossible Produit utilisé dans Devis achat");
                    return true;
                }
                if (mydbinit.mycontext.detfcs.Where(x => x.produitid == Entity.produitid && x.produit2id == null).FirstOrDefault() != null)
                {
                    DXMessageBox.Show("Modification Impossible Produit utilisé dans Commande Achat");
                    return true;
                }
                if (mydbinit.mycontext.detfbls.Where(x => x.produitid == Entity.produitid && x.produit2id == null).FirstOrDefault() != null)
                {
                    DXMessageBox.Show("Modification Impossible Produit utilisé dans BL Achat");
                    return true;
                }
                if (mydbinit.mycontext.detffactures.Where(x => x.produitid == Entity.produitid && x.produit2id == null).FirstOrDefault() != null)
                {
                    DXMessageBox.Show("Modification Impossible Produit utilisé dans Facture Achat");
                    return true;
                }
            }

            catch (Exception ex)
            {
                // On an error the check returns false, so SaveTaille goes ahead.
                return false;
            }
            return false;
        }
        #endregion
    }
}
