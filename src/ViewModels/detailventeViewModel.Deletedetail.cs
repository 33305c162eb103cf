/*
 * Removes the selected detail line from the current sales document after a chain of refusal checks
 * and confirmation prompts. For products with declinaison set, it can instead remove every line in
 * the document that shares the same produitid and prodid. Mytypeid picks the detail table: 0
 * detcdeviss, 1 detccs, 2 detcbls, 20 detcblts, 3 detcfactures, 4 detctickets, 5 detcbrs and 6
 * detcavoirs. The removal runs in an explicit transaction on its own departmentContext. Afterwards
 * the method refreshes the product's stock figure if enabled, refreshes the parent view and clears
 * the current item.
 */
using System;
using System.Linq;

namespace Galvalia.ViewModels
{
    public partial class detailventeViewModel : DevExpress.Mvvm.ViewModelBase
    {
        /// <summary>
        /// The DevExpress Command attribute lets the view bind to this method as a command.
        /// </summary>
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Deletedetail()
        {
            // This outer handler catches failures in the checks, dialogs, stock refresh and parent
            // refresh and shows the message in an error box. Failures during the database work are
            // caught by the inner handler instead.
            try
            {
                // The null check reads the lowercase myCurrentItem, while every later read uses
                // MyCurrentItem.
                if (myCurrentItem == null) return;
                // The permission named "deletedocvente" is checked before any prompt, so a refused
                // user never sees the confirmation dialog.
                if (!mydbinit.verifdroitbyname("deletedocvente"))
                {
                    DevExpress.Xpf.Core.DXMessageBox.Show("Suppression non autorisé");
                    return;
                }
                // Nochange blocks every deletion in the document, whatever its type.
                if (Nochange)
                {
                    DevExpress.Xpf.Core.DXMessageBox.Show("Operation Réfusé,Reglement affecté ! ");
                    return;
                }
                // For type 3, a line with a positive detcblid, read through getmyvaluelong, cannot
                // be deleted.
                if (Mytypeid == 3)
                {
                    if (getmyvaluelong(MyCurrentItem, "detcblid") > 0)
                    {

                        DevExpress.Xpf.Core.DXMessageBox.Show("Suppression impossible ,ligne bl facturé");
                        return;

                    }
                }
                // This is the same type 3 rule, applied to detcticketid.
                if (Mytypeid == 3)
                {
                    if (getmyvaluelong(MyCurrentItem, "detcticketid") > 0)
                    {

                        DevExpress.Xpf.Core.DXMessageBox.Show("Suppression impossible ,ligne ticket facturé");
                        return;

                    }
                }
                // The type 2 check runs only when Listedets has entries.
                if (Mytypeid == 2)
                {
                    if (Listedets.Any())
                    {
                        // With qte 5 and qtetrans 5 the line is refused. With qte 5 and qtetrans 3
                        // it goes on to the confirmation prompt.
                        if (getmyvalue(MyCurrentItem, "qte") == getmyvalue(MyCurrentItem, "qtetrans"))
                        {
                            DevExpress.Xpf.Core.DXMessageBox.Show("Suppression impossible ,bl facturé");
                            return;
                        }

                    }
                }



                // Answering No leaves the database untouched.
                if (DevExpress.Xpf.Core.DXMessageBox.Show("Confirmation", Galvalia.Localization.ViewResources.Confirmation_Delete_row, System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.No)
                    return;
                // The member flag chooses between deleting one line by its own key and deleting
                // all lines of the product group.
                bool member = false;
                // The second prompt only appears when SelectedProduct is set and its declinaison
                // is true. Otherwise member stays false and only the current line is removed.
                if (SelectedProduct != null && SelectedProduct.declinaison == true)
                    member = DevExpress.Xpf.Core.DXMessageBox.Show("Confirmation", "Voulez vous supprimer les autres Tailles et Couleurs", System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes;
                var prodid = 0;
                // When member is false, prodid stays 0 and no query uses it.
                if (member)
                    prodid = getmyvalue3(MyCurrentItem, "prodid");
                // A new context is created for each call and disposed at the end of the using
                // block, so no tracked entities outlive the deletion.
                using (Galvalia.Model.departmentContext ctx = new Model.departmentContext())
                {

                    try
                    {
                        // Each case calls SaveChanges once inside this transaction. Any exception
                        // there rolls back and is swallowed, so the view still refreshes and no
                        // error is shown.
                        ctx.Database.BeginTransaction();
                        // obj is dynamic because it holds a query in the group branches and a
                        // single entity in the single-line branches.
                        dynamic obj = null;
                        long detid = default;
                        // A Mytypeid outside the listed cases matches no branch, so nothing is
                        // removed and the empty transaction is committed.
                        switch (Mytypeid)
                        {
                            case 0:
                                if (member)
                                {
                                    // Where returns a query rather than null, so RemoveRange
                                    // always runs. If no row matches the document, produitid and
                                    // prodid, nothing is removed.
                                    obj = ctx.detcdeviss.Where(x => x.cdevisid == Mydocumentid && x.produitid == SelectedProduct.produitid && x.prodid == prodid);
                                    if (obj != null)
                                    { ctx.detcdeviss.RemoveRange(obj); ctx.SaveChanges(); }
                                }
                                else
                                {
                                    // The single-line branch looks up the row by the current
                                    // item's detail key. FirstOrDefault yields null if the row is
                                    // already gone, and then no save happens.
                                    detid = MyCurrentItem.detcdevisid;
                                    obj = ctx.detcdeviss.FirstOrDefault(x => x.detcdevisid == detid);
                                    if (obj != null)
                                    { ctx.detcdeviss.Remove(obj); ctx.SaveChanges(); }
                                }
                                break;
                            // Each remaining case follows the same pattern, changing only the
                            // table, the document key column and the detail key property.
                            case 1:
                                if (member)
                                {
                                    obj = ctx.detccs.Where(x => x.ccommandeid == Mydocumentid && x.produitid == SelectedProduct.produitid && x.prodid == prodid);
                                    if (obj != null)
                                    { ctx.detccs.RemoveRange(obj); ctx.SaveChanges(); }
                                }
                                else
                                {
                                    detid = MyCurrentItem.detccid;
                                    obj = ctx.detccs.FirstOrDefault(x => x.detccid == detid);
                                    if (obj != null)
                                    { ctx.detccs.Remove(obj); ctx.SaveChanges(); }
                                }
                                break;
                            case 2:
                                if (member)
                                {
                                    obj = ctx.detcbls.Where(x => x.cblid == Mydocumentid && x.produitid == SelectedProduct.produitid && x.prodid == prodid);
                                    if (obj != null)
                                    { ctx.detcbls.RemoveRange(obj); ctx.SaveChanges(); }
                                }
                                else
                                {
                                    detid = MyCurrentItem.detcblid;
                                    obj = ctx.detcbls.FirstOrDefault(x => x.detcblid == detid);
                                    if (obj != null)
                                    { ctx.detcbls.Remove(obj); ctx.SaveChanges(); }
                                }
                                break;
                            // Type 20 targets detcblts, keyed by cbltid for the document and
                            // detcbltid for the line.
                            case 20:
                                if (member)
                                {
                                    obj = ctx.detcblts.Where(x => x.cbltid == Mydocumentid && x.produitid == SelectedProduct.produitid && x.prodid == prodid);
                                    if (obj != null)
                                    { ctx.detcblts.RemoveRange(obj); ctx.SaveChanges(); }
                                }
                                else
                                {
                                    detid = MyCurrentItem.detcbltid;
                                    obj = ctx.detcblts.FirstOrDefault(x => x.detcbltid == detid);
                                    if (obj != null)
                                    { ctx.detcblts.Remove(obj); ctx.SaveChanges(); }
                                }
                                break;
                            case 3:
                                if (member)
                                {
                                    obj = ctx.detcfactures.Where(x => x.cfactureid == Mydocumentid && x.produitid == SelectedProduct.produitid && x.prodid == prodid);
                                    if (obj != null)
                                    { ctx.detcfactures.RemoveRange(obj); ctx.SaveChanges(); }
                                }
                                else
                                {
                                    detid = MyCurrentItem.detcfactureid;
                                    obj = ctx.detcfactures.FirstOrDefault(x => x.detcfactureid == detid);
                                    if (obj != null)
                                    { ctx.detcfactures.Remove(obj); ctx.SaveChanges(); }
                                }
                                break;
                            case 4:
                                if (member)
                                {
                                    obj = ctx.detctickets.Where(x => x.cticketid == Mydocumentid && x.produitid == SelectedProduct.produitid && x.prodid == prodid);
                                    if (obj != null)
                                    { ctx.detctickets.RemoveRange(obj); ctx.SaveChanges(); }
                                }
                                else
                                {
                                    detid = MyCurrentItem.detcticketid;
                                    obj = ctx.detctickets.FirstOrDefault(x => x.detcticketid == detid);
                                    if (obj != null)
                                    { ctx.detctickets.Remove(obj); ctx.SaveChanges(); }
                                }
                                break;
                            case 5:
                                if (member)
                                {
                                    obj = ctx.detcbrs.Where(x => x.cbrid == Mydocumentid && x.produitid == SelectedProduct.produitid && x.prodid == prodid);
                                    if (obj != null)
                                    { ctx.detcbrs.RemoveRange(obj); ctx.SaveChanges(); }
                                }
                                else
                                {
                                    detid = MyCurrentItem.detcbrid;
                                    obj = ctx.detcbrs.FirstOrDefault(x => x.detcbrid == detid);
                                    if (obj != null)
                                    { ctx.detcbrs.Remove(obj); ctx.SaveChanges(); }
                                }
                                break;
                            case 6:
                                if (member)
                                {
                                    obj = ctx.detcavoirs.Where(x => x.cavoirid == Mydocumentid && x.produitid == SelectedProduct.produitid && x.prodid == prodid);
                                    if (obj != null)
                                    { ctx.detcavoirs.RemoveRange(obj); ctx.SaveChanges(); }
                                }
                                else
                                {
                                    detid = MyCurrentItem.detcavoirid;
                                    obj = ctx.detcavoirs.FirstOrDefault(x => x.detcavoirid == detid);
                                    if (obj != null)
                                    { ctx.detcavoirs.Remove(obj); ctx.SaveChanges(); }
                                }
                                break;
                        }
                        // Committing here makes the removal permanent before the stock figure is
                        // recomputed below.
                        ctx.Database.CommitTransaction();
                    }
                    catch (Exception)
                    {
                        // The rollback discards the partial removal, and the exception goes no
                        // further.
                        ctx.Database.RollbackTransaction();
                    }
                }
                // The stock refresh uses Myproduitid, not SelectedProduct, and only updates an
                // entry that already exists in LookUpproduits.
                if (Showstock == true)
                {
                    // getstock runs after the commit, so the recomputed qtestock reflects the
                    // removed lines.
                    if (Myproduitid > 0 && LookUpproduits.Where(x => x.produitid == Myproduitid).FirstOrDefault() != null)
                        LookUpproduits.Where(x => x.produitid == Myproduitid).FirstOrDefault().qtestock = getstock(Myproduitid);
                }
                // The parent is refreshed first, then MyCurrentItem is cleared so the selection no
                // longer points at a deleted row.
                Refreshparent();
                MyCurrentItem = null;
            }
            catch (Exception ex)
            {
                // Exceptions from the checks or the refresh end here and are shown with their
                // message only, with no title.
                System.Windows.MessageBox.Show(ex.Message, "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }


    }
}
