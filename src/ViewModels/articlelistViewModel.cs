/*
 * View model for the product picker window of the till (caisse). It reads products on sale through
 * one lazily created departmentContext and filters them either by search text or by a chosen
 * family/sub-family, limited to favourites when IsFavori is set and enriched with stock when
 * mydbinit.AfficherStockProduit is on. When mydbinit.Istaillecouleur is on, filter also reloads
 * ListProduit2 with the size/colour variants of the listed products and calls Getdetailtc, which
 * pivots them into one row per colour with one stock column per size. A chosen product or variant
 * is passed to caisseViewModel.DefaultCaisse through Valider, Edit or a double tap on a variant
 * cell. The combo box load runs RemplirGroupe, which sets SelectedGroupe, whose setter runs
 * filter.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using Galvalia.Model;
using Galvalia.Views;
using Microsoft.EntityFrameworkCore;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.Windows.Tools.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Input;

namespace Galvalia.ViewModels
{
    public class articlelistViewModel : ViewModelBase
    {
        // Private fields
        Model.departmentContext _context;
        /// <summary>
        /// Variant rows (size/colour) with stock. filter replaces this set, Getdetailtc reads stock
        /// from it, and the variant grid handlers look up the clicked variant in it.
        /// </summary>
        IQueryable<produit2> ListProduit2;

        /// <summary>
        /// Creates the context on first use and reuses that one instance for every query in this
        /// view model. Nothing here disposes it.
        /// </summary>
        protected departmentContext mycontext
        {
            get 
            {
                if (_context == null)
                    _context = new departmentContext();
                return _context;
            }
        }

        /// <summary>
        /// Set only by the constructors; when true, queries also require favori.
        /// </summary>
        private bool IsFavori { get; set; }
        tailleCouleurDecliaisonStk mytaillecouleurdec;
        SfDataGrid GridParent;
        SfDataGrid mygriddeclinaisons;
        ObservableCollection<produit> gdcsource;

        /// <summary>
        /// In size/colour mode this seeds ListProduit2 with every variant, then calls filter. With
        /// IsGroup false and an empty Myfilter, filter lists LookupProduits and rebuilds the
        /// variant grids. Otherwise it only loads the product list. Errors are shown in a message
        /// box.
        /// </summary>
        public articlelistViewModel(bool favori)
        {
            try
            {
                IsFavori = favori;
                if (mydbinit.Istaillecouleur)
                {
                    ListProduit2 = mycontext.produit2s;
                    filter(); 
                }

                if (!mydbinit.Istaillecouleur)
                {
                    remplir_grid();
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }
        private void remplir_grid()
        { 
            try
            {
                // LookupProduits runs fresh queries on every read, so this takes a new snapshot
                // ordered by produitid.
                Listeproduits = new ObservableCollection<produit>(LookupProduits.OrderBy(x => x.produitid));
                RaisePropertyChanged("Listeproduits");
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        private string _myfilter = "";

        private ObservableCollection<produit> _Listeproduits = new ObservableCollection<produit>();
        /// <summary>
        /// Rows built by the latest Getdetailtc call. Each call assigns a new collection, so the
        /// one returned stays attached to its product.
        /// </summary>
        public ObservableCollection<object> mydata { get; set; }
        /// <summary>
        /// Starts at 10 in Getdetailtc and grows by 10 for every size looped over within every
        /// colour.
        /// </summary>
        public double gridwidth { get; set; }
        public double panelwidth { get; set; }

        public IQueryable<taille> LookUptailles { get; set; }
        /// <summary>
        /// Pivots one product's variants into ExpandoObject rows, one per colour. Each row holds
        /// produitid, couleurid, couleur, couleurcode when known, and one key per size label with
        /// the stock as text. For example, variants (red,S), (red,M) and (blue,S) give a red row
        /// with S and M and a blue row with S only. gridwidth becomes 10 + 2 colours × 2 sizes × 10
        /// = 50. Any exception ends the loop quietly and returns the rows built so far.
        /// </summary>
        public ObservableCollection<object> Getdetailtc(List<produit2> list_produit2)
        {
            try
            {
                gridwidth = 10;
                mydata = new ObservableCollection<object>();
                var mdset = mycontext.couleurs;
                LookUptailles = mycontext.tailles;
                if (list_produit2 != null && list_produit2.Any())
                {
                    // Sizes are ordered by ordree before Distinct, which sets the order in which
                    // size keys are added to each row. Colours are ordered by produit2id.
                    var list_taille_tri = list_produit2.OrderBy(p => p.ordree).Select(p => p.tailleid).Distinct();
                    var list_couleur_tri = list_produit2.OrderBy(p => p.produit2id).Select(p => p.couleurid).Distinct();
                    // Colour and size labels are loaded once per call into dictionaries, so the
                    // loops below don't query per cell.
                    var listcouleur = mdset.ToDictionary(s => s.couleurid, s => s.couleurlibelle);
                    var listtaille = LookUptailles.ToDictionary(s => s.tailleid, s => s.taillelibelle);
                    var listcouleurcode = mdset.ToDictionary(s => s.couleurid, s => s.couleurcode);

                    foreach (int mycouleur in list_couleur_tri)
                    {
                        IDictionary<string, object> dynamicRow = new ExpandoObject();
                        // The product id comes from the first entry, so callers pass the variants
                        // of a single product, as filter does.
                        dynamicRow["produitid"] = list_produit2.FirstOrDefault().produitid;
                        dynamicRow["couleurid"] = mycouleur;
                        if (listcouleur.ContainsKey(mycouleur))
                        {
                            dynamicRow["couleur"] = listcouleur[mycouleur];
                        }
                        else
                        {
                            // A colour id missing from the colour table is shown under this label.
                            dynamicRow["couleur"] = "inconnu";
                        }

                        // Rows for unknown colours get no couleurcode key, so rows can carry
                        // different key sets.
                        if (listcouleurcode.ContainsKey(mycouleur))
                        {
                            dynamicRow["couleurcode"] = listcouleurcode[mycouleur];
                        }
                        foreach (int mytaille in list_taille_tri)
                        {
                            var tt = list_produit2.Where(p => p.tailleid == mytaille && p.couleurid == mycouleur).FirstOrDefault();
                            // A size with no variant for this colour adds no key. That cell stays
                            // empty, while gridwidth still grows.
                            if (tt != null)
                            {
                                long myproduit2id = list_produit2.Where(p => p.tailleid == mytaille && p.couleurid == mycouleur).FirstOrDefault().produit2id;
                                // Stock is read from ListProduit2 rather than from the list passed
                                // in, so filter must assign ListProduit2 before calling this. A
                                // missing match throws and ends the build through the catch.
                                var qte = ListProduit2.Where(x => x.produit2id == myproduit2id).FirstOrDefault().qtestock;
                                
                                var taille_lib = LookUptailles.Where(x => x.tailleid == mytaille).FirstOrDefault().taillelibelle;
                                // The size label becomes the column key. "0.###" keeps at most
                                // three decimals, for example 12.5 gives "12.5", 3 gives "3" and
                                // 1.23456 gives "1.235".
                                dynamicRow[taille_lib.ToString()] = qte.ToString("0.###");
                            }
                            gridwidth += 10;
                        }
                        mydata.Add(dynamicRow as ExpandoObject);
                    }
                }
                RaisePropertyChanged("gridwidth");
                // With more than one row, the first row whose couleurid equals -1 is dropped. A
                // lone -1 row is kept.
                if (mydata.Count > 1)
                {
                    ExpandoObject delitem = null;
                    foreach (ExpandoObject val in mydata)
                    {
                        var vald = (IDictionary<string, object>)val;
                        if (vald.Contains(new KeyValuePair<string, object>("couleurid", -1)))
                        {
                            delitem = vald as ExpandoObject;
                            break;
                        }

                    }
                    if (delitem != null)
                        mydata.Remove(delitem);
                }
            }
            catch (Exception ex)
            {

            }
            return mydata;
        }
        /// <summary>
        /// Lists all products on sale through remplir_grid without calling filter, so ListProduit2
        /// is not assigned in this path.
        /// </summary>
        public articlelistViewModel()
        {
            try
            {
                IsFavori = false;
                remplir_grid();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }
        Window mywindow;

        /// <summary>
        /// Keeps the hosting window so a variant double tap can close it. An object that is not a
        /// Window stores null.
        /// </summary>
        [Command]
        public void ViewLoad(object obj)
        {
            try
            {
                if (obj != null)
                    mywindow = obj as Window;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// pour les declinaisons
        /// </summary>
        /// <param name="obj"></param>
        [Command]
        public void GetObjectdeclinaisons(object obj)
        {
            if (obj != null)
                return;

            if (mydbinit.Istaillecouleur)
            {
                if (obj != null)
                {
                    if (GridParent == null)
                    {
                        SfDataGrid mygrid = obj as SfDataGrid;
                        GridParent = mygrid;

                        var mycoldef = (GridParent.DetailsViewDefinition[0] as GridViewDefinition).DataGrid.Columns.Count;
                        var gvd = GridParent.DetailsViewDefinition[0];
                    }
                }
            }
        }

        /// <summary>
        /// Resolves the clicked variant cell into CurrenttcItem, which Valider sends for products
        /// with declinaison. Clicks on the colour column are ignored. Any exception, for example
        /// with no current cell, is swallowed and leaves CurrenttcItem as it was.
        /// </summary>
        public void DataGrid_SelectionChanged1(SfDataGrid grid)
        {
            try
            {
                var cc = grid.SelectionController.SelectedRows;
                var gg = grid.SelectedItems;
                GridCellInfo CurrentCell = grid.CurrentCellInfo;
                if (CurrentCell.Column.MappingName == "couleur")
                    return;
                var kk = CurrentCell.RowData as ExpandoObject;
                // The row's couleurid and produitid keys were written by Getdetailtc.
                int couleurid = (int)kk.Where(x => x.Key == "couleurid").FirstOrDefault().Value;

                long myproduitid = (long)kk.Where(x => x.Key == "produitid").FirstOrDefault().Value;
                // Column mapping names are the size labels used as keys in Getdetailtc, so the
                // size is matched by taillelibelle rather than by id.
                CurrenttcItem = ListProduit2.Where(x => x.couleurid == couleurid && x.taillelibelle == CurrentCell.Column.MappingName && x.produitid == myproduitid).FirstOrDefault();
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Same lookup as DataGrid_SelectionChanged1, but it sends the variant straight to the till
        /// and closes the picker window. Colour column taps do nothing, and errors are swallowed.
        /// </summary>
        public void FirstDetailsViewGrid_CellDoubleTapped(GridCellDoubleTappedEventArgs e)
        {
            try
            {
                if (e.Column.MappingName == "couleur")
                    return;
                var u = e.Column.MappingName;
                var ty = e.RowColumnIndex.RowIndex;
                var ee = e.Record as ExpandoObject;
                int couleurid = (int)ee.Where(x => x.Key == "couleurid").FirstOrDefault().Value;

                long myproduitid = (long)ee.Where(x=>x.Key== "produitid").FirstOrDefault().Value;

                var mm = ListProduit2.Where(x => x.couleurid == couleurid && x.taillelibelle == e.Column.MappingName && x.produitid == myproduitid).FirstOrDefault();

                // Receives null when no variant matches the tapped cell.
                caisseViewModel.DefaultCaisse.myrefreshArticletc(mm);
                if (mywindow != null)
                    mywindow.Close();
            }
            catch (Exception ex)
            {

            }

        }
        /// <summary>
        /// Cleared whenever SelectedEntity changes, so a variant picked for an earlier product is
        /// not validated with a new one.
        /// </summary>
        public produit2 CurrenttcItem { get; set; }

        private void Mygriddeclinaisons_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        private void mygriddeclinaisons_CurrentCellBeginEdit(object sender, CurrentCellBeginEditEventArgs e)
        {

        }
        private void remplir_griddeclinaisons()
        {
            try
            {
                if (mygriddeclinaisons.View != null)
                {
                    mygriddeclinaisons.View.Refresh();
                }
                if (mydata.Count > 1)
                {
                    ExpandoObject delitem = null;
                    foreach (ExpandoObject val in mydata)
                    {
                        var vald = (IDictionary<string, object>)val;
                        if (vald.Contains(new KeyValuePair<string, object>("couleurid", 0)))
                        {
                            delitem = vald as ExpandoObject;
                            break;
                        }

                    }
                    if (delitem != null)
                        mydata.Remove(delitem);
                }
                var t = mygriddeclinaisons.ItemsSource;
                mygriddeclinaisons.AutoGenerateColumns = true;
                mygriddeclinaisons.ItemsSource = mydata;

                DataTemplate template = System.Windows.Application.Current.Resources["MyCellTemplate"] as DataTemplate;
                var mtailles = mycontext.tailles;
                foreach (GridColumn vk in mygriddeclinaisons.Columns)
                {
                    int idtaille = 0;
                    if (vk.MappingName != "couleurid" && vk.MappingName != "couleur" && vk.MappingName != "couleurcode")
                    {
                        try
                        {
                        // A non-numeric name throws here and leaves idtaille at 0, so that column is
                        // left unchanged.
                        idtaille = Convert.ToInt32(vk.MappingName); }
                        catch (Exception ex) { }
                        if (idtaille > 0)
                        {
                            var m_tailles = mtailles.Where(p => p.tailleid.Equals(idtaille)).FirstOrDefault();
                            if (m_tailles != null)
                            {
                                vk.HeaderText = m_tailles.taillelibelle;
                                vk.CellTemplate = template;
                            }
                        }
                    }
                    else
                    {
                        if (vk.MappingName == "couleurcode")
                        {
                            vk.HeaderText = "";
                        }
                        if (vk.MappingName == "couleur")
                        {
                            vk.HeaderText = "Couleur/taille";
                        }
                    }
                }
                    (GridParent.DetailsViewDefinition[0] as GridViewDefinition).DataGrid = mygriddeclinaisons;
            }
            catch (Exception ex)
            {

            }
        }

        private bool isBusy;
        /// <summary>
        /// Raises change notification on every set, even when the value is unchanged.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                // Return the private field.
                return isBusy;
            }
            set
            {
                isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }


        private mygroupeproduit mySelectedGroupe;

        /// <summary>
        /// Assigning the same reference does nothing. A non-null group reruns filter before
        /// notifying, while null is stored without refiltering.
        /// </summary>
        public mygroupeproduit SelectedGroupe
        {
            get
            {
                return mySelectedGroupe;
            }

            set
            {
                if (mySelectedGroupe == value) return;
                mySelectedGroupe = value;
                if (mySelectedGroupe != null)
                    filter();
                RaisePropertyChanged("SelectedGroupe");
            }
        }
        bool _isloaded;

        bool _iscardview;

        caisseViewModel ParentViewModel1;

        produit myCurrentItem;

        /// <summary>
        /// Each read runs new queries and returns a new collection. If no product is marked
        /// isvente, it returns an empty list through a Where(false) query. Otherwise it selects
        /// products on sale, favourites only when IsFavori is set, and uses GetProduitstkInfo with
        /// the stock table when stock display is on.
        /// </summary>
        public ObservableCollection<produit> LookupProduits
        {
            get
            {
                if (mycalcul.Count(mycontext.produits.Where(x => x.isvente)) == 0)
                    return new ObservableCollection<produit>(produit.GetProduitInfo(mycontext.produits.AsNoTracking().Where(x => false), false));
                if (mydbinit.AfficherStockProduit)
                {
                    if (IsFavori)
                        return new ObservableCollection<produit>(produit.GetProduitstkInfo(mycontext.produits.AsNoTracking().Where(x => x.isvente == true && x.favori == IsFavori), mycontext.stocks));

                    return new ObservableCollection<produit>(produit.GetProduitstkInfo(mycontext.produits.AsNoTracking().Where(x => x.isvente == true), mycontext.stocks));
                }
                if (IsFavori)
                    return new ObservableCollection<produit>(produit.GetProduitInfo(mycontext.produits.AsNoTracking().Where(x => x.isvente == true && x.favori == IsFavori), false));

                return new ObservableCollection<produit>(produit.GetProduitInfo(mycontext.produits.AsNoTracking().Where(x => x.isvente == true), false));
            }
        }
        /// <summary>
        /// Setting the text only notifies; the list changes only when the filter command runs.
        /// </summary>
        public string Myfilter
        {
            get { return _myfilter; }
            set
            {
                _myfilter = value;
                RaisePropertyChanged("Myfilter");
            }
        }
        /// <summary>
        /// filter assigns this, then attaches variant rows to its items through _Listeproduits and
        /// raises the notification again.
        /// </summary>
        public ObservableCollection<produit> Listeproduits
        {
            get
            {
                try
                {
                    return _Listeproduits;
                }
                catch (Exception ex)
                {
                }
                return null;
            }
            set
            {
                _Listeproduits = value;
                RaisePropertyChanged("Listeproduits");
            }
        }
        #region commandes

        private bool _is_first = true;
        private bool refrechcolumns = true;
        #endregion

        #region Commands

        ///// <summary>
        ///// Load comboBox
        ///// </summary>
        ///// <param name="mycmb"></param>
        [Command]
        public void LoadedCmb(ComboBoxAdv mycmb)
        {
            try
            {
                if (_isloaded == false && mycmb != null)
                {
                    _isloaded = true;
                    if (mydbinit.DefaultGroupProduit == null)
                        mydbinit.DefaultGroupProduit = "Famille";
                    switch (mydbinit.DefaultGroupProduit)
                    {
                        case "Famille":
                            mycmb.SelectedIndex = 1;
                            break;
                        case "Sous Famille":
                            mycmb.SelectedIndex = 2;
                            break;
                        default:
                            break;
                    }
                    IsGroup = true;
                    TypeGroupe = mydbinit.DefaultGroupProduit;
                    RaisePropertyChanged("TypeGroupe");
                    RaisePropertyChanged("IsGroup");
                    RemplirGroupe(mydbinit.DefaultGroupProduit);
                }

            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Chooses between text search and group filtering in filter.
        /// </summary>
        public bool IsGroup { get; set; }
        private string TypeGroupe = "Tous";

        [Command]
        public void RemplirGroupe(object obj)
        {
            try
            {
                if (obj == null)
                    TypeGroupe = "Tous";
                else
                    TypeGroupe = obj.ToString();
                if (obj == null || obj.ToString() == "Tous")
                {
                    IsGroup = false;
                    RaisePropertyChanged("IsGroup");
                    filter();
                }
                else
                {
                    ProduitGroupe = new ObservableCollection<mygroupeproduit>();
                    // dynamic holds either of the two anonymous list types so one loop can read id
                    // and libelle from both.
                    dynamic mygroup = null;
                    switch (obj.ToString())
                    {
                        case "Famille":
                            mygroup = mycontext.familles.Select(x => new { id = x.familleid, libelle = x.famillelibelle }).ToList();
                            break;
                        case "Sous Famille":
                            mygroup = mycontext.sousfamilles.Select(x => new { id = x.sousfamilleid, libelle = x.sousfamillelibelle }).ToList();
                            break;
                        default:
                            break;
                    }
                    if (mygroup != null)
                    {
                        foreach (var val in mygroup)
                        {
                            int myid = 0;
                            string mylibelle = null;
                            switch (obj.ToString())
                            {
                                case "Famille":
                                    myid = val.id;
                                    mylibelle = val.libelle;
                                    break;
                                case "Sous Famille":
                                    myid = val.id;
                                    mylibelle = val.libelle;
                                    break;
                                default:
                                    break;
                            }
                            ProduitGroupe.Add(new mygroupeproduit { id = myid, libelle = mylibelle });
                        }

                    }
                    RaisePropertyChanged("ProduitGroupe");
                    IsGroup = true;
                    RaisePropertyChanged("IsGroup");
                    SelectedGroupe = ProduitGroupe.FirstOrDefault();
                    RaisePropertyChanged("SelectedGroupe");
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        int _Myviewid;
        /// <summary>
        /// Besides the property notification, each set sends the "Myviewrefrech" message through
        /// Messenger.Default to any registered recipient.
        /// </summary>
        public int Myviewid
        {
            get { return _Myviewid; }
            set
            {
                _Myviewid = value;
                RaisePropertyChanged("Myviewid");
                Messenger.Default.Send("Myviewrefrech");
            }
        }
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
                catch (Exception ex)
                {

                }
                return null;
            }
            set
            {
                _produitGroupe = value;
                RaisePropertyChanged("ProduitGroupe");
            }
        }
        bool _isTableView = true;

        [Command]
        public void filter()
        {
            try
            {
                Expression<Func<produit, bool>> mywhere = null;
                Expression<Func<produit, bool>> mywhere_fav = null;
                long n = 0;
                // canConvert gates the id and price clauses. For example, "12" also matches
                // products whose id or ttc_vente text contains "12", while "ab" skips both
                // clauses.
                bool canConvert = long.TryParse(Myfilter, out n);
                decimal m = 0;
                try
                {
                    Decimal.TryParse(Myfilter, out m);
                }
                catch { }
                
                if (!IsGroup)
                {
                    if (!string.IsNullOrEmpty(Myfilter))
                    {
                        bool b = false;
                        if (IsFavori)
                        {
                            // Both sides are upper-cased, so the barcode comparison ignores letter
                            // case.
                            mywhere = m => m.barcode2.ToUpper().Contains(Myfilter.ToUpper()) && m.favori == IsFavori;
                            Listeproduits = new ObservableCollection<produit>(produit.GetProduitstkInfo(mycontext.produits.AsNoTracking().Where(mywhere), mycontext.stocks.AsNoTracking()).OrderBy(x => x.produitid));
                            if ((Listeproduits != null) && Listeproduits.Count > 0)
                                b = true;
                            if (b == false)
                            {
                                // Broad search over produitid and ttc_vente (numeric text only),
                                // produitcode and produitlibelle against the lower- and
                                // upper-cased text, and the upper-cased reference, restricted to
                                // favourites.
                                mywhere = m => ((canConvert ? m.produitid.ToString().Contains(Myfilter) : false) || m.produitcode.Contains(Myfilter.ToLower()) || m.produitcode.Contains(Myfilter.ToUpper()) || m.produitcode.Contains(Myfilter.ToLower()) || m.produitlibelle.Contains(Myfilter.ToUpper()) || m.produitlibelle.Contains(Myfilter.ToLower()) || m.reference.ToUpper().Contains(Myfilter.ToUpper()) || m.reference.ToUpper().Contains(Myfilter.ToLower()) || (canConvert ? m.ttc_vente.ToString().Contains(Myfilter) : false)) && m.favori == IsFavori;
                                Listeproduits = new ObservableCollection<produit>(produit.GetProduitstkInfo(mycontext.produits.AsNoTracking().Where(mywhere), mycontext.stocks.AsNoTracking()).OrderBy(x => x.produitid));
                            }
                        }
                        else
                        {
                            mywhere = m => m.barcode2.ToUpper().Contains(Myfilter.ToUpper());
                            Listeproduits = new ObservableCollection<produit>(produit.GetProduitstkInfo(mycontext.produits.AsNoTracking().Where(mywhere), mycontext.stocks.AsNoTracking()).OrderBy(x => x.produitid));
                            if ((Listeproduits != null) && Listeproduits.Count > 0)
                                b = true;
                            if (b == false)
                            {
                                // Same broad search as the favourite branch, without the favori
                                // restriction.
                                mywhere = m => (canConvert ? m.produitid.ToString().Contains(Myfilter) : false) || m.produitcode.Contains(Myfilter.ToLower()) || m.produitcode.Contains(Myfilter.ToUpper()) || m.produitcode.Contains(Myfilter.ToLower()) || m.produitlibelle.Contains(Myfilter.ToUpper()) || m.produitlibelle.Contains(Myfilter.ToLower()) || m.reference.ToUpper().Contains(Myfilter.ToUpper()) || m.reference.ToUpper().Contains(Myfilter.ToLower()) || (canConvert ? m.ttc_vente.ToString().Contains(Myfilter) : false);
                                Listeproduits = new ObservableCollection<produit>(produit.GetProduitstkInfo(mycontext.produits.AsNoTracking().Where(mywhere), mycontext.stocks.AsNoTracking()).OrderBy(x => x.produitid));
                            }
                        }
                    }
                    else
                        Listeproduits = LookupProduits;
                }
                else
                {
                    // mywhere and mywhere_fav stay null when no group is selected or TypeGroupe is
                    // neither family kind.
                    if (SelectedGroupe != null && TypeGroupe != "Tous")
                    {
                        switch (TypeGroupe)
                        {
                            case "Famille":
                                mywhere = m => m.isvente && m.familleid == SelectedGroupe.id;
                                mywhere_fav = m => m.isvente && m.favori && m.familleid == SelectedGroupe.id;
                                break;
                            case "Sous Famille": mywhere = m => m.isvente && m.sousfamilleid == SelectedGroupe.id;
                                mywhere_fav = m => m.isvente && m.favori && m.sousfamilleid == SelectedGroupe.id;
                                break;
                            default:
                                break;
                        }
                    }
                    if (mycalcul.Count(mycontext.produits.Where(x => x.isvente)) == 0)
                    {
                        Listeproduits = new ObservableCollection<produit>(produit.GetProduitInfo(mycontext.produits.AsNoTracking().Where(x => false), false));
                    }
                    if (mydbinit.AfficherStockProduit)
                    {
                        // With stock display, a null predicate falls back to every favourite
                        // product or to every product.
                        if(IsFavori)
                            Listeproduits = new ObservableCollection<produit>(produit.GetProduitstkInfo(mycontext.produits.Where(mywhere_fav ?? (x => x.favori)), mycontext.stocks));
                        else 
                            Listeproduits = new ObservableCollection<produit>(produit.GetProduitstkInfo(mycontext.produits.Where(mywhere ?? (x => true)), mycontext.stocks));
                    }
                    else
                    {

                        // Without stock display, the group predicates are passed as they stand.
                        if (IsFavori)
                            Listeproduits = new ObservableCollection<produit>(produit.GetProduitInfo(mycontext.produits.AsNoTracking().Where(mywhere_fav), false));
                        else
                            Listeproduits = new ObservableCollection<produit>(produit.GetProduitInfo(mycontext.produits.AsNoTracking().Where(mywhere), false));
                    }
                }
                // Only variants and stock of the products just listed are loaded. ListProduit2 is
                // assigned before Getdetailtc, which reads stock from it. Each product's pivot
                // rows are stored in its myproduit2s.
                if (mydbinit.Istaillecouleur)
                {
                    var distinctproduiid = Listeproduits.Select(x => x.produitid).Distinct();
                    ListProduit2 = produit2.GetProduit2stk(mycontext.produit2s.Where(x => distinctproduiid.Contains(x.produitid)), mycontext.stocks.Where(x => distinctproduiid.Contains(x.produitid)));
                    foreach (long myprodid in ListProduit2.Select(x => x.produitid).Distinct())
                    {
                        var mylist2_produit2 = ListProduit2.Where(x => x.produitid == myprodid).ToList();
                        var mylist2 = Getdetailtc(mylist2_produit2);
                        _Listeproduits.Where(x => x.produitid == myprodid).FirstOrDefault().myproduit2s = mylist2;
                    }
                }
                RaisePropertyChanged("Listeproduits");
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Read from the global setting on every get, so it follows changes to mydbinit.
        /// </summary>
        public bool IsStock
        {
            get { return mydbinit.AfficherStockProduit; }
        }
        public bool IsTableView
        {
            get { return _isTableView; }
        }
        [Command]
        public void Cancel(object obj)
        {
            try
            {
                App.ClearMemoire();
                caisseViewModel.DefaultCaisse.ShowCaisse();
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// No change notification is raised here; switching product only resets CurrenttcItem.
        /// </summary>
        public produit SelectedEntity
        {
            get { return myCurrentItem; }
            set
            {
                if (myCurrentItem == value) return;
                myCurrentItem = value;
                CurrenttcItem = null;
            }
        }
        [Command]
        public void Valider(object obj)
        {
            try
            {
                if (SelectedEntity != null)
                {
                    if (SelectedEntity.declinaison)
                    {
                        caisseViewModel.DefaultCaisse.myrefreshArticle(CurrenttcItem, null, null);
                    }
                    else
                    {
                        caisseViewModel.DefaultCaisse.myrefreshArticle(SelectedEntity, null, null);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        #endregion //Commands

        protected virtual IDocumentManagerService DocumentManagerService { get { return null; } }
        public SfDataGrid grid_detail2 { get; set; }
        [Command]
        public void Getgriddet(object obj)
        {
            try
            {
                if (obj != null)
                {
                    if (mygrid == null)
                    {
                        mygrid = (System.Windows.Controls.DataGrid)obj;
                        if (!IsStock)
                            mygrid.Columns[4].Visibility = Visibility.Collapsed;
                        if (!mydbinit.AfficherfrsProduit)
                            mygrid.Columns[5].Visibility = Visibility.Collapsed;
                    }
                }
                _is_first = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public List<Syncfusion.UI.Xaml.Grid.GridColumn> VisibleColumns { get { return _visiblecolumns; } set { _visiblecolumns = value; } }

        List<Syncfusion.UI.Xaml.Grid.GridColumn> _visiblecolumns;
        public System.Windows.Controls.DataGrid mygrid { get; set; }
        /// <summary>
        /// Typed counterpart of ViewLoad; null leaves the stored window unchanged.
        /// </summary>
        public void GetWindow(Window _mywindow)
        {
            try
            {
                if (_mywindow != null)
                    mywindow = _mywindow;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Ignores its argument and validates whatever SelectedEntity currently holds.
        /// </summary>
        public void Edit(produit projectionEntity)
        {
            try
            {
                Valider(mywindow);
            }
            catch (Exception ex)
            {
            }

        }
    }
}
