/*
 * Runs the payment, discount and line-edit actions of the cash-register ticket screen, all working
 * on the shared CurrentCtickt, the selected line (MyCurrentItem and Selecteddetcticket), the
 * griddet grid and the settings in mydbinit. Payments and other database writes go through a new
 * departmentContext, usually inside a transaction. Afterwards myrefresh reloads the ticket, and
 * once its net to pay rounds to zero the ticket is printed according to Imprimerticket and stored
 * with SaveTicket(0). The full payment dialog needs a fixed order: OpenReglemntPanel sets
 * IsMyReglement before showing the dialog, CloseRegelementPanel acts only while that flag is set
 * and records Isreglement, Myrendu and Myrecu, and Creglement_Closed then reads them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.Http.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Mvvm;
using Galvalia.Common;
using Galvalia.Model;

using Galvalia.Views;
using Galvalia.Views.Caisse;
using Microsoft.EntityFrameworkCore;
using Galvalia.Localization;
using EntityState = Microsoft.EntityFrameworkCore.EntityState;

namespace Galvalia.ViewModels;

public partial class caisseViewModel : ViewModelBase
{
    /// <summary>
    /// Receives the payment dialog's outcome. Data.Key is true when payment succeeded, and
    /// Data.Value carries the change in its Key and the amount received in its Value. Nothing
    /// happens unless IsMyReglement is set, and it is cleared on success, so a repeated call is
    /// ignored.
    /// </summary>
    public void CloseRegelementPanel(KeyValuePair<bool, KeyValuePair<decimal, decimal>> Data)
    {
        try
        {
            if (IsMyReglement)
            {
                // The ticket is reloaded before the outcome is checked, so its totals include
                // whatever the dialog saved.
                myrefresh();
                var newdata=Data;
                if (newdata.Key)
                {
                    var newrendu= newdata.Value;
                    // Myrecu and Myrendu are stored here so that Creglement_Closed can show them
                    // in the change panel once the dialog has closed.
                    Myrecu = newrendu.Value;
                    Myrendu =newrendu.Key;
                    TicketToEncoure();
                    Isreglement = true;
                    IsMyReglement = false;
                }
                else
                {
                    // A cancelled or failed payment leaves IsMyReglement set, so a later result
                    // from the same dialog session is still accepted.
                    Isreglement = false;
                }
            }

        }
        catch (Exception ex)
        {

            MessageBox.Show(ex.Message);
        }
    }

    /// <summary>
    /// Copies each detail row of a scale ticket into the current ticket by driving the same steps
    /// as manual entry, then links the scale ticket to CurrentCtickt. A null argument does nothing.
    /// </summary>
    public void creerticket(cticketbalance mytik)
    {
        try
        {
            if(mytik!=null)
            {
                // The query is deferred and only runs when the loop below enumerates it.
                var mydetb= mycontext.detcticketbalances.Where(x=>x.cticketbalanceid==mytik.cticketbalanceid);
                produit myproduit=null;
                bool IsExisteElse=false;
                foreach(var item in mydetb)
                {
                    // The reduction quantity and price are reset for each row so a value from the
                    // previous row is not carried into the next.
                    myqtereduction = 0;
                    myprixreduction = 0;
                    // Only products of typeproduitid 5 match a scale code, and the first match is
                    // used when several share it.
                    myproduit = mycontext.produits.FirstOrDefault(x=>x.codebalance==item.codebalance && x.typeproduitid==5);
                    if (myproduit != null)
                    {
                        SelectedProduct = myproduit;
                        var myqtet = item.qte;
                        QuantiteArticle = Convert.ToDecimal(myqtet);
                        if (QuantiteArticle > 0)
                        {
                            RaisePropertyChanged("SelectedProduct");
                            RaisePropertyChanged("QuantiteArticle");
                            // ISADD is raised only while the new line is priced and saved, and is
                            // cleared right after.
                            ISADD = true;
                            Selecteddetcticket = new detcticket();
                            Remplirprix(QuantiteArticle);
                            IsLockedPrix = false;
                            MychangePrix("qte");
                            this.ExecuteSavedetcticket(null);
                            ISADD = false;
                            griddet.SelectedIndex = 0;
                            // IsExisteElse reflects the last rows handled: a matched positive row
                            // sets it, an unknown code clears it, and a matched row with zero
                            // quantity leaves it as it was.
                            IsExisteElse = true;
                        }
                    }
                    else
                    {
                        IsExisteElse = false;
                        DXMessageBox.Show("Information", "Article Inexistant", MessageBoxButton.OK);
                    }

                }

                if (IsExisteElse)
                {
                    // The link is written through a fresh context with its own transaction, and a
                    // failure is rolled back without a message.
                    var mycontext = new departmentContext();

                    try
                    {
                        mycontext.Database.BeginTransaction();
                        // The {0} and {1} placeholders are sent to the database as parameters by
                        // ExecuteSqlRaw, not pasted into the SQL text.
                        mycontext.Database.ExecuteSqlRaw("update cticketbalances set cticketid={0} where cticketbalanceid={1}", CurrentCtickt.cticketid, mytik.cticketbalanceid);
                        mycontext.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        mycontext.Database.RollbackTransaction();
                    }
                }
            }
        }
        catch (Exception ex)
        {

            DXMessageBox.Show(ex.Message);
        }
    }
    /// <summary>
    /// Each read of this property creates a new Command bound to ShowPopupRemise.
    /// </summary>
    public ICommand ShowPopupRemiseCommand
    {
        get
        {
            return new Command(new Action<object>(ShowPopupRemise), true);
        }
    }

    [Obsolete]
    public void ShowPopupRemise(object obj)
    {
        try
        {
            // Nothing opens while the popup control has not been assigned.
            if (mypopupremise == null) { return; }
            mypopupremise.IsOpen = true;
        }
        catch (Exception ex)
        {

            DXMessageBox.Show("Erreur", ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    public ICommand SetRemiseCommand
    {
        get
        {
            return new Command(new Action<object>(SetRemise), true);
        }
    }
    /// <summary>
    /// The obj string is a key that picks which value is edited. Each case checks a right code with
    /// verifdroitcaisse and chooses a title and a starting value. MyPrixEditor then opens modally
    /// with a MyPopupRemiseViewModel that holds the line, the ticket and all lines. A key that
    /// matches no case still opens the editor, with an empty title and a starting value of 0.
    /// </summary>
    [Obsolete]
    public void SetRemise(object obj)
    {
        try
        {
            if (obj == null) { return; }
            // The selected grid row is remembered so MyPrixEditor_Closed can put the selection back
            // after the editor closes.
            focuserowgrid = griddet.SelectedIndex;
            // The popup is closed before any check, so it does not stay open when a right check
            // returns early.
            if (mypopupremise != null) { mypopupremise.IsOpen = false; }
            string descp = "";
            decimal remise = 0;

            switch (obj.ToString())
            {
                case "remiseart":
                    // The line cases stop at once for products whose isbloqueremvente flag is set.
                    if(MyCurrentItem!=null && MyCurrentItem.produit.isbloqueremvente) { return; }
                    if (!mydbinit.verifdroitcaisse("003")) { return; }
                    if (MyCurrentItem == null) { return; }
                    descp = "Modifier %Remise Article sélectionnée ";
                    // The percentage case starts from the line's current percentage.
                    remise = MyCurrentItem.remise;
                    break;

                case "vremiseart":
                    if (MyCurrentItem != null && MyCurrentItem.produit.isbloqueremvente) { return; }
                    if (!mydbinit.verifdroitcaisse("004")) { return; }
                    descp = "Modifier Valeur Remise Article sélectionné";
                    // The value case turns the percentage into an amount. For example, a totalht
                    // of 200 with a remise of 10 starts the editor at 20. With no percentage it
                    // starts at 0.
                    if (MyCurrentItem.remise > 0)
                    {
                        remise = (MyCurrentItem.totalht * MyCurrentItem.remise) / 100;
                    }
                    break;

                case "remiseglobal":
                    if (!mydbinit.verifdroitcaisse("005")) { return; }
                    descp = "% Remise Global   Ticket N° " + CurrentCtickt.cticketnumero;
                    remise = CurrentCtickt.remise;
                    break;

                case "vremiseglobal":
                    if (!mydbinit.verifdroitcaisse("006")) { return; }
                    descp = "% Remise Global   Ticket N° " + CurrentCtickt.cticketnumero;
                    // The value case for the whole ticket starts from vremise rather than the
                    // percentage field.
                    remise = CurrentCtickt.vremise;
                    break;
                case "montantttc":
                    if (!mydbinit.verifdroitcaisse("009")) { return; }
                    descp = "Total  Ticket N° " + CurrentCtickt.cticketnumero;
                    // Both ticket-total cases start from totalttc. Here they differ only by key
                    // and right code, and the editor receives the key through Mytype.
                    remise = CurrentCtickt.totalttc;
                    break;
                case "montantttcsansremise":
                    if (!mydbinit.verifdroitcaisse("053")) { return; }
                    descp = "Total Sans Remise Ticket N° " + CurrentCtickt.cticketnumero;
                    remise = CurrentCtickt.totalttc;
                    break;
                case "montantttcligne":
                    if (MyCurrentItem != null && MyCurrentItem.produit.isbloqueremvente) { return; }
                    if (!mydbinit.verifdroitcaisse("008")) { return; }
                    descp = " Modifier TotalTTC Ligne sélectionnée ";
                    // Editing the line total starts from the line's net TTC.
                    remise = MyCurrentItem.totalttcnet;
                    break;
                case "puttcnet":
                    if (MyCurrentItem != null && MyCurrentItem.produit.isbloqueremvente) { return; }
                    if (!mydbinit.verifdroitcaisse("003")) { return; }
                    descp = "PU.TTC.NET Article sélectionné";
                    // The unit net price is totalttcnet divided by qte, so 30 over 4 gives 7.5. A
                    // quantity of 0 raises DivideByZeroException, which the catch below shows.
                    remise = MyCurrentItem.totalttcnet / MyCurrentItem.qte;
                    break;
            }


            // This method does not apply the edited value itself. It hands the line, the ticket
            // and the line list to the editor's view model.
            MyPopupRemiseViewModel mycontext = MyPopupRemiseViewModel.Create();
            mycontext.Mytype = obj.ToString();
            mycontext.mytitle = descp;
            mycontext.MyCurrentArticle = MyCurrentItem;
            mycontext.MyCurrentTicket = CurrentCtickt;
            mycontext.Mydetctickets = LookUpdetctickets.AsQueryable();
            // The same line object is passed as both MyCurrentArticle and CopyMyCurrentArticle.
            mycontext.CopyMyCurrentArticle = MyCurrentItem;
            mycontext.MyRemise = remise;
            var f = new MyPrixEditor()
            {
                DataContext = mycontext
            };
            f.Closed += MyPrixEditor_Closed;
            // ShowDialog blocks until the editor closes, which raises Closed and restores the grid
            // selection.
            f.ShowDialog();

        }
        catch (Exception ex)
        {

            DXMessageBox.Show(ex.Message);
        }
    }

    /// <summary>
    /// Puts the grid selection back on the row that SetRemise remembered before the editor opened.
    /// </summary>
    private void MyPrixEditor_Closed(object? sender, EventArgs e)
    {
        try
        {
            griddet.SelectedIndex = focuserowgrid;
        }
        catch (Exception ex)
        {
            DXMessageBox.Show(ex.Message);
        }
    }

    #region Règlement Rapide


    /// <summary>
    /// Each read creates a new Command bound to Savereglementdet.
    /// </summary>
    public ICommand SavereglementdetCommand
    {
        get
        {
            return new Command(new Action<object>(Savereglementdet), true);
        }
    }


    /// <summary>
    /// Quick cash payment. A return ticket owing money to the customer is settled first. The amount
    /// comes from BarCode when it holds a whole number, and from the full net otherwise. A
    /// creglement row and its creglementdet row are written in one transaction, loyalty points may
    /// produce a voucher, and a ticket whose net reaches zero is printed, shows its change and is
    /// saved.
    /// </summary>
    public void Savereglementdet(object o)
    {
        bool ispaspanierposter = false;
        bool isouvrircaisse = true;
        try
        {

            // When sales validation is on, users with a userdroitid above 1 cannot take payment,
            // and the drawer stays closed for them.
            if (mydbinit.modevalidationvente > 0 && mydbinit.CurrentUser.userdroitid > 1)
            {
                isouvrircaisse = false;
                return;
            }

            // A return whose net is negative is settled as a credit note or as cash paid back.
            // Cancelling the choice ends the method, and the drawer still opens in finally.
            if (CurrentCtickt.retour && Math.Round(CurrentCtickt.netapayer, 3) < 0)
            {
                var ispaspanierposterretour = false;

                var Myresult = Galvalia.Views.Caisse.MypopupRetour.Show("Ticket Retour N° :" + CurrentCtickt.cticketnumero + " Montant :" + Math.Round(Math.Abs(CurrentCtickt.netapayer), 3));

                if (Myresult == Galvalia.Views.Caisse.MypopupRetourResult.avoir)
                {
                    // If the credit note cannot be created, the method stops and the drawer is
                    // kept closed.
                    if (!Genereravoire())
                    {
                        isouvrircaisse = false;
                        return;
                    }
                    ispaspanierposterretour = true;

                }
                else if (Myresult == Galvalia.Views.Caisse.MypopupRetourResult.retour_argent)
                {
                    Genererdepense();
                    ispaspanierposterretour = true;
                }
                else
                {
                    return;
                }

                // After the reload, a settled return is printed, the drawer opens and the ticket
                // is saved, and execution then reaches the zero check below.
                this.myrefresh();
                if (ispaspanierposterretour)
                {

                    if (mydbinit.Imprimerticket == "OUI")
                    {
                        this.MyPrint(false, 1);
                    }
                    else if (mydbinit.Imprimerticket == "Alert")
                    {
                        var result = DXMessageBox.Show("Confirmez l'impression", "Voulez vous imprimer ce ticket ?", MessageBoxButton.YesNo, MessageBoxImage.Question);
                        if (result == MessageBoxResult.Yes)
                        {
                            this.MyPrint(false, 1);
                        }
                    }

                    mydbinit.open_cash();
                    this.SaveTicket(0);
                }
            }

            // A ticket whose net rounds to zero at three decimals needs no payment.
            if (Math.Round(CurrentCtickt.netapayer, 3) == 0) { return; }
            long myclientid = 0;
            if (CurrentCtickt.client == null)
            {
                CurrentCtickt.client = client.GetclientInfo(mycontext.clients, false).Where(x => x.clientid == CurrentCtickt.clientid).FirstOrDefault();

            }
            // BarCode doubles as amount entry. "50" parses as a long, so 50 is paid. Text such as
            // "12.5" does not parse as a long, so the full net is used instead.
            bool Ispars = long.TryParse(BarCode, out myclientid);
            decimal crglt = CurrentCtickt.netapayer;
            if (Ispars)
            {
                crglt = Convert.ToDecimal(BarCode);
            }
            if (crglt <= 0)
            {
                DXMessageBox.Show("Information", "Montant non valide", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // A ticket from another cash journal has its payment marked as a complement through
            // iscomplement.
            if (CurrentCtickt.journalcaisseid != mydbinit.CurrentJournalCaisse.journalcaisseid)
            {
                ispaspanierposter = true;
            }
            var creglem = new creglement();

            decimal mymontantavrendu = 0;
            using (var mydatacontext = new departmentContext())
            {
                try
                {



                    mydatacontext.Database.BeginTransaction();

                    // The change is the net minus the amount paid. A net of 42.5 paid with 50
                    // gives -7.5, so montant is 50 + (-7.5) = 42.5 and rendu is -7.5. Paying 30 on
                    // 42.5 gives no change, and montant is 30.
                    mymontantavrendu = CurrentCtickt.netapayer - crglt;
                    if (crglt < CurrentCtickt.netapayer)
                    {
                        mymontantavrendu = 0;
                    }
                    // Only the in-memory net is zeroed here. The later checks read it again after
                    // myrefresh.
                    CurrentCtickt.netapayer = 0;
                    // Add returns an entry whose Entity receives the generated creglementid on the
                    // first SaveChanges, and the detail row below needs that id.
                    var mycrglt = mydatacontext.creglements.Add(new creglement
                    {
                        clientid = Selectedclient.clientid,
                        siteid = mydbinit.mysite.siteid,
                        date = DateTime.Now,
                        echeance = DateTime.Now,
                        montant = crglt + mymontantavrendu,
                        montantnet = crglt + mymontantavrendu,
                        journalcaisseid = CurrentJournalCaisse.journalcaisseid,
                        modereglementid = 1,
                        statusreglementid = 2,
                        numero = "",
                        raisonreglement = "",
                        agencereglement = "",
                        telreglement = "",
                        observation = "",
                        description = "",
                        typeid=1,
                        iscomplement = ispaspanierposter,
                        rendu = mymontantavrendu,
                        agencebid = this.CurrentJournalCaisse.agencebid,

                    });
                    mydatacontext.SaveChanges();

                    // The detail row ties the payment to the ticket through documentid, for the
                    // same amount as the header.
                    mydatacontext.creglementdets.Add(new creglementdet
                    {
                        creglementid = mycrglt.Entity.creglementid,
                        clientid = Selectedclient.clientid,
                        montant = crglt + mymontantavrendu,
                        journalcaisseid = this.CurrentJournalCaisse.journalcaisseid,
                        statusreglementid = 2,
                        documentid = CurrentCtickt.cticketid,
                        typeid=1,
                    });

                    mydatacontext.SaveChanges();
                    mydatacontext.Database.CommitTransaction();

                }
                catch (DbException ex)
                {
                    // A database error is rolled back and shown, and the method then carries on
                    // with the loyalty and refresh steps.
                    mydatacontext.Database.RollbackTransaction();
                    DXMessageBox.Show(ex.Message);
                }

            }

            // Loyalty runs only when it is enabled, the client is a loyalty client, a
            // configuration exists, and the transfer mode is 0 or 1. The client is reloaded
            // untracked to read current points. In mode 0 a voucher is created automatically once
            // nbrpoints_reduction is reached, and in mode 1 the user is asked first. This applies
            // only when the configuration is not discount based.
            if (mydbinit.isfidelite)
            {


                if (Selectedclient.fidelite)
                {
                    if (mydbinit.myconfigfidelite != null)
                    {
                        if (mydbinit.Modetransfertfidelite == 0 || mydbinit.Modetransfertfidelite == 1)
                        {
                            Selectedclient = mycontext.clients.AsNoTracking().Where(x => x.clientid == Selectedclient.clientid).FirstOrDefault();
                            if (mydbinit.myconfigfidelite.isremise == false)
                            {
                                if (Selectedclient.pointfidelite >= mydbinit.myconfigfidelite.nbrpoints_reduction)
                                {
                                    if (mydbinit.Modetransfertfidelite == 0)
                                    {
                                        mycalcul.Generebonachat(Selectedclient);
                                    }
                                    else
                                    {
                                        var result = DXMessageBox.Show(Selectedclient.nom + " atteint un total de " + Selectedclient.pointfidelite.ToString("0.###") + " points fidélité",
                                            " Voulez vous générer un bon d'achat ?", MessageBoxButton.YesNo, MessageBoxImage.Question);
                                        if (result == MessageBoxResult.Yes)
                                        {
                                            mycalcul.Generebonachat(Selectedclient);
                                        }
                                    }

                                }
                            }


                        }
                    }
                }
            }


            // The ticket is reloaded so that the zero checks below reflect the payment just
            // stored.
            this.myrefresh();
            if (Math.Round(CurrentCtickt.netapayer, 3) == 0)
            {
                // "OUI" prints without asking, "Alert" asks first, and any other value prints
                // nothing.
                if (mydbinit.Imprimerticket == "OUI")
                {
                    this.MyPrint(false, 1);
                }
                else if (mydbinit.Imprimerticket == "Alert")
                {
                    var result = DXMessageBox.Show("Confirmez l'impression", "Voulez vous imprimer ce ticket ?", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (result == MessageBoxResult.Yes)
                    {
                        this.MyPrint(false, 1);
                    }
                }

            }
            // BarCode is cleared so that the next scan is not read as an amount.
            BarCode = "";
            RaisePropertyChanged("BarCode");
            this.TicketToEncoure();

            // The change panel appears only when the ticket is settled and some change is due. It
            // receives the change and the amount received.
            if (Math.Round(CurrentCtickt.netapayer, 3) == 0 && Math.Abs(mymontantavrendu) > 0)
            {
                RenduPanel newr = new RenduPanel(mymontantavrendu, crglt);
                newr.ShowDialog();
            }

            if (Math.Round(CurrentCtickt.netapayer, 3) == 0)
            {
                // The ticket is saved last, after printing and the change panel.
                this.SaveTicket(0);
            }


        }
        catch (Exception ex)
        {

            MessageBox.Show(ex.Message);
        }
        finally
        {
            try
            {
                // The cash drawer opens after every attempt of a user allowed to take payments, even
                // when an error occurred, except when a return's credit note failed to be created. A
                // failure to open it is ignored so it cannot hide the original error.
                if (isouvrircaisse)
                {
                    mydbinit.open_cash();
                }
            }
            catch (Exception ex)
            {
            }
        }


    }
    #endregion

    #region Panier

    
    /// <summary>
    /// Each read creates a new Command bound to OpenReglemntPanel.
    /// </summary>
    public ICommand OpenReglemntPanelCommand
    {
        get
        {
            return new Command(new Action<object>(OpenReglemntPanel), true);
        }
    }
    /// <summary>
    /// Opens the full payment dialog for a ticket with a positive total, using the same
    /// sales-validation rule as Savereglementdet. For a return already settled at zero, it offers
    /// to cancel the refund by deleting the ticket's expense or, failing that, its unused credit
    /// note. A return with a negative net is then settled as in Savereglementdet.
    /// </summary>
    public void OpenReglemntPanel(object obj)
    {
        try
        {
            if (mydbinit.modevalidationvente > 0 && mydbinit.CurrentUser.userdroitid > 1)
            {
                return;
            }
            if (Math.Round(CurrentCtickt.totalttc, 3) > 0)
            {
                    // IsMyReglement must be set before ShowDialog, because CloseRegelementPanel
                    // ignores results without it.
                    IsMyReglement = true;
                    var f = new Views.creglementcaisseView(CurrentCtickt);
                    f.Closed += Creglement_Closed;
                    f.ShowDialog();
            }
            if (CurrentCtickt.retour && Math.Round(CurrentCtickt.netapayer, 3) == 0)
            {
                // Cancelling the refund needs two confirmations in a row.
                var reponse = DXMessageBox.Show("Confirmation", "Voulez vous Annuler le Règlement ce ticket  ?", MessageBoxButton.YesNo,
                    MessageBoxImage.Question);
                if (reponse != MessageBoxResult.Yes)
                {
                    return;
                }

                var myresultt = DXMessageBox.Show("Confirmation", "Le réglement va etre supprimé !!! Continuer !!", MessageBoxButton.YesNo,
                    MessageBoxImage.Question);
                if (myresultt != MessageBoxResult.Yes)
                {
                    return;
                }

                var cavoir = false;
                // An expense linked to the ticket means the refund was paid in cash. It is found
                // on the shared context, then looked up again and deleted through a new context,
                // and a failure is rolled back silently.
                var Mydepenses = mycontext.depenses.Where(x => x.cticketid == CurrentCtickt.cticketid).FirstOrDefault();
                if (Mydepenses != null)
                {
                    cavoir = true;
                    using (var givecontext = new departmentContext())
                    {
                        try
                        {
                            givecontext.Database.BeginTransaction();

                            var depenseticket = givecontext.depenses.Where(x => x.cticketid == CurrentCtickt.cticketid).FirstOrDefault();
                            if (depenseticket != null)
                            {
                                givecontext.depenses.Remove(depenseticket);
                                givecontext.SaveChanges();
                            }


                            givecontext.Database.CommitTransaction();
                        }
                        catch (Exception ex)
                        {
                            givecontext.Database.RollbackTransaction();
                        }
                    }
                }
                // The credit note is looked at only when no expense was found.
                if (!cavoir)
                {
                    var Mycavoir = mycontext.cavoirs.Where(x => x.cticketid == CurrentCtickt.cticketid).FirstOrDefault();
                    if (Mycavoir != null)
                    {
                        // The credit note is deleted only when it has a positive netapayer and a
                        // montantinit of 0. Remove attaches the entity, which was loaded by
                        // another context, and marks it as deleted.
                        if (Mycavoir.netapayer > 0 && Mycavoir.montantinit == 0)
                        {
                            using (var mycontext = new departmentContext())
                            {
                                mycontext.Database.BeginTransaction();
                                try
                                {
                                    mycontext.Remove(Mycavoir);
                                    mycontext.SaveChanges();
                                    mycontext.Database.CommitTransaction();
                                }
                                catch (Exception ex)
                                {
                                    mycontext.Database.RollbackTransaction();
                                }
                            }

                        }
                    }
                }



                // The ticket is reloaded so that the block below sees its net after the refund was
                // removed.
                this.myrefresh();

            }
            {
                // The braces below form a plain block that runs after the checks above, whether or
                // not the dialog was shown.
                var ispaspanierposter = false;
                if (CurrentCtickt.retour && Math.Round(CurrentCtickt.netapayer, 3) < 0)
                {
                    var Myresult = Galvalia.Views.Caisse.MypopupRetour.Show("Ticket Retour N° :" + CurrentCtickt.cticketnumero + " Montant :" + Math.Round(Math.Abs(CurrentCtickt.netapayer), 3));

                    if (Myresult == Galvalia.Views.Caisse.MypopupRetourResult.avoir)
                    {
                        if (!Genereravoire())
                        {
                            return;
                        }
                        ispaspanierposter = true;

                    }
                    else if (Myresult == Galvalia.Views.Caisse.MypopupRetourResult.retour_argent)
                    {
                        Genererdepense();
                        ispaspanierposter = true;
                    }
                    else
                    {
                        return;
                    }

                    this.myrefresh();


                }


                // Unlike Savereglementdet, this method opens the drawer only here, after a return
                // has been settled.
                if (ispaspanierposter)
                {
                    if (mydbinit.Imprimerticket == "OUI")
                    {
                        this.MyPrint(false, 1);
                    }
                    else if (mydbinit.Imprimerticket == "Alert")
                    {
                        var result = DXMessageBox.Show("Confirmez l'impression", "Voulez vous imprimer ce ticket ?", MessageBoxButton.YesNo, MessageBoxImage.Question);
                        if (result == MessageBoxResult.Yes)
                        {
                            this.MyPrint(false, 1);
                        }
                    }

                    mydbinit.open_cash();
                    this.SaveTicket(0);
                }
            }


        }
        catch (Exception ex)
        {
            // IsMyReglement is cleared on error so that a later dialog result is not applied.
            IsMyReglement = false;
            MessageBox.Show(ex.Message);
        }
    }
    /// <summary>
    /// Runs after the payment dialog closes and acts only when CloseRegelementPanel recorded
    /// success. It shows the change panel when Myrendu is not zero, then saves the ticket. Errors
    /// are swallowed, and App.ClearMemoire runs in every case.
    /// </summary>
    private void Creglement_Closed(object? sender, EventArgs e)
    {
        try
        {
            if (Isreglement)
            {
                if (Myrendu != 0)
                {
                    RenduPanel newr = new RenduPanel(Myrendu,Myrecu);
                    newr.ShowDialog();
                }

                TicketToEncoure();
                this.SaveTicket(0);
            }




        } catch (Exception)
        {
            return;
        }
        finally
        {
             App.ClearMemoire();
        }
    }
    #endregion

    #region Tools

    /// <summary>
    /// Each read creates a new Command bound to RetourTicket.
    /// </summary>
    public ICommand RetourTicketCommand
    {
        get
        {
            return new Command(new Action<object>(RetourTicket), true);
        }
    }

    /// <summary>
    /// The label is set to "Retour" on every toggle, whichever way IsRetour goes.
    /// </summary>
    public string TxRetour { get; set; }
    /// <summary>
    /// Toggles return mode for the following entries, after checking right "026".
    /// </summary>
    public void RetourTicket(object obj)
    {
        try
        {
            if (!mydbinit.verifdroitcaisse("026")) { return; }
            if (!IsRetour)
            {
                IsRetour = true;
            }
            else
            {
                IsRetour = false;
            }
            RaisePropertyChanged("IsRetour");
            TxRetour = "Retour";
            RaisePropertyChanged("TxRetour");
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message);
        }


    }
    /// <summary>
    /// Each read creates a new Command bound to TicketToAttente.
    /// </summary>
    public ICommand TicketToAttenteCommand
    {
        get
        {
            return new Command(new Action<object>(TicketToAttente), true);
        }
    }

    /// <summary>
    /// Puts the ticket on hold. obj carries the right code to check. Tickets with a zero net or a
    /// zero quantity are left alone. Is_tk_en_attente is true only between a successful save and
    /// SaveTicket(0), and is false on every exit.
    /// </summary>
    public void TicketToAttente(object obj)
    {
        try
        {
            Is_tk_en_attente = false;
            if (!mydbinit.verifdroitcaisse(obj.ToString())) { return; }
            if (Math.Round(CurrentCtickt.netapayer, 3) == 0) { return; }
            if (Math.Round(CurrentCtickt.totalqte, 3) == 0) { return; }
            // Only enattente and etatblid are kept, so only these two are restored if the save
            // fails.
            var ancienenattente = CurrentCtickt.enattente;
            var ancienetatblid = CurrentCtickt.etatblid;
            using (var mycontext = new departmentContext())
            {
                try
                {
                    mycontext.Database.BeginTransaction();
                    CurrentCtickt.enattente = true;
                    CurrentCtickt.etatblid = 2;
                    CurrentCtickt.employeeid = SelectedVendeur.employeeid;
                    CurrentCtickt.journalcaisseid = CurrentJournalCaisse.journalcaisseid;
                    CurrentCtickt.caisseid = mydbinit.mycaisse.caisseid;
                    // Attaching and then setting the state to Modified makes the update write
                    // every column of the ticket, not just the changed ones.
                    mycontext.ctickets.Attach(CurrentCtickt);

                    mycontext.Entry(CurrentCtickt).State = EntityState.Modified;

                    mycontext.SaveChanges();
                    mycontext.Database.CommitTransaction();
                    Is_tk_en_attente = true;

                }
                catch (Exception ex)
                {
                    CurrentCtickt.enattente = ancienenattente;
                    CurrentCtickt.etatblid = ancienetatblid;
                    mycontext.Database.RollbackTransaction();
                    MessageBox.Show(ex.Message);
                }
            }

            if (Is_tk_en_attente)
            {
                SaveTicket(0);
            }

            Is_tk_en_attente = false;
        }
        catch (Exception ex)
        {
            Is_tk_en_attente = false;
            MessageBox.Show(ex.Message);
        }
    }

    #endregion

    #region Article

    public ICommand UpdateProduitCommand
    {
        get
        {
            return new Command(new Action<object>(UpdateProduit), true);
        }
    }

    /// <summary>
    /// Closes the quick popup if present, then opens the product editor modally and keeps it in
    /// mpdprod.
    /// </summary>
    public void UpdateProduit(object obj)
    {
        try
        {
            if(this.mypopup != null) { this.mypopup.IsOpen = false; }
            mpdprod = new editionproduitView();
            mpdprod.ShowDialog();
        }
        catch (Exception ex)
        {

            DXMessageBox.Show(ex.Message);
        }
    }

    /// <summary>
    /// Each read creates a new Command bound to BarcodeKeyDown.
    /// </summary>
    public ICommand BarcodeKeyDownCommand
    {
        get
        {
            return new Command(new Action<object>(BarcodeKeyDown), true);
        }
    }
    /// <summary>
    /// Applies a typed quantity to the selected line. A positive quantity reprices the line and
    /// saves it, while zero or a negative quantity asks to delete the line. Empty input, tickets
    /// from another journal, and tickets with a down payment are refused.
    /// </summary>
    public void validerqte(string qtein)
    {
        try
        {
            if (string.IsNullOrEmpty(qtein)) { return; }
            if (CurrentCtickt.journalcaisseid != mydbinit.CurrentJournalCaisse.journalcaisseid)
            {
                DXMessageBox.Show("Information", "Ce ticket est non modifiable !!", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // A ticket counts as paid when a down payment has settled it, or when it is a return
            // with a zero net. A down payment that has not settled it gets the second message.
            if ((CurrentCtickt.acompte > 0 && Math.Round(CurrentCtickt.netapayer, 3) == 0) ||
                (Math.Round(CurrentCtickt.netapayer, 3) == 0 && CurrentCtickt.retour))
            {
                DXMessageBox.Show("Information", "Ce ticket est payé!!Merci de supprimer le paiement pour la modifier!!",
                            MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (CurrentCtickt.acompte > 0)
            {
                DXMessageBox.Show("Information", "Merci de supprimer le paiement pour  modifier ce ticket !!",
                            MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            decimal myqt = 0;
            if (decimal.TryParse(qtein,out myqt) && MyCurrentItem != null)
            {
                var focuseditem = griddet.SelectedIndex;
                // For a return line, the quantity cannot exceed what this client bought of
                // SelectedProduct within the last periode_retour days. With a period of 30, only
                // sales from the last 30 days count. The sign is ignored, so -3 is compared as 3.
                if (MyCurrentItem.retour)
                {
                    var mydate = DateTime.Now.AddDays(-mydbinit.periode_retour);
                    var myqtetot = detcticket.GetProduitInfo(mycontext.detctickets.Where(x => x.produitid == SelectedProduct.produitid)
                        .Where(x=>x.cticket.cticketdate >= mydate && x.cticket.clientid==Selectedclient.clientid))
                        .Sum(x => x.qte);
                    if (Math.Abs(Convert.ToDecimal(qtein)) > myqtetot)
                    {
                        DXMessageBox.Show("Information", "La quantité saisie est supérieure à la  quantité vendues!!", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                }
                Myqte = Convert.ToDecimal(qtein);
                if (Myqte > 0)
                {
                    Selecteddetcticket.qte = Myqte;
                    Remplirprix(null);
                    IsLockedPrix = false;
                    MychangePrix("qte");
                    // Entries labelled TVA, DC and FODEC fill the line's tva, taxe1 and taxe2
                    // rates and amounts. Entries with other labels are ignored.
                    foreach (var item in itemsremise)
                    {
                        if (item.libelle == "TVA")
                        {
                            Selecteddetcticket.tva = item.taux;
                            Selecteddetcticket.vtva = item.valeur;
                        }
                        else if (item.libelle == "DC")
                        {
                            Selecteddetcticket.taxe1 = item.taux;
                            Selecteddetcticket.vtaxe1 = item.valeur;
                        }
                        else if (item.libelle == "FODEC")
                        {
                            Selecteddetcticket.taxe2 = item.taux;
                            Selecteddetcticket.vtaxe2 = item.valeur;
                        }
                    }
                    Selecteddetcticket.qte = Myqte;
                    Selecteddetcticket.totalht = Mybrutht;
                    Selecteddetcticket.totalhtnet = Mynetht;
                    Selecteddetcticket.totalttcnet = Mynetttc;
                    Selecteddetcticket.totalttc = Mytotalttc;
                    // The unit net price is the net TTC over the quantity, so 45 over 3 gives 15.
                    // Myqte is positive in this branch, so the division cannot be by zero.
                    Selecteddetcticket.puttcnet = (Mynetttc / Myqte);
                    this.VerifFidelite();
                    Selecteddetcticket.totalfidelite = Mytotalfidelite;

                    // The line is saved without a transaction, through a single SaveChanges on a
                    // new context.
                    using (var mycontext = new departmentContext())
                    {

                        mycontext.detctickets.Attach(Selecteddetcticket);

                        mycontext.Entry(Selecteddetcticket).State = EntityState.Modified;

                        mycontext.SaveChanges();
                    }

                }
                else
                {
                    if (DXMessageBox.Show(ViewResources.Confirmation_Caption, "Cette ligne va être supprimer !!", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                    { return; }
                    this.Deletedetcticket("001");
                    // After a deletion the selection moves to the first row.
                    focuseditem = 0;
                }
                // The grid and the totals are reloaded before the selection is restored, so the
                // index refers to the new rows.
                this.remplir_grid();
                myrefresh();
                griddet.SelectedIndex = focuseditem;
            }

        }
        catch (Exception ex)
        {
            DXMessageBox.Show(ex.Message);
        }
    }
    #endregion
}
