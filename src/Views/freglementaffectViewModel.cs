/*
 * Edits how one freglements row, found by Myreglementid, is spread over ffactures, fbls or
 * fcommandes rows that share its fournisseurid, and writes the result back. The constructor loads
 * the header amounts, picks the document type and fills itemsreglement through
 * remplir_gridreglementdet. Row edits then flow through NewItem_PropertyChanged and calcultotal
 * into Montantnet, Montantrs and Montantglobal. Affectdocument spreads the net amount over the
 * rows in list order. Save stores the selection in one of three shapes, each in its own
 * transaction: a single document link on the header, one detail line per row, or a pure advance.
 * Bulk row changes hold islockedreglement so the per-row handler does not recompute midway.
 */
using Galvalia.Common;
using Galvalia.Model;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using Syncfusion.UI.Xaml.Grid;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using System.Windows;
using Microsoft.EntityFrameworkCore;
using Syncfusion.XlsIO;
using FastReport;
using System.Data;
using Galvalia.ViewModels;
using Syncfusion.Data;

namespace Galvalia.Views
{
    public class freglementaffectViewModel : ViewModelBase
    {
        #region commun fuction
        /// <summary>
        /// Created on first read and replaced by remplir_gridreglementdet on every reload, so each
        /// load works on a fresh context. Save opens its own short-lived contexts instead of using
        /// this one.
        /// </summary>
        private departmentContext _context;
        protected departmentContext mycontext
        {
            get
            {
                if (_context == null)
                {
                    _context = new departmentContext();
                }
                return _context;
            }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }
        /// <summary>
        /// The window passed to the constructor. CloseWindow closes it once Save has written
        /// everything.
        /// </summary>
        Window window;
        /// <summary>
        /// Stays false while the constructor runs, so assigning Mytypeid there does not reset
        /// Mydocumentid or trigger a second reload.
        /// </summary>
        bool ischangetype = false;
        /// <summary>
        /// While true, NewItem_PropertyChanged returns at once. Affectdocument and
        /// remplir_gridreglementdet hold it so that their many property writes do not each start a
        /// recalculation.
        /// </summary>
        bool islockedreglement = false;
        bool ischangetotal = false;
        /// <summary>
        /// Any exception thrown by Close is ignored.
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
            catch (Exception e)
            {
            }
        }
        #endregion Common function
        /// <summary>
        /// Reads the header, sets up the type list and visibility flags, and then loads the rows.
        /// If no header matches freglementid, the resulting exception stops construction at that
        /// point and no message is shown.
        /// </summary>
        public freglementaffectViewModel(int typeid, long freglementid, Window windd)
        {
            try
            {
               
                window = windd;
                Mytypeid = typeid;
                Myreglementid = freglementid;
                var freg = mycontext.freglements.Where(x => x.freglementid == Myreglementid).FirstOrDefault();
                Montantinitial = freg.montantnet;
                Montantrs = freg.montantrs;
                Montantnet = freg.montantnet;
                // Assigning Montantrs and Montantnet above already recomputes Montantglobal as
                // their sum. Assigning it last makes the stored header total win over that sum.
                Montantglobal = freg.montant;
                Myfournisseurid = freg.fournisseurid;
                Mydocumentid = freg.documentid;

                // The handler is attached before the first fill, so every row added from now on
                // gets its PropertyChanged wired.
                itemsreglement.CollectionChanged += Itemsreglement_CollectionChanged;

                Typereglements = new ObservableCollection<TypereglementObject>
                {
                    new TypereglementObject (0, Typereglement.Facture),
                    new TypereglementObject (1, Typereglement.Ticket),
                    new TypereglementObject (2, Typereglement.BL),
                    new TypereglementObject (3, Typereglement.Commande),
                    new TypereglementObject (4, Typereglement.Acomptesursolde)
                };
                // Setting SelectedType also adjusts ShowRS and Showtypefacture through its setter.
                // An id outside 0 to 4 leaves it null.
                SelectedType = Typereglements.Where(x => x.typeid == Mytypeid).FirstOrDefault();
                RaisePropertyChanged("SelectedType");
                RaisePropertyChanged("Mytypeid");
                // The type-facture choice is shown only for type 0 and only when
                // mydbinit.typefactureid is positive.
                Showtypefacture = mydbinit.typefactureid > 0 && SelectedType != null && SelectedType.typeid == 0;
                RaisePropertyChanged("Showtypefacture");
                ShowRS = Mytypeid == 0;
                RaisePropertyChanged("ShowRS");
                // The loader picks its branch from SelectedType.typeid and from Mydocumentid taken
                // from the header.
                remplir_gridreglementdet(0);
                // From here on, a change of Mytypeid clears Mydocumentid and reloads the rows.
                ischangetype = true;

            }
            catch (Exception t)
            {
            }
        }

        /// <summary>
        /// The five choices offered in the type selector, pairing ids 0 to 4 with their
        /// Typereglement values. SelectedType is looked up in this list by typeid.
        /// </summary>
        public ObservableCollection<TypereglementObject> Typereglements = new ObservableCollection<TypereglementObject>();

