/*
 * Handles withholding on a supplier payment. The window shows the rate, the gross amount and the
 * withheld amount, and it lists the withholding already assigned to documents of a fretenue
 * record. It also lists the supplier's invoices and credit notes whose withholding is not fully
 * paid. The constructor fills the fields from an existing fretenue or, when none is given, derives
 * them from the freglement, and then loads both grids. Add assigns part of the record's withheld
 * amount to the selected document, and delete removes an assignment. Save creates the record if
 * needed and spreads the remainder over open invoices inside one transaction. Each write uses its
 * own short-lived departmentContext, and both grids are then reloaded from the database.
 */
using DevExpress.Xpf.Core;
using Galvalia.Common;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{
    public partial class fretenueView : Window, INotifyPropertyChanged
    {
        private departmentContext _context;
        /// <summary>
        /// Created on first read and kept for the window's lifetime; only the two grid loaders
        /// query through it.
        /// </summary>
        protected departmentContext mycontext { get { return _context ?? (_context = new departmentContext()); } set { _context = value; RaisePropertyChanged("mycontext"); } }
        private long myfournisseurid;
        /// <summary>
        /// Equal values are ignored so no notification fires; the supplier id filters the
        /// open-document query and is stored on every new assignment or record.
        /// </summary>
        public long Myfournisseurid { get { return myfournisseurid; } set { if (myfournisseurid == value) return; myfournisseurid = value; RaisePropertyChanged("Myfournisseurid"); } }
        bool firstin;
        int mytypeid;
        public int Mytypeid
        {
            get => mytypeid;
            set
            {
                if (mytypeid == value)
                    return;
                else
                if (mytypeid != value)
                    firstin = true;
                else firstin = false;

                mytypeid = value;
                RaisePropertyChanged("Mytypeid");
                Mytypeid = Mytypeid;
                remplir_gridreglementdet();
            }
        }
        /// <summary>
        /// The freglement passed in; its supplier, withholding amount and rate drive the defaults
        /// and the save.
        /// </summary>
        freglement Myentity { get; set; }
        /// <summary>
        /// The fretenue being edited; it is null for a new one until save adds the record and
        /// replaces this with the added entity.
        /// </summary>
        fretenue Myrsentity { get; set; }

        public fretenueView(fretenue _Myrsentity,freglement _Myentity)
        {
            try
            {
                InitializeComponent();
                Myrsentity = _Myrsentity;
                Myentity = _Myentity;
                if (Myrsentity != null)
                {
                    txtmontant.Value = Myrsentity.montantbrut;
                    txttaux.Value = Myrsentity.tauxrs;
                    // This replaces the value set just above: the displayed rate is the
                    // freglement's rate when positive, otherwise the company rate from mydbinit.
                    txttaux.Value = Myentity.tauxrs > 0 ? Myentity.tauxrs : mydbinit.mysociete.tauxrs;
                    txtretenue.Value = Myrsentity.montant;
                }
                else
                {
                    var _tauxrs = _Myentity.tauxrs > 0 ? _Myentity.tauxrs : mydbinit.mysociete.tauxrs;
                    txttaux.Value = _tauxrs;
                    // The gross is derived from the net so that gross minus withholding equals
                    // net: a net of 990 at 1% gives 990 / 0.99 = 1000, and the next line then
                    // gives 1000 * 1 / 100 = 10 withheld.
                    txtmontant.Value = Myentity.montantnet/(1- txttaux.Value/100);
                    txtretenue.Value = txtmontant.Value * txttaux.Value / 100;
                }
                // XAML bindings resolve against the window's own properties, such as Listedets and
                // Listedet2s.
                DataContext = this;
                Myfournisseurid = Myentity.fournisseurid;
                Myentity = _Myentity;
                if (Myentity != null)
                {
                    // Mymultipleid is copied onto a new fretenue when save creates one.
                    Myid = Myentity.freglementid;
                    Mymultipleid = Myentity.multipleid;
                }

                // The window is sized to 70% of the primary screen in each direction.
                Height = SystemParameters.PrimaryScreenHeight * .7;
                Width = SystemParameters.PrimaryScreenWidth * .7;


                // Both grids load only after the supplier id is set, because the open-document
                // query filters on it.
                rempliraffectation();
                remplir_gridreglementdet();
            }
            catch (Exception ex)
            {
            }
        }
        ObservableCollection<detfretenue> _Listedets;
        public ObservableCollection<detfretenue> Listedets { get => _Listedets; set { if (_Listedets == value) return; _Listedets = value; RaisePropertyChanged("Listedets"); } }
        /// <summary>
        /// Loads the record's assignment lines into a new collection without change tracking, so
        /// each reload reflects the database rather than cached entities.
        /// </summary>
        private void rempliraffectation()
        {
            try
            {
                Listedets = new(detfretenue.GetInfo(mycontext.detfretenues.AsNoTracking().Where(x => x.fretenueid == Myrsentity.fretenueid)));
            }
            catch (Exception ex)
            {
            }
        }

        ObservableCollection<Detailreglements> _Listedet2s;
        public ObservableCollection<Detailreglements> Listedet2s { get => _Listedet2s; set { if (_Listedet2s == value) return; _Listedet2s = value; RaisePropertyChanged("Listedet2s"); } }

        /// <summary>
        /// Rebuilds the list of the supplier's invoices and credit notes that still carry unpaid
        /// withholding, invoices first, each group ordered by date and then number.
        /// </summary>
        public void remplir_gridreglementdet()
        {
            try
            {
                var libelle = "";
                // A fresh collection replaces the bound one before filling; because
                // ObservableCollection raises a change for each Add, the grid updates as rows
                // arrive.
                Listedet2s = new();
                // Rounding both sides to three decimals treats sub-thousandth gaps as settled: a
                // totalrs of 12.3454 and an rspaye of 12.3451 both round to 12.345, so that
                // invoice is left out.
                foreach (ffacture er in ffacture.GetfactureInfo(mycontext.ffactures.Where(x => x.fournisseurid == Myfournisseurid && x.totalrs > 0 && Math.Round(x.rspaye, 3) < Math.Round(x.totalrs, 3))).OrderBy(x => x.ffacturedate).ThenBy(x => x.ffacturenumero))
                {
                    if (er.typefacture != null)
                        libelle = er.typefacture.libelle;
                    else
                        libelle = "";
                    // resteapaye is what remains of the TTC total after the advance, and
                    // montantaffecte starts at zero for every row.
                    Listedet2s.Add(new Detailreglements
                    {
                        id = er.ffactureid,
                        typelib = "F",
                        numero = er.ffacturenumero,
                        libelle = libelle,
                        date = er.ffacturedate,
                        totalttc = er.totalttc,
                        rs= er.totalrs,
                        rspaye = er.rspaye,
                        dejapaye = er.acompte,
                        resteapaye = er.totalttc - er.acompte,
                        montantaffecte = 0,
                    });
                }

                // Credit notes use the same filter and get the type "AV" with an empty label;
                // btadd reads this type to decide which id column receives the row's id.
                foreach (favoir er in favoir.GetfactureInfo(mycontext.favoirs.Where(x => x.fournisseurid == Myfournisseurid && x.totalrs > 0 && Math.Round(x.rspaye, 3) < Math.Round(x.totalrs, 3))).OrderBy(x => x.favoirdate).ThenBy(x => x.favoirnumero))
                {
                    libelle = "";
                    Listedet2s.Add(new Detailreglements
                    {
                        id = er.favoirid,
                        typelib = "AV",
                        numero = er.favoirnumero,
                        libelle = libelle ,
                        date = er.favoirdate,
                        totalttc = er.totalttc,
                        rs = er.totalrs,
                        rspaye = er.rspaye,
                        dejapaye = er.acompte,
                        resteapaye = er.totalttc - er.acompte,
                        montantaffecte = 0,
                    });
                }
            }
            catch (Exception ex)
            {
                // Unlike the other handlers, a load failure here is shown to the user.
                MessageBox.Show(ex.Message);
            }

        }
        public DateTime Mydate { get; set; }
        public long Mymultipleid { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The event is raised only when a handler is attached.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {

            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public long Myid { get; set; }
        long? _Myreglementid;
        public long? Myreglementid { get => _Myreglementid; set { if (_Myreglementid == value) return; _Myreglementid = value; RaisePropertyChanged("Myreglementid"); } }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Removes the selected assignment line through a separate context and then reloads both
        /// grids from the database.
        /// </summary>
        private void btdelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Nothing happens when no row is selected.
                if (griddet1.CurrentItem == null) return;
                var currentitem = griddet1.CurrentItem as detfretenue;
                using (departmentContext context = new())
                {
                    // Assignments are matched by record and invoice or credit-note id, so only the
                    // first line for that document is removed if there are duplicates.
                    var myentext = context.detfretenues.Where(x => x.fretenueid == Myrsentity.fretenueid && x.ffactureid == currentitem.ffactureid && x.favoirid == currentitem.favoirid).FirstOrDefault();
                    if (myentext != null)
                    {
                        context.detfretenues.Remove(myentext);
                        context.SaveChanges();
                    }
                }
                rempliraffectation();
                remplir_gridreglementdet();
            }
            catch (Exception ex)
            {
            }
        }

       
        public decimal Mymontant { get; set; }
        public decimal Mymontantnonaffecte { get; set; }
        public decimal Mymontantaffecte { get; set; }
        private void btadd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A positive rate is required; it also keeps the gross computation below from
                // dividing by zero.
                if (txttaux.Value <= 0)
                {
                    DXMessageBox.Show("Taux retenue non Valide");
                    return;
                }
                if (griddet2.CurrentItem == null) return;
                var currentitem = griddet2.CurrentItem as Detailreglements;
                decimal printsum;
                printsum = Listedets.Sum(x => x.montant);
                decimal ST1, ST2;
                // The amount still free on the record is its withheld total minus what is already
                // assigned. For example, a withheld total of 50 with 30 assigned leaves 20.
                ST2 = txtretenue.Value - printsum;
                // Stops when the record's withholding is already fully assigned.
                if (ST2 <= 0) return;
                ST1 = (currentitem.rs - currentitem.rspaye);
                // The document takes its unpaid withholding capped by the free amount: rs 25 with
                // rspaye 0 would take 25, but with 20 free it takes 20. At 1%, the stored gross is
                // then 20 / 0.01 = 2000.
                if (ST1 > ST2) ST1 = ST2;
                using (departmentContext context = new())
                {
                    // The id is read from the chosen row and stored as an invoice id for an "F"
                    // row or as a credit-note id for an "AV" row.
                    context.detfretenues.Add(new detfretenue
                    {
                        fournisseurid = Myfournisseurid,
                        fretenueid = Myrsentity.fretenueid,
                        ffactureid = currentitem.typelib == "AV" ? null : currentitem.id,
                        favoirid = currentitem.typelib == "AV" ? currentitem.id : null,
                        montant = ST1,
                        tauxrs = txttaux.Value,
                        montantbrut = ST1 / (txttaux.Value / 100),
                        statusreglementid= Myrsentity.statusreglementid,
                        freglementid= Myrsentity.freglementid
                    });
                    context.SaveChanges();
                }
                // Both grids are reloaded so the new line and the document's remaining withholding
                // come from the database.
                rempliraffectation();
                remplir_gridreglementdet();
            }
            catch (Exception ex)
            {
            }
        }

        private void btsave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (txttaux.Value <= 0)
                {
                    DXMessageBox.Show("Taux retenue non Valide");
                    return;
                }
                using (departmentContext context = new())
                {
                    try
                    {
                        // Creating the record, updating the payment rate and spreading over
                        // invoices all commit together or roll back together; a failure inside is
                        // reported after the rollback and the grids are refreshed from the
                        // database anyway.
                        context.Database.BeginTransaction();
                        // When the freglement has no withholding amount, nothing is written and
                        // the empty transaction is committed.
                        if (Myentity.montantrs > 0)
                        {
                            var remain_rs = Myentity.montantrs;
                            // The rate from the field, already checked positive above, is used;
                            // the freglement rate and then the company rate are fallbacks.
                            var remain_tauxt = txttaux.Value > 0 ? txttaux.Value : Myentity.tauxrs > 0 ? Myentity.tauxrs : mydbinit.mysociete.tauxrs;
                            // A new record takes the freglement's full withholding as its amount
                            // and derives the gross from it: 15 at 1.5% gives 15 / 0.015 = 1000.
                            if (Myrsentity == null)
                            {
                                var fretenueid= context.fretenues.Add(new fretenue
                                {
                                    fournisseurid = Myfournisseurid,
                                    agencebid = Myentity.agencebid,
                                    date = Myentity.date,
                                    montantbrut = remain_tauxt > 0 ? Myentity.montantrs / (remain_tauxt / 100) : 0,
                                    tauxrs = remain_tauxt,
                                    montant = Myentity.montantrs,
                                    freglementid = Myentity.freglementid,
                                    multipleid = Mymultipleid,
                                });
                                // Saved at once so the record exists inside the transaction, and
                                // its entity, now Myrsentity, supplies the id used by the lines
                                // below.
                                context.SaveChanges();
                                Myrsentity = fretenueid.Entity;
                            }
                            else
                            {
                                // For an existing record, the freglement's stored rate is set to
                                // the rate used here.
                                var myreg = context.freglements.Where(x => x.freglementid == Myentity.freglementid && x.fournisseurid == Myfournisseurid).FirstOrDefault();
                                if (myreg != null)
                                {
                                    myreg.tauxrs = remain_tauxt;
                                    context.freglements.Attach(myreg);
                                    context.Entry(myreg).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                    context.SaveChanges();
                                }
                                // Amounts already assigned to this record are subtracted so only
                                // the rest is spread: a montantrs of 100 with 60 assigned leaves
                                // 40.
                                var detret = context.detfretenues.Where(x => x.fretenueid == Myrsentity.fretenueid).Sum(x => x.montant);
                                if (detret > 0)
                                    remain_rs -= detret;
                            }
                            decimal remetant;
                            remetant = 0;
                            // Remainders of a thousandth or less count as nothing left to spread.
                            if (remain_rs > (decimal).001)
                            {
                                // Only invoices are considered here, not credit notes, and only
                                // those with a net to pay above a thousandth, taken oldest first.
                                foreach (var er in ffacture.GetfactureInfo(context.ffactures.Where(x => x.fournisseurid == Myfournisseurid && x.totalrs > 0 && x.netapayer > (decimal).001 && Math.Round(x.rspaye, 3) < Math.Round(x.totalrs, 3))).OrderBy(x => x.ffacturedate).ThenBy(x => x.ffacturenumero))
                                {
                                    // Each invoice takes its unpaid withholding, or whatever
                                    // remains if that is smaller.
                                    if (er.totalrs - er.rspaye <= remain_rs)
                                        remetant = er.totalrs - er.rspaye;
                                    else
                                        remetant = remain_rs;

                                    context.detfretenues.Add(new detfretenue
                                    {
                                        fretenueid = Myrsentity.fretenueid,
                                        fournisseurid = Myfournisseurid,
                                        montantbrut = er.totalttc,
                                        tauxrs = remain_tauxt,
                                        montant = remetant,
                                        ffactureid = er.ffactureid,
                                        statusreglementid= Myrsentity.statusreglementid,
                                        freglementid= Myrsentity.freglementid
                                    });
                                    // With 40 left, an invoice owing 25 takes 25 and leaves 15;
                                    // the next invoice owing 30 takes 15, and the loop stops.
                                    remain_rs -= remetant;
                                    if (remain_rs <= (decimal).001) break;
                                }
                                // All new lines are written in one SaveChanges inside the
                                // transaction.
                                context.SaveChanges();
                            }
                        }
                        context.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        // The rollback also undoes the record insert and the rate update, because
                        // they share this transaction.
                        context.Database.RollbackTransaction();
                        DXMessageBox.Show(ex.Message);
                    }
                }

                // Both grids are reloaded whether the save committed or rolled back.
                rempliraffectation();
                remplir_gridreglementdet();
            }
            catch (Exception ex)
            {

            }
        }
        bool currentcalc;
        /// <summary>
        /// Recomputes the withheld amount from gross and rate: 1000 at 1.5 gives 15.
        /// </summary>
        private void txtmontant_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                if (currentcalc) return;
                txtretenue.Value = txtmontant.Value * txttaux.Value/100;
                currentcalc = false;
            }
            catch (Exception ex)
            {
                currentcalc = false;
            }
        }

        /// <summary>
        /// The same recomputation runs when the rate changes, so the withheld field follows either
        /// input.
        /// </summary>
        private void txttaux_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                if (currentcalc) return;
                txtretenue.Value = txtmontant.Value * txttaux.Value / 100;
                currentcalc = false;
            }
            catch (Exception ex)
            {
                currentcalc = false;
            }
        }

        /// <summary>
        /// Editing the withheld amount directly does not change the gross or the rate.
        /// </summary>
        private void txtretenue_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {

        }
    }
}
