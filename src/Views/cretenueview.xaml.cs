/*
 * A window for a client's withholding-tax record (cretenue) tied to a payment (creglement), which
 * spreads that record's amount across the client's invoices whose withholding is not fully paid.
 * The constructor fills the rate, gross and withheld editors, either from the existing record or
 * derived from the payment's net amount. It then loads two grids: the allocation lines already
 * saved for the record, and the client's open invoices. The add and delete buttons each write or
 * remove one allocation line in a short-lived context. Save creates the record, or updates the
 * payment's rate, then spreads the unallocated amount in one transaction. After each of these
 * actions both grids are reloaded.
 */
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using Galvalia.Common;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using EntityState = Microsoft.EntityFrameworkCore.EntityState;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour cretenueView.xaml
    /// </summary>
    public partial class cretenueView : Window, INotifyPropertyChanged
    {
        departmentContext _context;
        /// <summary>
        /// Created on first use and kept for the window's lifetime; only the grid-loading methods
        /// read through it, while every button handler opens and disposes its own context for
        /// writes.
        /// </summary>
        protected departmentContext mycontext
        {
            get { return _context ?? (_context = new departmentContext()); }
            set
            {
                _context = value;
                RaisePropertyChanged(nameof(mycontext));
            }
        }

        /// <summary>
        /// Backing field for Myclientid, which filters the invoice query and is copied onto every
        /// new record and allocation line.
        /// </summary>
        long myclientid;
        bool firstin;
        int mytypeid;
        /// <summary>
        /// Checked by the amount and rate editor handlers; while true they skip recomputing the
        /// withheld amount.
        /// </summary>
        bool currentcalc;
        private ObservableCollection<detcretenue> _Listedets;
        private ObservableCollection<Detailreglements> _Listedet2s;
        /// <summary>
        /// The payment passed by the caller; its client, rate, withheld amount and ids feed every
        /// calculation and new row.
        /// </summary>
        creglement Myentity { get; set; }
        /// <summary>
        /// The withholding record; null until save creates one, after which save, add and delete
        /// all work against its cretenueid.
        /// </summary>
        cretenue Myrsentity { get; set; }
        public cretenueView(cretenue _Myrsentity, creglement _Myentity)
        {
            try
            {
    this.InitializeComponent();
            Myrsentity = _Myrsentity;
            Myentity = _Myentity;
            if (Myrsentity != null)
            {
                txtmontant.Value = Myrsentity.montantbrut;
                txttaux.Value = Myrsentity.tauxrs;
                // The rate shown is the payment's own rate when positive, otherwise the company
                // default from mydbinit.mysociete, replacing the value set just above.
                txttaux.Value = (Myentity.tauxrs > 0 ? Myentity.tauxrs : mydbinit.mysociete.tauxrs);
                txtretenue.Value = Myrsentity.montant;
            }
            else
            {

                // Gross is rebuilt from the net: with a net of 950 and a rate of 5, gross is 950 /
                // 0.95 = 1000 and withheld is 1000 × 5 / 100 = 50.
                decimal tauxrs = (Myentity.tauxrs > 0 ? Myentity.tauxrs : mydbinit.mysociete.tauxrs);
                txttaux.Value = tauxrs;
                txtmontant.Value = Myentity.montantnet / (1 - (txttaux.Value / 100));
                txtretenue.Value = (txtmontant.Value * txttaux.Value) / 100;
            }

            // Binding to the window itself lets the XAML grids follow Listedets and Listedet2s,
            // which raise PropertyChanged when they are replaced.
            this.DataContext = this;
            // The client id must be set before remplir_gridreglementdet runs below, since the
            // invoice query filters on it.
            Myclientid = Myentity.clientid;
            Myentity = _Myentity;
            if (Myentity != null)
            {
                Myid = Myentity.creglementid;
                Mymultipleid = Myentity.multipleid;
            }

            // Sized to 70% of the primary screen in each direction.
            this.Height = System.Windows.SystemParameters.PrimaryScreenHeight * 0.70;
            this.Width = System.Windows.SystemParameters.PrimaryScreenWidth * 0.70;
            // Loads the saved allocation lines first, then the client's invoices still open for
            // withholding.
            rempliraffectation();
            remplir_gridreglementdet();
            }
            catch (Exception)
            {
            }
        }

       

        #region Célibattaires
        public long Myclientid
        {
            get { return myclientid; }
            set
            {
                if (myclientid == value) return;
                myclientid = value;
                RaisePropertyChanged(nameof(Myclientid));
            }
        }
        /// <summary>
        /// A changed value sets firstin and reloads the invoice grid; setting the same value
        /// returns at once.
        /// </summary>
        public int Mytypeid
        {
            get { return mytypeid; }
            set
            {
                if (mytypeid == value)
                    return;
                if (mytypeid != value)
                {
                    firstin = true;

                }
                else
                {
                    firstin = false;
                }
                mytypeid = value;
                RaisePropertyChanged(nameof(Mytypeid));
                Mytypeid = Mytypeid;
                remplir_gridreglementdet();
            }
        }

        public ObservableCollection<detcretenue> Listedets
        {
            get { return _Listedets; }
            set
            {
                if (_Listedets == value)
                    return;
                _Listedets = value;
                RaisePropertyChanged(nameof(Listedets));
            }
        }
        public ObservableCollection<Detailreglements> Listedet2s
        {
            get { return _Listedet2s; }
            set
            {
                if (_Listedet2s == value)
                    return;
                _Listedet2s = value;
                RaisePropertyChanged(nameof(Listedet2s));
            }
        }
        #endregion


        /// <summary>
        /// Reads the allocation lines of the current record without tracking and shapes them
        /// through detcretenue.GetInfo; any exception is dropped and Listedets keeps its previous
        /// contents.
        /// </summary>
        void rempliraffectation()
        {
            try
            {
                Listedets = new ObservableCollection<detcretenue>(detcretenue.GetInfo(mycontext.detcretenues
                    .AsNoTracking()
                .Where(x => x.cretenueid == Myrsentity.cretenueid)));

            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Lists the client's invoices with withholding still owed, comparing both sides rounded to
        /// 3 decimals: an rspaye of 14.9996 against a totalrs of 15 rounds to equal values and
        /// drops the invoice. The oldest invoices come first, by date then number, which matches
        /// the order save uses.
        /// </summary>
        public void remplir_gridreglementdet()
        {
            try
            {
                string typedossier = "";
                Listedet2s = new ObservableCollection<Detailreglements>();
                foreach (var item in cfacture.GetfactureInfo(mycontext.cfactures
           .Where(x => x.clientid == Myclientid && x.totalrs > 0
               && Math.Round(x.rspaye, 3) < Math.Round(x.totalrs, 3))
           .OrderBy(x => x.cfacturedate)
           .ThenBy(x => x.cfacturenumero)))
                {
                    // An invoice with no type gets an empty label rather than carrying over the
                    // previous invoice's label.
                    if (item.typefacture != null)
                        typedossier = item.typefacture.libelle;
                    else
                        typedossier = "";
                    // resteapaye is the invoice total minus its down payment, and montantaffecte
                    // always starts at 0.
                    Listedet2s.Add(new () { id = item.cfactureid, 
                        numero = item.cfacturenumero,
                        libelle = typedossier,
                        date = item.cfacturedate, 
                        totalttc = item.totalttc, 
                        rs = item.totalrs, 
                        rspaye = item.rspaye, 
                        dejapaye = item.acompte,
                        resteapaye = item.totalttc - item.acompte,
                        
                        montantaffecte = 0 });
                }
            }
            catch (Exception ex)
            {
                // Unlike the other handlers, this method reports its errors to the user.
                MessageBox.Show(ex.Message);
            }
        }
        public DateTime Mydate
        {
            get;
            set;
        }
 
        #region implement & PropertyChanged
        public long Mymultipleid
        {
            get;
            set;
        }
        public event PropertyChangedEventHandler PropertyChanged;
        void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public long Myid { get; set; }

        private long? _Myreglementid;

        public long? Myreglementid
        {
            get { return _Myreglementid; }
            set
            {
                if (_Myreglementid == value)
                    return;
                _Myreglementid = value;
                RaisePropertyChanged(nameof(Myreglementid));
            }
        }

        #endregion implement INotifyPropertyChanged
        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// Removes the saved allocation line of the current record for the selected invoice. It
        /// matches on record id and invoice id, deletes only the first match, then reloads both
        /// grids.
        /// </summary>
        private void btdelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (griddet1.CurrentItem == null)
                    return;
                var currentitem = griddet1.CurrentItem as detcretenue;
              
                using (departmentContext ctx = new departmentContext())
                {
                    var ret = ctx.detcretenues.Where(x => x.cretenueid == Myrsentity.cretenueid && x.cfactureid == currentitem.cfactureid).FirstOrDefault();
                    if (ret != null)
                    {
                        ctx.detcretenues.Remove(ret);
                        ctx.SaveChanges();
                    }

                }
                rempliraffectation();
                remplir_gridreglementdet();
            }
            catch (Exception)
            {
            }
        }

        public decimal Mymontant { get; set; }
        public decimal Mymontantnonaffecte { get; set; }


        public decimal Mymontantaffecte { get; set; }

        /// <summary>
        /// Allocates part of the withheld amount to the invoice selected in the open-invoice grid,
        /// in one insert.
        /// </summary>
        private void btadd_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                try
                {
                    // The rate must be positive because the gross amount below divides by it.
                    if (txttaux.Value <= 0)
                    {
                        DXMessageBox.Show("Taux retenue non Valide");
                        return;
                    }


                    if (griddet2.CurrentItem == null)
                        return;
                    var currentitem = griddet2.CurrentItem as Detailreglements;
                    var Totalmontant = Listedets.Sum(x => x.montant);
                    // This is what is left to allocate: with 50 withheld and 30 already allocated,
                    // 20 remains; at 0 or less nothing is added.
                    decimal Mnt = txtretenue.Value - Totalmontant;
                    if (Mnt <= 0) return;
                    // The line is capped at the smaller of the invoice's unpaid withholding and
                    // the remainder: an invoice owing 15 takes 15, one owing 25 takes 20.
                    var restapayer = currentitem.rs - currentitem.rspaye;

                    if (restapayer > Mnt)
                        restapayer = Mnt;

                    using (departmentContext ctx = new departmentContext())
                    {
                      
                        // Gross is rebuilt from the allocated amount, so 15 at a rate of 5 gives
                        // 15 / 0.05 = 300.
                        var _Myretenue = new detcretenue()
                        {
                            clientid = Myclientid,
                            cretenueid = Myrsentity.cretenueid,
                            cfactureid = currentitem.id,
                            montant =  restapayer,
                            tauxrs = txttaux.Value,
                            montantbrut = restapayer / (txttaux.Value / 100),
                            statusreglementid = Myrsentity.statusreglementid,
                            creglementid = Myrsentity.creglementid,
                        };
                        ctx.detcretenues.Add(_Myretenue);
                        ctx.SaveChanges();
                        

                    }
                    rempliraffectation();
                    remplir_gridreglementdet();
               }
                catch (Exception)
                {

                }
            }
            catch (Exception)
            {
            }
        }
       
        /// <summary>
        /// Creates or updates the withholding record and automatically spreads its unallocated
        /// amount over open invoices.
        /// </summary>
        private void btsave_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
               

                if (txttaux.Value <= 0)
                {
                    DXMessageBox.Show("Taux retenue non Valide");
                    return;
                }

                using (departmentContext ctx = new departmentContext())
                {
                    try
                    {
                        // The record insert, the rate update and the allocation lines commit
                        // together or are all rolled back.
                        ctx.Database.BeginTransaction();
                        // When the payment withholds nothing, no rows change and the empty
                        // transaction is committed.
                        if (Myentity.montantrs > 0)
                        {
                            decimal montantrs = Myentity.montantrs; ;
                            // Since txttaux was checked positive above, the editor's rate is the
                            // one used here; the fallbacks apply only otherwise.
                            var tauxrs = (txttaux.Value > 0 ? txttaux.Value : (Myentity.tauxrs > 0 ? Myentity.tauxrs : mydbinit.mysociete.tauxrs));
                            // With 50 withheld at a rate of 5, gross is 50 / 0.05 = 1000.
                            decimal montantbrut = tauxrs > 0 ? (Myentity.montantrs / (tauxrs / 100)) : 0;

                            if (Myrsentity==null)
                            {
                                var _Myretenue = new cretenue()
                                {
                                    clientid = Myclientid,
                                    agencebid = (Myentity.agencebid),
                                    date = Myentity.date,
                                    montantbrut = montantbrut,
                                    tauxrs = tauxrs,
                                    montant = Myentity.montantrs,
                                    creglementid = Myentity.creglementid,
                                    multipleid = Mymultipleid,
                                    statusreglementid = Myentity.statusreglementid,
                                };
                                

                                ctx.cretenues.Add(_Myretenue);
                                // Saved at once so the new record's cretenueid exists before the
                                // allocation lines below reference it.
                                ctx.SaveChanges();
                                // Later adds, deletes and grid reloads now target the new record.
                                Myrsentity = _Myretenue;

                            }
                            else
                            {
                                // For an existing record, only the payment row matching the
                                // payment id and client receives the new rate; marking it Modified
                                // writes all of its columns.
                                var _Myretenue = ctx.creglements
                                    .Where(x => x.creglementid == Myentity.creglementid && x.clientid == Myclientid)
                                    .FirstOrDefault();
                                if (_Myretenue != null)
                                {
                                    _Myretenue.tauxrs = tauxrs;
                                    ctx.creglements.Attach(_Myretenue);
                                    ctx.Entry(_Myretenue).State = EntityState.Modified;
                                    ctx.SaveChanges();

                                }
                                // Only the part not yet allocated is spread: 50 withheld with 30
                                // already on lines leaves 20.
                                var Mymontantretenue = ctx.detcretenues.Where(x => x.cretenueid == Myrsentity.cretenueid).Sum(x => x.montant);
                                if (Mymontantretenue > 0)
                                {
                                    montantrs = montantrs - Mymontantretenue;
                                }
                            }
                            decimal mt;
                            // Remainders of 0.010 or less are treated as zero, so rounding
                            // leftovers never create tiny lines.
                            if (montantrs > 0.010M)
                            {
                                // Oldest open invoices with a net amount still due get the amount
                                // first, each taking up to its unpaid withholding until the
                                // remainder drops to 0.010 or less.
                                foreach (var item in ctx.cfactures
                        .Where(x => x.clientid == Myclientid && x.totalrs > 0 && x.netapayer > 0.010M &&
                            Math.Round(x.rspaye, 3) < Math.Round(x.totalrs, 3))
                        .OrderBy(x => x.cfacturedate)
                        .ThenBy(x => x.cfacturenumero)
                       .ToList())
                                {
                                    // Each invoice receives up to its totalrs minus rspaye.
                                    if (item.totalrs - item.rspaye <= montantrs) mt = item.totalrs - item.rspaye; else mt = montantrs;

                                    // Here montantbrut takes the invoice's total including tax,
                                    // whereas the add button derives it from the rate.
                                    var _Myretenue = new detcretenue()
                                    {
                                        cretenueid = Myrsentity.cretenueid,
                                        clientid = Myclientid,
                                        montantbrut = item.totalttc,
                                        tauxrs = tauxrs,
                                        montant = mt,
                                        cfactureid = item.cfactureid,
                                        statusreglementid = Myrsentity.statusreglementid,
                                        creglementid = Myrsentity.creglementid,
                                    };
                                    ctx.detcretenues.Add(_Myretenue);
                                    // With 20 left and invoices owing 15 then 10, the first gets
                                    // 15 and the second 5; the remainder reaches 0 and the loop
                                    // stops.
                                    montantrs -= mt;
                                    if (montantrs <= 0.010M) break;
                                }
                                // All allocation lines from the loop are written in a single save.
                                ctx.SaveChanges();

                            }
                           
                        }
                      ctx.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        // The rollback is reported; the grids below are still reloaded, showing the
                        // unchanged state.
                        ctx.Database.RollbackTransaction();
                        DXMessageBox.Show(ex.Message);
                    }
                }
                // Runs after both commit and rollback, so the grids show what the database now
                // holds.
                rempliraffectation();
                remplir_gridreglementdet();

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Keeps withheld equal to gross × rate / 100, e.g. 1000 × 5 / 100 = 50; txtretenue's own
        /// handler is empty, so this does not cascade.
        /// </summary>
        private void txtmontant_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                if (currentcalc) return;
                txtretenue.Value =
                    (txtmontant.Value * txttaux.Value) / 100;
               

                currentcalc = false;


            }
            catch (Exception)
            {
                currentcalc = false;

            }
        }

        /// <summary>
        /// Applies the same formula when the rate changes, using the current gross amount.
        /// </summary>
        private void txttaux_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                if (currentcalc) return;
                txtretenue.Value =
                    (txtmontant.Value * txttaux.Value) / 100;


                currentcalc = false;


            }
            catch (Exception)
            {
                currentcalc = false;

            }
        }

        private void txtretenue_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {

        }
    }
}