        /// <summary>
        /// The rows shown in the grid. Each row carries a document's totals, its remaining amount
        /// resteapaye, and the amount montantaffecte assigned to it from this settlement.
        /// </summary>
        private ObservableCollection<Galvalia.Common.Detailreglements> itemsreglement = new ObservableCollection<Galvalia.Common.Detailreglements>();
        /// <summary>
        /// Keeps one PropertyChanged subscription per row in the collection, adding it for new
        /// items and removing it for removed ones.
        /// </summary>
        private void Itemsreglement_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (Galvalia.Common.Detailreglements item in e.NewItems)
                {
                    item.PropertyChanged += NewItem_PropertyChanged;
                }
            }
            if (e.OldItems != null)
            {
                foreach (Galvalia.Common.Detailreglements item in e.OldItems)
                {
                    item.PropertyChanged -= NewItem_PropertyChanged;
                }
            }
        }
        /// <summary>
        /// Reacts to any property change on a row while no bulk operation holds the lock. It takes
        /// the lock itself, because setting montantaffecte raises PropertyChanged again and would
        /// otherwise re-enter this handler.
        /// </summary>
        private void NewItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (islockedreglement == true) return;
            Galvalia.Common.Detailreglements bord = sender as Galvalia.Common.Detailreglements;
            if(bord!=null)
            {
                islockedreglement = true;
                // Only ticking a row fills in its amount. If its withholding was already paid
                // (rspaye > 0) it gets the full resteapaye. Otherwise, with ISRS on, its rs is
                // held back: with resteapaye 1000 and rs 15 the row gets 985. Unticking keeps the
                // amount, but calcultotal then leaves the row out.
                if (bord.iselected == true && e.PropertyName == "iselected")
                {
                    if (bord.rspaye > 0)
                        bord.montantaffecte = bord.resteapaye;
                    else if (ISRS == true )
                        bord.montantaffecte = bord.resteapaye - bord.rs;
                    else bord.montantaffecte = bord.resteapaye ;
                }
                // Runs for every property change, including a typed montantaffecte, so the totals
                // always follow the grid.
                calcultotal();
            }

            islockedreglement = false;
        }
        /// <summary>
        /// Rebuilds Montantnet from the ticked rows and, for invoices with ISRS on, Montantrs from
        /// the ticked rows whose withholding is unpaid. For example, ticked rows of 985 (rs 15,
        /// rspaye 0) and 500 (rs 0) give Montantnet 1485, Montantrs 15 and Montantglobal 1500.
        /// </summary>
        private void calcultotal()
        {
            try
            {
                ischangetotal = true;
                var montantnet = itemsreglement.Where(x => x.iselected == true).Sum(x => x.montantaffecte);
                Montantnet = montantnet;
                // A null SelectedType here throws, and the catch below shows the message.
                if (ISRS == true && SelectedType.typeid == 0)
                {
                    Montantrs = itemsreglement.Where(x => x.iselected == true && x.rspaye == 0).Sum(x => x.rs);
                }
                // ISRS ends true only when a withholding total remains. Its setter recomputes or
                // zeroes Montantrs again.
                ISRS = Montantrs > 0 ? true : false;
            }
            catch(Exception t)
            {
                System.Windows.MessageBox.Show(t.Message);
            }
            finally
            {
                ischangetotal = false;
            }
        }

        /// <summary>
        /// Each read builds a new view over the same collection. Sorting or filtering set on an
        /// earlier view object does not carry over.
        /// </summary>
        public ListCollectionView Viewtypereglement
        {
            get
            {
                return new ListCollectionView(Typereglements);
            }
        }
        public ListCollectionView Viewreglement
        {
            get
            {
                return new ListCollectionView(itemsreglement);
            }
        }
        private bool _ISRS = false;
        /// <summary>
        /// Turns withholding on or off. There is no equality check, so every assignment recomputes.
        /// Off zeroes Montantrs, which makes Montantglobal equal to Montantnet. On with type 0 sums
        /// rs over ticked rows with rspaye 0. Errors, such as a null SelectedType, are ignored.
        /// </summary>
        public bool ISRS
        {
            get { return _ISRS; }
            set
            {
                _ISRS = value;
                RaisePropertyChanged("ISRS");

                try
                {
                    if (ISRS == false)
                    {
                        Montantrs = 0;
                    }
                    else if (ISRS == true && SelectedType.typeid == 0)
                    {
                        Montantrs = itemsreglement.Where(x => x.iselected == true && x.rspaye == 0).Sum(x => x.rs);
                    }
                }
                catch (Exception t)
                {

                }
            }
        }

        private bool _showRS = true;
        /// <summary>
        /// Hiding the withholding option also switches ISRS off, which clears Montantrs.
        /// </summary>
        public bool ShowRS
        {
            get { return _showRS; }
            set
            {
                if (_showRS == value) return;
                _showRS = value;
                RaisePropertyChanged("ShowRS");
                if (ShowRS == false)
                {
                    ISRS = false;
                    RaisePropertyChanged("ISRS");
                }
            }
        }
        private bool _Showtypefacture = true;
        public bool Showtypefacture
        {
            get
            { return _Showtypefacture; }
            set
            {
                _Showtypefacture = value;
                RaisePropertyChanged("Showtypefacture");
            }
        }
        private TypereglementObject selectedType;
        /// <summary>
        /// Only the visibility flags follow the chosen type here. Any type other than 0 hides the
        /// withholding and type-facture options. Type 0, or no type, shows the withholding option
        /// and shows type-facture when mydbinit.typefactureid is positive. The rows are reloaded
        /// through Mytypeid, not this setter.
        /// </summary>
        public TypereglementObject SelectedType
        {
            get
            {
                return selectedType;
            }
            set
            {
                if (selectedType == value) return;
                selectedType = value;
                RaisePropertyChanged("SelectedType");
                if (SelectedType != null && SelectedType.typeid != 0)
                {
                    ShowRS = false;
                    RaisePropertyChanged("ShowRS");
                    Showtypefacture = false;
                    RaisePropertyChanged("Showtypefacture");
                }
                else
                {
                    ShowRS = true;
                    RaisePropertyChanged("ShowRS");
                    Showtypefacture = mydbinit.typefactureid > 0;
                    RaisePropertyChanged("Showtypefacture");
                }
            }
        }
        private decimal acomptesursolde = 0;
        /// <summary>
        /// The part of the net amount that no document absorbs. Save stores it as nonaffecte and,
        /// for several rows, as a typeid 4 detail line with documentid 0.
        /// </summary>
        public decimal Acomptesursolde
        {
            get
            {
                return acomptesursolde;
            }
            set
            {
                if (acomptesursolde == value) return;
                acomptesursolde = value;
                RaisePropertyChanged("Acomptesursolde");
            }
        }
        /// <summary>
        /// Spreads Montantnet over the rows in list order, filling each one before moving on. It
        /// runs under the lock, so its writes to iselected and montantaffecte fire no per-row
        /// recalculation; calcultotal runs once at the end.
        /// </summary>
        [Command]
        public void Affectdocument(object obj)
        {
            try
            {
                decimal totalaffect = Montantnet;
                // A zero or negative total leaves the current selection untouched.
                if (totalaffect <= decimal.Zero) return;
                islockedreglement = true;
                decimal monnetsaff = totalaffect;
                decimal monnetaut = 0;
                // Every row is cleared first, so rows outside the positive-resteapaye filter below
                // end unticked at zero.
                foreach (var item in itemsreglement)
                {
                    item.iselected = false;
                    item.montantaffecte = decimal.Zero;
                }
                Acomptesursolde = 0;
                    foreach (var item in itemsreglement.Where(x => x.resteapaye > 0 ))
                    {
                        if (item.resteapaye <= decimal.Zero) continue;
                        decimal montantaffecte = 0;

                        // The candidate amount for this row is whatever is still unspent. If that
                        // is less than the row's resteapaye, the row takes it all as a partial
                        // payment.
                        montantaffecte = monnetsaff - monnetaut;

                        // A row that can be fully covered gets resteapaye, minus its rs when ISRS
                        // is on and that withholding is unpaid. With 1500 to spread, ISRS on and
                        // rows of 1000 (rs 15) and 800, the first takes 985 and the second the
                        // remaining 515.
                        if (montantaffecte >= item.resteapaye)
                        {
                            if (ISRS == true && item.rs > decimal.Zero && item.rspaye == decimal.Zero)
                                montantaffecte = item.resteapaye - item.rs;
                            else montantaffecte = item.resteapaye;
                        }
                        item.montantaffecte = montantaffecte;
                            item.iselected = true;
                            monnetaut += montantaffecte;
                        // Stops at the first row that uses up the total exactly. Later rows keep
                        // their cleared state.
                        if (monnetaut == monnetsaff)
                            break;
                    }
                    // Money left after every row is covered becomes the advance. For example, 1500
                    // over a single row of 1000 leaves 500.
                    if (monnetaut < monnetsaff)
                    {
                        Acomptesursolde = monnetsaff - monnetaut;
                        
                    }
                // Montantnet is rebuilt from the rows, so after a leftover it drops to the
                // allocated sum (1000 in the example above) while the rest sits in
                // Acomptesursolde.
                calcultotal();
            }
            catch(Exception t)
            {
                MessageBox.Show(t.Message);
            }
            finally
            {
                islockedreglement = false;
            }
        }
        /// <summary>
        /// Writes the allocation back and closes the window. It compares the current net to the net
        /// loaded at start, turns any shortfall into an advance, and counts the ticked rows with a
        /// positive amount to choose how the header and its freglementdets lines are stored. The
        /// chosen shape is written inside one transaction.
        /// </summary>
        [Command]
        public void Save()
        {
            try
            {
                // Nothing is saved when the net amount is zero or negative.
                if (Montantnet <= decimal.Zero) return;
                // Differences within 0.009 count as none. A loaded 1500.004 against a current 1500
                // gives 0.004, which becomes 0.
                decimal ecartbord = Montantinitial - Montantnet;
                if (Math.Abs(ecartbord) <= (decimal)0.009)
                    ecartbord = 0;
                var coefficientaffect = itemsreglement.Where(x => x.iselected == true && x.montantaffecte > 0).Count();
                // The current net may not exceed the net loaded at start.
                if (ecartbord < decimal.Zero)
                {
                    DXMessageBox.Show("Erreur : Montant supérieur au montant initial");
                    return;
                }
                // A shortfall is added back, so Montantnet returns to Montantinitial. With an
                // initial 1500 and 1200 ticked, the net becomes 1500 again and the 300 gap becomes
                // the advance below.
                if (ecartbord > decimal.Zero)
                    Montantnet += ecartbord;
                    // With no row ticked, and the type not 4 (the advance type, which has no
                    // rows), the total is spread automatically. Montantnet is restored afterwards
                    // because calcultotal inside Affectdocument may have lowered it.
                    if (coefficientaffect == 0 && SelectedType.typeid != 4)
                    {
                        decimal montantnetavant = Montantnet;
                        Affectdocument(null);
                        Montantnet = montantnetavant;
                        coefficientaffect = itemsreglement.Where(x => x.iselected == true && x.montantaffecte > 0).Count();
                    }
                Acomptesursolde = 0;
                // The advance is recomputed from scratch as the net amount minus the amounts on
                // ticked rows.
                if (itemsreglement.Where(x => x.iselected == true && x.montantaffecte > 0).Sum(x=>x.montantaffecte) < Montantnet)
                {
                    Acomptesursolde = Montantnet - itemsreglement.Where(x => x.iselected == true && x.montantaffecte > 0).Sum(x => x.montantaffecte);
                }
                // A single row plus an advance needs detail lines, so the count is pushed above 1
                // to take the multi-row branch.
                if(coefficientaffect ==1 && Acomptesursolde>decimal.Zero)
                {
                    coefficientaffect = 5;
                }
                long documentidupdate = 0; 
                // One row and no advance: the header alone links to that document through
                // documentid, and every detail line of the settlement is removed. The loader reads
                // such a header back through its Mydocumentid branch.
                if (coefficientaffect == 1)
                {
                    documentidupdate = itemsreglement.Where(x => x.iselected == true && x.montantaffecte > 0).FirstOrDefault().id;
                    using (var dbx = new departmentContext())
                    {
                        try
                        {
                            dbx.Database.BeginTransaction();
                            // The first statement zeroes the amounts and the third writes the new
                            // ones. The transaction commits all three together or none, and the
                            // {n} placeholders are sent as parameters by ExecuteSqlRaw.
                            dbx.Database.ExecuteSqlRaw("update  freglements set montant=0,montantnet=0,montantrs=0  where freglementid={0}", Myreglementid);
                            dbx.Database.ExecuteSqlRaw("delete from freglementdets where freglementid={0}", Myreglementid);
                            dbx.Database.ExecuteSqlRaw("update  freglements set montant={0},nonaffecte={1},montantnet={2},montantrs={3},typeid={4},documentid={5}  where freglementid={6}", Montantglobal, Acomptesursolde, Montantnet, Montantrs, Mytypeid, documentidupdate, Myreglementid);

                            dbx.Database.CommitTransaction();
                        }
                        catch (Exception t)
                        {
                            dbx.Database.RollbackTransaction();
                            throw;
                        }
                    }
                }
                else if (coefficientaffect > 1)
                {
                    // Several rows, or one row with an advance: the header keeps documentid 0 and
                    // the links live in freglementdets, one line per ticked row plus an optional
                    // advance line.
                    documentidupdate = 0;
                    using (var dbx = new departmentContext())
                    {
                        try
                        {
                            dbx.Database.BeginTransaction();
                            dbx.Database.ExecuteSqlRaw("update  freglements set montant=0,montantnet=0,montantrs=0  where freglementid={0}", Myreglementid);

                            dbx.Database.ExecuteSqlRaw("update  freglements set montant={0},nonaffecte={1},montantnet={2},montantrs={3},typeid={4},documentid=0  where freglementid={5}", Montantglobal, Acomptesursolde, Montantnet, Montantrs, Mytypeid, Myreglementid);

                            dbx.Database.ExecuteSqlRaw("delete from freglementdets where freglementid={0}", Myreglementid);
                            // The header withholding total is handed out row by row. montantsaved
                            // tracks how much of it is still unassigned, so the lines never carry
                            // more rs in total than Montantrs.
                            decimal montantsaved = Montantrs;
                            foreach (var item in itemsreglement.Where(x => x.iselected == true && x.montantaffecte > decimal.Zero))
                            {

                                decimal montantrs = 0;
                                decimal montantaffect = item.montantaffecte;
                                // Withholding is split out only while it is both switched on and
                                // shown, which requires type 0. Otherwise each line carries its
                                // amount with montantrs 0.
                                if (ISRS == true && ShowRS == true)
                                {
                                    if (ISRS == true && Montantrs > decimal.Zero && item.rspaye == decimal.Zero)
                                        montantrs = item.rs;
                                    else montantrs = decimal.Zero;
                                    // A row's rs is cut to what remains of the total. With 15 left
                                    // and an rs of 20, the line gets 15.
                                    if (montantsaved - montantrs < decimal.Zero)
                                    {
                                        montantrs = montantsaved;
                                    }
                                    montantsaved -= montantrs;
                                    // Amount plus withholding may not pass the row's resteapaye. A
                                    // row typed at 1000 with rs 15 and resteapaye 1000 is stored
                                    // as 985 plus 15.
                                    if (montantaffect + montantrs > item.resteapaye)
                                    {
                                        montantaffect = item.resteapaye - montantrs;
                                    }
                                }
                                freglementdet det = new freglementdet
                                {
                                    freglementid = Myreglementid,
                                    typeid = Mytypeid,
                                    documentid = item.id,
                                    montant = montantaffect + montantrs,
                                    montantrs = montantrs
                                };
                                dbx.freglementdets.Add(det);
                            }
                            // The leftover is stored as its own typeid 4 line with documentid 0.
                            // The loader reads it back into Acomptesursolde.
                            if(Acomptesursolde>decimal.Zero)
                            {
                                freglementdet det = new freglementdet
                                {
                                    freglementid = Myreglementid,
                                    typeid = 4,
                                    documentid = 0,
                                    montant = Acomptesursolde,
                                    montantrs = 0
                                };
                                dbx.freglementdets.Add(det);
                            }
                            // SaveChanges inserts the added lines inside the transaction that
                            // already ran the raw statements, and the commit then makes both
                            // permanent.
                            dbx.SaveChanges();
                            dbx.Database.CommitTransaction();
                        }
                        catch (Exception t)
                        {
                            dbx.Database.RollbackTransaction();
                            throw;
                        }
                       
                    }
                }
                else
                {
                    // No row has an amount, so the whole net is the advance. The header is saved
                    // as type 4 with no document and no withholding.
                    Montantnet = Acomptesursolde;
                    using (var dbx = new departmentContext())
                    {
                        try
                        {
                            dbx.Database.BeginTransaction();
                            dbx.Database.ExecuteSqlRaw("update  freglements set montant=0,montantnet=0,montantrs=0  where freglementid={0}", Myreglementid);

                            dbx.Database.ExecuteSqlRaw("update  freglements set montant={0},nonaffecte={1},montantnet={2},montantrs=0,typeid=4,documentid=0  where freglementid={3}", Montantnet, Acomptesursolde, Montantnet, Myreglementid);
                            dbx.Database.ExecuteSqlRaw("delete from freglementdets where freglementid={0}", Myreglementid);
                            dbx.Database.CommitTransaction();
                        }
                        catch (Exception t)
                        {
                            dbx.Database.RollbackTransaction();
                            throw;
                        }
                    }
                }
                // The window closes only when the save succeeded. A rolled back transaction
                // passes its error on to the outer catch.
                CloseWindow();
            }
            catch (Exception t)
            {
                DXMessageBox.Show(t.Message);
            }
        }

        private long myfournisseurid = 0;
        /// <summary>
        /// Matches documents to this header in the candidate queries of remplir_gridreglementdet.
        /// It is loaded from the header in the constructor.
        /// </summary>
        public long Myfournisseurid
        {
            get
            { return myfournisseurid; }
            set
            {
                if (myfournisseurid == value)
                    return;
                myfournisseurid = value;
                RaisePropertyChanged("Myfournisseurid");
            }
        }

        /// <summary>
        /// Rebuilds itemsreglement for SelectedType. When the header links one document
        /// (Mydocumentid &gt; 0), that document comes first, ticked with the full Montantnet.
        /// Otherwise the rows come from this settlement's freglementdets lines. In both cases the
        /// other documents still open for the same fournisseurid follow, unticked at zero. Errors
        /// show a message box, and the finally block releases the lock even on the early return.
        /// </summary>
        private void remplir_gridreglementdet(int modeaffcihage)
        {
            try
            {
                // A fresh context means entities tracked by an earlier load are not reused with
                // stale values.
                mycontext = new departmentContext();
                islockedreglement = true;
                itemsreglement.Clear();
                // Type 4 has no documents, so its list stays empty. Type 1 also has no case below
                // and likewise gets no rows.
                if (SelectedType.typeid == 4) return;
                // The lines of this settlement for the selected type, and below the distinct
                // document ids they reference. These ids exclude already-linked documents from the
                // open-document lists.
                var queryht = mycontext.freglementdets.Where(x => x.freglementid == Myreglementid && x.typeid == SelectedType.typeid);
                var listid = queryht.Select(p => p.documentid).Distinct();
                // An advance line (typeid 4, documentid 0) sets Acomptesursolde. Without one, the
                // property keeps its earlier value.
                var detacompte = mycontext.freglementdets.Where(x => x.freglementid == Myreglementid && x.typeid == 4 && x.documentid == 0).FirstOrDefault();
                if (detacompte != null) Acomptesursolde = detacompte.montant;
                switch (SelectedType.typeid)
                {
                    case 0:
                        if (Mydocumentid > 0)
                        {
                            // The header's document is fetched by id alone, without the
                            // fournisseurid filter used for the other lists.
                            var ffact = ffacture.GetfactureInfo(mycontext.ffactures.Where(x => x.ffactureid == Mydocumentid)).FirstOrDefault();
                            if (ffact != null)
                            {
                                itemsreglement.Add(new Galvalia.Common.Detailreglements
                                {
                                    id = ffact.ffactureid,
                                    numero = ffact.ffacturenumero,
                                    libelle = ffact.typefacture.libelle,
                                    date = ffact.ffacturedate,
                                    totalttc = ffact.totalttc,
                                    rs = ffact.totalrs,
                                    rspaye = ffact.rspaye,
                                    dejapaye = ffact.acompte,
                                    resteapaye = ffact.totalttc - ffact.acompte,
                                    montantaffecte = Montantnet,
                                    iselected = true
                                });
                            }
                            // A document counts as open when netapayer rounded to three decimals
                            // is positive, so a remainder of 0.0004 rounds to 0 and is left out.
                            // Lists are ordered by date, then number.
                            foreach (var ff in ffacture.GetfactureInfo(mycontext.ffactures.Where(x => x.fournisseurid == Myfournisseurid && x.ffactureid != Mydocumentid && Math.Round(x.netapayer, 3) > 0)).OrderBy(x => x.ffacturedate).ThenBy(x => x.ffacturenumero))
                            {
                                itemsreglement.Add(new Galvalia.Common.Detailreglements
                                {
                                    id = ff.ffactureid,
                                    numero = ff.ffacturenumero,
                                    libelle = ff.typefacture.libelle,
                                    date = ff.ffacturedate,
                                    totalttc = ff.totalttc,
                                    rs = ff.totalrs,
                                    rspaye = ff.rspaye,
                                    dejapaye = ff.acompte,
                                    resteapaye = ff.totalttc - ff.acompte,
                                    montantaffecte = decimal.Zero
                                });
                            }
                        }
                        else
                        {
                            // Rebuild from stored lines. Each line's row shows its net part,
                            // montant minus montantrs, and a line of this type with documentid 0
                            // supplies the advance instead.
                            var freffs = ffacture.GetfactureInfo(mycontext.ffactures.Where(x => x.fournisseurid == Myfournisseurid && listid.Contains(x.ffactureid)).OrderBy(x => x.ffacturedate).ThenBy(x => x.ffacturenumero));
                            foreach (var ccdet in queryht)
                            {
                                if (ccdet.documentid > 0)
                                {
                                    var ff = freffs.Where(x => x.ffactureid == ccdet.documentid).FirstOrDefault();
                                    itemsreglement.Add(new Galvalia.Common.Detailreglements
                                    {
                                        id = ff.ffactureid,
                                        numero = ff.ffacturenumero,
                                        libelle = ff.typefacture.libelle,
                                        date = ff.ffacturedate,
                                        totalttc = ff.totalttc,
                                        rs = ff.totalrs,
                                        rspaye = ff.rspaye,
                                        dejapaye = ff.acompte,
                                        resteapaye = ff.totalttc - ff.acompte,
                                        montantaffecte = ccdet.montant - ccdet.montantrs,
                                        iselected = true
                                    });
                                }
                                else
                                {
                                    // Each line with documentid 0 overwrites the advance, so if
                                    // there are several the last one read wins.
                                    Acomptesursolde = ccdet.montant;
                                }
                            }
                           
                            foreach (var ff in ffacture.GetfactureInfo(mycontext.ffactures.Where(x => x.fournisseurid == Myfournisseurid && !listid.Contains(x.ffactureid) && Math.Round(x.netapayer, 3) > 0)).OrderBy(x => x.ffacturedate).ThenBy(x => x.ffacturenumero))
                            {
                                itemsreglement.Add(new Galvalia.Common.Detailreglements
                                {
                                    id = ff.ffactureid,
                                    numero = ff.ffacturenumero,
                                    libelle = ff.typefacture.libelle,
                                    date = ff.ffacturedate,
                                    totalttc = ff.totalttc,
                                    rs = ff.totalrs,
                                    rspaye = ff.rspaye,
                                    dejapaye = ff.acompte,
                                    resteapaye = ff.totalttc - ff.acompte,
                                    montantaffecte = decimal.Zero
                                });
                            }
                        }
                        break;
                    // Delivery-note rows carry no withholding fields, so rs and rspaye keep their
                    // defaults. Notes marked transfere are not offered.
                    case 2:
                        if (Mydocumentid > 0)
                        {
                            var fbl = mycontext.fbls.Where(x => x.fournisseurid == Myfournisseurid && x.fblid == Mydocumentid).FirstOrDefault();
                            itemsreglement.Add(new Galvalia.Common.Detailreglements
                            {
                                id = fbl.fblid,
                                numero = fbl.fblnumero,
                                date = fbl.fbldate,
                                totalttc = fbl.totalttc,
                                dejapaye = fbl.acompte,
                                resteapaye = fbl.totalttc - fbl.acompte,
                                montantaffecte = Montantnet,
                                iselected = true
                            });
                            foreach (var ff in mycontext.fbls.Where(x => x.fournisseurid == Myfournisseurid && x.fblid != Mydocumentid && Math.Round(x.netapayer, 3) > 0 && x.transfere==false).OrderBy(x => x.fbldate).ThenBy(x => x.fbldate))
                            {
                                itemsreglement.Add(new Galvalia.Common.Detailreglements
                                {
                                    id = ff.fblid,
                                    numero = ff.fblnumero,
                                    date = ff.fbldate,
                                    totalttc = ff.totalttc,
                                    dejapaye = ff.acompte,
                                    resteapaye = ff.totalttc - ff.acompte,
                                    montantaffecte = decimal.Zero
                                });
                            }
                        }
                        else
                        {
                            var freffs = mycontext.fbls.Where(x => x.fournisseurid == Myfournisseurid && listid.Contains(x.fblid)).OrderBy(x => x.fbldate).ThenBy(x => x.fblnumero);
                            foreach (var ccdet in queryht)
                            {
                                if (ccdet.documentid > 0)
                                {
                                    var ff = freffs.Where(x => x.fblid == ccdet.documentid).FirstOrDefault();
                                    itemsreglement.Add(new Galvalia.Common.Detailreglements
                                    {
                                        id = ff.fblid,
                                        numero = ff.fblnumero,
                                        date = ff.fbldate,
                                        totalttc = ff.totalttc,
                                        dejapaye = ff.acompte,
                                        resteapaye = ff.totalttc - ff.acompte,
                                        montantaffecte = ccdet.montant - ccdet.montantrs,
                                        iselected = true
                                    });
                                }
                                else
                                {
                                    Acomptesursolde = ccdet.montant;
                                }
                            }

                            foreach (var ff in mycontext.fbls.Where(x => x.fournisseurid == Myfournisseurid && !listid.Contains(x.fblid) && Math.Round(x.netapayer, 3) > 0 && x.transfere == false).OrderBy(x => x.fbldate).ThenBy(x => x.fbldate))
                            {
                                itemsreglement.Add(new Galvalia.Common.Detailreglements
                                {
                                    id = ff.fblid,
                                    numero = ff.fblnumero,
                                    date = ff.fbldate,
                                    totalttc = ff.totalttc,
                                    dejapaye = ff.acompte,
                                    resteapaye = ff.totalttc - ff.acompte,
                                    montantaffecte = decimal.Zero
                                });
                            }
                        }
                        break;
                    // Orders follow the same pattern, also skipping rows marked transfere.
                    case 3:
                        if (Mydocumentid > 0)
                        {
                            var fcomm = mycontext.fcommandes.Where(x => x.fournisseurid == Myfournisseurid && x.fcommandeid == Mydocumentid).FirstOrDefault();
                            itemsreglement.Add(new Galvalia.Common.Detailreglements
                            {
                                id = fcomm.fcommandeid,
                                numero = fcomm.fcommandenumero,
                                date = fcomm.fcommandedate,
                                totalttc = fcomm.totalttc,
                                dejapaye = fcomm.acompte,
                                resteapaye = fcomm.totalttc - fcomm.acompte,
                                montantaffecte = Montantnet,
                                iselected = true
                            });
                            foreach (var ff in mycontext.fcommandes.Where(x => x.fournisseurid == Myfournisseurid && x.fcommandeid != Mydocumentid && Math.Round(x.netapayer, 3) > 0 && x.transfere == false).OrderBy(x => x.fcommandedate).ThenBy(x => x.fcommandenumero))
                            {
                                itemsreglement.Add(new Galvalia.Common.Detailreglements
                                {
                                    id = ff.fcommandeid,
                                    numero = ff.fcommandenumero,
                                    date = ff.fcommandedate,
                                    totalttc = ff.totalttc,
                                    dejapaye = ff.acompte,
                                    resteapaye = ff.totalttc - ff.acompte,
                                    montantaffecte = decimal.Zero
                                });
                            }
                        }
                        else
                        {
                            var freffs = mycontext.fcommandes.Where(x => x.fournisseurid == Myfournisseurid && listid.Contains(x.fcommandeid)).OrderBy(x => x.fcommandedate).ThenBy(x => x.fcommandenumero);
                            // In this branch every stored line is looked up as an order, without
                            // the documentid check used for the other types.
                            foreach (var ccdet in queryht)
                            {
                                var ff = freffs.Where(x => x.fcommandeid == ccdet.documentid).FirstOrDefault();
                                itemsreglement.Add(new Galvalia.Common.Detailreglements
                                {
                                    id = ff.fcommandeid,
                                    numero = ff.fcommandenumero,
                                    date = ff.fcommandedate,
                                    totalttc = ff.totalttc,
                                    dejapaye = ff.acompte,
                                    resteapaye = ff.totalttc - ff.acompte,
                                     montantaffecte = ccdet.montant - ccdet.montantrs,
                                    iselected = true
                                });
                            }
                            foreach (var ff in mycontext.fcommandes.Where(x => x.fournisseurid == Myfournisseurid && !listid.Contains(x.fcommandeid) && x.fcommandeid != Mydocumentid && Math.Round(x.netapayer, 3) > 0 && x.transfere == false).OrderBy(x => x.fcommandedate).ThenBy(x => x.fcommandenumero))
                            {
                                itemsreglement.Add(new Galvalia.Common.Detailreglements
                                {
                                    id = ff.fcommandeid,
                                    numero = ff.fcommandenumero,
                                    date = ff.fcommandedate,
                                    totalttc = ff.totalttc,
                                    dejapaye = ff.acompte,
                                    resteapaye = ff.totalttc - ff.acompte,
                                    montantaffecte = decimal.Zero
                                });
                            }
                        }
                        break;
                }
            }
            catch (Exception t)
            {
                MessageBox.Show(t.Message);
            } 
            finally
            {
                islockedreglement = false;
            }
        }
        private int _Mytypeid;
        /// <summary>
        /// After construction, a new type clears the header's document link and reloads, so the
        /// rows come from stored lines of that type plus open documents. The loader chooses its
        /// case from SelectedType, so SelectedType should already hold the new type when this is
        /// set; Save writes this value as the type.
        /// </summary>
        public int Mytypeid
        {
            get { return _Mytypeid; }
            set
            {
                if (_Mytypeid == value)
                    return;
                _Mytypeid = value;
                RaisePropertyChanged("Mytypeid");
                if (ischangetype == true)
                {
                    Mydocumentid = 0;
                   Afficherdocument(1);
                }
            }
        }
        /// <summary>
        /// Reloads the rows for the current type and document link. Errors are shown in a message
        /// box.
        /// </summary>
        [Command]
        public void Afficherdocument(object obj)
        {
            try
            {
                remplir_gridreglementdet(1);
            }
            catch (Exception t)
            {
                MessageBox.Show(t.Message);
            }
        }
        bool _is_first = true;
        #region gestion fcontact

        #region box consultation fcontact
        private ObservableCollection<freglement> _Selected = new ObservableCollection<freglement>();
        #endregion box Consultation fcontact

        /// <summary>
        /// Key of the settlement header. Every read and write in this class filters on it. Being a
        /// plain field, changing it raises no notification.
        /// </summary>
        public long Myreglementid = 0;

        /// <summary>
        /// Document linked from the header. A positive value makes the loader start from that
        /// document, and changing the type resets it to 0.
        /// </summary>
        public long Mydocumentid = 0;

        #endregion gestion fcontact

        /// <summary>
        /// Set from the view through Getgridprint. Remplirproduct and Myvalide read its records and
        /// selection.
        /// </summary>
        Syncfusion.UI.Xaml.Grid.SfDataGrid mygrid = null;
        /// <summary>
        /// Keeps the grid passed as the command parameter. A null parameter leaves the previous
        /// grid in place.
        /// </summary>
        [Command]
        public void Getgridprint(object obj)
        {
            try
            {
                if (obj != null)
                {
                    mygrid = obj as Syncfusion.UI.Xaml.Grid.SfDataGrid;
                    _is_first = false;
                }
            }
            catch (Exception ex)
            {
            }
        }
        private void remplir_griddet()
        {
        }

        private decimal montantglobal;
        private decimal montantrs;
        private decimal montantnet;
        /// <summary>
        /// Total of the settlement, kept equal to Montantnet + Montantrs by those two setters,
        /// except in the constructor, where the stored header total is assigned last.
        /// </summary>
        public decimal Montantglobal
        {
            get { return montantglobal; }
            set
            {
                if (montantglobal == value)
                    return;
                montantglobal = value;
                RaisePropertyChanged("Montantglobal");
            }
        }
        /// <summary>
        /// Each change also resets Montantglobal, so 985 net plus 15 withholding shows 1000. The
        /// equality guard skips this when the value is unchanged.
        /// </summary>
        public decimal Montantrs
        {
            get { return montantrs; }
            set
            {
                if (montantrs == value)
                    return;
                montantrs = value;
                RaisePropertyChanged("Montantrs");
                Montantglobal = Montantnet + Montantrs;
                RaisePropertyChanged("Montantglobal");
            }
        }
        /// <summary>
        /// Net amount as loaded from the header. Save treats it as the ceiling for the current net
        /// and turns any shortfall into an advance.
        /// </summary>
        public decimal Montantinitial { get; set; }
        /// <summary>
        /// Same rule as Montantrs: any change recomputes Montantglobal from both parts.
        /// </summary>
        public decimal Montantnet
        {
            get { return montantnet; }
            set
            {
                if (montantnet == value)
                    return;
                montantnet = value;
                RaisePropertyChanged("Montantnet");
                Montantglobal = Montantnet + Montantrs;
                RaisePropertyChanged("Montantglobal");
            }
        }
        /// <summary>
        /// Signals that Listeproduits changed and makes the grid refresh its view and reapply its
        /// filter. Without a grid set through Getgridprint, the resulting exception is shown as an
        /// error message.
        /// </summary>
        [Command]
        public void Remplirproduct()
        {
            try
            {
                (mygrid.View.Records.Select(recordentry => (object)recordentry.Data)).Select(x => x as freglement).ToList();
                RaisePropertyChanged("Listeproduits");
                mygrid.View.Refresh();
                mygrid.View.RefreshFilter();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public ObservableCollection<freglement> Selected { get; set; }

        public virtual DateTime? datedebut { get; set; }

        public virtual DateTime? datefin { get; set; }

        [Command]
        public void Filtrer(object obj)
        {
            try
            {
                remplir_griddet();
            }
            catch (Exception ex)
            {
            }
        }

        public ObservableCollection<object> _Selectedreglements;
        public ObservableCollection<object> Selectedreglements
        {
            get { return _Selectedreglements; }
            set
            {
                if (_Selectedreglements == value)
                    return;
                _Selectedreglements = value;
                RaisePropertyChanged("Selectedreglements");
            }
        }
        /// <summary>
        /// Collects the grid's selected items when the parameter is "0", or else every record in
        /// its view. It then saves a context and calls Remplirbord on the parent view model when
        /// that parent is a bordereauViewModel. The parent receives the Myprodselects collection.
        /// Every exception here is caught without a message.
        /// </summary>
        [Command]
        public void Myvalide(object obj)
        {
            try
            {
                ObservableCollection<freglement> myselfs = new ObservableCollection<freglement>();
                if (obj != null && obj.ToString() == "0")
                {
                    if (mygrid != null)
                    {
                        var ss = mygrid.SelectedItems;
                        if (ss != null)
                        {
                            foreach (var item in ss)
                            {
                                myselfs.Add(item as freglement);
                            }
                        }
                    }
                }
                else
                {
                    // This branch reads mygrid without a null check. Records whose data is not a
                    // freglement become null entries through the as cast.
                    myselfs = new ObservableCollection<freglement>((mygrid.View.Records.Select(recordentry => (object)recordentry.Data)).Select(x => x as freglement).ToList());
                }
                // The parent is found through DevExpress ISupportParentViewModel. Any other parent
                // type gives null and skips the call.
                bordereauViewModel MyParent = (this as ISupportParentViewModel).ParentViewModel as bordereauViewModel;
                if (MyParent != null)
                {
                    using (var db1 = new departmentContext())
                    {
                        foreach (var item1 in myselfs)
                        {
                        }
                        try
                        {
                            db1.SaveChanges();
                        }
                        catch (Exception ee)
                        {

                        }
                    }
                    MyParent.Remplirbord(_Myprodselects);

                }
            }
            catch (Exception e)
            {
            }
        }

        [Command]
        public void MyClose(object obj)
        {
        }

        private ObservableCollection<freglement> _Myprodselects = new ObservableCollection<freglement>();
        /// <summary>
        /// The getter returns the backing collection. The setter replaces it and raises a
        /// notification even when the same instance is assigned.
        /// </summary>
        public ObservableCollection<freglement> Myprodselects
        {
            get
            {
                try
                {
                    return _Myprodselects;
                }
                catch (Exception e)
                {
                }
                return null;
            }
            set
            {
                _Myprodselects = value;
                RaisePropertyChanged("Myprodselects");
            }
        }
        private ObservableCollection<freglement> _Listeproduits = new ObservableCollection<freglement>();
        /// <summary>
        /// Same pattern as Myprodselects: replacing the collection always notifies, and
        /// Remplirproduct also raises this notification.
        /// </summary>
        public ObservableCollection<freglement> Listeproduits
        {
            get
            {
                try
                {
                    return _Listeproduits;
                }
                catch (Exception e)
                {
                }
                return null;
            }
            set
            {
                _Listeproduits = value;
                RaisePropertyChanged("Listeproduits");
            }
        }

        private freglement myCurrentItem;

        public freglement MyCurrentItem
        {
            get
            {
                return myCurrentItem;
            }
            set
            {
                if (myCurrentItem == value)
                {
                    return;
                }

                myCurrentItem = value;
                RaisePropertyChanged("MyCurrentItem");
            }
        }

        void CustomMethod(string Data)
        {
            try
            {
                if (Data != null)
                {
                    if (Data == "MyTitle")
                    {
                    }
                }
            }
            catch (Exception e)
            {
            }
        }
    }
}
