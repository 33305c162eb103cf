/*
 * Holds the product price list for a tariff screen. At construction it loads every product flagged
 * isvente with its retail prices, plus the matching produittarif prices for tariff id 2, into an
 * observable list that the grid sees through a collection view. Each item added to the list is
 * hooked, so editing a pre-tax price, margin or tax-included price in either tier recomputes the
 * other figures of that tier through calcul_prix, with a lock flag against re-entry. The grid
 * control comes in through loadgrid. Save reads that grid's records, writes both tiers in one
 * transaction and then asks the parent view model to refresh.
 */
using Galvalia.ViewModels;
using Syncfusion.UI.Xaml.Grid;
using System.Transactions;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.Collections.Specialized;
using System.Data;
using System;
using Galvalia.Common;
using System.ComponentModel;
using System.Linq;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Core;
using Microsoft.EntityFrameworkCore;
using System.Windows.Controls;
using Syncfusion.UI.Xaml.Grid.Cells;
using System.Windows;
using Syncfusion.UI.Xaml.Grid.Helpers;
using Syncfusion.Data;
using System.Windows.Data;

namespace Galvalia.Views
{
    public class produitmanagerViewModel : ViewModelBase
    {
        private Model.departmentContext? _context;

        /// <summary>
        /// The context is created on first read and kept for the view model's lifetime; remplirprod
        /// and LookUptarifs share it, while Save opens a context of its own.
        /// </summary>
        protected Model.departmentContext mycontext
        {
            get { return _context ?? (_context = new Model.departmentContext()); }
            set

            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }
        /// <summary>
        /// Starts as a new instance, so MyCurrentItem is non-null until something sets it to null;
        /// the price handler does nothing while it is null.
        /// </summary>
        public Detailitems myCurrentItem = new Detailitems();

        /// <summary>
        /// Set while calcul_prix writes derived prices, so the PropertyChanged events raised by
        /// those writes are ignored rather than starting another recalculation.
        /// </summary>
        private bool IsLockedPrix = false;
        private bool isloaded = false;
        Model.produit Myproduit;

        private ObservableCollection<Model.tarif> _LookUptarifs;

        /// <summary>
        /// Each read builds a new ListCollectionView, so each binding that reads it gets its own
        /// view over the same Listeprods; sorting or filtering in one view is not seen by another.
        /// </summary>
        public ListCollectionView Viewprix => new ListCollectionView(Listeprods);
        private ObservableCollection<Detailitems> Listeprods = new ObservableCollection<Detailitems>();
        private ObservableCollection<Model.produit> _Listeprod2s = new ObservableCollection<Model.produit>();

        public produitmanagerViewModel()
        {
            try
            {

                // Subscribing before remplirprod fills the list is what hooks every loaded item to
                // the price handler.
                Listeprods.CollectionChanged +=  ItemDocumentInfodet_CollectionChanged;
                // Save writes second-tier prices under this tarif id, and remplirprod reads the
                // produittarif row with the same tarif id.
                Mytarifid = 2;
                RaisePropertyChanged("Mytarifid");
                remplirprod();

            }
            catch (Exception)
            {

            }

        }



