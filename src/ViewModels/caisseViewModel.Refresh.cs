/*
 * Backs the cash-register screen: it finds products by numeric id, reacts to string messages from
 * other screens, loads a saved ticket, adds articles to the current ticket, assigns a client or
 * seller to it, and fills the price fields of the line being entered. The article methods all do
 * the same thing: they set SelectedProduct, optionally SelectedProduct2 and Myqte, and then call
 * ExecuteDetail. Client and seller changes are written through a new departmentContext, while
 * reads mostly go through the shared mycontext. CurrentCtickt, SelectedProduct and the My* price
 * fields are the state these methods share. Remplirprix fills the price fields while IsLockedPrix
 * is held true.
 */
using System;
using System.Linq;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using FastReport;
using Galvalia.Model;
using Galvalia.Views;
using Microsoft.EntityFrameworkCore;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using Keyboard = System.Windows.Input.Keyboard;
using Galvalia.Common;
using EntityState = Microsoft.EntityFrameworkCore.EntityState;

namespace Galvalia.ViewModels
{
    public partial class caisseViewModel : ViewModelBase
    {
        #region Function prop




        /// <summary>
        /// Resolves BarCode as a numeric product id and returns the matching produit, or null when
        /// nothing matches. It also returns null after showing the message when an exception
        /// occurs, for instance when BarCode is null and ToUpper throws.
        /// </summary>
        private produit GetProduitA4()
        {
            produit myprod = null;
            try
            {
                var val = new { id = 0m };
                // If the text does not parse, TryParse leaves id at 0, so the lookup searches for
                // produitid 0. For example, "00123" becomes 123 and "12A" becomes 0.
                decimal.TryParse(BarCode, out decimal id);
                val = new { id = id };
                string barCode = BarCode.ToUpper().Trim();
                // In real-time mode the database is queried untracked and masked products are
                // excluded. Otherwise the in-memory LookUpProduits list is searched by id alone,
                // with no ismasque filter.
                if (mydbinit.Istempsreel)
                {
                    myprod = mycontext.produits
                          .AsNoTracking()
                          .Where(x => x.ismasque == false && x.produitid == val.id)
                          .FirstOrDefault();
                }
                else
                {
                    myprod = LookUpProduits.Where(x => x.produitid == val.id).FirstOrDefault();
                }
                return myprod;
            }
            catch (Exception ex) { DXMessageBox.Show(ex.Message); }
            return myprod;
        }


        #endregion

        #region function

