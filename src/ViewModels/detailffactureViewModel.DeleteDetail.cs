/*
 * Deletes the selected detail row of the open document, or, for a product with declinaison set,
 * optionally every row of that document sharing the row's produitid and prodid. Mytypeid picks
 * which detail table of departmentContext is touched, Mydocumentid scopes the bulk delete, and
 * MyCurrentItem supplies the row keys read through getmyvaluelong and getmyvalue3. Permission,
 * state and confirmation checks run first and any of them can end the call early without touching
 * the database. After a delete, the product's stock figure in LookUpproduits may be recomputed,
 * the parent is refreshed and the selection is cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Microsoft.EntityFrameworkCore;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using Galvalia.Model;
using DevExpress.Xpf.Core;
#pragma warning disable 

namespace Galvalia.ViewModels
{
    public partial class detailffactureViewModel : DevExpress.Mvvm.ViewModelBase
    {
        /// <summary>
        /// Exposed as a DevExpress MVVM command, so the view binds to it by convention rather than
        /// calling it directly.
        /// </summary>
        [DevExpress.Mvvm.DataAnnotations.Command]

        public void Deletedetail()
        {
            try
            {

                // With no row selected there is nothing to identify, so the command silently does
                // nothing; no message is shown.
                if (MyCurrentItem == null)
                {
                    return;

                }

                // The "deletedocachat" right is checked before any dialog, so a user without it
                // never reaches the confirmation prompt.
                if (!mydbinit.verifdroitbyname("deletedocachat"))

                {
                    DXMessageBox.Show("Suppression non autorisé");
                    return;
                }
                // For type 16 the row's detfblid is read as a long; any positive value blocks the
                // delete, while zero or a negative value lets it through.
                if (Mytypeid == 16 && getmyvaluelong(MyCurrentItem, "detfblid") > 0)

                {
                    DXMessageBox.Show("Suppression impossible ,ligne bl facturé");
                    return;
                }

                // For type 15 the delete is refused only when Listedets has at least one entry and
                // the current row's "qte" value equals its "qtetrans" value; a row whose two
                // values differ can still be removed.
                if (Mytypeid == 15 && Listedets.Any() && getmyvalue(MyCurrentItem, "qte") == getmyvalue(MyCurrentItem, "qtetrans"))

                {
                    DXMessageBox.Show("Suppression impossible ,bl facturé");
                    return;
                }

                // Answering No here aborts before the context is opened, so nothing has been
                // changed at that point.
                if (DXMessageBox.Show("Confirmation", Galvalia.Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
                {

                    return;

                }

                // mychoix stays false unless the selected product has declinaison set and the user
                // answers Yes, so for other products only the single current row is ever removed.
                var mychoix = false;
                if (SelectedProduct.declinaison)
                {
                    mychoix = DXMessageBox.Show("Confirmation", "Voulez vous supprimer les autres Tailles et Couleurs", MessageBoxButton.YesNo) == MessageBoxResult.Yes;
                }
                // A fresh context is opened for this delete and disposed after the switch, so
                // entities loaded here are not shared with other contexts in the view model.
                using (var dep = new departmentContext())

                {


                    // Declared dynamic because each branch assigns either a query over a different
                    // detail table or a single entity, and the same variable is passed to
                    // RemoveRange or Remove.
                    dynamic mid = null;
                    // Each case follows the same pattern for its own table: with mychoix, all rows
                    // matching the document, product and prodid are removed; otherwise one row is
                    // found by its own key. A Mytypeid matching no case deletes nothing, but the
                    // stock refresh, Refreshparent and clearing below still run.
                    switch (Mytypeid)
                    {

                        case 12:
                            if (mychoix)

                            {
                                // Example: with Mydocumentid 42 and mychoix true, every detfdeviss
                                // row whose fdevisid is 42 and whose produitid and prodid match
                                // the selected product and the current row's prodid is removed
                                // together in one SaveChanges.
                                mid = dep.detfdeviss.Where(x => x.fdevisid == Mydocumentid && x.produitid == SelectedProduct.produitid && x.prodid == getmyvalue3(MyCurrentItem, ("prodid")));

                                if (mid != null)

                                {
                                    dep.detfdeviss.RemoveRange(mid);
                                    dep.SaveChanges();

                                }

                            }
                            else
                            {

                                // The single-row path matches only the primary key read from the
                                // current row, so other rows of the same product stay in place.
                                mid = dep.detfdeviss.Where(x => x.detfdevisid == getmyvaluelong(MyCurrentItem, "detfdevisid")).FirstOrDefault();

                                if (mid != null)

                                {
                                    dep.detfdeviss.Remove(mid);
                                    dep.SaveChanges();

                                }
                            }


                            break;
                        case 13:
                            if (mychoix)

                            {
                                mid = dep.detfcs.Where(x => x.fcommandeid == Mydocumentid && x.produitid == SelectedProduct.produitid && x.prodid == getmyvalue3(MyCurrentItem, ("prodid")));

                                if (mid != null)

                                {
                                    dep.detfcs.RemoveRange(mid);
                                    dep.SaveChanges();

                                }

                            }
                            else
                            {

                                mid = dep.detfcs.Where(x => x.detfcid == getmyvaluelong(MyCurrentItem, "detfcid")).FirstOrDefault();

                                if (mid != null)

                                {
                                    dep.detfcs.Remove(mid);
                                    dep.SaveChanges();

                                }
                            }
                            break;
                        // Type 15 reaches this point only after passing the check on Listedets,
                        // qte and qtetrans above.
                        case 15:
                            if (mychoix)

                            {
                                mid = dep.detfbls.Where(x => x.fblid == Mydocumentid && x.produitid == SelectedProduct.produitid && x.prodid == getmyvalue3(MyCurrentItem, ("prodid")));

                                if (mid != null)

                                {
                                    dep.detfbls.RemoveRange(mid);

                                    dep.SaveChanges();

                                }

                            }
                            else
                            {

                                mid = dep.detfbls.Where(x => x.detfblid == getmyvaluelong(MyCurrentItem, "detfblid")).FirstOrDefault();

                                if (mid != null)

                                {
                                    dep.detfbls.Remove(mid);

                                    dep.SaveChanges();

                                }
                            }

                            break;
                        // Type 16 reaches this point only when the current row's detfblid is not
                        // positive. The bulk path removes the matching detffactures rows without
                        // reading each row's detfblid.
                        case 16:
                            if (mychoix)

                            {
                                mid = dep.detffactures.Where(x => x.ffactureid == Mydocumentid && x.produitid == SelectedProduct.produitid && x.prodid == getmyvalue3(MyCurrentItem, ("prodid")));

                                if (mid != null)

                                {
                                    dep.detffactures.RemoveRange(mid);

                                    dep.SaveChanges();

                                }

                            }
                            else
                            {
                                mid = dep.detffactures.Where(x => x.detffactureid == getmyvaluelong(MyCurrentItem, "detffactureid")).FirstOrDefault();

                                if (mid != null)

                                {
                                    dep.detffactures.Remove(mid);

                                    dep.SaveChanges();

                                }
                            }

                            break;

                        case 17:
                            if (mychoix)

                            {
                                mid = dep.detfbrs.Where(x => x.fbrid == Mydocumentid && x.produitid == SelectedProduct.produitid && x.prodid == getmyvalue3(MyCurrentItem, ("prodid")));

                                if (mid != null)

                                {
                                    dep.detfbrs.RemoveRange(mid);

                                    dep.SaveChanges();

                                }

                            }
                            else
                            {

                                mid = dep.detfbrs.Where(x => x.detfbrid == getmyvaluelong(MyCurrentItem, "detfbrid")).FirstOrDefault();

                                if (mid != null)

                                {
                                    dep.detfbrs.Remove(mid);

                                    dep.SaveChanges();

                                }
                            }

                            break;
                        case 18:
                            if (mychoix)

                            {
                                mid = dep.detfavoirs.Where(x => x.favoirid == Mydocumentid && x.produitid == SelectedProduct.produitid && x.prodid == getmyvalue3(MyCurrentItem, ("prodid")));

                                if (mid != null)

                                {
                                    dep.detfavoirs.RemoveRange(mid);

                                    dep.SaveChanges();

                                }

                            }
                            else
                            {

                                mid = dep.detfavoirs.Where(x => x.detfavoirid == getmyvaluelong(MyCurrentItem, "detfavoirid")).FirstOrDefault();

                                if (mid != null)

                                {
                                    dep.detfavoirs.Remove(mid);

                                    dep.SaveChanges();

                                }
                            }

                            break;




                        // Types 7, 8 and 9 use the same two paths on the detbonsorties,
                        // detbonentrees and detbontransferts tables, keyed by their own document
                        // and row ids.
                        case 7:
                            if (mychoix)

                            {
                                mid = dep.detbonsorties.Where(x => x.bonsortieid == Mydocumentid && x.produitid == SelectedProduct.produitid && x.prodid == getmyvalue3(MyCurrentItem, ("prodid")));

                                if (mid != null)

                                {
                                    dep.detbonsorties.RemoveRange(mid);

                                    dep.SaveChanges();

                                }

                            }
                            else
                            {

                                mid = dep.detbonsorties.Where(x => x.detbonsortieid == getmyvaluelong(MyCurrentItem, "detbonsortieid")).FirstOrDefault();

                                if (mid != null)

                                {
                                    dep.detbonsorties.Remove(mid);

                                    dep.SaveChanges();

                                }
                            }

                            break;

                        case 8:
                            if (mychoix)

                            {
                                mid = dep.detbonentrees.Where(x => x.bonentreeid == Mydocumentid && x.produitid == SelectedProduct.produitid && x.prodid == getmyvalue3(MyCurrentItem, ("prodid")));

                                if (mid != null)

                                {
                                    dep.detbonentrees.RemoveRange(mid);

                                    dep.SaveChanges();

                                }

                            }
                            else
                            {

                                mid = dep.detbonentrees.Where(x => x.detbonentreeid == getmyvaluelong(MyCurrentItem, "detbonentreeid")).FirstOrDefault();

                                if (mid != null)

                                {
                                    dep.detbonentrees.Remove(mid);

                                    dep.SaveChanges();

                                }
                            }

                            break;

                        case 9:

                            if (mychoix)

                            {
                                mid = dep.detbontransferts.Where(x => x.bontransfertid == Mydocumentid && x.produitid == SelectedProduct.produitid && x.prodid == getmyvalue3(MyCurrentItem, ("prodid")));

                                if (mid != null)

                                {
                                    dep.detbontransferts.RemoveRange(mid);

                                    dep.SaveChanges();

                                }

                            }
                            else
                            {

                                mid = dep.detbontransferts.Where(x => x.detbontransfertid == getmyvaluelong(MyCurrentItem, "detbontransfertid")).FirstOrDefault();

                                if (mid != null)

                                {
                                    dep.detbontransferts.Remove(mid);

                                    dep.SaveChanges();

                                }
                            }
                            break;

                    }
                }



                // The stock figure is only recomputed when stock is shown, and only for a positive
                // Myproduitid. getstock is called with null as its second argument, and the result
                // is written onto the first LookUpproduits entry with that produitid.
                if (Showstock)
                {
                    // If no lookup entry has that produitid, FirstOrDefault yields null and the
                    // assignment throws. The catch below then shows the message, and Refreshparent
                    // and the clearing of MyCurrentItem are skipped.
                    if (Myproduitid > 0)


                        LookUpproduits.Where(x => x.produitid == Myproduitid).FirstOrDefault().qtestock = getstock(Myproduitid, null);
                }
                // Runs after the context is disposed, so the parent is refreshed only after the
                // changes are saved.
                Refreshparent();
                // Clearing the selection means that invoking the command again does nothing until
                // another row is selected.
                MyCurrentItem = null;


            }
            catch (Exception ee)
            {
                // Any exception, including database errors from SaveChanges or a null
                // SelectedProduct, ends up here. Only its message is shown, and nothing is
                // rethrown or logged.
                System.Windows.MessageBox.Show(ee.Message, "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return;
            }
        }


    }
}
