/*
 * Loads the line grid of a sales document and adds new lines to it. remplirgriddet picks the
 * detail view that matches Mytypeid, reads the rows of Mydocumentid into Listedets with the
 * highest order first, binds them to griddet and fills the product lookup once. addrowdet runs
 * price, stock and discount checks on a new line. It then either merges the line into an existing
 * one through editrowdet or writes it to the matching detail table in a fresh departmentContext.
 * Afterwards it calls remplirgriddet and myrefresh so the grid shows what the database holds, and
 * each failed check returns before anything is written.
 */
using DevExpress.Xpf.Core;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{
    public partial class framedetvente : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Rebuilds Listedets from the database and binds it to griddet, giving a new document an
        /// empty list. Any exception is swallowed without a message and leaves whatever was loaded
        /// up to that point, while IsLoading is reset in finally on every path.
        /// </summary>
        public void remplirgriddet()
        {
            try
            {
                // Showtarif1 is false only when multi-tariff mode is on and the selected client
                // has a tariff id above 1. A client with no tariff or with tariff 1 keeps it
                // shown.
                if (mydbinit.ismultitarif && Selectedclient != null && Selectedclient.tarifid.HasValue && Selectedclient.tarifid > 1)
                {
                    Showtarif1 = false;
                }
                else
                {
                    Showtarif1 = true;
                }
                IsLoading = true;
                if (IsNew)
                {
                    Listedets = new ObservableCollection<Detailvente>();
                }
                else
                {
                    // Each type id reads its own detail view, filtered to Mydocumentid and sorted
                    // by ordre descending, so the first item holds the highest order number that
                    // addrowdet builds on. A type id with no case here leaves Listedets as it was.
                    switch (Mytypeid)
                    {
                        case 0:
                            Listedets = new ObservableCollection<Detailvente>(Detailvente.GetInfocdevis(mycontext.detcdevisviews.AsNoTracking().Where(x => x.documentid == Mydocumentid).OrderByDescending(x => x.ordre), mydbinit.modeaffichedetdocument));
                            break;
                        case 1:
                            Listedets = new ObservableCollection<Detailvente>(Detailvente.GetInfocc(mycontext.detccviews.AsNoTracking().Where(x => x.documentid == Mydocumentid).OrderByDescending(x => x.ordre), mydbinit.modeaffichedetdocument));
                            break;
                        case 2:
                            Listedets = new ObservableCollection<Detailvente>(Detailvente.GetInfocbl(mycontext.detcblviews.AsNoTracking().Where(x => x.documentid == Mydocumentid).OrderByDescending(x => x.ordre), mydbinit.modeaffichedetdocument));
                            break;
                        case 5:
                            Listedets = new ObservableCollection<Detailvente>(Detailvente.GetInfocbr(mycontext.detcbrviews.AsNoTracking().Where(x => x.documentid == Mydocumentid).OrderByDescending(x => x.ordre), mydbinit.modeaffichedetdocument));
                            break;
                        case 3:
                            Listedets = new ObservableCollection<Detailvente>(Detailvente.GetInfocfacture(mycontext.detcfactureviews.AsNoTracking().Where(x => x.documentid == Mydocumentid).OrderByDescending(x => x.ordre), mydbinit.modeaffichedetdocument));
                            break;
                        case 6:
                            Listedets = new ObservableCollection<Detailvente>(Detailvente.GetInfocavoir(mycontext.detcavoirviews.AsNoTracking().Where(x => x.documentid == Mydocumentid).OrderByDescending(x => x.ordre), mydbinit.modeaffichedetdocument));
                            break;
                        case 4:
                            // Ticket lines are converted with display mode 0 instead of
                            // modeaffichedetdocument.
                            Listedets = new ObservableCollection<Detailvente>(Detailvente.GetInfocticket(mycontext.detcticketviews.AsNoTracking().Where(x => x.documentid == Mydocumentid).OrderByDescending(x => x.ordre), 0));
                            break;
                    }
                }
                griddet.ItemsSource = Listedets;
                // The product lookup is filled only while _LookUpproduits is null, so later
                // reloads keep the first list and its stock figures.
                if (_LookUpproduits == null)
                {
                    // For type ids 2 and 3 under stock mode 2 on a single site, only sale products
                    // with stock above zero are offered.
                    if ((Mytypeid == 2 || Mytypeid == 3) && mydbinit.modestockmin == 2 && !mydbinit.ismultisite)
                    {
                        // Products already on the loaded lines stay in the lookup even at zero
                        // stock, so existing lines still find their product; a new document skips
                        // this.
                        var disttid = Listedets.Where(x => x.produitid.HasValue).Select(x => x.produitid!.Value).ToList();
                        if (disttid.Any() && !IsNew)
                        {
                            LookUpproduits = new ObservableCollection<produitsview>(mycontext.produitsviews.AsNoTracking().Where(x => (x.isvente && x.qtestock > 0) || disttid.Any(vv => vv == x.produitid)).OrderBy(v => v.produitcode));
                        }
                        else
                        {
                            LookUpproduits = new ObservableCollection<produitsview>(mycontext.produitsviews.AsNoTracking().Where(x => x.isvente && x.qtestock > 0).OrderBy(v => v.produitcode));
                        }
                    }
                    else
                    {
                        LookUpproduits = new ObservableCollection<produitsview>(mycontext.produitsviews.AsNoTracking().Where(x => x.isvente).OrderBy(v => v.produitcode));
                    }
                }
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Checks the line rr against the current document, then merges it into an existing line or
        /// inserts it. The cost check and the merge both read SelectedProduct, so SelectedProduct
        /// is expected to be the product of rr.
        /// </summary>
        public void addrowdet(Detailvente rr)
        {
            try
            {
                // A net TTC below the purchase TTC is refused, unless the discount is exactly 100
                // or a purchase price of zero turns the check off. With a security word set, the
                // verifprixvente dialog must return true to go on; without one the line is
                // rejected outright.
                if (mydbinit.controlprixvente && SelectedProduct.ttc_achat > 0 && rr.prixttcnet < SelectedProduct.ttc_achat && rr.remise != 100)
                {
                    if (!string.IsNullOrEmpty(mydbinit.mysociete.motsecurite))
                    {
                        if (new verifprixvente().ShowDialog() != true)
                        {
                            return;
                        }
                    }
                    else
                    {
                        DXMessageBox.Show("Prix non valide ,dépassement de cout");
                        return;
                    }
                }
                // Type ids 3 and 6 are left unchanged without a message when the accounting
                // database is on and updates to it are not allowed.
                if ((Mytypeid == 3 || Mytypeid == 6) && mydbinit.isdbcompta && !mydbinit.autoriserupdatedbcompta)
                {
                    return;
                }
                // Stock checks apply to type ids 0 to 4 only. Example: stock 10, quantity 8 and
                // minimum 5 leave 2, which is below 5, so mode 1 asks for confirmation and mode 2
                // refuses the line.
                if (Mytypeid < 5)
                {
                    if (mydbinit.modestockmin == 1)
                    {
                        if (rr.qtestock - rr.qte < rr.qtestockmin && DXMessageBox.Show("Confirmation", "Vous avez atteint le stock min de cet article, Voulez vous continuer ?", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                        {
                            return;
                        }
                    }
                    else if (mydbinit.modestockmin == 2 && rr.qtestock - rr.qte < rr.qtestockmin)
                    {
                        DXMessageBox.Show("Stock non Disponible");
                        return;
                    }
                }
                // Caps apply only to non-promo lines whose discount is above 0 and below 100. A
                // cap of 0 means no limit, and the product, client and user caps are checked in
                // that order, the first one exceeded stopping the line. Example: a discount of 15
                // against a product cap of 10 shows the cap 10 and returns.
                if (!rr.ispromo && rr.remise > 0 && rr.remise < 100)
                {
                    // The product is looked up in the cached LookUpproduits, so the product of rr
                    // is expected to be in that list.
                    produitsview prod = LookUpproduits.FirstOrDefault(x => x.produitid == rr.produitid);
                    if (prod.remise_max > 0 && prod.remise_max < rr.remise)
                    {
                        DXMessageBox.Show("Attention ,Plafon Remise = " + prod.remise_max.ToString("0.###"));
                        return;
                    }
                    if (Selectedclient.plafonremise > 0 && Selectedclient.plafonremise < rr.remise)
                    {
                        DXMessageBox.Show("Attention ,Plafon Remise = " + Selectedclient.plafonremise.ToString("0.###"));
                        return;
                    }
                    if (mydbinit.CurrentUser.plafonremise > 0 && mydbinit.CurrentUser.plafonremise < rr.remise)
                    {
                        DXMessageBox.Show("Attention ,Plafon Remise = " + mydbinit.CurrentUser.plafonremise.ToString("0.###"));
                        return;
                    }
                }
                // When regrouping is on and its mode is not 2, a product already saved on the
                // document (a line that has an id) is not added twice; its quantity grows instead.
                if (mydbinit.isregroupeqte && mydbinit.moderegroupeqte != 2)
                {
                    Detailvente existing = _Listedets.FirstOrDefault(x => x.produitid == SelectedProduct.produitid && x.id.HasValue);
                    if (existing != null)
                    {
                        if (DXMessageBox.Show("Confirmation", "Article existe déja Voulez vous Continuer ?", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                        {
                            // Declining reloads the grid from the database and adds nothing.
                            remplirgriddet();
                            return;
                        }
                        // Totals are recomputed with both discounts applied one after the other.
                        // Example: 2 + 3 gives 5 units at HT 10, a total of 50, and discounts of
                        // 10 and 5 give a net of 50 × 0.9 × 0.95 = 42.75.
                        existing.qte = existing.qte + rr.qte;
                        existing.totalht = existing.qte * existing.prixht;
                        existing.totalhtnet = existing.totalht * (1 - existing.remise / 100) * (1 - existing.remise2 / 100);
                        existing.totalttc = existing.prixttc * existing.qte;
                        existing.totalttcnet = existing.totalttc * (1 - existing.remise / 100) * (1 - existing.remise2 / 100);
                        existing.prixttcnet = existing.prixttc * (1 - existing.remise / 100) * (1 - existing.remise2 / 100);
                        // editrowdet writes the merged line, and the reload that follows shows it.
                        editrowdet(existing);
                        remplirgriddet();
                        return;
                    }
                }
                using (departmentContext context = new departmentContext())
                {
                    try
                    {
                        // VAT is taken on the net HT raised by both the dc and fodec percentages.
                        // Example: net 100, dc 1, fodec 1 and tva 19 give 100 × 1.02 × 0.19 =
                        // 19.38, with vtaxe1 and vtaxe2 each equal to 1.
                        decimal vtva = rr.totalhtnet * (1 + (rr.dc + rr.fodec) / 100) * (rr.tva / 100);
                        decimal vtaxe1 = rr.totalhtnet * (rr.dc / 100);
                        decimal vtaxe2 = rr.totalhtnet * (rr.fodec / 100);
                        // Because Listedets is sorted by ordre descending, its first item holds
                        // the highest order, and the new line gets that number plus one, or 1 on
                        // an empty document. Example: a highest order of 4 gives 5.
                        Detailvente last = Listedets.FirstOrDefault();
                        int ordre = 1;
                        if (last != null)
                        {
                            ordre = last.ordre + 1;
                        }
                        // Only type ids 1, 2, 3, 5 and 6 get an insert; for 0, 4 or any other id
                        // nothing is added and SaveChanges has nothing to write. Each insert reads
                        // produitid with !.Value, so a line without a product throws here and its
                        // message is shown.
                        switch (Mytypeid)
                        {
                            case 1:
                                // Of the five inserts, only detcc also stores
                                // descriptiontechnique.
                                context.detccs.Add(new detcc { ccommandeid = Mydocumentid, produitid = rr.produitid!.Value, produit2id = rr.produit2id, taxefamilleid = rr.taxefamilleid, qte = rr.qte, ht = rr.prixht, ttc = rr.prixttc, totalht = rr.totalht, totalhtnet = rr.totalhtnet, totalttc = rr.totalttc, totalttcnet = rr.totalttcnet, remise = rr.remise, remise2 = rr.remise2, tva = rr.tva, vtva = vtva, taxe1 = rr.dc, vtaxe1 = vtaxe1, taxe2 = rr.fodec, vtaxe2 = vtaxe2, siteid = Mysiteid, date = Mydocumentdate, description = rr.description, descriptiontechnique = rr.descriptiontechnique, ordre = ordre, prodid = rr.prodid, ttcachat = rr.ttcachat, htachat = rr.htachat });
                                break;
                            case 2:
                                context.detcbls.Add(new detcbl { cblid = Mydocumentid, produitid = rr.produitid!.Value, produit2id = rr.produit2id, taxefamilleid = rr.taxefamilleid, qte = rr.qte, ht = rr.prixht, ttc = rr.prixttc, totalht = rr.totalht, totalhtnet = rr.totalhtnet, totalttc = rr.totalttc, totalttcnet = rr.totalttcnet, remise = rr.remise, remise2 = rr.remise2, tva = rr.tva, vtva = vtva, taxe1 = rr.dc, vtaxe1 = vtaxe1, taxe2 = rr.fodec, vtaxe2 = vtaxe2, siteid = Mysiteid, date = Mydocumentdate, description = rr.description, ordre = ordre, prodid = rr.prodid, ttcachat = rr.ttcachat, htachat = rr.htachat });
                                break;
                            case 5:
                                context.detcbrs.Add(new detcbr { cbrid = Mydocumentid, produitid = rr.produitid!.Value, produit2id = rr.produit2id, taxefamilleid = rr.taxefamilleid, qte = rr.qte, ht = rr.prixht, ttc = rr.prixttc, totalht = rr.totalht, totalhtnet = rr.totalhtnet, totalttc = rr.totalttc, totalttcnet = rr.totalttcnet, remise = rr.remise, remise2 = rr.remise2, tva = rr.tva, vtva = vtva, taxe1 = rr.dc, vtaxe1 = vtaxe1, taxe2 = rr.fodec, vtaxe2 = vtaxe2, siteid = Mysiteid, date = Mydocumentdate, description = rr.description, ordre = ordre, prodid = rr.prodid, ttcachat = rr.ttcachat, htachat = rr.htachat });
                                break;
                            case 3:
                                context.detcfactures.Add(new detcfacture { cfactureid = Mydocumentid, produitid = rr.produitid!.Value, produit2id = rr.produit2id, taxefamilleid = rr.taxefamilleid, qte = rr.qte, ht = rr.prixht, ttc = rr.prixttc, totalht = rr.totalht, totalhtnet = rr.totalhtnet, totalttc = rr.totalttc, totalttcnet = rr.totalttcnet, remise = rr.remise, remise2 = rr.remise2, tva = rr.tva, vtva = vtva, taxe1 = rr.dc, vtaxe1 = vtaxe1, taxe2 = rr.fodec, vtaxe2 = vtaxe2, siteid = Mysiteid, date = Mydocumentdate, description = rr.description, ordre = ordre, prodid = rr.prodid, ttcachat = rr.ttcachat, htachat = rr.htachat });
                                break;
                            case 6:
                                context.detcavoirs.Add(new detcavoir { cavoirid = Mydocumentid, produitid = rr.produitid!.Value, produit2id = rr.produit2id, taxefamilleid = rr.taxefamilleid, qte = rr.qte, ht = rr.prixht, ttc = rr.prixttc, totalht = rr.totalht, totalhtnet = rr.totalhtnet, totalttc = rr.totalttc, totalttcnet = rr.totalttcnet, remise = rr.remise, remise2 = rr.remise2, tva = rr.tva, vtva = vtva, taxe1 = rr.dc, vtaxe1 = vtaxe1, taxe2 = rr.fodec, vtaxe2 = vtaxe2, siteid = Mysiteid, date = Mydocumentdate, description = rr.description, ordre = ordre, prodid = rr.prodid, ttcachat = rr.ttcachat, htachat = rr.htachat });
                                break;
                        }
                        // If saving fails, the error is shown and the grid is reloaded anyway,
                        // so the new line simply does not appear.
                        context.SaveChanges();
                    }
                    catch (Exception ex)
                    {
                        DXMessageBox.Show(ex.Message);
                    }
                }
                // The grid is reloaded and myrefresh runs even after a save error.
                remplirgriddet();
                myrefresh();
            }
            catch (Exception ex)
            {
                // Errors raised outside the save, for example by the dialogs or by editrowdet, are
                // shown and the grid is not reloaded.
                DXMessageBox.Show(ex.Message);
            }
        }
    }
}
