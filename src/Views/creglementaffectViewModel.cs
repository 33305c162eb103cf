/*
 * Lets the user move one stored client payment (a creglements row and its creglementdets lines)
 * onto the client's open documents of a chosen kind. The constructor loads the payment header and
 * builds the five payment types. It fills itemsreglement through remplir_gridreglementdet and
 * keeps a snapshot of the loaded amounts in itemsreglementinit. The user ticks rows, which fills
 * their amounts through a PropertyChanged handler, or runs Affectdocument, which spreads
 * Montantnet over the rows in list order and puts any remainder in Acomptesursolde. Save then
 * rewrites the header and detail lines in one transaction in one of three layouts and closes the
 * window. The flags islockedreglement, ischangetotal and ischangetype stop setters and handlers
 * from feeding back into each other while code, not the user, changes values.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Core;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Galvalia.Common;
using Galvalia.Model;
using Galvalia.ViewModels;
using Syncfusion.UI.Xaml.Grid;
using Microsoft.EntityFrameworkCore;
using Syncfusion.Data.Extensions;

namespace Galvalia.Views
{
    public class creglementaffectViewModel : DevExpress.Mvvm.ViewModelBase
    {
        #region variables
        /// <summary>
        /// Backing store for mycontext; null means the next read of mycontext opens a new context.
        /// </summary>
        Model.departmentContext _context = null;
        /// <summary>
        /// Context shared by the constructor and remplir_gridreglementdet for reads.
        /// remplir_gridreglementdet assigns null before each load, so the next read creates a fresh
        /// context and entity values come from the database rather than from instances an earlier
        /// context already tracks. Save does not use this context and opens its own for each write.
        /// </summary>
        protected Model.departmentContext mycontext
        {
            get
            {
                return _context ??= new Model.departmentContext();
            }
            set
            {
                _context = value;
                RaisePropertyChanged(nameof(mycontext));
            }
        }
        /// <summary>
        /// Closes the window passed to the constructor. Save calls it only after a successful
        /// write, and any exception thrown by Close is swallowed.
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
        /// The five selectable payment types, with ids 0 to 4. SelectedType is picked from this
        /// list by typeid, and remplir_gridreglementdet and Save branch on these ids.
        /// </summary>
        public ObservableCollection<TypereglementObject> Typereglements = new();
        System.Windows.Window window;
        /// <summary>
        /// Stays false during the constructor, so setting Mytypeid there does not reload the grid.
        /// It is set to true once loading is done, so that later changes to Mytypeid reset
        /// Mydocumentid and reload the list.
        /// </summary>
        bool ischangetype = false;
        /// <summary>
        /// Set while code fills or redistributes rows, so that NewItem_PropertyChanged ignores the
        /// property changes this causes, including its own writes to montantaffecte.
        /// </summary>
        bool islockedreglement = false;
        /// <summary>
        /// Rows shown in the grid, one per document. The CollectionChanged handler attaches
        /// NewItem_PropertyChanged to every row added here.
        /// </summary>
        ObservableCollection<Detailreglements> itemsreglement = new();
        /// <summary>
        /// Copies of id, montantaffecte and rspaye taken after the constructor's load. Save looks
        /// rows up here by id, and the SelectedType setter empties it.
        /// </summary>
        ObservableCollection<Detailreglements> itemsreglementinit = new();
        /// <summary>
        /// While this is true, the ISRS setter only stores the value and notifies, and Montantrs is
        /// left as it is. The constructor and calcultotal set it around their own writes to ISRS.
        /// </summary>
        bool ischangetotal = false;
        private bool _ISRS = false;
        private bool _showRS = true;
        private bool _Showtypefacture = true;
        /// <summary>
        /// Becomes false once Getgridprint has stored a grid.
        /// </summary>
        private bool _is_first = true;
        TypereglementObject selectedType;
        ObservableCollection<creglement> _Selected = new();
        ObservableCollection<creglement> _Myprodselects = new();
        ObservableCollection<creglement> _Listeproduits = new();
        #endregion
        #region constructors
        /// <summary>
        /// typeid picks the payment type, creglementid the stored payment and windd the window to
        /// close after saving. The payment row must exist: if FirstOrDefault returns null the next
        /// line throws, and the empty catch leaves the view model only partly set up.
        /// </summary>
        public creglementaffectViewModel(int typeid, long creglementid, System.Windows.Window windd)
        {
            try
            {
                window = windd;
                Mytypeid = typeid;
                Myreglementid = creglementid;
                var infocreglement = mycontext.creglements.Where(x => x.creglementid == Myreglementid).FirstOrDefault();
                // Montantrs is set before Montantnet, and both setters recompute Montantglobal.
                // Montantglobal is therefore set last, so it takes the stored montant unchanged
                // rather than the recomputed sum.
                Montantinitial = infocreglement.montant;
                Montantrs = infocreglement.montantrs;
                Montantnet = infocreglement.montantnet;
                Montantglobal = infocreglement.montant;
                Myclientid = infocreglement.clientid;
                Mydocumentid = infocreglement.documentid;
                // Subscribed before the grid is filled, so every loaded row already has
                // NewItem_PropertyChanged attached.
                itemsreglement.CollectionChanged += Itemsreglement_CollectionChanged;
                Typereglements = new ObservableCollection<TypereglementObject>
                {      
                          new TypereglementObject(0, Typereglement.Facture),
                          new TypereglementObject(1, Typereglement.Ticket),
                          new TypereglementObject(2, Typereglement.BL),
                          new TypereglementObject(3, Typereglement.Commande),
                          new TypereglementObject(4, Typereglement.Acomptesursolde)
                };
                // This is null when typeid is outside 0 to 4. remplir_gridreglementdet then fails
                // on SelectedType and shows the error in a message box.
                SelectedType = Typereglements.Where(x => x.typeid == Mytypeid).FirstOrDefault();
                RaisePropertyChanged("SelectedType");
                RaisePropertyChanged("Mytypeid");
                // Replaces the value the SelectedType setter has just set, and also requires a
                // non-null type. The result is true only for type 0 with a positive
                // mydbinit.typefactureid.
                Showtypefacture = mydbinit.typefactureid > 0 && SelectedType != null && SelectedType.typeid == 0;
                RaisePropertyChanged("Showtypefacture");
                // The rs controls are shown only for type 0; setting ShowRS to false also switches
                // ISRS off.
                ShowRS = (Mytypeid == 0);
                RaisePropertyChanged("ShowRS");
                // Fills itemsreglement for SelectedType with islockedreglement set, so the ticked
                // rows it adds keep the amounts read from the database.
                remplir_gridreglementdet(0);
                // From here on, any change of Mytypeid reloads the grid.
                ischangetype = true;
                // ischangetotal stops the ISRS setter from replacing the stored Montantrs with a
                // sum over the rows. ISRS only records whether the stored Montantrs is positive.
                ischangetotal = true;
                ISRS = Montantrs > 0;
                ischangetotal = false;
                // A snapshot of the loaded rows is kept so that Save can add back what this
                // payment had already put on each document. The snapshot holds copies of the
                // loaded amounts, so later edits do not show up in it.
                foreach (var det in itemsreglement)
                {
                    itemsreglementinit.Add(new Detailreglements() { id = det.id, montantaffecte = det.montantaffecte, rspaye = det.rspaye });
                }
               
            }
            catch (Exception)
            {

            }
        }
        #endregion
        #region events
        /// <summary>
        /// Keeps the row PropertyChanged handlers in step with the collection. Clear raises a Reset
        /// event whose OldItems is null, so the unsubscribe loop runs only for removals that list
        /// their items.
        /// </summary>
        private void Itemsreglement_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (Detailreglements item in e.NewItems)
                {
                    item.PropertyChanged += NewItem_PropertyChanged;
                }
            }

            if (e.OldItems != null)
            {
                foreach (Detailreglements item in e.OldItems)
                {
                    item.PropertyChanged -= NewItem_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Fills a row's amount when the user ticks it. The handler returns at once while
        /// islockedreglement is set, and it sets the flag itself before writing montantaffecte so
        /// that the change event raised by that write is ignored. Unticking a row, or changing any
        /// other property, leaves montantaffecte as it is.
        /// </summary>
        private void NewItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (islockedreglement)
            {
                return;
            }
            var item = sender as Detailreglements;
            if (item != null)
            {
                islockedreglement = true;
                if (item.iselected && e.PropertyName == "iselected")
                {
                    // When this document's rs is already paid (rspaye > 0), the row takes its
                    // whole remaining balance.
                    if (item.rspaye > 0)
                    {

                        item.montantaffecte = item.resteapaye;
                    }
                    else
                    {
                        // Otherwise, with ISRS on, the row's rs is held back from the amount:
                        // resteapaye 1000 with rs 15 gives montantaffecte 985.
                        if (ISRS)
                        {
                            item.montantaffecte = item.resteapaye - (item.rs);

                        }
                        else
                        {
                            item.montantaffecte = item.resteapaye;
                        }

                    }
                    
                }
               
            }
            // Reached on every path that did not return early, so the flag is released even when
            // sender is not a Detailreglements.
            islockedreglement = false;
        }
        /// <summary>
        /// Recomputes the totals from the ticked rows. Montantnet becomes the sum of their
        /// montantaffecte. For type 0 with ISRS on, Montantrs becomes the sum of rs over ticked
        /// rows whose rspaye is 0. Ticked amounts 985 and 500, with rs 15 and 0, give Montantnet
        /// 1485, Montantrs 15 and Montantglobal 1500. ischangetotal keeps the last ISRS write from
        /// recomputing Montantrs again, and the finally block clears the flag even after an error.
        /// </summary>
        private void calcultotal()
        {
            try
            {
                ischangetotal = true;
                var montantaffecte = itemsreglement.Where(x => x.iselected == true).Sum(x => x.montantaffecte);
                Montantnet = montantaffecte;
                if (ISRS && SelectedType.typeid == 0)
                {
                    Montantrs = itemsreglement.Where(x => x.iselected == true && x.rspaye==0).Sum(x => x.rs);
                }
                // ISRS follows Montantrs, so a sum of 0 switches ISRS off.
                ISRS = Montantrs > 0;
          
            }catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                ischangetotal = false;
            }
        }
        #endregion
        #region properties
        /// <summary>
        /// Each read wraps Typereglements in a new ListCollectionView, so any sorting, grouping or
        /// current item set on one returned view is not carried over to the next read.
        /// </summary>
        public ListCollectionView Viewtypereglement
        {
            get
            {
                return new ListCollectionView(Typereglements);
            }
        }
        /// <summary>
        /// Works like Viewtypereglement but over itemsreglement. Every view shares the same
        /// collection, so rows that remplir_gridreglementdet adds or clears show up in a view
        /// already handed out.
        /// </summary>
        public ListCollectionView Viewreglement
        {
            get
            {
                return new ListCollectionView(itemsreglement);
            }
        }
        /// <summary>
        /// Switch for the rs amount. The setter always notifies. Unless ischangetotal is set,
        /// switching it off sets Montantrs to 0, so Montantglobal falls back to Montantnet.
        /// Switching it on with type 0 sets Montantrs to the sum of rs over ticked rows whose
        /// rspaye is 0. Switching it on with any other type leaves Montantrs untouched. A null
        /// SelectedType throws inside the try, and the empty catch leaves Montantrs unchanged.
        /// </summary>
        public bool ISRS
        {
            get { return _ISRS; }
            set
            {
                _ISRS = value;
                RaisePropertyChanged(nameof(ISRS));
                try
                {
                    if (!ischangetotal)
                    {
                        var montantrs = 0.0m;
                        if (!ISRS)
                        {
                            Montantrs = 0;
                        }
                        else
                        {
                            if (ISRS && SelectedType.typeid == 0)
                            {
                                montantrs = itemsreglement.Where(x => x.iselected == true && x.rspaye==0).Sum(x => x.rs);
                                Montantrs = montantrs;

                            }

                        }
                    }
                }catch (Exception)
                {

                }
            }
        }
        /// <summary>
        /// Visibility flag for the rs controls. The equality check makes a repeated write do
        /// nothing. Switching the flag off also switches ISRS off, which sets Montantrs to 0 unless
        /// ischangetotal is set.
        /// </summary>
        public bool ShowRS
        {
            get
            {
                return _showRS;
            }
            set
            {
                if (_showRS == value) { return; }
                _showRS = value;
                RaisePropertyChanged(nameof(ShowRS));
                if (!ShowRS)
                {
                    ISRS = false;
                    RaisePropertyChanged(nameof(ISRS));
                }
            }
        }
        /// <summary>
        /// Visibility flag for the invoice type display. Unlike ShowRS, it notifies on every write,
        /// even when the value is the same.
        /// </summary>
        public bool Showtypefacture
        {
            get
            {
                return _Showtypefacture;
            }
            set
            {
                _Showtypefacture = value;
                RaisePropertyChanged(nameof(Showtypefacture));
            }
        }
        /// <summary>
        /// Changing the type updates the visibility flags. Any type other than 0 hides the rs
        /// controls, which clears ISRS and Montantrs, and hides the invoice type. Type 0 or null
        /// shows the rs controls, and shows the invoice type only when mydbinit.typefactureid is
        /// positive. This setter does not reload the grid; only the Mytypeid setter does.
        /// </summary>
        public TypereglementObject SelectedType
        {
            get { return selectedType; }
            set
            {
                if (selectedType == value) { return; }
                selectedType = value;
                RaisePropertyChanged(nameof(SelectedType));
                if (SelectedType != null && SelectedType.typeid != 0)
                {
                    ShowRS = false;
                    RaisePropertyChanged(nameof(ShowRS));
                    Showtypefacture = false;
                    RaisePropertyChanged(nameof(Showtypefacture));
                }
                else
                {
                    ShowRS = true;
                    RaisePropertyChanged(nameof(ShowRS));
                    Showtypefacture = (mydbinit.typefactureid > 0);
                    RaisePropertyChanged(nameof(Showtypefacture));
                }
                // After a type change the snapshot is empty, so Save computes each row's ceiling,
                // cumul, from resteapaye alone.
                itemsreglementinit.Clear();
            }
        }
        decimal acomptesursolde;
        /// <summary>
        /// Part of the payment not placed on any document. remplir_gridreglementdet reads it from a
        /// detail line with documentid 0, and Affectdocument sets it when the rows cannot absorb
        /// Montantnet. Save recomputes it, always writes it as nonaffecte, and, when it is positive
        /// in the multi-document layout, also writes it as a type 4 detail line.
        /// </summary>
        public decimal Acomptesursolde
        {
            get { return acomptesursolde; }
            set
            {
                if (acomptesursolde != value)
                {
                    acomptesursolde = value;
                    RaisePropertyChanged(nameof(Acomptesursolde));
                }
            }
        }
        #endregion
        #region commands
        /// <summary>
        /// Spreads Montantnet over the rows in list order, skipping rows with nothing left to pay.
        /// If any rows are ticked, it works only on those; otherwise it unticks everything and goes
        /// through all rows. Each row takes its whole resteapaye, less its rs when ISRS is on and
        /// that rs is unpaid, or whatever is left of the payment if that is smaller.
        /// islockedreglement is held for the whole run, so the rows ticked here keep the amounts
        /// computed here. A Montantnet of zero or less does nothing.
        /// </summary>
        [Command]
        public void Affectdocument(object obj)
        {
            try
            {
                var montant = Montantnet;
                if (montant <= 0)
                {
                    return;
                }
                islockedreglement = true;
                decimal resteapayer = montant;
                // The local montantrs is a running total of what has been placed so far; it is not
                // the Montantrs property.
                decimal montantaaffecte = 0, montantrs = 0;
                
                if (itemsreglement.Where(x => x.iselected).Any())
                {

                    // Each ticked row's previous amount is first added back to its resteapaye,
                    // capped at totalttc, and then cleared. For example, resteapaye 300,
                    // montantaffecte 200 and totalttc 400 give 500, which is capped to 400. Ticked
                    // rows whose resteapaye is 0 are left out of both loops and keep their
                    // montantaffecte.
                    foreach (var i in itemsreglement.Where(x => x.iselected == true && x.resteapaye > 0))
                    {
                        i.resteapaye += i.montantaffecte;
                        if (i.resteapaye > i.totalttc)
                        {
                            i.resteapaye = i.totalttc;
                        }
                        i.montantaffecte = 0;
                    }
                    
                    foreach (var i in itemsreglement.Where(x => x.iselected == true && x.resteapaye > 0))
                    {
                        // Worked case with Montantnet 1500 and ISRS on: a row with resteapaye 1000
                        // and unpaid rs 15 takes 985. The next row, with resteapaye 800, gets the
                        // remaining 515, the total reaches 1500 and the loop stops.
                        montantaaffecte = resteapayer - montantrs;

                        // When what is left is smaller than the row's balance, the row takes all
                        // of it, so the running total equals the payment and the check below ends
                        // the loop.
                        if (montantaaffecte >= i.resteapaye)
                        {
                            if (ISRS && i.rs>0 && i.rspaye == 0)
                            {
                                montantaaffecte = i.resteapaye - i.rs;
                            }
                            else
                            {
                                montantaaffecte = i.resteapaye;
                            }
                        }
                        i.montantaffecte = montantaaffecte;
                        i.iselected = true;
                        montantrs += montantaaffecte;
                        // The stop test is exact equality. A partial row always takes exactly what
                        // is left, so the total never goes past resteapayer.
                        if (montantrs == resteapayer)
                        {
                            break;
                        }

                    }
                }
                else
                {
                    // With nothing ticked, every row is cleared first, so only the rows filled by
                    // the next loop end up ticked.
                    foreach (var i in itemsreglement)
                    {
                        i.iselected = false;
                        i.montantaffecte = 0;
                    }
                    // Rows are visited in the order remplir_gridreglementdet added them: the
                    // payment's own or already-linked documents first, then the other documents by
                    // date and number.
                    foreach (var i in itemsreglement.Where(x => x.resteapaye > 0))
                    {
                        montantaaffecte = resteapayer - montantrs;

                        if (montantaaffecte >= i.resteapaye)
                        {
                            if (ISRS && i.rs > 0 && i.rspaye == 0 )
                            {
                                montantaaffecte = i.resteapaye - i.rs;
                            }
                            else
                            {
                                montantaaffecte = i.resteapaye;
                            }

                        }
                        i.montantaffecte = montantaaffecte;
                        i.iselected = true;
                        montantrs += montantaaffecte;
                        if (montantrs == resteapayer)
                        {
                            break;
                        }

                    }
                }
                // Only a shortfall is written here. When the rows absorb the whole payment,
                // Acomptesursolde keeps its earlier value, and Save recomputes it afterwards. With
                // Montantnet 2000 and rows taking 985 and 800, Acomptesursolde becomes 215.
                if (montantrs < resteapayer)
                {
                    Acomptesursolde = resteapayer - montantrs;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Released even after an error, so the user's later ticks are handled again.
                islockedreglement = false;
            }
        }
        /// <summary>
        /// Writes the assignment back to the stored payment and closes the window on success. It
        /// first makes sure the ticked rows cover Montantnet and sets Acomptesursolde to the
        /// remainder. It then picks a layout from the number of ticked rows with a positive amount.
        /// One row with no remainder links the header straight to that document. Several rows, or
        /// one row with a remainder, write one creglementdets line per document plus one for the
        /// remainder. No rows at all write the header as a pure advance. Each layout runs in its
        /// own transaction on a new context.
        /// </summary>
        [Command]
        public void Save()
        {
            try
            {
                var montant = Montantnet;
                if (montant <= 0)
                {
                    return;
                }

                var mycalcul = itemsreglement.Where(x => x.iselected && x.montantaffecte > 0).Count();
                // When nothing is ticked and the type is not an advance, the payment is spread
                // automatically before saving. When the ticked amounts fall short of the net
                // amount, the spread is redone as well, which recomputes the amounts on the
                // ticked rows.
                if (mycalcul == 0 && SelectedType.typeid!=4)
                {
                    Affectdocument(null);
                    mycalcul = itemsreglement.Where(x => x.iselected && x.montantaffecte > 0).Count();
                }
                else if (itemsreglement.Where(x => x.iselected && x.montantaffecte > 0).Sum(x => x.montantaffecte) < Montantnet)
                {
                    // For type 4 the list is empty, so this branch runs and the spread only sets
                    // Acomptesursolde to the whole net amount.
                    Affectdocument(null);
                    mycalcul = itemsreglement.Where(x => x.iselected && x.montantaffecte > 0).Count();
                }
                // Whatever the ticked rows do not absorb becomes the advance. When the rows cover
                // everything, Acomptesursolde is reset to 0.
                Acomptesursolde = Math.Max(0, montant - itemsreglement.Where(x => x.iselected && x.montantaffecte > 0).Sum(x => x.montantaffecte));
                // The single-document layout writes no detail lines. A single document with a
                // remainder is therefore sent to the multi-document layout, which also writes the
                // remainder as a type 4 line; 5 only needs to be greater than 1.
                if (mycalcul == 1 && Acomptesursolde > 0)
                {
                    mycalcul = 5;
                }
                var mydocumentid = 0L;
                if (mycalcul == 1)
                {
                    // The header's documentid points at the one ticked document, and every detail
                    // line of the payment is deleted, so this layout is stored on the header
                    // alone.
                    mydocumentid = itemsreglement.Where(x => x.iselected && x.montantaffecte > 0).FirstOrDefault().id;
                    using (Model.departmentContext _context = new Model.departmentContext())
                    {
                        try
                        {
                            // The raw statements below run inside this transaction until it is
                            // committed or rolled back.
                            _context.Database.BeginTransaction();
                            // ExecuteSqlRaw turns the {0}-style placeholders into database
                            // parameters instead of pasting the values into the SQL text.
                            var mydetail = _context.Database.ExecuteSqlRaw("delete from creglementdets where creglementid={0}", Myreglementid);
                            var myregllement = _context.Database.ExecuteSqlRaw("update  creglements set montant=0,montantnet=0,montantrs=0  where creglementid={0}", Myreglementid);
                            // montant takes Montantglobal, which is net plus rs, while montantnet
                            // and montantrs take their own parts. nonaffecte is 0 here, because a
                            // positive Acomptesursolde would have sent Save to the other layout.
                            var myregllement1 = _context.Database.ExecuteSqlRaw("update  creglements set montant={0},nonaffecte={1},montantnet={2},montantrs={3},typeid={4},documentid={5}  where creglementid={6}", Montantglobal, Acomptesursolde, Montantnet, Montantrs, Mytypeid, mydocumentid, Myreglementid);
                            _context.Database.CommitTransaction();
                           
                        }catch (Exception)
                        {
                            // The error is passed on after the rollback, so the window stays open
                            // and the message is shown.
                            _context.Database.RollbackTransaction();
                            throw;
                        }
                       
                    }
                }
                else if(mycalcul>1)
                {
                    // mymontantrs holds the rs placed on the current document; it is reset for
                    // each row.
                    decimal mymontantrs = 0;
                    mydocumentid = 0;
                    using (Model.departmentContext _context = new Model.departmentContext())
                    {
                        try {
                           
                            _context.Database.BeginTransaction();
                            var myregllement = _context.Database.ExecuteSqlRaw("update  creglements set montant=0,montantnet=0,montantrs=0  where creglementid={0}", Myreglementid);
                            // documentid 0 marks a payment split over several documents; the split
                            // itself is held in the detail lines added below.
                            var myregllement1 = _context.Database.ExecuteSqlRaw("update  creglements set montant={0},nonaffecte={1},montantnet={2},montantrs={3},typeid={4},documentid=0  where creglementid={5}", Montantglobal, Acomptesursolde, Montantnet, Montantrs, Mytypeid, Myreglementid);
                            var mydetail = _context.Database.ExecuteSqlRaw("delete from creglementdets where creglementid={0}", Myreglementid);
                            // rstomet is the rs still to be placed, and mytot is the part of
                            // Montantglobal still to be placed. Both shrink row by row, and mytot
                            // caps each row's amount, rs excluded.
                            decimal rstomet = (Montantrs);
                            decimal mytot = Montantglobal;
                            decimal cumul = 0;

                            foreach (var doc in itemsreglement.Where(x => x.iselected && x.montantaffecte > 0))
                            {
                                // cumul is the ceiling for a line: the row's resteapaye plus, when
                                // the snapshot holds the row, the montantaffecte and rspaye it had
                                // at load. A row with resteapaye 0 loaded with montantaffecte 985
                                // and rspaye 15 gets cumul 1000.
                                var det = itemsreglementinit.Where(x => x.id == doc.id).FirstOrDefault();
                                cumul = doc.resteapaye;
                                if (det != null)
                                {

                                    cumul= doc.resteapaye + det.montantaffecte+det.rspaye ;
                                }
                                mymontantrs = 0;
                                decimal mymontant = doc.montantaffecte;
                                if (mymontant > mytot)
                                {
                                    mymontant = mytot;
                                }
                                // rs is placed only while the toggle is both on and shown. A row
                                // gets its full rs when Montantrs is positive and the row's rs is
                                // unpaid, cut down to what rstomet still allows.
                                if (ISRS && ShowRS)
                                {
                                    if (ISRS && Montantrs > 0 && doc.rspaye == 0)
                                    {
                                        mymontantrs = doc.rs;
                                    }
                                    else
                                    {
                                        mymontantrs = 0;
                                    }
                                    if (rstomet - mymontantrs < 0)
                                    {
                                        mymontantrs = rstomet;
                                    }
                                    rstomet = rstomet - mymontantrs;
                                    // If the amount plus rs would go past the ceiling, the amount
                                    // is reduced: cumul 1000, amount 990 and rs 15 give an amount
                                    // of 985.
                                    if (mymontant + mymontantrs > cumul)
                                    {
                                        mymontant = cumul - mymontantrs;
                                    }
                                }
                    
                                // mytot goes down by the amount only; rs is tracked separately
                                // through rstomet.
                                mytot = mytot - mymontant;
                                // Rows whose amount and rs add up to nothing are not written.
                                if (mymontant + mymontantrs > 0)
                                { 
                                    _context.creglementdets.Add(new creglementdet()
                                    {
                                        clientid = Myclientid,
                                        creglementid = Myreglementid,
                                        typeid = Mytypeid,
                                        documentid = doc.id,
                                        montant = mymontant + mymontantrs,
                                        montantrs = mymontantrs
                                    });
                                }
                            }
                            // The unplaced remainder is stored as its own line, with type 4 and
                            // documentid 0. remplir_gridreglementdet reads such lines back into
                            // Acomptesursolde for types 0 and 2.
                            if (Acomptesursolde > 0)
                            {
                                _context.creglementdets.Add(new creglementdet()
                                {
                                    clientid = Myclientid,
                                    creglementid = Myreglementid,
                                    typeid = 4,
                                    documentid = 0,
                                    montant = Acomptesursolde,
                                    montantrs = 0
                                });
                            }
                            // The raw SQL statements have already run. SaveChanges inserts the
                            // tracked lines in the same transaction, which is committed next.
                            _context.SaveChanges();

                            _context.Database.CommitTransaction();
                        }
                        catch (Exception)
                        {
                            _context.Database.RollbackTransaction();
                            throw;
                        }
                    }
                }
                else    // mode acompte sur solde
                {
                    // Reached only when no ticked row has a positive amount, so Acomptesursolde
                    // equals the net amount and Montantnet keeps that same value.
                    Montantnet = Acomptesursolde;
                    using (Model.departmentContext _context = new Model.departmentContext())
                    {
                        try
                        {
                            _context.Database.BeginTransaction();
                            var mydetail = _context.Database.ExecuteSqlRaw("delete from creglementdets where creglementid={0}", Myreglementid);
                            var myregllement = _context.Database.ExecuteSqlRaw("update  creglements set montant=0,montantnet=0,montantrs=0  where creglementid={0}", Myreglementid);
                            // The header is stored as a pure advance: type 4, no document,
                            // montantrs 0, and montant equal to the net amount rather than
                            // Montantglobal.
                            var myregllement1 = _context.Database.ExecuteSqlRaw("update  creglements set montant={0},nonaffecte={1},montantnet={2},montantrs=0,typeid=4,documentid=0  where creglementid={3}", Montantnet, Acomptesursolde, Montantnet, Myreglementid);
                            _context.Database.CommitTransaction();


                        }
                        catch (Exception)
                        {
                            _context.Database.RollbackTransaction();
                            throw;
                        }

                    }
                }
                // Reached only after the chosen layout has committed. Any exception skips this
                // call, so the window stays open while the message is shown.
                CloseWindow();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        long myclientid;
        /// <summary>
        /// Client whose documents are listed. It is taken from the stored payment and written into
        /// every detail line.
        /// </summary>
        public long Myclientid
        {
            get { return myclientid; }
            set {
                if (myclientid == value) { return; }
                myclientid = value;
                RaisePropertyChanged(nameof(Myclientid));
            }
        }
        /// <summary>
        /// Rebuilds itemsreglement for SelectedType. The list starts with the documents already
        /// tied to this payment, ticked. It then adds the client's other documents with a positive
        /// amount due, unticked and ordered by date and then number. When Mydocumentid is set, that
        /// single document is ticked with the whole Montantnet. Otherwise each detail line of the
        /// payment gives a ticked row whose amount is the line's montant minus its montantrs. Type
        /// 4 leaves the list empty.
        /// </summary>
        private void remplir_gridreglementdet(int modeaffcihage)
        {
            try
            {
                // Dropping the context makes the next read of mycontext create a new one.
                mycontext = null;
                // Held for the whole load and released in the finally block, so no row handler
                // reacts while the list is rebuilt.
                islockedreglement = true;
                itemsreglement.Clear();
                if (SelectedType.typeid == 4)
                {
                    return;
                }
                // Detail lines of this payment with the selected type, plus lines with documentid
                // 0 when the type is 0 or 2. For types 1 and 3, remainder lines are not read.
                var listdet = mycontext.creglementdets.Where(x => x.creglementid == Myreglementid && (x.typeid==SelectedType.typeid || (x.documentid==0 && (SelectedType.typeid==0 || SelectedType.typeid==2))));
                // Ids of the documents already linked. They put those documents first and keep
                // them out of the list of other documents, and they include 0 when a remainder
                // line was read.
                var listid = listdet.Select(p=>p.documentid).Distinct();
                switch (SelectedType.typeid)
                {
                    case 0:
                        // Mydocumentid comes from the header and is positive when the payment was
                        // stored against a single document.
                        if (Mydocumentid > 0)
                        {
                            var doc = cfacture.GetfactureInfo(mycontext.cfactures.Where(x => x.cfactureid == Mydocumentid))
                                .FirstOrDefault();
                            if (doc != null)
                            {
                                // The linked invoice shows the whole Montantnet as its amount, and
                                // its resteapaye is computed as totalttc minus acompte.
                                itemsreglement.Add(new Detailreglements()
                                {
                                    id = doc.cfactureid,
                                    numero = doc.cfacturenumero,
                                    libelle = doc.typefacture.libelle,
                                    date = doc.cfacturedate,
                                    totalttc = doc.totalttc,
                                    rs = doc.totalrs,
                                    rspaye = doc.rspaye,
                                    dejapaye = doc.acompte,
                                    resteapaye = doc.totalttc - doc.acompte,
                                    montantaffecte = Montantnet,
                                    iselected = true
                                });
                            }
                            // netapayer is rounded to three decimals before the check, so a
                            // balance of 0.0004 counts as settled and that invoice is left out.
                            foreach (var doc1 in cfacture.GetfactureInfo(mycontext.cfactures.Where(x => x.clientid == Myclientid && x.cfactureid!= Mydocumentid && (decimal.Round(x.netapayer,3)) > 0)
                                .OrderBy(x => x.cfacturedate)
                                .ThenBy(x => x.cfacturenumero)))                            
                                    {
                                itemsreglement.Add(new Detailreglements()
                                {
                                    id = doc1.cfactureid,
                                    numero = doc1.cfacturenumero,
                                    libelle = doc1.typefacture.libelle,
                                    date = doc1.cfacturedate,
                                    totalttc = doc1.totalttc,
                                    rs = doc1.totalrs,
                                    rspaye = doc1.rspaye,
                                    dejapaye = doc1.acompte,
                                    resteapaye = doc1.totalttc - doc1.acompte,
                                    montantaffecte = 0
                                });
                            }
                        }
                        else
                        {
                            var doc = cfacture.GetfactureInfo(mycontext.cfactures.Where(x => x.clientid == Myclientid && listid.Contains(x.cfactureid)).OrderBy(x => x.cfacturedate)
                                .ThenBy(x => x.cfacturenumero))
                                .AsEnumerable();
                            // One row is added per detail line, so a document named by two lines
                            // appears twice. A line whose document is not among the client's
                            // invoices gives a null docominfo; the resulting exception ends the
                            // load, and a message box shows it.
                            foreach (var ccdet in listdet)
                            {
                                if (ccdet.documentid > 0)
                                {
                                    var docominfo = doc.Where(x => x.cfactureid == ccdet.documentid).FirstOrDefault();
                                    itemsreglement.Add(new Detailreglements()
                                    {
                                        id = docominfo.cfactureid,
                                        numero = docominfo.cfacturenumero,
                                        libelle = docominfo.typefacture.libelle,
                                        date = docominfo.cfacturedate,
                                        totalttc = docominfo.totalttc,
                                        rs = docominfo.totalrs,
                                        rspaye = docominfo.rspaye,
                                        dejapaye = docominfo.acompte,
                                        resteapaye = docominfo.totalttc - docominfo.acompte,
                                        montantaffecte = ccdet.montant - ccdet.montantrs,
                                        iselected = true
                                    });
                                }
                                else
                                {
                                    // A remainder line sets Acomptesursolde to its montant; when
                                    // there are several such lines, the last one read wins.
                                    Acomptesursolde = ccdet.montant;
                                }
                            }

                            foreach (var doc1 in  cfacture.GetfactureInfo(mycontext.cfactures.Where(x => x.clientid == Myclientid && (decimal.Round(x.netapayer,3)) > 0 && !listid.Contains(x.cfactureid)).OrderBy(x => x.cfacturedate)
                                .ThenBy(x => x.cfacturenumero)))
                            {
                                itemsreglement.Add(new Detailreglements()
                                {
                                    id = doc1.cfactureid,
                                    numero = doc1.cfacturenumero,
                                    libelle = doc1.typefacture.libelle,
                                    date = doc1.cfacturedate,
                                    totalttc = doc1.totalttc,
                                    rs = doc1.totalrs,
                                    rspaye = doc1.rspaye,
                                    dejapaye = doc1.acompte,
                                    resteapaye = doc1.totalttc - doc1.acompte,
                                    montantaffecte = 0
                                });
                            }
                        }
                        break;
                    case 1:
                        if (Mydocumentid > 0)
                        {
                            // rs, rspaye and libelle are not set for ticket rows. If
                            // FirstOrDefault finds no ticket, the next line throws and the load
                            // ends with a message box.
                            var doc = mycontext.ctickets.Where(x => x.clientid == Myclientid && x.cticketid==Mydocumentid).FirstOrDefault();
                            itemsreglement.Add(new Detailreglements()
                            {
                                id = doc.cticketid,
                                numero = doc.cticketnumero,
                                date = doc.cticketdate,
                                totalttc = doc.totalttc,
                                dejapaye = doc.acompte,
                                resteapaye = doc.totalttc - doc.acompte,
                                montantaffecte = Montantnet,
                                iselected = true
                            });
                            // Only tickets not marked transfere are listed.
                            foreach (var doc1 in mycontext.ctickets.Where(x => x.clientid == Myclientid && x.cticketid != Mydocumentid && (decimal.Round(x.netapayer,3)) > 0 && x.transfere == false).OrderBy(x => x.cticketdate)
                                .ThenBy(x => x.cticketnumero))
                            {
                                itemsreglement.Add(new Detailreglements()
                                {
                                    id = doc1.cticketid,
                                    numero = doc1.cticketnumero,
                                    date = doc1.cticketdate,
                                    totalttc = doc1.totalttc,
                                    dejapaye = doc1.acompte,
                                    resteapaye = doc1.totalttc - doc1.acompte,
                                    montantaffecte = 0
                                });
                            }
                        }
                        else
                        {
                            var doc = mycontext.ctickets.Where(x => x.clientid == Myclientid && listid.Contains(x.cticketid)).OrderBy(x => x.cticketdate)
                                .ThenBy(x => x.cticketnumero);
                            // Every detail line read for type 1 has typeid 1, so unlike types 0
                            // and 2 there is no documentid 0 case here.
                            foreach (var ccdet in listdet)
                            {
                                var docominfo = doc.Where(x => x.cticketid == ccdet.documentid).FirstOrDefault();
                                itemsreglement.Add(new Detailreglements()
                                {
                                    id = docominfo.cticketid,
                                    numero = docominfo.cticketnumero,
                                    date = docominfo.cticketdate,
                                    totalttc = docominfo.totalttc,
                                    dejapaye = docominfo.acompte,
                                    resteapaye = docominfo.totalttc - docominfo.acompte,
                                    montantaffecte = ccdet.montant - ccdet.montantrs,
                                    iselected = true
                                });

                            }
                            foreach (var doc1 in mycontext.ctickets.Where(x => x.clientid == Myclientid && (decimal.Round(x.netapayer,3)) > 0 && !listid.Contains(x.cticketid) && x.transfere == false).OrderBy(x => x.cticketdate)
                                .ThenBy(x => x.cticketnumero))
                            {
                                itemsreglement.Add(new Detailreglements()
                                {
                                    id = doc1.cticketid,
                                    numero = doc1.cticketnumero,
                                    date = doc1.cticketdate,
                                    totalttc = doc1.totalttc,
                                    dejapaye = doc1.acompte,
                                    resteapaye = doc1.totalttc - doc1.acompte,
                                    montantaffecte = 0
                                });
                            }
                        }
                        break;
                    case 2:
                        // Type 2 follows the ticket layout, but reads remainder lines back as type
                        // 0 does.
                        if (Mydocumentid > 0)
                        {
                            var doc = mycontext.cbls.Where(x => x.clientid == Myclientid && x.cblid==Mydocumentid).FirstOrDefault();
                            itemsreglement.Add(new Detailreglements()
                            {
                                id = doc.cblid,
                                numero = doc.cblnumero,
                                date = doc.cbldate,
                                totalttc = doc.totalttc,
                                dejapaye = doc.acompte,
                                resteapaye = doc.totalttc - doc.acompte,
                                montantaffecte = Montantnet,
                                iselected = true
                            });
                            foreach (var doc1 in mycontext.cbls.Where(x => x.clientid == Myclientid && x.cblid != Mydocumentid && (decimal.Round(x.netapayer,3)) > 0 && x.transfere == false).OrderBy(x => x.cbldate)
                                .ThenBy(x => x.cbldate))
                            {
                                itemsreglement.Add(new Detailreglements()
                                {
                                    id = doc1.cblid,
                                    numero = doc1.cblnumero,
                                    date = doc1.cbldate,
                                    totalttc = doc1.totalttc,
                                    dejapaye = doc1.acompte,
                                    resteapaye = doc1.totalttc - doc1.acompte,
                                    montantaffecte = 0
                                });
                            }
                        }
                        else
                        {
                            var doc = mycontext.cbls.Where(x => x.clientid == Myclientid && listid.Contains(x.cblid)).OrderBy(x => x.cbldate)
                                .ThenBy(x => x.cblnumero);
                            foreach (var ccdet in listdet)
                            {
                                // As in the type 0 branch, documentid 0 marks the remainder line.
                                if (ccdet.documentid > 0)
                                {
                                    var docominfo = doc.Where(x => x.cblid == ccdet.documentid).FirstOrDefault();
                                    itemsreglement.Add(new Detailreglements()
                                    {
                                        id = docominfo.cblid,
                                        numero = docominfo.cblnumero,
                                        date = docominfo.cbldate,
                                        totalttc = docominfo.totalttc,
                                        dejapaye = docominfo.acompte,
                                        resteapaye = docominfo.totalttc - docominfo.acompte,
                                        montantaffecte = ccdet.montant - ccdet.montantrs,
                                        iselected = true
                                    });
                                }
                                else
                                {
                                    Acomptesursolde = ccdet.montant;
                                }
                            }

                            foreach (var doc1 in mycontext.cbls.Where(x => x.clientid == Myclientid && (decimal.Round(x.netapayer,3)) > 0 && !listid.Contains(x.cblid) && x.transfere == false).OrderBy(x => x.cbldate)
                                .ThenBy(x => x.cbldate))
                            {
                                itemsreglement.Add(new Detailreglements()
                                {
                                    id = doc1.cblid,
                                    numero = doc1.cblnumero,
                                    date = doc1.cbldate,
                                    totalttc = doc1.totalttc,
                                    dejapaye = doc1.acompte,
                                    resteapaye = doc1.totalttc - doc1.acompte,
                                    montantaffecte = 0
                                });
                            }
                        }
                        break;
                    case 3:
                        // Type 3 follows type 1: no rs fields and no remainder lines.
                        if (Mydocumentid > 0)
                        {
                            var doc = mycontext.ccommandes.Where(x => x.clientid == Myclientid && x.ccommandeid==Mydocumentid).FirstOrDefault();
                            itemsreglement.Add(new Detailreglements()
                            {
                                id = doc.ccommandeid,
                                numero = doc.ccommandenumero,
                                date = doc.ccommandedate,
                                totalttc = doc.totalttc,
                                dejapaye = doc.acompte,
                                resteapaye = doc.totalttc - doc.acompte,
                                montantaffecte = Montantnet,
                                iselected = true
                            });
                            foreach (var doc1 in mycontext.ccommandes.Where(x => x.clientid == Myclientid && x.ccommandeid != Mydocumentid && (decimal.Round(x.netapayer,3)) > 0 && x.transfere == false).OrderBy(x => x.ccommandedate)
                                .ThenBy(x => x.ccommandenumero))
                            {
                                itemsreglement.Add(new Detailreglements()
                                {
                                    id = doc1.ccommandeid,
                                    numero = doc1.ccommandenumero,
                                    date = doc1.ccommandedate,
                                    totalttc = doc1.totalttc,
                                    dejapaye = doc1.acompte,
                                    resteapaye = doc1.totalttc - doc1.acompte,
                                    montantaffecte = 0
                                });
                            }
                        }
                        else
                        {
                            var doc = mycontext.ccommandes.Where(x => x.clientid == Myclientid && listid.Contains(x.ccommandeid)).OrderBy(x => x.ccommandedate)
                                .ThenBy(x => x.ccommandenumero);
                            foreach (var ccdet in listdet)
                            {

                                var docominfo = doc.Where(x => x.ccommandeid == ccdet.documentid).FirstOrDefault();
                                itemsreglement.Add(new Detailreglements()
                                {
                                    id = docominfo.ccommandeid,
                                    numero = docominfo.ccommandenumero,
                                    date = docominfo.ccommandedate,
                                    totalttc = docominfo.totalttc,
                                    dejapaye = docominfo.acompte,
                                    resteapaye = docominfo.totalttc - docominfo.acompte,
                                    montantaffecte = ccdet.montant - ccdet.montantrs,
                                    iselected = true
                                });
                            }
                            foreach (var doc1 in mycontext.ccommandes.Where(x => x.clientid == Myclientid && !listid.Contains(x.ccommandeid) && x.ccommandeid != Mydocumentid && (decimal.Round(x.netapayer,3)) > 0 && x.transfere == false).OrderBy(x => x.ccommandedate)
                                .ThenBy(x => x.ccommandenumero) )
                            {
                                itemsreglement.Add(new Detailreglements()
                                {
                                    id = doc1.ccommandeid,
                                    numero = doc1.ccommandenumero,
                                    date = doc1.ccommandedate,
                                    totalttc = doc1.totalttc,
                                    dejapaye = doc1.acompte,
                                    resteapaye = doc1.totalttc - doc1.acompte,
                                    montantaffecte = 0
                                });
                            }
                        }
                        break;

                }
            }
            catch (Exception ex)
            {
                // Errors during the load, including a null SelectedType or a missing linked
                // document, are shown here, and the rows added so far stay in the list.
                MessageBox.Show(ex.Message);
            }
            finally
            {
                islockedreglement = false;
            }
        }



        int _Mytypeid;
        /// <summary>
        /// Payment type id that Save writes to the header and to each detail line. After
        /// construction, a new value clears Mydocumentid and reloads the list, which then goes
        /// through the detail-line branch of remplir_gridreglementdet. Which list is loaded depends
        /// on SelectedType, not on this value.
        /// </summary>
        public int Mytypeid
        {
            get { return _Mytypeid; }
            set { 
                if (_Mytypeid == value) { return; }
                _Mytypeid = value;
                RaisePropertyChanged(nameof(Mytypeid));
                if (ischangetype)
                {
                    Mydocumentid = 0;
                    Afficherdocument(1);
                }
            }
        }
        /// <summary>
        /// Reloads the document list for the current SelectedType; the load reports its own errors.
        /// </summary>
        [Command]
        public void Afficherdocument(object obj)
        {
            try
            {
                remplir_gridreglementdet(1);
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Stores the SfDataGrid passed as the command parameter. Remplirproduct and Myvalide read
        /// it through mygrid, so this must run first.
        /// </summary>
        [Command]
        public void Getgridprint(object obj)
        {
            try
            {
                if (obj != null)
                {
                    mygrid = obj as SfDataGrid;
                    _is_first = false;
                }
            }
            catch (Exception)
            {

            }
        }
        private void remplir_griddet()
        {
        }
        /// <summary>
        /// Raises a change for Listeproduits and refreshes the stored grid's view and filter. If no
        /// grid has been stored, the null reference is shown in an error box.
        /// </summary>
        [Command]
        public void Remplirproduct()
        {
            try
            {
                mygrid.View.Records.Select(recordentry => recordentry.Data as Model.creglement).ToList();
                RaisePropertyChanged("Listeproduits");
                mygrid.View.Refresh();
                mygrid.View.RefreshFilter(false);
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        decimal montantglobal = 0;
        /// <summary>
        /// Total of the payment. The Montantnet and Montantrs setters keep it equal to their sum,
        /// except right after loading, when it holds the stored montant.
        /// </summary>
        public decimal Montantglobal
        {
            get { return montantglobal; }
            set { 
                if (montantglobal != value)
                {
                    montantglobal = value;
                    RaisePropertyChanged(nameof(Montantglobal));
                }
            }
        }
        decimal montantrs =0;
        /// <summary>
        /// A change recomputes Montantglobal: Montantnet 1485 with Montantrs 15 gives 1500. Writing
        /// the same value does nothing.
        /// </summary>
        public decimal Montantrs
        {
            get { return montantrs; }
            set {
                if (montantrs != value)
                {
                    montantrs = value;
                    RaisePropertyChanged(nameof(Montantrs));
                    Montantglobal = Montantnet + Montantrs;
                    RaisePropertyChanged(nameof(Montantglobal));
                }
            }
        }

        /// <summary>
        /// Stored montant at load time; it raises no change notification.
        /// </summary>
        public decimal Montantinitial { get; set; } = 0;

        decimal montantnet;
        /// <summary>
        /// Amount to spread over the documents; Affectdocument and Save do nothing when it is zero
        /// or less. A change also recomputes Montantglobal.
        /// </summary>
        public decimal Montantnet
        {
            get { return montantnet; }
            set { 
                if (montantnet != value)
                {
                    montantnet = value;
                    RaisePropertyChanged(nameof(Montantnet));
                    Montantglobal = Montantnet + Montantrs;
                    RaisePropertyChanged(nameof(Montantglobal));
                }
            }
        }
        public ObservableCollection<creglement> Selected { get; set; }

        public virtual DateTime? datedebut{ get; set; }

        public virtual DateTime? datefin { get; set; }
        


        [Command]
        public void Filtrer(object obj)
        {
            try
            {
                remplir_griddet();

            }
            catch (Exception) { }
        }
        /// <summary>
        /// With the parameter "0" it gathers the grid's selected items; otherwise it gathers every
        /// record of the grid's view, each cast to creglement. When the parent view model is a
        /// bordereauViewModel, it runs SaveChanges on a fresh context and passes Myprodselects to
        /// Remplirbord. Errors at any step are swallowed.
        /// </summary>
        [Command]
        public void Myvalide(object obj)
        {
            try
            {
                ObservableCollection<Model.creglement> mycollec = new ObservableCollection<Model.creglement>();
                if (obj != null && obj.ToString() == "0")
                {
                    if (mygrid != null)
                    {
                        var mycheckedItem = mygrid.SelectedItems;
                        if (mycheckedItem != null)
                        {
                            foreach (var recentry in mycheckedItem)
                            {
                                mycollec.Add(recentry as Model.creglement);
                            }
                        }
                    }
                }
                else
                {
                    mycollec = mygrid.View.Records.Select(recordentry => recordentry.Data as Model.creglement).ToList().ToObservableCollection();

                }
                // ViewModelBase implements ISupportParentViewModel. A parent of any other type, or
                // no parent, skips the hand-off.
                var mywin = ((DevExpress.Mvvm.ISupportParentViewModel)this).ParentViewModel as bordereauViewModel;
                if (mywin != null)
                {
                    using (Model.departmentContext _mycontext = new Model.departmentContext())
                    {
                        try
                        {
                            _mycontext.SaveChanges();
                        }
                        catch (Exception)
                        {

                        }

                    }

                    mywin.Remplirbord(_Myprodselects);
                }
            }
            catch (Exception) { }
        }
        [Command]
        public void MyClose(object obj)
        {
        }
        public ObservableCollection<object> _Selectedreglements = null;
        /// <summary>
        /// Items selected in a bound control; the setter ignores the same instance.
        /// </summary>
        public ObservableCollection<object> Selectedreglements
        {
            get
            {
                return _Selectedreglements;
            }
            set
            {
                if (_Selectedreglements == value) return;
                _Selectedreglements = value;
                RaisePropertyChanged("Selectedreglements");
            }
        }
        /// <summary>
        /// Collection that Myvalide passes to the parent's Remplirbord.
        /// </summary>
        public ObservableCollection<Model.creglement> Myprodselects
        {
            get { return _Myprodselects; }
            set { _Myprodselects = value; RaisePropertyChanged("Myprodselects"); }
        }
        public ObservableCollection<Model.creglement> Listeproduits
        {
            get { try { return _Listeproduits; } catch (Exception) { } return null; }
            set { _Listeproduits = value; RaisePropertyChanged("Listeproduits"); }
        }
        Model.creglement myCurrentItem = null;


        /// <summary>
        /// Id of the payment being edited. It is set once in the constructor and is the key of
        /// every query and update here.
        /// </summary>
        public long Myreglementid;


        /// <summary>
        /// Document the payment is linked to, taken from the header; it becomes 0 after a type
        /// change.
        /// </summary>
        public long Mydocumentid;

        /// <summary>
        /// Current item of a bound control; the setter ignores the same instance.
        /// </summary>
        public Model.creglement MyCurrentItem
        {
            get { return myCurrentItem; }
            set
            {
                if (myCurrentItem == value) return;

                myCurrentItem = value;
                RaisePropertyChanged("MyCurrentItem");
            }
        }
        /// <summary>
        /// Grid stored by Getgridprint.
        /// </summary>
        SfDataGrid mygrid;
        private void CustomMethod(string Data)
        {
            try
            {
                if (Data == null) return;
                if (Data == "MyTitle")
                {
                    return;
                }

            }
            catch (Exception)
            {


            }
        }
        
        #endregion
    }
}
