/*
 * This is the code-behind of a WPF user control for a sales-summary screen. It sets itself as its
 * own DataContext, so the XAML binds directly to its properties: the date range, the chosen
 * supplier, the filter selections and two lists of grouping indicators. Every property change is
 * reported through RaisePropertyChanged, except the two auto-implemented dates. A shared
 * department context is created on first access and disposed when the close button is clicked. One
 * permission check decides whether the TTC total columns and the chart area are shown.
 */
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.ViewBehaviors;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using MimeKit;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net.Mail;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using Microsoft.Web.WebView2.Core;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour syntheseeventeView.xaml
    /// </summary>
    public partial class syntheseventeView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for mycontext. It stays null until the getter first runs, and
        /// btclose_Click disposes the instance it holds.
        /// </summary>
        private departmentContext _context;
        ObservableCollection<indicateurstat> _indicateur2s;
        ObservableCollection<indicateurstat> _indicateurs;
        private long? _Myfournisseurid = null;
        private fournisseur _SelectedFournisseur;
        private List<object> selectedsaisons;
        private List<object> selectedrayon;
        private List<object> selectedfamilles;
        private List<object> selectedtailles;
        private List<object> selectedcouleurs;
        private List<object> selectedsousfamilles;
        ProgressDialog pb;
        /// <summary>
        /// The getter creates a departmentContext on first read and then returns that same
        /// instance. Setting it replaces the instance and notifies bindings. Setting null makes the
        /// next read create a fresh one.
        /// </summary>
        public departmentContext mycontext
        {
            get
            {
                return _context ?? (_context = new departmentContext());
            }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The property names passed in must match the property names exactly, otherwise the
        /// bindings on this control (its own DataContext) do not refresh.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        private ObservableCollection<fournisseur> _LookUpfournisseurs = new ObservableCollection<fournisseur>();
        private ObservableCollection<synthesevente> _Listedet2s;
        private ObservableCollection<synthesevente> _Listedet3s;
        private ObservableCollection<synthesevente> _Listedets;
        private ObservableCollection<sousfamille> _sousfamilles;
        private ObservableCollection<famille> _familles;
        private ObservableCollection<taille> _tailles;
        private ObservableCollection<couleur> _couleurs;
        private ObservableCollection<category4> _saisons;
        private ObservableCollection<category> _rayons;
        public syntheseventeView()
        {
            // Any exception in these steps is swallowed, and the steps after the failing one are
            // skipped. For example, a missing grid column stops the visibility settings that
            // follow it.
            try
            {
                InitializeComponent();
                // Pointing DataContext at the control itself lets the XAML bindings resolve to the
                // properties declared below.
                this.DataContext = this;
                // The default range covers today only. If today is day D, the range runs from D
                // 00:00 to D 23:59:00, overriding the datefin initializer, which is midnight.
                datedebut = DateTime.Now.Date;
                datefin = DateTime.Now.Date.AddHours(23).AddMinutes(59);
                // Prompts bindings to read indicateurs again, which builds the sorted list through
                // its lazy getter.
                RaisePropertyChanged("indicateurs");
                comboindicateur.SelectedIndex = 0;
                // The single boolean returned here controls both total columns and the chart grid
                // together.
                bool showv = mydbinit.verifdroitbyname("showinfovente");
                gridControl.Columns["totalttcnet"].Visible = showv;
                gridControl.Columns["totalttc"].Visible = showv;
                grdgraphic.Visibility = showv == false ? Visibility.Collapsed : Visibility.Visible;
                // The date combo label is shown only when modesynthesevente is strictly positive.
                // Zero or negative values collapse it.
                lbcombodate.Visibility = mydbinit.modesynthesevente > 0 ? Visibility.Visible : Visibility.Collapsed;
            }
            catch (Exception)
            {
            }
        }
        private List<object> selectedsites;
        /// <summary>
        /// The setter compares by reference. Changing the contents of the current list and
        /// assigning it again raises no notification, so a new list instance is needed to refresh
        /// bindings.
        /// </summary>
        public List<object> Selectedsaisons
        {
            get { return selectedsaisons; }
            set { if (selectedsaisons != value) { selectedsaisons = value; RaisePropertyChanged("Selectedsaisons"); } }
        }
        private ObservableCollection<site> _sites;
        /// <summary>
        /// Built lazily with ten entries, ids 0 to 9. The first entry has an empty libelle. Here
        /// priorite equals id, so sorting leaves the order 0..9 unchanged.
        /// </summary>
        public ObservableCollection<indicateurstat> indicateur2s
        {
            get
            {
                try
                {
                    if (_indicateur2s == null)
                    {
                        _indicateur2s = new ObservableCollection<indicateurstat>
                    {
                        new indicateurstat() { id = 0 , libelle = "", priorite = 0 },
                        new indicateurstat() { id = 1 , libelle = "Site", priorite = 1 },
                        new indicateurstat() { id = 2 , libelle = "Fournisseur", priorite = 2 },
                        new indicateurstat() { id = 3 , libelle = "Rayon", priorite = 3 },
                        new indicateurstat() { id = 4 , libelle = "Saison", priorite = 4 },
                        new indicateurstat() { id = 5 , libelle = "Sous Famille", priorite = 5 },
                        new indicateurstat() { id = 6 , libelle = "Famille", priorite = 6 },
                        new indicateurstat() { id = 7 , libelle = "Journee", priorite = 7 },
                        new indicateurstat() { id = 8 , libelle = "Mois", priorite = 8 },
                       new indicateurstat() { id = 9 , libelle = "%Remise", priorite = 9 }

                    };
                        // OrderBy returns a new sequence, so the field is replaced by a fresh
                        // collection ordered by priorite rather than by declaration order.
                        _indicateur2s = new ObservableCollection<indicateurstat>(_indicateur2s.OrderBy(x => x.priorite));

                    }
                    return _indicateur2s;
                }
                catch (Exception ex)
                {
                }
                // Null is returned only when building the list throws.
                return null;
            }
            set { _indicateur2s = value; RaisePropertyChanged("indicateur2s"); }
        }

        /// <summary>
        /// Built lazily with sixteen entries whose id and priorite differ. For example, "Produit
        /// CT" (id 6, priorite 1) sorts before "Produit" (id 1, priorite 2), and "%Remise" (id 16)
        /// moves from mid-list to last. Consumers must therefore identify an entry by id, not by
        /// position.
        /// </summary>
        public ObservableCollection<indicateurstat> indicateurs
        {
            get
            {
                try
                {
                    if (_indicateurs == null)
                    {
                        _indicateurs = new ObservableCollection<indicateurstat>
                    {
                        new indicateurstat() { id = 1 , libelle = "Produit", priorite = 2 },
                        new indicateurstat() { id = 6 , libelle = "Produit CT", priorite = 1 },
                         new indicateurstat() { id = 11 , libelle = "Fournisseur", priorite = 3 },
                        new indicateurstat() { id = 5 , libelle = "Vendeur", priorite = 4 },
                        new indicateurstat() { id = 2 , libelle = "Couleur", priorite = 5 },
                        new indicateurstat() { id = 3 , libelle = "Taille", priorite = 6 },
                        new indicateurstat() { id = 4 , libelle = "Site", priorite = 7 },
                        new indicateurstat() { id = 7 , libelle = "Rayon", priorite = 8 },
                        new indicateurstat() { id = 8 , libelle = "Saison", priorite = 9 },
                        new indicateurstat() { id = 9 , libelle = "Sous Famille", priorite = 10 },
                        new indicateurstat() { id = 10 , libelle = "Famille", priorite = 11 },
                        new indicateurstat() { id = 16 , libelle = "%Remise", priorite = 16 },
                        new indicateurstat() { id = 12 , libelle = "Heure", priorite = 12 },
                        new indicateurstat() { id = 13 , libelle = "Journee", priorite = 13 },
                        new indicateurstat() { id = 14 , libelle = "Semaine", priorite = 14 },
                        new indicateurstat() { id = 15 , libelle = "Mois", priorite = 15 }
                    };
                        // Sorting here is what fixes the display order, since the literal above is
                        // not listed in priorite order.
                        _indicateurs = new ObservableCollection<indicateurstat>(_indicateurs.OrderBy(x => x.priorite));
                    }
                    return _indicateurs;
                }
                catch (Exception ex)
                {

                }
                return null;
            }
            set { _indicateurs = value; RaisePropertyChanged("indicateurs"); }
        }
        private void MyPrint(object obj)
        {

        }


        private void Rr_Closed(object sender, EventArgs e)
        {
        }
        private void WindowsFormsHost_ChildChanged(object sender, ChildChangedEventArgs e)
        {

        }
        private void DXTabControl_SelectionChanged_3(object sender, TabControlSelectionChangedEventArgs e)
        {

        }
        /// <summary>
        /// Raises PropertyChanged only when the value actually changes. Assigning the same id, or
        /// null twice, is ignored.
        /// </summary>
        public virtual System.Nullable<long> Myfournisseurid
        {
            get
            {
                return _Myfournisseurid;
            }
            set
            {
                if (_Myfournisseurid == value)
                    return;
                _Myfournisseurid = value;
                RaisePropertyChanged("Myfournisseurid");

            }
        }



        /// <summary>
        /// These auto-properties raise no PropertyChanged, so bindings do not refresh when code
        /// assigns them. The constructor resets both, moving datefin to 23:59.
        /// </summary>
        public virtual DateTime? datedebut { get; set; } = DateTime.Now.Date;
        public virtual DateTime? datefin { get; set; } = DateTime.Now.Date;

        public fournisseur SelectedFournisseur
        {
            get { return _SelectedFournisseur; }
            set
            {
                if (_SelectedFournisseur == value)
                    return;
                _SelectedFournisseur = value;
                RaisePropertyChanged("SelectedFournisseur");
            }
        }

        /// <summary>
        /// Passes the conditional-formatting value straight through as the cell appearance. Setting
        /// Handled tells the grid to use that result instead of computing its own.
        /// </summary>
        private void TableView_CustomCellAppearance(object sender, CustomCellAppearanceEventArgs e)
        {
            try
            {
                e.Result = e.ConditionalValue;
                e.Handled = true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Detaches the data source when the grid unloads and clears the gridControl field. Any
        /// later code that reads gridControl gets null.
        /// </summary>
        private void gridControl_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                GridControl g = sender as GridControl;
                g.ItemsSource = null;
                gridControl = null;

            }
            catch (Exception )
            {
            }
        }

        /// <summary>
        /// Removes this view's entry from the default menu by its id string, then disposes the
        /// shared context. If the removal throws, the catch swallows it and Dispose does not run.
        /// </summary>
        private void btclose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Galvalia.ViewModels.DevAVDbViewModel.DefaultMenu.RemoveByid("syntheseventeView");
                mycontext.Dispose();
            }
            catch (System.Exception ex)
            {
            }
        }

        /// <summary>
        /// The Selected* properties below share the same pattern: a reference-equality check, then
        /// notification under the property's own name.
        /// </summary>
        public List<object> Selectedrayons
        {
            get { return selectedrayon; }
            set { if (selectedrayon != value) { selectedrayon = value; RaisePropertyChanged("Selectedrayons"); } }
        }
        public List<object> Selectedfamilles
        {
            get { return selectedfamilles; }
            set { if (selectedfamilles != value) { selectedfamilles = value; RaisePropertyChanged("Selectedfamilles"); } }
        }
        public List<object> Selectedtailles
        {
            get { return selectedtailles; }
            set { if (selectedtailles != value) { selectedtailles = value; RaisePropertyChanged("Selectedtailles"); } }
        }
        public List<object> Selectedcouleurs
        {
            get { return selectedcouleurs; }
            set { if (selectedcouleurs != value) { selectedcouleurs = value; RaisePropertyChanged("Selectedcouleurs"); } }
        }
        public List<object> Selectedsousfamilles
        {
            get { return selectedsousfamilles; }
            set { if (selectedsousfamilles != value) { selectedsousfamilles = value; RaisePropertyChanged("Selectedsousfamilles"); } }
        }

    }

}
