/*
 * Saves the edits made on the grid's focused payment row back to its freglements record and,
 * unless a listed detail line has typelib "AV" or "BR", shares the payment out again over the
 * supplier's open documents. All database work runs in one transaction on a new departmentContext.
 * The header is updated first. For window type 0 or 4, the fretenues and detfretenues withholding
 * rows are rebuilt when the withheld amount changed. The freglementdets lines are then rebuilt
 * oldest document first, and the header's nonaffecte and amount fields are recomputed from the
 * saved lines. The method reads and sets window state such as Myentity and Myrsentity, and returns
 * the reloaded record, or null when there is no focused row or a step throws.
 */
using Galvalia.Common;
using Galvalia.Model;
using Galvalia.ViewModels;
using DevExpress.Mvvm;
using DevExpress.Xpf.Grid;
using Microsoft.EntityFrameworkCore;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls; 

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour freglementwindow.xaml
    /// </summary>
    public partial class freglementwindow : Window, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Returns the freshly reloaded payment record after the whole transaction is committed, or
        /// null when nothing could be saved; the affectauto flag is not read in the body.
        /// </summary>
        private freglement? validereglement(bool affectauto = false)
        {
            try
            {

                freglement? m = null;

                var rHandle = this.gridview.FocusedRowHandle;
                // True when any entry of Listedet1s has typelib "AV" or "BR"; in that case only
                // the header fields are written and committed, and no withholding or allocation
                // lines are touched.
                bool noauto = Listedet1s.Where(x => x.typelib == "AV" || x.typelib == "BR").Any();
                // A null row here ends the method before any context is opened, so nothing is
                // written.
                var achatr = (rreglement)gridview.Grid.GetRow(gridview.FocusedRowHandle);
                if (achatr == null)
                {
                    return null;
                }

                using (var context = new departmentContext())
                {
                    try
                    {
                        // The transaction is opened explicitly because the steps below call
                        // SaveChanges and raw SQL many times; commit or rollback then applies to
                        // all of them together.
                        context.Database.BeginTransaction();
                        // The record must match both the row id and the current supplier. If none
                        // matches, every step is skipped, the empty transaction is committed and
                        // the reload returns null.
                        var dtt = context.freglements.Where(x => x.freglementid == achatr.id && x.fournisseurid == Myfournisseurid).FirstOrDefault();
                        if (dtt != null)
                        {
                            var df = dtt;
                            // An empty mode, status or bank id throws on .Value, the inner catch
                            // rolls back, and the method returns null.
                            df.modereglementid = achatr.modeid.Value;
                            df.statusreglementid = achatr.statusid.Value;
                            df.agencebid = achatr.banqueid.Value;
                            dtt.numero = achatr.numero;
                            dtt.agencereglement = achatr.banque;
                            dtt.raisonreglement = achatr.raison;
                            dtt.description = achatr.description;
                            dtt.echeance = achatr.echeance;
                            dtt.date = achatr.date;

                            // The cheque link is kept only for mode 2 and is cleared for every
                            // other mode.
                            if (dtt.modereglementid != 2)
                            {
                                dtt.fchequeid = null;
                            }
                            // For type 99 or 98 the entered amount is stored as ristourne and the
                            // three amount fields are zeroed. Otherwise montantnet is the entered
                            // amount and montant adds the withheld part back, e.g. amount 950 with
                            // montantrs 50 gives montant 1000.
                            if (achatr.typeid == 99 || achatr.typeid == 98)
                            {
                                dtt.montantnet = 0;
                                dtt.montant = 0;
                                dtt.montantrs = 0;
                                dtt.ristourne = achatr.montant;
                            }
                            else
                            {
                                dtt.montantnet = achatr.montant;
                                dtt.montant = achatr.montant + achatr.montantrs;
                                dtt.montantrs = achatr.montantrs;
                            }

                            // Marking the entity Modified makes SaveChanges write every mapped
                            // column of the record, not only the ones changed above.
                            context.freglements.Attach(dtt);
                            context.Entry(dtt).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                            context.SaveChanges();

                            // Early exit: the header change is committed and the record reloaded,
                            // so the existing allocation and withholding rows are left exactly as
                            // they were.
                            if (noauto == true)
                            {
                                context.Database.CommitTransaction();
                                m = context.freglements.Where(x => x.freglementid == achatr.id && x.fournisseurid == Myfournisseurid).FirstOrDefault();
                                return m;
                            }

                            // reste is the entered amount the allocation lines must add up to; kp
                            // collects, per ffactures id, the withheld amount given to it below so
                            // the case 0 and 4 loops can take it off that invoice's net payable.
                            decimal amount = 0; decimal reste = achatr.montant; List<KeyValuePair<long, decimal>> kp = new List<KeyValuePair<long, decimal>>();
                            // Withholding is rebuilt only when the window type Mytypeid equals one
                            // of these two values, 0 or 4.
                            int FE = 0; int FC = 4;
                            if (Mytypeid == FE || Mytypeid == FC)
                            {
                                // Myentity still carries the values held before this save, so
                                // comparing its montantrs with the row's tells whether the
                                // withheld amount changed; here it was cleared, so only the
                                // fretenues rows for this payment are deleted.
                                if (achatr.montantrs == 0 && Myentity.montantrs > 0)
                                {
                                    context.Database.ExecuteSqlRaw("delete from fretenues where freglementid={0}", dtt.freglementid);
                                    context.SaveChanges();
                                }
                                // A new non-zero withheld amount that differs from the held one
                                // causes the fretenues rows to be deleted and then recreated from
                                // the new figure.
                                if (achatr.montantrs > 0 && Myentity.montantrs != achatr.montantrs)
                                {
                                    context.Database.ExecuteSqlRaw("delete from fretenues where freglementid={0}", dtt.freglementid);
                                    context.SaveChanges();
                                    // The rate is Mytauxrs0 when it is positive, else the company
                                    // rate from mydbinit.mysociete.tauxrs.
                                    var mtaux = Mytauxrs0 > 0 ? Mytauxrs0 : mydbinit.mysociete.tauxrs;
                                    // The gross amount is recovered from the withheld part and the
                                    // percentage, e.g. 15 withheld at 1.5 gives 15 / 0.015 = 1000;
                                    // a zero rate gives 0 instead of dividing by zero.
                                    decimal brut = (mtaux > 0 ? achatr.montantrs / (mtaux / 100) : 0);
                                    // Date, payment id and status are taken from Myentity, the
                                    // record as held before this save, while the bank comes from
                                    // the edited row.
                                    var rs = context.fretenues.Add(new fretenue
                                    {
                                        fournisseurid = Myfournisseurid,
                                        agencebid = achatr.banqueid.Value,
                                        date = Myentity.date,
                                        montantbrut = brut,
                                        tauxrs = mtaux,
                                        montant = achatr.montantrs,
                                        freglementid = Myentity.freglementid,
                                        multipleid = Mymultipleid,
                                        statusreglementid = Myentity.statusreglementid
                                    });
                                    // Saving before reading rs.Entity lets EF Core fill in the
                                    // generated fretenueid that every detfretenue line below
                                    // refers to.
                                    context.SaveChanges();
                                    Myrsentity = rs.Entity;

                                    var montant = achatr.montantrs; decimal needed = 0;
                                    // The withheld amount is spread over invoices only when it is
                                    // above 0.01.
                                    if (montant > 0.01M)
                                    {
                                        // Candidates are the supplier's ffactures with a
                                        // withholding total, a net payable above 0.01 and rspaye
                                        // equal to 0, taken oldest date first and then by number.
                                        var lst = context.ffactures.Where(x => x.fournisseurid == Myfournisseurid && x.totalrs > 0 && x.netapayer > 0.01M && x.rspaye == 0).OrderBy(x => x.ffacturedate).ThenBy(x => x.ffacturenumero);
                                        foreach (var ff in lst)
                                        {
                                            // Each invoice takes its whole totalrs or whatever is
                                            // left, e.g. 50 over invoices of 30 and 40 gives 30
                                            // then 20, after which the remainder is 0 and the loop
                                            // stops.
                                            needed = (ff.totalrs <= montant ? ff.totalrs : montant);
                                            context.detfretenues.Add(new detfretenue
                                            {
                                                fretenueid = Myrsentity.fretenueid,
                                                fournisseurid = Myfournisseurid,
                                                montantbrut = ff.totalttc,
                                                tauxrs = mtaux,
                                                montant = needed,
                                                ffactureid = ff.ffactureid,
                                                statusreglementid = Myrsentity.statusreglementid,
                                                freglementid = Myrsentity.freglementid
                                            });
                                            kp.Add(new KeyValuePair<long, decimal>(ff.ffactureid, needed));
                                            montant -= needed;
                                            if (montant <= 0.01M) { break; }
                                        }
                                        // All detfretenue lines added in the loop are written by
                                        // this single save.
                                        context.SaveChanges();
                                    }
                                }

                            }
                            // freg is a query, so the Sum, the RemoveRange and later reads each
                            // run it against the database again.
                            var freg = context.freglementdets.Where(x => x.freglementid == dtt.freglementid);
                            // If the saved lines already total the entered amount within 0.01,
                            // they are kept and Diff stays near zero, so no new allocation runs.
                            decimal total = freg.Sum(x => x.montant); decimal Diff = reste - total;
                            // Any larger gap, above or below, drops every line and allocates the
                            // full amount again, e.g. amount 500 with lines totalling 300 removes
                            // them and sets Diff to 500.
                            if (Math.Abs(Diff) > 0.01M)
                            {
                                context.freglementdets.RemoveRange(freg);
                                context.SaveChanges();
                                Diff = reste;
                            }
                            ObservableCollection<object> dtl = new ObservableCollection<object>();
                            // New lines are created only for a positive remainder; a typeid
                            // matching none of the cases below allocates nothing and the lines
                            // stay removed.
                            if (Diff > 0.01M)
                            {
                                switch (achatr.typeid)
                                {
                                    case 0:
                                        // Case 0 draws from the supplier's ffactures whose net
                                        // payable, rounded to 3 places, is above 0.01, oldest date
                                        // first and then by number; the collection constructor
                                        // runs the query once.
                                        dtl = new ObservableCollection<object>(context.ffactures.Where(x => x.fournisseurid == Myfournisseurid && Math.Round(x.netapayer, 3) > 0.01M).OrderBy(x => x.ffacturedate).ThenBy(x => x.ffacturenumero).AsEnumerable());
                                        // Items are typed as dynamic, so fields such as netapayer
                                        // and ffactureid are resolved at run time.
                                        foreach (dynamic ltem in dtl)
                                        {
                                            // Any exception in this adjustment is caught and
                                            // ignored, and the invoice is then allocated with its
                                            // net payable as loaded.
                                            try
                                            {
                                                // FirstOrDefault on the pair list yields Key 0 and
                                                // Value 0 when there is no match, hence the test for
                                                // positive values. A match lowers the loaded net
                                                // payable by the withholding just assigned, and an
                                                // invoice left at 0.01 or less is skipped.
                                                var ffacture_bondecaisse = kp.Where(x => x.Key == ltem.ffactureid).FirstOrDefault();
                                                if (ffacture_bondecaisse.Key > 0 && ffacture_bondecaisse.Value > 0)
                                                {
                                                    ltem.netapayer -= ffacture_bondecaisse.Value;
                                                    if (Math.Round(ltem.netapayer, 3) <= 0.01M)
                                                    {
                                                        continue;
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                            }

                                            // Each document takes the smaller of its net payable
                                            // and the remainder, e.g. Diff 500 over nets of 200
                                            // and 400 gives 200 then 300.
                                            if (ltem.netapayer <= Diff)
                                            {
                                                amount = ltem.netapayer;
                                            }
                                            else
                                            {
                                                amount = Diff;
                                            }
                                            context.freglementdets.Add(new freglementdet()
                                            {
                                                fournisseurid = Myfournisseurid,
                                                freglementid = Myentity.freglementid,
                                                documentid = ltem.ffactureid,
                                                montant = amount,
                                                typeid = Mytypeid,
                                                statusreglementid = achatr.statusid.Value
                                            });
                                            // Each line is saved as soon as it is added, inside
                                            // the same open transaction.
                                            context.SaveChanges();
                                            Diff -= amount;
                                            // This case stops only once the remainder reaches zero
                                            // or below, while the other cases stop once it is
                                            // within 0.01.
                                            if (Diff <= 0M)
                                            {
                                                break;
                                            }
                                        }
                                        break;

                                    case 4:
                                        // Case 4 reads the same ffactures set in the same order as
                                        // case 0, with the same withholding adjustment.
                                        dtl = new ObservableCollection<object>(context.ffactures.Where(x => x.fournisseurid == Myfournisseurid && Math.Round(x.netapayer, 3) > 0.01M).OrderBy(x => x.ffacturedate).ThenBy(x => x.ffacturenumero));
                                        foreach (dynamic ltem in dtl)
                                        {
                                            try
                                            {
                                                var ffacture_bondecaisse = kp.Where(x => x.Key == ltem.ffactureid).FirstOrDefault();
                                                if (ffacture_bondecaisse.Key > 0 && ffacture_bondecaisse.Value > 0)
                                                {
                                                    ltem.netapayer -= ffacture_bondecaisse.Value;
                                                    if (Math.Round(ltem.netapayer, 3) <= 0.01M)
                                                    {
                                                        continue;
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                            }
                                            if (ltem.netapayer <= Diff)
                                            {
                                                amount = ltem.netapayer;
                                            }
                                            else
                                            {
                                                amount = Diff;
                                            }
                                            context.freglementdets.Add(new freglementdet()
                                            {
                                                fournisseurid = Myfournisseurid,
                                                freglementid = Myentity.freglementid,
                                                documentid = ltem.ffactureid,
                                                montant = amount,
                                                typeid = Mytypeid,
                                                statusreglementid = achatr.statusid.Value
                                            });
                                            context.SaveChanges();
                                            Diff -= amount;
                                            // The loop ends once the remainder is within 0.01, and
                                            // any such small amount left over is not allocated.
                                            if (Diff <= 0.01M) { break; }
                                        }
                                        break;

                                    case 2:
                                        // Case 2 draws from the supplier's fbls that are not
                                        // transferred and still owe more than 0.01. No withholding
                                        // adjustment applies here, since kp holds only ffactures
                                        // ids.
                                        var FBL = new ObservableCollection<object>(context.fbls.Where(x => x.fournisseurid == Myfournisseurid && x.transfere == false && Math.Round(x.netapayer, 3) > 0.01M).OrderBy(x => x.fbldate).ThenBy(x => x.fblnumero));
                                        foreach (dynamic ltem in FBL)
                                        {
                                            // The same lesser-of rule applies: each fbl takes its
                                            // net payable or the remainder, whichever is smaller.
                                            if (ltem.netapayer <= Diff)
                                            {
                                                amount = ltem.netapayer;
                                            }
                                            else
                                            {
                                                amount = Diff;
                                            }
                                            context.freglementdets.Add(new freglementdet()
                                            {
                                                fournisseurid = Myfournisseurid,
                                                freglementid = Myentity.freglementid,
                                                documentid = ltem.fblid,
                                                montant = amount,
                                                typeid = Mytypeid,
                                                statusreglementid = achatr.statusid.Value
                                            });
                                            context.SaveChanges();
                                            Diff -= amount;
                                            if (Diff <= 0.01M) { break; }
                                        }
                                        break;

                                    case 3:
                                        // Case 3 draws from the supplier's fcommandes that are not
                                        // transferred and still owe more than 0.01, oldest date
                                        // first.
                                        var FCOM = new ObservableCollection<object>(context.fcommandes.Where(x => x.fournisseurid == Myfournisseurid && x.transfere == false && Math.Round(x.netapayer, 3) > 0.01M).OrderBy(x => x.fcommandedate).ThenBy(x => x.fcommandenumero));
                                        foreach (dynamic ltem in FCOM)
                                        {
                                            // Each fcommande takes its net payable or the
                                            // remainder, whichever is smaller, and the loop ends
                                            // once the remainder is within 0.01.
                                            if (ltem.netapayer <= Diff)
                                            {
                                                amount = ltem.netapayer;
                                            }
                                            else
                                            {
                                                amount = Diff;
                                            }
                                            context.freglementdets.Add(new freglementdet()
                                            {
                                                fournisseurid = Myfournisseurid,
                                                freglementid = Myentity.freglementid,
                                                documentid = ltem.fcommandeid,
                                                montant = amount,
                                                typeid = Mytypeid,
                                                statusreglementid = achatr.statusid.Value
                                            });
                                            context.SaveChanges();
                                            Diff -= amount;
                                            if (Diff <= 0.01M) { break; }
                                        }
                                        break;

                                    case 99:
                                        // Case 99 draws from the supplier's favoirs that owe more
                                        // than 0.01. Unlike cases 2, 3 and 98, no transfere filter
                                        // is applied.
                                        var FRIS = new ObservableCollection<object>(context.favoirs.Where(x => x.fournisseurid == Myfournisseurid && Math.Round(x.netapayer, 3) > 0.01M).OrderBy(x => x.favoirdate).ThenBy(x => x.favoirnumero));
                                        foreach (dynamic ltem in FRIS)
                                        {
                                            // Each favoir takes its net payable or the remainder,
                                            // whichever is smaller, and is saved at once.
                                            if (ltem.netapayer <= Diff)
                                            {
                                                amount = ltem.netapayer;
                                            }
                                            else
                                            {
                                                amount = Diff;
                                            }
                                            context.freglementdets.Add(new freglementdet()
                                            {
                                                fournisseurid = Myfournisseurid,
                                                freglementid = Myentity.freglementid,
                                                documentid = ltem.favoirid,
                                                montant = amount,
                                                typeid = Mytypeid,
                                                statusreglementid = achatr.statusid.Value
                                            });
                                            context.SaveChanges();
                                            Diff -= amount;
                                            if (Diff <= 0.01M) { break; }
                                        }
                                        break;

                                    case 98:
                                        // Case 98 draws from the supplier's fbrs that are not
                                        // transferred and still owe more than 0.01, oldest date
                                        // first.
                                        var FR = new ObservableCollection<object>(context.fbrs.Where(x => x.fournisseurid == Myfournisseurid && x.transfere == false && Math.Round(x.netapayer, 3) > 0.01M).OrderBy(x => x.fbrdate).ThenBy(x => x.fbrnumero));
                                        foreach (dynamic ltem in FR)
                                        {
                                            // Each fbr takes its net payable or the remainder,
                                            // whichever is smaller, and the loop ends once the
                                            // remainder is within 0.01.
                                            if (ltem.netapayer <= Diff)
                                            {
                                                amount = ltem.netapayer;
                                            }
                                            else
                                            {
                                                amount = Diff;
                                            }
                                            context.freglementdets.Add(new freglementdet()
                                            {
                                                fournisseurid = Myfournisseurid,
                                                freglementid = Myentity.freglementid,
                                                documentid = ltem.fbrid,
                                                montant = amount,
                                                typeid = Mytypeid,
                                                statusreglementid = achatr.statusid.Value
                                            });
                                            context.SaveChanges();
                                            Diff -= amount;
                                            if (Diff <= 0.01M) { break; }
                                        }
                                        break;
                                }
                            }
                            // From here on Myentity is the updated header, so its id selects the
                            // lines to total.
                            Myentity = dtt;
                            // The total covers every saved line, both those kept above and those
                            // just added.
                            decimal sumdt = context.freglementdets.Where(x => x.freglementid == Myentity.freglementid).Sum(x => x.montant);
                            // The unallocated part is the net amount minus the lines, floored at
                            // zero, e.g. net 1000 with 800 allocated gives 200.
                            decimal reste0 = Myentity.montantnet - sumdt; if (reste0 < 0) { reste0 = 0; }



                            // The header is read again from the same context, so the tracked
                            // instance updated above is returned.
                            dtt = context.freglements.Where(x => x.freglementid == Myentity.freglementid && x.fournisseurid == Myfournisseurid).FirstOrDefault();
                            if (dtt != null)
                            {
                                // The amount split from the first update is written again together
                                // with nonaffecte; montantnet keeps the value set earlier.
                                if (achatr.typeid == 99 || achatr.typeid == 98)
                                {
                                    dtt.nonaffecte = reste0;
                                    dtt.montantrs = 0;
                                    dtt.montant = 0;
                                    dtt.ristourne = achatr.montant;
                                    context.freglements.Attach(dtt);
                                    context.Entry(dtt).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                }
                                else
                                {
                                    dtt.nonaffecte = reste0;
                                    dtt.montantrs = achatr.montantrs;
                                    dtt.montant = achatr.montant + achatr.montantrs;
                                    context.freglements.Attach(dtt);
                                    context.Entry(dtt).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                }
                                // This single save writes nonaffecte and the amount fields
                                // together.
                                context.SaveChanges();
                            }
                            // Myentity is left holding the reloaded header, or null if the reload
                            // found nothing, and later calls compare against it.
                            Myentity = dtt;
                        }

                        // Only this commit makes the header, withholding and allocation changes
                        // visible; the record is then reloaded for the caller.
                        context.Database.CommitTransaction();
                        m = context.freglements.Where(x => x.freglementid == achatr.id && x.fournisseurid == Myfournisseurid).FirstOrDefault();
                    }
                    catch (Exception ex)
                    {
                        // Any failure inside the transaction undoes every change made so far, and
                        // the method returns null.
                        context.Database.RollbackTransaction();
                    }
                }

                return m;
            }
            catch (Exception ex)
            {
                // Failures outside the transaction, including one raised by the rollback itself,
                // also end in a null result.
                return null;
            }
        }
    }
}
