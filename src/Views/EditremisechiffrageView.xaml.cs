/*
 * Picker window for choosing one of the typeproduitid 1 products, narrowed by suppliers and
 * category2 entries drawn from a given list of chiffrage components. The constructor collects the
 * distinct supplier and category2 ids of the components' products and loads those records into
 * Listefrss and Listemarques. Changing either selection list reruns remplirproduit, which queries
 * produitsviews again and replaces LookUpproduits. Double-click, the add button and Tab in the
 * grid all go through setproduct, which closes with a true result only once SelectedProduct is
 * set.
 */
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Galvalia.Properties;
using Microsoft.EntityFrameworkCore;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour EditremisechiffrageView.xaml
    /// </summary>
    public partial class EditremisechiffrageView : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(propertyName)); }
        }
        private departmentContext _context;
        /// <summary>
        /// Created on first use and shared by the constructor, the product queries and the
        /// LookUpproduits getter.
        /// </summary>
        protected departmentContext mycontext { get { return _context ?? (_context = new departmentContext()); } set { _context = value; RaisePropertyChanged("mycontext"); } }

        object Windowparent;

        private int Modeid;
        private int Mysiteid { get; set; }

        private chiffrage Entity { get; set; }
        private detchiffrage DetEntity { get; set; }

        private List<long> distprodid { get; set; }

        private List<composantchiffrage> Listecomposants;

        /// <summary>
        /// All parameters are optional, but _lscomposant must not be null and each component needs
        /// a loaded produitcmp. Otherwise the exception is caught and the filter lists stay null.
        /// </summary>
        public EditremisechiffrageView(chiffrage _Entity = null, detchiffrage _detEntity = null, List<composantchiffrage> _lscomposant = null)
        {
            try
            {

                InitializeComponent();
                // The window is its own DataContext, so bindings in the view resolve against the
                // properties declared below.
                DataContext = this;
                Entity = _Entity;
                DetEntity = _detEntity;

                // Sized to 80% of the primary screen, e.g. 864 × 1536 on a 1080 × 1920 screen.
                Height = SystemParameters.PrimaryScreenHeight * 0.8;
                Width = SystemParameters.PrimaryScreenWidth * 0.8;
                Listecomposants = _lscomposant;

                distprodid = Listecomposants.Select(x => x.produitcmpid).Distinct().ToList();

                // Only components whose product has a supplier contribute; if none do, Listefrss
                // is left null rather than empty.
                var disfrss = Listecomposants.Where(x => x.produitcmp.fournisseurid.HasValue).Select(x => x.produitcmp.fournisseurid).Distinct().ToList();
                if (disfrss != null && disfrss.Any())
                {
                    // Contains on the id list becomes an IN filter in SQL, so only the suppliers
                    // actually used by the components are loaded.
                    Listefrss = new ObservableCollection<fournisseur>(mycontext.fournisseurs.AsNoTracking().Where(x => disfrss.Contains(x.fournisseurid)));
                }
                var distmarq = Listecomposants.Where(x => x.produitcmp.category2id.HasValue).Select(x => x.produitcmp.category2id).Distinct().ToList();
                if (distmarq != null && distmarq.Any())
                {
                    Listemarques = new ObservableCollection<category2>(mycontext.categories2.AsNoTracking().Where(x => distmarq.Contains(x.category2id)));
                }




            }
            catch (Exception Ex)
            {

               
            }


        }

        private List<object> _SelectedItems = null;
        /// <summary>
        /// Assigning a different list instance triggers a new product query. Assigning the same
        /// instance again does nothing, so items added to or removed from an existing list are not
        /// picked up.
        /// </summary>
        public virtual List<object> SelectedItems
        {
            get
            {
                return _SelectedItems;
            }
            set
            {
                if (_SelectedItems == value)
                    return;
                _SelectedItems = value;
                RaisePropertyChanged("SelectedItems");
                remplirproduit();
            }
        }


        private List<object> _SelectedItem2s = null;
        /// <summary>
        /// Behaves like SelectedItems, but for the category2 selection, and feeds the same product
        /// query.
        /// </summary>
        public virtual List<object> SelectedItem2s
        {
            get
            {
                return _SelectedItem2s;
            }
            set
            {
                if (_SelectedItem2s == value)
                    return;
                _SelectedItem2s = value;
                RaisePropertyChanged("SelectedItem2s");
                remplirproduit();
            }
        }


        ObservableCollection<fournisseur> _Listefrss;
        public ObservableCollection<fournisseur> Listefrss
        {
            get
            {
                return _Listefrss;
            }
            set
            {

                if (_Listefrss == value)
                    return;
                _Listefrss = value;
                RaisePropertyChanged("Listefrss");
            }

        }


        ObservableCollection<category2> _Listemarques;
        public ObservableCollection<category2> Listemarques
        {
            get
            {
                return _Listemarques;
            }
            set
            {

                if (_Listemarques == value)
                    return;
                _Listemarques = value;
                RaisePropertyChanged("Listemarques");
            }

        }

        /// <summary>
        /// Rebuilds the product list from both selections. A null or empty selection means no
        /// filter on that field; a non-empty one keeps only products whose id is in it and drops
        /// products with no value there. E.g. suppliers 3 and 7 selected with no category2
        /// selection keeps typeproduitid 1 products of supplier 3 or 7 in any category.
        /// </summary>
        public void remplirproduit()
        {
            try
            {


                List<long> Listdistfam = new List<long>();
                List<int> Listdistsfam = new List<int>();


                if (SelectedItems != null && SelectedItems.Count > 0)
                {
                    // Items are cast to fournisseur. Any other item type yields null, and the
                    // resulting exception is caught, leaving the previous product list in place.
                    var distfam = SelectedItems.Select(x => x as fournisseur).ToList().Select(x => x.fournisseurid).ToList();
                    Listdistfam = distfam;
                }
                if (SelectedItem2s != null && SelectedItem2s.Count > 0)
                {
                    var distsfam = SelectedItem2s.Select(x => x as category2).ToList().Select(x => x.category2id).ToList();
                    Listdistsfam = distsfam;
                }

                // Results are ordered by supplier, then category2, then produitcode.
                var produitslist = mycontext.produitsviews.AsNoTracking().Where(x => x.typeproduitid == 1
                && (Listdistfam != null && Listdistfam.Any() ? x.fournisseurid != null && Listdistfam.Contains(x.fournisseurid.Value) : true)
                && (Listdistsfam != null && Listdistsfam.Any() ? x.category2id != null && Listdistsfam.Contains(x.category2id.Value) : true)

                ).OrderBy(x => x.fournisseurid).ThenBy(x => x.category2id).ThenBy(x => x.produitcode).ToList();
                // Assigns the backing field and raises the change notification directly, bypassing
                // the setter's equality check.
                _LookUpproduits = new ObservableCollection<produitsview>(produitslist);
                RaisePropertyChanged("LookUpproduits");





            }
            catch (Exception Ex)
            {

               
            }
        }


        public produitsview SelectedProduct { get; set; }


        ObservableCollection<produitsview> _LookUpproduits;
        /// <summary>
        /// The first read with nothing loaded fetches all typeproduitid 1 products and sorts them
        /// by produitcode in memory; unlike the filtered query, this one is tracked by mycontext.
        /// </summary>
        public ObservableCollection<produitsview> LookUpproduits
        {
            get
            {
                try
                {
                    if (_LookUpproduits == null)
                    {
                        var plist = mycontext.produitsviews.Where(x => x.typeproduitid == 1).ToList();

                        _LookUpproduits = new ObservableCollection<produitsview>(plist.OrderBy(v => v.produitcode));
                    }
                }
                catch (Exception Ex)
                {

                    
                }


                return _LookUpproduits;
            }
            set
            {
                if (_LookUpproduits == value)
                    return;
                _LookUpproduits = value;
                RaisePropertyChanged("LookUpproduits");
            }
        }

        public void remplirgriddet()
        {
        }


        /// <summary>
        /// Tab moves to the next grid cell instead of the next control. The sender must be a
        /// TableView, otherwise the cast fails and the exception is caught.
        /// </summary>
        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Tab)
                {
                    ((TableView)sender).MoveNextCell();
                    e.Handled = true;
                }

                base.OnPreviewKeyDown(e);
            }
            catch (Exception Ex)
            {


            }
        }

        private void btfiltrer_Click(object sender, RoutedEventArgs e)
        {

        }

        private void Viewclt_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                setproduct();
            }
            catch (Exception Ex)
            {

               
            }
        }


        private void btaddrowClick(object sender, RoutedEventArgs e)
        {
            try
            {
                setproduct();

            }
            catch (Exception Ex)
            {

              
            }
        }

        private void gridclt_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                base.OnPreviewKeyDown(e);
            }
            catch (Exception Ex)
            {

               
            }
        }

        /// <summary>
        /// Closes with a true result only when a product row is selected; with no selection the
        /// window simply stays open.
        /// </summary>
        private void setproduct()
        {
            try
            {
                if (SelectedProduct != null)
                {
                    DialogResult = true;
                    Close();
                }
            }
            catch (Exception Ex)
            {

                
            }
        }

        /// <summary>
        /// Here Tab confirms the current selection, unlike view_PreviewKeyDown where Tab moves
        /// between cells.
        /// </summary>
        private void Viewclt_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Tab)
                {
                    setproduct();
                }
                base.OnPreviewKeyDown(e);

            }
            catch (Exception Ex)
            {

            
            }
        }

        private void gridclt_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Tab)
                {
                    setproduct();
                }
                base.OnPreviewKeyDown(e);

            }
            catch (Exception Ex)
            {

               
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                gridclt.Focus();
            }
            catch (Exception Ex)
            {

                
            }
        }

        private void gridclt_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Deferred through the dispatcher so the focus call runs after the current loading
                // work rather than during it.
                Dispatcher.BeginInvoke(() =>
                {
                    GridControl gridViewInfo = (GridControl)sender;
                    gridViewInfo.View.SearchControl.Focus();
                });
            }
            catch (Exception Ex)
            {

                
            }
        }

        /// <summary>
        /// Closes with a false result and leaves SelectedProduct as it was.
        /// </summary>
        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DialogResult = false;
                Close();

            }
            catch (Exception Ex)
            {

                
            }
        }
    }
}
