/*
 * Deletes detail lines from the document shown in this control, whose kind is Mytypeid and whose
 * id is Mydocumentid. deleterowdet routes a single-line delete to a per-type routine, while
 * deleteallrowdet removes a list of lines of types 2, 3, 5 or 6 in one transaction. deleterowcbl,
 * deleterowcbr and deleteallrowdet each open their own departmentContext and run their changes
 * inside a transaction that is rolled back on any exception. They then call remplirgriddet and
 * myrefresh so the view reloads from the database. Errors are swallowed, so callers get no signal
 * that a delete failed.
 */
using Galvalia.Model;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Microsoft.EntityFrameworkCore;
using Syncfusion.Windows.Tools;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour framedetvente.xaml
    /// </summary>
    public partial class framedetvente : UserControl, INotifyPropertyChanged
    {
            #region cbl
        /// <summary>
        /// Removes line id from the current cbl document in one of three ways. With prodidparent
        /// above zero, it removes the line and every line of the document carrying product
        /// prodidparent. With deletealldoc set and the line linked to a detcc row, it removes every
        /// line of the document linked to any line of that same ccommande. Otherwise it removes
        /// just the line. prodidparent takes precedence over deletealldoc.
        /// </summary>
        void deleterowcbl(long id, long prodidparent = 0, bool deletealldoc = false)
        {

            try
            {
                using (var db = new departmentContext())
                {

                    List<long> lsls = new List<long>();

                    try
                    {
                        //delete tous les fils du doc concernant le produit

                        if (deletealldoc == true)
                        {
                            // The link lookup runs before the transaction starts. If the line is
                            // missing or has no detccid, lsls stays empty and the plain
                            // single-line delete is used.
                            var rr = db.detcbls.Where(x => x.cblid == Mydocumentid && x.detcblid == id).FirstOrDefault();
                            if (rr != null)
                            {
                                if (rr.detccid != null)
                                {
                                    var lignecommande = db.detccs.Where(x => x.detccid == rr.detccid).FirstOrDefault();
                                    // Example: line id is linked to detcc 55 of ccommande 7, whose
                                    // lines are 55, 56 and 57. lsls becomes [55, 56, 57], and the
                                    // next step deletes every line of this document pointing at
                                    // any of them, including line id itself.
                                    if (lignecommande != null)
                                        lsls = db.detccs.Where(x => x.ccommandeid == lignecommande.ccommandeid)
                                                      .Select(x => x.detccid)
                                                      .ToList();
                                }
                            }

                        }

                        // The transaction covers only the deletes; it is committed after
                        // SaveChanges or rolled back by the catch below.
                        db.Database.BeginTransaction();
                        // The raw statements pass their values as {0}-style placeholders, which EF
                        // Core sends as parameters. Here a line is deleted when it is the target
                        // line or carries the parent product, so all of that product's lines in
                        // this document go at once.
                        if (prodidparent > 0)
                            db.Database.ExecuteSqlRaw("delete from detcbls where cblid={0} and ( detcblid={1} or produitid={2})", Mydocumentid, id, prodidparent);
                        else if (lsls != null && lsls.Count > 0)
                        {
                            
                            // Only lines of this document are touched; lines of other documents
                            // linked to the same ccommande are kept.
                            var lignesliees = db.detcbls.Where(x => x.cblid == Mydocumentid && x.detccid != null && lsls.Any(vv => vv == x.detccid)).ToList();

                            if (lignesliees != null && lignesliees.Count > 0)
                            {
                                db.detcbls.RemoveRange(lignesliees);
                                db.SaveChanges();
                            }
                        }
                        else
                            db.Database.ExecuteSqlRaw("delete from detcbls where cblid={0} and detcblid={1}", Mydocumentid, id);
                        // Any exception from the deletes or the commit goes to the catch, which
                        // rolls back and discards the error.
                        db.SaveChanges();
                        db.Database.CommitTransaction();

                    }
                    catch (Exception ex)
                    {
                        // The error is dropped and execution carries on to the refresh below, so
                        // the view reloads whatever the database now holds.
                        db.Database.RollbackTransaction();
                    }

                    
                }

                // Reloads the detail grid and then refreshes the control; this runs after both
                // success and rollback.
                remplirgriddet();
                myrefresh();
            }
            catch (Exception ex)
            {
            }
        }
            #endregion
            #region cbr
        /// <summary>
        /// Same pattern as deleterowcbl for cbr documents, without the linked-line step.
        /// deletealldoc is accepted but not read, so only the prodidparent rule or the single-line
        /// delete applies.
        /// </summary>
        void deleterowcbr(long id, long prodidparent = 0, bool deletealldoc = false)
        {

            try
            {
                using (var db = new departmentContext())
                {

                    try
                    {

                        db.Database.BeginTransaction();
                        // With prodidparent above zero, removes the target line together with
                        // every line of this document carrying that product.
                        if (prodidparent > 0)
                            db.Database.ExecuteSqlRaw("delete from detcbrs where cbrid={0} and ( detcbrid={1} or produitid={2})", Mydocumentid, id, prodidparent);
                        else
                            db.Database.ExecuteSqlRaw("delete from detcbrs where cbrid={0} and detcbrid={1}", Mydocumentid, id);

                        db.SaveChanges();
                        db.Database.CommitTransaction();

                    }
                    catch (Exception ex)
                    {
                        // Rollback discards the delete; the exception is swallowed and the refresh
                        // still runs.
                        db.Database.RollbackTransaction();
                    }


                }

                remplirgriddet();
                myrefresh();
            }
            catch (Exception ex)
            {
            }
        }
            #endregion

        /// <summary>
        /// Routes a single-line delete by Mytypeid: 1 to deleterowccommande, 2 to deleterowcbl, 3
        /// to deleterowcfacture, 5 to deleterowcbr and 6 to deleterowcavoir. Any other value, such
        /// as 4, does nothing and triggers no refresh.
        /// </summary>
        public void deleterowdet(long id, long prodidparent = 0, bool deletealldoc = false)
        {
            try
            {
                switch (Mytypeid)
                {
                    case 1:
                        deleterowccommande(id, prodidparent, deletealldoc);
                        break;
                    case 2:
                        deleterowcbl(id, prodidparent, deletealldoc);
                        break;
                    case 3:
                        deleterowcfacture(id, prodidparent, deletealldoc);
                        break;
                    case 5:
                        deleterowcbr(id, prodidparent, deletealldoc);
                        break;
                    case 6:
                        deleterowcavoir(id, prodidparent, deletealldoc);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                
            }
        }
        /// <summary>
        /// Removes every line of the current document whose detail id is in allitemids, within one
        /// transaction, for types 2, 5, 3 and 6. Type 1 and other values delete nothing here, but
        /// they still commit an empty transaction and refresh the grid.
        /// </summary>
        public void deleteallrowdet(List<long> allitemids)
        {
            try
            {
                // Invoices and credit notes follow the single-line deletes: nothing is deleted or
                // refreshed on an accounting database unless updates to it are allowed.
                if ((Mytypeid == 3 || Mytypeid == 6) && mydbinit.isdbcompta && !mydbinit.autoriserupdatedbcompta) { return; }
                using (var db = new departmentContext())
                {
                    try
                    {
                        
                            db.Database.BeginTransaction();
                       
                        // A null or empty list skips the deletes; the empty transaction is still
                        // committed and the grid refreshed.
                        if(allitemids!=null && allitemids.Count>0)
                        {
                            switch (Mytypeid)
                            {
                                case 2:
                                    var lignesbl = db.detcbls.Where(x => x.cblid==Mydocumentid && allitemids.Any(vv=>vv==x.detcblid)).ToList();
                                    if(lignesbl != null && lignesbl.Count > 0)
                                    {

                                        db.detcbls.RemoveRange(lignesbl);
                                        db.SaveChanges();
                                    }
                                    break;
                                case 5:
                                    var lignesretour = db.detcbrs.Where(x => x.cbrid == Mydocumentid && allitemids.Any(vv=>vv==x.detcbrid)).ToList();
                                    if (lignesretour != null && lignesretour.Count > 0)
                                    {

                                        db.detcbrs.RemoveRange(lignesretour);
                                        db.SaveChanges();
                                    }
                                    break;
                                case 3:
                                    var lignesfacture = db.detcfactures.Where(x => x.cfactureid==Mydocumentid && allitemids.Any(vv=>vv==x.detcfactureid)).ToList();
                                    if (lignesfacture != null && lignesfacture.Count > 0)
                                    {

                                        db.detcfactures.RemoveRange(lignesfacture);
                                        db.SaveChanges();
                                    }
                                    break;
                                case 6:
                                    
                                    var lignesavoir = db.detcavoirs.Where(x => x.cavoirid == Mydocumentid && allitemids.Any(vv=>vv==x.detcavoirid)).ToList();
                                    if (lignesavoir != null && lignesavoir.Count > 0)
                                    {

                                        db.detcavoirs.RemoveRange(lignesavoir);
                                        db.SaveChanges();
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                        
                        // Each case already saved its removals, so this call normally has nothing
                        // left to write; the commit then makes all removals permanent together.
                        db.SaveChanges();

                        db.Database.CommitTransaction();

                    }
                    catch (Exception ex)
                    {
                        // Any failure undoes every removal from this call, not just the failing
                        // one, and the error is discarded.
                        db.Database.RollbackTransaction();
                    }
                }

                // Runs after success or rollback, but not when the accounting guard above returned
                // early.
                remplirgriddet();
                myrefresh();

            }
            catch (Exception e)
            {
                
            }
        }
    }
}
