/*
 * A WPF product picker: on creation it loads the unblocked suppliers (fournisseur) and unblocked
 * category2 entries as filter lists, and each time either selection list is replaced it queries
 * produitsviews again for rows with typeproduitid 1 that match the chosen suppliers and
 * categories. The grid shows LookUpproduits, which is filled lazily on first read if no filter
 * query has run yet. Double-click, Enter or the add button close the dialog with DialogResult
 * true, but only once SelectedProduct holds a value; cancel closes it with false. All queries
 * share the one lazily created context, and every handler swallows exceptions, so a failure leaves
 * the current lists unchanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Galvalia.Model;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Net.Http.Headers;
using Syncfusion.XlsIO;
using Syncfusion.Data;
using System.Net.NetworkInformation;
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Grid;
using Microsoft.EntityFrameworkCore;
using System.Security.Cryptography;
using System.Drawing.Printing;
using System.IO.Ports;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour produitfindView.xaml
    /// </summary>
    public partial class produitfindView : Window, INotifyPropertyChanged
    {
        private departmentContext _context;
        protected departmentContext mycontext
        {
            // The context is created on first access and then reused by every later query;
            // assigning a new one replaces it and raises a change notification.
            get => _context ??= new departmentContext();
            set
            {
                _context = value;
                RaisePropertyChanged(nameof(mycontext));
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        void RaisePropertyChanged(string propertyName) { if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(propertyName)); } }
        private int Mysiteid { get; set; }

        private object Windowparent;
        private int Modeid;
        public produitfindView()
        {
            // Any exception here is swallowed, including one from InitializeComponent, so the
            // filter lists can remain null.
            try
            {
                InitializeComponent();

                DataContext = this;

                // The window takes 80% of the primary screen in each dimension; for example, a
                // 1920x1080 screen gives a 1536x864 window.
                this.Height = SystemParameters.PrimaryScreenHeight * 0.8;
                this.Width = SystemParameters.PrimaryScreenWidth * 0.8;

                // Read without change tracking; suppliers are sorted by code, while the category
                // list keeps the database order.
                Listefrss = new ObservableCollection<fournisseur>(mycontext.fournisseurs.AsNoTracking().Where(x => x.bloque == false).OrderBy(x => x.fournisseurcode));
                Listemarques = new ObservableCollection<category2>(mycontext.categories2.AsNoTracking().Where(x => x.bloque == false ));
            }
            catch (Exception ex)
            {
            }
        }



        private List<object> _SelectedItems;

        public virtual List<object> SelectedItems
        {
            get { return _SelectedItems; }
            set
            {
                // Equality is by reference, so only assigning a new list instance triggers a
                // refresh; adding items to the current list in place does not re-query.
                if (_SelectedItems == value)
                {
                    return;
                }

                _SelectedItems = value;
                RaisePropertyChanged(nameof(SelectedItems));
                // The product query runs synchronously on every assignment of a new selection
                // list.
                remplirproduit();
            }
        }
        private List<object> _SelectedItem2s;

        public virtual List<object> SelectedItem2s
        {
            get { return _SelectedItem2s; }
            set
            {
                if (_SelectedItem2s == value)
                {
                    return;
                }

                _SelectedItem2s = value;
                RaisePropertyChanged(nameof(SelectedItem2s));
                // Same refresh as for SelectedItems; the two selections are combined inside
                // remplirproduit.
                remplirproduit();
            }
        }
        private ObservableCollection<fournisseur> _Listefrss;

        public ObservableCollection<fournisseur> Listefrss
        {
            get { return _Listefrss; }
            set
            {
                if (_Listefrss == value)
                {
                    return;
                }

                _Listefrss = value;
                RaisePropertyChanged(nameof(Listefrss));
            }
        }
        private ObservableCollection<category2> _Listemarques;

        public ObservableCollection<category2> Listemarques
        {
            get { return _Listemarques; }
            set
            {
                if (_Listemarques == value)
                {
                    return;
                }

                _Listemarques = value;
                RaisePropertyChanged(nameof(Listemarques));
            }
        }

        public void remplirproduit()
        {
            try
            {
                // An empty list means no restriction on that dimension in the query below.
                List<long> Listdistfam = new List<long>();
                List<int> Listdistsfam = new List<int>();

               
                if (this.SelectedItems != null && this.SelectedItems.Count > 0)
                {
                    // Items are cast with as, so an item that is not a fournisseur becomes null
                    // and reading its id throws; the catch then leaves the previous product list
                    // shown.
                    List<long> Listdistfams = this.SelectedItems.Select(x => x as fournisseur).ToList().Select(x => x.fournisseurid).ToList();

                    Listdistfam = Listdistfams.ToList();
                }

                if (this.SelectedItem2s != null && this.SelectedItem2s.Count > 0)
                {
                    List<int> Listdistsfams = this.SelectedItem2s.Select(x => x as category2).ToList().Select(x => x.category2id).ToList();

                    Listdistsfam = Listdistsfams.ToList();
                }


                // A non-empty filter keeps only rows whose key is in it and drops rows with a null
                // key. For example, suppliers {3, 7} and no categories give every type-1 product
                // of supplier 3 or 7, ordered by supplier, then category, then code.
                List<produitsview> ListPieces = mycontext.produitsviews.AsNoTracking()
                    .Where(x => x.typeproduitid == 1 && (Listdistfam != null && Listdistfam.Any() ? (x.fournisseurid != null && Listdistfam.Contains((long)x.fournisseurid)) : true) && (Listdistsfam != null && Listdistsfam.Any() ? (x.category2id != null && Listdistsfam.Contains((int)x.category2id)) : true))
                    .OrderBy(x => x.fournisseurid).ThenBy(x => x.category2id).ThenBy(x => x.produitcode).ToList();

                // Writes the backing field and raises the change itself, which skips the reference
                // check in the setter.
                _LookUpproduits = new ObservableCollection<produitsview>(ListPieces);

                RaisePropertyChanged(nameof(LookUpproduits));
            }
            catch (Exception ex)
            {
            }
        }


        public produitsview SelectedProduct { get; set; }
        public ObservableCollection<produitsview> LookUpproduits
        {
            get
            {
                try
                {
                    // This first-read load covers all type-1 products sorted by code only, and
                    // unlike the filtered query it runs with change tracking.
                    if (_LookUpproduits == null)
                    {
                        List<produitsview> ListPieces = mycontext.produitsviews.Where(x => x.typeproduitid == 1).ToList();

                        _LookUpproduits = new ObservableCollection<produitsview>(ListPieces.OrderBy(v => v.produitcode));

                    }
                }
                catch (Exception ex)
                {
                }
                return _LookUpproduits;
            }
            set
            {
                if (_LookUpproduits == value)
                {
                    return;
                }

                _LookUpproduits = value;
                RaisePropertyChanged(nameof(LookUpproduits));
            }

        }

        private ObservableCollection<produitsview> _LookUpproduits;
        public void remplirgriddet()
        {
        }
        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Enter moves to the next cell of the table view instead of its default behaviour,
                // and marking the event handled stops it from going further.
                if (e.Key == Key.Enter)
                {
                    ((TableView)sender).MoveNextCell();
                    e.Handled = true;
                }

                // Call the base version of the method
                base.OnPreviewKeyDown(e);
            }
            catch (Exception ex)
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
                // Double-click confirms the current row through the same check as the button and
                // the Enter key.
                setproduct();
            }
            catch (Exception ex)
            {
            }
        }

        private void btaddrowClick(object sender, RoutedEventArgs e)
        {
            try
            {
                setproduct();
            }
            catch (Exception ex)
            {
            }
        }

        private void gridclt_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                base.OnPreviewKeyDown(e);
            }
            catch (Exception ex)
            {
            }
        }

        private void setproduct()
        {
            try
            {
                // Without a selected row the window stays open, so clicking on an empty area or
                // pressing Enter on an empty grid does nothing.
                if (SelectedProduct != null)
                {
                    // Setting DialogResult to true marks the pick as confirmed before the window
                    // closes.
                    base.DialogResult = true;
                    this.Close();
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void Viewclt_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    // Enter confirms the selection here and also in gridclt_PreviewKeyDown, and
                    // both run setproduct with the same selection check.
                    setproduct();
                }

                base.OnPreviewKeyDown(e);
            }
            catch (Exception ex)
            {
            }
        }

        private void gridclt_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    setproduct();
                }

                base.OnPreviewKeyDown(e);
            }
            catch (Exception ex)
            {
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The grid gets keyboard focus as soon as the window has loaded.
                gridclt.Focus();
            }
            catch (Exception ex)
            {
            }
        }

        private void gridclt_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Queued on the dispatcher so that it runs after the current Loaded processing,
                // which moves focus from the grid to its search box and lets the user start typing
                // at once.
                Dispatcher.BeginInvoke(new Action(() => { ((GridControl)sender).View.SearchControl.Focus(); }));
            }
            catch (Exception ex)
            {
            }
        }

        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // DialogResult false tells the caller that no product was picked.
                base.DialogResult = false;
                this.Close();
            }
            catch (Exception ex)
            {
            }
        }
    }
}
