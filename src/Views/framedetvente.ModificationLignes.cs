/*
 * Handles edits to sale-document lines shown in a DevExpress grid and writes them back through
 * Entity Framework Core. When a row is validated, the edit is checked against cost, stock and
 * discount ceilings. It is then copied onto the stored line of the table chosen by Mytypeid, with
 * the document picked by Mydocumentid. The host data context and the grid are refreshed
 * afterwards. Helper methods read stock quantities and discount rates for a product from the
 * shared mycontext without change tracking.
 */
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Galvalia.ViewModels;
using MailKit.Search;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.Win32;
using Syncfusion.XlsIO;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using WebView = Microsoft.Web.WebView2.Wpf.WebView2;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour framedetvente.xaml
    /// </summary>
    public partial class framedetvente : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Saves one edited line. Checks run in this order: selling price against cost, the update
        /// lock on types 3 and 6, then the three discount ceilings. The first failing check stops
        /// the method. A refusal on the price check reloads the grid. A refusal on a discount
        /// ceiling only shows a message, so the grid keeps the unsaved value. Any exception
        /// escaping the inner save block is swallowed by the outer catch.
        /// </summary>
        public void editrowdet(Detailvente rr)
        {
            try
            {
                if (rr == null) return;
                // The product view supplies the cost (ttc_achat) and the discount ceiling
                // (remise_max). With no matching product nothing is saved and the grid is not
                // refreshed.
                var x = mycontext.produitsviews.AsNoTracking().Where(x => x.produitid == rr.produitid).FirstOrDefault();
                if (x == null) return;
                // The price check applies only when a cost is known and the net TTC price falls
                // below it. Lines at 100% discount skip it.
                if (mydbinit.controlprixvente == true)
                    if ((x.ttc_achat>0)&& (rr.prixttcnet< x.ttc_achat) && (rr.remise != 100))
                {
                        // When the company has a motsecurite, the verifprixvente dialog must
                        // return true to continue. Otherwise the sale below cost is refused
                        // outright.
                        if (!string.IsNullOrEmpty(mydbinit.mysociete.motsecurite))
                        {
                            var vv = new verifprixvente().ShowDialog();
                            if (vv != true) {  remplirgriddet(); return; }
                        }
                        else {
                            DXMessageBox.Show("Prix non valide ,dépassement de cout");
                            remplirgriddet(); return;
                        }

                }
                // For document types 3 and 6, edits are ignored when isdbcompta is set and
                // autoriserupdatedbcompta is not. This return also skips the refresh.
                if ((Mytypeid == 3) || (Mytypeid)==6) { if ((mydbinit.isdbcompta) && (!mydbinit.autoriserupdatedbcompta)) return; }

                // Only non-promo lines with a discount strictly between 0 and 100 are checked.
                // Each ceiling counts only when above 0, so 0 means no limit. With remise_max 10
                // and remise 12, the first message fires and nothing is saved.
                if ((!rr.ispromo)&&(rr.remise>0)&&(rr.remise<100))
                {
                    if ((x.remise_max>0)&& (x.remise_max< rr.remise))
                    {
                        DXMessageBox.Show("Attention ,Plafon Remise = " + (x.remise_max).ToString("0.###"));
                        return;
                    }
                   if ( (Selectedclient.plafonremise>0) && (Selectedclient.plafonremise<rr.remise))
                    {
                        DXMessageBox.Show("Attention ,Plafon Remise = " + (Selectedclient.plafonremise).ToString("0.###"));
                        return;
                    }
                   if ( (mydbinit.CurrentUser.plafonremise>0)&& (mydbinit.CurrentUser.plafonremise<rr.remise))
                    {
                        DXMessageBox.Show("Attention ,Plafon Remise = " + (mydbinit.CurrentUser.plafonremise).ToString("0.###"));
                        return;
                    }
                }    
                // A separate short-lived context does the write, so mycontext keeps serving only
                // no-tracking reads.
                using (var db = new departmentContext())
                {
                    try
                    {
                        // tv is the VAT computed on the net HT after both taxes are added. With
                        // totalhtnet 100, dc 1, fodec 1 and tva 19: 100 × 1.02 × 19 / 100 = 19.38.
                        // taxe1 and taxe2 are then 1 each.
                        decimal tv = (rr.totalhtnet * ((1 + (rr.dc + rr.fodec) / 100))) * rr.tva/100;
                        decimal taxe1 = (rr.totalhtnet * (rr.dc / 100));
                        decimal taxe2 = (rr.totalhtnet * (rr.fodec / 100));

                        // Each case matches the stored line on both its own id and Mydocumentid. A
                        // line id belonging to another document therefore updates nothing. Types
                        // without a case save nothing but still reach the refresh.
                        switch (Mytypeid)
                        {
                            case 1://commande client
                                var lignecc = db.detccs.Where(x => x.detccid == rr.id && x.ccommandeid == Mydocumentid).FirstOrDefault();
                                if (lignecc != null)
                                {
                                    lignecc.vtva = tv;
                                    lignecc.vtaxe1 = taxe1;
                                    lignecc.vtaxe2 = taxe2;
                                    lignecc.qte = rr.qte;
                                    lignecc.ht = rr.prixht;
                                    lignecc.ttc = rr.prixttc;
                                    lignecc.totalht = rr.totalht;
                                    lignecc.totalhtnet = rr.totalhtnet;
                                    lignecc.totalttc = rr.totalttc;
                                    lignecc.totalttcnet = rr.totalttcnet;
                                    lignecc.ttcnet = rr.prixttcnet;
                                    lignecc.remise = rr.remise;
                                    lignecc.remise2 = rr.remise2;
                                    lignecc.description = rr.description;
                                    lignecc.descriptiontechnique = rr.descriptiontechnique;
                                    // Attach followed by State = Modified marks every property as
                                    // changed. SaveChanges then issues an update of the whole row,
                                    // not only the copied fields.
                                    db.detccs.Attach(lignecc);
                                    db.Entry(lignecc).State = EntityState.Modified;
                                    db.SaveChanges();

                                }
                                break;

                            case 2:
                                var lignecbl = db.detcbls.Where(x => x.detcblid == rr.id && x.cblid == Mydocumentid).FirstOrDefault();
                                if (lignecbl != null)
                                {
                                    // The stock test runs only when the quantity changed. The
                                    // projected stock is x2 = qtestock − rr.qte + the stored qte.
                                    // With stock 10, stored 3 and edited 8, x2 = 5. A qtestockmin
                                    // of 6 then asks for confirmation in modestockmin 1, or blocks
                                    // the edit in mode 2.
                                    var ociqte = rr.qte;
                                    var newcqte = lignecbl.qte;
                                    if (lignecbl.qte != ociqte)
                                    {
                                        var x2 = (rr.qtestock - ociqte) + newcqte;
                                        if (mydbinit.modestockmin == 1 && x2 < rr.qtestockmin)
                                        {
                                            if (DXMessageBox.Show("Confirmation", $"Vous avez atteint le stock min de cet article, Voulez vous continuer ?", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                                            {
                                                return;
                                            }
                                        }
                                        else if (mydbinit.modestockmin == 2 && x2 < rr.qtestockmin)
                                        {
                                            DXMessageBox.Show($"Stock non Disponible");
                                            return;

                                        }
                                    }

                                    lignecbl.vtva = tv;
                                    lignecbl.vtaxe1 = taxe1;
                                    lignecbl.vtaxe2 = taxe2;
                                    lignecbl.qte = rr.qte;
                                    lignecbl.ht = rr.prixht;
                                    lignecbl.ttc = rr.prixttc;
                                    lignecbl.totalht = rr.totalht;
                                    lignecbl.totalhtnet = rr.totalhtnet;
                                    lignecbl.totalttc = rr.totalttc;
                                    lignecbl.totalttcnet = rr.totalttcnet;
                                    lignecbl.ttcnet = rr.prixttcnet;
                                    lignecbl.remise = rr.remise;
                                    lignecbl.remise2 = rr.remise2;
                                    lignecbl.description = rr.description;
                                    db.detcbls.Attach(lignecbl);
                                    db.Entry(lignecbl).State = EntityState.Modified;
                                    db.SaveChanges();

                                }
                                break;

                            case 5:
                                var lignecbr = db.detcbrs.Where(x => x.detcbrid == rr.id && x.cbrid == Mydocumentid).FirstOrDefault();
                                if (lignecbr != null)
                                {
                                    lignecbr.vtva = tv;
                                    lignecbr.vtaxe1 = taxe1;
                                    lignecbr.vtaxe2 = taxe2;
                                    lignecbr.qte = rr.qte;
                                    lignecbr.ht = rr.prixht;
                                    lignecbr.ttc = rr.prixttc;
                                    lignecbr.totalht = rr.totalht;
                                    lignecbr.totalhtnet = rr.totalhtnet;
                                    lignecbr.totalttc = rr.totalttc;
                                    lignecbr.totalttcnet = rr.totalttcnet;
                                    lignecbr.ttcnet = rr.prixttcnet;
                                    lignecbr.remise = rr.remise;
                                    lignecbr.remise2 = rr.remise2;
                                    lignecbr.description = rr.description;
                                    db.detcbrs.Attach(lignecbr);
                                    db.Entry(lignecbr).State = EntityState.Modified;
                                    db.SaveChanges();

                                }
                                break;

                            case 3:
                                // Same stock test as type 2. Here, though, a refusal or a block
                                // also calls btcancelClick before returning.
                                var lignecfacture = db.detcfactures.Where(x => x.detcfactureid == rr.id && x.cfactureid == Mydocumentid).FirstOrDefault();
                                if (lignecfacture != null)
                                {
                                    var ociqte = rr.qte;
                                    var newcqte = lignecfacture.qte;
                                    if (lignecfacture.qte != ociqte)
                                    {
                                        var x2 = (rr.qtestock - ociqte) + newcqte;
                                        if (mydbinit.modestockmin == 1 && x2 < rr.qtestockmin)
                                        {
                                            if (DXMessageBox.Show("Confirmation", $"Vous avez atteint le stock min de cet article, Voulez vous continuer ?", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                                            {
                                                btcancelClick(null, null);
                                                return;
                                            }
                                        }
                                        else if (mydbinit.modestockmin == 2 && x2 < rr.qtestockmin)
                                        {
                                            DXMessageBox.Show($"Stock non Disponible");
                                             btcancelClick(null, null);
                                            return;

                                        }
                                    }

                                    lignecfacture.vtva = tv;
                                    lignecfacture.vtaxe1 = taxe1;
                                    lignecfacture.vtaxe2 = taxe2;
                                    lignecfacture.qte = rr.qte;
                                    lignecfacture.ht = rr.prixht;
                                    lignecfacture.ttc = rr.prixttc;
                                    lignecfacture.totalht = rr.totalht;
                                    lignecfacture.totalhtnet = rr.totalhtnet;
                                    lignecfacture.totalttc = rr.totalttc;
                                    lignecfacture.totalttcnet = rr.totalttcnet;
                                    lignecfacture.ttcnet = rr.prixttcnet;
                                    lignecfacture.remise = rr.remise;
                                    lignecfacture.remise2 = rr.remise2;
                                    lignecfacture.description = rr.description;
                                    db.detcfactures.Attach(lignecfacture);
                                    db.Entry(lignecfacture).State = EntityState.Modified;
                                    db.SaveChanges();

                                }
                                break;
                            case 6:
                                var ligneavoir = db.detcavoirs.Where(x => x.detcavoirid == rr.id && x.cavoirid == Mydocumentid).FirstOrDefault();
                                if (ligneavoir != null)
                                {
                                    ligneavoir.vtva = tv;
                                    ligneavoir.vtaxe1 = taxe1;
                                    ligneavoir.vtaxe2 = taxe2;
                                    ligneavoir.qte = rr.qte;
                                    ligneavoir.ht = rr.prixht;
                                    ligneavoir.ttc = rr.prixttc;
                                    ligneavoir.totalht = rr.totalht;
                                    ligneavoir.totalhtnet = rr.totalhtnet;
                                    ligneavoir.totalttc = rr.totalttc;
                                    ligneavoir.totalttcnet = rr.totalttcnet;
                                    ligneavoir.ttcnet = rr.prixttcnet;
                                    ligneavoir.remise = rr.remise;
                                    ligneavoir.remise2 = rr.remise2;
                                    ligneavoir.description = rr.description;
                                    db.detcavoirs.Attach(ligneavoir);
                                    db.Entry(ligneavoir).State = EntityState.Modified;
                                    db.SaveChanges();

                                }
                                break;
                        }

                    }
                    catch (Exception ex)
                    {
                        DXMessageBox.Show(ex.Message);
                    }

                }
                // This refresh runs even when no row matched or the save threw, because the inner
                // catch shows the error and does not rethrow it.
                myrefresh();
                remplirgriddet();
            }
            catch (Exception)
            {

            }

        }
        /// <summary>
        /// Calls myrefresh on MyDataContext through dynamic binding, so the member is resolved at
        /// run time. A binding failure, or any exception from the call, is swallowed.
        /// </summary>
        public void myrefresh()
        {
            try
            {

                dynamic rf = MyDataContext;
                rf.myrefresh();
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Adds a row via addrow0. Exceptions are swallowed.
        /// </summary>
        private void btaddrow0Click(object sender, RoutedEventArgs e)
        {
            try
            {
                addrow0();


            }
            catch (Exception)
            {

            }


        }


        /// <summary>
        /// Validation proceeds only when the focused column is "action" or keyboard focus is inside
        /// a DevExpress in-place editor, matched by its type name. Otherwise the edit is cancelled
        /// and focus moves to the new row. tt records whether the finally block should move focus
        /// again after a save. If the focus test itself throws, validation continues.
        /// </summary>
        private void TableView_ValidateRow(object sender, DevExpress.Xpf.Grid.GridRowValidationEventArgs e)
        {
            int tt = 0;
            Detailvente rr = null;

           try

            {
                try
                {
                    var focus = Keyboard.FocusedElement;
                    var b = false;
                    var col = gridview.FocusedColumn;
                    if (((col != null) && (col.FieldName == "action")) || ((focus != null) && (focus.ToString() == "DevExpress.Xpf.Editors.InplaceBaseEdit")))
                        b = true;
                   
                    if (!b)
                    {
                        gridview.CancelRowEdit();
                        gridview.CancelRowChanges();
                        focucednewrow();
                        // tt is still 0 here, so the finally block does not repeat the focus move
                        // done just above.
                        return;
                    }
                }
                catch (Exception)
                {
                }
                if (e.Row == null) return;
                rr = (Detailvente)e.Row;
                // A row with qte of 0 or less is marked invalid. tt then stays 0, so nothing is
                // saved and focus stays on the invalid row.
                e.IsValid = (rr.qte > 0);
              
                

                if (e.IsValid) tt = 2;
                if (tt == 2)
                {
                   editrowdet(rr);
                    griddet.RefreshData();
                }

            }
            catch (Exception)
            {

            }

            finally
            {
                if (tt > 0)
                    focucednewrow();


            }


        }

        /// <summary>
        /// Raises PropertyChanged only when the value actually changes, so bindings are not
        /// refreshed needlessly.
        /// </summary>
        public System.Nullable<long> Myproduitid
        {
            get { return _Myproduitid; }
            set
            {
                if (_Myproduitid == value) return;
                _Myproduitid = value; RaisePropertyChanged("Myproduitid");
            }
        }

        /// <summary>
        /// Compares the collection by reference. Assigning the same collection instance raises no
        /// notification, even if its contents changed.
        /// </summary>
        public ObservableCollection<produitsview> LookUpproduits
        {
            get { return _LookUpproduits; }
            set
            {
                if (_LookUpproduits == value) return;
                _LookUpproduits = value; RaisePropertyChanged("LookUpproduits");
            }
        }

        /// <summary>
        /// Returns qtestock + qtestock2 of the first stock row for the product on Mysiteid. When
        /// id2 is given, the row must also match produit2id; when it is null, that condition is
        /// true. It returns 0 when no row matches or the query throws.
        /// </summary>
        private decimal getstockbyid(long id, long? id2 = null)
        {

            try
            {
                var q2 = mycontext.stocks.AsNoTracking().Where(x => x.produitid == id && x.siteid == Mysiteid && ((id2 != null) ? x.produit2id == (long)id2 : true)).FirstOrDefault();

                if (q2 != null)
                    return q2.qtestock + q2.qtestock2;
            }
            catch (Exception)
            {
            }

            return 0;

        }
        /// <summary>
        /// Looks up a discount rate from tarifclientdets. The sub-family rate is tried first, then
        /// the family rate. In modemultitarif 3 the rows are keyed by the selected client's
        /// category. In any other mode they are keyed by Myclientid. The result is 0 when nothing
        /// matches or on error.
        /// </summary>
        private decimal getremisebyfamille(produitsview prr)
        {
            try
            {
                if (mydbinit.modemultitarif == 3)
                {
                    int? categcltid = null;
                    // categcltid stays null when there is no selected client or it has no
                    // category. The query then compares clientcategorieid with null.
                    if (Selectedclient != null && Selectedclient.clientcategorieid != null)
                        categcltid = (int)Selectedclient.clientcategorieid;
                    var x = mycontext.tarifclientdets.AsNoTracking()
                        .Where(x => x.clientcategorieid == categcltid && x.sousfamilleid == prr.sousfamilleid).FirstOrDefault();

                    if (x != null)
                        return x.remise;


                    x = mycontext.tarifclientdets.AsNoTracking()
                        .Where(x => x.clientcategorieid == categcltid && x.familleid == prr.familleid).FirstOrDefault();

                    if (x != null)
                        return x.remise;
                }
                else
                {
                    var x = mycontext.tarifclientdets.AsNoTracking()
                   .Where(x => x.sousfamilleid == prr.sousfamilleid && x.clientid == Myclientid).FirstOrDefault();

                    if (x != null)
                        return x.remise;


                    x = mycontext.tarifclientdets.AsNoTracking()
                        .Where(x => x.familleid == prr.familleid && x.clientid == Myclientid).FirstOrDefault();

                    if (x != null)
                        return x.remise;

                }


            }
            catch (Exception)
            {

            }
            return 0;


        }

        /// <summary>
        /// Returns the discount of the quantity tier containing Myqte. It returns 0 for a null
        /// product or on error.
        /// </summary>
        private decimal Verifremisebyinterval(produitsview SelectedProduct, decimal Myqte)
        {
            try
            {
                if (SelectedProduct==null) return 0;
                               // A tier contains the quantity when qte1 ≤ Myqte ≤ qte2, both ends
                               // included.
                               var x2 = mycontext.tarifproduitdets.AsNoTracking().Where(x => 
                x.produitid == SelectedProduct.produitid &&
                x.qte1 <= Myqte && x.qte2 >= Myqte)
                    .FirstOrDefault();

                if (x2 != null)
                {
                    return x2.remise;
                }
                else
                {
                    // Falls back to the tier with the highest qte1 not above the quantity, which
                    // covers quantities past the last tier's qte2. With tiers 1–9 at 5 and 10–49
                    // at 8, a quantity of 60 gets 8. A quantity of 0.5 matches neither query and
                    // gets 0.
                    x2 = mycontext.tarifproduitdets.AsNoTracking().Where(x =>
           x.produitid == SelectedProduct.produitid &&
           x.qte1 <= Myqte).OrderByDescending(x=>x.qte1)
               .FirstOrDefault();

                    if (x2 != null)
                    {
                        return x2.remise;
                    }


                }
            }

            catch (Exception)
            {
            }
            return 0;
        }

    }
}
