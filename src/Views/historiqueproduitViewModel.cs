/*
 * Loads the line-by-line history of one product from sales or purchase documents and shows it in a
 * window. getparams copies the caller's parameters into the view model, chooses the purchase or
 * sales side, turns the numeric document type into IS… flags, titles the window and calls
 * Afficher. Afficher hands purchase loads to afficherachat. Both methods run a header query and a
 * detail query for each flag that is set, join the lines to their headers and to the product list,
 * map them to journalproduit rows and publish them newest day first through detjournalproduits.
 * The context, date and hour bounds, tiers ids and flags are shared view-model state that the
 * queries read when they run.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using Galvalia.Common;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Syncfusion.UI.Xaml.Grid;

namespace Galvalia.Views
{
    /// <summary>
    /// View model for one history window. It keeps the window so it can set its title and close it.
    /// Its hand-written properties notify the view by name through RaisePropertyChanged. The
    /// virtual auto-properties hold the filter inputs that the loaders read at query time.
    /// </summary>
    public class historiqueproduitViewModel : ViewModelBase
    {

        /// <summary>
        /// Backing field for mycontext. It stays null until the first read of mycontext creates a
        /// context.
        /// </summary>
        private departmentContext _context;
        protected departmentContext mycontext
        {
            get
            {
                // The context is created on first read and then reused, so every later load of
                // this window queries through the same context. The setter replaces it and
                // notifies.
                return _context ?? (_context = new Model.departmentContext());
            }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }

        #region ctor
        /// <summary>
        /// The window this view model drives. It is set only by the constructor. getparams writes
        /// its title, and CloseWindow and MyClose close it.
        /// </summary>
        private System.Windows.Window window;
        /// <summary>
        /// Only stores the window. No data is loaded until getparams or the Afficher command runs.
        /// </summary>
        public historiqueproduitViewModel(System.Windows.Window mywindows)
        {
            try
            {

                this.window = mywindows;
            }
            catch (Exception)
            {

            }
        }
        #endregion

        /// <summary>
        /// Starts true. Its setter notifies on every assignment, including an assignment of the
        /// same value.
        /// </summary>
        private bool _Showtiers = true;
        public bool Showtiers
        {
            get
            {
                return _Showtiers;
            }
            set
            {
                _Showtiers = value;
                RaisePropertyChanged("Showtiers");
            }
        }

        /// <summary>
        /// Closes the window only when one was given. Any exception thrown by Close is swallowed,
        /// so the caller never sees a failure.
        /// </summary>
        public void CloseWindow()
        {
            try
            {
                if (window != null)
                {
                    window.Close();
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// When true, the loaders drop the client or supplier filter and list the product's lines
        /// for every tiers.
        /// </summary>
        public virtual bool ISALL { get; set; }
        private bool _isopen;
        /// <summary>
        /// The finally blocks of both loaders set this back to false, whether loading succeeded or
        /// failed. The setter raises the notification on each assignment.
        /// </summary>
        public bool ISOPEN
        {
            get
            {
                return _isopen;
            }
            set
            {
                _isopen = value;
                RaisePropertyChanged("ISOPEN");
            }
        }

        /// <summary>
        /// Entry point for the caller. It copies the known keys into properties, decides isachat
        /// and the document flags, sets the window title and then loads. Unknown keys are ignored.
        /// A null dictionary skips straight to the flag step, which then reuses whatever values the
        /// properties already hold from earlier calls.
        /// </summary>
        public void getparams(Dictionary<string, object> parameter)
        {
            try
            {
                bool myisachat = false;
                // type2id is only used to force the BL flag below. It is not stored in any
                // property.
                int type2id = 0;
                if (parameter != null)
                {
                    // Keys are matched by exact, case-sensitive string equality. A Dictionary
                    // cannot hold a key twice, so each property is set at most once per call.
                    foreach (var item in parameter)
                    {
                        if (item.Key == "typeid")
                        {
                            // These casts unbox, so the boxed value must be exactly an int here,
                            // and a long or a bool for the keys further down. A boxed long under
                            // typeid throws InvalidCastException. The empty catch swallows it, and
                            // the flags, title and load that follow are skipped.
                            Mytypeid = (int)item.Value;
                        }
                        if (item.Key == "type2id")
                        {
                            type2id = (int)item.Value;
                        }
                        if (item.Key == "Mytitle")
                        {
                            // A null value under Mytitle makes ToString throw. As with a bad cast,
                            // the call then ends silently before anything is loaded.
                            Mytitle = item.Value.ToString();
                        }
                        if (item.Key == "documentid")
                        {
                            Mydocumentid = (long)item.Value;
                        }
                        if (item.Key == "prodid")
                        {
                            Myproduitid = (long)item.Value;
                        }
                        if (item.Key == "clientid")
                        {
                            Myclientid = (long)item.Value;
                        }
                        if (item.Key == "fournisseurid")
                        {
                            Myfournisseurid = (long)item.Value;
                        }
                        if (item.Key == "isachat")
                        {
                            myisachat = (bool)item.Value;

                        }
                    }
                }
                // Purchase side when a supplier id above 0 is known or the isachat key was true;
                // otherwise sales. Example: fournisseurid 7 with no isachat key gives true.
                // Myfournisseurid is a property, so a value from an earlier call still counts
                // here.
                isachat = Myfournisseurid > 0 || myisachat;
                if (isachat)
                {
                    // Purchase codes are 12, 13, 15, 16, 17 and 18. At most one flag becomes true,
                    // and none does when Mytypeid matches no code; then only a positive type2id
                    // yields any rows. IsTicket keeps its previous value, which is harmless
                    // because afficherachat never reads it.
                    ISDevis = Mytypeid == 12;
                    ISCommande = Mytypeid == 13;
                    ISBL = Mytypeid == 15;
                    ISFacture = Mytypeid == 16;
                    ISRetour = Mytypeid == 17;
                    ISAvoir = Mytypeid == 18;
                }
                else
                {
                    // Sales codes run from 0 to 6, with 4 for ticket. Mytypeid defaults to 0, so a
                    // call with no typeid key selects Devis on the sales side.
                    ISDevis = Mytypeid == 0;
                    ISCommande = Mytypeid == 1;
                    ISBL = Mytypeid == 2;
                    ISFacture = Mytypeid == 3;
                    ISRetour = Mytypeid == 5;
                    ISAvoir = Mytypeid == 6;
                    IsTicket = Mytypeid == 4;
                }
                // Runs before the load. With a null window this line throws, the catch ends the
                // call, and nothing is loaded.
                window.Title = Mytitle;
                // A positive type2id turns BL on as well as the flag chosen from Mytypeid, so both
                // kinds are loaded together. Example: sales typeid 3 with type2id 1 gives invoice
                // lines and delivery-note lines in one list.
                if (type2id > 0)
                {
                    ISBL = true;
                }
                // Loads at once with the parameters just read. A null argument is fine because
                // Afficher ignores it.
                Afficher(null);
            }
            catch (Exception)
            {

            }
        }

        public virtual DateTime Mydate { get; set; }
        /// <summary>
        /// The product whose lines are listed. Every detail query filters on it, because isproduit
        /// is always true in the loaders.
        /// </summary>
        public long Myproduitid { get; set; }
        /// <summary>
        /// Numeric document code. It means a purchase kind or a sales kind depending on isachat,
        /// following the mapping in getparams and in ventes.
        /// </summary>
        public int Mytypeid { get; set; }
        public long Mydocumentid { get; set; }
        public string Mytitle { get; set; }

        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);
        }

        ObservableCollection<object> selectedventes;
        /// <summary>
        /// The setter ignores an assignment of the same collection reference, so no notification is
        /// raised for it.
        /// </summary>
        public ObservableCollection<object> Selectedventes
        {
            get
            {
                return selectedventes;
            }
            set
            {
                if (selectedventes == value)
                {
                    return;
                }
                selectedventes = value;
                RaisePropertyChanged("Selectedventes");
            }
        }

        /// <summary>
        /// Optional day bounds. Only the date part is used, and a null bound leaves that side of
        /// the range open.
        /// </summary>
        public virtual DateTime? datedebut { get; set; }
        public virtual DateTime? datefin { get; set; }
        /// <summary>
        /// Optional time-of-day bounds, applied to each day on its own rather than only to the
        /// first and last day. Example: 08:00 and 12:00 keep only documents stamped in that window
        /// on every day in range. A start later than the end matches nothing.
        /// </summary>
        public virtual DateTime? heuredebut { get; set; }
        public virtual DateTime? heurefin { get; set; }
        /// <summary>
        /// One flag per document kind. The loaders run a query pair for each flag that is true and
        /// append the results, so several kinds can be listed at once.
        /// </summary>
        public virtual bool ISDevis { get; set; }
        public virtual bool ISCommande { get; set; }
        public virtual bool ISBL { get; set; }
        public virtual bool ISFacture { get; set; }
        public virtual bool ISRetour { get; set; }
        public virtual bool ISAvoir { get; set; }
        public virtual bool IsTicket { get; set; }

        ObservableCollection<TypeDoc> _ventes;
        /// <summary>
        /// Each read builds a fresh list for the current side. The third argument is true only for
        /// the entry whose code equals Mytypeid. Because the list is rebuilt on every read, a
        /// collection given to the setter is replaced at the next read.
        /// </summary>
        public ObservableCollection<TypeDoc> ventes
        {
            get
            {
                try
                {
                    // The purchase list has six entries and no ticket. Its codes match the
                    // purchase mapping in getparams.
                    if (isachat)
                    {
                        _ventes = new ObservableCollection<TypeDoc>()
                        {

                            new TypeDoc(12, Typedocuments.Devis, Mytypeid==12),
                            new TypeDoc(13, Typedocuments.Commande, Mytypeid==13),
                            new TypeDoc(15, Typedocuments.Livraison, Mytypeid==15),
                            new TypeDoc(16, Typedocuments.Facture, Mytypeid==16),
                            new TypeDoc(17, Typedocuments.Retour, Mytypeid==17),
                            new TypeDoc(18, Typedocuments.Avoir, Mytypeid==18)
                        };
                    }
                    else
                    {
                        // The sales list has seven entries, codes 0 to 6, with ticket at 4,
                        // matching the sales mapping in getparams.
                        _ventes = new ObservableCollection<TypeDoc>()
                        {

                            new TypeDoc(0, Typedocuments.Devis, Mytypeid==0),
                            new TypeDoc(1, Typedocuments.Commande, Mytypeid==1),
                            new TypeDoc(2, Typedocuments.Livraison, Mytypeid==2),
                            new TypeDoc(3, Typedocuments.Facture, Mytypeid==3),
                            new TypeDoc(4, Typedocuments.Ticket, Mytypeid==4),
                            new TypeDoc(5, Typedocuments.Retour, Mytypeid==5),
                            new TypeDoc(6, Typedocuments.Avoir, Mytypeid==6)
                        };
                    }
                    // The list is also kept in _ventes. An exception while building it makes the
                    // getter return null instead.
                    return _ventes;
                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {
                if (_ventes == value)
                {
                    return;
                }
                _ventes = value;
                RaisePropertyChanged("ventes");
            }
        }

        /// <summary>
        /// Holds the grid from the first selection change. Later calls read the selection from this
        /// grid, whatever grid they are passed.
        /// </summary>
        SfDataGrid mygrid;
        /// <summary>
        /// Exposed to the view as a command through the DevExpress attribute. A null grid returns
        /// before anything is cached.
        /// </summary>
        [Command]
        public void onSelection2Changed(SfDataGrid obj)
        {
            if (obj == null)
            {
                return;
            }
            if (mygrid == null)
            {
                mygrid = obj;
            }
            // Read after the caching step, so the first call uses the grid it was handed.
            var mylis = mygrid.SelectedItems;
            try
            {
                if (mylis == null)
                {
                    return;
                }
                // Copies the selected rows into a new collection, one entry per selected item, in
                // the grid's selection order.
                var list = new ObservableCollection<object>();
                foreach (var item in mylis)
                {
                    list.Add(item);
                }



            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// True for the purchase side. getparams sets it; Afficher reads it to choose
        /// afficherachat, and ventes reads it to choose its list.
        /// </summary>
        bool isachat;

        ObservableCollection<journalproduit> _detjournalproduits;
        /// <summary>
        /// The rows shown in the grid. The loaders first clear the current instance and then assign
        /// a new one, so bindings see the clear and then a replaced collection.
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
        /// Tiers filters. Myclientid applies on the sales side and Myfournisseurid on the purchase
        /// side, each only while ISALL is false.
        /// </summary>
        public virtual long Myclientid { get; set; }
        public virtual long Myfournisseurid { get; set; }

        /// <summary>
        /// Purchase counterpart of the sales load in Afficher. It takes the same steps and filters
        /// but reads the supplier-side tables, matches on Myfournisseurid and stamps rows with
        /// codes 12 to 18 and doctype "Achat". It runs only when Afficher finds isachat true.
        /// </summary>
        void afficherachat()
        {
            try
            {
                // Collects the rows of every enabled kind before the single sort at the end.
                var docproduit = new List<journalproduit>();
                // Site and variant filters are written into every query but never take effect.
                // issite and isdeclinaison stay false and distsiteid stays empty, so those clauses
                // always evaluate to true.
                var distsiteid = new List<int>();
                long Myproduit2id = 0;
                var isdeclinaison = false;
                var isproduit = true;
                // The bound collection is emptied before querying, so the old rows disappear even
                // when the new load finds nothing.
                if (detjournalproduits != null)
                {
                    detjournalproduits.Clear();
                }

                var datedebut = this.datedebut;
                if (this.datedebut != null)
                {
                    // The start is cut to midnight so it compares with each document's date part.
                    // Any time of day stored in datedebut has no effect, because times are
                    // filtered separately through heuredebut.
                    datedebut = ((DateTime)this.datedebut).Date;
                }
                var mydatefin = datefin;
                if (datefin != null)
                {
                    // The end is cut to its date part and documents are compared by date, so the
                    // whole end day is included. With both bounds on the same day, only that day's
                    // documents remain.
                    mydatefin = ((DateTime)datefin).Date;
                }
                TimeSpan? myheuredeb = null;
                if (heuredebut != null)
                {
                    // Only the time of day is kept from heuredebut. Its date part is ignored.
                    myheuredeb = ((DateTime)heuredebut).TimeOfDay;
                }
                TimeSpan? myheurefin = null;
                if (heurefin != null)
                {
                    myheurefin = ((DateTime)heurefin).TimeOfDay;
                }

                var issite = false;
                isproduit = true;
                // The supplier filter needs ISALL false and a supplier id above 0. With id 0,
                // documents of every supplier are kept even while ISALL is false.
                var isfournisseur = !ISALL && Myfournisseurid > 0;
                // details var journal produit

                #region type achat
                var produits = mycontext.produits.AsNoTracking().ToList();
                // Each block follows the same pattern. It loads the headers that pass the date,
                // hour, site and supplier filters; if any exist, it loads the product's detail
                // lines under the same filters on their parent; then it joins both with the
                // product list read just above. That list is loaded once in full and shared by
                // every block.
                if (ISDevis)
                {
                    ///doc principal
                    // ==> article
                    var mydocventes = Model.fdevis.GetdevisInfo(mycontext.fdeviss.AsNoTracking().Where(
                       x => true
                       && (datedebut.HasValue ? x.fdevisdate.Date >= datedebut : true)

                    && (mydatefin.HasValue ? x.fdevisdate.Date <= mydatefin : true)
                    && (myheuredeb.HasValue ? x.fdevisdate.TimeOfDay >= myheuredeb : true)
                    && (myheurefin.HasValue ? x.fdevisdate.TimeOfDay <= myheurefin : true)
                    && (issite ? distsiteid.Contains(x.siteid) : true)
                    && (isfournisseur ? x.fournisseurid == Myfournisseurid : true)
                     )).ToList();
                    // With no qualifying header, the join could yield nothing, so the detail query
                    // is skipped.
                    if (mydocventes.Any())
                    {
                        // The header filters are repeated through the parent navigation, so only
                        // lines of matching documents are fetched for this product rather than all
                        // of its lines. Each optional clause has the form flag ? test : true, so a
                        // false flag or a null bound turns it into true.
                        var myart = mycontext.detfdeviss.AsNoTracking().Where(
                            x => true
                            && (isproduit ? x.produitid == Myproduitid : true)
                         && (isdeclinaison ? x.produit2id == Myproduit2id : true)

                         && (datedebut != null ? x.fdevis.fdevisdate.Date >= (datedebut) : true)
                         && (mydatefin != null ? x.fdevis.fdevisdate.Date <= (mydatefin) : true)
                         && (myheuredeb != null ? x.fdevis.fdevisdate.TimeOfDay >= myheuredeb : true)
                          && (myheurefin != null ? x.fdevis.fdevisdate.TimeOfDay <= myheurefin : true)
                          && (issite ? distsiteid.Contains(x.fdevis.siteid) : true)
                          && (isfournisseur ? x.fdevis.fournisseurid == Myfournisseurid : true)
                        ).ToList();
                        // Both joins run in memory as inner joins. A line whose product is missing
                        // from produits, or whose header is not in mydocventes, yields no row.
                        // ttcnet divides the net total by the quantity: totalttcnet 120 with qte 4
                        // gives 30. transfere is true when qtetrans equals qte: 10 and 10 give
                        // true, 10 and 4 give false. In this block siteid comes from the header.
                        // The ! after fournisseur only silences the compiler; if the reference is
                        // null at run time, reading nom throws and the catch shows the message.
                        var mydocdetventes = (from l1 in myart
                                              join l2 in produits on l1.produitid equals l2.produitid
                                              select new { l1, l2 })
                              .Join(mydocventes, a => a.l1.fdevisid, l3 => l3.fdevisid, (a, l3) => new Model.journalproduit
                              {
                                  produitid = a.l1.produitid,
                                  produit = a.l2,
                                  docnumero = l3.fdevisnumero,
                                  description = a.l1.description,
                                  docid = l3.fdevisid,
                                  detid = a.l1.detfdevisid,
                                  fournisseurid = l3.fournisseurid,
                                  familleid = a.l2.familleid,
                                  sousfamilleid = a.l2.sousfamilleid,
                                  qte = a.l1.qte,
                                  qtetrans = a.l1.qtetrans,
                                  transfere = a.l1.qte == a.l1.qtetrans,
                                  ht = a.l1.ht,
                                  totalht = a.l1.totalht,
                                  ttc = a.l1.ttc,
                                  ttcnet = (a.l1.totalttcnet / a.l1.qte),
                                  remise = a.l1.remise,
                                  totalhtnet = a.l1.totalhtnet,
                                  totalttc = a.l1.totalttc,
                                  tva = a.l1.vtva,
                                  siteid = l3.siteid,
                                  date = l3.fdevisdate,
                                  totalttcnet = a.l1.totalttcnet,
                                  typeid = 12,
                                  doclibelle = "Devis",
                                  doctype = "Achat",
                                  tiers = l3.fournisseur!.nom
                              });
                        // Appends after any earlier kinds. Append order matters later, because the
                        // sort keeps same-day rows in insertion order.
                        docproduit.AddRange(mydocdetventes);
                    }

                }
                // Supplier orders, stamped 13 and "Commande". The filters are the same as for
                // quotes.
                if (ISCommande)
                {
                    ///doc principal
                    // ==> article
                    var mydocventes = Model.fcommande.GetcommandeInfo(mycontext.fcommandes.AsNoTracking().Where(
                       x => true
                       && (datedebut.HasValue ? x.fcommandedate.Date >= datedebut : true)

                    && (mydatefin.HasValue ? x.fcommandedate.Date <= mydatefin : true)
                    && (myheuredeb.HasValue ? x.fcommandedate.TimeOfDay >= myheuredeb : true)
                    && (myheurefin.HasValue ? x.fcommandedate.TimeOfDay <= myheurefin : true)
                    && (issite ? distsiteid.Contains(x.siteid) : true)
                     && (isfournisseur ? x.fournisseurid == Myfournisseurid : true)
                     )).ToList();
                    if (mydocventes.Any())
                    {
                        // Lines of supplier orders, filtered on the parent order's date, time,
                        // site and supplier.
                        var myart = mycontext.detfcs.AsNoTracking().Where(
                            x => true
                            && (isproduit ? x.produitid == Myproduitid : true)
                         && (isdeclinaison ? x.produit2id == Myproduit2id : true)
                         && (datedebut != null ? x.fcommande.fcommandedate.Date >= (datedebut) : true)


                         && (mydatefin != null ? x.fcommande.fcommandedate.Date <= (mydatefin) : true)
                         && (myheuredeb != null ? x.fcommande.fcommandedate.TimeOfDay >= myheuredeb : true)
                          && (myheurefin != null ? x.fcommande.fcommandedate.TimeOfDay <= myheurefin : true)
                          && (issite ? distsiteid.Contains(x.fcommande.siteid) : true)
                          && (isfournisseur ? x.fcommande.fournisseurid == Myfournisseurid : true)
                        ).ToList();
                        // Same mapping as the quote block, except that siteid comes from the
                        // detail line rather than the header, as in every later block.
                        var mydocdetventes = (from l1 in myart
                                              join l2 in produits on l1.produitid equals l2.produitid
                                              select new { l1, l2 })
                              .Join(mydocventes, a => a.l1.fcommandeid, l3 => l3.fcommandeid, (a, l3) => new Model.journalproduit
                              {
                                  produitid = a.l1.produitid,
                                  produit = a.l2,
                                  docnumero = l3.fcommandenumero,
                                  description = a.l1.description,
                                  docid = l3.fcommandeid,
                                  detid = a.l1.detfcid,
                                  fournisseurid = l3.fournisseurid,
                                  familleid = a.l2.familleid,
                                  sousfamilleid = a.l2.sousfamilleid,
                                  qte = a.l1.qte,
                                  qtetrans = a.l1.qtetrans,
                                  transfere = a.l1.qte == a.l1.qtetrans,
                                  ht = a.l1.ht,
                                  totalht = a.l1.totalht,
                                  ttc = a.l1.ttc,
                                  ttcnet = (a.l1.totalttcnet / a.l1.qte),
                                  remise = a.l1.remise,
                                  totalhtnet = a.l1.totalhtnet,
                                  totalttc = a.l1.totalttc,
                                  tva = a.l1.vtva,
                                  siteid = a.l1.siteid,
                                  date = l3.fcommandedate,
                                  totalttcnet = a.l1.totalttcnet,
                                  typeid = 13,
                                  doclibelle = "Commande",
                                  doctype = "Achat",
                                  tiers = l3.fournisseur!.nom
                              });
                        docproduit.AddRange(mydocdetventes);
                    }

                }
                // Supplier delivery notes, stamped 15. This flag may be on because of type2id as
                // well as Mytypeid. Here GetblInfo receives the filtered headers and a second
                // argument, 0.
                if (ISBL)
                {
                    ///doc principal
                    // ==> article
                    var mydocventes = Model.fbl.GetblInfo(mycontext.fbls.AsNoTracking().Where(
                       x => true
                       && (datedebut.HasValue ? x.fbldate.Date >= datedebut : true)

                    && (mydatefin.HasValue ? x.fbldate.Date <= mydatefin : true)
                    && (myheuredeb.HasValue ? x.fbldate.TimeOfDay >= myheuredeb : true)
                    && (myheurefin.HasValue ? x.fbldate.TimeOfDay <= myheurefin : true)
                    && (issite ? distsiteid.Contains(x.siteid) : true)
                     && (isfournisseur ? x.fournisseurid == Myfournisseurid : true)
                        ), 0).ToList();
                    if (mydocventes.Any())
                    {
                        var myart = mycontext.detfbls.AsNoTracking().Where(
                            x => true
                            && (isproduit ? x.produitid == Myproduitid : true)
                         && (isdeclinaison ? x.produit2id == Myproduit2id : true)
                                                  && (datedebut != null ? x.fbl.fbldate.Date >= (datedebut) : true)
                         && (mydatefin != null ? x.fbl.fbldate.Date <= (mydatefin) : true)
                         && (myheuredeb != null ? x.fbl.fbldate.TimeOfDay >= myheuredeb : true)
                          && (myheurefin != null ? x.fbl.fbldate.TimeOfDay <= myheurefin : true)
                          && (issite ? distsiteid.Contains(x.fbl.siteid) : true)
                          && (isfournisseur ? x.fbl.fournisseurid == Myfournisseurid : true)
                        ).ToList();
                        // Rows take their number and date from the delivery-note header and their
                        // amounts and site from the line.
                        var mydocdetventes = (from l1 in myart
                                              join l2 in produits on l1.produitid equals l2.produitid
                                              select new { l1, l2 })
                              .Join(mydocventes, a => a.l1.fblid, l3 => l3.fblid, (a, l3) => new Model.journalproduit
                              {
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
                                  ttcnet = (a.l1.totalttcnet / a.l1.qte),
                                  remise = a.l1.remise,
                                  totalhtnet = a.l1.totalhtnet,
                                  totalttc = a.l1.totalttc,
                                  tva = a.l1.vtva,
                                  siteid = a.l1.siteid,
                                  date = l3.fbldate,
                                  totalttcnet = a.l1.totalttcnet,
                                  typeid = 15,
                                  doclibelle = "BL",
                                  doctype = "Achat",
                                  tiers = l3.fournisseur!.nom
                              });
                        docproduit.AddRange(mydocdetventes);
                    }

                }
                // Supplier invoices, stamped 16.
                if (ISFacture)
                {
                    ///doc principal
                    // ==> article
                    var mydocventes = Model.ffacture.GetfactureInfo(mycontext.ffactures.AsNoTracking().Where(
                       x => true
                       && (datedebut.HasValue ? x.ffacturedate.Date >= datedebut : true)

                    && (mydatefin.HasValue ? x.ffacturedate.Date <= mydatefin : true)
                    && (myheuredeb.HasValue ? x.ffacturedate.TimeOfDay >= myheuredeb : true)
                    && (myheurefin.HasValue ? x.ffacturedate.TimeOfDay <= myheurefin : true)
                    && (issite ? distsiteid.Contains(x.siteid) : true)
                     && (isfournisseur ? x.fournisseurid == Myfournisseurid : true)
                     )).ToList();
                    if (mydocventes.Any())
                    {
                        var myart = mycontext.detffactures.AsNoTracking().Where(
                            x => true
                            && (isproduit ? x.produitid == Myproduitid : true)
                         && (isdeclinaison ? x.produit2id == Myproduit2id : true)
                         && (datedebut != null ? x.ffacture.ffacturedate.Date >= (datedebut) : true)
                         && (mydatefin != null ? x.ffacture.ffacturedate.Date <= (mydatefin) : true)
                         && (myheuredeb != null ? x.ffacture.ffacturedate.TimeOfDay >= myheuredeb : true)
                          && (myheurefin != null ? x.ffacture.ffacturedate.TimeOfDay <= myheurefin : true)
                          && (issite ? distsiteid.Contains(x.ffacture.siteid) : true)
                          && (isfournisseur ? x.ffacture.fournisseurid == Myfournisseurid : true)
                        ).ToList();
                        // For invoice lines transfere is always false, whatever qte and qtetrans
                        // hold.
                        var mydocdetventes = (from l1 in myart
                                              join l2 in produits on l1.produitid equals l2.produitid
                                              select new { l1, l2 })
                              .Join(mydocventes, a => a.l1.ffactureid, l3 => l3.ffactureid, (a, l3) => new Model.journalproduit
                              {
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
                                  ttcnet = (a.l1.totalttcnet / a.l1.qte),
                                  remise = a.l1.remise,
                                  totalhtnet = a.l1.totalhtnet,
                                  totalttc = a.l1.totalttc,
                                  tva = a.l1.vtva,
                                  siteid = a.l1.siteid,
                                  date = l3.ffacturedate,
                                  totalttcnet = a.l1.totalttcnet,
                                  typeid = 16,
                                  doclibelle = "Facture",
                                  doctype = "Achat",
                                  tiers = l3.fournisseur!.nom
                              });
                        docproduit.AddRange(mydocdetventes);
                    }

                }
                // Supplier credit notes, stamped 18. They are loaded before returns, so on the
                // same day their rows come before return rows.
                if (ISAvoir)
                {
                    ///doc principal
                    // ==> article
                    var mydocventes = Model.favoir.GetfactureInfo(mycontext.favoirs.AsNoTracking().Where(
                       x => true
                       && (datedebut.HasValue ? x.favoirdate.Date >= datedebut : true)

                    && (mydatefin.HasValue ? x.favoirdate.Date <= mydatefin : true)
                    && (myheuredeb.HasValue ? x.favoirdate.TimeOfDay >= myheuredeb : true)
                    && (myheurefin.HasValue ? x.favoirdate.TimeOfDay <= myheurefin : true)
                    && (issite ? distsiteid.Contains(x.siteid) : true)
                     && (isfournisseur ? x.fournisseurid == Myfournisseurid : true)
                     )).ToList();
                    if (mydocventes.Any())
                    {
                        var myart = mycontext.detfavoirs.AsNoTracking().Where(
                            x => true
                            && (isproduit ? x.produitid == Myproduitid : true)
                         && (isdeclinaison ? x.produit2id == Myproduit2id : true)
                                                  && (datedebut != null ? x.favoir.favoirdate.Date >= (datedebut) : true)
                         && (mydatefin != null ? x.favoir.favoirdate.Date <= (mydatefin) : true)
                         && (myheuredeb != null ? x.favoir.favoirdate.TimeOfDay >= myheuredeb : true)
                          && (myheurefin != null ? x.favoir.favoirdate.TimeOfDay <= myheurefin : true)
                          && (issite ? distsiteid.Contains(x.favoir.siteid) : true)
                          && (isfournisseur ? x.favoir.fournisseurid == Myfournisseurid : true)
                        ).ToList();
                        // tiers uses ?. here, so a missing supplier gives a null name instead of
                        // an exception.
                        var mydocdetventes = (from l1 in myart
                                              join l2 in produits on l1.produitid equals l2.produitid
                                              select new { l1, l2 })
                              .Join(mydocventes, a => a.l1.favoirid, l3 => l3.favoirid, (a, l3) => new Model.journalproduit
                              {
                                  produitid = a.l1.produitid,
                                  produit = a.l2,
                                  docnumero = l3.favoirnumero,
                                  description = a.l1.description,
                                  docid = l3.favoirid,
                                  detid = a.l1.detfavoirid,
                                  fournisseurid = l3.fournisseurid,
                                  familleid = a.l2.familleid,
                                  sousfamilleid = a.l2.sousfamilleid,
                                  qte = a.l1.qte,
                                  qtetrans = a.l1.qtetrans,
                                  transfere = a.l1.qte == a.l1.qtetrans,
                                  ht = a.l1.ht,
                                  totalht = a.l1.totalht,
                                  ttc = a.l1.ttc,
                                  ttcnet = (a.l1.totalttcnet / a.l1.qte),
                                  remise = a.l1.remise,
                                  totalhtnet = a.l1.totalhtnet,
                                  totalttc = a.l1.totalttc,
                                  tva = a.l1.vtva,
                                  siteid = a.l1.siteid,
                                  date = l3.favoirdate,
                                  totalttcnet = a.l1.totalttcnet,
                                  typeid = 18,
                                  doclibelle = "Avoir",
                                  doctype = "Achat",
                                  tiers = l3.fournisseur?.nom
                              });
                        docproduit.AddRange(mydocdetventes);
                    }

                }
                // Supplier returns, stamped 17 and "Retour". This is the last purchase block, so
                // their rows come last within a day.
                if (ISRetour)
                {
                    ///doc principal
                    // ==> article
                    var mydocventes = Model.fbr.GetblInfo(mycontext.fbrs.AsNoTracking().Where(
                       x => true
                       && (datedebut.HasValue ? x.fbrdate.Date >= datedebut : true)

                    && (mydatefin.HasValue ? x.fbrdate.Date <= mydatefin : true)
                    && (myheuredeb.HasValue ? x.fbrdate.TimeOfDay >= myheuredeb : true)
                    && (myheurefin.HasValue ? x.fbrdate.TimeOfDay <= myheurefin : true)
                    && (issite ? distsiteid.Contains(x.siteid) : true)
                     && (isfournisseur ? x.fournisseurid == Myfournisseurid : true)
                     )).ToList();
                    if (mydocventes.Any())
                    {
                        var myart = mycontext.detfbrs.AsNoTracking().Where(
                            x => true
                            && (isproduit ? x.produitid == Myproduitid : true)
                         && (isdeclinaison ? x.produit2id == Myproduit2id : true)
                         && (datedebut != null ? x.fbr.fbrdate.Date >= (datedebut) : true)
                         && (mydatefin != null ? x.fbr.fbrdate.Date <= (mydatefin) : true)
                         && (myheuredeb != null ? x.fbr.fbrdate.TimeOfDay >= myheuredeb : true)
                          && (myheurefin != null ? x.fbr.fbrdate.TimeOfDay <= myheurefin : true)
                          && (issite ? distsiteid.Contains(x.fbr.siteid) : true)
                          && (isfournisseur ? x.fbr.fournisseurid == Myfournisseurid : true)
                        ).ToList();
                        // Same mapping as the other purchase blocks, keyed on fbrid for the join
                        // with the return headers.
                        var mydocdetventes = (from l1 in myart
                                              join l2 in produits on l1.produitid equals l2.produitid
                                              select new { l1, l2 })
                              .Join(mydocventes, a => a.l1.fbrid, l3 => l3.fbrid, (a, l3) => new Model.journalproduit
                              {
                                  produitid = a.l1.produitid,
                                  produit = a.l2,
                                  docnumero = l3.fbrnumero,
                                  description = a.l1.description,
                                  docid = l3.fbrid,
                                  detid = a.l1.detfbrid,
                                  fournisseurid = l3.fournisseurid,
                                  familleid = a.l2.familleid,
                                  sousfamilleid = a.l2.sousfamilleid,
                                  qte = a.l1.qte,
                                  qtetrans = a.l1.qtetrans,
                                  transfere = a.l1.qte == a.l1.qtetrans,
                                  ht = a.l1.ht,
                                  totalht = a.l1.totalht,
                                  ttc = a.l1.ttc,
                                  ttcnet = (a.l1.totalttcnet / a.l1.qte),
                                  remise = a.l1.remise,
                                  totalhtnet = a.l1.totalhtnet,
                                  totalttc = a.l1.totalttc,
                                  tva = a.l1.vtva,
                                  siteid = a.l1.siteid,
                                  date = l3.fbrdate,
                                  totalttcnet = a.l1.totalttcnet,
                                  typeid = 17,
                                  doclibelle = "Retour",
                                  doctype = "Achat",
                                  tiers = l3.fournisseur!.nom
                              });
                        docproduit.AddRange(mydocdetventes);
                    }

                }

                #endregion

                // OrderByDescending is a stable sort and uses only the day as key. Rows of the
                // same day keep their append order: quote, order, delivery note, invoice, credit
                // note, then return. Within a kind, they keep the order the queries returned them.
                detjournalproduits = new ObservableCollection<Model.journalproduit>((docproduit
                .OrderByDescending(x => x.date.Date)));

                // The setter has already notified, so this raises the same notification a second
                // time.
                RaisePropertyChanged("detjournalproduits");
            }
            catch (Exception ex)
            {

                // Any failure during loading is shown. Because detjournalproduits was cleared at
                // the start, the grid is left empty or partly cleared.
                System.Windows.MessageBox.Show(ex.Message);
                // The return still passes through the finally block below.
                return;
            }
            finally
            {
                // Runs on success and on failure. The ISOPEN setter already notifies, and the next
                // line raises the same notification again.
                ISOPEN = false;
                RaisePropertyChanged("ISOPEN");
            }

        }

        /// <summary>
        /// Bound as a command and also called by getparams. The argument is never read. When
        /// isachat is true it delegates to afficherachat; otherwise it loads sales lines.
        /// </summary>
        [Command]
        public void Afficher(object objj)
        {
            try
            {
                if(isachat)
                {
                    // The return leaves through this method's finally as well, so ISOPEN is reset
                    // once in afficherachat and once here.
                    afficherachat();
                    return;
                }
                // The setup mirrors afficherachat: rows are collected in a list, site and variant
                // filters are switched off, and the product filter is on.
                var docproduit = new List<journalproduit>();
                var distsiteid = new List<int>();
                long Myproduit2id = 0;
                var isdeclinaison = false;
                var isproduit = true;
                if (detjournalproduits != null)
                {
                    detjournalproduits.Clear();
                }

                var datedebut = this.datedebut;
                if(this.datedebut != null)
                {
                    datedebut = ((DateTime)this.datedebut).Date;
                }
                var mydatefin = datefin;
                if(datefin != null)
                {
                    mydatefin = ((DateTime)datefin).Date;
                }
                TimeSpan? myheuredeb = null;
                if(heuredebut != null)
                {
                    myheuredeb = ((DateTime)heuredebut).TimeOfDay;
                }
                TimeSpan? myheurefin = null;
                if (heurefin != null)
                {
                    myheurefin = ((DateTime)heurefin).TimeOfDay;
                }

                var issite = false;
                isproduit = true;
                // The client filter needs only ISALL false. There is no check that the id is
                // positive, so with Myclientid 0 only documents whose clientid is 0 are kept.
                var isclient = !ISALL ;
                // details var journal produit

                #region type vente
                var produits = mycontext.produits.AsNoTracking().ToList();
                // Customer quotes, stamped 0 and "Devis" with doctype "Vente". Appended first, so
                // their rows lead each day.
                if(ISDevis)
                {
                    ///doc principal
                    // ==> article
                    var mydocventes = Model.cdevis.GetdevisInfo(mycontext.cdeviss.AsNoTracking().Where(
                       x => true
                       && (datedebut.HasValue ? x.cdevisdate.Date >= datedebut : true)

                    && (mydatefin.HasValue ? x.cdevisdate.Date <= mydatefin : true)
                    && (myheuredeb.HasValue ? x.cdevisdate.TimeOfDay >= myheuredeb : true)
                    && (myheurefin.HasValue ? x.cdevisdate.TimeOfDay <= myheurefin : true)
                    && (issite ? distsiteid.Contains(x.siteid) : true)
                     && (isclient ? x.clientid == Myclientid : true)
                     )).ToList();
                    if (mydocventes.Any())
                    {
                        // Lines of customer quotes, filtered on the parent quote's date, time,
                        // site and client.
                        var myart = mycontext.detcdeviss.AsNoTracking().Where(
                            x => true
                            && (isproduit ? x.produitid == Myproduitid : true)
                         && (isdeclinaison ? x.produit2id == Myproduit2id : true)

                         && (datedebut != null ? x.cdevis.cdevisdate.Date >= (datedebut) : true)
                         && (mydatefin != null ? x.cdevis.cdevisdate.Date <= (mydatefin) : true)
                         && (myheuredeb != null ? x.cdevis.cdevisdate.TimeOfDay >= myheuredeb : true)
                          && (myheurefin != null ? x.cdevis.cdevisdate.TimeOfDay <= myheurefin : true)
                          && (issite ? distsiteid.Contains(x.cdevis.siteid) : true)
                          && (isclient ? x.cdevis.clientid == Myclientid : true)
                        ).ToList();
                        // Each row also gets commercial: the employee's name, or an empty string
                        // when the quote has no employee. siteid comes from the quote header here,
                        // and from the line in the later sales blocks.
                        var mydocdetventes = (from l1 in myart
                                              join l2 in produits on l1.produitid equals l2.produitid
                                              select new { l1, l2 })
                              .Join(mydocventes, a => a.l1.cdevisid, l3 => l3.cdevisid, (a, l3) => new Model.journalproduit
                              {
                                  produitid = a.l1.produitid,
                                  produit = a.l2,
                                  docnumero = l3.cdevisnumero,
                                  description = a.l1.description,
                                  docid = l3.cdevisid,
                                  detid = a.l1.detcdevisid,
                                  clientid = l3.clientid,
                                  familleid = a.l2.familleid,
                                  sousfamilleid = a.l2.sousfamilleid,
                                  qte = a.l1.qte,
                                  qtetrans = a.l1.qtetrans,
                                  transfere = a.l1.qte == a.l1.qtetrans,
                                  ht = a.l1.ht,
                                  totalht = a.l1.totalht,
                                  ttc = a.l1.ttc,
                                  ttcnet = (a.l1.totalttcnet / a.l1.qte),
                                  remise = a.l1.remise,
                                  totalhtnet = a.l1.totalhtnet,
                                  totalttc = a.l1.totalttc,
                                  tva = a.l1.vtva,
                                  siteid = l3.siteid,
                                  date = l3.cdevisdate,
                                  totalttcnet =a.l1.totalttcnet,
                                  typeid = 0,
                                  doclibelle = "Devis",
                                  doctype = "Vente",
                                  tiers = l3.client!.nom,
                                  commercial = l3.employee != null ? l3.employee.name : ""
                              });
                        docproduit.AddRange(mydocdetventes);
                    }

                }
                if(ISCommande)
                {
                    ///doc principal
                    // ==> article
                    var mydocventes = Model.ccommande.GetcommandeInfo(mycontext.ccommandes.AsNoTracking().Where(
                       x => true
                       && x.cdevisid == null
                       && (datedebut.HasValue ? x.ccommandedate.Date >= datedebut : true)

                    && (mydatefin.HasValue ? x.ccommandedate.Date <= mydatefin : true)
                    && (myheuredeb.HasValue ? x.ccommandedate.TimeOfDay >= myheuredeb : true)
                    && (myheurefin.HasValue ? x.ccommandedate.TimeOfDay <= myheurefin : true)
                    && (issite ? distsiteid.Contains(x.siteid) : true)
                     && (isclient ? x.clientid == Myclientid : true)
                     )).ToList();
                    if (mydocventes.Any())
                    {
                        var myart = mycontext.detccs.AsNoTracking().Where(
                            x => true
                            && (isproduit ? x.produitid == Myproduitid : true)
                         && (isdeclinaison ? x.produit2id == Myproduit2id : true)
                         && (datedebut != null ? x.ccommande.ccommandedate.Date >= (datedebut) : true)


                         && (mydatefin != null ? x.ccommande.ccommandedate.Date <= (mydatefin) : true)
                         && (myheuredeb != null ? x.ccommande.ccommandedate.TimeOfDay >= myheuredeb : true)
                          && (myheurefin != null ? x.ccommande.ccommandedate.TimeOfDay <= myheurefin : true)
                          && (issite ? distsiteid.Contains(x.ccommande.siteid) : true)
                          && (isclient ? x.ccommande.clientid == Myclientid : true)
                        ).ToList();
                        // Customer order lines are stamped 1. Their number and date come from the
                        // order header.
                        var mydocdetventes = (from l1 in myart
                                              join l2 in produits on l1.produitid equals l2.produitid
                                              select new { l1, l2 })
                              .Join(mydocventes, a => a.l1.ccommandeid, l3 => l3.ccommandeid, (a, l3) => new Model.journalproduit
                              {
                                  produitid = a.l1.produitid,
                                  produit = a.l2,
                                  docnumero = l3.ccommandenumero,
                                  description = a.l1.description,
                                  docid = l3.ccommandeid,
                                  detid = a.l1.detccid,
                                  clientid = l3.clientid,
                                  familleid = a.l2.familleid,
                                  sousfamilleid = a.l2.sousfamilleid,
                                  qte = a.l1.qte,
                                  qtetrans = a.l1.qtetrans,
                                  transfere = a.l1.qte == a.l1.qtetrans,
                                  ht = a.l1.ht,
                                  totalht = a.l1.totalht,
                                  ttc = a.l1.ttc,
                                  ttcnet = (a.l1.totalttcnet / a.l1.qte),
                                  remise = a.l1.remise,
                                  totalhtnet = a.l1.totalhtnet,
                                  totalttc = a.l1.totalttc,
                                  tva = a.l1.vtva,
                                  siteid = a.l1.siteid,
                                  date = l3.ccommandedate,
                                  totalttcnet = a.l1.totalttcnet,
                                  typeid = 1,
                                  doclibelle = "Commande",
                                  doctype = "Vente",
                                  tiers = l3.client!.nom,
                                  commercial = l3.employee != null ? l3.employee.name : ""
                              });
                        docproduit.AddRange(mydocdetventes);
                    }

                }
                // Customer delivery notes, stamped 2. This block also runs when type2id forced BL
                // on.
                if(ISBL)
                {
                    ///doc principal
                    // ==> article
                    var mydocventes = Model.cbl.GetblInfo(mycontext.cbls.AsNoTracking().Where(
                       x => true
                       && (datedebut.HasValue ? x.cbldate.Date >= datedebut : true)

                    && (mydatefin.HasValue ? x.cbldate.Date <= mydatefin : true)
                    && (myheuredeb.HasValue ? x.cbldate.TimeOfDay >= myheuredeb : true)
                    && (myheurefin.HasValue ? x.cbldate.TimeOfDay <= myheurefin : true)
                    && (issite ? distsiteid.Contains(x.siteid) : true)
                     && (isclient ? x.clientid == Myclientid : true)
                     )).ToList();
                    if (mydocventes.Any())
                    {
                        var myart = mycontext.detcbls.AsNoTracking().Where(
                            x => true
                            && (isproduit ? x.produitid == Myproduitid : true)
                         && (isdeclinaison ? x.produit2id == Myproduit2id : true)
                         && (datedebut != null ? x.cbl.cbldate.Date >= (datedebut) : true)
                         && (mydatefin != null ? x.cbl.cbldate.Date <= (mydatefin) : true)
                         && (myheuredeb != null ? x.cbl.cbldate.TimeOfDay >= myheuredeb : true)
                          && (myheurefin != null ? x.cbl.cbldate.TimeOfDay <= myheurefin : true)
                          && (issite ? distsiteid.Contains(x.cbl.siteid) : true)
                          && (isclient ? x.cbl.clientid == Myclientid : true)
                        ).ToList();
                        // Mapped like the order lines, keyed on cblid.
                        var mydocdetventes = (from l1 in myart
                                              join l2 in produits on l1.produitid equals l2.produitid
                                              select new { l1, l2 })
                              .Join(mydocventes, a => a.l1.cblid, l3 => l3.cblid, (a, l3) => new Model.journalproduit
                              {
                                  produitid = a.l1.produitid,
                                  produit = a.l2,
                                  docnumero = l3.cblnumero,
                                  description = a.l1.description,
                                  docid = l3.cblid,
                                  detid = a.l1.detcblid,
                                  clientid = l3.clientid,
                                  familleid = a.l2.familleid,
                                  sousfamilleid = a.l2.sousfamilleid,
                                  qte = a.l1.qte,
                                  qtetrans = a.l1.qtetrans,
                                  transfere = a.l1.qte == a.l1.qtetrans,
                                  ht = a.l1.ht,
                                  totalht = a.l1.totalht,
                                  ttc = a.l1.ttc,
                                  ttcnet = (a.l1.totalttcnet / a.l1.qte),
                                  remise = a.l1.remise,
                                  totalhtnet = a.l1.totalhtnet,
                                  totalttc = a.l1.totalttc,
                                  tva = a.l1.vtva,
                                  siteid = a.l1.siteid,
                                  date = l3.cbldate,
                                  totalttcnet = a.l1.totalttcnet,
                                  typeid = 2,
                                  doclibelle = "BL",
                                  doctype = "Vente",
                                  tiers = l3.client!.nom,
                                  commercial = l3.employee != null ? l3.employee.name : ""
                              });
                        docproduit.AddRange(mydocdetventes);
                    }

                }
                // Tickets, stamped 4. Only the sales side has them.
                if(IsTicket)
                {
                    ///doc principal
                    // ==> article
                    var mydocventes = Model.cticket.GetblInfo(mycontext.ctickets.AsNoTracking().Where(
                       x => true
                       && (datedebut.HasValue ? x.cticketdate.Date >= datedebut : true)

                    && (mydatefin.HasValue ? x.cticketdate.Date <= mydatefin : true)
                    && (myheuredeb.HasValue ? x.cticketdate.TimeOfDay >= myheuredeb : true)
                    && (myheurefin.HasValue ? x.cticketdate.TimeOfDay <= myheurefin : true)
                    && (issite ? distsiteid.Contains(x.siteid) : true)
                     && (isclient ? x.clientid == Myclientid : true)
                     )).ToList();
                    if (mydocventes.Any())
                    {
                        var myart = mycontext.detctickets.AsNoTracking().Where(
                            x => true
                            && (isproduit ? x.produitid == Myproduitid : true)
                         && (isdeclinaison ? x.produit2id == Myproduit2id : true)
                         && (datedebut != null ? x.cticket.cticketdate.Date >= (datedebut) : true)
                         && (mydatefin != null ? x.cticket.cticketdate.Date <= (mydatefin) : true)
                         && (myheuredeb != null ? x.cticket.cticketdate.TimeOfDay >= myheuredeb : true)
                          && (myheurefin != null ? x.cticket.cticketdate.TimeOfDay <= myheurefin : true)
                          && (issite ? distsiteid.Contains(x.cticket.siteid) : true)
                          && (isclient ? x.cticket.clientid == Myclientid : true)
                        ).ToList();
                        // Ticket lines carry a retour flag. A sold line fills qtevendu; a returned
                        // line fills qteretour with the negated quantity and makes qte negative.
                        // Example: qte 3 with retour true gives qtevendu 0, qteretour -3 and qte
                        // -3. ttcnet still divides by the stored, unsigned qte. Ticket rows get no
                        // commercial value.
                        var mydocdetventes = (from l1 in myart
                                              join l2 in produits on l1.produitid equals l2.produitid
                                              select new { l1, l2 })
                              .Join(mydocventes, a => a.l1.cticketid, l3 => l3.cticketid, (a, l3) => new Model.journalproduit
                              {
                                  produitid = a.l1.produitid,
                                  produit = a.l2,
                                  docnumero = l3.cticketnumero,
                                  description = a.l1.description,
                                  docid = l3.cticketid,
                                  detid = a.l1.detcticketid,
                                  clientid = l3.clientid,
                                  familleid = a.l2.familleid,
                                  sousfamilleid = a.l2.sousfamilleid,
                                  qtevendu = !a.l1.retour?a.l1.qte:0,
                                  qteretour = a.l1.retour?-a.l1.qte:0,
                                  qte = !a.l1.retour?a.l1.qte:-a.l1.qte,
                                  qtetrans = a.l1.qtetrans,
                                  transfere = a.l1.qte == a.l1.qtetrans,
                                  ht = a.l1.ht,
                                  totalht = a.l1.totalht,
                                  ttc = a.l1.ttc,
                                  ttcnet = (a.l1.totalttcnet / a.l1.qte),
                                  remise = a.l1.remise,
                                  totalhtnet = a.l1.totalhtnet,
                                  totalttc = a.l1.totalttc,
                                  tva = a.l1.vtva,
                                  siteid = a.l1.siteid,
                                  date = l3.cticketdate,
                                  totalttcnet = a.l1.totalttcnet,
                                  typeid = 4,
                                  doclibelle = "Ticket",
                                  doctype = "Vente",
                                  tiers = l3.client!.nom,
                              });
                        docproduit.AddRange(mydocdetventes);
                    }

                }
                // Customer invoices, stamped 3.
                if(ISFacture)
                {
                    ///doc principal
                    // ==> article
                    var mydocventes = Model.cfacture.GetfactureInfo(mycontext.cfactures.AsNoTracking().Where(
                       x => true
                       && (datedebut.HasValue ? x.cfacturedate.Date >= datedebut : true)

                    && (mydatefin.HasValue ? x.cfacturedate.Date <= mydatefin : true)
                    && (myheuredeb.HasValue ? x.cfacturedate.TimeOfDay >= myheuredeb : true)
                    && (myheurefin.HasValue ? x.cfacturedate.TimeOfDay <= myheurefin : true)
                    && (issite ? distsiteid.Contains(x.siteid) : true)
                     && (isclient ? x.clientid == Myclientid : true)
                     )).ToList();
                    if (mydocventes.Any())
                    {
                        var myart = mycontext.detcfactures.AsNoTracking().Where(
                            x => true
                            && (isproduit ? x.produitid == Myproduitid : true)
                         && (isdeclinaison ? x.produit2id == Myproduit2id : true)
                         && (datedebut != null ? x.cfacture.cfacturedate.Date >= (datedebut) : true)
                         && (mydatefin != null ? x.cfacture.cfacturedate.Date <= (mydatefin) : true)
                         && (myheuredeb != null ? x.cfacture.cfacturedate.TimeOfDay >= myheuredeb : true)
                          && (myheurefin != null ? x.cfacture.cfacturedate.TimeOfDay <= myheurefin : true)
                          && (issite ? distsiteid.Contains(x.cfacture.siteid) : true)
                          && (isclient ? x.cfacture.clientid == Myclientid : true)
                        ).ToList();
                        // As on the purchase side, transfere is always false for invoice lines.
                        var mydocdetventes = (from l1 in myart
                                              join l2 in produits on l1.produitid equals l2.produitid
                                              select new { l1, l2 })
                              .Join(mydocventes, a => a.l1.cfactureid, l3 => l3.cfactureid, (a, l3) => new Model.journalproduit
                              {
                                  produitid = a.l1.produitid,
                                  produit = a.l2,
                                  docnumero = l3.cfacturenumero,
                                  description = a.l1.description,
                                  docid = l3.cfactureid,
                                  detid = a.l1.detcfactureid,
                                  clientid = l3.clientid,
                                  familleid = a.l2.familleid,
                                  sousfamilleid = a.l2.sousfamilleid,
                                  qte = a.l1.qte,
                                  qtetrans = a.l1.qtetrans,
                                  transfere = false,
                                  ht = a.l1.ht,
                                  totalht = a.l1.totalht,
                                  ttc = a.l1.ttc,
                                  ttcnet = (a.l1.totalttcnet / a.l1.qte),
                                  remise = a.l1.remise,
                                  totalhtnet = a.l1.totalhtnet,
                                  totalttc = a.l1.totalttc,
                                  tva = a.l1.vtva,
                                  siteid = a.l1.siteid,
                                  date = l3.cfacturedate,
                                  totalttcnet = a.l1.totalttcnet,
                                  typeid = 3,
                                  doclibelle = "Facture",
                                  doctype = "Vente",
                                  tiers = l3.client!.nom,
                                  commercial = l3.employee != null ? l3.employee.name : ""
                              });
                        docproduit.AddRange(mydocdetventes);
                    }

                }
                // Customer credit notes, stamped 6.
                if(ISAvoir)
                {
                    ///doc principal
                    // ==> article
                    var mydocventes = Model.cavoir.GetfactureInfo(mycontext.cavoirs.AsNoTracking().Where(
                       x => true
                       && (datedebut.HasValue ? x.cavoirdate.Date >= datedebut : true)

                    && (mydatefin.HasValue ? x.cavoirdate.Date <= mydatefin : true)
                    && (myheuredeb.HasValue ? x.cavoirdate.TimeOfDay >= myheuredeb : true)
                    && (myheurefin.HasValue ? x.cavoirdate.TimeOfDay <= myheurefin : true)
                    && (issite ? distsiteid.Contains(x.siteid) : true)
                     && (isclient ? x.clientid == Myclientid : true)
                     )).ToList();
                    if (mydocventes.Any())
                    {
                        // Lines of customer credit notes, filtered on the parent's date, time,
                        // site and client.
                        var myart = mycontext.detcavoirs.AsNoTracking().Where(
                            x => true
                            && (isproduit ? x.produitid==Myproduitid : true)
                         && (isdeclinaison ? x.produit2id==Myproduit2id : true)

                         && (datedebut != null ? x.cavoir.cavoirdate.Date >= (datedebut) : true)
                         && (mydatefin != null ? x.cavoir.cavoirdate.Date <= (mydatefin) : true)
                         && (myheuredeb != null ? x.cavoir.cavoirdate.TimeOfDay >= myheuredeb : true)
                          && (myheurefin != null ? x.cavoir.cavoirdate.TimeOfDay <= myheurefin : true)
                          && (issite ? distsiteid.Contains(x.cavoir.siteid) : true)
                          && (isclient ? x.cavoir.clientid == Myclientid : true)
                        ).ToList();
                        var mydocdetventes = (from l1 in myart
                                              join l2 in produits on l1.produitid equals l2.produitid
                                              select new { l1, l2 })
                              .Join(mydocventes, a => a.l1.cavoirid, l3 => l3.cavoirid, (a, l3) => new Model.journalproduit
                              {
                                  produitid = a.l1.produitid,
                                  produit = a.l2,
                                  docnumero = l3.cavoirnumero,
                                  description = a.l1.description,
                                  docid = l3.cavoirid,
                                  detid = a.l1.detcavoirid,
                                  clientid = l3.clientid,
                                  familleid = a.l2.familleid,
                                  sousfamilleid = a.l2.sousfamilleid,
                                  qte = a.l1.qte,
                                  qtetrans = a.l1.qtetrans,
                                  transfere = a.l1.qte == a.l1.qtetrans,
                                  ht = a.l1.ht,
                                  totalht = a.l1.totalht,
                                  ttc = a.l1.ttc,
                                  ttcnet = (a.l1.totalttcnet / a.l1.qte),
                                  remise = a.l1.remise,
                                  totalhtnet = a.l1.totalhtnet,
                                  totalttc = a.l1.totalttc,
                                  tva = a.l1.vtva,
                                  siteid = a.l1.siteid,
                                  date = l3.cavoirdate,
                                  totalttcnet = a.l1.totalttcnet,
                                  typeid = 6,
                                  doclibelle = "Avoir",
                                  doctype = "Vente",
                                  tiers = l3.client!.nom,
                                  commercial = l3.employee != null ? l3.employee.name : ""
                              });
                        docproduit.AddRange(mydocdetventes);
                    }

                }
                // Customer returns, stamped 5. This is the last sales block, so their rows come
                // last within a day.
                if(ISRetour)
                {
                    ///doc principal
                    // ==> article
                    var mydocventes = Model.cbr.GetblInfo(mycontext.cbrs.AsNoTracking().Where(
                       x => true
                       && (datedebut.HasValue ? x.cbrdate.Date >= datedebut : true)

                    && (mydatefin.HasValue ? x.cbrdate.Date <= mydatefin : true)
                    && (myheuredeb.HasValue ? x.cbrdate.TimeOfDay >= myheuredeb : true)
                    && (myheurefin.HasValue ? x.cbrdate.TimeOfDay <= myheurefin : true)
                    && (issite ? distsiteid.Contains(x.siteid) : true)
                     && (isclient ? x.clientid == Myclientid : true)
                     )).ToList();
                    if (mydocventes.Any())
                    {
                        var myart = mycontext.detcbrs.AsNoTracking().Where(
                            x => true
                            && (isproduit ? x.produitid==Myproduitid : true)
                         && (isdeclinaison ? x.produit2id==Myproduit2id : true)

                         && (datedebut != null ? x.cbr.cbrdate.Date >= (datedebut) : true)
                         && (mydatefin != null ? x.cbr.cbrdate.Date <= (mydatefin) : true)
                         && (myheuredeb != null ? x.cbr.cbrdate.TimeOfDay >= myheuredeb : true)
                          && (myheurefin != null ? x.cbr.cbrdate.TimeOfDay <= myheurefin : true)
                          && (issite ? distsiteid.Contains(x.cbr.siteid) : true)
                          && (isclient ? x.cbr.clientid == Myclientid : true)
                        ).ToList();
                        // Mapped like the other sales blocks, with the client's name as tiers and
                        // the employee's name as commercial when present.
                        var mydocdetventes = (from l1 in myart
                                              join l2 in produits on l1.produitid equals l2.produitid
                                              select new { l1, l2 })
                              .Join(mydocventes, a => a.l1.cbrid, l3 => l3.cbrid, (a, l3) => new Model.journalproduit
                              {
                                  produitid = a.l1.produitid,
                                  produit = a.l2,
                                  docnumero = l3.cbrnumero,
                                  description = a.l1.description,
                                  docid = l3.cbrid,
                                  detid = a.l1.detcbrid,
                                  clientid = l3.clientid,
                                  familleid = a.l2.familleid,
                                  sousfamilleid = a.l2.sousfamilleid,
                                  qte = a.l1.qte,
                                  qtetrans = a.l1.qtetrans,
                                  transfere = a.l1.qte == a.l1.qtetrans,
                                  ht = a.l1.ht,
                                  totalht = a.l1.totalht,
                                  ttc = a.l1.ttc,
                                  ttcnet = (a.l1.totalttcnet / a.l1.qte),
                                  remise = a.l1.remise,
                                  totalhtnet = a.l1.totalhtnet,
                                  totalttc = a.l1.totalttc,
                                  tva = a.l1.vtva,
                                  siteid = a.l1.siteid,
                                  date = l3.cbrdate,
                                  totalttcnet = a.l1.totalttcnet,
                                  typeid = 5,
                                  doclibelle = "Retour",
                                  doctype = "Vente",
                                  tiers = l3.client!.nom,
                                  commercial = l3.employee != null ? l3.employee.name : ""
                              });
                        docproduit.AddRange(mydocdetventes);
                    }

                }

                #endregion

                // The stable, day-only sort keeps same-day sales rows in append order: quote,
                // order, delivery note, ticket, invoice, credit note, return.
                detjournalproduits = new ObservableCollection<Model.journalproduit>((docproduit
                 .OrderByDescending(x => x.date.Date)));

                RaisePropertyChanged("detjournalproduits");
            }
            catch (Exception ex)
            {
                // The message box is the only report of a failed sales load. Rows gathered in
                // docproduit are discarded, because they were never assigned to
                // detjournalproduits.
                System.Windows.MessageBox.Show(ex.Message);
                return;
            }
            finally
            {
                // Runs on every path, including the early return to afficherachat. ISOPEN ends
                // false either way.
                ISOPEN = false;
                RaisePropertyChanged("ISOPEN");
            }

        }

        /// <summary>
        /// Closes the window without a null check. Any exception, including one from a missing
        /// window, is swallowed.
        /// </summary>
        [Command]
        public void MyClose(object obj)
        {
            try
            {
                window.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns at once for null. The comparison with "MyTitle" uses string equality, which is
        /// ordinal and case-sensitive.
        /// </summary>
        private void CustomMethod(string Data)
        {
            try
            {
                if (Data == null)
                {
                    return;
                }
                if (Data == "MyTitle")
                {
                }
            }
            catch (Exception ex)
            {

            }
        }
    }
}
