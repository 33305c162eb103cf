/*
 * Builds a WPF window that is its own binding source and lists one product's history as
 * journalproduit rows. Purchase lines (supplier delivery-note lines still not fully transferred,
 * and supplier invoice lines) are read through one lazily created departmentContext. They are
 * filtered by an optional day range and an optional time-of-day range, joined with their product
 * and document header in memory, and published through change-notifying collection properties. The
 * ventes property builds a list of document types for either side, flagging the entry whose id
 * equals Mytypeid. Myproduitid must be set above zero before the purchase grid fills.
 */
using Galvalia.Common;
using Galvalia.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;

using Microsoft.EntityFrameworkCore;
using System.Windows.Controls;
using System.Windows.Media.Media3D;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for historiqueproduitView.xaml
    /// </summary>
    public partial class historiqueproduitView : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Holds the dictionary given to the constructor; it can be null, because the constructor
        /// argument defaults to null and is only stored if the earlier steps do not throw.
        /// </summary>
        readonly Dictionary<string, object> parameter;
        /// <summary>
        /// Backing field for mycontext; it stays null until the first read creates a context.
        /// </summary>
        private departmentContext _context;
        private List<object> selectedventes;
        private ObservableCollection<TypeDoc> _ventes;
        private ObservableCollection<journalproduit> _detjournalproduits;
        private ObservableCollection<journalproduit> _detjournalproduit2s;
        private bool _isopen;
        /// <summary>
        /// The product whose history is loaded; with the default of 0, afficherachat2 returns at
        /// once and leaves the grid untouched.
        /// </summary>
        public Int64 Myproduitid { get; set; } = 0;
        /// <summary>
        /// Matched against each entry id in ventes to flag the current type; on the sales side ids
        /// run 0 to 6, and on the purchase side they are TypedocAchat values.
        /// </summary>
        public int Mytypeid { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The null check lets the call pass before any binding has subscribed.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        private bool _Showtiers = true;

        /// <summary>
        /// Builds the XAML tree, binds the window to itself and hides the purchase tab for users
        /// who fail the right check. Any exception is shown in a message box, and the window is
        /// still created.
        /// </summary>
        public historiqueproduitView(Dictionary<string, object> _parameter = null)
        {
            try
            {
                InitializeComponent();
                DataContext = this;
               
                // The tab is collapsed when verifdroitbyname returns false for that right name,
                // and visible otherwise.
                tabachat.Visibility = !mydbinit.verifdroitbyname("showinfoachat") ? Visibility.Collapsed : Visibility.Visible;
                parameter = _parameter;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Creates the context on first read and reuses it for every later query, so all queries in
        /// afficherachat2 share one context; the setter swaps it and notifies bindings.
        /// </summary>
        protected departmentContext mycontext
        {
            get { return this._context ?? (_context = new departmentContext()); }
            set { this._context = value; RaisePropertyChanged("mycontext"); }
        }

        public List<object> Selectedventes
        {
            get
            {
                return selectedventes;
            }
            set
            {
                // Skips the notification when the same list reference is assigned again.
                if (selectedventes == value)
                    return;
                selectedventes = value;
                RaisePropertyChanged("Selectedventes");
            }
        }



        /// <summary>
        /// Optional day bounds; only their date part is used, and a null bound leaves that side of
        /// the range open.
        /// </summary>
        public virtual DateTime? datedebut { get; set; }
        public virtual DateTime? datefin { get; set; }

        /// <summary>
        /// Optional time-of-day bounds, applied to every day on their own, so 08:00 to 12:00 keeps
        /// morning documents across the whole day range.
        /// </summary>
        public virtual DateTime? heuredebut { get; set; }

        public virtual DateTime? heurefin { get; set; }

        public virtual bool ISDevis { get; set; }
        public virtual bool ISCommande { get; set; }
        public virtual bool ISBL { get; set; }
        public virtual bool ISFacture { get; set; }
        public virtual bool ISRetour { get; set; }
        public virtual bool ISAvoir { get; set; }
        public virtual bool IsTicket { get; set; }
        /// <summary>
        /// The getter builds a fresh collection on each read from isachat and Mytypeid, so the
        /// flags follow the current Mytypeid. A value stored by the setter is replaced on the next
        /// read.
        /// </summary>
        public ObservableCollection<TypeDoc> ventes
        {
            get
            {
                try
                {
                    // The purchase list has six entries and no ticket, and its ids come from
                    // TypedocAchat.
                    if (isachat == true)
                    {
                        _ventes = new ObservableCollection<TypeDoc>
                            {                             
                                new TypeDoc((int)TypedocAchat.Devis,Typedocuments.Devis,Mytypeid==(int)TypedocAchat.Devis),
                                new TypeDoc((int)TypedocAchat.Commande,Typedocuments.Commande,Mytypeid==(int)TypedocAchat.Commande),
                                new TypeDoc((int)TypedocAchat.Livraison,Typedocuments.Livraison,Mytypeid==(int)TypedocAchat.Livraison),
                                new TypeDoc((int)TypedocAchat.Facture,Typedocuments.Facture,Mytypeid==(int)TypedocAchat.Facture),
                                new TypeDoc((int)TypedocAchat.Retour,Typedocuments.Retour,Mytypeid==(int)TypedocAchat.Retour),
                                new TypeDoc((int)TypedocAchat.Avoir,Typedocuments.Avoir,Mytypeid==(int)TypedocAchat.Avoir)
                            
                            };
                    }
                    else
                    {
                        // The sales list uses fixed ids 0 to 6, with Ticket at 4; for example,
                        // Mytypeid 3 flags only Facture, and Mytypeid 9 flags nothing.
                        _ventes = new ObservableCollection<TypeDoc>
                            {                             
                                new TypeDoc(0,Typedocuments.Devis,Mytypeid==0),
                                new TypeDoc(1,Typedocuments.Commande,Mytypeid==1),
                                new TypeDoc(2,Typedocuments.Livraison,Mytypeid==2),
                                new TypeDoc(3,Typedocuments.Facture,Mytypeid==3),
                                new TypeDoc(4,Typedocuments.Ticket,Mytypeid==4),
                                new TypeDoc(5,Typedocuments.Retour,Mytypeid==5),
                                new TypeDoc(6,Typedocuments.Avoir,Mytypeid==6)
                            
                            };
                    }
                    return _ventes;
                }
                catch (Exception ex)
                {
                }
                // Reached only when building the list throws; bindings then receive null.
                return null;
            }
            set
            {
                if (_ventes == value)
                    return;
                _ventes = value;
                RaisePropertyChanged("ventes");
            }
        }


        /// <summary>
        /// Chooses which document-type list ventes builds: purchase when true, sales otherwise.
        /// </summary>
        public bool isachat { get; set; }
        public bool isvente { get; set; }
       
        /// <summary>
        /// The setter notifies even when the same reference is assigned.
        /// </summary>
        public ObservableCollection<journalproduit> detjournalproduits
        {
            get
            {
                try
                {
                   return _detjournalproduits;
                }
                catch (Exception)
                {


                }

                return null;
            }
            set
            {
                _detjournalproduits = value;
                RaisePropertyChanged("detjournalproduits");
            }
        }


        /// <summary>
        /// Holds the purchase rows produced by afficherachat2.
        /// </summary>
        public ObservableCollection<journalproduit> detjournalproduit2s
        {
            get
            {
                try
                {
                    return _detjournalproduit2s;
                }
                catch (Exception)
                {


                }

                return null;
            }
            set
            {
                _detjournalproduit2s = value;
                RaisePropertyChanged("detjournalproduit2s");
            }
        }
        public virtual long Myclientid { get; set; } = 0;

        public virtual long Myfournisseurid { get; set; }

        


        /// <summary>
        /// Fills the purchase tab with the product's supplier delivery-note lines and supplier
        /// invoice lines, newest day first. Any exception is shown in a message box, and the grid
        /// is left empty or unchanged.
        /// </summary>
        void afficherachat2()
        {
            try
            {
                // Without a product there is nothing to filter on, so the current rows are kept.
                if (Myproduitid <= 0)
                    return;
                // Clearing first empties the bound grid at once, so if a later query throws, old
                // rows are no longer shown.
                if (_detjournalproduit2s != null)
                    _detjournalproduit2s.Clear();
                var jouralproduit = new List<journalproduit>();
           
                // Truncating to midnight makes the comparison by whole days, so a start value that
                // carries a time still includes all of its first day.
                DateTime? datedepart = datedebut;
                if (datedebut.HasValue)
                    datedepart = datedebut.Value.Date;
                DateTime? mydatefin = datefin;
                if (datefin.HasValue)
                    mydatefin = datefin.Value.Date;
                // Only the time of day is kept, because the time bounds are compared with each
                // document's TimeOfDay.
                TimeSpan? myheuredeb = null;
                if (heuredebut.HasValue)
                    myheuredeb = heuredebut.Value.TimeOfDay;

                TimeSpan? myheurefin = null;
                if (heurefin.HasValue)
                    myheurefin = heurefin.Value.TimeOfDay;

                // Both flags are constant true, so both the delivery-note and the invoice sections
                // always run.
                var isbl = 1 == 1;
                var isfacture = 1 == 1;
             
               

                //  document achat 

                IQueryable<produit> produits = mycontext.produits.AsNoTracking();
                if (isbl)
                {
                    // Delivery-note headers inside the window are loaded into a list first. The
                    // line query is then joined against this list in memory.
                    var bls = fbl.GetblInfo(mycontext.fbls.AsNoTracking().Where(x =>
                        (true)
                        && (datedepart.HasValue ? x.fbldate.Date >= datedepart : true)
                        && (mydatefin.HasValue ? x.fbldate.Date <= mydatefin : true)
                        && (myheuredeb.HasValue ? x.fbldate.TimeOfDay >= myheuredeb : true)
                        && (myheurefin.HasValue ? x.fbldate.TimeOfDay <= myheurefin : true)
                       ), 0).ToList();
                    // When no header matches, the line query is skipped. Lines are kept only where
                    // qtetrans is below qte, meaning they are not fully transferred. The lines are
                    // materialized, then joined in memory with the product query and with bls, so
                    // a line without a matching product or header is dropped.
                    if (bls.Any())
                    {

                        //  bl achat 
                        var detachatbls = (from l1 in mycontext
                                                      .detfbls.AsNoTracking().Where(x =>
                                                      (true)
                                                         && x.qtetrans < x.qte
                                                         &&
                                                         (x.produitid == Myproduitid)
                                                         && (datedepart.HasValue ? x.fbl.fbldate.Date >= datedepart : true)
                                                         && (mydatefin.HasValue ? x.fbl.fbldate.Date <= mydatefin : true)
                                                         && (myheuredeb.HasValue ? x.fbl.fbldate.TimeOfDay >= myheuredeb : true)
                                                         && (myheurefin.HasValue ? x.fbl.fbldate.TimeOfDay <= myheurefin : true)
                                                      ).ToList()
                                           join l2 in produits
                                               on l1.produitid equals l2.produitid
                                           select new { l1, l2 }
                                              into a
                                           join l3 in bls
                                             on a.l1.fblid equals l3.fblid
                                           select new journalproduit
                                           {
                                               // ttcnet is the net unit price: totalttcnet 120 over
                                               // qte 4 gives 30. Because the filter keeps only
                                               // qtetrans < qte, transfere evaluates to false for
                                               // every row here.
                                               produitid = a.l1.produitid,
                                               produit = a.l2,
                                               docnumero = l3.fblnumero,
                                               description = a.l1.description,
                                               docid = l3.fblid,
                                               detid = a.l1.detfblid,
                                               fournisseurid = l3.fournisseurid,                                             
                                               familleid = a.l2.familleid,
                                               sousfamilleid = a.l2.sousfamilleid,
                                               qte = a.l1.qte,
                                               qtetrans = a.l1.qtetrans,
                                               transfere = a.l1.qte == a.l1.qtetrans,
                                               ht = a.l1.ht,
                                               totalht = a.l1.totalht,
                                               ttc = a.l1.ttc,
                                               ttcnet = a.l1.totalttcnet / a.l1.qte,
                                               remise = a.l1.remise, totalhtnet = a.l1.totalhtnet,
                                               totalttc = a.l1.totalttc,
                                               tva = a.l1.vtva,
                                               siteid = a.l1.siteid,
                                               date = l3.fbldate,
                                               totalttcnet = a.l1.totalttcnet,
                                               typeid = (int)TypedocAchat.Livraison
                                             ,
                                               doclibelle = "BL",
                                               doctype = "Achat",
                                               tiers = l3.fournisseur.nom



                                           }
                                              ).ToList();
                        // Delivery-note rows are added before invoice rows, which sets their order
                        // within a day after sorting.
                        jouralproduit.AddRange(detachatbls);
                    }

                }
                // Invoice headers use the same date and time window, but GetfactureInfo takes only
                // the query.
                if (isfacture)
                {
                    var factures = ffacture.GetfactureInfo(mycontext.ffactures.AsNoTracking().Where(x =>
                        (true)
                        && (datedepart.HasValue ? x.ffacturedate.Date >= datedepart : true)
                        && (mydatefin.HasValue ? x.ffacturedate.Date <= mydatefin : true)
                        && (myheuredeb.HasValue ? x.ffacturedate.TimeOfDay >= myheuredeb : true)
                        && (myheurefin.HasValue ? x.ffacturedate.TimeOfDay <= myheurefin : true)
                       )).ToList();
                    if (factures.Any())
                    {

                        // Unlike the delivery-note lines, invoice lines are not filtered on
                        // qtetrans, so every line of the product in the window is kept.
                        var detachatfactures = (from l1 in mycontext
                                                      .detffactures.AsNoTracking().Where(x =>
                                                      (true)                                                     
                                                         &&
                                                         (x.produitid == Myproduitid)
                                                         && (datedepart.HasValue ? x.ffacture.ffacturedate.Date >= datedepart : true)
                                                         && (mydatefin.HasValue ? x.ffacture.ffacturedate.Date <= mydatefin : true)
                                                         && (myheuredeb.HasValue ? x.ffacture.ffacturedate.TimeOfDay >= myheuredeb : true)
                                                         && (myheurefin.HasValue ? x.ffacture.ffacturedate.TimeOfDay <= myheurefin : true)
                                                      ).ToList()
                                           join l2 in produits
                                               on l1.produitid equals l2.produitid
                                           select new { l1, l2 }
                                              into a
                                           join l3 in factures
                                             on a.l1.ffactureid equals l3.ffactureid
                                           select new journalproduit
                                           {
                                               // Invoice rows carry transfere as false and are
                                               // tagged with the Facture type id and the "Facture"
                                               // label.
                                               produitid = a.l1.produitid,
                                               produit = a.l2,
                                               docnumero = l3.ffacturenumero,
                                               description = a.l1.description,
                                               docid = l3.ffactureid,
                                               detid = a.l1.detffactureid,
                                               fournisseurid = l3.fournisseurid,
                                               familleid = a.l2.familleid,
                                               sousfamilleid = a.l2.sousfamilleid,
                                               qte = a.l1.qte,
                                               qtetrans = a.l1.qtetrans,
                                               transfere = false,
                                               ht = a.l1.ht,
                                               totalht = a.l1.totalht,
                                               ttc = a.l1.ttc,
                                               ttcnet = a.l1.totalttcnet / a.l1.qte,
                                               remise = a.l1.remise,
                                               totalhtnet = a.l1.totalhtnet,
                                               totalttc = a.l1.totalttc,
                                               tva = a.l1.vtva,
                                               siteid = a.l1.siteid,
                                               date = l3.ffacturedate,
                                               totalttcnet = a.l1.totalttcnet,
                                               typeid = (int)TypedocAchat.Facture
                                             ,
                                               doclibelle = "Facture",
                                               doctype = "Achat",
                                               tiers = l3.fournisseur.nom



                                           }
                                              ).ToList();
                        jouralproduit.AddRange(detachatfactures);
                    }
                }
                
               
                
                // Rows are sorted only by calendar day, newest first. OrderByDescending is stable,
                // so within one day the delivery-note rows stay ahead of the invoice rows. The
                // setter swaps in the new collection and raises the notification.
                detjournalproduit2s = new ObservableCollection<journalproduit>(jouralproduit.OrderByDescending(x=> x.date.Date));
                // The setter has already raised this notification, so listeners receive it twice.
                RaisePropertyChanged("detjournalproduit2s");

            }
            catch (Exception ex)
            {
                // Errors from any query or mapping step end the method here, after the earlier
                // clear.
                MessageBox.Show(ex.Message);
            }

        }

    }
}
