/*
 * Saves the edits made to the focused grid row back to its creglement record, then re-allocates
 * the payment's net amount across the client's open documents, all inside one database
 * transaction. The grid row, a rreglement view model, supplies the new mode, status, bank, amounts
 * and dates. The stored record is found by the row's id together with Myclientid. When Mytypeid is
 * 0 or 4, a change in withholding rebuilds the cretenue record and spreads it over invoices.
 * Existing allocation lines are kept if they already add up to the net amount; otherwise they are
 * deleted and rebuilt, oldest document first. The unallocated remainder is written back, Myentity
 * and Myrsentity are updated for the rest of the window, and the reloaded record is returned, or
 * null on any failure.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Runtime.CompilerServices;
using Galvalia.Common;
using Galvalia.Model;
using Dapper;
using System.Windows.Documents;
using System.Net.Mail;
using Syncfusion.UI.Xaml.Grid;
using FastReport;
using Microsoft.EntityFrameworkCore;
using EntityState = Microsoft.EntityFrameworkCore.EntityState;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour creglementwindow.xaml
    /// </summary>
    public partial class creglementwindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Returns null when no row is focused, when the record is not found for this client, or
        /// when any step throws. Otherwise it returns the record as re-read from the database after
        /// the commit.
        /// </summary>
        private Model.creglement validereglement(bool affectauto = false)
        {
            try
            {
                Model.creglement ent = null;
                int gridindex = gridview.FocusedRowHandle;
                // When any line in Listedet1s has typelib "AV" or "BR", only the header fields are
                // saved. The method then commits and returns early, leaving withholding and
                // allocation lines as they are.
                bool affec1 = Listedet1s.Where(x => x.typelib == "AV" || x.typelib == "BR").Any();
                // The cast throws if the focused row is not a rreglement; the outer catch turns
                // that into a null result.
                Galvalia.ViewModels.rreglement entload = (Galvalia.ViewModels.rreglement)gridview.Grid.GetRow(gridview.FocusedRowHandle);
                if (entload == null) return null;
                using (departmentContext db = new()) 
                {
                    try 
	                {	        
                         // Every SaveChanges and raw delete below runs inside this transaction.
                         // The header, withholding and allocation changes are therefore committed
                         // together at one of the two commit calls, or rolled back together.
                         db.Database.BeginTransaction();
                        // Filtering on clientid as well as the id means a row id from another
                        // client matches nothing, so only the commit and the null reload happen.
                        Model.creglement entite = db.creglements.Where(x => x.creglementid == entload.id && x.clientid == Myclientid).FirstOrDefault();
                        if (entite != null)
                        {
                            // These .Value reads throw when the row has no mode, status or bank;
                            // the inner catch then rolls back and the method returns null.
                            entite.modereglementid = entload.modeid.Value;
                            entite.statusreglementid = entload.statusid.Value;
                            entite.agencebid = entload.banqueid.Value;
                            entite.numero = entload.numero;
                            entite.agencereglement = entload.banque;
                            entite.raisonreglement = entload.raison;
                            entite.description = entload.description;
                            entite.echeance = entload.echeance;
                            entite.date = entload.date;
                            // For typeid 99 or 98, the entered amount is stored as ristourne and
                            // every amount field is zeroed. Otherwise montant holds the gross: a
                            // net of 950 with montantrs 50 gives montant 1000 and montantnet 950.
                            if (entload.typeid == 99 || entload.typeid == 98)
                            {
                                entite.montantnet = 0;
                                entite.montant = 0;
                                entite.montantrs = 0;
                                entite.ristourne = entload.montant;
                            }
                            else
                            {
                                entite.montantnet = entload.montant;
                                entite.montant = entload.montant + entload.montantrs;
                                entite.montantrs = entload.montantrs;
                            }
                            // Marking the entity Modified makes the save write all of its columns,
                            // not only the ones whose values changed.
                            db.creglements.Attach(entite);
                            db.Entry(entite).State = EntityState.Modified;
                            db.SaveChanges();
                            if (affec1)
                            {
                                // The early return commits the header change and returns a fresh
                                // read of the record, skipping the withholding and allocation work
                                // below.
                                db.Database.CommitTransaction();
                                ent = db.creglements.Where(x => x.creglementid == entload.id && x.clientid == Myclientid).FirstOrDefault();
                                return ent;
                            }
                            decimal num = 0;
                            // montantnetreglement keeps the net amount, without withholding. The allocation lines
                            // must add up to this amount, not to the gross.
                            decimal montantnetreglement = entload.montant;
                            // Collects, for each invoice id, the share of withholding assigned to
                            // it below. The invoice allocation in cases 0 and 4 deducts that share
                            // before allocating the rest of the payment.
                            List<KeyValuePair<long, decimal>> lstfacture1 = new List<KeyValuePair<long, decimal>>();
                            if (Mytypeid == 0 || Mytypeid == 4)
                            {
                                // Myentity.montantrs is treated as the previous withholding. If
                                // the user cleared it, the cretenue rows of this payment are
                                // deleted and nothing is recreated.
                                if (entload.montantrs == 0 && Myentity.montantrs > 0)
                                {
                                    // ExecuteSqlRaw turns the {0} placeholder into a database
                                    // parameter, so the id is not spliced into the SQL text.
                                    db.Database.ExecuteSqlRaw("delete from cretenues where creglementid={0}", entite.creglementid);
                                    db.SaveChanges();
                                }
                                // A new positive withholding that differs from the previous one
                                // replaces the old cretenue rows with a freshly computed one. An
                                // unchanged value leaves them alone.
                                if (entload.montantrs > 0 && Myentity.montantrs != entload.montantrs)
                                {
                                    db.Database.ExecuteSqlRaw("delete from cretenues where creglementid={0}", entite.creglementid);
                                    db.SaveChanges();
                                    // The window rate Mytauxrs0 wins when positive, else the
                                    // company rate. The gross is recovered from the withheld
                                    // amount: montantrs 15 at rate 1.5 gives 15 / 0.015 = 1000. A
                                    // zero rate yields a gross of 0 instead of dividing by zero.
                                    decimal tauxrs = Mytauxrs0 > 0 ? Mytauxrs0 : mydbinit.mysociete.tauxrs;
                                    decimal montantbrutrs = tauxrs > 0 ? (entload.montantrs / (tauxrs / 100)) : 0;
                                    // The date, creglementid and status of the new row come from
                                    // Myentity; the bank and the withheld amount come from the
                                    // edited grid row.
                                    var cretenue = db.cretenues.Add(new Model.cretenue { clientid = Myclientid, agencebid = entload.banqueid.Value, date = Myentity.date, montantbrut = montantbrutrs, tauxrs = tauxrs, montant = entload.montantrs, creglementid = Myentity.creglementid, multipleid = Mymultipleid, statusreglementid = Myentity.statusreglementid });
                                    // Saving here gives the new cretenue its generated id, which
                                    // each detcretenue line below references.
                                    db.SaveChanges();
                                    Myrsentity = cretenue.Entity;
                                    decimal rs = entload.montantrs;
                                    decimal m1 = 0;
                                    // Spreads the withholding over the client's invoices that
                                    // carry withholding, still have an open balance and have
                                    // rspaye 0, oldest date first, then by number. Each invoice
                                    // receives the smaller of its totalrs and what remains.
                                    if (rs > 0.01m)
                                    {
                                        foreach (var r in db.cfactures.Where(x => x.clientid == Myclientid && x.totalrs > 0 && x.netapayer > 0.01m && x.rspaye == 0).OrderBy(x => x.cfacturedate).ThenBy(x => x.cfacturenumero))
                                        {
                                            // With rs 30 and two invoices whose totalrs are 20 and
                                            // 25, the first takes 20 and the second takes the
                                            // remaining 10.
                                            if (r.totalrs <= rs)
                                            {
                                                m1 = r.totalrs;
                                            }
                                            else
                                            {
                                                m1 = rs;
                                            }
                                            db.detcretenues.Add(new detcretenue { cretenueid = Myrsentity.cretenueid, clientid = Myclientid, montantbrut = r.totalttc, tauxrs = tauxrs, montant = m1, cfactureid = r.cfactureid, statusreglementid = Myrsentity.statusreglementid, creglementid = Myrsentity.creglementid });
                                            lstfacture1.Add(new KeyValuePair<long, decimal>(r.cfactureid, m1));
                                            rs -= m1;
                                            // Stops once at most 0.01 is left, so rounding residue
                                            // is never assigned to another invoice.
                                            if (rs <= 0.01m) break;
                                        }
                                        db.SaveChanges();
                                    }  
                                }
                            }
                            var aa = db.creglementdets.Where(x => x.creglementid == entite.creglementid);
                            // The sum of the allocation lines already stored for this payment is
                            // compared with the new net amount.
                            decimal mtt = aa.Sum(x => x.montant);
                            decimal diff1 = montantnetreglement - mtt;
                            // If the stored lines already match the net within 0.01, the small
                            // diff1 skips re-allocation below. Otherwise every line is deleted and
                            // the whole net is allocated again. With net 500 and lines summing
                            // 300, all lines go and diff1 becomes 500.
                            if (Math.Abs(diff1) > 0.01m)
                            {
                                db.creglementdets.RemoveRange(aa);
                                db.SaveChanges();
                                diff1 = montantnetreglement;
                            }
                            ObservableCollection<object> lst1 = new ObservableCollection<object>();
                            // Re-allocation happens only when more than 0.01 is left to place, so
                            // a net of zero or less adds no lines.
                            if (diff1 > 0.01m)
                            {
                                montantnetreglement = diff1;
                                if (entload.typeid.HasValue)
                                {
                                    // entload.typeid selects which table of open documents
                                    // receives the lines. A value not listed below adds no lines,
                                    // and the whole net then ends up in nonaffecte.
                                    switch ((int)entload.typeid)
                                    {
                                        case 0: //CHQ
                                            // Each case loads its documents into a collection
                                            // before the loop starts, so the query has finished
                                            // before the SaveChanges inside the loop. Documents
                                            // count as open when netapayer, rounded to 3 decimals,
                                            // is above 0.01; they are taken oldest date first,
                                            // then by number.
                                            foreach (dynamic x in new ObservableCollection<object>(db.cfactures.Where(x => x.clientid == Myclientid && Math.Round(x.netapayer, 3) > 0.01m).OrderBy(x => x.cfacturedate).ThenBy(x => x.cfacturenumero)))
                                            {
                                                decimal m1 = 0;
                                                try
                                                {
                                                    // On a list of KeyValuePair structs, FirstOrDefault
                                                    // returns Key 0 and Value 0 when nothing matches.
                                                    // The Key > 0 test therefore means this invoice
                                                    // received withholding above.
                                                    var ss = lstfacture1.Where(k => k.Key == x.cfactureid).FirstOrDefault();
                                                    if (ss.Key > 0 && ss.Value > 0)
                                                    {
                                                        // The withholding share is deducted from the
                                                        // invoice's open amount, and an invoice left with
                                                        // nothing open is skipped.
                                                        x.netapayer -= ss.Value;
                                                        if (Math.Round(x.netapayer, 3) <= 0.01m)
                                                        {
                                                            continue;
                                                        }
                                                    }
                                                }
                                                catch (Exception)
                                                {

                                                }
                                                // Each document takes the smaller of its open amount
                                                // and the remainder. With diff1 700 and open amounts
                                                // 400 and 500, the lines get 400 and then 300, and
                                                // the loop ends at 0.
                                                if (x.netapayer <= diff1)
                                                {
                                                    m1 = x.netapayer;
                                                }
                                                else
                                                {
                                                    m1 = diff1;
                                                }
                                                // Lines are tied to Myentity.creglementid and carry
                                                // Mytypeid. The status comes from the edited row.
                                                db.creglementdets.Add(new creglementdet { clientid = Myclientid, creglementid = Myentity.creglementid, documentid = x.cfactureid, montant = m1, typeid = Mytypeid, statusreglementid = entload.statusid.Value });
                                                db.SaveChanges();
                                                diff1 -= m1;
                                                // This case stops only when the remainder reaches
                                                // zero or below. The other cases stop as soon as
                                                // 0.01 or less is left.
                                                if (diff1 <= 0) break;
                                            }
                                            break;
                                        case 4: //LCE
                                            // Same invoice allocation as case 0, including the
                                            // deduction of each invoice's withholding share.
                                            foreach (dynamic x in new ObservableCollection<object>(db.cfactures.Where(x => x.clientid == Myclientid && Math.Round(x.netapayer, 3) > 0.01m).OrderBy(x => x.cfacturedate).ThenBy(x => x.cfacturenumero)))
                                            {
                                                decimal m1 = 0;
                                                try
                                                {
                                                    var ss = lstfacture1.Where(k => k.Key == x.cfactureid).FirstOrDefault();
                                                    if (ss.Key > 0 && ss.Value > 0)
                                                    {
                                                        x.netapayer -= ss.Value;
                                                        if (Math.Round(x.netapayer, 3) <= 0.01m)
                                                        {
                                                            continue;
                                                        }
                                                    }
                                                }
                                                catch (Exception)
                                                {

                                                }
                                                if (x.netapayer <= diff1)
                                                {
                                                    m1 = x.netapayer;
                                                }
                                                else
                                                {
                                                    m1 = diff1;
                                                }
                                                db.creglementdets.Add(new creglementdet { clientid = Myclientid, creglementid = Myentity.creglementid, documentid = x.cfactureid, montant = m1, typeid = Mytypeid, statusreglementid = entload.statusid.Value });
                                                db.SaveChanges();
                                                diff1 -= m1;
                                                if (diff1 <= 0.01m)
                                                {
                                                    break;
                                                }
                                            }
                                            break;
                                        case 1: // TIC
                                            // Tickets must not be marked transfere. Each line also
                                            // copies the ticket's journalcaisseid. No withholding
                                            // deduction applies in this case or in those that
                                            // follow.
                                            foreach (dynamic x in new ObservableCollection<object>(db.ctickets.Where(x => x.clientid == Myclientid && x.transfere == false && Math.Round(x.netapayer, 3) > 0.01m).OrderBy(x => x.cticketdate).ThenBy(x => x.cticketnumero)))
                                            {
                                                decimal m1 = 0;
                                                if (x.netapayer <= diff1)
                                                {
                                                    m1 = x.netapayer;
                                                }
                                                else
                                                {
                                                    m1 = diff1;
                                                }
                                                db.creglementdets.Add(new creglementdet { clientid = Myclientid, creglementid = Myentity.creglementid, documentid = x.cticketid, montant = m1, typeid = Mytypeid, journalcaisseid = x.journalcaisseid, statusreglementid = entload.statusid.Value });
                                                db.SaveChanges();
                                                diff1 -= m1;
                                                if (diff1 <= 0.01m) break;
                                            }
                                            break;
                                        case 2: // Bl
                                            // Allocation over cbls rows not marked transfere, with
                                            // the same smaller-of rule as the cases above.
                                            foreach (dynamic x in new ObservableCollection<object>(db.cbls.Where(x => x.clientid == Myclientid && x.transfere == false && Math.Round(x.netapayer, 3) > 0.01m).OrderBy(x => x.cbldate).ThenBy(x => x.cblnumero)))
                                            {
                                                decimal m1 = 0;
                                                if (x.netapayer <= diff1)
                                                {
                                                    m1 = x.netapayer;
                                                }
                                                else
                                                {
                                                    m1 = diff1;
                                                }
                                                db.creglementdets.Add(new creglementdet { clientid = Myclientid, creglementid = Myentity.creglementid, documentid = x.cblid, montant = m1, typeid = Mytypeid, statusreglementid = entload.statusid.Value });
                                                db.SaveChanges();
                                                diff1 -= m1;
                                                if (diff1 <= 0.01m) break;
                                            }
                                            break;
                                        case 3: // Cmd
                                            // Allocation over ccommandes rows not marked
                                            // transfere, with the same smaller-of rule.
                                            foreach (dynamic x in new ObservableCollection<object>(db.ccommandes.Where(x => x.clientid == Myclientid && x.transfere == false && Math.Round(x.netapayer, 3) > 0.01m).OrderBy(x => x.ccommandedate).ThenBy(x => x.ccommandenumero)))
                                            {
                                                decimal m1 = 0;
                                                if (x.netapayer <= diff1)
                                                {
                                                    m1 = x.netapayer;
                                                }
                                                else
                                                {
                                                    m1 = diff1;
                                                }
                                                db.creglementdets.Add(new creglementdet { clientid = Myclientid, creglementid = Myentity.creglementid, documentid = x.ccommandeid, montant = m1, typeid = Mytypeid, statusreglementid = entload.statusid.Value });
                                                db.SaveChanges();
                                                diff1 -= m1;
                                                if (diff1 <= 0.01m) break;
                                            }
                                            break;
                                        case 99: // Avoir
                                            // cavoirs are taken without a transfere filter, unlike
                                            // the cbls, ccommandes, ctickets and cbrs cases.
                                            foreach (dynamic x in new ObservableCollection<object>(db.cavoirs.Where(x => x.clientid == Myclientid && Math.Round(x.netapayer, 3) > 0.01m).OrderBy(x => x.cavoirdate).ThenBy(x => x.cavoirnumero)))
                                            {
                                                decimal m1 = 0;
                                                if (x.netapayer <= diff1)
                                                {
                                                    m1 = x.netapayer;
                                                }
                                                else
                                                {
                                                    m1 = diff1;
                                                }
                                                // Each line is stored with documentid taken from
                                                // x.cavoirid. The lines use Mytypeid as their
                                                // typeid, not entload.typeid.
                                                db.creglementdets.Add(new creglementdet { clientid = Myclientid, creglementid = Myentity.creglementid, documentid = x.cavoirid, montant = m1, typeid = Mytypeid, statusreglementid = entload.statusid.Value });
                                                db.SaveChanges();
                                                diff1 -= m1;
                                                if (diff1 <= 0.01m) break;
                                            }
                                            break;
                                        case 98: // Bl retours
                                            // Allocation over cbrs rows not marked transfere, with
                                            // the same smaller-of rule.
                                            foreach (dynamic x in new ObservableCollection<object>(db.cbrs.Where(x => x.clientid == Myclientid && x.transfere == false && Math.Round(x.netapayer, 3) > 0.01m).OrderBy(x => x.cbrdate).ThenBy(x => x.cbrnumero)))
                                            {
                                                decimal m1 = 0;
                                                if (x.netapayer <= diff1)
                                                {
                                                    m1 = x.netapayer;
                                                }
                                                else
                                                {
                                                    m1 = diff1;
                                                }
                                                db.creglementdets.Add(new creglementdet { clientid = Myclientid, creglementid = Myentity.creglementid, documentid = x.cbrid, montant = m1, typeid = Mytypeid, statusreglementid = entload.statusid.Value });
                                                db.SaveChanges();
                                                diff1 -= m1;
                                                if (diff1 <= 0.01m) break;
                                            }
                                            break;
                                    }
                                }
                            }
                            Myentity = entite;
                            // nonaffecte is the net amount minus all stored lines, floored at 0. A
                            // net of 1000 with 850 allocated leaves 150. For typeid 98 and 99,
                            // montantnet was zeroed above, so with non-negative lines nonaffecte
                            // ends at 0.
                            var mm4 = db.creglementdets.Where(x => x.creglementid == Myentity.creglementid).Sum(x => x.montant);
                            decimal mon2 = Myentity.montantnet - mm4;
                            if (mon2 < 0)
                            {
                                mon2 = 0;
                            }
                            // Update the creglement        
                            entite = db.creglements.Where(x => x.creglementid == Myentity.creglementid && x.clientid == Myclientid).FirstOrDefault();
                            // The record is re-read and its amounts are written again together
                            // with the new nonaffecte, using the same split between the 98/99
                            // types and the others as at the start.
                            if (entite != null)
                            {
                                if (entload.typeid == 99 || entload.typeid == 98)
                                {
                                    entite.nonaffecte = mon2;
                                    entite.montantrs = 0;
                                    entite.montant = 0;
                                    entite.ristourne = entload.montant;
                                   
                                    db.creglements.Attach(entite);
                                    db.Entry(entite).State = EntityState.Modified;
                                }
                                else
                                {
                                    entite.nonaffecte = mon2;
                                    entite.montantrs = entload.montantrs;
                                    entite.montant = entload.montant + entload.montantrs;
                                    db.creglements.Attach(entite);
                                    db.Entry(entite).State = EntityState.Modified;
                                }
                                db.SaveChanges();
                            }
                            // Myentity now holds the saved record, so the next call compares
                            // withholding against these values.
                            Myentity = entite;
                        }
                        // Commits everything written since the transaction began, then re-reads
                        // the record to return it.
                        db.Database.CommitTransaction();
                        ent = db.creglements.Where(x => x.creglementid == entload.id && x.clientid == Myclientid).FirstOrDefault();
                    }
                    catch (Exception ex)
                    {
                         // After a rollback, ent stays null, so the caller sees null and nothing
                         // from this call remains in the database.
                         db.Database.RollbackTransaction();
                    }
                }
                return ent;
            }
            catch (Exception)
            {
                // Any failure outside the transaction block, such as a bad cast of the grid row,
                // also ends in a null result.
                return null;
            }
        }
    }
}
