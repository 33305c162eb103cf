/*
 * Handles the cash-register screen's ticket actions, which are lowering a line's quantity,
 * starting or validating a ticket, rounding totals, opening side panels and importing scale
 * tickets from text files. Each command property wraps one handler method in a new Command, and
 * every handler traps its own exceptions and shows them in a message box. Ticket edits are written
 * through a short-lived departmentContext by attaching the in-memory entity and marking it
 * Modified, while reads go through the shared mycontext. Afterwards remplir_grid and myrefresh
 * reload the screen. The panels are views placed into myfram, the ContentControl that LoadFram
 * must have stored beforehand.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using Galvalia.Common;
using Galvalia.Model;
using Galvalia.Properties;
using Galvalia.Views;
using Galvalia.Views.Caisse;
using Microsoft.EntityFrameworkCore;
using Galvalia.Localization;
using EntityState = Microsoft.EntityFrameworkCore.EntityState;

namespace Galvalia.ViewModels
{
    public partial class caisseViewModel : ViewModelBase
    {
        #region Caractéristiques de l'interface graphique

        /// <summary>
        /// Lowers the selected line's quantity by one, re-prices the line and saves it, or deletes
        /// the line when the quantity would drop to zero or below. Any payment on the ticket blocks
        /// the change. The first message covers a fully paid ticket (netapayer 0) and the second a
        /// partly paid one.
        /// </summary>
        public void QteMoins(dynamic obj)
        {
            try
            {
                if (MyCurrentItem == null) return;
                if (CurrentCtickt.acompte > 0 && CurrentCtickt.netapayer == 0)
                {
                    DXMessageBox.Show("Information", "Ce ticket est payé!!Merci de supprimer le paiement pour la modifier!!", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                if (CurrentCtickt.acompte > 0)
                {
                    DXMessageBox.Show("Information", "Merci de supprimer le paiement pour  modifier ce ticket !!", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // The current item and Myqte both take the decremented value, so a quantity of 3
                // becomes 2 here before any check runs.
                Myqte = MyCurrentItem.qte -= 1;
                // For a return line, the new quantity may not exceed what the selected client
                // bought of the selected product within the last periode_retour days. For example,
                // with periode_retour 15, only tickets dated from fifteen days ago onward are
                // summed.
                if (MyCurrentItem.retour)
                {
                    var mydate = DateTime.Now.AddDays(-mydbinit.periode_retour);

                    var myquery = (from x in mycontext.detctickets where x.produitid == SelectedProduct.produitid select x).Where(x => x.cticket.cticketdate >= mydate && x.cticket.clientid == Selectedclient.clientid);
                    decimal Myqtevendue = detcticket.GetProduitInfo(myquery).Sum(x => x.qte);
                    if (Myqte > Myqtevendue)
                    {
                        // Myqte is reset to the item's current value, and the method exits before
                        // the grid refresh and the database save.
                        Myqte = MyCurrentItem.qte;
                        DXMessageBox.Show("Information", "La quantité saisie est supérieure à la  quantité vendues!!", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;

                    }


                }
                RaisePropertyChanged("Myqte");
                // The selected row index is kept so the same row can be reselected after the grid
                // reloads. Below, it is set to 0 when the line is deleted.
                var mylignedoc = griddet.SelectedIndex;
                if (Myqte > 0)
                {
                    // Remplirprix and MychangePrix("qte") recompute the line amounts (Mybrutht,
                    // Mynetht, Mynetttc, Mytotalttc) and fill itemsremise for the new quantity.
                    // The tax loop and the assignments below read those results, so they must run
                    // after these calls.
                    ISADD = false;
                    Remplirprix(Myqte);
                    IsLockedPrix = false;

                    MychangePrix("qte");
                    // itemsremise entries are matched by libelle. The "TVA" entry goes into
                    // tva/vtva, "DC" into taxe1/vtaxe1 and "FODEC" into taxe2/vtaxe2, and any
                    // other entry is ignored.
                    foreach (var itemremise in itemsremise)
                    {
                        if (itemremise.libelle == "TVA")
                        {
                            Selecteddetcticket.tva = itemremise.taux;
                            Selecteddetcticket.vtva = itemremise.valeur;
                        }
                        else if (itemremise.libelle == "DC")
                        {
                            Selecteddetcticket.taxe1 = itemremise.taux;
                            Selecteddetcticket.vtaxe1 = itemremise.valeur;
                        }
                        else if (itemremise.libelle == "FODEC")
                        {
                            Selecteddetcticket.taxe2 = itemremise.taux;
                            Selecteddetcticket.vtaxe2 = itemremise.valeur;
                        }
                    }



                    Selecteddetcticket.qte = Myqte;
                    Selecteddetcticket.totalht = Mybrutht;
                    Selecteddetcticket.totalhtnet = Mynetht;
                    Selecteddetcticket.totalttcnet = Mynetttc;
                    Selecteddetcticket.totalttc = Mytotalttc;
                    // The net unit price is derived from the line total. For example, a net TTC of
                    // 12.600 for a quantity of 2 gives 6.300. Myqte is above zero in this branch,
                    // so the division is safe.
                    Selecteddetcticket.puttcnet = Mynetttc / Myqte;
                    // VerifFidelite runs before totalfidelite is copied, because it produces the
                    // Mytotalfidelite value used on the next line.
                    VerifFidelite();
                    Selecteddetcticket.totalfidelite = Mytotalfidelite;
                    // A separate context is used so the save does not depend on mycontext's
                    // tracking. Attaching and marking the line Modified makes Entity Framework
                    // update every column of that row.
                    using (var mydbcontext = new departmentContext())
                    {
                        mydbcontext.detctickets.Attach(Selecteddetcticket);
                        mydbcontext.Entry(Selecteddetcticket).State = EntityState.Modified;
                        mydbcontext.SaveChanges();
                    }

                }
                else
                {
                    // On Yes, the line is deleted and the first row gets selected. On No, the
                    // method returns without reloading the grid.
                    if (DXMessageBox.Show(ViewResources.Confirmation_Caption, "Cette ligne va être supprimer !!", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        Deletedetcticket("001");
                        mylignedoc = 0;
                    }
                    else return;
                }
                // The grid is reloaded and the ticket totals are refreshed from the database after
                // either the save or the deletion.
                remplir_grid();
                myrefresh();

                griddet.SelectedIndex = mylignedoc;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);

            }

        }

        #endregion

        #region Commands

        /// <summary>
        /// A new Command is built on each read. It is bound to the view's content-rendered event so
        /// the screen can be initialised.
        /// </summary>
        public ICommand OnContentRenderedCommand
        {
            get { return new Command(OnContentRendered, true); }
        }

        #endregion

        #region Methodes lles commands
        /// <summary>
        /// Runs the first-time setup only once, guarded by is_load. It applies the default
        /// salesperson, then calls SaveTicket(0), which is the same call NewTicket ends with.
        /// </summary>
        public void OnContentRendered(dynamic obj)
        {
            try
            {
                if (is_load) return;
                SelectedVendeur = mydbinit.myvendeur;
                RaisePropertyChanged("SelectedVendeur");

                SaveTicket(0);

                // When Istempsreel is off, all non-hidden products are cached once, without change
                // tracking, into LookUpProduits.
                if (!mydbinit.Istempsreel)
                {
                    LookUpProduits = mycontext.produits.AsNoTracking().Where(x => x.ismasque == false).ToList();
                }
                // is_load is set only after every step succeeds. If an exception occurs, the next
                // rendering runs the setup again.
                is_load = true;


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        public ICommand NewTicketCommand
        {
            get { return new Command(NewTicket, true); }

        }
        /// <summary>
        /// Closes the current ticket and starts a new one. Printing is offered only when the client
        /// is not credit-blocked and the ticket has at least one line. The Imprimerticket setting
        /// decides: "OUI" prints directly, "Alert" asks first, and any other value skips printing.
        /// </summary>
        public void NewTicket(dynamic code)
        {
            try
            {
                if (!Selectedclient.bloquercredit)
                {
                    if (mycalcul.Count(LookUpdetctickets) > 0)
                    {
                        if (mydbinit.Imprimerticket == "OUI")
                        {
                            MyPrint(false, 1);
                        }
                        else if (mydbinit.Imprimerticket == "Alert")
                        {
                            if (DXMessageBox.Show("Confirmez l'impression", "Voulez vous imprimer ce ticket ?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) MyPrint(false, 1);
                        }
                    }

                }
                // The caisse right named by the command parameter is checked after the print step,
                // so printing can happen even when the right is refused and no new ticket is
                // saved.
                if (!mydbinit.verifdroitcaisse(code.ToString())) return;
                SaveTicket(0);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public ICommand ValiderNewTicketCommand
        {
            get { return new Command(ValiderNewTicket, true); }

        }
        /// <summary>
        /// Unlike NewTicket, this path does not look at the client's credit block or check any
        /// right. It does nothing on an empty ticket and otherwise ends with SaveTicket(1) instead
        /// of SaveTicket(0).
        /// </summary>
        public void ValiderNewTicket(dynamic code)
        {
            try
            {
                if (mycalcul.Count(LookUpdetctickets) <= 0) return;
                if (mycalcul.Count(LookUpdetctickets) > 0)
                {
                    if (mydbinit.Imprimerticket == "OUI")
                    {
                        MyPrint(false, 1);
                    }
                    else if (mydbinit.Imprimerticket == "Alert")
                    {
                        if (DXMessageBox.Show("Confirmez l'impression", "Voulez vous imprimer ce ticket ?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) MyPrint(false, 1);
                    }
                }
                SaveTicket(1);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public ICommand SearshProduitCommand
        {
            get { return new Command(SearshProduit, true); }

        }
        /// <summary>
        /// Opens the product search window as a modal dialog. The Closed handler attached before
        /// ShowDialog returns keyboard focus to the barcode box once the window closes.
        /// </summary>
        public void SearshProduit(dynamic obj)
        {

            try
            {
                var w = new SearshProduitView();
                w.Closed += MySearshProduit_Closed;
                w.ShowDialog();

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
                return;
            }


        }
        private void MySearshProduit_Closed(object sender, EventArgs e)
        {
            try
            {
                Vbarcode.Focus();
            }
            catch (Exception)
            {

                throw;
            }

        }


        public ICommand RoundMCommand
        {
            get { return new Command(RoundM, true); }

        }
        /// <summary>
        /// Rounds the ticket total to two decimals and copies the result into netapayer and
        /// totalavremise, so all three fields agree. For example, 12.345 becomes 12.34, because
        /// Math.Round on a decimal rounds to even by default.
        /// </summary>
        public void RoundM(dynamic obj)
        {

            try
            {
                // A ticket counts as paid when it has a deposit above zero at three-decimal
                // precision, or when it is a return whose amount due is zero. A paid ticket cannot
                // be rounded.
                if (Math.Round(CurrentCtickt.acompte, 3) > 0 || (Math.Round(CurrentCtickt.netapayer, 3) == 0 && CurrentCtickt.retour))
                {
                    DXMessageBox.Show("Information", "Ce ticket est payé!!Merci de supprimer le paiement pour la modifier!!", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                using (var dbcontextTransaction = new departmentContext())
                {
                    try
                    {
                        // The update runs in its own transaction. If it fails, the transaction is
                        // rolled back and no message is shown, although myrefresh still runs
                        // afterwards.
                        dbcontextTransaction.Database.BeginTransaction();
                        CurrentCtickt.netapayer = Math.Round(CurrentCtickt.totalttc, 2);
                        CurrentCtickt.totalavremise = Math.Round(CurrentCtickt.totalttc, 2);
                        CurrentCtickt.totalttc = Math.Round(CurrentCtickt.totalttc, 2);
                        dbcontextTransaction.ctickets.Attach(CurrentCtickt);
                        dbcontextTransaction.Entry(CurrentCtickt).State = EntityState.Modified;
                        dbcontextTransaction.SaveChanges();
                        dbcontextTransaction.Database.CommitTransaction();
                    }
                    catch (Exception)
                    {
                        dbcontextTransaction.Database.RollbackTransaction();
                    }
                }
                myrefresh();

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }


        }


        public ICommand RoundCMCommand
        {
            get { return new Command(RoundCM, true); }

        }
        /// <summary>
        /// Same as RoundM, except that it rounds to one decimal. For example, a total of 12.345
        /// becomes 12.3 in totalttc, netapayer and totalavremise.
        /// </summary>
        public void RoundCM(dynamic obj)
        {
            try
            {
                if (Math.Round(CurrentCtickt.acompte, 3) > 0 || (Math.Round(CurrentCtickt.netapayer, 3) == 0 && CurrentCtickt.retour))
                {
                    DXMessageBox.Show("Information", "Ce ticket est payé!!Merci de supprimer le paiement pour la modifier!!", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                using (var dbcontextTransaction = new departmentContext())
                {
                    try
                    {
                        dbcontextTransaction.Database.BeginTransaction();
                        CurrentCtickt.netapayer = Math.Round(CurrentCtickt.totalttc, 1);
                        CurrentCtickt.totalavremise = Math.Round(CurrentCtickt.totalttc, 1);
                        CurrentCtickt.totalttc = Math.Round(CurrentCtickt.totalttc, 1);
                        dbcontextTransaction.ctickets.Attach(CurrentCtickt);
                        dbcontextTransaction.Entry(CurrentCtickt).State = EntityState.Modified;
                        dbcontextTransaction.SaveChanges();
                        dbcontextTransaction.Database.CommitTransaction();
                    }
                    catch (Exception)
                    {
                        dbcontextTransaction.Database.RollbackTransaction();
                    }
                }
                myrefresh();

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }


        }


        public ICommand ShowallstockCommand
        {
            get { return new Command(Showallstock, true); }

        }
        /// <summary>
        /// Opens the stock window for the selected product. This is allowed only for the "Admin"
        /// login or a user with the showallstock right, and only when a product is selected.
        /// </summary>
        public void Showallstock(dynamic obj)
        {

            try
            {
                if (mydbinit.CurrentUser.login != "Admin" && !mydbinit.CurrentUserdroit.showallstock)
                {
                    return;
                }

                if (SelectedProduct == null)
                {
                    return;
                }

                var w = new mastershowstock();
                var mycontext = new mastershowstockViewModel(w);
                Dictionary<string, dynamic> myparam = new Dictionary<string, dynamic>();
                myparam.Add("documentid", SelectedProduct.produitid);
                // The variant id is passed only when size/colour mode is on, the line is not being
                // added (ISADD false) and a variant is selected. Otherwise the stock shown is for
                // the whole product.
                if (mydbinit.Istaillecouleur && !ISADD)
                {
                    if (SelectedProduct2 != null)
                    {
                        myparam.Add("produit2id", SelectedProduct2.produit2id);
                    }
                }
                // The window title combines the product label with the current item's colour and
                // size labels. Any exception in this method is swallowed without a message.
                myparam.Add("Mylibelle", "Stock " + SelectedProduct.produitlibelle + " " + MyCurrentItem.couleurlibelle + " " + MyCurrentItem.taillelibelle);
                mycontext.getparams(myparam);
                w.DataContext = mycontext;
                w.ShowDialog();


            }
            catch (Exception)
            {


            }


        }
        public ICommand ShowPanelCommand
        {
            get { return new Command(ShowPanel, true); }

        }
        /// <summary>
        /// Swaps the side panel in myfram for the view chosen by parametre1 of the multi-parameter
        /// argument. parametre2, when present, is the caisse right checked for some commands. The
        /// finally block always makes the barcode box focusable and focuses it again, even after an
        /// early return.
        /// </summary>
        public void ShowPanel(dynamic arg)
        {
            try
            {

                if (mypopup != null) mypopup.IsOpen = false;
                string mycommande = null;
                string myparam = null;
                if (arg == null) return;
                var param = arg as FindCommandParametersMultibleConverter.FindCommandParametersMultible;
                if (param.parametre1 != null) mycommande = param.parametre1.ToString();
                if (param.parametre2 != null) myparam = param.parametre2.ToString();
                if (CurrentCtickt == null) return;
                if (mycommande != null)
                {

                    // On a paid ticket, or a return ticket with nothing due, only commands "4",
                    // "5" and "8" remain available. The same applies below to a ticket opened
                    // under a different cash journal than the current one.
                    if ((Math.Round(CurrentCtickt.netapayer, 3) == 0 && Math.Round(CurrentCtickt.acompte, 3) > 0) || (Math.Round(CurrentCtickt.netapayer, 3) == 0 && CurrentCtickt.retour))
                    {
                        if (mycommande.ToString() != "4" && mycommande.ToString() != "5" && mycommande.ToString() != "8")
                        {
                            DXMessageBox.Show("Information", "Ce ticket est payé!!Merci de supprimer le paiement pour la modifier!!", MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }
                    }
                    if (CurrentCtickt.journalcaisseid != mydbinit.CurrentJournalCaisse.journalcaisseid)
                    {
                        if (mycommande.ToString() != "4" && mycommande.ToString() != "5" && mycommande.ToString() != "8")
                        {
                            DXMessageBox.Show("Information", "Ce ticket est non modifiable !!", MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }

                    }
                    // A return ticket, or one with at least one return line, also allows "0" and
                    // "6". Any other command, "artfavori" included, is refused.
                    if (CurrentCtickt.retour || (mycalcul.Count(from x in LookUpdetctickets where x.retour select x)) > 0)
                    {
                        if (mycommande.ToString() != "0" && mycommande.ToString() != "4" && mycommande.ToString() != "5" && mycommande.ToString() != "6" && mycommande.ToString() != "8")
                        {
                            DXMessageBox.Show("Information", "Ce ticket est non modifiable !!", MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }

                    }

                    if (myparam != null)
                    {
                        // While a right-checked command runs, the barcode box is made unfocusable
                        // so it cannot take focus. The finally block restores it.
                        Vbarcode.Focusable = false;

                    }
                    // Command "0" picks the product list from ModelProduitCaisse: 1 uses
                    // ListProduitsCaisseBG, 2 uses ListProduitsCaisse, and any other value uses
                    // the search list. "artfavori" opens ListProduitsCaisse(true) in size/colour
                    // mode and the favourites view otherwise.
                    if (mycommande == "0" || mycommande == "artfavori")
                    {
                        if (mycommande == "0")
                        {
                            if (mydbinit.ModelProduitCaisse == 1)
                            {
                                var w = new ListProduitsCaisseBG(false);
                                ShowDefaultPanel = false;
                                RaisePropertyChanged("ShowDefaultPanel");
                                myfram.Content = w;
                            }
                            else if (mydbinit.ModelProduitCaisse == 2)
                            {
                                var w = new ListProduitsCaisse(false);
                                ShowDefaultPanel = false;
                                RaisePropertyChanged("ShowDefaultPanel");
                                myfram.Content = w;
                            }
                            else
                            {
                                var w = new ListSearchProduitsCaisse();
                                ShowDefaultPanel = false;
                                RaisePropertyChanged("ShowDefaultPanel");
                                myfram.Content = w;
                            }
                        }
                        else if (mydbinit.Istaillecouleur)
                        {
                            var w = new ListProduitsCaisse(true);
                            ShowDefaultPanel = false;
                            RaisePropertyChanged("ShowDefaultPanel");
                            myfram.Content = w;
                        }
                        else
                        {
                            var w = new produitfavoriView();
                            ShowDefaultPanel = false;
                            RaisePropertyChanged("ShowDefaultPanel");
                            myfram.Content = w;
                        }


                    }
                    if (mycommande.ToString() == "1")
                    {
                        if (!mydbinit.verifdroitcaisse(myparam)) return;
                        // The client stays locked once a deposit exists. It also stays locked when
                        // a named client (not "Passager" and not a counter-sale client) already
                        // has quantities on a non-return ticket.
                        if (CurrentCtickt.acompte > 0 || (Selectedclient != null && Selectedclient.nom != "Passager" && !Selectedclient.isventecomptoir && CurrentCtickt.totalqte > 0 && !CurrentCtickt.retour))
                        {
                            DXMessageBox.Show("Information", "Client non modifiable !!", MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }
                        var w = new ListClientCaisseView();
                        myfram.Content = w;
                        ShowDefaultPanel = false;
                        RaisePropertyChanged("ShowDefaultPanel");
                    }
                    else if (mycommande.ToString() == "2")
                    {
                        if (!mydbinit.verifdroitcaisse(myparam)) return;
                        var w = new ListVendeurView();
                        myfram.Content = w;
                        ShowDefaultPanel = false;
                        RaisePropertyChanged("ShowDefaultPanel");
                    }
                    else if (mycommande.ToString() == "4")
                    {

                        // Commands "4" and "5" open the ticket list and the waiting-ticket list
                        // without any right check. "6" and "8" each check their right first.
                        var w = new ListTicketView();
                        myfram.Content = w;
                        ShowDefaultPanel = false;
                        RaisePropertyChanged("ShowDefaultPanel");
                    }

                    else if (mycommande.ToString() == "5")
                    {

                        var w = new ListTicketenattenteView();
                        myfram.Content = w;
                        ShowDefaultPanel = false;
                        RaisePropertyChanged("ShowDefaultPanel");
                    }

                    else if (mycommande.ToString() == "6")
                    {
                        if (!mydbinit.verifdroitcaisse(myparam)) return;
                        var w = new complementacompteView();
                        myfram.Content = w;
                        ShowDefaultPanel = false;
                        RaisePropertyChanged("ShowDefaultPanel");
                    }
                    else if (mycommande.ToString() == "8")
                    {
                        if (!mydbinit.verifdroitcaisse(myparam)) return;
                        var w = new ListStockView();
                        myfram.Content = w;
                        ShowDefaultPanel = false;
                        RaisePropertyChanged("ShowDefaultPanel");
                    }
                }
                return;
            }
            catch (Exception)
            {
                return;
            }
            finally
            {

                Vbarcode.Focusable = true;
                Vbarcode.Focus();
            }

        }


        /// <summary>
        /// Imports scale tickets from the .txt files in the configured import folder. Each new file
        /// becomes a cticketbalance header plus one detail per recognised line, saved in that
        /// file's own transaction. A failed file is rolled back and the import moves on to the next
        /// one.
        /// </summary>
        public void chargerticket()
        {
            try
            {
                string sourcedirectory = mydbinit.cheminimportbalance;
                if (string.IsNullOrEmpty(sourcedirectory)) { DXMessageBox.Show("Verifier chemin dossier import"); return; }
                // An empty folder ends the import quietly before the progress dialog is created.
                if (Directory.GetFiles(sourcedirectory, "*.txt").Length == 0) return;

                string[] tickets = Directory.GetFiles(sourcedirectory, "*.txt");
                pb = new ProgressDialog();

                try
                {
                    pb.SetProgressProprity(1, tickets.Count(), false);
                    pb.Show();
                    int position = 1;
                    foreach (var myfile in tickets)
                    {
                        string balanceticketname;
                        string mynumero;
                        string codebalance;
                        var config = File.OpenRead(myfile);
                        FileInfo mybirthdateinfile = new FileInfo(myfile);
                        // Zero-length files are skipped before they are read, and the progress bar
                        // does not advance for them.
                        if (mybirthdateinfile.Length == 0) continue;
                        string[] linestxt = File.ReadAllLines(myfile);
                        // The file name minus its four-character extension is the ticket name; its
                        // first two characters are the scale code and the next six the ticket
                        // number, so a name shorter than eight characters is skipped.
                        balanceticketname = mybirthdateinfile.Name.Substring(0, mybirthdateinfile.Name.Length - 4);
                        // For example, "01000123.txt" gives the scale code "01" and the number
                        // "000123". The trimmed name must be at least eight characters long for
                        // those substrings to exist.
                        if (balanceticketname.Trim().Length < 8) continue;
                        codebalance = balanceticketname.Trim().Substring(0, 2);
                        mynumero = balanceticketname.Trim().Substring(2, 6);

                        // A file already imported, matched on name, number and scale code
                        // together, is skipped, so running the import again does not duplicate
                        // tickets.
                        if (mycontext.cticketbalances.AsNoTracking().Where(x => x.cticketname == balanceticketname && x.cticketbalancenumero == mynumero.Trim() && x.codebalance == codebalance).Any())
                            continue;

                        using (var dbcontextTransaction = new departmentContext())
                        {
                            try
                            {
                                dbcontextTransaction.Database.BeginTransaction();

                                var data = linestxt[0].Trim();
                                var newcticketbalance = new cticketbalance()
                                {
                                    cticketname = balanceticketname,
                                    cticketbalancedate = mybirthdateinfile.CreationTime,
                                    cticketbalancenumero = mynumero.Trim(),
                                    codebalance = codebalance,
                                    datecreation = DateTime.Now,
                                    journalcaisseid = mydbinit.CurrentJournalCaisse.journalcaisseid,
                                    siteid = mydbinit.CurrentJournalCaisse.siteid,
                                    totalqte = 0,
                                    totalttc = 0,
                                };
                                dbcontextTransaction.cticketbalances.Add(newcticketbalance);
                                // The header is saved first and then read back by number, so its
                                // generated cticketbalanceid can be put on the detail rows. Its
                                // totals are stored as zero here.
                                dbcontextTransaction.SaveChanges();
                                var mycticketbalance = cticketbalance.Getticketbalance(dbcontextTransaction.cticketbalances.AsNoTracking(), mynumero.Trim());
                                for (int i = 0; i < mycalcul.Count(linestxt); i++)
                                {
                                    string myline = linestxt[i];
                                    // Each line holds a five-character product scale code followed
                                    // by the quantity digits. Lines whose code matches no
                                    // product's codebalance are skipped without error.
                                    string mycode = myline.Substring(0, 5);
                                    produit myproduit = mycontext.produits.Where(x => x.codebalance == mycode).FirstOrDefault();
                                    if (myproduit != null)
                                    {
                                        string myqte = myline.Substring(5);
                                        // A decimal point is inserted after the first two quantity
                                        // digits. For example, the line "12345001500" gives code
                                        // "12345" and quantity "00.1500", which is 0.15. At a
                                        // price of 10.500, the line total is 1.575.
                                        myqte = myqte.Insert(2, ".");
                                        decimal myprixvente = myproduit.ttc_vente;
                                        decimal mytotal = (myprixvente * Convert.ToDecimal(myqte));
                                        dbcontextTransaction.detcticketbalances.Add(new detcticketbalance() { cticketbalanceid = mycticketbalance.cticketbalanceid, codebalance = mycode, produitlibelle = myproduit.produitlibelle, qte = Convert.ToDecimal(myqte), ttc = myprixvente, totalttc = mytotal });

                                    }

                                }
                                dbcontextTransaction.SaveChanges();
                                dbcontextTransaction.Database.CommitTransaction();
                            }
                            catch (Exception)
                            {
                                dbcontextTransaction.Database.RollbackTransaction();
                            }
                            // The progress bar advances whether the file's transaction committed
                            // or rolled back.
                            position++;
                            pb.UpdateProgress(position);
                        }
                    }
                }
                catch (Exception)
                {
                    pb.Close();

                }
                finally
                {
                    pb.Close();
                }

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }


        public ICommand LoadFramCommand
        {
            get { return new Command(LoadFram, true); }

        }
        /// <summary>
        /// Stores the ContentControl that hosts the side panels and subscribes to its visibility
        /// changes. ShowPanel writes into myfram.Content, so this must run first. A null argument
        /// leaves myfram unchanged.
        /// </summary>
        public void LoadFram(dynamic obj)
        {
            try
            {
                if (obj != null)
                {
                    myfram = obj as ContentControl;
                    myfram.IsVisibleChanged += Myfram_IsVisibleChanged;
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }
        #endregion




    }

}