        /// <summary>
        /// Keeps per-item subscriptions in step with the list: added items are subscribed to the
        /// price handler and removed items unsubscribed. A Reset such as Clear carries no OldItems,
        /// so items cleared that way stay subscribed.
        /// </summary>
        private void ItemDocumentInfodet_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                if (e.NewItems != null)
                    foreach (Detailitems newItem in e.NewItems)
                        newItem.PropertyChanged += OnItemDocumentInfodetPropertyChanged;
                if (e.OldItems != null)
                    foreach (Detailitems oldItem in e.OldItems)
                        oldItem.PropertyChanged -= OnItemDocumentInfodetPropertyChanged;
            }
            catch (System.Exception ex)
            {
                DXMessageBox.Show("Erreur", ex.Message);
            }
        }
        /// <summary>
        /// Raises PropertyChanged only when a different reference is assigned.
        /// </summary>
        public Detailitems MyCurrentItem
        {
            get => myCurrentItem;
            set
            {
                if (myCurrentItem == value)
                    return;

                myCurrentItem = value;
                RaisePropertyChanged("MyCurrentItem");

            }
        }
        /// <summary>
        /// Recomputes one tier of a product's prices from the field named in propertyname:
        /// "htvente", "margevente" and "ttcvente" drive the first tier, and the names ending in 2
        /// drive the second. Cost is ht_achat less remise_achat percent. Margin is (net − cost) /
        /// cost × 100, or 0 when cost is not positive. The tax-included price applies the dcvente,
        /// fodecvente and tvavente percentages in turn to the net price. Any other property name
        /// changes nothing.
        /// </summary>
        void calcul_prix(long myid,string propertyname)
        {
            decimal myhtlc = 0;
            decimal temp2 = 0;
            try
            {
                IsLockedPrix = true;
                // The first item with this id is used. An id not in the list leaves myitem null,
                // so the first field access in a matching branch throws and the catch returns.
                Detailitems myitem = Listeprods.Where(item => item.id == myid).FirstOrDefault();
                if (propertyname == "htvente")
                {
                    myhtlc = myitem.htvente;
                    // Example: htvente 100 with remisevente 10 gives a net of 100 × 0.9 = 90.
                    myhtlc = myhtlc * (1 - (myitem.remisevente / 100));
                    myitem.htnetvente = myhtlc;
             

                    temp2 = myitem.produit.ht_achat * (1 - (myitem.produit.remise_achat / 100));
                    // With ht_achat 60 and remise_achat 0 the cost is 60, so the margin is (90 −
                    // 60) / 60 × 100 = 50.
                    myitem.margevente = temp2 > 0 ? ((myhtlc - temp2) / temp2) * 100 : 0;
         
                    // With dcvente 0, fodecvente 1 and tvavente 19: 90 × 1 × 1.01 × 1.19 =
                    // 108.171.
                    myitem.ttcvente = myhtlc * (1 + (myitem.produit.dcvente / 100)) * (1 + (myitem.produit.fodecvente / 100)) * (1 + (myitem.produit.tvavente / 100));
                 

                }
                else if (propertyname == "margevente")
                {
                    decimal tempmarge = myitem.margevente;
                    temp2 = myitem.produit.ht_achat * (1 - (myitem.produit.remise_achat / 100));
                    // Works backwards from the margin: cost 60 and margin 50 give a net of 90, and
                    // a remisevente of 10 then gives 90 / 0.9 = 100. A remisevente of 100 divides
                    // by zero, so htvente and ttcvente keep their old values.
                    myitem.htnetvente = temp2 * (1 + (tempmarge / 100));
                    myitem.htvente = myitem.htnetvente / (1 - (myitem.remisevente / 100));
   
                    myitem.ttcvente = myitem.htnetvente * (1 + (myitem.produit.dcvente / 100)) * (1 + (myitem.produit.fodecvente / 100)) * (1 + (myitem.produit.tvavente / 100));
     

                }
                else if (propertyname == "ttcvente")
                {
                    decimal temptva = myitem.margevente;
                    // Divides by the same three tax factors, which undoes the tax-included
                    // formula: 108.171 / (1 × 1.01 × 1.19) = 90.
                    myitem.htnetvente = myitem.ttcvente / ((1 + (myitem.produit.dcvente / 100)) * (1 + (myitem.produit.fodecvente / 100)) * (1 + (myitem.produit.tvavente / 100)));
          
                    myitem.htvente = myitem.htnetvente / (1 - (myitem.remisevente / 100));
             
                    myhtlc = myitem.htnetvente;
                    temp2 = myitem.produit.ht_achat * (1 - (myitem.produit.remise_achat / 100));
                    // The margin is then taken from the derived net, so all four first-tier
                    // figures agree again.
                    myitem.margevente = temp2 > 0 ? ((myhtlc - temp2) / temp2) * 100 : 0;


                }
                else if (propertyname == "htvente2")
                {
                    // The second tier uses its own price, discount and margin fields, but takes
                    // cost and tax rates from the same product as the first tier.
                    myhtlc = myitem.htvente2;
                    myhtlc = myhtlc * (1 - (myitem.remisevente2 / 100));
                    myitem.htnetvente2 = myhtlc;
             
                    temp2 = myitem.produit.ht_achat * (1 - (myitem.produit.remise_achat / 100));
                    myitem.margevente2 = temp2 > 0 ? ((myhtlc - temp2) / temp2) * 100 : 0;
                   
                    myitem.ttcvente2 = myhtlc * (1 + (myitem.produit.dcvente / 100)) * (1 + (myitem.produit.fodecvente / 100)) * (1 + (myitem.produit.tvavente / 100));
             

                }
                else if (propertyname == "margevente2")
                {
                    decimal tempmarge = myitem.margevente2;
                    temp2 = myitem.produit.ht_achat * (1 - (myitem.produit.remise_achat / 100));
                    myitem.htnetvente2 = temp2 * (1 + (tempmarge / 100));
                    myitem.htvente2 = myitem.htnetvente2 / (1 - (myitem.remisevente2 / 100));
              
                    myitem.ttcvente2 = myitem.htnetvente2 * (1 + (myitem.produit.dcvente / 100)) * (1 + (myitem.produit.fodecvente / 100)) * (1 + (myitem.produit.tvavente / 100));
               

                }
                else if (propertyname == "ttcvente2")
                {
                    decimal temptva = myitem.margevente2;
                    myitem.htnetvente2 = myitem.ttcvente2 / ((1 + (myitem.produit.dcvente / 100)) * (1 + (myitem.produit.fodecvente / 100)) * (1 + (myitem.produit.tvavente / 100)));
           
                    myitem.htvente2 = myitem.htnetvente2 / (1 - (myitem.remisevente2 / 100));
             
                    myhtlc = myitem.htnetvente2;
                    temp2 = myitem.produit.ht_achat * (1 - (myitem.produit.remise_achat / 100));
                    myitem.margevente2 = temp2 > 0 ? ((myhtlc - temp2) / temp2) * 100 : 0;


                }
 
                IsLockedPrix = false;

            }
            catch (Exception)
            {

                return;
            }
            finally
            {
                // Clearing the flag in finally too means it is false after every exit, including
                // the early return from the catch.
                IsLockedPrix = false;
            }
        }
        /// <summary>
        /// Entry point for edits from the grid. It runs calcul_prix for the sending item unless a
        /// recalculation is already running, the sender is null or MyCurrentItem is null. The
        /// writes made by calcul_prix raise PropertyChanged on the same item while the flag is set,
        /// so they stop at the first check, and each edit causes one pass only.
        /// </summary>
        void OnItemDocumentInfodetPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (IsLockedPrix)
                    return;
                if (sender == null)
                    return;
                if (MyCurrentItem == null)
                    return;
                IsLockedPrix = true;
                // A sender of another type becomes null, so the id access throws into the catch,
                // which clears the lock and shows the message.
                Detailitems myligne = sender as Detailitems;
                calcul_prix(myligne.id, e.PropertyName);
                IsLockedPrix = false;



            }
            catch (System.Exception ex)
            {
                IsLockedPrix = false;
                DXMessageBox.Show("Erreur", ex.Message);
            }
        }

        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);
            try
            {
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Fills Listeprods from isvente products, read without tracking, turned into Detailitems
        /// by produit.GetTarifInfo and ordered by code. Each item's second tier is replaced by its
        /// produittarif row for Mytarifid when one exists. The tier-2 fields are set before Add,
        /// while the item is not yet subscribed, so these assignments do not start calcul_prix.
        /// </summary>
        private void remplirprod()
        {
            try
            {
                ObservableCollection<Detailitems> liste = new ObservableCollection<Detailitems>(Model.produit.GetTarifInfo(mycontext.produits.Where(x => x.isvente).AsNoTracking()).OrderBy(x => x.code));
                // This stays a query, so each Where/FirstOrDefault in the loop sends a separate
                // database query, one per product.
                var myprodtarifs = mycontext.produittarifs.AsNoTracking();
                foreach (var item in liste)
                {
                    // A product with no tariff row for this tarif id yields null here and is shown
                    // with the retail prices that GetTarifInfo put in its second-tier columns.
                    Model.produittarif produittarif = myprodtarifs.Where(x => x.tarifid == Mytarifid && x.produitid == item.id).FirstOrDefault();
                    if (produittarif == null) { Listeprods.Add(item); continue; }
                    item.htvente2 = produittarif.ht;
                    item.remisevente2 = produittarif.remise;
                    // The net comes from ht and remise rather than from the row's htnet column: ht
                    // 100 with remise 10 gives 90.
                    item.htnetvente2 = produittarif.ht * (1 - (produittarif.remise / 100));
                    item.ttcvente2 = produittarif.ttc;
                    decimal temp2 = item.produit.ht_achat * (1 - (item.produit.remise_achat / 100));
                    decimal temp1 = item.htnetvente2 - temp2;
                    // Same cost basis as calcul_prix: a net of 90 against a cost of 60 gives 50,
                    // and a cost of zero or less gives 0 instead of a division.
                    decimal my5 = temp2 > 0 ? temp1 / temp2 * 100 : 0;
                    item.margevente2 = my5;

                    Listeprods.Add(item);
                }



            }
            catch (Exception ex)
            {
                // Items added before a failure stay in the list.
                DXMessageBox.Show(ex.Message);
            }
        }

        public ObservableCollection<Model.produit> Listeprod2s
        {
            get
            {
                try
                {
                    return _Listeprod2s;

                }
                catch (Exception ex)
                {

                }
                return null;
            }
            set
            {
                _Listeprod2s = value;
                RaisePropertyChanged("Listeprod2s");

            }
        }

        public bool Showdcachat { get; set; }
        public bool Showdcvente { get; set; }
        public bool Showfodecachat { get; set; }
        public bool Showfodecvente { get; set; }

        /// <summary>
        /// Loaded from the shared context on first read, ordered by priorite; later reads return
        /// the same collection until the setter replaces it.
        /// </summary>
        public ObservableCollection<Model.tarif> LookUptarifs
        {
            get
            {
                if (_LookUptarifs == null)
                {
                    _LookUptarifs = new ObservableCollection<Model.tarif>(mycontext.tarifs.OrderBy(x => x.priorite));

                }

                return _LookUptarifs;
            }
            set
            {
                if (_LookUptarifs == value) return;
                _LookUptarifs = value;
                RaisePropertyChanged("LookUptarifs");
            }
        }

        private int _Mytarifid;

        /// <summary>
        /// Chooses which produittarif rows remplirprod reads and Save writes. remplirprod runs only
        /// from the constructor, so changing this later does not reload the list.
        /// </summary>
        public int Mytarifid
        {
            get { return _Mytarifid; }
            set
            {
                if (_Mytarifid == value) return;
                _Mytarifid = value;

                RaisePropertyChanged("Mytarifid");

            }
        }

        private decimal _Myfrais;

        /// <summary>
        /// Each of these price setters stores a changed value, but raises PropertyChanged and calls
        /// calcul_taxe with its own code on every set, even when the value is the same.
        /// </summary>
        public decimal Myfrais
        {
            get { return _Myfrais; }
            set
            {
                if (_Myfrais != value)
                {
                    _Myfrais = value;
                }
                RaisePropertyChanged("Myfrais");
                calcul_taxe("frais");
            }
        }
        private decimal _Myvremiseachat;

        public decimal Myvremiseachat
        {
            get { return _Myvremiseachat; }
            set
            {
                if (_Myvremiseachat != value)
                {
                    _Myvremiseachat = value;
                }
                RaisePropertyChanged("Myvremiseachat");
                calcul_taxe("vremiseachat");
            }
        }
        private decimal _Myvremisevente;

        public decimal Myvremisevente
        {
            get { return _Myvremisevente; }
            set
            {
                if (_Myvremisevente != value)
                {
                    _Myvremisevente = value;
                }
                RaisePropertyChanged("Myvremisevente");
                calcul_taxe("vremisevente");
            }
        }
        private decimal _Myvmarge;

        public decimal Myvmarge
        {
            get { return _Myvmarge; }
            set
            {
                if (_Myvmarge != value)
                {
                    _Myvmarge = value;
                }
                RaisePropertyChanged("Myvmarge");
                calcul_taxe("vmarge");
            }
        }
        private decimal _Myvmarque;

        public decimal Myvmarque
        {
            get { return _Myvmarque; }
            set
            {
                if (_Myvmarque != value)
                {
                    _Myvmarque = value;
                }
                RaisePropertyChanged("Myvmarque");
                calcul_taxe("vmarque");
            }
        }

        private decimal _Myht_achat;

        public decimal Myht_achat
        {
            get { return _Myht_achat; }
            set
            {
                if (_Myht_achat != value)
                {
                    _Myht_achat = value;
                }
                RaisePropertyChanged("Myht_achat");
                calcul_taxe("ht_achat");
            }
        }

        private decimal _Myht_vente;

        public decimal Myht_vente
        {
            get { return _Myht_vente; }
            set
            {
                if (_Myht_vente != value)
                {
                    _Myht_vente = value;
                }
                RaisePropertyChanged("Myht_vente");
                try
                {
                    calcul_taxe("ht_vente");
                }
                catch (Exception)
                {
                }
            }
        }

        private decimal _Myttc_achat;

        public decimal Myttc_achat
        {
            get { return _Myttc_achat; }
            set
            {
                if (_Myttc_achat != value)
                {
                    _Myttc_achat = value;
                }
                RaisePropertyChanged("Myttc_achat");
                calcul_taxe("ttc_achat");
            }
        }
        private decimal _Myttc_vente;

        public decimal Myttc_vente
        {
            get { return _Myttc_vente; }
            set
            {
                if (_Myttc_vente != value)
                {
                    _Myttc_vente = value;
                }
                RaisePropertyChanged("Myttc_vente");
                calcul_taxe("ttc_vente");
            }
        }

        private decimal _Mytva_vente;

        /// <summary>
        /// The tax-rate and cost setters from here on only store and notify; they start no
        /// recalculation.
        /// </summary>
        public decimal Mytva_vente
        {
            get { return _Mytva_vente; }
            set
            {
                if (_Mytva_vente != value)
                {
                    _Mytva_vente = value;
                }
                RaisePropertyChanged("Mytva_vente");
            }
        }
        private decimal _Myfodec_vente;

        public decimal Myfodec_vente
        {
            get { return _Myfodec_vente; }
            set
            {
                if (_Myfodec_vente != value)
                {
                    _Myfodec_vente = value;
                }
                RaisePropertyChanged("Myfodec_vente");
            }
        }
        private decimal _Mydc_vente;

        public decimal Mydc_vente
        {
            get { return _Mydc_vente; }
            set
            {
                if (_Mydc_vente != value)
                {
                    _Mydc_vente = value;
                }
                RaisePropertyChanged("Mydc_vente");
            }
        }
        private decimal _Mytva_achat;

        public decimal Mytva_achat
        {
            get { return _Mytva_achat; }
            set
            {
                if (_Mytva_achat != value)
                {
                    _Mytva_achat = value;
                }
                RaisePropertyChanged("Mytva_achat");
            }
        }
        private decimal _Myfodec_achat;

        public decimal Myfodec_achat
        {
            get { return _Myfodec_achat; }
            set
            {
                if (_Myfodec_achat != value)
                {
                    _Myfodec_achat = value;
                }
                RaisePropertyChanged("Myfodec_achat");
            }
        }
        private decimal _Mydc_achat;

        public decimal Mydc_achat
        {
            get { return _Mydc_achat; }
            set
            {
                if (_Mydc_achat != value)
                {
                    _Mydc_achat = value;
                }
                RaisePropertyChanged("Mydc_achat");
            }
        }

        private decimal _Myremise_vente;

        public decimal Myremise_vente
        {
            get { return _Myremise_vente; }
            set
            {
                if (_Myremise_vente != value)
                {
                    _Myremise_vente = value;
                }
                RaisePropertyChanged("Myremise_vente");
                calcul_taxe("remise_vente");
            }
        }
        private decimal _Myremise_achat;

        public decimal Myremise_achat
        {
            get { return _Myremise_achat; }
            set
            {
                if (_Myremise_achat != value)
                {
                    _Myremise_achat = value;
                }
                RaisePropertyChanged("Myremise_achat");
                calcul_taxe("remise_achat");
            }
        }
        private decimal _Mymarge;

        public decimal Mymarge
        {
            get { return _Mymarge; }
            set
            {
                if (_Mymarge != value)
                {
                    _Mymarge = value;
                }
                RaisePropertyChanged("Mymarge");
                calcul_taxe("marge");
            }
        }
        private decimal _Mymarque;

        public decimal Mymarque
        {
            get { return _Mymarque; }
            set
            {
                if (_Mymarque != value)
                {
                    _Mymarque = value;
                }
                RaisePropertyChanged("Mymarque");
                calcul_taxe("marque");
            }
        }
        private decimal _Myprixrevient;

        public decimal Myprixrevient
        {
            get { return _Myprixrevient; }
            set
            {
                if (_Myprixrevient != value)
                {
                    _Myprixrevient = value;
                }
                RaisePropertyChanged("Myprixrevient");
            }
        }

        private bool IsLocked = false;
        private bool Loadedprix = false;

        private void calcul_taxe(string itemcode)
        {
        }
        /// <summary>
        /// Save takes its records from this grid, so loadgrid must have received the grid before
        /// Save runs.
        /// </summary>
        private Syncfusion.UI.Xaml.Grid.SfDataGrid? grid_detail;
        /// <summary>
        /// Keeps only the first non-null grid it is given; later calls are ignored, and an argument
        /// that is not an SfDataGrid fails the cast and is shown in a message box.
        /// </summary>
        [DevExpress.Mvvm.DataAnnotations.Command]
        public virtual void loadgrid(object obj)
        {
            try
            {
                if (obj != null)
                {
                    if (grid_detail == null)
                        grid_detail = (Syncfusion.UI.Xaml.Grid.SfDataGrid)obj;
                }

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Writes what the grid's view currently holds, not Listeprods. After any answer other than
        /// No, each product's first-tier prices go straight to produits, and its second-tier prices
        /// update its produittarif row for Mytarifid, or insert one when there is none. Everything
        /// runs in one transaction that is committed after the last product.
        /// </summary>
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Save()
        {
            try
            {
                var items = grid_detail.View.Records.Select(recordentry => recordentry.Data).Select(x => x as Detailitems).ToList();

                if (items == null)
                    return;
                ObservableCollection<Detailitems> liste = new ObservableCollection<Detailitems>(items);
                // An empty grid writes nothing and shows no confirmation.
                if (liste.Count > 0 && DXMessageBox.Show("Confirmation", "Voulez vous Enregistrer Modification", MessageBoxButton.YesNo) != MessageBoxResult.No)
                {

                    // A fresh context gives the save its own transaction and change tracker, and
                    // the untracked grid items are written by id rather than attached.
                    using (Model.departmentContext _context = new Model.departmentContext())
                    {
                        try
                        {
                            _context.Database.BeginTransaction();

                            foreach (Detailitems pp in liste)
                            {
                                // ExecuteSqlRaw sends the {0}..{4} values as SQL parameters, and
                                // pmarge receives the first-tier margin.
                                _context.Database.ExecuteSqlRaw("update produits set ht_vente={0},ttc_vente={1},remise_vente={2},pmarge={3} where  produitid={4}",
                                    pp.htvente, pp.ttcvente, pp.remisevente, pp.margevente, pp.id);

                                // Runs on the same context inside the transaction, so it sees rows
                                // already written earlier in this loop.
                                Model.produittarif produittarif = _context.produittarifs.Where(x => x.tarifid == Mytarifid&&x.produitid==pp.id).FirstOrDefault();
                                if (produittarif == null)
                                {
                                    _context.produittarifs.Add(new Model.produittarif
                                    {
                                        produitid = pp.id,
                                        tarifid = Mytarifid,
                                        ht = pp.htvente2,
                                        htnet=pp.htnetvente2,
                                        remise = pp.remisevente2,
                                        ttc = pp.ttcvente2
                                    }
                                    );
                                    // SaveChanges is called for each inserted tariff row; an
                                    // insert failure ends the loop and the outer catch rolls
                                    // back everything written before it.
                                    _context.SaveChanges();
                                }
                                else
                                {
                                    // Existing rows are changed with raw SQL keyed on tarifid and
                                    // produitid, so the entity just queried is left unmodified and
                                    // this branch needs no SaveChanges.
                                    _context.Database.ExecuteSqlRaw("update produittarifs set htnet={0},ht={1},ttc={2},remise={3} where tarifid={4} and produitid={5}",
                                        pp.htnetvente2, pp.htvente2, pp.ttcvente2, pp.remisevente2, Mytarifid, pp.id);
                                }
                            }
                            _context.Database.CommitTransaction();
                        }
                        catch (Exception)
                        {
                            // Any failure undoes every product and tariff write of this save and
                            // rethrows. The outer catch then shows the message, and the parent
                            // refresh is skipped.
                            _context.Database.RollbackTransaction();
                            throw;
                        }


                    }
                    // The refresh runs only after a commit. A parent that is missing or not a
                    // ProduitViewModel gives null, and the call then throws into the outer catch
                    // even though the data is already saved.
                    var x2 = ((ISupportParentViewModel)this).ParentViewModel as ProduitViewModel;
                    x2.myrefresh();
                }
            }
            catch (Exception x3)
            {
                DXMessageBox.Show(x3.Message);
            }
        }
    }


}
