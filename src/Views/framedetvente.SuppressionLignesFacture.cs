/*
 * Removes detail rows from the document open in this control (Mydocumentid) in one of three
 * tables: detcfactures, detcavoirs or detccs. Each method picks the rows to remove in one of three
 * ways: the single row id; that row plus every row with a given produitid; or, when deletealldoc
 * is set, every row linked to the same source document as row id. The deletes run in one
 * transaction on a fresh departmentContext, which rolls back if any step throws. After the context
 * is disposed, each method calls remplirgriddet and then myrefresh.
 */
using DevExpress.Mvvm.DataModel;
using DevExpress.Xpf.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xaml;
using Galvalia.Model;
using Dapper;
using IntPtr = System.IntPtr;
using Syncfusion.Windows.Controls.Grid;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views
{
    public partial class framedetvente : UserControl
    {
        /// <summary>
        /// Deletes row id from the detcfactures rows of Mydocumentid; with deletealldoc it also
        /// removes sibling rows taken from the same cbl or cticket; prodidparent above zero
        /// overrides both. Any exception is swallowed, so callers get no signal of failure.
        /// </summary>
        void deleterowcfacture(Int64 id, long prodidparent=0,bool deletealldoc=false)
        {

            try
            {
                // When isdbcompta is set, nothing is deleted unless autoriserupdatedbcompta is
                // also set, and the grid is not refreshed either.
                if (mydbinit.isdbcompta && !mydbinit.autoriserupdatedbcompta) { return; }

                // Both lists start empty, so the later Count checks fall through to the single-row
                // delete unless deletealldoc fills one of them.
                List<long> lsls = new List<long>();
                List<long> lstk = new List<long>();
                //delete det
                using (var areaContext = new departmentContext())
                {
                    try
                    {
                        if (deletealldoc)
                        {
                            // This lookup runs before BeginTransaction, so it reads outside the
                            // transaction; if row id is not in this document, both lists stay
                            // empty.
                            var r = areaContext.detcfactures.Where(x => x.cfactureid == Mydocumentid && x.detcfactureid == id).FirstOrDefault();
                            if (r != null)
                            {
                                if (r.detcblid != null)
                                {

                                    var c = areaContext.detcbls.Where(x => x.detcblid == r.detcblid).FirstOrDefault();
                                    if (c != null)
                                        lsls = areaContext.detcbls.Where(x => x.cblid == c.cblid).Select(x => x.detcblid).ToList();
                                }
                                else if (r.detcticketid != null)
                                {
                                    var c = areaContext.detctickets.Where(x => x.detcticketid == r.detcticketid).FirstOrDefault();
                                    if (c != null)
                                        lstk = areaContext.detctickets.Where(x => x.cticketid == c.cticketid).Select(x => x.detcticketid).ToList();
                                }
                            }
                        }
                        areaContext.Database.BeginTransaction();
                        // This branch ignores lsls and lstk, so deletealldoc has no effect here.
                        // It deletes row id together with every row in this document whose
                        // produitid equals prodidparent.
                        if (prodidparent > 0) //on supprime un composant pour l'amener en dimax
                        {
                            // The {0}, {1}, {2} placeholders are passed as SQL parameters by
                            // ExecuteSqlRaw, not spliced into the text.
                            areaContext.Database.ExecuteSqlRaw("delete from detcfactures where cfactureid={0} and ( detcfactureid={1} or produitid={2})", Mydocumentid, id, prodidparent);
                        }
                        else
                        {
                            if (lsls != null && lsls.Count > 0)
                            {
                                // This loads every invoice row of this document whose detcblid is
                                // in lsls and removes them as tracked entities. Row id is among
                                // them, because its own detcblid is in the list.
                                var lst4 = areaContext.detcfactures.Where(x => x.cfactureid == Mydocumentid && x.detcblid != null && lsls.Any(vv => vv == x.detcblid)).ToList();
                                if (lst4 != null && lst4.Count > 0)
                                {
                                    areaContext.detcfactures.RemoveRange(lst4);
                                    areaContext.SaveChanges();
                                }
                            }
                            else if (lstk != null && lstk.Count > 0)
                            {
                                var lst4 = areaContext.detcfactures.Where(x => x.cfactureid == Mydocumentid && x.detcticketid != null && lstk.Any(vv => vv == x.detcticketid)).ToList();
                                if (lst4 != null && lst4.Count > 0)
                                {
                                    areaContext.detcfactures.RemoveRange(lst4);
                                    areaContext.SaveChanges();
                                }
                            }
                            else
                                areaContext.Database.ExecuteSqlRaw("delete from detcfactures where cfactureid={0} and detcfactureid={1}", Mydocumentid, id);
                        }
                        areaContext.Database.CommitTransaction();
                    }
                    catch (Exception)
                    {
                        // A rollback here leaves the table unchanged, but execution still
                        // continues to the refresh calls below.
                        areaContext.Database.RollbackTransaction();
                    }
                }
                remplirgriddet();
                myrefresh();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Works the same way as deleterowcfacture, applied to detcavoirs of Mydocumentid. The only
        /// link followed for deletealldoc is detcbrid, which gathers every detcbr line that shares
        /// its cbrid.
        /// </summary>
        void deleterowcavoir(Int64 id, long prodidparent = 0, bool deletealldoc = false)
        {

            try
            {
                if (mydbinit.isdbcompta && !mydbinit.autoriserupdatedbcompta) { return; }

                // There is no ticket list here, so a row linked only by other means falls back to
                // the single-row delete.
                List<long> lsls = new List<long>();
                //delete det
                using (var areaContext = new departmentContext())
                {
                    try
                    {
                        if (deletealldoc)
                        {
                            var r = areaContext.detcavoirs.Where(x => x.cavoirid == Mydocumentid && x.detcavoirid == id).FirstOrDefault();
                            if (r != null)
                            {
                                if (r.detcbrid != null)
                                {

                                    // This resolves the detcbr line to find its cbrid, then
                                    // collects the ids of all detcbr lines under that cbrid.
                                    var c = areaContext.detcbrs.Where(x => x.detcbrid == r.detcbrid).FirstOrDefault();
                                    if (c != null)
                                        lsls = areaContext.detcbrs.Where(x => x.cbrid == c.cbrid).Select(x => x.detcbrid).ToList();
                                }
                            }
                        }
                        areaContext.Database.BeginTransaction();
                        if (prodidparent > 0) //on supprime un composant pour l'amener en dimax
                        {
                            areaContext.Database.ExecuteSqlRaw("delete from detcavoirs where cavoirid={0} and ( detcavoirid={1} or produitid={2})", Mydocumentid, id, prodidparent);
                        }
                        else
                        {
                            if (lsls != null && lsls.Count > 0)
                            {
                                // This selects the credit rows of this document whose detcbrid is
                                // one of the collected ids; row id is included among them.
                                var lst4 = areaContext.detcavoirs.Where(x => x.cavoirid == Mydocumentid && x.detcbrid != null && lsls.Any(vv => vv == x.detcbrid)).ToList();
                                if (lst4 != null && lst4.Count > 0)
                                {
                                    areaContext.detcavoirs.RemoveRange(lst4);
                                    areaContext.SaveChanges();
                                }
                            }
                            else
                                areaContext.Database.ExecuteSqlRaw("delete from detcavoirs where cavoirid={0} and detcavoirid={1}", Mydocumentid, id);
                        }
                        areaContext.Database.CommitTransaction();
                    }
                    catch (Exception)
                    {
                        // After a rollback, the grid is still reloaded from the unchanged data.
                        areaContext.Database.RollbackTransaction();
                    }
                }
                remplirgriddet();
                myrefresh();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Works the same way as deleterowcfacture, applied to detccs rows keyed by ccommandeid.
        /// deletealldoc follows detcdevisid to every detcdevis line that shares its cdevisid. This
        /// method has no isdbcompta check before deleting.
        /// </summary>
        void deleterowccommande(Int64 id, long prodidparent = 0, bool deletealldoc = false)
        {

            try
            {
                List<long> lsls = new List<long>();
                //delete det
                using (var areaContext = new departmentContext())
                {
                    try
                    {
                        if (deletealldoc)
                        {
                            var r = areaContext.detccs.Where(x => x.ccommandeid == Mydocumentid && x.detccid == id).FirstOrDefault();
                            if (r != null)
                            {
                                if (r.detcdevisid != null)
                                {

                                    // This finds the cdevis that owns the linked detcdevis line,
                                    // so that all of its lines can be matched.
                                    var c = areaContext.detcdeviss.Where(x => x.detcdevisid == r.detcdevisid).FirstOrDefault();
                                    if (c != null)
                                        lsls = areaContext.detcdeviss.Where(x => x.cdevisid == c.cdevisid).Select(x => x.detcdevisid).ToList();
                                }
                            }
                        }
                        areaContext.Database.BeginTransaction();
                        if (prodidparent > 0) //on supprime un composant pour l'amener en dimax
                        {
                            // This deletes row id plus every row of this order whose produitid
                            // equals prodidparent, whatever their detcdevisid.
                            areaContext.Database.ExecuteSqlRaw("delete from detccs where ccommandeid={0} and ( detccid={1} or produitid={2})", Mydocumentid, id, prodidparent);
                        }
                        else
                        {
                            if (lsls != null && lsls.Count > 0)
                            {
                                // This loads the order rows of this document whose detcdevisid
                                // falls in the collected list, then removes them through change
                                // tracking.
                                var lst4 = areaContext.detccs.Where(x => x.ccommandeid == Mydocumentid && x.detcdevisid != null && lsls.Any(vv => vv == x.detcdevisid)).ToList();
                                if (lst4 != null && lst4.Count > 0)
                                {
                                    areaContext.detccs.RemoveRange(lst4);
                                    areaContext.SaveChanges();
                                }
                            }
                            else
                                areaContext.Database.ExecuteSqlRaw("delete from detccs where ccommandeid={0} and detccid={1}", Mydocumentid, id);
                        }
                        // This SaveChanges runs on every path before commit. On the raw-SQL paths
                        // nothing is tracked, so it has nothing to write.
                        areaContext.SaveChanges();
                        areaContext.Database.CommitTransaction();
                    }
                    catch (Exception)
                    {
                        areaContext.Database.RollbackTransaction();
                    }
                }
                // This runs after the context is disposed, whether the transaction committed or
                // rolled back.
                remplirgriddet();
                myrefresh();
            }
            catch (Exception)
            {
            }
        }


    }
}
