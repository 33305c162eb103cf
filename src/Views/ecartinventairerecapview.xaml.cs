/*
 * Lets the user pick inventories whose validee flag is set and shows, for each product variant and
 * site, the summed counting gaps, optionally narrowed to one product. The constructor loads those
 * inventories newest first into Inventaires, and a CollectionChanged handler mirrors the ids in
 * SelectedIds into the Selectedinvs list. Afficher reads the lookup's selected items and the
 * search box, sums non-zero ecart rows per produit2id and siteid, joins them with product details
 * and the cached sites, and publishes the result in Listedets. One lazily created
 * departmentContext serves every query and is disposed by the close button; the export button
 * writes the pivot grid to an xlsx file.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.PivotGrid;
using Galvalia.Model;
using Galvalia.ViewModels;
#pragma warning disable CA1416 // Validate platform compatibility
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour ecartinventairerecapview.xaml
    /// </summary>
    public partial class ecartinventairerecapView : UserControl, INotifyPropertyChanged
    {
        #region init
        private departmentContext _context;
        public departmentContext mycontext
        {
            get
            {
                // Created on first read, so every query in this view goes through the same context
                // instance until btclose_Click disposes it.
                return _context ?? (_context = new departmentContext());
            }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
        #region collection
        ObservableCollection<inventaire> _Inventaires;
        ProgressDialog pb;

        ObservableCollection<DonneesInventaire> _Listedets;
        /// <summary>
        /// Initialised at declaration so the constructor can subscribe to CollectionChanged before
        /// any binding assigns a value.
        /// </summary>
        private ObservableCollection<long> _SelectedIds = new ObservableCollection<long>();
        private List<Galvalia.Model.inventaire> _Selectedinvs = new List<Galvalia.Model.inventaire>();
        #endregion

        public ecartinventairerecapView()
        {
            try
            {
                InitializeComponent();
                this.DataContext = this;

                // The rows pass through inventaire.GetinventaireInfo and are then sorted by
                // inventaireid descending, so the highest id appears first.
                this.Inventaires = new ObservableCollection<inventaire>(inventaire.GetinventaireInfo(mycontext.inventaires.AsNoTracking().Where(x => x.validee)).OrderByDescending(x => x.inventaireid).ToList());


                // Subscribed only after Inventaires is filled, because the handler looks ids up in
                // it; a collection later assigned through the SelectedIds setter does not get this
                // handler.
                this.SelectedIds.CollectionChanged += SelectedIds_CollectionChanged;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Keeps Selectedinvs in step with SelectedIds by adding inventories whose id was selected
        /// and removing those whose id no longer is.
        /// </summary>
        private void SelectedIds_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                // A hash set makes each Contains check cheap, and duplicate ids in SelectedIds
                // collapse to one entry.
                var set = SelectedIds.ToHashSet();
                // Adds

                foreach (var c in Inventaires.Where(c => set.Contains(c.inventaireid)
                                         && !Selectedinvs.Any(s => s.inventaireid == c.inventaireid)))
                {
                    // An id with no matching entry in Inventaires adds nothing; an inventory
                    // already in Selectedinvs is not added twice. For example, selecting ids {5,
                    // 7} when Selectedinvs holds 5 adds only inventory 7.
                    Selectedinvs.Add(c);
                }
                // Remove (iterate snapshot)
                foreach (var item in Selectedinvs.Where(s => !set.Contains(s.inventaireid)).ToList())
                {
                    Selectedinvs.Remove(item);
                }


                // Selectedinvs is a plain List, so bindings only see the change when this
                // notification makes them re-read the same reference.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Selectedinvs)));
            }
            catch (Exception ex)
            {
            }

        }

        private void btclose_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Removes this view from the menu by the id string, then releases the shared
                // context.
                DevAVDbViewModel.DefaultMenu.RemoveByid("ecartinventairerecapView");

                mycontext.Dispose();
            }
            catch (Exception)
            {
            }
        }
        #region inventaire
        public ObservableCollection<inventaire> Inventaires
        {
            get
            {

                return _Inventaires;
            }
            set
            {
                if (_Inventaires != value)
                {
                    _Inventaires = value;


                    RaisePropertyChanged("Inventaires");
                }

            }
        }


        public ObservableCollection<long> SelectedIds
        {
            get { return _SelectedIds; }
            set
            {
                if (_SelectedIds != value)
                {
                    _SelectedIds = value;
                    RaisePropertyChanged("SelectedIds");
                }

            }
        }

        public List<inventaire> Selectedinvs
        {
            get { return _Selectedinvs; }
            set
            {
                if (_Selectedinvs != value)
                {
                    _Selectedinvs = value;
                    RaisePropertyChanged("Selectedinvs");

                }
            }
        }
        /// <summary>
        /// obj carries a product id when called from the search box; with null the product is
        /// resolved from txtsearch. No product found leaves the id at 0, which removes the product
        /// filter.
        /// </summary>
        void Afficher(object obj)
        {
            try
            {
                Listedets = new ObservableCollection<DonneesInventaire>();
                pb = new ProgressDialog();
                // Sets the dialog's range from 1 to 100 before it is shown; the updates below move
                // it to 10, 50 and finally 100.
                pb.SetProgressProprity(1, 100, false);
                pb.Show();
                pb.UpdateProgress(10);


                pb.UpdateProgress(50);

                // 0 means no product filter; the query treats only values greater than 0 as a
                // filter.
                long myproduitid = 0;
                if (obj != null
                   && obj is long)

                {
                    myproduitid = (long)obj;
                }
                else
                {
                    var rftxt = txtsearch.Text.ToLower();
                    if (!string.IsNullOrEmpty(rftxt))
                    {
                        // Matches reference, barcode2 or produitcode case-insensitively and takes
                        // the first hit. Text that matches nothing falls back to all products
                        // rather than an empty result.
                        var produit = mycontext.produits.AsNoTracking().Where(x => x.reference.ToLower() == rftxt || x.barcode2.ToLower() == rftxt || x.produitcode.ToLower() == rftxt).FirstOrDefault();
                        if (produit != null)
                        {
                            myproduitid = produit.produitid;


                        }

                    }
                }


                // Uses the lookup's own selection rather than Selectedinvs; a null SelectedItems
                // becomes an empty list.
                var myinv = ((System.Collections.Generic.List<Galvalia.Model.inventaire>)(this.lookinv.SelectedItems?.Cast<Galvalia.Model.inventaire>().ToList() ?? new List<inventaire>()));

                var listeinventaireid = myinv.Select(x => x.inventaireid).ToList();


                // With no inventory selected, Listedets stays the empty collection assigned at the
                // start.
                if (listeinventaireid.Count > 0)
                {

                    // Continues only if at least one selected id still exists in the inventaires
                    // table.
                    if (mycontext.inventaires.AsNoTracking().Where(x => listeinventaireid.Contains(x.inventaireid)).ToList().Count > 0)
                    {

                        // Rows with a zero ecart are filtered out, and the rest are summed per
                        // produit2id and siteid. ProduitId is the largest produitid in the group.
                        // Example: ecart -3 in inventory A and +1 in inventory B for the same
                        // variant and site give Qte -2; -2 and +2 give a row with Qte 0, because
                        // the filter applies to single rows, not to sums.
                        var query = (from x in mycontext.detinventaires.AsNoTracking().Where(x => x.ecart != 0
                                             && (myproduitid > 0 ? x.produitid == myproduitid : true)
                                             && (listeinventaireid.Contains(x.inventaireid)))
                                     group x by new
                                     {
                                         x.produit2id,
                                         x.siteid
                                     }).ToList()
                                    .Select(g => new
                                    {
                                        g.Key.produit2id,
                                        g.Key.siteid,
                                        Qte = g.Sum(r => r.ecart),
                                        ProduitId = g.Max(r => (long?)r.produitid) ?? 0
                                    });


                        // Both joins are inner joins, so a group whose produit2id has no
                        // produitctviews row, or whose siteid is not in the cached sites, is
                        // dropped. A null produit2id is shown as 0.
                        var resultlist = 
                            (from x in query
                             join p in mycontext.produitctviews.AsNoTracking()
                               on x.produit2id equals p.produit2id
                             join xsite in sites
                               on x.siteid equals xsite.siteid
                             select new DonneesInventaire()
                             {
                                 produitid = x.ProduitId,
                                 produit2id = x.produit2id ?? 0,
                                 libelle = p.produitlibelle,
                                 reference = p.reference,
                                 couleurlibelle = p.couleurlibelle,
                                 taillelibelle = p.taillelibelle,
                                 sitelibelle = xsite.libelle,
                                 qteecart = x.Qte,
                             }).ToList();
                        // Assigning through the setter raises the notification that refreshes the
                        // grid.
                        Listedets = new ObservableCollection<DonneesInventaire>(resultlist);


                    }

                }







                pb.UpdateProgress(100);



            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
            // Runs after both success and error, so the dialog closes in either case.
            if (pb != null) pb.Close();
            return;


        }

        #endregion
        #region listedeses
        /// <summary>
        /// Never hands out null in normal use: an empty collection is created on first read.
        /// </summary>
        public ObservableCollection<DonneesInventaire> Listedets
        {
            get
            {

                try
                {
                    if (_Listedets == null)
                        _Listedets = new ObservableCollection<DonneesInventaire>();
                    { return _Listedets; }
                }

                catch (Exception ex)
                {

                }
                ;
                return null;
            }
            set
            {
                this._Listedets = value;
                RaisePropertyChanged("Listedets");
            }
        }

        /// <summary>
        /// Loaded once from the context and then cached; Afficher's site join reads this list, so
        /// site changes made later in the database are not seen.
        /// </summary>
        public ObservableCollection<site> sites
        {
            get
            {
                try
                {
                    if (_sites == null)
                        _sites = new ObservableCollection<site>(mycontext.sites.AsNoTracking());
                    {  return _sites; }
                }

                catch (Exception ex)
                {

                }
                ;
                return null;
            }
            set
            {
                this._sites = value;
                RaisePropertyChanged("sites");
            }
        }

        ObservableCollection<Galvalia.Model.site> _sites;
        #endregion

        private void SimpleButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {

        }
        private string indicateurlib { get; set; }


        /// <summary>
        /// Passes null so Afficher resolves the product from the search text.
        /// </summary>
        private void bafficher_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                Afficher(null);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Enter moves focus to the next element instead of reaching the focused control.
        /// </summary>
        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                if (e.Key == System.Windows.Input.Key.Enter)
                {
                    // Create the instance of the TraversalRequest class.  
                    TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Next);
                    // Casting the focused element with UIElement as it has  
                    // the MoveFocus method.  
                    UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
                    if (keyboardFocus != null)
                    {
                        // The MoveFocus takes TraversalRequest as the argument.  
                        keyboardFocus.MoveFocus(request);
                    }
                    // Mark the event as handled, so the control’s native handler  
                    // wouldn>t execute.  
                    e.Handled = true;
                }




            }
            catch (Exception ex)
            {


            }
        }



        /// <summary>
        /// Reruns the query with the current search text and inventory selection.
        /// </summary>
        private void Afficher_Closed(object sender, EventArgs e)
        {
            try
            {
                Afficher(null);
            }
            catch (Exception ex)
            {


            }
        }

        /// <summary>
        /// Calls Afficher only when the text matches a product, passing its id directly. Text that
        /// matches nothing leaves the current results unchanged.
        /// </summary>
        private void txtsearch_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                var rftxt = txtsearch.Text.ToLower();
                if (!string.IsNullOrEmpty(rftxt))
                {
                    var produit = mycontext.produits.AsNoTracking().Where(x => x.reference.ToLower() == rftxt || x.barcode2.ToLower() == rftxt || x.produitcode.ToLower() == rftxt).FirstOrDefault();
                    if (produit != null)
                    {

                        Afficher(produit.produitid);
                    }

                }
            }
            catch (Exception ex)
            {


            }
        }

        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {

        }

        private void btexport_Click(object sender, System.Windows.RoutedEventArgs e)
        {

            try
            {
                // Headers for the column, row and data areas are exported, and those of the filter
                // area are left out.
                PivotGridXlsxExportOptions xlsxOptions = new PivotGridXlsxExportOptions
                {
                    ExportColumnAreaHeaders = DevExpress.Utils.DefaultBoolean.True,
                    ExportRowAreaHeaders = DevExpress.Utils.DefaultBoolean.True,
                    ExportDataAreaHeaders = DevExpress.Utils.DefaultBoolean.True,
                    ExportFilterAreaHeaders = DevExpress.Utils.DefaultBoolean.False
                };

                // The relative file name resolves against the process's current directory, and the
                // file is overwritten on each export.
                mygrid.ExportToXlsx("pivotecartinventaire.xlsx", xlsxOptions);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }
    }
}