        /// <summary>
        /// The argument is not read. The grid is rebuilt first so that myrefresh works on the
        /// current lines.
        /// </summary>
        public void MyrefreshCaisse(string obj)
        {
            try
            {
                remplir_grid();
                myrefresh();
            }
            catch (Exception ex) { DXMessageBox.Show(ex.Message); }
        }
        /// <summary>
        /// Dispatches on an exact message string. Any message not listed here does nothing.
        /// </summary>
        public void RefreshCaisse(string msg)
        {
            try
            {
                if (msg == "ISaccompteclient")
                {
                    // This branch only acts while IsMyReglement is set and then clears it, so a
                    // repeated message does not save the ticket a second time.
                    if (IsMyReglement)
                    {
                        // Reloads the ticket untracked from the database so the refresh, the move
                        // to pending and the save all use the stored payment values.
                        CurrentCtickt = mycontext.ctickets.AsNoTracking().Where(x => x.cticketid == CurrentCtickt.cticketid).FirstOrDefault();
                        myrefresh();
                        TicketToEncoure();
                        SaveTicket(0);
                        IsMyReglement = false;
                    }
                }
                else if (msg == "CancledReglement")
                {
                    myrefresh();
                    Isreglement = false;
                }
                else if (msg == "vendeur")
                {
                    // In Add mode the seller becomes the employee with the highest employeeid.
                    // Otherwise the current seller is reloaded by id, which throws and shows the
                    // message if SelectedVendeur is null.
                    if (MyoperationActionwindow == OperationActionwindow.Add)
                    {
                        SelectedVendeur = mycontext.employees.OrderByDescending(x => x.employeeid).FirstOrDefault();
                        myrefreshVendeur(SelectedVendeur);
                    }
                    else
                    {
                        SelectedVendeur = mycontext.employees.Where(x => x.employeeid == SelectedVendeur.employeeid).FirstOrDefault();
                        myrefreshVendeur(SelectedVendeur);
                    }
                }
                else if (msg == "CloseStock")
                {
                    ShowCaisse();
                }
                else if (msg == "setfocus")
                {

                    // Gives the barcode box both logical and keyboard focus so that scanner input
                    // lands there.
                    Vbarcode.Focus();
                    Keyboard.Focus(Vbarcode);
                }
            }
            catch (Exception ex) { DXMessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Loads the chosen ticket together with the related data from GetblInfo, copies its
        /// number, seller and client into the bound properties, and clears any pending line state.
        /// If no matching ticket is found, CurrentCtickt is null and the next line throws, so the
        /// message shows and ShowCaisse is skipped. The type argument is not read.
        /// </summary>
        public void myrefreshTicket(object obj, string type)
        {
            try
            {
                if (obj != null)
                {
                    cticket myticket = obj as cticket;
                    CurrentCtickt = Galvalia.Model.cticket.GetblInfo(mycontext.ctickets.AsNoTracking())
                        .Where(x => x.cticketid == myticket.cticketid)
                        .FirstOrDefault();
                    RaisePropertyChanged("CurrentCtickt");
                    MyNumTicket = CurrentCtickt.cticketnumero;
                    RaisePropertyChanged("MyNumTicket");
                    SelectedVendeur = CurrentCtickt.employee;
                    Selectedclient = CurrentCtickt.client;
                    RaisePropertyChanged("SelectedVendeur");
                    RaisePropertyChanged("Selectedclient");
                    // Clears the discount items, the current item and the selected product so that
                    // nothing from the previous ticket carries over.
                    itemsremise.Clear();
                    MyCurrentItem = null;
                    RaisePropertyChanged("MyCurrentItem");
                    SelectedProduct = null;
                    RaisePropertyChanged("SelectedProduct");
                    remplir_grid();
                    myrefresh();
                    // Selects the first detail row after the grid has been refilled.
                    griddet.SelectedIndex = 0;
                }
                ShowCaisse();
            }
            catch (Exception ex) { System.Windows.MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Each read of this property builds a new Command instance.
        /// </summary>
        public ICommand CloseProduitRapideCommand
        {
            get
            {
                return new Command(CloseProduitRapide, true);
            }
        }
        public void CloseProduitRapide(object obj)
        {
            try
            {
                myprodrapid.Close();
            }
            catch (Exception ex) { DXMessageBox.Show(ex.Message); }
        }

        public ICommand myrefreshArticlerapideCommand
        {
            get
            {
                return new Command(myrefreshArticlerapide, true);
            }
        }
        /// <summary>
        /// Checks the quick-article fields in order: description, then quantity, then price. On the
        /// first failure it shows a message and returns, so the quick window stays open.
        /// </summary>
        public void myrefreshArticlerapide(object obj)
        {
            try
            {

                if (Mydescription == null)
                {
                    DXMessageBox.Show("Designation non valide");
                    return;
                }
                if (Myqte <= 0)
                {
                    DXMessageBox.Show("Quantité non valide");
                    return;
                }
                if (Myttc <= 0)
                {
                    DXMessageBox.Show("Prix non valide");
                    return;
                }
                myprodrapid.Close();
                // Uses the product whose barcode2 is "*99". Remplirprix prices that product from
                // the typed Myttc instead of from its stored sale price. If no such product
                // exists, SelectedProduct is null.
                SelectedProduct = mycontext.produits.Where(x => x.barcode2 == "*99").FirstOrDefault();
                RaisePropertyChanged("SelectedProduct");
                ExecuteDetail();
            }
            catch (Exception ex) { DXMessageBox.Show(ex.Message); }
        }

        public void myrefreshArticletc(object obj)
        {
            try
            {

                if (obj != null)
                {
                    // Refuses to add anything once the ticket is fully covered by a deposit,
                    // meaning the net to pay rounds to 0 at 3 decimals and the deposit is
                    // positive.
                    if (Math.Round(CurrentCtickt.netapayer, 3) == 0 && Math.Round(CurrentCtickt.acompte, 3) > 0)
                    {
                        return;
                    }
                    // The variant's parent product becomes the selected product. If obj is not a
                    // produit2, the cast gives null and the next line throws into the catch.
                    SelectedProduct2 = obj as produit2;
                    SelectedProduct = SelectedProduct2.produit;
                    RaisePropertyChanged("SelectedProduct");
                    ExecuteDetail();
                }
                ShowCaisse();
                Vbarcode.Focus();
            }
            catch (Exception ex) { System.Windows.MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Adds the given product with an explicit quantity. Unlike the other article methods, it
        /// blocks on any positive deposit whatever the net amount, and it does not switch back to
        /// the default panel.
        /// </summary>
        public void AddParfum(object obj, decimal qte)
        {
            try
            {

                if (obj != null)
                {
                    if (Math.Round(CurrentCtickt.acompte, 3) > 0)
                    {
                        return;
                    }
                    SelectedProduct = obj as produit;
                    RaisePropertyChanged("SelectedProduct");
                    Myqte = qte;
                    RaisePropertyChanged("Myqte");
                    ExecuteDetail();
                }
            }
            catch (Exception ex) { System.Windows.MessageBox.Show(ex.Message); }
        }


        /// <summary>
        /// Accepts a stock view row, a product view row or a raw produit. The two view rows are
        /// resolved to the cached produit by id.
        /// </summary>
        public void myrefreshArticle(object obj, System.Windows.Window _window = null, vproduit2stock prod2 = null)
        {
            try
            {
                if (obj != null)
                {
                    if (Math.Round(CurrentCtickt.acompte, 3) > 0)
                    {
                        return;
                    }

                    if (obj is vproduitstock)
                    {
                        vproduitstock prrid = obj as vproduitstock;
                        SelectedProduct = LookUpProduits.Where(x => x.produitid == prrid.produitid).FirstOrDefault();
                        // A variant is only kept when one is passed in; otherwise it is cleared so
                        // a variant from an earlier line is not reused.
                        if (prod2 != null)
                        {
                            SelectedProduct2 = prod2;
                        }
                        else
                        {
                            SelectedProduct2 = null;
                        }
                    }
                    else if (obj is produitsview)
                    {
                        produitsview prrid = obj as produitsview;
                        SelectedProduct = LookUpProduits.Where(x => x.produitid == prrid.produitid).FirstOrDefault();
                        if (prod2 != null)
                        {
                            SelectedProduct2 = prod2;
                        }
                        else
                        {
                            SelectedProduct2 = null;
                        }
                    }
                    else
                    {
                        // When Istaillecouleur is set, a raw produit is rejected. The method then
                        // returns without calling ShowCaisse, and SelectedProduct2 is left
                        // unchanged in this branch.
                        if (mydbinit.Istaillecouleur)
                        {
                            return;
                        }

                        SelectedProduct = obj as produit;
                    }

                    RaisePropertyChanged("SelectedProduct");
                    // The quantity is reset to 1 before the line is added.
                    Myqte = 1;
                    RaisePropertyChanged("Myqte");
                    ExecuteDetail();
                }
                ShowCaisse();
                Vbarcode.Focus();
            }
            catch (Exception ex) { System.Windows.MessageBox.Show(ex.Message); }
        }
        public void myrefreshClient(client obj)
        {
            try
            {
                if (obj != null)
                {
                    try
                    {
                        // Refuses the client change when the ticket is fully paid by deposit, when
                        // it is a return ticket, or when any detail line is marked as a return.
                        if ((Math.Round(CurrentCtickt.netapayer, 3) == 0 && Math.Round(CurrentCtickt.acompte, 3) > 0) || CurrentCtickt.retour || mycalcul.Count(LookUpdetctickets.Where(x => x.retour == true)) > 0)
                        {
                            return;
                        }

                        client myclient = obj;
                        RaisePropertyChanged("Selectedclient");

                        using (departmentContext res = new departmentContext())
                        {
                            try
                            {
                                // The client id is written with raw SQL inside a transaction on a
                                // separate context. The {0} and {1} placeholders are sent as
                                // parameters.
                                res.Database.BeginTransaction();
                                res.Database.ExecuteSqlRaw("update ctickets set clientid={0} where cticketid={1}", myclient.clientid, CurrentCtickt.cticketid);
                                // The in-memory ticket takes its client id from Selectedclient,
                                // while the SQL uses obj's clientid.
                                CurrentCtickt.clientid = Selectedclient.clientid;
                                RaisePropertyChanged("CurrentCtickt");
                                res.Database.CommitTransaction();
                                // The refresh runs only after the commit, so the totals are
                                // recalculated against the stored client.
                                myrefresh();
                            }
                            catch (Exception ex)
                            {
                                // A failed update is rolled back with no message, and the ticket
                                // is not refreshed.
                                res.Database.RollbackTransaction();
                            }
                        }
                    }
                    catch (Exception ex) { DXMessageBox.Show(ex.Message); }
                }
            }
            catch (Exception ex) { System.Windows.MessageBox.Show(ex.Message); }
        }

        public void myrefreshVendeur(object obj)
        {
            try
            {
                if (obj != null)
                {
                    try
                    {
                        // Refuses the change when the ticket is fully paid by deposit, or when it
                        // is a return ticket whose net to pay rounds to 0.
                        if ((Math.Round(CurrentCtickt.netapayer, 3) == 0 && Math.Round(CurrentCtickt.acompte, 3) > 0)
                            || (CurrentCtickt.retour && Math.Round(CurrentCtickt.netapayer, 3) == 0))
                        {
                            return;
                        }

                        // If obj is not an employee, the cast gives null and
                        // SelectedVendeur.employeeid throws into the catch.
                        SelectedVendeur = obj as employee;
                        RaisePropertyChanged("SelectedVendeur");
                        // Along with the seller, the current user, cash journal and register are
                        // stamped on the ticket. The whole ticket is then attached to a new
                        // context as Modified, so every scalar column is written back.
                        using (departmentContext res = new departmentContext())
                        {
                            CurrentCtickt.employeeid = SelectedVendeur.employeeid;
                            CurrentCtickt.employee = SelectedVendeur;
                            CurrentCtickt.userid = mydbinit.CurrentUser.userid;
                            CurrentCtickt.journalcaisseid = CurrentJournalCaisse.journalcaisseid;
                            CurrentCtickt.caisseid = mydbinit.mycaisse.caisseid;
                            // A status of 0 is stored as null rather than as the value 0.
                            if (CurrentCtickt.statutdocumentid == 0)
                            {
                                CurrentCtickt.statutdocumentid = null;
                            }

                            res.ctickets.Attach(CurrentCtickt);
                            res.Entry(CurrentCtickt).State = EntityState.Modified;
                            res.SaveChanges();
                        }
                    }
                    catch (Exception ex) { System.Windows.MessageBox.Show(ex.Message); }
                }
            }
            catch (Exception ex) { System.Windows.MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Returns the view to the default panel by raising the change on ShowDefaultPanel.
        /// </summary>
        public void ShowCaisse()
        {
            ShowDefaultPanel = true;
            RaisePropertyChanged("ShowDefaultPanel");
        }

        #endregion

        #region prix and rem
        /// <summary>
        /// Fills the unit, gross, net, tax and discount fields of the line being entered. In add
        /// mode the values come from the client tariff or the product; in edit mode they come from
        /// Selecteddetcticket. IsLockedPrix stays true while the fields are filled, and it is
        /// released on both normal exit and exception.
        /// </summary>
        public void Remplirprix(object valeur_qte)
        {
            try
            {
                IsLockedPrix = true;
                if (ISADD)
                {
                    // With no product selected, every field is reset to zero except the quantity,
                    // which becomes 1.
                    if (SelectedProduct == null)
                    {
                        Myqte = 1;
                        Myht = 0;
                        Mybrutht = 0;
                        Mynetht = 0;
                        Myttc = 0;
                        Mynetttc = 0;
                        Myremise = 0;
                        Myvremise = 0;
                        Mytotalfidelite = 0;
                    }
                    else
                    {
                        if (valeur_qte == null)
                        {
                            Myqte = 1;

                        }
                        else
                        {
                            Myqte = Convert.ToDecimal(valeur_qte.ToString());
                        }

                        // A client-specific tariff for this product takes precedence. In that case
                        // the promotion checks and the blocked-discount flag below are not
                        // applied.
                        mytarif = mycontext.tarifclientdets.Where(x => x.clientid == CurrentCtickt.clientid && x.produitid == SelectedProduct.produitid).ToList();
                        if (mytarif != null && mycalcul.Count(mytarif) > 0)
                        {
                            var tarifproduit = mytarif.Where(x => x.produitid == SelectedProduct.produitid).FirstOrDefault();
                            if (tarifproduit != null)
                            {
                                // In discount mode the list price is kept and the tariff is turned
                                // into a percentage. For example, a list HT of 100 and a tariff HT
                                // of 80 give v = 20 and Myremise = 20. A tariff above list gives
                                // 0, and a list HT of 0 throws into the silent catch.
                                if (mydbinit.TarifClient_en_Remise)
                                {
                                    Myht = SelectedProduct.ht_vente;
                                    Myttc = SelectedProduct.ttc_vente;
                                    decimal v = (Myht - tarifproduit.ht);
                                    if (v < 0)
                                    {
                                        v = 0;
                                    }
                                    Myremise = (v * 100) / Myht;
                                }
                                else
                                {
                                    Myht = tarifproduit.ht;
                                    Myttc = tarifproduit.ttc;
                                    Myremise = SelectedProduct.remise_vente;
                                }
                            }
                        }
                        else
                        {
                            if (SelectedProduct.barcode2 != "*99")
                            {
                                Myht = SelectedProduct.ht_vente;
                                Myttc = SelectedProduct.ttc_vente;
                                Myremise = SelectedProduct.remise_vente;
                            }
                            else
                            {
                                // For the quick article, HT is derived from the typed TTC by
                                // removing the sale tax percentage. With no tax, HT equals TTC.
                                Myht = Myttc;
                                if (SelectedProduct.tvavente > 0)
                                {
                                    Myht = Myttc / (1 + SelectedProduct.tvavente / 100);
                                }
                                Myremise = SelectedProduct.remise_vente;
                            }

                            // A product that blocks sale discounts always ends with no discount.
                            // Otherwise the promotion check runs, and the sale promotion is only
                            // tried if no discount has been set yet.
                            if (SelectedProduct.isbloqueremvente)
                            {
                                Myremise = 0;
                            }
                            else
                            {
                                if (mydbinit.ispromotion)
                                {
                                    VerifPromo();
                                }
                                if (Myremise <= 0 && mydbinit.issoldepromo)
                                {
                                    VerifSoldePromo();
                                }
                            }
                        }

                        // Gross and net start at the unit price. The discount amount is gross ×
                        // rate / 100; for example, 50 at 10 gives 5.
                        Mybrutht = Myht;
                        Mynetht = Myht;
                        Mynetttc = Myttc;

                        Myvremise = Mybrutht * Myremise / 100;
                    }
                }
                else
                {
                    // In edit mode the stored line values are shown as they are, and the discount
                    // amount is recomputed from them.
                    Myqte = Selecteddetcticket.qte;
                    Myht = Selecteddetcticket.ht;
                    Mybrutht = Selecteddetcticket.totalht;
                    Mynetht = Selecteddetcticket.totalhtnet;
                    Myttc = Selecteddetcticket.ttc;
                    Mynetttc = Selecteddetcticket.totalttcnet;
                    Myremise = Selecteddetcticket.remise;
                    Myvremise = Mybrutht * Myremise / 100;
                }

                itemsremise.Clear();
                // Taxes are rebuilt on the discounted base; for example, a gross of 200 at 5 gives
                // a base of 190.
                remplir_taxe(Mybrutht * (1 - Myremise / 100), ISADD);

                if (ISADD)
                {
                    // The quantity-driven recalculation runs only for a new line.
                    Mycalcul_prix("qte");
                }

                IsLockedPrix = false;

            }
            catch (Exception ex) { IsLockedPrix = false; }
        }
        #endregion
    }
}
