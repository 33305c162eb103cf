/*
 * Code-behind for a user control that is its own data context, so its XAML bindings read its
 * properties and refresh through RaisePropertyChanged. The user picks a kind of element (products,
 * sizes or colours) and the SelectedType setter switches between two grids, filling the secondary
 * grid with size or colour rows read from a lazily created departmentContext. The other properties
 * are notifying holders for supplier, season, web category, department, family and sub-family
 * selections. Unloading the main grid detaches its items and hides the error tab, and the close
 * button removes this view from the default menu by its key.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Galvalia.Model;
using Dapper;
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.Xpf;
using System.Data.Common;
using System.Windows.Media;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour produitstoupdateView.xaml
    /// </summary>
    public partial class produitstoupdateView : UserControl, INotifyPropertyChanged
    {
       
        /// <summary>
        /// Backing field for mycontext; it stays null until the first read or an explicit
        /// assignment.
        /// </summary>
        private departmentContext _context = null;
        public departmentContext mycontext
        {
            set { _context = value; RaisePropertyChanged("mycontext"); }
            // The first read creates a departmentContext and caches it, so later reads share one
            // instance; assigning null makes the next read create a fresh one.
            get { return _context ?? (_context = new departmentContext()); }
            

        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Property names are passed as plain strings, so a binding refreshes only when the string
        /// matches the property name exactly.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }

        }
        public ListCollectionView Viewtypeelements
        {
            // Each read wraps whatever TypeElementToAdded holds at that moment in a new
            // ListCollectionView, so two reads never share current item, sort or filter state.
            get { return new ListCollectionView(TypeElementToAdded); }
        }

        /// <summary>
        /// The constructor replaces this initial empty collection with the three type options.
        /// </summary>
        ObservableCollection<ElementToAdded> TypeElementToAdded = new ObservableCollection<ElementToAdded>();
        ObservableCollection<fournisseur> _LookUpfournisseurs = new ObservableCollection<fournisseur>();
       
        public produitstoupdateView()
        {
            try
            {
                this.InitializeComponent();
                this.DataContext = this;
                // The ids 0, 1 and 2 are the values the SelectedType setter branches on.
                TypeElementToAdded = new ObservableCollection<ElementToAdded> { new ElementToAdded(0, "Produits"), new ElementToAdded(1, "Tailles"), new ElementToAdded(2, "Couleurs") };

                RaisePropertyChanged("TypeElementToAdded");

                // The backing field is assigned directly, bypassing the setter, so no grid
                // visibility or data loading happens at construction; Mytypeid ends up 0. An
                // exception anywhere in this block skips the remaining steps with no further
                // action.
                selectedType = TypeElementToAdded.Where(x => x.typeid == 0).FirstOrDefault();
                RaisePropertyChanged("selectedType");
                Mytypeid = selectedType.typeid;
                RaisePropertyChanged("Mytypeid");
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Depth-first search: for each child in order, it returns the child if it is a T whose
        /// FrameworkElement name equals childName, otherwise it searches that child's subtree
        /// before the next sibling. It returns null when nothing matches or an exception occurs.
        /// </summary>
        private T FindChild<T>(DependencyObject parent, string childName)
        where T : DependencyObject
        {
            try
            {
                int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
                for (int i = 0; i < childrenCount; i++)
                {
                    var child = VisualTreeHelper.GetChild(parent, i);

                    // A T that is not a FrameworkElement yields a null name, so it matches only
                    // when childName is null.
                    T childType = child as T;
                    if (childType != null)
                    {
                        // If the child's name is set for search
                        if ((child as FrameworkElement)?.Name == childName)
                        {
                            // if the child's name is of the request name
                            return (T)child;
                        }
                    }

                    // recursively drill down the tree
                    T foundChild = FindChild<T>(child, childName);

                    // If the child is found, stop so we do not overwrite the found child. 
                    if (foundChild != null) return foundChild;

                }
            }
            catch (Exception ex)
            {
            }
            return null;
        }
        public int Mytypeid { get; set; }
       ElementToAdded selectedType;
        public ElementToAdded SelectedType
        {
            // Assigning the current value does nothing. Assigning null raises the change but
            // leaves both grids as they were.
            set
            {
                if (selectedType == value) return;
                selectedType = value;
                RaisePropertyChanged("SelectedType");
                if (SelectedType != null)
                {

                    // The category lookup is hidden for every non-null selection, whatever the
                    // type id.
                    myLookcategorie.Visibility = Visibility.Collapsed;
                    // Id 4 is treated like products even though the constructor's list only offers
                    // 0, 1 and 2.
                    if ((SelectedType.typeid == 0) || (SelectedType.typeid == 4))
                    {
                        gridControl.Visibility = Visibility.Visible;
                        gridControltype.Visibility = Visibility.Collapsed;

                    }
                    else
                    {
                        gridControl.Visibility = Visibility.Collapsed;
                        gridControltype.Visibility = Visibility.Visible;
                        // For an id other than 0, 1, 2 or 4, data stays null and the secondary
                        // grid keeps its previous rows while becoming visible.
                        object data = null;
                        if (SelectedType.typeid == 1)
                        {
                            
                            // ToList materialises the projection, so the grid receives a list of
                            // anonymous rows with four columns.
                            data = mycontext.tailles.Select(x => new { x.tailleid, x.libelleweb, x.webid, x.ordre }).ToList();

                        }
                       else if (SelectedType.typeid == 2)
                        {

                            // Distinct compares both projected fields together: two colours with
                            // the same label and web id 12 yield one row, while the same label
                            // with web ids 12 and 13 yields two.
                            data = mycontext.couleurs.Select(x => new { x.libelleweb, x.webid }).Distinct().ToList();

                        }
                        if (data != null)
                            gridControltype.ItemsSource = data;
                    }
                }
            }
            get { return selectedType; }
        }

        private void Rr_Closed(object sender, EventArgs e)
        {
            
        }

        private void WindowsFormsHost_ChildChanged(object sender, System.Windows.Forms.Integration.ChildChangedEventArgs e)
        {
        }

        private void DXTabControl_SelectionChanged_3(object sender, DevExpress.Xpf.Core.TabControlSelectionChangedEventArgs e)
        {

        }
        #region grid
        private void TableView_CustomCellAppearance(object sender, DevExpress.Xpf.Grid.CustomCellAppearanceEventArgs e)
        {
        }
        private void gridControl_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The sender is cast rather than read from the field, so its items are detached
                // even if the field has already been cleared.
                DevExpress.Xpf.Grid.GridControl s = (DevExpress.Xpf.Grid.GridControl)sender;
                                
                s.ItemsSource = null;
                gridControl = null;
               
                // Hidden, unlike Collapsed, keeps the tab's layout space reserved.
                taberreur.Visibility = Visibility.Hidden;


            }
            catch (Exception ex)
            {
            }
        }

        private void btclose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The menu entry is identified by this literal key; any failure while removing it
                // is caught with no further action.
                ViewModels.DevAVDbViewModel.DefaultMenu.RemoveByid("produitstoupdateView");
            }
            catch (Exception ex)
            {
            }
        }


        #endregion grid
        /// <summary>
        /// These auto-properties raise no change notification, so code-side assignments are not
        /// pushed to bindings.
        /// </summary>
        public virtual long? Myfournisseurid { get; set; }
        public virtual int? Mycategoriewebid { get; set; }
        fournisseur _SelectedFournisseur;
        public fournisseur SelectedFournisseur
        {
            get
            { return _SelectedFournisseur; }
            set
            {
                // This comparison uses == as defined for fournisseur, so another instance that ==
                // reports equal is ignored without notification.
                if (_SelectedFournisseur == value) return;
                _SelectedFournisseur = value;
                RaisePropertyChanged("SelectedFournisseur");
            }
        }
        System.Collections.Generic.List<object> selectedsaisons;
        System.Collections.Generic.List<object> selectedcategorywebs;
        object selectedcategory;
        System.Collections.Generic.List<object> selectedrayon;
        System.Collections.Generic.List<object> selectedfamilles;
        System.Collections.Generic.List<object> selectedsousfamilles;
        public System.Collections.Generic.List<object> Selectedsaisons
        {
            get
            { return selectedsaisons; }
            set
            {
                // != on List<object> compares references: assigning a new list with the same items
                // notifies, while adding to or removing from the current list does not.
                if (selectedsaisons != value)
                {
                    selectedsaisons = value;
                    RaisePropertyChanged("Selectedsaisons");
                }
            }
        }
        public System.Collections.Generic.List<object> Selectedcategorywebs
        {
            get
            { return selectedcategorywebs; }
            set
            {
                if (selectedcategorywebs != value)
                {
                    selectedcategorywebs = value;
                    RaisePropertyChanged("Selectedcategorywebs");
                }
            }
        }
        public object Selectedcategory
        {
            get
            { return selectedcategory; }
            set
            {
                // Reference equality means a boxed value type is always a new object: assigning
                // the number 5 twice raises the change both times.
                if (!object.ReferenceEquals(selectedcategory, value))
                {
                    selectedcategory = value;
                    RaisePropertyChanged("Selectedcategory");
                  
                        
                }
            }
        }
        public System.Collections.Generic.List<object> Selectedrayons
        {
            get
            { return selectedrayon; }
            set
            {
                if (selectedrayon != value)
                {
                    selectedrayon = value;

                    RaisePropertyChanged("Selectedrayons");
                   
                }
            }
        }

       
        public System.Collections.Generic.List<object> Selectedfamilles
        {
            get
            { return selectedfamilles; }
            set
            {
                if (selectedfamilles != value)
                {
                    selectedfamilles = value;
                    RaisePropertyChanged("Selectedfamilles");
                }
            }
        }
        public System.Collections.Generic.List<object> Selectedsousfamilles
        {
            get
            { return selectedsousfamilles; }
            set
            {
                if (selectedsousfamilles != value)
                {
                    selectedsousfamilles = value;
                    RaisePropertyChanged("Selectedsousfamilles");
                }
            }
        }
        ProgressDialog pb;
        System.Collections.Generic.List<produit> selectedProducts;

        ObservableCollection<synthesevente> _Listedet2s;
        ObservableCollection<synthesevente> _Listedet3s;

        ObservableCollection<synthesevente> _Listedets;

        ObservableCollection<categorieweb> _LookUpcategoriewebs;
        ObservableCollection<sousfamille> _sousfamilles;
        ObservableCollection<famille> _familles;
        ObservableCollection<category4> _saisons;
        ObservableCollection<category> _rayons;



    }


}
