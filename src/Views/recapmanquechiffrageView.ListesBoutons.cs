/*
 * A WPF user control that shows detail rows in a DevExpress grid and reacts to a toolbar of
 * buttons. InitializeComponent builds the layout in code and binds the date editors and the grid
 * to properties of the control itself, so the property setters raise PropertyChanged to keep the
 * screen in step. The display button calls Afficher, the print buttons pass Listedets to mycalcul
 * under two report names, export hands the grid's visible columns to an exportinfo window, and
 * configuration opens an edit view in a tab. Most handlers discard any exception, but export shows
 * its message.
 */
using DevExpress.Xpf.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Editors;
using TableView = DevExpress.Xpf.Grid.TableView;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour recapmanquechiffrageView
    /// </summary>
    public partial class recapmanquechiffrageView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// The grid's ItemsSource is bound to this property, and both print handlers read it, so
        /// assigning a new collection refreshes the grid and changes what gets printed.
        /// </summary>
        public ObservableCollection<vdetficheprodchiffrage> Listedets
        {
            get
            {
                try
                {
                    return _Listedets;
                }
                catch (Exception ex)
                {
                }
                return null;
            }
            set
            {
                _Listedets = value;
                RaisePropertyChanged("Listedets");
            }
        }
        public List<object> Selectedsites
        {
            get
            {
                return selectedsites;
            }
            set
            {
                selectedsites = value;
                RaisePropertyChanged("Selectedsites");
            }
        }

        /// <summary>
        /// Loaded lazily on the first get with AsNoTracking, so the context does not track the site
        /// entities. Later gets return the cached collection. If the query throws, null is returned
        /// and _sites stays null, so the next get runs the query again.
        /// </summary>
        public ObservableCollection<site> sites
        {
            get
            {
                try
                {
                    if (_sites == null)
                    { _sites = new ObservableCollection<site>(mycontext.sites.AsNoTracking()); }

                    return _sites;
                }
                catch (Exception ex)
                {
                }
                return null;
            }
            set
            {
                _sites = value;
                RaisePropertyChanged("sites");
            }
        }

        private void btnfiltre_Click(object sender, RoutedEventArgs e)
        {
        }

        private void SimpleButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private void SimpleButton_Click_1(object sender, RoutedEventArgs e)
        {
        }

        private void btremplir_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Afficher is called with a null argument, and any exception it throws is discarded
        /// without a message.
        /// </summary>
        private void bafficher_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Afficher(null);
            }

            catch (Exception ee)
            {
            }
        }

        private void SplitButton_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Handles the main part of the "Imprimer" split button. btprint3_Click sends the same
        /// Listedets but with the report name "listemanquechiffrage3".
        /// </summary>
        private void bprint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                mycalcul.Printficheprodchiffrage(Listedets, "listemanquechiffrage2");
            }
            catch (Exception ex)
            {
            }
        }

        private string indicateurlib { get; set; }

        private  void btprint2_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Creates a detailMasterViewModel keyed by this view's name and the edit type, with this
        /// control as its ParentViewModel. It puts the view model in an EditMasterView, wraps that
        /// in a TabItem and shows it through the default menu.
        /// </summary>
        private void btconfig_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string type = "EditMasterrecapmanquechiffrageView";
                var vm = detailMasterViewModel.Create(null, "recapmanquechiffrageView", type);
                vm.ParentViewModel = this;
                var vue = new EditMasterView(null);
                vue.DataContext = vm;
                var tb2 = new TabItem(vue, "MasterViewrecapmanquechiffrageView", type, null);
                DevAVDbViewModel.DefaultMenu.Showdetail(tb2);

            }
            catch (Exception ex)
            {
            }
        }

        private void btprint3_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                mycalcul.Printficheprodchiffrage(Listedets, "listemanquechiffrage3");
            }
            catch (Exception ex)
            {
            }
        }

        private void betat_Click(object sender, RoutedEventArgs e)
        {
           
        }


        /// <summary>
        /// Adds one exportdata row per visible column, in display order, holding the field name and
        /// the header text. For example, three visible columns give three rows. A column whose
        /// Header is null makes ToString throw, and the message box then shows that error. The grid
        /// itself is passed along as gridcontrolfinal.
        /// </summary>
        private void btexport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var myExpo = new exportinfo("recapmanquechiffrage");

                var mygrid = this.gridControl;
                var mycols = TableView.VisibleColumns.ToList();
                List<exportdata> mylist = new List<exportdata>();

                foreach (GridColumn column in mycols)
                {
                    mylist.Add(new exportdata { colonne = column.FieldName, libelle = column.Header.ToString() });
                }
                myExpo.gridControl2.ItemsSource = mylist;

                var smc = TableView.DataContext;

                myExpo.gridcontrolfinal = mygrid;

                myExpo.Show();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        private void gridControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

        }

        // The controls that InitializeComponent builds (this view has no XAML).
        private bool _contentLoaded;
        internal System.Windows.Controls.Grid grid0;
        internal DateEdit mydatedebut;
        internal DateEdit mydatefin;
        internal ComboBoxEdit comboindicateur;
        internal ComboBoxEdit comboindicateur2;
        internal DevExpress.Xpf.LayoutControl.LayoutItem lbgroupe;
        internal DevExpress.Xpf.LayoutControl.LayoutItem lbgroupe2;
        internal SimpleButton bafficher;
        internal SimpleButton btexport;
        internal SimpleButton btconfig;
        internal SimpleButton btclose;
        internal GridControl gridControl;
        internal DevExpress.Xpf.Grid.TableView TableView;

        /// <summary>
        /// The _contentLoaded flag turns every call after the first into a no-op, so the controls
        /// are never built twice. Row 0 sizes to the toolbar and row 1 gives the grid the remaining
        /// height. Bindings set Source to this, so they do not depend on DataContext. The combos
        /// read indicateurs and indicateur2s once, when they are built. The detail print button
        /// appears only in the split button's popup.
        /// </summary>
        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;
            _contentLoaded = true;

            grid0 = new System.Windows.Controls.Grid();
            grid0.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid0.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            var barre = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new Thickness(5) };

            mydatedebut = new DateEdit { Width = 120, Margin = new Thickness(2) };
            mydatedebut.SetBinding(BaseEdit.EditValueProperty, new System.Windows.Data.Binding("datedebut") { Source = this, Mode = System.Windows.Data.BindingMode.TwoWay });
            barre.Children.Add(mydatedebut);

            mydatefin = new DateEdit { Width = 120, Margin = new Thickness(2) };
            mydatefin.SetBinding(BaseEdit.EditValueProperty, new System.Windows.Data.Binding("datefin") { Source = this, Mode = System.Windows.Data.BindingMode.TwoWay });
            barre.Children.Add(mydatefin);

            comboindicateur = new ComboBoxEdit { Width = 150, DisplayMember = "libelle", ItemsSource = indicateurs };
            lbgroupe = new DevExpress.Xpf.LayoutControl.LayoutItem { Content = comboindicateur, Margin = new Thickness(2) };
            barre.Children.Add(lbgroupe);

            comboindicateur2 = new ComboBoxEdit { Width = 150, DisplayMember = "libelle", ItemsSource = indicateur2s };
            lbgroupe2 = new DevExpress.Xpf.LayoutControl.LayoutItem { Content = comboindicateur2, Margin = new Thickness(2) };
            barre.Children.Add(lbgroupe2);

            bafficher = new SimpleButton { Content = "Afficher", Margin = new Thickness(2) };
            bafficher.Click += bafficher_Click;
            barre.Children.Add(bafficher);

            btexport = new SimpleButton { Content = "Exporter", Margin = new Thickness(2) };
            btexport.Click += btexport_Click;
            barre.Children.Add(btexport);

            var btprint3 = new SimpleButton { Content = "Imprimer (détail)" };
            btprint3.Click += btprint3_Click;

            var btprint = new SplitButton { Content = "Imprimer", Margin = new Thickness(2) };
            btprint.Click += bprint_Click;
            btprint.PopupContent = btprint3;
            barre.Children.Add(btprint);

            btconfig = new SimpleButton { Content = "Configuration", Margin = new Thickness(2) };
            btconfig.Click += btconfig_Click;
            barre.Children.Add(btconfig);

            btclose = new SimpleButton { Content = "Fermer", Margin = new Thickness(2) };
            btclose.Click += btclose_Click;
            barre.Children.Add(btclose);

            System.Windows.Controls.Grid.SetRow(barre, 0);
            grid0.Children.Add(barre);

            gridControl = new GridControl();
            TableView = new DevExpress.Xpf.Grid.TableView();
            gridControl.View = TableView;
            gridControl.SetBinding(DataControlBase.ItemsSourceProperty, new System.Windows.Data.Binding("Listedets") { Source = this });
            gridControl.MouseDoubleClick += gridControl_MouseDoubleClick;
            gridControl.Unloaded += gridControl_Unloaded;
            System.Windows.Controls.Grid.SetRow(gridControl, 1);
            grid0.Children.Add(gridControl);

            Content = grid0;
        }
    }
}
