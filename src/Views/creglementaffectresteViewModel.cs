/*
 * Lets the user spread the still-unallocated part of one client payment over that client's open
 * documents of a chosen kind: invoices, tickets, delivery notes or orders. The constructor reads
 * the payment, fills the grid rows with each open document's remaining balance, and snapshots the
 * first list. Affectdocument distributes Montantnet over the rows, either up to the amounts typed
 * on ticked rows or oldest document first. Save then writes one allocation row per document and
 * stores any leftover as the payment's unallocated advance, all in one database transaction, and
 * closes the window. The shared flag islockedreglement silences the per-row change handler while
 * code rewrites rows in bulk.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.Windows.Data;
using System.Windows;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using Galvalia.ViewModels;
using Galvalia.Model;
using Galvalia.Common;
using Syncfusion.UI.Xaml.Grid;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views
{
    /// <summary>
    /// Built per payment window from the document type id, the payment id and the owning window;
    /// Save closes that window once the allocation is stored.
    /// </summary>
    public class creglementaffectresteViewModel : ViewModelBase
    {
        private departmentContext _context;
        /// <summary>
        /// Created lazily on first read; remplir_gridreglementdet replaces it with a new context on
        /// every reload so the document lists are read fresh.
        /// </summary>
        protected departmentContext mycontext { get { return _context ??= new departmentContext(); } set { _context = value; RaisePropertyChanged("mycontext"); } }
        Window window;
        /// <summary>
        /// Any exception from Close is swallowed, and a null window is skipped, so callers such as
        /// Save can always call this last.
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
        /// Stays false while the constructor runs so setting Mytypeid there does not trigger a
        /// reload; it becomes true after the first fill.
        /// </summary>
        bool ischangetype = false;
        /// <summary>
        /// Re-entrancy guard: while true, NewItem_PropertyChanged ignores row edits, so bulk fills
        /// and distributions can set iselected without every row being reset to its full balance.
        /// </summary>
        bool islockedreglement = false;
        /// <summary>
        /// Set only around the write to Montantnet in calcultotal.
        /// </summary>
        private bool ischangetotal = false;
        TypereglementObject selectedType;

        /// <summary>
        /// Part of Montantnet that no document absorbs; Affectdocument and Save recompute it, and
        /// Save writes it back as the payment's nonaffecte.
        /// </summary>
        decimal acomptesursolde = 0;
        /// <summary>
        /// Ids 0 to 4 here are the ids switched on in remplir_gridreglementdet and tested as 4
        /// (advance) in Save.
        /// </summary>
        public ObservableCollection<TypereglementObject> Typereglements = new ObservableCollection<TypereglementObject>();
        private ObservableCollection<Detailreglements> itemsreglement = new ObservableCollection<Detailreglements>();
        /// <summary>
        /// Copy of the rows as first loaded; the SelectedType setter empties it.
        /// </summary>
        private ObservableCollection<Detailreglements> itemsreglementinit = new ObservableCollection<Detailreglements>();
        bool _Showtypefacture = true;
 
        private long myclientid = 0;

        int _Mytypeid;  public long Myreglementid; 
        /// <summary>
        /// The payment's own document; orders (type 3) with this id are left out of the list, and a
        /// type change after construction resets it to 0.
        /// </summary>
        public long Mydocumentid;
        bool _is_first = true;
        private SfDataGrid mygrid;

        decimal montantglobal = 0;
        decimal montantrs = 0;
        decimal montantnet = 0;
         ObservableCollection<creglement> _Selected = new ObservableCollection<creglement>();
        ObservableCollection<creglement> _Myprodselects = new ObservableCollection<creglement>();
        ObservableCollection<creglement> _Listeproduits = new ObservableCollection<creglement>();
        public ObservableCollection<object> _Selectedreglements;
        creglement myCurrentItem;

        /// <summary>
        /// If no payment matches creglementid, reg is null and the first member access throws; the
        /// exception is swallowed and every amount keeps its default of zero.
        /// </summary>
        public creglementaffectresteViewModel(Int32 typeid,long creglementid,Window windd)
        {
            try
            {
                window = windd;
              
                Mytypeid = typeid; Myreglementid = creglementid;
                creglement reg = mycontext.creglements.Where(x => x.creglementid==Myreglementid).FirstOrDefault();
                // Montantnet starts at the unallocated remainder, not the full amount: a payment
                // of 500 with 200 already placed gives Montantnet 300 and Montantglobal 500.
                this.Montantinitial = reg.nonaffecte;
                // The Montantrs setter computes Montantglobal as Montantnet plus Montantrs while
                // Montantnet is still 0; the assignment two lines down replaces that value with
                // reg.montant.
                this.Montantrs = reg.montantrs;
                this.Montantnet = reg.nonaffecte;
                this.Montantglobal = reg.montant;
                this.Myclientid = reg.clientid;
                this.Mydocumentid = reg.documentid;
                // Subscribed before the first fill so every row added to the grid gets its
                // PropertyChanged hook.
                itemsreglement.CollectionChanged += Itemsreglement_CollectionChanged;
                Typereglements = new ObservableCollection<TypereglementObject> { new TypereglementObject(0, Typereglement.Facture), new TypereglementObject(1, Typereglement.Ticket), new TypereglementObject(2, Typereglement.BL), new TypereglementObject(3, Typereglement.Commande), new TypereglementObject(4, Typereglement.Acomptesursolde) };
                // FirstOrDefault yields null for a type id outside 0 to 4; the fill below then
                // throws on SelectedType.typeid and shows the error.
                SelectedType = Typereglements.Where(x => x.typeid == Mytypeid).FirstOrDefault();
                RaisePropertyChanged("SelectedType"); RaisePropertyChanged("Mytypeid");
                // The invoice-type column is shown only for invoices (type 0) and only when
                // mydbinit.typefactureid is positive.
                Showtypefacture = (mydbinit.typefactureid > 0 && SelectedType != null && SelectedType.typeid == 0);
                RaisePropertyChanged("Showtypefacture");
                remplir_gridreglementdet(0);
                ischangetype = true;
                ischangetotal = true;
                ischangetotal = false;
                // Snapshot of the rows as first loaded, taken after the fill.
                foreach (var item in itemsreglement)
                {
                    itemsreglementinit.Add(item);
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Hooks each added row and unhooks each removed row, so edits on any row in the grid reach
        /// NewItem_PropertyChanged.
        /// </summary>
        private void Itemsreglement_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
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
        /// Ticking a row puts its whole remaining balance into montantaffecte; unticking leaves the
        /// amount as it is. The flag is set before the write because that write raises
        /// PropertyChanged again, and the nested call must return at once.
        /// </summary>
        private void NewItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (islockedreglement) { return; }
            var updatedItem = sender as Detailreglements;
            if (updatedItem != null)
            {
                islockedreglement = true;
                if (updatedItem.iselected && e.PropertyName == "iselected")
                {
                    updatedItem.montantaffecte = updatedItem.resteapaye;
                }
            }
            islockedreglement = false;
        }
        /// <summary>
        /// Sums montantaffecte over ticked rows into Montantnet; an error is shown in a message box
        /// and the flag is cleared in every case.
        /// </summary>
        private void calcultotal()
        {
            try
            {
                ischangetotal = true;
                var a = itemsreglement.Where(x=>x.iselected).Sum(x=>x.montantaffecte);
                Montantnet = a;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                ischangetotal = false;
            }
        }
       
        #region REGLEMENTFACTURE
        /// <summary>
        /// Each read builds a new view over the list, so a binding that reads the property again
        /// gets a fresh view.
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
        
        public bool Showtypefacture
        {
            get
            {
                return _Showtypefacture;
            }
            set
            {
                _Showtypefacture = value;
                RaisePropertyChanged("Showtypefacture");
            }
        }
        /// <summary>
        /// Only the invoice-column visibility and the snapshot react here; the grid is reloaded
        /// through Mytypeid, not through this setter.
        /// </summary>
        public TypereglementObject SelectedType
        {
            get
            {
                return selectedType;
            }
            set
            {
                if (selectedType == value)
                    return;
                selectedType = value;
                RaisePropertyChanged("SelectedType");
                if (SelectedType != null && SelectedType.typeid != 0)
                {
                    Showtypefacture = false;
                    RaisePropertyChanged("Showtypefacture");
                }
                else
                {
                    // Invoices, or no type at all, show the column only when
                    // mydbinit.typefactureid is positive.
                    Showtypefacture = (mydbinit.typefactureid > 0);
                    RaisePropertyChanged("Showtypefacture");
                }
                itemsreglementinit.Clear();
            }
        }
        public decimal Acomptesursolde
        {
            get
            {
                return acomptesursolde;
            }
            set
            {
                if (acomptesursolde != value)
                {
                    acomptesursolde = value;
                    RaisePropertyChanged("Acomptesursolde");
                }
            }
        }
        /// <summary>
        /// Two modes. When any row is ticked, each ticked row's typed amount, capped at its
        /// balance, becomes its ceiling and the money fills those rows in grid order. When none is
        /// ticked, every row is cleared and the money fills rows with a balance, oldest first as
        /// loaded. Example: Montantnet 150, balances 100 and 80, none ticked: 100 and 50 are
        /// placed, advance 0. With Montantnet 300 the rows take 100 and 80 and the advance is 120.
        /// </summary>
        [Command]
        public void Affectdocument(object obj)
        {
            try
            {
                decimal montant = Montantnet;
                // A zero or negative amount leaves the rows and Acomptesursolde untouched.
                if (montant <= 0)
                {
                    return;
                }
                // Without the lock, setting iselected to true below would make the handler
                // overwrite each computed amount with the full balance.
                islockedreglement = true;
                decimal montaffectant = montant; decimal montaffecte = 0; decimal myreste = 0;
                if (itemsreglement.Where(x => x.iselected==true).Any())
                {
                    foreach (var item in itemsreglement.Where(x => x.iselected ==true && x.resteapaye>0 ))
                    {
                        // dejapaye is reused as the row's ceiling, replacing the amount already
                        // paid that was loaded from the document.
                        item.dejapaye = item.montantaffecte;
                        if (item.dejapaye > item.resteapaye)
                        {
                            item.dejapaye = item.resteapaye;
                        }
                        item.montantaffecte = 0;
                    }
                    foreach (var item in itemsreglement.Where(x => x.iselected == true && x.resteapaye>0 ))
                    {
                        // What is still to place, capped at the row's ceiling; a row ticked with
                        // amount 0 therefore receives 0.
                        myreste = montaffectant - montaffecte;
                        if (myreste >= item.dejapaye)
                        {
                            myreste = item.dejapaye;
                        }

                        item.montantaffecte = myreste;
                        item.iselected = true;
                        montaffecte += myreste;
                        // Stops as soon as the whole amount is placed; later ticked rows keep the
                        // 0 set in the first loop.
                        if (montaffecte == montaffectant)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    // Clears every row first so rows past the point where the money runs out end
                    // unticked and at 0.
                    foreach (var item in itemsreglement)
                    {
                        item.iselected = false;
                        item.montantaffecte = 0;
                    }
                    foreach (var item in itemsreglement)
                    {
                        if (item.resteapaye > 0)
                        {
                            myreste = montaffectant - montaffecte;
                            if (myreste >= item.resteapaye)
                            {
                                myreste = item.resteapaye;
                            }
                            item.montantaffecte = myreste;
                            item.iselected = true;
                            montaffecte += myreste;
                        }
                        if (montaffecte == montaffectant)
                        {
                            break;
                        }
                    }

                }
                // Whatever could not be placed on a document becomes the advance. Acomptesursolde
                // drops to zero when this run places everything.
                if (montaffecte < montaffectant)
                {
                    Acomptesursolde = montaffectant - montaffecte;
                }
                else
                {
                    Acomptesursolde = 0;
                }

            }

            catch (Exception ex)
            {
               MessageBox.Show(ex.Message);
            }
            finally
            {
                islockedreglement = false;
            }
        }
        /// <summary>
        /// Returns with the window still open when Montantnet is zero or less. When no ticked row
        /// carries an amount and the type is not advance (4), or the placed total is below
        /// Montantnet, Affectdocument runs first to place the rest. Any count of 1 or more leads to
        /// the write below.
        /// </summary>
        [Command]
        public void Save()
        {
            try
            {
                if(Montantnet <= 0)return; 
                var myhow=mycalcul.Count(itemsreglement.Where(x => x.iselected && x.montantaffecte > 0));
                if (myhow == 0 && SelectedType.typeid != 4)
                {
                    Affectdocument(null);
                    myhow = mycalcul.Count(itemsreglement.Where(x => x.iselected && x.montantaffecte > 0));
                }
                else if (itemsreglement.Where(x => x.iselected && x.montantaffecte > 0).Sum(x=>x.montantaffecte) < Montantnet)
                {
                    Affectdocument(null);
                    myhow = mycalcul.Count(itemsreglement.Where(x => x.iselected && x.montantaffecte > 0));
                }
                // Recomputed from the rows themselves and floored at 0, so an overpaying selection
                // leaves no negative advance.
                Acomptesursolde = Math.Max(0, Montantnet - itemsreglement.Where(x => x.iselected && x.montantaffecte > 0).Sum(x => x.montantaffecte));
                // Only changes the count from 1 to 5 when an advance remains; both values lead to
                // the database write.
                if (myhow == 1 && Acomptesursolde>0) { myhow = 5; }
                // When no row carries an amount, as with type 4 whose list is empty, nothing is
                // written and the window still closes.
                if (myhow >= 1)
                {
                    using (var cnt = new departmentContext())
                    {
                        try
                        {
                            cnt.Database.BeginTransaction();
                            // Caps the total written at Montantnet: with Montantnet 150 and rows
                            // holding 100 and 80, the rows are stored as 100 and 50.
                            decimal remain = Montantnet;
                            foreach (var item in itemsreglement.Where(x => x.iselected && x.montantaffecte > 0))
                            {
                                decimal montantaffecte = item.montantaffecte;
                                if (montantaffecte > remain) montantaffecte = remain;
                                remain -= montantaffecte;
                                if (montantaffecte > 0)
                                {
                                    // One allocation row per document, tagged with the current
                                    // type id and the document's id; it is inserted by SaveChanges
                                    // below, inside the same transaction.
                                    cnt.creglementdets.Add(new creglementdet() { clientid = myclientid, creglementid = Myreglementid, typeid = Mytypeid, documentid = item.id, montant = montantaffecte });
                                }
                            }
                            // ExecuteSqlRaw turns the {0} and {1} placeholders into query
                            // parameters. A leftover is stored as the payment's unallocated amount
                            // and written onto its existing advance rows (type 4).
                            if (Acomptesursolde > 0)
                            {
                                string xong = "update  creglements set nonaffecte={0}   where creglementid={1}";
                                cnt.Database.ExecuteSqlRaw(xong, Acomptesursolde, Myreglementid);
                                xong = "update  creglementdets set montant={0} ,documentid=0,typeid=4  where creglementid={1} and typeid=4";
                                cnt.Database.ExecuteSqlRaw(xong, Acomptesursolde, Myreglementid);
                            }
                            else
                            {
                                // With nothing left over, the payment's advance rows are deleted
                                // and its unallocated amount set to 0.
                                string xong = "delete from creglementdets where creglementid={0} and typeid=4";
                                cnt.Database.ExecuteSqlRaw(xong, Myreglementid);
                                xong = "update  creglements set nonaffecte={0}   where creglementid={1}";
                                cnt.Database.ExecuteSqlRaw(xong, Acomptesursolde, Myreglementid);
                            }

                            // The raw SQL above runs first, then SaveChanges inserts the new rows,
                            // and both are committed together.
                            cnt.SaveChanges();
                            cnt.Database.CommitTransaction();
                        }
                        catch (System.Exception)
                        {
                            // Any failure undoes the whole allocation; the exception is passed on,
                            // so the error is shown and the window stays open.
                            cnt.Database.RollbackTransaction();
                            throw;
                        }
                    }
                }
                CloseWindow();
            }
            catch (Exception ex)
            {
                // Reached after a rollback or any earlier failure; the window is not closed.
                DevExpress.Xpf.Core.DXMessageBox.Show(ex.Message);
            }
        }
        public long Myclientid
        {
            get
            {
                return myclientid;
            }
            set
            {
                if (myclientid == value) { return; } myclientid = value; RaisePropertyChanged("Myclientid");
            }
        }
        /// <summary>
        /// Rebuilds the grid from a new context under the lock. Every case takes the client's
        /// documents whose net due, rounded to 3 decimals, is positive, ordered by date and then
        /// number, with remaining balance equal to totalttc minus acompte. Tickets, delivery notes
        /// and orders also need transfere to be false, and orders skip Mydocumentid. Type 4 leaves
        /// the list empty; the early return still runs the finally block that clears the lock.
        /// </summary>
        private void remplir_gridreglementdet(int modeaffcihage)
        {
            try
            {
                mycontext = new departmentContext(); islockedreglement = true; itemsreglement.Clear();
                if (SelectedType.typeid == 4) return;
                switch (SelectedType.typeid)
                {
                    case 0:
                        // Invoice rows go through cfacture.GetfactureInfo and also carry the
                        // invoice-type label and the withholding fields rs and rspaye.
                        foreach (var item in Galvalia.Model.cfacture.GetfactureInfo(mycontext.cfactures.Where(x => Math.Round(x.netapayer, 3) > 0 && x.clientid == Myclientid ).OrderBy(x => x.cfacturedate).ThenBy(x => x.cfacturenumero)))
                        {
                            itemsreglement.Add(new Common.Detailreglements() { id = item.cfactureid, numero = item.cfacturenumero, libelle = item.typefacture.libelle, date = item.cfacturedate, totalttc = item.totalttc, rs = item.totalrs, rspaye=item.rspaye , dejapaye = item.acompte, resteapaye = item.totalttc - item.acompte, montantaffecte = 0 });
                        }
                        break;
                    case 1:
                        foreach (var item in mycontext.ctickets.Where(x => Math.Round(x.netapayer, 3) > 0 && x.clientid == Myclientid && x.transfere == false).OrderBy(x => x.cticketdate).ThenBy(x => x.cticketnumero))
                        {
                            itemsreglement.Add(new Common.Detailreglements() { id = item.cticketid, numero = item.cticketnumero, date = item.cticketdate, totalttc = item.totalttc, dejapaye = item.acompte, resteapaye = item.totalttc - item.acompte, montantaffecte = 0 });
                        }
                        break;
                    case 2:
                        foreach (var item in mycontext.cbls.Where(x => Math.Round(x.netapayer, 3) > 0 && x.clientid == Myclientid && x.transfere == false).OrderBy(x => x.cbldate).ThenBy(x => x.cbldate))
                        {
                            itemsreglement.Add(new Common.Detailreglements() { id = item.cblid, numero = item.cblnumero, date = item.cbldate, totalttc = item.totalttc, dejapaye = item.acompte, resteapaye = item.totalttc - item.acompte, montantaffecte = 0 });
                        }
                        break;
                    case 3:
                        foreach (var item in mycontext.ccommandes.Where(x => Math.Round(x.netapayer, 3) > 0 && x.clientid == Myclientid && x.ccommandeid != Mydocumentid && x.transfere == false).OrderBy(x => x.ccommandedate).ThenBy(x => x.ccommandenumero))
                        {
                            itemsreglement.Add(new Common.Detailreglements() { id = item.ccommandeid, numero = item.ccommandenumero, date = item.ccommandedate, totalttc = item.totalttc, dejapaye = item.acompte, resteapaye = item.totalttc - item.acompte, montantaffecte = 0 });
                        }
                        break;

                }
                return;
               
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                islockedreglement = false;
            }
        }
        /// <summary>
        /// After construction, a new type id clears Mydocumentid and reloads the grid; the reload
        /// switches on SelectedType.typeid, not on this value.
        /// </summary>
        public int Mytypeid
        {
            get
            {
                return _Mytypeid;
            }
            set
            {
                if (_Mytypeid == value)
                    return;
                _Mytypeid = value;
                RaisePropertyChanged("Mytypeid");
                if (ischangetype)
                {
                    Mydocumentid = 0;
                    Afficherdocument(1);
                }              
            }
        }
        /// <summary>
        /// Reloads the rows for the current SelectedType and shows any error in a message box.
        /// </summary>
        [Command]
        public void Afficherdocument(object obj)
        {
            try
            {
                remplir_gridreglementdet(1);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// The view passes its grid here; Remplirproduct and Myvalide read it, and an argument that
        /// is not an SfDataGrid leaves mygrid null.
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
        /// Raises the change for Listeproduits and refreshes the grid view and its filter; with no
        /// grid stored yet the call throws and the message is shown.
        /// </summary>
        [Command]
        public void Remplirproduct()
        {
            try
            {
                mygrid.View.Records.Select(recordentry => recordentry.Data).Select(x => x as creglement).ToList();
                RaisePropertyChanged("Listeproduits");
                mygrid.View.Refresh();
                mygrid.View.RefreshFilter();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #region PROPRITES

        public decimal Montantglobal
        {
            get
            {
                return montantglobal;
            }
            set
            {
                if (montantglobal != value)
                {
                    montantglobal = value;
                    RaisePropertyChanged("Montantglobal");
                }
            }
        }
        /// <summary>
        /// Montantglobal is recomputed as Montantnet plus the new Montantrs, for example 300 and 20
        /// give 320.
        /// </summary>
        public decimal Montantrs
        {
            get
            {
                return montantrs;
            }
            set
            {
                if (montantrs != value)
                {
                    montantrs = value;
                    RaisePropertyChanged("Montantrs");
                    Montantglobal = Montantnet + Montantrs; RaisePropertyChanged("Montantglobal");
                }
            }
        }
       
        /// <summary>
        /// Plain auto-property with no change notification; the constructor sets it to the
        /// payment's unallocated amount.
        /// </summary>
        public decimal Montantinitial { get; set; }
        /// <summary>
        /// The amount Affectdocument distributes and Save caps the written rows at.
        /// </summary>
        public decimal Montantnet
        {
            get
            {
                return montantnet;
            }
            set
            {
                if (montantnet != value)
                {
                    montantnet = value;
                    RaisePropertyChanged("Montantnet");
                }
            }
        }
        public ObservableCollection<creglement> Selected { get; set; }

        public virtual DateTime? datedebut { get; set; }
        public virtual DateTime? datefin { get; set; }
        [Command]
        public void Filtrer(object obj)
        {
            try
            {
                remplir_griddet();
            }
            catch (Exception)
            {
            }
        }
        #endregion
        #region bareregionDsxDataGrid3

        public ObservableCollection<object> Selectedreglements {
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
        /// An argument of "0" collects the grid's selected rows; anything else takes every record
        /// in the grid's current view, after sorting and filtering. If the parent view model is a
        /// bordereauViewModel, its Remplirbord receives Myprodselects; all errors are swallowed.
        /// </summary>
        [Command]
        public void Myvalide(object obj)
        {
            try
            {
                ObservableCollection<creglement> creglements = new ObservableCollection<creglement>();

                if (obj != null && obj.ToString() == "0")
                {
                    if (mygrid != null)
                    {
                        var mycollec = mygrid.SelectedItems;
                        if (mycollec != null)
                        {
                            foreach (var item in mycollec)
                            {
                                creglements.Add(item as creglement);
                            }
                        }
                    }
                }
                else
                {
                    creglements = new ObservableCollection<creglement>(mygrid.View.Records.Select(recordentry => recordentry.Data).Select(x => x as creglement).ToList());
                }
                var vmodel = (this.ParentViewModel as bordereauViewModel);
                if(vmodel != null)
                {
                    using (var cnt = new departmentContext())
                    {
                        try
                        {
                            cnt.SaveChanges();
                        }
                        catch (Exception){ }
                    }
                    vmodel .Remplirbord(_Myprodselects);
                }


            }
            catch (Exception)
            {
            }
        }
        [Command]
        public void MyClose(object obj)
        {

        }
        /// <summary>
        /// The try block only wraps the return of the field, so the getter returns the field.
        /// </summary>
        public ObservableCollection<creglement> Myprodselects
        {
            get
            {
                try
                {
                    return _Myprodselects;
                }
                catch (Exception)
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
        public ObservableCollection<creglement> Listeproduits
        {
            get
            {
                try
                {
                    return _Listeproduits;
                }
                catch (Exception)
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
       
        public creglement MyCurrentItem
        {
            get { return myCurrentItem; }
            set
            {
                if (myCurrentItem == value)
                    return;
                myCurrentItem = value;
                RaisePropertyChanged("MyCurrentItem");
            }
        }
        /// <summary>
        /// Returns at once on null; no other input changes any state.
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
            catch (Exception)
            {
            }
        }

        #endregion
    }
}
